using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using ClientApp.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Channels.Tests
{
    /// <summary>
    /// The messaging channel (F3): conversations of the messaging service's endpoints created through the Web API, an
    /// agent of ClientApp in them, the webhooks, and the service's providers, endpoints and contexts.
    /// </summary>
    public class MessagingTests : IClassFixture<MessagingServer>
    {
        private readonly MessagingServer m_Server;

        public MessagingTests(MessagingServer server)
        {
            m_Server = server;
        }

        [Fact]
        public void MessagingConversationWithAnAgent()
        {
            var created = m_Server.Api("channels/messaging/conversations", new { endpoint = "ep1", threadId = "t1", notificationUri = m_Server.HookUri("msg"), customer = new { id = "C42", name = "Bob" } });
            Assert.Equal(HttpStatusCode.OK, created.StatusCode);
            string id = (string)JObject.Parse(created.Content.ReadAsStringAsync().Result)["conversationId"];
            var said = m_Server.Api("channels/messaging/conversations/" + id + "/messages", new { content = new { text = "Hello from Bob" }, senderId = "client" });
            Assert.Equal(HttpStatusCode.Created, said.StatusCode);
            Assert.Equal("message", (string)JObject.Parse(said.Content.ReadAsStringAsync().Result)["type"]);
            Assert.True(m_Server.Hook("msg", h => (string)h["content"]?["text"] == "Hello from Bob" && (string)h["senderId"] == "client") != null, m_Server.Hooks);

            AgentClient agent = m_Server.Agent();
            m_Server.Distribute(id, ChannelsServer.Id("ann"));
            Assert.True(m_Server.Hook("msg", h => (string)h["event"]?["eventType"] == "AgentConnected" && (string)h["event"]["eventData"]["account"] == "ann") != null, m_Server.Hooks);
            agent.Expect("2," + id + ",C");
            AgentClient.Answer joined = agent.Action("JoinConversation", id);
            ChannelsServer.Assert200(joined);
            Assert.Contains("Hello%20from%20Bob", joined.Body);
            ChannelsServer.Assert200(agent.Post("SayInConversation", id + "\nHi Bob"));
            Assert.True(m_Server.Hook("msg", h => (string)h["content"]?["text"] == "Hi Bob" && (string)h["senderId"] == "agent") != null, m_Server.Hooks);
            Assert.Contains("&ann%20-%20ann%20Agent&&Hi%20Bob", agent.Action("SpyConversation", id).Body);

            var ended = m_Server.Api("channels/messaging/conversations/" + id + "/messages", new { @event = new { eventType = "conversationEnd" }, senderId = "client" });
            Assert.Equal(HttpStatusCode.Created, ended.StatusCode);
            Assert.Equal("conversationEnd", (string)JObject.Parse(ended.Content.ReadAsStringAsync().Result)["event"]["eventType"]);
            Assert.True(m_Server.Hook("msg", h => (string)h["event"]?["eventType"] == "Leave" && (string)h["senderId"] == "client") != null, m_Server.Hooks);
            string transcript = File.ReadAllText(Path.Combine(m_Server.Folder, "transcripts", id + ".txt"));
            Assert.Contains(",2,,Bob,Hello%20from%20Bob\r\n", transcript);
            Assert.Contains(",2," + ChannelsServer.Id("ann") + ",ann%20-%20ann%20Agent,Hi%20Bob\r\n", transcript);

            // An endpoint that no activity of the plug-in names opens nothing.
            Assert.Equal(HttpStatusCode.NotFound, m_Server.Api("channels/messaging/conversations", new { endpoint = "nope", notificationUri = m_Server.HookUri("msg") }).StatusCode);
        }

        [Fact]
        public void EndpointWithAnApostropheOpensAConversation()
        {
            Assert.Equal(HttpStatusCode.OK, m_Server.Api("channels/messaging/conversations", new { endpoint = "Joe's shop", notificationUri = m_Server.HookUri("shop") }).StatusCode);
        }

        /// <summary>A request that fails answers 404 without the error; a join's page outside the server is not followed.</summary>
        [Fact]
        public void BrowserRequestsStayOnTheServer()
        {
            AgentClient customer = m_Server.Client();
            ChannelsServer.Assert200(customer.Get("/messaging/?activity=" + ChannelsServer.Id("messaging-in")));
            AgentClient.Answer failed = customer.Get("/messaging/?action=begin&redirect=false");
            Assert.Equal(404, failed.Status);
            Assert.DoesNotContain("Exception", failed.Body);
            string id = customer.Get("/messaging/?action=begin&nickname=Joe&redirect=false").Body.Trim();
            string join = "/messaging/?action=join&conversationid=" + id + "&nickname=Sam&page=";
            Assert.Equal(m_Server.Base + "/messaging/login.htm?conversationId=" + id + "&nickName=Sam", ChannelsServer.Location(m_Server.Base + join + "login.htm"));
            Assert.Equal(m_Server.Base + "/messaging/?conversationId=" + id + "&nickName=Sam", ChannelsServer.Location(m_Server.Base + join + m_Server.HookUri("login.htm")));
        }

        [Fact]
        public void EndpointsAndContextsComeFromTheMessagingService()
        {
            string service = "http://127.0.0.1:" + m_Server.MessagingPort;
            Post(service + "/ncs/providers", "{\"id\":\"wa\",\"description\":\"WhatsApp\"}");
            Post(service + "/ncs/providers/wa/endpoints", "{\"id\":\"ep1\",\"description\":\"Sales line\"}");
            Post(service + "/admin/contexts", "{\"objectId\":\"ctx1\",\"name\":\"Orders\",\"defaultVersion\":\"2\"}");

            JArray providers = JArray.Parse(m_Server.Client().Get("/messaging/?action=getEndpoints").Body);
            Assert.Equal("WhatsApp", (string)providers.Single()["Description"]);
            Assert.Equal("ep1", (string)providers.Single()["Endpoints"].Single()["Id"]);
            JArray contexts = JArray.Parse(m_Server.Client().Get("/messaging/?action=getContexts").Body);
            Assert.Equal("Orders", (string)contexts.Single()["Description"]);
        }

        private void Post(string uri, string json)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.Add("x-api-key", "messaging-key");
            Assert.Equal(HttpStatusCode.Created, m_Server.Http.SendAsync(request).Result.StatusCode);
        }
    }
}
