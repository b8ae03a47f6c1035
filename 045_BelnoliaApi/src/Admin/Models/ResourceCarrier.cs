using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a carrier summary
    /// </summary>
    [Serializable]
    [DataContract]
    public class ResourceCarrierSummary : Summary
    {
    }

    /// <summary>
    /// Represents the link between a carrier and a resource
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents the link between a carrier and a resource")]
    public class ResourceCarrier : IAdministeredObject
    {
        /// <summary>
        /// The related carrier
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The related carrier")]
        public CarrierSummary Carrier { get; set; }

        /// <summary>
        /// The carrier resource's state
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The carrier resource's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The carrier resource's timestamp
        /// </summary>
        [DataMember(Order = 4, IsRequired = true)]
        [Description("The carrier resource's timestamp")]
        public byte[] TimeStamp { get; set; }
 
        /// <summary>
        /// The carrier resource's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The carrier resource's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The carrier resource's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The carrier resource's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The carrier resource's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The carrier resource's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The carrier resource's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The carrier resource's last modification time")]
        public DateTime Modified { get; set; }
    }
}
