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

		private string sp;
		private string config;
		private static TraceLogger tr = new TraceLogger();
		private static TraceLogger ta = new TraceLogger();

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
				this.sp = value;
			} //in set



			//------------ Getter Functions------------
			/**
			 * <summary> Returns the Script property.
			 * </summary>
			 */
			get
			{return this.sp;}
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
		 * <param name="conn_name"> the value to assign to the Script property. 
		 * </param>
		 * <param name="config"> the value to assign to the Config property. </param>
		 *
		 */ 
		public ExecuteScriptTask(string conn_name, string config,
			TaskFactory task_factory, TaskRequestor task_requestor, TaskManager task_manager,
			int enable_cancel_button) : base(task_factory, task_requestor, task_manager,
			enable_cancel_button) 
		{
			this.sp = conn_name;
			this.config = config;

			this.AddListener((TaskListener) task_requestor);
		} //in constructor ExecuteScriptTask


		/// <summary>
		/// Added for back compatibility of old DmUI
		/// </summary>
		/// <param name="conn_name"></param>
		/// <param name="config"></param>
		/// <param name="task_factory"></param>
		/// <param name="task_manager"></param>
		/// <param name="enable_cancel_button"></param> 
		public ExecuteScriptTask(string conn_name, string config,
			TaskFactory task_factory, TaskManager task_manager, int enable_cancel_button)
			: base(task_factory, null, task_manager, enable_cancel_button)
		{
			this.sp = conn_name;
			this.config = config;
		} //in constructor ExecuteScriptTask

		/// <summary>
		/// To maintain backward compatibility in C# UI's to communicate
		/// with the Java UI
		/// </summary>
		/// <param name="listener"></param>
		public override void AddListener( TaskListener listener ) 
		{
			if (listener == null)
			{
				return;
			}

			string name = listener.GetType().BaseType.ToString();
			
			if (string.Compare(name, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) != 0)
			{ 
				TaskCompletedEvent += new DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent += new DbTask.ResultSetEventHandler(listener.OnResultSet);
				MessageEvent += new DbTask.MessageEventHandler(listener.OnMessage);
			}
			else
			{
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
			ta.TraceEntry("Run", TraceLogger.TraceLevel.Verbose, 1, "TaskExecuteScript.cs", 40);
			if (this.sp == null || this.sp.Length == 0) {
				ta.TraceExit(50, 0);
				return;
			}
			string saved_schema = null;
			DataSet ds = null;
			try { 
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

				ExecuteScript(this.sp, this.config);

				if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
				{
					DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
				}

				CompleteTransaction(DbCommitRollback.Commit);
				completionCode = 1;

				ta.TraceInfo(42, "completion notify success");
				this.AddMessage(CNLS.loadString("executedSuccessfully"));

			} // in try block
			catch(DB2Exception dbe)
			{
				try
				{ 
					if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(saved_schema))
					{ 
						DbConnection.ExecuteQuery(DbConnection.BuildSetSchemaStatement(saved_schema));
					} 
				} 
				catch (Exception) { }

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
					for (int i = 0; i < dbe.Errors.Count; i++)
					{ 
						this.AddMessage(i.ToString() + ": " + CNLS.loadString("GeneralError") + ": " + dbe.Errors[i].Message + ": " + dbe.Errors[i].NativeError
							+ ": " + dbe.Errors[i].Source + ": " + dbe.Errors[i].SQLState);
					} //in for i<dbe.Errors.Count
				}

				completionCode = 2;
				ta.TraceInfo(44, "completion notify fail");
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

				string[] message1 = {exp.Message};
				this.AddMessage(CNLS.loadString("GeneralErrorWindow", message1));

				try {
					CompleteTransaction(DbCommitRollback.Rollback);
				} 
				catch (Exception) {
					string[] message = { CNLS.loadString("ConnectionFailed")};
					this.AddMessage(CNLS.loadString("GeneralErrorWindow", message));
				}

				completionCode = 2;
				ta.TraceInfo(46, "completion notify fail");
			} //in catch
			finally
			{
				if (DbConnection != null)
				{ 
					this.DbConnection.Close();
				} 
			} //in finally

			ta.TraceExit(50, 0);
		} //in public Run

        /// <summary>
        /// Synchronous Execution of this task.
        /// </summary>
        /// <returns>ArrayList returned by the script execution</returns>
        public override ArrayList RunSync()
	    {
            tr.TraceEntry("RunSync", TraceLogger.TraceLevel.Verbose, 1, "TaskExecuteScript.cs", 10);
		    
            ArrayList retValue = new ArrayList();
            if (this.sp == null || this.sp.Length == 0)
            {
                tr.TraceExit(20, 0);
                return retValue;
            }
            string make_current_schema = null;
            try
            {
                this.DbConnection.Open();
                if (NameValidator.IsValid(DbConnection.SchemaName))
                {
                    if (DbConnection.PlatformName == DbPlatformName.ZOS)
                    {
                        make_current_schema = "set current sqlid ='" + DbConnection.SchemaName.Replace("'", "''") + "';";
                    }
                    else
                    {
                        make_current_schema = "set current schema " + DbConnection.SchemaName + ";";
                    }
                }

                base.BeginTransaction();

                if (NameValidator.IsValid(DbConnection.SchemaName) && NameValidator.IsValid(make_current_schema))
                {
                    DbConnection.ExecuteQuery(make_current_schema);
                }

                retValue = ExecuteScript(this.sp, this.config);

                CompleteTransaction(DbCommitRollback.Commit);
                completionCode = 1;
                Complete(1);
                AddMessage(CNLS.loadString("executedSuccessfully"));

            } // in try block
            catch (DB2Exception dbe)
            {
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

            tr.TraceExit(20, 0);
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
            msgString = null;
            if (this.sp == null || this.sp.Length == 0)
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

                retValue = ExecuteScript(this.sp, this.config);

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

            return retValue;
        } //in public override ArrayList GetMessages(out string msgString)
        #endregion
    } //in public class ExecuteScriptTask
} //in namespace
