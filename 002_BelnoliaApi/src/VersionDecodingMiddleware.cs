/*
 * OWIN middleware that reads a vendor media type from the Accept header. It records the requested
 * version token in the OWIN environment and rewrites Accept to the plain media type before passing
 * the request on.
 */
using Microsoft.Owin;
using System;
using System.Threading.Tasks;

namespace Belnolia.Api
{
    class VersionDecodingMiddleware : OwinMiddleware
    {
        public readonly Version DefaultVersion;

        public VersionDecodingMiddleware(OwinMiddleware next, Version defaultVersion)
            : base(next)
        {
            DefaultVersion = defaultVersion;
        }

        public override async Task Invoke(IOwinContext context)
        {
            // Any failure, including a duplicate environment key from Add, is swallowed, so the
            // request always reaches Next.
            try
            {
                string accept = context.Request.Accept;
                if (accept != null)
                {
                    string[] mts = accept.Split('/');
                    if (mts.Length >= 2 && mts[0].Equals("application", System.StringComparison.OrdinalIgnoreCase) && mts[1].StartsWith("x-nixxisapi", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The prefix is 11 characters, and a longer subtype skips the separator at
                        // index 11: "application/x-nixxisapi-v2+json" stores "v2" and Accept
                        // becomes "application/json".
                        string[] type = mts[1].Substring(mts[1].Length > 11 ? 12 : 11).Split('+');
                        context.Environment.Add("nixxisapi-requested", type[0]);
                        if (type.Length > 1)
                        {
                            context.Request.Accept = "application/" + type[1];
                        }
                    }
                }
            }
            catch
            {

            }
            await Next.Invoke(context);
        }
    }
}
