/*
 * Declares a data-contract type that adds no members of its own to Summary.
 */
using System;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	[Serializable]
	[DataContract]
	public class SkillAgentSummary : Summary
	{
	}
}
