/*
 * Resets, refreshes and publishes the supervision statistics of agents, contacts, inbound and
 * outbound flows, queues, teams and campaigns, and links them to saved state files. Pending
 * publisher arguments are drained under a lock and queued on the dispatcher publisher with a paced
 * per-item delay. Refresh and reset requests raise one change event per matching element. Peak
 * values go out for one entity class per timer call, rotating through five steps held in
 * m_PeakPhase. The persistence hooks map file names to the in-memory dictionaries, swap loaded
 * agent and contact dictionaries back in, and rotate the cache file to a backup on save, while
 * LogDiffMsg writes a keyed log message only when its text changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.Statistics;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Final code for supervision state machine.
    /// </summary>
    public partial class StateMachineSupervisor : StateMachine
    {
        /// <summary>
        /// Scans every contact for one currently in the given queue and returns the ticks of the
        /// earliest StartDateTime among them. For example, two contacts in the queue started at
        /// 10:00 and 09:30 give the ticks of 09:30. With no contact in that queue, or no contacts
        /// at all, the result stays DateTime.MaxValue.Ticks, a very large value rather than zero.
        /// </summary>
        long GetOldestCurrentContactQueueInformationInQueue(string queueId)
        {
            // Starting from MaxValue makes the first matching contact always replace it.
            System.DateTime oldestContract = DateTime.MaxValue;
            foreach (ContactDescription contact in m_ContactList.Values)
            {
                // ContainsKey guards the indexer, which would throw KeyNotFoundException for a
                // contact that is not in this queue.
                if (contact.CurrentQueueList.ContainsKey(queueId))
                {
                    if (contact.CurrentQueueList[queueId].StartDateTime < oldestContract)
                    {
                        oldestContract = contact.CurrentQueueList[queueId].StartDateTime;
                    }
                }

            }
            return oldestContract.Ticks;
        }

        /// <summary>
        /// The same minimum search, but over contacts whose ActivityId equals the argument, looking
        /// at every queue each such contact currently sits in. Equals is called on the contact's
        /// ActivityId, so a contact with a null ActivityId throws NullReferenceException here. With
        /// no match the result is DateTime.MaxValue.Ticks.
        /// </summary>
        long GetOldestCurrentContactQueueInformationInActivity(string activityId)
        {
            System.DateTime oldestContract = DateTime.MaxValue;
            foreach (ContactDescription contact in m_ContactList.Values)
            {
                if (contact.Parameters.ActivityId.Equals(activityId))
                {
                    // A contact waiting in two queues contributes both start times, and only the
                    // smaller of them can win.
                    foreach (ContactQueueInformation queueInfo in contact.CurrentQueueList.Values)
                    {
                        if (queueInfo.StartDateTime < oldestContract)
                        {
                            oldestContract = queueInfo.StartDateTime;
                        }
                    }
                }

            }
            return oldestContract.Ticks;
        }

        // Supports the log of messages. each message is logged only if it changed from the previous one
        protected void LogDiffMsg(string key, string msg)
        {
            // m_LastLog holds the last text logged under each key. The first message under a key
            // is always logged, and later ones only when the text differs by ordinal comparison.
            // For example, "3 Items" twice logs once, and a following "4 Items" logs again.
            if (m_LastLog.ContainsKey(key))
            {
                if (m_LastLog[key] != msg)
                {
                    MonitoringLog(msg, MonitoringLevel.Informational);
                    // The text is stored only after it is logged, so the next identical message
                    // under this key is suppressed.
                    m_LastLog[key] = msg;
                }
            }
            else
            {
                MonitoringLog(msg, MonitoringLevel.Informational);
                m_LastLog.Add(key, msg);
            }
        }

        /// <summary>
        /// Sends the supervison values to the dispatcher (derived from StateMachine).
        /// </summary>
        protected override void StateMachineDispatchSupValues()
        {
            base.StateMachineDispatchSupValues();

            List<DispatcherPublisherArg> spList = null;
            // Copy and Clear happen under the same lock, so any writer that also locks
            // _DispatcherPublisherArgs puts its argument either in this batch or wholly in the
            // next. The publisher calls below then run outside the lock.
            lock (_DispatcherPublisherArgs)
            {
                /*copy the current replace queue to a temp array for safe operation on it */
                spList = new List<DispatcherPublisherArg>(_DispatcherPublisherArgs.Values);
                _DispatcherPublisherArgs.Clear();
            }

            //* calculate the delay between each 2 items in non-active queue*/
            int itemDelay = (spList.Count == 0) ? 0 : 2500 / spList.Count;
            // A 2500 ms budget is split by integer division over the batch and then clamped to the
            // range 10 to 100 ms. For example, 50 items give 50 ms, 10 items give 250 clamped to
            // 100, 400 items give 6 clamped to 10, and an empty batch gives 0 clamped to 10,
            // though no item then uses it. itemDelay1 keeps the unclamped share for the log line.
            int itemDelay1 = itemDelay;
            if (itemDelay < 10) { itemDelay = 10; }
            if (itemDelay > 100) { itemDelay = 100; }

            /* add each of items on the temp array to the dispatcher's queue */
            foreach (DispatcherPublisherArg dp in spList)
            {
                // Every argument in the batch gets the same delay, set before it is handed to the
                // publisher.
                dp.ItemDelay = itemDelay;
                _DispatcherPublisher.AddToQueue(dp);
            }



            // The message includes the item count, both delays and the publisher queue length.
            // Under this fixed key it is therefore logged whenever any of these differs from the
            // previous call.
            LogDiffMsg("$$Enqueue$$", string.Format("{0} Items {1}ms {2}ms pubQueue {3}", spList.Count, itemDelay, itemDelay1, _DispatcherPublisher.GetQueueCount() ));


            // The state-machine item is queued after the batch on every call, even when the batch
            // was empty: an update with no keys (empty arrays, as the dispatcher takes them), which
            // adds the item where it is missing.
            bool l = _DispatcherPublisher.AddToQueue(new DispatcherPublisherArg("State Machine", DispatcherItemTypes.DspItemTypeStateMachine, DisptacherAction.Update, new string[0], new object[0]));
        }



        /// <summary>
        /// Resets the whole statistics or a single element.\n
        /// </summary>
        /// <param name="value">The reset request; an empty target resets every element.</param>
        internal override void StateMachineReset(Data.StateMachineReset value)
        {
            // IsNullOrEmpty makes a null target behave like an empty one and reset everything.
            // With a target, each collection is filtered by case-sensitive ordinal id equality, so
            // an id shared by, say, an agent and a team resets both. An id that matches nothing
            // resets nothing and logs nothing.
            if (!string.IsNullOrEmpty(value.Target))
            {
                foreach (AgentDescription agent in m_AgentList.Values.Where(t => t.Parameters.AgentId.Equals(value.Target)))
                {
                    // Fresh objects replace history and production, and the change event carries
                    // both the History and Production flags so listeners resend both.
                    agent.SupervisionHistory = new AgentSupervisionHistory();
                    agent.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(agent.Parameters.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.History | SupervisionRefreshType.Production));
                }

                foreach (Inbound inb in _Inbound.Values.Where(t => t.Id.Equals(value.Target)))
                {
                    inb.History = new InboundHistory();
                    inb.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(inb.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.History | SupervisionRefreshType.Production));
                }

                foreach (Outbound otb in _Outbound.Values.Where(t => t.Id.Equals(value.Target)))
                {
                    otb.History = new OutboundHistory();
                    otb.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(otb.Id, SupervisionDataClass.Outbound, SupervisionRefreshType.History | SupervisionRefreshType.Production));
                }

                foreach (Queue que in _Queue.Values.Where(t => t.Id.Equals(value.Target)))
                {
                    que.History = new QueueHistory();
                    // Queues have only their history replaced, and the change event goes out only
                    // for stat-based queues, so other queues are cleared without an event.
                    if (que.Type == QueueType.StatBased) { OnSupervisionItemChanged(new SupervisionChangeEventArgs(que.Id, SupervisionDataClass.Queue, SupervisionRefreshType.History)); }
                }

                foreach (TeamDescription team in _Team.Values.Where(t => t.Id.Equals(value.Target)))
                {
                    // Teams and campaigns keep their history, and only production is replaced and
                    // reported.
                    team.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(team.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
                }

                foreach (CampaignDescription campaign in _Campaign.Values.Where(t => t.Id.Equals(value.Target)))
                {
                    campaign.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(campaign.Id, SupervisionDataClass.Campaign, SupervisionRefreshType.Production));
                }
            }
            else
            {
                // Applies the same replacements and events as the targeted branch to every element
                // of every collection.
                MonitoringLog(string.Format("Resetting Statistics. Target empty."), MonitoringLevel.Informational);

                foreach (AgentDescription agent in m_AgentList.Values)
                {
                    agent.SupervisionHistory = new AgentSupervisionHistory();
                    agent.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(agent.Parameters.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.History | SupervisionRefreshType.Production));
                }

                foreach (Inbound inb in _Inbound.Values)
                {
                    inb.History = new InboundHistory();
                    inb.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(inb.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.History | SupervisionRefreshType.Production));
                }

                foreach (Outbound otb in _Outbound.Values)
                {
                    otb.History = new OutboundHistory();
                    otb.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(otb.Id, SupervisionDataClass.Outbound, SupervisionRefreshType.History | SupervisionRefreshType.Production));
                }

                foreach (Queue que in _Queue.Values)
                {
                    que.History = new QueueHistory();
                    if (que.Type == QueueType.StatBased) { OnSupervisionItemChanged(new SupervisionChangeEventArgs(que.Id, SupervisionDataClass.Queue, SupervisionRefreshType.History)); }
                }

                foreach (TeamDescription team in _Team.Values)
                {
                    team.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(team.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
                }

                foreach (CampaignDescription campaign in _Campaign.Values)
                {
                    campaign.Production = new Production();
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(campaign.Id, SupervisionDataClass.Campaign, SupervisionRefreshType.Production));
                }
            }
        }

        /// <summary>
        /// This event is triggered by the Manager when receiving a refrech request through the message queue
        /// It requests the statemachine to send the statistics structures to the Historical Dispatcher.
        /// </summary>
        /// <param name="value">The value received from the Dispatcher in the Message Queue.</param>
        internal override void SendDispatcherMethodCallback(StateMachineSendDispatcher value)
        {
            base.SendDispatcherMethodCallback(value);

            int ctr = 0;

            // rType starts at None and gains one SupervisionRefreshType flag for each dispatcher
            // refresh flag that is fully present in value.Type.
            SupervisionRefreshType rType = SupervisionRefreshType.None;

            // (Type | F) == Type holds only when every bit of F is already set in Type. For
            // example, a request of History and Realtime passes this test and the Realtime test,
            // fails the Parameter and Production tests, and leaves rType as History | Realtime.
            if ((value.Type | DispatcherRefreshType.DispatcherRefreshHistory) == value.Type)
            {
                if (rType == SupervisionRefreshType.None) { rType = SupervisionRefreshType.History; }
                else { rType |= SupervisionRefreshType.History; }
            }

            if ((value.Type | DispatcherRefreshType.DispatcherRefreshParameter) == value.Type)
            {
                if (rType == SupervisionRefreshType.None) { rType = SupervisionRefreshType.Parameter; }
                else { rType |= SupervisionRefreshType.Parameter; }
            }

            if ((value.Type | DispatcherRefreshType.DispatcherRefreshProduction) == value.Type)
            {
                // Both branches leave Production set in rType, whatever rType held before.
                if (rType == SupervisionRefreshType.Production) { rType = SupervisionRefreshType.Production; }
                else { rType |= SupervisionRefreshType.Production; }
            }

            if ((value.Type | DispatcherRefreshType.DispatcherRefreshRealtime) == value.Type)
            {
                if (rType == SupervisionRefreshType.None) { rType = SupervisionRefreshType.Realtime; }
                else { rType |= SupervisionRefreshType.Realtime; }
            }


            // value.Item is tested the same way. Each selected class raises one change event per
            // element with the combined rType, and ctr counts those events. Teams are not among
            // the classes handled here.
            if ((value.Item | DispatcherRefreshItem.DispatcherRefreshItemAgent) == value.Item)
            {
                foreach (AgentDescription agent in m_AgentList.Values)
                {
                    // This is an exact equality, not a flag test. Only a request for Production
                    // alone skips agents whose current state is never registered, logged out or
                    // was logged in; any combined request sends every agent.
                    if (value.Type == DispatcherRefreshType.DispatcherRefreshProduction)
                    {
                        if (agent.AgentStateList.Current.Value != AgentStates.Agentstatus_NeverRegistered &&
                            agent.AgentStateList.Current.Value != AgentStates.Agentstatus_LoggedOut &&
                            agent.AgentStateList.Current.Value != AgentStates.Agentstatus_WasLoggedIn)
                        {
                            OnSupervisionItemChanged(new SupervisionChangeEventArgs(agent.Parameters.AgentId, SupervisionDataClass.Agent, rType));
                            ctr += 1;
                        }
                    }
                    else
                    {
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(agent.Parameters.AgentId, SupervisionDataClass.Agent, rType));
                        ctr += 1;
                    }
                }
            }

            if ((value.Item | DispatcherRefreshItem.DispatcherRefreshItemInbound) == value.Item)
            {
                foreach (Inbound inb in _Inbound.Values)
                {
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(inb.Id, SupervisionDataClass.Inbound, rType));
                    ctr += 1;
                }
            }

            if ((value.Item | DispatcherRefreshItem.DispatcherRefreshItemOutbound) == value.Item)
            {
                foreach (Outbound otb in _Outbound.Values)
                {
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(otb.Id, SupervisionDataClass.Outbound, rType));
                    ctr += 1;
                }
            }

            if ((value.Item | DispatcherRefreshItem.DispatcherRefreshItemQueue) == value.Item)
            {
                foreach (Queue que in _Queue.Values)
                {
                    // Only stat-based queues are refreshed, as in the reset and peak paths.
                    if (que.Type == QueueType.StatBased)
                    {
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(que.Id, SupervisionDataClass.Queue, rType));
                        ctr += 1;
                    }
                }
            }

            if ((value.Item | DispatcherRefreshItem.DispatcherRefreshItemCampaign) == value.Item)
            {
                foreach (CampaignDescription cam in _Campaign.Values)
                {
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(cam.Id, SupervisionDataClass.Campaign, rType));
                    ctr += 1;
                }
            }

            // ctr is the total number of change events raised across all selected classes.
            MonitoringLog(string.Format("Got Refresh! {0} Items marked for refresh...", (ctr).ToString()), MonitoringLevel.Informational);
        }



        internal override string[] GetStateKeys()
        {
            // The names are built by plain concatenation, so File_Path must already end with a
            // directory separator. These names must match the cases in
            // GetStateValue.
            return new string[]{	m_Config.File_Path +"AgentSup"+".bin",
                                m_Config.File_Path +"ContactSup"+".bin",
                                m_Config.File_Path +"ActivitySup"+".bin",
                                m_Config.File_Path +"OutboundSup"+".bin",
                                m_Config.File_Path +"InboundSup"+".bin",
                                m_Config.File_Path +"QueueSup"+".bin"
                            };
        }

        internal override object GetStateValue(string fileName)
        {
            // The last segment of the path selects the collection,
            // and an unknown name is logged and returns null.
            string[] arrFileName = fileName.Split('\\', '/');
            // Splitting on both separators yields the file name whichever separator the path uses,
            // and a name with no separator is used whole.
            switch (arrFileName[arrFileName.GetUpperBound(0)])
            {
                case "AgentSup.bin":
                    return m_AgentList;
                case "ContactSup.bin":
                    return m_ContactList;
                case "ActivitySup.bin":
                    // ActivitySup.bin maps to _Contact, a collection separate from the
                    // m_ContactList returned for ContactSup.bin.
                    return _Contact;
                case "OutboundSup.bin":
                    return _Outbound;
                case "InboundSup.bin":
                    return _Inbound;
                case "QueueSup.bin":
                    return _Queue;
                default:
                    MonitoringLog(string.Format("Serialized cache file {0} not identified.", fileName), MonitoringLevel.Informational);
                    return null;
            }
        }


        /// <summary>
        /// The saved agents replace those the admin configuration gave at construction; the admin
        /// configuration's agents are then taken again, so that an agent added while the server was
        /// stopped stands beside the saved ones, and the saved ones take its current names.
        /// </summary>
        public override long LoadStatMachine()
        {
            // The base load runs first, and the event value it returns is passed back untouched.
            // Agents are re-added only when m_AdminAccess is set.
            long lastEvent = base.LoadStatMachine();
            if (m_AdminAccess != null)
                foreach (Admin.Agent agent in m_AdminAccess.Agents)
                    AgentAddListener(agent);
            return lastEvent;
        }

        internal override void SetStateValue(object value)
        {
            // Dispatch is on the runtime type's full name string, so only the two exact generic
            // dictionary types named here match. A value of any other type, including the other
            // collections GetStateValue hands out, is logged as an error and ignored. A null value
            // throws NullReferenceException at GetType.
            switch (value.GetType().ToString())
            {
                case "System.Collections.Generic.Dictionary`2[System.String,ZalriRex.Statistics.AgentDescription]":
                    // The loaded dictionary replaces the field reference outright; nothing from
                    // the previous dictionary is merged here.
                    m_AgentList = (Dictionary<string, AgentDescription>)value;
                    return;

                case "System.Collections.Generic.Dictionary`2[System.String,ZalriRex.Statistics.ContactDescription]":
                    m_ContactList = (Dictionary<string, ContactDescription>)value;
                    return;
            }

            MonitoringLog(string.Format("Invalid object to replace (type not identified): {0} - Operation ignored.", value.GetType().ToString()), MonitoringLevel.Error);
        }

        public override void SaveCurrentProgress(object value)
        {
        }

        public override void SaveStateMachine(long lastEventId)
        {
            // When saving is disabled, neither the base save nor the file rotation below runs.
            if (!m_Config.SaveStateMachine) { return; }

            base.SaveStateMachine(lastEventId);

            try
            {
                // Both names are plain concatenations of the configured path, _CacheFile and
                // _CachePath. The backup name differs only by File_ExtentionBackup placed before
                // the regular extension.
                string pendingFileName = m_Config.File_Path + _CacheFile + _CachePath + m_Config.File_Extention;
                string backupFileName = m_Config.File_Path + _CacheFile + _CachePath + m_Config.File_ExtentionBackup + m_Config.File_Extention;

                // The old backup is deleted first because File.Move throws when the destination
                // already exists. The current file then becomes the new backup, so at most one
                // backup generation is kept.
                if (System.IO.File.Exists(backupFileName)) { System.IO.File.Delete(backupFileName); }
                if (System.IO.File.Exists(pendingFileName)) { System.IO.File.Move(pendingFileName, backupFileName); }
            }
            catch (Exception ex)
            {
                // Any failure while deleting or moving is logged with _CachePath and the full
                // exception text and is not rethrown, so the caller gets no exception.
                MonitoringLog(string.Format("Unable to serialize data on  {0}.", _CachePath), MonitoringLevel.Error);
                MonitoringLog(ex.ToString(), MonitoringLevel.Error);
            }
        }

        internal override long GetStateEventId()
        {
            // The state event id is always reported as 0 here.
            return 0;
        }



        protected override void SendPeakValuesToDispatcher()
        {
            // When peak sending is disabled, the method returns before the phase advances, so
            // m_PeakPhase and m_LastPeakItemCount stay unchanged.
            if (!m_Config.SendPeakValues) { return; }

            // ctr counts the items queued in this phase and becomes m_LastPeakItemCount at the
            // end.
            int ctr = 0;

            // Peak items for this phase are paced from m_LastPeakItemCount, the count sent by the previous phase.
            // For example, m_LastPeakItemCount = 50 gives 25000 / 50 = 500, and m_LastPeakItemCount = 0 gives 0. Either clamp then
            // pins the delay to 500 ms, so every peak item gets 500 ms. itemDelay1 keeps the
            // unclamped value for the log line.
            int itemDelay = (m_LastPeakItemCount == 0) ? 0 : (50 * 500) / m_LastPeakItemCount;
            int itemDelay1 = itemDelay;
            if (itemDelay < 500) { itemDelay = 500; }
            if (itemDelay > 500) { itemDelay = 500; }             // Keep this delay at 500ms / cycle

            // The base peak send runs after the delay is fixed and before this class's phase work.
            // It sits outside the try, so an exception there leaves m_PeakPhase and
            // m_LastPeakItemCount unchanged.
            base.SendPeakValuesToDispatcher();

            try
            {
                // Each call handles one entity class, so a full round of queues, inbound,
                // outbound, agents and campaigns takes five calls.
                switch (m_PeakPhase)
                {
                    // Each stat-based queue yields two items under the same identifier: the first
                    // carries RealTime peak values and the second History peak values, told apart
                    // by their keys.
                    case 0:
                        foreach (Queue queue in _Queue.Values)
                        {
                            if (queue.Type == QueueType.StatBased)
                            {
                                /* Send PEAK Values*/
                                DispatcherPublisherArg dspHistourical = new DispatcherPublisherArg();
                                dspHistourical.Action = DisptacherAction.Update;
                                dspHistourical.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Queue, queue.Id);
                                dspHistourical.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                                // The string[] binds to Format's params object[] through array
                                // covariance, so {0} is "q" and {1} is the key after its first two
                                // characters; a key "xx12" becomes "q12". A key shorter than two
                                // characters makes Substring throw, which ends the phase in the
                                // catch below.
                                dspHistourical.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", queue.RealTime.DispatcherKey.Substring(2) }) };
                                dspHistourical.Values = new object[] { queue.RealTime.ToDispatcherPeakValueArray() };
                                dspHistourical.ItemDelay = itemDelay;
                                _DispatcherPublisher.AddToQueue(dspHistourical);
                                ctr++;

                                /* Send PEAK Values*/
                                DispatcherPublisherArg dspRealtim = new DispatcherPublisherArg();
                                dspRealtim.Action = DisptacherAction.Update;
                                dspRealtim.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Queue, queue.Id);
                                dspRealtim.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                                dspRealtim.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", queue.History.DispatcherKey.Substring(2) }) };
                                dspRealtim.Values = new object[] { queue.History.ToDispatcherPeakValueArray() };
                                dspRealtim.ItemDelay = itemDelay;
                                _DispatcherPublisher.AddToQueue(dspRealtim);
                                ctr++;
                            }
                        }
                        break;

                    case 1:
                        // Each inbound entry yields three items: real-time, history and production
                        // peaks. For example, 20 inbound entries queue 60 items and leave ctr at
                        // 60.
                        foreach (Inbound inb in _Inbound.Values)
                        {
                            /* Send PEAK Values*/
                            DispatcherPublisherArg dspRealtim = new DispatcherPublisherArg();
                            dspRealtim.Action = DisptacherAction.Update;
                            dspRealtim.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Inbound, inb.Id);
                            dspRealtim.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                            dspRealtim.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", inb.RealTime.DispatcherKey.Substring(2) }) };
                            dspRealtim.Values = new object[] { inb.RealTime.ToDispatcherPeakValueArray() };
                            dspRealtim.ItemDelay = itemDelay;
                            _DispatcherPublisher.AddToQueue(dspRealtim);
                            ctr++;

                            /* Send PEAK Values*/
                            DispatcherPublisherArg dspHistorical = new DispatcherPublisherArg();
                            dspHistorical.Action = DisptacherAction.Update;
                            dspHistorical.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Inbound, inb.Id);
                            dspHistorical.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                            dspHistorical.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", inb.History.DispatcherKey.Substring(2) }) };
                            dspHistorical.Values = new object[] { inb.History.ToDispatcherPeakValueArray() };
                            dspHistorical.ItemDelay = itemDelay;
                            _DispatcherPublisher.AddToQueue(dspHistorical);
                            ctr++;

                            /* Send Production PEAK Values*/
                            DispatcherPublisherArg dspProduction = new DispatcherPublisherArg();
                            dspProduction.Action = DisptacherAction.Update;
                            dspProduction.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Inbound, inb.Id);
                            dspProduction.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                            dspProduction.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", inb.Production.KeyName.Substring(2) }) };
                            dspProduction.Values = new object[] { inb.Production.GetPeakValues() };
                            dspProduction.ItemDelay = itemDelay;
                            _DispatcherPublisher.AddToQueue(dspProduction);
                            ctr++;
                        }
                        break;
                    case 2:
                        foreach (Outbound otb in _Outbound.Values)
                        {
                            // Outbound entries with a null or empty Id are skipped, and each
                            // remaining one yields the same three items as an inbound entry.
                            if (!string.IsNullOrEmpty(otb.Id))
                            {
                                /* Send PEAK Values*/
                                DispatcherPublisherArg dspRealtime = new DispatcherPublisherArg();
                                dspRealtime.Action = DisptacherAction.Update;
                                dspRealtime.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Outbound, otb.Id);
                                dspRealtime.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                                dspRealtime.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", otb.RealTime.DispatcherKey.Substring(2) }) };
                                dspRealtime.Values = new object[] { otb.RealTime.ToDispatcherPeakValueArray() };
                                dspRealtime.ItemDelay = itemDelay;
                                _DispatcherPublisher.AddToQueue(dspRealtime);
                                ctr++;

                                /* Send PEAK Values*/
                                DispatcherPublisherArg dspHistorical = new DispatcherPublisherArg();
                                dspHistorical.Action = DisptacherAction.Update;
                                dspHistorical.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Outbound, otb.Id);
                                dspHistorical.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                                dspHistorical.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", otb.History.DispatcherKey.Substring(2) }) };
                                dspHistorical.Values = new object[] { otb.History.ToDispatcherPeakValueArray() };
                                dspHistorical.ItemDelay = itemDelay;
                                _DispatcherPublisher.AddToQueue(dspHistorical);
                                ctr++;

                                /* Send PRODUCTION PEAK Values*/
                                DispatcherPublisherArg dspProduction = new DispatcherPublisherArg();
                                dspProduction.Action = DisptacherAction.Update;
                                dspProduction.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Outbound, otb.Id);
                                dspProduction.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                                dspProduction.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", otb.Production.KeyName.Substring(2) }) };
                                dspProduction.Values = new object[] { otb.Production.GetPeakValues() };
                                dspProduction.ItemDelay = itemDelay;
                                _DispatcherPublisher.AddToQueue(dspProduction);
                                ctr++;
                            }
                        }
                        break;

                    case 3:
                        // Each agent yields two items, history and production, identified by agent
                        // id; agent real-time values are not sent in this phase.
                        foreach (AgentDescription agent in m_AgentList.Values)
                        {
                            /* Send PEAK Values*/
                            DispatcherPublisherArg dspHistorical = new DispatcherPublisherArg();
                            dspHistorical.Action = DisptacherAction.Update;
                            dspHistorical.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Agent, agent.Parameters.AgentId);
                            dspHistorical.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                            dspHistorical.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", agent.SupervisionHistory.DispatcherKey.Substring(2) }) };
                            dspHistorical.Values = new object[] { agent.SupervisionHistory.ToDispatcherPeakValueArray() };
                            dspHistorical.ItemDelay = itemDelay;
                            _DispatcherPublisher.AddToQueue(dspHistorical);
                            ctr++;

                            /* Send PRODUCTION PEAK Values*/
                            DispatcherPublisherArg dspProduction = new DispatcherPublisherArg();
                            dspProduction.Action = DisptacherAction.Update;
                            dspProduction.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Agent, agent.Parameters.AgentId);
                            dspProduction.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                            dspProduction.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", agent.Production.KeyName.Substring(2) }) };
                            dspProduction.Values = new object[] { agent.Production.GetPeakValues() };
                            dspProduction.ItemDelay = itemDelay;
                            _DispatcherPublisher.AddToQueue(dspProduction);
                            ctr++;
                        }
                        break;
                    case 4:
                        foreach (CampaignDescription camp in _Campaign.Values)
                        {
                            // Campaigns with a null or empty Id are skipped, and each remaining
                            // one yields only a production peak item.
                            if (!string.IsNullOrEmpty(camp.Id))
                            {
                                /* Send PRODUCTION PEAK Values*/
                                DispatcherPublisherArg dspProduction = new DispatcherPublisherArg();
                                dspProduction.Action = DisptacherAction.Update;
                                dspProduction.Identifier = string.Format("{0}.{1}", SupervisionDataClass.Campaign, camp.Id);
                                dspProduction.DispatcherItemTypes = DispatcherItemTypes.DspItemTypeStateMachine;
                                dspProduction.Keys = new string[] { string.Format("{0}{1}", new string[] { "q", camp.Production.KeyName.Substring(2) }) };
                                dspProduction.Values = new object[] { camp.Production.GetPeakValues() };
                                dspProduction.ItemDelay = itemDelay;
                                _DispatcherPublisher.AddToQueue(dspProduction);
                                ctr++;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the current phase. Items already queued stay queued and
                // counted, and the phase still advances afterwards.
                MonitoringLog(string.Format("Peak values send error in phase {0} : {1}.", m_PeakPhase, ex.ToString()), MonitoringLevel.Error);
            }

            // Logged on every call, even after an error, with the phase number as it was before
            // advancing.
            MonitoringLog(string.Format("Got Peak Values send timer....  {0} items ({1}ms {2}ms pubQ={3}) - phase={4}", ctr.ToString(), itemDelay, itemDelay1, _DispatcherPublisher.GetQueueCount(), m_PeakPhase), MonitoringLevel.Informational);

            // The phases run 0, 1, 2, 3, 4 and then wrap back to 0.
            m_PeakPhase = (m_PeakPhase == 4) ? 0 : (m_PeakPhase + 1);
            // This count paces the next call, whichever phase that call runs.
            m_LastPeakItemCount = ctr;
        }
    }
}
