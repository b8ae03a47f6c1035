/*
 * Turns agent and contact events from the base StateMachine into rows in a reporting database, and
 * keeps the state needed to resume after a restart. Most overridden hooks first let the base class
 * update the agent and contact descriptions. Then, when the current event id is above
 * m_LastProcessedEvent, they write state, action, waiting, softphone, log, recording or
 * transcription rows. When a contact finishes, WriteContactToDB walks its chain of related
 * contacts in m_ContactList, points each at one head contact, and hands each to WriteIfEnded.
 * WriteIfEnded writes the contact row built by GetBaseContact and its child records, and the
 * contact is then removed from the list. The agent list, contact list and last processed event id
 * are exported and imported through GetStateKeys, GetStateValue and SetStateValue, and
 * SaveCurrentProgress stores the event id on disk through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using System.Diagnostics;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Reporting state machine that reads the inherited m_AgentList, m_ContactList, m_Config,
    /// m_CurrentEventId and m_LastProcessedEvent and adds database writes around the base event
    /// handling. Inserts are gated by the comparison m_CurrentEventId &gt; m_LastProcessedEvent.
    /// Events replayed up to the saved position therefore still rebuild the in-memory descriptions
    /// but do not add a second copy of their rows.
    /// </summary>
    public class StateMachineReporting : StateMachine
    {
        /// <summary>
        /// Target of every database write in this class. It stays null after the parameterless
        /// constructor until the ReportingDatabase setter assigns it. The agent and contact hooks
        /// test it and skip writing while it is null.
        /// </summary>
        private ReportingDatabase m_ReportingDatabase = null ;
        /// <summary>
        /// Only logs a monitoring message with the machine's name inserted into a message template.
        /// It assigns no database and creates no lists here, so the database must be provided
        /// through the ReportingDatabase property before events that write are processed.
        /// </summary>
        public StateMachineReporting()
        {
            this.MonitoringLog(String.Format(this.m_MessageList.Message(20800), "REPORTING"), MonitoringLevel.Detailed) ;
        }
        /// <summary>
        /// Builds the reporting database from the management add-on, database type, connection
        /// properties, update flag and the three database name prefixes, and records the folder for
        /// state files in Config. It starts with empty agent and contact dictionaries, which
        /// SetStateValue replaces when a saved state is imported. The admin access object is kept
        /// for qualification, activity and keep-recording lookups made while contact rows are
        /// built.
        /// </summary>
        public StateMachineReporting(IDbManagementAddon dbManagementAddon, string dbType, DBConnectionProperties connectionProperties, Admin.AdminAccess adminAccess, bool databaseUpdate, string adminDbNameAndPrefix, string campaignsDbNameAndPrefix, string mailsDbNameAndPrefix, string stateMachineFolder)
        {
            this.m_ReportingDatabase = new ReportingDatabase(dbManagementAddon, dbType, connectionProperties,
                databaseUpdate, adminDbNameAndPrefix, campaignsDbNameAndPrefix, mailsDbNameAndPrefix); 
            Config.StateMachineFolder = stateMachineFolder;
            // Keyed by agent id and by contact id. Handlers look agents and contacts up by these
            // ids, and WriteContactToDB and WriteRelatedContactToDB remove finished contacts so
            // the contact dictionary only holds contacts still in progress.
            m_AgentList = new Dictionary<string, AgentDescription>();
            m_ContactList = new Dictionary<string, ContactDescription>();
            try
            {
                this.m_AdminAccess = adminAccess;
            }
            catch (Exception ex)
            {
                this.MonitoringLog("ERROR: could not initialize admin settings database!", MonitoringLevel.Detailed);
                this.MonitoringLog(ex.ToString(), MonitoringLevel.Detailed);
                this.m_AdminAccess = null;
            }
        }
        /// <summary>
        /// Holds no value of its own: reading and writing go straight to the reporting database's
        /// flag, so the database must be assigned before this property is used.
        /// </summary>
        public bool DebugActive 
        {
            get
            {
                return this.m_ReportingDatabase.DebugActive;
            }
            set
            {
                this.m_ReportingDatabase.DebugActive = value;
            }
        }
        /// <summary>
        /// Replacing the database redirects all later writes. Setting it to null makes the agent
        /// and contact hooks skip their inserts, while rows already written stay where they were.
        /// </summary>
        public Data.ReportingDatabase ReportingDatabase
        {
            get
            {
                return this.m_ReportingDatabase;
            }
            set
            {
                this.m_ReportingDatabase = value;
            }
        }


        /// <summary>
        /// Adds nothing to the base reconnect handling. Reconnect records reach the database later,
        /// through the contact's HistoryReconnectList, when WriteIfEnded runs.
        /// </summary>
        protected override void Reconnect(Data.Reconnect info)
        {
            base.Reconnect(info);
        }
        
        /// <summary>
        /// Pure pass-through; the base class dispatches each event to the overridden hooks below,
        /// which is where the reporting writes happen.
        /// </summary>
        public override void ProcessEvent(object obj)
        {
            base.ProcessEvent(obj);
        }
        /// <summary>
        /// Writes the agent-contact action that has just ended for agent agtId on this contact,
        /// which is the Previous entry of that agent's action list on the contact. The contact's
        /// CurrentAgentList must hold agtId. Any exception from that lookup or from a database call
        /// ends in the catch below, is logged, and stops the remaining writes for this event.
        /// </summary>
        protected override void AgentContactActionChanged(ContactDescription contact, string agtId)
        {
            // Replay guard. Example: with m_LastProcessedEvent at 500 and events 490 to 520
            // replayed after a restart, only events 501 to 520 produce rows here.
            if (this.m_CurrentEventId > this.m_LastProcessedEvent)
            {
                if (contact == null)
                    return;
                try
                {
                    if (this.m_ReportingDatabase != null)
                    {
                        // A value of -1 means no row was written. When both the agent-stat and
                        // agent-action tables are enabled, the id from the action insert
                        // overwrites the one from the stat insert. So LastAgentActionId refers to
                        // the agent-action row whenever that table is written.
                        int recId = -1;
                        if (this.m_Config.InsertInToAgentStat)
                        {
                            // The action value fills the slot after a zero state slot, and its
                            // duration fills the slot after a zero state-duration slot.
                            // AgentStateChanged does the reverse, filling the state slots and
                            // zeroing the action ones. The cast of TotalSeconds truncates, so 12.9
                            // seconds is stored as 12.
                            var toIns = new db_Agent(contact.Parameters.SiteId, contact.Parameters.ServerId,
                                contact.Parameters.ContactId, contact.CurrentAgentList[agtId].Previous.StartTime,
                                contact.CurrentAgentList[agtId].Previous.TimeZone, agtId, 0,
                                (int)contact.CurrentAgentList[agtId].Previous.Value, 0,
                                (int)contact.CurrentAgentList[agtId].Previous.Duration.TotalSeconds, false, "",
                                contact.CurrentAgentList[agtId].TeamId, contact.CurrentEventId) ;
                            // The agent lookup fills the extension and lifts LastEventId to the
                            // agent's id when that is newer. Example: contact at event 120 and
                            // agent at event 130 gives a row with 130. If the agent is unknown,
                            // the extension stays unset and the contact's event id is kept.
                            AgentDescription ad;
                            if(this.AgentList.TryGetValue(agtId, out ad))
                            {
                                toIns.Extension = ad.Parameters.Extenstion;
                                if(ad.CurrentEventId > contact.CurrentEventId)
                                {
                                    toIns.LastEventId = ad.CurrentEventId;
                                }
                            }

                            recId = this.m_ReportingDatabase.AddAgent(toIns);
                        }

                        // The action row also carries media flags from the contact type. For
                        // voice, chat-messaging and email contacts exactly one of Voice, Chat and
                        // Mail is true, and for any other media type all three are false.
                        if (this.m_Config.InsertInToAgentActions)
                        {
                            var toIns = new db_AgentActions(contact.Parameters.SiteId, contact.Parameters.ServerId,
                                contact.Parameters.ContactId, contact.CurrentAgentList[agtId].Previous.StartTime,
                                contact.CurrentAgentList[agtId].Previous.TimeZone, 
                                agtId,
                                (int)contact.CurrentAgentList[agtId].Previous.Value,
                                (int)contact.CurrentAgentList[agtId].Previous.Duration.TotalSeconds,
                                contact.CurrentAgentList[agtId].TeamId,
                                contact.CurrentEventId)
                            {
                                Voice = contact.Parameters.ContactType == MediaType.Voice,
                                Chat = contact.Parameters.ContactType == MediaType.ChatMessaging,
                                Mail = contact.Parameters.ContactType == MediaType.Email
                            };

                            // TryGetValue sets ad to null when the agent is missing, which the
                            // check further down relies on to skip the softphone handling.
                            AgentDescription ad;
                            if (this.AgentList.TryGetValue(agtId, out ad))
                            {
                                toIns.Extension = ad.Parameters.Extenstion;
                                if (ad.CurrentEventId > contact.CurrentEventId)
                                {
                                    toIns.LastEventId = ad.CurrentEventId;
                                }
                            }

                            // The returned id is the key of the new action row. It is linked to
                            // softphone statistics below and becomes the contact's
                            // LastAgentActionId when positive.
                            recId = this.m_ReportingDatabase.AddAgentAction(toIns); ;

                            // Only a voice OnLine action is remembered as the agent's
                            // LastOnlineAction. Softphone statistics collected by
                            // AgentSoftphoneNetworkInfo are written at this point with this row's
                            // id. ContactRemovedFromAgent later links statistics collected after
                            // this point to the same LastOnlineAction.
                            if (ad != null)
                            {
                                if (toIns.ActionId == (int)AgentContactAction.OnLine)
                                {
                                    if (toIns.Voice)
                                    {
                                        ad.LastOnlineAction = recId;

                                        foreach (var statInfo in ad.SoftphoneStats)
                                        {
                                            // Entries in which neither average input nor average
                                            // output bit rate is positive are not written. They
                                            // are still dropped when the buffer is cleared below.
                                            if (statInfo.SoftphoneAvgInputBitRate > 0 ||
                                                statInfo.SoftphoneAvgOutputBitRate > 0)
                                            {
                                                var SoftphoneStats = new db_SoftphoneStats(
                                                    contact.Parameters.SiteId,
                                                    contact.Parameters.ServerId,
                                                    contact.Parameters.ContactId,
                                                    statInfo.UTCDateTime,
                                                    statInfo.TimezoneOffset,
                                                    statInfo.AgentId,
                                                    recId,
                                                    statInfo.SoftphoneSessionId,
                                                    statInfo.SoftphoneQualityLevel,
                                                    statInfo.SoftphoneAvgInputBitRate,
                                                    statInfo.SoftphoneAvgOutputBitRate,
                                                    statInfo.SoftphoneAvgJitter,
                                                    statInfo.SoftphoneAvgLoss,
                                                    statInfo.SoftphoneMaxJitter,
                                                    statInfo.SoftphoneMaxLoss);
                                                var res = this.m_ReportingDatabase.AddSoftphoneStats(SoftphoneStats);
                                            }
                                        }
                                        // The buffer is emptied after each flush so the same
                                        // statistics are not linked to a later online action as
                                        // well.
                                        ad.SoftphoneStats.Clear();
                                    }
                                }
                            }

                        }
                        // LastAgentActionId is copied into the contact row by GetBaseContact when
                        // the contact is written, so it points at the most recent positive id seen
                        // here.
                        if (recId > 0)
                        {
                            contact.Parameters.LastAgentActionId = recId;
                        }

                        // A Dialing action is also remembered separately as
                        // LastAgentDialingActionId, using the same row id that was stored as
                        // LastAgentActionId just above.
                        if (recId > 0)
                        {
                            if (contact.CurrentAgentList[agtId].Previous.Value == AgentContactAction.Dialing)
                            {
                                contact.Parameters.LastAgentDialingActionId = recId;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MonitoringLog("Error db Exception :", MonitoringLevel.NormalWithProductionInfo);
                    this.MonitoringLog(ex.ToString(), MonitoringLevel.NormalWithProductionInfo);
                }
            }
        }
        /// <summary>
        /// The base class updates the agent's state list first. After that, Previous holds the
        /// state that has just ended together with its start time, time zone and duration, and that
        /// finished interval is written to the agent-stat and/or agent-state tables.
        /// </summary>
        protected override bool AgentStateChanged(AgentDescription agt)
        {
            bool toReturn =  base.AgentStateChanged(agt);

            if (this.m_CurrentEventId > this.m_LastProcessedEvent)
            {
                try
                {
                    if (this.m_ReportingDatabase != null)
                    {
                        if (this.m_Config.InsertInToAgentStat)
                        {
                            string tmpData = "";
                            // Only a Pause state carries its Data string into the row; every other
                            // state writes an empty string.
                            if (agt.AgentStateList.Previous.Value == AgentStates.Pause)
                                tmpData = agt.AgentStateList.Previous.Data;

                            // State rows carry an empty contact id and team id because they
                            // describe the agent alone. The boolean passed here is true, whereas
                            // the contact-action rows pass false.
                            var toIns = new db_Agent(agt.Parameters.SiteId, agt.Parameters.ServerId, "",
                                agt.AgentStateList.Previous.StartTime, agt.AgentStateList.Previous.TimeZone,
                                agt.Parameters.AgentId, (int)agt.AgentStateList.Previous.Value, 0,
                                (int)agt.AgentStateList.Previous.Duration.TotalSeconds, 0, true, tmpData, "",
                               agt.CurrentEventId);
                            toIns.Extension = agt.Parameters.Extenstion;

                            var recId = this.m_ReportingDatabase.AddAgent(toIns);
                        }

                        // The separate agent-states table receives the same finished interval,
                        // with the same Data rule and the agent's extension.
                        if (this.m_Config.InsertInToAgentStates)
                        {
                            string tmpData = "";
                            if (agt.AgentStateList.Previous.Value == AgentStates.Pause)
                                tmpData = agt.AgentStateList.Previous.Data;

                            var toIns = new db_AgentStates(agt.Parameters.SiteId, agt.Parameters.ServerId,
                                agt.AgentStateList.Previous.StartTime, agt.AgentStateList.Previous.TimeZone,
                                agt.Parameters.AgentId, (int)agt.AgentStateList.Previous.Value,
                                (int)agt.AgentStateList.Previous.Duration.TotalSeconds, tmpData,
                                agt.CurrentEventId);
                            toIns.Extension = agt.Parameters.Extenstion;

                            this.m_ReportingDatabase.AddAgentState(toIns);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MonitoringLog("Error db Exception :", MonitoringLevel.NormalWithProductionInfo);
                    this.MonitoringLog(ex.ToString(), MonitoringLevel.NormalWithProductionInfo);
                }
            }
            return false;
        }
        /// <summary>
        /// Records an agent event as a zero-length row in the agent-stat and/or agent-state tables.
        /// It uses the agent's Current state timing, not a finished interval. The state value comes
        /// from agtState rather than from the agent's own state list, and all duration slots are
        /// zero.
        /// </summary>
        protected override void AgentEventChanged(AgentDescription agt, AgentStates agtState)
        {
            if (this.m_CurrentEventId > this.m_LastProcessedEvent)
            {
                try
                {
                    if (this.m_ReportingDatabase != null)
                    {
                        if (this.m_Config.InsertInToAgentStat)
                        {
                            // No Data string is written for these event rows, not even for pauses.
                            string tmpData = "";

                            var toIns = new db_Agent(agt.Parameters.SiteId, agt.Parameters.ServerId, "",
                                agt.AgentStateList.Current.StartTime, agt.AgentStateList.Current.TimeZone,
                                agt.Parameters.AgentId, (int)agtState, 0, 0, 0, false, tmpData, "",
                               agt.CurrentEventId);
                            toIns.Extension = agt.Parameters.Extenstion;

                            var recId = this.m_ReportingDatabase.AddAgent(toIns);
                        }

                        if (this.m_Config.InsertInToAgentStates)
                        {
                            string tmpData = "";

                            var toIns = new db_AgentStates(agt.Parameters.SiteId, agt.Parameters.ServerId,
                                agt.AgentStateList.Current.StartTime, agt.AgentStateList.Current.TimeZone,
                                agt.Parameters.AgentId, (int)agtState, 0, tmpData, agt.CurrentEventId);
                            toIns.Extension = agt.Parameters.Extenstion;

                            var res = this.m_ReportingDatabase.AddAgentState(toIns);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MonitoringLog("Error db Exception :", MonitoringLevel.NormalWithProductionInfo);
                    this.MonitoringLog(ex.ToString(), MonitoringLevel.NormalWithProductionInfo);
                }
            }
        }
        /// <summary>
        /// Writes the agent's waiting periods that have not yet been saved as Busy agent actions
        /// without a contact id. Each entry is marked as saved so it is written at most once. The
        /// base class updates AgentWaitingList first, so its History already includes the period
        /// that just changed.
        /// </summary>
        protected override void AgentWaitingStateChanged(AgentDescription agt)
        {
            base.AgentWaitingStateChanged(agt);
            if (this.m_CurrentEventId > this.m_LastProcessedEvent)
            {
                if (agt == null)
                    return;

                try
                {
                    if (this.m_ReportingDatabase != null)
                    {
                        if (this.m_Config.InsertInToAgentActions)
                        {
                            // Finds the newest saved entry by scanning History backwards, and
                            // starts from it, because everything before it was handled by an
                            // earlier call. Example: flags saved, saved, unsaved, unsaved give
                            // maxSaved 1, and entries 2 and 3 are written. When nothing is saved
                            // yet, maxSaved stays 0 and the scan starts at the beginning.
                            int maxSaved = 0;
                            for (int i = agt.AgentWaitingList.History.Count - 1; i >= 0; i--)
                            {
                                if (agt.AgentWaitingList.History[i].IsSave)
                                {
                                    maxSaved = i;
                                    break;
                                }
                            }

                            // Trace output of the start index and of each entry considered, sent
                            // to the configured trace listeners; it has no effect on what is
                            // written.
                            System.Diagnostics.Trace.WriteLine(string.Format("max saved :{0}", maxSaved));
                            for (int l = maxSaved; l < agt.AgentWaitingList.History.Count; l++)
                            {
                                System.Diagnostics.Trace.WriteLine(string.Format("save[{0}]: {1} isSaved :{2} saveAllowed : {3}", l, agt.AgentWaitingList.History[l].Value.ToString(), agt.AgentWaitingList.History[l].IsSave.ToString(), agt.AgentWaitingList.History[l].SaveAllowed.ToString()));
                                // The first entry whose SaveAllowed is false ends the pass. It and
                                // all later entries stay unsaved, and a later call reconsiders
                                // them from the newest saved entry.
                                if (agt.AgentWaitingList.History[l].SaveAllowed == false)
                                    break;
                                if (agt.AgentWaitingList.History[l].IsSave == false)
                                {
                                    // WaitingQueue and WaitingApp periods produce no row but are
                                    // still marked saved below, so they are not looked at again on
                                    // the next call.
                                    if (agt.AgentWaitingList.History[l].Value != AgentWaitingAction.WaitingQueue &&
                                        agt.AgentWaitingList.History[l].Value != AgentWaitingAction.WaitingApp)
                                    {
                                        // Each media flag is true when all bits of that waiting
                                        // flag are present in the value: value OR flag equals
                                        // value. Example: a value combining WaitingVoice and
                                        // WaitingChat sets Voice and Chat and leaves Mail false.
                                        var toIns = new db_AgentActions(agt.Parameters.SiteId, agt.Parameters.ServerId, string.Empty,
                                            agt.AgentWaitingList.History[l].StartTime, agt.AgentWaitingList.History[l].TimeZone,
                                            agt.Parameters.AgentId,
                                            (int)AgentContactAction.Busy,
                                            (int)agt.AgentWaitingList.History[l].Duration.TotalSeconds,
                                            string.Empty,
                                            agt.CurrentEventId)
                                        {
                                            Extension = agt.Parameters.Extenstion,
                                            Voice = ((agt.AgentWaitingList.History[l].Value | AgentWaitingAction.WaitingVoice) == agt.AgentWaitingList.History[l].Value),
                                            Chat = ((agt.AgentWaitingList.History[l].Value | AgentWaitingAction.WaitingChat) == agt.AgentWaitingList.History[l].Value),
                                            Mail = ((agt.AgentWaitingList.History[l].Value | AgentWaitingAction.WaitingEMail) == agt.AgentWaitingList.History[l].Value)
                                        };

                                        var recId = this.m_ReportingDatabase.AddAgentAction(toIns);
                                    }
                                    // Marking happens whether or not a row was written. An
                                    // exception from AddAgentAction skips this line and leaves the
                                    // entry to be retried on the next call.
                                    agt.AgentWaitingList.History[l].IsSave = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MonitoringLog("Error db Exception :", MonitoringLevel.NormalWithProductionInfo);
                    this.MonitoringLog(ex.ToString(), MonitoringLevel.NormalWithProductionInfo);
                }
            }
        }
        /// <summary>
        /// Called when the base class has finished a contact. Writing goes through WriteContactToDB
        /// with anyway set to false, so an automated-dialing contact may be held back until dialing
        /// is also finished.
        /// </summary>
        protected override void ContactFinished(ContactDescription contact, DateTime date, TimeSpan timeZone)
        {
            base.ContactFinished(contact, date, timeZone);

            this.WriteContactToDB(contact, false);
        }
        /// <summary>
        /// Writes a finished contact and its chain of related contacts only when HasRelated is
        /// false, and the contact is not automated dialing, or anyway is set, or it was already
        /// marked writable. Otherwise it only sets IsWritable. For automated dialing this forms a
        /// two-step handshake with DialingFinished: whichever of ContactFinished and
        /// DialingFinished arrives first sets IsWritable, and the second one writes.
        /// </summary>
        private void WriteContactToDB(ContactDescription cda, bool anyway)
        {
            if (cda.HasRelated == false && (cda.Parameters.IsAutomatedDialing == false || anyway || cda.IsWritable))
            {
                var cd = cda;
                var contactList = new List<ContactDescription>();
                string contactId = null;
                var maxWeight = -1;
                // Walks RelatedContactId links through m_ContactList, collecting each contact. The
                // walk ends at an empty link or at an id no longer in the list. Along the way it
                // keeps the contact with the highest DialResultWeight as the head.
                while (cd != null)
                {
                    contactList.Add(cd);
                    var weight = DialResultWeight(cd);

                    // Strict comparison: on equal weights the contact met earliest in the chain
                    // stays the head. Starting from -1 makes the first contact the head when its
                    // weight is zero or more.
                    if (weight > maxWeight)
                    {
                        maxWeight = weight;
                        contactId = cd.Parameters.ContactId;
                    }

                    if (!string.IsNullOrEmpty(cd.RelatedContactId))
                    {
                        if (!this.m_ContactList.TryGetValue(cd.RelatedContactId, out cd))
                            cd = null;
                    }
                    else
                    {
                        cd = null;
                    }
                }

                // Second pass: the head's link is cleared and every other contact is pointed at
                // the head. GetBaseContact then stores relation type 7 with the head's id for each
                // non-head contact, so the written rows all refer to one contact instead of
                // forming a chain.
                foreach (var value in contactList)
                {
                    if (value.Parameters.ContactId == contactId)
                        value.RelatedContactId = null;
                    else
                    {
                        value.RelatedContactId = contactId;
                    }

                    // Rows are written only beyond the replay point, but the contact is removed
                    // from the list in both cases, so replayed contacts do not stay in memory.
                    if (this.m_CurrentEventId > this.m_LastProcessedEvent)
                    {
                        this.WriteIfEnded(value);
                    }

                    try
                    {
                        var res = this.ContactList.Remove(value.Parameters.ContactId);
                    }
                    catch (Exception ex)
                    {
                        this.MonitoringLog(string.Format("WriteContactToDB : {0}", ex.ToString()), MonitoringLevel.None);
                    }
                }
            }
            else
                cda.IsWritable = true;
        }

        /// <summary>
        /// Writes and removes one contact without walking its chain. DialingFinished calls this
        /// after it has already set the contact's RelatedContactId.
        /// </summary>
        private void WriteRelatedContactToDB(ContactDescription contact)
        {
            if (this.m_CurrentEventId > this.m_LastProcessedEvent)
            {
                this.WriteIfEnded(contact);
            }

            try
            {
                var res = this.ContactList.Remove(contact.Parameters.ContactId);
            }
            catch (Exception ex)
            {
                this.MonitoringLog(string.Format("WriteContactToDB : {0}", ex.ToString()), MonitoringLevel.None);
            }
        }
        /// <summary>
        /// Ranks a contact for head selection by the integer value of a DialDisconnectionReason
        /// derived from its end state and MappedReason. The ranking follows that enum's numeric
        /// order. ClosedScript, and any end state not listed, keeps the weight of None, as do
        /// MappedReason None and any reason not listed.
        /// </summary>
        private int DialResultWeight(ContactDescription cd)
        {
          DialDisconnectionReason dialDisconnectionReason = DialDisconnectionReason.None;

          switch (ContactEndState(cd)) {
            case ContactState.NotStarted:
            case ContactState.WaitingDialout:
            case ContactState.TerminatedInternal:
            case ContactState.ClosedNoMore:
              switch (cd.Parameters.MappedReason) {
                case MappedReason.None:
                  break;
                case MappedReason.Timeout:
                  dialDisconnectionReason = DialDisconnectionReason.Timeout;
                  break;
                case MappedReason.TooManyCalls:
                  dialDisconnectionReason = DialDisconnectionReason.NetworkCongestion;
                  break;
                case MappedReason.RingbackOrNetworkProblem:
                  dialDisconnectionReason = DialDisconnectionReason.NetworkLineProblem;
                  break;
                case MappedReason.DisconnectProblem:
                  dialDisconnectionReason = DialDisconnectionReason.HungUpInitialTalk;
                  break;
                case MappedReason.Busy:
                  dialDisconnectionReason = DialDisconnectionReason.BusyNumber;
                  break;
                case MappedReason.NumberNotExist:
                  dialDisconnectionReason = DialDisconnectionReason.InvalidNumber;
                  break;
                case MappedReason.AnswerMachineDetected:
                  // An answering-machine result counts as HungUpInitialTalk only while
                  // answering-machine detection is still running for the contact; otherwise it
                  // keeps the weight of None.
                  if (cd.IsInAnswerMachineDetection)
                    dialDisconnectionReason = DialDisconnectionReason.HungUpInitialTalk;
                  break;
              }
              break;
            case ContactState.CostControlCancelled:
              dialDisconnectionReason = DialDisconnectionReason.CancelledRuleBasedDialing;
              break;
            // TerminatedRemote and TerminatedOutbound share the CancelledRuleBasedDialing weight
            // with CostControlCancelled, so a cost-control cancellation and a terminated contact
            // tie, and the earlier one in the chain wins.
            case ContactState.QRestrictionWait:
              dialDisconnectionReason = DialDisconnectionReason.QandTimeViolation;
              break;
            case ContactState.TerminatedRemote:
            case ContactState.TerminatedOutbound:
              dialDisconnectionReason = DialDisconnectionReason.CancelledRuleBasedDialing;
              break;
            case ContactState.ClosedScript:
              break;
          }
          return (int) dialDisconnectionReason;
        }
        /// <summary>
        /// After the base class handles the end of dialing, an automated-dialing contact gets its
        /// RelatedContactId from the event. A link to itself is stored as null so the contact is
        /// not treated as related to itself. The IsWritable handshake with WriteContactToDB then
        /// decides whether to write now or wait for ContactFinished. An unknown contact id is only
        /// logged.
        /// </summary>
        protected override void DialingFinished(DialingFinished info)
        {
            base.DialingFinished(info);

            if (this.m_ContactList.TryGetValue(info.ContactId, out ContactDescription  ad))
            {
                if (ad.Parameters.IsAutomatedDialing)
                {
                    if (info.ContactId == info.RelatedContactId)
                        ad.RelatedContactId = null;
                    else
                        ad.RelatedContactId = info.RelatedContactId;

                    if (ad.IsWritable)
                        this.WriteRelatedContactToDB(ad);
                    else
                        ad.IsWritable = true;
                }
            }
            else
            {
                this.MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Normal);
            }
        }

        /// <summary>
        /// Removes the agent entry by id; an id that is not present leaves the list unchanged.
        /// </summary>
        protected override void DeleteAgent(string agentId)
        {
            bool res = this.m_AgentList.Remove(agentId);
        }
        protected override bool AgentClientRoles(AgentClientRoles info)
        {
            return base.AgentClientRoles(info);
        }
        /// <summary>
        /// Moves an agent's active contact: every contact currently active for the agent is closed
        /// with a ContactRemoved action and set inactive at the event time, then the named contact,
        /// if any, is set active. Agents that are logged out or not logged in are ignored.
        /// </summary>
        protected override void AgentActiveContact(AgentActiveContact info)
        {
            
            if (this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription ad))
            {
                if (ad.AgentStateList.Current.Value == AgentStates.LoggedOut ||
                    ad.AgentStateList.Current.Value == AgentStates.NotLoggedIn)
                    return;
                // ToList copies the contacts first, so the loop enumerates a snapshot and changes
                // made by ContactRemovedFromAgent to CurrentContacts do not break the enumeration.
                ad.CurrentContacts.Values.ToList().ForEach(pair =>
                {
                    if (pair.GetActive(info.AgentId))
                        ContactRemovedFromAgent(ad, pair, info.TimezoneOffset, info.UTCDateTime);
                    pair.SetInactive(info.AgentId, info.UTCDateTime);
                });
                // An empty contact id means the agent now has no active contact, so only the
                // deactivation above takes place.
                if (!string.IsNullOrEmpty(info.ContactId))
                {
                    ContactDescription cda = null;
                    if (this.m_ContactList.TryGetValue(info.ContactId, out cda) && cda != null)
                        cda.SetActive(info.AgentId, info.UTCDateTime);
                    else
                        this.MonitoringLog(string.Format("ERROR: Agent {0}. Contact {1} not found", info.ContactId, ad.Parameters.AgentId), MonitoringLevel.Normal);
                }
            }
            else
            {
                this.MonitoringLog(this.m_MessageList.Message(21200), MonitoringLevel.Normal);
            }
        }
        /// <summary>
        /// Writes a ContactRemoved action covering the time this agent was active on the contact,
        /// then flushes the agent's buffered softphone statistics linked to LastOnlineAction.
        /// Nothing is written during replay or without a database, but the base class still
        /// processes the event.
        /// </summary>
        protected override void ContactRemovedFromAgent(AgentDescription agent, ContactDescription contactDescription, TimeSpan timeZoneOffset, DateTime eventTime)
        {
            base.ContactRemovedFromAgent(agent, contactDescription, timeZoneOffset, eventTime);

            if (this.m_CurrentEventId <= this.m_LastProcessedEvent || this.m_ReportingDatabase == null)
                return;

            string teamId = string.Empty;
            ContactAgentActionList teamIdList = null;

            // The team id comes from the agent's current entry on the contact, otherwise from the
            // first matching entry in the contact's agent history, otherwise it stays empty.
            if (contactDescription.CurrentAgentList.ContainsKey(agent.Parameters.AgentId))
                teamId = contactDescription.CurrentAgentList[agent.Parameters.AgentId].TeamId;
            else if ((teamIdList = contactDescription.HistoryAgentList.FirstOrDefault(entry => entry.AgentId == agent.Parameters.AgentId)) != null)
                teamId = teamIdList.TeamId;

            // The duration rounds the active period to the nearest second: 12,499 ms gives (12,499
            // + 500) / 1000 = 12.999, cast to 12, and 12,500 ms gives 13. The event id written is
            // the larger of the contact's and the agent's ids.
            var toIns = new db_AgentActions(contactDescription.Parameters.SiteId, contactDescription.Parameters.ServerId,
                contactDescription.Parameters.ContactId,
                contactDescription.GetActiveStartTime(agent.Parameters.AgentId), timeZoneOffset, agent.Parameters.AgentId,
                (int)AgentContactAction.ContactRemoved,
                ((int)((eventTime.Subtract(contactDescription.GetActiveStartTime(agent.Parameters.AgentId)).TotalMilliseconds + 500) / 1000)),
                teamId,
                contactDescription.CurrentEventId > agent.CurrentEventId ? contactDescription.CurrentEventId : agent.CurrentEventId)
            {
                Extension = agent.Parameters.Extenstion,
                Voice = contactDescription.Parameters.ContactType == MediaType.Voice,
                Chat = contactDescription.Parameters.ContactType == MediaType.ChatMessaging,
                Mail = contactDescription.Parameters.ContactType == MediaType.Email
            };
            var recId = this.m_ReportingDatabase.AddAgentAction(toIns);
            // These statistics are tied to the agent's last voice OnLine row, not to the
            // ContactRemoved row just written. Statistics with no positive average bit rate are
            // dropped when the buffer is cleared.
            if (agent.SoftphoneStats.Count > 0)
            {
                foreach (var statInfo in agent.SoftphoneStats)
                {
                    if (statInfo.SoftphoneAvgInputBitRate > 0 ||
                        statInfo.SoftphoneAvgOutputBitRate > 0)
                    {
                        var SoftphoneStats = new db_SoftphoneStats(
                            contactDescription.Parameters.SiteId,
                            contactDescription.Parameters.ServerId,
                            contactDescription.Parameters.ContactId,
                            statInfo.UTCDateTime,
                            statInfo.TimezoneOffset,
                            statInfo.AgentId,
                            agent.LastOnlineAction,
                            statInfo.SoftphoneSessionId,
                            statInfo.SoftphoneQualityLevel,
                            statInfo.SoftphoneAvgInputBitRate,
                            statInfo.SoftphoneAvgOutputBitRate,
                            statInfo.SoftphoneAvgJitter,
                            statInfo.SoftphoneAvgLoss,
                            statInfo.SoftphoneMaxJitter,
                            statInfo.SoftphoneMaxLoss);
                        var res = this.m_ReportingDatabase.AddSoftphoneStats(SoftphoneStats);
                    }
                }
                agent.SoftphoneStats.Clear();
            }
        }

        /// <summary>
        /// Only the base class reacts to the pause code; the agent lookup here has no further
        /// effect.
        /// </summary>
        protected override void AgentSetPauseCodeId(AgentSetPauseCodeId info)
        {
            base.AgentSetPauseCodeId(info);
            bool res = this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription ad);
        }
        /// <summary>
        /// Updates one named property of an already written contact row with the event's value.
        /// There is no replay check here, so this update also runs for events at or below
        /// m_LastProcessedEvent.
        /// </summary>
        protected override void ContactExtraData(ContactExtraData info)
        {
            base.ContactExtraData(info);

            int res = this.m_ReportingDatabase.UpdateContact(info.ContactExternalType, info.ContactId, info.PropertyName, info.PropertyValue);
        }
        /// <summary>
        /// Writes log events only when WriteLogEvents is enabled and the event lies beyond the
        /// replay point. StateMachineReset also routes through this method, so its records follow
        /// the same two conditions.
        /// </summary>
        protected override void LogEvent(LogEvent info)
        {
            base.LogEvent(info);
            if (this.m_Config.WriteLogEvents && this.m_CurrentEventId > this.m_LastProcessedEvent)
            {
                var toIns = new db_LogEvent(info.UTCDateTime, info.TimezoneOffset, info.UserId, info.Id, info.Category,
                    info.Type, info.Message);
                this.m_ReportingDatabase.AddLogEvent(toIns); ;
            }
        }
        /// <summary>
        /// Recording events are written only above the saved position, so a replay does not write
        /// them twice.
        /// </summary>
        protected override void RecordingEvent(RecordingEvent info)
        {
            base.RecordingEvent(info);
            if (this.m_CurrentEventId <= this.m_LastProcessedEvent)
                return;
            var toIns = new db_RecordingEvent(info.UTCDateTime, info.TimezoneOffset, info.UserId, info.ContactId, info.RecordingId, info.Type);
            var recId = this.m_ReportingDatabase.AddRecordingEvent(toIns);
        }
        /// <summary>
        /// Starts a transcription row with status 0 and all result fields null;
        /// TranscriptionFailedEvent and TranscriptionCompletedEvent later update that row by the
        /// same transcription id.
        /// </summary>
        protected override void TranscriptionStartedEvent(TranscriptionStartedEvent info)
        {
            base.TranscriptionStartedEvent(info);
            if (this.m_CurrentEventId > this.m_LastProcessedEvent)
            {
                var toIns = new db_Transcription(info.UTCDateTime, info.TimezoneOffset, info.Id, info.Requestor, info.ContactId, info.RecordingId, info.RuleSet, 0, null, null, null, null, null, null, null);
                this.m_ReportingDatabase.AddTranscription(toIns);
            }
        }
        /// <summary>
        /// Sets status -1 with the failure message on the row with this id. Like the completed
        /// handler, it runs without the replay check.
        /// </summary>
        protected override void TranscriptionFailedEvent(TranscriptionFailedEvent info)
        {
            base.TranscriptionFailedEvent(info);
            var res = this.m_ReportingDatabase.UpdateTranscriptionError(info.UTCDateTime, info.Id, -1, info.Message);
        }
        /// <summary>
        /// Sets status 1 and stores the transcription text, details, score, follow-up, summary and
        /// tags on the row with this id.
        /// </summary>
        protected override void TranscriptionCompletedEvent(TranscriptionCompletedEvent info)
        {
            base.TranscriptionCompletedEvent(info);
            var res = this.m_ReportingDatabase.UpdateTranscription(info.UTCDateTime, info.Id, 1, info.Transcription, info.TranscriptionDetails, info.TranscriptionScore, info.TranscriptionFollowUp, info.TranscriptionSummary, info.TranscriptionTags);
        }

        /// <summary>
        /// Writes the full record of one contact. The contact row comes first, chosen by media
        /// type, and GetBaseContact also sets Parameters.ContactExternalType, which every child
        /// write below uses. A media type with no case here, or a contact insert that returns
        /// false, stops the method before any child record is written.
        /// </summary>
        internal void WriteIfEnded(ContactDescription cda)
        {
            var flag = false;
            switch (cda.Parameters.ContactType) {
              case MediaType.Voice:
                flag = this.GetVoiceContact(cda);
                break;
              case MediaType.Email:
                flag = this.GetEMailContact(cda);
                break;
              case MediaType.ChatMessaging:
                flag = this.GetChatContact(cda);
                break;
            }
            if (!flag)
                return;

            // Queue entries already saved are updated and new ones inserted. A result of zero or
            // more marks the entry as saved and stores the returned identity, so a later call
            // updates rather than inserts again.
            foreach (var item in cda.HistoryQueueList)
            {
                var toIns = item;
                int res = -1;
                if (toIns.sysIsSaved)
                {
                    res = this.m_ReportingDatabase.UpdateQueue(this.GetQueue(toIns, cda.Parameters.ContactId), cda.Parameters.ContactExternalType);
                }
                else
                {
                    res = this.m_ReportingDatabase.NewQueue(this.GetQueue(toIns, cda.Parameters.ContactId), cda.Parameters.ContactExternalType);
                }

                if (res >= 0)
                {
                    toIns.sysIsSaved = true;
                    toIns.sysIdentity = res;
                }
            }

           
                // Topics are added as they stand. Qualification topics are skipped when
                // SaveQualificationInTopicOnlyLastOne is set, because in that mode the single
                // topic built below stands in for them.
                foreach(var topicItem in cda.TopicList.Values)
                {
                    int res = -1;

                    if (topicItem.IsContactQualification)
                    {
                        if (this.m_Config.SaveQualificationInTopicOnlyLastOne == false)
                        {
                            res = this.m_ReportingDatabase.AddTopic(topicItem, cda.Parameters.ContactExternalType);
                        }
                    }
                    else
                    {
                        res = this.m_ReportingDatabase.AddTopic(topicItem,cda.Parameters.ContactExternalType);
                    }

                    if (res >= 0)
                    {
                        topicItem.sysIsSaved = true;
                        topicItem.sysIdentity = res;
                    }
                }
                
            
            // In last-only mode a qualified contact gets one topic built from its final
            // qualification, with the qualification id stored in Comment. The topic text is the
            // memo when UseMemoAsTopic is set and the memo is not empty; otherwise it is the
            // description the admin access returns for the qualification id. If no qualification
            // is found, Topic stays unset.
            if(cda.IsQualified && this.m_Config.SaveQualificationInTopicOnlyLastOne)
            {
                var topicDatatype = new TopicDataType();

                
                    topicDatatype.Argued = cda.ContactQualification.Argued;
                    topicDatatype.IsContactQualification = true;
                    topicDatatype.Positive = cda.ContactQualification.Positive;
                    topicDatatype.Comment = cda.ContactQualification.ContactQualificationId;
                if(this.m_Config.UseMemoAsTopic)
                {
                    if (!string.IsNullOrEmpty(cda.Parameters.Memo))
                    {
                        topicDatatype.Topic = cda.Parameters.Memo;
                    }
                    else
                    {
                        var quali = this.m_AdminAccess.GetQualification(cda.ContactQualification.ContactQualificationId);
                        if (quali != null)
                            topicDatatype.Topic = quali.Description;
                    }
                }
                else
                {
                    var quali = this.m_AdminAccess.GetQualification(cda.ContactQualification.ContactQualificationId);
                    if (quali != null)
                        topicDatatype.Topic = quali.Description;
                }

                var toIns = new db_Topic(cda.Parameters.ContactId,topicDatatype,(int)cda.ContactQualification.OriginatorType,cda.ContactQualification.OriginatorId);
                int res = this.m_ReportingDatabase.AddTopic(toIns,cda.Parameters.ContactExternalType);
            }

            // Each IVR visit is inserted, and the identity returned by AddIvr becomes the IvrId of
            // that visit's info rows. Those info rows are written only when Config.SaveIvrInfo is
            // set.
            foreach (var item in cda.HistoryIvrList)
            {
                var res = this.m_ReportingDatabase.AddIvr(this.GetIvr(item, cda.Parameters.ContactId), cda.Parameters.ContactExternalType);
                if (res >= 0)
                {
                    item.sysIsSaved = true;
                    item.sysIdentity = res;
                }

                if (Config.SaveIvrInfo)
                {
                    foreach (var ivritem in item.IvrInfoList.History)
                    {
                        var res2 = this.m_ReportingDatabase.AddIvrInfo(this.GetIvrInfo(res, ivritem), cda.Parameters.ContactExternalType);
                    }
                }
            }

            // Overflow items are marked saved only when AddOverflow reports success.
            foreach (var item in cda.OverflowList)
            {
              if(this.m_ReportingDatabase.AddOverflow(item))
                item.sysIsSaved = true;
            }

            // The memo is stored in its own user-data row keyed by contact id; GetBaseContact
            // always sets the contact row's Memo to an empty string.
            if (!string.IsNullOrEmpty(cda.Parameters.Memo))
            {
              var db_ContactUserData = new db_ContactUserData();
              db_ContactUserData.Id = cda.Parameters.ContactId;
              db_ContactUserData.Memo = cda.Parameters.Memo;
              this.m_ReportingDatabase.AddContactUserData(db_ContactUserData);
            }

            // Consult and reconnect items are converted by GetConsult and GetReconnect and marked
            // saved only when the insert reports success.
            foreach (var consult in cda.HistoryConsultList) {
              if (this.m_ReportingDatabase.AddConsult(this.GetConsult(cda.Parameters.ContactId, consult), cda.Parameters.ContactExternalType))
        consult.IsSaved = true;
                }

                foreach (var reconnect in cda.HistoryReconnectList)
                {
                    if (this.m_ReportingDatabase.AddReconnect(this.GetReconnect(cda.Parameters.ContactId, reconnect), cda.Parameters.ContactExternalType))
                        reconnect.IsSaved = true;
                }
            }

        /// <summary>
        /// Fills the shared contact fields, adds the voice-only fields and inserts the row. The
        /// cast succeeds because GetBaseContact returns the object it was given. The boolean result
        /// decides whether WriteIfEnded goes on to the child records.
        /// </summary>
        internal bool GetVoiceContact(ContactDescription cda) {
            var toIns = new db_VoiceContact();
            toIns = (db_VoiceContact)this.GetBaseContact(cda, toIns);
            toIns.DialingModeId = (int)cda.Parameters.DialingMode;
            toIns.LockedDialing = cda.Parameters.LockedDialing;
            toIns.DialReasonId = cda.Parameters.DialReason;
            toIns.Uui = cda.Parameters.UUI;
            toIns.DisconnectPartyId = (int)cda.Parameters.DisconnectParty;
            toIns.LastEventId = cda.CurrentEventId;

            return this.m_ReportingDatabase.NewVoiceContact(toIns, (ContactExternalTypes)toIns.ContactTypeId);
        }

        /// <summary>
        /// Email contacts add nothing to the shared fields; the insert uses the contact type id
        /// that GetBaseContact computed.
        /// </summary>
        internal bool GetEMailContact(ContactDescription cda) {
            var toIns = new db_EMailContact();
            toIns = (db_EMailContact)this.GetBaseContact(cda, toIns);

            return this.m_ReportingDatabase.NewEMailContact(toIns, (ContactExternalTypes)toIns.ContactTypeId);
        }

        /// <summary>
        /// Chat rows add UUI, message counts in both directions and the disconnecting party to the
        /// shared fields.
        /// </summary>
        internal bool GetChatContact(ContactDescription cda) {
            var toIns = new db_ChatContact();
            toIns = (db_ChatContact)this.GetBaseContact(cda, toIns);
            toIns.Uui = cda.Parameters.UUI;
            toIns.MsgReceived = cda.ContactMsgReceived;
            toIns.MsgSend = cda.ContactMsgSend;
            toIns.DisconnectPartyId = (int)cda.Parameters.DisconnectParty;

            return this.m_ReportingDatabase.NewChatContact(toIns, (ContactExternalTypes)toIns.ContactTypeId);
        }

        /// <summary>
        /// Copies identity, timing, recording, dialer, qualification and relation data from the
        /// contact into the row it is given. It derives a numeric contact type id and state id from
        /// media type, direction and end state, and returns the same object. It also writes the
        /// computed type back into the contact, which WriteIfEnded's later child writes depend on.
        /// </summary>
        internal db_Contact GetBaseContact(ContactDescription cda, db_Contact baseContact) {
            baseContact.ServerId = cda.Parameters.ServerId;
            baseContact.SiteId = cda.Parameters.SiteId;
            baseContact.Id = cda.Parameters.ContactId;
            baseContact.ThreadId = cda.Parameters.ThreadId;
            baseContact.Originator = cda.Parameters.Originator;
            baseContact.Destination = cda.Parameters.Destination;
            baseContact.AssData = cda.Parameters.AssData;
            // TotalTimeContact is truncated to whole seconds by the cast, while the
            // Convert.ToInt32 fields below round to the nearest integer, with halves going to the
            // even value: 1.5 becomes 2 and 2.5 becomes 2.
            baseContact.Duration = (int)cda.TimeTotalContact.TotalSeconds;
            baseContact.ActivityId = cda.Parameters.ActivityId;
            baseContact.LastRecordingSuffix = cda.Parameters.LastRecordingSuffix;
            baseContact.LastResourceId = cda.Parameters.LastResourceId;
            baseContact.RecordingForbidden = cda.Parameters.RecordingForbidden;
            // TrimStart removes every leading dollar sign, so "$$abc" is stored as "abc"; ids
            // without one are copied unchanged.
            if (cda.Parameters.ContactListId.StartsWith("$"))
                baseContact.ContactListId = cda.Parameters.ContactListId.TrimStart('$');
            else
                baseContact.ContactListId = cda.Parameters.ContactListId;

            baseContact.RecordingMarker = cda.RecordingMarker;
            // Setup and communication durations are stored in milliseconds, while the IVR, queue,
            // online, wrap-up, on-hold, active and preview times below are in seconds. The
            // Calculate...UseContact settings choose how each of those times is computed.
            baseContact.SetupDuration = Convert.ToInt32(cda.SetupDuration.TotalMilliseconds);
            baseContact.ComDuration = Convert.ToInt32(cda.ComDuration.TotalMilliseconds);
            baseContact.IvrTime = Convert.ToInt32(cda.GetTimeIvr(this.m_Config.CalculateIvrTimeUseContact).TotalSeconds);
            baseContact.QueueTime = Convert.ToInt32(cda.GetTimeQueue(this.m_Config.CalculateQueueTimeUseContact).TotalSeconds);
            baseContact.OnlineTime = Convert.ToInt32(cda.GetTimeOnline(this.m_Config.CalculateOnlineTimeUseContact).TotalSeconds);
            baseContact.WrapUpTime = Convert.ToInt32(cda.GetTimeWrapup(this.m_Config.CalculateWrapUpTimeUseContact).TotalSeconds);
            baseContact.OnHoldTime = Convert.ToInt32(cda.GetTimeOnHold(this.m_Config.CalculateOnHoldTimeUseContact).TotalSeconds);
            baseContact.ActiveTime = Convert.ToInt32(cda.TimeActive.TotalSeconds);
            baseContact.PreviewTime = Convert.ToInt32(cda.GetTimePreview(this.m_Config.CalculatePreviewTimeUseContact).TotalSeconds);
            baseContact.EndReason = cda.Parameters.DisconnectReasons;
            baseContact.LastAgentActionId = cda.Parameters.LastAgentActionId;
            baseContact.Memo = "";

            baseContact.RecordingId = cda.Parameters.RecordingId;

            // Dialer fields are copied inside a try, so an exception here is logged and the rest
            // of the row is still built. DialerActionTime is kept only when the trigger name
            // equals "time", ignoring case.
            try
            {
              baseContact.DialerAction = cda.Parameters.DialerAction;
              baseContact.DialerActivityChange = cda.Parameters.DialerActionActivityChange;
                if (!string.IsNullOrEmpty(cda.Parameters.DialerActionTriggerName))
                  if (cda.Parameters.DialerActionTriggerName.ToLower() == "time")
                    baseContact.DialerActionTime = cda.Parameters.DialerActionTime;
            }
            catch (Exception ex)
            {
                this.MonitoringLog("GetBaseContact : " + ex.ToString(), MonitoringLevel.NormalWithProductionInfo);
            }

            // The qualification is written twice, into the current fields and into the Orig...
            // fields, so both start out equal for a qualified contact.
            if (cda.IsQualified) {
              baseContact.Argued = cda.ContactQualification.Argued;
              baseContact.Positive = cda.ContactQualification.Positive;
              baseContact.ContactQualificationId = cda.ContactQualification.ContactQualificationId;
              baseContact.QualOriginatorId = cda.ContactQualification.OriginatorId;
              baseContact.QualOriginatorTypeId = (int)cda.ContactQualification.OriginatorType;
              baseContact.OrigContactQualificationId = cda.ContactQualification.ContactQualificationId;
              baseContact.OrigQualOriginatorId = cda.ContactQualification.OriginatorId;
              baseContact.OrigQualOriginatorTypeId = (int)cda.ContactQualification.OriginatorType;
            }
            baseContact.CustomerId = cda.Parameters.CustomerId;
            baseContact.ScreenRecording = cda.Parameters.ScreenRecording;

            baseContact.CampaignId = cda.Parameters.CampaignId;
            // The start time comes from the first entry of the contact's state history, or from
            // the current state when there is no history. The time zone is stored in minutes, so
            // an offset of +01:30 becomes 90.
            if (cda.ContactStateList.History.Count > 0) {
                baseContact.DateTimeValue = cda.ContactStateList.History[0].StartTime;
                baseContact.DateTimeString = cda.ContactStateList.History[0].StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                baseContact.TimeZone = (int)cda.ContactStateList.History[0].TimeZone.TotalMinutes;
            }
            else {
                baseContact.DateTimeValue = cda.ContactStateList.Current.StartTime;
                baseContact.DateTimeString = cda.ContactStateList.Current.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                baseContact.TimeZone = (int)cda.ContactStateList.Current.TimeZone.TotalMinutes;
            }

            // The end state drives the type id and state id chosen below, and DialResultWeight
            // reads it in the same way when picking the head of a related chain.
            ContactState contactState = this.ContactEndState(cda);

            // Media type and direction pick the contact type id, and the end state picks the state
            // id. For incoming contacts, unknown end states fall back to 2; for outgoing contacts
            // they fall back to 0. When the direction is Other or unrecognised, only the type id
            // is set here, to 0, except for chat, where Other uses the Unknown type.
            switch (cda.Parameters.ContactType)
            {
                case MediaType.Other:
                    {
                        baseContact.ContactTypeId = 0;
                        break;
                    }
                case MediaType.Voice:
                    switch (cda.Parameters.ContactDirection)
                    {
                        case ContactDirection.Other:
                            {
                                baseContact.ContactTypeId = 0;
                                break;
                            }
                        case ContactDirection.Incoming:
                            {
                                switch (contactState)
                                {
                                    case ContactState.NotStarted:
                                    case ContactState.WaitingDialout:
                                    case ContactState.TerminatedInternal:
                                    case ContactState.ClosedNoMore:
                                        {
                                            baseContact.ContactStateId = 2;
                                            break;
                                        }
                                    case ContactState.ActiveDialout:
                                        {
                                            // An incoming voice contact in ActiveDialout gets
                                            // state id 108 when its EndReason equals 909, and 7
                                            // otherwise.
                                            if (baseContact.EndReason == 909)
                                                baseContact.ContactStateId = 108;
                                            else
                                                baseContact.ContactStateId = 7;
                                            break;
                                        }
                                    case ContactState.CancelPending:
                                        {
                                            baseContact.ContactStateId = 9;
                                            break;
                                        }
                                    case ContactState.QRestrictionWait:
                                        {
                                            baseContact.ContactStateId = 3;
                                            break;
                                        }
                                    case ContactState.TerminatedRemote:
                                    case ContactState.TerminatedOutbound:
                                        {
                                            baseContact.ContactStateId = 5;
                                            break;
                                        }
                                    case ContactState.Queued:
                                        {
                                            baseContact.ContactStateId = 8;
                                            break;
                                        }
                                    case ContactState.ActiveInternal:
                                        {
                                            baseContact.ContactStateId = 1;
                                            break;
                                        }
                                    case ContactState.ClosedScript:
                                        {
                                            baseContact.ContactStateId = 4;
                                            break;
                                        }
                                    default:
                                        {
                                            baseContact.ContactStateId = 2;
                                            break;
                                        }
                                }
                                baseContact.ContactTypeId = 1; break;
                            }
                        case ContactDirection.Outgoing:
                            {
                                baseContact.ContactTypeId = (int)Data.ContactType.OutgoingVoice;
                                switch (contactState)
                                {
                                    case ContactState.NotStarted:
                                    case ContactState.WaitingDialout:
                                    case ContactState.TerminatedInternal:
                                    case ContactState.ClosedNoMore:
                                        {
                                            // An outgoing voice contact that never reached an
                                            // active state is typed as OutgoingPredictive, and its
                                            // state id comes from MappedReason. For an answering
                                            // machine, the answer depends on the order of checks:
                                            // 104 while detection is still running, otherwise 2 if
                                            // dialing has finished, otherwise 106.
                                            baseContact.ContactTypeId = (int)Data.ContactType.OutgoingPredictive;
                                            switch (cda.Parameters.MappedReason)
                                            {
                                                case MappedReason.None:
                                                    {
                                                        baseContact.ContactStateId = 0;
                                                        break;
                                                    }
                                                case MappedReason.Timeout:
                                                    {
                                                        baseContact.ContactStateId = 101;
                                                        break;
                                                    }
                                                case MappedReason.TooManyCalls:
                                                    {
                                                        baseContact.ContactStateId = 102;
                                                        break;
                                                    }
                                                case MappedReason.RingbackOrNetworkProblem:
                                                    {
                                                        baseContact.ContactStateId = 103;
                                                        break;
                                                    }
                                                case MappedReason.DisconnectProblem:
                                                    {
                                                        baseContact.ContactStateId = 104;
                                                        break;
                                                    }
                                                case MappedReason.Busy:
                                                    {
                                                        baseContact.ContactStateId = 105;
                                                        break;
                                                    }
                                                case MappedReason.NumberNotExist:
                                                    {
                                                        baseContact.ContactStateId = 107;
                                                        break;
                                                    }
                                                case MappedReason.AnswerMachineDetected:
                                                    {
                                                        if (cda.IsInAnswerMachineDetection)
                                                            baseContact.ContactStateId = 104;
                                                        else if (cda.IsDialingFinished)
                                                            baseContact.ContactStateId = 2;
                                                        else
                                                            baseContact.ContactStateId = 106;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        baseContact.ContactStateId = 0;
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    // A cost-control cancellation gets state id 11 and is also
                                    // typed as OutgoingPredictive.
                                    case ContactState.CostControlCancelled:
                                        {
                                            baseContact.ContactStateId = 11;
                                            baseContact.ContactTypeId = (int)Data.ContactType.OutgoingPredictive;
                                            break;
                                        }
                                    case ContactState.ActiveDialout:
                                        {
                                            baseContact.ContactStateId = 7;
                                            break;
                                        }
                                    case ContactState.CancelPending:
                                        {
                                            baseContact.ContactStateId = 9;
                                            break;
                                        }
                                    case ContactState.QRestrictionWait:
                                        {
                                            baseContact.ContactStateId = 3;
                                            break;
                                        }
                                    case ContactState.TerminatedRemote:
                                    case ContactState.TerminatedOutbound:
                                        {
                                            // A terminated outgoing call with no communication
                                            // time, dialled in Predictive or PowerMode, is retyped
                                            // as OutgoingPredictive; otherwise it keeps
                                            // OutgoingVoice.
                                            baseContact.ContactStateId = 5;
                                            if(baseContact.ComDuration <=0)
                                            {
                                                if (cda.Parameters.DialingMode == OutboundMode.Predictive || cda.Parameters.DialingMode == OutboundMode.PowerMode)
                                                {
                                                    baseContact.ContactTypeId = (int)Data.ContactType.OutgoingPredictive;
                                                }
                                            }
                                            break;
                                        }
                                    case ContactState.Queued:
                                        {
                                            baseContact.ContactStateId = 8;
                                            break;
                                        }
                                    case ContactState.ActiveInternal:
                                        {
                                            baseContact.ContactStateId = 1;
                                            break;
                                        }
                                    case ContactState.ClosedScript:
                                        {
                                            baseContact.ContactStateId = 4;
                                            break;
                                        }
                                    default:
                                        {
                                            baseContact.ContactStateId = 0;
                                            break;
                                        }
                                }
                                break;
                            }
                        default:
                            {
                                baseContact.ContactTypeId = 0;
                                break;
                            }
                    }
                    break;
                case MediaType.Email:
                    switch (cda.Parameters.ContactDirection)
                    {
                        case ContactDirection.Other:
                            {
                                baseContact.ContactTypeId = 0;
                                break;
                            }
                        case ContactDirection.Incoming:
                            {
                                baseContact.ContactTypeId = (int)Data.ContactType.IncomingEmail;
                                switch (contactState)
                                {
                                    case ContactState.NotStarted:
                                    case ContactState.WaitingDialout:
                                    case ContactState.TerminatedInternal:
                                    case ContactState.ClosedNoMore:
                                        {
                                            baseContact.ContactStateId = 2;
                                            break;
                                        }
                                    case ContactState.ActiveDialout:
                                        {
                                            baseContact.ContactStateId = 7;
                                            break;
                                        }
                                    case ContactState.CancelPending:
                                        {
                                            baseContact.ContactStateId = 9;
                                            break;
                                        }
                                    case ContactState.QRestrictionWait:
                                        {
                                            baseContact.ContactStateId = 3;
                                            break;
                                        }
                                    case ContactState.TerminatedRemote:
                                    case ContactState.TerminatedOutbound:
                                        {
                                            baseContact.ContactStateId = 5;
                                            break;
                                        }
                                    case ContactState.Queued:
                                    // Incoming email is the only branch that handles Parked,
                                    // giving it the same state id 8 as Queued; in the other
                                    // branches Parked falls to the default.
                                    case ContactState.Parked:
                                        {
                                            baseContact.ContactStateId = 8;
                                            break;
                                        }
                                    case ContactState.ActiveInternal:
                                        {
                                            baseContact.ContactStateId = 1;
                                            break;
                                        }
                                    case ContactState.ClosedScript:
                                        {
                                            baseContact.ContactStateId = 4;
                                            break;
                                        }
                                    default:
                                        {
                                            baseContact.ContactStateId = 2;
                                            break;
                                        }
                                }
                                break;
                            }
                        case ContactDirection.Outgoing:
                            {
                                baseContact.ContactTypeId = (int)Data.ContactType.OutgoingEmail;
                                switch (contactState)
                                {
                                    case ContactState.NotStarted:
                                    case ContactState.WaitingDialout:
                                    case ContactState.TerminatedInternal:
                                    case ContactState.ClosedNoMore:
                                        {
                                            switch (cda.Parameters.MappedReason)
                                            {
                                                case MappedReason.None:
                                                    {
                                                        baseContact.ContactStateId = 0;
                                                        break;
                                                    }
                                                case MappedReason.Timeout:
                                                    {
                                                        baseContact.ContactStateId = 101;
                                                        break;
                                                    }
                                                case MappedReason.TooManyCalls:
                                                    {
                                                        baseContact.ContactStateId = 102;
                                                        break;
                                                    }
                                                case MappedReason.RingbackOrNetworkProblem:
                                                    {
                                                        baseContact.ContactStateId = 103;
                                                        break;
                                                    }
                                                case MappedReason.DisconnectProblem:
                                                    {
                                                        baseContact.ContactStateId = 104;
                                                        break;
                                                    }
                                                case MappedReason.Busy:
                                                    {
                                                        baseContact.ContactStateId = 105;
                                                        break;
                                                    }
                                                case MappedReason.NumberNotExist:
                                                    {
                                                        baseContact.ContactStateId = 107;
                                                        break;
                                                    }
                                                // For outgoing email and chat, an answering-machine
                                                // result has no detection check: a finished dialing
                                                // gives 2, otherwise 106.
                                                case MappedReason.AnswerMachineDetected:
                                                    {
                                                        if (cda.IsDialingFinished)
                                                            baseContact.ContactStateId = 2;
                                                        else
                                                            baseContact.ContactStateId = 106;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        baseContact.ContactStateId = 0;
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case ContactState.ActiveDialout:
                                        {
                                            baseContact.ContactStateId = 7;
                                            break;
                                        }
                                    case ContactState.CancelPending:
                                        {
                                            baseContact.ContactStateId = 9;
                                            break;
                                        }
                                    case ContactState.QRestrictionWait:
                                        {
                                            baseContact.ContactStateId = 3;
                                            break;
                                        }
                                    case ContactState.TerminatedRemote:
                                    case ContactState.TerminatedOutbound:
                                        {
                                            baseContact.ContactStateId = 5;
                                            break;
                                        }
                                    case ContactState.Queued:
                                        {
                                            baseContact.ContactStateId = 8;
                                            break;
                                        }
                                    case ContactState.ActiveInternal:
                                        {
                                            baseContact.ContactStateId = 1;
                                            break;
                                        }
                                    case ContactState.ClosedScript:
                                        {
                                            baseContact.ContactStateId = 4;
                                            break;
                                        }
                                    default:
                                        {
                                            baseContact.ContactStateId = 0;
                                            break;
                                        }
                                }
                                break;
                            }
                        default:
                            {
                                baseContact.ContactTypeId = 0;
                                break;
                            }
                    }
                    break;
                case MediaType.ChatMessaging:
                    switch (cda.Parameters.ContactDirection)
                    {
                        case ContactDirection.Other:
                            {
                                baseContact.ContactTypeId = (int)Data.ContactType.Unknown;
                                break;
                            }
                        case ContactDirection.Incoming:
                            {
                                baseContact.ContactTypeId = (int)Data.ContactType.IncomingChat;
                                switch (contactState)
                                {
                                    case ContactState.NotStarted:
                                    case ContactState.WaitingDialout:
                                    case ContactState.TerminatedInternal:
                                    case ContactState.ClosedNoMore:
                                        {
                                            baseContact.ContactStateId = 2;
                                            break;
                                        }
                                    case ContactState.ActiveDialout:
                                        {
                                            baseContact.ContactStateId = 7;
                                            break;
                                        }
                                    case ContactState.CancelPending:
                                        {
                                            baseContact.ContactStateId = 9;
                                            break;
                                        }
                                    case ContactState.QRestrictionWait:
                                        {
                                            baseContact.ContactStateId = 3;
                                            break;
                                        }
                                    case ContactState.TerminatedRemote:
                                    case ContactState.TerminatedOutbound:
                                        {
                                            baseContact.ContactStateId = 5;
                                            break;
                                        }
                                    case ContactState.Queued:
                                        {
                                            baseContact.ContactStateId = 8;
                                            break;
                                        }
                                    case ContactState.ActiveInternal:
                                        {
                                            baseContact.ContactStateId = 1;
                                            break;
                                        }
                                    case ContactState.ClosedScript:
                                        {
                                            baseContact.ContactStateId = 4;
                                            break;
                                        }
                                    default:
                                        {
                                            baseContact.ContactStateId = 2;
                                            break;
                                        }
                                }
                                break;
                            }
                        case ContactDirection.Outgoing:
                            {
                                baseContact.ContactTypeId = (int)Data.ContactType.OutgoingChat;
                                switch (contactState)
                                {
                                    case ContactState.NotStarted:
                                    case ContactState.WaitingDialout:
                                    case ContactState.TerminatedInternal:
                                    case ContactState.ClosedNoMore:
                                        {
                                            switch (cda.Parameters.MappedReason)
                                            {
                                                case MappedReason.None:
                                                    {
                                                        baseContact.ContactStateId = 0;
                                                        break;
                                                    }
                                                case MappedReason.Timeout:
                                                    {
                                                        baseContact.ContactStateId = 101;
                                                        break;
                                                    }
                                                case MappedReason.TooManyCalls:
                                                    {
                                                        baseContact.ContactStateId = 102;
                                                        break;
                                                    }
                                                case MappedReason.RingbackOrNetworkProblem:
                                                    {
                                                        baseContact.ContactStateId = 103;
                                                        break;
                                                    }
                                                case MappedReason.DisconnectProblem:
                                                    {
                                                        baseContact.ContactStateId = 104;
                                                        break;
                                                    }
                                                case MappedReason.Busy:
                                                    {
                                                        baseContact.ContactStateId = 105;
                                                        break;
                                                    }
                                                case MappedReason.NumberNotExist:
                                                    {
                                                        baseContact.ContactStateId = 107;
                                                        break;
                                                    }
                                                case MappedReason.AnswerMachineDetected:
                                                    {
                                                        if (cda.IsDialingFinished)
                                                            baseContact.ContactStateId = 2;
                                                        else
                                                            baseContact.ContactStateId = 106;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        baseContact.ContactStateId = 0;
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case ContactState.ActiveDialout:
                                        {
                                            baseContact.ContactStateId = 7;
                                            break;
                                        }
                                    case ContactState.CancelPending:
                                        {
                                            baseContact.ContactStateId = 9;
                                            break;
                                        }
                                    case ContactState.QRestrictionWait:
                                        {
                                            baseContact.ContactStateId = 3;
                                            break;
                                        }
                                    case ContactState.TerminatedRemote:
                                    case ContactState.TerminatedOutbound:
                                        {
                                            baseContact.ContactStateId = 5;
                                            break;
                                        }
                                    case ContactState.Queued:
                                        {
                                            baseContact.ContactStateId = 8;
                                            break;
                                        }
                                    case ContactState.ActiveInternal:
                                        {
                                            baseContact.ContactStateId = 1;
                                            break;
                                        }
                                    case ContactState.ClosedScript:
                                        {
                                            baseContact.ContactStateId = 4;
                                            break;
                                        }
                                    default:
                                        {
                                            baseContact.ContactStateId = 0;
                                            break;
                                        }
                                }
                                break;
                            }
                        default:
                            {
                                baseContact.ContactTypeId = 0;
                                break;
                            }
                    }
                    break;
                default:
                    {
                        baseContact.ContactTypeId = 0;
                        break;
                    }
            }

            // Stored on the contact so that the queue, topic, IVR, consult and reconnect writes in
            // WriteIfEnded use the same type as the contact row. This only works because the
            // contact row is built before those writes.
            cda.Parameters.ContactExternalType = (ContactExternalTypes)baseContact.ContactTypeId;
            // Relation fields are set in increasing precedence. A relation from IsRelatedTo is
            // overwritten by a rebooted contact id, with type 6, and that in turn by a
            // related-chain id, with type 7. The originator fields from IsRelatedTo are not
            // cleared by the later two.
            if (cda.IsRelatedTo.IsRelated) {
              baseContact.RelationOriginatorId = cda.IsRelatedTo.OriginatorId;
              baseContact.RelationOriginatorTypeId = (int)cda.IsRelatedTo.OriginatorType;
              baseContact.RelationTypeId = (int)cda.IsRelatedTo.RelationshipType;
              baseContact.RelationContactId = cda.IsRelatedTo.RelationshipId;
            }

            if (!string.IsNullOrEmpty(cda.RebootedContactId))
            {
              baseContact.RelationContactId = cda.RebootedContactId;
              baseContact.RelationTypeId = 6;
            }
            if (!string.IsNullOrEmpty(cda.RelatedContactId))
            {
              baseContact.RelationContactId = cda.RelatedContactId;
              baseContact.RelationTypeId = 7;
            }

            // The keep-recording flag is taken from campaign, activity and qualification and
            // changes the row only when a value comes back.
            var keepRecording = m_AdminAccess.ComputeKeepRecordingFlag(baseContact.CampaignId, baseContact.ActivityId, baseContact.ContactQualificationId);
            if (keepRecording.HasValue)
              baseContact.KeepRecording = keepRecording.Value;

            // SLA is checked only for inbound activities whose SlaMode is above None: the contact
            // respects it when QueueTime is not above SlaTime, so with SlaTime 20 a queue time of
            // 20 passes and 21 fails. Every other contact counts as respecting it.
            var activity = this.m_AdminAccess.GetActivity(baseContact.ActivityId) as InboundActivity;
            baseContact.RespectingSLATime = false;
            if (activity != null && activity.SlaMode > (int)Data.SLAMode.None)
                baseContact.RespectingSLATime = baseContact.QueueTime <= activity.SlaTime;
            else
                baseContact.RespectingSLATime = true;
            return baseContact;
        }

        /// <summary>
        /// Builds a consult row. If copying a field throws, the error is logged and the partly
        /// filled row is still returned and inserted by WriteIfEnded.
        /// </summary>
        internal db_Consult GetConsult(string contactId, ContactConsultItem consult) {
            db_Consult db_Consult = new db_Consult() { ContactId = contactId, };
            try {
                db_Consult.DateTimeValue = consult.DateTimeValue;
                db_Consult.DateTimeString = consult.DateTimeValue.ToString("yyyy-MM-dd HH:mm:ss.fff");
                db_Consult.TimeZone = (int)consult.TimeZone.TotalMinutes;
                db_Consult.Connected = consult.Connected;
                db_Consult.ConsultDuration = consult.ConsultDuration;
                db_Consult.ConferenceDuration = consult.ConferenceDuration;
                db_Consult.Destination = consult.Destination;
                db_Consult.DiallingDuration = consult.DiallingDuration;
                db_Consult.Transfered = consult.Transfered;
                db_Consult.Originator = consult.Originator;
                db_Consult.RecordingId = consult.RecordingId;
                db_Consult.IsForward = consult.IsForward;
                db_Consult.FirstConsultedAgentAction = consult.FirstConsultedAgentAction;
            }
            catch (Exception ex) {
                this.MonitoringLog(ex.ToString(), MonitoringLevel.Normal);
            }
            return db_Consult;
        }
        /// <summary>
        /// Same pattern for reconnects: a partly filled row is returned when copying fails, and the
        /// time zone is converted to whole minutes.
        /// </summary>
        internal db_Reconnect GetReconnect(string contactId, ContactReconnectItem reconnect)
        {
            db_Reconnect db_Reconnect = new db_Reconnect() { ContactId = contactId, };
            try
            {
                db_Reconnect.DateTimeValue = reconnect.DateTimeValue;
                db_Reconnect.DateTimeString = reconnect.DateTimeValue.ToString("yyyy-MM-dd HH:mm:ss.fff");
                db_Reconnect.TimeZone = (int)reconnect.TimeZone.TotalMinutes;
                db_Reconnect.Destination = reconnect.Destination;
                db_Reconnect.Originator = reconnect.Originator;
                db_Reconnect.RecordingId = reconnect.RecordingId;
                db_Reconnect.EndReason = reconnect.EndReason;
                db_Reconnect.LastRecordingSuffix = reconnect.LastRecordingSuffix;
            }
            catch (Exception ex)
            {
                this.MonitoringLog(ex.ToString(), MonitoringLevel.Normal);
            }
            return db_Reconnect;
        }
        /// <summary>
        /// Converts one queue visit, with its duration in truncated seconds and its time zone in
        /// minutes. A copy failure is logged and the partly filled row is returned.
        /// </summary>
        internal db_Queue GetQueue(ContactQueueInformation queue, string contactId)
        {
            db_Queue exIVR = new db_Queue() { ContactId = contactId, };
            try
            {
                exIVR.DateTimeValue = queue.StartDateTime;
                exIVR.DateTimeString = queue.StartDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                exIVR.Duration = (int)queue.Duration.TotalSeconds;
                exIVR.QueueId = queue.Id;
                exIVR.Reason = (int)queue.Reason;
                exIVR.TimeZone = (int)queue.Timezone.TotalMinutes;
                exIVR.Sequence = queue.Sequence;
                exIVR.QueueTypeId = (int)queue.QueueType;
                exIVR.Abandoned = queue.Abandoned;
                exIVR.RespectingSLATime = queue.RespectingSLATime;
                exIVR.MsgReceived = queue.MsgReceived;
                exIVR.MsgSend = queue.MsgSend;
            } catch (Exception ex)
            {
                this.MonitoringLog(ex.ToString(), MonitoringLevel.Normal);
            }

            return exIVR;
        }

        /// <summary>
        /// Converts one IVR visit in the same way; the IvrId set here is the visit's own id, while
        /// the info rows use the database identity returned for this row.
        /// </summary>
        internal db_IVR GetIvr(ContactIvrInformation ivr, string contactId)
        {
            db_IVR exIVR = new db_IVR() { ContactId = contactId, };
            try
            {
                exIVR.IvrTypeId = (int)ivr.IvrType;
                exIVR.DateTimeValue = ivr.StartDateTime;
                exIVR.DateTimeString = ivr.StartDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                exIVR.Duration = (int)ivr.Duration.TotalSeconds;
                exIVR.IvrId = ivr.Id;
                exIVR.TimeZone = (int)ivr.Timezone.TotalMinutes;
                exIVR.EndState = ivr.EndState;
                exIVR.MsgReceived = ivr.MsgReceived;
                exIVR.MsgSend = ivr.MsgSend;
            }
            catch (Exception ex)
            {
                this.MonitoringLog(ex.ToString(), MonitoringLevel.Normal);
            }

            return exIVR;
        }
        /// <summary>
        /// The ivrId parameter is the identity AddIvr returned for the parent IVR row, so info rows
        /// can be joined to it.
        /// </summary>
        internal db_IvrInfo GetIvrInfo(int ivrId, ContactIvrInfoItem ivrItem)
        {
            db_IvrInfo exIVR = new db_IvrInfo() {};
            try
            {
                exIVR.DateTimeValue = ivrItem.StartTime;
                exIVR.DateTimeString = ivrItem.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                exIVR.Duration = (int)ivrItem.Duration.TotalSeconds;
                exIVR.IvrId = ivrId;
                exIVR.Property = ivrItem.Value;
                exIVR.TimeZone = (int)ivrItem.TimeZone.TotalMinutes;
                exIVR.ValueField = ivrItem.ValueField;
            }
            catch (Exception ex)
            {
                this.MonitoringLog(ex.ToString(), MonitoringLevel.Normal);
            }

            return exIVR;
        }

        /// <summary>
        /// The three state file paths are formed by plain concatenation, so File_Path must end with
        /// a separator: with "state/" the result is "state/AgentList.xml", while without it the
        /// result would be "stateAgentList.xml".
        /// </summary>
        internal override string[] GetStateKeys()
        {
            return new string[] { this.m_Config.File_Path + "AgentList.xml", this.m_Config.File_Path + "ContactList.xml", this.m_Config.File_Path + "LastEventId" };
        }
        /// <summary>
        /// Picks the object to export by the part of the path after the last separator, which must
        /// match a name from GetStateFiles exactly.
        /// </summary>
        internal override object GetStateValue(string name)
        {
            // Splitting on both kinds of separator takes the last path segment:
            // "data\\state/ContactList.xml" yields "ContactList.xml". A path with no separator is
            // used whole.
            string[] arr = name.Split(new char[] { '\\', '/' });
            object objToReturn;
            switch (arr[arr.GetUpperBound(0)])
            {
                case "AgentList.xml":
                    objToReturn = this.m_AgentList;
                    break;
                case "ContactList.xml":
                    objToReturn = this.m_ContactList;
                    break;
                case "LastEventId":
                    objToReturn = this.m_LastProcessedEvent;
                    break;
                default:
                    objToReturn = null;
                    this.MonitoringLog(string.Format("ERROR: Unknown file {0}", name) ,MonitoringLevel.Detailed);
                    break;
            }
            return objToReturn;
        }
        /// <summary>
        /// Restores one imported object by its runtime type name. The agent and contact
        /// dictionaries must match the full generic type names exactly. The last event id is
        /// accepted as either a 32-bit or a 64-bit integer and stored as a long, and any other type
        /// is only logged.
        /// </summary>
        internal override void SetStateValue(object value)
        {
            string clas = value.GetType().ToString();
            switch (clas)
            {
                case "System.Collections.Generic.Dictionary`2[System.String,ZalriRex.Statistics.AgentDescription]":
                    this.m_AgentList = (Dictionary<string, AgentDescription>)value;
                    break;
                case "System.Collections.Generic.Dictionary`2[System.String,ZalriRex.Statistics.ContactDescription]":
                    this.m_ContactList = (Dictionary<string, ContactDescription>)value;
                    break;
                case "System.Int32":
                    this.m_LastProcessedEvent = (int)value;
                    break;
                case "System.Int64":
                    this.m_LastProcessedEvent = (long)value;
                    break;
                default:
                    this.MonitoringLog(string.Format("ERROR: Import - Class {0} is unknown", clas), MonitoringLevel.NormalWithProductionInfo);
                    break;
            }
        }

        /// <summary>
        /// Returns the saved event id and also stores it in m_LastProcessedEvent, or returns -1
        /// when the file is missing or cannot be read. The read value must come back as a boxed
        /// long; any other type throws on the cast, is logged in the catch, and gives -1.
        /// </summary>
        internal override long GetStateEventId()
        {
            var lastDoneId = (long)-1;
            if (!File.Exists(this.m_Config.File_Path + "LastEventId"))
                return lastDoneId;

            try
            {
                this.m_LastProcessedEvent = (long)this.ReadFromFile(this.m_Config.File_Path + "LastEventId");
                return m_LastProcessedEvent;
            }
            catch (Exception ex)
            {
                this.MonitoringLog("Error reading file :", MonitoringLevel.NormalWithProductionInfo);
                this.MonitoringLog(ex.ToString(), MonitoringLevel.NormalWithProductionInfo);
            }

            return lastDoneId;
        }
        /// <summary>
        /// Stores the progress value by writing it to LastEventId.new first. File.Replace then
        /// swaps the new file into place and keeps the previous one as LastEventId.old. When there
        /// is no LastEventId yet, the new file is copied instead.
        /// </summary>
        public override void SaveCurrentProgress(object value)
        {
            try
            {
                base.WriteToFile(Convert.ToInt64(value), this.m_Config.File_Path + "LastEventId.new");
                try
                {
                    if (File.Exists(this.m_Config.File_Path + "LastEventId"))
                    {
                        File.Replace(this.m_Config.File_Path + "LastEventId.new", this.m_Config.File_Path + "LastEventId",
                            this.m_Config.File_Path + "LastEventId.old");
                    }
                    else
                    {
                        File.Copy(this.m_Config.File_Path + "LastEventId.new", this.m_Config.File_Path + "LastEventId");
                    }
                }
                catch
                {
                    Thread.Sleep(100);
                    if (File.Exists(this.m_Config.File_Path + "LastEventId"))
                    {
                        File.Replace(this.m_Config.File_Path + "LastEventId.new", this.m_Config.File_Path + "LastEventId",
                            this.m_Config.File_Path + "LastEventId.old");
                    }
                    else
                    {
                        File.Copy(this.m_Config.File_Path + "LastEventId.new", this.m_Config.File_Path + "LastEventId");
                    }
                }
            }
            catch (Exception ex)
            {
                this.MonitoringLog(String.Format("Error saving current progress {0} : {1}", value.ToString(), ex.ToString()), MonitoringLevel.NormalWithProductionInfo);
            }
        }
        /// <summary>
        /// Records the reset as a log event of category StateMachine and type 100. A target, if
        /// given, becomes the message, and the event has no user id. Because it goes through
        /// LogEvent, it is written only when WriteLogEvents is set and the event lies beyond the
        /// replay point.
        /// </summary>
        internal override void StateMachineReset(StateMachineReset info)
        {
            var tmpEvent = new LogEvent();
            tmpEvent.Category = "StateMachine";
            tmpEvent.TimezoneOffset = info.TimezoneOffset;
            if (String.IsNullOrEmpty(info.Target))
            {
                tmpEvent.Id = "StateMachineReset";
            }
            else
            {
                tmpEvent.Id = "StateMachine ResetTarget";
                tmpEvent.Message = info.Target; 
            }
            tmpEvent.Type = 100;
            tmpEvent.ServerId = info.ServerId;
            tmpEvent.SiteId = info.SiteId;
            tmpEvent.UTCDateTime = info.UTCDateTime;
            tmpEvent.UserId = null;
            this.LogEvent(tmpEvent);
        }

        /// <summary>
        /// Buffers final softphone statistics per agent. Intermediate reports and reports without a
        /// session id are ignored. The buffer is written and cleared when a voice OnLine action is
        /// recorded or when a contact is removed from the agent.
        /// </summary>
        protected override void AgentSoftphoneNetworkInfo(AgentSoftphoneNetworkInfo info)
        {
            base.AgentSoftphoneNetworkInfo(info);

            if (info.SoftphoneIntermediate)
                return;

            if (info.SoftphoneSessionId == null || info.SoftphoneSessionId == "")
                return;

            this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription ad);
            if (ad != null)
            {
                // When a debugger is attached and the report carries a zero time zone offset,
                // execution stops here; without a debugger the report is buffered as usual.
                if(info.TimezoneOffset == TimeSpan.FromTicks(0) && System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                ad.SoftphoneStats.Add(info);
            }
        }

        /// <summary>
        /// Answering-machine events only update base state; their effect reaches the database
        /// through IsInAnswerMachineDetection when DialResultWeight and GetBaseContact choose
        /// weights and state ids.
        /// </summary>
        protected override void AnswerMachineInfo(AnswerMachineInfo info)
        {
            base.AnswerMachineInfo(info);
        }

        protected override void AnswerMachineDetectionStart(AnswerMachineDetectionStart info)
        {
            base.AnswerMachineDetectionStart(info);
        }
    }
}
