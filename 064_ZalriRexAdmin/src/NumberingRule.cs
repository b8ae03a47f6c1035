namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Text.RegularExpressions;
	using ZalriRex.Data;

	/// <summary>
	/// A rule of a location's numbering plan (table NumberingRules): calls of CallType whose source
	/// and destination match are allowed or not, have their numbers rewritten and may select a
	/// carrier. Source and Destination are regular expressions or patterns with a leading (suffix
	/// match) or trailing (prefix match) '*'. Rules apply in Precedence order.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "NumberingRules", Description = "The numbering rules of the locations.")]
	public class NumberingRule : AdminObject, IComparable
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private string m_LocationId;
		private int m_Precedence;
		private int m_CallType;
		private string m_Source;
		private bool m_SourceIsRegExp;
		private string m_SourceReplace;
		private string m_Destination;
		private bool m_DestinationIsRegExp;
		private string m_DestinationReplace;
		private bool m_Allowed = true;
		private string m_Carrier;
		private string m_CarrierSelection;
		private Location m_Location;

		public NumberingRule()
		{
		}

		public NumberingRule(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The rule unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the rule.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The location. To be related to Locations.Id.")]
		public string LocationId { get { return m_LocationId; } set { m_LocationId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The order in which the rules of a location apply.")]
		public int Precedence { get { return m_Precedence; } set { m_Precedence = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The type of calls the rule applies to. To be related to EnumNumberingCallType.Id.")]
		public int CallType { get { return m_CallType; } set { m_CallType = value; } }

		public NumberingCallType CallTypeValue { get { return (NumberingCallType)m_CallType; } set { m_CallType = (int)value; } }

		[DBSerializableField(Length = 250, Description = "The source pattern.")]
		public string Source { get { return m_Source ?? string.Empty; } set { m_Source = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the source is a regular expression.")]
		public bool SourceIsRegExp { get { return m_SourceIsRegExp; } set { m_SourceIsRegExp = value; } }

		[DBSerializableField(Length = 250, Description = "The replacement of the source.")]
		public string SourceReplace { get { return m_SourceReplace; } set { m_SourceReplace = value; } }

		[DBSerializableField(Length = 250, Description = "The destination pattern.")]
		public string Destination { get { return m_Destination ?? string.Empty; } set { m_Destination = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the destination is a regular expression.")]
		public bool DestinationIsRegExp { get { return m_DestinationIsRegExp; } set { m_DestinationIsRegExp = value; } }

		[DBSerializableField(Length = 250, Description = "The replacement of the destination.")]
		public string DestinationReplace { get { return m_DestinationReplace; } set { m_DestinationReplace = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the calls matching the rule are allowed.")]
		public bool Allowed { get { return m_Allowed; } set { m_Allowed = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The carrier the rule is restricted to. To be related to Carriers.Id.")]
		public string Carrier { get { return m_Carrier; } set { m_Carrier = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The carrier the rule selects. To be related to Carriers.Id.")]
		public string CarrierSelection { get { return m_CarrierSelection; } set { m_CarrierSelection = value; } }

		[DBXmlIgnore]
		public Location Location { get { return m_Location; } }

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

		public string ApplySourceReplacement(string source)
		{
			return Replace(source, Source, SourceIsRegExp, SourceReplace);
		}

		public string ApplyDestinationReplacement(string destination)
		{
			return Replace(destination, Destination, DestinationIsRegExp, DestinationReplace);
		}

		/// <summary>
		/// Rewrites a number matched by pattern: a regular expression is replaced with
		/// Regex.Replace ($1... refer to its groups); with '*' patterns the matched prefix (or suffix)
		/// gives way to the replacement's part before (or after) its '*', the rest of the number
		/// being kept; otherwise the replacement is the new number. No replacement keeps the number.
		/// </summary>
		private static string Replace(string number, string pattern, bool isRegExp, string replacement)
		{
			if (number == null || replacement == null)
				return number;
			if (isRegExp)
				return Regex.Replace(number, pattern, replacement);
			if (pattern.EndsWith("*") && number.StartsWith(pattern.Substring(0, pattern.Length - 1)))
				return replacement.TrimEnd('*') + number.Substring(pattern.Length - 1);
			if (pattern.StartsWith("*") && number.EndsWith(pattern.Substring(1)))
				return number.Substring(0, number.Length - (pattern.Length - 1)) + replacement.TrimStart('*');
			return replacement;
		}

		public int CompareTo(object obj)
		{
			NumberingRule other = obj as NumberingRule;
			if (other == null)
				return 1;
			int result = m_Precedence.CompareTo(other.m_Precedence);
			return result != 0 ? result : string.CompareOrdinal(m_Id, other.m_Id);
		}

		protected override string FullTypeName
		{
			get { return "NumberingRule"; }
		}
	}

	/// <summary>
	/// A phone number format (table NumberFormats); HandlerType names the INumberFormatEngine
	/// that converts numbers from and to it.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "NumberFormats", Description = "The phone number formats.")]
	public class NumberFormat : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private string m_HandlerType;
		private string m_HandlerParams;
		[NonSerialized]
		private INumberFormatEngine m_Engine;

		public NumberFormat()
		{
		}

		public NumberFormat(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The format unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the format.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 500, Description = "The type of the engine (INumberFormatEngine) handling the format.")]
		public string HandlerType { get { return m_HandlerType; } set { m_HandlerType = value; m_Engine = null; } }

		[DBSerializableField(Length = -1, Description = "The parameters of the engine.")]
		public string HandlerParams { get { return m_HandlerParams; } set { m_HandlerParams = value; } }

		/// <summary>
		/// The engine of HandlerType: its static Engine instance when it has one, else a new one
		/// (built with HandlerParams when it takes a string); the neutral engine when the type can't
		/// be had.
		/// </summary>
		public INumberFormatEngine Engine
		{
			get
			{
				if (m_Engine == null)
				{
					Type type = string.IsNullOrEmpty(m_HandlerType) ? null : Type.GetType(m_HandlerType);
					if (type != null)
					{
						System.Reflection.PropertyInfo single = type.GetProperty("Engine", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
						if (single != null)
							m_Engine = single.GetValue(null, null) as INumberFormatEngine;
						else if (type.GetConstructor(new Type[] { typeof(string) }) != null)
							m_Engine = Activator.CreateInstance(type, m_HandlerParams) as INumberFormatEngine;
						else
							m_Engine = Activator.CreateInstance(type) as INumberFormatEngine;
					}
					if (m_Engine == null)
						m_Engine = NeutralFormatEngine.Engine;
				}
				return m_Engine;
			}
		}

		protected override string FullTypeName
		{
			get { return "NumberFormat"; }
		}
	}
}
