using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppServer.Tests;
using Xunit;
using ZalriRex;
using ZalriRex.Dispatcher;

namespace Dialer.Tests
{
    /// <summary>
    /// I1: the dialer application of the shipped configuration, through the dispatcher's line
    /// protocol, playing the agents' sessions ("@@Available") and the controller (it receives the
    /// "@@RequestDial" triggers and answers with "@@DialingProgress"); then with the shipped
    /// controller, TortaVik, which places the dial as a SIP call that sipp answers as the customer.
    /// </summary>
    [Collection("DialerServer")]
    public class DialerJobTests
    {
        private readonly DialerServer m_Server;

        public DialerJobTests(DialerServer server)
        {
            m_Server = server;
        }

        [Fact]
        public void I1_ProgressiveActivityDialsItsContactsForItsAgent_WritesBackTheRules_SkipsTheBlackList_PredictiveWaitsForALicence()
        {
            DialerServer.Outbound progressive = m_Server.Progressive, predictive = m_Server.Predictive;
            string busy = progressive.Contacts["0471100001"], noAnswer = progressive.Contacts["0471100002"], blackListed = progressive.Contacts["0471100003"];
            // The black list of the progressive activity holds the third contact's number.
            m_Server.Get("/blacklist/?action=add&activityid=" + progressive.Id + "&number=0471100003&level=1");

            using (DispatcherLine line = new DispatcherLine(m_Server.DispatcherPort))
            {
                Assert.StartsWith("res True", line.Ask("hello"));
                Assert.Equal("res True", line.Ask("sink Contact Trigger Data"));
                line.Ready(predictive.Agents.Concat(progressive.Agents).ToArray());

                // One dial at a time for the one agent: the controller answers busy for the first
                // contact, no answer for the second.
                Dictionary<string, string> dialed = new Dictionary<string, string>();
                for (int i = 0; i < 2; i++)
                {
                    DispatcherLine.Event request = line.NextDial(progressive.Id, 90000);
                    Assert.True(request != null, "No dial request; dialed " + string.Join(", ", dialed.Keys) + "\n" + m_Server.Output);
                    object[] dial = (object[])request.Value;
                    string destination = (string)dial[4];
                    Assert.Equal(request.ItemId, dial[0]);
                    Assert.Equal(MediaType.Voice, dial[5]);
                    Assert.Equal(progressive.Agents[0], dial[7]);
                    Assert.Equal(true, dial[9]);
                    dialed.Add(destination, request.ItemId);
                    line.Ended(request.ItemId, destination == "0471100001" ? "Busy" : "NoAnswer");
                }
                Assert.Equal(new[] { "0471100001", "0471100002" }, new SortedSet<string>(dialed.Keys));
                // Nothing else is dialed: the black-listed number, the predictive activity (no
                // licence), the two contacts whose next try is later.
                Assert.Null(line.NextDial(progressive.Id, 3000));
                Assert.Null(line.NextDial(predictive.Id, 0));
            }

            // Busy: the settings' rule (RETRY_AT in 10 minutes); no answer: the activity's rule
            // (a callback in 30 minutes, valid 60 more). A progressive dial not reached leaves the
            // dial count alone (ActivityEngine.HandleNotAbleToReach).
            CampaignData data = m_Server.Data;
            Assert.True(ServerProcess.WaitFor(() => data.SystemData(noAnswer)["State"] as int? == (int)ContactState.Callback, 60000), m_Server.Output);
            Dictionary<string, object> busyData = data.SystemData(busy);
            Assert.Equal((int)ContactState.Busy, busyData["State"]);
            Assert.Equal((int)DialDisconnectionReason.Busy, busyData["LastDialStatus"]);
            Assert.Equal(0, busyData["TotalDialed"]);
            Assert.Equal("0471100001", busyData["LastDialedDestination"]);
            Assert.InRange(((DateTime)busyData["DialStartDate"] - DateTime.Now).TotalMinutes, 9, 10);
            Dictionary<string, object> noAnswerData = data.SystemData(noAnswer);
            Assert.Equal((int)DialDisconnectionReason.NoAnswer, noAnswerData["LastDialStatus"]);
            Assert.InRange(((DateTime)noAnswerData["DialStartDate"] - DateTime.Now).TotalMinutes, 29, 30);
            Assert.InRange(((DateTime)noAnswerData["DialEndDate"] - DateTime.Now).TotalMinutes, 89, 90);
            Dictionary<string, object> blackListedData = data.SystemData(blackListed);
            Assert.Equal((int)ContactState.Excluded, blackListedData["State"]);
            Assert.Equal("_DNR", blackListedData["CurrentActivity"]);
            Assert.Equal(0, data.SystemData(predictive.Contacts["0471100004"])["State"]);
            Assert.Contains("<activity id=\"" + progressive.Id + "\"", m_Server.Get("/dialer/"));

            // With the controller, the dials are placed: one customer answers, then hangs up, and the
            // controller tells the dialer (dialing, connected once answered, then ended by a normal
            // clearing); the other refuses at once (486, no 180): ended busy, the Busy rule written back.
            DialerServer.Outbound placed = m_Server.Placed;
            string scenarios = Path.Combine(ServerProcess.RepoRoot, "tests/sipp/");
            using (ServerProcess customer = new ServerProcess("sipp", "-sf " + scenarios + "customer.xml -i 127.0.0.1 -p " + m_Server.CustomerPort + " -m 1 -nostdin", Path.GetTempPath()))
            using (ServerProcess busyLine = new ServerProcess("sipp", "-sf " + scenarios + "busy.xml -i 127.0.0.1 -p " + m_Server.BusyPort + " -m 1 -nostdin", Path.GetTempPath()))
            using (DispatcherLine line = new DispatcherLine(m_Server.Placing.DispatcherPort))
            {
                Assert.StartsWith("res True", line.Ask("hello"));
                Assert.Equal("res True", line.Ask("sink Contact Trigger Data"));
                line.Ready(placed.Agents);
                Dictionary<string, string> dials = new Dictionary<string, string>();
                for (int i = 0; i < 2; i++)
                {
                    DispatcherLine.Event request = line.NextDial(placed.Id, 90000);
                    Assert.True(request != null, m_Server.Placing.Output);
                    dials.Add((string)((object[])request.Value)[4], request.ItemId);
                }
                Assert.True(customer.WaitForExit(20000), customer.Output + "\n" + m_Server.Placing.Output);
                Assert.Matches(@"Successful call\s*\|\s*\d+\s*\|\s*1\s", customer.Output);
                // The states a dial reports up to its end, and the end's reason.
                Func<string, List<string>> progress = dialId =>
                {
                    List<string> states = new List<string>();
                    while (!states.Exists(state => state.StartsWith(DialingState.Undialed + " ")))
                    {
                        DispatcherLine.Event e = line.Next("@@DialingProgress", 20000, x => x.ItemId == dialId);
                        Assert.True(e != null, string.Join(", ", states) + "\n" + m_Server.Placing.Output);
                        string[] values = (string[])e.Value;
                        states.Add((DialingState)Enum.Parse(typeof(DialingState), values[0]) + " " + values[1]);
                    }
                    return states;
                };
                List<string> answered = progress(dials["sip:customer@127.0.0.1:" + m_Server.CustomerPort]);
                Assert.InRange(answered.IndexOf(DialingState.Connected + " _unknown"), answered.IndexOf(DialingState.Dialing + " _unknown") + 1, answered.Count - 2);
                Assert.Equal(DialingState.Undialed + " NormalClearing", answered.Last());
                List<string> busyEnd = progress(dials["sip:busy@127.0.0.1:" + m_Server.BusyPort]);
                Assert.Equal(DialingState.Undialed + " Busy", busyEnd.Last());
                Assert.DoesNotContain(DialingState.Connected + " _unknown", busyEnd);
                Assert.True(busyLine.WaitForExit(20000), busyLine.Output);
            }
            string busyContact = placed.Contacts["sip:busy@127.0.0.1:" + m_Server.BusyPort];
            Assert.True(ServerProcess.WaitFor(() => data.SystemData(busyContact)["State"] as int? == (int)ContactState.Busy, 60000), m_Server.Placing.Output);
            Assert.Equal((int)DialDisconnectionReason.Busy, data.SystemData(busyContact)["LastDialStatus"]);
        }
    }
}
