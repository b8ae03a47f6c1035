using System;
using System.IO;
using Tests.Common;

namespace HttpServer.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration, run from a copy of bin/ whose ports are
    /// moved to free ones and whose connection strings name the SQL Server stand-in.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly ServerCopy m_Server;

        public readonly string Folder;
        public readonly int Port;
        /// <summary>
        /// An outbound activity of the admin database whose black list is a Dutch list of its own.
        /// </summary>
        public readonly string ActivityId = Guid.NewGuid().ToString("N");
        public string Host { get { return "127.0.0.1:" + Port; } }

        public ServerFixture()
        {
            // The admin database, made by AdminAccess as the server makes it, holding the activity.
            string adminDatabase = "HttpAdmin" + ActivityId.Substring(0, 8);
            AdminDatabases.Create(adminDatabase,
                "insert into Activities (Id, Description) values ('" + ActivityId + "', 'Outbound')",
                "insert into OutboundActivities (Id, BlackListProvider) values ('" + ActivityId + "', '<Root><Config providerid=\"BL1\"><Reference>" + ActivityId + "</Reference></Config></Root>')");
            m_Server = new ServerCopy("httpserver");
            Folder = m_Server.Folder;
            Port = m_Server.Port("8080");
            m_Server.Databases(name => name == "Admin" ? adminDatabase : name);
            m_Server.Start();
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

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }
}
