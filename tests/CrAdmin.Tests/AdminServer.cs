using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using HttpServer.Tests;
using Tests.Common;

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
        private readonly ServerCopy m_Server;
        public readonly int Port;
        public readonly string Database;

        public AdminServer()
        {
            // The admin database, made by AdminAccess as the server makes it, before the server starts.
            string database = Database = "CrAdmin" + Guid.NewGuid().ToString("N").Substring(0, 8);
            AdminDatabases.Create(database);
            m_Server = new ServerCopy("cradmin");
            Port = m_Server.Port("8080");
            m_Server.Databases(name => name == "Admin" ? database : name);
            m_Server.Rewrite("http.config", "<application id=\"signon\" ([^>]*) />",
                m => "<application id=\"signon\" " + m.Groups[1].Value + "><add key=\"authenticationProvider\" value=\"bearer\" /></application>");
            m_Server.Rewrite("http.config", "</domain>", m => "<apikeys><add key=\"" + ApiKey + "\" role=\"admin\" /></apikeys></domain>");
            m_Server.Start();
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

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }
}
