/*
 * Runs SQL Server reads and writes for one session over one connection and one reused command. The
 * SQL comes either as raw text or from object names that DBMapping resolves to a main table and
 * field definitions. Mapping-driven calls build select, insert, update and delete text with the
 * private helpers and run it through innerSearch or innerExecuteNonQuery, and those two never
 * close the connection. The autoCommit flag is the shared switch: most public methods close the
 * connection in finally while it is true. beginTransaction turns it off so that a series of calls
 * share one open connection and transaction until commit or rollback turns it back on. After a
 * close, openConn must run again before the next statement.
 */
using System;
using System.Collections;
using Ufida.T.EAP.Logging;
using System.Data.SqlClient;
using System.Data;
using Ufida.T.EAP.Data;
using Ufida.T.EAP.ErrorInfo;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Ufida.T.EAP.Dal.Imp
{
    /// <summary>
    /// Sql Server 数据库会话
    /// 
    /// 支持富客户端和WEB端系统架构。
    /// 
    /// 富客户端:
    /// beginTransaction->循环执行数据库操作（一般为插入、删除和修改）、
    /// 并跟踪异常信息（循环过程中遇到异常不做任何操作，跳出循环）
    /// －>[判断异常信息是否为null] 是null->操作成功返回
    /// －> 非null -> 把异常信息转换成业务异常->throw
    /// 
    /// Web:
    /// beginTransaction->循环执行数据库操作（一般为插入、删除和修改）、
    /// 并跟踪异常信息（循环过程中遇到异常不做任何操作，跳出循环）
    /// －>[判断异常信息是否为null] 是null->操作成功返回
    /// －> 非null -> 把异常信息转换成业务异常->rollback->throw
    /// </summary>
    public class SqlDBSessionImp : DBSession
    {
        /// <summary>
        /// Shared by every instance; most catch blocks write only the exception message at warning
        /// level before rethrowing.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SqlDBSessionImp));
        //是否自动提交
        private bool autoCommit = true;
        
        /// <summary>
        /// Only the constructors read this, to create conn.
        /// </summary>
        private string connString = "";

        //SqlServer操作句柄
        //sqlConnection对象必须是打开的
        private SqlConnection conn= null;
        //命令
        private SqlCommand command = null;
        //现在事务
        private SqlTransaction transaction = null;

        //采用默认连接，注意在Web.config文件中配置
        public SqlDBSessionImp(String ds)
        {   
            // Resolves the named data source to a connection string through DBConnectionFactory;
            // opening at once makes a new session ready for its first statement.
            connString =DBConnectionFactory.getConnectionString(ds);
            conn=new SqlConnection(connString);
            openConn();
        }

        //采用指定配置
        public SqlDBSessionImp(string server, string dbname,
        string user, string password)
        {   
            // Builds the connection string from explicit server, database and credentials under
            // the "mssqlserver" kind, then opens the connection the same way as the data-source
            // constructor.
            connString =DBConnectionFactory.getConnectionString("mssqlserver",
                server,dbname,user,password);
            conn=new SqlConnection(connString);
            openConn();
        }

        /// <summary>
        /// 打开SqlServer数据库
        /// </summary>
        public void openConn(){
            // SqlConnection.Open throws if the connection is already open, so this is for the
            // constructors and for reopening after close.
            conn.Open();
            // A fresh command replaces the old one, so any Transaction or Parameters set on the
            // previous command are no longer used.
            command=conn.CreateCommand();
        }

        /// <summary>
        /// 执行查询，返回二维数据列表
        /// </summary>
        /// <param name="sqlString">查询语句</param>
        /// <returns>每行一个值列表</returns>
        public IList find(String sqlString)
        {
            // Declared outside try so that finally can close the reader when reading fails
            // partway.
            SqlDataReader reader = null;
            try
            {
                command.CommandText = sqlString;
                // Runs on the shared command, so inside a transaction this read joins it.
                reader = command.ExecuteReader();
                IList list = new ArrayList();
                //取数据 数据是二维数据
                //遍历
                int size = reader.FieldCount;
                // Each row becomes an ArrayList of its column values in ordinal order, and
                // database nulls stay as DBNull.Value. Two rows of three columns give a list of
                // two lists with three items each; no rows give an empty list.
                while (reader.Read())
                {
                    IList subList = new ArrayList();
                    for (int i = 0; i < size; i++)
                        subList.Add(reader.GetValue(i));
                    list.Add(subList);
                }
                // Closing here and again in finally has no further effect, since a second Close on
                // a closed reader does nothing.
                reader.Close();			
                return list;
            }
            catch (Exception e)
            {
                // Only the message is logged; the same exception object is rethrown to the caller.
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                // Under auto-commit every call releases the connection; inside a transaction it
                // stays open so the next call can run on it.
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// Loads the first page plus paging totals in two round trips: a count query derived from
        /// the same SQL, then a top-N query limited to pageSize rows.
        /// </summary>
        public UFTable findTableFirst(string sql,int pageSize)
        {
            try
            {
                //根据sql得到 对应的数据SQL
                String sqlStringCount = SqlHelper.changeToSelectCountString(sql);
                // SqlHelper turns the statement into a count query; the cast below needs the
                // scalar to be an int, as a count(*) result is.
                command.CommandText = sqlStringCount;
                int result = (int)command.ExecuteScalar();

                // The top-N form asks the server for only pageSize rows instead of the whole
                // result.
                String sqlStringToTop = SqlHelper.changeToTopString(sql,pageSize);
                command.CommandText = sqlStringToTop;
                // The adapter reuses the shared command, so it reads within the current
                // transaction, if any.
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand =command;
                //填充数据
                DataTable dataTable = new DataTable();
                // Starts at record 0 and keeps at most pageSize rows in the new table.
                adapter.Fill(0, pageSize, dataTable);

                PagePara pagePara = new PagePara();
                pagePara.PerPageSize = pageSize;
                pagePara.TotalCount =result;
                // Ceiling division: 45 rows at pageSize 20 give 45/20 = 2, plus 1 for the
                // remainder 5, so 3 pages; 40 rows give exactly 2. A pageSize of 0 throws
                // DivideByZeroException here.
                pagePara.TotalPageNum = result / pageSize + (result % pageSize == 0 ? 0 : 1);
                // Page numbers count from 0, matching the page argument of findTableBatch and
                // findBatch.
                pagePara.CurrentPageNum = 0;

                UFTable uftable = new UFTable();
                uftable.DataTable = dataTable;
                uftable.PagePara = pagePara;
                return uftable;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 批量获取数据
        /// </summary>
        /// <param name="sql">完整SQL</param>
        /// <param name="page">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <returns>批数据的Table</returns>
        public UFTable findTableBatch(string sql,int page,int pageSize)
        {
            try
            {
                // Asks only for as many rows as reach the end of the wanted page: page 2 with
                // pageSize 10 gives top 30.
                String sqlStringToTop = SqlHelper.changeToTopString(sql, pageSize* (page+1));
                command.CommandText = sqlStringToTop;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = command;
                //填充数据
                DataTable dataTable = new DataTable();
                // Fill takes a start record and a maximum count, not an end index. With page 2 and
                // size 10 it skips 20 rows and may take up to 30, but the top-30 query leaves only
                // rows 20 to 29, so the table holds 10 rows.
                adapter.Fill(page * pageSize, (page + 1) * pageSize, dataTable);

                // Only the data is set and no PagePara is attached, so totals come from
                // findTableFirst.
                UFTable uftable = new UFTable();
                uftable.DataTable = dataTable;
                return uftable;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// Keeps the first pageSize rows but reads the whole result to count it. With 45 rows and
        /// pageSize 20 it returns 20 row lists and the boxed int 45.
        /// </summary>
        public object[] findBatchFirst(string sqlString, int pageSize)
        {
            SqlDataReader reader = null;
            try
            {
                command.CommandText = sqlString;
                reader = command.ExecuteReader();
                IList list = new ArrayList();
                //取数据 数据是二维数据
                //遍历
                int size = reader.FieldCount;
                int count = 0;//记录index总数
                //while 循环Open状态
                while (reader.Read())
                {//偏移量的问题
                    // Rows past the first page are still read, but only counted.
                    if (count < pageSize)
                    {
                        IList subList = new ArrayList();
                        for (int i = 0; i < size; i++)
                            subList.Add(reader.GetValue(i));
                        list.Add(subList);
                    }
                    count++;
                }
                reader.Close();
                // Element 0 is the IList of row lists and element 1 is the boxed total count.
                return new object[]{list,count};
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// Reads the result from the start and keeps the rows whose zero-based index falls in
        /// [page*pageSize, (page+1)*pageSize); page 1 with size 10 keeps rows 10 to 19.
        /// </summary>
        public IList findBatch(string sqlString, int page, int pageSize)
        {
            SqlDataReader reader = null;
            try
            {
                command.CommandText = sqlString;
                reader = command.ExecuteReader();
                IList list = new ArrayList();
                //取数据 数据是二维数据
                //遍历
                int size = reader.FieldCount;
                int count = 0;//记录index总数
                //while 循环Open状态
                while (reader.Read())
                {//偏移量的问题
                    if (count >= page * pageSize && count < (page + 1) * pageSize)
                    {
                        IList subList = new ArrayList();
                        for (int i = 0; i < size; i++)
                            subList.Add(reader.GetValue(i));
                        list.Add(subList);
                    }
                    else if (count >= (page + 1) * pageSize)//退出
                    {
                        // The first row beyond the page stops the read, so later rows are never
                        // fetched. A page past the end reads every row and returns an empty list.
                        break;
                    }
                    // count is the index of the next row, and the break above leaves it unchanged
                    // for the stopping row.
                    count++;
                }

                reader.Close();
                return list;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }



        /// <summary>
        /// 执行查询，返回DataTable
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>查询结果</returns>
        public DataTable findDataTable(String sql)
        {
            try
            {
                command.CommandText = sql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand =command;
                //填充数据
                DataTable dataTable = new DataTable();
                // Fill with no start or limit loads every row the statement returns into the new
                // DataTable.
                adapter.Fill(dataTable);
                return dataTable;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 执行查询，返回UFTable
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>查询结果</returns>
        public UFTable findTable(String sql)
        {
            try
            {
                // Same load as findDataTable, wrapped in a UFTable with no paging data.
                command.CommandText = sql;
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand =command;
                //填充数据
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);
                UFTable uftable = new UFTable();
                uftable.DataTable = dataTable;
                return uftable;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }
        /// <summary>
        /// 执行查询，返回UFDataTable（忽略空值字段）
        /// </summary>
        /// <param name="sqlString">查询语句</param>
        /// <returns>查询结果</returns>
        public UFDataTable search(String sqlString)
        {
            // Rows map column names to values, and a column whose value is database null is left
            // out of that row, so rows can have different key sets. A row with columns a, b and c
            // where b is null holds only a and c.
            UFDataTable ret = new UFDataTable();
            try
            {
                command.CommandText = sqlString;
                SqlDataReader reader = command.ExecuteReader();
                //取数据 数据是二维数据
                //遍历
                int size = reader.FieldCount;
                while (reader.Read())
                {
                    UFDataRow ufDataRow = new UFDataRow(true);
                    for (int i = 0; i < size; i++)
                        if (!reader.IsDBNull(i))
                        {
                            ufDataRow.Add(reader.GetName(i), reader.GetValue(i));
                        }
                           
                    // Every row that is read is added, even one whose columns were all null, which
                    // gives an empty UFDataRow.
                    ret.AddRow(ufDataRow);
                }
                reader.Close();
                return ret;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 按对象名和条件查询单表数据
        /// </summary>
        /// <param name="objectName">对象名</param>
        /// <param name="whereSql">条件语句</param>
        /// <returns>查询结果</returns>
        private UFDataTable innerSearch(String objectName,String whereSql)
        {

            // Reads only the object's main table with the plain mapped field names, without
            // aliases or joins, so Ref fields come back as stored id text. Fields id and name on
            // table T with whereSql "id='5'" give "select id,name from T where id='5'".
            UFDataRow rowTableMapping = DBMapping.getObjectToTableRow(objectName);

            //单表的独立查询   
            string tableName = (String)rowTableMapping.GetValue("mainTable");
            
            //得到Object ==>Fields
            UFDataTable dtFields = DBMapping.getFields(objectName);
            UFDataRow[] rowFields = dtFields.getRowsArray();
            string selectString = this.getSelectString(tableName, rowFields);

            string sqlString = "select "+selectString+" from "+tableName+" where "+whereSql;

            // Delegates to the overload that neither catches nor closes, so searchByPrimaryKey can
            // issue several of these on one connection.
            return innerSearch(sqlString);
        }

        /// <summary>
        /// 执行查询，返回UFDataTable（不关闭连接）
        /// </summary>
        /// <param name="sqlString">查询语句</param>
        /// <returns>查询结果</returns>
        private UFDataTable innerSearch(String sqlString)
        {

            // Unlike search, every column is added by name, including DBNull values; errors reach
            // the caller untouched and the connection is left as it is.
            UFDataTable ret = new UFDataTable();
            command.CommandText = sqlString;
            SqlDataReader reader = command.ExecuteReader();
            //取数据 数据是二维数据
            //遍历
            int size = reader.FieldCount;
            while (reader.Read())
            {
                UFDataRow ufDataRow = new UFDataRow(true);
                for (int i = 0; i < size; i++)
                    ufDataRow.Add(reader.GetName(i), reader.GetValue(i));
                ret.AddRow(ufDataRow);
            }
            reader.Close();
            return ret;
        }
        /// <summary>
        /// 得到满足条件的记录数
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="whereSql">条件语句</param>
        /// <returns>记录数</returns>
        public int getCount(String tableName, String whereSql)
        {
            try
            {
                // Table name and condition are inserted as given, so the caller must pass a
                // non-empty condition, for example "1=1" to count all rows.
                command.CommandText = "select count(*) from "+tableName+" where "+whereSql;
                // count(*) yields an int, which this cast relies on.
                return (int)command.ExecuteScalar();
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 按对象名和条件查询，连接Ref字段对应的表
        /// </summary>
        /// <param name="objectName">对象名</param>
        /// <param name="whereSql">条件语句</param>
        /// <returns>查询结果</returns>
        public UFDataTable search(String objectName, String whereSql)
        {
            try
            {
                // Delegates to the join query; failures propagate without logging, and the
                // connection closes afterward under auto-commit.
                return innerSearchTree(objectName, whereSql);
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }
        //查询树
        private UFDataTable innerSearchTree(String objectName, String whereSql)
        {
            //得到对应Table的映射
            UFDataRow rowTableMapping = DBMapping.getObjectToTableRow(objectName);

            //单表的独立查询   
            string tableName = (string)rowTableMapping.GetValue("mainTable");
            // The main table is referred to through the tb_ alias so that its columns stay
            // distinct from those of left-joined Ref tables.
            string tableAlias=getTableAlias(tableName);

            //得到Object ==>Fields
            UFDataTable dtFields = DBMapping.getFields(objectName);
            UFDataRow[] rowFields = dtFields.getRowsArray();
            // Select list and join clause are built from the same field array with the same alias
            // rule, so each joined alias named in the select list is one the join clause defines.
            String selectString = getSelectStringWithJoin(tableAlias, rowFields);
            String joinString = getJoinString(tableAlias, rowFields);

            // For main table Item with a Ref field unit linked to table Unit and shown by name,
            // this gives "select tb_Item.id,tb_Unit.name nameunit,tb_Item.unit from Item tb_Item"
            // followed by "left join Unit tb_Unit on tb_Unit.id=tb_Item.unit" and " where " plus
            // whereSql.
            string sqlString = "select " + selectString + " from " + tableName
                + " " + tableAlias + joinString + " where " + whereSql;

            return innerSearch(sqlString);
        }

        /// <summary>
        /// Turns each non-empty value in rowData into an equality test on the aliased column and
        /// joins the tests with and.
        /// </summary>
        public UFDataTable search(String objectName, UFDataRow rowData)
        {
            String whereSql = getWhereSqlFromRowWithAlias(objectName,rowData);
            //没有条件时查询全部
            if (whereSql.Length == 0)
                whereSql = "1=1";
            // With no non-empty value the condition is "1=1", so every row of the object is
            // returned.
            return search(objectName,whereSql);
        }

        /// <summary>
        /// 根据主键查询处数据对象
        /// 前提：id的类型（主键类型）
        /// 类型：Guid String int？
        /// </summary>
        /// <param name="key">主键（Guid）</param>
        /// <returns>UFDataRow</returns>
        public UFDataRow searchByPrimaryKey(string objectName, string key)
        {
            // Stays null when no row has the key, and that null is returned.
            UFDataRow rowData = null;
            //调用者已开启事务时加入该事务，由调用者提交或回滚
            bool callerTransaction = !autoCommit && transaction != null;
            try
            {
                // Opening a transaction here sets autoCommit to false, so every lookup below runs
                // in one transaction; the connection is closed only in this method's finally.
                if (!callerTransaction)
                    beginTransaction();
                //业务异常
                //得到对应Table的映射
                UFDataRow rowTableMapping = DBMapping.getObjectToTableRow(objectName);

                //单表的独立查询   
                string tableName = (string)rowTableMapping.GetValue("mainTable");

                //得到Object ==>Fields
                UFDataTable dtFields = DBMapping.getFields(objectName);
                UFDataRow[] rowFields = dtFields.getRowsArray();

                // The key is quoted with its single quotes doubled, so O'Brien becomes
                // id='O''Brien'.
                string whereSql = "id='" + escapeSqlValue(key) +"'";
                // A plain single-table read, so Ref and MulRef columns still hold raw id text at
                // this point.
                UFDataTable ufDataTable = innerSearch(objectName, whereSql);
                if (ufDataTable.Count > 0)
                {   //ufDataTable.getRows();返回副本
                    // Only the first matching row is used; the loop below replaces values inside
                    // this row.
                    rowData = (UFDataRow)ufDataTable.getRows()[0];
                    //单项Object对象
                    //主要遍历Dictionary,查找“字段类型为ref的字段”
                    //MulRef对象时关系表来实现的
                    //Ref对象暂时不通过关系表来实现
                    //MulRef对象更加灵活
                    for (int i = 0; i < rowFields.Length; i++)
                    {
                        // Each mapped field's type decides whether its value is expanded into
                        // linked data.
                        string strFieldType = (string)rowFields[i].GetValue("type");
                        string strFieldName = (string)rowFields[i].GetValue("name");
                        //如果时Ref对应的字段，需要取得对应的对象
                        if (strFieldType.Equals("Ref", StringComparison.CurrentCultureIgnoreCase))
                        {
                            
                            // Only a non-null value whose text is not blank is looked up.
                            if (rowData.ContainsKey(strFieldName)
                                && rowData.GetValue(strFieldName)!=null
                                
                                //如果RowData已经对应Ref对应的字段，不再获取
                                &&!rowData.GetValue(strFieldName).ToString().Trim().Equals(""))
                            {

                                String linkObject = (String)rowFields[i].GetValue("linkObject");
                                //得到对应Table的映射
                                UFDataRow rowFieldsTableMapping = DBMapping.getObjectToTableRow(linkObject);
                                //单表的独立查询   
                                string fieldTableName = (string)rowFieldsTableMapping.GetValue("mainTable");

                                // On a hit the id text in the field is replaced by the referenced
                                // UFDataRow, so the field's value changes from a string to a row.
                                string optionWhereSql = "id='" + escapeSqlValue(rowData.GetValue(strFieldName).ToString().Trim()) + "'";
                                UFDataTable optionUfDataTable =
                                    innerSearch(linkObject, optionWhereSql);
                                //引用的记录已不存在时保留原值
                                if (optionUfDataTable.Count > 0)
                                    rowData.SetValue(strFieldName, optionUfDataTable.getRows()[0]);
                            }
                        }
                        else if (strFieldType.Equals("MulRef", StringComparison.CurrentCultureIgnoreCase))
                        {
                            
                            // MulRef values hold a comma-separated id list, and each listed id is
                            // loaded from the linked object's table.
                            if (rowData.ContainsKey(strFieldName)
                                && rowData.GetValue(strFieldName) != null
                                //如果RowData已经对应Ref对应的字段，不再获取
                                && !rowData.GetValue(strFieldName).ToString().Trim().Equals(""))
                            {

                                string linkObject = (String)rowFields[i].GetValue("linkObject");
                                //得到对应Table的映射
                                UFDataRow rowFieldsTableMapping = DBMapping.getObjectToTableRow(linkObject);
                                //单表的独立查询   
                                string fieldTableName = (string)rowFieldsTableMapping.GetValue("mainTable");

                                // The stored value is cast to string, so a non-string value throws
                                // InvalidCastException.
                                string strItemsID = (String)rowData.GetValue(strFieldName);
                                char[] delimiters = new char[] { ',' };
                                // RemoveEmptyEntries drops empty pieces: "a,,b" gives ["a","b"],
                                // which getInString turns into "('a','b')".
                                string[] idsArray=strItemsID.Split(delimiters,
                                    StringSplitOptions.RemoveEmptyEntries);
                                string inString = getInString(idsArray);
                                // The list is empty only when the value held nothing but commas,
                                // such as ",,"; the field then gets an empty UFDataTable.
                                if (inString.Length > 0)
                                {
                                    // With ids a and b this reads "id in('a','b')".
                                    string optionWhereSql = "id in" + getInString(idsArray);
                                    UFDataTable optionUfDataTable =
                                        innerSearch(linkObject, optionWhereSql);
                                    // The field now holds a UFDataTable of the linked rows instead
                                    // of the id list.
                                    rowData.SetValue(strFieldName, optionUfDataTable);
                                }else{
                                    rowData.SetValue(strFieldName,new UFDataTable());
                                } 
                            }
                        }
                    }

                    //将节点做有关系的进行查询
                    UFDataTable dtRelation = DBMapping.getRelations(objectName);
                    // Each relation object's rows are those whose column named "id" plus this
                    // object name holds this row's id; for object Bill with id 7 the condition is
                    // "idBill='7'". The rows are stored in the row under the relation object's
                    // name.
                    if (dtRelation != null && dtRelation.Count > 0)
                    {
                        UFDataRow[] rlRows = dtRelation.getRowsArray();

                        for (int i = 0; i < rlRows.Length; i++)
                        {
                            //得到对应Table的映射
                            string optionObjectName = (string)rlRows[i].GetValue("relationObject");
                            UFDataRow rowTableMappingTemp = DBMapping.getObjectToTableRow(optionObjectName);
                            string optionWhereSql = "id" + objectName +
                                "='" + escapeSqlValue(rowData.GetValue("id")) + "'";
                            UFDataTable optionUfDataTable =
                                innerSearch(optionObjectName, optionWhereSql);
                            rowData.SetValue(optionObjectName, optionUfDataTable);
                        }
                    }

                    //判断是否有子集对象
                    string strBillItem = (string)rowTableMapping.GetValue("BillItem");
                    // A non-blank BillItem entry names a child object, whose rows are loaded with
                    // the same "id"+objectName condition and stored under the child object's name.
                    if (strBillItem != null && !strBillItem.ToString().Trim().Equals(""))
                    {
                        //得到对应Table的映射
                        UFDataRow rowTableMappingTemp = DBMapping.getObjectToTableRow(strBillItem);
                        string optionWhereSql = "id" + objectName +
                            "='" + escapeSqlValue(rowData.GetValue("id")) + "'";
                        UFDataTable optionUfDataTable =
                            innerSearch(strBillItem, optionWhereSql);
                        rowData.SetValue(strBillItem, optionUfDataTable);
                    }
                }
                // Only a transaction opened by this call is committed; commit also sets autoCommit
                // back to true.
                if (!callerTransaction)
                    commit();
                return rowData;
            }
            catch (Exception e)
            {
                //回滚
                if (!callerTransaction)
                    rollback();
                //业务异常
                throw e;
            }
            finally
            {
                // When the caller owns the transaction, closing is left to it so that its later
                // statements still have an open connection.
                if (!callerTransaction)
                    close();
            }            
        }
        /// <summary>
        /// 得到表的字段结构信息
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>字段结构表</returns>
        public DataTable TableFieldInfo(String tableName)
        {
            try
            {
                // The condition 0>1 is never true, so no rows come back, but the reader still
                // describes every column.
                command.CommandText = "select * from " + tableName + " where 0>1 ";
                SqlDataReader objReader = command.ExecuteReader();
                // GetSchemaTable returns one row per result column with metadata such as column
                // name and data type, not the table's data.
                DataTable schemaTable = objReader.GetSchemaTable();
                objReader.Close();
                return schemaTable;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 单项操作2个层次
        /// 1 Object有哪些字段
        ///   对应提取对象
        /// 2 Object 对应哪些表
        ///   对象Table创建
        /// </summary>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        public bool executeNonQuery(UFDataSet dataSet)
        {
            //调用者已开启事务时加入该事务，由调用者提交或回滚
            bool callerTransaction = !autoCommit && transaction != null;
            try
            {
                // Without a caller transaction, all changed rows of all objects are written in one
                // transaction of their own, so any failure undoes every row written so far.
                if (!callerTransaction)
                    beginTransaction();
                // Objects are written in the order of dataSet.Keys, and within each object in the
                // order GetChangedRowsArray returns.
                string[] objNames = dataSet.Keys;
                //遍历
                for (int i = 0; i < objNames.Length; i++)
                {
                    string objectName = objNames[i];
                    //得到对应Table的映射
                    UFDataRow rowTableMapping = DBMapping.getObjectToTableRow(objectName);

                    //单表的独立操作   
                    string tableName = (string)rowTableMapping.GetValue("mainTable");


                    //得到Object ==>Fields
                    UFDataTable fields = DBMapping.getFields(objectName);
                    UFDataRow[] fieldsArray = fields.getRowsArray();

                    //UFTable ==>table是一种对象
                    UFDataTable table = dataSet.GetDataTable(objectName);
                    //遍历修改状态的行
                    UFDataRow[] rows = table.GetChangedRowsArray();

                    // Each row's own status chooses insert, update or delete; rows with any other
                    // status are skipped.
                    for (int j = 0; j < rows.Length; j++)
                    {
                        innerExecuteNonQuery(tableName, fieldsArray, rows[j]);
                    }
                }
                if (!callerTransaction)
                    commit();
                // Success is signalled by true; any failure is thrown rather than returned as
                // false.
                return true;
            }
            catch (Exception e)
            {
                if (!callerTransaction)
                    rollback();
                //业务异常
                throw e;
            }
            finally
            {
                if (!callerTransaction)
                    close();
            }
        }

        /// <summary>
        /// 单项操作1个层次
        /// 3 Object 对应哪些表
        ///   对象Table创建
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public bool executeNonQuery(string objectName, UFDataTable dataTable)
        {
            //调用者已开启事务时加入该事务，由调用者提交或回滚
            bool callerTransaction = !autoCommit && transaction != null;
            try
            {
                // Same flow as the data-set overload, limited to one object and its table.
                if (!callerTransaction)
                    beginTransaction();
                //得到对应Table的映射
                UFDataRow rowTableMapping = DBMapping.getObjectToTableRow(objectName);

                //单表的独立操作   
                string tableName = (string)rowTableMapping.GetValue("mainTable");

                //得到Object ==>Fields
                UFDataTable fields = DBMapping.getFields(objectName);
                UFDataRow[] fieldsArray = fields.getRowsArray();

                //遍历修改状态的行
                UFDataRow[] rows = dataTable.GetChangedRowsArray();

                for (int j = 0; j < rows.Length; j++)
                {
                    innerExecuteNonQuery(tableName, fieldsArray, rows[j]);
                }
                if (!callerTransaction)
                    commit();
                return true;
            }
            catch (Exception e)
            {
                if (!callerTransaction)
                    rollback();
                //业务异常
                throw e;
            }
            finally
            {
                if (!callerTransaction)
                    close();
            }
        }

        /// <summary>
        /// 按行状态执行单行的 Update/insert/delete 操作
        /// </summary>
        /// <param name="objectName">对象名</param>
        /// <param name="dataRow">数据行</param>
        /// <returns>成功返回true</returns>
        public bool executeNonQuery(string objectName, UFDataRow dataRow)
        {
            // Runs without a transaction of its own: under auto-commit the single statement stands
            // alone, and the connection closes afterward.
            try
            {
                //得到对应Table的映射
                UFDataRow rowTableMapping = DBMapping.getObjectToTableRow(objectName);

                //单表的独立操作   
                string tableName = (string)rowTableMapping.GetValue("mainTable");

                //得到Object ==>Fields
                UFDataTable fields = DBMapping.getFields(objectName);
                UFDataRow[] fieldsArray = fields.getRowsArray();

                //增,修改，删除 行记录
                RowStatus rowStatus = dataRow.RowStatus;
                // Unlike the private dispatcher this logs failures; a row with no matching status
                // runs nothing and still returns true.
                if (rowStatus == RowStatus.INSERT)
                {
                    //组合声明的SqlServer字符串
                    string sqlString = getInsertString(tableName, fieldsArray, dataRow);
                    //执行SqlServer语句
                    innerExecuteNonQuery(sqlString);
                }
                else if (rowStatus == RowStatus.UPDATE)
                {
                    string sqlString = getUpdateString(tableName, fieldsArray, dataRow);
                    innerExecuteNonQuery(sqlString);
                }
                else if (rowStatus == RowStatus.DELETE)
                {
                    string sqlString = getDeleteString(tableName, fieldsArray, dataRow);
                    innerExecuteNonQuery(sqlString);
                }

                return true;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 按行状态执行单行的 Update/insert/delete 操作（不关闭连接）
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="rows">字段定义</param>
        /// <param name="dataRow">数据行</param>
        private void innerExecuteNonQuery(string tableName,UFDataRow[] rows,UFDataRow dataRow)
        {
            //增,修改，删除 行记录
            RowStatus rowStatus = dataRow.RowStatus;
            // Shared by both transactional executeNonQuery overloads; it neither catches nor
            // closes, so the surrounding transaction decides the outcome.
            if (rowStatus == RowStatus.INSERT)
            {
                //组合声明的SqlServer字符串
                string sqlString = getInsertString(tableName,rows,dataRow);
                //执行SqlServer语句
                innerExecuteNonQuery(sqlString);
            }
            else if (rowStatus == RowStatus.UPDATE)
            {
                string sqlString = getUpdateString(tableName, rows, dataRow);
                innerExecuteNonQuery(sqlString);
            }
            else if (rowStatus == RowStatus.DELETE)
            {
                string sqlString = getDeleteString(tableName, rows, dataRow);
                innerExecuteNonQuery(sqlString);
            }
        }
        
        /// <summary>
        /// 执行SqlServer Update/insert/delete 操作（不关闭连接）
        /// </summary>
        /// <param name="sqlString">操作SqlServer语句</param>
        private void innerExecuteNonQuery(string sqlString)
        {
            // The affected-row count is discarded, so a statement that matches no row still counts
            // as done.
            command.CommandText = sqlString;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Unlike the other methods, failures are wrapped in DatabaseError_N, which carries the SQL
        /// text and the original message.
        /// </summary>
        public bool execute(string sqlString)
        {
            try
            {
                command.CommandText = sqlString;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw new DatabaseError_N(sqlString,e.Message);
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 执行SqlServer Update/insert/delete 操作
        /// 并返回操作记录（影响行数）
        /// </summary>
        /// <param name="sqlString">操作SqlServer语句</param>
        /// <returns>返回影响记录的行数</returns>
        public int executeNonQuery(string sqlString)
        {
            try
            {
                command.CommandText = sqlString;
                // SqlCommand reports -1 for statements other than insert, update and delete.
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw  e;
            }
            finally
            {
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 执行SqlServer Update/insert/delete 操作
        /// 并返回操作记录（影响行数）
        /// 支持参数化SQL语句
        /// </summary>
        /// <param name="sqlString">操作SqlServer语句</param>
        /// <returns>返回影响记录的行数</returns>
        public int executeNonQuery(string sqlString, IDataParameter[] ps)
        {
            try
            {
                command.CommandText = sqlString;
                // Each element must be a DbParameter or the cast throws InvalidCastException; the
                // parameters go onto the shared command, so the names in sqlString must match
                // theirs.
                foreach (System.Data.Common.DbParameter t in ps)
                {
                    command.Parameters.Add(t);
                }
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                //业务异常
                throw  e;
            }
            finally
            {
                //参数只属于这条语句
                command.Parameters.Clear();
                if (autoCommit)
                {
                    close();
                }
            }
        }

        public int executeNonQueryWithImage(string sqlString,string blogField,byte[] bytes)
        {
            try
            {
                command.CommandText = sqlString;
                //将Image对象
                SqlParameter blobParameter = new SqlParameter("@"+blogField, 
                    SqlDbType.VarBinary, bytes.Length,
                    ParameterDirection.Input, false, 0, 0,
                    null, DataRowVersion.Current, bytes);
                command.Parameters.Add(blobParameter);
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                //业务异常
                throw e;
            }
            finally
            {
                //参数只属于这条语句
                command.Parameters.Clear();
                if (autoCommit)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// 开启事务
        /// </summary>
        public void beginTransaction()
        {
            //关闭自动提交
            autoCommit = false;
            // SqlConnection.BeginTransaction needs the connection open, so call this after
            // construction or openConn. SqlCommand will not run on a connection with a pending
            // local transaction unless its Transaction is set, which is why the shared command
            // gets it here.
            transaction = conn.BeginTransaction();
            command.Transaction = transaction;
        }

        public void beginTransaction(IsolationLevel level)
        {
            //关闭自动提交
            autoCommit = false;
            // Same as beginTransaction, but with the caller's isolation level.
            transaction = conn.BeginTransaction(level);
            command.Transaction = transaction;
        }

        /// <summary>
        /// 结束事务
        /// </summary>
        public void endTransaction()
        {
            //开启自动提交
            autoCommit = true;
        }

        /// <summary>
        /// 提交
        /// </summary>
        public void commit()
        {
            try
            {
                // Calling this before any beginTransaction throws NullReferenceException, since
                // transaction is still null.
                transaction.Commit();
            }
            finally
            {
                // autoCommit returns to true even when Commit throws. The transaction field keeps
                // the finished transaction, so this flag, not the field, stops later calls from
                // treating the session as inside a caller transaction.
                autoCommit = true;
            }
        }

        /// <summary>
        /// 回滚
        /// 如果出现异常就回滚一个事务，并且将自动提交设置为true
        /// </summary>
        public void rollback()
        {
            try
            {
                // Same null rule as commit.
                transaction.Rollback();
            }
            finally
            {
                // Restored even when Rollback throws, so the next public call closes the
                // connection again.
                autoCommit = true;
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void close()
        {
            // Close leaves the connection object reusable through openConn; SqlConnection.Close
            // also rolls back any transaction still pending.
            if (conn != null)
            {
                conn.Close();
            }
        }

        #region 辅助函数
        /// <summary>
        /// A non-empty id string deletes by key; otherwise every non-empty mapped value of the row
        /// becomes part of the condition. The id is cast to string, so a non-string id throws
        /// InvalidCastException.
        /// </summary>
        private string getDeleteString(string tableName,
            UFDataRow[] fields,UFDataRow rowData)
        {
            //如果包含ID，并且有值
            String id = (String)rowData.GetValue("id");
            String whereSql="";
            if (id != null && id.Length > 0)
            {
                whereSql = " id='" + escapeSqlValue(id) + "'";
            }
            else
            {
                whereSql = getWhereSqlFromRow(fields, rowData);
            }
            return "delete from " + tableName + " where "+whereSql;
        }

        /// <summary>
        /// Adds "field=value and " for each mapped field whose value is non-null and not blank,
        /// then drops the last four characters. Fields name (Text) "a" and qty (Int) 3 give
        /// "name='a' and qty=3 and ", trimmed to "name='a' and qty=3 " with a trailing space.
        /// </summary>
        private string getWhereSqlFromRow(UFDataRow[] fields,UFDataRow rowData)
        {
            StringBuilder ret = new StringBuilder();
            //遍历单行
            for (int i = 0; i < fields.Length; i++)
            {
                string strFieldType = (string)fields[i].GetValue("type");
                string strFieldName = (string)fields[i].GetValue("name");

                if (rowData.ContainsKey(strFieldName)
                                && rowData.GetValue(strFieldName) != null &&
                                !rowData.GetValue(strFieldName).ToString().Trim().Equals(""))
                {
                    ret.Append(strFieldName).Append("=").
                        Append(getFieldValueString(strFieldType, rowData.GetValue(strFieldName))).
                        Append(" and ");
                }
            }
            String whereString = ret.ToString();
            if (whereString.Length > 0)
            {
                whereString = whereString.Substring(0, whereString.Length - 4);
            }
            return whereString;
        }

        /// <summary>
        /// Every mapped field present with a non-null value is set, including blank strings, so an
        /// update can write ''; null values leave the column unchanged.
        /// </summary>
        private string getUpdateString(string tableName,
            UFDataRow[] fields,UFDataRow rowData)
        {
            System.Text.StringBuilder columns = new System.Text.StringBuilder("");
            //遍历单行
            for (int i = 0; i < fields.Length; i++)
            {
                string strFieldType = (string)fields[i].GetValue("type");
                string strFieldName = (string)fields[i].GetValue("name");

                if (rowData.ContainsKey(strFieldName) &&
                    rowData.GetValue(strFieldName)!=null)
                {
                    // getFieldValueString quotes text and writes numbers bare, e.g.
                    // "name='a',qty=3".
                    columns.Append(strFieldName).Append("=").
                    Append(getFieldValueString(strFieldType, rowData.GetValue(strFieldName))).
                    Append(",");
                }

            }
            String columnValues=columns.ToString();
            if (columnValues.Length > 0)
            {
                // Drops the trailing comma; with no settable field the set list stays empty.
                columnValues = columnValues.Substring(0, columnValues.Length - 1);
            }

            //at least id available
            string strId = (string)rowData.GetValue("id");
            // A missing id escapes to an empty string, so the condition becomes id=''.
            string whereSql = " id='" + escapeSqlValue(strId) + "'";
            // Example: "update T set name='a',qty=3 where  id='5'".
            return "update " + tableName + " set " + columnValues + " where " + whereSql;
        }

        private string getInsertString(string tableName,
            UFDataRow[] fields,UFDataRow rowData)
        {
            // Both builders start with "(" so that the column list and the value list line up
            // position by position.
            System.Text.StringBuilder columns = new System.Text.StringBuilder("(");
            System.Text.StringBuilder columnsValues = new System.Text.StringBuilder("(");

            //如果不包含ID 或者id值为 “”
            string strId = (string)rowData.GetValue("id");
            // A missing or blank id is filled from RowIndentify before the fields are read, so the
            // id column gets that value; this also changes the caller's row.
            if (strId == null || strId.Trim().Length==0)
            {
                rowData.SetValue("id", rowData.RowIndentify);
            }

            for (int i = 0; i < fields.Length; i++)
            {
                string strFieldType = (string)fields[i].GetValue("type");
                string strFieldName = (string)fields[i].GetValue("name");
                //非空
                if (rowData.ContainsKey(strFieldName)
                                && rowData.GetValue(strFieldName) != null &&
                                !rowData.GetValue(strFieldName).ToString().Trim().Equals(""))
                {
                    // Null or blank values are left out entirely, so the database supplies its
                    // default or null for those columns.
                    columns.Append(strFieldName).Append(",");
                    columnsValues.Append(getFieldValueString(strFieldType,
                        rowData.GetValue(strFieldName))).Append(",");
                }
            }
            String strColumns = columns.ToString();
            if (strColumns.Length > 1)
            {
                // A length above 1 means at least one column followed the opening "("; the
                // trailing comma becomes ")".
                strColumns = strColumns.Substring(0, strColumns.Length - 1) + ")";
            }

            String strColumnsValues = columnsValues.ToString();
            if (strColumnsValues.Length > 1)
            {
                strColumnsValues = strColumnsValues.Substring(0, strColumnsValues.Length - 1) + ")";
            }

            // Example: "insert into T(id,name) values('5','a')".
            return "insert into " + tableName + strColumns + " values" + strColumnsValues;
        }

        /// <summary>
        /// Plain comma-separated field names in mapping order for the single-table query; no fields
        /// give an empty string.
        /// </summary>
        private string getSelectString(string tableName,
            UFDataRow[] fields)
        {
            System.Text.StringBuilder columns = new System.Text.StringBuilder("");
            //遍历单行
            for (int i = 0; i < fields.Length; i++)
            {
                string strFieldName = (string)fields[i].GetValue("name");
                columns.Append(strFieldName).Append(",");
            }
            String strColumns = columns.ToString();
            if (strColumns.Length > 0)
            {
                strColumns = strColumns.Substring(0, strColumns.Length - 1);
            }

            return strColumns;
        }

        /// <summary>
        /// 获取select 字符串
        /// </summary>
        /// <param name="tableAlias"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        private string getSelectStringWithJoin(string tableAlias,
            UFDataRow[] fields)
        {
            // Every column is qualified with an alias; a Ref field adds two entries, the linked
            // table's display field and the field's own id column.
            System.Text.StringBuilder columns = new System.Text.StringBuilder("");
            //遍历单行
            for (int i = 0; i < fields.Length; i++)
            {
                string strFieldType = (string)fields[i].GetValue("type");
                string strFieldName = (string)fields[i].GetValue("name");

                //去引用的关联表的记录的显示字段
                if (strFieldType.
                    Equals("Ref", StringComparison.CurrentCultureIgnoreCase))
                {
                    //如果是Ref，连接ref的对应对象，并且得到refDispField
                    string linkObject = (String)fields[i].GetValue("linkObject");
                    UFDataRow rowTableMappingTemp = DBMapping.getObjectToTableRow(linkObject);
                    //Ref记录型对象表
                    string fieldTableName = (string)rowTableMappingTemp.GetValue("mainTable");
                    // Computed with the same arguments getJoinString uses, so this alias matches a
                    // table that the join clause defines.
                    string fieldTableAlias = getRefTableAlias(tableAlias, fieldTableName, fields, i);

                    string refDispField = (String)fields[i].GetValue("refDispField");
                    columns.Append(fieldTableAlias).Append(".");
                    //别名处理
                    columns.Append(refDispField).Append(" ").Append(refDispField+strFieldName).Append(",");
                    columns.Append(tableAlias).Append(".");
                    columns.Append(strFieldName).Append(",");
                }
                else
                {
                    columns.Append(tableAlias).Append(".");
                    columns.Append(strFieldName).Append(",");
                }
            }
            String strColumns = columns.ToString();
            if (strColumns.Length > 0)
            {
                strColumns = strColumns.Substring(0, strColumns.Length - 1);
            }

            return strColumns;
        }

        /// <summary>
        /// Adds one left join per Ref field, matching the linked table's id to the main table's Ref
        /// column; a left join keeps main rows whose reference is null or matches nothing.
        /// </summary>
        private string getJoinString(string tableAlias,UFDataRow[] fields)
        {
            // Starts with a space so it can follow the main table alias directly.
            System.Text.StringBuilder joinSb = new StringBuilder(" ");
            //遍历单行
            for (int i = 0; i < fields.Length; i++)
            {
                string strFieldType = (string)fields[i].GetValue("type");
                string strFieldName = (string)fields[i].GetValue("name");

                //去引用的关联表的记录的显示字段
                if (strFieldType.Equals("Ref", StringComparison.CurrentCultureIgnoreCase))
                {
                    //left join
                    //如果是Ref，连接ref的对应对象，并且得到refDispField
                    string linkObject = (String)fields[i].GetValue("linkObject");
                    UFDataRow rowTableMappingTemp = DBMapping.getObjectToTableRow(linkObject);
                    //Ref记录型对象表
                    string fieldTableName = (string)rowTableMappingTemp.GetValue("mainTable");
                    string fieldTableAlias = getRefTableAlias(tableAlias, fieldTableName, fields, i);

                    //表格做连接方式来实现
                    joinSb.Append("\n left join ").
                        Append(fieldTableName).Append(" ").Append(fieldTableAlias).
                        Append(" on ").Append(fieldTableAlias).Append(".id=").Append(tableAlias).Append(".").Append(strFieldName);
                }
            }

            return joinSb.ToString();
        }

        /// <summary>
        /// 得到表格的别名
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private string getTableAlias(string tableName)
        {
            // The alias is the table name with a tb_ prefix, e.g. tb_Item.
            return "tb_" + tableName;
        }

        /// <summary>
        /// 得到Ref字段连接的表的别名，该表已在查询中(主表或前面Ref字段连接的表)时别名后加上字段名
        /// </summary>
        private string getRefTableAlias(string tableAlias, string fieldTableName, UFDataRow[] fields, int index)
        {
            // The bare tb_ alias goes to the first use of each table, and a later use gets the
            // field name appended. On main table Item, a Ref field parent linked to Item gets
            // tb_Itemparent; two Ref fields unit1 and unit2 linked to Unit get tb_Unit and
            // tb_Unitunit2.
            string fieldTableAlias = getTableAlias(fieldTableName);
            bool used = fieldTableAlias.Equals(tableAlias, StringComparison.CurrentCultureIgnoreCase);
            // Scans only the Ref fields before index and stops at the first clash, so the result
            // depends on field order and both the select and join builders must pass the same
            // array.
            for (int i = 0; i < index && !used; i++)
            {
                used = ((string)fields[i].GetValue("type")).Equals("Ref", StringComparison.CurrentCultureIgnoreCase)
                    && fieldTableAlias.Equals(getTableAlias(getRefTableName(fields[i])), StringComparison.CurrentCultureIgnoreCase);
            }
            // The comparisons ignore case, so table names that differ only in case also count as a
            // clash.
            return used ? fieldTableAlias + fields[index].GetValue("name") : fieldTableAlias;
        }

        private string getRefTableName(UFDataRow field)
        {
            // Resolves a Ref field's linked object to its main table through DBMapping.
            return (string)DBMapping.getObjectToTableRow((string)field.GetValue("linkObject")).GetValue("mainTable");
        }

        /// <summary>
        /// Each value is escaped and quoted, and the list is wrapped in parentheses: ["a","b'c"]
        /// gives "('a','b''c')", and an empty array gives an empty string.
        /// </summary>
        private string getInString(string[] values)
        {
            StringBuilder sb = new StringBuilder("");
            //遍历
            for (int i = 0; i < values.Length; i++)
            {
                sb.Append("'").Append(escapeSqlValue(values[i])).Append("',");
            }
            string inString = sb.ToString();
            if (inString.Length > 0)
            {
                inString = "(" + inString.Substring(0, inString.Length - 1) + ")";
            }
            return inString;
        }

        /// <summary>
        /// 转义字符串值中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string escapeSqlValue(object value)
        {
            // Doubles each single quote, so O'Brien becomes O''Brien; null becomes an empty
            // string, which callers then quote as ''.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 得到数据库的字段串
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getFieldValueString(string type,object value)
        {
            //单字符，字符串，句子原型
            //拼接'xxx'
            if (type.Equals("Text",StringComparison.CurrentCultureIgnoreCase))
            {
                // Text-like types, dates, Enum and Ref are quoted after escaping. Type names match
                // without regard to case, and a null type throws NullReferenceException at the
                // first Equals.
                return "'" + escapeSqlValue(value) + "'";
            }
            else if (type.Equals("LongText", StringComparison.CurrentCultureIgnoreCase))
            {
                return "'" + escapeSqlValue(value) + "'";
            }
            else if (type.Equals("BigText", StringComparison.CurrentCultureIgnoreCase))
            {
                return "'" + escapeSqlValue(value) + "'";
            }
            else if (type.Equals("Enum", StringComparison.CurrentCultureIgnoreCase))
            {
                return "'" + escapeSqlValue(value) + "'";
            }
            else if (type.Equals("LongDate", StringComparison.CurrentCultureIgnoreCase))
            {
                return "'" + escapeSqlValue(value) + "'";
            }
            else if (type.Equals("Date", StringComparison.CurrentCultureIgnoreCase))
            {
                return "'" + escapeSqlValue(value) + "'";
            }
            else if (type.Equals("Ref", StringComparison.CurrentCultureIgnoreCase))
            {
                return "'" + escapeSqlValue(value) + "'";
            }
            else if (type.Equals("Decimal", StringComparison.CurrentCultureIgnoreCase))
            {
                // Decimal, Int, Double and Bool go through getNumericValueString, which writes
                // them bare when they hold numbers.
                return getNumericValueString(value);
            }
            //整形
            else if (type.Equals("Int", StringComparison.CurrentCultureIgnoreCase))
            {
                return getNumericValueString(value);
            }
            else if (type.Equals("Double", StringComparison.CurrentCultureIgnoreCase))
            {
                return getNumericValueString(value);
            }
            //布尔
            else if (type.Equals("Bool", StringComparison.CurrentCultureIgnoreCase))
            {
                return getNumericValueString(value);
            }
            else
            {
                // Any other type name falls back to a quoted string.
                return "'" + escapeSqlValue(value) + "'";
            }
        }


        /// <summary>
        /// 得到数值/布尔字段的字段串，非数值文本按字符串值处理
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getNumericValueString(object value)
        {
            // Convert.GetTypeCode gives TypeCode.Empty for null, which skips the first two
            // branches; null then becomes "" and ends up as ''.
            TypeCode code = Convert.GetTypeCode(value);
            if (code == TypeCode.Boolean)
            {
                // Booleans are written as 1 or 0.
                return (bool)value ? "1" : "0";
            }
            // The range SByte through Decimal covers every integer and floating type and leaves
            // out Char, DateTime and String.
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
            {
                return "" + value;
            }
            string text = "" + value;
            double number;
            // Strings are parsed with the invariant culture, so "12.5" parses but "12,5" does not
            // and is quoted.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                bool numeric = true;
                foreach (char c in text)
                {
                    // double.TryParse also accepts symbols such as NaN or Infinity; this character
                    // check sends those to the quoted branch, while "3", "-1.5" or "2e3" stay
                    // bare.
                    if (!(char.IsDigit(c) || c == '.' || c == '+' || c == '-' || c == 'e' || c == 'E' || char.IsWhiteSpace(c)))
                    {
                        numeric = false;
                        break;
                    }
                }
                if (numeric)
                {
                    return text;
                }
            }
            // Non-numeric text such as "abc" or "true" is written as a quoted, escaped string.
            return "'" + escapeSqlValue(value) + "'";
        }

        /// <summary>
        /// 得到带有别名的条件语句
        /// 严格模式匹配
        /// </summary>
        /// <param name="rowData"></param>
        /// <returns></returns>
        private string getWhereSqlFromRowWithAlias(string objectName,
            UFDataRow rowData)
        {
            //得到对应Table的映射
            UFDataRow rowTableMapping = DBMapping.getObjectToTableRow(objectName);

            //单表的独立查询   
            string tableName = (string)rowTableMapping.GetValue("mainTable");
            // Same rule as getWhereSqlFromRow, but each column carries the tb_ alias to match the
            // join query of search(objectName, whereSql): name "a" and qty 3 on Item give
            // "tb_Item.name='a' and tb_Item.qty=3 ".
            string tableAlias=getTableAlias(tableName);

            //得到Object ==>Fields
            UFDataTable dtFields = DBMapping.getFields(objectName);
            UFDataRow[] rowFields = dtFields.getRowsArray();

            StringBuilder ret = new StringBuilder();
            //遍历单行
            for (int i = 0; i < rowFields.Length; i++)
            {
                string strFieldType = (string)rowFields[i].GetValue("type");
                string strFieldName = (string)rowFields[i].GetValue("name");

                //只考虑非空字段
                if (rowData.ContainsKey(strFieldName)
                                && rowData.GetValue(strFieldName) != null &&
                                !rowData.GetValue(strFieldName).ToString().Trim().Equals(""))
                {
                    ret.Append(tableAlias).Append(".").Append(strFieldName).Append("=").
                        Append(getFieldValueString(strFieldType, rowData.GetValue(strFieldName))).
                        Append(" and ");
                }
            }
            String whereString = ret.ToString();
            if (whereString.Length > 0)
            {
                whereString = whereString.Substring(0, whereString.Length - 4);
            }
            return whereString;
        }
        #endregion 辅助函数


        /// <summary>
        /// 会话连接
        /// </summary>
        public System.Data.Common.DbConnection Conn
        {
            // Returns the session's own connection, so closing or reopening it through this
            // property affects every later call on the session.
            get { return conn; }
        }

        /// <summary>
        /// 是否自动提交
        /// 对应自动提交和手动提交
        /// </summary>
        public bool AutoCommit
        {
            get { return autoCommit; }
            // Setting the flag neither starts nor ends a transaction; false only keeps the
            // connection open after each call, and true makes the next call close it.
            set { autoCommit = value; }
        }
    }
}
