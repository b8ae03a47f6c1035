/*
 * Requests a mail reply with @@DoSendReply, passing the contact id and "*" as the second element.
 * The id comes from parameters[0] or else the session agent's active contact.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionMailReply(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var contactId = state!.ActiveContactId;

            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            // Nothing is sent when neither source gives a non-empty id.
            if (!string.IsNullOrEmpty(contactId))
            {
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@DoSendReply", new []{ contactId, "*" });
            }

            request.Reject(200);
        }


    }
}
