/*
 * Tests how database sessions behave inside a service method, which is marked by a ServiceMethod
 * in the thread's named slot. runService installs that ServiceMethod, runs a body and returns the
 * ConnTransCollection that the sessions left in the second slot. It then clears both slots. The
 * test is then the owner of each pair and must commit or roll back its transaction and close its
 * connection. insertInTwoSessions checks that two sessions share one connection and that
 * committing through a session leaves the work pending. Other tests check that a second data
 * source is refused under AutoTran.简单事务 and that UserDataPower filters by the user's Sys_userdata
 * row.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Ufida.T.EAP.Aop.Imp;
using Ufida.T.EAP.Aop.Session;
using Ufida.T.EAP.Aop.Transcation;
using Ufida.T.EAP.Dal;
using Ufida.T.EAP.Dal.Imp;
using Ufida.T.EAP.ErrorInfo;
using Ufida.T.EAP.Interface.login;
using Xunit;

public class ServiceMethodTests
{
    /// <summary>
    /// Runs body as the caller of a service method does: its ServiceMethod in the thread's slot,
    /// and hands back the connections and transactions that its sessions kept on the thread.
    /// </summary>
    static ConnTransCollection runService(AutoTran autoTran, Action body)
    {
        // Both slots are looked up by name, so the code under test on this thread reads and writes
        // the same slots.
        LocalDataStoreSlot method = Thread.GetNamedDataSlot("s_m_Attribute");
        LocalDataStoreSlot trans = Thread.GetNamedDataSlot("c_o_n_n_trans");
        Thread.SetData(method, new ServiceMethod { AutoTran = autoTran });
        try
        {
            body();
            // The collection is read before the finally block clears the slot. If body throws,
            // nothing is returned, but both slots are still cleared.
            return (ConnTransCollection)Thread.GetData(trans);
        }
        finally
        {
            // Clearing both slots keeps a later test on this thread from inheriting a service
            // method or a stale collection.
            Thread.SetData(method, null);
            Thread.SetData(trans, null);
        }
    }

    static void insertInTwoSessions(params int[] ids)
    {
        // Both sessions are taken inside the same service method, so the factory is expected to
        // hand each one the method's connection.
        DBSession[] sessions = { DBSessionFactory.getDBSession(), DBSessionFactory.getDBSession() };
        Assert.IsType<SqlAutoTranSessionImp>(sessions[0]);
        Assert.Same(sessions[0].Conn, sessions[1].Conn);
        // one parameter goes with each statement in turn, whichever session runs it
        IDataParameter id = SqlHelper.getParameter("@id", 0);
        // With i % 2 the statements alternate between the sessions. For ids 1, 2, 3 they run on
        // sessions 0, 1 and 0.
        for (int i = 0; i < ids.Length; i++)
        {
            id.Value = ids[i];
            sessions[i % 2].executeNonQuery("insert into t_service values (@id)", new IDataParameter[] { id });
        }
        // the caller that ran the method owns the transaction
        sessions[0].commit();
        // The query below runs on the other session after this close. It still sees the
        // uncommitted rows because the connection is shared.
        sessions[0].close();
        // The rows come back sorted by id, so callers must pass ids in ascending order. For ids 1,
        // 2, 3 the query ends with "in (1, 2, 3) order by id".
        Assert.Equal(ids, sessions[1].find("select id from t_service where id in (" + string.Join(", ", ids) + ") order by id")
            .Cast<System.Collections.IList>().Select(r => (int)r[0]));
    }

    [Fact]
    public void SessionsInsideAServiceMethod()
    {
        Db.run("drop table if exists t_service", "create table t_service (id int)");
        // The next assertion expects no row to be visible yet, so the commit inside the body did
        // not end the transaction. Single also asserts that the method left exactly one
        // connection–transaction pair.
        ConnTransCollection committed = runService(AutoTran.简单事务, () => insertInTwoSessions(1, 2, 3));
        Assert.Null(Db.value("select id from t_service"));
        committed.items.Single().Tran.Commit();
        committed.items[0].Conn.Close();
        // Ids 4 and 5 are rolled back by the caller, so only 1, 2 and 3 remain and the count below
        // is 3.
        ConnTransCollection rolledBack = runService(AutoTran.简单事务, () => insertInTwoSessions(4, 5));
        rolledBack.items.Single().Tran.Rollback();
        rolledBack.items[0].Conn.Close();
        Assert.Equal(3, DBSessionFactory.getDBSession().getCount("t_service", "1=1"));

        runService(AutoTran.自动事务, () =>
        {
            // Under AutoTran.自动事务 the factory returns a SqlDBSessionImp with AutoCommit off. Its
            // connection stays open after a statement until close is called.
            SqlDBSessionImp session = Assert.IsType<SqlDBSessionImp>(DBSessionFactory.getDBSession());
            Assert.False(session.AutoCommit);
            session.executeNonQuery("insert into t_service values (6)");
            Assert.Equal(ConnectionState.Open, session.Conn.State);
            session.close();
        });

        // a call that gets a session of its own closes it
        int open = connections();
        runService(AutoTran.自动事务, () =>
        {
            new DataSourceHelper().getDbStrs(null);
            new DataSourceHelper().getDbStrs(null);
        });
        // The check uses <= rather than == so that connections other processes drop meanwhile do
        // not fail it; only a rise means a connection was left open.
        Assert.True(connections() <= open);

        // a session made with no service method while a collection is live takes a transaction of its own in it
        ConnTransCollection live = runService(AutoTran.简单事务, () =>
        {
            // This first session adds one pair to the live collection.
            DBSessionFactory.getDBSession();
            // Only the method slot is cleared. The collection stays, so the directly constructed
            // session below adds a second pair, giving the count of 2.
            Thread.SetData(Thread.GetNamedDataSlot("s_m_Attribute"), null);
            new SqlAutoTranSessionImp("default");
        });
        Assert.Equal(2, live.items.Count);
        // Both transactions are rolled back, so this case leaves nothing behind in the database.
        foreach (ConnTranPair pair in live.items)
        {
            pair.Tran.Rollback();
            pair.Conn.Close();
        }
    }

    static int connections()
    {
        // pg_stat_activity has one row per server backend, so this counts the connections open on
        // the current database.
        return (int)Db.value("select count(*) from pg_stat_activity where datname=current_database()");
    }

    [Fact]
    public void SecondDataSourceInASimpleTransactionIsRefused()
    {
        // The same DBInfo is registered under a second name, so "second" is a different data
        // source name for the same database.
        DBConnectionFactory.DBInfos["second"] = DBConnectionFactory.DBInfos["default"];
        try
        {
            ConnTransCollection trans = runService(AutoTran.简单事务, () =>
            {
                DBSessionFactory.getDBSession("default");
                // The first getDBSession call already bound the method to "default", so asking for
                // "second" is expected to throw.
                DBConnError error = Assert.Throws<DBConnError>(() => DBSessionFactory.getDBSession("second"));
                Assert.Equal("简单事务的服务方法里面不允许多个数据源", error.Message);
            });
            // The session on "default" still left its pair, which the test rolls back and closes.
            trans.items.Single().Tran.Rollback();
            trans.items[0].Conn.Close();
        }
        finally
        {
            // Removing the entry keeps "second" from leaking into other tests.
            DBConnectionFactory.DBInfos.Remove("second");
        }
    }

    static string[] list(string table, string where)
    {
        // The where text is joined straight after "where", so it must begin with a space, as "
        // 1=0" and " id in" do. Ids are sorted so the comparison does not depend on row order.
        return DBSessionFactory.getDBSession().find("select " + table + ".id from " + table + " where" + where)
            .Cast<System.Collections.IList>().Select(r => (string)r[0]).OrderBy(id => id).ToArray();
    }

    [Fact]
    public void DataPermissionOfTheUser()
    {
        // In this data u1 owns c1 and is assigned c2, while u2 owns c3 and shares the value 'd1'
        // with u1 in crm_employee. u3 has 'd2' and owns c2 and c4. m1, a1 and o2 are the only
        // contact, activity and opportunity tied to c1 or c2.
        Db.run("delete from crm_customer", "delete from crm_customeremployeeassign", "delete from crm_employee",
            "delete from crm_activitycustomer", "delete from Sys_userdata where userid='u1'",
            "delete from Sys_Object where name in ('Customer', 'CustomerContactMan', 'Activity', 'Opportunity')",
            "insert into Sys_Object (name, mainTable) values ('Customer', 'crm_customer'); " +
            "insert into Sys_Object (name, mainTable) values ('CustomerContactMan', 't_contactman'); " +
            "insert into Sys_Object (name, mainTable) values ('Activity', 't_activity'); " +
            "insert into Sys_Object (name, mainTable) values ('Opportunity', 't_opportunity')",
            "drop table if exists t_contactman", "create table t_contactman (id varchar(50), idcustomer varchar(50))",
            "drop table if exists t_activity", "create table t_activity (id varchar(50))",
            "drop table if exists t_opportunity", "create table t_opportunity (id varchar(50), idcustomer varchar(50))",
            "insert into crm_employee values ('u1', 'd1'); insert into crm_employee values ('u2', 'd1'); insert into crm_employee values ('u3', 'd2')",
            "insert into crm_customer values ('c1', 'u1'); insert into crm_customer values ('c2', 'u3'); " +
            "insert into crm_customer values ('c3', 'u2'); insert into crm_customer values ('c4', 'u3')",
            "insert into crm_customeremployeeassign values ('c2', 'u1')",
            "insert into t_contactman values ('m1', 'c2'); insert into t_contactman values ('m2', 'c4')",
            "insert into t_activity values ('a1'); insert into t_activity values ('a2')",
            "insert into crm_activitycustomer values ('a1', 'c1'); insert into crm_activitycustomer values ('a2', 'c4')",
            "insert into t_opportunity values ('o1', 'c4'); insert into t_opportunity values ('o2', 'c1')");
        UserSession user = new UserSession();
        user.setAttribute("dsName", "default");
        user.setAttribute("user", new LoginUser { UserID = "u1" });
        // The data-permission calls take the current user from this session, so it must be set
        // before them and cleared in finally.
        SessionManager.setSession(user);
        try
        {
            // With no Sys_userdata row for u1, the where clause matches nothing and there is no
            // customer subquery.
            Assert.Equal(" 1=0", UserDataPower.GetListViewWhere("Customer"));
            Assert.Null(UserDataPower.GetCustomerIDSql());

            Db.run("insert into Sys_userdata values ('u1', '1')");
            // With data '1', u1 sees only the customers it owns (c1) or is assigned (c2). The
            // contact, activity and opportunity filters then keep only m1, a1 and o2.
            Assert.Equal(new[] { "c1", "c2" }, list("crm_customer", UserDataPower.GetListViewWhere("Customer")));
            Assert.Equal(new[] { "m1" }, list("t_contactman", UserDataPower.GetListViewWhere("CustomerContactMan")));
            Assert.Equal(new[] { "a1" }, list("t_activity", UserDataPower.GetListViewWhere("Activity")));
            Assert.Equal(new[] { "o2" }, list("t_opportunity", UserDataPower.GetListViewWhere("Opportunity")));
            Assert.Equal(new[] { "c1", "c2" }, list("crm_customer", " id in" + UserDataPower.GetCustomerIDSql()));

            Db.run("update Sys_userdata set data='2' where userid='u1'");
            // With data '2', c3 is added because its owner u2 shares 'd1' with u1. c4, owned by u3
            // under 'd2', stays out.
            Assert.Equal(new[] { "c1", "c2", "c3" }, list("crm_customer", UserDataPower.GetListViewWhere("Customer")));
            Assert.Equal(new[] { "c1", "c2", "c3" }, list("crm_customer", " id in" + UserDataPower.GetCustomerIDSql()));

            Db.run("update Sys_userdata set data='0' where userid='u1'");
            // Data '0' behaves like a missing row.
            Assert.Equal(" 1=0", UserDataPower.GetListViewWhere("Opportunity"));
            Assert.Null(UserDataPower.GetCustomerIDSql());

            Db.run("update Sys_userdata set data='9' where userid='u1'");
            // An unrecognised value such as '9' gives an empty where clause and no customer
            // subquery.
            Assert.Equal("", UserDataPower.GetListViewWhere("Activity"));
            Assert.Null(UserDataPower.GetCustomerIDSql());
            // only the four objects are filtered
            Assert.Equal("", UserDataPower.GetListViewWhere("customer"));
        }
        finally
        {
            SessionManager.setSession(null);
        }
    }
}
