/*
 * Separate contract with only the object-based pre-processing overload.
 */
namespace Belnolia.Links.Mail
{
	public interface IMailPreProcessor2
	{
		void PreProcessMailItem(IMailContext context, IMailItem item, MailProcessingData data, object adminAccess);
	}
}
