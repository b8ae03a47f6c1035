/*
 * Voice-call event handlers for the client application. They react to dispatcher events for
 * alerting, announcing, conference changes, consultation start and stop, connection, and playback
 * of recordings. Each handler resolves the session, agent and contact from the event, updates
 * flags on the ContactInfo, queues state events, and enables or disables command codes in the
 * agent's session. The popupOnConnection setting switches alerting and announcing between an
 * offered-contact flow and direct activation. Alerting and announcing mark the contact 'A' with
 * RealContact false, and connection later marks it 'C' with RealContact true. Flags set here, such
 * as IsConsulting, IsConference and ConsultedBy, are read again by the other handlers when they
 * compute which actions to enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, AgentExtensions.IAgentExtensionRegistrar
	{
        #region Alerting
        /// <summary>
        /// Handles a ringing voice call. In popup mode with no contact found, it sends a temporary
        /// offered contact instead of activating a real one. Both paths then disable call-control
        /// actions and refresh voice availability.
        /// </summary>
        void OnAlerting(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            IHttpSession session;
            AgentStateMachine agent;
            ContactInfo contact;
            bool newCallAsOffered = false;
            bool? showAlertingDialog = null;

			// If popupOnConnection is missing, or present but not a valid bool, newCallAsOffered
			// ends up false. For example, "True" gives true, while "yes" or an absent key gives
			// false.
			if (Settings["popupOnConnection"] != null && !Boolean.TryParse(Settings["popupOnConnection"], out newCallAsOffered))
			{
				newCallAsOffered = false;
			}

			// showAlertingDialog stays null unless the setting parses. This lets contacts below
			// receive an explicit true, an explicit false, or no preference.
			if(Settings["showAlertingDialog"] != null)
            {
                bool showAlertingDialogValue;
                if(bool.TryParse(Settings["showAlertingDialog"], out showAlertingDialogValue))
                {
                    showAlertingDialog = showAlertingDialogValue;
                }
            }

            string dirn;
            // The char argument differs by mode: ' ' in popup mode and 'V' otherwise. The out
            // values decide everything below, and a null session or agent makes the whole handler
            // a no-op.
            IdentifyContactEvent(itemId, parameters, newCallAsOffered ? ' ' : 'V', out session, out agent, out contact, out dirn);
            if (session != null && agent != null)
            {
                bool ringTone = false;

                if (contact != null)
                {                    
                    Phone phoneData = agent.AdminPhone as Phone;

                    // Auto-answer with a delay of zero or less means an immediate answer, so the
                    // dialog is suppressed and the delay pinned to 0. Otherwise the configured
                    // dialog preference applies. The delay is only written when AutoAnswer is on,
                    // and since non-positive delays were handled above, it is then the phone's own
                    // positive value. For example, AutoAnswer with delay 5 gives AutoAnswerDelay
                    // 5. With AutoAnswer off, AutoAnswerDelay is left unchanged.
                    if (phoneData != null && phoneData.AutoAnswer && phoneData.AutoAnswerDelay <= 0)
                    {
                        contact.ShowAlertingDialog = false;
                        contact.AutoAnswerDelay = 0;
                    }
                    else
                    {
                        contact.ShowAlertingDialog = showAlertingDialog;
                        if (phoneData != null && phoneData.AutoAnswer)
                        {
                            contact.AutoAnswerDelay = phoneData.AutoAnswerDelay <= 0 ? 0 : phoneData.AutoAnswerDelay;
                        }
                    }

                    // Contact data is read before the state change so that the ContactStateEvent
                    // queued below carries it.
                    ReadContactData(agent, contact, session);

                    // The event is only queued on an actual transition to 'A', so repeated
                    // alerting does not send duplicate state events.
                    if (contact.State != 'A')
                    {
                        contact.State = 'A';
                        session.AddEvent(new ContactStateEvent(contact));
                    }

                    // RealContact stays false until OnVoiceConnected sets it to true.
                    contact.RealContact = false;

                    // In popup mode the active agent is not set while ringing. OnVoiceConnected
                    // sets it once the call is answered.
                    if (!newCallAsOffered)
                    {
                        SetActiveAgentAndCheckQualifActionState(contact.Id, agent.AgentID);
                    }
                }
                else if (newCallAsOffered)
                {
                    // The terminated DN comes from the parameters: a plain string, the first
                    // element of a string array, or the first element of an object array if it is
                    // a string. Any other shape leaves it null.
                    string terminatedDN = null;
                    if (parameters is string)
                    {
                        terminatedDN = parameters as string;
                    }
                    else if((parameters is string[]))
                    {
                        terminatedDN = (parameters as string[])[0];
                    }
                    else if ((parameters is object[]))
                    {
                        terminatedDN = (parameters as object[])[0] as string;
                    }
                    Phone phoneData = agent.AdminPhone as Phone;

                    // This temporary contact is only used to build the offer. Its auto-answer
                    // fields follow the same delay rules as above. When there is no phone data or
                    // auto-answer is off, they become a forced dialog and a delay of -1.
                    ContactInfo tmpContact = new ContactInfo('V', terminatedDN);
                    if (phoneData != null)
                    {
                        if (phoneData.AutoAnswer)
                        {
                            if (phoneData.AutoAnswerDelay <= 0)
                            {
                                tmpContact.ShowAlertingDialog = false;
                                tmpContact.AutoAnswerDelay = 0;
                            }
                            else
                            {
                                tmpContact.ShowAlertingDialog = showAlertingDialog;
                                tmpContact.AutoAnswerDelay = phoneData.AutoAnswerDelay;
                            }
                        }
                        else
                        {
                            tmpContact.ShowAlertingDialog = true;
                            tmpContact.AutoAnswerDelay = -1;
                        }
                    }
                    else
                    {
                        tmpContact.ShowAlertingDialog = true;
                        tmpContact.AutoAnswerDelay = -1;
                    }

                    // ringTone records that hangup was already enabled for the offered call, so
                    // the generic hangup enable further down is skipped.
                    ringTone = true;

                    EnableAction(session, CommandCodes.VoiceHangup, true);
                    SendContactOffered(agent, tmpContact, session);
                }
                
                // While a call is alerting, actions that start, hold, transfer, join or forward
                // calls are all turned off. Only hangup stays available.
                EnableAction(session, CommandCodes.VoiceNewCall,                false);
                EnableAction(session, CommandCodes.VoicePersonalCall,           false);
                EnableAction(session, CommandCodes.VoiceTrialCall,              false);
                EnableActionIfChanged(session, CommandCodes.VoiceRebootCall,    false);
				EnableActionIfChanged(session, CommandCodes.VoiceReconnectCall, false);
				EnableAction(session, CommandCodes.VoiceHold,                   false);
                EnableAction(session, CommandCodes.VoiceRetrieve,               false);
                EnableAction(session, CommandCodes.VoiceTransfer,               false);
                EnableAction(session, CommandCodes.VoiceConference,             false);
                EnableAction(session, CommandCodes.ExternalSpy,                 false);
                EnableAction(session, CommandCodes.VoiceForward,                false);
                EnableAction(session, CommandCodes.VoicemailListen,             false);
                EnableAction(session, CommandCodes.LastConversationListen, false);
                if (!ringTone)
                {
                    EnableAction(session, CommandCodes.VoiceHangup,             true);
                }
                

                // Only agents who are not supervisors get recording controls; without a contact
                // the recording toggles are off.
                if((agent.Roles & ClientRoles.Supervisor) != ClientRoles.Supervisor)
                {
                    EnableAction(session, CommandCodes.VoiceRecord,        false, false);
                    EnableAction(session, CommandCodes.ForbidRecording,    contact != null && RecordingForbiddenAllowed(contact, agent), contact != null && contact.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
                    EnableAction(session, CommandCodes.SuspendRecording,   contact != null && RecordingSuspendedAllowed(contact, agent), contact != null && contact.RecordingForbidden == RecordingAuthorizationMode.Suspended);
                }

                // The agent's current voice availability is re-sent so the session matches the new
                // call state.
                SetAvailableVoice(session, agent, agent.AvailableVoice);
            }
        }

        /// <summary>
        /// Counterpart of OnAlerting for announced calls. It only acts when popupOnConnection
        /// parses to true, and it does nothing otherwise. Unlike the alerting path, it sets the
        /// active agent immediately, does not touch auto-answer fields, and always enables hangup.
        /// </summary>
        void OnAnnouncing(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            IHttpSession session;
            AgentStateMachine agent;
            ContactInfo contact;
            bool newCallAsOffered = false;

            if (Settings["popupOnConnection"] != null && !Boolean.TryParse(Settings["popupOnConnection"], out newCallAsOffered))
            {
                newCallAsOffered = false;
            }

            if (newCallAsOffered)
            {
                string dirn;
                // This always passes 'V', unlike OnAlerting, which passes ' ' in popup mode.
                IdentifyContactEvent(itemId, parameters, 'V', out session, out agent, out contact, out dirn);
                if (session != null && agent != null)
                {
                    if (contact != null)
                    {
                        ReadContactData(agent, contact, session);

                        // As in OnAlerting, a state event is only queued when the state actually
                        // changes to 'A'.
                        if (contact.State != 'A')
                        {
                            contact.State = 'A';
                            session.AddEvent(new ContactStateEvent(contact));
                        }

                        contact.RealContact = false;
                        SetActiveAgentAndCheckQualifActionState(contact.Id, agent.AgentID);

                    }

                    EnableAction(session, CommandCodes.VoiceNewCall, false);
                    EnableAction(session, CommandCodes.VoicePersonalCall, false);
                    EnableAction(session, CommandCodes.VoiceTrialCall, false);
                    EnableActionIfChanged(session, CommandCodes.VoiceRebootCall, false);
                    EnableActionIfChanged(session, CommandCodes.VoiceReconnectCall, false);
                    EnableAction(session, CommandCodes.VoiceHold, false);
                    EnableAction(session, CommandCodes.VoiceRetrieve, false);
                    EnableAction(session, CommandCodes.VoiceTransfer, false);
                    EnableAction(session, CommandCodes.VoiceConference, false);
                    EnableAction(session, CommandCodes.ExternalSpy, false);
                    EnableAction(session, CommandCodes.VoiceForward, false);
                    EnableAction(session, CommandCodes.VoicemailListen, false);
                    EnableAction(session, CommandCodes.LastConversationListen, false);
                    EnableAction(session, CommandCodes.VoiceHangup, true);

                    if ((agent.Roles & ClientRoles.Supervisor) != ClientRoles.Supervisor)
                    {
                        EnableAction(session, CommandCodes.VoiceRecord, false, false);
                        EnableAction(session, CommandCodes.ForbidRecording, contact != null && RecordingForbiddenAllowed(contact, agent), contact != null && contact.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
                        EnableAction(session, CommandCodes.SuspendRecording, contact != null && RecordingSuspendedAllowed(contact, agent), contact != null && contact.RecordingForbidden == RecordingAuthorizationMode.Suspended);
                    }

                    SetAvailableVoice(session, agent, agent.AvailableVoice);
                }
            }
        }
		#endregion

		#region Conference
		/// <summary>
		/// Records whether the contact is in a conference. When the conference ends on the agent's
		/// active contact, it re-enables the single-call controls. Exceptions, including a missing
		/// or non-bool second parameter, are logged rather than propagated.
		/// </summary>
		void OnVoiceConference(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
			IHttpSession session;
			AgentStateMachine agent;
			ContactInfo contact;

            try
            {
                string dn;
                IdentifyContactEvent(itemId, parameters, 'V', out session, out agent, out contact, out dn);
                if (contact != null && agent != null)
                {
                    // The conference flag is read from index 1 of the object-array parameters. A
                    // null or wrongly shaped array throws into the catch below.
                    bool isConference = (bool)(parameters as object[])[1];

                    contact.IsConference = isConference;
                    // itemId is added to ConferenceMembers at most once, so repeated conference
                    // events do not duplicate members.
                    if (isConference && !contact.ConferenceMembers.Contains(itemId))
                    {
                        contact.ConferenceMembers.Add(itemId);
                    }

                    // Nothing is re-enabled while the conference is still on. Controls return only
                    // after it ends, and only when this contact is the agent's active one.
                    if (!contact.IsConference)
                    {
                        if (agent.ActiveContactId == contact.Id)
                        {
                            // New and consultation calls are allowed either when
                            // AllowConsultInConference is set, or when the contact is neither
                            // consulting nor being consulted. For example, with
                            // AllowConsultInConference false and ConsultedBy "a2", both stay
                            // disabled.
                            EnableAction(session, CommandCodes.VoiceNewCall, agent.AllowConsultInConference || (!contact.IsConsulting && contact.ConsultedBy == null));
                            EnableAction(session, CommandCodes.VoicePersonalCall, false);
                            EnableAction(session, CommandCodes.VoiceTrialCall, false);
                            EnableAction(session, CommandCodes.VoiceConsultationCall, agent.AllowConsultInConference || (!contact.IsConsulting && contact.ConsultedBy == null));
                            EnableActionIfChanged(session, CommandCodes.VoiceRebootCall, false);
                            EnableActionIfChanged(session, CommandCodes.VoiceReconnectCall, false);
                            EnableAction(session, CommandCodes.VoiceHold, true);
                            EnableAction(session, CommandCodes.VoiceRetrieve, true);
                            EnableAction(session, CommandCodes.VoiceConference, true);
                            EnableAction(session, CommandCodes.ExternalSpy, true);
                            EnableAction(session, CommandCodes.VoiceForward, true);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Monitoring.Log(ex.ToString(), MonitoringLevel.Error);
            }
		}
        #endregion

        #region Consultation

        /// <summary>
        /// Marks the contact as consulting and disables every way to start another call.
        /// OnConsultationStop clears the flag, and OnVoiceConference and OnVoiceConnected read it
        /// when gating new calls.
        /// </summary>
        void OnConsultationStart(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            IHttpSession session;
            AgentStateMachine agent;
            ContactInfo contact;

            try
            {
                string dn;
                IdentifyContactEvent(itemId, parameters, 'V', out session, out agent, out contact, out dn);
                if (contact != null && agent != null)
                {
                    contact.IsConsulting = true;

                    EnableAction(session, CommandCodes.VoiceNewCall, false);
                    EnableAction(session, CommandCodes.VoicePersonalCall, false);
                    EnableAction(session, CommandCodes.VoiceTrialCall, false);
                    EnableAction(session, CommandCodes.VoiceConsultationCall, false);
                    EnableActionIfChanged(session, CommandCodes.VoiceRebootCall, false);
                    EnableActionIfChanged(session, CommandCodes.VoiceReconnectCall, false);
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Clears IsConsulting and restores new-call and consultation actions. Reboot and reconnect
        /// are re-evaluated from the contact's state and attempt limits.
        /// </summary>
        void OnConsultationStop(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            IHttpSession session;
            AgentStateMachine agent;
            ContactInfo contact;

            try
            {
                string dn;
                IdentifyContactEvent(itemId, parameters, 'V', out session, out agent, out contact, out dn);
                if (contact != null && agent != null)
                {
                    contact.IsConsulting = false;
                    EnableAction(session, CommandCodes.VoiceNewCall, true);
                    EnableAction(session, CommandCodes.VoicePersonalCall, false);
                    EnableAction(session, CommandCodes.VoiceTrialCall, false); 
                    EnableAction(session, CommandCodes.VoiceConsultationCall, true);
                    // Reboot requires all of the following: state 'D', or state 'P' with a
                    // RebootedId; a non-empty ActivityId; and InitialDirection "O". When
                    // RestrictRebootToMaxAttempts is set, it additionally needs MaxAttempts above
                    // 0 and either no MinCBDate or no LastQualification. For example, state 'D'
                    // with activity "x", direction "O", the restriction on and MaxAttempts 0 gives
                    // false.
                    EnableActionIfChanged(session, CommandCodes.VoiceRebootCall, (contact.State == 'D' || (contact.State == 'P' && !string.IsNullOrEmpty(contact.RebootedId))) && !string.IsNullOrEmpty(contact.ActivityId) && contact.InitialDirection == "O" && (agent.RestrictRebootToMaxAttempts ? (contact.MaxAttempts > 0 && (contact.MinCBDate == DateTime.MinValue || contact.LastQualification == null)) : true));
                    // Reconnect uses the same attempt rule under its own restriction flag. It only
                    // requires state 'D' and an ActivityId, with no direction check.
                    EnableActionIfChanged(session, CommandCodes.VoiceReconnectCall, contact.State == 'D' && !string.IsNullOrEmpty(contact.ActivityId) && (agent.RestrictReconnectToMaxAttempts ? (contact.MaxAttempts > 0 && (contact.MinCBDate == DateTime.MinValue || contact.LastQualification == null)) : true));
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), MonitoringLevel.Error);
            }
        }
		#endregion

		#region Connected
		/// <summary>
		/// Handles a voice call becoming connected. It withdraws any pending offer, marks the
		/// contact 'C', starts automatic or supervisor recording and listening, puts the agent's
		/// other voice calls on hold, and sets the full in-call action set. Supervisors are
		/// notified only when the state actually changed.
		/// </summary>
		void OnVoiceConnected(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            Monitoring.Log("OnVoiceConnected " + itemId, "ClientApp");        
            IHttpSession session;
            AgentStateMachine agent;
            ContactInfo contact;
            string dn;
            IdentifyContactEvent(itemId, parameters, 'V', out session, out agent, out contact, out dn);
            if (session != null && agent != null)
            {
                // A dn of "-1" triggers a softphone ringback event. This event is queued before
                // the events lock is taken.
                if (dn == "-1")
                {
                    session.AddEvent(new SoftphoneRingbackEvent(true));
                }

                bool stateChanged = false;
                // LockEvents is paired with ReleaseEvents in the finally block, so the lock is
                // released even when a step inside throws.
                session.LockEvents();
                try
                {
                    if (contact != null && agent != null)
                    {
                        if (agent.OfferedContact != null)
                        {
                            try
                            {
                                // Errors while withdrawing the offered contact are swallowed so
                                // that handling of the connected call continues.
                                SendContactWithdrawn(agent, session);
                            }
                            catch { }
                        }

                        // If this agent was the consulting party, the link is cleared so that
                        // consultation-based restrictions no longer apply to the connected call.
                        if (contact.ConsultedBy != null && contact.ConsultedBy == agent.AgentID)
                        {
                            contact.ConsultedBy = null;
                        }

                        HandleDelayedAutoDialCancel(session);

                        SetActiveAgentAndCheckQualifActionState(contact.Id, agent.AgentID);

                        ReadContactData(agent, contact, session);

                        // System data is only refreshed for inbound ("I") contacts or search-mode
                        // contacts.
                        if (contact.Direction == "I" || contact.IsSearchMode)
                        {
                            UpdateContactSystemData(agent, contact);
                        }

                        // This block runs only on the first transition to 'C'. Recording setup,
                        // including the auto-recording trigger, therefore fires once per
                        // connection, not on every repeated connected event.
                        if (contact.State != 'C')
                        {
                            contact.State = 'C';
                            stateChanged = true;
                            session.AddEvent(new ContactStateEvent(contact));


                            string autoRecordingString = this.m_Settings["AutoRecording"];

                            // When the active role includes the supervisor flag, the contact type
                            // is set to "L", which also makes the auto-recording check below skip
                            // this contact. Other agents read the dispatcher's @@IsRecording flag,
                            // and failures of that read are ignored.
                            if((agent.ActiveRole & ClientRoles.Supervisor) != 0)
                            {
                                contact.ContactType = "L"; // Do not record
                            }
                            else 
                            {
                                try
                                {
                                    object isRec = this.m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contact.Id, "@@IsRecording");
                                    if(isRec != null)
                                    {
                                        contact.IsRecording = (bool)isRec;
                                    }
                                } catch
                                {

                                }
                            }

                            if (contact.ContactType != "L" && !String.IsNullOrEmpty(autoRecordingString))
                            {
                                // AutoRecording is either "*" for every agent or a comma-separated
                                // list of accounts. Spaces are stripped and the list is wrapped in
                                // commas so that only whole entries match. For example, "a1, b2"
                                // becomes ",a1,b2,", which matches account b2 but not account a.
                                if (autoRecordingString == "*" || ("," + autoRecordingString.Replace(" ", "") + ",").IndexOf("," + agent.Account + ",") >= 0)
                                {
                                    this.m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoStartRecording", contact.Id);
                                }
                            }
                        }

                        //
                        // Once a contact state is changed from idle to connected, others contact are set to OnHold
                        //
                        foreach (var co in agent.Contacts)
                        {
                            // Every other voice contact of the agent that is not already on hold
                            // is put on hold, with one state event per change.
                            if (!co.Id.Equals(contact.Id) && (co.Media == 'V') && !co.OnHold)
                            {
                                co.OnHold = true;
                                session.AddEvent(new ContactStateEvent(co));
                            }
                        }

                        // Contact initiation happens once per contact. The contact item is locked
                        // and @@ContactInitiated is triggered with the contact id and script.
                        if (!contact.Initiated)
						{
							contact.Initiated = true;

                            m_Dispatcher.LockItem(DispatcherItemTypes.Contact, contact.Id);

                            this.m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@ContactInitiated", new object[] { contact.Id, contact.Script});
                        }

                        // This runs on the first real connection, or while the listen-and-record
                        // counter is non-zero. Missing @@Preview or @@DialFromSearch values count
                        // as false.
                        if (!contact.WasConnected || contact.WasConnectedForListenAndRecording != 0)
                        {
                            object[] vals = this.m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contact.Id, "@@Preview", "@@DialFromSearch");
                            bool isPreview = false;
                            bool dialFromSearch = false;
                            if (vals[0] != null)
                            {
                                isPreview = (bool)vals[0];
                            }
                            if (vals[1] != null)
                            {
                                dialFromSearch = (bool)vals[1];
                            }

                            if (!contact.WasConnected)
                            {
                                // Preview or search dials do not set WasConnected, so a later
                                // connected event re-enters this block. A search dial additionally
                                // marks the contact as both dial-from-search and preview.
                                if (!isPreview && !dialFromSearch)
                                {
                                    contact.WasConnected = true;
                                }
                                else if (dialFromSearch)
                                {
                                    contact.IsDialFromSearch = true;
                                    contact.IsPreview = true;
                                }
                            }

                            if (contact.WasConnectedForListenAndRecording != 0)
                            {
                                // A negative counter with no activity yet is raised to 2. Real
                                // connections then count it down, and a negative counter is reset
                                // to 0. For example, -1 without an ActivityId becomes 2 and then
                                // 1, while -1 with an ActivityId becomes 0.
                                if (contact.WasConnectedForListenAndRecording < 0 && String.IsNullOrEmpty(contact.ActivityId))
                                {
                                    // handle case were activity is created late
                                    contact.WasConnectedForListenAndRecording = 2;
                                }

                                //
                                // No need to decrement the form preview or the supervisor will never be able to listen and record
                                //
                                if (!isPreview && !dialFromSearch)
                                {
                                    if (contact.WasConnectedForListenAndRecording > 0)
                                    {
                                        contact.WasConnectedForListenAndRecording--;
                                    }
                                    else
                                    {
                                        contact.WasConnectedForListenAndRecording = 0;
                                    }
                                }

                                //
                                // Supervisors are enrolled for listening when the can start listening
                                // After the first intercontact delay that starts after the connection
                                // After the second intercontact delay (if the activity is not yet created)
                                // After the activity creation (or after the second delay)
                                //

                                lock (m_IdentifiedSessions)
                                {
                                    // Supervisor sessions are scanned under the
                                    // m_IdentifiedSessions lock, skipping the current session and
                                    // any session without an "agent" entry. Supervisors targeting
                                    // this agent start listening unless they are already
                                    // listening, and are asked to record if the agent is among
                                    // their record targets.
                                    foreach (var item in m_IdentifiedSessions.Values)
                                    {
                                        if (item.SessionID != session.SessionID &&
                                            ((IDictionary<string, object>)item).ContainsKey("agent"))
                                        {
                                            AgentStateMachine supState = ((IDictionary<string, object>)item)["agent"] as AgentStateMachine;

                                            if (supState.SupervisionVoiceListenTarget != null &&
                                                supState.SupervisionVoiceListenTarget == agent.AgentID && 
                                                !supState.SupervisionVoiceListening)
                                            {
                                                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, supState.AgentID, "@@VoiceListeningStart", agent.AgentID);
                                            }

                                            if (supState.SupervisionVoiceRecordTargets.Contains(agent.AgentID))
                                            {
                                                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, supState.AgentID, "@@DoStartRecording", contact.Id);
                                            }
                                        }
									}
								}
							}
						}


						contact.RealContact = true;
                    }

                    if (contact != null)
                    {
                    if (contact.OnHold)
                    {
                        contact.OnHold = false;
                        session.AddEvent(new ContactStateEvent(contact));
                    }

                    // New calls follow the same consult rules as in OnVoiceConference, with a
                    // conference now also blocking them. Consultation additionally needs either an
                    // activity or AllowConsultOnPersonalCall. Hold, retrieve, conference, spy and
                    // forward are all disabled during a conference.
                    EnableAction(session, CommandCodes.VoiceNewCall, agent.AllowConsultInConference || (!contact.IsConference && contact.ConsultedBy == null && !contact.IsConsulting));
                    EnableAction(session, CommandCodes.VoicePersonalCall, false);
                    EnableAction(session, CommandCodes.VoiceTrialCall, false);
                    EnableAction(session, CommandCodes.VoiceConsultationCall, (!string.IsNullOrEmpty(contact.ActivityId) ||  agent.AllowConsultOnPersonalCall) && contact.State == 'C'  && (agent.AllowConsultInConference || (!contact.IsConference && contact.ConsultedBy == null && !contact.IsConsulting)));
                    EnableActionIfChanged(session, CommandCodes.VoiceRebootCall, false);
					EnableActionIfChanged(session, CommandCodes.VoiceReconnectCall, false);
					EnableAction(session, CommandCodes.VoiceHold, !contact.IsConference);
                    EnableAction(session, CommandCodes.VoiceRetrieve, !contact.IsConference);
                    EnableAction(session, CommandCodes.VoiceTransfer, true);
                    EnableAction(session, CommandCodes.VoiceConference, !contact.IsConference);
                    EnableAction(session, CommandCodes.ExternalSpy, !contact.IsConference);
                    EnableAction(session, CommandCodes.VoiceForward, !contact.IsConference);
                    EnableAction(session, CommandCodes.VoicemailListen, false);
                    EnableAction(session, CommandCodes.LastConversationListen, false);
                    EnableAction(session, CommandCodes.VoiceHangup, true);

                    if ((agent.Roles & ClientRoles.Supervisor) != ClientRoles.Supervisor)
                    {
                        // For non-supervisors, recording actions are computed from the connected
                        // contact. The second and third arguments carry enablement and the current
                        // forbidden or suspended mode respectively.
                        EnableAction(session, CommandCodes.VoiceRecord, AgentRecordingAllowed(contact, agent), AgentRecordingFeedback(contact, agent));
                        EnableAction(session, CommandCodes.ForbidRecording, RecordingForbiddenAllowed(contact, agent), contact.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
                        EnableAction(session, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(contact, agent), contact.RecordingForbidden == RecordingAuthorizationMode.Suspended);                        
                    }

                    }
                    // Availability for all three media is refreshed even when no contact was
                    // resolved.
                    SetAvailableVoice(session, agent, agent.AvailableVoice);
                    SetAvailableMail(session, agent, agent.AvailableMail);
                    SetAvailableChat(session, agent, agent.AvailableChat);

                    if (contact != null)
                    {
                        // ShowHistory defaults to off when unset. SetQualification stays enabled
                        // unless manual qualification is explicitly disabled.
                        EnableActionIfChanged(session, CommandCodes.ShowHistory, contact.AllowShowHistory ?? false);
                        EnableActionIfChanged(session, CommandCodes.SetQualification, !(contact.DisableManualQualification ?? false));
                    }
                }
                finally
                {
                    session.ReleaseEvents();
                }

                // Supervisor notification happens outside the events lock and only after a real
                // transition to 'C'.
                if (stateChanged)
                {
                    NotifySelectingSups(agent, contact, SupNotificationType.VoiceListen | SupNotificationType.VoiceRecord);
                }
            }
        }
        #endregion

        #region Listening recording
        /// <summary>
        /// Updates the voicemail and last-conversation playback actions when a recording starts or
        /// stops. index 1 of the parameters holds the file name and index 2 holds the bool flag
        /// passed through to EnableAction. The file is compared against the agent's active
        /// contact's voicemail and last recording.
        /// </summary>
        void OnListeningRecording(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            object[] val_params = parameters as object[];
            IHttpSession session;
            AgentStateMachine agent;
            string recordingFile = val_params[1] as string;
            bool isRecording = (bool)val_params[2];

            IdentifyGenericEvent(itemId, out session, out agent);
            if(session != null && agent != null)
            {
                object[] recsData = this.m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, agent.ActiveContactId, "@@Voicemail", "@@LastRecordingFile");
                string vmFile = recsData[0] as string;
                string lastRecFile = recsData[1] as string;
                
                if(lastRecFile != null)
                {
                    // Only the part before the first dot is kept for comparison. For example,
                    // "call.123.wav" becomes "call".
                    lastRecFile = lastRecFile.Split('.')[0];
                }

                // The matching recording's action receives isRecording as its extra state
                // argument. The other action is enabled only if it has something to play and
                // nothing is currently playing. A file matching neither is handled like voicemail.
                if(vmFile == recordingFile)
                {
                    EnableAction(session, CommandCodes.VoicemailListen, true, isRecording);
                    EnableAction(session, CommandCodes.LastConversationListen, !String.IsNullOrEmpty(lastRecFile) && !isRecording);
                } 
                else if (lastRecFile == recordingFile)
                {
                    EnableAction(session, CommandCodes.LastConversationListen, true, isRecording);
                    EnableAction(session, CommandCodes.VoicemailListen, (!String.IsNullOrEmpty(agent.SelectedRecording) || !String.IsNullOrEmpty(vmFile)) && !isRecording);
                } else
                {
                    EnableAction(session, CommandCodes.VoicemailListen, true, isRecording);
                    EnableAction(session, CommandCodes.LastConversationListen, !String.IsNullOrEmpty(lastRecFile) && !isRecording);
                }
            }
        }
        #endregion
    }
}
