namespace ZalriRex.Data
{
    /// <summary>
    /// The base of the event server's two settings classes: ElmeVexConfig (the XML file) and
    /// CrEventServerConfig (the application settings). Neither calls a member of it.
    /// </summary>
    public abstract class ConfigBase
    {
    }
}
