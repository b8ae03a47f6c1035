using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belnolia.Api;
using Belnolia.Api.Admin;
using Belnolia.Api.Admin.Models;
using Belnolia.Api.Realtime.Models;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Owin;
using Xunit;
using YourNamespace.Configuration;

namespace Api.Tests
{
    /// <summary>
    /// The rules the API's jobs rest on, in this process: CORS, modified-property tracking, workflow manifests.
    /// </summary>
    public class ApiRuleTests
    {
        private static IOwinContext Run(Func<IOwinContext, Task> pipeline, string method, string origin, out bool reachedNext, Func<bool> next)
        {
            var context = new OwinContext();
            context.Request.Method = method;
            if (origin != null)
                context.Request.Headers.Set("Origin", origin);
            pipeline(context).Wait();
            reachedNext = next();
            return context;
        }

        /// <summary>
        /// Listed origins are echoed with credentials, others get no CORS header; a preflight of a listed origin
        /// is answered by the middleware; "*" allows any origin without credentials.
        /// </summary>
        [Fact]
        public void CorsAllowsListedOriginsAndAnswersTheirPreflight()
        {
            bool called = false;
            IAppBuilder app = new AppBuilder().UseCorsFromConfig("http://a.test; http://b.test");
            app.Use((context, next) => { called = true; return Task.FromResult(0); });
            var pipeline = (Func<IOwinContext, Task>)app.Build(typeof(Func<IOwinContext, Task>));

            bool reached;
            var allowed = Run(pipeline, "GET", "http://b.test", out reached, () => { bool c = called; called = false; return c; });
            Assert.True(reached);
            Assert.Equal("http://b.test", allowed.Response.Headers.Get("Access-Control-Allow-Origin"));
            Assert.Equal("true", allowed.Response.Headers.Get("Access-Control-Allow-Credentials"));
            Assert.Equal("Origin", allowed.Response.Headers.Get("Vary"));

            var refused = Run(pipeline, "GET", "http://c.test", out reached, () => { bool c = called; called = false; return c; });
            Assert.True(reached);
            Assert.Null(refused.Response.Headers.Get("Access-Control-Allow-Origin"));

            var preflight = Run(pipeline, "OPTIONS", "http://a.test", out reached, () => { bool c = called; called = false; return c; });
            Assert.False(reached);
            Assert.Equal(200, preflight.Response.StatusCode);
            Assert.Equal("Authorization, Content-Type", preflight.Response.Headers.Get("Access-Control-Allow-Headers"));

            app = new AppBuilder().UseCorsFromConfig("*");
            pipeline = (Func<IOwinContext, Task>)app.Build(typeof(Func<IOwinContext, Task>));
            var any = Run(pipeline, "GET", "http://c.test", out reached, () => true);
            Assert.Equal("*", any.Response.Headers.Get("Access-Control-Allow-Origin"));
            Assert.Null(any.Response.Headers.Get("Access-Control-Allow-Credentials"));
        }

        /// <summary>
        /// A tracked model remembers the properties the JSON held (nested ones dotted), gets the defaults of those
        /// it lacked, refuses an incomplete identifier, and is written back as one plain object.
        /// </summary>
        [Fact]
        public void ModifiedPropertiesAreTrackedAndDefaultsApplied()
        {
            var converter = new HelperJsonConverter();
            var ivr = JsonConvert.DeserializeObject<ContactIvrData>("{ \"Queue\": \"Q\", \"Overflow\": { \"ForceOverflow\": true } }", converter);
            var modified = ivr.GetModifiedProperties().ToList();
            Assert.Contains("Queue", modified);
            Assert.Contains("Overflow.ForceOverflow", modified);
            Assert.DoesNotContain("Voicemail", modified);

            var processor = JsonConvert.DeserializeObject<ProcessorCreationData>("{ \"Description\": \"p\", \"Resource\": \"r\" }", converter);
            Assert.Equal(Belnolia.Api.Admin.Models.MediaType.Voice, processor.MediaType);
            processor = JsonConvert.DeserializeObject<ProcessorCreationData>("{ \"Description\": \"p\", \"Resource\": \"r\", \"MediaType\": 2 }", converter);
            Assert.Equal(Belnolia.Api.Admin.Models.MediaType.Chat, processor.MediaType);

            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Identifier>("{ }", converter));

            var written = JObject.Parse(JsonConvert.SerializeObject(new ContactIvrData { Queue = "Q" }, converter));
            Assert.Equal("Q", (string)written["Queue"]);
        }

        /// <summary>
        /// Manifest events are matched with dots as underscores and without case, the name defaults to the
        /// folder's, parameters keep their value or inner XML, and a manifest without id is refused.
        /// </summary>
        [Fact]
        public void ManifestsAreParsed()
        {
            string folder = Path.Combine(Path.GetTempPath(), "manifest-" + Guid.NewGuid().ToString("N"), "Dialer");
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "manifest.xml");
                Guid id = Guid.NewGuid();
                File.WriteAllText(file, "<workflow id='" + id + "'>" +
                    "<handler for='dialer.outboundBeforeDial' type='xamlsource' source='dial.xaml'/>" +
                    "<parameters><parameter id='a' value='1'/><parameter id='a' value='2'/><parameter id='x'><b>c</b></parameter><parameter value='lost'/></parameters></workflow>");
                var manifest = new WorkflowManifest(file);
                Assert.Equal(id, manifest.Id);
                Assert.Equal("Dialer", manifest.Name);
                var handler = manifest.Handlers.Single();
                Assert.Equal(WorkflowEventCodes.Dialer_OutboundBeforeDial, handler.EventCode);
                Assert.Equal(WorkflowExecutionModes.XamlSource, handler.ExecutionMode);
                Assert.Equal("1,2", manifest.Parameters["a"]);
                Assert.Equal("<b>c</b>", manifest.Parameters["x"]);
                Assert.Equal(2, manifest.Parameters.Count);

                // An event the manifest does not handle runs nothing.
                Assert.Null(new BelnoliaWorkflowExecutionInstance().Execute(manifest, "Agent.Qualification"));

                File.WriteAllText(file, "<workflow name='x'/>");
                Assert.Throws<InvalidCastException>(() => new WorkflowManifest(file));
                File.WriteAllText(file, "<workflow id='" + id + "'><handler for='Nothing' type='Compiled' source='x'/></workflow>");
                Assert.Throws<ArgumentException>(() => new WorkflowManifest(file));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
