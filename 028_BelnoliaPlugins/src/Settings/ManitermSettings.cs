using ZalriRex.ApplicationServer;

[assembly: Plugin(Id = "Maniterm", Description = "Maniterm carrier", AddonType = typeof(Belnolia.Plugins.Maniterm),
    PluginConfigurationType = typeof(Belnolia.Plugins.Settings.ManitermSettings),
    CarrierConfigurationType = typeof(Belnolia.Plugins.Settings.ManitermCarrierSettings))]

namespace Belnolia.Plugins.Settings
{
    /// <summary>
    /// Settings of the Maniterm add-on itself (the object the host hands to OnLoad); it has none of
    /// its own yet.
    /// </summary>
    public class ManitermSettings
    {
    }

    /// <summary>
    /// Answering machine detection of a Maniterm carrier. The add-on writes the value as its integer,
    /// and 0 means off.
    /// </summary>
    public enum ManitermAMDSettings
    {
        Disabled = 0,
        Enabled = 1,
    }

    /// <summary>
    /// The settings of a carrier (or an activity) that uses Maniterm, stored by the admin as JSON
    /// (Carrier.PluginSettings "Maniterm;base64(json)") and handed to AddCarrierSettings.
    /// </summary>
    public class ManitermCarrierSettings
    {
        public string ManitermCampaign { get; set; }
        public string ManitermCallerIdSelectionByPrefix { get; set; }
        public ManitermAMDSettings AMDSettings { get; set; }
    }
}
