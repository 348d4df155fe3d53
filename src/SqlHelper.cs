/*
 * Rewrites SELECT text for paging and counting, and builds small SQL fragments. changeToTopString
 * adds a TOP clause and changeToSelectCountString replaces the column list with count(*). Both
 * work by case-insensitive text search rather than parsing, and both use isDistinct to handle
 * select distinct. getFieldType maps SQL Server type names onto DataType codes, and the remaining
 * helpers turn values into quoted or raw literals or into parameters.
 */
namespace Ufida.T.EAP.Dal
{
	using System;
	using System.Data;
	using Ufida.T.EAP.Logging;
	using Ufida.T.EAP.Data;
	using Ufida.T.EAP.ErrorInfo;
	using Ufida.T.EAP.Interface;

	using System.Data.SqlClient;

	/// <summary>
	/// 日期：2006-4-10
	/// 功能：dal层帮助类,把通用的方法在这里进行包装
	/// </summary>
	public class SqlHelper
	{
        /// <summary>
        /// 根据每一页显示的数据量将sql语句解析出能返回指定数量数据的sql语句
        /// </summary>
        /// <param name="selectString">要解析的sql语句</param>
        /// <param name="topNum">要返回的数据量</param>
        /// <returns>返回解析后的sql语句</returns>
        public static string changeToTopString(string selectString, int topNum)
        {
            // Finds the first occurrence of the text select anywhere, even inside a longer word.
            int selectIndex = selectString.IndexOf("select", StringComparison.CurrentCultureIgnoreCase);
            int selectTopIndex = selectString.IndexOf(" top ", StringComparison.CurrentCultureIgnoreCase);
            // If " top " appears anywhere, even in a subquery, the statement is returned
            // unchanged.
            if (selectIndex != -1 && selectTopIndex == -1)
            {
                //select distinct 时 top 放在 distinct 之后
                int topIndex = selectIndex + "select".Length;
                // For "select distinct a from t" the TOP goes after distinct, giving "select
                // distinct top 10  a from t".
                if (isDistinct(selectString, selectIndex))
                    topIndex = selectString.IndexOf("distinct", topIndex, StringComparison.CurrentCultureIgnoreCase) + "distinct".Length;
                // For "select a from t" with 10 the result is "select top 10  a from t".
                selectString = selectString.Insert(topIndex, " top " + topNum + " ");
            }
            return selectString;
        }

        /// <summary>
        /// select 之后是否是 distinct
        /// </summary>
        private static bool isDistinct(string selectString, int selectIndex)
        {
            // Matches only when select is followed by whitespace and the whole word distinct, so
            // "select distinctive" does not match.
            return System.Text.RegularExpressions.Regex.IsMatch(selectString.Substring(selectIndex + "select".Length),
                @"^\s+distinct\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 将select语句解析成select count(*)语句
        /// </summary>
        /// <param name="selectString">要解析的sql语句</param>
        /// <returns>语句</returns>
        public static string changeToSelectCountString(string selectString)
        {
            try
            {
                int selectIndex = selectString.IndexOf("select", StringComparison.CurrentCultureIgnoreCase);
                int fromIndex = 0;
                while (true)
                {
                    // Walks through each " from " candidate in turn until one lies outside every
                    // parenthesis, that is, the top-level FROM.
                    fromIndex = selectString.IndexOf(" from ", fromIndex + 1, StringComparison.CurrentCultureIgnoreCase);
                    if (fromIndex == -1)
                    {
                        break;
                    }
                    int bracketCount = 0;
                    int openIndex = 0;
                    while (true)
                    {
                        // Counts the "(" characters before the candidate, and the next loop
                        // subtracts the ")" ones. For "select a,(select max(b) from u) m from t"
                        // the inner from gives 2 - 1 = 1 and is skipped, while the outer from
                        // gives 0.
                        openIndex = selectString.IndexOf("(", openIndex + 1, fromIndex - openIndex, StringComparison.CurrentCultureIgnoreCase);
                        if (openIndex != -1)
                        {
                            bracketCount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    int closeIndex = 0;
                    while (true)
                    {
                        closeIndex = selectString.IndexOf(")", closeIndex + 1, fromIndex - closeIndex, StringComparison.CurrentCultureIgnoreCase);
                        if (closeIndex != -1)
                        {
                            bracketCount--;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (bracketCount == 0)
                    {
                        break;
                    }
                }

                // If no top-level " from " is found, fromIndex is -1 and the statement is returned
                // unchanged.
                if (selectIndex != -1 && fromIndex != -1)
                {
                    //select distinct 时统计去重后的行数
                    if (isDistinct(selectString, selectIndex))
                        return "select count(*) from (" + selectString + ") t_count";
                    // Removes everything between select and the top-level from, so the example
                    // above becomes "select count(*)  from t".
                    selectString = selectString.Remove(selectIndex + "select".Length, (fromIndex - (selectIndex + "select".Length)));
                    selectString = selectString.Insert(selectIndex + "select".Length, " count(*) ");
                }

                return selectString;
            }
            catch (Exception ex)
            {
                // Any failure during the scan is rethrown as a plain Exception carrying the SQL
                // text.
                throw new Exception("sql语句解析错误，sql:" + selectString + "   " + ex.Message);
            }
        }
		/// <summary>
		/// /获得域的类型
		/// </summary>
		/// <param name="dataBaseTypeName">在数据库中域的类型,这里指的是SQLServer中域的类型</param>
		public static int getFieldType(string dataBaseTypeName)
		{
			// Null or blank names give 0, which is not a DataType code produced by the branches
			// below.
			if(dataBaseTypeName == null || dataBaseTypeName.Trim().Equals(""))return 0;
			// Matching ignores case and surrounding spaces, so " Money " counts as money and gives
			// Double.
			dataBaseTypeName  =dataBaseTypeName.Trim();
			//sql server里面的int类型
            if (dataBaseTypeName.Equals("bigint", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("int", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("smallint", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("tinyint", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("bit", StringComparison.CurrentCultureIgnoreCase))
			{
				return (int)DataType.Int;
			}//end if
			
			//sql server里面的浮点类型
            if (dataBaseTypeName.Equals("decimal", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("numeric", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("money", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("smallmoney", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("float", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("real", StringComparison.CurrentCultureIgnoreCase))
			{
				return (int)DataType.Double;
			}//end if	
			
			//sql server里面的时间类型
            if (dataBaseTypeName.Equals("datetime", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("smalldatetime", StringComparison.CurrentCultureIgnoreCase) ||
                dataBaseTypeName.Equals("date", StringComparison.CurrentCultureIgnoreCase))
			{
				return (int)DataType.Date;
			}//end if
			
			// Every other name, such as varchar, uniqueidentifier or datetime2, is treated as
			// Text.
			return (int)DataType.Text;

		}// end function getFieldType
		
		/// <summary>
		/// 获得插入和查询语句中可变化的字符串
		/// </summary>
		/// <param name="fieldvalue">域值</param>
        public static string getInsertStringFieldStr(string fieldvalue)
        {
            // A null value gives the unquoted keyword null; any other value is quoted with its
            // quotes doubled, so O'Neil becomes 'O''Neil'.
            if (fieldvalue==null)return "null";
			return "'" + fieldvalue.Replace("'", "''") +"'" ;
		}//end function getStringFieldStr

		/// <summary>
		/// 获得插入和查询语句中可变化的不是字符串的值
		/// </summary>
		/// <param name="fieldvalue">域值</param>
        public static string getInsertNotStringFieldStr(string fieldvalue)
        {
            if (fieldvalue == null) return "null";
			// The value is returned as it is, without quoting or escaping, so it must already be
			// valid SQL.
			return fieldvalue ;			
		}//end function getNotStringFieldStr

        public static string getUpdateStringFieldStr(string fieldName, string fieldvalue)
		{
            if (fieldvalue==null)return fieldName+"=null";
			// For example, name with O'Neil gives name='O''Neil'.
			return fieldName+"='" + fieldvalue.Replace("'", "''")+"'";
		}

        public static string getUpdateNotStringFieldStr(string fieldName, string fieldvalue)
		{
            if (fieldvalue == null) return fieldName + "=null";
			// The value is inserted unquoted: qty with 5 gives qty=5.
			return fieldName+"="+ fieldvalue+"";
		}

		/// <summary>
		/// 获得指定的参数
		/// </summary>
		/// <param name="parametername">参数名称</param>
		/// <param name="value">参数值</param>
		public static IDataParameter getParameter(string parametername,object value)
		{
			// SqlClient infers the parameter's SQL type from the runtime type of value.
			return new SqlParameter(parametername,value);
		}//end function getParameter	

	}//end class	
}//end namespace
