namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Xml;
	using Belnolia.Client;
	using ZalriRex.Data;

	/// <summary>
	/// An outbound activity (table OutboundActivities): the dialing part of an activity whose
	/// common part is the Activity of the same Id, reached like InboundActivity does.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "OutboundActivities", Description = "The definition of outbound activities. This is an extension of the Activities table.")]
	public class OutboundActivity : AdminObject, IActivity
	{
		private string m_Id;
		private string m_SecurityContextId;
		private string m_OwnerUserId;
		private int m_Mode = (int)ZalriRex.Admin.DialingMode.Preview;
		private bool m_Paused;
		private bool m_AllowSearchMode;
		private int m_AutoDialDelay = -1;
		private bool m_AutoDialDelayExtendable;
		private int m_RingTime;
		private string m_LocationId;
		private string m_CarrierId;
		private string m_Originator;
		private string m_CallbackRuleId;
		private string m_AmdSettingsId;
		private XmlDocument m_BlackListProvider;
		private string m_BlackListCategory;
		private string m_InformationalLanguage;
		private int m_DialAttemptsRules;
		private bool m_TargetedCallbacksRequireTeamMembership;
		private bool m_VerifyOriginatorAreaCompatibility;
		private bool m_VerifyOriginatorDestinationCompatibility;
		private bool m_PreviewDestinationRestrictedToList;

		private Activity m_Activity;
		private Location m_Location;
		private CallbackRule m_CallbackRule;
		private AmdSettings m_AmdSettings;
		private List<ClosedAction> m_ClosedActions = new List<ClosedAction>();

		public OutboundActivity()
		{
		}

		public OutboundActivity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The activity unique identifier. To be related to Activities.Id.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The id of the security context.")]
		public string SecurityContextId { get { return m_SecurityContextId; } set { m_SecurityContextId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The id of the owner user.")]
		public string OwnerUserId { get { return m_OwnerUserId; } set { m_OwnerUserId = value; } }

		[DBSerializableField(Default = "2", Nullable = false, Description = "The dialing mode. To be related to EnumOutboundModes.Id.")]
		public int ModeValue { get { return m_Mode; } set { m_Mode = value; } }

		public DialingMode Mode { get { return (DialingMode)m_Mode; } set { m_Mode = (int)value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the dialing is paused.")]
		public bool Paused { get { return m_Paused; } set { m_Paused = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if agents may search contacts.")]
		public bool AllowSearchMode { get { return m_AllowSearchMode; } set { m_AllowSearchMode = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "Delay before a previewed contact is dialed (-1: never).")]
		public int AutoDialDelay { get { return m_AutoDialDelay; } set { m_AutoDialDelay = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the agent may extend the auto dial delay.")]
		public bool AutoDialDelayExtendable { get { return m_AutoDialDelayExtendable; } set { m_AutoDialDelayExtendable = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The ringing time in seconds (0: default).")]
		public int RingTime { get { return m_RingTime; } set { m_RingTime = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The location dialing. To be related to Locations.Id.")]
		public string LocationId { get { return m_LocationId; } set { m_LocationId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The carrier. To be related to Carriers.Id.")]
		public string CarrierId { get { return m_CarrierId; } set { m_CarrierId = value; } }

		[DBSerializableField(Length = 250, Description = "The originators, or numbering plan entries giving them.")]
		public string Originator { get { return m_Originator; } set { m_Originator = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The callback rule. To be related to CallbackRules.Id.")]
		public string CallbackRuleId { get { return m_CallbackRuleId; } set { m_CallbackRuleId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The answering machine detection settings. To be related to AmdSettings.Id.")]
		public string AmdSettingsId { get { return m_AmdSettingsId; } set { m_AmdSettingsId = value; } }

		[DBSerializableField(Description = "The black list provider: its settings (Root/Config providerid, Reference).")]
		public XmlDocument BlackListProvider { get { return m_BlackListProvider; } set { m_BlackListProvider = value; } }

		[DBSerializableField(Length = 250, Description = "The black list category.")]
		public string BlackListCategory { get { return m_BlackListCategory; } set { m_BlackListCategory = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The language the activity informs in. To be related to Languages.Id.")]
		public string InformationalLanguage { get { return m_InformationalLanguage; } set { m_InformationalLanguage = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "How the dial attempts are counted.")]
		public int DialAttemptsRules { get { return m_DialAttemptsRules; } set { m_DialAttemptsRules = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if a targeted callback needs an agent of a team serving the queue.")]
		public bool TargetedCallbacksRequireTeamMembership { get { return m_TargetedCallbacksRequireTeamMembership; } set { m_TargetedCallbacksRequireTeamMembership = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if originators must fit the contact's area.")]
		public bool VerifyOriginatorAreaCompatibility { get { return m_VerifyOriginatorAreaCompatibility; } set { m_VerifyOriginatorAreaCompatibility = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if originators must fit the destination.")]
		public bool VerifyOriginatorDestinationCompatibility { get { return m_VerifyOriginatorDestinationCompatibility; } set { m_VerifyOriginatorDestinationCompatibility = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if a previewing agent may only dial the contact's numbers.")]
		public bool PreviewDestinationRestrictedToList { get { return m_PreviewDestinationRestrictedToList; } set { m_PreviewDestinationRestrictedToList = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Which dials the abandon rate counts. To be related to EnumOutboundAbandonRateModes.Id.")]
		public int AbandonRateInterpretationValue { get; set; }

		public AbandonRateMode AbandonRateMode { get { return (AbandonRateMode)AbandonRateInterpretationValue; } set { AbandonRateInterpretationValue = (int)value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The target abandon rate, in percents.")]
		public int TargetAbandons { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The maximum abandon rate, in percents.")]
		public int MaxAbandons { get; set; }

		[DBSerializableField(Default = "1", Nullable = false, Description = "The dialing lines per agent in the power modes.")]
		public int DialPerAgent { get; set; } = 1;

		[DBSerializableField(Default = "0", Nullable = false, Description = "The maximum dialing lines per agent (0: no limit).")]
		public int MaxDialPerAgent { get; set; }

		[DBXmlIgnore]
		public Location Location { get { return m_Location; } }

		[DBXmlIgnore]
		public CallbackRule CallbackRule { get { return m_CallbackRule; } }

		[DBXmlIgnore]
		public AmdSettings AmdSettings { get { return m_AmdSettings; } }

		public List<ClosedAction> ClosedActions { get { return m_ClosedActions; } }

		public Activity Activity { get { return m_Activity; } set { m_Activity = value; } }

		internal void Load(Activity[] activities)
		{
			m_Activity = null;
			for (int i = 0; i < activities.Length; i++)
				if (activities[i].Id.Equals(m_Id))
				{
					m_Activity = activities[i];
					return;
				}
		}

		internal void Load(AmdSettings[] settings)
		{
			m_AmdSettings = null;
			for (int i = 0; i < settings.Length; i++)
				if (settings[i].Id.Equals(m_AmdSettingsId))
				{
					m_AmdSettings = settings[i];
					return;
				}
		}

		internal void Load(Location[] locations)
		{
			m_Location = null;
			for (int i = 0; i < locations.Length; i++)
				if (locations[i].Id.Equals(m_LocationId))
				{
					m_Location = locations[i];
					return;
				}
		}

		internal void Load(CallbackRule[] rules)
		{
			m_CallbackRule = null;
			for (int i = 0; i < rules.Length; i++)
				if (rules[i].Id.Equals(m_CallbackRuleId))
				{
					m_CallbackRule = rules[i];
					return;
				}
		}

		internal void Load(ClosedAction[] closedActions)
		{
			m_ClosedActions = new List<ClosedAction>();
			foreach (ClosedAction ca in closedActions)
				if (ca.ActivityId.Equals(m_Id))
					m_ClosedActions.Add(ca);
		}

		/// <summary>
		/// Equal when the stored row and the activity's common part are both unchanged.
		/// </summary>
		public override bool Equals(object obj)
		{
			OutboundActivity act = obj as OutboundActivity;
			if (act == null || !base.Equals(obj))
				return false;
			return m_Activity == null ? act.m_Activity == null : m_Activity.Equals(act.m_Activity);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// State follows the common part, as InboundActivity's does.
		/// </summary>
		public override int State
		{
			get { return m_Activity != null ? m_Activity.State : 0; }
			set { if (m_Activity != null) m_Activity.State = value; }
		}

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
		/// Enum view of AddressBookOptionsValue, which itself is stored on the wrapped Activity.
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

		/// <summary>
		/// Derived from PostWrapupOptionsValue on every read, so the value follows any change to
		/// that field.
		/// </summary>
		public PostWrapupOption AllowedPostWrapupOptions
		{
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

		public XmlDocument DataSources
		{
			get
			{
				if (m_Activity.Campaign == null)
					return null;
				if (m_Activity.Campaign.CustomConfig != null)
					return m_Activity.Campaign.CustomConfig;
				if (m_Activity.Campaign.DataFieldsConfiguration != null)
					return m_Activity.Campaign.DataFieldsConfiguration.ToDataSources(m_Activity.Id, m_Activity.Campaign.ConnectionProperties, m_Activity.Campaign.UserTable);
				return DataFieldsConfiguration.ToDataSources(m_Activity.Id, m_Activity.Campaign.ConnectionProperties, m_Activity.Campaign.UserTable);
			}
		}

		/// <summary>
		/// Callbacks of an outbound activity are taken by the activity itself.
		/// </summary>
		public string BestCallbackActivity { get { return m_Id; } }

		public string WorkflowId { get { return m_Activity.WorkflowId; } }

		public string Announce { get { return m_Activity.Announce; } }

		public bool IsCallbackNumberReadOnly { get { return m_Activity.IsCallbackNumberReadOnly; } }

		public string PluginId { get { return m_Activity.PluginId; } }

		public string SupGroupKey { get { return m_Activity.SupGroupKey; } }

		public List<ActivitySkill> ActivitySkills { get { return m_Activity.ActivitySkills; } }

		public List<ActivityLanguage> ActivityLanguages { get { return m_Activity.ActivityLanguages; } }

		public AutomaticTranscriptionBehavior AutomaticTranscriptionBehavior { get { return m_Activity.AutomaticTranscriptionBehavior; } }

		public string TranscriptionRuleSet { get { return m_Activity.TranscriptionRuleSet; } }

		public int AutomaticTranscriptionBehaviorValue { get { return m_Activity.AutomaticTranscriptionBehaviorValue; } }

		public XmlDocument ExternalData { get { return m_Activity.ExternalData; } set { m_Activity.ExternalData = value; } }

		protected override string FullTypeName
		{
			get { return "OutboundActivity"; }
		}
	}
}
