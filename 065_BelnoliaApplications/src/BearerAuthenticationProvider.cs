/*
 * Authenticates incoming HTTP requests by trying several schemes in order: a user already on the
 * request, a self-issued Bearer token checked by the app's encryption service, a Basic login
 * exchanged through a JWKS-backed cloud validator and cached, and finally an API key. A successful
 * result is stored on the request when it is a concrete HttpRequest, so later calls return early.
 * RequestAuthentication builds the WWW-Authenticate challenge when no user was found.
 * SignAuthentication issues the 24-hour tokens that the Bearer branch later accepts, and the
 * remaining methods verify such tokens to read the subject or trade them for an external access
 * token. The credential cache is shared across requests and guarded by locking on itself.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using Newtonsoft.Json;
using Belnolia.Applications.Security;
using Belnolia.Cryptography;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Belnolia.Applications
{
    /// <summary>
    /// Serves one AuthenticationApp; apart from the shared credential cache it keeps no per-request
    /// state.
    /// </summary>
    public class BearerAuthenticationProvider : IAuthenticationProvider
    {
        private AuthenticationApp _App;
        /// <summary>
        /// Created only when the app has a cloud authority; null turns off both the Basic login
        /// exchange and the Basic challenge.
        /// </summary>
        private JwksTokenValidator _CloudValidator;
        private IMonitoring Monitoring;
        /// <summary>
        /// Maps the raw base64 Basic credential string to the credentials it produced, so a
        /// repeated login skips the cloud exchange until ExpiresAt passes. Entries are removed only
        /// when a lookup finds them expired; 1000 is just the initial capacity and the list grows
        /// past it.
        /// </summary>
        private SortedList<string, UserCredentials> _CredentialCache = new SortedList<string, UserCredentials>(1000);

        private BearerAuthenticationProvider()
        {
        }

        /// <summary>
        /// The validator is built from the cloud authority URI and the domain id, so a malformed
        /// authority string makes the Uri constructor throw here.
        /// </summary>
        public BearerAuthenticationProvider(AuthenticationApp app, IMonitoring monitoring) : this()
        {
            _App = app;
            Monitoring = monitoring;
            if (_App.CloudAuthority != null)
            {
                _CloudValidator = new JwksTokenValidator(
                    new Uri(_App.CloudAuthority),
                    _App.Domain.DomainId
                );
            }
        }

        public AuthenticationApp AuthenticationApp
        {
            get
            {
                return _App;
            }
        }

        /// <summary>
        /// Returns the credentials for the request, or null when every scheme fails; later schemes
        /// run only when earlier ones did not return.
        /// </summary>
        public IUserCredentials Authenticate(IHttpRequest request)
        {
            // Is the user already authenticated ...
            if (request.User != null)
            {
                return request.User;
            }

            // Check if we have an Authorization header ...
            IHttpHeader authHeader = request.Headers["authorization"];
            IHttpHeader userAgentHeader = request.Headers["user-agent"];
            // The x-api-key value is the first API key candidate and takes priority over the token
            // fallback and the client address used below.
            string eventId = request.Headers["x-api-key"]?.Value;
            if (authHeader != null)
            {
                // Divide in 2 parts (method + data) ...
                string[] authInfo = authHeader.Value.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (authInfo.Length == 2 && authInfo[0].Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                {
                    // Check Token is valid ...
                    string sign, payload;
                    // VerifyToken checks the signature and yields the JSON payload, which has the
                    // shape SignAuthentication produces.
                    if (_App.EncryptionService.VerifyToken(authInfo[1], out sign, out payload))
                    {
                        // Check Payload contains user credentials ...
                        var template = new
                        {
                            account = "",
                            sub = "",
                            session = "",
                            iat = 0L,
                            exp = 0L
                        };

                        // Missing properties keep the template defaults, so an absent exp becomes
                        // 0, the Unix epoch, and the expiry check below rejects the token.
                        var obj = JsonConvert.DeserializeAnonymousType(payload, template);

                        UserCredentials user = new UserCredentials(this)
                        {
                            UserAccount = obj.account,
                            UserId = obj.sub,
                            SessionId = obj.session,
                            
                            IssuedAt = DateTimeOffset.FromUnixTimeSeconds(obj.iat).UtcDateTime,
                            ExpiresAt = DateTimeOffset.FromUnixTimeSeconds(obj.exp).UtcDateTime
                        };

                        // An expired token does not fail outright; it falls through to the API key
                        // check.
                        if (user.ExpiresAt > DateTime.UtcNow)
                        {
                            // assign user ...
                            if (request is HttpRequest)
                            {
                                ((HttpRequest)request).User = user;
                            }

                            return user;
                        }
                    }
                    else
                    {
                        // When the Bearer value fails verification and no x-api-key header was
                        // sent, the raw token itself is tried as an API key below.
                        if (eventId == null)
                        {
                            eventId = authInfo[1];
                        }
                    }
                }
                else if (authInfo.Length == 2 && authInfo[0].Equals("Basic", StringComparison.OrdinalIgnoreCase))
                {
                    // Clients whose user agent starts with the fixed prefix get no Basic handling
                    // at all: null is returned at once and the API key check is skipped.
                    if (userAgentHeader != null && userAgentHeader.Value.StartsWith("Belnolia", StringComparison.OrdinalIgnoreCase))
                    {
                        return null;
                    }

                    // Check if we can validate input through Cloud Authority
                    string tpLogin = authInfo[1];
                    UserCredentials cachedCred;
                    // The lock covers only lookup and removal; the cloud exchange below runs
                    // outside it, so two concurrent first logins may both call the validator, and
                    // the later write wins.
                    lock (_CredentialCache)
                    {
                        if (_CredentialCache.TryGetValue(tpLogin, out cachedCred))
                        {
                            // An expired entry is dropped and the request goes on to a fresh
                            // exchange.
                            if (cachedCred.ExpiresAt > DateTime.UtcNow)
                            {
                                // Cached logins are marked session-less on the request, the same
                                // as fresh Basic logins.
                                if (request is HttpRequest)
                                {
                                    ((HttpRequest)request).User = cachedCred;
                                    ((HttpRequest)request).SetSessionLess(true);
                                }
                                return cachedCred;
                            }

                            _CredentialCache.Remove(tpLogin);
                        }
                    }

                    if (_CloudValidator != null)
                    {
                        // Invalid base64 throws FormatException, and this catch swallows it along
                        // with any other error in the block, leaving the request to the API key
                        // check.
                        try
                        {
                            // Decode basic auth
                            byte[] data = Convert.FromBase64String(authInfo[1]);
                            string cred = Encoding.UTF8.GetString(data);
                            int idx = cred.IndexOf(':');
                            // idx > 0 requires a non-empty user name; "ops:1234" gives user "ops"
                            // and password "1234", and because only the first colon splits, later
                            // colons stay in the password.
                            if (idx > 0)
                            {
                                string username = cred.Substring(0, idx);
                                string password = cred.Substring(idx + 1);

                                try
                                {
                                    // The user name is looked up as an account first, then as an
                                    // agent id.
                                    var agent = _App.AdminAccess.GetAgentByAccount(username) ?? _App.AdminAccess.GetAgent(username);
                                    if (agent != null)
                                    {
                                        AuthDocument authDocument = null;
                                        try
                                        {
                                            // The password is sent as a short code together with
                                            // the agent id, and the async call is waited on
                                            // synchronously; a failure is logged and leaves
                                            // authDocument null.
                                            authDocument = _CloudValidator.ExchangeShortCodeAsync(agent.Id, password, CancellationToken.None).GetAwaiter().GetResult();
                                        }
                                        catch (Exception ex)
                                        {
                                            Monitoring.Log(ex);
                                        }

                                        if (authDocument != null && authDocument.access_token != null)
                                        {
                                            try
                                            {
                                                // The exchanged token must validate against the
                                                // authority, and its uid claim must equal the agent
                                                // id; a mismatch throws and is logged below under
                                                // TokenProvider.
                                                ClaimsPrincipal principal = _CloudValidator.ValidateTokenAsync(authDocument.access_token, CancellationToken.None).GetAwaiter().GetResult();
                                                if (principal != null)
                                                {
                                                    Claim uidClaim = principal.Claims.FirstOrDefault(c => c.Type == "uid");
                                                    if (uidClaim == null || uidClaim.Value != agent.Id)
                                                    {
                                                        throw new SecurityException("Token uid does not match Agent.Id");
                                                    }

                                                    Claim iatClaim = principal.Claims.FirstOrDefault(c => c.Type == "iat");
                                                    Claim expClaim = principal.Claims.FirstOrDefault(c => c.Type == "exp");

                                                    // iat and exp are read as Unix seconds, and a
                                                    // missing exp becomes DateTime.MinValue, so such an
                                                    // entry is already expired on its next lookup. A
                                                    // non-numeric claim makes long.Parse throw, which is
                                                    // logged below.
                                                    DateTime issuedAt = iatClaim != null ? DateTimeOffset.FromUnixTimeSeconds(long.Parse(iatClaim.Value)).UtcDateTime : DateTime.MinValue;
                                                    DateTime expiresAt = expClaim != null ? DateTimeOffset.FromUnixTimeSeconds(long.Parse(expClaim.Value)).UtcDateTime : DateTime.MinValue;

                                                    cachedCred = new UserCredentials(this)
                                                    {
                                                        UserAccount = agent.Account,
                                                        UserId = agent.Id,

                                                        IssuedAt = issuedAt,
                                                        ExpiresAt = expiresAt,
                                                    };

                                                    lock (_CredentialCache)
                                                    {
                                                        // Entries are keyed by the encoded credential
                                                        // string, not by user name, so the same user with a
                                                        // different password misses the cache.
                                                        _CredentialCache[tpLogin] = cachedCred;
                                                    }

                                                    // assign user ...
                                                    if (request is HttpRequest)
                                                    {
                                                        ((HttpRequest)request).User = cachedCred;
                                                        ((HttpRequest)request).SetSessionLess(true);
                                                    }

                                                    return cachedCred;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Monitoring.Log(ex, "TokenProvider");
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // API Keys
            var apiKeys = _App.DomainSettings.ApiKeys;
            // API keys are consulted only when the domain settings define them.
            if (apiKeys != null)
            {
                // Retrieve API key form message ...
                if (eventId == null)
                {
                    try
                    {
                        string endPoint = request.ClientChannel.ClientEndPoint.ToString();
                        eventId = request.ClientChannel.ClientEndPoint.AddressFamily.ToString().ToUpperInvariant()
                            .Substring(0, 2) + "@" + endPoint.Substring(0, endPoint.LastIndexOf(':'));
                    }
                    catch
                    {
                    }
                }

                if (eventId != null)
                {
                    // The value the indexer returns serves as both the account and the id of the
                    // resulting user; null means no match.
                    var matchKey = apiKeys[eventId];
                    if (matchKey != null)
                    {
                        // API key users get a one-day expiry counted from now and no session id,
                        // and unlike Basic logins the request is not marked session-less.
                        UserCredentials user = new UserCredentials(this)
                        {
                            UserAccount = matchKey,
                            UserId = matchKey,
                            IssuedAt = DateTime.UtcNow,
                            ExpiresAt = DateTime.UtcNow.AddDays(1)
                        };

                        // assign user ...
                        if (request is HttpRequest)
                        {
                            ((HttpRequest)request).User = user;
                        }

                        return user;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an HTTP status to send, or -1 to let processing continue; a challenge is issued
        /// only when Authenticate left no user on the request.
        /// </summary>
        public int RequestAuthentication(IHttpRequest request)
        {
            if (request.User == null)
            {
                var userAgentHeader = request.Headers["user-agent"];

                if (_CloudValidator != null)
                {
                    // With a cloud validator, every client without the prefixed user agent gets a
                    // Basic challenge whose realm is the domain id, and this takes precedence over
                    // the Bearer challenge.
                    if (userAgentHeader == null || !userAgentHeader.Value.StartsWith("Belnolia", StringComparison.OrdinalIgnoreCase))
                    {
                        string authrequest = $"Basic realm=\"{_App.Domain.DomainId}\"";

                        request.Response.Headers.Set(new HttpHeader("WWW-Authenticate", authrequest));
                        return 401; // unauthorized
                    }
                }

                if (_App.RequireAuthentication)
                {
                    string authrequest = $"Bearer realm=\"{request.Url.Host}\"";
                    // When a session id is present it is added as an extra challenge parameter;
                    // session abc gives Bearer realm="host", session="abc".
                    if (request.SessionID != null)
                    {
                        authrequest += $", session=\"{request.SessionID}\"";
                    }
                    request.Response.Headers.Set(new HttpHeader("WWW-Authenticate", authrequest));
                    return 401; // unauthorized
                }
            }
            return -1; // continue processing 
        }

        /// <summary>
        /// Builds the token that the Bearer branch of Authenticate accepts: sub, account and
        /// session map back to UserId, UserAccount and SessionId, and exp lies 24 hours after iat,
        /// both in Unix seconds.
        /// </summary>
        public string SignAuthentication(IUserCredentials user)
        {
            dynamic payload = new ExpandoObject();

            // The issuer claim holds the executing assembly's version string.
            payload.iss = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            payload.sub = user.UserId;
            payload.account = user.UserAccount;
            payload.session = user.SessionId;

            payload.iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            payload.exp = DateTimeOffset.UtcNow.AddHours(24).ToUnixTimeSeconds();

            return _App.EncryptionService.BuildToken((object)payload);
        }

        /// <summary>
        /// Only a token this service verifies is forwarded: its payload is parsed into a dynamic
        /// JSON object and passed to the object overload. An invalid token yields null without any
        /// network call.
        /// </summary>
        public string RequestCloudAuthentication(string token)
        {
            if (_App.EncryptionService.VerifyToken(token, out string sign, out string payload))
            {
                dynamic obj = JsonConvert.DeserializeObject(payload);
                return RequestCloudAuthentication(obj);
            }
            return null;
        }

        /// <summary>
        /// Re-signs the payload with the second BuildToken argument set to true, then posts it as
        /// the subject token of an OAuth 2.0 token-exchange form.
        /// </summary>
        public string RequestCloudAuthentication(object payload)
        {
            // Sign request
            var JWT = _App.EncryptionService.BuildToken(payload, true);

            // Exchange protocol https://www.rfc-editor.org/rfc/rfc8693#56official-post-request-example 
            using (HttpClient request = new HttpClient())
            {
                FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"grant_type", @"urn:ietf:params:oauth:grant-type:token-exchange" },
                    {"subject_token", JWT },
                    {"subject_token_type", @"urn:ietf:params:oauth:token-type:access_token" },
                });
                // The call blocks on the async post; a non-success status leads to null, while
                // network errors propagate to the caller.
                HttpResponseMessage response = request.PostAsync(@"https://token-exchange.example/dev/oauth/token", form).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    dynamic result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    // access_token is read dynamically from the response JSON and is null when the
                    // field is absent.
                    return result.access_token;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the sub claim of a verified token, or null when verification fails or sub is
        /// missing.
        /// </summary>
        public string ReadIdentity(string token)
        {
            if (_App.EncryptionService.VerifyToken(token, out string sign, out string context))
            {
                dynamic obj = JsonConvert.DeserializeObject(context);
                if (obj.sub != null)
                {
                    return obj.sub;
                }
            }

            return null;
        }
    }
}
