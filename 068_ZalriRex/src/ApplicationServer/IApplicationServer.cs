namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The host seen by its add-ons (AppDomain data "ApplicationServer"): the registry of type
    /// factories, by case-insensitive name, and the loaded add-ons, by the id of their assembly's
    /// PluginAttribute.
    /// </summary>
    public interface IApplicationServer
    {
        void RegisterTypeFactory(string typeName, IApplicationServerTypeFactory typeFactory);
        void UnregisterTypeFactory(string typeName);
        IApplicationServerTypeFactory GetTypeFactory(string typeName);
        IApplicationServerAddOn GetAddOn(string id);
    }
}
