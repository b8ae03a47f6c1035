/*
 * A data contract for one outbound entry. It has the same first seven members as Inbound, plus a
 * dialing mode and a running flag.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Outbound")]
    public class Outbound
    {
        [DataMember(Order = 1), StringLength(250)]
        public string Description { get; set; }

        [DataMember(Order = 2), StringLength(100)]
        public string GroupKey { get; set; }

        [DataMember(Order = 3), StringLength(32)]
        public string CampaignId { get; set; }

        [DataMember(Order = 4), StringLength(250)]
        public string CampaignName { get; set; }

        [DataMember(Order = 5), StringLength(50)]
        public string MediaType { get; set; }

        [DataMember(Order = 6), ConversionHelper(Enum = typeof(MediaType))]
        public int MediaTypeId { get; set; }

        [DataMember(Order = 7)]
        public string PluginId { get; set; }

        /// <summary>
        /// Unlike MediaTypeId, Mode stores text while ConversionHelper names the DialingMode enum.
        /// The value here is a string that validation limits to 50 characters.
        /// </summary>
        [DataMember(Order = 8), StringLength(50), ConversionHelper(Enum = typeof(DialingMode))]
        public string Mode { get; set; }

        [DataMember(Order = 9)]
        public bool Running { get; set; }
    }
}
