namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// A media server or gateway at a location (table Resources): its base uri, the uris of the roles
	/// it plays, its line counts, cost, carriers and the FTP access to its files.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Resources", Description = "The definitions of resources.")]
	public class Resource : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private string m_LocationId;
		private bool m_Enabled = true;
		private string m_BaseUri;
		private string m_UserAgent;
		private float m_Cost;
		private int m_MaxLines = -1;
		private int m_MaxInLines = -1;
		private int m_MaxOutLines = -1;
		private string m_OutboundGateway;
		private string m_ExtensionsGateway;
		private string m_IvrPlayer;
		private string m_Ringer;
		private string m_Recording;
		private string m_RecordingPlayer;
		private string m_QueueLoopPlayer;
		private string m_HoldMusicPlayer;
		private string m_ConferenceBridge;
		private string m_Monitoring;
		private string m_Announcer;
		private string m_AnsweringMachineDetector;
		private string m_AddonsCompatibility;
		private string m_FtpUrl;
		private string m_FtpUser;
		private string m_FtpPassword;
		private Location m_Location;
		private List<ResourceCarrier> m_Carriers = new List<ResourceCarrier>();

		public Resource()
		{
		}

		public Resource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The resource unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the resource.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The location. To be related to Locations.Id.")]
		public string LocationId { get { return m_LocationId; } set { m_LocationId = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the resource is used.")]
		public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		[DBSerializableField(Length = 250, Description = "The base uri of the resource.")]
		public string BaseUri { get { return m_BaseUri; } set { m_BaseUri = value; } }

		[DBSerializableField(Length = 100, Description = "The kind of server (user agent).")]
		public string UserAgent { get { return m_UserAgent; } set { m_UserAgent = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The cost of the resource.")]
		public float Cost { get { return m_Cost; } set { m_Cost = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "The number of lines (-1: unlimited).")]
		public int MaxLines { get { return m_MaxLines; } set { m_MaxLines = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "The number of inbound lines (-1: unlimited).")]
		public int MaxInLines { get { return m_MaxInLines; } set { m_MaxInLines = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "The number of outbound lines (-1: unlimited).")]
		public int MaxOutLines { get { return m_MaxOutLines; } set { m_MaxOutLines = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the outbound gateway role.")]
		public string OutboundGateway { get { return m_OutboundGateway; } set { m_OutboundGateway = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the extensions gateway role.")]
		public string ExtensionsGateway { get { return m_ExtensionsGateway; } set { m_ExtensionsGateway = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the IVR player role.")]
		public string IvrPlayer { get { return m_IvrPlayer; } set { m_IvrPlayer = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the ringer role.")]
		public string Ringer { get { return m_Ringer; } set { m_Ringer = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the recording role.")]
		public string Recording { get { return m_Recording; } set { m_Recording = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the recording player role.")]
		public string RecordingPlayer { get { return m_RecordingPlayer; } set { m_RecordingPlayer = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the queue loop player role.")]
		public string QueueLoopPlayer { get { return m_QueueLoopPlayer; } set { m_QueueLoopPlayer = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the hold music player role.")]
		public string HoldMusicPlayer { get { return m_HoldMusicPlayer; } set { m_HoldMusicPlayer = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the conference bridge role.")]
		public string ConferenceBridge { get { return m_ConferenceBridge; } set { m_ConferenceBridge = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the monitoring role.")]
		public string Monitoring { get { return m_Monitoring; } set { m_Monitoring = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the announcer role.")]
		public string Announcer { get { return m_Announcer; } set { m_Announcer = value; } }

		[DBSerializableField(Length = 250, Description = "Uri of the answering machine detector role.")]
		public string AnsweringMachineDetector { get { return m_AnsweringMachineDetector; } set { m_AnsweringMachineDetector = value; } }

		[DBSerializableField(Length = -1, Description = "The plugins the resource works with.")]
		public string AddonsCompatibility { get { return m_AddonsCompatibility ?? string.Empty; } set { m_AddonsCompatibility = value; } }

		[DBSerializableField(Length = 250, Description = "The FTP url of the resource's files.")]
		public string FtpUrl { get { return m_FtpUrl; } set { m_FtpUrl = value; } }

		[DBSerializableField(Length = 100, Description = "The FTP user.")]
		public string FtpUser { get { return m_FtpUser; } set { m_FtpUser = value; } }

		[DBSerializableField(Length = 100, Description = "The FTP password.")]
		public string FtpPassword { get { return m_FtpPassword; } set { m_FtpPassword = value; } }

		[DBXmlIgnore]
		public Location Location { get { return m_Location; } }

		public List<ResourceCarrier> Carriers { get { return m_Carriers; } }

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

		internal void Load(ResourceCarrier[] carriers)
		{
			m_Carriers = new List<ResourceCarrier>();
			for (int i = 0; i < carriers.Length; i++)
				if (carriers[i].ResourceId.Equals(m_Id))
					m_Carriers.Add(carriers[i]);
		}

		protected override string FullTypeName
		{
			get { return "Resource"; }
		}
	}
}
