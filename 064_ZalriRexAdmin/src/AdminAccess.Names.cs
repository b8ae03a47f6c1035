using System.Collections.Generic;
using System.Threading;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// Whether the group keys have been collected (the typed group keys are set by sh).
	/// </summary>
	public partial class AdminAccess
	{
		private bool mGroupsLoaded { get { return mTypedGroupKeys != null; } }
	}
}
