/*
 * Defines the serializable data contracts for skills, agent–skill links, users, agents and
 * transactions, together with the enums and the IAdministeredObject interface they use. Skills,
 * users and agents each come in three shapes: a creation payload, an update payload whose members
 * are all optional, and a full object. The full object adds Id, State, a byte-array TimeStamp and
 * creator/modifier audit members at Order 200 to 203. Most matching members share the same
 * DataMember Order number across the three shapes. The types hold no logic: DataContractSerializer
 * takes member layout from Order and required-ness from IsRequired, and the Description text
 * labels types and members.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;    

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Payload holding only Level. Because IsRequired is true, DataContractSerializer throws on an
    /// incoming message that lacks a Level element, even though the class also carries
    /// TrackModifiedProperties.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents agent's knowledge about a skill")]
    [TrackModifiedProperties(true)]
    public class SkillAgentData
    {
        /// <summary>
        /// A float, so it keeps about seven significant digits. Being required and a value type, it
        /// is emitted as 0 when never set.
        /// </summary>
        [DataMember(Order=1, IsRequired=true)]
        [Description("The agent's knowledge of skill")]
        public float Level { get; set; }
    }
    
    /// <summary>
    /// Full object for an agent's knowledge of a skill that names the agent through AgentSummary,
    /// whereas AgentSkill names the skill. Every other member sits at the same Order number in both
    /// classes.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents the agent's knowledge about a skill")]
    public class SkillAgent : IAdministeredObject
    {
        [DataMember(Order=1, IsRequired=true)]
        [Description("The related agent")]
        public AgentSummary Agent { get; set; }
        [DataMember(Order=2, IsRequired=true)]
        [Description("The agent skill's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order=3, IsRequired=true)]
        [Description("The agent's knowledge of skill")]
        public float Level { get; set; }
        /// <summary>
        /// Satisfies IAdministeredObject.TimeStamp. As an array it stays null until assigned, and a
        /// required member that is null is still written, as an element marked nil.
        /// </summary>
        [DataMember(Order=4, IsRequired=true)]
        [Description("The agent skill's timestamp")]
        public byte[] TimeStamp { get; set; }
        /// <summary>
        /// The audit members use Order 200 to 203, far above the content members. They therefore
        /// serialize last, whatever content orders lie below them.
        /// </summary>
        [DataMember(Order=200, IsRequired=true)]
        [Description("The agent skill's creator")]
        public UserSummary CreatedBy { get; set; }
        /// <summary>
        /// A value type, so an unset value is DateTime.MinValue, and it is still emitted because
        /// the member is required.
        /// </summary>
        [DataMember(Order=201, IsRequired=true)]
        [Description("The agent skill's creation time")]
        public System.DateTime Created { get; set; }
        [DataMember(Order=202, IsRequired=true)]
        [Description("The agent skill's last modificator")]
        public UserSummary ModifiedBy { get; set; }
        [DataMember(Order=203, IsRequired=true)]
        [Description("The agent skill's last modification time")]
        public System.DateTime Modified { get; set; }
    }
    
    /// <summary>
    /// Adds no members, so its contract carries only what Summary declares. The separate class
    /// gives it its own data contract name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AgentSkillSummary : Summary
    {
    }

    /// <summary>
    /// Member for member and Order for Order identical to SkillAgentData, but serialized under its
    /// own contract name.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents agent's knowledge about a skill")]
    [TrackModifiedProperties(true)]
    public class AgentSkillData
    {
        [DataMember(Order=1, IsRequired=true)]
        [Description("The agent's knowledge of skill")]
        public float Level { get; set; }
    }

    /// <summary>
    /// Counterpart of SkillAgent: SkillSummary takes the place of the agent, with State, Level,
    /// TimeStamp and the audit members at unchanged Order numbers.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents the agent's knowledge about a skill")]
    public class AgentSkill : IAdministeredObject
    {
        [DataMember(Order=1, IsRequired=true)]
        [Description("The related skill")]
        public SkillSummary Skill { get; set; }
        [DataMember(Order=2, IsRequired=true)]
        [Description("The agent skill's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order=3, IsRequired=true)]
        [Description("The agent's knowledge of skill")]
        public float Level { get; set; }
        [DataMember(Order=4, IsRequired=true)]
        [Description("The agent skill's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order=200, IsRequired=true)]
        [Description("The agent skill's creator")]
        public UserSummary CreatedBy { get; set; }
        [DataMember(Order=201, IsRequired=true)]
        [Description("The agent skill's creation time")]
        public System.DateTime Created { get; set; }
        [DataMember(Order=202, IsRequired=true)]
        [Description("The agent skill's last modificator")]
        public UserSummary ModifiedBy { get; set; }
        [DataMember(Order=203, IsRequired=true)]
        [Description("The agent skill's last modification time")]
        public System.DateTime Modified { get; set; }
    }
    
    /// <summary>
    /// Empty subclass of Summary, used as the type of AgentSkill.Skill.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a skill summary")]
    public class SkillSummary : Summary
    {
    }

    /// <summary>
    /// Update payload for a skill. Every member has IsRequired=false, so a message may carry any
    /// subset of the three. Id, State, TimeStamp and the audit members are absent, so this shape
    /// cannot set them.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents skill data's updatable data")]
    [TrackModifiedProperties(true)]
    public class SkillData
    {
        [DataMember(Order=12, IsRequired=false)]
        [Description("Skill's description")]
        public string Description { get; set; }
        [DataMember(Order=15, IsRequired=false)]
        [Description("Skill's administration group")]
        public string GroupKey { get; set; }
        /// <summary>
        /// Typed as object, so DataContractSerializer writes the runtime type into the message. A
        /// primitive such as a string or int passes as is, while a runtime type that is neither
        /// primitive nor registered as a known type makes serialization fail.
        /// </summary>
        [DataMember(Order=17, IsRequired=false)]
        [Description("Skill's external data")]
        public object ExternalData { get; set; }
    }

    /// <summary>
    /// Same members and Order numbers as SkillData, except that Description is required: a create
    /// message with no Description element fails to deserialize.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents skill's creation data")]
    [TrackModifiedProperties(true)]
    public class SkillCreationData
    {
        [DataMember(Order=12, IsRequired=true)]
        [Description("Skill's description")]
        public string Description { get; set; }
        [DataMember(Order=15, IsRequired=false)]
        [Description("Skill's administration group")]
        public string GroupKey { get; set; }
        [DataMember(Order=17, IsRequired=false)]
        [Description("Skill's external data")]
        public object ExternalData { get; set; }
    }
    
    /// <summary>
    /// Full skill. It adds Id at Order 0, then State and TimeStamp at 1 and 2, ahead of the content
    /// members at 12, 15 and 17, and marks every member required.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a skill")]
    public class Skill : IAdministeredObject
    {
        [DataMember(Order=0, IsRequired=true)]
        [Description("The skill's identifier")]
        public string Id { get; set; }
        [DataMember(Order=1, IsRequired=true)]
        [Description("The skill's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order=2, IsRequired=true)]
        [Description("The skill's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order=12, IsRequired=true)]
        [Description("Skill's description")]
        public string Description { get; set; }
        [DataMember(Order=15, IsRequired=true)]
        [Description("Skill's administration group")]
        public string GroupKey { get; set; }
        [DataMember(Order=17, IsRequired=true)]
        [Description("Skill's external data")]
        public object ExternalData { get; set; }
        [DataMember(Order=200, IsRequired=true)]
        [Description("The skill's creator")]
        public UserSummary CreatedBy { get; set; }
        [DataMember(Order=201, IsRequired=true)]
        [Description("The skill's creation time")]
        public System.DateTime Created { get; set; }
        [DataMember(Order=202, IsRequired=true)]
        [Description("The skill's last modificator")]
        public UserSummary ModifiedBy { get; set; }
        [DataMember(Order=203, IsRequired=true)]
        [Description("The skill's last modification time")]
        public System.DateTime Modified { get; set; }
    }

    /// <summary>
    /// Unlike the other summaries, it does not derive from Summary and declares Id and Uri itself.
    /// Neither member sets IsRequired, so both default to optional.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a transaction summary")]
    public class TransactionSummary
    {
        [DataMember(Order=0)]
        [Description("The object's identifier")]
        public string Id { get; set; }
        [DataMember(Order=1)]
        [Description("The URI to access object's details")]
        public System.Uri Uri { get; set; }
    }
    
    /// <summary>
    /// All three members are required. Operations is a plain int, so an unset count goes out as 0.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a transaction")]
    public class Transaction
    {
    	[DataMember(Order=0, IsRequired=true)]
    	[Description("The transaction's identifier")]
    	public string Id { get; set; }
    	[DataMember(Order=1, IsRequired=true)]
    	[Description("The transaction owner")]
    	public string Owner { get; set; }
    	[DataMember(Order=2, IsRequired=true)]
    	[Description("Number of operations related to the transaction")]
    	public int Operations { get; set; }
    }

    /// <summary>
    /// Type of every CreatedBy and ModifiedBy member in this file, and of Agent.User.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a user summary")]
    public class UserSummary : Summary
    {
    }
    
    /// <summary>
    /// Update payload for a user with every member optional. Unlike User, it includes Password at
    /// Order 19 and takes the profile as an Identifier? at Order 20 rather than as a summary.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents user updatable data")]
    [TrackModifiedProperties(true)]
    public class UserData
    {
        [DataMember(Order=10, IsRequired=false)]
        [Description("User's account")]
        public string Account { get; set; }
        [DataMember(Order=12, IsRequired=false)]
        [Description("User's description")]
        public string Description { get; set; }
        [DataMember(Order=13, IsRequired=false)]
        [Description("User's firstname")]
        public string FirstName { get; set; }
        [DataMember(Order=14, IsRequired=false)]
        [Description("User's firstname")]
        public string LastName { get; set; }
        [DataMember(Order=15, IsRequired=false)]
        [Description("User's administration group")]
        public string GroupKey { get; set; }
        [DataMember(Order=16, IsRequired=false)]
        [Description("User's GUI language preference")]
        public string GuiLanguage { get; set; }
        [DataMember(Order=17, IsRequired=false)]
        [Description("User's external data")]
        public object ExternalData { get; set; }
        [DataMember(Order=18, IsRequired=false)]
        [Description("User's external identifier")]
        public string ExternalEmployeeId { get; set; }
        /// <summary>
        /// User declares no Password member, so this value has no counterpart in the full object.
        /// </summary>
        [DataMember(Order=19, IsRequired=false)]
        [Description("User's password")]
        public string Password { get; set; }
        /// <summary>
        /// Given by identifier here, where User carries a UserProfileSummary. The nullable form
        /// lets the member hold no value.
        /// </summary>
        [DataMember(Order=20, IsRequired=false)]
        [Description("User's profile identifier")]
        public Identifier? Profile { get; set; }
    }

    /// <summary>
    /// Creation payload that mirrors UserData member for member and Order for Order. Only Account
    /// is required, so a create message without Account fails to deserialize.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents user creation data")]
    [TrackModifiedProperties(true)]
    public class UserCreationData
    {
        [DataMember(Order=10, IsRequired=true)]
        [Description("User's account")]
        public string Account { get; set; }
        [DataMember(Order=12, IsRequired=false)]
        [Description("User's description")]
        public string Description { get; set; }
        [DataMember(Order=13, IsRequired=false)]
        [Description("User's firstname")]
        public string FirstName { get; set; }
        [DataMember(Order=14, IsRequired=false)]
        [Description("User's firstname")]
        public string LastName { get; set; }
        [DataMember(Order=15, IsRequired=false)]
        [Description("User's administration group")]
        public string GroupKey { get; set; }
        [DataMember(Order=16, IsRequired=false)]
        [Description("User's GUI language preference")]
        public string GuiLanguage { get; set; }
        [DataMember(Order=17, IsRequired=false)]
        [Description("User's external data")]
        public object ExternalData { get; set; }
        [DataMember(Order=18, IsRequired=false)]
        [Description("User's external identifier")]
        public string ExternalEmployeeId { get; set; }
        [DataMember(Order=19, IsRequired=false)]
        [Description("User's password")]
        public string Password { get; set; }
        /// <summary>
        /// Written fully qualified, yet it names the same Identifier type as UserData.Profile,
        /// because both classes live in that namespace.
        /// </summary>
        [DataMember(Order=20, IsRequired=false)]
        [Description("User's profile identifier")]
        public Belnolia.Api.Admin.Models.Identifier? Profile { get; set; }
    }
    
    /// <summary>
    /// Full user: Id, State and TimeStamp come first, every member is required, the profile is a
    /// summary, and there is no Password member.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a user")]
    public class User : IAdministeredObject
    {
        [DataMember(Order=0, IsRequired=true)]
        [Description("The user's identifier")]
        public string Id { get; set; }
        [DataMember(Order=1, IsRequired=true)]
        [Description("The user's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order=2, IsRequired=true)]
        [Description("The user's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order=10, IsRequired=true)]
        [Description("User's account")]
        public string Account { get; set; }
        [DataMember(Order=12, IsRequired=true)]
        [Description("User's description")]
        public string Description { get; set; }
        [DataMember(Order=13, IsRequired=true)]
        [Description("User's firstname")]
        public string FirstName { get; set; }
        [DataMember(Order=14, IsRequired=true)]
        [Description("User's firstname")]
        public string LastName { get; set; }
        [DataMember(Order=15, IsRequired=true)]
        [Description("User's administration group")]
        public string GroupKey { get; set; }
        [DataMember(Order=16, IsRequired=true)]
        [Description("User's GUI language preference")]
        public string GuiLanguage { get; set; }
        [DataMember(Order=17, IsRequired=true)]
        [Description("User's external data")]
        public object ExternalData { get; set; }
        [DataMember(Order=18, IsRequired=true)]
        [Description("User's external identifier")]
        public string ExternalEmployeeId { get; set; }
        /// <summary>
        /// Order 19 here, while the payloads put Profile at 20. Only relative order counts, so it
        /// still follows ExternalEmployeeId (18) and precedes the audit members (200 and up).
        /// </summary>
        [DataMember(Order=19, IsRequired=true)]
        [Description("User's profile")]
        public UserProfileSummary Profile { get; set; }
        [DataMember(Order=200, IsRequired=true)]
        [Description("The user's creator")]
        public UserSummary CreatedBy { get; set; }
        [DataMember(Order=201, IsRequired=true)]
        [Description("The user's creation time")]
        public System.DateTime Created { get; set; }
        [DataMember(Order=202, IsRequired=true)]
        [Description("The user's last modificator")]
        public UserSummary ModifiedBy { get; set; }
        [DataMember(Order=203, IsRequired=true)]
        [Description("The user's last modification time")]
        public System.DateTime Modified { get; set; }
    }

    /// <summary>
    /// Empty subclass of Summary, used as the type of SkillAgent.Agent.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents an agent summary")]
    public class AgentSummary : Summary
    {
    }
    
    /// <summary>
    /// Update payload for an agent: all members are optional, the related user is an Identifier?,
    /// and the settings use their Data variants.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents agent's updatable data")]
    [TrackModifiedProperties(true)]
    public class AgentData
    {
        [DataMember(Order=11, IsRequired=false)]
        [Description("Agent's related user identifier")]
        public Identifier? User { get; set; }
        [DataMember(Order=12, IsRequired=false)]
        [Description("Agent's supervision group")]
        public string SupGroupKey { get; set; }
        [DataMember(Order=17, IsRequired=false)]
        [Description("Agent's caller identification")]
        public string CallerIdentification { get; set; }
        /// <summary>
        /// Orders 28 and 29 place both settings after CallerIdentification (17) in the serialized
        /// sequence.
        /// </summary>
        [DataMember(Order=28, IsRequired=false)]
        [Description("Agent's address book settings")]
        public AddressBookSettingsData AddressBookSettings { get; set; }
        [DataMember(Order=29, IsRequired=false)]
        [Description("Agent's post wrapup settings")]
        public PostWrapupSettingsData PostWrapupSettings { get; set; }
    }

    /// <summary>
    /// Creation payload. User is required and typed as a plain Identifier, and the settings use
    /// their CreationData variants at Order 18 and 19.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents agent's creation data")]
    [TrackModifiedProperties(true)]
    public class AgentCreationData
    {
        [DataMember(Order=11, IsRequired=true)]
        [Description("Agent's related user identifier")]
        public Identifier User { get; set; }
        [DataMember(Order=12, IsRequired=false)]
        [Description("Agent's supervision group")]
        public string SupGroupKey { get; set; }
        [DataMember(Order=17, IsRequired=false)]
        [Description("Agent's caller identification")]
        public string CallerIdentification { get; set; }
        [DataMember(Order=18, IsRequired=false)]
        [Description("Agent's address book settings")]
        public AddressBookSettingsCreationData AddressBookSettings { get; set; }
        [DataMember(Order=19, IsRequired=false)]
        [Description("Agent's post wrapup settings")]
        public PostWrapupSettingsCreationData PostWrapupSettings { get; set; }
    }
    
    /// <summary>
    /// Full agent: the related user becomes a UserSummary, the settings take their full types, and
    /// every member is required.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents an agent")]
    public class Agent : IAdministeredObject
    {
        [DataMember(Order=0, IsRequired=true)]
        [Description("The agent's identifier")]
        public string Id { get; set; }
        [DataMember(Order=1, IsRequired=true)]
        [Description("The agent's state")]
        public AdminObjectState State { get; set; }
        [DataMember(Order=2, IsRequired=true)]
        [Description("The agent's timestamp")]
        public byte[] TimeStamp { get; set; }
        [DataMember(Order=11, IsRequired=true)]
        [Description("Agent's related user")]
        public UserSummary User { get; set; }
        [DataMember(Order=12, IsRequired=true)]
        [Description("Agent's supervision group")]
        public string SupGroupKey { get; set; }
        [DataMember(Order=17, IsRequired=true)]
        [Description("Agent's caller identification")]
        public string CallerIdentification { get; set; }
        /// <summary>
        /// Shares Order 18 with PostWrapupSettings. DataContractSerializer orders members of equal
        /// Order alphabetically, so AddressBookSettings is written before PostWrapupSettings.
        /// </summary>
        [DataMember(Order=18, IsRequired=true)]
        [Description("Agent's address book settings")]
        public AddressBookSettings AddressBookSettings { get; set; }
        [DataMember(Order=18, IsRequired=true)]
        [Description("Agent's post wrapup settings")]
        public PostWrapupSettings PostWrapupSettings { get; set; }
        [DataMember(Order=200, IsRequired=true)]
        [Description("The agent's creator")]
        public UserSummary CreatedBy { get; set; }
        [DataMember(Order=201, IsRequired=true)]
        [Description("The agent's creation time")]
        public System.DateTime Created { get; set; }
        [DataMember(Order=202, IsRequired=true)]
        [Description("The agent's last modificator")]
        public UserSummary ModifiedBy { get; set; }
        [DataMember(Order=203, IsRequired=true)]
        [Description("The agent's last modification time")]
        public System.DateTime Modified { get; set; }
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Flags enum whose zero member is Default. Drop | Prompt gives 3, and
    /// HasFlag(AMDAction.Default) is true for every value, since testing against 0 always succeeds.
    /// </summary>
    [Description("AMD actions")]
    [Flags]
    public enum AMDAction
    {
        Default = 0,
        Drop = 1,
        Prompt = 2,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Default is 0, so a zero-initialized field holds Default. The explicit numbers keep each
    /// member's value fixed if members are reordered.
    /// </summary>
    public enum AddressBookActivityClosedBehavior
    {
        Default = 0,
        None = 1,
        Warning = 2,
        Hidden = 3,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// The flag bits 1, 2 and 4 combine freely: Consulting | Manual is 5, and None (0) means no bit
    /// is set.
    /// </summary>
    [Flags]
    public enum AddressBookEntryAvailability
    {
        None = 0,
        Consulting = 1,
        Forwarding = 2,
        Manual = 4,
    }
    
    /// <summary>
    /// Numbers run from 1 to 8 with no 0 and no 6, so default(AddressBookEntryType) and the value 6
    /// match no named member.
    /// </summary>
    public enum AddressBookEntryType
    {
        Agent = 1,
        Team = 2,
        Queue = 3,
        Contact = 4,
        Activity = 5,
        ExternalLine = 7,
        LongListeningActivity = 8,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// None = 0 is the value of an unset field. The restricted enum below repeats Append, Subtract
    /// and Replace at the same numbers without None, so converting between the two by number keeps
    /// 1 to 3 aligned.
    /// </summary>
    [Description("Options controlling how address books are merged")]
    public enum AddressBookOption
    {
        None = 0,
        Append = 1,
        Subtract = 2,
        Replace = 3,
    }
    
    /// <summary>
    /// Has no zero member, so a zero-initialized field of this type holds a value with no name.
    /// </summary>
    [Description("Options controlling how address books are merged")]
    public enum AddressBookOptionRestricted
    {
        Append = 1,
        Subtract = 2,
        Replace = 3,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Active is 10 rather than 2, so numeric comparison still gives Inactive &lt; Pending &lt;
    /// Active. An unset State reads as Inactive.
    /// </summary>
    [Description("State of objects")]
    public enum AdminObjectState
    {
        Inactive = 0,
        Pending = 1,
        Active = 10,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Contiguous numbers from None = 0 to Quota = 28, so each value from 0 to 28 maps to exactly
    /// one member.
    /// </summary>
    [Description("User fields meanings")]
    public enum CampaignFieldMeaning
    {
        None = 0,
        CustomerId = 1,
        ContactDescription = 2,
        PotentialProfit = 3,
        HomePhoneNumber = 4,
        BusinessPhoneNumber = 5,
        HomeMobileNumber = 6,
        BusinessMobileNumber = 7,
        HomeEmail = 8,
        BusinessEmail = 9,
        HomeChat = 10,
        BusinessChat = 11,
        HomeFax = 12,
        BusinessFax = 13,
        MaxDial = 14,
        AppointmentId = 15,
        AppointmentArea = 16,
        AppointmentDateTime = 17,
        Address1 = 18,
        Address2 = 19,
        PostalCode = 20,
        Country = 21,
        City = 22,
        Region = 23,
        Latitude = 24,
        Longitude = 25,
        OptInDate = 26,
        OptInStatus = 27,
        Quota = 28,
    }
    
    /// <summary>
    /// Unknown = 0 is what an unset field of this type holds.
    /// </summary>
    [Description("Quotas computation methods")]
    public enum CampaignQuotaComputationMethod
    {
        Unknown = 0,
        DirrectValue = 1,
        Condition = 2,
        FieldValue = 3,
        Workflow = 4,
        Formula = 5,
    }
    
    /// <summary>
    /// CountQualified = 0 is the value an unset field takes.
    /// </summary>
    [Description("Quotas target computation methods")]
    public enum CampaignQuotaTargetComputationMethod
    {
        CountQualified = 0,
        CountPositive = 1,
        CountNegative = 2,
        CountNeutral = 3,
        CountArgued = 4,
        SumQualificationValue = 5,
        SumPositiveQualificationValue = 6,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Unknown = 0 is the default. The remaining members are contiguous from 1 to 11.
    /// </summary>
    [Description("User fields database types")]
    public enum DBType
    {
        Unknown = 0,
        Boolean = 1,
        Integer = 2,
        Datetime = 3,
        Float = 4,
        Char = 5,
        String = 6,
        Time = 7,
        AgentString = 8,
        ActivityString = 9,
        AreaString = 10,
        QualificationString = 11,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Starts at CallbacksOnly = 1 with no zero member, so a default-initialized DialingMode holds
    /// 0, which matches no named mode.
    /// </summary>
    [Description("Outbound dialing modes")]
    public enum DialingMode
    {
        CallbacksOnly = 1,
        Preview = 2,
        Progressive = 3,
        Power = 4,
        Predictive = 5,
        Fixed = 6,
        RestrictedPower = 7,
        Search = 8,
        Workflow = 9,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// LongestIdle = 0, so an unset distribution method reads as LongestIdle.
    /// </summary>
    [Description("Methods that can be used for distributing items waiting in queue")]
    public enum DistributionMethod
    {
        LongestIdle = 0,
        MostIdle = 1,
        MostIdleRatio = 2,
    }
    
    public enum DynamicParameterListType
    {
        Numeric = 0,
        Text = 1,
    }
    
    /// <summary>
    /// Unknown = 0 is the default. The named kinds run contiguously from 1 to 10.
    /// </summary>
    public enum DynamicParameterType
    {
        Unknown = 0,
        Numeric = 1,
        Boolean = 2,
        Text = 3,
        Prompt = 4,
        Queue = 5,
        Activity = 6,
        Qualification = 7,
        Planning = 8,
        SubstitutedText = 9,
        PlanningStatus = 10,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// And = 0, so an unset operator reads as And.
    /// </summary>
    [Description("Filter logical operators")]
    public enum FilterLogicalOperator
    {
        And = 0,
        Or = 1,
    }
    
    /// <summary>
    /// Element = 0 is the default kind of node.
    /// </summary>
    public enum FilterNodeKind
    {
        Element = 0,
        Group = 1,
    }
    
    /// <summary>
    /// Contiguous numbers from 0 to 25 with IsNotNull at 0, so an unset operator reads as IsNotNull
    /// rather than Equal (4).
    /// </summary>
    [Description("Filter operators")]
    public enum FilterOperator
    {
        IsNotNull = 0,
        IsNull = 1,
        IsTrue = 2,
        IsFalse = 3,
        Equal = 4,
        NotEqual = 5,
        Inferior = 6,
        InferiorOrEqual = 7,
        Superior = 8,
        SuperiorOrEqual = 9,
        Like = 10,
        NotLike = 11,
        IsBefore = 12,
        IsAfter = 13,
        IsInThePast = 14,
        IsInTheFuture = 15,
        IsXMinutesInThePast = 16,
        IsXMinutesInTheFuture = 17,
        IsLessthanXMinutesInThePast = 18,
        IsLessThanXMinutesInTheFuture = 19,
        IsEmpty = 20,
        IsNotEmpty = 21,
        IsNullOrEmpty = 22,
        IsNotNullAndNotEmpty = 23,
        In = 24,
        InAvailableSkills = 25,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Implemented by the five full objects in this file: SkillAgent, AgentSkill, Skill, User and
    /// Agent. Each exposes its byte-array TimeStamp through this getter and keeps a public setter
    /// of its own.
    /// </summary>
    public interface IAdministeredObject
    {
        byte[] TimeStamp { get; }
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// None = 0 is the default operator.
    /// </summary>
    public enum MatchingOperator
    {
        None = 0,
        Equals = 1,
        StartsWith = 2,
        EndsWith = 3,
        Matches = 4,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Flag bits run from 1 to 16. All = 31 is Voice | Chat | Mail | Custom1 | Custom2
    /// (1+2+4+8+16), so ToString on 31 prints All instead of the five names.
    /// </summary>
    [Description("Media types")]
    [Flags]
    public enum MediaType
    {
        None = 0,
        Voice = 1,
        Chat = 2,
        Mail = 4,
        Custom1 = 8,
        Custom2 = 16,
        All = 31,
    }
}

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Standard = 0 is the value an unset field holds.
    /// </summary>
    [Description("Outbound abandon rate interpretations")]
    public enum OutboundAbandonRateMode
    {
        Standard = 0,
        AnsweringMachineIncluded = 1,
        EverythingDialedIncluded = 2,
    }
    
    /// <summary>
    /// None = 0 is the default. The other actions are numbered 1 to 4.
    /// </summary>
    [Description("Actions applied during overflow")]
    public enum OverflowAction
    {
        None = 0,
        Disconnect = 1,
        Message = 2,
        IVR = 3,
        Rerout = 4,
    }
    
    /// <summary>
    /// None = 0 is the default, and Always is 1. The named conditions run contiguously to MaxEWT =
    /// 7.
    /// </summary>
    [Description("Conditions triggering overflow")]
    public enum OverflowCondition
    {
        None = 0,
        Always = 1,
        NoAgentLoggedIn = 2,
        ItemsInQueueThreshold = 3,
        RatioInQueueAgents = 4,
        MaxWait = 5,
        AgentsReadySmallerThan = 6,
        MaxEWT = 7,
    }
}

namespace Belnolia.Api.Admin.Models
{
    public enum PhoneRegistrationType
    {
        None = 0,
        RegistersOnApplicationServer = 1,
        RegistersOnResource = 2,
        // The admin add-on's (005) spellings: a phone of the integrated SIP server, a SIP phone of a
        // resource, a gateway line of a resource and carrier.
        Integrated = RegistersOnApplicationServer,
        /// <summary>
        /// Integrated and Sip are aliases for the values 1 and 2, so Enum.ToString on 1 or 2 may
        /// return either name. Gateway = 3 is the only new number.
        /// </summary>
        Sip = RegistersOnResource,
        Gateway = 3,
    }
}
