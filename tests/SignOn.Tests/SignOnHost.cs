using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AppServer.Tests;
using HttpServer.Tests;
using Tests.Common;
using Xunit;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;

namespace SignOn.Tests
{
    /// <summary>
    /// The sign-on add-on and the HTTP add-on loaded in this process as the server loads them
    /// (OnLoad, OnStart) on a test http.config: domain "signon" (host s.test) with the applications
    /// admin (the admin add-on's application, which starts and shares Domain["AdminAccess"] on a new
    /// admin database on the SQL Server stand-in, where the agents are written), signon (default, the
    /// domain's bearer provider, cloud authority), legacy, ldap (slapd on a free port) and files, and
    /// an API key; the cloud authority stand-in.
    /// </summary>
    public sealed class SignOnHost : IDisposable
    {
        public const string Host = "s.test";
        public const string ApiKey = "k-4711";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "signon-" + Guid.NewGuid().ToString("N"));
        public readonly AdminAccess Admin;
        public readonly int CloudPort = ServerProcess.FreePort();
        private readonly int m_LdapPort = ServerProcess.FreePort();
        private readonly ServerProcess m_Slapd, m_Cloud;
        private readonly TestApplicationServer m_Server = new TestApplicationServer();
        private readonly ZalriRex.HttpServer.HttpServer m_Http = new ZalriRex.HttpServer.HttpServer();
        private readonly Belnolia.Applications.AuthenticationAddOn m_SignOn = new Belnolia.Applications.AuthenticationAddOn();
        private readonly Belnolia.Applications.CRAdminAddOn m_AdminAddOn = new Belnolia.Applications.CRAdminAddOn();

        public SignOnHost()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "ldap"));
            Directory.CreateDirectory(Path.Combine(Folder, "files"));
            File.WriteAllText(Path.Combine(Folder, "files", "f.txt"), "protected");

            string database = "SignOn" + Guid.NewGuid().ToString("N").Substring(0, 8);
            SqlServerStandIn.EnsureStarted();
            m_Slapd = StartSlapd();
            m_Cloud = new ServerProcess("dotnet", "\"" + Path.Combine(ServerProcess.RepoRoot, "stubs/CloudAuthority/bin/Debug/net10.0/CloudAuthority.dll") + "\" --port " + CloudPort, Folder);
            if (!m_Cloud.WaitForOutput("listening", 30000))
                throw new InvalidOperationException("The cloud authority stand-in did not start: " + m_Cloud.Output);

            string config = Path.Combine(Folder, "http.config");
            File.WriteAllText(config,
                "<http><domain id='signon' host='" + Host + "' type='HttpProcessor' sessiontype='ZalriRex.ApplicationServer.HttpSessionMaster, CRHttpServer'>" +
                "<application id='admin' type='BelnoliaAdminApp' preload='true' sessionless='true'><add key='connection' value='" + SqlServerStandIn.ConnectionString(database) + "'/></application>" +
                "<application id='signon' type='DefaultAuthentication' serviceid='signon' sessionless='true'>" +
                "<add key='authenticationProvider' value='bearer'/><add key='requireAuthentication' value='true'/>" +
                "<add key='cloudAuthority' value='http://127.0.0.1:" + CloudPort + "'/></application>" +
                "<application id='legacy' type='LegacyAuthentication' sessionless='true' authentication='None'/>" +
                "<application id='ldap' type='LdapAuthentication' sessionless='true' authentication='None'>" +
                "<add key='authMode' value='LDAP'/><add key='server' value='127.0.0.1:" + m_LdapPort + "'/><add key='contextOptions' value='Basic'/></application>" +
                "<application id='files' type='StaticFile' sessionless='true'><add key='localPath' value='" + Path.Combine(Folder, "files") + "/'/></application>" +
                "<apikeys><add key='" + ApiKey + "' role='reporting'/></apikeys>" +
                "</domain></http>");

            AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            AppDomain.CurrentDomain.SetData("ApplicationServer", m_Server);
            m_AdminAddOn.OnLoad(m_Server, new string[0], Path.Combine(Folder, "admin.config"));
            m_SignOn.OnLoad(m_Server, new string[0], Path.Combine(Folder, "authentication.config"));
            m_Http.OnLoad(m_Server, new string[0], config);
            m_Http.OnStart(m_Server);
            m_SignOn.OnStart(m_Server);
            m_AdminAddOn.OnStart(m_Server);

            // The admin application shares the AdminAccess it started; the agents are written to its database.
            Admin = (AdminAccess)Domains.GetDomain("signon")["AdminAccess"];
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                connection.Open();
                foreach (string[] agent in new[] {
                    new[] { "ann", "ann", Stored("ann-secret"), "" },
                    new[] { "lou", "uid=lou,dc=example,dc=org", "", "" },
                    new[] { "max", "uid=max,dc=example,dc=org", "", "uid=lou,dc=example,dc=org" } })
                {
                    SqlCommand command = new SqlCommand("insert into Agents (Id, Account, PassKey, ExternalEmployeeId, Active) values (@id, @account, @passkey, @employee, 1)", connection);
                    command.Parameters.AddWithValue("@id", Id(agent[0]));
                    command.Parameters.AddWithValue("@account", agent[1]);
                    command.Parameters.AddWithValue("@passkey", agent[2]);
                    command.Parameters.AddWithValue("@employee", agent[3]);
                    command.ExecuteNonQuery();
                }
            }
            Admin.SyncUpdate();
        }

        public static string Id(string name)
        {
            return name.PadRight(32, '+');
        }

        /// <summary>
        /// A password in the form Agents.PassKey keeps it.
        /// </summary>
        public static string Stored(string password)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        public HttpDomainSettings Domain
        {
            get
            {
                foreach (HttpDomainSettings domain in ((HttpSettingsContainer)AppDomain.CurrentDomain.GetData("HttpSettings")).Domains)
                    if (domain.Key == "signon") return domain;
                return null;
            }
        }

        /// <summary>
        /// Sends the request through a new HttpRequest (HttpProcessor, the domain's authentication
        /// provider, the application) and returns the answer.
        /// </summary>
        public Reply Send(string verb, string path, string body, params string[] headers)
        {
            byte[] data = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body);
            RecordingChannel channel = new RecordingChannel();
            HttpRequest request = new HttpRequest(channel, channel);
            byte[] head = Encoding.UTF8.GetBytes(Reply.Request(verb, path, Host, data.Length, headers));
            request.ProcessData(head, 0, head.Length);
            if (data.Length > 0) request.ProcessData(data, 0, data.Length);
            return channel.WaitReply(10000);
        }

        /// <summary>
        /// slapd on a free port with a directory of its own: dc=example,dc=org holding uid=lou. Like Active
        /// Directory, it takes a name without a password as an unauthenticated bind, and answers it.
        /// </summary>
        private ServerProcess StartSlapd()
        {
            string ldap = Path.Combine(Folder, "ldap");
            File.WriteAllText(Path.Combine(ldap, "slapd.conf"),
                "include /etc/ldap/schema/core.schema\ninclude /etc/ldap/schema/cosine.schema\ninclude /etc/ldap/schema/inetorgperson.schema\nallow bind_anon_dn\n" +
                "modulepath /usr/lib/ldap\nmoduleload back_mdb\ndatabase mdb\nsuffix \"dc=example,dc=org\"\nrootdn \"cn=admin,dc=example,dc=org\"\ndirectory " + ldap + "\n");
            File.WriteAllText(Path.Combine(ldap, "data.ldif"),
                "dn: dc=example,dc=org\nobjectClass: dcObject\nobjectClass: organization\no: Example\ndc: example\n\n" +
                "dn: uid=lou,dc=example,dc=org\nobjectClass: inetOrgPerson\nuid: lou\ncn: Lou\nsn: Reed\nuserPassword: lou-secret\n");
            using (ServerProcess add = new ServerProcess("/usr/sbin/slapadd", "-f slapd.conf -l data.ldif", ldap))
                if (!add.WaitForExit(30000)) throw new InvalidOperationException("slapadd: " + add.Output);
            ServerProcess slapd = new ServerProcess("/usr/sbin/slapd", "-d 0 -f slapd.conf -h ldap://127.0.0.1:" + m_LdapPort + "/", ldap);
            bool up = ServerProcess.WaitFor(() =>
            {
                try { using (TcpClient client = new TcpClient("127.0.0.1", m_LdapPort)) return true; }
                catch (SocketException) { return false; }
            }, 30000);
            if (!up) throw new InvalidOperationException("slapd did not start: " + slapd.Output);
            return slapd;
        }

        public void Dispose()
        {
            m_SignOn.OnStop(m_Server);
            m_Http.OnStop(m_Server);
            m_AdminAddOn.OnStop(m_Server);
            m_Slapd.Dispose();
            m_Cloud.Dispose();
            try { Directory.Delete(Folder, true); } catch { }
        }

        private sealed class TestApplicationServer : IApplicationServer
        {
            private readonly Dictionary<string, IApplicationServerTypeFactory> m_Factories = new Dictionary<string, IApplicationServerTypeFactory>(StringComparer.OrdinalIgnoreCase);

            public void RegisterTypeFactory(string typeName, IApplicationServerTypeFactory typeFactory) { m_Factories[typeName] = typeFactory; }
            public void UnregisterTypeFactory(string typeName) { m_Factories.Remove(typeName); }
            public IApplicationServerTypeFactory GetTypeFactory(string typeName)
            {
                IApplicationServerTypeFactory factory;
                return m_Factories.TryGetValue(typeName, out factory) ? factory : null;
            }
            public IApplicationServerAddOn GetAddOn(string id) { return null; }
        }

        /// <summary>
        /// A client connection that keeps what the server sends on it.
        /// </summary>
        private sealed class RecordingChannel : IClientChannel, IDomainTypeProvider
        {
            private readonly MemoryStream m_Sent = new MemoryStream();
            private readonly EndPoint m_Client = new IPEndPoint(IPAddress.Loopback, 40000 + Interlocked.Increment(ref s_Count) % 20000);
            private static int s_Count;

            public Reply WaitReply(int timeout)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
                lock (m_Sent)
                {
                    while (true)
                    {
                        Reply reply = Reply.Parse(m_Sent.GetBuffer(), (int)m_Sent.Length, false);
                        if (reply != null) return reply;
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero) return null;
                        Monitor.Wait(m_Sent, left);
                    }
                }
            }

            public void Send(byte[] buffer, int offset, int count)
            {
                lock (m_Sent)
                {
                    m_Sent.Write(buffer, offset, count);
                    Monitor.PulseAll(m_Sent);
                }
            }

            public string DomainType { get { return "any"; } }
            public string ChannelSettingsKey { get { return "test"; } }
            public bool SecureCookies { get { return false; } }
            public bool HttpOnlyCookies { get { return false; } }
            public IIpServer Server { get { return null; } }
            public IAsyncIpServer AsyncServer { get { return null; } }
            public IClientChannelGroup ClientChannelGroup { get { return null; } }
            public Socket Socket { get { return null; } }
            public Socket OutSocket { get { return null; } }
            public EndPoint ServerEndPoint { get { return null; } }
            public EndPoint ClientEndPoint { get { return m_Client; } }
            public string ClientKey { get { return m_Client.ToString(); } }
            public DateTime LastActivity { get { return DateTime.UtcNow; } }
            public object ServerState { get { return null; } }
            public object ClientState { get; set; }
            public bool ConnectionLess { get { return false; } }
            public void ProcessIncomingData(byte[] buffer, int offset, int count) { }
            public void Disconnect() { }
        }
    }

    [CollectionDefinition("signon")]
    public class SignOnCollection : ICollectionFixture<SignOnHost> { }
}
