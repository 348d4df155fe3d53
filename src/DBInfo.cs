/*
 * Holds one data source's settings, as DBConnectionFactory reads them from DataSource.config.
 */
using Ufida.T.EAP.Dict;

namespace Ufida.T.EAP.Dal
{
    /// <summary>
    /// 数据源信息
    /// </summary>
    public class DBInfo
    {
        public DBType DbType;
        public string Server;
        public string DbName;
        public string User;
        public string Password;
    }
}
