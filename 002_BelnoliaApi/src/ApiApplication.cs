using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using Newtonsoft.Json.Converters;
using Owin;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Dispatcher;
using Belnolia.Api.Admin;
using Belnolia.Api.Channels;
using Belnolia.Api.ContextData;
using Belnolia.Api.Realtime;

namespace Belnolia.Api
{
    /// <summary>
    /// Creates the "ApiProcessor" HTTP application (ApiAddOn registers it): one shared, preloaded application
    /// per configured application, so Domain["ApiManager"] is there before the first request. The API
    /// authenticates its requests itself (BelnoliaAuthorize, cloud JWT), so the domain's provider does not.
    /// </summary>
    public class ApiProcessorTypeFactory : IApplicationServerTypeFactory4
    {
        public Type GetRealType()
        {
            return typeof(ApiApplication);
        }

        public object CreateInstance(object[] activationData)
        {
            return new ApiApplication(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
        }

        public void OnRegister() { }
        public void OnUnregister() { }
        public bool MustPreload { get { return true; } }
        public bool MustShareHandler { get { return true; } }
        public AuthenticationMode? MustAuthenticate { get { return AuthenticationMode.None; } }
    }

    /// <summary>
    /// The Web API application of an HTTP domain. Its requests go through the OWIN middlewares (version decoding,
    /// the cloud JWT authentication of the "authority" and "audience" settings) into ASP.NET Web API 2 (attribute
    /// routes under /{application id}/); CORS is the HTTP server's, from the application's "allowedorigins". It is
    /// also the domain's IApiManager (Domain["ApiManager"]): the realtime contact and dynamic parameter services, the workflow
    /// controller, and the direct data, context data, simple chat and messaging services of the domain's
    /// applications that implement them.
    /// </summary>
    public class ApiApplication : BaseApplication, IApiManager
    {
        private static readonly ConcurrentDictionary<string, ApiApplication> s_Hosts = new ConcurrentDictionary<string, ApiApplication>(StringComparer.OrdinalIgnoreCase);

        private readonly HttpDomainSettings m_DomainSettings;
        private HttpConfiguration m_Configuration;
        private HttpMessageInvoker m_WebApi;
        private Func<IOwinContext, Task> m_Pipeline;
        private DispatcherClient m_Dispatcher;
        private readonly WorkflowController m_WorkflowController = new WorkflowController();
        private DynamicParametersApi m_DynamicParamsApi;
        private RealtimeContactApi m_RealtimeContactApi;

        public ApiApplication(IDomain domain, HttpDomainSettings domainSettings)
        {
            m_DomainSettings = domainSettings;
        }

        /// <summary>The API application that serves a host name (the Host of its requests, without port).</summary>
        public static ApiApplication GetApplicationByHost(string host)
        {
            ApiApplication app;
            return host != null && s_Hosts.TryGetValue(host, out app) ? app : null;
        }

        public IApiManager ApiManager { get { return this; } }

        public DispatcherClient Dispatcher
        {
            get
            {
                if (m_Dispatcher == null && Domain["Dispatcher"] is IDispatcher dispatcher)
                    m_Dispatcher = new DispatcherClient(dispatcher, DispatcherItemTypes.Contact, DispatcherEventTypes.None, DispatcherDataModes.NoData);
                return m_Dispatcher;
            }
        }

        public AdminAccess AdminAccess { get { return Domain["AdminAccess"] as AdminAccess; } }

        public HttpConfiguration Configuration { get { return m_Configuration; } }

        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition))
                return false;

            m_Configuration = new HttpConfiguration(new HttpRouteCollection("/" + appID));
            m_Configuration.MapHttpAttributeRoutes(new VersionDirectRouteProvider());
            m_Configuration.MessageHandlers.Add(new CacheResponseHeaderHandler());
            var json = m_Configuration.Formatters.JsonFormatter;
            json.SerializerSettings.Converters.Add(new HelperJsonConverter());
            json.SerializerSettings.Converters.Add(new MessagingConversationConverter());
            json.SerializerSettings.Converters.Add(new StringEnumConverter());
            m_Configuration.EnsureInitialized();
            m_WebApi = new HttpMessageInvoker(new HttpServer(m_Configuration));

            IAppBuilder app = new AppBuilder();
            app.Use<VersionDecodingMiddleware>(new Version(2016, 230));
            if (!string.IsNullOrEmpty(Settings["authority"]))
            {
                app.UseCloudJwtAuthentication(new CloudJwtAuthenticationOptions
                {
                    Authority = Settings["authority"],
                    Audience = Settings["audience"],
                    OnError = (message, ex) => Monitoring.Log(message + ": " + ex.Message, "ApiProcessor")
                });
            }
            app.Use<WebApiMiddleware>(this);
            m_Pipeline = (Func<IOwinContext, Task>)app.Build(typeof(Func<IOwinContext, Task>));

            m_DynamicParamsApi = new DynamicParametersApi(this);
            m_RealtimeContactApi = new RealtimeContactApi(this);
            BelnoliaWorkflowEngine.Load(this, Settings["workflows"]);
            Domain["ApiManager"] = this;
            return true;
        }

        public override bool Unload()
        {
            foreach (var host in s_Hosts.Where(h => h.Value == this).Select(h => h.Key).ToList())
                s_Hosts.TryRemove(host, out ApiApplication removed);
            if (Domain["ApiManager"] == this)
                Domain.Remove("ApiManager");
            return base.Unload();
        }

        /// <summary>
        /// Hands the request to the OWIN pipeline and Web API, and sends back what they answered.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            s_Hosts[request.Url.Host] = this;
            var context = new OwinContext();
            context.Request.Method = request.Verb;
            context.Request.Scheme = request.Url.Scheme;
            context.Request.Host = new HostString(request.Url.Authority);
            context.Request.Path = request.Url.AbsolutePath;
            context.Request.QueryString = request.Url.Query.TrimStart('?');
            foreach (string name in request.Headers.Keys)
                context.Request.Headers.Append(name, request.Headers[name].Value);
            if (request.Verb != "GET" && request.Verb != "HEAD" && request.Verb != "OPTIONS" && request.WaitForCompletion((int)request.Timeout.TotalMilliseconds))
                context.Request.Body = new MemoryStream(request.RawData ?? new byte[0]);

            try
            {
                m_Pipeline(context).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "ApiProcessor");
                request.Reject(500);
                return;
            }

            IHttpResponse response = request.Response;
            response.StatusCode = context.Response.StatusCode;
            foreach (var header in context.Response.Headers)
                foreach (string value in header.Value)
                    response.AddHeader(header.Key, value);
            byte[] body = ((MemoryStream)context.Response.Body).ToArray();
            response.SendBuffer(body);
        }

        /// <summary>
        /// The last stage of the pipeline: the OWIN request as an HttpRequestMessage to Web API (with the
        /// principal the authentication set), its answer back into the OWIN response.
        /// </summary>
        internal sealed class WebApiMiddleware : OwinMiddleware
        {
            private readonly ApiApplication m_App;

            public WebApiMiddleware(OwinMiddleware next, ApiApplication app) : base(next)
            {
                m_App = app;
            }

            public override async Task Invoke(IOwinContext context)
            {
                var message = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri);
                if (context.Request.Body != null && context.Request.Body != Stream.Null)
                    message.Content = new StreamContent(context.Request.Body);
                foreach (var header in context.Request.Headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                message.SetRequestContext(new HttpRequestContext
                {
                    Configuration = m_App.m_Configuration,
                    Principal = context.Request.User ?? new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]),
                    VirtualPathRoot = m_App.m_Configuration.VirtualPathRoot,
                    Url = new UrlHelper(message)
                });

                using (HttpResponseMessage answer = await m_App.m_WebApi.SendAsync(message, CancellationToken.None))
                {
                    context.Response.StatusCode = (int)answer.StatusCode;
                    context.Response.ReasonPhrase = answer.ReasonPhrase;
                    foreach (var header in answer.Headers)
                        context.Response.Headers[header.Key] = header.Value.ToArray();
                    if (answer.Content != null)
                    {
                        foreach (var header in answer.Content.Headers)
                            context.Response.Headers[header.Key] = header.Value.ToArray();
                        await answer.Content.CopyToAsync(context.Response.Body);
                    }
                }
            }
        }

        #region IApiManager

        public IBelnoliaDirectDataApi DirectDataApi { get { return FindApplication<IBelnoliaDirectDataApi>(); } }
        public IContextDataApi ContextDataApi { get { return FindApplication<IContextDataApi>(); } }
        public IWorkflowController WorkflowController { get { return m_WorkflowController; } }
        public IDynamicParametersApi DynamicParamsApi { get { return m_DynamicParamsApi; } }
        public IRealtimeContactApi RealtimeContactApi { get { return m_RealtimeContactApi; } }
        public IRealtimeObjectsApi RealtimeObjectsApi { get { return FindApplication<IRealtimeObjectsApi>(); } }
        public IAdminApi AdminApi { get { return FindApplication<IAdminApi>(); } }
        public ISimpleChatApi SimpleChatApi { get { return FindApplication<ISimpleChatApi>(); } }
        public IMessagingApi MessagingApi { get { return FindApplication<IMessagingApi>(); } }

        /// <summary>
        /// The first other application of the domain whose handler implements T (the context data, web chat
        /// and messaging applications implement their services); null when there is none.
        /// </summary>
        private T FindApplication<T>() where T : class
        {
            if (m_DomainSettings == null)
                return null;
            foreach (HttpApplicationSettings settings in m_DomainSettings.Applications)
            {
                if (settings.ApplicationID == ApplicationID)
                    continue;
                Type handler = settings.HandlerType;
                if (handler != null && typeof(T).IsAssignableFrom(handler))
                    return settings.Application as T;
            }
            return null;
        }

        #endregion
    }
}
