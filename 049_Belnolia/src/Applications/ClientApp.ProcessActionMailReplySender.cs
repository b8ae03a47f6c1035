/*
 * Sends @@DoSendReply like the plain reply action, but with null instead of "*" as the second
 * element. The contact id comes from parameters[0] or else the session agent's active contact.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionMailReplySender(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var contactId = state!.ActiveContactId;

            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            // An empty id sends nothing; the request still gets 200.
            if (!string.IsNullOrEmpty(contactId))
            {
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@DoSendReply", new []{ contactId, null });
            }

            request.Reject(200);
        }


    }
}
