/*
 * Logs the current Windows user in with a Kerberos ticket instead of a password. Initialize
 * fetches the service settings first, recording the options, the transport rule, the service
 * principal name in m_Domain and a default extension. AuthenticateUser then asks RequestToken for
 * a "nonce.ticket[.extension]" line, posts it raw, and keeps the returned token and user id.
 * LogoutUser drops the token.
 */
using System;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Tokens;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Web;

namespace Belnolia.Client
{
	// Integrated authentication process
	public class IntegratedAuthentication : Belnolia.BaseLoginProvider
	{
		/// <summary>
		/// Service principal name that the Kerberos ticket is requested for; it stays null until
		/// the settings supply a domain node.
		/// </summary>
		private string m_Domain;
		private XmlDocument m_Settings;

		public IntegratedAuthentication(Uri signonServiceUri) : base(signonServiceUri) { Capabilities = LoginProviderCapabilities.SingleSignOn | LoginProviderCapabilities.AccountInformation; }
		/// <summary>
		/// Request the authentication token used to authenticate to the signon server
		/// </summary>
		public override string RequestToken(string user, string password, string extension) // user and password are ignored for this provider
		{
			// Builds "nonce.ticket[.extension]" from three parts: a 32-hex-digit GUID nonce, the
			// Base64 Kerberos request for m_Domain made with the process's default credentials at
			// identification level, and the extension when one is given.
			try
			{
				string nonce = Guid.NewGuid().ToString("N");
				KerberosRequestorSecurityToken token = new KerberosRequestorSecurityToken(m_Domain, TokenImpersonationLevel.Identification, CredentialCache.DefaultNetworkCredentials, nonce);
				string t = Convert.ToBase64String(token.GetRequest());
				return nonce + "." + t + (string.IsNullOrEmpty(extension) ? "" : "." + extension);
			}
			catch (Exception e)
			{
				// Failures are returned rather than thrown: the string starts with five asterisks
				// followed by the domain and the error messages, and AuthenticateUser posts it
				// like a ticket.
				Trace.WriteLine(e.ToString());
				return "***** " + m_Domain + " - " + e.Message + ((e.InnerException != null) ? (" - " + e.InnerException.Message) : "");
			}
		}

		/// <summary>
		/// Follows the same flow as the default provider: false on any error, except
		/// UnauthorizedAccessException when secure transport is required over plain HTTP.
		/// </summary>
		public override bool Initialize()
		{
			if (!base.Initialize())
				return false;

			try
			{
				HttpWebRequest httpWebRequest = WebRequest.Create(new Uri(SignonServiceUri, "?action=settings")) as HttpWebRequest;
				httpWebRequest.Method = "GET";
				using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
				{
					XmlDocument settingsDocument = new XmlDocument();
					using (System.IO.Stream stream = httpWebResponse.GetResponseStream())
					{
						settingsDocument.Load(stream);
					}

					m_Settings = settingsDocument;

					var settingsNode = m_Settings.SelectSingleNode("settings") as XmlNode;
					XmlNode node = null;
					LoginOptions = (LoginOptions)Enum.Parse(typeof(LoginOptions), settingsNode.GetAttributeValue("options") ?? "None", true);
					if ((node = settingsNode.SelectSingleNode("securetransport")) != null)
					{
						ServicePointManager.SecurityProtocol = ResolveSecurityProtocol(node.InnerText);

						if (string.Equals(httpWebRequest.RequestUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) == false)
							throw new UnauthorizedAccessException();
					}
					if ((node = settingsNode.SelectSingleNode("domain")) != null)
						m_Domain = node.InnerText;
					// A forced extension that is already set wins; the default only fills an empty
					// one.
					if ((node = settingsNode.SelectSingleNode("defaultextension")) != null && string.IsNullOrEmpty(m_ForceExtension)) // If we force extension, ignore this setting
						m_ForceExtension = node.InnerText;

					var cryptoNode = settingsNode.SelectSingleNode("Crypto/RSAKeyValue");
					if (cryptoNode != null)
					{
						// Static, so the most recently loaded key is shared by every instance of
						// this class.
						m_CryptoProvider = new RSACryptoServiceProvider(new CspParameters() { Flags = CspProviderFlags.NoPrompt | CspProviderFlags.CreateEphemeralKey });
						m_CryptoProvider.FromXmlString(cryptoNode.OuterXml);
					}

					// we don't need the webresponse, abort it 
					try { httpWebRequest.Abort(); } catch { }
					return true;
				}
			}
			catch (UnauthorizedAccessException exp)
			{
				throw exp;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// The password argument is not read; the identity comes from the Kerberos ticket alone.
		/// </summary>
		public override XmlDocument AuthenticateUser(string password)
		{
			Uri authUri = new Uri(SignonServiceUri, "?action=authenticate");
			try
			{
				string line = RequestToken(null, null, m_Extension); // the forced extension is passed to request the token
				Byte[] postData = Encoding.UTF8.GetBytes(line);
				HttpWebRequest httpWebRequest = WebRequest.Create(authUri) as HttpWebRequest;
				httpWebRequest.Method = "POST";
				// The body is the bare ticket line, not form-encoded.
				httpWebRequest.ContentType = "application/x-ticket";
				httpWebRequest.ContentLength = postData.Length;
				using (Stream requestStream = httpWebRequest.GetRequestStream())
				{
					requestStream.Write(postData, 0, postData.Length);
				}

				using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
				{
					XmlDocument authDocument = new XmlDocument();
					using (System.IO.Stream stream = httpWebResponse.GetResponseStream())
					{
						authDocument.Load(stream);
					}

					var authNode = authDocument.SelectSingleNode("AgentLogin/agent");
					// A missing AgentLogin/agent node throws here and also ends in null.
					if (authNode.Attributes["id"] != null)
						AuthenticatedUserId = authNode.Attributes["id"].Value;
					// Unlike the default provider, a reply without a token counts as failure and
					// yields null.
					if (authNode.Attributes["token"] == null)
						return null;
					m_Token = authNode.Attributes["token"].Value;
					if (authNode.Attributes["extension"] == null)
						authNode.Attributes.Append(authDocument.CreateAttribute("extension")).Value = m_Extension;

					return authDocument;
				}
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Clears the token saved by AuthenticateUser after the base logout.
		/// </summary>
		public override void LogoutUser()
		{
			base.LogoutUser();
			m_Token = null;
		}


		/// <summary>
		/// Uses the same rule as the default provider: unparseable names, or ones that include
		/// SSL3, TLS 1.0 or 1.1, become SystemDefault.
		/// </summary>
		private static SecurityProtocolType ResolveSecurityProtocol(string value)
		{
			const SecurityProtocolType legacy = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11;
			SecurityProtocolType protocolType;
			if (Enum.TryParse<SecurityProtocolType>(value, true, out protocolType) == false || (protocolType & legacy) != 0)
				return SecurityProtocolType.SystemDefault;
			return protocolType;
		}

		private static MD5 m_MD5 = MD5.Create();
		private static RSACryptoServiceProvider m_CryptoProvider = null;
	}
}
