/*
 * Plug-in contract. Load takes admin access and a dispatcher client and returns a bool, Unload
 * pairs with it, and agent login and logout are reported.
 */
using ZalriRex.Admin;
using ZalriRex.Dispatcher;

namespace Belnolia.Applications
{
    public interface IBelnoliaClientServiceExtension
    {
        bool Load(AdminAccess adminAccess, IDispatcherClient dispatcher);
        void Unload();

        void AgentLogin(Agent agent, string extension);
        void AgentLogout(Agent agent);
    }
}
