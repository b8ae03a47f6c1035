/*
 * Puts a chat contact on hold. The id comes from parameters[0] or the active contact, and the
 * dispatcher gets @@DoHold. The agent's cached contact is then flagged OnHold and a
 * ContactStateEvent is queued on the session.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionChatHold(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var contactId = state!.ActiveContactId;
            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            if (!string.IsNullOrEmpty(contactId))
            {
                // Only contacts in the agent's own list can be held; an unknown id gives 404
                // before any trigger is sent.
                var contact = state.Contacts.Find(contactId);
                if (contact == null)
                {
                    request.Reject(404);
                    return;
                }
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, 
                    "@@DoHold", contactId);
                // The event is queued only on a real change. Holding a contact that is already
                // held sends @@DoHold again but no duplicate event.
                if (!contact.OnHold)
                {
                    contact.OnHold = true;
                    request.Session.AddEvent(new ContactStateEvent(contact));
                }
            }

            request.Reject(200);
        }
    }
}
