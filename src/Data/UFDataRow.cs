/*
 * Keeps a row's fields in an OrderedDictionary, so values come back by name or by the position
 * they were added in. Each row also carries a RowStatus, UNCHANGED at first, and a Guid string
 * fixed when the row is built.
 */
using System;
using System.Collections.Specialized;

namespace Ufida.T.EAP.Data
{
    /// <summary>
    /// 数据行: 按加入的顺序保存字段名和值
    /// </summary>
    public class UFDataRow
    {
        private OrderedDictionary values;
        private RowStatus rowStatus = RowStatus.UNCHANGED;
        private string rowIndentify = Guid.NewGuid().ToString();

        /// <param name="ignoreCase">字段名是否不区分大小写</param>
        public UFDataRow(bool ignoreCase)
        {
            values = new OrderedDictionary(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public void Add(string name, object value)
        {
            // Add throws ArgumentException for a name already present under the row's case rule,
            // whereas SetValue replaces the value.
            values.Add(name, value);
        }

        /// <summary>
        /// 设置字段的值，字段不存在时加入
        /// </summary>
        public void SetValue(string name, object value)
        {
            values[name] = value;
        }

        public bool ContainsKey(string name)
        {
            return values.Contains(name);
        }

        /// <summary>
        /// 字段的值，字段不存在时为null
        /// </summary>
        public object GetValue(string name)
        {
            return values[name];
        }

        public object GetValue(int index)
        {
            // Positions follow the order of Add, or of SetValue on a new name; an index out of
            // range throws ArgumentOutOfRangeException.
            return values[index];
        }

        public object this[string name]
        {
            get { return GetValue(name); }
        }

        /// <summary>
        /// 行状态，新行为未修改
        /// </summary>
        public RowStatus RowStatus
        {
            get { return rowStatus; }
            set { rowStatus = value; }
        }

        /// <summary>
        /// 行的唯一标识(Guid)，新增没有id的行时作为id
        /// </summary>
        public string RowIndentify
        {
            get { return rowIndentify; }
        }
    }
}
