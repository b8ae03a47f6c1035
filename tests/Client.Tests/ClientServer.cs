using System;
using Tests.Common;

namespace Client.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with a copy of the shipped configuration on free ports, its admin database
    /// a new one on the SQL Server stand-in holding the agent "ada" (password Secret-42), as the
    /// agent client meets it: the signon application and the client application ("agent"), whose
    /// client.BrowserExtension setting names the Salesforce browser extension.
    /// </summary>
    public sealed class ClientServer : IDisposable
    {
        public const string Account = "ada", Password = "Secret-42";
        public const string BrowserExtension = "Belnolia.Client.SalesForce.BrowserExtension, BelnoliaClientSalesForce";
        public readonly string AgentId = Guid.NewGuid().ToString("N");
        public readonly int Port;
        private readonly ServerCopy m_Server;

        public ClientServer()
        {
            string database = "ClientAdmin" + AgentId.Substring(0, 8);
            AdminDatabases.Create(database);
            SqlServerStandIn.Scalar(database, "insert into Agents (Id, Account, PassKey, Active) values (@p0, @p1, @p2, 1)", AgentId, Account, AdminDatabases.PassKey(Password));
            m_Server = new ServerCopy("clientserver");
            Port = m_Server.Port("8080");
            m_Server.Databases(name => name == "Admin" ? database : name);
            m_Server.Rewrite("http.config", "<add key=\"filesPath\" value=\"www/agent\" />", m => m.Value + "<add key=\"client.BrowserExtension\" value=\"" + BrowserExtension + "\" />");
            m_Server.Start();
        }

        public string Output { get { return m_Server.Output; } }

        public Uri Uri(string path) { return new Uri("http://127.0.0.1:" + Port + path); }

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }
}
