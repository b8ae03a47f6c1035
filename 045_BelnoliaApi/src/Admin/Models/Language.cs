namespace Belnolia.Api.Admin.Models
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Belnolia;

    /// <summary>
    /// Represents a language summary 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a language summary")]
    public class LanguageSummary : Summary
    {
    }

    /// <summary>
    /// Represents language data's updatable data 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents language data's updatable data")]
    [TrackModifiedProperties(true)]
    public class LanguageData
    {
        /// <summary>
        /// Language's description 
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("Language's description")]
        public string Description { get; set; }

        /// <summary>
        /// Language's administration group 
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Language's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Language's external data 
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Language's external data")]
        public Object ExternalData { get; set; }
    }

    /// <summary>
    /// Represents language's creation data 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents language's creation data")]
    [TrackModifiedProperties(true)]
    public class LanguageCreationData
    {
        /// <summary>
        /// Language's code 
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Language's code")]
        public string LanguageCode { get; set; }

        /// <summary>
        /// Language's description 
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Language's description")]
        public string Description { get; set; }

        /// <summary>
        /// Language's administration group 
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Language's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Language's external data 
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Language's external data")]
        public Object ExternalData { get; set; }
    }

    /// <summary>
    /// Represents language's creation or replacement data 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents language's creation or replacement data")]
    [TrackModifiedProperties(true)]
    public class LanguageReplacementData
    {
        /// <summary>
        /// Language's description 
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Language's description")]
        public string Description { get; set; }

        /// <summary>
        /// Language's administration group 
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Language's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Language's external data 
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Language's external data")]
        public Object ExternalData { get; set; }
    }

    /// <summary>
    /// Represents a language 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a language")]
    public class Language : IAdministeredObject
    {
        /// <summary>
        /// The language's identifier 
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The language's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The language's state 
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The language's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The language's timestamp 
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The language's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Language's code 
        /// </summary>
        [DataMember(Order = 11, IsRequired = true)]
        [Description("Language's code")]
        public string LanguageCode { get; set; }

        /// <summary>
        /// Language's description 
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Language's description")]
        public string Description { get; set; }

        /// <summary>
        /// language's administration group 
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("language's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// language's external data 
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("language's external data")]
        public Object ExternalData { get; set; }

        /// <summary>
        /// The Language's creator 
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The Language's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The Language's creation time 
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The Language's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The language's last modificator 
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The language's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The language's last modification time 
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The language's last modification time")]
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// Represents a language agent summary 
    /// </summary>
    [Serializable]
    [DataContract]
    public class LanguageAgentSummary : Summary
    {
    }

    /// <summary>
    /// Represents agent's knowledge about a language
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents agent's knowledge about a language")]
    [TrackModifiedProperties(true)]
    public class LanguageAgentData
    {
        /// <summary>
        /// The agent's knowledge of language
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The agent's knowledge of language")]
        public float Level { get; set; }
    }

    /// <summary>
    /// Represents the agent's knowledge about a language 
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents the agent's knowledge about a language")]
    public class LanguageAgent : IAdministeredObject
    {
        /// <summary>
        /// The related agent
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The related agent")]
        public AgentSummary Agent { get; set; }

        /// <summary>
        /// The agent language's state 
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The agent language's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The agent's knowledge of language
        /// </summary>
        [DataMember(Order = 3, IsRequired = true)]
        [Description("The agent's knowledge of language")]
        public float Level { get; set; }

        /// <summary>
        /// The agent language's timestamp 
        /// </summary>
        [DataMember(Order = 4, IsRequired = true)]
        [Description("The agent language's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// The agent language's creator 
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The agent language's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The agent language's creation time 
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The agent language's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The agent language's last modificator 
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The agent language's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The agent language's last modification time 
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The agent language's last modification time")]
        public DateTime Modified { get; set; }
    }
}
