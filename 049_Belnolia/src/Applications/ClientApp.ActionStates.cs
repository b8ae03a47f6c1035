/*
 * Handles the teardown of an agent's HTTP session, publishes enable/active states of client
 * actions as session events, checks per-media capacity limits for new contacts, and serves a few
 * diagnostic actions. OnSessionClosed ends any supervision tied to the closing session and then
 * calls ClearState, which cancels open contacts on the dispatcher, persists team selection and
 * releases the agent's session-manager claim. The EnableAction family either queues events on the
 * session or appends them to a caller's StringBuilder, and keeps the ActionInfo flags in
 * StandardActions in step with what was sent. The CanGetMore* methods compare the agent's Contacts
 * list against concurrency limits read from Settings.
 */
namespace Belnolia.Applications
{
    using System;
    using System.Collections.Generic;
    using System.Configuration.Install;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using Microsoft.JScript;
    using Belnolia.Applications.AgentExtensions;
    using Belnolia.Client;
    using ZalriRex;
    using ZalriRex.Admin;
    using ZalriRex.ApplicationServer;
    using ZalriRex.Dispatcher;
    using System.Linq;

    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// Cleans up one agent's state when its session ends: logs a summary, persists team
        /// selection, cancels open contacts, clears the active contact, and releases the dispatcher
        /// session manager if this server instance holds it. If another session is now registered
        /// for the same agent ID, it stops after clearing contacts, so that newer session keeps its
        /// registration, extension, session manager and Valid flag.
        /// </summary>
        private void ClearState(AgentStateMachine State, IHttpSession session)
        {
            // The last known state and pause code are reset first, so they are reset even when the
            // method later returns early.
            State.LastAgentStateCode = AgentsStateCode.Off;
            State.LastPauseCodeId = null;
            try
            {
                // Logging failures are swallowed so the diagnostic summary can never stop the
                // cleanup.
                StringBuilder sbLog = new StringBuilder();
                sbLog.Append("Agent ").Append(State.AgentID).AppendLine(" clearing session state");
                sbLog.Append("Contacts ").Append(State.Contacts.Count).AppendLine();
                sbLog.Append("RViews ").Append(State.ViewRestrictions.Length).AppendLine();
                sbLog.Append("AViews ").Append(State.AllowedViews.Count).AppendLine();
                sbLog.Append("Teams ").Append(State.Teams.Count).AppendLine();
                Monitoring.Log(sbLog.ToString());
            }
            catch
            {
            }
            // Stores the comma-joined IDs of active teams when at least one team was deactivated.
            // Example: teams A (active) and B (inactive) store "A".
            if (State.PersistTeamSelection)
            {
                // Store changes made to the team selection on the dispatcher
                try
                {
                    List<string> lTeams = new List<string>();
                    // Set as soon as one team is inactive; if every team is active, the wildcard
                    // is stored instead of the list.
                    bool bTeamChanged = false;
                    for (int iTeam = 0; iTeam < State.Teams.Count; iTeam++)
                    {
                        if (State.Teams[iTeam].Active)
                        {
                            lTeams.Add(State.Teams[iTeam].TeamId);
                        }
                        else
                        {
                            bTeamChanged = true;
                        }
                    }
                    if (bTeamChanged)
                    {
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Custom, "BelnoliaClientPersistentData", State.AgentID + "PersistedTeams", string.Join(",", lTeams), true);
                    }
                    else
                    {
                        // A wildcard has to be added, otherwise it may happen that a a team was added to an agent after a user of another group reconnected and stored a selection
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Custom, "BelnoliaClientPersistentData", State.AgentID + "PersistedTeams", "*", true);
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex.ToString(), State.Account);
                }
            }

            // Pending delayed auto-ready work is cancelled before contacts are released, so it
            // cannot make the agent ready while teardown runs.
            DelayedAutoReadyCancel(session);

            // Cancel all unfinished contacts
            foreach (var contact in State.Contacts)
            {
                // Preview contacts are cancelled through the queue item and the delayed auto-dial
                // is also cancelled, once per preview contact found.
                if (contact.State == 'P')
                {
                    // Preview, unlock the dispatcher item.
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Queue, contact.Id, "@@PreviewCancel", State.AgentID);
                    HandleDelayedAutoDialCancel(session);
                }
                else
                {
                    // Non-preview contacts that were never initiated need no dispatcher cleanup
                    // and are simply dropped when Contacts is cleared below.
                    if (contact.Initiated)
                    { // Contact is being handled: mark him as cancelled and fire dispatcher event
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, State.AgentID, "@@ContactTerminated", contact.Id);

                        // Check if any transcription must be handled for the active interaction
                        HandleTranscription(contact);
                        // The queue item is unlocked only after the termination event and
                        // transcription handling, so both still see the contact as locked by this
                        // agent.
                        m_Dispatcher.UnlockItem(DispatcherItemTypes.Queue, contact.Id);
                        contact.Initiated = false;
                    }
                }
            }

            // Clear current contact attribute
            if (!string.IsNullOrEmpty(State.ActiveContactId))
            {
                // The empty value is written to the dispatcher too, so other observers of
                // @@ActiveContact see that the agent has no contact.
                State.ActiveContactId = string.Empty;
                m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, State.AgentID, "@@ActiveContact", State.ActiveContactId);
            }
            // From here the state holds no contacts, so capacity checks such as CanGetMoreVoice
            // count nothing for this state.
            State.Contacts.Clear();

            // Track identified sessions
            lock (m_IdentifiedSessions)
            {
                if (m_IdentifiedSessions.ContainsKey(State.AgentID))
                {
                    // A different session ID means the agent reconnected with a new session;
                    // returning keeps the newer session's entry and skips the remaining teardown,
                    // including setting Valid to false.
                    if (m_IdentifiedSessions[State.AgentID].SessionID != session.SessionID)
                    {
                        return;
                    }
                    m_IdentifiedSessions.Remove(State.AgentID); // Remove agent
                    Monitoring.Log(string.Format("Agent {0} terminated", State.Account));
                }
            }

            // Check if a BelnoliaExtension is registered, call AgentLogout function
            if (m_ClientExtension != null)
            {
                // Extension failures are ignored so the session-manager cleanup below still runs.
                try
                {
                    m_ClientExtension.AgentLogout(State.AdminAgent as Agent);
                }
                catch
                {
                }
            }

            object value;

            // Clear session manager if managed by us
            value = m_Dispatcher.GetItemData(DispatcherItemTypes.Agent, State.AgentID, "@@SessionManager");
            // A null @@SessionManager is only logged; availability and the session state are then
            // left as they are.
            if (value != null)
            {
                // Only the server instance whose ID matches the stored session manager resets
                // availability on call, mail and chat, clears @@Available, fires Disconnected and,
                // for OwnAgent states, removes the agent item.
                if ((string) value == (string) AppDomain.CurrentDomain.GetData("ApplicationServerInstanceId"))
                {
                    m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, State.AgentID, "@@SessionManager", string.Empty);

                    // Reset availability on all the media
                    m_Dispatcher.SetAgentAvailable(State.AgentID, new[]
                    {
                        new AgentMediaAvailability(MediaType.Call, false, false, 0),
                        new AgentMediaAvailability(MediaType.Mail, false, false, 0),
                        new AgentMediaAvailability(MediaType.Chat, false, false, 0)
                    });
                    m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, State.AgentID, "@@Available", string.Empty);
                    // Fire Disconnected event
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, State.AgentID, "@@SessionState", "Disconnected");
                    // Remove from dispatcher if it was our own agent
                    if (State.OwnAgent)
                    {
                        m_Dispatcher.RemoveItem(DispatcherItemTypes.Agent, State.AgentID);
                    }
                }
                else
                {
                    Monitoring.Log(string.Format("Agent {0} has another session manager", State.Account));
                }
            }
            else
            {
                Monitoring.Log(string.Format("Agent {0} has invalid session manager", State.Account));
            }

            // Reached only when the early return for a replaced session did not happen.
            State.Valid = false;
        }

        /// <summary>
        /// Runs when an HTTP session closes; sessions without an "agent" entry are only logged. A
        /// supervisor's own view-screen supervision is ended; for a supervised agent, every
        /// supervisor whose SupervisionViewScreenTarget is this agent gets its view screen ended.
        /// Then ClearState runs and the session's agent entry is set to null.
        /// </summary>
        private void OnSessionClosed(ZalriRex.ApplicationServer.IHttpSession session)
        {
            if (session.ContainsKey("agent"))
            {
                var state = session["agent"] as AgentStateMachine;
                if (state != null)
                {
                    // Check if this was a supervising agent
                    if ((state.Roles & ClientRoles.Supervisor) == ClientRoles.Supervisor)
                    {
                        // Terminate all supervision
                        ProcessActionViewScreen(session, null, new string[] {});
                    }
                    else
                    {
                        // The scan over all sessions happens only when the counter shows at least
                        // one supervisor is viewing this agent.
                        if (state.SupervisorsViewing > 0)
                        {
                            IHttpSession[] sessions = null;
                            lock (m_IdentifiedSessions)
                            {
                                // The sessions are copied under the lock and the loop runs on the
                                // copy, so ProcessActionViewScreen is called without
                                // m_IdentifiedSessions held.
                                sessions = new IHttpSession[m_IdentifiedSessions.Count];
                                m_IdentifiedSessions.Values.CopyTo(sessions, 0);
                            }
                            foreach (IHttpSession s in sessions)
                            {
                                if (s.ContainsKey("agent"))
                                {
                                    var ws = s["agent"] as AgentStateMachine;
                                    if (ws != null && ws.SupervisionViewScreenTarget == state.AgentID)
                                    {
                                        // Terminate this supervisor's view screen
                                        ProcessActionViewScreen(s, null, new string[] {});
                                    }
                                }
                            }
                        }
                    }
                    ClearState(state, session);
                    session["agent"] = null;
                }
            }
            else
            {
                Monitoring.Log("Agent terminated without active session");
            }
        }

        /// <summary>
        /// Re-sends the stored state of every standard action as session events, with no buffer.
        /// </summary>
        private void EnableAllAction(IHttpSession session)
        {
            EnableAllActions(session, null);
        }

        /// <summary>
        /// Replays each standard action's stored Enabled and Active values without changing them.
        /// Each event carries "0" and "code,enabled,active", where active is -1 when null; e.g.
        /// code 5 enabled with Active false gives "5,1,0". When sb is given, each event is appended
        /// as "event=" followed by its AjaxDiv text instead of being queued on the session.
        /// </summary>
        private void EnableAllActions(IHttpSession session, StringBuilder sb)
        {
            var state = (session["agent"] as AgentStateMachine);
            foreach (KeyValuePair<CommandCodes, ActionInfo> pair in state.StandardActions)
            {
                ActionInfo action = pair.Value;
                var e = new BaseSessionEvent(new object[]
                                                                  {
                                                                      "0",
                                                                      ((int)pair.Key).ToString() + (action.Enabled ?",1":",0") + (action.Active.HasValue ? (action.Active.Value ? ",1" : ",0") : ",-1")
                                                                  });
                if (sb != null)
                {
                    sb.Append("event=");
                    e.ToStringBuilder(HttpSessionEventFormat.AjaxDiv, sb);
                }
                else
                {
                    session.AddEvent(e);
                }
            }
        }

        /// <summary>
        /// Sets every standard action to the same enabled and active values, queuing the events on
        /// the session.
        /// </summary>
        private void EnableAllActions(IHttpSession session, bool enabled, bool? active)
        {
            EnableAllActions(session, enabled, active, null);
        }

        /// <summary>
        /// Unlike the overload above, this writes the given enabled and active values into every
        /// ActionInfo after emitting its event, so later IfChanged checks compare against them.
        /// </summary>
        private void EnableAllActions(IHttpSession session, bool enabled, bool? active, StringBuilder sb)
        {
            var state = (session["agent"] as AgentStateMachine);
            foreach (KeyValuePair<CommandCodes, ActionInfo> pair in state.StandardActions)
            {
                ActionInfo action = pair.Value;
                var e = new BaseSessionEvent(new object[]
                                                                  {
                                                                      "0",
                                                                      ((int)pair.Key).ToString() + (enabled ?",1":",0") + (active.HasValue ? (active.Value ? ",1" : ",0") : ",-1")
                                                                  });
                if (sb != null)
                {
                    sb.Append("event=");
                    e.ToStringBuilder(HttpSessionEventFormat.AjaxDiv, sb);
                }
                else
                {
                    session.AddEvent(e);
                }
                action.Enabled = enabled;
                action.Active = active;
            }
        }

        /// <summary>
        /// Sends only the enabled flag for one action, queuing the event on the session.
        /// </summary>
        private void EnableAction(IHttpSession session, CommandCodes code, bool enabled)
        {
            EnableAction(session, code, enabled, (StringBuilder)null);
        }

        /// <summary>
        /// The event has just two fields, "code,enabled", and ActionInfo.Active is left untouched.
        /// Codes missing from StandardActions produce no event and no change.
        /// </summary>
        private void EnableAction(IHttpSession session, CommandCodes code, bool enabled, StringBuilder sb)
        {
            var state = (session["agent"] as AgentStateMachine);
            ActionInfo action;
            if (state.StandardActions.TryGetValue(code, out action))
            {
                var e = new BaseSessionEvent(new object[]
                                                                  {
                                                                      "0",
                                                                      ((int)code).ToString() + (enabled ?",1":",0")
                                                                  });
                if (sb != null)
                {
                    sb.Append("event=");
                    e.ToStringBuilder(HttpSessionEventFormat.AjaxDiv, sb);
                }
                else
                {
                    session.AddEvent(e);
                }
                action.Enabled = enabled;
            }
        }

        /// <summary>
        /// Sends enabled and active for one action, queuing the event on the session.
        /// </summary>
        private void EnableAction(IHttpSession session, CommandCodes code, bool enabled, bool? active)
        {
            EnableAction(session, code, enabled, active, null);
        }

        /// <summary>
        /// Same payload as EnableAllActions for a single code, with -1 for a null active; unknown
        /// codes are ignored.
        /// </summary>
        private void EnableAction(IHttpSession session, CommandCodes code, bool enabled, bool? active, StringBuilder sb)
        {
            var state = (session["agent"] as AgentStateMachine);
            ActionInfo action;
            if (state.StandardActions.TryGetValue(code, out action))
            {
                var e = new BaseSessionEvent(new object[]
                                                                  {
                                                                      "0",
                                                                      ((int) code).ToString() + (enabled ? ",1" : ",0") + (active.HasValue ? (active.Value ? ",1" : ",0") : ",-1")
                                                                  });
                if (sb != null)
                {
                    sb.Append("event=");
                    e.ToStringBuilder(HttpSessionEventFormat.AjaxDiv, sb);
                }
                else
                {
                    session.AddEvent(e);
                }
                action.Enabled = enabled;
                action.Active = active;
            }
        }

        /// <summary>
        /// Emits an enabled-only event only when the stored Enabled value differs, which avoids
        /// redundant events to the client.
        /// </summary>
        private void EnableActionIfChanged(IHttpSession session, CommandCodes code, bool enabled)
        {
            EnableActionIfChanged(session, code, enabled, (StringBuilder)null);
        }

        private void EnableActionIfChanged(IHttpSession session, CommandCodes code, bool enabled, StringBuilder sb)
        {
            var state = (session["agent"] as AgentStateMachine);
            ActionInfo action;
            if (state.StandardActions.TryGetValue(code, out action))
            {
                // Active is not compared here, because the two-field overload it calls never sends
                // or stores it.
                if (action.Enabled != enabled)
                {
                    EnableAction(session, code, enabled, sb);
                }
            }
        }

        private void EnableActionIfChanged(IHttpSession session, CommandCodes code, bool enabled, bool? active)
        {
            EnableActionIfChanged(session, code, enabled, active, null);
        }

        /// <summary>
        /// Sends an event when either flag differs from the stored values; null and false count as
        /// different for Active.
        /// </summary>
        private void EnableActionIfChanged(IHttpSession session, CommandCodes code, bool enabled, bool? active, StringBuilder sb)
        {
            var state = (session["agent"] as AgentStateMachine);
            ActionInfo action;
            if (state.StandardActions.TryGetValue(code, out action))
            {
                if (action.Enabled != enabled || action.Active != active)
                {
                    EnableAction(session, code, enabled, active, sb);
                }
            }
        }

        /// <summary>
        /// Counts contacts per media code 'M', 'C' and 'V'; the returned total also includes
        /// contacts with any other media code, so it can exceed the sum of the three outputs.
        /// </summary>
        private int GetContactCount(AgentStateMachine state, out int voiceCount, out int mailCount, out int chatCount)
        {
            int count = 0;
            voiceCount = 0;
            mailCount = 0;
            chatCount = 0;
            foreach (ContactInfo contact in state.Contacts)
            {
                switch (contact.Media)
                {
                    case 'M':
                        mailCount++;
                        break;
                    case 'C':
                        chatCount++;
                        break;
                    case 'V':
                        voiceCount++;
                        break;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Returns false when a voice contact is in preview, even if the limits would allow another
        /// call.
        /// </summary>
        private bool CanGetMoreVoice(AgentStateMachine state)
        {
            bool restrictedOutbound;
            return CanGetMoreVoice(state, out restrictedOutbound) && !restrictedOutbound;
        }

        private bool CanGetMoreVoice(AgentStateMachine state, out bool RestrictedOutbound)
        {
            return CanGetMoreVoice(state, out RestrictedOutbound, false);
        }

        /// <summary>
        /// Checks voice limits against current contacts. Defaults when a setting is missing or not
        /// a number: one active call, one voice contact in total and no limit on other media. Voice
        /// contacts in state 'C' use up the active limit, every voice contact uses up the total,
        /// and a preview voice contact sets RestrictedOutbound. Example: concurrentVoice 2,
        /// concurrentVoiceActive 1 and one 'C' voice contact leave active at 0, so the result is
        /// false.
        /// </summary>
        private bool CanGetMoreVoice(AgentStateMachine state, out bool RestrictedOutbound, bool forAutoReady)
        {
            RestrictedOutbound = false;
            int activeVoiceAllowed;
            if (!int.TryParse(Settings["concurrentVoiceActive"], out activeVoiceAllowed))
            {
                activeVoiceAllowed = 1;
            }
            int voiceAllowed;
            if (!int.TryParse(Settings["concurrentVoice"], out voiceAllowed))
            {
                voiceAllowed = 1;
            }
            int othersAllowed;
            if (!int.TryParse(Settings["concurrentVoiceOthers"], out othersAllowed))
            {
                othersAllowed = int.MaxValue;
            }
            int maxVoiceAutoReady;
            // maxVoiceAutoReady is read only when forAutoReady is true; otherwise it is
            // int.MaxValue and cannot lower voiceAllowed.
            if (!forAutoReady || !int.TryParse(Settings["maxVoiceAutoReady"], out maxVoiceAutoReady))
            {
                maxVoiceAutoReady = int.MaxValue;
            }
            if (maxVoiceAutoReady < voiceAllowed)
            {
                // concurrentVoice is the default from the config file
                // maxVoiceAutoReady is an additionnal limit that is 
                // only applied when requesting more media
                voiceAllowed = maxVoiceAutoReady;
            }
            foreach (ContactInfo contact in state.Contacts)
            {
                if (contact.Media == 'V')
                {
                    // Contacts in Prewiew state might not have to be accounted as blocking
                    if (contact.State == 'P')
                    {
                        RestrictedOutbound = true;
                    }
                    else if (contact.State == 'C')
                    {
                        activeVoiceAllowed--;
                    }
                    voiceAllowed--;
                }
                else
                {
                    othersAllowed--;
                }
            }
            // The others limit uses >= 0, so it is the number of non-voice contacts allowed
            // alongside a new call; with concurrentVoiceOthers 1, one mail contact still passes
            // and two fail.
            return (activeVoiceAllowed > 0 && voiceAllowed > 0 && othersAllowed >= 0);
        }

        /// <summary>
        /// Mail has no active/inactive split: the result is true while mail contacts are fewer than
        /// concurrentMail (default 1) and non-mail contacts do not exceed concurrentMailOthers
        /// (default unlimited).
        /// </summary>
        private bool CanGetMoreMail(AgentStateMachine state)
        {
            int mailAllowed;
            if (!int.TryParse(Settings["concurrentMail"], out mailAllowed))
            {
                mailAllowed = 1;
            }
            int othersAllowed;
            if (!int.TryParse(Settings["concurrentMailOthers"], out othersAllowed))
            {
                othersAllowed = int.MaxValue;
            }

            foreach (ContactInfo contact in state.Contacts)
            {
                if (contact.Media == 'M')
                {
                    mailAllowed--;
                }
                else
                {
                    othersAllowed--;
                }
            }
            return (mailAllowed > 0 && othersAllowed >= 0);
        }

        /// <summary>
        /// Mirrors the voice check for chat: chats in state 'C' use up concurrentChatActive, every
        /// chat uses up concurrentChat (both default 1), and other media are limited by
        /// concurrentChatOthers with &gt;= 0, so a value of 0 allows no other contacts at all.
        /// </summary>
        private bool CanGetMoreChat(AgentStateMachine state)
        {
            int activeChatAllowed;
            if (!int.TryParse(Settings["concurrentChatActive"], out activeChatAllowed))
            {
                activeChatAllowed = 1;
            }
            int chatAllowed;
            if (!int.TryParse(Settings["concurrentChat"], out chatAllowed))
            {
                chatAllowed = 1;
            }
            int othersAllowed;
            if (!int.TryParse(Settings["concurrentChatOthers"], out othersAllowed))
            {
                othersAllowed = int.MaxValue;
            }

            foreach (ContactInfo contact in state.Contacts)
            {
                if (contact.Media == 'C')
                {
                    if (contact.State == 'C')
                    {
                        activeChatAllowed--;
                    }
                    chatAllowed--;
                }
                else
                {
                    othersAllowed--;
                }
            }
            return (activeChatAllowed > 0 && chatAllowed > 0 && othersAllowed >= 0);
        }

        /// <summary>
        /// Logs the connection and answers through Reject with status 200; no body is written here.
        /// </summary>
        private void ProcessActionJS(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            Monitoring.Log("Web client connected");
            request.Reject(200);
        }

        /// <summary>
        /// Answers 404 when the session has no agent state object and 200 otherwise.
        /// </summary>
        private void ProcessActionGetState(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            var sbItemData = new StringBuilder();
            AgentStateMachine state = null;

            if (request.Session.ContainsKey("agent"))
                state = request.Session["agent"] as AgentStateMachine;
            if (state == null)
            {
                request.Reject(404);
                return;
            }
            request.Reject(200);
        }

        /// <summary>
        /// Writes an HTML page straight to the response stream with an XmlTextWriter: the executing
        /// assembly name, counts of identified sessions and supervision events (count/capacity),
        /// and the names of extension functions. With a "detail" command key it adds one row per
        /// identified session with group, session ID, agent ID, account and roles.
        /// </summary>
        private void ProcessActionGetSystemState(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            var sb = new StringBuilder(500);
            using (Stream s = request.Response.GetResponseStream())
            {
                using (XmlWriter xw = new XmlTextWriter(s, null))
                {
                    xw.WriteStartElement("html");
                    xw.WriteStartElement("body");
    
                    xw.WriteStartElement("h1");
                    xw.WriteString(Assembly.GetExecutingAssembly().FullName);
                    xw.WriteEndElement();

                    // Session collections
                    xw.WriteStartElement("h2");
                    xw.WriteString("Collections");
                    xw.WriteEndElement();
                    xw.WriteStartElement("table");

                    // Each collection is locked only while its own section is written, so the
                    // counts come from separate moments rather than one snapshot.
                    lock (m_IdentifiedSessions)
                    {
                        xw.WriteStartElement("tr");
                        xw.WriteStartElement("td");
                        xw.WriteString("Identified sessions");
                        xw.WriteEndElement();
                        xw.WriteStartElement("td");
                        xw.WriteString(string.Format("{0}", m_IdentifiedSessions.Count));
                        xw.WriteEndElement();
                        xw.WriteEndElement();
                    }

                    lock (m_SupEventsList)
                    {
                        xw.WriteStartElement("tr");
                        xw.WriteStartElement("td");
                        xw.WriteString("Supervision events");
                        xw.WriteEndElement();
                        xw.WriteStartElement("td");
                        xw.WriteString(string.Format("{0}/{1}", m_SupEventsList.Count, m_SupEventsList.Capacity));
                        xw.WriteEndElement();
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement(); // table

                    // Add-on functions
                    xw.WriteStartElement("h2");
                    xw.WriteString("Add-on functions");
                    xw.WriteEndElement();
                    lock (ExtensionFunctions)
                    {
                        xw.WriteStartElement("table");
                        foreach (var function in ExtensionFunctions)
                        {
                            xw.WriteStartElement("tr");
                            xw.WriteStartElement("td");
                            xw.WriteString(function.Name);
                            xw.WriteEndElement();
                            xw.WriteEndElement();
                        }
                        xw.WriteEndElement();
                    }
                    if (commands.ContainsKey("detail"))
                    {
                        xw.WriteStartElement("h2");
                        xw.WriteString("Sessions");
                        xw.WriteEndElement();
                        lock (m_IdentifiedSessions)
                        {
                            xw.WriteStartElement("table");
                            foreach (IHttpSession session in m_IdentifiedSessions.Values)
                            {
                                xw.WriteStartElement("tr");
                                xw.WriteStartElement("td");
                                xw.WriteString(session.SessionGroup);
                                xw.WriteEndElement();
                                xw.WriteStartElement("td");
                                xw.WriteString(session.SessionID);
                                xw.WriteEndElement();
                                // Sessions without an agent state still get a row, with empty
                                // agent cells.
                                AgentStateMachine state = session.ContainsKey("agent")
                                                              ? session["agent"] as AgentStateMachine
                                                              : null;
                                xw.WriteStartElement("td");
                                xw.WriteString(state == null ? "" : state.AgentID);
                                xw.WriteEndElement();
                                xw.WriteStartElement("td");
                                xw.WriteString(state == null ? "" : state.Account);
                                xw.WriteEndElement();
                                xw.WriteStartElement("td");
                                xw.WriteString(state == null ? "" : state.Roles.ToString());
                                xw.WriteEndElement();
                                xw.WriteEndElement();
                            }
                            xw.WriteEndElement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one line per qualification in the form
        /// "_id=order;parent;argued;positive;updatable;action;custom;;;description", then recurses
        /// depth first through the children. The qualification passed in is always written; an
        /// inactive child is skipped along with its whole subtree.
        /// </summary>
        private void RecurseQualifications(StringBuilder sb, Qualification q)
        {
            sb.Append("_");
            sb.Append(q.Id);
            sb.Append("=");
            sb.Append(q.DisplayOrder);
            sb.Append(";");
            sb.Append(q.Parent);
            sb.Append(";");
            // Any Argued value other than false is written as 1.
            sb.Append((q.Argued != false ? 1 : 0));
            sb.Append(";");
            sb.Append(q.Positive);
            sb.Append(";");
            sb.Append(q.PositiveUpdatable ? '1' : '0');
            sb.Append(";");
            sb.Append(q.Action);
            sb.Append(";");
            // Free-text fields go through JScript escape, which percent-encodes characters such as
            // ';' so they cannot split the fields.
            sb.Append(GlobalObject.escape(q.CustomValue));
            sb.Append(";;;"); // don't send Parameter, Condition or Icon for now
            sb.Append(GlobalObject.escape(q.Description));
            sb.AppendLine();
            foreach (Qualification child in q.Children)
            {
                if (child.Active)
                {
                    RecurseQualifications(sb, child);
                }
            }
        }

        /// <summary>
        /// Resolves placeholders through TemplateHelper by supplying a callback that maps each
        /// requested placeholder to a value. If anything throws, the original text is returned
        /// unchanged.
        /// </summary>
        private string ApplyPlaceHolderReplacements(string text, string contactId, string agentId)
        {
            try
            {
                return TemplateHelper.ReplacePlaceholders(text, (placeholders) => {
                    var res = new Dictionary<string, string>();
                    // Only the two recognised prefixes add entries; other placeholders are left
                    // out of the returned dictionary.
                    foreach (var placeholder in placeholders)
                    {
                        switch (placeholder)
                        {
                            // Return the value of the agent data item the name of which is passed as a parameter 
                            // to the placeholder. The value is taken from the memory item of the agent, so this 
                            // must be evaluated while handling an event from the agent.
                            case string p when p.StartsWith("@@AgentData."):
                                // Substring(12) removes the "@@AgentData." prefix, so
                                // "@@AgentData.Skill" reads the agent item data named "Skill"; a
                                // missing item gives a null value.
                                res[placeholder] = m_Dispatcher.GetItemData(DispatcherItemTypes.Agent, agentId, p.Substring(12))?.ToString();
                                break;
                            // Return the state of the specified queue (parameter).
                            case string p when p.StartsWith("@@QueueItems."):
                                // Substring(13) removes the "@@QueueItems." prefix to get the
                                // queue ID.
                                var queueId = p.Substring(13);
                                int queueState = GetQueueState(queueId);
                                // A negative state is logged but still substituted, so the text
                                // receives "-1".
                                if (queueState < 0)
                                {
                                    Monitoring.Log($"@@QueueItems. function helper for agent {agentId} and contact id {contactId} for queue id {queueId} => Error - check for the type of database and the check the database configuration for the agent function when it run", null);  
                                }
                                res[placeholder] = queueState.ToString();
                                break;
                        }
                    }

                    return res;
                });
            }
            catch
            {
                return text;
            }
        }

        // Returns -1 when the queue is unknown, otherwise 1 if it holds items and 2 if agents are related to it
        private int GetQueueState(string queueId)
        {
            // The two bits combine: a queue with items and related agents returns 3, and an empty
            // queue with no related agents returns 0. A missing or non-ACD "Acd" domain entry, an
            // unknown queue or any exception gives -1.
            try
            {
                var acd = Domain["Acd"] as ZalriRex.ACD.ACD;
                if (acd == null)
                {
                    return -1;
                }
                var queue = acd.GetQueue(queueId);
                if (queue == null)
                {
                    return -1;
                }
                int queueState = 0;
                if (queue.Items > 0)
                {
                    queueState |= 1;
                }
                if (queue.RelatedAgents > 0)
                {
                    queueState |= 2;
                }
                return queueState;
            }
            catch
            {
                return -1;
            }
        }
    }
}
