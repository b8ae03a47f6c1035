/*
 * Adds an Invoke overload that also receives the HTTP request, plus an IsRequestProcessor flag for
 * implementers to report.
 */
namespace Belnolia.Applications.AgentExtensions
{
    public interface IExtensionFunction2 : IExtensionFunction
    {
        bool IsRequestProcessor { get; }
        object Invoke(ZalriRex.ApplicationServer.IHttpSession session, ZalriRex.ApplicationServer.IHttpRequest request, IAgentInfo agentInfo, object[] parameters);
    }
}
