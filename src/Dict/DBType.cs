namespace Ufida.T.EAP.Dict
{
    /// <summary>
    /// 数据库类型，MSSQL 与 SQLServer 是同一个值
    /// </summary>
    public enum DBType
    {
        SQLServer,
        Oracle,
        MySQL,
        PostgreSQL,
        MSSQL = SQLServer
    }
}
