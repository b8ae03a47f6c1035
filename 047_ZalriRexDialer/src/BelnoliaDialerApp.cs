using System;
using System.IO;
using System.Text;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// The dialer as an HTTP application of a domain (type "BelnoliaDialerApp"): its settings file
    /// ("settingsFile", relative to the server's folder, read by DialerSettings), its engine
    /// started on the domain's AdminAccess and Dispatcher. A GET lists the activities it dials
    /// for, with their lines in use and remarks.
    /// </summary>
    public class BelnoliaDialerApp : BaseApplication
    {
        private HttpDomainSettings m_DomainSettings;
        private DialerSettings m_DialerSettings;
        private DialerEngine m_Engine;

        public BelnoliaDialerApp(IDomain domain, HttpDomainSettings domainSettings)
        {
            m_DomainSettings = domainSettings;
        }

        public DialerEngine Engine { get { return m_Engine; } }

        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition))
                return false;
            string settingsFile = Settings["settingsFile"];
            if (string.IsNullOrEmpty(settingsFile))
            {
                Monitoring.Log("No dialer settings file (settingsFile)", "Dialer", MonitoringLevel.Error);
                return false;
            }
            m_DialerSettings = new DialerSettings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settingsFile), m_DomainSettings, appID);
            return true;
        }

        public override bool Start()
        {
            if (!base.Start())
                return false;
            AdminAccess admin = Domain["AdminAccess"] as AdminAccess;
            IDispatcher dispatcher = Domain["Dispatcher"] as IDispatcher;
            if (admin == null || dispatcher == null)
            {
                Monitoring.Log("The dialer needs the domain's AdminAccess and Dispatcher", "Dialer", MonitoringLevel.Error);
                return false;
            }
            // The engine reads the domain's black list factory (the black list application,
            // "BlackListProcessor") under a key of its own.
            if (Domain["BlackListProcessor"] is IBlackListFactory)
                Domain[global::A.KQ.A(4008)] = Domain["BlackListProcessor"];
            m_Engine = new DialerEngine(admin, dispatcher, m_DialerSettings, m_DomainSettings);
            m_Engine.Start();
            Domain["Dialer"] = m_Engine;
            Monitoring.Log(string.Format("Dialer {0} started", ApplicationID), "Dialer", MonitoringLevel.Service);
            return true;
        }

        public override bool Unload()
        {
            if (m_Engine != null)
                m_Engine.Dispose();
            m_Engine = null;
            return base.Unload();
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            if (m_Engine == null)
            {
                request.Reject(503, "Dialer not started");
                return;
            }
            StringBuilder sb = new StringBuilder("<dialer>");
            foreach (ActivityEngine engine in m_Engine.ActivityEngines)
                sb.AppendFormat("<activity id=\"{0}\" linesInUse=\"{1}\" paused=\"{2}\">{3}</activity>", engine.Id, engine.LinesInUse, engine.IsPaused, engine.Remarks);
            sb.Append("</dialer>");
            request.Response.Headers.Add("content-type", "text/xml");
            request.Response.SendText(sb.ToString());
        }
    }

    public class BelnoliaDialerAppTypeFactory : IApplicationServerTypeFactory2
    {
        public Type GetRealType()
        {
            return typeof(BelnoliaDialerApp);
        }

        public object CreateInstance(object[] activationData)
        {
            return new BelnoliaDialerApp(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
        }

        public void OnRegister()
        {
        }

        public void OnUnregister()
        {
        }

        /// <summary>The dialer runs from the server's start, not from a first request.</summary>
        public bool MustPreload
        {
            get { return true; }
        }
    }

    /// <summary>
    /// The dialer add-on: it registers the dialer application type ("BelnoliaDialerApp") that the
    /// HTTP server's domains use.
    /// </summary>
    public class DialerAddOn : IApplicationServerAddOn
    {
        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            mainApplication.RegisterTypeFactory("BelnoliaDialerApp", new BelnoliaDialerAppTypeFactory());
        }

        public void OnStart(IApplicationServer mainApplication)
        {
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("BelnoliaDialerApp");
        }
    }
}
