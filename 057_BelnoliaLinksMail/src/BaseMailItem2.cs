/*
 * Mail item backed by an .eml file at the EmlLink path; setting the path clears the parsed state,
 * so the next read parses the new file. Eml and EmlBody each open a new read-only stream over that
 * file, which the caller must dispose.
 */
using System.Net.Mail;

namespace Belnolia.Links.Mail
{
	public abstract class BaseMailItem2 : BaseMailItem, IMailItem2
	{
		protected string m_EmlLink;
		protected bool m_WriteEmlBody = true;
		protected string m_EmlBodyExtension = ".body.mhtml";

		public BaseMailItem2(IMailContext context) : base(context) { }

		public string EmlLink
		{
			get
			{
				return m_EmlLink;
			}
			set
			{
				m_EmlLink = value;
				// A new file path makes the already parsed contents stale: the next parse fills the
				// lists and the conversation id afresh.
				m_Parsed = false;
				m_To = null;
				m_Cc = null;
				m_Attachments = null;
				m_ConversationId = null;
			}
		}
		public System.IO.Stream Eml
		{
			get
			{
				return System.IO.File.Open(m_EmlLink, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			}
		}
		public System.IO.Stream EmlBody
		{
			get
			{
				// Parses first when no sibling body file exists, e.g. for "a.eml" it checks for
				// "a.body.mhtml" in the same folder.
				if (!System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(m_EmlLink), System.IO.Path.GetFileNameWithoutExtension(m_EmlLink) + m_EmlBodyExtension)))
				{
					if (!m_Parsed)
					{
						Parse();
					}
				}
				return System.IO.File.Open(m_EmlLink, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			}
		}
	}
}
