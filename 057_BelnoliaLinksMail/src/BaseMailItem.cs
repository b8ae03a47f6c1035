/*
 * Base mail item whose fields are filled on demand: every getter except Context first runs Parse
 * while m_Parsed is false, and subclasses override Parse to load the fields, while this version
 * only sets the flag. Setters never parse, so a value set before the first read can be replaced
 * when Parse later runs. The Subject and ConversationId setters keep a trailing "[id]" in the
 * subject in step with the conversation id.
 */
using System;
using System.Net.Mail;
using System.Collections.Specialized;

using ZalriRex.Tools.Mail;

namespace Belnolia.Links.Mail
{
	public class BaseMailItem : IMailItem
	{
		private IMailContext m_Context;

		public IMailContext Context
		{
			get
			{
				return m_Context;
			}
			set
			{
				m_Context = value;
			}
		}

		private NameValueCollection m_Headers = new NameValueCollection();

		/// <summary>
		/// Set by Parse; subclasses clear it to force a fresh parse on the next read.
		/// </summary>
		protected bool m_Parsed = false;

		/// <summary>
		/// Private, so an item can only be built through the constructor that takes a context.
		/// </summary>
		private BaseMailItem()
		{ }

		public BaseMailItem(IMailContext context)
		{
			this.m_Context = context;
		}

		protected virtual void Parse()
		{
			m_Parsed = true;
		}

		public virtual string LinkId
		{
			get
			{
				if (!m_Parsed) Parse();
				// LinkId and LinkTag give null at this level; EmlMessage overrides LinkId.
				return null;
			}
		}
		public virtual string LinkTag
		{
			get
			{
				if (!m_Parsed) Parse();
				return null;
			}
		}

		private IMailAddress m_From;
		public IMailAddress From
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_From;
			}
			set
			{
				m_From = value;
			}
		}

		protected IMailAddressCollection m_To;
		public IMailAddressCollection To
		{
			get
			{
				if (!m_Parsed) Parse();
				// The lists are created on first read, after Parse, so a Parse override that reads
				// To, Cc or Attachments gets an empty list to add to.
				if (m_To == null)
					m_To = new BaseMailAddressCollection();
				return m_To;
			}
		}

		protected IMailAddressCollection m_Cc;
		public IMailAddressCollection Cc
		{
			get
			{
				if (!m_Parsed) Parse();
				if (m_Cc == null)
					m_Cc = new BaseMailAddressCollection();
				return m_Cc;
			}
		}

		protected IMailAttachmentCollection m_Attachments;
		public IMailAttachmentCollection Attachments
		{
			get
			{
				if (!m_Parsed) Parse();
				if (m_Attachments == null)
					m_Attachments = new BaseMailAttachmentCollection();
				return m_Attachments;
			}
		}

		private string m_Subject;
		public string Subject
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_Subject;
			}
			set
			{
				m_Subject = value;
				// The text in the last [...] becomes the conversation id, and a different id
				// already set throws; without brackets a set id is appended, so "Re: order " with
				// id "abc" becomes "Re: order [abc]". A null value throws on LastIndexOf.
				int sub = m_Subject.LastIndexOf('[');
				if (sub >= 0)
				{
					int esub = m_Subject.IndexOf(']', sub);
					if (esub >= 0)
					{
						string cII = m_Subject.Substring(sub + 1, esub - (sub + 1));
						if (!string.IsNullOrEmpty(m_ConversationId) && (m_ConversationId != cII))
						{
							throw new Exception("Subject cannot change an existing conversation id");
						}
						else
						{
							m_ConversationId = cII;
						}
					}
				}
				else if (!string.IsNullOrEmpty(m_ConversationId))
				{
					m_Subject = m_Subject.TrimEnd(' ') + " [" + m_ConversationId + "]";
				}
			}
		}

		protected string m_ConversationId;
		public string ConversationId
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_ConversationId;
			}
			set
			{
				m_ConversationId = value;
				if (!string.IsNullOrEmpty(m_Subject))
				{
					// Everything from the last '[' onward is dropped when a ']' follows it, so
					// "Order [old]" with id "new" becomes "Order [new]", and an empty id leaves
					// just "Order".
					int sub = m_Subject.LastIndexOf('[');
					if (sub >= 0)
					{
						int esub = m_Subject.IndexOf(']', sub);
						if (esub >= 0)
						{
							m_Subject = m_Subject.Substring(0, sub).TrimEnd(' ');
						}
					}
				}
				if (!string.IsNullOrEmpty(m_ConversationId))
				{
					if (!string.IsNullOrEmpty(m_Subject))
					{
						m_Subject = m_Subject + " [" + m_ConversationId + "]";
					}
					else
					{
						m_Subject = "[" + m_ConversationId + "]";
					}
				}
			}
		}

		private DateTime m_SendTime;
		public DateTime SendTime
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_SendTime;
			}
			set
			{
				m_SendTime = value;
			}
		}

		private DateTime m_LastModified;
		public DateTime LastModified
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_LastModified;
			}
			set
			{
				m_LastModified = value;
			}
		}

		private string m_TextBody;
		public string TextBody
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_TextBody;
			}
			set
			{
				m_TextBody = value;
			}
		}

		private string m_HtmlBody;
		public string HtmlBody
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_HtmlBody;
			}
			set
			{
				m_HtmlBody = value;
			}
		}

		public NameValueCollection Headers
		{
			get
			{
				if (!m_Parsed) Parse();
				return m_Headers;
			}
			set
			{
				m_Headers = value;
			}
		}
	}
}
