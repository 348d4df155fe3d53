/*
 * Plain data holders for a database object, a table with its columns as a DataTable or as
 * DBColumnInfo entries, and one column; the last three are marked Serializable.
 */
using System;
using Ufida.T.EAP.Data;
using System.Data;

namespace Ufida.T.EAP.Dal
{
    public class DbSysInformation
    {
        /// <summary>
        /// Starts as an empty string, so ToString returns "" rather than null until Name is set.
        /// </summary>
        public string Name = "";
        public int ID;
        public string Owner;
        public DateTime TimeCreated;

      

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class DBTableDetailEx
    {
        public string TableName;
        public string TableDescription;
        public System.Data.DataTable dtColumns;
    }

    [Serializable]
    public class DBTableDetail
    {
        public string TableName;
        public DBColumnInfo[] Columns;

    }

    [Serializable]
    public class DBColumnInfo
    {
        public string ColumnName;
        public string Description;
        public string ColumnType;
        public int Length;
        public bool IsAutoID;
        public bool AllowNull;
        public string DefaultValue;
        public bool IsPkey = false;
    }

}
