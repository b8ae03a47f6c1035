/*
 * Connects the Facebook setup wizard to the admin's media-provider settings. It summarizes the
 * stored settings for display and opens the wizard preloaded from the config node, writing back
 * only when the wizard is confirmed.
 */
using System.Windows;
using Belnolia.Client.Admin;
using Belnolia.Client.Admin.Reusable;

namespace Belnolia.Client.Admin.FacebookPlugin
{
    public class FacebookProviderConfig : BaseMediaProviderConfigurator
    {
        public override string ConfigDescription
        {
            get
            {
                // A null Config means nothing has been saved yet; otherwise the name comes from
                // the Page/Name element that the dialog's SaveConfig writes.
                if (Config == null)
                    return "Not configured";
                return string.Format("Facebook integration for page: {0}", ConfigNode.GetNodeTextOrDefault("Page/Name"));
            }
        }

        public override bool? ShowConfigurationDialog(DependencyObject owner)
        {
            var dlg = new FacebookProviderConfigDlg { Owner = owner as Window };

            dlg.LoadConfig(ConfigNode);
            // Any result other than true leaves the node untouched and reports false.
            if (dlg.ShowDialog() == true)
            {
                dlg.SaveConfig(ConfigNode);
                return true;
            }
            return false;
        }

        public override MediaProviderConfiguratorCapabilities Capabilities
        {
            get { return MediaProviderConfiguratorCapabilities.Configurable; }
        }
    }
}
