/*
 * Runs the DB2 batch command-line tool as a child process with caller-supplied arguments and
 * captures its standard output as a one-cell DataSet, reporting success or failure through task
 * messages. BuildDataSet does the process work and returns either a DataSet or null plus a message
 * string, without raising events. Run and GetMessages both call it and then differ in delivery:
 * Run publishes the DataSet and messages through events and only sets completionCode, while
 * GetMessages returns the DataSet in a list, passes error text back through its out parameter, and
 * calls Complete.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;

using IBM.Data.DB2;
using IBM.Data.Tools.db2vcmui.nongui.utilities;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.DatabaseTasks {

	public class CreateScriptTask:DbTask
	{
		/// <summary>
		/// Values stored in completionCode and passed to Complete.
		/// </summary>
		private const int StatusSucceeded=1;
		private const int StatusFailed=2;

		private ObjectType objectType;
		private string owner;
		private string uniqueName;
		private string connName;
		private string databaseAliasName;
		/// <summary>
		/// Set only by the constructor that takes it; with the other constructor it stays null.
		/// </summary>
		private string xmlFromWizard;
		private string cmdName;
		private string cmdArgs;
		private string datasetName;

		public ObjectType ObjectType {get{return objectType;}}
		public string Owner {get{return owner;}}
		public string UniqueName {get{return uniqueName;}}
		public string ConnName {get{return connName;}}
		public string DatabaseAliasName {get{return databaseAliasName;}}
		public string XmlFromWizard {get{return xmlFromWizard;}}
		public string CmdName {get{return cmdName;}}
		public string CmdArgs {get{return cmdArgs;}}
		public string DatasetName {get{return datasetName;}}

		/// <summary>
		/// Stores the arguments and subscribes the requestor, so the requestor receives this task's
		/// events without registering separately.
		/// </summary>
		public CreateScriptTask(ObjectType objectType,string owner,string uniqueName,TaskFactory factory,TaskRequestor requestor,TaskManager manager,int taskId,string connName,string databaseAliasName,string cmdName,string cmdArgs,string datasetName):base(factory,requestor,manager,taskId)
		{
			this.objectType=objectType;
			this.owner=owner;
			this.uniqueName=uniqueName;
			this.connName=connName;
			this.databaseAliasName=databaseAliasName;
			this.cmdName=cmdName;
			this.cmdArgs=cmdArgs;
			this.datasetName=datasetName;

			AddListener(requestor);
		}

		public CreateScriptTask(ObjectType objectType,string owner,string uniqueName,TaskFactory factory,TaskRequestor requestor,TaskManager manager,int taskId,string connName,string databaseAliasName,string cmdName,string cmdArgs,string datasetName,string xmlFromWizard):base(factory,requestor,manager,taskId)
		{
			this.objectType=objectType;
			this.owner=owner;
			this.uniqueName=uniqueName;
			this.connName=connName;
			this.databaseAliasName=databaseAliasName;
			this.cmdName=cmdName;
			this.cmdArgs=cmdArgs;
			this.datasetName=datasetName;
			this.xmlFromWizard=xmlFromWizard;

			AddListener(requestor);
		}

		/// <summary>
		/// Subscribes a listener to completion and result-set events; listeners whose immediate
		/// base class is exactly TaskRequestor do not receive MessageEvent, while every other
		/// listener type also gets messages.
		/// </summary>
		public override void AddListener(TaskListener listener)
		{
			String baseTypeName;

			if(listener==null)
			{
				return;
			}

			// Only the direct base type is checked, so a class deriving from a TaskRequestor
			// subclass counts as a non-requestor and gets messages.
			baseTypeName=listener.GetType().BaseType.ToString();

			if(string.Compare(baseTypeName,"IBM.Data.Tools.TaskFramework.TaskRequestor",StringComparison.Ordinal)!=0)
			{
				TaskCompletedEvent+=new TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent+=new ResultSetEventHandler(listener.OnResultSet);
				MessageEvent+=new MessageEventHandler(listener.OnMessage);
			}
			else
			{
				TaskCompletedEvent+=new TaskCompletedEventHandler(listener.OnTaskCompleted);
				ResultSetEvent+=new ResultSetEventHandler(listener.OnResultSet);
			}
		}

		/// <summary>
		/// Any non-null message text from BuildDataSet is treated as a failure even if a DataSet
		/// came back, so BuildDataSet must leave messages null on success.
		/// </summary>
		public override void Run()
		{
			DataSet dataSet;
			string messages;
			string errorLine;
			// Single-element argument array of the unquoted owner.name, inserted into the
			// localized success and failure texts.
			string[] names=new string[]{NameFormatter.RemoveQuotes(owner)+"."+
  									NameFormatter.RemoveQuotes(uniqueName)};

			messages="";
			
			try
			{
				dataSet=this.BuildDataSet(out messages);

				// Failure when NameValidator accepts the returned message text or no DataSet was
				// produced.
				if(NameValidator.IsValid(messages)||dataSet==null)
				{
					completionCode=StatusFailed;

					AddMessage(messages);

					return;
				}

				AddResultSet(dataSet);

				completionCode=StatusSucceeded;

				AddMessage(CNLS.loadString("CreateScriptSucceeded",names));
			}
			catch(DB2Exception ex)
			{
				AddMessage(CNLS.loadString("CreateScriptFailed",names));

				// Each DB2 error becomes its own message in the form "index: general-error text:
				// message: native code: source: SQLSTATE", so two errors give lines starting "0: "
				// and "1: ".
				for(int index=0;index<ex.Errors.Count;index++)
				{
					errorLine=index.ToString()+": "+
						CNLS.loadString("GeneralError")+": "+
						ex.Errors[index].Message+": "+
						ex.Errors[index].NativeError.ToString()+": "+
						ex.Errors[index].Source+": "+
						ex.Errors[index].SQLState;

					AddMessage(errorLine);
				}

				completionCode=StatusFailed;
			}
			catch(Exception ex)
			{
				AddMessage(CNLS.loadString("CreateScriptFailed",names));

				String[] arguments=new String[]{ex.Message};
				AddMessage(CNLS.loadString("GeneralErrorWindow",arguments));

				completionCode=StatusFailed;
			}
		}

		/// <summary>
		/// Synchronous alternative to Run: returns the DataSet in the list (empty on failure),
		/// calls Complete with the outcome, and passes failure detail back through messages.
		/// </summary>
		public override ArrayList GetMessages(out string messages)
		{
			ArrayList results=new ArrayList();
			DataSet dataSet;
			String[] names=new String[]{NameFormatter.RemoveQuotes(owner)+"."+
  									NameFormatter.RemoveQuotes(uniqueName)};

			String errorText;

			messages=null;

			try
			{
				dataSet=this.BuildDataSet(out messages);

				if(NameValidator.IsValid(messages)||dataSet==null)
				{
					completionCode=StatusFailed;

					// Complete is called before the message is added, so listeners see completion
					// before the failure text.
					Complete(StatusFailed);

					AddMessage(messages);
					return results;
				}

				results.Add(dataSet);

				completionCode=StatusSucceeded;

				Complete(StatusSucceeded);
				AddMessage(CNLS.loadString("CreateScriptSucceeded",names));
			}
			catch(DB2Exception ex)
			{
				AddMessage(CNLS.loadString("CreateScriptFailed",names));

				messages="";
				// All DB2 errors are concatenated into one string with no separator between
				// entries.
				for(int index=0;index<ex.Errors.Count;index++)
				{
					errorText=messages+
						index.ToString()+": "+
						CNLS.loadString("GeneralError")+": "+
						ex.Errors[index].Message+": "+
						ex.Errors[index].NativeError.ToString()+": "+
						ex.Errors[index].Source+": "+
						ex.Errors[index].SQLState;

					messages=errorText;
				}

				completionCode=StatusFailed;

				Complete(StatusFailed);
			}
			catch(Exception ex)
			{
				AddMessage(CNLS.loadString("CreateScriptFailed",names));

				messages=ex.Message;								

				completionCode=StatusFailed;

				Complete(StatusFailed);
			}

			return results;
		}

		/// <summary>
		/// Returns null whenever no output can be packaged; messages stays null on success and when
		/// DatasetName is not valid.
		/// </summary>
		public DataSet BuildDataSet(out string messages)
		{
			String output,executablePath,errorText;
			ProcessStartInfo startInfo;
			Process process;

			DataSet dataSet;
			DataTable table;
			DataRow row;
			String[] names=new string[]{NameFormatter.RemoveQuotes(owner)+"."+
  									 NameFormatter.RemoveQuotes(uniqueName)};

			output=null;
			process=null;
			dataSet=null;
			messages=null;

			try
			{
				// The tool is always looked for in the bin folder under the install path; cmdName
				// is only checked, never used to pick the executable.
				executablePath=System.IO.Path.Combine(InstallPaths.GetInstallPath(),"bin",DB2Utils.DB2BATCH.ToString());

				startInfo=new ProcessStartInfo();

				if(!NameValidator.IsValid(cmdName))
				{
					messages=CNLS.loadString("CommandMissing");
					return dataSet;
				}

				if(!NameValidator.IsValid(cmdArgs))
				{
					messages=CNLS.loadString("CommandMissing");
					return dataSet;
				}

				startInfo.FileName=executablePath;
				// cmdArgs is passed unchanged as the whole command line of the tool.
				startInfo.Arguments=cmdArgs;
				startInfo.UseShellExecute=false;
				startInfo.ErrorDialog=false;
				startInfo.RedirectStandardOutput=true;
				startInfo.CreateNoWindow=true;
				
				process=Process.Start(startInfo);
				// Standard output is read to the end before waiting, because waiting first can
				// block once the redirected output pipe fills.
				output=process.StandardOutput.ReadToEnd();
				process.WaitForExit();

				// Without a valid dataset name there is nowhere to put the output, so null is
				// returned with no message.
				if(!NameValidator.IsValid(DatasetName))
				{
					return dataSet;
				}

				if(!NameValidator.IsValid(output))
				{
					messages=CNLS.loadString("CreateScriptFailed",names);

					return dataSet;
				}

				// One table, named after DatasetName, holding one column of the same name and one
				// row whose cell is the entire captured output.
				table=new DataTable(DatasetName);
				table.Columns.Add(DatasetName);

				row=table.NewRow();
				row[DatasetName]=output;
				table.Rows.Add(row);		

				dataSet=new DataSet();
				dataSet.Tables.Add(table);
			}
			catch(DB2Exception ex)
			{
				messages="";
				for(int index=0;index<ex.Errors.Count;index++)
				{
					errorText=messages+
						index.ToString()+": "+
						CNLS.loadString("GeneralError")+": "+
						ex.Errors[index].Message+": "+
						ex.Errors[index].NativeError.ToString()+": "+
						ex.Errors[index].Source+": "+
						ex.Errors[index].SQLState;

					messages=errorText;
				}
			}
			catch(Exception ex)
			{
				string[] arguments = new String[] { ex.Message };
				messages=CNLS.loadString("GeneralErrorWindow",arguments);								
			}
			finally
			{
				// Runs on every path, including the early returns, so the process handle is
				// released.
				if(process!=null)
				{
					process.Dispose();
				}
			}

			return dataSet;
		}
	}
}
