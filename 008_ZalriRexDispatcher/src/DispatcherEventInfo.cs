using System;

namespace ZalriRex.Dispatcher
{
	public class DispatcherEventInfo
	{
        /// <summary>
        /// Shared by all instances, so setting it affects every event built afterwards without an
        /// explicit zone.
        /// </summary>
        private static TimeZone m_TimeZone;
		private string m_OriginatorSinkId;
		private DispatcherEventTypes m_EventType;
		private DispatcherItemTypes m_SourceType;
		private string m_SourceId;
		private DateTime m_EventUtcTime;
		private int m_EventUtcOffset;

        static DispatcherEventInfo()
        {
            m_TimeZone = TimeZone.CurrentTimeZone;
        }

        /// <summary>
        /// The DispatcherEventInfo.TimeZone is used with the Event constructor when an eventTime is not specified.  If your servers may be in a different time zone than where you are running the
        /// administration clients, then you will want to manually specify the eventTime as GMT time in order to standarize your event times.  By default, the DispatcherEventInfo uses the
        /// local server time when this value is not set.
        /// </summary>
        public static TimeZone TimeZone
        {
            get { return DispatcherEventInfo.m_TimeZone; }
            set { DispatcherEventInfo.m_TimeZone = value; }
        }

        /// <summary>
        /// sets up a new dispatcher event info using the constructor information, and automatically timestamps the event for time of construction
        /// </summary>
        /// <param name="originatorSinkId">Sink originating the event</param>
        /// <param name="eventType">Change type that caused the event</param>
        /// <param name="sourceType">Type of object involved</param>
        /// <param name="sourceId">Id or key of the object</param>
        public DispatcherEventInfo(string originatorSinkId, DispatcherEventTypes eventType, DispatcherItemTypes sourceType, string sourceId)
        {
            this.m_OriginatorSinkId = originatorSinkId;
            this.m_EventType = eventType;
            this.m_SourceType = sourceType;
            this.m_SourceId = sourceId;

            DateTime eventLocalTime = DateTime.Now;
            // The offset is rounded to whole minutes; for example, UTC+5:30 gives 330.
            m_EventUtcOffset = Convert.ToInt32(m_TimeZone.GetUtcOffset(eventLocalTime).TotalMinutes);
            m_EventUtcTime = m_TimeZone.ToUniversalTime(eventLocalTime);
        }

        /// <summary>
        /// sets up a new dispatcher event info from the constructor information.  This version of the constructor is timestamped to the specified generated time of the event, using the local time zone of the generating process.
        /// </summary>
        /// <param name="originatorSinkId">Sink originating the event</param>
        /// <param name="eventType">Change type that caused the event</param>
        /// <param name="sourceType">Type of object involved</param>
        /// <param name="sourceId">Id or key of the object</param>
        /// <param name="eventTime">Time event occurred</param>
        public DispatcherEventInfo(string originatorSinkId, DispatcherEventTypes eventType, DispatcherItemTypes sourceType, string sourceId, DateTime eventTime)
        {
            this.m_OriginatorSinkId = originatorSinkId;
            this.m_EventType = eventType;
            this.m_SourceType = sourceType;
            this.m_SourceId = sourceId;

            // The offset always comes from the shared zone, even when the time is already UTC.
            m_EventUtcOffset = Convert.ToInt32(m_TimeZone.GetUtcOffset(eventTime).TotalMinutes);
            if (eventTime.Kind == DateTimeKind.Utc)
            {
                m_EventUtcTime = eventTime;
            }
            else
            {
                m_EventUtcTime = m_TimeZone.ToUniversalTime(eventTime);
            }
        }

        /// <summary>
        /// sets up a new dispatcher event info from the constructor information. This version requires you to give the UTC Offset directly.
        /// </summary>
        /// <param name="originatorSinkId">Sink originating the event</param>
        /// <param name="eventType">Change type that caused the event</param>
        /// <param name="sourceType">Type of object involved</param>
        /// <param name="sourceId">Id or key of the object</param>
        /// <param name="eventTime">Time event occurred</param>
        /// <param name="eventUtcOffset">The timeoffset in minutes from UTC time</param>
        public DispatcherEventInfo(string originatorSinkId, DispatcherEventTypes eventType, DispatcherItemTypes sourceType, string sourceId, DateTime eventTime, int eventUtcOffset)
        {
            this.m_OriginatorSinkId = originatorSinkId;
            this.m_EventType = eventType;
            this.m_SourceType = sourceType;
            this.m_SourceId = sourceId;
            this.m_EventUtcOffset = eventUtcOffset;
            // The time is taken as UTC whatever its Kind; it is relabelled, not converted.
            this.m_EventUtcTime = DateTime.SpecifyKind(eventTime, DateTimeKind.Utc);
        }

        /// <summary>
        /// sets up a new dispatcher event info from the constructor information.  This version of the constructor is timestamped to the specified generated time of the event, using the time 
        /// zone of the generating process.
        /// </summary>
        /// <param name="originatorSinkId">Sink originating the event</param>
        /// <param name="eventType">Change type that caused the event</param>
        /// <param name="sourceType">Type of object involved</param>
        /// <param name="sourceId">Id or key of the object</param>
        /// <param name="eventTime">Time event occurred</param>
        /// <param name="eventTimeZone">Time zone of the event</param>
        public DispatcherEventInfo(string originatorSinkId, DispatcherEventTypes eventType, DispatcherItemTypes sourceType, string sourceId, DateTime eventTime, TimeZone eventTimeZone)
        {
            this.m_OriginatorSinkId = originatorSinkId;
            this.m_EventType = eventType;
            this.m_SourceType = sourceType;
            this.m_SourceId = sourceId;

            m_EventUtcOffset = Convert.ToInt32(eventTimeZone.GetUtcOffset(eventTime).TotalMinutes);
            if (eventTime.Kind == DateTimeKind.Utc)
            {
                m_EventUtcTime = eventTime;
            }
            else
            {
                m_EventUtcTime = eventTimeZone.ToUniversalTime(eventTime);
            }
        }

        #region properties

        /// <summary>
        /// Sink Id from event originator
        /// </summary>
		public string OriginatorSinkId { get { return m_OriginatorSinkId; } }

        /// <summary>
        /// Type of event
        /// </summary>
		public DispatcherEventTypes EventType { get { return m_EventType; } }

        /// <summary>
        /// Type of object acted upon
        /// </summary>
		public DispatcherItemTypes SourceType { get { return m_SourceType; } }

        /// <summary>
        /// Id/Key of object
        /// </summary>
		public string SourceId { get { return m_SourceId; } }

        /// <summary>
        /// Time event occurred UTC
        /// </summary>
		public DateTime EventUtcTime { get { return m_EventUtcTime; } }

        /// <summary>
        /// Time offset in minutes from UTC at local to event
        /// </summary>
        public int EventUtcOffset { get { return m_EventUtcOffset; } }

        #endregion

	#region encoded value support



        /// <summary>
        /// created a string containing all of the eventinfo's fields in encoded form, which can be used to recreate it.
        /// </summary>
        /// <returns>a string containing the encoded version of the event info</returns>
        public override string ToString()
        {
            // The fields are joined with ':'. A sink id or source id containing ':' gives more
            // than six parts and cannot be decoded by the string constructor. The time is written
            // with ToBinary, so its Kind is kept.
            return m_OriginatorSinkId + ":" +
                ((int)m_EventType).ToString() + ":" +
                ((int)m_SourceType).ToString() + ":" +
                m_SourceId + ":" +
                m_EventUtcTime.ToBinary().ToString() + ":" + 
                m_EventUtcOffset.ToString();
        }

        /// <summary>
        /// builds an event info from its encoded form in string format
        /// </summary>
        /// <param name="encodedValue">the previous encoded value of an event info string</param>
        public DispatcherEventInfo(string encodedValue)
        {
            if (string.IsNullOrEmpty(encodedValue)) { throw new ArgumentException(); }
            string[] eArray = encodedValue.Split(':');
            // Exactly six parts are accepted; see ToString.
            if (eArray.Length != 6) { throw new ArgumentException(); }

            this.m_OriginatorSinkId = eArray[0];
            // Enum.Parse accepts numbers that match no defined member, so unknown event types
            // still decode.
            this.m_EventType = (DispatcherEventTypes)Enum.Parse(typeof(DispatcherEventTypes), eArray[1]);
            this.m_SourceType = (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes), eArray[2]);
            this.m_SourceId = eArray[3];
            // Format or overflow errors from the conversions are thrown as they are, not as
            // ArgumentException.
            this.m_EventUtcTime = DateTime.FromBinary(Convert.ToInt64(eArray[4]));
            m_EventUtcOffset = Convert.ToInt32(eArray[5]);
        }

	#endregion

        /// <summary>
        /// takes an existing dispatcher event and recreates it with a different type, keeping its original time.
        /// this is primarily used to transform a create event into an update event for the opaque data feature.
        /// </summary>
        /// <param name="baseInfo">The original DispatcherEventInfo object</param>
        /// <param name="newEventType">the type event you are changing it to</param>
        public DispatcherEventInfo(DispatcherEventInfo baseInfo, DispatcherEventTypes newEventType)
        {
            // The time and offset are copied, so the changed event keeps the original timestamp.
            this.m_OriginatorSinkId = baseInfo.m_OriginatorSinkId;
            this.m_EventType = newEventType;
            this.m_SourceType = baseInfo.m_SourceType;
            this.m_SourceId = baseInfo.m_SourceId;
            this.m_EventUtcTime = baseInfo.m_EventUtcTime;
            this.m_EventUtcOffset = baseInfo.m_EventUtcOffset;
        }
    }
}
