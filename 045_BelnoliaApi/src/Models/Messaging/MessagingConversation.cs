/*
 * Describes a messaging conversation and the metadata attached to it. MessagingConversation
 * records identity, timing, endpoint, thread and state, plus a MessagingConversationData block.
 * That block groups the customer, the issue context, free-form additional data, distribution
 * preferences and content-handler settings. Customer and context have public setters and start
 * with an empty dictionary for extra properties, while the other types use protected setters.
 * MessagingConversationCreate extends the metadata block for creation requests.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Belnolia.Api.Models.Messaging
{
	[Serializable]
	[DataContract(Name = "MessagingConversation")]
	[Description("Messaging conversation")]
	public class MessagingConversation
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("A unique identifier for the conversation")]
		public string conversationId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The start timestamp of the conversation")]
		public DateTime startTime { get; protected set; } = DateTime.Now;

		[DataMember(EmitDefaultValue = false)]
		[Description("The end timestamp of the conversation, if applicable")]
		public Nullable<DateTime> endTime { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The endpoint related to the conversation")]
		public string endpoint { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The thread id related to the conversation")]
		public string threadId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The status of the conversation")]
		public MessagingConversationState state { get; protected set; }

		/// <summary>
		/// Nested metadata block; when null, it is left out of output entirely.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[Description("The party that sent the message")]
		public MessagingConversationData metadata {get; protected set;}

		/// <summary>
		/// Has no DataMember attribute, so the DataContract serializer skips it;
		/// MessagingConversationCreate has its own serialized notificationUri.
		/// </summary>
		public string notificationUri { get; protected set; }
	}

	[Serializable]
	[DataContract(Name = "MessagingConversationCustomer")]
	[Description("Messaging conversation customer")]
	public class MessagingConversationCustomer
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Unique identifier for the customer")]
		public string id { get; set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Customer's name")]
		public string name { get; set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Additional customer properties")]
		public Dictionary<string, object> others { get; set; } = new Dictionary<string, object>();
	}

	[Serializable]
	[DataContract(Name = "MessagingConversationContext")]
	[Description("Messaging conversation context")]
	public class MessagingConversationContext
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Type of issue or reason for the conversation")]
		public string issueType { get; set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Detailed description of the issue")]
		public string description { get; set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Priority level of the issue")]
		public MessagingPriority priority { get; set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Source from which the conversation is initiated")]
		public string source { get; set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Additional customer properties")]
		public Dictionary<string, object> others { get; set; } = new Dictionary<string, object>();
	}

	[Serializable]
	[DataContract(Name = "MessagingConversationPreferences")]
	[Description("Messaging conversation preferences")]
	public class MessagingConversationPreferences
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Preferred language of the customer")]
		public string language { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("ID of the preferred agent to handle the conversation, if available")]
		public string agent { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Timezone of the customer")]
		public string timezone { get; protected set; }
	}

	[Serializable]
	[DataContract(Name = "MessagingConversationContentHandler")]
	[Description("Messaging conversation content handler settings")]
	public class MessagingConversationContentHandler
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Content handler URL. The URL can specify placeholders with same definitions as the ones used by the script.")]
		public string url { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Javascript code to execute when a predefined text is chosen. Placeholders {0}, {1} and {2} can be used for predefined text description, predefined text content and predefined text in HTM format, respectively.")]
		public string predefinedTextHandler { get; protected set; }
	}

	[Serializable]
	[DataContract(Name = "MessagingConversationData")]
	[Description("Messaging conversation metadata")]
	public class MessagingConversationData
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("The endpoint related to the conversation")]
		public string endpoint { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The thread id related to the conversation")]
		public string threadId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The customer involved in the conversation")]
		public MessagingConversationCustomer customer { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The context of the conversation")]
		public MessagingConversationContext context { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Structured data collected in the session")]
		public object additionalData { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Distribution preferences")]
		public MessagingConversationPreferences preferences { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Content handler preferences")]
		public MessagingConversationContentHandler contentHandler { get; protected set; }
	}
}
