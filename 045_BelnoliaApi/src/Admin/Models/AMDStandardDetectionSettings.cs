namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    /// <summary>
    /// Represents AMD standard detection settings
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents AMD standard detection settings ")]
    public class AMDStandardDetectionSettings
    {
        #region Data members

        /// <summary>
        /// Total analysis duration
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("Total analysis duration")]
        public int TotalAnalysisDuration { get; set; }

        /// <summary>
        /// Initial silence duration
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("Initial silence duration")]
        public int InitialSilenceDuration { get; set; }

        /// <summary>
        /// Greeting duration
        /// </summary>
        [DataMember(Order = 3, IsRequired = true)]
        [Description("Greeting duration")]
        public int GreetingDuration { get; set; }

        /// <summary>
        /// After greeting silence duration
        /// </summary>
        [DataMember(Order = 4, IsRequired = true)]
        [Description("After greeting silence duration")]
        public int AfterGreetingSilenceDuration { get; set; }

        /// <summary>
        /// Minimum word duration
        /// </summary>
        [DataMember(Order = 5, IsRequired = true)]
        [Description("Minimum word duration")]
        public int MinimumWordDuration { get; set; }

        /// <summary>
        /// Between words silence duration
        /// </summary>
        [DataMember(Order = 6, IsRequired = true)]
        [Description("Between words silence duration")]
        public int BetweenWordsSilenceDuration { get; set; }

        /// <summary>
        /// Maximum number of words
        /// </summary>
        [DataMember(Order = 7, IsRequired = true)]
        [Description("Maximum number of words")]
        public int MaximumNumberOfWords { get; set; }

        /// <summary>
        /// Silence treshold
        /// </summary>
        [DataMember(Order = 8, IsRequired = true)]
        [Description("Silence treshold")]
        public int SilenceTreshold { get; set; }

        #endregion // Data members
    }

    /// <summary>
    /// Represents AMD standard detection settings
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents AMD standard detection settings ")]
    [TrackModifiedProperties(true)]
    public class AMDStandardDetectionSettingsCreationData
    {
        #region Data members

        /// <summary>
        /// Total analysis duration
        /// </summary>
        [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(5000)]
        [Description("Total analysis duration")]
        public int? TotalAnalysisDuration { get; set; }

        /// <summary>
        /// Initial silence duration
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(2500)]
        [Description("Initial silence duration")]
        public int? InitialSilenceDuration { get; set; }

        /// <summary>
        /// Greeting duration
        /// </summary>
        [DataMember(Order = 3, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(1500)]
        [Description("Greeting duration")]
        public int? GreetingDuration { get; set; }

        /// <summary>
        /// After greeting silence duration
        /// </summary>
        [DataMember(Order = 4, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(800)]
        [Description("After greeting silence duration")]
        public int? AfterGreetingSilenceDuration { get; set; }

        /// <summary>
        /// Minimum word duration
        /// </summary>
        [DataMember(Order = 5, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(100)]
        [Description("Minimum word duration")]
        public int? MinimumWordDuration { get; set; }

        /// <summary>
        /// Between words silence duration
        /// </summary>
        [DataMember(Order = 6, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(50)]
        [Description("Between words silence duration")]
        public int? BetweenWordsSilenceDuration { get; set; }

        /// <summary>
        /// Maximum number of words
        /// </summary>
        [DataMember(Order = 7, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(3)]
        [Description("Maximum number of words")]
        public int? MaximumNumberOfWords { get; set; }

        /// <summary>
        /// Silence treshold
        /// </summary>
        [DataMember(Order = 8, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(256)]
        [Description("Silence treshold")]
        public int? SilenceTreshold { get; set; }

        #endregion // Data members
    }

    /// <summary>
    /// Represents AMD standard detection settings
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents AMD standard detection settings ")]
    [TrackModifiedProperties(true)]
    public class AMDStandardDetectionSettingsData
    {
        #region Data members

        /// <summary>
        /// Total analysis duration
        /// </summary>
        [DataMember(Order = 1, IsRequired = false)]
        [Description("Total analysis duration")]
        public int? TotalAnalysisDuration { get; set; }

        /// <summary>
        /// Initial silence duration
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        [Description("Initial silence duration")]
        public int? InitialSilenceDuration { get; set; }

        /// <summary>
        /// Greeting duration
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        [Description("Greeting duration")]
        public int? GreetingDuration { get; set; }

        /// <summary>
        /// After greeting silence duration
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        [Description("After greeting silence duration")]
        public int? AfterGreetingSilenceDuration { get; set; }

        /// <summary>
        /// Minimum word duration
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        [Description("Minimum word duration")]
        public int? MinimumWordDuration { get; set; }

        /// <summary>
        /// Between words silence duration
        /// </summary>
        [DataMember(Order = 6, IsRequired = false)]
        [Description("Between words silence duration")]
        public int? BetweenWordsSilenceDuration { get; set; }

        /// <summary>
        /// Maximum number of words
        /// </summary>
        [DataMember(Order = 7, IsRequired = false)]
        [Description("Maximum number of words")]
        public int? MaximumNumberOfWords { get; set; }

        /// <summary>
        /// Silence treshold
        /// </summary>
        [DataMember(Order = 8, IsRequired = false)]
        [Description("Silence treshold")]
        public int? SilenceTreshold { get; set; }

        #endregion // Data members
    }
}
