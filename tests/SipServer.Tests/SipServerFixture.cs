using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace SipServer.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration, run from a copy of bin/ whose ports are
    /// moved to free ones, whose admin database holds the phones alice and bob, and whose SIP domain
    /// has the test's registration controller (this assembly), a short T1 (100 ms) and a minimum
    /// registration of 2 s.
    /// </summary>
    public sealed class SipServerFixture : IDisposable
    {
        private readonly ServerProcess m_Server;

        public readonly string Folder;
        public readonly int SipPort;
        public readonly int HttpPort;
        public const string User = "phone";
        public const string Password = "secret";

        public SipServerFixture()
        {
            SqlServerStandIn.EnsureStarted();
            string adminDatabase = "SipAdmin" + Guid.NewGuid().ToString("N").Substring(0, 8);
            CreateAdminDatabase(adminDatabase);
            Folder = Path.Combine(Path.GetTempPath(), "sipserver-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(ServerProcess.RepoRoot, "bin"), Folder);
            File.Copy(typeof(SipServerFixture).Assembly.Location, Path.Combine(Folder, "SipServer.Tests.dll"));

            Dictionary<string, int> ports = new Dictionary<string, int>();
            Func<string, int> moved = p =>
            {
                int port;
                if (!ports.TryGetValue(p, out port)) ports[p] = port = ServerProcess.FreePort();
                return port;
            };
            Rewrite("channels.config", "port=\"(\\d+)\"", m => "port=\"" + moved(m.Groups[1].Value) + "\"");
            Rewrite("CrAppServer.exe.config", "127\\.0\\.0\\.1:(\\d+)", m => "127.0.0.1:" + moved(m.Groups[1].Value));
            SipPort = moved("5060");
            HttpPort = moved("8080");
            Rewrite("http.config", "(127\\.0\\.0\\.1|localhost):8080", m => m.Groups[1].Value + ":" + HttpPort);
            Rewrite("sip.config", "controllertype=\"[^\"]*\"", m => "controllertype=\"SipServer.Tests.RegistrationController, SipServer.Tests\" t1=\"100\"");
            Rewrite("sip.config", "minregistrarexpiration=\"\\d+\"", m => "minregistrarexpiration=\"2\"");
            Rewrite("http.config", "Initial Catalog=Admin;", m => "Initial Catalog=" + adminDatabase + ";");
            foreach (string file in new[] { "CrAppServer.exe.config", "http.config" })
            {
                Rewrite(file, "127\\.0\\.0\\.1,1433", m => SqlServerStandIn.Server);
                Rewrite(file, "Password=StandIn-sa-1", m => "Password=" + SqlServerStandIn.Password);
            }

            m_Server = ServerProcess.Mono(Folder, "-console");
            if (!m_Server.WaitForOutput("UdpServer started", 90000))
                throw new InvalidOperationException("The server did not start: " + m_Server.Output);
        }

        public string Output { get { return m_Server.Output; } }

        /// <summary>The admin database as the server makes it, holding the phones alice and bob.</summary>
        private static void CreateAdminDatabase(string database)
        {
            AdminAccess admin = new AdminAccess(new DBConnectionProperties(SqlServerStandIn.ConnectionString(database)));
            admin.Start(true, true);
            admin.Stop();
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                connection.Open();
                foreach (string phone in new[] { "alice", "bob" })
                {
                    SqlCommand insert = new SqlCommand("insert into Phones (Id, ShortCode, Address) values (@id, @code, @address)", connection);
                    insert.Parameters.AddWithValue("@id", Guid.NewGuid().ToString("N"));
                    insert.Parameters.AddWithValue("@code", phone);
                    insert.Parameters.AddWithValue("@address", "sip:" + phone + "@127.0.0.1");
                    insert.ExecuteNonQuery();
                }
            }
        }

        private void Rewrite(string file, string pattern, MatchEvaluator evaluator)
        {
            string path = Path.Combine(Folder, file);
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), pattern, evaluator));
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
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
