using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AppServer.Tests;
using ClientApp.Tests;
using Dispatcher.Tests;
using Newtonsoft.Json.Linq;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Channels.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration, run from a copy of bin/ on free ports with databases of its
    /// own, and the stand-ins it talks to: the InfluxDB 2 server (its buckets config, realtime, history0, history1), the
    /// messaging service and the cloud authority (bearer tokens of the Web API); webhooks go to a listener of the test.
    /// The admin database holds an agent "ann" (phone 201, MAC 001565AABBCC), an agent "zoe" who never logs in, the chat
    /// queue and the inbound chat activities of the web chat and messaging plug-ins. Without the web chat application
    /// (webChat false), the messaging application's agent functions are the domain's.
    /// </summary>
    public abstract class ChannelsServer : IDisposable
    {
        public const string Queue = "chatq+++++++++++++++++++++++++++";
        public const string WebChatActivity = "webchat-in++++++++++++++++++++++";
        public const string Mac = "001565AABBCC";
        /// <summary>A qualification whose workflow (DynamicParametersActivity) writes the contact's dynamic parameters to dynparams.txt.</summary>
        public const string Qualification = "dynparamsqualification0000000000";
        public static readonly Guid DynamicParametersWorkflow = Guid.NewGuid();

        private readonly ServerCopy m_Server;
        private readonly ServerProcess m_Influx, m_Messaging, m_Authority;
        private readonly HttpListener m_Hooks = new HttpListener();
        private readonly List<string> m_HookBodies = new List<string>();
        private readonly string m_Prefix = "Ch" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Folder;
        public readonly int Port, DispatcherPort, InfluxPort, MessagingPort, AuthorityPort, HookPort;
        public readonly HttpClient Http = new HttpClient();

        protected ChannelsServer(bool webChat)
        {
            SqlServerStandIn.EnsureStarted();
            CreateAdminDatabase();
            string stubs = Path.Combine(ServerProcess.RepoRoot, "stubs");
            InfluxPort = ServerProcess.FreePort();
            m_Influx = new ServerProcess("dotnet", Path.Combine(stubs, "InfluxDB/bin/Debug/net10.0/InfluxDB.dll") + " --port " + InfluxPort
                + " --org belnolia --token influxdb-token --bucket config --bucket realtime:86400 --bucket history0 --bucket history1", stubs);
            MessagingPort = ServerProcess.FreePort();
            m_Messaging = new ServerProcess("dotnet", Path.Combine(stubs, "MessagingService/bin/Debug/net10.0/MessagingService.dll") + " --port " + MessagingPort, stubs);
            AuthorityPort = ServerProcess.FreePort();
            m_Authority = new ServerProcess("dotnet", Path.Combine(stubs, "CloudAuthority/bin/Debug/net10.0/CloudAuthority.dll") + " --port " + AuthorityPort, stubs);
            HookPort = ServerProcess.FreePort();
            m_Hooks.Prefixes.Add("http://127.0.0.1:" + HookPort + "/");
            m_Hooks.Start();
            new Thread(Listen) { IsBackground = true }.Start();

            m_Server = new ServerCopy("channels");
            Folder = m_Server.Folder;
            Port = m_Server.Port("8080");
            DispatcherPort = m_Server.Port("8686");
            m_Server.Rewrite("http.config", "http://127\\.0\\.0\\.1:(8086|8097|8098)", m => "http://127.0.0.1:" + (m.Groups[1].Value == "8086" ? InfluxPort : m.Groups[1].Value == "8097" ? MessagingPort : AuthorityPort));
            if (!webChat)
                m_Server.Rewrite("http.config", "<application id=\"webchat\".*?</application>", m => "", RegexOptions.Singleline);
            m_Server.Databases(name => m_Prefix + name);
            string workflow = Path.Combine(Folder, "workflows", "dynparams");
            Directory.CreateDirectory(workflow);
            File.Copy(typeof(ChannelsServer).Assembly.Location, Path.Combine(workflow, "Channels.Tests.dll"));
            File.WriteAllText(Path.Combine(workflow, "manifest.xml"), "<workflow id='" + DynamicParametersWorkflow + "'><handler for='Agent.Qualification' type='Compiled' source='Channels.Tests.DynamicParametersActivity, Channels.Tests'/>" +
                "<parameters><parameter id='out' value='" + Path.Combine(Folder, "dynparams.txt") + "'/></parameters></workflow>");
            foreach (ServerProcess standIn in new[] { m_Influx, m_Messaging, m_Authority })
                if (!standIn.WaitForOutput("listening", 30000))
                    throw new InvalidOperationException("A stand-in did not start: " + standIn.Output);
            m_Server.Start();
        }

        public string Output { get { return m_Server.Output; } }

        public string Base { get { return "http://127.0.0.1:" + Port; } }

        public static string Id(string name)
        {
            return ClientAppServer.Id(name);
        }

        /// <summary>A client with a session of its own (an agent desktop or a browser).</summary>
        public AgentClient Client()
        {
            return new AgentClient(Base);
        }

        /// <summary>The agent "ann", connected, logged in and ready.</summary>
        public AgentClient Agent()
        {
            AgentClient agent = Client();
            agent.Action("~connect");
            Assert200(agent.Login("ann"));
            Assert200(agent.Action("Ready"));
            return agent;
        }

        internal LineClient Dispatcher()
        {
            return new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, DispatcherPort));
        }

        /// <summary>As the ACD does: the contact is enqueued, then distributed to the agent.</summary>
        public void Distribute(string contactId, string agentId)
        {
            using (LineClient line = Dispatcher())
            {
                line.Ask("trigger Contact " + contactId + " @@Enqueued");
                line.Ask("trigger Contact " + contactId + " @@DistributionFound " + agentId);
            }
        }

        /// <summary>
        /// Sets a typed value of an item as the statistics publish it: "set type id key +length", then the serialized
        /// value (after adding the item).
        /// </summary>
        public void SetData(string type, string id, string key, object value)
        {
            ClientAppServer.SetData(DispatcherPort, type, id, key, value);
        }

        /// <summary>A request to the Web API with a bearer token of the cloud authority.</summary>
        public HttpResponseMessage Api(string path, object body)
        {
            string authority = "http://127.0.0.1:" + AuthorityPort;
            JObject code = JObject.Parse(Http.PostAsync(authority + "/codes", Form("instance_id", "default", "local_user_id", "u1")).Result.Content.ReadAsStringAsync().Result);
            JObject token = JObject.Parse(Http.PostAsync(authority + "/oauth/token", Form("grant_type", "urn:custom:local_access_code", "instance_id", "default", "local_user_id", "u1", "code", (string)code["code"])).Result.Content.ReadAsStringAsync().Result);
            var request = new HttpRequestMessage(HttpMethod.Post, Base + "/api/" + path) { Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            return Http.SendAsync(request).Result;
        }

        /// <summary>A Flux query of the InfluxDB stand-in, its CSV answer.</summary>
        public string Flux(string query)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + InfluxPort + "/api/v2/query?org=belnolia") { Content = new StringContent(query, Encoding.UTF8, "application/vnd.flux") };
            request.Headers.Authorization = new AuthenticationHeaderValue("Token", "influxdb-token");
            return Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        public string HookUri(string path)
        {
            return "http://127.0.0.1:" + HookPort + "/" + path;
        }

        /// <summary>The first webhook body (JSON) posted to the path that matches, waiting up to 10 s; null if none.</summary>
        public JObject Hook(string path, Func<JObject, bool> match)
        {
            JObject found = null;
            ServerProcess.WaitFor(() =>
            {
                lock (m_HookBodies)
                    found = m_HookBodies.Where(b => b.StartsWith("/" + path + " ")).Select(b => JObject.Parse(b.Substring(b.IndexOf(' ') + 1))).FirstOrDefault(match);
                return found != null;
            }, 10000);
            return found;
        }

        public string Hooks
        {
            get { lock (m_HookBodies) return string.Join("\n", m_HookBodies); }
        }

        /// <summary>Where a GET of the address redirects to (its Location header).</summary>
        public static string Location(string uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
                return response.Headers["Location"];
        }

        public static void Assert200(AgentClient.Answer answer)
        {
            if (answer.Status != 200)
                throw new Xunit.Sdk.XunitException("Status " + answer.Status + ": " + answer.Body);
        }

        private void Listen()
        {
            while (m_Hooks.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Hooks.GetContext(); }
                catch { return; }
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    lock (m_HookBodies)
                        m_HookBodies.Add(context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }

        private static FormUrlEncodedContent Form(params string[] pairs)
        {
            var values = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                values.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
            return new FormUrlEncodedContent(values);
        }

        private void CreateAdminDatabase()
        {
            string database = m_Prefix + "Admin";
            string passKey = AdminDatabases.PassKey(ClientAppServer.Password);
            var sql = new List<string>
            {
                "insert into Settings (Id, Description) values ('defaultsetting++++++++++++++++++', 'General')",
                "insert into Teams (Id, Description) values ('" + Id("team1") + "', 'Team one')",
                "insert into Phones (Id, ShortCode, Description, MacAddress) values ('" + Id("phone1") + "', '201', 'Desk 201', '" + Mac + "')",
                "insert into Queues (Id, Description, ShortCode) values ('" + Queue + "', 'Chat queue', '80')",
                "insert into Queues (Id, Description, ShortCode) values ('" + Id("influxq") + "', 'Influx, queue', '81')",
                "insert into Activities (Id, Description, QueueId, MediaType, Active, PluginId) values ('" + WebChatActivity + "', 'Web chat', '" + Queue + "', 2, 1, 'webchat')",
                "insert into InboundActivities (Id) values ('" + WebChatActivity + "')",
                "insert into Activities (Id, Description, QueueId, MediaType, Active, PluginId, ProviderConfigSettings) values ('" + Id("messaging-in") + "', 'Messaging', '" + Queue + "', 2, 1, 'messaging', '<Root><Config><Endpoint id=''ep1''/><Endpoint id=\"Joe''s shop\"/></Config></Root>')",
                "insert into InboundActivities (Id) values ('" + Id("messaging-in") + "')",
                // Every contact gets the dynamic parameter "lang" (the global default "fr").
                "insert into DynamicParameterDefinitions (Id, Description, Type, ShortCode) values ('" + Id("dplang") + "', 'Language', 3, 'lang')",
                "insert into DynamicParameterLinks (DynamicParameterId, AdminObjectId, Action, Value) values ('" + Id("dplang") + "', 'defaultsetting++++++++++++++++++', 1, 'fr')",
                "insert into Qualifications (Id, Description, WorkflowId) values ('" + Qualification + "', 'Done', '" + DynamicParametersWorkflow + "')",
            };
            foreach (string name in new[] { "ann", "zoe" })
            {
                sql.Add("insert into Agents (Id, Account, FirstName, LastName, Active, PassKey, PhoneId) values ('" + Id(name) + "', '" + name + "', '" + name + "', 'Agent', 1, '" + passKey + "', '" + Id("phone1") + "')");
                sql.Add("insert into AgentsTeams (AgentId, TeamId, BaseLevel) values ('" + Id(name) + "', '" + Id("team1") + "', 1)");
            }
            AdminDatabases.Create(database, sql.ToArray());
        }

        public void Dispose()
        {
            m_Server.Dispose();
            foreach (ServerProcess standIn in new[] { m_Influx, m_Messaging, m_Authority })
                standIn.Dispose();
            m_Hooks.Close();
        }
    }

    public sealed class WebChatServer : ChannelsServer
    {
        public WebChatServer() : base(true) { }
    }

    public sealed class MessagingServer : ChannelsServer
    {
        public MessagingServer() : base(false) { }
    }
}
