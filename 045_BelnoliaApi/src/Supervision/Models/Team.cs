/*
 * A data contract for a team: its description, its group, and string arrays of its agents and
 * queues.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Team")]
    public class Team
    {
        [DataMember(Order = 1), StringLength(250)]
        public string Description { get; set; }

        [DataMember(Order = 2), StringLength(250)]
        public string Group { get; set; }

        /// <summary>
        /// These arrays may be null or empty, and both forms survive serialization as written.
        /// </summary>
        [DataMember(Order = 3)]
        public string[] Agents { get; set; }

        [DataMember(Order = 4)]
        public string[] Queues { get; set; }
    }
}
