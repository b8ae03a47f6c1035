using System;
using System.Data.SqlClient;
using Tests.Common;
using Xunit;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Admin.Tests
{
	public class AdminAccessTests
	{
		[Fact]
		public void Smoke()
		{
			string server = SqlServerStandIn.EnsureStarted();
			string db = "AdminTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
			var props = new DBConnectionProperties(server + ";Initial Catalog=" + db);
			var admin = new AdminAccess(props);
			admin.Start(true, true);
			Assert.NotNull(admin.Agents);
		}
	}
}
