namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    /// <summary>
    /// Represents a carrier summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a carrier summary")]
    public class CarrierSummary : Summary
    {
    }

    /// <summary>
    /// Represents carrier data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents carrier data's updatable data")]
    [TrackModifiedProperties(true)]
    public class CarrierData
    {
        #region Data members

        /// <summary>
        /// Carrier's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("Carrier's description")]
        public string Description { get; set; }

        /// <summary>
        /// Carrier's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Carrier's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Carrier's dialing prefix
        /// </summary>
        [DataMember(Order = 16, IsRequired = false)]
        [Description("Carrier's dialing prefix")]
        public string Prefix { get; set; }

        /// <summary>
        /// Carrier's code
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Carrier's code")]
        public string Code { get; set; }

        /// <summary>
        /// Carrier's dialing delay
        /// </summary>
        [DataMember(Order = 18, IsRequired = false)]
        [Description("Carrier's dialing delay")]
        public int? DialingDelay { get; set; }

        /// <summary>
        /// Carrier's defult originator
        /// </summary>
        [DataMember(Order = 19, IsRequired = false)]
        [Description("Carrier's defult originator")]
        public string DefaultOriginator { get; set; }

        /// <summary>
        /// Carrier's plugin settings
        /// </summary>
        [DataMember(Order = 20, IsRequired = false)]
        [Description("Carrier's plugin settings")]
        public string RawPluginSettings { get; set; }

        #endregion // Data members
    }
}
