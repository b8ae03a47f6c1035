using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Marks a plug-in settings class whose configuration is handed to clients in the ?service
    /// reply (attributes "settings" and "settingstype").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ClientVisibleAttribute : Attribute
    {
    }
}
