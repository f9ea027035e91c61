/*
 * Wraps one SqlConnection to SQL Server. InitDb opens it with the login stored in the base fields
 * and publishes the last instance that connected successfully through the static ThisConnect.
 * BackupDb and RestoreDb send T-SQL backup and restore statements for the stored database name,
 * with QuoteName and SqlLiteral escaping the name and the path. RestoreDb and KillRemoteConn both
 * read the database's session ids from sysprocesses and KILL them. KillRemoteConn does this on a
 * separate connection and spares sessions whose net library is lpc.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace ZalneNex.Db
{
    public class SqlConn : BaseDbConn
    {
        /// <summary>
        /// Set only by a successful InitDb, so it stays null until then; a later successful InitDb
        /// on another instance replaces it.
        /// </summary>
        public static SqlConn ThisConnect = null;
        private SqlConnection m_dbSqlConn;
        public SqlConnection Conn
        {
            get { return m_dbSqlConn; }
        }
        /// <summary>
        /// Only the Open state counts, so Connecting, Broken and Closed all read as false.
        /// </summary>
        public bool IsOpened
        {
            get { return m_dbSqlConn.State == ConnectionState.Open; }
        }
        /// <summary>
        /// The SqlConnection is created once here and reused across InitDb calls; only its
        /// connection string changes.
        /// </summary>
        public SqlConn()
        {
            m_dbSqlConn = new SqlConnection();
            m_dbSqlConn.StateChange += new StateChangeEventHandler(m_dbSqlConn_StateChange);
        }
        private void m_dbSqlConn_StateChange(object sender, StateChangeEventArgs e)
        {

            Console.WriteLine(e.OriginalState);
            Console.WriteLine(e.CurrentState);
        }
        /// <summary>
        /// Brackets an identifier and doubles any ], so my]db becomes [my]]db]. Null becomes [].
        /// </summary>
        private static string QuoteName(string strName)
        {
            return "[" + (strName ?? "").Replace("]", "]]") + "]";
        }
        /// <summary>
        /// Doubles single quotes for use inside a '...' literal, so O'Brien becomes O''Brien. The
        /// caller adds the surrounding quotes.
        /// </summary>
        private static string SqlLiteral(string strValue)
        {
            return (strValue ?? "").Replace("'", "''");
        }
        /// <summary>
        /// The connection is closed first because ConnectionString cannot be set on an open
        /// SqlConnection. The base call's result is ignored since it always returns true.
        /// </summary>
        public override bool InitDb(string strServer, string strDbName, string strUser, string strPswd)
        {
            base.InitDb(strServer, strDbName, strUser, strPswd);
            if (IsOpened)
            {
                m_dbSqlConn.Close();
            }
            if (OpenDb(m_dbSqlConn, strServer, strDbName, strUser, strPswd))
            {
                Console.WriteLine("连接数据库成功。。。。");
                SqlConn.ThisConnect = this;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds its own connection string rather than calling GetSqlConnString, so it has no
        /// Asynchronous Processing entry. Only SqlException is caught; any other exception from
        /// Open reaches the caller.
        /// </summary>
        public bool OpenDb(SqlConnection conn, string strServer, string strDbName, string strUser, string strPswd)
        {

            string str = string.Format("server={0};Initial catalog={1};user ID={2};password={3};",
                strServer, strDbName, strUser, strPswd);
            conn.ConnectionString = str;
            try
            {
                conn.Open();
                return true;
            }
            catch (SqlException e)
            {
                DbFunc.ShowDbErr(e, "OpenDb");
            }
            return false;
        }
        /// <summary>
        /// Returns true in every case, whether or not the connection was open.
        /// </summary>
        public bool CloseDb()
        {
            if (IsOpened)
            {
                m_dbSqlConn.Close();
                Console.WriteLine("关闭数据库！");
            }

            return true;

        }
        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="strPath">备份文件的完整路径</param>
        /// <returns></returns>
        public bool BackupDb(string strPath)
        {

            // Returns false without doing anything unless the main connection is open. WITH FORMAT
            // writes a new media set to the file, and the path is resolved on the database server,
            // which writes the backup.
            if (IsOpened)
            {
                try
                {
                    SqlCommand cmd = m_dbSqlConn.CreateCommand();
                    cmd.CommandText = "backup database " + QuoteName(m_strDbName) + " to disk='" + SqlLiteral(strPath) + "' with format, name='backup from code'";
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (SqlException e)
                {
                    Console.WriteLine("Error<<BackupDb>>:{0}:{1}", e.GetType().ToString(), e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// 还原数据库(使用SQL命令方式还原)
        /// </summary>
        /// <param name="strPath">备份文件的完整路径</param>
        /// <returns></returns>
        public bool RestoreDb(string strPath)
        {
            // Runs in this order: list the sessions on the database from master, KILL each one,
            // switch to the database, restore from master, then switch to the restored database
            // inside a transaction. Only SqlException is caught.
            if (IsOpened)
            {
                SqlDataReader reader = null;
                SqlCommand cmd = Conn.CreateCommand();
                SqlTransaction tr = null;
                try
                {
                    ArrayList alSPID = new ArrayList();
                    cmd.CommandText = String.Format("use master " +
                             "SELECT spid FROM sysprocesses,sysdatabases " +
                             "WHERE sysprocesses.dbid=sysdatabases.dbid AND sysdatabases.Name='{0}'", SqlLiteral(m_strDbName));
                    //KILL all spid in this database
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // GetInt16 matches the smallint spid column. All ids are collected before
                        // any KILL because the open reader must be closed before the command can
                        // run another statement.
                        alSPID.Add(reader.GetInt16(0));
                    }
                    reader.Close();
                    foreach (short aSPID in alSPID)
                    {
                        cmd.CommandText = "KILL " + aSPID;
                        cmd.ExecuteNonQuery();
                    }
                    // The use statement and the restore run outside the transaction, which begins
                    // only afterward: SQL Server refuses a restore inside a transaction.
                    cmd.CommandText = "use " + QuoteName(m_strDbName);
                    cmd.ExecuteNonQuery();

                    //RESTORE DATABASE
                    cmd.CommandText = String.Format("use master " +
                                "restore database {0} " +
                                "from disk='{1}'", QuoteName(m_strDbName), SqlLiteral(strPath));
                    cmd.ExecuteNonQuery();
                    tr = Conn.BeginTransaction();
                    cmd.Transaction = tr;
                    //连接到还原的数据库
                    cmd.CommandText = "use " + QuoteName(m_strDbName);
                    cmd.ExecuteNonQuery();
                    tr.Commit();
                    return true;
                }
                catch (SqlException e)
                {
                    DbFunc.ShowDbErr(e, "RestoreDb");
                    // Rolls back only when the failure happened after the transaction began;
                    // earlier failures leave tr null.
                    if (tr != null) tr.Rollback();
                }
                finally
                {
                    if (reader != null) reader.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// 断开数据库的其他非本机连接
        /// </summary>
        /// <returns></returns>
        public bool KillRemoteConn()
        {
            SqlDataReader reader = null;
            try
            {
                Dictionary<short, string> dicSPID = new Dictionary<short, string>();
                using (SqlConnection dbSqlConn = new SqlConnection())
                {
                    if (!OpenDb(dbSqlConn, m_strServer, m_strDbName, m_strUser, m_strPswd))
                    {
                        return false;
                    }
                    SqlCommand cmd = dbSqlConn.CreateCommand();
                    cmd.CommandText = "use master " +
                        "SELECT spid,net_library FROM sysprocesses,sysdatabases " +
                        "WHERE sysprocesses.dbid=sysdatabases.dbid AND sysdatabases.Name='" + SqlLiteral(m_strDbName) + "'";
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        short spid = reader.GetInt16(0);
                        string net_lib = reader.GetString(1).ToLower();
                        // A session running a parallel query has one row per worker, so its spid
                        // can come more than once.
                        dicSPID[spid] = net_lib;
                    }
                    reader.Close();
                    Console.WriteLine(dicSPID.Count);

                    foreach (KeyValuePair<short, string> kvp in dicSPID)
                    {
                        // Trim strips the padding of the fixed-width net_library value, which was
                        // already lowercased when read, so the comparison ignores case.
                        if (kvp.Value.Trim() != "lpc")
                        {
                            cmd.CommandText = "KILL " + kvp.Key;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    dbSqlConn.Close();
                }
                return true;
            }
            catch (SqlException e)
            {
                Console.WriteLine("Error<<KillRemoteConn>>:{0}:{1}", e.GetType().ToString(), e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            return false;
        }
    }
}
