/*
 * Encodes per-carrier settings into a semicolon-separated string and later reads that string back
 * to decide whether answering-machine detection applies to a call. AnsweringMachineDetected
 * depends on AnsweringMachineDetectionEnabled, which parses the amd entry written by
 * AddCarrierSettings. The lifecycle overrides only log.
 */
using Belnolia;
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using Belnolia.Plugins;
using Belnolia.Plugins.Settings;

namespace Belnolia.Plugins
{
    public class Maniterm : BaseApplicationServerAddon<ManitermSettings>, ZalriRex.ApplicationServer.IExtendedCarrier<ManitermCarrierSettings>
    {
        public static IMonitoring Monitoring;

        public override void OnLoad(IApplicationServer mainApplication, ManitermSettings config)
        {
            Log($"Addon loading with {config}");
        }

        public override void OnStart(IApplicationServer mainApplication)
        {
            Log($"Addon starting");
        }

        public override void OnStop(IApplicationServer mainApplication)
        {
            Log($"Addon stopping");
        }

        //
        // The following functions is used to tie callbacks to your carrier
        //
        public string AddCarrierSettings(ManitermCarrierSettings settings)
        {
            // For campaign "X", an empty prefix and an AMD value of 0, the result is
            // "ManifoneCarrier;camp=X;amd=0".
            List<string> d = new List<string>();
            d.Add("ManifoneCarrier");
            d.Add("camp=" + settings.ManitermCampaign);
            if (!string.IsNullOrEmpty(settings.ManitermCallerIdSelectionByPrefix))
                d.Add("dst="+settings.ManitermCallerIdSelectionByPrefix);
            d.Add($"amd={(int)settings.AMDSettings}");
            return string.Join(";", d);
        }

        public bool AnsweringMachineDetected(string settings, int disconnectReason)
        {
            // A call counts as a machine only when detection is enabled and the disconnect reason
            // is exactly 603.
            return AnsweringMachineDetectionEnabled(settings) && disconnectReason == 603;
        }

        public bool AnsweringMachineDetectionEnabled(string settings)
        {
            string amd = null;
            // If several amd entries exist, the last one wins.
            foreach (var s in settings.Split(new[] { ";" }, StringSplitOptions.None))
            {
                if (s.StartsWith("amd="))
                {
                    amd = s.Substring("amd=".Length);
                }
            }
            // Detection is off only when the amd value is exactly "0", so a string with no amd
            // entry counts as enabled.
            return (0.ToString().Equals(amd)==false);
        }
    }
}
