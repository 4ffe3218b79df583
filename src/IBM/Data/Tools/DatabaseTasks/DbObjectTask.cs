/*
 * Runs two kinds of database tasks that query one named object over a DB2 connection and hand the
 * result to listeners. DbObjectTask fetches the object's data with its schema, and DbTableTask
 * fetches the object's columns. Run reports the outcome through result-set and message events.
 * GetMessages returns the DataSet in a list and any error text through an out parameter. Success
 * sets completionCode to 1 and calls Complete(1), failure uses 2 in both, and the connection is
 * closed in a finally block in every case.
 */
using System;
using System.Collections;
using System.Data;
using IBM.Data.DB2;

namespace IBM.Data.Tools.DatabaseTasks 
{ 
	public class DbObjectTask : DbAccessTask
	{
		private IBM.Data.Tools.db2vcxml.ObjectType  objectType;
		private string         owner;
		private string         uniqueName;
		/// <summary>
		/// Set either from the constructor argument or, in the shorter constructor, to a copy of
		/// uniqueName.
		/// </summary>
		private string         friendlyName;			// Friendly name.

		public IBM.Data.Tools.db2vcxml.ObjectType  ObjectType
		{
			get
			{
				return objectType;
			}
		}

		public string                FriendlyName
		{
			get
			{
				return friendlyName;
			}
		}

		public string     Owner
		{
			get
			{
				return owner;
			}
		}

		public string    UniqueName
		{
			get
			{
				return uniqueName;
			}
		}


		/// <summary>
		/// Registers the requestor as a listener straight away, so it receives events from the
		/// first Run.
		/// </summary>
		public DbObjectTask(IBM.Data.Tools.db2vcxml.ObjectType  objectType, string owner, string uniqueName, string friendlyName, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskRequestor requestor, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, requestor, manager, taskId)
		{
			this.objectType = objectType;
			this.owner = owner;
			this.uniqueName = uniqueName;
			this.friendlyName = friendlyName;

			this.AddListener(requestor);
		}


		/// <summary>
		/// Has no friendly-name parameter, so FriendlyName returns the same string as UniqueName.
		/// </summary>
		public DbObjectTask(IBM.Data.Tools.db2vcxml.ObjectType  objectType, string owner, string uniqueName, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskRequestor requestor, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, requestor, manager, taskId)
		{
			this.objectType = objectType;
			this.owner = owner;
			this.uniqueName = uniqueName;
			this.friendlyName = uniqueName;

			this.AddListener(requestor);
		}


		/// <summary>
		/// A null listener is ignored. The check compares only the listener's immediate base type
		/// name. A class that directly derives from TaskRequestor gets completion and result-set
		/// events but no messages. Every other listener also gets MessageEvent, including a plain
		/// TaskRequestor instance or a class two levels below it.
		/// </summary>
		public override void AddListener(IBM.Data.Tools.TaskFramework.TaskListener listener)
		{
			string baseTypeName;

			if (listener != null)
			{
				baseTypeName = listener.GetType().BaseType.ToString();
				if (String.Compare(baseTypeName, "IBM.Data.Tools.TaskFramework.TaskRequestor") == 0)
				{
					this.TaskCompletedEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);

					this.ResultSetEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.ResultSetEventHandler(listener.OnResultSet);
				}
				else
				{
					this.TaskCompletedEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);

					this.ResultSetEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.ResultSetEventHandler(listener.OnResultSet);
	
					this.MessageEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.MessageEventHandler(listener.OnMessage);
				}
			}
		}


		public override void Run()
		{
			System.Data.DataSet  dataSet;
			int                  index;

			try
			{
				// Whatever this returns is passed to AddResultSet, which raises the result-set
				// event for subscribed listeners.
				dataSet = DbConnection.GetObjectDataWithSchema(objectType, owner, uniqueName);
				this.AddResultSet(dataSet);
				base.completionCode = 1;
				this.Complete(1);
			}
			catch (DB2Exception e)
			{
				// Adds one message per DB2 error, prefixed with its index. For example, two errors
				// produce messages starting "0: " and "1: ", each followed by the localized
				// GeneralError text, the error's message, native code, source and SQL state.
				for (index = 0; index < e.Errors.Count; index++)
				{
					this.AddMessage(index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") +
					       ": " + e.Errors[index].Message +
					       ": " + e.Errors[index].NativeError +
					       ": " + e.Errors[index].Source +
					       ": " + e.Errors[index].SQLState);
				}
				base.completionCode = 2;
				this.Complete(2);
			}
			catch (Exception e)
			{
				// Any other exception becomes a single message, built from the localized
				// GeneralErrorWindow string with e.Message as its only argument.
				string[] args = new string [ 1 ];
				args[ 0 ] = e.Message;
				this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralErrorWindow", args));
				base.completionCode = 2;
				this.Complete(2);
			}
			finally
			{
				// Runs on success and on failure, so the connection is released whichever branch
				// completed the task.
				if (DbConnection != null)
				{
					DbConnection.Close();
				}
			}
		}


		/// <summary>
		/// Synchronous form of Run. It returns a list with at most one DataSet, still raises the
		/// result-set event through AddResultSet, and leaves messages null when the query succeeds.
		/// </summary>
		public override ArrayList GetMessages(out string messages)
		{
			ArrayList            results = new ArrayList();
			System.Data.DataSet  dataSet;
			int                  index;

			messages = null;
			try
			{
				dataSet = DbConnection.GetObjectDataWithSchema(objectType, owner, uniqueName);
				if (dataSet != null)
				{
					results.Add(dataSet);
					this.AddResultSet(dataSet);
				}
				base.completionCode = 1;
				this.Complete(1);
			}
			catch (DB2Exception e)
			{
				// Error entries are appended with no separator. Two errors give one string like
				// "0: ...: state1: ...: state".
				messages = "";
				for (index = 0; index < e.Errors.Count; index++)
				{
					messages += index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") +
					       ": " + e.Errors[index].Message +
					       ": " + e.Errors[index].NativeError +
					       ": " + e.Errors[index].Source +
					       ": " + e.Errors[index].SQLState;
				}
				base.completionCode = 2;
				this.Complete(2);
			}
			catch (Exception e)
			{
				messages = e.Message;
				// Roll back
				this.CompleteTransaction(IBM.Data.Tools.Commands.DbCommitRollback.Rollback);
				base.completionCode = 2;
				this.Complete(2);
			}
			finally
			{
				if (DbConnection != null)
				{
					DbConnection.Close();
				}
			}
			return results;
		}
	}

	/// <summary>
	/// Loads the column information for the named object, using the same event, completion-code and
	/// connection-closing pattern as DbObjectTask.
	/// </summary>
	public class DbTableTask : DbAccessTask
	{
		private IBM.Data.Tools.db2vcxml.ObjectType  objectType;
		private string         owner;
		private string         uniqueName;


		public IBM.Data.Tools.db2vcxml.ObjectType  ObjectType
		{
			get
			{
				return objectType;
			}
		}


		public string     Owner
		{
			get
			{
				return owner;
			}
		}


		public string    UniqueName
		{
			get
			{
				return uniqueName;
			}
		}


		public DbTableTask(IBM.Data.Tools.db2vcxml.ObjectType  objectType, string owner, string uniqueName, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskRequestor requestor, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, requestor, manager, taskId)
		{
			this.objectType = objectType;
			this.owner = owner;
			this.uniqueName = uniqueName;

			this.AddListener(requestor);
		}


		/// <summary>
		/// Passes a null requestor to the base and registers no listener, so the caller must call
		/// AddListener to receive any events.
		/// </summary>
		public DbTableTask(IBM.Data.Tools.db2vcxml.ObjectType  objectType, string owner, string uniqueName, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, null, manager, taskId)
		{
			this.objectType = objectType;
			this.owner = owner;
			this.uniqueName = uniqueName;
		}


		/// <summary>
		/// Unlike DbObjectTask, listeners that are not direct TaskRequestor subclasses get
		/// completion and message events but no result-set events.
		/// </summary>
		public override void AddListener(IBM.Data.Tools.TaskFramework.TaskListener listener)
		{
			string baseTypeName;

			if (listener != null)
			{
				baseTypeName = listener.GetType().BaseType.ToString();
				if (String.Compare(baseTypeName, "IBM.Data.Tools.TaskFramework.TaskRequestor") == 0)
				{
					this.TaskCompletedEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);

					this.ResultSetEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.ResultSetEventHandler(listener.OnResultSet);
				}
				else
				{
					this.TaskCompletedEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);

					this.MessageEvent +=
						new IBM.Data.Tools.TaskFramework.DbTask.MessageEventHandler(listener.OnMessage);
				}
			}
		}


		public override void Run()
		{
			System.Data.DataSet  dataSet;
			int                  index;

			try
			{
				dataSet = DbConnection.GetColumnsByName(objectType, owner, uniqueName);
				// A result set is published only when the DataSet exists and holds at least one
				// table. A null or table-less result still counts as success with code 1.
				if (dataSet != null)
				{
					if (dataSet.Tables.Count > 0)
					{
						this.AddResultSet(dataSet);
					}
				}

				base.completionCode = 1;
				this.Complete(1);
			}
			catch (DB2Exception e)
			{
				for (index = 0; index < e.Errors.Count; index++)
				{
					this.AddMessage(index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") +
					       ": " + e.Errors[index].Message +
					       ": " + e.Errors[index].NativeError +
					       ": " + e.Errors[index].Source +
					       ": " + e.Errors[index].SQLState);
				}
				base.completionCode = 2;
				this.Complete(2);
			}
			catch (Exception e)
			{
				string[] args = new string [ 1 ];
				args[ 0 ] = e.Message;
				this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralErrorWindow", args));
				base.completionCode = 2;
				this.Complete(2);
			}
			finally
			{
				if (DbConnection != null)
				{
					DbConnection.Close();
				}
			}
		}


		public override ArrayList GetMessages(out string messages)
		{
			ArrayList            results = new ArrayList();
			System.Data.DataSet  dataSet;
			int                  index;

			messages = null;
			try
			{
				// Gets the same column query as Run. With no tables the returned list is empty,
				// while messages stays null because no error occurred.
				dataSet = DbConnection.GetColumnsByName(objectType, owner, uniqueName);
				if (dataSet != null)
				{
					if (dataSet.Tables.Count > 0)
					{
						results.Add(dataSet);
						this.AddResultSet(dataSet);
					}
				}

				base.completionCode = 1;
				this.Complete(1);
			}
			catch (DB2Exception e)
			{
				messages = "";
				for (index = 0; index < e.Errors.Count; index++)
				{
					messages += index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") +
					       ": " + e.Errors[index].Message +
					       ": " + e.Errors[index].NativeError +
					       ": " + e.Errors[index].Source +
					       ": " + e.Errors[index].SQLState;
				}
				base.completionCode = 2;
				this.Complete(2);
			}
			catch (Exception e)
			{
				// Only the exception text is returned here, with no localized prefix and no
				// rollback before completing.
				messages = e.Message;
				base.completionCode = 2;
				this.Complete(2);
			}
			finally
			{
				if (DbConnection != null)
				{
					DbConnection.Close();
				}
			}
			return results;
		}
	}
}
