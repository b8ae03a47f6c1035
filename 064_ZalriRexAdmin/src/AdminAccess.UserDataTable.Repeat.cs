/*
 * Creates a SQL Server table keyed by a 32-character internal id and adds one nullable column per
 * configured field, with optional forced values and unique constraints. One SqlConnection is
 * opened and closed again for each phase: the table with its keys, index and grants; one batch per
 * field; then the unique constraints collected during the field loop. Alongside, a single
 * StringBuilder gathers the text of a FOR XML query over the new table and systemdata. Database
 * errors are caught and dropped in every phase, so a failed step leaves later steps to run on
 * whatever already exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using DCInfo = ZalriRex.DataContainer.DataContainerInfo;
using MTCC = ZalriRex.DataContainer.TableConfiguration.ColumnConfiguration;
using ComplexMatching;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using ZalriRex.Data;
using ZalriRex.NamedPipes;
using static ZalriRex.Admin.AdminAccess.ClientAuthorizationContainer;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        /// <summary>
        /// Does nothing when dtConfig is null. DataViewName names the table being built, and
        /// dataViewPrefix names an existing table that gets a foreign key onto it. Db is resolved
        /// through GetDBName each time the connection is reopened.
        /// </summary>
        private void CreateUserDataViewIndexes_looseEnd(DataFieldsConfiguration dtConfig, string Db, string dataViewPrefix, string DataViewName)
        {
            if (dtConfig == null)
            {
                return;
            }
            List<string> UniqueColumns = new List<string>();
            // The names are only escaped, not wrapped: callers add the brackets or quotes
            // themselves. viewNameLiteral goes inside object_id('...') and quotedViewName goes
            // inside [...].
            string quotedViewName = EscapeIdentifier(DataViewName);
            string viewNameLiteral = EscapeLiteral(DataViewName);
            string quotedPrefix = EscapeIdentifier(dataViewPrefix);
            SqlConnection cnn = new SqlConnection();
            cnn.ConnectionString = this.GetWebConfigConnectionString();            
            StringBuilder sbStatement = new StringBuilder(512);
            // AppendLine returns the builder it was called on, so these two names and sbStatement
            // all refer to one instance, and every append lands in the same text.
            StringBuilder sbStatementDataView = sbStatement.AppendLine("(@internalId char(32)) AS BEGIN ");
            StringBuilder sbStatementDataContainerWrapper = sbStatement.AppendLine("select @internalId \"@internalId\", userdata \"*\", systemdata \"*\" from(");
            sbStatement.Append("select convert(xml, (select ");
            // Tells the field loop whether a comma is needed before the next select column.
            bool first = true;
            try
            {
                cnn.MonitorConnection();
                cnn.Open();
                cnn.ChangeDatabase(this.GetDBName(Db));
                SqlCommand cmd = cnn.CreateCommand();
                // If the table already exists this throws. The catch below then closes the
                // connection and skips the keys, index and grants, while the field loop still runs
                // and adds only the missing columns.
                cmd.CommandText = string.Format("CREATE TABLE [{0}] ([Internal__Id__] Char(32) COLLATE Latin1_General_BIN NOT NULL)", quotedViewName);
                int countRes = cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("ALTER TABLE [{0}] ADD CONSTRAINT PK_Data PRIMARY KEY CLUSTERED(Internal__Id__)", quotedViewName);
                int res = cmd.ExecuteNonQuery();
                // The key sits on the prefix table and points at the new table, so deleting a row
                // here cascades to the prefix row with the same id. WITH NOCHECK skips checking
                // existing prefix rows, and the CHECK CONSTRAINT statement that follows keeps the
                // key enforced for later changes.
                cmd.CommandText = string.Format("ALTER TABLE [dbo].[{0}] WITH NOCHECK ADD  CONSTRAINT [FK_{0}_{1}] FOREIGN KEY([Internal__Id__]) REFERENCES [dbo].[{1}] ([Internal__Id__]) ON DELETE CASCADE", quotedPrefix, quotedViewName);
                res = cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("ALTER TABLE [dbo].[{0}] CHECK CONSTRAINT [FK_{0}_{1}]", quotedPrefix, quotedViewName);
                res = cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("CREATE NONCLUSTERED INDEX [IX_{0}] ON [{0}] (Internal__Profit__)", quotedViewName);
                // Only this error number is ignored; any other failure falls to the outer catch
                // and skips the grants.
                try { res = cmd.ExecuteNonQuery(); }
                catch (SqlException ex) when (ex.Number == 1911) { } // Internal__Profit__ is no column of the new table

                DataManager.GrantPermissions(cnn, DataViewName, DbRole.Operator, DbPermission.Select | DbPermission.SelectOverride);
                DataManager.GrantPermissions(cnn, DataViewName, DbRole.Supervisor, DbPermission.Select);                
                DataManager.GrantPermissions(cnn, DataViewName, DbRole.Dialer, DbPermission.Select | DbPermission.Update);
                cnn.Close();
            }
            catch
            {
                // The connection is reused by the field loop, so it must be closed here even after
                // a failure.
                try { cnn.Close(); }
                catch { }
            }
            try
            {
                SqlCommand cmd;

                // Each field opens and closes the connection on its own, so a failing field does
                // not stop the ones after it.
                foreach (DataFieldsConfiguration.FieldConfig fConf in dtConfig.Fields)
                {
                    string addFieldStatement = null;
                    if (fConf.Skip)
                        continue;
                    string columnName = EscapeIdentifier(fConf.Name);
                    string columnLiteral = EscapeLiteral(fConf.Name);
                    if (first)
                        first = false;
                    else
                        sbStatement.Append(",");
                    // A field with a meaning also emits a literal aliased Name/@Meaning, which FOR
                    // XML PATH turns into a Meaning attribute on that field's element. It must
                    // come before the element's own column for the attribute to attach.
                    if (fConf.FieldMeaning != FieldMeanings.NotApplicable)
                        sbStatement.Append("'").Append(fConf.FieldMeaning.ToString()).Append("' \"").Append(fConf.Name.Replace("\"", "\"\"")).Append("/@Meaning\", ");
                    // Spaces in the element name become underscores, so a field "Due Date" yields
                    // element Due_Date. Embedded double quotes are doubled for the quoted alias.
                    sbStatement.Append("[").Append(columnName).Append("] \"").Append(fConf.Name.Replace(' ', '_').Replace("\"", "\"\"")).Append("\"");
                    // Each case leaves an IF NOT EXISTS ... BEGIN open, to be closed later with "
                    // end", so a column is added only when syscolumns lacks it. SqlDbType names
                    // serve as SQL type names, and Char gets no length, which SQL Server reads as
                    // char(1).
                    switch (fConf.DBType)
                    {
                        case DataFieldsConfiguration.DBTypes.Boolean:
                            addFieldStatement = string.Format("if not exists (select * from syscolumns where id=object_id('{3}') and name='{4}') begin alter table [{2}] add [{0}] {1} NULL",
                                columnName, System.Data.SqlDbType.Bit, quotedViewName, viewNameLiteral, columnLiteral);
                            break;
                        case DataFieldsConfiguration.DBTypes.Integer:
                            addFieldStatement = string.Format("if not exists (select * from syscolumns where id=object_id('{3}') and name='{4}') begin alter table [{2}] add [{0}] {1} NULL",
                                columnName, SqlDbType.Int, quotedViewName, viewNameLiteral, columnLiteral);
                            break;
                        case DataFieldsConfiguration.DBTypes.Datetime:
                            addFieldStatement = string.Format("if not exists (select * from syscolumns where id=object_id('{3}') and name='{4}') begin alter table [{2}] add [{0}] {1} NULL",
                                columnName, System.Data.SqlDbType.DateTime, quotedViewName, viewNameLiteral, columnLiteral);
                            break;
                        case DataFieldsConfiguration.DBTypes.Float:
                            addFieldStatement = string.Format("if not exists (select * from syscolumns where id=object_id('{3}') and name='{4}') begin alter table [{2}] add [{0}] {1} NULL",
                                columnName, System.Data.SqlDbType.Float, quotedViewName, viewNameLiteral, columnLiteral);
                            break;
                        case DataFieldsConfiguration.DBTypes.Char:
                            addFieldStatement = string.Format("if not exists (select * from syscolumns where id=object_id('{3}') and name='{4}') begin alter table [{2}] add [{0}] {1} NULL",
                                columnName, System.Data.SqlDbType.Char, quotedViewName, viewNameLiteral, columnLiteral);
                            break;
                        case DataFieldsConfiguration.DBTypes.String:
                            // A configured length wins. Otherwise a unique field gets 450, which
                            // keeps the nvarchar key within SQL Server's 900-byte index limit, and
                            // any other field gets max. Example: Length 0 with UniqueConstraint
                            // set yields nvarchar(450).
                            addFieldStatement = string.Format("if not exists (select * from syscolumns where id=object_id('{4}') and name='{5}') begin alter table [{3}] add [{0}] {1}({2}) NULL",
                                columnName, System.Data.SqlDbType.NVarChar, fConf.Length > 0 ? fConf.Length.ToString() : (fConf.UniqueConstraint ? "450" : "max"), quotedViewName, viewNameLiteral, columnLiteral);
                            break;
                        // An unknown type builds no statement, so the field gets no column and no
                        // unique constraint, yet it stays in the select list.
                        default:
                            break;
                    }

                    if (addFieldStatement != null)
                    {
                        // Queued even when the column already existed; the constraints are added
                        // after the loop.
                        if (fConf.UniqueConstraint)
                            UniqueColumns.Add(fConf.Name);
                        if (fConf.ForceValue)
                        {
                            // An empty forced value falls through to the plain column add below.
                            if (!string.IsNullOrEmpty(fConf.ForcedValue))
                            {
                                try
                                {
                                    cnn.MonitorConnection();
                                    cnn.Open();
                                    cnn.ChangeDatabase(this.GetDBName(Db));

                                    cmd = cnn.CreateCommand();
                                    // The update runs through exec because a column added in a
                                    // batch cannot be referenced by a statement compiled with that
                                    // batch. It sits inside the IF block, so values are forced
                                    // only on a newly created column. The value is nested in two
                                    // literals, so O'Neil becomes O''''Neil here, O''Neil inside
                                    // exec, and O'Neil in the table. Names are bracket-escaped
                                    // first, then quote-escaped for the exec string.
                                    cmd.CommandText = string.Format("{0}; exec('update [{3}] set [{1}]=''{2}''') end", addFieldStatement, EscapeLiteral(columnName), fConf.ForcedValue.Replace("'", "''''"), EscapeLiteral(quotedViewName));
                                    int insCountRes = cmd.ExecuteNonQuery();
                                }
                                catch { }
                                finally
                                {
                                    try
                                    {
                                        cnn.Close();
                                    }
                                    catch { }
                                }
                                // Skips the plain add, since the batch above already created the
                                // column.
                                continue;
                            }
                        }

                        try
                        {
                            cnn.MonitorConnection();
                            cnn.Open();
                            cnn.ChangeDatabase(this.GetDBName(Db));

                            cmd = cnn.CreateCommand();
                            // Closes the BEGIN left open by the type switch.
                            cmd.CommandText = string.Format("{0} end", addFieldStatement);
                            int countRes = cmd.ExecuteNonQuery();

                        }
                        catch { }
                        finally
                        {
                            try
                            {
                                cnn.Close();
                            }
                            catch { }
                        }
                    }
                }//foreach


                cnn.MonitorConnection();
                cnn.Open();
                cnn.ChangeDatabase(this.GetDBName(Db));
               
                cmd = cnn.CreateCommand();
                // Closes the field list with a FROM over the new table, then adds a second XML
                // element with fixed systemdata columns for the same id. Both are wrapped in one
                // campaigndata element.
                sbStatement.AppendFormat(" from [{0}] where Internal__Id__=@internalId for xml path('userdata'), elements xsinil)) \"userdata\", convert(xml, (select [CurrentActivity], [PreviousActivity], [LastHandlerActivity], [LastContactId], [LastActivityChange], [LastHandler], [LastHandlingTime], [LastHandlingDuration], [TotalHandlingDuration], [TotalHandlers], [State], [PreviousState], [SortInfo], [DialingModeOverride], [DialStartDate], [DialEndDate], [CreationTime], [ImportSequence], [ImportTag], [TargetHandler], [PreferredAgent], [TargetDestination], [TargetMedia], [DialedCurrentActivity], [DialHistory], [TotalDialed], [MaxDialAttempts], [ExpectedProfit], [LastDialStatus], [LastDialStatusCount], [LastDialedDestination], [Excluded], [VMFlagged], [RestrictedDialStartDate], [LastQualification] from systemdata where Internal__Id__=@internalId for xml path('systemdata'), elements xsinil)) \"systemdata\") X for xml path('campaigndata')\n", quotedViewName);
                StringBuilder sbStatementStatementFinish = sbStatement.AppendLine("END");
                // The constraint names carry a GUID in format N (32 hex digits, no hyphens), so
                // names do not collide between runs. A constraint that fails, for example because
                // of duplicate existing values, is skipped silently.
                for (int i = 0; i < UniqueColumns.Count; i++)
                {
                    try
                    {
                        cmd.CommandText = string.Format("ALTER TABLE [{2}] ADD CONSTRAINT [IX_{2}_{0}] UNIQUE NONCLUSTERED ( [{1}] ASC )" +
                            "WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]",
                            Guid.NewGuid().ToString("N"), EscapeIdentifier(UniqueColumns[i]), quotedViewName);
                        int iNumOfRecords = cmd.ExecuteNonQuery();
                    }
                    catch { }
                }
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                try
                {
                    // Runs on the normal path and the error path alike, so the connection is left
                    // closed either way.
                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                }
                catch { }
            }            
        }

        /// <summary>
        /// Doubles closing brackets so a name can sit inside [...]: a]b becomes a]]b. Null passes
        /// through unchanged.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal: O'Neil becomes O''Neil. Null
        /// passes through unchanged.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
