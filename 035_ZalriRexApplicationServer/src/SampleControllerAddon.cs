/*
 * Plugs the sample controller into the application server. The add-on registers a type factory on
 * load and unregisters it on stop; the factory creates SampleControllerHttpApplication instances,
 * and each application builds its SampleController on Start from the dispatcher and admin access
 * found in its domain. ProcessRequest parses the query string, routes action=test and
 * action=displaytext to the controller's test methods, and answers every other request with the
 * TraceInfo page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using CRAddOnHttpChat;

namespace ZalriRex.ApplicationServer
{
    public class SampleControllerAddon: IApplicationServerAddOn
    {
        static private IMonitoring Monitoring;
        private string m_SettingsFile;

        /// <summary>
        /// Reads the monitor from AppDomain data once per process; any failure is swallowed,
        /// leaving the field null.
        /// </summary>
        static SampleControllerAddon()
        {
            try
            {
                AppDomain domain = AppDomain.CurrentDomain;
                Monitoring = domain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }
        }

        #region IApplicationServerAddOn Members

        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            // The type name registered here must match the one OnStop unregisters.
            mainApplication.RegisterTypeFactory("BelnoliaSampleControllerApp", new SampleControllerTypeFactory());
            m_SettingsFile = settings;
        }

        public void OnStart(IApplicationServer mainApplication)
        {
            if (m_SettingsFile == null)
            {
                // When no settings were passed at load, the file defaults to a fixed config file
                // name next to the entry assembly.
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "nixxissamplecontroller.config");
            }
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("BelnoliaSampleControllerApp");
        }

        #endregion
    }

    public class SampleControllerTypeFactory : IApplicationServerTypeFactory
    {
        #region IApplicationServerTypeFactory Members

        public Type GetRealType()
        {
            return typeof(SampleControllerHttpApplication);
        }

        /// <summary>
        /// Activation data is ignored; every call returns a new, unstarted application.
        /// </summary>
        public object CreateInstance(object[] activationData)
        {
            return new SampleControllerHttpApplication();
        }

        #endregion
    }

    public class SampleControllerHttpApplication : BaseApplication
    {
        private SampleController m_SampleController = null;
        private string m_SettingsFile = null;
        private string m_ChatApp = null;

        private static char[] QuerySeparator = new char[] {'&'};
        private static char[] ValueSeparator = new char[] { '=' };

        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            // A missing chatApp setting leaves m_ChatApp null, which SampleController replaces
            // with "chat" in contact URLs.
            m_SettingsFile = appDefinition.Settings["settingsFile"];
            m_ChatApp = appDefinition.Settings["chatApp"];
            return base.Load(appID, appDefinition);
        }

        public override bool Start()
        {
            // Both services come from the hosting domain; if either is missing, Start logs the
            // reason and returns false without creating the controller.
            IDispatcher mainDispatcher = this.Domain["Dispatcher"] as IDispatcher;
            AdminAccess adminAccess = this.Domain["AdminAccess"] as AdminAccess;

            if (mainDispatcher == null)
            {
                BaseApplication.Monitoring.Log("Could not start sample controller addon because there is no available dispatcher", "CRDialerAddOn");
                return false;
            }

            if (adminAccess == null)
            {
                BaseApplication.Monitoring.Log("Could not start sample controller addon because there is no available admin access module", "CRDialerAddOn");
                return false;
            }

            BaseApplication.Monitoring.Log(string.Format("Starting...({0})", m_SettingsFile), "SampleControllerAddOn");
            // Must run before the constructor, because SampleController hands the static
            // Monitoring to its ControllerMessages during construction.
            SampleController.Monitoring = BaseApplication.Monitoring;
            m_SampleController = new SampleController(m_ChatApp, adminAccess, mainDispatcher);
            m_SampleController.Start();

            return base.Start();
        }

        public override bool Unload()
        {
            if (m_SampleController != null)
            {
                m_SampleController.Stop();
            }
            return base.Unload();
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            if (request.Url.Query.Length > 0)
            {
                // Drops the leading '?', splits on '&' skipping empty parts, and splits each part
                // at its first '='. Keys are lowercased, values stay raw, and a part without '='
                // maps to null. Example: "?action=test&delete&conversationId=C" gives action=test,
                // delete=null, conversationid=C; a repeated key keeps its last value.
                string[] qfields = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
                var fields = new SortedDictionary<string, string>();
                foreach (string f in qfields)
                {
                    var p = f.Split(ValueSeparator, 2);
                    if (p.Length > 1)
                    {
                        fields[p[0].ToLowerInvariant()] = p[1];
                    }
                    else
                    {
                        fields[p[0].ToLowerInvariant()] = null;
                    }
                }
                // action=test goes to TestQuitChat when a delete key is present, otherwise to Test
                // with the activity value and the full request URL.
                if (fields.ContainsKey("action") && fields["action"].Equals("test"))
                {
                    // Date and expires carry the same timestamp, and together with no-cache they
                    // keep each test call from being served from a cache.
                    var n = DateTime.Now.ToString("r");
                    request.Response.Headers.Add("date", n);
                    request.Response.Headers.Add("cache-control", "no-cache");
                    request.Response.Headers.Add("expires", n);

                    if (fields.ContainsKey("delete"))
                    {
                        request.Response.SendText(m_SampleController.TestQuitChat(fields["conversationid"]), ".html");
                    }
                    else request.Response.SendText(m_SampleController.Test(fields["activity"], request.Url), ".html");
                    return;
                } 
                else if (fields.ContainsKey("action") && fields["action"].Equals("displaytext"))
                {
                    var n = DateTime.Now.ToString("r");
                    request.Response.Headers.Add("date", n);
                    request.Response.Headers.Add("cache-control", "no-cache");
                    request.Response.Headers.Add("expires", n);

                    request.Response.SendText(m_SampleController.TestDisplayText(fields["id"]));
                    return;
                }
            }
            // Requests with no query, or with any other action, get the TraceInfo page; exceptions
            // while building it are sent back as plain text.
            try
            {
                var n = DateTime.Now.ToString("r");
                request.Response.Headers.Add("date", n);
                request.Response.Headers.Add("cache-control", "no-cache");
                request.Response.Headers.Add("expires", n);
                request.Response.SendText(m_SampleController.TraceInfo, ".html");
            }
            catch (Exception x)
            {
                request.Response.SendText(x.ToString());
            }
        }
    }
}
