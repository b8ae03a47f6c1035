namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    /// <summary>
    /// Represents a role/user link summary
    /// </summary>
    [Serializable]
    [DataContract]
    public class RoleUserSummary : Summary
    {
    }

    /// <summary>
    /// Represents the link between a role and a user
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents the link between a role and a user")]
    public class RoleUser : IAdministeredObject
    {
        #region Data members

        /// <summary>
        /// The related role
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The related role")]
        public UserSummary User { get; set; }

        /// <summary>
        /// The user role's state
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The user role's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The user role's timestamp
        /// </summary>
        [DataMember(Order = 4, IsRequired = true)]
        [Description("The user role's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// The user role's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The user role's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The user role's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The user role's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The user role's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The user role's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The user role's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The user role's last modification time")]
        public DateTime Modified { get; set; }

        #endregion // Data members
    }
}
