/*
 * Route provider for attribute routing. For the controller named Account only, it adds a copy of
 * every direct route under a "brolix/" prefix, so each of its actions answers at both paths. Other
 * controllers get the base routes unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace Belnolia.Api
{
    public class VersionDirectRouteProvider : DefaultDirectRouteProvider
    {
        protected override string GetRoutePrefix(HttpControllerDescriptor controllerDescriptor)
        {
            return base.GetRoutePrefix(controllerDescriptor);
        }

        public override IReadOnlyList<RouteEntry> GetDirectRoutes(HttpControllerDescriptor controllerDescriptor, IReadOnlyList<HttpActionDescriptor> actionDescriptors, IInlineConstraintResolver constraintResolver)
        {
            var routes = base.GetDirectRoutes(controllerDescriptor, actionDescriptors, constraintResolver);

            if (controllerDescriptor.ControllerName == "Account")
            {
                List<RouteEntry> nRoutes = new List<RouteEntry>(routes);
                // Each copy gets new defaults, constraints and data-token dictionaries built from
                // the original's, plus the same handler and a null name; "api/account/login"
                // becomes "brolix/api/account/login".
                nRoutes.AddRange(routes.Select(r => new RouteEntry(null, new HttpRoute("brolix/" + r.Route.RouteTemplate, new HttpRouteValueDictionary(r.Route.Defaults), new HttpRouteValueDictionary(r.Route.Constraints), new HttpRouteValueDictionary(r.Route.DataTokens), r.Route.Handler))));
                return nRoutes;
            }
            else
                return routes;
        }   
    }
}
