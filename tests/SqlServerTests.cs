/*
 * Starts one server process through mono, reads the port it chose from its first output line, and
 * shares it as a class fixture with every SqlServerTests test. Each test creates its own database
 * from config.sql and opens it with SqlConn. Ini's database settings are static state (connection,
 * table and column names), so a test that changes them restores them in finally. Raw connections
 * use Pooling=false, so disposing one ends its session.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;
using ZalneNex.Db;

/// <summary>
/// Starts the SQL Server stand-in on a free port of 127.0.0.1 with a folder of its own.
/// </summary>
public class SqlServerFixture : IDisposable
{
    public readonly string Server;
    readonly Process m_process;

    public SqlServerFixture()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");
        // Port argument 0 is passed, and the actual port is read back from standard output below.
        m_process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 127.0.0.1 0 \"" + folder + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        string line = m_process.StandardOutput.ReadLine();
        Server = "127.0.0.1," + line.Substring(line.LastIndexOf(':') + 1);
    }

    public SqlConnection Connect(string db)
    {
        SqlConnection conn = new SqlConnection("server=" + Server + ";Initial catalog=" + db + ";user ID=sa;password=;Pooling=false");
        conn.Open();
        return conn;
    }

    /// <summary>
    /// A new database with the settings tables of config.sql, opened through SqlConn.
    /// </summary>
    public SqlConn CreateAndOpen(string db)
    {
        using (SqlConnection master = Connect("master"))
        {
            SqlCommand cmd = master.CreateCommand();
            // The name is concatenated unquoted, and the fixture outlives single tests, so each
            // test must pass a distinct plain identifier or create database fails.
            cmd.CommandText = "create database " + db;
            cmd.ExecuteNonQuery();
            // The "use" prefix in the same batch makes config.sql run in the new database instead
            // of master.
            cmd.CommandText = "use " + db + " " + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.sql"));
            cmd.ExecuteNonQuery();
        }
        SqlConn sql = new SqlConn();
        Assert.True(sql.InitDb(Server, db, "sa", ""));
        return sql;
    }

    public void Dispose()
    {
        // Pools are cleared before the server is killed.
        SqlConnection.ClearAllPools();
        m_process.Kill();
    }
}

public class SqlServerTests : IClassFixture<SqlServerFixture>
{
    readonly SqlServerFixture m_server;

    public SqlServerTests(SqlServerFixture server)
    {
        m_server = server;
    }

    /// <summary>
    /// Returns the first column of the first row; count(*) comes back as int, which is why the
    /// asserts compare with int literals.
    /// </summary>
    static object Scalar(SqlConnection conn, string sql)
    {
        SqlCommand cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }

    [Fact]
    public void InitDbOpensAnExistingDatabaseOnly()
    {
        SqlConn sql = m_server.CreateAndOpen("opened");
        Assert.True(sql.IsOpened);
        // A successful InitDb makes this instance the static ThisConnect.
        Assert.Same(sql, SqlConn.ThisConnect);
        Assert.Equal("opened", sql.Conn.Database);
        Assert.True(sql.CloseDb());
        Assert.False(sql.IsOpened);

        SqlConn missing = new SqlConn();
        Assert.False(missing.InitDb(m_server.Server, "missing", "sa", ""));
        Assert.False(missing.IsOpened);
        // A failed InitDb leaves ThisConnect on the earlier instance.
        Assert.Same(sql, SqlConn.ThisConnect);
    }

    [Fact]
    public void IniSettingsAreWrittenReadUpdatedAndDeleted()
    {
        SqlConn sql = m_server.CreateAndOpen("settings");
        Ini.Conn = SqlConn.ThisConnect.Conn;

        Assert.Equal("none", Ini.IniDbReadString("server", "none"));
        Assert.True(Ini.IniDbWriteString("server", "alpha"));
        Assert.True(Ini.IniDbWriteString("server", "beta"));
        Assert.Equal("beta", Ini.IniDbReadString("server", "none"));
        // Writing the same key twice updates its row instead of adding one.
        Assert.Equal(1, Scalar(sql.Conn, "select count(*) from config where c_key='server'"));

        Assert.True(Ini.IniDbWriteInt("width", -5));
        Assert.Equal(-5, Ini.IniDbReadInt("width", 0));
        // Non-numeric text such as "beta" and a missing key both give the default.
        Assert.Equal(7, Ini.IniDbReadInt("server", 7));
        Assert.Equal(9, Ini.IniDbReadInt("height", 9));

        Assert.True(Ini.IniDbDelete("server"));
        Assert.Equal("none", Ini.IniDbReadString("server", "none"));
        sql.CloseDb();
    }

    [Fact]
    public void IniSettingsGoToTheNamedTableAndColumns()
    {
        SqlConn sql = m_server.CreateAndOpen("named");
        Scalar(sql.Conn, "create table options (name nvarchar(50), setting nvarchar(255))");
        Ini.Conn = sql.Conn;
        Ini.TableName = "options";
        Ini.KeyField = "name";
        Ini.ValueField = "setting";
        try
        {
            Assert.True(Ini.IniDbWriteString("color", "blue"));
            Assert.Equal("blue", Ini.IniDbReadString("color", ""));
            Assert.Equal("blue", Scalar(sql.Conn, "select setting from options where name='color'"));
            // The default config table stays empty, which proves the writes were redirected.
            Assert.Equal(0, Scalar(sql.Conn, "select count(*) from config"));
        }
        finally
        {
            // Restores the static defaults so later tests in the run see the usual table.
            Ini.TableName = "config";
            Ini.KeyField = "c_key";
            Ini.ValueField = "c_value";
            sql.CloseDb();
        }
    }

    [Fact]
    public void RestoreDbBringsBackTheBackedUpData()
    {
        SqlConn sql = m_server.CreateAndOpen("restored");
        Ini.Conn = sql.Conn;
        string backup = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bak");
        Ini.IniDbWriteString("version", "1");
        Assert.True(sql.BackupDb(backup));
        Assert.True(File.Exists(backup));
        Ini.IniDbWriteString("version", "2");

        // After restore the connection is back on the same database, and the value written after
        // the backup is gone.
        Assert.True(sql.RestoreDb(backup));
        Assert.Equal("restored", sql.Conn.Database);
        Assert.Equal("1", Ini.IniDbReadString("version", ""));
        sql.CloseDb();
        File.Delete(backup);
    }

    [Fact]
    public void KillRemoteConnEndsTheOtherSessionsOnTheDatabase()
    {
        SqlConn sql = m_server.CreateAndOpen("shared");
        using (SqlConnection other = m_server.Connect("shared"))
        using (SqlConnection master = m_server.Connect("master"))
        {
            Assert.Equal(1, Scalar(other, "select 1"));
            // A session running a parallel query has one sysprocesses row per worker.
            Scalar(master, "insert into sysprocesses select * from sysprocesses where dbid = (select dbid from sysdatabases where name = 'shared')");
            Assert.True(sql.KillRemoteConn());
            // The other session's next command fails because its connection was killed.
            Assert.Throws<SqlException>(() => Scalar(other, "select 1"));
        }
        sql.CloseDb();
    }
}
