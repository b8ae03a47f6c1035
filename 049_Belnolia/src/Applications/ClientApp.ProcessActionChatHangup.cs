/*
 * Hangs up a chat contact by sending @@DoHangup for the agent to the dispatcher. The contact is
 * parameters[0] when given, and otherwise the session agent's active contact.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionChatHangup(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var contactId = state!.ActiveContactId;
            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            // An empty id sends nothing but still answers 200, for example when there is no
            // parameter and no active contact.
            if (!string.IsNullOrEmpty(contactId))
            {
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, 
                    "@@DoHangup", contactId);
            }

            request.Reject(200);
        }
    }
}
