// Ignore Spelling: ewt

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ZalriRex.Data;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    public partial class StateMachineSupervisor : StateMachine
    {
        /// <summary>
        /// Layers supervision bookkeeping over the base state machine's contact events. Each
        /// override notes whether the contact was already known, lets the base class update its own
        /// contact list, then raises added or changed notifications so supervision views refresh.
        /// The offer and dialing handlers create a placeholder inbound or outbound activity when an
        /// unknown activity id arrives, link it to its campaign, and for dialing replay a
        /// disconnect that arrived before its contact existed. QueuePositionChanged moves waiting
        /// counts on activities and queues and tracks queue high-water marks. AddInboundHistory and
        /// AddOutboundHistory fold a finished contact into its activity's history counters by end
        /// state, inbound also recomputing service-level ratios, and then pass the contact on to
        /// AddHistory.
        /// </summary>
        protected override void QueuePositionChanged(ZalriRex.Data.QueuePositionChanged info) {
            // Membership is sampled before the base call because the base handler may add or
            // remove the contact. The check further down accepts either the earlier or the later
            // state, so a change notification goes out when the contact was known at any point.
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            // Process the object for it's own needs
            ContactDescription oContact;

            if (m_ContactList.TryGetValue(info.ContactId, out oContact)) {
                // A disconnected contact is logged and the method returns at once, so no activity
                // counter, no queue counter and not the base class sees this position change.
                if (oContact.IsDisconnected) {
                    MonitoringLog(string.Format(RM.GetString("StateMachineMsgDisconnect"), info.ContactId), MonitoringLevel.Warning);                    
                    return;
                }

                // The contact's stored direction picks which activity counters move. Inbound
                // changes the inbound activity's waiting and active counts. Both changes only the
                // outbound activity's waiting count. Outbound only logs a message.
                switch ((ContactDirection)oContact.Parameters.ContactDirection) {
                    case ContactDirection.Outbound:
                        MonitoringLog(m_MessageList.Message(21003));
                        break;
                    case ContactDirection.Inbound:
                        // Report back to the team the amount in the queue
                        Inbound oInbound;
                        if (_Inbound.TryGetValue(oContact.Parameters.ActivityId, out oInbound)) {
                            // RepresentativeCountAdjustment is applied as a delta, so a negative
                            // value lowers the counts. For example, Waiting 3 with an adjustment
                            // of -1 becomes 2, and ActiveContacts moves by the same amount.
                            oInbound.RealTime.Waiting += info.RepresentativeCountAdjustment;
                            oInbound.RealTime.ActiveContacts += info.RepresentativeCountAdjustment;
                            OnSupervisionItemChanged(new SupervisionChangeEventArgs(oContact.Parameters.ActivityId, SupervisionDataClass.Inbound, SupervisionRefreshType.Realtime));
                        }
                        break;
                    case ContactDirection.Both:
                        Outbound oOutbound;
                        if (_Outbound.TryGetValue(oContact.Parameters.ActivityId, out oOutbound)) {
                            // Only Waiting is adjusted on the outbound side; there is no
                            // active-contact count here as there is for inbound.
                            oOutbound.RealTime.Waiting += info.RepresentativeCountAdjustment;
                            OnSupervisionItemChanged(new SupervisionChangeEventArgs(oContact.Parameters.ActivityId, SupervisionDataClass.Outbound, SupervisionRefreshType.Realtime));
                        }
                        break;
                    default:
                        break;
                }
            }

            // Call the base class to handle the message
            base.QueuePositionChanged(info);
            if (isInContactList || m_ContactList.ContainsKey(info.ContactId)) {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
                // The contact is looked up again after the base call, which may have replaced or
                // removed it. If it is gone, only message 21000 is logged and no queue counters
                // change.
                if (m_ContactList.TryGetValue(info.ContactId, out oContact)) {
                    Queue oQueue;
                    // update the queue waiting count
                    if (_Queue.TryGetValue(info.QueueId, out oQueue)) {
                        // The queue's waiting count moves by the same delta as the activity
                        // counters above, and only when the event's queue id is known.
                        oQueue.RealTime.Waiting += info.RepresentativeCountAdjustment;

                        // This runs after the waiting count is updated, so the team queue
                        // information sees the new value.
                        AddRealTimeTeamQueueInfo(oQueue);

                        // MaxQueueSize only ever grows. With a max of 5 and Waiting now 6, the max
                        // becomes 6; a later drop to 4 leaves it at 6.
                        if (oQueue.RealTime.Waiting > oQueue.History.MaxQueueSize) {
                            // this is a new max
                            oQueue.History.MaxQueueSize = oQueue.RealTime.Waiting;
                        }
                        // The oldest enqueue time is stored in whole seconds: the helper's tick
                        // value is divided by TicksPerSecond (10,000,000), so any fraction of a
                        // second is dropped.
                        oQueue.RealTime.OldestEnqueue = (GetOldestCurrentContactQueueInformationInQueue(info.QueueId) / TimeSpan.TicksPerSecond);

                        // gather the amount of time that this item has waited in this queue
                        Inbound oInbound;
                        
                        // Multiplying the stored seconds back by TicksPerSecond rebuilds a
                        // DateTime with whole-second precision, which is compared against the
                        // event's UTC time.
                        DateTime oEnqueueDateTime = new DateTime(oQueue.RealTime.OldestEnqueue*TimeSpan.TicksPerSecond);

                        // The high-water mark is the wait of the queue's oldest contact at the
                        // time of this event, not the wait of this event's contact. If the oldest
                        // contact entered 120 s before the event and the current max is 90 s, the
                        // max becomes 120 s.
                        if ((info.UTCDateTime.Subtract(oEnqueueDateTime) > oQueue.History.MaxWaitingTime)) {
                            // this is a new max max
                            oQueue.History.MaxWaitingTime = (info.UTCDateTime.Subtract(new DateTime(oQueue.RealTime.OldestEnqueue*TimeSpan.TicksPerSecond)));
                        }

                        // For agent-type queues, the queue id is treated as an agent id, and an
                        // agent notification is raised only if that id is in the agent list. Every
                        // other queue type gets a queue notification that asks for both realtime
                        // and history refresh, because the maxima may have changed.
                        switch (oQueue.Type) {
                            case QueueType.Agent:
                                if (m_AgentList.ContainsKey(info.QueueId))
                                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.QueueId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
                                break;
                            
                            default:
                                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.QueueId, SupervisionDataClass.Queue, SupervisionRefreshType.Realtime | SupervisionRefreshType.History));
                                break;
                        }
                        // The inbound activity's oldest enqueue is recomputed over the whole
                        // activity, using the same tick-to-second truncation as the queue value.
                        if (_Inbound.TryGetValue(oContact.Parameters.ActivityId, out oInbound)) {
                            oInbound.RealTime.OldestEnqueue = GetOldestCurrentContactQueueInformationInActivity(oContact.Parameters.ActivityId) / TimeSpan.TicksPerSecond;
                            OnSupervisionItemChanged(new SupervisionChangeEventArgs(oInbound.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Realtime));
                        }
                    }
                }
                else {
                    // Reached when the contact was known before the base call but no longer exists
                    // afterwards.
                    MonitoringLog(m_MessageList.Message(21000));
                }
            }
        }

        /// <summary>
        /// IVRInfo, ActivityIsClosed, Overflow and StartIVR share one pattern: a change
        /// notification is raised only when the contact was known before the base call. A contact
        /// that the base handler first creates gets no notification here.
        /// </summary>
        protected override void IVRInfo(ZalriRex.Data.IVRInfo info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            // Call the base class to handle the message
            base.IVRInfo(info);
            if (isInContactList) {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
            }
        }

        /// <summary>
        /// Same pattern: the contact's membership is sampled before base handling, and a change is
        /// notified only for an already known contact.
        /// </summary>
        protected override void ActivityIsClosed(ZalriRex.Data.ActivityIsClosed info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            // Call the base class to handle the message
            base.ActivityIsClosed(info);
            if (isInContactList) {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
            }
        }

        /// <summary>
        /// Same pattern for overflow events; queue and activity counters are not touched here.
        /// </summary>
        protected override void Overflow(ZalriRex.Data.Overflow info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            // Call the base class to handle the message
            base.Overflow(info);
            if (isInContactList) {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
            }
        }

        protected override void PhoneContactDialing(ZalriRex.Data.PhoneContactDialing info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            Outbound oOutbound;
            // A dialing event for an unknown, non-empty activity id creates an outbound
            // placeholder with a generic description and the phone-call media type, and announces
            // it as added.
            if (!_Outbound.TryGetValue(info.ActivityId, out oOutbound)) {
                if (!string.IsNullOrEmpty(info.ActivityId)) {
                    try {
                        // The creation steps sit inside a try block. If Add throws, for example on
                        // a duplicate key, the error and exception text are logged and handling
                        // continues with the campaign check and the base call.
                        _Outbound.Add(info.ActivityId, new Outbound());
                        _Outbound[info.ActivityId].Id = info.ActivityId;
                        _Outbound[info.ActivityId].Description = m_MessageList.Message(20400);
                        _Outbound[info.ActivityId].MediaType = MediaType.PhoneCall;
                        MonitoringLog(m_MessageList.Message(21401));
                        OnSupervisionItemAdded(new SupervisionEventArgs(info.ActivityId, SupervisionDataClass.Outbound));
                    }
                    catch (Exception exc) {
                        MonitoringLog(m_MessageList.Message(22400), MonitoringLevel.Error);
                        MonitoringLog(exc.ToString());
                    }
                }
            }

            // Try and update Campaign with the activityId
            CheckCampaign(info.CampaignId, info.ActivityId);

            // Call the base class to handle the message
            base.PhoneContactDialing(info);
            // The added notification is raised only for contacts that were new before the base
            // call, and only those are checked for a parked early disconnect.
            if (!isInContactList) {
                OnSupervisionItemAdded(new SupervisionEventArgs(info.ContactId, SupervisionDataClass.Contact));

                // Check if there was a Contact Disconnected event out of order, if so remove it from the EventList
                ContactDisconnected oContactDisconnected;
                // A disconnect that arrived before its contact existed is parked in
                // m_ContactDisconnectedReceivedTooEarly. Now that the base handler has created the
                // contact, the entry is removed first and then replayed through
                // ContactDisconnected, so the replay cannot find it again.
                if (m_ContactDisconnectedReceivedTooEarly.TryGetValue(info.ContactId, out oContactDisconnected)) {
                    MonitoringLog(string.Format(RM.GetString("StateMachineMsgDisconnect2"), info.ContactId), MonitoringLevel.Warning);
                    m_ContactDisconnectedReceivedTooEarly.Remove(info.ContactId);
                    ContactDisconnected(oContactDisconnected);
                }
            }
        }

        /// <summary>
        /// Offered phone contacts follow the dialing pattern on the inbound side. The warning is
        /// logged before the empty-id check, so an empty id is reported but gets no activity entry.
        /// CampaignName starts empty and CampaignId comes from the event.
        /// </summary>
        protected override void PhoneContactOffered(ZalriRex.Data.PhoneContactOffered info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            Inbound oInbound;
            if (!_Inbound.TryGetValue(info.ActivityId, out oInbound)) {
                this.MonitoringLog(string.Format(RM.GetString("StateMachineMsgNewActivityId"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                if (!string.IsNullOrEmpty(info.ActivityId)) {
                    try {
                        _Inbound.Add(info.ActivityId, new Inbound());
                        _Inbound[info.ActivityId].Id = info.ActivityId;
                        _Inbound[info.ActivityId].Description = m_MessageList.Message(20400);
                        _Inbound[info.ActivityId].CampaignId = info.CampaignId;
                        _Inbound[info.ActivityId].CampaignName = "";
                        _Inbound[info.ActivityId].MediaType = MediaType.PhoneCall;
                        MonitoringLog(m_MessageList.Message(21401));
                        OnSupervisionItemAdded(new SupervisionEventArgs(info.ActivityId, SupervisionDataClass.Inbound));
                        MonitoringLog(String.Format(RM.GetString("StateMachineMsgNewContactID"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                    }
                    catch (Exception exc) {
                        MonitoringLog(String.Format(RM.GetString("StateMachineMsgNewContactIDException"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                        MonitoringLog(exc.ToString());
                    }
                }
            }

            // Try and update Campaign with the activityId
            CheckCampaign(info.CampaignId, info.ActivityId);

            // Call the base class to handle the message
            base.PhoneContactOffered(info);
            if (!isInContactList) {
                OnSupervisionItemAdded(new SupervisionEventArgs(info.ContactId, SupervisionDataClass.Contact));
            }
        }

        protected override void ChatContactOffered(ZalriRex.Data.ChatContactOffered info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            // A null activity id is rejected with an error before anything else, so the base class
            // never sees the event and the contact is not tracked. The later empty-string check
            // therefore only filters empty ids.
            if (info.ActivityId == null) {
                MonitoringLog(string.Format(RM.GetString("StateMachineMsgNullActivityId"), info.ContactId), MonitoringLevel.Error);
                return;
            }

            // Check if we have an Activity for the contact.
            Inbound oInbound;
            if (!_Inbound.TryGetValue(info.ActivityId, out oInbound)) {
                this.MonitoringLog(String.Format(RM.GetString("StateMachineMsgChatActivityId"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                if (!string.IsNullOrEmpty(info.ActivityId)) {
                    try {
                        // The placeholder inbound activity is filled the same way as for phone
                        // offers, including its media type.
                        _Inbound.Add(info.ActivityId, new Inbound());
                        _Inbound[info.ActivityId].Id = info.ActivityId;
                        _Inbound[info.ActivityId].Description = m_MessageList.Message(20400);
                        _Inbound[info.ActivityId].CampaignId = info.CampaignId;
                        _Inbound[info.ActivityId].CampaignName = "";
                        _Inbound[info.ActivityId].MediaType = MediaType.PhoneCall;
                        MonitoringLog(m_MessageList.Message(21401));
                        OnSupervisionItemAdded(new SupervisionEventArgs(info.ActivityId, SupervisionDataClass.Inbound));
                        MonitoringLog(String.Format(RM.GetString("StateMachineMsgChatContactID"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                    }
                    catch (Exception exc) {
                        MonitoringLog(String.Format(RM.GetString("StateMachineMsgChatContactIDException"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                        MonitoringLog(exc.ToString());
                    }
                }
            }

            // Try and update Campaign with the activityId
            CheckCampaign(info.CampaignId, info.ActivityId);

            // Call the base class to handle the message
            base.ChatContactOffered(info);
            // As with the other offers, the added notification is raised only when the contact was
            // not known before the base call.
            if (!isInContactList) {
                OnSupervisionItemAdded(new SupervisionEventArgs(info.ContactId, SupervisionDataClass.Contact));
            }
        }

        protected override void EMailContactOffered(ZalriRex.Data.EMailContactOffered info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            // Check if we have an Activity for the contact.
            Inbound oInbound;
            // Email offers repeat the chat flow without the up-front null check, and the
            // placeholder's media type is Email.
            if (!_Inbound.TryGetValue(info.ActivityId, out oInbound)) {
                this.MonitoringLog(String.Format(RM.GetString("StateMachineMsgEmailActivityId"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                if (!string.IsNullOrEmpty(info.ActivityId)) {
                    try {
                        _Inbound.Add(info.ActivityId, new Inbound());
                        _Inbound[info.ActivityId].Id = info.ActivityId;
                        _Inbound[info.ActivityId].Description = m_MessageList.Message(20400);
                        _Inbound[info.ActivityId].CampaignId = info.CampaignId;
                        _Inbound[info.ActivityId].CampaignName = "";
                        _Inbound[info.ActivityId].MediaType = MediaType.Email;
                        MonitoringLog(m_MessageList.Message(21401));
                        OnSupervisionItemAdded(new SupervisionEventArgs(info.ActivityId, SupervisionDataClass.Inbound));
                        MonitoringLog(String.Format(RM.GetString("StateMachineMsgEmailContactID"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                    }
                    catch (Exception exc) {
                      MonitoringLog(String.Format(RM.GetString("StateMachineMsgEmailContactIDException"), new Object[] { info.ActivityId, info.ContactId }), MonitoringLevel.Warning);
                        MonitoringLog(exc.ToString());
                    }
                }
            }

            // Try and update Campaign with the activityId
            CheckCampaign(info.CampaignId, info.ActivityId);

            // Call the base class to handle the message
            base.EMailContactOffered(info);
            // The added notification is raised only for a contact that was unknown before base
            // handling.
            if (!isInContactList) {
                OnSupervisionItemAdded(new SupervisionEventArgs(info.ContactId, SupervisionDataClass.Contact));
            }
        }

        protected override void StartIVR(ZalriRex.Data.StartIVR info) {
            bool isInContactList = m_ContactList.ContainsKey(info.ContactId);

            // Call the base class to handle the message
            base.StartIVR(info);
            // A change notification is raised only when the contact was known before the base
            // call.
            if (isInContactList) {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
            }
        }

        protected override void EventserverStateChange(ZalriRex.Data.EventserverStateChange info) {
            // Call the base class to handle the message
            base.EventserverStateChange(info);

            // After the base class handles the event-server state change, each agent that still
            // holds current contacts is passed to CleanAgentContacts with the event's server,
            // site, timezone offset and time. Agents without contacts are skipped.
            foreach (AgentDescription _Agent in m_AgentList.Values)
                if (_Agent.CurrentContacts.Count > 0)
                    CleanAgentContacts(_Agent, info.ServerId, info.SiteId, info.TimezoneOffset, info.UTCDateTime);
        }

        protected override void AgentSoftphoneNetworkInfo(ZalriRex.Data.AgentSoftphoneNetworkInfo info) {
            // Call the base class to handle the message
            base.AgentSoftphoneNetworkInfo(info);
            // The agent change notification is raised on every such event, whether or not the
            // agent id is in the agent list.
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
        }

        #region AddInboundHistory
        /// <summary>
        /// Counts the finished contact as received and adds its total time to the received time.
        /// Its end state then picks one bucket, and that bucket's count and time are increased.
        /// Message counts move from realtime to history, overflows are summed, and service-level
        /// ratios are recomputed before AddHistory runs.
        /// </summary>
        private void AddInboundHistory(Inbound Inbound, ContactDescription Contact) {
            bool isHandled = false;
            // Receieved counts every contact, including Unknown and the end states that are only
            // logged, so it can exceed the sum of the buckets.
            Inbound.History.Receieved++;
            Inbound.History.ReceievedTime += Contact.TimeTotalContact;
            switch (ContactEndState(Contact)) {
                case ContactState.Unknown:
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;
                case ContactState.EndInSystemProcessing:
                case ContactState.EndInDialing:
                    Inbound.History.EndInSystemProcessing++;
                    Inbound.History.EndInSystemProcessingTime += Contact.TimeTotalContact;
                    break;
                case ContactState.IvrAbandon:
                    Inbound.History.EndInIvr++;
                    Inbound.History.EndInIvrTime += Contact.TimeTotalContact;
                    // An IvrAbandon contact whose disconnect reason is 909 is booked as an IVR
                    // finish. Either way it is added to EndInIvr.
                    if (Contact.Parameters.DisconnectReasons == 909) {
                        Inbound.History.IvrFinish++;
                        Inbound.History.IvrFinishTime += Contact.TimeTotalContact;
                    } else {
                        Inbound.History.IvrAbandon++;
                        Inbound.History.IvrAbandonTime += Contact.TimeTotalContact;
                    }
                    break;
                case ContactState.IvrFinish:
                    Inbound.History.EndInIvr += 1;
                    Inbound.History.EndInIvrTime += Contact.TimeTotalContact;
                    Inbound.History.IvrFinish += 1;
                    Inbound.History.IvrFinishTime += Contact.TimeTotalContact;
                    break;
                case ContactState.Abandoned:
                    Inbound.History.Abandoned++;
                    Inbound.History.AbandonedTime += Contact.TimeTotalContact;
                    break;
                // Answering-machine endings count as handled by agent. Handled contacts are split
                // into waiting and direct by sWaitInQueue, and the full contact time goes to both
                // the handled and the split totals.
                case ContactState.HandledByAgent:
                case ContactState.AnsweringMachine:
                    Inbound.History.HandledByAgent++;
                    isHandled = true;
                    Inbound.History.HandledByAgentTime += Contact.TimeTotalContact;
                    if (Contact.sWaitInQueue) {
                        Inbound.History.Waiting++;
                        Inbound.History.WaitingTime += Contact.TimeTotalContact;
                    } else {
                        Inbound.History.Direct++;
                        Inbound.History.DirectTime += Contact.TimeTotalContact;
                    }
                    break;
                // Both transfer states count as handled for the service-level figures below, just
                // like agent-handled contacts.
                case ContactState.Transfer:
                case ContactState.TransferCompleted: // Handeled as a transfer
                    isHandled = true;
                    Inbound.History.Transfer++;
                    Inbound.History.TransferTime += Contact.TimeTotalContact;
                    break;
                case ContactState.Closed:
                    Inbound.History.Closed++;
                    Inbound.History.ClosedTime += Contact.TimeTotalContact;
                    break;
                // Overflowed endings increase only the count; no time is added.
                case ContactState.Overflowed: // Handled in "extend" see "/ * Extend * /" in the "PhoneQueueStateChanged" Function
                    Inbound.History.OverflowedContact++;
                    break;

                case ContactState.CallBackOffered: // Contact becomes a Work Item, see "WorkOffered" Method
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;
                default:
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;

            }
            // The contact's message counts are moved: subtracted from the activity's realtime
            // totals and added to its history totals.
            Inbound.RealTime.ContactMsgSend -= Contact.ContactMsgSend;
            Inbound.RealTime.ContactMsgReceived -= Contact.ContactMsgReceived;
            Inbound.History.ContactMsgSend += Contact.ContactMsgSend;
            Inbound.History.ContactMsgReceived += Contact.ContactMsgReceived;

            
            // OverflowedCount adds every overflow entry, which is separate from OverflowedContact.
            // A contact that overflowed twice and was then answered adds 2 to OverflowedCount and
            // nothing to OverflowedContact.
            if (Contact.OverflowList.Count > 0) {
                Inbound.History.OverflowedCount += Contact.OverflowList.Count;
            }            

            // Sla calculations
            if (Inbound.Sla_Mode > 0) {
                // With a positive Sla_Mode, a handled contact counts as in time only when its
                // queue time is not above Sla_Time. GetTimeQueue uses the configured flag to
                // choose how queue time is measured. With Sla_Mode zero or below, every handled
                // contact counts as in time.
                if (isHandled) {
                    Inbound.History.Sla_HandledInTime += (Contact.GetTimeQueue(m_Config.CalculateQueueTimeUseContact) > Inbound.Sla_Time) ? 0 : 1;
                }
            } else {
                if (isHandled) {
                    Inbound.History.Sla_HandledInTime += 1;
                }
            }

            // The ratios are fixed point, scaled by 100*100000, so 100% is 10,000,000. Example: 8
            // handled, 2 abandoned, no transfers and no overflow gives Received 10 and
            // RatioToHandle 8*10,000,000/10 = 8,000,000, which is 80%.
            long handled = Inbound.History.HandledByAgent + Inbound.History.Transfer;
            // This Received differs from the Receieved counter: IVR, closed and system-processing
            // endings are left out. Overflow entries count only when Sla_IncludeOverflow is set.
            long Received = Inbound.History.HandledByAgent + Inbound.History.Abandoned + Inbound.History.Transfer + (Inbound.Sla_IncludeOverflow ? Inbound.History.OverflowedCount : 0);
            // With nothing received, both ratios are reported as 100%.
            if (Received == 0) {
                Inbound.History.Sla_RatioToHandle = 100*100000;
                Inbound.History.Sla_RatioHandledInTime = 100*100000;
            } else {
                // The int cast truncates, so 2 handled of 3 received gives 6,666,666.
                Inbound.History.Sla_RatioToHandle = (int)(((handled * (100.0 * 100000)) / Received));

                // If contacts were received but none handled, for example only abandoned ones, the
                // in-time ratio is 0. Otherwise, with 6 of 8 handled in time, it is 6*10,000,000/8
                // = 7,500,000, which is 75%.
                if (handled > 0) {
                    Inbound.History.Sla_RatioHandledInTime = ((int)(((Inbound.History.Sla_HandledInTime * (100.0 * 100000)) / handled)));
                } else {
                    Inbound.History.Sla_RatioHandledInTime = 0;
                }
            }

            // AddHistory runs after all the activity counters are updated.
            AddHistory(Contact);
        }
        #endregion

        #region AddOutboundHistory
        /// <summary>
        /// Outbound counterpart of AddInboundHistory. It uses Dialed and ToAgent in place of
        /// Received and HandledByAgent, does not split IvrAbandon by disconnect reason, only logs
        /// Closed and HandledByAnotherAgent, and has no message-count transfer or service-level
        /// calculation.
        /// </summary>
        private void AddOutboundHistory(Outbound Outbound, ContactDescription Contact) {
            // Dialed counts every contact regardless of its end state, including the states that
            // are only logged.
            Outbound.History.Dialed++;
            Outbound.History.DialedTime += Contact.TimeTotalContact;

            switch (ContactEndState(Contact)) {
                case ContactState.Unknown:
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;
                case ContactState.EndInSystemProcessing:
                case ContactState.EndInDialing:
                    Outbound.History.EndInSystemProcessing++;
                    Outbound.History.EndInSystemProcessingTime += Contact.TimeTotalContact;
                    break;
                case ContactState.IvrAbandon:
                    Outbound.History.EndInIvr++;
                    Outbound.History.EndInIvrTime += Contact.TimeTotalContact;
                    Outbound.History.IvrAbandon++;
                    Outbound.History.IvrAbandonTime += Contact.TimeTotalContact;
                    break;
                case ContactState.IvrFinish:
                    Outbound.History.EndInIvr += 1;
                    Outbound.History.EndInIvrTime += Contact.TimeTotalContact;
                    Outbound.History.IvrFinish += 1;
                    Outbound.History.IvrFinishTime += Contact.TimeTotalContact;
                    break;
                case ContactState.Abandoned:
                    Outbound.History.Abandoned++;
                    Outbound.History.AbandonedTime += Contact.TimeTotalContact;
                    break;
                case ContactState.HandledByAgent:
                case ContactState.AnsweringMachine:
                    Outbound.History.ToAgent++;
                    Outbound.History.ToAgentTime += Contact.TimeTotalContact;
                    if (Contact.sWaitInQueue) {
                        Outbound.History.Waiting++;
                        Outbound.History.WaitingTime += Contact.TimeTotalContact;
                    } else {
                        Outbound.History.Direct++;
                        Outbound.History.DirectTime += Contact.TimeTotalContact;
                    }
                    break;
                case ContactState.TransferCompleted: // Handeled as a transfer
                case ContactState.Transfer:
                    Outbound.History.Transfer++;
                    Outbound.History.TransferTime += Contact.TimeTotalContact;
                    break;

                case ContactState.Overflowed: // Handled in "extend" see "/ * Extend * /" in the "PhoneQueueStateChanged" Function
                    Outbound.History.OverflowedContact++;
                    break;

                case ContactState.Closed:
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;
                case ContactState.CallBackOffered: // Contact becomes a Work Item, see "WorkOffered" Method
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;

                case ContactState.HandledByAnotherAgent:
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;

                default:
                    MonitoringLog(string.Format("StateMachine Calculation ContactId {0} have ContactState {1}", Contact.Parameters.ContactId, ContactEndState(Contact).ToString()));
                    break;

            }
            // Every overflow entry is summed here too, independent of the Overflowed end-state
            // count.
            if (Contact.OverflowList.Count > 0) {
                Outbound.History.OverflowedCount += Contact.OverflowList.Count;
            }

            // AddHistory runs last, after the outbound counters are updated.
            AddHistory(Contact);

        }
        #endregion

    }
}
