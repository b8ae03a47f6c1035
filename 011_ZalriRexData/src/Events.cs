using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;

namespace ZalriRex.Data
{
    /// <summary>
    /// Adds when and where an event happened. None of these four properties reaches
    /// EncodeParameter.
    /// </summary>
    [Serializable]
    public abstract class Events : BaseEvent
    {
        /// <summary>
        /// Serialized with the event, as deserialization does not run the constructor.
        /// </summary>
        DateTime m_UTCDateTime;

        TimeSpan m_TimezoneOffset;
        string m_SiteId;
        string m_ServerId;
        

        public Events()
        {
            // The time is captured once at construction, and the offset is taken for that same
            // instant, so a daylight-saving change is reflected correctly.
            m_UTCDateTime = DateTime.UtcNow;
            m_TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(m_UTCDateTime.ToLocalTime());
        }

        /// <summary>
        /// Gets or sets universal time UTC with no values out of Range
        /// </summary>
        public DateTime UTCDateTime
        {
            get { return m_UTCDateTime; }
            // The SqlDateTime cast throws SqlTypeException for values outside its range. It also
            // rounds to its coarser precision, so a read can differ by a few milliseconds from
            // what was assigned.
            set { m_UTCDateTime = ((SqlDateTime)value).Value; }
        }

        /// <summary>
        /// Gets or sets the UTC timezone offset
        /// </summary>
        /// <value>UTC timezone offset.</value>
        public TimeSpan TimezoneOffset
        {
            get { return m_TimezoneOffset; }
            set { m_TimezoneOffset = value; }
        }

        /// <summary>
        /// Gets or sets identificator of the Site
        /// </summary>
        public string SiteId
        {
            get { return m_SiteId; }
            set { m_SiteId = value; }
        }

        /// <summary>
        /// Gets or sets identificator of the Server
        /// </summary>
        /// <value>Server´s ID</value>
        public string ServerId
        {
            get { return m_ServerId; }
            set { m_ServerId = value; }
        }

        /// <summary>
        /// Lists every public instance property, including the ones EncodeParameter skips, as
        /// "Name: value" joined by ';'. A null value shows as nothing after the colon, and values
        /// are not escaped, so a ';' inside a value cannot be told from a separator.
        /// </summary>
        public virtual string DetailedInfo()
        {
            var T = GetType();

            var propertyStrings = new List<string>();

            foreach (var property in T.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
            {
                propertyStrings.Add(string.Format("{0}: {1}", property.Name, property.GetValue(this)));
            }

            return string.Join(";", propertyStrings);
        }
    }
}
