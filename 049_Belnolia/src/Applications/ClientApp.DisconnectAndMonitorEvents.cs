/*
 * Handles dispatcher events for voice calls, screen viewing, live listening and recording, and
 * turns each one into state changes and UI events for the sessions affected. Voice handlers
 * resolve the agent, session and contact through IdentifyContactEvent, update the contact's state,
 * and then switch each command button on or off with EnableAction. Supervision handlers look up
 * sessions in the shared m_IdentifiedSessions map under its lock, adjust the supervision counters
 * with Interlocked, and then call NotifySelectingSups so that supervisors who have that agent
 * selected see the change. Most public handlers catch and log exceptions so the dispatcher's
 * callback never fails.
 */
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;
using System;
using System.Threading;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, AgentExtensions.IAgentExtensionRegistrar
    {
        /// <summary>
        /// Runs when a voice contact disconnects: it moves the contact to wrap-up, resets the call
        /// buttons for the active contact, and schedules the wrap-up close.
        /// </summary>
        private void OnVoiceDisconnected(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            IHttpSession identifiedSession;
            AgentStateMachine agent;
            ContactInfo cInfo;
            string type;
            // The ' ' type argument is passed as it stands; OnConsultedAlerting passes 'V' to the
            // same helper.
            IdentifyContactEvent(itemId, parameters, ' ', out identifiedSession, out agent, out cInfo, out type);
            // Nothing happens unless both a session and its agent were found; a null cInfo still
            // lets a stale offered contact be withdrawn below.
            if (identifiedSession != null && agent != null)
            {
                bool notifStatePlay = false;
                // Events are held back while the state is rebuilt and released in the finally
                // block, so an exception cannot leave the session's events locked.
                identifiedSession.LockEvents();

                try
                {
                    // remove any offered contact if a prior delete was missed.
                    if (cInfo == null)
                    {
                        // Any exception from the withdrawal is swallowed so the rest of the
                        // disconnect handling still runs.
                        if (agent.OfferedContact != null)
                        {
                            try { SendContactWithdrawn(agent, identifiedSession); } catch { }
                        }
                    }
                    if (cInfo != null)
                    {
                        // A preview or related contact that never connected goes back from 'C' to
                        // 'P' instead of entering wrap-up; in any other state the rejection is
                        // only logged.
                        if ((cInfo.IsPreview || cInfo.RelatedId != null) && !cInfo.WasConnected)
                        {
                            if (cInfo.State == 'C')
                            {
                                cInfo.State = 'P';
                                identifiedSession.AddEvent(new ContactStateEvent(cInfo));
                            }
                            else
                                BaseApplication.Monitoring.Log(string.Format("Preview call connection rejected (Agent:{0} {1} Extension:{2}", agent.Account, agent.AgentID, agent.Extension));
                        }
                        else if (cInfo.State != 'D')
                        {
                            // This branch is the only one that sets notifStatePlay, so supervisors
                            // are notified only when the contact newly enters 'D'; a repeated
                            // disconnect on a contact already in 'D' sends nothing.
                            notifStatePlay = true;
                            cInfo.State = 'D';
                            cInfo.OnHold = false;
                            // The wrap-up start is stamped with local time, the same clock the
                            // DateTime.Now checks below use.
                            cInfo.WrapupStarted = DateTime.Now;
                            identifiedSession.AddEvent(new ContactStateEvent(cInfo));
                        }
                        // Recording is cleared on every disconnect, even when the contact is not
                        // the agent's active one.
                        cInfo.IsRecording = false;
                        // Buttons are recomputed only for the contact the agent is working on, so
                        // a disconnect on a background contact leaves the toolbar as it was.
                        if (cInfo.Id == agent.ActiveContactId)
                        {
                            // The values come back in the order of the keys: voicemail, last
                            // recording file, dial-from-search flag.
                            object[] itemData = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, cInfo.Id, "@@Voicemail", "@@LastRecordingFile", "@@DialFromSearch");
                            string voiceMail = itemData[0] as string;
                            string recordingFile = itemData[1] as string;
                            bool supervisorHook = false;
                            // If the third value is missing or not a bool, the cast throws and the
                            // flag stays false.
                            try { supervisorHook = (bool)itemData[2]; }
                            catch { }
                            // VoiceConsultationCall is set twice in this block; the call further
                            // down that passes false is the one that decides its final state.
                            EnableAction(identifiedSession, CommandCodes.VoiceConsultationCall, (agent.AllowConsultInConference || ((!cInfo.IsPreview || cInfo.State == 'P' || agent.AutoRedial) && !cInfo.IsConsulting && cInfo.ConsultedBy == null)));
                            EnableAction(identifiedSession, CommandCodes.VoicePersonalCall, false);
                            // Feedback needs a 'P' contact that was not rebooted, comes from a
                            // list or a search, has attempts left, and either has no minimum
                            // callback date or no qualification. The dial restriction start must
                            // be past or null; a null date makes the <= comparison false, so the
                            // == null clause is what admits it.
                            EnableAction(identifiedSession, CommandCodes.VoiceFeedbackCall, cInfo.State == 'P' && string.IsNullOrEmpty(cInfo.RebootedId) && (cInfo.ContactListId != null || cInfo.IsDialFromSearch) && cInfo.MaxAttempts > 0 && (cInfo.MinCBDate == DateTime.MinValue || cInfo.LastQualification == null) && ((cInfo.RestrictedDialStartDate <= DateTime.Now) || (cInfo.RestrictedDialStartDate == null)));
                            EnableAction(identifiedSession, CommandCodes.VoiceConsultationCall, false);
                            // Reboot is offered for an outbound ("O") contact with an activity,
                            // either in 'D', or in 'P' with a RebootedId. When the agent is
                            // limited to max attempts, MaxAttempts must also be above zero with
                            // the same callback/qualification condition as feedback.
                            EnableActionIfChanged(identifiedSession, CommandCodes.VoiceRebootCall,
                                (cInfo.State == 'D' && !string.IsNullOrEmpty(cInfo.ActivityId) && cInfo.InitialDirection == "O" &&
                                    (!agent.RestrictRebootToMaxAttempts || (cInfo.MaxAttempts > 0 && (cInfo.MinCBDate == DateTime.MinValue || cInfo.LastQualification == null)))) ||
                                (cInfo.State == 'P' && !string.IsNullOrEmpty(cInfo.RebootedId) && !string.IsNullOrEmpty(cInfo.ActivityId) && cInfo.InitialDirection == "O" &&
                                    (!agent.RestrictRebootToMaxAttempts || (cInfo.MaxAttempts > 0 && (cInfo.MinCBDate == DateTime.MinValue || cInfo.LastQualification == null)))));
                            // Reconnect has the same attempt rule as reboot but no direction
                            // check, and it applies only in 'D'.
                            EnableActionIfChanged(identifiedSession, CommandCodes.VoiceReconnectCall,
                                (cInfo.State == 'D' && !string.IsNullOrEmpty(cInfo.ActivityId) &&
                                (!agent.RestrictReconnectToMaxAttempts || (cInfo.MaxAttempts > 0 && (cInfo.MinCBDate == DateTime.MinValue || cInfo.LastQualification == null)))));
                            // Call controls that need a live call are turned off.
                            EnableAction(identifiedSession, CommandCodes.VoiceHold, false);
                            EnableAction(identifiedSession, CommandCodes.VoiceRetrieve, false);
                            EnableAction(identifiedSession, CommandCodes.VoiceTransfer, false);
                            EnableAction(identifiedSession, CommandCodes.VoiceConference, false);
                            EnableAction(identifiedSession, CommandCodes.ExternalSpy, false);
                            EnableAction(identifiedSession, CommandCodes.VoiceForward, false);
                            // Voicemail listen is enabled if the agent has a selected recording or
                            // the contact has a voicemail.
                            EnableAction(identifiedSession, CommandCodes.VoicemailListen, (!string.IsNullOrEmpty(agent.SelectedRecording) || !string.IsNullOrEmpty(voiceMail)), false);
                            EnableAction(identifiedSession, CommandCodes.LastConversationListen, !string.IsNullOrEmpty(recordingFile), false);
                            EnableAction(identifiedSession, CommandCodes.VoiceHangup, false);

                            // Supervisors keep their recording buttons as they are; other agents
                            // lose VoiceRecord, and their forbid/suspend toggles are recomputed,
                            // with the checked state following RecordingForbidden.
                            if ((agent.Roles & ClientRoles.Supervisor) != ClientRoles.Supervisor)
                            {
                                EnableAction(identifiedSession, CommandCodes.VoiceRecord, false, false);
                                EnableAction(identifiedSession, CommandCodes.ForbidRecording, RecordingForbiddenAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Cancelled);
                                EnableAction(identifiedSession, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Suspended);
                            }
                        }
                    }
                    // Availability is re-sent even when no contact was identified.
                    SetAvailableVoice(identifiedSession, agent, agent.AvailableVoice);

                    if (cInfo != null)
                    {
                        bool userCloseAllowed, userExtendAllowed, recordNotAvailable;
                        PostWrapupOption postWrapupOption;
                        // ComputeWrapupTime returns milliseconds or null; the out flags feed both
                        // scheduling branches below.
                        int? wrapupTime = ComputeWrapupTime(agent, cInfo, out userCloseAllowed, out userExtendAllowed, out recordNotAvailable, out postWrapupOption);

                        // Any pending wrap-up close is cancelled before a new one is set up, so
                        // two closes cannot be pending at once.
                        HandleWrapupCloseCancel(identifiedSession);
                        if (wrapupTime.HasValue)
                        {
                            int? realTime = wrapupTime;
                            // 200 is the cut-off in milliseconds: for example, 30000 shows a
                            // 30-second countdown and is scheduled, while 150 closes at once
                            // through the delayed path.
                            int time = 200;
                            if (realTime > time)
                            {
                                // Extend is offered only when recordNotAvailable is true, and the
                                // same flag is stored with the progress start.
                                EnableActionIfChanged(identifiedSession, CommandCodes.Extend, recordNotAvailable);

                                // The progress runs from 0 to wrapupTime/1000 seconds; the integer
                                // cast truncates, so 2500 ms shows as 2 seconds.
                                identifiedSession.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), "Wrapup is ending", 0, (int)(wrapupTime.Value / 1000d), "sec"));
                                cInfo.SetProgressStart("Wrapup is ending", (int)(wrapupTime.Value / 1000d), "sec", recordNotAvailable);
                                WrapupClose(identifiedSession, cInfo, userCloseAllowed, userExtendAllowed, wrapupTime.Value, postWrapupOption);
                            }
                            else
                            {
                                // A very short wrap-up flags DelayedWrapupClose and calls the
                                // close handler directly, with its arguments packed in an object
                                // array.
                                agent.DelayedWrapupClose = true;
                                HandleWrapupClose(new object[] { identifiedSession, cInfo, userCloseAllowed, userExtendAllowed, postWrapupOption });
                            }
                        }
                    }
                }
                finally
                { 
                        // Released before supervisors are notified, so their refresh sees the
                        // final contact state.
                        identifiedSession.ReleaseEvents(); 
                }

                // Only sessions that have this agent selected get the listen and record refresh,
                // and only when the contact entered 'D' in this call.
                if (notifStatePlay)
                    NotifySelectingSups(agent, cInfo, SupNotificationType.VoiceListen | SupNotificationType.VoiceRecord);

                // Failure to build the client state is logged and does not reach the dispatcher.
                try { GenerateClientStateEvent(identifiedSession, agent); } catch (Exception ex) { BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp)); }
            }
        }

        /// <summary>
        /// Refreshes the listen, record or view-screen buttons of each session whose agent has
        /// SpiedState's agent selected, once for each flag set in notificationType.
        /// </summary>
        private void NotifySelectingSups(AgentStateMachine SpiedState, ContactInfo cInfo, SupNotificationType notificationType)
        {
            // When no supervisor has this agent selected, nothing is done.
            if (SpiedState.SupervisorsSelecting > 0)
            {
                IHttpSession[] sessions;
                // Sessions are copied under the lock so the handlers below run without holding it.
                lock (m_IdentifiedSessions)
                {
                    sessions = new IHttpSession[m_IdentifiedSessions.Count];
                    m_IdentifiedSessions.Values.CopyTo(sessions, 0);
                }
                foreach (IHttpSession session in sessions)
                {
                    try
                    {
                        // A session matches when its agent's SupervisionSelectedAgentId equals the
                        // watched agent's ID; an exception in one session is swallowed so the
                        // others are still refreshed.
                        if (session != null && session.ContainsKey("agent") && ((AgentStateMachine)session["agent"]).SupervisionSelectedAgentId == SpiedState.AgentID)
                        {
                            // Flags are tested one by one, so VoiceListen | VoiceRecord runs both
                            // refreshes.
                            if ((notificationType & SupNotificationType.VoiceListen) == SupNotificationType.VoiceListen)
                                HandleVoiceListenEnableState(session);
                            if ((notificationType & SupNotificationType.VoiceRecord) == SupNotificationType.VoiceRecord)
                                HandleVoiceRecordEnableState(session);
                            if ((notificationType & SupNotificationType.ViewScreen) == SupNotificationType.ViewScreen)
                                HandleViewScreenEnableState(session);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Starts a screen view: it counts one more viewer on the session named in parameters and
        /// marks the agent of itemId's session as being viewed.
        /// </summary>
        public void OnViewScreenStart(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                IHttpSession session;
                // parameters must be a string key into m_IdentifiedSessions; anything else leaves
                // supervisor null.
                string supervisor = parameters as string;
                BaseApplication.Monitoring.Log(string.Format("@@ViewScreenStart handling (Supervisor={0})", itemId), nameof(ClientApp));
                AgentStateMachine supervisorAgent = null;
                lock (m_IdentifiedSessions)
                {
                    IHttpSession supervisorSession;
                    if (m_IdentifiedSessions.TryGetValue(supervisor, out supervisorSession) && supervisorSession != null && supervisorSession.ContainsKey("agent"))
                        supervisorAgent = supervisorSession["agent"] as AgentStateMachine;
                    m_IdentifiedSessions.TryGetValue(itemId, out session);
                }
                if (supervisorAgent != null)
                {
                    // Interlocked keeps the counter right when several viewing events arrive on
                    // different threads; sessions selecting that agent are then told.
                    Interlocked.Increment(ref supervisorAgent.SupervisorsViewing);
                    NotifySelectingSups(supervisorAgent, null, SupNotificationType.ViewScreen);
                }
                // If the itemId session or its agent is missing, only a log line is written.
                if (session != null && session.ContainsKey("agent"))
                {
                    AgentStateMachine agent = session["agent"] as AgentStateMachine;
                    if (agent != null)
                        agent.SupervisionViewing = true;
                    HandleViewScreenEnableState(session);
                }
                else
                    BaseApplication.Monitoring.Log(string.Format("@@ViewScreenStart: could not retrieve Supervisor session", itemId), nameof(ClientApp));
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp));
            }
        }
        /// <summary>
        /// Ends a screen view, undoing OnViewScreenStart, and also sends stop events to both sides.
        /// </summary>
        public void OnViewScreenStop(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                // The other party's key is read from the dispatcher item "@@ViewedAgent" here, not
                // from parameters.
                string supervisor = m_Dispatcher.GetItemData(itemType, itemId, "@@ViewedAgent") as string;
                BaseApplication.Monitoring.Log(string.Format("@@ViewScreenStop handling (Supervisor={0}, Agent={1})", itemId, supervisor), nameof(ClientApp));
                IHttpSession session, supervisorSession;
                AgentStateMachine supervisorAgent = null;
                lock (m_IdentifiedSessions)
                {
                    if (m_IdentifiedSessions.TryGetValue(supervisor, out supervisorSession) && supervisorSession != null && supervisorSession.ContainsKey("agent"))
                        supervisorAgent = supervisorSession["agent"] as AgentStateMachine;
                    m_IdentifiedSessions.TryGetValue(itemId, out session);
                }
                if (supervisorAgent != null)
                {
                    // Mirrors the increment in OnViewScreenStart; if the start event never reached
                    // this handler, the counter can go below zero.
                    Interlocked.Decrement(ref supervisorAgent.SupervisorsViewing);
                    NotifySelectingSups(supervisorAgent, null, SupNotificationType.ViewScreen);
                }
                if (session != null && session.ContainsKey("agent"))
                {
                    AgentStateMachine agent = session["agent"] as AgentStateMachine;
                    if (agent != null)
                        agent.SupervisionViewing = false;
                    // Watch(false, ...) tells the itemId session that watching has ended, before
                    // its view-screen button is refreshed.
                    session.AddEvent(new Watch(false, null, null));
                    HandleViewScreenEnableState(session);
                }
                else
                    BaseApplication.Monitoring.Log(string.Format("@@ViewScreenStop: could not retrieve Supervisor session", itemId), nameof(ClientApp));

                // The other session is told too, even when its agent could not be read.
                if (supervisorSession != null)
                    supervisorSession.AddEvent(new ViewServerOperation(itemId, false, null, null));
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp));
            }
        }
        /// <summary>
        /// Starts live listening: it counts one more listener on the session keyed by parameters[1]
        /// and marks the itemId agent as being listened to.
        /// </summary>
        public void OnMonitorStart(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                IHttpSession session, supervisorSession;
                // parameters must be an object array with a string at index 1; otherwise the
                // exception is caught and logged below.
                string supervisor = (parameters as object[])[1] as string;
                lock (m_IdentifiedSessions)
                {
                    if (m_IdentifiedSessions.TryGetValue(supervisor, out supervisorSession))
                    {
                        AgentStateMachine supervisorAgent = supervisorSession["agent"] as AgentStateMachine;
                        if (supervisorAgent != null)
                            Interlocked.Increment(ref supervisorAgent.SupervisorsListening);
                    }
                    m_IdentifiedSessions.TryGetValue(itemId, out session);
                }
                // A missing itemId session is skipped without a log line, unlike the view-screen
                // handlers.
                if (session != null)
                {
                    AgentStateMachine agent = session["agent"] as AgentStateMachine;
                    if (agent != null)
                        agent.SupervisionVoiceListening = true;
                    HandleVoiceListenEnableState(session);
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp));
            }
        }
        public void OnMonitorEnd(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                string spiedId = m_Dispatcher.GetItemData(itemType, itemId, "@@MonitoredAgent") as string;
                // With no key stored, the handler returns before any counter or flag is changed.
                if (string.IsNullOrEmpty(spiedId))
                    return;
                IHttpSession session;
                lock (m_IdentifiedSessions)
                {
                    IHttpSession supervisorSession;
                    if (m_IdentifiedSessions.TryGetValue(spiedId, out supervisorSession))
                    {
                        AgentStateMachine supervisorAgent = supervisorSession["agent"] as AgentStateMachine;
                        if (supervisorAgent != null)
                            Interlocked.Decrement(ref supervisorAgent.SupervisorsListening);
                    }
                    m_IdentifiedSessions.TryGetValue(itemId, out session);
                }
                if (session != null)
                {
                    AgentStateMachine agent = session["agent"] as AgentStateMachine;
                    if (agent != null)
                        agent.SupervisionVoiceListening = false;
                    HandleVoiceListenEnableState(session);
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp));
            }
        }
        
        /// <summary>
        /// Turns voice listening off for the itemId session by running the voice-listen action with
        /// an empty argument list.
        /// </summary>
        public void OnDisableVoiceListen(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                // Unlike the other handlers, the action runs while the m_IdentifiedSessions lock
                // is still held.
                lock (m_IdentifiedSessions)
                {
                    IHttpSession session;
                    if (m_IdentifiedSessions.TryGetValue(itemId, out session))
                        ProcessActionVoiceListen(session, null, new string[0]);
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp));
            }
        }
        /// <summary>
        /// Marks a contact as recording in every session whose agent holds that contact, then
        /// refreshes its recording buttons and tells its client.
        /// </summary>
        public void OnRecordingStart(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                // The whole session map is scanned, because the contact ID alone does not say
                // which agents hold it.
                IHttpSession[] sessions;
                lock (m_IdentifiedSessions)
                {
                    sessions = new IHttpSession[m_IdentifiedSessions.Count];
                    m_IdentifiedSessions.Values.CopyTo(sessions, 0);
                }
                foreach (IHttpSession session in sessions)
                {
                    AgentStateMachine agent = session["agent"] as AgentStateMachine;
                    ContactInfo cInfo = null;
                    // Find runs only on agents that exist, and every session holding the contact
                    // is updated.
                    if (agent != null && (cInfo = agent.Contacts.Find(itemId)) != null)
                    {
                        cInfo.IsRecording = true;
                        EnableAction(session, CommandCodes.VoiceRecord, AgentRecordingAllowed(cInfo, agent), AgentRecordingFeedback(cInfo, agent));
                        EnableAction(session, CommandCodes.ForbidRecording, RecordingForbiddenAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Cancelled);
                        EnableAction(session, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Suspended);

                        // Supervisors who have this agent selected are told of the recording
                        // change.
                        NotifySelectingSups(agent, cInfo, SupNotificationType.VoiceRecord);

                        // parameters is expected as a string array of file name then maximum; with
                        // fewer than two items the event carries a null file and 0.
                        string[] parms = parameters as string[];
                        string file = null;
                        int max = 0;
                        if (parms != null && parms.Length >= 2)
                        {
                            file = parms[0];
                            // A maximum that does not parse stays 0; for example, {"call.wav",
                            // "120"} gives 120.
                            int.TryParse(parms[1], out max);
                        }
                        session.AddEvent(new ContactRecordingStateEvent(cInfo.Id, true, cInfo.RecordingForbidden == RecordingAuthorizationMode.Suspended, cInfo.RecordingForbidden == RecordingAuthorizationMode.Cancelled, file, max));
                    }
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp));
            }
        }
        /// <summary>
        /// Mirrors OnRecordingStart: it clears the recording flag and refreshes the same buttons
        /// and supervisors.
        /// </summary>
        public void OnRecordingStop(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                IHttpSession[] sessions;
                lock (m_IdentifiedSessions)
                {
                    sessions = new IHttpSession[m_IdentifiedSessions.Count];
                    m_IdentifiedSessions.Values.CopyTo(sessions, 0);
                }
                foreach (IHttpSession session in sessions)
                {
                    AgentStateMachine agent = session["agent"] as AgentStateMachine;
                    ContactInfo cInfo = null;
                    if (agent != null && (cInfo = agent.Contacts.Find(itemId)) != null)
                    {
                        cInfo.IsRecording = false;
                        EnableAction(session, CommandCodes.VoiceRecord, AgentRecordingAllowed(cInfo, agent), AgentRecordingFeedback(cInfo, agent));
                        EnableAction(session, CommandCodes.ForbidRecording, RecordingForbiddenAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Cancelled);
                        EnableAction(session, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Suspended);

                        NotifySelectingSups(agent, cInfo, SupNotificationType.VoiceRecord);

                        // The stop event carries an empty file name and 0 instead of values from
                        // parameters.
                        session.AddEvent(new ContactRecordingStateEvent(cInfo.Id, false, cInfo.RecordingForbidden == RecordingAuthorizationMode.Suspended, cInfo.RecordingForbidden == RecordingAuthorizationMode.Cancelled, "", 0));
                    }
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex.ToString(), nameof(ClientApp));
            }
        }

        /// <summary>
        /// Runs when a consultation call rings at the agent: it puts the contact into 'A' and
        /// leaves only hang-up among the call buttons.
        /// </summary>
        private void OnConsultedAlerting(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {       
            IHttpSession identifiedSession;
            AgentStateMachine agent;
            ContactInfo cInfo;
            bool? showAlertingDialog = null;
            // showAlertingDialog stays null when the setting is absent or not a valid boolean, so
            // the contact gets three states rather than two.
            if ( base.Settings["showAlertingDialog"] != null)
            {
                bool b;
                if (bool.TryParse(base.Settings["showAlertingDialog"], out b))
                {
                    showAlertingDialog = b; 
                }
            }
        
            string type;
            // 'V' is passed as the type here, where the disconnect handler passes ' '.
            IdentifyContactEvent(itemId, parameters, 'V', out identifiedSession, out agent, out cInfo, out type);

            if (identifiedSession != null && agent != null)
            {
                if (cInfo != null)
                {
                    Phone phone = agent.AdminPhone as Phone;
                    // Auto-answer with no delay forces the dialog off and the delay to 0;
                    // otherwise the setting decides, and a positive delay such as 5 is copied as
                    // it is.
                    if (phone != null && phone.AutoAnswer &&  phone.AutoAnswerDelay <=0)
                    {
                        cInfo.ShowAlertingDialog = false;
                        cInfo.AutoAnswerDelay = 0;
                    }
                    else
                    {
                        cInfo.ShowAlertingDialog = showAlertingDialog;
                        if ( phone != null && phone.AutoAnswer )      
                            cInfo.AutoAnswerDelay = (phone.AutoAnswerDelay <= 0 ) ? 0 : phone.AutoAnswerDelay;
                    }

                    // ConsultedBy is set to this agent's own ID; the disconnect handler checks
                    // this field when it decides whether consultation is allowed.
                    cInfo.ConsultedBy = agent.AgentID;
                    ReadContactData(agent, cInfo, identifiedSession);
                    // The state event is sent only when the state actually changes, so a repeated
                    // alert sends nothing.
                    if (cInfo.State != 'A')
                    {
                        cInfo.State = 'A';
                        identifiedSession.AddEvent(new ContactStateEvent(cInfo));
                    }
                    // The contact is marked as not a real contact after its data is read.
                    cInfo.RealContact = false;
                }

                // Every call-start and in-call action is disabled while the consultation rings.
                EnableAction(identifiedSession, CommandCodes.VoiceNewCall, false);
                EnableAction(identifiedSession, CommandCodes.VoicePersonalCall, false);
                EnableAction(identifiedSession, CommandCodes.VoiceTrialCall, false);
                EnableAction(identifiedSession, CommandCodes.VoiceConsultationCall, false);

                EnableActionIfChanged(identifiedSession, CommandCodes.VoiceRebootCall, false);
                EnableActionIfChanged(identifiedSession, CommandCodes.VoiceReconnectCall, false);

                EnableAction(identifiedSession, CommandCodes.VoiceHold, false);
                EnableAction(identifiedSession, CommandCodes.VoiceRetrieve, false);
                EnableAction(identifiedSession, CommandCodes.VoiceTransfer, false);
                EnableAction(identifiedSession, CommandCodes.VoiceConference, false);
                EnableAction(identifiedSession, CommandCodes.ExternalSpy, false);
                EnableAction(identifiedSession, CommandCodes.VoiceForward, false);
                EnableAction(identifiedSession, CommandCodes.VoicemailListen, false);
                EnableAction(identifiedSession, CommandCodes.LastConversationListen, false);

                // Hang-up is the only voice action left on.
                EnableAction(identifiedSession, CommandCodes.VoiceHangup, true);
                if ((agent.Roles & ClientRoles.Supervisor) != ClientRoles.Supervisor)
                {
                    EnableAction(identifiedSession, CommandCodes.VoiceRecord, false, false);
                    // Like the disconnect path, the recording toggles are refreshed only when the
                    // contact was found.
                    if (cInfo != null)
                    {
                        EnableAction(identifiedSession, CommandCodes.ForbidRecording, RecordingForbiddenAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Cancelled);
                        EnableAction(identifiedSession, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(cInfo, agent), cInfo.RecordingForbidden == RecordingAuthorizationMode.Suspended);
                    }
                }
                // Availability is re-sent at the end, as in the disconnect handler.
                SetAvailableVoice(identifiedSession, agent, agent.AvailableVoice);
            }
        }
    }
}
