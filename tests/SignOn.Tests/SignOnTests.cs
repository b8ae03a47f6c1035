using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Belnolia.Cryptography;
using HttpServer.Tests;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using static SignOn.Tests.SignOnHost;

namespace SignOn.Tests
{
    [Collection("signon")]
    public class SignOnTests
    {
        private readonly SignOnHost m_Host;

        public SignOnTests(SignOnHost host)
        {
            m_Host = host;
        }

        private Agent Agent(string name)
        {
            return m_Host.Admin.GetAgent(Id(name));
        }

        /// <summary>
        /// How ClientApp (049) checks a password: the domain's "signon" application, first as the
        /// password, then as a trusted sign-in.
        /// </summary>
        private static bool ClientAppLogin(IAuthenticationApp app, Agent agent, string password)
        {
            return app.AuthenticateUser(agent, password, false) || app.AuthenticateUser(agent, password, true);
        }

        private IAuthenticationApp App(string id)
        {
            return (IAuthenticationApp)m_Host.Domain.GetApplicationSettings(id).Application;
        }

        private EncryptionService Keys
        {
            get { return (EncryptionService)Domains.GetDomain("signon")["EncryptionService"]; }
        }

        private string Token(string agent, long expires)
        {
            return Keys.BuildToken((object)new { sub = Id(agent), account = agent, session = (string)null, iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), exp = expires });
        }

        /// <summary>
        /// F9: the signon service hands its key, checks the password encrypted with it and answers
        /// the agent with a bearer token; the token signs requests in through the domain's provider
        /// and logs the agent in to ClientApp as a trusted sign-in.
        /// </summary>
        [Fact]
        public void SignOnServiceAuthenticatesAnAgent_AndItsTokenSignsRequestsIn()
        {
            Reply settings = m_Host.Send("GET", "/signon/?action=settings", null);
            XmlDocument document = new XmlDocument();
            document.LoadXml(settings.Body);
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(document.SelectSingleNode("settings/Crypto/RSAKeyValue").OuterXml);
            string password = Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes("ann-secret"), false));

            Reply login = m_Host.Send("POST", "/signon/?action=authenticate", "account=ann&password=" + Uri.EscapeDataString(password), "Content-Type: application/x-www-form-urlencoded");
            Assert.Equal(200, login.Status);
            document.LoadXml(login.Body);
            XmlElement agent = (XmlElement)document.SelectSingleNode("AgentLogin/agent");
            Assert.Equal(Id("ann"), agent.GetAttribute("id"));
            string token = agent.GetAttribute("token");

            Assert.Equal(401, m_Host.Send("GET", "/files/f.txt", null).Status);
            Assert.Equal("protected", m_Host.Send("GET", "/files/f.txt", null, "Authorization: Bearer " + token).Body);
            Assert.True(ClientAppLogin(App("signon"), Agent("ann"), token));
            Assert.False(ClientAppLogin(App("signon"), Agent("lou"), token));
        }

        [Fact]
        public void TheDefaultLegacyAndLdapSignOnsAcceptTheRightPasswordOnly()
        {
            Assert.True(ClientAppLogin(App("signon"), Agent("ann"), "ann-secret"));
            Assert.False(ClientAppLogin(App("signon"), Agent("ann"), "ann-wrong"));
            Assert.False(ClientAppLogin(App("signon"), Agent("ann"), Stored("ann-secret")));

            // Legacy clients send the password in its stored form.
            Assert.True(ClientAppLogin(App("legacy"), Agent("ann"), Stored("ann-secret")));
            Assert.False(ClientAppLogin(App("legacy"), Agent("ann"), Stored("ann-wrong")));

            // LDAP binds to slapd as the agent's account, then as its employee id when that is refused.
            Assert.True(ClientAppLogin(App("ldap"), Agent("lou"), "lou-secret"));
            Assert.False(ClientAppLogin(App("ldap"), Agent("lou"), "lou-wrong"));
            Assert.False(ClientAppLogin(App("ldap"), Agent("lou"), ""));
            Assert.True(ClientAppLogin(App("ldap"), Agent("max"), "lou-secret"));
        }

        [Fact]
        public void TheSignOnServiceRefusesUnknownAccountsWrongPasswordsAndUnreadableOnes()
        {
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(Keys.EphemeralXmlKey);
            Func<string, string, int> authenticate = (account, password) => m_Host.Send("POST", "/signon/?action=authenticate",
                "account=" + account + "&password=" + Uri.EscapeDataString(password), "Content-Type: application/x-www-form-urlencoded").Status;
            Assert.Equal(404, authenticate("nobody", Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes("x"), false))));
            Assert.Equal(403, authenticate("ann", Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes("ann-wrong"), false))));
            Assert.Equal(400, authenticate("ann", "ann-secret"));
        }

        [Fact]
        public void TheProviderRefusesBadSignaturesAndExpiredTokens_AndPassesApiKeys()
        {
            long inAnHour = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            string good = Token("ann", inAnHour);
            Assert.Equal(200, m_Host.Send("GET", "/files/f.txt", null, "Authorization: Bearer " + good).Status);

            string[] parts = good.Split('.');
            string forged = parts[0] + "." + EncryptionServiceExtensions.ToBase64Url(Encoding.UTF8.GetBytes("{\"sub\":\"" + Id("lou") + "\",\"exp\":" + inAnHour + "}")) + "." + parts[2];
            Assert.Equal(401, m_Host.Send("GET", "/files/f.txt", null, "Authorization: Bearer " + forged).Status);
            Assert.Equal(401, m_Host.Send("GET", "/files/f.txt", null, "Authorization: Bearer " + Token("ann", DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds())).Status);
            Assert.Equal(401, m_Host.Send("GET", "/files/f.txt", null, "Authorization: Bearer not-a-token").Status);

            Assert.Equal(200, m_Host.Send("GET", "/files/f.txt", null, "x-api-key: " + ApiKey).Status);
            Assert.Equal(401, m_Host.Send("GET", "/files/f.txt", null, "x-api-key: k-0000").Status);
        }

        /// <summary>
        /// Basic user:code, the code issued by the cloud authority to that agent, is exchanged for a
        /// token there and validated against its JWKS; a code of another agent is refused.
        /// </summary>
        [Fact]
        public void TheProviderExchangesACloudCodeIssuedToTheAgent()
        {
            Func<string, string> code = user =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("instance_id", "signon"), new System.Collections.Generic.KeyValuePair<string, string>("local_user_id", user) });
                    return (string)JObject.Parse(client.PostAsync("http://127.0.0.1:" + m_Host.CloudPort + "/codes", form).Result.Content.ReadAsStringAsync().Result)["code"];
                }
            };
            Func<string, string> basic = text => "Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

            Assert.Equal(401, m_Host.Send("GET", "/files/f.txt", null, basic("ann:" + code(Id("lou")))).Status);
            Assert.Equal(200, m_Host.Send("GET", "/files/f.txt", null, basic("ann:" + code(Id("ann")))).Status);
        }
    }
}
