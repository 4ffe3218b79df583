/*
 * Lists database objects of one type through the task's DB2 connection, either as a task via Run
 * or synchronously via GetMessages. Both paths call GetObjectData with the constructor's object
 * type and filter and publish the DataSet only when it is non-null and holds at least one table.
 * They close the connection in a finally block. Completion code 1 is recorded whenever the query
 * does not throw, even if nothing came back, and code 2 only when an exception is caught. The
 * invocation type, name and schema from the second constructor are exposed through properties but
 * not used by either query path.
 */
using System;
using System.Collections;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.DB2;
using System.Data;
namespace IBM.Data.Tools.DatabaseTasks
{
	public class ObjectListTask : DbAccessTask
	{
		#region Class Data Members

        private FilterCriteria filter = null;
		private ObjectType objectType;
        /// <summary>
        /// With the first constructor this stays at the enum's default value, and the invocation
        /// name and schema stay null.
        /// </summary>
        private ObjectType invocationObjType;
        private string invocationObjName = null;
        private string invocationObjSchema = null;

		#endregion

		#region Public ObjectType Property
		public ObjectType ObjectType
		{
			get { return this.objectType; }
		}
		#endregion

        #region Public InvocationType Property
        public ObjectType InvocationObjType
        {
            get { return this.invocationObjType; }
        }
        #endregion

        #region Public InvocationObjName Property
        public string InvocationObjName
        {
            get { return this.invocationObjName; }
        }
        #endregion

        #region Public InvocationObjSchema Property
        public string InvocationObjSchema
        {
            get { return this.invocationObjSchema; }
        }
        #endregion

		#region Class Constructor
        public ObjectListTask(ObjectType objectType, FilterCriteria filter, TaskFactory factory, TaskRequestor requestor, TaskManager manager, int taskId)
            : base(factory, requestor, manager, taskId)
		{
			this.objectType = objectType;
            this.filter = filter;
			this.AddListener(requestor);
		}

        public ObjectListTask(ObjectType objectType, ObjectType invocationObjType, string invocationObjName, string invocationObjSchema, FilterCriteria filter, TaskFactory factory, TaskRequestor requestor, TaskManager manager, int taskId)
            : base(factory, requestor, manager, taskId)
        {
            this.objectType = objectType;
            this.filter = filter;
            this.invocationObjType = invocationObjType;
            this.invocationObjName = invocationObjName;
            this.invocationObjSchema = invocationObjSchema;
            this.AddListener(requestor);
        }


		#endregion

		#region AttachListeners
		public override void AddListener(TaskListener listener)
		{
			if (listener == null) return;
			// Compares only the listener's immediate base type. Direct subclasses of TaskRequestor
			// get completion and result-set events; every other listener gets completion and
			// message events.
			string baseTypeName = listener.GetType().BaseType.ToString();
			if (string.Compare(baseTypeName, "IBM.Data.Tools.TaskFramework.TaskRequestor" ) == 0)
			{
				TaskCompletedEvent += new TaskCompletedEventHandler (listener.OnTaskCompleted);
				ResultSetEvent +=  new ResultSetEventHandler (listener.OnResultSet);
			}
			else
			{
				TaskCompletedEvent += new TaskCompletedEventHandler (listener.OnTaskCompleted);
				MessageEvent +=  new MessageEventHandler (listener.OnMessage);
			}
		}
		#endregion

		#region Main Performer Method
		public override void Run()
		{
			try
			{
                DataSet ds = DbConnection.GetObjectData(this.objectType, this.filter);

				// A DataSet with no tables is treated like null: nothing is published, yet the
				// task still completes with code 1 below.
				if (ds != null && ds.Tables.Count != 0)
				{
					this.AddResultSet(ds);

					// No retrieval message is added for DATATYPE or ROUTINE. Every other type gets
					// the localized message naming the object type.
					if (this.objectType != ObjectType.DATATYPE)
					{
						if (this.objectType != ObjectType.ROUTINE)
						{
                            this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("TaskRetrievedFromDatabase", new string[] { db2vcxml.XmlHelper.GetObjectTypeName(this.objectType) }));
						}
					}
				}

				// Reached whether or not data was published, so code 1 means the query did not
				// throw, not that rows were found.
				this.completionCode = 1;
				this.Complete(1);
			}
            catch (DB2Exception de)
			{
				// Adds one message per DB2 error in the form "index: general error: message:
				// native error: source: SQLSTATE". For two errors the messages start with "0: "
				// and "1: ".
				for (int index = 0; index < de.Errors.Count; index ++)
				{
                    this.AddMessage(index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") + ": " + de.Errors[index].Message + ": " + de.Errors[index].NativeError + ": " + de.Errors[index].Source + ": " + de.Errors[index].SQLState);
				}	
				this.completionCode = 2;

				this.Complete(2);
			}
			catch (Exception e)
			{
				this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralErrorWindow", new string[]{e.Message}));
				this.completionCode = 2;
				this.Complete(2);
			}
			finally
			{
				// Closes the connection after success and after either catch block alike.
				if (DbConnection != null)
				{
					DbConnection.Close();
				}
			}
		}
        #endregion

        #region Synchronous Execute for Tools

        /// <summary>
        /// Returns a list holding the DataSet as its single element, or an empty list when the
        /// result is null, has no tables, or an exception occurs. messages is null unless an
        /// exception is caught. Events fire as in Run because the same AddResultSet, AddMessage and
        /// Complete calls are made.
        /// </summary>
        public override ArrayList GetMessages(out string messages)
        {
            ArrayList retVal = new ArrayList();

            messages = null;
            try
            {
                DataSet ds = DbConnection.GetObjectData(this.objectType, this.filter);

                if (ds != null && ds.Tables.Count != 0)
                {  
                    retVal.Add(ds);
                    this.AddResultSet(ds);

                    if (this.objectType != ObjectType.DATATYPE)
                    {
                        if (this.objectType != ObjectType.ROUTINE)
                        {
                          this.AddMessage(IBM.Data.Tools.Utilities.Common.CNLS.loadString("TaskRetrievedFromDatabase", new string[] { db2vcxml.XmlHelper.GetObjectTypeName(this.objectType) }));
                        }
                    }
                }

                this.completionCode = 1;
                this.Complete(1);
            }
            catch (DB2Exception de)
            {
                // Starts empty so the errors can be appended. The entries are joined with no
                // separator, so the second error's "1: " follows the first one's SQLSTATE
                // directly.
                messages = "";
                for (int index = 0; index < de.Errors.Count; index++)
                {
                    messages += index + ": " + IBM.Data.Tools.Utilities.Common.CNLS.loadString("GeneralError") + ": " + de.Errors[index].Message + ": " + de.Errors[index].NativeError + ": " + de.Errors[index].Source + ": " + de.Errors[index].SQLState;
                }
                this.completionCode = 2;

                this.Complete(2);
            }
            catch (Exception e)
            {
                // Only the raw exception message is returned; Run wraps it in the localized
                // GeneralErrorWindow text instead.
                messages =  e.Message;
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
