/*
 * Logging categories numbered from zero in listed order, from Library as 0 to Persistence as 10.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum LoggingFacility {
        Library,
        ZDK,
        UI,
        Network,
        Provisioning,
        Softphone,
        Audio,
        Configuration,
        Contacts,
        Utility,
        Persistence,
    }
}
