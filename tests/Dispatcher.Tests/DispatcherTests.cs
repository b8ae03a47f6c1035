using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZalriRex.ApplicationServer.Formatting;
using ZalriRex.Dispatcher;

namespace Dispatcher.Tests
{
    public class DispatcherTests
    {
        static T Wait<T>(BlockingCollection<T> received)
        {
            T value;
            Assert.True(received.TryTake(out value, 10000), "nothing received");
            return value;
        }

        /// <summary>
        /// The next received value that matches, skipping others (a new sink is also sent the
        /// items that exist when its replay runs, so an item added right after may come twice).
        /// </summary>
        static T WaitFor<T>(BlockingCollection<T> received, Func<T, bool> match)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            T value;
            while (received.TryTake(out value, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (match(value))
                    return value;
            }
            throw new TimeoutException("nothing matching received");
        }

        /// <summary>
        /// D1: the add-on started from the shipped config shares a MainDispatcher as "Dispatcher";
        /// DispatcherClients on it see each other's items, data, triggers and executes.
        /// </summary>
        [Fact]
        public void InProcessClientsPublishAndSubscribeThroughTheSharedDispatcher()
        {
            var dispatcher = DispatcherHost.Dispatcher;
            Assert.IsType<MainDispatcher>(dispatcher);

            var owner = new DispatcherClient(dispatcher, DispatcherItemTypes.Service, DispatcherEventTypes.All, DispatcherDataModes.Data);
            owner.ItemExecuted += (item, id, trigger, parameters) => "pong " + parameters;
            var watcher = new DispatcherClient(dispatcher, DispatcherItemTypes.Contact, DispatcherEventTypes.All, DispatcherDataModes.Data);
            var seen = new BlockingCollection<string>();
            watcher.ItemAdded += (item, id) => { if (id == "d1-contact") seen.Add("added " + id); };
            watcher.DataChanged += (item, id, key, value) => { if (id == "d1-contact") seen.Add(key + "=" + value); };
            watcher.RegisterTriggerTarget(DispatcherItemTypes.Contact, "d1-contact", "@@Go", (item, id, trigger, parameters) => seen.Add(trigger + " " + parameters));

            Assert.True(owner.AddItem(DispatcherItemTypes.Service, "d1-service"));
            Assert.True(owner.AddItem(DispatcherItemTypes.Contact, "d1-contact"));
            Assert.True(owner.SetItemData(DispatcherItemTypes.Contact, "d1-contact", "Queue", "sales"));
            Assert.True(owner.TriggerItem(DispatcherItemTypes.Contact, "d1-contact", "@@Go", "now"));

            Assert.Equal("added d1-contact", Wait(seen));
            Assert.Equal("Queue=sales", WaitFor(seen, v => v != "added d1-contact"));
            Assert.Equal("@@Go now", WaitFor(seen, v => v.StartsWith("@@")));
            Assert.Equal("sales", watcher.GetItemData(DispatcherItemTypes.Contact, "d1-contact", "Queue"));
            Assert.Equal("pong 1", watcher.ExecuteItem(DispatcherItemTypes.Service, "d1-service", "@@Ping", 1));
        }

        /// <summary>
        /// D2: a line client over TCP, then over UDP, says hello, registers a sink, adds an item,
        /// sets data, triggers it and receives the pushed event lines.
        /// </summary>
        [Theory]
        [InlineData(ProtocolType.Tcp, "tcp")]
        [InlineData(ProtocolType.Udp, "udp")]
        public void LineClientReceivesPushedEvents(ProtocolType protocol, string setting)
        {
            using (var client = new LineClient(protocol, DispatcherHost.EndPoint(setting)))
            {
                string sink = "Line" + setting;
                string item = "d2-" + setting;
                Assert.Equal("res True line" + setting, client.Ask("hello " + sink));
                Assert.Equal("res True", client.Ask("sink Contact All Data"));
                Assert.Equal("res True", client.Ask("add Contact " + item));
                Assert.StartsWith("event line" + setting + ":1:2:" + item + ":", client.Next("event line" + setting + ":1:2:" + item + ":"));

                Assert.Equal("res True ", client.Ask("set Contact " + item + " Color dark blue"));
                var changed = client.Next("event line" + setting + ":4:2:" + item + ":").Split(new[] { ' ' }, 3);
                Assert.Equal(Tuple.Create(DispatcherEventTypes.ChangeData, DispatcherItemTypes.Contact, item), Describe(changed[1]));
                Assert.Equal("Color dark blue", changed[2]);

                Assert.Equal("result True ", client.Ask("trigger Contact " + item + " @@Go now"));
                var triggered = client.Next("event line" + setting + ":8:2:" + item + ":").Split(new[] { ' ' }, 3);
                Assert.Equal(Tuple.Create(DispatcherEventTypes.Trigger, DispatcherItemTypes.Contact, item), Describe(triggered[1]));
                Assert.Equal("@@Go now", triggered[2]);
            }
        }

        /// <summary>
        /// D2: requests that come faster than the server reads them (a batch larger than its 4 KB
        /// read, at once over TCP, in 4000-byte datagrams over UDP) are each taken once, in order.
        /// </summary>
        [Theory]
        [InlineData(ProtocolType.Tcp, "tcp", 15000)]
        [InlineData(ProtocolType.Udp, "udp", 4000)]
        public void BatchLargerThanOneReadIsTakenOnce(ProtocolType protocol, string setting, int packet)
        {
            using (var client = new LineClient(protocol, DispatcherHost.EndPoint(setting)))
            {
                string item = "batch-" + setting;
                Assert.Equal("res True", client.Ask("add Contact " + item));
                // 100 lines of 150 bytes: "set Contact batch-tcp Key007 007vvv...".
                var batch = new System.Text.StringBuilder();
                for (int i = 0; i < 100; i++)
                    batch.Append(("set Contact " + item + " Key" + i.ToString("D3") + " " + i.ToString("D3")).PadRight(148, 'v') + "\r\n");
                byte[] data = System.Text.Encoding.ASCII.GetBytes(batch.ToString());
                for (int offset = 0; offset < data.Length; offset += packet)
                    client.Send(data.Skip(offset).Take(packet).ToArray());

                for (int i = 0; i < 100; i++)
                    Assert.Equal("res True ", client.Take(l => !l.StartsWith("event ", StringComparison.Ordinal), "reply " + i));
                for (int i = 0; i < 100; i++)
                    Assert.Equal(i.ToString("D3").PadRight(148 - ("set Contact " + item + " Key000 ").Length, 'v'), DispatcherHost.Dispatcher.GetItemData(DispatcherItemTypes.Contact, item, "Key" + i.ToString("D3")));
                Assert.Equal("res True", client.Ask("del Contact " + item));
            }
        }

        static Tuple<DispatcherEventTypes, DispatcherItemTypes, string> Describe(string eventInfo)
        {
            var info = new DispatcherEventInfo(eventInfo);
            return Tuple.Create(info.EventType & DispatcherEventTypes.All, info.SourceType, info.SourceId);
        }

        /// <summary>
        /// D2: the project's own client speaks the server's protocol: the sink id comes back from
        /// hello, requests get their replies (trigger's "result" too), and pushed events reach its
        /// sink with their data, text or serialized.
        /// </summary>
        [Fact]
        public void DispatchTcpClientMeetsTheServer()
        {
            var endPoint = DispatcherHost.EndPoint("tcp");
            var events = new BlockingCollection<Tuple<DispatcherEventTypes, string, object>>();
            using (var client = new DispatchTcpClient("tcp:" + endPoint))
            {
                Assert.Equal("remote", client.RegisterEventSink(DispatcherItemTypes.Agent, DispatcherEventTypes.All, DispatcherDataModes.Data, "remote",
                    (sink, info, key, value) => { if (info.SourceId == "d2-agent") events.Add(Tuple.Create(info.EventType & DispatcherEventTypes.All, key, value)); return null; }));
                Assert.True(client.AddItem(DispatcherItemTypes.Agent, "d2-agent", null));
                Assert.True(client.SetItemData(DispatcherItemTypes.Agent, "d2-agent", "State", "Ready"));
                Assert.True(client.TriggerItem(DispatcherItemTypes.Agent, "d2-agent", "@@Pause", "lunch"));

                Assert.Equal(Tuple.Create(DispatcherEventTypes.AddItem, (string)null, (object)null), Wait(events));
                Assert.Equal(Tuple.Create(DispatcherEventTypes.ChangeData, "State", (object)"Ready"), WaitFor(events, e => e.Item1 != DispatcherEventTypes.AddItem));
                Assert.Equal(Tuple.Create(DispatcherEventTypes.Trigger, "@@Pause", (object)"lunch"), WaitFor(events, e => e.Item1 == DispatcherEventTypes.Trigger));
                // A value that is no text travels serialized.
                Assert.True(DispatcherHost.Dispatcher.SetItemData(DispatcherItemTypes.Agent, "d2-agent", "Calls", 3));
                Assert.Equal(Tuple.Create(DispatcherEventTypes.ChangeData, "Calls", (object)3), WaitFor(events, e => e.Item2 == "Calls"));
                Assert.Equal("Ready", client.GetItemData(DispatcherItemTypes.Agent, "d2-agent", "State"));
            }
        }

        /// <summary>
        /// Routing: a sink gets only the item types and event types of its masks, NoData sinks get
        /// the key without the value, and a Private item reaches its owner only.
        /// </summary>
        [Fact]
        public void EventsAreRoutedBySinkMasks()
        {
            var dispatcher = new MainDispatcher();
            var agents = new BlockingCollection<string>();
            var contactData = new BlockingCollection<string>();
            var owner = new BlockingCollection<DispatcherEventTypes>();
            dispatcher.RegisterEventSink(DispatcherItemTypes.Agent, DispatcherEventTypes.All, DispatcherDataModes.Data, "agents",
                (sink, info, key, value) => { agents.Add(info.SourceId); return null; });
            dispatcher.RegisterEventSink(DispatcherItemTypes.Contact | DispatcherItemTypes.Agent, DispatcherEventTypes.ChangeData, DispatcherDataModes.NoData, "contactdata",
                (sink, info, key, value) => { contactData.Add(info.SourceId + " " + key + "=" + value); return null; });
            dispatcher.RegisterEventSink(DispatcherItemTypes.None, DispatcherEventTypes.None, DispatcherDataModes.Data, "owner",
                (sink, info, key, value) => { owner.Add(info.EventType & DispatcherEventTypes.All); return null; });

            Assert.True(dispatcher.AddItem(DispatcherItemTypes.Contact, "c", null));
            Assert.True(dispatcher.SetItemData(DispatcherItemTypes.Contact, "c", "k", "v"));
            Assert.True(dispatcher.AddItem(DispatcherItemTypes.Agent | DispatcherItemTypes.Private, "p", "owner"));
            Assert.True(dispatcher.SetItemData(DispatcherItemTypes.Agent, "p", "k", "secret"));
            Assert.True(dispatcher.AddItem(DispatcherItemTypes.Agent, "a", null));

            Assert.Equal("c k=", Wait(contactData));
            Assert.Equal(DispatcherEventTypes.AddItem, Wait(owner));
            Assert.Equal(DispatcherEventTypes.ChangeData, WaitFor(owner, e => e != DispatcherEventTypes.AddItem));
            Assert.Equal("a", Wait(agents));
            Thread.Sleep(200);
            Assert.All(agents, id => Assert.Equal("a", id));
            Assert.Empty(contactData);
            Assert.Empty(owner);
        }

        /// <summary>
        /// Removal: a locked item is announced removed only when its last lock goes, a removed item
        /// comes back with a new add, and a deleted, unlocked, non-persistent item expires after
        /// 60 s idle.
        /// </summary>
        [Fact]
        public void RemovedItemsWaitForTheirLocksAndExpire()
        {
            var dispatcher = new MainDispatcher();
            var events = new BlockingCollection<DispatcherEventTypes>();
            dispatcher.RegisterEventSink(DispatcherItemTypes.Contact, DispatcherEventTypes.AddItem | DispatcherEventTypes.RemoveItem, DispatcherDataModes.NoData, "s",
                (sink, info, key, value) => { events.Add(info.EventType & DispatcherEventTypes.All); return null; });

            Assert.True(dispatcher.AddItem(DispatcherItemTypes.Contact, "x", null));
            Assert.Equal(DispatcherEventTypes.AddItem, Wait(events));
            Assert.True(dispatcher.LockItem(DispatcherItemTypes.Contact, "x"));
            Assert.True(dispatcher.RemoveItem(DispatcherItemTypes.Contact, "x"));
            Thread.Sleep(200);
            Assert.DoesNotContain(DispatcherEventTypes.RemoveItem, events);
            Assert.True(dispatcher.UnlockItem(DispatcherItemTypes.Contact, "x"));
            WaitFor(events, e => e == DispatcherEventTypes.RemoveItem);
            Assert.True(dispatcher.AddItem(DispatcherItemTypes.Contact, "x", null));
            Assert.Equal(DispatcherEventTypes.AddItem, Wait(events));
            Assert.False(dispatcher.RemoveItem(DispatcherItemTypes.Agent, "x"));

            // The expiry rule of the timeout sweep, on an item record (internal to the dispatcher).
            var itemType = typeof(MainDispatcher).Assembly.GetType("ZalriRex.Dispatcher.ItemInfo");
            Func<bool, bool, int, bool> outOfTime = (deleted, persistent, locks) =>
            {
                var info = Activator.CreateInstance(itemType, DispatcherItemTypes.Contact, "y", null, persistent);
                for (int i = 0; i < locks; i++)
                    itemType.GetMethod("Lock").Invoke(info, null);
                itemType.GetProperty("Deleted").SetValue(info, deleted);
                itemType.GetField("m_LockTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info, DateTime.Now.AddSeconds(-61));
                return (bool)itemType.GetProperty("OutOfTime").GetValue(info);
            };
            Assert.True(outOfTime(true, false, 0));
            Assert.False(outOfTime(false, false, 0));
            Assert.False(outOfTime(true, false, 1));
        }

        /// <summary>
        /// The line parser's errors: unknown command, missing and invalid parameters, the optional
        /// parameter of trigger, and several lines in one packet.
        /// </summary>
        [Fact]
        public void LineParserAnswersErrors()
        {
            using (var client = new LineClient(ProtocolType.Tcp, DispatcherHost.EndPoint("tcp")))
            {
                Assert.Equal("res True errors", client.Ask("hello errors"));
                Assert.Equal("err Unknow command", client.Ask("unsink errors"));
                Assert.Equal("err Missing Parameters", client.Ask("add"));
                Assert.Equal("err Missing Parameters", client.Ask("add Contact"));
                Assert.Equal("err Missing Parameters", client.Ask("set Contact e1 key"));
                Assert.Equal("err Invalid Parameters", client.Ask("add Nothing e1"));
                Assert.Equal("err Invalid Parameters", client.Ask("sink Contact Everything"));
                Assert.Equal("res True", client.Ask("add Contact|Private e1"));
                Assert.Equal("result True ", client.Ask("trigger Contact e1 @@Go"));
                Assert.Equal("result False ", client.Ask("trigger Agent e1 @@Go"));
                // Two requests in one packet get two replies.
                client.Send("del Contact e1\r\nadd Contact e1");
                Assert.Equal("res True", client.Next("res "));
                Assert.Equal("res True", client.Next("res "));
            }
        }

        /// <summary>
        /// A line of spaces (as a client pads its requests) is passed over like an empty one: the
        /// request after it is answered.
        /// </summary>
        [Fact]
        public void LineOfSpacesIsPassedOver()
        {
            using (var client = new LineClient(ProtocolType.Tcp, DispatcherHost.EndPoint("tcp")))
            {
                client.Send("   ");
                Assert.Equal("res True spaces", client.Ask("hello spaces"));
            }
        }

        /// <summary>
        /// lst answers the ids of the items of its type after the result.
        /// </summary>
        [Fact]
        public void LineClientListsItems()
        {
            using (var client = new LineClient(ProtocolType.Tcp, DispatcherHost.EndPoint("tcp")))
            {
                Assert.Equal("res True", client.Ask("add Supervision lst-1"));
                Assert.Equal("res True lst-1", client.Ask("lst Supervision"));
            }
        }

        /// <summary>
        /// The binary form of set and trigger ("+length", then that many bytes of a serialized
        /// value), over TCP and UDP: a chunk whose bytes come in later packets than its line is
        /// waited for, and the lines after it are read as lines again; lines may end in LF alone.
        /// </summary>
        [Theory]
        [InlineData(ProtocolType.Tcp, "tcp", "\r\n")]
        [InlineData(ProtocolType.Udp, "udp", "\r\n")]
        [InlineData(ProtocolType.Tcp, "tcp", "\n")]
        public void ChunkArrivingAfterItsLineIsWaitedFor(ProtocolType protocol, string setting, string lineEnd)
        {
            using (var client = new LineClient(protocol, DispatcherHost.EndPoint(setting)) { LineEnd = lineEnd })
            {
                setting += lineEnd.Length;
                string item = "chunk-" + setting;
                Assert.Equal("res True chunk" + setting, client.Ask("hello chunk" + setting));
                Assert.Equal("res True", client.Ask("sink Contact All Data"));
                Assert.Equal("res True", client.Ask("add Contact " + item));
                var stream = new System.IO.MemoryStream();
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new[] { "dark", "blue" });
                byte[] chunk = stream.ToArray();
                foreach (string request in new[] { "set Contact " + item + " Colors", "trigger Contact " + item + " @@Paint" })
                {
                    // The line alone, then the chunk in two parts, as a slow network hands them on.
                    client.Send(request + " +" + chunk.Length);
                    Thread.Sleep(200);
                    client.Send(chunk.Take(10).ToArray());
                    Thread.Sleep(200);
                    client.Send(chunk.Skip(10).ToArray());
                    Assert.StartsWith(request.StartsWith("set") ? "res True " : "result True ", client.Take(l => !l.StartsWith("event ", StringComparison.Ordinal), "reply"));
                    string pushed = client.Next("event chunk" + setting + ":" + (request.StartsWith("set") ? "4" : "8") + ":2:" + item + ":");
                    Assert.Equal(new[] { "dark", "blue" }, new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(new System.IO.MemoryStream(Convert.FromBase64String(pushed.Substring(pushed.IndexOf(" =", StringComparison.Ordinal) + 2)))));
                }
                Assert.Equal("res True", client.Ask("del Contact " + item));
            }
        }

        /// <summary>
        /// An HTTP stand-in of the dispatcher's application on prefix (a free port when null): each
        /// request is answered with the body that answer gives, until the listener is closed.
        /// </summary>
        static HttpListener StandIn(Func<HttpListenerContext, byte[]> answer, string prefix = null)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix ?? "http://127.0.0.1:" + DispatcherHost.FreePort() + "/dispatcher/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        byte[] body = answer(context);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// DispatcherHttpLink's long poll: an event without an argument array (parameter count 255,
        /// as BaseSessionEvent writes an event with no data) is passed over, and the next event of
        /// the same reply reaches the sink, so the next poll acknowledges both. The stand-in keeps
        /// events until acknowledged, as the server's session does.
        /// </summary>
        [Fact]
        public void HttpLinkPassesOverAnEventWithoutArguments()
        {
            var polls = new BlockingCollection<string>();
            var listener = StandIn(context =>
            {
                string seq = context.Request.QueryString["seq"];
                byte[] body = Encoding.UTF8.GetBytes("sink1\r\n");
                if (seq == null)
                    context.Response.AppendHeader("Set-Cookie", "zalrirexhttpserversessionid=s1; path=/");
                else
                {
                    polls.Add(seq);
                    body = EventReply(ulong.Parse(seq));
                    if (body.Length == 0)
                        Thread.Sleep(200);
                }
                return body;
            });

            var events = new BlockingCollection<string>();
            using (var link = new DispatcherHttpLink(listener.Prefixes.Single()))
            {
                link.RegisterEventSink(DispatcherItemTypes.Contact, DispatcherEventTypes.All, DispatcherDataModes.Data, null,
                    (s, e, k, v) => { events.Add(e.SourceId + " " + k + " " + v); return null; });
                Assert.Equal("c1 k v1", WaitFor(events, e => e.StartsWith("c1 k ")));
                Assert.Equal("0", Wait(polls));
                Assert.Equal("2", Wait(polls));
            }
            listener.Close();
        }

        /// <summary>
        /// DispatcherHttpLink's long poll answered Forbidden (the server session s1 expired): the link
        /// says hello again, gets session s2, and its events poll carries the new cookie and gets the events.
        /// </summary>
        [Fact]
        public void HttpLinkReconnectsWhenItsEventPollIsForbidden()
        {
            int hellos = 0;
            var listener = StandIn(context =>
            {
                string seq = context.Request.QueryString["seq"];
                Cookie cookie = context.Request.Cookies["zalrirexhttpserversessionid"];
                byte[] body = Encoding.UTF8.GetBytes("sink1\r\n");
                if (seq == null && (cookie == null || (cookie.Value == "s1" && hellos == 1)))
                    context.Response.AppendHeader("Set-Cookie", "zalrirexhttpserversessionid=s" + Interlocked.Increment(ref hellos) + "; path=/");
                else if (seq != null && cookie.Value == "s1")
                    context.Response.StatusCode = 403;
                else if (seq != null)
                    body = EventReply(ulong.Parse(seq));
                return body;
            });

            var events = new BlockingCollection<string>();
            using (var link = new DispatcherHttpLink(listener.Prefixes.Single()))
            {
                link.RegisterEventSink(DispatcherItemTypes.Contact, DispatcherEventTypes.All, DispatcherDataModes.Data, null,
                    (s, e, k, v) => { events.Add(e.SourceId + " " + k + " " + v); return null; });
                Assert.Equal("c1 k v1", WaitFor(events, e => e.StartsWith("c1 k ")));
            }
            listener.Close();
        }

        /// <summary>
        /// A stand-in of the dispatcher's HTTP application for DispatcherHttpLink: hello opens session
        /// s1, a binary command post is refused (409), and each async batch post is answered 200 and
        /// its text added to batches.
        /// </summary>
        static HttpListener BatchStandIn(BlockingCollection<string> batches, string prefix = null)
        {
            return StandIn(context =>
            {
                byte[] body = Encoding.UTF8.GetBytes("sink1\r\n");
                if (context.Request.QueryString["seq"] != null)
                {
                    body = new byte[0];
                    Thread.Sleep(200);
                }
                else if (context.Request.QueryString["action"] == "batch")
                {
                    batches.Add(new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
                    body = new byte[0];
                }
                else if (context.Request.HttpMethod == "POST")
                {
                    context.Request.InputStream.CopyTo(System.IO.Stream.Null);
                    context.Response.StatusCode = 409;
                    body = new byte[0];
                }
                else
                    context.Response.AppendHeader("Set-Cookie", "zalrirexhttpserversessionid=s1; path=/");
                return body;
            }, prefix);
        }

        /// <summary>Queues a request of DispatcherHttpLink's async mode ("?lst 2 id", "-").</summary>
        static void Queue(DispatcherHttpLink link, string id)
        {
            typeof(DispatcherHttpLink).GetMethod("InitiateRequest", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                new[] { typeof(bool), typeof(string), typeof(DispatcherItemTypes), typeof(string) }, null).Invoke(link, new object[] { true, "lst", DispatcherItemTypes.Contact, id });
        }

        /// <summary>
        /// DispatcherHttpLink's batch fails when the server refuses its commands.
        /// </summary>
        [Fact]
        public void HttpLinkBatchRefusedByTheServerFails()
        {
            using (var listener = BatchStandIn(new BlockingCollection<string>()))
            using (var link = new DispatcherHttpLink(listener.Prefixes.Single()))
            {
                var batch = link.BeginBatch();
                batch.RemoveItem(DispatcherItemTypes.Contact, "missing");
                Assert.False(batch.Execute());
            }
        }

        /// <summary>
        /// DispatcherHttpLink's async mode posts each queued batch in turn, more than the connections
        /// of one server, and a batch queued while the server is away once it is back.
        /// </summary>
        [Fact]
        public void HttpLinkPostsEveryQueuedBatch()
        {
            var batches = new BlockingCollection<string>();
            var listener = BatchStandIn(batches);
            string prefix = listener.Prefixes.Single();
            using (var link = new DispatcherHttpLink(prefix))
            {
                link.AsyncMode = true;
                for (int i = 0; i < 4; i++)
                {
                    Queue(link, "q" + i);
                    Assert.Equal("?lst 2 q" + i + "\r\n-\r\n", Wait(batches));
                }
                listener.Close();
                Queue(link, "away");
                Thread.Sleep(1000);
                listener = BatchStandIn(batches, prefix);
                Assert.Equal("?lst 2 away\r\n-\r\n", Wait(batches));
                link.AsyncMode = false;
            }
            listener.Close();
        }

        /// <summary>The events after sequence number after, in the server's binary event format: event 1 has no data, event 2 sets c1's k to v1.</summary>
        static byte[] EventReply(ulong after)
        {
            var events = new[] { null, new object[] { new DispatcherEventInfo("sink1", DispatcherEventTypes.ChangeData, DispatcherItemTypes.Contact, "c1").ToString(), "k", "v1" } };
            if (after >= (ulong)events.Length)
                return new byte[0];
            var writer = new DataFormatter();
            writer.WriteByte(0);
            writer.WriteByte((byte)(events.Length - (int)after));
            for (ulong sequence = after + 1; sequence <= (ulong)events.Length; ++sequence)
            {
                for (int i = 0; i < 8; ++i)
                    writer.WriteByte((byte)(sequence >> (8 * i)));
                object[] args = events[sequence - 1];
                writer.WriteByte(args == null ? (byte)255 : (byte)args.Length);
                foreach (object arg in args ?? new object[0])
                    writer.Serialize(arg);
            }
            return writer.ToArray();
        }
    }
}
