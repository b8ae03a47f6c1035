/*
 * Campaign summary contract; all its members come from Summary.
 */
using System;

namespace Belnolia.Api.Admin.Models
{
	[Serializable]
	[System.Runtime.Serialization.DataContract, System.ComponentModel.Description("Represents a campaign summary")]
	public class CampaignSummary : Summary
	{
	}
}
