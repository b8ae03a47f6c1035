using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents PlanningSpecialDay data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents PlanningSpecialDay data's updatable data")]
    [TrackModifiedProperties(true)]
    public class PlanningSpecialDayData
    {
        /// <summary>
        /// PlanningSpecialDay's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("PlanningSpecialDay's description")]
        public string Description { get; set; }

        /// <summary>
        /// PlanningSpecialDay's day of month (0 means every day)
        /// </summary>
        [DataMember(Order = 14, IsRequired = false)]
        [Description("PlanningSpecialDay's day of month (0 means every day)")]
        public int? Day { get; set; }

        /// <summary>
        /// PlanningSpecialDay's month of year (0 means every month)
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("PlanningSpecialDay's month of year (0 means every month)")]
        public int? Month { get; set; }

        /// <summary>
        /// PlanningSpecialDay's year (0 means every year)
        /// </summary>
        [DataMember(Order = 16, IsRequired = false)]
        [Description("PlanningSpecialDay's year (0 means every year)")]
        public int? Year { get; set; }

        /// <summary>
        /// Indicates if the time span is closed
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Indicates if the time span is closed")]
        public bool? Closed { get; set; }

        /// <summary>
        /// PlanningSpecialDay's open begin range (number of minutes since begining of week). This is only meaningful when Closed is false.
        /// </summary>
        [DataMember(Order = 18, IsRequired = false)]
        [Description("PlanningSpecialDay's open begin range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        public int? OpenBegin { get; set; }

        /// <summary>
        /// PlanningSpecialDay's open end range (number of minutes since begining of week). This is only meaningful when Closed is false.
        /// </summary>
        [DataMember(Order = 19, IsRequired = false)]
        [Description("PlanningSpecialDay's open end range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        public int? OpenEnd { get; set; }
    }

    /// <summary>
    /// Represents PlanningSpecialDay's creation data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents PlanningSpecialDay's creation data")]
    [TrackModifiedProperties(true)]
    public class PlanningSpecialDayCreationData
    {
        /// <summary>
        /// PlanningSpecialDay's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("PlanningSpecialDay's description")]
        public string Description { get; set; }

        /// <summary>
        /// PlanningSpecialDay's day of month (0 means every day)
        /// </summary>
        [DataMember(Order = 14, IsRequired = false, EmitDefaultValue = true)]
        [Description("PlanningSpecialDay's day of month (0 means every day)")]
        [DefaultValue(0)]
        public int? Day { get; set; }

        /// <summary>
        /// PlanningSpecialDay's month of year (0 means every month)
        /// </summary>
        [DataMember(Order = 15, IsRequired = false, EmitDefaultValue = true)]
        [Description("PlanningSpecialDay's month of year (0 means every month)")]
        [DefaultValue(0)]
        public int? Month { get; set; }

        /// <summary>
        /// PlanningSpecialDay's year (0 means every year)
        /// </summary>
        [DataMember(Order = 16, IsRequired = false, EmitDefaultValue = true)]
        [Description("PlanningSpecialDay's year (0 means every year)")]
        [DefaultValue(0)]
        public int? Year { get; set; }

        /// <summary>
        /// Indicates if the time span is closed
        /// </summary>
        [DataMember(Order = 17, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if the time span is closed")]
        [DefaultValue(true)]
        public bool? Closed { get; set; }

        /// <summary>
        /// PlanningSpecialDay's open begin range (number of minutes since begining of week). This is only meaningful when Closed is false.
        /// </summary>
        [DataMember(Order = 18, IsRequired = false, EmitDefaultValue = true)]
        [Description("PlanningSpecialDay's open begin range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        [DefaultValue(0)]
        public int? OpenBegin { get; set; }

        /// <summary>
        /// PlanningSpecialDay's open end range (number of minutes since begining of week). This is only meaningful when Closed is false.
        /// </summary>
        [DataMember(Order = 19, IsRequired = false, EmitDefaultValue = true)]
        [Description("PlanningSpecialDay's open end range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        [DefaultValue(0)]
        public int? OpenEnd { get; set; }
    }

    /// <summary>
    /// Represents a PlanningSpecialDay
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a PlanningSpecialDay")]
    public class PlanningSpecialDay : IAdministeredObject
    {
        /// <summary>
        /// The PlanningSpecialDay's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The PlanningSpecialDay's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The PlanningSpecialDay's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The PlanningSpecialDay's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The PlanningSpecialDay's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The PlanningSpecialDay's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// PlanningSpecialDay's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("PlanningSpecialDay's description")]
        public string Description { get; set; }

        /// <summary>
        /// Related planning
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Related planning")]
        public PlanningSummary Planning { get; set; }

        /// <summary>
        /// PlanningSpecialDay's day of month (0 means every day)
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("PlanningSpecialDay's day of month (0 means every day)")]
        public int Day { get; set; }

        /// <summary>
        /// PlanningSpecialDay's month of year (0 means every month)
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("PlanningSpecialDay's month of year (0 means every month)")]
        public int Month { get; set; }

        /// <summary>
        /// PlanningSpecialDay's year (0 means every year)
        /// </summary>
        [DataMember(Order = 16, IsRequired = true)]
        [Description("PlanningSpecialDay's year (0 means every year)")]
        public int Year { get; set; }

        /// <summary>
        /// Indicates if the time span is closed
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("Indicates if the time span is closed")]
        public bool Closed { get; set; }

        /// <summary>
        /// PlanningSpecialDay's open begin range (number of minutes since begining of week). This is only meaningful when Closed is false.
        /// </summary>
        [DataMember(Order = 18, IsRequired = true)]
        [Description("PlanningSpecialDay's open begin range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        public int OpenBegin { get; set; }

        /// <summary>
        /// PlanningSpecialDay's open end range (number of minutes since begining of week). This is only meaningful when Closed is false.
        /// </summary>
        [DataMember(Order = 19, IsRequired = true)]
        [Description("PlanningSpecialDay's open end range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        public int OpenEnd { get; set; }

        /// <summary>
        /// The PlanningSpecialDay's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The PlanningSpecialDay's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The PlanningSpecialDay's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The PlanningSpecialDay's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The PlanningSpecialDay's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The PlanningSpecialDay's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The PlanningSpecialDay's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The PlanningSpecialDay's last modification time")]
        public DateTime Modified { get; set; }
    }
}
