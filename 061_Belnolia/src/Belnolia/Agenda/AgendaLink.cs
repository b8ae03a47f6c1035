/*
 * Agenda data model and the registry of backend providers. Location and Route carry addresses and
 * travel results, Appointment writes itself to a SQL table through Store and keeps a flag saying
 * whether its fields changed since the last write, DummyAppointment marks time as taken but is
 * never written, and PersonalCalendar answers range queries over one user's appointments. The
 * static Configuration class builds agenda-link and geolocalization providers by reflection from
 * name/value settings, then passes connection and keep-alive requests to the links in the order
 * they were loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

using System.Data.SqlClient;

namespace Belnolia.Agenda
{
    [Serializable()]
    public class Location
    {
        /// <summary>
        /// Coordinates start at 0 and keep that value until a caller or geocoder sets them.
        /// </summary>
        private double m_Longitude = 0;
        private double m_Latitude = 0;
        /// <summary>
        /// Every string field starts empty and each setter maps null to empty, so readers of these
        /// properties never get null.
        /// </summary>
        private string m_Display = string.Empty;
        private string m_AddressLine = string.Empty;
        private string m_AddressDetails1 = string.Empty;
        private string m_AddressDetails2 = string.Empty;
        private string m_PostalCode = string.Empty;
        private string m_City = string.Empty;
        private string m_Country = string.Empty;
        private string m_Division = string.Empty;

        internal Location()
        {
            ;
        }
        /// <summary>
        /// Null arguments become empty strings. Display is built once here from address line,
        /// postal code and city, leaving out country: ("Main 1", "1000", "Town") gives "Main 1,
        /// 1000 Town". Later setter calls do not rebuild it.
        /// </summary>
        public Location(string addressLine, string postalCode, string city, string country)
        {
            m_AddressLine = (addressLine == null ? string.Empty : addressLine);
            m_PostalCode = (postalCode == null ? string.Empty : postalCode);
            m_City = (city == null ? string.Empty : city);
            m_Country = (country == null ? string.Empty : country);

            m_Display = m_AddressLine + ", " + m_PostalCode + " " + m_City;
        }

        /// <summary>
        /// Passes a null country, which the main constructor turns into an empty string.
        /// </summary>
        public Location(string addressLine, string postalCode, string city)
            : this(addressLine, postalCode, city, null)
        { ; }

        /// <summary>
        /// XmlSerializer writes Display as an attribute of the Location element and the other
        /// public properties as child elements; Appointment.Store saves this XML form in the
        /// Location column.
        /// </summary>
        [XmlAttribute()]
        public string Display
        {
            get { return m_Display; }
            set { m_Display = value == null ? string.Empty : value; }
        }
        public string AddressLine
        {
            get { return m_AddressLine; }
            set { m_AddressLine = value == null ? string.Empty : value; }
        }
        public string AddressDetails1
        {
            get { return m_AddressDetails1; }
            set { m_AddressDetails1 = value == null ? string.Empty : value; }
        }
        public string AddressDetails2
        {
            get { return m_AddressDetails2; }
            set { m_AddressDetails2 = value == null ? string.Empty : value; }
        }
        public string PostalCode
        {
            get { return m_PostalCode; }
            set { m_PostalCode = value == null ? string.Empty : value; }
        }
        public string City
        {
            get { return m_City; }
            set { m_City = value == null ? string.Empty : value; }
        }
        public string Country
        {
            get { return m_Country; }
            set { m_Country = value == null ? string.Empty : value; }
        }
        public string Division
        {
            get { return m_Division; }
            set { m_Division = value == null ? string.Empty : value; }
        }
        public double Latitude
        {
            get { return m_Latitude; }
            set { m_Latitude = value; }
        }
        public double Longitude
        {
            get { return m_Longitude; }
            set { m_Longitude = value; }
        }

        /// <summary>
        /// Returns only the display text, so two locations with equal Display but different
        /// coordinates print the same.
        /// </summary>
        public override string ToString()
        {
            return m_Display;
        }
    }

    /// <summary>
    /// A computed route: ordered waypoints, total distance and travel time, plus step instructions
    /// and image bytes that stay null when the three-argument constructor is used.
    /// </summary>
    public class Route
    {
        private Location[] m_WayPoints;
        private double m_Distance;
        private TimeSpan m_Time;
        private string[] m_Instructions;
        private Byte[] m_RawImage;

        public Route(Location[] wayPoints, double distance, TimeSpan time)
        {
            m_WayPoints = wayPoints;
            m_Distance = distance;
            m_Time = time;
        }

        public Route(Location[] wayPoints, double distance, TimeSpan time, string[] instructions, Byte[] imageData)
            : this(wayPoints, distance, time)
        {
            m_Instructions = instructions;
            m_RawImage = imageData;
        }

        /// <summary>
        /// Origin and Destination read the first and last waypoint, so the array must hold at least
        /// one entry; with a single waypoint both return the same Location.
        /// </summary>
        public Location Origin
        {
            get { return m_WayPoints[0]; }
        }

        public Location Destination
        {
            get { return m_WayPoints[m_WayPoints.Length - 1]; }
        }

        /// <summary>
        /// Zero-based access to any waypoint, intermediate ones included; an index outside the
        /// array throws.
        /// </summary>
        public Location this[int index]
        {
            get { return m_WayPoints[index]; }
        }
        public double Distance
        {
            get { return m_Distance; }
        }
        public TimeSpan Time
        {
            get { return m_Time; }
        }

        public string[] Instructions
        {
            get { return m_Instructions; }
        }

        public Byte[] RawImage
        {
            get { return m_RawImage; }
        }
    }

    /// <summary>
    /// An appointment that can persist itself. m_Stored records whether the database row matches
    /// the fields: every setter clears it, and Store sets it only after both of its commands have
    /// run.
    /// </summary>
    public class Appointment : IAppointment
    {
        /// <summary>
        /// Stays null until the first Store call assigns a new GUID; the id is then kept, so later
        /// calls update the same row instead of inserting another.
        /// </summary>
        protected string m_Id = null;
        protected string m_MemberId;
        protected DateTime m_StartTime;
        protected DateTime m_EndTime;
        protected string m_Title;
        protected string m_Description;
        protected Location m_Location;
        protected bool m_Stored = false;
        /// <summary>
        /// Set only by DummyAppointment; Schedule leaves dummies out of its appointment total but
        /// still counts them as occupying a slot.
        /// </summary>
        protected bool m_Dummy = false;

        public Appointment(string memberId, DateTime startTime, DateTime endTime, string title, string description, Location location)
        {
            m_MemberId = memberId;
            m_StartTime = startTime;
            m_EndTime = endTime;
            m_Title = title;
            m_Description = description;
            m_Location = location;
        }

        /// <summary>
        /// Duration is in minutes: a start of 09:00 with a duration of 90 gives an end of 10:30.
        /// </summary>
        public Appointment(string memberId, DateTime startTime, int duration, string title, string description, Location location)
            : this(memberId, startTime, startTime.AddMinutes(duration), title, description, location)
        { }

        public string Id
        {
            get
            {
                return m_Id;
            }
        }

        public string MemberId
        {
            get
            {
                return m_MemberId;
            }
            set
            {
                m_MemberId = value;
                m_Stored = false;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return m_StartTime;
            }
            set
            {
                m_StartTime = value;
                m_Stored = false;
            }
        }

        public DateTime EndTime
        {
            get
            {
                return m_EndTime;
            }
            set
            {
                m_EndTime = value;
                m_Stored = false;
            }
        }

        public string Title
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
                m_Stored = false;
            }
        }

        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
                m_Stored = false;
            }
        }

        public Location Location
        {
            get
            {
                return m_Location;
            }
            set
            {
                m_Location = value;
                m_Stored = false;
            }
        }

        public bool Stored
        {
            get
            {
                return m_Stored;
            }
        }

        public bool Dummy
        {
            get
            {
                return m_Dummy;
            }
        }

        /// <summary>
        /// Writes the appointment into table under contextId and returns true when the row is
        /// written or nothing changed since the last write. The first command inserts or updates
        /// the core columns and must affect exactly one row; otherwise false comes back and
        /// m_Stored stays false, so a later call tries again. The second command then writes the
        /// Location column and sets the link-related columns.
        /// </summary>
        public virtual bool Store(SqlConnection connection, string table, string contextId)
        {
            if (m_Stored)
            {
                return true;
            }
            // The id is assigned before any database call, so after a failed write a retry targets
            // the same row. Format "N" gives 32 hex digits with no hyphens.
            if (m_Id == null)
            {
                m_Id = Guid.NewGuid().ToString("N");
            }
            SqlCommand cmd = connection.CreateCommand();
            // One batch that updates the row when the id exists and inserts it otherwise; the
            // table name is put into the text by string.Format while every value goes in as a
            // parameter.
            cmd.CommandText = string.Format("if exists(select AppointmentId from {0} where AppointmentId=@AppointmentId) \n begin \n update {0} set ContextId=@ContextId,MemberId=@MemberId,StartTime=@StartTime,EndTime=@EndTime,Title=@Title,Description=@Description where AppointmentId=@AppointmentId \n end \n else \n begin \n insert into [{0}](AppointmentId,ContextId,MemberId,StartTime,EndTime,Title,Description) values (@AppointmentId,@ContextId,@MemberId,@StartTime,@EndTime,@Title,@Description) \n end", table);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters.Add(new SqlParameter("@AppointmentId", m_Id));
            cmd.Parameters.Add(new SqlParameter("@ContextId", contextId));
            cmd.Parameters.Add(new SqlParameter("@MemberId", m_MemberId));
            cmd.Parameters.Add(new SqlParameter("@StartTime", m_StartTime));
            cmd.Parameters.Add(new SqlParameter("@EndTime", m_EndTime));
            // A parameter whose value is null counts as not supplied, so missing text is passed as
            // DBNull to store SQL NULL.
            if (m_Title == null)
            {
                cmd.Parameters.Add(new SqlParameter("@Title", System.DBNull.Value));
            }
            else
            {
                cmd.Parameters.Add(new SqlParameter("@Title", m_Title));
            }
            if (m_Description == null)
            {
                cmd.Parameters.Add(new SqlParameter("@Description", System.DBNull.Value));
            }
            else
            {
                cmd.Parameters.Add(new SqlParameter("@Description", m_Description));
            }
            // Any row count other than one is reported as failure before the location is written.
            if (cmd.ExecuteNonQuery() != 1)
            {
                return false;
            }

            cmd.Dispose();
            cmd = connection.CreateCommand();
            // Runs after the upsert so the row exists. InternalId, LinkId, LinkTag and AreaId are
            // always written as NULL, and Location stays NULL unless the appointment has one.
            cmd.CommandText = string.Format("update {0} set Location=@Location,InternalId=@InternalId,LinkId=@LinkId,LinkTag=@LinkTag,AreaId=@AreaId where AppointmentId=@AppointmentId", table);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters.Add(new SqlParameter("@AppointmentId", m_Id));
            cmd.Parameters.Add(new SqlParameter("@InternalId", System.DBNull.Value));
            cmd.Parameters.Add(new SqlParameter("@LinkId", System.DBNull.Value));
            cmd.Parameters.Add(new SqlParameter("@LinkTag", System.DBNull.Value));
            cmd.Parameters.Add(new SqlParameter("@AreaId", System.DBNull.Value));
            cmd.Parameters.Add(new SqlParameter("@Location", System.DBNull.Value));

            if (m_Location != null)
            {
                // The Location is stored as the XML text XmlSerializer produces for it.
                XmlSerializer ser = new XmlSerializer(typeof(Location));
                StringWriter sw = new StringWriter();
                ser.Serialize(sw, m_Location);
                cmd.Parameters["@Location"].Value = sw.ToString();
            }

            // The row count of this update is not checked; once it returns without an exception
            // the appointment counts as stored.
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            m_Stored = true;
            return true;
        }
    }

    /// <summary>
    /// A placeholder appointment: it marks time as taken in a calendar but refuses to be written to
    /// the database.
    /// </summary>
    public class DummyAppointment : Appointment
    {
        public DummyAppointment(string memberId, DateTime startTime, DateTime endTime, string title, string description, Location location)
            : base(memberId, startTime, endTime, title, description, location)
        {
            m_Dummy = true;
        }

        public DummyAppointment(string memberId, DateTime startTime, int duration, string title, string description, Location location)
            : base(memberId, startTime, duration, title, description, location)
        {
            m_Dummy = true;
        }

        /// <summary>
        /// Always throws, so code that persists appointments has to check Dummy first.
        /// </summary>
        public override bool Store(SqlConnection connection, string table, string contextId)
        {
            throw new Exception("Cannot store a dummy appointment");
        }
    }

    /// <summary>
    /// A user's appointments held in a plain list; callers add and remove through the List members,
    /// and only the range indexer locks the list.
    /// </summary>
    public class PersonalCalendar : List<Appointment>
    {
        public PersonalCalendar()
        { ; }

        /// <summary>
        /// Returns a new, unsorted array of the appointments that overlap the half-open range: each
        /// must end strictly after from and start strictly before to. One from 09:00 to 10:00 is
        /// included for 09:30..11:00 but not for 10:00..11:00.
        /// </summary>
        public Appointment[] this[DateTime from, DateTime to]
        {
            get
            {
                List<Appointment> selection = new List<Appointment>();
                lock (this)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        Appointment appointment = this[i];
                        if (appointment.EndTime > from && appointment.StartTime < to)
                        {
                            selection.Add(appointment);
                        }
                    }
                }
                return selection.ToArray();
            }
        }
    }

    internal class ConfigurationLink
    {
        private IAgendaLink m_Link;

        public ConfigurationLink(IAgendaLink link)
        {
            m_Link = link;
        }
        public IAgendaLink Link
        {
            get
            { return m_Link; }
        }
    }

    internal class ConfigurationGeoLocalization
    {
        private IGeoLocalization m_Link;

        public ConfigurationGeoLocalization(IGeoLocalization link)
        {
            m_Link = link;
        }
        public IGeoLocalization Link
        {
            get
            { return m_Link; }
        }
    }

    /// <summary>
    /// Process-wide registry of providers. The lists only grow: each Load call appends, so loading
    /// the same settings twice registers every provider twice.
    /// </summary>
    public static class Configuration
    {
        private static List<ConfigurationLink> m_Links = new List<ConfigurationLink>();
        private static List<ConfigurationGeoLocalization> m_GeoLocalizations = new List<ConfigurationGeoLocalization>();

        /// <summary>
        /// Each key is a type name resolved with Type.GetType, and its value is passed as the
        /// single constructor argument. Entries whose type cannot be found, cannot be built from
        /// that argument, or are not an IAgendaLink are traced and skipped. Load and Start are not
        /// called on the new links here.
        /// </summary>
        public static void LoadLinks(NameValueCollection links)
        {
            for (int i = 0; i < links.Count; i++)
            {
                Type linkType = Type.GetType(links.Keys[i]);
                if (linkType == null)
                {
                    Trace.WriteLine("Unable to find link type " + links.Keys[i]);
                    continue;
                }
                IAgendaLink link = null;
                try
                {
                    // Constructor exceptions are swallowed, and the as cast yields null for a type
                    // that is not an IAgendaLink; both cases reach the null check below.
                    link = Activator.CreateInstance(linkType, new object[] { links[links.Keys[i]] }) as IAgendaLink;
                }
                catch
                { ; }
                if (link == null)
                {
                    Trace.WriteLine("Unable to instantiate link type " + links.Keys[i]);
                    continue;
                }
                m_Links.Add(new ConfigurationLink(link));
            }
        }

        /// <summary>
        /// Same resolution rules as LoadLinks, but for IGeoLocalization providers.
        /// </summary>
        public static void LoadGeoLocalizations(NameValueCollection links)
        {
            for (int i = 0; i < links.Count; i++)
            {
                Type linkType = Type.GetType(links.Keys[i]);
                if (linkType == null)
                {
                    Trace.WriteLine("Unable to find geolocalization type " + links.Keys[i]);
                    continue;
                }
                IGeoLocalization link = null;
                try
                {
                    link = Activator.CreateInstance(linkType, new object[] { links[links.Keys[i]] }) as IGeoLocalization;
                }
                catch
                { ; }
                if (link == null)
                {
                    Trace.WriteLine("Unable to instantiate geolocalization type " + links.Keys[i]);
                    continue;
                }
                m_GeoLocalizations.Add(new ConfigurationGeoLocalization(link));
                // Each newly registered provider is run once against a sample address, first as
                // free text and then by its parts, and the results are discarded. These calls sit
                // outside the try, so an exception from them leaves the method after the provider
                // was added and later entries are not loaded.
                link.FindLocation("Sample Street 1, 1000 Sampletown");
                Location l2 = new Location("Sample Street 1", "1000", "Sampletown", "Belgique");
                link.GeoCodeLocation(l2);
            }
        }

        /// <summary>
        /// Asks each link in load order and returns the first non-null connection. A link that
        /// throws counts as one that declined; null comes back when no link accepts the element.
        /// </summary>
        public static IAgendaConnection OpenConnection(string context, string element)
        {
            // locate an appropriate link
            foreach (ConfigurationLink l in m_Links)
            {
                try
                {
                    IAgendaConnection ac = l.Link.OpenConnection(context, element);
                    if (ac != null)
                    {
                        return ac;
                    }
                }
                catch
                { ; }
            }
            return null;
        }

        /// <summary>
        /// Calls KeepAlive on every link; an exception from one link is ignored so the rest are
        /// still called.
        /// </summary>
        public static void KeepAlive()
        {
            foreach (ConfigurationLink l in m_Links)
            {
                try
                {
                    l.Link.KeepAlive();
                }
                catch
                { ; }
            }
        }
    }
}
