using System.Collections.Generic;
using System.Data.SqlClient;

namespace ZalriRex.Data
{
    /// <summary>
    /// Domain add-on (http.config domain/@dbmanagementaddontype, BaseDbManagement by default) told
    /// of the domain's credentials, and of each database the server creates so it can set up
    /// logins, users and roles in it.
    /// </summary>
    public interface IDbManagementAddon
    {
        void Init(string domain, IEnumerable<UserCredential> userCredentials);
        void DatabaseCreated(SqlConnection connection, DatabasePurpose purpose);
    }
}
