using System;
using System.Diagnostics;
using System.IO;
using AppServer.Tests;
using Xunit;

namespace HttpServer.Tests
{
    /// <summary>
    /// One test per job of the HTTP server add-on (B1-B6), talking to bin/CrAppServer.exe started with
    /// the shipped configuration (config/http.config: domain "default", applications files, clientcheck,
    /// trace, dynamic, blacklist).
    /// </summary>
    public class HttpServerJobTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture m_Server;

        public HttpServerJobTests(ServerFixture server)
        {
            m_Server = server;
        }

        [Fact]
        public void B1_ServiceListServerTimeSessionCookieAndEventLongPoll()
        {
            Reply services = m_Server.Send("GET", "/?service");
            Assert.Equal(200, services.Status);
            Assert.Contains("<service id=\"files\">http://" + m_Server.Host + "/files/</service>", services.Body);

            Reply time = m_Server.Send("GET", "/?servertime");
            Assert.Equal(4, time.Body.Split(new[] { "\r\n" }, StringSplitOptions.None).Length);
            Assert.Equal(302, m_Server.Send("GET", "/?launch=clientcheck").Status);

            // The first request opens a session and sets its cookie; the cookie keeps it.
            string session = m_Server.Send("GET", "/files/hello.txt").SessionCookie;
            Assert.NotNull(session);
            Assert.Equal(session, m_Server.Send("GET", "/files/hello.txt", "Cookie: zalrirexhttpserversessionid=" + session).SessionCookie);

            // With no event, the long poll is answered empty when its time is up.
            Stopwatch watch = Stopwatch.StartNew();
            Reply events = m_Server.Send("GET", "/files/__events?to=1", "Cookie: zalrirexhttpserversessionid=" + session);
            Assert.Equal(200, events.Status);
            Assert.Equal(string.Empty, events.Body);
            Assert.InRange(watch.ElapsedMilliseconds, 900, 10000);
        }

        [Fact]
        public void B2_StaticFileGetHeadPutDeleteCopyAndRefusedVerb()
        {
            Assert.Equal("Hello from the HTTP server.\n", m_Server.Send("GET", "/files/hello.txt").Body);
            Reply head = m_Server.Send("HEAD", "/files/hello.txt");
            Assert.Equal(200, head.Status);
            Assert.Equal("28", head["Content-Length"]);

            Assert.Equal(204, m_Server.SendBody("PUT", "/files/up/new.txt", "uploaded").Status);
            Assert.Equal("uploaded", File.ReadAllText(m_Server.File("www/files/up/new.txt")));
            Assert.Equal(200, m_Server.Send("GET", "/files/?action=copy&src=up/new.txt&dst=copies/new.txt").Status);
            Assert.Equal("uploaded", m_Server.Send("GET", "/files/copies/new.txt").Body);
            Assert.Equal(204, m_Server.Send("DELETE", "/files/up/new.txt").Status);
            Assert.False(File.Exists(m_Server.File("www/files/up/new.txt")));
            Assert.Equal(404, m_Server.Send("GET", "/files/up/new.txt").Status);

            Reply refused = m_Server.SendBody("POST", "/files/hello.txt", "x");
            Assert.Equal(405, refused.Status);
            Assert.Equal("GET,HEAD,PUT,DELETE", refused["Allow"]);
        }

        [Fact]
        public void B3_ClientCheckListsAFolderAndServesAFile()
        {
            Reply list = m_Server.Send("GET", "/clientcheck/agent/?action=versionsettings");
            Assert.Contains("<file name=\"readme.txt\" fileSize=\"21\" />", list.Body);
            Assert.Equal("Agent client module.\n", m_Server.Send("GET", "/clientcheck/agent/readme.txt").Body);
        }

        [Fact]
        public void B4_BlackListTakesACsvUploadForAnActivityAndChecksNumbers()
        {
            string csv = "0201234567,1,,first\r\n0207654321,2,,second\r\n";
            string form = "--b0\r\nContent-Disposition: form-data; name=\"activity\"\r\n\r\n" + m_Server.ActivityId + "\r\n" +
                "--b0\r\nContent-Disposition: form-data; name=\"datafile\"; filename=\"list.csv\"\r\nContent-Type: text/csv\r\n\r\n" + csv + "\r\n--b0--\r\n";
            Reply upload = m_Server.SendBody("POST", "/blacklist/", form, "Content-Type: multipart/form-data; boundary=b0");
            Assert.StartsWith("2 numbers added to black list used by activity " + m_Server.ActivityId, upload.Body);

            string check = "/blacklist/?action=check&activityid=" + m_Server.ActivityId + "&number=";
            Assert.Equal("2", m_Server.Send("GET", check + "0207654321").Body);
            Assert.Equal("-1", m_Server.Send("GET", check + "0200000000").Body);
        }

        [Fact]
        public void B5_TraceLogsAPostedTrace()
        {
            Assert.Equal(200, m_Server.SendBody("POST", "/trace/", "client trace 4711").Status);
            Assert.True(ServerProcess.WaitFor(() => m_Server.Output.Contains("<- client trace 4711"), 10000), m_Server.Output);
        }

        [Fact]
        public void B1_ServiceListBehindAProxyNamesFullAddresses()
        {
            Reply services = m_Server.Send("GET", "/?service", "Forwarded: for=192.0.2.60");
            Assert.Equal(200, services.Status);
            Assert.Contains("<service id=\"files\">http://" + m_Server.Host + "/files/</service>", services.Body);
        }

        [Fact]
        public void B5_TraceLogsAGetWithoutQuery()
        {
            Assert.Equal(200, m_Server.Send("GET", "/trace/").Status);
        }

        [Fact]
        public void B6_DynamicFileServesItsPageToTwoUserAgents()
        {
            Reply firefox = m_Server.Send("GET", "/dynamic/index.htm", "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:115.0) Gecko/20100101 Firefox/115.0");
            Reply chrome = m_Server.Send("GET", "/dynamic/index.htm", "User-Agent: Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
            Assert.Equal(200, firefox.Status);
            Assert.Equal("text/html", firefox["Content-Type"]);
            Assert.Contains("served by the DynamicFile application", firefox.Body);
            Assert.Equal(firefox.Body, chrome.Body);
        }
    }
}
