using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;
using Xunit;

namespace AppServer.Tests
{
    /// <summary>
    /// The rules the jobs rest on: reading channels.config (names in any case), reloading it when
    /// it changes, origin (cidr) checks of protocols, and credential substitution in connection
    /// strings.
    /// </summary>
    public class ConfigurationTests
    {
        public ConfigurationTests()
        {
            TestHost.Prepare();
        }

        private const string Channels = @"<Channels>
  <Channel Key=""Tools"" Address=""127.0.0.1"" Port=""7101"" Connection=""UDP"" Timeout=""45"" GroupSize=""200"" Type=""System.Object"">
    <Protocol Key=""NATCHECK/1.0"" Type=""NatCheck"" />
    <Protocol Key=""netstat/1.0"" Type=""NetStat"" ResponseType=""NatCheck"" />
  </Channel>
</Channels>";

        [Fact]
        public void ChannelsConfigIsReadWithNamesInAnyCaseAndReloadedWhenTheFileChanges()
        {
            string file = TestHost.WriteFile("channels.config", Channels);
            ChannelSettingsContainer container = new ChannelSettingsContainer(file);
            int added = 0, removed = 0;
            container.NewChannel += s => Interlocked.Increment(ref added);
            container.RemoveChannel += s => Interlocked.Increment(ref removed);
            container.Reload();

            ChannelSettings tools = container.GetChannelByKey("Tools");
            Assert.Equal(1, added);
            Assert.Equal(IPAddress.Loopback, tools.PrivateAddress);
            Assert.Equal(7101, tools.PrivatePort);
            Assert.Equal(7101, tools.PublicPort);
            Assert.True(tools.Udp);
            Assert.Equal(45, tools.Timeout);
            Assert.Equal(64, tools.ClientsPerThread);
            Assert.Equal(typeof(object), tools.ChannelType);

            OriginValidation origin;
            ProtocolSettings netstat = tools.GetProtocolSettings("NETSTAT/1.0", new IPEndPoint(IPAddress.Loopback, 1), out origin);
            Assert.Equal(typeof(int), netstat.RequestHandlerType);
            Assert.Equal(typeof(string), netstat.ResponseHandlerType);
            Assert.Null(tools.GetProtocolSettings("HTTP/1.1", new IPEndPoint(IPAddress.Loopback, 1), out origin));
            ProtocolSettings natcheck = tools.GetProtocolSettings("NATCHECK/1.0", new IPEndPoint(IPAddress.Loopback, 1), out origin);

            // Changed on disk: the checking thread reloads it; the channel turns TCP, a new one appears.
            File.WriteAllText(file, Channels.Replace("Connection=\"UDP\"", "Connection=\"tcp\"").Replace("</Channels>",
                "<Channel Key=\"web\" Port=\"7102\" Type=\"System.Object\"><Protocol Key=\"NATCHECK/1.0\" Type=\"NatCheck\" /></Channel></Channels>"));
            File.SetLastWriteTime(file, DateTime.Now.AddSeconds(5));
            Assert.True(ServerProcess.WaitFor(() => added == 2, 30000), "not reloaded");
            Assert.False(tools.Udp);
            // A protocol whose key has capitals is found again, not unloaded and made anew.
            Assert.Same(natcheck, tools.GetProtocolSettings("NATCHECK/1.0", new IPEndPoint(IPAddress.Loopback, 1), out origin));
            Assert.Equal(IPAddress.Any, container.GetChannelByKey("web").PrivateAddress);

            // A channel that leaves the file is removed and reported, so the server stops listening on it.
            File.WriteAllText(file, Channels);
            File.SetLastWriteTime(file, DateTime.Now.AddSeconds(10));
            Assert.True(ServerProcess.WaitFor(() => removed == 1, 30000), "removal not reported");
            Assert.Null(container.GetChannelByKey("web"));
            container.Dispose();
        }

        [Fact]
        public void ProtocolSourcesAdmitOnlyTheirAddressRanges()
        {
            string file = TestHost.WriteFile("channels.config", @"<channels>
  <channel key=""sip"" port=""7103"" type=""System.Object"">
    <protocol key=""NATCHECK/1.0"" type=""NatCheck"">
      <source key=""lan"" cidr=""10.0.0.0/8"" domainid=""inside"" />
      <source key=""office"" cidr=""192.168.1.0/255.255.255.0"" domainid=""office"" />
    </protocol>
    <protocol key=""NETSTAT/1.0"" type=""NetStat"">
      <source key=""bound"" domainid=""anyone"" />
    </protocol>
  </channel>
</channels>");
            ChannelSettingsContainer container = new ChannelSettingsContainer(file);
            container.Reload();
            ChannelSettings channel = container.GetChannelByKey("sip");
            OriginValidation origin;

            Assert.NotNull(channel.GetProtocolSettings("NATCHECK/1.0", new IPEndPoint(IPAddress.Parse("10.20.30.40"), 5060), out origin));
            Assert.Equal("inside", origin.DomainId);
            Assert.NotNull(channel.GetProtocolSettings("NATCHECK/1.0", new IPEndPoint(IPAddress.Parse("192.168.1.77"), 5060), out origin));
            Assert.Equal("office", origin.DomainId);
            Assert.Null(channel.GetProtocolSettings("NATCHECK/1.0", new IPEndPoint(IPAddress.Parse("192.168.2.77"), 5060), out origin));
            Assert.Null(channel.GetProtocolSettings("NATCHECK/1.0", new IPEndPoint(IPAddress.Parse("11.0.0.1"), 5060), out origin));

            // A source without cidr binds the protocol to a domain for every sender.
            Assert.NotNull(channel.GetProtocolSettings("NETSTAT/1.0", new IPEndPoint(IPAddress.Parse("203.0.113.9"), 1), out origin));
            Assert.Equal("anyone", origin.DomainId);
            container.Dispose();

            AddressRange range = AddressRange.FromString("172.16.0.0/12");
            Assert.True(range.IsInRange(IPAddress.Parse("172.31.255.255")));
            Assert.False(range.IsInRange(IPAddress.Parse("172.32.0.0")));
            Assert.False(range.IsInRange(IPAddress.Parse("::1")));
            Assert.Throws<FormatException>(() => AddressRange.FromString("172.16.0.0"));
        }

        [Fact]
        public void CredentialPlaceholdersAreReplacedOnlyForKnownCredentialsAndFields()
        {
            string file = TestHost.WriteFile("http.config", @"<http>
  <domain id=""creds"" host=""creds.test"" connectionstring=""Data Source=127.0.0.1;User ID={{credential.Main.USER}};Password={{Credential.main.password}}""
          extendedconnectionstring=""Application Name={{credential.other.user}}/{{credential.main.role}}"">
    <credentials>
      <add key=""main"" credential=""dbuser:pa:ss"" roles=""DataReader"" />
      <add key=""win"" credential=""CORP\agent:pw"" roles=""Agent"" autocreate=""Bogus"" />
    </credentials>
  </domain>
</http>");
            HttpSettingsContainer container = new HttpSettingsContainer(file, TestHost.Server);
            container.Reload();
            HttpDomainSettings domain = (HttpDomainSettings)BaseDomainSettings.GetDomainSettings("any", "creds.test");

            UserCredential main = domain.Credentials.Single(c => c.Key == "main");
            Assert.False(main.IsWindowsUser);
            Assert.Equal("pa:ss", main.Password);
            UserCredential windows = domain.Credentials.Single(c => c.Key == "win");
            Assert.True(windows.IsWindowsUser);
            Assert.Equal("CORP", windows.Domain);
            Assert.Equal("agent", windows.User);
            Assert.Equal(AutoCreateLevel.All, windows.AutoCreate);

            string connection = DBConnectionHelper.GetDBConnectionProperties(domain, "app", "Initial Catalog=Db").GetConnectionString();
            Assert.Contains("User ID=dbuser", connection);
            Assert.Contains("Password=pa:ss", connection);
            Assert.Contains("Initial Catalog=Db", connection);
            // An unknown credential or field is left as written.
            Assert.Contains("credential.other.user", connection);
            Assert.Contains("credential.main.role", connection);
            container.Dispose();
        }

        /// <summary>
        /// A handler shared by two applications of a domain stays loaded, and keeps serving the
        /// other, when one of them leaves http.config; it is unloaded with the last of them.
        /// </summary>
        [Fact]
        public void ASharedHandlerIsUnloadedOnlyWithItsLastApplication()
        {
            TestHost.Server.RegisterTypeFactory("SharedCounted", new CountedFactory());
            string domain = @"<http><domain id=""shared"" host=""shared.test"">{0}</domain></http>";
            string one = @"<application id=""one"" type=""SharedCounted"" shared=""true"" />";
            string two = @"<application id=""two"" type=""SharedCounted"" shared=""true"" />";
            string file = TestHost.WriteFile("http.config", string.Format(domain, one + two));
            HttpSettingsContainer container = new HttpSettingsContainer(file, TestHost.Server);
            container.Reload();
            HttpDomainSettings settings = container.Domains.Single(d => d.Key == "shared");
            CountedHandler handler = (CountedHandler)settings.GetApplicationSettings("one").Application;
            Assert.Same(handler, settings.GetApplicationSettings("two").Application);

            File.WriteAllText(file, string.Format(domain, two));
            container.Reload();
            Assert.Equal(0, handler.Unloads);
            Assert.Same(handler, settings.GetApplicationSettings("two").Application);

            File.WriteAllText(file, string.Format(domain, ""));
            container.Reload();
            Assert.Equal(1, handler.Unloads);
            container.Dispose();
        }

        /// <summary>
        /// Binding a category's counters with resetValue zeroes each of them, as a counter that holds
        /// a value from before (here from its making) would otherwise keep it.
        /// </summary>
        [Fact]
        public void BindingWithResetZeroesEveryCounterOfTheCategory()
        {
            var registration = new ZalriRex.Tools.Diagnostics.CounterRegistration("Counted", "Counted", false, new[] {
                new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("Calls", "Calls", "Calls", System.Diagnostics.PerformanceCounterType.NumberOfItems64),
                new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("Errors", "Errors", "Errors", System.Diagnostics.PerformanceCounterType.NumberOfItems64) });
            ZalriRex.Tools.Diagnostics.CounterRegistration.InternalCountersType = typeof(HeldCounter);
            try
            {
                var owner = new CountedOwner();
                registration.Bind(owner, null, true);
                Assert.Equal(0, owner.Calls.RawValue);
                Assert.Equal(0, owner.Errors.RawValue);
            }
            finally
            {
                ZalriRex.Tools.Diagnostics.CounterRegistration.InternalCountersType = null;
            }
        }

        public class HeldCounter : ZalriRex.Tools.Diagnostics.PerformanceCounter
        {
            public HeldCounter() { RawValue = 7; }
        }

        private class CountedOwner
        {
            public ZalriRex.Tools.Diagnostics.PerformanceCounter Calls, Errors;
        }

        public class CountedHandler : BaseApplication
        {
            public int Unloads;
            public override bool Unload() { Unloads++; return base.Unload(); }
            public override void ProcessRequest(IHttpRequest request) { }
        }

        private class CountedFactory : IApplicationServerTypeFactory
        {
            public Type GetRealType() { return typeof(CountedHandler); }
            public object CreateInstance(object[] activationData) { return new CountedHandler(); }
        }
    }
}
