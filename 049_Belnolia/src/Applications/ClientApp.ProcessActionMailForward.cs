/*
 * Forwards a mail contact with a four-element @@DoForward to the dispatcher. The elements are the
 * contact id, the target from parameters[0], and parameters[2] and [3], which default to empty
 * strings when absent.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionMailForward(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var contactId = state!.ActiveContactId;

            if (parameters.Length < 1)
            {
                request.Reject(404);
                return;
            }
            // An empty parameters[1] keeps the active contact, so ["target", ""] forwards the
            // active mail.
            if (parameters.Length >= 2 && !string.IsNullOrEmpty(parameters[1]))
            {
                contactId = parameters[1];
            }

            // With no usable contact id nothing is dispatched, though the answer is still 200.
            if (!string.IsNullOrEmpty(contactId))
            {
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, 
                    "@@DoForward", new []{ contactId, parameters[0], parameters.Length > 2 ? parameters[2] : "", parameters.Length > 3 ? parameters[3] : "" , });
            }

            request.Reject(200);
        }
    }
}
