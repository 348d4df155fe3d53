/*
 * Plain holders for a thread's connections and transactions, one ConnTranPair per data source
 * name; a ConnTransCollection starts not expired and with an empty list.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Ufida.T.EAP.Aop.Transcation
{
    /// <summary>
    /// 数据源的连接和事务
    /// </summary>
    public class ConnTranPair
    {
        public string DsName;
        public DbConnection Conn;
        public DbTransaction Tran;
    }

    /// <summary>
    /// 线程的连接和事务，保存在线程的数据槽 "c_o_n_n_trans" 里
    /// </summary>
    public class ConnTransCollection
    {
        public bool expired = false;
        public List<ConnTranPair> items = new List<ConnTranPair>();
    }
}
