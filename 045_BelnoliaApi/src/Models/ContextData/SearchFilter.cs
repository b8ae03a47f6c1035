/*
 * Search criteria passed to Search: a filter kind, optional field names, values and a result cap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.ContextData
{
    [Serializable]
    [DataContract]
    public class SearchFilter
    {
        [DataMember]
        public FilterTypes FilterType { get; set;}
        /// <summary>
        /// When this member is missing from serialized input, it stays null.
        /// </summary>
        [DataMember(IsRequired=false)]
        public IEnumerable<string> Fields { get; set; }
        [DataMember]
        public IEnumerable<string> Values { get; set; }
        [DataMember]
        public int Limit { get; set; }

        public SearchFilter()
        {
            // Holds -1 only when built through this constructor; DataContractSerializer skips
            // constructors, so a Limit missing from input stays 0.
            Limit = -1;
        }
    }
}
