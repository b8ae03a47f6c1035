/*
 * Describes one mail context: its provider, id, description and addresses, plus sending a
 * System.Net.Mail message.
 */
using System.Net.Mail;

namespace Belnolia.Links.Mail
{
	public interface IMailContext
	{
		IMailProvider Provider { get; }

		string ContextId { get; }

		string Description { get; }

		IMailAddress PrimaryAddress { get; }

		IMailAddressCollection ContextAddresses { get; }

		bool SendMessage(MailMessage message);
	}
}
