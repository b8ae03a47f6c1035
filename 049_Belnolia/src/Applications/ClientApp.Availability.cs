/*
 * Keeps an agent's availability per media (voice, mail, chat), its pause state and its ready state
 * in step with the dispatcher and the client session. HTTP action handlers read the
 * AgentStateMachine stored in the session under "agent", parse their parameters and call
 * SetAvailableVoice, SetAvailableMail, SetAvailableChat or SetReady. Those ask CanGetMore... for
 * capacity, notify the dispatcher and finish in SetAvailableState, which recomputes Pause, writes
 * agent item data and calls GenerateClientStateEvent. Most multi-step updates sit between
 * session.LockEvents and a ReleaseEvents in a finally block, so the client's events are batched.
 * Qualification arrives either as an HTTP action or as a dispatcher trigger, and both paths end in
 * the bool ProcessActionSetQualification overload, which may then schedule or run the wrapup
 * close.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZalriRex.Dispatcher;
using ZalriRex.ApplicationServer;
using ZalriRex.Admin;
using ZalriRex;
using System.Xml;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, AgentExtensions.IAgentExtensionRegistrar
    {
        /// <summary>
        /// Short form with NoEvent false and no builder, so the Ready action is refreshed and a
        /// client state event is produced.
        /// </summary>
        void SetAvailableState(IHttpSession session, AgentStateMachine state, bool NoPause)
        {
            SetAvailableState(session, state, NoPause, false, null);
        }

        /// <summary>
        /// Derives Pause from the three media flags and the open contacts, then publishes the
        /// result in three ways: the Pause action, dispatcher item data, and (unless NoEvent) the
        /// Ready action plus a client state event. NoPause stops an automatic switch into pause,
        /// and NoEvent suppresses both the VoiceConnectionNotNeeded trigger and the client updates.
        /// </summary>
        void SetAvailableState(IHttpSession session, AgentStateMachine state, bool NoPause, bool NoEvent, StringBuilder SB)
        {
            // Compact code of the available media in fixed order V, M, C; for example voice and
            // chat give "VC", and nothing available gives an empty string.
            StringBuilder availableInfo = new StringBuilder();

            // State must be Pause until an agent pickup anything
            if (state.AvailableVoice || state.AvailableMail || state.AvailableChat)
            {
                state.Pause = false;
                state.PauseCodeId = null;
            }
            // Pause is forced on only when no media is available and no contact is held; an agent
            // still holding a contact in wrapup is not paused here.
            if ((!state.AvailableVoice && !state.AvailableMail && !state.AvailableChat) && (state.Contacts.Count == 0) && !NoPause)
                state.Pause = true;

            // The Pause action's checked state mirrors the Pause value that has just been
            // computed.
            EnableAction(session, CommandCodes.Pause, true, state.Pause);

            if (state.AvailableVoice)
                availableInfo.Append('V');
            if (state.AvailableMail)
                availableInfo.Append('M');
            if (state.AvailableChat)
                availableInfo.Append('C');

            // The three keys are written together; an empty pause code becomes string.Empty, and
            // Pause is sent as the bool's text form, "True" or "False".
            m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, state.AgentID, new string[] {
                "@@Available",
                "@@PauseCodeId",
                "@@Pause"},
                new string[] {
                availableInfo.ToString(),
                string.IsNullOrEmpty(state.PauseCodeId) ? string.Empty : state.PauseCodeId,
                state.Pause.ToString() }
            );

            // A paused agent with no contacts is told through this trigger that the voice
            // connection is no longer needed.
            if (state.Pause && state.Contacts.Count == 0 && !NoEvent)
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@VoiceConnectionNotNeeded", null);

            // These read whether each wait action is currently enabled in the client, which is not
            // the same as the media actually being available.
            var voice = state.StandardActions[CommandCodes.WaitForCall].Enabled;
            var chat = state.StandardActions[CommandCodes.WaitForChat].Enabled;
            var mail = state.StandardActions[CommandCodes.WaitForMail].Enabled;

            var readEnabled = voice || chat || mail;
            // True when some media has its wait action enabled but is not yet available, meaning
            // the agent is not ready on every media it could take.
            var disableRead = (voice && !state.AvailableVoice) || (chat && !state.AvailableChat) || (mail && !state.AvailableMail);

            // Tri-state for the Ready action: true when every enabled wait media is available,
            // null when only some media is available, false when none is. For example, with voice
            // and chat enabled, AvailableVoice true and AvailableChat false, disableRead is true
            // and the result is null.
            bool? enabled = readEnabled && !disableRead ? (bool?)true : (state.AvailableVoice || state.AvailableChat || state.AvailableMail ? (bool?)null : (bool?)false);

            // EnableActionIfChanged receives SB, so callers that pass a builder get the change
            // recorded there.
            if (!NoEvent)
            {
                EnableActionIfChanged(session, CommandCodes.Ready, readEnabled, enabled, SB);
                GenerateClientStateEvent(session, state);
            }
        }

        /// <summary>
        /// One flag forces all three media at once; ProcessActionReady passes true.
        /// </summary>
        void SetReady(IHttpSession session, AgentStateMachine state, bool forceReady)
        {
            SetReady(session, state, forceReady, forceReady, forceReady);
        }

        /// <summary>
        /// Makes the agent ready on every media it still has capacity for. A forced media has its
        /// AutoReady flag set, and only media whose AutoReady flag is set are reported to the
        /// dispatcher as newly available.
        /// </summary>
        void SetReady(IHttpSession session, AgentStateMachine state, bool forceReadyVoice, bool forceReadyMail, bool forceReadyChat)
        {
            // Cancels any pending automatic ready, so it cannot fire again after this explicit
            // change.
            DelayedAutoReadyCancel(session);
            // Events are held from here until the finally block, so all action updates and the
            // state event reach the client together.
            session.LockEvents();

            bool updatedAvailableVoice = false, updatedAvailableChat = false, updatedAvailableMail = false;
            bool restrictedOutbound;

            // The inverse of the voice force flag is passed to CanGetMoreVoice, which fills
            // restrictedOutbound as well.
            bool voice = CanGetMoreVoice(state, out restrictedOutbound, !forceReadyVoice);

            bool mail = CanGetMoreMail(state);
            bool chat = CanGetMoreChat(state);

            // Force flags persist in the AutoReady fields, so later non-forced calls keep
            // re-readying those media.
            if (forceReadyVoice)
                state.AutoReadyVoice = true;
            if (forceReadyMail)
                state.AutoReadyMail = true;
            if (forceReadyChat)
                state.AutoReadyChat = true;

            try
            {
                // A change in outbound restriction also counts as a voice change. This branch
                // stores the restriction and marks voice for the dispatcher list, but it does not
                // assign AvailableVoice itself.
                if (state.AvailableVoice != voice || state.RestrictedOutbound != restrictedOutbound)
                {
                    if (state.AutoReadyVoice)
                    {
                        state.RestrictedOutbound = restrictedOutbound;
                        updatedAvailableVoice = true;
                    }
                }

                // Chat and mail take their new availability directly from capacity, but only while
                // their AutoReady flag is set.
                if (state.AvailableChat != chat)
                {
                    if (state.AutoReadyChat)
                    {
                        state.AvailableChat = chat;
                        updatedAvailableChat = true;
                    }
                }

                if (state.AvailableMail != mail)
                {
                    if (state.AutoReadyMail)
                    {
                        state.AvailableMail = mail;
                        updatedAvailableMail = true;
                    }
                }

                // WaitForCall stays disabled while a voice availability update is being sent, and
                // is enabled only when there is capacity and no update.
                EnableAction(session, CommandCodes.WaitForCall, !updatedAvailableVoice && voice, state.AvailableVoice);
                EnableAction(session, CommandCodes.WaitForMail, mail, state.AvailableMail);
                EnableAction(session, CommandCodes.WaitForChat, chat, state.AvailableChat);

                // Search mode needs voice capacity without an outbound restriction.
                EnableAction(session, CommandCodes.SearchMode, voice && !restrictedOutbound);
                EnableAction(session, CommandCodes.ContactPickup, voice || mail || chat);

                // Any forced media lifts the pause before SetAvailableState recomputes it.
                if (forceReadyVoice || forceReadyMail || forceReadyChat)
                    state.Pause = false;

                // Recomputes Pause and publishes the state; this overload passes NoPause false.
                SetAvailableState(session, state);

                List<AgentMediaAvailability> mediaList = new List<AgentMediaAvailability>(); ;

                // Only the media changed above are listed; each is reported as available, with
                // noPause false and 0 as the fourth argument.
                if (updatedAvailableVoice)
                    mediaList.Add(new AgentMediaAvailability(MediaType.Voice, true, false, 0, restrictedOutbound));
                if (updatedAvailableChat)
                    mediaList.Add(new AgentMediaAvailability(MediaType.Chat, true, false, 0));
                if (updatedAvailableMail)
                    mediaList.Add(new AgentMediaAvailability(MediaType.Mail, true, false, 0));

                // Agents flagged IndirectAvailable go through the indirect dispatcher call; an
                // empty list is still sent when nothing changed.
                if (state.IndirectAvailable)
                    m_Dispatcher.SetIndirectAgentAvailable(state.AgentID, mediaList);
                else
                    m_Dispatcher.SetAgentAvailable(state.AgentID, mediaList);
            }
            finally
            {
                // Released in finally, so an exception cannot leave the session's events locked.
                session.ReleaseEvents();
            }
        }

        /// <summary>
        /// Sends a client state event only when the derived state differs from LastAgentStateCode:
        /// OnLine while any contact is held, otherwise Pause or Waiting. It then tracks voice
        /// wrapup and fires WrapupStateChanged only on a transition.
        /// </summary>
        void GenerateClientStateEvent(IHttpSession session, AgentStateMachine state)
        {
            if (state.Contacts.Count > 0)
            {
                if (state.LastAgentStateCode != Belnolia.Client.AgentsStateCode.OnLine)
                {
                    state.LastAgentStateCode = Belnolia.Client.AgentsStateCode.OnLine;
                    session.AddEvent(new ClientStateEvent(Belnolia.Client.AgentsStateCode.OnLine, null));
                }
            }
            else
            {
                if (state.Pause)
                {
                    // A new non-null pause code re-sends the Pause event even when the agent was
                    // already paused; for example, switching from code A to code B sends a second
                    // event. A null code does not re-send it.
                    if (state.LastAgentStateCode != Belnolia.Client.AgentsStateCode.Pause ||
                       (state.PauseCodeId != null && !state.PauseCodeId.Equals(state.LastPauseCodeId)))
                    {

                        state.LastAgentStateCode = Belnolia.Client.AgentsStateCode.Pause;
                        state.LastPauseCodeId = state.PauseCodeId;
                        session.AddEvent(new ClientStateEvent(Belnolia.Client.AgentsStateCode.Pause, state.PauseCodeId));
                    }
                }
                else
                {
                    if (state.LastAgentStateCode != Belnolia.Client.AgentsStateCode.Waiting)
                    {
                        state.LastAgentStateCode = Belnolia.Client.AgentsStateCode.Waiting;
                        session.AddEvent(new ClientStateEvent(Belnolia.Client.AgentsStateCode.Waiting, null));
                    }
                }
            }

            // Counts voice contacts in wrapup ('D'), ignores those in state 'X', and resets to 0
            // at the first voice contact in any other state.
            int countWrapup = 0;

            // Contacts are enumerated under the lock on state, the same lock
            // ProcessActionSetQualification takes while it searches the list.
            lock (state)
            {
                foreach (ContactInfo contactInfo in state.Contacts)
                {
                    // Example: voice contacts [D, X] give 1 and wrapup is on; [D, another state]
                    // gives 0 because the loop stops there. Non-voice contacts are ignored.
                    if (contactInfo.Media == 'V')
                    {
                        if (contactInfo.State == 'D')
                            countWrapup++;
                        else if (contactInfo.State != 'X')
                        {
                            countWrapup = 0;
                            break;
                        }
                    }
                }
            }

            // The trigger carries true or false and fires only when WrapupVoice actually flips.
            if (countWrapup > 0)
            {
                if (!state.WrapupVoice)
                {
                    state.WrapupVoice = true;
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@WrapupStateChanged", true);
                }
            }
            else if (state.WrapupVoice)
            {
                state.WrapupVoice = false;
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@WrapupStateChanged", false);
            }
        }

        /// <summary>
        /// Short form with noPause false.
        /// </summary>
        void SetAvailableVoice(IHttpSession session, AgentStateMachine state, bool available)
        {
            SetAvailableVoice(session, state, available, false);
        }
        
        /// <summary>
        /// Sets voice availability, clamped to capacity. The dispatcher is notified and the state
        /// is republished only when availability or the outbound restriction differs from what is
        /// stored; otherwise only the WaitForCall action is refreshed.
        /// </summary>
        void SetAvailableVoice(IHttpSession session, AgentStateMachine state, bool available, bool noPause)
        {
            // Any pending automatic ready is cancelled first, so it cannot override this explicit
            // request.
            DelayedAutoReadyCancel(session);

            bool restrictedOutbound;
            bool voice = CanGetMoreVoice(state, out restrictedOutbound);

            // A request to become available without voice capacity is turned into unavailable.
            if (available && !voice)
                available = false;

            if (state.AvailableVoice != available || state.RestrictedOutbound != restrictedOutbound) 
            {
                // The restriction is stored before notifying the dispatcher; AvailableVoice itself
                // is not assigned in this method.
                state.RestrictedOutbound = restrictedOutbound;

                session.LockEvents();

                try
                {
                    // Only becoming available respects IndirectAvailable; becoming unavailable
                    // always uses the direct SetAgentAvailable call. Both pass -1 as the fourth
                    // argument.
                    if (available)
                    {
                        if (state.IndirectAvailable)
                            m_Dispatcher.SetIndirectAgentAvailable(state.AgentID, new AgentMediaAvailability(MediaType.Voice, true, noPause, -1, restrictedOutbound));
                        else
                            m_Dispatcher.SetAgentAvailable(state.AgentID, new AgentMediaAvailability(MediaType.Voice, true, noPause, -1, restrictedOutbound));
                        // While voice is available, WaitForCall is disabled and unchecked.
                        EnableActionIfChanged(session, CommandCodes.WaitForCall, false, false);
                    }
                    else
                    {
                        m_Dispatcher.SetAgentAvailable(state.AgentID, new AgentMediaAvailability(MediaType.Voice, false, noPause, -1, restrictedOutbound));
                        // After leaving voice, WaitForCall is re-enabled only if there is capacity
                        // for more voice.
                        EnableActionIfChanged(session, CommandCodes.WaitForCall, voice, false);
                    }

                    // noPause is passed through, so a caller can drop voice without
                    // SetAvailableState forcing a pause.
                    SetAvailableState(session, state, noPause);
                }
                finally
                {
                    session.ReleaseEvents();
                }
            }
            else
                EnableActionIfChanged(session, CommandCodes.WaitForCall, available || voice, available);
        }

        /// <summary>
        /// Short form with noPause false.
        /// </summary>
        void SetAvailableMail(IHttpSession session, AgentStateMachine state, bool available)
        {
            SetAvailableMail(session, state, available, false);
        }

        /// <summary>
        /// Same pattern as voice, but mail stores the new AvailableMail itself and always uses the
        /// direct dispatcher call.
        /// </summary>
        void SetAvailableMail(IHttpSession session, AgentStateMachine state, bool available, bool noPause)
        {
            bool mail = CanGetMoreMail(state);

            if (available && !mail)
                available = false;

            if (state.AvailableMail != available)
            {
                state.AvailableMail = available;

                session.LockEvents();

                try
                {
                    m_Dispatcher.SetAgentAvailable(state.AgentID, new AgentMediaAvailability(MediaType.Mail, state.AvailableMail, noPause, -1));
                    // The action stays enabled while mail is available, so the agent can switch it
                    // off, and also while there is capacity to switch it on.
                    EnableAction(session, CommandCodes.WaitForMail, state.AvailableMail || mail, state.AvailableMail);
                    SetAvailableState(session, state, noPause);
                }
                finally
                {
                    session.ReleaseEvents();
                }
            }
            else
                EnableActionIfChanged(session, CommandCodes.WaitForMail, state.AvailableMail || mail, state.AvailableMail);
        }

        /// <summary>
        /// Short form with noPause false.
        /// </summary>
        void SetAvailableChat(IHttpSession session, AgentStateMachine state, bool available)
        {
            SetAvailableChat(session, state, available, false);
        }

        /// <summary>
        /// Mirrors SetAvailableMail for chat: clamp to capacity, store, notify the dispatcher
        /// directly, refresh WaitForChat, then republish the state.
        /// </summary>
        void SetAvailableChat(IHttpSession session, AgentStateMachine state, bool available, bool noPause)
        {
            bool chat = CanGetMoreChat(state);

            if (available && !chat)
                available = false;

            if (state.AvailableChat != available)
            {
                state.AvailableChat = available;

                session.LockEvents();

                try
                {
                    m_Dispatcher.SetAgentAvailable(state.AgentID, new AgentMediaAvailability(MediaType.Chat, state.AvailableChat, noPause, -1));
                    EnableAction(session, CommandCodes.WaitForChat, state.AvailableChat || chat, state.AvailableChat);
                    SetAvailableState(session, state, noPause);
                }
                finally
                {
                    session.ReleaseEvents();
                }
            }
            else
                EnableActionIfChanged(session, CommandCodes.WaitForChat, state.AvailableChat || chat, state.AvailableChat);
        }

        /// <summary>
        /// Toggle by default. An integer first parameter sets availability explicitly (non-zero
        /// means available), and an integer second parameter sets noPause. For example, parameters
        /// "1","1" make voice available without touching AutoReadyVoice, and no parameters flip the
        /// current value.
        /// </summary>
        void ProcessActionAvailableVoice(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            DelayedAutoReadyCancel(request.Session);
            var state = request.Session["agent"] as AgentStateMachine;
            var available = !state.AvailableVoice;
            var noPause = false;

            if (parameters.Length > 0)
            {
                int v;

                if (int.TryParse(parameters[0], out v))
                    available = v != 0;

                if (parameters.Length>1)
                    if (int.TryParse(parameters[1], out v))
                        noPause = v != 0;
            }
            // A noPause change is treated as temporary and leaves the sticky AutoReady choice as
            // it was.
            if (!noPause)
                state.AutoReadyVoice = available;
            // Equal values skip the call entirely, so the WaitForCall action is not refreshed
            // either.
            if (available != state.AvailableVoice)
                SetAvailableVoice(request.Session, state, available, noPause);

            // Reject(200) is used as the plain success response for these actions.
            request.Reject(200);
        }

        /// <summary>
        /// Same parameter handling as the voice action, for mail; unlike voice it does not cancel a
        /// pending automatic ready.
        /// </summary>
        void ProcessActionAvailableMail(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var available = !state.AvailableMail;
            var noPause = false;

            if (parameters.Length > 0)
            {
                int v;

                if (int.TryParse(parameters[0], out v))
                    available = v != 0;

                if (parameters.Length > 1)
                    if (int.TryParse(parameters[1], out v))
                        noPause = v != 0;
            }
            if (!noPause)
                state.AutoReadyMail = available;
            if (available != state.AvailableMail)
                SetAvailableMail(request.Session, state, available, noPause);

            request.Reject(200);
        }

        /// <summary>
        /// Same parameter handling as the voice action, for chat.
        /// </summary>
        void ProcessActionAvailableChat(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            var available = !state.AvailableChat;
            var noPause = false;

            if (parameters.Length > 0)
            {
                int v;

                if (int.TryParse(parameters[0], out v))
                    available = v != 0;

                if (parameters.Length > 1)
                    if (int.TryParse(parameters[1], out v))
                        noPause = v != 0;
            }
            if (!noPause)
                state.AutoReadyChat = available;
            if (available != state.AvailableChat)
                SetAvailableChat(request.Session, state, available, noPause);

            request.Reject(200);
        }

        /// <summary>
        /// Pauses the agent on every media. An optional first parameter is stored as the pause
        /// code, and each media that was available is reported to the dispatcher as unavailable.
        /// </summary>
        void ProcessActionPause(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            DelayedAutoReadyCancel(request.Session);
            var state = request.Session["agent"] as AgentStateMachine;

            request.Session.LockEvents();

            var voice = false;
            var chat = false;
            var mail = false;

            // enable or disable standard actions
            var waitCallEnabled = false;
            var waitMailEnabled = false;
            var waitChatEnabled = false;

            bool restrictedOutbound;

            // Capacity is read before the flags are cleared, so the wait actions can still be
            // offered while paused.
            waitCallEnabled = CanGetMoreVoice(state, out restrictedOutbound);
            waitMailEnabled = CanGetMoreMail(state);
            waitChatEnabled = CanGetMoreChat(state);
            // Clearing AutoReady stops later non-forced SetReady calls from making the agent ready
            // again.
            state.AutoReadyVoice = false;
            state.AutoReadyMail = false;
            state.AutoReadyChat = false;

            try
            {
                // For voice only the restriction is cleared and the change is remembered; the
                // voice flag itself is left for the dispatcher list below.
                if (state.AvailableVoice)
                {
                    state.RestrictedOutbound = false;
                    voice = true;
                }
                if (state.AvailableChat)
                {
                    state.AvailableChat = false;
                    chat = true;
                }
                if (state.AvailableMail)
                {
                    state.AvailableMail = false;
                    mail = true;
                }

                // WaitForCall gets no checked-state argument here, unlike mail and chat.
                EnableAction(request.Session, CommandCodes.WaitForCall, waitCallEnabled);
                EnableAction(request.Session, CommandCodes.WaitForMail, waitMailEnabled, state.AvailableMail);
                EnableAction(request.Session, CommandCodes.WaitForChat, waitChatEnabled, state.AvailableChat);
                EnableAction(request.Session, CommandCodes.SearchMode, waitCallEnabled && !restrictedOutbound);
                EnableAction(request.Session, CommandCodes.ContactPickup, waitCallEnabled || waitChatEnabled || waitMailEnabled);

                // Pause and the code are set before SetAvailableState so they are published in the
                // item data.
                state.Pause = true;

                if (parameters.Length > 0)
                    state.PauseCodeId = parameters[0];

                SetAvailableState(request.Session, state);

                // SetAvailableState clears Pause and PauseCodeId while any media is still flagged
                // available, for example AvailableVoice, which this method does not clear;
                // assigning them again restores the paused state afterwards.
                state.Pause = true;

                if (parameters.Length > 0)
                    state.PauseCodeId = parameters[0];

                // Lists only the media that were available, each reported as unavailable with 0 as
                // the fourth argument.
                List<AgentMediaAvailability> mediaList = new List<AgentMediaAvailability>();
                if (voice)
                    mediaList.Add(new AgentMediaAvailability(MediaType.Voice, false, false, 0, false));
                if (chat)
                    mediaList.Add(new AgentMediaAvailability(MediaType.Chat, false, false, 0));
                if (mail)
                    mediaList.Add(new AgentMediaAvailability(MediaType.Mail, false, false, 0));

                // Always the direct call, whatever IndirectAvailable holds.
                m_Dispatcher.SetAgentAvailable(state.AgentID, mediaList);
                request.Reject(200);
            }
            finally
            {
                request.Session.ReleaseEvents();
            }
        }

        /// <summary>
        /// Ready forces all three media through SetReady, which also sets their AutoReady flags.
        /// </summary>
        void ProcessActionReady(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            DelayedAutoReadyCancel(request.Session);
            var state = request.Session["agent"] as AgentStateMachine;

            SetReady(request.Session, state, true);

            request.Reject(200);
        }

        /// <summary>
        /// Returns the contact's context data as XML. The contact is the one named by the first
        /// parameter, or else the active contact, and the history is loaded when it is not cached;
        /// the response is 404 when no data can be produced.
        /// </summary>
        void ProcessActionShowHistory(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;
            ContactInfo cInfo = null;

            if (parameters.Length > 0)
                cInfo = state.Contacts.Find(parameters[0]);
            else if (!string.IsNullOrEmpty(state.ActiveContactId))
                cInfo = state.Contacts.Find(state.ActiveContactId);

            // Contacts without a contact list id have no history to fetch.
            if (cInfo != null && !string.IsNullOrEmpty(cInfo.ContactListId))
            {
                XmlNode history = null;

                if (cInfo.ContextData != null)
                    history = cInfo.ContextData.SelectSingleNode("contextdata/history");

                // Reloads when there is no history node or it is empty; a non-empty cached history
                // is returned as is.
                if (history == null || !history.HasChildNodes)
                {
                    int count = 0;

                    // Count defaults to 0 when the second parameter is absent or not an integer.
                    if (parameters.Length > 1)
                        int.TryParse(parameters[1], out count);

                    // Load failures are swallowed; the code then falls through to any existing
                    // ContextData, or to 404.
                    try
                    {
                        cInfo.ContextData = ContextData.GetContextData(m_AdminAccess.GetCampaign(cInfo.CampaignId), null, cInfo.ContactListId, count);
                    }
                    catch
                    {
                    }
                }

                if (cInfo.ContextData != null)
                {
                    request.Response.SendText(cInfo.ContextData.OuterXml);
                    return;
                }
            }

            request.Reject(404);
        }

        /// <summary>
        /// Dispatcher trigger that qualifies a contact on behalf of the session holding it. It
        /// turns the request model into the same parameter array the HTTP action uses and hands it
        /// to the shared overload.
        /// </summary>
        void OnSetQualification(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            if (itemType == DispatcherItemTypes.Contact)
            {
                try
                {
                    var request = parameters as Api.Realtime.Models.ContactQualificationRequest;
                    if (request == null)
                    {
                        BaseApplication.Monitoring.Log("Invalid trigger parameters", "OnSetQualification");
                        return;
                    }

                    IHttpSession[] sessions;

                    // Sessions are copied under the lock so the per-session work below runs
                    // without holding m_IdentifiedSessions.
                    lock (m_IdentifiedSessions)
                    {
                        sessions = new IHttpSession[m_IdentifiedSessions.Count];
                        m_IdentifiedSessions.Values.CopyTo(sessions, 0);
                    }

                    foreach (var session in sessions)
                    {
                        var state = session["agent"] as AgentStateMachine;
                        // Sessions without an agent state are skipped.
                        var cInfo = state != null ? state.Contacts.Find(itemId) : null;

                        if (cInfo != null)
                        {
                            // Array layout: [contactId, qualificationId, then tagged VAL=, DTE=,
                            // NUM=, BY= entries], read by the parser in the bool overload.
                            List<string> parms = new List<string>();
                            parms.Add(itemId);
                            parms.Add(request.QualificationId);

                            if (request.QualificationValue.HasValue)
                                parms.Add(string.Format("VAL={0}", request.QualificationValue.Value));

                            if (request.CallbackRequest != null)
                            {
                                // The callback date is written as twelve digits in yyyyMMddHHmm
                                // format.
                                parms.Add("DTE=" + request.CallbackRequest.CallbackDate.ToString("yyyyMMddHHmm"));
                                // "*" stands for no specific number, which is the parser's own
                                // default.
                                parms.Add("NUM=" + (request.CallbackRequest.CallbackPhone ?? "*"));
                                parms.Add("BY=" + request.CallbackRequest.CallbackTargetAgent);
                            }

                            // The UUI is kept locally only when the dispatcher accepts the new
                            // item data.
                            if (!string.IsNullOrEmpty(request.UUI))
                                if (m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, itemId, "@@UUI", request.UUI))
                                    cInfo.UUI = request.UUI;

                            ProcessActionSetQualification(session, state, cInfo, parms.ToArray());

                            // Stops at the first session holding the contact, whatever the
                            // qualification result.
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BaseApplication.Monitoring.Log(ex, "OnSetQualification");
                }
                // Reached when no session holds the contact, and also after an exception has been
                // logged.
                BaseApplication.Monitoring.Log(string.Concat("Contact ", itemId, " not found"), "OnSetQualification");
            }
            else
                BaseApplication.Monitoring.Log("Unknow trigger type", "OnSetQualification");
        }

        /// <summary>
        /// HTTP qualification: parameter 0 is a contact id, or "*" for the active contact, and
        /// parameter 1 is the qualification. The reply text is "Success" or "Failed"; with fewer
        /// than two parameters this method writes no response.
        /// </summary>
        void ProcessActionSetQualification(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;

            if (parameters.Length > 1)
            {
                ContactInfo cInfo = null;
                var contactId = parameters[0];
                BaseApplication.Monitoring.Log("Qualification requested with parameters: " + string.Join(" \\ ", parameters), "BelnoliaClient");
                
                // The contact search runs under the same lock on state that
                // GenerateClientStateEvent takes while it reads the contact list.
                lock (state)
                {
                    if (contactId == "*")
                        contactId = state.ActiveContactId;

                    for (var i = 0; i < state.Contacts.Count; i++)
                        if (state.Contacts[i].Id == contactId)
                        {
                            cInfo = state.Contacts[i];
                            break;
                        }

                    if (cInfo == null)
                    {
                        BaseApplication.Monitoring.Log("Qualification request rejected because no contact info", "BelnoliaClient");
                        request.Response.SendText("Failed");
                        return;
                    }
                    
                    // Contacts that are neither real nor in preview cannot be qualified.
                    if (cInfo != null && !cInfo.RealContact && !cInfo.IsPreview)
                    {
                        BaseApplication.Monitoring.Log("Qualification request rejected because not a real contact, not in preview", "BelnoliaClient");
                        request.Response.SendText("Failed");
                        return;
                    }
                }

                // Qualification runs outside the lock.
                if (ProcessActionSetQualification(request.Session, state, cInfo, parameters))
                    request.Response.SendText("Success");
                else
                    request.Response.SendText("Failed");
            }
        }

        /// <summary>
        /// Parses the optional arguments, applies the qualification through SetQualification and,
        /// for a contact in wrapup, reschedules or runs the wrapup close. Returns false when the
        /// qualification is skipped or fails, and also on any exception.
        /// </summary>
        bool ProcessActionSetQualification(IHttpSession session, AgentStateMachine state, ContactInfo cInfo, string[] parameters)
        {
            try
            {
                var qualification = parameters[1];
                string date = null;
                string number = "*";
                string consultedBy = null;
                // -1 stays the value when no usable VAL is given.
                int val = -1;

                try
                {
                    // A seventh positional parameter is tried as the value first; a later VAL=
                    // entry overrides it, and parse failures are ignored.
                    if (parameters.Length > 6)
                        val = int.Parse(parameters[6]);
                }
                catch
                {
                }

                // Tagged entries are read from index 2 on, and a bare tag such as "NUM=" is
                // skipped, so the number stays "*".
                for (var i = 2; i < parameters.Length; i++)
                {
                    if (parameters[i].StartsWith("DTE=") && parameters[i].Length > "DTE=".Length)
                        date = parameters[i].Substring("DTE=".Length);

                    else if (parameters[i].StartsWith("NUM=") && parameters[i].Length > "NUM=".Length)
                        number = parameters[i].Substring("NUM=".Length);

                    else if (parameters[i].StartsWith("VAL=") && parameters[i].Length > "VAL=".Length)
                    {
                        try
                        {
                            val = int.Parse(parameters[i].Substring("VAL=".Length));
                        }
                        catch
                        {
                        }
                    }

                    else if (parameters[i].StartsWith("BY=") && parameters[i].Length > "BY=".Length)
                        consultedBy = parameters[i].Substring("BY=".Length);
                }

                // if contact has be consulted and if qualification occur the agent
                // who satarted call the transfered agent must not have all statistics the qualification progress bar
                // the qualification must be skiped

                if (cInfo.ConsultedBy == null || !cInfo.ConsultedBy.Equals(state.AgentID))
                {
                    if (SetQualification(cInfo, qualification, session, state, date, number, null, consultedBy, val))
                    {
                        // Stores the raw qualification from parameter 1 only after
                        // SetQualification succeeds.
                        cInfo.LastQualification = parameters[1];

                        // Only contacts in wrapup ('D') recompute their close timing.
                        if (cInfo.State == 'D')
                        {
                            bool wrapupFollow;
                            bool wrapupClose;
                            bool extend;
                            PostWrapupOption po;
                            var delayResult = ComputeWrapupTime(state, cInfo, out wrapupFollow, out wrapupClose, out extend, out po);
                            if ((wrapupFollow || wrapupClose) && delayResult != null)
                            {
                                // Any close already scheduled is cancelled before a new one is set
                                // up.
                                HandleWrapupCloseCancel(session);
                                // MaxValue marks a wrapup that has not started. Otherwise the
                                // elapsed time is subtracted; for example, a 10000 ms delay with
                                // wrapup started 4000 ms ago leaves 6000 ms.
                                if (cInfo.WrapupStarted != DateTime.MaxValue)
                                {
                                    var elapsed = (int)DateTime.Now.Subtract(cInfo.WrapupStarted).TotalMilliseconds;
                                    delayResult -= elapsed;
                                }
                                // More than 200 ms left schedules the close and refreshes the
                                // Extend action; otherwise the close runs at once with
                                // DelayedWrapupClose set.
                                if (delayResult > 200)
                                {
                                    EnableActionIfChanged(session, CommandCodes.Extend, extend, (bool?)null);                                    
                                    WrapupClose(session, cInfo, wrapupFollow, wrapupClose, delayResult.Value, po);
                                }
                                else
                                {
                                    state.DelayedWrapupClose = true;
                                    HandleWrapupClose(new object[] { session, cInfo, wrapupFollow, wrapupClose, po });
                                }
                            }
                        }

                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Sends a help request to supervisors through ProcessActionSendMessage, with a header
        /// token built from the message type and destination, a format string, and the agent's name
        /// and account as its arguments.
        /// </summary>
        void ProcessActionRequestAssistance(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            var state = request.Session["agent"] as AgentStateMachine;

            ProcessActionSendMessage(request, commands, new String[] 
            {
                    "~" + MessageType.HelpRequest.ToString() + "~" + MessageDestinations.Supervisors.ToString() + "~",
                    "Agent {0} using account {1} is requesting help!", state.Name, state.Account
            });
        }

        /// <summary>
        /// Extends wrapup. It cancels the scheduled wrapup close, automatic ready and automatic
        /// dial, disables and checks the Extend action, and sends a progress event with -1 values.
        /// The active contact is marked as extended, and every other contact has its progress start
        /// reset.
        /// </summary>
        void ProcessActionExtend(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            WrapupCloseCancel(request.Session);
            DelayedAutoReadyCancel(request.Session);
            HandleDelayedAutoDialCancel(request.Session);
            EnableAction(request.Session, CommandCodes.Extend, false, true);
            request.Session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
            var state = request.Session["agent"] as AgentStateMachine;

            // Contacts are updated only for a non-null, valid agent state; the cancellations above
            // happen in every case.
            if (state != null && state.Valid)
            {
                foreach (var contact in state.Contacts)
                {
                    if (contact.Id ==  state.ActiveContactId)
                    {
                        contact.ExtendActive = true;
                        contact.ExtendEnabled = false;
                    }
                    else
                        contact.ResetProgressStart();
                }
            }

            request.Reject(200);
        }
    }
}
