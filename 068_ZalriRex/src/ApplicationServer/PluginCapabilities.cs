using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// What a plug-in offers (PluginAttribute, reported to the administration); flags.
    /// </summary>
    [Flags]
    public enum PluginCapabilities
    {
        None = 0,
    }

    /// <summary>
    /// Inbound media a plug-in handles; flags.
    /// </summary>
    [Flags]
    public enum PluginInboundCapabilities
    {
        None = 0,
    }

    /// <summary>
    /// Outbound media a plug-in handles; flags.
    /// </summary>
    [Flags]
    public enum PluginOutboundCapabilities
    {
        None = 0,
    }
}
