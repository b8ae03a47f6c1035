/*
 * Validates RSA-signed JWTs against keys from a JWKS document under a base URI, and exchanges a
 * one-time code for tokens at the same base. ValidateTokenAsync reads the token's kid unverified
 * and asks GetValidSigningKeysAsync for cached keys, downloading them through DownloadJwksAsync
 * when the cache is missing, expired or lacks that kid. It then lets JwtSecurityTokenHandler check
 * signature, lifetime and audience, and compares the issuer's scheme, host and port with the base
 * URI. Keys live in an immutable JwksCacheEntry held in a volatile field, and a one-slot semaphore
 * allows only one download at a time.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Belnolia.Applications.Security
{
    public sealed class JwksTokenValidator
    {
        private readonly HttpClient _httpClient;
        private readonly Uri _baseUri;
        private readonly Uri _jwksUri;
        private readonly Uri _tokenUri;

        private readonly string _expectedAudience;
        private readonly TimeSpan _jwksCacheDuration;
        private readonly TimeSpan _clockSkew;
        /// <summary>
        /// Allows one JWKS download at a time; it is released in GetValidSigningKeysAsync's
        /// finally.
        /// </summary>
        private readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Readers take this reference without the lock. Volatile makes a newly published entry
        /// visible to them, and because entries are never modified, swapping the reference replaces
        /// keys and expiry together.
        /// </summary>
        private volatile JwksCacheEntry _cache;

        public JwksTokenValidator(Uri baseUri, string expectedAudience = null, TimeSpan? jwksCacheDuration = null, TimeSpan? clockSkew = null)
        {
            if (!baseUri.IsAbsoluteUri)
                throw new ArgumentException("JWKS URI must be absolute.", nameof(baseUri));
             _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(30);

            _expectedAudience = expectedAudience ?? new Uri(baseUri, "/").ToString().TrimEnd('/');
            _baseUri = baseUri;
            _jwksUri = new Uri(baseUri.ToString().TrimEnd('/') + "/.well-known/jwks.json");
            _tokenUri = new Uri(baseUri.ToString().TrimEnd('/') + "/oauth/token");
            _jwksCacheDuration = jwksCacheDuration ?? TimeSpan.FromHours(1);
            _clockSkew = clockSkew ?? TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Posts the code as a form to the token endpoint, identifying this instance by the
        /// expected audience. A non-success status throws HttpRequestException, and the JSON body
        /// is mapped onto AuthDocument without validating the tokens in it.
        /// </summary>
        public async Task<AuthDocument> ExchangeShortCodeAsync(
            string userId,
            string code,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _tokenUri))
            {
                request.Content = new FormUrlEncodedContent(new[] {
            new KeyValuePair<string, string>("grant_type", "urn:custom:local_access_code"),
            new KeyValuePair<string, string>("instance_id", _expectedAudience),
            new KeyValuePair<string, string>("local_user_id", userId),
            new KeyValuePair<string, string>("code", code)
        });

                using (HttpResponseMessage response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                 
                     return JsonConvert.DeserializeObject<AuthDocument>(json);
                    
                }
            }
        }

        /// <summary>
        /// Returns the principal only when signature, expiry, audience, algorithm and issuer all
        /// pass. Parse and validation failures surface as SecurityTokenException or a subtype, a
        /// blank jwt throws ArgumentNullException, and JWKS download errors propagate as thrown.
        /// </summary>
        public async Task<ClaimsPrincipal> ValidateTokenAsync(string jwt, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(jwt))
                throw new ArgumentNullException(nameof(jwt));

            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            JwtSecurityToken unverifiedJwt;

            try
            {
                // Parses without checking the signature, only to learn which key id to look up.
                unverifiedJwt = handler.ReadJwtToken(jwt);
            }
            catch (Exception ex)
            {
                throw new SecurityTokenException("Unable to parse JWT.", ex);
            }

            string kid = unverifiedJwt.Header.ContainsKey("kid")
                ? Convert.ToString(unverifiedJwt.Header["kid"], System.Globalization.CultureInfo.InvariantCulture)
                : null;

            if (string.IsNullOrWhiteSpace(kid))
                throw new SecurityTokenException("JWT header 'kid' is required.");

            JwksCacheEntry cache = await GetValidSigningKeysAsync(forceRefresh: false, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // A kid missing from the cache forces exactly one download, so keys rotated in since
            // the last fetch are picked up; if the kid is still absent, the token is rejected.
            if (!cache.KeysByKid.ContainsKey(kid))
            {
                // Force one refresh to handle key rotation.
                cache = await GetValidSigningKeysAsync(forceRefresh: true, cancellationToken: cancellationToken)
                    .ConfigureAwait(false);

                if (!cache.KeysByKid.ContainsKey(kid))
                    throw new SecurityTokenException("Unknown signing key id (kid).");
            }

            // Every cached key is offered to the handler, not just the one for kid. With the
            // default 30-second skew, a token whose exp passed 20 seconds ago still validates,
            // while one 40 seconds past does not.
            TokenValidationParameters validationParameters = new TokenValidationParameters
            {
                RequireSignedTokens = true,
                RequireExpirationTime = true,
                ValidateLifetime = true,
                ClockSkew = _clockSkew,
                ValidateIssuerSigningKey = true,
                IssuerSigningKeys = cache.KeysByKid.Values,
                ValidateIssuer = false,              // we validate issuer manually below
                ValidateAudience = true,
                ValidAudience = _expectedAudience,
                ValidAlgorithms = new[] { "RS256", "RS384", "RS512" }
            };

            System.Security.Claims.ClaimsPrincipal principal;
            SecurityToken validatedToken;

            try
            {
                principal = handler.ValidateToken(jwt, validationParameters, out validatedToken);
            }
            catch (Exception ex)
            {
                throw new SecurityTokenException("JWT validation failed.", ex);
            }

            JwtSecurityToken jwtToken = validatedToken as JwtSecurityToken;

            if (jwtToken == null)
                throw new SecurityTokenException("Validated token is not a JWT.");
            if (string.IsNullOrWhiteSpace(jwtToken.Header.Kid))
                throw new SecurityTokenException("Validated JWT is missing 'kid'.");

          
            if (!IssuerMatches(_baseUri, jwtToken.Issuer))
                throw new SecurityTokenInvalidIssuerException("Issuer does not match expected scheme/host.");

            return principal;
        }

        /// <summary>
        /// Double-checked cache read: a still-valid entry is returned without the lock. Otherwise
        /// callers queue on the semaphore and check again, so those that waited behind a download
        /// reuse its result. With forceRefresh, every caller downloads in turn.
        /// </summary>
        private async Task<JwksCacheEntry> GetValidSigningKeysAsync(bool forceRefresh, CancellationToken cancellationToken)
        {
            JwksCacheEntry cache = _cache;
            DateTimeOffset nowUtc = DateTimeOffset.UtcNow;

            if (!forceRefresh && cache != null && cache.ExpiresAtUtc > nowUtc)
                return cache;

            // The wait sits outside the try, so a cancelled wait, which holds no slot, never
            // reaches Release.
            await _refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                cache = _cache;
                nowUtc = DateTimeOffset.UtcNow;

                if (!forceRefresh && cache != null && cache.ExpiresAtUtc > nowUtc)
                    return cache;

                JwksCacheEntry freshCache = await DownloadJwksAsync(cancellationToken).ConfigureAwait(false);
                // Published only after a successful download; if DownloadJwksAsync throws, the
                // previous entry stays in place.
                _cache = freshCache;

                return freshCache;
            }
            finally
            {
                _refreshLock.Release();
            }
        }

        /// <summary>
        /// Keeps only entries that have a kid, kty RSA, use absent or sig, alg absent or
        /// RS256/RS384/RS512, and non-blank n and e. A missing or empty keys array, or no entry
        /// surviving these checks, throws SecurityTokenException.
        /// </summary>
        private async Task<JwksCacheEntry> DownloadJwksAsync(CancellationToken cancellationToken)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, _jwksUri))
            using (HttpResponseMessage response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject root = JObject.Parse(json);
                JArray keys = root["keys"] as JArray;

                if (keys == null || keys.Count == 0)
                    throw new SecurityTokenException("JWKS does not contain any keys.");

                Dictionary<string, SecurityKey> keysByKid = new Dictionary<string, SecurityKey>(StringComparer.Ordinal);

                foreach (JObject key in keys.OfType<JObject>())
                {
                    string kty = (string)key["kty"];
                    string kid = (string)key["kid"];
                    string use = (string)key["use"];
                    string alg = (string)key["alg"];

                    // Only accept RSA signing keys intended for verification.
                    if (string.IsNullOrWhiteSpace(kid))
                        continue;

                    if (!string.Equals(kty, "RSA", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (!string.IsNullOrEmpty(use) && !string.Equals(use, "sig", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (!string.IsNullOrEmpty(alg) &&
                        !string.Equals(alg, "RS256", StringComparison.Ordinal) &&
                        !string.Equals(alg, "RS384", StringComparison.Ordinal) &&
                        !string.Equals(alg, "RS512", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    string n = (string)key["n"];
                    string e = (string)key["e"];

                    if (string.IsNullOrWhiteSpace(n) || string.IsNullOrWhiteSpace(e))
                        continue;

                    RsaSecurityKey rsaKey = CreateRsaSecurityKey(n, e, kid);
                    // A repeated kid overwrites the earlier key, so the last one in the document
                    // wins.
                    keysByKid[kid] = rsaKey;
                }

                if (keysByKid.Count == 0)
                    throw new SecurityTokenException("No usable RSA signing keys found in JWKS.");

                // Expiry is counted from the end of this download, one hour later by default.
                return new JwksCacheEntry(keysByKid, DateTimeOffset.UtcNow.Add(_jwksCacheDuration));
            }
        }

        /// <summary>
        /// Decodes the base64url modulus and exponent into RSA parameters and tags the key with kid
        /// so it can be matched to a token header.
        /// </summary>
        private static RsaSecurityKey CreateRsaSecurityKey(string modulusBase64Url, string exponentBase64Url, string kid)
        {
            RSAParameters parameters = new RSAParameters
            {
                Modulus = Base64UrlEncoder.DecodeBytes(modulusBase64Url),
                Exponent = Base64UrlEncoder.DecodeBytes(exponentBase64Url)
            };

            RsaSecurityKey rsaSecurityKey = new RsaSecurityKey(parameters)
            {
                KeyId = kid
            };

            return rsaSecurityKey;
        }

        private static bool IssuerMatches(Uri expectedIssuerUri, string actualIssuer)
        {
            if (string.IsNullOrWhiteSpace(actualIssuer))
                return false;
             
            if (!Uri.TryCreate(actualIssuer, UriKind.Absolute, out Uri actualIssuerUri))
                return false;

            if (!string.Equals(expectedIssuerUri.Scheme, actualIssuerUri.Scheme, StringComparison.OrdinalIgnoreCase))
                return false;
            if (!string.Equals(expectedIssuerUri.Host, actualIssuerUri.Host, StringComparison.OrdinalIgnoreCase))
                return false;

            int expectedPort = GetNormalizedPort(expectedIssuerUri);
            int actualPort = GetNormalizedPort(actualIssuerUri);

            if (expectedPort != actualPort)
                return false; 

             return true;
        }

        /// <summary>
        /// An explicit port is returned as is; a default one maps to 443 for https and 80 for http,
        /// and any other scheme returns Uri.Port unchanged.
        /// </summary>
        private static int GetNormalizedPort(Uri uri)
        {
            if (!uri.IsDefaultPort)
                return uri.Port;

            if (string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                return 443;
            if (string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
                return 80;

            return uri.Port;
        }

        /// <summary>
        /// Immutable snapshot of parsed keys and their expiry; the constructor rejects a null
        /// dictionary.
        /// </summary>
        private sealed class JwksCacheEntry
        {
            public JwksCacheEntry(IReadOnlyDictionary<string, SecurityKey> keysByKid, DateTimeOffset expiresAtUtc)
            {
                KeysByKid = keysByKid ?? throw new ArgumentNullException(nameof(keysByKid));
                ExpiresAtUtc = expiresAtUtc;
            }

            public IReadOnlyDictionary<string, SecurityKey> KeysByKid { get; private set; }
            public DateTimeOffset ExpiresAtUtc { get; private set; }
        }
    }
}
