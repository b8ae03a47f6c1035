extern alias helpers;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Dispatcher.Tests;
using Xunit;
using ZalriRex.Data;
using Reporting = helpers::ZalriRex.Reporting;

namespace Statistics.Tests
{
    /// <summary>
    /// The server with one answered inbound call sent as the controllers send it: the agent's login
    /// and readiness, then the call's "@@StatEvent" triggers.
    /// </summary>
    public sealed class AnsweredCallFixture : IDisposable
    {
        public readonly StatisticsServer Server = new StatisticsServer();
        public readonly string ContactId = "call-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public AnsweredCallFixture()
        {
            using (LineClient client = Server.Connect())
            {
                Server.AgentReady(client);
                Server.Run(client, ContactId, Scenario.Answered(Server.Admin, ContactId));
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class StatisticsJobTests : IClassFixture<AnsweredCallFixture>
    {
        private readonly AnsweredCallFixture m_Call;
        private StatisticsServer Server { get { return m_Call.Server; } }

        public StatisticsJobTests(AnsweredCallFixture call)
        {
            m_Call = call;
        }

        /// <summary>
        /// H3: the event server writes the dispatcher triggers to the events database: the agent's
        /// login ("@@SessionState") and the controller's event objects ("@@StatEvent"), each under its
        /// class number with its properties encoded under their EventClassData keys.
        /// </summary>
        [Fact]
        public void EventServerWritesTriggersToTheEventsDatabase()
        {
            var login = Server.WaitForRows("Events", "SELECT Parameters FROM Events WHERE EventId = @p0", (int)EventClassNames.AgentLogin);
            Assert.Contains(login, r => ((string)r["Parameters"]).Split('&').Contains((int)EventClassData.AgentId + "=" + Server.Admin.AgentId));
            string contact = (int)EventClassData.ContactId + "=" + m_Call.ContactId;
            var offered = Server.WaitForRows("Events", "SELECT Parameters FROM Events WHERE EventId = @p0", (int)EventClassNames.PhoneContactOffered);
            string parameters = (string)offered.Select(r => r["Parameters"]).Single(p => ((string)p).EndsWith(contact));
            Assert.Contains((int)EventClassData.ActivityId + "=" + Server.Admin.ActivityId, parameters);
            Server.WaitForRows("Events", "SELECT Parameters FROM Events WHERE EventId = @p0", (int)EventClassNames.ContactDisconnected);
        }

        /// <summary>
        /// H1: the supervision state machine publishes the agent's and the queue's KPIs as
        /// Supervision items that a line client sees: the queue received and processed the call.
        /// </summary>
        [Fact]
        public void SupervisorPublishesAgentAndQueueKpis()
        {
            string[] agent = Published("Agent_" + Server.Admin.AgentId, "@@RealTime", v => true);
            Assert.NotEmpty(agent[0]);
            // QueueHistory's published order: Received, ReceivedTime, Processed, ...
            string[] queue = Published("Queue_" + Server.Admin.QueueId, "@@History", v => v[0] == "1" && v[2] == "1");
            Assert.Equal("1", queue[0]);
        }

        /// <summary>
        /// H2: the reporting state machine writes the call, its queue and the agent's states to the
        /// reporting database; the call's duration runs from its offer to its end.
        /// </summary>
        [Fact]
        public void ReportingWritesContactQueueAndAgentStateRows()
        {
            var contact = Server.WaitForRows("Reporting", "SELECT ActivityId, Originator, Duration FROM VoiceContacts WHERE Id = @p0", m_Call.ContactId).Single();
            Assert.Equal(Server.Admin.ActivityId, contact["ActivityId"]);
            Assert.InRange(Convert.ToInt32(contact["Duration"]), 0, 120);
            Assert.Equal("3211", contact["Originator"]);
            var queue = Server.WaitForRows("Reporting", "SELECT QueueId, Abandoned FROM Queues WHERE ContactId = @p0", m_Call.ContactId).Single();
            Assert.Equal(Server.Admin.QueueId, queue["QueueId"]);
            Assert.Equal(false, queue["Abandoned"]);
            Server.WaitForRows("Reporting", "SELECT StateId FROM AgentStates WHERE AgentId = @p0", Server.Admin.AgentId);
        }

        /// <summary>
        /// H4: the reporting add-on's engine imports the events database in its own AppDomain and
        /// keeps its position across a restart: after it the import goes on from the saved event,
        /// the imported call is not written again, and a new call is.
        /// </summary>
        [Fact]
        public void ReportingEngineKeepsItsPositionAcrossARestart()
        {
            Server.WaitForRows("Reporting", "SELECT Id FROM VoiceContacts WHERE Id = @p0", m_Call.ContactId);
            // The engine saves its position after a pass that read events; the next pass logs it.
            long last = Convert.ToInt64(Server.Rows("Events", "SELECT MAX(Ident) AS Last FROM Events")[0]["Last"]);
            Assert.True(ServerProcess.WaitFor(() => Regex.Matches(Server.Output, "LoadEventFormDB. CurrentID: (\\d+)").Cast<Match>().Any(m => long.Parse(m.Groups[1].Value) >= last), 180000), Server.Output);
            int before = Server.Output.Length;
            Server.Restart();
            Assert.True(ServerProcess.WaitFor(() => Regex.IsMatch(Server.Output, "LoadEventFormDB. CurrentID: \\d"), 60000), Server.Output);
            Assert.Matches("LoadEventFormDB. CurrentID: [1-9]", Regex.Match(Server.Output, "LoadEventFormDB. CurrentID: -?\\d+").Value);

            string second = m_Call.ContactId + "-2";
            using (LineClient client = Server.Connect())
            {
                Server.AgentReady(client);
                Server.Run(client, second, Scenario.Answered(Server.Admin, second));
            }
            Server.WaitForRows("Reporting", "SELECT Id FROM VoiceContacts WHERE Id = @p0", second);
            Assert.Single(Server.Rows("Reporting", "SELECT Id FROM VoiceContacts WHERE Id = @p0", m_Call.ContactId));
        }

        /// <summary>
        /// The first value published under a Supervision item's key that satisfies the condition,
        /// decoded from the line protocol's serialized string array.
        /// </summary>
        private string[] Published(string item, string key, Func<string[], bool> condition)
        {
            string[] found = null;
            Server.Watcher.Take(line =>
            {
                int value = line.IndexOf(" =", StringComparison.Ordinal);
                if (!line.StartsWith("event ", StringComparison.Ordinal) || value < 0 || !line.Contains(":" + item + ":") || !line.Substring(0, value).EndsWith(" " + key))
                    return false;
                var values = (string[])new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(line.Substring(value + 2))));
                if (!condition(values))
                    return false;
                found = values;
                return true;
            }, item + " " + key);
            return found;
        }
    }

    public class ReportHelperTests
    {
        /// <summary>
        /// H5: the report helpers answer from their resources: a duration in hours, minutes and
        /// seconds, a language string by id and language, and an unknown id as itself.
        /// </summary>
        [Fact]
        public void ReportHelpersFormatAndTranslate()
        {
            Assert.Equal("1h 01m 01s", Reporting.FormatDuration(3661, "", "en"));
            Assert.Equal("log in", Reporting.LanguageString("AgAction1", "", "fr"));
            Assert.Equal("NoSuchString", Reporting.LanguageString("NoSuchString", "", "en"));
        }
    }
}
