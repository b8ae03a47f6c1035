// Stand-in for NSwag.Generation.WebApi (the OpenAPI generator for ASP.NET Web API 2 controllers), which
// NuGet here does not serve. It reads the attribute routes of the given controllers ([RoutePrefix],
// [Route]), the verbs ([HttpGet]... or the Web API naming convention, POST otherwise), the parameters (in the
// route template: path; [FromBody] or complex: request body; else query) and the declared responses, and
// hands the schemas, the processors and the document to the served NSwag.Generation and NJsonSchema.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using Namotion.Reflection;
using NJsonSchema;
using NJsonSchema.NewtonsoftJson.Generation;
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;

namespace NSwag.Generation.WebApi
{
    public class WebApiOpenApiDocumentGeneratorSettings : OpenApiDocumentGeneratorSettings
    {
        public WebApiOpenApiDocumentGeneratorSettings()
        {
            SchemaSettings = new NewtonsoftJsonSchemaGeneratorSettings();
            OperationProcessors.Add(new OperationSummaryAndDescriptionProcessor());
            OperationProcessors.Add(new OperationTagsProcessor());
            DocumentProcessors.Add(new DocumentTagsProcessor());
        }
    }

    public class WebApiOpenApiDocumentGenerator
    {
        private static readonly string[] Verbs = { "Get", "Post", "Put", "Delete", "Patch", "Head", "Options" };

        public WebApiOpenApiDocumentGenerator(WebApiOpenApiDocumentGeneratorSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public WebApiOpenApiDocumentGeneratorSettings Settings { get; }

        /// <summary>The OpenAPI document of the attribute-routed actions of the given controllers.</summary>
        public Task<OpenApiDocument> GenerateForControllersAsync(IEnumerable<Type> controllerTypes)
        {
            var document = new OpenApiDocument { SchemaType = Settings.SchemaSettings.SchemaType };
            document.Info.Title = Settings.Title;
            document.Info.Description = Settings.Description;
            document.Info.Version = Settings.Version;
            var schemaResolver = new OpenApiSchemaResolver(document, Settings.SchemaSettings);
            var generator = new OpenApiDocumentGenerator(Settings, schemaResolver);
            var controllers = controllerTypes.Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract && !Ignored(t)).ToList();
            var operations = new List<OpenApiOperationDescription>();

            foreach (Type controller in controllers)
            {
                string prefix = controller.GetCustomAttribute<RoutePrefixAttribute>()?.Prefix;
                var methods = controller.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => !m.IsSpecialName && typeof(ApiController).IsAssignableFrom(m.DeclaringType) && m.DeclaringType != typeof(ApiController)
                        && !m.IsDefined(typeof(NonActionAttribute), true) && !Ignored(m));
                foreach (MethodInfo method in methods)
                {
                    foreach (var route in method.GetCustomAttributes<RouteAttribute>(true))
                    {
                        string template = CombineTemplate(prefix, route.Template);
                        foreach (string verb in GetVerbs(method))
                        {
                            var description = new OpenApiOperationDescription
                            {
                                Path = "/" + Regex.Replace(template, @"\{(\*?)([^}:?=]+)[^}]*\}", "{$2}"),
                                Method = verb.ToLowerInvariant(),
                                Operation = new OpenApiOperation { OperationId = controller.Name.Replace("Controller", "") + "_" + method.Name }
                            };
                            AddParameters(description.Operation, method, template, generator, schemaResolver);
                            var context = new OperationProcessorContext(document, description, controller, method, generator, schemaResolver, Settings, operations);
                            var processors = new IOperationProcessor[] { new WebApiResponseProcessor(Settings) }.Concat(Settings.OperationProcessors);
                            if (processors.All(p => p.Process(context)))
                            {
                                if (!document.Paths.TryGetValue(description.Path, out OpenApiPathItem item))
                                    document.Paths[description.Path] = item = new OpenApiPathItem();
                                item[description.Method] = description.Operation;
                                operations.Add(description);
                            }
                        }
                    }
                }
            }

            var documentContext = new DocumentProcessorContext(document, controllers, controllers, schemaResolver, generator.SchemaGenerator, Settings);
            foreach (IDocumentProcessor processor in Settings.DocumentProcessors)
                processor.Process(documentContext);
            return Task.FromResult(document);
        }

        private static bool Ignored(MemberInfo member)
        {
            return member.GetCustomAttributes(true).Any(a => a.GetType().Name == "SwaggerIgnoreAttribute" || a.GetType().Name == "OpenApiIgnoreAttribute");
        }

        private static string CombineTemplate(string prefix, string template)
        {
            if (template != null && template.StartsWith("~/"))
                return template.Substring(2);
            return string.Join("/", new[] { prefix, template }.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>The verbs of the [HttpGet]-like attributes, else of the name's prefix (Web API's convention), else POST.</summary>
        private static IEnumerable<string> GetVerbs(MethodInfo method)
        {
            var declared = method.GetCustomAttributes(true).OfType<IActionHttpMethodProvider>().SelectMany(p => p.HttpMethods).Select(m => m.Method).Distinct().ToList();
            if (declared.Count > 0)
                return declared;
            string verb = Verbs.FirstOrDefault(v => method.Name.StartsWith(v, StringComparison.OrdinalIgnoreCase));
            return new[] { verb ?? "Post" };
        }

        private void AddParameters(OpenApiOperation operation, MethodInfo method, string template, OpenApiDocumentGenerator generator, NJsonSchema.Generation.JsonSchemaResolver schemaResolver)
        {
            var routeNames = new HashSet<string>(Regex.Matches(template, @"\{\*?([^}:?=]+)").Cast<Match>().Select(m => m.Groups[1].Value), StringComparer.OrdinalIgnoreCase);
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                Type type = parameter.ParameterType;
                bool simple = type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid)
                    || (Nullable.GetUnderlyingType(type) != null);
                if (routeNames.Contains(parameter.Name))
                {
                    var p = generator.CreatePrimitiveParameter(parameter.Name, parameter.ToContextualParameter());
                    p.Kind = OpenApiParameterKind.Path;
                    p.IsRequired = true;
                    operation.Parameters.Add(p);
                }
                else if (parameter.IsDefined(typeof(FromBodyAttribute), true) || (!simple && !parameter.IsDefined(typeof(FromUriAttribute), true)))
                {
                    var schema = generator.SchemaGenerator.GenerateWithReferenceAndNullability<JsonSchema>(type.ToContextualType(), false, schemaResolver);
                    operation.RequestBody = new OpenApiRequestBody { Name = parameter.Name, IsRequired = !parameter.IsOptional };
                    operation.RequestBody.Content["application/json"] = new OpenApiMediaType { Schema = schema };
                }
                else
                {
                    var p = generator.CreatePrimitiveParameter(parameter.Name, parameter.ToContextualParameter());
                    p.Kind = OpenApiParameterKind.Query;
                    p.IsRequired = !parameter.IsOptional;
                    operation.Parameters.Add(p);
                }
            }
        }

        /// <summary>
        /// The responses of [SwaggerResponse] and [ResponseType] (through NSwag's response processing), else 200
        /// with the action's return type when that is a model, else 200 without content.
        /// </summary>
        private sealed class WebApiResponseProcessor : OperationResponseProcessorBase, IOperationProcessor
        {
            public WebApiResponseProcessor(OpenApiDocumentGeneratorSettings settings) : base(settings) { }

            /// <summary>Web API answers a void action with 204.</summary>
            protected override string GetVoidResponseStatusCode() { return "204"; }

            public bool Process(OperationProcessorContext context)
            {
                var attributes = context.MethodInfo.GetCustomAttributes(true).OfType<Attribute>()
                    .Where(a => a.GetType().Name == "SwaggerResponseAttribute" || a is ResponseTypeAttribute).ToList();
                if (attributes.Count > 0)
                    ProcessResponseTypeAttributes(context, attributes);
                if (context.OperationDescription.Operation.Responses.Count == 0)
                {
                    var response = new OpenApiResponse { Description = "" };
                    Type returnType = context.MethodInfo.ReturnType;
                    if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
                        returnType = returnType.GetGenericArguments()[0];
                    if (returnType != typeof(void) && returnType != typeof(Task) && !typeof(IHttpActionResult).IsAssignableFrom(returnType)
                        && !typeof(System.Net.Http.HttpResponseMessage).IsAssignableFrom(returnType))
                    {
                        response.Schema = context.SchemaGenerator.GenerateWithReferenceAndNullability<JsonSchema>(returnType.ToContextualType(), false, context.SchemaResolver);
                    }
                    context.OperationDescription.Operation.Responses["200"] = response;
                }
                UpdateResponseDescription(context);
                return true;
            }
        }
    }
}
