/*
 * Keeps key/value settings in one database table; the table name and both column names sit in
 * static fields that callers can change. Assigning Conn chooses the parameter type: SqlParameter
 * for a SqlConnection and OleDbParameter for any other connection. A write first asks IniDbExist
 * whether the key has a row, then runs an insert or an update. A read fetches the value column and
 * falls back to the caller's default when the row is missing or its value is empty. Conn must be
 * set and open before any call; every database error is caught, printed to the console and
 * reported as false or the default value.
 */
using System;
using System.Data;
using System.Data.Common;		/*添加OleDb类名称的命名空间*/
using System.Data.OleDb;		/*添加OleDb类名称的命名空间*/
using System.Data.SqlClient;	/*添加OleDb类名称的命名空间*/
using System.Reflection;

using ZalneNex.Utility;

namespace ZalneNex.Db
{

    /// <summary>
    /// 数据库配置
    /// </summary>
    public class Ini
    {
         
        /// <summary>
        /// Shared by all callers; it is assigned through Conn so that m_dbType stays in step with
        /// the connection's type.
        /// </summary>
        private  static DbConnection m_conn;

        /// <summary>
        /// Table and column names are formatted straight into the SQL text rather than passed as
        /// parameters, so they must be valid identifiers for the target database.
        /// </summary>
        private  static string m_strTable = "config";
        private  static string m_strKey="c_key";
        private  static string m_strValue="c_value";
        private  static DbType m_dbType = DbType.Sql;



       
        /// <summary>
        /// 表名称
        /// </summary>
        public static string TableName
        {
            get { return m_strTable; }
            set { m_strTable = value; }

        }
        /// <summary>
        /// 主键列名称
        /// </summary>
        public static string KeyField
        {
            get{ return m_strKey; }
            set{ m_strKey=value; }

        }
        /// <summary>
        /// 值列名称
        /// </summary>
        public static string ValueField
        {
            get { return m_strValue; }
            set { m_strValue = value; }
        }

       /// <summary>
       /// 数据库连接对象
       /// </summary>
        public static DbConnection Conn
        {
            get { return m_conn; }
            set
            {
                m_conn = value;
                // Only SqlConnection is recognised; an OleDbConnection or any other provider's
                // connection is treated as OleAccess and gets OleDbParameter objects.
                if (m_conn is SqlConnection)
                    m_dbType = DbType.Sql;
                else
                    m_dbType = DbType.OleAccess;
            }
        }

#region 对外访问方法接口
       ///<summary>
       ///写整数.如配置条目不存在,则创建之.
       ///</summary>
       /// <param name="key">条目名称</param>
       /// <param name="value">整数值</param>
       /// <returns>成功true,失败false</returns>
        public static  bool IniDbWriteInt(string key, int value)
        {
            // The integer is stored as its decimal text, so 42 becomes "42", which IniDbReadInt
            // parses back.
            return IniDbWrite(key, value.ToString());
        }
        ///<summary>
        ///写字符串.如配置条目不存在,则创建之.
        ///</summary>
        /// <param name="key">条目名称</param>
        /// <param name="value">字符串值</param>
        /// <returns>成功true,失败false</returns>
        public static  bool IniDbWriteString(string key, string value)
        {
            return IniDbWrite(key, value);
        }
        ///<summary>
        ///读字符串.如配置条目不存在,则返回缺省值
        ///</summary>
        /// <param name="key">条目名称</param>
        /// <param name="value">字符串缺省值</param>
        /// <returns>返回条目值,或者缺省值</returns>
        public static  string IniDbReadString(string key, string value)
        {
            // value holds the default on the way in, and IniDbRead overwrites it only when it
            // finds a non-empty string.
            IniDbRead(key, ref value);
            return value;
        }
        ///<summary>
        ///读整数.如配置条目不存在,则返回缺省值
        ///</summary>
        /// <param name="key">条目名称</param>
        /// <param name="value">整数缺省值</param>
        /// <returns>返回条目值,或者缺省值</returns>
        public static  int IniDbReadInt(string key, int value)
        {

            int iRetval = value;
            string sValue = "";
            // A missing key, an empty value or a read error leaves the default. A stored value
            // that is not an int, such as "abc" or "99999999999", also gives the default because
            // TryParse fails.
            if (IniDbRead(key, ref sValue))
            {
                if (!int.TryParse(sValue, out iRetval))
                {
                    iRetval = value;
                }
            }
            return iRetval;
        }
        ///<summary>
        ///删除指定条目.如配置条目不存在返回false.
        ///</summary>
        /// <param name="key">条目名称</param>
        /// <returns>成功返回true，否则false</returns>
        public static  bool IniDbDelete(string key)
        {
            try
            {
                DbCommand myCmd = Conn.CreateCommand();
                myCmd.CommandText = string.Format("delete from {0} where {1}=@key ",m_strTable,m_strKey);
                // A null key is sent as an empty string, so the parameter always has a value.
                myCmd.Parameters.Add(m_dbType == DbType.Sql ? (DbParameter)new SqlParameter("@key", key ?? "") : new OleDbParameter("@key", key ?? ""));
                myCmd.ExecuteNonQuery();
                myCmd.Dispose();
                // Returns true whenever the delete statement runs, whether or not a row matched.
                return true;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error<<{0}>>", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            return false;

        }
#endregion

        ///<summary>
        /// 数据库写操作函数.返回此操作是否成功.	如无对应主键条目,则创建之.
        ///</summary>
        /// <param name="key">条目名称</param>
        /// <param name="value">写入值</param>
        /// <returns>成功true,失败false</returns>
        private static  bool IniDbWrite(string key, string value)
        {
           

            bool fAdd = true;
            // The existence check is a separate query run before the write. If it errors it
            // reports false, and the write then tries an insert.
            if (IniDbExist(key))
            {
                //存在,则不需创建.
                fAdd = false;
            }
            try
            {
                DbCommand myCmd = Conn.CreateCommand();
                DbParameter parameterKey, parameterValue;
                if (m_dbType == DbType.Sql)
                {
                    parameterKey = new SqlParameter("@key", key ?? "");
                    // A null value is stored as DBNull, and IniDbRead later treats that NULL as
                    // missing.
                    parameterValue = new SqlParameter("@value", (object)value ?? DBNull.Value);
                }
                else
                {
                    parameterKey = new OleDbParameter("@key", key ?? "");
                    parameterValue = new OleDbParameter("@value", (object)value ?? DBNull.Value);
                }

                if (fAdd)
                {
                    //创建
                    myCmd.CommandText = string.Format("insert into {0}({1}, {2}) values(@key, @value)", m_strTable, m_strKey,m_strValue);
                    myCmd.Parameters.Add(parameterKey);
                    myCmd.Parameters.Add(parameterValue);
                    // Success means at least one affected row; zero rows falls through to return
                    // false.
                    if (myCmd.ExecuteNonQuery() > 0)    //创建过程成功
                        return true;
                } 
                else
                {
                    //修改
                    myCmd.CommandText = string.Format("update {0} set {1}=@value where {2}=@key", m_strTable, m_strValue, m_strKey);
                    // OleDb binds parameters by position, not by name, so they are added in the
                    // order they appear in the SQL: value before key here, key before value in the
                    // insert.
                    myCmd.Parameters.Add(parameterValue);
                    myCmd.Parameters.Add(parameterKey);
                    if (myCmd.ExecuteNonQuery() > 0)	    //修改过程成功
                        return true;
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error<<{0}>>", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            return false;
        }
        ///<summary>
        /// 主键条目是否存在,条目不存在返回false.
        ///</summary>
        /// <param name="key">要查询的主键</param>
        /// <returns>存在返回true,否则false</returns>
        private static  bool IniDbExist(string key)
        {
            try
            {
                DbCommand myCmd = Conn.CreateCommand();
                myCmd.CommandText = string.Format("select count(*) from {0} where {1}=@key ",m_strTable,m_strKey);
                myCmd.Parameters.Add(m_dbType == DbType.Sql ? (DbParameter)new SqlParameter("@key", key ?? "") : new OleDbParameter("@key", key ?? ""));
                // count(*) comes back boxed and is unboxed as int. If the provider returns another
                // numeric type the cast throws, and the catch reports false.
                int count = (int)myCmd.ExecuteScalar();
                myCmd.Dispose();
                return count != 0;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error<<{0}>>", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            return false;
        }
        ///<summary>
        /// 主键条目读取.如主键条目不存在返回false.对value不做改动.
        ///</summary>
        /// <param name="key">要查询的主键</param>
        /// <param name="value">返回查询结果所保存的字符串</param>
        /// <returns>存在返回true,否则false</returns>
        private static  bool IniDbRead(string key, ref string value)
        {
            try
            {
                DbCommand myCmd = Conn.CreateCommand();
                myCmd.CommandText = string.Format("select {0} from {1} where {2}=@key ",m_strValue,m_strTable,m_strKey);
                myCmd.Parameters.Add(m_dbType == DbType.Sql ? (DbParameter)new SqlParameter("@key", key ?? "") : new OleDbParameter("@key", key ?? ""));
                // The as cast gives null for a missing row, for DBNull and for a non-string
                // column. All of these, like an empty string, count as not found and leave value
                // untouched.
                string sValue = myCmd.ExecuteScalar() as string;
                myCmd.Dispose();
                if (!string.IsNullOrEmpty(sValue))
                {
                    value = sValue;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error<<{0}>>", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            return false;			
        }

    }
}
