/*
 * Imports campaign records and fills in their area ids, and converts raw values into typed SQL
 * parameters. FillAreaId reads the field meanings used by the campaign's appointment areas and
 * maps each one to a data column. It then reads every distinct combination of those columns, asks
 * the appointments context for the area that matches, and writes that area's id to every system
 * row joined to data rows holding the same values. Progress and step state go to a job status
 * found under a lock on this.v. ImportNewRecords copies user-table ids not yet in the system table
 * and then runs the PostImport procedure; IsValueConvertible and CreateTypedParameter apply the
 * same Convert calls for each DBTypes value.
 */
using ZalriRex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        /// <summary>
        /// Uses three connections: one for the progress count, one kept busy by the open reader,
        /// and one for the updates. Without MARS, a connection with an open reader cannot run
        /// another command, so the updates need their own connection.
        /// </summary>
        private void FillAreaId(string campaignId, string jobId, string systemTable, string dataTable)
        {
            // jobStatus stays null when jobId is null or not registered. Every later use is
            // null-checked, so the method also runs untracked.
            JobStatus jobStatus = null;
            if (jobId != null)
            {
                lock (this.v)
                {
                    this.v.TryGetValue(jobId, out jobStatus);
                }
            }
            SqlConnection sqlConnection = null;
            SqlConnection sqlConnection2 = null;
            SqlConnection sqlConnection3 = null;
            try
            {
                if (jobStatus != null)
                {
                    // Only step index 0 is driven by this method; it moves Running → Finished, or
                    // Failed on an outer exception.
                    jobStatus.StepsStates[0] = JobStatus.JobState.Running;
                }
                Campaign campaign = GetCampaign(campaignId);
                AppointmentsContext appointmentsContext = null;
                // list holds distinct field meanings, list2 the bracketed column names, and list3
                // one WHERE condition per column. Entries are added together, so index n in list2
                // and list3 and @param{n} all refer to the same column.
                List<int> list = new List<int>();
                List<string> list2 = new List<string>();
                List<string> list3 = new List<string>();
                if (campaign != null && (appointmentsContext = campaign.AppointmentsContextValue) != null)
                {
                    foreach (AppointmentsArea appointmentsArea in appointmentsContext.Areas)
                    {
                        // Several areas may share one field meaning. Skipping duplicates also
                        // keeps SortedList.Add below from throwing on a repeated key.
                        if (!list.Contains(appointmentsArea.AssociatedFieldMeaning))
                        {
                            list.Add(appointmentsArea.AssociatedFieldMeaning);
                        }
                    }
                    // Sorting ascending makes this order equal to the SortedList key order, so
                    // reader column j and sortedList.Keys[j] describe the same field in the loop
                    // below.
                    list.Sort();
                    SortedList<int, string> sortedList = new SortedList<int, string>();
                    foreach (int num in list)
                    {
                        // The first field whose meaning matches wins (break). A meaning with no
                        // field is dropped entirely, so sortedList, list2 and list3 always have
                        // the same count.
                        for (int i = 0; i < campaign.DataFieldsConfiguration.Fields.Count; i++)
                        {
                            if ((int)campaign.DataFieldsConfiguration.Fields[i].FieldMeaning == num)
                            {
                                sortedList.Add(num, null);
                                list2.Add(string.Format("[{0}]", campaign.DataFieldsConfiguration.Fields[i].Name));
                                // Builds a null-safe equality because a plain = never matches NULL
                                // in SQL. Example: field City added first gives (dt.[City]=@param0
                                // OR (dt.[City] IS NULL AND @param0 IS NULL)).
                                list3.Add(string.Format("(dt.[{0}]=@param{1} OR (dt.[{0}] IS NULL AND @param{1} IS NULL))", campaign.DataFieldsConfiguration.Fields[i].Name, list3.Count));
                                break;
                            }
                        }
                    }
                    // No area meaning maps to any data field, so there is nothing to match on. The
                    // step is marked finished without touching the table, and no connection has
                    // been opened yet.
                    if (list2.Count == 0)
                    {
                        if (jobStatus != null)
                        {
                            jobStatus.StepsStates[0] = JobStatus.JobState.Finished;
                        }
                        return;
                    }
                    // Counts the same distinct combinations the reader later returns, so
                    // CurrentProgress reaches MaxProgress when the loop ends.
                    string cmdText = string.Format("SELECT count(*) FROM (SELECT DISTINCT {0} FROM [{1}]) dc", string.Join(",", list2.ToArray()), dataTable);
                    sqlConnection3 = new SqlConnection(GetConnectionString());
                    sqlConnection3.MonitorConnection();
                    sqlConnection3.Open();
                    sqlConnection3.ChangeDatabase(this.GetDatabaseName(campaignId));
                    object value = new SqlCommand(cmdText, sqlConnection3).ExecuteScalar();
                    // The (int) unboxing throws if the scalar is not an int; the empty catch then
                    // just leaves MaxProgress unset.
                    try
                    {
                        if (jobStatus != null)
                        {
                            jobStatus.MaxProgress = (int)value;
                        }
                    }
                    catch
                    {
                    }
                    string cmdText2 = string.Format("SELECT DISTINCT {0} FROM [{1}]", string.Join(",", list2.ToArray()), dataTable);
                    sqlConnection = new SqlConnection(GetConnectionString());
                    sqlConnection.MonitorConnection();
                    sqlConnection.Open();
                    sqlConnection.ChangeDatabase(this.GetDatabaseName(campaignId));
                    SqlCommand sqlCommand = new SqlCommand(cmdText2, sqlConnection);
                    SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                    // For the current combination, sets AreaId on every system row whose
                    // Internal__Id__ joins to a data row with equal area columns. One execution
                    // therefore updates all records sharing those values.
                    string cmdText3 = string.Format("UPDATE [{1}] Set AreaId=@AreaId from [{1}] sd inner join [{2}] dt on sd.internal__id__=dt.Internal__Id__ where {0}", string.Join(" AND ", list3.ToArray()), systemTable, dataTable);
                    sqlConnection2 = new SqlConnection(GetConnectionString());
                    sqlConnection2.MonitorConnection();
                    sqlConnection2.Open();
                    sqlConnection2.ChangeDatabase(this.GetDatabaseName(campaignId));
                    SqlCommand sqlCommand2 = new SqlCommand(cmdText3, sqlConnection2);
                    SqlParameter sqlParameter = sqlCommand2.CreateParameter();
                    sqlParameter.ParameterName = "@AreaId";
                    // @AreaId is fixed as Char(32). The @paramN parameters are left untyped, so
                    // their type is inferred from each value assigned.
                    sqlParameter.SqlDbType = SqlDbType.Char;
                    sqlParameter.Size = 32;
                    sqlCommand2.Parameters.Add(sqlParameter);
                    // Creates one @param{i} per area field, matching the names written into list3.
                    for (int i = 0; i < sortedList.Count; i++)
                    {
                        sqlParameter = sqlCommand2.CreateParameter();
                        sqlParameter.ParameterName = string.Format("@param{0}", i);
                        sqlCommand2.Parameters.Add(sqlParameter);
                    }
                    while (sqlDataReader.Read())
                    {
                        try
                        {
                            if (jobStatus != null)
                            {
                                jobStatus.CurrentProgress++;
                            }
                        }
                        catch
                        {
                        }
                        // Refreshes sortedList, keyed by field meaning, with this row's values as
                        // strings, and mirrors each value into @param{j}. A database NULL becomes
                        // null in the map and DBNull in the parameter, which the IS NULL branch of
                        // the condition matches.
                        for (int j = 0; j < sortedList.Count; j++)
                        {
                            if (sqlDataReader.IsDBNull(j))
                            {
                                sortedList[sortedList.Keys[j]] = null;
                                sqlCommand2.Parameters[string.Format("@param{0}", j)].SqlValue = DBNull.Value;
                            }
                            else
                            {
                                sortedList[sortedList.Keys[j]] = sqlDataReader[j].ToString();
                                sqlCommand2.Parameters[string.Format("@param{0}", j)].SqlValue = sortedList[sortedList.Keys[j]];
                            }
                        }
                        string text = null;
                        try
                        {
                            // Any exception from GetMatchingArea is treated the same as no match.
                            AppointmentsArea matchingArea = appointmentsContext.GetMatchingArea(sortedList);
                            if (matchingArea != null)
                            {
                                text = matchingArea.Id;
                            }
                        }
                        catch
                        {
                        }
                        // With no match or an empty id, AreaId is written as NULL. This also
                        // clears an id those rows held before.
                        if (string.IsNullOrEmpty(text))
                        {
                            sqlCommand2.Parameters["@AreaId"].SqlValue = DBNull.Value;
                        }
                        else
                        {
                            sqlCommand2.Parameters["@AreaId"].SqlValue = text;
                        }
                        // A failed update is logged and the loop moves on to the next combination,
                        // so one bad row does not stop the job.
                        try
                        {
                            sqlCommand2.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            AdminAccess.Monitoring.Log(ex.ToString(), "FillAreaId");
                        }
                    }
                }
                // Also reached when the campaign or its appointments context is null; in that case
                // nothing is updated but the step still ends Finished.
                if (jobStatus != null)
                {
                    jobStatus.StepsStates[0] = JobStatus.JobState.Finished;
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-row catches abort the whole run; they are logged with the
                // campaign id and mark the step Failed.
                AdminAccess.Monitoring.Log(string.Format("{0}: {1}", campaignId, ex.ToString()), "FillAreaId");
                if (jobStatus != null)
                {
                    jobStatus.StepsStates[0] = JobStatus.JobState.Failed;
                }
            }
            finally
            {
                // Each connection is closed in its own try, so a failing Close cannot keep the
                // others open.
                if (sqlConnection != null)
                {
                    try
                    {
                        sqlConnection.Close();
                    }
                    catch
                    {
                    }
                }
                if (sqlConnection2 != null)
                {
                    try
                    {
                        sqlConnection2.Close();
                    }
                    catch
                    {
                    }
                }
                if (sqlConnection3 != null)
                {
                    try
                    {
                        sqlConnection3.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of rows inserted. It returns -1 when the campaign is unknown or when
        /// building or running the insert throws, since that exception is swallowed and num keeps
        /// its start value.
        /// </summary>
        private int ImportNewRecords(string campaignId, string expectedProfit, string maxDialAttempts, string currentActivity, string importTag)
        {
            int num = -1;
            SqlConnection sqlConnection = null;
            Campaign campaign = GetCampaign(campaignId);
            if (campaign == null)
            {
                return -1;
            }
            string systemTable = campaign.SystemTable;
            string userTable = campaign.UserTable;
            try
            {
                string cmdText = null;
                // text and text2 start empty and gain a leading-comma column and placeholder for
                // each optional value. This lets them be appended after CreationTime and
                // getdate(). Example: both optional values given produces ", ExpectedProfit,
                // MaxDialAttempts" and ", @ExpectedProfit, @MaxDialAttempts".
                string text = string.Empty;
                string text2 = string.Empty;
                if (!string.IsNullOrEmpty(expectedProfit))
                {
                    string text3 = "ExpectedProfit";
                    text = string.Format("{0}, {1}", text, text3);
                    text2 = string.Format("{0}, @ExpectedProfit", text2);
                }
                if (!string.IsNullOrEmpty(maxDialAttempts))
                {
                    text = string.Format("{0}, MaxDialAttempts", text);
                    text2 = string.Format("{0}, @MaxDialAttempts", text2);
                }
                if (string.IsNullOrEmpty(currentActivity))
                {
                    // Copies only ids from the user table that are not yet in the system table, so
                    // rerunning imports nothing twice. ImportSequence is max(ImportSequence)+1
                    // from the system table, or 1 when it has no value yet.
                    cmdText = string.Format("insert into [{2}] (Internal__Id__, ImportSequence, ImportTag, CreationTime{0}) (select Internal__Id__, case when (select max(ImportSequence) from [{2}]) is null then 1 else (select max(ImportSequence) from [{2}]) + 1 end ,@ImportTag, getdate(){1} from [{3}] where Internal__Id__ not in (select Internal__Id__ from [{2}]))", text, text2, systemTable, userTable);
                }
                else
                {
                    // Same insert with an extra CurrentActivity column and placeholder, placed
                    // before CreationTime so the select list lines up.
                    cmdText = string.Format("insert into [{2}] (Internal__Id__, ImportSequence, ImportTag, CurrentActivity, CreationTime{0}) (select Internal__Id__, case when (select max(ImportSequence) from [{2}]) is null then 1 else (select max(ImportSequence) from [{2}]) + 1 end, @ImportTag, @CurrentActivity, getdate(){1} from [{3}] where Internal__Id__ not in (select Internal__Id__ from [{2}]))", new object[]
					{
						text,
						text2,
						systemTable,
						userTable
					});
                }
                sqlConnection = new SqlConnection(GetConnectionString());
                sqlConnection.MonitorConnection();
                sqlConnection.Open();
                sqlConnection.ChangeDatabase(this.GetDatabaseName(campaignId));
                // CommandTimeout is 600 seconds because the insert scans the whole user table in
                // one statement.
                SqlCommand sqlCommand = new SqlCommand(cmdText, sqlConnection)
                {
                    CommandTimeout = 600
                };
                // A null importTag is sent explicitly as DBNull, so ImportTag is stored as NULL.
                if (importTag == null)
                {
                    SqlParameter sqlParameter = sqlCommand.CreateParameter();
                    sqlParameter.ParameterName = "@ImportTag";
                    sqlParameter.SqlValue = DBNull.Value;
                    sqlCommand.Parameters.Add(sqlParameter);
                }
                else
                {
                    sqlCommand.Parameters.AddWithValue("@ImportTag", importTag);
                }
                // Each optional parameter is added under the same empty check used to build the
                // column lists. Every placeholder in cmdText therefore has a parameter and none is
                // left over.
                if (!string.IsNullOrEmpty(currentActivity))
                {
                    sqlCommand.Parameters.AddWithValue("@CurrentActivity", currentActivity);
                }
                if (!string.IsNullOrEmpty(expectedProfit))
                {
                    sqlCommand.Parameters.AddWithValue("@ExpectedProfit", expectedProfit);
                }
                if (!string.IsNullOrEmpty(maxDialAttempts))
                {
                    sqlCommand.Parameters.AddWithValue("@MaxDialAttempts", maxDialAttempts);
                }
                // Rows affected by the insert; this is the value returned.
                num = sqlCommand.ExecuteNonQuery();
                try
                {
                    // Reuses the open connection to run the parameterless PostImport procedure
                    // after the insert. Its failure is ignored and does not change the returned
                    // count.
                    sqlCommand.CommandText = "PostImport";
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.Parameters.Clear();
                    sqlCommand.ExecuteNonQuery();
                }
                catch
                {
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
            return num;
        }

        /// <summary>
        /// Reports whether value passes the Convert call for dbType. Float is tested with
        /// ToDecimal. Unknown and any unlisted type give false. Example: "12" is true for Integer
        /// and "abc" is false.
        /// </summary>
        private static bool IsValueConvertible(DataFieldsConfiguration.DBTypes dbType, object value)
        {
            switch (dbType)
            {
                case DataFieldsConfiguration.DBTypes.Boolean:
                    try
                    {
                        Convert.ToBoolean(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Char:
                    try
                    {
                        Convert.ToChar(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Datetime:
                    try
                    {
                        Convert.ToDateTime(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Float:
                    try
                    {
                        Convert.ToDecimal(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Integer:
                    try
                    {
                        Convert.ToInt32(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.String:
                    try
                    {
                        Convert.ToString(value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case DataFieldsConfiguration.DBTypes.Unknown:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds an input parameter. When the Convert call for dbType succeeds, it stores the
        /// converted value and sets SqlDbType. Otherwise it keeps the raw value and leaves the type
        /// to be inferred, so a value that fails IsValueConvertible still yields a parameter.
        /// </summary>
        private static SqlParameter CreateTypedParameter(string parameterName, DataFieldsConfiguration.DBTypes dbType, object value)
        {
            SqlParameter sqlParameter = new SqlParameter();
            sqlParameter.ParameterName = parameterName;
            sqlParameter.Direction = ParameterDirection.Input;
            switch (dbType)
            {
                case DataFieldsConfiguration.DBTypes.Boolean:
                    // The raw value is assigned first, and the catch assigns it again, so a failed
                    // conversion leaves Value as the original and SqlDbType unset.
                    sqlParameter.Value = value;
                    try
                    {
                        sqlParameter.Value = Convert.ToBoolean(value);
                        sqlParameter.SqlDbType = SqlDbType.Bit;
                    }
                    catch
                    {
                        sqlParameter.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Char:
                    try
                    {
                        sqlParameter.Value = Convert.ToChar(value);
                        sqlParameter.SqlDbType = SqlDbType.Char;
                    }
                    catch
                    {
                        sqlParameter.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Datetime:
                    try
                    {
                        sqlParameter.Value = Convert.ToDateTime(value);
                        sqlParameter.SqlDbType = SqlDbType.DateTime;
                    }
                    catch
                    {
                        sqlParameter.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Float:
                    try
                    {
                        // The value is converted to decimal but typed as SqlDbType.Float, the same
                        // pairing IsValueConvertible checks.
                        sqlParameter.Value = Convert.ToDecimal(value);
                        sqlParameter.SqlDbType = SqlDbType.Float;
                    }
                    catch
                    {
                        sqlParameter.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Integer:
                    try
                    {
                        sqlParameter.Value = Convert.ToInt32(value);
                        sqlParameter.SqlDbType = SqlDbType.Int;
                    }
                    catch
                    {
                        sqlParameter.Value = value;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.String:
                    try
                    {
                        sqlParameter.Value = Convert.ToString(value);
                        sqlParameter.SqlDbType = SqlDbType.NVarChar;
                        // Size 250 is set on both the converted and raw paths, so string
                        // parameters carry the same length either way.
                        sqlParameter.Size = 250;
                    }
                    catch
                    {
                        sqlParameter.Value = value;
                        sqlParameter.Size = 250;
                    }
                    break;
                case DataFieldsConfiguration.DBTypes.Unknown:
                    // Unknown passes the raw value with no SqlDbType, so the provider infers the
                    // type from the value.
                    sqlParameter.Value = value;
                    break;
            }
            return sqlParameter;
        }
    }
}
