/*
 * Exercises sessions from DBSessionFactory against the "default" data source: the ways of getting
 * one, the query forms, paging, parameterized and image statements, and explicit transactions.
 * Most calls take a fresh session. The transaction test keeps one session to show that the
 * connection stays open only while a transaction is open.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Ufida.T.EAP.Aop.Session;
using Ufida.T.EAP.Dal;
using Ufida.T.EAP.Data;
using Ufida.T.EAP.Dict;
using Ufida.T.EAP.ErrorInfo;
using Xunit;

public class SessionTests
{
    [Fact]
    public void SessionOfEachForm()
    {
        DBInfo info = (DBInfo)DBConnectionFactory.DBInfos["default"];
        // These are the four ways of getting a session, and each is expected to reach the same
        // database as "default".
        DBSession[] sessions = {
            DBSessionFactory.getDBSession(),
            DBSessionFactory.getDBSession("default"),
            DBSessionFactory.getDBSession(DBType.SQLServer, info.Server, info.DbName, info.User, info.Password),
            DBSessionFactory.getUserCtrlTranSession()
        };
        foreach (DBSession session in sessions)
            Assert.Equal(info.DbName, session.Conn.Database);
        // Asking for DBType.Oracle with the same settings gives null rather than a session.
        Assert.Null(DBSessionFactory.getDBSession(DBType.Oracle, info.Server, info.DbName, info.User, info.Password));

        // An unregistered data source name is expected to raise DBConnError naming it.
        Assert.Contains("nowhere", Assert.Throws<DBConnError>(() => DBSessionFactory.getDBSession("nowhere")).Message);
        UserSession user = new UserSession();
        SessionManager.setSession(user);
        try
        {
            // a user session without a data source has expired
            Assert.Throws<DataSourceError>(() => DBSessionFactory.getDBSession());
            // Once the user session names a data source, both getDBSession and
            // getUserCtrlTranSession use that name. Since "userDs" is not registered, each error
            // is expected to mention it.
            user.setAttribute("dsName", "userDs");
            Assert.Contains("userDs", Assert.Throws<DBConnError>(() => DBSessionFactory.getDBSession()).Message);
            Assert.Contains("userDs", Assert.Throws<DBConnError>(() => DBSessionFactory.getUserCtrlTranSession()).Message);
        }
        finally
        {
            SessionManager.setSession(null);
        }
    }

    [Fact]
    public void QueriesThroughASession()
    {
        Db.run("drop table if exists t_query", "create table t_query (id int, name varchar(20))",
            "insert into t_query values (1, 'a'); insert into t_query values (2, null)");

        // find returns one IList per row, with values in select order. The null name in row 2
        // comes back as DBNull.Value.
        IList rows = DBSessionFactory.getDBSession().find("select id, name from t_query order by id");
        Assert.Equal(new object[] { 1, "a" }, ((IList)rows[0]).Cast<object>());
        Assert.Equal(new object[] { 2, DBNull.Value }, ((IList)rows[1]).Cast<object>());
        Assert.Equal(2, DBSessionFactory.getDBSession().findDataTable("select id from t_query").Rows.Count);
        Assert.Equal("a", DBSessionFactory.getDBSession().findTable("select name from t_query where id=1").DataTable.Rows[0][0]);

        // search returns a UFDataTable whose rows are keyed by column name, read here as "NAME".
        // For row 2, whose name is null, the test expects no "name" key.
        UFDataTable table = DBSessionFactory.getDBSession().search("select id, name from t_query order by id");
        Assert.Equal("a", table[0]["NAME"]);
        Assert.False(table[1].ContainsKey("name"));
        Assert.Equal(1, DBSessionFactory.getDBSession().getCount("t_query", "name is not null"));

        // TableFieldInfo gives one row per column, with ColumnName in table order.
        DataTable layout = DBSessionFactory.getDBSession().TableFieldInfo("t_query");
        Assert.Equal(new[] { "id", "name" }, layout.Rows.Cast<DataRow>().Select(r => (string)r["ColumnName"]));
    }

    [Fact]
    public void PagesOfAQuery()
    {
        Db.run("drop table if exists t_page", "create table t_page (id int)",
            "insert into t_page values (1); insert into t_page values (2); insert into t_page values (3); " +
            "insert into t_page values (4); insert into t_page values (5)");

        // With five rows and a page size of 2 the expected totals are 5 rows and 3 pages, since
        // 5/2 rounds up to 3. The first page is numbered 0.
        UFTable first = DBSessionFactory.getDBSession().findTableFirst("select id from t_page where id > 0", 2);
        Assert.Equal(2, first.Count);
        Assert.Equal(new[] { 2, 5, 3, 0 }, new[] { first.PagePara.PerPageSize, first.PagePara.TotalCount,
            first.PagePara.TotalPageNum, first.PagePara.CurrentPageNum });
        // Page numbers start at 0, so page 1 of size 2 holds the third and fourth rows, 3 and 4.
        UFTable second = DBSessionFactory.getDBSession().findTableBatch("select id from t_page order by id", 1, 2);
        Assert.Equal(new object[] { 3, 4 }, second.DataTable.Rows.Cast<DataRow>().Select(r => r[0]));

        // findBatchFirst returns the first page's rows and then the total count.
        object[] firstList = DBSessionFactory.getDBSession().findBatchFirst("select id from t_page order by id", 2);
        Assert.Equal(2, ((IList)firstList[0]).Count);
        Assert.Equal(5, firstList[1]);
        // Page 2 of size 2 holds only the fifth row, so the result has one row whose first value
        // is 5.
        IList third = DBSessionFactory.getDBSession().findBatch("select id from t_page order by id", 2, 2);
        Assert.Equal(5, ((IList)third[0])[0]);
        Assert.Single(third);

        Db.run("insert into t_page values (5)");
        // The total of 2 shows that the count is taken over the distinct result {4, 5}, not over
        // the three raw rows above 3.
        UFTable distinct = DBSessionFactory.getDBSession().findTableFirst("select distinct id from t_page where id > 3", 5);
        Assert.Equal(2, distinct.PagePara.TotalCount);
        Assert.Equal(2, distinct.Count);
    }

    [Fact]
    public void StatementsWithParametersAndAnImage()
    {
        Db.run("drop table if exists t_exec", "create table t_exec (id int, name varchar(20), data bytea)");
        // execute reports success as true. executeNonQuery returns the number of rows affected.
        Assert.True(DBSessionFactory.getDBSession().execute("insert into t_exec (id) values (1)"));
        Assert.Equal(1, DBSessionFactory.getDBSession().executeNonQuery("update t_exec set name='a' where id=1"));
        // a parameter goes with its statement only, so the next session can take it again
        IDataParameter[] name = { SqlHelper.getParameter("@name", "O'Brien") };
        // The same parameter array is passed to two sessions, which works only if each statement
        // releases it afterwards.
        Assert.Equal(1, DBSessionFactory.getDBSession().executeNonQuery("insert into t_exec (id, name) values (2, @name)", name));
        Assert.Equal(1, DBSessionFactory.getDBSession().executeNonQuery("update t_exec set name=@name where id=1", name));
        byte[] image = { 0, 1, 2, 255 };
        // The parameter name is passed without the "@" that the statement uses.
        Assert.Equal(1, DBSessionFactory.getDBSession().executeNonQueryWithImage("update t_exec set data=@data where id=2", "data", image));

        // each call of a session in a transaction binds its own parameters
        DBSession session = DBSessionFactory.getDBSession();
        session.beginTransaction();
        session.executeNonQuery("insert into t_exec (id) values (@id)", new IDataParameter[] { SqlHelper.getParameter("@id", 3) });
        session.executeNonQuery("insert into t_exec (id) values (@id)", new IDataParameter[] { SqlHelper.getParameter("@id", 4) });
        session.commit();
        session.close();
        Assert.Equal(1, DBSessionFactory.getDBSession().getCount("t_exec", "id=4"));

        Assert.Equal("O'Brien", Db.value("select name from t_exec where id=2"));
        Assert.Equal(image, Db.value("select data from t_exec where id=2"));
    }

    [Fact]
    public void TransactionsOnASession()
    {
        Db.run("drop table if exists t_tran", "create table t_tran (id int)");
        DBSession session = DBSessionFactory.getDBSession();
        // The rolled-back insert of 1 is gone, so only the committed 2 is counted below.
        session.beginTransaction();
        session.executeNonQuery("insert into t_tran values (1)");
        session.rollback();
        session.beginTransaction(IsolationLevel.Serializable);
        session.executeNonQuery("insert into t_tran values (2)");
        // While a transaction is open, the connection stays open between calls.
        Assert.Equal(ConnectionState.Open, session.Conn.State);
        session.commit();
        session.endTransaction();
        Assert.Equal(1, session.getCount("t_tran", "1=1"));
        Assert.Equal(2, Db.value("select id from t_tran"));

        // without a transaction each call closes the connection, and openConn opens it again
        Assert.Equal(ConnectionState.Closed, session.Conn.State);
        // openConn opens the connection, but getCount closes it again, as the next assertion
        // shows.
        session.openConn();
        Assert.Equal(1, session.getCount("t_tran", "id=2"));
        Assert.Equal(ConnectionState.Closed, session.Conn.State);
    }

    [Fact]
    public void TimedPagingRunOnTheLog()
    {
        // i_log is given three rows before Test.Go runs.
        Db.run("delete from i_log", "insert into i_log values (1); insert into i_log values (2); insert into i_log values (3)");
        string[] lines = Db.printed(() => Test.Go(new string[0])).Trim().Split('\n').Select(l => l.Trim()).ToArray();
        // Six lines are expected. The first begins with "find list first use: " and the last two
        // are "3" and "0".
        Assert.Equal(6, lines.Length);
        Assert.StartsWith("find list first use: ", lines[0]);
        Assert.Equal(new[] { "3", "0" }, lines.Skip(4));
    }
}
