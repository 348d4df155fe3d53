/*
 * Keeps UFDataRow objects in a List in the order added. The array and list methods build new
 * collections on each call, but these hold the same row objects, so changing a row through them
 * changes the table's row.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ufida.T.EAP.Data
{
    /// <summary>
    /// 数据行的集合
    /// </summary>
    public class UFDataTable
    {
        private List<UFDataRow> rows = new List<UFDataRow>();

        public void AddRow(UFDataRow row)
        {
            rows.Add(row);
        }

        public int Count
        {
            get { return rows.Count; }
        }

        public UFDataRow this[int index]
        {
            get { return rows[index]; }
        }

        public UFDataRow[] getRowsArray()
        {
            return rows.ToArray();
        }

        /// <summary>
        /// 返回行的副本
        /// </summary>
        public IList getRows()
        {
            return new ArrayList(rows);
        }

        /// <summary>
        /// 新增、修改和删除状态的行
        /// </summary>
        public UFDataRow[] GetChangedRowsArray()
        {
            // Order is kept: rows with status INSERT, UNCHANGED and DELETE give the first and the
            // third.
            return rows.FindAll(delegate(UFDataRow row) { return row.RowStatus != RowStatus.UNCHANGED; }).ToArray();
        }
    }
}
