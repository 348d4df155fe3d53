/*
 * Keys data tables by object name in the order added, ignoring case. AddDataTable throws on a name
 * already present in any case, GetDataTable gives null for an unknown one, and Keys copies the
 * names into a new array.
 */
using System;
using System.Collections.Specialized;

namespace Ufida.T.EAP.Data
{
    /// <summary>
    /// 对象名到数据表的集合，按加入的顺序
    /// </summary>
    public class UFDataSet
    {
        private OrderedDictionary tables = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

        public void AddDataTable(string objectName, UFDataTable table)
        {
            tables.Add(objectName, table);
        }

        public UFDataTable GetDataTable(string objectName)
        {
            return (UFDataTable)tables[objectName];
        }

        public string[] Keys
        {
            get
            {
                string[] keys = new string[tables.Count];
                tables.Keys.CopyTo(keys, 0);
                return keys;
            }
        }
    }
}
