using System.Runtime.CompilerServices;

// HttpApplicationSettings (CrAppServerSettings) hands new plug-in settings to a running
// application through BaseApplication2.InternalPluginSettingsChanged.
[assembly: InternalsVisibleTo("CrAppServerSettings")]
