/*
 * Runs SQL against SQL Server inside a transaction that is shared through the calling thread's
 * named data slots. The constructor calls openConn, which reads the thread's ServiceMethod and
 * ConnTransCollection. Under AutoTran.简单事务 with a live collection it reuses the first registered
 * connection and transaction; otherwise createNewConn opens a new connection, begins a transaction
 * and registers the pair, either adding it to the live collection or storing a new one. Every
 * query and statement then goes through the single command field bound to that transaction. The
 * commit, rollback, close and transaction-begin methods have empty bodies and leave the connection
 * and transaction as they are.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Ufida.T.EAP.Data;
using Ufida.T.EAP.Dict;
using Ufida.T.EAP.Logging;
using Ufida.T.EAP.ErrorInfo;
using System.Data.Common;
using Ufida.T.EAP.Aop.Imp;
using Ufida.T.EAP.Aop.Transcation;
using System.Transactions;
using Ufida.T.EAP.Aop.Session;

namespace Ufida.T.EAP.Dal.Imp
{    
    /// <summary>
    /// 数据数据任务DBSession的MSSQL实现
    /// </summary>
    public class SqlAutoTranSessionImp : DBSession
	{
		private static readonly ILog log = LogManager.GetLogger("MSSQL自动事务任务");
		/// <summary>
		/// Data source name. Under 简单事务 it must equal the name of the first pair registered for the
		/// thread.
		/// </summary>
		private string ds="";
        private SqlConnection conn = null;
        /// <summary>
        /// One command is reused for every call, so CommandText and Parameters are overwritten each
        /// time and parameters must be cleared after use.
        /// </summary>
        private SqlCommand command = null;
        private SqlTransaction transaction = null;
		/// <param name="ds"></param>
		public SqlAutoTranSessionImp(string ds)
		{
			this.ds=ds;
            this.openConn();
		}

        /// <summary>
        /// Maps each System.Transactions level to the System.Data level of the same name. Any value
        /// not listed falls back to Unspecified.
        /// </summary>
        private System.Data.IsolationLevel getIsolationLevel(System.Transactions.IsolationLevel level)
        {
            if (level == System.Transactions.IsolationLevel.Chaos)
            {
                return System.Data.IsolationLevel.Chaos;
            }
            else if (level == System.Transactions.IsolationLevel.ReadCommitted)
            {
                return  System.Data.IsolationLevel.ReadCommitted ;
            }
            else if (level == System.Transactions.IsolationLevel.ReadUncommitted)
            {
                return System.Data.IsolationLevel.ReadUncommitted ; 
            }
            else if (level == System.Transactions.IsolationLevel.RepeatableRead)
            {
                return System.Data.IsolationLevel.RepeatableRead ; 
            }
            else if (level == System.Transactions.IsolationLevel.Serializable)
            {
                return System.Data.IsolationLevel.Serializable;
            }
            else if (level == System.Transactions.IsolationLevel.Snapshot)
            {
                return System.Data.IsolationLevel.Snapshot ;
            }
            else if (level == System.Transactions.IsolationLevel.Unspecified)
            {
                return System.Data.IsolationLevel.Unspecified;
            }
            else
            {
                return System.Data.IsolationLevel.Unspecified;
            }
        }

        /// <summary>
        /// 初始化打开连接
        /// </summary>
        public void openConn() 
		{		
            ServiceMethod sm =(ServiceMethod)Thread.GetData(Thread.GetNamedDataSlot("s_m_Attribute"));
            ConnTransCollection ctc = (ConnTransCollection)Thread.GetData(Thread.GetNamedDataSlot("c_o_n_n_trans"));
            // An expired collection counts as no collection, and createNewConn stores a fresh one
            // in its place.
            if (ctc != null && ctc.expired == false)   
            {
                if (sm != null && sm.AutoTran == AutoTran.简单事务)     //如果是简单事务 采用同一个连接
                {                    
                    // Assumes the collection holds at least one pair. A second data source inside
                    // a simple transaction is refused, so the whole transaction runs on one
                    // connection.
                    ConnTranPair ctp = ctc.items[0];
                    if (ctp.DsName != ds)
                        throw new DataSourceError("简单事务的服务方法里面不允许多个数据源");
                    conn = (SqlConnection)ctp.Conn;
                    transaction = (SqlTransaction)ctp.Tran;
                    // Each session gets its own command but shares the connection and transaction,
                    // so statements from every session in the method commit or roll back together.
                    command = conn.CreateCommand();
                    // SqlClient refuses to run a command on a connection that has a pending local
                    // transaction unless the command's Transaction is set to it.
                    command.Transaction = transaction;
                }
                else      //如果是自动事务(或没有服务方法、不控制)并且现有事务集合体不为空则采用新的事务                                              
                {
                    // Under any other mode the new connection and transaction are added to the
                    // existing collection, so items[0] stays the pair that later simple sessions
                    // pick up.
                    createNewConn(sm, ctc,true);         
                }                       
            }
            else
            {
                createNewConn(sm,null,false);
            }
		}

        private void createNewConn(ServiceMethod sm,ConnTransCollection ctc,bool append) 
        {
            string connectionString = DBConnectionFactory.getConnectionString(ds);
            conn = new SqlConnection(connectionString);
            conn.Open();
            string lang = "";
            DbCommand cmdset = null;
            try
            {
                 // Any failure here is ignored, including a missing session, a missing lang
                 // attribute or a language the server rejects. In that case the connection keeps
                 // the server's default language.
                 lang = Aop.Session.SessionManager.getSession().getAttribute("lang").ToString();
                 cmdset = conn.CreateCommand();
                 cmdset.CommandText = "Set Language @lang";
                 DbParameter langPara = cmdset.CreateParameter();
                 langPara.ParameterName = "@lang";
                 langPara.Value = lang;
                 cmdset.Parameters.Add(langPara);
                 cmdset.ExecuteNonQuery();
            }
            catch { }
            if (sm != null)     
            {                
                    // The ServiceMethod's isolation level is converted by getIsolationLevel.
                    // Without a ServiceMethod, the parameterless BeginTransaction and its default
                    // level are used.
                    transaction = conn.BeginTransaction(getIsolationLevel(sm.IsolationLevel));                
            }
            else 
            {
                transaction = conn.BeginTransaction();
            }

            command = conn.CreateCommand();
            command.Transaction = transaction;
            ConnTranPair ctp = new ConnTranPair();
            ctp.DsName = ds;
            ctp.Conn = conn;
            ctp.Tran = transaction;
            // When append is false the ctc argument is null. A new collection is created and
            // written to the slot, replacing whatever was there, expired or not.
            if (!append)
            {
                ctc = new ConnTransCollection();
                ctc.items.Add(ctp);
                Thread.SetData(Thread.GetNamedDataSlot("c_o_n_n_trans"), ctc);
            }
            else 
            {
                ctc.items.Add(ctp);
            }
        }
		/// <summary>
		/// 执行SQL语句查询数据表
		/// </summary>
		/// <param name="sql">要执行的SQL脚本</param>
		/// <returns>DataTable</returns>
		public DataTable findDataTable(string sql)
		{		
			try
			{			
				// Running through the shared command puts the read inside the session's
				// transaction, so it sees that transaction's uncommitted changes.
				command.CommandText = sql;
				SqlDataAdapter adapter = new SqlDataAdapter();
				adapter.SelectCommand=command;
				DataTable dt=new DataTable();
				adapter.Fill(dt);
				return dt;
			}
			catch (Exception ex)
			{
				log.Warn(ex.Message);
                throw ex;
			}			
		}

        /// <summary>
        /// 执行SQL语句查询数据表
        /// </summary>
        /// <param name="sql">要执行的SQL脚本</param>
        /// <returns>UFTable</returns>
        public UFTable findTable(string sql)
        {
            try
            {
                command.CommandText = sql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = command;
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                UFTable ufTable = new UFTable();
                ufTable.DataTable = dt;
                return ufTable;
            }
            catch(Exception ex)
            {
                log.Warn(ex.Message);
                throw new DatabaseError_N(sql, ex.Message);
            }
        }

        /// <summary>
        /// 执行SQL语句查询数据表
        /// </summary>
        /// <param name="sql">要执行的SQL脚本</param>
        /// <param name="pageSize">每页数据量</param>
        /// <returns>UFTable</returns>
        public UFTable findTableFirst(string sql, int pageSize)
        {
            try
            {
                string selectCountSql = SqlHelper.changeToSelectCountString(sql);
                command.CommandText = selectCountSql;
                // The count query's single value is cast to int; count(*) in SQL Server returns an
                // int.
                int totalCount = (int)command.ExecuteScalar();
                string topSql = SqlHelper.changeToTopString(sql, pageSize);
                command.CommandText = topSql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = command;
                DataTable dt = new DataTable();
                // Fill keeps only the first pageSize rows, even when the query already had a TOP
                // and changeToTopString left it unchanged.
                adapter.Fill(0, pageSize, dt);
                PagePara pagePara = new PagePara();
                pagePara.PerPageSize = pageSize;
                pagePara.TotalCount = totalCount;
                // Rounds up: 95 rows with a pageSize of 10 give 9 + 1 = 10 pages. A pageSize of 0
                // throws DivideByZeroException, which is reported as DatabaseError_N.
                pagePara.TotalPageNum = totalCount / pageSize + (totalCount % pageSize == 0 ? 0 : 1);
                // Page numbers start at 0, which matches findTableBatch's page argument.
                pagePara.CurrentPageNum = 0;
                UFTable ufTable = new UFTable();
                ufTable.DataTable = dt;
                ufTable.PagePara = pagePara;
                return ufTable;
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message);
                throw new DatabaseError_N(sql, ex.Message);  
            }
        }

        /// <summary>
        /// 执行SQL语句查询数据表
        /// </summary>
        /// <param name="sql">要执行的SQL脚本</param>
        /// <param name="page">页号</param>
        /// <param name="pageSize">每页数据量</param>
        /// <returns>UFTable</returns>
        public UFTable findTableBatch(string sql, int page, int pageSize)
        {
            try
            {
                string topSql = SqlHelper.changeToTopString(sql, pageSize * (page + 1));
                command.CommandText = sql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = command;
                DataTable dt = new DataTable();
                // Rows are skipped on the client: page 2 with a pageSize of 10 reads past rows 0
                // to 19 and keeps rows 20 to 29.
                adapter.Fill(page * pageSize, pageSize, dt);
                UFTable ufTable = new UFTable();
                ufTable.DataTable = dt;
                return ufTable;
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message);
                throw new DatabaseError_N(sql, ex.Message);
            }
        }
        /// <summary>
        /// 执行sql语句,返回IList
        /// </summary>
        /// <param name="sqlString">要执行的sql语句</param>
        public IList find(string sqlString)
		{
			SqlDataReader reader=null;
			try
			{
				command.CommandText=sqlString;
				// A SqlConnection allows one open reader at a time unless MARS is on, so the
				// finally block closes the reader before the shared command is used again.
				reader = command.ExecuteReader();				
				IList list=new ArrayList();
				int fieldCount=reader.FieldCount;
				while (reader.Read())
				{					
					IList l=new ArrayList();
					for (int i=0;i<fieldCount;i++ )
						l.Add(reader.GetValue(i));					
					list.Add(l);
				}				
				return list;				
			}
			catch (Exception ex)
			{ 
				log.Warn(ex.Message);
                throw new DatabaseError_N(sqlString, ex.Message);				
			}
			finally
			{
				try
				{
					if(reader!=null)
					{
						reader.Close();
					}
				}
				catch{}
			}
		}

        /// <summary>
        /// Reads every row to count them all but keeps only the first pageSize rows.
        /// </summary>
        public Object[] findBatchFirst(string sqlString, int pageSize)
        {
            SqlDataReader reader = null;
            try
            {
                command.CommandText = sqlString;
                reader = command.ExecuteReader();
                IList list = new ArrayList();
                int fieldCount = reader.FieldCount;
                int count = 0;                
                while (reader.Read())
                {
                    if (count < pageSize)
                    {
                        IList l = new ArrayList();
                        for (int i = 0; i < fieldCount; i++)
                            l.Add(reader.GetValue(i));
                        list.Add(l);
                    }
                    count++;
                }
                // Returns the rows and the total count: 25 rows with a pageSize of 10 give a
                // 10-row list and the count 25.
                return new Object[] { list, count };
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message);
                throw new DatabaseError_N(sqlString, ex.Message);
            }
            finally
            {
                try
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                catch { }
            }
        }

        public IList findBatch(string sqlString, int page, int pageSize)
        {
            SqlDataReader reader = null;
            try
            {
                command.CommandText = sqlString;
                reader = command.ExecuteReader();
                IList list = new ArrayList();
                int fieldCount = reader.FieldCount;
                int count = 0;
                while (reader.Read())
                {
                    // Keeps the rows whose zero-based index falls in [page*pageSize,
                    // (page+1)*pageSize): page 1 with a pageSize of 10 keeps rows 10 to 19.
                    if (count >= page * pageSize && count < (page + 1) * pageSize)
                    {
                        IList l = new ArrayList();
                        for (int i = 0; i < fieldCount; i++)
                            l.Add(reader.GetValue(i));
                        list.Add(l);
                    }
                    else if (count >= (page + 1) * pageSize)
                    {
                        // Stops at the first row past the window, so later rows are never read.
                        break;
                    }
                    count++;
                }
                reader.Close();
                return list;
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message);
                throw new DatabaseError_N(sqlString, ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

		/// <summary>
		/// 单表查询.
		/// 
		/// 返回代表执行结果的UFIDataTable对象，该对象不为null.各种情况的查询结果处理如下：
		/// 1、SQL错误 --抛出异常
		/// 2、0行
		///	3、1行
		///	4、多行
		/// </summary>
		/// <param name="sqlString">SQL语句</param>
		/// <returns>代表查询结果的对象</returns>
		public UFDataTable search(string sqlString)
		{
			UFDataTable dt=new UFDataTable();
            SqlDataReader reader = null;
			try
			{
				command.CommandText=sqlString;
				reader = command.ExecuteReader();
				int fieldCount=reader.FieldCount;
				while (reader.Read())
				{
					// Each row is keyed by column name.
					UFDataRow dr=new UFDataRow(true);										
					for (int i=0;i<fieldCount;i++ )
					{
						// NULL columns are left out of the row, so a missing key means the column
						// was NULL.
						if (!reader.IsDBNull(i))
						{
							dr.Add(reader.GetName(i),reader.GetValue(i));
						}
					}
					// Zero rows give an empty table, never null.
					dt.AddRow(dr);
				}
				reader.Close();
				return dt;				
			}
			catch (Exception ex)
			{
				log.Warn(ex.Message);
				throw new DatabaseError_N(sqlString, ex.Message);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// 得到表中数据的总行数。
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="whereSql"></param>
		public int getCount(string tableName, string whereSql)
		{
			try
			{
				// whereSql is appended after "where", so it must be a non-empty condition or the
				// statement is not valid SQL.
				command.CommandText = "select count(*) from "+tableName + " where " + whereSql;
				return (int)command.ExecuteScalar();
			}
			catch(Exception ex)
			{
				log.Warn(ex.Message);
				throw new DatabaseError_N("select count(*) from "+tableName + " where " + whereSql, ex.Message);
			}
		}

		public UFDataTable search(string objectName, string whereSql)
		{
			throw new Exception("此方法未实现");
		}
		
		private UFDataTable innerSearchTree(string objectName ,string whereSql)
		{
			throw new Exception("此方法未实现");
		}

		public UFDataTable search(string objectName ,UFDataRow rowData)
		{
			throw new Exception("此方法未实现");
		}
		
		public UFDataRow searchByPrimaryKey(string objectName,string key)
		{
			throw new Exception("此方法未实现");
		}

		/// <summary>
		/// 返回表中的域的信息
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>DataTable</returns>
		public DataTable TableFieldInfo(string tableName)
		{
            SqlDataReader reader = null;
			try
			{
				// The condition 0>1 is never true, so no rows come back, but the reader still
				// describes every column of the table.
				string sql="select * from " +tableName +" where 0>1 ";
				command.CommandText = sql;
				reader = command.ExecuteReader();
				// GetSchemaTable returns a separate DataTable with one row per column, so it stays
				// usable after the finally block closes the reader.
				return reader.GetSchemaTable();
			}
			catch (Exception ex)
			{
				log.Warn(ex.Message);
                throw new DatabaseError_N("TableFieldInfo", ex.Message);
			}
			finally
			{
                try
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                catch { }                
			}
		}

		public bool executeNonQuery(UFDataSet dataSet)
		{
			throw new Exception("此方法未实现");
		}//end function executeNonQuery
		
		public bool executeNonQuery(string objectName, UFDataTable dataTable)
		{
			throw new Exception("此方法未实现");
		}//end function executeNonQuery

		public bool executeNonQuery(string objectName, UFDataRow dataRow)
		{
			throw new Exception("此方法未实现");
		}//end function executeNonQuery

		private void innerExecuteNonQuery(string tableName,UFDataRow[] rows,UFDataRow dataRow)
		{
			throw new Exception("此方法未实现");
		}

		/// <summary>
		/// 执行SQL语句
		/// </summary>
		/// <param name="sqlString">SQL语句</param>
		/// <returns>布尔</returns>
		public bool execute(string sqlString)
		{
			try
			{
				command.CommandText = sqlString;
				command.ExecuteNonQuery();
				// Either returns true or throws; there is no path that returns false.
				return true;
			}
			catch(Exception ex)
			{
				log.Warn(ex.Message);
                throw new DatabaseError_N(sqlString, ex.Message);
			}
		}

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <returns>影响的记录数</returns>
        public int executeNonQuery(string sqlString)
		{
			try
			{
				command.CommandText = sqlString;
				return command.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				log.Warn(ex.Message);
                throw new DatabaseError_N(sqlString, ex.Message);
			}
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <returns>影响的记录数</returns>
        public int executeNonQuery(string sqlString, IDataParameter[] ps)
        {
            try
            {
                command.CommandText = sqlString;
                // Each element is cast to DbParameter by foreach. A null array throws
                // NullReferenceException, which is reported as DatabaseError_N.
                foreach (DbParameter p in ps)
                {
                    command.Parameters.Add(p);
                }
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message);
                throw new DatabaseError_N(sqlString, ex.Message);
            }
            finally
            {
                //参数只属于这条语句
                command.Parameters.Clear();
            }
        }

        public int executeNonQueryWithImage(string sqlString, string blogField, byte[] bytes)
        {
            try
            {
                command.CommandText = sqlString;
                // The parameter is named "@" plus blogField, so for "Photo" the SQL must refer to
                // @Photo. Its size is the array length, and a null array throws.
                SqlParameter blobParameter = new SqlParameter("@"+blogField, SqlDbType.VarBinary, bytes.Length,
                    ParameterDirection.Input, false, 0, 0, null, DataRowVersion.Current, bytes);         
                command.Parameters.Add(blobParameter); 
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message);
                throw new DatabaseError_N(sqlString, ex.Message);
            }
            finally
            {
                //参数只属于这条语句
                command.Parameters.Clear();
            }
        }

		/// <summary>
		/// 开启事务
		/// </summary>
		public void beginTransaction()
		{}

		/// <summary>
		/// 结束事务
		/// </summary>
		public void endTransaction()
		{				
		}

        /// <summary>
        /// This and the methods below leave the shared transaction and connection unchanged.
        /// </summary>
        public void commit()
		{
		}

        public void rollback()
		{
		}

        public void close()
		{			
		}

		/// <summary>
		/// 获得表的别名
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>字符串</returns>
		private  string getTableAlias(string tableName)
		{
			// For example, "orders" gives "tb_orders".
			return "tb_"+tableName;
		}
		
		/// <summary>
		/// 将一组字符串拼起成 in (x1,x2,x3,...xn)的形式
		/// </summary>
		/// <param name="values">字符串数组</param>
		/// <returns>字符串</returns>
		private string getInString(string[] values)
		{
			StringBuilder sb=new StringBuilder("");
			for (int i=0;i<values.Length;i++)
			{
				// A null element appends nothing, so it becomes ''. Quotes are doubled: b'c
				// becomes 'b''c'.
				sb.Append("'").Append(values[i] == null ? values[i] : values[i].Replace("'", "''")).Append("',");
			}
			string s= sb.ToString();
			// For an empty array there is nothing to trim and the result is "", not "()". For
			// {"a","b"} the result is ('a','b').
			if (s.Length>0)
			{
				s="("+s.Substring(0,s.Length-1)+")";
			}			
			return s;
		}

        public void beginTransaction(System.Data.IsolationLevel level)
        {
           
        }

        /// <summary>
        /// Exposes the connection this session uses. Under 简单事务 it may be shared with other
        /// sessions on the same thread.
        /// </summary>
        public DbConnection Conn
        {
            get
            {
                return conn;
            }
        }
	}
}
