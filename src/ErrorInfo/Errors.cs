/*
 * Three exception types carrying a message. DatabaseError_N also keeps the failing SQL in Sql and
 * appends it, so the message "bad syntax" for "select 1x" becomes "bad syntax sql:select 1x".
 */
using System;

namespace Ufida.T.EAP.ErrorInfo
{
    /// <summary>
    /// 数据源错误
    /// </summary>
    public class DataSourceError : Exception
    {
        public DataSourceError(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 数据库连接错误
    /// </summary>
    public class DBConnError : Exception
    {
        public DBConnError(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 执行SQL语句出错，保存出错的SQL
    /// </summary>
    public class DatabaseError_N : Exception
    {
        public readonly string Sql;

        public DatabaseError_N(string sql, string message) : base(message + " sql:" + sql)
        {
            Sql = sql;
        }
    }
}
