using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	/// <summary>
	/// Represents a queue
	/// </summary>
	[Serializable]
	[DataContract]
	[Description("Represents a queue")]
	public class Queue : IAdministeredObject
	{
		/// <summary>
		/// The queue's identifier
		/// </summary>
		[DataMember(Order = 0, IsRequired = true)]
		[Description("The queue's identifier")]
		public String Id { get; set; }

		/// <summary>
		/// The queue's state
		/// </summary>
		[DataMember(Order = 1, IsRequired = true)]
		[Description("The queue's state")]
		public AdminObjectState State { get; set; }

		/// <summary>
		/// The queue's timestamp
		/// </summary>
		[DataMember(Order = 2, IsRequired = true)]
		[Description("The queue's timestamp")]
		public Byte[] TimeStamp { get; set; }


		/// <summary>
		/// Queue's description
		/// </summary>
		[DataMember(Order = 12, IsRequired = true)]
		[Description("Queue's description")]
		public String Description { get; set; }

		/// <summary>
		/// Queue's wait resource
		/// </summary>
		[DataMember(Order = 13, IsRequired = true)]
		[Description("Queue's wait resource")]
		public String WaitResource { get; set; }

		/// <summary>
		/// Queue's short code
		/// </summary>
		[DataMember(Order = 14, IsRequired = true)]
		[Description("Queue's short code")]
		public String ShortCode { get; set; }

		/// <summary>
		/// Queue's administration group
		/// </summary>
		[DataMember(Order = 16, IsRequired = true)]
		[Description("Queue's administration group")]
		public String GroupKey { get; set; }

		/// <summary>
		/// Indicates the default service time for EWT compoutation
		/// </summary>
		[DataMember(Order = 17, IsRequired = true)]
		[Description("Indicates the default service time for EWT compoutation")]
		public int EWTDefaultServiceTime { get; set; }

		/// <summary>
		/// Indicates the minimum number of items to keep in history for EWT computation
		/// </summary>
		[DataMember(Order = 18, IsRequired = true)]
		[Description("Indicates the minimum number of items to keep in history for EWT computation")]
		public int EWTHistoryLength { get; set; }

		/// <summary>
		/// Indicates the validiaty (in seconds) of items to keep in history for EWT computation
		/// </summary>
		[DataMember(Order = 19, IsRequired = true)]
		[Description("Indicates the validiaty (in seconds) of items to keep in history for EWT computation")]
		public int EWTHistoryDuration { get; set; }

		/// <summary>
		/// Indicates the maximum value of EWT
		/// </summary>
		[DataMember(Order = 20, IsRequired = true)]
		[Description("Indicates the maximum value of EWT")]
		public int MaxAllowedEWT { get; set; }

		/// <summary>
		/// Indicates if the contacts in queue are considered high priority
		/// </summary>
		[DataMember(Order = 21, IsRequired = true)]
		[Description("Indicates if the contacts in queue are considered high priority")]
		public bool HighPriority { get; set; }

		/// <summary>
		/// Indicates if profit evaluation must be computed for items in queue
		/// </summary>
		[DataMember(Order = 22, IsRequired = true)]
		[Description("Indicates if profit evaluation must be computed for items in queue")]
		public bool ProfitEvaluationActive { get; set; }

		/// <summary>
		/// Indicates first control point abscissa of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 23, IsRequired = true)]
		[Description("Indicates first control point abscissa of the profit evaluation curve")]
		public float ProfitEvaluationTime0 { get; set; }

		/// <summary>
		/// Indicates second control point abscissa of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 24, IsRequired = true)]
		[Description("Indicates second control point abscissa of the profit evaluation curve")]
		public float ProfitEvaluationTime1 { get; set; }

		/// <summary>
		/// Indicates third control point abscissa of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 25, IsRequired = true)]
		[Description("Indicates third control point abscissa of the profit evaluation curve")]
		public float ProfitEvaluationTime2 { get; set; }

		/// <summary>
		/// Indicates fourth control point abscissa of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 26, IsRequired = true)]
		[Description("Indicates fourth control point abscissa of the profit evaluation curve")]
		public float ProfitEvaluationTime3 { get; set; }

		/// <summary>
		/// Indicates first control point ordinate (percentage) of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 27, IsRequired = true)]
		[Description("Indicates first control point ordinate (percentage) of the profit evaluation curve")]
		public float ProfitEvaluationCoef0 { get; set; }

		/// <summary>
		/// Indicates second control point ordinate (percentage) of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 28, IsRequired = true)]
		[Description("Indicates second control point ordinate (percentage) of the profit evaluation curve")]
		public float ProfitEvaluationCoef1 { get; set; }

		/// <summary>
		/// Indicates third control point ordinate (percentage) of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 29, IsRequired = true)]
		[Description("Indicates third control point ordinate (percentage) of the profit evaluation curve")]
		public float ProfitEvaluationCoef2 { get; set; }

		/// <summary>
		/// Indicates fourth control point ordinate (percentage) of the profit evaluation curve
		/// </summary>
		[DataMember(Order = 30, IsRequired = true)]
		[Description("Indicates fourth control point ordinate (percentage) of the profit evaluation curve")]
		public float ProfitEvaluationCoef3 { get; set; }

		/// <summary>
		/// Condition triggering overflow
		/// </summary>
		[DataMember(Order = 31, IsRequired = true)]
		[Description("Condition triggering overflow")]
		public OverflowCondition? OverflowCondition { get; set; }

		/// <summary>
		/// Overflow condition parameters
		/// </summary>
		[DataMember(Order = 32, IsRequired = true)]
		[Description("Overflow condition parameters")]
		public float OverflowConditionParam { get; set; }

		/// <summary>
		/// Action taken when overflow is triggered
		/// </summary>
		[DataMember(Order = 33, IsRequired = true)]
		[Description("Action taken when overflow is triggered")]
		public OverflowAction? OverflowAction { get; set; }

		/// <summary>
		/// Parameter for overflow action
		/// </summary>
		[DataMember(Order = 34, IsRequired = true)]
		[Description("Parameter for overflow action")]
		public String OverflowParam { get; set; }

		/// <summary>
		/// Prompt related to overflow
		/// </summary>
		[DataMember(Order = 35, IsRequired = true)]
		[Description("Prompt related to overflow")]
		public PromptSummary OverflowPrompt { get; set; }

		/// <summary>
		/// Parameters of preprocessor related to overflow
		/// </summary>
		[DataMember(Order = 36, IsRequired = true)]
		[Description("Parameters of preprocessor related to overflow")]
		public String OverflowPreprocessorParams { get; set; }

		/// <summary>
		/// Methods used for distributing items waiting in queue
		/// </summary>
		[DataMember(Order = 37, IsRequired = true)]
		[Description("Methods used for distributing items waiting in queue")]
		public DistributionMethod? DistributionMethod { get; set; }

		/// <summary>
		/// Queue's workflow
		/// </summary>
		[DataMember(Order = 38, IsRequired = true)]
		[Description("Queue's workflow")]
		public WorkflowSummary Workflow { get; set; }

		/// <summary>
		/// Indicates if queue members can extend their wrapup allowed time
		/// </summary>
		[DataMember(Order = 39, IsRequired = true)]
		[Description("Indicates if queue members can extend their wrapup allowed time")]
		public bool WrapupExtendable { get; set; }

		/// <summary>
		/// Queue members allowed wrapup time
		/// </summary>
		[DataMember(Order = 40, IsRequired = true)]
		[Description("Queue members allowed wrapup time")]
		public int WrapupTime { get; set; }

		/// <summary>
		/// Queue members address book settings
		/// </summary>
		[DataMember(Order = 41, IsRequired = true)]
		[Description("Queue members address book settings")]
		public AddressBookSettings AddressBookSettings { get; set; }

		/// <summary>
		/// Queue's external data
		/// </summary>
		[DataMember(Order = 43, IsRequired = true)]
		[Description("Queue's external data")]
		public object ExternalData { get; set; }

		/// <summary>
		/// Queue's security context
		/// </summary>
		[DataMember(Order = 44, IsRequired = true)]
		[Description("Queue's security context")]
		public SecurityContextSummary SecurityContext { get; set; }

		/// <summary>
		/// Queue's owner
		/// </summary>
		[DataMember(Order = 45, IsRequired = true)]
		[Description("Queue's owner")]
		public UserSummary OwnerUser { get; set; }

		/// <summary>
		/// Queue's related simple campaign
		/// </summary>
		[DataMember(Order = 46, IsRequired = true)]
		[Description("Queue's related simple campaign")]
		public CampaignSummary SimpleCampaign { get; set; }


		/// <summary>
		/// The queue's creator
		/// </summary>
		[DataMember(Order = 200, IsRequired = true)]
		[Description("The queue's creator")]
		public UserSummary CreatedBy { get; set; }

		/// <summary>
		/// The queue's creation time
		/// </summary>
		[DataMember(Order = 201, IsRequired = true)]
		[Description("The queue's creation time")]
		public DateTime Created { get; set; }

		/// <summary>
		/// The queue's last modificator
		/// </summary>
		[DataMember(Order = 202, IsRequired = true)]
		[Description("The queue's last modificator")]
		public UserSummary ModifiedBy { get; set; }

		/// <summary>
		/// The queue's last modification time
		/// </summary>
		[DataMember(Order = 203, IsRequired = true)]
		[Description("The queue's last modification time")]
		public DateTime Modified { get; set; }
	}


}
