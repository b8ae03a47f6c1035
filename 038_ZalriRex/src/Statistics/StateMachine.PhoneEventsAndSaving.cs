/*
 * Tracks phone and chat contacts for the statistics state machine. Each contact's record lives in
 * m_ContactList and is moved through dialing states, setup and communication durations, IVR and
 * answer-machine entries, and message counters. Dialing and offered events create a record for an
 * unknown contact; most other handlers only log a critical message when the contact is unknown. A
 * ContactInitiated held in m_ContactInitiatedReceivedTooEarly is replayed as soon as a dialing
 * event creates its contact. Cleaning builds a ContactDisconnected for contacts stuck in
 * processing too long, and SaveStateMachine writes each named state object to disk. Several
 * handlers are empty virtual methods that derived classes can override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZalriRex.Data;
using ZalriRex.ApplicationServer.Diagnostics;
namespace ZalriRex.Statistics
{
    public abstract partial class StateMachine
    {
        #region Events from Eventserver
        /// <summary>
        /// Marks a known contact as connected and done dialing, and clears IsDisconnected. It then
        /// starts the communication duration and stops the setup duration at the same event time,
        /// so setup ends exactly where talking begins. For an unknown contact it only logs a
        /// critical message and changes nothing.
        /// </summary>
        protected virtual void PhoneContactConnected(PhoneContactConnected info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                oContactDescription.IsDialingFinished = true;
                oContactDescription.IsDisconnected = false;
                oContactDescription.DialingState = ContactInternalDialingState.Connected;

                this.ComDurationStart(info.UTCDateTime, oContactDescription);
                this.SetupDurationStop(info.UTCDateTime, oContactDescription);
            }
            else
            {
                // The contact id has no record here, so the event cannot be applied and is only
                // reported.
                this.MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Critical);
            }
        }

        /// <summary>
        /// Updates an existing contact when a dialing event arrives, or creates a new outbound
        /// phone contact when the id is not yet in m_ContactList. Either way the contact state is
        /// recomputed and ContactStateChanged is called only when ValueChange reports a change.
        /// </summary>
        protected virtual void PhoneContactDialing(PhoneContactDialing info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                // In progressive mode an enqueued callback is handled in two steps. The first
                // dialing event leaves IsConnected false and clears EnqueuedCallback, and the next
                // one sets IsConnected true. For example, with EnqueuedCallback true the first
                // event gives IsConnected false and the second gives IsConnected true.
                if (oContactDescription.Parameters.DialingMode == OutboundMode.Progressive)
                {
                    MonitoringLog(string.Format(Properties.Resources.PROGRESSIVEDIALING, info.ContactId), MonitoringLevel.Information);
                    if (oContactDescription.EnqueuedCallback)
                    {
                        oContactDescription.IsConnected = false;
                        oContactDescription.EnqueuedCallback = false;
                    }
                    else
                    {
                        oContactDescription.IsConnected = true;
                    }
                    m_ContactList[info.ContactId].DialingState = ContactInternalDialingState.Dialing;
                }
                else
                {
                    // A second dialing event in a non-progressive mode reopens dialing on the
                    // existing record (IsDialingFinished false) and is logged as critical.
                    m_ContactList[info.ContactId].IsDialingFinished = false;
                    oContactDescription.DialingState = ContactInternalDialingState.Dialing;

                    MonitoringLog(m_MessageList.Message(21001), MonitoringLevel.Critical);
                }

                // The state is recomputed from the flags set just above, so these assignments must
                // happen before this call. ValueChange receives the event time and timezone offset
                // and decides whether listeners are notified.
                if (m_ContactList[info.ContactId].ValueChange(CheckContactState(m_ContactList[info.ContactId]), 
                    info.UTCDateTime, info.TimezoneOffset))
                {
                    this.ContactStateChanged(m_ContactList[info.ContactId]);
                }

                // Setup duration starts at this dialing event's time, after the state change has
                // been recorded.
                this.SetupDurationStart(info.UTCDateTime, m_ContactList[info.ContactId]);

                // Only when IsWritable is false are the event's non-empty fields merged in.
                // RecordingId and RebootedId always overwrite the stored values. Originator and
                // Destination overwrite only when the stored value is empty or the contact is
                // outbound, so an inbound contact keeps its first caller and called number.
                if (!oContactDescription.IsWritable)
                {
                    // its outbound - one can only overwrite empty entries

                    if (!string.IsNullOrEmpty(info.RecordingId))
                    {
                        oContactDescription.Parameters.RecordingId = info.RecordingId;
                    }

                    if (!string.IsNullOrEmpty(info.Originator))
                    {
                        if ((string.IsNullOrEmpty(oContactDescription.Parameters.Originator)) || (oContactDescription.Parameters.ContactDirection == ContactDirection.Outbound))
                        {
                            oContactDescription.Parameters.Originator = info.Originator;
                        }
                    }

                    if (!string.IsNullOrEmpty(info.Destination))
                    {
                        if ((string.IsNullOrEmpty(oContactDescription.Parameters.Destination)) || (oContactDescription.Parameters.ContactDirection == ContactDirection.Outbound))
                        {
                            oContactDescription.Parameters.Destination = info.Destination;
                        }
                    }

                    if (!string.IsNullOrEmpty(info.RebootedId))
                    {
                        oContactDescription.RebootedContactId = info.RebootedId;
                    }
                }
            }
            else
            {
                // First event for this id, so a new record is built from the event. Direction is
                // forced to Outbound and media type to Phone, whatever else the event says.
                m_ContactList.Add(info.ContactId, new ContactDescription());

                m_ContactList[info.ContactId].CurrentEventId = info.EventId;
                m_ContactList[info.ContactId].Parameters.ContactId = info.ContactId;
                m_ContactList[info.ContactId].Parameters.ThreadId = info.ThreadId;
                m_ContactList[info.ContactId].Parameters.ContactType = MediaType.Phone;
                m_ContactList[info.ContactId].Parameters.ActivityId = info.ActivityId;
                m_ContactList[info.ContactId].Parameters.CampaignId = info.CampaignId;
                m_ContactList[info.ContactId].Parameters.Originator = info.Originator;
                m_ContactList[info.ContactId].Parameters.Destination = info.Destination;
                m_ContactList[info.ContactId].Parameters.ServerId = info.ServerId;
                m_ContactList[info.ContactId].Parameters.SiteId = info.SiteId;
                m_ContactList[info.ContactId].Parameters.UUI = info.UUI;
                m_ContactList[info.ContactId].Parameters.RecordingId = info.RecordingId;
                m_ContactList[info.ContactId].Parameters.ContactDirection = ContactDirection.Outbound;
                m_ContactList[info.ContactId].Parameters.DialingMode = info.DialingMode;
                m_ContactList[info.ContactId].Parameters.LockedDialing = info.LockedDialing;
                m_ContactList[info.ContactId].Parameters.DialReason = info.DialReason;
                m_ContactList[info.ContactId].IsDialingFinished = false;
                m_ContactList[info.ContactId].EnqueuedCallback = info.EnqueuedCallback;

                if (!string.IsNullOrEmpty(info.RebootedId))
                {
                    m_ContactList[info.ContactId].RebootedContactId = info.RebootedId;
                }

                // A progressive dial with no LowLevelInfo starts in SysProcessing with IsConnected
                // false and no SetupStart. Any other case takes the event time as SetupStart and
                // starts in Dialing.
                if ((info.DialingMode == OutboundMode.Progressive) && (string.IsNullOrEmpty(info.LowLevelInfo)))
                {
                    m_ContactList[info.ContactId].IsConnected = false;
                    m_ContactList[info.ContactId].DialingState = ContactInternalDialingState.SysProcessing;
                }
                else
                {
                    m_ContactList[info.ContactId].SetupStart = info.UTCDateTime; // its the end of PredictiveBusy.
                    m_ContactList[info.ContactId].DialingState = ContactInternalDialingState.Dialing;
                }

                // Two state updates happen in order: first IsDialing is forced, then the state
                // derived from the flags is applied. Listeners can therefore see two changes from
                // a single event, or just one if the derived state is also IsDialing.
                if (m_ContactList[info.ContactId].ValueChange(ContactState.IsDialing, 
                    info.UTCDateTime, info.TimezoneOffset))
                {
                    this.ContactStateChanged(m_ContactList[info.ContactId]);
                }

                if (m_ContactList[info.ContactId].ValueChange(CheckContactState(m_ContactList[info.ContactId]), 
                    info.UTCDateTime, info.TimezoneOffset))
                {
                    this.ContactStateChanged(m_ContactList[info.ContactId]);
                }

                // A ContactInitiated that arrived before this contact existed was parked under its
                // id. Now that the record exists it is taken out and replayed.
                if (m_ContactInitiatedReceivedTooEarly.ContainsKey(info.ContactId))
                {
                    ContactInitiated ci = m_ContactInitiatedReceivedTooEarly[info.ContactId];
                    // The parked entry is removed before the replay so it is handled only once.
                    m_ContactInitiatedReceivedTooEarly.Remove(info.ContactId);
                    this.ContactInitiated(ci);
                }
            }
        }

        /// <summary>
        /// Creates an inbound phone contact when an offer arrives. If the id already has a record,
        /// the record is left untouched and only a critical message is logged.
        /// </summary>
        protected virtual void PhoneContactOffered(PhoneContactOffered info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                this.MonitoringLog(m_MessageList.Message(21001), MonitoringLevel.Critical);
            }
            else
            {
                m_ContactList.Add(info.ContactId, new ContactDescription());

                m_ContactList[info.ContactId].CurrentEventId = info.EventId;
                m_ContactList[info.ContactId].Parameters.ContactId = info.ContactId;
                m_ContactList[info.ContactId].Parameters.ThreadId = info.ThreadId;
                m_ContactList[info.ContactId].Parameters.ContactType = MediaType.Phone;
                if (m_ContactList[info.ContactId].Parameters.ContactType == MediaType.Unknown)// this case is never used, the statemachine should never receive PCO for a chat or mail.
                {
                    m_ContactList[info.ContactId].Parameters.ContactType = MediaType.Phone;
                }
                m_ContactList[info.ContactId].Parameters.ActivityId = info.ActivityId;
                m_ContactList[info.ContactId].Parameters.CampaignId = info.CampaignId;
                m_ContactList[info.ContactId].Parameters.Originator = info.Originator;
                m_ContactList[info.ContactId].Parameters.Destination = info.Destination;
                m_ContactList[info.ContactId].Parameters.UUI = info.UUI;
                m_ContactList[info.ContactId].Parameters.ServerId = info.ServerId;
                m_ContactList[info.ContactId].Parameters.SiteId = info.SiteId;
                m_ContactList[info.ContactId].Parameters.RecordingId = info.RecordingId;
                m_ContactList[info.ContactId].Parameters.ContactDirection = ContactDirection.Inbound;
                // Inbound contacts skip dialing and start directly in the Connected dialing state.
                // Their setup duration starts at the offer time and is stopped later by a
                // connected event or by the first reconnect.
                m_ContactList[info.ContactId].DialingState = ContactInternalDialingState.Connected;

                // Setup starts before the state updates below, so any listener called from
                // ContactStateChanged already sees the setup start.
                this.SetupDurationStart(info.UTCDateTime, m_ContactList[info.ContactId]);

                if (m_ContactList[info.ContactId].ValueChange(ContactState.IsDialing, 
                    info.UTCDateTime, info.TimezoneOffset))
                {
                    ContactStateChanged(m_ContactList[info.ContactId]);
                }

                if (m_ContactList[info.ContactId].ValueChange(CheckContactState(m_ContactList[info.ContactId]), 
                    info.UTCDateTime, info.TimezoneOffset))
                {
                    ContactStateChanged(m_ContactList[info.ContactId]);
                }
            }
        }

        protected virtual void PhoneContactRinging(PhoneContactRinging info)
        {
            // Do nothing in Default State Machine
        }

        /// <summary>
        /// For inbound contacts, and only when Processing_UseVoiceReconnectForSetup is set, the
        /// first reconnect ends setup and starts communication at the reconnect time.
        /// FirstReconnectUtcDateTime stays at DateTime.MinValue until then, which is how the first
        /// reconnect is recognised. Later reconnects, and reconnects on outbound contacts, change
        /// nothing.
        /// </summary>
        protected virtual void PhoneContactReconnect(PhoneContactReconnect info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                if (oContactDescription.Parameters.ContactDirection == ContactDirection.Inbound)
                {
                    if (m_Config.Processing_UseVoiceReconnectForSetup)
                    {
                        if (oContactDescription.FirstReconnectUtcDateTime == DateTime.MinValue)
                        {
                            oContactDescription.FirstReconnectUtcDateTime = info.UTCDateTime;

                            this.ComDurationStart(info.UTCDateTime, oContactDescription);
                            this.SetupDurationStop(info.UTCDateTime, oContactDescription);
                        }
                    }
                }
            }
            else
            {
                this.MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Critical);
            }
        }

        protected virtual void QueuePositionChanged(QueuePositionChanged info)
        {
            // Do nothing in Default State Machine
        }

        protected virtual void SendAutoAnswer(SendAutoAnswer info)
        {
            // Do nothing in Default State Machine
        }

        protected virtual void SendAutoReceive(SendAutoReceive info)
        {
            // Do nothing in Default State Machine
        }

        protected virtual void SetLanguage(SetLanguage info)
        {
            // Do nothing in Default State Machine
        }

        /// <summary>
        /// Starts an IVR segment for a known contact. At most one IVR entry is kept current: an
        /// existing one is closed into HistoryIvrList before the new one is added, and the contact
        /// state is then recomputed.
        /// </summary>
        protected virtual void StartIVR(StartIVR info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                // CurrentEventId is updated and IsTransferd cleared before the duplicate check
                // below. A duplicate start therefore still changes these two fields.
                oContactDescription.CurrentEventId = info.EventId;
                oContactDescription.IsTransferd = false;

                if (oContactDescription.CurrentIvrList.Count > 0)
                {
                    // A start for an IvrId that is already current is logged as critical. The
                    // method then returns without closing, adding or recomputing anything.
                    if (oContactDescription.CurrentIvrList.TryGetValue(info.IvrId,out _))
                    {
                        MonitoringLog(string.Format(Properties.Resources.IVRSTARTALREADYEXIST, info.ContactId, info.IvrId), MonitoringLevel.Critical);
                        return;
                    }

                    // The first current entry is closed with a duration running from its own start
                    // to the new IVR's start. For example, an IVR started at 10:00:00 and a next
                    // one starting at 10:00:45 gives 45 seconds. The entry is then moved to
                    // history and removed from the current list.
                    KeyValuePair<string, ContactIvrInformation> eai = oContactDescription.CurrentIvrList.ElementAt(0);
                    ContactIvrInformation cii = eai.Value;
                    cii.Duration = info.UTCDateTime.Subtract(oContactDescription.CurrentIvrList.ElementAt(0).Value.StartDateTime);
                    oContactDescription.HistoryIvrList.Add(oContactDescription.CurrentIvrList.ElementAt(0).Value);
                    oContactDescription.CurrentIvrList.Remove(oContactDescription.CurrentIvrList.ElementAt(0).Key);
                }
                // The new entry starts with a zero duration and an unknown label. It carries the
                // event's post-processor flag and the Ivr type.
                oContactDescription.CurrentIvrList.Add(info.IvrId, new ContactIvrInformation(info.IvrId, info.UTCDateTime, 
                    info.TimezoneOffset, new TimeSpan(), Config.IvrInfoStart, Properties.Resources.UNKNOWN,info.IsPostProcessor,IvrType.Ivr));
                if (m_ContactList[info.ContactId].ValueChange(CheckContactState(m_ContactList[info.ContactId]), 
                    info.UTCDateTime, info.TimezoneOffset))
                {
                    ContactStateChanged(m_ContactList[info.ContactId]);
                }
            }
            else
            {
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Critical);
                return;
            }
        }

        protected virtual void StartPhoneConsult(StartPhoneConsult info)
        {
            // Do nothing in Default State Machine
        }

        /// <summary>
        /// Only logs whether the event server started or stopped; no contact data changes.
        /// </summary>
        protected virtual void EventserverStateChange(EventserverStateChange info)
        {
            if (info.IsStarted)
            {
                MonitoringLog(string.Format(Properties.Resources.EVENTSERVERISSTARTED), MonitoringLevel.Information);
            }
            else
            {
                MonitoringLog(string.Format(Properties.Resources.EVENTSERVERISSTOPED), MonitoringLevel.Information);
            }
        }

        protected virtual void LogEvent(LogEvent info)
        {
            // Do nothing in Default State Machine.
        }

        protected virtual void RecordingEvent(RecordingEvent info)
        {
            // Do nothing in Default State Machine.
        }

        protected virtual void TranscriptionStartedEvent(TranscriptionStartedEvent info)
        {
            // Do nothing in Default State Machine.
        }

        protected virtual void TranscriptionFailedEvent(TranscriptionFailedEvent info)
        {
            // Do nothing in Default State Machine.
        }

        protected virtual void TranscriptionCompletedEvent(TranscriptionCompletedEvent info)
        {
            // Do nothing in Default State Machine.
        }

        protected virtual void ContactExtraData(ContactExtraData info)
        {
            // Do nothing in Default State Machine.
        }

        /// <summary>
        /// Counts chat messages per agent and per contact. Silent invitations are logged and
        /// ignored before any counter changes.
        /// </summary>
        protected virtual void ChatMessage(ChatMessage info)
        {
            if (info.MessageType == MessageEventType.Silent) // silent invitations should not count as messages
            {
                MonitoringLog(string.Format(Properties.Resources.SILENTINVITERECEIVED), MonitoringLevel.Information);
                return;
            }

            // Count Agent/Supervisor Sent/Received Msgs(not if from)
            AgentDescription agentDescription = null;
            // The originating agent, if known, gets one sent message. Each comma-separated id in
            // Destination that matches an agent gets one received message; ids that are not in
            // m_AgentList are skipped. For example, Destination "A1,A2" with both agents known
            // adds one received message to each.
            if (!string.IsNullOrEmpty(info.Originator) && m_AgentList.TryGetValue(info.Originator, out agentDescription))
            {
                agentDescription.SupervisionHistory.ContactMsgSend++;
            }
            string[] sDestinationAgentIDs = info.Destination.Split(',');
            foreach (string sDest in sDestinationAgentIDs)
            {
                agentDescription = null;
                if (m_AgentList.TryGetValue(sDest, out agentDescription))
                {
                    agentDescription.SupervisionHistory.ContactMsgReceived++;
                }
            }

            // Count in ContactInternalInformation
            if ( m_ContactList.TryGetValue(info.ContactId , out ContactDescription oContactDescription))
            {
                // Messages carrying the CrewChatMessage flag leave all contact counters unchanged.
                if ((info.Flags & (byte)ChatMessageFlags.CrewChatMessage) == 0) // dont count crewMessages
                {
                    bool bToAgent = (info.Flags & (byte) ChatMessageFlags.ToAgent) != 0;
                    // A message counts as received from the user only if it lacks the ToAgent flag
                    // and has no originator; every other message counts as sent. For example,
                    // ToAgent set with an empty originator is counted as sent.
                    bool bFromUser = (!bToAgent) && (string.IsNullOrEmpty(info.Originator));
                    if (bFromUser)
                    {
                        oContactDescription.ContactMsgReceived++;
                    }
                    else
                    {
                        oContactDescription.ContactMsgSend++;
                    }
                    // Segment counters go to the first current IVR entry, or else to the first
                    // current queue entry. Within a segment, a message that is neither from the
                    // user nor flagged ToAgent is not counted. A ToAgent message with no current
                    // IVR or queue is logged as critical.
                    if (oContactDescription.CurrentIvrList.Count > 0) // chats should not have ivrs, but inbound chats are created with CurrentIVR
                    {
                        ContactIvrInformation cii = oContactDescription.CurrentIvrList.ElementAt(0).Value;
                        if (bFromUser)
                        {
                            cii.MsgReceived++;
                        }
                        else if (bToAgent)
                        {
                            cii.MsgSend++;
                        }
                    }
                    else if (oContactDescription.CurrentQueueList.Count > 0) // chats should not have queues, but inbound chats are created with CurrentIVR
                    {
                        ContactQueueInformation cqi = oContactDescription.CurrentQueueList.ElementAt(0).Value;
                        if (bFromUser)
                        {
                            cqi.MsgReceived++;
                        }
                        else if (bToAgent)
                        {
                            cqi.MsgSend++;
                        }
                    }
                    else if (bToAgent)
                    {
                        this.MonitoringLog(string.Format(Properties.Resources.MSGTORECEVIEDWHILENOIVR, info.ContactId), MonitoringLevel.Critical);
                    }
                }	
            }
            else
            {
                // chats might be cleaned away...
                return;
            }
         }

        /// <summary>
        /// Copies the dialer action's trigger name, action, activity change and time onto the
        /// contact's parameters. Nothing else changes and no state change is raised.
        /// </summary>
        protected virtual void DialerAction(DialerAction info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                oContactDescription.CurrentEventId = info.EventId;
                oContactDescription.Parameters.DialerActionTriggerName = info.TriggerName;
                oContactDescription.Parameters.DialerAction = info.Action;
                oContactDescription.Parameters.DialerActionActivityChange = info.ActivityChange;
                oContactDescription.Parameters.DialerActionTime = info.Time;
            }
            else
            {
                this.MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Critical);
            }
        }

        /// <summary>
        /// Answer-machine detection starts only for a contact whose dialing state is Connected. A
        /// new entry of type AnswerMachineDetection is added under AmdId and the contact switches
        /// into the detection state. In any other dialing state the event is silently ignored.
        /// </summary>
        protected virtual void AnswerMachineDetectionStart(AnswerMachineDetectionStart info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                if (oContactDescription.DialingState == ContactInternalDialingState.Connected)
                {
                    oContactDescription.CurrentIvrList.Add(info.AmdId, new ContactIvrInformation(info.AmdId, info.UTCDateTime, info.TimezoneOffset, new TimeSpan(),
                        Config.IvrInfoStart, Properties.Resources.UNKNOWN, false, IvrType.AnswerMachineDetection));
                    oContactDescription.DialingState = ContactInternalDialingState.AnswerMachineDetection;
                    oContactDescription.IsInAnswerMachineDetection = true;
                }
            }
            else
            {
                this.MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Critical);
            }
        }

        /// <summary>
        /// Ends answer-machine detection, but only while the contact is in that state. A matching
        /// AmdId entry gets the result as EndState, a duration from its start and an end property,
        /// and is moved to history. The contact then returns to Connected.
        /// </summary>
        protected virtual void AnswerMachineInfo(AnswerMachineInfo info)
        {
            if (m_ContactList.TryGetValue(info.ContactId, out ContactDescription oContactDescription))
            {
                if (oContactDescription.DialingState == ContactInternalDialingState.AnswerMachineDetection)
                {
                    if (oContactDescription.CurrentIvrList.TryGetValue(info.AmdId, out ContactIvrInformation cii))
                    {
                        cii.EndState = (int)info.AmdResult;
                        cii.Duration = info.UTCDateTime.Subtract(cii.StartDateTime);
                        cii.AddProperty(Config.IvrInfoEnd, Properties.Resources.END, info.UTCDateTime, info.TimezoneOffset);
                        oContactDescription.HistoryIvrList.Add(cii);
                    }
                    // All current IVR entries are cleared here, whether or not AmdId matched, so
                    // an unmatched result leaves no entry in history.
                    oContactDescription.CurrentIvrList.Clear();
                    oContactDescription.DialingState = ContactInternalDialingState.Connected;
                    oContactDescription.IsInAnswerMachineDetection = false;
                }
            }
            else
            {
                this.MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Critical);
            }
        }

        #endregion

        #region periodical actions
        /// <summary>
        /// Runs periodically over the contacts listed in m_ContactsInSystemProcessing. It uses an
        /// index rather than foreach because ContactDisconnected may remove entries from that list
        /// during the loop.
        /// </summary>
        protected virtual void Cleaning(Events info)
        {
            for (int i = 0; i < m_ContactsInSystemProcessing.Count; i++)
            {
                string sContactID = m_ContactsInSystemProcessing[i];

                if (m_ContactList.ContainsKey(sContactID))
                {
                    // A contact is only considered when its current state is IsProcessing and that
                    // state has lasted longer than SystemProcessingTimeOut. For example, with a
                    // 600 second timeout, a state that began at 10:00:00 is handled on a cleaning
                    // event at 10:10:01.
                    if (m_ContactList[sContactID].ContactStateList.Current.Value == ContactState.IsProcessing)
                    {
                        if (info.UTCDateTime.Subtract(m_ContactList[sContactID].ContactStateList.Current.StartTime) > m_Config.SystemProcessingTimeOut)
                        {
                            // Assuption: information is missed, because CD can easly be received after 600 seconds.
                            if ((String.IsNullOrEmpty(m_ContactList[sContactID].Parameters.ActivityId))&&(m_ContactList[sContactID].Parameters.ContactDirection == ContactDirection.Inbound))
                            {
                                continue; // inbound anonymous (w/o ActivityId) should not be part of system processing.
                            }
                            MonitoringLog(String.Format(Properties.Resources.SipSITIMEOUT, sContactID), MonitoringLevel.Information);
                            // The disconnect is built locally with a fixed end reason, event id 0,
                            // the Hangup mapped reason and an unknown originator. Its timestamp
                            // and timezone come from the start of the processing state, not from
                            // the cleaning event, so the contact ends where processing began.
                            ContactDisconnected oCD = new ContactDisconnected();
                            oCD.ContactId = sContactID;
                            oCD.DisconnectParty = DisconnectParty.Local;
                            oCD.EndReason = 9998;
                            oCD.EventId = 0;
                            oCD.MappedReason = MappedReason.Hangup;
                            oCD.Originator = Properties.Resources.UNKNOWN;
                            oCD.ServerId = info.ServerId;
                            oCD.SiteId = info.SiteId;
                            oCD.TimezoneOffset = m_ContactList[sContactID].ContactStateList.Current.TimeZone;
                            oCD.UTCDateTime = m_ContactList[sContactID].ContactStateList.Current.StartTime;

                            this.ContactDisconnected(oCD);

                            // Success is judged by whether the contact left m_ContactList. If it
                            // is still there, a critical message is logged and the index is not
                            // moved back.
                            if (m_ContactList.ContainsKey(oCD.ContactId))
                            {
                                MonitoringLog(String.Format(Properties.Resources.AverageMethodError, sContactID), MonitoringLevel.Critical);
                            }
                            else
                            {
                                i--; // remove one from list, as the DISC-Event had removed a few entries.

                                MonitoringLog(String.Format(Properties.Resources.FakeDataWritten, sContactID), MonitoringLevel.Information);
                            }
                        }
                    }
                }
            }
        }

        protected virtual void StateMachineDispatchSupValues()
        {
            // does nothing - the base statemachine or the real time State machine decide what to do if stats are requested.
            // the base statemachine should do nothng, because the data is already in the stats f.ex supervision history.
        }

        #endregion periodic actions

        /// <summary>
        /// Writes each object to name.tmp, then swaps it into the file LoadStatMachine reads
        /// (name + File_Extention), keeping the previous one as its backup (name + File_ExtentionBackup
        /// + File_Extention). Failures are logged, never thrown, and one name failing does not stop the
        /// others.
        /// </summary>
        public virtual void SaveStateMachine(long lastEventId)
        {
            // When saving is disabled the method returns before lastEventId is recorded.
            if (!m_Config.SaveStateMachine)
            {
                return;
            }

            m_LastProcessedEvent = lastEventId;


            MonitoringLog(Properties.Resources.CHECKPOINTINIT, MonitoringLevel.Information);
            var className = GetStateKeys();
            try
            {
                // A failure to create the directory is logged but does not stop the save attempt
                // below.
                DirectoryInfo di = Directory.CreateDirectory(m_Config.File_Path);
            }
            catch (Exception eCDE)
            {
                MonitoringLog(Properties.Resources.CHECKPOINTNODIR, MonitoringLevel.Error);
                MonitoringLog(eCDE.ToString(), MonitoringLevel.Error);
            }

            try
            {
                foreach (string oClassName in className)
                {
                    // Names whose state value is null are skipped and produce no file.
                    Object oClassObject = this.GetStateValue(oClassName);
                    if (oClassObject !=null)
                    {
                        try
                        {
                            // A leftover .tmp from an earlier run is deleted before the new object
                            // is written.
                            if (File.Exists(oClassName + ".tmp"))
                            {
                                File.Delete(oClassName + ".tmp");
                            }
                            this.WriteToFile(oClassObject, oClassName + ".tmp");

                            try
                            {
                                try
                                {
                                    // When the target exists, File.Replace moves the old target to
                                    // the backup name and puts the .tmp in its place, so the .tmp
                                    // no longer exists afterwards. For a first save, File.Copy
                                    // creates the target and leaves the .tmp on disk.
                                    if (File.Exists(oClassName + m_Config.File_Extention))
                                    {
                                        File.Replace(
                                            oClassName + ".tmp",
                                            oClassName + m_Config.File_Extention,
                                            oClassName + m_Config.File_ExtentionBackup + m_Config.File_Extention
                                            );
                                    }
                                    else
                                    {
                                        File.Copy(oClassName + ".tmp", oClassName + m_Config.File_Extention);
                                    }

                                }
                                catch
                                {
                                    // One retry after a 100 ms pause; a second failure falls
                                    // through to the outer handler and is logged.
                                    System.Threading.Thread.Sleep(100); // early bird
                                    if (File.Exists(oClassName + m_Config.File_Extention))
                                    {
                                        File.Replace(
                                            oClassName + ".tmp",
                                            oClassName + m_Config.File_Extention,
                                            oClassName + m_Config.File_ExtentionBackup + m_Config.File_Extention
                                            );
                                    }
                                    else
                                    {
                                        File.Copy(oClassName + ".tmp", oClassName + m_Config.File_Extention);
                                    }
                                }
                            }
                            catch ( Exception eReplace)
                            {
                                // After a failed swap the .tmp stays on disk, and the next save
                                // deletes it before writing again.
                                MonitoringLog(string.Format(Properties.Resources.CHECKPOINTREPLACEFAIL, oClassName + ".tmp", eReplace.ToString()), MonitoringLevel.Error);
                            }
                        }
                        catch ( Exception eSave)
                        {
                            MonitoringLog(string.Format(Properties.Resources.CHECKPOINTSAVEFAIL,oClassName + ".tmp",eSave.ToString()), MonitoringLevel.Error);
                        }
                    }
                }
            }
            catch ( Exception eSaveOuter)
            {
                // Catches errors outside the per-name handlers, such as a failure while
                // enumerating the state keys.
                MonitoringLog(Properties.Resources.CHECKPOINTSAVEFAIL , MonitoringLevel.Error);
                MonitoringLog(eSaveOuter.ToString(), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Left empty here, so a dispatcher callback has no effect in this class unless a derived
        /// class overrides it.
        /// </summary>
        internal virtual void SendDispatcherMethodCallback(StateMachineSendDispatcher info)
        {
            // work for the other class. Do nothing!
        }
    }
}
