using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents callback settings settings
    /// </summary>
    [DataContract, Serializable, Description("Represents callback settings settings")]
    [TrackModifiedProperties(true)]
    public class CallbackSettingsCreationData
    {
        /// <summary>
        /// Indicates if targeted callbacks are always generated, even when the activity is paused
        /// </summary>
        [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = true), DefaultValue(true), Description("Indicates if targeted callbacks are always generated, even when the activity is paused")]        
        public bool? TargetedCallbackNeverPaused { get; set; }

        /// <summary>
        /// Indicates if targeted callbacks verify the team meberships before being generated
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true), DefaultValue(true), Description("Indicates if targeted callbacks verify the team meberships before being generated")]        
        public bool? TargetedCallbacksRequireTeamMembership { get; set; }

        /// <summary>
        /// Specifies if callbacks are enqueued
        /// </summary>
        [DataMember(Order = 3, IsRequired = false, EmitDefaultValue = true), DefaultValue(false), Description("Specifies if callbacks are enqueued")]        
        public bool? EnqueueCallbacks { get; set; }
    }
}
