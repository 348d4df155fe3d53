/*
 * Clears i_log and inserts ids 1 to 5 inside one transaction on a DBSession, then commits and
 * closes it. It then reads the rows back on sessions taken again from DBSessionFactory: a search
 * printed row by row, and findTableFirst's first page of the ids above 1, printed with its total
 * row and page counts.
 */
using System;
using System.Data;
using Ufida.T.EAP.Dal;
using Ufida.T.EAP.Data;

// 示例: 在数据源 "default" 上写入几行，再用查询和分页查询读回
public class Program
{
    public static void Main(string[] args)
    {
        DBSession session = DBSessionFactory.getDBSession();
        session.beginTransaction();
        session.executeNonQuery("delete from i_log");
        for (int id = 1; id <= 5; id++)
            session.executeNonQuery("insert into i_log (id) values (@id)", new IDataParameter[] { SqlHelper.getParameter("@id", id) });
        session.commit();
        session.close();

        UFDataTable rows = DBSessionFactory.getDBSession().search("select id from i_log order by id");
        for (int i = 0; i < rows.Count; i++)
            Console.WriteLine("row: id=" + rows[i]["id"]);

        UFTable page = DBSessionFactory.getDBSession().findTableFirst("select id from i_log where id > 1", 2);
        Console.WriteLine("first page of " + page.PagePara.TotalCount + " rows, " + page.PagePara.TotalPageNum + " pages:");
        foreach (DataRow row in page.DataTable.Rows)
            Console.WriteLine("page row: id=" + row["id"]);
    }
}
