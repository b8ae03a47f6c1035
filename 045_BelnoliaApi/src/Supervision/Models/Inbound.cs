/*
 * A data contract for one inbound entry: description, group key, campaign id and name, media type
 * and plugin id.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Inbound")]
    public class Inbound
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

        /// <summary>
        /// The MediaType text and MediaTypeId are independent members. The enum appears only in the
        /// ConversionHelper attribute, and no code here keeps the two in step.
        /// </summary>
        [DataMember(Order = 6), ConversionHelper(Enum = typeof(MediaType))]
        public int MediaTypeId { get; set; }

        [DataMember(Order = 7)]
        public string PluginId { get; set; }
    }
}
