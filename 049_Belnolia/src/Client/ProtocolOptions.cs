/*
 * Shared separator sets: line breaks, '=', comma or space, and '&'.
 */
namespace Belnolia.Client
{
	public struct ProtocolOptions
	{
		public static char[] LineSeparator = new char[] { '\r', '\n' };
		public static char[] ValueSeparator = new char[] { '=' };
		public static char[] ListSeparator = new char[] { ',', ' ' };
		public static char[] EscapeSeparator = new char[] { '&' };
	}
}
