/*
 * Serves an HTTP endpoint that, for each time range, builds a set of snapshot tables from
 * reporting and admin data and returns their contents as comma-separated text. The add-on
 * registers a type factory when loaded and removes it when stopped, and the server uses that
 * factory to create the HTTP application. At Load the application resolves its connection
 * settings, reads table-creation and fill queries from an XML file, and prepares the TimeKeys
 * table and the GetLastResetTime procedure. After Start it re-reads its settings whenever they
 * change. Each request finds the last statistics reset after a start time, then either reuses or
 * creates storage tables keyed by that range inside one transaction, and finally reads each table
 * back into the response.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Add-on entry point for the server. OnLoad registers the factory, OnStop removes it under the
    /// same name, and the settings string is kept for later use.
    /// </summary>
    public class TELBEVEXHistoricalSupervisionAddon : IApplicationServerAddOn
    {
        /// <summary>
        /// Set once by the static constructor. It stays null if the app domain holds no IMonitoring
        /// under the "Monitoring" key.
        /// </summary>
        static IMonitoring Monitoring = null;

        #region constructors
        static TELBEVEXHistoricalSupervisionAddon()
        {
            try
            {
                // Any exception while reading the app domain data is swallowed, so the add-on
                // loads even without monitoring.
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }
        }
        #endregion

        #region variables
        /// <summary>
        /// Holds the settings string passed to OnLoad, or the default path set in OnStart when that
        /// string was null.
        /// </summary>
        private string m_SettingsFile;
        #endregion

        #region IApplicationServerAddOn

        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            // This name must match the one used in OnStop, which unregisters the factory by the
            // same string.
            mainApplication.RegisterTypeFactory("TELBEVEXHistoricalSupervisionApp", new TELBEVEXHistoricalSupervisionTypeFactory());
            m_SettingsFile = settings;
        }

        public void OnStart(IApplicationServer mainApplication)
        {
            // With no settings passed to OnLoad, the file defaults to the application's settings file
            // next to the entry assembly.
            if (m_SettingsFile == null)
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "TELBEVEXHistoricalSupervision.config");
        }
        
        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("TELBEVEXHistoricalSupervisionApp");
        }
        #endregion
    }

    /// <summary>
    /// Lets the server query and create the HTTP application type without referencing it directly.
    /// </summary>
    public class TELBEVEXHistoricalSupervisionTypeFactory : IApplicationServerTypeFactory
    {
        public Type GetRealType()
        {
            return typeof(TELBEVEXHistoricalSupervisionHttpApplication);
        }

        public object CreateInstance(object[] activationData)
        {
            // Expects the domain at index 0 and the domain settings at index 1. An element of
            // another type becomes null through as, and an array with fewer than two elements
            // throws.
            return new TELBEVEXHistoricalSupervisionHttpApplication(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
        }
    }

    public class TELBEVEXHistoricalSupervisionHttpApplication : BaseApplication
    {
        /// <summary>
        /// Splits a raw query string into key=value pairs, then each pair at its first '='.
        /// </summary>
        static char[] QuerySeparator = new char[] { '&' };
        static char[] ValueSeparator = new char[] { '=' };

        #region variables
        private string m_SettingsFile;
        private IApplicationDefinition m_AppDefinition;
        private HttpDomainSettings m_DomainSettings;
        private AdminAccess m_AdminAccess;
        /// <summary>
        /// Resolved by SettingsChanged. The reporting and admin catalog names are inserted into the
        /// stored procedure text and into every fill query.
        /// </summary>
        private DBConnectionProperties m_ReportingConnectionProperties;
        private DBConnectionProperties m_MainConnectionProperties;
        private DBConnectionProperties m_AdminConnectionProperties;
        /// <summary>
        /// Table-creation and fill query pairs, filled by LoadConfigFile. Each creation text takes
        /// the table name as {0}; each fill text takes the reporting catalog, table name and admin
        /// catalog as {0}, {1} and {2}.
        /// </summary>
        private string m_AgentTable;
        private string m_AgentQuery;
        private string m_QueueTable;
        private string m_QueueQuery;
        private string m_InboundTable;
        private string m_InboundQuery;
        private string m_OutboundTable;
        private string m_OutboundQuery;
        private string m_CampaignTable;
        private string m_CampaignQuery;
        /// <summary>
        /// Default config file name, restored by SettingsChanged whenever the ConfigFile setting is
        /// empty.
        /// </summary>
        private string m_ConfigFile = "TELBEVEXHistoricalSupervision.config";
        #endregion

        #region constructors
        public TELBEVEXHistoricalSupervisionHttpApplication(IDomain domain, HttpDomainSettings domainSettings)
        {
            // Only the domain settings are kept; Load and SettingsChanged use them to resolve
            // connection properties.
            m_DomainSettings = domainSettings;
        }
        #endregion

        #region Public functionalities
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (base.Load(appID, appDefinition))
            {
                m_AppDefinition = appDefinition;
                m_SettingsFile = appDefinition.Settings["settingsFile"];

                // SettingsChanged has to run before the procedure is created below, because the
                // procedure text embeds the reporting catalog name that SettingsChanged resolves.
                SettingsChanged((BaseSettings)appDefinition);

                m_MainConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, appDefinition, "connectionString");

                // TimeKey describes the TimeKeys table that every request later queries and
                // inserts into, so its structure is verified here before any request arrives.
                DataManager dataManager = new DataManager(DatabasePurpose.Control, m_DomainSettings.DbManagementAddon, m_MainConnectionProperties, typeof(TimeKey));
                dataManager.VerifyAndUpdateStructure();

                // MAX over the matching LogEvent rows returns exactly one row. That value is NULL
                // when no StateMachineReset event is later than @start, and ProcessRequest answers
                // "-" in that case.
                dataManager.CreateOrAlter(SqlObjectType.SqlStoredProcedure, "GetLastResetTime", String.Format(@" 
                    @start datetime
                    as
                    begin
	                    select  max(DateTimeValue) from [{0}]..[LogEvent] where LogId = 'StateMachineReset' and DateTimeValue > @start
                    end", m_ReportingConnectionProperties.GetInitialCatalog(null)), DbRole.MainApplication, DbPermission.Select);

                return true;
            }
            return false;
        }

        public override bool Start()
        {
            if (!base.Start())
                return false;

            // The application refuses to start without an AdminAccess module in the domain and
            // logs the reason.
            m_AdminAccess = Domain["AdminAccess"] as AdminAccess;
            if (m_AdminAccess == null)
            {
                Monitoring.Log("Could not start TELBEVEXHistoricalSupervision application because there is no available admin access module", "TELBEVEXHistoricalSupervision");
                return false;
            }

            Monitoring.Log(string.Format("Starting...({0})", m_SettingsFile), "TELBEVEXHistoricalSupervision");
            // When the definition is a BaseSettings, all three change events route to
            // SettingsChanged. It is then run once more so that edits made since Load are picked
            // up.
            BaseSettings appDefinition = m_AppDefinition as BaseSettings;
            if (appDefinition != null)
            {
                // listen for changes to configuration
                appDefinition.SettingsAdded += new SettingsChangedDelegate(SettingsChanged);
                appDefinition.SettingsChanged += new SettingsChangedDelegate(SettingsChanged);
                appDefinition.SettingsRemoved += new SettingsChangedDelegate(SettingsChanged);

                SettingsChanged(appDefinition);
            }

            return true;
        }

        void SettingsChanged(BaseSettings settings)
        {
            // Only HttpApplicationSettings carry the keys read below; any other settings object
            // leaves every field unchanged.
            HttpApplicationSettings httpSettings = settings as HttpApplicationSettings;
            if (httpSettings != null)
            {
                m_ConfigFile = httpSettings.Settings["ConfigFile"];
                if (String.IsNullOrEmpty(m_ConfigFile))
                    m_ConfigFile = "TELBEVEXHistoricalSupervision.config";

                HttpApplicationSettings reportingSettings = null;
                // When this application has no reporting connection string of its own, the one
                // from the application registered under service id "statistics" is used. Without
                // such an application, it falls back to this application's own key.
                if (String.IsNullOrEmpty(httpSettings.Settings["ReportingDatabaseConnectionString"]))
                {
                    reportingSettings = m_DomainSettings.GetApplicationSettingsByServiceId("statistics");
                    if (reportingSettings != null)
                        m_ReportingConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(reportingSettings.DomainSettings, reportingSettings.ApplicationID, reportingSettings.Settings["ReportingDatabaseConnectionString"]);
                    else
                        m_ReportingConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "ReportingDatabaseConnectionString");
                }
                else
                    m_ReportingConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "ReportingDatabaseConnectionString");

                // The admin connection follows the same pattern with service id "admin", except
                // that the other application's "connection" setting is used.
                if (String.IsNullOrEmpty(httpSettings.Settings["AdminDatabaseConnectionString"]))
                {
                    reportingSettings = m_DomainSettings.GetApplicationSettingsByServiceId("admin");
                    if (reportingSettings != null)
                        m_AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(reportingSettings.DomainSettings, reportingSettings.ApplicationID, reportingSettings.Settings["connection"]);
                    else
                        m_AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "AdminDatabaseConnectionString");
                }
                else
                    m_AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "AdminDatabaseConnectionString");

                // The XML file is re-read on every settings change, so a new ConfigFile value
                // takes effect immediately.
                LoadConfigFile();
            }
        }

        /// <summary>
        /// Expects a root element settings holding add elements with key and value attributes, one
        /// for each of the ten keys. If a key is missing, SelectSingleNode returns null and .Value
        /// throws; the catch only logs, so fields assigned before the failure keep their new values
        /// and later fields keep their earlier ones.
        /// </summary>
        private void LoadConfigFile()
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(m_ConfigFile);
                m_AgentTable = xmlDocument.SelectSingleNode("/settings/add[@key='AgentTable']/@value").Value;
                m_AgentQuery = xmlDocument.SelectSingleNode("/settings/add[@key='AgentQuery']/@value").Value;
                m_QueueTable = xmlDocument.SelectSingleNode("/settings/add[@key='QueueTable']/@value").Value;
                m_QueueQuery = xmlDocument.SelectSingleNode("/settings/add[@key='QueueQuery']/@value").Value;
                m_InboundTable = xmlDocument.SelectSingleNode("/settings/add[@key='InboundTable']/@value").Value;
                m_InboundQuery = xmlDocument.SelectSingleNode("/settings/add[@key='InboundQuery']/@value").Value;
                m_OutboundTable = xmlDocument.SelectSingleNode("/settings/add[@key='OutboundTable']/@value").Value;
                m_OutboundQuery = xmlDocument.SelectSingleNode("/settings/add[@key='OutboundQuery']/@value").Value;
                m_CampaignTable = xmlDocument.SelectSingleNode("/settings/add[@key='CampaignTable']/@value").Value;
                m_CampaignQuery = xmlDocument.SelectSingleNode("/settings/add[@key='CampaignQuery']/@value").Value;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "TELBEVEXHistoricalSupervision");
            }
        }

        public override bool Unload()
        {
            if (base.Unload())
                return true;
            return false;
        }

        /// <summary>
        /// Answers one GET. Query key action=reload re-reads the XML file, action=getrange returns
        /// only the time range, and key from sets the start time. Without an action, the snapshot
        /// tables for the range are returned.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            try
            {
                // The "r" format produces RFC 1123 text. Using the same value for date and
                // expires, together with no-cache, keeps clients from reusing a response.
                string date = DateTime.Now.ToString("r");

                request.Response.Headers.Add("date", date);
                request.Response.Headers.Add("cache-control", "no-cache");
                request.Response.Headers.Add("expires", date);

                string from = null;
                bool range = false;

                if (request.Url.Query.Length > 0)
                {
                    // Substring(1) drops the leading '?'. Keys are lower-cased; of repeated keys
                    // such as "From" and "from" the last one counts.
                    string[] commands = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
                    SortedDictionary<string, string> values = new SortedDictionary<string, string>();

                    foreach (string item in commands)
                    {
                        // Splitting into at most two parts keeps any further '=' inside the value.
                        // A key with no '=' is stored with a null value.
                        string[] keyValue = item.Split(ValueSeparator, 2);
                        if (keyValue.Length > 1)
                            values[keyValue[0].ToLowerInvariant()] = keyValue[1];
                        else
                            values[keyValue[0].ToLowerInvariant()] = null;
                    }

                    // Only keys are lower-cased, so the action value must be exactly "reload" or
                    // "getrange". Reload answers without touching the database.
                    if (values.ContainsKey("action") && values["action"] == "reload")
                    {
                        LoadConfigFile();
                        request.Response.SendText(String.Format("'{0}' file reloaded.", m_ConfigFile));
                        return;
                    }

                    if (values.ContainsKey("action") && values["action"] == "getrange")
                        range = true;

                    if (values.ContainsKey("from"))
                        from = values["from"];
                }

                StringBuilder values2 = new StringBuilder();
                
                try
                {
                    DateTime dtTo = DateTime.UtcNow; // use UTC
                    // Without from, the range starts at midnight of the current UTC day.
                    DateTime dtFrom = new DateTime(dtTo.Year, dtTo.Month, dtTo.Day, 0, 0, 0);

                    // from must start with 14 digits in year, month, day, hour, minute, second
                    // order: positions 0-3, 4-5, 6-7, 8-9, 10-11 and 12-13. Shorter or non-numeric
                    // text throws, and the inner catch logs it before an empty text is sent.
                    if (from != null)
                        dtFrom = new DateTime(int.Parse(from.Substring(0, 4)), int.Parse(from.Substring(4, 2)), int.Parse(from.Substring(6, 2)), int.Parse(from.Substring(8, 2)), int.Parse(from.Substring(10, 2)), int.Parse(from.Substring(12, 2)));
                    
                    // get last reset time since the beginning (stats were reset)
                    DateTime lastReset = dtTo;
                    
                    // This plain connection is separate from the transacted connection used below
                    // and is disposed by the using block, even on the early return.
                    using (SqlConnection connection = m_MainConnectionProperties.CreateConnection(null, null))
                    {
                        connection.MonitorConnection();
                        connection.Open();
                        SqlCommand command = connection.CreateCommand();
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "GetLastResetTime";
                        command.Parameters.AddWithValue("@start", dtFrom);
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.Read())
                        {
                            // No reset after the start time means there is no completed range, so
                            // "-" is sent and no tables are created.
                            if (reader.IsDBNull(0))
                            {
                                request.Response.SendText("-");
                                return;
                            }
                            
                            // The last reset becomes the range end. Only if no row came back would
                            // it stay at the current UTC time.
                            lastReset = reader.GetDateTime(0);
                            if (range)
                                values2.AppendLine(dtFrom + " - " + lastReset);
                        }

                        connection.Close();
                    }

                    // getrange answers with the single "start - end" line and skips the tables.
                    if (range)
                    {
                        request.Response.SendText(values2.ToString(), ".txt");
                        return;
                    }

                    object identity = null;
                    // keep a transaction opened during the request to prepare the required tables
                    TransactedConnection conn = m_MainConnectionProperties.GetTransactedOpenedDesignConnection();
                    try
                    {
                        SqlCommand command = conn.CreateCommand();
                        command.CommandType = CommandType.Text;
                        // RangeStart and RangeEnd form the TimeKeys primary key, so a range maps
                        // to at most one StorageIndex. When an index is found, its tables are read
                        // again without being refilled; a repeat request with the same from and no
                        // newer reset gets identical content.
                        command.CommandText = "Select [StorageIndex] from [TimeKeys] where [RangeStart] = @rangeStart and [RangeEnd] = @rangeEnd";
                        command.Parameters.AddWithValue("@rangeStart", dtFrom);
                        command.Parameters.AddWithValue("@rangeEnd", lastReset);
                        identity = command.ExecuteScalar();
                        if (identity == null || identity == DBNull.Value)
                        {
                            // create and get the storage index
                            SqlCommand newCommand = conn.CreateCommand();
                            newCommand.CommandType = CommandType.Text;
                            // SCOPE_IDENTITY returns the StorageIndex generated by this insert.
                            // That number becomes the table suffix: for example, 7 yields Users7,
                            // Queues7, Inbounds7, Outbounds7 and Campaigns7.
                            newCommand.CommandText = "INSERT INTO [TimeKeys] ([RangeStart], [RangeEnd]) values (@rangeStart, @rangeEnd); set @identity = SCOPE_IDENTITY()";
                            newCommand.Parameters.AddWithValue("@rangeStart", dtFrom);
                            newCommand.Parameters.AddWithValue("@rangeEnd", lastReset);
                            SqlParameter outParam = newCommand.CreateParameter();
                            outParam.ParameterName = "@identity";
                            outParam.SqlDbType = System.Data.SqlDbType.Int;
                            outParam.Direction = System.Data.ParameterDirection.Output;
                            newCommand.Parameters.Add(outParam);
                            newCommand.ExecuteNonQuery();
                            identity = outParam.Value;

                            // based on administration confsetup, create multiple tables, copy agents, copy queues
                            // WARNING: if no settings are found, tables are NOT created.
                            CreateStorageAndFill(conn, "Users" + identity, m_AgentTable, m_AgentQuery, dtFrom, lastReset);
                            CreateStorageAndFill(conn, "Queues" + identity, m_QueueTable, m_QueueQuery, dtFrom, lastReset);
                            CreateStorageAndFill(conn, "Inbounds" + identity, m_InboundTable, m_InboundQuery, dtFrom, lastReset);
                            CreateStorageAndFill(conn, "Outbounds" + identity, m_OutboundTable, m_OutboundQuery, dtFrom, lastReset);
                            CreateStorageAndFill(conn, "Campaigns" + identity, m_CampaignTable, m_CampaignQuery, dtFrom, lastReset);
                        }

                        // The transaction is committed before ExtractData reads the tables through
                        // its own separate connections.
                        m_MainConnectionProperties.CommitTransactedOpenedDesignConnection();
                    }
                    catch (Exception ex)
                    {
                        Monitoring.Log(ex.ToString(), "TELBEVEXHistoricalSupervision");
                        m_MainConnectionProperties.RollbackTransactedOpenedDesignConnection();
                        // The rethrow reaches the catch below, which logs the error again and
                        // sends whatever text has been built so far.
                        throw;
                    }

                    // read all tables and show as content
                    ExtractData("Users" + identity, values2);
                    values2.AppendLine("-");
                    ExtractData("Queues" + identity, values2);
                    values2.AppendLine("-");
                    ExtractData("Inbounds" + identity, values2);
                    values2.AppendLine("-");
                    ExtractData("Outbounds" + identity, values2);
                    values2.AppendLine("-");
                    ExtractData("Campaigns" + identity, values2);
                    values2.AppendLine("-");
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex.ToString(), "TELBEVEXHistoricalSupervision");
                }

                request.Response.SendText(values2.ToString(), ".txt");
            }
            catch (Exception e)
            {
                // Errors outside the inner try, such as adding headers, are returned to the client
                // as exception text.
                request.Response.SendText(e.ToString());
            }
        }

        /// <summary>
        /// Runs inside the caller's transaction. An empty creation text skips the table entirely;
        /// an empty fill query leaves the created table empty.
        /// </summary>
        private void CreateStorageAndFill(TransactedConnection transactedConnection, string tableName, string tableCreation, string fillQuery, DateTime startDate, DateTime endDate)
        {
            if (!String.IsNullOrEmpty(tableCreation))
            {
                SqlCommand command = transactedConnection.CreateCommand();
                command.CommandType = CommandType.Text;
                command.CommandText = String.Format(tableCreation, tableName);
                command.ExecuteNonQuery();

                if (!String.IsNullOrEmpty(fillQuery))
                {
                    SqlCommand fillCommand = transactedConnection.CreateCommand();
                    fillCommand.CommandType = CommandType.Text;
                    // The fill query reaches the reporting and admin databases by catalog name,
                    // and writes into the new table by its name.
                    fillCommand.CommandText = String.Format(fillQuery, m_ReportingConnectionProperties.GetInitialCatalog(null), tableName, m_AdminConnectionProperties.GetInitialCatalog(null));
                    // Both ends of the range are passed as parameters, so the fill query filters
                    // rows by @rangeStart and @rangeEnd.
                    fillCommand.Parameters.AddWithValue("@rangeStart", startDate);
                    fillCommand.Parameters.AddWithValue("@rangeEnd", endDate);
                    fillCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Appends a table as comma-separated text: a header line of quoted column names, then one
        /// line per row.
        /// </summary>
        void ExtractData(string tableName, StringBuilder builder)
        {
            try
            {
                // open connection, copy watch query and query results
                using (SqlConnection connection = m_MainConnectionProperties.CreateConnection(null, null))
                {
                    connection.MonitorConnection();
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = CommandType.Text;
                    command.CommandText = String.Format("select * from {0}", tableName);
                    SqlDataReader reader = command.ExecuteReader();
                    List<string> columns = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        columns.Add("\"" + reader.GetName(i) + "\"");

                    // write the header
                    builder.AppendLine(string.Join(",", columns));

                    while (reader.Read())
                    {
                        columns.Clear();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // String columns are wrapped in double quotes and other types use
                            // ToString, with a database NULL becoming empty text. A row with a
                            // text column and a count of 3 is written as "A",3.
                            if (reader.GetFieldType(i) == typeof(string))
                                columns.Add("\"" + reader.GetValue(i).ToString() + "\"");
                            else
                                columns.Add(reader.GetValue(i).ToString());
                        }
                        builder.AppendLine(string.Join(",", columns));
                    }
                    connection.Close();
                }
            }
            catch
            {
            }
        }
        #endregion
    }

    /// <summary>
    /// Maps each distinct time range to the identity number used as the suffix of its snapshot
    /// table names.
    /// </summary>
    [DBSerializable(TableName = "TimeKeys")]
    public class TimeKey
    {
        [DBSerializableField(Nullable = false)]
        [DBPrimaryKeyField(Ordinal = 0)]
        public DateTime RangeStart { get; set; }

        [DBSerializableField(Nullable = false)]
        [DBPrimaryKeyField(Ordinal = 1)]
        public DateTime RangeEnd { get; set; }

        [DBSerializableField(Nullable = false)]
        [DBIdentityField]
        public int StorageIndex { get; set; }
    }
}
