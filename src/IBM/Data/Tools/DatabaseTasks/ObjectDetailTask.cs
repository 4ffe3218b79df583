/*
 * Fetches column details for one database object type through the task's DB2 connection, either as
 * a task via Run or synchronously via GetMessages. Both paths call GetColumnsByCriteria with the
 * object type and filter given to the constructor and publish any returned DataSet as a result
 * set. They record completion code 1 when data came back and 2 on a null result or a caught
 * exception, and they close the connection in a finally block. AddListener decides which events a
 * listener receives.
 */
using System;
using IBM.Data.Tools.TaskFramework;
using System.Data;

using IBM.Data.DB2;
using System.Collections;
using System.Xml.Serialization;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.DatabaseTasks
{
    public class ObjectDetailTask : DbAccessTask
	{   
		#region Class Data Members
		private ObjectType objectType;
		private FilterCriteria filter;
		private string connName;
		#endregion

		#region Class ConnName Property
		/// <summary>
		/// Reads the connection name before handing the options to the base class; with null
		/// options connName keeps its old value, but null is still passed to base.Initialize.
		/// </summary>
		internal void Initialize(CatalogOptions options)
		{
			if (options != null)
			{
				connName = options.GetConnectionName();
			}
		    	
			base.Initialize (options);
		}
		
		public string ConnName
		{
			get { return this.connName; }
			set { this.connName = value; }
		}

		#endregion

		#region Class ObjectType Property
		public db2vcxml.ObjectType ObjectType
		{
			get { return this.objectType; }
		}
		#endregion

		#region ClassFilter Property
		public db2vcxml.FilterCriteria Filter
		{
			get { return this.filter; }
		}
		#endregion

		#region Class Construvtors
        public ObjectDetailTask(ObjectType objectType, FilterCriteria filter, TaskFactory factory, TaskRequestor requestor, TaskManager manager, int taskId)
            : base(factory, requestor, manager, taskId)
		{
            this.objectType = objectType;
            this.filter = filter;

			this.AddListener(requestor);
		}

        /// <summary>
        /// Passes a null requestor to the base and subscribes no listener, so nothing receives this
        /// task's events until AddListener is called.
        /// </summary>
        public ObjectDetailTask(ObjectType objectType, FilterCriteria filter, TaskFactory factory, TaskManager manager, int taskId)
            : base(factory, null, manager, taskId)
        {
            this.objectType = objectType;
            this.filter = filter;
        }
		#endregion

		#region AttachListeners
		public override void AddListener(TaskListener listener)
		{
            if (listener == null) return;

            // Only the listener's immediate base type is compared. A class deriving directly from
            // TaskRequestor gets completion and result-set events; any other listener, including a
            // deeper subclass, gets completion and message events.
            string baseTypeName = listener.GetType().BaseType.ToString();
            if (string.Compare(baseTypeName, "IBM.Data.Tools.TaskFramework.TaskRequestor") == 0)
            {
                TaskCompletedEvent +=  new TaskCompletedEventHandler (listener.OnTaskCompleted);
                ResultSetEvent +=  new ResultSetEventHandler (listener.OnResultSet);
            }
            else
            {
                TaskCompletedEvent +=  new TaskCompletedEventHandler (listener.OnTaskCompleted);
                MessageEvent += new MessageEventHandler(listener.OnMessage);
            }
		}
		#endregion

		#region Main Performer Method
		public override void Run()
		{
		    try
			{
                DataSet ds = this.DbConnection.GetColumnsByCriteria(objectType, filter);
                if (ds != null)
				{
					this.AddResultSet(ds);
					this.completionCode = 1;
					this.Complete(1);

                    // Here the retrieval message is added after Complete(1), whereas GetMessages
                    // adds it before completing.
                    this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("TaskRetrievedDetailsFromDatabase", new string[] { db2vcxml.XmlHelper.GetObjectTypeName(this.objectType) }));
				}
				else
				{
					this.completionCode = 2;
					this.Complete(2);
				}
			}
            catch (DB2Exception de)
			{
				// Adds one message per DB2 error: the index, localized general error text,
				// message, native error, source and SQLSTATE, joined by ": ". With two errors the
				// messages begin "0: " and "1: ".
				for (int index = 0; index < de.Errors.Count; index++)
				{
                    this.AddMessage(index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") + ": " + de.Errors[index].Message + ": " + de.Errors[index].NativeError + ": " + de.Errors[index].Source + ": " + de.Errors[index].SQLState)	;
				}
				this.completionCode = 2;
				this.Complete(2);
            }
            catch (Exception e)
            {
                this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralErrorWindow", new string[] { e.Message }));
                this.completionCode = 2;
                this.Complete(2);

            }
            finally
            {
                // Runs after success, a null result and both catch blocks, so the connection is
                // closed when each call ends.
                if (DbConnection != null)
                {
                    DbConnection.Close();
                }
            }
		}
		#endregion 

        #region Synchronous Execute for Tools

        /// <summary>
        /// Returns a list holding the DataSet as its only element, or an empty list on a null
        /// result or exception. messages stays null unless an exception is caught, and result-set,
        /// message and completion events still fire as in Run.
        /// </summary>
        public override ArrayList GetMessages(out string messages)
        {
            ArrayList retVal = new ArrayList();


            messages = null;
            try
            {
                DataSet ds = this.DbConnection.GetColumnsByCriteria(this.objectType, this.filter);
                if (ds != null)
                {
                    retVal.Add(ds);
                    this.AddResultSet(ds);

                    this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("TaskRetrievedDetailsFromDatabase", new string[] { db2vcxml.XmlHelper.GetObjectTypeName(this.objectType) }));
                    this.completionCode = 1;
                    this.Complete(1);
                }
                else
                {
                    this.completionCode = 2;
                    this.Complete(2);
                }
            }
            catch (DB2Exception de)
            {
                messages = "";
                for (int index = 0; index < de.Errors.Count; index++)
                {
                    // All errors go into one string with no separator, so a second error's "1: "
                    // directly follows the first error's SQLSTATE.
                    messages += index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") + ": " + de.Errors[index].Message + ": " + de.Errors[index].NativeError + ": " + de.Errors[index].Source + ": " + de.Errors[index].SQLState;
                }
                this.completionCode = 2;
                this.Complete(2);
            }
            catch (Exception e)
            {
                messages = e.Message;
                this.completionCode = 2;
                this.Complete(2);
            }
            finally
            {
                if (DbConnection != null)
                {
                    DbConnection.Close();
                }
            }

            return retVal;
        }
        #endregion
	}
}
