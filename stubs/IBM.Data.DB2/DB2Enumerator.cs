// Stand-in for IBM's DB2 .NET provider type DB2Enumerator, running on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.Globalization;
using Npgsql;

namespace IBM.Data.DB2
{
    /// <summary>
    /// Lists the DB2 instances and their databases. The stand-in knows one instance: the
    /// PostgreSQL server at DB2_HOST (default localhost) and DB2_PORT (default 5432). Its
    /// Name is the host and its InstanceName the port, so "host:instance" reads as
    /// "host:port". The databases are those of that server (pg_database, no templates).
    /// </summary>
    public static class DB2Enumerator
    {
        public sealed class DB2EnumInstance
        {
            private readonly string name;
            private readonly string instanceName;

            public DB2EnumInstance(string name, string instanceName)
            {
                this.name = name;
                this.instanceName = instanceName;
            }

            /// <summary>The server's host name.</summary>
            public string Name
            {
                get { return name; }
            }

            /// <summary>The instance; in the stand-in the server's port.</summary>
            public string InstanceName
            {
                get { return instanceName; }
            }

            public override string ToString()
            {
                return string.IsNullOrEmpty(instanceName) ? name : name + ":" + instanceName;
            }
        }

        public sealed class DB2EnumDatabase
        {
            private readonly string name;
            private readonly string server;
            private readonly string instanceName;

            internal DB2EnumDatabase(string name, string server, string instanceName)
            {
                this.name = name;
                this.server = server;
                this.instanceName = instanceName;
            }

            /// <summary>The database's name.</summary>
            public string Name
            {
                get { return name; }
            }

            /// <summary>The name it is catalogued under: in the stand-in, its name.</summary>
            public string Alias
            {
                get { return name; }
            }

            /// <summary>The host of its server.</summary>
            public string Server
            {
                get { return server; }
            }

            /// <summary>Its instance: in the stand-in, the server's port.</summary>
            public string InstanceName
            {
                get { return instanceName; }
            }

            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>The instances the stand-in is set up with: one, DB2_HOST and DB2_PORT.</summary>
        public static List<DB2EnumInstance> InternalOperation3(int flags)
        {
            List<DB2EnumInstance> instances = new List<DB2EnumInstance>();
            instances.Add(new DB2EnumInstance(DB2Connection.DefaultHost(),
                DB2Connection.DefaultPort().ToString(CultureInfo.InvariantCulture)));
            return instances;
        }

        /// <summary>
        /// The databases of an instance, read from its server. An empty user or password means
        /// DB2_USER and DB2_PASSWORD (default db2admin); an empty instance name means DB2_HOST;
        /// an instance name that is a number is the port, otherwise DB2_PORT.
        /// </summary>
        public static List<DB2EnumDatabase> InternalOperation2(DB2EnumInstance instance, string user, string password)
        {
            string host = instance != null && !string.IsNullOrEmpty(instance.Name) ? instance.Name.Trim() : DB2Connection.DefaultHost();
            int port;
            if (instance == null || !int.TryParse(instance.InstanceName, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port <= 0)
            {
                port = DB2Connection.DefaultPort();
            }
            if (string.IsNullOrEmpty(user))
            {
                user = Setting("DB2_USER", "db2admin");
            }
            if (string.IsNullOrEmpty(password))
            {
                password = Setting("DB2_PASSWORD", "db2admin");
            }
            string portText = port.ToString(CultureInfo.InvariantCulture);

            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(
                DB2Connection.BuildNpgsqlConnectionString(host, port, "postgres", user, password));
            builder.Pooling = false;

            List<DB2EnumDatabase> databases = new List<DB2EnumDatabase>();
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                    using (NpgsqlCommand command = new NpgsqlCommand(
                        "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname", connection))
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            databases.Add(new DB2EnumDatabase(reader.GetString(0), host, portText));
                        }
                    }
                }
            }
            catch (Exception e) when (DB2Exception.IsServerError(e) || e is ArgumentException)
            {
                throw DB2Exception.Wrap(e);
            }
            return databases;
        }

        private static string Setting(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
