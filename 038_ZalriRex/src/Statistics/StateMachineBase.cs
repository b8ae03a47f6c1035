/*
 * Maintains the per-contact and per-agent bookkeeping of the statistics state machine.
 * CleanAgentContacts feeds synthetic events (MonitorEnd, ContactDisconnected, VoiceDisconnected,
 * ContactTerminated) back through the machine's own handlers to close out every contact still held
 * by an agent. CheckContactState turns a contact's lists and flags into one ContactState, using
 * the configured priority order. ContactEndState chooses the state to report once a contact ends.
 * ContactFinished and ContactIsDiconnected drain the current agent, IVR, queue, consult and
 * reconnect collections. ContactStateChanged keeps m_ContactsInSystemProcessing in step with the
 * current state, and the duration start/stop pairs use DateTime.MinValue to mean the timer is not
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
    public abstract partial class StateMachine
    {
        /// <summary>
        /// Closes every contact still listed on the agent by calling the same handlers that real
        /// events would reach, so statistics and state stay consistent. Monitor-only roles get a
        /// MonitorEnd. Otherwise the events raised depend on whether this agent is the only working
        /// agent, one of several, or neither. Each handled non-monitor contact is then removed from
        /// the agent.
        /// </summary>
        protected virtual void CleanAgentContacts(AgentDescription agent, string serverId, string siteId, TimeSpan timeZone, DateTime utcDateTime)
        {
            AgentDescription agentInCalls = agent;
            string agentId = agent.Parameters.AgentId;
            DetailLog("Cleaning disconnected contact from agent: " + agentId + " total contact: " + agentInCalls.CurrentContacts.Count, MonitoringLevel.SubRoutine);
            // An agent with no current contacts is only logged and left untouched.
            if (agentInCalls.CurrentContacts.Count > 0)
            {
                try
                {
                    MonitoringLog(string.Format("Cleaning Agent - For agent: {0} Current: {1}", agentId, agentInCalls.CurrentContacts.Count), MonitoringLevel.SubRoutine);

                    // Keys are read by index on every pass, so the loop sees the collection as it
                    // is after the handlers called below may have changed it.
                    for (int i = 0; i < agentInCalls.CurrentContacts.Keys.Count; i++)
                    {
                        string key = agentInCalls.CurrentContacts.Keys[i];
                        ContactDescription contact = agentInCalls.CurrentContacts[key];
                        string contactId = contact.Parameters.ContactId;
                        var agentRole = AgentContactRole.None;
                        ContactAgentActionList agentDicVal;
                        // The role stays None when the contact has no entry for this agent. A None
                        // role takes the working-agent branch below, not the monitor branch.
                        if (contact.CurrentAgentList.TryGetValue(agentInCalls.Parameters.AgentId, out agentDicVal))
                        {
                            agentRole = agentDicVal.Role;
                        }

                        DetailLog($"Processing contact id: {contactId} agent id: {agentId} agent role: {agentRole}", MonitoringLevel.SubRoutine);
                        // A monitoring agent only stops monitoring. The contact itself is not
                        // ended or removed for it.
                        if (agentRole == AgentContactRole.MonitorOnly)
                        {
                            DetailLog($"Ending monitor for contact id: {contactId}", MonitoringLevel.SubRoutine);
                            MonitorEnd(new MonitorEnd()
                            {
                                AgentId = agentId,
                                EventId = 0,
                                ServerId = serverId,
                                SiteId = siteId,
                                TimezoneOffset = timeZone,
                                UTCDateTime = utcDateTime
                            });
                        }
                        else
                        {
                            // ContactWorkingAgentCount is called here and again in the else-if.
                            // With exactly one working agent the whole contact is closed down, not
                            // just this agent's leg.
                            if (ContactWorkingAgentCount(contact) == 1)
                            {
                                // A contact that is still dialling gets only a ContactTerminated.
                                // The disconnect and voice-disconnect steps are skipped.
                                if (contact.ContactStateList.Current.Value == ContactState.Dialling)
                                {
                                    DetailLog($"Ending contact id: {contactId}", MonitoringLevel.SubRoutine);
                                    ContactTerminated(new ContactTerminated()
                                    {
                                        AgentId = agentId,
                                        ContactId = contact.Parameters.ContactId,
                                        EventId = 0,
                                        ServerId = serverId,
                                        SiteId = siteId,
                                        TimezoneOffset = timeZone,
                                        UTCDateTime = utcDateTime
                                    });
                                }
                                else
                                {
                                    // The contact-level disconnect is raised only once and never
                                    // for Agent-type media. It is sent before the agent's voice
                                    // leg is dropped and the contact is terminated.
                                    if (!contact.IsDisconnected)
                                    {
                                        if (contact.Parameters.ContactType != MediaType.Agent)
                                        {
                                            DetailLog($"Disconnecting contact id: {contactId}", MonitoringLevel.SubRoutine);
                                            // No real disconnect data exists here, so the party,
                                            // mapped reason and originator are all set to Unknown,
                                            // and EndReason carries a fixed code.
                                            ContactDisconnected(new ContactDisconnected()
                                            {
                                                ContactId = contact.Parameters.ContactId,
                                                EventId = 0,
                                                ServerId = serverId,
                                                SiteId = siteId,
                                                TimezoneOffset = timeZone,
                                                UTCDateTime = utcDateTime,
                                                DisconnectParty = DisconnectParty.Unknown,
                                                EndReason = 9999,
                                                MappedReason = MappedReason.Unknown,
                                                Originator = "Unknown"
                                            });
                                        }
                                    }

                                    DetailLog($"Disconnecting agent for contact id: {contactId}", MonitoringLevel.SubRoutine);
                                    // The agent's voice leg is dropped before termination, so the
                                    // terminate handler runs with this agent already disconnected.
                                    VoiceDisconnected(new VoiceDisconnected()
                                    {
                                        ContactId = contact.Parameters.ContactId,
                                        EventId = 0,
                                        ServerId = serverId,
                                        SiteId = siteId,
                                        TimezoneOffset = timeZone,
                                        UTCDateTime = utcDateTime,
                                        AgentId = agentId
                                    });

                                    DetailLog($"Ending contact id: {contactId}", MonitoringLevel.SubRoutine);
                                    ContactTerminated(new ContactTerminated()
                                    {
                                        ContactId = contact.Parameters.ContactId,
                                        EventId = 0,
                                        ServerId = serverId,
                                        SiteId = siteId,
                                        TimezoneOffset = timeZone,
                                        UTCDateTime = utcDateTime,
                                        AgentId = agentId
                                    });
                                }
                            }
                            else if (ContactWorkingAgentCount(contact) > 1)
                            {
                                DetailLog($"Disconnecting agent for contact id: {contactId}", MonitoringLevel.SubRoutine);
                                VoiceDisconnected(new VoiceDisconnected()
                                {
                                    ContactId = contact.Parameters.ContactId,
                                    EventId = 0,
                                    ServerId = serverId,
                                    SiteId = siteId,
                                    TimezoneOffset = timeZone,
                                    UTCDateTime = utcDateTime,
                                    AgentId = agentId
                                });

                                DetailLog($"Ending contact id: {contactId}", MonitoringLevel.SubRoutine);
                                ContactTerminated(new ContactTerminated()
                                {
                                    ContactId = contact.Parameters.ContactId,
                                    EventId = 0,
                                    ServerId = serverId,
                                    SiteId = siteId,
                                    TimezoneOffset = timeZone,
                                    UTCDateTime = utcDateTime,
                                    AgentId = agentId
                                });
                            }
                            else
                            {
                                // A count of zero (or below) raises no events. It is only logged,
                                // and the contact is still removed from the agent below.
                                MonitoringLog($"Ending contact id: {contactId}, why neither agent is still connected?", MonitoringLevel.Minor);
                            }

                            // The handlers above may already have removed the contact from the
                            // agent, so removal happens only if the key is still present.
                            if (agentInCalls.CurrentContacts.ContainsKey(key))
                            {
                                MonitoringLog(string.Format("Removing disconnected contact. For contact id: {0}", contactId), MonitoringLevel.Minor);
                                // ContactRemovedFromAgent runs only while the contact is still
                                // active for this agent. It must run before the entry is removed,
                                // because it is passed the entry looked up by key.
                                if (agentInCalls.CurrentContacts[key].GetActive(agent.Parameters.AgentId))
                                {
                                    ContactRemovedFromAgent(agentInCalls, agentInCalls.CurrentContacts[key], timeZone, utcDateTime);
                                }

                                agentInCalls.CurrentContacts.Remove(key);
                            }

                            // The contact at index i has just been removed, so stepping back keeps
                            // the next contact, which has shifted down into index i, from being
                            // skipped.
                            i--;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception stops the loop, so contacts after the failing one stay on the
                    // agent. The error is logged and not rethrown.
                    MonitoringLog("Error occured when cleaning agent's contacts", MonitoringLevel.Minor);
                    MonitoringLog(ex.ToString(), MonitoringLevel.Minor);
                }
            }
            else
            {
                MonitoringLog(string.Format("Agent's not cleaned, as they has total contact: {0}", agent.Parameters.AgentId), MonitoringLevel.One);
            }
        }

        /// <summary>
        /// Does nothing in this class. Because it is virtual, a subclass can supply the behaviour.
        /// </summary>
        protected virtual void CreateAgentPersonnelQueue(string agentId)
        {
        }

        /// <summary>
        /// Does nothing in this class. Because it is virtual, a subclass can supply the behaviour.
        /// </summary>
        protected virtual void DeleteAgentPersonnelQueue(string agentId)
        {
        }

        /// <summary>
        /// Sets a flag for every state the contact currently qualifies for, then returns the first
        /// flagged state in m_Config.PriorityContactStateList. Suppose a contact is queued and also
        /// has an agent talking, and the list names Talking before Queued: the result is Talking.
        /// If no listed state is flagged, the result is InSystem.
        /// </summary>
        protected virtual ContactState CheckContactState(ContactDescription contact)
        {
            //if the ContactState is Finished, just return it. Cannot be another ContactState as it's finish
            if (contact.ContactStateList.Current.Value == ContactState.Finished)
            {
                return ContactState.Finished;
            }

            // Every ContactState value is added as a key set to false. The priority-list lookup
            // below therefore never meets a missing key, whatever states the config names.
            var dic = new SortedList<ContactState, bool>();
            Array states = Enum.GetValues(typeof(ContactState));
            for (int i = 0; i < states.Length; i++)
            {
                dic[(ContactState) states.GetValue(i)] = false;
            }

            //contacts start as being in the system
            dic[ContactState.InSystem] = true;

            if (contact.CurrentQueueList.Count > 0)
            {
                dic[ContactState.Queued] = true;
            }

            if (contact.CurrentIvrList.Count > 0)
            {
                dic[ContactState.InIvr] = true;
            }

            if (contact.IsDisconnected)
            {
                dic[ContactState.Finished] = true;
            }

            if (contact.IsClosed)
            {
                dic[ContactState.Closed] = true;
            }

            // A transfer is split by media type: Agent-type contacts flag MessageTransferred, all
            // other types flag Transferred.
            if (contact.IsTransferd)
            {
                if (contact.Parameters.ContactType != MediaType.Agent)
                {
                    dic[ContactState.Transferred] = true;
                }
            }

            if (contact.IsTransferd)
            {
                if (contact.Parameters.ContactType == MediaType.Agent)
                {
                    dic[ContactState.MessageTransferred] = true;
                }
            }

            // Dialling applies only to predictive outbound contacts that are not yet disconnected.
            if (contact.Parameters.DialingMode == OutboundMode.Predictive)
            {
                if (!contact.IsDisconnected)
                {
                    dic[ContactState.Dialling] = true;
                }
            }

            if (contact.OverflowList.Count > 0)
            {
                dic[ContactState.OverflowTransfer] = true;
            }

            // Any agent talking or monitoring-talking flags Talking, and any agent in wrap-up
            // flags WrapUp. Both can be set at once when agents differ, and the priority list then
            // decides.
            foreach (ContactAgentActionList agentList in contact.CurrentAgentList.Values)
            {
                if (agentList.Current.Value == AgentContactAction.Talking || agentList.Current.Value == AgentContactAction.MonitoringTalking)
                {
                    dic[ContactState.Talking] = true;
                }
                else if (agentList.Current.Value == AgentContactAction.Wrapup)
                {
                    dic[ContactState.WrapUp] = true;
                }
            }
            //foreach key in  sortlist check the value,
            for (int i = 0; i < m_Config.PriorityContactStateList.Count; i++)
            {
                if (dic[m_Config.PriorityContactStateList[i]])
                {
                    return m_Config.PriorityContactStateList[i];
                }
            }
            return ContactState.InSystem;
        }

        /// <summary>
        /// Keeps m_ContactsInSystemProcessing equal to the ids of contacts whose current state is
        /// InSystem. Call it after each state change that has taken effect. The Contains checks
        /// keep each id in at most once and make a repeated call harmless.
        /// </summary>
        protected virtual void ContactStateChanged(ContactDescription contact)
        {
            if (contact.ContactStateList.Current.Value == ContactState.InSystem)
            {
                if (!m_ContactsInSystemProcessing.Contains(contact.Parameters.ContactId))
                {
                    m_ContactsInSystemProcessing.Add(contact.Parameters.ContactId);
                }
            }
            else
            {
                if (m_ContactsInSystemProcessing.Contains(contact.Parameters.ContactId))
                {
                    m_ContactsInSystemProcessing.Remove(contact.Parameters.ContactId);
                }
            }
        }

        /// <summary>
        /// Moves every open agent, IVR, queue, consult and reconnect entry into its history list,
        /// closing each one at the given date. It then marks the contact Finished.
        /// </summary>
        protected virtual void ContactFinished(ContactDescription contact, DateTime date, TimeSpan timeZone)
        {
            // The decrement and increment cancel out, so each pass works on the first remaining
            // entry. The loop ends only because every pass removes that entry.
            int i = 0;
            while (i < contact.CurrentAgentList.Count)
            {
                var agentList = contact.CurrentAgentList.ElementAt(i);
                string id = agentList.Value.AgentId;
                // The agent's action is set to End before the entry is copied to history, so the
                // history entry shows the end at this date.
                contact.ValueChange(id, AgentContactAction.End, date, timeZone);
                contact.HistoryAgentList.Add(contact.CurrentAgentList[id]);
                contact.CurrentAgentList.Remove(id);
                i--;
                i++;
            }

            int z = 0;
            while (z < contact.CurrentIvrList.Count)
            {
                var ivrList = contact.CurrentIvrList.ElementAt(z);
                string id = ivrList.Value.Id;
                // Each open IVR gets a "Finished" end property, and its duration runs from its
                // start to the finish date.
                contact.CurrentIvrList[id].AddProperty(Config.IvrInfoEnd, "Finished", date, timeZone);
                contact.CurrentIvrList[id].Duration = date.Subtract(contact.CurrentIvrList[id].StartDateTime);
                contact.HistoryIvrList.Add(contact.CurrentIvrList[id]);
                contact.CurrentIvrList.Remove(id);
                z--;
                z++;
            }

            int a = 0;
            while (a < contact.CurrentQueueList.Count)
            {
                var queueList = contact.CurrentQueueList.ElementAt(a);
                string id = queueList.Value.Id;
                // EndQueueContact is relied on to remove the queue entry. The index stays at 0, so
                // the loop ends only when the queue list is empty.
                EndQueueContact(contact, id, date, timeZone, true);
                a--;
                a++;
            }

            int c = 0;
            while (c < contact.CurrentConsultList.Count)
            {
                // The index c is never used. Entry 0 is processed and removed on every pass until
                // the list is empty.
                ContactConsultItem consult = contact.CurrentConsultList[0];

                if (consult.Connected)
                {
                    // DateTime.MaxValue marks a connect time that was never recorded. In that case
                    // no duration is computed and only a log line is written.
                    if (consult.ConnectDateTimeValue != DateTime.MaxValue)
                    {
                        // The duration is whole seconds, rounded by Convert.ToInt32. Example:
                        // connected at 10:00:00 and finished at 10:01:30.4 gives 90.4 seconds,
                        // stored as 90.
                        consult.ConsultDuration = Convert.ToInt32(date.Subtract(consult.ConnectDateTimeValue).TotalSeconds);
                    }
                    else
                    {
                        MonitoringLog($"ConnectDateTime was not set for consult, for contact: {contact.Parameters.ContactId}", MonitoringLevel.SubRoutine);
                    }
                }
                else
                {
                    // A consult that never connected records dialling time from its start instead
                    // of talk time.
                    if (consult.DateTimeValue != DateTime.MaxValue)
                    {
                        consult.DiallingDuration = Convert.ToInt32(date.Subtract(consult.DateTimeValue).TotalSeconds);
                    }
                    else
                    {
                        MonitoringLog($"DateTime was not set for consult, for contact: {contact.Parameters.ContactId}", MonitoringLevel.SubRoutine);
                    }
                }
                contact.HistoryConsultList.Add(contact.CurrentConsultList[0]);
                contact.CurrentConsultList.RemoveAt(0);
                c--;
                c++;
            }

            int d = 0;
            while (d < contact.CurrentReconnectList.Count)
            {
                contact.HistoryReconnectList.Add(contact.CurrentReconnectList[0]);
                contact.CurrentReconnectList.RemoveAt(0);
                d--;
                d++;
            }

            // ContactStateChanged runs only when ValueChange reports that the state actually
            // changed. Finished is not InSystem, so the contact id leaves
            // m_ContactsInSystemProcessing.
            if (contact.ValueChange(ContactState.Finished, date, timeZone))
            {
                ContactStateChanged(contact);
            }
        }

        /// <summary>
        /// Sends an EndIVR for each open IVR and a Dequeue for each open queue through the
        /// machine's own handlers, leaving the contact's IVR and queue lists empty.
        /// </summary>
        protected virtual void ContactIsDiconnected(ContactDescription contact, DateTime date, TimeSpan timeZone)
        {
            try
            {
                MonitoringLog($"{contact.Parameters.ContactId} IvrList {contact.CurrentIvrList.Count} time: {contact.CurrentIvrList.Count}", MonitoringLevel.One);
                int i = 0;
                // The index is held at 0. The loop relies on EndIVR removing the entry; if it does
                // not, the same IVR is ended again.
                while (i < contact.CurrentIvrList.Count)
                {
                    var eIvr = new EndIVR()
                    {
                        ContactId = contact.Parameters.ContactId,
                        EventId = 0,
                        IvrId = contact.CurrentIvrList.ElementAt(i).Value.Id,
                        ServerId = "",
                        SiteId = "",
                        TimezoneOffset = timeZone,
                        UTCDateTime = date
                    };

                    // Server and site ids are left empty and the event id is 0 because these
                    // events are generated internally.
                    this.EndIVR(eIvr);
                    i--;
                    i++;
                }

                int a = 0;
                // As with IVRs, the loop relies on Dequeue removing the queue entry at index 0.
                while (a < contact.CurrentQueueList.Count)
                {
                    var dequeueObj = new Dequeue()
                    {
                        BroadcastedEstimatedWaiting = 0,
                        BroadcastedQueuePosition = 0,
                        ContactId = contact.Parameters.ContactId,
                        EstimatedWaiting = 0,
                        EventId = 0,
                        QueueId = contact.CurrentQueueList.ElementAt(a).Value.Id,
                        QueuePosition = 0,
                        QueueType = QueueType.Acd,
                        ServerId = "",
                        SiteId = "",
                        TimezoneOffset = timeZone,
                        UTCDateTime = date
                    };

                    this.Dequeue(dequeueObj);
                    a--;
                    a++;
                }
            }
            catch(Exception ex)
            {
                // Any exception stops the remaining IVR or queue endings for this contact. It is
                // logged and not rethrown.
                MonitoringLog($"Error when trying to disconnect contact: {contact.Parameters.ContactId} Error: {ex.ToString()}", MonitoringLevel.Minor);
            }
        }

        /// <summary>
        /// Chooses the state to report for a contact's end. It starts from the state before
        /// Finished, or from the current state, then steps back past states that do not describe
        /// the outcome: a final post-processor IVR, a plain InSystem, or a WrapUp with no connected
        /// agent.
        /// </summary>
        protected virtual ContactState ContactEndState(ContactDescription contact)
        {
            ContactState state = ContactState.InSystem;
            if (contact.ContactStateList.Current.Value == ContactState.Finished)
            {
                // For a finished contact the state that led to Finished is the starting point, not
                // Finished itself.
                state = contact.ContactStateList.Previous.Value;
                if (state == ContactState.InIvr)
                {
                    if (contact.HistoryIvrList.Count() > 0)
                    {
                        // If the last IVR in history was a post-processor, the IVR is treated as
                        // after-call handling. The state two entries back in history is used
                        // instead, and only if history has more than one entry.
                        if (contact.HistoryIvrList[contact.HistoryIvrList.Count() - 1].IsPostProcessor && contact.ContactStateList.History.Count > 1)
                        {
                            //this a real problem the ivr ends in others, only if it is post processor
                            state = contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value;
                        }
                    }
                }
            }
            else
            {
                state = contact.ContactStateList.Current.Value;
                if (state == ContactState.InIvr)
                {
                    if (contact.HistoryIvrList.Count() > 0)
                    {
                        // For a contact that is not finished, the same post-processor rule steps
                        // back one state to Previous.
                        if (contact.HistoryIvrList[contact.HistoryIvrList.Count() - 1].IsPostProcessor)
                        {
                            //this a real problem the ivr ends in others, only if it is post processor
                            state = contact.ContactStateList.Previous.Value;
                        }
                    }
                }
                
            }

            // A bare InSystem says nothing about the outcome, so the earlier state is used unless
            // it is also InSystem, Trigger or InCab. Example: a current InSystem with a previous
            // Queued reports Queued.
            if (state == ContactState.InSystem)
            {
                if (contact.ContactStateList.Current.Value == ContactState.Finished)
                {
                    // The History.Count > 1 guard prevents indexing before the start of the
                    // history list.
                    if(contact.ContactStateList.History.Count > 1){
                        if (contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value != ContactState.InSystem &&
                        contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value != ContactState.Trigger &&
                        contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value != ContactState.InCab)
                        {
                            state = contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value;
                        }
                    }   
                }
                else
                {
                    if (contact.ContactStateList.Previous.Value != ContactState.InSystem &&
                        contact.ContactStateList.Previous.Value != ContactState.Trigger &&
                        contact.ContactStateList.Previous.Value != ContactState.InCab)
                    {
                        state = contact.ContactStateList.Previous.Value;
                    }
                }
            }

            // The flag is set to true as soon as any historical agent was connected. Only when no
            // agent ever connected is WrapUp replaced by the earlier state, using the same
            // InSystem/Trigger/InCab exclusions as above.
            if (state == ContactState.WrapUp)
            {
                bool agentNotConnected = false;
                foreach (ContactAgentActionList agentHistoryList in contact.HistoryAgentList)
                {
                    if (agentHistoryList.Connected)
                    {
                        agentNotConnected = true;
                        break;
                    }
                }

                // Example: history holds only unconnected agents, the current state is WrapUp and
                // the previous one is Queued, so Queued is reported.
                if (!agentNotConnected)
                {
                    if (contact.ContactStateList.Current.Value == ContactState.Finished)
                    {
                        if(contact.ContactStateList.History.Count > 1){
                            if (contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value != ContactState.InSystem &&
                            contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value != ContactState.Trigger &&
                            contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value != ContactState.InCab)
                            {
                                state = contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value;
                            }
                            else
                            {
                                MonitoringLog(string.Format(
                                    "Finished state producing a Talking ContactState, because agent has abandoned. New State: {0} Cont: {1} Cur: {2} Prev {3}",
                                    state.ToString(), agentNotConnected.ToString(),
                                    contact.ContactStateList.History[contact.ContactStateList.History.Count - 2].Value.ToString(), contact.ContactStateList.Current.Value.ToString()), MonitoringLevel.SubRoutine);
                            }
                        }
                    }
                    else
                    {
                        if (contact.ContactStateList.Previous.Value != ContactState.InSystem &&
                            contact.ContactStateList.Previous.Value != ContactState.Trigger &&
                            contact.ContactStateList.Previous.Value != ContactState.InCab)
                        {
                            state = contact.ContactStateList.Previous.Value;
                        }
                        else
                        {
                            MonitoringLog(string.Format(
                                "Finished state producing a Talking ContactState, because agent has abandoned. New State: {0} Cont: {1} Cur: {2} Prev {3}",
                                state.ToString(), agentNotConnected.ToString(),
                                contact.ContactStateList.Previous.Value.ToString(), contact.ContactStateList.Current.Value.ToString()), MonitoringLevel.SubRoutine);
                        }
                    }
                }
            }

            // An IVR end is reported as InPositiveIvr when the contact is flagged IVR-positive.
            if (state == ContactState.InIvr)
            {
                if (contact.IsIvrPositive)
                {
                    state = ContactState.InPositiveIvr;
                }
            }

            bool statsOption = false;
            if (!string.IsNullOrEmpty(contact.Parameters.ActivityId))
            {
                // The activity's StatsOptions are searched for the "ReceivedIsIvr" entry. A
                // missing activity id, a missing activity or null options leaves the option off.
                var act = m_AdminAccess.GetActivity(contact.Parameters.ActivityId);
                if (act != null)
                {
                    if (act.StatsOptions != null)
                    {
                        statsOption = act.StatsOptions.Contains("ReceivedIsIvr");
                    }
                }
            }
            

            // With that option on, a Queued end is reported as Talking if any agent in history was
            // connected. The early return skips nothing, because this is the last adjustment.
            if (statsOption)
            {
                if (state == ContactState.Queued)
                {
                    foreach (ContactAgentActionList agentHistoryList in contact.HistoryAgentList)
                    {
                        if (agentHistoryList.Connected)
                        {
                            return ContactState.Talking;
                        }
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Works out whether the agent joins as the first or the second agent. A contact with zero
        /// or one current agent always gives FirstAgent. Otherwise the result is SecondAgent if any
        /// other agent is currently in Consult or ConsultCall. Example: agent A is consulting and
        /// agent B arrives, so B gets SecondAgent.
        /// </summary>
        protected virtual AgentContactRole CheckAgentRole(ContactDescription contact, string agentId)
        {
            if (contact.CurrentAgentList.Count <= 1)
            {
                return AgentContactRole.FirstAgent;
            }

            foreach (ContactAgentActionList agentList in contact.CurrentAgentList.Values)
            {
                if (agentList.AgentId != agentId)
                {
                    if (agentList.Current.Value == AgentContactAction.Consult)
                    {
                        return AgentContactRole.SecondAgent;
                    }

                    if (agentList.Current.Value == AgentContactAction.ConsultCall)
                    {
                        return AgentContactRole.SecondAgent;
                    }
                }
            }

            return AgentContactRole.FirstAgent;
        }

        /// <summary>
        /// Does nothing in this class. Because it is virtual, a subclass can supply the behaviour.
        /// </summary>
        protected virtual void CreateContact(DateTime dte, TimeSpan timezone, string contactId)
        {
        }

        /// <summary>
        /// SetupStart equal to DateTime.MinValue means the setup timer is idle. Starting a timer
        /// that is already running first adds the elapsed time, so no time is lost. Example: start
        /// at 10:00, start again at 10:02 (adds 2 minutes), stop at 10:05 (adds 3), for a total of
        /// 5 minutes.
        /// </summary>
        protected virtual void SetupDurationStart(DateTime dateTime, ContactDescription contact)
        {
            if (contact.SetupStart != DateTime.MinValue)
            {
                contact.SetupDuration += dateTime.Subtract(contact.SetupStart);
            }

            contact.SetupStart = dateTime;
        }

        /// <summary>
        /// Stopping an idle timer adds nothing. Resetting to DateTime.MinValue makes a second stop
        /// harmless.
        /// </summary>
        protected virtual void SetupDurationStop(DateTime dateTime, ContactDescription contact)
        {
            if (contact.SetupStart == DateTime.MinValue)
            {
                return;
            }

            contact.SetupDuration += dateTime.Subtract(contact.SetupStart);
            contact.SetupStart = DateTime.MinValue;
        }

        /// <summary>
        /// Same idle-marker rule as the setup timer, but it accumulates communication time in
        /// ComDuration.
        /// </summary>
        protected virtual void ComDurationStart(DateTime dateTime, ContactDescription contact)
        {
            if (contact.ComStartTime != DateTime.MinValue)
            {
                contact.ComDuration += dateTime.Subtract(contact.ComStartTime);
            }

            contact.ComStartTime = dateTime;
        }

        /// <summary>
        /// Stopping an idle communication timer adds nothing. The reset to DateTime.MinValue makes
        /// a repeated stop harmless.
        /// </summary>
        protected virtual void ComDurationStop(DateTime dateTime, ContactDescription contact)
        {
            if (contact.ComStartTime == DateTime.MinValue)
            {
                return;
            }

            contact.ComDuration += dateTime.Subtract(contact.ComStartTime);
            contact.ComStartTime = DateTime.MinValue;
        }

        /// <summary>
        /// Cancels the pending forward, transfer or consult by raising the matching temp event with
        /// a not-transferred or not-connected outcome. Only the first entry in CurrentConsultList
        /// is handled. A null contact or an empty list does nothing.
        /// </summary>
        protected virtual void StopCurrentTransfer(ContactDescription contact, DateTime date, TimeSpan timeZone)
        {
            if (contact == null)
            {
                return;
            }

            if (contact.CurrentConsultList.Count > 0)
            {
                ContactConsultItem consult = contact.CurrentConsultList[0];

                if (consult.IsForward)
                {
                    MonitoringLog($"Forward cancelled for contact = {contact.Parameters.ContactId} to destination {consult.Destination}", MonitoringLevel.SubRoutine);
                    // A forward is marked External when its destination is longer than 5
                    // characters.
                    var tf = new tempForwardResult()
                    {
                        ContactId = contact.Parameters.ContactId,
                        ServerId = contact.Parameters.ServerId,
                        SiteId = contact.Parameters.SiteId,
                        TimezoneOffset = timeZone,
                        UTCDateTime = date,
                        External = (consult.Destination.Length > 5),
                        Transfered = false
                    };

                    tempForwardResult(tf);
                    
                }
                else
                {
                    MonitoringLog($"Transfer or Consult stop for contact = {contact.Parameters.ContactId} to destination {consult.Destination}", MonitoringLevel.SubRoutine);
                    // A consult that had connected is ended with Transfer set to false. One that
                    // never connected gets a progress event with Connected set to false.
                    if (consult.Connected)
                    {
                        var tc = new tempConsultEnd()
                        {
                            Transfer = false,
                            ContactId = contact.Parameters.ContactId,
                            ServerId = contact.Parameters.ServerId,
                            SiteId = contact.Parameters.SiteId,
                            TimezoneOffset = timeZone,
                            UTCDateTime = date
                        };
                        

                        tempConsultEnd(tc);
                        
                    }
                    else
                    {
                        var tp = new tempConsultProgress
                        {
                            Connected = false,
                            ContactId = contact.Parameters.ContactId,
                            ServerId = contact.Parameters.ServerId,
                            SiteId = contact.Parameters.SiteId,
                            TimezoneOffset = timeZone,
                            UTCDateTime = date
                        };
                        
                        tempConsultProgress(tp);
                    }
                }
            }
        }
    }
}
