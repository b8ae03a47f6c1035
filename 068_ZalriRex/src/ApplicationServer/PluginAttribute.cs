/*
 * An assembly-level attribute, allowed several times per assembly, that describes a plugin. It
 * holds the plugin's id, description, icon, capability flags, and the types used for its addon and
 * each kind of configuration.
 */
using System;

namespace ZalriRex.ApplicationServer
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class PluginAttribute : Attribute
	{
		public string Id { get; set; }

		public string Description { get; set; }

		public string Icon { get; set; }

		public PluginCapabilities Capabilities { get; set; }

		public PluginInboundCapabilities InboundCapabilities { get; set; }

		public PluginOutboundCapabilities OutboundCapabilities { get; set; }

		public Type AddonType { get; set; }

		public Type PluginConfigurationType { get; set; }

		public Type CampaignConfigurationType { get; set; }

		public Type ActivityConfigurationType { get; set; }

		public Type CarrierConfigurationType { get; set; }

		public Type MediaProviderConfigurationType { get; set; }

		public String MediaProviderConfigurationTypeString { get; set; }

		/// <summary>
		/// Held as a string, not a bool.
		/// </summary>
		public String AdminVisible { get; set; }
	}

}
