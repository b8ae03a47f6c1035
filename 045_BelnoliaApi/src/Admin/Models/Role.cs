namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    /// <summary>
    /// Represents a role summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a role summary")]
    public class RoleSummary : Summary
    {
    }

    /// <summary>
    /// Represents role data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents role data's updatable data")]
    [TrackModifiedProperties(true)]
    public class RoleData
    {
        #region Data members

        /// <summary>
        /// Role's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("Role's description")]
        public string Description { get; set; }

        /// <summary>
        /// Role's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Role's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Role's external data
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Role's external data")]
        public object ExternalData { get; set; }

        /// <summary>
        /// Indicates that a right not explicitly allowed must be considered as denied when evalutaion rights.
        /// </summary>
        [DataMember(Order = 18, IsRequired = false)]
        [Description("Indicates that a right not explicitly allowed must be considered as denied when evalutaion rights.")]
        public bool? NoAllowedMeansDenied { get; set; }

        #endregion // Data members
    }

    /// <summary>
    /// Represents role's creation data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents role's creation data")]
    [TrackModifiedProperties(true)]
    public class RoleCreationData
    {
        #region Data members

        /// <summary>
        /// Role's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Role's description")]
        public string Description { get; set; }

        /// <summary>
        /// Role's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Role's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Role's external data
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Role's external data")]
        public object ExternalData { get; set; }

        /// <summary>
        /// Indicates that a right not explicitly allowed must be considered as denied when evalutaion rights.
        /// </summary>
        [DataMember(Order = 18, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(false)]
        [Description("Indicates that a right not explicitly allowed must be considered as denied when evalutaion rights.")]
        public bool? NoAllowedMeansDenied { get; set; }

        #endregion // Data members
    }

    /// <summary>
    /// Represents a role
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a role")]
    public class Role : IAdministeredObject
    {
        #region Data members

        /// <summary>
        /// The role's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The role's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The role's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The role's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The role's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The role's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Role's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Role's description")]
        public string Description { get; set; }

        /// <summary>
        /// Role's administration group
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("Role's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Role's external data
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("Role's external data")]
        public object ExternalData { get; set; }

        /// <summary>
        /// Indicates that a right not explicitly allowed must be considered as denied when evalutaion rights.
        /// </summary>
        [DataMember(Order = 18, IsRequired = true)]
        [Description("Indicates that a right not explicitly allowed must be considered as denied when evalutaion rights.")]
        public bool NoAllowedMeansDenied { get; set; }

        /// <summary>
        /// The role's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The role's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The role's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The role's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The role's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The role's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The role's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The role's last modification time")]
        public DateTime Modified { get; set; }

        #endregion // Data members
    }
}
