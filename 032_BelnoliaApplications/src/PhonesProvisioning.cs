/*
 * Serves phone provisioning files as an application server add-on: OnLoad registers a type factory
 * that creates PhonesProvisioningApp instances, and OnStop removes it under the same name. At Load
 * the app compiles user-agent rules and notes a static files folder from its settings. At Start it
 * fetches an AdminAccess object from the domain. For each GET request it chooses a subfolder by
 * the first matching user-agent rule and looks for a phone whose MAC address equals the requested
 * file name. It then passes a virtual path, with the MAC replaced by a placeholder and the phone's
 * short code and description appended, to a StaticFilesProcessor created on the first request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.Admin;

namespace Belnolia.Applications
{
    public class PhonesProvisioning : IApplicationServerAddOn
    {
        /// <summary>
        /// Read from AppDomain data once in the static constructor, this stays null when there is
        /// no "Monitoring" entry or it is not an IMonitoring, because the as-cast yields null;
        /// Start and ProcessRequest call it directly.
        /// </summary>
        internal static IMonitoring Monitoring;
        string m_SettingsFile = null;

        /// <summary>
        /// Any exception from the lookup is swallowed, so type initialization itself never fails
        /// here.
        /// </summary>
        static PhonesProvisioning()
        {
            try
            {
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }
        }

        public PhonesProvisioning()
        {
        }

        /// <summary>
        /// The AddOn class is created and this void is called 
        /// </summary>
        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            // The name used here must match the one in OnStop, so that unloading removes the same
            // factory.
            mainApplication.RegisterTypeFactory("PhonesProvisioning", new PhonesProvisioningTypeFactory());

            m_SettingsFile = settings;
        }
        /// <summary>
        /// The object is created using the Type factory and afterwards this void is called 
        /// </summary>
        public void OnStart(IApplicationServer mainApplication)
        {
            // When no settings path was given at load, the default is provisioning.config beside
            // the entry assembly.
            if (m_SettingsFile == null)
            {
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "provisioning.config");
            }
        }

        /// <summary>
        /// The instance is unloaded 
        /// </summary>
        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("PhonesProvisioning");
        }
    }

    public class PhonesProvisioningTypeFactory : IApplicationServerTypeFactory2
    {
        public Type GetRealType()
        {
            return typeof(PhonesProvisioningApp);
        }

        public object CreateInstance(Object[] activationData)
        {
            return new PhonesProvisioningApp();
        }

        public bool MustPreload
        {
            get { return true; }
        }

        public void OnRegister()
        {
        }

        public void OnUnregister()
        {
        }
    }

    class HttpRequestParameters
    {
        private IHttpRequest m_Request;
        private SortedDictionary<string, string[]> m_Params;

        internal HttpRequestParameters(IHttpRequest request)
        {
            m_Request = request;
        }

        public string LocalPath
        {
            get
            {
                return null;
            }
        }

        public string[] this[string name]
        {
            get
            {
                // The dictionary is built lazily on first access, under a lock on this instance.
                lock (this)
                {
                    if (m_Params == null)
                    {
                        m_Params = new SortedDictionary<string, string[]>(StringComparer.CurrentCultureIgnoreCase);
                        string[] qp = m_Request.QueryString.Split('&');
                        System.Array.Sort<string>(qp, delegate (string s1, string s2) { return String.Compare(s1, s2, true); });
                        for (int i = 0; i < qp.Length; i++)
                        {
                            string[] qps = qp[i].Split('=');
                        }
                    }
                    // An absent name yields an empty array rather than a KeyNotFoundException.
                    if (!m_Params.ContainsKey(name))
                        return new String[0];
                    return m_Params[name];
                }
            }
        }
    }

    #region PhonesProvisioningApp

    public class PhonesProvisioningApp : BaseApplication, ILegacyAuthorization
    {
        string m_StaticFilesPath;
        string m_StaticFilesSettings;
        AdminAccess m_AdminAccess;
        StaticFilesProcessor m_StaticFilesProcessor;

        /// <summary>
        /// Load the application.
        /// </summary>
        /// <param name="appID">Application id.</param>
        /// <param name="appDefinition">Application definition.</param>
        /// <returns>Indicates the successfulness.</returns>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            // Every setting whose key starts with "UA_", in any case, becomes a rule: "UA_deskA"
            // with a pattern yields Key "deskA" and a compiled Regex. Rules keep AllKeys order,
            // and an invalid pattern throws from the Regex constructor and aborts Load.
            foreach (string key in appDefinition.Settings.AllKeys)
            {
                if (key.StartsWith("UA_", StringComparison.OrdinalIgnoreCase))
                {
                    m_UAS.Add(new UA() { Key = key.Substring(3), Value = new Regex(appDefinition.Settings[key]) });
                }
            }

            try
            {
                // A missing or invalid filesPath is swallowed here, leaving m_StaticFilesPath
                // null.
                m_StaticFilesPath = Path.GetFullPath(appDefinition.Settings["filesPath"]);
            }
            catch { }
            m_StaticFilesSettings = appDefinition.Settings["filesSettings"];
            return base.Load(appID, appDefinition);
        }

        /// <summary>
        /// Start the application.
        /// </summary>
        /// <returns>Indicates the successfulness.</returns>
        public override bool Start()
        {
            // Base start runs first, and AdminAccess is looked up only if it succeeded; any
            // exception afterwards is logged and turns the result into false.
            bool rc = base.Start();

            try
            {
                if (rc)
                {
                    Monitoring.Log("Starting Belnolia Phones Provisioning", MonitoringLevel.Information);

                    lock (AppDomain.CurrentDomain)
                    {
                        // The as-cast leaves m_AdminAccess null when the domain entry is not an
                        // AdminAccess.
                        m_AdminAccess = this.Domain["AdminAccess"] as AdminAccess;
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
                rc = false;
            }

            return rc;
        }

        public virtual bool Authorize(System.Net.NetworkCredential credential, IHttpSession session)
        {
            return true;
        }

        public virtual System.Net.NetworkCredential GetCredential(string userName, IHttpSession session)
        {
            return null;
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            HttpRequestParameters hp = new HttpRequestParameters(request);

            // For "/prov/app/file" the segments are "/", "prov/", "app/" and "file", so anything
            // with fewer than three segments gets a 400. This guarantees Segments[2] exists below.
            if (request.Url.Segments.Length < 3)
            {
                request.Reject(400);
                return;
            }
            // Digest validation runs only when the "authorize" setting is non-empty. A failure
            // that produced a challenge answers 401 with that www-authenticate header; any other
            // failure answers 403.
            if (!String.IsNullOrEmpty(Settings["authorize"]))
            {
                IHttpHeader authorization = request.Headers["authorization"];
                string wwwAuthenticate = null;
                if (!LegacyDigestAuthentication.ValidateAuthentication(this, request.Session, request.Verb, request.Url.PathAndQuery, authorization == null ? null : authorization.Value, out wwwAuthenticate))
                {
                    if (!String.IsNullOrEmpty(wwwAuthenticate))
                    {
                        request.Response.AddHeader("www-authenticate", wwwAuthenticate);
                        request.Response.SendError(401);
                        return;
                    }
                    request.Response.SendError(403);
                    return;
                }
            }

            string[] query;
            // Url.Query starts with '?', which Substring(1) drops, and empty pairs are removed.
            if (!String.IsNullOrEmpty(request.Url.Query))
                query = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
            else
                query = new string[0];

            SortedDictionary<string, string> qd = new SortedDictionary<string, string>();

            foreach (string kv in query)
            {
                // Each pair splits at its first '=' only. Names are lowercased, values unescaped,
                // a later duplicate overwrites an earlier one, and a bare name maps to "". For
                // "?A=1&a=x%20y" this gives qd["a"] = "x y".
                var kvs = kv.Split(ValueSeparator, 2);
                qd[kvs[0].ToLowerInvariant()] = kvs.Length > 1 ? Uri.UnescapeDataString(kvs[1]) : "";
            }

            // A missing header becomes an empty string, so every rule is still tested.
            string userAgent = request.Headers["User-Agent"]?.Value ?? string.Empty;

            string sUA = null;
            // The first rule in load order whose pattern matches wins, and sUA stays null when
            // none match.
            foreach (var ua in m_UAS)
            {
                if (ua.Value.Match(userAgent).Success)
                {
                    sUA = ua.Key;
                    break;
                }
            }

            if (request.Verb != "GET")
            {
                request.Reject(403);
            }
            else
            {
                // Built once, on the first GET, from the path and settings captured at Load.
                if (m_StaticFilesProcessor == null)
                {
                    m_StaticFilesProcessor = new StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings);
                }
                // Slashes are stripped from the third segment, so "app/" becomes "app".
                string appname = request.Url.Segments[2].Replace("/", "");

                // Only the final file name of the URL is kept, placed under the matched rule key.
                // With key "deskA" and "/prov/app/001122aabbcc.cfg" this gives "deskA" joined to
                // "001122aabbcc.cfg" with the platform separator; with no match it is the bare
                // file name.
                string vpath = Path.Combine(sUA ?? "", Path.GetFileName(request.Url.LocalPath));

                string realPath = Path.Combine(m_Settings["filesPath"], vpath);

                Phone phone = null;
                // The file name without its extension, for example "001122aabbcc", is compared
                // against each phone's MAC address.
                string macAdress = Path.GetFileNameWithoutExtension(realPath);
                foreach (Phone p in m_AdminAccess.Phones)
                {
                    if (string.Equals(p.MacAddress, macAdress, StringComparison.OrdinalIgnoreCase))
                    {
                        Monitoring.Log("Phone provisioning: " + p.ShortCode,"CrProvisioning");
                        phone = p;
                        // Every occurrence of the MAC text in vpath is replaced. The example
                        // becomes "…__MAC__.cfg?PhoneShortCode=12&PhoneDescription=Hall", and
                        // without a matching phone vpath is passed unchanged.
                        vpath = vpath.Replace (macAdress, "__MAC__") + "?" + "PhoneShortCode=" + phone.ShortCode + "&" + "PhoneDescription=" + phone.Description ;
                        break;
                    }
                }

                m_StaticFilesProcessor.ProcessRequest(request, null, vpath);
            }
        }

        /// <summary>
        /// Pairs a rule name, used as the subfolder, with its compiled user-agent pattern.
        /// </summary>
        private struct UA
        {
            public string Key;
            public Regex Value;
        }

        /// <summary>
        /// Filled only in Load, and its order decides which rule wins in ProcessRequest.
        /// </summary>
        private List<UA> m_UAS = new List<UA>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public PhonesProvisioningApp()
        {
        }

        /// <summary>
        /// Kept as static arrays so the Split calls reuse them on every request.
        /// </summary>
        static char[] QuerySeparator = new char[] { '&' };
        static char[] ValueSeparator = new char[] { '=' };
        static char[] LineSeparator = new char[] { '\r', '\n' };
    }
    #endregion
}
