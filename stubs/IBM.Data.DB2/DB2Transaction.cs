// Stand-in for IBM's DB2 .NET provider type DB2Transaction, running on PostgreSQL through Npgsql.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    /// <summary>
    /// A transaction on a DB2Connection. As in DB2, a statement that fails inside the
    /// transaction is undone alone and does not end the transaction (DB2Command runs each
    /// statement under a savepoint).
    /// </summary>
    public sealed class DB2Transaction : DbTransaction
    {
        private DB2Connection connection;
        private NpgsqlTransaction inner;
        private readonly IsolationLevel isolationLevel;

        internal DB2Transaction(DB2Connection connection, NpgsqlTransaction inner, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            this.inner = inner;
            this.isolationLevel = isolationLevel;
        }

        public new DB2Connection Connection
        {
            get { return connection; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return isolationLevel; }
        }

        internal NpgsqlTransaction Inner
        {
            get { return inner; }
        }

        public override void Commit()
        {
            CheckActive();
            try
            {
                inner.Commit();
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                throw DB2Exception.Wrap(e);
            }
            finally
            {
                End();
            }
        }

        public override void Rollback()
        {
            CheckActive();
            try
            {
                inner.Rollback();
            }
            catch (Exception e) when (DB2Exception.IsServerError(e))
            {
                throw DB2Exception.Wrap(e);
            }
            finally
            {
                End();
            }
        }

        /// <summary>Rolls back without throwing, for Close and Dispose.</summary>
        internal void RollbackQuietly()
        {
            if (inner == null)
            {
                return;
            }
            try
            {
                inner.Rollback();
            }
            catch (Exception e) when (DB2Exception.IsServerError(e) || e is InvalidOperationException)
            {
                // the connection is gone: the server has rolled back already
            }
            End();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RollbackQuietly();
            }
            base.Dispose(disposing);
        }

        private void CheckActive()
        {
            if (inner == null)
            {
                throw new InvalidOperationException("This transaction has completed; it is no longer usable.");
            }
        }

        private void End()
        {
            if (inner != null)
            {
                inner.Dispose();
                inner = null;
            }
            if (connection != null)
            {
                connection.TransactionEnded(this);
                connection = null;
            }
        }
    }
}
