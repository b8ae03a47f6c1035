using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a PlanningTimeSpan summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a PlanningTimeSpan summary")]
    public class PlanningTimeSpanSummary : Summary
    { }

    /// <summary>
    /// Represents PlanningTimeSpan data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents PlanningTimeSpan data's updatable data")]
    [TrackModifiedProperties(true)]
    public class PlanningTimeSpanData
    {
        /// <summary>
        /// PlanningTimeSpan's begin (number of minutes since begining of week)
        /// </summary>
        [DataMember(Order = 14, IsRequired = false)]
        [Description("PlanningTimeSpan's begin (number of minutes since begining of week)")]
        public int? Begin { get; set; }

        /// <summary>
        /// PlanningTimeSpan's end (number of minutes since begining of week)
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("PlanningTimeSpan's end (number of minutes since begining of week)")]
        public bool? Closed { get; set; }
    }

    /// <summary>
    /// Represents PlanningTimeSpan's creation data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents PlanningTimeSpan's creation data")]
    [TrackModifiedProperties(true)]
    public class PlanningTimeSpanCreationData
    {
        /// <summary>
        /// PlanningTimeSpan's begin (number of minutes since begining of week)
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("PlanningTimeSpan's begin (number of minutes since begining of week)")]
        public int Begin { get; set; }

        /// <summary>
        /// Indicates if the time span is closed
        /// </summary>
        [DataMember(Order = 15, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if the time span is closed")]
        [DefaultValue(true)]
        public bool? Closed { get; set; }
    }

    /// <summary>
    /// Represents a PlanningTimeSpan
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a PlanningTimeSpan")]
    public class PlanningTimeSpan : IAdministeredObject
    {
        /// <summary>
        /// The PlanningTimeSpan's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The PlanningTimeSpan's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The PlanningTimeSpan's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The PlanningTimeSpan's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The PlanningTimeSpan's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The PlanningTimeSpan's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// PlanningTimeSpan's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("PlanningTimeSpan's description")]
        public string Description { get; set; }

        /// <summary>
        /// Related planning
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Related planning")]
        public PlanningSummary Planning { get; set; }

        /// <summary>
        /// PlanningTimeSpan's begin (number of minutes since begining of week)
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("PlanningTimeSpan's begin (number of minutes since begining of week)")]
        public int Begin { get; set; }

        /// <summary>
        /// Indicates if the time span is closed
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("Indicates if the time span is closed")]
        public bool Closed { get; set; }

        /// <summary>
        /// The PlanningTimeSpan's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The PlanningTimeSpan's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The PlanningTimeSpan's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The PlanningTimeSpan's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The PlanningTimeSpan's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The PlanningTimeSpan's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The PlanningTimeSpan's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The PlanningTimeSpan's last modification time")]
        public DateTime Modified { get; set; }
    }
}
