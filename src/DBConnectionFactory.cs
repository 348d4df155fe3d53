/*
 * Turns data source names into SQL Server style connection strings. DBInfos is filled once, when
 * the class is first used, from every dataSource element of DataSource.config in the program's
 * directory. The one-argument getConnectionString passes the named source's server, database, user
 * and password to the five-argument form.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Xml;
using Ufida.T.EAP.Dict;

namespace Ufida.T.EAP.Dal
{
    /// <summary>
    /// 数据源的连接字符串，数据源读自程序目录下的 DataSource.config
    /// </summary>
    public class DBConnectionFactory
    {
        /// <summary>
        /// 数据源名称 ==> DBInfo
        /// </summary>
        public static Hashtable DBInfos = loadDBInfos();

        private static Hashtable loadDBInfos()
        {
            Hashtable infos = new Hashtable();
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppContext.BaseDirectory, "DataSource.config"));
            foreach (XmlElement ds in doc.DocumentElement.GetElementsByTagName("dataSource"))
            {
                DBInfo info = new DBInfo();
                // Enum.Parse is case-sensitive here, so type must be a DBType member name such as
                // MSSQL; other text throws, and because this runs in a static initializer the
                // class then fails with TypeInitializationException.
                info.DbType = (DBType)Enum.Parse(typeof(DBType), ds.GetAttribute("type"));
                info.Server = ds.GetAttribute("server");
                info.DbName = ds.GetAttribute("database");
                info.User = ds.GetAttribute("user");
                info.Password = ds.GetAttribute("password");
                // A later element with the same name replaces the earlier one.
                infos[ds.GetAttribute("name")] = info;
            }
            return infos;
        }

        public static string getConnectionString(string ds)
        {
            DBInfo info = (DBInfo)DBInfos[ds];
            return getConnectionString("mssqlserver", info.Server, info.DbName, info.User, info.Password);
        }

        /// <summary>
        /// SQL Server 的连接字符串，dbName 为null时不指定数据库
        /// </summary>
        public static string getConnectionString(string dbType, string server, string dbName, string user, string password)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder["Data Source"] = server;
            // Setting a null value removes the key, so a null dbName leaves out Initial Catalog.
            builder["Initial Catalog"] = dbName;
            builder["User ID"] = user;
            builder["Password"] = password;
            return builder.ConnectionString;
        }
    }
}
