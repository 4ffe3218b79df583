// Stand-in for IBM's DB2 .NET provider type DB2ParameterCollection, running on PostgreSQL through Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace IBM.Data.DB2
{
    /// <summary>
    /// The parameters of a DB2Command, in the order they bind to the statement's ? markers.
    /// Names are matched without regard to case.
    /// </summary>
    public sealed class DB2ParameterCollection : DbParameterCollection
    {
        private readonly List<DB2Parameter> items = new List<DB2Parameter>();
        private readonly object syncRoot = new object();

        internal DB2ParameterCollection()
        {
        }

        public new DB2Parameter this[int index]
        {
            get { return items[index]; }
            set { items[index] = Check(value); }
        }

        public new DB2Parameter this[string parameterName]
        {
            get { return items[IndexOrThrow(parameterName)]; }
            set { items[IndexOrThrow(parameterName)] = Check(value); }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override object SyncRoot
        {
            get { return syncRoot; }
        }

        public DB2Parameter Add(DB2Parameter value)
        {
            items.Add(Check(value));
            return value;
        }

        public override int Add(object value)
        {
            items.Add(Check(value));
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            items.Clear();
        }

        public override bool Contains(object value)
        {
            return IndexOf(value) >= 0;
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            DB2Parameter parameter = value as DB2Parameter;
            return parameter == null ? -1 : items.IndexOf(parameter);
        }

        public override int IndexOf(string parameterName)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (string.Equals(items[i].ParameterName, parameterName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public override void Insert(int index, object value)
        {
            items.Insert(index, Check(value));
        }

        public override void Remove(object value)
        {
            DB2Parameter parameter = value as DB2Parameter;
            if (parameter != null)
            {
                items.Remove(parameter);
            }
        }

        public override void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            items.RemoveAt(IndexOrThrow(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return items[IndexOrThrow(parameterName)];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            items[index] = Check(value);
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            items[IndexOrThrow(parameterName)] = Check(value);
        }

        internal List<DB2Parameter> Items
        {
            get { return items; }
        }

        private int IndexOrThrow(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
            {
                throw new IndexOutOfRangeException("No parameter named '" + parameterName + "' in the collection.");
            }
            return index;
        }

        private static DB2Parameter Check(object value)
        {
            DB2Parameter parameter = value as DB2Parameter;
            if (parameter == null)
            {
                throw new InvalidCastException("Only DB2Parameter objects can be added to a DB2ParameterCollection.");
            }
            return parameter;
        }
    }
}
