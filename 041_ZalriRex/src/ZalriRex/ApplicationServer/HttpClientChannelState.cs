/*
 * Per-connection queue of requests that HttpResponse.Send drains in request order.
 */
using System.Collections.Generic;

namespace ZalriRex.ApplicationServer
{
    public class HttpClientChannelState
    {
        public List<IHttpRequest> Requests = new List<IHttpRequest>();
    }
}
