namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// A list of destinations offered to agents (table AddressBooks). The general settings, teams,
	/// agents, activities and qualifications name one and append, subtract or replace
	/// (AddressBookOption) along the way.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AddressBooks", Description = "The address books.")]
	public class AddressBook : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private bool? m_IncludeCoworkers;
		private bool? m_Unrestricted;
		private List<AddressBookEntry> m_Entries = new List<AddressBookEntry>();

		public AddressBook()
		{
		}

		public AddressBook(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The address book unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the address book.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Description = "Indicates if the agent's coworkers are offered; null leaves it to the other levels.")]
		public bool? IncludeCoworkers { get { return m_IncludeCoworkers; } set { m_IncludeCoworkers = value; } }

		[DBSerializableField(Description = "Indicates if any number may be dialed; null leaves it to the other levels.")]
		public bool? Unrestricted { get { return m_Unrestricted; } set { m_Unrestricted = value; } }

		public List<AddressBookEntry> Entries { get { return m_Entries; } }

		internal void Load(AddressBookEntry[] entries)
		{
			m_Entries = new List<AddressBookEntry>();
			for (int i = 0; i < entries.Length; i++)
				if (m_Id.Equals(entries[i].AddressBookId))
					m_Entries.Add(entries[i]);
		}

		protected override string FullTypeName
		{
			get { return "AddressBook"; }
		}
	}

	/// <summary>
	/// A destination of an address book (table AddressBookEntries): a number, an agent, a team, a
	/// queue, an activity or a scheduled lookup, for one goal or both.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AddressBookEntries", Description = "The entries of the address books.")]
	public class AddressBookEntry : AdminObject
	{
		private string m_UniqueId;
		private string m_AddressBookId;
		private int m_Order;
		private int m_Goal;
		private int m_Type;
		private string m_Target;
		private string m_Description;
		private string m_Category;
		private string m_ShortCode;
		private string m_CallbackNumber;
		private string m_Phone;
		private string m_Email;
		private string m_IMAddress;
		private int m_ActivityClosedBehavior;

		public AddressBookEntry()
		{
		}

		public AddressBookEntry(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The entry unique identifier.")]
		public string UniqueId { get { return m_UniqueId; } set { m_UniqueId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The address book. To be related to AddressBooks.Id.")]
		public string AddressBookId { get { return m_AddressBookId; } set { m_AddressBookId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The position of the entry.")]
		public int Order { get { return m_Order; } set { m_Order = value; } }

		[DBSerializableField(Default = "15", Nullable = false, Description = "The goal the entry is for (AddressBookGoal).")]
		public int GoalValue { get { return m_Goal; } set { m_Goal = value; } }

		public AddressBookGoal Goal { get { return (AddressBookGoal)m_Goal; } set { m_Goal = (int)value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The type of the entry (AddressBookEntryType).")]
		public int Type { get { return m_Type; } set { m_Type = value; } }

		public AddressBookEntryType TypeValue { get { return (AddressBookEntryType)m_Type; } set { m_Type = (int)value; } }

		[DBSerializableField(Length = 250, Description = "The target: the id of an agent, team, queue or activity.")]
		public string Target { get { return m_Target; } set { m_Target = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the entry.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The category of the entry.")]
		public string Category { get { return m_Category; } set { m_Category = value; } }

		[DBSerializableField(Length = 50, Description = "The short code of the entry.")]
		public string ShortCode { get { return m_ShortCode; } set { m_ShortCode = value; } }

		[DBSerializableField(Length = 100, Description = "The number dialed for the entry.")]
		public string CallbackNumber { get { return m_CallbackNumber; } set { m_CallbackNumber = value; } }

		[DBSerializableField(Length = 100, Description = "The phone number.")]
		public string Phone { get { return m_Phone; } set { m_Phone = value; } }

		[DBSerializableField(Length = 250, Description = "The email address.")]
		public string Email { get { return m_Email; } set { m_Email = value; } }

		[DBSerializableField(Length = 250, Description = "The instant messaging address.")]
		public string IMAddress { get { return m_IMAddress; } set { m_IMAddress = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "What the entry does when its activity is closed.")]
		public int ActivityClosedBehavior { get { return m_ActivityClosedBehavior; } set { m_ActivityClosedBehavior = value; } }

		public AddressBookActivityClosedBehavior ActivityClosedBehaviorValue { get { return (AddressBookActivityClosedBehavior)m_ActivityClosedBehavior; } set { m_ActivityClosedBehavior = (int)value; } }

		protected override string FullTypeName
		{
			get { return "AddressBookEntry"; }
		}
	}
}
