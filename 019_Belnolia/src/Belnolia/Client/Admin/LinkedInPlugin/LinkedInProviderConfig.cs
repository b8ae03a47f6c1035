/*
 * Connects the LinkedIn setup wizard to the admin's media-provider settings. It summarizes the
 * stored settings for display and opens the wizard preloaded from the config node, saving only
 * when the wizard returns true.
 */
using System.Windows;
using Belnolia.Client.Admin;
using Belnolia.Client.Admin.Reusable;

namespace Belnolia.Client.Admin.LinkedInPlugin
{
    public class LinkedInProviderConfig : BaseMediaProviderConfigurator
    {
        public override string ConfigDescription
        {
            get
            {
                // A null Config means nothing has been saved yet. GroupName is one of the elements
                // the dialog's SaveConfig writes.
                if (Config == null) 
                    return "Not configured";
                return string.Format("LinkedIn integration for group: {0}", Config.GetNodeTextOrDefault("Root/Config/GroupName"));
            }
        }
        public override bool? ShowConfigurationDialog(DependencyObject owner)
        {
            var dlg = new LinkedInProviderConfigDlg { Owner = owner as Window };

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
