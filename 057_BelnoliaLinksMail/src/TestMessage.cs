/*
 * Extends System.Net.Mail.MailMessage with settable link id, link tag, message time and
 * last-modified properties.
 */
using System;

namespace Belnolia.Links.Mail
{
	public class TestMessage : System.Net.Mail.MailMessage
	{
		public string LinkId
		{
			get;
			set;
		}
		public string LinkTag
		{
			get;
			set;
		}

		public DateTime MessageTime
		{
			get;
			set;
		}

		public DateTime LastModified
		{
			get;
			set;
		}
	}
}
