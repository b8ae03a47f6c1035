using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Client.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with a copy of the shipped configuration on free ports, its admin database
    /// a new one on the SQL Server stand-in holding the agent "ada" (password Secret-42), as the
    /// agent client meets it: the signon application and the client application ("agent").
    /// </summary>
    public sealed class ClientServer : IDisposable
    {
        public const string Account = "ada", Password = "Secret-42";
        public readonly string AgentId = Guid.NewGuid().ToString("N");
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "clientserver-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly ServerProcess m_Server;

        public ClientServer()
        {
            SqlServerStandIn.EnsureStarted();
            string database = "ClientAdmin" + AgentId.Substring(0, 8);
            AdminAccess admin = new AdminAccess(new DBConnectionProperties(SqlServerStandIn.ConnectionString(database)));
            admin.Start(true, true);
            admin.Stop();
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                connection.Open();
                SqlCommand command = new SqlCommand("insert into Agents (Id, Account, PassKey, Active) values (@id, @account, @passkey, 1)", connection);
                command.Parameters.AddWithValue("@id", AgentId);
                command.Parameters.AddWithValue("@account", Account);
                using (SHA256 sha = SHA256.Create())
                    command.Parameters.AddWithValue("@passkey", Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(Password))));
                command.ExecuteNonQuery();
            }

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
            Rewrite("http.config", "Initial Catalog=Admin;", m => "Initial Catalog=" + database + ";");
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

        public Uri Uri(string path) { return new Uri("http://127.0.0.1:" + Port + path); }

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
