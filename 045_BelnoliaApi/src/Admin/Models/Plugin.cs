namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;
    using System.Xml;

    /// <summary>
    /// Represents a plugin summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a plugin summary")]
    public class PluginSummary : Summary
    {
    }

    /// <summary>
    /// Represents a plugin
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a plugin")]
    public class Plugin : IAdministeredObject
    {
        #region Data members

        /// <summary>
        /// The Plugin's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The Plugin's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The Plugin's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The Plugin's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The Plugin's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The Plugin's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Plugin's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Plugin's description")]
        public string Description { get; set; }

        /// <summary>
        /// Plugin's administration group
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Plugin's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Plugin's general capabilities
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("Plugin's general capabilities")]
        public PluginCapabilities Capabilities { get; set; }

        /// <summary>
        /// Plugin's outbound capabilities
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("Plugin's outbound capabilities")]
        public PluginOutboundCapabilities OutboundCapabilities { get; set; }

        /// <summary>
        /// Plugin's inbound capabilities
        /// </summary>
        [DataMember(Order = 16, IsRequired = true)]
        [Description("Plugin's inbound capabilities")]
        public PluginInboundCapabilities InboundCapabilities { get; set; }

        /// <summary>
        /// Plugin's settings
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("Plugin's settings")]
        public string Settings { get; set; }

        /// <summary>
        /// Plugin's settings schema
        /// </summary>
        [DataMember(Order = 18, IsRequired = true)]
        [Description("Plugin's settings schema")]
        public XmlDocument SettingsSchema { get; set; }

        /// <summary>
        /// The Plugin's started state
        /// </summary>
        [DataMember(Order = 199, IsRequired = false)]
        [Description("The Plugin's started state")]
        public bool Started { get; set; }

        /// <summary>
        /// The Plugin's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The Plugin's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The Plugin's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The Plugin's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The Plugin's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The Plugin's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The Plugin's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The Plugin's last modification time")]
        public DateTime Modified { get; set; }

        #endregion // Data members
    }

    /// <summary>
    /// Represents plugin data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents plugin data's updatable data")]
    [TrackModifiedProperties(true)]
    public class PluginData
    {
        #region Data members

        /// <summary>
        /// Plugin's settings
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Plugin's settings")]
        public string Settings { get; set; }

        /// <summary>
        /// The Plugin's started state
        /// </summary>
        [DataMember(Order = 199, IsRequired = false)]
        [Description("The Plugin's started state")]
        public bool? Started { get; set; }

        #endregion // Data members
    }
}
