/*
 * Implements HTTP Digest authentication on both sides. A client builds its Authorization value
 * from a server challenge and a credential. A server validates a client header by recomputing the
 * expected hash from the credential the application supplies, and otherwise produces a fresh
 * challenge. Both sides parse headers through SplitValues. The nonce is just the expiry second in
 * hex, so its age can be checked without storing it.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;

namespace ZalriRex.ApplicationServer
{
	/// <summary>
	/// Digest Authentication:
	///   http://www.rfc-editor.org/rfc/rfc2617.txt
	/// </summary>
	public class DigestAuthentication
	{
		private static readonly char[] BlankSeparator = new char[] { ' ', '\t' };
		private static readonly char[] PartSeparator = new char[] { '=' };
		private static readonly char[] KeySeparator = new char[] { ' ', '\t', '"' };

		/// <summary>
		/// Splits a header into a dictionary: the scheme, lowercased, goes under "*", keys are
		/// lowercased, and blanks and quotes are trimmed from keys and values. Example: Digest
		/// realm="a,b", nonce="5f" gives * = digest, realm = a,b, nonce = 5f. A header with no
		/// blank returns null; a part without "=" or a repeated key throws.
		/// </summary>
		private static StringDictionary SplitValues(string headerValue)
		{
			int blankPos = headerValue.IndexOfAny(BlankSeparator);
			if (blankPos < 0)
				return null;

			StringDictionary dict = new StringDictionary();
			dict.Add("*", headerValue.Substring(0, blankPos).ToLowerInvariant());

			List<string> list = new List<string>();
			int lastPos = blankPos;
			int headerValueLength = headerValue.Length;
			while (lastPos < headerValueLength)
			{
				bool skipBlank = false;
				for (blankPos = lastPos; blankPos < headerValueLength; blankPos++)
				{
					if (headerValue[blankPos] == '"')
					{
						// Toggles on each quote so that a comma between quotes stays inside its
						// value.
						skipBlank = !skipBlank;
					}
					else if (!skipBlank && headerValue[blankPos] == ',')
					{
						break;
					}
				}
				list.Add(headerValue.Substring(lastPos, blankPos - lastPos).Trim());
				lastPos = blankPos + 1;
			}

			for (int i = 0; i < list.Count; i++)
			{
				string[] pair = list[i].Split(PartSeparator, 2);
				dict.Add(pair[0].Trim(KeySeparator).ToLowerInvariant(), pair[1].Trim(KeySeparator));
			}

			return dict;
		}

		private static string GetNewNonce()
		{
			// Whole seconds of local time plus 60, in hex; IsValidNonce parses this back and
			// accepts it while that second is still ahead.
			ulong nonceValidUntil = (ulong)(DateTime.Now.Ticks / TimeSpan.TicksPerSecond + 60); // One minute
			return nonceValidUntil.ToString("x");
		}

		private static bool IsValidNonce(string nonce)
		{
			ulong currentTime = (ulong)(DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
			// Non-hex text throws here, and null parses as 0, which is never valid.
			ulong nonceValidUntil = Convert.ToUInt64(nonce, 16);
			return nonceValidUntil > currentTime;
		}

		private static readonly MD5 m_MD5 = new MD5CryptoServiceProvider();

		private static string GetMD5HashBinHex(string value)
		{
			byte[] hash;
			// The single shared MD5 object is used by one thread at a time.
			lock (m_MD5)
			{
				hash = m_MD5.ComputeHash(Encoding.ASCII.GetBytes(value));
			}

			StringBuilder sb = new StringBuilder(32);
			for (int i = 0; i < 16; i++)
			{
				sb.AppendFormat("{0:x02}", hash[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns MD5(HA1:nonce:nc:cnonce:qop:HA2) when the dictionary has qop, else
		/// MD5(HA1:nonce:HA2), where HA1 = MD5(user:realm:password) and HA2 = MD5(method:uri).
		/// Realm, nonce and the qop fields come from the dictionary, while method and uri come from
		/// the caller.
		/// </summary>
		private static string GetHashedDigest(string method, string uri, string username, string password, StringDictionary dict)
		{
			string ha1 = username + ":" + dict["realm"] + ":" + password;
			string sHA1 = GetMD5HashBinHex(ha1);

			string ha2 = method + ":" + uri;
			string sHA2 = GetMD5HashBinHex(ha2);

			string uggh;
			if (dict["qop"] != null)
			{
				uggh = string.Format("{0}:{1}:{2}:{3}:{4}:{5}", sHA1, dict["nonce"], dict["nc"], dict["cnonce"], dict["qop"], sHA2);
			}
			else
			{
				uggh = string.Format("{0}:{1}:{2}", sHA1, dict["nonce"], sHA2);
			}

			return GetMD5HashBinHex(uggh);
		}

		/// <summary>
		/// Gets the value that the client should provide in the Authorization HTTP header.
		/// </summary>
		/// <param name="method">The HTTP verb. (such as "GET" or "POST") </param>
		/// <param name="uri">The URI being accessed.</param>
		/// <param name="challenge">The challenge header</param>
		/// <param name="credential">Credentials the client will supply</param>
		/// <returns>string</returns>
		public static string GetClientAuthentication(string method, string uri, string challenge, NetworkCredential credential)
		{
			StringDictionary dict = SplitValues(challenge);
			StringBuilder sb = new StringBuilder(300);

			sb.Append(dict["*"]);
			sb.Append(" username=\"").Append(credential.UserName).Append("\"");
			sb.Append(", realm=\"").Append(dict["realm"]).Append("\"");
			sb.Append(", algorithm=\"MD5\"");
			sb.Append(", uri=\"").Append(uri).Append("\"");
			sb.Append(", nonce=\"").Append(dict["nonce"]).Append("\"");
			// A challenge normally lacks nc and cnonce, so nc is sent empty and the client nonce
			// is made like a server nonce. Both are added to the dictionary before hashing.
			if (dict.ContainsKey("qop"))
			{
				if (!dict.ContainsKey("nc"))
					dict.Add("nc", "");
				if (!dict.ContainsKey("cnonce"))
					dict.Add("cnonce", GetNewNonce());
				sb.Append(", qop=\"").Append(dict["qop"]).Append("\"");
				sb.Append(", nc=\"").Append(dict["nc"]).Append("\"");
				sb.Append(", cnonce=\"").Append(dict["cnonce"]).Append("\"");
			}
			if (dict.ContainsKey("opaque"))
			{
				sb.Append(", opaque=\"").Append(dict["opaque"]).Append("\"");
			}
			
			sb.Append(", response=\"").Append(GetHashedDigest(method, uri, credential.UserName, credential.Password, dict)).Append("\"");

			return sb.ToString();
		}

		/// <summary>
		/// Validates the user authentication based on Digest algorithm. If the authentication is not valid, it generates a 
		/// "WWW-Authenticate" response header value in the out parameter "challenge" to be added to the HTTP response. 
		/// </summary>
		/// <param name="application"></param>
		/// <param name="session"></param>
		/// <param name="method"></param>
		/// <param name="uri"></param>
		/// <param name="response"></param>
		/// <param name="challenge"></param>
		/// <returns>True if the user is successfully authenticated, false otherwise.</returns>
		public static bool ValidateAuthentication(IApplication application, IHttpSession session, string method, string uri, string response, out string challenge)
		{
			// Without a session, the session ID passed on is null, so the challenge gets a new
			// opaque value.
			return ValidateAuthentication(application, session, session == null ? null : session.SessionID, method, uri, response, out challenge);
		}
		public static bool ValidateAuthentication(IApplication application, string sessionId, string method, string uri, string response, out string challenge)
		{
			return ValidateAuthentication(application, null, sessionId, method, uri, response, out challenge);
		}
		public static bool ValidateAuthentication(IApplication application, IHttpSession session, string sessionId, string method, string uri, string response, out string challenge)
		{
			bool staleNonce = false;
			challenge = string.Empty;
			try
			{
				if (!string.IsNullOrEmpty(response))
				{
					StringDictionary clientResponse = SplitValues(response);
					NetworkCredential credential = application.GetCredential(clientResponse["username"], session);

					if (credential != null)
					{
						// The expected response uses the realm, nonce and qop fields from the
						// client's own header, together with the credential the application
						// returned.
						string sResponse = GetHashedDigest(method, uri, credential.UserName, credential.Password, clientResponse);

						if (sResponse == clientResponse["response"])
						{
							if (IsValidNonce(clientResponse["nonce"]))
							{
								return application.Authorize(credential, session);
							}
							else
							{
								// The hash matched but the nonce has expired, so the new challenge
								// carries stale=true.
								staleNonce = true;
							}
						}
					}
					else
					{
						// When there is no credential for the user name, no hash is compared and
						// the result is whatever Authorize returns for a null credential.
						return application.Authorize(null, session);
					}
				}

				StringBuilder sb = new StringBuilder("Digest");
				sb.Append(" realm=\"").Append(application.ApplicationID).Append("\"");
				sb.Append(", nonce=\"").Append(GetNewNonce()).Append("\"");
				// Opaque carries the session ID, or a new 32-digit hex GUID when there is none.
				sb.Append(", opaque=\"").Append(string.IsNullOrEmpty(sessionId) ? Guid.NewGuid().ToString("N") : sessionId).Append("\"");
				sb.Append(", stale=").Append(staleNonce ? "true" : "false");
				sb.Append(", algorithm=\"MD5\"");
				sb.Append(", qop=\"auth\"");
				challenge = sb.ToString();
			}
			catch
			{
			}

			// Reached after a challenge is issued and on any exception; an exception before the
			// challenge is built leaves it empty.
			return false;
		}
	}

}
