// Stand-in for SQL Server's SqlParameter: an Npgsql parameter, bound to its @name placeholder.
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlParameter : NpgsqlParameter
    {
        public SqlParameter()
        {
        }

        public SqlParameter(string parameterName, object value) : base(parameterName, value)
        {
        }

        /// <summary>
        /// The PostgreSQL type follows the value (byte[] is bytea), so dbType is not read.
        /// </summary>
        public SqlParameter(string parameterName, SqlDbType dbType, int size, ParameterDirection direction,
            bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion,
            object value) : base(parameterName, value)
        {
            Size = size;
            Direction = direction;
            IsNullable = isNullable;
            Precision = precision;
            Scale = scale;
            SourceColumn = sourceColumn;
            SourceVersion = sourceVersion;
        }
    }
}
