/*
 * Read-only identity of an agent session given to extension functions.
 */
namespace Belnolia.Applications.AgentExtensions
{
    public interface IAgentInfo
    {
        string SessionID { get; }
        string AgentID { get; }
        string Account { get; }
        object AdminAgent { get; }
    }
}
