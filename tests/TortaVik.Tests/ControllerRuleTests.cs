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
    public class ControllerRuleTests : IClassFixture<ControllerFixture>
    {
        readonly ControllerFixture m_F;

        public ControllerRuleTests(ControllerFixture fixture)
        {
            m_F = fixture;
            m_F.Sip.Phones["sip:1001@127.0.0.1"] = "sip:1001@127.0.0.1:5071";
            m_F.Sip.Phones["sip:1002@127.0.0.1"] = "sip:1002@127.0.0.1:5072";
            m_F.Sip.Associations["sip:1002@127.0.0.1"] = Id("ann");
        }

        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// A queue that overflows when no agent is distributed: once the ACD reports the contact's
        /// distribution (0 distributed), the overflow statistics event names the queue, the condition
        /// and the reaction, and the disconnect action clears the customer with the overflow code.
        /// </summary>
        [Fact]
        public void QueueWithoutAgents_RunsItsOverflowAction()
        {
            m_F.Settings.OverflowDisconnectCode = 486;
            Call call = m_F.Sip.NewCall();
            ICtiParty customer = call.AddParty(PartyRole.Customer, "customer", "sip:0471000001@gateway", "sip:5001@127.0.0.1");
            m_F.Controller.EvtPartyOffered(call.Conversation, customer);
            string contactId = call.UserData[ConversationExtraData.ContactId] as string;

            m_F.Dispatcher.SetItemData(DispatcherItemTypes.Contact, contactId, "@@DistributionInfo", "0,0,0", false);

            var overflow = m_F.WaitTrigger<Overflow>(contactId, "@@StatEvent");
            Assert.NotNull(overflow);
            Assert.Equal(OriginatorType.Queue, overflow.OriginatorType);
            Assert.Equal(Id("support-q"), overflow.OriginatorId);
            Assert.Equal(ZalriRex.OverflowCondition.NoAgentLoggedIn, overflow.Condition);
            Assert.Equal(Reaction.Disconnect, overflow.Reaction);
            WaitFor(() => call.Cleared.Contains("customer 486"));

            // With agents distributed the same check keeps the contact in its queue.
            Call other = m_F.Sip.NewCall();
            customer = other.AddParty(PartyRole.Customer, "customer", "sip:0471000002@gateway", "sip:5001@127.0.0.1");
            m_F.Controller.EvtPartyOffered(other.Conversation, customer);
            contactId = other.UserData[ConversationExtraData.ContactId] as string;
            m_F.Dispatcher.SetItemData(DispatcherItemTypes.Contact, contactId, "@@DistributionInfo", "2,1,1", false);
            WaitFor(() => { lock (m_F.Triggers) return m_F.Triggers.Count(t => t.Item1 == contactId && t.Item2 == "@@Enqueue") == 2; });
            Assert.Empty(other.Cleared);
        }

        /// <summary>
        /// Calls that reach no activity: a registered phone is dialed on its registration (an insider
        /// when an agent uses it), with the caller's number; an agent's account reaches the agent's
        /// phone; an outside number goes out on the default carrier; anything else is refused (404).
        /// </summary>
        [Fact]
        public void DirectCalls_AreInterpretedByTheirDestination()
        {
            m_F.Settings.SipCallerIdentification = true;
            m_F.Settings.AllowInboundToAgentAccount = true;
            m_F.Settings.AllowDirectCalls = true;

            Call call = m_F.Sip.NewCall();
            m_F.Controller.EvtPartyOffered(call.Conversation, call.AddParty(PartyRole.Customer, "1001", "sip:1001@127.0.0.1", "sip:1002@127.0.0.1"));
            Destination made = Assert.Single(call.Made);
            Assert.Equal("sip:1002@127.0.0.1:5072?from=1001", made.RawValue);
            Assert.Equal(PartyRole.Insider, made.Role);
            Assert.Equal(Id("ann"), made.Address);

            call = m_F.Sip.NewCall();
            m_F.Controller.EvtPartyOffered(call.Conversation, call.AddParty(PartyRole.Customer, "1001", "sip:1001@127.0.0.1", "sip:2001@127.0.0.1"));
            made = Assert.Single(call.Made);
            Assert.Equal("sip:1002@127.0.0.1:5072?from=1001", made.RawValue);
            Assert.Equal(Id("ann"), made.Address);

            call = m_F.Sip.NewCall();
            m_F.Controller.EvtPartyOffered(call.Conversation, call.AddParty(PartyRole.Customer, "1001", "sip:1001@127.0.0.1", "sip:+3224561234@127.0.0.1"));
            made = Assert.Single(call.Made);
            Assert.Equal("+3224561234?x-cr-prov=default&from=1001", made.RawValue);
            Assert.True(made.ExternalLine);

            call = m_F.Sip.NewCall();
            m_F.Settings.AllowDirectCalls = false;
            m_F.Controller.EvtPartyOffered(call.Conversation, call.AddParty(PartyRole.Customer, "1001", "sip:1001@127.0.0.1", "sip:helpdesk@127.0.0.1"));
            Assert.Empty(call.Made);
            Assert.Equal(new[] { "1001 404" }, call.Cleared);
        }

        /// <summary>
        /// An agent's manual dial of a number on an outbound activity is handed to the dialer as a
        /// manual dial, not as a dial from a search.
        /// </summary>
        [Fact]
        public void ManualDial_IsNotADialFromSearch()
        {
            string dialId = Guid.NewGuid().ToString("N");
            m_F.Dispatcher.AddItem(DispatcherItemTypes.Agent, Id("ann"), null);
            m_F.Dispatcher.TriggerItem(DispatcherItemTypes.Agent, Id("ann"), "@@DoNewCall", new string[] { dialId, "0499123457", Id("sales-out"), null, null });
            WaitFor(() => { lock (m_F.Triggers) return m_F.Triggers.Any(t => t.Item1 == dialId && t.Item2 == "@@DialerManualDial"); });
            Assert.Equal(true, m_F.Data(DispatcherItemTypes.Action, dialId, "@@Manual"));
            Assert.Equal(false, m_F.Data(DispatcherItemTypes.Action, dialId, "@@DialFromSearch"));
        }

        /// <summary>
        /// A controller whose domain has no dispatcher lets the admin configuration add a carrier: the
        /// carrier handlers attached after its own still see the carrier.
        /// </summary>
        [Fact]
        public void CarrierAdded_WithoutDispatcher_IsHandled()
        {
            var domain = ZalriRex.ApplicationServer.Domains.GetDomain(m_F.Database + "-nodispatcher", true);
            domain.Add("AdminAccess", m_F.Admin);
            var controller = new ZalriRex.ApplicationServer.TortaVik(new ControllerSettings { ServerId = "tv2", SiteId = "site", Domain = domain });
            var added = new System.Collections.Generic.List<string>();
            m_F.Admin.CarrierAddedEvent += c => added.Add(c.Id);
            m_F.Execute("insert into Carriers (Id, Description, Code) values ('" + Id("other") + "', 'Other carrier', 'other')");
            m_F.Admin.SyncUpdate();
            controller.Stop();
            Assert.Equal(new[] { Id("other") }, added);
        }
    }
}
