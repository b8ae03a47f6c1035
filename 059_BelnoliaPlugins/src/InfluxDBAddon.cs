/*
 * Connects the plugin to the application server's addon lifecycle. Each of the load, start and
 * stop callbacks only writes a log line, and the load callback includes the formatted settings
 * object.
 */
using System.Collections.Concurrent;
using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins
{
    public class InfluxDBAddon : BaseApplicationServerAddon<InfluxDBSettings>
    {
        public override void OnLoad(IApplicationServer mainApplication, InfluxDBSettings config)
        {
            Log(string.Format("Addon loading with {0}", config));
        }

        public override void OnStart(IApplicationServer mainApplication)
        {
            Log("Addon starting");
        }

        public override void OnStop(IApplicationServer mainApplication)
        {
            Log("Addon stopping");
        }
    }
}
