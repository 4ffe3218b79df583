using System;
using System.Collections;
using System.Threading;

namespace IBM.Data.Tools.TaskFramework
{
	/// <summary>
	/// Runs the tasks a caller hands it off the caller's thread, one after the other,
	/// and tells its observers when it starts work and as each task finishes.
	/// </summary>
	public class TaskManager
	{
		private ArrayList observers = new ArrayList();
		private ArrayList pending = new ArrayList();
		private ArrayList workers = new ArrayList();

		public void AddObserver(ITaskObserver observer)
		{
			lock (observers)
			{
				observers.Add(observer);
			}
		}

		public void AddTask(DbTask task)
		{
			lock (pending)
			{
				pending.Add(task);
			}
		}

		/// <summary>
		/// Starts the tasks added so far and returns at once.
		/// </summary>
		public void Run()
		{
			ArrayList tasks;
			lock (pending)
			{
				tasks = new ArrayList(pending);
				pending.Clear();
			}
			Thread worker = new Thread(delegate() { RunTasks(tasks); });
			worker.IsBackground = true;
			lock (workers)
			{
				workers.Add(worker);
			}
			worker.Start();
		}

		/// <summary>
		/// Waits until every task started through Run has finished.
		/// </summary>
		public void Wait()
		{
			ArrayList started;
			lock (workers)
			{
				started = new ArrayList(workers);
			}
			foreach (Thread worker in started)
				worker.Join();
		}

		private void RunTasks(ArrayList tasks)
		{
			foreach (ITaskObserver observer in Observers())
				observer.NotifyStarted(this);
			foreach (DbTask task in tasks)
			{
				try
				{
					task.Run();
				}
				catch (Exception e)
				{
					task.AddMessage(e.Message);
					task.completionCode = 2;
				}
				if (!task.IsCompleted)
					task.Complete(task.completionCode);
				foreach (ITaskObserver observer in Observers())
					observer.NotifyProgress(this, task);
			}
		}

		private ArrayList Observers()
		{
			lock (observers)
			{
				return new ArrayList(observers);
			}
		}
	}
}
