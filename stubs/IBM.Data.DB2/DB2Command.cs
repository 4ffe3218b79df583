// Stand-in for IBM's DB2 .NET provider type DB2Command, running on PostgreSQL through Npgsql.
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;

namespace IBM.Data.DB2
{
    /// <summary>
    /// A statement or stored-procedure call run on a DB2Connection. The DB2 SQL is rewritten
    /// for PostgreSQL first (see SqlRewriter); ? markers bind to the parameters in order.
    /// A CALL returns the procedure's OUT and INOUT values in the Output and InputOutput
    /// parameters. Inside a transaction each statement runs under a savepoint, so that a
    /// failing statement is undone alone and the transaction goes on, as in DB2.
    /// </summary>
    public sealed class DB2Command : DbCommand
    {
        private const string SavepointName = "db2stmt";

        private string commandText = "";
        private CommandType commandType = CommandType.Text;
        private int commandTimeout = 30;
        private DB2Connection connection;
        private DB2Transaction transaction;
        private readonly DB2ParameterCollection parameters = new DB2ParameterCollection();
        private UpdateRowSource updatedRowSource = UpdateRowSource.Both;
        private bool designTimeVisible = true;
        private NpgsqlCommand running;

        public DB2Command()
        {
        }

        public DB2Command(string commandText, DB2Connection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public override string CommandText
        {
            get { return commandText; }
            set { commandText = value ?? ""; }
        }

        /// <summary>Text, or StoredProcedure with the procedure's name as CommandText.</summary>
        public override CommandType CommandType
        {
            get { return commandType; }
            set
            {
                if (value != CommandType.Text && value != CommandType.StoredProcedure)
                {
                    throw new ArgumentOutOfRangeException("value", "Only CommandType.Text and CommandType.StoredProcedure are supported.");
                }
                commandType = value;
            }
        }

        /// <summary>Seconds before the statement is cancelled; 0 waits without end.</summary>
        public override int CommandTimeout
        {
            get { return commandTimeout; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("The command timeout cannot be negative.", "value");
                }
                commandTimeout = value;
            }
        }

        public new DB2Connection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (DB2Connection)value; }
        }

        public new DB2Transaction Transaction
        {
            get { return transaction; }
            set { transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (DB2Transaction)value; }
        }

        public new DB2ParameterCollection Parameters
        {
            get { return parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return updatedRowSource; }
            set { updatedRowSource = value; }
        }

        [Browsable(false)]
        public override bool DesignTimeVisible
        {
            get { return designTimeVisible; }
            set { designTimeVisible = value; }
        }

        /// <summary>
        /// In this stub, Prepare does nothing. IBM's provider has its Prepare send the statement to
        /// the server to be prepared before it runs.
        /// </summary>
        public override void Prepare()
        {
            // statements are prepared by the server when they run
        }

        public override void Cancel()
        {
            NpgsqlCommand command = running;
            if (command != null)
            {
                try
                {
                    command.Cancel();
                }
                catch (Exception e) when (DB2Exception.IsServerError(e))
                {
                    // nothing left to cancel
                }
            }
        }

        public new DB2Parameter CreateParameter()
        {
            return new DB2Parameter();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new DB2Parameter();
        }

        public override int ExecuteNonQuery()
        {
            return Execute(delegate(NpgsqlCommand command, bool isCall)
            {
                if (isCall)
                {
                    ExecuteCall(command);
                    return -1;
                }
                return command.ExecuteNonQuery();
            });
        }

        public override object ExecuteScalar()
        {
            return Execute(delegate(NpgsqlCommand command, bool isCall)
            {
                return isCall ? ExecuteCall(command) : command.ExecuteScalar();
            });
        }

        /// <summary>
        /// Runs one statement (a CALL when isCall) inside its savepoint, wrapping the server's errors.
        /// </summary>
        private T Execute<T>(Func<NpgsqlCommand, bool, T> run)
        {
            bool isCall;
            bool savepoint;
            using (NpgsqlCommand command = StartStatement(out isCall, out savepoint))
            {
                T result;
                try
                {
                    result = run(command, isCall);
                }
                catch (Exception e) when (DB2Exception.IsServerError(e))
                {
                    EndStatement(savepoint, true);
                    throw DB2Exception.Wrap(e);
                }
                EndStatement(savepoint, false);
                return result;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            bool isCall;
            bool savepoint;
            NpgsqlCommand command = StartStatement(out isCall, out savepoint);
            DB2Connection closeOnClose = (behavior & CommandBehavior.CloseConnection) != 0 ? connection : null;
            try
            {
                if (isCall)
                {
                    // the OUT values go to the parameters; the reader holds no result set
                    ExecuteCall(command);
                    command.Dispose();
                    EndStatement(savepoint, false);
                    // In this stub, a CALL gives a reader with no result set, and the procedure's
                    // result sets are skipped. In IBM's provider, the reader gives the result sets
                    // that the procedure returns.
                    return new ResultReader(null, null, false, closeOnClose);
                }
                NpgsqlDataReader reader = command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection);
                return new ResultReader(reader, this, savepoint, closeOnClose);
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                EndStatement(savepoint, true);
                throw DB2Exception.Wrap(e);
            }
        }

        /// <summary>
        /// Rewrites the statement, binds the parameters and, inside a transaction, sets the
        /// statement's savepoint.
        /// </summary>
        private NpgsqlCommand StartStatement(out bool isCall, out bool savepoint)
        {
            if (connection == null)
            {
                throw new InvalidOperationException("The command has no connection.");
            }
            if (connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            string text = commandType == CommandType.StoredProcedure ? ProcedureCall(commandText) : commandText;
            int markerCount;
            string sql = SqlRewriter.Rewrite(text, out markerCount);

            NpgsqlCommand command = new NpgsqlCommand(sql, connection.Inner);
            command.CommandTimeout = commandTimeout;
            DB2Transaction active = connection.ActiveTransaction;
            if (active != null)
            {
                command.Transaction = active.Inner;
            }
            // a statement without ? markers takes no parameters, even when some were added
            int bound = 0;
            foreach (DB2Parameter parameter in parameters.Items)
            {
                if (bound == markerCount)
                {
                    break;
                }
                if (parameter.Direction == ParameterDirection.ReturnValue)
                {
                    continue;
                }
                command.Parameters.Add(parameter.ToNpgsqlParameter(parameter.Direction == ParameterDirection.Output));
                bound++;
            }

            isCall = SqlRewriter.IsCall(sql);
            savepoint = active != null && !IsTransactionControl(sql);
            if (savepoint)
            {
                try
                {
                    active.Inner.Save(SavepointName);
                }
                catch (Exception e) when (DB2Exception.IsServerError(e))
                {
                    throw DB2Exception.Wrap(e);
                }
            }
            running = command;
            return command;
        }

        /// <summary>
        /// Ends a statement: releases its savepoint, or after a failure rolls back to it so the
        /// transaction can go on.
        /// </summary>
        internal void EndStatement(bool savepoint, bool failed)
        {
            running = null;
            if (!savepoint || connection == null || connection.ActiveTransaction == null)
            {
                return;
            }
            NpgsqlTransaction inner = connection.ActiveTransaction.Inner;
            try
            {
                if (failed)
                {
                    inner.Rollback(SavepointName);
                }
                else
                {
                    inner.Release(SavepointName);
                }
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                if (!failed)
                {
                    throw DB2Exception.Wrap(e);
                }
            }
        }

        /// <summary>
        /// Runs a CALL; the row it returns holds the OUT and INOUT values in order, which go to
        /// the Output and InputOutput parameters in order. Returns the first value, or null.
        /// </summary>
        private object ExecuteCall(NpgsqlCommand command)
        {
            object first = null;
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                if (reader.FieldCount > 0 && reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    first = values[0];
                    int next = 0;
                    foreach (DB2Parameter parameter in parameters.Items)
                    {
                        if (parameter.Direction != ParameterDirection.Output && parameter.Direction != ParameterDirection.InputOutput)
                        {
                            continue;
                        }
                        if (next < values.Length)
                        {
                            parameter.SetValueFromServer(values[next]);
                        }
                        next++;
                    }
                }
                while (reader.NextResult())
                {
                }
            }
            return first;
        }

        /// <summary>CALL name(?, ..., ?) over all parameters but the ReturnValue ones.</summary>
        private string ProcedureCall(string name)
        {
            string trimmed = name.Trim();
            if (SqlRewriter.FirstWord(trimmed) == "CALL")
            {
                return trimmed;
            }
            if (trimmed.IndexOf('(') >= 0)
            {
                return "CALL " + trimmed;
            }
            StringBuilder call = new StringBuilder("CALL ");
            call.Append(trimmed).Append('(');
            int count = 0;
            foreach (DB2Parameter parameter in parameters.Items)
            {
                if (parameter.Direction == ParameterDirection.ReturnValue)
                {
                    continue;
                }
                call.Append(count == 0 ? "?" : ", ?");
                count++;
            }
            return call.Append(')').ToString();
        }

        private static bool IsTransactionControl(string sql)
        {
            switch (SqlRewriter.FirstWord(sql))
            {
                case "COMMIT":
                case "ROLLBACK":
                case "BEGIN":
                case "START":
                case "END":
                case "ABORT":
                case "SAVEPOINT":
                case "RELEASE":
                    return true;
                default:
                    return false;
            }
        }
    }
}
