using System;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models
{
    /// <summary>
    /// Generic class of a signed request
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Generic class of a signed request")]
    public class SignedItem<T>
        where T: class
    {
        /// <summary>
        /// Signature
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Signature")]
        [System.ComponentModel.DefaultValue(SignatureAlgorithm.None)]
        public SignatureAlgorithm SignatureAlgorithm { get; set; }

        /// <summary>
        /// Signature
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Signature")]
        public string Signature { get; set; }

        /// <summary>
        /// Item
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Item")]
        public T Item { get; set; }
    }
}
