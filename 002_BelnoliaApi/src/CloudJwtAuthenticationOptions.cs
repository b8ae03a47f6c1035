namespace Belnolia.Api
{
    using System;
    using System.Collections.Generic;
    using System.Security.Claims;

    /// <summary>
    /// Configuration options for Cloud JWT authentication middleware
    /// Used for validating tokens issued by the cloud identity provider
    /// </summary>
    public class CloudJwtAuthenticationOptions
    {
        /// <summary>
        /// Cloud identity authority
        /// Used to discover JWKS endpoint for RS256 signature validation
        /// </summary>
        public string Authority { get; set; }

        /// <summary>
        /// Expected audience (resource identifier) - must match token 'aud' claim
        /// </summary>
        public string Audience { get; set; }

        /// <summary>
        /// List of accepted audiences (JWT validation will accept any of these)
        /// </summary>
        public IEnumerable<string> ValidAudiences { get; set; }

        /// <summary>
        /// Refresh interval for JWKS discovery document (in minutes)
        /// </summary>
        public TimeSpan AutomaticRefreshInterval { get; set; } = TimeSpan.FromMinutes(60);

        /// <summary>
        /// Refresh interval for JWKS keys (in minutes)
        /// </summary>
        public TimeSpan RefreshInterval { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Clock skew tolerance for token validation
        /// </summary>
        public TimeSpan ClockSkew { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// If true and JWT validation fails, middleware will pass the request through
        /// so that downstream authentication (e.g., BelnoliaAuthorizeAttribute) can try
        /// other authentication schemes (like user/password). If false, requests with
        /// invalid Bearer JWT tokens are rejected immediately with 401.
        /// </summary>
        public bool PassThroughOnFailure { get; set; } = true;

        /// <summary>
        /// Event called when token validation fails
        /// </summary>
        public Action<string, Exception> OnError { get; set; }

        /// <summary>
        /// Event called when token is validated successfully
        /// </summary>
        public Action<ClaimsPrincipal> OnTokenValidated { get; set; }
    }
}
