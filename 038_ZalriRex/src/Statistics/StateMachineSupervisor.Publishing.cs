using System;
using System.Collections.Generic;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// What the supervisor's pieces call and no piece holds: the publishing of changed objects as
    /// dispatcher items, and the counting of queues, activities and teams as contacts and agents move.
    /// </summary>
    /// <remarks>
    /// Every changed object is queued (_DispatcherPublisherArgs, one pending request per item) and
    /// published when the StateMachineDispatchSupValues event comes. The dispatcher item of an object is the Supervision
    /// item "Kind_Id" (Agent_A1, Queue_Q1, Inbound_I1, Outbound_O1, Team_T1, Campaign_C1,
    /// Contact_C42); its parts are keys holding string arrays: "@@Parameters", "@@RealTime",
    /// "@@History" and the production key, with the values in the order of the published properties.
    /// </remarks>
    public partial class StateMachineSupervisor
    {
        /// <summary>The number of peak items sent by the last phase, and the phase (0 to 4).</summary>
        private int m_LastPeakItemCount;
        private int m_PeakPhase;
        private readonly Dictionary<string, string> m_LastLog = new Dictionary<string, string>();

        #region Publishing

        private void OnSupervisionItemAdded(SupervisionEventArgs e)
        {
            QueueItem(e.Identifier, e.DataClass, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime | SupervisionRefreshType.History | SupervisionRefreshType.Production, DisptacherAction.Add);
        }

        private void OnSupervisionItemChanged(SupervisionChangeEventArgs e)
        {
            QueueItem(e.Identifier, e.DataClass, e.Refresh, DisptacherAction.Update);
        }

        private void OnSupervisionItemRemoved(SupervisionEventArgs e)
        {
            lock (_DispatcherPublisherArgs)
            {
                string identifier = string.Format("{0}_{1}", e.DataClass, e.Identifier);
                _DispatcherPublisherArgs[identifier] = new DispatcherPublisherArg(identifier, DispatcherItemTypes.DspItemTypeStateMachine, DisptacherAction.Remove);
            }
        }

        /// <summary>
        /// Queues the parts of an object for publishing, merged with what is already queued for its
        /// item. An object that is not (or no longer) known queues nothing.
        /// </summary>
        private void QueueItem(string id, SupervisionDataClass dataClass, SupervisionRefreshType refresh, DisptacherAction action)
        {
            if (id == null)
                return;
            List<string> keys = new List<string>();
            List<object> values = new List<object>();
            foreach (KeyValuePair<string, string[]> part in Parts(id, dataClass, refresh))
            {
                keys.Add(part.Key);
                values.Add(part.Value);
            }
            if (keys.Count == 0)
                return;
            string identifier = string.Format("{0}_{1}", dataClass, id);
            lock (_DispatcherPublisherArgs)
            {
                DispatcherPublisherArg pending;
                if (_DispatcherPublisherArgs.TryGetValue(identifier, out pending) && pending.Action != DisptacherAction.Remove)
                {
                    if (pending.Action == DisptacherAction.Add)
                        action = DisptacherAction.Add;
                    for (int i = 0; i < pending.Keys.Length; i++)
                    {
                        if (!keys.Contains(pending.Keys[i]))
                        {
                            keys.Add(pending.Keys[i]);
                            values.Add(pending.Values[i]);
                        }
                    }
                }
                _DispatcherPublisherArgs[identifier] = new DispatcherPublisherArg(identifier, DispatcherItemTypes.DspItemTypeStateMachine, action, keys.ToArray(), values.ToArray());
            }
        }

        private IEnumerable<KeyValuePair<string, string[]>> Parts(string id, SupervisionDataClass dataClass, SupervisionRefreshType refresh)
        {
            var parts = new List<KeyValuePair<string, string[]>>();
            SupervisionBaseClass parameters = null, realTime = null, history = null;
            Production production = null;
            switch (dataClass)
            {
                case SupervisionDataClass.Agent:
                    AgentDescription agent;
                    if (!m_AgentList.TryGetValue(id, out agent)) return parts;
                    parameters = agent.Parameters; realTime = agent.RealTime; history = agent.SupervisionHistory; production = agent.Production;
                    agent.LastPublished = DateTime.Now;
                    break;
                case SupervisionDataClass.Inbound:
                    Inbound inbound;
                    if (!_Inbound.TryGetValue(id, out inbound)) return parts;
                    parameters = inbound; realTime = inbound.RealTime; history = inbound.History; production = inbound.Production;
                    break;
                case SupervisionDataClass.Outbound:
                    Outbound outbound;
                    if (!_Outbound.TryGetValue(id, out outbound)) return parts;
                    parameters = outbound; realTime = outbound.RealTime; history = outbound.History; production = outbound.Production;
                    break;
                case SupervisionDataClass.Queue:
                    Queue queue;
                    if (!_Queue.TryGetValue(id, out queue)) return parts;
                    parameters = queue; realTime = queue.RealTime; history = queue.History;
                    break;
                case SupervisionDataClass.Team:
                    TeamDescription team;
                    if (!_Team.TryGetValue(id, out team)) return parts;
                    parameters = team; realTime = team.RealTime; production = team.Production;
                    break;
                case SupervisionDataClass.Campaign:
                    CampaignDescription campaign;
                    if (!_Campaign.TryGetValue(id, out campaign)) return parts;
                    parameters = campaign; production = campaign.Production;
                    break;
                case SupervisionDataClass.Contact:
                case SupervisionDataClass.ContactHistory:
                    ContactDescription contact;
                    if (!(dataClass == SupervisionDataClass.Contact ? m_ContactList : (IDictionary<string, ContactDescription>)_Contact).TryGetValue(id, out contact)) return parts;
                    parts.Add(new KeyValuePair<string, string[]>("@@RealTime", ContactValues(contact)));
                    return parts;
            }
            if (parameters != null && (refresh & SupervisionRefreshType.Parameter) != 0)
                parts.Add(new KeyValuePair<string, string[]>(parameters.DispatcherKey, parameters.ToDispatcherValueArray()));
            if (realTime != null && (refresh & SupervisionRefreshType.Realtime) != 0)
                parts.Add(new KeyValuePair<string, string[]>(realTime.DispatcherKey, realTime.ToDispatcherValueArray()));
            if (history != null && (refresh & SupervisionRefreshType.History) != 0)
                parts.Add(new KeyValuePair<string, string[]>(history.DispatcherKey, history.ToDispatcherValueArray()));
            if (production != null && (refresh & SupervisionRefreshType.Production) != 0)
                parts.Add(new KeyValuePair<string, string[]>(production.KeyName, production.GetDispatcherValues()));
            return parts;
        }

        /// <summary>
        /// A contact's "@@RealTime": its state, media and direction (their numbers: several names share a value), activity, current queues and
        /// agents, and the start of its current state (UTC ticks / 10^7).
        /// </summary>
        private static string[] ContactValues(ContactDescription contact)
        {
            return new string[] {
                ((int)contact.ContactStateList.Current.Value).ToString(),
                ((int)contact.Parameters.ContactType).ToString(),
                ((int)contact.Parameters.ContactDirection).ToString(),
                contact.Parameters.ActivityId,
                string.Join(",", contact.CurrentQueueList.Keys),
                string.Join(",", contact.CurrentAgentList.Keys),
                (contact.ContactStateList.Current.StartTime.Ticks / TimeSpan.TicksPerSecond).ToString() };
        }

        #endregion

        #region Counting

        /// <summary>
        /// The agent's state changed: the team counts move with it and the agent is published.
        /// </summary>
        protected override bool AgentStateChanged(AgentDescription agt)
        {
            bool result = base.AgentStateChanged(agt);
            CalculateRealTimeTeamAgentInfo(agt);
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(agt.Parameters.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            return result;
        }

        protected override void AgentEventChanged(AgentDescription agt, AgentStates agtState)
        {
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(agt.Parameters.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime));
        }

        protected override void AgentContactActionChanged(ContactDescription contact, string agtId)
        {
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(agtId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(contact.Parameters.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
        }

        /// <summary>
        /// The contact's state changed: its inbound activity counts it under its new state (active
        /// contacts, system processing, IVR, waiting, online, wrap-up, overflow, transfer, closing).
        /// </summary>
        protected override void ContactStateChanged(ContactDescription contact)
        {
            base.ContactStateChanged(contact);
            Inbound inbound;
            if (contact.Parameters.ContactDirection == ContactDirection.Inbound && _Inbound.TryGetValue(contact.Parameters.ActivityId, out inbound))
            {
                // A contact's first state is set without a change being reported, so it was never
                // counted: its leaving is not counted either.
                if (contact.ContactStateList.History.Count > 1)
                    CountInboundState(inbound.RealTime, contact.ContactStateList.Previous.Value, -1);
                CountInboundState(inbound.RealTime, contact.ContactStateList.Current.Value, 1);
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(inbound.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Realtime));
            }
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(contact.Parameters.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
        }

        private static void CountInboundState(InboundRealTime realTime, ContactState state, int count)
        {
            if (state == ContactState.Finished)
                return;
            realTime.ActiveContacts += count;
            switch (state)
            {
                case ContactState.InSystem: realTime.SystemPreprocessing += count; break;
                case ContactState.InIvr:
                case ContactState.InPositiveIvr: realTime.Ivr += count; break;
                case ContactState.Queued: realTime.Waiting += count; break;
                case ContactState.Talking:
                case ContactState.OnHold: realTime.Online += count; break;
                case ContactState.WrapUp: realTime.WrapUp += count; break;
                case ContactState.OverflowTransfer: realTime.Overflowing += count; break;
                case ContactState.Transferred: realTime.Transfer += count; break;
                case ContactState.Closed: realTime.Closing += count; break;
            }
        }

        /// <summary>
        /// A contact left a queue: one less waits in it, and its history counts the contact as
        /// received, then as abandoned or as processed (directly when it waited no time, else after
        /// waiting; through an overflow when it left to one), with the time spent in the queue and
        /// whether the activity's service level was kept.
        /// </summary>
        protected override void UpdateQueueHistory(ContactQueueInformation queueInfo, DateTime date, TimeSpan timeZone, bool abandoned, bool isToOverflow, ZalriRex.Admin.InboundActivity inact)
        {
            Queue queue;
            if (!_Queue.TryGetValue(queueInfo.Id, out queue))
                return;
            queue.RealTime.Waiting -= 1;
            if (queue.RealTime.Waiting < 0)
                queue.RealTime.Waiting = 0;
            long oldest = GetOldestCurrentContactQueueInformationInQueue(queue.Id);
            queue.RealTime.OldestEnqueue = oldest == DateTime.MaxValue.Ticks ? 0 : oldest / TimeSpan.TicksPerSecond;
            QueueHistory history = queue.History;
            history.Received += 1;
            history.ReceivedTime += queueInfo.Duration;
            if (queueInfo.Duration > history.MaxWaitingTime)
                history.MaxWaitingTime = queueInfo.Duration;
            if (abandoned)
            {
                history.Abandoned += 1;
                history.AbandonedTime += queueInfo.Duration;
            }
            else
            {
                history.Processed += 1;
                history.ProcessedTime += queueInfo.Duration;
                if (isToOverflow)
                {
                    history.ProcessedOverflow += 1;
                    history.ProcessedOverflowTime += queueInfo.Duration;
                }
                else if (queueInfo.Duration > TimeSpan.Zero)
                {
                    history.ProcessedWaiting += 1;
                    history.ProcessedWaitingTime += queueInfo.Duration;
                }
                else
                {
                    history.ProcessedDirect += 1;
                    history.ProcessedDirectTime += queueInfo.Duration;
                }
                if (queueInfo.RespectingSLATime)
                    history.Sla_HandledInTime += 1;
            }
            // Ratios are fixed-point, 10,000,000 meaning 100 %, as the inbound activity's.
            history.Sla_RatioToHandle = history.Received == 0 ? 100 * 100000 : (int)(history.Processed * (100.0 * 100000) / history.Received);
            history.Sla_RatioHandledInTime = history.Processed == 0 ? 0 : (int)(history.Sla_HandledInTime * (100.0 * 100000) / history.Processed);
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(queue.Id, SupervisionDataClass.Queue, SupervisionRefreshType.Realtime | SupervisionRefreshType.History));
        }

        /// <summary>
        /// A finished contact goes into its activity's history and its production figures.
        /// </summary>
        protected override void ContactFinished(ContactDescription contact, DateTime date, TimeSpan timeZone)
        {
            base.ContactFinished(contact, date, timeZone);
            Inbound inbound;
            Outbound outbound;
            if (contact.Parameters.ContactDirection == ContactDirection.Inbound && _Inbound.TryGetValue(contact.Parameters.ActivityId, out inbound))
                AddInboundHistory(inbound, contact);
            else if (contact.Parameters.ContactDirection == ContactDirection.Outbound && _Outbound.TryGetValue(contact.Parameters.ActivityId, out outbound))
                AddOutboundHistory(outbound, contact);
            AccumulateContactProduction(contact);
        }

        /// <summary>Publishes the activity whose history just took the contact.</summary>
        private void AddHistory(ContactDescription contact)
        {
            SupervisionDataClass dataClass = contact.Parameters.ContactDirection == ContactDirection.Outbound ? SupervisionDataClass.Outbound : SupervisionDataClass.Inbound;
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(contact.Parameters.ActivityId, dataClass, SupervisionRefreshType.History | SupervisionRefreshType.Realtime));
        }

        #endregion

        #region Dispatcher and file listeners

        /// <summary>
        /// Data of the published agent and contact items; the supervisor publishes its own, so there
        /// is nothing to take over.
        /// </summary>
        private void DispatcherClient_AgentDataChanged(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
        {
        }

        private void DispatcherClient_HistoryAgentDataChanged(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
        {
        }

        private void DispatcherClient_ContactDataChanged(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
        {
        }

        /// <summary>
        /// "pause" in the notifications file stops the publishing to the dispatcher; any other text
        /// resumes it.
        /// </summary>
        private void OnSupervisorPause(string text)
        {
            _DispatcherPublisher.DispatchEvents = !string.Equals((text ?? "").Trim(), "pause", StringComparison.OrdinalIgnoreCase);
            MonitoringLog(string.Format("Publishing to the dispatcher {0}", _DispatcherPublisher.DispatchEvents ? "resumed" : "paused"), MonitoringLevel.Information);
        }

        #endregion
    }
}
