using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Dispatcher.Tests;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace ClientApp.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration (add-ons admin, chat, client, dispatcher, http;
    /// applications agent and chat), run from a copy of bin/ on free ports, on an admin database made by
    /// AdminAccess and holding the general settings, a team, a phone, agents, and a supervisor role.
    /// </summary>
    public sealed class ClientAppServer : IDisposable
    {
        public const string Password = "secret";
        public const string Team = "team1+++++++++++++++++++++++++++";
        /// <summary>The general settings: a 1.5 s wrap-up ending in termination, auto-ready 1 s after it.</summary>
        public const string CallbacksActivity = "cbactivity0000000000000000000000";
        public const int WrapupTime = 1500, AutoReadyDelay = 1000;

        private readonly ServerCopy m_Server;
        private readonly string m_AdminDatabase;
        public readonly int Port, DispatcherPort;

        public ClientAppServer()
        {
            m_AdminDatabase = "ClientAdmin" + Guid.NewGuid().ToString("N").Substring(0, 8);
            CreateAdminDatabase();
            m_Server = new ServerCopy("clientapp");
            Port = m_Server.Port("8080");
            DispatcherPort = m_Server.Port("8686");
            m_Server.Databases(name => name == "Admin" ? m_AdminDatabase : name == "DispatcherData" ? m_AdminDatabase + "Dispatcher" : name);
            // The tests give the supervision items themselves: the event server's supervision state
            // machine, which publishes the admin agents' items Agent_<id>, stays out.
            m_Server.Rewrite("CrAppServer.exe.config", "<addon name=\"eventserver\"[^>]*/>", m => "");
            m_Server.Start();
        }

        public string Output { get { return m_Server.Output; } }

        public static string Id(string name)
        {
            return name.PadRight(32, '+');
        }

        /// <summary>A client of the agent application, with its own session.</summary>
        public AgentClient Client()
        {
            return new AgentClient("http://127.0.0.1:" + Port);
        }

        /// <summary>A client of the dispatcher's line protocol.</summary>
        internal LineClient Dispatcher()
        {
            return new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, DispatcherPort));
        }

        /// <summary>
        /// Offers a voice contact to the agent as the controller does: the contact item and its data,
        /// then the agent's triggers (@@Alerting, @@VoiceConnected ... as given).
        /// </summary>
        public void Offer(string agentId, string contactId, params string[] triggers)
        {
            using (LineClient line = Dispatcher())
            {
                line.Ask("add Contact " + contactId);
                line.Ask("set Contact " + contactId + " @@Originator 0612345678");
                line.Ask("set Contact " + contactId + " @@Direction I");
                foreach (string trigger in triggers)
                    line.Ask("trigger Agent " + agentId + " " + trigger + " " + contactId);
            }
        }

        /// <summary>
        /// Adds the item and sets a typed value of it, as the dispatcher's line clients send one:
        /// "set type id key +length", then the serialized value.
        /// </summary>
        public void SetData(string type, string id, string key, object value)
        {
            SetData(DispatcherPort, type, id, key, value);
        }

        /// <summary>The same on the dispatcher listening on that port.</summary>
        public static void SetData(int dispatcherPort, string type, string id, string key, object value)
        {
            byte[] data;
            using (var buffer = new MemoryStream())
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(buffer, value);
                data = buffer.ToArray();
            }
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, dispatcherPort);
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                byte[] add = Encoding.ASCII.GetBytes("add " + type + " " + id + "\r\n");
                stream.Write(add, 0, add.Length);
                reader.ReadLine();
                byte[] line = Encoding.ASCII.GetBytes("set " + type + " " + id + " " + key + " +" + data.Length + "\r\n");
                byte[] request = new byte[line.Length + data.Length];
                Buffer.BlockCopy(line, 0, request, 0, line.Length);
                Buffer.BlockCopy(data, 0, request, line.Length, data.Length);
                stream.Write(request, 0, request.Length);
                string reply = reader.ReadLine();
                if (reply == null || !reply.StartsWith("res True"))
                    throw new InvalidOperationException("set " + id + " " + key + ": " + reply);
            }
        }

        private void CreateAdminDatabase()
        {
            string passKey = AdminDatabases.PassKey(Password);
            var sql = new List<string>
            {
                "insert into Settings (Id, Description, WrapupTime, PostWrapupOptionsValue, InboundAutoReadyDelay) values ('defaultsetting++++++++++++++++++', 'General', "
                    + WrapupTime + ", " + (int)(PostWrapupOption.Ready | PostWrapupOption.ForceTerminate) + ", " + AutoReadyDelay + ")",
                "insert into Teams (Id, Description) values ('" + Team + "', 'Team one')",
                "insert into Phones (Id, ShortCode, Description) values ('" + Id("phone1") + "', '201', 'Desk 201')",
                "insert into Rights (Id, Description, MeaningfulPropertiesValue) values ('supervisor++++++++++++++++++++++', 'Supervision', 127)",
                "insert into Rights (Id, Description, MeaningfulPropertiesValue) values ('supervisorown+++++++++++++++++++', 'Own supervision', 127)",
                "insert into Roles (Id, Description) values ('" + Id("suprole") + "', 'Supervisors')",
                "insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, PowerUser, FullControl) values ('"
                    + Id("suprole") + "', 'defaultsetting++++++++++++++++++', 'supervisor++++++++++++++++++++++', 1, 1, 1, 1)",
                "insert into RoleMembers (AgentId, RoleId) values ('" + Id("sam") + "', '" + Id("suprole") + "')",
            };
            // Agents (account = name): "boss" is of the supervisors' administration level.
            foreach (string name in new[] { "ann", "bob", "cat", "dan", "eve", "fay", "sam", "boss" })
            {
                sql.Add("insert into Agents (Id, Account, FirstName, LastName, Description, Active, PassKey, PhoneId, AdministrationLevel) values ('"
                    + Id(name) + "', '" + name + "', '" + name + "', 'Agent', '" + name + " Agent', 1, '" + passKey + "', '" + Id("phone1") + "', " + (name == "boss" ? 1000 : 0) + ")");
                sql.Add("insert into AgentsTeams (AgentId, TeamId, BaseLevel) values ('" + Id(name) + "', '" + Team + "', 1)");
            }
            // A campaign and its activity whose callbacks procedure lists one callback, 10:00 to 10:30.
            sql.Add("insert into Campaigns (Id, Description, DatabaseName, SystemTable, UserTable, QuotasTable) values ('" + Id("cbcampaign") + "', 'Callbacks', '" + m_AdminDatabase + "Cb', 'SystemData', 'Contacts', 'Quotas')");
            sql.Add("insert into Activities (Id, CampaignId, Description, MediaType, Active) values ('" + CallbacksActivity + "', '" + Id("cbcampaign") + "', 'Callbacks', 1, 1)");
            sql.Add("insert into OutboundActivities (Id) values ('" + CallbacksActivity + "')");
            AdminDatabases.Create(m_AdminDatabase, sql.ToArray());
            SqlServerStandIn.Execute(null, "create database " + m_AdminDatabase + "Cb");
            SqlServerStandIn.Execute(m_AdminDatabase + "Cb", "create procedure GetTargetedCallbacksEx" + CallbacksActivity
                + " @start datetime, @end datetime, @includeAllActivities bit, @agent char(32) as select 'cb1' as SDInternal__id__, '' as SDTargetHandler,"
                + " cast('2030-01-07 10:00:00' as datetime) as SDDialStartDate, cast('2030-01-07 10:30:00' as datetime) as SDDialEndDate");
        }

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }
}
