/*
 * Debug bit flags; zero means none, and SystemDataUpdates is bit 8 (256).
 */
using System;

namespace Belnolia.Applications
{
	[Flags]
	enum DebugFlags
	{
		DebugLevel0 = 0,
		SystemDataUpdates = 0x00000100,
	}
}
