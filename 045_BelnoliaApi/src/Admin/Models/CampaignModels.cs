using Belnolia.Api.Models;
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a campaign
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents a campaign")]
    public class Campaign : IAdministeredObject
    {
        /// <summary>
        /// The campaign's identifier
        /// </summary>
        [Description("The campaign's identifier")]
        [DataMember(IsRequired = true, Order = 0)]
        public string Id { get; set; }
        /// <summary>
        /// The campaign's state
        /// </summary>
        [Description("The campaign's state")]
        [DataMember(IsRequired = true, Order = 1)]
        public AdminObjectState State { get; set; }
        /// <summary>
        /// The campaign's timestamp
        /// </summary>
        [Description("The campaign's timestamp")]
        [DataMember(IsRequired = true, Order = 2)]
        public byte[] TimeStamp { get; set; }
        /// <summary>
        /// Campaign's description
        /// </summary>
        [Description("Campaign's description")]
        [DataMember(IsRequired = true, Order = 3)]
        public string Description { get; set; }
        /// <summary>
        /// Campaign's administration group
        /// </summary>
        [Description("Campaign's administration group")]
        [DataMember(IsRequired = true, Order = 4)]
        public string GroupKey { get; set; }
        /// <summary>
        /// Indicates if the campaign is advanced
        /// </summary>
        [Description("Indicates if the campaign is advanced")]
        [DataMember(IsRequired = true, Order = 5)]
        public bool Advanced { get; set; }
        /// <summary>
        /// Campaign's custom configuration
        /// </summary>
        [Description("Campaign's custom configuration")]
        [DataMember(IsRequired = true, Order = 6)]
        public object CustomConfig { get; set; }
        /// <summary>
        /// Campaign's external data
        /// </summary>
        [Description("Campaign's external data")]
        [DataMember(IsRequired = true, Order = 7)]
        public object ExternalData { get; set; }
        /// <summary>
        /// Campaign's appointement context
        /// </summary>
        [Description("Campaign's appointement context")]
        [DataMember(IsRequired = true, Order = 8)]
        public AppointmentsContextSummary AppointmentsContext { get; set; }
        /// <summary>
        /// Campaign's import export plugin
        /// </summary>
        [Description("Campaign's import export plugin")]
        [DataMember(IsRequired = true, Order = 9)]
        public string ImportExportPlugin { get; set; }
        /// <summary>
        /// Campaign's export fields settings
        /// </summary>
        [Description("Campaign's export fields settings")]
        [DataMember(IsRequired = true, Order = 10)]
        public string ExportFields { get; set; }
        /// <summary>
        /// Campaign's number format
        /// </summary>
        [Description("Campaign's number format")]
        [DataMember(IsRequired = true, Order = 11)]
        public NumberFormatSummary NumberFormat { get; set; }
        /// <summary>
        /// Indicates if recording sould be automatically started
        /// </summary>
        [Description("Indicates if recording sould be automatically started")]
        [DataMember(IsRequired = true, Order = 12)]
        public Nullable<bool> AutomaticRecording { get; set; }
        /// <summary>
        /// Campaign's database name
        /// </summary>
        [Description("Campaign's database name")]
        [DataMember(IsRequired = true, Order = 13)]
        public string DatabaseName { get; set; }
        /// <summary>
        /// Campaign's user table name
        /// </summary>
        [Description("Campaign's user table name")]
        [DataMember(IsRequired = true, Order = 14)]
        public string UserTable { get; set; }
        /// <summary>
        /// Campaign's system table name
        /// </summary>
        [Description("Campaign's system table name")]
        [DataMember(IsRequired = true, Order = 15)]
        public string SystemTable { get; set; }
        /// <summary>
        /// Campaign's quotas table name
        /// </summary>
        [Description("Campaign's quotas table name")]
        [DataMember(IsRequired = true, Order = 16)]
        public string QuotasTable { get; set; }
        /// <summary>
        /// Campaign's security context
        /// </summary>
        [Description("Campaign's security context")]
        [DataMember(IsRequired = true, Order = 17)]
        public SecurityContextSummary SecurityContext { get; set; }
        /// <summary>
        /// Campaign's owner
        /// </summary>
        [Description("Campaign's owner")]
        [DataMember(IsRequired = true, Order = 18)]
        public UserSummary OwnerUser { get; set; }
        /// <summary>
        /// Campaign's quotas granularity
        /// </summary>
        [Description("Campaign's quotas granularity")]
        [DataMember(IsRequired = true, Order = 19)]
        public int QuotasGranularity { get; set; }
        /// <summary>
        /// Campaign's quotas maximum delays
        /// </summary>
        [Description("Campaign's quotas maximum delays")]
        [DataMember(IsRequired = true, Order = 20)]
        public int QuotasMaximumDelay { get; set; }
        /// <summary>
        /// Campaign's quotas minimum delays
        /// </summary>
        [Description("Campaign's quotas minimum delays")]
        [DataMember(IsRequired = true, Order = 21)]
        public int QuotasMinimumDelay { get; set; }
        /// <summary>
        /// Indicates if time related field is related to present time
        /// </summary>
        [Description("Indicates if time related field is related to present time")]
        [DataMember(IsRequired = true, Order = 22)]
        public bool QuotasTimeRelatedFieldIsNow { get; set; }
        /// <summary>
        /// Campaign's quota time related field
        /// </summary>
        [Description("Campaign's quota time related field")]
        [DataMember(IsRequired = true, Order = 23)]
        public string QuotasTimeRelatedField { get; set; }
        /// <summary>
        /// Campaign's workflow
        /// </summary>
        [Description("Campaign's workflow")]
        [DataMember(IsRequired = true, Order = 24)]
        public WorkflowSummary Workflow { get; set; }
        /// <summary>
        /// Campaign's GDPR provider
        /// </summary>
        [Description("Campaign's GDPR provider")]
        [DataMember(IsRequired = true, Order = 25)]
        public GDPRProviderSummary GDPRProvider { get; set; }
        /// <summary>
        /// Campaign's qualifications
        /// </summary>
        [Description("Campaign's qualifications")]
        [DataMember(IsRequired = true, Order = 26)]
        public QualificationSummary Qualifications { get; set; }

        /// <summary>
        /// The campaign's creator
        /// </summary>
        [Description("The campaign's creator")]
        [DataMember(IsRequired = true, Order = 200)]
        public UserSummary CreatedBy { get; set; }
        /// <summary>
        /// The campaign's creation time
        /// </summary>
        [Description("The campaign's creation time")]
        [DataMember(IsRequired = true, Order = 201)]
        public DateTime Created { get; set; }
        /// <summary>
        /// The campaign's last modificator
        /// </summary>
        [Description("The campaign's last modificator")]
        [DataMember(IsRequired = true, Order = 202)]
        public UserSummary ModifiedBy { get; set; }
        /// <summary>
        /// The campaign's last modification time
        /// </summary>
        [Description("The campaign's last modification time")]
        [DataMember(IsRequired = true, Order = 203)]
        public DateTime Modified { get; set; }
    }

    [DataContract]
    [Serializable]
    [Description("Represents campaign's creation data")]
    [TrackModifiedProperties(true)]
    public class CampaignCreationData 
    {
        /// <summary>
        /// Campaign's description
        /// </summary>
        [Description("Campaign's description")]
        [DataMember(IsRequired = true, Order = 3)]
        public string Description { get; set; }
        /// <summary>
        /// Campaign's administration group
        /// </summary>
        [Description("Campaign's administration group")]
        [DataMember(IsRequired = false, Order = 4)]
        public string GroupKey { get; set; }
        /// <summary>
        /// Indicates if the campaign is advanced
        /// </summary>
        [DefaultValue(false)]
        [Description("Indicates if the campaign is advanced")]
        [DataMember(IsRequired = false, Order = 5, EmitDefaultValue = true)]
        public Nullable<bool> Advanced { get; set; }
        /// <summary>
        /// Campaign's custom configuration
        /// </summary>
        [Description("Campaign's custom configuration")]
        [DataMember(IsRequired = false, Order = 6)]
        public object CustomConfig { get; set; }
        /// <summary>
        /// Campaign's external data
        /// </summary>
        [Description("Campaign's external data")]
        [DataMember(IsRequired = false, Order = 7)]
        public object ExternalData { get; set; }
        /// <summary>
        /// Campaign's appointement context
        /// </summary>
        [Description("Campaign's appointement context")]
        [DataMember(IsRequired = false, Order = 8)]
        public Nullable<Identifier> AppointmentsContext { get; set; }
        /// <summary>
        /// Campaign's import export plugin
        /// </summary>
        [Description("Campaign's import export plugin")]
        [DataMember(IsRequired = false, Order = 9)]
        public string ImportExportPlugin { get; set; }
        /// <summary>
        /// Campaign's export fields settings
        /// </summary>
        [Description("Campaign's export fields settings")]
        [DataMember(IsRequired = false, Order = 10)]
        public string ExportFields { get; set; }
        /// <summary>
        /// Campaign's number format
        /// </summary>
        [Description("Campaign's number format")]
        [DataMember(IsRequired = false, Order = 11)]
        public Nullable<Identifier> NumberFormat { get; set; }
        /// <summary>
        /// Indicates if recording sould be automatically started
        /// </summary>
        [Description("Indicates if recording sould be automatically started")]
        [DataMember(IsRequired = false, Order = 12)]
        public Nullable<bool> AutomaticRecording { get; set; }
        /// <summary>
        /// Campaign's database name
        /// </summary>
        [Description("Campaign's database name")]
        [DataMember(IsRequired = false, Order = 13)]
        public string DatabaseName { get; set; }
        /// <summary>
        /// Campaign's user table name
        /// </summary>
        [Description("Campaign's user table name")]
        [DataMember(IsRequired = false, Order = 14)]
        public string UserTable { get; set; }
        /// <summary>
        /// Campaign's system table name
        /// </summary>
        [Description("Campaign's system table name")]
        [DataMember(IsRequired = false, Order = 15)]
        public string SystemTable { get; set; }
        /// <summary>
        /// Campaign's quotas table name
        /// </summary>
        [Description("Campaign's quotas table name")]
        [DataMember(IsRequired = false, Order = 16)]
        public string QuotasTable { get; set; }
        /// <summary>
        /// Campaign's security context
        /// </summary>
        [Description("Campaign's security context")]
        [DataMember(IsRequired = false, Order = 17)]
        public Nullable<Identifier> SecurityContext { get; set; }
        /// <summary>
        /// Campaign's owner
        /// </summary>
        [Description("Campaign's owner")]
        [DataMember(IsRequired = false, Order = 18)]
        public Nullable<Identifier> OwnerUser { get; set; }
        /// <summary>
        /// Campaign's quotas granularity
        /// </summary>
        [DefaultValue(0)]
        [Description("Campaign's quotas granularity")]
        [DataMember(IsRequired = false, Order = 19, EmitDefaultValue = true)]
        public Nullable<int> QuotasGranularity { get; set; }
        /// <summary>
        /// Campaign's quotas maximum delays
        /// </summary>
        [DefaultValue(0)]
        [Description("Campaign's quotas maximum delays")]
        [DataMember(IsRequired = false, Order = 20, EmitDefaultValue = true)]
        public Nullable<int> QuotasMaximumDelay { get; set; }
        /// <summary>
        /// Campaign's quotas minimum delays
        /// </summary>
        [DefaultValue(0)]
        [Description("Campaign's quotas minimum delays")]
        [DataMember(IsRequired = false, Order = 21, EmitDefaultValue = true)]
        public Nullable<int> QuotasMinimumDelay { get; set; }
        /// <summary>
        /// Indicates if time related field is related to present time
        /// </summary>
        [Description("Indicates if time related field is related to present time")]
        [DataMember(IsRequired = false, Order = 22)]
        public Nullable<bool> QuotasTimeRelatedFieldIsNow { get; set; }
        /// <summary>
        /// Campaign's quota time related field
        /// </summary>
        [Description("Campaign's quota time related field")]
        [DataMember(IsRequired = false, Order = 23)]
        public string QuotasTimeRelatedField { get; set; }
        /// <summary>
        /// Campaign's workflow
        /// </summary>
        [Description("Campaign's workflow")]
        [DataMember(IsRequired = false, Order = 24)]
        public Nullable<Identifier> Workflow { get; set; }
        /// <summary>
        /// Campaign's GDPR provider
        /// </summary>
        [Description("Campaign's GDPR provider")]
        [DataMember(IsRequired = false, Order = 25)]
        public Nullable<Identifier> GDPRProvider { get; set; }
        /// <summary>
        /// Campaign's qualifications
        /// </summary>
        [Description("Campaign's qualifications")]
        [DataMember(IsRequired = false, Order = 26)]
        public Nullable<Identifier> Qualifications { get; set; }
    }
}
