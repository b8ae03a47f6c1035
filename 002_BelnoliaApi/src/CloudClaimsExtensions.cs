using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Belnolia.Api
{
    /// <summary>
    /// Extension methods for extracting Belnolia Cloud identity claims from ClaimsPrincipal.
    /// </summary>
    public static class CloudClaimsExtensions
    {
        /// <summary>
        /// Gets the user ID (OIDC sub claim) from the cloud-authenticated principal.
        /// </summary>
        public static string GetCloudUserId(this ClaimsPrincipal principal)
        {
            // The raw OIDC claim wins over the mapped claim; both hold the same value once mapping
            // has run.
            return principal?.FindFirst("sub")?.Value
                ?? principal?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
        }

        /// <summary>
        /// Gets the email address.
        /// </summary>
        public static string GetCloudEmail(this ClaimsPrincipal principal)
        {
            return principal?.FindFirst("email")?.Value
                ?? principal?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")?.Value;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public static string GetCloudFullName(this ClaimsPrincipal principal)
        {
            var name = principal?.FindFirst("name")?.Value;
            if (!string.IsNullOrEmpty(name)) return name;
            var given = principal?.FindFirst("given_name")?.Value;
            var family = principal?.FindFirst("family_name")?.Value;
            if (!string.IsNullOrEmpty(given) || !string.IsNullOrEmpty(family))
                return (given + " " + family).Trim();
            // Falls back to the mapped name claim, then to whatever the identity reports as Name.
            return principal?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value
                ?? principal?.Identity?.Name;
        }

        /// <summary>
        /// Gets the OIDC roles.
        /// </summary>
        public static IEnumerable<string> GetCloudRoles(this ClaimsPrincipal principal)
        {
            if (principal == null) return Enumerable.Empty<string>();
            // Union already removes duplicates, but exact-case only; role checks below compare
            // ignoring case.
            return principal.FindAll("roles").Select(c => c.Value)
                .Union(principal.FindAll("http://schemas.microsoft.com/ws/2008/06/identity/claims/role").Select(c => c.Value))
                .Distinct();
        }

        /// <summary>
        /// Checks if the principal has a specific role.
        /// </summary>
        public static bool HasCloudRole(this ClaimsPrincipal principal, string role)
        {
            // A null principal yields no roles, so this returns false rather than throwing.
            return principal.GetCloudRoles().Contains(role, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if the principal has any of the specified roles.
        /// </summary>
        public static bool HasAnyCloudRole(this ClaimsPrincipal principal, params string[] roles)
        {
            var userRoles = new HashSet<string>(principal.GetCloudRoles(), StringComparer.OrdinalIgnoreCase);
            // An empty roles list returns false, since no role can match.
            return roles.Any(r => userRoles.Contains(r));
        }

        /// <summary>
        /// Checks if the principal was authenticated via Belnolia Cloud.
        /// </summary>
        public static bool IsCloudAuthenticated(this ClaimsPrincipal principal)
        {
            return principal?.FindFirst("auth_source")?.Value == "cloud";
        }

        /// <summary>
        /// Gets the authentication context class reference.
        /// Returns the ACR string (e.g. "1", "2", "3") or null.
        /// </summary>
        public static string GetAcr(this ClaimsPrincipal principal)
        {
            return principal?.FindFirst("acr")?.Value;
        }

        /// <summary>
        /// Gets the authentication method references.
        /// </summary>
        public static IEnumerable<string> GetAmr(this ClaimsPrincipal principal)
        {
            return principal?.FindAll("amr").Select(c => c.Value) ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Gets the time of authentication as a DateTimeOffset (Unix epoch seconds converted).
        /// </summary>
        public static DateTimeOffset? GetAuthTime(this ClaimsPrincipal principal)
        {
            var val = principal?.FindFirst("auth_time")?.Value;
            if (string.IsNullOrEmpty(val)) return null;
            long secs;
            // auth_time is Unix seconds, e.g. 1700000000 becomes 2023-11-14 22:13:20 UTC; a
            // non-numeric value gives null.
            if (long.TryParse(val, out secs))
                return DateTimeOffset.FromUnixTimeSeconds(secs);
            return null;
        }

        /// <summary>
        /// Gets the OAuth scope string (space-separated).
        /// </summary>
        public static string GetScope(this ClaimsPrincipal principal)
        {
            return principal?.FindFirst("scope")?.Value;
        }

        /// <summary>
        /// Checks if the principal has a specific OAuth scope.
        /// </summary>
        public static bool HasScope(this ClaimsPrincipal principal, string scope)
        {
            // Scopes are split on single spaces only; doubled spaces produce empty entries that
            // never match a real scope.
            var scopes = principal.GetScope()?.Split(' ') ?? Array.Empty<string>();
            return scopes.Contains(scope, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the local user ID claim.
        /// </summary>
        public static string GetLocalUserId(this ClaimsPrincipal principal)
        {
            return principal?.FindFirst("local_user_id")?.Value;
        }

        /// <summary>
        /// Gets the instance ID claim.
        /// </summary>
        public static string GetInstanceId(this ClaimsPrincipal principal)
        {
            return principal?.FindFirst("instance_id")?.Value;
        }
    }
}
