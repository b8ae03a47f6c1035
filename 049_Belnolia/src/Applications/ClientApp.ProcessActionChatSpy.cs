/*
 * Sets or clears the agent a supervisor watches in chat, kept in ChatSpyAgentId on the session's
 * AgentStateMachine. Callers with no state, no Supervisor role or an invalid state change nothing
 * and still get 200.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        private void ProcessActionChatSpy(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var allowView = 1;

            if (state != null && (state.ActiveRole & ClientRoles.Supervisor) != 0 && state.Valid)
            {
                if (parameters.Length > 1)
                {
                    // parameters[1] is read as an integer flag, and 0 clears the watched agent.
                    // For example, ["a7", "0"] stops watching even though an agent id is given.
                    allowView = int.Parse(parameters[1]);
                }
                if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]) || allowView == 0)
                {
                    state.ChatSpyAgentId = null;
                }
                else if (SupCheckFilter.IsAllowed(m_AdminAccess, state, parameters[0], "Realtime"))
                {
                    state.ChatSpyAgentId = parameters[0];
                }
                else
                {
                    // A target that SupCheckFilter refuses for "Realtime" leaves the previous
                    // ChatSpyAgentId in place and only queues a NotAuthorized warning.
                    request.Session.AddEvent(new AgentWarningEvent(WarningCodes.NotAuthorized, "Not authorized."));
                }
            }

            request.Reject(200);
        }
    }
}
