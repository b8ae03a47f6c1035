using System;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a location resource summary
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class LocationResourceSummary : Summary
    {

    }


    /// <summary>
    /// Represents the link between a resource and a location
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents the link between a resource and a location")]
    public class LocationResource : IAdministeredObject
    {
        /// <summary>
        /// The related resource
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 1, IsRequired = true)]
        [Description("The related resource")]
        public ResourceSummary Resource { get; set; }

        /// <summary>
        /// The resource location's state
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 2, IsRequired = true)]
        [Description("The resource location's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The resource location's timestamp
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 4, IsRequired = true)]
        [Description("The resource location's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// The resource location's creator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 200, IsRequired = true)]
        [Description("The resource location's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The resource location's creation time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 201, IsRequired = true)]
        [Description("The resource location's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The resource location's last modificator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 202, IsRequired = true)]
        [Description("The resource location's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The resource location's last modification time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 203, IsRequired = true)]
        [Description("The resource location's last modification time")]
        public DateTime Modified { get; set; }
    }
}
