/*
 * Authenticates Web API requests from an HTTP Basic Authorization header. AuthenticateAsync
 * decodes the header into an account and password and checks them against the agents of the API
 * application serving the request's host. It then sets either an authenticated claims principal or
 * an error result. DontValidate relaxes the outcome for failed credentials, and AllowAnonymous
 * does so for missing or non-Basic headers. ChallengeAsync wraps the final result so that a 401
 * response asks for Basic credentials.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using ZalriRex.Admin;

namespace Belnolia.Api
{
    public class BasicAuthenticationAttribute : Attribute, IAuthenticationFilter
    {
        /// <summary>
        /// When true, credentials that fail verification still produce a principal, though an
        /// unauthenticated one, instead of a 401 error result.
        /// </summary>
        public bool DontValidate { get; set; }

        /// <summary>
        /// When true, a request with no Authorization header or a non-Basic scheme passes with no
        /// principal and no error result.
        /// </summary>
        public bool AllowAnonymous { get; set; }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = context.Request;
            AuthenticationHeaderValue authorization = request.Headers.Authorization;

            // The scheme comparison ignores case, so "BASIC" also enters this branch.
            if (authorization != null && "basic".Equals(authorization.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                string rawCred = authorization.Parameter;
                string[] cred = GetCredentials(rawCred);
                string clientId = cred[0];
                string secret = cred[1];

                if (ValidCredentials(request, clientId, secret))
                {
                    ClaimsIdentity identity = new ClaimsIdentity(
                        new List<Claim> { new Claim(ClaimTypes.Name, clientId) }, "Basic");

                    ClaimsPrincipal principal = new ClaimsPrincipal(new ClaimsIdentity[] { identity });

                    context.Principal = principal;
                }
                else if (DontValidate)
                {
                    // Keeps the claimed account name but reports IsAuthenticated as false, which
                    // sets it apart from the verified principal above.
                    ClaimsPrincipal nonprincipal = new ClaimsPrincipal(new BasicIdentity
                    {
                        AuthenticationType = "Non",
                        IsAuthenticated = false,
                        Name = clientId
                    });
                    context.Principal = nonprincipal;
                }
                else
                {
                    context.ErrorResult = new UnauthorizedResult(new AuthenticationHeaderValue[0], context.Request);
                }
            }
            else if (!AllowAnonymous)
            {
                context.ErrorResult = new UnauthorizedResult(new AuthenticationHeaderValue[0], context.Request);
            }

            return Task.FromResult(0);
        }

        private string[] GetCredentials(string rawCred)
        {
            Encoding encoding = Encoding.GetEncoding("UTF-8");
            var rCred = encoding.GetString(Convert.FromBase64String(rawCred));

            // A split count of 2 keeps any later colons in the password, so "agent:a:b" gives
            // "agent" and "a:b". Input with no colon falls back to an empty account and a null
            // password.
            var temp = rCred.Split(new[] { ':' }, 2);
            if (temp.Length == 2)
                return temp;
            else
                return new string[] { string.Empty, null };
        }

        private bool ValidCredentials(HttpRequestMessage request, string clientId, string secret)
        {
            // The credentials are an agent's account and password, checked by the AdminAccess of
            // the API application that serves the request's host.
            AdminAccess adminAccess = ApiApplication.GetApplicationByHost(request.RequestUri.Host)?.AdminAccess;
            Agent agent = adminAccess?.GetAgentByAccount(clientId);
            // The plain secret goes through EncryptPassword before comparison, so
            // VerifyAgentPassword gets the encrypted form. A missing application, AdminAccess or
            // agent makes the result false.
            return agent != null && adminAccess.VerifyAgentPassword(agent, adminAccess.EncryptPassword(secret));
        }

        public Task ChallengeAsync(System.Web.Http.Filters.HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            // The check is deferred until the inner result has produced its response, so this
            // wrapping is harmless when no error was set.
            context.Result = new ResultWithChallenge(context.Result);
            return Task.FromResult(0);
        }

        public bool AllowMultiple
        {
            get
            {
                // Allows only one instance of this filter per action or controller.
                return false;
            }
        }

        public class ResultWithChallenge : IHttpActionResult
        {
            private readonly IHttpActionResult next;

            public ResultWithChallenge(IHttpActionResult next)
            {
                this.next = next;
            }

            public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
            {
                var response = await next.ExecuteAsync(cancellationToken);

                // Only 401 responses are changed: a parameterless Bearer challenge is removed and
                // a Basic challenge is added.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.Headers.WwwAuthenticate.Remove(new AuthenticationHeaderValue("Bearer"));
                    response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Basic"));
                }

                return response;
            }
        }

        /// <summary>
        /// A minimal IIdentity whose values can be set only inside this assembly; it is used for
        /// the unverified principal under DontValidate.
        /// </summary>
        public class BasicIdentity : IIdentity
        {
            public string AuthenticationType { get; internal set; }

            public bool IsAuthenticated { get; internal set; }

            public string Name { get; internal set; }
        }
    }
}
