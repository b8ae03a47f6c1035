using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a processor
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a processor")]
    public class Processor : IAdministeredObject
    {
        /// <summary>
        /// The processor's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The processor's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The processor's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The processor's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The processor's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The processor's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Processor's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Processor's description")]
        public string Description { get; set; }

        /// <summary>
        /// Processor's administration group
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Processor's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Processor's media type
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("Processor's media type")]
        public MediaType MediaType { get; set; }

        /// <summary>
        /// Processor's resource
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("Processor's resource")]
        public string Resource { get; set; }

        /// <summary>
        /// Processor's editor type
        /// </summary>
        [DataMember(Order = 16, IsRequired = true)]
        [Description("Processor's editor type")]
        public string Editor { get; set; }

        /// <summary>
        /// Processor's resource
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("Processor's resource")]
        public string EditorParams { get; set; }

        /// <summary>
        /// The processor's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The processor's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The processor's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The processor's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The processor's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The processor's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The processor's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The processor's last modification time")]
        public DateTime Modified { get; set; }
    }
}
