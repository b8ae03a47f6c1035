/*
 * Serves OpenAPI JSON for an API version under docs/{major}.{minor}/swagger, optionally narrowed
 * to controller types whose names start with a subset prefix. BuildSwagger collects exported types
 * with a matching VersionAttribute from every loaded assembly, generates the document with NSwag
 * using Newtonsoft-based schema settings, and caches only full documents in the static
 * SwaggerDocuments list. Two processors plug into generation: ManualOpenApiOperationProcessor
 * gives the named file-upload operations a multipart or octet-stream request body, and
 * FilterNodeDocumentProcessor turns the FilterNode schema into a discriminated choice between
 * FilterElement and FilterGroup.
 */
using NSwag.Annotations;
using NSwag.Generation.WebApi;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;

namespace Belnolia.Api
{
    [RoutePrefix("docs")]
    public class SwaggerController : ApiController
    {
        /// <summary>
        /// Shared by all requests and only added to here, so a version's full document, including
        /// URLs derived from the request that first built it, is reused for every later request.
        /// </summary>
        public static List<NSwag.OpenApiDocument> SwaggerDocuments = new List<NSwag.OpenApiDocument>();

        /// <summary>
        /// A full (non-subset) document is generated once per version and kept in SwaggerDocuments;
        /// subsets are generated on each call. The lock serializes generation and guards the list.
        /// </summary>
        private string BuildSwagger(string version, string subset = null)
        {
            lock (SwaggerDocuments)
            {
                // Subset requests skip the cache lookup and are regenerated on each call; the
                // lookup matches Info.Version, which generation sets from the version argument.
                NSwag.OpenApiDocument swaggerDocument = subset == null ? SwaggerDocuments.Find(d => d.Info.Version == version) : null;
                if (swaggerDocument == null)
                {
                    var types = new List<Type>();

                    // gather all potential controller types
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Assemblies whose exported types cannot be listed, such as dynamic ones,
                        // are skipped silently.
                        try
                        {
                            foreach (var type in assembly.GetExportedTypes())
                            {
                                // Subset matching is a case-insensitive prefix on the type name;
                                // e.g. subset "update" keeps a type named UpdateAssetsController.
                                if (subset == null || type.Name.StartsWith(subset, StringComparison.OrdinalIgnoreCase))
                                {
                                    foreach (var attr in type.GetCustomAttributes(typeof(VersionAttribute)))
                                    {
                                        // Exact string comparison, so "2.1" does not match "2.10";
                                        // the break adds a type once even when it carries several
                                        // matching attributes.
                                        if (version == ((VersionAttribute)attr).VersionString)
                                        {
                                            types.Add(type);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }

                    // generate 
                    var settings = new WebApiOpenApiDocumentGeneratorSettings
                    {
                        Description = "Various API allowing control of NCS",
                        Title = "NCS Platform API",
                        Version = version,
                    };
                    // When the default schema settings are not the Newtonsoft kind they are
                    // replaced, so the Newtonsoft-specific options below can be set.
                    var jsonSettings = settings.SchemaSettings as NJsonSchema.NewtonsoftJson.Generation.NewtonsoftJsonSchemaGeneratorSettings;
                    if (jsonSettings == null)
                    {
                        jsonSettings = new NJsonSchema.NewtonsoftJson.Generation.NewtonsoftJsonSchemaGeneratorSettings();
                        settings.SchemaSettings = jsonSettings;
                    }
                    
                    jsonSettings.SchemaType = NJsonSchema.SchemaType.OpenApi3;
                    // Enums are described by name, in line with how StringEnumConverter serializes
                    // them.
                    jsonSettings.SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
                    {
                        Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
                    };
                    jsonSettings.GenerateEnumMappingDescription = true;
                    settings.SchemaSettings.FlattenInheritanceHierarchy = true;
                    settings.SchemaSettings.DefaultReferenceTypeNullHandling = NJsonSchema.Generation.ReferenceTypeNullHandling.Null;
                    settings.SchemaSettings.SchemaNameGenerator = new Annotations.ModelTypeNameGenerator();
                    // XmlDocument values are described as plain strings in the schema.
                    settings.SchemaSettings.TypeMappers.Add(new NJsonSchema.Generation.TypeMappers.PrimitiveTypeMapper(typeof(System.Xml.XmlDocument), s => s.Type = NJsonSchema.JsonObjectType.String));
                    settings.OperationProcessors.Add(new ManualOpenApiOperationProcessor());
                    settings.DocumentProcessors.Add(new FilterNodeDocumentProcessor());
                    settings.SchemaSettings.GenerateAbstractProperties = false;
                    settings.SchemaSettings.GenerateKnownTypes = true;

                    var generator = new WebApiOpenApiDocumentGenerator(settings);
                    try
                    {
                        // The async generation is waited on synchronously while the lock is held;
                        // on failure the full exception text is folded into the message of the
                        // rethrown error.
                        swaggerDocument = generator.GenerateForControllersAsync(types).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        string s = ex.ToString();
                        throw new InvalidOperationException("Swagger generation failed: " + s, ex);
                    }

                    foreach (var add in swaggerDocument.Tags)
                    {
                        // Relative tag documentation links are resolved against the incoming
                        // request so they work behind any host name.
                        if (add.ExternalDocumentation?.Url != null && add.ExternalDocumentation.Url.StartsWith("/"))
                        {
                            add.ExternalDocumentation.Url = new Uri(Request.RequestUri, add.ExternalDocumentation.Url).ToString();
                        }
                    }

                    // Security schemes are added only to full documents, so subset documents carry
                    // none; the token URL keeps the request's scheme, host and port and replaces
                    // the path with /core/authenticate.
                    if (subset == null)
                    {
                        swaggerDocument.SecurityDefinitions.Add("OAuth2", new NSwag.OpenApiSecurityScheme
                        {
                            Type = NSwag.OpenApiSecuritySchemeType.OAuth2,
                            Description = "OAuth2",
                            TokenUrl = new Uri(Request.RequestUri, "/core/authenticate").ToString(),
                            Flow = NSwag.OpenApiOAuth2Flow.Password,
                        });
                        swaggerDocument.SecurityDefinitions.Add("ApiKey", new NSwag.OpenApiSecurityScheme()
                        {
                            Type = NSwag.OpenApiSecuritySchemeType.ApiKey,
                            Description = "ApiKey",
                            In = NSwag.OpenApiSecurityApiKeyLocation.Header,
                            Name = "x-api-key"
                        });
                        // Cached only after the security definitions are added, so later calls for
                        // this version return the same content.
                        SwaggerDocuments.Add(swaggerDocument);
                    }
                }

                // Serialized on every call, even when the document comes from the cache.
                return swaggerDocument.ToJson();
            }
        }

        /// <summary>
        /// The version text is rebuilt from the two route integers, e.g. 2 and 1 give "2.1";
        /// leading zeros are lost, so a request for 02.1 looks up "2.1".
        /// </summary>
        [Belnolia.Api.Annotations.SwaggerIgnore]
        [HttpGet]
        [Route("{major}.{minor}/swagger")]
        public HttpResponseMessage Swagger(int major, int minor)
        {
            return new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent(
                    BuildSwagger($"{major}.{minor}"),
                    Encoding.UTF8,
                    "application/json"
                )
            };
        }

        /// <summary>
        /// Same response shape as the full-document action, but the subset prefix narrows the
        /// scanned types and bypasses the cache.
        /// </summary>
        [Belnolia.Api.Annotations.SwaggerIgnore]
        [HttpGet]
        [Route("{major}.{minor}/swagger/{subset}")]
        public HttpResponseMessage Swagger(int major, int minor, string subset)
        {
            return new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent(
                    BuildSwagger($"{major}.{minor}", subset),
                    Encoding.UTF8,
                    "application/json"
                )
            };
        }
    }

    /// <summary>
    /// Matches by method name alone, so a method with one of these names on any controller gets the
    /// same upload request body; every operation is kept either way.
    /// </summary>
    public class ManualOpenApiOperationProcessor : NSwag.Generation.Processors.IOperationProcessor
    {
        public bool Process(NSwag.Generation.Processors.Contexts.OperationProcessorContext context)
        {
            var method = context.MethodInfo;
            if (method.Name == nameof(UpdateAssetsController.PutFile) ||
                method.Name == nameof(UpdateAssetsController.PostFile) ||
                method.Name == nameof(UpdateAssetsController.PutFileWithId) ||
                method.Name == nameof(UpdateAssetsController.PostFileWithId) ||
                method.Name == nameof(UpdateAssetsController.PostPromptVoiceContent) ||
                method.Name == nameof(UpdateAssetsController.PutPromptVoiceContent) ||
                method.Name == nameof(UpdateAssetsController.PostPromptChildVoiceContent) ||
                method.Name == nameof(UpdateAssetsController.PutPromptChildVoiceContent))
            {
                // Replace request body with the correct one for file and octet-stream
                context.OperationDescription.Operation.RequestBody = new NSwag.OpenApiRequestBody
                {
                    IsRequired = true,
                    Content =
                    {
                        ["multipart/form-data"] = new NSwag.OpenApiMediaType
                        {
                            Schema = new NJsonSchema.JsonSchema
                            {
                                Type = NJsonSchema.JsonObjectType.Object,
                                Properties =
                                {
                                    ["file"] = new NJsonSchema.JsonSchemaProperty
                                    {
                                        Type = NJsonSchema.JsonObjectType.String,
                                        Format = "binary",
                                        Description = "Binary file to upload"
                                    }
                                },
                                RequiredProperties = { "file" }
                            }
                        },
                        ["application/octet-stream"] = new NSwag.OpenApiMediaType
                        {
                            Schema = new NJsonSchema.JsonSchema
                            {
                                Type = NJsonSchema.JsonObjectType.String,
                                Format = "binary",
                                Description = "Binary file stream"
                            }
                        }
                    }
                };

                return true; // Keep the operation (do not filter)
            }
            return true; // Keep all other operations
        }
    }
    //Permet de traiter les abstract et l'héritage des libelle au niveau de l'ihm
    //Pour que react permette de détecter le type de l'objet
    public class FilterNodeDocumentProcessor : NSwag.Generation.Processors.IDocumentProcessor
    {
        /// <summary>
        /// Does nothing unless the FilterNode, FilterElement and FilterGroup schemas all exist,
        /// e.g. a subset whose controllers never reference them keeps its generated schemas
        /// unchanged.
        /// </summary>
        public void Process(NSwag.Generation.Processors.Contexts.DocumentProcessorContext context)
        {
            var doc = context.Document;

            if (!doc.Components.Schemas.TryGetValue("FilterNode", out var baseSchema) ||
                !doc.Components.Schemas.TryGetValue("FilterElement", out var elementSchema) ||
                !doc.Components.Schemas.TryGetValue("FilterGroup", out var groupSchema))
                return;

            // Set up the discriminator
            baseSchema.DiscriminatorObject = new NJsonSchema.OpenApiDiscriminator
            {
                PropertyName = "NodeType",
                Mapping =
            {
                { "Element", new NJsonSchema.JsonSchema() { Reference = elementSchema } },
                { "Group", new NJsonSchema.JsonSchema() {Reference = groupSchema } }
            }
            };

            // Overwrite oneOf
            baseSchema.OneOf.Clear();
            // Both the discriminator mapping and oneOf point at the same two schemas, and the
            // NodeType values "Element" and "Group" choose between them.
            baseSchema.OneOf.Add(new NJsonSchema.JsonSchema() { Reference = elementSchema });
            baseSchema.OneOf.Add(new NJsonSchema.JsonSchema() { Reference = groupSchema });


            // Marked abstract so FilterNode is described only through its two concrete forms; the
            // example shows a Group whose Children are two Elements.
            baseSchema.IsAbstract = true;
            baseSchema.Example = new
            {
                NodeType = "Group",
                Operator = "And",
                Children = new object[]
                {
                    new { NodeType = "Element", Field = new { Name = "SomeField" }, Condition = "IsNotNull" },
                    new { NodeType = "Element", Field = new { Name = "SomeOtherField" }, Condition = "Equal", Value = "SomeValue" }
                }
            };
        }
    }
}
