/*
 * Declares agent language contracts. AgentLanguageData is the tracked payload and holds only
 * Level. AgentLanguage is the full record, adding the language reference, state, timestamp and
 * audit members. ActivitySummary is an empty Summary subtype.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    [Serializable]
    [DataContractAttribute, Description("Represents agent's knowledge about a language"), TrackModifiedProperties(true)]
    public class AgentLanguageData
    {
        /// <summary>
        /// Level is a required float with no range checked here, so any float value deserializes as
        /// given.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true), Description("The agent's knowledge of language")]
        public float Level { get; set; }
    }

    [Serializable]
    [DataContractAttribute, Description("Represents the agent's knowledge about a language")]
    public class AgentLanguage : IAdministeredObject
    {
        [DataMember(Order = 1, IsRequired = true), Description("The related language")]
        public LanguageSummary Language { get; set; }

        [DataMember(Order = 2, IsRequired = true), Description("The agent language's state")]
        public AdminObjectState State { get; set; }

        [DataMember(Order = 3, IsRequired = true), Description("The agent's knowledge of language")]
        public float Level { get; set; }

        /// <summary>
        /// Required, but as an array it may still be written as nil; its bytes pass through without
        /// interpretation.
        /// </summary>
        [DataMember(Order = 4, IsRequired = true), Description("The agent language's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Orders 200 to 203 place the four audit members after the others, the same numbering
        /// OutboundActivity uses.
        /// </summary>
        [DataMember(Order = 200, IsRequired = true), Description("The agent language's creator")]
        public UserSummary CreatedBy { get; set; }

        [DataMember(Order = 201, IsRequired = true), Description("The agent language's creation time")]
        public DateTime Created { get; set; }

        [DataMember(Order = 202, IsRequired = true), Description("The agent language's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        [DataMember(Order = 203, IsRequired = true), Description("The agent language's last modification time")]
        public DateTime Modified { get; set; }
    }

    [Serializable]
    [DataContractAttribute, Description("Represents a activity summary")]
    public class ActivitySummary : Summary
    {
    }
}
