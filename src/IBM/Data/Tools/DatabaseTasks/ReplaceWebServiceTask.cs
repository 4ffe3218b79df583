/*
 * Redeploys a DADX web service with new content by calling db2eas.replacedadxwebservice through
 * the RoutineTask base, and captures the URL the routine returns. The constructors put group,
 * filename and the content CLOB first, then an optional web user and password, and the url, outmsg
 * and outrc outputs last. GetMessages reads those three outputs back by their offset from the end
 * of Command.Parms. It opens the connection and runs optional pre and post scripts around
 * FetchResults inside an optional transaction. It then sets ReturnCode, OutMessage and, on
 * success, Endpoint, before completing with code 1 or 2 and adding a message.
 */
using System;
using System.Data;
using System.Collections;
using IBM.Data.DB2;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.TaskFramework;

namespace IBM.Data.Tools.DatabaseTasks
{
	/// <summary>
	///	This class is used to redeploy a DADX web service based on the specified wsservice name.
	///	  The core logic to do this is inside this class.
	/// </summary>
	public class ReplaceWebServiceTask : RoutineTask
	{

		#region Public member variables
		/// <summary>
		/// Holds the routine's settings and parameter list. It is set once in the constructor and
		/// read in GetMessages to find the outputs by position.
		/// </summary>
		public readonly ScriptSettings Command;
		public string OutMessage;
		/// <summary>
		/// Filled from the outrc output. Zero is treated as success and any other value as failure.
		/// </summary>
		public int ReturnCode;
		/// <summary>
		/// Set from the url output only when ReturnCode is zero, and exposed through URL.
		/// </summary>
		public string Endpoint;
		#endregion

		#region Constructor


        /*--------------------------------------------------------------------------------
		Function Name:      ReplaceWebServiceTask.ReplaceWebServiceTask
		Description:        Constructor
		--------------------------------------------------------------------------------*/
		public ReplaceWebServiceTask(string wsservicename, string wscontent, string groupname, CatalogOptions catalogOptions,
			ScriptSettings spDescriptor, TaskFactory taskFactory, TaskRequestor taskRequestor, TaskManager taskManager, int kind)
			: base("db2eas.replacedadxwebservice", ObjectType.DeployADXWebService, spDescriptor, taskFactory, taskRequestor, taskManager, kind)
		{
			//global variables setings.
			Command = spDescriptor;
			// Starts from an empty list so that the positions of all parameters are fixed by this
			// constructor.
			Command.Parms = new ArrayList();
			AddFileParameters(wsservicename, wscontent, groupname);

            // The url output must stay third from the end, ahead of outmsg and outrc, because
            // GetMessages reads it at Count - 3.
            DB2Parameter urlParm = new DB2Parameter("url", DB2Type.VarChar, 512);
			urlParm.Direction = ParameterDirection.Output;
			Command.Parms.Add(urlParm);

			DB2Parameter outputParm = new DB2Parameter("outmsg", DB2Type.VarChar, 250);
			outputParm.Direction = ParameterDirection.Output;
			Command.Parms.Add(outputParm);

			outputParm = new DB2Parameter("outrc", DB2Type.Integer);
			outputParm.Direction = ParameterDirection.Output;
			Command.Parms.Add(outputParm);

		}

        /*--------------------------------------------------------------------------------
		Function Name:      ReplaceWebServiceTask.ReplaceWebServiceTask
		Description:        Constructor that passes the web user and password
		                    when both a user and a password are given
		--------------------------------------------------------------------------------*/
        public ReplaceWebServiceTask(string wsservicename, string wscontent, string groupname, string projectUser, string projectPassword,
			CatalogOptions catalogOptions, ScriptSettings spDescriptor, TaskFactory taskFactory, TaskRequestor taskRequestor,
			TaskManager taskManager, int kind)
			: base("db2eas.replacedadxwebservice", ObjectType.DeployADXWebService, spDescriptor, taskFactory, taskRequestor, taskManager, kind)
		{
			//global variables settings.
			Command = spDescriptor;
			Command.Parms = new ArrayList();
			AddFileParameters(wsservicename, wscontent, groupname);

			// Credentials are added only when both pass NameValidator.IsValid. They sit between
			// the content and the outputs, so the list holds either six or eight entries.
			if (NameValidator.IsValid(projectUser) && NameValidator.IsValid(projectPassword))
			{
				DB2Parameter inputParm = new DB2Parameter("wuid", DB2Type.VarChar, 50);
				inputParm.Direction = ParameterDirection.Input;
				inputParm.Value = projectUser;
				Command.Parms.Add(inputParm);

				inputParm = new DB2Parameter("wpwd", DB2Type.VarChar, 50);
				inputParm.Direction = ParameterDirection.Input;
				inputParm.Value = projectPassword;
				Command.Parms.Add(inputParm);
			}

            DB2Parameter urlParm = new DB2Parameter("url", DB2Type.VarChar, 512);
            urlParm.Direction = ParameterDirection.Output;
            Command.Parms.Add(urlParm);

            DB2Parameter outputParm = new DB2Parameter("outmsg", DB2Type.VarChar, 250);
            outputParm.Direction = ParameterDirection.Output;
            Command.Parms.Add(outputParm);

            outputParm = new DB2Parameter("outrc", DB2Type.Integer);
            outputParm.Direction = ParameterDirection.Output;
            Command.Parms.Add(outputParm);

		}

        #endregion

        #region Public methods and properties

        /// <summary>
        /// <remarks>
        /// Build the input parms for the sp
        /// </remarks>
        /// </summary>
        /// <param name="wsservicename"></param>
        /// <param name="content"></param>
        /// <param name="groupname"></param>
		internal void AddFileParameters(string wsservicename, string content, string groupname)
		{
			// Inputs are added in the order group, filename, content. Everything added later comes
			// after these three.
			DB2Parameter grp = new DB2Parameter("group", DB2Type.VarChar, 50);
			grp.Direction = ParameterDirection.Input;
			grp.Value = groupname;
			Command.Parms.Add(grp);

			DB2Parameter filenameParm = new DB2Parameter("filename", DB2Type.VarChar, 100);
			filenameParm.Direction = ParameterDirection.Input;
			filenameParm.Value = wsservicename;
			Command.Parms.Add(filenameParm);

			// The new service content is passed as a CLOB declared with size 1048576.
			DB2Parameter cont = new DB2Parameter("content", DB2Type.Clob, 1048576);
			cont.Direction = ParameterDirection.Input;
			cont.Value = content;
			Command.Parms.Add(cont);
		}

        /// <summary>
        /// <remarks>
        /// Determines whether or not the result set should be displayed.
        /// </remarks>
        /// <returns>bool</returns>
        /// </summary>
		public new bool DisplayGrid
		{
			get
			{
				return (base.DisplayGrid);
			}
			set
			{
				base.DisplayGrid = value;
			}
		}

        /// <summary>
        /// <remarks>
        /// Registers the listener's handlers with this task.
        /// </remarks>
        /// </summary>
        /// <param name="listener"></param>
        override public void AddListener(TaskListener listener)
		{
			if (listener == null)
				return;

			// Only the immediate base type is compared, case-sensitively, against the full
			// TaskRequestor name. A listener that derives from TaskRequestor through another class
			// falls into the first branch.
			string requestorType = listener.GetType().BaseType.ToString();
			if (string.Compare(requestorType, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) != 0)
			{
				// Listeners that are not direct TaskRequestor subclasses also get MessageEvent and
				// so receive the AddMessage texts.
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

        /// <summary>
        /// <remarks>
        /// This property holds the deployed URL of the redeployed adx web service.
        /// </remarks>
        /// <returns>string</returns>
        /// </summary>
		public string URL
		{
			get
			{
				return (Endpoint);
			}
		}

		/// <summary>
		/// Returns at once. The redeploy call and the handling of its results happen in
		/// GetMessages.
		/// </summary>
		public override void Run()
		{
			return;
		}

        /// <returns></returns>
        public override ArrayList GetMessages(out string error)
		{
            DB2Parameter parmObject = null;
            ArrayList list = new ArrayList();
			error = null;
			try
			{
				// The connection opened here is always closed in the finally block.
				DbConnection.Open();

				// When CommitRollback is NONE, no transaction is begun here and none is completed
				// below.
				if (Command.CommitRollback != DbCommitRollback.NONE)
					BeginTransaction();
				
				if (Command.PreExecScript != null && Command.PreExecScript.Length > 0)
				{
					AddMessage("Executing Pre Exec Script");
					ExecuteCommand(Command.PreExecScript);
					AddMessage("Pre Exec Script completed");
				}

				// The caller receives whatever FetchResults returns. The output values are taken
				// from Command.Parms afterwards.
				list = FetchResults();

				if (Command.PostExecScript != null && Command.PostExecScript.Length > 0)
				{
					AddMessage("Executing Post Exec Script");
					ExecuteCommand(Command.PostExecScript);
					AddMessage("Post Exec Script completed");
				}
				
				if (Command.CommitRollback != DbCommitRollback.NONE)
					CompleteTransaction(Command.CommitRollback);
				
				if (!NameValidator.IsValid(error))
				{
					// With credentials the list has eight entries: index 7 is outrc, 6 is outmsg
					// and 5 is url. Without credentials these are indices 5, 4 and 3.
					parmObject = (DB2Parameter)Command.Parms[Command.Parms.Count - 1];
					if (parmObject != null)
						ReturnCode = (int)parmObject.Value;

					parmObject = (DB2Parameter)Command.Parms[Command.Parms.Count - 2];
					if (parmObject != null)
						OutMessage = (string)parmObject.Value;

					if (ReturnCode != 0)
					{
						// For example, return code 3 with message "busy" gives error "3:busy",
						// completion code 2 and a redeploy error message.
						error = ReturnCode + ":" + OutMessage;
						completionCode = 2;
						Complete(2);
						AddMessage(CNLS.loadString("RedeployError") + ":" + error);
					}
					else
					{
						// The URL is read only on success, so after a failed run Endpoint keeps
						// whatever value it already had.
						parmObject = (DB2Parameter)Command.Parms[Command.Parms.Count - 3];
						if (parmObject != null)
							Endpoint = (string)parmObject.Value;

						completionCode = 1;
						Complete(1);
						AddMessage(CNLS.loadString("RedeploySuccess"));
					}
				}
			}
			catch (DB2Exception x)
			{
				for (int i=0; i < x.Errors.Count; i++)
				{
					// Each driver error appends an entry prefixed with its index. Because error
					// starts as null, which concatenates as empty, two errors read "0: ...1: ..."
					// with no separator between them.
					error = error + i+ ": " + CNLS.loadString("GeneralError") + 
					": " + x.Errors[i].Message + ": " + x.Errors[i].NativeError + ": " + 
					x.Errors[i].Source + ": " +x.Errors[i].SQLState;
				}
				completionCode = 2;
				Complete(completionCode);
				AddMessage(CNLS.loadString("RedeployError") + ":" + error);				
			}
			catch(Exception x)
			{
				error = x.Message;
				// This path rolls back before reporting. The DB2Exception path above reports
				// without calling CompleteTransaction.
				CompleteTransaction(DbCommitRollback.Rollback);
				completionCode = 2;
				Complete(completionCode);
				AddMessage(CNLS.loadString("RedeployError") + ":" + error);
			}
			finally
			{				
				if (DbConnection != null)
					DbConnection.Close();
			}
			
			return(list);
		}
		#endregion

        static readonly TraceLogger traceLogger;
		/// <summary>
		/// Runs once for the type, before its first use, and creates the shared trace logger.
		/// </summary>
		static ReplaceWebServiceTask()
		{
			traceLogger = new TraceLogger();
		}
	}
}
