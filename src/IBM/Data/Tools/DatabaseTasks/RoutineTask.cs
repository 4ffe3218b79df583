/*
 * Runs one database routine (a stored procedure, a table function or a scalar function) on the
 * task's connection and hands back the result sets it produces. Run, RunSync and GetMessages
 * follow the same order: open the connection, start a transaction if one was requested, run the
 * pre-exec script, call FetchResults, run the post-exec script, finish the transaction, then
 * signal Complete(1) on success or Complete(2) on failure, closing the connection in every case.
 * FetchResults picks the call form by routine type, and AppendParameters writes input parameter
 * values into the SQL text as cast literals. The three entry points differ in where error text
 * goes and when failures roll back.
 */
using System;
using System.Collections;
using System.Resources;
using System.Data;
using System.Diagnostics;
using System.Globalization;

using IBM.Data.DB2;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.TaskFramework;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcmui.nongui.utilities;
using IBM.Data.Tools.db2vcxml;
using CNLS = IBM.Data.Tools.Utilities.Common.CNLS;

namespace IBM.Data.Tools.DatabaseTasks
{
    /// <summary>
    /// Task that calls the routine named in RoutineName; RoutineType selects how FetchResults calls
    /// it, and Request supplies the transaction mode, the optional pre- and post-exec scripts and
    /// the parameters.
    /// </summary>
    public class RoutineTask : DbAccessTask
    {
        public readonly string RoutineName;
        public readonly ScriptSettings Request;
        public readonly ObjectType RoutineType;
        private static TraceLogger logger = new TraceLogger();
        /// <summary>
        /// Defaults to true, so unless a caller clears it, every data set FetchResults gets is also
        /// raised through AddResultSet as well as returned in the list.
        /// </summary>
        private bool displayGrid = true;

        // standard constructor for GUI use
        public RoutineTask(string routineName, ObjectType routineType, ScriptSettings request, TaskFactory factory, TaskRequestor requestor,
            TaskManager manager, int kind) : base(factory, requestor, manager, kind)
        {
            RoutineName = routineName;
            RoutineType = routineType;
            Request = request;
            // The requestor is subscribed at construction, so it gets the completion and
            // result-set events without any further call.
            AddListener(requestor);
        }

        public bool DisplayGrid
        {
            get { return displayGrid; }
            set { displayGrid = value; }
        }

        public override void AddListener(TaskListener listener)
        {
            if (null != listener)
            {
                // Compares the full name of the listener's immediate base type as a string, so
                // only classes deriving directly from TaskRequestor match; those get completion
                // and result-set events but no MessageEvent, while any other listener, including
                // deeper subclasses, also gets messages.
                if (listener.GetType().BaseType.ToString().Equals("IBM.Data.Tools.TaskFramework.TaskRequestor"))
                {
                    TaskCompletedEvent += new DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
                    ResultSetEvent += new DbTask.ResultSetEventHandler(listener.OnResultSet);
                }
                else
                {
                    TaskCompletedEvent += new DbTask.TaskCompletedEventHandler(listener.OnTaskCompleted);
                    ResultSetEvent += new DbTask.ResultSetEventHandler(listener.OnResultSet);
                    MessageEvent += new DbTask.MessageEventHandler(listener.OnMessage);
                }
            }
        }

        //  RunASync
        public override void Run()
        {
            try
            {
                // The connection must be open before the transaction, the scripts or the routine
                // call can use it.
                base.DbConnection.Open();

                // A nonzero CommitRollback means the whole run, scripts included, happens inside
                // one transaction, and the same value is later passed to CompleteTransaction to
                // choose how it ends.
                if (0 != Request.CommitRollback)
                {
                    BeginTransaction();
                }

                // Both a null script and an empty script are skipped, so only non-empty text
                // reaches ExecuteCommand.
                if (null != Request.PreExecScript)
                {
                    if (0 != Request.PreExecScript.Length)
                    {
                        AddMessage("Executing Pre Exec Script");
                        ExecuteCommand(Request.PreExecScript);
                        AddMessage("Pre Exec Script completed");
                    }
                }

                // common execute RoutineRoutine
                FetchResults();

                if (null != Request.PostExecScript)
                {
                    if (0 != Request.PostExecScript.Length)
                    {
                        AddMessage("Executing Post Exec Script");
                        ExecuteCommand(Request.PostExecScript);
                        AddMessage("Post Exec Script completed");
                    }
                }

                // Placed after the post-exec script, so the post script's changes are committed or
                // rolled back together with the routine call.
                if (0 != Request.CommitRollback)
                {
                    base.CompleteTransaction(Request.CommitRollback);
                }
                // completionCode is set to 1 for success before Complete is signalled; every
                // failure path here uses 2.
                completionCode = 1;
                base.Complete(1);
            }
            catch (DB2Exception e)
            {
                // Each DB2 error becomes its own message, laid out as index, general error text,
                // message, native error code, source and SQLSTATE, separated by colons.
                for (int i = 0; i < e.Errors.Count; i++)
                {
                    AddMessage(i + ": " + CNLS.loadString("GeneralError")
                        + ": " + e.Errors[i].Message
                        + ": " + e.Errors[i].NativeError
                        + ": " + e.Errors[i].Source
                        + ": " + e.Errors[i].SQLState
                        );
                }

                completionCode = 2;
                base.Complete(2);

                // no rollback performed
            }
            catch (Exception e)
            {
                // Any other failure, including an ArgumentException from NumericLiteral, is
                // reported as one message built from the exception text.
                string[] args = { e.Message };
                AddMessage(CNLS.loadString("GeneralErrorWindow", args));

                completionCode = 2;
                base.Complete(2);
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed even when a script
                // or the routine throws.
                if (null != base.DbConnection)
                {
                    base.DbConnection.Close();
                }
            }
        }

        // RunSync
        public override ArrayList RunSync()
        {
            logger.TraceEntry("RunSync", TraceLogger.TraceLevel.Entry, 1, "TaskExecuteRoutine.cs", 10);
            // Starting with an empty list means a failed run returns an empty list rather than
            // null.
            ArrayList rl = new ArrayList();
            try
            {
                base.DbConnection.Open();

                if (0 != Request.CommitRollback)
                {
                    BeginTransaction();
                }

                if (null != Request.PreExecScript)
                {
                    if (0 != Request.PreExecScript.Length)
                    {
                        AddMessage("Executing Pre Exec Script");
                        ExecuteCommand(Request.PreExecScript);
                        AddMessage("Pre Exec Script completed");
                    }
                }

                // common execute RoutineRoutine
                rl = FetchResults();

                if (null != Request.PostExecScript)
                {
                    if (0 != Request.PostExecScript.Length)
                    {
                        AddMessage("Executing Post Exec Script");
                        ExecuteCommand(Request.PostExecScript);
                        AddMessage("Post Exec Script completed");
                    }
                }

                if (0 != Request.CommitRollback)
                {
                    base.CompleteTransaction(Request.CommitRollback);
                }

                this.completionCode = 1;
                base.Complete(1);
            }
            catch (DB2Exception e)
            {
                for (int i = 0; i < e.Errors.Count; i++)
                {
                    AddMessage(i + ": " + CNLS.loadString("GeneralError")
                        + ": " + e.Errors[i].Message
                        + ": " + e.Errors[i].NativeError
                        + ": " + e.Errors[i].Source
                        + ": " + e.Errors[i].SQLState
                        );
                }
                // Unlike Run, this path rolls back after a DB2 failure, and it does so whatever
                // CommitRollback held.
                base.CompleteTransaction(IBM.Data.Tools.Commands.DbCommitRollback.Rollback);
                this.completionCode = 2;
                base.Complete(2);
            }
            catch (Exception e)
            {
                AddMessage(CNLS.loadString("GeneralErrorWindow", new string[] { e.Message }));
                base.CompleteTransaction(IBM.Data.Tools.Commands.DbCommitRollback.Rollback);
                this.completionCode = 2;
                base.Complete(2);
            }
            finally
            {
                if (null != base.DbConnection)
                {
                    base.DbConnection.Close();
                }
            }

            // Reached on failures as well, because both catch blocks handle the exception instead
            // of rethrowing it.
            logger.TraceExit(20, 0);
            return rl;
        }

        public override ArrayList GetMessages(out string messages)
        {
            ArrayList rl = new ArrayList();
            // Stays null on success, so a non-null value tells the caller the run failed.
            messages = null;

            try
            {
                base.DbConnection.Open();

                if (0 != Request.CommitRollback)
                {
                    BeginTransaction();
                }

                if (null != Request.PreExecScript)
                {
                    if (0 != Request.PreExecScript.Length)
                    {
                        AddMessage("Executing Pre Exec Script");
                        ExecuteCommand(Request.PreExecScript);
                        AddMessage("Pre Exec Script completed");
                    }
                }

                // common execute RoutineRoutine
                rl = FetchResults();

                if (null != Request.PostExecScript)
                {
                    if (0 != Request.PostExecScript.Length)
                    {
                        AddMessage("Executing Post Exec Script");
                        ExecuteCommand(Request.PostExecScript);
                        AddMessage("Post Exec Script completed");
                    }
                }

                if (0 != Request.CommitRollback)
                {
                    base.CompleteTransaction(Request.CommitRollback);
                }

                this.completionCode = 1;
                base.Complete(1);
            }
            catch (DB2Exception e)
            {
                // Errors are appended one after another with no separator between them, and unlike
                // Run nothing goes through AddMessage.
                messages = "";
                for (int i = 0; i < e.Errors.Count; i++)
                {
                    messages += i + ": " + CNLS.loadString("GeneralError")
                        + ": " + e.Errors[i].Message
                        + ": " + e.Errors[i].NativeError
                        + ": " + e.Errors[i].Source
                        + ": " + e.Errors[i].SQLState;
                }

                completionCode = 2;
                base.Complete(2);
                // no rollback performed
            }
            catch (Exception e)
            {
                // For other exceptions only the raw exception text is returned, without the
                // GeneralErrorWindow wrapper Run uses.
                messages = e.Message;
                base.CompleteTransaction(IBM.Data.Tools.Commands.DbCommitRollback.Rollback);
                completionCode = 2;
                base.Complete(2);
            }
            finally
            {
                if (null != base.DbConnection)
                {
                    base.DbConnection.Close();
                }
            }

            return rl;
        }

        // common execute routines from above routines
        public ArrayList FetchResults()
        {
            ArrayList rl = null;
            string sql = null;
            DataSet ds = null;
            // The progress message is added only when the name splits into exactly two parts; the
            // call itself always uses RoutineName as given.
            ArrayList nameParts = NameFormatter.SplitQualifiedName(RoutineName);

            if (null != nameParts && 2 == nameParts.Count)
            {
                AddMessage(CNLS.loadString("TaskExecutingRoutine", new string[] { NameFormatter.RemoveQuotes((string)nameParts[0]) + "." + NameFormatter.RemoveQuotes((string)nameParts[1]) }));
            }

            rl = new ArrayList();
            sql = null;
            ds = null;
            // An unlisted routine type falls to default, which runs nothing and returns an empty
            // list, yet still reports success below.
            switch (RoutineType)
            {
                case ObjectType.SPROC:
                {
                    // Stored procedures go through FillResultSet with the routine name and the
                    // parameter collection, so their values are bound by the connection rather
                    // than written into SQL text.
                    ds = base.DbConnection.FillResultSet(RoutineName, Request.Parms);
                    if (null != ds)
                    {
                        rl.Add(ds);
                        if (DisplayGrid)
                        {
                            AddResultSet(ds);
                        }
                    }
                    break;
                }
                case ObjectType.TUDF:
                {
                    // call as a table function
                    sql = "select * from table ("
                        + RoutineName + "(";
                    // For a table function with one Integer input of 5, sql becomes "select * from
                    // table (NAME(T(5)) ) as z", where T is the type name DB2TypeNames returns for
                    // Integer.
                    AppendParameters(ref sql);
                    sql += ") ) as z";
                    // The parameter collection is passed here too, although the input values are
                    // already written into sql by AppendParameters.
                    ds = base.DbConnection.ExecuteSql(sql, Request.Parms);
                    if (null != ds)
                    {
                        rl.Add(ds);
                        if (DisplayGrid)
                        {
                            AddResultSet(ds);
                        }
                    }
                    break;
                }
                case ObjectType.SUDF:
                {
                    // z/OS and IBM i read the scalar result through a select from
                    // SYSIBM.SYSDUMMY1; every other platform uses a VALUES statement.
                    if (base.DbConnection.PlatformName == DbPlatformName.ZOS
                        || base.DbConnection.PlatformName == DbPlatformName.ISeries)
                    {
                        // call with "select from dummy"
                        sql = "Select " + RoutineName + "(";
                        AppendParameters(ref sql);
                        sql += " ) from SYSIBM.SYSDUMMY1";
                    }
                    else
                    {
                        // call with "values"
                        sql = "VALUES " + RoutineName + "(";
                        AppendParameters(ref sql);
                        sql += ")";
                    }
                    // The result comes back as a data set holding the scalar value rather than
                    // being cast to a single value.
                    ds = base.DbConnection.ExecuteSql(sql, Request.Parms);  // no cast to get scalar
                    if (null != ds)
                    {
                        rl.Add(ds);
                        if (DisplayGrid)
                        {
                            AddResultSet(ds);
                        }
                    }
                    break;
                }
                default:
                {
                    break;
                }
            }
            AddMessage(CNLS.loadString("executedSuccessfully"));
            return rl;
        }

        // return execSql string
        private void AppendParameters(ref string sql)
        {
            // With no parameters nothing is appended, so the call is written with empty
            // parentheses.
            if (null == Request.Parms)
                return;
            IEnumerator parmEnum = Request.Parms.GetEnumerator();
            bool firstParm = true;
            try
            {
                while (parmEnum.MoveNext())
                {
                    DB2Parameter p = (DB2Parameter)parmEnum.Current;
                    // Output and return-value parameters have no value to pass, so they are
                    // skipped and add no comma.
                    if (p.Direction != System.Data.ParameterDirection.Input
                        && p.Direction != System.Data.ParameterDirection.InputOutput)
                        continue;

                    // A comma goes before every written parameter except the first, counting only
                    // the parameters that are not skipped.
                    if (!firstParm)
                        sql += ",";
                    firstParm = false;

                    string typeName = DB2TypeNames.GetTypeName(p.DB2Type);
                    // The long varchar type name is swapped for DB2TypeNames.LongVarCharCast,
                    // which is then used as the cast function name.
                    if (0 == string.Compare(typeName, DB2TypeNames.LongVarCharType))
                        typeName = DB2TypeNames.LongVarCharCast;

                    // Numeric types are written unquoted after NumericLiteral checks them; every
                    // other type is written as a quoted string inside its cast.
                    switch (p.DB2Type)
                    {
                        case DB2Type.SmallInt:
                        case DB2Type.Integer:
                        case DB2Type.BigInt:
                        case DB2Type.Double:
                        case DB2Type.Decimal:
                        case DB2Type.Numeric:
                        {
                            sql += typeName + "(" + NumericLiteral(p.Value) + ")";
                            break;
                        }
                        default:
                        {
                            // Embedded single quotes are doubled, so a value O'Neil is written as
                            // the literal 'O''Neil'.
                            sql += typeName + "('" + p.Value.ToString().Replace("'", "''") + "')";
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Disposes the enumerator if it supports it, the same clean-up foreach would do,
                // even when a cast or NumericLiteral throws.
                IDisposable disposable = parmEnum as IDisposable;
                if (null != disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        // numeric parameter text must be a plain number literal
        private static string NumericLiteral(object value)
        {
            // The text is trimmed first, so " 42 " is written as 42.
            string text = value.ToString().Trim();
            double parsed;
            // Parsing uses the invariant culture with NumberStyles.Float, so "12.5" and "-1.5E3"
            // pass while "1,5" and "12abc" throw ArgumentException and stop the run.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                throw new ArgumentException("Invalid numeric parameter value: " + text);
            // The trimmed original text is returned, not the parsed double, so the literal keeps
            // its exact digits rather than being reformatted.
            return text;
        }
    }
}
