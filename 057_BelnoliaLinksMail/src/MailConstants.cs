/*
 * Holds a fixed string identifier shared under DispatcherEmailProviders.
 */
namespace Belnolia.Links.Mail
{
	public class MailConstants
	{
		public static readonly string DispatcherEmailProviders = "e543cba8d8d64293a14ebc703f47ee45";
	}
}
