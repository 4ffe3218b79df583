/*
 * Declares callbacks for a task manager starting and reporting progress on a task.
 */
namespace IBM.Data.Tools.TaskFramework
{
	public interface ITaskObserver
	{
		void NotifyStarted(
			TaskManager manager);
		void NotifyProgress(
			TaskManager manager,
			DbTask task);

	}
}
