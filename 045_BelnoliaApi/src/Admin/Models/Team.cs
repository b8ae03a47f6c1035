using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	/// <summary>
	/// Represents a team
	/// </summary>
	[Serializable]
	[DataContract]
	[Description("Represents a team")]
	public class Team : IAdministeredObject
	{
		/// <summary>
		/// The team's identifier
		/// </summary>
		[DataMember(Order = 0, IsRequired = true)]
		[Description("The team's identifier")]
		public String Id { get; set; }

		/// <summary>
		/// The team's state
		/// </summary>
		[DataMember(Order = 1, IsRequired = true)]
		[Description("The team's state")]
		public AdminObjectState State { get; set; }

		/// <summary>
		/// The team's timestamp
		/// </summary>
		[DataMember(Order = 2, IsRequired = true)]
		[Description("The team's timestamp")]
		public Byte[] TimeStamp { get; set; }


		/// <summary>
		/// Team's description
		/// </summary>
		[DataMember(Order = 12, IsRequired = true)]
		[Description("Team's description")]
		public String Description { get; set; }

		/// <summary>
		/// Team's administration group
		/// </summary>
		[DataMember(Order = 13, IsRequired = true)]
		[Description("Team's administration group")]
		public String GroupKey { get; set; }

		/// <summary>
		/// Indicates the team's cost
		/// </summary>
		[DataMember(Order = 14, IsRequired = true)]
		[Description("Indicates the team's cost")]
		public float Cost { get; set; }

		/// <summary>
		/// Team's external data
		/// </summary>
		[DataMember(Order = 21, IsRequired = true)]
		[Description("Team's external data")]
		public object ExternalData { get; set; }

		/// <summary>
		/// Team members pause group
		/// </summary>
		[DataMember(Order = 22, IsRequired = true)]
		[Description("Team members pause group")]
		public PauseGroupSummary PauseGroup { get; set; }

		/// <summary>
		/// Team's security context
		/// </summary>
		[DataMember(Order = 23, IsRequired = true)]
		[Description("Team's security context")]
		public SecurityContextSummary SecurityContext { get; set; }

		/// <summary>
		/// Team's owner
		/// </summary>
		[DataMember(Order = 24, IsRequired = true)]
		[Description("Team's owner")]
		public UserSummary OwnerUser { get; set; }

		/// <summary>
		/// Team's related simple campaign
		/// </summary>
		[DataMember(Order = 25, IsRequired = true)]
		[Description("Team's related simple campaign")]
		public CampaignSummary SimpleCampaign { get; set; }

		/// <summary>
		/// Team's address book settings
		/// </summary>
		[DataMember(Order = 26, IsRequired = true)]
		[Description("Team's address book settings")]
		public AddressBookSettings AddressBookSettings { get; set; }

		/// <summary>
		/// Team's post wrapup settings
		/// </summary>
		[DataMember(Order = 27, IsRequired = true)]
		[Description("Team's post wrapup settings")]
		public PostWrapupSettings PostWrapupSettings { get; set; }


		/// <summary>
		/// The team's creator
		/// </summary>
		[DataMember(Order = 200, IsRequired = true)]
		[Description("The team's creator")]
		public UserSummary CreatedBy { get; set; }

		/// <summary>
		/// The team's creation time
		/// </summary>
		[DataMember(Order = 201, IsRequired = true)]
		[Description("The team's creation time")]
		public DateTime Created { get; set; }

		/// <summary>
		/// The team's last modificator
		/// </summary>
		[DataMember(Order = 202, IsRequired = true)]
		[Description("The team's last modificator")]
		public UserSummary ModifiedBy { get; set; }

		/// <summary>
		/// The team's last modification time
		/// </summary>
		[DataMember(Order = 203, IsRequired = true)]
		[Description("The team's last modification time")]
		public DateTime Modified { get; set; }
	}
}
