/*
 * Contract for a mail address with name, address and combined form.
 */
namespace Belnolia.Links.Mail
{
	public interface IMailAddress
	{
		string Name { get; set; }
		string Address { get; set; }
		string FullName { get; set; }
	}
}
