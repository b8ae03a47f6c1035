namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// A plugin installed in the suite (table Plugins): its settings and the types of its admin
	/// editors for the configuration, campaigns, activities and carriers.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Plugins", Description = "The definitions of plugins.")]
	public class Plugin : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private byte[] m_Icon;
		private int m_Capabilities;
		private string m_Settings;
		private string m_ConfigurationAdminPlugin;
		private string m_CampaignAdminPlugin;
		private string m_ActivityAdminPlugin;
		private string m_CarrierAdminPlugin;

		public Plugin()
		{
		}

		public Plugin(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The plugin unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the plugin.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(FieldType = SqlDbType.VarBinary, Length = -1, Description = "The icon of the plugin.")]
		public byte[] Icon { get { return m_Icon; } set { m_Icon = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The capabilities of the plugin (flags).")]
		public int Capabilities { get { return m_Capabilities; } set { m_Capabilities = value; } }

		[DBSerializableField(Length = -1, Description = "The settings of the plugin.")]
		public string Settings { get { return m_Settings; } set { m_Settings = value; } }

		[DBSerializableField(Length = 500, Description = "The type editing the plugin's configuration.")]
		public string ConfigurationAdminPlugin { get { return m_ConfigurationAdminPlugin; } set { m_ConfigurationAdminPlugin = value; } }

		[DBSerializableField(Length = 500, Description = "The type of the plugin's campaign settings.")]
		public string CampaignAdminPlugin { get { return m_CampaignAdminPlugin; } set { m_CampaignAdminPlugin = value; } }

		[DBSerializableField(Length = 500, Description = "The type of the plugin's activity settings.")]
		public string ActivityAdminPlugin { get { return m_ActivityAdminPlugin; } set { m_ActivityAdminPlugin = value; } }

		[DBSerializableField(Length = 500, Description = "The type of the plugin's carrier settings.")]
		public string CarrierAdminPlugin { get { return m_CarrierAdminPlugin; } set { m_CarrierAdminPlugin = value; } }

		protected override string FullTypeName
		{
			get { return "Plugin"; }
		}
	}

	/// <summary>
	/// Answering machine detection settings (table AmdSettings).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AmdSettings", Description = "The answering machine detection settings.")]
	public class AmdSettings : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private string m_ServerUrl;
		private string m_Parameters;

		public AmdSettings()
		{
		}

		public AmdSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The settings unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the settings.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 250, Description = "The detection server.")]
		public string ServerUrl { get { return m_ServerUrl; } set { m_ServerUrl = value; } }

		[DBSerializableField(Length = -1, Description = "The detection parameters.")]
		public string Parameters { get { return m_Parameters; } set { m_Parameters = value; } }

		protected override string FullTypeName
		{
			get { return "AmdSettings"; }
		}
	}
}
