/*
 * Base Web API controller exposing an ApiApplication that only this assembly can assign.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;


namespace Belnolia.Api
{
    public class BelnoliaApiController : ApiController
    {
        public ApiApplication BelnoliaApplication { get; internal set; }
    }
}
