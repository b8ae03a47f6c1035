/*
 * Contract for registering, unregistering and checking extension functions; how functions are
 * matched is left to the implementing class.
 */
namespace Belnolia.Applications.AgentExtensions
{
    public interface IAgentExtensionRegistrar
    {
        void RegisterExtensionFunction(IExtensionFunction extensionFunction);
        void UnregisterExtensionFunction(IExtensionFunction extensionFunction);
        bool IsExtensionFunctionRegistered(IExtensionFunction extensionFunction);
    }
}
