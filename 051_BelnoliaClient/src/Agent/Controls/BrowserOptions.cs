/*
 * Flags that decide whether the wrapper rebinds window.external for scripting.
 */
using System;

namespace Belnolia.Client.Agent.Controls
{
	[Flags]
	public enum BrowserOptions
	{
		None = 0,
		PreventExternalReplace = 1,
	}
}
