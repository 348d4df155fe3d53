using Ufida.T.EAP.Data;
using System.Data;
using System.Data.Common;

namespace Ufida.T.EAP.Dal
{
    /// <summary>
    /// The connection is exposed only as the provider-neutral DbConnection and parameters are typed
    /// as IDataParameter, so callers can stay independent of the DataBaseType in use.
    /// </summary>
    public interface DBSession
    {
        #region ===============Query-QueryStatement-查询语句前无Select且只查询一个表=================

        /// <summary>
        /// 查询实体对象集合
        /// </summary>
        /// <param name="sql">查询条件</param>
        System.Collections.IList find(string sql);

        /// <summary>
        /// 查询
        /// </summary>
        System.Data.DataTable findDataTable(string sql);

        /// <summary>
        /// 根据查询条件返回UFTable
        /// </summary>
        /// <param name="sql">查询条件</param>
        /// <returns>UFTable</returns>
        UFTable findTable(string sql);

        /// <summary>
        /// 查询第一页数据
        /// </summary>
        /// <param name="sql">查询sql</param>
        /// <param name="pageSize">每页的行数</param>
        /// <returns>第一页数据库</returns>
        UFTable findTableFirst(string sql, int pageSize);

        /// <summary>
        /// 查询某页数据
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="page">页标</param>
        /// <param name="pageSize">每页的行数</param>
        /// <returns>UFTable</returns>
        UFTable findTableBatch(string sql, int page, int pageSize);

        /// <summary>
        /// response first page
        /// </summary>
        /// <param name="sql">query sentence</param>
        /// <param name="pageSize">how many line for one page</param>
        /// <returns>response</returns>
        object[] findBatchFirst(string sql, int pageSize);

        /// <summary>
        /// response some page
        /// </summary>
        /// <param name="sql">query sentence</param>
        /// <param name="page">page indication</param>
        /// <param name="pageSize">how many line per page</param>
        /// <returns>response</returns>
        System.Collections.IList findBatch(string sql, int page, int pageSize);

        #endregion=============================find===================================

        #region Query The Data
        /// <summary>
        /// 按照主键查询实体
        /// </summary>
        /// <param name="objectName">实体名称</param>
        /// <param name="key">主键值</param>
        /// <returns>UFDataRow</returns>
        UFDataRow searchByPrimaryKey(string objectName, string key);

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="sql">查询语句</param>
        UFDataTable search(string sql);

        /// <summary>
        /// 查询表中数据的行数
        /// </summary>
        /// <param name="tableName">表名</param>
        int getCount(string tableName, string whereSql);

        /// <summary>
        /// 在pureCloud中查询实体
        /// </summary>
        /// <param name="objectName">实体名称</param>
        /// <param name="whereSql">查询IO中查询语句的语句或条件表达式</param>
        /// 如果whereSql以where开头则用根据查询语句来查询数据，否则视为是查询条件表达式
        UFDataTable search(string objectName, string whereSql);

        /// <summary>
        /// 在pureCloud中按照rowData的对象，查询符合条件的数据
        /// </summary>
        /// <param name="objectName">实体名</param>
        /// <param name="rowData">UFDataRow</param>
        UFDataTable search(string objectName, UFDataRow rowData);
        #endregion

        #region DataBase Basic
        /// <summary>
        /// 查询表的字段
        /// 可根据此信息在PRM中创建一个实体，使得PRM中的实体和数据库中的表一致
        /// </summary>
        /// <param name="tableName">表名</param>
        System.Data.DataTable TableFieldInfo(string tableName);
        #endregion

        /// <summary>
        /// 执行一条SQL语句，如果第一个语句是Select的则返回true，否则返回false
        /// </summary>
        /// <param name="sql">SQl语句可以有一条或者多条</param>
        bool execute(string sql);

        /// <summary>
        /// 执行修改、删除或者新增
        /// </summary>
        int executeNonQuery(string sql);

        /// <summary>
        /// 不建议使用此方法
        /// </summary>
        int executeNonQuery(string sql, IDataParameter[] parameters);

        /// <summary>
        /// 执行Sql语句，向数据库中插入一张图片
        /// </summary>
        /// <param name="sqlString">sql语句</param>
        /// <param name="blogField">Blog类型字段的名称</param>
        /// <param name="bytes">要插入的图片的二进制描述</param>
        int executeNonQueryWithImage(string sqlString, string blogField, byte[] bytes);

        /// <summary>
        /// 不建议使用此方法
        /// </summary>
        bool executeNonQuery(UFDataSet dataSet);

        /// <summary>
        /// 不建议使用此方法
        /// </summary>
        bool executeNonQuery(string objectName, UFDataTable dataTable);

        /// <summary>
        /// 不建议使用此方法
        /// </summary>
        bool executeNonQuery(string objectName, UFDataRow dataRow);

        #region 事务的操作
        /// <summary>
        /// Begin DB Transaction, if database user can't invoke this method.
        /// However, internal code should do it.
        /// </summary>
        void beginTransaction();

        /// <summary>
        /// 开启事务
        /// </summary>
        /// <param name="level">事务级别</param>
        void beginTransaction(System.Data.IsolationLevel level);

        /// <summary>
        /// 结束事务，将调用者在同一个连接上面执行的所有SQL语句放到一个事务之内，并做相应的提交或者回滚操作
        /// </summary>
        void endTransaction();

        /// <summary>
        /// 提交事务
        /// </summary>
        void commit();

        /// <summary>
        /// 回滚事务
        /// </summary>
        void rollback();

        #endregion

        /// <summary>
        /// 数据库连接
        /// </summary>
        DbConnection Conn { get; }

        /// <summary>
        /// 打开和数据库之间的连接
        /// </summary>
        void openConn();

        /// <summary>
        /// 关闭连接，释放它占用的资源
        /// </summary>
        void close();
    }
}
