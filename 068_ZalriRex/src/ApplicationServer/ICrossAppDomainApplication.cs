namespace ZalriRex.ApplicationServer
{
    public interface ICrossAppDomainApplication
    {
        /// <summary>
        /// Start the application. The object MUST have an HttpSocketStartedDelegate
        /// associated to override the default HttpSocketServer.
        /// The method is invoked in the context of the application
        /// </summary>
        bool Start();

        /// <summary>
        /// Enqueue changes on application settings (AppDefinition of the one in settings)
        /// </summary>
        void SettingsChanged(IApplicationDefinition settings);
        /// <summary>
        /// Load a new Application
        /// </summary>
        bool Load(string appID, IApplicationDefinition appDefinition);
        /// <summary>
        /// Unload application
        /// </summary>
        bool Unload();

        /// <summary>
        /// Enqueue Admin changes on the application
        /// </summary>
        void EnqueueAdminUpdate();
    }
}
