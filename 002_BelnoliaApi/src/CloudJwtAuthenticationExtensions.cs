namespace Belnolia.Api
{
    using System;
    using Owin;

    /// <summary>
    /// Extension methods for registering Cloud JWT authentication middleware
    /// </summary>
    public static class CloudJwtAuthenticationExtensions
    {
        /// <summary>
        /// Add Cloud JWT authentication middleware to OWIN pipeline
        /// Validates tokens issued by the cloud identity provider
        /// </summary>
        /// <param name="app">OWIN application builder</param>
        /// <param name="options">Cloud JWT authentication options</param>
        /// <returns>OWIN application builder for chaining</returns>
        public static IAppBuilder UseCloudJwtAuthentication(this IAppBuilder app, CloudJwtAuthenticationOptions options)
        {
            // Checked at startup so a misconfigured pipeline fails on registration rather than on
            // the first request.
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // Only Authority is required; Audience and ValidAudiences may be left empty here.
            if (string.IsNullOrEmpty(options.Authority))
            {
                throw new ArgumentException("Authority is required", nameof(options.Authority));
            }

            return app.Use<CloudJwtAuthenticationMiddleware>(options);
        }

        /// <summary>
        /// Add Cloud JWT authentication middleware to OWIN pipeline with simple configuration
        /// </summary>
        /// <param name="app">OWIN application builder</param>
        /// <param name="authority">Cloud identity authority</param>
        /// <param name="audience">Expected resource audience</param>
        /// <returns>OWIN application builder for chaining</returns>
        public static IAppBuilder UseCloudJwtAuthentication(this IAppBuilder app, string authority, string audience)
        {
            // All other options keep their defaults, including PassThroughOnFailure being true, so
            // invalid tokens reach later authentication.
            var options = new CloudJwtAuthenticationOptions
            {
                Authority = authority,
                Audience = audience
            };

            return app.UseCloudJwtAuthentication(options);
        }
    }
}
