/*
 * Handles supervisor and agent action requests carried by HTTP sessions. These actions toggle
 * recording permission on a contact, start or stop screen viewing and voice listening on a
 * supervised agent, and record the supervisor's current selection. They also pick a recording,
 * request priority pickup, switch teams on or off, and simulate a chat contact. Each handler reads
 * the caller's AgentStateMachine from the session's "agent" entry. Handlers reach other agents
 * through m_IdentifiedSessions, keyed by agent id and read under its lock, send item data and
 * triggers through m_Dispatcher, and check rights through m_AdminAccess. The Handle*EnableState
 * methods recompute button states after each change. The selection handler passes a shared
 * StringBuilder and command list so the computed states go into its text response.
 */
using Microsoft.JScript;
using Belnolia.Applications.AgentExtensions;
using Belnolia.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ZalriRex;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;


namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {

        /// <summary>
        /// Toggles RecordingForbidden on one contact of a valid agent. The reply is 404 when that
        /// contact is not in agent.Contacts, and 200 in every other case, including a missing or
        /// invalid agent.
        /// </summary>
        void ProcessActionSuspendRecording(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            if (agent != null && agent.Valid)
            {
                // Defaults to the active contact, and parameters[1] overrides it while
                // parameters[0] is ignored. For example, {"x","C42"} selects C42, and {"x"} keeps
                // the active contact.
                string selected = agent.ActiveContactId;
                if (parameters.Length > 1)
                {
                    selected = parameters[1];
                }

                // A null result covers both an unknown id and an agent with no active contact, so
                // both answer 404.
                ContactInfo info = agent.Contacts.Find(selected);

                if (info == null)
                {
                    request.Reject(404);
                    return;
                }

                // Forbidden flips to Allowed, and that branch alone also fires @@DoStartRecording
                // on the agent item with the contact id. Any other mode flips to Forbidden. In
                // both branches the local ContactInfo and the dispatcher's contact data are set to
                // the same value.
                if (info.RecordingForbidden == RecordingAuthorizationMode.Forbidden)
                {
                    info.RecordingForbidden = RecordingAuthorizationMode.Allowed;
                    m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, info.Id, "@@RecordingForbidden", RecordingAuthorizationMode.Allowed);
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoStartRecording", selected);
                }
                else
                {
                    info.RecordingForbidden = RecordingAuthorizationMode.Forbidden;
                    m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, info.Id, "@@RecordingForbidden", RecordingAuthorizationMode.Forbidden);
                }

                // Show voice record button depending if selected item is a voice record.
                EnableAction(request.Session, CommandCodes.VoiceRecord, AgentRecordingAllowed(info, agent), AgentRecordingFeedback(info, agent));
                // The suspend button's pressed state mirrors the new mode, so it reads true just
                // after recording was forbidden.
                EnableActionIfChanged(request.Session, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(info, agent), info.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
            }
            // Also reached when the agent is missing or invalid, so such requests still get 200
            // with no state change.
            request.Reject(200);
        }

        /// <summary>
        /// HTTP entry point that delegates to the session overload and always answers 200. Refusals
        /// reach the caller only as session warning events.
        /// </summary>
        void ProcessActionViewScreen(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            ProcessActionViewScreen(request.Session, commands, parameters);
            request.Reject(200);
        }

        /// <summary>
        /// Acts only for a valid agent whose ActiveRole includes Supervisor. A missing or empty
        /// parameters[0] means stop viewing. Otherwise parameters[0] is the target agent id, and
        /// any further parameters are forwarded to the target's session.
        /// </summary>
        void ProcessActionViewScreen(IHttpSession Session, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = Session["agent"] as AgentStateMachine;
            if (agent != null && (agent.ActiveRole & ClientRoles.Supervisor) != 0 && agent.Valid)
            {
                if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
                {
                    BaseApplication.Monitoring.Log(string.Format("Processing request to stop viewing screen (Supervisor={0})", agent.AgentID), "ClientApp");
                    // Stopping only does work when a target was set. The stop trigger is sent only
                    // if that target still has an identified session holding an agent. The target
                    // is cleared in either case, so the supervisor is released even after the
                    // target has left.
                    if (!string.IsNullOrEmpty(agent.SupervisionViewScreenTarget))
                    {
                        IHttpSession targetSession = null;
                        AgentStateMachine targetAgent = null;
                        // m_IdentifiedSessions is shared across requests, so the lookup happens
                        // under its lock. The agent found there is used after the lock is
                        // released.
                        lock (m_IdentifiedSessions)
                        {
                            if (m_IdentifiedSessions.TryGetValue(agent.SupervisionViewScreenTarget, out targetSession))
                            {
                                if (targetSession != null && targetSession.ContainsKey("agent"))
                                {
                                    targetAgent = targetSession["agent"] as AgentStateMachine;
                                }
                            }
                        }

                        if (targetAgent != null)
                        {
                            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@ViewScreenStop", null);
                        }
                        agent.SupervisionViewScreenTarget = null;
                    }
                    // Refreshes the view-screen button so it reflects the cleared target.
                    HandleViewScreenEnableState(Session);
                    return;
                }

                // An unknown target, a false right, or a null right (the result is bool?, and only
                // true passes) all fall through to the NotAuthorized warning below.
                ZalriRex.Admin.Agent target = m_AdminAccess.GetAgent(parameters[0]);
                if (target != null)
                {
                    if (m_AdminAccess.HasSupervisorPowerRight(agent.AgentID, target) == true)
                    {
                        BaseApplication.Monitoring.Log(string.Format("Processing request to start viewing screen (Supervisor={0}, Agent={1})", agent.AgentID, parameters[0]), "ClientApp");
                        // The target is stored and the button refreshed before the target session
                        // is looked up. If the target has no identified session, no event is sent
                        // but the target stays set.
                        agent.SupervisionViewScreenTarget = parameters[0];
                        HandleViewScreenEnableState(Session);


                        IHttpSession targetSession = null;
                        AgentStateMachine targetAgent = null;
                        lock (m_IdentifiedSessions)
                        {
                            if (m_IdentifiedSessions.TryGetValue(parameters[0], out targetSession))
                            {
                                targetAgent = targetSession["agent"] as AgentStateMachine;
                            }
                        }
                        if (targetAgent != null)
                        {
                            // Queues the view request on the target's own session with the
                            // supervisor id, a start flag, and the remaining parameters. For
                            // example, {"A7","x","y"} forwards {"x","y"} together with the
                            // target's ViewServerAddons.
                            targetSession.AddEvent(new ViewServerOperation(agent.AgentID, true, parameters.Skip(1).ToArray(), targetAgent.ViewServerAddons));
                        }
                        return;

                    }
                }
                Session.AddEvent(new AgentWarningEvent(WarningCodes.NotAuthorized, new string[] { "Not authorized." }));
            }
        }

        /// <summary>
        /// HTTP entry point for voice listening, and it always answers 200 whatever the session
        /// overload decided.
        /// </summary>
        void ProcessActionVoiceListen(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            ProcessActionVoiceListen(request.Session, commands, parameters);
            request.Reject(200);
        }

        void ProcessActionVoiceListen(IHttpSession Session, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = Session["agent"] as AgentStateMachine;
            // activate defaults to 1, so a lone target id means start. An explicit "0" in
            // parameters[1] means stop.
            int activate = 1;
            if (agent != null && (agent.ActiveRole & ClientRoles.Supervisor) != 0 && agent.Valid)
            {
                if (parameters.Length > 1)
                    activate = int.Parse(parameters[1]);
                // Stop wins when the target is missing or empty or activate is 0. For example,
                // {"A7","0"} stops even though a target is named. Unlike view screen,
                // @@VoiceListeningStop is fired without checking whether listening was active.
                if (parameters.Length < 1 || (string.IsNullOrEmpty(parameters[0])) || activate == 0)
                {
                    agent.SupervisionVoiceListenTarget = null;
                    HandleVoiceListenEnableState(Session);
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@VoiceListeningStop", null);
                    return;
                }

                ZalriRex.Admin.Agent target = m_AdminAccess.GetAgent(parameters[0]);
                if (target != null)
                {
                    if (m_AdminAccess.HasSupervisorPowerRight(agent.AgentID, target) == true)
                    {
                        // The target is stored and the button refreshed before
                        // @@VoiceListeningStart carries the target id to the dispatcher, which
                        // performs the actual listening.
                        agent.SupervisionVoiceListenTarget = parameters[0];
                        HandleVoiceListenEnableState(Session);
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@VoiceListeningStart", agent.SupervisionVoiceListenTarget);
                        return;
                    }
                }
                Session.AddEvent(new AgentWarningEvent(WarningCodes.NotAuthorized, new string[] { "Not authorized." }));
            }
        }

        /// <summary>
        /// Expects {type, id, [property]} and needs at least two parameters to change the
        /// selection. It stores the selection, adjusts the selected agents' SupervisorsSelecting
        /// counters, then always sends a plain-text response with button states and related
        /// commands.
        /// </summary>
        void ProcessActionSupervisionSelect(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine supervisor = request.Session["agent"] as AgentStateMachine;
            if (supervisor != null && (supervisor.ActiveRole & ClientRoles.Supervisor) != 0 && supervisor.Valid && parameters.Length > 1)
            {
                string objectType = parameters[0];
                string objectId = parameters[1];
                string property = parameters.Length > 2 ? parameters[2] : null;

                // When objecttype is Agent, then set selected property.
                string previousAgentId = null;
                bool selectionChanged = false;

                // The object id is stored for any type, including unparsed ones.
                supervisor.SupervisionSelectedObjectId = objectId;
                // On a failed parse TryParse writes 0 into the field, so the explicit -1 is needed
                // to mark "no property". A missing third parameter also gives -1.
                if (property == null || !int.TryParse(property, out supervisor.SupervisionSelectedProperty))
                    supervisor.SupervisionSelectedProperty = -1;
                // An empty or unknown type string leaves SupervisionSelectedObjectType as
                // SupervisionCategory.None.
                if (string.IsNullOrEmpty(objectType) || !Enum.TryParse(objectType, out supervisor.SupervisionSelectedObjectType))
                    supervisor.SupervisionSelectedObjectType = SupervisionCategory.None;

                // Only the exact string "Agent" with a non-empty id selects an agent. Re-selecting
                // the same agent is not a change. Selecting any other object clears a previously
                // selected agent, and that does count as a change.
                if (objectType == "Agent" && !string.IsNullOrEmpty(objectId))
                {
                    if (!objectId.Equals(supervisor.SupervisionSelectedAgentId))
                    {
                        previousAgentId = supervisor.SupervisionSelectedAgentId;
                        supervisor.SupervisionSelectedAgentId = objectId;
                        selectionChanged = true;
                    }
                }
                else
                {
                    if (supervisor.SupervisionSelectedAgentId != null)
                    {
                        previousAgentId = supervisor.SupervisionSelectedAgentId;
                        supervisor.SupervisionSelectedAgentId = null;
                        selectionChanged = true;
                    }
                }
                // The block runs only when the selected agent has just changed, so
                // both the newly selected and the previously selected agent's SupervisorsSelecting
                // counters are adjusted under a single lock on m_IdentifiedSessions. Agents
                // without an identified session are skipped and their counters are left alone.
                if (selectionChanged)
                {
                    lock (m_IdentifiedSessions)
                    {
                        if (!string.IsNullOrEmpty(supervisor.SupervisionSelectedAgentId) && m_IdentifiedSessions.ContainsKey(supervisor.SupervisionSelectedAgentId))
                        {
                            AgentStateMachine agent = m_IdentifiedSessions[supervisor.SupervisionSelectedAgentId]["agent"] as AgentStateMachine;
                            if (agent != null)
                            {
                                // For a switch from agent A to agent B, B's counter is incremented
                                // here and A's is decremented below, so each counter counts the
                                // supervisors currently selecting that agent.
                                Interlocked.Increment(ref agent.SupervisorsSelecting);
                            }
                        }
                        if (!string.IsNullOrEmpty(previousAgentId) && m_IdentifiedSessions.ContainsKey(previousAgentId))
                        {
                            AgentStateMachine agent = m_IdentifiedSessions[previousAgentId]["agent"] as AgentStateMachine;
                            if (agent != null)
                            {
                                Interlocked.Decrement(ref agent.SupervisorsSelecting);
                            }
                        }
                    }
                }
            }

            // Show voice listen button depending if selected item is an agent.
            StringBuilder sb = new StringBuilder();
            // sb and relatedCommands are shared by the four handlers below. Each handler may
            // append button-state text to sb and add escaped "label,#Command" entries, in the
            // order the handlers are called.
            List<string> relatedCommands = new List<string>();
            HandleVoiceListenEnableState(request.Session, sb, relatedCommands);
            HandleVoiceRecordEnableState(request.Session, sb, relatedCommands);
            HandleViewScreenEnableState(request.Session, sb, relatedCommands);
            HandleTeamSelectionEnableState(request.Session, sb, relatedCommands);
            // The related-commands events are written only for a valid supervisor who has selected
            // an object id.
            if (supervisor != null && (supervisor.ActiveRole & ClientRoles.Supervisor) != 0 && supervisor.Valid
                    && !string.IsNullOrEmpty(supervisor.SupervisionSelectedObjectId))
            {
                // For a campaign selection, the entries gathered so far are written as an event at
                // once, even if the list is empty, and the list is kept. For every other type the
                // handler entries are dropped, so only extension entries can follow.
                if (supervisor.SupervisionSelectedObjectType == SupervisionCategory.Campaign)
                {
                    sb.Append("event=");
                    new SelectionRelatedCommands(supervisor.SupervisionSelectedObjectId, relatedCommands).ToStringBuilder(HttpSessionEventFormat.Command, sb);
                }
                else
                {
                    relatedCommands.Clear();
                }

                // Only extensions that also implement IExtensionFunction3 contribute entries,
                // based on the supervisor id, selected object id and type.
                foreach (IExtensionFunction extension in ExtensionFunctions)
                {
                    IExtensionFunction3 extension3 = extension as IExtensionFunction3;
                    if (extension3 != null)
                    {
                        extension3.PopulateSupActions(supervisor.AgentID, supervisor.SupervisionSelectedObjectId, supervisor.SupervisionSelectedObjectType, relatedCommands);
                    }
                }
                // The second event is written only when the list is non-empty. Each event in the
                // body is prefixed with "event=".
                if (relatedCommands.Count > 0)
                {
                    sb.Append("event=");
                    new SelectionRelatedCommands(supervisor.SupervisionSelectedObjectId, relatedCommands).ToStringBuilder(HttpSessionEventFormat.Command, sb);
                }
            }
            request.Response.Headers.Add("content-type", "text/plain");
            // Trailing whitespace is trimmed. For a caller who is not a valid supervisor the
            // handlers write nothing, so the body is empty.
            request.Response.SendText(sb.ToString().TrimEnd());
        }

        /// <summary>
        /// Stores parameters[0] as the selected recording, or clears it when no parameters are
        /// given. Always answers 200.
        /// </summary>
        void ProcessActionRecordingSelect(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            if (agent != null && agent.Valid)
            {
                if (parameters.Length > 0)
                {
                    agent.SelectedRecording = parameters[0];
                    // The voicemail-listen button is re-evaluated only while neither listen action
                    // is active. An Active value of null counts as inactive.
                    if (!agent.StandardActions[CommandCodes.VoicemailListen].Active.GetValueOrDefault()
                        && !agent.StandardActions[CommandCodes.LastConversationListen].Active.GetValueOrDefault())
                    {
                        ContactInfo info = null;
                        // The agent object is locked while the active contact is looked up in its
                        // contact list.
                        lock (agent)
                        {
                            info = agent.Contacts.Find(agent.ActiveContactId);
                        }
                        bool shouldBeActive = true;
                        if (info != null)
                        {
                            // With no active contact the button is enabled. With an active contact
                            // it is enabled only when the contact state is 'D' or 'P'.
                            shouldBeActive = info.State == 'D' || info.State == 'P';
                        }
                        EnableActionIfChanged(request.Session, CommandCodes.VoicemailListen, shouldBeActive);
                    }
                }
                else
                    agent.SelectedRecording = null;
            }
            request.Reject(200);
        }

        /// <summary>
        /// Overload without a builder or command list, used after listen state changes outside the
        /// selection response.
        /// </summary>
        void HandleVoiceListenEnableState(IHttpSession Session)
        {
            HandleVoiceListenEnableState(Session, null, null);
        }

        /// <summary>
        /// Uses three cases. With an active listen target, the button is shown, pressed while
        /// SupervisionVoiceListening is true and null otherwise, and "Stop listen" is offered only
        /// when that target is the selected agent. With a selected agent, the button is shown
        /// unpressed only if the supervisor holds the right and the accounts differ. Otherwise it
        /// is hidden. Non-supervisors get no update at all.
        /// </summary>
        void HandleVoiceListenEnableState(IHttpSession Session, StringBuilder SB, List<string> relatedCommands)
        {
            AgentStateMachine agent = Session["agent"] as AgentStateMachine;
            if (agent != null && (agent.ActiveRole & ClientRoles.Supervisor) != 0 && agent.Valid)
            {
                if (agent.SupervisionVoiceListenTarget != null)
                {
                    EnableAction(Session, CommandCodes.VoiceListen, true, agent.SupervisionVoiceListening ? true : (bool?)null, SB);
                    if (relatedCommands != null && agent.SupervisionVoiceListenTarget.Equals(agent.SupervisionSelectedAgentId))
                    {
                        relatedCommands.Add(GlobalObject.escape("Stop listen") + "," + GlobalObject.escape("#VoiceListen"));
                    }
                }
                else if (!string.IsNullOrEmpty(agent.SupervisionSelectedAgentId))
                {
                    ZalriRex.Admin.Agent target = m_AdminAccess.GetAgent(agent.SupervisionSelectedAgentId);
                    if (target != null)
                    {
                        bool? hasSupervisorPowerRight = m_AdminAccess.HasSupervisorPowerRight(agent.AgentID, target);
                        // The right must be exactly true, so null counts as false. A target whose
                        // Account equals the supervisor's own is refused.
                        if (hasSupervisorPowerRight.GetValueOrDefault(false) && !target.Account.Equals(agent.Account))
                        {
                            EnableAction(Session, CommandCodes.VoiceListen, true, false, SB);
                            if (relatedCommands != null)
                            {
                                relatedCommands.Add(GlobalObject.escape("Start listen") + "," + GlobalObject.escape("#VoiceListen"));
                            }
                        }
                        else
                            EnableAction(Session, CommandCodes.VoiceListen, false, false, SB);
                    }
                    else
                        EnableAction(Session, CommandCodes.VoiceListen, false, false, SB);
                }
                else
                    EnableAction(Session, CommandCodes.VoiceListen, false, false, SB);
            }
        }
        /// <summary>
        /// Overload without a builder or command list, used by the start and stop paths of
        /// ProcessActionViewScreen.
        /// </summary>
        void HandleViewScreenEnableState(IHttpSession Session)
        {
            HandleViewScreenEnableState(Session, null, null);
        }
        /// <summary>
        /// Follows the same three cases as voice listening, with one extra refusal when the
        /// selected agent can already be found in m_IdentifiedSessions.
        /// </summary>
        void HandleViewScreenEnableState(IHttpSession Session, StringBuilder SB, List<string> relatedCommands)
        {
            AgentStateMachine agent = Session["agent"] as AgentStateMachine;
            if (agent != null && (agent.ActiveRole & ClientRoles.Supervisor) != 0 && agent.Valid)
            {
                if (agent.SupervisionViewScreenTarget != null)
                {
                    EnableAction(Session, CommandCodes.ViewScreen, true, agent.SupervisionViewing ? true : (bool?)null, SB);
                    if (relatedCommands != null && agent.SupervisionViewScreenTarget.Equals(agent.SupervisionSelectedAgentId))
                    {
                        relatedCommands.Add(GlobalObject.escape("Stop monitoring") + "," + GlobalObject.escape("#ViewScreen"));
                    }
                }
                else if (!string.IsNullOrEmpty(agent.SupervisionSelectedAgentId))
                {
                    ZalriRex.Admin.Agent target = m_AdminAccess.GetAgent(agent.SupervisionSelectedAgentId);
                    if (target != null)
                    {
                        bool? hasSupervisorPowerRight = m_AdminAccess.HasSupervisorPowerRight(agent.AgentID, target);
                        if (hasSupervisorPowerRight.GetValueOrDefault(false) && !target.Account.Equals(agent.Account))
                        {
                            IHttpSession viewed = null;
                            AgentStateMachine viewedAgent = null;
                            lock (m_IdentifiedSessions)
                            {
                                if (m_IdentifiedSessions.TryGetValue(agent.SupervisionSelectedAgentId, out viewed))
                                {
                                    if (viewed != null && viewed.ContainsKey("agent"))
                                    {
                                        viewedAgent = viewed["agent"] as AgentStateMachine;
                                    }
                                }
                            }
                            // Viewing is refused when the selected agent already has a viewer
                            // (SupervisorsViewing > 0) or holds the Supervisor flag in Roles,
                            // which is checked rather than ActiveRole. A selected agent without an
                            // identified session is not refused here.
                            if (viewedAgent != null && (viewedAgent.SupervisorsViewing > 0 || (viewedAgent.Roles & ClientRoles.Supervisor) == ClientRoles.Supervisor))
                            {
                                EnableAction(Session, CommandCodes.ViewScreen, false, false, SB);
                            }
                            else
                            {
                                EnableAction(Session, CommandCodes.ViewScreen, true, false, SB);
                                if (relatedCommands != null)
                                {
                                    relatedCommands.Add(GlobalObject.escape("Start monitoring") + "," + GlobalObject.escape("#ViewScreen"));
                                }
                            }
                        }
                        else
                            EnableAction(Session, CommandCodes.ViewScreen, false, false, SB);
                    }
                    else
                        EnableAction(Session, CommandCodes.ViewScreen, false, false, SB);
                }
                else
                    EnableAction(Session, CommandCodes.ViewScreen, false, false, SB);
            }
        }

        /// <summary>
        /// Never calls EnableAction and only adds the "Team selection" entry to relatedCommands. It
        /// needs a non-null list, which its one caller here always passes. Both
        /// AllowSupTeamSelection and the Supervisor active role are required.
        /// </summary>
        void HandleTeamSelectionEnableState(IHttpSession Session, StringBuilder SB, List<string> relatedCommands)
        {
            AgentStateMachine agent = Session["agent"] as AgentStateMachine;
            if (agent != null && agent.AllowSupTeamSelection && (agent.ActiveRole & ClientRoles.Supervisor) != 0 && agent.Valid)
            {
                if (!string.IsNullOrEmpty(agent.SupervisionSelectedAgentId))
                {
                    ZalriRex.Admin.Agent target = m_AdminAccess.GetAgent(agent.SupervisionSelectedAgentId);
                    if (target != null)
                    {
                        bool? hasSupervisorPowerRight = m_AdminAccess.HasSupervisorPowerRight(agent.AgentID, target);
                        if (hasSupervisorPowerRight.GetValueOrDefault(false) && !target.Account.Equals(agent.Account))
                        {
                            relatedCommands.Add(GlobalObject.escape("Team selection") + "," + GlobalObject.escape("#TeamSelection"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload without a builder or command list.
        /// </summary>
        void HandleVoiceRecordEnableState(IHttpSession Session)
        {
            HandleVoiceRecordEnableState(Session, null, null);
        }
        /// <summary>
        /// Computes whether the record button is shown and its three-valued pressed state for the
        /// selected agent. If no agent is selected, it falls back to the supervisor's own active
        /// voice contact.
        /// </summary>
        void HandleVoiceRecordEnableState(IHttpSession Session, StringBuilder SB, List<string> relatedCommands)
        {
            AgentStateMachine agent = Session["agent"] as AgentStateMachine;
            if (agent != null && (agent.ActiveRole & ClientRoles.Supervisor) != 0 && agent.Valid)
            {
                bool displayButton = false;
                bool? activateButton = false;
                if (!string.IsNullOrEmpty(agent.SupervisionSelectedAgentId))
                {
                    ZalriRex.Admin.Agent target = m_AdminAccess.GetAgent(agent.SupervisionSelectedAgentId);
                    IHttpSession viewed = null;
                    if (target != null)
                    {
                        bool? hasSupervisorPowerRight = m_AdminAccess.HasSupervisorPowerRight(agent.AgentID, target);
                        // displayButton stays false when the selected id is unknown to
                        // m_AdminAccess, but the session lookup below still runs to set
                        // activateButton.
                        displayButton = hasSupervisorPowerRight.GetValueOrDefault(false) && !target.Account.Equals(agent.Account);
                    }
                    lock (m_IdentifiedSessions)
                    {
                        if (m_IdentifiedSessions.TryGetValue(agent.SupervisionSelectedAgentId, out viewed))
                        {
                            if (viewed != null)
                            {
                                AgentStateMachine viewedAgent = viewed["agent"] as AgentStateMachine;
                                if (viewedAgent != null)
                                {
                                    ContactInfo info = viewedAgent.ActiveContactId == null ? null : viewedAgent.Contacts.Find(viewedAgent.ActiveContactId);
                                    // Combines two checks: whether the agent is recording, and
                                    // whether the agent is in SupervisionVoiceRecordTargets.
                                    // Recording and listed gives true. Recording and not listed
                                    // gives false. Listed but not recording gives null. Neither
                                    // gives false.
                                    if (info != null && info.IsRecording)
                                    {
                                        // Selected agent is recording his conversation.
                                        if (agent.SupervisionVoiceRecordTargets.Contains(viewedAgent.AgentID))
                                        {
                                            activateButton = true;
                                        }
                                        else
                                        {
                                            activateButton = false;
                                        }
                                    }
                                    else if (agent.SupervisionVoiceRecordTargets.Contains(viewedAgent.AgentID))
                                    {
                                        activateButton = null;
                                    }
                                    else
                                    {
                                        activateButton = false;
                                    }
                                }
                            }
                        }
                    }
                    EnableAction(Session, CommandCodes.VoiceRecord, displayButton, activateButton, SB);
                    if (relatedCommands != null && displayButton)
                    {
                        // Both null and true offer "Stop recording", so a listed agent who is not
                        // currently recording still gets Stop. Only false offers "Start
                        // recording".
                        if (activateButton != false)
                        {
                            relatedCommands.Add(GlobalObject.escape("Stop recording") + "," + GlobalObject.escape("#VoiceRecord"));
                        }
                        else
                        {
                            relatedCommands.Add(GlobalObject.escape("Start recording") + "," + GlobalObject.escape("#VoiceRecord"));
                        }
                    }
                }
                else if (agent.ActiveContactId != null)
                {
                    ContactInfo info = agent.Contacts.Find(agent.ActiveContactId);
                    if (info != null && info.Media == 'V')
                    {
                        EnableAction(Session, CommandCodes.VoiceRecord, AgentRecordingAllowed(info, agent), AgentRecordingFeedback(info, agent), SB);
                    }
                    else
                        EnableAction(Session, CommandCodes.VoiceRecord, false, false, SB);
                }
            }
        }

        /// <summary>
        /// LockEvents and ReleaseEvents bracket the trigger and the button change, and the finally
        /// block ensures the release happens even if either call throws. The button is disabled
        /// right after the pickup request.
        /// </summary>
        void ProcessActionPriorityPickup(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            request.Session.LockEvents();
            try
            {
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@HighPriorityPickup", null);
                EnableAction(request.Session, CommandCodes.PriorityPickup, false);
                request.Reject(200);
            }
            finally
            {
                request.Session.ReleaseEvents();
            }
        }

        /// <summary>
        /// parameters[0] names one of the caller's teams, and a parameters[1] value above 0
        /// activates it. Publishing and building the event happen inside the same try, so a missing
        /// team, short parameters or a non-numeric flag are swallowed. In that case the reply
        /// carries whatever sb holds.
        /// </summary>
        void ProcessActionActivateTeam(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            if (agent != null && agent.AllowTeamSelection)
            {
                StringBuilder sb = new StringBuilder(100);
                try
                {
                    TeamInfo team = agent.Teams[parameters[0]];
                    // The team's Description is passed back unchanged, so only the active flag is
                    // refreshed.
                    team.InternalRefresh(System.Convert.ToInt32(parameters[1]) > 0, team.Description);
                    PublishActiveTeams(agent.AgentID, agent.Teams);
                    sb.Append("event=");
                    new AgentTeamsChangedEvent(agent.Teams).ToStringBuilder(HttpSessionEventFormat.Command, sb);
                }
                catch
                {
                }
                // A permitted caller always gets a text reply here, which is "event=" plus the
                // teams-changed event on success. Callers without AllowTeamSelection get a bare
                // 200.
                request.Response.SendText(sb.ToString());
                return;
            }
            request.Reject(200);
        }

        /// <summary>
        /// Lets a caller with AllowSupTeamSelection change another agent's teams. parameters[0] is
        /// the target id, and each later parameter is a "team:flag" pair, for example
        /// {"A7","Sales:1","Support:0"}. At least one pair is required, the target must have an
        /// identified session, and every path answers 200.
        /// </summary>
        void ProcessActionActivateTeams(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            if (agent != null && agent.AllowSupTeamSelection)
            {
                AgentStateMachine target = null;
                if (parameters.Length > 1)
                {
                    IHttpSession session = null;
                    lock (m_IdentifiedSessions)
                    {
                        m_IdentifiedSessions.TryGetValue(parameters[0], out session);
                        if (session != null)
                        {
                            target = session["agent"] as AgentStateMachine;
                        }
                    }
                    if (target != null)
                    {
                        ZalriRex.Admin.Agent targetAdmin = m_AdminAccess.GetAgent(parameters[0]);
                        // A null right, a false right, or an unknown admin record all give the
                        // NotAuthorized warning on the caller's session.
                        if (targetAdmin == null || m_AdminAccess.HasSupervisorPowerRight(agent.AgentID, targetAdmin) != true)
                        {
                            request.Session.AddEvent(new AgentWarningEvent(WarningCodes.NotAuthorized, new string[] { "Not authorized." }));
                            request.Reject(200);
                            return;
                        }
                        // Each pair is applied on its own, so a pair with an unknown team, no
                        // colon or a non-numeric flag is skipped while the rest still apply.
                        for (int i = 1; i < parameters.Length; i++)
                        {
                            string[] teamInfo = parameters[i].Split(':');
                            try
                            {
                                TeamInfo team = target.Teams[teamInfo[0]];
                                team.InternalRefresh(System.Convert.ToInt32(teamInfo[1]) > 0, team.Description);
                            }
                            catch
                            {
                            }
                        }
                        PublishActiveTeams(target.AgentID, target.Teams);
                        // The teams-changed event goes to the target's session, not the caller's,
                        // after the new state is published under the target's id.
                        session.AddEvent(new AgentTeamsChangedEvent(target.Teams));
                        request.Reject(200);
                        return;
                    }
                    request.Reject(200);
                    return;
                }
            }
            request.Reject(200);
        }

        /// <summary>
        /// Builds a chat contact with a fresh 32-character hexadecimal id (Guid format "N"), fixed
        /// context and direction fields, and state 'C', then pushes it to the session as if it had
        /// arrived. It also enables the chat action buttons.
        /// </summary>
        void SimulateChatContact(IHttpSession session)
        {
            AgentStateMachine agent = session["agent"] as AgentStateMachine;
            ContactInfo chatContact = new ContactInfo('C', Guid.NewGuid().ToString("N"));
            chatContact.ActivityId = "00000000000000000000000000000000";
            chatContact.CampaignId = "00000000000000000000000000000000";
            chatContact.Context = "Support Chat";
            chatContact.Destination = "support@helpdesk.example";
            chatContact.Origin = "customer@helpdesk.example";
            chatContact.State = 'C';
            chatContact.Direction = "I";
            chatContact.InitialDirection = "I";
            // The counter is incremented before the remainder is taken. The first call moves it
            // from 0 to 1 and picks case 1, and the next call picks case 0, so the two origins
            // alternate.
            switch (++ChatSimCounter % 2)
            {
                case 0:
                    chatContact.Origin = "first.customer@mail.example";
                    break;
                case 1:
                    chatContact.Origin = "second.customer@mail.example";
                    break;
            }
            // The contact data event is queued before the state event that refers to the contact.
            session.AddEvent(new ContactDataEvent(chatContact.ToString()));
            session.AddEvent(new ContactStateEvent(chatContact));
            EnableAction(session, CommandCodes.ChatNewCall, true);
            EnableAction(session, CommandCodes.ChatHold, true);
            EnableAction(session, CommandCodes.ChatRetrieve, true);
            EnableAction(session, CommandCodes.ChatHangup, true);
            EnableAction(session, CommandCodes.ChatForward, true);
        }
    }
}
