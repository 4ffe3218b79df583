using System;
using IBM.Data.DB2;

using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.Utilities.Common;
namespace IBM.Data.Tools.DatabaseTasks
{
    /// <summary>
    /// This class reports the outcome of a create database or drop database
    /// request to all the listeners attached to the task.
    /// </summary>
    public class DatabaseTask : DbTask
    {
        /// <summary>
        /// These are the task kinds compared against Type in Run. Any other kind makes Run report
        /// nothing and leaves completionCode as it was.
        /// </summary>
        internal const int CreateDatabaseType = 12;
        internal const int DropDatabaseType = 13;
        private const int StatusDone = 1;
        private const int StatusError = 2;

        private string m_dbName;

        /// <summary>
        /// Gets or sets the name of the database
        /// </summary>
        public string DbName
        {
            set { m_dbName = value; }
            get { return m_dbName; }

        }

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="dbName">Name of the database</param>
        /// <param name="factory">Factory that created the task</param>
        /// <param name="app">Requestor that is notified about the task</param>
        /// <param name="ctrl">Task manager</param>
        /// <param name="type">Run mode to be executed</param>
        public DatabaseTask(string dbName, TaskFactory factory, TaskRequestor app, TaskManager ctrl, int type)
            : base(factory, app, ctrl, type)
        {
            m_dbName = dbName;
            AddListener(app);
        }
        /// <summary>
        /// The match is case-sensitive and checks only the listener's immediate base type.
        /// Listeners deriving directly from TaskRequestor also receive messages; all others receive
        /// only completion and result-set events.
        /// </summary>
        public override void AddListener(TaskListener listener)
        {
            if (listener == null)
            {
                return;
            }
            else if (String.Compare(listener.GetType().BaseType.ToString(), "IBM.Data.Tools.TaskFramework.TaskRequestor", false) == 0)
            {
                TaskCompletedEvent += new TaskFramework.DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
                ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);
                MessageEvent += new MessageEventHandler(listener.OnMessage);
            }
            else
            {
                TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);
                ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);
            }
        }
        /// <summary>
        /// Reports whether the database was created or dropped.  On failure
        /// the error details are reported and the task is marked as failed.
        /// </summary>
        public override void Run()
        {

            // Run makes no database call itself; it only reports the outcome chosen by Type.
            String[] rep;

            try
            {

                if (Type == CreateDatabaseType)
                {
                    completionCode = StatusDone;
                    rep = new String[] { m_dbName };
                    AddMessage(CNLS.loadString("DatabaseCreatedSuccessfully",rep));
                }
                else if (Type == DropDatabaseType)
                {
                    completionCode = StatusDone;
                    rep = new String[] { m_dbName };
                    AddMessage(CNLS.loadString("DatabaseDroppedSuccessfully",rep));
                }
            }
            catch (DB2Exception e)
            {
                // The failure message is picked by the same Type test as the success message, and
                // each DB2 error then gets its own numbered line.
                String[] val = { m_dbName };
                if (Type == CreateDatabaseType)
                {
                    AddMessage(CNLS.loadString("DatabaseCreateFailed", val));
                }
                else if (Type == DropDatabaseType)
                {
                    AddMessage(CNLS.loadString("DatabaseDropFailed", val));
                }
                for (int i = 0; i < e.Errors.Count; i++)
                {
                    AddMessage(i + ": " + CNLS.loadString("GeneralError") + ": "
                                    + e.Errors[i].Message + ": "
                                    + e.Errors[i].NativeError + ": "
                                    + e.Errors[i].Source + ": "
                                    + e.Errors[i].SQLState);
                }
                completionCode = StatusError;
            }
            catch (Exception e)
            {
                String[] val = { m_dbName };
                if (Type == CreateDatabaseType)
                {
                    AddMessage(CNLS.loadString("DatabaseCreateFailed", val));
                }
                else if (Type == DropDatabaseType)
                {
                    AddMessage(CNLS.loadString("DatabaseDropFailed", val));
                }

                String[] msg = { e.Message };
                AddMessage(CNLS.loadString("GeneralErrorWindow", msg));
                completionCode = StatusError;
            }
        }
    }
}
