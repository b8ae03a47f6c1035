using System.Collections.Generic;
using System.Data.SqlClient;
using Tests.Common;
using Xunit;
using ZalriRex.Data;

namespace Data.Tests
{
    public class DbManagementTests
    {
        static List<string> Strings(SqlConnection connection, string query, string parameter)
        {
            var values = new List<string>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = query;
                command.Parameters.AddWithValue("@p", parameter);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        values.Add(reader.GetString(0));
            }
            values.Sort();
            return values;
        }

        static List<string> Members(DBConnectionProperties db, string user)
        {
            using (var connection = TestDatabase.Open(db))
                return Strings(connection, "SELECT r.name FROM sys.database_role_members m JOIN sys.database_principals r ON r.principal_id = m.role_principal_id JOIN sys.database_principals u ON u.principal_id = m.member_principal_id WHERE u.name = @p", user);
        }

        /// <summary>
        /// A5, database side: the domain's credentials (as http.config gives them) reach the
        /// BaseDbManagement add-on, and each database the DataManager creates gets their logins,
        /// users, role memberships and default database; CR role credentials stay out of the log
        /// database.
        /// </summary>
        [Fact]
        public void CreatedDatabasesGetTheCredentialsLoginsUsersAndRoles()
        {
            var addon = new BaseDbManagement();
            addon.Init("a5", new[] {
                UserCredential.ParseUserCredential("queue", "a5queue:Queue-Pwd-1", DbRole.CRRole, AutoCreateLevel.All),
                UserCredential.ParseUserCredential("admin", "a5admin:Admin-Pwd-1", DbRole.Admin | DbRole.Reports, AutoCreateLevel.All),
            });

            var queue = TestDatabase.Create("A5Queue");
            Assert.True(new DataManager(DatabasePurpose.CRQueue, addon, queue, typeof(ReportFilter)).VerifyAndUpdateStructure());
            var log = TestDatabase.Create("A5Log");
            Assert.True(new DataManager(DatabasePurpose.CRLog, addon, log, typeof(ReportFilter)).VerifyAndUpdateStructure());

            using (var connection = TestDatabase.Open(queue))
                Assert.Equal(new List<string> { "a5admin", "a5queue" }, Strings(connection, "SELECT name FROM sys.server_principals WHERE type = 'S' AND name LIKE @p", "a5%"));
            Assert.Equal(new List<string> { "CRRole" }, Members(queue, "a5queue"));
            Assert.Equal(new List<string> { "Admin", "Reports" }, Members(queue, "a5admin"));
            Assert.Empty(Members(log, "a5queue"));
            Assert.Equal(new List<string> { "Admin", "Reports" }, Members(log, "a5admin"));

            // The queue credential logs in with its password and lands in its default database.
            var login = new SqlConnectionStringBuilder(SqlServerStandIn.ConnectionString()) { UserID = "a5queue", Password = "Queue-Pwd-1" };
            using (var connection = new SqlConnection(login.ConnectionString))
            {
                connection.Open();
                Assert.Equal(queue.GetInitialCatalog(), connection.Database);
            }
        }
    }
}
