/*
 * Exposes GET at the "core" route prefix, answering with a new CoreApiInfo in a 200 response.
 */
using Belnolia.Api.Annotations;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Belnolia.Api
{
    [Version(2016, 230)]
    [RoutePrefix("core")]
    [System.ComponentModel.Description("TEST")]
    public class CoreController : ApiController, IApiInterface
    {
        private List<System.Reflection.TypeInfo> Controllers = new List<System.Reflection.TypeInfo>(50);

        public CoreController()
        {
        }

        /// <summary>
        /// An empty route template maps the action to the prefix itself; the attributes below
        /// declare the 200 body type and an Exception body for status 500.
        /// </summary>
        [Route("")]
        [System.ComponentModel.Description("Gets core API information, including list of built-in controllers")]
        [System.Web.Http.Description.ResponseType(typeof(Belnolia.Api.Core.CoreApiInfo))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(System.Exception))]
        public IHttpActionResult Get()
        {
            return Ok(new Belnolia.Api.Core.CoreApiInfo());
        }
    }
}
