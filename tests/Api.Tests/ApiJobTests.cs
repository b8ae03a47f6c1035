using System;
using System.Linq;
using System.Net.Http;
using System.Text;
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
        /// <summary>
        /// A browser page of an allowed origin (the shipped http://localhost:3000): the HTTP server answers its preflight,
        /// and its GET carries one Access-Control-Allow-Origin.
        /// </summary>
        [Fact]
        public void BrowserOfAnAllowedOriginGetsOneCorsAnswer()
        {
            var preflight = new HttpRequestMessage(HttpMethod.Options, m_Server.BaseAddress + "workflow/sample/Agent.Qualification/invoke");
            preflight.Headers.Add("Origin", "http://localhost:3000");
            preflight.Headers.Add("Access-Control-Request-Method", "POST");
            preflight.Headers.Add("Access-Control-Request-Headers", "authorization,content-type");
            var answer = m_Server.Client.SendAsync(preflight).Result;
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal(new[] { "http://localhost:3000" }, answer.Headers.GetValues("Access-Control-Allow-Origin"));
            Assert.Contains("POST", answer.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.Contains("authorization", answer.Headers.GetValues("Access-Control-Allow-Headers").Single());

            var get = new HttpRequestMessage(HttpMethod.Get, m_Server.BaseAddress + "core");
            get.Headers.Add("Origin", "http://localhost:3000");
            Assert.Equal(new[] { "http://localhost:3000" }, m_Server.Client.SendAsync(get).Result.Headers.GetValues("Access-Control-Allow-Origin"));
        }

        /// <summary>
        /// A versioned media type (application/x-nixxisapi-VERSION+FORMAT) asks for FORMAT.
        /// </summary>
        [Fact]
        public void VersionedAcceptIsDecoded()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, m_Server.BaseAddress + "core");
            request.Headers.TryAddWithoutValidation("Accept", "application/x-nixxisapi-2016.230+xml");
            var answer = m_Server.Client.SendAsync(request).Result;
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal("application/xml", answer.Content.Headers.ContentType.MediaType);
            Assert.Equal("application/json", m_Server.Get("core").Content.Headers.ContentType.MediaType);
        }

        /// <summary>
        /// Only a token the authority signed is taken: a changed payload, a token of another issuer or no JWT
        /// at all leave the request unauthenticated (401).
        /// </summary>
        [Fact]
        public void TokensThatFailValidationAreRefused()
        {
            string[] parts = m_Server.Token().Split('.');
            string payload = Encoding.UTF8.GetString(Convert.FromBase64String(Pad(parts[1]))).Replace("\"u1\"", "\"u2\"");
            string tampered = parts[0] + "." + Base64Url(payload) + "." + parts[2];
            string foreign = Base64Url("{\"alg\":\"none\"}") + "." + Base64Url("{\"iss\":\"http://elsewhere.test\",\"aud\":\"default\",\"sub\":\"u1\"}") + ".";
            foreach (string token in new[] { tampered, foreign, "not-a-jwt" })
                Assert.Equal(HttpStatusCode.Unauthorized, m_Server.Get("core/account", token).StatusCode);
        }

        private static string Pad(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return s + new string('=', (4 - s.Length % 4) % 4);
        }

        private static string Base64Url(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
