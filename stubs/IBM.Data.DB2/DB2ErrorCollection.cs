// Stand-in for IBM's DB2 .NET provider type DB2ErrorCollection, running on PostgreSQL through Npgsql.
using System.Collections;
using System.Collections.Generic;

namespace IBM.Data.DB2
{
    /// <summary>
    /// The errors carried by a DB2Exception.
    /// </summary>
    public sealed class DB2ErrorCollection : IEnumerable
    {
        private readonly List<DB2Error> errors = new List<DB2Error>();

        internal DB2ErrorCollection()
        {
        }

        public int Count
        {
            get { return errors.Count; }
        }

        public DB2Error this[int index]
        {
            get { return errors[index]; }
        }

        internal void Add(DB2Error error)
        {
            errors.Add(error);
        }

        public IEnumerator GetEnumerator()
        {
            return errors.GetEnumerator();
        }
    }
}
