using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
    /// <summary>
    /// Chat conversation
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat conversation")]
    public class SimpleChatConversationCreate : SimpleChatConversationData
    {
        /// <summary>
        /// Uri intended to receive Webhooks
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [System.ComponentModel.Description("Uri intended to receive Webhooks")]
        public string notificationUri { get; protected set; }

        /// <summary>
        /// An array of messages that already exist in the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("An array of messages that already exist in the conversation")]
        public IEnumerable<SimpleChatMessage> history { get; protected set; }
    }

    /// <summary>
    /// Chat conversation
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat conversation")]
    public class SimpleChatConversation
    {
        /// <summary>
        /// A unique identifier for the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("A unique identifier for the conversation")]
        public string conversationId { get; protected set; }

        /// <summary>
        /// The start timestamp of the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The start timestamp of the conversation")]
        public DateTime startTime { get; protected set; } = DateTime.Now;

        /// <summary>
        /// The end timestamp of the conversation, if applicable
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The end timestamp of the conversation, if applicable")]
        public DateTime? endTime { get; protected set; }

        /// <summary>
        /// The main subject or focus of the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The main subject or focus of the conversation")]
        public string topic { get; protected set; }

        /// <summary>
        /// The status of the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The status of the conversation")]
        public SimpleChatConversationState state { get; protected set; }

        /// <summary>
        /// The party that sent the message
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The party that sent the message")]
        public SimpleChatConversationData metadata { get; protected set; }

        /// <summary>
        /// Uri intended to receive Webhooks
        /// </summary>
        public string notificationUri { get; protected set; }
    }

    /// <summary>
    /// Chat conversation customer
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat conversation customer")]
    public class SimpleChatConversationCustomer
    {
        /// <summary>
        /// Unique identifier for the customer
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unique identifier for the customer")]
        public string id { get; protected set; }

        /// <summary>
        /// Customer's name
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Customer's name")]
        public string name { get; protected set; }
    }

    /// <summary>
    /// Chat conversation context
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat conversation context")]
    public class SimpleChatConversationContext
    {
        /// <summary>
        /// Type of issue or reason for the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Type of issue or reason for the conversation")]
        public string issueType { get; protected set; }

        /// <summary>
        /// Detailed description of the issue
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Detailed description of the issue")]
        public string description { get; protected set; }

        /// <summary>
        /// Priority level of the issue
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Priority level of the issue")]
        public SimpleChatPriority priority { get; protected set; }
        
        /// <summary>
        /// Source from which the conversation is initiated
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Source from which the conversation is initiated")]
        public string source { get; protected set; }
    }

    /// <summary>
    /// Chat conversation preferences
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat conversation preferences")]
    public class SimpleChatConversationPreferences
    {
        /// <summary>
        /// Preferred language of the customer
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Preferred language of the customer")]
        public string language { get; protected set; }

        /// <summary>
        /// ID of the preferred agent to handle the conversation, if available
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("ID of the preferred agent to handle the conversation, if available")]
        public string agent { get; protected set; }

        /// <summary>
        /// Timezone of the customer
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Timezone of the customer")]
        public string timezone { get; protected set; }
    }

    /// <summary>
    /// Chat conversation content handler settings
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat conversation content handler settings")]
    public class SimpleChatConversationContentHandler
    {
        /// <summary>
        /// Content handler URL. The URL can specify placeholders with same definitions as the ones used by the script.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Content handler URL. The URL can specify placeholders with same definitions as the ones used by the script.")]
        public string url { get; protected set; }

        /// <summary>
        /// Javascript code to execute when a predefined text is chosen. Placeholders {0}, {1} and {2} can be used for predefined text description, predefined text content and predefined text in HTM format, respectively.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Javascript code to execute when a predefined text is chosen. Placeholders {0}, {1} and {2} can be used for predefined text description, predefined text content and predefined text in HTM format, respectively.")]
        public string predefinedTextHandler { get; protected set; }
    }

    /// <summary>
    /// Chat conversation metadata
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat conversation metadata")]
    public class SimpleChatConversationData
    {
        /// <summary>
        /// The main subject or focus of the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The main subject or focus of the conversation")]
        public string topic { get; protected set; }

        /// <summary>
        /// The customer involved in the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The customer involved in the conversation")]
        public SimpleChatConversationCustomer customer { get; protected set; }

        /// <summary>
        /// The context of the conversation
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The context of the conversation")]
        public SimpleChatConversationContext context { get; protected set; }

        /// <summary>
        /// Structured data collected in the session
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Structured data collected in the session")]
        public object additionalData { get; protected set; }

        /// <summary>
        /// Distribution preferences
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Distribution preferences")]
        public SimpleChatConversationPreferences preferences { get; protected set; }

        /// <summary>
        /// Content handler preferences
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Content handler preferences")]
        public SimpleChatConversationContentHandler contentHandler { get; protected set; }
    }

    /// <summary>
    /// Chat message text content
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Chat message text content")]
    public class SimpleChatTextContent
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SimpleChatTextContent() { }

        /// <summary>
        /// Construt a text from the string argument
        /// </summary>
        /// <param name="text"></param>
        public SimpleChatTextContent(string text)
        {
            // Stored as given. Because text has EmitDefaultValue false, a null text is left out of
            // the serialized message entirely rather than sent as null.
            this.text = text;
        }

        /// <summary>
        /// The text of the message
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [System.ComponentModel.Description("The text of the message")]
        public string text { get; protected set; }
    }
}
