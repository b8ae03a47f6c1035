using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;
using Xunit;

namespace AppServer.Tests
{
    /// <summary>
    /// One test per job of the application server: A1 start as a service, A2 install, A3 licence
    /// request, A4 built-in line services, A5 configuration model.
    /// </summary>
    public class AppServerJobTests
    {
        private const string NatCheck = "CHECK / NATCHECK/1.0\r\n\r\n";

        [Fact]
        public void A1_ServiceStartsWithShippedConfigListensOnBothChannelsAndStopsThroughOnStop()
        {
            int port = ServerProcess.FreePort();
            string dir = ServerProcess.NewServerFolder(port);
            string lockFile = Path.Combine(dir, "service.lock");
            string log = Path.Combine(dir, "CrAppServer.log");
            using (ServerProcess service = new ServerProcess("mono-service", "-l:" + lockFile + " -d:" + dir + " CrAppServer.exe", dir))
            {
                Assert.True(ServerProcess.WaitFor(() => File.Exists(log) && ReadShared(log).Contains("UdpServer started"), 120000), "no start in the log: " + service.Output);
                int pid = int.Parse(File.ReadAllText(lockFile).Trim());
                string text = ReadShared(log);
                Assert.Contains("Starting CrAppServer", text);
                Assert.Contains("Channel tools listening on tcp 127.0.0.1:" + port, text);
                Assert.Contains("Channel toolsudp listening on udp 127.0.0.1:" + port, text);

                int local;
                Assert.StartsWith("NATCHECK/1.0 200 OK", ServerProcess.TcpExchange(port, NatCheck, out local));
                Assert.StartsWith("NATCHECK/1.0 200 OK", ServerProcess.UdpExchange(port, NatCheck, out local));

                // Stopping the service runs OnStop, which closes the listeners, and the process ends.
                ServerProcess.Signal(pid, "TERM");
                Assert.True(ServerProcess.WaitFor(() => ReadShared(log).Contains("Service stop requested"), 120000), "OnStop did not run: " + ReadShared(log));
                Assert.True(ServerProcess.WaitFor(() => !ServerProcess.IsRunning(pid), 120000), "the service did not end");
                Assert.Throws<System.Net.Sockets.SocketException>(() => ServerProcess.TcpExchange(port, NatCheck, out local));
            }
        }

        [Fact]
        public void A2_InstallRunsTheTransactedInstallerOverTheRunInstallerAssemblies()
        {
            string dir = ServerProcess.NewServerFolder(ServerProcess.FreePort());
            using (ServerProcess install = ServerProcess.Mono(dir, "-installAs"))
            {
                Assert.True(install.WaitForExit(180000), install.Output);
            }
            string state = File.ReadAllText(Path.Combine(dir, "CRAppServer.install.state"));
            // The [RunInstaller(true)] assembly beside the exe (performance counter categories).
            Assert.Contains(Path.Combine(dir, "CrAppServerSettings.dll"), state);
            Assert.DoesNotContain("ZenbeTix.dll", state);

            using (ServerProcess uninstall = ServerProcess.Mono(dir, "-uninstallAs"))
            {
                Assert.True(uninstall.WaitForExit(180000), uninstall.Output);
            }
        }

        [Fact]
        public void A3_LicenceRequestReachesTheLicenceServerAndReportsItsRefusal()
        {
            int port = ServerProcess.FreePort();
            string dir = ServerProcess.NewServerFolder(ServerProcess.FreePort());
            string standIn = Path.Combine(ServerProcess.RepoRoot, "stubs", "LicenseServer", "bin", "Debug", "net10.0", "LicenseServer.dll");
            using (ServerProcess licenceServer = new ServerProcess("dotnet", "\"" + standIn + "\" " + port, dir))
            {
                Assert.True(licenceServer.WaitForOutput("listening", 120000), licenceServer.Output);
                using (ServerProcess tool = ServerProcess.Mono(dir, "-licenseAs -h 127.0.0.1:" + port + " -y Test Customer"))
                {
                    Assert.True(tool.WaitForExit(180000), tool.Output);
                    Assert.Contains("Requesting new license id", tool.Output);
                    Assert.Contains("Licence request refused", tool.Output);
                    Assert.DoesNotContain("License updated", tool.Output);
                }
                Assert.True(licenceServer.WaitForOutput("POST /Request.ashx?distri=&description=%20Test%20Customer", 30000), licenceServer.Output);
                Assert.False(File.Exists(Path.Combine(dir, "CrAppServer.exe.lic")));
            }
        }

        [Fact]
        public void A4_NatCheckAndNetStatAnswerOnTheConfiguredChannels()
        {
            int port = ServerProcess.FreePort();
            string dir = ServerProcess.NewServerFolder(port);
            using (ServerProcess server = ServerProcess.Mono(dir, "-console"))
            {
                Assert.True(server.WaitForOutput("UdpServer started", 120000), server.Output);

                int local;
                string tcp = ServerProcess.TcpExchange(port, NatCheck, out local);
                Assert.Contains("PublicAddress:127.0.0.1", tcp);
                Assert.Contains("PublicPort:" + local, tcp);

                string udp = ServerProcess.UdpExchange(port, NatCheck, out local);
                Assert.StartsWith("NATCHECK/1.0 200 OK", udp);
                Assert.Contains("PublicPort:" + local, udp);

                string stat = ServerProcess.TcpExchange(port, "STAT - NETSTAT/1.0\r\n\r\n", out local);
                Assert.StartsWith("NETSTAT/1.0 200 OK", stat);
                Assert.Contains("IPv4 Statistics", stat);
                Assert.Contains("TCP/IPv4 Statistics", stat);

                // A protocol the channel does not serve gets no answer: the connection is closed.
                Assert.Equal(string.Empty, ServerProcess.TcpExchange(port, "GET / HTTP/1.1\r\n\r\n", out local));
            }
        }

        /// <summary>
        /// A4: an empty datagram on the UDP channel, with the synchronous or the asynchronous UDP
        /// server, does not end the channel: the next request is still answered.
        /// </summary>
        [Theory]
        [InlineData("UdpServer", "sync")]
        [InlineData("UdpAsyncServer", "async")]
        public void A4_UdpChannelStillAnswersAfterAnEmptyDatagram(string server, string mode)
        {
            int port = ServerProcess.FreePort();
            string dir = ServerProcess.NewServerFolder(port);
            string config = Path.Combine(dir, "CrAppServer.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("<appSettings>", "<appSettings><add key=\"UdpServerMode\" value=\"" + mode + "\" />"));
            using (ServerProcess process = ServerProcess.Mono(dir, "-console"))
            {
                Assert.True(process.WaitForOutput(server + " started", 120000), process.Output);
                using (UdpClient empty = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    empty.Send(new byte[0], 0, new IPEndPoint(IPAddress.Loopback, port));

                int local;
                Assert.StartsWith("NATCHECK/1.0 200 OK", ServerProcess.UdpExchange(port, NatCheck, out local));
            }
        }

        [Fact]
        public void A5_HttpConfigGivesDomainsApplicationsAndCredentialConnectionStrings()
        {
            TestHost.Prepare();
            string file = TestHost.WriteFile("http.config", @"<Http>
  <Domain Id=""a5"" Host=""localhost:8080,www.example.test"" ConnectionString=""Data Source=127.0.0.1,1433;User ID={{credential.db.user}};Password={{credential.db.password}};Initial Catalog=Main"" SessionTimeout=""600"">
    <Credentials>
      <Add Key=""db"" Credential=""dbuser:s3cret"" Roles=""Admin, CRRole"" AutoCreate=""AutoCreateLogin"" />
    </Credentials>
    <Application Id=""Files"" Type=""StaticFile"" SessionLess=""true"" AllowedVerbs=""GET;HEAD"">
      <add key=""localPath"" value=""/srv/www"" />
    </Application>
  </Domain>
</Http>");
            HttpSettingsContainer container = new HttpSettingsContainer(file, TestHost.Server);
            container.Reload();

            HttpDomainSettings domain = (HttpDomainSettings)BaseDomainSettings.GetDomainSettings("any", "www.example.test");
            Assert.NotNull(domain);
            Assert.Equal("a5", domain.Domain.DomainId);
            Assert.Equal(TimeSpan.FromSeconds(600), domain.SessionTimeout);

            UserCredential credential = domain.Credentials.Single();
            Assert.Equal("dbuser", credential.User);
            Assert.Equal(DbRole.Admin | DbRole.CRRole, credential.Roles);
            Assert.Equal(AutoCreateLevel.AutoCreateLogin, credential.AutoCreate);

            HttpApplicationSettings files = domain.GetApplicationSettings("files");
            Assert.True(files.SessionLess);
            Assert.Equal("/srv/www", files.Settings["localPath"]);

            string connection = DBConnectionHelper.GetDBConnectionProperties(domain, files).GetConnectionString();
            Assert.Contains("dbuser", connection);
            Assert.Contains("s3cret", connection);
            Assert.DoesNotContain("{{", connection);
        }

        private static string ReadShared(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
