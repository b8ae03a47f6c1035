/*
 * Creates a campaign's user data table in the campaign database, adds one nullable column for each
 * configured field, and then adds unique constraints. The table is created first, with a Char(32)
 * Internal__Id__ key, a link to the given system table and role grants. Each field's column is
 * then added in its own short connection, optionally filled with a forced value. Unique
 * constraints are added last, once every column exists. Failures are caught at each stage, so a
 * failed step does not stop the later ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        /// <summary>
        /// Builds all SQL from the field configuration, with campaignId only choosing the database;
        /// tableName and systemTableName are placed between brackets as given.
        /// </summary>
        private void CreateUserDataTable(DataFieldsConfiguration configuration, string campaignId, string systemTableName, string tableName)
        {
          // A null configuration returns before any connection is opened, so no table is created.
          if (configuration == null)
            return;
          // Collects the names of unique fields during the column loop; their constraints are
          // added only after all columns exist.
          List<string> uniqueFields = new List<string>();
          // One connection object is reused throughout: it is opened, switched to the campaign
          // database and closed again for the creation step, for each column and for the
          // constraints.
          SqlConnection connection = new SqlConnection();
          connection.ConnectionString = this.GetConnectionString();
          StringBuilder stringBuilder = new StringBuilder(512);
          stringBuilder.AppendLine("(@internalId char(32)) AS BEGIN ");
          stringBuilder.AppendLine("select @internalId \"@internalId\", userdata \"*\", systemdata \"*\" from(");
          stringBuilder.Append("select convert(xml, (select ");
          bool flag = true;
          try
          {
            connection.MonitorConnection();
            connection.Open();
            // The campaign database is selected after every Open, since each reopen starts in the
            // connection string's default database.
            connection.ChangeDatabase(this.GetDatabaseName(campaignId));
            SqlCommand command = connection.CreateCommand();
            // The key column uses a binary collation, so ids compare byte by byte and
            // case-sensitively.
            command.CommandText = string.Format("CREATE TABLE [{0}] ([Internal__Id__] Char(32) COLLATE Latin1_General_BIN NOT NULL)", (object) tableName);
            command.ExecuteNonQuery();
            command.CommandText = string.Format("ALTER TABLE [{0}] ADD CONSTRAINT PK_Data PRIMARY KEY CLUSTERED(Internal__Id__)", (object) tableName);
            command.ExecuteNonQuery();
            // The foreign key sits on the system table and points at the new table, so deleting a
            // user data row cascades to its system row; WITH NOCHECK skips validating rows already
            // in the system table.
            command.CommandText = string.Format("ALTER TABLE [dbo].[{0}] WITH NOCHECK ADD  CONSTRAINT [FK_{0}_{1}] FOREIGN KEY([Internal__Id__]) REFERENCES [dbo].[{1}] ([Internal__Id__]) ON DELETE CASCADE", (object) systemTableName, (object) tableName);
            command.ExecuteNonQuery();
            // Enables the constraint for later inserts and updates without rechecking existing
            // rows.
            command.CommandText = string.Format("ALTER TABLE [dbo].[{0}] CHECK CONSTRAINT [FK_{0}_{1}]", (object) systemTableName, (object) tableName);
            command.ExecuteNonQuery();
            try
            {
              command.CommandText = string.Format("CREATE NONCLUSTERED INDEX [IX_{0}] ON [{0}] (Internal__Profit__)", (object) tableName);
              command.ExecuteNonQuery();
            }
            catch (SqlException ex) when (ex.Number == 1911)
            {
              // Internal__Profit__ is no column of the new table: the index is not made, the grants are.
            }
            // Grants read to billing access, insert, update and delete to the importer, and
            // execute to the observer, on the new table.
            DataManager.GrantPermissions(connection, tableName, DbRole.BillingAccess, DbPermission.Read);
            DataManager.GrantPermissions(connection, tableName, DbRole.Importer, DbPermission.InsertUpdateDelete);
            DataManager.GrantPermissions(connection, tableName, DbRole.Observer, DbPermission.Execute);
            connection.Close();
          }
          catch
          {
            try
            {
              connection.Close();
            }
            catch
            {
            }
          }
          try
          {
            // Each field yields an "if not exists ... begin alter table add" statement whose block
            // is closed later by "end", so columns that are already present are left untouched.
            foreach (DataFieldsConfiguration.FieldConfig field in configuration.Fields)
            {
              if (!field.Skip)
              {
                string str = (string) null;
                // Doubles "]" for the bracketed identifier and "'" for the string literal in the
                // syscolumns check, so a name like a]b becomes [a]]b] and O'Brien becomes
                // 'O''Brien'.
                string columnIdentifier = field.Name.Replace("]", "]]");
                string columnLiteral = field.Name.Replace("'", "''");
                string columnAlias = field.Name.Replace("\"", "\"\"");
                if (flag)
                  flag = false;
                else
                  stringBuilder.Append(",");
                if (field.FieldMeaning != FieldMeanings.Unknown)
                  stringBuilder.Append("'").Append(field.FieldMeaning.ToString()).Append("' \"").Append(columnAlias).Append("/@Meaning\", ");
                stringBuilder.Append("[").Append(columnIdentifier).Append("] \"").Append(columnAlias.Replace(' ', '_')).Append("\"");
                switch (field.DBType)
                {
                  case DataFieldsConfiguration.DBTypes.Boolean:
                    str = string.Format("if not exists (select * from syscolumns where id=object_id('{2}') and name='{3}') begin alter table [{2}] add [{0}] {1} NULL", (object) columnIdentifier, (object) SqlDbType.Bit, (object) tableName, (object) columnLiteral);
                    break;
                  case DataFieldsConfiguration.DBTypes.Integer:
                    str = string.Format("if not exists (select * from syscolumns where id=object_id('{2}') and name='{3}') begin alter table [{2}] add [{0}] {1} NULL", (object) columnIdentifier, (object) SqlDbType.Int, (object) tableName, (object) columnLiteral);
                    break;
                  case DataFieldsConfiguration.DBTypes.Datetime:
                    str = string.Format("if not exists (select * from syscolumns where id=object_id('{2}') and name='{3}') begin alter table [{2}] add [{0}] {1} NULL", (object) columnIdentifier, (object) SqlDbType.DateTime, (object) tableName, (object) columnLiteral);
                    break;
                  case DataFieldsConfiguration.DBTypes.Float:
                    str = string.Format("if not exists (select * from syscolumns where id=object_id('{2}') and name='{3}') begin alter table [{2}] add [{0}] {1} NULL", (object) columnIdentifier, (object) SqlDbType.Float, (object) tableName, (object) columnLiteral);
                    break;
                  case DataFieldsConfiguration.DBTypes.Char:
                    str = string.Format("if not exists (select * from syscolumns where id=object_id('{2}') and name='{3}') begin alter table [{2}] add [{0}] {1} NULL", (object) columnIdentifier, (object) SqlDbType.Char, (object) tableName, (object) columnLiteral);
                    break;
                  case DataFieldsConfiguration.DBTypes.String:
                    // A positive Length is used as given. Otherwise a unique field gets
                    // nvarchar(450), which stays within the index key size, while other fields get
                    // nvarchar(max). For example, Length 0 with UniqueConstraint gives
                    // nvarchar(450).
                    str = string.Format("if not exists (select * from syscolumns where id=object_id('{3}') and name='{4}') begin alter table [{3}] add [{0}] {1}({2}) NULL", (object) columnIdentifier, (object) SqlDbType.NVarChar, (object) (field.Length <= 0 ? (!field.UniqueConstraint ? "max" : "450") : field.Length.ToString()), (object) tableName, (object) columnLiteral);
                    break;
                  case DataFieldsConfiguration.DBTypes.Unknown:
                    // Unknown types add no column and are not recorded as unique; other unlisted
                    // types leave str null and are skipped below.
                    continue;
                }
                if (str != null)
                {
                  // A field is recorded as unique before its column is added, so a failed add
                  // later makes only its constraint fail.
                  if (field.UniqueConstraint)
                    uniqueFields.Add(field.Name);
                  if (field.ForceValue && !string.IsNullOrEmpty(field.ForcedValue))
                  {
                    try
                    {
                      connection.MonitorConnection();
                      connection.Open();
                      connection.ChangeDatabase(this.GetDatabaseName(campaignId));
                      SqlCommand forceCommand = connection.CreateCommand();
                      // The update sits inside the begin block, so the forced value is written
                      // only when the column was just added. It runs through sp_executesql so it
                      // is compiled after the new column exists, and the column name has its
                      // quotes doubled again because it sits inside an N'...' literal.
                      forceCommand.CommandText = string.Format("{0}; exec sp_executesql N'update [{2}] set [{1}]=@value', N'@value nvarchar(max)', @value=@forcedValue end", (object) str, (object) columnIdentifier.Replace("'", "''"), (object) tableName);
                      forceCommand.Parameters.AddWithValue("@forcedValue", field.ForcedValue);
                      // A failure here is caught, and the connection is closed in finally, so the
                      // loop continues with the next field.
                      forceCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                    finally
                    {
                      try
                      {
                        connection.Close();
                      }
                      catch
                      {
                      }
                    }
                  }
                  else
                  {
                    try
                    {
                      connection.MonitorConnection();
                      connection.Open();
                      connection.ChangeDatabase(this.GetDatabaseName(campaignId));
                      SqlCommand columnCommand = connection.CreateCommand();
                      // Closes the begin block, making this a plain guarded column add.
                      columnCommand.CommandText = string.Format("{0} end", (object) str);
                      columnCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                    finally
                    {
                      try
                      {
                        connection.Close();
                      }
                      catch
                      {
                      }
                    }
                  }
                }
              }
            }
            // A single opened connection serves every unique constraint.
            connection.MonitorConnection();
            connection.Open();
            connection.ChangeDatabase(this.GetDatabaseName(campaignId));
            SqlCommand constraintCommand = connection.CreateCommand();
            stringBuilder.AppendFormat(" from [{0}] where Internal__Id__=@internalId for xml path('userdata'), elements xsinil)) \"userdata\", convert(xml, (select [CurrentActivity], [PreviousActivity], [LastHandlerActivity], [LastContactId], [LastActivityChange], [LastHandler], [LastHandlingTime], [LastHandlingDuration], [TotalHandlingDuration], [TotalHandlers], [State], [PreviousState], [SortInfo], [DialingModeOverride], [DialStartDate], [DialEndDate], [CreationTime], [ImportSequence], [ImportTag], [TargetHandler], [PreferredAgent], [TargetDestination], [TargetMedia], [DialedCurrentActivity], [DialHistory], [TotalDialed], [MaxDialAttempts], [ExpectedProfit], [LastDialStatus], [LastDialStatusCount], [LastDialedDestination], [Excluded], [VMFlagged], [RestrictedDialStartDate], [LastQualification] from systemdata where Internal__Id__=@internalId for xml path('systemdata'), elements xsinil)) \"systemdata\") X for xml path('campaigndata')\n", (object) tableName);
            stringBuilder.AppendLine("END");
            for (int index = 0; index < uniqueFields.Count; ++index)
            {
              try
              {
                // Each constraint name takes a fresh 32-hex-digit Guid, so repeated runs never
                // clash on the name. A column holding duplicate values, or one already unique,
                // makes only that ALTER fail.
                constraintCommand.CommandText = string.Format("ALTER TABLE [{2}] ADD CONSTRAINT [IX_{2}_{0}] UNIQUE NONCLUSTERED ( [{1}] ASC )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]", (object) Guid.NewGuid().ToString("N"), (object) uniqueFields[index].Replace("]", "]]"), (object) tableName);
                constraintCommand.ExecuteNonQuery();
              }
              catch
              {
              }
            }
          }
          catch
          {
          }
          finally
          {
            // Closes the connection whether the constraint step finished or threw.
            try
            {
              if (connection != null)
                connection.Close();
            }
            catch
            {
            }
          }
        }
    }
}
