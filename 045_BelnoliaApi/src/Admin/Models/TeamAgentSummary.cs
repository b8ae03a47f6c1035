/*
 * Declares a serializable Summary subtype with no members of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	[Serializable]
	[DataContract]
	public class TeamAgentSummary : Summary
	{
	}

}
