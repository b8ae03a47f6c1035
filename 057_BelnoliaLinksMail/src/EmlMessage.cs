/*
 * Mail item that fills itself from its .eml file: Parse reads the file with a MailMessage parser
 * and copies bodies, headers, addresses, subject, message id, send time and attachments into the
 * inherited fields. LinkId exposes the Message-ID header value.
 */
using System;
using System.IO;

using ZalriRex.Tools.Mail;

namespace Belnolia.Links.Mail
{
	public class EmlMessage: BaseMailItem2
	{
		private string m_MessageId;

		public EmlMessage(IMailContext context) : base(context) { }

		public override string LinkId
		{
			get
			{
				if (!m_Parsed) Parse();
				if (m_MessageId == null)
				{
					// Without a Message-ID header the id is "NoMessageId-" plus the local time in
					// round-trip format, kept so later reads return the same value.
					m_MessageId = "NoMessageId-" + DateTime.Now.ToString("o");
				}
				return m_MessageId;
			}
		}

		public void ForceLinkId(string linkId)
		{
			// Parsing first stops a later parse from overwriting the forced id, until EmlLink is
			// set again.
			if (!m_Parsed) Parse();
			m_MessageId = linkId;
		}

		protected override void Parse()
		{
			// Runs first so m_Parsed is already true when this.To, this.Cc and this.Attachments
			// are read below; otherwise each read would call Parse again.
			base.Parse();
			using (MailMessage mms = new MailMessage())
			{
				using (Stream eml = this.Eml)
				{
					mms.Parse(eml);
				}
				this.TextBody = mms.TextContent;
				this.HtmlBody = mms.HtmlContent;

				this.Headers = mms.Headers;

				foreach (string header in mms.Headers)
				{
					string[] values = mms.Headers.GetValues(header);
					foreach (string value in values)
					{
						if (header.Equals("From", StringComparison.OrdinalIgnoreCase))
						{
							this.From = new BaseMailAddress(value);
						}
						else if (header.Equals("To", StringComparison.OrdinalIgnoreCase))
						{
							// Each header value becomes one address; repeated From or Date headers
							// leave the last value.
							this.To.Add(new BaseMailAddress(value));
						}
						else if (header.Equals("Cc", StringComparison.OrdinalIgnoreCase))
						{
							this.Cc.Add(new BaseMailAddress(value));
						}
						else if (header.Equals("Subject", StringComparison.OrdinalIgnoreCase))
						{
							this.Subject = value;
						}
						else if (header.Equals("Message-ID", StringComparison.OrdinalIgnoreCase))
						{
							m_MessageId = value;
						}
						else if (header.Equals("Date", StringComparison.OrdinalIgnoreCase))
						{
							// If the value fails to parse, the text before the first '(' is tried,
							// dropping a trailing comment such as "(UTC)"; if both fail SendTime
							// is DateTime.MinValue.
							DateTime pm = DateTime.MinValue;
							if (!DateTime.TryParse(value, out pm))
							{
								int br = value.IndexOf('(');
								if (br > 0)
								{
									DateTime.TryParse(value.Substring(0, br), out pm);
								}
							}
							this.SendTime = pm;
						}
					}
				}

				{
					foreach (IMailAttachment attachment in mms.Attachments)
					{
						BaseMailAttachment mail = new BaseMailAttachment(Guid.NewGuid().ToString("N"));
						mail.Name = attachment.Name;
						mail.ContentType = attachment.ContentType;
						mail.Disposition = attachment.Disposition;
						mail.Content = System.IO.File.ReadAllBytes(((BaseMailAttachment)attachment).ContentLink);
						this.Attachments.Add(mail);
					}
				}
			}
		}
	}
}
