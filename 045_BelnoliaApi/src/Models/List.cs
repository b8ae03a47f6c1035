using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models
{
    /// <summary>
    /// Generic class of a list
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Generic class of a list")]
    public class List<T> : IEnumerable<T>
        where T : class
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public List()
        { }

        /// <summary>
        /// Contructor from a list of items
        /// </summary>
        /// <param name="source"></param>
        public List(IEnumerable<T> source)
        {
            // The sequence is kept by reference, not copied, so a lazy source is re-evaluated on
            // every enumeration and later changes to a collection show through.
            Items = source;
        }

        /// <summary>
        /// Flag that indicates that more items are available
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Flag that indicates that more items are available")]
        public bool HasMore { get; set; }

        /// <summary>
        /// Marker to be passed to next call in order to retrieve more items
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Marker to be passed to next call in order to retrieve more items")]
        public string NextMarker { get; set; }

        /// <summary>
        /// Retrieved items
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Retrieved items")]
        public IEnumerable<T> Items { get; set; }

        /// <summary>
        /// Getter for the items enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Throws NullReferenceException when the default constructor was used and Items was
            // never assigned, or when Items was deserialized as null.
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Getter for the items enumerator
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}
