namespace Belnolia.Api
{
    /// <summary>
    /// User profile information extracted from JWT claims
    /// Supports both internal and cloud JWT identity chains
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// User unique identifier (subject claim - 'sub' in JWT or nameidentifier)
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// User email address
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Email verification status
        /// </summary>
        public bool? EmailVerified { get; set; }

        /// <summary>
        /// User full name (cloud: 'name' or from UserInfo)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// User given/first name (cloud: 'given_name' from UserInfo)
        /// </summary>
        public string GivenName { get; set; }

        /// <summary>
        /// User family/last name (cloud: 'family_name' from UserInfo)
        /// </summary>
        public string FamilyName { get; set; }

        /// <summary>
        /// User preferred username (cloud: 'preferred_username' from UserInfo)
        /// </summary>
        public string PreferredUsername { get; set; }

        /// <summary>
        /// Phone number (cloud: 'phone_number' from UserInfo)
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Phone number verified flag
        /// </summary>
        public bool? PhoneNumberVerified { get; set; }

        /// <summary>
        /// User locale (cloud: 'locale' from UserInfo)
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// User timezone (cloud: 'zoneinfo' from UserInfo)
        /// </summary>
        public string Zoneinfo { get; set; }

        /// <summary>
        /// User roles
        /// </summary>
        public string[] Roles { get; set; }

        /// <summary>
        /// Authorization scopes (cloud: 'scope' claim)
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Authentication source (internal or cloud)
        /// </summary>
        public string AuthSource { get; set; }

        /// <summary>
        /// Authentication context class reference
        /// </summary>
        public string Acr { get; set; }

        /// <summary>
        /// Authentication methods references
        /// </summary>
        public string[] Amr { get; set; }

        /// <summary>
        /// Authentication time (OIDC auth_time, Unix timestamp)
        /// </summary>
        public long? AuthTime { get; set; }

        /// <summary>
        /// Cloud instance identifier (for multi-tenant cloud deployments)
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// Internal local user ID mapping (for on-premise users)
        /// </summary>
        public string LocalUserId { get; set; }

        /// <summary>
        /// Token issuer
        /// </summary>
        public string Issuer { get; set; }

        /// <summary>
        /// Token audience
        /// </summary>
        public string Audience { get; set; }

        /// <summary>
        /// Token issued-at time (Unix timestamp)
        /// </summary>
        public long? IssuedAt { get; set; }

        /// <summary>
        /// Token expiration time (Unix timestamp)
        /// </summary>
        public long? ExpiresAt { get; set; }

        /// <summary>
        /// User profile last update time (Unix timestamp)
        /// </summary>
        public long? UpdatedAt { get; set; }

        /// <summary>
        /// User domain/tenant
        /// </summary>
        public string Domain { get; set; }
    }
}
