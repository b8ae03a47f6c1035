/*
 * Extension methods that read caller details from a principal's claims. The IPrincipal overloads
 * forward to the ClaimsPrincipal ones and return null for any other principal type. GetDomain
 * returns the value of the first domain-type claim, or null.
 */
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;

namespace Belnolia.Api
{
    public static class IdentityExtensions
    {
        public static string GetDomain(this IPrincipal identity)
        {
            var cp = identity as ClaimsPrincipal;
            if (cp != null)
                return GetDomain(cp);
            else
                return null;
        }

        public static string GetDomain(this ClaimsPrincipal identity)
        {
            var claim = (identity == null) ? null : identity.Claims.FirstOrDefault(c => c.Type == "http://www.belnolia.net/api/claims/domain");

            return claim == null ? null : claim.Value;
        }

        public static string GetFullName(this IPrincipal identity)
        {
            var cp = identity as ClaimsPrincipal;
            if (cp != null)
                return GetFullName(cp);
            else
                return null;
        }

        public static string GetFullName(this ClaimsPrincipal identity)
        {
            var claim = (identity == null) ? null : identity.Claims.FirstOrDefault(c => c.Type == "http://www.belnolia.net/api/claims/domain");

            return ((claim == null) ? "" : claim.Value + "\\") + identity.Identity.Name;
        }
    }
}
