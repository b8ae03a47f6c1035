using System;
using System.Data.SqlClient;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Admin.Tests
{
	/// <summary>
	/// One admin database on the SQL Server stand-in, made by AdminAccess itself as its callers start
	/// it (new AdminAccess(connection properties), Start(true, true)), shared by the tests of a class.
	/// </summary>
	public sealed class AdminDatabase : IDisposable
	{
		public string Server { get; private set; }
		public string Database { get; private set; }
		public AdminAccess Admin { get; private set; }

		public AdminDatabase()
		{
			Server = SqlServerStandIn.EnsureStarted();
			Database = "Admin" + Guid.NewGuid().ToString("N").Substring(0, 12);
			Admin = new AdminAccess(new DBConnectionProperties(Server + ";Initial Catalog=" + Database));
			Admin.Start(true, true);
		}

		/// <summary>
		/// An id as the admin tables keep them: 32 characters, padded with '+'.
		/// </summary>
		public static string Id(string name)
		{
			return name.PadRight(32, '+');
		}

		public object Execute(string sql)
		{
			using (var connection = new SqlConnection(Server + ";Initial Catalog=" + Database))
			{
				connection.Open();
				using (var command = new SqlCommand(sql, connection))
					return command.ExecuteScalar();
			}
		}

		public void Dispose()
		{
			Admin.Stop();
		}
	}
}
