// Stand-in for SQL Server's SqlCommand: it runs the text on PostgreSQL through Npgsql, turning the
// SQL Server forms the library sends that PostgreSQL reads otherwise into PostgreSQL's form.
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private SqlConnection connection;
        private SqlTransaction transaction;
        private string commandText = "";

        /// <summary>
        /// This constructor is internal, so only SqlConnection.CreateCommand makes one; the real
        /// SqlCommand has public constructors.
        /// </summary>
        internal SqlCommand(SqlConnection connection)
        {
            this.connection = connection;
        }

        public override string CommandText
        {
            get { return commandText; }
            set { commandText = value; }
        }

        /// <summary>
        /// The transaction is stored but never handed to the Npgsql command. A command with no
        /// Transaction set therefore runs inside the connection's open transaction without error,
        /// where the real SqlCommand throws InvalidOperationException.
        /// </summary>
        public new SqlTransaction Transaction
        {
            get { return transaction; }
            set { transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlTransaction)value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return inner.Parameters; }
        }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        public new SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(toPostgres().ExecuteReader());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return toPostgres().ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            return toPostgres().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return toPostgres().ExecuteScalar();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlParameter();
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
            toPostgres().Prepare();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// "select [distinct] top N …" (SqlHelper.changeToTopString) becomes "select [distinct] … limit N", and count(*),
        /// a bigint in PostgreSQL, comes back as an int as it does from SQL Server.
        /// Npgsql takes the @name placeholders as they are.
        /// </summary>
        private NpgsqlCommand toPostgres()
        {
            string sql = commandText;
            Match top = Regex.Match(sql, @"^(\s*select(?:\s+distinct)?)\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = top.Groups[1].Value + " " + sql.Substring(top.Length) + " limit " + top.Groups[2].Value;
            inner.CommandText = Regex.Replace(sql, @"count\(\*\)", "cast(count(*) as int)", RegexOptions.IgnoreCase);
            inner.Connection = connection.inner;
            return inner;
        }
    }
}
