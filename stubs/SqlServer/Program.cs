// Stand-in for Microsoft SQL Server, which the project's data code reaches through
// System.Data.SqlClient in T-SQL and which cannot be had here. It listens for TDS (MS-TDS 7.4,
// without encryption) on a loopback port, logs in SQL logins (sa and those made by CREATE LOGIN),
// runs batches, RPC calls (sp_executesql and stored procedures, with output parameters and return
// values) and transactions, and keeps every database as a SQLite file (Microsoft.Data.Sqlite) in a
// data folder. The T-SQL that the project sends is translated to SQLite (Translate.cs) or run by a
// small interpreter (Interpreter.cs) that also keeps the procedures and functions the project creates.
//
// Usage: dotnet SqlServer.dll [--port 1433] [--data ./data/sql] [--password <sa password>] [--parent-pid <pid>] [--idle-exit <seconds>]
// --parent-pid: ends when that process ends; --idle-exit: ends after that many seconds without an open connection.
// Defaults also come from SQLSERVER_STANDIN_PORT, SQLSERVER_STANDIN_DATA and SQLSERVER_STANDIN_PASSWORD.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    public const string DefaultPassword = "StandIn-sa-1";
    static readonly object s_Gate = new();
    static int s_Open;
    static DateTime s_LastClosed = DateTime.UtcNow;

    static int Main(string[] args)
    {
        int port = int.TryParse(Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT"), out var p) ? p : 1433;
        string data = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_DATA") ?? Path.Combine("data", "sql");
        string password = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PASSWORD") ?? DefaultPassword;
        int parent = 0, idle = 0;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--data": data = args[i + 1]; break;
                case "--password": password = args[i + 1]; break;
                case "--parent-pid": parent = int.Parse(args[i + 1]); break;
                case "--idle-exit": idle = int.Parse(args[i + 1]); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        SQLitePCL.Batteries_V2.Init();
        var server = new Server(data, password);
        var listeners = new List<TcpListener> { new(IPAddress.Loopback, port) };
        if (Socket.OSSupportsIPv6) listeners.Add(new TcpListener(IPAddress.IPv6Loopback, port));
        foreach (var l in listeners.ToList())
        {
            try { l.Start(); }
            catch (SocketException e) when (l.LocalEndpoint.AddressFamily == AddressFamily.InterNetworkV6) { listeners.Remove(l); _ = e; }
        }
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + server.DataDir);
        if (parent > 0)
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(2000);
                    try { if (Process.GetProcessById(parent).HasExited) Environment.Exit(0); }
                    catch (ArgumentException) { Environment.Exit(0); }
                }
            }) { IsBackground = true }.Start();
        if (idle > 0)
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    lock (s_Gate)
                    {
                        // a client accepted from here on is not counted and sees the connection close
                        if (s_Open > 0 || (DateTime.UtcNow - s_LastClosed).TotalSeconds < idle) continue;
                        Console.WriteLine("SQL Server stand-in: no connection for " + idle + " s, exiting");
                        Environment.Exit(0);
                    }
                }
            }) { IsBackground = true }.Start();
        foreach (var l in listeners.Skip(1))
            new Thread(() => Accept(l, server)) { IsBackground = true }.Start();
        Accept(listeners[0], server);
        return 0;
    }

    public static void Closed()
    {
        lock (s_Gate) { s_Open--; s_LastClosed = DateTime.UtcNow; }
    }

    static void Accept(TcpListener listener, Server server)
    {
        while (true)
        {
            var client = listener.AcceptTcpClient();
            lock (s_Gate) s_Open++;
            client.NoDelay = true;
            new Thread(() => new Session(server, client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection: login, requests, the current database, transactions and SQLite connections.</summary>
sealed class Session
{
    public readonly Server Server;
    public readonly Interpreter Interp;
    readonly TcpClient m_Client;
    TdsConnection m_Io;
    public TdsWriter Out = new();
    public string User, AppName, Db, InitialDb;
    public int Spid;
    public bool NoCount;
    public int RowCount, FetchStatus = -1, TranCount;
    public object Identity;
    public SqlException PendingError;
    long m_TranId;
    readonly Dictionary<string, SqliteConnection> m_Conns = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<SqliteConnection> m_Begun = new();
    readonly Dictionary<SqliteConnection, HashSet<string>> m_Attached = new();

    public Session(Server server, TcpClient client)
    {
        Server = server;
        m_Client = client;
        Interp = new Interpreter(this);
        Spid = server.NextSpid();
    }

    public void Run()
    {
        try
        {
            m_Io = new TdsConnection(m_Client.GetStream());
            if (!Login()) return;
            while (true)
            {
                var msg = m_Io.Read();
                if ((msg.Status & 0x08) != 0) Reset();
                Out = new TdsWriter();
                if ((msg.Status & 0x08) != 0) Out.EnvChangeBytes(18, Array.Empty<byte>(), Array.Empty<byte>());
                switch (msg.Type)
                {
                    case 1: Batch(msg.Data); break;
                    case 3: Rpc(msg.Data); break;
                    case 14: TransactionRequest(msg.Data); break;
                    case 6: Out.Done(0xFD, TdsWriter.DoneAttn, 0, 0); break;
                    default: Out.Error(50000, 16, "Unsupported TDS message type " + msg.Type); Out.Done(0xFD, TdsWriter.DoneError, 0, 0); break;
                }
                m_Io.Write(4, Out.ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("session " + Spid + ": " + e); }
        finally
        {
            foreach (var c in m_Conns.Values) { try { if (m_Begun.Contains(c)) Server.Exec(c, "ROLLBACK"); } catch (SqliteException) { } c.Dispose(); }
            m_Client.Dispose();
            Program.Closed();
        }
    }

    // ------------------------------------------------------------ login

    bool Login()
    {
        var msg = m_Io.Read();
        if (msg.Type == 0x12)
        {
            var w = new TdsWriter();
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            int off = 5 * 5 + 1;
            foreach (var (token, len) in new[] { (0, 6), (1, 1), (2, 1), (3, 0), (4, 1) })
            {
                w.Byte(token); w.Byte(off >> 8); w.Byte(off & 0xFF); w.Byte(0); w.Byte(len);
                off += len;
            }
            w.Byte(0xFF);
            w.Bytes(new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 });
            w.Byte(2);
            w.Byte(0);
            w.Byte(0);
            m_Io.Write(4, w.ToArray());
            msg = m_Io.Read();
        }
        if (msg.Type != 0x10) return false;
        var r = new TdsReader(msg.Data);
        r.Pos = 8;
        int packetSize = r.Int();
        string Field(int at, bool password = false)
        {
            var fr = new TdsReader(msg.Data, at);
            int ib = fr.UShort(), cch = fr.UShort();
            if (cch == 0) return "";
            var b = msg.Data.AsSpan(ib, cch * 2).ToArray();
            if (password) for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(((x << 4) | (x >> 4)) & 0xFF); }
            return Encoding.Unicode.GetString(b);
        }
        User = Field(40);
        string pwd = Field(44, true);
        AppName = Field(48);
        string db = Field(68);
        var w2 = new TdsWriter();
        if (!Server.CheckLogin(User, pwd))
        {
            w2.Error(18456, 14, "Login failed for user '" + User + "'.");
            w2.Done(0xFD, TdsWriter.DoneError, 0, 0);
            m_Io.Write(4, w2.ToArray());
            return false;
        }
        if (string.IsNullOrEmpty(db)) db = Server.FindLogin(User)?.DefaultDb ?? "master";
        var info = Server.FindDb(db);
        if (info == null)
        {
            w2.Error(4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
            w2.Error(18456, 14, "Login failed for user '" + User + "'.");
            w2.Done(0xFD, TdsWriter.DoneError, 0, 0);
            m_Io.Write(4, w2.ToArray());
            return false;
        }
        Db = InitialDb = info.Name;
        if (packetSize >= 512 && packetSize <= 32767) m_Io.PacketSize = packetSize;
        w2.EnvChange(1, Db, "master");
        w2.Info(5701, "Changed database context to '" + Db + "'.");
        w2.EnvChangeBytes(7, TdsWriter.Collation, Array.Empty<byte>());
        w2.EnvChange(2, "us_english", "");
        w2.Info(5703, "Changed language setting to us_english.");
        w2.LoginAck("Microsoft SQL Server");
        w2.EnvChange(4, m_Io.PacketSize.ToString(), "4096");
        w2.Done(0xFD, 0, 0, 0);
        m_Io.Write(4, w2.ToArray());
        return true;
    }

    void Reset()
    {
        if (TranCount > 0) { foreach (var c in m_Begun) try { Server.Exec(c, "ROLLBACK"); } catch (SqliteException) { } m_Begun.Clear(); TranCount = 0; }
        foreach (var c in m_Conns.Values) c.Dispose();
        m_Conns.Clear();
        m_Attached.Clear();
        Db = InitialDb;
        NoCount = false;
    }

    // ------------------------------------------------------------ requests

    void Batch(byte[] data)
    {
        var r = new TdsReader(data);
        r.AllHeaders();
        string sql = Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos);
        Execute(() => Interp.RunBatch(sql), false);
    }

    void Rpc(byte[] data)
    {
        var r = new TdsReader(data);
        r.AllHeaders();
        while (!r.Eof)
        {
            int len = r.UShort();
            string name;
            if (len == 0xFFFF)
            {
                int id = r.UShort();
                name = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "sp_cursor" + id };
            }
            else name = r.Unicode(len);
            r.UShort();
            var ps = new List<TdsParam>();
            while (!r.Eof && r.PeekByte() != 0x80 && r.PeekByte() != 0xFF) ps.Add(r.Param());
            Execute(() => Interp.RunRpc(name, ps), true);
            if (!r.Eof) r.Byte();
        }
    }

    void Execute(Action a, bool rpc)
    {
        int token = rpc ? 0xFE : 0xFD;
        try
        {
            a();
            Out.Done(token, 0, 0, 0);
        }
        catch (Exception e)
        {
            var se = Map(e);
            Out.Error(se.Number, se.Class, se.Message);
            Out.Done(token, TdsWriter.DoneError, 0, 0);
        }
    }

    /// <summary>A SQL Server error for whatever went wrong: T-SQL errors stay, SQLite errors get SQL Server's numbers.</summary>
    public SqlException Map(Exception e)
    {
        if (PendingError != null) { var p = PendingError; PendingError = null; return p; }
        if (e is SqlException se) return se;
        if (e is SqliteException sq)
        {
            string m = sq.Message;
            int a = m.IndexOf('\''), b = m.LastIndexOf('\'');
            if (a >= 0 && b > a) m = m[(a + 1)..b];
            if (m.StartsWith("no such table: ")) return new SqlException(208, "Invalid object name '" + m[15..].Replace("main.", "") + "'.");
            if (m.StartsWith("no such column: ")) return new SqlException(207, "Invalid column name '" + m[16..].Split('.').Last() + "'.");
            if (m.StartsWith("UNIQUE constraint failed") || m.StartsWith("PRIMARY KEY"))
                return new SqlException(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key (" + m + ").", 14);
            if (m.StartsWith("NOT NULL constraint failed: "))
            {
                var col = m[28..].Split('.');
                return new SqlException(515, "Cannot insert the value NULL into column '" + col.Last() + "', table '" + Db + ".dbo." + col[0] + "'; column does not allow nulls. INSERT fails.");
            }
            if (m.Contains("already exists")) return new SqlException(2714, "There is already an object named '" + m + "' in the database.");
            if (m.Contains("syntax error")) return new SqlException(102, "Incorrect syntax (" + m + ").", 15);
            if (m.Contains("database is locked")) return new SqlException(1205, "Transaction was deadlocked on lock resources with another process (" + m + ").", 13);
            return new SqlException(50000, m);
        }
        Console.Error.WriteLine("session " + Spid + ": " + e);
        return new SqlException(50000, e.GetType().Name + ": " + e.Message);
    }

    void TransactionRequest(byte[] data)
    {
        var r = new TdsReader(data);
        r.AllHeaders();
        int type = r.UShort();
        try
        {
            switch (type)
            {
                case 5: BeginTran(); break;
                case 7:
                {
                    r.BVarChar(); int flags = r.Eof ? 0 : r.Byte();
                    while (TranCount > 0) CommitTran();
                    if ((flags & 1) != 0) BeginTran();
                    break;
                }
                case 8:
                {
                    r.BVarChar(); int flags = r.Eof ? 0 : r.Byte();
                    if (TranCount > 0) RollbackTran();
                    if ((flags & 1) != 0) BeginTran();
                    break;
                }
                case 9: break;
                default: throw new SqlException(50000, "Unsupported transaction manager request " + type);
            }
            Out.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            var se = Map(e);
            Out.Error(se.Number, se.Class, se.Message);
            Out.Done(0xFD, TdsWriter.DoneError, 0, 0);
        }
    }

    // ------------------------------------------------------------ transactions

    public void BeginTran()
    {
        TranCount++;
        if (TranCount == 1)
        {
            m_TranId++;
            Out.EnvChangeBytes(8, BitConverter.GetBytes(((long)Spid << 32) | m_TranId), Array.Empty<byte>());
        }
    }

    public void CommitTran()
    {
        if (TranCount == 0) throw new SqlException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranCount > 0) return;
        try { foreach (var c in m_Begun) Server.Exec(c, "COMMIT"); }
        finally { m_Begun.Clear(); }
        Out.EnvChangeBytes(9, Array.Empty<byte>(), BitConverter.GetBytes(((long)Spid << 32) | m_TranId));
    }

    public void RollbackTran()
    {
        if (TranCount == 0) throw new SqlException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TranCount = 0;
        foreach (var c in m_Begun) try { Server.Exec(c, "ROLLBACK"); } catch (SqliteException) { }
        m_Begun.Clear();
        Out.EnvChangeBytes(10, Array.Empty<byte>(), BitConverter.GetBytes(((long)Spid << 32) | m_TranId));
    }

    // ------------------------------------------------------------ databases

    /// <summary>The session's SQLite connection to a database, in the session's transaction when one is open.</summary>
    public SqliteConnection Conn(string db)
    {
        var info = Server.FindDb(db) ?? throw new SqlException(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
        if (!m_Conns.TryGetValue(info.Name, out var c))
        {
            c = Server.Open(info.File);
            Functions.Register(c, this);
            Server.EnsureCatalog(c, info);
            m_Conns[info.Name] = c;
            m_Attached[c] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
        if (TranCount > 0 && m_Begun.Add(c)) Server.Exec(c, "BEGIN");
        return c;
    }

    /// <summary>Makes another database readable from the connection of the first one; returns its schema name there.</summary>
    public string Attach(string fromDb, string otherDb)
    {
        var info = Server.FindDb(otherDb) ?? throw new SqlException(911, "Database '" + otherDb + "' does not exist. Make sure that the name is entered correctly.");
        var from = Server.FindDb(fromDb);
        if (from != null && from.Name == info.Name) return "main";
        string alias = "db_" + info.Name.ToLowerInvariant();
        if (!m_Conns.ContainsKey(info.Name)) { var saved = TranCount; TranCount = 0; try { Conn(info.Name); } finally { TranCount = saved; } }
        var c = Conn(fromDb);
        if (!m_Attached[c].Contains(alias))
        {
            using var cmd = c.CreateCommand();
            cmd.CommandText = "ATTACH DATABASE $f AS \"" + alias.Replace("\"", "\"\"") + "\"";
            cmd.Parameters.AddWithValue("$f", info.File);
            cmd.ExecuteNonQuery();
            m_Attached[c].Add(alias);
        }
        return alias;
    }

    public void UseDatabase(string name)
    {
        var info = Server.FindDb(name) ?? throw new SqlException(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
        string old = Db;
        Db = info.Name;
        Conn(Db);
        Out.EnvChange(1, Db, old);
        Out.Info(5701, "Changed database context to '" + Db + "'.");
    }

    public void ForgetDatabase(string name)
    {
        var info = Server.FindDb(name);
        if (info == null) return;
        if (Db.Equals(info.Name, StringComparison.OrdinalIgnoreCase)) throw new SqlException(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
        if (m_Conns.Remove(info.Name, out var c)) { m_Begun.Remove(c); m_Attached.Remove(c); c.Dispose(); }
        string alias = "db_" + info.Name.ToLowerInvariant();
        foreach (var (conn, set) in m_Attached)
            if (set.Remove(alias)) try { Server.Exec(conn, "DETACH DATABASE \"" + alias + "\""); } catch (SqliteException) { }
    }
}
