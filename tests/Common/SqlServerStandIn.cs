using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Common
{
    /// <summary>
    /// Shared test helper: makes sure the SQL Server stand-in (stubs/SqlServer) answers on its port
    /// and hands back how to reach it. When nothing answers it starts the built stand-in with
    /// `dotnet` on a fresh data folder; that process ends itself when the test host exits.
    /// Environment: SQLSERVER_STANDIN_PORT (default 1433), SQLSERVER_STANDIN_PASSWORD (the sa
    /// password, default the stand-in's own default).
    /// </summary>
    public static class SqlServerStandIn
    {
        public const string User = "sa";
        const string DefaultPassword = "StandIn-sa-1";
        static readonly object s_Lock = new object();
        static Process s_Process;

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

        /// <summary>
        /// Starts the stand-in when nothing answers on the port, waits until it answers, and returns
        /// the connection string without Initial Catalog (server, user sa, password).
        /// </summary>
        public static string EnsureStarted()
        {
            lock (s_Lock)
            {
                if (!Answers())
                {
                    if (s_Process == null || s_Process.HasExited)
                        s_Process = Start();
                    var until = DateTime.UtcNow.AddSeconds(60);
                    while (!Answers())
                    {
                        if (s_Process.HasExited)
                            throw new InvalidOperationException("The SQL Server stand-in exited with code " + s_Process.ExitCode);
                        if (DateTime.UtcNow > until)
                            throw new TimeoutException("The SQL Server stand-in does not answer on " + Server);
                        Thread.Sleep(200);
                    }
                }
                return ConnectionString();
            }
        }

        static bool Answers()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var ar = client.BeginConnect("127.0.0.1", Port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(1000))
                        return false;
                    client.EndConnect(ar);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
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

        static Process Start()
        {
            var root = RepositoryRoot();
            var project = Path.Combine(root, "stubs", "SqlServer");
            var dll = Path.Combine(project, "bin", "Debug", "net10.0", "SqlServer.dll");
            if (!File.Exists(dll))
                Run("dotnet", "build \"" + Path.Combine(project, "SqlServer.csproj") + "\"");
            var data = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            var psi = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port {1} --data \"{2}\" --password \"{3}\" --parent-pid {4}",
                dll, Port, data, Password, Process.GetCurrentProcess().Id));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            var p = new Process { StartInfo = psi };
            p.OutputDataReceived += (s, e) => { if (e.Data != null) Trace.WriteLine(e.Data, "SqlServerStandIn"); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) Trace.WriteLine(e.Data, "SqlServerStandIn"); };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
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
