// Stand-in for IBM's DB2 .NET provider type DB2Error, running on PostgreSQL through Npgsql.
namespace IBM.Data.DB2
{
    /// <summary>
    /// One error reported by the server: its message, DB2 SQLCODE and SQLSTATE.
    /// </summary>
    public sealed class DB2Error
    {
        private readonly string message;
        private readonly int nativeError;
        private readonly string source;
        private readonly string sqlState;

        internal DB2Error(string message, int nativeError, string source, string sqlState)
        {
            this.message = message;
            this.nativeError = nativeError;
            this.source = source;
            this.sqlState = sqlState;
        }

        public string Message
        {
            get { return message; }
        }

        public int NativeError
        {
            get { return nativeError; }
        }

        public string Source
        {
            get { return source; }
        }

        public string SQLState
        {
            get { return sqlState; }
        }

        public override string ToString()
        {
            return message;
        }
    }
}
