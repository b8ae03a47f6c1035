namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// How a device shows a popup; devicesfeatures.config names it (device popup type), parsed
    /// case-insensitively.
    /// </summary>
    public enum PopupCapabilities
    {
        None = 0,
    }
}
