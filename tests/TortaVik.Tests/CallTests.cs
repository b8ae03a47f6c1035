using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using AppServer.Tests;
using Dispatcher.Tests;
using Xunit;
using ZalriRex.Data;

namespace TortaVik.Tests
{
    [Collection("Server")]
    public class CallTests
    {
        readonly ServerFixture m_Server;

        public CallTests(ServerFixture server)
        {
            m_Server = server;
        }

        /// <summary>Starts sipp against the server's SIP port (uac) or as a plain answering phone (port, "-sn uas").</summary>
        Process Sipp(int port, string arguments)
        {
            var info = new ProcessStartInfo("sipp", string.Format("127.0.0.1:{0} -i 127.0.0.1 -p {1} -m 1 -nostdin -timeout 30s -timeout_error {2}", m_Server.Port("5060"), port, arguments))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = m_Server.Folder,
            };
            var sipp = Process.Start(info);
            sipp.OutputDataReceived += (s, e) => { };
            sipp.ErrorDataReceived += (s, e) => { };
            sipp.BeginOutputReadLine();
            sipp.BeginErrorReadLine();
            return sipp;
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

        static int Exit(Process sipp)
        {
            Assert.True(sipp.WaitForExit(60000));
            return sipp.ExitCode;
        }

        static string Scenario(string name)
        {
            string local = Path.Combine(ServerProcess.RepoRoot, "tests", "TortaVik.Tests", "sipp", name);
            return "\"" + (File.Exists(local) ? local : Path.Combine(ServerProcess.RepoRoot, "tests", "sipp", name)) + "\"";
        }

        /// <summary>
        /// C3 through the server with sipp: (1) phone 1001 calls the registered phone 1002, both over TCP: both legs
        /// ring and connect, 1001's BYE clears 1002 with a BYE of its own; (2) a call from the carrier's
        /// gateway to the inbound activity's number becomes a contact on the dispatcher, with its data
        /// and statistics events, is handed to the ACD, waits on the activity's wait resource once the
        /// ACD reports it queued, and an agent's @@DoHangup ends it with a BYE to the caller.
        /// </summary>
        [Fact]
        public void Calls_BetweenPhonesAndToTheInboundActivity()
        {
            int phone1 = ServerProcess.FreePort(), phone2 = ServerProcess.FreePort();
            Assert.Equal(0, Exit(Sipp(phone1, "-t t1 -sf " + Scenario("register.xml") + " -s 1001 -au phone -ap secret")));
            Assert.Equal(0, Exit(Sipp(phone2, "-t t1 -sf " + Scenario("register.xml") + " -s 1002 -au phone -ap secret")));
            Process called = Sipp(phone2, "-t t1 -sn uas");
            Assert.Equal(0, Exit(Sipp(phone1, "-t t1 -sf " + Scenario("call_hangup.xml") + " -inf " + Scenario("phone1001.csv") + " -s 1002 -au phone -ap secret")));
            Assert.Equal(0, Exit(called));

            using (var line = new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, m_Server.Port("8686"))))
            {
                Assert.StartsWith("res True", line.Ask("sink Contact All Data"));
                Process wait = Sipp(m_Server.Port("5090"), "-sn uas");
                Process customer = Sipp(m_Server.Port("5070"), "-sf " + Scenario("call_wait_bye.xml") + " -inf " + Scenario("customer.csv") + " -s 5000 -au phone -ap secret");

                string offered = NextEvent(line, " @@ActivityId " + ControllerFixture.Id("sales-in"));
                string contactId = Regex.Match(offered, ":2:([0-9a-f]{32}):").Groups[1].Value;
                string stat = NextEvent(line, ":" + contactId + ":", " @@StatEvent =");
                using (var data = new MemoryStream(Convert.FromBase64String(stat.Substring(stat.IndexOf(" =") + 2))))
                    Assert.Equal("5000", Assert.IsType<PhoneContactOffered>(new BinaryFormatter().Deserialize(data)).Destination);
                NextEvent(line, ":" + contactId + ":", "@@Queue " + ControllerFixture.Id("sales-q"));
                NextEvent(line, ":" + contactId + ":", " @@Enqueue");

                // The ACD's report puts the caller on the wait resource; then the agent hangs the contact up.
                Assert.StartsWith("result True", line.Ask("trigger Contact " + contactId + " @@Enqueued"));
                for (int i = 0; i < 600 && !m_Server.Output.Contains("(SoftHold) connected"); i++)
                    Thread.Sleep(100);
                Assert.StartsWith("res True", line.Ask("add Agent " + ControllerFixture.Id("ann")));
                Assert.StartsWith("result True", line.Ask("trigger Agent " + ControllerFixture.Id("ann") + " @@DoHangup " + contactId));
                Assert.Equal(0, Exit(customer));
                Assert.Equal(0, Exit(wait));
            }
        }

        /// <summary>
        /// A phone calls an outside number whose gateway never answers: the INVITE is sent again at
        /// doubling intervals (timer A) until timer B (64*T1) ends the transaction, the gateway's leg
        /// and its line.
        /// </summary>
        [Fact]
        public void UnansweredOutsideCall_IsRetransmittedUntilTimerB()
        {
            int phone = ServerProcess.FreePort();
            Assert.Equal(0, Exit(Sipp(phone, "-sf " + Scenario("register.xml") + " -s 1001 -au phone -ap secret")));
            var times = new System.Collections.Generic.List<long>();
            string callId = null;
            using (var gateway = new UdpClient(new IPEndPoint(IPAddress.Loopback, m_Server.Port("5070"))))
            using (Process caller = Sipp(phone, "-sf " + Scenario("call_hangup.xml") + " -inf " + Scenario("phone1001.csv") + " -s 0499123456 -au phone -ap secret"))
            {
                var watch = Stopwatch.StartNew();
                gateway.Client.ReceiveTimeout = 60000;
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        string invite = System.Text.Encoding.UTF8.GetString(gateway.Receive(ref from));
                        Assert.StartsWith("INVITE sip:0499123456@", invite);
                        callId = callId ?? Regex.Match(invite, "Call-ID: *(\\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                        times.Add(watch.ElapsedMilliseconds);
                        gateway.Client.ReceiveTimeout = 10000;
                    }
                }
                catch (SocketException)
                {
                }
                // The caller, left alone, gets a final answer that ends its sipp before sipp's own 30 s timeout.
                Assert.True(caller.HasExited, "the caller's call was not ended");
            }
            // Sent at 0, T1, 3*T1, 7*T1 ... 63*T1 (timer B may come first under load): the gaps double.
            Assert.InRange(times.Count, 5, 7);
            Assert.True(times[times.Count - 1] - times[times.Count - 2] > 4 * 200, string.Join(",", times));
            string diagnostic = null;
            for (int i = 0; i < 300 && (diagnostic == null || diagnostic.Contains(callId)); i++, Thread.Sleep(100))
                diagnostic = m_Server.Get("/sip/?action=diagnostic");
            Assert.DoesNotContain(callId, diagnostic);
            Assert.EndsWith(" -> 0", Regex.Matches(m_Server.Output, Regex.Escape(ControllerFixture.Id("gateway")) + " -> \\d+").Cast<Match>().Last().Value);
        }
    }
}
