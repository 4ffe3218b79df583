/*
 * Removes a deployed DADX web service by calling the db2eas.removedadxwebservice routine through
 * the RoutineTask base. The constructors fill Command.Parms in a fixed order: group, filename, an
 * optional web user and password, then the outmsg and outrc outputs. GetMessages later reads the
 * two outputs back by counting from the end of that list, so both sides depend on the outputs
 * staying last. GetMessages opens the connection and runs optional pre and post scripts around
 * FetchResults inside an optional transaction. It then turns the return code into completion code
 * 1 or 2 and adds a message for the registered listeners.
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
	///	This class is used to undeploy a DADX web service 
	///	  with the specified wsservice name.
	/// </summary>
	public class DeleteWebServiceTask : RoutineTask
	{

		#region Public member variables
		/// <summary>
		/// Holds the routine's settings and parameter list. It is set once in the constructor and
		/// read again in GetMessages to locate the outputs by position.
		/// </summary>
		public readonly ScriptSettings Command;
		/// <summary>
		/// Filled from the outmsg output after a run, and used in the error text when ReturnCode is
		/// non-zero.
		/// </summary>
		public string OutMessage;
		/// <summary>
		/// Filled from the outrc output. Zero is treated as success and any other value as failure.
		/// </summary>
		public int ReturnCode;
		public string Endpoint;
		#endregion

		#region Constructor

		/*--------------------------------------------------------------------------------
		   Function Name:      DeleteWebServiceTask.DeleteWebServiceTask
		   Description:        Constructor
		--------------------------------------------------------------------------------*/
		public DeleteWebServiceTask(string wsservicename, string groupName, CatalogOptions catalogOptions, ScriptSettings spDescriptor, TaskFactory taskFactory, TaskRequestor taskRequestor, TaskManager taskManager, int kind)
			: base("db2eas.removedadxwebservice", ObjectType.DeployADXWebService, spDescriptor, taskFactory, taskRequestor, taskManager, kind)
		{
			Command = spDescriptor;
			// Starts from an empty list so that every parameter position is set here. GetMessages
			// relies on outrc being the last entry and outmsg the one before it.
			Command.Parms = new ArrayList();
			AddFileParameters(wsservicename, groupName, catalogOptions);

			/* add output 
			 * ouput is parm'd last in all cases */
			DB2Parameter outputParm = new DB2Parameter("outmsg", DB2Type.VarChar, 250);
			outputParm.Direction = ParameterDirection.Output;
			Command.Parms.Add(outputParm);
			outputParm = new DB2Parameter("outrc", DB2Type.Integer);
			outputParm.Direction = ParameterDirection.Output;
			Command.Parms.Add(outputParm);
		}

		/*--------------------------------------------------------------------------------
		Function Name:      DeleteWebServiceTask.DeleteWebServiceTask
		Description:        Constructor that passes the web user and password
		                    when both a user and a password are given
		--------------------------------------------------------------------------------*/
		public DeleteWebServiceTask(string wsservicename, string groupname, string projectUser, string projectPassword,
			CatalogOptions catalogOptions, ScriptSettings spDescriptor, TaskFactory taskFactory, TaskRequestor taskRequestor,
			TaskManager taskManager, int kind)
			: base("db2eas.removedadxwebservice", ObjectType.DeployADXWebService, spDescriptor, taskFactory, taskRequestor, taskManager, kind)
		{
			Command = spDescriptor;
			Command.Parms = new ArrayList();
			AddFileParameters(wsservicename, groupname, catalogOptions);

			DB2Parameter outputParm = null;
			// The web user and password are added only when both pass NameValidator.IsValid.
			// Otherwise the routine gets four parameters instead of six.
			if (NameValidator.IsValid(projectUser) && NameValidator.IsValid(projectPassword))
			{
				outputParm = new DB2Parameter("wuid", DB2Type.VarChar, 50);
				outputParm.Direction = ParameterDirection.Input;
				outputParm.Value = projectUser;
				Command.Parms.Add(outputParm);
				outputParm = new DB2Parameter("wpwd", DB2Type.VarChar, 50);
				outputParm.Direction = ParameterDirection.Input;
				outputParm.Value = projectPassword;
				Command.Parms.Add(outputParm);
			}

			/* add output 
			 * ouput is parm'd last in all cases */
			outputParm = new DB2Parameter("outmsg", DB2Type.VarChar, 250);
			outputParm.Direction = ParameterDirection.Output;
			Command.Parms.Add(outputParm);
			outputParm = new DB2Parameter("outrc", DB2Type.Integer);
			outputParm.Direction = ParameterDirection.Output;
			Command.Parms.Add(outputParm);
		}
        #endregion

        #region Public methods and properties
        /// <summary>
        /// 
        /// <remarks>
        /// Determines whether or not the result set should be displayed in the 
        /// Schema Development Tool Results Panel.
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

			// Only the immediate base type is compared, by full name and case-sensitively. A
			// listener that derives directly from TaskRequestor matches, but one that derives from
			// it through another class does not.
			string requestorType = listener.GetType().BaseType.ToString();
			if (string.Compare(requestorType, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) != 0)
			{
				// Listeners that are not direct TaskRequestor subclasses also receive
				// MessageEvent, so they see the texts passed to AddMessage.
				TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);
				MessageEvent += new MessageEventHandler(listener.OnMessage);
			}
			else
			{
				// A direct TaskRequestor subclass is wired only to the completion and result-set
				// events.
				TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);
			}
		}

        /// <summary>
        /// <remarks>
        /// This property holds the deployed URL of the removed adx web service.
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
        /// <remarks>
        /// Build the parms for the sp
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="wsservicename"></param>
        /// <param name="groupName"></param>
        /// <param name="catalogOptions"></param>
        internal void AddFileParameters(string wsservicename, string groupName, CatalogOptions catalogOptions)
		{
            // The order of these two adds puts group and filename at the front of the list, ahead
            // of any credentials and outputs. 50 and 100 are their declared VarChar lengths.
            DB2Parameter inputParm = new DB2Parameter("group", DB2Type.VarChar, 50);
            inputParm.Direction = ParameterDirection.Input;
			inputParm.Value = groupName;
			Command.Parms.Add(inputParm);
            inputParm = new DB2Parameter("filename", DB2Type.VarChar, 100);
            inputParm.Direction = ParameterDirection.Input;
            inputParm.Value = wsservicename;
            Command.Parms.Add(inputParm);
		}

		public override void Run()
		{
			// Returns at once. The routine call and the handling of its results are in
			// GetMessages.
			return;
		}

        /// <param name="error"></param>
        /// <returns></returns>
        public override ArrayList GetMessages(out string error)
		{
			DB2Parameter outputParm = null;
			ArrayList list = new ArrayList();
			error = null;
			try
			{
				// The connection opened here is closed in the finally block, whichever path the
				// method takes.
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

				// The caller receives whatever FetchResults returns. The output values are read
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

				// At this point error still holds the null assigned above, because nothing in the
				// try assigns it before here.
				if (!NameValidator.IsValid(error))
				{
					// With credentials the list has six entries, so index 5 is outrc and index 4
					// is outmsg. Without credentials these are indices 3 and 2.
					outputParm = (DB2Parameter)Command.Parms[Command.Parms.Count - 1];
					if (outputParm != null)
						ReturnCode = (int)outputParm.Value;

					outputParm = (DB2Parameter)Command.Parms[Command.Parms.Count - 2];
					if (outputParm != null)
						OutMessage = (string)outputParm.Value;

					if (ReturnCode != 0)
					{
						// For example, return code 12 with message "not found" gives error "12:not
						// found", completion code 2 and a failure message.
						error = ReturnCode + ":" + OutMessage;
						completionCode = 2;
						Complete(2);
						AddMessage(CNLS.loadString("DeleteError") + ":" + error);
					}
					else
					{
						completionCode = 1;
						Complete(1);
						AddMessage(CNLS.loadString("DeleteSuccess"));
					}
				}
			}
			catch (DB2Exception x)
			{
				for (int i=0; i < x.Errors.Count; i++)
				{
					// Each driver error adds an entry prefixed with its index. Because error
					// starts as null, which concatenates as empty, two errors give "0: ...1: ..."
					// with no separator between the entries.
					error = error + i+ ": " + CNLS.loadString("GeneralError") + 
					": " + x.Errors[i].Message + ": " + x.Errors[i].NativeError + ": " + 
					x.Errors[i].Source + ": " +x.Errors[i].SQLState;
				}
				completionCode = 2;
                Complete(completionCode);
				AddMessage(CNLS.loadString("DeleteError") + ":" + error);
			}
			catch(Exception x)
			{
				error = x.Message;
				// This path rolls the transaction back before reporting. The DB2Exception path
				// above reports without calling CompleteTransaction.
				CompleteTransaction(DbCommitRollback.Rollback);
				completionCode = 2;
                Complete(completionCode);
				AddMessage(CNLS.loadString("DeleteError") + ":" + error);
			}
			finally
			{
				if (DbConnection != null)
					DbConnection.Close();
			}

			return (list);
		}
		#endregion

        static readonly TraceLogger traceLogger;
	
		/// <summary>
		/// Runs once for the type, before its first use, and creates the shared trace logger.
		/// </summary>
		static DeleteWebServiceTask()
		{
			traceLogger = new TraceLogger();
		}
	}
}
