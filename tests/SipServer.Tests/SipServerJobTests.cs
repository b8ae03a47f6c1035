using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using AppServer.Tests;
using Xunit;

namespace SipServer.Tests
{
    /// <summary>The job and rule tests share one server.</summary>
    [CollectionDefinition("SIP server")]
    public class SipServerCollection : ICollectionFixture<SipServerFixture>
    {
    }

    /// <summary>
    /// The jobs of the SIP server add-on through bin/CrAppServer.exe: C1 with sipp and the scenario
    /// files of tests/sipp (as a user runs them, README), C2 over HTTP.
    /// </summary>
    [Collection("SIP server")]
    public class SipServerJobTests
    {
        private readonly SipServerFixture m_Server;

        public SipServerJobTests(SipServerFixture server)
        {
            m_Server = server;
        }

        /// <summary>Runs one call of a tests/sipp scenario as phone user; sipp's exit code (0: the call passed).</summary>
        private int Sipp(string scenario, string user, string password = null, int port = 0)
        {
            string file = Path.Combine(ServerProcess.RepoRoot, "tests", "sipp", scenario);
            string arguments = string.Format("127.0.0.1:{0} -sf \"{1}\" -s {2} -m 1 -i 127.0.0.1 -p {3} -nostdin -timeout 15s -timeout_error{4}",
                m_Server.SipPort, file, user, port == 0 ? ServerProcess.FreePort() : port, password == null ? string.Empty : " -au " + SipServerFixture.User + " -ap " + password);
            ProcessStartInfo info = new ProcessStartInfo("sipp", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = m_Server.Folder };
            using (Process sipp = Process.Start(info))
            {
                sipp.StandardOutput.ReadToEnd();
                sipp.StandardError.ReadToEnd();
                sipp.WaitForExit();
                return sipp.ExitCode;
            }
        }

        [Fact]
        public void C1_RegisterWithDigestUnregisterSubscribeAndUnknownMethodWithSipp()
        {
            // 401, then 200 with the binding and its expiry (Contact ...;expires=120), for both phones.
            int alice = ServerProcess.FreePort();
            Assert.Equal(0, Sipp("register.xml", "alice", SipServerFixture.Password, alice));
            Assert.Equal(0, Sipp("register.xml", "bob", SipServerFixture.Password));
            // A wrong password draws a second 401 where the scenario waits for 200.
            Assert.NotEqual(0, Sipp("register.xml", "alice", "wrong"));
            // A phone the admin database does not hold is refused by the controller (500).
            Assert.NotEqual(0, Sipp("register.xml", "carol", SipServerFixture.Password));
            // Expires 0 from the same contact removes the binding: the 200 lists none.
            Assert.Equal(0, Sipp("unregister.xml", "alice", SipServerFixture.Password, alice));
            // SUBSCRIBE to message-summary: 200, then a NOTIFY with the summary.
            Assert.Equal(0, Sipp("subscribe.xml", "bob"));
            // An unknown method: 400.
            Assert.Equal(0, Sipp("unknown.xml", "bob"));
        }

        [Fact]
        public void C2_SipApplicationAnswersItsActionsOverHttp()
        {
            using (SipClient phone = new SipClient(m_Server.SipPort))
                Assert.Equal(200, phone.RegisterWithDigest("bob", SipServerFixture.Password, "300").Status);
            using (WebClient http = new WebClient())
            {
                string root = "http://127.0.0.1:" + m_Server.HttpPort + "/sip/?action=";
                string settings = http.DownloadString(root + "settings");
                Assert.Contains("default", settings);
                string diagnostic = http.DownloadString(root + "diagnostic");
                Assert.Contains("sip:bob@127.0.0.1", diagnostic);
                Assert.Equal("Dialogs validity verification started", http.DownloadString(root + "checkDialogs"));
                // No contact 'nosuch' in the dispatcher: its settings cannot be read.
                WebException missing = Assert.Throws<WebException>(() => http.DownloadString(root + "getsettings&id=nosuch"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            }
        }
    }
}
