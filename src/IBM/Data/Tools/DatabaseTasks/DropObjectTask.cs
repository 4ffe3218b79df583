/*
 * Drops one DB2 object (a table, view, procedure or function) named by a schema and a name, using
 * the connection, transaction and script helpers it inherits from ExecuteScriptTask. Run and
 * GetMessages follow the same path. Each picks a DROP keyword from the object type and platform,
 * then joins the delimited schema and name. It then opens the connection, begins a transaction,
 * optionally sets the current schema or SQLID, executes the statement, commits or rolls back, and
 * closes the connection in a finally block. Run reports only through messages and completionCode,
 * while GetMessages also returns the script results and error text and calls Complete itself.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.DatabaseTasks
{
  public class DropObjectTask : ExecuteScriptTask
  {

    string owner;
    string uniqueName;
    ObjectType objType;
    string connName;
    DbPlatformName platform;
    System.IntPtr handle;
    /// <summary>
    /// Rebuilt on each Run or GetMessages call and kept between calls, so for an object type not
    /// handled by the switch it keeps the previous call's statement, or stays null on a fresh
    /// instance so that nothing is executed.
    /// </summary>
    string sqlString;
    string scriptConfig;
    private static TraceLogger traceInstance = new TraceLogger();
    private static TraceLogger trace = new TraceLogger();

    /// <summary>
    /// Gets or sets the schema name for the object to be deleted.
    /// </summary>
    public string Owner
    {
      get 
      {
        return owner; 
      }
      set
      {
        owner = value;
      }
    }

    /// <summary>
    /// Gets or sets the specific name for the object to be deleted.
    /// </summary>
    public string UniqueName
    {
      get 
      {
        return uniqueName; 
      }
      set 
      {
        uniqueName = value;
      }
    }

    /// <summary>
    /// Gets or sets the connection name.
    /// </summary>
    public string ConnName
    {
      get
      {
        return connName;
      }
      set
      {
        connName = value;
      }
    }

    /// <summary>
    /// Gets or sets the current database handle.
    /// </summary>
    public System.IntPtr Handle
    {
      get
      {
        return handle;
      }
      set 
      {
        handle = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of objects to be deleted.
    /// </summary>
    public ObjectType ObjType
    {
      get
      {
        return objType;
      }
      set 
      {
        objType = value;
      }
    }

    /// <summary>
    /// Stores the object identity used to build the DROP statement; platform decides both the
    /// keyword and how the name parts are joined.
    /// </summary>
    public DropObjectTask(string objSchema, string objUniqueName, ObjectType objType, string connName, DbPlatformName platform, IntPtr handle, string config, TaskFactory factory, TaskRequestor requestor, TaskManager manager, int type)
      : base(null, config, factory, requestor, manager, type)
    {
      this.owner=objSchema;
      this.uniqueName = objUniqueName;
      this.objType = objType;
      this.connName = connName; 
      this.platform = platform;
      this.handle = handle;

    }

    /// <summary>
    /// Same as the other constructor but passes a null requestor to the base task.
    /// </summary>
    public DropObjectTask(string objSchema, string objUniqueName, ObjectType objType, string connName, DbPlatformName platform, IntPtr handle, string config, TaskFactory factory, TaskManager manager, int type)
      : base(null, config, factory, null, manager, type)
    {
      this.owner = objSchema;
      this.uniqueName = objUniqueName;
      this.objType = objType;
      this.connName = connName; 
      this.platform = platform;
      this.handle = handle;
    }
    /// <summary>
    /// Adds events based on the client task which started this task.
    /// </summary>
    /// <param name="client">The client object which created this one.</param>
    public override void AddListener(TaskListener client)
    {
      if (client == null)
        return;

      // Compares the name of the client's immediate base type only, so only a class deriving
      // directly from TaskRequestor is kept from receiving MessageEvent; a deeper subclass, or any
      // other listener, falls to the else branch and gets messages too.
      if (client.GetType().BaseType.ToString() == "IBM.Data.Tools.TaskFramework.TaskRequestor")
      {
        TaskCompletedEvent += new TaskCompletedEventHandler(client.OnTaskCompleted);
        ResultSetEvent += new ResultSetEventHandler(client.OnResultSet);
      }
      else
      {
        TaskCompletedEvent += new TaskCompletedEventHandler(client.OnTaskCompleted);
        ResultSetEvent += new ResultSetEventHandler(client.OnResultSet);
        MessageEvent += new MessageEventHandler(client.OnMessage);
      }
    }

    public override void Run()
    {
      trace.TraceEntry("Run", TraceLogger.TraceLevel.Entry, 1, "TaskDeleteObject.cs", 40);

      // Example: Procedure on a non-z/OS platform gives "drop specific procedure ", so uniqueName
      // is taken as the specific name, while on DB2ZOS it gives "drop procedure ".
      switch (objType)
      {
        case ObjectType.Table:
          sqlString = ("drop table ");
          break;
        case ObjectType.View:
          sqlString = ("drop view ");
          break;
        case ObjectType.Procedure:
          if (platform == DbPlatformName.DB2ZOS)
          {
            sqlString = ("drop procedure ");
          }
          else
          {
            // ToLower turns "Procedure " into "procedure ", giving "drop specific procedure ".
            sqlString = ("drop specific " + ("Procedure ").ToLower());
          }
          break;
        case ObjectType.Function:
          if (platform == DbPlatformName.DB2ZOS)
          {
            sqlString = ("drop function ");
          }
          else
          {
            sqlString = ("drop specific " + ("Function ").ToLower());
          }
          break;
      }

      // Both checks must pass before any connection is opened, so an unhandled object type on a
      // fresh instance ends with only the trace exit.
      if (sqlString != null)
      {
        if (sqlString.Length != 0)
        {
          string tempOwner = this.owner;
          string tempUniqueName = this.uniqueName;

          // Delimiting works on local copies, so the Owner and UniqueName properties keep the
          // values the caller supplied.
          IdentifierHelper.Delimit(ref tempOwner);
          IdentifierHelper.Delimit(ref tempUniqueName);

          // On DB2ZOS the delimited parts are trimmed before joining; elsewhere they are joined as
          // returned. Example: a table with schema S and name T yields "drop table ", the
          // delimited S, a dot, and the delimited T.
          if (platform == DbPlatformName.DB2ZOS)
          {
            sqlString = sqlString + (tempOwner.Trim() + "." + tempUniqueName.Trim());
          }
          else
          {
            sqlString = sqlString + tempOwner + ("." + tempUniqueName);
          }

          try
          {
            DbConnection.Open();
            string schemaStatement = null;

            // The schema statement is built before BeginTransaction but executed after it, so it
            // runs inside the same transaction as the drop. On z/OS the name becomes a string
            // literal with single quotes doubled, e.g. O'B becomes 'O''B'.
            if (NameValidator.IsValid(DbConnection.SchemaName))
            {
              if (DbConnection.PlatformName != DbPlatformName.DB2ZOS)
                schemaStatement = "set current schema " + DbConnection.SchemaName + ";";
              else
                schemaStatement = "set current sqlid ='" + (DbConnection.SchemaName ?? "").Replace("'", "''") + "';";
            }

            BeginTransaction();

            if (NameValidator.IsValid(DbConnection.SchemaName))
            {
              if (NameValidator.IsValid(schemaStatement))
              {
                DbConnection.ExecuteQuery(schemaStatement);
              }
            }

            // The result list from ExecuteScript is not kept in Run; GetMessages returns it
            // instead.
            ExecuteScript(sqlString, scriptConfig);

            base.CompleteTransaction(DbCommitRollback.Commit);

            // Completion code 1 marks success and 2 marks failure in both methods.
            completionCode = 1;
            trace.TraceInfo(42, "completion notify success");
            this.AddMessage(CNLS.loadString("executedSuccessfully"));
          }
          catch (DB2Exception e)
          {
            // With the connection closed no rollback is attempted, and each DB2 error becomes its
            // own message in the form "index: GeneralError text: message: native error: source:
            // SQLSTATE". With it open the transaction is rolled back, and the DB2 error details
            // are not added as messages.
            if (DbConnection.AdoConn.State != ConnectionState.Open)
            {
              for (int i = 0; i < e.Errors.Count; i++)
              {
                AddMessage(i + ": " +
                  CNLS.loadString("GeneralError") + ": " + e.Errors[i].Message + ": " + e.Errors[i].NativeError + ": "
                  + e.Errors[i].Source + ": " + e.Errors[i].SQLState);
              }//end of for
            }
            else
            {
              try
              {
                CompleteTransaction(DbCommitRollback.Rollback);
              }
              catch
              {
                // Reached only when the rollback itself throws; the original DB2 error is not
                // reported in this branch.
                String[] msgArgs1 = { CNLS.loadString("ConnectionFailed") };
                this.AddMessage(CNLS.loadString("GeneralErrorWindow", (msgArgs1)));
              }
            }

            completionCode = 2;
            trace.TraceInfo(44, "completion notify fail");
          }
          catch (Exception e)
          {
            // For non-DB2 exceptions the message is added first, and a rollback is then attempted
            // whatever the connection state.
            String[] msgArgs = { e.Message };
            this.AddMessage(CNLS.loadString("GeneralErrorWindow", msgArgs));

            try
            {
              CompleteTransaction(DbCommitRollback.Rollback);
            }
            catch
            {
                String[] msgArgs1 = { CNLS.loadString("ConnectionFailed") };
                this.AddMessage(CNLS.loadString("GeneralErrorWindow", (msgArgs1)));
            }

            completionCode = 2;
            trace.TraceInfo(46, "completion notify fail");
          }
          finally
          {
            // Runs on success and on both failure paths, so the connection opened above is closed
            // before the trace exit.
            if (DbConnection != null)
            {
              DbConnection.Close();
            }
          }
        }
      }

      trace.TraceExit(50, 0);
    }

    /// <summary>
    /// Runs the task synchronously so that the results and errors can be returned to the caller.
    /// </summary>
    /// <returns>
    /// The outArray ArrayList holds the results of the statement.  The errorMsg string holds the error message.
    /// </returns>
    public override ArrayList GetMessages(out string errorMsg)
    {
      // Starts empty and is replaced only on success, so the caller gets an empty list on failure
      // or when no statement was built.
      ArrayList outArray = new ArrayList();
      // Stays null on success and when no statement was built; it is set only by the catch blocks.
      errorMsg = null;

      switch (objType)
      {
        case ObjectType.Table:
          sqlString = ("drop table ");
          break;
        case ObjectType.View:
          sqlString = ("drop view ");
          break;
        case ObjectType.Procedure:
          if (platform == DbPlatformName.DB2ZOS)
          {
            sqlString = ("drop procedure ");
          }
          else
          {
            sqlString = ("drop specific " + ("Procedure ").ToLower());
          }
          break;
        case ObjectType.Function:
          if (platform == DbPlatformName.DB2ZOS)
          {
            sqlString = ("drop function ");
          }
          else
          {
            sqlString = ("drop specific " + ("Function ").ToLower());
          }
          break;
      }

      if (sqlString != null)
      {
        if (sqlString.Length != 0)
        {
          string tempOwner = this.owner;
          string tempUniqueName = this.uniqueName;

          IdentifierHelper.Delimit(ref tempOwner);
          IdentifierHelper.Delimit(ref tempUniqueName);

          if (platform == DbPlatformName.DB2ZOS)
          {
            sqlString = sqlString + (tempOwner.Trim() + "." + tempUniqueName.Trim());
          }
          else
          {
            sqlString = sqlString + tempOwner + ("." + tempUniqueName);
          }

          try
          {
            DbConnection.Open();
            string schemaStatement = null;

            if (NameValidator.IsValid(DbConnection.SchemaName))
            {
              if (DbConnection.PlatformName != DbPlatformName.DB2ZOS)
                schemaStatement = "set current schema " + DbConnection.SchemaName + ";";
              else
                schemaStatement = "set current sqlid ='" + (DbConnection.SchemaName ?? "").Replace("'", "''") + "';";
            }

            BeginTransaction();

            if (NameValidator.IsValid(DbConnection.SchemaName))
            {
              if (NameValidator.IsValid(schemaStatement))
              {
                DbConnection.ExecuteQuery(schemaStatement);
              }
            }

            outArray = ExecuteScript(sqlString, scriptConfig);

            base.CompleteTransaction(DbCommitRollback.Commit);

            completionCode = 1;
            // Unlike Run, completion is signalled here before the success message is added.
            this.Complete(completionCode);
            this.AddMessage(CNLS.loadString("executedSuccessfully"));
          }
          catch (DB2Exception e)
          {
            // Entries are appended with no separator, e.g. two errors give "0: ...SQLSTATE"
            // directly followed by "1: ...".
            errorMsg = "";
            for (int i = 0; i < e.Errors.Count; i++)
            {
              errorMsg += i + ": " +
                  CNLS.loadString("GeneralError") + ": " + e.Errors[i].Message + ": " + e.Errors[i].NativeError + ": "
                  + e.Errors[i].Source + ": " + e.Errors[i].SQLState;
            }//end of for
            // The joined text becomes a single message only when the connection is closed;
            // otherwise the transaction is rolled back, but the caller still receives the text
            // through errorMsg.
            if (DbConnection.AdoConn.State != ConnectionState.Open)
            {
              this.AddMessage (errorMsg);
            }
            else
            {
              try
              {
                CompleteTransaction(DbCommitRollback.Rollback);
              }
              catch
              {
                String[] msgArgs1 = { CNLS.loadString("ConnectionFailed") };
                this.AddMessage(CNLS.loadString("GeneralErrorWindow", (msgArgs1)));
              }
            }

            completionCode = 2;
            this.Complete(2);
          }
          catch (Exception e)
          {
            // For non-DB2 exceptions the text goes only to errorMsg and is not added as a message,
            // unless the rollback also fails.
            errorMsg = e.Message;
            try
            {
              CompleteTransaction(DbCommitRollback.Rollback);
            }
            catch
            {
                String[] msgArgs1 = { CNLS.loadString("ConnectionFailed") };
                this.AddMessage(CNLS.loadString("GeneralErrorWindow", (msgArgs1)));
            }

            completionCode = 2;
            this.Complete(2);
          }
          finally
          {
            if (DbConnection != null)
            {
              DbConnection.Close();
            }
          }
        }
      }

      // Holds the ExecuteScript results after a commit, and is otherwise the empty list created at
      // the start.
      return outArray;
    }
  }
}
