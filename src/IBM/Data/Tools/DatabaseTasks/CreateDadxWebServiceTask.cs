/*
 * Two task classes report their outcome through the task framework, where completion code 1 means
 * success and 2 means failure. CreateDadxWebServiceTask builds an ordered list of DB2 parameters
 * on the shared ScriptSettings when it is constructed: file name and content, database
 * credentials, server and port, then three outputs. Its GetMessages later opens the connection and
 * runs optional pre and post scripts around FetchResults, inside a transaction when one is
 * configured. It then reads the trailing outputs to set ReturnCode, OutMessage and ServiceAddress.
 * ExternalCommandTask starts a local process and turns a non-zero exit code or an exception into
 * an error string.
 */
namespace IBM.Data.Tools.DatabaseTasks
{
	using System;
	using System.Collections;
	using System.Diagnostics;

    using IBM.Data.DB2;
	using IBM.Data.Tools.db2vcxml;
	using IBM.Data.Tools.Commands;
	using IBM.Data.Tools.TaskFramework;
	using IBM.Data.Tools.db2vutlx;
	using IBM.Data.Tools.Utilities.Common;

	/// <summary>
	/// Parameters are positional: GetMessages finds the outputs by counting back from the end of
	/// Context.Parms, so outrc must stay last, outmsg second to last and url third to last, and
	/// nothing may be appended after them.
	/// </summary>
	public class CreateDadxWebServiceTask : RoutineTask
	{
		/// <summary>
		/// The same object is handed to the base constructor, so the Parms list built here is the
		/// one the base task holds.
		/// </summary>
		public readonly ScriptSettings Context;
        public string OutMessage;
        public int ReturnCode;
        public string ServiceAddress;
        private static TraceLogger traceLogger = new TraceLogger();


        /// <summary>
        /// With server "host:50001" the list becomes filename, content, dbname, uid, pwd, server,
        /// port, url, outmsg, outrc: ten entries, so outrc sits at index 9.
        /// </summary>
        public CreateDadxWebServiceTask(string filename, string content, 
			CatalogOptions catalogOptions, ScriptSettings dparms,
			TaskFactory factory, TaskRequestor listener, TaskManager manager, int kind) : 
			base("db2eas.createdadxwebservice", ObjectType.DB2DADXWebService, dparms, factory, listener, manager, kind)
		{
			Context = dparms;
			// add IN parameters
			Context.Parms = new ArrayList();
            // AddDeployParameters appends to Context.Parms, so the fresh list must exist first;
            // assigning it replaces any list the passed settings already carried.
            AddDeployParameters(filename, content, catalogOptions);
			
			// wsdlURL parm
			DB2Parameter iparm = new DB2Parameter("url", 
				DB2Type.VarChar, 512);
			iparm.Direction = System.Data.ParameterDirection.Output;		
			Context.Parms.Add(iparm);

            // output message
            iparm = new DB2Parameter("outmsg",
                DB2Type.VarChar, 250);
            iparm.Direction = System.Data.ParameterDirection.Output;
            Context.Parms.Add(iparm);

            // SQLCODE output 
            iparm = new DB2Parameter("outrc",
                DB2Type.Integer);
            iparm.Direction = System.Data.ParameterDirection.Output;
            Context.Parms.Add(iparm);

            DisplayGrid = false;  			
		}

        // constructor with separate WAS user id and password
        public CreateDadxWebServiceTask(string filename, string content, string uid, string pwd,
            CatalogOptions catalogOptions, ScriptSettings dparms,
            TaskFactory factory, TaskRequestor listener, TaskManager manager, int kind) :
            base("db2eas.createdadxwebservice", ObjectType.DB2DADXWebService, dparms, factory, listener, manager, kind)
        {
            Context = dparms;
            // add IN parms
            Context.Parms = new ArrayList();
            AddDeployParameters(filename, content, catalogOptions);

            // add WAS id and pwd.
            DB2Parameter iparm = null;
            // Both values must pass NameValidator.IsValid. If either fails, neither wuid nor wpwd
            // is added and the call gets the same parameters as the other constructor. When added
            // they sit before the outputs, so the counting from the end still holds.
            if (NameValidator.IsValid(uid) &&
                NameValidator.IsValid(pwd))
            {
                // For WebSphere UID and WebSphere PWD
                iparm = new DB2Parameter("wuid", DB2Type.VarChar,
                    50);
                iparm.Direction = System.Data.ParameterDirection.Input;		
                iparm.Value = uid;
                Context.Parms.Add(iparm);

                iparm = new DB2Parameter("wpwd", DB2Type.VarChar,
                    50);
                iparm.Direction = System.Data.ParameterDirection.Input;		
                iparm.Value = pwd;
                Context.Parms.Add(iparm);
            }

            

            // wsdlURL parm		
            iparm = new DB2Parameter("url",
                DB2Type.VarChar, 512);
            iparm.Direction = System.Data.ParameterDirection.Output;		
            Context.Parms.Add(iparm);

            // output message
            iparm = new DB2Parameter("outmsg",
                DB2Type.VarChar, 250);
            iparm.Direction = System.Data.ParameterDirection.Output;		
            Context.Parms.Add(iparm);

            // SQLCODE output parm
            iparm = new DB2Parameter("outrc",
                DB2Type.Integer);
            iparm.Direction = System.Data.ParameterDirection.Output;
            Context.Parms.Add(iparm);
            
            DisplayGrid = false;  			
        }

        /// <summary>
        /// Adds the input parameters shared by both constructors. The content goes in as a Clob
        /// sized 1048576 (1024 × 1024), and database name, user id and password come from
        /// catalogOptions. Server and port are added last and may be left out entirely, depending
        /// on the server string.
        /// </summary>
        internal void AddDeployParameters(string filename, string content,
            CatalogOptions catalogOptions)
        {
            DB2Parameter iparm = new DB2Parameter("filename", 
                DB2Type.VarChar, 100);
            iparm.Direction = System.Data.ParameterDirection.Input;
            iparm.Value = filename;
            Context.Parms.Add(iparm);

            iparm = new DB2Parameter("content", DB2Type.Clob, 
                1048576);
            iparm.Direction = System.Data.ParameterDirection.Input;		
            iparm.Value = content;
            Context.Parms.Add(iparm);

            iparm = new DB2Parameter("dbname", DB2Type.VarChar, 8);
            iparm.Direction = System.Data.ParameterDirection.Input;		
            iparm.Value = catalogOptions.GetDatabase();
            Context.Parms.Add(iparm);

            iparm = new DB2Parameter("uid", DB2Type.VarChar, 8);
            iparm.Direction = System.Data.ParameterDirection.Input;		
            iparm.Value = catalogOptions.GetUserId();
            Context.Parms.Add(iparm);

            iparm = new DB2Parameter("pwd", DB2Type.VarChar, 18);
            iparm.Direction = System.Data.ParameterDirection.Input;		
            iparm.Value = catalogOptions.GetPassword();
            Context.Parms.Add(iparm);
            
            // A server with no colon is used whole, with the fixed port 50000; "dbhost" gives
            // server "dbhost" and port 50000.
            if (catalogOptions.GetServer().IndexOf(":") < 0)
            {
                iparm = new DB2Parameter("server", DB2Type.VarChar, 50);
                iparm.Direction = System.Data.ParameterDirection.Input;		
                iparm.Value = catalogOptions.GetServer();
                Context.Parms.Add(iparm);

                iparm = new DB2Parameter("port", DB2Type.Integer);			 
                iparm.Direction = System.Data.ParameterDirection.Input;		
                iparm.Value = 50000;
                Context.Parms.Add(iparm);        
            }
            else
            {
                // "host:50001" splits into "host" and "50001", and the port value is set to the
                // string "50001". Anything other than exactly two valid parts, such as "a:b:c",
                // adds neither server nor port, leaving the list two entries shorter.
                string[] servStr = catalogOptions.GetServer().Split(new char[]{':'});
                if (servStr != null && servStr.Length == 2)
                {
                    if (NameValidator.IsValid(servStr[0]) && NameValidator.IsValid(servStr[1]))
                    {
                        iparm = new DB2Parameter("server", DB2Type.VarChar, 50);
                        iparm.Direction = System.Data.ParameterDirection.Input;		
                        iparm.Value = servStr[0];
                        Context.Parms.Add(iparm);

                        iparm = new DB2Parameter("port", DB2Type.Integer);			 
                        iparm.Direction = System.Data.ParameterDirection.Input;
                        iparm.Value = servStr[1];
                        Context.Parms.Add(iparm);                        
                    }                    
                }
            }          
        }

        /// <summary>
        /// Forwards to the base property; both constructors set it to false.
        /// </summary>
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

		public override void AddListener(TaskListener listener)
		{
			// add it once
			if (listener != null)
			{
				// Compares the full name of the listener's immediate base type, case-sensitively.
				// Only a direct subclass of TaskRequestor skips MessageEvent; every other listener
				// also gets messages. Each call adds the handlers again, so calling twice
				// subscribes twice.
				string baseStr = listener.GetType().BaseType.ToString();		
				if (string.Compare(baseStr, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) == 0)
				{
					TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);					
					ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);					
				}
				else 
				{
					TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);					
					ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);					
					MessageEvent += new MessageEventHandler(listener.OnMessage);					
				}
			}
		}

        /// <summary>
        /// Holds what the last successful GetMessages read from the url output; it stays at its
        /// previous value after a failure, and the public field can also be set directly.
        /// </summary>
        public string URL
        {
            get
            {
                return ServiceAddress;
            }
        }

		/// <summary>
		/// Does nothing; the connection, the call and the reading of outputs all happen in
		/// GetMessages.
		/// </summary>
		public override void Run()
		{
			return;
		}

        /// <summary>
        /// Opens the connection, optionally begins a transaction, runs the pre script, FetchResults
        /// and the post script, then completes the transaction. After that it reads the outputs and
        /// signals completion. Errors come back through sqlerrmc, and the connection is closed in
        /// every case.
        /// </summary>
        public override ArrayList GetMessages(out string sqlerrmc)
        {
            DB2Parameter iparm;
            ArrayList results = new ArrayList();			
			sqlerrmc = null; // errmc == null means worked

			try
			{
				// Connect
				DbConnection.Open();
		
				// Determine if we need to change the underlying connection's
				// connection behavior.
				if (Context.CommitRollback != DbCommitRollback.NONE)
				{
					// The same CommitRollback test guards CompleteTransaction below, so on the
					// normal path a transaction begun here is always completed.
					BeginTransaction();
				}

                // Perform the PreExec if necessary
                if (Context.PreExecScript != null && Context.PreExecScript.Length > 0)
                {
                    this.AddMessage("Executing Pre Exec Script");
                    this.ExecuteCommand(Context.PreExecScript);
                    this.AddMessage("Pre Exec Script completed");
                }

                // Run command
                results = FetchResults();				

                // Perform the PostExec if necessary                
                if (Context.PostExecScript != null && Context.PostExecScript.Length > 0)
                {
                    this.AddMessage("Executing Post Exec Script");
                    this.ExecuteCommand(Context.PostExecScript);
                    this.AddMessage("Post Exec Script completed");
                }

				// We're done - commit/rollback/none as needed
				if (Context.CommitRollback != DbCommitRollback.NONE)
				{
					CompleteTransaction(Context.CommitRollback);
				}				

				// The outputs are read only after the transaction is completed, by position from
				// the end of Context.Parms.
				if (!NameValidator.IsValid(sqlerrmc))
				{
					// The output parameters are the last three
					int outCount = Context.Parms.Count;

					// Obtain the SQLCODE if any
					iparm = (DB2Parameter)Context.Parms[outCount - 1];
					if (iparm != null)
						ReturnCode = (int)iparm.Value;

					// Obtain the output message if any
					iparm = (DB2Parameter)Context.Parms[outCount - 2];
					if (iparm != null)
						OutMessage = (string)iparm.Value;

					// The url output is read only when the return code is 0; otherwise
					// ServiceAddress keeps its old value.
					if (ReturnCode == 0)
					{
						// Obtain WSDL URL
						iparm = (DB2Parameter)Context.Parms[outCount - 3];
						if (iparm != null)
							ServiceAddress = (string)iparm.Value;

						// Time to notify success - task completes successfully
						completionCode = 1;
						this.Complete(1);

						this.AddMessage(CNLS.loadString("DeploySuccess"));
					}
					else
					{
						// A return code of -204 with message "x" gives sqlerrmc "-204:x".
						sqlerrmc = ReturnCode + ":" + OutMessage;

						// Time to notify failure - task completes unsuccessfully
						completionCode = 2;
						this.Complete(2);
						this.AddMessage(CNLS.loadString("DeployError") + ":" + sqlerrmc);
					}
				}
			}
			catch (DB2Exception e)
			{
				// Each DB2 error adds "index: GeneralError text: message: native error: source:
				// SQLState", and the pieces run on with no separator. The string starts from null,
				// so the first error begins at "0: ". Unlike the general catch below, this path
				// does not call CompleteTransaction.
				for (int i=0; i<e.Errors.Count; i++)
				{
					sqlerrmc = sqlerrmc + i.ToString() + ": " + CNLS.loadString("GeneralError") + ": " + 
                        e.Errors[i].Message + ": " + e.Errors[i].NativeError + ": " + 
                        e.Errors[i].Source + ": " + e.Errors[i].SQLState;
				}

				// Time to notify failure - task completes unsuccessfully
				completionCode = 2;
				this.Complete(2);
                this.AddMessage(CNLS.loadString("DeployError") + ":" + sqlerrmc);
            }
			catch (Exception e)
			{
				// Any other exception rolls the transaction back and reports its message through
				// sqlerrmc and AddMessage.
				sqlerrmc = e.Message;
                // Rolback if there is error.
				CompleteTransaction(DbCommitRollback.Rollback);

				// Time to notify failure - task completes unsuccessfully
				completionCode = 2;
				this.Complete(2);
                this.AddMessage(CNLS.loadString("DeployError") + ":" + sqlerrmc);
            }
			finally
			{
                // Done with the connection
                if (DbConnection != null)
				    DbConnection.Close();
			}

			// Returns an empty list if an exception occurred before FetchResults; otherwise
			// returns what FetchResults produced.
			return results;
		}
	}

/// <summary>
/// Runs a local command with fixed arguments, reading and discarding its standard output, and
/// judges success only by the exit code.
/// </summary>
public class ExternalCommandTask : DbTask
{
	private string cmdName;
	private string cmdArgs;

	public ExternalCommandTask(string aCmdName, string aCmdArgs, 
		TaskFactory factory, TaskRequestor listener, 
		TaskManager manager, int type) : base(factory, listener, manager, type)
	{
		cmdName = aCmdName;
		cmdArgs = aCmdArgs;

		// Subscribes the listener at construction, so callers need not call AddListener again;
		// doing so would subscribe it twice.
		this.AddListener(listener);		
	}

	public string CmdName
	{
		get
		{
			return cmdName;
		}
	}

	public string CmdArgs
	{
		get
		{
			return cmdArgs;
		}
	}

	/// <summary>
	/// Same subscription rule as in CreateDadxWebServiceTask: only direct subclasses of
	/// TaskRequestor miss MessageEvent.
	/// </summary>
	public override void AddListener(TaskListener listener)
	{
		// add it once
		if (listener != null)
		{
			string baseStr = listener.GetType().BaseType.ToString();		
			if (string.Compare(baseStr, "IBM.Data.Tools.TaskFramework.TaskRequestor", false) == 0)
			{
				TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);					
				ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);					
			}
			else 
			{
				TaskCompletedEvent += new TaskCompletedEventHandler(listener.OnTaskCompleted);					
				ResultSetEvent += new ResultSetEventHandler(listener.OnResultSet);					
				MessageEvent += new MessageEventHandler(listener.OnMessage);					
			}
		}
	}

	/// <summary>
	/// Each call starts the process again, as does GetMessages. RunProcess reports errors through
	/// errmc rather than by throwing, so the catch here handles failures raised around it.
	/// </summary>
	public override void Run()
	{
		string errmc = null;
       
        try
		{			
			RunProcess(out errmc);

			// Time to notify failure - task completes unsuccessfully
			if (NameValidator.IsValid(errmc))
			{
				completionCode = 2;
				this.Complete(2);
                this.AddMessage(errmc);
			}
			else
			{
				// Time to notify success - task completes successfully
				completionCode = 1;
				this.Complete(1);            
			}
		}
		catch (System.Exception ex)
        {
            string[] parms = { ex.Message };

            // Done listening
            this.AddMessage(CNLS.loadString("GeneralErrorWindow", parms));
            
            // Time to notify failure - task completes unsuccessfully
            completionCode = 2;
            this.Complete(2);
        }
	}

	/// <summary>
	/// Always returns null; the outcome is reported through sqlerrmc, completion code and messages.
	/// </summary>
	public override ArrayList GetMessages(out string sqlerrmc)
	{
		sqlerrmc = null;

		try
		{
			RunProcess(out sqlerrmc);

			// Time to notify failure - task completes unsuccessfully
			if (NameValidator.IsValid(sqlerrmc))
			{
				completionCode = 2;
				this.Complete(2);
				this.AddMessage(sqlerrmc);
			}
			else
			{
				// Time to notify success - task completes successfully
				completionCode = 1;
				this.Complete(1);            
			}
		}
		catch (System.Exception ex)
		{
			sqlerrmc = ex.Message;

			string[] parms = { ex.Message };
			this.AddMessage(CNLS.loadString("GeneralErrorWindow", parms));

			// Time to notify failure - task completes unsuccessfully
			completionCode = 2;
			this.Complete(2);
		}

		return null;
	}

	/// <summary>
	/// Leaves errorMessage null on success. It is set to CommandMissing text for an invalid name or
	/// arguments, to CommandFailed text for a non-zero exit code, and to GeneralErrorWindow text
	/// for any exception.
	/// </summary>
	public void RunProcess(out string errorMessage)
	{
        ProcessStartInfo si;
        errorMessage = null;

		try
		{
			si = new ProcessStartInfo();
			// Both the name and the arguments must pass NameValidator.IsValid; if either fails,
			// the command is reported as missing and nothing is started.
			if (NameValidator.IsValid(cmdName))
			{
				if (NameValidator.IsValid(cmdArgs))
				{
                    si.FileName = cmdName;
                    si.Arguments = cmdArgs;
                    si.UseShellExecute = false;
                    si.ErrorDialog = false;
                    si.RedirectStandardOutput = true;
                    si.CreateNoWindow = true;
                    using Process proc = Process.Start(si);

                    // Standard output is redirected, so it is read to the end before waiting;
                    // otherwise the child could block once the pipe buffer fills and WaitForExit
                    // would never return.
                    proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit(); 
                    if (proc.ExitCode != 0)
                    {
                        // Command "tool" exiting with 3 gives CommandFailed text formatted with
                        // "tool" and "3".
                        errorMessage = CNLS.loadString("CommandFailed", new string[] { cmdName, proc.ExitCode.ToString() });
                    }
				}
				else
				{
					errorMessage = CNLS.loadString("CommandMissing");
				}
			}
			else
			{
				errorMessage = CNLS.loadString("CommandMissing");
			}

		}
		catch (System.Exception e)
        {
            string[] dat = { e.Message };
			// Exceptions from starting or waiting on the process, such as a file that cannot be
			// found, end up here as text rather than propagating.
			errorMessage = CNLS.loadString("GeneralErrorWindow", dat);
		}
	}
}
}
