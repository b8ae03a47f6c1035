/*
 * Applies event records from the statistics service to the in-memory contact model, keyed by
 * ContactId in m_ContactList. Most handlers look the contact up, stamp its CurrentEventId, update
 * fields on the ContactDescription or its Parameters, and log message 21000 at Error level when
 * the id is unknown. Consult and forward records treat CurrentConsultList as a queue: requests
 * append, and progress and result records act on index 0, which is moved to HistoryConsultList
 * once finished. State and agent-action updates go through ValueChange, and only a true result
 * fires ContactStateChanged or AgentContactActionChanged. A chat offer creates the contact entry.
 * Disconnect and script-initiation records for an unknown contact are parked per contact id in the
 * ReceivedTooEarly dictionaries, where a later record replaces an earlier one.
 */
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using System;
using System.IO;
using System.Linq;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Base class for the AlleZo state machine implementation
    /// Contains the core logic that doesn't depend on whether the
    /// input is DSL or Call Object Model
    /// </summary>
    public abstract partial class StateMachine
    {
        #region Processing Methods processing record for specific service 

        #region "Non Contact specific Events"

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void tempConsultProgress(tempConsultProgress info)
        {
            ContactDescription contact;
            // An unknown contact id is only logged. No contact or consult item is created for it.
            if (m_ContactList.TryGetValue(info.ContactId, out contact))
            {
                // The event id is stamped before the empty-list check, so it is updated even when
                // the record is then rejected.
                contact.CurrentEventId = info.EventId;

                // Progress always refers to the head of CurrentConsultList. With no pending
                // consult there is nothing to update, so the handler logs and returns.
                if (contact.CurrentConsultList.Count < 1)
                {
                    MonitoringLog(string.Format(global::A.YN.A(7516), info.ContactId), MonitoringLevel.Error);
                    return;
                }

                // The progress time becomes the connect time. tempForwardResult later measures
                // from this value for forward items.
                contact.CurrentConsultList[0].Connected = info.Connected;
                contact.CurrentConsultList[0].ConnectDateTimeValue = info.UTCDateTime;

                // For an internal destination, the contact's last agent dialing action id is kept
                // as the first action of the consulted agent.
                if (contact.CurrentConsultList[0].DestinationIsInternal)
                {
                    contact.CurrentConsultList[0].FirstConsultedAgentAction = contact.Parameters.LastAgentDialingActionId;
                }

                // DateTime.MaxValue marks a start time that was never set. Otherwise the duration
                // is the whole seconds from start to progress, rounded by Convert.ToInt32: a start
                // at 10:00:00.0 and progress at 10:00:25.4 gives 25.
                if (contact.CurrentConsultList[0].DateTimeValue != DateTime.MaxValue)
                {
                    contact.CurrentConsultList[0].DiallingDuration = Convert.ToInt32(info.UTCDateTime.Subtract(contact.CurrentConsultList[0].DateTimeValue).TotalSeconds);
                }
                else
                {
                    // Without a start time, DiallingDuration keeps its previous value and only an
                    // error is logged.
                    MonitoringLog(string.Format(global::A.YN.A(7658), contact.Parameters.ContactId), MonitoringLevel.Error);
                }

                // A consult that did not connect is finished at once. It is moved to history and
                // removed from index 0, so the next queued item becomes the head. A connected
                // consult stays at the head for later records.
                if (!info.Connected)
                {
                    contact.HistoryConsultList.Add(contact.CurrentConsultList[0]);
                    contact.CurrentConsultList.RemoveAt(0);
                }
            }
            else
            {
                // Unlike the other handlers, this one logs a formatted message that includes the
                // unknown contact id.
                MonitoringLog(string.Format(global::A.YN.A(7779), info.ContactId), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void tempForwardRequest(tempForwardRequest info)
        {
            // get the contact
            ContactDescription lContactDescription;
            // Unknown contacts are logged with message 21000 and no transfer is queued.
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // The event id is stamped before StopCurrentTransfer runs and before the new item
                // is appended.
                lContactDescription.CurrentEventId = info.EventId;

                // auto stop current transfer
                StopCurrentTransfer(lContactDescription, info.UTCDateTime, info.TimezoneOffset);

                // add new transfer to list
                ContactConsultItem lItem = new ContactConsultItem();
                // The originator is the agent from the record, and the record time is the start
                // time that progress handling later subtracts from.
                lItem.Destination = info.Destination;
                lItem.Originator = info.AgentId;
                lItem.DateTimeValue = info.UTCDateTime;
                lItem.TimeZone = info.TimezoneOffset;
                // IsForward lets tempForwardResult tell this item apart from a plain consult at
                // the head of the list.
                lItem.IsForward = true;
                // The item is appended at the end. Result handling only ever looks at index 0, so
                // if older items are still queued, they are handled first.
                lContactDescription.CurrentConsultList.Add(lItem);
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void tempForwardResult(tempForwardResult info)
        {
            // get the contact
            ContactDescription lContactDescription;
            // Without a known contact, execution falls through to the error log at the end of the
            // method.
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                lContactDescription.CurrentEventId = info.EventId;

                // get transfered?
                if (lContactDescription.CurrentConsultList.Count > 0)
                {
                    // If the head item is a plain consult and not a forward, the result is ignored
                    // completely: IsTransferd, the contact state and the list stay unchanged. An
                    // empty list does not return here.
                    if (!lContactDescription.CurrentConsultList[0].IsForward)
                    {
                        return;
                    }
                }
                // The transferred flag is set even when no consult item is queued, so an empty
                // list still updates the contact.
                lContactDescription.IsTransferd = info.Transfered;

                // Only a successful transfer re-evaluates the contact state. ValueChange reports
                // whether the state really changed, and only then are listeners notified.
                if (lContactDescription.IsTransferd)
                {
                    // m_ContactList[info.ContactId] is the same object as lContactDescription,
                    // found by the TryGetValue above.
                    if (m_ContactList[info.ContactId].ValueChange(
                        CheckContactState(m_ContactList[info.ContactId]),
                        info.UTCDateTime, info.TimezoneOffset))
                    {
                        ContactStateChanged(m_ContactList[info.ContactId]);
                    }
                }

                // With no queued item there is nothing to close. Returning here skips the history
                // move and the error log below.
                if (lContactDescription.CurrentConsultList.Count < 1)
                {
                    return;
                }

                // The transferred result is also kept on the item itself, which then goes to
                // history.
                lContactDescription.CurrentConsultList[0].Transfered = info.Transfered;

                // Convert.ToInt32 throws OverflowException if the seconds fall outside the Int32
                // range. The catch logs this and stores 0.
                try
                {
                    // Here the duration runs from the connect time set by tempConsultProgress to
                    // the result, replacing the value stored at progress. Connect 10:00:25 and
                    // result 10:01:05 give 40. An item that never connected keeps its earlier
                    // duration.
                    if (lContactDescription.CurrentConsultList[0].ConnectDateTimeValue != DateTime.MaxValue)
                    {
                        lContactDescription.CurrentConsultList[0].DiallingDuration =
                            Convert.ToInt32(info.UTCDateTime.Subtract(
                            lContactDescription.CurrentConsultList[0].ConnectDateTimeValue).TotalSeconds);
                    }
                }
                catch (Exception)
                {
                    MonitoringLog(global::A.YN.A(7382), MonitoringLevel.Error);
                    lContactDescription.CurrentConsultList[0].DiallingDuration = 0;
                }

                // The forward is closed whatever the transfer result was, and the next queued item
                // moves up to index 0.
                lContactDescription.HistoryConsultList.Add(lContactDescription.CurrentConsultList[0]);
                lContactDescription.CurrentConsultList.RemoveAt(0);
                // This return keeps the success path from reaching the error log below, which is
                // only for unknown contacts.
                return;
            }

            // error
            MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void SetRecordingResourceId(SetRecordingResourceId info)
        {
            ContactDescription lContactDescription;
            // Recording and parameter setters below do not stamp CurrentEventId. They only change
            // the named parameter.
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // A null or empty resource id is ignored, so the last non-empty id is kept. The
                // same rule applies in SetCustomerId, SetScreenRecording, SetContactListId and
                // SetUui.
                if (!string.IsNullOrEmpty(info.ResourceId))
                {
                    lContactDescription.Parameters.LastResourceId = info.ResourceId;
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void SetRecordingForbidden(SetRecordingForbidden info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // Unlike the string setters, this flag is copied without any condition, so a false
                // value clears an earlier true one.
                lContactDescription.Parameters.RecordingForbidden = info.RecordingForbidden;
            }
            else
            {
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        /// <returns></returns>
        protected virtual string[] RecordingStart(RecordingStart info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // The contact is flagged as recording before the file name and agent handling
                // below.
                lContactDescription.IsRecording = true;

                // The contact-level suffix only changes for a non-empty counter. The reconnect
                // item below takes the counter as it comes, even when it is empty.
                if (!string.IsNullOrEmpty(info.Counter))
                {
                    lContactDescription.Parameters.LastRecordingSuffix = info.Counter;
                }

                // RecordingId is set only once per contact, from the first RecordingStart. Later
                // starts leave it alone.
                if (string.IsNullOrEmpty(lContactDescription.Parameters.RecordingId))
                {
                    // The id comes from the bare file name. For example, "rec/abc.1.wav" becomes
                    // "abc.1". If that name contains the given substring, only the part before the
                    // first '.' is kept, giving "abc".
                    string lFilename = Path.GetFileNameWithoutExtension(info.Filename);

                    if (lFilename.Contains(global::A.YN.A(7888)))
                    {
                        lFilename = lFilename.Split('.')[0];
                    }

                    lContactDescription.Parameters.RecordingId = lFilename;
                }

                // The latest reconnect leg gets its own id, derived from this record's file name
                // in the same way, whether or not the contact id was already set.
                if (lContactDescription.CurrentReconnectList.Count > 0)
                {
                    string lFilename = Path.GetFileNameWithoutExtension(info.Filename);

                    if (lFilename.Contains(global::A.YN.A(7888)))
                    {
                        lFilename = lFilename.Split('.')[0];
                    }
                    // Only the last entry in CurrentReconnectList is updated. Earlier reconnect
                    // items keep their ids.
                    lContactDescription.CurrentReconnectList[lContactDescription.CurrentReconnectList.Count - 1].RecordingId = lFilename;
                    lContactDescription.CurrentReconnectList[lContactDescription.CurrentReconnectList.Count - 1].LastRecordingSuffix = info.Counter;
                }
                // Recording on all currently applied agents, but before we return
                // this information we need to adjust their current action as well
                if (lContactDescription.CurrentAgentList.Values.Count > 0)
                {
                    // Returns the ids of every agent now on the contact, in dictionary enumeration
                    // order. The caller gets an empty array when there are no agents or the
                    // contact is unknown.
                    return lContactDescription.CurrentAgentList.Values.Select(item => item.AgentId).ToArray();
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }

            // This is the common fallback for both an unknown contact and a contact without
            // agents.
            return new string[0];
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        /// <returns></returns>
        protected virtual string[] RecordingStop(RecordingStop info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // Only a contact that is present and not null is updated. A missing id is logged
                // in the else branch.
                if (lContactDescription != null)
                {
                    // Only the flag is cleared. RecordingId and suffixes set by RecordingStart
                    // stay on the contact.
                    lContactDescription.IsRecording = false;

                    // Recording on all currently applied agents, but before we return
                    // this information we need to adjust their current action as well
                    if (lContactDescription.CurrentAgentList.Values.Count > 0)
                    {
                        // Same agent id list as RecordingStart, so the caller can handle a stop
                        // for the same set of agents.
                        return lContactDescription.CurrentAgentList.Values.Select(item => item.AgentId).ToArray();
                    }
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }

            // Returns an empty array when there are no agents, or after logging an unknown
            // contact.
            return new string[0];
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void SetCustomerId(SetCustomerId info)
        {
            ContactDescription lContactDescription;
            // Unknown contacts are only logged. A customer id record cannot create a contact.
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                if (!string.IsNullOrEmpty(info.CustomerId))
                {
                    // The customer id is only overwritten by a non-empty value.
                    lContactDescription.Parameters.CustomerId = info.CustomerId;
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void SetScreenRecording(SetScreenRecording info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                if (!string.IsNullOrEmpty(info.ScreenRecording))
                {
                    // The value is stored as the string received, with no parsing.
                    lContactDescription.Parameters.ScreenRecording = info.ScreenRecording;
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void SetContactListId(SetContactListId info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                if (!string.IsNullOrEmpty(info.ContactListId))
                {
                    // A non-empty list id replaces any earlier one.
                    lContactDescription.Parameters.ContactListId = info.ContactListId;
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void SetUui(SetUui info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                if (!string.IsNullOrEmpty(info.UUI))
                {
                    // UUI is only replaced by a non-empty value.
                    lContactDescription.Parameters.UUI = info.UUI;
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        #endregion

        #region "Contact specific methods"

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ChatContactOffered(ChatContactOffered info)
        {
            // check if contact is available
            ContactDescription lContactDescription;
            // A second offer for an id already present is logged with message 21001 and changes
            // nothing on the existing contact.
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // error already offered
                MonitoringLog(m_MessageList.Message(21001), MonitoringLevel.Error);
            }
            else
            {
                // create new contact
                m_ContactList.Add(info.ContactId, new ContactDescription());
                // Creates the entry. Chat contacts are always stored as MediaType.Chat with
                // inbound direction, and the other parameters are copied from the offer.
                m_ContactList[info.ContactId].CurrentEventId = info.EventId;
                m_ContactList[info.ContactId].Parameters.ContactId = info.ContactId;
                m_ContactList[info.ContactId].Parameters.ThreadId = info.ThreadId;
                m_ContactList[info.ContactId].Parameters.ContactType = MediaType.Chat;
                m_ContactList[info.ContactId].Parameters.ActivityId = info.ActivityId;
                m_ContactList[info.ContactId].Parameters.CampaignId = info.CampaignId;
                m_ContactList[info.ContactId].Parameters.Originator = info.Originator;
                m_ContactList[info.ContactId].Parameters.Destination = info.Destination;
                m_ContactList[info.ContactId].Parameters.ServerId = info.ServerId;
                m_ContactList[info.ContactId].Parameters.SiteId = info.SiteId;
                m_ContactList[info.ContactId].Parameters.ContactDirection = ContactDirection.Inbound;

                // contact now queued
                if (m_ContactList[info.ContactId].ValueChange(ContactState.Queued,
                        info.UTCDateTime, info.TimezoneOffset))
                {
                    // Queued is applied first so that it is recorded as a state even if
                    // CheckContactState at once yields a different one.
                    ContactStateChanged(m_ContactList[info.ContactId]);
                }
                // The second ValueChange moves to the computed state. Each true result notifies on
                // its own, so an offer can raise up to two state changes.
                if (m_ContactList[info.ContactId].ValueChange(CheckContactState(m_ContactList[info.ContactId]),
                        info.UTCDateTime, info.TimezoneOffset))
                {
                    ContactStateChanged(m_ContactList[info.ContactId]);
                }
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ContactDisconnected(ContactDisconnected info)
        {
            ContactDescription lContactDescription;
            // Disconnects for unknown contacts go to the else branch, where they are kept for
            // later processing.
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // remeber this contact-event
                lContactDescription.CurrentEventId = info.EventId;

                // set disconnected 
                lContactDescription.IsDisconnected = true;
                // reset dialing state
                lContactDescription.DialingState = ContactInternalDialingState.Ready;
                // The end reason goes both to the contact parameters and, if any exist, to the
                // latest reconnect leg.
                lContactDescription.Parameters.DisconnectReasons = info.EndReason;

                // set end reason for reconnect item
                if (lContactDescription.CurrentReconnectList.Count > 0)
                {
                    // Only the last reconnect item gets the end reason. Earlier legs keep theirs.
                    lContactDescription.CurrentReconnectList[lContactDescription.CurrentReconnectList.Count - 1].EndReason = info.EndReason;
                }

                // An Unknown party never overwrites a party that was already known.
                if (info.DisconnectParty != DisconnectParty.Unknown)
                {
                    lContactDescription.Parameters.DisconnectParty = info.DisconnectParty;
                }

                // add mapped reason 
                lContactDescription.Parameters.MappedReason = info.MappedReason;

                // stop every timer for this contact
                // stop setup & hold Time and com duration if ongoing
                if (lContactDescription.IsDialingFinished)
                {
                    // Only one timer is stopped: the communication time once dialing has finished,
                    // otherwise the setup time.
                    ComDurationStop(info.UTCDateTime, lContactDescription);
                }
                else
                {
                    // timer activated if dialing is still ongoing
                    SetupDurationStop(info.UTCDateTime, lContactDescription);
                }

                // Logs how many agents are attached before they are disconnected below.
                MonitoringLog(string.Format(global::A.YN.A(7891),
                    lContactDescription.CurrentAgentList.Count.ToString(), info.ContactId),
                    MonitoringLevel.Full);

                // lForce is true when some agent was actively or passively engaged. It decides
                // whether ContactFinished is called here.
                bool lForce = false;
                // Agent handling runs only while at least one agent counts as working. Otherwise
                // the contact is finished directly.
                if (ContactWorkingAgentCount(lContactDescription) > 0)
                {
                    foreach (ContactAgentActionList lActionList in lContactDescription.CurrentAgentList.Values)
                    {
                        // For example, one agent Pending and one agent Passive set lForce to true,
                        // while agents that are only Pending or ScriptPopup leave it false.
                        if (lActionList.Current.Value == AgentContactAction.ActiveOnHold ||
                            lActionList.Current.Value == AgentContactAction.Active ||
                            lActionList.Current.Value == AgentContactAction.PassiveOnHold ||
                            lActionList.Current.Value == AgentContactAction.Passive)
                        {
                            lForce = true;
                            break;
                        }
                    }

                    // Each agent in CurrentAgentList gets a synthetic VoiceDisconnected record,
                    // working or not, with this record's time and ids. Any exception ends the
                    // loop, is discarded, and processing goes on.
                    try
                    {
                        foreach (ContactAgentActionList lActionList in lContactDescription.CurrentAgentList.Values)
                        {
                            VoiceDisconnected lFakedDisconnect = new VoiceDisconnected();
                            lFakedDisconnect.AgentId = lActionList.AgentId;
                            lFakedDisconnect.ContactId = info.ContactId;
                            lFakedDisconnect.ServerId = info.ServerId;
                            lFakedDisconnect.SiteId = info.SiteId;
                            lFakedDisconnect.TimezoneOffset = info.TimezoneOffset;
                            lFakedDisconnect.UTCDateTime = info.UTCDateTime;

                            // Runs through the normal VoiceDisconnected handler, so per-agent
                            // cleanup is the same as for a real agent disconnect.
                            VoiceDisconnected(lFakedDisconnect);
                        }
                    }
                    catch
                    {
                    }

                    // contact is fully disconnected now
                    ContactIsDiconnected(lContactDescription, info.UTCDateTime, info.TimezoneOffset);

                    // Re-evaluated after the agents were disconnected and ContactIsDiconnected
                    // ran, so the computed state reflects both.
                    if (lContactDescription.ValueChange(CheckContactState(lContactDescription),
                        info.UTCDateTime, info.TimezoneOffset))
                    {
                        ContactStateChanged(lContactDescription);
                    }
                }
                else
                {
                    // No working agents means nothing is holding the contact open.
                    lForce = false;
                }
                // Logs the decision before it is applied.
                MonitoringLog(global::A.YN.A(8006) + lForce.ToString(), MonitoringLevel.Full);

                // ContactFinished is called only when no agent was active or passive. When lForce
                // is true, this handler does not finish the contact.
                if (!lForce)
                {
                    // there is no agent associated anymore 
                    MonitoringLog(string.Format(global::A.YN.A(8077), info.ContactId),
                        MonitoringLevel.Full);

                    // contact	is finished now
                    ContactFinished(lContactDescription, info.UTCDateTime, info.TimezoneOffset);
                    // Returning here skips nothing else, since the else branch is only for unknown
                    // contacts.
                    return;
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);

                // maybe we are receiving this a little too early
                // save and reprocess when offering is reveived 
                if (!m_ContactDisconnectedReceivedTooEarly.ContainsKey(info.ContactId))
                {
                    // The first early disconnect for an id is stored.
                    m_ContactDisconnectedReceivedTooEarly.Add(info.ContactId, info);
                }
                else
                {
                    // A repeated early disconnect replaces the stored one, so only the newest is
                    // kept per contact.
                    m_ContactDisconnectedReceivedTooEarly[info.ContactId] = info;
                }
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ContactHeld(ContactHeld info)
        {
            ContactDescription lContactDescription;
            // Unknown contacts are only logged. Holds are not kept for later.
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // remeber this contact-event
                lContactDescription.CurrentEventId = info.EventId;

                // After a disconnect, a hold changes only the event id stamped above.
                if (!lContactDescription.IsDisconnected)
                {
                    // Set Contact State
                    if (m_ContactList[info.ContactId].ValueChange(
                        CheckContactState(m_ContactList[info.ContactId]),
                        info.UTCDateTime, info.TimezoneOffset))
                    {
                        // The contact state is re-evaluated before any agent action is switched to
                        // ActiveOnHold below.
                        ContactStateChanged(m_ContactList[info.ContactId]);
                    }

                    // Only connected agents in Active move to ActiveOnHold. Passive and other
                    // agents are left as they are.
                    foreach (ContactAgentActionList lActionList in lContactDescription.CurrentAgentList.Values)
                    {
                        if (lActionList.Connected)
                        {
                            if (lActionList.Current.Value == AgentContactAction.Active)
                            {
                                // Set Agent Action
                                if (lContactDescription.ValueChange(lActionList.AgentId,
                                    AgentContactAction.ActiveOnHold,
                                    info.UTCDateTime, info.TimezoneOffset))
                                {
                                    AgentContactActionChanged(lContactDescription, lActionList.AgentId);
                                }
                                // IsOnHold is set only when at least one agent was moved.
                                // Otherwise the flag is left as it was.
                                lContactDescription.IsOnHold = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ContactTopic(ContactTopic info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // The event id is stamped before the topic is built.
                lContactDescription.CurrentEventId = info.EventId;

                // All fields of the record are copied into a fresh topic value.
                TopicDataType lTopic = new TopicDataType();
                lTopic.Argued = info.Argued;
                lTopic.Comment = info.Comment;
                lTopic.IsContactQualification = info.IsContactQualification;
                lTopic.LanguageId = info.LanguageId;
                lTopic.Logic = info.Logic;
                lTopic.MoneySymbol = info.MoneySymbol;
                lTopic.MoneyValue = info.MoneyValue;
                lTopic.Positive = info.Positive;
                lTopic.Quantity = info.Quantity;
                lTopic.Topic = info.Topic;
                lTopic.TopicId = info.TopicId;

                // Indexer assignment adds or replaces by TopicId, so repeated records for one
                // topic keep the last. Qualification topics share this dictionary, keyed by
                // qualification id.
                lContactDescription.TopicList[info.TopicId] =
                                                new db_Topic(
                                                    info.ContactId,
                                                    lTopic,
                                                            (int)info.OriginatorType,
                                                            info.OriginatorId);
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ContactRelationship(ContactRelationship info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                lContactDescription.CurrentEventId = info.EventId;
                // The contact holds a single relationship. Each record overwrites all four fields
                // and sets IsRelated.
                lContactDescription.IsRelatedTo.IsRelated = true;
                lContactDescription.IsRelatedTo.OriginatorId = info.OriginatorId;
                lContactDescription.IsRelatedTo.OriginatorType = info.OriginatorType;
                lContactDescription.IsRelatedTo.RelationshipId = info.RelationshipId;
                lContactDescription.IsRelatedTo.RelationshipType = info.RelationshipType;
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ContactPreview(ContactPreview info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // The event id is stamped before the agent checks below.
                lContactDescription.CurrentEventId = info.EventId;

                // check agent context
                if (!m_AgentList.ContainsKey(info.AgentId))
                {
                    // no login event for this agent is available
                    if (m_Config.AutoLoginAgent)
                    {
                        // login agent if not agent is found
                        AutoLoginAgent(info.AgentId, info.ServerId, info.SiteId,
                            info.TimezoneOffset, info.UTCDateTime, MediaType.Phone);
                    }
                }

                ContactAgentActionList lActionList;
                // add agentId to pending list if there is no entry		
                if (lContactDescription.CurrentAgentList.TryGetValue(info.AgentId, out lActionList))
                {
                    MonitoringLog(string.Format(global::A.YN.A(8162),
                        info.ContactId, info.AgentId, lActionList.Current.Value.ToString()),
                        MonitoringLevel.Full);
                    return;
                }
                else
                {
                    // Add to existing agent list
                    lContactDescription.CurrentAgentList.Add(info.AgentId, new ContactAgentActionList());
                    // New agents join with the Preview role and the Pending action.
                    lContactDescription.CurrentAgentList[info.AgentId].AgentId = info.AgentId;
                    lContactDescription.CurrentAgentList[info.AgentId].Role = AgentContactRole.Preview;

                    // AgentContactActionChanged fires only when ValueChange reports a real change.
                    if (lContactDescription.ValueChange(info.AgentId, AgentContactAction.Pending,
                        info.UTCDateTime, info.TimezoneOffset))
                    {
                        AgentContactActionChanged(lContactDescription, info.AgentId);
                    }

                    // set current action on agent
                    AgentDescription lAgentDescription;
                    // If the agent is still unknown, message 21200 is logged and the method
                    // returns. The entry already added to CurrentAgentList stays in place with
                    // Pending.
                    if (m_AgentList.TryGetValue(info.AgentId, out lAgentDescription))
                    {
                        lAgentDescription.CurrentEventId = info.EventId;

                        // The agent's CurrentContacts refers to the same ContactDescription
                        // object, added once per contact.
                        if (!lAgentDescription.CurrentContacts.ContainsKey(info.ContactId))
                        {
                            lAgentDescription.CurrentContacts.Add(info.ContactId, lContactDescription);
                        }

                        // The agent state is recomputed with the current pause and waiting ids,
                        // and listeners are notified only on a change.
                        if (lAgentDescription.AgentStateChange(CheckAgentState(lAgentDescription),
                            info.UTCDateTime, info.TimezoneOffset,
                            lAgentDescription.Parameters.CurrentPauseId,
                            lAgentDescription.CurrentWaitingId))
                        {
                            AgentStateChanged(m_AgentList[info.AgentId]);
                        }
                        MonitoringLog(string.Format(global::A.YN.A(8334),
                            info.ContactId, info.AgentId, lAgentDescription.AgentStateList.Current.Value.ToString()),
                            MonitoringLevel.Full);
                    }
                    else
                    {
                        // fatal error
                        MonitoringLog(m_MessageList.Message(21200), MonitoringLevel.Error);
                        return;
                    }

                    // Logs the action the new agent entry ended up with.
                    MonitoringLog(string.Format(global::A.YN.A(8488),
                        info.ContactId, info.AgentId, lContactDescription.CurrentAgentList[info.AgentId].Current.Value.ToString()),
                        MonitoringLevel.Full);
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ContactQualification(ContactQualification info)
        {
            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                lContactDescription.CurrentEventId = info.EventId;
                // The whole record is kept on the contact, and IsQualified stays true from then
                // on.
                lContactDescription.ContactQualification = info;
                lContactDescription.IsQualified = true;

                // With OverwriteMemoWhenEmpty, a null or empty memo clears the stored one.
                // Otherwise only a non-empty memo replaces it.
                if (m_Config.OverwriteMemoWhenEmpty)
                {
                    lContactDescription.Parameters.Memo = info.Memo;
                }
                else if (!string.IsNullOrEmpty(info.Memo))
                {
                    lContactDescription.Parameters.Memo = info.Memo;
                }

                // The qualification is stored as a topic keyed by its qualification id, in the
                // same list as ContactTopic entries. The topic text is the memo when
                // UseMemoAsTopic is set and the memo is not empty, else the qualification's
                // description. When m_AdminAccess returns null the text is left unset.
                if (m_Config.SaveQualificationInTopic)
                {
                    // A new topic is created only the first time a qualification id is seen.
                    // Comment holds the qualification id, and IsContactQualification is always
                    // true.
                    if (!lContactDescription.TopicList.ContainsKey(info.ContactQualificationId))
                    {
                        TopicDataType lTopic = new TopicDataType();
                        lTopic.Argued = info.Argued;
                        lTopic.IsContactQualification = true;
                        lTopic.Positive = info.Positive;
                        lTopic.Comment = info.ContactQualificationId;

                        // add info to topic
                        if (m_Config.UseMemoAsTopic)
                        {
                            if (!string.IsNullOrEmpty(info.Memo))
                            {
                                lTopic.Topic = info.Memo;
                            }
                            else
                            {
                                Qualification lValue = m_AdminAccess.GetQualification(info.ContactQualificationId);
                                if (lValue != null)
                                {
                                    lTopic.Topic = lValue.Description;
                                }
                            }
                        }
                        else
                        {
                            Qualification lValue = m_AdminAccess.GetQualification(info.ContactQualificationId);
                            if (lValue != null)
                            {
                                lTopic.Topic = lValue.Description;
                            }
                        }

                        var lUpdTopic = new db_Topic(
                            lContactDescription.Parameters.ContactId,
                            lTopic,
                            (int)info.OriginatorType,
                            info.OriginatorId);

                        // Adding is safe from duplicates here because ContainsKey was false just
                        // above.
                        lContactDescription.TopicList.Add(info.ContactQualificationId, lUpdTopic);
                    }
                    else
                    {
                        db_Topic lUpdTopic;
                        // For an existing topic only Topic and Positive are updated. Argued and
                        // Comment keep the values from the first qualification.
                        if (lContactDescription.TopicList.TryGetValue(info.ContactQualificationId, out lUpdTopic))
                        {
                            if (m_Config.UseMemoAsTopic)
                            {
                                if (!string.IsNullOrEmpty(info.Memo))
                                {
                                    lUpdTopic.Topic = info.Memo;
                                }
                                else
                                {
                                    Qualification lValue = m_AdminAccess.GetQualification(info.ContactQualificationId);
                                    if (lValue != null)
                                    {
                                        lUpdTopic.Topic = lValue.Description;
                                    }
                                }
                            }
                            else
                            {
                                Qualification lValue = m_AdminAccess.GetQualification(info.ContactQualificationId);
                                if (lValue != null)
                                {
                                    lUpdTopic.Topic = lValue.Description;
                                }
                            }

                            lUpdTopic.Positive = info.Positive;
                        }
                    }
                }

                // Logs the originator and the positive and argued flags, whether or not a topic
                // was saved.
                MonitoringLog(string.Format(global::A.YN.A(8644),
                    info.ContactId, info.OriginatorType.ToString(), info.OriginatorId, info.Positive.ToString(), info.Argued.ToString()),
                    MonitoringLevel.Full);
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
            }
        }

        #region Script Events

        /// <summary>
        /// Record from statistics service
        /// </summary>
        /// <param name="info">Record</param>
        protected virtual void ContactInitiated(ContactInitiated info)
        {
            // Logged before the lookup, so records for contacts that are not known yet are also
            // logged.
            MonitoringLog(string.Format(global::A.YN.A(8834), info.AgentId, info.ContactId, info.ScriptId), MonitoringLevel.Full);

            ContactDescription lContactDescription;
            if (m_ContactList.TryGetValue(info.ContactId, out lContactDescription))
            {
                // remeber this contact-event
                lContactDescription.CurrentEventId = info.EventId;

                // check agent context
                if (!m_AgentList.ContainsKey(info.AgentId))
                {
                    // no login event for this agent is available
                    if (m_Config.AutoLoginAgent)
                    {
                        // login agent if not agent is found
                        AutoLoginAgent(info.AgentId, info.ServerId, info.SiteId,
                            info.TimezoneOffset, info.UTCDateTime, MediaType.Phone);
                    }
                }

                ContactAgentActionList lActionList;
                // add agentId to pending list if there is no entry		
                if (lContactDescription.CurrentAgentList.TryGetValue(info.AgentId, out lActionList))
                {
                    lActionList.ScriptPopup = true;
                    lActionList.ScriptId = info.ScriptId;
                }
                else
                {
                    // Add to existing agent list
                    lContactDescription.CurrentAgentList.Add(info.AgentId, new ContactAgentActionList());
                    // A new agent entry gets the script data and the ScriptPopup action. Its role
                    // is left at the default.
                    lContactDescription.CurrentAgentList[info.AgentId].AgentId = info.AgentId;
                    lContactDescription.CurrentAgentList[info.AgentId].ScriptPopup = true;
                    lContactDescription.CurrentAgentList[info.AgentId].ScriptId = info.ScriptId;

                    // Only a real change of the agent's action is reported.
                    if (lContactDescription.ValueChange(info.AgentId, AgentContactAction.ScriptPopup,
                        info.UTCDateTime, info.TimezoneOffset))
                    {
                        AgentContactActionChanged(lContactDescription, info.AgentId);
                    }
                }
            }
            else
            {
                // error
                MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);

                // maybe we are receiving this a little too early
                // save and reprocess when offering is reveived 
                if (!m_ContactInitiatedReceivedTooEarly.ContainsKey(info.ContactId))
                {
                    // Kept so it can be processed again once the contact exists. A later early
                    // record for the same id replaces this one.
                    m_ContactInitiatedReceivedTooEarly.Add(info.ContactId, info);
                }
                else
                {
                    // Only the newest early initiation is kept per contact id.
                    m_ContactInitiatedReceivedTooEarly[info.ContactId] = info;
                }
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
