namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Belnolia;

    /// <summary>
    /// Represents the agent's knowledge about a team 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents the agent's knowledge about a team")]
    public class AgentTeam : IAdministeredObject
    {
        /// <summary>
        /// The related team
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The related team")]
        public TeamSummary Team { get; set; }

        /// <summary>
        /// The agent team's state 
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The agent team's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The agent's knowledge of team
        /// </summary>
        [DataMember(Order = 3, IsRequired = true)]
        [Description("The agent's knowledge of team")]
        public float Level { get; set; }

        /// <summary>
        /// The agent team's timestamp 
        /// </summary>
        [DataMember(Order = 4, IsRequired = true)]
        [Description("The agent team's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// The agent team's creator 
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The agent team's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The agent team's creation time 
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The agent team's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The agent team's last modificator 
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The agent team's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The agent team's last modification time 
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The agent team's last modification time")]
        public DateTime Modified { get; set; }
    }
}
