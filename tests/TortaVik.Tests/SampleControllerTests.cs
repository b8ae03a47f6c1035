using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;
using System.Net.Sockets;
using Dispatcher.Tests;
using Xunit;
using ZalriRex.Data;
using ZalriRex.Dispatcher;

namespace TortaVik.Tests
{
    [Collection("Server")]
    public class SampleControllerTests
    {
        readonly ServerFixture m_Server;

        public SampleControllerTests(ServerFixture server)
        {
            m_Server = server;
        }

        /// <summary>The next pushed event line that holds all the given texts.</summary>
        static string NextEvent(LineClient line, params string[] texts)
        {
            while (true)
            {
                string e = line.Next("event ");
                if (Array.TrueForAll(texts, t => e.Contains(t)))
                    return e;
            }
        }

        /// <summary>
        /// C4: the sample controller add-on, loaded from the shipped configuration, creates a custom
        /// contact of an activity through ControllerMessages and enqueues it on the activity's queue;
        /// when the ACD reports it enqueued (@@Enqueued), the SDK sends the queue's statistics event.
        /// </summary>
        [Fact]
        public void TestContact_IsCreatedAndEnqueuedThroughControllerMessages()
        {
            using (var line = new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, m_Server.Port("8686"))))
            {
                Assert.StartsWith("res True", line.Ask("sink Contact All Data"));

                string contactId = m_Server.Get("/sampleController/?action=test&activity=" + ControllerFixture.Id("custom")).Trim();
                Assert.Equal(32, contactId.Length);
                NextEvent(line, ":" + contactId + ":", "@@Queue " + ControllerFixture.Id("custom-q"));
                NextEvent(line, ":" + contactId + ":", " @@Enqueue");

                // The ACD's report, as the ACD engine triggers it on the contact.
                Assert.StartsWith("result True", line.Ask("trigger Contact " + contactId + " @@Enqueued"));
                string stat = NextEvent(line, ":" + contactId + ":", " @@StatEvent =");
                // The value as the line protocol pushes it: base64 of its binary serialization.
                using (var data = new MemoryStream(Convert.FromBase64String(stat.Substring(stat.IndexOf(" =") + 2))))
                {
                    var enqueue = Assert.IsType<Enqueue>(new BinaryFormatter().Deserialize(data));
                    Assert.Equal(contactId, enqueue.ContactId);
                    Assert.Equal(ControllerFixture.Id("custom-q"), enqueue.QueueId);
                }
            }
        }

        /// <summary>
        /// C4: the agent's desktop reports the contact taken (@@ContactInitiated on the agent's item, the
        /// contact id first, as ClientApp sends it); the SDK hears the agents' items, so the sample
        /// controller takes the contact out of the queue (@@Dequeue).
        /// </summary>
        [Fact]
        public void ContactInitiatedByAnAgent_IsDequeued()
        {
            using (var line = new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, m_Server.Port("8686"))))
            {
                Assert.StartsWith("res True", line.Ask("sink Contact All Data"));
                string contactId = m_Server.Get("/sampleController/?action=test&activity=" + ControllerFixture.Id("custom")).Trim();
                NextEvent(line, ":" + contactId + ":", " @@Enqueue");

                line.Ask("add Agent sample-agent");
                var data = new MemoryStream();
                new BinaryFormatter().Serialize(data, new object[] { contactId, null });
                line.Send("trigger Agent sample-agent @@ContactInitiated", data.ToArray());
                Assert.StartsWith("result True", line.Next("result "));
                NextEvent(line, ":" + contactId + ":", " @@Dequeue");
            }
        }
    }
}
