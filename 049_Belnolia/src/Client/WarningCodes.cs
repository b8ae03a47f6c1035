/*
 * Warning codes with implicit values, so Unknown is zero and each code's value depends on its
 * position.
 */
using ZalriRex;

namespace Belnolia.Client
{
	public enum WarningCodes
	{
		Unknown,
		IncorrectAdminSettings,
		SessionStolen,
		InvalidDestination,
		NoSupToHandleRequest,
        NotAuthorized,
        WrapupElapsed,
        RenewLicense,
        ForcePause,
        CallFailed,
        TeamSelection,
    }

}
