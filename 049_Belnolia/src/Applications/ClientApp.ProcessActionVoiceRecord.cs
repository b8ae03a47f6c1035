/*
 * Controls voice recording. parameters[0] is an on/off value or absent. A supervisor names a
 * target agent in parameters[1]: its own SupervisionVoiceRecordTargets set is updated under a
 * lock, and start or stop commands go to the target's active contact. An agent acts on its own
 * contact instead, toggling when no value is given. The forbid action marks a contact as recording
 * forbidden, stores that in the dispatcher and recomputes the recording action states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ContextData;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        /// <summary>
        /// Empty or "null" means no value. Otherwise bool.Parse accepts only "true" or "false" in
        /// any letter case and throws on other text.
        /// </summary>
        private void ProcessActionVoiceRecord(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            bool? value = null;
            if (parameters.Length != 0 && !string.IsNullOrEmpty(parameters[0]) && !parameters[0].Equals("null"))
            {
                value = bool.Parse(parameters[0]);
            }


            var state = request.Session["agent"] as AgentStateMachine;
            // A missing or invalid agent state changes nothing and still answers 200.
            if (state is { Valid: true })
            {
                if ((state.ActiveRole & ClientRoles.Supervisor) != 0)
                {
                    // Supervisors must name the target agent in parameters[1]; without it the call
                    // is logged and ends with 404.
                    if (parameters.Length < 2)
                    {
                        BaseApplication.Monitoring.Log("Not enough parameter when requesting recording", nameof(ClientApp));
                        request.Reject(404);
                        return;
                    }
                    var realtimeInfoAgentId = parameters[1];
                    IHttpSession? identifiedSession = null;
                    AgentStateMachine? realtimeInfo = null;
                    var agent = m_AdminAccess.GetAgent(realtimeInfoAgentId);

                    bool needAdd = false;
                    bool needRemove = false;
                    // m_IdentifiedSessions is shared across requests, so the session lookup and
                    // the set changes happen under its lock. The dispatcher triggers are sent
                    // after release, driven by needAdd and needRemove.
                    lock (m_IdentifiedSessions)
                    {
                        if (m_IdentifiedSessions.TryGetValue(realtimeInfoAgentId, out identifiedSession) && identifiedSession != null)
                        {
                            realtimeInfo = identifiedSession["agent"] as AgentStateMachine;
                            if (realtimeInfo != null)
                            {
                                // true adds the target once, false removes it if present, and no
                                // value also removes it. For example, sending true twice fires
                                // @@AddRecordingRequest only once.
                                if (value.HasValue)
                                {
                                    if (value.Value)
                                    {
                                        if (!state.SupervisionVoiceRecordTargets.Contains(realtimeInfo.AgentID))   // Add only if we don't have it yet
                                        {
                                            state.SupervisionVoiceRecordTargets.Add(realtimeInfo.AgentID);
                                            needAdd = true;
                                        }
                                    }
                                    else
                                    {
                                        if (state.SupervisionVoiceRecordTargets.Contains(realtimeInfo.AgentID))   // Remove only if we have it in 
                                        {
                                            state.SupervisionVoiceRecordTargets.Remove(realtimeInfo.AgentID);
                                            needRemove = true;
                                        }
                                    }
                                }
                                else if (state.SupervisionVoiceRecordTargets.Contains(realtimeInfo.AgentID))   // Remove only if we have it in 
                                {
                                    state.SupervisionVoiceRecordTargets.Remove(realtimeInfo.AgentID);
                                    needRemove = true;
                                }
                            }
                        }
                    }

                    if (needAdd)
                    {
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, realtimeInfoAgentId, "@@AddRecordingRequest", state.AgentID);
                    }
                    if (needRemove)
                    {
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, realtimeInfoAgentId, "@@RemoveRecordingRequest", state.AgentID);
                    }


                    // Only when the target has a session. Commands go to the target's active
                    // contact, and only while that contact is in state 'C'.
                    if (realtimeInfo != null)
                    {
                        var contact = realtimeInfo.ActiveContactId == null ? null : realtimeInfo.Contacts.Find(realtimeInfo.ActiveContactId);
                        // Called on the supervisor's session for any target found, before the
                        // contact state is checked.
                        HandleVoiceRecordEnableState(request.Session);
                        if (contact != null && contact.State == 'C')
                        {
                            // An explicit value starts or stops recording. With no value,
                            // recording is stopped only when the contact's mode is Suspended.
                            if (value.HasValue)
                            {
                                if (value.Value)
                                {
                                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, realtimeInfoAgentId, "@@DoStartRecording", realtimeInfo.ActiveContactId);
                                }
                                else
                                {
                                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, realtimeInfoAgentId, "@@DoStopRecording", realtimeInfo.ActiveContactId);
                                }
                            }
                            else if (contact.RecordingForbidden == RecordingAuthorizationMode.Suspended)
                            {
                                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, realtimeInfoAgentId, "@@DoStopRecording", realtimeInfo.ActiveContactId);
                            }
                        }
                    }
                }
                else
                {
                    // Agents act on their own contact: parameters[1] replaces the active contact,
                    // and an id not in the list ends with 404.
                    var contactId = state.ActiveContactId;
                    if (parameters.Length > 1)
                    {
                        contactId = parameters[1];
                    }

                    var contact = state.Contacts.Find(contactId);
                    if (contact == null)
                    {
                        request.Reject(404);
                        return;
                    }

                    // Only contacts in state 'C' are changed; others are left as they are, and the
                    // request ends with 200.
                    if (contact.State == 'C')
                    {
                        // No value toggles. For example, AgentIsRecording true gives value false
                        // and a @@DoStopRecording.
                        if (!value.HasValue)
                        {
                            value = !contact.AgentIsRecording;
                        }
                        if (value.Value)
                        {
                            // Triggers fire only on a real change, so repeated start or stop
                            // requests send nothing more.
                            if (!contact.AgentIsRecording)
                            {
                                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@DoStartRecording",
                                    contactId);
                                contact.AgentIsRecording = true;
                            }
                        }
                        else
                        {
                            if (contact.AgentIsRecording)
                            {
                                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@DoStopRecording",
                                    contactId);
                                contact.AgentIsRecording = false;
                            }
                        }

                        // Change button state if needed
                        EnableAction(request.Session, CommandCodes.VoiceRecord,
                            AgentRecordingAllowed(contact, state), AgentRecordingFeedback(contact, state));
                        // ForbidRecording and SuspendRecording use the if-changed variant and are
                        // shown pressed when the contact's mode matches.
                        EnableActionIfChanged(request.Session, CommandCodes.ForbidRecording,
                            RecordingForbiddenAllowed(contact, state),
                            contact.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
                        EnableActionIfChanged(request.Session, CommandCodes.SuspendRecording,
                            RecordingSuspendedAllowed(contact, state),
                            contact.RecordingForbidden == RecordingAuthorizationMode.Suspended);
                    }
                }
            }

            request.Reject(200);
        }

        /// <summary>
        /// Forbids recording on one of the calling agent's contacts. The contact comes from
        /// parameters[1] or the active contact, and an id not in the list ends with 404.
        /// </summary>
        private void ProcessActionForbidRecording(
            IHttpRequest request, 
            SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;

            if (state is { Valid: true })
            {
                var contactId = state.ActiveContactId;
                if (parameters.Length > 1)
                {
                    contactId = parameters[1];
                }

                var contact = state.Contacts.Find(contactId);
                if (contact == null)
                {
                    request.Reject(404);
                    return;
                }

                // The mode is set on the cached contact and also stored as @@RecordingForbidden on
                // the contact in the dispatcher.
                contact.RecordingForbidden = RecordingAuthorizationMode.Forbidden;

                m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, contact.Id, "@@RecordingForbidden", RecordingAuthorizationMode.Forbidden);
                // All three recording action states are recomputed from the new mode, so the
                // client's buttons match it.
                EnableAction(request.Session, CommandCodes.VoiceRecord, AgentRecordingAllowed(contact, state), AgentRecordingFeedback(contact, state));
                EnableActionIfChanged(request.Session, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(contact, state), contact.RecordingForbidden == RecordingAuthorizationMode.Suspended);
                EnableActionIfChanged(request.Session, CommandCodes.ForbidRecording, RecordingForbiddenAllowed(contact, state), contact.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
            }

            request.Reject(200);
        }
    }
}
