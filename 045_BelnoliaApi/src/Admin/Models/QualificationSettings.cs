using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belnolia.Api.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// What follows a qualification: the action, the activity a contact moves to and the delay
    /// (005's Helpers map the creation and update forms onto it).
    /// </summary>
    [DataContract, Serializable, Description("Represents the action settings of a qualification")]
    public class QualificationActionSettings
    {
        [DataMember(Order = 1, IsRequired = true), Description("The action applied after the qualification")]
        public QualificationActionType Action { get; set; }
        [DataMember(Order = 2, IsRequired = false), Description("The activity the contact moves to")]
        public ActivitySummary NewActivity { get; set; }
        [DataMember(Order = 3, IsRequired = false), Description("The delay, in minutes, of a retry or callback")]
        public int Delay { get; set; }
    }

    [DataContract, Serializable, Description("Represents the action settings of a qualification (update)")]
    [TrackModifiedProperties(true)]
    public class QualificationActionSettingsData
    {
        [DataMember(Order = 1, IsRequired = false), Description("The action applied after the qualification")]
        public QualificationActionType? Action { get; set; }
        [DataMember(Order = 2, IsRequired = false), Description("The activity the contact moves to")]
        public Identifier? NewActivity { get; set; }
        [DataMember(Order = 3, IsRequired = false), Description("The delay, in minutes, of a retry or callback")]
        public int? Delay { get; set; }
    }

    [DataContract, Serializable, Description("Represents the action settings of a qualification (creation)")]
    public class QualificationActionSettingsCreationData
    {
        [DataMember(Order = 1, IsRequired = true), Description("The action applied after the qualification")]
        public QualificationActionType Action { get; set; }
        [DataMember(Order = 2, IsRequired = false), Description("The activity the contact moves to")]
        public Identifier? NewActivity { get; set; }
        [DataMember(Order = 3, IsRequired = false), Description("The delay, in minutes, of a retry or callback")]
        public int? Delay { get; set; }
    }

    /// <summary>
    /// Whether the recordings of contacts with a qualification are kept: the flag and the share kept.
    /// </summary>
    [DataContract, Serializable, Description("Represents the recording persistence settings of a qualification")]
    public class RecordingPersistenceSettings
    {
        [DataMember(Order = 1, IsRequired = true), Description("Indicates if the recordings are kept")]
        public bool FlagToKeep { get; set; }
        [DataMember(Order = 2, IsRequired = false), Description("The percentage of recordings kept")]
        public int Percentage { get; set; }
    }

    [DataContract, Serializable, Description("Represents the recording persistence settings of a qualification (update)")]
    [TrackModifiedProperties(true)]
    public class RecordingPersistenceSettingsData
    {
        [DataMember(Order = 1, IsRequired = false), Description("Indicates if the recordings are kept")]
        public bool? FlagToKeep { get; set; }
        [DataMember(Order = 2, IsRequired = false), Description("The percentage of recordings kept")]
        public int? Percentage { get; set; }
    }

    [DataContract, Serializable, Description("Represents the recording persistence settings of a qualification (creation)")]
    public class RecordingPersistenceSettingsCreationData
    {
        [DataMember(Order = 1, IsRequired = true), Description("Indicates if the recordings are kept")]
        public bool FlagToKeep { get; set; }
        [DataMember(Order = 2, IsRequired = false), Description("The percentage of recordings kept")]
        public int? Percentage { get; set; }
    }
}
