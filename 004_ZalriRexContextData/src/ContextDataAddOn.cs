using ZalriRex.ApplicationServer;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// The context data add-on: registers the application type "BelnoliaContextDataApp", whose
    /// factory (ContextDataTypeFactory) creates the context data service.
    /// </summary>
    public class ContextDataAddOn : IApplicationServerAddOn
    {
        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            mainApplication.RegisterTypeFactory("BelnoliaContextDataApp", new ContextDataTypeFactory());
        }

        public void OnStart(IApplicationServer mainApplication)
        {
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("BelnoliaContextDataApp");
        }
    }
}
