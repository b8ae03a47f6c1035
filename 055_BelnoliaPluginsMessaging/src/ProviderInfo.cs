/*
 * Loads the messaging providers and their endpoints from a remote service. One GET fetches the
 * provider list, then one endpoint request per provider runs concurrently, and results are matched
 * back to providers by index. All calls share a single static HttpClient.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Belnolia.Plugins.Messaging
{
    public class ProviderInfo
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public List<EndpointInfo> Endpoints { get; set; } = new List<EndpointInfo>();

        static HttpClient client = new HttpClient();


        public static async Task<List<ProviderInfo>> GetProviders(MessagingSettings settings)
        {
            var returnValue = new List<ProviderInfo>();

            var uri = settings.TELBEVEXServiceUri;
            if (uri.EndsWith("/"))
            {
                // Only one trailing slash is removed, so "base/" becomes "base" and
                // "/ncs/providers" joins without a double slash.
                uri = uri.Substring(0, uri.Length - 1);
            }

            var tasks = new List<Task<List<EndpointInfo>>>();
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"{uri}/ncs/providers"))
            {
                // No-cache asks intermediaries not to answer with a stored provider list.
                request.Headers.CacheControl = new CacheControlHeaderValue() { NoCache = true };
                if (!string.IsNullOrEmpty(settings.ApiKey))
                {
                    // The key header is sent only when an ApiKey is configured.
                    request.Headers.Add("x-api-key", settings.ApiKey);
                }
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    // A non-success status throws here, before the body is parsed or any endpoint
                    // request starts.
                    response.EnsureSuccessStatusCode();

                    var strProviders = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The body must be a JSON array whose elements have id and description. A
                    // missing field fails at runtime through the dynamic access.
                    dynamic objProviders = JsonConvert.DeserializeObject(strProviders);
                    for (var i = 0; i < objProviders.Count; i++)
                    {
                        // Each endpoint request is started without awaiting, so all of them run
                        // concurrently.
                        tasks.Add(EndpointInfo.GetEndpointsListAsync(settings, string.Format("{0}/ncs/providers/{1}/endpoints", uri, objProviders[i].id.Value)));
                    }

                    // WhenAll keeps the order the tasks were added in, so returnResult[i] belongs
                    // to objProviders[i]. If any request fails, the await throws and no providers
                    // are returned.
                    var returnResult = await Task.WhenAll<List<EndpointInfo>>(tasks).ConfigureAwait(false);
                    for (var i = 0; i < returnResult.Length; i++)
                    {
                        var provider = new ProviderInfo() { Id = objProviders[i].id.Value, Description = objProviders[i].description.Value };
                        foreach (var ep in returnResult[i])
                        {
                            provider.Endpoints.Add(ep);
                        }
                        returnValue.Add(provider);
                    }
                }
            }
            return returnValue;
        }
    }
}
