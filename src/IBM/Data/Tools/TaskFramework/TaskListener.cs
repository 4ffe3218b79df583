using System.Data;

namespace IBM.Data.Tools.TaskFramework
{
	/// <summary>
	/// Hears what a task reports: its completion, its result sets and its messages.
	/// </summary>
	public abstract class TaskListener
	{
		public abstract void OnTaskCompleted(DbTask task, int completionCode);

		public abstract void OnResultSet(DbTask task, DataSet resultSet);

		public abstract void OnMessage(DbTask task, string message);
	}
}
