using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// The Web API jobs through bin/CrAppServer.exe (application "api" of the shipped http.config) with tokens of
    /// the cloud authority stand-in.
    /// </summary>
    public class ApiJobTests : IClassFixture<ApiServerFixture>
    {
        private readonly ApiServerFixture m_Server;

        public ApiJobTests(ApiServerFixture server)
        {
            m_Server = server;
        }

        [Fact]
        public void G1_CoreDocsAndAccountBehindCloudTokens()
        {
            var core = JObject.Parse(m_Server.Get("core").Content.ReadAsStringAsync().Result);
            Assert.Contains(core["modules"], m => (string)m["id"] == "workflow" && (string)m["version"] == "2016.230");

            var docs = m_Server.Get("docs/2016.230/swagger");
            Assert.Equal(HttpStatusCode.OK, docs.StatusCode);
            var document = JObject.Parse(docs.Content.ReadAsStringAsync().Result);
            Assert.Equal("2016.230", (string)document["info"]["version"]);
            Assert.NotNull(document["paths"]["/workflow/{engine}/{id}/invoke"]["post"]);
            Assert.NotNull(document["paths"]["/directdata/{campaignId}/{internalId}"]["patch"]);
            Assert.NotNull(document["components"]["securitySchemes"]["ApiKey"]);

            Assert.Equal(HttpStatusCode.Unauthorized, m_Server.Get("core/account").StatusCode);
            string token = m_Server.Token();
            var account = m_Server.Get("core/account", token);
            Assert.Equal(HttpStatusCode.OK, account.StatusCode);
            Assert.Equal("Ada Lovelace", account.Content.ReadAsStringAsync().Result);
            var profile = JObject.Parse(m_Server.Get("core/account/profile", token).Content.ReadAsStringAsync().Result);
            Assert.Equal("u1", (string)profile["UserId"]);
            Assert.Equal("cloud", (string)profile["AuthSource"]);
            var claims = JArray.Parse(m_Server.Get("core/account/claims", token).Content.ReadAsStringAsync().Result);
            Assert.Contains(claims, c => (string)c["Type"] == "auth_source" && (string)c["Value"] == "cloud");
            // A token of another instance (audience) is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, m_Server.Get("core/account/claims", m_Server.Token("other")).StatusCode);
        }

        [Fact]
        public void G2_WorkflowOfAManifestRunsThroughTheRuntime()
        {
            string token = m_Server.Token();
            Assert.Equal(HttpStatusCode.Unauthorized, m_Server.Get("workflow/sample").StatusCode);
            var engine = JObject.Parse(m_Server.Get("workflow/sample", token).Content.ReadAsStringAsync().Result);
            Assert.Equal(ApiServerFixture.SampleWorkflowId.ToString(), (string)engine["Id"]);
            Assert.Equal("Agent_Qualification", (string)engine["Handlers"][0]["Event"]);
            Assert.Equal(HttpStatusCode.NotFound, m_Server.Get("workflow/nothing", token).StatusCode);

            var invoked = m_Server.Post("workflow/sample/Agent.Qualification/invoke",
                "{ \"ContactInfo\": { \"CustomerId\": \"C42\" }, \"QualificationAction\": { \"Id\": \"Q1\" }, \"Settings\": \"<settings mode='late'/>\" }", token);
            Assert.Equal(HttpStatusCode.OK, invoked.StatusCode);
            var action = JObject.Parse(invoked.Content.ReadAsStringAsync().Result)["QualificationAction"];
            Assert.Equal("Q1", (string)action["Id"]);
            Assert.Equal("RetryNotBefore", (string)action["Action"]);
            Assert.Equal("00:30:00", (string)action["RetryDelay"]);
            Assert.Equal("C42/late", (string)action["Memo"]);
        }
    }
}
