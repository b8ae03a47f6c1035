using System;
using System.Linq;
using System.Threading;
using Xunit;
using ZalriRex.ApplicationServer;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using static TortaVik.Tests.ControllerFixture;

namespace TortaVik.Tests
{
    public class ControllerJobTests : IClassFixture<ControllerFixture>
    {
        readonly ControllerFixture m_F;

        public ControllerJobTests(ControllerFixture fixture)
        {
            m_F = fixture;
        }

        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// C3: a call from a gateway to the inbound activity's number is offered by the controller: the
        /// contact and its data appear on the dispatcher, the offered and accepted statistics events are
        /// sent, the contact is handed to the ACD on the activity's queue; an agent's @@DoHangup ends the
        /// call.
        /// </summary>
        [Fact]
        public void InboundCall_IsOfferedQueuedAndHungUp()
        {
            Call call = m_F.Sip.NewCall();
            ICtiParty customer = call.AddParty(PartyRole.Customer, "customer", "sip:0471234567@gateway", "sip:5000@127.0.0.1");

            m_F.Controller.EvtPartyOffered(call.Conversation, customer);

            string contactId = call.UserData[ConversationExtraData.ContactId] as string;
            Assert.Equal(32, contactId.Length);
            Assert.Equal("tv1", m_F.Data(DispatcherItemTypes.Contact, contactId, "@@ControllerId"));
            Assert.Equal(Id("sales-in"), m_F.Data(DispatcherItemTypes.Contact, contactId, "@@ActivityId"));
            Assert.Equal(call.Id, m_F.Data(DispatcherItemTypes.Contact, contactId, "@@LowerLevelInfo"));
            Assert.Equal(Id("sales-q"), m_F.Data(DispatcherItemTypes.Contact, contactId, "@@Queue"));
            Assert.Equal("10", m_F.Data(DispatcherItemTypes.Contact, contactId, "@@InitialProfit"));

            var offered = m_F.WaitTrigger<PhoneContactOffered>(contactId, "@@StatEvent");
            Assert.NotNull(offered);
            Assert.Equal(Id("sales-in"), offered.ActivityId);
            Assert.Equal("5000", offered.Destination);
            Assert.Equal("0471234567", offered.Originator);
            Assert.Equal("site", offered.SiteId);
            Assert.Equal("tv1", offered.ServerId);
            Assert.Equal(call.Id, offered.LowLevelInfo);
            Assert.NotNull(m_F.WaitTrigger<PhoneContactAccepted>(contactId, "@@StatEvent"));
            WaitFor(() => { lock (m_F.Triggers) return m_F.Triggers.Any(t => t.Item1 == contactId && t.Item2 == "@@Enqueue"); });

            m_F.Dispatcher.AddItem(DispatcherItemTypes.Agent, Id("ann"), null);
            m_F.Dispatcher.TriggerItem(DispatcherItemTypes.Agent, Id("ann"), "@@DoHangup", contactId);
            WaitFor(() => call.Cleared.Contains("all"));
        }
    }
}
