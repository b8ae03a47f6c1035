/*
 * Kinds of supervision information; Unknown takes the default value zero.
 */
namespace Belnolia.Client
{
	public enum SupervisionInfoCodes
	{
		Unknown,
		SelectedAgent,
	}
}
