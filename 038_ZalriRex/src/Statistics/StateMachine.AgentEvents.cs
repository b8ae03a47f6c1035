/*
 * Applies agent and queue events to the real-time state machine, keeping per-agent records in
 * m_AgentList and contacts in m_ContactList. Each agent handler finds the agent, copies event
 * fields onto it and adjusts media availability, pause or waiting codes. It then recomputes the
 * state through CheckAgentState or CheckAgentWaitingState and raises AgentStateChanged or
 * AgentWaitingStateChanged only when AgentStateChange or AgentWaitingChange report a change.
 * AgentLogin creates missing agent entries and AgentLogout deletes them, while most other handlers
 * ignore events for agents in LoggedOff or Login. Ending a queue moves its record from a contact's
 * current list to its history and marks SLA compliance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Data.SqlClient;

using ZalriRex.Data;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Statistics {
    public abstract partial class StateMachine {
        /// <summary>
        /// Changes the Queue State, but may be overridden to perform additional tasks
        /// </summary>
        protected virtual void EndQueueContact( ContactDescription contact, String queueId, DateTime date, TimeSpan timeZone, bool abandoned) {
            ContactQueueInformation q;
            // When queueId is not in the contact's current queues, nothing is changed and only a
            // debug message is logged.
            if (contact.CurrentQueueList.TryGetValue(queueId, out q)) {

                // Calculate Durations
                q.Duration = date.Subtract(q.StartDateTime);
                // Durations at or below MinQueueDuration are reset to zero. For example, with a 2
                // s minimum a 1.5 s wait becomes 0, which then also passes the SLA comparison
                // below for any non-negative SlaTime.
                if (q.Duration <= m_Config.MinQueueDuration)
                    q.Duration = new TimeSpan(0, 0, 0);

                //Makes SLA Cal in record
                InboundActivity iActivity = null;
                // The activity is resolved only when the contact carries an ActivityId, and it is
                // kept only if it is an InboundActivity. Any other activity type leaves iActivity
                // null.
                if (!string.IsNullOrEmpty(contact.Parameters.ActivityId)) {
                    IActivity act = m_AdminAccess.GetActivity(contact.Parameters.ActivityId);
                    if (act != null && act is InboundActivity) {
                        iActivity = (InboundActivity)act;
                    }
                }

                q.Abandoned = abandoned;
                // RespectingSLATime is false only for an inbound activity with SlaMode above zero
                // whose duration exceeds SlaTime seconds. With SlaTime 20, a 25 s wait gives false
                // and a 20 s wait gives true, because the test is <=.
                if(iActivity != null){
                    // Calculated Inbound
                    if (iActivity.SlaMode > 0) {
                        q.RespectingSLATime = (q.Duration <= TimeSpan.FromSeconds(iActivity.SlaTime));
                    } else {
                        q.RespectingSLATime = true;
                    }
                } else {
                    q.RespectingSLATime = true;
                }

                // The record goes to history and leaves CurrentQueueList before the history hook
                // and the contact state check run, so CheckContactState is evaluated with this
                // queue already removed.
                contact.HistoryQueueList.Add(q);
                contact.CurrentQueueList.Remove(q.Id);
                UpdateQueueHistory(q, date, timeZone, abandoned, q.IsToOverflow, iActivity);

                // ContactStateChanged is raised only when ValueChange reports that the recomputed
                // contact state differs.
                if (contact.ValueChange(CheckContactState(contact),date,timeZone))
                    ContactStateChanged(contact);
            } else {
                MonitoringLog(String.Format(Strings.StateMachine_EndQueueContact_QueueId_does_not_existQID0CID1, queueId, contact.Parameters.ContactId), MonitoringLevel.DebugMin);
            }
        }

        /// <summary>
        /// Overridable hook called by EndQueueContact once the queue record is in history. inact is
        /// the resolved inbound activity, or null when there is none; the base implementation does
        /// nothing.
        /// </summary>
        protected virtual void UpdateQueueHistory(ContactQueueInformation queue, DateTime date, TimeSpan timeZone, bool abandoned, bool isToOverflow, InboundActivity inact) {
        }
    
        /// <summary>
        /// Agent no longer handling contact, Update state before updating agent
        /// </summary>
        protected virtual void ContactRemovedFromAgent(AgentDescription agentDescription,
            ContactDescription contactDescription, TimeSpan timeZoneOffset, DateTime eventTime) {
                // Contact no longer handled by this agent
                contactDescription.TimeActive += (eventTime.Subtract(contactDescription.GetActiveStartTime(agentDescription.Parameters.AgentId)));
        }

        protected virtual void AgentLogin(AgentLogin info) {
            DateTime LastUTCTime;
            MonitoringLog(String.Format(Strings.Agent_0_Login, info.AgentId), MonitoringLevel.Informational);
            // Find Agent
            if (!m_AgentList.ContainsKey(info.AgentId)) {
                // An agent not yet known gets a placeholder entry whose first name is the agent id
                // and whose account is Unknown, plus a personnel queue, before any event fields
                // are copied.
                m_AgentList.Add(info.AgentId, new AgentDescription(info.AgentId));
                m_AgentList[info.AgentId].Parameters.AgentId = info.AgentId;
                m_AgentList[info.AgentId].Parameters.AgentAccount = Strings.Unknown;
                m_AgentList[info.AgentId].Parameters.AgentFirstName = info.AgentId;
                m_AgentList[info.AgentId].Parameters.AgentLastName = String.Empty;
                this.CreateAgentPersonnelQueue(info.AgentId);
                MonitoringLog(String.Format(Strings.New_Agent_0_added_to_real_time_report, info.AgentId), MonitoringLevel.Informational);
            }

            //Copy information from info to m_AgentList
            m_AgentList[info.AgentId].DisplayPauseState = m_Config.DisplayPauseState;
            // These fields are overwritten on every login event, including one ignored further
            // down, so a rejected double login still clears the current pause id and description.
            m_AgentList[info.AgentId].DisplayWaitingState = m_Config.DisplayWaitingState;
            m_AgentList[info.AgentId].CurrentEventId = info.EventId;
            m_AgentList[info.AgentId].Parameters.UserRoles = info.UserRoles;
            m_AgentList[info.AgentId].Parameters.SiteId = info.SiteId;
            m_AgentList[info.AgentId].Parameters.ServerId = info.ServerId;
            m_AgentList[info.AgentId].Parameters.Extenstion = info.Extension;
            m_AgentList[info.AgentId].Parameters.IpAddress = info.IpAddress; 
            m_AgentList[info.AgentId].Parameters.CurrentPauseId = "";
            m_AgentList[info.AgentId].Parameters.CurrentPauseDescription = "";
            LastUTCTime = info.UTCDateTime;

            // A full login runs only if more than Global_LoginEventDelay has passed since the
            // stored LastLoginTimeUtc. With a 5 s delay, a last login at 10:00:00 and a new event
            // at 10:00:03, the gap of 3 s is not larger, so the else branch runs.
            if (LastUTCTime.Subtract(m_AgentList[info.AgentId].Parameters.LastLoginTimeUtc) > m_Config.Global_LoginEventDelay) {
                AgentLogin_Login(info);
            } else {

                MonitoringLog(String.Format(Strings.Agent_0__in_state__1_got_double_login_LastLoginTimeUtc__2__Global_LoginEventDelay___3, info.AgentId,
                    m_AgentList[info.AgentId].AgentStateList.Current.Value.ToString(), m_AgentList[info.AgentId].Parameters.LastLoginTimeUtc.ToString(), m_Config.Global_LoginEventDelay.ToString()), MonitoringLevel.Informational);

                // Within the delay window the login is still processed if the agent sits in
                // LoggedOff, Login or Logout; in any other state the event is only logged.
                if (m_AgentList[info.AgentId].AgentStateList.Current.Value == AgentStates.LoggedOff ||
                    m_AgentList[info.AgentId].AgentStateList.Current.Value == AgentStates.Login || m_AgentList[info.AgentId].AgentStateList.Current.Value == AgentStates.Logout) {
                        MonitoringLog(String.Format(Strings.Agent__0__Likely_got_a_double_login, info.AgentId), MonitoringLevel.DebugMin);
                    AgentLogin_Login(info);
                } else {
                    MonitoringLog(String.Format(Strings.Ignoring_login_event_for_agent__0_because_he_is_in_a_state___1_and_existing_login_information_is_still_valid___2_,
                        info.AgentId, m_AgentList[info.AgentId].AgentStateList.Current.Value, m_AgentList[info.AgentId].Parameters.LastLoginTimeUtc.ToString()), MonitoringLevel.Informational);
                }
            }

        }
        protected virtual void AgentLogin_Login(AgentLogin info) {
                
            // Contacts and waiting data of the previous session are cleaned and saved before the
            // teams and the waiting list are reset below, so they are written with the old values.
            CleanAgentContacts(m_AgentList[info.AgentId], info.ServerId, info.SiteId, info.TimezoneOffset, info.UTCDateTime);
            AgentWaitingSaveAll(m_AgentList[info.AgentId], info);
            
            //create new one
            m_AgentList[info.AgentId].Parameters.Teams.Clear();

            // Reset Agent Waiting states
            AgentDescription agt = m_AgentList[info.AgentId];
            // A fresh ListAgentWaiting starts the waiting tracking of the new session; the Login
            // waiting action further down is applied to this empty list.
            agt.AgentWaitingList = new ListAgentWaiting();

            // Check new state of the Agent
            if (m_AgentList[info.AgentId].AgentStateChange(CheckAgentState(m_AgentList[info.AgentId]), info.UTCDateTime, info.TimezoneOffset, m_AgentList[info.AgentId].Parameters.CurrentPauseId, m_AgentList[info.AgentId].CurrentWaitingId)) {
                // AgentStateChanged is raised only when the state before this change was not
                // LoggedOff.
                if (m_AgentList[info.AgentId].AgentStateList.Previous.Value != AgentStates.LoggedOff){
                    bool retVal = AgentStateChanged(m_AgentList[info.AgentId]);
                }
            }

            // Notify 
            AgentEventChanged(m_AgentList[info.AgentId], AgentStates.Login);

            // Save last login time
            m_AgentList[info.AgentId].Parameters.LastLoginTimeUtc = info.UTCDateTime;
            // LastLoginTimeUtc is stored only here, after the state change, and AgentLogin
            // compares later login events against it to detect doubles.
            m_AgentList[info.AgentId].Parameters.LastLoginTimeTimeZone = info.TimezoneOffset;

            if (m_AgentList[info.AgentId].AgentWaitingChange(AgentWaitingAction.Login, info.UTCDateTime, info.TimezoneOffset)) {
                AgentWaitingStateChanged(m_AgentList[info.AgentId]);
            }

            MonitoringLog(String.Format(Strings.Agent_0__is_in_state__1, info.AgentId, m_AgentList[info.AgentId].AgentStateList.Current.Value.ToString()), MonitoringLevel.Informational);
        }

        protected virtual void AgentSoftphoneNetworkInfo(AgentSoftphoneNetworkInfo info) {
            AgentDescription agt;
            // Softphone quality figures are copied as given. An unknown agent is skipped without a
            // log entry, unlike the other handlers.
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {
                agt.SoftphoneQualityLevel = info.SoftphoneQualityLevel;
                agt.SoftphoneAvgInputBitRate = info.SoftphoneAvgInputBitRate;
                agt.SoftphoneAvgOutputBitRate = info.SoftphoneAvgOutputBitRate;
                agt.SoftphoneAvgJitter = info.SoftphoneAvgJitter;
                agt.SoftphoneMaxJitter = info.SoftphoneMaxJitter;
                agt.SoftphoneAvgLoss = info.SoftphoneAvgLoss;
                agt.SoftphoneMaxLoss = info.SoftphoneMaxLoss;
            }
        }

        protected virtual void AgentReady(AgentReady info) {
            AgentDescription agt;
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {
                // A Ready event for an agent in LoggedOff or Login first runs a synthetic login
                // built from the Ready event's id, event, server, site, time zone and time. Fields
                // it does not set, such as roles, extension and IP address, are copied by
                // AgentLogin from this new object.
                if ((agt.AgentStateList.Current.Value == AgentStates.LoggedOff)||(agt.AgentStateList.Current.Value == AgentStates.Login)) {
                    ZalriRex.Data.AgentLogin newInfo = new ZalriRex.Data.AgentLogin();
                    newInfo.AgentId = info.AgentId; 
                    newInfo.EventId = info.EventId; 
                    newInfo.ServerId = info.ServerId; 
                    newInfo.SiteId = info.SiteId; 
                    newInfo.TimezoneOffset = info.TimezoneOffset; 
                    newInfo.UTCDateTime = info.UTCDateTime;
                    // AgentLogin finds the existing entry and does not replace it, so agt still
                    // refers to the same object afterwards.
                    AgentLogin( newInfo);
                }
                agt.CurrentEventId = info.EventId;
                agt.Parameters.SiteId = info.SiteId;
                agt.Parameters.ServerId = info.ServerId;
                try {
                    // TeamId is a ';'-separated list: "A;B" gives ["A","B"], while null or blank
                    // gives an empty list. Any exception is caught and leaves Teams as it was.
                    if (info.TeamId == null || info.TeamId.Trim() == "")
                        agt.Parameters.Teams = new List<string>();
                    else
                        agt.Parameters.Teams = new List<string>(info.TeamId.Split(';'));
                } catch {

                }

                // Make Available
                if (info.Media == MediaType.All) {
                        // MediaType.All marks every media entry in ContactTypeState as available.
                        foreach (AgentStateMediaItem v in agt.ContactTypeState.Values) {
                        v.Available = true;
                    }
                } else {
                    // Otherwise every enum member whose bits are all contained in info.Media,
                    // except All, is marked available, so a combined flag value enables each
                    // listed media.
                    foreach (MediaType action in Enum.GetValues(typeof(MediaType))) {
                        if (( info.Media & action) == action) {
                            if (action != MediaType.All) {
                                agt.ContactTypeState[action].Available = true;
                            }
                        }
                    }
                }

                // Change Agent's State
                if (m_AgentList[info.AgentId].AgentStateChange(CheckAgentState(agt), info.UTCDateTime, info.TimezoneOffset, agt.Parameters.CurrentPauseId, agt.CurrentWaitingId)) {
                    bool retVal = AgentStateChanged(m_AgentList[info.AgentId]);
                    // The pause id and description are cleared only when the state actually
                    // changed. This happens after AgentStateChanged has run, so that handler still
                    // sees the old pause.
                    agt.Parameters.CurrentPauseId = "";
                    agt.Parameters.CurrentPauseDescription = "";
                    }

                // The waiting state is recomputed separately and raises its own notification
                // independently of the agent state change above.
                if (m_AgentList[info.AgentId].AgentWaitingChange(CheckAgentWaitingState(agt), info.UTCDateTime, info.TimezoneOffset)) {
                    AgentWaitingStateChanged(m_AgentList[info.AgentId]);
                }

            } else {
                // Unknown agents are only logged with message 21200; no agent entry is created
                // here.
                MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.DebugMin);
            }
        }

        protected virtual void AgentNotReady(AgentNotReady info) {
            AgentDescription agt;
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {
                // Unlike AgentReady, a NotReady event for an agent in LoggedOff or Login is
                // dropped without a synthetic login.
                if ((agt.AgentStateList.Current.Value == AgentStates.LoggedOff) || (agt.AgentStateList.Current.Value == AgentStates.Login)) {
                    return;
                }

                agt.CurrentEventId = info.EventId;
                agt.Parameters.SiteId = info.SiteId;
                agt.Parameters.ServerId = info.ServerId;

                // Mirrors AgentReady: All clears availability for every media, otherwise each
                // member contained in info.Media other than All is cleared.
                if (info.Media == MediaType.All) {
                    foreach (AgentStateMediaItem v in agt.ContactTypeState.Values) {
                        v.Available = false;
                    }
                } else {
                    foreach (MediaType action in Enum.GetValues(typeof(MediaType))) {
                        if ((info.Media & action) == action) {
                            if (action != MediaType.All) {
                                agt.ContactTypeState[action].Available = false;
                            }
                        }
                    }
                }

                // Change Agent's State
                if (m_AgentList[info.AgentId].AgentStateChange(CheckAgentState(agt), info.UTCDateTime, info.TimezoneOffset, agt.Parameters.CurrentPauseId, agt.CurrentWaitingId)) {
                    bool retVal = AgentStateChanged(m_AgentList[info.AgentId]);
                }

                if (m_AgentList[info.AgentId].AgentWaitingChange(CheckAgentWaitingState(agt), info.UTCDateTime, info.TimezoneOffset)) {
                    AgentWaitingStateChanged(m_AgentList[info.AgentId]);
                }
            } else {
                MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.DebugMin);
            }
        }

        /// <summary>
        /// Returns true only when the roles differ and the recomputed agent state changed. Roles
        /// are still updated when the state stays the same, and the method then returns false.
        /// </summary>
        protected virtual bool AgentClientRoles(AgentClientRoles info) {
            AgentDescription agt;
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {
                if ((agt.AgentStateList.Current.Value == AgentStates.LoggedOff) || (agt.AgentStateList.Current.Value == AgentStates.Login)) {
                    return false;
                }

                // The roles are compared as integers and stored by casting the client value back
                // to UserRoles.
                if ((int)agt.Parameters.UserRoles != info.ClientRoles) {
                    agt.Parameters.UserRoles = (UserRoles)info.ClientRoles;

                    if (m_AgentList[info.AgentId].AgentStateChange(CheckAgentState(agt), info.UTCDateTime, info.TimezoneOffset, agt.Parameters.CurrentPauseId, agt.CurrentWaitingId)) {
                        bool retVal = AgentStateChanged(m_AgentList[info.AgentId]);
                        return true;
                    }
                }
            } else {
                MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.DebugMin);
            }
            return false;
        }

        protected virtual void AgentActiveContact(AgentActiveContact info) {

            AgentDescription agt;
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {

                // Making a contact Inactive, if State is not handling, Overwriting
                if ((agt.AgentStateList.Current.Value == AgentStates.LoggedOff) || (agt.AgentStateList.Current.Value == AgentStates.Login)) {
                    // Agent is not Online
                    return;
                }
                // The contacts are copied with ToList before iterating. For each contact this
                // agent has active (start time after the default DateTime) and that started before
                // the event, the elapsed time is added through ContactRemovedFromAgent. A start at
                // 10:00:00 and an event at 10:02:30 adds 2 min 30 s to TimeActive.
                agt.CurrentContacts.Values.ToList().ForEach(c => { if (c.GetActiveStartTime(agt.Parameters.AgentId) > new DateTime() && info.UTCDateTime > c.GetActiveStartTime(agt.Parameters.AgentId)) ContactRemovedFromAgent(agt, c, info.TimezoneOffset, info.UTCDateTime); });
                // This pass must come after the previous one, because ContactRemovedFromAgent
                // reads the active start time that SetInactive ends. Every active contact is
                // deactivated, even one whose start is not earlier than the event.
                agt.CurrentContacts.Values.ToList().ForEach(c => { if (c.GetActiveStartTime(agt.Parameters.AgentId) > new DateTime()) c.SetInactive(agt.Parameters.AgentId, info.UTCDateTime); });

                // An empty ContactId only deactivates the agent's contacts and leaves none active.
                if (!string.IsNullOrEmpty(info.ContactId)) {
                    // What to do if agent doesn't have the contact assigned
                    // Making contact active for agent.
                    ContactDescription c = null;
                    // The contact is activated whenever it exists in m_ContactList, without
                    // checking that it is among the agent's current contacts.
                    if (m_ContactList.TryGetValue(info.ContactId, out c) && c != null) {
                        c.SetActive(info.AgentId, info.UTCDateTime);
                    } else{
                        MonitoringLog(string.Format(Strings.Contact_with_ID__StringContactId__specified_in_AgentActiveContactId_for_Agent__StringAgentId__does_not_exist, info.ContactId, agt.Parameters.AgentId), MonitoringLevel.DebugMin);
                    }
                }
            } else {
                MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.DebugMin);
            }
        }


        protected virtual void AgentSetPauseCodeId(AgentSetPauseCodeId info) {

            AgentDescription agt;
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {
                if ((agt.AgentStateList.Current.Value == AgentStates.LoggedOff) || (agt.AgentStateList.Current.Value == AgentStates.Login)) {
                    return;
                }

                agt.CurrentEventId = info.EventId;
                agt.Parameters.SiteId = info.SiteId;
                agt.Parameters.ServerId = info.ServerId;
                // The raw pause id is stored first and the description is derived from it below.
                agt.Parameters.CurrentPauseId = info.PauseReasonId;

               if (!string.IsNullOrEmpty(info.PauseReasonId)) {
                    // Ids with this prefix are system pauses, described from WellknownPauseIds
                    // rather than looked up through m_AdminAccess.
                    if (info.PauseReasonId.StartsWith("ZZZZZ")) {

                        // Ids starting with the system prefix that match none of the known
                        // WellknownPauseIds get the Unknown description.
                        if (info.PauseReasonId.Equals(WellknownPauseIds.AutoReadyDelay)) {
                            agt.Parameters.CurrentPauseDescription = Strings.PauseAutoReadyDelay;
                        } else if (info.PauseReasonId.Equals(WellknownPauseIds.Initial)) {
                            agt.Parameters.CurrentPauseDescription = Strings.PauseInitialState;
                        } else if (info.PauseReasonId.Equals(WellknownPauseIds.Forced)) {
                            agt.Parameters.CurrentPauseDescription = Strings.PauseForced;
                        } else if (info.PauseReasonId.Equals(WellknownPauseIds.SystemPage)) {
                            agt.Parameters.CurrentPauseDescription = Strings.PauseSystemPage;
                        } else {
                            agt.Parameters.CurrentPauseDescription = Strings.Unknown;
                        }
                   } else {
                        // Other ids are looked up through m_AdminAccess, and a missing pause also
                        // gets Unknown.
                        Pause p = m_AdminAccess.GetPause(info.PauseReasonId);
                        if (p != null) {
                            agt.Parameters.CurrentPauseDescription = p.Description;
                        } else {
                            agt.Parameters.CurrentPauseDescription = Strings.Unknown;
                        }
                    }
                } else {
                    // A null or empty pause id sets the description to null, whereas login and
                    // ready clear it to an empty string.
                    agt.Parameters.CurrentPauseDescription = null;
                }

                // Change Agent's State
                if (m_AgentList[info.AgentId].AgentStateChange(CheckAgentState(agt), info.UTCDateTime, info.TimezoneOffset, agt.Parameters.CurrentPauseId, agt.CurrentWaitingId)) {
                    // CheckAgentState and AgentStateChange receive the new pause id, so a pause
                    // change alone can produce a new state.
                    bool retVal = AgentStateChanged(m_AgentList[info.AgentId]);
                }
            } else {
                MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.DebugMin);
            }
        }

        protected virtual void AgentSetWaitingCodeId(AgentSetWaitingCodeId info) {

            AgentDescription agt;
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {
                if ((agt.AgentStateList.Current.Value == AgentStates.LoggedOff) || (agt.AgentStateList.Current.Value == AgentStates.Login)) {
                    return;
                }

                agt.CurrentEventId = info.EventId;
                agt.Parameters.SiteId = info.SiteId;
                agt.Parameters.ServerId = info.ServerId;
                agt.CurrentWaitingId = info.ReasonId;
                // The description is set to the reason id itself; no lookup is made for waiting
                // codes.
                agt.CurrentWaitingDescription = info.ReasonId;

                // Change Agent's State
                if (m_AgentList[info.AgentId].AgentStateChange(CheckAgentState(agt), info.UTCDateTime, info.TimezoneOffset, agt.Parameters.CurrentPauseId, agt.CurrentWaitingId)) {
                    bool retVal = AgentStateChanged(m_AgentList[info.AgentId]);
                }
            } else {
                MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.DebugMin);
            }
        }

        protected virtual void AgentLogout(AgentLogout info) {
            AgentDescription agt;
            if (m_AgentList.TryGetValue(info.AgentId, out agt)) {
                // Logout is logged at Emergency level together with the current history count,
                // before the state check.
                MonitoringLog(String.Format(Strings.Logging_out__0_History__1, info.AgentId, agt.AgentStateList.History.Count), MonitoringLevel.Emergency);

                // Agents in LoggedOff or Login are left untouched: their contacts are not cleaned
                // and the entry is not deleted.
                if ((agt.AgentStateList.Current.Value == AgentStates.LoggedOff) || (agt.AgentStateList.Current.Value == AgentStates.Login)) {
                    return;
                }
                CleanAgentContacts(agt, info.ServerId, info.SiteId, info.TimezoneOffset, info.UTCDateTime);

                agt.CurrentEventId = info.EventId;
                agt.Parameters.SiteId = info.SiteId;
                agt.Parameters.ServerId = info.ServerId;

                // Change Agent's State
                if (m_AgentList[info.AgentId].AgentStateChange(AgentStates.LoggedOff, info.UTCDateTime, info.TimezoneOffset, m_AgentList[info.AgentId].Parameters.CurrentPauseId, m_AgentList[info.AgentId].CurrentWaitingId)) {
                    // Logout forces LoggedOff rather than asking CheckAgentState, and the current
                    // pause and waiting ids are passed with it.
                    bool retVal = AgentStateChanged(m_AgentList[info.AgentId]);
                }

                // Notify 
                AgentEventChanged(m_AgentList[info.AgentId], AgentStates.Logout);

                // Team real-time information is removed unless the previous state was LoggedOff or
                // Login.
                if ((m_AgentList[info.AgentId].AgentStateList.Previous.Value != AgentStates.LoggedOff) && (m_AgentList[info.AgentId].AgentStateList.Previous.Value != AgentStates.Login)) {
                    RemoveRealTimeTeamAgentInfo(m_AgentList[info.AgentId]);
                }
                // Waiting data is saved before DeleteAgent removes the entry; afterwards the agent
                // can only come back through AgentLogin, which recreates it.
                AgentWaitingSaveAll(agt, info);

                DeleteAgent(info.AgentId);

                // The local agt reference stays usable for this log after the entry has been
                // deleted from m_AgentList.
                MonitoringLog(String.Format(Strings.Log_off_of__0__complete__History__1, info.AgentId, agt.AgentStateList.History.Count), MonitoringLevel.Emergency);
            } else {
                MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.DebugMin);
            }
        }

    }
}
