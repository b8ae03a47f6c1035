/*
 * Contract for a mail item: sender and recipient lists, subject with conversation id, times, text
 * and HTML bodies, attachments and raw headers. IMailItem2 adds a path to an .eml file and streams
 * over its contents.
 */
using System;
using System.Collections.Specialized;

using ZalriRex.Tools.Mail;

namespace Belnolia.Links.Mail
{
	public interface IMailItem
	{
		IMailContext Context { get; set; }

		string LinkId { get; }
		string LinkTag { get; }

		IMailAddress From { get; set; }
		IMailAddressCollection To { get; }
		IMailAddressCollection Cc { get; }

		string Subject { get; set; }
		string ConversationId { get; set; }

		DateTime SendTime { get; }
		DateTime LastModified { get; }

		string TextBody { get; set; }
		string HtmlBody { get; set; }
		IMailAttachmentCollection Attachments { get; }

		NameValueCollection Headers { get; }
	}

	public interface IMailItem2 : IMailItem
	{
		string EmlLink { get; set; }
		System.IO.Stream Eml { get; }
		System.IO.Stream EmlBody { get; }
	}
}
