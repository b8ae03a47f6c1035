namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Belnolia;

    /// <summary>
    /// Represents a pause group summary 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a pause group summary")]
    public class PauseGroupSummary : Summary
    {
    }

    /// <summary>
    /// Represents a pause group 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a pause group")]
    public class PauseGroup
    {
        /// <summary>
        /// The pause group identifier 
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The pause group identifier")]
        public string Id { get; set; }

        /// <summary>
        /// Pause group description 
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Pause group description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Represents a pause summary 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a pause summary")]
    public class PauseSummary : Summary
    {
    }

    /// <summary>
    /// Represents pause data's updatable data 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents pause data's updatable data")]
    [TrackModifiedProperties(true)]
    public class PauseData
    {
        /// <summary>
        /// Pause's description 
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("Pause's description")]
        public string Description { get; set; }

        /// <summary>
        /// Pause's administration group 
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Pause's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Pause's external data 
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Pause's external data")]
        public Object ExternalData { get; set; }
    }

    /// <summary>
    /// Represents pause's creation data 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents pause's creation data")]
    [TrackModifiedProperties(true)]
    public class PauseCreationData
    {
        /// <summary>
        /// Pause's description 
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Pause's description")]
        public string Description { get; set; }

        /// <summary>
        /// Pause's administration group 
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Pause's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Pause's external data 
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Pause's external data")]
        public Object ExternalData { get; set; }
    }

    /// <summary>
    /// Represents a pause 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a pause")]
    public class Pause : IAdministeredObject
    {
        /// <summary>
        /// The pause's identifier 
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The pause's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The pause's state 
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The pause's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The pause's timestamp 
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The pause's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Pause's description 
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Pause's description")]
        public string Description { get; set; }

        /// <summary>
        /// Pause's administration group 
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("Pause's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Pause's group identifier 
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("Pause's group identifier")]
        public PauseGroupSummary Group { get; set; }

        /// <summary>
        /// Pause's external data 
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("Pause's external data")]
        public Object ExternalData { get; set; }

        /// <summary>
        /// The pause's creator 
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The pause's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The pause's creation time 
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The pause's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The pause's last modificator 
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The pause's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The pause's last modification time 
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The pause's last modification time")]
        public DateTime Modified { get; set; }
    }
}
