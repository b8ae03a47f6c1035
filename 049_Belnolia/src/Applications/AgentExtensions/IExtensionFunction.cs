/*
 * An extension function has a name, a parameter list, and Invoke, which takes a session, agent
 * info and argument values.
 */
namespace Belnolia.Applications.AgentExtensions
{
    public interface IExtensionFunction
    {
        string Name { get; }
        ExtensionParameter[] Parameters { get; }
        object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters);
    }
}
