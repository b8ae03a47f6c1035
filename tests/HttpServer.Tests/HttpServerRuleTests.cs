using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using AppServer.Tests;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.ApplicationServer.Configuration;
using Xunit;

namespace HttpServer.Tests
{
    /// <summary>
    /// The rules the jobs rest on, through the add-on's request path (HttpRequest, HttpProcessor,
    /// session master, StaticFile): routing by host and first path segment, CORS and origin checks,
    /// session expiry and the sequencing of session events; the black list's cache reload.
    /// </summary>
    public class HttpServerRuleTests : IClassFixture<AddOnFixture>
    {
        private readonly AddOnFixture m_AddOn;

        public HttpServerRuleTests(AddOnFixture addOn)
        {
            m_AddOn = addOn;
        }

        private static string Get(string host, string path, params string[] headers)
        {
            return Reply.Request("GET", path, host, 0, headers);
        }

        [Fact]
        public void RequestsGoToTheDomainOfTheirHostAndTheApplicationOfTheirFirstSegment()
        {
            Assert.Equal("from a", m_AddOn.Send(Get("a.test", "/x/f.txt")).Body);
            Assert.Equal("from b", m_AddOn.Send(Get("b.test", "/x/f.txt")).Body);
            Assert.Equal(404, m_AddOn.Send(Get("c.test", "/x/f.txt")).Status);
            Assert.Equal(404, m_AddOn.Send(Get("a.test", "/nothing/f.txt")).Status);

            // A domain with a default application sends the bare root there.
            Reply root = m_AddOn.Send(Get("b.test", "/"));
            Assert.Equal(302, root.Status);
            Assert.Equal("http://b.test/x/", root["Location"]);
        }

        [Fact]
        public void OnlyAllowedOriginsPassAndPreflightNamesThem()
        {
            Reply preflight = m_AddOn.Send(Reply.Request("OPTIONS", "/cors/f.txt", "a.test", 0, "Origin: http://good.test", "Access-Control-Request-Method: GET"));
            Assert.Equal(200, preflight.Status);
            Assert.Equal("http://good.test", preflight["Access-Control-Allow-Origin"]);
            Assert.Equal("GET,POST", preflight["Access-Control-Allow-Methods"]);

            Reply refused = m_AddOn.Send(Get("a.test", "/cors/f.txt", "Origin: http://evil.test"));
            Assert.Equal(403, refused.Status);
            Assert.Equal("CORS", refused.Body);

            Reply allowed = m_AddOn.Send(Get("a.test", "/cors/f.txt", "Origin: http://good.test"));
            Assert.Equal("from a", allowed.Body);
            Assert.Equal("http://good.test", allowed["Access-Control-Allow-Origin"]);
        }

        [Fact]
        public void AnIdleSessionExpiresAfterItsTimeout()
        {
            string session = m_AddOn.Send(Get("a.test", "/short/f.txt")).SessionCookie;
            Assert.NotNull(session);
            Assert.Equal(session, m_AddOn.Send(Get("a.test", "/short/f.txt", "Cookie: zalrirexhttpserversessionid=" + session)).SessionCookie);

            Thread.Sleep(2500);
            Reply expired = m_AddOn.Send(Get("a.test", "/short/f.txt", "Cookie: zalrirexhttpserversessionid=" + session));
            Assert.Equal(403, expired.Status);
            Assert.Equal("EXP", expired.Body);
            Assert.Equal("\"\"", expired.SessionCookie);
        }

        [Fact]
        public void EventsComeInSequenceAndAreDroppedOnceAcknowledged()
        {
            HttpRequest first;
            string cookie = "Cookie: zalrirexhttpserversessionid=" + m_AddOn.Send(Get("a.test", "/events/f.txt"), out first).SessionCookie;
            IHttpSession session = first.Session;
            session.AddEvent(new BaseSessionEvent("a"));
            session.AddEvent(new BaseSessionEvent("b"));
            session.AddEvent(new BaseSessionEvent("c"));

            Assert.Equal("1,a\r\n2,b\r\n3,c\r\n", m_AddOn.Send(Get("a.test", "/events/__events?fmt=plaintext&seq=0", cookie)).Body);
            // Events up to the sequence the client names are acknowledged and not sent again.
            Assert.Equal("3,c\r\n", m_AddOn.Send(Get("a.test", "/events/__events?fmt=plaintext&seq=2", cookie)).Body);

            // A waiting poll is answered as soon as an event comes.
            Stopwatch watch = Stopwatch.StartNew();
            Task<Reply> poll = Task.Run(() => m_AddOn.Send(Get("a.test", "/events/__events?fmt=plaintext&seq=3&to=5", cookie)));
            Thread.Sleep(300);
            session.AddEvent(new BaseSessionEvent("d"));
            Assert.Equal("4,d\r\n", poll.Result.Body);
            Assert.InRange(watch.ElapsedMilliseconds, 0, 4000);
            // An event already sent by the poll reads the same when buffered: one line break.
            StringBuilder buffered = new StringBuilder();
            session.LockEvents();
            session.ReleaseEvents(HttpSessionEventFormat.PlainText, buffered);
            Assert.Equal("event=4,d\r\n", buffered.ToString());

            // A poll that comes while another waits answers the waiting one empty at once.
            Task<Reply> replaced = Task.Run(() => m_AddOn.Send(Get("a.test", "/events/__events?fmt=plaintext&seq=4&to=30", cookie)));
            Thread.Sleep(300);
            // With nothing new, the poll ends empty after its time.
            watch.Restart();
            Reply empty = m_AddOn.Send(Get("a.test", "/events/__events?fmt=plaintext&seq=4&to=1", cookie));
            Assert.Equal(200, empty.Status);
            Assert.Equal(string.Empty, empty.Body);
            Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
            Assert.True(replaced.IsCompleted);
            Assert.Equal(string.Empty, replaced.Result.Body);
        }

        /// <summary>
        /// B4's black list cache: a check on a Dutch list whose cache is 30 minutes old reloads it from
        /// its table; a number added while the reload reads stays listed once the reload is done.
        /// </summary>
        [Fact]
        public void ABlackListReloadKeepsANumberAddedWhileItReads()
        {
            HttpRequest request;
            Func<string, string> check = number => m_AddOn.Send(Get("a.test", "/blacklist/?action=check&number=" + number), out request, 60000).Body;
            Assert.Equal("-1", check("0470000001"));
            // A number written to the table behind the cache: listed once the reload has read the table.
            SqlServerStandIn.Execute(m_AddOn.BlackListCatalog + "_BL1", "insert into BlackList (TEL, LEVEL, CATEGORIES) values ('0470000002', 1, '')");
            XmlDocument settings = new XmlDocument();
            settings.LoadXml("<Root><Config providerid='BL1'/></Root>");
            IDomain domain = ((HttpSettingsContainer)AppDomain.CurrentDomain.GetData("HttpSettings")).Domains.First(d => d.Key == "rulesa").Domain;
            IBlackListProvider list = ((IBlackListFactory)domain["BlackListProcessor"]).GetBlackListProvider(settings);
            // Its last load taken back 30 minutes: the next check starts a reload, the add comes while it reads.
            typeof(DutchBlackListProvider).GetField("m_LastLoad", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(list, DateTime.Now.AddMinutes(-30));
            list.CheckNumber("0470000001", FieldMeanings.General, null, DialingMode.Call, null);
            list.AddNumber("0470000003", 1, "", null, DateTime.Now, 1, null);
            Assert.True(ServerProcess.WaitFor(() => check("0470000002") == "1", 60000));
            Assert.False(ServerProcess.WaitFor(() => check("0470000003") != "1", 2000));
        }

        /// <summary>
        /// B4's black list levels: levels 1 and 2 added to one number make 3, in the table and in the
        /// check, which reads the cache.
        /// </summary>
        [Fact]
        public void ABlackListNumberAddedAtLevelsOneAndTwoChecksAsThree()
        {
            Func<string, string> send = query => m_AddOn.Send(Get("a.test", "/blacklist/?" + query), out HttpRequest request, 60000).Body;
            send("action=add&number=0470000011&level=1");
            send("action=add&number=0470000011&level=2");
            Assert.Equal(3, SqlServerStandIn.Scalar(m_AddOn.BlackListCatalog + "_BL1", "select LEVEL from BlackList where TEL = @p0", "0470000011"));
            Assert.Equal("3", send("action=check&number=0470000011"));
        }
    }
}
