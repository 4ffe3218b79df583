// Stand-in for IBM's DB2 .NET provider: the data reader that DB2Command returns, running on
// PostgreSQL through Npgsql.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    /// <summary>
    /// Reads the result sets of a statement through Npgsql's reader, turning its errors into
    /// DB2Exceptions, and ends the statement (its savepoint) when closed. Without an Npgsql
    /// reader (a CALL, whose OUT values went to the parameters) it holds no result set.
    /// </summary>
    internal sealed class ResultReader : DbDataReader
    {
        private readonly NpgsqlDataReader inner;
        private readonly DB2Command command;
        private readonly bool savepoint;
        private readonly DB2Connection closeOnClose;
        private bool closed;
        private bool failed;
        private int recordsAffected = -1;

        internal ResultReader(NpgsqlDataReader inner, DB2Command command, bool savepoint, DB2Connection closeOnClose)
        {
            this.inner = inner;
            this.command = command;
            this.savepoint = savepoint;
            this.closeOnClose = closeOnClose;
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return inner == null || closed ? 0 : inner.FieldCount; }
        }

        public override bool HasRows
        {
            get { return inner != null && !closed && inner.HasRows; }
        }

        public override bool IsClosed
        {
            get { return closed; }
        }

        public override int RecordsAffected
        {
            get { return closed || inner == null ? recordsAffected : inner.RecordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override bool Read()
        {
            if (inner == null || closed)
            {
                return false;
            }
            try
            {
                return inner.Read();
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                failed = true;
                throw DB2Exception.Wrap(e);
            }
        }

        public override bool NextResult()
        {
            if (inner == null || closed)
            {
                return false;
            }
            try
            {
                return inner.NextResult();
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                failed = true;
                throw DB2Exception.Wrap(e);
            }
        }

        public override void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            Exception error = null;
            if (inner != null)
            {
                try
                {
                    inner.Close();
                }
                catch (Exception e) when (DB2Exception.IsServerError(e))
                {
                    failed = true;
                    error = e;
                }
                recordsAffected = inner.RecordsAffected;
            }
            try
            {
                if (command != null)
                {
                    command.EndStatement(savepoint, failed);
                }
            }
            finally
            {
                if (closeOnClose != null)
                {
                    closeOnClose.Close();
                }
            }
            if (error != null)
            {
                throw DB2Exception.Wrap(error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        public override DataTable GetSchemaTable()
        {
            return inner == null ? null : Open().GetSchemaTable();
        }

        public override string GetName(int ordinal)
        {
            return Open().GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            return Open().GetOrdinal(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return Open().GetDataTypeName(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            return Open().GetFieldType(ordinal);
        }

        public override Type GetProviderSpecificFieldType(int ordinal)
        {
            return Open().GetProviderSpecificFieldType(ordinal);
        }

        public override object GetProviderSpecificValue(int ordinal)
        {
            return Open().GetProviderSpecificValue(ordinal);
        }

        public override int GetProviderSpecificValues(object[] values)
        {
            return Open().GetProviderSpecificValues(values);
        }

        public override object GetValue(int ordinal)
        {
            return Open().GetValue(ordinal);
        }

        public override int GetValues(object[] values)
        {
            return Open().GetValues(values);
        }

        public override bool IsDBNull(int ordinal)
        {
            return Open().IsDBNull(ordinal);
        }

        public override bool GetBoolean(int ordinal)
        {
            return Open().GetBoolean(ordinal);
        }

        public override byte GetByte(int ordinal)
        {
            return Open().GetByte(ordinal);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return Open().GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override char GetChar(int ordinal)
        {
            return Open().GetChar(ordinal);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return Open().GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return Open().GetDateTime(ordinal);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Open().GetDecimal(ordinal);
        }

        public override double GetDouble(int ordinal)
        {
            return Open().GetDouble(ordinal);
        }

        public override float GetFloat(int ordinal)
        {
            return Open().GetFloat(ordinal);
        }

        public override Guid GetGuid(int ordinal)
        {
            return Open().GetGuid(ordinal);
        }

        public override short GetInt16(int ordinal)
        {
            return Open().GetInt16(ordinal);
        }

        public override int GetInt32(int ordinal)
        {
            return Open().GetInt32(ordinal);
        }

        public override long GetInt64(int ordinal)
        {
            return Open().GetInt64(ordinal);
        }

        public override string GetString(int ordinal)
        {
            return Open().GetString(ordinal);
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        private NpgsqlDataReader Open()
        {
            if (closed)
            {
                throw new InvalidOperationException("The reader is closed.");
            }
            if (inner == null)
            {
                throw new IndexOutOfRangeException("The reader holds no result set.");
            }
            return inner;
        }
    }
}
