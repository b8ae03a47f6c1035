using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using AppServer.Tests;

namespace Tests.Common
{
    /// <summary>
    /// Shared test helper: bin/CrAppServer.exe with the shipped configuration, run from a copy of bin/
    /// in a temporary folder. The copy's ports are moved to free ones (a shipped port to the same free
    /// one in channels.config, CrAppServer.exe.config and http.config; Port gives it), its connection
    /// strings name the SQL Server stand-in (its port and password), and Databases points them at the
    /// test's own databases. The fixture makes its own edits (Rewrite) before Start; Dispose stops the
    /// server and deletes the folder.
    /// </summary>
    public sealed class ServerCopy : IDisposable
    {
        private readonly Dictionary<string, int> m_Ports = new Dictionary<string, int>();
        private readonly Dictionary<string, string> m_Databases = new Dictionary<string, string>();
        private readonly List<string> m_ConnectionFiles = new List<string>();
        private ServerProcess m_Server;
        public readonly string Folder;

        /// <summary>A copy in a new folder named name-guid, without the folders of bin/ named in leftOut.</summary>
        public ServerCopy(string name, params string[] leftOut)
        {
            SqlServerStandIn.EnsureStarted();
            Folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(ServerProcess.RepoRoot, "bin"), Folder, leftOut);
            Rewrite("channels.config", "port=\"(\\d+)\"", m => "port=\"" + Port(m.Groups[1].Value) + "\"");
            Rewrite("CrAppServer.exe.config", "127\\.0\\.0\\.1:(\\d+)", m => "127.0.0.1:" + Port(m.Groups[1].Value));
            Rewrite("http.config", "(127\\.0\\.0\\.1|localhost):8080", m => m.Groups[1].Value + ":" + Port("8080"));
            Connections("CrAppServer.exe.config", "http.config");
        }

        /// <summary>The free port that the shipped port moved to (any other name: a free port of its own).</summary>
        public int Port(string shipped)
        {
            int port;
            if (!m_Ports.TryGetValue(shipped, out port))
                m_Ports[shipped] = port = ServerProcess.FreePort();
            return port;
        }

        /// <summary>The connection strings of the files (the two configuration files, and any the fixture adds) name the stand-in.</summary>
        public void Connections(params string[] files)
        {
            m_ConnectionFiles.AddRange(files);
            foreach (string file in files)
            {
                Rewrite(file, "127\\.0\\.0\\.1,1433", m => SqlServerStandIn.Server);
                Rewrite(file, "Password=StandIn-sa-1", m => "Password=" + SqlServerStandIn.Password);
            }
        }

        /// <summary>Each Initial Catalog of the connection strings becomes the database that name gives for it.</summary>
        public void Databases(Func<string, string> name)
        {
            foreach (string file in m_ConnectionFiles)
                Rewrite(file, "Initial Catalog=([^;]+);", m =>
                {
                    string database = name(m.Groups[1].Value);
                    m_Databases[m.Groups[1].Value] = database;
                    return "Initial Catalog=" + database + ";";
                });
        }

        /// <summary>The database this server uses for the shipped one of that name (Events, Reporting...).</summary>
        public string Database(string shipped)
        {
            return m_Databases[shipped];
        }

        public void Rewrite(string file, string pattern, MatchEvaluator evaluator, RegexOptions options = RegexOptions.None)
        {
            string path = Path.Combine(Folder, file);
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), pattern, evaluator, options));
        }

        /// <summary>Starts mono CrAppServer.exe -console in the folder and waits until its channels are open.</summary>
        public void Start()
        {
            m_Server = ServerProcess.Mono(Folder, "-console");
            if (!m_Server.WaitForOutput("UdpServer started", 300000))
                throw new InvalidOperationException("The server did not start: " + m_Server.Output);
        }

        /// <summary>Stops the server with SIGINT (Ctrl+C) and starts it again in the same folder.</summary>
        public void Restart()
        {
            ServerProcess.Signal(m_Server.Id, "INT");
            if (!m_Server.WaitForExit(60000))
                throw new InvalidOperationException("The server did not stop: " + m_Server.Output);
            m_Server.Dispose();
            Start();
        }

        public string Output { get { return m_Server.Output; } }

        private static void Copy(string from, string to, string[] leftOut)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                if (Array.IndexOf(leftOut, Path.GetFileName(dir)) < 0)
                    Copy(dir, Path.Combine(to, Path.GetFileName(dir)), leftOut);
        }

        public void Dispose()
        {
            if (m_Server != null)
                m_Server.Dispose();
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
