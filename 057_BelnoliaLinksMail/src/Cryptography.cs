/*
 * Declares an internal class that has no members.
 */
namespace Belnolia.Links.Mail
{
	internal class Cryptography
	{
	}
}
