namespace Belnolia.Api
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.Caching;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// Cloud UserInfo response from the identity provider's /userinfo endpoint
    /// </summary>
    public class CloudUserInfoResponse
    {
        [JsonProperty("sub")]
        public string Subject { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("email_verified")]
        public bool? EmailVerified { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("given_name")]
        public string GivenName { get; set; }

        [JsonProperty("family_name")]
        public string FamilyName { get; set; }

        [JsonProperty("preferred_username")]
        public string PreferredUsername { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("zoneinfo")]
        public string Zoneinfo { get; set; }

        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("phone_number_verified")]
        public bool? PhoneNumberVerified { get; set; }

        [JsonProperty("updated_at")]
        public long? UpdatedAt { get; set; }
    }

    /// <summary>
    /// Service for fetching user info from Cloud identity provider
    /// Used to enrich user profile with detailed information
    /// </summary>
    public static class CloudUserInfoService
    {
        /// <summary>
        /// One shared client for all calls, with a 10 second ceiling on each userinfo request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            //some safety for i/o operations
            Timeout = TimeSpan.FromSeconds(10)
        };

        // Cache user info for 5 minutes to reduce backend calls
        private static readonly MemoryCache _cache = MemoryCache.Default;
        /// <summary>
        /// Entries expire absolutely 5 minutes after being stored, whether or not they are read
        /// again.
        /// </summary>
        private const int CacheDurationMinutes = 5;

        /// <summary>
        /// Fetch user info from cloud /userinfo endpoint
        /// </summary>
        /// <param name="authority">Cloud identity authority</param>
        /// <param name="accessToken">Valid JWT access token</param>
        /// <returns>User info response or null if failed</returns>
        public static async Task<CloudUserInfoResponse> GetUserInfoAsync(string authority, string accessToken)
        {
            // Null means both "not available" and "failed"; callers cannot tell the cases apart.
            if (string.IsNullOrEmpty(accessToken))
            {
                return null;
            }

            if (string.IsNullOrEmpty(authority))
            {
                return null;
            }

            // Create cache key from the full token
            string cacheKey = $"clouduserinfo:{accessToken}";
            
            // Check cache first
            if (_cache.Get(cacheKey) is CloudUserInfoResponse cached)
            {
                return cached;
            }

            string userInfoEndpoint = authority.TrimEnd('/') + "/userinfo";

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, userInfoEndpoint);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var response = await _httpClient.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();

                // Non-success responses are not cached, so the next request for the same token
                // calls the provider again.
                if (!response.IsSuccessStatusCode)
                {                    
                    return null;
                }

                // A JSON "null" body deserializes to null, which the cache cannot store; an
                // earlier Set exception is swallowed by the catch below.
                var userInfo = JsonConvert.DeserializeObject<CloudUserInfoResponse>(content);

                // Cache for 5 minutes
                _cache.Set(cacheKey, userInfo, DateTimeOffset.Now.AddMinutes(CacheDurationMinutes));

                return userInfo;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Invalidate cached user info for a token
        /// Call when you know user info has been updated
        /// </summary>
        public static void InvalidateCache(string accessToken)
        {
            if (!string.IsNullOrEmpty(accessToken))
            {
                // The key must be built exactly as in GetUserInfoAsync, or removal silently misses
                // the entry.
                string cacheKey = $"clouduserinfo:{accessToken}";
                _cache.Remove(cacheKey);
            }
        }
    }
}
