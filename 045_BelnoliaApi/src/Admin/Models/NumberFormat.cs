namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    /// <summary>
    /// Represents a number format summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a number format summary")]
    public class NumberFormatSummary : Summary
    {
    }

    /// <summary>
    /// Represents a number format
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a number format")]
    public class NumberFormat : IAdministeredObject
    {
        #region Data members

        /// <summary>
        /// The number format's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The number format's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The number format's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The number format's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The number format's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The number format's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// NumberFormat's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("NumberFormat's description")]
        public string Description { get; set; }

        /// <summary>
        /// The number format's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The number format's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The number format's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The number format's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The number format's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The number format's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The number format's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The number format's last modification time")]
        public DateTime Modified { get; set; }

        #endregion // Data members
    }
}
