/*
 * Checks text built by SqlHelper and DBSessionFactory: the top and count forms of a select, the
 * field type of a database type name, and SQL literal text for insert, update and typed values.
 * The assembly attribute below turns off parallel test runs for the whole assembly. Tests that
 * share the database and the thread's named slots therefore run one at a time.
 */
using System;
using Ufida.T.EAP.Dal;
using Ufida.T.EAP.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SqlTextTests
{
    [Fact]
    public void TopAndCountFormsOfAQuery()
    {
        // "top n" goes after "select" and is followed by two spaces. A query that already has top
        // is left unchanged, and with distinct the top goes after distinct.
        Assert.Equal("select top 5  id from t", SqlHelper.changeToTopString("select id from t", 5));
        Assert.Equal("select top 3 id from t", SqlHelper.changeToTopString("select top 3 id from t", 5));
        Assert.Equal("select distinct top 5  id from t", SqlHelper.changeToTopString("select distinct id from t", 5));
        // the from of a subquery in the select list is passed over
        Assert.Equal("select count(*)  from t where a in (select b from u)",
            SqlHelper.changeToSelectCountString("select (select max(x) from v) m, a from t where a in (select b from u)"));
    }

    [Fact]
    public void SampleCountQueryIsPrinted()
    {
        Assert.Equal("select count(*)  from customer where id='1313' and id in(select id from country where 1=1)",
            Db.printed(() => Test.Main(new string[0])).Trim());
    }

    [Fact]
    public void FieldTypeOfADatabaseType()
    {
        // The type name is matched after trimming and regardless of case. A blank name maps to 0.
        Assert.Equal((int)DataType.Int, SqlHelper.getFieldType(" bit "));
        Assert.Equal((int)DataType.Double, SqlHelper.getFieldType("MONEY"));
        Assert.Equal((int)DataType.Date, SqlHelper.getFieldType("datetime"));
        Assert.Equal((int)DataType.Text, SqlHelper.getFieldType("nvarchar"));
        Assert.Equal(0, SqlHelper.getFieldType(" "));
    }

    [Fact]
    public void InsertAndUpdateValueText()
    {
        // Single quotes are doubled inside the literal. A null value becomes the bare word null.
        Assert.Equal("'O''Brien'", SqlHelper.getInsertStringFieldStr("O'Brien"));
        Assert.Equal("null", SqlHelper.getInsertStringFieldStr(null));
        Assert.Equal("5", SqlHelper.getInsertNotStringFieldStr("5"));
        Assert.Equal("name='O''Brien'", SqlHelper.getUpdateStringFieldStr("name", "O'Brien"));
        Assert.Equal("type=null", SqlHelper.getUpdateNotStringFieldStr("type", null));
        Assert.Equal("type=2", SqlHelper.getUpdateNotStringFieldStr("type", "2"));
    }

    [Fact]
    public void FieldValueAsSqlTextByFieldType()
    {
        // A null value or the text "NULL" both give "Null", whatever the field type.
        Assert.Equal("Null", DBSessionFactory.getFieldValueString("Text", null));
        Assert.Equal("Null", DBSessionFactory.getFieldValueString("Int", "NULL"));
        // Text values get the N prefix and doubled quotes, and the type name is matched regardless
        // of case. Date values are quoted, numbers are written as they are, and a decimal that is
        // not a number is quoted.
        Assert.Equal("N'O''Brien'", DBSessionFactory.getFieldValueString("text", "O'Brien"));
        Assert.Equal("'2026-01-02'", DBSessionFactory.getFieldValueString("Date", "2026-01-02"));
        Assert.Equal("12.5", DBSessionFactory.getFieldValueString("Double", 12.5));
        Assert.Equal("'12 kg'", DBSessionFactory.getFieldValueString("Decimal", "12 kg"));
        // Bool maps "True" to 1 and "no" to 0. An unknown type quotes the value.
        Assert.Equal("1", DBSessionFactory.getFieldValueString("Bool", "True"));
        Assert.Equal("0", DBSessionFactory.getFieldValueString("Bool", "no"));
        Assert.Equal("'x'", DBSessionFactory.getFieldValueString("Other", "x"));
    }
}
