/*
 * Carries one float Level, the agent's knowledge of a team, as a data contract.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	/// <summary>
	/// Level is marked IsRequired, so deserializing a payload that omits it fails.
	/// </summary>
	[Serializable]
	[DataContract]
	[Description("Represents agent's knowledge about a team")]
	[TrackModifiedProperties(true)]
	public class TeamAgentData
	{
		/// <summary>
		/// The agent's knowledge of team
		/// </summary>
		[DataMember(Order = 1, IsRequired = true)]
		[Description("The agent's knowledge of team")]
		public float Level { get; set; }
	}



}
