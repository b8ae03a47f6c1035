/*
 * Reacts to dispatcher events for a consulted agent's voice leg and for mail and chat contacts
 * connecting and disconnecting, plus agent media availability changes and monitor item removal.
 * Each contact handler first resolves the session, agent state and contact through
 * IdentifyContactEvent and does nothing when session or state is null. Connect handlers move the
 * contact to state 'C', lock its dispatcher item the first time and recompute which client
 * commands are enabled. Disconnect handlers move it to 'D', stamp WrapupStarted and then cancel
 * and reschedule closing of the wrap-up. The voice handlers group their events between LockEvents
 * and ReleaseEvents and notify supervisors only after the release, and only when the contact's
 * state changed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.JScript;

using ZalriRex.ApplicationServer;
using Xml = System.Xml;

//--------------------------------------------------------------------------------------------------------------------
namespace Belnolia.Applications
{
  public partial class ClientApp : ClientBaseApplication, AgentExtensions.IAgentExtensionRegistrar
  {
    #region Dispatcher event handlers

    /// <summary>
    /// Handles the consulted agent's voice leg becoming connected: records this agent in
    /// ConsultedBy, refreshes contact data, moves the contact to 'C', puts the agent's other voice
    /// contacts on hold, starts any automatic or supervisor-requested listening and recording, then
    /// rebuilds the voice command set.
    /// </summary>
    private void OnConsultedVoiceConnected(ZalriRex.Dispatcher.DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
    {
      IHttpSession session;
      AgentStateMachine state;
      ContactInfo contact;
      string hostState;
      // 'V' is the media code passed for this voice event; the disconnect handlers pass ' '
      // instead.
      this.IdentifyContactEvent(itemId, parameters, 'V', out session, out state, out contact, out hostState);

      if (session != null && state != null)
      {
        // Will be true if contact's state changed
        bool changed = false;

        // ReleaseEvents sits in the finally block, so the session's event lock is released even
        // when a step below throws.
        session.LockEvents();
        try
        {
          if (contact != null)
          {
            contact.ConsultedBy = state.AgentID;

            ReadContactData(state, contact, session);

            // System data is refreshed only for inbound ("I") contacts or contacts in search mode.
            if ((contact.Direction == "I") || contact.IsSearchMode)
              this.UpdateContactSystemData(state, contact);

            // Guarding on the current state makes a repeated connected event harmless: the state
            // event, recording checks and supervisor notification happen only on the transition
            // into 'C'.
            if (contact.State != 'C')
            {
              contact.State = 'C';
              changed = true;
              session.AddEvent(new ContactStateEvent(contact));

              // AutoRecording is either "*" for every account or a comma list. Spaces are stripped
              // and the list is wrapped in commas so only whole entries match: "a1, b2" becomes
              // ",a1,b2,", which contains ",b2," for account b2 but not ",b," for account b.
              string autoRec = m_Settings["AutoRecording"];
              // Any exception from the lookup or from the bool cast is swallowed, and a null
              // result is ignored, so IsRecording keeps its previous value in both cases.
              try
              {
                var isRecording = m_Dispatcher.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contact.Id, "@@IsRecording");
                if (isRecording != null)
                  contact.IsRecording = (bool)isRecording;
              }
              catch
              {
              }
              if (!String.IsNullOrEmpty(autoRec)
                && (autoRec == "*" || ("," + autoRec.Replace(" ", "") + ",").IndexOf("," + state.Account + ",") >= 0))
                m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, state.AgentID, "@@DoStartRecording", contact.Id);
            }

            // Every other voice contact of this agent that is not already on hold is marked
            // OnHold, with one state event each; the connected contact itself is skipped by Id.
            foreach (var item in state.Contacts)
            {
              if ((!item.Id.Equals(contact.Id)) && (item.Media == 'V') && (!item.OnHold))
              {
                item.OnHold = true;
                session.AddEvent(new ContactStateEvent(item));
              }
            }

            // Initiated makes this one-time work: the dispatcher item is locked once, and
            // @@ContactInitiated fires only when the contact has a script.
            if (!contact.Initiated)
            {
              contact.Initiated = true;
              m_Dispatcher.LockItem(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contact.Id);
              if (!string.IsNullOrEmpty(contact.Script))
                m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, state.AgentID, "@@ContactInitiated", new object[] { contact.Id, contact.Script });
            }

            // A nonzero flag asks for supervision to resume on this contact. It is reset to 0
            // before the scan so the triggers fire once per flag.
            if (contact.WasConnectedForListenAndRecording != 0)
            {
              // On doit soit démarrer l'écoute si l'agent surveillé n'est pas en train d'écouter une autre conversation,
              // soit démarrer l'enregistrement.
              // On fait la même chose avec l'agent superviseur lui-même s'il est dans la liste --> même code
              contact.WasConnectedForListenAndRecording = 0;
              // The identified-session map is scanned under its own lock. The agent's own session
              // and any session without an "agent" entry are skipped.
              lock (m_IdentifiedSessions)
              {
                foreach (IHttpSession curSession in m_IdentifiedSessions.Values)
                {
                  if (curSession.SessionID != session.SessionID && curSession.ContainsKey("agent")) // Pas quand on écoute soi-même
                  {
                    var supState = curSession["agent"] as AgentStateMachine;
                    // Listening starts only for a supervisor whose listen target is this agent and
                    // who is not already listening; recording starts for every supervisor whose
                    // record targets include this agent.
                    if (supState.SupervisionVoiceListenTarget != null && supState.SupervisionVoiceListenTarget == state.AgentID
                      && !supState.SupervisionVoiceListening)
                      m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, supState.AgentID, "@@VoiceListeningStart", state.AgentID);
                    if (supState.SupervisionVoiceRecordTargets.Contains(state.AgentID))
                      m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, supState.AgentID, "@@DoStartRecording", contact.Id);
                  }
                }
              }
            }
            // Set on every connect that resolved a contact, whether or not its state changed.
            contact.RealContact = true;
          }

          // All call-setup and call-control commands are turned off here, and of this list only
          // VoiceHangup is enabled. Reboot and reconnect go through EnableActionIfChanged.
          EnableAction(session, Client.CommandCodes.VoiceNewCall, false);
          EnableAction(session, Client.CommandCodes.VoicePersonalCall, false);
          EnableAction(session, Client.CommandCodes.VoiceTrialCall, false);
          EnableAction(session, Client.CommandCodes.VoiceConsultationCall, false);
          EnableActionIfChanged(session, Client.CommandCodes.VoiceRebootCall, false);
          EnableActionIfChanged(session, Client.CommandCodes.VoiceReconnectCall, false);
          EnableAction(session, Client.CommandCodes.VoiceHold, false);
          EnableAction(session, Client.CommandCodes.VoiceRetrieve, false);
          EnableAction(session, Client.CommandCodes.VoiceTransfer, false);
          EnableAction(session, Client.CommandCodes.VoiceConference, false);
          EnableAction(session, Client.CommandCodes.ExternalSpy, false);
          EnableAction(session, Client.CommandCodes.VoiceForward, false);
          EnableAction(session, Client.CommandCodes.VoicemailListen, false);
          EnableAction(session, Client.CommandCodes.LastConversationListen, false);
          EnableAction(session, Client.CommandCodes.VoiceHangup, true);

          // Recording commands are set only for non-supervisors with a resolved contact. The last
          // argument reports whether that recording mode is currently in effect.
          if (contact != null && (state.Roles & Client.ClientRoles.Supervisor) != Client.ClientRoles.Supervisor)
          {
            EnableAction(session, Client.CommandCodes.VoiceRecord, AgentRecordingAllowed(contact, state), AgentRecordingFeedback(contact, state));
            EnableAction(session, Client.CommandCodes.ForbidRecording, RecordingForbiddenAllowed(contact, state), contact.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
            EnableAction(session, Client.CommandCodes.SuspendRecording, RecordingSuspendedAllowed(contact, state), contact.RecordingForbidden == RecordingAuthorizationMode.Suspended);
          }
          // Availability for all three media is pushed again inside the same event batch.
          SetAvailableVoice(session, state, state.AvailableVoice);
          SetAvailableMail(session, state, state.AvailableMail);
          SetAvailableChat(session, state, state.AvailableChat);
        }
        finally
        {
          session.ReleaseEvents();
        }
        // Supervisor notification runs outside the event lock and only when this call moved the
        // contact into 'C'.
        if (changed)
          this.NotifySelectingSups(state, contact, SupNotificationType.VoiceListen | SupNotificationType.VoiceRecord);
      }
    }

    /// <summary>
    /// Handles the consulted voice leg ending: clears ConsultedBy, ends the contact unless it is an
    /// unconnected preview, rebuilds the voice commands when the contact is active, and always
    /// hands the contact to wrap-up closing.
    /// </summary>
    private void OnConsultedVoiceDisconnected(ZalriRex.Dispatcher.DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
    {
      IHttpSession session;
      AgentStateMachine state;
      ContactInfo contact;
      string hostState;
      this.IdentifyContactEvent(itemId, parameters, ' ', out session, out state, out contact, out hostState);

      if (session != null && state != null)
      {
        // Will be true if contact's state changed
        bool changed = false;

        session.LockEvents();
        try
        {
          // Dissociates consulted agent from contact
          if (contact != null)
          {
            contact.ConsultedBy = null;

            // Reject preview calls that are not connected from the server
            // Handle preview not connected in a different way (so that if script establishment by user exception the call to be rebooted)
            if (contact.IsPreview && !contact.WasConnected)
            {
              // On this branch the contact's state is left as it was, so changed stays false and
              // no supervisor is notified.
              BaseApplication.Monitoring.Log(string.Format("Preview call connection rejected (Agent:{0} {1} Extension:{2}", state.Account, state.AgentID, state.Extension));
            }
            else if (contact.State != 'D')
            {
              changed = true;
              // Besides moving to 'D', hold is cleared and WrapupStarted is set to now, which
              // starts the wrap-up period.
              contact.State = 'D' ; // Contact ne peut être encore sur le device donc pas ClientConstants.ContactStateEnded; ;
              contact.OnHold = false;
              contact.WrapupStarted = DateTime.Now ;
              session.AddEvent(new ContactStateEvent(contact));
            }

            // The recording flag is cleared on every path, including the rejected-preview one.
            contact.IsRecording = false;

            // Commands are recomputed only when the disconnected contact is the agent's active
            // one.
            if (contact.Id == state.ActiveContactId)
            {
              EnableAction(session, Client.CommandCodes.VoiceNewCall, false);
              EnableAction(session, Client.CommandCodes.VoicePersonalCall, false);
              EnableAction(session, Client.CommandCodes.VoiceTrialCall, false);
              // Because && binds tighter than ||, consultation is allowed when the contact has an
              // activity or personal-call consults are allowed, and then either conference
              // consults are allowed or (not preview, or state 'P', or auto-redial) with no
              // consultation already running.
              EnableAction(session, Client.CommandCodes.VoiceConsultationCall, (!string.IsNullOrEmpty(contact.ActivityId) || state.AllowConsultOnPersonalCall) && (state.AllowConsultInConference || (!contact.IsPreview || contact.State == 'P' || state.AutoRedial) && !contact.IsConsulting));
              // Reboot needs state 'D' (or 'P' with a RebootedId), an activity and
              // InitialDirection "O". With RestrictRebootToMaxAttempts set it also needs
              // MaxAttempts > 0 and either no MinCBDate or no LastQualification. Example:
              // restricted, MaxAttempts 2, MinCBDate set and a qualification present leaves it
              // disabled.
              EnableActionIfChanged(session, Client.CommandCodes.VoiceRebootCall, (contact.State == 'D' || contact.State == 'P' && !String.IsNullOrEmpty(contact.RebootedId)) && !String.IsNullOrEmpty(contact.ActivityId) && contact.InitialDirection == "O" && (!state.RestrictRebootToMaxAttempts || contact.MaxAttempts > 0 && (contact.MinCBDate == DateTime.MinValue || contact.LastQualification == null)));
              // Reconnect uses the same attempt restriction through its own flag, but requires
              // state 'D' and does not look at the initial direction.
              EnableActionIfChanged(session, Client.CommandCodes.VoiceReconnectCall, contact.State == 'D' && !String.IsNullOrEmpty(contact.ActivityId) && (!state.RestrictReconnectToMaxAttempts || contact.MaxAttempts > 0 && (contact.MinCBDate == DateTime.MinValue || contact.LastQualification == null)));
              EnableAction(session, Client.CommandCodes.VoiceHold, false);
              EnableAction(session, Client.CommandCodes.VoiceRetrieve, false);

              EnableAction(session, Client.CommandCodes.VoiceTransfer, false);
              EnableAction(session, Client.CommandCodes.VoiceConference, false);
              EnableAction(session, Client.CommandCodes.ExternalSpy, false);
              EnableAction(session, Client.CommandCodes.VoiceForward, false);

              // Supervisors keep hangup enabled after the disconnect.
              if ((state.Roles & Client.ClientRoles.Supervisor) != Client.ClientRoles.Supervisor)
                EnableAction(session, Client.CommandCodes.VoiceHangup, false);

              EnableAction(session, Client.CommandCodes.VoiceRecord, false, false);
              EnableAction(session, Client.CommandCodes.ForbidRecording, RecordingForbiddenAllowed(contact, state), contact.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
              EnableAction(session, Client.CommandCodes.SuspendRecording, RecordingSuspendedAllowed(contact, state), contact.RecordingForbidden == RecordingAuthorizationMode.Suspended);

              // Notice line:
              // Voice mail or recording exists
              object[] lineData = m_Dispatcher.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contact.Id, new string[] { "@@Voicemail", "@@LastRecordingFile" });
              // The array comes back in the order of the requested keys; any non-string value
              // becomes null through the 'as' casts.
              string notice = lineData[0] as string;
              string record = lineData[1] as string;

              // Voicemail listening is offered when the agent has a selected recording or the
              // contact has a voicemail notice.
              EnableAction(session, Client.CommandCodes.VoicemailListen, !String.IsNullOrEmpty(state.SelectedRecording) || !String.IsNullOrEmpty(notice));
              EnableAction(session, Client.CommandCodes.LastConversationListen, !String.IsNullOrEmpty(record));
            }
          }

          // Only voice availability is refreshed on this disconnect.
          SetAvailableVoice(session, state, state.AvailableVoice);
          if (contact != null)
          {
            // Any pending wrap-up close is cancelled before the delayed close is requested. This
            // handler uses fixed arguments rather than ComputeWrapupTime.
            this.HandleWrapupCloseCancel(session);
            state.DelayedWrapupClose = true;
            var tmpWrapupOption = ZalriRex.Admin.PostWrapupOption.MaintainedWhenEmpty;

            // The argument array has the same shape as in the mail and chat handlers: session,
            // contact, window flag, pause flag, option.
            HandleWrapupClose(new object[] { session, contact, true, false, tmpWrapupOption });
          }
        }
        finally
        {
          session.ReleaseEvents();
        }

        if (changed)
          NotifySelectingSups(state, contact, SupNotificationType.VoiceListen | SupNotificationType.VoiceRecord);
      }
    }

    private void OnMailConnected(ZalriRex.Dispatcher.DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
    {
      IHttpSession session;
      AgentStateMachine state;
      ContactInfo contact;
      string hostState;
      this.IdentifyContactEvent(itemId, parameters, 'M', out session, out state, out contact, out hostState);
      if (session != null && state != null)
      {
        if (contact != null)
        {
          this.SetActiveAgentAndCheckQualifActionState(contact.Id, state.AgentID);

          ReadContactData(state, contact, session);

          // System data is refreshed only for inbound ("I") mail.
          if (contact.Direction == "I")
            this.UpdateContactSystemData(state, contact);

          if (contact.State != 'C')
          {
            contact.State = 'C';
            session.AddEvent(new ContactStateEvent(contact));
          }

          if (!contact.Initiated)
          {
            contact.Initiated = true;
            m_Dispatcher.LockItem(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contact.Id);
            m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, state.AgentID, "@@ContactInitiated", new object[] { contact.Id, contact.Script });
          }
          contact.RealContact = true;
        }

        // Bit 4 of ContentType disables both reply commands; otherwise, and when no contact was
        // resolved, they are enabled. Example: ContentType 5 has bit 4 set and disables them,
        // while 3 enables them.
        if (contact != null && (contact.ContentType & 4) == 4)
        {
          EnableAction(session, Client.CommandCodes.MailReply, false);
          EnableAction(session, Client.CommandCodes.MailReplySender, false);
        }
        else
        {
          EnableAction(session, Client.CommandCodes.MailReply, true);
          EnableAction(session, Client.CommandCodes.MailReplySender, true);
        }

        EnableAction(session, Client.CommandCodes.MailForward, true);
        // A null AllowShowHistory counts as false, and a null DisableManualQualification counts as
        // not disabled, so qualification stays enabled.
        if (contact != null)
          EnableActionIfChanged(session, Client.CommandCodes.ShowHistory, contact.AllowShowHistory ?? false);

        if (contact != null)
          EnableActionIfChanged(session, Client.CommandCodes.SetQualification, !(contact.DisableManualQualification ?? false));

        SetAvailableVoice(session, state, state.AvailableVoice);
        SetAvailableMail(session, state, state.AvailableMail);
        SetAvailableChat(session, state, state.AvailableChat);
      }
    }

    /// <summary>
    /// Handles a mail contact ending: moves it to 'D', disables mail commands if it was active,
    /// then decides between a timed and an immediate wrap-up close.
    /// </summary>
    private void OnMailDisconnected(ZalriRex.Dispatcher.DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
    {
      IHttpSession session;
      AgentStateMachine state;
      ContactInfo contact;
      string hostState;
      IdentifyContactEvent(itemId, parameters, ' ', out session, out state, out contact, out hostState);

      if (session != null && state != null)
      {
        if (contact != null)
        {
          if (contact.State != 'D') // Contact ne peut être encore sur le device donc pas ClientConstants.ContactStateEnded
          {
            contact.State = 'D';
            contact.WrapupStarted = DateTime.Now;
            session.AddEvent(new ContactStateEvent(contact));
          }

          // Mail commands are disabled only when the ended contact is the active one.
          if (contact.Id == state.ActiveContactId)
          {
            EnableAction(session, Client.CommandCodes.MailNewMail, false);
            EnableAction(session, Client.CommandCodes.MailReply, false);
            EnableAction(session, Client.CommandCodes.MailReplySender, false);
            EnableAction(session, Client.CommandCodes.MailForward, false);
          }
        }

        // Only mail availability is refreshed here.
        SetAvailableMail(session, state, state.AvailableMail);

        // Close wrapup window if there is no voice anymore (and update menu)
        if (contact != null)
        {
          int? wrapupRemainingTime;
          bool wrapupWindow;
          bool pausePlus;
          bool addPause;
          var tmpWrapupOption = ZalriRex.Admin.PostWrapupOption.MaintainedWhenEmpty;

          // ComputeWrapupTime supplies the remaining time, the window, pause and extend flags and
          // replaces the option through its out parameter.
          wrapupRemainingTime = this.ComputeWrapupTime(state, contact, out wrapupWindow, out pausePlus, out addPause, out tmpWrapupOption);

          // A pending close is cancelled first, so at most one close is scheduled afterwards.
          HandleWrapupCloseCancel(session);

          // A null remaining time means no close is scheduled; only the cancellation above takes
          // effect.
          if (wrapupRemainingTime != null)
          {
            // The value is divided by 1000 to display seconds, so it is treated as milliseconds.
            // Example: 15500 shows a countdown of 15 "sec" (the cast truncates) and WrapupClose
            // receives the full 15500.
            if (wrapupRemainingTime > 200)
            {
              this.EnableActionIfChanged(session, Client.CommandCodes.Extend, addPause, (bool?)null);
              session.AddEvent(new AgentProgressEvent(Client.CommandCodes.Extend.ToString(), ("Wrapup is ending"), 0, (int)(wrapupRemainingTime.Value / 1000.0), "sec"));
              contact.SetProgressStart(("Wrapup is ending"), (int)(wrapupRemainingTime.Value / 1000.0), "sec", addPause, (bool?)null);
              this.WrapupClose(session, contact, wrapupWindow, pausePlus, wrapupRemainingTime.Value, tmpWrapupOption);
            }
            else
            {
              // At 200 or less, the delayed-close flag is set and the close goes straight through
              // HandleWrapupClose.
              state.DelayedWrapupClose = true;
              HandleWrapupClose(new object[] { session, contact, wrapupWindow, pausePlus, tmpWrapupOption });
            }
          }
        }
      }
    }

    private void OnChatConnected(ZalriRex.Dispatcher.DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
    {
      IHttpSession session;
      AgentStateMachine state;
      ContactInfo contact;
      string hostState;
      this.IdentifyContactEvent(itemId, parameters, 'C', out session, out state, out contact, out hostState);
      if (session != null && state != null)
      {
        if (contact != null)
        {
          this.SetActiveAgentAndCheckQualifActionState(contact.Id, state.AgentID);

          ReadContactData(state, contact, session);

          if (contact.Direction == "I")
            this.UpdateContactSystemData(state, contact);

          if (contact.State != 'C')
          {
            contact.State = 'C';
            session.AddEvent(new ContactStateEvent(contact));
            m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, state.AgentID, "@@ContactInitiated", new object[] { contact.Id, contact.Script });
          }

          if (!contact.Initiated)
          {
            contact.Initiated = true;
            m_Dispatcher.LockItem(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contact.Id);
          }

          contact.RealContact = true;
        }

        // Chat control commands are enabled even when no contact was resolved.
        EnableAction(session, Client.CommandCodes.ChatHangup, true);
        EnableAction(session, Client.CommandCodes.ChatHold, true);
        EnableAction(session, Client.CommandCodes.ChatRetrieve, true);
        EnableAction(session, Client.CommandCodes.ChatForward, true);
        if (contact != null)
          EnableActionIfChanged(session, Client.CommandCodes.ShowHistory, contact.AllowShowHistory ?? false);

        if (contact != null)
          EnableActionIfChanged(session, Client.CommandCodes.SetQualification, !(contact.DisableManualQualification ?? false));

        SetAvailableVoice(session, state, state.AvailableVoice);
        SetAvailableMail(session, state, state.AvailableMail);
        SetAvailableChat(session, state, state.AvailableChat);
      }
    }

    /// <summary>
    /// Handles a chat contact ending, like the mail handler, except that hold is also cleared and
    /// the chat commands are disabled.
    /// </summary>
    private void OnChatDisconnected(ZalriRex.Dispatcher.DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
    {
      IHttpSession session;
      AgentStateMachine state;
      ContactInfo contact;
      string hostState;
      IdentifyContactEvent(itemId, parameters, ' ', out session, out state, out contact, out hostState);

      if (session != null && state != null)
      {
        if (contact != null)
        {
          if (contact.State != 'D') // Contact ne peut être encore sur le device donc pas ClientConstants.ContactStateEnded
          {
            contact.State = 'D';
            contact.OnHold = false;
            contact.WrapupStarted = DateTime.Now;
            session.AddEvent(new ContactStateEvent(contact));
          }

          // Chat commands are disabled only when the ended contact is the active one.
          if (contact.Id == state.ActiveContactId)
          {
            EnableAction(session, Client.CommandCodes.ChatNewCall, false);
            EnableAction(session, Client.CommandCodes.ChatHangup, false);
            EnableAction(session, Client.CommandCodes.ChatHold, false);
            EnableAction(session, Client.CommandCodes.ChatRetrieve, false);
            EnableAction(session, Client.CommandCodes.ChatForward, false);
          }
        }

        // Only chat availability is refreshed here.
        SetAvailableChat(session, state, state.AvailableChat);

        // Close wrapup window if there is no voice anymore (and update menu)
        if (contact != null)
        {
          int? wrapupRemainingTime;
          bool wrapupWindow, pausePlus, addPause;
          var tmpWrapupOption = ZalriRex.Admin.PostWrapupOption.MaintainedWhenEmpty;

          wrapupRemainingTime = ComputeWrapupTime(state, contact, out wrapupWindow, out pausePlus, out addPause, out tmpWrapupOption);

          HandleWrapupCloseCancel(session);

          if (wrapupRemainingTime != null)
          {
            // Above 200 ms a countdown is shown and WrapupClose is called; otherwise the close is
            // handed to HandleWrapupClose with the delayed flag set.
            if (wrapupRemainingTime > 200)
            {
              EnableActionIfChanged(session, Client.CommandCodes.Extend, addPause, (bool?)null);
              session.AddEvent(new AgentProgressEvent(Client.CommandCodes.Extend.ToString(), "Wrapup is ending", 0, (int)(wrapupRemainingTime.Value / 1000.0), "sec"));
              contact.SetProgressStart("Wrapup is ending", (int)(wrapupRemainingTime.Value / 1000.0), "sec", addPause, (bool?)null);
              WrapupClose(session, contact, wrapupWindow, pausePlus, wrapupRemainingTime.Value, tmpWrapupOption);
            }
            else
            {
              state.DelayedWrapupClose = true;
              HandleWrapupClose(new object[] { session, contact, wrapupWindow, pausePlus, tmpWrapupOption });
            }
          }
        }
      }
    }
    /// <summary>
    /// Applies the dispatcher's per-media availability to the agent. A medium counts as available
    /// only if the agent can also take more of it. The state flags and wait commands change only
    /// when a flag actually flips, and SetAvailableState runs once at the end if anything changed.
    /// </summary>
    private void OnAgentAvailable(string agentId, IEnumerable<ZalriRex.Dispatcher.AgentMediaAvailability> availabilities)
    {
      IHttpSession session;
      AgentStateMachine state;
      IdentifyGenericEvent(agentId, out session, out state);

      if (session != null && state != null)
      {
        bool changed = false;
        bool allNoPause = true;

        foreach (var availability in availabilities)
        {
          bool isAvailable = availability.Available;
          bool noPause = availability.NoPause;
          bool searchMode;
          bool canGetMore = false;
          // allNoPause is the AND of NoPause over every entry, including media types not handled
          // below. An empty sequence leaves it true, but changed then stays false.
          allNoPause &= noPause;

          if (availability.MediaType == ZalriRex.MediaType.Voice)
          {
            canGetMore = CanGetMoreVoice(state, out searchMode);
            if (!canGetMore) isAvailable = false;
            // SearchMode is offered when more voice can be taken and the agent is not already in
            // search mode.
            EnableActionIfChanged(session, Client.CommandCodes.SearchMode, canGetMore && !searchMode);

            if (isAvailable != state.AvailableVoice)
            {
              changed = true;
              state.AvailableVoice = isAvailable;
              // WaitForCall stays enabled while the agent is available or could take more voice;
              // the last argument carries the new availability.
              EnableAction(session, Client.CommandCodes.WaitForCall, state.AvailableVoice | canGetMore, state.AvailableVoice);
            }
          }
          else if (availability.MediaType == ZalriRex.MediaType.Email)
          {
            canGetMore = CanGetMoreMail(state);
            if (!canGetMore) isAvailable = false;
            if (isAvailable != state.AvailableMail)
            {
              changed = true;
              state.AvailableMail = isAvailable;
              EnableAction(session, Client.CommandCodes.WaitForMail, state.AvailableMail | canGetMore, state.AvailableMail);
            }
          }
          else if (availability.MediaType == ZalriRex.MediaType.Chat)
          {
            canGetMore = CanGetMoreChat(state);
            if (!canGetMore) isAvailable = false;
            if (isAvailable != state.AvailableChat)
            {
              changed = true;
              state.AvailableChat = isAvailable;
              EnableAction(session, Client.CommandCodes.WaitForChat, state.AvailableChat | canGetMore, state.AvailableChat);
            }
          }
        }

        // SetAvailableState receives the combined no-pause flag only when at least one medium's
        // availability changed.
        if (changed)
          SetAvailableState(session, state, allNoPause);
      }
      else
        BaseApplication.Monitoring.Log("Invalid session and/or state", "OnAgentAvailable");
    }

    /// <summary>
    /// For removed Monitor items whose id has '_' after the first character, queues a supervision
    /// item and drops any cached info. Example: "sup_12" has '_' at index 3 and is handled; "_x"
    /// (index 0) and "abc" (-1) are ignored.
    /// </summary>
    private void OnDispatcherItemRemoved(ZalriRex.Dispatcher.DispatcherItemTypes sourceItem, string sourceId)
    {
      // Ce n'est plus la socket qui est fermée mais l'agent:id, donc je regarde sourceId pour pouvoir sélectionner les sup:id
      if (sourceItem == ZalriRex.Dispatcher.DispatcherItemTypes.Monitor && sourceId.IndexOf('_') > 0)
      {
        // The list is shared with other code, so it is only touched under its own lock.
        lock (m_SupEventsList)
          m_SupEventsList.Add(new SupervisionLoopItem { SourceId = sourceId });

        // The check and the removal are done under the same lock.
        lock (m_SupInfoCache)
          if (m_SupInfoCache.ContainsKey(sourceId)) m_SupInfoCache.Remove(sourceId);
      }
    }

    #endregion
  }
}
