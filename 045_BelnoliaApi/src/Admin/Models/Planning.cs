using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a planning summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a planning summary")]
    public class PlanningSummary : Summary
    { }

    /// <summary>
    /// Represents planning data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents planning data's updatable data")]
    [TrackModifiedProperties(true)]
    public class PlanningData
    {
        /// <summary>
        /// Planning's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("Planning's description")]
        public string Description { get; set; }

        /// <summary>
        /// Planning's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Planning's administration group")]
        public string GroupKey { get; set; }
    }

    /// <summary>
    /// Represents planning's creation data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents planning's creation data")]
    [TrackModifiedProperties(true)]
    public class PlanningCreationData
    {
        /// <summary>
        /// Planning's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Planning's description")]
        public string Description { get; set; }

        /// <summary>
        /// Planning's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Planning's administration group")]
        public string GroupKey { get; set; }
    }

    /// <summary>
    /// Represents a planning
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a planning")]
    public class Planning : IAdministeredObject
    {
        /// <summary>
        /// The planning's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The planning's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The planning's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The planning's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The planning's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The planning's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Planning's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Planning's description")]
        public string Description { get; set; }

        /// <summary>
        /// Planning's administration group
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Planning's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// The planning's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The planning's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The planning's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The planning's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The planning's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The planning's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The planning's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The planning's last modification time")]
        public DateTime Modified { get; set; }
    }
}
