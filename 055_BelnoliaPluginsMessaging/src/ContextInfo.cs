/*
 * Fetches the list of contexts from a messaging admin service and maps each returned JSON element
 * into a ContextInfo with its id, description and default version. GetContexts builds the request
 * from the settings, sends it through one shared HTTP client and parses the response body.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belnolia.Plugins.Messaging
{
    public class ContextInfo
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string DefaultVersion { get; set; }

        /// <summary>
        /// One static client is reused by every call instead of being created per request.
        /// </summary>
        private static System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        public static async Task<List<ContextInfo>> GetContexts(MessagingSettings settings)
        {
            List<ContextInfo> returnValue = new List<ContextInfo>();
            var serviceUri = settings.TELBEVEXServiceUri;
            // A trailing slash is removed so that appending "/admin/contexts" yields a single
            // slash between the parts.
            if (serviceUri.EndsWith("/"))
            {
                serviceUri = serviceUri.Substring(0, serviceUri.Length - 1);
            }
            using (var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, serviceUri + "/admin/contexts"))
            {
                request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                // The API key header is sent only when a non-empty key is configured.
                if (!string.IsNullOrEmpty(settings.ApiKey))
                {
                    request.Headers.Add("x-api-key", settings.ApiKey);
                }
                using (System.Net.Http.HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    // A non-success status throws here, before any parsing, so the caller gets an
                    // exception rather than an empty list.
                    response.EnsureSuccessStatusCode();
                    dynamic data = JsonConvert.DeserializeObject(
                        await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    // The body is read as a top-level JSON array, and each element's objectId,
                    // name and defaultVersion become Id, Description and DefaultVersion.
                    for (var i = 0; i < data.Count; i++)
                    {
                        var item = new ContextInfo { Id = data[i].objectId.Value, Description = data[i].name.Value, DefaultVersion = data[i].defaultVersion.Value };
                        returnValue.Add(item);
                    }
                }
            }
            return returnValue;
        }

    }
}
