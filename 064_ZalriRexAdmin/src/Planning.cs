namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// When an activity is open (table Planning). The week is a timeline of switch points
	/// (PlanningTimeSpans with DaysOfWeek 0, as the V2 migration writes them): StartTime is a minute
	/// of the week (day of week * 1440 + minute of the day, Sunday being day 0) from which Closed
	/// holds, until the next switch point, wrapping over the week's end. Special days of the
	/// planning override the week on their date.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Planning", Description = "The definitions of plannings.")]
	public class Planning : AdminObject
	{
		private const int MinutesPerWeek = 7 * 24 * 60;

		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private bool m_WorkTimePlanning = true;
		private List<PlanningTimeSpan> m_PlanningTimeSpans = new List<PlanningTimeSpan>();
		private List<SpecialDay> m_SpecialDays = new List<SpecialDay>();

		public Planning()
		{
		}

		public Planning(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The planning unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the planning.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the spans of the planning are the working time (V1 plannings).")]
		public bool WorkTimePlanning { get { return m_WorkTimePlanning; } set { m_WorkTimePlanning = value; } }

		/// <summary>
		/// The switch points of the week, in StartTime order.
		/// </summary>
		public List<PlanningTimeSpan> PlanningTimeSpans { get { return m_PlanningTimeSpans; } }

		public List<SpecialDay> SpecialDays { get { return m_SpecialDays; } }

		internal void Load(PlanningTimeSpan[] spans)
		{
			List<PlanningTimeSpan> list = new List<PlanningTimeSpan>();
			for (int i = 0; i < spans.Length; i++)
				if (spans[i].PlanningId.Equals(m_Id) && spans[i].DaysOfWeek == 0)
					list.Add(spans[i]);
			list.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
			m_PlanningTimeSpans = list;
		}

		internal void Load(SpecialDay[] specialDays)
		{
			List<SpecialDay> list = new List<SpecialDay>();
			for (int i = 0; i < specialDays.Length; i++)
				if (specialDays[i].PlanningId.Equals(m_Id))
					list.Add(specialDays[i]);
			m_SpecialDays = list;
		}

		/// <summary>
		/// The special day of dt's date: one of that year first, then one of every year (Year 0).
		/// </summary>
		public SpecialDay GetSpecialDay(DateTime dt)
		{
			SpecialDay everyYear = null;
			foreach (SpecialDay day in m_SpecialDays)
				if (day.Day == dt.Day && day.Month == dt.Month)
				{
					if (day.Year == dt.Year)
						return day;
					if (day.Year == 0 && everyYear == null)
						everyYear = day;
				}
			return everyYear;
		}

		/// <summary>
		/// Null when the planning is open at dt, otherwise the closed reason: the id of the special
		/// day that closes it, or an empty string for the week's closed times. A special day whose
		/// StartRange/EndRange (minutes of the day) are both 0 covers the whole day; a closed special
		/// day closes its range, an open one opens only its range. A special day naming a planning to
		/// apply hands its range over to that planning.
		/// </summary>
		public string CheckPlanning(DateTime dt)
		{
			SpecialDay day = GetSpecialDay(dt);
			if (day != null)
			{
				int minute = dt.Hour * 60 + dt.Minute;
				bool inRange = (day.StartRange == 0 && day.EndRange == 0) || (minute >= day.StartRange && minute < day.EndRange);
				if (inRange && day.PlanningObjToApply != null && day.PlanningObjToApply != this)
				{
					string applied = day.PlanningObjToApply.CheckWeek(dt);
					return applied == null ? null : day.Id;
				}
				if (day.Closed)
				{
					if (inRange)
						return day.Id;
				}
				else
				{
					return inRange ? null : day.Id;
				}
			}
			return CheckWeek(dt);
		}

		/// <summary>
		/// The week's rule alone: null when open, an empty string when closed.
		/// </summary>
		private string CheckWeek(DateTime dt)
		{
			PlanningTimeSpan span = GetSpanAt(MinuteOfWeek(dt));
			if (span == null || !span.Closed)
				return null;
			return string.Empty;
		}

		/// <summary>
		/// True when CheckPlanning finds the planning open at dt. nextCheck is the first moment after
		/// dt at which the answer may change: the next switch point of the week, the next bound of
		/// the special day's range or the next midnight, whichever comes first.
		/// </summary>
		public bool IsOpen(DateTime dt, out DateTime nextCheck)
		{
			bool open = CheckPlanning(dt) == null;
			DateTime start = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, dt.Kind);
			nextCheck = start.Date.AddDays(1);

			if (m_PlanningTimeSpans.Count > 0)
			{
				int now = MinuteOfWeek(dt);
				int next = int.MaxValue;
				foreach (PlanningTimeSpan span in m_PlanningTimeSpans)
				{
					int delta = ((span.StartTime - now) % MinutesPerWeek + MinutesPerWeek) % MinutesPerWeek;
					if (delta > 0 && delta < next)
						next = delta;
				}
				if (next == int.MaxValue)
					next = MinutesPerWeek;
				if (start.AddMinutes(next) < nextCheck)
					nextCheck = start.AddMinutes(next);
			}

			SpecialDay day = GetSpecialDay(dt);
			if (day != null && !(day.StartRange == 0 && day.EndRange == 0))
			{
				int minute = dt.Hour * 60 + dt.Minute;
				foreach (int bound in new int[] { day.StartRange, day.EndRange })
					if (bound > minute && start.Date.AddMinutes(bound) < nextCheck)
						nextCheck = start.Date.AddMinutes(bound);
			}
			return open;
		}

		/// <summary>
		/// The switch point in force at a minute of the week: the last one at or before it, or the
		/// week's last one when the minute comes before the first.
		/// </summary>
		private PlanningTimeSpan GetSpanAt(int minuteOfWeek)
		{
			if (m_PlanningTimeSpans.Count == 0)
				return null;
			PlanningTimeSpan found = m_PlanningTimeSpans[m_PlanningTimeSpans.Count - 1];
			foreach (PlanningTimeSpan span in m_PlanningTimeSpans)
			{
				if (span.StartTime > minuteOfWeek)
					break;
				found = span;
			}
			return found;
		}

		private static int MinuteOfWeek(DateTime dt)
		{
			return (int)dt.DayOfWeek * 24 * 60 + dt.Hour * 60 + dt.Minute;
		}

		protected override string FullTypeName
		{
			get { return "Planning"; }
		}
	}

	/// <summary>
	/// A switch point of a planning's week (table PlanningTimeSpans): from StartTime, a minute of the
	/// week, the planning is Closed or open. Rows of V1 plannings carry a DaysOfWeek mask and an
	/// EndTime; the V2 migration turns them into switch points with DaysOfWeek 0.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "PlanningTimeSpans", Description = "The time spans of plannings.")]
	public class PlanningTimeSpan : AdminObject
	{
		private string m_Id;
		private string m_PlanningId;
		private int m_StartTime;
		private int m_EndTime;
		private int m_DaysOfWeek;
		private bool m_Closed;

		public PlanningTimeSpan()
		{
		}

		public PlanningTimeSpan(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The time span unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The planning. To be related to Planning.Id.")]
		public string PlanningId { get { return m_PlanningId; } set { m_PlanningId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The minute of the week the span starts at.")]
		public int StartTime { get { return m_StartTime; } set { m_StartTime = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The end minute of V1 spans.")]
		public int EndTime { get { return m_EndTime; } set { m_EndTime = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The days mask of V1 spans; 0 for the switch points of V2.")]
		public int DaysOfWeek { get { return m_DaysOfWeek; } set { m_DaysOfWeek = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the planning is closed from the start time on.")]
		public bool Closed { get { return m_Closed; } set { m_Closed = value; } }

		protected override string FullTypeName
		{
			get { return "PlanningTimeSpan"; }
		}
	}
}
