using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Description;

using Belnolia.Api.Admin;
using Belnolia.Api.Admin.Models;
using Belnolia.Api.Annotations;

namespace Belnolia.Api
{
    /// <summary>
    /// Routed inteface to the workflow manager
    /// </summary>
    [Version(2016, 230)]
    [RoutePrefix("workflow")]
    [BelnoliaAuthorize]
    public class WorkflowController : BelnoliaApiController, IApiInterface, IWorkflowController
    {
        /// <summary>
        /// Gets information about an engine instance
        /// </summary>
        /// <param name="engine">Engine key</param>
        /// <returns><see cref="BelnoliaWorkflowEngine"/></returns>
        [Route("{engine}")]
        [ResponseType(typeof(BelnoliaWorkflowEngine))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(void), Description = "Specified workflow engine could not be located")]
        public IHttpActionResult GetEngine(string engine)
        {
            // A null lookup result is turned into a 404 rather than an empty 200.
            var engineObject = BelnoliaWorkflowEngine.GetEngine(BelnoliaApplication, engine);
            if (engineObject == null)
            {
                return this.NotFound();
            }
            return Ok(engineObject);
        }

        /// <summary>
        /// Invokes a handler on an engine instance
        /// </summary>
        /// <param name="engine">Engine key</param>
        /// <param name="id">Workflow id</param>
        /// <param name="parameters">Invocation parameters</param>
        /// <returns>Invocation result</returns>
        [Route("{engine}/{id}/invoke")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IDictionary<string, object>))]
        public IHttpActionResult EngineIdInvokerGet(string engine, string id, [FromBody] dynamic parameters)
        {
            // Same lookup as GetEngine, so an unknown engine key yields 404 before any invocation
            // is attempted.
            var engineObject = BelnoliaWorkflowEngine.GetEngine(BelnoliaApplication, engine);
            if (engineObject == null)
            {
                return this.NotFound();
            }
            // The raw request body is passed through dynamically; its shape is left to the engine
            // handler.
            IDictionary<string, object> data = engineObject.Invoke(id, parameters);
            return Ok(data);
        }

        /// <summary>
        /// Internal call to invoke engines
        /// </summary>
        [SwaggerIgnore]
        public IDictionary<string, dynamic> Invoke(Guid workflowId, WorkflowEventCodes handler, params dynamic[] parameters)
        {
            // Unlike the routed calls, there is no null check here, so an unknown workflow id
            // fails inside Invoke instead of returning null.
            var engine = BelnoliaWorkflowEngine.GetEngineById(workflowId);
            // The handler is addressed by the enum member's name, so renaming a WorkflowEventCodes
            // member changes which handler is called.
            return engine.Invoke(handler.ToString(), parameters);
        }

        /// <summary>
        /// Internal call to invoke engines
        /// </summary>
        [SwaggerIgnore]
        public IDictionary<string, dynamic> Invoke(string workflowId, WorkflowEventCodes handler, params dynamic[] parameters)
        {
            // Guid.Parse throws FormatException on a malformed id and ArgumentNullException on
            // null, before any engine lookup.
            return Invoke(Guid.Parse(workflowId), handler, parameters);
        }
    }
}
