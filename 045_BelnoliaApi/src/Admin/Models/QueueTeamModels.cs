using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Belnolia.Api.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Summary type for a queue-team crosspoint. It declares no members of its own, so everything
    /// it carries comes from Summary, and unlike the other types in this file it has no Description
    /// attribute. The three crosspoint shapes that follow differ in how they treat absent values.
    /// QueueTeamData makes Level, MinWaitTime and MaxWaitTime all Nullable and optional with no
    /// default, so null simply means the caller did not supply that field. QueueTeamCreationData
    /// requires Level as a plain float and attaches DefaultValue(-1f) to both wait times with
    /// EmitDefaultValue = true. That attribute is metadata that DataContractSerializer does not
    /// apply when reading, so an omitted wait time still deserializes as null. QueueTeam, the read
    /// shape, holds all three as non-nullable floats. It has no Id member: it is exposed through
    /// its Team summary at Order 1, mirroring TeamQueue, which uses a Queue summary in that
    /// position. Keep the Order numbers of Level and both wait times the same across the three
    /// shapes.
    /// </summary>
    [DataContract]
    [Serializable]
    public class QueueTeamSummary : Summary
    {
    }

    /// <summary>
    /// Represents a queue-team crosspoint updatable data
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a queue-team crosspoint updatable data")]
    [TrackModifiedProperties(true)]
    public class QueueTeamData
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
    /// Represents a queue-team crosspoint creation data
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a queue-team crosspoint creation data")]
    [TrackModifiedProperties(true)]
    public class QueueTeamCreationData 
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
    /// Represents a queue-team crosspoint
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a queue-team crosspoint")]
    public class QueueTeam : IAdministeredObject
    {
        /// <summary>
        /// The related team
        /// </summary>
        [Description("The related team")]
        [DataMember(IsRequired = true, Order = 1)]
        public TeamSummary Team { get; set; }
        /// <summary>
        /// The queue team's state
        /// </summary>
        [Description("The queue team's state")]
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
        /// The queue team's timestamp
        /// </summary>
        [Description("The queue team's timestamp")]
        [DataMember(IsRequired = true, Order = 6)]
        public byte[] TimeStamp { get; set; }
        /// <summary>
        /// The queue team's creator
        /// </summary>
        [Description("The queue team's creator")]
        [DataMember(IsRequired = true, Order = 200)]
        public UserSummary CreatedBy { get; set; }
        /// <summary>
        /// The queue team's creation time
        /// </summary>
        [Description("The queue team's creation time")]
        [DataMember(IsRequired = true, Order = 201)]
        public DateTime Created { get; set; }
        /// <summary>
        /// The queue team's last modificator
        /// </summary>
        [Description("The queue team's last modificator")]
        [DataMember(IsRequired = true, Order = 202)]
        public UserSummary ModifiedBy { get; set; }
        /// <summary>
        /// The queue team's last modification time
        /// </summary>
        [Description("The queue team's last modification time")]
        [DataMember(IsRequired = true, Order = 203)]
        public DateTime Modified { get; set; }
    }
}
