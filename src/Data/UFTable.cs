/*
 * Pairs an ADO.NET DataTable of query results with its paging numbers; Count reads the DataTable's
 * row count, so it throws NullReferenceException while DataTable is unset.
 */
namespace Ufida.T.EAP.Data
{
    /// <summary>
    /// 查询结果表及其分页信息
    /// </summary>
    public class UFTable
    {
        public System.Data.DataTable DataTable;
        public PagePara PagePara;

        public int Count
        {
            get { return DataTable.Rows.Count; }
        }
    }

    /// <summary>
    /// 分页信息
    /// </summary>
    public class PagePara
    {
        public int PerPageSize;
        public int TotalCount;
        public int TotalPageNum;
        public int CurrentPageNum;
    }
}
