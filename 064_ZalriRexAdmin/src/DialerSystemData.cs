namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using ZalriRex.Data;

	/// <summary>
	/// A row of a campaign's system table (its name is the campaign's SystemTable, given to the
	/// DataManager): the dialing state of one contact, keyed like the contact row (Internal__Id__).
	/// The columns are the system fields the admin lists (Resources "SystemField...") and those the
	/// campaign procedures and the contacts provider read and write.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "SystemData", Version = "1", Description = "The dialing state of the contacts of a campaign.")]
	public class DialerSystemData
	{
		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The contact unique identifier.")]
		public string Internal__Id__ { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The dialing state of the contact.")]
		public int State { get; set; }

		[DBSerializableField(Description = "The state before the last change.")]
		public int? PreviousState { get; set; }

		[DBSerializableField(Default = "getdate()", Description = "The creation time.")]
		public DateTime? CreationTime { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The activity the contact is in.")]
		public string CurrentActivity { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The previous activity.")]
		public string PreviousActivity { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The dials in the current activity.")]
		public int DialedCurrentActivity { get; set; }

		[DBSerializableField(Description = "The time of the last activity change.")]
		public DateTime? LastActivityChange { get; set; }

		[DBSerializableField(Description = "The time from which the contact can be dialed.")]
		public DateTime? DialStartDate { get; set; }

		[DBSerializableField(Description = "The time after which the contact is not dialed.")]
		public DateTime? DialEndDate { get; set; }

		[DBSerializableField(Description = "The restricted dial start date.")]
		public DateTime? RestrictedDialStartDate { get; set; }

		[DBSerializableField(Description = "The dialing mode forced for the contact.")]
		public int? DialingModeOverride { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Sort information.")]
		public int SortInfo { get; set; }

		[DBSerializableField(Description = "Custom sort information.")]
		public int? CustomSortInfo { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The priority of the contact.")]
		public int Priority { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The expected profit.")]
		public float ExpectedProfit { get; set; }

		[DBSerializableField(Description = "The maximum number of dials (none or negative: no limit).")]
		public int? MaxDialAttempts { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The number of dials.")]
		public int TotalDialed { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the contact is excluded.")]
		public bool Excluded { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The agent the contact is for.")]
		public string TargetHandler { get; set; }

		[DBSerializableField(Length = 250, Description = "The destination to dial.")]
		public string TargetDestination { get; set; }

		[DBSerializableField(Description = "The media of the destination.")]
		public int? TargetMedia { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The preferred agent.")]
		public string PreferredAgent { get; set; }

		[DBSerializableField(Description = "The end reason of the last dial.")]
		public int? LastDialStatus { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "How many dials in a row ended that way.")]
		public int LastDialStatusCount { get; set; }

		[DBSerializableField(Length = 250, Description = "The last dialed destination.")]
		public string LastDialedDestination { get; set; }

		[DBSerializableField(Length = 100, Description = "The originator of the last dial.")]
		public string LastOriginator { get; set; }

		[DBSerializableField(Description = "The originator strategy.")]
		public int? OriginatorStrategy { get; set; }

		[DBSerializableField(Description = "The destination strategy.")]
		public int? DestinationStrategy { get; set; }

		[DBSerializableField(Length = 250, Description = "The last dials.")]
		public string DialHistory { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The agent who handled the contact last.")]
		public string LastHandler { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The activity of the last handling.")]
		public string LastHandlerActivity { get; set; }

		[DBSerializableField(Description = "The time of the last handling.")]
		public DateTime? LastHandlingTime { get; set; }

		[DBSerializableField(Description = "The duration of the last handling.")]
		public int? LastHandlingDuration { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The number of handlers.")]
		public int TotalHandlers { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The total handling duration.")]
		public int TotalHandlingDuration { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The last contact.")]
		public string LastContactId { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The last qualification.")]
		public string LastQualification { get; set; }

		[DBSerializableField(Description = "Indicates if the last qualification was argued.")]
		public bool? LastQualificationArgued { get; set; }

		[DBSerializableField(Description = "Indicates if the last qualification was positive.")]
		public bool? LastQualificationPositive { get; set; }

		[DBSerializableField(Description = "Indicates if the last qualification is exportable.")]
		public bool? LastQualificationExportable { get; set; }

		[DBSerializableField(Description = "The import sequence.")]
		public int? ImportSequence { get; set; }

		[DBSerializableField(Length = 250, Description = "The import tag.")]
		public string ImportTag { get; set; }

		[DBSerializableField(Description = "The export sequence.")]
		public int? ExportSequence { get; set; }

		[DBSerializableField(Description = "The export time.")]
		public DateTime? ExportTime { get; set; }

		[DBSerializableField(Description = "The time of the last recycle.")]
		public DateTime? LastRecycle { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The number of recycles.")]
		public int RecycleCount { get; set; }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The appointment area of the contact.")]
		public string AreaId { get; set; }

		[DBSerializableField(Length = 50, Description = "The appointment.")]
		public string AppointmentId { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The appointments taken.")]
		public int AppointmentsTaken { get; set; }

		[DBSerializableField(Description = "The days before the first free appointment.")]
		public int? DaysBeforeFreeAppointment { get; set; }

		[DBSerializableField(FieldType = SqlDbType.VarChar, Length = 100, Description = "The voicemail to leave.")]
		public string Voicemail { get; set; }

		[DBSerializableField(Length = 250, Description = "The voicemail resource.")]
		public string VoicemailResource { get; set; }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if a voicemail was detected.")]
		public bool VMFlagged { get; set; }

		[DBSerializableField(Length = 250, Description = "The user to user information.")]
		public string UUI { get; set; }

		[DBSerializableField(Description = "The opt-in date.")]
		public DateTime? GDPROptinDate { get; set; }

		[DBSerializableField(Description = "The opt-out date.")]
		public DateTime? GDPROptoutDate { get; set; }

		[DBSerializableField(Description = "The score of the last transcription.")]
		public float? LastTranscriptionScore { get; set; }

		[DBSerializableField(Length = 250, Description = "The follow-up of the last transcription.")]
		public string LastTranscriptionFollowUp { get; set; }
	}

	/// <summary>
	/// The system table of V2 campaigns (AdminAccess.IsV2): the same columns, under the table's
	/// version 2.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "SystemData", Version = "2", Description = "The dialing state of the contacts of a campaign.")]
	public class DialerSystemDataV2 : DialerSystemData
	{
	}
}
