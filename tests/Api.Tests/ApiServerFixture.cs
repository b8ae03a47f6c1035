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
        private readonly ServerProcess m_Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "apiserver-" + Guid.NewGuid().ToString("N"));
        public readonly string Authority;
        public readonly HttpClient Client = new HttpClient();

        public ApiServerFixture()
        {
            SqlServerStandIn.EnsureStarted();
            int authorityPort = ServerProcess.FreePort();
            Authority = "http://127.0.0.1:" + authorityPort;
            m_Authority = new ServerProcess("dotnet", Path.Combine(ServerProcess.RepoRoot, "stubs/CloudAuthority/bin/Debug/net10.0/CloudAuthority.dll") + " --port " + authorityPort, ServerProcess.RepoRoot);

            Copy(Path.Combine(ServerProcess.RepoRoot, "bin"), Folder);
            var ports = new Dictionary<string, int>();
            Func<string, int> moved = p =>
            {
                int port;
                if (!ports.TryGetValue(p, out port)) ports[p] = port = ServerProcess.FreePort();
                return port;
            };
            Rewrite("channels.config", "port=\"(\\d+)\"", m => "port=\"" + moved(m.Groups[1].Value) + "\"");
            Rewrite("CrAppServer.exe.config", "127\\.0\\.0\\.1:(\\d+)", m => "127.0.0.1:" + moved(m.Groups[1].Value));
            Rewrite("CrAppServer.exe.config", "<addon name=\"admin\"[^>]*>.*?</addon>", m => "", RegexOptions.Singleline);
            Rewrite("CrAppServer.exe.config", "127\\.0\\.0\\.1,1433", m => SqlServerStandIn.Server);
            Rewrite("CrAppServer.exe.config", "Password=StandIn-sa-1", m => "Password=" + SqlServerStandIn.Password);
            int port8080 = moved("8080");
            Rewrite("http.config", "(127\\.0\\.0\\.1|localhost):8080", m => m.Groups[1].Value + ":" + port8080);
            Rewrite("http.config", "http://127\\.0\\.0\\.1:8098", m => Authority);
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
            m_Server = ServerProcess.Mono(Folder, "-console");
            if (!m_Server.WaitForOutput("UdpServer started", 90000))
                throw new InvalidOperationException("The server did not start: " + m_Server.Output);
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

        private void Rewrite(string file, string pattern, MatchEvaluator evaluator, RegexOptions options = RegexOptions.None)
        {
            string path = Path.Combine(Folder, file);
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), pattern, evaluator, options));
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            m_Server.Dispose();
            m_Authority.Dispose();
            Client.Dispose();
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
