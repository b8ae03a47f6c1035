/*
 * Collects pending column/value pairs and writes them as one upsert into the Data table of the
 * campaign that owns a given activity. Callers queue pairs with AddUpdatedField and then call
 * ApplyUpdate. ApplyUpdate resolves activity to campaign through the admin access object, opens
 * that campaign's connection and runs one parameterized batch. The batch updates the row matching
 * the internal id, or else the row matching the customer id when a customer id column and value
 * are both known, or else inserts a new row. ApplyUpdate leaves the queued pairs in place, and
 * only ClearUpdatedField empties them.
 */
using System;

namespace ZalriRex {
    public class UpdateHelper {

        private Admin.AdminAccess m_AdminAccess;
        private System.Collections.Generic.List<string> m_Fields = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<string> m_Values = new System.Collections.Generic.List<string>();

        public UpdateHelper(Admin.AdminAccess aa) {
            m_AdminAccess = aa;
        }
        
        /// <summary>
        /// Names are not checked for duplicates, so adding the same name twice puts it twice in
        /// both the SET list and the insert column list.
        /// </summary>
        public void AddUpdatedField(string strFieldName, string strFieldValue) {
            m_Fields.Add(strFieldName);
            m_Values.Add(strFieldValue);
        }

        /// <summary>
        /// Replaces both lists with new empty ones, which keeps them the same length.
        /// </summary>
        public void ClearUpdatedField() {
            m_Fields = new System.Collections.Generic.List<string>();
            m_Values = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Doubling each closing bracket lets the name sit inside [ ] as one identifier, so "a]b"
        /// becomes "a]]b" and is then emitted as [a]]b]. Null passes through unchanged.
        /// </summary>
        private static string EscapeIdentifier(string name) {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Returns without touching the database if nothing is queued, if either id is empty, or if
        /// the campaign or its data field configuration cannot be found.
        /// </summary>
        public void ApplyUpdate(string ActivityId, string InternalId, string customerId) {
            if (m_Fields.Count == 0)
                return;
            if (string.IsNullOrEmpty(ActivityId) || string.IsNullOrEmpty(InternalId))
                return;
            Admin.IActivity activityCfg = m_AdminAccess.GetActivity(ActivityId);
            string campaignId = activityCfg.CampaignId;
            if (string.IsNullOrEmpty(campaignId))
                return;
            Admin.Campaign campaignConfig = m_AdminAccess.GetCampaign(campaignId);
            if (campaignConfig == null || campaignConfig.DataFieldsConfiguration == null)
                return;

            System.Data.SqlClient.SqlConnection SQLConn = null;
            System.Data.SqlClient.SqlCommand SQLCommand = null;
            try {
                SQLConn = campaignConfig.ConnectionProperties.CreateConnection();
                SQLConn.Open();

                SQLCommand = new System.Data.SqlClient.SqlCommand();
                SQLCommand.Connection = SQLConn;
                string[] tupleFields = new string[m_Fields.Count];
                System.Collections.Generic.List<string> fieldNames = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> paramNames = new System.Collections.Generic.List<string>();
                // For fields "Name" and "City" this loop builds "[Name]=@Param0" and
                // "[City]=@Param1" for the SET clause, plus "[Name],[City]" and "@Param0,@Param1"
                // for the insert.
                for (int i = 0; i < m_Fields.Count; i++) {
                    tupleFields[i] = string.Format("[{0}]=@Param{1}", EscapeIdentifier(m_Fields[i]), i);

                    fieldNames.Add(string.Format("[{0}]", EscapeIdentifier(m_Fields[i])));
                    paramNames.Add(string.Format("@Param{0}", i));
                }
                string allFieldsName = string.Join(",", fieldNames.ToArray());
                string allParmName = string.Join(",", paramNames.ToArray());
                System.Data.SqlClient.SqlParameter param = null;
                // The customer id fallback is used only when the customer id column has a name and
                // a non-empty customerId was passed.
                if (campaignConfig.DataFieldsConfiguration.CustomerIdField != null && !string.IsNullOrEmpty(campaignConfig.DataFieldsConfiguration.CustomerIdField.Name) && !string.IsNullOrEmpty(customerId)) {
                    // {0} is the SET list, {1} and {2} are the column and parameter lists each
                    // with a leading comma, and {3} is the escaped customer id column. The insert
                    // writes both ids followed by the queued values.
                    SQLCommand.CommandText = string.Format("if exists (select * from Data where Internal__Id__=@InternalID) UPDATE Data SET {0} WHERE Internal__Id__=@InternalID else if exists (select * from Data where [{3}]=@CustomerId) UPDATE Data SET {0} WHERE [{3}]=@CustomerId else insert into Data (Internal__Id__, [{3}]{1}) values (@InternalID, @CustomerId{2})", string.Join(",", tupleFields), (string.IsNullOrEmpty(allFieldsName) ? string.Empty : "," + allFieldsName), (string.IsNullOrEmpty(allParmName) ? string.Empty : "," + allParmName), EscapeIdentifier(campaignConfig.DataFieldsConfiguration.CustomerIdField.Name));
                    param = SQLCommand.CreateParameter();
                    param.ParameterName = "@CustomerId";
                    param.SqlValue = customerId;
                    param.SqlDbType = System.Data.SqlDbType.Char;
                    param.Size = 32;
                    SQLCommand.Parameters.Add(param);
                } else {
                    SQLCommand.CommandText = string.Format("if exists (select * from Data where Internal__Id__=@InternalID) UPDATE Data SET {0} WHERE Internal__Id__=@InternalID else insert into Data (Internal__Id__{1}) values (@InternalID{2})", string.Join(",", tupleFields), (string.IsNullOrEmpty(allFieldsName) ? string.Empty : "," + allFieldsName), (string.IsNullOrEmpty(allParmName) ? string.Empty : "," + allParmName));
                }
                // Both id parameters are sent as fixed-length Char of size 32.
                param = SQLCommand.CreateParameter();
                param.ParameterName = "@InternalID";
                if (InternalId == null)
                    param.SqlValue = System.DBNull.Value;
                else
                    param.SqlValue = InternalId;
                param.SqlDbType = System.Data.SqlDbType.Char;
                param.Size = 32;
                SQLCommand.Parameters.Add(param);
                // Parameter names must match the @Param{i} placeholders built above. The values
                // carry no explicit SqlDbType, so the type comes from the string value.
                for (int i = 0; i < m_Fields.Count; i++) {
                    param = SQLCommand.CreateParameter();
                    param.ParameterName = string.Format("@Param{0}", i);
                    param.SqlValue = m_Values[i];
                    SQLCommand.Parameters.Add(param); ;
                }
                SQLCommand.ExecuteNonQuery();

            } catch (Exception ex) {
                // Logs the full exception under a trace category, and the bare throw rethrows it
                // with its original stack trace.
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "CrBaseDataScript");
                throw;
            } finally {
                // Runs on both the success and the failure path, so the connection opened above is
                // closed either way.
                if (SQLConn != null)
                    SQLConn.Close();
            }
        }
    }
}
