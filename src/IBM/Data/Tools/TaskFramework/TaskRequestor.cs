namespace IBM.Data.Tools.TaskFramework
{
	/// <summary>
	/// The caller's listener base: the caller derives its requestor from it and hands it to the task factory.
	/// </summary>
	public abstract class TaskRequestor : TaskListener
	{
	}

	/// <summary>
	/// A requestor of a secondary caller; the tasks tell it apart from a primary one by its base type.
	/// </summary>
	public abstract class SecondaryTaskRequestor : TaskRequestor
	{
	}
}
