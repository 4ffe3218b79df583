// Stand-in for IBM's DB2 .NET provider type DB2Exception, running on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Npgsql;

namespace IBM.Data.DB2
{
    /// <summary>
    /// An error reported by the server or met while talking to it. The message reads like
    /// DB2's: "ERROR [42P01] [IBM][DB2] SQL0204N  relation "x" does not exist  SQLSTATE=42P01",
    /// carrying PostgreSQL's message text and SQLSTATE; a few SQLSTATEs are given the DB2
    /// SQLCODE that DB2 reports for the same error, the others SQLCODE -1.
    /// </summary>
    public sealed class DB2Exception : Exception
    {
        internal const string ProviderSource = "IBM.Data.DB2";

        private static readonly Dictionary<string, int> SqlCodes = new Dictionary<string, int>
        {
            { "42P01", -204 },   // undefined table
            { "42704", -204 },   // undefined object
            { "42883", -440 },   // undefined function or procedure
            { "42703", -206 },   // undefined column
            { "42601", -104 },   // syntax error
            { "23505", -803 },   // unique violation
            { "23502", -407 },   // not null violation
            { "23503", -530 },   // foreign key violation
            { "42P07", -601 },   // object already exists
            { "42501", -551 },   // no privilege
            { "28P01", -30082 }, // bad password
            { "08001", -30081 }  // communication error
        };

        private readonly DB2ErrorCollection errors = new DB2ErrorCollection();

        internal DB2Exception(string sqlState, int nativeError, string text, Exception inner)
            : base("ERROR [" + sqlState + "] " + FormatError(sqlState, nativeError, text), inner)
        {
            Source = ProviderSource;
            errors.Add(new DB2Error(FormatError(sqlState, nativeError, text), nativeError, ProviderSource, sqlState));
        }

        internal DB2Exception(string sqlState, string text, Exception inner)
            : this(sqlState, SqlCode(sqlState), text, inner)
        {
        }

        public DB2ErrorCollection Errors
        {
            get { return errors; }
        }

        private static string FormatError(string sqlState, int nativeError, string text)
        {
            string code = nativeError == -1 ? "" : "SQL" + Math.Abs(nativeError).ToString("0000") + "N  ";
            return "[IBM][DB2] " + code + text + "  SQLSTATE=" + sqlState;
        }

        private static int SqlCode(string sqlState)
        {
            int code;
            if (sqlState != null && SqlCodes.TryGetValue(sqlState, out code))
            {
                return code;
            }
            return -1;
        }

        /// <summary>
        /// True for the exceptions that Npgsql and the network raise for a failed statement
        /// or connection.
        /// </summary>
        internal static bool IsServerError(Exception e)
        {
            return e is NpgsqlException || e is SocketException || e is IOException || e is TimeoutException;
        }

        /// <summary>
        /// Wraps an Npgsql, socket or I/O error in a DB2Exception.
        /// </summary>
        internal static DB2Exception Wrap(Exception e)
        {
            DB2Exception db2 = e as DB2Exception;
            if (db2 != null)
            {
                return db2;
            }
            for (Exception cause = e; cause != null; cause = cause.InnerException)
            {
                PostgresException pg = cause as PostgresException;
                if (pg != null)
                {
                    string text = pg.MessageText;
                    if (!string.IsNullOrEmpty(pg.Detail))
                    {
                        text += " (" + pg.Detail + ")";
                    }
                    return new DB2Exception(pg.SqlState, text, e);
                }
            }
            string message = e.Message;
            if (e.InnerException != null && e.InnerException.Message != e.Message)
            {
                message += ": " + e.InnerException.Message;
            }
            for (Exception cause = e; cause != null; cause = cause.InnerException)
            {
                if (cause is TimeoutException)
                {
                    return new DB2Exception("57014", -952, message, e);
                }
            }
            return new DB2Exception("08001", message, e);
        }
    }
}
