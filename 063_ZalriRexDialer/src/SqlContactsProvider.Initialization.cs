/*
 * Builds the SQL text and SqlCommand objects that a contacts provider runs against a campaign's
 * system-data table, its quotas table and its contact data source. Both Initialize overloads first
 * read settings from extraData and call base.Initialize. They then assemble retrieval, counting,
 * locking, status and missed-callback statements from shared fragments and give each command its
 * own connection. CreateConnection and CreateDesignConnection remove the initial catalog when
 * pooling is on and keep it in m_DatabaseChange. PersistRetrieval turns the prepared retrieval
 * command, with its current parameter values written in as literals, into a stored procedure named
 * GetNextContacts plus the provider id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Xml;

using ZalriRex;
using static ZalriRex.Admin.DataFilter;
using ZalriRex.Data;

namespace ZalriRex.Dialer
{
  public partial class SqlContactsProvider : BaseDBContactsDataSource10
  {
    /// <summary>
    /// Builds m_GetSystemDataInformationRequest, a single SELECT that returns campaign-wide counts
    /// (Camp*), counts limited to the current activity (Act*) and an average quota progress. Each
    /// count fragment keeps a literal {0} where the FROM source goes. At the end that slot is
    /// filled with either the joined contact and system tables or the system table alone.
    /// </summary>
    private void InitializeGetSystemDataInformation(string datasource, string filter)
    {
      // Matches rows in state 15 whose DialEndDate is still after @now, that are not excluded and
      // that have attempts left. A null or negative MaxDialAttempts sets no limit. With
      // MaxDialAttempts 3, a row with TotalDialed 2 passes and a row with TotalDialed 3 does not.
      string timeFilterCallbacks = string.Format("(SD.State={0} AND SD.DialEndDate>@now) AND (SD.Excluded = 0 OR SD.Excluded is null) AND ( SD.MaxDialAttempts is null OR SD.MaxDialAttempts<0 OR SD.MaxDialAttempts>SD.TotalDialed)", 15);
      // Dialable rows have a null state, a state that is neither 14 nor 15, or state 15 with a
      // DialEndDate after @now. The same exclusion and attempt rules as the callback filter apply.
      string timeFilterContacts = string.Format("(SD.State is null OR (SD.State<>{0} AND SD.State<>{1}) OR (SD.State={1} AND SD.DialEndDate>@now) ) AND (SD.Excluded = 0 OR SD.Excluded is null) AND ( SD.MaxDialAttempts is null OR SD.MaxDialAttempts<0 OR SD.MaxDialAttempts>SD.TotalDialed )", 14, 15);


      string activityFilter = null;
      // With no activity filter parts, a row matches when it belongs to @currentActivity or has no
      // activity yet.
      if (m_CurrentActivityFilter == null || m_CurrentActivityFilter.Parts.Count == 0)
        activityFilter = "(SD.CurrentActivity=@currentActivity or SD.CurrentActivity is null)";
      else
      {
        List<string> parts = new List<string>();

        // Each part maps its operator to one clause, and the clauses are OR-joined; operators
        // other than these five add no clause. For example, parts IsNull and Equal give
        // "(SD.CurrentActivity is null OR SD.CurrentActivity=@currentActivity)".
        for (int i = 0; i < m_CurrentActivityFilter.Parts.Count; i++)
        {
          // StringContainsNot and StringBeginsWith test whether the activity's first character is
          // '_'. NotEqual matches the part's operand, written as an escaped string literal.
          if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsNull) // IsNull
            parts.Add(string.Format("SD.CurrentActivity is null"));
          else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.Equal) // Equal
            parts.Add(string.Format("SD.CurrentActivity=@currentActivity"));
          else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.StringContainsNot) // Internal
            parts.Add(string.Format("substring(SD.CurrentActivity,1,1) <> '_'"));
          else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.StringBeginsWith) // Agents
            parts.Add(string.Format("substring(SD.CurrentActivity,1,1) = '_'"));
          else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.NotEqual) // Other
            parts.Add(string.Format("SD.CurrentActivity = '{0}'", EscapeSqlLiteral(m_CurrentActivityFilter.Parts[i].Operand)));
        }
        activityFilter = string.Format("({0})", string.Join(" OR ", parts.ToArray()));
      }


      // Campaign-wide dialable rows leave out any row whose activity starts with '_', then apply
      // the time filter.
      string dataFilterContacts = string.Format("(SD.CurrentActivity is null OR substring(SD.CurrentActivity,1,1) <> '_') AND {0}", timeFilterContacts);
      string dataFilterActivity = string.Format("{0} AND {1}", activityFilter, timeFilterContacts);

      // Each format call here passes "{0}" as an argument, so "{0}" survives in the output and the
      // FROM source can be filled in later by a second string.Format.
      string cT = string.Format("(select count(*) from {0}) as CampTotal", "{0}");
      string cC = string.Format("(select count(*) from {0} where {1}) as CampToDial", "{0}", dataFilterContacts);
      // Fresh rows have never been dialed and are not in state 15.
      string cF = string.Format("(select count(*) from {0} where SD.TotalDialed=0 AND SD.State<>15 AND ({1})) as CampFresh", "{0}", dataFilterContacts);
      // Counts callbacks campaign-wide, again skipping rows whose activity starts with '_'.
      string cB = string.Format("(select count(*) from {0} where (SD.CurrentActivity is null OR substring(SD.CurrentActivity,1,1) <> '_') AND {1}) as CampCallbaks", "{0}", timeFilterCallbacks);

      // Source used when the data source object exists: contact rows CD are joined to system rows
      // SD where the configured contact id column equals Internal__Id__, with both tables read
      // with nolock.
      string cTt = string.Format("{0} CD with (nolock) inner join {1} SD with (nolock) on CD.[{2}]=SD.Internal__Id__", datasource, m_SystemDataTable, m_FieldContactId);
      // Fallback source made of the system table alone, so the counts still run when the data
      // source object is absent.
      string cTs = string.Format("{0} SD with (nolock)", m_SystemDataTable);
      // ActTotal also counts rows whose activity starts with '_' when their LastHandlerActivity is
      // the current activity.
      string aT = string.Format("(select count(*) from {0} where ({1}) OR ( substring(SD.CurrentActivity,1,1) = '_' and SD.LastHandlerActivity=@currentActivity )) as ActTotal", "{0}", activityFilter);
      string aC = string.Format("(select count(*) from {0} where ({1})) as ActToDial", "{0}", dataFilterActivity);
      string aF = string.Format("(select count(*) from {0} where SD.TotalDialed=0 AND SD.State<>15 AND ({1})) as ActFresh", "{0}", dataFilterActivity);
      string aB = string.Format("(select count(*) from {0} where ({1} AND {2})) as ActCallbaks", "{0}", activityFilter, timeFilterCallbacks);

      // The function name is AvgProgressGlobal followed by m_QuotasTable. The minimum delay,
      // maximum delay and granularity are written in as literal arguments.
      string asQP = string.Format("(select dbo.AvgProgressGlobal{0}(@now,{1},{2},{3})) as AvgQuotaProgress", m_QuotasTable, m_QuotasMinimumDelay, m_QuotasMaximumDelay, m_QuotasGranularity);

      // This list is joined before the retrieval filter is applied, so the fallback query built
      // from it never carries that filter.
      string asTemplate = string.Join(", ", new string[] { cT, cC, cF, cB, aT, aC, aF, aB, asQP });

      if (!string.IsNullOrEmpty(filter))
      {
        // Braces are doubled because asTable goes through string.Format once more. A filter
        // "x='{a}'" becomes "x='{{a}}'" here and turns back into "x='{a}'" in the final query.
        filter = filter.Replace("{", "{{").Replace("}", "}}");
        // Only the Act* counts take the retrieval filter; the Camp* counts stay unfiltered.
        aT = string.Format("(select count(*) from {0} where (({1}) AND ({2})) OR ( substring(SD.CurrentActivity,1,1) = '_' and SD.LastHandlerActivity=@currentActivity )) as ActTotal", "{0}", activityFilter, filter);
        aC = string.Format("(select count(*) from {0} where ({1}) AND ({2})) as ActToDial", "{0}", dataFilterActivity, filter);
        aF = string.Format("(select count(*) from {0} where SD.TotalDialed=0 AND SD.State<>15 AND ({1}) AND ({2})) as ActFresh", "{0}", dataFilterActivity, filter);
        aB = string.Format("(select count(*) from {0} where ({1} AND {2}) AND ({3})) as ActCallbaks", "{0}", activityFilter, timeFilterCallbacks, filter);
      }


      string asTable = string.Join(", ", new string[] { cT, cC, cF, cB, aT, aC, aF, aB, asQP });
      // At run time, object_id picks the branch. If the data source exists, the filtered counts
      // run over the join; if not, the unfiltered template runs over the system table alone.
      m_GetSystemDataInformationRequest = string.Format(" if object_id('{0}') is not null select {1} else select {2}", datasource, string.Format(asTable, cTt), string.Format(asTemplate, cTs));
    }

    private void InitializeVerifyMissed()
    {
      // The inner format passes "{0}" as an argument, so the SET clause stays a literal {0} in the
      // stored text.
      string CommandTemplate = string.Format("DECLARE @T TABLE (handler char(32)); update top (@count) {0} set {1} output deleted.targethandler INTO @T where state = 15 and @now > dialenddate and LastDialStatusCount>=@consecutiveness; SELECT * FROM @T ", m_SystemDataTable, "{0}");
      this.m_VerifyMissedRequest = CommandTemplate;
    }

    private void InitializeSetStatus()
    {
      // The status and qualification commands run stored procedures whose names end with the
      // campaign id, so m_CampaignId has to be read from extraData before these methods run.
      m_BaseSetStatusRequest = "InternalSetStatus" + m_CampaignId;
    }

    private void InitializeSetQualification()
    {
      m_BaseSetQualificationRequest = "InternalSetQualification" + m_CampaignId;
    }

    /// <summary>
    /// When pooling is on, splits the connection string on ';', drops any "Initial Catalog="
    /// segment (the prefix is matched case-insensitively) and keeps its value in m_DatabaseChange.
    /// For example, "Data Source=s;Initial Catalog=Db1;Integrated Security=true" yields a
    /// connection on "Data Source=s;Integrated Security=true" with m_DatabaseChange set to "Db1".
    /// </summary>
    private SqlConnection CreateConnection(string connection)
    {

      // Management of default catalog for pooling
      m_DatabaseChange = null;

      // With pooling off, or with a null string, the catalog stays in the string and
      // m_DatabaseChange stays null. Each call resets the field, so the most recent call decides
      // its value.
      if ((connection != null) && UseConnectionPool)
      {
        List<string> parts = new List<string>();

        foreach (string p in connection.Split(';'))
        {
          if (p.StartsWith("Initial Catalog=", StringComparison.OrdinalIgnoreCase))
            m_DatabaseChange = p.Substring("Initial Catalog=".Length);
          else
            parts.Add(p);
        }

        return new SqlConnection(string.Join(";", parts.ToArray()));
      }
      else
      {
        return new SqlConnection(connection);
      }
    }

    /// <summary>
    /// Handles the catalog the same way as the string overload, but reads it from the properties
    /// object.
    /// </summary>
    private SqlConnection CreateConnection(DBConnectionProperties connectionProperties)
    {
      // Management of default initial catalog for pooling
      m_DatabaseChange = null;

      if ((connectionProperties != null) && UseConnectionPool)
      {
        m_DatabaseChange = connectionProperties.GetInitialCatalog();

        return connectionProperties.CreateConnectionNoInitialCatalog();
      }
      else
        return connectionProperties.CreateConnection();
    }

    /// <summary>
    /// Works like CreateConnection but for the design-time connection and its own initial catalog.
    /// PersistRetrieval uses it to create the stored procedure.
    /// </summary>
    private SqlConnection CreateDesignConnection(DBConnectionProperties connectionProperties)
    {
      m_DatabaseChange = null;

      if ((connectionProperties != null) && UseConnectionPool)
      {
        m_DatabaseChange = connectionProperties.GetDesignInitialCatalog();

        return connectionProperties.CreateDesignConnectionNoInitialCatalog();
      }
      else
        return connectionProperties.CreateDesignConnection();
    }

    /// <param name="connection">Database connection string.</param>
    public override void Initialize(string id, string connection, string dataSource, XmlNodeList configuration, NameValueCollection extraData)
    {

      // Each extraData read sits in its own try, so a missing or malformed entry, or a null
      // collection, leaves that field as it was while the other fields still load. For a missing
      // key, NameValueCollection returns null, which int.Parse and Boolean.Parse reject, so the
      // numeric and boolean fields keep their earlier values.
      m_AppointmentsContext = null;
      try { m_AppointmentsContext = extraData["AppointmentContext"]; }
      catch { }

      try { m_SystemDataTable = extraData["SystemTable"]; }
      catch { }
      try { m_QuotasTable = extraData["QuotasTable"]; }
      catch { }
      try { m_CampaignId = extraData["CampaignId"]; }
      catch { }
      // This is read before the time-related field because a true value replaces that field with
      // "@now".
      try { m_QuotasTimeRelatedFieldIsNow = Boolean.Parse(extraData["QuotasTimeRelatedFieldIsNow"]); }
      catch { }

      try
      {
        m_QuotasTimerelatedField = extraData["QuotasTimeRelatedField"];
        if (m_QuotasTimerelatedField != null)
        {
          // A value that starts with this fixed prefix ends in an integer, which is cast to
          // SystemFieldMeanings; the enum name then becomes the system-table column SD.[name]. Any
          // other value becomes the contact column CD.[value].
          if (m_QuotasTimerelatedField.StartsWith("z10000000000000000000000000001"))
            m_QuotasTimerelatedField = "SD.[" + ((SystemFieldMeanings)int.Parse(m_QuotasTimerelatedField.Substring("z10000000000000000000000000001".Length))).ToString() + "]";
          else
            m_QuotasTimerelatedField = "CD.[" + m_QuotasTimerelatedField + "]";

          if (m_QuotasTimeRelatedFieldIsNow)
            m_QuotasTimerelatedField = "@now";
        }
      }
      catch { }

      try { m_QuotasGranularity = int.Parse(extraData["QuotasGranularity"]); }
      catch { }
      // A granularity of zero after parsing overrides everything above and turns the time-related
      // field into the literal "null".
      if (m_QuotasGranularity == 0)
        m_QuotasTimerelatedField = "null";
      try { m_QuotasMinimumDelay = int.Parse(extraData["QuotasMinimumDelay"]); }
      catch { }
      try { m_QuotasMaximumDelay = int.Parse(extraData["QuotasMaximumDelay"]); }
      catch { }

      // A non-empty appointment context gets the "Agenda_" prefix.
      if (!string.IsNullOrEmpty(m_AppointmentsContext))
        m_AppointmentsContext = string.Format("Agenda_{0}", m_AppointmentsContext);

      // The query fragments below are built only after base.Initialize returns.
      base.Initialize(id, connection, dataSource, configuration, extraData);

      string rowCountPart = BaseRetrievalRowCountPart();
      string baseRetrievalFilter = BaseRetrievalFilterPart();
      string baseRetrievalHeader = BaseRetrievalSelectPart(dataSource);
      string baseRetrieval = null;
      // The retrieval text always ends in a WHERE clause. With no filter it is "WHERE (0=0)",
      // which is true for every row.
      if (!string.IsNullOrEmpty(baseRetrievalFilter))
        baseRetrieval = string.Format("{0};{1} WHERE ({2}) ", rowCountPart, baseRetrievalHeader, baseRetrievalFilter);
      else
        baseRetrieval = string.Format("{0};{1} WHERE (0=0) ", rowCountPart, baseRetrievalHeader);

      string sortOrder = BaseSortOrder();

      // Lookups by id and by customer id use the header without the base filter.
      InitializeRetrievalById(string.Format("{0};{1}", rowCountPart, baseRetrievalHeader));
      InitializeRetrievalByCustomerId(string.Format("{0};{1}", rowCountPart, baseRetrievalHeader));
      InitializeRetrieval(baseRetrieval, sortOrder);
      // The counting query receives the raw base filter, and only its Act* counts apply it.
      InitializeGetSystemDataInformation(dataSource, baseRetrievalFilter);
      InitializeProgressiveRetrieval(baseRetrieval, sortOrder);
      InitializeNonTargetedCallbacksRetrieval(baseRetrieval, sortOrder);
      InitializeLockCommand();
      InitializeUnlockCommand();
      InitializeSetNewActivity();
      InitializeCallbackRequest();
      InitializeRetryAtRequest();
      InitializeRetryNotBeforeRequest();
      InitializeDoNotRetryRequest();

      InitializeSetStatus();
      InitializeSetQualification();

      InitializeTargetedCallbacksRetrieval(baseRetrievalHeader, sortOrder);

      InitializeVerifyMissed();



      // Every command gets its own SqlConnection from CreateConnection, so with pooling each
      // connection string lacks the initial catalog.
      m_RetrievalByCustomerIdCommand = new SqlCommand(m_BaseRetrievalByCustomerIdCommandRequest, CreateConnection(connection));
      m_RetrievalByIdCommand = new SqlCommand(m_BaseRetrievalByIdCommandRequest, CreateConnection(connection));
      m_RetrievalCommand = new SqlCommand(m_BaseRetrievalCommandRequest + m_BaseRetrievalCommandRequestSuffix, CreateConnection(connection));
      // The two dialable-count commands start with the same text as the retrieval command.
      m_DialiableNowCountCmd = new SqlCommand(m_BaseRetrievalCommandRequest + m_BaseRetrievalCommandRequestSuffix, CreateConnection(connection));
      m_DialiableNextHourCountCmd = new SqlCommand(m_BaseRetrievalCommandRequest + m_BaseRetrievalCommandRequestSuffix, CreateConnection(connection));
      m_RetrievalProgressiveCommand = new SqlCommand(m_BaseProgressiveRetrievalCommandRequest + m_BaseProgressiveRetrievalCommandRequestSuffix, CreateConnection(connection));
      m_RetrievalNonTargetedCallbacksCommand = new SqlCommand(m_BaseNonTargetedCallbacksRetrievalCommandRequest + m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix, CreateConnection(connection));
      // The single targeted-callback command is left null here.
      m_RetrievalTargetedCallbackCommand = null;
      m_RetrievalTargetedCallbacksCommand = new SqlCommand(m_BaseTargetedCallbacksRetrievalCommandRequest + m_BaseTargetedCallbacksRetrievalCommandRequestSuffix, CreateConnection(connection));
      m_LockCommand = new SqlCommand(m_BaseLockCommandRequest, CreateConnection(connection));
      m_UnlockCommand = new SqlCommand(m_BaseUnlockCommandRequest, CreateConnection(connection));
      m_SetNewActivityCommand = new SqlCommand(m_BaseSetNewActivityRequest, CreateConnection(connection));
      m_SetCallbackCommand = new SqlCommand(m_BaseSetCallbackRequest, CreateConnection(connection));
      m_SetRetryAtCommand = new SqlCommand(m_BaseSetRetryAtRequest, CreateConnection(connection));
      m_SetRetryNotBeforeCommand = new SqlCommand(m_BaseSetRetryNotBeforeRequest, CreateConnection(connection));
      m_SetDoNotRetryCommand = new SqlCommand(m_BaseSetDoNotRetryRequest, CreateConnection(connection));
      m_SetDoNotRetryAgentCommand = new SqlCommand(m_BaseSetDoNotRetryAgentRequest, CreateConnection(connection));
      m_SetStatusCommand = new SqlCommand(m_BaseSetStatusRequest, CreateConnection(connection));
      m_SetQualificationCommand = new SqlCommand(m_BaseSetQualificationRequest, CreateConnection(connection));
      m_GetSystemDataInformationCommand = new SqlCommand(m_GetSystemDataInformationRequest, CreateConnection(connection));
      m_DBActionCommand = new SqlCommand();
      m_DBActionCommand.Connection = CreateConnection(connection);

      m_VerifyMissedCommand = new SqlCommand(m_VerifyMissedRequest, CreateConnection(connection));



      // These eight commands hold stored procedure names rather than statements, so they need
      // CommandType.StoredProcedure.
      m_SetCallbackCommand.CommandType = CommandType.StoredProcedure;
      m_SetDoNotRetryAgentCommand.CommandType = CommandType.StoredProcedure;
      m_SetDoNotRetryCommand.CommandType = CommandType.StoredProcedure;
      m_SetNewActivityCommand.CommandType = CommandType.StoredProcedure;
      m_SetQualificationCommand.CommandType = CommandType.StoredProcedure;
      m_SetRetryAtCommand.CommandType = CommandType.StoredProcedure;
      m_SetRetryNotBeforeCommand.CommandType = CommandType.StoredProcedure;
      m_SetStatusCommand.CommandType = CommandType.StoredProcedure;




      // Runs after the commands are built, because it uses m_RetrievalCommand and its connection.
      PersistRetrieval();
      PersistTargetedCallbacksRetrieval();
    }

    /// <summary>
    /// Follows the same sequence as the connection-string overload, but takes its connections from
    /// DBConnectionProperties. The retrieval procedure is created over a design connection, and a
    /// third Persist step runs at the end.
    /// </summary>
    public override void Initialize(string id, DBConnectionProperties connectionProperties, string dataSource, XmlNodeList configuration, NameValueCollection extraData)
    {
      m_AppointmentsContext = null;
      try { m_AppointmentsContext = extraData["AppointmentContext"]; }
      catch { }

      try { m_SystemDataTable = extraData["SystemTable"]; }
      catch { }
      try { m_QuotasTable = extraData["QuotasTable"]; }
      catch { }
      try { m_QuotasTimeRelatedFieldIsNow = Boolean.Parse(extraData["QuotasTimeRelatedFieldIsNow"]); }
      catch { }

      try
      {
        m_QuotasTimerelatedField = extraData["QuotasTimeRelatedField"];
        if (m_QuotasTimerelatedField != null)
        {
          if (m_QuotasTimerelatedField.StartsWith("z10000000000000000000000000001"))
            m_QuotasTimerelatedField = "SD.[" + ((SystemFieldMeanings)int.Parse(m_QuotasTimerelatedField.Substring("z10000000000000000000000000001".Length))).ToString() + "]";
          else
            m_QuotasTimerelatedField = "CD.[" + m_QuotasTimerelatedField + "]";

          if (m_QuotasTimeRelatedFieldIsNow)
            m_QuotasTimerelatedField = "@now";
        }
      }
      catch { }

      try { m_QuotasGranularity = int.Parse(extraData["QuotasGranularity"]); }
      catch { }
      if (m_QuotasGranularity == 0)
        m_QuotasTimerelatedField = "null";
      try { m_QuotasMinimumDelay = int.Parse(extraData["QuotasMinimumDelay"]); }
      catch { }
      try { m_QuotasMaximumDelay = int.Parse(extraData["QuotasMaximumDelay"]); }
      catch { }
      // The campaign id is read here, which is still before InitializeSetStatus and
      // InitializeSetQualification use it.
      try { m_CampaignId = extraData["CampaignId"]; }
      catch { }

      if (!string.IsNullOrEmpty(m_AppointmentsContext))
        m_AppointmentsContext = string.Format("Agenda_{0}", m_AppointmentsContext);

      base.Initialize(id, connectionProperties, dataSource, configuration, extraData);

      string rowCountPart = BaseRetrievalRowCountPart();
      string baseRetrievalFilter = BaseRetrievalFilterPart();
      string baseRetrievalHeader = BaseRetrievalSelectPart(dataSource);
      string baseRetrieval = null;
      if (!string.IsNullOrEmpty(baseRetrievalFilter))
        baseRetrieval = string.Format("{0};{1} WHERE ({2}) ", rowCountPart, baseRetrievalHeader, baseRetrievalFilter);
      else
        baseRetrieval = string.Format("{0};{1} WHERE (0=0) ", rowCountPart, baseRetrievalHeader);

      string sortOrder = BaseSortOrder();

      InitializeRetrievalById(string.Format("{0};{1}", rowCountPart, baseRetrievalHeader));
      InitializeRetrievalByCustomerId(string.Format("{0};{1}", rowCountPart, baseRetrievalHeader));
      InitializeRetrieval(baseRetrieval, sortOrder);
      InitializeGetSystemDataInformation(dataSource, baseRetrievalFilter);
      InitializeProgressiveRetrieval(baseRetrieval, sortOrder);
      InitializeNonTargetedCallbacksRetrieval(baseRetrieval, sortOrder);
      InitializeLockCommand();
      InitializeUnlockCommand();
      InitializeSetNewActivity();
      InitializeCallbackRequest();
      InitializeRetryAtRequest();
      InitializeRetryNotBeforeRequest();
      InitializeDoNotRetryRequest();

      InitializeSetStatus();
      InitializeSetQualification();

      InitializeTargetedCallbacksRetrieval(baseRetrievalHeader, sortOrder);

      InitializeVerifyMissed();


      m_RetrievalByCustomerIdCommand = new SqlCommand(m_BaseRetrievalByCustomerIdCommandRequest, CreateConnection(connectionProperties));
      m_RetrievalByIdCommand = new SqlCommand(m_BaseRetrievalByIdCommandRequest, CreateConnection(connectionProperties));
      m_RetrievalCommand = new SqlCommand(m_BaseRetrievalCommandRequest + m_BaseRetrievalCommandRequestSuffix, CreateConnection(connectionProperties));
      m_DialiableNowCountCmd = new SqlCommand(m_BaseRetrievalCommandRequest + m_BaseRetrievalCommandRequestSuffix, CreateConnection(connectionProperties));
      m_DialiableNextHourCountCmd = new SqlCommand(m_BaseRetrievalCommandRequest + m_BaseRetrievalCommandRequestSuffix, CreateConnection(connectionProperties));
      m_RetrievalProgressiveCommand = new SqlCommand(m_BaseProgressiveRetrievalCommandRequest + m_BaseProgressiveRetrievalCommandRequestSuffix, CreateConnection(connectionProperties));
      m_RetrievalNonTargetedCallbacksCommand = new SqlCommand(m_BaseNonTargetedCallbacksRetrievalCommandRequest + m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix, CreateConnection(connectionProperties));
      m_RetrievalTargetedCallbackCommand = null;
      m_RetrievalTargetedCallbacksCommand = new SqlCommand(m_BaseTargetedCallbacksRetrievalCommandRequest + m_BaseTargetedCallbacksRetrievalCommandRequestSuffix, CreateConnection(connectionProperties));
      m_LockCommand = new SqlCommand(m_BaseLockCommandRequest, CreateConnection(connectionProperties));
      m_UnlockCommand = new SqlCommand(m_BaseUnlockCommandRequest, CreateConnection(connectionProperties));
      m_SetNewActivityCommand = new SqlCommand(m_BaseSetNewActivityRequest, CreateConnection(connectionProperties));
      m_SetCallbackCommand = new SqlCommand(m_BaseSetCallbackRequest, CreateConnection(connectionProperties));
      m_SetRetryAtCommand = new SqlCommand(m_BaseSetRetryAtRequest, CreateConnection(connectionProperties));
      m_SetRetryNotBeforeCommand = new SqlCommand(m_BaseSetRetryNotBeforeRequest, CreateConnection(connectionProperties));
      m_SetDoNotRetryCommand = new SqlCommand(m_BaseSetDoNotRetryRequest, CreateConnection(connectionProperties));
      m_SetDoNotRetryAgentCommand = new SqlCommand(m_BaseSetDoNotRetryAgentRequest, CreateConnection(connectionProperties));
      m_SetStatusCommand = new SqlCommand(m_BaseSetStatusRequest, CreateConnection(connectionProperties));
      m_SetQualificationCommand = new SqlCommand(m_BaseSetQualificationRequest, CreateConnection(connectionProperties));
      m_GetSystemDataInformationCommand = new SqlCommand(m_GetSystemDataInformationRequest, CreateConnection(connectionProperties));
      m_DBActionCommand = new SqlCommand();
      m_DBActionCommand.Connection = CreateConnection(connectionProperties);

      m_VerifyMissedCommand = new SqlCommand(m_VerifyMissedRequest, CreateConnection(connectionProperties));

      m_SetCallbackCommand.CommandType = CommandType.StoredProcedure;
      m_SetDoNotRetryAgentCommand.CommandType = CommandType.StoredProcedure;
      m_SetDoNotRetryCommand.CommandType = CommandType.StoredProcedure;
      m_SetNewActivityCommand.CommandType = CommandType.StoredProcedure;
      m_SetQualificationCommand.CommandType = CommandType.StoredProcedure;
      m_SetRetryAtCommand.CommandType = CommandType.StoredProcedure;
      m_SetRetryNotBeforeCommand.CommandType = CommandType.StoredProcedure;
      m_SetStatusCommand.CommandType = CommandType.StoredProcedure;

      // Passing the properties makes PersistRetrieval create the procedure on a design connection
      // instead of on the retrieval command's own connection.
      PersistRetrieval(connectionProperties);
      PersistTargetedCallbacksRetrieval(connectionProperties);
      PersistTargetedCallbacksRetrievalEx(connectionProperties);
    }

    /// <summary>
    /// Creates the procedure on m_RetrievalCommand's connection.
    /// </summary>
    protected void PersistRetrieval()
    {
      PersistRetrieval(null);
    }

    protected void PersistRetrieval(DBConnectionProperties connectionProperties)
    {
      try
      {
        PrepareRetrieval(0, MediaType.Voice, Id);

        StringBuilder sp = new StringBuilder(512);
        List<string> body = new List<string>();

        // @number and @now are the only procedure parameters, so the loop skips them.
        sp.AppendLine("(@number int,@now datetime) as begin");

        foreach (SqlParameter p in m_RetrievalCommand.Parameters)
        {
          if (!p.ParameterName.Equals("@now") && !p.ParameterName.Equals("@number"))
          {
            // @currentActivity is fixed to this provider's id, written as an escaped char(32)
            // literal.
            if (p.ParameterName.Equals("@currentActivity"))
            {
              sp.AppendFormat("declare @currentActivity char(32);\n");
              body.Add(string.Format("set @currentActivity ='{0}';", EscapeSqlLiteral(Id)));
            }
            else
            {
              // Types without a case, and the four skipped types, add neither a declaration nor a
              // value.
              switch (p.SqlDbType)
              {
                case SqlDbType.Image:
                  continue;
                case SqlDbType.Money:
                  continue;
                case SqlDbType.NChar:
                  continue;
                case SqlDbType.NText:
                  continue;

                // A non-null SqlBoolean is written as its byte value, so true becomes "set @x =
                // 1;".
                case SqlDbType.Bit:
                  sp.AppendFormat("declare {0} bit;\n", p.ParameterName);
                  body.Add(string.Format("set {0} = {1};", p.ParameterName, p.SqlValue is SqlBoolean && !((SqlBoolean)p.SqlValue).IsNull ? (object)((SqlBoolean)p.SqlValue).ByteValue : p.SqlValue));
                  continue;
                case SqlDbType.Char:
                  sp.AppendFormat("declare {0} char({1});\n", p.ParameterName, p.Size);
                  body.Add(string.Format("set {0} = '{1}';", p.ParameterName, EscapeSqlLiteral(p.SqlValue)));
                  continue;
                case SqlDbType.DateTime:
                  sp.AppendFormat("declare {0} datetime;\n", p.ParameterName);
                  // Non-null dates use the invariant format yyyy-MM-ddTHH:mm:ss.fff, which keeps
                  // milliseconds and does not depend on the current culture.
                  body.Add(string.Format("set {0} = '{1}';", p.ParameterName, p.SqlValue is SqlDateTime && !((SqlDateTime)p.SqlValue).IsNull ? (object)((SqlDateTime)p.SqlValue).Value.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) : p.SqlValue));
                  continue;
                case SqlDbType.Decimal:
                  // Precision and scale come from the value itself; for example, 12.50 gives
                  // decimal(4,2).
                  if (p.SqlValue is SqlDecimal && !((SqlDecimal)p.SqlValue).IsNull)
                    sp.AppendFormat("declare {0} decimal({1},{2});\n", p.ParameterName, ((SqlDecimal)p.SqlValue).Precision, ((SqlDecimal)p.SqlValue).Scale);
                  else
                    sp.AppendFormat("declare {0} decimal;\n", p.ParameterName);
                  body.Add(string.Format("set {0} = {1};", p.ParameterName, p.SqlValue));
                  continue;
                case SqlDbType.Float:
                  sp.AppendFormat("declare {0} float;\n", p.ParameterName);
                  // "R" round-trip formatting with the invariant culture keeps every digit and
                  // always uses '.' as the separator.
                  body.Add(string.Format("set {0} = {1};", p.ParameterName, p.SqlValue is SqlDouble && !((SqlDouble)p.SqlValue).IsNull ? (object)((SqlDouble)p.SqlValue).Value.ToString("R", CultureInfo.InvariantCulture) : p.SqlValue));
                  continue;
                case SqlDbType.Int:
                  sp.AppendFormat("declare {0} int;\n", p.ParameterName);
                  body.Add(string.Format("set {0} = {1};", p.ParameterName, p.SqlValue));
                  continue;
                case SqlDbType.NVarChar:
                  // A negative size declares the MAX type, and a null value is written as NULL
                  // instead of as a quoted string.
                  if (p.Size < 0)
                    sp.AppendFormat("declare {0} nvarchar(MAX);\n", p.ParameterName);
                  else
                    sp.AppendFormat("declare {0} nvarchar({1});\n", p.ParameterName, p.Size);
                  if (p.SqlValue is INullable && ((INullable)p.SqlValue).IsNull)
                    body.Add(string.Format("set {0} = NULL;", p.ParameterName));
                  else
                    body.Add(string.Format("set {0} = '{1}';", p.ParameterName, EscapeSqlLiteral(p.SqlValue)));
                  continue;
                case SqlDbType.VarChar:
                  if (p.Size < 0)
                    sp.AppendFormat("declare {0} varchar(MAX);\n", p.ParameterName);
                  else
                    sp.AppendFormat("declare {0} varchar({1});\n", p.ParameterName, p.Size);
                  if (p.SqlValue is INullable && ((INullable)p.SqlValue).IsNull)
                    body.Add(string.Format("set {0} = NULL;", p.ParameterName));
                  else
                    body.Add(string.Format("set {0} = '{1}';", p.ParameterName, EscapeSqlLiteral(p.SqlValue)));
                  continue;

              }
            }
          }
        }

        // The set statements were collected separately and are appended after all the
        // declarations, so every variable is declared before it is assigned.
        foreach (string b in body)
        {
          sp.AppendLine(b);
        }
        sp.Append(m_RetrievalCommand.CommandText);

        sp.Append(" end");

        if (connectionProperties != null)
        {
          // The using block disposes the design connection once the procedure has been created.
          using (SqlConnection c = CreateDesignConnection(connectionProperties))
          {
            OpenConnection(c);
            DataManager.CreateOrAlter(c, SqlObjectType.SqlStoredProcedure, "GetNextContacts" + Id, sp.ToString(), DbRole.DbOwner, DbPermission.Grant);
          }
        }
        else
        {
          OpenConnection(m_RetrievalCommand.Connection);
          DataManager.CreateOrAlter(m_RetrievalCommand.Connection as SqlConnection, SqlObjectType.SqlStoredProcedure, "GetNextContacts" + Id, sp.ToString(), DbRole.DbOwner, DbPermission.Grant);
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine(e.ToString());
      }
      finally
      {
        // The retrieval command's connection is closed on every path, and any error from Close is
        // ignored.
        try
        {
          m_RetrievalCommand.Connection.Close();
        }
        catch
        {
        }
      }
    }
  }
}
