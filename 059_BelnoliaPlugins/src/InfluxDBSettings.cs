using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins
{
    /// <summary>
    /// The settings of the InfluxDB export application: the InfluxDB 2 server (ServiceUri), its organization
    /// (a name, or its 16 hex digit id) and the API token the application writes and administers with.
    /// </summary>
    public class InfluxDBSettings : HttpApplicationCommonSettings
    {
        public override string GetPluginType()
        {
            return "Belnolia.Plugins.InfluxDBApplication, Belnolia.Plugins.InfluxDB";
        }

        public string ServiceUri { get; set; }
        public string Organization { get; set; }
        public string Token { get; set; }
    }
}
