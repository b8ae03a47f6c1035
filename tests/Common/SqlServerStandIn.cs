using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Common
{
    /// <summary>
    /// Shared test helper: makes sure the SQL Server stand-in (stubs/SqlServer) answers on its port
    /// and hands back how to reach it. When nothing answers it starts the built stand-in with
    /// `dotnet` on a fresh data folder, detached from the test host, so that the test hosts of
    /// other projects running at the same time share it; each host keeps one connection open
    /// while it lives, and the stand-in ends itself when no connection has been open for
    /// IdleExitSeconds (--idle-exit). A host that loses the race to bind the port uses the winner.
    /// Environment: SQLSERVER_STANDIN_PORT (default 1433), SQLSERVER_STANDIN_PASSWORD (the sa
    /// password, default the stand-in's own default).
    /// </summary>
    public static class SqlServerStandIn
    {
        public const string User = "sa";
        const string DefaultPassword = "StandIn-sa-1";
        static readonly object s_Lock = new object();
        const int IdleExitSeconds = 30;
        static TcpClient s_Hold;

        public static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT"), out port) ? port : 1433;
            }
        }

        public static string Password
        {
            get { return Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PASSWORD") ?? DefaultPassword; }
        }

        public static string Server
        {
            get { return "127.0.0.1," + Port; }
        }

        /// <summary>
        /// A connection string for the stand-in, with the given database as Initial Catalog when
        /// one is named. Pooling is off so that each test sees the server state it made.
        /// </summary>
        public static string ConnectionString(string database = null)
        {
            var cs = string.Format("Data Source={0};User ID={1};Password={2};Pooling=false;Connect Timeout=30", Server, User, Password);
            if (!string.IsNullOrEmpty(database))
                cs += ";Initial Catalog=" + database;
            return cs;
        }

        /// <summary>Runs the statements on the database, in order, on one connection.</summary>
        public static void Execute(string database, params string[] statements)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            {
                connection.Open();
                foreach (string statement in statements)
                    using (var command = new SqlCommand(statement, connection))
                        command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a statement with the values as @p0, @p1 ... (null as NULL); its first value.</summary>
        public static object Scalar(string database, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            using (var command = Command(connection, sql, values))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>The rows a query with the values as @p0, @p1 ... gives, each as column=value pairs.</summary>
        public static List<Dictionary<string, object>> Rows(string database, string sql, params object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var connection = new SqlConnection(ConnectionString(database)))
            using (var command = Command(connection, sql, values))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.GetValue(i);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        static SqlCommand Command(SqlConnection connection, string sql, object[] values)
        {
            var command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Starts the stand-in when nothing answers on the port, waits until it answers and holds
        /// a connection to it for this test host, and returns the connection string without
        /// Initial Catalog (server, user sa, password).
        /// </summary>
        public static string EnsureStarted()
        {
            lock (s_Lock)
            {
                if (s_Hold != null && !(s_Hold.Client.Poll(0, SelectMode.SelectRead) && s_Hold.Client.Available == 0))
                    return ConnectionString();
                s_Hold = null;
                Process process = null;
                string log = null;
                int starts = 0;
                var until = DateTime.UtcNow.AddSeconds(60);
                while ((s_Hold = Hold()) == null)
                {
                    // Started again only when the one started last has ended and nothing answers
                    // (it lost the race to a stand-in that was just ending).
                    if ((process == null || process.HasExited) && starts++ < 3)
                        process = Start(out log);
                    if (DateTime.UtcNow > until || process.HasExited && starts >= 3)
                        throw new TimeoutException("The SQL Server stand-in does not answer on " + Server + ": " + (File.Exists(log) ? File.ReadAllText(log) : ""));
                    Thread.Sleep(200);
                }
                return ConnectionString();
            }
        }

        /// <summary>
        /// A connection that the stand-in has answered (a TDS pre-login), left open while the test
        /// host lives; null when nothing answers.
        /// </summary>
        static TcpClient Hold()
        {
            var client = new TcpClient();
            try
            {
                var ar = client.BeginConnect("127.0.0.1", Port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(1000))
                    throw new SocketException();
                client.EndConnect(ar);
                client.ReceiveTimeout = 5000;
                var stream = client.GetStream();
                // PRELOGIN packet: header, the VERSION option, terminator, six bytes of version
                var prelogin = new byte[] { 0x12, 0x01, 0x00, 0x14, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, 0x00, 0x06, 0xFF, 0, 0, 0, 0, 0, 0 };
                stream.Write(prelogin, 0, prelogin.Length);
                var head = ReadExact(stream, 8);
                ReadExact(stream, ((head[2] << 8) | head[3]) - 8);
                return client;
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException)
            {
                client.Close();
                return null;
            }
        }

        static byte[] ReadExact(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    throw new IOException("The connection was closed.");
            return buffer;
        }

        static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Backend.sln")))
                dir = dir.Parent;
            if (dir == null)
                throw new DirectoryNotFoundException("Backend.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
            return dir.FullName;
        }

        static Process Start(out string log)
        {
            var root = RepositoryRoot();
            var project = Path.Combine(root, "stubs", "SqlServer");
            var dll = Path.Combine(project, "bin", "Debug", "net10.0", "SqlServer.dll");
            if (!File.Exists(dll))
                Run("dotnet", "build \"" + Path.Combine(project, "SqlServer.csproj") + "\"");
            var data = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            log = Path.Combine(data, "standin.log");
            // through the shell so that the stand-in holds none of the test host's streams and outlives it
            var psi = new ProcessStartInfo("/bin/sh", "-c \"exec dotnet " + string.Join(" ", new[] { dll, "--port", Port.ToString(), "--data", data, "--password", Password,
                "--idle-exit", IdleExitSeconds.ToString() }.Select(Quote)) + " </dev/null >" + Quote(log) + " 2>&1\"");
            psi.UseShellExecute = false;
            return Process.Start(psi);
        }

        static string Quote(string argument)
        {
            return "'" + argument.Replace("'", "'\\''").Replace("\"", "\\\"") + "'";
        }

        static void Run(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }
    }
}
