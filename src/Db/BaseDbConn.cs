/*
 * Builds connection strings for SQL Server (through OLE DB or SqlClient) and for Access, and
 * offers static helpers that each run one query on an OleDbConnection or command the caller has
 * already opened: delete by ID, existence check, column maximum and row count. The instance
 * members keep key/value pairs in a table named 配置. WriteDbIni asks ExistDbIni whether the key is
 * present and then picks insert or update, and the int and string wrappers convert values around
 * WriteDbIni and ReadDbIni. Each database helper catches exceptions, prints them to the console
 * and returns false or -1 instead of throwing.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;


namespace ZalneNex.Db
{
    public class BaseDbConn
    {
        /// <summary>
        /// Server, database, user and password as last passed to InitDb; SqlConn reuses them to
        /// open its own extra connection.
        /// </summary>
        protected string m_strServer;
        protected string m_strDbName;
        protected string m_strUser;
        protected string m_strPswd;

        /// <summary>
        /// The base version only stores the four values and always reports success; SqlConn calls
        /// it first and then opens the real connection.
        /// </summary>
        public virtual bool InitDb(string strServer, string strDbName, string strUser, string strPswd)
        {
            m_strServer = strServer;
            m_strDbName = strDbName;
            m_strUser = strUser;
            m_strPswd = strPswd;
            return true;
        }

        /// <summary>
        /// Placeholders are filled in order server, catalog, user, password; for example ("srv",
        /// "db", "u", "p") gives Data Source=srv;Initial Catalog=db;User ID=u;Password=p after the
        /// provider part.
        /// </summary>
        public static string GetOleDbSqlConnString(string ip, string dbName, string user, string pswd)
        {
            string strConn = @"Provider=SQLOLEDB.1;Data Source={0};Initial Catalog={1};User ID={2};Password={3};";

            string newConn = string.Format(strConn, ip, dbName, user, pswd);
            return newConn;
        }

        public static string GetSqlConnString(string ip, string dbName, string user, string pswd)
        {
            // Same fields as the OLE DB form, without a Provider entry and with Asynchronous
            // Processing=true added.
            string strConn = @"Data Source={0};Initial Catalog={1};User ID={2};Password={3};Asynchronous Processing=true";
            string newConn = string.Format(strConn, ip, dbName, user, pswd);
            return newConn;

        }
        /// <summary>
        /// access数据库连接
        /// </summary>
        public static string GetAccessConnString(string path, string pswd)
        {
            // The Access password goes in the Jet-specific Database Password property rather than
            // in User ID or Password.
            string str = string.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};"
                   + "Jet OLEDB:Database Password={1};",
                   path, pswd);
            return str;
        }
        /// <summary>
        /// Returns true only when at least one row was deleted; a missing ID and any exception both
        /// give false. The command is disposed by the using block.
        /// </summary>
        public static bool DeleteRecordByID(OleDbConnection conn, string tableName, int ID)
        {
            try
            {
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "delete from " + tableName + " where ID=" + ID;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<删除_{0}>>:{1}:{2}", tableName, e.GetType().ToString(), e.Message);
            }
            return false;

        }
        /// <summary>
        /// The table and field names are formatted into the text, and the value is bound to the
        /// positional ? placeholder, with null sent as an empty string. An error also returns
        /// false, so a failure reads the same as "no such row".
        /// </summary>
        public static bool IsRecordExist(OleDbConnection conn, string strTable, string strField, string strValue)
        {
            try
            {
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format(@"select count(*) from {0} where {1}=?", strTable, strField);
                    cmd.Parameters.Add(new OleDbParameter("@value", strValue ?? ""));
                    // If the provider returns count(*) as anything other than an int, the cast
                    // throws, and the catch turns that into false.
                    int iCount = (int)cmd.ExecuteScalar();
                    cmd.Dispose();
                    return iCount != 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<IsRecordExist_{0}>>:{1}:{2}", strTable, e.GetType().ToString(), e.Message);
            }
            return false;
        }
        /// <summary>
        /// 取数据表中ID字段的最大值
        /// </summary>
        public static int GetMaxID(OleDbCommand cmd, string strTable, string strField)
        {
            Debug.Assert(strTable.Length != 0);
            cmd.CommandText = string.Format(@"select MAX({0}) from {1}", strField, strTable);
            OleDbDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    object obj = dr.GetValue(0);
                    dr.Close();
                    if (obj.GetType() != typeof(DBNull))
                    {
                        return (int)obj;
                    }
                }
                return -1;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<GetMaxID_{2}>>:{0}:{1}", e.GetType().ToString(), e.Message, strTable);
            }
            finally
            {
                // Closes the reader on every path, including the early returns inside the try.
                if (dr != null) dr.Close();
            }
            return -1;

        }
        /// <summary>
        /// 取数据表的记录数
        /// </summary>
        /// <returns>-1为发生错误</returns>
        public static int GetRecordCount(OleDbConnection conn, string strTable, string strField, bool bDistinct)
        {
            Debug.Assert(strTable.Length != 0);
            if (strField.Length == 0) bDistinct = false;
            try
            {
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format(@"select count({0}{1}) from {2}", bDistinct ? "DISTINCT " : "", strField.Length > 0 ? strField : "*", strTable);
                int iCount = (int)cmd.ExecuteScalar();
                cmd.Dispose();
                return iCount;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<GetRecordCount_{2}>>:{0}:{1}", e.GetType().ToString(), e.Message, strTable);
            }
            return -1;
        }
        #region 取写配置文件
        /// <summary>
        /// Upsert done as two separate statements with no transaction: first an existence check,
        /// then an insert or an update. Returns true only if that statement affected a row. If
        /// ExistDbIni fails, it reports false and an insert is attempted.
        /// </summary>
        bool WriteDbIni(OleDbConnection conn, string key, string value)
        {
            bool bInsert = true;
            if (ExistDbIni(conn, key))
            {
                bInsert = false;
            }
            try
            {
                OleDbCommand cmd = conn.CreateCommand();
                if (bInsert)
                {
                    cmd.CommandText = "insert into 配置([key], [value]) values(?, ?)";
                    // OLE DB binds ? placeholders by position, not by name, so the order in which
                    // parameters are added must follow the placeholders. The update below adds
                    // value before key for this reason.
                    cmd.Parameters.Add(new OleDbParameter("@[key]", key));
                    cmd.Parameters.Add(new OleDbParameter("@[value]", value));
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    cmd.CommandText = "update 配置 set [value]=? where [key]=?";
                    cmd.Parameters.Add(new OleDbParameter("@[value]", value));
                    cmd.Parameters.Add(new OleDbParameter("@[key]", key));
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<WriteDbIni>>:{0}:{1}", e.GetType().ToString(), e.Message);
            }
            return false;
        }
        /// <summary>
        /// True when at least one row has the key. A null key is matched as an empty string, and
        /// errors give false.
        /// </summary>
        private bool ExistDbIni(OleDbConnection conn, string key)
        {
            try
            {
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select count(*) from 配置 where [key]=? ";
                cmd.Parameters.Add(new OleDbParameter("@[key]", key ?? ""));
                int iCount = (int)cmd.ExecuteScalar();
                cmd.Dispose();
                return iCount != 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<ExistDbIni>>:{0}:{1}", e.GetType().ToString(), e.Message);
            }
            return false;
        }
        /// <summary>
        /// Overwrites value only when the stored [value] is a non-empty string. A missing row
        /// (ExecuteScalar returns null), DBNull, a non-string column or empty text all leave value
        /// as it was and return false.
        /// </summary>
        private bool ReadDbIni(OleDbConnection conn, string key, ref string value)
        {
            try
            {
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select [value] from 配置 where [key]=? ";
                cmd.Parameters.Add(new OleDbParameter("@[key]", key ?? ""));
                string s = cmd.ExecuteScalar() as string;
                cmd.Dispose();
                if (!string.IsNullOrEmpty(s))
                {
                    value = s;
                }
                return !string.IsNullOrEmpty(s);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<ReadDbIni>>:{0}:{1}", e.GetType().ToString(), e.Message);
            }
            return false;
        }
        /// <summary>
        /// 从Access数据库写int值到配置表
        /// </summary>
        public bool WriteDbIniInt(OleDbConnection conn, string key, int value)
        {
            return WriteDbIni(conn, key, value.ToString());
        }
        /// <summary>
        /// 从Access数据库写string值到配置表
        /// </summary>
        public bool WriteDbIniString(OleDbConnection conn, string key, string value)
        {
            return WriteDbIni(conn, key, value);
        }
        /// <summary>
        /// 从Access数据库读取sring值
        /// </summary>
        public string ReadDbIniString(OleDbConnection conn, string key, string 返回value)
        {
            // The third argument is the default. It comes back unchanged when the key is missing
            // or its value is empty.
            ReadDbIni(conn, key, ref 返回value);
            return 返回value;
        }
        /// <summary>
        /// 从Access数据库读取int值
        /// </summary>
        public int ReadDbIniInt(OleDbConnection conn, string key, int 返回value)
        {
            // Example: stored "42" gives 42; stored "abc" fails to parse and gives the default; a
            // missing key gives the default without parsing.
            int v = 返回value;
            string sv = "";
            if (ReadDbIni(conn, key, ref sv))
            {
                // On failure TryParse writes 0 into v, so the default has to be put back.
                if (!int.TryParse(sv, out v))
                {
                    v = 返回value;
                }
            }
            return v;
        }
        /// <summary>
        /// Returns true whenever the delete ran, even if no row had the key, and false only on an
        /// exception.
        /// </summary>
        public bool DeletDbIni(OleDbConnection conn, string key)
        {
            try
            {
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from 配置 where [key]=? ";
                cmd.Parameters.Add(new OleDbParameter("@[key]", key ?? ""));
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error<<DeletDbIni>>:{0}:{1}", e.GetType().ToString(), e.Message);
            }
            return false;
        }
        #endregion
    }



}
