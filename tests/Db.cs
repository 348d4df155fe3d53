using System;
using System.Collections;
using System.IO;
using Ufida.T.EAP.Dal;

/// <summary>
/// Statements and values on "default", each through a session of its own, and what a call prints.
/// </summary>
static class Db
{
    public static void run(params string[] sqls)
    {
        foreach (string sql in sqls)
            DBSessionFactory.getDBSession().executeNonQuery(sql);
    }

    public static object value(string sql)
    {
        IList rows = DBSessionFactory.getDBSession().find(sql);
        return rows.Count == 0 ? null : ((IList)rows[0])[0];
    }

    /// <summary>
    /// What run prints on the console.
    /// </summary>
    public static string printed(Action run)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            run();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
