using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Belnolia.Cryptography;
using Newtonsoft.Json;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;

namespace Belnolia.Applications
{
    /// <summary>
    /// The "signon" service application of a domain. Requests carry their commands in the query
    /// string and, for a POST, in a form body:
    /// ?action=settings answers the sign-on settings (the options and the public key passwords are
    /// encrypted with); ?action=authenticate with an account answers the key again, and with an
    /// account and a password checks them through AuthenticateUser and answers
    /// &lt;AgentLogin&gt;&lt;agent id token validity/&gt;&lt;/AgentLogin&gt;, the token a bearer token of the
    /// domain; ?action=changePassword with an account, its oldPassword and a newPassword (both
    /// encrypted with the key) checks the old one as authenticate does and stores the new one
    /// (StorePassword). The agents come from the domain's AdminAccess. Settings: "options" (LoginOptions),
    /// "cloudAuthority" (the cloud sign-in authority), "requireAuthentication", and
    /// "authenticationProvider" = "bearer", which makes this application's BearerAuthenticationProvider
    /// the domain's authentication provider.
    /// </summary>
    public abstract class AuthenticationApp : BaseApplication, IAuthenticationApp
    {
        private readonly HttpDomainSettings m_DomainSettings;
        private BearerAuthenticationProvider m_Provider;

        protected AuthenticationApp(IDomain domain, HttpDomainSettings domainSettings)
        {
            m_Domain = domain;
            m_DomainSettings = domainSettings;
        }

        public HttpDomainSettings DomainSettings { get { return m_DomainSettings; } }

        public AdminAccess AdminAccess { get { return Domain["AdminAccess"] as AdminAccess; } }

        public EncryptionService EncryptionService { get { return Domain["EncryptionService"] as EncryptionService; } }

        public string CloudAuthority { get { return Settings["cloudAuthority"]; } }

        public bool RequireAuthentication { get { return string.Equals(Settings["requireAuthentication"], "true", StringComparison.OrdinalIgnoreCase); } }

        public override bool Start()
        {
            if (!base.Start()) return false;
            m_Provider = new BearerAuthenticationProvider(this, Monitoring);
            if (string.Equals(Settings["authenticationProvider"], "bearer", StringComparison.OrdinalIgnoreCase))
                m_DomainSettings.AuthenticationProvider = m_Provider;
            return true;
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            SortedDictionary<string, string> commands = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in request.Parameters.AllKeys)
                if (key != null) commands[key] = request.Parameters[key];
            if (request.Verb == "POST" && request.WaitForCompletion(5000) && request.RawData != null)
            {
                var form = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(request.RawData));
                foreach (string key in form.AllKeys)
                    if (key != null) commands[key] = form[key];
            }
            List<string> parameters = new List<string>();
            for (int i = 2; i < request.Url.Segments.Length; i++)
                parameters.Add(Uri.UnescapeDataString(request.Url.Segments[i].TrimEnd('/')));
            ProcessAuthenticateRequest(request, commands, parameters.ToArray());
        }

        public virtual void ProcessAuthenticateRequest(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            string action, account, password;
            commands.TryGetValue("action", out action);
            commands.TryGetValue("account", out account);
            commands.TryGetValue("password", out password);
            if (string.Equals(action, "settings", StringComparison.OrdinalIgnoreCase))
            {
                LoginOptions options = (LoginOptions)Enum.Parse(typeof(LoginOptions), Settings["options"] ?? "None", true);
                request.Response.SendText("<settings options=\"" + options + "\"><Crypto>" + EncryptionService.EphemeralXmlKey + "</Crypto></settings>", ".xml");
            }
            else if (string.Equals(action, "authenticate", StringComparison.OrdinalIgnoreCase) && account != null)
            {
                if (password == null)
                {
                    request.Response.SendText("<Crypto>" + EncryptionService.EphemeralXmlKey + "</Crypto>", ".xml");
                    return;
                }
                Agent agent = CheckPassword(request, account, password);
                if (agent == null)
                    return;
                UserCredentials user = new UserCredentials(m_Provider) { UserId = agent.Id, UserAccount = agent.Account, SessionId = request.SessionID };
                XmlDocument document = new XmlDocument();
                XmlElement node = (XmlElement)document.AppendChild(document.CreateElement("AgentLogin")).AppendChild(document.CreateElement("agent"));
                node.SetAttribute("id", agent.Id);
                node.SetAttribute("token", m_Provider.SignAuthentication(user));
                node.SetAttribute("validity", DateTime.UtcNow.AddHours(24).ToString("O"));
                request.Response.SendText(document.OuterXml, ".xml");
            }
            else if (string.Equals(action, "changePassword", StringComparison.OrdinalIgnoreCase) && account != null)
            {
                string oldPassword, newPassword, plain;
                commands.TryGetValue("oldPassword", out oldPassword);
                commands.TryGetValue("newPassword", out newPassword);
                Agent agent = CheckPassword(request, account, oldPassword);
                if (agent == null)
                    return;
                try
                {
                    plain = EncryptionService.EphemeralDecrypt(newPassword);
                }
                catch (Exception)
                {
                    request.Reject(400);
                    return;
                }
                request.Reject(plain != null && StorePassword(agent, EncryptStorage(agent.Id, plain)) ? 200 : 403);
            }
            else
            {
                request.Reject(400);
            }
        }

        /// <summary>
        /// The active agent of the account when AuthenticateUser accepts the password (encrypted with
        /// the key); otherwise null, the request refused: 404 unknown account, 400 unreadable, 403 wrong.
        /// </summary>
        private Agent CheckPassword(IHttpRequest request, string account, string password)
        {
            Agent agent = AdminAccess.GetAgentByAccount(account);
            if (agent == null || !agent.Active)
            {
                request.Reject(404);
                return null;
            }
            string plain;
            try
            {
                plain = EncryptionService.EphemeralDecrypt(password);
            }
            catch (Exception)
            {
                request.Reject(400);
                return null;
            }
            if (!AuthenticateUser(agent, plain, false))
            {
                request.Reject(403);
                return null;
            }
            return agent;
        }

        /// <summary>
        /// With trustedAuthentication the password is a bearer token of this domain, issued to the
        /// agent and not expired; otherwise it is the agent's password as typed, compared in its
        /// stored form.
        /// </summary>
        public virtual bool AuthenticateUser(Agent agent, string password, bool trustedAuthentication)
        {
            if (agent == null || password == null)
                return false;
            if (!trustedAuthentication)
                return AdminAccess.VerifyAgentPassword(agent, AdminAccess.EncryptPassword(password));
            string header, payload;
            try
            {
                if (!EncryptionService.VerifyToken(password, out header, out payload))
                    return false;
                var token = JsonConvert.DeserializeAnonymousType(payload, new { sub = "", exp = 0L });
                return token.sub == agent.Id && DateTimeOffset.FromUnixTimeSeconds(token.exp) > DateTimeOffset.UtcNow;
            }
            catch (Exception)
            {
                return false;
            }
        }

        bool IAuthenticationApp.AuthenticateUser(object agent, string password, bool trustedAuthentication)
        {
            return AuthenticateUser(agent as Agent, password, trustedAuthentication);
        }

        /// <summary>
        /// The form a user's password is stored in (Agents.PassKey).
        /// </summary>
        public virtual string EncryptStorage(string userId, string passkey)
        {
            return AdminAccess.EncryptPassword(passkey);
        }

        /// <summary>
        /// Stores a user's new password, in its stored form, where AuthenticateUser reads it: the
        /// agent's PassKey in the admin database. False where the sign-on has nowhere to store it.
        /// </summary>
        public virtual bool StorePassword(Agent agent, string passkey)
        {
            AdminAccess.SetAgentPassKey(agent, passkey);
            return true;
        }
    }
}
