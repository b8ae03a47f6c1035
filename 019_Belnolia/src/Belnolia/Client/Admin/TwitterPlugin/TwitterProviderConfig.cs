/*
 * Configures the Twitter media provider. It summarizes the stored config by its page name and
 * edits it through a modal wizard dialog. The dialog is loaded from ConfigNode and writes back
 * into it only when it returns true.
 */
using System.Windows;
using Belnolia.Client.Admin.Reusable;

namespace Belnolia.Client.Admin.TwitterPlugin
{
    public class TwitterProviderConfig : BaseMediaProviderConfigurator
    {
        public override string ConfigDescription
        {
            get { return Config == null ? "Not configured" : string.Format("Twitter integration for page: {0}", Config.GetNodeTextOrDefault("Root/Config/PageName")); }
        }

        public override bool? ShowConfigurationDialog(DependencyObject owner)
        {
            var dlg = new TwitterProviderConfigDlg {Owner = owner as Window};
            dlg.LoadConfig(ConfigNode);
            // ShowDialog returns bool?, so null and false both count as cancel and leave
            // ConfigNode untouched.
            if (dlg.ShowDialog() == true)
            {
                dlg.SaveConfig(ConfigNode);
                return true;
            }
            return false;
        }

        public override MediaProviderConfiguratorCapabilities Capabilities
        {
            get
            {
                return MediaProviderConfiguratorCapabilities.TestSetConfig;
            }
        }
    }
}
