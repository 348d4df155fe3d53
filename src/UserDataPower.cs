/*
 * Builds SQL where-clause fragments that limit customer-related list views to the rows the
 * logged-in user may see. The user comes from the current UserSession, and a code in Sys_userdata
 * picks the scope. Code "1" covers customers assigned to or created by the user, "2" those of any
 * employee in the user's department, and "0" or no row covers nothing. GetListViewWhere turns that
 * scope into a condition on the object's main table, and GetCustomerIDSql returns the bare
 * customer-id subquery.
 */
using System.Collections;
using Ufida.T.EAP.Aop.Session;
using Ufida.T.EAP.Interface.login;
using System;
using System.Collections.Generic;


namespace Ufida.T.EAP.Dal
{
    /// <summary>
    /// The filter builders read userID and tableName from static fields, one set per thread, so
    /// SetInnerValue or GetCustomerIDSql must run first in the same call.
    /// </summary>
    public class UserDataPower
    {
        [ThreadStatic]
        private static string tableName;
        [ThreadStatic]
        private static string userID;
        [ThreadStatic]
        private static string dataPower;

        private static void SetInnerValue(string paraObjName)
        {

            // A blank name clears tableName. A name with no sys_Object row leaves whatever value
            // this thread set on an earlier call.
            if (paraObjName == null || paraObjName.Trim().Length == 0)
                tableName = null;
            else
            {
                IList tableRows = DBSessionFactory.getDBSession().find(
                    "select mainTable from sys_Object where name='" + SqlLiteral.Escape(paraObjName) + "'");

                if (tableRows.Count != 0)
                {
                    IList tableRow = (IList)tableRows[0];
                    tableName = tableRow[0].ToString();
                }
            }

            UserSession session = SessionManager.getSession();
            LoginUser user = (LoginUser)session.getAttribute("user");
            // The session must hold a LoginUser under "user". The user id feeds both the
            // Sys_userdata lookup and the later filter builders.
            userID = user.UserID;

            string sql = "select data from Sys_userdata where userid='" + SqlLiteral.Escape(userID) + "'";
            IList powerRows = DBSessionFactory.getDBSession().find(sql);

            if (powerRows.Count == 0)
            {
                dataPower = null;
            }
            else
            {
                IList powerRow = (IList)powerRows[0];
                dataPower = powerRow[0].ToString();
            }

        }

        public static string GetListViewWhere(string paraObjName)
       {
            // Other object names return an empty string, meaning no restriction; a null name
            // throws at the first Equals.
            if (!paraObjName.Equals("Customer") && 
                !paraObjName.Equals("CustomerContactMan") && 
                !paraObjName.Equals("Activity")&&
                !paraObjName.Equals("Opportunity"))
                return "";

            SetInnerValue(paraObjName);

            // " 1=0" matches no rows and is the answer for a missing power row and for code "0".
            // Any code other than 0, 1 or 2 returns "" and leaves the list unrestricted.
            string CustomerIDString = " 1=0";

            if (dataPower ==null)
                return CustomerIDString;
            
            if (dataPower.Equals("1"))
            {
                CustomerIDString = GetCustomerIDByUserID();
            }
            else if (dataPower.Equals("2"))
            {
                CustomerIDString = GetCustomerIDByDept();
            }
            else if (dataPower.Equals("0"))
            {
                return CustomerIDString;
            }
            else
            {
                return "";
            }

            if (CustomerIDString.Equals(""))
            {
                return " 1=0";
            }

            if (paraObjName.Equals("Customer"))
            {
                // The subquery starts " (select id from crm_customer where id in", so the first
                // "in" is that one, and the text from it onward is kept. For user u1 the result is
                // " (T.id in (select idcustomer ... where idemployee = 'u1') or
                // crm_customer.createdby = 'u1') ", where T is tableName. The leading parenthesis
                // pairs with the subquery's closing one.
                int j = CustomerIDString.IndexOf("in");
                return " (" + tableName + ".id " + CustomerIDString.Substring(j);
            }
            else if (paraObjName.Equals("CustomerContactMan"))
            {
                return " (" + tableName + ".idcustomer in " + CustomerIDString + ")";
            }
            else if (paraObjName.Equals("Activity"))
            {
                // Activities are matched through crm_activitycustomer link rows whose idcustomer
                // is among the allowed customers.
                return " (" + tableName + ".id in (select idactivity from " +
        "crm_activitycustomer  where idcustomer in "
                       + CustomerIDString + "))";
            }
            else if (paraObjName.Equals("Opportunity"))
            {
                return " (" + tableName + ".idcustomer in " + CustomerIDString + ")";
            }
            else
                return "";
        }

        private static string GetCustomerIDByUserID()
        {
            string CustomerIDString = "select id from crm_customer where id in (select idcustomer from crm_customeremployeeassign where idemployee = '" + 
                SqlLiteral.Escape(userID) + "') or crm_customer.createdby = '" + SqlLiteral.Escape(userID) + "'";

                
            return " (" + CustomerIDString + ") ";
        }

        private static string GetCustomerIDByDept()
        {
            // Uses the department of the first crm_employee row for the user. The subquery then
            // covers customers assigned to or created by any employee of that department.
            string StrSql = "select iddepartment from crm_employee where id = '" + SqlLiteral.Escape(userID) + "'";
            IList userDepart = DBSessionFactory.getDBSession().find(StrSql);
            string StrDepartID = ((IList)userDepart[0])[0].ToString();

            string CustomerIDString = "select id from crm_customer where id in " +
                "(select idcustomer from crm_customeremployeeassign where idemployee in (select id from " +
                "crm_employee where iddepartment = '" + SqlLiteral.Escape(StrDepartID) + "')) or crm_customer.createdby in " +
                "(select id from crm_employee where iddepartment = '" + SqlLiteral.Escape(StrDepartID) + "')";

            return " (" + CustomerIDString + ") ";
        }

       

        /// <summary>
        /// Reads the scope code itself, so it needs no earlier SetInnerValue, but it leaves
        /// tableName and dataPower untouched. Codes other than 1 and 2, and a missing row, give
        /// null.
        /// </summary>
        public static string GetCustomerIDSql()
        {
            UserSession session = SessionManager.getSession();
            LoginUser user = (LoginUser)session.getAttribute("user");
            userID = user.UserID;

            string sql = "select data from Sys_userdata where userid='" + SqlLiteral.Escape(userID) + "'";
            IList userDataPower = DBSessionFactory.getDBSession().find(sql);
            if (userDataPower.Count == 0) return null;
            IList powerRow = (IList)userDataPower[0];
            string DataPower = powerRow[0].ToString();

            if (DataPower.Equals("1"))
            {
                return GetCustomerIDByUserID();
            }
            else if (DataPower.Equals("2"))
            {
                return GetCustomerIDByDept();
            }
            else
            {
                return null;
            }

        }

    }
}
