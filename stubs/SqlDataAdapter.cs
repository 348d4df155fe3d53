// Stand-in for SQL Server's SqlDataAdapter: DbDataAdapter fills a DataTable from the SqlCommand's
// PostgreSQL reader.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public class SqlDataAdapter : DbDataAdapter
    {
        public new SqlCommand SelectCommand
        {
            get { return (SqlCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }
}
