/*
 * Builds DBConnectionProperties by loading three connection strings in turn: the domain's base
 * string, its extended string, then the application's own string. Before loading, each string has
 * its {{credential.key.user}} and {{credential.key.password}} placeholders filled from the
 * domain's credentials. The domain id and the application id are then appended to ReplacementList,
 * in that order.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.Data
{
    public static class DBConnectionHelper
    {
        /// <summary>
        /// The application's string is read from appDefinition.Settings under connectionStringKey,
        /// which defaults to "connectionString".
        /// </summary>
        public static DBConnectionProperties GetDBConnectionProperties(HttpDomainSettings domainSettings, ApplicationServer.IApplicationDefinition appDefinition, string connectionStringKey = "connectionString")
        {
            DBConnectionProperties retval = new DBConnectionProperties(
                ProcessReplacements(domainSettings.ConnectionString, domainSettings));
            retval.Load(ProcessReplacements(domainSettings.ExtendedConnectionString, domainSettings));
            retval.Load(ProcessReplacements(appDefinition.Settings[connectionStringKey], domainSettings));
            retval.ReplacementList.Add(domainSettings.Domain.DomainId);
            retval.ReplacementList.Add(appDefinition.ApplicationID);
            return retval;
        }

        /// <summary>
        /// Same sequence as the overload above, but the application id and connection string are
        /// passed in directly.
        /// </summary>
        public static DBConnectionProperties GetDBConnectionProperties(HttpDomainSettings domainSettings, string appId, string connectionString)
        {
            DBConnectionProperties retval = new DBConnectionProperties(
                ProcessReplacements(domainSettings.ConnectionString, domainSettings));
            retval.Load(ProcessReplacements(domainSettings.ExtendedConnectionString, domainSettings));
            retval.Load(ProcessReplacements(connectionString, domainSettings));
            retval.ReplacementList.Add(domainSettings.Domain.DomainId);
            retval.ReplacementList.Add(appId);
            return retval;
        }

        private static string ProcessReplacements(string strConnection, HttpDomainSettings domainSettings)
        {
            // A null string passes through unchanged, so Load receives null, for example when
            // there is no extended connection string.
            if (strConnection == null)
            {
                return strConnection;
            }

            // The lazy match makes each {{...}} a separate match, so "{{a}};{{b}}" yields two
            // replacements, not one spanning both.
            Regex reReplacements = new Regex(@"({{.+?}})");

            strConnection = reReplacements.Replace(strConnection, (m) => { return GenerateReplacement(m.Value, domainSettings); });

            return strConnection;
        }

        private static string GenerateReplacement(string strValue, HttpDomainSettings domainSettings)
        {
            // Splitting on dots and braces with empty entries removed turns
            // "{{credential.sql.password}}" into ["credential", "sql", "password"].
            string[] parts = strValue.Split(new char[] { '.', '{', '}' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 3 && parts[0].Equals("credential", StringComparison.InvariantCultureIgnoreCase))
            {
                // The key is matched case-insensitively, and if two credentials share a key the
                // first one wins.
                UserCredential userCredential = domainSettings.Credentials.FirstOrDefault(c => c.Key.Equals(parts[1], StringComparison.InvariantCultureIgnoreCase));

                if (userCredential != null)
                {
                    if (parts[2].Equals("user", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return userCredential.User;
                    }
                    else if (parts[2].Equals("password", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return userCredential.Password;
                    }
                }
            }
            
            // A wrong part count, an unknown key or a field other than user or password leaves the
            // placeholder text unchanged.
            return strValue;
        }

    }
}
