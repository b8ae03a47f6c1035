/*
 * Sets Cache-Control on Web API responses in two layers. ResponseCacheAttribute marks action
 * responses private and must-revalidate, with an optional max-age. CacheResponseHeaderHandler
 * wraps the pipeline and replaces any Cache-Control lacking a max-age with no-cache, no-store.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace Belnolia.Api
{
    public class ResponseCacheAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Left for derived attributes; Duration stays 0, which yields a max-age of zero seconds.
        /// </summary>
        protected ResponseCacheAttribute()
        {
        }

        public ResponseCacheAttribute(int duration = -1)
        {
            Duration = duration;
        }

        public int Duration { get; set; }

        public override void OnActionExecuted(HttpActionExecutedContext filterContext)
        {
            if (filterContext.Response == null)
            {
                return;
            }
            if (filterContext.Response.Headers.CacheControl == null)
            {
                filterContext.Response.Headers.CacheControl = new CacheControlHeaderValue();
            }
            // The default -1 leaves MaxAge unset, so when the handler is in the pipeline it
            // overwrites this header, dropping private and must-revalidate.
            if (Duration >= 0)
            {
                filterContext.Response.Headers.CacheControl.MaxAge = System.TimeSpan.FromSeconds(Duration);
            }
            filterContext.Response.Headers.CacheControl.MustRevalidate = true;
            filterContext.Response.Headers.CacheControl.Private = true;
        }
    }

    public class CacheResponseHeaderHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            if (response.Headers.CacheControl == null || !response.Headers.CacheControl.MaxAge.HasValue)
            {
                response.Headers.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true,
                    NoStore = true
                };
            }

            return response;
        }
    }
}
