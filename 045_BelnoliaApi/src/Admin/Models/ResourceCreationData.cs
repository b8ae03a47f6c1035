using Belnolia.Api.Models;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents resource's creation data
    /// </summary>
    [Serializable]
    [DataContract]
    [TrackModifiedProperties(true)]
    [Description("Represents resource's creation data")]
    public class ResourceCreationData
    {
        /// <summary>
        /// Resource's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Resource's description")]
        public string Description { get; set; }

        /// <summary>
        /// Resource's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Resource's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Indicates the resource's cost
        /// </summary>
        [DataMember(Order = 16, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(0f)]
        [Description("Indicates the resource's cost")]
        public float? Cost { get; set; }

        /// <summary>
        /// Resource's base uri
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Resource's base uri")]
        public string BaseUri { get; set; }

        /// <summary>
        /// Resource's user agent
        /// </summary>
        [DataMember(Order = 18, IsRequired = false)]
        [Description("Resource's user agent")]
        public string UserAgent { get; set; }

        /// <summary>
        /// Resource's hold music player uri
        /// </summary>
        [DataMember(Order = 19, IsRequired = false)]
        [Description("Resource's hold music player uri")]
        public string HoldMusicPlayer { get; set; }

        /// <summary>
        /// Resource's ringer uri
        /// </summary>
        [DataMember(Order = 20, IsRequired = false)]
        [Description("Resource's ringer uri")]
        public string Ringer { get; set; }

        /// <summary>
        /// Resource's announcer uri
        /// </summary>
        [DataMember(Order = 21, IsRequired = false)]
        [Description("Resource's announcer uri")]
        public string Announcer { get; set; }

        /// <summary>
        /// Resource's queue loop player uri
        /// </summary>
        [DataMember(Order = 22, IsRequired = false)]
        [Description("Resource's queue loop player uri")]
        public string QueueLoopPlayer { get; set; }

        /// <summary>
        /// Resource's outbound gateway uri
        /// </summary>
        [DataMember(Order = 23, IsRequired = false)]
        [Description("Resource's outbound gateway uri")]
        public string OutboundGateway { get; set; }

        /// <summary>
        /// Resource's extension gateway uri
        /// </summary>
        [DataMember(Order = 24, IsRequired = false)]
        [Description("Resource's extension gateway uri")]
        public string ExtensionsGateway { get; set; }

        /// <summary>
        /// Resource's AMD uri
        /// </summary>
        [DataMember(Order = 25, IsRequired = false)]
        [Description("Resource's AMD uri")]
        public string AnsweringMachineDetector { get; set; }

        /// <summary>
        /// Resource's conference bridge uri
        /// </summary>
        [DataMember(Order = 26, IsRequired = false)]
        [Description("Resource's conference bridge uri")]
        public string ConferenceBridge { get; set; }

        /// <summary>
        /// Resource's IVR player uri
        /// </summary>
        [DataMember(Order = 27, IsRequired = false)]
        [Description("Resource's IVR player uri")]
        public string IvrPlayer { get; set; }

        /// <summary>
        /// Resource's monitoring uri
        /// </summary>
        [DataMember(Order = 28, IsRequired = false)]
        [Description("Resource's monitoring uri")]
        public string Monitoring { get; set; }

        /// <summary>
        /// Resource's recorder uri
        /// </summary>
        [DataMember(Order = 29, IsRequired = false)]
        [Description("Resource's recorder uri")]
        public string Recorder { get; set; }

        /// <summary>
        /// Resource's recording player agent
        /// </summary>
        [DataMember(Order = 30, IsRequired = false)]
        [Description("Resource's recording player agent")]
        public string RecordingPlayer { get; set; }

        /// <summary>
        /// Resource's SSH settings
        /// </summary>
        [DataMember(Order = 31, IsRequired = false)]
        [Description("Resource's SSH settings")]
        public string SSHSettings { get; set; }

        /// <summary>
        /// Resource's associated location
        /// </summary>
        [DataMember(Order = 32, IsRequired = false, EmitDefaultValue = true)]
        [IdentifierDefaultValue("defaultlocation+++++++++++++++++")]
        [Description("Resource's associated location")]
        public Identifier? Location { get; set; }

        /// <summary>
        /// Resource's enabled state
        /// </summary>
        [DataMember(Order = 33, IsRequired = false, EmitDefaultValue =true)]
        [DefaultValue(true)]
        [Description("Resource's enabled state")]
        public bool? Enabled { get; set; }

        /// <summary>
        /// Resource's maximum number of lines
        /// </summary>
        [DataMember(Order = 34, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(-1)]
        [Description("Resource's maximum number of lines")]
        public int? MaxLines { get; set; }

        /// <summary>
        /// Resource's maximum number of outbound lines
        /// </summary>
        [DataMember(Order = 35, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(-1)]
        [Description("Resource's maximum number of outbound lines")]
        public int? MaxOutLines { get; set; }

        /// <summary>
        /// Resource's maximum number of inbound lines
        /// </summary>
        [DataMember(Order = 36, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(-1)]
        [Description("Resource's maximum number of inbound lines")]
        public int? MaxInLines { get; set; }
    }
}
