using System;
using System.Collections;
using IBM.Data.DB2;

using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.Utilities.Common;
namespace IBM.Data.Tools.DatabaseTasks
{
    /// <summary>
    /// This class handles Script Requests.  It runs the script tasks provided 
    /// with the constructor one after the other and stops at the first one
    /// that reports an error.
    /// </summary>
    public class BatchScriptTask : DbAccessTask
    {
        private ArrayList m_scripts;
        /// <summary>
        /// Creates a script requestor
        /// </summary>
        /// <param name="scripts">The script task list</param>
        /// <param name="factory">Factory that created the task</param>
        /// <param name="app">Requestor that is notified about the task</param>
        /// <param name="ctrl">Task manager</param>
        /// <param name="type">Run mode to be executed</param>
        public BatchScriptTask(ArrayList scripts, TaskFactory factory, TaskRequestor app, TaskManager ctrl, int type)
            : base(factory, app, ctrl, type)
        {
            m_scripts = scripts;
            // The requestor is registered at construction so it gets this task's events; a null
            // requestor is ignored.
            AddListener(app);
        }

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

        public override void Run()
        {

            String errorMessage = null;

            foreach (DbTask scriptTask in m_scripts)
            {

                // Scripts are taken in list order; only the error text is used and the returned
                // list is dropped.
                scriptTask.GetMessages(out errorMessage);

                //----
                // If error, notify the user and hence 
                // stop the loop.  
                // Do not continue.
                //----
                if (errorMessage != null && errorMessage.Length != 0)
                {
                    AddMessage(CNLS.loadString("ErrorwhileexecutingBatchscript") + ":" + errorMessage);
                    break;
                }
            }
            // errorMessage holds what the last task reported, so it is non-empty only when the
            // loop stopped on an error. 2 marks failure, 1 success, and an empty list gives 1.
            completionCode = (errorMessage != null && errorMessage.Length != 0) ? 2 : 1;
        }
    }
}
