/*
 * Location and LocationCost are admin records whose attributes map them to the Locations and
 * LocationCosts tables. A Location stores its id, description, group key, number format and
 * default intra-location cost. Its three line totals are worked out by FillMaxLines from Resource
 * objects and are not set any other way, except by copying. A LocationCost stores a cost between a
 * source and a destination location id. FillDescriptions looks up the display text for both ends
 * in a Location array.
 */
using System;
using System.Data;
using ZalriRex;
using ZalriRex.Data;
namespace ZalriRex.Admin {
    [Serializable]
    [DBSerializable(Description="Defines locations...", TableName="Locations")]
    public class Location : AdminObject {
        private string m_Id;
        private string m_Description;
        private string m_GroupKey;
        private float m_DefaultCost;
        private int m_MaxLines;
        private int m_MaxOutLines;
        private int m_MaxInLines;
        private string m_NumberFormat;

        public Location() { }

        /// <summary>
        /// Copies all eight fields, including the computed line totals, so a copy keeps whatever
        /// totals the source last got from FillMaxLines.
        /// </summary>
        public Location(Location src)
            : base(src) {
            this.m_Id = src.m_Id;
            this.m_Description = src.m_Description;
            this.m_GroupKey = src.m_GroupKey;
            this.m_DefaultCost = src.m_DefaultCost;
            this.m_NumberFormat = src.m_NumberFormat;
            this.m_MaxLines = src.m_MaxLines;
            this.m_MaxOutLines = src.m_MaxOutLines;
            this.m_MaxInLines = src.m_MaxInLines;
        }

        /// <summary>
        /// Serialization constructor that defers to AdminObject and sets no field here.
        /// </summary>
        public Location(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Primary key, stored as fixed 32-character text with a binary collation, so database
        /// comparisons on it match exact characters and case.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = SqlDbType.Char, Description="The Location unique identifier.")]
        [DBPrimaryKeyField]
        public string Id {
            get {
                return this.m_Id;
            }
            set {
                this.m_Id = value;
            }
        }

        [DBSerializableField(Length = 250, Description="Location description.")]
        public string Description {
            get {
                return this.m_Description;
            }
            set {
                this.m_Description = value;
            }
        }

        [DBSerializableField(Length = 100, Description="Location group key")]
        public string GroupKey {
            get {
                return this.m_GroupKey;
            }
            set {
                this.m_GroupKey = value;
            }
        }

        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = SqlDbType.Char, Description="The number format used at this location.")]
        public string NumberFormat {
            get {
                return this.m_NumberFormat;
            }
            set {
                this.m_NumberFormat = value;
            }
        }

        [DBSerializableField(Description = "The default transport cost intra location.", Nullable = false, FieldType = SqlDbType.Float)]
        public float DefaultCost {
            get {
                return this.m_DefaultCost;
            }
            set {
                this.m_DefaultCost = value;
            }
        }

        /// <summary>
        /// This and the two following totals have no setter and no DBSerializableField attribute.
        /// They stay 0 until FillMaxLines runs, and -1 there means no limit.
        /// </summary>
        public int MaxLines {
            get {
                return this.m_MaxLines;
            }
        }

        public int MaxOutLines {
            get {
                return this.m_MaxOutLines;
            }
        }

        public int MaxInLines {
            get {
                return this.m_MaxInLines;
            }
        }

        /// <summary>
        /// Counts only enabled resources whose LocationId equals this Id, so Id must be set unless
        /// the array is empty; an empty array yields 0 for all three totals. A negative MaxLines on
        /// any matching resource pins the total at -1 for good, because the &gt;= 0 guards stop
        /// later additions. For example, MaxLines of 4, -1 and 6 give 4, then -1, then stay -1.
        /// </summary>
        public void FillMaxLines(Resource[] resources) {
            int num1 = 0;
            int num2 = 0;
            int num3 = 0;
            for (int index = 0; index < resources.Length; ++index) {
                if (resources[index].Enabled && this.m_Id.Equals(resources[index].LocationId)) {
                    if (resources[index].MaxLines < 0)
                        num1 = -1;
                    else if (num1 >= 0)
                        num1 += resources[index].MaxLines;
                    // Each outgoing count is capped at that resource's MaxLines when that limit is
                    // non-negative. MaxLines 10 with MaxOutLines 15 adds 10, while MaxLines -1
                    // with MaxOutLines 5 adds 5.
                    if (resources[index].MaxOutLines < 0)
                        num2 = -1;
                    else if (resources[index].MaxOutLines > resources[index].MaxLines && resources[index].MaxLines >= 0) {
                        if (num2 >= 0)
                            num2 += resources[index].MaxLines;
                    }
                    else if (num2 >= 0)
                        num2 += resources[index].MaxOutLines;
                    // Incoming lines follow the same capping and -1 rules as outgoing lines.
                    if (resources[index].MaxInLines < 0)
                        num3 = -1;
                    else if (resources[index].MaxInLines > resources[index].MaxLines && resources[index].MaxLines >= 0) {
                        if (num3 >= 0)
                            num3 += resources[index].MaxLines;
                    }
                    else if (num3 >= 0)
                        num3 += resources[index].MaxInLines;
                }
            }
            // All three totals are replaced together, so a second call discards earlier results
            // rather than adding to them.
            this.m_MaxLines = num1;
            this.m_MaxOutLines = num2;
            this.m_MaxInLines = num3;
        }

        /// <summary>
        /// Equality and hashing are left entirely to AdminObject.
        /// </summary>
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// A fixed literal, so it must be edited by hand if the class or namespace is renamed.
        /// </summary>
        protected override string FullTypeName {
            get {
                return "ZalriRex.Admin.Location";
            }
        }
    }


    /// <summary>
    /// Defines transport cost between locations
    /// </summary>
    [Serializable]
    [DBSerializable(Description="Defines transport costs between locations...", TableName="LocationCosts")]
    public class LocationCost : AdminObject
    {

        string  m_SourceLocation;
        string  m_DestinationLocation;
        float     m_Cost;
        /// <summary>
        /// These two descriptions have no DBSerializableField attribute and stay null until
        /// FillDescriptions finds a matching location.
        /// </summary>
        string  m_SourceLocationDescription;
        string  m_DestinationLocationDescription;
        
        public LocationCost()
        { }

        public LocationCost(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base ( info, context )
        {}
 		
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = SqlDbType.Char, Description="The source location identifier.")]
        public string SourceLocation
        {
            get { return m_SourceLocation; }
            set { m_SourceLocation = value; }
        }

        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = SqlDbType.Char, Description="The destination location identifier.")]
        public string DestinationLocation
        {
            get { return m_DestinationLocation; }
            set { m_DestinationLocation = value; }
        }

        [DBSerializableField(Description="The transport cost bewteen Source and Destination.", Nullable = false, FieldType = SqlDbType.Float)]
        public float Cost
        {
            get { return m_Cost; }
            set { m_Cost = value; }
        }

        public string SourceLocationDescription
        {
            get { return m_SourceLocationDescription; }
        }

        public string DestinationLocationDescription
        {
            get { return m_DestinationLocationDescription; }
        }

        /// <summary>
        /// Both descriptions are cleared first, so an id with no match ends as null rather than
        /// keeping an old value.
        /// </summary>
        internal void FillDescriptions(Location[] locations) {
            m_SourceLocationDescription = null;
            m_DestinationLocationDescription = null;
            // Stops early once both descriptions are non-null. If a matched location has a null
            // Description, the scan keeps going.
            for (int x = 0; x < locations.Length && (m_SourceLocationDescription == null || m_DestinationLocationDescription == null); x++) {
                // Because of the else, a location matching the source id is never checked against
                // the destination. When source and destination are the same id, only the source
                // description is filled.
                if (locations[x].Id.Equals(m_SourceLocation))
                    m_SourceLocationDescription = locations[x].Description;
                else
                    if (locations[x].Id.Equals(m_DestinationLocation))
                        m_DestinationLocationDescription = locations[x].Description;
            }
        }

        public override bool Equals(object obj)
		{
			return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Fixed name string used by AdminObject, kept in step with this class's namespace and
        /// name.
        /// </summary>
        protected override string FullTypeName
        {
            get { return "ZalriRex.Admin.LocationCost"; }
        }
    }
}
