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
        /// <param name="runMode">Run mode to be executed</param>
        public BatchScriptTask(ArrayList scripts, TaskFactory factory, TaskRequestor app, TaskManager ctrl, int runMode)
            : base(factory, app, ctrl, runMode)
        {
            m_scripts = scripts;
            AddListener((TaskListener)app);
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

            String errorScript = null;

            foreach (DbTask taskRequestor in m_scripts)
            {

                taskRequestor.GetMessages(out errorScript);

                //----
                // If error, notify the user and hence 
                // stop the loop.  
                // Do not continue.
                //----
                if (errorScript != null && errorScript.Length != 0)
                {
                    AddMessage(CNLS.loadString("ErrorwhileexecutingBatchscript") + ":" + errorScript);
                    break;
                }
            }
            completionCode = (errorScript != null && errorScript.Length != 0) ? 2 : 1;
        }
    }
}
