using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Post wrapup options an agent may use (PostWrapupSettings); the flags of the admin configuration's
    /// PostWrapupOption without None, as the restricted forms of this namespace leave it out.
    /// </summary>
    [Flags]
    [Description("Post wrapup options")]
    public enum PostWrapupOptionRestricted
    {
        Ready = 1 << 0,
        WrapupTimeSet = 1 << 1,
        WrapupTimeIncrement = 1 << 2,
        WrapupTimeDecrement = 1 << 3,
        AutoReadySet = 1 << 4,
        AutoReadyIncrement = 1 << 5,
        AutoReadyDecrement = 1 << 6,
        SupervisorWarning = 1 << 7,
        AgentWarning = 1 << 8,
        MaintainedWhenEmpty = 1 << 9,
        ForceTerminate = 1 << 10,
        ForceReady = 1 << 11,
    }

    /// <summary>
    /// What a plug-in offers; flags.
    /// </summary>
    [Flags]
    [Description("Plugin's general capabilities")]
    public enum PluginCapabilities
    {
        None = 0,
    }

    /// <summary>
    /// Outbound media a plug-in handles; flags.
    /// </summary>
    [Flags]
    [Description("Plugin's outbound capabilities")]
    public enum PluginOutboundCapabilities
    {
        None = 0,
    }

    /// <summary>
    /// Inbound media a plug-in handles; flags.
    /// </summary>
    [Flags]
    [Description("Plugin's inbound capabilities")]
    public enum PluginInboundCapabilities
    {
        None = 0,
    }

    /// <summary>
    /// Preview related settings of an outbound activity
    /// </summary>
    [DataContract, Serializable, Description("Represents preview settings")]
    public class PreviewSettings
    {
        /// <summary>
        /// Indicates if the agent may only dial the destinations of the contact's list
        /// </summary>
        [DataMember(Order = 1, IsRequired = true), Description("Indicates if the agent may only dial the destinations of the contact's list")]
        public bool DestinationRestrictedToList { get; set; }
    }

    /// <summary>
    /// Preview related settings of an outbound activity (update)
    /// </summary>
    [DataContract, Serializable, Description("Represents preview settings updatable data")]
    [TrackModifiedProperties(true)]
    public class PreviewSettingsData
    {
        [DataMember(Order = 1, IsRequired = false), Description("Indicates if the agent may only dial the destinations of the contact's list")]
        public bool? DestinationRestrictedToList { get; set; }
    }

    /// <summary>
    /// Preview related settings of an outbound activity (creation)
    /// </summary>
    [DataContract, Serializable, Description("Represents preview settings creation data")]
    [TrackModifiedProperties(true)]
    public class PreviewSettingsCreationData
    {
        [DataMember(Order = 1, IsRequired = false), Description("Indicates if the agent may only dial the destinations of the contact's list")]
        public bool DestinationRestrictedToList { get; set; }
    }

    [Serializable, DataContract, Description("Represents a prompt summary")]
    public class PromptSummary : Summary { }

    [Serializable, DataContract, Description("Represents prompt's updatable data")]
    [TrackModifiedProperties(true)]
    public class PromptData
    {
        [DataMember(Order = 12, IsRequired = false), Description("Prompt's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = false), Description("Prompt's administration group")]
        public string GroupKey { get; set; }
    }

    [Serializable, DataContract, Description("Represents prompt's creation data")]
    [TrackModifiedProperties(true)]
    public class PromptCreationData
    {
        [DataMember(Order = 12, IsRequired = true), Description("Prompt's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = false), Description("Prompt's administration group")]
        public string GroupKey { get; set; }
    }

    [Serializable, DataContract, Description("Represents a prompt")]
    public class Prompt : IAdministeredObject
    {
        [DataMember(Order = 0, IsRequired = true), Description("The prompt's identifier")]
        public string Id { get; set; }
        [DataMember(Order = 1, IsRequired = true), Description("The prompt's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order = 2, IsRequired = true), Description("The prompt's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order = 12, IsRequired = true), Description("Prompt's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = true), Description("Prompt's administration group")]
        public string GroupKey { get; set; }
    }

    [Serializable, DataContract, Description("Represents a qualification summary")]
    public class QualificationSummary : Summary { }

    [Serializable, DataContract, Description("Represents qualification's updatable data")]
    [TrackModifiedProperties(true)]
    public class QualificationData
    {
        [DataMember(Order = 12, IsRequired = false), Description("Qualification's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = false), Description("Qualification's administration group")]
        public string GroupKey { get; set; }
    }

    [Serializable, DataContract, Description("Represents qualification's creation data")]
    [TrackModifiedProperties(true)]
    public class QualificationCreationData
    {
        [DataMember(Order = 12, IsRequired = true), Description("Qualification's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = false), Description("Qualification's administration group")]
        public string GroupKey { get; set; }
    }

    [Serializable, DataContract, Description("Represents a qualification")]
    public class Qualification : IAdministeredObject
    {
        [DataMember(Order = 0, IsRequired = true), Description("The qualification's identifier")]
        public string Id { get; set; }
        [DataMember(Order = 1, IsRequired = true), Description("The qualification's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order = 2, IsRequired = true), Description("The qualification's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order = 12, IsRequired = true), Description("Qualification's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = true), Description("Qualification's administration group")]
        public string GroupKey { get; set; }
    }

    [Serializable, DataContract, Description("Represents a resource")]
    public class Resource : IAdministeredObject
    {
        [DataMember(Order = 0, IsRequired = true), Description("The resource's identifier")]
        public string Id { get; set; }
        [DataMember(Order = 1, IsRequired = true), Description("The resource's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order = 2, IsRequired = true), Description("The resource's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order = 12, IsRequired = true), Description("Resource's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = true), Description("Resource's administration group")]
        public string GroupKey { get; set; }
    }

    [Serializable, DataContract, Description("Represents a carrier resource summary")]
    public class CarrierResourceSummary : Summary { }

    /// <summary>
    /// The link of a resource to a carrier (the reverse of ResourceCarrier)
    /// </summary>
    [Serializable, DataContract, Description("Represents a carrier resource")]
    public class CarrierResource : IAdministeredObject
    {
        [DataMember(Order = 0, IsRequired = true), Description("The linked resource")]
        public ResourceSummary Resource { get; set; }
        [DataMember(Order = 1, IsRequired = true), Description("The link's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order = 2, IsRequired = true), Description("The link's timestamp")]
        public byte[] TimeStamp { get; set; }
    }

    [Serializable, DataContract, Description("Represents a transport cost summary")]
    public class TransportCostSummary : Summary { }

    [Serializable, DataContract, Description("Represents transport cost's updatable data")]
    [TrackModifiedProperties(true)]
    public class TransportCostData
    {
        [DataMember(Order = 12, IsRequired = false), Description("Cost between the two locations")]
        public float? Cost { get; set; }
    }

    /// <summary>
    /// The cost between a location and a related location
    /// </summary>
    [Serializable, DataContract, Description("Represents a transport cost")]
    public class TransportCost : IAdministeredObject
    {
        [DataMember(Order = 0, IsRequired = true), Description("The related location")]
        public LocationSummary RelatedLocation { get; set; }
        [DataMember(Order = 2, IsRequired = true), Description("The transport cost's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order = 12, IsRequired = true), Description("Cost between the two locations")]
        public float Cost { get; set; }
    }
}
