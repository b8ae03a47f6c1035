namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Belnolia;

    /// <summary>
    /// Represents a queue summary 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a queue summary")]
    public class QueueSummary : Summary
    {
    }

    /// <summary>
    /// Represents queue data's updatable data 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents queue data's updatable data")]
    [TrackModifiedProperties(true)]
    public class QueueData
    {
        /// <summary>
        /// Queue's description 
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Queue's description")]
        public string Description { get; set; }

        /// <summary>
        /// Queue's wait resource 
        /// </summary>
        [DataMember(Order = 13, IsRequired = false)]
        [Description("Queue's wait resource")]
        public string WaitResource { get; set; }

        /// <summary>
        /// Queue's short code 
        /// </summary>
        [DataMember(Order = 14, IsRequired = false)]
        [Description("Queue's short code")]
        public string ShortCode { get; set; }

        /// <summary>
        /// Queue's administration group 
        /// </summary>
        [DataMember(Order = 16, IsRequired = false)]
        [Description("Queue's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Indicates the default service time for EWT compoutation 
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Indicates the default service time for EWT compoutation")]
        public int? EWTDefaultServiceTime { get; set; }

        /// <summary>
        /// Indicates the minimum number of items to keep in history for EWT computation 
        /// </summary>
        [DataMember(Order = 18, IsRequired = false)]
        [Description("Indicates the minimum number of items to keep in history for EWT computation")]
        public int? EWTHistoryLength { get; set; }

        /// <summary>
        /// Indicates the validiaty (in seconds) of items to keep in history for EWT computation 
        /// </summary>
        [DataMember(Order = 19, IsRequired = false)]
        [Description("Indicates the validiaty (in seconds) of items to keep in history for EWT computation")]
        public int? EWTHistoryDuration { get; set; }

        /// <summary>
        /// Indicates the maximum value of EWT 
        /// </summary>
        [DataMember(Order = 20, IsRequired = false)]
        [Description("Indicates the maximum value of EWT")]
        public int? MaxAllowedEWT { get; set; }

        /// <summary>
        /// Indicates if the contacts in queue are considered high priority 
        /// </summary>
        [DataMember(Order = 21, IsRequired = false)]
        [Description("Indicates if the contacts in queue are considered high priority")]
        public bool? HighPriority { get; set; }

        /// <summary>
        /// Indicates if profit evaluation must be computed for items in queue 
        /// </summary>
        [DataMember(Order = 22, IsRequired = false)]
        [Description("Indicates if profit evaluation must be computed for items in queue")]
        public bool? ProfitEvaluationActive { get; set; }

        /// <summary>
        /// Indicates first control point abscissa of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 23, IsRequired = false)]
        [Description("Indicates first control point abscissa of the profit evaluation curve")]
        public float? ProfitEvaluationTime0 { get; set; }

        /// <summary>
        /// Indicates second control point abscissa of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 24, IsRequired = false)]
        [Description("Indicates second control point abscissa of the profit evaluation curve")]
        public float? ProfitEvaluationTime1 { get; set; }

        /// <summary>
        /// Indicates third control point abscissa of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 25, IsRequired = false)]
        [Description("Indicates third control point abscissa of the profit evaluation curve")]
        public float? ProfitEvaluationTime2 { get; set; }

        /// <summary>
        /// Indicates fourth control point abscissa of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 26, IsRequired = false)]
        [Description("Indicates fourth control point abscissa of the profit evaluation curve")]
        public float? ProfitEvaluationTime3 { get; set; }

        /// <summary>
        /// Indicates first control point ordinate (percentage) of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 27, IsRequired = false)]
        [Description("Indicates first control point ordinate (percentage) of the profit evaluation curve")]
        public float? ProfitEvaluationCoef0 { get; set; }

        /// <summary>
        /// Indicates second control point ordinate (percentage) of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 28, IsRequired = false)]
        [Description("Indicates second control point ordinate (percentage) of the profit evaluation curve")]
        public float? ProfitEvaluationCoef1 { get; set; }

        /// <summary>
        /// Indicates third control point ordinate (percentage) of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 29, IsRequired = false)]
        [Description("Indicates third control point ordinate (percentage) of the profit evaluation curve")]
        public float? ProfitEvaluationCoef2 { get; set; }

        /// <summary>
        /// Indicates fourth control point ordinate (percentage) of the profit evaluation curve 
        /// </summary>
        [DataMember(Order = 30, IsRequired = false)]
        [Description("Indicates fourth control point ordinate (percentage) of the profit evaluation curve")]
        public float? ProfitEvaluationCoef3 { get; set; }

        /// <summary>
        /// Condition triggering overflow 
        /// </summary>
        [DataMember(Order = 31, IsRequired = false)]
        [Description("Condition triggering overflow")]
        public OverflowCondition? OverflowCondition { get; set; }

        /// <summary>
        /// Overflow condition parameters 
        /// </summary>
        [DataMember(Order = 32, IsRequired = false)]
        [Description("Overflow condition parameters")]
        public float? OverflowConditionParam { get; set; }

        /// <summary>
        /// Action taken when overflow is triggered 
        /// </summary>
        [DataMember(Order = 33, IsRequired = false)]
        [Description("Action taken when overflow is triggered")]
        public OverflowAction? OverflowAction { get; set; }

        /// <summary>
        /// Parameter for overflow action 
        /// </summary>
        [DataMember(Order = 34, IsRequired = false)]
        [Description("Parameter for overflow action")]
        public string OverflowParam { get; set; }

        /// <summary>
        /// Prompt related to overflow 
        /// </summary>
        [DataMember(Order = 35, IsRequired = false)]
        [Description("Prompt related to overflow")]
        public Nullable<Identifier> OverflowPrompt { get; set; }

        /// <summary>
        /// Parameters of preprocessor related to overflow 
        /// </summary>
        [DataMember(Order = 36, IsRequired = false)]
        [Description("Parameters of preprocessor related to overflow")]
        public string OverflowPreprocessorParams { get; set; }

        /// <summary>
        /// Methods used for distributing items waiting in queue 
        /// </summary>
        [DataMember(Order = 37, IsRequired = false)]
        [Description("Methods used for distributing items waiting in queue")]
        public DistributionMethod? DistributionMethod { get; set; }

        /// <summary>
        /// Queue's workflow 
        /// </summary>
        [DataMember(Order = 38, IsRequired = false)]
        [Description("Queue's workflow")]
        public Nullable<Identifier> Workflow { get; set; }

        /// <summary>
        /// Indicates if queue members can extend their wrapup allowed time 
        /// </summary>
        [DataMember(Order = 39, IsRequired = false)]
        [Description("Indicates if queue members can extend their wrapup allowed time")]
        public bool? WrapupExtendable { get; set; }

        /// <summary>
        /// Queue members allowed wrapup time 
        /// </summary>
        [DataMember(Order = 40, IsRequired = false)]
        [Description("Queue members allowed wrapup time")]
        public int? WrapupTime { get; set; }

        /// <summary>
        /// Queue members address book settings 
        /// </summary>
        [DataMember(Order = 41, IsRequired = false)]
        [Description("Queue members address book settings")]
        public AddressBookSettingsData AddressBookSettings { get; set; }

        /// <summary>
        /// Queue's external data 
        /// </summary>
        [DataMember(Order = 43, IsRequired = false)]
        [Description("Queue's external data")]
        public Object ExternalData { get; set; }

        /// <summary>
        /// Queue's security context 
        /// </summary>
        [DataMember(Order = 44, IsRequired = false)]
        [Description("Queue's security context")]
        public Nullable<Identifier> SecurityContext { get; set; }

        /// <summary>
        /// Queue's owner 
        /// </summary>
        [DataMember(Order = 45, IsRequired = false)]
        [Description("Queue's owner")]
        public Nullable<Identifier> OwnerUser { get; set; }

        /// <summary>
        /// Queue's related simple campaign 
        /// </summary>
        [DataMember(Order = 46, IsRequired = false)]
        [Description("Queue's related simple campaign")]
        public Nullable<Identifier> SimpleCampaign { get; set; }
    }
}
