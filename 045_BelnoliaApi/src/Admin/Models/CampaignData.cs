/*
 * Declares the data contracts for campaigns and their fields: a field update payload, a field
 * creation payload, a full field read shape, a field summary, a quota definition and the updatable
 * campaign settings. The three field shapes use the same DataMember Order number for the same
 * member, from Name at 1 to Quota at 9. A member therefore keeps one position in whichever shape
 * is serialized. The update and creation shapes use nullable or reference types and optional
 * members. The read shape makes every member required and its value members non-nullable.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
	#region Fields

    /// <summary>
    /// Carries only Meaning and GDPRProperty, at orders 5 and 6, the same orders those members have
    /// in CampaignFieldCreationData and CampaignField.
    /// </summary>
    [Serializable]
    [DataContractAttribute, Description("Represents field data's updatable data"), TrackModifiedProperties(true)]
	public class CampaignFieldData
	{
        /// <summary>
        /// Nullable, so a payload that omits Meaning leaves it null instead of the enum's zero
        /// value, and the two cases stay distinguishable.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false), Description("Field's user meaning")]
        public CampaignFieldMeaning? Meaning { get; set; }

        [DataMember(Order = 6, IsRequired = false), Description("Field's associated GDPR property")]
        public string GDPRProperty { get; set; }
    }

    [Serializable]
    [DataContractAttribute, Description("Represents field's creation data"), TrackModifiedProperties(true)]
    public class CampaignFieldCreationData
	{
        /// <summary>
        /// Name is required, so deserializing creation data whose document lacks a Name element
        /// throws a SerializationException. SourceName below may be left out.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true), Description("Field's name")]
        public string Name { get; set; }

        [DataMember(Order = 2, IsRequired = false), Description("Field's name in import source")]
        public string SourceName { get; set; }

        /// <summary>
        /// Type is required and non-nullable, so the payload must state a DBType; there is no null
        /// state to fall back on.
        /// </summary>
        [DataMember(Order = 3, IsRequired = true), Description("Field's type")]
        public DBType Type { get; set; }

        /// <summary>
        /// DefaultValue(-1) is component-model metadata only and never assigns the property. An
        /// omitted Length therefore deserializes as null, not -1. Because EmitDefaultValue is true,
        /// a null Length is still written out, as a nil element.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false, EmitDefaultValue = true), Description("Field's length"), DefaultValue(-1)]
        public int? Length { get; set; }

        /// <summary>
        /// As with Length, DefaultValue(None) does not initialise Meaning: a fresh instance or an
        /// omitted element leaves it null.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false, EmitDefaultValue = true), Description("Field's user meaning"), DefaultValue(CampaignFieldMeaning.None)]
        public CampaignFieldMeaning? Meaning { get; set; }

        [DataMember(Order = 6, IsRequired = false), Description("Field's associated GDPR property")]
        public string GDPRProperty { get; set; }

        /// <summary>
        /// Unique and Indexed are nullable bools. An omitted element yields null rather than the
        /// false named in DefaultValue, so null, false and true are three distinct states.
        /// </summary>
        [DataMember(Order = 7, IsRequired = false, EmitDefaultValue = true), Description("Indicate if the field is assocaited to a unique constraint"), DefaultValue(false)]
        public bool? Unique { get; set; }

        [DataMember(Order = 8, IsRequired = false, EmitDefaultValue = true), Description("Indiate if the field is indexed"), DefaultValue(false)]
        public bool? Indexed { get; set; }

        /// <summary>
        /// Optional reference, so a field can be created with Quota left null.
        /// </summary>
        [DataMember(Order = 9, IsRequired = false), Description("Defines the quotas related to the field")]
        public QuotaDefinition Quota { get; set; }
    }
 

	/// <summary>
	/// Every one of the ten members is required, so a document that omits any of them fails to
	/// deserialize. Length, Meaning, Unique and Indexed are non-nullable and always carry a value.
	/// The string members and Quota can still be written as nil.
	/// </summary>
	[Serializable]
	[DataContractAttribute, Description("Represents a campaign's field")]
    public class CampaignField
	{
        /// <summary>
        /// Id takes order 0, ahead of the orders 1 to 9 shared with CampaignFieldCreationData,
        /// which has no Id member.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true), Description("The field's identifier")]
        public string Id { get; set; }

        [DataMember(Order = 1, IsRequired = true), Description("Field's name")]
        public string Name { get; set; }

        [DataMember(Order = 2, IsRequired = true), Description("Field's name in import source")]
        public string SourceName { get; set; }

        [DataMember(Order = 3, IsRequired = true), Description("Field's type")]
        public DBType Type { get; set; }

        [DataMember(Order = 4, IsRequired = true), Description("Field's length")]
        public int Length { get; set; }

        [DataMember(Order = 5, IsRequired = true), Description("Field's user meaning")]
        public CampaignFieldMeaning Meaning { get; set; }

        [DataMember(Order = 6, IsRequired = true), Description("Field's associated GDPR property")]
        public string GDPRProperty { get; set; }

        [DataMember(Order = 7, IsRequired = true), Description("Indicate if the field is assocaited to a unique constraint")]
        public bool Unique { get; set; }

        [DataMember(Order = 8, IsRequired = true), Description("Indiate if the field is indexed")]
        public bool Indexed { get; set; }

        [DataMember(Order = 9, IsRequired = true), Description("Defines the quotas related to the field")]
        public QuotaDefinition Quota { get; set; }
    }

	/// <summary>
	/// Adds no members: Id, Uri and Description come from Summary. Only its type, and so its data
	/// contract name, sets it apart from other summaries.
	/// </summary>
	[Serializable]
	[DataContractAttribute, Description("Represents a campaign's field summary")]
    public class CampaignFieldSummary : Summary
    {
    }

    /// <summary>
    /// Uses public fields instead of properties; DataMember serializes them the same way. All four
    /// are required, and Target is a plain int, so an unset definition carries 0.
    /// </summary>
    [Serializable]
    [DataContractAttribute, Description("Represents a field's quota definition")]
    public class QuotaDefinition
    {
        [DataMember(Order = 1, IsRequired = true), Description("Quota computation method")]
        public CampaignQuotaComputationMethod ComputationMethod;
        [DataMember(Order = 2, IsRequired = true), Description("Quota target comutation method")]
        public CampaignQuotaTargetComputationMethod TargetComputationMethod;
        [DataMember(Order = 3, IsRequired = true), Description("Quota target")]
        public int Target;
        [DataMember(Order = 4, IsRequired = true), Description("Quota formula")]
        public string QuotaFormula;
    }

	#endregion

	#region Campaign
  
    /// <summary>
    /// Orders here start at 3 and run to 26. Every member is optional and able to hold null, so a
    /// payload can carry any subset of the campaign settings.
    /// </summary>
    [Serializable]
    [DataContractAttribute, Description("Represents campaign data's updatable data"), TrackModifiedProperties(true)]
    public class CampaignData
    {
        [DataMember(Order = 3, IsRequired = false), Description("Campaign's description")]
        public string Description { get; set; }

        [DataMember(Order = 4, IsRequired = false), Description("Campaign's administration group")]
        public string GroupKey { get; set; }

        [DataMember(Order = 5, IsRequired = false), Description("Indicates if the campaign is advanced")]
        public bool? Advanced { get; set; }

        /// <summary>
        /// CustomConfig and ExternalData are typed as object. The serializer must be able to
        /// resolve whatever runtime type is stored there, or serialization fails.
        /// </summary>
        [DataMember(Order = 6, IsRequired = false), Description("Campaign's custom configuration")]
        public object CustomConfig { get; set; }

        [DataMember(Order = 7, IsRequired = false), Description("Campaign's external data")]
        public object ExternalData { get; set; }

        /// <summary>
        /// A nullable Identifier keeps null apart from an Identifier value whose Id and Uri are
        /// both null.
        /// </summary>
        [DataMember(Order = 8, IsRequired = false), Description("Campaign's appointement context")]
        public Identifier? AppointmentsContext { get; set; }

        [DataMember(Order = 9, IsRequired = false), Description("Campaign's import export plugin")]
        public string ImportExportPlugin { get; set; }

        [DataMember(Order = 10, IsRequired = false), Description("Campaign's export fields settings")]
        public string ExportFields { get; set; }

        [DataMember(Order = 11, IsRequired = false), Description("Campaign's number format")]
        public Identifier? NumberFormat { get; set; }

        [DataMember(Order = 12, IsRequired = false), Description("Indicates if recording sould be automatically started")]
        public bool? AutomaticRecording { get; set; }
    
        [DataMember(Order = 13, IsRequired = false), Description("Campaign's database name")]
        public string DatabaseName { get; set; }

        [DataMember(Order = 14, IsRequired = false), Description("Campaign's user table name")]
        public string UserTable { get; set; }

        [DataMember(Order = 15, IsRequired = false), Description("Campaign's system table name")]
        public string SystemTable { get; set; }

        [DataMember(Order = 16, IsRequired = false), Description("Campaign's quotas table name")]
        public string QuotasTable { get; set; }

        [DataMember(Order = 17, IsRequired = false), Description("Campaign's security context")]
        public Identifier? SecurityContext { get; set; }

        [DataMember(Order = 18, IsRequired = false), Description("Campaign's owner")]
        public Identifier? OwnerUser { get; set; }

        /// <summary>
        /// The three quota timing values are nullable ints with no range checked here, so zero or
        /// negative values pass through unchanged.
        /// </summary>
        [DataMember(Order = 19, IsRequired = false), Description("Campaign's quotas granularity")]
        public int? QuotasGranularity { get; set; }

        [DataMember(Order = 20, IsRequired = false), Description("Campaign's quotas maximum delays")]
        public int? QuotasMaximumDelay { get; set; }

        [DataMember(Order = 21, IsRequired = false), Description("Campaign's quotas minimum delays")]
        public int? QuotasMinimumDelay { get; set; }

        /// <summary>
        /// QuotasTimeRelatedFieldIsNow and QuotasTimeRelatedField are set independently, and
        /// nothing in this type keeps the two consistent.
        /// </summary>
        [DataMember(Order = 22, IsRequired = false), Description("Indicates if time related field is related to present time")]
        public bool? QuotasTimeRelatedFieldIsNow { get; set; }

        [DataMember(Order = 23, IsRequired = false), Description("Campaign's quota time related field")]
        public string QuotasTimeRelatedField { get; set; }

        [DataMember(Order = 24, IsRequired = false), Description("Campaign's workflow")]
        public Identifier? Workflow { get; set; }

        [DataMember(Order = 25, IsRequired = false), Description("Campaign's GDPR provider")]
        public Identifier? GDPRProvider { get; set; }

        [DataMember(Order = 26, IsRequired = false), Description("Campaign's qualifications")]
        public Identifier? Qualifications { get; set; }
   }
    #endregion
}
