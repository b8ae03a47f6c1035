/*
 * Forwards a chat contact. parameters[0] is the target, and an optional parameters[1] replaces the
 * session agent's active contact. Both go to the dispatcher as a two-element @@DoForward trigger
 * on the agent.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionChatForward(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var contactId = state!.ActiveContactId;
            if (parameters.Length > 1)
            {
                contactId = parameters[1];
            }

            // With no parameters there is no target, so the request ends with 404 before anything
            // is dispatched.
            if (parameters.Length < 1)
            {
                request.Reject(404);
                return;
            }

            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, 
                "@@DoForward", new []{ contactId, parameters[0]});

            request.Reject(200);
        }
    }
}
