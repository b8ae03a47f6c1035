/*
 * Assigns appointment area ids to a campaign's data rows and copies newly loaded subscriber ids
 * into the campaign's system table, with helpers for quoting bracketed SQL names and for building
 * typed parameters. _FillAreaId gets the distinct combinations of the campaign's area-related
 * field values from a work table. It asks the campaign's appointments context which area matches
 * each combination, then writes that area's id into every data-table row joined to a work row that
 * carries the combination. Progress and step state go to the job status found for WorkList, if
 * there is one. _ImportSubscribersToCampaign inserts the user-table ids that the system table does
 * not yet hold, then runs the PostImport procedure on the same connection.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	public partial class AdminAccess
	{
        /// <summary>
        /// Reports its work only through step 0 of the job status and through Monitoring.Log; it
        /// never throws to the caller, because every failure is caught and logged.
        /// </summary>
        private void _FillAreaId(string campaignName, string WorkList, string WorkTable, string DataTable)
        {
            // jobStatus stays null when WorkList is null or has no entry, and then every progress
            // and state update below is skipped.
            JobStatus jobStatus = null;
            if (WorkList != null)
            {
                lock (v)
                {
                    v.TryGetValue(WorkList, out jobStatus);
                }
            }
            // Three connections are used because the reader on c stays open during the whole loop,
            // and a SqlConnection cannot run the UPDATE on cUpdate while one of its own readers is
            // open; cWork runs only the count query.
            SqlConnection c = null;
            SqlConnection cWork = null;
            SqlConnection cUpdate = null;
            try
            {
                if (jobStatus != null)
                {
                    jobStatus.StepsStates[0] = JobStatus.JobState.Running;
                }
                Campaign campaign = GetCampaign(campaignName);
                AppointmentsContext ac = null;
                if (campaign != null)
                {
                    if ((ac = campaign.AppointmentsContextValue) != null)
                    {
                        // Collects each field meaning used by any area once and sorts it, so areas
                        // with meanings 5, 3, 5 give [3, 5].
                        List<int> fm = new List<int>();
                        foreach (AppointmentsArea area in ac.Areas)
                        {
                            if (!fm.Contains(area.AssociatedFieldMeaning))
                            {
                                fm.Add(area.AssociatedFieldMeaning);
                            }
                        }
                        fm.Sort();
                        SortedList<int, string> vals = new SortedList<int, string>();
                        List<string> cols = new List<string>();
                        List<string> whereClauseFrags = new List<string>();
                        // For each meaning, only the first field with that meaning is taken
                        // (break). Meanings with no field are dropped, so cols, vals and
                        // whereClauseFrags always have equal length and ascending meaning order.
                        // This keeps reader column i, vals.Keys[i] and @param{i} aligned. For
                        // example, meanings 3 and 5 on fields Zip and City give columns
                        // [Zip],[City] with @param0 and @param1.
                        foreach (int meaning in fm)
                        {
                            for (int i = 0; i < campaign.DataFieldsConfiguration.Fields.Count; i++)
                            {
                                if ((int)campaign.DataFieldsConfiguration.Fields[i].FieldMeaning == meaning)
                                {
                                    vals.Add(meaning, null);
                                    cols.Add(string.Format("[{0}]", _EscapeSqlIdentifier(campaign.DataFieldsConfiguration.Fields[i].Name)));
                                    // The IS NULL branch lets a NULL value in the work table match
                                    // data rows that are also NULL, which a plain = never matches.
                                    whereClauseFrags.Add(string.Format("(dt.[{0}]=@param{1} OR (dt.[{0}] IS NULL AND @param{1} IS NULL))", _EscapeSqlIdentifier(campaign.DataFieldsConfiguration.Fields[i].Name), whereClauseFrags.Count));
                                    break;
                                }
                            }
                        }
                        // When no area meaning maps to a campaign field, no query runs and the
                        // step is still marked Finished.
                        if (cols.Count > 0)
                        {
                        // The number of distinct combinations equals the number of reader rows
                        // below, so it becomes MaxProgress and CurrentProgress counts up to it.
                        string getCountSql = string.Format("SELECT count(*) FROM (SELECT DISTINCT {0} FROM [{1}]) AS d", string.Join(",", cols.ToArray()), _EscapeSqlIdentifier(WorkTable));
                        cWork = new SqlConnection(_GetCampaign());
                        cWork.MonitorConnection();
                        cWork.Open();
                        cWork.ChangeDatabase(_GetDatabaseName(campaignName));
                        object cnt = new SqlCommand(getCountSql, cWork).ExecuteScalar();
                        // Progress updates are wrapped so that a failure in the job status cannot
                        // stop the area fill.
                        try
                        {
                            if (jobStatus != null)
                            {
                                jobStatus.MaxProgress = (int)cnt;
                            }
                        }
                        catch{}
                        string distinctSql = string.Format("SELECT DISTINCT {0} FROM [{1}]", string.Join(",", cols.ToArray()), _EscapeSqlIdentifier(WorkTable));
                        c = new SqlConnection(_GetCampaign());
                        c.MonitorConnection();
                        c.Open();
                        c.ChangeDatabase(_GetDatabaseName(campaignName));
                        SqlCommand getSubsCmd = new SqlCommand(distinctSql, c);
                        SqlDataReader subrdr = getSubsCmd.ExecuteReader();
                        // Sets AreaId on every data-table row whose work-table row (joined on the
                        // internal id) has all the current combination's values. One UPDATE per
                        // combination can therefore change many rows.
                        string updateSql = string.Format("UPDATE [{1}] Set AreaId=@AreaId from [{1}] sd inner join [{2}] dt on sd.internal__id__=dt.Internal__Id__ where {0}", string.Join(" AND ", whereClauseFrags.ToArray()), _EscapeSqlIdentifier(DataTable), _EscapeSqlIdentifier(WorkTable));
                        cUpdate = new SqlConnection(_GetCampaign());
                        cUpdate.MonitorConnection();
                        cUpdate.Open();
                        cUpdate.ChangeDatabase(_GetDatabaseName(campaignName));
                        SqlCommand updateCmd = new SqlCommand(updateSql, cUpdate);
                        // @AreaId is fixed as Char(32); the @param{i} parameters below get no type
                        // and take it from the value set on each row.
                        SqlParameter param = updateCmd.CreateParameter();
                        param.ParameterName = "@AreaId";
                        param.SqlDbType = SqlDbType.Char;
                        param.Size = 32;
                        SqlParameter areaidParam = updateCmd.Parameters.Add(param);
                        for (int i = 0; i < vals.Count; i++)
                        {
                            param = updateCmd.CreateParameter();
                            param.ParameterName = string.Format("@param{0}", i);
                            SqlParameter pParam = updateCmd.Parameters.Add(param);
                        }
                        // Each row is one distinct combination. Its values go both into the
                        // command parameters and into vals, keyed by field meaning, which is what
                        // GetMatchingArea receives.
                        while (subrdr.Read())
                        {
                            try
                            {
                                if (jobStatus != null)
                                {
                                    jobStatus.CurrentProgress++;
                                }
                            }
                            catch{}
                            for (int i = 0; i < vals.Count; i++)
                            {
                                // A NULL column is sent as DBNull so that it takes the IS NULL
                                // branch of its where fragment.
                                if (subrdr.IsDBNull(i))
                                {
                                    vals[vals.Keys[i]] = null;
                                    updateCmd.Parameters[string.Format("@param{0}", i)].SqlValue = DBNull.Value;
                                }
                                else
                                {
                                    vals[vals.Keys[i]] = subrdr[i].ToString();
                                    updateCmd.Parameters[string.Format("@param{0}", i)].SqlValue = vals[vals.Keys[i]];
                                }
                            }
                            // If no area matches, the id is empty, or the matching throws, AreaId
                            // is set to NULL, so matching rows lose any area they held before.
                            string aid = null;
                            try
                            {
                                AppointmentsArea aa = ac.GetMatchingArea(vals);
                                if (aa != null)
                                {
                                    aid = aa.Id;
                                }
                            }
                            catch{}
                            if (string.IsNullOrEmpty(aid))
                            {
                                updateCmd.Parameters["@AreaId"].SqlValue = DBNull.Value;
                            }
                            else
                            {
                                updateCmd.Parameters["@AreaId"].SqlValue = aid;
                            }
                            // A failing UPDATE is logged and the loop goes on with the next
                            // combination; updates already run are not rolled back.
                            try
                            {
                                int recordsAffected = updateCmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Monitoring.Log(e.ToString(), "FillAreaId");
                            }
                        }
                        }
                    }
                }
                if (jobStatus != null)
                {
                    jobStatus.StepsStates[0] = JobStatus.JobState.Finished;
                }
            }
            catch (Exception e)
            {
                Monitoring.Log(string.Format("{0}: {1}", campaignName, e.ToString()), "FillAreaId");
                if (jobStatus != null)
                {
                    jobStatus.StepsStates[0] = JobStatus.JobState.Failed;
                }
            }
            finally
            {
                if (c != null)
                {
                    try
                    {
                        c.Close();
                    }
                    catch{}
                }
                if (cUpdate != null)
                {
                    try
                    {
                        cUpdate.Close();
                    }
                    catch{}
                }
                if (cWork != null)
                {
                    try
                    {
                        cWork.Close();
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Returns the number of rows inserted into the system table. It returns -1 when the
        /// campaign is not found or when building or running the insert throws, since that
        /// exception is swallowed. A PostImport failure does not change the count.
        /// </summary>
        private int _ImportSubscribersToCampaign(string campaign, string exoticsProfitField, string maxDialAttemptsField, string currentActivity, string importTag)
        {
            int count = -1;
            SqlConnection c = null;
            Campaign campaignRef = GetCampaign(campaign);
            if (campaignRef == null)
            {
                return -1;
            }
            string sysTableName = campaignRef.SystemTable;
        string userTableName = campaignRef.UserTable;

        try
            {
                string sql = null;
                // Both lists start empty and each added item brings its own leading comma, so they
                // append straight after CreationTime and getdate(). With both fields set they
                // become ", ExpectedProfit, MaxDialAttempts" and ", [profitField],
                // [attemptsField]" in matching order.
                string sysFields = string.Empty;
                string dataFields = string.Empty;
                if (!string.IsNullOrEmpty(exoticsProfitField))
                {
                    sysFields = string.Format("{0}, ExpectedProfit", sysFields);
                    dataFields = string.Format("{0}, [{1}]", dataFields, _EscapeSqlIdentifier(exoticsProfitField));
                }
                if (!string.IsNullOrEmpty(maxDialAttemptsField))
                {
                    sysFields = string.Format("{0}, MaxDialAttempts", sysFields);
                    dataFields = string.Format("{0}, [{1}]", dataFields, _EscapeSqlIdentifier(maxDialAttemptsField));
                }
                if (string.IsNullOrEmpty(currentActivity))
                {
                    // ImportSequence is one more than the current maximum, or 1 when the system
                    // table is empty. Only ids not already in the system table are inserted, so
                    // running the import again adds only new user-table rows.
                    sql = string.Format("insert into [{2}] (Internal__Id__, ImportSequence, ImportTag, CreationTime{0}) (select Internal__Id__, case when (select max(ImportSequence) from [{2}]) is null then 1 else (select max(ImportSequence) from [{2}]) + 1 end ,@ImportTag, getdate(){1} from [{3}] where Internal__Id__ not in (select Internal__Id__ from [{2}]))", sysFields, dataFields, _EscapeSqlIdentifier(sysTableName), _EscapeSqlIdentifier(userTableName));
                }
                else
                {
                    // The activity is written as a literal with single quotes doubled, which
                    // shifts the table names to indices 3 and 4.
                    sql = string.Format("insert into [{3}] (Internal__Id__, ImportSequence, ImportTag, CurrentActivity, CreationTime{0}) (select Internal__Id__, case when (select max(ImportSequence) from [{3}]) is null then 1 else (select max(ImportSequence) from [{3}]) + 1 end, @ImportTag,'{2}', getdate(){1} from [{4}] where Internal__Id__ not in (select Internal__Id__ from [{3}]))", sysFields, dataFields, currentActivity.Replace("'", "''"), _EscapeSqlIdentifier(sysTableName), _EscapeSqlIdentifier(userTableName));
                }
                c = new SqlConnection(_GetCampaign());
                c.MonitorConnection();
                c.Open();
                c.ChangeDatabase(_GetDatabaseName(campaign));
                SqlCommand cmd = new SqlCommand(sql, c);
                // Allows the insert up to 600 seconds instead of the default command timeout.
                cmd.CommandTimeout = 600;
                // A SqlParameter whose Value is null is not sent at all, so a null tag must be set
                // explicitly as DBNull to arrive as SQL NULL.
                if (importTag == null)
                {
                    System.Data.SqlClient.SqlParameter pram = cmd.CreateParameter();
                    pram.ParameterName = "@ImportTag";
                    pram.SqlValue = DBNull.Value;
                    System.Data.SqlClient.SqlParameter importParam = cmd.Parameters.Add(pram);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@ImportTag", importTag);
                }
                count = cmd.ExecuteNonQuery();
                // PostImport reuses the same command, so @ImportTag is still attached and is
                // passed to the stored procedure. Its result and any error are ignored.
                try
                {
                    cmd.CommandText = "PostImport";
                    cmd.CommandType = CommandType.StoredProcedure;
                    int j = cmd.ExecuteNonQuery();
                }
                catch { }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (c != null)
                {
                    c.Close();
                }
            }
            return count;
        }
        /// <summary>
        /// Doubles each closing bracket so the name can be placed inside [ ]; for example, a]b
        /// becomes a]]b and appears as [a]]b]. Null passes through, and string.Format then writes
        /// it as empty.
        /// </summary>
        private static string _EscapeSqlIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }
        /// <summary>
        /// Tests whether the value converts through the matching Convert method; Unknown and any
        /// type without a case give false. A null value converts to the type's default, so it
        /// yields true for every typed case. Float is checked with ToDecimal, so a value outside
        /// the decimal range is rejected.
        /// </summary>
        private static bool _CanConvert(DataFieldsConfiguration.DBTypes type, object value)
        {
            switch (type)
            {
                case DataFieldsConfiguration.DBTypes.Datetime:
                    try
                    {
                        DateTime dt = Convert.ToDateTime(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Boolean:
                    try
                    {
                        bool boolValue = Convert.ToBoolean(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Char:
                    try
                    {
                        // A string converts to char only when it is exactly one character long, so
                        // "ab" gives false.
                        char charValue = Convert.ToChar(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Float:
                    try
                    {
                        decimal doubleValue = Convert.ToDecimal(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Integer:
                    try
                    {
                        int intValue = Convert.ToInt32(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.String:
                    try
                    {
                        string strValue = Convert.ToString(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }
        /// <summary>
        /// Builds an input parameter whose value and SqlDbType follow the field's type when
        /// conversion succeeds. When conversion fails, the raw value is kept and the type is left
        /// for ADO.NET to infer from it.
        /// </summary>
        private static SqlParameter _CreateTypedParameter(string name, DataFieldsConfiguration.DBTypes type, object value)
        {
            SqlParameter param = new SqlParameter();
            param.ParameterName = name;
            param.Direction = ParameterDirection.Input;
            switch (type)
            {
                case DataFieldsConfiguration.DBTypes.Boolean:
                    // The raw value is set before the try and set again in the catch, so a failed
                    // conversion leaves it unchanged.
                    param.Value = value;
                    try
                    {
                        bool boolValue = Convert.ToBoolean(value);
                        param.Value = boolValue;
                        param.SqlDbType = SqlDbType.Bit;
                    }
                    catch
                    {
                        param.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Char:
                    try
                    {
                        char charValue = Convert.ToChar(value);
                        param.Value = charValue;
                        param.SqlDbType = SqlDbType.Char;
                    }
                    catch
                    {
                        param.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Datetime:
                    try
                    {
                        DateTime dt = Convert.ToDateTime(value);
                        param.Value = dt;
                        param.SqlDbType = SqlDbType.DateTime;
                    }
                    catch
                    {
                        param.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Float:
                    try
                    {
                        // Float values are converted to decimal but sent as SqlDbType.Float.
                        decimal decValue = Convert.ToDecimal(value);
                        param.Value = decValue;
                        param.SqlDbType = SqlDbType.Float;
                    }
                    catch
                    {
                        param.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Integer:
                    try
                    {
                        int intValue = Convert.ToInt32(value);
                        param.Value = intValue;
                        param.SqlDbType = SqlDbType.Int;
                    }
                    catch
                    {
                        param.Value = value;
                    }
                    break;
                // Strings are sent as NVarChar with a fixed size of 250, whether or not conversion
                // succeeds.
                case DataFieldsConfiguration.DBTypes.String:
                    try
                    {
                        string strValue = Convert.ToString(value);
                        param.Value = strValue;
                        param.SqlDbType = SqlDbType.NVarChar;
                        param.Size = 250;
                    }
                    catch
                    {
                        param.Value = value;
                        param.Size = 250;
                    }
                    break;
                // Unknown types pass the value through untyped, as the failure branches of the
                // other cases do.
                case DataFieldsConfiguration.DBTypes.Unknown:
                    param.Value = value;
                    break;
            }
            return param;
        }
	}
}
