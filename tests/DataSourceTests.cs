/*
 * xUnit tests against the "default" data source. They check DataSourceHelper's register in
 * i_datasource: add, list, pick by number, update, delete, and refusal of a second source on a
 * taken server and database. They also check its server lookups, which answer only for MSSQL, and
 * DbHelper's helpers, which use a static connection string, up to saving a card view twice.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ufida.T.EAP.Dal;
using Ufida.T.EAP.Dict;
using Ufida.T.EAP.ErrorInfo;
using Ufida.T.EAP.SystemObject;
using Xunit;

public class DataSourceTests
{
    static readonly DBInfo info = (DBInfo)DBConnectionFactory.DBInfos["default"];
    readonly DataSourceHelper helper = new DataSourceHelper();

    [Fact]
    public void RegisterOfDataSources()
    {
        Db.run("delete from i_datasource");
        // On an empty table getDbStrs gives null, not an empty array.
        Assert.Null(helper.getDbStrs(null));
        helper.addDb("A1", "Main", 1, "srv", "crm", "u", "p");
        helper.addDb("B2", "O'Neil", 2, "srv", "erp", "u", "p");
        // Each source is listed as its fields joined by "||" in addDb's order, ending with two
        // empty fields; a name with a quote, O'Neil, is stored and listed whole.
        Assert.Equal(new[] { "A1||Main||1||srv||crm||u||p||||", "B2||O'Neil||2||srv||erp||u||p||||" }, helper.getDbStrs(null));
        // The argument keeps the sources whose number, addDb's third value, matches; null keeps
        // all.
        Assert.Equal(new[] { "B2||O'Neil||2||srv||erp||u||p||||" }, helper.getDbStrs("2"));

        // updateDb finds the source by its first value and replaces the rest, so A1 now has number
        // 3.
        helper.updateDb("A1", "Renamed", 3, "srv2", "crm2", "u2", "p2");
        Assert.Equal(new[] { "A1||Renamed||3||srv2||crm2||u2||p2||||" }, helper.getDbStrs("3"));
        helper.delDb("B2");
        Assert.Null(helper.getDbStrs("2"));
    }

    [Fact]
    public void SourceOnATakenServerAndDatabaseIsRefused()
    {
        helper.addDb("C3", "First", 1, "srv3", "db3", "u", "p");
        // Assert.Throws asks for exactly Exception, not a subclass; the count after it shows the
        // refused source added no row.
        Assert.Throws<Exception>(() => helper.addDb("D4", "Second", 1, "srv3", "db3", "u", "p"));
        Assert.Equal(1, DBSessionFactory.getDBSession().getCount("i_datasource", "server='srv3'"));
    }

    [Fact]
    public void LookIntoTheServer()
    {
        // A working login gives true, while a wrong password throws DBConnError rather than giving
        // false.
        Assert.True(helper.testDb(DBType.MSSQL, info.Server, info.DbName, info.User, info.Password));
        Assert.Throws<DBConnError>(() => helper.testDb(DBType.MSSQL, info.Server, info.DbName, info.User, "wrong"));
        Assert.Contains("i_datasource", helper.getDataBaseTables(DBType.MSSQL, info.Server, info.DbName, info.User, info.Password));
        Assert.Contains(info.DbName, helper.getServerDbs(DBType.MSSQL, info.Server, info.User, info.Password));
        // Column names come back in no set order, so they are sorted before comparing.
        string[] columns = helper.getTableColumns(DBType.MSSQL, info.Server, info.DbName, info.User, info.Password, "crm_employee");
        Assert.Equal(new[] { "id450", "iddepartment450" }, columns.OrderBy(c => c));
        // getTableColumns answers the same wrong password with null, not an exception.
        Assert.Null(helper.getTableColumns(DBType.MSSQL, info.Server, info.DbName, info.User, "wrong", "crm_employee"));

        // only MSSQL is looked into
        Assert.False(helper.testDb(DBType.Oracle, info.Server, info.DbName, info.User, info.Password));
        Assert.Null(helper.getDataBaseTables(DBType.MySQL, info.Server, info.DbName, info.User, info.Password));
        Assert.Null(helper.getServerDbs(DBType.PostgreSQL, info.Server, info.User, info.Password));
        Assert.Null(helper.getTableColumns(DBType.Oracle, info.Server, info.DbName, info.User, info.Password, "crm_employee"));
    }

    [Fact]
    public void DirectHelpersOnTheConnectionString()
    {
        // DbHelper reads a static connection string, so each test that uses it sets it first.
        DbHelper.ConnectionString = DBConnectionFactory.getConnectionString("default");
        Db.run("delete from Sys_VO", "insert into Sys_VO (Name) values ('Customer'); insert into Sys_VO (Name) values ('Order')");
        Assert.Equal(new[] { "Customer", "Order" }, DbHelper.GetObjects().Cast<string>().OrderBy(n => n));
        Assert.Equal("Order", DbHelper.getValue("select Name from Sys_VO where Name like 'O%'"));
        // A query with no row gives null; DBNull.Value would fail Assert.Null.
        Assert.Null(DbHelper.getValue("select Name from Sys_VO where 1=0"));
        Assert.Equal(new object[] { "Customer", "Order" }, DbHelper.getArrayList("select Name from Sys_VO order by Name").Cast<object>());
        Assert.Equal(2, DbHelper.getDataTable("select * from Sys_VO").Rows.Count);
        SqlConnection conn = DbHelper.getConnection();
        Assert.Equal(ConnectionState.Open, conn.State);
        conn.Close();
    }

    [Fact]
    public void CardSavedTwiceKeepsOnlyTheSecondSavesControls()
    {
        DbHelper.ConnectionString = DBConnectionFactory.getConnectionString("default");
        // The quote in card'1 is kept in the stored name, so the checks double it in their SQL:
        // 'card''1'.
        CardInfo card = new CardInfo { ViewID = "card'1", VO = "Customer" };
        card.Controls.Add(new ControlInfo { CardName = "card'1", Name = "a", ColSize = 2, RowSize = 1 });
        card.Controls.Add(new ControlInfo { CardName = "card'1", Name = "b", ColSize = 2, RowSize = 1 });
        DbHelper.SaveView(card);
        card.VO = "Order";
        card.Controls.RemoveAt(0);
        // The second save replaces the first save's Sys_Card row and controls rather than adding
        // to them.
        DbHelper.SaveView(card);

        Assert.Equal("Order", DbHelper.getValue("select VO from Sys_Card where name='card''1'"));
        Assert.Equal(1, DBSessionFactory.getDBSession().getCount("Sys_Card", "name='card''1'"));
        DataTable controls = DbHelper.getDataTable("select SerialNum, name, colsize from Sys_CardControl where CardName='card''1'");
        // The one control left, b, has SerialNum 1 though it was second in the first save, so
        // numbering follows the current list.
        Assert.Equal(new object[] { 1, "b", 2 }, controls.Rows.Cast<DataRow>().Single().ItemArray);

        // A 101-character Title makes SaveView throw, and control b from the earlier save is still
        // stored afterwards.
        card.Controls[0].Title = new string('t', 101);
        Assert.ThrowsAny<Exception>(() => DbHelper.SaveView(card));
        Assert.Equal("b", DbHelper.getValue("select name from Sys_CardControl where CardName='card''1'"));
    }
}
