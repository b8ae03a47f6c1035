using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using Belnolia.Client;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// DefaultAuthentication's rules against a signon application of the test's: the settings it
    /// takes (password complexity, sending the password), and the password it sends: PBKDF2 over the
    /// salt of the pre-authentication, encrypted with the server's RSA key.
    /// </summary>
    // DefaultAuthentication keeps the server's key in a static field: its tests run one after the other.
    [Collection("DefaultAuthentication")]
    public class LoginRuleTests
    {
        private readonly RSACryptoServiceProvider m_Key = new RSACryptoServiceProvider();

        /// <summary>
        /// A fixed 4096-bit key (SignOnKey.xml): the 256 bytes derived from the password, in base64,
        /// fit only a key of that size once encrypted.
        /// </summary>
        public LoginRuleTests()
        {
            m_Key.FromXmlString(System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SignOnKey.xml")));
        }

        private Listener SignOn(string settings, string salt, Func<string, Tuple<int, string>> authenticate)
        {
            return new Listener(r =>
            {
                if (r.Url.EndsWith("?action=settings"))
                    return Tuple.Create(200, "<settings options=\"None\">" + settings + "<Crypto>" + m_Key.ToXmlString(false) + "</Crypto></settings>");
                var form = HttpUtility.ParseQueryString(r.Body);
                if (form["password"] == null)
                    return Tuple.Create(200, "<Crypto>" + (salt == null ? "" : "<Salt>" + salt + "</Salt>") + "</Crypto>");
                return authenticate(Encoding.UTF8.GetString(m_Key.Decrypt(Convert.FromBase64String(form["password"]), false)));
            });
        }

        [Fact]
        public void PasswordIsHashedOverTheSaltAndEncrypted()
        {
            byte[] salt = Encoding.UTF8.GetBytes("0123456789abcdef");
            string expected = Convert.ToBase64String(new Rfc2898DeriveBytes("Secret-42", salt).GetBytes(256));
            using (Listener signOn = SignOn("", Convert.ToBase64String(salt), sent => sent == expected
                ? Tuple.Create(200, "<AgentLogin><agent id=\"A1\" token=\"T1\"/></AgentLogin>")
                : Tuple.Create(403, "")))
            {
                DefaultAuthentication provider = new DefaultAuthentication(signOn.Uri("/signon/")) { UserAccount = "ada", Extension = "201" };
                Assert.True(provider.Initialize());

                XmlDocument login = provider.AuthenticateUser("Secret-42");
                Assert.NotNull(login);
                Assert.Equal("A1", provider.AuthenticatedUserId);
                XmlElement agent = (XmlElement)login.SelectSingleNode("AgentLogin/agent");
                Assert.Equal("T1", agent.GetAttribute("token"));
                Assert.Equal("201", agent.GetAttribute("extension"));
                Assert.Equal(DateTime.MaxValue.ToString("O"), agent.GetAttribute("validity"));
                Assert.Equal("account=ada", signOn.Requests[1].Body);

                Assert.Null(provider.AuthenticateUser("Secret-43"));
            }
        }

        [Fact]
        public void SendPasswordSendsItEncryptedOnly()
        {
            using (Listener signOn = SignOn("<sendpassword/>", Convert.ToBase64String(new byte[16]), sent => sent == "Secret-42"
                ? Tuple.Create(200, "<AgentLogin><agent id=\"A1\"/></AgentLogin>")
                : Tuple.Create(403, "")))
            {
                DefaultAuthentication provider = new DefaultAuthentication(signOn.Uri("/signon/")) { UserAccount = "ada" };
                Assert.True(provider.Initialize());
                XmlDocument login = provider.AuthenticateUser("Secret-42");
                // Without a token the client keeps the password it sent, for the client application's login.
                XmlElement agent = (XmlElement)login.SelectSingleNode("AgentLogin/agent");
                Assert.Equal(HttpUtility.ParseQueryString(signOn.Requests[2].Body)["password"], agent.GetAttribute("password"));
            }
        }

        [Fact]
        public void ComplexityFollowsTheServersExpression()
        {
            using (Listener plain = SignOn("", null, sent => Tuple.Create(403, "")))
            {
                DefaultAuthentication provider = new DefaultAuthentication(plain.Uri("/signon/"));
                Assert.True(provider.Initialize());
                Assert.True(provider.VerifyPasswordComplexity("a"));
            }
            using (Listener strict = SignOn("<complexitycheck>^(?=.*\\d)(?=.*[A-Z]).{8,}$</complexitycheck>", null, sent => Tuple.Create(403, "")))
            {
                DefaultAuthentication provider = new DefaultAuthentication(strict.Uri("/signon/"));
                Assert.True(provider.Initialize());
                Assert.False(provider.VerifyPasswordComplexity("secret42"));
                Assert.False(provider.VerifyPasswordComplexity("Secret4"));
                Assert.True(provider.VerifyPasswordComplexity("Secret42"));
            }
        }
    }
}
