using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Belnolia.Api.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Summary type with no members of its own. In AgentTeamData below, Level is a required,
    /// non-nullable float, so every payload must carry it, even for updates.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AgentTeamSummary : Summary
    {
    }

    /// <summary>
    /// Represents agent's knowledge about a team
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents agent's knowledge about a team")]
    [TrackModifiedProperties(true)]
    public class AgentTeamData 
    {
        /// <summary>
        /// The agent's knowledge of team
        /// </summary>
        [Description("The agent's knowledge of team")]
        [DataMember(IsRequired = true, Order = 1)]
        public float Level { get; set; }
    }
}
