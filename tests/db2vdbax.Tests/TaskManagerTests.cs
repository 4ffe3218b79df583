/*
 * Checks that a TaskManager runs a database-creation task off the test's thread. The requestor
 * must hear one completion with code 1, and an added observer must get one start notice and one
 * progress call naming the task.
 */
using System.Collections;
using System.Threading;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.TaskFramework;
using Xunit;

namespace IBM.Data.Tools.Tests
{
	public class TaskManagerTests
	{
		private class Observer : ITaskObserver
		{
			public int Started;
			public ArrayList Finished = new ArrayList();

			public void NotifyStarted(TaskManager manager)
			{
				Started++;
			}

			public void NotifyProgress(TaskManager manager, DbTask task)
			{
				Finished.Add(task);
			}
		}

		[Fact]
		public void TaskRunsOffTheCallersThreadCompletesOnceAndObserversHearIt()
		{
			Recorder recorder = new Recorder();
			Observer observer = new Observer();
			DatabaseTask task = new TaskDbAccess().CreateDatabaseTask("SAMPLE", recorder, null);
			TaskManager manager = new TaskManager();
			manager.AddObserver(observer);
			manager.AddTask(task);
			manager.Run();
			// Wait must follow Run, or the asserts could read the Recorder before the worker
			// thread has completed the task.
			manager.Wait();

			Assert.Equal(1, recorder.Completions);
			Assert.Equal(1, recorder.Code);
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, recorder.CompletedOnThread);
			Assert.Equal(1, observer.Started);
			Assert.Same(task, Assert.Single(observer.Finished));
		}
	}
}
