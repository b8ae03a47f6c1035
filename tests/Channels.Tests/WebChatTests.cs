using System;
using System.IO;
using System.Linq;
using System.Net;
using ClientApp.Tests;
using Dispatcher.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Channels.Tests
{
    /// <summary>
    /// The web chat channel (F4) with an agent of ClientApp, and the add-ons that share its server: the InfluxDB export
    /// (F5), SalesForce (F6), the ZENDAVO transcriber (F7) and the phones provisioning (F8).
    /// </summary>
    public class WebChatTests : IClassFixture<WebChatServer>
    {
        private readonly WebChatServer m_Server;

        public WebChatTests(WebChatServer server)
        {
            m_Server = server;
        }

        [Fact]
        public void WebChatConversationWithAnAgent()
        {
            AgentClient agent = m_Server.Agent();
            AgentClient customer = m_Server.Client();
            ChannelsServer.Assert200(customer.Get("/webchat/?activity=" + ChannelsServer.WebChatActivity));
            string id;
            using (LineClient sink = m_Server.Dispatcher())
            {
                sink.Ask("sink Contact All Data");
                AgentClient.Answer begun = customer.Get("/webchat/?action=begin&nickname=Joe&redirect=false");
                ChannelsServer.Assert200(begun);
                id = begun.Body.Trim();
                // Queued on the activity's queue through the dispatcher.
                string line;
                do line = sink.Next("event ");
                while (!(line.Contains(":" + id + ":") && line.EndsWith(" @@Enqueue")));
            }
            m_Server.Distribute(id, ChannelsServer.Id("ann"));
            agent.Expect("2," + id + ",C");

            AgentClient.Answer joined = agent.Action("JoinConversation", id);
            ChannelsServer.Assert200(joined);
            Assert.Contains("ACTIVATE:", joined.Body);
            ChannelsServer.Assert200(agent.Action("SayInConversation", id, "Hello"));
            Assert.Matches("HISTORY:\\d+&514&ann%20-%20ann%20Agent&&Hello", customer.Get("/webchat/?action=say&conversationid=" + id + "&history=0").Body);

            ChannelsServer.Assert200(customer.Get("/webchat/?action=say&conversationid=" + id + "&transmitid=0&message=Hi"));
            Assert.Contains("&Joe&&Hi", agent.Action("SayInConversation", id).Body);

            Assert.Equal(200, customer.Get("/webchat/?action=leave&conversationid=" + id).Status);
            string transcript = File.ReadAllText(Path.Combine(m_Server.Folder, "transcripts", id + ".txt"));
            Assert.Contains(",2," + ChannelsServer.Id("ann") + ",ann%20-%20ann%20Agent,Hello\r\n", transcript);
            Assert.Contains(",2,,Joe,Hi\r\n", transcript);
            Assert.Contains(",1,,Joe,", transcript);
        }

        /// <summary>A join's page outside the server is not followed; a request that fails answers 404 without the error.</summary>
        [Fact]
        public void BrowserRequestsStayOnTheServer()
        {
            AgentClient customer = m_Server.Client();
            ChannelsServer.Assert200(customer.Get("/webchat/?activity=" + ChannelsServer.WebChatActivity));
            string id = customer.Get("/webchat/?action=begin&nickname=Joe&redirect=false").Body.Trim();
            string join = "/webchat/?action=join&conversationid=" + id + "&nickname=Sam&page=";
            Assert.Equal(m_Server.Base + "/webchat/login.htm?conversationId=" + id + "&nickName=Sam", ChannelsServer.Location(m_Server.Base + join + "login.htm"));
            Assert.Equal(m_Server.Base + "/webchat/?conversationId=" + id + "&nickName=Sam", ChannelsServer.Location(m_Server.Base + join + m_Server.HookUri("login.htm")));
            AgentClient.Answer failed = customer.Get("/webchat/?action=begin&redirect=false");
            Assert.Equal(404, failed.Status);
            Assert.DoesNotContain("Exception", failed.Body);
        }

        [Fact]
        public void SimpleChatApiReachesTheWebChat()
        {
            var created = m_Server.Api("channels/simplechat/conversations", new { topic = ChannelsServer.WebChatActivity, notificationUri = m_Server.HookUri("simple"), customer = new { id = "C7", name = "Eve" } });
            Assert.Equal(HttpStatusCode.OK, created.StatusCode);
            string id = (string)JObject.Parse(created.Content.ReadAsStringAsync().Result)["conversationId"];
            Assert.Equal(HttpStatusCode.Created, m_Server.Api("channels/simplechat/conversations/" + id + "/messages", new { content = new { text = "Is anybody there?" } }).StatusCode);
            Assert.True(m_Server.Hook("simple", h => (string)h["content"]?["text"] == "Is anybody there?" && (string)h["senderId"] == "client") != null, m_Server.Hooks);

            AgentClient agent = m_Server.Agent();
            m_Server.Distribute(id, ChannelsServer.Id("ann"));
            ChannelsServer.Assert200(agent.Action("JoinConversation", id));
            Assert.True(m_Server.Hook("simple", h => (string)h["event"]?["eventType"] == "AgentWaiting") != null, m_Server.Hooks);
            ChannelsServer.Assert200(agent.Action("SayInConversation", id, "Welcome"));
            Assert.True(m_Server.Hook("simple", h => (string)h["content"]?["text"] == "Welcome" && (string)h["senderId"] == "agent") != null, m_Server.Hooks);
            Assert.Equal(404, agent.Action("JoinConversation", "nosuchconversation").Status);
            Assert.Equal(404, agent.Action("JoinConversation", id).Status);
        }

        /// <summary>
        /// The agent qualifies a contact whose dynamic parameters hold a value: the qualification's workflow gets them
        /// with their definitions (the Web API's dynamic parameter service reads them through the admin application).
        /// </summary>
        [Fact]
        public void QualificationWorkflowGetsTheContactsDynamicParameters()
        {
            AgentClient agent = m_Server.Agent();
            AgentClient customer = m_Server.Client();
            ChannelsServer.Assert200(customer.Get("/webchat/?activity=" + ChannelsServer.WebChatActivity));
            AgentClient.Answer begun = customer.Get("/webchat/?action=begin&nickname=Dee&redirect=false");
            ChannelsServer.Assert200(begun);
            string id = begun.Body.Trim();
            m_Server.Distribute(id, ChannelsServer.Id("ann"));
            agent.Expect("2," + id + ",C");
            ChannelsServer.Assert200(agent.Action("JoinConversation", id));
            ChannelsServer.Assert200(agent.Action("~setinfo", "Qualifications", id, ChannelsServer.Qualification));
            string file = Path.Combine(m_Server.Folder, "dynparams.txt");
            Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => File.Exists(file), 15000), m_Server.Output);
            Assert.Equal("lang=fr (Language)", File.ReadAllText(file));
        }

        [Fact]
        public void InfluxDBExportWritesTheSupervisionItems()
        {
            string zoe = ChannelsServer.Id("zoe");
            m_Server.SetData("Supervision", "Agent_" + zoe, "@@RealTime", new[] { "4", "", "0", "", "1" });
            m_Server.SetData("Supervision", "Queue_" + ChannelsServer.Id("influxq"), "@@RealTime", new[] { "3", "0", "2" });
            string agent = null, queue = null;
            Assert.True(AppServer.Tests.ServerProcess.WaitFor(() =>
            {
                agent = m_Server.Flux("from(bucket: \"realtime\") |> range(start: 0) |> filter(fn: (r) => r._measurement == \"agent\" and r.agentId == \"" + zoe + "\" and r._value == \"Waiting\")");
                queue = m_Server.Flux("from(bucket: \"realtime\") |> range(start: 0) |> filter(fn: (r) => r._measurement == \"queue\" and r._field == \"waiting\" and r._value == \"3\")");
                return agent.Contains(",Waiting,stateName,agent,") && queue.Contains(",3,waiting,queue,");
            }, 15000), agent + queue);
            Assert.Contains(",zoe\r\n", agent);
            Assert.Contains(",\"Influx, queue\"," + ChannelsServer.Id("influxq"), queue);

            JObject plan = JObject.Parse(m_Server.Client().Get("/influxdb/?action=getplan").Body);
            Assert.Equal(new[] { "config", "realtime", "history0", "history1" }, plan["buckets"].Select(b => (string)b["Name"]));
            Assert.All(plan["buckets"], b => Assert.True((bool)b["ExistsOnServer"]));
            JObject fields = JObject.Parse(m_Server.Client().Get("/influxdb/?action=getfields").Body);
            Assert.Contains(fields["measurements"], m => (string)m["measurement"] == "agent" && m["fields"].Any(f => (string)f["Name"] == "stateName"));
            JObject token = JObject.Parse(m_Server.Client().Get("/influxdb/?action=createtoken&description=dashboards").Body);
            JObject tokens = JObject.Parse(m_Server.Client().Get("/influxdb/?action=gettokens").Body);
            Assert.Contains(tokens["tokens"], t => (string)t["Id"] == (string)token["id"] && t["Buckets"].Count() == 4);
        }

        [Fact]
        public void InfluxDBPlanIsCheckedWrittenAndReadBack()
        {
            AgentClient admin = m_Server.Client();
            JArray buckets = (JArray)JObject.Parse(admin.Get("/influxdb/?action=getplan").Body)["buckets"];
            JObject history0 = (JObject)buckets.First(b => (string)b["Name"] == "history0");

            history0["PeriodSeconds"] = 7;
            Assert.Contains("periodSeconds must divide 3600", admin.Get("/influxdb/?action=setplan&plan=" + Uri.EscapeDataString(buckets.ToString())).Body);
            history0["PeriodSeconds"] = 60;
            history0["RefreshSeconds"] = 20;
            Assert.Contains("the config bucket, 4 buckets", admin.Get("/influxdb/?action=setplan&plan=" + Uri.EscapeDataString(buckets.ToString())).Body);

            JObject plan = JObject.Parse(admin.Get("/influxdb/?action=getplan").Body);
            Assert.StartsWith("the config bucket", (string)plan["source"]);
            JToken read = plan["buckets"].First(b => (string)b["Name"] == "history0");
            Assert.Equal(60, (int)read["PeriodSeconds"]);
            Assert.Equal(20, (int)read["RefreshSeconds"]);
            // The bucket plan as it stands in the config bucket: one row per bucket.
            Assert.Contains(",60,periodSeconds,bucketConfig,history0", m_Server.Flux("from(bucket: \"config\") |> range(start: 0) |> filter(fn: (r) => r._measurement == \"bucketConfig\" and r._field == \"periodSeconds\") |> last()"));
        }

        [Fact]
        public void PhonesProvisioningServesThePhoneOfItsUserAgent()
        {
            AgentClient phone = m_Server.Client();
            AgentClient.Answer yealink = Provision("Yealink SIP-T46S 66.85.0.5", ChannelsServer.Mac.ToLowerInvariant() + ".cfg");
            Assert.Equal(200, yealink.Status);
            Assert.Contains("account.1.label = Desk 201", yealink.Body);
            Assert.Contains("account.1.user_name = 201", yealink.Body);
            AgentClient.Answer snom = Provision("snom760/10.1.33.33", ChannelsServer.Mac + ".xml");
            Assert.Contains("<user_name idx=\"1\" perm=\"\">201</user_name>", snom.Body);
            Assert.Equal(404, Provision("Yealink SIP-T46S", "001565000000.cfg").Status);
            Assert.Equal(404, Provision("Grandstream GXP2170", ChannelsServer.Mac + ".cfg").Status);
            Assert.Equal(404, Provision(null, ChannelsServer.Mac + ".cfg").Status);
        }

        [Fact]
        public void SalesForceAndZendavoAddOnsLoadAndStart()
        {
            Assert.Contains("Addon module 'salesforce' loaded", m_Server.Output);
            Assert.Contains("ZENDAVOTranscriberAddon\tAddon loading with", m_Server.Output);
            Assert.Contains("ZENDAVOTranscriberAddon\tAddon starting", m_Server.Output);
            Assert.Equal(404, m_Server.Client().Get("/salesforce/").Status);
            Assert.Contains("SalesForcePlugin\tLoaded salesforce (Salesforce REST API 52.0)", m_Server.Output);
        }

        private AgentClient.Answer Provision(string userAgent, string file)
        {
            var request = (HttpWebRequest)WebRequest.Create(m_Server.Base + "/provisioning/" + file);
            request.UserAgent = userAgent;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return new AgentClient.Answer { Status = (int)response.StatusCode, Body = reader.ReadToEnd() };
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                return new AgentClient.Answer { Status = (int)((HttpWebResponse)e.Response).StatusCode, Body = string.Empty };
            }
        }
    }
}
