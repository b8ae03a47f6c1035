using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Belnolia.Api.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a location summary
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a location summary")]
    public class LocationSummary : Summary
    {
    }

    /// <summary>
    /// Represents location data's updatable data
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents location data's updatable data")]
    [TrackModifiedProperties(true)]
    public class LocationData 
    {
        /// <summary>
        /// Location's description
        /// </summary>
        [Description("Location's description")]
        [DataMember(IsRequired = false, Order = 12)]
        public string Description { get; set; }
        /// <summary>
        /// Location's administration group
        /// </summary>
        [Description("Location's administration group")]
        [DataMember(IsRequired = false, Order = 15)]
        public string GroupKey { get; set; }
        /// <summary>
        /// Location's number format
        /// </summary>
        [Description("Location's number format")]
        [DataMember(IsRequired = false, Order = 16)]
        public Nullable<Identifier> NumberFormat { get; set; }
        /// <summary>
        /// Indicates the location's cost
        /// </summary>
        [Description("Indicates the location's cost")]
        [DataMember(IsRequired = false, Order = 17)]
        public Nullable<float> Cost { get; set; }
    }

    /// <summary>
    /// Represents location's creation data
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents location's creation data")]
    [TrackModifiedProperties(true)]
    public class LocationCreationData 
    {
        /// <summary>
        /// Location's description
        /// </summary>
        [Description("Location's description")]
        [DataMember(IsRequired = true, Order = 12)]
        public string Description { get; set; }
        /// <summary>
        /// Location's administration group
        /// </summary>
        [Description("Location's administration group")]
        [DataMember(IsRequired = false, Order = 15)]
        public string GroupKey { get; set; }
        /// <summary>
        /// Location's number format
        /// </summary>
        [IdentifierDefaultValue("Neutral+++++++++++++++++++++++++")]
        [Description("Location's number format")]
        [DataMember(IsRequired = false, Order = 16, EmitDefaultValue = true)]
        public Nullable<Identifier> NumberFormat { get; set; }
        /// <summary>
        /// Indicates the location's cost
        /// </summary>
        [DefaultValue(0f)]
        [Description("Indicates the location's cost")]
        [DataMember(IsRequired = false, Order = 17, EmitDefaultValue = true)]
        public Nullable<float> Cost { get; set; }
    }

    /// <summary>
    /// Represents a location
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a location")]
    public class Location : IAdministeredObject
    {
        /// <summary>
        /// The location's identifier
        /// </summary>
        [Description("The location's identifier")]
        [DataMember(IsRequired = true, Order = 0)]
        public string Id { get; set; }
        /// <summary>
        /// The location's state
        /// </summary>
        [Description("The location's state")]
        [DataMember(IsRequired = true, Order = 1)]
        public AdminObjectState State { get; set; }
        /// <summary>
        /// The location's timestamp
        /// </summary>
        [Description("The location's timestamp")]
        [DataMember(IsRequired = true, Order = 2)]
        public byte[] TimeStamp { get; set; }
        /// <summary>
        /// Location's description
        /// </summary>
        [Description("Location's description")]
        [DataMember(IsRequired = true, Order = 12)]
        public string Description { get; set; }
        /// <summary>
        /// Location's administration group
        /// </summary>
        [Description("Location's administration group")]
        [DataMember(IsRequired = true, Order = 15)]
        public string GroupKey { get; set; }
        /// <summary>
        /// Location's number format
        /// </summary>
        [Description("Location's number format")]
        [DataMember(IsRequired = true, Order = 16)]
        public NumberFormatSummary NumberFormat { get; set; }
        /// <summary>
        /// Location's cost
        /// </summary>
        [Description("Location's cost")]
        [DataMember(IsRequired = true, Order = 17)]
        public float Cost { get; set; }
        /// <summary>
        /// The location's creator
        /// </summary>
        [Description("The location's creator")]
        [DataMember(IsRequired = true, Order = 200)]
        public UserSummary CreatedBy { get; set; }
        /// <summary>
        /// The location's creation time
        /// </summary>
        [Description("The location's creation time")]
        [DataMember(IsRequired = true, Order = 201)]
        public DateTime Created { get; set; }
        /// <summary>
        /// The location's last modificator
        /// </summary>
        [Description("The location's last modificator")]
        [DataMember(IsRequired = true, Order = 202)]
        public UserSummary ModifiedBy { get; set; }
        /// <summary>
        /// The location's last modification time
        /// </summary>
        [Description("The location's last modification time")]
        [DataMember(IsRequired = true, Order = 203)]
        public DateTime Modified { get; set; }
    }
}
