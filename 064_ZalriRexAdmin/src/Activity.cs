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
	/// The part every activity has (table Activities); InboundActivities and OutboundActivities
	/// extend it under the same Id and reach it through their Activity property.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Activities", Description = "The definition of the activities, common to inbound and outbound activities.")]
	public class Activity : AdminObject
	{
		private string m_Id;
		private string m_CampaignId;
		private bool m_Active = true;
		private string m_Description;
		private string m_GroupKey;
		private string m_SupGroupKey;
		private int m_MediaType;
		private string m_PluginsSettings;
		private string m_PluginId;
		private string m_StatsOptions;
		private string m_PreprocessorId;
		private string m_PreprocessorParams;
		private string m_PostprocessorId;
		private string m_PostprocessorParams;
		private string m_QueueId;
		private string m_WaitResource;
		private string m_WaitMusicProcessor;
		private string m_MusicPrompt;
		private string m_HoldPrompt;
		private string m_Announce;
		private string m_Script;
		private string m_ScriptId;
		private string m_ScriptParams;
		private string m_WorkflowId;
		private string m_Owner;
		private int m_AutoReadyDelay;
		private bool? m_WrapupExtendable;
		private int m_WrapupTime;
		private int m_PostWrapupOptionsValue;
		private bool m_QualificationRequired;
		private int m_DisableManualQualification;
		private int m_RecordingPlaybackLevel;
		private bool? m_AutomaticRecording;
		private bool m_ListenAllowed = true;
		private int m_ScreenRecordingValue;
		private int m_AutomaticTranscriptionBehaviorValue;
		private string m_TranscriptionRuleSet;
		private int m_KeepRecording;
		private int m_Lines;
		private int m_TimeOffset;
		private int m_AddressBookOptionsValue;
		private string m_AddressBookId;
		private bool m_IsCallbackNumberReadOnly;
		private string m_BestCallbackActivity;
		private XmlDocument m_DataSources;
		private XmlDocument m_ProviderConfigSettings;
		private XmlDocument m_ExternalData;

		private Campaign m_Campaign;
		private Queue m_Queue;
		private Preprocessor m_Preprocessor;
		private Preprocessor m_Postprocessor;
		private Preprocessor m_PredefinedScript;
		private List<ActivitySkill> m_ActivitySkills = new List<ActivitySkill>();
		private List<ActivityLanguage> m_ActivityLanguages = new List<ActivityLanguage>();
		private string[] m_QualificationsExclusionList = new string[0];

		public Activity()
		{
		}

		public Activity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Copies the columns; the links (campaign, queue, processors, skills, languages) are shared.
		/// </summary>
		public Activity(Activity src) : base(src)
		{
			m_TimeStamp = src.m_TimeStamp;
			foreach (System.Reflection.FieldInfo fi in typeof(Activity).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				fi.SetValue(this, fi.GetValue(src));
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The activity unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The owning campaign. To be related to Campaigns.Id.")]
		public string CampaignId { get { return m_CampaignId; } set { m_CampaignId = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the activity is active.")]
		public bool Active { get { return m_Active; } set { m_Active = value; } }

		[DBSerializableField(Length = 250, Description = "The activity description.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 100, Description = "The supervision group key.")]
		public string SupGroupKey { get { return m_SupGroupKey; } set { m_SupGroupKey = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "The media of the activity. To be related to EnumMediaTypes.Id.")]
		public int MediaType { get { return m_MediaType; } set { m_MediaType = value; } }

		public MediaType Type { get { return (MediaType)m_MediaType; } }

		[DBSerializableField(Length = -1, Description = "Settings of the plugins used by the activity.")]
		public string PluginsSettings { get { return m_PluginsSettings; } set { m_PluginsSettings = value; } }

		[DBSerializableField(Length = 250, Description = "The plugin handling the activity.")]
		public string PluginId { get { return m_PluginId; } set { m_PluginId = value; } }

		[DBSerializableField(Length = -1, Description = "Statistics options.")]
		public string StatsOptions { get { return m_StatsOptions; } set { m_StatsOptions = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The preprocessor. To be related to Preprocessors.Id.")]
		public string PreprocessorId { get { return m_PreprocessorId; } set { m_PreprocessorId = value; } }

		[DBSerializableField(Length = -1, Description = "The preprocessor parameters.")]
		public string PreprocessorParams { get { return m_PreprocessorParams; } set { m_PreprocessorParams = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The postprocessor. To be related to Preprocessors.Id.")]
		public string PostprocessorId { get { return m_PostprocessorId; } set { m_PostprocessorId = value; } }

		[DBSerializableField(Length = -1, Description = "The postprocessor parameters.")]
		public string PostprocessorParams { get { return m_PostprocessorParams; } set { m_PostprocessorParams = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The queue. To be related to Queues.Id.")]
		public string QueueId { get { return m_QueueId; } set { m_QueueId = value; } }

		[DBSerializableField(Length = 250, Description = "The resource playing the waiting.")]
		public string WaitResource { get { return m_WaitResource; } set { m_WaitResource = value; } }

		[DBSerializableField(Length = 250, Description = "The waiting music processor.")]
		public string WaitMusicProcessor { get { return m_WaitMusicProcessor; } set { m_WaitMusicProcessor = value; } }

		[DBSerializableField(Length = 500, Description = "The music prompt.")]
		public string MusicPrompt { get { return m_MusicPrompt; } set { m_MusicPrompt = value; } }

		[DBSerializableField(Length = 500, Description = "The hold prompt.")]
		public string HoldPrompt { get { return m_HoldPrompt; } set { m_HoldPrompt = value; } }

		[DBSerializableField(Length = 500, Description = "The announce played to the agent.")]
		public string Announce { get { return m_Announce; } set { m_Announce = value; } }

		[DBSerializableField(Length = 500, Description = "The script url.")]
		public string Script { get { return m_Script; } set { m_Script = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The predefined script. To be related to Preprocessors.Id.")]
		public string ScriptId { get { return m_ScriptId; } set { m_ScriptId = value; } }

		[DBSerializableField(Length = -1, Description = "The script parameters.")]
		public string ScriptParams { get { return m_ScriptParams; } set { m_ScriptParams = value; } }

		[DBSerializableField(Length = 250, Description = "The workflow.")]
		public string WorkflowId { get { return m_WorkflowId; } set { m_WorkflowId = value; } }

		[DBSerializableField(Length = 250, Description = "The owner.")]
		public string Owner { get { return m_Owner; } set { m_Owner = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "Delay before the agent is ready again.")]
		public int AutoReadyDelay { get { return m_AutoReadyDelay; } set { m_AutoReadyDelay = value; } }

		[DBSerializableField(Description = "Indicates if the wrapup can be extended; null takes the default.")]
		public bool? WrapupExtendable { get { return m_WrapupExtendable; } set { m_WrapupExtendable = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "The wrapup time.")]
		public int WrapupTime { get { return m_WrapupTime; } set { m_WrapupTime = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The post wrapup options (allowed in the lower 16 bits, denied in the upper ones).")]
		public int PostWrapupOptionsValue { get { return m_PostWrapupOptionsValue; } set { m_PostWrapupOptionsValue = value; } }

		public PostWrapupOption AllowedPostWrapupOptions { get { return PostWrapupOptionHelper.AllowedOptions(m_PostWrapupOptionsValue); } }

		public PostWrapupOption DeniedPostWrapupOptions { get { return PostWrapupOptionHelper.DeniedOptions(m_PostWrapupOptionsValue); } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if a qualification is required.")]
		public bool QualificationRequired { get { return m_QualificationRequired; } set { m_QualificationRequired = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Disables the manual qualification.")]
		public int DisableManualQualification { get { return m_DisableManualQualification; } set { m_DisableManualQualification = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The recording playback level.")]
		public int RecordingPlaybackLevel { get { return m_RecordingPlaybackLevel; } set { m_RecordingPlaybackLevel = value; } }

		[DBSerializableField(Description = "Indicates if the contacts are recorded; null takes the campaign's value.")]
		public bool? AutomaticRecording { get { return m_AutomaticRecording; } set { m_AutomaticRecording = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the recordings can be listened to.")]
		public bool ListenAllowed { get { return m_ListenAllowed; } set { m_ListenAllowed = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The screen recording mode.")]
		public int ScreenRecordingValue { get { return m_ScreenRecordingValue; } set { m_ScreenRecordingValue = value; } }

		public ScreenRecorderMode ScreenRecording { get { return (ScreenRecorderMode)m_ScreenRecordingValue; } set { m_ScreenRecordingValue = (int)value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The automatic transcription behavior.")]
		public int AutomaticTranscriptionBehaviorValue { get { return m_AutomaticTranscriptionBehaviorValue; } set { m_AutomaticTranscriptionBehaviorValue = value; } }

		public AutomaticTranscriptionBehavior AutomaticTranscriptionBehavior { get { return (AutomaticTranscriptionBehavior)m_AutomaticTranscriptionBehaviorValue; } set { m_AutomaticTranscriptionBehaviorValue = (int)value; } }

		[DBSerializableField(Length = 250, Description = "The transcription rule set.")]
		public string TranscriptionRuleSet { get { return m_TranscriptionRuleSet; } set { m_TranscriptionRuleSet = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Keep recording percentage (negative: random percentage).")]
		public int KeepRecording { get { return m_KeepRecording; } set { m_KeepRecording = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The number of lines.")]
		public int Lines { get { return m_Lines; } set { m_Lines = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The time offset in minutes.")]
		public int TimeOffset { get { return m_TimeOffset; } set { m_TimeOffset = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The address book options.")]
		public int AddressBookOptionsValue { get { return m_AddressBookOptionsValue; } set { m_AddressBookOptionsValue = value; } }

		public AddressBookOption AddressBookOptions { get { return (AddressBookOption)m_AddressBookOptionsValue; } set { m_AddressBookOptionsValue = (int)value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The address book. To be related to AddressBooks.Id.")]
		public string AddressBookId { get { return m_AddressBookId; } set { m_AddressBookId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the callback number is read only.")]
		public bool IsCallbackNumberReadOnly { get { return m_IsCallbackNumberReadOnly; } set { m_IsCallbackNumberReadOnly = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The activity taking the callbacks.")]
		public string BestCallbackActivity { get { return m_BestCallbackActivity; } set { m_BestCallbackActivity = value; } }

		[DBSerializableField(Description = "The data sources.")]
		public XmlDocument DataSources { get { return m_DataSources; } set { m_DataSources = value; } }

		[DBSerializableField(Description = "The provider configuration settings.")]
		public XmlDocument ProviderConfigSettings { get { return m_ProviderConfigSettings; } set { m_ProviderConfigSettings = value; } }

		[DBSerializableField(Description = "External data.")]
		public XmlDocument ExternalData { get { return m_ExternalData; } set { m_ExternalData = value; } }

		[DBXmlIgnore]
		public Campaign Campaign { get { return m_Campaign; } }

		[DBXmlIgnore]
		public Queue Queue { get { return m_Queue; } }

		[DBXmlIgnore]
		public Preprocessor Preprocessor { get { return m_Preprocessor; } }

		[DBXmlIgnore]
		public Preprocessor Postprocessor { get { return m_Postprocessor; } }

		[DBXmlIgnore]
		public Preprocessor PredefinedScript { get { return m_PredefinedScript; } }

		/// <summary>
		/// The qualification tree of the activity's campaign.
		/// </summary>
		[DBXmlIgnore]
		public Qualification Qualification { get { return m_Campaign == null ? null : m_Campaign.QualificationValue; } }

		public List<ActivitySkill> ActivitySkills { get { return m_ActivitySkills; } }

		public List<ActivityLanguage> ActivityLanguages { get { return m_ActivityLanguages; } }

		public string[] QualificationsExclusionList { get { return m_QualificationsExclusionList; } }

		internal void Load(Campaign[] campaigns)
		{
			m_Campaign = null;
			for (int i = 0; i < campaigns.Length; i++)
				if (campaigns[i].Id.Equals(m_CampaignId))
				{
					m_Campaign = campaigns[i];
					return;
				}
		}

		internal void Load(Queue[] queues)
		{
			m_Queue = null;
			for (int i = 0; i < queues.Length; i++)
				if (queues[i].Id.Equals(m_QueueId))
				{
					m_Queue = queues[i];
					return;
				}
		}

		internal void Load(Preprocessor[] preprocessors)
		{
			m_Preprocessor = m_Postprocessor = m_PredefinedScript = null;
			for (int i = 0; i < preprocessors.Length; i++)
			{
				if (preprocessors[i].Id.Equals(m_PreprocessorId))
					m_Preprocessor = preprocessors[i];
				if (preprocessors[i].Id.Equals(m_PostprocessorId))
					m_Postprocessor = preprocessors[i];
				if (preprocessors[i].Id.Equals(m_ScriptId))
					m_PredefinedScript = preprocessors[i];
			}
		}

		internal void Load(ActivitySkill[] skills)
		{
			m_ActivitySkills = new List<ActivitySkill>();
			for (int i = 0; i < skills.Length; i++)
				if (skills[i].ActivityId.Equals(m_Id))
					m_ActivitySkills.Add(skills[i]);
		}

		internal void Load(ActivityLanguage[] languages)
		{
			m_ActivityLanguages = new List<ActivityLanguage>();
			for (int i = 0; i < languages.Length; i++)
				if (languages[i].ActivityId.Equals(m_Id))
					m_ActivityLanguages.Add(languages[i]);
		}

		internal void Load(ActivityQualificationExclusion[] exclusions)
		{
			List<string> list = new List<string>();
			for (int i = 0; i < exclusions.Length; i++)
				if (exclusions[i].ActivityId.Equals(m_Id))
					list.Add(exclusions[i].QualificationId);
			m_QualificationsExclusionList = list.ToArray();
		}

		protected override string FullTypeName
		{
			get { return "Activity"; }
		}
	}

	/// <summary>
	/// A language an activity asks for, with the level required (table ActivitiesLanguages).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "ActivitiesLanguages", Description = "The languages required by the activities.")]
	public class ActivityLanguage : AdminObject
	{
		private string m_ActivityId;
		private string m_LanguageId;
		private int m_Level;
		private int m_MinLevel;
		private int m_DecreaseDuration;

		public ActivityLanguage()
		{
		}

		public ActivityLanguage(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The activity. To be related to Activities.Id.")]
		public string ActivityId { get { return m_ActivityId; } set { m_ActivityId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The language. To be related to Languages.Id.")]
		public string LanguageId { get { return m_LanguageId; } set { m_LanguageId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The level required.")]
		public int Level { get { return m_Level; } set { m_Level = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The minimum level accepted once the decrease duration is over.")]
		public int MinLevel { get { return m_MinLevel; } set { m_MinLevel = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The time in seconds for the level to decrease to the minimum level.")]
		public int DecreaseDuration { get { return m_DecreaseDuration; } set { m_DecreaseDuration = value; } }

		protected override string FullTypeName
		{
			get { return "ActivityLanguage"; }
		}
	}

	/// <summary>
	/// A qualification of the campaign that an activity does not offer (table
	/// ActivitiesQualificationsExclusions).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "ActivitiesQualificationsExclusions", Description = "The qualifications excluded from activities.")]
	public class ActivityQualificationExclusion : AdminObject
	{
		private string m_ActivityId;
		private string m_QualificationId;

		public ActivityQualificationExclusion()
		{
		}

		public ActivityQualificationExclusion(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The activity. To be related to Activities.Id.")]
		public string ActivityId { get { return m_ActivityId; } set { m_ActivityId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The excluded qualification. To be related to Qualifications.Id.")]
		public string QualificationId { get { return m_QualificationId; } set { m_QualificationId = value; } }

		protected override string FullTypeName
		{
			get { return "ActivityQualificationExclusion"; }
		}
	}
}
