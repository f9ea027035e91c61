using System;
using System.Data;
using System.Data.OleDb;

namespace ZalneNex.Db
{
	///   <summary>
	///   OleDb连接对象包装类
	///   </summary>
	public class OleConn: BaseDbConn
	{
		/// <summary>
		/// Static and shared by every instance; each successful InitDb overwrites it with the
		/// instance that last connected.
		/// </summary>
		public static OleConn ThisConnect;							//要使用的数据库连接
		private OleDbConnection		m_dbOleConn;						//由私有变量控制访问

		//由<Trans>控制事务的开始、提交和结束
		public static OleDbTransaction	Trans;							//当前的事务，==null表示没有事务
		public bool IsTrans
		{
			get {return (Trans!=null);}
		}

		///   <summary>
		///   取DbConnection对象，共应用程序其它地方使用（如查询）
		///   </summary>
		public OleDbConnection Conn
		{
			get{return m_dbOleConn;}
		}

		/// <summary>
		/// 连接是否打开
		/// </summary>
		public bool IsOpened
		{
			get{
				// ResetState re-reads the provider state so a connection dropped by the server
				// reports closed instead of the cached Open.
				m_dbOleConn.ResetState();//重新读取连接状态
				return (m_dbOleConn.State == ConnectionState.Open);}
		}

		/// <summary>
		/// 构造函数，不打开数据库
		/// </summary>
		public OleConn()
		{
			m_dbOleConn = new OleDbConnection();
		}

		///	<summary>
		///	对于要连接的Ole类型数据库进行初始化。
		///	</summary>
		///	<param name="strServer">数据库服务器名称or IP地址</param>
		///	<param name="strDbName">数据库名称</param>
		///	<param name="strUser">登录用户名</param>
		///	<param name="strPswd">登录密码</param>
		///	<returns>false: 失败 true 成功</returns>
		public override bool InitDb(string strServer,string strDbName,string strUser,string strPswd)
		{
			// Calls the base first so the server, database, user and password are stored for later
			// reuse by KillRemoteConn.
			base.InitDb(strServer,strDbName,strUser,strPswd);
			if (IsOpened)
			{
				// The connection must be closed before the connection string is replaced, because
				// an open OleDbConnection rejects a new ConnectionString.
				m_dbOleConn.Close();
			}
			if (OpenDb(m_dbOleConn,strServer,strDbName,strUser,strPswd))
			{
				Console.WriteLine("连接数据库成功。。。。");
				ThisConnect = this;
				return true;
			}
			return false;
		}

		///	<summary>
		///	对于要连接的Ole类型数据库进行初始化。
		///	</summary>
		///	<param name="strDataSource">access数据库文件路径</param>
		///	<param name="strPswd">登录密码</param>
		///	<returns>false: 失败 true 成功</returns>
		public bool InitDb(string strDataSource, string strPswd)
		{
			// Only the database path and password are recorded; the server and user fields keep
			// whatever an earlier call set.
			m_strDbName = strDataSource;
			m_strPswd = strPswd;
			if (IsOpened)
			{
				m_dbOleConn.Close();
			}
			if (OpenDb(m_dbOleConn,strDataSource,strPswd))
			{
				Console.WriteLine("连接数据库成功。。。。");
				ThisConnect = this;
				return true;
			}
			return false;
		}

		///	<summary>
		///	用默认值连接数据库
		///	</summary>
		///	<param name="conn">要打开的连接</param>
		///	<param name="strServer">数据库服务器名称or IP地址</param>
		///	<param name="strDbName">数据库名称</param>
		///	<param name="strUser">登录用户名</param>
		///	<param name="strPswd">登录密码</param>
		///	<returns>false: 失败 true 成功</returns>
		public bool OpenDb(OleDbConnection conn,string strServer, string strDbName, string strUser, string strPswd)
		{
			#region 连接数据库
			String strConnection = "Provider=SQLOLEDB.1;" + "Data Source=" + strServer + ";";
			strConnection += "Initial Catalog=" + strDbName + ";";
			strConnection += "User ID=" + strUser + ";";
			strConnection += "Password=" + strPswd + ";";
			conn.ConnectionString = strConnection;
			try
			{
				conn.Open();
				return true;
			}
			catch (OleDbException e)
			{
				// The failure is reported through DbFunc.ShowDbErr and the method returns false;
				// only OleDbException is caught, so other exceptions from Open propagate.
				DbFunc.ShowDbErr(e,"OpenDb");
			}
			return false;
			#endregion
		}

		///	<summary>
		///	用默认值连接数据库
		///	</summary>
		///	<param name="conn">要打开的连接</param>
		///	<param name="strDataSource">Access数据库文件路径</param>
		///	<param name="strPswd">登录密码</param>
		///	<returns>false: 失败 true 成功</returns>
		public bool OpenDb(OleDbConnection conn, string strDataSource, string strPswd)
		{
			String strConnection = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password={0};Data Source={1}",strPswd,strDataSource);
			conn.ConnectionString = strConnection;
			try
			{
				conn.Open();
				return true;
			}
			catch (OleDbException e)
			{
				DbFunc.ShowDbErr(e, "OpenDb");
			}
			return false;
		}

		///	<summary>
		///	关闭数据库连接
		///	</summary>
		///	<returns>false: 失败 true 成功</returns>
		public bool CloseDb()
		{
			if (IsOpened)
			{
				m_dbOleConn.Close();
				Console.WriteLine("关闭数据库！");
			}
			return true;
		}

		///	<summary>
		///	SQL字符串常量转义（单引号加倍）
		///	</summary>
		private static string QuoteLiteral(string str)
		{
			// Null passes through unchanged; doubling quotes keeps a value such as O'Brien inside
			// a single-quoted SQL literal.
			return (str == null) ? str : str.Replace("'", "''");
		}

		///	<summary>
		///	SQL标识符加方括号
		///	</summary>
		private static string QuoteName(string str)
		{
			// Null becomes an empty identifier "[]"; a closing bracket is doubled, so a]b becomes
			// [a]]b].
			return "[" + (str ?? "").Replace("]", "]]") + "]";
		}

		///	<summary>
		///	备份数据库
		///	</summary>
		///	<param name="strPath">备份路径，如"D:\\test.bak"</param>
		///	<returns>false: 失败 true 成功</returns>
		public bool BackupDb(string strPath)
		{
			if (IsOpened)
			{
				try
				{
					OleDbCommand Cmd = Conn.CreateCommand();
					// The name is taken from the live connection, so the backup covers whatever
					// database is current at the moment of the call.
					Cmd.CommandText = "backup database "+QuoteName(m_dbOleConn.Database)+" to disk='" + QuoteLiteral(strPath) + "' with format, name='backup from code'";
					Cmd.ExecuteNonQuery();
					return true;
				}
				catch (OleDbException e)
				{
					Console.WriteLine("Error<<BackupDb>>:{0}:{1}", e.GetType().ToString(), e.Message);
				}
			}
			return false;
		}

		///	<summary>
		///	恢复数据库
		///	</summary>
		///	<param name="strPath">恢复路径，如"D:\\test.bak"</param>
		///	<returns>false: 失败 true 成功</returns>
		public bool RestoreDb(string strPath)
		{
			if (IsOpened)
			{
				OleDbDataReader reader = null;
				OleDbCommand Cmd = Conn.CreateCommand();
				OleDbTransaction tran = null;
				try
				{
					System.Collections.ArrayList arrSpid = new System.Collections.ArrayList();
					string strDb= Conn.Database;
					//需要kill掉这个连接
					Cmd.CommandText = string.Format("use master SELECT spid FROM sysprocesses,sysdatabases WHERE sysprocesses.dbid=sysdatabases.dbid AND sysdatabases.Name='{0}'", QuoteLiteral(strDb));
					reader = Cmd.ExecuteReader();
					while (reader.Read())
					{
						// GetInt16 assumes spid is a smallint column; a different column type
						// throws an InvalidCastException, which is not caught here.
						arrSpid.Add(reader.GetInt16(0));
					}
					// The reader must be closed before the same command and connection run KILL
					// statements.
					reader.Close();
					// The spid list leaves out this connection's own session, which the use master
					// before the SELECT has moved out of the target database.
					foreach (short Spid in arrSpid)
					{
						Cmd.CommandText = "KILL " + Spid;
						Cmd.ExecuteNonQuery();
					}
					//恢复
					Cmd.CommandText = string.Format("use {0}",QuoteName(strDb));
					Cmd.ExecuteNonQuery();
					// The RESTORE runs before the transaction begins, since SQL Server refuses it
					// inside one; on an OleDbException the method returns false.
					Cmd.CommandText = string.Format("use master restore database {0} from disk='{1}'",QuoteName(strDb),QuoteLiteral(strPath));
					Cmd.ExecuteNonQuery();
					tran = Conn.BeginTransaction();
					Cmd.Transaction = tran;
					Cmd.CommandText = string.Format("use {0}", QuoteName(strDb));
					Cmd.ExecuteNonQuery();
					tran.Commit();
					return true;
				}
				catch (OleDbException e)
				{
					Console.WriteLine("Error<<RestoreDb>>:{0}:{1}",e.GetType().ToString(),e.Message);
					if (tran != null)
						tran.Rollback();
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
			return false;
		}

		///	<summary>
		///	杀掉远端的数据连接（除非是本地连接）
		///	</summary>
		///	<returns>false: 失败 true 成功</returns>
		public bool KillRemoteConn()
		{
			OleDbDataReader reader = null;
			try
			{
				System.Collections.Generic.Dictionary<Int16, string> dictUser = new System.Collections.Generic.Dictionary<Int16, string>();
				// A separate connection is used, so the main connection keeps its current state
				// while sessions are being listed and killed.
				using (OleDbConnection conn = new OleDbConnection())
				{
					if (OpenDb(conn, m_strServer, m_strDbName, m_strUser, m_strPswd) == false)
					{
						return false;
					}
					OleDbCommand Cmd = conn.CreateCommand();
					Cmd.CommandText = string.Format("use master SELECT spid,net_library FROM sysprocesses,sysdatabases WHERE sysprocesses.dbid=sysdatabases.dbid AND sysdatabases.Name='{0}'", QuoteLiteral(m_strDbName));
					reader = Cmd.ExecuteReader();
					while (reader.Read())
					{
						Int16 spid = reader.GetInt16(0);
						string net_library = reader.GetString(1).ToLower();
						// A session running a parallel query has one row per worker, so its spid
						// can come more than once.
						dictUser[spid] = net_library;
					}
					reader.Close();
					foreach (System.Collections.Generic.KeyValuePair<Int16, string> pair in dictUser)
					{
						//如果不是本地连接则关闭（net_library=lpc为本地连接)
						if(pair.Value.Trim() != "lpc")
						{
							Cmd.CommandText = "KILL " + pair.Key;
							Cmd.ExecuteNonQuery();
						}
					}
					conn.Close();
				}
				return true;
			}
			catch (OleDbException e)
			{
				Console.WriteLine("Error<<KillRemoteConn>>:{0}:{1}", e.GetType().ToString(), e.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return false;
		}

		///	<summary>
		///	 当前表示开始Transaction
		///	</summary>
		public virtual void BeginTrans()
		{
			// Any existing Trans reference is replaced without being committed or rolled back
			// first.
			Trans = Conn.BeginTransaction();
		}

		///	<summary>
		///	当前表示提交Transaction
		///	</summary>
		public virtual void Commit()
		{
			if(Trans==null)return;
			Trans.Commit();
			// Clearing the field is what makes IsTrans false, so later commands run without a
			// transaction.
			Trans = null;
		}

		///	<summary>
		///	当前表示Rollback
		///	</summary>
		public virtual void Rollback()
		{
			if(Trans==null)return;
			Trans.Rollback();
			Trans = null;
		}

		///	<summary>
		///	执行SQL语句，返回DataTable
		///	</summary>
		///	<param name="strSql">查询SQL</param>
		///	<returns>
		///	DataTable, 没有结果时返回null
		///	</returns>
		public DataTable ExecuteForTable(string strSql)
		{
			if (IsOpened)
			{
				try
				{
					// The provider demands the pending transaction on every command, as in
					// ExecuteScale and ExecuteNonQuery.
					OleDbDataAdapter adapter = new OleDbDataAdapter(strSql, m_dbOleConn);
					if (IsTrans)
						adapter.SelectCommand.Transaction = Trans;
					DataTable tbRet = new DataTable();
					adapter.Fill(tbRet);
					return tbRet;
				}
				catch (System.Exception e)
				{
					Console.WriteLine("Error_{0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
					Console.WriteLine("{0}", e.Message);
				}
			}
			// Null is returned both when the connection is closed and when the query fails.
			return null;
		}

		///	<summary>
		///	执行SQL语句，返回结果集第一行第一列的值
		///	</summary>
		///	<param name="strSql">SQL语句</param>
		///	<returns>object, 失败时返回null</returns>
		public object ExecuteScale(String strSql)
		{
			if (IsOpened)
			{
				try
				{
					OleDbCommand Cmd = m_dbOleConn.CreateCommand();
					if (IsTrans)
						Cmd.Transaction = Trans;
					Cmd.CommandText = strSql;
					return Cmd.ExecuteScalar();
				}
				catch (System.Exception e)
				{
					Console.WriteLine("Error_{0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
					Console.WriteLine("{0}", e.Message);
				}
			}
			return null;
		}

		///	<summary>
		///	执行SQL语句，这种不返回数据结果的语句，如INSERT,DELETE,UPDATE语句
		///	</summary>
		///	<param name="strSql">SQL语句</param>
		///	<returns>int</returns>
		public int ExecuteNonQuery(String strSql)
		{
			if (IsOpened)
			{
				try
				{
					OleDbCommand Cmd = m_dbOleConn.CreateCommand();
					if (IsTrans)
						Cmd.Transaction = Trans;
					Cmd.CommandText = strSql;
					return Cmd.ExecuteNonQuery();
				}
				catch (System.Exception e)
				{
					Console.WriteLine("Error_{0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
					Console.WriteLine("{0}", e.Message);
				}
			}
			// Zero is returned both when the connection is closed and when the statement fails,
			// which matches a statement that affected no rows.
			return 0;
		}
	}
};
