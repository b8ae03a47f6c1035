/*
 * Adds an OWIN middleware that sets cross-origin headers from an origin list parsed once out of a
 * comma- or semicolon-separated string. The parsed list and the wildcard flag are static fields
 * read by both the middleware and IsOriginAllowed, so a later call replaces them for every
 * registered middleware. Allowed preflight OPTIONS requests are answered here and go no further
 * down the pipeline.
 */
namespace Belnolia.Api.Configuration
{
    using System.Linq;
    using Owin;

    /// <summary>
    /// CORS configuration for P4.API
    /// Allows retrieving origins from Web.config
    /// </summary>
    public static class CorsConfig
    {
        private static string[] _allowedOrigins;
        private static bool _allowAnyOrigin = false;

        /// <summary>
        /// Configure CORS for P4.API from app settings
        /// </summary>
        public static IAppBuilder UseCorsFromConfig(this IAppBuilder app, string allowedOrigins = null)
        {
            // With no origins given, no middleware is added and no CORS headers are sent.
            if (string.IsNullOrWhiteSpace(allowedOrigins))
            {
                return app;
            }

            // Parse origins - split by comma or semicolon
            _allowedOrigins = allowedOrigins
                .Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(o => o.Trim())
                .Where(o => !string.IsNullOrEmpty(o))
                .ToArray();

            _allowAnyOrigin = _allowedOrigins.Contains("*");

            // Middleware to add CORS headers
            app.Use(async (context, next) =>
            {
                var origin = context.Request.Headers.Get("Origin");

                // Apply CORS if origin is allowed
                if (!string.IsNullOrEmpty(origin) && IsOriginAllowed(origin))
                {
                    if (!_allowAnyOrigin)
                    {
                        // For a listed origin, the caller's own origin is echoed back and
                        // credentials are allowed.
                        context.Response.Headers.Set("Access-Control-Allow-Origin", origin);
                        context.Response.Headers.Set("Access-Control-Allow-Credentials", "true");

                        // Add Vary header for proper caching
                        if (_allowedOrigins.Length > 1)
                        {
                            // Vary is set only when more than one origin is listed, because only
                            // then can the echoed header differ between callers.
                            context.Response.Headers.Set("Vary", "Origin");
                        }
                    }
                    else
                    {
                        context.Response.Headers.Set("Access-Control-Allow-Origin", "*");
                    }

                    // Handle preflight OPTIONS requests
                    if (context.Request.Method == "OPTIONS")
                    {
                        context.Response.Headers.Set("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, PATCH, OPTIONS");
                        // Echoes the headers the browser asked for, or uses Authorization and
                        // Content-Type when it named none.
                        context.Response.Headers.Set("Access-Control-Allow-Headers",
                            context.Request.Headers.Get("Access-Control-Request-Headers") ?? "Authorization, Content-Type");
                        context.Response.Headers.Set("Access-Control-Max-Age", "86400"); // 24 hours
                        context.Response.StatusCode = 200;
                        return; // Don't call next middleware for preflight
                    }
                }

                // Requests with no Origin header, from unlisted origins, or that are not
                // preflights continue to the next middleware.
                await next();
            });

            return app;
        }

        private static bool IsOriginAllowed(string origin)
        {
            if (_allowAnyOrigin)
            {
                return true;
            }

            // Matching ignores case but is otherwise exact, so a trailing slash or a different
            // port does not match.
            return _allowedOrigins.Contains(origin, System.StringComparer.OrdinalIgnoreCase);
        }
    }
}
