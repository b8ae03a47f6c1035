namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Xml;
	using Belnolia.Client;
	using ZalriRex.Data;

	/// <summary>
	/// The general settings (table Settings, one row "defaultsetting++++++++++++++++++"): the values
	/// that teams, agents, activities and campaigns fall back on.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Settings", Description = "The general settings.")]
	public class Setting : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private string m_Script;
		private string m_ScriptId;
		private string m_ScriptParams;
		private string m_Workflow;
		private string m_Originator;
		private int m_CongestionRatioAlertThreshold;
		private int m_CongestionRatioWarningThreshold;
		private int m_InboundAutoReadyDelay;
		private int m_OutboundAutoReadyDelay;
		private bool? m_WrapupExtendable;
		private int m_WrapupTime;
		private int m_PostWrapupOptionsValue;
		private int m_AddressBookOptionsValue;
		private int m_AddressBookActivityClosedBehaviorValue;
		private string m_AddressBookId;
		private int m_KeepRecording;
		private bool? m_AutomaticRecording;
		private int m_ScreenRecordingValue;
		private string m_Theme;
		private string m_TranscriptionRuleSet;
		private int m_AutomaticTranscriptionBehaviorValue;
		private XmlDocument m_ExternalData;
		private Preprocessor m_PredefinedScript;

		public Setting()
		{
		}

		public Setting(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The setting unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the settings.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 500, Description = "The script of the manual calls.")]
		public string Script { get { return m_Script; } set { m_Script = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The predefined script of the manual calls. To be related to Preprocessors.Id.")]
		public string ScriptId { get { return m_ScriptId; } set { m_ScriptId = value; } }

		[DBSerializableField(Length = -1, Description = "The script parameters of the manual calls.")]
		public string ScriptParams { get { return m_ScriptParams; } set { m_ScriptParams = value; } }

		[DBSerializableField(Length = 250, Description = "The global workflow.")]
		public string Workflow { get { return m_Workflow; } set { m_Workflow = value; } }

		[DBSerializableField(Length = 100, Description = "The default originator.")]
		public string Originator { get { return m_Originator; } set { m_Originator = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The congestion ratio raising an alert.")]
		public int CongestionRatioAlertThreshold { get { return m_CongestionRatioAlertThreshold; } set { m_CongestionRatioAlertThreshold = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The congestion ratio raising a warning.")]
		public int CongestionRatioWarningThreshold { get { return m_CongestionRatioWarningThreshold; } set { m_CongestionRatioWarningThreshold = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Delay before an agent is ready again after an inbound contact.")]
		public int InboundAutoReadyDelay { get { return m_InboundAutoReadyDelay; } set { m_InboundAutoReadyDelay = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Delay before an agent is ready again after an outbound contact.")]
		public int OutboundAutoReadyDelay { get { return m_OutboundAutoReadyDelay; } set { m_OutboundAutoReadyDelay = value; } }

		[DBSerializableField(Description = "Indicates if the wrapup can be extended.")]
		public bool? WrapupExtendable { get { return m_WrapupExtendable; } set { m_WrapupExtendable = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The wrapup time.")]
		public int WrapupTime { get { return m_WrapupTime; } set { m_WrapupTime = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The post wrapup options.")]
		public int PostWrapupOptionsValue { get { return m_PostWrapupOptionsValue; } set { m_PostWrapupOptionsValue = value; } }

		public PostWrapupOption AllowedPostWrapupOptions { get { return PostWrapupOptionHelper.AllowedOptions(m_PostWrapupOptionsValue); } }

		public PostWrapupOption DeniedPostWrapupOptions { get { return PostWrapupOptionHelper.DeniedOptions(m_PostWrapupOptionsValue); } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The address book options.")]
		public int AddressBookOptionsValue { get { return m_AddressBookOptionsValue; } set { m_AddressBookOptionsValue = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "What address book entries leading to closed activities do.")]
		public int AddressBookActivityClosedBehaviorValue { get { return m_AddressBookActivityClosedBehaviorValue; } set { m_AddressBookActivityClosedBehaviorValue = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The default address book. To be related to AddressBooks.Id.")]
		public string AddressBookId { get { return m_AddressBookId; } set { m_AddressBookId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Keep recording percentage (negative: random percentage).")]
		public int KeepRecording { get { return m_KeepRecording; } set { m_KeepRecording = value; } }

		[DBSerializableField(Description = "Indicates if the contacts are recorded.")]
		public bool? AutomaticRecording { get { return m_AutomaticRecording; } set { m_AutomaticRecording = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The screen recording mode.")]
		public int ScreenRecordingValue { get { return m_ScreenRecordingValue; } set { m_ScreenRecordingValue = value; } }

		public ScreenRecorderMode ScreenRecording { get { return (ScreenRecorderMode)m_ScreenRecordingValue; } set { m_ScreenRecordingValue = (int)value; } }

		[DBSerializableField(Length = 100, Description = "The default theme.")]
		public string Theme { get { return m_Theme; } set { m_Theme = value; } }

		[DBSerializableField(Length = 250, Description = "The transcription rule set.")]
		public string TranscriptionRuleSet { get { return m_TranscriptionRuleSet; } set { m_TranscriptionRuleSet = value; } }

		[DBSerializableField(Default = "0", Description = "Indicates the transcription behavior.", Nullable = true)]
		public int AutomaticTranscriptionBehaviorValue { get { return m_AutomaticTranscriptionBehaviorValue; } set { m_AutomaticTranscriptionBehaviorValue = value; } }

		public AutomaticTranscriptionBehavior AutomaticTranscriptionBehavior { get { return (AutomaticTranscriptionBehavior)m_AutomaticTranscriptionBehaviorValue; } set { m_AutomaticTranscriptionBehaviorValue = (int)value; } }

		[DBSerializableField(Description = "External data.")]
		public XmlDocument ExternalData { get { return m_ExternalData; } set { m_ExternalData = value; } }

		[DBXmlIgnore]
		public Preprocessor PredefinedScript { get { return m_PredefinedScript; } }

		public void FillPreprocessors(Preprocessor[] preprocessors)
		{
			m_PredefinedScript = null;
			for (int i = 0; i < preprocessors.Length; i++)
				if (preprocessors[i].Id.Equals(m_ScriptId))
				{
					m_PredefinedScript = preprocessors[i];
					return;
				}
		}

		protected override string FullTypeName
		{
			get { return "Setting"; }
		}
	}
}
