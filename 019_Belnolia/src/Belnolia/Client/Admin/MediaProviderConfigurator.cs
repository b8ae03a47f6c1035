using System;
using System.Windows;
using System.Xml;

namespace Belnolia.Client.Admin
{
    /// <summary>
    /// What a media provider's configurator offers the admin client: a configuration dialog, a test of
    /// the settings, a channel (a provider that carries conversations).
    /// </summary>
    [Flags]
    public enum MediaProviderConfiguratorCapabilities
    {
        None = 0,
        Configurable = 1,
        TestSetConfig = 2,
        Channel = 4
    }

    /// <summary>
    /// The configurator of a media provider in the admin client: it describes and edits the provider's
    /// configuration, an XML document &lt;Root&gt;&lt;Config&gt;...&lt;/Config&gt;&lt;/Root&gt; (Config) whose Config
    /// element (ConfigNode) the dialogs read and write.
    /// </summary>
    public abstract class BaseMediaProviderConfigurator
    {
        public XmlDocument Config { get; set; }

        /// <summary>
        /// The Root/Config element, made (with the document) when missing.
        /// </summary>
        public XmlNode ConfigNode
        {
            get
            {
                if (Config == null)
                {
                    Config = new XmlDocument();
                    Config.LoadXml("<Root><Config/></Root>");
                }
                XmlNode node = Config.SelectSingleNode("Root/Config");
                if (node == null)
                {
                    XmlNode root = Config.DocumentElement ?? Config.AppendChild(Config.CreateElement("Root"));
                    node = root.AppendChild(Config.CreateElement("Config"));
                }
                return node;
            }
        }

        public abstract string ConfigDescription { get; }

        /// <summary>
        /// True when the dialog saved the configuration.
        /// </summary>
        public abstract bool? ShowConfigurationDialog(DependencyObject owner);

        public abstract MediaProviderConfiguratorCapabilities Capabilities { get; }
    }

    /// <summary>
    /// The admin client's core, which the host hands its dialogs.
    /// </summary>
    public class AdminCore
    {
    }

    /// <summary>
    /// The help file of the social media configurators, its index entries, and the default page the
    /// Facebook sign-in sends its token to.
    /// </summary>
    public static class HelpResources
    {
        public const string HelpFileLocation = "HelpFiles\\ExtractingSocialMediaInformation.chm";
        public const string HelpFileFacebookInfoIndex = "Facebook";
        public const string HelpFileTwitterInInfoIndex = "Twitter";
        public const string HelpFileLinkedInInfoIndex = "LinkedIn";
        public const string DefaultRemoteUriFile = "http://127.0.0.1:8080/files/facebook/";
    }
}
