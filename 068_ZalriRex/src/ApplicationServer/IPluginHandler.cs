namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The domain's plug-in handler application (http.config domain/@pluginhandler, "admin" by
    /// default) gets the application server when it is loaded, to add plug-in applications and
    /// add-ons at run time.
    /// </summary>
    public interface IPluginHandler
    {
        IApplicationServer CrAppServer { get; set; }
    }
}
