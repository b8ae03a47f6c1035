/*
 * Writes a record's system and user field values for a campaign and then reads the record back.
 * Update resolves the campaign from a context id, either as a campaign id or through an activity
 * that belongs to one. On a single connection it runs up to two parameterized UPDATE statements,
 * one for the system table and one for the user table. It then calls LoadRecord, which reads both
 * tables into ExpandoObject dictionaries. All lookups go through the shared m_AdminAccess field.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.Admin;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Xml;
using Belnolia.Api.ContextData;
using Belnolia.Api.Models.ContextData;
using ZalriRex.Data;

namespace ZalriRex.ContextData
{
    public partial class HttpApplication : BaseApplication, IContextDataAccessor, Belnolia.Api.IBelnoliaDirectDataApi, Belnolia.Api.ContextData.IContextDataApi
    {
        /// <summary>
        /// Supplies the campaign and activity lookups for Update; it is dereferenced without a null
        /// check, so it must be set before Update runs.
        /// </summary>
        private AdminAccess m_AdminAccess;

        /// <summary>
        /// Returns the reloaded record, or null when contextId matches neither a campaign nor an
        /// activity with a campaign. Both dynamic arguments are converted to IDictionary&lt;string,
        /// dynamic&gt; at runtime, so an ExpandoObject works and a null argument skips that table's
        /// update.
        /// </summary>
        public DataRecord Update(string contextId, string internalId, dynamic userData, dynamic systemData = null)
        {
            Campaign campaign = m_AdminAccess.GetCampaign(contextId);
            if (campaign == null)
            {
                // If contextId is not a campaign id, it is tried as an activity id and the
                // activity's campaign is used.
                IActivity activity = m_AdminAccess.GetActivity(contextId);
                if (activity != null)
                {
                    campaign = m_AdminAccess.GetCampaign(activity.CampaignId);
                }
            }

            if (campaign != null)
            {
                // Each FieldConfig's NewFieldName child lists a user-table column that user data
                // may write.
                XmlNodeList fieldsConfig = campaign.FieldsConfig.SelectNodes("FieldsConfig/FieldConfig");
                using (SqlConnection connection = OpenConnection(campaign.ConnectionProperties))
                {

                    IDictionary<string, dynamic> _systemData = systemData;
                    if (_systemData != null)
                    {
                        StringBuilder query = new StringBuilder();
                        using (SqlCommand com = connection.CreateCommand())
                        {
                            // count numbers the parameters and also records whether any SET clause
                            // was added.
                            int count = 0;
                            query.Append("UPDATE [").Append(campaign.SystemTable).Append("] SET");
                            foreach (KeyValuePair<string, dynamic> pro in _systemData)
                            {
                                // Null values are left out, so a null entry leaves the column
                                // unchanged instead of clearing it.
                                if (pro.Value != null)
                                {
                                    if (count > 0)
                                    {
                                        query.Append(",");
                                    }
                                    // For example, entries A=1, B=null, C=2 produce "SET
                                    // [A]=@Value0,  [C]=@Value1".
                                    String parm = "@Value" + count++;
                                    // QuoteName doubles any closing bracket, so the key stays
                                    // inside one bracketed identifier.
                                    query.Append("  [").Append(QuoteName(pro.Key)).Append("]=").Append(parm);
                                    com.Parameters.AddWithValue(parm, pro.Value);
                                }
                            }
                            query.Append(" WHERE Internal__Id__=@InternalId");
                            com.Parameters.AddWithValue("@InternalId", internalId ?? string.Empty);
                            // When every value was null, the SET list is empty, and the statement
                            // would be invalid, so nothing is executed.
                            if (count > 0)
                            {
                                com.CommandText = query.ToString();
                                com.ExecuteNonQuery();
                            }
                        }
                    }

                    IDictionary<string, dynamic> _userData = userData;
                    if (_userData != null)
                    {
                        StringBuilder query = new StringBuilder();
                        using (SqlCommand com = connection.CreateCommand())
                        {
                            int count = 0;
                            query.Append("UPDATE [").Append(campaign.UserTable).Append("] SET");
                            foreach (KeyValuePair<string, dynamic> pro in _userData)
                            {
                                if (pro.Value != null)
                                {
                                    // Each key is compared case-insensitively against the
                                    // configured field names; keys with no match are dropped
                                    // without an error.
                                    for (int i = 0; i < fieldsConfig.Count; i++)
                                    {
                                        String fieldName = fieldsConfig[i]["NewFieldName"].InnerText;
                                        if (fieldName.Equals(pro.Key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (count > 0)
                                            {
                                                query.Append(",");
                                            }
                                            string parm = "@Value" + count++;
                                            // The configured spelling of the name is written, not
                                            // the caller's key, so "NAME" matching config "Name"
                                            // yields "[Name]".
                                            query.Append("  [").Append(fieldName).Append("]=").Append(parm);
                                            com.Parameters.AddWithValue(parm, pro.Value);
                                        }
                                    }
                                }
                            }
                            query.Append(" WHERE Internal__Id__=@InternalId");
                            com.Parameters.AddWithValue("@InternalId", internalId ?? string.Empty);
                            if (count > 0)
                            {
                                com.CommandText = query.ToString();
                                com.ExecuteNonQuery();
                            }
                        }
                    }

                    // The record is reloaded on the same connection after both updates, so the
                    // result shows the stored values.
                    return LoadRecord(connection, campaign, internalId);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a DataRecord from the first row matching internalId in each table. SystemData and
        /// UserData are only assigned when a row is found, so a missing row leaves that part unset.
        /// </summary>
        private DataRecord LoadRecord(SqlConnection c, Campaign campaign, string internalId)
        {
            DataRecord res = new DataRecord { ContextId = campaign.Id, InternalId = internalId };
            using (SqlCommand com = c.CreateCommand())
            {
                StringBuilder query = new StringBuilder();
                query.Append("SELECT * FROM [").Append(campaign.SystemTable).Append("] WHERE Internal__Id__=@InternalId");
                // A null internalId is sent as an empty string, the same as in Update.
                com.Parameters.AddWithValue("@InternalId", internalId ?? string.Empty);
                com.CommandText = query.ToString();
                using (SqlDataReader reader = com.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        res.SystemData = new ExpandoObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string col = reader.GetName(i);
                            // The key column is left out, so the dictionaries hold only data
                            // columns.
                            if (col != "Internal__Id__")
                            {
                                IDictionary<string, dynamic> _SystemData = (IDictionary<string, dynamic>)(res.SystemData);
                                _SystemData.Add(col, reader.GetValue(i));
                            }
                        }
                    }
                }
            }

            // The user table is optional, while the system table is always queried.
            if (!string.IsNullOrWhiteSpace(campaign.UserTable))
            {
                using (SqlCommand com = c.CreateCommand())
                {
                    StringBuilder query = new StringBuilder();
                    query.Append("SELECT * FROM [").Append(campaign.UserTable).Append("] WHERE Internal__Id__=@InternalId");
                    com.Parameters.AddWithValue("@InternalId", internalId ?? string.Empty);
                    com.CommandText = query.ToString();
                    using (SqlDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            res.UserData = new ExpandoObject();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string col = reader.GetName(i);
                                if (col != "Internal__Id__")
                                {
                                    IDictionary<string, dynamic> _UserData = (IDictionary<string, dynamic>)(res.UserData);
                                    _UserData.Add(col, reader.GetValue(i));
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Null passes through unchanged; "a]b" becomes "a]]b".
        /// </summary>
        private static string QuoteName(string name)
        {
            return name == null ? name : name.Replace("]", "]]");
        }

        /// <summary>
        /// Connects without an initial catalog, calls MonitorConnection, opens, and then switches
        /// to the configured catalog if one is set. It returns null when no connection could be
        /// created.
        /// </summary>
        private static SqlConnection OpenConnection(DBConnectionProperties connectionProperties)
        {
            SqlConnection res = connectionProperties.CreateConnectionNoInitialCatalog();
            if (res != null)
            {
                res.MonitorConnection();
                res.Open();

                if (!string.IsNullOrEmpty(connectionProperties.GetInitialCatalog()))
                {
                    res.ChangeDatabase(connectionProperties.GetInitialCatalog());
                }
            }
            return res;
        }

    }
}
