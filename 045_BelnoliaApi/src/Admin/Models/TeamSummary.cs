using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	/// <summary>
	/// Represents a team summary
	/// </summary>
	[Serializable]
	[DataContract]
	[Description("Represents a team summary")]
	public class TeamSummary : Summary
	{
	}
}
