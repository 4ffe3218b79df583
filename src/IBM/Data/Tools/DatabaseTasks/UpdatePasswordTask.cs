/*
 * Runs a password-update routine as a task. The constructors rebuild the shared ScriptSettings
 * parameter list: input values first, then two output parameters, outmsg and outrc. GetMessages
 * opens the connection and, when a commit or rollback mode is set, wraps the pre-exec script, the
 * result fetch and the post-exec script in a transaction. It then reads the trailing outputs into
 * returnCode and message and completes with 1 or 2. Run is empty, so the work happens in
 * GetMessages.
 */
using System;
using System.Collections;
using System.Data;
using IBM.Data.DB2;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.Commands;

namespace IBM.Data.Tools.DatabaseTasks
{
	public class UpdatePasswordTask : RoutineTask
	{
		public readonly ScriptSettings settings;
		public string message;
		public int returnCode;
		public string url;
		private static TraceLogger traceLogger = new TraceLogger();

		public UpdatePasswordTask(string group, string password, CatalogOptions options, ScriptSettings scriptSettings, TaskFactory factory, TaskRequestor requestor, TaskManager manager, int kind) : base("db2eas.updatepassword", ObjectType.spUpdatePassword, scriptSettings, factory, requestor, manager, kind)
		{
			this.settings = scriptSettings;
			// Replaces the list on the caller's ScriptSettings object, so any parameters it held
			// before are dropped.
			settings.Parms = new System.Collections.ArrayList();
			this.AddPasswordParameters(group, password);
			DB2Parameter parameter = new DB2Parameter("outmsg", DB2Type.VarChar, 250);
			parameter.Direction = ParameterDirection.Output;
			settings.Parms.Add(parameter);
			parameter = new DB2Parameter("outrc", DB2Type.Integer);
			parameter.Direction = ParameterDirection.Output;
			settings.Parms.Add(parameter);
			this.DisplayGrid = false;
		}

		public UpdatePasswordTask(string group, string password, string userId, string userPassword, CatalogOptions options, ScriptSettings scriptSettings, TaskFactory factory, TaskRequestor requestor, TaskManager manager, int kind) : base("db2eas.updatepassword", ObjectType.spUpdatePassword, scriptSettings, factory, requestor, manager, kind)
		{
			this.settings = scriptSettings;
			settings.Parms = new System.Collections.ArrayList();
			this.AddPasswordParameters(group, password);
			DB2Parameter parameter = null;
			// The wuid and wpwd inputs are added only when both credentials pass NameValidator;
			// otherwise the list matches the first constructor's. They go in before the outputs,
			// keeping outrc last and outmsg second-to-last.
			if (NameValidator.IsValid(userId) && NameValidator.IsValid(userPassword))
			{
				parameter = new DB2Parameter("wuid", DB2Type.VarChar, 50);
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = userId;
				settings.Parms.Add(parameter);
				parameter = new DB2Parameter("wpwd", DB2Type.VarChar, 50);
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = userPassword;
				settings.Parms.Add(parameter);
			}

			parameter = new DB2Parameter("outmsg", DB2Type.VarChar, 250);
			parameter.Direction = ParameterDirection.Output;
			settings.Parms.Add(parameter);

			parameter = new DB2Parameter("outrc", DB2Type.Integer);
			parameter.Direction = ParameterDirection.Output;
			settings.Parms.Add(parameter);

			this.DisplayGrid = false;
		}

		/// <summary>
		/// Appends the group input (VarChar 50) and the password input (VarChar 18). It must run
		/// after Parms is reset and before the outputs are added, because GetMessages finds the
		/// outputs by their position at the end of the list.
		/// </summary>
		internal void AddPasswordParameters(string group, string password)
		{
			DB2Parameter parameter = new DB2Parameter("group", DB2Type.VarChar, 50);
			parameter.Direction = ParameterDirection.Input;
			parameter.Value = group;
			settings.Parms.Add(parameter);

			parameter = new DB2Parameter("password", DB2Type.VarChar, 18);
			parameter.Direction = ParameterDirection.Input;
			parameter.Value = password;
			settings.Parms.Add(parameter);
		}

		public bool DisplayGrid
		{
			get
			{
				return base.DisplayGrid;
			}
			set
			{
				base.DisplayGrid = value;
			}
		}

		/// <summary>
		/// Null listeners are ignored. The check compares, case-sensitively, the full name of the
		/// listener's immediate base type. A class deriving directly from TaskRequestor gets
		/// completion and result-set handlers but no MessageEvent handler; any other listener,
		/// including deeper descendants, gets all three.
		/// </summary>
		public override void AddListener(TaskListener listener)
		{
			if (listener == null)
			{
				return;
			}
			string baseTypeName = listener.GetType().BaseType.ToString();
			if (string.Compare(baseTypeName, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) != 0)
			{
				TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);
				MessageEvent += new MessageEventHandler(listener.OnMessage);
			}
			else
			{
				TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);
			}
		}

		public string URL
		{
			get
			{
				return this.url;
			}
		}

		public override void Run()
		{
		}

		public override ArrayList GetMessages(out string messages)
		{
			ArrayList results = new ArrayList();
			DB2Parameter parameter = null;
			messages = null;
			try
			{
				try
				{
					base.DbConnection.Open();
					// Starts a transaction only for Commit or Rollback; the same test at the end
					// passes that mode to CompleteTransaction.
					if (settings.CommitRollback != DbCommitRollback.NONE)
					{
						this.BeginTransaction();
					}
					// Each script runs only when it is non-null and non-empty.
					if (settings.PreExecScript != null && settings.PreExecScript.Length != 0)
					{
						this.AddMessage("Executing Pre Exec Script");
						this.ExecuteCommand(settings.PreExecScript);
						this.AddMessage("Pre Exec Script completed");
					}
					results = this.FetchResults();
					if (settings.PostExecScript != null && settings.PostExecScript.Length != 0)
					{
						this.AddMessage("Executing Post Exec Script");
						this.ExecuteCommand(settings.PostExecScript);
						this.AddMessage("Post Exec Script completed");
					}
					if (settings.CommitRollback != DbCommitRollback.NONE)
					{
						base.CompleteTransaction(settings.CommitRollback);
					}
					if (!NameValidator.IsValid(messages))
					{
						// Reads outrc from the last parameter and outmsg from the one before it. A
						// non-int outrc value makes the cast throw, and the general handler below
						// then rolls back.
						parameter = (DB2Parameter) settings.Parms[settings.Parms.Count - 1];
						if (parameter != null)
						{
							returnCode = (int) parameter.Value;
						}
						parameter = (DB2Parameter) settings.Parms[settings.Parms.Count - 2];
						if (parameter != null)
						{
							message = (string) parameter.Value;
						}
						// Return code 0 completes with 1. Any other code completes with 2, and
						// messages joins code and text: returnCode 5 with message "bad" gives
						// "5:bad".
						if (returnCode == 0)
						{
							completionCode = 1;
							base.Complete(1);
							this.AddMessage(CNLS.loadString("UpdatePasswordSuccess"));
						}
						else
						{
							messages = string.Concat(returnCode, ":", message);
							completionCode = 2;
							base.Complete(2);
							this.AddMessage(string.Concat(CNLS.loadString("UpdatePasswordError"), ":", messages));
						}
					}
				}
				catch (DB2Exception ex)
				{
					// Builds one entry per DB2 error: the index, the general-error label, the
					// message, the native error, the source and the SQLState, joined by ": ". This
					// handler does not call CompleteTransaction.
					for (int index = 0; index < ex.Errors.Count; index++)
					{
						messages = messages + index.ToString() + ": " + CNLS.loadString("GeneralError")
							+ ": " + ex.Errors[index].Message
							+ ": " + ex.Errors[index].NativeError.ToString()
							+ ": " + ex.Errors[index].Source
							+ ": " + ex.Errors[index].SQLState;
					}
					completionCode = 2;
					base.Complete(2);
					this.AddMessage(string.Concat(CNLS.loadString("UpdatePasswordError"), ":", messages));
				}
				catch (Exception ex)
				{
					// For any other exception, the transaction is rolled back before the task
					// completes with code 2.
					messages = ex.Message;
					base.CompleteTransaction(DbCommitRollback.Rollback);
					completionCode = 2;
					base.Complete(2);
					this.AddMessage(string.Concat(CNLS.loadString("UpdatePasswordError"), ":", messages));
				}
			}
			finally
			{
				// Closes the connection on every path, after both success and failure.
				if (base.DbConnection != null)
				{
					base.DbConnection.Close();
				}
			}
			return results;
		}

	}
}
