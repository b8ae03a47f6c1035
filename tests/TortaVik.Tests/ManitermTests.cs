using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using static TortaVik.Tests.ControllerFixture;

namespace TortaVik.Tests
{
    public class ManitermTests : IClassFixture<ControllerFixture>
    {
        readonly ControllerFixture m_F;

        public ManitermTests(ControllerFixture fixture)
        {
            m_F = fixture;
        }

        /// <summary>
        /// C5: the Maniterm add-on, loaded by the application server, is found by its plug-in id: a dial
        /// of an activity whose carrier names it leaves with the add-on's carrier settings
        /// (x-cr-carrier), and a 603 on such a call is an answering machine for the dialer.
        /// </summary>
        [Fact]
        public void DialOnAManitermCarrier_CarriesItsSettings()
        {
            var server = new CRAppServer();
            AppDomain.CurrentDomain.SetData("PerfCountersEnabled", false);
            // What CRAppServer.OnStart does before it loads the add-ons: its monitoring, itself as the
            // AppDomain's application server.
            typeof(CRAppServer).GetField("m_Monitoring", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new NullMonitoring());
            AppDomain.CurrentDomain.SetData("ApplicationServer", server);
            Assert.True(server.AddAddOn("Belnolia.Plugins.Maniterm, Belnolia.Plugins.Maniterm", null, null));
            Assert.IsType<Belnolia.Plugins.Maniterm>(server.GetAddOn("Maniterm"));

            string dialId = Guid.NewGuid().ToString("N");
            m_F.Dispatcher.AddItem(DispatcherItemTypes.Contact, dialId, null);
            m_F.Dispatcher.SetItemData(DispatcherItemTypes.Contact, dialId, new[] { "@@ActivityId", "@@Destination", "@@Media" }, new object[] { Id("sales-out"), "0499123456", ZalriRex.MediaType.Voice }, false);
            m_F.Dispatcher.TriggerItem(DispatcherItemTypes.Contact, dialId, "@@RequestDial", null);

            Call call = null;
            for (int i = 0; i < 600 && call == null; i++)
            {
                Thread.Sleep(50);
                lock (m_F.Sip.Calls)
                    call = m_F.Sip.Calls.FirstOrDefault(c => dialId.Equals(c.UserData.ContainsKey(ConversationExtraData.DialId) ? c.UserData[ConversationExtraData.DialId] : null));
            }
            Assert.NotNull(call);
            Assert.Equal("0499123456?x-cr-prov=mani&x-cr-carrier=ManifoneCarrier;camp=C1;dst=32;amd=1", Assert.Single(call.Made).RawValue);
            Assert.Equal("ManifoneCarrier;camp=C1;dst=32;amd=1", call.Properties["x-cr-carrier"]);

            ICtiParty customer = call.AddParty(PartyRole.Customer, "customer", "sip:0100@127.0.0.1", "sip:0499123456@gateway");
            m_F.Controller.EvtPartyDisconnected(call.Conversation, customer, 603);
            string[] progress = m_F.WaitTrigger<string[]>(dialId, "@@DialingProgress", p => p[1] != ZalriRex.DialDisconnectionReason.Unknown.ToString());
            Assert.NotNull(progress);
            Assert.Equal("AnsweringMachine", progress[1]);
        }
    }
}
