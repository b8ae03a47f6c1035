namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using ZalriRex.Data;

	/// <summary>
	/// The fields of a campaign's contact table (Campaign.FieldsConfig): name, type, length and
	/// meaning of each column, kept as the context data service (004) reads it:
	/// &lt;FieldsConfig&gt;&lt;FieldConfig&gt;&lt;NewFieldName/&gt;&lt;OriginalFieldName/&gt;&lt;DBType/&gt;&lt;Length/&gt;&lt;Meaning/&gt;
	/// &lt;Skip/&gt;&lt;UniqueConstraint/&gt;&lt;ForceValue/&gt;&lt;ForcedValue/&gt;&lt;/FieldConfig&gt;...&lt;/FieldsConfig&gt;.
	/// </summary>
	[Serializable]
	public class DataFieldsConfiguration
	{
		/// <summary>
		/// The contact source type the dialer loads for a campaign's table.
		/// </summary>
		public const string SqlContactsProviderType = "ZalriRex.Dialer.SqlContactsProvider, ZalriRex.Dialer";

		/// <summary>
		/// The type of a field. The dialer's and the import's spellings share the values of the
		/// types they name.
		/// </summary>
		public enum DBTypes
		{
			Unknown = 0,
			Boolean = 1,
			Char = 2,
			Character = Char,
			Datetime = 3,
			DateTime = Datetime,
			Float = 4,
			Integer = 5,
			ftInteger = Integer,
			String = 6,
			ftText = String,
			// The contacts provider's spellings.
			dtUndefined = Unknown,
			dtBool = Boolean,
			dtChar = Char,
			dtDate = Datetime,
			dtFloat = Float,
			dtInt = Integer,
			dtString = String,
			DBText = String
		}

		/// <summary>
		/// What a field is used for beyond its meaning.
		/// </summary>
		public enum FieldPurpose
		{
			None = 0,
			QuotaField = 1
		}

		/// <summary>
		/// The dialing modes the contact queries tell apart: contacts an agent previews, and contacts
		/// dialed without one (progressive or "blind").
		/// </summary>
		public enum DialingMode
		{
			Preview = 0,
			Progressive = 1,
			Bliend = 2
		}

		/// <summary>
		/// One column of the contact table.
		/// </summary>
		[Serializable]
		public class FieldConfig
		{
			public string Name { get; set; }
			public DBTypes DBType { get; set; }
			public int Length { get; set; }
			public FieldMeanings FieldMeaning { get; set; }
			public bool Skip { get; set; }
			public bool UniqueConstraint { get; set; }
			public bool ForceValue { get; set; }
			public string ForcedValue { get; set; }
		}

		private List<FieldConfig> m_Fields = new List<FieldConfig>();

		public DataFieldsConfiguration()
		{
		}

		public DataFieldsConfiguration(XmlDocument fieldsConfig)
		{
			if (fieldsConfig == null || fieldsConfig.DocumentElement == null)
				return;
			foreach (XmlNode node in fieldsConfig.DocumentElement.SelectNodes("FieldConfig"))
			{
				FieldConfig field = new FieldConfig();
				field.Name = Child(node, "NewFieldName");
				field.DBType = ParseEnum(Child(node, "DBType"), DBTypes.Unknown);
				int length;
				field.Length = int.TryParse(Child(node, "Length"), out length) ? length : 0;
				field.FieldMeaning = ParseEnum(Child(node, "Meaning"), FieldMeanings.Unknown);
				field.Skip = Child(node, "Skip") == "true";
				field.UniqueConstraint = Child(node, "UniqueConstraint") == "true";
				field.ForceValue = Child(node, "ForceValue") == "true";
				field.ForcedValue = Child(node, "ForcedValue");
				if (!string.IsNullOrEmpty(field.Name))
					m_Fields.Add(field);
			}
		}

		public List<FieldConfig> Fields { get { return m_Fields; } }

		/// <summary>
		/// The field holding the customer id, or null.
		/// </summary>
		public FieldConfig CustomerIdField
		{
			get { return m_Fields.Find(f => f.FieldMeaning == FieldMeanings.CustomerId); }
		}

		public XmlDocument ToXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("FieldsConfig");
			doc.AppendChild(root);
			foreach (FieldConfig field in m_Fields)
			{
				XmlElement node = doc.CreateElement("FieldConfig");
				node.AppendChild(doc.CreateElement("NewFieldName")).InnerText = field.Name;
				node.AppendChild(doc.CreateElement("OriginalFieldName")).InnerText = field.Name;
				node.AppendChild(doc.CreateElement("DBType")).InnerText = field.DBType.ToString();
				node.AppendChild(doc.CreateElement("Length")).InnerText = field.Length.ToString();
				node.AppendChild(doc.CreateElement("Meaning")).InnerText = field.FieldMeaning.ToString();
				node.AppendChild(doc.CreateElement("Skip")).InnerText = field.Skip ? "true" : "false";
				node.AppendChild(doc.CreateElement("UniqueConstraint")).InnerText = field.UniqueConstraint ? "true" : "false";
				node.AppendChild(doc.CreateElement("ForceValue")).InnerText = field.ForceValue ? "true" : "false";
				if (field.ForcedValue != null)
					node.AppendChild(doc.CreateElement("ForcedValue")).InnerText = field.ForcedValue;
				root.AppendChild(node);
			}
			return doc;
		}

		/// <summary>
		/// &lt;datasources&gt;&lt;datasource type="" id="" connection="" source=""/&gt;&lt;/datasources&gt;, as the
		/// dialer's contacts provider reads them.
		/// </summary>
		public static XmlDocument ToDataSources(string activityId, DBConnectionProperties connectionProperties, string userTable)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("datasources");
			doc.AppendChild(root);
			XmlElement source = doc.CreateElement("datasource");
			source.SetAttribute("type", SqlContactsProviderType);
			source.SetAttribute("id", activityId);
			source.SetAttribute("connection", connectionProperties == null ? string.Empty : connectionProperties.ToString());
			source.SetAttribute("source", userTable ?? string.Empty);
			root.AppendChild(source);
			return doc;
		}

		private static string Child(XmlNode node, string name)
		{
			XmlElement element = node[name];
			return element == null ? null : element.InnerText;
		}

		private static T ParseEnum<T>(string value, T defaultValue) where T : struct
		{
			T result;
			return !string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out result) ? result : defaultValue;
		}
	}

	/// <summary>
	/// The data sources of a configured campaign: what DataFieldsConfiguration.ToDataSources gives,
	/// with the campaign's field configuration inside the data source, and what the contacts
	/// provider reads of it: the contact id (the contact table's key), the description and customer
	/// id fields, and one destination per
	/// phone, e-mail or chat field (in the order of the fields, the first the cheapest).
	/// </summary>
	public static class DataFieldsConfigurationExtensions
	{
		public static XmlDocument ToDataSources(this DataFieldsConfiguration configuration, string activityId, DBConnectionProperties connectionProperties, string userTable)
		{
			XmlDocument doc = DataFieldsConfiguration.ToDataSources(activityId, connectionProperties, userTable);
			XmlNode source = doc.DocumentElement.FirstChild;
			source.AppendChild(doc.ImportNode(configuration.ToXml().DocumentElement, true));
			AppendText(source, "contactId", "Internal__Id__");
			XmlElement destinations = doc.CreateElement("destinations");
			foreach (DataFieldsConfiguration.FieldConfig field in configuration.Fields)
			{
				string media, type;
				switch (field.FieldMeaning)
				{
					case FieldMeanings.ContactDescription:
						AppendText(source, "description", field.Name);
						continue;
					case FieldMeanings.CustomerId:
						AppendText(source, "customerId", field.Name);
						continue;
					case FieldMeanings.HomePhoneNumber: media = "Voice"; type = "Home"; break;
					case FieldMeanings.BusinessPhoneNumber: media = "Voice"; type = "Work"; break;
					case FieldMeanings.HomeMobileNumber: media = "Voice"; type = "Home"; break;
					case FieldMeanings.BusinessMobileNumber: media = "Voice"; type = "Work"; break;
					case FieldMeanings.MobileNumber: media = "Voice"; type = "Home"; break;
					case FieldMeanings.HomeEmail: media = "Mail"; type = "Home"; break;
					case FieldMeanings.BusinessEmail: media = "Mail"; type = "Work"; break;
					case FieldMeanings.HomeChat: media = "Chat"; type = "Home"; break;
					case FieldMeanings.BusinessChat: media = "Chat"; type = "Work"; break;
					default: continue;
				}
				XmlElement destination = doc.CreateElement("destination");
				destination.SetAttribute("value", field.Name);
				destination.SetAttribute("mediavalue", media);
				destination.SetAttribute("typevalue", type);
				destination.SetAttribute("rolevalue", "Direct");
				destination.SetAttribute("costvalue", destinations.ChildNodes.Count.ToString());
				destinations.AppendChild(destination);
			}
			source.AppendChild(destinations);
			return doc;
		}

		private static void AppendText(XmlNode parent, string name, string text)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			element.InnerText = text;
			parent.AppendChild(element);
		}
	}
}
