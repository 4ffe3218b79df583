/*
 * Lists DB2 instances or the databases of one server, chosen by retObjectType (0 for instances, 1
 * for databases), and wraps the resulting list in a DataSet. The lists are also kept in the public
 * InstanceList and DatabaseList fields. Run delivers the DataSet through the result-set event and
 * derives success from whether anything was found. GetMessages repeats the same lookup but returns
 * the DataSet in a list, reports success whenever no exception occurs, and calls Complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using IBM.Data.DB2;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.TaskFramework;

namespace IBM.Data.Tools.DatabaseTasks {

	public class ServerEnumerationTask:DbTask
	{
		private const int StatusSucceeded=1;
		private const int StatusFailed=2;

		/// <summary>
		/// Written by Run and GetMessages; only the list for the selected retObjectType is updated,
		/// so the other keeps any earlier value.
		/// </summary>
		public List<DB2Enumerator.DB2EnumInstance> InstanceList;
		public List<DB2Enumerator.DB2EnumDatabase> DatabaseList;
		private string serverName;
		private int retObjectType;

		public List<DB2Enumerator.DB2EnumInstance> Servers{get{return InstanceList;}}
		public List<DB2Enumerator.DB2EnumDatabase> Databases{get{return DatabaseList;}}
		public int RetObjectType{get{return retObjectType;}}
		public string ServerName{get{return serverName;}}


		public ServerEnumerationTask(int retObjectType,string serverName,TaskFactory factory,TaskRequestor requestor,TaskManager manager, int taskId):base(factory,requestor,manager,taskId)
		{
			this.retObjectType=retObjectType;

			// A null or empty server name leaves serverName null.
			if(serverName!=null&&serverName.Length>0)
			{
				this.serverName=serverName;
			}

			AddListener(requestor);
		}

		/// <summary>
		/// Same subscription rule as in CreateScriptTask: an immediate TaskRequestor subclass
		/// receives no MessageEvent.
		/// </summary>
		public override void AddListener(TaskListener listener)
		{
			String baseTypeName;

			if(listener==null)
				return;					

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

		public override void Run()
		{
			string name, instanceName;
			string[] parts;
			DataSet dataSet;
			List<DB2Enumerator.DB2EnumInstance> instances;
			List<DB2Enumerator.DB2EnumDatabase> databases;
			DB2Enumerator.DB2EnumInstance instance;
			int found;

			try
			{
				dataSet=null;
				instances=null;
				databases=null;

				// Any retObjectType other than 0 or 1 leaves both lists and the DataSet null,
				// which Run reports as a failure.
				if(retObjectType==0)
				{								
					instances=DB2Enumerator.InternalOperation3(0);
					InstanceList=instances;
					dataSet=ListConverter.ToDataSet(instances);														
				}
				else if(retObjectType==1)
				{
					instanceName=null;
					name=ServerName;

					// A null or blank name skips splitting and is passed on as given, with
					// instanceName left null.
					if(name!=null&&name.Trim().Length!=0)
					{
						// The value may be given as Server:Instance
						parts=name.Split(':');

						// "host1:inst1" gives name "host1" and instance "inst1"; "a:b:c" keeps
						// only "a" and "b"; a name without a colon is used whole with a null
						// instance.
						if(parts.Length>1)
						{
							name=parts[0];
							instanceName=parts[1];
						}
					}

					instance=new DB2Enumerator.DB2EnumInstance(name,instanceName);
					databases=DB2Enumerator.InternalOperation2(instance,"","");
					DatabaseList=databases;
					dataSet=ListConverter.ToDataSet(databases);
				}

				if(dataSet!=null)
				{
					AddResultSet(dataSet);
				}

				// The instance count takes priority when instances is non-null, even if it is
				// zero; for example an empty instance list gives found 0 and a failed status.
				found=instances!=null?instances.Count:(databases!=null?databases.Count:0);

				if(found!=0)
				{
					completionCode=StatusSucceeded;
				}
				else
				{
					completionCode=StatusFailed;
				}
			}
			catch(DB2Exception ex)
			{
				// Each DB2 error is raised as its own message, numbered from 0.
				for(int index=0;index<ex.Errors.Count;index++)
				{
					AddMessage(index.ToString()+": "+
											CNLS.loadString("GeneralError")+": "+
											ex.Errors[index].Message+": "+
											ex.Errors[index].NativeError.ToString()+": "+
											ex.Errors[index].Source+": "+
											ex.Errors[index].SQLState);
				}

				completionCode=StatusFailed;
			}
			catch(Exception ex)
			{
				string[] arguments = new String[] { ex.Message };
				AddMessage(CNLS.loadString("GeneralErrorWindow",arguments));
				completionCode=StatusFailed;								
			}
		}

		/// <summary>
		/// Unlike Run, this reports success even when the lookup finds nothing or retObjectType is
		/// neither 0 nor 1, and it both returns and publishes the DataSet.
		/// </summary>
		public override ArrayList GetMessages(out string messages)
		{
			string name, instanceName;
			string[] parts;
			ArrayList results=new ArrayList();
			DataSet dataSet;
			List<DB2Enumerator.DB2EnumInstance> instances;
			List<DB2Enumerator.DB2EnumDatabase> databases;
			DB2Enumerator.DB2EnumInstance instance;
			messages=null;

			try
			{
				dataSet=null;
				instances=null;
				databases=null;

				if(retObjectType==0)
				{								
					instances=DB2Enumerator.InternalOperation3(0);
					InstanceList=instances;
					dataSet=ListConverter.ToDataSet(instances);														
				}
				else if(retObjectType==1)
				{
					instanceName=null;
					name=ServerName;

					if(name!=null&&name.Trim().Length!=0)
					{
						// The value may be given as Server:Instance
						parts=name.Split(':');

						if(parts.Length>1)
						{
							name=parts[0];
							instanceName=parts[1];
						}
					}

					instance=new DB2Enumerator.DB2EnumInstance(name,instanceName);
					databases=DB2Enumerator.InternalOperation2(instance,"","");
					DatabaseList=databases;
					dataSet=ListConverter.ToDataSet(databases);
				}

				if(dataSet!=null)
				{
					results.Add(dataSet);
					AddResultSet(dataSet);
				}

				completionCode=StatusSucceeded;
				Complete(StatusSucceeded);
			}
			catch(DB2Exception ex)
			{
				messages="";
				for(int index=0;index<ex.Errors.Count;index++)
				{
					// All errors are concatenated into the out string with no separator between
					// entries.
					messages=messages+
						index.ToString()+": "+
						CNLS.loadString("GeneralError")+": "+
						ex.Errors[index].Message+": "+
						ex.Errors[index].NativeError.ToString()+": "+
						ex.Errors[index].Source+": "+
						ex.Errors[index].SQLState;
				}
				completionCode=StatusFailed;
				
				Complete(StatusFailed);
			}
			catch(Exception ex)
			{
				// The raw exception text goes back through messages, while the localized wrapped
				// version is published as a message event.
				messages=ex.Message;
				completionCode=StatusFailed;
				Complete(StatusFailed);

				string[] arguments = new String[] { ex.Message };
				AddMessage(CNLS.loadString("GeneralErrorWindow",arguments));
			}

			return results;
		}
	}
}
