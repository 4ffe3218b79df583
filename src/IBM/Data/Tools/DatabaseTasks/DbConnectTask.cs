/*
 * Runs two DB2 tasks over the connection held by the DbAccessTask base. One checks a connection
 * with the given credentials, and the other fetches data for a named object as a DataSet. Both
 * report through events that AddListener wires up, with completionCode 1 meaning success and 2
 * meaning failure, and both close the base connection in a finally block. DbConnectTask does its
 * work in Execute and leaves Run empty. ObjectRetrievalTask works either in Run or in GetMessages,
 * which returns the DataSet directly and puts errors in an out string. Each DB2 error becomes one
 * index-prefixed text with its message, native code, source and SQLState.
 */
namespace IBM.Data.Tools.DatabaseTasks
{
    using IBM.Data.DB2;
    using IBM.Data.Tools.db2vcxml;
    using IBM.Data.Tools.Commands;
    using IBM.Data.Tools.TaskFramework;
    using IBM.Data.Tools.Utilities.Common;
    using System;
    using System.Collections;
    using System.Data;

    public class DbConnectTask : DbAccessTask
    {
        public string ConnectionString;
        public string UserId;
        public string Password;
        /// <summary>
        /// A fresh GUID for each task instance, passed to TestConnection with the credentials.
        /// </summary>
        public string RequestId;
        /// <summary>
        /// ServerInfo, ErrorMessage and ReturnCode are filled as out arguments by TestConnection;
        /// on failure Execute sets ReturnCode itself, to -100 for a DB2Exception or -101 for any
        /// other exception.
        /// </summary>
        public string ServerInfo;
        public string ErrorMessage;
        public int ReturnCode;

        public DbConnectTask(string connectionString, string userId, string password, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskRequestor requestor, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, requestor, manager, taskId)
        {
            this.ConnectionString = connectionString;
            this.UserId = userId;
            this.Password = password;
            this.RequestId = Guid.NewGuid().ToString();
            // The requestor is registered at construction, so it receives this task's events; a
            // null requestor is ignored by AddListener.
            this.AddListener(requestor);
        }

        public override void AddListener(IBM.Data.Tools.TaskFramework.TaskListener listener)
        {
            Type baseType = null;
            if (listener != null)
            {
                baseType = listener.GetType().BaseType;
                // Only the listener's immediate base type is checked, so a class two levels below
                // SecondaryTaskRequestor takes the first branch; secondary requestors get no
                // MessageEvent.
                if (baseType != typeof(IBM.Data.Tools.TaskFramework.SecondaryTaskRequestor))
                {
                    base.TaskCompletedEvent += new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
                    base.ResultSetEvent += new IBM.Data.Tools.TaskFramework.DbTask.ResultSetEventHandler(listener.OnResultSet);
                    base.MessageEvent += new IBM.Data.Tools.TaskFramework.DbTask.MessageEventHandler(listener.OnMessage);
                }
                else
                {
                    base.TaskCompletedEvent += new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
                    base.ResultSetEvent += new IBM.Data.Tools.TaskFramework.DbTask.ResultSetEventHandler(listener.OnResultSet);
                }
            }
        }

        /// <summary>
        /// Intentionally empty; the connection test runs only through Execute.
        /// </summary>
        public override void Run()
        {
        }

        public override ArrayList Execute()
        {
            string errorText;
            int index;
            ArrayList results = new ArrayList();
            try
            {
                // The connection is opened before TestConnection and closed again in the finally
                // block below.
                base.DbConnection.Open();
                base.DbConnection.TestConnection(this.ConnectionString, this.UserId, this.Password, this.RequestId, out this.ServerInfo, out this.ErrorMessage, out this.ReturnCode);
                try
                {
                    // A failed commit is swallowed, so the test is still reported as successful.
                    this.CompleteTransaction(IBM.Data.Tools.Commands.DbCommitRollback.Commit);
                }
                catch (Exception )
                {
                }
                // completionCode is set before Complete(1) so it already holds the result when
                // Complete runs.
                base.completionCode = 1;
                base.Complete(1);
                // The returned list is always empty; callers read ServerInfo, ErrorMessage and
                // ReturnCode instead.
                return results;
            }
            catch (DB2Exception db2exception)
            {
                this.ReturnCode = -100;
                errorText = "";
                // With two errors, messages "0: ..." and "1: ..." are each sent separately and
                // joined with no separator into ErrorMessage.
                for (index = 0; index < db2exception.Errors.Count; index++)
                {
                    string message = index.ToString() + ": " + CNLS.loadString("GeneralError") + ": " + db2exception.Errors[index].Message + ": " + db2exception.Errors[index].NativeError.ToString() + ": " + db2exception.Errors[index].Source + ": " + db2exception.Errors[index].SQLState;
                    this.AddMessage(message);
                    errorText = errorText + message;
                }
                this.ErrorMessage = errorText;
                try
                {
                    // Rollback errors are swallowed so that the failure is still reported with
                    // code 2.
                    this.CompleteTransaction(IBM.Data.Tools.Commands.DbCommitRollback.Rollback);
                }
                catch (Exception )
                {
                }
                base.completionCode = 2;
                base.Complete(2);
                return results;
            }
            catch (Exception exception)
            {
                string[] exceptionArgs = new string[1];
                // exception.ToString() includes the exception type and stack trace, not just the
                // message.
                exceptionArgs[0] = exception.ToString();
                string[] windowArgs = new string[] { CNLS.loadString("GeneralExceptionNoCode", exceptionArgs) };
                this.AddMessage(CNLS.loadString("GeneralErrorWindow", windowArgs));
                this.ReturnCode = -101;
                // ErrorMessage gets the inner formatted text, while the posted message wraps it
                // again in the GeneralErrorWindow text.
                this.ErrorMessage = windowArgs[0];
                base.completionCode = 2;
                base.Complete(2);
                return results;
            }
            finally
            {
                // Runs after every return above, so the connection is closed on both success and
                // failure.
                if (base.DbConnection != null)
                {
                    base.DbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Carries no stored messages: always an empty list with a null errorMessage.
        /// </summary>
        public override ArrayList GetMessages(out string errorMessage)
        {
            errorMessage = null;
            return new ArrayList();
        }
    }

    /// <summary>
    /// Retrieves the data for one object, identified by type, owner and unique name, through
    /// GetObjectDataByName on the base connection.
    /// </summary>
    public class ObjectRetrievalTask : DbAccessTask
    {
        private ObjectType objectType;
        private string owner;
        private string uniqueName;
        private string config;

        /// <summary>
        /// Set only by the four-argument constructor and null otherwise; no code here reads it.
        /// </summary>
        public string Config
        {
            get
            {
                return this.config;
            }
        }

        public ObjectType ObjectType
        {
            get
            {
                return this.objectType;
            }
        }

        public string UniqueName
        {
            get
            {
                return this.uniqueName;
            }
        }

        public string Owner
        {
            get
            {
                return this.owner;
            }
        }

        public ObjectRetrievalTask(ObjectType objectType, string owner, string uniqueName, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskRequestor requestor, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, requestor, manager, taskId)
        {
            this.objectType = objectType;
            this.owner = owner;
            this.uniqueName = uniqueName;
            this.AddListener(requestor);
        }

        public ObjectRetrievalTask(ObjectType objectType, string owner, string uniqueName, string config, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskRequestor requestor, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, requestor, manager, taskId)
        {
            this.objectType = objectType;
            this.owner = owner;
            this.uniqueName = uniqueName;
            this.config = config;
            this.AddListener(requestor);
        }

        /// <summary>
        /// Passes a null requestor to the base and registers no listener, so listeners must be
        /// added later through AddListener.
        /// </summary>
        public ObjectRetrievalTask(ObjectType objectType, string owner, string uniqueName, IBM.Data.Tools.TaskFramework.TaskFactory factory, IBM.Data.Tools.TaskFramework.TaskManager manager, int taskId) : base(factory, null, manager, taskId)
        {
            this.objectType = objectType;
            this.owner = owner;
            this.uniqueName = uniqueName;
        }

        public override void AddListener(IBM.Data.Tools.TaskFramework.TaskListener listener)
        {
            string baseTypeName = null;
            if (listener == null)
            {
                return;
            }
            // Compares the full name of the immediate base type, case-sensitively. Direct
            // TaskRequestor subclasses get result sets but no messages, and all other listeners
            // get messages but no result sets.
            baseTypeName = listener.GetType().BaseType.ToString();
            if (string.Compare(baseTypeName, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) != 0)
            {
                base.TaskCompletedEvent += new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
                base.MessageEvent += new IBM.Data.Tools.TaskFramework.DbTask.MessageEventHandler(listener.OnMessage);
            }
            else
            {
                base.TaskCompletedEvent += new IBM.Data.Tools.TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
                base.ResultSetEvent += new IBM.Data.Tools.TaskFramework.DbTask.ResultSetEventHandler(listener.OnResultSet);
            }
        }

        public override void Run()
        {
            DataSet dataSet;
            try
            {
                dataSet = base.DbConnection.GetObjectDataByName(this.objectType, this.owner, this.uniqueName);
                // AddResultSet is called even when dataSet is null.
                this.AddResultSet(dataSet);
                // The checks short-circuit left to right, so a null or empty DataSet, no tables or
                // no rows in the first table adds a NoDataRetrieved message without throwing.
                if ((dataSet == null) || (dataSet.Tables == null) || (dataSet.Tables.Count == 0) || (dataSet.Tables[0].Rows == null) || (dataSet.Tables[0].Rows.Count == 0))
                {
                    this.AddMessage(CNLS.loadString("NoDataRetrieved"));
                }
                // An empty result still counts as success with code 1.
                base.completionCode = 1;
                base.Complete(1);
            }
            catch (DB2Exception db2exception)
            {
                // Each DB2 error is sent as its own message; with zero errors no message is added
                // but the task still completes with 2.
                for (int index = 0; index < db2exception.Errors.Count; index++)
                {
                    this.AddMessage(index.ToString() + ": " + CNLS.loadString("GeneralError") + ": " + db2exception.Errors[index].Message + ": " + db2exception.Errors[index].NativeError.ToString() + ": " + db2exception.Errors[index].Source + ": " + db2exception.Errors[index].SQLState);
                }
                base.completionCode = 2;
                base.Complete(2);
            }
            catch (Exception exception)
            {
                string[] messageArgs = new string[1];
                // Uses only exception.Message, unlike DbConnectTask, which passes the full
                // ToString().
                messageArgs[0] = exception.Message;
                this.AddMessage(CNLS.loadString("GeneralErrorWindow", messageArgs));
                base.completionCode = 2;
                base.Complete(2);
            }
            finally
            {
                if (base.DbConnection != null)
                {
                    base.DbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Does its own retrieval rather than reusing a result from Run, and returns a list holding
        /// the DataSet only when it is non-null.
        /// </summary>
        public override ArrayList GetMessages(out string errorMessage)
        {
            DataSet dataSet;
            ArrayList list = new ArrayList();
            errorMessage = null;
            try
            {
                dataSet = base.DbConnection.GetObjectDataByName(this.objectType, this.owner, this.uniqueName);
                if (dataSet != null)
                {
                    list.Add(dataSet);
                    // The DataSet is also sent to result-set listeners, so the caller gets it both
                    // in the list and through the event.
                    this.AddResultSet(dataSet);
                }
                if ((dataSet == null) || (dataSet.Tables == null) || (dataSet.Tables.Count == 0) || (dataSet.Tables[0].Rows == null) || (dataSet.Tables[0].Rows.Count == 0))
                {
                    this.AddMessage(CNLS.loadString("NoDataRetrieved"));
                }
                // On success only completionCode is set here; Complete is not called, while both
                // failure paths call Complete(2).
                base.completionCode = 1;
                return list;
            }
            catch (DB2Exception db2exception)
            {
                // Starts at an empty string so the loop can append; with no DB2 errors the caller
                // gets "" rather than null.
                errorMessage = "";
                for (int index = 0; index < db2exception.Errors.Count; index++)
                {
                    // The error texts are joined with no separator; for example, two errors give
                    // "0: ...1: ...".
                    errorMessage = errorMessage + index.ToString() + ": " + CNLS.loadString("GeneralError") + ": " + db2exception.Errors[index].Message + ": " + db2exception.Errors[index].NativeError.ToString() + ": " + db2exception.Errors[index].Source + ": " + db2exception.Errors[index].SQLState;
                }
                base.completionCode = 2;
                base.Complete(2);
                return list;
            }
            catch (Exception exception)
            {
                // Non-DB2 failures expose only the exception message, and the returned list stays
                // empty.
                errorMessage = exception.Message;
                base.completionCode = 2;
                base.Complete(2);
                return list;
            }
            finally
            {
                // As in Run, the connection is closed after whichever return path was taken.
                if (base.DbConnection != null)
                {
                    base.DbConnection.Close();
                }
            }
        }
    }
}
