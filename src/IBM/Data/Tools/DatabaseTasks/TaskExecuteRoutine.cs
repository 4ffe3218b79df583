/*
 * Runs a named routine against a DB2 connection as a task, passing messages, result sets and a
 * completion code to registered listeners. Both constructors store the settings and build a
 * set-session and a cleanup-session command, reused on each run. GetMessages opens the connection,
 * can point the client information at a debugger daemon, and opens a transaction unless the mode
 * is Commit. It then runs set-session, ExecuteRoutine and cleanup in that order, commits or rolls
 * back, and in its finally block restores the client information and closes the connection.
 * ExecuteRoutine picks the call form, and AppendParameters inlines input values into function SQL;
 * Run follows the same steps with less handling.
 */
using System;
using System.Collections;
using System.Data;

using IBM.Data.DB2;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.db2vcmui.nongui.utilities;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.DatabaseTasks
{
	/// <summary>
	/// A task which runs a stored procedure or function.
	/// </summary>
	/// <exclude/>
	public class TaskExecuteRoutine : DbAccessTask
	{
		private const string SourceFileName = "TaskExecuteRoutine.cs";
		private const TraceLogger.TraceLevel EntryTraceLevel = TraceLogger.TraceLevel.Entry;
		private const int TraceCategory = 2;

		/// <summary>
		/// Values for the inherited completionCode. None means not decided yet; GetMessages turns
		/// None into Success when ExecuteRoutine raised no DB2Exception.
		/// </summary>
		private const int CompletionNone = 0;
		private const int CompletionSuccess = 1;
		private const int CompletionError = 2;

		public readonly SessionSettings RuntimeSettings;

		public readonly string RoutineName;
		public readonly ObjectType RoutineObjectType;

		private IDbCommandSource commandSource;
		private DB2Command setSessionCommand;
		private DB2Command cleanupSessionCommand;
		private DebuggingSettings debugSettings;
		/// <summary>
		/// Seconds passed only to FillResultSetWithTimeout for stored-procedure calls; function
		/// statements go through ExecuteSql without it.
		/// </summary>
		private readonly int dbCmdTimeoutSecs_;

		private static TraceLogger runSyncTrace = new TraceLogger();
		private static TraceLogger executeTrace = new TraceLogger();

		/// <summary>
		/// When false, ExecuteRoutine still returns the DataSet but does not hand it to
		/// AddResultSet.
		/// </summary>
		private bool _displayGrid = true;
		public bool DisplayGrid
		{
			get { return _displayGrid; }
			set { _displayGrid = value; }
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Creates the task with an explicit command timeout.
		/// </summary>
		/// <exclude />
		public TaskExecuteRoutine(string sObjectName, SessionSettings runtimeSettings, int dbCmdTimeoutSecs, TaskFactory factory, TaskRequestor requestor, TaskManager taskManager, int kind, DebuggingSettings debugSet):base(factory, requestor, taskManager, kind)
		{
			// The requestor is registered as a listener, and the session commands are built once
			// here; each run sets their connection and transaction before executing them.
			RoutineName = sObjectName;
			RoutineObjectType = ObjectType.ExecuteRoutine;

			this.RuntimeSettings = runtimeSettings;
			this.debugSettings = debugSet;
			this.dbCmdTimeoutSecs_ = dbCmdTimeoutSecs;

			this.AddListener(requestor);

			commandSource = CommandBuilderFactory.CreateCommandBuilder(debugSet);
			setSessionCommand    = commandSource.CreateSetSessionCommand();
			cleanupSessionCommand = commandSource.CreateCleanupCommand();
		}

		//-------------------------------------------------------------------

		/// <summary>
		/// Creates the task with the configured command timeout.
		/// </summary>
		/// <exclude />
		public TaskExecuteRoutine(string sObjectName, SessionSettings runtimeSettings, TaskFactory factory, TaskRequestor requestor, TaskManager taskManager, int kind, DebuggingSettings debugSet):base( factory, requestor, taskManager, kind)
		{
			RoutineName = sObjectName;
			RoutineObjectType = ObjectType.ExecuteRoutine;

			this.RuntimeSettings = runtimeSettings;
			this.debugSettings = debugSet;

			int timeout = 30;
			// The timeout comes from DbConfig rather than from a caller argument.
			DbConfig.GetCommandTimeout(out timeout);
			dbCmdTimeoutSecs_ = timeout;

			this.AddListener(requestor);

			commandSource = CommandBuilderFactory.CreateCommandBuilder(debugSet);
			setSessionCommand    = commandSource.CreateSetSessionCommand();
			cleanupSessionCommand = commandSource.CreateCleanupCommand();
		}

		//-------------------------------------------------------------------

		public override void AddListener(TaskListener listener)
		{
			if (listener == null)
			{
				return;
			}

			// The check matches the full name of the listener's direct base type only. A listener
			// derived straight from TaskRequestor gets completion and result-set events but no
			// MessageEvent. Any other listener, including one two levels below TaskRequestor, also
			// receives messages.
			if (String.Compare(listener.GetType().BaseType.ToString(), "IBM.Data.Tools.TaskFramework.TaskRequestor", false) == 0)
			{
				this.TaskCompletedEvent += new DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
				this.ResultSetEvent     += new DbTask.ResultSetEventHandler(listener.OnResultSet);
			}
			else
			{
				this.TaskCompletedEvent += new DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
				this.ResultSetEvent     += new DbTask.ResultSetEventHandler(listener.OnResultSet);
				this.MessageEvent       += new DbTask.MessageEventHandler(listener.OnMessage);
			}
		}

		[Obsolete("This method is unmaintained and may not perform as expected")]
		public override void Run()
		{
			try
			{
				DbConnection.Open();

				// A transaction is opened for any mode other than Commit, so session setup, the
				// routine and cleanup share it, and CompleteTransaction applies the chosen mode at
				// the end.
				if (RuntimeSettings.CommitRollback != DbCommitRollback.Commit)
				{
					BeginTransaction(IsolationLevel.ReadCommitted);
				}

				// The session commands run only when SessionID passes NameValidator and the
				// builder returned a command. The ID is parsed as an int and sent as a double, so
				// a non-numeric ID throws FormatException, which lands in the general catch.
				if (RuntimeSettings != null && NameValidator.IsValid(RuntimeSettings.SessionID) && setSessionCommand != null)
				{
					setSessionCommand.Connection  = DbConnection.AdoConn;
					setSessionCommand.Transaction = DbConnection.AdoTrans;

					((DB2Parameter)setSessionCommand.Parameters["SESSIONID"]).Value = (double)int.Parse(RuntimeSettings.SessionID);

					setSessionCommand.ExecuteNonQuery();
				}

				ExecuteRoutine();

				if (RuntimeSettings != null && NameValidator.IsValid(RuntimeSettings.SessionID) && cleanupSessionCommand != null)
				{
					cleanupSessionCommand.Connection  = DbConnection.AdoConn;
					cleanupSessionCommand.Transaction = DbConnection.AdoTrans;

					((DB2Parameter)cleanupSessionCommand.Parameters["SESSIONID"]).Value = (double)int.Parse(RuntimeSettings.SessionID);

					cleanupSessionCommand.ExecuteNonQuery();
				}

				if (RuntimeSettings.CommitRollback != DbCommitRollback.Commit)
				{
					CompleteTransaction(RuntimeSettings.CommitRollback);
				}

				completionCode = CompletionSuccess;
				Complete(CompletionSuccess);
			}
			catch (DB2Exception ex)
			{
				// Each DB2 error becomes its own message, for example "0: <GeneralError text>:
				// message: native code: source: SQLSTATE".
				for (int i= 0; i < ex.Errors.Count; i++)
				{
					AddMessage(i + ": " + CNLS.loadString("GeneralError")+": "+ex.Errors[i].Message+": "+ex.Errors[i].NativeError+": "+ex.Errors[i].Source+": "+ex.Errors[i].SQLState);
				}
				completionCode = CompletionError;
				Complete(CompletionError);
			}
			catch (Exception ex)
			{
				string[] args = {ex.Message};
				AddMessage(CNLS.loadString("GeneralErrorWindow", args));
				completionCode = CompletionError;
				Complete(CompletionError);
			}
			finally
			{
				// Closing here releases the connection on both success and failure.
				if (DbConnection != null) DbConnection.Close();
			}
		}
		//---------------------------------------------------------------

		public override ArrayList GetMessages(out string completionMsg)
		{
			// This is the synchronous run. It returns the result-set list, fills completionMsg
			// only on failure, and after rolling back it rethrows any exception it caught.
			runSyncTrace.TraceEntry("TaskExecuteRoutineDbg.RunSync", EntryTraceLevel, TraceCategory, SourceFileName, 0);

			ArrayList objList = new ArrayList();

			completionMsg = null;

			// Resetting the code lets the success promotion and the final assert reflect this run
			// only.
			completionCode = CompletionNone;

			string workstationName = null;
			string applCtxName = null;

			try
			{
				runSyncTrace.TraceInfo(0, "starting DbConnection.open");
				DbConnection.Open();

				// capture these values now, before they're changed by the debugger settings.
				applCtxName = DbConnection.AdoConn.ClientApplicationInformation;
				// Both values are put back in the finally block, even when a later step fails.
				workstationName = DbConnection.AdoConn.ClientWorkStation;

				// This runs only when both host and port are set. With host h, port 8000 and
				// session ID 12, the application information becomes "DB2DEBUGD-h:8000" and the
				// workstation becomes "SESSION-12".
				if (debugSettings.hasDebuggerDaemonHost() && debugSettings.hasDebuggerDaemonPort())
				{
					string host = debugSettings.getDebuggerDaemonHost();
					ushort port = debugSettings.getDebuggerDaemonPort();

					string data = String.Format("DB2DEBUGD-{0}:{1}", host, port);
					string workstation = String.Format("SESSION-{0}", RuntimeSettings.SessionID);

					runSyncTrace.TraceInfo(0, String.Format("setting applicationInformation={0}", data));
					(this.DbConnection.AdoConn).ClientApplicationInformation = data;

					runSyncTrace.TraceInfo(0, String.Format("setting workstation={0}", workstation));
					(this.DbConnection.AdoConn).ClientWorkStation = workstation;

					runSyncTrace.TraceInfo(0, "finished setting workstation");
				}

				if (RuntimeSettings.CommitRollback != DbCommitRollback.Commit)
				{
					runSyncTrace.TraceInfo(0, "starting beginTransaction");
					this.BeginTransaction();
				}

				if (RuntimeSettings != null && NameValidator.IsValid(RuntimeSettings.SessionID) && setSessionCommand != null)
				{
					setSessionCommand.Connection  = DbConnection.AdoConn;
					setSessionCommand.Transaction = DbConnection.AdoTrans;
					((DB2Parameter)setSessionCommand.Parameters["SESSIONID"]).Value = (double)int.Parse(RuntimeSettings.SessionID);
					runSyncTrace.TraceInfo(0, String.Format("SetSession:     SessionID: {0}", RuntimeSettings.SessionID));
					runSyncTrace.TraceInfo(0, "starting mSetSessionCommand.ExecuteNonQuery");
					setSessionCommand.ExecuteNonQuery();
				}

				// Only a DB2Exception from the routine is caught here, so cleanup still runs and
				// the error path rolls back instead of committing. Several errors are joined into
				// completionMsg with no separator between them.
				try
				{
					runSyncTrace.TraceInfo(0, "starting executeRoutine");
					objList = ExecuteRoutine();
				}
				catch (DB2Exception de)
				{
					runSyncTrace.TraceInfo(0, "DB2Exception caught from executeRoutine");
					completionMsg = "";
					for (int i= 0; i < de.Errors.Count; i++)
					{
						completionMsg += ""+i + ": " + CNLS.loadString("GeneralError")+": "+de.Errors[i].Message+": "+de.Errors[i].NativeError+": "+de.Errors[i].Source+": "+de.Errors[i].SQLState;
						runSyncTrace.TraceInfo(0, completionMsg);
					}
					completionCode = CompletionError;
				}

				if (RuntimeSettings != null && NameValidator.IsValid(RuntimeSettings.SessionID) && cleanupSessionCommand != null)
				{
					// cleanup session
					cleanupSessionCommand.Connection  = DbConnection.AdoConn;
					cleanupSessionCommand.Transaction = DbConnection.AdoTrans;

					((DB2Parameter)cleanupSessionCommand.Parameters["SESSIONID"]).Value = (double)int.Parse(RuntimeSettings.SessionID);

					runSyncTrace.TraceInfo(0, "Cleanup command text : " + cleanupSessionCommand.CommandText);
					runSyncTrace.TraceInfo(0, String.Format("CleanupSession: SessionID: {0}", RuntimeSettings.SessionID));

					cleanupSessionCommand.ExecuteNonQuery();
				}
				else
				{
					// These branches only trace which condition caused cleanup to be skipped.
					if (RuntimeSettings == null)
					{
						runSyncTrace.TraceInfo(0, "RuntimeSettings == null");
					}

					if (!NameValidator.IsValid(RuntimeSettings.SessionID))
					{
						runSyncTrace.TraceInfo(0, "!StringUtil.bIsStringValid(RuntimeSettings.SessionID)");
					}

					if (cleanupSessionCommand == null)
					{
						runSyncTrace.TraceInfo(0, "mCleanupCommand == null");
					}
				}

				if (completionCode == CompletionNone)
				{
					completionCode = CompletionSuccess;
				}

				// On success the configured mode is applied, but only if a transaction was opened.
				// On error a rollback is requested whatever the mode.
				if (completionCode == CompletionSuccess)
				{
					if (RuntimeSettings.CommitRollback != DbCommitRollback.Commit)
					{
						runSyncTrace.TraceInfo(0, "starting RuntimeSettings.CommitRollback");
						CompleteTransaction(RuntimeSettings.CommitRollback);
					}
				}
				else
				{
					runSyncTrace.TraceInfo(0, "starting RuntimeSettings.Rollback");
					CompleteTransaction(DbCommitRollback.Rollback);
				}
			}
			catch (DB2Exception de)
			{
				runSyncTrace.TraceInfo(0, "DB2Exception caught from SetSession or CleanupSession.");
				// This catch covers failures in open, begin, set-session, cleanup or commit. If
				// the routine already failed and cleanup then throws, the routine's errors in
				// completionMsg are kept.
				if (completionMsg == null || completionMsg.Length == 0)
				{
					completionMsg = "";
					for (int i= 0; i < de.Errors.Count; i++)
					{
						completionMsg += ""+i + ": " + CNLS.loadString("GeneralError")+": "+de.Errors[i].Message+": "+de.Errors[i].NativeError+": "+de.Errors[i].Source+": "+de.Errors[i].SQLState;
						runSyncTrace.TraceInfo(0, completionMsg);
					}
				}

				CompleteTransaction(DbCommitRollback.Rollback);

				completionCode = CompletionError;
				throw de;
			}
			catch (Exception ex)
			{
				runSyncTrace.TraceInfo(0, "Exception caught");
				if (completionMsg == null || completionMsg.Length == 0)
				{
					completionMsg = ex.Message;
				}
				runSyncTrace.TraceInfo(0, completionMsg);

				CompleteTransaction(DbCommitRollback.Rollback);

				completionCode = CompletionError;
				throw ex;
			}
			finally
			{
				// Complete receives the final code on every path. The connection reference is then
				// cleared, so another run needs a new DbConnection.
				runSyncTrace.TraceAssert(completionCode != CompletionNone, 0, "Unexpected completion code NONE");
				Complete(completionCode);

				if (DbConnection != null)
				{
					// Reset Process Name
					DbConnection.AdoConn.ClientApplicationInformation = applCtxName;
					DbConnection.AdoConn.ClientWorkStation = workstationName;

					runSyncTrace.TraceInfo(0, "starting DbConnection.close");
					DbConnection.Close();
					DbConnection = null;
				}
			}

			runSyncTrace.TraceExit(0, (objList != null) ? objList.Count : 0);

			return objList;
		}

		//-------------------------------------------------------------------

		/// <summary>
		/// Executes the routine and collects the result sets it returns.
		/// </summary>
		/// <returns>the result sets</returns>
		/// <exception cref="DB2Exception">Thrown when a sql err occurs executing the routine</exception>
		public ArrayList ExecuteRoutine()
		{
			executeTrace.TraceEntry("TaskExecuteRoutineDbg.executeRoutine", EntryTraceLevel, TraceCategory, SourceFileName, 0);

			// The start message appears only for a two-part name. With quotes removed, "S"."P" is
			// shown as S.P; other name forms run without the message.
			ArrayList nameParts = NameFormatter.SplitQualifiedName(RoutineName);
			if (nameParts != null && nameParts.Count == 2)
			{
				string[] msgArgs = { NameFormatter.RemoveQuotes((string)nameParts[0]) + "." + NameFormatter.RemoveQuotes((string)nameParts[1]) };
				AddMessage(CNLS.loadString("TaskExecutingRoutine", msgArgs));
			}

			ArrayList retObj = new ArrayList();
			string sql = null;
			DataSet resultSet = null;

			executeTrace.TraceInfo(0, "setting DebugOn = true");
			// DebugOn is set before executing and is not reset here.
			DbConnection.AdoConn.DebugOn = true;

			string application = DbConnection.AdoConn.ClientApplicationInformation;
			string workstation = DbConnection.AdoConn.ClientWorkStation;
			executeTrace.TraceInfo(0, String.Format("application: {0}", application));
			executeTrace.TraceInfo(0, String.Format("workstation: {0}", workstation));

			// The call form depends on the object type. A stored procedure is filled with the
			// parameter list. A table function is wrapped in select * from table(...) as z. A
			// scalar function uses VALUES, or a SELECT from SYSIBM.SYSDUMMY1 on the ZOS and AS
			// platforms.
			switch (RoutineObjectType)
			{
				case ObjectType.ExecuteRoutine:
					executeTrace.TraceInfo(0, "starting DbConnection.executeSP");
					resultSet = DbConnection.FillResultSetWithTimeout(RoutineName, RuntimeSettings.Parms, dbCmdTimeoutSecs_);
					executeTrace.TraceInfo(0, "completed DbConnection.executeSP");
					break;

				case ObjectType.TableFunction:
					// For routine S.F with one integer input of 5, the statement reads "select *
					// from table (S.F(<type>(5)) ) as z", where <type> comes from DB2TypeNames.
					sql = "select * from table (" + RoutineName + "(";
					AppendParameters(ref sql);
					sql += ") ) as z";
					resultSet = DbConnection.ExecuteSql(sql, RuntimeSettings.Parms);
					break;

				case ObjectType.ScalarFunction:
					if (DbConnection.PlatformName == DbPlatformName.ZOS || DbConnection.PlatformName == DbPlatformName.AS)
					{
						sql = "Select " + RoutineName + "(";
						AppendParameters(ref sql);
						sql += " ) from SYSIBM.SYSDUMMY1";
					}
					else
					{
						sql = "VALUES " + RoutineName + "(";
						AppendParameters(ref sql);
						sql += ")";
					}
					resultSet = DbConnection.ExecuteSql(sql, RuntimeSettings.Parms);
					break;
			}

			// The list holds at most one DataSet. The success message is only reached when no
			// exception escaped the call above.
			if (resultSet != null)
			{
				retObj.Add(resultSet);
				if (DisplayGrid)
				{
					AddResultSet(resultSet);
				}
			}

			AddMessage(CNLS.loadString("executedSuccessfully"));

			executeTrace.TraceExit(0, (retObj != null) ? retObj.Count : 0);
			return retObj;
		}

		//-------------------------------------------------------------------

		/// <summary>
		/// Appends the input parameters, each wrapped in its type name, to the statement.
		/// </summary>
		private void AppendParameters(ref string sql)
		{
			// Only Input and InputOutput parameters are written. The first flag puts commas only
			// between emitted values, so skipped output parameters leave no empty slots. A null
			// Parms gives an empty argument list, such as "F()".
			bool first = true;

			if (RuntimeSettings.Parms == null)
			{
				return;
			}

			foreach (DB2Parameter parm in RuntimeSettings.Parms)
			{
				if (parm.Direction != ParameterDirection.Input && parm.Direction != ParameterDirection.InputOutput)
				{
					continue;
				}

				if (!first)
				{
					sql = sql + ",";
				}
				else
				{
					first = false;
				}

				string typeName = DB2TypeNames.GetTypeName(parm.DB2Type);

				switch (parm.DB2Type)
				{
					// Numeric types are written bare. For example, a Decimal of 1.5 gives
					// "<type>(1.5)".
					case DB2Type.SmallInt:
					case DB2Type.Integer:
					case DB2Type.BigInt:
					case DB2Type.Double:
					case DB2Type.Decimal:
					case DB2Type.Numeric:
						sql = sql + typeName + "(" + parm.Value.ToString() + ")";
						break;

					default:
						// Other values are quoted with each single quote doubled, so a'b becomes
						// '<type>('a''b')'.
						sql = sql + typeName + "('" + parm.Value.ToString().Replace("'", "''") + "')";
						break;
				}
			}
		}
	}
}
