namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// A language agents speak and activities ask for (table Languages).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Languages", Description = "The definitions of languages.")]
	public class Language : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;

		/// <summary>
		/// A language that can be defined: its ISO code (as "fr" or "fr-BE"), its name and its group
		/// (the name of its neutral language).
		/// </summary>
		public class SimpleLanguage
		{
			public string Isocode { get; set; }
			public string Description { get; set; }
			public string GroupKey { get; set; }
		}

		/// <summary>
		/// Every language the framework knows, by ISO code.
		/// </summary>
		public static List<SimpleLanguage> Languages
		{
			get
			{
				List<SimpleLanguage> languages = new List<SimpleLanguage>();
				foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures))
				{
					if (string.IsNullOrEmpty(culture.Name))
						continue;
					CultureInfo neutral = culture.IsNeutralCulture || culture.Parent == CultureInfo.InvariantCulture ? culture : culture.Parent;
					languages.Add(new SimpleLanguage { Isocode = culture.Name, Description = culture.EnglishName, GroupKey = neutral.EnglishName });
				}
				return languages;
			}
		}

		public Language()
		{
		}

		public Language(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The language unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the language.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		protected override string FullTypeName
		{
			get { return "Language"; }
		}
	}

	/// <summary>
	/// A subject contacts can be about (table Topics).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Topics", Description = "The definitions of topics.")]
	public class Topic : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private bool m_Active = true;

		public Topic()
		{
		}

		public Topic(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The topic unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the topic.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the topic is active.")]
		public bool Active { get { return m_Active; } set { m_Active = value; } }

		protected override string FullTypeName
		{
			get { return "Topic"; }
		}
	}

	/// <summary>
	/// The text of an item in one language (table Translations); an empty language is the default
	/// text.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Translations", Description = "The translations of texts.")]
	public class Translation : AdminObject
	{
		private string m_Id;
		private string m_Language;
		private string m_Text;

		public Translation()
		{
		}

		public Translation(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The translated item.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(Length = 50, Nullable = false, Default = "", Description = "The language of the text; empty for the default text.")]
		public string Language { get { return m_Language ?? string.Empty; } set { m_Language = value; } }

		[DBSerializableField(Length = -1, Description = "The text.")]
		public string Text { get { return m_Text; } set { m_Text = value; } }

		protected override string FullTypeName
		{
			get { return "Translation"; }
		}
	}
}
