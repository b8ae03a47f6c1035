/*
 * A data contract for one agent's identity, site, server, teams, pause state and login details.
 * Only properties marked DataMember are serialized, and they are written in ascending Order.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Agent")]
    public class Agent
    {
        /// <summary>
        /// StringLength is metadata for DataAnnotations validation. The setter itself stores
        /// strings of any length, and only a validation run reports one that is too long.
        /// </summary>
        [DataMember(Order = 1), StringLength(50)]
        public string Account { get; set; }

        [DataMember(Order = 2), StringLength(50)]
        public string Firstname { get; set; }

        [DataMember(Order = 3), StringLength(50)]
        public string Lastname { get; set; }

        [DataMember(Order = 4), StringLength(32)]
        public string SiteId { get; set; }

        [DataMember(Order = 5), StringLength(32)]
        public string ServerId { get; set; }

        /// <summary>
        /// An array carries no length rule. Null and an empty array serialize differently and come
        /// back as such.
        /// </summary>
        [DataMember(Order = 6)]
        public string[] Teams { get; set; }

        [DataMember(Order = 7), StringLength(32)]
        public string PauseId { get; set; }
        [DataMember(Order = 8), StringLength(250)]
        public string PauseDescription { get; set; }

        [DataMember(Order = 9), StringLength(100)]
        public string Groupkey { get; set; }

        [DataMember(Order = 10)]
        public bool Active { get; set; }

        /// <summary>
        /// The local and UTC login times are separate nullable values. Nothing here derives one
        /// from the other, so they can disagree, or one can be null while the other is set.
        /// </summary>
        [DataMember(Order = 11)]
        public DateTime? LoginDateTime { get; set; }

        [DataMember(Order = 12)]
        public DateTime? LoginDateTimeUtc { get; set; }

        [DataMember(Order = 13), StringLength(50)]
        public string IpAddress { get; set; }

        [DataMember(Order = 14), StringLength(250)]
        public string Extension { get; set; }

        [DataMember(Order = 15), StringLength(100)]
        public string SupGroup { get; set; }
    }
}
