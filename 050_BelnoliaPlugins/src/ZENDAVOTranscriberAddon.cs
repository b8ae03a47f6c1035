/*
 * Overrides an application-server add-on's load, start and stop hooks; each only writes a log
 * line, and load also logs the settings it receives.
 */
using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins
{
    /// <summary>
    /// Add-on entry point.
    /// </summary>
    public class ZENDAVOTranscriberAddon : BaseApplicationServerAddon<ZENDAVOTranscriberSettings>
    {
        public override void OnLoad(IApplicationServer mainApplication, ZENDAVOTranscriberSettings config)
        {
            // The settings appear through their ToString.
            Log($"Addon loading with {config}");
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
