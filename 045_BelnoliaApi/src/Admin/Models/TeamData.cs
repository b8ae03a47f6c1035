using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	/// <summary>
	/// Represents team data's updatable data
	/// </summary>
	[Serializable]
	[DataContract]
	[Description("Represents team data's updatable data")]
	[TrackModifiedProperties(true)]
	public class TeamData
	{
		/// <summary>
		/// Team's description
		/// </summary>
		[DataMember(Order = 12, IsRequired = false)]
		[Description("Team's description")]
		public String Description { get; set; }

		/// <summary>
		/// Team's administration group
		/// </summary>
		[DataMember(Order = 13, IsRequired = false)]
		[Description("Team's administration group")]
		public String GroupKey { get; set; }

		/// <summary>
		/// Indicates the team's cost
		/// </summary>
		[DataMember(Order = 14, IsRequired = false)]
		[Description("Indicates the team's cost")]
		public float? Cost { get; set; }

		/// <summary>
		/// Team's external data
		/// </summary>
		[DataMember(Order = 21, IsRequired = false)]
		[Description("Team's external data")]
		public object ExternalData { get; set; }

		/// <summary>
		/// Team members pause group
		/// </summary>
		[DataMember(Order = 22, IsRequired = false)]
		[Description("Team members pause group")]
		public Identifier? PauseGroup { get; set; }

		/// <summary>
		/// Team's security context
		/// </summary>
		[DataMember(Order = 23, IsRequired = false)]
		[Description("Team's security context")]
		public Identifier? SecurityContext { get; set; }

		/// <summary>
		/// Team's owner
		/// </summary>
		[DataMember(Order = 24, IsRequired = false)]
		[Description("Team's owner")]
		public Identifier? OwnerUser { get; set; }

		/// <summary>
		/// Team's related simple campaign
		/// </summary>
		[DataMember(Order = 25, IsRequired = false)]
		[Description("Team's related simple campaign")]
		public Identifier? SimpleCampaign { get; set; }

		/// <summary>
		/// Team's address book settings
		/// </summary>
		[DataMember(Order = 26, IsRequired = false)]
		[Description("Team's address book settings")]
		public AddressBookSettingsData AddressBookSettings { get; set; }

		/// <summary>
		/// Team's post wrapup settings
		/// </summary>
		[DataMember(Order = 27, IsRequired = false)]
		[Description("Team's post wrapup settings")]
		public PostWrapupSettingsData PostWrapupSettings { get; set; }
	}
}
