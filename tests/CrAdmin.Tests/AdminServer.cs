using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using AppServer.Tests;
using HttpServer.Tests;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace CrAdmin.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration, from a copy of bin/ whose ports are free
    /// ones, whose admin database is a new one on the SQL Server stand-in, whose signon application
    /// is the domain's authentication provider and whose domain has an API key.
    /// </summary>
    public sealed class AdminServer : IDisposable
    {
        public const string ApiKey = "k-admin";
        private readonly ServerProcess m_Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cradmin-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = ServerProcess.FreePort();

        public AdminServer()
        {
            SqlServerStandIn.EnsureStarted();
            // The admin database, made by AdminAccess as the server makes it, before the server starts.
            string database = SqlServerStandIn.ConnectionString("CrAdmin" + Guid.NewGuid().ToString("N").Substring(0, 8));
            AdminAccess admin = new AdminAccess(new DBConnectionProperties(database));
            admin.Start(true, true);
            admin.Stop();
            Copy(Path.Combine(ServerProcess.RepoRoot, "bin"), Folder);
            Rewrite("channels.config", "port=\"(\\d+)\"", m => "port=\"" + (m.Groups[1].Value == "8080" ? Port : ServerProcess.FreePort()) + "\"");
            Rewrite("CrAppServer.exe.config", "127\\.0\\.0\\.1:(\\d+)", m => "127.0.0.1:" + ServerProcess.FreePort());
            Rewrite("http.config", "(127\\.0\\.0\\.1|localhost):8080", m => m.Groups[1].Value + ":" + Port);
            Rewrite("http.config", "Data Source=127\\.0\\.0\\.1,1433;Initial Catalog=Admin;User ID=sa;Password=StandIn-sa-1",
                m => database);
            Rewrite("http.config", "<application id=\"signon\" ([^>]*) />",
                m => "<application id=\"signon\" " + m.Groups[1].Value + "><add key=\"authenticationProvider\" value=\"bearer\" /></application>");
            Rewrite("http.config", "</domain>", m => "<apikeys><add key=\"" + ApiKey + "\" role=\"admin\" /></apikeys></domain>");
            m_Server = ServerProcess.Mono(Folder, "-console");
            if (!m_Server.WaitForOutput("UdpServer started", 300000))
                throw new InvalidOperationException("The server did not start: " + m_Server.Output);
        }

        public string Output { get { return m_Server.Output; } }

        public Reply Send(string verb, string path, string body, params string[] headers)
        {
            byte[] data = body == null ? null : Encoding.UTF8.GetBytes(body);
            return Reply.Exchange(Port, Reply.Request(verb, path, "127.0.0.1:" + Port, data == null ? 0 : data.Length, headers), data);
        }

        /// <summary>
        /// Signs in through the signon service as a client does: the password encrypted with the key
        /// of its settings. The status of the answer.
        /// </summary>
        public int SignOn(string account, string password)
        {
            XmlDocument settings = new XmlDocument();
            settings.LoadXml(Send("GET", "/signon/?action=settings", null).Body);
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(settings.SelectSingleNode("settings/Crypto/RSAKeyValue").OuterXml);
            string encrypted = Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes(password), false));
            return Send("POST", "/signon/?action=authenticate", "account=" + account + "&password=" + Uri.EscapeDataString(encrypted), "Content-Type: application/x-www-form-urlencoded").Status;
        }

        public static string Stored(string password)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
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
