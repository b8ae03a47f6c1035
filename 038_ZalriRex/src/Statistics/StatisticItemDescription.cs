/*
 * Two serializable data holders that keep a timed measurement's value, start time, duration and
 * time-zone offset, with flags about saving. Neither class has logic beyond its constructors, and
 * every property simply reads or writes its private field.
 */
using System;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Generic record pairing a value of type Tvalue with its timing; SaveAllowed and IsSave are
    /// set by no constructor, so they stay false until assigned.
    /// </summary>
    [Serializable]
    public class ItemDescription<Tvalue>
    {
        private Tvalue m_Value;
        private DateTime m_StartTime;
        private TimeSpan m_Duration;
        private TimeSpan m_TimeZone;
        private string m_Data;
        private bool m_SaveAllowed;
        private bool m_IsSave;

        /// <summary>
        /// Leaves every field at its default, so Data is null here, unlike the four-argument
        /// constructor, which sets it to an empty string.
        /// </summary>
        public ItemDescription()
        {

        }

        public ItemDescription(Tvalue value, DateTime startTime,
            TimeSpan duration, TimeSpan timeZone)
        {
            m_Value = value;
            m_StartTime = startTime;
            m_Duration = duration;
            m_TimeZone = timeZone;
            //
            // Need to specify this as an empty string
            // because if it is a null DB2 won't accept the value
            //
            m_Data = "";

        }

        /// <summary>
        /// Stores data exactly as given, so passing null brings back the null that the
        /// four-argument constructor avoids.
        /// </summary>
        public ItemDescription(Tvalue value, DateTime startTime,
            TimeSpan duration, TimeSpan timeZone, string data)
        {
            m_Value = value;
            m_StartTime = startTime;
            m_Duration = duration;
            m_TimeZone = timeZone;
            m_Data = data;

        }

        #region Public Properties

        public Tvalue Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public DateTime StartTime
        {
            get { return m_StartTime; }
            set { m_StartTime = value; }
        }

        public TimeSpan Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        public TimeSpan TimeZone
        {
            get { return m_TimeZone; }
            set { m_TimeZone = value; }
        }

        /// <summary>
        /// The setter also accepts null, which undoes the empty-string default.
        /// </summary>
        public string Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public bool SaveAllowed
        {
            get { return m_SaveAllowed; }
            set { m_SaveAllowed = value; }
        }

        public bool IsSave
        {
            get { return m_IsSave; }
            set { m_IsSave = value; }
        }
        #endregion
    }
    /// <summary>
    /// Unlike ItemDescription, this record keys its timing by a string Id and carries a numeric
    /// identity.
    /// </summary>
    [Serializable]
    public class DefaultListInformation
    {
        private string m_Id;

        private DateTime m_StartDateTime;

        private TimeSpan m_Timezone;

        private TimeSpan m_Duration;

        private bool m_sysIsSaved;

        /// <summary>
        /// The initializer runs before any constructor body, so sysIdentity reads -1 after either
        /// constructor until its setter assigns another value.
        /// </summary>
        private int m_sysIdentity = -1;

        public DefaultListInformation()
        {

        }

        /// <summary>
        /// Parameter order is timeZone then duration, the reverse of ItemDescription's
        /// constructors, so swapped arguments compile silently because both are TimeSpan.
        /// </summary>
        public DefaultListInformation(string id,
            DateTime startDateTime, TimeSpan timeZone,
            TimeSpan duration)
        {
            m_Id = id;
            m_StartDateTime = startDateTime;
            m_Timezone = timeZone;
            m_Duration = duration;
        }
        #region Public properties
        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
        public DateTime StartDateTime
        {
            get { return m_StartDateTime; }
            set { m_StartDateTime = value; }
        }
        public TimeSpan Timezone
        {
            get { return m_Timezone; }
            set { m_Timezone = value; }
        }
        public TimeSpan Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }
        public bool sysIsSaved
        {
            get { return m_sysIsSaved; }
            set { m_sysIsSaved = value; }
        }
        public int sysIdentity
        {
            get { return m_sysIdentity; }
            set { m_sysIdentity = value; }
        }
        #endregion
    }

}
