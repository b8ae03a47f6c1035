/*
 * Drives agent and supervisor controls that depend on recording rights, team selection and
 * per-agent timers. It computes the voice-record button state, handles team activation requests,
 * and injects simulated chat and mail contacts. It also arms delayed auto-ready, wrapup-close and
 * auto-dial actions. Each delayed action sets a flag on the agent's AgentStateMachine and
 * registers an entry in AsyncExecutionTimer.Global, keyed by AgentID plus "_ARV", "_WTC" or
 * "_ADV". The matching cancel method clears the flag and removes the entry, and each handler
 * re-checks the flag, so a callback that fires after a cancel does nothing. Recording checks use a
 * Settings entry when one is present and otherwise read a per-activity, per-queue admin flag.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using ZalriRex;
using ZalriRex.Tools;
using ZalriRex.Tools.Collections;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using Belnolia.Client;
using Belnolia.Applications.AgentExtensions;
using Microsoft.JScript;

namespace Belnolia.Applications {
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar {

        /// <summary>
        /// Runs only for a valid session whose active role includes Supervisor. With a supervised
        /// agent selected, it enables VoiceRecord when the supervisor holds power rights over that
        /// agent and is not on the same account. It also sets a tri-state value: true when the
        /// agent's active contact is recording and the agent is in SupervisionVoiceRecordTargets,
        /// null when targeted but not recording, and false otherwise. Without a selection, the
        /// supervisor's own active contact decides.
        /// </summary>
        void HandleVoiceRecordEnableState(IHttpSession Session, StringBuilder SB, List<String> relatedCommands) {
            AgentStateMachine state = Session["agent"] as AgentStateMachine;
            if (state != null && (state.ActiveRole & ClientRoles.Supervisor) != ClientRoles.None && state.Valid) {
                string supervisionSelectedAgentId = state.SupervisionSelectedAgentId;
                if (!string.IsNullOrEmpty(supervisionSelectedAgentId)) {
                    Agent agent = m_AdminAccess.GetAgent(supervisionSelectedAgentId);
                    IHttpSession agentSession = null;
                    // Stays false when the selected agent has no identified session or no agent
                    // state, so the button then offers Start.
                    bool? allowStart = false;
                    bool canStartStop = agent != null && m_AdminAccess.HasSupervisorPowerRight(state.AgentID, agent) == true && !agent.Account.Equals(state.Account);
                    // m_IdentifiedSessions is also read under this lock in
                    // ProcessActionActivateTeams; the target agent's contacts are inspected while
                    // the lock is held.
                    lock (m_IdentifiedSessions) {
                        if (m_IdentifiedSessions.TryGetValue(supervisionSelectedAgentId, out agentSession) && agentSession != null) {
                            AgentStateMachine agtState = agentSession["agent"] as AgentStateMachine;
                            if (agtState != null) {
                                ContactInfo sc = agtState.ActiveContactId == null ? null : agtState.Contacts.Find(agtState.ActiveContactId);
                                if (sc != null && sc.IsRecording == true) {
                                    if (state.SupervisionVoiceRecordTargets.Contains(agtState.AgentID) == true) {
                                        allowStart = true;
                                    } else {
                                        allowStart = false;
                                    }
                                } else if (state.SupervisionVoiceRecordTargets.Contains(agtState.AgentID) == true) {
                                    allowStart = null;
                                } else {
                                    allowStart = false;
                                }
                            }
                        }
                    }
                    EnableAction(Session, CommandCodes.VoiceRecord, canStartStop, allowStart, SB);

                    if (relatedCommands != null && canStartStop == true) {
                        // Null counts as not false. A targeted agent who is not yet recording
                        // (null) therefore gets "Stop recording", the same as an active recording
                        // (true). Only false offers "Start recording".
                        if (allowStart != false)
                            relatedCommands.Add(GlobalObject.escape("Stop recording") + "," + GlobalObject.escape("#VoiceRecord"));
                        else
                            relatedCommands.Add(GlobalObject.escape("Start recording") + "," + GlobalObject.escape("#VoiceRecord"));
                    }
                } else if (state.ActiveContactId != null) {
                    // Reached only with no supervised agent selected. If there is also no active
                    // contact, no VoiceRecord state is sent at all.
                    ContactInfo cInfo = state.Contacts.Find(state.ActiveContactId);

                    // Non-voice contacts, or an id missing from Contacts, disable VoiceRecord with
                    // a false feedback value.
                    if (cInfo != null && cInfo.Media == ContactMedias.Voice) {
                        EnableAction(Session, CommandCodes.VoiceRecord, AgentRecordingAllowed(cInfo, state), AgentRecordingFeedback(cInfo, state), SB);
                    } else {
                        EnableAction(Session, CommandCodes.VoiceRecord, false, false, SB);
                    }
                }
            }
        }

        /// <summary>
        /// Triggers a high-priority pickup for the agent and disables the PriorityPickup command.
        /// The finally block releases the session event lock even if the dispatcher call or
        /// EnableAction throws.
        /// </summary>
        void ProcessActionPriorityPickup(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters) {
            AgentStateMachine state = request.Session["agent"] as AgentStateMachine;
            request.Session.LockEvents();
            try {
                m_Dispatcher.TriggerItem(DispatcherItemTypes.HighPriorityPickup, state.AgentID, "@@HighPriorityPickup", null);
                EnableAction(request.Session, CommandCodes.PriorityPickup, false);
                request.Reject(200);
            } finally {
                request.Session.ReleaseEvents();
            }
        }

        /// <summary>
        /// parameters[0] is a team key and parameters[1] an integer; a value of 1 or more activates
        /// the team. For example, ["T1","0"] deactivates T1. A missing team, an unparsable number
        /// or a short array is swallowed by the empty catch.
        /// </summary>
        void ProcessActionActivateTeam(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters) {
            AgentStateMachine state = request.Session["agent"] as AgentStateMachine;
            if (state != null && state.AllowTeamSelection == true) {
                StringBuilder sb = new StringBuilder(100);

                try {
                    TeamInfo ti = state.Teams[parameters[0]];
                    // The existing description is passed back, so only the active flag changes.
                    ti.InternalRefresh(global::System.Convert.ToInt32(parameters[1]) >= 1, ti.Description);
                    PublishActiveTeams(state.AgentID, state.Teams);
                    sb.Append("event=");
                    // On success, the reply body is "event=" followed by the teams-changed event
                    // text for the caller's own teams.
                    new AgentTeamsChangedEvent(state.Teams).ToStringBuilder(HttpSessionEventFormat.EventText, sb);
                } catch {
                }
                // Sent even after a swallowed exception; the caller may then receive an empty body
                // or a partial "event=".
                request.Response.SendText(sb.ToString());
            } else {
                request.Reject(200);
            }
        }

        /// <summary>
        /// Lets a supervisor change another agent's teams. parameters[0] is the target agent id and
        /// each later entry is "team:flag", for example ["A7","T1:1","T2:0"]. The result goes to
        /// the target's session as an event, while the caller always gets Reject(200).
        /// </summary>
        void ProcessActionActivateTeams(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters) {
            AgentStateMachine state = request.Session["agent"] as AgentStateMachine;
            if (state != null && state.AllowSupTeamSelection == true) {
                AgentStateMachine asm = null;
                // At least one team pair must follow the agent id; otherwise nothing changes.
                if (parameters.Length > 1) {
                    IHttpSession session;
                    lock (m_IdentifiedSessions) {
                        if (m_IdentifiedSessions.TryGetValue(parameters[0], out session) && session != null) {
                            asm = session["agent"] as AgentStateMachine;
                        }
                    }
                    if (asm != null) {
                        StringBuilder sb = new StringBuilder(100);
                        for (int i = 1; i < parameters.Length; i++) {
                            // Each pair is applied on its own. A malformed pair, such as one
                            // without ':' or with an unknown team, is skipped without stopping the
                            // rest.
                            string[] paraset = parameters[i].Split(':');
                            try {
                                TeamInfo ti = asm.Teams[paraset[0]];
                                ti.InternalRefresh(global::System.Convert.ToInt32(paraset[1]) >= 1, ti.Description);
                            } catch {
                            }
                        }
                        // Publishes once after all pairs, even if every pair was skipped.
                        PublishActiveTeams(asm.AgentID, asm.Teams);
                        // session is the reference found under the lock; the event is queued after
                        // the lock is released.
                        session.AddEvent(new AgentTeamsChangedEvent(asm.Teams));
                    }
                }
            }
            request.Reject(200);
        }

        /// <summary>
        /// Builds a connected inbound chat contact with a fresh GUID id and fixed addresses, and
        /// pushes it to the session. It then enables the chat commands so the contact can be
        /// exercised without a real dispatcher contact.
        /// </summary>
        void SimulateChatContact(IHttpSession session) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            ContactInfo cInfo = new ContactInfo(ContactMedias.Chat, Guid.NewGuid().ToString("N"));
            cInfo.ActivityId = "00000000000000000000000000000000";
            cInfo.CampaignId = "00000000000000000000000000000000";
            cInfo.Context = "Support Chat";
            cInfo.Destination = "support@contactcenter.example";
            cInfo.Origin = "customer@contactcenter.example";
            cInfo.State = ContactStates.Connected;
            cInfo.Direction = "I";
            cInfo.InitialDirection = "I";

            // The pre-increment alternates the origin on successive calls. A counter going from 0
            // to 1 gives case 1 (second visitor), and the next call gives case 0 (first visitor).
            switch (++ChatSimCounter % 2) {
                case 0:
                    cInfo.Origin = "first.visitor@chat-one.example";
                    break;
                case 1:
                    cInfo.Origin = "second.visitor@chat-two.example";
                    break;
            }

            // The contact data event is queued before the state event that refers to the same
            // contact.
            session.AddEvent(new ContactDataEvent(cInfo.ToString()));
            session.AddEvent(new ContactStateEvent(cInfo));
            EnableAction(session, CommandCodes.ChatNewCall, true);
            EnableAction(session, CommandCodes.ChatHold, true);
            EnableAction(session, CommandCodes.ChatRetrieve, true);
            EnableAction(session, CommandCodes.ChatHangup, true);
            EnableAction(session, CommandCodes.ChatForward, true);
        }

        /// <summary>
        /// Mail counterpart of SimulateChatContact. It uses a single fixed sender and enables the
        /// mail commands.
        /// </summary>
        void SimulateMailContact(IHttpSession session) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            ContactInfo cInfo = new ContactInfo(ContactMedias.Mail, Guid.NewGuid().ToString("N"));
            cInfo.ActivityId = "00000000000000000000000000000000";
            cInfo.CampaignId = "00000000000000000000000000000000";
            cInfo.Context = "Support Mail";
            cInfo.Destination = "support@contactcenter.example";
            cInfo.Origin = "mail.sender@mail-one.example";
            cInfo.State = ContactStates.Connected;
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
        /// Deny on the contact always wins. Otherwise a "forbidRecordingEnabled" setting overrides
        /// the admin full flag.
        /// </summary>
        bool RecordingForbiddenAllowed(ContactInfo cInfo, AgentStateMachine agtStateMachine) {
            if (cInfo.RecordingForbidden == RecordingAuthorizationMode.Deny) {
                return false;
            }
            if (Settings["forbidRecordingEnabled"] != null) {
                bool res = true;
                // TryParse sets res to false when parsing fails, so a value such as "yes" yields
                // false despite the initial true.
                Boolean.TryParse(Settings["forbidRecordingEnabled"], out res);
                return res;
            } else {
                // With no setting, the admin full flag for the contact's activity and queue
                // decides.
                return agtStateMachine.ReadAdminFullFlag(cInfo.ActivityId, cInfo.Queue);
            }
        }

        /// <summary>
        /// Same rule as RecordingForbiddenAllowed, keyed on "suspendRecordingEnabled".
        /// </summary>
        bool RecordingSuspendedAllowed(ContactInfo cInfo, AgentStateMachine agtStateMachine) {
            if (cInfo.RecordingForbidden == RecordingAuthorizationMode.Deny) {
                return false;
            }

            if (Settings["suspendRecordingEnabled"] != null) {
                bool res = true;
                Boolean.TryParse(Settings["suspendRecordingEnabled"], out res);
                return res;
            } else {
                return agtStateMachine.ReadAdminFullFlag(cInfo.ActivityId, cInfo.Queue);
            }
        }

        /// <summary>
        /// Stricter than the forbid and suspend checks. The contact must be Connected and its mode
        /// exactly Allow, not just "not Deny". The fallback is the admin power flag, not the full
        /// flag.
        /// </summary>
        bool AgentRecordingAllowed(ContactInfo cInfo, AgentStateMachine agtStateMachine) {
            if (cInfo.State != ContactStates.Connected || cInfo.RecordingForbidden != RecordingAuthorizationMode.Allow) {
                return false;
            }
            if (Settings["voiceRecordEnabled"] != null) {
                bool res = true;
                // An unparsable setting gives false, as in the other checks.
                Boolean.TryParse(Settings["voiceRecordEnabled"], out res);
                return res;
            } else {
                return agtStateMachine.ReadAdminPowerFlag(cInfo.ActivityId, cInfo.Queue);
            }
        }

        /// <summary>
        /// The result feeds the VoiceRecord feedback value. When feedback is shown, a connected,
        /// recording contact gives true if the agent started the recording and null if it did not.
        /// Without feedback the result is never null: true only for an agent-started recording,
        /// false otherwise.
        /// </summary>
        bool? AgentRecordingFeedback(ContactInfo cInfo, AgentStateMachine agtStateMachine) {
            bool? res = null;
            bool show = false;
            if (Settings["voiceRecordFeedbackEnabled"] != null) {
                bool visible = true;
                // Parse failure makes visible false, which hides the null case.
                Boolean.TryParse(Settings["voiceRecordFeedbackEnabled"], out visible);
                show = visible;
            } else {
                show = agtStateMachine.ReadAdminPowerFlag(cInfo.ActivityId, cInfo.Queue);
            }

            if (show == true) {
                res = cInfo.State == ContactStates.Connected && cInfo.IsRecording
                    ? (cInfo.AgentIsRecording == true ? (bool?)true : null)
                    : false;
            }
            else {
                res = cInfo.State == ContactStates.Connected && cInfo.IsRecording
                    ? (cInfo.AgentIsRecording == true ? true : false)
                    : false;
            }

            return res;
        }

        /// <summary>
        /// Plain auto-ready with no forced media.
        /// </summary>
        void DelayedAutoReady(IHttpSession session, int delay) {
            DelayedAutoReady(session, delay, false, false, false);
        }

        /// <summary>
        /// The DelayedAutoReady flag prevents arming twice; a second call while armed is ignored.
        /// The forced variant packs session, voice, mail and chat into an array in the order
        /// HandleForcedDelayedReady unpacks them.
        /// </summary>
        void DelayedAutoReady(IHttpSession session, int delay, bool forceVoice, bool forceMail, bool forceChat) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            if (state != null && state.Valid == true && state.DelayedAutoReady == false) {
                state.DelayedAutoReady = true;
                if (forceVoice || forceChat ||forceMail) {
                    // Both variants use the same "_ARV" key, so DelayedAutoReadyCancel removes
                    // either one.
                    AsyncExecutionTimer.Global.Add(state.AgentID + "_ARV", new object[] { session, forceVoice, forceMail, forceChat }, delay, HandleForcedDelayedReady);
                }
                else {
                    AsyncExecutionTimer.Global.Add(state.AgentID + "_ARV", session, delay, HandleDelayedReady);
                }
            }
        }

        /// <summary>
        /// Clears the pause code only when it is the auto-ready-delay code, leaving any pause code
        /// the agent chose. The flag is cleared before the timer entry is removed.
        /// </summary>
        void DelayedAutoReadyCancel(IHttpSession session) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            if (state != null && state.Valid == true && state.DelayedAutoReady == true) {
                if (state.PauseCodeId == WellknownPauseIds.AutoReadyDelay) {
                    state.PauseCodeId = null;
                }
                state.DelayedAutoReady = false;
                AsyncExecutionTimer.Global.Remove(state.AgentID + "_ARV");
            }
        }

        /// <summary>
        /// The flag check makes this a no-op after DelayedAutoReadyCancel, or when the state has
        /// become invalid.
        /// </summary>
        void HandleDelayedReady(object state) {
            IHttpSession session = (IHttpSession)state;
            AgentStateMachine agt = session["agent"] as AgentStateMachine;
            if (agt != null && agt.Valid == true && agt.DelayedAutoReady == true) {
                agt.DelayedAutoReady = false;
                if (agt.PauseCodeId == WellknownPauseIds.AutoReadyDelay) {
                    agt.PauseCodeId = null;
                }
                // The auto-ready-delay pause code is cleared before SetReady, so the agent is not
                // left in that pause.
                SetReady(session, agt, false);
            }
        }

        /// <summary>
        /// Indices 0 to 3 must match the array built in DelayedAutoReady: session, voice, mail,
        /// chat.
        /// </summary>
        void HandleForcedDelayedReady(object state) {
            object[] paras = state as object[];
            IHttpSession session = (IHttpSession)paras[0];
            bool vf = (bool)paras[1];
            bool mf = (bool)paras[2];
            bool cf = (bool)paras[3];
            AgentStateMachine agt = session["agent"] as AgentStateMachine;
            if (agt != null && agt.Valid == true && agt.DelayedAutoReady == true) {
                agt.DelayedAutoReady = false;
                if (agt.PauseCodeId == WellknownPauseIds.AutoReadyDelay) {
                    agt.PauseCodeId = null;
                }
                SetReady(session, agt, vf, mf, cf);
            }
        }

        /// <summary>
        /// Arms a single wrapup-close timer per agent; further calls are ignored while
        /// DelayedWrapupClose is set. The array order (session, contact, forceTerminate,
        /// forceReady, options) matches the indices HandleWrapupClose reads.
        /// </summary>
        void WrapupClose(IHttpSession session, ContactInfo cInfo, bool forceTerminate, bool forceReady, int delay, PostWrapupOption options) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            if (state != null && state.Valid == true && state.DelayedWrapupClose == false) {
                state.DelayedWrapupClose = true;
                AsyncExecutionTimer.Global.Add(state.AgentID + "_WTC", new object[] { session, cInfo, forceTerminate, forceReady, options }, delay, HandleWrapupClose);
            }
        }

        /// <summary>
        /// Clears the flag so a callback that has already fired finds it false and returns.
        /// </summary>
        void WrapupCloseCancel(IHttpSession session) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            if (state != null && state.Valid == true && state.DelayedWrapupClose == true) {
                state.DelayedWrapupClose = false;
                AsyncExecutionTimer.Global.Remove(state.AgentID + "_WTC");
            }
        }

        /// <summary>
        /// Acts only if the contact is still among the agent's contacts. Steps run in order: an
        /// extension-mode contact is marked handled and the method stops. Otherwise it optionally
        /// terminates the contact, sends warnings if the contact survived, and optionally sets the
        /// agent ready for voice.
        /// </summary>
        void HandleWrapupClose(object state) {
            IHttpSession session = (IHttpSession)((object[])state)[0];
            ContactInfo contact = (ContactInfo)((object[])state)[1];
            bool forceTerminate = (bool)((object[])state)[2];
            bool forceReady = (bool)((object[])state)[3];
            PostWrapupOption options = (PostWrapupOption)((object[])state)[4];
            AgentStateMachine agt = session["agent"] as AgentStateMachine;
            if (agt != null && agt.Valid == true && agt.DelayedWrapupClose == true) {
                agt.DelayedWrapupClose = false;
                String logprefix = "WrapupTimeExpired A:" + agt.AgentID + " C:" + contact.Id;
                if (agt.Contacts.Contains(contact)) {
                    if (contact.WrapupExtension == true) {
                        Monitoring.Log("Contact is in extension mode", logprefix, MonitoringLevel.Informational);
                        contact.WrapupHandled = true;
                        // Returning here skips termination, the warnings and the forced ready.
                        return;
                    }
                    if (forceTerminate) {
                        Monitoring.Log("Requesting contact termination", logprefix, MonitoringLevel.Informational);
                        // Termination is called with no request and only the contact id. Its
                        // success is judged afterwards by whether the contact left the agent's
                        // list.
                        ProcessActionTerminateContact(null, session, agt, null, new string[] { contact.Id });
                        if (agt.Contacts.Contains(contact)) {
                            Monitoring.Log("Contact could not be terminated", logprefix, MonitoringLevel.Informational);
                        }
                    }
                    try {
                        // Warnings go out only when the contact is still present, either because
                        // no termination was requested or because termination failed.
                        if (agt.Contacts.Contains(contact)) {
                            // options is a bit set, so both the agent and supervisor warnings can
                            // be sent.
                            if ((options & PostWrapupOption.AgentWarning) == PostWrapupOption.AgentWarning) {
                                session.AddEvent(new AgentWarningEvent(WarningCodes.WrapupElapsed, "Wrapup duration elapsed"));
                            }
                            if ((options & PostWrapupOption.SupervisorWarning) == PostWrapupOption.SupervisorWarning) {
                                // m_SupEventsList is shared, so additions take its lock. Data
                                // holds the warning level, a zero, the agent account and the text,
                                // each formatted with the invariant culture.
                                lock (m_SupEventsList) {
                                    m_SupEventsList.Add(
                                    new SupervisionLoopItem {
                                        SourceId = MessageDestinations.Supervisors.ToString() + "_" + agt.AgentID,
                                        DataKey = "@@Message",
                                        Data = new string[] { ((int)MessageLevels.Warning).ToString(global::System.Globalization.CultureInfo.InvariantCulture),
                                                              0.ToString(global::System.Globalization.CultureInfo.InvariantCulture),
                                                              agt.Account,
                                                              "Wrapup duration elapsed"
                                                            }
                                    });
                                }
                            }
                        }
                    } catch (Exception x) {
                        // A failure while warning is logged and does not prevent the ready step
                        // below.
                        Monitoring.Log(x);
                    }
                    try {
                        // Runs whether or not termination succeeded. Only voice contacts qualify,
                        // and the contact is marked handled only when CanGetMoreVoice allows the
                        // agent to take more voice.
                        if (forceReady && contact.Media == ContactMedias.Voice) {
                            bool stop;
                            if (CanGetMoreVoice(agt, out stop, true) == true) {
                                Monitoring.Log("Setting agent ready for voice", logprefix, MonitoringLevel.Informational);
                                SetReady(session, agt, false);
                                contact.WrapupHandled = true;
                            } else {
                                Monitoring.Log("Cannot force agent ready", logprefix, MonitoringLevel.Informational);
                            }
                        }
                    } catch (Exception x) {
                        Monitoring.Log(x);
                    }
                }
            }
        }

        /// <summary>
        /// One pending auto-dial per agent under the "_ADV" key. The contact and destination travel
        /// in the array that HandleDelayedDial reads by index.
        /// </summary>
        void DelayedAutoDial(IHttpSession session, ContactInfo cInfo, string autoDialDestination, int delay) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            if (state != null && state.Valid == true && state.DelayedAutoDial == false) {
                state.DelayedAutoDial = true;
                AsyncExecutionTimer.Global.Add(state.AgentID + "_ADV", new object[] { session, cInfo, autoDialDestination }, delay, HandleDelayedDial);
            }
        }

        /// <summary>
        /// The flag is cleared first, so a handler firing concurrently returns early. If Remove
        /// returns null, the code waits 50 ms and calls Remove once more.
        /// </summary>
        void DelayedAutoDialCancel(IHttpSession session) {
            AgentStateMachine state = session["agent"] as AgentStateMachine;
            if (state != null && state.Valid == true && state.DelayedAutoDial == true) {
                state.DelayedAutoDial = false;
                if (AsyncExecutionTimer.Global.Remove(state.AgentID + "_ADV") == null) {
                    global::System.Threading.Thread.Sleep(50);
                    AsyncExecutionTimer.Global.Remove(state.AgentID + "_ADV");
                }
            }
        }

        /// <summary>
        /// Re-checks the flag so a cancelled dial does nothing. Otherwise it clears the flag,
        /// disables Extend and restarts the contact's progress, then asks the dispatcher for a
        /// voice trial call using the agent id, the destination and the contact id.
        /// </summary>
        void HandleDelayedDial(object state) {
            IHttpSession session = (IHttpSession)((object[])state)[0];
            ContactInfo cInfo = (ContactInfo)((object[])state)[1];
            string dest = (string)((object[])state)[2];
            AgentStateMachine agt = session["agent"] as AgentStateMachine;
            if (agt != null && agt.Valid == true && agt.DelayedAutoDial == true) {
                agt.DelayedAutoDial = false;
                EnableActionIfChanged(session, CommandCodes.Extend, false, false);
                // The -1 values in the Extend progress event are sent together with the disable,
                // as the progress reset for the dial.
                session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
                if (cInfo != null) {
                    cInfo.ResetProgressStart();
                }
                m_Dispatcher.DoVoiceTrialCall(agt.AgentID, dest, cInfo.Id);
            }
        }

        /// <summary>
        /// Sends "Id=&lt;offered contact id&gt;" to sessionToNotify when one is given; any
        /// exception there is swallowed. OfferedContact is always cleared, even with no session to
        /// notify or a failed send.
        /// </summary>
        void SendContactWithdrawn(AgentStateMachine state, IHttpSession sessionToNotify) {
            StringBuilder sb = null;
            if (sessionToNotify != null) {
                try {
                    sb = new StringBuilder();
                    sb.Append("Id=").Append(state.OfferedContact.Id);
                    sessionToNotify.AddEvent(new ContactWithdrawnEvent(sb.ToString()));
                } catch {
                }
            }
            state.OfferedContact = null;
        }
    }
}
