using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Newtonsoft.Json.Linq;
using Tests.Common;

namespace Api.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration (without the admin add-on, which the API jobs do not
    /// use), run from a copy of bin/ on free ports, trusting a cloud authority stand-in of its own; the workflow
    /// "sample" (this assembly's SampleQualificationActivity) under workflows/.
    /// </summary>
    public sealed class ApiServerFixture : IDisposable
    {
        public static readonly Guid SampleWorkflowId = Guid.NewGuid();

        private readonly ServerProcess m_Authority;
        private readonly ServerCopy m_Server;
        public readonly string Folder;
        public readonly string Authority;
        public readonly HttpClient Client = new HttpClient();

        public ApiServerFixture()
        {
            SqlServerStandIn.EnsureStarted();
            int authorityPort = ServerProcess.FreePort();
            Authority = "http://127.0.0.1:" + authorityPort;
            m_Authority = new ServerProcess("dotnet", Path.Combine(ServerProcess.RepoRoot, "stubs/CloudAuthority/bin/Debug/net10.0/CloudAuthority.dll") + " --port " + authorityPort, ServerProcess.RepoRoot);

            m_Server = new ServerCopy("apiserver");
            Folder = m_Server.Folder;
            m_Server.Rewrite("CrAppServer.exe.config", "<addon name=\"admin\"[^>]*>.*?</addon>", m => "", RegexOptions.Singleline);
            int port8080 = m_Server.Port("8080");
            m_Server.Rewrite("http.config", "http://127\\.0\\.0\\.1:8098", m => Authority);
            BaseAddress = "http://127.0.0.1:" + port8080 + "/api/";

            string sample = Path.Combine(Folder, "workflows", "sample");
            Directory.CreateDirectory(sample);
            File.Copy(typeof(ApiServerFixture).Assembly.Location, Path.Combine(sample, "Api.Tests.dll"));
            File.WriteAllText(Path.Combine(sample, "manifest.xml"),
                "<workflow id='" + SampleWorkflowId + "' editor='none'>" +
                "<handler for='Agent.Qualification' type='Compiled' source='Api.Tests.SampleQualificationActivity, Api.Tests'/>" +
                "<parameters><parameter id='retryMinutes' value='30'/></parameters></workflow>");

            if (!m_Authority.WaitForOutput("listening", 30000))
                throw new InvalidOperationException("The cloud authority stand-in did not start: " + m_Authority.Output);
            m_Server.Start();
        }

        public string BaseAddress { get; private set; }

        public string Output { get { return m_Server.Output; } }

        public HttpResponseMessage Get(string path, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, BaseAddress + path);
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return Client.SendAsync(request).Result;
        }

        public HttpResponseMessage Post(string path, string json, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, BaseAddress + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return Client.SendAsync(request).Result;
        }

        /// <summary>An access token of the authority for the instance (audience) and user, as a user gets one.</summary>
        public string Token(string instance = "default", string user = "u1")
        {
            var code = JObject.Parse(Client.PostAsync(Authority + "/codes", Form("instance_id", instance, "local_user_id", user, "name", "Ada Lovelace")).Result.Content.ReadAsStringAsync().Result);
            var token = Client.PostAsync(Authority + "/oauth/token", Form("grant_type", "urn:custom:local_access_code", "instance_id", instance, "local_user_id", user, "code", (string)code["code"])).Result;
            return (string)JObject.Parse(token.Content.ReadAsStringAsync().Result)["access_token"];
        }

        private static FormUrlEncodedContent Form(params string[] pairs)
        {
            var values = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < pairs.Length; i += 2)
                values.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
            return new FormUrlEncodedContent(values);
        }

        public void Dispose()
        {
            m_Server.Dispose();
            m_Authority.Dispose();
            Client.Dispose();
        }
    }
}
