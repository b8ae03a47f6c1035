using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents processor's creation data
    /// </summary>
    [Serializable]
    [DataContract]
    [TrackModifiedProperties(true)]
    [Description("Represents processor's creation data")]
    public class ProcessorCreationData
    {
        /// <summary>
        /// Processor's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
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
        [DataMember(Order = 14, IsRequired = false, EmitDefaultValue = true)]
        [Description("Processor's media type")]
        [DefaultValue(Belnolia.Api.Admin.Models.MediaType.Voice)]
        public MediaType? MediaType { get; set; }

        /// <summary>
        /// Processor's resource
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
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
