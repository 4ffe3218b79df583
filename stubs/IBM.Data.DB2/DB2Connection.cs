// Stand-in for IBM's DB2 .NET provider type DB2Connection, running on PostgreSQL through Npgsql.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Npgsql;

namespace IBM.Data.DB2
{
    /// <summary>
    /// A connection to the stand-in DB2 server. The connection string is in DB2 form
    /// ("server=host[:port];database=name;user id=user;password=pwd", keywords in any case,
    /// unknown keywords ignored) and is translated to Npgsql's. Without server the host is
    /// the environment variable DB2_HOST (default localhost); without a port, DB2_PORT
    /// (default 5432).
    /// </summary>
    public sealed class DB2Connection : DbConnection
    {
        private string connectionString = "";
        private string host;
        private int port;
        private string database = "";
        private string userId;
        private string password;
        private NpgsqlConnection inner;
        private DB2Transaction transaction;
        private string clientApplicationInformation;
        private string clientWorkStation;
        private bool debugOn;

        public DB2Connection()
        {
            ParseConnectionString("");
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (inner != null && inner.State != ConnectionState.Closed)
                {
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                }
                connectionString = value ?? "";
                ParseConnectionString(connectionString);
                CloseInner();
            }
        }

        public override string Database
        {
            get { return database; }
        }

        public override string DataSource
        {
            get { return host + ":" + port.ToString(CultureInfo.InvariantCulture); }
        }

        public override string ServerVersion
        {
            get
            {
                if (State != ConnectionState.Open)
                {
                    throw new InvalidOperationException("The connection is not open.");
                }
                // In this stub this is the PostgreSQL server's version string. IBM's provider
                // gives the DB2 server's version here.
                return inner.ServerVersion;
            }
        }

        public override ConnectionState State
        {
            get { return inner == null ? ConnectionState.Closed : inner.State; }
        }

        /// <summary>
        /// The client's application name; on an open connection it is sent to the server
        /// as application_name.
        /// </summary>
        public string ClientApplicationInformation
        {
            get { return clientApplicationInformation; }
            set
            {
                clientApplicationInformation = value;
                if (State == ConnectionState.Open)
                {
                    // In this stub, the name goes to the PostgreSQL application_name setting. In
                    // IBM's provider, it becomes DB2's client application name information on the
                    // server.
                    SetServerSetting("application_name", value);
                }
            }
        }

        /// <summary>
        /// The client's workstation name; on an open connection it is sent to the server
        /// as the setting db2.client_workstation.
        /// </summary>
        public string ClientWorkStation
        {
            get { return clientWorkStation; }
            set
            {
                clientWorkStation = value;
                if (State == ConnectionState.Open)
                {
                    SetServerSetting("db2.client_workstation", value);
                }
            }
        }

        /// <summary>
        /// Routine debugging switch; on an open connection it is sent to the server as the
        /// setting db2.debug_on ('on' or 'off').
        /// </summary>
        public bool DebugOn
        {
            get { return debugOn; }
            set
            {
                debugOn = value;
                if (State == ConnectionState.Open)
                {
                    SetServerSetting("db2.debug_on", value ? "on" : "off");
                }
            }
        }

        internal NpgsqlConnection Inner
        {
            get { return inner; }
        }

        /// <summary>The transaction in progress on this connection, or null.</summary>
        internal DB2Transaction ActiveTransaction
        {
            get { return transaction; }
        }

        public override void Open()
        {
            if (State == ConnectionState.Open)
            {
                return;
            }
            CloseInner();
            try
            {
                inner = new NpgsqlConnection(BuildNpgsqlConnectionString(host, port, database, userId, password));
                inner.Open();
            }
            catch (Exception e) when (DB2Exception.IsServerError(e) || e is ArgumentException)
            {
                CloseInner();
                throw DB2Exception.Wrap(e);
            }
            if (clientApplicationInformation != null)
            {
                SetServerSetting("application_name", clientApplicationInformation);
            }
            if (clientWorkStation != null)
            {
                SetServerSetting("db2.client_workstation", clientWorkStation);
            }
            if (debugOn)
            {
                SetServerSetting("db2.debug_on", "on");
            }
        }

        public override void Close()
        {
            if (transaction != null)
            {
                transaction.RollbackQuietly();
                transaction = null;
            }
            CloseInner();
        }

        public new DB2Transaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.Unspecified);
        }

        public new DB2Transaction BeginTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            if (transaction != null)
            {
                throw new InvalidOperationException("A transaction is already in progress on this connection.");
            }
            IsolationLevel level;
            switch (isolationLevel)
            {
                case IsolationLevel.Serializable:
                    level = IsolationLevel.Serializable;
                    break;
                case IsolationLevel.RepeatableRead:
                case IsolationLevel.Snapshot:
                    level = IsolationLevel.RepeatableRead;
                    break;
                case IsolationLevel.ReadUncommitted:
                    level = IsolationLevel.ReadUncommitted;
                    break;
                default:
                    level = IsolationLevel.ReadCommitted;
                    break;
            }
            try
            {
                transaction = new DB2Transaction(this, inner.BeginTransaction(level), level);
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                throw DB2Exception.Wrap(e);
            }
            return transaction;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return BeginTransaction(isolationLevel);
        }

        public override void ChangeDatabase(string databaseName)
        {
            database = databaseName ?? "";
            if (State == ConnectionState.Open)
            {
                Close();
                Open();
            }
        }

        protected override DbCommand CreateDbCommand()
        {
            DB2Command command = new DB2Command();
            command.Connection = this;
            return command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>Called by DB2Transaction when it commits or rolls back.</summary>
        internal void TransactionEnded(DB2Transaction ended)
        {
            if (transaction == ended)
            {
                transaction = null;
            }
        }

        private void CloseInner()
        {
            if (inner != null)
            {
                try
                {
                    inner.Dispose();
                }
                catch (Exception e) when (DB2Exception.IsServerError(e))
                {
                    // the connection is gone already
                }
                inner = null;
            }
        }

        private void SetServerSetting(string name, string value)
        {
            try
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT set_config($1, $2, false)", inner))
                {
                    command.Parameters.Add(new NpgsqlParameter { Value = name });
                    command.Parameters.Add(new NpgsqlParameter { Value = value ?? "" });
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                throw DB2Exception.Wrap(e);
            }
        }

        private void ParseConnectionString(string text)
        {
            host = null;
            port = 0;
            database = "";
            userId = null;
            password = null;
            foreach (string part in text.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }
                string key = part.Substring(0, equals).Trim().ToLowerInvariant();
                string value = part.Substring(equals + 1).Trim();
                switch (key)
                {
                    case "server":
                        ParseServer(value);
                        break;
                    case "database":
                    case "db":
                        database = value;
                        break;
                    case "user id":
                    case "uid":
                        userId = value;
                        break;
                    case "password":
                    case "pwd":
                        password = value;
                        break;
                }
            }
            if (string.IsNullOrEmpty(host))
            {
                host = DefaultHost();
            }
            if (port <= 0)
            {
                port = DefaultPort();
            }
        }

        private void ParseServer(string value)
        {
            host = value;
            int colon = value.LastIndexOf(':');
            if (colon > 0 && value.IndexOf(':') == colon)
            {
                int parsed;
                if (int.TryParse(value.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out parsed))
                {
                    host = value.Substring(0, colon);
                    port = parsed;
                }
            }
        }

        internal static string DefaultHost()
        {
            string value = Environment.GetEnvironmentVariable("DB2_HOST");
            return string.IsNullOrEmpty(value) ? "localhost" : value;
        }

        internal static int DefaultPort()
        {
            int parsed;
            string value = Environment.GetEnvironmentVariable("DB2_PORT");
            if (!string.IsNullOrEmpty(value) && int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out parsed) && parsed > 0)
            {
                return parsed;
            }
            return 5432;
        }

        internal static string BuildNpgsqlConnectionString(string host, int port, string database, string userId, string password)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = host;
            builder.Port = port;
            if (!string.IsNullOrEmpty(database))
            {
                builder.Database = database;
            }
            if (!string.IsNullOrEmpty(userId))
            {
                builder.Username = userId;
            }
            if (password != null)
            {
                builder.Password = password;
            }
            builder.IncludeErrorDetail = true;
            return builder.ConnectionString;
        }
    }
}
