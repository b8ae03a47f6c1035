using System;
using System.Linq;
using Belnolia.Api;
using Belnolia.Api.Models;
using Belnolia.Api.Realtime.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZalriRex.Dispatcher;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// The realtime contact and dynamic parameter services of Domain["ApiManager"] on the dispatcher, and the
    /// workflow controller as the agent sessions call it.
    /// </summary>
    public class RealtimeTests : IClassFixture<InProcessApi>
    {
        private readonly InProcessApi m_Api;
        private readonly IApiManager m_Manager;

        public RealtimeTests(InProcessApi api)
        {
            m_Api = api;
            m_Manager = (IApiManager)api.Domain["ApiManager"];
        }

        [Fact]
        public void G3_RealtimeContactReadsAndSetsTheContactOnTheDispatcher()
        {
            string id = Guid.NewGuid().ToString("N");
            var dispatcher = new DispatcherClient(m_Api.Dispatcher, DispatcherItemTypes.Contact, DispatcherEventTypes.None, DispatcherDataModes.NoData);
            dispatcher.AddItem(DispatcherItemTypes.Contact, id);
            dispatcher.SetItemData(DispatcherItemTypes.Contact, id,
                new[] { "@@Skills", "@@Language", "CRIVRqueue", "CRIVRstate", "x-cr-ani", "custom" },
                new object[] { "sales 10 50(30) support 5 20", "fr 1 1", "Q1", "1", "0470123456", "blue" });

            Contact contact = m_Manager.RealtimeContactApi.GetContact(id);
            Assert.Equal(new[] { "sales", "support" }, contact.Skills.Select(s => s.Id));
            Assert.Equal(50f, contact.Skills[0].FinalLevel);
            Assert.Equal(30f, contact.Skills[0].DecreaseDuration);
            Assert.Equal("fr", contact.Languages.Single().Id);

            ContactIvr ivr = m_Manager.RealtimeContactApi.GetContactIvr(id);
            Assert.Equal("Q1", ivr.Queue);
            Assert.Equal("0470123456", ivr.Parameters.Ani);
            Assert.Equal(IvrState.Started, ivr.State);
            Assert.Equal("blue", m_Manager.RealtimeContactApi.GetContactMetadataList(id).Single().Value);

            // An update carries only what the request set, as the API's JSON formatter reads it.
            var update = JsonConvert.DeserializeObject<ContactIvrData>("{ \"Queue\": \"Q2\", \"State\": \"Completed\" }", new HelperJsonConverter(), new StringEnumConverter());
            ivr = m_Manager.RealtimeContactApi.UpdateContactIvr(id, update);
            Assert.Equal("Q2", ivr.Queue);
            Assert.Equal(IvrState.Completed, ivr.State);
            Assert.Equal("1", dispatcher.GetItemData(DispatcherItemTypes.Contact, id, "CRIVRend"));
            Assert.Equal("0470123456", ivr.Parameters.Ani);

            Assert.Null(m_Manager.RealtimeContactApi.GetContact("nobody"));
            Assert.Null(m_Manager.DynamicParamsApi.ListContactDynamicParameters(id));
        }

        /// <summary>
        /// The agent sessions invoke a workflow by id with OnQualificationDone, the manifest names the event
        /// Agent.Qualification: one event, and the result comes back by argument name.
        /// </summary>
        [Fact]
        public void InternalInvokeByWorkflowIdAndEventCode()
        {
            var result = m_Manager.WorkflowController.Invoke(m_Api.WorkflowId.ToString(), WorkflowEventCodes.OnQualificationDone,
                new AgentContactInfo { CustomerId = "C7" }, new AgentQualificationAction { Id = "Q" }, null, "<s mode='m'/>");
            var action = (AgentQualificationAction)result["QualificationAction"];
            Assert.Equal(QualificationActionType.RetryNotBefore, action.Action);
            Assert.Equal(TimeSpan.FromMinutes(5), action.RetryDelay);
            Assert.Equal("C7/m", action.Memo);
            Assert.Null(m_Manager.WorkflowController.Invoke(m_Api.WorkflowId, WorkflowEventCodes.Dialer_OutboundBeforeDial));
        }
    }
}
