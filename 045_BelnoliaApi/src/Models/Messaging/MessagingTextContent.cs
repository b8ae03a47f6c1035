/*
 * Text content of a messaging message, with an optional attachment described by URL, file name and
 * MIME type.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Messaging
{
	[Serializable]
	[DataContract(Name = "MessagingTextContent")]
	[Description("Messaging message text content")]
	public class MessagingTextContent
	{
		public MessagingTextContent() { }
		/// <summary>
		/// Sets all four fields at once; text has a protected setter, so this constructor is the
		/// public way to give it a value.
		/// </summary>
		public MessagingTextContent(string text, string fileUrl, string fileName, string mimeType)
		{
			this.text = text;
			this.fileUrl = fileUrl;
			this.fileName = fileName;
			this.mimeType = mimeType;
		}

		[DataMember(EmitDefaultValue = false)]
		[Description("The text of the message")]
		public string text { get; protected set; }

		/// <summary>
		/// The attachment fields have public setters and can be changed after construction, unlike
		/// text.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[Description("The attachment content of the message")]
		public string fileUrl { get;set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The name of attachment of the message")]
		public string fileName { get; set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The mime type of the attachment of the message")]
		public string mimeType { get; set; }
	}
}
