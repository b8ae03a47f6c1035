/*
 * Plugs the Facebook chat settings into the admin's media-provider configurator. It describes the
 * current configuration, edits it through a modal dialog, and reports itself as a channel
 * provider. The dialog reads from and writes into the same ConfigNode.
 */
using System.Windows.Controls;
using Belnolia.Client.Admin.Reusable;

namespace Belnolia.Client.Admin.FacebookChatPlugin
{
    using System.Windows;


    public class FacebookChatProviderConfig : BaseMediaProviderConfigurator
    {
        public override string ConfigDescription
        {
            get
            {
                return Config == null ? "Not configured" : string.Format("Facebook chat integration for user: {0}", Config.GetNodeTextOrDefault("Root/Config/Username"));
            }
        }

        public override bool? ShowConfigurationDialog(DependencyObject owner)
        {
            var w = new FacebookChatProviderConfigDlg { Owner = owner as Window };
            w.LoadConfig(ConfigNode);
            // ShowDialog returns a nullable bool; a null or false result leaves ConfigNode
            // untouched, and the method returns false.
            if (w.ShowDialog().GetValueOrDefault())
            {
                w.SaveConfig(ConfigNode);
                return true;
            }

            return false;
        }
        public override MediaProviderConfiguratorCapabilities Capabilities
        {
            get { return MediaProviderConfiguratorCapabilities.Channel; }
        }
    }
}
