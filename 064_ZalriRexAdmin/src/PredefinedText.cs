namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// A text agents insert in their answers (table PredefinedTexts), per campaign, language and
	/// media.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "PredefinedTexts", Description = "The predefined texts.")]
	public class PredefinedText : AdminObject
	{
		private string m_Id;
		private string m_CampaignId;
		private string m_Description;
		private string m_GroupKey;
		private string m_Language;
		private int m_CompatibleMedias;
		private string m_TextContent;
		private string m_HtmlContent;

		public PredefinedText()
		{
		}

		public PredefinedText(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The text unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The campaign. To be related to Campaigns.Id.")]
		public string CampaignId { get { return m_CampaignId; } set { m_CampaignId = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the text.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 50, Description = "The language of the text.")]
		public string Language { get { return m_Language; } set { m_Language = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The medias the text is for.")]
		public int CompatibleMedias { get { return m_CompatibleMedias; } set { m_CompatibleMedias = value; } }

		public MediaType CompatibleMediasValue { get { return (MediaType)m_CompatibleMedias; } set { m_CompatibleMedias = (int)value; } }

		[DBSerializableField(Length = -1, Description = "The plain text content.")]
		public string TextContent { get { return m_TextContent; } set { m_TextContent = value; } }

		[DBSerializableField(Length = -1, Description = "The html content.")]
		public string HtmlContent { get { return m_HtmlContent; } set { m_HtmlContent = value; } }

		protected override string FullTypeName
		{
			get { return "PredefinedText"; }
		}
	}
}
