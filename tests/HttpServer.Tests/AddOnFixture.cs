using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tests.Common;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace HttpServer.Tests
{
    /// <summary>
    /// The HTTP add-on loaded in this process from a test http.config, as the server loads it
    /// (OnLoad, OnStart); requests are parsed by HttpRequest and answered on a recording channel.
    /// </summary>
    public sealed class AddOnFixture : IDisposable
    {
        public const string SessionMaster = "ZalriRex.ApplicationServer.HttpSessionMaster, CRHttpServer";

        private readonly TestApplicationServer m_Server = new TestApplicationServer();
        private readonly ZalriRex.HttpServer.HttpServer m_AddOn = new ZalriRex.HttpServer.HttpServer();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "httpaddon-" + Guid.NewGuid().ToString("N"));
        /// <summary>The catalog of the black list application's connection string (its Dutch list: this name + "_BL1").</summary>
        public readonly string BlackListCatalog = "BlRules" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public AddOnFixture()
        {
            SqlServerStandIn.EnsureStarted();
            Directory.CreateDirectory(Path.Combine(Folder, "a"));
            Directory.CreateDirectory(Path.Combine(Folder, "b"));
            File.WriteAllText(Path.Combine(Folder, "a", "f.txt"), "from a");
            File.WriteAllText(Path.Combine(Folder, "b", "f.txt"), "from b");
            string a = Path.Combine(Folder, "a") + "/", b = Path.Combine(Folder, "b") + "/";
            string config = Path.Combine(Folder, "http.config");
            File.WriteAllText(config,
                "<http>" +
                "<domain id='rulesa' host='a.test' type='HttpProcessor' sessiontype='" + SessionMaster + "'>" +
                "<application id='x' type='StaticFile' sessionless='true'><add key='localPath' value='" + a + "'/></application>" +
                "<application id='cors' type='StaticFile' sessionless='true' allowedorigins='http://good.test'><add key='localPath' value='" + a + "'/></application>" +
                "<application id='short' type='StaticFile' sessiontimeout='1'><add key='localPath' value='" + a + "'/></application>" +
                "<application id='events' type='StaticFile'><add key='localPath' value='" + a + "'/></application>" +
                "<application id='blacklist' type='BlackList' sessionless='true'><add key='connectionString' value='" + SqlServerStandIn.ConnectionString(BlackListCatalog) + "'/></application>" +
                "</domain>" +
                "<domain id='rulesb' host='b.test' type='HttpProcessor' sessiontype='" + SessionMaster + "' defaultapp='x'>" +
                "<application id='x' type='StaticFile' sessionless='true'><add key='localPath' value='" + b + "'/></application>" +
                "</domain>" +
                "</http>");

            AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            AppDomain.CurrentDomain.SetData("ApplicationServer", m_Server);
            m_AddOn.OnLoad(m_Server, new string[0], config);
            m_AddOn.OnStart(m_Server);
        }

        /// <summary>
        /// Sends the request text through a new HttpRequest and returns the answer; the request
        /// (with the session it got) comes back in request.
        /// </summary>
        public Reply Send(string text, out HttpRequest request, int timeout = 10000)
        {
            RecordingChannel channel = new RecordingChannel();
            request = new HttpRequest(channel, channel);
            byte[] data = Encoding.UTF8.GetBytes(text);
            request.ProcessData(data, 0, data.Length);
            return channel.WaitReply(timeout);
        }

        public Reply Send(string text)
        {
            HttpRequest request;
            return Send(text, out request);
        }

        public void Dispose()
        {
            m_AddOn.OnStop(m_Server);
            try { Directory.Delete(Folder, true); } catch { }
        }

        private sealed class TestApplicationServer : IApplicationServer
        {
            private readonly Dictionary<string, IApplicationServerTypeFactory> m_Factories = new Dictionary<string, IApplicationServerTypeFactory>(StringComparer.OrdinalIgnoreCase);

            public void RegisterTypeFactory(string typeName, IApplicationServerTypeFactory typeFactory) { m_Factories[typeName] = typeFactory; }
            public void UnregisterTypeFactory(string typeName) { m_Factories.Remove(typeName); }
            public IApplicationServerTypeFactory GetTypeFactory(string typeName)
            {
                IApplicationServerTypeFactory factory;
                return m_Factories.TryGetValue(typeName, out factory) ? factory : null;
            }
            public IApplicationServerAddOn GetAddOn(string id) { return null; }
        }

        /// <summary>
        /// A client connection that keeps what the server sends on it.
        /// </summary>
        private sealed class RecordingChannel : IClientChannel, IDomainTypeProvider
        {
            private readonly MemoryStream m_Sent = new MemoryStream();
            private readonly EndPoint m_Client = new IPEndPoint(IPAddress.Loopback, 40000 + Interlocked.Increment(ref s_Count) % 20000);
            private static int s_Count;

            public Reply WaitReply(int timeout)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
                lock (m_Sent)
                {
                    while (true)
                    {
                        Reply reply = Reply.Parse(m_Sent.GetBuffer(), (int)m_Sent.Length, false);
                        if (reply != null) return reply;
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero) return null;
                        Monitor.Wait(m_Sent, left);
                    }
                }
            }

            public void Send(byte[] buffer, int offset, int count)
            {
                lock (m_Sent)
                {
                    m_Sent.Write(buffer, offset, count);
                    Monitor.PulseAll(m_Sent);
                }
            }

            public string DomainType { get { return "any"; } }
            public string ChannelSettingsKey { get { return "test"; } }
            public bool SecureCookies { get { return false; } }
            public bool HttpOnlyCookies { get { return false; } }
            public IIpServer Server { get { return null; } }
            public IAsyncIpServer AsyncServer { get { return null; } }
            public IClientChannelGroup ClientChannelGroup { get { return null; } }
            public Socket Socket { get { return null; } }
            public Socket OutSocket { get { return null; } }
            public EndPoint ServerEndPoint { get { return null; } }
            public EndPoint ClientEndPoint { get { return m_Client; } }
            public string ClientKey { get { return m_Client.ToString(); } }
            public DateTime LastActivity { get { return DateTime.UtcNow; } }
            public object ServerState { get { return null; } }
            public object ClientState { get; set; }
            public bool ConnectionLess { get { return false; } }
            public void ProcessIncomingData(byte[] buffer, int offset, int count) { }
            public void Disconnect() { }
        }
    }
}
