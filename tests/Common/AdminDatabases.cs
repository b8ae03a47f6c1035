using System;
using System.Security.Cryptography;
using System.Text;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Tests.Common
{
    /// <summary>
    /// Shared test helper: an admin database of the test's own on the SQL Server stand-in, made by
    /// AdminAccess as the server makes it (Start(true, true), then Stop), holding the rows that the
    /// statements insert.
    /// </summary>
    public static class AdminDatabases
    {
        public static void Create(string database, params string[] statements)
        {
            SqlServerStandIn.EnsureStarted();
            AdminAccess admin = new AdminAccess(new DBConnectionProperties(SqlServerStandIn.ConnectionString(database)));
            admin.Start(true, true);
            admin.Stop();
            SqlServerStandIn.Execute(database, statements);
        }

        /// <summary>A password in the form Agents.PassKey keeps it: base64 of its SHA-256.</summary>
        public static string PassKey(string password)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }
    }
}
