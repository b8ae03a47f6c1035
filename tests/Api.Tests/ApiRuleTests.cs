using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Belnolia.Api;
using Belnolia.Api.Admin;
using Belnolia.Api.Admin.Models;
using Belnolia.Api.Realtime.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// The rules the API's jobs rest on, in this process: modified-property tracking, workflow manifests.
    /// </summary>
    public class ApiRuleTests
    {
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
        /// Basic credentials are an agent's account and password: a user name given again as its
        /// password, with no agent of that account, is not signed in.
        /// </summary>
        [Fact]
        public void BasicCredentialsAreCheckedAgainstTheAgents()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/core/account");
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("jane:jane")));
            var context = new HttpAuthenticationContext(new HttpActionContext { ControllerContext = new HttpControllerContext { Request = request } }, null);
            new BasicAuthenticationAttribute().AuthenticateAsync(context, CancellationToken.None).Wait();
            Assert.Null(context.Principal);
            Assert.NotNull(context.ErrorResult);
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
