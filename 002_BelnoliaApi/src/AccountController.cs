namespace Belnolia.Api
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.Caching;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Description;

    /// <summary>
    /// Account controller for current user info (supports both local and cloud JWT tokens)
    /// Route: /core/account/
    /// </summary>
    [RoutePrefix("core/account")]
    public class AccountController : ApiController, IApiInterface
    {
        /// <summary>
        /// Gets current user's full name and username
        /// Returns cloud user info if cloud JWT, otherwise local user info
        /// </summary>
        [Route("")]
        [BelnoliaAuthorize]
        [ResponseType(typeof(string))]
        public async Task<HttpResponseMessage> Get()
        {
            // Local and cloud identities both arrive as a ClaimsPrincipal here; a cloud name claim
            // wins, then the userinfo lookup, then local claims.
            var principal = User as ClaimsPrincipal;
            string fullName = null;

            // Check if this is a cloud principal
            if (principal.IsCloudAuthenticated())
            {
                // Cloud JWT - use cloud claims
                fullName = principal.GetCloudFullName();

                // Optionally try to get richer info from UserInfo endpoint
                if (string.IsNullOrEmpty(fullName))
                {
                    // The provider is contacted only when the token carries no full-name claim; a
                    // failed call yields null and falls to local claims.
                    var cloudInfo = await GetCloudUserInfoAsync();
                    fullName = cloudInfo?.Name;
                }
            }
            
            // Also reached for cloud users whose name is still empty, so every principal ends on
            // the same fallback chain.
            if (string.IsNullOrEmpty(fullName))
            {
                // Local user/ password or fallback
                fullName = principal?.GetFullName()
                    ?? principal?.Identity?.Name;
            }

            var response = new HttpResponseMessage(HttpStatusCode.OK);
            // Always 200 with plain text; "Unknown" is returned rather than an empty body when no
            // name source has a value.
            response.Content = new StringContent(fullName ?? "Unknown");
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return response;
        }

        /// <summary>
        /// Gets detailed user profile - supports both cloud and local tokens
        /// For cloud tokens, enriches profile with /userinfo endpoint data
        /// </summary>
        [Route("profile")]
        [BelnoliaAuthorize]
        [ResponseType(typeof(UserProfile))]
        public async Task<IHttpActionResult> GetProfile()
        {
            var principal = User as ClaimsPrincipal;
            bool isCloud = principal.IsCloudAuthenticated();

            // For cloud tokens, enrich with UserInfo endpoint data
            CloudUserInfoResponse cloudInfo = null;
            if (isCloud)
            {
                // Each profile request for a cloud token may trigger a remote call; the service
                // cache absorbs repeats of the same token.
                cloudInfo = await GetCloudUserInfoAsync();
            }

            // Helper: get claim value, checking cloud (short) claim first, then schema (long) name
            string GetClaimValue(string cloudType, string fallbackType = null)
            {
                // The short claim name wins; the long schema name is read only when the short one
                // is missing or empty.
                var value = principal?.FindFirst(cloudType)?.Value;
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(fallbackType))
                    value = principal?.FindFirst(fallbackType)?.Value;
                return value;
            }

            // Build profile from claims (UserInfo data takes precedence if available)
            var profile = new UserProfile
            {
                // Core identity — checks cloud ("sub") first, then schema (long) name
                UserId = GetClaimValue("sub", ClaimTypes.NameIdentifier),
                Email = cloudInfo?.Email ?? GetClaimValue("email", ClaimTypes.Email),
                EmailVerified = cloudInfo?.EmailVerified ?? GetClaimBool(principal, "email_verified"),

                // Profile information
                Name = cloudInfo?.Name ?? GetClaimValue("name", ClaimTypes.Name) ?? principal?.Identity?.Name,
                GivenName = cloudInfo?.GivenName ?? GetClaimValue("given_name", ClaimTypes.GivenName),
                FamilyName = cloudInfo?.FamilyName ?? GetClaimValue("family_name", ClaimTypes.Surname),
                PreferredUsername = cloudInfo?.PreferredUsername ?? GetClaimValue("preferred_username") ?? cloudInfo?.Email ?? GetClaimValue("email", ClaimTypes.Email) ?? cloudInfo?.Name ?? GetClaimValue("name", ClaimTypes.Name) ?? principal?.Identity?.Name,
                PhoneNumber = cloudInfo?.PhoneNumber ?? GetClaimValue("phone_number"),
                PhoneNumberVerified = cloudInfo?.PhoneNumberVerified ?? GetClaimBool(principal, "phone_number_verified"),

                // Locale and timezone
                Locale = cloudInfo?.Locale ?? GetClaimValue("locale"),
                Zoneinfo = cloudInfo?.Zoneinfo ?? GetClaimValue("zoneinfo"),

                // Authorization information (schema roles is multi-valued — collect all)
                Roles = principal?.FindAll("roles").Select(c => c.Value)
                    .Union(principal?.FindAll(ClaimTypes.Role)?.Select(c => c.Value) ?? Enumerable.Empty<string>())
                    .Distinct()
                    .ToArray() ?? Array.Empty<string>(),
                Scope = GetClaimValue("scope"),

                // Authentication source
                AuthSource = isCloud ? "cloud" : "internal",

                // OIDC claims - preserve authentication context
                Acr = GetClaimValue("acr"),
                Amr = principal?.FindAll("amr")
                    .Select(c => c.Value)
                    .ToArray() ?? Array.Empty<string>(),
                AuthTime = principal.GetAuthTime()?.ToUnixTimeSeconds(),

                // Instance/context identifiers - preserve for debugging and session tracking
                InstanceId = GetClaimValue("instance_id"),
                LocalUserId = GetClaimValue("local_user_id"),
                Issuer = GetClaimValue("iss"),
                Audience = GetClaimValue("aud"),

                // Token timing - preserve for debugging
                IssuedAt = GetClaimLong(principal, "iat"),
                ExpiresAt = GetClaimLong(principal, "exp"),
                UpdatedAt = cloudInfo?.UpdatedAt ?? GetClaimLong(principal, "updated_at"),

                // Domain
                Domain = GetClaimValue("http://www.belnolia.net/api/claims/domain")
            };
            // Every field is nullable, so fields absent from both the userinfo data and the claims
            // serialize as null rather than failing.
            return Ok(profile);
        }

        /// <summary>
        /// Get raw claims from token (for debugging)
        /// </summary>
        [Route("claims")]
        [BelnoliaAuthorize]
        public IHttpActionResult GetClaims()
        {
            var principal = User as ClaimsPrincipal;
            if (principal == null)
            {
                return Ok(new object[0]);
            }

            // Returns every claim with its issuer, not only the fields exposed by the profile.
            var claims = principal.Claims.Select(c => new
            {
                Type = c.Type,
                Value = c.Value,
                Issuer = c.Issuer
            });

            return Ok(claims);
        }

        private async Task<CloudUserInfoResponse> GetCloudUserInfoAsync()
        {
            // Extract token from Authorization header
            var accessToken = this.Request.Headers.Authorization?.Parameter;
            // Without a bearer parameter no lookup is attempted, so callers must treat null as "no
            // extra info".
            if (string.IsNullOrEmpty(accessToken))
            {
                return null;
            }

            // Get authority from principal claims
            var principal = User as ClaimsPrincipal;
            var authority = principal?.FindFirst("iss")?.Value;
            if (string.IsNullOrEmpty(authority))
            {
                return null;
            }

            // Call UserInfo endpoint
            return await CloudUserInfoService.GetUserInfoAsync(authority, accessToken);
        }

        private static bool? GetClaimBool(ClaimsPrincipal principal, string claimType)
        {
            var value = principal?.FindFirst(claimType)?.Value;
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // Accepts only the boolean words; "1", "yes" or other text give null instead of false.
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            // Handle "true"/"false" string values
            if (value.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (value.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return null;
        }

        private static long? GetClaimLong(ClaimsPrincipal principal, string claimType)
        {
            var value = principal?.FindFirst(claimType)?.Value;
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // Integer seconds only; a fractional value such as "1700000000.5" parses to null.
            if (long.TryParse(value, out long result))
            {
                return result;
            }
            return null;
        }
    }
}
