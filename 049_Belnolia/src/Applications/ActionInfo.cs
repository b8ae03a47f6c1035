using System.Collections.Generic;
using ZalriRex.ApplicationServer;

namespace Belnolia.Applications
{
	/// <summary>
	/// The handler of one client action: the query values (keys lower-cased) and the positional
	/// parameters (__pN, or the lines of a POST body).
	/// </summary>
	public delegate void ActionHandler(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters);

	/// <summary>
	/// An action of the client protocol: its handler, and for the agent commands the state last sent
	/// to the client (Enabled, and Active: true, false or null for "partly").
	/// </summary>
	public class ActionInfo
	{
		public ActionInfo(ActionHandler handler)
		{
			Handler = handler;
		}

		/// <summary>
		/// Null for a command that the client handles itself; the server only sends its state.
		/// </summary>
		public ActionHandler Handler { get; private set; }

		public bool Enabled;

		public bool? Active;
	}
}
