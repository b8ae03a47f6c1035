/*
 * Transforms a mail item according to a settings string, returning a bool.
 */
namespace Belnolia.Links.Mail
{
	public interface IMailTransformer
	{
		bool TransformMailItem(IMailItem item, string settings);
	}
}
