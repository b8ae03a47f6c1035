/*
 * Logs a user in to a sign-on service through form posts, using settings that Initialize fetches
 * once to decide how the password is protected. Initialize must run first: it loads the login
 * options, the transport rule, the password flags, a complexity pattern and an optional RSA public
 * key into fields. AuthenticateUser then posts the account alone to get a salt (and a key if none
 * is held yet), protects the password through EncryptPassword, and posts again to get the agent
 * document and token. ChangePassword reuses that salt, key, user id and token, and LogoutUser
 * drops the salt and token.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.Security.Principal;

namespace Belnolia.Client
{
	// Default authentication process
	public class DefaultAuthentication : Belnolia.BaseLoginProvider
	{
		/// <summary>
		/// Null until Initialize finds a complexitycheck node; while it is null, every password
		/// passes VerifyPasswordComplexity.
		/// </summary>
		private Regex m_ComplexityEx;
		/// <summary>
		/// Set just by the presence of a sendpassword node, whatever its content; when true, the
		/// password skips key derivation and goes out as is or only RSA-encrypted.
		/// </summary>
		private bool m_SendPassword;
		/// <summary>
		/// Set when a storepassword node exists; only ChangePassword reads it.
		/// </summary>
		private bool m_StorePassword;
		/// <summary>
		/// Salt from the last pre-authentication reply; it is kept until LogoutUser, so a reply
		/// without a salt reuses the previous one.
		/// </summary>
		private byte[] m_PasswordSalt;
		private XmlDocument m_Settings;

		public DefaultAuthentication(Uri signonServiceUri) : base(signonServiceUri) { Capabilities = (LoginProviderCapabilities)86; }
		public override bool VerifyPasswordComplexity(string password, string id = null)
		{
			if (m_ComplexityEx == null)
				return true;

			return m_ComplexityEx.IsMatch(password);
		}

		/// <summary>
		/// Derives a per-account salt as the MD5 of the lower-cased UTF-8 id, so "Alice" and
		/// "alice" get the same 16-byte salt.
		/// </summary>
		public override string EncryptPassword(string password, string id)
		{
			byte[] salt;

			// The MD5 instance is static and shared, and hash objects are not safe for concurrent
			// use, hence the lock.
			lock (m_MD5)
				salt = m_MD5.ComputeHash(Encoding.UTF8.GetBytes(id.ToLowerInvariant()));

			return EncryptPassword(password, salt);
		}
		/// <summary>
		/// Applies two optional layers. Without sendpassword and with a salt, Rfc2898DeriveBytes
		/// turns the password into 256 bytes, a 344-character Base64 string. Then, if a key is
		/// loaded, that string is RSA-encrypted and Base64-encoded. With neither layer, the
		/// password comes back unchanged.
		/// </summary>
		public override string EncryptPassword(string password, byte[] salt = null)
		{
			string encryptedPassword = password;
			if (m_SendPassword == false && salt != null)
				encryptedPassword = Convert.ToBase64String(new Rfc2898DeriveBytes(password, salt).GetBytes(256));

			// Passing false selects PKCS#1 v1.5 padding rather than OAEP.
			if (m_CryptoProvider != null)
				encryptedPassword = Convert.ToBase64String(m_CryptoProvider.Encrypt(Encoding.UTF8.GetBytes(encryptedPassword), false));

			return encryptedPassword;
		}
		/// <summary>
		/// Request the authentication token used to authenticate to the signon server
		/// </summary>
		public override string RequestToken(string user, string password, string extension)
		{
			// Not needed for this provider
			throw new NotSupportedException();
		}

		/// <summary>
		/// Stops if the base setup fails. After that, any error yields false, except a plain-HTTP
		/// service that demands secure transport, which throws UnauthorizedAccessException.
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
					// Parsed case-insensitively, with None when no value comes back; an unknown
					// name throws, and Initialize then returns false.
					LoginOptions = (LoginOptions)Enum.Parse(typeof(LoginOptions), settingsNode.GetAttributeValue("options") ?? "None", true);
					if ((node = settingsNode.SelectSingleNode("securetransport")) != null)
					{
						// This sets the process-wide protocol, which affects every later request
						// in the process.
						ServicePointManager.SecurityProtocol = ResolveSecurityProtocol(node.InnerText);

						// A securetransport node reached over http is rejected with an exception
						// instead of false.
						if (string.Equals(httpWebRequest.RequestUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) == false)
							throw new UnauthorizedAccessException();
					}
					if ((node = settingsNode.SelectSingleNode("sendpassword")) != null)
						m_SendPassword = true;
					if ((node = settingsNode.SelectSingleNode("storepassword")) != null)
						m_StorePassword = true;
					if ((node = settingsNode.SelectSingleNode("complexitycheck")) != null)
						m_ComplexityEx = new Regex(node.InnerText);

					var cryptoNode = settingsNode.SelectSingleNode("Crypto/RSAKeyValue");
					if (cryptoNode != null)
					{
						// Imports the public key into a temporary, no-prompt provider; the field
						// is static, so every instance of this class shares it.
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
		/// Makes two round trips to the same authenticate URI: a pre-authentication post with the
		/// account only, then the real post with the protected password.
		/// </summary>
		public override XmlDocument AuthenticateUser(string password)
		{
			Uri authUri = new Uri(SignonServiceUri, "?action=authenticate");
			string account = UserAccount;

			if ((LoginOptions & LoginOptions.UsesWindowsAccount) != 0)
			{
				var identity = WindowsIdentity.GetCurrent();
				account = "\\\\" + identity.Name;
			}

			// Pre-authentication failures are swallowed, so the login still goes ahead with
			// whatever salt and key are already held.
			try
			{
				Byte[] postData = Encoding.UTF8.GetBytes("account=" + HttpUtility.UrlEncode(account));
				HttpWebRequest httpWebRequest = WebRequest.Create(authUri) as HttpWebRequest;
				httpWebRequest.Method = "POST";
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				httpWebRequest.ContentLength = postData.Length;
				using (Stream requestStream = httpWebRequest.GetRequestStream())
				{
					requestStream.Write(postData, 0, postData.Length);
				}

				using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
				{
					XmlDocument preAuthDocument = new XmlDocument();
					using (System.IO.Stream stream = httpWebResponse.GetResponseStream())
					{
						preAuthDocument.Load(stream);
					}

					XmlNode saltNode = preAuthDocument.SelectSingleNode("Crypto/Salt");
					// A key already loaded by Initialize takes precedence over one in this reply.
					if (m_CryptoProvider == null)
					{
						var cryptoNode = preAuthDocument.SelectSingleNode("Crypto/RSAKeyValue");
						if (cryptoNode != null)
						{
							m_CryptoProvider = new RSACryptoServiceProvider(new CspParameters() { Flags = CspProviderFlags.NoPrompt | CspProviderFlags.CreateEphemeralKey });
							m_CryptoProvider.FromXmlString(cryptoNode.OuterXml);
						}
					}

					if (saltNode != null)
						m_PasswordSalt = Convert.FromBase64String(saltNode.InnerText);
				}
			}
			catch { }


			// If no salt was ever received, this passes null and the password is not derived.
			string encryptedPassword = EncryptPassword(password, m_PasswordSalt);

			try
			{
				Byte[] postData = Encoding.UTF8.GetBytes("account=" + HttpUtility.UrlEncode(account) + "&password=" + HttpUtility.UrlEncode(encryptedPassword));
				HttpWebRequest httpWebRequest = WebRequest.Create(authUri) as HttpWebRequest;
				httpWebRequest.Method = "POST";
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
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

					// A reply without this node makes the next line throw, which ends in returning
					// null.
					XmlNode authNode = authDocument.SelectSingleNode("AgentLogin/agent");
					if (authNode.Attributes["id"] != null)
						AuthenticatedUserId = authNode.Attributes["id"].Value;

					// Without a token, the encrypted password is put on the node as a password
					// attribute; with one, the token is kept for ChangePassword.
					if (authNode.Attributes["token"] == null)
						authNode.Attributes.Append(authDocument.CreateAttribute("password")).Value = encryptedPassword;
					else
						m_Token = authNode.Attributes["token"].Value;

					// A missing validity is filled with DateTime.MaxValue in round-trip format.
					if (authNode.Attributes["validity"] == null)
						authNode.Attributes.Append(authDocument.CreateAttribute("validity")).Value = DateTime.MaxValue.ToString("O");
					if (authNode.Attributes["extension"] == null)
						authNode.Attributes.Append(authDocument.CreateAttribute("extension")).Value = m_Extension;

					return authDocument;
				}
			}
			catch { }

			return null;
		}
		/// <summary>
		/// Needs a completed login, meaning both a key and an authenticated user id; without them
		/// it throws before any network call.
		/// </summary>
		public override bool ChangePassword(string oldPassword, string newPassword)
		{
			string account = UserAccount;
			if (m_CryptoProvider == null || string.IsNullOrEmpty(AuthenticatedUserId))
				throw new Exception("Unexpected provider state");

			string encryptedOldPassword = EncryptPassword(oldPassword, m_PasswordSalt);
			// With storepassword the new password gets a null salt, so it is sent without
			// derivation and only RSA-encrypted.
			string encryptedNewPassword = EncryptPassword(newPassword, m_StorePassword ? null : m_PasswordSalt);

			try
			{
				Uri changePasswordUri = new Uri(SignonServiceUri, "?action=changePassword");
				Byte[] postData = Encoding.UTF8.GetBytes("account=" + HttpUtility.UrlEncode(account) + "&oldPassword=" + HttpUtility.UrlEncode(encryptedOldPassword) + "&newPassword=" + HttpUtility.UrlEncode(encryptedNewPassword));
				HttpWebRequest httpWebRequest = WebRequest.Create(changePasswordUri) as HttpWebRequest;
				AddAuthorizationHeader(httpWebRequest);
				httpWebRequest.Method = "POST";
				// Sends the token saved by AuthenticateUser as a bearer credential.
				httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + m_Token);
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				httpWebRequest.ContentLength = postData.Length;
				using (Stream requestStream = httpWebRequest.GetRequestStream())
				{
					requestStream.Write(postData, 0, postData.Length);
				}

				using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
				{
					// Only 200 and 204 count as success; error statuses throw from GetResponse and
					// land in the catch, which returns false.
					if (httpWebResponse.StatusCode == HttpStatusCode.OK || httpWebResponse.StatusCode == HttpStatusCode.NoContent)
					{
						return true;
					}
				}
			}
			catch { }

			return false;
		}
		/// <summary>
		/// The static RSA key stays loaded after logout; only the per-login salt and token are
		/// dropped.
		/// </summary>
		public override void LogoutUser()
		{
			base.LogoutUser();
			m_PasswordSalt = null;
			m_Token = null;
		}


		/// <summary>
		/// Parses a protocol name case-insensitively. Unparseable values, or any that include SSL3,
		/// TLS 1.0 or TLS 1.1, fall back to SystemDefault. For example, "Tls12" stays Tls12, while
		/// "Tls, Tls12" contains Tls and becomes SystemDefault.
		/// </summary>
		private static SecurityProtocolType ResolveSecurityProtocol(string value)
		{
			const SecurityProtocolType legacy = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11;
			SecurityProtocolType protocolType;
			if (Enum.TryParse<SecurityProtocolType>(value, true, out protocolType) == false || (protocolType & legacy) != 0)
				return SecurityProtocolType.SystemDefault;
			return protocolType;
		}

		/// <summary>
		/// Static and so shared across threads, which is why EncryptPassword locks it.
		/// </summary>
		private static MD5 m_MD5 = MD5.Create();
		private static RSACryptoServiceProvider m_CryptoProvider = null;
	}
}
