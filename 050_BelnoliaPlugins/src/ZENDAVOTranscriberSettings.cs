namespace Belnolia.Plugins
{
    /// <summary>
    /// Settings of the ZENDAVO transcriber add-on (the object the host hands to OnLoad); the add-on reads none
    /// of its own.
    /// </summary>
    public class ZENDAVOTranscriberSettings
    {
    }
}
