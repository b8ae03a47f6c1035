namespace ZalriRex.Tools.Configuration
{
    /// <summary>
    /// Called with the names of the configuration values that changed.
    /// </summary>
    public delegate void ConfigurationValueChangeDelegate(string[] modifiedValues);
}
