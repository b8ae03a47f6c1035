using System;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Data for carrier's creation 
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents carrier's creation data")]
    [TrackModifiedProperties(true)]
    public class CarrierCreationData
    {
        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("Carrier's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional. If not specified, the default group is used
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 15, IsRequired = false)]
        [Description("Carrier's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = false)]
        [Description("Carrier's dialing prefix")]
        public string Prefix { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = false)]
        [Description("Carrier's code")]
        public string Code { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 18, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(0)]
        [Description("Carrier's dialing delay")]
        public int? DialingDelay { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 19, IsRequired = false)]
        [Description("Carrier's defult originator")]
        public string DefaultOriginator { get; set; }
        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 20, IsRequired = false)]
        [Description("Carrier's plugin settings")]
        public string RawPluginSettings { get; set; }
    }

    /// <summary>
    /// Represents a carrier
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents a carrier")]
    public class Carrier : IAdministeredObject
    {
        /// <summary>
        /// The carrier's identifier
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 0, IsRequired = true)]
        [Description("The carrier's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The carrier's state
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 1, IsRequired = true)]
        [Description("The carrier's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The carrier's timestamp
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 2, IsRequired = true)]
        [Description("The carrier's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("Carrier's description")]
        public string Description { get; set; }


        /// <summary>
        /// Optional. If not specified, the default group is used
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 15, IsRequired = true)]
        [Description("Carrier's administration group")]
        public string GroupKey { get; set; }


        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = true)]
        [Description("Carrier's dialing prefix")]
        public string Prefix { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = true)]
        [Description("Carrier's code")]
        public string Code { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 18, IsRequired = true)]
        [Description("Carrier's dialing delay")]
        public int DialingDelay { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 19, IsRequired = true)]
        [Description("Carrier's defult originator")]
        public string DefaultOriginator { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 20, IsRequired = true)]
        [Description("Carrier's plugin settings")]
        public string RawPluginSettings { get; set; }

        /// <summary>
        /// The carrier's creator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 200, IsRequired = true)]
        [Description("The carrier's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The carrier's creation time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 201, IsRequired = true)]
        [Description("The carrier's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The carrier's last modificator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 202, IsRequired = true)]
        [Description("The carrier's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The carrier's last modification time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 203, IsRequired = true)]
        [Description("The carrier's last modification time")]
        public DateTime Modified { get; set; }
    }

}
