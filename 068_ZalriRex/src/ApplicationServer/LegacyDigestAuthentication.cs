/*
 * Implements HTTP Digest authentication with MD5 for both sides of a request. On the server side,
 * ValidateAuthentication parses the header value with SplitValues and recomputes the expected
 * response from the credential the application returns. It then checks the nonce's age and either
 * asks the application to authorize or builds a fresh challenge. On the client side,
 * GetClientAuthentication parses a challenge the same way and builds the matching header value.
 * Nonces keep no server state: each one is an expiry time in seconds, written in hexadecimal.
 */
using System;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ZalriRex.ApplicationServer
{
    public class LegacyDigestAuthentication
    {
        static char[] BlankSeparator = new char[] { '\x20', '\x9' };
        static char[] PartSeparator = new char[] { '\x3D' };
        static char[] KeySeparator = new char[] { '\x20', '\x9', '\x22' };

        /// <summary>
        /// The text before the first blank is the scheme, stored lower-cased under "*". The rest is
        /// split on commas outside double quotes, then each piece on its first '=', with keys
        /// lower-cased and quotes and blanks trimmed. For example, 'Digest realm="app",
        /// nonce="424"' gives *=digest, realm=app and nonce=424. Returns null when there is no
        /// blank. A piece without '=', or a repeated key, throws.
        /// </summary>
        private static StringDictionary SplitValues(string headerValue)
        {
            Int32 nextPos = headerValue.IndexOfAny(BlankSeparator);
            if (nextPos < 0)
                return null;

            StringDictionary dict = new StringDictionary();
            dict.Add("*", headerValue.Substring(0, nextPos).ToLowerInvariant());

            List<String> values = new List<String>();
            Int32 startPos = nextPos;
            Int32 lastPos = headerValue.Length;

            // Commas inside quoted values, such as a qop list "auth,auth-int", stay in one piece
            // because doubleQuote flips at each quote.
            while (startPos < lastPos)
            {
                Boolean doubleQuote = false;
                for (nextPos = startPos; nextPos < lastPos; ++nextPos)
                {
                    if (headerValue[nextPos] == '"')
                        doubleQuote = !doubleQuote;
                    else if (!doubleQuote && headerValue[nextPos] == ',')
                        break;
                }
                values.Add(headerValue.Substring(startPos, nextPos - startPos).Trim());
                startPos = nextPos + 1;
            }

            // Process Key-Value Pairs
            for (int i = 0; i < values.Count; ++i)
            {
                String[] parts = values[i].Split(PartSeparator, 2);
                dict.Add(parts[0].Trim(KeySeparator).ToLowerInvariant(), parts[1].Trim(KeySeparator));
            }

            return dict;
        }

        private static String GetNewNonce()
        {
            // Ticks count 100-nanosecond units, so dividing by 10,000,000 gives seconds. Adding 60
            // makes the nonce the moment it expires: at second 1000 it is 1060, written as "424".
            UInt64 nonce = (UInt64)(DateTime.Now.Ticks / 10000000 + 60);
            return nonce.ToString("x");
        }

        private static Boolean IsValidNonce(String nonce)
        {
            // A nonce stays valid while its expiry is still ahead, so "424" passes up to second
            // 1059 and fails from 1060 on. Text that isn't hexadecimal throws here.
            UInt64 now = (UInt64)(DateTime.Now.Ticks / 10000000);
            UInt64 try_value = Convert.ToUInt64(nonce, 16);
            return (try_value > now);
        }

        /// <summary>
        /// One shared hasher serves all threads, so ComputeHash runs under its lock. The result is
        /// 16 bytes written as 32 lower-case hex digits.
        /// </summary>
        private static MD5 m_MD5 = new MD5CryptoServiceProvider();
        private static String GetMD5HashBinHex(String value)
        {
            Byte[] hash_bin;

            lock (m_MD5)
            {
                hash_bin = m_MD5.ComputeHash(Encoding.ASCII.GetBytes(value));
            }

            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < 16; ++i)
                sb.AppendFormat("{0:x02}", hash_bin[i]);

            return sb.ToString();
        }

        /// <summary>
        /// Follows the Digest formula: HA1 = MD5(user:realm:password) and HA2 = MD5(method:uri).
        /// When qop is present, the response hashes HA1, nonce, nc, cnonce, qop and HA2; otherwise
        /// it hashes just HA1, nonce and HA2. All values come from dict, so the client and the
        /// server must both see the same fields.
        /// </summary>
        private static String GetHashedDigest(String method, String uri, String username, String password, StringDictionary dict)
        {
            String A1 = GetMD5HashBinHex(username + ':' + dict["realm"] + ':' + password);
            String A2 = GetMD5HashBinHex(method + ':' + uri);
            String responseValue;

            if (dict["qop"] != null)
                responseValue = String.Format("{0}:{1}:{2}:{3}:{4}:{5}", A1, dict["nonce"], dict["nc"], dict["cnonce"], dict["qop"], A2);
            else
                responseValue = String.Format("{0}:{1}:{2}", A1, dict["nonce"], A2);
            return GetMD5HashBinHex(responseValue);
        }

        public static String GetClientAuthentication(String method, String uri, String challenge, NetworkCredential credential)
        {
            StringDictionary dict = SplitValues(challenge);
            StringBuilder sb = new StringBuilder(300);

            sb.Append(dict["*"]);
            sb.Append(" username=\"").Append(credential.UserName).Append("\"");
            sb.Append(", realm=\"").Append(dict["realm"]).Append("\"");
            sb.Append(", algorithm=\"MD5\"");
            sb.Append(", uri=\"").Append(uri).Append("\"");
            sb.Append(", nonce=\"").Append(dict["nonce"]).Append("\"");

            // When the challenge offers qop, nc is added empty if it is missing, and cnonce comes
            // from GetNewNonce. Both go into dict before the response hash is computed, so the
            // header and the hash use the same values.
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

        public static Boolean ValidateAuthentication(ILegacyAuthorization application, IHttpSession session, String method, String uri, String response, out String challenge)
        {
            return ValidateAuthentication(application, session, session == null ? null : session.SessionID, method, uri, response, out challenge);
        }

        public static Boolean ValidateAuthentication(ILegacyAuthorization application, String sessionId, String method, String uri, String response, out String challenge)
        {
            return ValidateAuthentication(application, null, sessionId, method, uri, response, out challenge);
        }

        /// <summary>
        /// Returns the application's Authorize result in two cases: the header names a user with no
        /// credential, or the hash matches and the nonce has not expired. Otherwise it fills
        /// challenge and returns false.
        /// </summary>
        public static Boolean ValidateAuthentication(ILegacyAuthorization application, IHttpSession session, String sessionId, String method, String uri, String response, out String challenge)
        {
            Boolean staleResponse = false;
            challenge = String.Empty;

            try
            {
                if (!String.IsNullOrEmpty(response))
                {
                    // We got an authorization request.
                    StringDictionary dict = SplitValues(response);
                    // A null or incomplete dict throws here and is caught below, so a malformed
                    // header yields false with an empty challenge.
                    NetworkCredential credential = application.GetCredential(dict["username"], session);

                    // User name invalid or unknown or empty.
                    if (credential != null)
                    {
                        // User name correct.
                        if (GetHashedDigest(method, uri, credential.UserName, credential.Password, dict) == dict["response"])
                        {
                            // Hash matched.
                            if (IsValidNonce(dict["nonce"]))
                            {
                                // Nonce not expired. Authenticate.
                                return application.Authorize(credential, session);
                            }

                            // Reached only with a correct hash but an expired nonce, so the new
                            // challenge is marked stale.
                            staleResponse = true;
                        }
                    }
                    else
                    {
                        // Null credential
                        return application.Authorize(null, session);
                    }
                }

                // Either no response was available or user or password was wrong.
                StringBuilder sb = new StringBuilder("Digest");
                // The realm is the application ID, sent only when the application also implements
                // IApplication; otherwise no realm is sent.
                if (application is IApplication)
                    sb.Append(" realm=\"").Append(((IApplication)application).ApplicationID).Append("\"");
                sb.Append(", nonce=\"").Append(GetNewNonce()).Append("\"");
                // Opaque carries the session ID, or a new GUID in its 32-digit form when there is
                // no session ID.
                sb.Append(", opaque=\"").Append(String.IsNullOrEmpty(sessionId) ? Guid.NewGuid().ToString("N") : sessionId).Append("\"");
                sb.Append(", stale=").Append(staleResponse ? "true" : "false");
                sb.Append(", algorithm=\"MD5\"");
                sb.Append(", qop=\"auth\"");
                challenge = sb.ToString();
            }
            catch
            {
                // Ignore all exceptions and return false;
            }

            // Request authorization
            return false;
        }
    }
}
