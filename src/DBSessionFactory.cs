/*
 * Hands out DBSession objects for SQL Server data sources and turns field values into SQL literal
 * text. The two parameterless getters read the data source name from the current user session and
 * pass it to the string overloads. Those overloads look the name up in DBConnectionFactory.DBInfos
 * and choose an implementation from its DBType; getDBSession also checks the ServiceMethod stored
 * in the calling thread's data slot. Every DBType other than SQLServer gets null. One private
 * instance, created when the type is first used, starts a timer that clears the SqlClient
 * connection pools every five minutes, and it also serves as the lock for the explicit-credentials
 * overload.
 */
namespace Ufida.T.EAP.Dal
{
	using System;
	using System.Data;
    using System.Data.Common;
	using Ufida.T.EAP.Dict;
    using Ufida.T.EAP.Data;
    using Ufida.T.EAP.ErrorInfo;
    using Ufida.T.EAP.Interface;
    using Ufida.T.EAP.Aop.Session;
    using Ufida.T.EAP.Dal.Imp;
    using Ufida.T.EAP.Logging;
    using Ufida.T.EAP.Aop.Imp;
    using System.Threading;
    using System.Data.SqlClient;

    /// <summary>
	/// DBSessionFactory的摘要说明。
	/// </summary>
	public class DBSessionFactory
	{
        private static readonly ILog log = LogManager.GetLogger("数据库任务工厂");
        /// <summary>
        /// Built during type initialization, so the first use of any static member runs the
        /// constructor and starts the pool-clearing timer.
        /// </summary>
        private static DBSessionFactory INSTANCE = new DBSessionFactory();
        /// <summary>
        /// Holding the timer in a static field keeps it reachable, so it is not collected and keeps
        /// firing for the life of the process.
        /// </summary>
        private static Timer checkTimer;
        private DBSessionFactory()
        {
            // A due time of 0 fires the first callback at once; after that it fires every 300000
            // ms, which is five minutes.
            checkTimer = new Timer(new TimerCallback(timerCallback), null, 0, 300000);
        }
       
        private void timerCallback(object state)
		{
            // Empties every SqlClient pool in the process, so later opens have to build new
            // physical connections.
            SqlConnection.ClearAllPools();
        }
        
		/// <summary>
		/// 获取数据源名称
		/// </summary>
		private static string getDsName()
		{
            try
            {
                // With no session at all the name "default" is used. A session that exists but has
                // no dsName attribute is treated as expired.
                UserSession session = SessionManager.getSession();
                if (session == null)
                    return "default";
                // A dsName attribute that is not a string throws InvalidCastException here; the
                // catch below logs it like any other failure.
                string dsName = (string)session.getAttribute("dsName");
                if (dsName == null)
                    throw new DataSourceError("会话中不存在数据源名称,可能会话已经过期,请重新登录.");
                return dsName;
            }
            catch (Exception ex)
            {
                // Every failure, including the DataSourceError raised above, is logged at Warn and
                // then rethrown as the same exception type.
                log.Warn(ex.Message);
                throw ex;
            }
		}

		/// <summary>
		/// 获取数据库任务
		/// </summary>
		public static DBSession getDBSession()
		{
            string dsName = getDsName();
            return getDBSession(dsName);
		}

        /// <summary>
        /// 获取数据库任务
        /// </summary>
        public static DBSession getUserCtrlTranSession()
        {
            string dsName = getDsName();
            return getUserCtrlTranSession(dsName);
        }
        /// <summary>
		/// 获取数据库任务（主要为了方法使用）
		/// </summary>
		public static DBSession getDBSession(string dataSource)
		{
            try
            {
                // An unknown name must come back as null for the check below to fire. The
                // DataSourceError raised here is caught at the bottom and rethrown as DBConnError.
                DBInfo dbinfo =(DBInfo) DBConnectionFactory.DBInfos[dataSource];
                if (dbinfo == null)
                    throw new DataSourceError("获取数据源出错，不存在的数据源" + dataSource);
                DBType dbtype =dbinfo.DbType;
                DBSession dbSession = null;
                // An empty slot is handled the same as AutoTran.不控制: the caller gets a plain
                // session.
                ServiceMethod sm = (ServiceMethod)Thread.GetData(Thread.GetNamedDataSlot("s_m_Attribute"));
                if (sm == null || sm.AutoTran == AutoTran.不控制)
                {
                    if (dbtype == DBType.SQLServer)
                    {
                        return new SqlDBSessionImp(dataSource);
                    }
                    else if (dbtype == DBType.Oracle)
                    {
                        // In each of the three modes, any DBType other than SQLServer returns
                        // null, so callers have to handle a null session.
                        return null;
                    }
                    else if (dbtype == DBType.MySQL)
                    {
                        return null;
                    }
                    else if (dbtype == DBType.PostgreSQL)
                    {
                        return null;
                    }
                }
                else if (sm.AutoTran == AutoTran.简单事务)
                {
                    if (dbtype == DBType.SQLServer)
                    {
                        // This session joins or opens the thread-wide connection and transaction
                        // held in the thread's ConnTransCollection.
                        return new SqlAutoTranSessionImp(dataSource);
                    }
                    else if (dbtype == DBType.Oracle)
                    {
                        return null;
                    }
                    else if (dbtype == DBType.MySQL)
                    {
                        return null;
                    }
                    else if (dbtype == DBType.PostgreSQL)
                    {
                        return null;
                    }
                }
                else if (sm.AutoTran == AutoTran.自动事务)
                {
                    if (dbtype == DBType.SQLServer)
                    {
                        SqlDBSessionImp sqlSes=new SqlDBSessionImp(dataSource);
                        // Same class as in the 不控制 case; the only difference is that AutoCommit is
                        // switched off.
                        sqlSes.AutoCommit = false;
                        return sqlSes;
                    }
                    else if (dbtype == DBType.Oracle)
                    {
                        return null;
                    }
                    else if (dbtype == DBType.MySQL)
                    {
                        return null;
                    }
                    else if (dbtype == DBType.PostgreSQL)
                    {
                        return null;
                    }
                }
                // Reached only when no branch returned, for example an AutoTran value outside the
                // three handled ones, so the result is null.
                return dbSession;
            }
            catch (Exception ex)
            {
                log.Warn("获取数据任务出错:" + ex.Message);

                // Only the message is carried over. A missing data source therefore shows up as
                // DBConnError, and the inner exception is not kept.
                throw new DBConnError(ex.Message);
            }
		}
        /// <summary>
        /// 获取用户控制事务的数据库任务
        /// </summary>
        public static DBSession getUserCtrlTranSession(string dataSource)
        {
            try
            {
                // Unlike getDBSession, this ignores the thread's ServiceMethod, so SQL Server
                // always gets a plain SqlDBSessionImp whatever the AutoTran mode is.
                DBInfo dbinfo = (DBInfo)DBConnectionFactory.DBInfos[dataSource];
                if (dbinfo == null)
                    throw new DataSourceError("获取数据源出错，不存在的数据源" + dataSource);
                DBType dbtype = dbinfo.DbType;
                DBSession dbSession = null;

                if (dbtype == DBType.SQLServer)
                {
                    return new SqlDBSessionImp(dataSource);
                }
                else if (dbtype == DBType.Oracle)
                {
                    return null;
                }
                else if (dbtype == DBType.MySQL)
                {
                    return null;
                }
                else if (dbtype == DBType.PostgreSQL)
                {
                    return null;
                }

                return dbSession;
            }
            catch (Exception ex)
            {
                log.Warn("获取数据任务出错:" + ex.Message);

                throw new DBConnError(ex.Message);
            }
        }

		/// <param name="dbType"></param>
		/// <param name="server"></param>
		/// <param name="dbName"></param>
		/// <param name="user"></param>
		/// <param name="password"></param>
		public static DBSession getDBSession(DBType dbType,string server,string dbName,string user,string password) 
		{	
			// Locking on the singleton makes concurrent callers of this overload run one at a
			// time; the other overloads do not take this lock.
			lock(INSTANCE)
			{
                try
                {
				    DBSession dbSession=null;
				    if(dbType == DBType.SQLServer)
				    {
					    // The connection details come straight from the arguments, not from
					    // DBInfos, so the data source does not need to be registered.
					    return new SqlDBSessionImp(server,dbName,user,password);
				    }
				    else if(dbType == DBType.Oracle)
				    {
                        return null;
				    }	
				    else if(dbType == DBType.MySQL)
				    {
                        return null;
				    }
                    else if (dbType == DBType.PostgreSQL)
                    {
                        return null;
                    }

				    return dbSession;
                }
                catch (Exception ex)
                {
                    log.Warn(ex.Message);
                    throw new DBConnError(ex.Message);
                }
			}				
		}

   

		/// <summary>
		/// 根据要操作的字段的值以及字段类型获得相应的用来作为值存在的字符串
		/// </summary>
		/// <param name="type">字段类型</param>
		/// <param name="value">字段值</param>
		public static string getFieldValueString(string type,object value)
		{
			try
			{
				// Null, an empty string and the text "null" in any letter case all become the
				// unquoted SQL keyword Null.
				if(value==null)return "Null";
				if(value.ToString().Equals(""))return "Null";
                if (value.ToString().ToLower().Equals("null")) return "Null";
				// Doubles single quotes and turns value into a string, so every later branch works
				// on text: O'Brien becomes O''Brien.
				value=value.ToString().Replace("'","''");
                // Type names are matched ignoring case. A null type throws NullReferenceException
                // as soon as value is non-empty.
                if (type.Equals("Text", StringComparison.CurrentCultureIgnoreCase))
				{
					// For example, type "text" with value O'Brien gives N'O''Brien'; the N prefix
					// makes it a Unicode literal.
					return "N'" + value +"'";   // 针对MICROSOFT的SQLSERVER数据库字段中含文字的情况
				}
                else if (type.Equals("LongText", StringComparison.CurrentCultureIgnoreCase))
				{
					return  "N'" + value +"'"; // 针对MICROSOFT的SQLSERVER数据库字段中含文字的情况
				}
                else if (type.Equals("BigText", StringComparison.CurrentCultureIgnoreCase))
                {
                    return "N'" + value + "'"; // 针对MICROSOFT的SQLSERVER数据库字段中含文字的情况
                }
                else if (type.Equals("Enum", StringComparison.CurrentCultureIgnoreCase))
				{
					// Enum, date and Ref values are quoted without the N prefix. Dates keep
					// whatever text their ToString produced.
					return  "'" + value +"'" ;            
				}
                else if (type.Equals("LongDate", StringComparison.CurrentCultureIgnoreCase))
				{
					return  "'" + value +"'" ;            
				}
                else if (type.Equals("Date", StringComparison.CurrentCultureIgnoreCase))
				{
					return  "'" + value +"'" ;            
				}
                else if (type.Equals("Ref", StringComparison.CurrentCultureIgnoreCase))
				{
					return  "'" + value +"'" ;            
				}
                else if (type.Equals("Decimal", StringComparison.CurrentCultureIgnoreCase))
				{
					return getNumberString(value);
				}
                else if (type.Equals("Int", StringComparison.CurrentCultureIgnoreCase))
				{
					return getNumberString(value);
				}
                else if (type.Equals("Double", StringComparison.CurrentCultureIgnoreCase))
				{
					return getNumberString(value);
				}
                else if (type.Equals("Bool", StringComparison.CurrentCultureIgnoreCase))
				{
                    // "True" or "1" in any case gives 1; every other text, such as "yes" or "2",
                    // gives 0.
                    if (value.ToString().ToLower() == "true" || value.ToString().ToLower() == "1")
					    return  "1" ;
				    else
					    return "0";
				}
                // A type name not listed above falls back to a plain quoted literal.
                return "'" + value + "'";            
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

        /// <summary>
        /// 数值字段的值：是数字时原样返回，否则作为字符串常量
        /// </summary>
        private static string getNumberString(object value)
        {
            decimal number;
            // Float accepts a sign, a decimal point, an exponent and surrounding whitespace, but
            // no thousands separator; the invariant culture makes '.' the decimal mark. "1.5e3"
            // passes unquoted, while "1,5" becomes '1,5'.
            if (decimal.TryParse(value.ToString(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out number))
                return "" + value;
            return "'" + value + "'";
        }
	}//end class
}//end namespace
