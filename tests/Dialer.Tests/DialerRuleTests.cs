using System;
using System.Collections.Generic;
using System.Linq;
using AppServer.Tests;
using Xunit;
using ZalriRex;

namespace Dialer.Tests
{
    /// <summary>
    /// The dialer's rules through the server, as I1 drives it: pacing per dialing mode (no licence
    /// is granted), and what becomes of contacts not reached.
    /// </summary>
    [Collection("DialerServer")]
    public class DialerRuleTests
    {
        private readonly DialerServer m_Server;

        public DialerRuleTests(DialerServer server)
        {
            m_Server = server;
        }

        [Fact]
        public void Pacing_ProgressiveDialsOnePerReadyAgent_PreviewAndManualRun_LicensedModesDoNotDial()
        {
            DialerServer.Outbound paced = m_Server.Paced, preview = m_Server.Preview;
            using (DispatcherLine line = new DispatcherLine(m_Server.DispatcherPort))
            {
                Assert.StartsWith("res True", line.Ask("hello"));
                Assert.Equal("res True", line.Ask("sink Contact Trigger Data"));
                line.Ready(paced.Agents.Concat(preview.Agents).Concat(m_Server.Power.Agents).Concat(m_Server.Unattended.Agents).ToArray());

                // Progressive: a contact for each ready agent, locked to it; the third waits until
                // an agent is free again.
                DispatcherLine.Event first = line.NextDial(paced.Id, 90000), second = line.NextDial(paced.Id, 90000);
                Assert.True(first != null && second != null, m_Server.Output);
                Assert.Equal(paced.Agents.OrderBy(a => a), new[] { first, second }.Select(e => (string)((object[])e.Value)[7]).OrderBy(a => a));
                Assert.Null(line.NextDial(paced.Id, 2000));
                line.Ended(first.ItemId, "Busy");
                DispatcherLine.Event third = line.NextDial(paced.Id, 90000);
                Assert.NotNull(third);
                Assert.Equal(((object[])first.Value)[7], ((object[])third.Value)[7]);
                Assert.Equal(paced.Contacts.Keys.OrderBy(p => p), new[] { first, second, third }.Select(e => (string)((object[])e.Value)[4]).OrderBy(p => p));

                // Preview: dialed for its agent.
                DispatcherLine.Event previewed = line.NextDial(preview.Id, 90000);
                Assert.NotNull(previewed);
                Assert.Equal(preview.Agents[0], ((object[])previewed.Value)[7]);
                Assert.Equal("0471400011", ((object[])previewed.Value)[4]);

                // Manual: the controller asks for a dial ("@@DialerManualDial" on its item).
                string manual = CampaignData.NewId();
                Assert.StartsWith("res True", line.Ask("add Contact " + manual));
                Assert.StartsWith("res True", line.Ask("set Contact " + manual + " @@Destination 0471600001"));
                Assert.StartsWith("result True", line.Trigger("Contact", manual, "@@DialerManualDial", "manual"));
                DispatcherLine.Event requested = line.Next("@@RequestDial", 10000, e => e.ItemId == manual);
                Assert.NotNull(requested);
                Assert.Equal("0471600001", ((object[])requested.Value)[4]);
                Assert.Equal(true, ((object[])requested.Value)[10]);

                // Power and unattended: no licence, no dial, though their agents are ready.
                Assert.Null(line.NextDial(m_Server.Power.Id, 1000));
                Assert.Null(line.NextDial(m_Server.Unattended.Id, 0));
            }
            Assert.Equal(0, m_Server.Data.SystemData(m_Server.Power.Contacts["0471400021"])["State"]);
            Assert.Equal(0, m_Server.Data.SystemData(m_Server.Unattended.Contacts["0471400031"])["State"]);
        }

        [Fact]
        public void NotReached_SettingsRules_TheirDefaults_CongestionsGiveUp_CallbacksGetTheCallbackRule()
        {
            DialerServer.Outbound rules = m_Server.Rules;
            Dictionary<string, string> reasons = new Dictionary<string, string>
            {
                { "0471500001", "AnsweringMachine" }, { "0471500002", "Fax" }, { "0471500003", "Disturbed" },
                { "0471500004", "DueToNoMoreLinesAvailable" }, { "0471500005", "NoAnswer" },
            };
            using (DispatcherLine line = new DispatcherLine(m_Server.DispatcherPort))
            {
                Assert.StartsWith("res True", line.Ask("hello"));
                Assert.Equal("res True", line.Ask("sink Contact Trigger Data"));
                line.Ready(rules.Agents);
                for (int i = 0; i < reasons.Count; i++)
                {
                    DispatcherLine.Event request = line.NextDial(rules.Id, 90000);
                    Assert.True(request != null, "Dial " + i + "\n" + m_Server.Output);
                    line.Ended(request.ItemId, reasons[(string)((object[])request.Value)[4]]);
                }
            }

            CampaignData data = m_Server.Data;
            Func<string, Dictionary<string, object>> written = phone =>
            {
                Dictionary<string, object> values = null;
                ServerProcess.WaitFor(() => (values = data.SystemData(rules.Contacts[phone]))["LastDialStatus"] != null, 60000);
                return values;
            };
            // The settings' rule: answering machine, retry not before 120 minutes.
            Dictionary<string, object> answeringMachine = written("0471500001");
            Assert.Equal((int)ContactState.AnsweringMachine, answeringMachine["State"]);
            Assert.InRange(((DateTime)answeringMachine["DialStartDate"] - DateTime.Now).TotalMinutes, 119, 120);
            // No rule in the settings: the defaults, retry a fax not before 120 minutes, do not
            // retry a disturbed number.
            Dictionary<string, object> fax = written("0471500002");
            Assert.Equal((int)ContactState.Fax, fax["State"]);
            Assert.InRange(((DateTime)fax["DialStartDate"] - DateTime.Now).TotalMinutes, 119, 120);
            Dictionary<string, object> disturbed = written("0471500003");
            Assert.Equal((int)ContactState.Disturbed, disturbed["State"]);
            Assert.Equal("_DNR", disturbed["CurrentActivity"]);
            // Congested as many times as the settings allow (once here): not reached, not retried.
            Dictionary<string, object> congested = written("0471500004");
            Assert.Equal((int)ContactState.NotReached, congested["State"]);
            Assert.Equal("_DNR", congested["CurrentActivity"]);
            // A callback not reached: the callback rule (by default a callback in 60 minutes, valid
            // 15 more).
            Dictionary<string, object> callback = written("0471500005");
            Assert.Equal((int)ContactState.Callback, callback["State"]);
            Assert.InRange(((DateTime)callback["DialStartDate"] - DateTime.Now).TotalMinutes, 59, 60);
            Assert.InRange(((DateTime)callback["DialEndDate"] - DateTime.Now).TotalMinutes, 74, 75);
        }
    }
}
