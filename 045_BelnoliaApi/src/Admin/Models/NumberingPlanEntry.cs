namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    /// <summary>
    /// Represents a nubering plan entry
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a nubering plan entry")]
    public class NumberingPlanEntry : IAdministeredObject
    {
        #region Data members

        /// <summary>
        /// The nubering plan entry's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The nubering plan entry's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The nubering plan entry's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The nubering plan entry's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The nubering plan entry's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The nubering plan entry's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// NumberingPlanEntry's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("NumberingPlanEntry's description")]
        public string Description { get; set; }

        /// <summary>
        /// NumberingPlanEntry's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("NumberingPlanEntry's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// NumberingPlanEntry's entry
        /// </summary>
        [DataMember(Order = 16, IsRequired = true)]
        [Description("NumberingPlanEntry's entry")]
        public string Entry { get; set; }

        /// <summary>
        /// NumberingPlanEntry's regexp flag
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("NumberingPlanEntry's regexp flag")]
        public bool RegExp { get; set; }

        /// <summary>
        /// NumberingPlanEntry's phone matching
        /// </summary>
        [DataMember(Order = 18, IsRequired = true)]
        [Description("NumberingPlanEntry's phone matching")]
        public string PhoneMatching { get; set; }

        /// <summary>
        /// NumberingPlanEntry's phone matching operator
        /// </summary>
        [DataMember(Order = 19, IsRequired = true)]
        [Description("NumberingPlanEntry's phone matching operator")]
        public MatchingOperator PhoneMatchingOperator { get; set; }

        /// <summary>
        /// NumberingPlanEntry's area matching
        /// </summary>
        [DataMember(Order = 20, IsRequired = true)]
        [Description("NumberingPlanEntry's area matching")]
        public string AreaMatching { get; set; }

        /// <summary>
        /// NumberingPlanEntry's area matching operator
        /// </summary>
        [DataMember(Order = 21, IsRequired = true)]
        [Description("NumberingPlanEntry's area matching operator")]
        public MatchingOperator AreaMatchingOperator { get; set; }

        /// <summary>
        /// The nubering plan entry's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The nubering plan entry's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The nubering plan entry's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The nubering plan entry's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The nubering plan entry's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The nubering plan entry's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The nubering plan entry's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The nubering plan entry's last modification time")]
        public DateTime Modified { get; set; }

        #endregion // Data members
    }
}
