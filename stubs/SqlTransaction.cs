// Stand-in for SQL Server's SqlTransaction: a PostgreSQL transaction (Npgsql).
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlTransaction : DbTransaction
    {
        private readonly SqlConnection connection;
        private readonly NpgsqlTransaction inner;

        internal SqlTransaction(SqlConnection connection, NpgsqlTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        /// <summary>
        /// Stays set after Commit or Rollback, where the real SqlTransaction's Connection becomes
        /// null.
        /// </summary>
        protected override DbConnection DbConnection { get { return connection; } }

        public override IsolationLevel IsolationLevel { get { return inner.IsolationLevel; } }

        public override void Commit()
        {
            inner.Commit();
        }

        public override void Rollback()
        {
            inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
