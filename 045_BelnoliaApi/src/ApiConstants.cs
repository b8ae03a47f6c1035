/*
 * Shared string constants for two dispatcher keys and five service state names. They are static
 * readonly rather than const, so other assemblies read each value at run time instead of copying
 * it in at build time.
 */
namespace Belnolia.Api
{
    public class ApiConstants
    {
        public static readonly string DispatcherWorkflows = "21F19BA23527461EAE84F4C350BACCC9";
        public static readonly string DispatcherServiceState = "@@ServiceState";

        public class ServiceStates
        {
            public static readonly string Failed = "Failed";
            public static readonly string Starting = "Starting";
            public static readonly string Started = "Started";
            public static readonly string Stopping = "Stopping";
            public static readonly string Stopped = "Stopped";
        }
    }
}
