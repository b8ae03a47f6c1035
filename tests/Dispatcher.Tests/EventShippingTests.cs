using System;
using System.Collections.Concurrent;
using Xunit;
using ZalriRex;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace Dispatcher.Tests
{
    public class EventShippingTests
    {
        static object Wait(BlockingCollection<object> received)
        {
            object value;
            Assert.True(received.TryTake(out value, 10000), "nothing received");
            return value;
        }

        /// <summary>
        /// E2: an event given to EventShipping reaches each registered queue, as the one event
        /// object; an intermediate softphone report goes to the Supervisor queue only.
        /// </summary>
        [Fact]
        public void EventsReachEachRegisteredQueue()
        {
            if (AppDomain.CurrentDomain.GetData("Monitoring") == null)
                AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            var shipping = new EventShipping();
            var reporting = new BlockingCollection<object>();
            var supervisor = new BlockingCollection<object>();
            shipping.AddCallbackQueue("Reporting", e => reporting.Add(e));
            shipping.AddCallbackQueue("Supervisor", e => supervisor.Add(e));

            var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            shipping.AgentReady(7, time, TimeSpan.FromHours(2), "site", "server", "agent1", MediaType.Voice, "team1");
            var ready = Assert.IsType<AgentReady>(Wait(reporting));
            Assert.Same(ready, Wait(supervisor));
            Assert.Equal(7, ready.EventId);
            Assert.Equal(time, ready.UTCDateTime);
            // A copy made by serializing the event (as when it is persisted or remoted) keeps its time.
            var stream = new System.IO.MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, ready);
            stream.Position = 0;
            var copy = (AgentReady)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
            Assert.Equal(new object[] { time, TimeSpan.FromHours(2) }, new object[] { copy.UTCDateTime, copy.TimezoneOffset });
            Assert.Equal("agent1", ready.AgentId);
            Assert.Equal("team1", ready.TeamId);

            shipping.AgentSoftphoneNetworkInfo(new AgentSoftphoneNetworkInfo { AgentId = "agent1", SoftphoneIntermediate = true });
            Assert.True(Assert.IsType<AgentSoftphoneNetworkInfo>(Wait(supervisor)).SoftphoneIntermediate);
            shipping.AgentSoftphoneNetworkInfo(new AgentSoftphoneNetworkInfo { AgentId = "agent1" });
            Assert.False(Assert.IsType<AgentSoftphoneNetworkInfo>(Wait(reporting)).SoftphoneIntermediate);
            Assert.False(Assert.IsType<AgentSoftphoneNetworkInfo>(Wait(supervisor)).SoftphoneIntermediate);
        }
    }
}
