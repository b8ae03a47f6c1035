using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents processor data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [TrackModifiedProperties(true)]
    [Description("Represents processor data's updatable data")]
    public class ProcessorData
    {
        /// <summary>
        /// Processor's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("Processor's description")]
        public string Description { get; set; }

        /// <summary>
        /// Processor's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Processor's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Processor's media type
        /// </summary>
        [DataMember(Order = 14, IsRequired = false)]
        [Description("Processor's media type")]
        public MediaType? MediaType { get; set; }

        /// <summary>
        /// Processor's resource
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Processor's resource")]
        public string Resource { get; set; }

        /// <summary>
        /// Processor's editor type
        /// </summary>
        [DataMember(Order = 16, IsRequired = false)]
        [Description("Processor's editor type")]
        public string Editor { get; set; }

        /// <summary>
        /// Processor's resource
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Processor's resource")]
        public string EditorParams { get; set; }
    }
}
