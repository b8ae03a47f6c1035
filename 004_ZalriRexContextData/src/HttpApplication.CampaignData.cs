/*
 * Stores and looks up campaign contact records in SQL Server, and builds context XML from
 * configured helper accessors. CreateCampaignData writes one row to the campaign's user table and
 * then one row to its system table, and both rows share the same internal id. The
 * GetInternalIdentity methods find that id again, either from an explicit filter or by searching
 * the fields that the campaign's FieldsConfig marks as phone, email or customer-id fields.
 * ReadContactHistory streams stored history into a writer the caller supplies. GetCompleteData and
 * ListMatchingData create accessor types from ListHelperAssemblies and merge the XML they return
 * into one document. Each database method opens its own connection through OpenConnection and
 * closes it in a finally block.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Collections.Specialized;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using System.Xml;
using System.Text;
using Belnolia.Api;
using ZalriRex.ApplicationServer;
using System.Collections.Generic;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Security.Cryptography;
using System.Globalization;
using Belnolia.Api.ContextData;

namespace ZalriRex.ContextData
{
  public partial class HttpApplication : BaseApplication, IContextDataAccessor, IBelnoliaDirectDataApi, IContextDataApi
  {
    /// <summary>
    /// Inserts a new contact in two steps. The first insert goes to the user table and uses the
    /// elements under contextdata/campaigndata that match a configured field. Only if that insert
    /// affects a row does a second insert go to the system table, using the elements under
    /// contextdata/systemdata plus CurrentActivity and LastContactId. When doc is null, the user
    /// row gets only Internal__id__, and the system row gets only the internal id, the activity and
    /// the contact. Errors from the first insert are rethrown. Errors from the fallback system
    /// insert are swallowed.
    /// </summary>
    private void CreateCampaignData(Campaign campaign, IActivity activity, String contactId, String filterName, String filterValue, XmlDocument doc)
    {
      XmlNodeList fields = campaign.FieldsConfig.SelectNodes("FieldsConfig/FieldConfig");
      XmlNode fields2 = doc == null ? null : doc.SelectSingleNode("contextdata/campaigndata");
      XmlNode systemData = doc == null ? null : doc.SelectSingleNode("contextdata/systemdata");

      string internalId;
      // Verbose logging is on only when the definition is HttpApplicationSettings with DebugLevel
      // 9 or higher. Any exception while reading it leaves logging off.
      bool bDebug = false;
      try
      {
        if (m_ApplicationDefinition is ZalriRex.ApplicationServer.Configuration.HttpApplicationSettings)
        {
          bDebug = (((ZalriRex.ApplicationServer.Configuration.HttpApplicationSettings)m_ApplicationDefinition).DebugLevel >= 9);
        }
      }
      catch
      {
      }
      // When the caller filters on Internal__id__ (case-insensitive), that value is reused as the
      // key. Otherwise a new Guid in "N" format is used, which is 32 hex digits without hyphens.
      if (filterName != null && filterName.Equals("Internal__id__",StringComparison.OrdinalIgnoreCase))
      {
        internalId = filterValue;
        if (bDebug) BaseApplication.Monitoring.Log("Internal id " + internalId, "CreateContextData", MonitoringLevel.High);
      }
      else
      {
        internalId = Guid.NewGuid().ToString("N");
        if (bDebug) BaseApplication.Monitoring.Log("New internal id " + internalId, "CreateContextData", MonitoringLevel.High);
      }
      // The using block disposes the connection, and the finally block below also closes it,
      // whether the inserts succeed or throw.
      using (SqlConnection conn = OpenConnection(campaign.ConnectionProperties))
      {
        try
        {
          StringBuilder buildInsert = new StringBuilder();

          int nbFields = 0;
          
          if (bDebug)
          {
            // debug only : check
            if (fields == null) BaseApplication.Monitoring.Log("No fields node found", "CreateContextData", MonitoringLevel.High);
            else if (fields.Count == 0) BaseApplication.Monitoring.Log("No fields defined", "CreateContextData", MonitoringLevel.High);
            else BaseApplication.Monitoring.Log(fields.Count + " fields defined", "CreateContextData", MonitoringLevel.High);
          }

          // The column list starts with the key column. With no UserTable set and two matching
          // fields A and B, the final text is "INSERT INTO [Data] (Internal__id__,[A],[B]) VALUES
          // (@Internal__id__,@A,@B)".
          buildInsert.Append(String.Format("INSERT INTO [{0}] (Internal__id__", (campaign.UserTable ?? "Data")));
          // This walk over the campaigndata elements must visit nodes in the same order as the
          // value walk below, so that each column lines up with its parameter placeholder.
          if (fields2 != null)
          {
            foreach (XmlNode node in fields2.ChildNodes)
            {
              if (node.NodeType == XmlNodeType.Element)
              {
                if (bDebug) BaseApplication.Monitoring.Log("Trying to update " + node.Name, "CreateContextData", MonitoringLevel.High);
                // Element names are matched to FieldConfig NewFieldName case-insensitively, but
                // the configured spelling is what goes into the SQL.
                for (int i = 0; i < fields.Count; i++)
                {
                  if (fields[i]["NewFieldName"].InnerText.Equals(node.Name, StringComparison.OrdinalIgnoreCase))
                  {
                    buildInsert.Append(",[").Append(fields[i]["NewFieldName"].InnerText).Append("]");
                    if (bDebug) BaseApplication.Monitoring.Log("Found matching field [" + fields[i]["NewFieldName"].InnerText + "]", "CreateContextData", MonitoringLevel.High);
                  }
                  else if (bDebug)
                  {
                    BaseApplication.Monitoring.Log("Not matching field [" + fields[i]["NewFieldName"].InnerText + "]", "CreateContextData", MonitoringLevel.High);
                  }
                }
              }
            }
          }
          else
          {
            // debug only : check
            if (bDebug) BaseApplication.Monitoring.Log("No campaign structure node", "CreateContextData", MonitoringLevel.High);
          }
          // Parameters are added to the command while the VALUES list is being built, so the
          // command is created before the text is complete.
          buildInsert.Append(") VALUES (@Internal__id__");

          SqlCommand commandInsert = conn.CreateCommand();
          commandInsert.Parameters.AddWithValue("@Internal__id__", internalId);

          // Second walk over the same elements. It converts each matched value to the type named
          // by the field's DBType.
          if (fields2 != null)
          {
            foreach (XmlNode node in fields2.ChildNodes)
            {
              if (node.NodeType == XmlNodeType.Element)
              {
                for (int i = 0; i < fields.Count; i++)
                {
                  if (fields[i]["NewFieldName"].InnerText.Equals(node.Name, StringComparison.OrdinalIgnoreCase))
                  {
                    Object newValue = DBNull.Value;
                    try
                    {
                      // Enum.Parse is case-sensitive here, so a DBType text that differs in case,
                      // or is unknown, throws. The catch below then logs the field as invalid and
                      // stores NULL for it.
                      DataFieldsConfiguration.DBTypes dbType = (DataFieldsConfiguration.DBTypes)(Enum.Parse(typeof(DataFieldsConfiguration.DBTypes), fields[i]["DBType"].InnerText));
                      // The switch has no default, so a parsed DBType that no case handles keeps
                      // the DBNull value and is stored as NULL.
                      switch (dbType)
                      {
                        case DataFieldsConfiguration.DBTypes.String:
                          // String values are stored as-is, so an empty element stores an empty
                          // string and not NULL.
                          newValue = node.InnerText;
                          break;
                        case DataFieldsConfiguration.DBTypes.Integer:
                          if (String.IsNullOrEmpty(node.InnerText))
                          {
                            newValue = DBNull.Value;
                          }
                          else
                          {
                            // int.Parse uses the current culture. Text such as "12a" throws, and
                            // the catch below stores NULL for the field.
                            newValue = int.Parse(node.InnerText);
                          }
                          break;
                        case DataFieldsConfiguration.DBTypes.Boolean:
                          if (String.IsNullOrEmpty(node.InnerText))
                          {
                            newValue = DBNull.Value;
                          }
                          else
                          {
                            // bool.Parse accepts only "true" or "false", in any case. An element
                            // holding "1" throws and ends up as NULL.
                            newValue = bool.Parse(node.InnerText);
                          }
                          break;
                        case DataFieldsConfiguration.DBTypes.Character:
                          if (String.IsNullOrEmpty(node.InnerText))
                          {
                            newValue = DBNull.Value;
                          }
                          else
                          {
                            // char.Parse requires exactly one character. "ab" throws and is stored
                            // as NULL.
                            newValue = char.Parse(node.InnerText);
                          }
                          break;
                        case DataFieldsConfiguration.DBTypes.Float:
                          if (String.IsNullOrEmpty(node.InnerText))
                          {
                            newValue = DBNull.Value;
                          }
                          else
                          {
                            // XmlConvert reads the XML number format independent of culture. "1.5"
                            // parses, while "1,5" throws and becomes NULL.
                            newValue = System.Xml.XmlConvert.ToDouble(node.InnerText);
                          }
                          break;
                        case DataFieldsConfiguration.DBTypes.DateTime:
                          if (string.IsNullOrEmpty(node.InnerText))
                          {
                            newValue = DBNull.Value;
                          }
                          else
                          {
                            try
                            {
                              // Tries the XML date format first, such as yyyy-MM-ddTHH:mm:ss, and
                              // keeps any time zone unspecified.
                              newValue = System.Xml.XmlConvert.ToDateTime(node.InnerText, System.Xml.XmlDateTimeSerializationMode.Unspecified);
                            }
                            catch (FormatException)
                            {
                              // Fallback: the XmlDateTimeFormat setting may list several formats
                              // separated by ';', and each one is tried; with no setting, the
                              // invariant "G" pattern is used. If both attempts fail, the
                              // FormatException reaches the catch below and the field is stored as
                              // NULL.
                              newValue = DateTime.ParseExact(node.InnerText, (this.Settings["XmlDateTimeFormat"] ?? "G").Split(new char[] { ';' }), CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal);
                            }
                          }
                          break;
                      }
                      buildInsert.Append(",@").Append(fields[i]["NewFieldName"].InnerText);
                      commandInsert.Parameters.AddWithValue("@" + fields[i]["NewFieldName"].InnerText, newValue);
                      // The else belongs to the inner if, so both log messages are written only
                      // when debug logging is on.
                      if (bDebug) if (newValue == null) BaseApplication.Monitoring.Log("Added null parameter @" + fields[i]["NewFieldName"].InnerText, "CreateContextData", MonitoringLevel.High);
                          else  BaseApplication.Monitoring.Log("Added value parameter @" + fields[i]["NewFieldName"].InnerText + "=" + newValue.ToString() + " (" + newValue.GetType().Name + ")", "CreateContextData", MonitoringLevel.High);
                      nbFields++;
                    }
                    catch (Exception)
                    {
                      // null or invalid value, stored as NULL, continue
                      BaseApplication.Monitoring.Log("Invalid value parameter @" + fields[i]["NewFieldName"].InnerText, "CreateContextData", MonitoringLevel.High);
                      // A column was already added for this field in the first walk, so a
                      // placeholder and a NULL parameter are still added here to keep the column
                      // and value counts equal.
                      buildInsert.Append(",@").Append(fields[i]["NewFieldName"].InnerText);
                      commandInsert.Parameters.AddWithValue("@" + fields[i]["NewFieldName"].InnerText, DBNull.Value);
                    }
                    // Stops at the first matching field config, so each element contributes at
                    // most one value.
                    break;
                  }
                }

              }
            }
          }

          buildInsert.Append(")");

          commandInsert.CommandType = CommandType.Text;
          commandInsert.CommandText = buildInsert.ToString();
          if (bDebug) BaseApplication.Monitoring.Log("Executing command: " + commandInsert.CommandText, "CreateContextData", MonitoringLevel.High);

          // first count: main campaign entry
          int count = commandInsert.ExecuteNonQuery();
          if (count > 0)
          {
            // The first command is disposed before the variable is reused for the system-table
            // insert.
            commandInsert.Dispose();
            if (systemData != null)
            {
              bool bDefinedCurrentActivity = false;
              bool bDefinedLastContactId = false;

              // try getting data schema
              DataTable dt = null;
              try
              {
                // Reads the system table's column metadata; the restriction array filters by table
                // name. If this fails, dt stays null and every system value is passed as a string.
                dt = conn.GetSchema("columns", new String[] { null, null, campaign.SystemTable, null });
              }
              catch
              {
              }
              // The builder and counter are reset for the second insert statement.
              buildInsert = new StringBuilder();
              nbFields = 0;
              buildInsert.AppendFormat("INSERT INTO [{0}] (Internal__id__", campaign.SystemTable);
              // System columns come straight from the element names, with no field configuration
              // involved.
              foreach (XmlNode node in systemData.ChildNodes)
              {
                if (node.NodeType == XmlNodeType.Element)
                {
                  // no field per type configuration for the moment
                  buildInsert.Append(",[").Append(node.Name).Append("]");

                  // defined currents
                  if (node.Name.Equals("CurrentActivity", StringComparison.OrdinalIgnoreCase)) bDefinedCurrentActivity = true;
                  else if (node.Name.Equals("LastContactId", StringComparison.OrdinalIgnoreCase)) bDefinedLastContactId = true;
                }
              }
              // Adds the columns that were not supplied. Their parameters are added at the end, in
              // this same order.
              if (!bDefinedCurrentActivity) buildInsert.Append(",CurrentActivity");
              if (!bDefinedLastContactId) buildInsert.Append(",LastContactId");
              buildInsert.Append(") VALUES (@Internal__id__");

              commandInsert = conn.CreateCommand();
              commandInsert.Parameters.AddWithValue("@Internal__id__", internalId);
              foreach (XmlNode node in systemData.ChildNodes)
              {
                if (node.NodeType == XmlNodeType.Element)
                {
                  Object newValue = DBNull.Value;
                  try
                  {
                    bool fieldTypeHandled = false;
                    // The placeholder is appended before the value is worked out, because every
                    // path below adds a parameter with this name.
                    buildInsert.Append(",@").Append(node.Name);
                    if (dt != null)
                    {
                      // Looks for the schema row whose column name matches the element, ignoring
                      // case.
                      for (int r = 0; r < dt.Rows.Count; r++)
                      {
                        DataRow currentRow = dt.Rows[r];
                        // In the SqlClient columns schema, item 3 is the column name and item 7 is
                        // the SQL data type name.
                        if (currentRow.ItemArray[3].ToString().Equals(node.Name, StringComparison.OrdinalIgnoreCase))
                        {
                          String typeName;
                          try
                          {
                            typeName = (currentRow.ItemArray[7].ToString());
                            // datetime columns use the same two-step date parsing as the campaign
                            // fields above.
                            if (typeName.Equals("datetime", StringComparison.OrdinalIgnoreCase))
                            {
                              if (string.IsNullOrEmpty(node.InnerText))
                              {
                                newValue = DBNull.Value;
                              }
                              else
                              {
                                try
                                {
                                  newValue = System.Xml.XmlConvert.ToDateTime(node.InnerText, System.Xml.XmlDateTimeSerializationMode.Unspecified);
                                }
                                catch (FormatException)
                                {
                                  newValue = DateTime.ParseExact(node.InnerText, (this.Settings["XmlDateTimeFormat"] ?? "G").Split(new char[] { ';' }), CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal);
                                }
                              }
                            }
                            else if (typeName.Equals("int", StringComparison.OrdinalIgnoreCase) || typeName.Equals("long", StringComparison.OrdinalIgnoreCase))
                            {
                              if (string.IsNullOrEmpty(node.InnerText))
                              {
                                newValue = DBNull.Value;
                              }
                              else
                              {
                                newValue = int.Parse(node.InnerText);
                              }
                            }
                            else if (typeName.Equals("float", StringComparison.OrdinalIgnoreCase) || typeName.Equals("double", StringComparison.OrdinalIgnoreCase))
                            {
                              if (string.IsNullOrEmpty(node.InnerText))
                              {
                                newValue = DBNull.Value;
                              }
                              else
                              {
                                // float and double columns are parsed in the XML number format.
                                newValue = System.Xml.XmlConvert.ToDouble(node.InnerText);
                              }
                            }
                            else if (typeName.Equals("bit", StringComparison.OrdinalIgnoreCase))
                            {
                              if (string.IsNullOrEmpty(node.InnerText))
                              {
                                newValue = DBNull.Value;
                              }
                              else
                              {
                                // bit columns require "true" or "false"; other text throws into
                                // the catch below.
                                newValue = bool.Parse(node.InnerText);
                              }
                            }
                            else
                            {
                              //default treatment
                              XmlAttribute nodeNil = (node.Attributes == null ? null : node.Attributes.GetNamedItem("nil", @"http://www.w3.org/2001/XMLSchema-instance") as XmlAttribute);
                              // bool.Parse on the nil attribute throws for "1". That exception
                              // falls to the catch below, and the text is then passed as a string.
                              if (nodeNil != null && bool.Parse(nodeNil.Value))
                              {
                                newValue = DBNull.Value;
                              }
                              else
                              {
                                newValue = node.InnerText;
                              }
                            }
                            // A parameter is added only after the conversion succeeds. That is why
                            // a failed conversion can still fall back to the string value.
                            commandInsert.Parameters.AddWithValue("@" + node.Name, newValue);
                            fieldTypeHandled = true;
                            break;
                          }
                          catch
                          {
                            // A conversion failure ends the schema search with fieldTypeHandled
                            // still false.
                            break;
                          }
                        }
                      }
                    }

                    // Used when no schema is available, no column matched, or a conversion failed.
                    if (!fieldTypeHandled)
                    {
                      // by default we pass as a string
                      commandInsert.Parameters.AddWithValue("@" + node.Name, node.InnerText);
                    }
                    nbFields++;
                  }
                  catch
                  {
                  }
                }
              }
              if (!bDefinedCurrentActivity)
              {
                buildInsert.Append(",@CurrentActivity");
                // With no activity, the marker "_CTX" is stored as the current activity.
                commandInsert.Parameters.AddWithValue("@CurrentActivity", (activity != null ? activity.Id : "_CTX"));
              }
              if (!bDefinedLastContactId)
              {
                buildInsert.Append(",@LastContactId");
                // A null or empty contact id is stored as NULL.
                if (String.IsNullOrEmpty(contactId))
                {
                  commandInsert.Parameters.AddWithValue("@LastContactId", DBNull.Value);
                }
                else
                {
                  commandInsert.Parameters.AddWithValue("@LastContactId", contactId);
                }
              }
              buildInsert.Append(")");
              commandInsert.CommandType = CommandType.Text;
              commandInsert.CommandText = buildInsert.ToString();
              // Executes the system insert; an exception here reaches the outer catch and is
              // rethrown.
              count = commandInsert.ExecuteNonQuery();
            }
            else
            {
              // debug only : check
              if (bDebug) BaseApplication.Monitoring.Log("No system node found", "CreateContextData", MonitoringLevel.High);

              // no system data, but have to set current activity

              commandInsert = conn.CreateCommand();
              commandInsert.CommandType = CommandType.Text;
              // With no systemdata node, only the key, the current activity and the last contact
              // go into the system table.
              commandInsert.CommandText = String.Format("INSERT INTO [{0}] (Internal__id__, CurrentActivity, LastContactId) VALUES (@Internal__id__, @CurrentActivity, @LastContactId)", campaign.SystemTable);
              commandInsert.Parameters.AddWithValue("@Internal__id__", internalId);
              commandInsert.Parameters.AddWithValue("@CurrentActivity", (activity != null ? activity.Id : "_CTX"));
              if (String.IsNullOrEmpty(contactId))
              {
                commandInsert.Parameters.AddWithValue("@LastContactId", DBNull.Value);
              }
              else
              {
                commandInsert.Parameters.AddWithValue("@LastContactId", contactId);
              }
              // A failure of this fallback insert is swallowed, and the user-table row stays in
              // place.
              try
              {
                count = commandInsert.ExecuteNonQuery();
                if (bDebug) BaseApplication.Monitoring.Log(count.ToString() + " record affected", "CreateContextData", MonitoringLevel.High);
              }
              catch
              {
              }
            }
          }
          else
          {
            // debug only : check
            if (bDebug) BaseApplication.Monitoring.Log("No record affected", "CreateContextData", MonitoringLevel.High);
          }
        }
        catch (Exception ex)
        {
          // The exception is logged only when debugging and is always rethrown to the caller.
          if (bDebug) BaseApplication.Monitoring.Log("Exception: " + ex.Message, "CreateContextData", MonitoringLevel.High);

          throw;
        }
        finally
        {
          conn.Close();
        }
      }
    }

    /// <summary>
    /// Returns the internal id of the first user-table row where the named column equals
    /// filterValue, or null when no row matches. A filter on Internal__Id__ is answered at once,
    /// without a query.
    /// </summary>
    private String GetInternalIdentityDirect(Campaign campaign, String filterName, String filterValue)
    {
      if ("Internal__Id__".Equals(filterName,StringComparison.OrdinalIgnoreCase)) return filterValue;

      SqlConnection conn = OpenConnection(campaign.ConnectionProperties);
      try
      {
        StringBuilder buildSelect = new StringBuilder();
        // The column name is bracketed with ']' doubled, so "a]b" becomes [a]]b]. NOLOCK reads
        // without taking shared locks, so the row found may not be committed yet.
        buildSelect.Append(String.Format("SELECT [Internal__Id__] FROM [{0}] WITH (NOLOCK) WHERE [", (campaign.UserTable ?? "Data"))).Append((filterName ?? String.Empty).Replace("]", "]]")).Append("]=@filterValue");

        SqlCommand commandSelect = conn.CreateCommand();
        commandSelect.CommandType = CommandType.Text;
        commandSelect.CommandText = buildSelect.ToString();
        commandSelect.Parameters.AddWithValue("@filterValue", filterValue);
        // ExecuteScalar returns the first column of the first row, or null when there is no row.
        Object result = commandSelect.ExecuteScalar();
        if (result != null)
        {
          return result.ToString();
        }
      }
      finally
      {
        conn.Close();
      }

      return null;
    }

    /// <summary>
    /// Searches every field whose Meaning is Cli, ClientNumber, CustomerPhone or CustomerWorkPhone
    /// for the given number. Returns the first matching internal id, or null when no such field
    /// exists or nothing matches. Optionally stores the found id on the dispatcher interaction.
    /// </summary>
    private String GetInternalIdentityFromCli(Campaign campaign, String cli, String contactId, bool updateDispatcher)
    {
      XmlNodeList fields = campaign.FieldsConfig.SelectNodes("FieldsConfig/FieldConfig");

      SqlConnection conn = OpenConnection(campaign.ConnectionProperties);
      try
      {
        StringBuilder buildSelect = new StringBuilder();
        buildSelect.Append(String.Format("SELECT [Internal__Id__] FROM [{0}] WITH (NOLOCK) WHERE ", (campaign.UserTable ?? "Data")));

        int nbFields = 0;
        for (int i = 0; i < fields.Count; i++)
        {
          // Enum.Parse is case-sensitive. A Meaning text that is not a FieldMeanings name throws
          // out of the method, and the finally still closes the connection.
          FieldMeanings mean = (FieldMeanings)(Enum.Parse(typeof(FieldMeanings), fields[i]["Meaning"].InnerText));
          if (mean == FieldMeanings.Cli || mean == FieldMeanings.ClientNumber || mean == FieldMeanings.CustomerPhone || mean == FieldMeanings.CustomerWorkPhone)
          {
            // All matching fields are ORed against the same parameter. For fields P and M the
            // clause becomes "WHERE [P]=@cli OR [M]=@cli".
            if (nbFields++ > 0) buildSelect.Append(" OR");
            buildSelect.Append(" [").Append(fields[i]["NewFieldName"].InnerText).Append("]=@cli");
          }
        }

        // Returning from inside the try still runs the finally, so the connection is closed.
        if (nbFields == 0) return null;
        SqlCommand commandSelect = conn.CreateCommand();
        commandSelect.CommandType = CommandType.Text;
        commandSelect.CommandText = buildSelect.ToString();
        commandSelect.Parameters.AddWithValue("@cli", cli);
        // With several matching rows and no ORDER BY, which row's id is returned is not defined.
        Object result = commandSelect.ExecuteScalar();
        if (result != null)
        {
          String identity = result.ToString();
          if (updateDispatcher && !String.IsNullOrEmpty(contactId))
          {
            // Stores the identity under "@@ContactListId" on the interaction, but only when the
            // caller asks for it and gives a contact id.
            m_Dispatcher.SetItemData(DispatcherItemTypes.Interaction, contactId, "@@ContactListId", identity);
          }
          return identity;
        }
      }
      finally
      {
        conn.Close();
      }

      return null;
    }

    /// <summary>
    /// Same pattern as the phone lookup, but over fields whose Meaning is Email or email.
    /// </summary>
    private String GetInternalIdentityFromEmail(Campaign campaign, String email, String contactId, bool updateDispatcher)
    {
      XmlNodeList fields = campaign.FieldsConfig.SelectNodes("FieldsConfig/FieldConfig");

      SqlConnection conn = OpenConnection(campaign.ConnectionProperties);
      try
      {
        StringBuilder buildSelect = new StringBuilder();
        buildSelect.Append(String.Format("SELECT [Internal__Id__] FROM [{0}] WITH (NOLOCK) WHERE ", (campaign.UserTable ?? "Data")));

        int nbFields = 0;
        for (int i = 0; i < fields.Count; i++)
        {
          FieldMeanings mean = (FieldMeanings)(Enum.Parse(typeof(FieldMeanings), fields[i]["Meaning"].InnerText));
          if (mean == FieldMeanings.Email || mean == FieldMeanings.email)
          {
            if (nbFields++ > 0) buildSelect.Append(" OR");
            buildSelect.Append(" [").Append(fields[i]["NewFieldName"].InnerText).Append("]=@cli");
          }
        }

        if (nbFields == 0) return null;
        SqlCommand commandSelect = conn.CreateCommand();
        commandSelect.CommandType = CommandType.Text;
        commandSelect.CommandText = buildSelect.ToString();
        // The parameter keeps the name @cli, which is the name the WHERE clause built above refers
        // to.
        commandSelect.Parameters.AddWithValue("@cli", email);
        Object result = commandSelect.ExecuteScalar();
        if (result != null)
        {
          String identity = result.ToString();
          if (updateDispatcher && !String.IsNullOrEmpty(contactId))
          {
            m_Dispatcher.SetItemData(DispatcherItemTypes.Interaction, contactId, "@@ContactListId", identity);
          }
          return identity;
        }
      }
      finally
      {
        conn.Close();
      }

      return null;
    }

    /// <summary>
    /// Looks up by CustomerId fields. Returns null when no such field is configured, and an empty
    /// string when fields exist but no row matches.
    /// </summary>
    private String GetInternalIdentityFromCustomerId(Campaign campaign, String customerId, String contactId, bool updateDispatcher)
    {
      XmlNodeList fields = campaign.FieldsConfig.SelectNodes("FieldsConfig/FieldConfig");

      SqlConnection conn = OpenConnection(campaign.ConnectionProperties);

      try
      {
        StringBuilder buildSelect = new StringBuilder();

        bool bFound = false;
        buildSelect.Append(String.Format("SELECT [Internal__Id__] FROM [{0}] WITH (NOLOCK) WHERE ", (campaign.UserTable ?? "Data")));

        int nbFields = 0;
        for (int i = 0; i < fields.Count; i++)
        {
          FieldMeanings mean = (FieldMeanings)(Enum.Parse(typeof(FieldMeanings), fields[i]["Meaning"].InnerText));
          if (mean == FieldMeanings.CustomerId)
          {
            bFound = true;
            if (nbFields++ > 0) buildSelect.Append(" OR");
            buildSelect.Append(" [").Append(fields[i]["NewFieldName"].InnerText).Append("]=@customerId");
          }
        }

        if (bFound)
        {
          SqlCommand commandSelect = conn.CreateCommand();
          commandSelect.CommandType = CommandType.Text;
          commandSelect.CommandText = buildSelect.ToString();
          commandSelect.Parameters.AddWithValue("@customerId", customerId);
          Object result = commandSelect.ExecuteScalar();
          // Starts as empty, so a search that finds no row returns "" and not null.
          String identity = "";
          if (result != null)
          {
            identity = result.ToString();
            if (updateDispatcher && !String.IsNullOrEmpty(contactId))
            {
              m_Dispatcher.SetItemData(DispatcherItemTypes.Interaction, contactId, "@@ContactListId", identity);
            }
          }
          return identity;
        }
      }
      finally
      {
        conn.Close();
      }

      return null;
    }

    /// <summary>
    /// Writes a history element holding the contact's stored history for this campaign. Nothing is
    /// written when the historyConnectionString setting is missing or its connection cannot be
    /// opened.
    /// </summary>
    private void ReadContactHistory(Campaign campaign, String internalId, int length, XmlTextWriter writer)
    {
      String connString = null;
      try
      {
        // An exception while reading the setting is treated as if no history connection were
        // configured.
        connString = this.Settings["historyConnectionString"];
      }
      catch
      {
      }
      if (String.IsNullOrEmpty(connString))
      {
        return;
      }

      SqlConnection connSql = null;
      try
      {
        connSql = OpenConnection(Data.DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationDefinition, "historyConnectionString"));
      }
      catch
      {
        connSql = null;
      }
      if (connSql == null)
      {
        return;
      }
      // we start with the history on contact in the block list
      writer.WriteStartElement("history");
      try
      {
        SqlCommand commandSelect = connSql.CreateCommand();
        commandSelect.CommandType = CommandType.StoredProcedure;
        commandSelect.CommandText = "GetContactHistory";
        commandSelect.Parameters.AddWithValue("@contactListId", internalId);
        commandSelect.Parameters.AddWithValue("@campaignId", campaign.Id);
        // xmlMode true is passed to the stored procedure, whose result is read as XML.
        commandSelect.Parameters.AddWithValue("@xmlMode", true);

        using (XmlReader reader = commandSelect.ExecuteXmlReader())
        {
          XmlDocument doc = new XmlDocument();
          doc.Load(reader);
          if (doc.DocumentElement != null)
          {
            // WriteContentTo copies only the children of the returned root element into the
            // history element.
            doc.DocumentElement.WriteContentTo(writer);
          }
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        connSql.Close();
      }

      writer.WriteEndElement();
    }

    /// <summary>
    /// Construct the XMLDoc by concatenating this document with the documents returned by the configured accessors.
    /// the filterValue is the key that allows to find all the accessors in the config
    /// the InternalID and the accessor keys are read from the database table Identities
    /// </summary>
    /// <returns></returns>
    private XmlDocument GetCompleteData(String campaignId, String activityId, String contactId, String ExternalAppID, String ExternalAppKey)
    {
      // Helper assemblies are keyed by name. Each key is looked up among the Identities columns to
      // find that accessor's lookup value.
      SortedList<String, AssemblyData> loadedAssemblies = ListHelperAssemblies();
      using (SqlConnection connection = OpenConnection(Data.DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationDefinition, "connectionString")))
      {
        String internalId = null;

        NameValueCollection keys = new NameValueCollection();
        try
        {
          // ExternalAppID names the column to search, with ']' doubled inside the brackets. Errors
          // here propagate, because this block has only a finally.
          SqlDataReader reader = new SqlCommand(String.Format("SELECT * FROM Identities WITH (NOLOCK) WHERE [{0}] = @ExternalAppKey", (ExternalAppID ?? String.Empty).Replace("]", "]]")), connection)
          {
            Parameters =
					{
						new SqlParameter("@ExternalAppKey", ExternalAppKey),
					}
          }.ExecuteReader(CommandBehavior.SingleRow);
          // Only the first matching identity row is read.
          if (reader.Read())
          {
            for (int i = 0; i < reader.FieldCount; i++)
            {
              // The InternalID column becomes an attribute of the root element. Every other column
              // becomes an accessor key, with NULL mapped to an empty string.
              if (reader.GetName(i).Equals("InternalID", StringComparison.OrdinalIgnoreCase))
              {
                internalId = reader[i].ToString();
              }
              else if (reader.IsDBNull(i))
              {
                keys.Add(reader.GetName(i), String.Empty);
              }
              else
              {
                // GetString requires string data, so a non-string column throws here.
                keys.Add(reader.GetName(i), reader.GetString(i));
              }
            }
          }
          reader.Close();
        }
        finally
        {
          // The connection is closed before the accessors run, because they do not use it.
          connection.Close();
        }

        XmlDocument doc = new XmlDocument();
        // The root element is created for every call, even when no identity row matches or every
        // accessor fails.
        XmlNode root = doc.CreateElement(ElementDataNodeName.ElementNode);

        if (!String.IsNullOrEmpty(internalId))
        {
          XmlAttribute internalIdAttribute = doc.CreateAttribute("internalID");
          internalIdAttribute.Value = internalId.ToString();
          root.Attributes.Append(internalIdAttribute);
        }

        doc.AppendChild(root);

        for (int i = 0; i < loadedAssemblies.Count; i++)
        {
          try
          {
            // An accessor is called only when the identity row has a non-empty key for it. Each
            // accessor receives its own column value as key.
            if (!String.IsNullOrEmpty(keys[loadedAssemblies.Keys[i]]))
            {
              // The type name is resolved ignoring case, and a failed lookup returns null instead
              // of throwing, so the accessor is simply skipped.
              Type accessor = Type.GetType(loadedAssemblies[loadedAssemblies.Keys[i]].Name, false, true);
              if (accessor != null)
              {
                // If the type does not implement IContextDataAccessor, the cast yields null, and
                // the call throws into the catch below.
                IElementData elementAccessor = (Activator.CreateInstance(accessor) as IContextDataAccessor).GetElementAccessor(loadedAssemblies[loadedAssemblies.Keys[i]].Settings);
                // Accessors that implement IElementData2 also receive the campaign, activity and
                // contact ids; others receive only the key.
                XmlDocument xmlDoc = (elementAccessor is IElementData2 ? ((IElementData2)elementAccessor).LoadXml(campaignId, activityId, contactId, keys[loadedAssemblies.Keys[i]]) : elementAccessor.LoadXml(keys[loadedAssemblies.Keys[i]]));
                // Deep-imports each child of the accessor's root element, so the data from all
                // accessors is merged under one root.
                foreach (XmlNode elementNode in xmlDoc.DocumentElement)
                {
                  root.AppendChild(doc.ImportNode(elementNode, true));
                }
              }
            }
          }
          catch (Exception ex)
          {
            // A failing accessor is logged, and the loop goes on with the next one.
            BaseApplication.Monitoring.Log(ex);
          }
        }

        return doc;
      }
    }

    /// <summary>
    /// the ExternalAppID is the key that allows to find the (helper)accessor in the config
    /// </summary>
    /// <returns></returns>
    internal XmlDocument ListMatchingData(String campaignId, String activityId, String contactId, String ExternalAppID, String[] filterNames, String[] filterValues)
    {
      // Asks only the accessor registered under ExternalAppID to list records matching the given
      // filter names and values. Returns a RootNode document, which stays empty when the id is
      // blank, unknown or the accessor fails.
      XmlDocument doc = new XmlDocument();
      XmlNode root = doc.CreateElement(ElementDataNodeName.RootNode);

      doc.AppendChild(root);
      SortedList<String, AssemblyData> loadedAssemblies = ListHelperAssemblies();
      if (!string.IsNullOrEmpty(ExternalAppID))
      {
        // The accessor is chosen by an exact key lookup in the helper list; an unregistered id
        // returns the empty document.
        if (loadedAssemblies.ContainsKey(ExternalAppID))
        {
          try
          {
            Type accessor = Type.GetType(loadedAssemblies[ExternalAppID].Name, false, true);
            if (accessor != null)
            {
              IElementData elementAccessor = (Activator.CreateInstance(accessor) as IContextDataAccessor).GetElementAccessor(loadedAssemblies[ExternalAppID].Settings);
              // IElementData2 accessors also receive the campaign, activity and contact context
              // along with the filters.
              XmlDocument xmlDoc = (elementAccessor is IElementData2 ? ((IElementData2)elementAccessor).ListXml(campaignId, activityId, contactId, filterNames, filterValues) : elementAccessor.ListXml(filterNames, filterValues));
              foreach (XmlNode elementNode in xmlDoc.DocumentElement)
              {
                root.AppendChild(doc.ImportNode(elementNode, true));
              }
            }
          }
          catch (Exception ex)
          {
            BaseApplication.Monitoring.Log(ex);
          }
        }
      }
      // Accessor errors are logged rather than thrown, so the caller always gets a document.
      return doc;
    }

  }
}
