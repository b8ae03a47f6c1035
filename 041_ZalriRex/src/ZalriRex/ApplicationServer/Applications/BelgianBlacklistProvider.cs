/*
 * Keeps a phone-number blacklist in a SQL Server table and answers number checks from an in-memory
 * copy of it. InitializeProvider works out the database name, creates the database and the
 * BlackList table when they are missing, and then loads every row into m_Entries. CheckNumber
 * reads only that cache, and it starts a background reload when the last load is 30 minutes old or
 * more. The add and remove methods change the cache first and then write to the table through
 * their own short-lived connections. Every method logs its exceptions through the Trace event
 * instead of throwing them.
 */
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;

namespace ZalriRex.ApplicationServer.Applications
{
	/// <summary>
	/// Returns -1 when a number may be called and 1 when it must not be. All access to the cache
	/// goes through a lock on m_Entries.
	/// </summary>
	public class BelgianBlacklistProvider : IBlackListProvider, IBlackListProviderBulkAdder
	{
        /// <summary>
        /// One cached BlackList row, holding its level, its categories and the date it was added.
        /// </summary>
        internal class BelgianBlackListEntry
        {
            public BitArray AllowedCategories = null;
            public int Level = 0;
            public DateTime AddedDate = DateTime.MinValue;
            
            public BelgianBlackListEntry(int level, string allowedCategories, DateTime addedDate)
            {
                this.Level = level;
                this.AddedDate = addedDate;
                // A null or empty categories string leaves AllowedCategories null, so no bit array
                // is created.
                if (!string.IsNullOrEmpty(allowedCategories))
                {
                    // One bit for each character, and any character other than '0' sets its bit.
                    // For example, "101" gives true, false, true.
                    AllowedCategories = new BitArray(allowedCategories.Length);
                    for (int i = 0; i < allowedCategories.Length; i++)
                        AllowedCategories.Set(i, allowedCategories[i] != '0');
                }
            }
        }

        HttpDomainSettings m_DomainSettings = null;
        XmlDocument m_Settings = null;

        DBConnectionProperties m_ConnectionProperties = null;
        /// <summary>
        /// This is kept only when the connection names no database, and InitializeProvider then
        /// adds suffixes to it.
        /// </summary>
        string m_DatabaseName = "BlackList";

        /// <summary>
        /// Maps a TEL string to its BelgianBlackListEntry. The table is replaced row by row on each
        /// reload and is locked on itself.
        /// </summary>
        Hashtable m_Entries = new Hashtable();
        /// <summary>
        /// Starts at DateTime.MinValue, so before any load has succeeded the 30-minute test in
        /// CheckNumber always passes.
        /// </summary>
        DateTime m_LastLoad = new DateTime();

        /// <summary>
        /// Stores the settings only. No database work happens until InitializeProvider is called.
        /// </summary>
        public BelgianBlacklistProvider(IDomain domain, HttpDomainSettings domainSettings)
		{
            m_DomainSettings = domainSettings;
		}

        /// <summary>
        /// The database name is taken from the connection (<c>BlackList</c> when it names none)
        /// and is suffixed with <c>_providerid</c>, followed by <c>_Reference</c> when a reference is configured.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="appDefinition"></param>
        public void InitializeProvider(XmlDocument settings, IApplicationDefinition appDefinition)
        {
            // Every step below is wrapped in one try block. A failure is logged, and the provider
            // then works with whatever state was reached, possibly with no connection properties.
            m_Settings = settings;
            Log("Init belgian black list...");
            try
            {
                // The design connection is used because this code may create databases, tables and
                // permissions.
                m_ConnectionProperties = DBConnectionHelper.GetDBConnectionProperties
                    (m_DomainSettings, appDefinition, "connectionString");

                SqlConnection conn = m_ConnectionProperties.CreateDesignConnection();

                if (!string.IsNullOrEmpty(conn.Database))
                {
                    m_DatabaseName = conn.Database;
                }

                string instance = null;
                string reference = null;
                // If either lookup throws, the values read before it stay as they are and the rest
                // stay null. A missing Reference node therefore leaves only the provider id in the
                // name.
                try
                {
                    instance = ConfigurationHandler.AttributeValue(settings.SelectSingleNode("Root/Config"), "providerid");
                    reference = settings.SelectSingleNode("Root/Config/Reference").InnerText;
                }
                catch { }
                Log(string.Format("Belgian black list instance is {0} {1}", instance, reference));
                // For example, database "Calls", provider id "7" and reference "A" give
                // "Calls_7_A". Without a reference the name is "Calls_7".
                if (!string.IsNullOrEmpty(reference))
                {
                    m_DatabaseName = m_DatabaseName + "_" + instance + "_" + reference;
                }
                else
                {
                    m_DatabaseName = m_DatabaseName + "_" + instance;
                }

                // If the open fails with a SqlException, such as when the connection names a
                // catalog that does not exist, it retries without an initial catalog so the server
                // can still be reached.
                try
                {
                    conn.MonitorConnection();
                    conn.Open();
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    conn.ConnectionString = m_ConnectionProperties.GetDesignConnectionStringNoInitialCatalog();
                    conn.MonitorConnection();
                    conn.Open();
                }
                object o = null;
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    // Single quotes are doubled so the name stays inside the string literal. DB_ID
                    // returns NULL when no such database exists.
                    cmd.CommandText = "SELECT DB_ID('" + m_DatabaseName.Replace("'", "''") + "')";
                    cmd.CommandType = CommandType.Text;
                    o = cmd.ExecuteScalar();
                    cmd.Dispose();

                    // NULL from DB_ID means the database has to be created before the table check.
                    if (o == null || o == DBNull.Value)
                    {
                        cmd = conn.CreateCommand();
                        // The name is put in brackets, with any ']' doubled, so names with spaces
                        // or symbols still work.
                        cmd.CommandText = "CREATE DATABASE [" + m_DatabaseName.Replace("]", "]]") + "]";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();

                        // The connection has to switch to the new database before the roles and
                        // the table are created in it.
                        conn.ChangeDatabase(m_DatabaseName);

                        // Create db roles
                        DataManager.CreateDefaultRoles(conn);
                        // A failure in the management add-on is logged and does not stop the table
                        // from being created.
                        try
                        {
                            if (m_DomainSettings.DbManagementAddon != null)
                                m_DomainSettings.DbManagementAddon.DatabaseCreated(conn, DatabasePurpose.BlacklistData);
                        }
                        catch (Exception e)
                        {
                            Log(e.ToString());
                        }

                        cmd.Dispose();
                    }
                    else
                    {
                        // The default roles are created even for a database that already exists,
                        // so a database made elsewhere also gets the roles.
                        conn.ChangeDatabase(m_DatabaseName);
                        DataManager.CreateDefaultRoles(conn);
                    }

                    // OBJECT_ID with type 'U' looks for a user table, and o is reused to hold its
                    // result.
                    cmd = conn.CreateCommand();
                    cmd.CommandText = "SELECT OBJECT_ID('BlackList', 'U')";
                    cmd.CommandType = CommandType.Text;
                    o = cmd.ExecuteScalar();
                    cmd.Dispose();

                    // TEL is the clustered primary key with a binary collation, so lookups compare
                    // numbers by their exact characters.
                    if (o == null || o == DBNull.Value)
                    {
                        cmd = conn.CreateCommand();
                        cmd.CommandText = "CREATE TABLE BlackList (" +
                            " TEL varchar(50) collate Latin1_General_BIN, " +
                            " LEVEL int, " +
                            " CATEGORIES varchar(32), " +
                            " ADDEDDATE datetime, " +
                            " MODIFIEDDATE datetime, " +
                            " COMMENT varchar(250), " +
                            " SOURCE int, " +
                            " CONTACTID char(32) collate Latin1_General_BIN " +
                            " CONSTRAINT [PK_BlackList] PRIMARY KEY CLUSTERED ( [TEL] ASC ) )";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                        // The grants differ by role: Technical may only read, WebCallback may do
                        // everything, and Agent may read and update.
                        DataManager.GrantPermissions(conn, "BlackList", DbRole.Technical, DbPermission.Select);
                        DataManager.GrantPermissions(conn, "BlackList", DbRole.WebCallback, DbPermission.SelectInsertDeleteUpdate);
                        DataManager.GrantPermissions(conn, "BlackList", DbRole.Agent, DbPermission.SelectUpdate);
                        cmd.Dispose();
                    }
                }
                finally
                {
                    // o holds the result of the last existence check that ran. After a normal run
                    // that is the table check, so NULL here means the table has just been created.
                    conn.Close();

                    if (o == null || o == DBNull.Value)
                    {
                        // began creating new database, verify that it is connectible
                        DBConnectionProperties tempProperties = new DBConnectionProperties(m_ConnectionProperties);
                        tempProperties.Load("Initial Catalog=" + m_DatabaseName);
                        // Passes 10 * 1000, which matches the ten seconds in the log message. If
                        // the check fails, the failure is logged and initialization goes on.
                        if (!tempProperties.VerifyConnection(10 * 1000, m_DatabaseName))
                        {
                            Log("Connection cannot be established to database blacklist in less than 10 secs.");
                        }
                    }
                }
                // The first load is synchronous, so the cache is filled before InitializeProvider
                // returns.
                LoadFromDB();
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
		}

        /// <summary>
        /// Called from InitializeProvider, so the first load blocks until every row is read.
        /// </summary>
        private void LoadFromDB()
        {
            LoadFromDB(true);
        }

        /// <summary>
        /// With sync false the rows are read on a background callback, which CheckNumber relies on
        /// so that a reload does not hold it up.
        /// </summary>
        private void LoadFromDB(bool sync)
        {
            // Connects without an initial catalog and then switches by name, because the computed
            // database name differs from the one in the connection string.
            SqlConnection conn = m_ConnectionProperties.CreateConnectionNoInitialCatalog();
            try
            {
                conn.MonitorConnection();
                conn.Open();
            }
            catch (Exception e)
            {
                Log(e.ToString());
                return;
            }

            try
            {
                conn.ChangeDatabase(m_DatabaseName);
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT TEL,LEVEL,CATEGORIES,ADDEDDATE FROM BlackList";

                // Both paths pass CloseConnection, so closing the reader in AsyncLoadItems also
                // closes this connection.
                if (sync)
                {
                    // The reader is wrapped so the same AsyncLoadItems handles both paths. That
                    // method takes the reader straight from AsyncState when AsyncState is a
                    // SqlDataReader.
                    SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    AsyncLoadItems(new DummyAsyncResult(dr));
                }
                else
                {
                    try
                    {
                        // The command is passed as the state, so the callback can call
                        // EndExecuteReader on it and close its connection.
                        cmd.BeginExecuteReader(AsyncLoadItems, cmd, CommandBehavior.CloseConnection);
                    }
                    catch
                    {
                        // If the asynchronous start throws, the same read runs synchronously
                        // instead.
                        SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        AsyncLoadItems(new DummyAsyncResult(dr));
                    }
                }
            }
            catch (Exception)
            {
                // When the switch or the query fails, m_LastLoad is not changed, so the next
                // CheckNumber tries the reload again.
                conn.Close();
                return;
            }
            // This is set as soon as a background read has started, before its rows arrive, so
            // later checks do not start a second reload while this one runs.
            m_LastLoad = DateTime.Now;
        }

        /// <summary>
        /// Replaces the cache with the table by mark and sweep. Every level is first negated, each
        /// row read writes a new entry, and entries still negative after the read are removed. For
        /// example, with A at 1 and B at 3 cached and only A at 3 in the table, A is set to 3 and B
        /// is removed.
        /// </summary>
        void AsyncLoadItems(IAsyncResult ar)
        {
            SqlCommand cmd = null;
            SqlDataReader dr;
            // A plain reader comes from the synchronous path, and a command comes from
            // BeginExecuteReader.
            if (ar.AsyncState is SqlDataReader)
            {
                dr = (SqlDataReader)ar.AsyncState;
            }
            else
            {
                cmd = (SqlCommand)ar.AsyncState;
                try
                {
                    dr = cmd.EndExecuteReader(ar);
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                    // When the reader cannot be obtained, the connection is closed here, because
                    // no reader will close it.
                    cmd.Connection.Close();
                    return;
                }
            }

            try
            {
                // Negating keeps the parity of odd levels: -1 & 1 and -3 & 1 are both 1, and -2 &
                // 1 is 0. CheckNumber therefore gives the same answer for rows not yet read during
                // a reload.
                lock (m_Entries)
                {
                    foreach (string key in m_Entries.Keys)
                        ((BelgianBlackListEntry)m_Entries[key]).Level *= -1;
                }

                // The lock is taken once for each row rather than for the whole read, so
                // CheckNumber can run between rows.
                while (dr.Read())
                {
                    lock (m_Entries)
                        m_Entries[dr.GetString(0)] = new BelgianBlackListEntry(dr.GetInt32(1), dr.GetString(2), dr.GetDateTime(3));
                }

                // The keys are collected first, because a Hashtable cannot have entries removed
                // while it is being enumerated.
                lock (m_Entries)
                {
                    List<object> toRemove = new List<object>();

                    foreach (string key in m_Entries.Keys)
                        if (((BelgianBlackListEntry)m_Entries[key]).Level < 0)
                            toRemove.Add(key);

                    foreach (object o in toRemove)
                        m_Entries.Remove(o);
                }
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
            finally
            {
                // Closing the reader also closes its connection, because of
                // CommandBehavior.CloseConnection.
                dr.Close();
            }
        }

        #region IBlackListProvider Members

        /// <summary>
        /// Returns -1 when the number may be used and 1 when it may not. Only the cache and the
        /// meanings are read, apart from starting a reload. An odd level blocks the number unless
        /// the campaign structure allows an opt-in and that opt-in is later than the entry's
        /// AddedDate.
        /// </summary>
        public int CheckNumber(string number, FieldMeanings numberType, int? category, DialingMode dialingMode, IList<Tuple<FieldMeanings, object>> meanings)
        {
            BelgianBlackListEntry level = null;
            TimeSpan predict;
            lock (m_Entries)
            {
                // The reload is started inside the lock, but its callback takes the same lock. It
                // therefore cannot change the cache before this lookup has finished.
                predict = DateTime.Now - m_LastLoad;
                if (predict.TotalMinutes >= 30.0)
                    LoadFromDB(false);

                // The Hashtable indexer returns null for a missing key, which means the number is
                // not blacklisted.
                level = (BelgianBlackListEntry)m_Entries[number];
            }

            // number is not blacklisted, number may be used
            if (level == null)
                return -1;

            // Only odd levels block here. For example, level 2 gives 2 & 1 = 0, so the number may
            // be used, while levels 1 and 3 go on to the checks below.
            if ((level.Level & 1) == 0)
                return -1;

            DateTime optinDate = DateTime.MinValue;

            // Only the first Date meaning counts, and its value is read as a DateTime or a
            // parsable string. Any other value, or an empty string, leaves DateTime.MinValue,
            // which cannot be later than AddedDate.
            foreach (var item in meanings)
            {

                if (item.Item1 == FieldMeanings.Date)
                {
                    if (item.Item2 is DateTime)
                    {
                        optinDate = (DateTime)item.Item2;
                        break;
                    }
                    else if (item.Item2 is string)
                    {
                        string strOptinDate = item.Item2 as string;
                        if (string.IsNullOrEmpty(strOptinDate))
                            break;

                        // When the parse fails, TryParse sets optinDate to DateTime.MinValue,
                        // which makes the number blocked.
                        DateTime.TryParse(strOptinDate, out optinDate);
                        break;
                    }
                    else
                        break;
                }
            }

            // Only the first CampaignStructure meaning counts. A value of false, an int that is 0
            // or less, or a string that does not parse to a positive number blocks the number at
            // once, whatever the opt-in date. A value of true or a positive value goes on to the
            // date test.
            foreach (var item in meanings)
            {
                if (item.Item1 == FieldMeanings.CampaignStructure)
                {
                    if (item.Item2 is bool)
                    {
                        if ((bool)item.Item2) break;

                        return 1;
                    }
                    else if (item.Item2 is int)
                    {
                        if ((int)item.Item2 > 0) break;

                        return 1;
                    }
                    else if (item.Item2 is string)
                    {
                        // A string that does not parse leaves 0, so the number is blocked.
                        int intCampaignStructure = 0;
                        int.TryParse((string)item.Item2, out intCampaignStructure);

                        if (intCampaignStructure > 0) break;

                        return 1;
                    }
                    else
                        break;
                }
            }

            // The opt-in must be strictly later than the entry. For example, with an opt-in one
            // day after AddedDate the result is -1, and with the same date the result is 1.
            if (optinDate > level.AddedDate)
                return -1;

            // do not use
            return 1;
        }

        /// <summary>
        /// The entry is removed from the cache before the table. If the delete then fails, the next
        /// reload puts the entry back.
        /// </summary>
        public void RemoveNumber(string number)
        {
            lock (m_Entries)
            {
                if (m_Entries.ContainsKey(number))
                    m_Entries.Remove(number);
            }

            // The steps are the same as in LoadFromDB: open without a catalog, switch to the
            // computed database, and log and return on failure.
            SqlConnection conn = m_ConnectionProperties.CreateConnectionNoInitialCatalog();
            try
            {
                conn.MonitorConnection();
                conn.Open();
            }
            catch (Exception e)
            {
                Log(e.ToString());
                return;
            }

            try
            {
                conn.ChangeDatabase(m_DatabaseName);
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM BlackList WHERE TEL=@TEL";
                cmd.Parameters.AddWithValue("@TEL", number);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Nothing is written when Trace has no subscribers.
        /// </summary>
        private void Log(string strText)
        {
            if (Trace != null)
                Trace(this, strText);
        }

        public event EventHandler<string> Trace;

        #endregion

        #region IBlackListProviderBulkAdder Members

        /// <summary>
        /// The lists are read in parallel by index, so each list needs at least numbers.Count
        /// items. Returns how many rows were written. When the connection cannot be opened it
        /// returns 0 and leaves the cache unchanged.
        /// </summary>
        public int AddNumbers(IList<string> numbers, IList<int> levels, IList<string> categories, IList<string> comments, IList<DateTime?> addedDates, IList<int> sources, IList<string> contactIds)
        {
            SqlConnection conn = m_ConnectionProperties.CreateConnectionNoInitialCatalog();
            int result = 0;
            try
            {
                conn.MonitorConnection();
                conn.Open();
            }
            catch (Exception e)
            {
                Log(e.ToString());
                return 0;
            }
            try
            {
                conn.ChangeDatabase(m_DatabaseName);
                // All six commands are built once and reused for each row, so every row in the
                // batch gets the same MODIFIEDDATE.
                SqlCommand[] cmds = PrepareAdd(conn);

                // Each row has its own try block, so one failed row is logged and the rest of the
                // batch goes on.
                for (int i = 0; i < numbers.Count; i++)
                {

                    // The cache takes the date as given and merges levels 1 and 2 into 3 as the
                    // SQL does. The cache is updated even for rows whose write fails below.
                    lock (m_Entries)
                    {
                        int cacheLevel = CacheLevel(numbers[i], levels[i]);
                        if (m_Entries.ContainsKey(numbers[i]))
                            m_Entries.Remove(numbers[i]);

                        if (addedDates[i] == null)
                            m_Entries.Add(numbers[i], new BelgianBlackListEntry(cacheLevel, categories[i], DateTime.Now));
                        else
                            m_Entries.Add(numbers[i], new BelgianBlackListEntry(cacheLevel, categories[i], (DateTime)addedDates[i]));
                    }
                    try
                    {
                        this.AddNumber(cmds, levels[i], addedDates[i], numbers[i], categories[i], sources[i], contactIds[i], comments[i]);
                        // Counted only when the write succeeded, so the result can be lower than
                        // numbers.Count.
                        result++;
                    }
                    catch (Exception e)
                    {
                        Log(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
            finally
            {
                conn.Close();
            }

            return result;
        }

        // The level the table stores: 1 or 2 added to a row holding the other one, or 3, gives 3.
        private int CacheLevel(string number, int level)
        {
            BelgianBlackListEntry old = (BelgianBlackListEntry)m_Entries[number];
            return old == null ? level : BlackListProvider.MergedLevel(old.Level, level);
        }

        public void AddNumber(string number, int level, string optin, string description, DateTime? addedDate, int source, string contactId)
        {
            // The cache merges levels 1 and 2 into 3 as the table does and, without a date, takes
            // the current time, even where the table keeps the old date. The table's date reaches
            // the cache at the next reload.
            lock (m_Entries)
            {
                int cacheLevel = CacheLevel(number, level);
                if (m_Entries.ContainsKey(number))
                    m_Entries.Remove(number);

                if (addedDate == null)
                    m_Entries.Add(number, new BelgianBlackListEntry(cacheLevel, optin, DateTime.Now));
                else
                    m_Entries.Add(number, new BelgianBlackListEntry(cacheLevel, optin, (DateTime)addedDate));
            }

            // If the connection cannot be opened, the cache keeps the new entry even though the
            // table does not have it.
            SqlConnection conn = m_ConnectionProperties.CreateConnectionNoInitialCatalog();
            try
            {
                conn.MonitorConnection();
                conn.Open();
            }
            catch (Exception e)
            {
                Log(e.ToString());
                return;
            }

            try
            {
                conn.ChangeDatabase(m_DatabaseName);
                this.AddNumber(this.PrepareAdd(conn), level, addedDate, number, optin, source, contactId, description);
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Builds six upsert commands on one connection. Each one runs an UPDATE and, when no row
        /// matched, an INSERT. Indexes 0 and 1 are for level 1, 2 and 3 are for level 2, and 4 and
        /// 5 are for all other levels. The odd-numbered commands also overwrite ADDEDDATE on
        /// update, and the even-numbered ones keep the stored date.
        /// </summary>
        private SqlCommand[] PrepareAdd(SqlConnection connection)
        {
            SqlCommand cmd0 = connection.CreateCommand();
            SqlCommand cmd1 = connection.CreateCommand();
            SqlCommand cmd2 = connection.CreateCommand();
            SqlCommand cmd3 = connection.CreateCommand();
            SqlCommand cmd4 = connection.CreateCommand();
            SqlCommand cmd5 = connection.CreateCommand();

            cmd0.Parameters.Add("@TEL", SqlDbType.VarChar);
            cmd0.Parameters.Add("@LEVEL", SqlDbType.Int);
            cmd0.Parameters.Add("@ADDEDDATE", SqlDbType.DateTime);
            // MODIFIEDDATE is fixed when the commands are built, not when each row is executed.
            cmd0.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
            cmd0.Parameters.Add("@CATEGORIES", SqlDbType.VarChar, 32);
            cmd0.Parameters.Add("@SOURCE", SqlDbType.Int);
            cmd0.Parameters.Add("@CONTACTID", SqlDbType.Char, 32);
            cmd0.Parameters.Add("@COMMENT", SqlDbType.VarChar, 250);

            cmd1.Parameters.Add("@TEL", SqlDbType.VarChar);
            cmd1.Parameters.Add("@LEVEL", SqlDbType.Int);
            cmd1.Parameters.Add("@ADDEDDATE", SqlDbType.DateTime);
            cmd1.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
            cmd1.Parameters.Add("@CATEGORIES", SqlDbType.VarChar, 32);
            cmd1.Parameters.Add("@SOURCE", SqlDbType.Int);
            cmd1.Parameters.Add("@CONTACTID", SqlDbType.Char, 32);
            cmd1.Parameters.Add("@COMMENT", SqlDbType.VarChar, 250);

            cmd2.Parameters.Add("@TEL", SqlDbType.VarChar);
            cmd2.Parameters.Add("@LEVEL", SqlDbType.Int);
            cmd2.Parameters.Add("@ADDEDDATE", SqlDbType.DateTime);
            cmd2.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
            cmd2.Parameters.Add("@CATEGORIES", SqlDbType.VarChar, 32);
            cmd2.Parameters.Add("@SOURCE", SqlDbType.Int);
            cmd2.Parameters.Add("@CONTACTID", SqlDbType.Char, 32);
            cmd2.Parameters.Add("@COMMENT", SqlDbType.VarChar, 250);

            cmd3.Parameters.Add("@TEL", SqlDbType.VarChar);
            cmd3.Parameters.Add("@LEVEL", SqlDbType.Int);
            cmd3.Parameters.Add("@ADDEDDATE", SqlDbType.DateTime);
            cmd3.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
            cmd3.Parameters.Add("@CATEGORIES", SqlDbType.VarChar, 32);
            cmd3.Parameters.Add("@SOURCE", SqlDbType.Int);
            cmd3.Parameters.Add("@CONTACTID", SqlDbType.Char, 32);
            cmd3.Parameters.Add("@COMMENT", SqlDbType.VarChar, 250);

            cmd4.Parameters.Add("@TEL", SqlDbType.VarChar);
            cmd4.Parameters.Add("@LEVEL", SqlDbType.Int);
            cmd4.Parameters.Add("@ADDEDDATE", SqlDbType.DateTime);
            cmd4.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
            cmd4.Parameters.Add("@CATEGORIES", SqlDbType.VarChar, 32);
            cmd4.Parameters.Add("@SOURCE", SqlDbType.Int);
            cmd4.Parameters.Add("@CONTACTID", SqlDbType.Char, 32);
            cmd4.Parameters.Add("@COMMENT", SqlDbType.VarChar, 250);

            cmd5.Parameters.Add("@TEL", SqlDbType.VarChar);
            cmd5.Parameters.Add("@LEVEL", SqlDbType.Int);
            cmd5.Parameters.Add("@ADDEDDATE", SqlDbType.DateTime);
            cmd5.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
            cmd5.Parameters.Add("@CATEGORIES", SqlDbType.VarChar, 32);
            cmd5.Parameters.Add("@SOURCE", SqlDbType.Int);
            cmd5.Parameters.Add("@CONTACTID", SqlDbType.Char, 32);
            cmd5.Parameters.Add("@COMMENT", SqlDbType.VarChar, 250);

            // On update, level 1 merges with the stored level: a stored 2 or 3 becomes 3, and
            // anything else becomes 1. The INSERT branch stores @LEVEL as given.
            cmd0.CommandText =
                "UPDATE BlackList SET LEVEL=case when level=2 or level=3 then 3 else 1 end, CATEGORIES=@CATEGORIES," +
                "COMMENT=@COMMENT,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; " +
                "IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) " +
                "VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";
            cmd1.CommandText =
                "UPDATE BlackList SET LEVEL=case when level=2 or level=3 then 3 else 1 end, CATEGORIES=@CATEGORIES," +
                "COMMENT=@COMMENT,ADDEDDATE=@ADDEDDATE,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; " +
                "IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) " +
                "VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";

            // The same merge is done for level 2: a stored 1 or 3 becomes 3, and anything else
            // becomes 2.
            cmd2.CommandText =
                "UPDATE BlackList SET LEVEL=case when level=1 or level=3 then 3 else 2 end," +
                "CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; " +
                "IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) " +
                "VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";
            cmd3.CommandText =
                "UPDATE BlackList SET LEVEL=case when level=1 or level=3 then 3 else 2 end," +
                "CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,ADDEDDATE=@ADDEDDATE,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; " +
                "IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) " +
                "VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";

            // For all other levels the stored level is replaced by @LEVEL without merging.
            cmd4.CommandText =
                "UPDATE BlackList SET LEVEL=@LEVEL," +
                "CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; " +
                "IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) " +
                "VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";
            cmd5.CommandText =
                "UPDATE BlackList SET LEVEL=@LEVEL," +
                "CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,ADDEDDATE=@ADDEDDATE,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; " +
                "IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) " +
                "VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";

            // The caller picks a command by its index in this array, so the order has to match the
            // selection in the private AddNumber.
            return new SqlCommand[] { cmd0, cmd1, cmd2, cmd3, cmd4, cmd5 };
        }

        /// <summary>
        /// Chooses a command from the level and from whether a date was given, fills its parameters
        /// and runs it. Exceptions reach the caller.
        /// </summary>
        private void AddNumber(SqlCommand[] commands, int level, DateTime? addedDate, string number, string optin, int source, string contactId, string description)
        {
            SqlCommand cmd = null;
            // For example, level 2 without a date uses commands[2], which keeps the stored
            // ADDEDDATE, and level 2 with a date uses commands[3].
            if (level == 2)
            {
                if (addedDate == null)
                    cmd = commands[2]; else cmd = commands[3];
            }
            else if (level == 1)
            {
                if (addedDate == null)
                    cmd = commands[0]; else cmd = commands[1];
            }
            else
            {
                if (addedDate == null)
                    cmd = commands[4]; else cmd = commands[5];
            }
            cmd.Parameters["@TEL"].Value = number;
            cmd.Parameters["@LEVEL"].Value = level;
            // Without a date the current time is used, but the even-numbered commands use it only
            // when they insert a new row.
            cmd.Parameters["@ADDEDDATE"].Value = addedDate ?? DateTime.Now;
            // A null categories value is stored as an empty string, while a null contact id or
            // comment is stored as NULL.
            cmd.Parameters["@CATEGORIES"].Value = optin ?? "";
            cmd.Parameters["@SOURCE"].Value = source;
            if (contactId != null)
                cmd.Parameters["@CONTACTID"].Value = contactId;
            else
                cmd.Parameters["@CONTACTID"].Value = DBNull.Value;

            if (description != null)
                cmd.Parameters["@COMMENT"].Value = description;
            else
                cmd.Parameters["@COMMENT"].Value = DBNull.Value;

            // Runs the UPDATE and, if no row matched, the INSERT in one round trip.
            cmd.ExecuteNonQuery();

        }
        #endregion
    }
}
