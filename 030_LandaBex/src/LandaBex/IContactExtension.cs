/*
 * Hook that is called with a ContactInfo for each new contact and returns a bool to its caller.
 */
using Belnolia.Client.Agent;

namespace LandaBex
{
	public interface IContactExtension
	{
		bool NewContact(ContactInfo cInfo);
	}
}
