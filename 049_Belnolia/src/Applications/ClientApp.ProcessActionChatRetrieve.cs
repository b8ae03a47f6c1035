/*
 * Takes a chat contact off hold, the reverse of the hold action. The id comes from parameters[0]
 * or the active contact, and the dispatcher gets @@DoRetrieve. The cached contact's OnHold flag is
 * then cleared and a ContactStateEvent is queued.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionChatRetrieve(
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
                // An id that is not in the agent's contact list ends with 404, and no trigger is
                // sent.
                var contact = state.Contacts.Find(contactId);
                if (contact == null)
                {
                    request.Reject(404);
                    return;
                }
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, 
                    "@@DoRetrieve", contactId);
                // The flag is cleared and the event queued only when the contact was on hold; the
                // trigger itself is sent either way.
                if (contact.OnHold)
                {
                    contact.OnHold = false;
                    request.Session.AddEvent(new ContactStateEvent(contact));
                }
            }

            request.Reject(200);
        }
    }
}
