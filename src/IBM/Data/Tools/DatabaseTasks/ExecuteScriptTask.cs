/*
 * Runs a SQL script on the task's connection inside one transaction, in three variants: Run
 * reports only through messages, RunSync returns the list produced by ExecuteScript, and
 * GetMessages also hands back error text through an out parameter. Each opens the connection,
 * begins a transaction, optionally switches the session schema to the connection's SchemaName,
 * runs the script with the config, then commits on success or rolls back on failure, and closes
 * the connection in finally. Run and GetMessages read the current schema first and switch back to
 * it afterward, on failure too; RunSync builds its own schema statement and never switches back.
 * completionCode ends as 1 on success and 2 on failure.
 */
using System;
using System.Data;
using System.Collections;
using IBM.Data.DB2;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.TaskFramework;

namespace IBM.Data.Tools.DatabaseTasks {
	/**
	 * <summary> This class will run sql script without changing auto-commit mode.
	 * </summary>
	 */
	public class ExecuteScriptTask : DbAccessTask
	{

		/// <summary>
		/// Script text handed to ExecuteScript; null or empty makes every run method return at once
		/// without touching the connection.
		/// </summary>
		private string script;
		/// <summary>
		/// Passed unchanged as the second argument of ExecuteScript.
		/// </summary>
		private string config;
		/// <summary>
		/// Static, so one logger is shared by all instances for RunSync tracing.
		/// </summary>
		private static TraceLogger runSyncTrace = new TraceLogger();
		/// <summary>
		/// Static, shared by all instances for Run tracing.
		/// </summary>
		private static TraceLogger runTrace = new TraceLogger();

		#region Properties
		/**
		 * <summary> Sets the Script property.
		 * </summary>
		 * <param name="value"> the value to assign Script property. 
		 * </param>
		 *
		 */
		public string Script
		{
			set
			{
				this.script = value;
			} //in set



			//------------ Getter Functions------------
			/**
			 * <summary> Returns the Script property.
			 * </summary>
			 */
			get
			{return this.script;}
		}


		/** <summary> Gets or sets the Config property.
		 * </summary>
		 */
		public string Config
		{
			get{return this.config;}
			set{this.config = value;}
		}
		#endregion


		/** <summary> Constructor for ExecuteScriptTask.
		 * </summary>
		 * <param name="scriptText"> the value to assign to the Script property. 
		 * </param>
		 * <param name="config"> the value to assign to the Config property. </param>
		 *
		 */ 
		public ExecuteScriptTask(string scriptText, string config,
			TaskFactory task_factory, TaskRequestor task_requestor, TaskManager task_manager,
			int type) : base(task_factory, task_requestor, task_manager,
			type) 
		{
			// The requestor is registered as a listener here; AddListener ignores a null
			// requestor.
			this.script = scriptText;
			this.config = config;

			this.AddListener(task_requestor);
		} //in constructor ExecuteScriptTask


		/// <summary>
		/// Added for back compatibility of old DmUI
		/// </summary>
		/// <param name="scriptText"></param>
		/// <param name="config"></param>
		/// <param name="task_factory"></param>
		/// <param name="task_manager"></param>
		/// <param name="type"></param> 
		public ExecuteScriptTask(string scriptText, string config,
			TaskFactory task_factory, TaskManager task_manager, int type)
			: base(task_factory, null, task_manager, type)
		{
			// The base gets a null requestor and no listener is registered, so callers must call
			// AddListener themselves to receive events.
			this.script = scriptText;
			this.config = config;
		} //in constructor ExecuteScriptTask

		/// <summary>
		/// To maintain backward compatibility in C# UI's to communicate
		/// with the Java UI
		/// </summary>
		/// <param name="listener"></param>
		public override void AddListener( TaskListener listener ) 
		{
			// A null listener gets no subscriptions.
			if (listener == null)
			{
				return;
			}

			// Only the immediate base type's full name is compared, so a listener matches only
			// when it derives directly from TaskRequestor; a TaskRequestor instance itself or a
			// deeper subclass takes the first branch.
			string name = listener.GetType().BaseType.ToString();
			
			// Case-sensitive exact comparison; listeners that do not match get message events as
			// well as completion and result-set events.
			if (string.Compare(name, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) != 0)
			{ 
				TaskCompletedEvent += new DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent += new DbTask.ResultSetEventHandler(listener.OnResultSet);
				MessageEvent += new DbTask.MessageEventHandler(listener.OnMessage);
			}
			else
			{
				// Listeners derived directly from TaskRequestor get completion and result sets but
				// are not subscribed to MessageEvent.
				TaskCompletedEvent += new DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent += new DbTask.ResultSetEventHandler(listener.OnResultSet);
			}
		} // AddListener

		 #region Methods

		/// <summary>
		/// Runs the script and reports the outcome through messages.
		/// </summary>
		public override void Run()
		{
			runTrace.TraceEntry("Run", TraceLogger.TraceLevel.Verbose, 1, "TaskExecuteScript.cs", 40);
			// An empty script leaves completionCode untouched and adds no message.
			if (this.script == null || this.script.Length == 0) {
				runTrace.TraceExit(50, 0);
				return;
			}
			string saved_schema = null;
			DataSet ds = null;
			try { 
				// The connection must be open before the transaction starts; the finally block
				// closes it whatever happens.
				this.DbConnection.Open();
				base.BeginTransaction();

				// The schema switch and the later switch back happen only when NameValidator
				// accepts SchemaName.
				if (NameValidator.IsValid(DbConnection.SchemaName))
				{
					ds = DbConnection.ExecuteQuery(DbConnection.GetCurrentSchemaStatement());
					// saved_schema is set only when the first table has at least one row;
					// otherwise it stays null and the switch back is skipped.
					if (ds != null && ds.Tables != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
					{
						saved_schema = (string)ds.Tables[0].Rows[0][0];
					}
					// The switch runs inside the transaction, after the current schema has been
					// read.
					DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(DbConnection.SchemaName));
				}

				ExecuteScript(this.script, this.config);

				// Switching back before the commit leaves the session on the schema it started
				// with.
				if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
				{
					DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
				}

				CompleteTransaction(DbCommitRollback.Commit);
				completionCode = 1;

				runTrace.TraceInfo(42, "completion notify success");
				this.AddMessage(CNLS.loadString("executedSuccessfully"));

			} // in try block
			catch(DB2Exception dbe)
			{
				// The switch back is attempted first and its own failure is swallowed so the
				// rollback below still runs.
				try
				{ 
					if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
					{ 
						DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
					} 
				} 
				catch (Exception) { }

				// With the connection still open the transaction is rolled back silently; only
				// when it has closed are the DB2 errors reported.
				if (DbConnection.AdoConn.State == ConnectionState.Open)
				{
					try
					{
						CompleteTransaction(DbCommitRollback.Rollback);
					}
					catch (Exception)
					{
					}
				}
				else
				{
					// One message per error, numbered from zero, e.g. "0: <GeneralError text>:
					// <message>: <native code>: <source>: <SQLSTATE>".
					for (int i = 0; i < dbe.Errors.Count; i++)
					{ 
						this.AddMessage(i.ToString() + ": " + CNLS.loadString("GeneralError") + ": " + dbe.Errors[i].Message + ": " + dbe.Errors[i].NativeError
							+ ": " + dbe.Errors[i].Source + ": " + dbe.Errors[i].SQLState);
					} //in for i<dbe.Errors.Count
				}

				completionCode = 2;
				runTrace.TraceInfo(44, "completion notify fail");
			} //in catch
			catch(System.Exception exp)
			{
				try
				{ 
					if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
					{ 
						DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
					} 
				} 
				catch (Exception) { }

				// The exception text is formatted through the GeneralErrorWindow string.
				string[] message1 = {exp.Message};
				this.AddMessage(CNLS.loadString("GeneralErrorWindow", message1));

				// A failing rollback is reported as a connection failure instead of being thrown.
				try {
					CompleteTransaction(DbCommitRollback.Rollback);
				} 
				catch (Exception) {
					string[] message = { CNLS.loadString("ConnectionFailed")};
					this.AddMessage(CNLS.loadString("GeneralErrorWindow", message));
				}

				completionCode = 2;
				runTrace.TraceInfo(46, "completion notify fail");
			} //in catch
			finally
			{
				// Close runs even if Open itself failed.
				if (DbConnection != null)
				{ 
					this.DbConnection.Close();
				} 
			} //in finally

			runTrace.TraceExit(50, 0);
		} //in public Run

        /// <summary>
        /// Synchronous Execution of this task.
        /// </summary>
        /// <returns>ArrayList returned by the script execution</returns>
        public override ArrayList RunSync()
	    {
            runSyncTrace.TraceEntry("RunSync", TraceLogger.TraceLevel.Verbose, 1, "TaskExecuteScript.cs", 10);
		    
            // Also the value returned when the script is empty or any step throws.
            ArrayList retValue = new ArrayList();
            if (this.script == null || this.script.Length == 0)
            {
                runSyncTrace.TraceExit(20, 0);
                return retValue;
            }
            string setSchemaStatement = null;
            try
            {
                this.DbConnection.Open();
                if (NameValidator.IsValid(DbConnection.SchemaName))
                {
                    // On z/OS the schema is set through SET CURRENT SQLID with embedded quotes
                    // doubled, so a schema O'B becomes 'O''B'; other platforms get an unquoted SET
                    // CURRENT SCHEMA.
                    if (DbConnection.PlatformName == DbPlatformName.ZOS)
                    {
                        setSchemaStatement = "set current sqlid ='" + DbConnection.SchemaName.Replace("'", "''") + "';";
                    }
                    else
                    {
                        setSchemaStatement = "set current schema " + DbConnection.SchemaName + ";";
                    }
                }

                // The statement is built before the transaction begins but executed inside it.
                base.BeginTransaction();

                if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(setSchemaStatement))
                {
                    DbConnection.ExecuteQuery(setSchemaStatement);
                }

                // Replaces the empty list only on success; an exception leaves retValue empty.
                retValue = ExecuteScript(this.script, this.config);

                CompleteTransaction(DbCommitRollback.Commit);
                completionCode = 1;
                // Listeners are notified of completion after the commit, before the success
                // message is added.
                Complete(1);
                AddMessage(CNLS.loadString("executedSuccessfully"));

            } // in try block
            catch (DB2Exception dbe)
            {
                // The test is the reverse of Run: a closed connection lists every DB2 error, an
                // open one is rolled back and only a rollback failure produces a message.
                if (DbConnection.AdoConn.State != ConnectionState.Open)
                {
                    for (int i = 0; i < dbe.Errors.Count; i++)
                    {
                        AddMessage(i.ToString() + ": " + CNLS.loadString("GeneralError") + ": " + dbe.Errors[i].Message + ": " + dbe.Errors[i].NativeError
                            + ": " + dbe.Errors[i].Source + ": " + dbe.Errors[i].SQLState);
                    } //in for i<dbe.Errors.Count
                }
                else
                {
                    try { CompleteTransaction(DbCommitRollback.Rollback); }
                    catch (Exception)
                    {
                        string[] message = { CNLS.loadString("ConnectionFailed") };
                        AddMessage(CNLS.loadString("GeneralErrorWindow", message));
                    }
                }

                completionCode = 2;
                Complete(2);
            } //in catch
            catch (System.Exception exp)
            {
                string[] message1 = { exp.Message };
                AddMessage(CNLS.loadString("GeneralErrorWindow", message1));
                try { CompleteTransaction(DbCommitRollback.Rollback); }
                catch (Exception)
                {
                    string[] message = { CNLS.loadString("ConnectionFailed") };
                    AddMessage(CNLS.loadString("GeneralErrorWindow", message));
                }
                completionCode = 2;
                Complete(2);
            } //in catch
            finally
            {
                if (DbConnection != null)
                {
                    this.DbConnection.Close();
                }
            } //in finally

            runSyncTrace.TraceExit(20, 0);
		    // Holds the ExecuteScript result on success and an empty list otherwise.
		    return retValue;
	    } //in public RunSync

        /// <summary>
        /// Runs the script synchronously and returns the error text of a failed run.
        /// </summary>
        /// <param name="msgString">the collected error text</param>
        /// <returns>ArrayList returned by the script execution</returns>
        public override ArrayList GetMessages(out string msgString)
        {
            ArrayList retValue = new ArrayList();
            // msgString stays null on success and for an empty script; only a failure sets it.
            msgString = null;
            if (this.script == null || this.script.Length == 0)
            {
                return retValue;
            }
            string saved_schema = null;
            DataSet ds = null;
            try
            {
                this.DbConnection.Open();
                base.BeginTransaction();

                if (NameValidator.IsValid(DbConnection.SchemaName))
                {
                    ds = DbConnection.ExecuteQuery(DbConnection.GetCurrentSchemaStatement());
                    if (ds != null && ds.Tables != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        saved_schema = (string)ds.Tables[0].Rows[0][0];
                    }
                    DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(DbConnection.SchemaName));
                }

                retValue = ExecuteScript(this.script, this.config);

                if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
                {
                    DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
                }

                CompleteTransaction(DbCommitRollback.Commit);
                completionCode = 1;
                Complete(completionCode);
                AddMessage(CNLS.loadString("executedSuccessfully"));

            } // in try block
            catch (DB2Exception dbe)
            {
                // Starts empty so the loop can append; entries are joined with no separator, so
                // two errors read "0: …: SQLSTATE1: …" immediately followed by "1: …".
                msgString = "";

                try {
                    if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
                    {
                        DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
                    }
                }
                catch (Exception) { }

                for (int i = 0; i < dbe.Errors.Count; i++)
                {
                    msgString += i.ToString() + ": " + CNLS.loadString("GeneralError")
                        + ": " + dbe.Errors[i].Message + ": " + dbe.Errors[i].NativeError + ": "
                        + dbe.Errors[i].Source + ": " + dbe.Errors[i].SQLState;
                } //in for i<dbe.Errors.Count

                // The DB2 text always reaches msgString; it is also added as a message only when
                // the connection has closed.
                if (DbConnection.AdoConn.State == ConnectionState.Open)
                {
                    try { CompleteTransaction(DbCommitRollback.Rollback); }
                    catch (Exception)
                    {
                        string[] message = { CNLS.loadString("ConnectionFailed") };
                        AddMessage(CNLS.loadString("GeneralErrorWindow", message));
                    }
                }
                else
                {
                    AddMessage(msgString);
                }

                completionCode = 2;
                Complete(2);
            } //in catch
            catch (System.Exception exp)
            {
                try {
                    if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
                    {
                        DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
                    }
                }
                catch (Exception) { }

                // For other exceptions the caller gets only the exception text; nothing is added
                // as a message unless the rollback fails.
                msgString = exp.Message;

                try { CompleteTransaction(DbCommitRollback.Rollback); }
                catch (Exception)
                {
                    string[] message = { CNLS.loadString("ConnectionFailed") };
                    AddMessage(CNLS.loadString("GeneralErrorWindow", message));
                }
                completionCode = 2;
                Complete(2);
            } //in catch
            finally
            {
                if (DbConnection != null)
                {
                    this.DbConnection.Close();
                }
            } //in finally

            // Holds the ExecuteScript result on success and an empty list on failure, with the
            // error text in msgString.
            return retValue;
        } //in public override ArrayList GetMessages(out string msgString)
        #endregion
    } //in public class ExecuteScriptTask
} //in namespace
