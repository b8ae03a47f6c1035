using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Belnolia.Api;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;

namespace Api.Tests
{
    /// <summary>
    /// The API application loaded in this process as the HTTP server loads it (through its type factory), in a
    /// domain holding an in-process dispatcher, with the sample workflow in a folder of its own.
    /// </summary>
    public sealed class InProcessApi : IDisposable
    {
        public readonly MainDispatcher Dispatcher = new MainDispatcher();
        public readonly TestDomain Domain = new TestDomain();
        public readonly ApiApplication Application;
        public readonly Guid WorkflowId = Guid.NewGuid();
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "apiworkflows-" + Guid.NewGuid().ToString("N"));

        public InProcessApi()
        {
            AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            Directory.CreateDirectory(Path.Combine(m_Folder, "sample"));
            File.WriteAllText(Path.Combine(m_Folder, "sample", "manifest.xml"),
                "<workflow id='" + WorkflowId + "'><handler for='Agent.Qualification' type='Compiled' source='Api.Tests.SampleQualificationActivity, Api.Tests'/>" +
                "<parameters><parameter id='retryMinutes' value='5'/></parameters></workflow>");
            Domain["Dispatcher"] = Dispatcher;
            var settings = new NameValueCollection { { "workflows", m_Folder } };
            Application = (ApiApplication)new ApiProcessorTypeFactory().CreateInstance(new object[] { Domain, null });
            Application.Load("api", new Definition(Domain, settings));
            Application.Start();
        }

        public void Dispose()
        {
            Application.Unload();
            try { Directory.Delete(m_Folder, true); } catch { }
        }

        public sealed class TestDomain : IDomain
        {
            private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
            public string DomainId { get { return "default"; } }
            public void Add(string key, object value) { m_Values[key] = value; }
            public void Remove(string key) { m_Values.Remove(key); }
            public object this[string key]
            {
                get { object value; return m_Values.TryGetValue(key, out value) ? value : null; }
                set { m_Values[key] = value; }
            }
        }

        private sealed class Definition : IApplicationDefinition
        {
            public Definition(IDomain domain, NameValueCollection settings) { Domain = domain; Settings = settings; }
            public string ApplicationID { get { return "api"; } }
            public string SessionID { get { return "api"; } }
            public string Name { get { return "api"; } }
            public Type HandlerType { get { return typeof(ApiApplication); } }
            public bool Preload { get { return true; } }
            public bool DebugMode { get { return false; } }
            public bool SessionLess { get { return true; } }
            public string RedirectOnSessionExpired { get { return null; } }
            public TimeSpan SessionTimeout { get { return TimeSpan.Zero; } }
            public bool ReuseSessionId { get { return false; } }
            public AuthenticationMode Authentication { get { return AuthenticationMode.None; } }
            public IApplication Application { get { return null; } }
            public NameValueCollection Settings { get; private set; }
            public IDomain Domain { get; private set; }
            public HttpApplicationCommonSettings PluginSettings { get { return null; } }
        }
    }
}
