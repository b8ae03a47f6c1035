/*
 * Fetches a list of endpoints from a JSON web service by sending a GET to the given URI with
 * caching turned off and an optional API key header, then maps each array element to an id and
 * description pair.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Net.Http;

namespace Belnolia.Plugins.Messaging
{
    public class EndpointInfo
    {
        public string Id { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// A single client is shared by every call, so connections are reused instead of being
        /// opened per request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        public static async Task<List<EndpointInfo>> GetEndpointsListAsync(MessagingSettings settings, string uri)
        {

            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
                if (!String.IsNullOrEmpty(settings.ApiKey))
                {
                    request.Headers.Add("x-api-key", settings.ApiKey);
                }
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    // Any non-success status throws here, before the body is read.
                    response.EnsureSuccessStatusCode();
                    dynamic query = Newtonsoft.Json.JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    var list = new List<EndpointInfo>();

                    // The body is read as a JSON array, and each element yields one entry in the
                    // same order.
                    for (int i = 0; i < query.Count; i++)
                    {
                        list.Add(new EndpointInfo()
                        {
                            Id = query[i]["id"].Value,
                            Description = query[i]["description"].Value
                        });
                    }

                    return list;
                }
            }
        }
    }
}
