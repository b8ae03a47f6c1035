using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Serialization;

using ZalriRex.Admin;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
    /// <summary>
    /// The phone class.
    /// </summary>
    [Serializable, DBSerializable(TableName = "Phones", Description = "Defines phones")]
    public class Phone : AdminObject
    {
        /// <summary>
        /// The phone Id.
        /// </summary>
        private string m_Id;

        /// <summary>
        /// The phone short code.
        /// </summary>
        private string m_ShortCode;

        /// <summary>
        /// The phone address.
        /// </summary>
        private string m_Address;

        /// <summary>
        /// The phone location Id.
        /// </summary>
        private string m_LocationId;

        /// <summary>
        /// The phone description.
        /// </summary>
        private string m_Description;

        /// <summary>
        /// The phone group key.
        /// </summary>
        private string m_GroupKey;

        /// <summary>
        /// Indicates if the line is always connected.
        /// </summary>
        private bool m_KeepConnected;

        /// <summary>
        /// Indicates if integrated software phone is used.
        /// </summary>
        private bool m_IntegratedSoftphone;

        /// <summary>
        /// The phone UA.
        /// </summary>
        private string m_UserAgent;

        /// <summary>
        /// The registration indicator.
        /// </summary>
        private bool m_Register;

        /// <summary>
        /// Indicates if the phone is an external one.
        /// </summary>
        private bool m_External;

        /// <summary>
        /// The phone autoanswer indicator.
        /// </summary>
        private bool m_AutoAnswer;

        /// <summary>
        /// The phone autoanser delay.
        /// </summary>
        private int m_AutoAnswerDelay;

        /// <summary>
        /// The phone location.
        /// </summary>
        private Location m_Location;

        /// <summary>
        /// The agen id if this phone is statically connected to an agent.
        /// </summary>
        private string m_AgentAssociation;

        /// <summary>
        /// The CallerIdentification of this phone.
        /// </summary>
        private string m_CallerIdentification;

        /// <summary>
        /// The MAC address of this phone.
        /// </summary>
        private string m_MacAddress;

        /// <summary>
        /// The phone rssource identifier
        /// </summary>
        private string m_ResourceId;

        /// <summary>
        /// The carrier identifier.
        /// </summary>
        private string m_CarrierId;

        /// <summary>
        /// The phone resource.
        /// </summary>
        private Resource m_Resource;

        /// <summary>
        /// Creates a new empty phone.
        /// </summary>
        public Phone() : base()
        {
        }

        /// <summary>
        /// Create a phone from another one.
        /// </summary>
        /// <param name="src">The source phone.</param>
        public Phone(Phone src) : base(src)
        {
            // The copy keeps the source Id, so both phones describe the same primary key row.
            this.m_Id = src.m_Id;
            this.m_ShortCode = src.m_ShortCode;
            this.m_Address = src.m_Address;
            this.m_LocationId = src.m_LocationId;
            this.m_Description = src.m_Description;
            this.m_GroupKey = src.m_GroupKey;
            this.m_KeepConnected = src.m_KeepConnected;
            this.m_IntegratedSoftphone = src.m_IntegratedSoftphone;
            this.m_UserAgent = src.m_UserAgent;
            this.m_Register = src.m_Register;
            this.m_External = src.m_External;
            // The Location reference is shared with the source rather than looked up again, so it
            // matches the copied LocationId only if the source was resolved.
            this.m_Location = src.m_Location;
            this.m_AgentAssociation = src.m_AgentAssociation;
            this.m_AutoAnswer = src.m_AutoAnswer;
            this.m_AutoAnswerDelay = src.m_AutoAnswerDelay;
            this.m_CallerIdentification = src.m_CallerIdentification;
            this.m_MacAddress = src.m_MacAddress;
            this.m_ResourceId = src.m_ResourceId;
            this.m_CarrierId = src.m_CarrierId;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">reserved.</param>
        /// <param name="context">reserved.</param>
        public Phone(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Get/Set the phone Id.
        /// </summary>
        [DBSerializableField(Description = "The phone unique identifier.", Collate = "Latin1_General_BIN", FieldType = SqlDbType.Char, Length = 32, Nullable = false)]
        [DBPrimaryKeyField]
        public string Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }
        }

        /// <summary>
        /// Get/Set the short code.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "Phone short code.")]
        public string ShortCode
        {
            get { return this.m_ShortCode; }
            set { this.m_ShortCode = value; }
        }

        /// <summary>
        /// Get/Set the caller identification.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "The caller identification transmitted when calling from this phone.")]
        public string CallerIdentification
        {
            get { return this.m_CallerIdentification; }
            set { this.m_CallerIdentification = value; }
        }

        /// <summary>
        /// Get/Set the MAC address.
        /// </summary>
        [DBSerializableField(Length = 12, Description = "The MAC address of this phone.")]
        public string MacAddress
        {
            get { return this.m_MacAddress; }
            set { this.m_MacAddress = value; }
        }

        /// <summary>
        /// Get/Set the phone address.
        /// </summary>
        [DBSerializableField(Length = 250, Description="Phone address.")]
        public string Address
        {
            get { return this.m_Address; }
            set { this.m_Address = value; }
        }

        /// <summary>
        /// Get/Set the phone location.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = SqlDbType.Char, Description = "The phone location identifier.")]
        public string LocationId
        {
            get { return this.m_LocationId; }
            set { this.m_LocationId = value; }
        }

        /// <summary>
        /// Get/set the phone description.
        /// </summary>
        [DBSerializableField(Length = 250, Description="Phone description.")]
        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

		/// <summary>
		/// Get/Set the phone group key.
		/// </summary>
		[DBSerializableField (Length=100, Description="Phone group key")]
		public string GroupKey
		{
			get { return this.m_GroupKey; }
			set { this.m_GroupKey = value; }
		}
		
        /// <summary>
        /// Get/Set the always connected status.
        /// </summary>
        [DBSerializableField(Default = "1", Nullable = true, Description="Indicates if the phone line stays always opened")]
        public bool KeepConnected
        {
            // The field starts as false, while the column default is 1, so an unsaved new phone
            // and a row inserted with the default can disagree.
            get { return this.m_KeepConnected; }
            set { this.m_KeepConnected = value; }
        }

        /// <summary>
        /// Get/Set the integrated phone flag.
        /// </summary>
        [DBSerializableField(Default = "0", Nullable = true, Description="Indicates if the integrated softphone is used")]
        public bool IntegratedSoftphone
        {
            get { return this.m_IntegratedSoftphone; }
            set { this.m_IntegratedSoftphone = value; }
        }

        /// <summary>
        /// Get/Set the phone UA.
        /// </summary>
        [DBSerializableField(Length=250, Description="Phone user agent.")]
        public string UserAgent
        {
            get { return this.m_UserAgent; }
            set { this.m_UserAgent = value; }
        }

        /// <summary>
        /// Indicates if this phone registers.
        /// </summary>
        [DBSerializableField(Default = "1", Nullable = true, Description="Indicates if the phone registers.")]
        public bool Register
        {
            // As with KeepConnected, a new object starts as false, while the column default is 1.
            get { return this.m_Register; }
            set { this.m_Register = value; }
        }
        /// <summary>
        /// Indicates if this phone uses an external line (for outbound usage restriction).
        /// </summary>
        [DBSerializableField(Default = "0", Nullable = true, Description="Indicates if the phone uses an external line (for usage restrictions).")]
        public bool ExternalLine
        {
            get { return this.m_External; }
            set { this.m_External = value; }
        }

        /// <summary>
        /// Indicates if the phone answers the incoming calls automatically.
        /// </summary>
        [DBSerializableField(Default = "0", Nullable = true, Description="Indicates if the phone pickus up automatically incoming calls.")]
        public bool AutoAnswer
        {
            get { return this.m_AutoAnswer; }
            set { this.m_AutoAnswer = value; }
        }

        /// <summary>
        /// The delay before automatically picking up.
        /// </summary>
        [DBSerializableField(Default = "0", Nullable = true, Description="Indicates the delay before automatically picking up.")]
        public int AutoAnswerDelay
        {
            // No range check is made, so zero and negative values are stored as given, and the
            // unit is whatever the caller uses.
            get { return this.m_AutoAnswerDelay; }
            set { this.m_AutoAnswerDelay = value; }
        }

        /// <summary>
        /// Get/Set the agent association.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = SqlDbType.Char, Description = "The agent static link to the phone.")]
        public string AgentAssociation
        {
            get { return this.m_AgentAssociation; }
            set { this.m_AgentAssociation = value; }
        }

        /// <summary>
        /// Get/Set the phone resource.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = SqlDbType.Char, Description="The resource linked to the phone.")]
        public string ResourceId
        {
            get { return this.m_ResourceId; }
            set { this.m_ResourceId = value; }
        }

        /// <summary>
        /// Get/Set the carrier identifier.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = SqlDbType.Char, Description="The carrier used by the phone.")]
        public string CarrierId
        {
            get { return this.m_CarrierId; }
            set { this.m_CarrierId = value; }
        }

        /// <summary>
        /// Get the location.
        /// </summary>
        public Location Location
        {
            // This is read-only and stays null until ResolveReferences finds a location whose Id
            // matches LocationId.
            get { return this.m_Location; }
        }

        /// <summary>
        /// Get the location identifier.
        /// </summary>
        public string ComputedLocationId
        {
            get
            {
                // A phone that registers always reports its own LocationId, even when a resource
                // with another location is linked.
                if (this.Register == true)
                    return this.LocationId;

                // A phone that does not register takes its location from the linked resource, but
                // only once that resource has been resolved.
                if (this.Resource != null)
                    return this.Resource.LocationId;

                // Without a resolved resource, the phone falls back to its own LocationId, which
                // may be null.
                return this.LocationId;
            }
        }

        /// <summary>
        /// Get the phone resource.
        /// </summary>
        public Resource Resource
        {
            // This is read-only and is set only by ResolveReferences, so it is null until a
            // matching resource is found.
            get { return this.m_Resource; }
        }

        /// <summary>
        /// Check identity.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>True is identical.</returns>
        public override bool Equals(object obj)
        {
            // Equality is delegated to AdminObject, with no phone fields compared here.
            return base.Equals(obj);
        }

        /// <summary>
        /// Create a HashCode from this object.
        /// </summary>
        /// <returns>The computed HashCode.</returns>
        public override int GetHashCode()
        {
            // The hash is taken from the same base as Equals, which keeps the two consistent.
            return base.GetHashCode();
        }

        /// <summary>
        /// Return the type name.
        /// </summary>
        protected override string FullTypeName
        {
            get { return  "aq";
            }
        }

        /// @cond UNDOCUMENTED
        #region Internals

        internal void ResolveReferences(Location[] locations)
        {
            // This is a linear scan over the given array, and an empty array leaves m_Location
            // unchanged.
            for (int x = 0; x < locations.Length; x++)
            {
                // The comparison is an ordinal, case-sensitive string match, and a null
                // m_LocationId never matches because Equals(null) is false.
                if (locations[x].Id.Equals(this.m_LocationId) == true)
                {
                    this.m_Location = locations[x];
                    // The first match wins, so duplicate Ids later in the array are ignored.
                    return;
                }
            }
        }

        /// <summary>
        /// With no match, m_Resource keeps its previous value, which may be a reference from an
        /// earlier call.
        /// </summary>
        internal void ResolveReferences(Resource[] resources)
        {
            for (int x = 0; x < resources.Length; x++)
            {
                // This match is exact and case-sensitive, as for locations, and a null
                // m_ResourceId never links a resource.
                if (resources[x].Id.Equals(this.m_ResourceId) == true)
                {
                    this.m_Resource = resources[x];
                    // Stopping at the first hit means that, of several resources with the same Id,
                    // the earliest in the array is linked.
                    return;
                }
            }
        }

        #endregion
        /// @endcond
    }
}
