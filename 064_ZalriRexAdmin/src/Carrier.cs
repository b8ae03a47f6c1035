using System;
using System.Data;
using ZalriRex;
using ZalriRex.Data;
namespace ZalriRex.Admin
{
	//Columns:
	//Id				---> name of the carrier, primary key
	//Description		---> textual description of the carrier
	//GroupKey			---> if specified will be used to define primitive grouping capabilities
	//Prefix			---> this is a prefix that can eventually be added by the call processing  code to "nowhere" routes 
	//						       when a longprefix is found at switches
	//Code				---> carrier code to be sent in the routing instruction
	//DefaultOriginator ---> carrier used when external controller routing instruction do not contain a carrier
	//PluginSettings	---> reserved for usage

	[Serializable]
	[DBSerializable(Description="Defines carriers...", TableName="Carriers")]
	public class Carrier: AdminObject
	{
		string m_Id;
		string m_Description;
		string m_GroupKey;
		string m_Prefix;
		string m_Code;
		int    m_DialingDelay;
		string m_DefaultOriginator;
		string m_PluginSettings;

		public Carrier()
		{ }

		/// <summary>
		/// Copies every field one by one, so a field added to this class stays at its default in
		/// copies unless it is also copied here.
		/// </summary>
		public Carrier(Carrier src) : base ( src )
		{
			m_Id            = src.m_Id;
			m_Description   = src.m_Description;
			m_GroupKey      = src.m_GroupKey;
			m_Prefix        = src.m_Prefix;
			m_Code          = src.m_Code;
			m_DialingDelay  = src.m_DialingDelay;
			m_DefaultOriginator = src.m_DefaultOriginator;
			m_PluginSettings= src.m_PluginSettings;
		}

		public Carrier(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base ( info, context )
		{}
		
		/// <summary>
		/// Char with a binary collation makes the key a fixed-length 32-character column compared
		/// case-sensitively; SQL Server pads shorter ids with spaces when storing them.
		/// </summary>
		[DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = SqlDbType.Char, Description="The Location unique identifier.")]
		[DBPrimaryKeyField]
		public string Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		[DBSerializableField(Length = 250, Description="Location description.")]
		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		[DBSerializableField(Length = 100, Description="Location group key")]
		public string GroupKey
		{
			get { return m_GroupKey; }
			set { m_GroupKey = value; }
		}

		[DBSerializableField(Length = 100, Description="Carrier prefix")]
		public string Prefix
		{
			get { return m_Prefix; }
			set { m_Prefix = value; }
		}

		[DBSerializableField(Length = 100, Description="Carrier id")]
		public string Code
		{
			get { return m_Code; }
			set { m_Code = value; }
		}

		/// <summary>
		/// The column may hold null and defaults to 0, but the property is a plain int, so a
		/// carrier built in code always has a value, 0 unless set.
		/// </summary>
		[DBSerializableField(Default = "0", Description="Dialing delay", Nullable=true)]
		public int DialingDelay
		{
			get { return m_DialingDelay; }
			set { m_DialingDelay = value; }
		}

		[DBSerializableField(Length = 100, Description="Default originator")]
		public string DefaultOriginator
		{
			get { return m_DefaultOriginator; }
			set { m_DefaultOriginator = value; }
		}

		[DBSerializableField(Length = -1, Description="Plugin settings.")]
		public string PluginSettings
		{
			get { return m_PluginSettings; }
			set { m_PluginSettings = value; }
		}

		public override bool Equals(object obj)
		{
			return base.Equals (obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// A fixed string, so renaming or moving the class does not change this value.
		/// </summary>
		protected override string FullTypeName
		{
			get { return "ZalriRex.Admin.Carrier"; }
		}
	}
}
