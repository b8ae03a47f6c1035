/*
 * Describes an anonymization request: an optional filter tree that picks the affected records, the
 * names of the GDPR properties to anonymize, and a flag that chooses wiping over hashing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    [DataContract]
    [Serializable]
    [Description("Represents settings used for anonymization")]
    public class AnonymizationSettings
    {
        [DataMember(Order = 0, IsRequired = false)]
        [Description("Data filter settings (to identify the affected records)")]
        public FilterNode Filter { get; set; }

        [DataMember(Order = 1, IsRequired = false)]
        [Description("List of GDPR properties to anonymize")]
        public List<string> GDPRProperties { get; set; }

        /// <summary>
        /// The false default comes from the bool type itself, and DefaultValue only documents it.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if content must be whiped (or hashed)")]
        [DefaultValue(false)]
        public bool WhipeContent { get; set; }
    }
}
