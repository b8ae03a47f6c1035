using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace HttpServer.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration, run from a copy of bin/ whose ports are
    /// moved to free ones and whose connection strings name the SQL Server stand-in.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly ServerProcess m_Server;

        public readonly string Folder;
        public readonly int Port;
        /// <summary>
        /// An outbound activity of the admin database whose black list is a Dutch list of its own.
        /// </summary>
        public readonly string ActivityId = Guid.NewGuid().ToString("N");
        public string Host { get { return "127.0.0.1:" + Port; } }

        public ServerFixture()
        {
            SqlServerStandIn.EnsureStarted();
            string adminDatabase = "HttpAdmin" + ActivityId.Substring(0, 8);
            CreateAdminDatabase(adminDatabase);
            Folder = Path.Combine(Path.GetTempPath(), "httpserver-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(ServerProcess.RepoRoot, "bin"), Folder);

            Dictionary<string, int> ports = new Dictionary<string, int>();
            Func<string, int> moved = p =>
            {
                int port;
                if (!ports.TryGetValue(p, out port)) ports[p] = port = ServerProcess.FreePort();
                return port;
            };
            Rewrite("channels.config", "port=\"(\\d+)\"", m => "port=\"" + moved(m.Groups[1].Value) + "\"");
            Rewrite("CrAppServer.exe.config", "127\\.0\\.0\\.1:(\\d+)", m => "127.0.0.1:" + moved(m.Groups[1].Value));
            Port = moved("8080");
            Rewrite("http.config", "(127\\.0\\.0\\.1|localhost):8080", m => m.Groups[1].Value + ":" + Port);
            Rewrite("http.config", "Initial Catalog=Admin;", m => "Initial Catalog=" + adminDatabase + ";");
            foreach (string file in new[] { "CrAppServer.exe.config", "http.config" })
            {
                Rewrite(file, "127\\.0\\.0\\.1,1433", m => SqlServerStandIn.Server);
                Rewrite(file, "Password=StandIn-sa-1", m => "Password=" + SqlServerStandIn.Password);
            }

            m_Server = ServerProcess.Mono(Folder, "-console");
            if (!m_Server.WaitForOutput("UdpServer started", 60000))
                throw new InvalidOperationException("The server did not start: " + m_Server.Output);
        }

        public string Output { get { return m_Server.Output; } }

        public string File(string path)
        {
            return Path.Combine(Folder, path);
        }

        public Reply Send(string verb, string path, params string[] headers)
        {
            return Reply.Exchange(Port, Reply.Request(verb, path, Host, 0, headers));
        }

        public Reply SendBody(string verb, string path, string body, params string[] headers)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(body);
            return Reply.Exchange(Port, Reply.Request(verb, path, Host, data.Length, headers), data);
        }

        /// <summary>
        /// The admin database, made by AdminAccess as the server makes it, holding the activity.
        /// </summary>
        private void CreateAdminDatabase(string database)
        {
            AdminAccess admin = new AdminAccess(new DBConnectionProperties(SqlServerStandIn.ConnectionString(database)));
            admin.Start(true, true);
            admin.Stop();
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                connection.Open();
                new SqlCommand("insert into Activities (Id, Description) values ('" + ActivityId + "', 'Outbound')", connection).ExecuteNonQuery();
                new SqlCommand("insert into OutboundActivities (Id, BlackListProvider) values ('" + ActivityId + "', '<Root><Config providerid=\"BL1\"><Reference>" + ActivityId + "</Reference></Config></Root>')", connection).ExecuteNonQuery();
            }
        }

        private void Rewrite(string file, string pattern, MatchEvaluator evaluator)
        {
            string path = File(file);
            System.IO.File.WriteAllText(path, Regex.Replace(System.IO.File.ReadAllText(path), pattern, evaluator));
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                System.IO.File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            m_Server.Dispose();
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
