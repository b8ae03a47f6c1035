using System;
using System.Net;
using System.Xml;

namespace Belnolia
{
    /// <summary>
    /// What a login provider offers the agent client's login window.
    /// </summary>
    [Flags]
    public enum LoginProviderCapabilities
    {
        None = 0,
        SingleSignOn = 0x01,
        AccountInformation = 0x02,
        Password = 0x04,
        ChangePassword = 0x10,
        PasswordComplexity = 0x40
    }

    /// <summary>
    /// The sign-on options the server's signon application announces (its "options" setting, with
    /// the server's LoginOptions names); UsesWindowsAccount makes the client sign in with the
    /// account of the Windows user.
    /// </summary>
    [Flags]
    public enum LoginOptions
    {
        None = 0,
        IntegratedAuthentication = 1,
        UseComputerName = 2,
        UsesWindowsAccount = 4
    }

    /// <summary>
    /// A way of signing the agent in against the server's signon application (SignonServiceUri,
    /// such as http://127.0.0.1:8080/signon/): Initialize reads the application's settings,
    /// AuthenticateUser answers the AgentLogin document (the agent's id and token) or null when
    /// refused. The client sets UserAccount (and the extension) first.
    /// </summary>
    public abstract class BaseLoginProvider
    {
        protected string m_Token;
        protected string m_Extension;
        protected string m_ForceExtension;

        protected BaseLoginProvider(Uri signonServiceUri)
        {
            SignonServiceUri = signonServiceUri;
        }

        public Uri SignonServiceUri { get; private set; }

        public LoginProviderCapabilities Capabilities { get; protected set; }

        public LoginOptions LoginOptions { get; protected set; }

        public string UserAccount { get; set; }

        /// <summary>
        /// The extension the agent logs in on; a forced one (ForceExtension, or the server's default
        /// extension) is the one a token is asked for.
        /// </summary>
        public string Extension { get { return m_Extension; } set { m_Extension = value; } }

        public string ForceExtension { get { return m_ForceExtension; } set { m_ForceExtension = value; } }

        public string AuthenticatedUserId { get; protected set; }

        public virtual bool Initialize()
        {
            return SignonServiceUri != null;
        }

        public abstract string RequestToken(string user, string password, string extension);

        public abstract XmlDocument AuthenticateUser(string password);

        public virtual bool VerifyPasswordComplexity(string password, string id = null)
        {
            return true;
        }

        public virtual string EncryptPassword(string password, string id)
        {
            return password;
        }

        public virtual string EncryptPassword(string password, byte[] salt = null)
        {
            return password;
        }

        public virtual bool ChangePassword(string oldPassword, string newPassword)
        {
            return false;
        }

        public virtual void LogoutUser()
        {
            AuthenticatedUserId = null;
        }

        /// <summary>
        /// Requests on the user's behalf carry the token of the last authentication.
        /// </summary>
        protected void AddAuthorizationHeader(HttpWebRequest request)
        {
            if (!string.IsNullOrEmpty(m_Token))
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + m_Token;
        }
    }

    public static class XmlNodeExtensions
    {
        /// <summary>
        /// The attribute's value; null when the node or the attribute is missing.
        /// </summary>
        public static string GetAttributeValue(this XmlNode node, string attributeName)
        {
            if (node == null || node.Attributes == null || string.IsNullOrEmpty(attributeName))
                return null;
            XmlAttribute attribute = node.Attributes[attributeName];
            return attribute == null ? null : attribute.Value;
        }
    }
}
