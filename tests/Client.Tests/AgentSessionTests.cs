using System;
using System.Net;
using System.Xml;
using Belnolia.Client;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The agent client against the server: DefaultAuthentication signs the agent in at the signon
    /// application, the client's link logs in at the client application with the token it got, and
    /// the agent's commands reach the client application; the agent changes its password.
    /// </summary>
    // DefaultAuthentication keeps the server's key in a static field: its tests run one after the other.
    [Collection("DefaultAuthentication")]
    public class AgentSessionTests : IClassFixture<ClientServer>
    {
        private readonly ClientServer m_Server;

        public AgentSessionTests(ClientServer server)
        {
            m_Server = server;
        }

        [Fact]
        public void SignOnThenWrapupCommandReachesClientApp()
        {
            DefaultAuthentication signOn = new DefaultAuthentication(m_Server.Uri("/signon/")) { UserAccount = ClientServer.Account };
            Assert.True(signOn.Initialize());
            Assert.Null(signOn.AuthenticateUser("Secret-43"));
            XmlDocument login = signOn.AuthenticateUser(ClientServer.Password);
            Assert.NotNull(login);
            Assert.Equal(m_Server.AgentId, signOn.AuthenticatedUserId);
            string token = ((XmlElement)login.SelectSingleNode("AgentLogin/agent")).GetAttribute("token");
            Assert.NotEmpty(token);

            HttpLink link = new HttpLink(m_Server.Uri("/agent/"));
            Assert.True(link.Connect(), m_Server.Output);
            // WebView2Wrapper.Init: the extension of the BrowserExtension client setting (ClientApp's client.BrowserExtension).
            Assert.IsType<Belnolia.Client.SalesForce.BrowserExtension>(Activator.CreateInstance(Type.GetType(link.ClientSettings["BrowserExtension"] ?? "", true), new SalesForceTests.Browser(), link, null));
            Assert.True(link.Login(ClientServer.Account, token, null), m_Server.Output);
            Assert.Equal(m_Server.AgentId, link.ClientSettings["agentid"]);

            Assert.True(new WrapupCommand(link).Execute(), m_Server.Output);
            Assert.Null(link.Send("NoSuchCommand"));
            // The Salesforce extension's call of a contact, as the client application takes it.
            Assert.True(new Belnolia.Client.Agent.ContactInfo(link, null, null).NewCall("0612345678", Belnolia.Client.Agent.ContactMedia.Phone, null, null, "003AB0000012345", null, null), m_Server.Output);

            // The agent changes its password: the sign-on then takes the new one only.
            Assert.False(signOn.ChangePassword("Secret-43", "Secret-44"));
            Assert.True(signOn.ChangePassword(ClientServer.Password, "Secret-44"));
            Assert.Null(signOn.AuthenticateUser(ClientServer.Password));
            // Without a new password the change is refused as without an old one, the password kept.
            var form = new System.Collections.Specialized.NameValueCollection { { "account", ClientServer.Account }, { "oldPassword", signOn.EncryptPassword("Secret-44") } };
            WebException refused = Assert.Throws<WebException>(() => new WebClient().UploadValues(m_Server.Uri("/signon/?action=changePassword"), form));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            Assert.NotNull(signOn.AuthenticateUser("Secret-44"));
        }
    }
}
