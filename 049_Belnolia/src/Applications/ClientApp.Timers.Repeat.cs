/*
 * Schedules and cancels per-agent delayed actions (auto-ready, wrapup close, auto-dial) on the
 * shared AsyncExecutionTimer, and decides recording permissions for a contact. Each scheduler
 * returns early if the agent's state machine is missing or invalid, or if the matching Delayed
 * flag is already set. Otherwise it sets that flag and registers a timer keyed by AgentID plus a
 * suffix (_ARV, _WTC, _ADV). Cancel methods clear the flag and remove that keyed timer. Timer
 * handlers unpack their state, re-check the flag and clear it before acting, so a firing after a
 * cancel has cleared the flag does nothing. For recording checks, a value in Settings takes
 * precedence over a flag read from the agent state machine.
 */
using System;
using System.Xml.Serialization;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;

using ZalriRex;
using ZalriRex.Tools;
using ZalriRex.Admin;
using ZalriRex.Tools.Collections;
using ZalriRex.Telephony.Switch;
using ZalriRex.Dispatcher;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using Belnolia.Applications;
using Belnolia.Applications.AgentExtensions;
using Belnolia.Client;

using ZalriRex.Global.UserModel;
using ZalriRex.ApplicationServer.UserModel;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// Pushes an inbound mail contact to the session with media code 'M' and a fresh GUID id in
        /// "N" format (32 hex digits, no hyphens). It is sent as a data event and then as a state
        /// event, and the mail actions are enabled after both.
        /// </summary>
        void SimulateMailContact(IHttpSession session)
        {
            // Get the agent state machine
            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            ContactInfo cInfo = new ContactInfo('M', Guid.NewGuid().ToString("N"));
            cInfo.ActivityId = "00000000000000000000000000000000";
            cInfo.CampaignId = "00000000000000000000000000000000";
            cInfo.Context = "Support Mail";
            cInfo.Destination = "support@vendor.example";
            cInfo.Origin = "customer@sender.example";

            // State 'C' is the value the recording checks below require before allowing or
            // reporting recording.
            cInfo.State = 'C';
            cInfo.Direction = "I";
            cInfo.InitialDirection = "I";
            
            session.AddEvent(new ContactDataEvent(cInfo.ToString()));
            session.AddEvent(new ContactStateEvent(cInfo));
            EnableAction(session, CommandCodes.MailNewMail, true);
            EnableAction(session, CommandCodes.MailReplySender, true);
            EnableAction(session, CommandCodes.MailReply, true);
            EnableAction(session, CommandCodes.MailForward, true);
        }

        /// <summary>
        /// Returns false whenever the contact's mode is Forbidden. Otherwise a present
        /// forbidRecordingEnabled setting decides, and ReadAdminFullFlag for the contact's activity
        /// and queue decides only when that setting is absent.
        /// </summary>
        bool RecordingForbiddenAllowed(ContactInfo cInfo, AgentStateMachine agtStateMachine)
        {
            if (cInfo.RecordingForbidden == RecordingAuthorizationMode.Forbidden)
                return false;
            else
            {
                if (Settings["forbidRecordingEnabled"] != null)
                {
                    bool forbidRecordingEnabled = true;
                    // bool.TryParse writes false to the out variable when parsing fails, so the
                    // true initializer never survives: a value such as "yes" yields false.
                    bool.TryParse(Settings["forbidRecordingEnabled"], out forbidRecordingEnabled);
                    return forbidRecordingEnabled;
                }
                else
                    return agtStateMachine.ReadAdminFullFlag(cInfo.ActivityId, cInfo.Queue);
            }
        }

        /// <summary>
        /// Same decision as RecordingForbiddenAllowed but driven by the suspendRecordingEnabled
        /// setting; both fall back to ReadAdminFullFlag.
        /// </summary>
        bool RecordingSuspendedAllowed(ContactInfo cInfo, AgentStateMachine agtStateMachine)
        {
            if (cInfo.RecordingForbidden == RecordingAuthorizationMode.Forbidden)
                return false;
            else
            {
                if (Settings["suspendRecordingEnabled"] != null)
                {
                    bool voiceRecordEnabled = true;
                    // An unparsable setting gives false here too, since TryParse overwrites the
                    // initial true.
                    bool.TryParse(Settings["suspendRecordingEnabled"], out voiceRecordEnabled);
                    return voiceRecordEnabled;
                }
                else
                    return agtStateMachine.ReadAdminFullFlag(cInfo.ActivityId, cInfo.Queue);
            }
        }

        /// <summary>
        /// Stricter than the two checks above: the contact must be in state 'C' and its mode must
        /// be exactly Allowed, not merely not Forbidden. The voiceRecordEnabled setting then
        /// decides, or ReadAdminPowerFlag when that setting is absent.
        /// </summary>
        bool AgentRecordingAllowed(ContactInfo cInfo, AgentStateMachine agtStateMachine)
        {
            if (cInfo.State != 'C' || cInfo.RecordingForbidden != RecordingAuthorizationMode.Allowed)
                return false;
            else
            {
                if (Settings["voiceRecordEnabled"] != null)
                {
                    bool voiceRecordEnabled = true;
                    bool.TryParse(Settings["voiceRecordEnabled"], out voiceRecordEnabled);
                    return voiceRecordEnabled;
                }
                else
                    return agtStateMachine.ReadAdminPowerFlag(cInfo.ActivityId, cInfo.Queue);
            }
        }

        /// <summary>
        /// Returns a tri-state for recording feedback. The voiceRecordFeedbackEnabled setting, or
        /// ReadAdminPowerFlag when it is absent, selects which mapping applies.
        /// </summary>
        bool? AgentRecordingFeedback(ContactInfo cInfo, AgentStateMachine agtStateMachine)
        {
            bool? result = null;

            bool voiceRecordFeedbackEnabled = false;
            if (Settings["voiceRecordFeedbackEnabled"] != null)
            {
                bool voiceRecordEnabled = true;
                bool.TryParse(Settings["voiceRecordFeedbackEnabled"], out voiceRecordEnabled);
                voiceRecordFeedbackEnabled = voiceRecordEnabled;
            }
            else
                voiceRecordFeedbackEnabled = agtStateMachine.ReadAdminPowerFlag(cInfo.ActivityId, cInfo.Queue);
            // With feedback on, a contact in state 'C' that is recording gives true if the agent
            // is recording and null if not, and anything else gives false. Example: State 'C',
            // IsRecording true, AgentIsRecording false yields null here but false in the else
            // branch, which never returns null.
            if (voiceRecordFeedbackEnabled)
                result = ((cInfo.State == 'C' && cInfo.IsRecording) ? (cInfo.AgentIsRecording ? (bool?)true : null) : (bool?)false);
            else
                result = (cInfo.State == 'C' && cInfo.IsRecording) ? (cInfo.AgentIsRecording ? true : false) : false;
            return result;
        }

        void DelayedAutoReady(IHttpSession session, int delay)
        {
            DelayedAutoReady(session, delay, false, false, false);
        }

        /// <summary>
        /// Arms one auto-ready timer per agent. A second call while one is pending is ignored,
        /// whatever its force arguments.
        /// </summary>
        void DelayedAutoReady(IHttpSession session, int delay, bool forceVoice, bool forceMail, bool forceChat)
        {
            // Get the agent state machine
            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;
            if (agtStateMachine.DelayedAutoReady)
                return;

            // Set autoready delayed option to true;
            agtStateMachine.DelayedAutoReady = true;

            // Any force flag switches to array state and HandleForcedDelayedReady. Both variants
            // share the _ARV key, so DelayedAutoReadyCancel removes either one.
            if (forceVoice || forceMail || forceChat)
                ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Add(agtStateMachine.AgentID + "_ARV", new object[] { session, forceVoice, forceMail, forceChat }, delay, HandleForcedDelayedReady);
            else
                ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Add(agtStateMachine.AgentID + "_ARV", session, delay, HandleDelayedReady);
        }

        /// <summary>
        /// Undoes a pending DelayedAutoReady. When nothing is pending it returns early and leaves
        /// the pause code untouched.
        /// </summary>
        void DelayedAutoReadyCancel(IHttpSession session)
        {
            // Get the agent state machine
            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            // Unset autoready delayed option if true;
            if (!agtStateMachine.DelayedAutoReady)
                return;

            // Only the AutoReadyDelay pause code is cleared; any other pause code set meanwhile is
            // kept.
            if (agtStateMachine.PauseCodeId == WellknownPauseIds.AutoReadyDelay)
                agtStateMachine.PauseCodeId = null;

            // The flag is cleared before the timer is removed, so a handler firing in between sees
            // false and returns without setting ready.
            agtStateMachine.DelayedAutoReady = false;

            // Remove the timer
            ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Remove(agtStateMachine.AgentID + "_ARV");
        }

        /// <summary>
        /// Timer callback for unforced auto-ready; its state is the session object passed to Add.
        /// </summary>
        void HandleDelayedReady(object state)
        {
            IHttpSession session = (IHttpSession)state;

            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            // Unset autoready delayed option if true;
            if (!agtStateMachine.DelayedAutoReady)
                return;

            // Unset autoready delayed option if true;
            agtStateMachine.DelayedAutoReady = false;

            // Same pause-code rule as the cancel path: only AutoReadyDelay is cleared.
            if (agtStateMachine.PauseCodeId == WellknownPauseIds.AutoReadyDelay)
                agtStateMachine.PauseCodeId = null;

            // Reached only after the flag is cleared, so a repeated firing or a later cancel finds
            // nothing pending.
            SetReady(session, agtStateMachine, false);
        }

        /// <summary>
        /// Timer callback for forced auto-ready. The array layout is session, forceVoice,
        /// forceMail, forceChat, matching the order DelayedAutoReady builds it in.
        /// </summary>
        void HandleForcedDelayedReady(object state)
        {
            // Get the state
            object[] arrayState = state as object[];
            IHttpSession session = (IHttpSession)arrayState[0];
            bool forceVoice = (bool)arrayState[1];
            bool forceMail = (bool)arrayState[2];
            bool forceChat = (bool)arrayState[3];

            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            // Unset autoready delayed option if true;
            if (!agtStateMachine.DelayedAutoReady)
                return;

            // Unset autoready delayed option if true;
            agtStateMachine.DelayedAutoReady = false;

            if (agtStateMachine.PauseCodeId == WellknownPauseIds.AutoReadyDelay)
                agtStateMachine.PauseCodeId = null;

            // Passes the three force flags on to the SetReady overload that takes them.
            SetReady(session, agtStateMachine, forceVoice, forceMail, forceChat);
        }

        /// <summary>
        /// Arms the single wrapup-close timer for the agent. The contact, force options and warning
        /// flags travel in the state array, so the handler acts on that contact.
        /// </summary>
        void WrapupClose(IHttpSession session, ContactInfo cInfo, bool forceTerminate, bool forceReady, int delay, PostWrapupOption options)
        {
            // Get the agent state machine
            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            if (agtStateMachine.DelayedWrapupClose)
                return;

            // Set wrapup close delayed option to true;
            agtStateMachine.DelayedWrapupClose = true;

            // The array order must match the indexes HandleWrapupClose reads: session, cInfo,
            // forceTerminate, forceReady, options.
            ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Add(agtStateMachine.AgentID + "_WTC", new object[] { session, cInfo, forceTerminate, forceReady, options }, delay, HandleWrapupClose);
        }

        /// <summary>
        /// Cancels a pending wrapup close. The flag is cleared before the timer is removed, so a
        /// firing in between stops at the flag check.
        /// </summary>
        void WrapupCloseCancel(IHttpSession session)
        {
            // Get the agent state machine
            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            // Unset wrapup close delayed option if true;
            if (!agtStateMachine.DelayedWrapupClose)
                return;

            // Cancel the delayed wrapupclose
            agtStateMachine.DelayedWrapupClose = false;

            // Remove the timer
            ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Remove(agtStateMachine.AgentID + "_WTC");
        }

        /// <summary>
        /// On expiry it acts only if the contact is still in the agent's Contacts. A contact in
        /// wrapup extension is just marked handled. Otherwise the contact may be terminated,
        /// warnings sent and the agent set ready.
        /// </summary>
        void HandleWrapupClose(object state)
        {
            IHttpSession session = (IHttpSession)((object[])state)[0];
            ContactInfo cInfo = (ContactInfo)((object[])state)[1];
            bool forceTerminate = (bool)((object[])state)[2];
            bool forceReady = (bool)((object[])state)[3];
            PostWrapupOption options = (PostWrapupOption)((object[])state)[4];

            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            // Unset wrapup close delayed option if true;
            if (!agtStateMachine.DelayedWrapupClose)
                return;

            // Unset wrapup close delayed option if true;
            agtStateMachine.DelayedWrapupClose = false;

            // Close wrapup if contact still exists
            string logId = "WrapupTimeExpired A:" + agtStateMachine.AgentID + " C:" + cInfo.Id;
            // If the contact is already gone from Contacts, the expiry does nothing beyond
            // clearing the flag.
            if (agtStateMachine.Contacts.Contains(cInfo))
            {
                // Extension mode skips termination, warnings and forced ready.
                if (cInfo.WrapupExtension)
                {
                    BaseApplication.Monitoring.Log("Contact is in extension mode", logId, MonitoringLevel.Debug);
                    cInfo.WrapupHandled = true;
                }
                else
                {
                    // Terminate contact if required
                    if (forceTerminate)
                    {
                        BaseApplication.Monitoring.Log("Requesting contact termination", logId, MonitoringLevel.Debug);
                        // Termination is requested for this one contact id, and removal is checked
                        // afterward rather than assumed.
                        this.ProcessActionTerminateContact(null, session, agtStateMachine, null, new string[] { cInfo.Id });
                        // Check contact is still there and report a warning
                        if (agtStateMachine.Contacts.Contains(cInfo))
                            BaseApplication.Monitoring.Log("Contact could not be terminated", logId, MonitoringLevel.Debug);
                    }

                    // Notify agent and supervisors
                    try
                    {
                        // Add error event
                        if (agtStateMachine.Contacts.Contains(cInfo))
                        {
                            // options is a flag set, so AgentWarning and SupervisorWarning are
                            // tested independently: both, one or neither warning can go out.
                            // Warnings are sent only if the contact is still present after any
                            // termination attempt.
                            if ((options & PostWrapupOption.AgentWarning) != 0)
                                session.AddEvent(new AgentWarningEvent(WarningCodes.WrapupElapsed, new string[] { "Wrapup duration elapsed" }));
                            if ((options & PostWrapupOption.SupervisorWarning) != 0)
                            {
                                // m_SupEventsList is shared, so items are added under its lock.
                                // SourceId joins the supervisors destination name and the agent id
                                // with an underscore.
                                lock (m_SupEventsList)
                                    m_SupEventsList.Add(new SupervisionLoopItem
                                    {
                                        SourceId = MessageDestinations.Supervisors.ToString() + "_" + agtStateMachine.AgentID,
                                        DataKey = "@@Message",
                                        Data = new string[] { 
                                        3.ToString(),
                                        0.ToString(),
                                        agtStateMachine.Account, 
                                        "Wrapup duration elapsed" }
                                    });
                            }
                        }
                    }
                    catch (Exception ex) { BaseApplication.Monitoring.Log(ex); }

                    // This step has its own try, so an exception while sending warnings does not
                    // stop the ready step.
                    try
                    {
                        // Set ready if required
                        if (forceReady)
                        {
                            // Forced ready applies only to voice contacts ('V') and only when
                            // CanGetMoreVoice allows it. WrapupHandled is set only on that success
                            // path.
                            if (cInfo.Media == 'V')
                            {
                                bool mediaRejected;
                                if (CanGetMoreVoice(agtStateMachine, out mediaRejected, true))
                                {
                                    BaseApplication.Monitoring.Log("Setting agent ready for voice", logId, MonitoringLevel.Debug);
                                    SetReady(session, agtStateMachine, false);
                                    cInfo.WrapupHandled = true;
                                }
                                else
                                {
                                    BaseApplication.Monitoring.Log("Cannot force agent ready", logId, MonitoringLevel.Debug);
                                }
                            }
                        }
                    }
                    catch (Exception ex) { BaseApplication.Monitoring.Log(ex); }
                }
            }
        }

        /// <summary>
        /// Arms one auto-dial timer per agent. The contact and destination go into the state array,
        /// which HandleDelayedDial reads in the same order.
        /// </summary>
        void DelayedAutoDial(IHttpSession session, ContactInfo cInfo, string autoDialDestination, int delay)
        {
            // Get the agent state machine
            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            if (agtStateMachine.DelayedAutoDial)
                return;

            // Set delayed autodial to true;
            agtStateMachine.DelayedAutoDial = true;

            ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Add(agtStateMachine.AgentID + "_ADV", new object[] { session, cInfo, autoDialDestination }, delay, HandleDelayedDial);
        }

        void DelayedAutoDialCancel(IHttpSession session)
        {
            // Get the agent state machine
            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            // Unset delayed autodial option if true;
            if (!agtStateMachine.DelayedAutoDial)
                return;
            
            // Set delayed autodial to false;
            agtStateMachine.DelayedAutoDial = false;

            // Remove the timer
            if (ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Remove(agtStateMachine.AgentID + "_ADV") == null)
            {
                // When the first removal returns null, it waits 50 ms and tries once more. The
                // flag is already false, so a handler running meanwhile returns without dialing.
                Thread.Sleep(50);
                ZalriRex.Tools.Collections.AsyncExecutionTimer.Global.Remove(agtStateMachine.AgentID + "_ADV");
            }
        }

        /// <summary>
        /// Timer callback that places the delayed trial call after re-checking and clearing the
        /// DelayedAutoDial flag.
        /// </summary>
        void HandleDelayedDial(object state)
        {
            IHttpSession session = (IHttpSession)((object[])state)[0];
            ContactInfo cInfo = (ContactInfo)((object[])state)[1];
            string autoDialDestination = (string)((object[])state)[2];

            AgentStateMachine agtStateMachine = session["agent"] as AgentStateMachine;
            if (agtStateMachine == null || !agtStateMachine.Valid)
                return;

            // Unset DelayedAutoDial option if true;
            if (!agtStateMachine.DelayedAutoDial)
                return;

            // Set delayed autodial to false;
            agtStateMachine.DelayedAutoDial = false;

            // Trial call dialing
            EnableActionIfChanged(session, CommandCodes.Extend, false, false);
            // Once Extend is disabled, a progress event for Extend is sent with -1 for both
            // numeric values and "sec" as the unit.
            session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), String.Empty, -1, -1, "sec"));
            // Reset progress
            if (cInfo != null) cInfo.ResetProgressStart();
            // The dispatcher gets the agent id, the destination stored at scheduling time and the
            // contact id.
            m_Dispatcher.DoVoiceTrialCall(agtStateMachine.AgentID, autoDialDestination, cInfo.Id);
        }

        /// <summary>
        /// Notifies a session that the offered contact was withdrawn, then clears OfferedContact in
        /// every case.
        /// </summary>
        void SendContactWithdrawn(AgentStateMachine state, IHttpSession sessionToNotify)
        {
            StringBuilder txt = null;
            if (sessionToNotify != null)
            {
                try
                {
                    txt = new StringBuilder();
                    txt.Append("Id=").Append(state.OfferedContact.Id);
                    // The event payload is "Id=" followed by the offered contact id, for example
                    // "Id=abc" for a contact whose id is abc.
                    sessionToNotify.AddEvent(new ContactWithdrawnEvent(txt.ToString()));
                }
                catch { }
            }
            // Runs even when sessionToNotify is null or the notification throws, because the empty
            // catch swallows any exception from the try.
            state.OfferedContact = null;
        }
    }
}
