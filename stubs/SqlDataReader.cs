// Stand-in for SQL Server's SqlDataReader: the rows of a PostgreSQL reader (Npgsql).
using Npgsql;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Unlike the real SqlDataReader, this is no DbDataReader and has only these members.
    /// </summary>
    public class SqlDataReader
    {
        private readonly NpgsqlDataReader inner;

        internal SqlDataReader(NpgsqlDataReader inner)
        {
            this.inner = inner;
        }

        public int FieldCount { get { return inner.FieldCount; } }

        public bool Read()
        {
            return inner.Read();
        }

        public string GetName(int i)
        {
            return inner.GetName(i);
        }

        public object GetValue(int i)
        {
            return inner.GetValue(i);
        }

        public bool IsDBNull(int i)
        {
            return inner.IsDBNull(i);
        }

        public string GetString(int i)
        {
            return inner.GetString(i);
        }

        public DataTable GetSchemaTable()
        {
            return inner.GetSchemaTable();
        }

        public void Close()
        {
            inner.Close();
        }
    }
}
