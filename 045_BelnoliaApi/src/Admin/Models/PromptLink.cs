namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    /// <summary>
    /// Represents a prompt link summary
    /// </summary>
    [Serializable]
    [DataContract]
    public class PromptLinkSummary : Summary
    {
    }

    /// <summary>
    /// Represents the link between an object (campaign, activity or queue) and a prompt
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents the link between an object (campaign, activity or queue) and a prompt")]
    public class PromptLink : IAdministeredObject
    {
        #region Data members

        /// <summary>
        /// The related prompt
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The related prompt")]
        public PromptSummary Prompt { get; set; }

        /// <summary>
        /// The link's state
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The link's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The link's timestamp
        /// </summary>
        [DataMember(Order = 4, IsRequired = true)]
        [Description("The link's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// The link's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The link's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The link's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The link's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The link's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The link's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The link's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The link's last modification time")]
        public DateTime Modified { get; set; }

        #endregion // Data members
    }
}
