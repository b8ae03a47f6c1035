namespace ZalriRex.Data
{
    /// <summary>
    /// The base of the event server's two settings classes: ElmeVexConfig (the XML file) and
    /// CrEventServerConfig (the application settings, through its obfuscated base name A.WG). Neither
    /// calls a member of it.
    /// </summary>
    public abstract class ConfigBase
    {
    }
}

namespace A
{
    /// <summary>
    /// ConfigBase under its obfuscated name, the base CrEventServerConfig names.
    /// </summary>
    public abstract class WG : ZalriRex.Data.ConfigBase
    {
    }
}
