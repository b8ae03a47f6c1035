/*
 * Fills a MailProcessingData for an item, given either the context and item objects or their ids.
 */
namespace Belnolia.Links.Mail
{
	public interface IMailPreProcessor
	{
		void PreProcessMailItem(IMailContext context, IMailItem item, MailProcessingData data, object adminAccess);
		void PreProcessMailItem(string contextId, string itemId, MailProcessingData data, object adminAccess);
	}
}
