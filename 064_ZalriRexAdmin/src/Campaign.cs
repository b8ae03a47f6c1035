/*
 * Defines two admin records that persist as database rows: Campaign, mapped to the Campaigns
 * table, and ClosedAction, mapped to ClosedActions, both derived from AdminObject. The DB
 * attributes give each column's length, collation, nullability and default, and plain properties
 * hold the row values. A Campaign also carries related objects that are not columns. A caller
 * passes arrays of activities, attachments, texts, qualifications and appointment contexts to the
 * internal Set methods, which keep only the entries tied to this campaign by its Id or by a stored
 * reference id. When given another Campaign, Equals compares those related lists item by item,
 * matching on Id, before deferring to the base comparison.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using ZalriRex.Data;

using Belnolia.Client;
using ZalriRex.Admin;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Campaign row whose m_Id is the primary key and the value each SetLinked method matches
    /// against an item's CampaignId.
    /// </summary>
    [DBSerializableAttribute(Description = "Defines the campaigns.", TableName = "Campaigns")]
    [Serializable]
    public class Campaign : AdminObject
    {
        string m_Id;
        string m_SecurityContextId;
        string m_OwnerUserId;
        /// <summary>
        /// Starts true, matching the column's Default "1", so a new campaign counts as active until
        /// it is set otherwise.
        /// </summary>
        bool m_Active = true;
        string m_Description;
        string m_GroupKey;
        string m_SupGroupKey;
        /// <summary>
        /// Has no property setter; it changes only through SetConnectionProperties.
        /// </summary>
        DBConnectionProperties m_Connection;
        XmlDocument m_FieldsConfig;
        XmlDocument m_CustomConfig;
        XmlDocument m_ExternalData;
        XmlDocument m_ScriptDefinition;
        /// <summary>
        /// Resolved object for the id in m_Qualification, filled by SetQualifications rather than
        /// loaded as a column.
        /// </summary>
        Qualification m_QualificationValue;
        bool m_QualificationLinked;
        string m_Qualification;
        string m_ImportExportPlugin;
        /// <summary>
        /// Nullable, so a campaign can leave automatic recording unset, which is distinct from an
        /// explicit false.
        /// </summary>
        bool? m_AutomaticRecording;
        /// <summary>
        /// Raw int kept for the column; ScreenRecording is the enum view over this same field.
        /// </summary>
        int m_ScreenRecordingValue;
        int m_AutomaticTranscriptionBehaviorValue;
        string m_TranscriptionRuleSet;
        string m_AppointmentsContext;
        /// <summary>
        /// Resolved object for the id in m_AppointmentsContext, filled by SetAppointmentsContext.
        /// </summary>
        AppointmentsContext m_AppointmentsContextValue;
        bool m_Advanced;
        string m_ExportFields;

        string m_NumberFormat;

        string m_DatabaseName;
        string m_UserTable;
        string m_SystemTable;
        string m_QuotasTable;
        string m_QuotasTimeRelatedField;
        int m_QuotasGranularity;
        int m_QuotasMinimumDelay;
        int m_QuotasMaximumDelay;
        bool m_QuotasTimeRelatedFieldIsNow;
        string m_WorkflowId;
        string m_GDPRProviderId;
        int m_KeepRecording;

        /// <summary>
        /// The four lists start empty, so Equals can read Count on a freshly built Campaign without
        /// null checks.
        /// </summary>
        List<InboundActivity> m_InboundActivities = new List<InboundActivity>();
        List<OutboundActivity> m_OutboundActivities = new List<OutboundActivity>();
        List<Attachment> m_Attachments = new List<Attachment>();
        List<PredefinedText> m_PredefinedTexts = new List<PredefinedText>();

        string m_PluginId;
		string m_PluginsSettings;

        public Campaign()
            : base()
        {
        }
        /// <summary>
        /// Copies values after base(src). The list and XmlDocument fields are assigned by
        /// reference, so the copy and src share the same list and document instances, and an item
        /// added through one shows in the other.
        /// </summary>
        public Campaign(Campaign src)
            : base(src)
        {
            m_Active = src.m_Active;
            m_PluginsSettings = src.m_PluginsSettings;
            m_SecurityContextId = src.m_SecurityContextId;
            m_OwnerUserId = src.m_OwnerUserId;
            m_AutomaticRecording = src.m_AutomaticRecording;
            m_ScreenRecordingValue = src.m_ScreenRecordingValue;
            m_AutomaticTranscriptionBehaviorValue = src.m_AutomaticTranscriptionBehaviorValue;
            m_TranscriptionRuleSet = src.m_TranscriptionRuleSet;
            m_AppointmentsContext = src.m_AppointmentsContext;
            m_Attachments = src.m_Attachments;
            m_CustomConfig = src.m_CustomConfig;
            m_Description = src.m_Description;
            m_ExternalData = src.m_ExternalData;
            m_FieldsConfig = src.m_FieldsConfig;
            m_GroupKey = src.m_GroupKey;
            m_Id = src.m_Id;
            m_ImportExportPlugin = src.m_ImportExportPlugin;
            m_InboundActivities = src.m_InboundActivities;
            m_OutboundActivities = src.m_OutboundActivities;
            m_PredefinedTexts = src.m_PredefinedTexts;
            m_Qualification = src.m_Qualification;
            m_ScriptDefinition = src.m_ScriptDefinition;
            m_Advanced = src.m_Advanced;
            m_ExportFields = src.m_ExportFields;
            m_NumberFormat = src.m_NumberFormat;
            m_DatabaseName = src.m_DatabaseName;
            m_QuotasGranularity = src.m_QuotasGranularity;
            m_QuotasMaximumDelay = src.m_QuotasMaximumDelay;
            m_QuotasMinimumDelay = src.m_QuotasMinimumDelay;
            m_QuotasTimeRelatedField = src.m_QuotasTimeRelatedField;
            m_QuotasTimeRelatedFieldIsNow = src.m_QuotasTimeRelatedFieldIsNow;
            m_WorkflowId = src.m_WorkflowId;
            m_GDPRProviderId = src.m_GDPRProviderId;
            m_SupGroupKey = src.m_SupGroupKey;
            m_KeepRecording = src.m_KeepRecording;
        }
        /// <summary>
        /// Passes info and context to the base serialization constructor and sets no field of its
        /// own.
        /// </summary>
        public Campaign(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>
        /// Free-text settings column; the class stores it and never parses it.
        /// </summary>
        [DBSerializableField(Length = -1, Description = "Plugins settings.")]
        public string PluginsSettings
        {
            get { return m_PluginsSettings; }
            set { m_PluginsSettings = value; }
        }
        /// <summary>
		/// The activity unique identifier.
		/// </summary>
        [DBPrimaryKeyField()]
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The activity unique identifier.")]
        public string Id
        {
            // Primary key stored as CHAR(32) with the Latin1_General_BIN collation, so database
            // comparisons are exact and case-sensitive, and SQL Server pads shorter values with
            // spaces to 32 characters.
            get { return m_Id; }
            set { m_Id = value; }
        }
        /// <summary>
		/// The id of the security context.
		/// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType = System.Data.SqlDbType.Char, Description = "The id of the security context.")]
        public string SecurityContextId
        {
            get { return m_SecurityContextId; }
            set { m_SecurityContextId = value; }
        }
        /// <summary>
		/// The id of the security context.
		/// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType = System.Data.SqlDbType.Char, Description = "The id of the security context.")]
        public string OwnerUserId
        {
            // Same 32-character, binary-collated id form as Id, with no nullability set in the
            // attribute.
            get { return m_OwnerUserId; }
            set { m_OwnerUserId = value; }
        }
        /// <summary>
		/// Indicates if the activity is still active.
		/// </summary>
        [DBSerializableField(Default = "1", Description = "Indicates if the activity is still active.", Nullable = false)]
        public bool Active
        {
            // The column is NOT NULL with default 1, in line with the field's initial true.
            get { return this.m_Active; }
            set { this.m_Active = value; }
        }
        /// <summary>
        /// Nullable 32-character column, so a campaign may have no number format stored.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The number format to be used on the campaign.")]
        public string NumberFormat
        {
            get { return this.m_NumberFormat; }
            set { this.m_NumberFormat = value; }
        }
        /// <summary>
		/// Indicates if the qualification is a link to another qualification set.
		/// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates if the qualification is a link to another qualification set.", Nullable = true)]
        public bool QualificationLinked
        {
            // Only a flag: SetQualifications resolves m_Qualification the same way whether this is
            // true or false.
            get { return this.m_QualificationLinked; }
            set { this.m_QualificationLinked = value; }
        }

        /// <summary>
		/// Activity description.
		/// </summary>
        [DBSerializableField(Length = 250, Description = "Activity description.")]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        /// <summary>
        /// DatabaseName, UserTable, SystemTable and QuotasTable are strings of up to 250 characters
        /// that this class only holds.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "Database name.")]
        public string DatabaseName
        {
            get { return this.m_DatabaseName; }
            set { this.m_DatabaseName = value; }
        }
        [DBSerializableField(Length = 250, Description = "User table.")]
        public string UserTable
        {
            get { return this.m_UserTable; }
            set { this.m_UserTable = value; }
        }
        [DBSerializableField(Length = 250, Description = "System table.")]
        public string SystemTable
        {
            get { return this.m_SystemTable; }
            set { this.m_SystemTable = value; }
        }

        [DBSerializableField(Length = 250, Description = "Quota table.")]
        public string QuotasTable
        {
            get { return this.m_QuotasTable; }
            set { this.m_QuotasTable = value; }
        }
        /// <summary>
        /// Holds the id of a field used for quota timing, next to QuotasTimeRelatedFieldIsNow,
        /// which is stored separately.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "The id of the quotas time related field.")]
        public string QuotasTimeRelatedField
        {
            get { return this.m_QuotasTimeRelatedField; }
            set { this.m_QuotasTimeRelatedField = value; }
        }
        /// <summary>
        /// Nullable column with default 0. The C# int also starts at 0, so a new object and a
        /// defaulted row agree.
        /// </summary>
        [DBSerializableField(Default = "0", Nullable = true)]
        public int QuotasGranularity
        {
            get { return this.m_QuotasGranularity; }
            set { this.m_QuotasGranularity = value; }
        }
        /// <summary>
        /// Any int is accepted here, and QuotasMaximumDelay is kept as a separate column.
        /// </summary>
        [DBSerializableField(Default = "0", Nullable = true)]
        public int QuotasMinimumDelay
        {
            get { return this.m_QuotasMinimumDelay; }
            set { this.m_QuotasMinimumDelay = value; }
        }

        [DBSerializableField(Nullable = true)]
        public bool QuotasTimeRelatedFieldIsNow
        {
            get { return this.m_QuotasTimeRelatedFieldIsNow; }
            set { this.m_QuotasTimeRelatedFieldIsNow = value; }
        }

        /// <summary>
        /// Nullable 32-character reference id; nothing in this class resolves it to an object.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The campaign workflow identifier.")]
        public string WorkflowId
        {
            get { return this.m_WorkflowId; }
            set { this.m_WorkflowId = value; }
        }
        /// <summary>
        /// Nullable 32-character reference id stored alongside the other provider and workflow ids.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The campaign GDPR provider identifier.")]
        public string GDPRProviderId
        {
            get { return this.m_GDPRProviderId; }
            set { this.m_GDPRProviderId = value; }
        }
        
        [DBSerializableField(Default = "0", Nullable = true)]
        public int QuotasMaximumDelay
        {
            get { return this.m_QuotasMaximumDelay; }
            set { this.m_QuotasMaximumDelay = value; }
        }

        /// <summary>
		/// Activity group key
		/// </summary>
        [DBSerializableField(Length = 100, Description = "Activity group key")]
        public string GroupKey
        {
            // Free-text key of up to 100 characters, copied by the copy constructor together with
            // SupGroupKey.
            get { return m_GroupKey; }
            set { m_GroupKey = value; }
        }

        /// <summary>
		/// The xml document describing the fields configuration for campaign data.
		/// </summary>
        [DBSerializableField(Description = "The xml document describing the fields configuration for campaign data.")]
        public System.Xml.XmlDocument FieldsConfig
        {
            // Raw XML behind DataFieldsConfiguration, so writing either property replaces the same
            // m_FieldsConfig.
            get { return m_FieldsConfig; }
            set { m_FieldsConfig = value; }
        }
        /// <summary>
        /// XML columns such as this one are stored as XmlDocument instances, and the copy
        /// constructor shares them rather than cloning them.
        /// </summary>
        [DBSerializableField(Description = "The xml document describing the custom configuration for campaign data.")]
        public System.Xml.XmlDocument CustomConfig
        {
            get { return m_CustomConfig; }
            set { m_CustomConfig = value; }
        }
        /// <summary>
		/// External data.
		/// </summary>
        [DBSerializableField(Description = "External data.")]
        public System.Xml.XmlDocument ExternalData
        {
            get { return m_ExternalData; }
            set { m_ExternalData = value; }
        }
        [DBSerializableField(Description = "Script definition document")]
        public System.Xml.XmlDocument ScriptDefinition
        {
            get { return m_ScriptDefinition; }
            set { m_ScriptDefinition = value; }
        }
        /// <summary>
        /// Id used by SetQualifications to pick QualificationValue. Changing it later leaves
        /// QualificationValue on the old match until SetQualifications runs again.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The qualification unique identifier.")]
        public string Qualification
        {
            get { return m_Qualification; }
            set { m_Qualification = value; }
        }

        /// <summary>
        /// Id used by SetAppointmentsContext to pick AppointmentsContextValue. A later change is
        /// not reflected there until that method runs again.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The appointments setting context associated to the campaign.")]
        public string AppointmentsContext
        {
            get { return m_AppointmentsContext; }
            set { m_AppointmentsContext = value; }
        }
        /// <summary>
		/// Indicates if all calls are automatically recorded.
		/// </summary>
        [DBSerializableField(Description = "Indicates if all calls are automatically recorded.", Nullable = true)]
        public bool? AutomaticRecording
        {
            // Returns null when no choice is stored; callers must handle three states, not two.
            get { return this.m_AutomaticRecording; }
            set { this.m_AutomaticRecording = value; }
        }
        /// <summary>
		/// Indicates the screen recorder options.
		/// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates the screen recorder options.", Nullable = true)]
        public int ScreenRecordingValue
        {
            // Value written to the column; ScreenRecording reads and writes this same field.
            get { return this.m_ScreenRecordingValue; }
            set { this.m_ScreenRecordingValue = value; }
        }
        /// <summary>
        /// Enum view of m_ScreenRecordingValue with no column of its own. The cast accepts any int,
        /// so a stored number that names no ScreenRecorderMode member comes back as an unnamed enum
        /// value instead of failing.
        /// </summary>
        public ScreenRecorderMode ScreenRecording
        {
            get { return (ScreenRecorderMode)this.m_ScreenRecordingValue; }
            set { this.m_ScreenRecordingValue = (int)value; }
        }
        /// <summary>
		/// Indicates the transcription behavior.
		/// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates the transcription behavior.", Nullable = true)]
        public int AutomaticTranscriptionBehaviorValue
        {
            // Value written to the column; AutomaticTranscriptionBehavior reads and writes this
            // same field.
            get { return this.m_AutomaticTranscriptionBehaviorValue; }
            set { this.m_AutomaticTranscriptionBehaviorValue = value; }
        }
        /// <summary>
        /// Enum view of m_AutomaticTranscriptionBehaviorValue. As with ScreenRecording, the casts
        /// in both directions pass any int through unchanged.
        /// </summary>
        public AutomaticTranscriptionBehavior AutomaticTranscriptionBehavior
        {
            get { return (AutomaticTranscriptionBehavior)this.m_AutomaticTranscriptionBehaviorValue; }
            set { this.m_AutomaticTranscriptionBehaviorValue = (int)value; }
        }
        /// <summary>
		/// The appointments setting context associated to the campaign.
		/// </summary>
        [DBSerializableField(Length = 250, Collate = "Latin1_General_BIN", Nullable = true, Description = "The appointments setting context associated to the campaign.")]
        public string TranscriptionRuleSet
        {
            // Binary-collated string of up to 250 characters, nullable.
            get { return this.m_TranscriptionRuleSet; }
            set { this.m_TranscriptionRuleSet = value; }
        }
        /// <summary>
		/// Import plugin
		/// </summary>
        [DBSerializableField(Length = 250, Description = "Import plugin")]
        public string ImportExportPlugin
        {
            // Name of up to 250 characters that the class stores but does not load or call.
            get { return m_ImportExportPlugin; }
            set { m_ImportExportPlugin = value; }
        }
        /// <summary>
        /// Read-only, so it is set only through SetConnectionProperties, and XmlSerializer skips it
        /// because it has no setter.
        /// </summary>
        public DBConnectionProperties ConnectionProperties
        {
            get { return m_Connection; }
        }
        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing this wrapper; its content still travels
        /// through FieldsConfig.
        /// </summary>
        [XmlIgnore]
        public DataFieldsConfiguration DataFieldsConfiguration
        {
            get
            {
                // With no XML stored, the getter returns null instead of an empty configuration.
                if (m_FieldsConfig == null) return null;
                // Builds a new object on every read, so two reads return two distinct instances.
                return new DataFieldsConfiguration(m_FieldsConfig);
            }
            set
            {
                // Stores value.ToXml(); assigning null clears the stored XML.
                if (value != null) m_FieldsConfig = value.ToXml();
                else m_FieldsConfig = null;
            }
        }
        /// <summary>
        /// Filled by SetAppointmentsContext and ignored by XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public AppointmentsContext AppointmentsContextValue
        {
            get { return m_AppointmentsContextValue; }
            set { m_AppointmentsContextValue = value; }
        }

        /// <summary>
        /// Filled by SetLinkedCampaigns and ignored by XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public List<InboundActivity> InboundActivities
        {
            get { return m_InboundActivities; }
            set { m_InboundActivities = value; }
        }
        /// <summary>
        /// Filled by SetQualifications and ignored by XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public Qualification QualificationValue
        {
            get { return m_QualificationValue; }
            set { m_QualificationValue = value; }
        }
        /// <summary>
        /// Has no XmlIgnore, so XmlSerializer writes the attachments, unlike the two activity
        /// lists.
        /// </summary>
        public List<Attachment> Attachments
        {
            get { return m_Attachments; }
            set { m_Attachments = value; }
        }
        /// <summary>
        /// Also written by XmlSerializer, since it has no XmlIgnore.
        /// </summary>
        public List<PredefinedText> PredefinedTexts
        {
            get { return m_PredefinedTexts; }
            set { m_PredefinedTexts = value; }
        }
        /// <summary>
        /// Filled by SetLinkedOutboundActivities and ignored by XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public List<OutboundActivity> OutboundActivities
        {
            get { return m_OutboundActivities; }
            set { m_OutboundActivities = value; }
        }
        /// <summary>
		/// Indicates if the campaign is advanced.
		/// </summary>
        [DBSerializableField(Default = "1", Description = "Indicates if the campaign is advanced.", Nullable = true)]
        public bool Advanced
        {
            get { return m_Advanced; }
            set { m_Advanced = value; }
        }
        /// <summary>
        /// Text of the fields selected for export; the class does not split or check it.
        /// </summary>
        [DBSerializableField(Length = -1, Description = "Selected fields when exporting.")]
        public string ExportFields
        {
            get { return m_ExportFields; }
            set { m_ExportFields = value; }
        }

        /// <summary>
        /// Replaces InboundActivities with a new list holding, in array order, each activity whose
        /// CampaignId equals this Id. For example, with Id "c1" and CampaignIds c1, c2, c1, it
        /// keeps the first and third. Any caller holding the old list keeps the previous items.
        /// </summary>
        internal void SetLinkedCampaigns(InboundActivity[] links)
        {
            List<InboundActivity> lst = new List<InboundActivity>();
            for (int i = 0; i < links.Length; i++)
            {
                // Equals is called on m_Id, so Id must be set before this runs; an activity with a
                // null CampaignId simply does not match.
                if (this.m_Id.Equals(links[i].CampaignId))
                    lst.Add(links[i]);

            }
            m_InboundActivities = lst;
        }

        /// <summary>
        /// The only writer of m_Connection, exposed through the read-only ConnectionProperties.
        /// </summary>
        internal void SetConnectionProperties(DBConnectionProperties m)
        {
            m_Connection = m;
        }
        /// <summary>
        /// Picks the first context whose Id equals m_AppointmentsContext. When
        /// m_AppointmentsContext is null, none match.
        /// </summary>
        internal void SetAppointmentsContext(AppointmentsContext[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // Equals is called on each item's Id, so an entry with a null Id throws.
                if (values[i].Id.Equals(this.m_AppointmentsContext))
                {
                    this.m_AppointmentsContextValue = values[i];
                    // Stops at the first match. If nothing matches, the previous
                    // AppointmentsContextValue is left in place rather than cleared.
                    return;
                }
            }
        }
        /// <summary>
        /// Same filter as SetLinkedCampaigns, applied to outbound activities; the old list is
        /// replaced by a new one.
        /// </summary>
        internal void SetLinkedOutboundActivities(OutboundActivity[] links)
        {
            List<OutboundActivity> lst = new List<OutboundActivity>();
            for (int i = 0; i < links.Length; i++)
            {
                if (this.m_Id.Equals(links[i].CampaignId))
                    lst.Add(links[i]);

            }
            m_OutboundActivities = lst;
        }
        /// <summary>
        /// Same filter applied to attachments: the items whose CampaignId equals Id are kept, in
        /// array order.
        /// </summary>
        internal void SetLinkedAttachments(Attachment[] links)
        {
            List<Attachment> lst = new List<Attachment>();
            for (int i = 0; i < links.Length; i++)
            {
                if (this.m_Id.Equals(links[i].CampaignId))
                    lst.Add(links[i]);

            }
            m_Attachments = lst;
        }
        /// <summary>
        /// Same filter applied to predefined texts: the items whose CampaignId equals Id are kept,
        /// in array order.
        /// </summary>
        internal void SetLinkedPredefinedTexts(PredefinedText[] links)
        {
            List<PredefinedText> lst = new List<PredefinedText>();
            for (int i = 0; i < links.Length; i++)
            {
                if (this.m_Id.Equals(links[i].CampaignId))
                    lst.Add(links[i]);

            }
            m_PredefinedTexts = lst;
        }
        /// <summary>
        /// Sets QualificationValue from the array entry whose Id equals m_Qualification.
        /// </summary>
        internal void SetQualifications(Qualification[] qualifications)
        {
            // Cleared first, so a null array or no match leaves QualificationValue null rather
            // than stale.
            m_QualificationValue = null;
            // A null array is accepted here, whereas the SetLinked methods index their argument
            // directly.
            if (qualifications == null) return;
            for (int i = 0; i < qualifications.Length; i++)
            {
                if (qualifications[i].Id.Equals(m_Qualification))
                {
                    // Stores the result of DeepCopy on the first match, not the array element
                    // itself.
                    m_QualificationValue = qualifications[i].DeepCopy();
                    break;
                }
            }
        }
        /// <summary>
        /// When obj is exactly a Campaign, all four related lists must hold the same Ids with equal
        /// items, in any order, before base.Equals is consulted.
        /// </summary>
        public override bool Equals(object obj)
        {
            // GetType is compared exactly, so null, other types and subclasses of Campaign all go
            // straight to base.Equals.
            if (obj == null || obj.GetType() != typeof(Campaign)) return base.Equals(obj);
            Campaign obj1 = obj as Campaign;

            bool found;

            {
                // Indexes obj's activities by Id. SortedList.Add throws ArgumentException if obj
                // holds two activities with the same Id.
                SortedList<string, InboundActivity> lstObj1 = new SortedList<string, InboundActivity>();
                for (int i = 0; i < obj1.m_InboundActivities.Count; i++)
                    lstObj1.Add(obj1.m_InboundActivities[i].Id, obj1.m_InboundActivities[i]);

                // For each of this campaign's activities, the loop searches obj's list linearly
                // for the same Id.
                for (int i = 0; i < this.m_InboundActivities.Count; i++)
                {
                    found = false;
                    for (int j = 0; j < obj1.m_InboundActivities.Count; j++)
                    {
                        if (m_InboundActivities[i].Id.Equals(obj1.m_InboundActivities[j].Id))
                        {
                            // Removes each matched Id, so whatever stays in lstObj1 exists only in
                            // obj.
                            lstObj1.Remove(this.m_InboundActivities[i].Id);
                            found = true;
                            // The first pair that shares an Id but differs by Equals makes the
                            // whole result false.
                            if (!m_InboundActivities[i].Equals(obj1.m_InboundActivities[j])) return false;
                            break;
                        }
                    }
                    // An Id that exists here but not in obj makes the result false.
                    if (!found) return false;
                }
                // Example: this campaign holds A and B while obj holds A, B and C. A and B are
                // removed, C is left, Count is 1 and the result is false.
                if (lstObj1.Count != 0) return false;
            }

            {
                // Repeats the inbound-activity procedure for outbound activities.
                SortedList<string, OutboundActivity> lstObj1 = new SortedList<string, OutboundActivity>();
                for (int i = 0; i < obj1.m_OutboundActivities.Count; i++)
                    lstObj1.Add(obj1.m_OutboundActivities[i].Id, obj1.m_OutboundActivities[i]);

                for (int i = 0; i < this.m_OutboundActivities.Count; i++)
                {
                    found = false;
                    for (int j = 0; j < obj1.m_OutboundActivities.Count; j++)
                    {
                        if (m_OutboundActivities[i].Id.Equals(obj1.m_OutboundActivities[j].Id))
                        {
                            lstObj1.Remove(this.m_OutboundActivities[i].Id);
                            found = true;
                            if (!m_OutboundActivities[i].Equals(obj1.m_OutboundActivities[j])) return false;
                            break;
                        }
                    }
                    if (!found) return false;
                }
                if (lstObj1.Count != 0) return false;
            }

            {
                // Repeats the same procedure for attachments.
                SortedList<string, Attachment> lstObj1 = new SortedList<string, Attachment>();
                for (int i = 0; i < obj1.m_Attachments.Count; i++)
                    lstObj1.Add(obj1.m_Attachments[i].Id, obj1.m_Attachments[i]);

                for (int i = 0; i < this.m_Attachments.Count; i++)
                {
                    found = false;
                    for (int j = 0; j < obj1.m_Attachments.Count; j++)
                    {
                        if (m_Attachments[i].Id.Equals(obj1.m_Attachments[j].Id))
                        {
                            lstObj1.Remove(this.m_Attachments[i].Id);
                            found = true;
                            if (!m_Attachments[i].Equals(obj1.m_Attachments[j])) return false;
                            break;
                        }
                    }
                    if (!found) return false;
                }
                if (lstObj1.Count != 0) return false;
            }
            {
                // Repeats the same procedure for predefined texts.
                SortedList<string, PredefinedText> lstObj1 = new SortedList<string, PredefinedText>();
                for (int i = 0; i < obj1.m_PredefinedTexts.Count; i++)
                    lstObj1.Add(obj1.m_PredefinedTexts[i].Id, obj1.m_PredefinedTexts[i]);

                for (int i = 0; i < this.m_PredefinedTexts.Count; i++)
                {
                    found = false;
                    for (int j = 0; j < obj1.m_PredefinedTexts.Count; j++)
                    {
                        if (m_PredefinedTexts[i].Id.Equals(obj1.m_PredefinedTexts[j].Id))
                        {
                            lstObj1.Remove(this.m_PredefinedTexts[i].Id);
                            found = true;
                            if (!m_PredefinedTexts[i].Equals(obj1.m_PredefinedTexts[j])) return false;
                            break;
                        }
                    }
                    if (!found) return false;
                }
                if (lstObj1.Count != 0) return false;
            }
            // Reached only when all four lists match; base.Equals then gives the final answer.
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            // Uses the base hash only; the four lists compared in Equals do not feed into it.
            return base.GetHashCode();
        }
        protected override string FullTypeName
        {
            // Fixed string returned to the base class. Each AdminObject type in this document
            // returns a different one.
            get { return "aj"; }
        }


        /// <summary>
        /// Nullable int column with default 0, matching the field's initial value.
        /// </summary>
        [DBSerializableField(Default = "0", Nullable = true)]
        public int KeepRecording
        {
            get { return this.m_KeepRecording; }
            set { this.m_KeepRecording = value; }
        }


        /// <summary>
        /// 32-character, binary-collated plugin id, kept separately from the PluginsSettings text
        /// and the ImportExportPlugin name.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType = System.Data.SqlDbType.Char, Description = "The plugin reference (in simple mode)")]
        public string PluginId
        {
            get { return this.m_PluginId; }
            set { this.m_PluginId = value; }
        }

        /// <summary>
        /// Key of up to 100 characters, stored and copied alongside GroupKey.
        /// </summary>
        [DBSerializableField(Length = 100, Description = "Campaign sup group key")]
        public string SupGroupKey
        {
            get { return m_SupGroupKey; }
            set { m_SupGroupKey = value; }
        }
    }

    /// <summary>
    /// Row in ClosedActions: one action code with its parameters, keyed by Id, tied to an activity,
    /// and optionally to a planning and a closed reason through their ids.
    /// </summary>
    [DBSerializable(Description = "Defines actions to be taken when closed", TableName = "ClosedActions")]
    [Serializable]
    public class ClosedAction : AdminObject
    {
        string m_Id;
        string m_PlanningId;
        string m_ClosedReasonId;
        string m_ActivityId;
        /// <summary>
        /// Single int behind ActionType, ActionTypeValue and OutboundClosingActionValue.
        /// </summary>
        int m_ActionType;
        string m_Param;
        string m_PreprocessorParams;
        string m_RerouteParam;

        public ClosedAction()
        {
        }
        /// <summary>
        /// Copies all eight fields from src. They are strings and an int, so the copy shares no
        /// mutable state with src.
        /// </summary>
        public ClosedAction(ClosedAction src)
        {
            m_Id = src.m_Id;
            m_PlanningId = src.m_PlanningId;
            m_ClosedReasonId = src.m_ClosedReasonId;
            m_ActivityId = src.m_ActivityId;
            m_ActionType = src.m_ActionType;
            m_Param = src.m_Param;
            m_PreprocessorParams = src.m_PreprocessorParams;
            m_RerouteParam = src.m_RerouteParam;
        }
        /// <summary>
        /// Passes info and context to the base serialization constructor and sets no field itself.
        /// </summary>
        public ClosedAction(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>
		/// The closed action unique identifier.
		/// </summary>
        [DBSerializableField(Default = "#replace(CONVERT([char](50),newid(),(0)),'-','')", Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The closed action unique identifier.")]
        [DBPrimaryKeyField()]
        public string Id
        {
            // When the database supplies the Id, the default expression removes the four dashes
            // from the 36-character newid() text, which leaves 32 characters to match Length = 32.
            get { return m_Id; }
            set { m_Id = value; }
        }
        /// <summary>
		/// The planning id of the related planning.
		/// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The planning id of the related planning.")]
        public string PlanningId
        {
            // Nullable, so an action can exist without a planning.
            get { return m_PlanningId; }
            set { m_PlanningId = value; }
        }
        /// <summary>
		/// The closed reason identifier.
		/// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The closed reason identifier.")]
        public string ClosedReasonId
        {
            get { return m_ClosedReasonId; }
            set { m_ClosedReasonId = value; }
        }
        /// <summary>
		/// The activity identifier.
		/// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The activity identifier.")]
        public string ActivityId
        {
            // NOT NULL, so every stored action must name an activity.
            get { return m_ActivityId; }
            set { m_ActivityId = value; }
        }
        /// <summary>
		/// The action to be taken.
		/// </summary>
        [DBSerializableField(Description = "The action to be taken.", Nullable = false)]
        public int ActionType
        {
            // NOT NULL with no default, so each insert must provide a value.
            get { return this.m_ActionType; }
            set { this.m_ActionType = value; }
        }
        /// <summary>
        /// Reads and writes m_ActionType as an OverflowAction, with any int passing through the
        /// cast.
        /// </summary>
        public OverflowAction ActionTypeValue
        {
            get { return (OverflowAction)m_ActionType; }
            set { m_ActionType = (int)value; }
        }
        /// <summary>
        /// Uses the same m_ActionType as ActionTypeValue. Setting this overwrites that value, and
        /// reading ActionTypeValue afterwards casts the same int to OverflowAction.
        /// </summary>
        public OutboundClosingAction OutboundClosingActionValue
        {
            get { return (OutboundClosingAction)m_ActionType; }
            set { m_ActionType = (int)value; }
        }
        /// <summary>
        /// Parameter for the action, up to 250 characters; its meaning depends on ActionType.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "Param for the action")]
        public string Param
        {
            get { return m_Param; }
            set { m_Param = value; }
        }
        /// <summary>
		/// Preprocessor parameters.
		/// </summary>
        [DBSerializableField(Length = -1, Description = "Preprocessor parameters.")]
        public string PreprocessorParams
        {
            // Free-text preprocessor parameters that the class stores without parsing.
            get { return m_PreprocessorParams; }
            set { m_PreprocessorParams = value; }
        }
        /// <summary>
        /// Nullable 32-character, binary-collated reference held for rerouting.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "Reroute parameter.")]
        public string RerouteParam
        {
            get { return m_RerouteParam; }
            set { m_RerouteParam = value; }
        }
        public override bool Equals(object obj)
        {
            // Delegates to base, so no field of this class is compared here.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        protected override string FullTypeName
        {
            // Fixed string returned to the base class for this type.
            get { return "q"; }
        }

    }
}
