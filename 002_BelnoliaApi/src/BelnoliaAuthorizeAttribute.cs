using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Belnolia.Api
{
    /// <summary>
    /// Authorize-attribuut met Belnolia Cloud role/ACR ondersteuning.
    /// 
    /// Naast de API-key check ondersteunt dit attribuut ook:
    ///   - RequireCloudAuth: weigert requests die niet via Belnolia Cloud geauthenticeerd zijn
    ///   - CloudRoles: vereist een van de opgegeven Belnolia Cloud OIDC rollen
    ///   - MinimumAcr: vereist een minimaal authenticatie-assurance niveau
    /// </summary>
    public class BelnoliaAuthorizeAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Semicolon-separated list of settings prefixes whose API keys are allowed.
        /// </summary>
        public string ApiKeys { get; set; }

        /// <summary>
        /// If set, only users with at least one of these Belnolia Cloud roles may access.
        /// Comma-separated list. Empty string = no role restriction.
        /// </summary>
        public string CloudRoles { get; set; }

        /// <summary>
        /// If true, rejects requests not authenticated via Belnolia Cloud.
        /// </summary>
        public bool RequireCloudAuth { get; set; }

        /// <summary>
        /// Minimum ACR (Authentication Context Class Reference) level required.
        /// 0 = no check (default).
        /// 2 = MFA (second factor verified).
        /// 3 = strong (e.g. hardware key).
        /// </summary>
        public int MinimumAcr { get; set; }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            // The base check runs first, so Users and Roles from the base attribute still apply
            // before any cloud rule.
            if (!base.IsAuthorized(actionContext))
                return false;

            // ---- Cloud-specific checks ----
            var principal = actionContext.RequestContext.Principal as ClaimsPrincipal;
            var isCloud = principal?.IsCloudAuthenticated() == true;

            // Reject non-cloud users when cloud auth is required
            if (RequireCloudAuth && !isCloud)
                return false;

            // Check ACR level
            if (MinimumAcr > 0 && isCloud)
            {
                var acrStr = principal?.GetAcr();
                // A missing or non-numeric acr fails the check, e.g. "mfa" is rejected even when
                // MinimumAcr is 1.
                if (string.IsNullOrEmpty(acrStr) || !int.TryParse(acrStr, out var acrLevel) || acrLevel < MinimumAcr)
                    return false;
            }

            // Check Cloud roles
            if (!string.IsNullOrEmpty(CloudRoles))
            {
                var requiredRoles = CloudRoles
                    .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(r => r.Trim())
                    .Where(r => !string.IsNullOrEmpty(r))
                    .ToArray();
                if (requiredRoles.Length > 0 && (!isCloud || !principal.HasAnyCloudRole(requiredRoles)))
                    return false;
            }

            // ---- Resolve the API application ----
            var app = ApiApplication.GetApplicationByHost(actionContext.Request.RequestUri.Host);
            if (app == null)
                return false;

            // TryAdd keeps the first application stored on the shared configuration properties and
            // does not overwrite it.
            actionContext.RequestContext.Configuration.Properties.TryAdd("ApiApplication", app);
            if (actionContext.ControllerContext.Controller is BelnoliaApiController controller)
                controller.BelnoliaApplication = app;

            // ---- API-key validation ----
            if (!string.IsNullOrEmpty(ApiKeys))
            {
                if (actionContext.Request.Headers.TryGetValues("x-api-key", out var values))
                {
                    var keys = ApiKeys.Split(';');
                    foreach (var value in values)
                    {
                        foreach (var key in keys)
                        {
                            // Each listed prefix names a setting "<prefix>Key"; e.g. prefix
                            // "Partner" compares the header to Settings["PartnerKey"], and any
                            // match in any header value grants access.
                            if (app.Settings[key + "Key"] == value)
                                return true;
                        }
                    }
                }
                return false;
            }

            return true;
        }

        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            // Authenticated callers who fail any rule, including a bad API key, get 403; only
            // unauthenticated callers get the base 401.
            if (actionContext.RequestContext.Principal?.Identity?.IsAuthenticated == true)
            {
                // Authenticated but insufficient role/ACR
                actionContext.Response = actionContext.Request.CreateErrorResponse(
                    HttpStatusCode.Forbidden, "Insufficient permissions for this resource");
            }
            else
            {
                base.HandleUnauthorizedRequest(actionContext);
            }
        }
    }

    /// <summary>
    /// Convenience attribute: only allow Belnolia Cloud-authenticated users with one of the given roles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class RequireCloudRoleAttribute : BelnoliaAuthorizeAttribute
    {
        public RequireCloudRoleAttribute(params string[] roles)
        {
            RequireCloudAuth = true;
            // The roles are stored comma-joined and split again in IsAuthorized; no roles means no
            // role restriction, only cloud login.
            CloudRoles = string.Join(",", roles);
        }
    }

    /// <summary>
    /// Convenience attribute: require Belnolia Cloud auth with MFA (ACR >= 2).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class RequireMfaAttribute : BelnoliaAuthorizeAttribute
    {
        public RequireMfaAttribute()
        {
            RequireCloudAuth = true;
            MinimumAcr = 2;
        }
    }

    /// <summary>
    /// Convenience attribute: require Belnolia Cloud auth with strong assurance (ACR >= 3).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class RequireHardwareKeyAttribute : BelnoliaAuthorizeAttribute
    {
        public RequireHardwareKeyAttribute()
        {
            RequireCloudAuth = true;
            MinimumAcr = 3;
        }
    }
}
