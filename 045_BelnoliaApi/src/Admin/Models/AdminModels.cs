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
        [DataMember(Order = 93, IsRequired = false), Description("Data of an external system")]
        public string ExternalData { get; set; }
        [DataMember(Order = 94, IsRequired = false), Description("The short code")]
        public string ShortCode { get; set; }
        [DataMember(Order = 95, IsRequired = false), Description("The generic text")]
        public string GenericTextContent { get; set; }
        [DataMember(Order = 96, IsRequired = false), Description("The asynchronous text")]
        public string AsynchronousTextContent { get; set; }
        [DataMember(Order = 97, IsRequired = false), Description("The synchronous text")]
        public string SynchronousTextContent { get; set; }
        [DataMember(Order = 98, IsRequired = false), Description("The language")]
        public Identifier? Language { get; set; }
        [DataMember(Order = 99, IsRequired = false), Description("The parent prompt")]
        public Identifier? Parent { get; set; }
    }

    [Serializable, DataContract, Description("Represents prompt's creation data")]
    [TrackModifiedProperties(true)]
    public class PromptCreationData
    {
        [DataMember(Order = 12, IsRequired = true), Description("Prompt's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = false), Description("Prompt's administration group")]
        public string GroupKey { get; set; }
        [DataMember(Order = 100, IsRequired = false), Description("Data of an external system")]
        public string ExternalData { get; set; }
        [DataMember(Order = 101, IsRequired = false), Description("The short code")]
        public string ShortCode { get; set; }
        [DataMember(Order = 102, IsRequired = false), Description("The generic text")]
        public string GenericTextContent { get; set; }
        [DataMember(Order = 103, IsRequired = false), Description("The asynchronous text")]
        public string AsynchronousTextContent { get; set; }
        [DataMember(Order = 104, IsRequired = false), Description("The synchronous text")]
        public string SynchronousTextContent { get; set; }
        [DataMember(Order = 105, IsRequired = false), Description("The language")]
        public Identifier? Language { get; set; }
        [DataMember(Order = 106, IsRequired = false), Description("The parent prompt")]
        public Identifier? Parent { get; set; }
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
        [DataMember(Order = 86, IsRequired = false), Description("Data of an external system")]
        public string ExternalData { get; set; }
        [DataMember(Order = 87, IsRequired = false), Description("The short code")]
        public string ShortCode { get; set; }
        [DataMember(Order = 88, IsRequired = false), Description("The generic text")]
        public string GenericTextContent { get; set; }
        [DataMember(Order = 89, IsRequired = false), Description("The asynchronous text")]
        public string AsynchronousTextContent { get; set; }
        [DataMember(Order = 90, IsRequired = false), Description("The synchronous text")]
        public string SynchronousTextContent { get; set; }
        [DataMember(Order = 91, IsRequired = false), Description("The language")]
        public LanguageSummary Language { get; set; }
        [DataMember(Order = 92, IsRequired = false), Description("The parent prompt")]
        public PromptSummary Parent { get; set; }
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
        [DataMember(Order = 56, IsRequired = false), Description("The value stored with the qualification")]
        public string CustomValue { get; set; }
        [DataMember(Order = 57, IsRequired = false), Description("Data of an external system")]
        public string ExternalData { get; set; }
        [DataMember(Order = 58, IsRequired = false), Description("The address book settings")]
        public AddressBookSettingsData AddressBookSettings { get; set; }
        [DataMember(Order = 59, IsRequired = false), Description("The post wrapup settings")]
        public PostWrapupSettingsData PostWrapupSettings { get; set; }
        [DataMember(Order = 60, IsRequired = false), Description("What follows the qualification")]
        public QualificationActionSettingsData ActionSettings { get; set; }
        [DataMember(Order = 61, IsRequired = false), Description("Whether recordings are kept")]
        public RecordingPersistenceSettingsData RecordingPersistenceSettings { get; set; }
        [DataMember(Order = 62, IsRequired = false), Description("Indicates if the qualification is argued")]
        public bool? Argued { get; set; }
        [DataMember(Order = 63, IsRequired = false), Description("The display order")]
        public int? DisplayOrder { get; set; }
        [DataMember(Order = 64, IsRequired = false), Description("Indicates if the qualification is exported")]
        public bool? Exportable { get; set; }
        [DataMember(Order = 65, IsRequired = false), Description("Indicates if the call is hung up")]
        public bool? HangupCall { get; set; }
        [DataMember(Order = 66, IsRequired = false), Description("Indicates if the maximum of dial attempts is ignored")]
        public bool? IgnoreMaximumDialAttempts { get; set; }
        [DataMember(Order = 67, IsRequired = false), Description("The parent qualification")]
        public Identifier? Parent { get; set; }
        [DataMember(Order = 68, IsRequired = false), Description("The positive value")]
        public int? Positive { get; set; }
        [DataMember(Order = 69, IsRequired = false), Description("Indicates if the positive value may be changed")]
        public bool? PositiveUpdatable { get; set; }
        [DataMember(Order = 70, IsRequired = false), Description("The workflow run after the qualification")]
        public Identifier? Workflow { get; set; }
    }

    [Serializable, DataContract, Description("Represents qualification's creation data")]
    [TrackModifiedProperties(true)]
    public class QualificationCreationData
    {
        [DataMember(Order = 12, IsRequired = true), Description("Qualification's description")]
        public string Description { get; set; }
        [DataMember(Order = 15, IsRequired = false), Description("Qualification's administration group")]
        public string GroupKey { get; set; }
        [DataMember(Order = 71, IsRequired = false), Description("The value stored with the qualification")]
        public string CustomValue { get; set; }
        [DataMember(Order = 72, IsRequired = false), Description("Data of an external system")]
        public string ExternalData { get; set; }
        [DataMember(Order = 73, IsRequired = false), Description("The address book settings")]
        public AddressBookSettingsCreationData AddressBookSettings { get; set; }
        [DataMember(Order = 74, IsRequired = false), Description("The post wrapup settings")]
        public PostWrapupSettingsCreationData PostWrapupSettings { get; set; }
        [DataMember(Order = 75, IsRequired = false), Description("What follows the qualification")]
        public QualificationActionSettingsCreationData ActionSettings { get; set; }
        [DataMember(Order = 76, IsRequired = false), Description("Whether recordings are kept")]
        public RecordingPersistenceSettingsCreationData RecordingPersistenceSettings { get; set; }
        [DataMember(Order = 77, IsRequired = false), Description("Indicates if the qualification is argued")]
        public bool? Argued { get; set; }
        [DataMember(Order = 78, IsRequired = false), Description("The display order")]
        public int? DisplayOrder { get; set; }
        [DataMember(Order = 79, IsRequired = false), Description("Indicates if the qualification is exported")]
        public bool? Exportable { get; set; }
        [DataMember(Order = 80, IsRequired = false), Description("Indicates if the call is hung up")]
        public bool? HangupCall { get; set; }
        [DataMember(Order = 81, IsRequired = false), Description("Indicates if the maximum of dial attempts is ignored")]
        public bool? IgnoreMaximumDialAttempts { get; set; }
        [DataMember(Order = 82, IsRequired = false), Description("The parent qualification")]
        public Identifier? Parent { get; set; }
        [DataMember(Order = 83, IsRequired = false), Description("The positive value")]
        public int? Positive { get; set; }
        [DataMember(Order = 84, IsRequired = false), Description("Indicates if the positive value may be changed")]
        public bool? PositiveUpdatable { get; set; }
        [DataMember(Order = 85, IsRequired = false), Description("The workflow run after the qualification")]
        public Identifier? Workflow { get; set; }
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
        [DataMember(Order = 41, IsRequired = false), Description("The value stored with the qualification")]
        public string CustomValue { get; set; }
        [DataMember(Order = 42, IsRequired = false), Description("Data of an external system")]
        public string ExternalData { get; set; }
        [DataMember(Order = 43, IsRequired = false), Description("The address book settings")]
        public AddressBookSettings AddressBookSettings { get; set; }
        [DataMember(Order = 44, IsRequired = false), Description("The post wrapup settings")]
        public PostWrapupSettings PostWrapupSettings { get; set; }
        [DataMember(Order = 45, IsRequired = false), Description("What follows the qualification")]
        public QualificationActionSettings ActionSettings { get; set; }
        [DataMember(Order = 46, IsRequired = false), Description("Whether recordings are kept")]
        public RecordingPersistenceSettings RecordingPersistenceSettings { get; set; }
        [DataMember(Order = 47, IsRequired = false), Description("Indicates if the qualification is argued")]
        public bool Argued { get; set; }
        [DataMember(Order = 48, IsRequired = false), Description("The display order")]
        public int DisplayOrder { get; set; }
        [DataMember(Order = 49, IsRequired = false), Description("Indicates if the qualification is exported")]
        public bool Exportable { get; set; }
        [DataMember(Order = 50, IsRequired = false), Description("Indicates if the call is hung up")]
        public bool HangupCall { get; set; }
        [DataMember(Order = 51, IsRequired = false), Description("Indicates if the maximum of dial attempts is ignored")]
        public bool IgnoreMaximumDialAttempts { get; set; }
        [DataMember(Order = 52, IsRequired = false), Description("The parent qualification")]
        public QualificationSummary Parent { get; set; }
        [DataMember(Order = 53, IsRequired = false), Description("The positive value")]
        public int Positive { get; set; }
        [DataMember(Order = 54, IsRequired = false), Description("Indicates if the positive value may be changed")]
        public bool PositiveUpdatable { get; set; }
        [DataMember(Order = 55, IsRequired = false), Description("The workflow run after the qualification")]
        public WorkflowSummary Workflow { get; set; }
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
        [DataMember(Order = 107, IsRequired = false), Description("The cost")]
        public float Cost { get; set; }
        [DataMember(Order = 108, IsRequired = false), Description("The base address")]
        public string BaseUri { get; set; }
        [DataMember(Order = 109, IsRequired = false), Description("The user agent")]
        public string UserAgent { get; set; }
        [DataMember(Order = 110, IsRequired = false), Description("The hold music player")]
        public string HoldMusicPlayer { get; set; }
        [DataMember(Order = 111, IsRequired = false), Description("The ringer")]
        public string Ringer { get; set; }
        [DataMember(Order = 112, IsRequired = false), Description("The announcer")]
        public string Announcer { get; set; }
        [DataMember(Order = 113, IsRequired = false), Description("The queue loop player")]
        public string QueueLoopPlayer { get; set; }
        [DataMember(Order = 114, IsRequired = false), Description("The outbound gateway")]
        public string OutboundGateway { get; set; }
        [DataMember(Order = 115, IsRequired = false), Description("The extensions gateway")]
        public string ExtensionsGateway { get; set; }
        [DataMember(Order = 116, IsRequired = false), Description("The answering machine detector")]
        public string AnsweringMachineDetector { get; set; }
        [DataMember(Order = 117, IsRequired = false), Description("The conference bridge")]
        public string ConferenceBridge { get; set; }
        [DataMember(Order = 118, IsRequired = false), Description("The IVR player")]
        public string IvrPlayer { get; set; }
        [DataMember(Order = 119, IsRequired = false), Description("The monitoring")]
        public string Monitoring { get; set; }
        [DataMember(Order = 120, IsRequired = false), Description("The recorder")]
        public string Recorder { get; set; }
        [DataMember(Order = 121, IsRequired = false), Description("The recording player")]
        public string RecordingPlayer { get; set; }
        [DataMember(Order = 122, IsRequired = false), Description("The SSH settings")]
        public string SSHSettings { get; set; }
        [DataMember(Order = 123, IsRequired = false), Description("The location")]
        public LocationSummary Location { get; set; }
        [DataMember(Order = 124, IsRequired = false), Description("Indicates if the resource is enabled")]
        public bool Enabled { get; set; }
        [DataMember(Order = 125, IsRequired = false), Description("The maximum of lines")]
        public int MaxLines { get; set; }
        [DataMember(Order = 126, IsRequired = false), Description("The maximum of outbound lines")]
        public int MaxOutLines { get; set; }
        [DataMember(Order = 127, IsRequired = false), Description("The maximum of inbound lines")]
        public int MaxInLines { get; set; }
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
        [DataMember(Order = 128, IsRequired = false), Description("The cost at the source")]
        public float? SourceCost { get; set; }
        [DataMember(Order = 129, IsRequired = false), Description("The cost at the destination")]
        public float? DestinationCost { get; set; }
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
        [DataMember(Order = 130, IsRequired = false), Description("The cost at the source")]
        public float SourceCost { get; set; }
        [DataMember(Order = 131, IsRequired = false), Description("The cost at the destination")]
        public float DestinationCost { get; set; }
    }
}
