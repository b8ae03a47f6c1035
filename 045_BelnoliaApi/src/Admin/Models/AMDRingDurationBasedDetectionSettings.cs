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
    public class AMDRingDurationBasedDetectionSettings
    {
        #region Data members

        /// <summary>
        /// Ring duration
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("Ring duration")]
        public int RingDuration { get; set; }

        #endregion // Data members
    }

    /// <summary>
    /// Represents AMD standard detection settings
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents AMD standard detection settings ")]
    [TrackModifiedProperties(true)]
    public class AMDRingDurationBasedDetectionSettingsCreationData
    {
        #region Data members

        /// <summary>
        /// Ring duration
        /// </summary>
        [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(500)]
        [Description("Ring duration")]
        public int? RingDuration { get; set; }

        #endregion // Data members
    }

    /// <summary>
    /// Represents AMD standard detection settings
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents AMD standard detection settings ")]
    [TrackModifiedProperties(true)]
    public class AMDRingDurationBasedDetectionSettingsData
    {
        #region Data members

        /// <summary>
        /// Ring duration
        /// </summary>
        [DataMember(Order = 1, IsRequired = false)]
        [Description("Ring duration")]
        public int? RingDuration { get; set; }

        #endregion // Data members
    }
}
