using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents post wrapup and autoready settings
    /// </summary>
    [DataContract, Serializable, Description("Represents post wrapup and autoready settings")]    
    public class PostWrapupSettings
    {
        /// <summary>
        /// Indicates if wrapup allowed time can be extended
        /// </summary>
        [DataMember(Order = 1, IsRequired = true), Description("Indicates if wrapup allowed time can be extended")]        
        public bool? WrapupExtendable { get; set; }

        /// <summary>
        /// Allowed wrapup time
        /// </summary>
        [DataMember(Order = 2, IsRequired = true), Description("Allowed wrapup time")]        
        public int WrapupTime { get; set; }

        /// <summary>
        /// Auto ready delay
        /// </summary>
        [DataMember(Order = 3, IsRequired = true), Description("Auto ready delay")]        
        public int AutoReadyDelay { get; set; }

        /// <summary>
        /// Post wrapup options
        /// </summary>
        [DataMember(Order = 4, IsRequired = true), Description("Post wrapup options")]        
        public PostWrapupOptionRestricted? PostWrapupOptions { get; set; }
    }
}
