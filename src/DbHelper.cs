/*
 * Wraps plain ADO.NET SqlClient access to one SQL Server database named by the static
 * ConnectionString. Every method opens its own connection through getConnection and runs one
 * command or one transaction. It then disposes the command and closes the connection in finally,
 * so nothing stays open between calls. SaveView writes a card and its controls as a single
 * transaction. The read helpers return the first column, a list of first-column values or a filled
 * DataTable.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Collections;
using Ufida.T.EAP.SystemObject;

namespace Ufida.T.EAP.Dal
{
    /// <summary>
    /// 数据库访问辅助对象，封装常用的数据库访问操作
    /// </summary>
    public class DbHelper
    {
        /// <summary>
        /// Read on every getConnection call, so assigning a new value redirects all later calls
        /// without affecting connections already open.
        /// </summary>
        public static string ConnectionString = "Data Source=dbserver.example;Initial Catalog=appdata;User ID=sa;Password=<password>;";

        public static int ConTimeOut = 5;

        /// <summary>
        /// Collects the Name column of Sys_VO; GetString throws if any name is NULL.
        /// </summary>
        public static ArrayList GetObjects()
        {
            ArrayList list = new ArrayList();
            SqlConnection conn = getConnection();
            SqlCommand com = conn.CreateCommand();
            try
            {
                com.CommandText = "select Name from Sys_VO";
                SqlDataReader reader = com.ExecuteReader();

                while (reader.Read())
                {
                    list.Add(reader.GetString(0));
                }

                reader.Close();
            }
            finally
            {
                com.Dispose();
                conn.Close();
                conn.Dispose();
            }

            return list;

        }

        /// <summary>
        /// 获取查询结果的第一个值
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns></returns>
        public static object getValue(string sql)
        {
            // Returns the first column of the first row, null when there are no rows, and
            // DBNull.Value when that cell is NULL. Callers that test for null alone therefore
            // treat a NULL cell as present.
            SqlConnection conn = getConnection();
            SqlCommand com = conn.CreateCommand();
            com.CommandText = sql;
            SqlDataReader reader = null;
            object result = null;

            try
            {
                reader = com.ExecuteReader();
                if (reader.Read())
                    result = reader.GetValue(0);


                reader.Close();
            }
            finally
            {
                com.Dispose();
                conn.Close();
                conn.Dispose();
            }

            return result;
        }
        /// <summary>
        /// 查询得到对象的List列表
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns></returns>
        public static System.Collections.ArrayList getArrayList(string sql)
        {
            // Collects the first column of every row in order, with DBNull.Value for NULL cells
            // and an empty list when nothing matches.
            System.Collections.ArrayList list = new ArrayList();
            SqlConnection conn = getConnection();
            SqlCommand com = conn.CreateCommand();
            com.CommandText = sql;

            SqlDataReader reader = null;
            try
            {
                reader = com.ExecuteReader();
                while (reader.Read())
                {
                    list.Add(reader.GetValue(0));
                }

                reader.Close();
            }
            finally
            {
                com.Dispose();
                conn.Close();
                conn.Dispose();
            }

            return list;
        }
        /// <summary>
        /// 获取某个查询得到的数据表
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns></returns>
        public static System.Data.DataTable getDataTable(String sql)
        {
            SqlConnection conn = getConnection();
            SqlCommand com = conn.CreateCommand();
            com.CommandText = sql;
            SqlDataAdapter sa = new SqlDataAdapter();
            System.Data.DataTable table = new System.Data.DataTable();
            sa.SelectCommand =com;
            try
            {
                // Fill leaves an already open connection open, so the finally block is what closes
                // it.
                sa.Fill(table);
            }
            finally
            {
                com.Dispose();
                conn.Close();
                conn.Dispose();
            }

            return table;
        }
        /// <summary>
        /// 获得数据库连接
        /// </summary>
        /// <returns></returns>
        public static SqlConnection getConnection()
        {
            // The returned connection is already open and belongs to the caller, who must close
            // and dispose it.
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = ConnectionString;
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 保存仿真界面
        /// </summary>
        /// <param name="view"></param>
        public static void SaveView(CardInfo view)
        {
            SqlConnection conn = getConnection();
            SqlCommand sc = conn.CreateCommand();
            try
            {
                // The existence check runs through getValue on a separate connection before the
                // transaction starts, so it does not see rows pending in this one.
                object o = getValue("Select name from Sys_Card where name='" + SqlLiteral.Escape(view.ViewID) + "'");
                string strSQL = "";
                // The card is saved in one transaction; closing the connection after a failure rolls it back.
                sc.Transaction = conn.BeginTransaction();
                if (o == null)
                {
                    strSQL = "insert into Sys_Card (name) values('" + SqlLiteral.Escape(view.ViewID) + "')";
                    sc.CommandText = strSQL;
                    sc.ExecuteNonQuery();
                }
                strSQL = "update Sys_Card set VO = '" + SqlLiteral.Escape(view.VO) + "'";
                strSQL += " where name='" + SqlLiteral.Escape(view.ViewID) + "'";
                sc.CommandText = strSQL;
                sc.ExecuteNonQuery();
                // Existing controls of the card are deleted and all controls rewritten, so after
                // commit the stored set matches view.Controls.
                strSQL = "delete from Sys_CardControl where CardName='" + SqlLiteral.Escape(view.ViewID) + "'";
                sc.CommandText = strSQL;
                sc.ExecuteNonQuery();
                // SerialNum numbers the rows from 1 in enumeration order, so three controls get 1,
                // 2 and 3.
                int i = 1;
                foreach (ControlInfo ci in view.Controls)
                {
                    strSQL = "insert into Sys_CardControl(SerialNum,CardName,name,title,fieldname,ControlType,parent,colsize,rowsize) values(";
                    strSQL += i.ToString();
                    strSQL += ",'" + SqlLiteral.Escape(ci.CardName);
                    strSQL += "','" + SqlLiteral.Escape(ci.Name);
                    strSQL += "','" + SqlLiteral.Escape(ci.Title);
                    strSQL += "','" + SqlLiteral.Escape(ci.FieldName);
                    strSQL += "','" + SqlLiteral.Escape(ci.ControlType);
                    strSQL += "','" + SqlLiteral.Escape(ci.Parent);
                    // ColSize and RowSize are written unquoted as numbers, while every text value
                    // goes through SqlLiteral.Escape inside quotes.
                    strSQL += "'," + ci.ColSize.ToString();
                    strSQL += "," + ci.RowSize.ToString();
                    strSQL += ")";
                    sc.CommandText = strSQL;
                    sc.ExecuteNonQuery();
                    i++;
                }
                sc.Transaction.Commit();
            }
            catch { throw; }
            finally
            {
                sc.Dispose();
                conn.Close();
                conn.Dispose();
            }

        }


    }
}
