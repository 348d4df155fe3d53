// Stand-in for SQL Server's SqlConnection: it opens this machine's PostgreSQL through Npgsql.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Reads the connection string by SQL Server's keys: Data Source, Initial Catalog, User ID, Password.
    /// </summary>
    public class SqlConnection : DbConnection
    {
        internal readonly NpgsqlConnection inner = new NpgsqlConnection();
        private string connectionString = "";

        public SqlConnection()
        {
        }

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                DbConnectionStringBuilder sql = new DbConnectionStringBuilder();
                sql.ConnectionString = value;
                NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
                // Only these four keys are read, and the indexer throws ArgumentException if Data
                // Source, User ID or Password is absent; the real SqlConnection does not require
                // them when the string is set.
                pg.Host = (string)sql["Data Source"];
                // with no Initial Catalog the login's own database opens
                if (sql.ContainsKey("Initial Catalog") && ((string)sql["Initial Catalog"]).Length > 0)
                    pg.Database = (string)sql["Initial Catalog"];
                pg.Username = (string)sql["User ID"];
                pg.Password = (string)sql["Password"];
                inner.ConnectionString = pg.ConnectionString;
            }
        }

        public override string Database { get { return inner.Database; } }

        public override string DataSource { get { return inner.DataSource; } }

        public override string ServerVersion { get { return inner.ServerVersion; } }

        public override ConnectionState State { get { return inner.State; } }

        public override void ChangeDatabase(string databaseName)
        {
            inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            inner.Open();
        }

        public override void Close()
        {
            inner.Close();
        }

        public new SqlCommand CreateCommand()
        {
            return new SqlCommand(this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        public new SqlTransaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.Unspecified);
        }

        public new SqlTransaction BeginTransaction(IsolationLevel level)
        {
            return new SqlTransaction(this, inner.BeginTransaction(level));
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel level)
        {
            return BeginTransaction(level);
        }

        public static void ClearAllPools()
        {
            NpgsqlConnection.ClearAllPools();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
