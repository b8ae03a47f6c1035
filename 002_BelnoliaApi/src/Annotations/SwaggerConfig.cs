using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using Belnolia.Api.Annotations;
using Belnolia.Api.Realtime;
using NJsonSchema.Generation;

namespace Belnolia.Api.Annotations
{
    /// <summary>
    /// Swagger ignore attribute, this could be applied to controllers, methods or parameters that should not be included in the swagger definition
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class SwaggerIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// NSwag type definition name helper function
    /// </summary>
    public class ModelTypeNameGenerator : ISchemaNameGenerator
    {
        /// <summary>
        /// Generates short names for models that user Model suffixes
        /// </summary>
        /// <param name="type">Type to generate a description for</param>
        /// <returns>Short name of the type</returns>
        public string Generate(Type type)
        {
            // Only the literal suffix "Model" is stripped, case-sensitively: "ErrorModel" becomes
            // "Error", while a type named exactly "Model" becomes an empty name.
            string name = type.Name;
            // The 5 is the length of "Model"; keep it in step if the suffix changes.
            if (name.EndsWith("Model")) return name.Substring(0, name.Length - 5);
            return name;
        }
    }
}
