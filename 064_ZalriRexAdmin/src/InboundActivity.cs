/*
 * Holds the inbound-only settings of an activity and layers them over a separately loaded Activity
 * record, to which most IActivity members forward their reads and writes. The three internal Load
 * overloads pick entries out of bulk arrays: the Activity, closed actions and activity queues
 * whose id matches this object's Id. So Id must be set first, and Load(Activity[]) or the Activity
 * setter must run before any forwarding member is used. Derived getters build data-source XML from
 * the campaign's configuration, filter campaign attachments and predefined texts by media type and
 * language, and choose a callback activity among the campaign's outbound activities. Equals
 * compares the queue lists as unordered sets before deferring to base and Activity equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZalriRex.Data;
using System.Xml;
using System.Runtime.Serialization;
using Belnolia.Client;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Stored inbound settings are the properties marked DBSerializableField; shared activity
    /// settings are not kept here but forwarded to the Activity held in m_Activity.
    /// </summary>
    [Serializable()]
    [DBSerializable(TableName = "InboundActivities", Description = "The definition of inbound activities. This is an extension of the Activities table.")]
    public class InboundActivity : AdminObject, IActivity
    {

        #region constructors

        /// <summary>
        /// Leaves m_Activity null, so every member that reads through m_Activity throws
        /// NullReferenceException until Activity is assigned or Load(Activity[]) finds a match;
        /// State is the only one that checks for null. The queue and closed-action lists start
        /// empty from their field initializers.
        /// </summary>
        public InboundActivity()
        {
        }


        /// <summary>
        /// Copies the stored setting fields one by one. The wrapped Activity is rebuilt through
        /// Activity's own copy constructor, but m_ActivityQueues and m_ClosedActions are list
        /// references, so the new instance and src hold the same list objects and an Add or Remove
        /// through one is seen by the other. A newly added stored field must also be copied here,
        /// or copies will carry its default value.
        /// </summary>
        public InboundActivity(InboundActivity src) {
            m_Id = src.m_Id;
            m_SecurityContextId = src.m_SecurityContextId;
            m_OwnerUserId = src.m_OwnerUserId;
            m_Activity = new Activity(src.m_Activity);
            m_ActivityQueues = src.m_ActivityQueues;
            m_CallbackActivityId= src.m_CallbackActivityId;
            m_VoicemailActivityId = src.m_VoicemailActivityId;
            // Reads through the ClosedActions property rather than the field; that getter returns
            // the field unchanged, so the effect is the same.
            m_ClosedActions = src.ClosedActions;    
            m_Destination = src.m_Destination;   
            m_InitialProfit = src.m_InitialProfit;     
            m_PreprocessorReplacesLanguages = src.m_PreprocessorReplacesLanguages;
            m_PreprocessorReplacesSkills = src.m_PreprocessorReplacesSkills;
            m_Reject = src.m_Reject;      
            m_Ring = src.m_Ring;         
            m_TransmitEWT = src.m_TransmitEWT;     
            m_QueueMusicDelay = src.m_QueueMusicDelay;    
            m_TransmitPosition = src.m_TransmitPosition;    
            m_WaitMusicLength = src.m_WaitMusicLength;
            m_OverflowPrompt = src.m_OverflowPrompt;
            m_OverflowPromptStartingLoop = src.m_OverflowPromptStartingLoop;
            m_OverflowActiveDTMFs = src.m_OverflowActiveDTMFs;
            m_PromptForOverflow = src.m_PromptForOverflow;
            m_OverflowPreprocessorParams = src.m_OverflowPreprocessorParams;
            m_OverflowRerouteParam = src.m_OverflowRerouteParam;
            this.m_AbandonsAreCalledBack = src.m_AbandonsAreCalledBack;
            this.m_AbandonsCallbackActivityId = src.m_AbandonsCallbackActivityId;
            this.m_ByePrompt = src.m_ByePrompt;
            this.m_LeavePrompt = src.m_LeavePrompt;
            this.m_RetrievePrompt = src.m_RetrievePrompt;
            this.m_ForwardPrompt = src.m_ForwardPrompt;
            this.m_AgentInitialPrompt = src.m_AgentInitialPrompt;
            this.m_AlternateInitialProfit = src.m_AlternateInitialProfit;
            this.m_AlternateInitialProfitRule = src.m_AlternateInitialProfitRule;
            this.m_OverflowActionType = src.m_OverflowActionType;
            this.m_OverflowActionParam = src.m_OverflowActionParam;
            this.m_SlaPercentageToHandle = src.m_SlaPercentageToHandle;
            this.m_SlaPercentageHandledInTime = src.m_SlaPercentageHandledInTime;
            this.m_SlaTime = src.m_SlaTime;
            this.m_SlaMode = src.m_SlaMode;
            this.m_SlaIncludeOverflow = src.m_SlaIncludeOverflow;
            this.m_UsePreferredAgent = src.m_UsePreferredAgent;
            this.m_PreferredAgentQueueTime = src.m_PreferredAgentQueueTime;
            this.m_PreferredAgentValidity = src.m_PreferredAgentValidity;
        }


        #region serialization Helpers...
        /// <summary>
        /// The body reads nothing from info; whatever population happens during deserialization is
        /// left to the AdminObject constructor it chains to.
        /// </summary>
        public InboundActivity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #endregion

        #region Members

        /// <summary>
        /// Key shared with the wrapped Activity. The Load overloads match Activity.Id,
        /// ClosedAction.ActivityId and ActivityQueue.ActivityId against it with string Equals,
        /// which is exact and case-sensitive. A null value matches nothing.
        /// </summary>
        private String m_Id;
        private String m_SecurityContextId;

        private String m_OwnerUserId;

        private String m_Destination;
        private Boolean m_Reject;
        private Boolean m_Ring;
        private int m_QueueMusicDelay;
        /// <summary>
        /// Kept as a plain int so it maps to an integer column; EWTTransmitFrequency exposes the
        /// same value cast to Frequency, and TransmitEWT reads and writes it raw.
        /// </summary>
        private int m_TransmitEWT;
        /// <summary>
        /// Same int-behind-enum pattern as m_TransmitEWT, with PositionTransmitFrequency as its
        /// typed view.
        /// </summary>
        private int m_TransmitPosition;

        /// <summary>
        /// The Id of the activity.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = SqlDbType.Char, Description = "The activity unique identifier. To be related to Activities.Id.")]
        [DBPrimaryKeyField()]
        public String Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// The Id of the security context.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType = SqlDbType.Char, Description = "The id of the security context.")]
        public String SecurityContextId
        {
            get { return m_SecurityContextId; }
            set { m_SecurityContextId = value; }
        }

        /// <summary>
        /// The Id of the owner user.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType = SqlDbType.Char, Description = "The id of the security context.")]
        public String OwnerUserId
        {
            get { return m_OwnerUserId; }
            set { m_OwnerUserId = value; }
        }


        /// <summary>
        /// The Destination of the activity.
        /// </summary>
        [DBSerializableField( Length = -1, Description = "The inbound activity detination. This is the discriminator when a contact is offered. (The system select activity based on that field)")]
        public String Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        [DBSerializableField(Default = "0", Description = "Indicates if offered contacts on this activity must be rejected.", Nullable = false)]
        public Boolean Reject
        {
            get { return m_Reject; }
            set { m_Reject = value; }
        }

        /// <summary>
        /// The Default of 1 is only a value given to the attribute; nothing in this class applies
        /// it to m_Ring, which is false in a freshly constructed object until it is set or loaded.
        /// </summary>
        [DBSerializableField(Default = "1", Description = "Indicates if offered contacts on this activity must go through the alerting states (and eventually listen to ringback)", Nullable = false)]
        public Boolean Ring
        {
            get { return m_Ring; }
            set { m_Ring = value; }
        }



        /// <summary>
        /// This class only stores the flag. BestAbandonsCallbackActivity does not consult it when
        /// choosing an activity.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates if abandoned contacts are called back)", Nullable = true)]
        public Boolean AbandonsAreCalledBack {
            get { return m_AbandonsAreCalledBack; }
            set {
                m_AbandonsAreCalledBack = value;
            }
        }

        /// <summary>
        /// Stored on its own; OverflowPrompt, OverflowPromptStartingLoop and OverflowActiveDTMFs
        /// are separate columns, and nothing here checks them against this flag or each other.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates if overflow prompt must be played.)", Nullable = true)]
        public Boolean PromptForOverflow
        {
            get { return m_PromptForOverflow; }
            set
            {
                m_PromptForOverflow = value;
            }
        }

        /// <summary>
        /// Indicates how the EWT must be broadcasted and repeated
        /// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates how the EWT must be broadcasted and repeated. To be related to EnumFrequency.Id.", Nullable = false)]
        public int TransmitEWT
        {
            get { return m_TransmitEWT; }
            set { m_TransmitEWT = value; }
        }

        /// <summary>
        /// Delay before the wait music is played, in milliseconds.
        /// </summary>
        [DBSerializableField(Default = "1000", Description = "Specify the delay between enqueued event and playing of wait music. (value is in milliseconds)", Nullable = true)]
        public int QueueMusicDelay
        {
            get { return m_QueueMusicDelay; }
            set { m_QueueMusicDelay = value; }
        }

        [DBSerializableField(Default = "0", Description = "Indicates how the position must be broadcasted and repeated. To be related with EnumFrequency.Id.", Nullable = false)]
        public int TransmitPosition
        {
            get { return m_TransmitPosition; }
            set { m_TransmitPosition = value; }
        }

        /// <summary>
        /// Like Ring, the attribute's Default of 25 is not applied by this class; m_WaitMusicLength
        /// starts at 0 in a constructed object.
        /// </summary>
        [DBSerializableField(Default = "25", Description = "Specify the structure of the waiting loop: this parameters indicates the duration of music between optional EWT broadcatsing.", Nullable = false)]
        public int WaitMusicLength
        {
            get { return m_WaitMusicLength; }
            set { m_WaitMusicLength = value; }
        }

        /// <summary>
        /// The SlaPercentageHandledInTime.
        /// </summary>
        [DBSerializableField(Default = "90", Description = "SLA related", Nullable = true)]
        public int SlaPercentageHandledInTime
        {
            get { return m_SlaPercentageHandledInTime; }
            set { m_SlaPercentageHandledInTime = value; }
        }

        /// <summary>
        /// The SlaPercentageToHandle.
        /// </summary>
        [DBSerializableField(Default = "90", Description = "SLA related", Nullable = true)]
        public int SlaPercentageToHandle
        {
            get { return m_SlaPercentageToHandle; }
            set { m_SlaPercentageToHandle = value; }
        }

        /// <summary>
        /// The SlaTime.
        /// </summary>
        [DBSerializableField(Default = "60", Description = "SLA related", Nullable = true)]
        public int SlaTime
        {
            get { return m_SlaTime; }
            set { m_SlaTime = value; }
        }

        /// <summary>
        /// The SlaMode.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "SLA related", Nullable = true)]
        public int SlaMode
        {
            // Raw int with no enum view in this class, so no range or set of valid values is
            // enforced here.
            get { return m_SlaMode; }
            set { m_SlaMode = value; }
        }



        /// <summary>
        /// Indicate if the contacts waiting in the overflow queue must be included in the sla calculation
        /// </summary>
        [DBSerializableField(Default = "1", Description = "SLA related", Nullable = true)]
        public Boolean SlaIncludeOverflow
        {
            get { return m_SlaIncludeOverflow; }
            set { m_SlaIncludeOverflow = value; }
        }

        /// <summary>
        /// Indicate if contact must go to previous agent.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates if favorite agent must be used", Nullable = true)]
        public Boolean UsePreferredAgent
        {
            get { return m_UsePreferredAgent; }
            set { m_UsePreferredAgent = value; }
        }

        /// <summary>
        /// PreferredAgentQueueTime member.
        /// </summary>
        [DBSerializableField(Default = "60", Description = "Prefered agent max queue time", Nullable = true)]
        public int PreferredAgentQueueTime
        {
            get { return m_PreferredAgentQueueTime; }
            set { m_PreferredAgentQueueTime = value; }
        }

        /// <summary>
        /// PreferredAgentValidity member.
        /// </summary>
        [DBSerializableField(Default = "60", Description = "Prefered agent validity (in days)", Nullable = true)]
        public int PreferredAgentValidity
        {
            get { return m_PreferredAgentValidity; }
            set { m_PreferredAgentValidity = value; }
        }

        /// <summary>
        /// Carries no DBSerializableField attribute, unlike the stored settings around it; it is
        /// filled by Load(ActivityQueue[]) and compared entry by entry in Equals. The setter
        /// replaces the list reference, and a null list makes Equals throw when it reads Count.
        /// </summary>
        public List<ActivityQueue> ActivityQueues
        {
            get { return m_ActivityQueues; }
            set { m_ActivityQueues = value; }
        }

        /// <summary>
        /// PreprocessorReplacesSkills member.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates if preprocessor replaces default skills or add new skills to the skill set.", Nullable = true)]
        public Boolean PreprocessorReplacesSkills
        {
            get { return m_PreprocessorReplacesSkills; }
            set { m_PreprocessorReplacesSkills = value; }
        }


        /// <summary>
        /// PreprocessorReplacesLanguages member.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates if preprocessor replaces default languages or add new languages to the language set.", Nullable = true)]
        public Boolean PreprocessorReplacesLanguages
        {
            get { return m_PreprocessorReplacesLanguages; }
            set { m_PreprocessorReplacesLanguages = value; }
        }

        /// <summary>
        /// InitialProfit member.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "The initial profit when a contact is going through this activity.", Nullable = true)]
        public float InitialProfit
        {
            get { return m_InitialProfit; }
            set { m_InitialProfit = value; }
        }


        /// <summary>
        /// AlternateInitialProfit member.
        /// </summary>
        [DBSerializableField(Default = "0", Description = "The alternate initial profit when a contact is going through this activity.", Nullable = true)]
        public float AlternateInitialProfit
        {
            get { return m_AlternateInitialProfit; }
            set { m_AlternateInitialProfit = value; }
        }

        /// <summary>
        /// The AlternateInitialProfitRule.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "The regular exression to be used to detect a destination requiring the alternate initial profit")]
        public string AlternateInitialProfitRule
        {
            // Stored only as text, with the attribute declaring a 250-character column; this class
            // neither compiles nor checks the pattern.
            get { return m_AlternateInitialProfitRule; }
            set { m_AlternateInitialProfitRule = value; }
        }


        /// <summary>
        /// The DTMFs that activate the overflow.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "The DTMFs values that will activiate the oevrflow.")]
        public string OverflowActiveDTMFs
        {
            get { return m_OverflowActiveDTMFs; }
            set { m_OverflowActiveDTMFs = value; }
        }

        /// <summary>
        /// The overflow prompt.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "The overflow prompt to be used.", Nullable = true)]
        public string OverflowPrompt
        {
            get { return m_OverflowPrompt; }
            set { m_OverflowPrompt = value; }
        }


        /// <summary>
        /// Starting loop for prompting (skip a number of loops)
        /// </summary>
        [DBSerializableField(Default = "0", Description = "Indicates the number of queue loops to skip before prompting for overflow.", Nullable = true)]
        public int OverflowPromptStartingLoop
        {
            get { return m_OverflowPromptStartingLoop; }
            set { m_OverflowPromptStartingLoop = value; }
        }

        /// <summary>
        /// Gets or sets the callback activity id.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType = SqlDbType.Char, Description = "The outbound activity that will be used for handling callbacks.")]
        public string CallbackActivityId
        {
            // When non-empty, BestCallbackActivity returns this value as is; null or empty makes
            // it search the campaign's outbound activities instead.
            get { return m_CallbackActivityId; }
            set { m_CallbackActivityId = value; }
        }

        /// <summary>
        /// Gets or sets the voicemail activity id.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType = SqlDbType.Char, Description = "The outbound activity that will be used for handling voicemails.")]
        public string VoicemailActivityId
        {
            get { return m_VoicemailActivityId; }
            set { m_VoicemailActivityId = value; }
        }


        /// <summary>
        /// Gets or sets the abandons callback activity id.
        /// </summary>
        [DBSerializableField(Length = 32,  Collate = "Latin1_General_BIN", FieldType = SqlDbType.Char, Description = "The outbound activity that will be used for handling callbacks.")]
        public string AbandonsCallbackActivityId
        {
            // Plays the same role for BestAbandonsCallbackActivity that CallbackActivityId plays
            // for BestCallbackActivity.
            get { return m_AbandonsCallbackActivityId; }
            set { m_AbandonsCallbackActivityId = value; }
        }

        /// <summary>
        /// Gets the data sources configuration of the activity.
        /// </summary>
        public System.Xml.XmlDocument DataSources
        {
            // Builds the data-source XML from the first source available, checked in order: the
            // campaign's CustomConfig document, then the campaign's DataFieldsConfiguration
            // object, then a static ToDataSources call given the same activity id, connection
            // properties and user table. Returns null when there is no campaign, and throws if
            // m_Activity itself is null.
            get {
                if(m_Activity.Campaign != null) {
                    if( m_Activity.Campaign.CustomConfig != null) {
                        XmlDocument doc = m_Activity.Campaign.CustomConfig;
                        // The XPath is relative to the document node, so it only matches when the
                        // root element is Datasources; SelectSingleNode yields the first
                        // Datasource child and any later ones are left untouched. With no match
                        // the document is returned without an id change.
                        XmlNode ndDs = doc.SelectSingleNode("Datasources/Datasource");
                        if (ndDs != null) {
                            // Ensures the first data source carries an id. A missing attribute is
                            // created and appended holding the activity Id, and an existing empty
                            // one is overwritten with it, while a non-empty id is kept. For
                            // example, a Datasource with an empty id gets this activity's Id,
                            // whereas one with id set to crm stays crm.
                            XmlAttribute id = ndDs.Attributes["id"];
                            if (id == null) {
                                id = doc.CreateAttribute("id");
                                id.Value = m_Activity.Id;
                                XmlAttribute attrib = ndDs.Attributes.Append(id);
                            }
                            else {
                                if (string.IsNullOrEmpty(id.Value)) {
                                    id.Value = m_Activity.Id;
                                }
                            }

                        }
                        // Returns the very XmlDocument instance obtained from CustomConfig,
                        // including the id change above; no copy is made here.
                        return doc;
                    }
                    else if (m_Activity.Campaign.DataFieldsConfiguration != null) {
                        return m_Activity.Campaign.DataFieldsConfiguration.ToDataSources(m_Activity.Id,
                            m_Activity.Campaign.ConnectionProperties,
                            m_Activity.Campaign.UserTable);
                    }
                    // Reached when the campaign has neither CustomConfig nor
                    // DataFieldsConfiguration, so this call does not go through the campaign's
                    // configuration object, which is null on this path.
                    return DataFieldsConfiguration.ToDataSources(m_Activity.Id,
                        m_Activity.Campaign.ConnectionProperties,
                        m_Activity.Campaign.UserTable);
                }
                return null;
            }          
        }

        /// <summary>
        /// No setter. The list is replaced only by Load(ClosedAction[]) or the copy constructor,
        /// though callers can still add to or remove from the list they get back.
        /// </summary>
        public List<ClosedAction> ClosedActions {
            get { return m_ClosedActions; }
        }

        public Frequency EWTTransmitFrequency {
            // A plain enum cast: an int with no matching Frequency member still converts and comes
            // back as that number, so the stored value is not validated here.
            get { return (Frequency)m_TransmitEWT; }
        }

        public Frequency PositionTransmitFrequency {
            get { return (Frequency)m_TransmitPosition; }
        }

        public List<Attachment> Attachments {
            // Copies the campaign's attachments into a new list on every call, then drops each one
            // whose CompatibleMediasValue lacks any bit of Activity.Type. For example, with Type 2
            // a value of 3 keeps the attachment (3 & 2 == 2) and a value of 1 removes it (1 & 2 ==
            // 0). Removal affects only the copy, and a null Activity or Campaign throws.
            get {
                List<Attachment> attachs = new List<Attachment>(Activity.Campaign.Attachments);
                for (int i = 0; i < attachs.Count; i++) {
                    if ((attachs[i].CompatibleMediasValue & Activity.Type) != Activity.Type) {
                        attachs.RemoveAt(i);
                        // Steps the index back after RemoveAt because the next element has shifted
                        // into slot i; without it, the item right after each removed one would be
                        // skipped.
                        i--;
                    }
                }
                return attachs;
            }
        }

        /// <summary>
        /// Filters the media-filtered list from Attachments by language. An item stays when its
        /// Language is non-empty and equals language exactly, or when its Language is null or empty
        /// and includeInvariant is true. With language fr and includeInvariant false, fr is kept
        /// and both en and an empty language are removed; with includeInvariant true the empty one
        /// stays too. A null language matches no named item, so only invariant items can remain.
        /// </summary>
        public List<Attachment> GetAttachments(string language, bool includeInvariant) {
            List<Attachment> attachs = Attachments;
            for (int i = 0; i < attachs.Count; i++) {
                if (
                    !((!string.IsNullOrEmpty(attachs[i].Language) && attachs[i].Language.Equals(language)) || (string.IsNullOrEmpty(attachs[i].Language) && includeInvariant))
                ) {
                    attachs.RemoveAt(i);
                    i--;
                }
            }
            return attachs;
        }

        public List<PredefinedText> PredefinedTexts {
            get {
                // Applies the same media-bit filter as Attachments to a fresh copy of the
                // campaign's predefined texts, so callers may change the returned list freely.
                List<PredefinedText> texts = new List<PredefinedText>(Activity.Campaign.PredefinedTexts);
                for (int i = 0; i < texts.Count; i++) {
                    if ((texts[i].CompatibleMediasValue & Activity.Type) != Activity.Type) {
                        texts.RemoveAt(i);
                        i--;
                    }
                }
                return texts;
            }
        }

        /// <summary>
        /// Applies the same language rule as GetAttachments to PredefinedTexts, starting from a new
        /// copy on each call.
        /// </summary>
        public List<PredefinedText> GetPredefinedTexts(string language, bool includeInvariant) {
            List<PredefinedText> texts = PredefinedTexts;
            for (int i = 0; i < texts.Count; i++) {
                if (
                    !((!string.IsNullOrEmpty(texts[i].Language) && texts[i].Language.Equals(language)) || (string.IsNullOrEmpty(texts[i].Language) && includeInvariant))
                ) {
                    texts.RemoveAt(i);
                    i--;
                }
            }
            return texts;
        }

        [DBSerializableField(Description = "The action to be taken.", Nullable = true)]
        public int OverflowActionType
        {
            get { return m_OverflowActionType; }
            set { m_OverflowActionType = value; }
        }

        /// <summary>
        /// Typed view of the same m_OverflowActionType storage as OverflowActionType, so setting
        /// either one changes what the other returns. Only the int property carries the column
        /// attribute, and the cast does not check that the value is a defined OverflowAction.
        /// </summary>
        public OverflowAction OverflowActionTypeValue
        {
            get { return (OverflowAction)m_OverflowActionType; }
            set { m_OverflowActionType = (int)value; }
        }

        [DBSerializableField(Length = 250, Description = "Param for the action")]
        public string OverflowParam
        {
            // The public name OverflowParam maps to the field m_OverflowActionParam; the copy
            // constructor copies that field directly.
            get { return m_OverflowActionParam; }
            set { m_OverflowActionParam = value; }
        }

        [DBSerializableField(Length = -1, Description = "Overflow preprocessor parameters.")]
        public string OverflowPreprocessorParams
        {
            get { return m_OverflowPreprocessorParams; }
            set { m_OverflowPreprocessorParams = value; }
        }

        /// <summary>
        /// Declared as a fixed 32-character column with the same binary collation as the activity
        /// id fields; this setter does not check the string's length.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = SqlDbType.Char, Description = "Overflow reroute parameter.")]
        public string OverflowRerouteParam
        {
            get { return m_OverflowRerouteParam; }
            set { m_OverflowRerouteParam = value; }
        }

        #endregion

        #region Operations
        /// <summary>
        /// Clears m_Activity first, then keeps the first element whose Id equals m_Id. With no
        /// match or an empty array, m_Activity ends null and the forwarding members throw until it
        /// is set. A null array or a null element throws at once.
        /// </summary>
        internal void Load(Activity[] activities) {
            m_Activity = null;
            for (int i = 0; i < activities.Length; i++) {
                if (activities[i].Id.Equals(m_Id)) {
                    m_Activity = activities[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the list with a new one holding every entry whose ActivityId equals m_Id, in
        /// array order. The previous entries are dropped, so calling it twice with the same array
        /// does not duplicate items. An entry with a null ActivityId throws NullReferenceException.
        /// </summary>
        internal void Load(ClosedAction[] closedActions) {
            m_ClosedActions = new List<ClosedAction>();
            foreach (ClosedAction ca in closedActions) {
                if (ca.ActivityId.Equals(m_Id)) {
                    m_ClosedActions.Add(ca);
                }
            }
        }

        /// <summary>
        /// Selects queues the same way the closed-action overload selects actions; the resulting
        /// list is what Equals later compares, keyed on ActivityId plus QueueId.
        /// </summary>
        internal void Load(ActivityQueue[] activityQueues) {
            m_ActivityQueues = new List<ActivityQueue>();
            for (int i = 0; i < activityQueues.Length; i++) {
                if (activityQueues[i].ActivityId.Equals(m_Id)) {
                    m_ActivityQueues.Add(activityQueues[i]);
                }
            }
        }
        #endregion

        #region IActivity Properties

        public Activity Activity
        {
            get { return m_Activity; }
            set { m_Activity = value; }
        }

        /// <summary>
        /// An argument whose runtime type is not exactly InboundActivity, subclasses included, goes
        /// to the base comparison. Otherwise the queue lists must match as sets of ActivityId plus
        /// QueueId pairs, ignoring order, and each matched pair must also be equal by
        /// ActivityQueue.Equals. After that, AdminObject equality and then the wrapped Activity's
        /// equality decide.
        /// </summary>
        public override bool Equals(object obj) {
            if( obj == null || obj.GetType() != typeof( InboundActivity)) {
                return base.Equals(obj);
            }
            InboundActivity act = obj as InboundActivity;
            bool bFound = false;
            // Holds the other object's queues keyed by ActivityId joined to QueueId. Each match
            // below removes its key, so any key left afterwards belongs to a queue only the other
            // object has. A repeated key in the other list makes SortedList.Add throw
            // ArgumentException.
            SortedList<string, ActivityQueue> allQueues = new SortedList<string, ActivityQueue>();
            for(int i=0; i< act.m_ActivityQueues.Count; i++) {
                allQueues.Add(act.m_ActivityQueues[i].ActivityId+act.m_ActivityQueues[i].QueueId, act.m_ActivityQueues[i]);
            }

            for(int i=0; i< m_ActivityQueues.Count; i++) {
                bFound = false;
                // Searches the other list for the same ActivityId and QueueId. This [q1, q2]
                // against other [q2, q1] passes because each queue is found regardless of
                // position. This [q1] against other [q1, q3] fails at the Count check below
                // because q3's key remains.
                for(int j=0; j<act.m_ActivityQueues.Count; j++) {
                    if (m_ActivityQueues[i].ActivityId.Equals(act.m_ActivityQueues[j].ActivityId)) {
                        if (m_ActivityQueues[i].QueueId.Equals(act.m_ActivityQueues[j].QueueId)) {
                            bool results =  allQueues.Remove(m_ActivityQueues[i].ActivityId + m_ActivityQueues[i].QueueId);
                            bFound = true;
                            if (m_ActivityQueues[i].Equals(act.m_ActivityQueues[j])) {
                                break;
                            }
                            // Same ids but different ActivityQueue contents make the two objects
                            // unequal at once.
                            return false;
                        }
                    }
                }
                // This object has a queue that the other lacks.
                if (!bFound) return false;
            }
            if (allQueues.Count != 0) return false;

            // The queues match, so the outcome now rests on base equality and then on m_Activity
            // equality; a null m_Activity throws at this point.
            if (base.Equals(obj)) {
                return m_Activity.Equals(act.m_Activity);
            }
            return false;
        }

        /// <summary>
        /// Equals returns true only when base.Equals does, so this stays consistent as long as
        /// AdminObject's hash agrees with AdminObject's Equals. Objects differing only in queues
        /// may share a hash, which is allowed.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// From here on, most members forward straight to the wrapped Activity, reading and writing
        /// its values rather than fields of this class, so they throw while m_Activity is null.
        /// </summary>
        public bool Active
        {
            get { return m_Activity.Active; }
            set { m_Activity.Active = value; }
        }

        public String CampaignId
        {
            get { return m_Activity.CampaignId; }
            set { m_Activity.CampaignId = value; }
        }

        public String PluginsSettings
        {
            get { return m_Activity.PluginsSettings; }
            set { m_Activity.PluginsSettings = value; }
        }

        public String Description
        {
            get { return m_Activity.Description; }
            set { m_Activity.Description = value; }
        }

        public String StatsOptions
        {
            get { return m_Activity.StatsOptions; }
            set { m_Activity.StatsOptions = value; }
        }

        public int MediaType
        {
            get { return m_Activity.MediaType; }
            set { m_Activity.MediaType = value; }
        }

        public String PreprocessorId
        {
            get { return m_Activity.PreprocessorId; }
            set { m_Activity.PreprocessorId = value; }
        }

        public String PostprocessorId
        {
            get { return m_Activity.PostprocessorId; }
            set { m_Activity.PostprocessorId = value; }
        }

        public String QueueId
        {
            get { return m_Activity.QueueId; }
            set { m_Activity.QueueId = value; }
        }

        public String WaitResource
        {
            get { return m_Activity.WaitResource; }
            set { m_Activity.WaitResource = value; }
        }

        public Queue Queue
        {
            get { return m_Activity.Queue; }
        }

        public Preprocessor Preprocessor
        {
            get { return m_Activity.Preprocessor; }
        }

        public Preprocessor Postprocessor
        {
            get { return m_Activity.Postprocessor; }
        }

        public MediaType Type
        {
            get { return m_Activity.Type; }
        }

        public String GroupKey
        {
            get { return m_Activity.GroupKey; }
            set { m_Activity.GroupKey = value; }
        }


        /// <summary>
        /// The Activity.Script.
        /// </summary>
        public String Script
        {
            get { return m_Activity.Script; }
            set { m_Activity.Script = value; }
        }

        /// <summary>
        /// The Activity.ScriptId.
        /// </summary>
        public String ScriptId
        {
            get { return m_Activity.ScriptId; }
            set { m_Activity.ScriptId = value; }
        }

        /// <summary>
        /// The Activity.ScriptParams.
        /// </summary>
        public String ScriptParams
        {
            get { return m_Activity.ScriptParams; }
            set { m_Activity.ScriptParams = value; }
        }

        public Preprocessor PredefinedScript
        {
            get { return m_Activity.PredefinedScript; }
        }

        public Qualification Qualification
        {
            get { return m_Activity.Qualification; }
        }

        public String CreatorId
        {
            get { return m_Activity.CreatorId; }
            set { m_Activity.CreatorId = value; }
        }

        public String LastModifiedBy
        {
            get { return m_Activity.LastModifiedBy; }
            set { m_Activity.LastModifiedBy = value; }
        }

        public DateTime LastModification
        {
            get { return m_Activity.LastModification; }
            set { m_Activity.LastModification = value; }
        }

        public DateTime CreationDate
        {
            get { return m_Activity.CreationDate; }
            set { m_Activity.CreationDate = value; }
        }

        public String[] QualificationsExclusionList
        {
            get { return m_Activity.QualificationsExclusionList; }
        }

        public int AutoReadyDelay
        {
            get { return m_Activity.AutoReadyDelay; }
            set { m_Activity.AutoReadyDelay = value; }
        }

        public Boolean QualificationRequired
        {
            get { return m_Activity.QualificationRequired; }
            set { m_Activity.QualificationRequired = value; }
        }

        public int RecordingPlaybackLevel
        {
            get { return m_Activity.RecordingPlaybackLevel; }
            set { m_Activity.RecordingPlaybackLevel = value; }
        }

        public int DisableManualQualification
        {
            get { return m_Activity.DisableManualQualification; }
            set { m_Activity.DisableManualQualification = value; }
        }

        public Boolean? AutomaticRecording
        {
            get { return m_Activity.AutomaticRecording; }
            set { m_Activity.AutomaticRecording = value; }
        }

        public Boolean ListenAllowed
        {
            get { return m_Activity.ListenAllowed; }
            set { m_Activity.ListenAllowed = value; }
        }

        public Boolean? WrapupExtendable
        {
            get { return m_Activity.WrapupExtendable; }
            set { m_Activity.WrapupExtendable = value; }
        }

        public int WrapupTime
        {
            get { return m_Activity.WrapupTime; }
            set { m_Activity.WrapupTime = value; }
        }

        public int PostWrapupOptionsValue
        {
            get { return m_Activity.PostWrapupOptionsValue; }
            set { m_Activity.PostWrapupOptionsValue = value; }
        }

        public int ScreenRecordingValue
        {
            get { return m_Activity.ScreenRecordingValue; }
            set { m_Activity.ScreenRecordingValue = value; }
        }

        public ScreenRecorderMode ScreenRecording
        {
            get { return m_Activity.ScreenRecording; }
            set { m_Activity.ScreenRecording = value; }
        }

        public int AddressBookOptionsValue
        {
            get { return m_Activity.AddressBookOptionsValue; }
            set { m_Activity.AddressBookOptionsValue = value; }
        }

        /// <summary>
        /// Typed view over AddressBookOptionsValue, so its value also lives on the wrapped
        /// Activity; the cast does not check that the int is a defined AddressBookOption.
        /// </summary>
        public AddressBookOption AddressBookOptions
        {
            get { return ((AddressBookOption)AddressBookOptionsValue); }
            set { AddressBookOptionsValue = (int)value; }
        }

        public String AddressBookId
        {
            get { return m_Activity.AddressBookId; }
            set { m_Activity.AddressBookId = value; }
        }

        public PostWrapupOption AllowedPostWrapupOptions
        {
            // Derived on each read from PostWrapupOptionsValue by PostWrapupOptionHelper. There is
            // no setter, so change PostWrapupOptionsValue to alter both this and
            // DeniedPostWrapupOptions.
            get { return PostWrapupOptionHelper.AllowedOptions(PostWrapupOptionsValue); }
        }

        public PostWrapupOption DeniedPostWrapupOptions
        {
            get { return PostWrapupOptionHelper.DeniedOptions(PostWrapupOptionsValue); }
        }

        public int Lines
        {
            get { return m_Activity.Lines; }
            set { m_Activity.Lines = value; }
        }

        public int TimeOffset
        {
            get { return m_Activity.TimeOffset; }
            set { m_Activity.TimeOffset = value; }
        }

        public int KeepRecording
        {
            get { return m_Activity.KeepRecording; }
            set { m_Activity.KeepRecording = value; }
        }

        public String Owner
        {
            get { return m_Activity.Owner; }
            set { m_Activity.Owner = value; }
        }

        public String PreprocessorParams
        {
            get { return m_Activity.PreprocessorParams; }
            set { m_Activity.PreprocessorParams = value; }
        }

        public String PostprocessorParams
        {
            get { return m_Activity.PostprocessorParams; }
            set { m_Activity.PostprocessorParams = value; }
        }

        public String MusicPrompt
        {
            get { return m_Activity.MusicPrompt; }
            set { m_Activity.MusicPrompt = value; }
        }

        public String HoldPrompt
        {
            get { return m_Activity.HoldPrompt; }
            set { m_Activity.HoldPrompt = value; }
        }

        public String WaitMusicProcessor
        {
            get { return m_Activity.WaitMusicProcessor; }
            set { m_Activity.WaitMusicProcessor = value; }
        }

        public XmlDocument ProviderConfigSettings
        {
            get { return m_Activity.ProviderConfigSettings; }
        }

        /// <summary>
        /// Fixed override of the AdminObject type-name member; it does not depend on instance
        /// state.
        /// </summary>
        protected override String FullTypeName
        {
            get { return "am"; }
        }
        #endregion

        /// <summary>
        /// Chooses an outbound activity id for callbacks. The order is the explicit
        /// CallbackActivityId if set; then, using this activity's first language, an outbound
        /// activity of the campaign whose InformationalLanguage equals it; then one whose own
        /// language list contains it; then the campaign's first outbound activity. If none applies,
        /// or any step throws, it returns this inbound activity's own Id.
        /// </summary>
        public string BestCallbackActivity {
            get {
                try {
                    if (!string.IsNullOrEmpty(CallbackActivityId))
                        return CallbackActivityId;
                    string lang = null;
                    // Only the first language in the list is used. An empty list skips both
                    // language searches and goes straight to the first-outbound fallback.
                    if (Activity.ActivityLanguages.Count > 0) lang = Activity.ActivityLanguages[0].LanguageId;

                    if (lang != null) {
                        // The informational-language pass covers all outbound activities before
                        // the membership pass starts. With lang fr, if outbound A has
                        // InformationalLanguage en but lists fr, and outbound B has
                        // InformationalLanguage fr, then B is returned even though A comes first.
                        foreach(OutboundActivity outAct in Activity.Campaign.OutboundActivities) {
                            if (lang.Equals(outAct.InformationalLanguage))
                                return outAct.Id;
                        }
                        foreach (OutboundActivity outAct in Activity.Campaign.OutboundActivities) {
                            List<ActivityLanguage> outLanguages = new List<ActivityLanguage>(outAct.ActivityLanguages);
                            var sortedLanguages = outLanguages.OrderByDescending(L => L.Level);
                            // Walks outLanguages in its stored order. Since any match returns that
                            // activity, language order does not change the result; only the order
                            // of the outbound activities does.
                            foreach(ActivityLanguage al in outLanguages) {
                                if (al.LanguageId.Equals(lang))
                                    return outAct.Id;
                            }
                        }
                        
                    }

                    if (Activity.Campaign.OutboundActivities.Count > 0)
                        return Activity.Campaign.OutboundActivities[0].Id;

                }
                catch {
                }
                // The empty catch also routes a null Activity, Campaign or language entry here, so
                // callers get this activity's Id rather than an exception.
                return Id;
            }
        }

        /// <summary>
        /// Uses the same search order and fallbacks as BestCallbackActivity, starting from
        /// AbandonsCallbackActivityId instead; AbandonsAreCalledBack is not consulted.
        /// </summary>
        public string BestAbandonsCallbackActivity {
            get {
                try {
                    if (!string.IsNullOrEmpty(AbandonsCallbackActivityId))
                        return AbandonsCallbackActivityId;
                    string lang = null;
                    if (Activity.ActivityLanguages.Count > 0) lang = Activity.ActivityLanguages[0].LanguageId;

                    if (lang != null) {
                        foreach (OutboundActivity outAct in Activity.Campaign.OutboundActivities) {
                            if (lang.Equals(outAct.InformationalLanguage))
                                return outAct.Id;
                        }
                        foreach (OutboundActivity outAct in Activity.Campaign.OutboundActivities) {
                            List<ActivityLanguage> outLanguages = new List<ActivityLanguage>(outAct.ActivityLanguages);
                            var sortedLanguages = outLanguages.OrderByDescending(L => L.Level);

                            foreach (ActivityLanguage al in outLanguages) {
                                if (al.LanguageId.Equals(lang))
                                    return outAct.Id;
                            }
                        }

                    }

                    if (Activity.Campaign.OutboundActivities.Count > 0)
                        return Activity.Campaign.OutboundActivities[0].Id;

                }
                catch {
                }
                return Id;
            }
        }

        public string WorkflowId {
            get {
                return m_Activity.WorkflowId;
            }
        }

        public string Announce {
            get {
                return m_Activity.Announce;
            }
        }

        public bool IsCallbackNumberReadOnly {
            get {
                return m_Activity.IsCallbackNumberReadOnly;
            }
            set {
                m_Activity.IsCallbackNumberReadOnly = value;
            }
        }

        /// <summary>
        /// Reads through the Activity property instead of the field; that getter returns
        /// m_Activity, so behavior is the same as the members above.
        /// </summary>
        public String PluginId {
            get {
                return Activity.PluginId;
            }
        }

        public String SupGroupKey {
            get {
                return Activity.SupGroupKey;
            }
        }

        /// <summary>
        /// The only forwarding member that tolerates a null m_Activity. It reads 0 and ignores
        /// writes until an Activity is attached, so a value set before Load(Activity[]) is lost.
        /// </summary>
        public override int State {
            get {
                if (m_Activity != null)
                    return m_Activity.State;
                else
                    return 0;
            }

            set {
                if (m_Activity != null)
                    m_Activity.State = value;
            }
        }

        /// <summary>
        /// Tagged for XML element output even though the list lives on the wrapped Activity, not on
        /// this object; ActivityLanguages below follows the same pattern.
        /// </summary>
        [DBXmlElement("skills", ElementType = DBXmlElementType.Objects)]
        public List<ActivitySkill> ActivitySkills {
            get { return Activity.ActivitySkills; }
        }
        [DBXmlElementAttribute("languages", ElementType = DBXmlElementType.Objects)]
        public List<ActivityLanguage> ActivityLanguages {
            get { return Activity.ActivityLanguages; }
        }

        public AutomaticTranscriptionBehavior AutomaticTranscriptionBehavior {
            get {
                return Activity.AutomaticTranscriptionBehavior;
            }
        }

        public string TranscriptionRuleSet {
            get {
                return Activity.TranscriptionRuleSet;
            }
        }

        public int AutomaticTranscriptionBehaviorValue {
            get {
                return Activity.AutomaticTranscriptionBehaviorValue;
            }
        }

        public XmlDocument ExternalData { 
            get {
                return m_Activity.ExternalData;
            } 
            set {
                m_Activity.ExternalData = value;
            }
        }

        /// <summary>
        /// The five prompt properties from here are plain stored strings whose 250-character limit
        /// is declared only in the attribute; nothing in this class checks the length.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "The bye prompt to be used.", Nullable = true)]
        public string ByePrompt {
            get { return m_ByePrompt; }
            set { m_ByePrompt = value; }
        }

        [DBSerializableField(Length = 250, Description = "The leave prompt to be used.", Nullable = true)]
        public string LeavePrompt {
            get { return m_LeavePrompt; }
            set { m_LeavePrompt = value; }
        }

        [DBSerializableField(Length = 250, Description = "The retrieve prompt to be used.", Nullable = true)]
        public string RetrievePrompt {
            get { return m_RetrievePrompt; }
            set { m_RetrievePrompt = value; }
        }

        [DBSerializableField(Length = 250, Description = "The forward prompt to be used.", Nullable = true)]
        public string ForwardPrompt {
            get { return m_ForwardPrompt; }
            set { m_ForwardPrompt = value; }
        }

        [DBSerializableField(Length = 250, Description = "The agent welcome prompt to be used.", Nullable = true)]
        public string AgentInitialPrompt {
            get { return m_AgentInitialPrompt; }
            set { m_AgentInitialPrompt = value; }
        }



        #region Attributes

        /// <summary>
        /// The shared activity record this object extends. It is set by Load(Activity[]), the
        /// Activity setter or the copy constructor, and read by nearly every IActivity member.
        /// </summary>
        private Activity m_Activity;

        private int m_WaitMusicLength;

        private Boolean m_PreprocessorReplacesSkills;

        private Boolean m_PreprocessorReplacesLanguages;

        private float m_InitialProfit;

        private float m_AlternateInitialProfit;

        private string m_AlternateInitialProfitRule;

        /// <summary>
        /// Explicit callback target; when null or empty, BestCallbackActivity computes a fallback
        /// instead.
        /// </summary>
        private string m_CallbackActivityId;
        private string m_VoicemailActivityId;

        private Boolean m_AbandonsAreCalledBack;
        private string m_AbandonsCallbackActivityId;


        private Boolean m_PromptForOverflow;
        private string m_OverflowPrompt;

        private int m_OverflowPromptStartingLoop;
        private string m_OverflowActiveDTMFs;

        /// <summary>
        /// Raw storage behind both OverflowActionType and the typed OverflowActionTypeValue.
        /// </summary>
        private int m_OverflowActionType;

        private string m_OverflowActionParam;

        private string m_OverflowPreprocessorParams;

        private string m_OverflowRerouteParam;

        private int m_SlaPercentageToHandle;

        private int m_SlaPercentageHandledInTime;

        private int m_SlaTime;

        private int m_SlaMode;

        private Boolean m_SlaIncludeOverflow;

        private Boolean m_UsePreferredAgent;

        private int m_PreferredAgentQueueTime;

        private int m_PreferredAgentValidity;

        /// <summary>
        /// Starts as an empty list so Equals can read Count before Load(ActivityQueue[]) runs.
        /// </summary>
        private List<ActivityQueue> m_ActivityQueues = new List<ActivityQueue>();

        private string m_ByePrompt;
        private string m_LeavePrompt;
        private string m_RetrievePrompt;
        private string m_ForwardPrompt;

        private string m_AgentInitialPrompt;

        #endregion
        /// <summary>
        /// Starts empty so ClosedActions returns an empty list before Load(ClosedAction[]) swaps in
        /// a new one.
        /// </summary>
        private List<ClosedAction> m_ClosedActions = new List<ClosedAction>();
    }
}
