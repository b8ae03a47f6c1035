/*
 * Notifies an add-on of a created phone, passing its registration password, sender port and port
 * type, and gets a bool back.
 */
using Belnolia.Client.Security;
using Belnolia.Client.Softphone;

namespace ZalriRex.Admin
{
	public interface IPhoneCreationAddon
	{
		bool			PhoneAdded(												
			Phone		added,
			string		registrationPassword,
			int			senderPort,
			RPortType	RPortType
			);
	}
}
