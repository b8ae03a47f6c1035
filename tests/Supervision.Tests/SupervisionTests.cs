using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using Dispatcher.Tests;
using Xunit;
using ZalriRex.Dispatcher;

namespace Supervision.Tests
{
    /// <summary>
    /// H6 and D3 through one server: the supervision database (073), the IxlaVel feed (067), the
    /// historical snapshots (066) and DispatcherHttpLink against the dispatcher's HTTP application.
    /// </summary>
    public class SupervisionTests : IClassFixture<SupervisionServer>
    {
        private readonly SupervisionServer m_Server;

        public SupervisionTests(SupervisionServer server)
        {
            m_Server = server;
            // Each link keeps a long poll open on the server.
            ServicePointManager.DefaultConnectionLimit = 16;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>A queue's "@@RealTime" as the supervisor publishes it (QueueRealTime: waiting, oldest, ready, 11 more).</summary>
        private static string[] QueueRealTime(string waiting, string oldest, string ready)
        {
            return new[] { waiting, oldest, ready }.Concat(Enumerable.Repeat("0", 11)).ToArray();
        }

        /// <summary>
        /// H6 (073): the supervision items set on the dispatcher become rows of the supervision
        /// database at the supervisor's next publishing, and go when the item is removed.
        /// </summary>
        [Fact]
        public void SupervisionItemsBecomeRowsAndGoWhenRemoved()
        {
            string id = NewId();
            using (LineClient line = m_Server.Connect())
            {
                Assert.StartsWith("res True", line.Ask("add Supervision Queue_" + id));
                SupervisionServer.Publish(line, "Queue_" + id, "@@Parameters", id, "Sales%20queue", "north");
                SupervisionServer.Publish(line, "Queue_" + id, "@@RealTime", QueueRealTime("3", "0", "1"));
                var queue = m_Server.WaitForRows("Supervision", r => r.Count == 1, "SELECT Description, GroupKey FROM Queues WHERE Id = @p0", id).Single();
                Assert.Equal("Sales queue", queue["Description"]);
                Assert.Equal("north", queue["GroupKey"]);
                m_Server.WaitForRows("Supervision", r => r.Count == 1 && (int)r[0]["Waiting"] == 3, "SELECT Waiting FROM QueuesRealTime WHERE Id = @p0", id);

                Assert.StartsWith("res True", line.Ask("del Supervision Queue_" + id));
                m_Server.WaitForRows("Supervision", r => r.Count == 0, "SELECT Id FROM Queues WHERE Id = @p0", id);
                m_Server.WaitForRows("Supervision", r => r.Count == 0, "SELECT Id FROM QueuesRealTime WHERE Id = @p0", id);

                // The same item published again, with the same values, is a new row again.
                Assert.StartsWith("res True", line.Ask("add Supervision Queue_" + id));
                SupervisionServer.Publish(line, "Queue_" + id, "@@Parameters", id, "Sales%20queue", "north");
                m_Server.WaitForRows("Supervision", r => r.Count == 1 && (string)r[0]["Description"] == "Sales queue", "SELECT Description FROM Queues WHERE Id = @p0", id);
                line.Ask("del Supervision Queue_" + id);
            }
        }

        /// <summary>
        /// An agent's "@@Production" as the session server publishes it (counts scaled by 100000,
        /// times in ms): the completed contacts are stored as a count, 3 for 300000.
        /// </summary>
        [Fact]
        public void ProductionCompletedContactsIsACount()
        {
            string id = NewId();
            string[] production = Enumerable.Repeat("0", 53).ToArray();
            production[23] = "300000";
            production[24] = "90000";
            using (LineClient line = m_Server.Connect())
            {
                Assert.StartsWith("res True", line.Ask("add Supervision Agent_" + id));
                SupervisionServer.Publish(line, "Agent_" + id, "@@Production", production);
                var row = m_Server.WaitForRows("Supervision", r => r.Count == 1, "SELECT CompletedContacts, CompletedContactsTime FROM AgentsProduction WHERE Id = @p0", id).Single();
                Assert.Equal(3, row["CompletedContacts"]);
                Assert.Equal(90, row["CompletedContactsTime"]);
                line.Ask("del Supervision Agent_" + id);
            }
        }

        /// <summary>
        /// A restart finds the supervision database: its tables are checked against the model and
        /// emptied, and the items of the new run become rows again.
        /// </summary>
        [Fact]
        public void RestartOnItsDatabaseEmptiesTheTablesAndGoesOn()
        {
            string id = NewId();
            using (LineClient line = m_Server.Connect())
            {
                Assert.StartsWith("res True", line.Ask("add Supervision Queue_" + id));
                SupervisionServer.Publish(line, "Queue_" + id, "@@Parameters", id, "Before", "north");
                m_Server.WaitForRows("Supervision", r => r.Count == 1, "SELECT Id FROM Queues WHERE Id = @p0", id);
            }
            m_Server.Restart();
            Assert.Empty(m_Server.Rows("Supervision", "SELECT Id FROM Queues WHERE Id = @p0", id));
            using (LineClient line = m_Server.Connect())
            {
                Assert.StartsWith("res True", line.Ask("add Supervision Queue_" + id));
                SupervisionServer.Publish(line, "Queue_" + id, "@@Parameters", id, "After", "north");
                m_Server.WaitForRows("Supervision", r => r.Count == 1 && (string)r[0]["Description"] == "After", "SELECT Description FROM Queues WHERE Id = @p0", id);
            }
        }

        /// <summary>
        /// The sync writes a row's changed columns only: a column changed in the database since keeps
        /// its value when the item's value for it did not change; "0" clears a date.
        /// </summary>
        [Fact]
        public void SyncWritesOnlyTheChangedColumns()
        {
            string id = NewId();
            var oldest = new DateTime(2026, 3, 4, 5, 6, 7);
            using (LineClient line = m_Server.Connect())
            {
                Assert.StartsWith("res True", line.Ask("add Supervision Queue_" + id));
                SupervisionServer.Publish(line, "Queue_" + id, "@@RealTime", QueueRealTime("3", (oldest.Ticks / TimeSpan.TicksPerSecond).ToString(), "1"));
                m_Server.WaitForRows("Supervision", r => r.Count == 1 && oldest.Equals(r[0]["OldestEnqueuedUTC"]), "SELECT OldestEnqueuedUTC FROM QueuesRealTime WHERE Id = @p0", id);
                m_Server.Sql(m_Server.Database("Supervision"), "UPDATE QueuesRealTime SET AgentInReady = 7 WHERE Id = @p0", id);

                SupervisionServer.Publish(line, "Queue_" + id, "@@RealTime", QueueRealTime("4", "0", "1"));
                var row = m_Server.WaitForRows("Supervision", r => r.Count == 1 && (int)r[0]["Waiting"] == 4, "SELECT Waiting, OldestEnqueuedUTC, AgentInReady FROM QueuesRealTime WHERE Id = @p0", id).Single();
                Assert.Equal(DBNull.Value, row["OldestEnqueuedUTC"]);
                Assert.Equal(7, row["AgentInReady"]);
                line.Ask("del Supervision Queue_" + id);
            }
        }

        /// <summary>
        /// H6 (067): the feed answers the admin lists a supervisor may see and the enums as JSON
        /// (the medias once each, by the names of the supervision model), and the supervision items the event server publishes as CSV, in the columns of
        /// ixlavel.config.
        /// </summary>
        [Fact]
        public void IxlaVelAnswersListsEnumsAndTheSupervisionCsv()
        {
            string queues = m_Server.Get("/ixlavel/?action=getQueueList&userid=" + m_Server.SupervisorId).Item2;
            Assert.Contains("\"id\":\"" + m_Server.Admin.QueueId + "\"", queues);
            Assert.DoesNotContain(m_Server.OtherQueueId, queues);
            Assert.Contains("\"" + m_Server.Admin.AgentId + "\"", m_Server.Get("/ixlavel/?action=getAgentList").Item2);
            Assert.StartsWith("[\"NONE\",\"CALLBACKSONLY\"", m_Server.Get("/ixlavel/?action=getDialingModeEnum").Item2);
            string states = m_Server.Get("/ixlavel/?action=getUserStateEnum").Item2;
            Assert.Contains("\"READY\"", states);
            Assert.DoesNotContain("\"NOTLOGGED\"", states);
            Assert.Equal("[\"NONE\",\"VOICE\",\"CHAT\",\"MAIL\",\"CUSTOM1\",\"CUSTOM2\",\"ALL\"]", m_Server.Get("/ixlavel/?action=getMediaTypeEnum").Item2);
            // The voice activity's media, as its Inbound_ item gives it to the supervision database.
            m_Server.WaitForRows("Supervision", r => r.Count == 1 && (string)r[0]["MediaType"] == "Voice", "SELECT MediaType FROM Inbounds WHERE Id = @p0", m_Server.Admin.ActivityId);

            // The supervisor publishes the admin queue (its parameters, real-time and history parts).
            string csv = null;
            Assert.True(AppServer.Tests.ServerProcess.WaitFor(() =>
                (csv = m_Server.Get("/ixlavel/?filter=queue&mode=init&userid=" + m_Server.SupervisorId).Item2).Contains(m_Server.Admin.QueueId), 30000), csv);
            string[] lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("\"id\",\"description\",\"shortcode\",\"teams\",\"waiting\",\"oldest\",\"received\",\"processed\",\"notprocessed\"", lines[0]);
            string[] queue = lines.Single(l => l.StartsWith("\"" + m_Server.Admin.QueueId)).Split(',');
            Assert.Equal("\"Queue\"", queue[1]);
            Assert.Equal("0", queue[4]);
        }

        /// <summary>
        /// The feed shows each supervisor what the admin rights let them read: the supervisor gets the
        /// queue of their role and not the other one, a user without rights gets neither.
        /// </summary>
        [Fact]
        public void IxlaVelFiltersItemsBySupervisorRights()
        {
            using (LineClient line = m_Server.Connect())
                foreach (string queue in new[] { m_Server.Admin.QueueId, m_Server.OtherQueueId })
                {
                    line.Ask("add Supervision Queue_" + queue);
                    SupervisionServer.Publish(line, "Queue_" + queue, "@@Parameters", queue, "Queue", "");
                }
            string all = null;
            Assert.True(AppServer.Tests.ServerProcess.WaitFor(() =>
                (all = m_Server.Get("/ixlavel/?filter=queue&mode=init").Item2).Contains(m_Server.OtherQueueId), 30000), all);
            Assert.Contains(m_Server.Admin.QueueId, all);

            string supervisor = m_Server.Get("/ixlavel/?filter=queue&mode=init&userid=" + m_Server.SupervisorId).Item2;
            Assert.Contains(m_Server.Admin.QueueId, supervisor);
            Assert.DoesNotContain(m_Server.OtherQueueId, supervisor);
            string agent = m_Server.Get("/ixlavel/?filter=queue&mode=init&userid=" + m_Server.Admin.AgentId).Item2;
            Assert.DoesNotContain(m_Server.Admin.QueueId, agent);
            Assert.DoesNotContain(m_Server.OtherQueueId, agent);
        }

        /// <summary>
        /// A session that asks for one kind at a time gets each kind's changes when it asks for that
        /// kind, whatever it asked for in between.
        /// </summary>
        [Fact]
        public void IxlaVelKeepsOtherKindsChangesForTheSession()
        {
            string id = m_Server.Admin.ActivityId;
            var session = new CookieContainer();
            Func<string, string[]> inbound = description => new[] { id, description, "", "", "", "Voice", "1", "" };
            using (LineClient line = m_Server.Connect())
            {
                line.Ask("add Supervision Inbound_" + id);
                SupervisionServer.Publish(line, "Inbound_" + id, "@@Parameters", inbound("Before"));
                Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => m_Server.Get("/ixlavel/?filter=inbound&mode=init", session).Item2.Contains("\"Before\""), 30000));

                SupervisionServer.Publish(line, "Inbound_" + id, "@@Parameters", inbound("After"));
                Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => m_Server.Get("/ixlavel/?filter=inbound&mode=init").Item2.Contains("\"After\""), 30000));
            }
            m_Server.Get("/ixlavel/?filter=queue", session);
            Assert.Contains("\"" + id + "\",\"After\"", m_Server.Get("/ixlavel/?filter=inbound", session).Item2);
        }

        /// <summary>
        /// A session told of an item's removal gets the item again when it is published again, with
        /// the same values.
        /// </summary>
        [Fact]
        public void IxlaVelSendsAnItemPublishedAgainAfterItsRemoval()
        {
            string id = m_Server.OtherQueueId, row = "\"" + m_Server.OtherQueueId + "\",\"Other\"";
            var session = new CookieContainer();
            using (LineClient line = m_Server.Connect())
            {
                line.Ask("add Supervision Queue_" + id);
                SupervisionServer.Publish(line, "Queue_" + id, "@@Parameters", id, "Other", "");
                Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => m_Server.Get("/ixlavel/?filter=queue&mode=init", session).Item2.Contains(row), 30000));
                line.Ask("del Supervision Queue_" + id);
                Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => m_Server.Get("/ixlavel/?filter=queue", session).Item2.Split('\n').Contains("\"" + id + "\""), 30000));

                line.Ask("add Supervision Queue_" + id);
                SupervisionServer.Publish(line, "Queue_" + id, "@@Parameters", id, "Other", "");
                Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => m_Server.Get("/ixlavel/?filter=queue", session).Item2.Contains(row), 10000));
            }
        }

        /// <summary>
        /// H6 (066): after a statistics reset logged in the reporting database, the historical
        /// supervision answers the range up to it and the CSV snapshot of its queries, made once per
        /// range.
        /// </summary>
        [Fact]
        public void HistoricalSupervisionAnswersTheRangeAndItsSnapshot()
        {
            string reporting = m_Server.Database("Reporting");
            DateTime reset = DateTime.Now.AddSeconds(-1);
            Assert.True(AppServer.Tests.ServerProcess.WaitFor(() =>
            {
                try { m_Server.Sql(reporting, "INSERT INTO LogEvent (DateTimeValue, TimeZone, LogId, Category, Type) VALUES (@p0, 0, 'StateMachineReset', 'StateMachine', 100)", reset); return true; }
                catch (System.Data.SqlClient.SqlException) { return false; }
            }, 60000));
            string from = DateTime.UtcNow.Date.ToString("yyyyMMdd") + "000000";

            string range = m_Server.Get("/historicalsupervision/?action=getrange&from=" + from).Item2;
            Assert.Contains(" - ", range);
            string csv = m_Server.Get("/historicalsupervision/?from=" + from).Item2;
            string[] sections = ("\n" + csv.Replace("\r\n", "\n")).Split(new[] { "\n-\n" }, StringSplitOptions.None);
            Assert.Equal(6, sections.Length);
            Assert.StartsWith("\n\"AgentId\",\"Account\",\"States\",\"StatesTime\"", sections[0]);
            Assert.Contains("\"" + m_Server.Admin.AgentId + "\",\"agent\",", sections[0]);
            Assert.Contains("\"" + m_Server.OtherQueueId + "\",\"Other\",0,0,0", sections[1]);
            Assert.Contains("\"" + m_Server.Admin.ActivityId + "\",\"Inbound\",", sections[2]);

            Assert.Equal(csv, m_Server.Get("/historicalsupervision/?from=" + from).Item2);
            Assert.Single(m_Server.Rows("HistoricalSupervision", "SELECT StorageIndex FROM TimeKeys"));
        }

        /// <summary>
        /// D3: DispatcherHttpLink on the dispatcher's HTTP application adds an item, sets its data,
        /// triggers it, reads it back, and another link receives the events through its long poll.
        /// </summary>
        [Fact]
        public void HttpLinkCarriesCommandsQueriesAndEvents()
        {
            using (var watcher = new DispatcherHttpLink(m_Server.Url("/dispatcher/")))
            using (var client = new DispatcherHttpLink(m_Server.Url("/dispatcher/")))
            {
                var events = Watch(watcher);
                string id = NewId();
                Assert.True(client.AddItem(DispatcherItemTypes.Contact, id, null));
                Assert.True(client.SetItemData(DispatcherItemTypes.Contact, id, "@@Originator", "0612345678"));
                Assert.True(client.TriggerItem(DispatcherItemTypes.Contact, id, "@@Go", "now"));
                Assert.Equal("0612345678", client.GetItemData(DispatcherItemTypes.Contact, id, "@@Originator"));
                Assert.Contains(id, client.ListItems(DispatcherItemTypes.Contact).Select(i => i.ItemId));
                // A text batch answers each of its requests.
                var batch = new WebClient().UploadString(m_Server.Url("/dispatcher/?action=batch"), "?lst 2\r\n-\r\n?get 2 " + id + "\r\n@@Originator\r\n-\r\n").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Contains(id, batch);
                Assert.Equal("0612345678", new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(batch.Last().Substring(1)))));

                Expect(events, "1 " + id + " ");
                Expect(events, "4 " + id + " @@Originator 0612345678");
                Expect(events, "8 " + id + " @@Go now");
                Assert.True(client.RemoveItem(DispatcherItemTypes.Contact, id));
                Expect(events, "2 " + id + " ");
            }
        }

        /// <summary>
        /// The link's encoding: several keys go in one command and their values arrive with their
        /// types (a string array, a number); a text reply carries a value with line breaks whole;
        /// commands on an item the dispatcher does not hold are refused.
        /// </summary>
        [Fact]
        public void HttpLinkKeepsValueTypesAndRefusesCommandsOnMissingItems()
        {
            using (var watcher = new DispatcherHttpLink(m_Server.Url("/dispatcher/")))
            using (var client = new DispatcherHttpLink(m_Server.Url("/dispatcher/")))
            {
                var events = Watch(watcher);
                string id = NewId();
                Assert.True(client.AddItem(DispatcherItemTypes.Contact, id, null));
                Assert.True(client.SetItemData(DispatcherItemTypes.Contact, id, new[] { "@@Parts", "@@Count" }, new object[] { new[] { "a", "b" }, 5 }));
                Expect(events, "4 " + id + " @@Parts System.String[] a|b");
                Expect(events, "4 " + id + " @@Count System.Int32 5");

                Assert.True(client.SetItemData(DispatcherItemTypes.Contact, id, "@@Memo", "two\r\nlines"));
                Assert.Equal("two\r\nlines", client.GetItemData(DispatcherItemTypes.Contact, id, "@@Memo"));

                Assert.False(client.SetItemData(DispatcherItemTypes.Contact, NewId(), "@@Memo", "x"));
                Assert.False(client.TriggerItem(DispatcherItemTypes.Contact, NewId(), "@@Go", null));
                client.RemoveItem(DispatcherItemTypes.Contact, id);
            }
        }

        /// <summary>
        /// The reporting client's DispatcherClient (070) saves a value on a Data item, persistent,
        /// and loads it back; a save that reaches no dispatcher throws.
        /// </summary>
        [Fact]
        public void ReportingClientSavesAndLoadsAValue()
        {
            var client = new Belnolia.Client.Reporting.DispatcherClient(m_Server.Url("/dispatcher/"));
            string id = NewId();
            client.Save(id, "Columns", "Queue, Agent & Wait time");
            Assert.Equal("Queue, Agent & Wait time", client.Load(id, "Columns"));
            m_Server.WaitForRows("DispatcherData", rows => rows.Count == 1, "SELECT DataValue FROM DispatcherStore WHERE ItemId = @p0 AND DataKey = 'Columns'", id);
            Assert.Throws<WebException>(() => new Belnolia.Client.Reporting.DispatcherClient("http://127.0.0.1:1/dispatcher/").Save(id, "Columns", "Queue"));
        }

        /// <summary>The contact events a link receives: "type id key value" (a value's type too when it is no string).</summary>
        private static BlockingCollection<string> Watch(DispatcherHttpLink link)
        {
            var events = new BlockingCollection<string>();
            link.RegisterEventSink(DispatcherItemTypes.Contact, DispatcherEventTypes.All, DispatcherDataModes.Data, null, (sink, e, key, value) =>
            {
                string text = value is string[] ? value.GetType() + " " + string.Join("|", (string[])value) : value == null || value is string ? (string)value : value.GetType() + " " + value;
                events.Add((int)(e.EventType & DispatcherEventTypes.All) + " " + e.SourceId + " " + key + (text == null ? "" : " " + text));
                return null;
            });
            return events;
        }

        private static void Expect(BlockingCollection<string> events, string prefix)
        {
            string e;
            while (events.TryTake(out e, 30000))
                if (e.StartsWith(prefix, StringComparison.Ordinal))
                    return;
            throw new Xunit.Sdk.XunitException("No event " + prefix);
        }
    }
}
