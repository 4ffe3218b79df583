using System;
using System.Collections;
using System.Data;

namespace IBM.Data.Tools.TaskFramework
{
	/// <summary>
	/// Base of every task: it reports messages, result sets and its completion
	/// to the listeners that were added to it.
	/// </summary>
	public abstract class DbTask
	{
		public delegate void TaskCompletedEventHandler(DbTask task, int completionCode);
		public delegate void ResultSetEventHandler(DbTask task, DataSet resultSet);
		public delegate void MessageEventHandler(DbTask task, string message);

		public TaskCompletedEventHandler TaskCompletedEvent;
		public ResultSetEventHandler ResultSetEvent;
		public MessageEventHandler MessageEvent;

		protected internal int completionCode;
		private int type;
		private bool completed;
		private readonly object completeLock = new object();

		public DbTask(TaskFactory factory, TaskRequestor requestor, TaskManager manager, int type)
		{
			this.type = type;
		}

		public int Type
		{
			get { return type; }
		}

		internal bool IsCompleted
		{
			get { lock (completeLock) { return completed; } }
		}

		public void AddMessage(string message)
		{
			MessageEventHandler handler = MessageEvent;
			if (handler != null)
				handler(this, message);
		}

		public void AddResultSet(DataSet resultSet)
		{
			ResultSetEventHandler handler = ResultSetEvent;
			if (handler != null)
				handler(this, resultSet);
		}

		/// <summary>
		/// Completes the task; the listeners hear of it once only.
		/// </summary>
		public void Complete(int code)
		{
			lock (completeLock)
			{
				if (completed)
					return;
				completed = true;
				completionCode = code;
			}
			TaskCompletedEventHandler handler = TaskCompletedEvent;
			if (handler != null)
				handler(this, code);
		}

		public abstract void Run();

		public abstract void AddListener(TaskListener listener);

		/// <summary>
		/// Runs the task on the caller's thread and completes it.
		/// </summary>
		public virtual ArrayList RunSync()
		{
			Run();
			Complete(completionCode);
			return new ArrayList();
		}

		public virtual ArrayList Execute()
		{
			return RunSync();
		}

		/// <summary>
		/// Runs the task on the caller's thread; a failed run hands back the messages it gave.
		/// </summary>
		public virtual ArrayList GetMessages(out string messages)
		{
			string collected = "";
			MessageEventHandler collector = delegate(DbTask task, string message) { collected += message + "\n"; };
			MessageEvent += collector;
			try
			{
				Run();
			}
			finally
			{
				MessageEvent -= collector;
			}
			Complete(completionCode);
			messages = (completionCode == 2) ? collected.Trim() : null;
			return new ArrayList();
		}
	}
}
