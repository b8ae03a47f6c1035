using System;
using System.Collections;
using System.Linq;

namespace ZalriRex.Data
{
    /// <summary>
    /// The reporting database the reporting state machine writes, through a datalink chosen by type
    /// name. Each row class has its table (VoiceContacts, EMailContacts, ChatContacts, Agents,
    /// AgentActions, AgentStates, Queues, IVRs, IvrInfos, Consults, Reconnects, Topics, Overflows,
    /// ContactUserData, LogEvent, RecordingEvents, SoftphoneStats, Transcriptions), created with the
    /// database when databaseUpdate is set. Every table has an identity key, RowId, which the Add
    /// methods return (the agent action and IVR ids that other rows refer to). Failures return -1
    /// (false) and leave the datalink's LastException.
    /// </summary>
    public class ReportingDatabase
    {
        private readonly IDatalink m_Datalink;

        private static readonly Type[] s_Rows = { typeof(db_VoiceContact), typeof(db_EMailContact), typeof(db_ChatContact), typeof(db_Agent), typeof(db_AgentActions),
            typeof(db_AgentStates), typeof(db_Queue), typeof(db_IVR), typeof(db_IvrInfo), typeof(db_Consult), typeof(db_Reconnect), typeof(db_Topic), typeof(db_Overflow),
            typeof(db_ContactUserData), typeof(db_LogEvent), typeof(db_RecordingEvent), typeof(db_SoftphoneStats), typeof(db_Transcription) };

        public ReportingDatabase(IDbManagementAddon dbManagementAddon, string dbType, DBConnectionProperties connectionProperties, bool databaseUpdate, string adminDbNameAndPrefix, string campaignsDbNameAndPrefix, string mailsDbNameAndPrefix)
        {
            m_Datalink = DatalinkSchema.Create(dbType, connectionProperties, 0);
            AdminDbNameAndPrefix = adminDbNameAndPrefix;
            CampaignsDbNameAndPrefix = campaignsDbNameAndPrefix;
            MailsDbNameAndPrefix = mailsDbNameAndPrefix;
            if (databaseUpdate)
            {
                DatalinkSchema.CreateDatabase(connectionProperties, dbManagementAddon, DatabasePurpose.CRStatistics);
                foreach (Type row in s_Rows)
                    DatalinkSchema.CreateTable(m_Datalink, row, Table(row), "RowId");
            }
        }

        public string AdminDbNameAndPrefix { get; private set; }
        public string CampaignsDbNameAndPrefix { get; private set; }
        public string MailsDbNameAndPrefix { get; private set; }
        public IDatalink Datalink { get { return m_Datalink; } }

        public bool DebugActive
        {
            get { return m_Datalink.DebugActive; }
            set { m_Datalink.DebugActive = value; }
        }

        public void BeginTransaction() { m_Datalink.BeginTransaction(); }
        public bool CommitTransaction() { return m_Datalink.CommitTransaction(); }
        public void RollbackTransaction() { m_Datalink.RollbackTransaction(); }

        public bool NewVoiceContact(db_VoiceContact contact, ContactExternalTypes type) { return Insert(contact) >= 0; }
        public bool NewEMailContact(db_EMailContact contact, ContactExternalTypes type) { return Insert(contact) >= 0; }
        public bool NewChatContact(db_ChatContact contact, ContactExternalTypes type) { return Insert(contact) >= 0; }
        public bool AddContactUserData(db_ContactUserData userData) { return Insert(userData) >= 0; }
        public int AddAgent(db_Agent agent) { return Insert(agent); }
        public int AddAgentAction(db_AgentActions action) { return Insert(action); }
        public int AddAgentState(db_AgentStates state) { return Insert(state); }
        public int AddSoftphoneStats(db_SoftphoneStats stats) { return Insert(stats); }
        public int NewQueue(db_Queue queue, ContactExternalTypes type) { return Insert(queue); }
        public int AddIvr(db_IVR ivr, ContactExternalTypes type) { return Insert(ivr); }
        public int AddIvrInfo(db_IvrInfo ivrInfo, ContactExternalTypes type) { return Insert(ivrInfo); }
        public bool AddConsult(db_Consult consult, ContactExternalTypes type) { return Insert(consult) >= 0; }
        public bool AddReconnect(db_Reconnect reconnect, ContactExternalTypes type) { return Insert(reconnect) >= 0; }
        public int AddTopic(db_Topic topic, ContactExternalTypes type) { return Insert(topic); }
        public bool AddOverflow(db_Overflow overflow) { return Insert(overflow) >= 0; }
        public int AddLogEvent(db_LogEvent logEvent) { return Insert(logEvent); }
        public int AddRecordingEvent(db_RecordingEvent recordingEvent) { return Insert(recordingEvent); }
        public int AddTranscription(db_Transcription transcription) { return Insert(transcription); }

        /// <summary>A queue row written before: the one of the same contact, queue and start.</summary>
        public int UpdateQueue(db_Queue queue, ContactExternalTypes type)
        {
            ArrayList fields, values;
            DatalinkSchema.Row(queue, "RowId", out fields, out values);
            int count = fields.Count;
            values.Add(queue.ContactId);
            values.Add(queue.QueueId);
            values.Add(queue.DateTimeValue);
            return m_Datalink.Update(fields, values, Table(typeof(db_Queue)), string.Format("[ContactId] = @p{0} AND [QueueId] = @p{1} AND [DateTimeValue] = @p{2}", count, count + 1, count + 2));
        }

        /// <summary>
        /// Sets one column of a contact row written before; the column must be one of the contact
        /// row's, else nothing is changed (-1).
        /// </summary>
        public int UpdateContact(ContactExternalTypes type, string contactId, string propertyName, object propertyValue)
        {
            Type row = type == ContactExternalTypes.EMail_Inbound || type == ContactExternalTypes.EMail_Outbound ? typeof(db_EMailContact)
                : type == ContactExternalTypes.Chat_Inbound || type == ContactExternalTypes.Chat_Outbound ? typeof(db_ChatContact) : typeof(db_VoiceContact);
            if (!DatalinkSchema.Columns(row).Any(p => p.Name == propertyName))
                return -1;
            return m_Datalink.Update(new ArrayList { propertyName }, new ArrayList { propertyValue }, Table(row), "Id", contactId);
        }

        public int UpdateTranscription(DateTime dateTime, string id, int status, string transcription, string details, string score, string followUp, string summary, string tags)
        {
            return m_Datalink.Update(new ArrayList { "UpdateDateTime", "Status", "Transcription", "TranscriptionDetails", "TranscriptionScore", "TranscriptionFollowUp", "TranscriptionSummary", "TranscriptionTags" },
                new ArrayList { dateTime, status, transcription, details, score, followUp, summary, tags }, Table(typeof(db_Transcription)), "Id", id);
        }

        public int UpdateTranscriptionError(DateTime dateTime, string id, int status, string message)
        {
            return m_Datalink.Update(new ArrayList { "UpdateDateTime", "Status", "Message" }, new ArrayList { dateTime, status, message }, Table(typeof(db_Transcription)), "Id", id);
        }

        /// <summary>Inserts a row; its RowId, or -1.</summary>
        private int Insert(object row)
        {
            ArrayList fields, values;
            DatalinkSchema.Row(row, "RowId", out fields, out values);
            return m_Datalink.InsertReturnIdentity(fields, values, Table(row.GetType()));
        }

        /// <summary>The table of a row class: its name without "db_", in the plural.</summary>
        internal static string Table(Type row)
        {
            string name = row.Name.Substring(3);
            // The log events keep the singular: the historical supervision (066) reads [LogEvent].
            return name.EndsWith("s") || name.EndsWith("Data") || row == typeof(db_LogEvent) ? name : name + "s";
        }
    }
}
