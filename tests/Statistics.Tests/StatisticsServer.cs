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
using Tests.Common;
using ZalriRex.Dispatcher;

namespace Statistics.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration (event server and reporting add-ons), run
    /// from a copy of bin/ whose ports are moved to free ones and whose databases are its own on the
    /// SQL Server stand-in. A line client subscribed to the Supervision items watches what the
    /// supervision state machine publishes.
    /// </summary>
    public sealed class StatisticsServer : IDisposable
    {
        private readonly ServerCopy m_Server = new ServerCopy("statistics", "StateMachine");

        public readonly AdminData Admin = new AdminData("StatAdmin");
        public readonly int DispatcherPort;
        internal readonly LineClient Watcher;

        public StatisticsServer()
        {
            string suffix = Admin.QueueId.Substring(0, 8);
            DispatcherPort = m_Server.Port("8686");
            m_Server.Databases(name => name == "Admin" ? Admin.Database : name + suffix);
            m_Server.Start();
            Watcher = Connect();
            Assert("res True", Watcher.Ask("sink Supervision All Data"));
        }

        /// <summary>The database this server uses for the shipped one of that name (Events, Reporting).</summary>
        public string Database(string shipped)
        {
            return m_Server.Database(shipped);
        }

        public string Output { get { return m_Server.Output; } }

        /// <summary>Stops the server with SIGINT (Ctrl+C) and starts it again in the same folder.</summary>
        public void Restart()
        {
            m_Server.Restart();
        }

        internal LineClient Connect()
        {
            var client = new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, DispatcherPort));
            client.Ask("hello tests" + Guid.NewGuid().ToString("N").Substring(0, 6));
            return client;
        }

        /// <summary>Triggers a serialized object on an item, as the controllers send their events.</summary>
        internal static string Trigger(LineClient client, DispatcherItemTypes item, string itemId, string trigger, object value)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, value);
            client.Send(string.Format("trigger {0} {1} {2}", (int)item, itemId, trigger), stream.ToArray());
            return client.Take(l => !l.StartsWith("event ", StringComparison.Ordinal), "reply to " + trigger);
        }

        /// <summary>The agent logs in and is ready for voice, as its client reports it.</summary>
        internal void AgentReady(LineClient client)
        {
            client.Ask("add Agent " + Admin.AgentId);
            Assert("result True", client.Ask("trigger Agent " + Admin.AgentId + " @@SessionState Connected"));
            Assert("result True", Trigger(client, DispatcherItemTypes.Agent, Admin.AgentId, "@@Available",
                new[] { new AgentMediaAvailability(ZalriRex.MediaType.Voice, true, false, 0) }));
        }

        /// <summary>The contact's item with the data a controller gives it, then its events.</summary>
        internal void Run(LineClient client, string contactId, List<Scenario.Step> steps)
        {
            Assert("res True", client.Ask("add Contact " + contactId));
            Assert("res True", client.Ask("set Contact " + contactId + " @@Direction I"));
            Assert("res True", client.Ask("set Contact " + contactId + " @@ActivityId " + Admin.ActivityId));
            foreach (Scenario.Step step in steps)
                Assert("result True", Trigger(client, step.Item, step.ItemId, "@@StatEvent", step.Event));
        }

        /// <summary>The rows a query gives on one of the server's databases, each as column=value pairs.</summary>
        public List<Dictionary<string, object>> Rows(string shipped, string sql, params object[] values)
        {
            return SqlServerStandIn.Rows(Database(shipped), sql, values);
        }

        /// <summary>Waits up to a minute for a query to give rows (the database may not exist yet).</summary>
        public List<Dictionary<string, object>> WaitForRows(string shipped, string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = null;
            ServerProcess.WaitFor(() =>
            {
                try { rows = Rows(shipped, sql, values); } catch (SqlException) { rows = null; }
                return rows != null && rows.Count > 0;
            }, 60000);
            if (rows == null || rows.Count == 0)
                throw new TimeoutException("No rows for " + sql + "\n" + Output);
            return rows;
        }

        private static void Assert(string expected, string reply)
        {
            if (!reply.StartsWith(expected, StringComparison.Ordinal))
                throw new InvalidOperationException("Expected " + expected + ", got " + reply);
        }

        public void Dispose()
        {
            Watcher.Dispose();
            m_Server.Dispose();
        }
    }
}
