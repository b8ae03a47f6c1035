using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tests.Common;
using Xunit;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.Reporting;
using ZalriRex.Statistics;
using ZalriRex.Supervision;

namespace Statistics.Tests
{
    /// <summary>The admin database the rule tests share.</summary>
    public sealed class AdminFixture : IDisposable
    {
        public readonly AdminData Data;
        public readonly AdminAccess Access;

        public AdminFixture()
        {
            if (AppDomain.CurrentDomain.GetData("Monitoring") == null)
                AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            Data = new AdminData("StatRules");
            Access = Data.Open();
        }

        public void Dispose()
        {
            Access.Stop();
        }
    }

    /// <summary>
    /// The rules the jobs rest on, through the state machines and the event import in this process:
    /// the events go to StateMachine.ProcessEvent as the event server's queue hands them on.
    /// </summary>
    public class StatisticsRuleTests : IClassFixture<AdminFixture>
    {
        private readonly AdminData m_Admin;
        private readonly StateMachineSupervisor m_Supervisor;
        private readonly AdminAccess m_Access;
        private long m_EventId;

        public StatisticsRuleTests(AdminFixture admin)
        {
            m_Admin = admin.Data;
            m_Access = admin.Access;
            // No dispatcher: the published items go nowhere, the counts stay in the state machine.
            m_Supervisor = new StateMachineSupervisor(new DispatcherClient(), admin.Access);
            foreach (Events e in Scenario.AgentReady(m_Admin))
                Process(e);
        }

        private void Process(Events e)
        {
            Process(e, DateTime.UtcNow);
        }

        private void Process(Events e, DateTime time)
        {
            e.EventId = ++m_EventId;
            e.UTCDateTime = time;
            m_Supervisor.ProcessEvent(e);
        }

        /// <summary>A contact's steps: all at <paramref name="begin"/> but the last, its end, at <paramref name="end"/>.</summary>
        private void Process(List<Scenario.Step> steps, DateTime begin, DateTime end)
        {
            for (int i = 0; i < steps.Count; i++)
                Process(steps[i].Event, i == steps.Count - 1 ? end : begin);
        }

        private ContactState StateOf(string contactId)
        {
            ContactDescription contact;
            return m_Supervisor.ContactList.TryGetValue(contactId, out contact) ? contact.ContactStateList.Current.Value : ContactState.Finished;
        }

        private AgentStates Agent
        {
            get { return m_Supervisor.AgentList[m_Admin.AgentId].AgentStateList.Current.Value; }
        }

        /// <summary>
        /// An answered call moves the contact from the system to the queue, to talking, and out of
        /// the state machine when the customer hangs up; the agent goes from waiting to working on
        /// it and back.
        /// </summary>
        [Fact]
        public void AnsweredCallMovesContactAndAgentThroughTheirStates()
        {
            Assert.Equal(AgentStates.WaitingForNextCall, Agent);
            var seen = new List<ContactState>();
            var agent = new List<AgentStates>();
            foreach (Scenario.Step step in Scenario.Answered(m_Admin, "answered"))
            {
                Process(step.Event);
                seen.Add(StateOf("answered"));
                agent.Add(Agent);
            }
            Assert.Equal(string.Join(",", new[] { ContactState.InSystem, ContactState.Queued, ContactState.Queued, ContactState.Talking, ContactState.Talking, ContactState.Talking, ContactState.Finished }.Select(s => (int)s)), string.Join(",", seen.Select(s => (int)s)));
            Assert.Equal(AgentStates.In_Work, agent[3]);
            Assert.Equal(AgentStates.WaitingForNextCall, agent.Last());
        }

        /// <summary>
        /// Two calls wait at once; one is answered, the other abandoned in the queue: the queue
        /// counts both as received, one processed and one abandoned, and keeps the peak of two
        /// waiting; the inbound activity counts its active contacts up to two and back to none.
        /// </summary>
        [Fact]
        public void QueueAndActivityCountAnsweredAbandonedAndPeaks()
        {
            ZalriRex.Statistics.Queue queue = m_Supervisor.Queue[m_Admin.QueueId];
            Inbound inbound = m_Supervisor.Inbound[m_Admin.ActivityId];
            int received = queue.History.Received, processed = queue.History.Processed, abandoned = queue.History.Abandoned;

            var answered = Scenario.Answered(m_Admin, "peak-answered");
            var dropped = Scenario.Abandoned(m_Admin, "peak-abandoned");
            foreach (Scenario.Step step in answered.Take(2).Concat(dropped.Take(2)))
                Process(step.Event);
            Assert.Equal(2, queue.RealTime.Waiting);
            Assert.Equal(2, inbound.RealTime.ActiveContacts);

            foreach (Scenario.Step step in answered.Skip(2).Concat(dropped.Skip(2)))
                Process(step.Event);
            Assert.Equal(0, queue.RealTime.Waiting);
            Assert.Equal(received + 2, queue.History.Received);
            Assert.Equal(processed + 1, queue.History.Processed);
            Assert.Equal(abandoned + 1, queue.History.Abandoned);
            Assert.True(queue.History.MaxQueueSize >= 2);
            Assert.Equal(0, inbound.RealTime.ActiveContacts);
            Assert.Equal(2, inbound.RealTime.PeakActiveContacts);
            Assert.Equal(0, inbound.RealTime.PeakActiveContacts);
        }

        /// <summary>
        /// A contact's total time runs from its offer to its end: a call abandoned in the queue after
        /// 5 s and one answered and hung up after 35 s give the activity's received, abandoned and
        /// handled times and the agent's handled time; a web chat left after 10 s and one ended after
        /// 37 s add theirs, and the agent's chat time.
        /// </summary>
        [Fact]
        public void ContactTimesRunFromOfferToEnd()
        {
            Inbound inbound = m_Supervisor.Inbound[m_Admin.ActivityId];
            DateTime start = DateTime.UtcNow;
            Process(Scenario.Abandoned(m_Admin, "timed-abandoned"), start, start.AddSeconds(5));
            Process(Scenario.Answered(m_Admin, "timed-answered"), start.AddSeconds(5), start.AddSeconds(40));
            Assert.Equal(TimeSpan.FromSeconds(5), inbound.History.AbandonedTime);
            Assert.Equal(TimeSpan.FromSeconds(35), inbound.History.HandledByAgentTime);
            Assert.Equal(TimeSpan.FromSeconds(40), inbound.History.ReceievedTime);
            Assert.Equal(TimeSpan.FromSeconds(35), m_Supervisor.AgentList[m_Admin.AgentId].SupervisionHistory.ContactHandledTime);

            // A web chat is first recorded queued, not dialling: one left while waiting after 10 s,
            // one taken by the agent and ended after 37 s.
            Process(Scenario.Abandoned(m_Admin, "timed-chat-abandoned", true), start.AddSeconds(40), start.AddSeconds(50));
            Process(Scenario.ChatAnswered(m_Admin, "timed-chat-answered"), start.AddSeconds(40), start.AddSeconds(77));
            Assert.Equal(TimeSpan.FromSeconds(15), inbound.History.AbandonedTime);
            Assert.Equal(TimeSpan.FromSeconds(72), inbound.History.HandledByAgentTime);
            Assert.Equal(TimeSpan.FromSeconds(87), inbound.History.ReceievedTime);
            Assert.Equal(1, m_Supervisor.AgentList[m_Admin.AgentId].SupervisionHistory.ContactChatHandled);
            Assert.Equal(TimeSpan.FromSeconds(37), m_Supervisor.AgentList[m_Admin.AgentId].SupervisionHistory.ContactChatHandledTime);
        }

        /// <summary>
        /// A call offered on an inbound activity the supervisor does not know yet (not in the admin
        /// configuration it started with) gets its activity item, which counts the call.
        /// </summary>
        [Fact]
        public void CallOnAnActivityNotYetKnownMakesItsInboundItem()
        {
            string activityId = Guid.NewGuid().ToString("N");
            Process(new PhoneContactOffered { ContactId = "unknown-activity", ActivityId = activityId, CampaignId = m_Admin.CampaignId, Originator = "3211", Destination = "100" });
            Inbound inbound;
            Assert.True(m_Supervisor.Inbound.TryGetValue(activityId, out inbound));
            Assert.Equal(activityId, inbound.Id);
            Assert.Equal(1, inbound.RealTime.ActiveContacts);
        }

        /// <summary>
        /// A start on a saved state, as the event server starts: the saved agent keeps its state, and
        /// an agent added to the admin database since the save stands beside it, by its account.
        /// </summary>
        [Fact]
        public void AgentAddedSinceTheSaveStandsBesideTheSavedState()
        {
            string folder = Path.Combine(Path.GetTempPath(), "statsave" + Guid.NewGuid().ToString("N")), newcomer = Guid.NewGuid().ToString("N");
            var saving = new StateMachineSupervisor(new DispatcherClient(), m_Access, folder);
            saving.Config.SaveStateMachine = true;
            foreach (Events e in Scenario.AgentReady(m_Admin))
            {
                e.UTCDateTime = DateTime.UtcNow;
                saving.ProcessEvent(e);
            }
            saving.ProcessEvent(new StateMachineSave());
            SqlServerStandIn.Scalar(m_Admin.Database, "INSERT INTO Agents (Id, Account, Active, AdministrationLevel, State) VALUES (@p0, 'newcomer', 1, 0, 1)", newcomer);
            AdminAccess access = m_Admin.Open();
            try
            {
                var started = new StateMachineSupervisor(new DispatcherClient(), access, folder);
                started.Config.SaveStateMachine = true;
                started.LoadStatMachine();
                Assert.Equal("newcomer", started.AgentList[newcomer].Parameters.AgentAccount);
                Assert.Equal(AgentStates.WaitingForNextCall, started.AgentList[m_Admin.AgentId].AgentStateList.Current.Value);
            }
            finally
            {
                access.Stop();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Events stored as the event server stores them (their properties encoded under their
        /// EventClassData keys) come back from the event import with the same values: texts with
        /// the separators of the encoding, enumerations, numbers and the ids the import reads
        /// under other names (the agent's team of AgentDialing, the script of ContactInitiated).
        /// </summary>
        [Fact]
        public void EventParametersDecodeBackThroughTheImport()
        {
            var connection = new DBConnectionProperties(SqlServerStandIn.ConnectionString("StatEvents" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            var database = new EventsDatabase(null, "ZalriRex.Data.SQLDatalink, CRDatalink", connection, 60, true);
            var sent = new Events[]
            {
                new PhoneContactOffered { ContactId = "c1", ActivityId = m_Admin.ActivityId, Originator = "+32 2 555", UUI = "a=1&b=2%", ContactType = MediaType.Voice },
                new Dequeue { ContactId = "c1", QueueId = m_Admin.QueueId, Direction = ContactDirection.Inbound, RepresentativeCount = 3, BroadcastedEstimatedWaiting = 40 },
                new AgentDialing { ContactId = "c1", AgentId = m_Admin.AgentId, TeamId = m_Admin.TeamId },
                new ContactDisconnected { ContactId = "c1", DisconnectParty = DisconnectParty.Customer, MappedReason = MappedReason.Busy },
                new ContactInitiated { ContactId = "c1", AgentId = m_Admin.AgentId, ScriptId = "script1" },
                new PhoneContactDialing { ContactId = "c2", ActivityId = m_Admin.ActivityId, Destination = "0471000001", ContactType = MediaType.Voice, LockedDialing = true, EnqueuedCallback = true },
            };
            DateTime time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            foreach (Events e in sent)
                Assert.True(database.AddEvent(time, 120, "site", "server", ((int)Enum.Parse(typeof(EventClassNames), e.GetType().Name)).ToString(), e.EncodeParameter()) > 0);

            var received = new BlockingCollection<object>();
            var import = new EventImport(null, "ZalriRex.Data.SQLDatalink, CRDatalink", connection, false, 100, 60, -1, false);
            import.SetCallbackQueue(e => received.Add(e));
            import.LoadEventFormDB();
            var back = new List<object>();
            object item;
            while (back.Count < sent.Length && received.TryTake(out item, 10000))
                back.Add(item);

            var offered = Assert.IsType<PhoneContactOffered>(back[0]);
            Assert.Equal("c1", offered.ContactId);
            Assert.Equal("+32 2 555", offered.Originator);
            Assert.Equal("a=1&b=2%", offered.UUI);
            Assert.Equal(m_Admin.ActivityId, offered.ActivityId);
            Assert.Equal(time, offered.UTCDateTime);
            Assert.Equal(TimeSpan.FromMinutes(120), offered.TimezoneOffset);
            var dequeue = Assert.IsType<Dequeue>(back[1]);
            Assert.Equal(m_Admin.QueueId, dequeue.QueueId);
            Assert.Equal(3, dequeue.RepresentativeCount);
            Assert.Equal(40, dequeue.BroadcastedEstimatedWaiting);
            var dialing = Assert.IsType<AgentDialing>(back[2]);
            Assert.Equal(m_Admin.AgentId, dialing.AgentId);
            Assert.Equal(m_Admin.TeamId, dialing.TeamId);
            var disconnected = Assert.IsType<ContactDisconnected>(back[3]);
            Assert.Equal(DisconnectParty.Customer, disconnected.DisconnectParty);
            Assert.Equal(MappedReason.Busy, disconnected.MappedReason);
            Assert.Equal("script1", Assert.IsType<ContactInitiated>(back[4]).ScriptId);
            var dialed = Assert.IsType<PhoneContactDialing>(back[5]);
            Assert.Equal("0471000001", dialed.Destination);
            Assert.True(dialed.LockedDialing && dialed.EnqueuedCallback);
            Assert.Equal(back.Select(e => ((Events)e).EventId), back.Select(e => ((Events)e).EventId).OrderBy(i => i));
        }

        /// <summary>
        /// Every publishing touches the supervisor's "State Machine" item on the dispatcher: the
        /// first update finds no item and adds it, the later ones update it without a failed write.
        /// </summary>
        [Fact]
        public void PublishingTouchesTheStateMachineItem()
        {
            var dispatcher = new MainDispatcher();
            var added = new BlockingCollection<string>();
            dispatcher.RegisterEventSink(DispatcherItemTypes.Supervision, DispatcherEventTypes.AddItem, DispatcherDataModes.NoData, "touch",
                (sink, info, key, value) => { added.Add(info.SourceId); return null; });
            var supervisor = new StateMachineSupervisor(new DispatcherClient(dispatcher, DispatcherItemTypes.Supervision, DispatcherEventTypes.None, DispatcherDataModes.NoData), m_Access);
            var log = new RecordingMonitoring();
            DispatcherPublisher.Monitoring = log;
            try
            {
                supervisor.DispatcherPublisher.StartProcessing();
                supervisor.ProcessEvent(new StateMachineDispatchSupValues());
                supervisor.ProcessEvent(new StateMachineDispatchSupValues());
                // Queued after both touches, on the publisher's one queue.
                supervisor.DispatcherPublisher.AddToQueue(new DispatcherPublisherArg("after", DispatcherItemTypes.Supervision, DisptacherAction.Add, new string[0], new object[0]));
                string id;
                while (added.TryTake(out id, 10000) && id != "after") { }
                Assert.Equal("after", id);
                Assert.Single(log.Lines, l => l.Contains("failed") && l.Contains("State Machine"));
            }
            finally
            {
                DispatcherPublisher.Monitoring = null;
            }
        }

        /// <summary>The outgoing action time is a duration as the other times: added to, it is published in ms.</summary>
        [Fact]
        public void OutgoingActionTimeIsADuration()
        {
            var production = new Production();
            production.AddToValue(TimeSpan.FromSeconds(2), SupProduction.OutgoingActionTime);
            Assert.Equal("2000", production.GetDispatcherValues()[(int)SupProduction.OutgoingActionTime]);
        }

        /// <summary>
        /// A ready agent moves to a team the supervisor does not know yet: the team's item is made
        /// with its id, and the agent is a member of it.
        /// </summary>
        [Fact]
        public void AgentMovedToAnUnknownTeamIsItsMember()
        {
            string teamId = Guid.NewGuid().ToString("N");
            Process(new AgentTeamChange { AgentId = m_Admin.AgentId, TeamId = teamId });
            TeamDescription team = m_Supervisor.Teams[teamId];
            Assert.Equal(teamId, team.Id);
            Assert.Contains(m_Admin.AgentId, team.Agents);
        }

        /// <summary>Keeps the lines logged with a context.</summary>
        private sealed class RecordingMonitoring : NullMonitoring, IMonitoring
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            public new void Log(string text, string context, MonitoringLevel level)
            {
                Lines.Enqueue(text);
            }
        }
    }
}
