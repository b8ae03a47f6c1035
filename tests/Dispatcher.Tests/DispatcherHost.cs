using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;

namespace Dispatcher.Tests
{
    /// <summary>
    /// Starts the dispatcher add-on once per test run the way CrAppServer does: its addon entry is
    /// read from the shipped config/CrAppServer.exe.config by the server's ConfigurationHandler,
    /// the type is created, then OnLoad gets the entry's add key/value pairs and OnStart follows.
    /// </summary>
    static class DispatcherHost
    {
        static readonly Lazy<ConfigurationHandler.AddOnDefinition> s_Definition = new Lazy<ConfigurationHandler.AddOnDefinition>(Start);

        public static ConfigurationHandler.AddOnDefinition Definition
        {
            get { return s_Definition.Value; }
        }

        static ConfigurationHandler.AddOnDefinition Start()
        {
            if (AppDomain.CurrentDomain.GetData("Monitoring") == null)
                AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            // The configured repository connection points at the SQL Server stand-in.
            global::Tests.Common.SqlServerStandIn.EnsureStarted();

            var document = new XmlDocument();
            document.Load(Path.Combine(RepositoryRoot(), "config", "CrAppServer.exe.config"));
            var configuration = (ConfigurationHandler)new ConfigurationHandler().Create(null, null, document.SelectSingleNode("configuration/applicationServer"));
            var definition = configuration.AddOns.AddOns.Single(a => a.Type == typeof(DispatcherAddOn));

            // The configured end points, moved to a free port so that a server running beside the
            // tests keeps its own.
            int port = FreePort();
            foreach (var protocol in new[] { "tcp", "udp" })
                definition.ExtraSettings[protocol] = definition.ExtraSettings[protocol].Substring(0, definition.ExtraSettings[protocol].LastIndexOf(':') + 1) + port;

            var addOn = (IApplicationServerAddOn2)Activator.CreateInstance(definition.Type);
            addOn.OnLoad(null, new string[0], definition.Settings, definition.ExtraSettings);
            addOn.OnStart(null);
            return definition;
        }

        /// <summary>The dispatcher shared in the first configured domain.</summary>
        public static IDispatcher Dispatcher
        {
            get { return Domains.GetDomain(Definition.ExtraSettings["domains"].Split(',')[0].Trim())["Dispatcher"] as IDispatcher; }
        }

        public static IPEndPoint EndPoint(string protocol)
        {
            var text = Definition.ExtraSettings[protocol].Split(',')[0].Trim();
            int colon = text.LastIndexOf(':');
            return new IPEndPoint(IPAddress.Parse(text.Substring(0, colon)), int.Parse(text.Substring(colon + 1)));
        }

        internal static int FreePort()
        {
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                try
                {
                    using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
                        return port;
                }
                catch (SocketException) { }
            }
        }

        public static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Backend.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
