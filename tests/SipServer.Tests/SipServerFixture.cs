using System;
using System.IO;
using Tests.Common;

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
        private readonly ServerCopy m_Server;

        public readonly string Folder;
        public readonly int SipPort;
        public readonly int HttpPort;
        public const string User = "phone";
        public const string Password = "secret";

        public SipServerFixture()
        {
            string adminDatabase = "SipAdmin" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The admin database as the server makes it, holding the phones alice and bob.
            AdminDatabases.Create(adminDatabase);
            foreach (string phone in new[] { "alice", "bob" })
                SqlServerStandIn.Scalar(adminDatabase, "insert into Phones (Id, ShortCode, Address) values (@p0, @p1, @p2)", Guid.NewGuid().ToString("N"), phone, "sip:" + phone + "@127.0.0.1");
            m_Server = new ServerCopy("sipserver");
            Folder = m_Server.Folder;
            File.Copy(typeof(SipServerFixture).Assembly.Location, Path.Combine(Folder, "SipServer.Tests.dll"));
            SipPort = m_Server.Port("5060");
            HttpPort = m_Server.Port("8080");
            m_Server.Rewrite("sip.config", "controllertype=\"[^\"]*\"", m => "controllertype=\"SipServer.Tests.RegistrationController, SipServer.Tests\" t1=\"100\"");
            m_Server.Rewrite("sip.config", "minregistrarexpiration=\"\\d+\"", m => "minregistrarexpiration=\"2\"");
            m_Server.Databases(name => name == "Admin" ? adminDatabase : name);
            m_Server.Start();
        }

        public string Output { get { return m_Server.Output; } }

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }
}
