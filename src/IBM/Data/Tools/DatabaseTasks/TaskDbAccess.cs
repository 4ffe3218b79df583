/*
 * Builds the tool's database task objects for a caller-supplied requestor and manager; each
 * factory method passes this instance and an integer code to the task's constructor. Most methods
 * only create a task when connection settings are present. Those settings arrive either as a
 * CatalogOptions object or as connection XML that XmlHelper.ReadConnection turns into one, and the
 * method returns null when that input is null, empty or yields no options. A task built this way
 * receives its options through Initialize before it is returned. A few methods instead attach a
 * connection, copy values out of the options, or create the task with no check, and several record
 * entry and exit through one shared static trace logger.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections;

using IBM.Data.DB2;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.TaskFramework;

namespace IBM.Data.Tools.DatabaseTasks
{
	/// <summary>
	/// Factory for the task types below. The base is constructed with 0, and every task constructor
	/// here receives this instance as an argument.
	/// </summary>
	public class TaskDbAccess : TaskFactory
	{
		//
		// Static Fields
		//
		private static TraceLogger objTrace;

		//
		// Constructors
		//
		//
		// TaskDbAccess
		//
		public TaskDbAccess() : base(0)
		{
		}

		//
		// Methods
		//
		public RoutineTask CreateConnectTask(string A_sName, ObjectType A_oObjectType, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			// Stays null unless options are supplied. Callers must test the result for null,
			// because a missing input produces no exception here.
			RoutineTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new RoutineTask(A_sName, A_oObjectType, A_oSettings, this, A_oRequestor, A_oManager, 0);
				// Initialize runs on the new task before it is returned, so the caller never
				// receives a RoutineTask without its catalog options applied.
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Same result as CreateConnectTask, but the options are parsed from connection XML. A null
		/// string, an empty string and XML for which ReadConnection returns null all lead to a null
		/// result without an exception.
		/// </summary>
		public RoutineTask CreateConnectTaskNamed(string A_sName, ObjectType A_oObjectType, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, string A_sConnectionXml)
		{
			RoutineTask return_value = null;
			if (A_sConnectionXml != null && A_sConnectionXml.Length != 0)
			{
				CatalogOptions options = XmlHelper.ReadConnection(A_sConnectionXml);
				if (options != null)
				{
					return_value = new RoutineTask(A_sName, A_oObjectType, A_oSettings, this, A_oRequestor, A_oManager, 0);
					return_value.Initialize(options);
				}
			}
			return return_value;
		}

		/// <summary>
		/// Internal variant that takes a supplied Db2Connector instead of options. The connector is
		/// assigned through the DbConnection property and Initialize is never called, so no catalog
		/// options are applied to this task.
		/// </summary>
		internal RoutineTask CreateConnectTaskWithConnection(string A_sName, ObjectType A_oObjectType, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, Db2Connector A_oDbConnection)
		{
			RoutineTask return_value = null;
			if (A_oDbConnection != null)
			{
				return_value = new RoutineTask(A_sName, A_oObjectType, A_oSettings, this, A_oRequestor, A_oManager, 0);
				return_value.DbConnection = A_oDbConnection;
			}
			return return_value;
		}

		/// <summary>
		/// Requires both the session and the debug settings. The connection comes from the debug
		/// settings as an XmlNode rather than a string and goes to the XmlNode overload of
		/// ReadConnection, so an empty-string test does not apply here.
		/// </summary>
		public TaskExecuteRoutine CreateDebugTask(string A_sName, SessionSettings A_oSession, TaskRequestor A_oRequestor, TaskManager A_oManager, DebuggingSettings A_oDebugSettings)
		{
			TaskExecuteRoutine return_value = null;
			if (A_oSession != null && A_oDebugSettings != null)
			{
				XmlNode connectionXml = A_oDebugSettings.getConnectionXml();
				if (connectionXml != null)
				{
					CatalogOptions options = XmlHelper.ReadConnection(connectionXml);
					if (options != null)
					{
						return_value = new TaskExecuteRoutine(A_sName, A_oSession, this, A_oRequestor, A_oManager, 0, A_oDebugSettings);
						return_value.Initialize(options);
					}
				}
			}
			return return_value;
		}

		public TaskExecuteRoutine CreateDebugTaskWithId(string A_sName, SessionSettings A_oSession, int A_iId, TaskRequestor A_oRequestor, TaskManager A_oManager, DebuggingSettings A_oDebugSettings)
		{
			TaskExecuteRoutine return_value = null;
			// Only the debug settings are tested here. A null session still reaches the
			// TaskExecuteRoutine constructor together with the caller's id, unlike
			// CreateDebugTask, which returns null for a null session.
			if (A_oDebugSettings != null)
			{
				XmlNode connectionXml = A_oDebugSettings.getConnectionXml();
				if (connectionXml != null)
				{
					CatalogOptions options = XmlHelper.ReadConnection(connectionXml);
					if (options != null)
					{
						return_value = new TaskExecuteRoutine(A_sName, A_oSession, A_iId, this, A_oRequestor, A_oManager, 0, A_oDebugSettings);
						return_value.Initialize(options);
					}
				}
			}
			return return_value;
		}

		/// <summary>
		/// Builds a DbConnectTask from connection XML. The user id and password go straight to the
		/// constructor rather than into the parsed options, and Initialize then applies the
		/// options.
		/// </summary>
		public DbConnectTask CreateScriptTask(string A_sConnectionXml, string A_sName, string A_sUserId, string A_sPassword, TaskRequestor A_oRequestor, TaskManager A_oManager)
		{
			DbConnectTask return_value = null;
			if (A_sConnectionXml != null && A_sConnectionXml.Length != 0)
			{
				CatalogOptions options = XmlHelper.ReadConnection(A_sConnectionXml);
				if (options != null)
				{
					return_value = new DbConnectTask(A_sName, A_sUserId, A_sPassword, this, A_oRequestor, A_oManager, 11);
					return_value.Initialize(options);
				}
			}
			return return_value;
		}

		public DropObjectTask CreateDeleteObjectTask(string A_sName, string A_sSchemaName, ObjectType A_oObjectType, string A_sObjectName, DbPlatformName A_oPlatform, IntPtr A_hHandle, string A_sSpecificName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			// Entry and exit tracing enclose the construction, so a call with null options still
			// writes both trace records and returns null.
			objTrace.TraceEntry("createTaskDeleteObject", TraceLogger.TraceLevel.Entry, 1, "TaskDbAccess.cs", 10);
			DropObjectTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new DropObjectTask(A_sName, A_sSchemaName, A_oObjectType, A_sObjectName, A_oPlatform, A_hHandle, A_sSpecificName, this, A_oRequestor, A_oManager, 20);
				return_value.Initialize(A_oOptions);
			}
			objTrace.TraceExit(11, 0);
			return return_value;
		}

		public ExecuteScriptTask CreateExecuteScriptTask(string A_sName, string A_sScript, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			objTrace.TraceEntry("createTaskExecuteScript", TraceLogger.TraceLevel.Entry, 1, "TaskDbAccess.cs", 10);
			ExecuteScriptTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new ExecuteScriptTask(A_sName, A_sScript, this, A_oRequestor, A_oManager, 1);
				return_value.Initialize(A_oOptions);
			}
			objTrace.TraceExit(11, 0);
			return return_value;
		}

		public ExecuteScriptTask CreateExecuteScriptTaskWithXml(string A_sName, string A_sScript, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			// This overload takes no requestor and calls the ExecuteScriptTask constructor that
			// has no TaskRequestor parameter. The task code stays 1, the same as
			// CreateExecuteScriptTask.
			objTrace.TraceEntry("createTaskExecuteScript", TraceLogger.TraceLevel.Entry, 1, "TaskDbAccess.cs", 20);
			ExecuteScriptTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new ExecuteScriptTask(A_sName, A_sScript, this, A_oManager, 1);
				return_value.Initialize(A_oOptions);
			}
			objTrace.TraceExit(21, 0);
			return return_value;
		}

		public ExecuteScriptTask CreateExecuteScriptTaskFromStrings(string A_sName, string A_sScript, TaskRequestor A_oRequestor, TaskManager A_oManager, string A_sConnectionXml, string A_sComment)
		{
			objTrace.TraceEntry("createTaskExecuteScript", TraceLogger.TraceLevel.Entry, 1, "TaskDbAccess.cs", 30);
			// The script text and the comment are written to the trace before the connection XML
			// is examined, so they are logged even when no task is built. Null or empty strings
			// are not logged.
			if (A_sScript != null && A_sScript.Length != 0)
			{
				objTrace.TraceInfo(31, A_sScript);
			}
			if (A_sComment != null && A_sComment.Length != 0)
			{
				objTrace.TraceInfo(31, A_sComment);
			}
			ExecuteScriptTask return_value = null;
			if (A_sConnectionXml != null && A_sConnectionXml.Length != 0)
			{
				CatalogOptions options = XmlHelper.ReadConnection(A_sConnectionXml);
				if (options != null)
				{
					return_value = new ExecuteScriptTask(A_sName, A_sScript, this, A_oRequestor, A_oManager, 1);
					return_value.Initialize(options);
				}
			}
			objTrace.TraceExit(31, 0);
			return return_value;
		}

		/// <summary>
		/// Only the service options gate creation; they go to the constructor, while A_oOptions is
		/// passed to Initialize as given. CreateSetupTask builds the same task type with the same
		/// code 15 and two extra strings.
		/// </summary>
		public CreateDadxWebServiceTask CreatePrepareTask(string A_sName, string A_sFileName, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			CreateDadxWebServiceTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new CreateDadxWebServiceTask(A_sName, A_sFileName, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 15);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Builds a ReplaceWebServiceTask that also carries a service name. The service options are
		/// forwarded to the constructor, and the general options are applied through Initialize.
		/// </summary>
		public ReplaceWebServiceTask CreateObjectTask(string A_sName, string A_sFileName, string A_sServiceName, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			ReplaceWebServiceTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new ReplaceWebServiceTask(A_sName, A_sFileName, A_sServiceName, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 17);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Builds a DeleteWebServiceTask with code 16 under the same service-options test as
		/// CreatePrepareTask; CreateViewTask is the overload that adds two strings.
		/// </summary>
		public DeleteWebServiceTask CreateAlterTask(string A_sName, string A_sFileName, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			DeleteWebServiceTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new DeleteWebServiceTask(A_sName, A_sFileName, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 16);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Returns an UpdatePasswordTask with code 18 and follows the same pattern: service options
		/// to the constructor, general options to Initialize. CreateDropTask is its overload with
		/// two extra strings.
		/// </summary>
		public UpdatePasswordTask CreateDropObjectTask(string A_sName, string A_sFileName, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			UpdatePasswordTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new UpdatePasswordTask(A_sName, A_sFileName, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 18);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public CreateDadxWebServiceTask CreateSetupTask(string A_sName, string A_sFileName, string A_sValue1, string A_sValue2, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			CreateDadxWebServiceTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new CreateDadxWebServiceTask(A_sName, A_sFileName, A_sValue1, A_sValue2, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 15);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Overload of CreateObjectTask that forwards two extra strings. It keeps code 17, so both
		/// overloads hand the task the same code.
		/// </summary>
		public ReplaceWebServiceTask CreateObjectTask(string A_sName, string A_sFileName, string A_sServiceName, string A_sValue1, string A_sValue2, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			ReplaceWebServiceTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new ReplaceWebServiceTask(A_sName, A_sFileName, A_sServiceName, A_sValue1, A_sValue2, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 17);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public DeleteWebServiceTask CreateViewTask(string A_sName, string A_sFileName, string A_sValue1, string A_sValue2, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			DeleteWebServiceTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new DeleteWebServiceTask(A_sName, A_sFileName, A_sValue1, A_sValue2, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 16);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public UpdatePasswordTask CreateDropTask(string A_sName, string A_sFileName, string A_sValue1, string A_sValue2, ScriptSettings A_oSettings, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, CatalogOptions A_oServiceOptions)
		{
			UpdatePasswordTask return_value = null;
			if (A_oServiceOptions != null)
			{
				return_value = new UpdatePasswordTask(A_sName, A_sFileName, A_sValue1, A_sValue2, A_oServiceOptions, A_oSettings, this, A_oRequestor, A_oManager, 18);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public ExternalCommandTask CreateNamedTask(string A_sName, string A_sArguments, TaskRequestor A_oRequestor, TaskManager A_oManager)
		{
			ExternalCommandTask return_value = null;
			// A task is created only if NameValidator accepts the name. The argument string is
			// passed through without a check, and no Initialize call follows, so this task gets no
			// catalog options from this method.
			if (NameValidator.IsValid(A_sName))
			{
				return_value = new ExternalCommandTask(A_sName, A_sArguments, this, A_oRequestor, A_oManager, 19);
			}
			return return_value;
		}

		/// <summary>
		/// Combines the requestor-less ExecuteScriptTask constructor with options parsed from
		/// connection XML. Null, empty or unparsable XML yields null, and the trace exit is still
		/// written.
		/// </summary>
		public ExecuteScriptTask CreateExecuteScriptByName(string A_sName, string A_sScript, TaskManager A_oManager, string A_sConnectionXml)
		{
			objTrace.TraceEntry("createTaskExecuteScript", TraceLogger.TraceLevel.Entry, 1, "TaskDbAccess.cs", 40);
			ExecuteScriptTask return_value = null;
			if (A_sConnectionXml != null && A_sConnectionXml.Length != 0)
			{
				CatalogOptions options = XmlHelper.ReadConnection(A_sConnectionXml);
				if (options != null)
				{
					return_value = new ExecuteScriptTask(A_sName, A_sScript, this, A_oManager, 1);
					return_value.Initialize(options);
				}
			}
			objTrace.TraceExit(41, 0);
			return return_value;
		}

		public GridEditor CreateDataSetTask(DB2DataAdapter A_oAdapter, DataSet A_oDataSet, ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, object A_oTag, TaskStage A_oStage, QueryOptions A_oQueryOptions, TaskRequestor A_oRequestor, TaskManager A_oManager)
		{
			// Always returns a new GridEditor with no argument checks and no Initialize call. The
			// task code is the TaskStage value cast to int rather than a fixed literal.
			return new GridEditor(A_oAdapter, A_oDataSet, A_oObjectType, A_sSchemaName, A_sObjectName, A_oTag, A_oQueryOptions, this, A_oRequestor, A_oManager, (int)A_oStage);
		}

		/// <summary>
		/// Takes a specific name in addition to schema and object name; otherwise it matches
		/// CreateObjectTaskSimple, and both use code 3.
		/// </summary>
		public DbObjectTask CreateObjectTaskWithXml(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, string A_sSpecificName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			DbObjectTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new DbObjectTask(A_oObjectType, A_sSchemaName, A_sObjectName, A_sSpecificName, this, A_oRequestor, A_oManager, 3);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public DbObjectTask CreateObjectTaskSimple(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			DbObjectTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new DbObjectTask(A_oObjectType, A_sSchemaName, A_sObjectName, this, A_oRequestor, A_oManager, 3);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public DatabaseTask CreateDatabaseTask(string A_sName, TaskRequestor A_oRequestor, TaskManager A_oManager)
		{
			// Always returns a task; its code comes from DatabaseTask.CreateDatabaseType.
			// CreateDatabaseTaskVariant differs only in passing DatabaseTask.DropDatabaseType.
			return new DatabaseTask(A_sName, this, A_oRequestor, A_oManager, DatabaseTask.CreateDatabaseType);
		}

		public DatabaseTask CreateDatabaseTaskVariant(string A_sName, TaskRequestor A_oRequestor, TaskManager A_oManager)
		{
			return new DatabaseTask(A_sName, this, A_oRequestor, A_oManager, DatabaseTask.DropDatabaseType);
		}

		public CreateScriptTask CreateTableTaskWithColumns(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, string A_sValue1, string A_sValue2, string A_sValue3)
		{
			CreateScriptTask return_value = null;
			if (A_oOptions != null)
			{
				// No Initialize call follows. Only the connection name and database are read from
				// the options and passed to the constructor with the three extra strings, so the
				// options are needed only during this call.
				return_value = new CreateScriptTask(A_oObjectType, A_sSchemaName, A_sObjectName, this, A_oRequestor, A_oManager, 4, A_oOptions.GetConnectionName(), A_oOptions.GetDatabase(), A_sValue1, A_sValue2, A_sValue3);
			}
			return return_value;
		}

		public CreateScriptTask CreateTableTaskWithSchema(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions, string A_sValue1, string A_sValue2, string A_sValue3, string A_sValue4)
		{
			CreateScriptTask return_value = null;
			if (A_oOptions != null)
			{
				// Same as CreateTableTaskWithColumns with a fourth extra string; both pass code 4
				// and read the same two option values.
				return_value = new CreateScriptTask(A_oObjectType, A_sSchemaName, A_sObjectName, this, A_oRequestor, A_oManager, 4, A_oOptions.GetConnectionName(), A_oOptions.GetDatabase(), A_sValue1, A_sValue2, A_sValue3, A_sValue4);
			}
			return return_value;
		}

		public ServerEnumerationTask CreateIndexTask(int A_iKind, string A_sName, TaskRequestor A_oRequestor, TaskManager A_oManager)
		{
			// Always returns a task. The int kind and the name are forwarded unchecked, and no
			// options are involved.
			return new ServerEnumerationTask(A_iKind, A_sName, this, A_oRequestor, A_oManager, 5);
		}

		public DbTableTask CreateBindTask(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			DbTableTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new DbTableTask(A_oObjectType, A_sSchemaName, A_sObjectName, this, A_oRequestor, A_oManager, 6);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Requestor-less DbTableTask overload; it uses code 6 like CreateBindTask and applies the
		/// options through Initialize.
		/// </summary>
		public DbTableTask CreateBindTaskSimple(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			DbTableTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new DbTableTask(A_oObjectType, A_sSchemaName, A_sObjectName, this, A_oManager, 6);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public ObjectListTask CreateScopeTask(ObjectType A_oObjectType, FilterCriteria A_oFilter, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			ObjectListTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new ObjectListTask(A_oObjectType, A_oFilter, this, A_oRequestor, A_oManager, 7);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Overload that also passes a parent object type and the schema and object names. Both
		/// ObjectListTask builders use code 7, and the filter is forwarded without a null check.
		/// </summary>
		public ObjectListTask CreateScopeTaskWithNames(ObjectType A_oObjectType, ObjectType A_oParentType, string A_sSchemaName, string A_sObjectName, FilterCriteria A_oFilter, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			ObjectListTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new ObjectListTask(A_oObjectType, A_oParentType, A_sSchemaName, A_sObjectName, A_oFilter, this, A_oRequestor, A_oManager, 7);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Builds an ObjectDetailTask with code 10; only the options are checked, and the filter is
		/// passed through as given.
		/// </summary>
		public ObjectDetailTask CreateItemTask(ObjectType A_oObjectType, FilterCriteria A_oFilter, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			ObjectDetailTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new ObjectDetailTask(A_oObjectType, A_oFilter, this, A_oRequestor, A_oManager, 10);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public ObjectRetrievalTask CreateFieldTask(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			ObjectRetrievalTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new ObjectRetrievalTask(A_oObjectType, A_sSchemaName, A_sObjectName, this, A_oRequestor, A_oManager, 8);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		/// <summary>
		/// Adds a specific name to the arguments of CreateFieldTask; both ObjectRetrievalTask
		/// builders use code 8.
		/// </summary>
		public ObjectRetrievalTask CreateFieldTaskWithName(ObjectType A_oObjectType, string A_sSchemaName, string A_sObjectName, string A_sSpecificName, TaskRequestor A_oRequestor, TaskManager A_oManager, CatalogOptions A_oOptions)
		{
			ObjectRetrievalTask return_value = null;
			if (A_oOptions != null)
			{
				return_value = new ObjectRetrievalTask(A_oObjectType, A_sSchemaName, A_sObjectName, A_sSpecificName, this, A_oRequestor, A_oManager, 8);
				return_value.Initialize(A_oOptions);
			}
			return return_value;
		}

		public BatchScriptTask CreateListTask(ArrayList A_oScripts, TaskRequestor A_oRequestor, TaskManager A_oManager)
		{
			BatchScriptTask return_value = null;
			// Only a null list blocks creation. An empty ArrayList still produces a
			// BatchScriptTask, and no Initialize call follows.
			if (A_oScripts != null)
			{
				return_value = new BatchScriptTask(A_oScripts, this, A_oRequestor, A_oManager, 9);
			}
			return return_value;
		}

		public void GetKind()
		{
		}

		//
		// Static Constructors
		//
		//
		// TaskDbAccess
		//
		static TaskDbAccess()
		{
			// The static constructor runs before any member of this class is first used, so the
			// shared logger exists before any factory method traces. Every instance writes through
			// this one logger.
			objTrace = new TraceLogger();
		}
	}
}
