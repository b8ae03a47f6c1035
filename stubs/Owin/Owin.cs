// Stand-in for Owin.dll and Microsoft.Owin.dll (Katana), not served here: the members the Web API (002)
// calls. IAppBuilder collects middlewares; AppBuilder.Build chains them, in the order they were added, in
// front of a last stage that answers 404, and hands back the entry point as a Func<IOwinContext, Task>.
// The context, request and response keep their values in plain properties; headers are a
// case-insensitive dictionary of string arrays as in OWIN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
        /// <summary>Adds a middleware: an OwinMiddleware type (constructed with the next stage and args) or a
        /// Func&lt;IOwinContext, Func&lt;Task&gt;, Task&gt;.</summary>
        IAppBuilder Use(object middleware, params object[] args);
        object Build(Type returnType);
        IAppBuilder New();
    }

    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args)
        {
            return app.Use(typeof(T), args);
        }

        public static IAppBuilder Use(this IAppBuilder app, Func<IOwinContext, Func<Task>, Task> handler)
        {
            return app.Use((object)handler);
        }
    }
}

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }

    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        string Get(string key);
        void Set(string key, string value);
        void Append(string key, string value);
    }

    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; set; }
    }

    public interface IOwinRequest
    {
        string Method { get; set; }
        string Scheme { get; set; }
        HostString Host { get; set; }
        string Path { get; set; }
        string QueryString { get; set; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        string Accept { get; set; }
        string ContentType { get; set; }
        Stream Body { get; set; }
        IPrincipal User { get; set; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        IAuthenticationManager Authentication { get; }
        IDictionary<string, object> Environment { get; }
    }

    public struct HostString
    {
        private readonly string m_Value;
        public HostString(string value) { m_Value = value; }
        public string Value { get { return m_Value; } }
        public override string ToString() { return m_Value ?? string.Empty; }
    }

    public class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>The values of a header joined with commas; null when it is absent.</summary>
        public string Get(string key)
        {
            string[] values;
            return TryGetValue(key, out values) && values != null ? string.Join(",", values) : null;
        }

        public void Set(string key, string value)
        {
            this[key] = new[] { value };
        }

        public void Append(string key, string value)
        {
            string[] values;
            this[key] = TryGetValue(key, out values) && values != null ? values.Concat(new[] { value }).ToArray() : new[] { value };
        }
    }

    public class OwinRequest : IOwinRequest
    {
        private readonly HeaderDictionary m_Headers = new HeaderDictionary();
        private readonly OwinContext m_Context;

        internal OwinRequest(OwinContext context) { m_Context = context; Body = Stream.Null; }

        public string Method { get; set; }
        public string Scheme { get; set; }
        public HostString Host { get; set; }
        public string Path { get; set; }
        public string QueryString { get; set; }
        public Uri Uri
        {
            get { return new Uri(Scheme + "://" + Host.Value + Path + (string.IsNullOrEmpty(QueryString) ? "" : "?" + QueryString)); }
        }
        public IHeaderDictionary Headers { get { return m_Headers; } }
        public string Accept { get { return m_Headers.Get("Accept"); } set { m_Headers.Set("Accept", value); } }
        public string ContentType { get { return m_Headers.Get("Content-Type"); } set { m_Headers.Set("Content-Type", value); } }
        public Stream Body { get; set; }
        public IPrincipal User { get; set; }
    }

    public class OwinResponse : IOwinResponse
    {
        private readonly HeaderDictionary m_Headers = new HeaderDictionary();

        internal OwinResponse() { StatusCode = 200; Body = new MemoryStream(); }

        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public IHeaderDictionary Headers { get { return m_Headers; } }
        public Stream Body { get; set; }
    }

    public class OwinContext : IOwinContext, IAuthenticationManager
    {
        public OwinContext()
        {
            Request = new OwinRequest(this);
            Response = new OwinResponse();
            Environment = new Dictionary<string, object>(StringComparer.Ordinal);
        }

        public IOwinRequest Request { get; private set; }
        public IOwinResponse Response { get; private set; }
        public IAuthenticationManager Authentication { get { return this; } }
        public IDictionary<string, object> Environment { get; private set; }

        ClaimsPrincipal IAuthenticationManager.User
        {
            get { return Request.User as ClaimsPrincipal; }
            set { Request.User = value; }
        }
    }
}

namespace Microsoft.Owin.Builder
{
    using global::Owin;

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinMiddleware, OwinMiddleware>> m_Components = new List<Func<OwinMiddleware, OwinMiddleware>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            if (middleware is Type type && typeof(OwinMiddleware).IsAssignableFrom(type))
            {
                m_Components.Add(next => (OwinMiddleware)Activator.CreateInstance(type, new object[] { next }.Concat(args ?? new object[0]).ToArray()));
            }
            else if (middleware is Func<IOwinContext, Func<Task>, Task> handler)
            {
                m_Components.Add(next => new HandlerMiddleware(next, handler));
            }
            else
            {
                throw new ArgumentException("Unsupported middleware " + middleware, nameof(middleware));
            }
            return this;
        }

        /// <summary>The chain of middlewares as a Func&lt;IOwinContext, Task&gt;; past the last one, 404.</summary>
        public object Build(Type returnType)
        {
            OwinMiddleware stage = new NotFoundMiddleware();
            for (int i = m_Components.Count - 1; i >= 0; i--)
            {
                stage = m_Components[i](stage);
            }
            return new Func<IOwinContext, Task>(stage.Invoke);
        }

        public IAppBuilder New()
        {
            return new AppBuilder();
        }

        private sealed class HandlerMiddleware : OwinMiddleware
        {
            private readonly Func<IOwinContext, Func<Task>, Task> m_Handler;
            public HandlerMiddleware(OwinMiddleware next, Func<IOwinContext, Func<Task>, Task> handler) : base(next) { m_Handler = handler; }
            public override Task Invoke(IOwinContext context) { return m_Handler(context, () => Next.Invoke(context)); }
        }

        private sealed class NotFoundMiddleware : OwinMiddleware
        {
            public NotFoundMiddleware() : base(null) { }
            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}
