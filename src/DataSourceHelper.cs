/*
 * Manages the data sources stored in the i_datasource table and inspects the SQL Server databases
 * they point to. Listing, deletion, insertion and update go through the default session. Each
 * write runs inside its own transaction, which is rolled back and rethrown on failure and closed
 * in finally. The inspection methods open a session with explicit server credentials and answer
 * only for Dict.DBType.MSSQL, returning null for every other type or for an empty result.
 * SqlLiteral doubles single quotes for values placed in SQL text, and Test holds console drivers
 * for SqlHelper and the batch-fetch methods of DBSession.
 */
using System;
using Ufida.T.EAP.Data;

namespace Ufida.T.EAP.Dal
{
/////////////基于T系统的 EXEC 和 SEARCH 方法实现
    /// <summary>
    /// 数据源管理管理类
    /// </summary>
    public class DataSourceHelper
    {
        /// <summary>
        /// 获取平台可以访问的数据库信息
        /// </summary>
        /// <returns></returns>
        public string[] getDbStrs(string dtype)
        {
            // A null dtype leaves the where clause empty and lists every data source. The session
            // is closed before the loop, which reads only the returned table.
            DBSession session = DBSessionFactory.getDBSession();
            string where = "";
            if (dtype == null)
            {
            }
            else
            {
                where = " where type='" + SqlLiteral.Escape(dtype) + "'";
            }

            UFDataTable tab = session.search(
                "select id,name,type,server,dbinstance,username,password,f1,f2 from i_datasource " + where);
            session.close();
            // No rows yields null, not an empty array.
            if (tab == null || tab.Count == 0)
                return null;
            string[] strs = new string[tab.Count];
            for (int i = 0; i < tab.Count; i++)
            {
                UFDataRow row = tab[i];
                string id = (string)row["id"];
                string name = (string)row["name"];
                object type = row["type"];
                string server = (string)row["server"];
                string dbinstance = (string)row["dbinstance"];
                string username = (string)row["username"];
                string password = (string)row["password"];
                string f1 = (string)row["f1"];
                string f2 = (string)row["f2"];
                // Each row becomes nine fields joined by eight "||" separators. Strings are
                // trimmed and null becomes an empty field, so every field keeps its position. For
                // example, id "A1 ", name "Main", type 1 and the rest null give
                // "A1||Main||1||||||||||||".
                string result = "";
                result += (id == null ? "" : id.Trim()) + "||";
                result += (name == null ? "" : name.Trim()) + "||";
                // The type column is kept as an object and not trimmed, so concatenation writes
                // its ToString form.
                result += (type == null ? "" : type) + "||";
                result += (server == null ? "" : server.Trim()) + "||";
                result += (dbinstance == null ? "" : dbinstance.Trim()) + "||";
                result += (username == null ? "" : username.Trim()) + "||";
                result += (password == null ? "" : password.Trim()) + "||";
                result += (f1 == null ? "" : f1.Trim()) + "||";
                result += (f2 == null ? "" : f2.Trim());
                strs[i] = result;
            }
            return strs;
        }

        /// <summary>
        /// Only MSSQL is tried. True means the session was created and closed without throwing; an
        /// exception from either call propagates instead of turning into false.
        /// </summary>
        public bool testDb(Dict.DBType dtype, string server, string dbName, string user, string password)
        {
            if (dtype == Dict.DBType.MSSQL)
            {
                DBSession session = DBSessionFactory.getDBSession(dtype, server, dbName, user, password);
                session.close();
                return true;
            }
            else
            {
                return false;
            }

        }

        public string[] testSql(int dtype, string server, string dbName, string user, string password, string sql)
        {
            return null;
        }
        /// <summary>
        /// INFORMATION_SCHEMA.TABLES lists views as well as base tables. The names come from the
        /// first column of each row.
        /// </summary>
        public string[] getDataBaseTables(Dict.DBType dtype, string server, string dbName, string user, string password)
        {
            if (dtype == Dict.DBType.MSSQL)
            {
                String sql = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES";
                DBSession session = DBSessionFactory.getDBSession(dtype, server, dbName, user, password);
                UFDataTable tab = session.search(sql);
                if (tab != null && tab.Count > 0)
                {
                    string[] tables = new string[tab.Count];
                    for (int i = 0; i < tab.Count; i++)
                    {
                        UFDataRow row = tab[i];
                        tables[i] = row.GetValue(0).ToString();
                    }
                    return tables;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// No database name is given to the session. The catalog names come from the first column
        /// of each row, and an empty result or a non-MSSQL type gives null.
        /// </summary>
        public string[] getServerDbs(Dict.DBType dtype, string server, string user, string password)
        {
            if (dtype == Dict.DBType.MSSQL)
            {
                String sql = "SELECT CATALOG_NAME FROM INFORMATION_SCHEMA.SCHEMATA";
                DBSession session = DBSessionFactory.getDBSession(dtype, server, null, user, password);
                UFDataTable tab = session.search(sql);
                if (tab != null && tab.Count > 0)
                {
                    string[] dbs = new string[tab.Count];
                    for (int i = 0; i < tab.Count; i++)
                    {
                        UFDataRow row = tab[i];
                        dbs[i] = row.GetValue(0).ToString();
                    }
                    return dbs;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// The delete runs in a transaction. Any exception rolls it back and is rethrown, and
        /// finally closes the session on both paths.
        /// </summary>
        public void delDb(string dbid)
        {
            DBSession session = DBSessionFactory.getDBSession();
            try
            {
                session.beginTransaction();
                string sql = "delete from i_datasource where id='" + SqlLiteral.Escape(dbid) + "'";
                session.execute(sql);
                session.commit();
            }
            catch (Exception ex)
            {
                session.rollback();
                throw ex;
            }
            finally
            {
                session.close();
            }
        }

        public void addDb(string id, string name, int dtype, string server, string dbName, string user, string password)
        {
            DBSession session = DBSessionFactory.getDBSession();
            try
            {
                session.beginTransaction();
                // The duplicate check keys on the server and dbinstance pair, not the id, and runs
                // inside the same transaction. The exception it raises is therefore caught below
                // and rolls back before reaching the caller.
                int cnt = session.getCount("i_datasource", "(server='" + SqlLiteral.Escape(server) +
                    "' and dbinstance='" + SqlLiteral.Escape(dbName) + "')");
                if (cnt > 0)
                    throw new Exception("已经建立相同的数据库,不能删除");
                // Type goes through the non-string helper as the decimal text of dtype. f1 and f2
                // are always inserted as SQL NULL.
                string sql = "insert into i_datasource(id,name,type,server,dbinstance,username,password,f1,f2) values(" +
                             SqlHelper.getInsertStringFieldStr(id) + "," +
                             SqlHelper.getInsertStringFieldStr(name) + "," +
                             SqlHelper.getInsertNotStringFieldStr(dtype.ToString()) + "," +
                             SqlHelper.getInsertStringFieldStr(server) + "," +
                             SqlHelper.getInsertStringFieldStr(dbName) + "," +
                             SqlHelper.getInsertStringFieldStr(user) + "," +
                             SqlHelper.getInsertStringFieldStr(password) + ",null,null)";
                session.execute(sql);
                session.commit();
            }
            catch (Exception ex)
            {
                session.rollback();
                throw ex;
            }
            finally
            {
                session.close();
            }
        }

        public void updateDb(string id, string name, int dtype, string server, string dbName, string user, string password)
        {
            DBSession session = DBSessionFactory.getDBSession();
            try
            {
                session.beginTransaction();
                // All six columns are overwritten from the arguments, f1 and f2 are left as they
                // are, and the row is chosen by id alone.
                string sql = "update i_datasource set " +
                             SqlHelper.getUpdateStringFieldStr("name", name) + "," +
                             SqlHelper.getUpdateNotStringFieldStr("type", dtype.ToString()) + "," +
                             SqlHelper.getUpdateStringFieldStr("server", server) + "," +
                             SqlHelper.getUpdateStringFieldStr("dbinstance", dbName) + "," +
                             SqlHelper.getUpdateStringFieldStr("username", user) + "," +
                             SqlHelper.getUpdateStringFieldStr("password", password) +
                             " where id='" + SqlLiteral.Escape(id) + "'";
                session.execute(sql);
                session.commit();
            }
            catch (Exception ex)
            {
                session.rollback();
                throw ex;
            }
            finally
            {
                session.close();
            }
        }

        public string[] getTableColumns(Dict.DBType dtype, string server, string dbName, string user, string password, string tableName)
        {
            try
            {
                if (dtype == Dict.DBType.MSSQL)
                {

                    DBSession session = DBSessionFactory.getDBSession(dtype, server, dbName, user, password);
                    UFDataTable tab = session.search("SELECT  column_name,data_Type,character_maximum_length FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='" + SqlLiteral.Escape(tableName) + "'");
                    string[] columns = new string[tab.Count];
                    for (int i = 0; i < tab.Count; i++)
                    {
                        UFDataRow row = tab[i];
                        // Each entry is the trimmed column name, then the text
                        // SqlHelper.getFieldType returns for the data type, then the maximum
                        // character length when the row gives a non-null one. Types without a
                        // length add nothing.
                        string columStr = "";
                        object columnname = row["column_name"];
                        object datatype = row["data_Type"];
                        object length = row["character_maximum_length"];
                        columStr += columnname == null ? "" : columnname.ToString().Trim();
                        columStr += SqlHelper.getFieldType((string)datatype);
                        columStr += length == null ? "" : length.ToString();
                        columns[i] = columStr;
                    }
                    return columns;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any exception is written to the console and reported as null, the same value a
                // non-MSSQL type gets.
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// 生成SQL字符串常量内容，单引号加倍
    /// </summary>
    internal static class SqlLiteral
    {
        /// <summary>
        /// Null stays null, and C# treats that null as an empty string when it is concatenated
        /// between quotes, giving ''. Otherwise each single quote is doubled, so O'Brien becomes
        /// O''Brien and stays one literal.
        /// </summary>
        public static string Escape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }
    }

    public class Test
    {
        /// <summary>
        /// Prints the count query that SqlHelper.changeToSelectCountString derives from a select
        /// with subqueries in its column list and a subquery in its where clause.
        /// </summary>
        public static void Main(string[] args)
        {
            string origSql = "select id, (select name from enumitem where id=country and (hi='313')) as co," +
            " age, (select name from enumitem where id=country and (hi='313')) as country," +
            " user from customer where id='1313' and id in(select id from country where 1=1)";


            string xform = SqlHelper.changeToSelectCountString(origSql);

            Console.WriteLine(xform);

        }


        /// <summary>
        /// Times four ways of fetching i_log rows on one session, with each call given the size
        /// 10000. Ticks are 100-nanosecond units and DateTime.MinValue.Ticks is zero, so dividing
        /// by 10000 gives milliseconds. Each printed figure is the difference of two such readings.
        /// </summary>
        public static void Go(string[] args)
        {
            string sql = "select id from i_log";
            DBSession session = DBSessionFactory.getDBSession("default");
            session.beginTransaction();
            long t1 = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000;
            session.findBatchFirst(sql, 10000);
            long tt = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000 - t1;
            Console.WriteLine("find list first use: " + tt);

            t1 = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000;
            session.findBatch(sql, 1, 10000);
           tt = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000 - t1;
            Console.WriteLine("find list use: " + tt);

            t1 = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000;
            Data.UFTable table1 = session.findTableFirst(sql, 10000);
            tt = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000 - t1;
            Console.WriteLine("find table first use: " + tt);

             t1 = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000;
            Data.UFTable table2 = session.findTableBatch(sql, 1, 10000);
             tt = (DateTime.Now.Ticks - DateTime.MinValue.Ticks) / 10000 - t1;
            Console.WriteLine("find table use: " + tt);


            // The two table counts are read after close, from the objects already returned.
            session.close();

            Console.WriteLine(table1.Count);
            Console.WriteLine(table2.Count);

        }
    }
}
