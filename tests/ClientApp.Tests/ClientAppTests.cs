using System;
using System.Linq;
using Dispatcher.Tests;
using Xunit;

namespace ClientApp.Tests
{
    /// <summary>
    /// The jobs F1 (agent and supervisor sessions) and F2 (the chat server's extension function) through
    /// the server's HTTP path, then the rules they rest on. One server for the class; each test has its
    /// own agents.
    /// </summary>
    public class ClientAppTests : IClassFixture<ClientAppServer>
    {
        private readonly ClientAppServer m_Server;

        public ClientAppTests(ClientAppServer server)
        {
            m_Server = server;
        }

        private static string Id(string name)
        {
            return ClientAppServer.Id(name);
        }

        /// <summary>Waits on the dispatcher line for a pushed event of the item holding the text.</summary>
        private static void WaitLine(LineClient line, string item, string text)
        {
            while (true)
            {
                string e = line.Next("event ");
                if (e.Contains(":" + item + ":") && e.Contains(text))
                    return;
            }
        }

        [Fact]
        public void AgentAndSupervisorSessions()
        {
            AgentClient agent = m_Server.Client();
            AgentClient.Answer connect = agent.Action("~connect");
            Assert.Equal(200, connect.Status);
            Assert.Contains("request=connect", connect.Body);
            Assert.Matches("session=[0-9a-f]{32}", connect.Body);

            Assert.Equal(404, agent.Login("ann", password: "wrong").Status);
            // The login page's form with wrong credentials: one redirect to the page, nothing after it.
            using (var tcp = new System.Net.Sockets.TcpClient("127.0.0.1", m_Server.Port))
            using (var stream = tcp.GetStream())
            {
                byte[] post = System.Text.Encoding.ASCII.GetBytes("POST /agent/login.htm HTTP/1.1\r\nHost: 127.0.0.1:" + m_Server.Port + "\r\nConnection: close\r\nContent-Length: 31\r\n\r\nuseraccount=ann&password=wrong1");
                stream.Write(post, 0, post.Length);
                string reply = new System.IO.StreamReader(stream).ReadToEnd();
                Assert.StartsWith("HTTP/1.1 302", reply);
                Assert.Equal(1, reply.Split(new[] { "HTTP/1.1 " }, StringSplitOptions.None).Length - 1);
                Assert.DoesNotContain("<html>", reply);
            }
            AgentClient.Answer login = agent.Login("ann");
            Assert.Equal(200, login.Status);
            Assert.Contains("account=ann", login.Body);
            Assert.Contains("agentid=" + Id("ann"), login.Body);
            Assert.Contains("extension=201", login.Body);
            // The initial action states: Ready (3) enabled, not active; Pause (4) active.
            Assert.Matches("event=\\d+,0,3,1,0", login.Body);
            Assert.Matches("event=\\d+,0,4,1,1", login.Body);

            Assert.Equal(ClientAppServer.Team + "=1:Team%20one", agent.Action("~getinfo", "Teams", "*").Body.Trim());
            string[] time = agent.Action("~servertime").Body.Split(new[] { "\r\n" }, StringSplitOptions.None);
            long now = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
            Assert.InRange(long.Parse(time[2]), now - 60000, now + 60000);

            using (LineClient line = m_Server.Dispatcher())
            {
                line.Ask("sink Agent All Data");
                Assert.Equal(200, agent.Action("Ready").Status);
                WaitLine(line, Id("ann"), "@@Pause False");
                agent.Expect("1,4,");            // waiting for contacts
                Assert.Equal(200, agent.Action("Pause", "lunch").Status);
                WaitLine(line, Id("ann"), "@@PauseCodeId lunch");
                WaitLine(line, Id("ann"), "@@Pause True");
                agent.Expect("1,3,lunch");       // paused, reason lunch
            }

            m_Server.Offer(Id("ann"), "c-ann", "@@Alerting", "@@VoiceConnected");
            agent.Expect("3,Id=c-ann&Media=V&From=0612345678");
            agent.Expect("2,c-ann,V,A");
            agent.Expect("2,c-ann,V,C");

            AgentClient supervisor = m_Server.Client();
            AgentClient.Answer supLogin = supervisor.Login("sam", roles: "Agent,Supervisor");
            Assert.Equal("roles=Agent, Supervisor", supLogin.Body.Split('\n').First(l => l.StartsWith("roles=")).TrimEnd('\r'));
            Assert.Equal(200, supervisor.Action("~supervision").Status);
            string commands = supervisor.Action("SupervisionSelect", "Agent", Id("ann")).Body;
            Assert.Contains("Set%20ready,~supsetready," + Id("ann"), commands);
            Assert.DoesNotContain("~supdisconnectagent", commands);  // ann holds a contact
            string state = supervisor.Get("/agent/?action=~systemstate&detail").Body;
            Assert.Contains("<td>" + Id("ann") + "</td>", state);
            Assert.Contains("<td>" + Id("sam") + "</td>", state);

            Assert.Equal(200, agent.Action("~logout").Status);
            Assert.Equal(404, agent.Action("Ready").Status);
            Assert.DoesNotContain(Id("ann"), supervisor.Get("/agent/?action=~systemstate&detail").Body);
            Assert.Equal(404, supervisor.Action("NoSuchCommand").Status);
            Assert.Equal(404, supervisor.Action("~nosuchaction").Status);
        }

        [Fact]
        public void ChatServerRegistersItsAgentFunction()
        {
            Assert.Contains("Addon module 'chat' loaded", m_Server.Output);
            AgentClient agent = m_Server.Client();
            Assert.Equal(200, agent.Login("dan").Status);
            Assert.Contains("<td>ExternalExtension1</td>", agent.Get("/agent/?action=~systemstate").Body);
            Assert.Equal(200, agent.Action("ExternalExtension1", "conv-dan").Status);
            Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => m_Server.Output.Contains("ExternalExtension1(IDConversation=conv-dan)" + Environment.NewLine), 10000));
            Assert.Equal(404, agent.Get("/chat/?conversationid=conv-dan").Status);
        }

        [Fact]
        public void ActionsFollowTheAgentState()
        {
            AgentClient agent = m_Server.Client();
            agent.Login("bob");
            Assert.Equal(200, agent.Action("Ready").Status);
            agent.Expect("0,3,1,1");     // Ready active
            agent.Expect("0,4,1,0");     // Pause not active
            agent.Expect("0,0,1,1");     // available for calls once the dispatcher echoes it
            agent.TakeEvents();

            m_Server.Offer(Id("bob"), "c-bob", "@@Alerting", "@@VoiceConnected");
            agent.Expect("2,c-bob,V,C");
            Assert.Equal(200, agent.Action("~activecontact", "c-bob").Status);   // the desktop shows it
            agent.Expect("0,23,1");      // VoiceHangup enabled while connected
            agent.Expect("0,21,1");      // VoiceHold enabled
            agent.Expect("0,0,0,0");     // no more calls: WaitForCall off
            agent.TakeEvents();

            m_Server.Offer(Id("bob"), "c-bob", "@@VoiceDisconnected");
            agent.Expect("2,c-bob,V,D");
            agent.Expect("0,23,0");      // VoiceHangup disabled
            agent.Expect("0,21,0");      // VoiceHold disabled
            Assert.Equal(200, agent.Action("Pause").Status);
            agent.Expect("0,4,1,1");     // Pause active
        }

        [Fact]
        public void WrapupEndsTheContactThenAutoReady()
        {
            AgentClient agent = m_Server.Client();
            agent.Login("cat");
            agent.Action("Ready");
            agent.Expect("0,0,1,1");
            m_Server.Offer(Id("cat"), "c-cat", "@@Alerting", "@@VoiceConnected");
            agent.Expect("2,c-cat,V,C");
            agent.TakeEvents();

            DateTime disconnected = DateTime.UtcNow;
            m_Server.Offer(Id("cat"), "c-cat", "@@VoiceDisconnected");
            // The wrap-up countdown in whole seconds of the general settings' 1500 ms; then the contact
            // is ended (ForceTerminate), not before.
            agent.Expect("7,Extend,Wrapup%20is%20ending,0,1,sec");
            string ended = agent.Expect("2,c-cat,V,X");
            DateTime endedAt = DateTime.UtcNow;
            Assert.True(endedAt - disconnected >= TimeSpan.FromMilliseconds(ClientAppServer.WrapupTime - 300), (endedAt - disconnected).ToString());
            // Ready is allowed after wrap-up: the agent takes calls again after the auto-ready delay.
            ulong after = ulong.Parse(ended.Split(',')[0]);
            Assert.NotNull(agent.WaitEvent(e => e.Contains(",0,0,1,1") && ulong.Parse(e.Split(',')[0]) > after));
            Assert.True(DateTime.UtcNow - endedAt >= TimeSpan.FromMilliseconds(ClientAppServer.AutoReadyDelay - 300), (DateTime.UtcNow - endedAt).ToString());
        }

        [Fact]
        public void ParametersAreDecodedByFormat()
        {
            AgentClient agent = m_Server.Client();
            agent.Login("ann");
            // __pN are taken by number as written (no unescaping); a POST body gives one per line,
            // fmt=uri unescapes each line, fmt=form takes p1=..&p2=.. and unescapes them.
            agent.Get("/agent/?__p1=q%20one&action=ExternalExtension1");
            agent.Post("ExternalExtension1", "l%20two");
            agent.Post("ExternalExtension1", "u%20three", "uri");
            agent.Post("ExternalExtension1", "p1=f%20four", "form");
            foreach (string expected in new[] { "IDConversation=q%20one", "IDConversation=l%20two", "IDConversation=u three", "IDConversation=f four" })
                Assert.True(AppServer.Tests.ServerProcess.WaitFor(() => m_Server.Output.Contains(expected + ")" + Environment.NewLine), 10000), expected);
            // A gap in the numbering is refused.
            Assert.NotEqual(200, agent.Get("/agent/?action=ExternalExtension1&__p1=a&__p3=b").Status);
        }

        /// <summary>
        /// The Salesforce softphone: /agent/salesforce answers its login page until the agent signs in
        /// there, then its agent page, filled in with the agent's own session (whose URL form reaches it).
        /// </summary>
        [Fact]
        public void SalesforceSoftphonePages()
        {
            Assert.Equal(200, m_Server.Client().Get("/agent/login.htm").Status);
            AgentClient agent = m_Server.Client();
            string session = System.Text.RegularExpressions.Regex.Match(agent.Action("~connect").Body, "session=(\\w+)").Groups[1].Value;
            Assert.Contains("name=\"useraccount\"", agent.Get("/agent/salesforce").Body);
            Assert.Contains("name=\"useraccount\"", agent.Send("POST", "/agent/salesforce", "useraccount=eve&password=wrong&domain=&extension=*").Body);
            Assert.Contains("Session " + session, agent.Send("POST", "/agent/salesforce", "useraccount=eve&password=" + ClientAppServer.Password + "&domain=&extension=*").Body);
            Assert.Contains("Session " + session, agent.Get("/agent/salesforce").Body);
            Assert.Equal(200, m_Server.Client().Get("/~" + session + "/agent/?action=Ready").Status);
        }

        [Fact]
        public void SupervisorsSeeOnlyWhatTheyMaySupervise()
        {
            AgentClient supervisor = m_Server.Client();
            supervisor.Login("sam", roles: "Agent,Supervisor");
            AgentClient agent = m_Server.Client();
            agent.Login("dan");
            // The supervision data of agents, as the statistics publish them on supervision items.
            m_Server.SetData("Supervision", "Agent_" + Id("boss"), "@@RealTime", new[] { "1", "boss" });
            m_Server.SetData("Supervision", "Agent_" + Id("bob"), "@@RealTime", new[] { "1", "bob" });
            supervisor.Expect("14,Agent_" + Id("bob") + ",@@RealTime,1|bob");
            // An agent of the supervisors' administration level is not shown to a supervisor below it,
            // and agents get no supervision data.
            Assert.DoesNotContain(supervisor.TakeEvents(), e => e.Contains("Agent_" + Id("boss")));
            Assert.DoesNotContain(agent.TakeEvents(), e => e.Contains(",14,"));
        }

        /// <summary>
        /// A value of the query filling in a page is written as the page's text: a name with an
        /// apostrophe reads the same in the page and stays inside its attribute.
        /// </summary>
        [Fact]
        public void QueryValuesAreWrittenAsPageText()
        {
            string page = m_Server.Client().Get("/agent/salesforce/agent.htm?sessionid=O'Neil").Body;
            Assert.Contains("<p>Session O&#39;Neil</p>", page);
            Assert.Contains("href=\"/~O&#39;Neil/agent/?action=Ready\"", page);
        }

        /// <summary>
        /// The period production that the server derives from an agent's production reaches only the
        /// supervisors who may supervise that agent, as the production itself does.
        /// </summary>
        [Fact]
        public void PeriodProductionReachesOnlyThoseWhoMaySupervise()
        {
            AgentClient supervisor = m_Server.Client();
            supervisor.Login("sam", roles: "Agent,Supervisor");
            string[] production = Enumerable.Repeat("0", 53).ToArray();
            m_Server.SetData("Supervision", "Agent_" + Id("boss"), "@@Production", production);
            m_Server.SetData("Supervision", "Agent_" + Id("eve"), "@@Production", production);
            supervisor.Expect("14,Agent_" + Id("eve") + ",@@PeriodProduction,");
            Assert.DoesNotContain(supervisor.TakeEvents(), e => e.Contains("Agent_" + Id("boss")));
        }

        /// <summary>
        /// The address book history a desktop saves through ~getinfo SaveABHistory (the history in the
        /// second parameter, one entry a line) is what LoadABHistory gives back.
        /// </summary>
        [Fact]
        public void AddressBookHistoryIsStoredAsSent()
        {
            AgentClient agent = m_Server.Client();
            agent.Login("eve");
            Assert.Equal(200, agent.Post("~getinfo", "SaveABHistory\n0611111111%0D%0A0622222222", "uri").Status);
            Assert.Equal("History=0611111111%0D%0A0622222222", agent.Action("~getinfo", "LoadABHistory").Body.Trim());
        }

        /// <summary>
        /// The production counters of a supervised agent reach the supervisor with the period's
        /// ratios: the outbound service level is the argued time per argued contact, in 1/100000.
        /// </summary>
        [Fact]
        public void SupervisorsGetThePeriodProduction()
        {
            AgentClient supervisor = m_Server.Client();
            supervisor.Login("sam", roles: "Agent,Supervisor");
            string[] production = Enumerable.Repeat("0", 53).ToArray();
            production[4] = "2";     // argued contacts
            production[14] = "10";   // online argued time
            m_Server.SetData("Supervision", "Agent_" + Id("cat"), "@@Production", production);
            string[] period = supervisor.Expect("14,Agent_" + Id("cat") + ",@@PeriodProduction,").Split(',')[4].Split('|');
            Assert.Equal("500000", period[33]);
        }

        /// <summary>
        /// A contact ended by its wrap-up, the agent made ready after the auto-ready delay, has its
        /// dial counters taken from the dispatcher's item like any other ended contact.
        /// </summary>
        [Fact]
        public void EndedContactReleasesItsDialCounters()
        {
            AgentClient agent = m_Server.Client();
            agent.Login("dan");
            agent.Action("Ready");
            agent.Expect("0,0,1,1");
            m_Server.SetData("Contact", "c-dan", "@@TryCount", 1);
            m_Server.Offer(Id("dan"), "c-dan", "@@Alerting", "@@VoiceConnected");
            agent.Expect("2,c-dan,V,C");
            using (LineClient line = m_Server.Dispatcher())
            {
                line.Ask("sink Contact All Data");
                m_Server.Offer(Id("dan"), "c-dan", "@@VoiceDisconnected");
                agent.Expect("2,c-dan,V,X");
                WaitLine(line, "c-dan", "@@TryCount");
            }
        }

        /// <summary>The callbacks agenda of an activity counts its callbacks: their slots are busy (level 4).</summary>
        [Fact]
        public void CallbacksAgendaCountsTheCallbacks()
        {
            AgentClient agent = m_Server.Client();
            agent.Login("fay");
            string agenda = agent.Action("~getinfo", "CallbacksAgenda", ClientAppServer.CallbacksActivity, "", "2030-01-07T00:00:00", "2030-01-08T00:00:00").Body;
            Assert.Contains("'09:45,0,", agenda);
            Assert.Contains("'10:00,4,", agenda);
            Assert.Contains("'10:15,4,", agenda);
            Assert.Contains("'10:30,0,", agenda);
        }

        /// <summary>A team activation an agent may not make is answered, as the others are.</summary>
        [Fact]
        public void TeamsActivationIsAnswered()
        {
            AgentClient agent = m_Server.Client();
            agent.Login("bob");
            Assert.Equal(200, agent.Action("~activateteams", Id("bob"), ClientAppServer.Team + ":1").Status);
        }
    }
}
