using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Belnolia.Api.Models;

namespace Belnolia.Api.Admin.Models
{
    [DataContract]
    [Serializable]
    public class TeamQueueSummary : Summary
    {
    }

    /// <summary>
    /// Represents a team-queue crosspoint updatable data
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a team-queue crosspoint updatable data")]
    [TrackModifiedProperties(true)]
    public class TeamQueueData
    {
        /// <summary>
        /// The crosspoint level
        /// </summary>
        [Description("The crosspoint level")]
        [DataMember(IsRequired = false, Order = 1)]
        public Nullable<float> Level { get; set; }
        /// <summary>
        /// The minimum waiting time to take the crosspoint into consideration
        /// </summary>
        [Description("The minimum waiting time to take the crosspoint into consideration")]
        [DataMember(IsRequired = false, Order = 2)]
        public Nullable<float> MinWaitTime { get; set; }
        /// <summary>
        /// The maximum waiting time to take the crosspoint into consideration
        /// </summary>
        [Description("The maximum waiting time to take the crosspoint into consideration")]
        [DataMember(IsRequired = false, Order = 3)]
        public Nullable<float> MaxWaitTime { get; set; }
    }

    /// <summary>
    /// Represents a team-queue crosspoint creation data
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a team-queue crosspoint creation data")]
    [TrackModifiedProperties(true)]
    public class TeamQueueCreationData 
    {
        /// <summary>
        /// The crosspoint level
        /// </summary>
        [Description("The crosspoint level")]
        [DataMember(IsRequired = true, Order = 1)]
        public float Level { get; set; }
        /// <summary>
        /// The minimum waiting time to take the crosspoint into consideration
        /// </summary>
        [DefaultValue(-1f)]
        [Description("The minimum waiting time to take the crosspoint into consideration")]
        [DataMember(IsRequired = false, Order = 2, EmitDefaultValue = true)]
        public Nullable<float> MinWaitTime { get; set; }
        /// <summary>
        /// The maximum waiting time to take the crosspoint into consideration
        /// </summary>
        [DefaultValue(-1f)]
        [Description("The maximum waiting time to take the crosspoint into consideration")]
        [DataMember(IsRequired = false, Order = 3, EmitDefaultValue = true)]
        public Nullable<float> MaxWaitTime { get; set; }
    }

    /// <summary>
    /// Represents a team-queue crosspoint
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a team-queue crosspoint")]
    public class TeamQueue : IAdministeredObject
    {
        /// <summary>
        /// The related queue
        /// </summary>
        [Description("The related queue")]
        [DataMember(IsRequired = true, Order = 1)]
        public QueueSummary Queue { get; set; }
        /// <summary>
        /// The team queue's state
        /// </summary>
        [Description("The team queue's state")]
        [DataMember(IsRequired = true, Order = 2)]
        public AdminObjectState State { get; set; }
        /// <summary>
        /// The crosspoint level
        /// </summary>
        [Description("The crosspoint level")]
        [DataMember(IsRequired = true, Order = 3)]
        public float Level { get; set; }
        /// <summary>
        /// The minimum waiting time to take the crosspoint into consideration
        /// </summary>
        [Description("The minimum waiting time to take the crosspoint into consideration")]
        [DataMember(IsRequired = true, Order = 4)]
        public float MinWaitTime { get; set; }
        /// <summary>
        /// The maximum waiting time to take the crosspoint into consideration
        /// </summary>
        [Description("The maximum waiting time to take the crosspoint into consideration")]
        [DataMember(IsRequired = true, Order = 5)]
        public float MaxWaitTime { get; set; }
        /// <summary>
        /// The team queue's timestamp
        /// </summary>
        [Description("The team queue's timestamp")]
        [DataMember(IsRequired = true, Order = 6)]
        public byte[] TimeStamp { get; set; }
        /// <summary>
        /// The team queue's creator
        /// </summary>
        [Description("The team queue's creator")]
        [DataMember(IsRequired = true, Order = 200)]
        public UserSummary CreatedBy { get; set; }
        /// <summary>
        /// The team queue's creation time
        /// </summary>
        [Description("The team queue's creation time")]
        [DataMember(IsRequired = true, Order = 201)]
        public DateTime Created { get; set; }
        /// <summary>
        /// The team queue's last modificator
        /// </summary>
        [Description("The team queue's last modificator")]
        [DataMember(IsRequired = true, Order = 202)]
        public UserSummary ModifiedBy { get; set; }
        /// <summary>
        /// The team queue's last modification time
        /// </summary>
        [Description("The team queue's last modification time")]
        [DataMember(IsRequired = true, Order = 203)]
        public DateTime Modified { get; set; }
    }
}
