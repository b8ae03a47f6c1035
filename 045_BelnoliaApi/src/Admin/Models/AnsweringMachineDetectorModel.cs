using System;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents an answering machine detector summary
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents a answeringMachineDetector summary")]
    public class AnsweringMachineDetectorSummary : Summary
    {

    }


    /// <summary>
    /// Data for answeringMachineDetector updates
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents answeringMachineDetector data's updatable data")]
    [TrackModifiedProperties(true)]
    public class AnsweringMachineDetectorData
    {
        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = false)]
        [Description("AnsweringMachineDetector's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional, but needed in clusters configurations
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 15, IsRequired = false)]
        [Description("AnsweringMachineDetector's administration group")]
        public string GroupKey { get; set; }
        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = false)]
        [Description("AnsweringMachineDetector's adress")]
        public string Address { get; set; }
        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = false)]
        [Description("AnsweringMachineDetector ring duration based detection settings")]
        public AMDRingDurationBasedDetectionSettingsData RingDurationBasedDetectionSettings { get; set; }
        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 18, IsRequired = false)]
        [Description("AnsweringMachineDetector's standard detection settings")]
        public AMDStandardDetectionSettingsData StandardDetectionSettings { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 19, IsRequired = false)]
        [Description("AnsweringMachineDetector's action when human is detected")]
        public AMDAction? ActionWhenHuman { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 20, IsRequired = false)]
        [Description("AnsweringMachineDetector's action when unsure about detection")]
        public AMDAction? ActionWhenUnsure { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 21, IsRequired = false)]
        [Description("AnsweringMachineDetector's action when machine is detected")]
        public AMDAction? ActionWhenMachine { get; set; }
    }

    /// <summary>
    /// Data for answeringMachineDetector's creation 
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents answeringMachineDetector's creation data")]
    [TrackModifiedProperties(true)]
    public class AnsweringMachineDetectorCreationData
    {
        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("AnsweringMachineDetector's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional, mandatory if cluster is used
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 15, IsRequired = false)]
        [Description("AnsweringMachineDetector's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = false, EmitDefaultValue = true)]
        [Description("AnsweringMachineDetector's adress")]
        [DefaultValue("amd")]
        public string Address { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = false, EmitDefaultValue = true)]
        [Description("AnsweringMachineDetector ring duration based detection settings")]
        [Belnolia.Api.Models.HelperDefaultValue(typeof(AMDRingDurationBasedDetectionSettingsCreationData))]
        public AMDRingDurationBasedDetectionSettingsCreationData RingDurationBasedDetectionSettings { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 18, IsRequired = false, EmitDefaultValue = true)]
        [Description("AnsweringMachineDetector's standard detection settings")]
        [Belnolia.Api.Models.HelperDefaultValue(typeof(AMDStandardDetectionSettingsCreationData))]
        public AMDStandardDetectionSettingsCreationData StandardDetectionSettings { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 19, IsRequired = false, EmitDefaultValue = true)]
        [Description("AnsweringMachineDetector's action when human is detected")]
        [DefaultValue(AMDAction.Default)]
        public AMDAction? ActionWhenHuman { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 20, IsRequired = false, EmitDefaultValue = true)]
        [Description("AnsweringMachineDetector's action when unsure about detection")]
        [DefaultValue(AMDAction.Default)]
        public AMDAction? ActionWhenUnsure { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 21, IsRequired = false, EmitDefaultValue = true)]
        [Description("AnsweringMachineDetector's action when machine is detected")]
        [System.ComponentModel.DefaultValue(AMDAction.Drop)]
        public AMDAction? ActionWhenMachine { get; set; }
    }

    /// <summary>
    /// Represents an answering machine detector
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents an answering machine detector")]
    public class AnsweringMachineDetector : IAdministeredObject
    {
        /// <summary>
        /// The answering machine detector's identifier
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 0, IsRequired = true)]
        [Description("The AMD's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The answering machine detector's state
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 1, IsRequired = true)]
        [Description("The AMD's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The answering machine detector's timestamp
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 2, IsRequired = true)]
        [Description("The AMD's timestamp")]
        public byte[] TimeStamp { get; set; }


        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("AnsweringMachineDetector's description")]
        public string Description { get; set; }


        /// <summary>
        /// Optional, but required if cluster is used
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 15, IsRequired = true)]
        [Description("AnsweringMachineDetector's administration group")]
        public string GroupKey { get; set; }


        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = true)]
        [Description("AnsweringMachineDetector's adress")]
        public string Address { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = true)]
        [Description("AnsweringMachineDetector ring duration based detection settings")]
        public AMDRingDurationBasedDetectionSettings RingDurationBasedDetectionSettings { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 18, IsRequired = true)]
        [Description("AnsweringMachineDetector's standard detection settings")]
        public AMDStandardDetectionSettings StandardDetectionSettings { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 19, IsRequired = true)]
        [Description("AnsweringMachineDetector's action when human is detected")]
        public AMDAction ActionWhenHuman { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 20, IsRequired = true)]
        [Description("AnsweringMachineDetector's action when unsure about detection")]
        public AMDAction ActionWhenUnsure { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 21, IsRequired = true)]
        [Description("AnsweringMachineDetector's action when machine is detected")]
        public AMDAction ActionWhenMachine { get; set; }

        /// <summary>
        /// The answering machine detector's creator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 200, IsRequired = true)]
        [Description("The answeringMachineDetector's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The answering machine detector's creation time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 201, IsRequired = true)]
        [Description("The answeringMachineDetector's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The answeringMachineDetector's last modificator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 202, IsRequired = true)]
        [Description("The answeringMachineDetector's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The answeringMachineDetector's last modification time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 203, IsRequired = true)]
        [Description("The answeringMachineDetector's last modification time")]
        public DateTime Modified { get; set; }
    }
}
