/*
 * xUnit tests of DBSession's reads and writes by object name, with DBMapping's cache turning names
 * into tables and fields. map sets each object up from scratch. It rewrites the object's
 * Sys_Object, Sys_Field and Sys_RelationObject rows, recreates its table (t_ plus the lower-cased
 * name) and reloads the object's mapping. The tests read by where clause, example row and primary
 * key, and write a row, a table and a set by RowStatus. They also show when the mapping cache is
 * read again.
 */
using System;
using System.Data;
using System.Linq;
using Ufida.T.EAP.Dal;
using Ufida.T.EAP.Data;
using Xunit;

public class ObjectNameTests
{
    /// <summary>
    /// Maps an object to a new table: fields are "name type", or "name Ref linkObject refDispField",
    /// or "name MulRef linkObject"; the table has a varchar column for each, or an int for Int and Bool.
    /// </summary>
    static void map(string objectName, string billItem, params string[] fields)
    {
        string table = "t_" + objectName.ToLower();
        // Clearing the object's old rows and table first lets map run again on the same name. Each
        // column's type comes from the field's second word, so "qty Int" gives qty int and "idarea
        // ref J6Area name" gives idarea varchar(100).
        Db.run("delete from Sys_Object where name='" + objectName + "'", "delete from Sys_Field where object='" + objectName + "'",
            "delete from Sys_RelationObject where object='" + objectName + "'",
            "insert into Sys_Object (name, mainTable, billItem) values ('" + objectName + "', '" + table + "', " +
                SqlHelper.getInsertStringFieldStr(billItem) + ")",
            "drop table if exists " + table,
            "create table " + table + " (" + string.Join(", ", fields.Select(f => f.Split(' ')[0] +
                (f.Split(' ')[1] is "Int" or "Bool" ? " int" : " varchar(100)"))) + ")");
        foreach (string field in fields)
        {
            // Two nulls are appended so that parts[2] and parts[3] exist for every field: "id
            // Text" gives id, Text, null, null, and "tags MulRef J6Tag" gives tags, MulRef, J6Tag,
            // null.
            string[] parts = field.Split(' ').Concat(new string[] { null, null }).ToArray();
            Db.run("insert into Sys_Field (object, name, type, linkObject, refDispField) values ('" + objectName + "', '" +
                parts[0] + "', '" + parts[1] + "', " + SqlHelper.getInsertStringFieldStr(parts[2]) + ", " +
                SqlHelper.getInsertStringFieldStr(parts[3]) + ")");
        }
        // DBMapping reads new Sys_Field and Sys_RelationObject rows only on a reload, as
        // MappingCacheAndItsReload shows.
        DBMapping.RefreshBy(objectName);
    }

    static UFDataRow row(RowStatus status, params object[] namesAndValues)
    {
        UFDataRow row = new UFDataRow(true);
        // Arguments alternate name and value, so ("name", "Other") gives one field; an odd count
        // throws IndexOutOfRangeException.
        for (int i = 0; i < namesAndValues.Length; i += 2)
            row.Add((string)namesAndValues[i], namesAndValues[i + 1]);
        row.RowStatus = status;
        return row;
    }

    [Fact]
    public void ReadByObjectName()
    {
        map("J6Area", null, "id Text", "name Text");
        map("J6Tag", null, "id Text", "name Text");
        map("J6Contact", null, "id Text", "idJ6Customer Text", "name Text");
        map("J6Item", null, "id Text", "idJ6Customer Text", "qty Int");
        // J6Customer's Ref to J6Area is written "ref" in lower case, its MulRef to J6Tag holds
        // comma-separated ids, and its bill item is J6Item.
        map("J6Customer", "J6Item", "id Text", "name Text", "idarea ref J6Area name", "tags MulRef J6Tag");
        // c2 points at area a9, which does not exist, and has no tags.
        Db.run("insert into Sys_RelationObject (object, relationObject) values ('J6Customer', 'J6Contact')",
            "insert into t_j6area values ('a1', 'North')",
            "insert into t_j6tag values ('g1', 'big'); insert into t_j6tag values ('g2', 'new'); insert into t_j6tag values ('g3', 'old')",
            "insert into t_j6customer values ('c1', 'Acme', 'a1', 'g1,g2'); insert into t_j6customer values ('c2', 'Other', 'a9', null)",
            "insert into t_j6contact values ('p1', 'c1', 'Ann'); insert into t_j6contact values ('p2', 'c2', 'Bob')",
            "insert into t_j6item values ('i1', 'c1', 5)");
        // The relation row was added after map, so J6Customer's mapping is read again.
        DBMapping.RefreshBy("J6Customer");

        // a field type is matched whatever its case, in the join as in the select list
        UFDataTable found = DBSessionFactory.getDBSession().search("J6Customer", "tb_t_j6customer.name='Acme'");
        // The Ref adds a column named after the display field plus the field, name + idarea =
        // nameidarea; the where clause refers to the main table by the alias tb_t_j6customer.
        Assert.Equal(1, found.Count);
        Assert.Equal("a1", found[0]["idarea"]);
        Assert.Equal("North", found[0]["nameidarea"]);

        // An example row matches on its fields' values: name Other finds only c2.
        UFDataTable byExample = DBSessionFactory.getDBSession().search("J6Customer", row(RowStatus.UNCHANGED, "name", "Other"));
        Assert.Equal("c2", byExample.getRowsArray().Single()["id"]);
        // an empty example lists every row, and the call closes its connection
        DBSession session = DBSessionFactory.getDBSession();
        Assert.Equal(2, session.search("J6Customer", row(RowStatus.UNCHANGED)).Count);
        Assert.Equal(ConnectionState.Closed, session.Conn.State);

        // Here the Ref field holds the referenced UFDataRow and the MulRef field a UFDataTable of
        // the listed tags. The relation J6Contact and the bill item J6Item become UFDataTable
        // fields named after them.
        UFDataRow customer = DBSessionFactory.getDBSession().searchByPrimaryKey("J6Customer", "c1");
        Assert.Equal("North", ((UFDataRow)customer["idarea"])["name"]);
        Assert.Equal(new[] { "big", "new" }, ((UFDataTable)customer["tags"]).getRowsArray().Select(r => r["name"]).OrderBy(n => n));
        Assert.Equal("Ann", ((UFDataTable)customer["J6Contact"]).getRowsArray().Single()["name"]);
        Assert.Equal(5, ((UFDataTable)customer["J6Item"]).getRowsArray().Single()["qty"]);
        Assert.Null(DBSessionFactory.getDBSession().searchByPrimaryKey("J6Customer", "none"));
        // a Ref to a row that is gone keeps its id
        Assert.Equal("a9", DBSessionFactory.getDBSession().searchByPrimaryKey("J6Customer", "c2")["idarea"]);

        // a Ref to the object's own table, as in a tree, and two Refs to one object: each joins under an alias of its own
        map("J6Node", null, "id Text", "name Text", "parent Ref J6Node name", "area Ref J6Area name", "home Ref J6Area name");
        // n1 has no parent; n2's parent is n1, and both its area Refs point at a1.
        Db.run("insert into t_j6node values ('n1', 'top', null, null, null); insert into t_j6node values ('n2', 'leaf', 'n1', 'a1', 'a1')");
        UFDataRow leaf = DBSessionFactory.getDBSession().search("J6Node", "tb_t_j6node.id='n2'").getRowsArray().Single();
        Assert.Equal(new[] { "top", "North", "North" }, new[] { leaf["nameparent"], leaf["namearea"], leaf["namehome"] });
    }

    [Fact]
    public void WriteByObjectNameAndRowStatus()
    {
        // paid Bool gets an int column, so true is stored as 1, as the check below reads it.
        map("J7Order", null, "id Text", "name Text", "qty Int", "paid Bool");
        UFDataRow order = row(RowStatus.INSERT, "name", "O'Brien", "qty", 3, "paid", true);
        // The row has no id, so the insert uses its RowIndentify Guid and writes that into the
        // row.
        Assert.True(DBSessionFactory.getDBSession().executeNonQuery("J7Order", order));
        Assert.Equal(order.RowIndentify, order["id"]);
        Assert.Equal(3, Db.value("select qty from t_j7order where id='" + order.RowIndentify + "' and name='O''Brien' and paid=1"));

        // The same row object is updated and then deleted by changing its RowStatus alone.
        order.SetValue("qty", 4);
        order.RowStatus = RowStatus.UPDATE;
        DBSessionFactory.getDBSession().executeNonQuery("J7Order", order);
        // map made a new table, so this order is its only row and the queries need no where.
        Assert.Equal(4, Db.value("select qty from t_j7order"));
        order.RowStatus = RowStatus.DELETE;
        DBSessionFactory.getDBSession().executeNonQuery("J7Order", order);
        Assert.Null(Db.value("select qty from t_j7order"));

        // a table writes only its changed rows
        UFDataTable table = new UFDataTable();
        table.AddRow(row(RowStatus.INSERT, "id", "o1", "qty", 1));
        table.AddRow(row(RowStatus.UNCHANGED, "id", "o2", "qty", 2));
        Assert.True(DBSessionFactory.getDBSession().executeNonQuery("J7Order", table));
        Assert.Equal("o1", Db.value("select id from t_j7order"));
        // getCount takes a table name and a where clause, not an object name.
        Assert.Equal(1, DBSessionFactory.getDBSession().getCount("t_j7order", "1=1"));
    }

    [Fact]
    public void SetOfObjectsIsWrittenInOneTransaction()
    {
        map("J7Head", null, "id Text", "name Text");
        map("J7Line", null, "id Text", "idJ7Head Text", "qty Int");
        UFDataSet failing = new UFDataSet();
        failing.AddDataTable("J7Head", new UFDataTable());
        failing.GetDataTable("J7Head").AddRow(row(RowStatus.INSERT, "id", "h1", "name", "first"));
        failing.AddDataTable("J7Line", new UFDataTable());
        // qty "many" cannot be stored in the int qty column, so the line's insert fails.
        failing.GetDataTable("J7Line").AddRow(row(RowStatus.INSERT, "id", "l1", "idJ7Head", "h1", "qty", "many"));
        Assert.ThrowsAny<Exception>(() => DBSessionFactory.getDBSession().executeNonQuery(failing));
        // The head h1, added before the line, is gone too: the set is written all or nothing.
        Assert.Null(Db.value("select id from t_j7head"));

        failing.GetDataTable("J7Line")[0].SetValue("qty", 2);
        Assert.True(DBSessionFactory.getDBSession().executeNonQuery(failing));
        Assert.Equal("h1", Db.value("select id from t_j7head"));
        Assert.Equal(2, Db.value("select qty from t_j7line where idJ7Head='h1'"));

        // in a transaction that the caller began, the set and the lookup join it, and the caller ends it
        DBSession session = DBSessionFactory.getDBSession();
        session.beginTransaction();
        session.execute("insert into t_j7head (id) values ('h2')");
        UFDataSet lines = new UFDataSet();
        lines.AddDataTable("J7Line", new UFDataTable());
        lines.GetDataTable("J7Line").AddRow(row(RowStatus.INSERT, "id", "l2", "idJ7Head", "h2", "qty", 1));
        Assert.True(session.executeNonQuery(lines));
        // The lookup sees h2, which is not yet committed, because it runs in the caller's
        // transaction.
        Assert.Equal("h2", session.searchByPrimaryKey("J7Head", "h2")["id"]);
        session.rollback();
        session.close();
        // l2 is gone after the rollback, so the set did not commit on its own.
        Assert.Null(Db.value("select id from t_j7line where id='l2'"));
    }

    [Fact]
    public void MappingCacheAndItsReload()
    {
        Db.run("delete from Sys_Object where name='J8Obj'", "delete from Sys_Field where object='J8Obj'",
            "delete from Sys_RelationObject where object='J8Obj'");
        // Refresh reloads the whole cache once the rows are deleted, so J8Obj starts unknown: null
        // for its table row and empty lists for its fields and relations.
        DBMapping.Refresh();
        Assert.Null(DBMapping.getObjectToTableRow("J8Obj"));
        Assert.Equal(0, DBMapping.getFields("J8Obj").Count);
        Assert.Equal(0, DBMapping.getRelations("J8Obj").Count);

        // a name added after the first use is found by reloading Sys_Object
        Db.run("insert into Sys_Object (name, mainTable) values ('J8Obj', 't_one')",
            "insert into Sys_Field (object, name, type) values ('J8Obj', 'id', 'Text')",
            "insert into Sys_RelationObject (object, relationObject) values ('J8Obj', 'J8Other')");
        // The name is matched regardless of case, so j8obj finds J8Obj.
        Assert.Equal("t_one", DBMapping.getObjectToTableRow("j8obj")["mainTable"]);
        // Reading Sys_Object again does not load the fields; they come only with RefreshBy.
        Assert.Equal(0, DBMapping.getFields("J8Obj").Count);
        DBMapping.RefreshBy("J8Obj");
        Assert.Equal("id", DBMapping.getFields("J8Obj")[0]["name"]);
        Assert.Equal("J8Other", DBMapping.getRelations("J8Obj")[0]["relationObject"]);

        Db.run("update Sys_Object set mainTable='t_two' where name='J8Obj'");
        // A name already cached is not read again, so the new mainTable shows only after Refresh.
        Assert.Equal("t_one", DBMapping.getObjectToTableRow("J8Obj")["mainTable"]);
        DBMapping.Refresh();
        Assert.Equal("t_two", DBMapping.getObjectToTableRow("J8Obj")["mainTable"]);
    }
}
