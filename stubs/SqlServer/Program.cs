// SQL Server stand-in: a small TDS 7.4 server for running ZalneNex's SQL Server jobs where no
// SQL Server can be had. It is not SQL Server. It keeps each database as a SQLite file
// (<folder>/<name>.db) and hands the SQL on to Mono.Data.Sqlite as it is, except for the few
// statements that SQLite lacks: use, create database, backup, restore and kill. master holds
// sysdatabases and sysprocesses, kept current here. No encryption; any user and password log in.
//
// Usage: mono SqlServerStandIn.exe <address> <port> <folder>   (port 0 picks a free port)

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// An error that goes back to the client as an ERROR token, so SqlClient raises SqlException.
    /// </summary>
    class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <address> <port> <folder>");
                Environment.Exit(2);
            }
            Server server = new Server(args[2]);
            TcpListener listener = new TcpListener(IPAddress.Parse(args[0]), int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("listening on {0}", listener.LocalEndpoint);
            while (true)
            {
                Session session = new Session(server, listener.AcceptTcpClient());
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// The databases and the sessions. Every request runs under Gate, one at a time.
    /// </summary>
    class Server
    {
        public readonly object Gate = new object();
        public readonly SqliteConnection Master;
        readonly string m_folder;
        readonly Dictionary<int, Session> m_sessions = new Dictionary<int, Session>();
        int m_nextSpid = 51;

        public Server(string folder)
        {
            m_folder = folder;
            Directory.CreateDirectory(folder);
            Master = Open("master");
            Exec(Master, "create table if not exists sysdatabases (dbid int, name nvarchar(128) collate nocase)");
            Exec(Master, "create table if not exists sysprocesses (spid smallint, dbid int, net_library nvarchar(12))");
            // Both tables are emptied on each start and dbids are handed out again in the order
            // the folder's files are listed, so a dbid can change between runs, unlike SQL Server,
            // where a database keeps its dbid.
            Exec(Master, "delete from sysprocesses");
            Exec(Master, "delete from sysdatabases");
            Register("master");
            foreach (string file in Directory.GetFiles(folder, "*.db"))
                Register(Path.GetFileNameWithoutExtension(file));
        }

        public static void Exec(SqliteConnection conn, string sql, params object[] values)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
                cmd.ExecuteNonQuery();
            }
        }

        public string PathOf(string db)
        {
            return Path.Combine(m_folder, db + ".db");
        }

        public bool Exists(string db)
        {
            return File.Exists(PathOf(db));
        }

        public SqliteConnection Open(string db)
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + PathOf(db));
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Lists a database in sysdatabases with the next dbid, unless it is there already.
        /// </summary>
        public void Register(string db)
        {
            Exec(Master, "insert into sysdatabases select (select coalesce(max(dbid), 0) + 1 from sysdatabases), @p0 " +
                "where not exists (select 1 from sysdatabases where name = @p0)", db);
        }

        public int Login(Session session, string db)
        {
            // Spids come from a counter that only grows, so an ended session's id is never handed
            // out again, whereas SQL Server reuses the ids of closed sessions.
            int spid = m_nextSpid++;
            m_sessions[spid] = session;
            Exec(Master, "insert into sysprocesses select @p0, dbid, 'TCP/IP' from sysdatabases where name = @p1", spid, db);
            return spid;
        }

        public void Moved(int spid, string db)
        {
            Exec(Master, "update sysprocesses set dbid = (select dbid from sysdatabases where name = @p1) where spid = @p0", spid, db);
        }

        public void Logout(int spid)
        {
            m_sessions.Remove(spid);
            Exec(Master, "delete from sysprocesses where spid = @p0", spid);
        }

        public Session Find(int spid)
        {
            Session session;
            m_sessions.TryGetValue(spid, out session);
            return session;
        }

        public IEnumerable<Session> Sessions
        {
            get { return new List<Session>(m_sessions.Values); }
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages, answers each with a tabular-result message.
    /// </summary>
    class Session
    {
        const int DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        const int DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;

        const string Name = @"(\[(?:[^\]]|\]\])*\]|[\w$#@]+)";
        const string Disk = @"\s*=\s*'((?:[^']|'')*)'[^;]*;?";
        static readonly Regex UseRx = new Regex(@"^use\s+" + Name + @"\s*;?", RegexOptions.IgnoreCase);
        static readonly Regex CreateRx = new Regex(@"^create\s+database\s+" + Name + @"\s*;?", RegexOptions.IgnoreCase);
        static readonly Regex BackupRx = new Regex(@"^backup\s+database\s+" + Name + @"\s+to\s+disk" + Disk, RegexOptions.IgnoreCase);
        static readonly Regex RestoreRx = new Regex(@"^restore\s+database\s+" + Name + @"\s+from\s+disk" + Disk, RegexOptions.IgnoreCase);
        static readonly Regex KillRx = new Regex(@"^kill\s+(\d+)\s*;?", RegexOptions.IgnoreCase);

        readonly Server m_server;
        readonly TcpClient m_client;
        readonly Stream m_stream;
        readonly Dictionary<string, SqliteConnection> m_conns = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> m_begun = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int m_spid;
        string m_loginDb, m_db;
        bool m_inTran, m_killed;
        long m_tranId;
        int m_packetSize = 4096;
        byte m_packetId;

        public Session(Server server, TcpClient client)
        {
            m_server = server;
            m_client = client;
            m_stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] msg;
                while (ReadMessage(out type, out status, out msg))
                {
                    Tokens w = new Tokens();
                    bool keep;
                    // All sessions share this one lock, so their requests never run at the same
                    // time or wait on each other's locks as they can in SQL Server.
                    lock (m_server.Gate)
                    {
                        if (m_killed)
                            break;
                        // RESETCONNECTION (0x08) and RESETCONNECTIONSKIPTRAN (0x10) come from pooled connections.
                        if ((status & 0x18) != 0 && m_spid != 0)
                            Reset((status & 0x10) != 0);
                        keep = Handle(type, msg, w);
                    }
                    Send(w.ToArray());
                    if (!keep)
                        break;
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                    Console.Error.WriteLine(e);
            }
            finally
            {
                lock (m_server.Gate)
                {
                    Close();
                }
                m_client.Close();
            }
        }

        /// <summary>
        /// Ends this session from another one (KILL): its socket closes and it leaves sysprocesses.
        /// </summary>
        public void Kill()
        {
            m_killed = true;
            Close();
            m_client.Client.Shutdown(SocketShutdown.Both);
            m_client.Close();
        }

        /// <summary>
        /// Closes a database's file for a restore; a transaction open on it is lost.
        /// </summary>
        public void Drop(string db)
        {
            SqliteConnection conn;
            if (m_conns.TryGetValue(db, out conn))
            {
                conn.Dispose();
                m_conns.Remove(db);
                m_begun.Remove(db);
            }
        }

        void Close()
        {
            if (m_spid != 0)
                m_server.Logout(m_spid);
            m_spid = 0;
            foreach (SqliteConnection conn in m_conns.Values)
                conn.Dispose();
            m_conns.Clear();
            m_begun.Clear();
        }

        bool Handle(byte type, byte[] msg, Tokens w)
        {
            try
            {
                switch (type)
                {
                    case 0x12:
                        PreLogin(w);
                        return true;
                    case 0x10:
                        return Login(msg, w);
                    case 0x01:
                        Batch(Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)), null, w, false);
                        return true;
                    case 0x03:
                        Rpc(msg, w);
                        return true;
                    case 0x0E:
                        Transaction(msg, w);
                        return true;
                    case 0x06:
                        // A request has finished before the next message is read, so an attention
                        // cancels nothing here and is only acknowledged, while SQL Server stops
                        // the running request.
                        w.Done(DONE, DONE_ATTN, 0, 0);
                        return true;
                }
                throw new SqlError(4002, "The incoming tabular data stream (TDS) message type " + type + " is not supported.");
            }
            catch (Exception e)
            {
                w.Error(e is SqlError ? ((SqlError)e).Number : 50000, 16, e.Message);
                w.Done(DONE, DONE_ERROR, 0, 0);
                return true;
            }
        }

        /// <summary>
        /// Answers that encryption is not supported, so a client that demands encryption cannot
        /// connect, whereas SQL Server can encrypt the connection.
        /// </summary>
        void PreLogin(Tokens w)
        {
            // Options VERSION, ENCRYPTION (2: not supported), INSTOPT and MARS, then their data.
            w.Bytes(0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF);
            w.Bytes(11, 0, 0, 0, 0, 0, 2, 0, 0);
        }

        bool Login(byte[] msg, Tokens w)
        {
            // Only the database name is read from the login record; user name and password are
            // never looked at, so any login succeeds, while SQL Server checks them.
            int offset = BitConverter.ToUInt16(msg, 68), length = BitConverter.ToUInt16(msg, 70);
            string db = length == 0 ? "master" : Encoding.Unicode.GetString(msg, offset, length * 2);
            if (!m_server.Exists(db))
            {
                w.Error(4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
                w.Done(DONE, DONE_ERROR, 0, 0);
                return false;
            }
            m_spid = m_server.Login(this, db);
            m_loginDb = m_db = db;
            m_packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(msg, 8)));
            w.EnvChange(1, db, "master");
            w.EnvChange(7, Tokens.Collation, new byte[0]);
            w.EnvChange(4, m_packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            w.LoginAck();
            w.Done(DONE, 0, 0, 0);
            return true;
        }

        /// <summary>
        /// Only rolls back the transaction (unless told to keep it) and returns to the login
        /// database; SQL Server's reset also drops temporary tables and restores SET options.
        /// </summary>
        void Reset(bool keepTransaction)
        {
            if (!keepTransaction)
                EndTransaction("rollback");
            m_db = m_loginDb;
            m_server.Moved(m_spid, m_db);
        }

        /// <summary>
        /// Where the data of a batch, RPC or transaction request starts, past ALL_HEADERS.
        /// </summary>
        static int Headers(byte[] msg)
        {
            return BitConverter.ToInt32(msg, 0);
        }

        void Transaction(byte[] msg, Tokens w)
        {
            byte[] none = new byte[0];
            switch (BitConverter.ToUInt16(msg, Headers(msg)))
            {
                case 5:
                    m_inTran = true;
                    w.EnvChange(8, BitConverter.GetBytes(++m_tranId), none);
                    break;
                case 7:
                    EndTransaction("commit");
                    w.EnvChange(9, none, BitConverter.GetBytes(m_tranId));
                    break;
                case 8:
                    EndTransaction("rollback");
                    w.EnvChange(10, none, BitConverter.GetBytes(m_tranId));
                    break;
                // Save points and distributed-transaction requests, which SQL Server accepts, end
                // here in error 4002.
                default:
                    throw new SqlError(4002, "This transaction request is not supported.");
            }
            w.Done(DONE, 0, 0, 0);
        }

        void EndTransaction(string verb)
        {
            m_inTran = false;
            List<string> begun = new List<string>(m_begun);
            m_begun.Clear();
            foreach (string db in begun)
                Server.Exec(m_conns[db], verb);
        }

        /// <summary>
        /// RPC: only sp_executesql, whose first parameter is the statement, the second declares the
        /// parameters and the rest are their values.
        /// </summary>
        void Rpc(byte[] msg, Tokens w)
        {
            int p = Headers(msg);
            int nameLength = BitConverter.ToUInt16(msg, p);
            p += 2;
            string name;
            if (nameLength == 0xFFFF)
            {
                name = BitConverter.ToUInt16(msg, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(msg, p);
                p += 2;
            }
            else
            {
                name = Encoding.Unicode.GetString(msg, p, nameLength * 2);
                p += nameLength * 2;
            }
            if (!name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            p += 2;
            string sql = null;
            List<SqliteParameter> args = new List<SqliteParameter>();
            for (int index = 0; p < msg.Length; index++)
            {
                string parameter = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2);
                // Status bit 2: the caller sent no value (SqlClient does so for a null Value).
                bool notSupplied = (msg[p + 1 + msg[p] * 2] & 2) != 0;
                p += 1 + msg[p] * 2 + 1;
                object value = ReadValue(msg, ref p);
                if (index == 0)
                    sql = (string)value;
                else if (index > 1 && notSupplied)
                    throw new SqlError(8178, "The parameterized query expects the parameter '" + parameter + "', which was not supplied.");
                else if (index > 1)
                    args.Add(new SqliteParameter(parameter, value ?? DBNull.Value));
            }
            Batch(sql, args, w, true);
        }

        /// <summary>
        /// Reads an nvarchar value, the only type that the library's parameters have.
        /// </summary>
        static object ReadValue(byte[] msg, ref int p)
        {
            // A parameter of any other type, such as int or datetime, is refused with an error,
            // though SQL Server takes them.
            if (msg[p] != 0xE7)
                throw new SqlError(8016, "Parameter type 0x" + msg[p].ToString("X2") + " is not supported by this stand-in.");
            int max = BitConverter.ToUInt16(msg, p + 1);
            p += 1 + 2 + 5;
            if (max != 0xFFFF)
            {
                int length = BitConverter.ToUInt16(msg, p);
                p += 2;
                if (length == 0xFFFF)
                    return null;
                p += length;
                return Encoding.Unicode.GetString(msg, p - length, length);
            }
            // nvarchar(max) as PLP: the total length, then chunks up to a zero-length one.
            bool isNull = BitConverter.ToUInt64(msg, p) == ulong.MaxValue;
            p += 8;
            if (isNull)
                return null;
            MemoryStream text = new MemoryStream();
            for (int chunk = BitConverter.ToInt32(msg, p); chunk != 0; chunk = BitConverter.ToInt32(msg, p))
            {
                text.Write(msg, p + 4, chunk);
                p += 4 + chunk;
            }
            p += 4;
            return Encoding.Unicode.GetString(text.ToArray());
        }

        /// <summary>
        /// Runs the statements that SQLite lacks one by one from the front of the batch, and hands
        /// the rest to SQLite.
        /// </summary>
        void Batch(string sql, List<SqliteParameter> args, Tokens w, bool inProc)
        {
            int done = inProc ? DONEINPROC : DONE;
            string rest = sql.Trim();
            while (rest.Length > 0)
            {
                Match m;
                if ((m = UseRx.Match(rest)).Success)
                    Use(DbName(m), w);
                else if ((m = CreateRx.Match(rest)).Success)
                    Create(DbName(m));
                else if ((m = BackupRx.Match(rest)).Success)
                    Backup(DbName(m), DiskPath(m));
                else if ((m = RestoreRx.Match(rest)).Success)
                    Restore(DbName(m), DiskPath(m));
                else if ((m = KillRx.Match(rest)).Success)
                    KillSession(int.Parse(m.Groups[1].Value));
                else
                {
                    // Everything from the first ordinary statement on goes to SQLite in one piece,
                    // so a later use, backup or kill is passed to SQLite as text, while SQL Server
                    // runs them anywhere in a batch.
                    Query(rest, args, w, done);
                    break;
                }
                w.Done(done, DONE_MORE, 0, 0);
                rest = rest.Substring(m.Length).TrimStart();
            }
            if (inProc)
            {
                w.ReturnStatus(0);
                w.Done(DONEPROC, 0, 0, 0);
            }
            else
                w.Done(DONE, 0, 0, 0);
        }

        static string DbName(Match m)
        {
            string name = m.Groups[1].Value;
            return name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
        }

        static string DiskPath(Match m)
        {
            return m.Groups[2].Value.Replace("''", "'");
        }

        void MustExist(string db)
        {
            if (!m_server.Exists(db))
                throw new SqlError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
        }

        void Use(string db, Tokens w)
        {
            MustExist(db);
            w.EnvChange(1, db, m_db);
            m_db = db;
            m_server.Moved(m_spid, db);
        }

        void Create(string db)
        {
            // SQL Server refuses CREATE DATABASE inside a user transaction; here it runs inside
            // one, and a rollback leaves the new file in place.
            if (m_server.Exists(db))
                throw new SqlError(1801, "Database '" + db + "' already exists. Choose a different database name.");
            File.Create(m_server.PathOf(db)).Dispose();
            m_server.Register(db);
        }

        /// <summary>
        /// SQL Server refuses BACKUP and RESTORE inside a user transaction.
        /// </summary>
        void NotInTransaction()
        {
            if (m_inTran)
                throw new SqlError(3021, "Cannot perform a backup or restore operation within a transaction.");
        }

        void Backup(string db, string disk)
        {
            NotInTransaction();
            MustExist(db);
            try
            {
                // Overwrites the file at disk with a copy of the database file, whereas SQL Server
                // by default appends a backup set in its own format to an existing device.
                File.Copy(m_server.PathOf(db), disk, true);
            }
            catch (Exception e)
            {
                throw new SqlError(3201, "Cannot open backup device '" + disk + "'. " + e.Message);
            }
        }

        void Restore(string db, string disk)
        {
            NotInTransaction();
            if (!File.Exists(disk))
                throw new SqlError(3201, "Cannot open backup device '" + disk + "'. The file does not exist.");
            // Open connections of every session to this database are closed and their work on it
            // in a transaction is lost; SQL Server instead refuses the restore while another
            // session uses the database.
            foreach (Session session in m_server.Sessions)
                session.Drop(db);
            File.Copy(disk, m_server.PathOf(db), true);
            m_server.Register(db);
        }

        void KillSession(int spid)
        {
            if (spid == m_spid)
                throw new SqlError(6104, "Cannot use KILL to kill your own process.");
            Session session = m_server.Find(spid);
            if (session == null)
                throw new SqlError(6106, "Process ID " + spid + " is not an active process ID.");
            session.Kill();
        }

        SqliteConnection Connection(string db)
        {
            // master is one connection shared by all sessions and never gets a begin, so its
            // changes take effect at once even inside a transaction, unlike SQL Server.
            if (db.Equals("master", StringComparison.OrdinalIgnoreCase))
                return m_server.Master;
            SqliteConnection conn;
            if (!m_conns.TryGetValue(db, out conn))
            {
                conn = m_server.Open(db);
                m_conns[db] = conn;
            }
            if (m_inTran && m_begun.Add(db))
                Server.Exec(conn, "begin");
            return conn;
        }

        void Query(string sql, List<SqliteParameter> args, Tokens w, int done)
        {
            using (SqliteCommand cmd = Connection(m_db).CreateCommand())
            {
                cmd.CommandText = sql;
                if (args != null)
                    foreach (SqliteParameter arg in args)
                        cmd.Parameters.Add(arg);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                            Result(reader, w, done);
                    } while (reader.NextResult());
                    if (reader.RecordsAffected >= 0)
                        w.Done(done, DONE_MORE | DONE_COUNT, 0, reader.RecordsAffected);
                }
            }
        }

        /// <summary>
        /// Sends one result set: a column is smallint, int, bigint, float or nvarchar as SQLite
        /// declares it; an expression column is int (bigint, float or nvarchar if its values need).
        /// </summary>
        static void Result(SqliteDataReader reader, Tokens w, int done)
        {
            int count = reader.FieldCount;
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }
            TypeCode[] types = new TypeCode[count];
            w.Byte(0x81);
            w.UShort(count);
            for (int i = 0; i < count; i++)
            {
                types[i] = ColumnType(reader.GetDataTypeName(i), rows, i);
                w.Column(types[i], reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < count; i++)
                    w.Value(types[i], row[i]);
            }
            w.Done(done, DONE_MORE | DONE_COUNT, 0xC1, rows.Count);
        }

        static TypeCode ColumnType(string declared, List<object[]> rows, int column)
        {
            string type = declared.ToLowerInvariant();
            if (type.Length == 0)
            {
                TypeCode result = TypeCode.Int32;
                foreach (object[] row in rows)
                {
                    object value = row[column];
                    if (value is string || value is byte[])
                        return TypeCode.String;
                    if (value is double)
                        result = TypeCode.Double;
                    else if (value is long && result == TypeCode.Int32 && ((long)value < int.MinValue || (long)value > int.MaxValue))
                        result = TypeCode.Int64;
                }
                return result;
            }
            if (type.Contains("smallint"))
                return TypeCode.Int16;
            if (type.Contains("bigint"))
                return TypeCode.Int64;
            if (type.Contains("int"))
                return TypeCode.Int32;
            if (type.Contains("float") || type.Contains("real") || type.Contains("double"))
                return TypeCode.Double;
            // Any other declared type, such as datetime, bit or decimal, goes out as
            // nvarchar(max), so the client reads a string where SQL Server would send that type.
            return TypeCode.String;
        }

        bool ReadMessage(out byte type, out byte status, out byte[] msg)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            msg = null;
            for (bool first = true; ; first = false)
            {
                if (!ReadFull(header))
                    return false;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFull(data))
                    return false;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            msg = body.ToArray();
            return true;
        }

        bool ReadFull(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = m_stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
            }
            return true;
        }

        void Send(byte[] data)
        {
            int offset = 0;
            do
            {
                int n = Math.Min(m_packetSize - 8, data.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + n == data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[4] = (byte)(m_spid >> 8);
                packet[5] = (byte)m_spid;
                packet[6] = ++m_packetId;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                m_stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
        }
    }

    /// <summary>
    /// Writes TDS tokens, little-endian, into one response.
    /// </summary>
    class Tokens
    {
        /// <summary>
        /// Latin1_General_CI_AS: LCID 1033, code page 1252.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly MemoryStream m_buffer = new MemoryStream();
        readonly BinaryWriter m_writer;

        public Tokens()
        {
            m_writer = new BinaryWriter(m_buffer);
        }

        public byte[] ToArray()
        {
            return m_buffer.ToArray();
        }

        public void Bytes(params byte[] values)
        {
            m_writer.Write(values);
        }

        public void Byte(int value)
        {
            m_writer.Write((byte)value);
        }

        public void UShort(int value)
        {
            m_writer.Write((ushort)value);
        }

        void Text(string value)
        {
            m_writer.Write(Encoding.Unicode.GetBytes(value));
        }

        void BVarChar(string value)
        {
            Byte(value.Length);
            Text(value);
        }

        void WithLength(int token, Tokens body)
        {
            byte[] bytes = body.ToArray();
            Byte(token);
            UShort(bytes.Length);
            m_writer.Write(bytes);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Tokens body = new Tokens();
            body.Byte(type);
            body.BVarChar(newValue);
            body.BVarChar(oldValue);
            WithLength(0xE3, body);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Tokens body = new Tokens();
            body.Byte(type);
            body.Byte(newValue.Length);
            body.Bytes(newValue);
            body.Byte(oldValue.Length);
            body.Bytes(oldValue);
            WithLength(0xE3, body);
        }

        public void Error(int number, int severity, string message)
        {
            Tokens body = new Tokens();
            body.m_writer.Write(number);
            body.Byte(1);
            body.Byte(severity);
            body.UShort(message.Length);
            body.Text(message);
            body.BVarChar("SqlServerStandIn");
            body.BVarChar("");
            body.m_writer.Write(1);
            WithLength(0xAA, body);
        }

        public void LoginAck()
        {
            Tokens body = new Tokens();
            body.Bytes(1, 0x74, 0x00, 0x00, 0x04);
            body.BVarChar("SqlServerStandIn");
            // The server version is fixed at 11.0, which is what SqlConnection.ServerVersion
            // shows, while SQL Server sends its own version.
            body.Bytes(11, 0, 0, 0);
            WithLength(0xAD, body);
        }

        public void Done(int token, int status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            m_writer.Write(count);
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            m_writer.Write(value);
        }

        public void Column(TypeCode type, string name)
        {
            m_writer.Write(0);
            // Every column is flagged nullable whatever SQLite declares, while SQL Server reports
            // each column's real nullability.
            UShort(0x0001);
            switch (type)
            {
                case TypeCode.Int16: Bytes(0x26, 2); break;
                case TypeCode.Int32: Bytes(0x26, 4); break;
                case TypeCode.Int64: Bytes(0x26, 8); break;
                case TypeCode.Double: Bytes(0x6D, 8); break;
                default:
                    Byte(0xE7);
                    UShort(0xFFFF);
                    Bytes(Collation);
                    break;
            }
            BVarChar(name);
        }

        public void Value(TypeCode type, object value)
        {
            bool isNull = value == null || value is DBNull;
            switch (type)
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Double:
                    if (isNull)
                        Byte(0);
                    else if (type == TypeCode.Int16)
                        WithSize(BitConverter.GetBytes(Convert.ToInt16(value)));
                    else if (type == TypeCode.Int32)
                        WithSize(BitConverter.GetBytes(Convert.ToInt32(value)));
                    else if (type == TypeCode.Int64)
                        WithSize(BitConverter.GetBytes(Convert.ToInt64(value)));
                    else
                        WithSize(BitConverter.GetBytes(Convert.ToDouble(value)));
                    break;
                default:
                    // nvarchar(max) as PLP: the total length, one chunk, and the terminator.
                    if (isNull)
                    {
                        m_writer.Write(ulong.MaxValue);
                        break;
                    }
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    m_writer.Write((long)text.Length);
                    if (text.Length > 0)
                    {
                        m_writer.Write(text.Length);
                        m_writer.Write(text);
                    }
                    m_writer.Write(0);
                    break;
            }
        }

        void WithSize(byte[] value)
        {
            Byte(value.Length);
            m_writer.Write(value);
        }
    }
}
