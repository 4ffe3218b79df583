namespace IBM.Data.Tools.TaskFramework
{
	/// <summary>
	/// Base of the task factories.
	/// </summary>
	public class TaskFactory
	{
		protected int kind;

		public TaskFactory(int kind)
		{
			this.kind = kind;
		}
	}
}
