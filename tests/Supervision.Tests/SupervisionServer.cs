using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Dispatcher.Tests;
using Statistics.Tests;
using Tests.Common;

namespace Supervision.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration, run from a copy of bin/ whose ports are moved
    /// to free ones and whose databases are its own on the SQL Server stand-in. Its admin database holds
    /// a team, two queues, an activity, an agent and a supervisor whose role may read the first queue
    /// only.
    /// </summary>
    public sealed class SupervisionServer : IDisposable
    {
        private readonly ServerCopy m_Server = new ServerCopy("supervision", "StateMachine");

        public readonly AdminData Admin = new AdminData("SupAdmin");
        public readonly string OtherQueueId = Guid.NewGuid().ToString("N"), SupervisorId = Guid.NewGuid().ToString("N");
        public readonly int Port, DispatcherPort;

        public SupervisionServer()
        {
            const string Right = "supervisor++++++++++++++++++++++";
            string role = Guid.NewGuid().ToString("N");
            Sql(Admin.Database,
                "INSERT INTO Queues (Id, Description, Active, MediaType, HighPriority, PickupAllowed, OverflowActionType, OverflowCondition, OverflowConditionParam, MaxAllowedEWT, EWTDefaultServiceTime, EWTHistoryDuration, EWTHistoryLength, State) VALUES (@p0, 'Other', 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1)", OtherQueueId);
            Sql(Admin.Database, "INSERT INTO Agents (Id, Account, Active, AdministrationLevel, State) VALUES (@p0, 'sup', 1, 0, 1)", SupervisorId);
            Sql(Admin.Database, "INSERT INTO Rights (Id, Description, MeaningfulPropertiesValue) VALUES (@p0, 'Supervision', 127)", Right);
            Sql(Admin.Database, "INSERT INTO Roles (Id, Description) VALUES (@p0, 'Supervisors')", role);
            // The role's rights on the first queue go through the queue's security context.
            string context = Guid.NewGuid().ToString("N");
            Sql(Admin.Database, "INSERT INTO SecurityContexts (Id, Description) VALUES (@p0, 'Queue')", context);
            Sql(Admin.Database, "UPDATE Queues SET SecurityContextId = @p0 WHERE Id = @p1", context, Admin.QueueId);
            Sql(Admin.Database, "INSERT INTO ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, PowerUser, FullControl) VALUES (@p0, @p1, @p2, 1, 1, 0, 0)", role, context, Right);
            Sql(Admin.Database, "INSERT INTO RoleMembers (AgentId, RoleId) VALUES (@p0, @p1)", SupervisorId, role);

            string suffix = Admin.QueueId.Substring(0, 8);
            Port = m_Server.Port("8080");
            DispatcherPort = m_Server.Port("8686");
            m_Server.Databases(name => name == "Admin" ? Admin.Database : name + suffix);
            m_Server.Start();
        }

        public string Output { get { return m_Server.Output; } }

        /// <summary>Stops the server (Ctrl+C) and starts it again on the same databases.</summary>
        public void Restart()
        {
            m_Server.Restart();
        }

        public string Url(string path)
        {
            return "http://127.0.0.1:" + Port + path;
        }

        /// <summary>A GET of the server: the status and the body.</summary>
        public Tuple<int, string> Get(string path, CookieContainer session = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url(path));
            request.CookieContainer = session;
            request.Timeout = 60000;
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return Tuple.Create((int)response.StatusCode, reader.ReadToEnd());
        }

        internal LineClient Connect()
        {
            var client = new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, DispatcherPort));
            client.Ask("hello tests" + Guid.NewGuid().ToString("N").Substring(0, 6));
            return client;
        }

        /// <summary>Sets a supervision item's part as the supervisor publishes it: a string array.</summary>
        internal static void Publish(LineClient client, string itemId, string key, params string[] values)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, values);
            client.Send("set Supervision " + itemId + " " + key, stream.ToArray());
            string reply = client.Take(l => !l.StartsWith("event ", StringComparison.Ordinal), "reply to set " + itemId);
            if (!reply.StartsWith("res True", StringComparison.Ordinal))
                throw new InvalidOperationException("set " + itemId + " " + key + ": " + reply);
        }

        /// <summary>The database this server uses for the shipped one of that name (Supervision, Reporting...).</summary>
        public string Database(string shipped)
        {
            return m_Server.Database(shipped);
        }

        /// <summary>The rows a query gives on one of the server's databases, each as column=value pairs.</summary>
        public List<Dictionary<string, object>> Rows(string shipped, string sql, params object[] values)
        {
            return SqlServerStandIn.Rows(Database(shipped), sql, values);
        }

        /// <summary>Waits up to a minute for a query's rows to be as expected (the database may not exist yet).</summary>
        public List<Dictionary<string, object>> WaitForRows(string shipped, Func<List<Dictionary<string, object>>, bool> expected, string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = null;
            if (!ServerProcess.WaitFor(() =>
            {
                try { rows = Rows(shipped, sql, values); } catch (SqlException) { rows = null; }
                return rows != null && expected(rows);
            }, 60000))
                throw new TimeoutException("Rows not as expected for " + sql + "\n" + Output);
            return rows;
        }

        public void Sql(string database, string sql, params object[] values)
        {
            SqlServerStandIn.Scalar(database, sql, values);
        }

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }
}
