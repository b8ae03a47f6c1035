/*
 * Describes an attachment usable in mail and chat activities as a record of the Attachments table,
 * with Id as primary key and CampaignId linking it to a campaign. Further columns hold its
 * description, language, locations, target, two flags and a sort order. Each attributed property
 * exposes one private backing field one to one, and CompatibleMediasValue adds an enum view over
 * the media column. Instances are built empty, copied field by field from another instance, or
 * created through AdminObject's deserialization constructor.
 */
namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	[Serializable()]
	[DBSerializable(TableName = "Attachments", Description = "Defines attachments are usable in mail and chat activities")]
	public class Attachment : AdminObject
	{
		// Attributes
		private string m_Id;
		private string m_CampaignId;
		private string m_Description;
		private int m_CompatibleMedias;
		private string m_Language;
		private string m_Location;
		private string m_UploadLocation;
		private bool m_LocationIsLocal;
		private string m_Target;
		private bool m_InlineDisposition;
		private int m_Sequence;

		// Constructors
		public Attachment()
		{}

		/// <summary>
		/// Copies all eleven backing fields from src, but no AdminObject state is taken from src:
		/// the base part comes from the parameterless base constructor. A null src throws
		/// NullReferenceException on the first read.
		/// </summary>
		public Attachment(Attachment src)
		{
			this.m_Id = src.m_Id;
			this.m_CampaignId = src.m_CampaignId;
			this.m_Description = src.m_Description;
			this.m_CompatibleMedias = src.m_CompatibleMedias;
			this.m_Language = src.m_Language;
			this.m_Location = src.m_Location;
			this.m_UploadLocation = src.m_UploadLocation;
			this.m_LocationIsLocal = src.m_LocationIsLocal;
			this.m_Target = src.m_Target;
			this.m_InlineDisposition = src.m_InlineDisposition;
			this.m_Sequence = src.m_Sequence;
		}

		/// <summary>
		/// Deserialization hands info to AdminObject's constructor, and this body reads no field of
		/// its own.
		/// </summary>
		public Attachment(SerializationInfo info, StreamingContext context)
			: base( info, context )
		{}

		// Properties
		[DBSerializableField(Nullable = false, FieldType = SqlDbType.Char, Length = 32
			, Description = "Attachment unique identifier.", Collate = "Latin1_General_BIN")]
		[DBPrimaryKeyField()]
		public string Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		[DBSerializableField(Length = 250
			, Description = "Attachment description.")]
		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		[DBSerializableField(Nullable = false, FieldType = SqlDbType.Char, Length = 32
			, Description = "The campaign associated to attachment.", Collate = "Latin1_General_BIN")]
		public string CampaignId
		{
			get { return this.m_CampaignId; }
			set { m_CampaignId = value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "The attachment allowed media type.")]
		public int CompatibleMedias
		{
			get { return m_CompatibleMedias; }
			set { m_CompatibleMedias = value; }
		}

		[DBSerializableField(Nullable = true
			, Description = "The language of the text.")]
		public string Language
		{
			get { return m_Language; }
			set { m_Language = value; }
		}

		[DBSerializableField(Nullable = true, Length = 250
			, Description = "The HTML content.")]
		public string Location
		{
			get { return m_Location; }
			set { m_Location = value; }
		}

		[DBSerializableField(Nullable = true, Length = 250
			, Description = "The HTML content.")]
		public string UploadLocation
		{
			get { return m_UploadLocation; }
			set { m_UploadLocation = value; }
		}

		/// <summary>
		/// Although the column is nullable, the bool fields default to false in a new instance, so
		/// LocationIsLocal and InlineDisposition read false until set.
		/// </summary>
		[DBSerializableField(Nullable = true
			, Description = "Specifies if the location refers to a local resource")]
		public bool LocationIsLocal
		{
			get { return m_LocationIsLocal; }
			set { m_LocationIsLocal = value; }
		}

		[DBSerializableField(Nullable = true
			, Description = "Specifies if the disposition is inline")]
		public bool InlineDisposition
		{
			get { return m_InlineDisposition; }
			set { m_InlineDisposition = value; }
		}

		[DBSerializableField(Nullable = true, Length = 250
			, Description = "The HTML content.")]
		public string Target
		{
			get { return m_Target; }
			set { m_Target = value; }
		}

		/// <summary>
		/// Enum view over the same m_CompatibleMedias field that CompatibleMedias exposes, with no
		/// column attribute of its own. Setting 2 through CompatibleMedias makes this return
		/// (MediaType)2, and an int with no matching member still casts without error.
		/// </summary>
		public MediaType CompatibleMediasValue
		{
			get { return ((MediaType)m_CompatibleMedias); }
			set { m_CompatibleMedias = ((int)value); }
		}

		public override bool Equals(Object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Specific to GenericAdmin

		protected override string FullTypeName
		{
			get { return "Admin.DataBaseImpl.Attachment"; }
		}

		#endregion

		/// <summary>
		/// Declared after the region but carries the same column attribute as the other properties;
		/// a new instance holds 0 until set.
		/// </summary>
		[DBSerializableField(Nullable = true
			, Description = "Specify the sort order")]
		public int Sequence
		{
			get { return m_Sequence; }
			set { m_Sequence = value; }
		}
	}
}
