/*
 * Validates Bearer JWTs from the configured OIDC authority for each request that has no
 * authenticated user yet. The token's unchecked issuer must match the authority's host and scheme.
 * It is then checked for issuer, audience, lifetime and signature against keys from the
 * authority's discovery document. Passing tokens are tagged with an auth_source=cloud claim and
 * given WS-style claim copies, then become the request user. The constructor builds the
 * configuration manager and validation parameters once, and every request shares them. A failed
 * token ends the request with 401 unless PassThroughOnFailure is set.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;

namespace Belnolia.Api
{
    /// <summary>
    /// OWIN middleware that validates Belnolia Cloud JWT Bearer tokens
    /// against the signing keys published by the configured OIDC authority.
    /// </summary>
    public class CloudJwtAuthenticationMiddleware : OwinMiddleware
    {
        /// <summary>
        /// Read on every request for the error and validated callbacks and for the pass-through
        /// switch.
        /// </summary>
        private readonly CloudJwtAuthenticationOptions _options;
        /// <summary>
        /// Caches the discovery document and its signing keys. The signature-retry path forces a
        /// refresh of it.
        /// </summary>
        private readonly ConfigurationManager<OpenIdConnectConfiguration> _configManager;
        private readonly JwtSecurityTokenHandler _tokenHandler;
        /// <summary>
        /// Built once; its IssuerSigningKeyResolver points at ResolveSigningKeys, so every
        /// validation pulls keys through _configManager.
        /// </summary>
        private readonly TokenValidationParameters _validationParameters;

        public CloudJwtAuthenticationMiddleware(OwinMiddleware next, CloudJwtAuthenticationOptions options)
            : base(next)
        {
            // Authority is dereferenced right below, so options must also carry a non-null
            // Authority or construction fails.
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _tokenHandler = new JwtSecurityTokenHandler();

            // Configure OIDC configuration manager for JWKS discovery
            var openIdConfigEndpoint = options.Authority.TrimEnd('/') + "/.well-known/openid-configuration";
            _configManager = new ConfigurationManager<OpenIdConnectConfiguration>(
                openIdConfigEndpoint,
                new OpenIdConnectConfigurationRetriever(),
                new HttpDocumentRetriever()
                {
                    RequireHttps = options.Authority.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                })
            {
                AutomaticRefreshInterval = options.AutomaticRefreshInterval,
                RefreshInterval = options.RefreshInterval
            };

            // Build token validation parameters
            var validAudiences = new List<string>();
            // Audience and ValidAudiences are merged, e.g. "api" plus ["web"] gives ["api","web"];
            // when both are empty, ValidateAudience becomes false and any aud value passes.
            if (!string.IsNullOrEmpty(options.Audience))
                validAudiences.Add(options.Audience);
            if (options.ValidAudiences != null)
                validAudiences.AddRange(options.ValidAudiences);

            // The authority is accepted as issuer with and without a trailing slash.
            _validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuers = new[] { options.Authority.TrimEnd('/'), options.Authority.TrimEnd('/') + "/" },
                ValidateAudience = validAudiences.Any(),
                ValidAudiences = validAudiences,
                ValidateLifetime = true,
                ClockSkew = options.ClockSkew,
                ValidateIssuerSigningKey = true,
                IssuerSigningKeyResolver = ResolveSigningKeys
            };
        }

        /// <summary>
        /// Resolves RSA public keys from the OIDC JWKS endpoint.
        /// </summary>
        private IEnumerable<SecurityKey> ResolveSigningKeys(
            string token, SecurityToken securityToken, string kid, TokenValidationParameters parameters)
        {
            // The resolver delegate is synchronous, so the async fetch is blocked on here. All
            // cached signing keys are returned and kid is not used to filter them.
            try
            {
                var config = _configManager.GetConfigurationAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                return config.SigningKeys;
            }
            catch (Exception ex)
            {
                // Returning no keys makes the following signature check fail, instead of letting
                // the fetch exception escape from the resolver.
                _options.OnError?.Invoke("Failed to retrieve JWKS", ex);
                return Enumerable.Empty<SecurityKey>();
            }
        }

        public override async Task Invoke(IOwinContext context)
        {
            // Skip if already authenticated by an earlier middleware
            if (context.Authentication.User?.Identity?.IsAuthenticated == true)
            {
                // A user set by an earlier middleware is left as is and no token is read.
                await Next.Invoke(context);
                return;
            }

            // Extract bearer token
            var token = GetBearerToken(context.Request);
            // Without a Bearer header the request continues unauthenticated; only a present but
            // rejected token can cause the 401 below.
            if (!string.IsNullOrEmpty(token))
            {
                var principal = await ValidateTokenAsync(token);
                if (principal != null)
                {
                    // Both the OWIN authentication user and the request user are set, so later
                    // components reading either see the same principal.
                    context.Authentication.User = principal;
                    context.Request.User = principal;
                    _options.OnTokenValidated?.Invoke(principal);
                }
                else if (!_options.PassThroughOnFailure)
                {
                    // Returning without calling Next stops the pipeline, so no later middleware or
                    // controller runs for this request.
                    context.Response.StatusCode = 401;
                    context.Response.Headers.Add("WWW-Authenticate", new[] { "Bearer realm=\"api\", error=\"invalid_token\"" });
                    return;
                }
            }

            await Next.Invoke(context);
        }

        /// <summary>
        /// Extracts the Bearer token from the Authorization header.
        /// </summary>
        private string GetBearerToken(IOwinRequest request)
        {
            var authHeader = request.Headers.Get("Authorization");
            if (string.IsNullOrEmpty(authHeader))
                return null;

            // "Bearer " is 7 characters and matched case-insensitively, e.g. "bearer abc " yields
            // "abc".
            if (authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return authHeader.Substring(7).Trim();

            return null;
        }

        /// <summary>
        /// Validates a JWT token against the OIDC configuration.
        /// Returns null if validation fails.
        /// </summary>
        private async Task<ClaimsPrincipal> ValidateTokenAsync(string token)
        {
            try
            {
                // Quick check: is this even a JWT? (3 dot-separated segments)
                if (token.Count(c => c == '.') != 2)
                    return null;

                // Decode without validation to check the issuer
                var jwt = _tokenHandler.ReadJwtToken(token);
                var issuer = jwt.Issuer;

                // Only handle tokens from our configured Belnolia Cloud authority
                if (string.IsNullOrEmpty(issuer) ||
                    !new Uri(issuer).Host.Equals(new Uri(_options.Authority).Host, StringComparison.OrdinalIgnoreCase) ||
                    !new Uri(issuer).Scheme.Equals(new Uri(_options.Authority).Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    // A null result leads to the 401 in Invoke unless pass-through is enabled.
                    return null;
                }

                // Validate the token with JWKS-based RS256 and claims
                var result = _tokenHandler.ValidateToken(
                    token, _validationParameters, out SecurityToken validatedToken);

                // Tag the identity with a Belnolia Cloud marker + map OIDC claims to CR conventions
                var identity = result.Identity as ClaimsIdentity;
                if (identity != null)
                {
                    // Added only after validation succeeds. IsCloudAuthenticated checks this claim
                    // when BelnoliaAuthorizeAttribute applies RequireCloudAuth, MinimumAcr and
                    // CloudRoles.
                    identity.AddClaim(new Claim("auth_source", "cloud"));
                    MapClaimsForCompatibility(identity);
                }

                // ValidateToken returns a ClaimsPrincipal whose identity was changed in place
                // above.
                return result;
            }
            catch (SecurityTokenExpiredException ex)
            {
                // Expiry is reported separately so the OnError callback can tell it apart from
                // other rejections.
                _options.OnError?.Invoke("Cloud token expired", ex);
                return null;
            }
            catch (SecurityTokenInvalidSignatureException)
            {
                // Key rotation may have happened — request a config refresh and retry once
                try
                {
                    // The refresh request lets the retry's resolver call pick up keys the
                    // authority has rotated; only one retry is made.
                    _configManager.RequestRefresh();
                    var retried = _tokenHandler.ValidateToken(token, _validationParameters, out SecurityToken validatedToken);
                    var retriedIdentity = retried.Identity as ClaimsIdentity;
                    if (retriedIdentity != null)
                    {
                        // The tagging and mapping here must stay in step with the success path
                        // above, or retried tokens would lack the cloud marker.
                        retriedIdentity.AddClaim(new Claim("auth_source", "cloud"));
                        MapClaimsForCompatibility(retriedIdentity);
                    }
                    return retried;
                }
                catch (Exception ex2)
                {
                    // Failure after the retry, including any other validation error it throws, is
                    // reported and yields null.
                    _options.OnError?.Invoke("Cloud token signature invalid after key refresh", ex2);
                    return null;
                }
            }
            catch (SecurityTokenInvalidAudienceException ex)
            {
                // An audience mismatch can only occur when at least one audience is configured.
                _options.OnError?.Invoke("Cloud token audience mismatch", ex);
                return null;
            }
            catch (SecurityTokenInvalidIssuerException ex)
            {
                _options.OnError?.Invoke("Cloud token issuer mismatch", ex);
                return null;
            }
            catch (Exception)
            {
                // Not a valid Belnolia Cloud JWT, or malformed — let CR handle it
                return null;
            }
        }

        /// <summary>
        /// Maps standard OIDC claims to the WS-Addressing claim URIs that CR/ASP.NET Identity expects.
        /// </summary>
        private void MapClaimsForCompatibility(ClaimsIdentity identity)
        {
            // sub → NameIdentifier
            var sub = identity.FindFirst("sub")?.Value;
            // Each mapping adds a claim only when the target type is absent, so a token that
            // already carries the WS-style claim keeps its own value.
            if (!string.IsNullOrEmpty(sub) && identity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier") == null)
                identity.AddClaim(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", sub));

            // email → email address claim
            var email = identity.FindFirst("email")?.Value;
            if (!string.IsNullOrEmpty(email) && identity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress") == null)
                identity.AddClaim(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", email));

            // name / given_name+family_name → display name
            if (identity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name") == null)
            {
                // Falls back to given and family name, e.g. "Ana" and missing gives "Ana"; both
                // missing gives "", and then no name claim is added.
                var displayName = identity.FindFirst("name")?.Value;
                if (string.IsNullOrEmpty(displayName))
                {
                    var given = identity.FindFirst("given_name")?.Value ?? "";
                    var family = identity.FindFirst("family_name")?.Value ?? "";
                    displayName = (given + " " + family).Trim();
                }
                if (!string.IsNullOrEmpty(displayName))
                    identity.AddClaim(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", displayName));
            }
            // roles → ASP.NET Identity role claim
            foreach (var roleClaim in identity.FindAll("roles").ToList())
            {
                // FindAll is copied with ToList because AddClaim changes the identity's claims
                // during the loop. The value check keeps each role from being added twice.
                if (identity.FindAll("http://schemas.microsoft.com/ws/2008/06/identity/claims/role").All(c => c.Value != roleClaim.Value))
                    identity.AddClaim(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", roleClaim.Value));
            }
        }
    }
}
