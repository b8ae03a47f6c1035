/*
 * Keeps a blacklist of phone numbers in a SQL Server table and mirrors it in an in-memory
 * hashtable that CheckNumber reads. InitializeProvider runs first: it derives the database name
 * from settings, creates the database and BlackList table when absent, then loads all rows into
 * the cache. CheckNumber applies a category and dialing-mode rule that can answer 1 without the
 * list; otherwise it reloads the cache once 30 minutes have passed and tests the entry's level and
 * date. AddNumber and RemoveNumber change the cache under its lock, then write the same change to
 * the table, logging database errors through Trace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ZalriRex.Tools;
using System.Xml;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Admin;
using ZalriRex.Data;
using System.Data.SqlClient;
using System.Data;

namespace ZalriRex.ApplicationServer.Applications
{
    /// <summary>
    /// Implements IBlackListProvider over a SQL table plus an in-memory cache; CheckNumber answers
    /// 1 or -1, and the SQL work in its methods sits in try blocks that log failures through Trace.
    /// </summary>
    public class UsBlacklistProvider : IBlackListProvider
    {
        /// <summary>
        /// Supplies the DbManagementAddon hook and the connection properties read in
        /// InitializeProvider; the constructor's domain argument is not kept.
        /// </summary>
        HttpDomainSettings m_DomainSettings = null;
        /// <summary>
        /// Settings document from InitializeProvider. CheckNumber reads Root/Config/Category from
        /// it when the caller gives no category, so that fallback is skipped while this is still
        /// null.
        /// </summary>
        private XmlDocument m_Settings = null;

        public UsBlacklistProvider(IDomain domain,HttpDomainSettings domainSettings)
        {
            this.m_DomainSettings = domainSettings;
        }

        /// <summary>
        /// Default base name. InitializeProvider replaces it with the design connection's database
        /// when that has one, then suffixes it with the provider id and reference.
        /// </summary>
        private string m_DatabaseName = "BlackList";

        /// <summary>
        /// Cache keyed by phone number string with UsBlackListEntry values. Every read and write
        /// locks on the hashtable itself, and AsyncLoadItems can run on a callback thread, so new
        /// code must take the same lock.
        /// </summary>
        Hashtable m_Entries = new Hashtable();

        /// <summary>
        /// One cached row, holding the LEVEL, CATEGORIES and ADDEDDATE columns.
        /// </summary>
        internal class UsBlackListEntry
        {
            /// <summary>
            /// Null when the CATEGORIES text is null or empty.
            /// </summary>
            public System.Collections.BitArray AllowedCategories = null;

            /// <summary>
            /// Odd values (1 or 3) make CheckNumber report a hit. AsyncLoadItems negates this
            /// temporarily during a reload to mark rows not yet seen.
            /// </summary>
            public int Level = -1;

            public DateTime AddedDate;

            public UsBlackListEntry(int level,string allowedCategories, DateTime addedDate)
            {
                this.Level = level;
                this.AddedDate = addedDate;
                // Each character becomes one bit at the same index, false only for '0'; for
                // example "0120" gives false, true, true, false.
                if (!String.IsNullOrEmpty(allowedCategories))
                {
                    this.AllowedCategories = new System.Collections.BitArray(allowedCategories.Length);
                    for (int i = 0; i < allowedCategories.Length; i++)
                    {
                        this.AllowedCategories.Set(i, allowedCategories[i] == '0' ? false : true);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards text to Trace subscribers; with none attached the message is dropped.
        /// </summary>
        private void Log(string strText)
        {
            if (Trace != null)
            {
                Trace(this, strText);
            }
        }

        public event EventHandler<string> Trace;

        /// <summary>
        /// Order matters here. The database name must be final before the existence check, and the
        /// table must exist before LoadFromDB. The whole body is in a try, so any failure is only
        /// logged, leaving the cache empty and m_LastLoad unset.
        /// </summary>
        public void InitializeProvider(XmlDocument settings,IApplicationDefinition appDefinition)
        {
            this.m_Settings = settings;
            Log("Init us black list...");
            try
            {
                this.m_ConnectionProperties = ZalriRex.Data.DBConnectionHelper.GetDBConnectionProperties(this.m_DomainSettings, appDefinition, "connectionString");

                // The design connection supplies the default database name; if it names none, the
                // base stays "BlackList".
                SqlConnection sqlConn = this.m_ConnectionProperties.CreateDesignConnection(null);

                if (!String.IsNullOrEmpty(sqlConn.Database))
                {
                    m_DatabaseName = sqlConn.Database;
                }

                string instanceName = null;
                string groupName = null;
                // A missing Reference node makes InnerText throw. The empty catch swallows that
                // and keeps whatever values were already read.
                try
                {
                    instanceName = ZalriRex.ApplicationServer.Configuration.ConfigurationHandler.AttributeValue(settings.SelectSingleNode("Root/Config"), "providerid", null);
                    groupName = settings.SelectSingleNode("Root/Config/Reference").InnerText;
                }
                catch
                {
                }

                Log(String.Format("US black list instance is {0} {1}", instanceName, groupName));

                // Example: database Calls, providerid 7 and Reference East give Calls_7_East; with
                // no Reference the name is Calls_7. A null instanceName concatenates as empty,
                // giving a name such as Calls__East.
                if (!String.IsNullOrEmpty(groupName))
                {
                    m_DatabaseName = m_DatabaseName + "_" + instanceName + "_" + groupName;
                }
                else
                {
                    m_DatabaseName = m_DatabaseName + "_" + instanceName;
                }

                // The design connection may name a catalog that does not exist yet. On
                // SqlException the open is retried with no initial catalog, so the existence check
                // and CREATE DATABASE below can still run.
                try
                {
                    sqlConn.MonitorConnection();
                    sqlConn.Open();
                }
                catch (SqlException)
                {
                    sqlConn.ConnectionString = this.m_ConnectionProperties.GetDesignConnectionStringNoInitialCatalog();
                    sqlConn.MonitorConnection();
                    sqlConn.Open();
                }

                Object scalarDB = null;
                try
                {
                    SqlCommand sqlCommand = sqlConn.CreateCommand();

                    // The name is embedded as a string literal, so single quotes are doubled;
                    // DB_ID returns NULL when no such database exists.
                    sqlCommand.CommandText = "SELECT DB_ID('" + this.m_DatabaseName.Replace("'", "''") + "')";
                    sqlCommand.CommandType = CommandType.Text;
                    scalarDB = sqlCommand.ExecuteScalar();

                    sqlCommand.Dispose();

                    // New database: create it, switch to it, add the default roles and let the
                    // optional addon react. An addon failure is logged and does not stop table
                    // creation.
                    if (scalarDB == null || scalarDB == DBNull.Value)
                    {
                        sqlCommand = sqlConn.CreateCommand();

                        // Bracket-quoted identifier, so any ] in the name is doubled.
                        sqlCommand.CommandText = "CREATE DATABASE [" + this.m_DatabaseName.Replace("]", "]]") + "]";
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.ExecuteNonQuery();

                        sqlConn.ChangeDatabase(this.m_DatabaseName);
                        ZalriRex.Data.DataManager.CreateDefaultRoles(sqlConn);

                        if (m_DomainSettings.DbManagementAddon != null)
                        {
                            try
                            {
                                m_DomainSettings.DbManagementAddon.DatabaseCreated(sqlConn, ZalriRex.Data.DatabasePurpose.BlackListApplication);
                            }
                            catch (Exception ex)
                            {
                                Log(ex.ToString());
                            }
                        }

                        sqlCommand.Dispose();
                    }
                    else
                    {
                        sqlConn.ChangeDatabase(this.m_DatabaseName);
                        //need to update permissions for case for upgrade
                        ZalriRex.Data.DataManager.CreateDefaultRoles(sqlConn);
                    }

                    sqlCommand = sqlConn.CreateCommand();

                    // OBJECT_ID with type U is NULL when no user table named BlackList exists in
                    // the current database.
                    sqlCommand.CommandText = "SELECT OBJECT_ID('BlackList', 'U')";
                    sqlCommand.CommandType = CommandType.Text;
                    Object scalarTable = sqlCommand.ExecuteScalar();

                    sqlCommand.Dispose();

                    if (scalarTable == null || scalarTable == DBNull.Value)
                    {
                        sqlCommand = sqlConn.CreateCommand();

                        // TEL is the clustered primary key with a binary collation, so the table
                        // compares numbers exactly, as the ordinal string keys of m_Entries do.
                        sqlCommand.CommandText = "CREATE TABLE BlackList "
                                + "( "
                                + "TEL varchar(50) collate Latin1_General_BIN, "
                                + "LEVEL int, "
                                + "CATEGORIES varchar(32), "
                                + "ADDEDDATE datetime, "
                                + "MODIFIEDDATE datetime, "
                                + "COMMENT varchar(250), "
                                + "SOURCE int, "
                                + "CONTACTID char(32) collate Latin1_General_BIN "
                                + "CONSTRAINT [PK_BlackList] PRIMARY KEY CLUSTERED "
                                + "( "
                                + "  [TEL] ASC "
                                + ") "
                                + ")";

                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.ExecuteNonQuery();

                        // Power users get select, insert, update and delete; application users get
                        // all but delete; viewers get select plus references.
                        ZalriRex.Data.DataManager.GrantPermissions(sqlConn, "BlackList", ZalriRex.Data.DbRole.PowerUser, ZalriRex.Data.DbPermission.Select | ZalriRex.Data.DbPermission.Insert | ZalriRex.Data.DbPermission.Update | ZalriRex.Data.DbPermission.Delete);
                        ZalriRex.Data.DataManager.GrantPermissions(sqlConn, "BlackList", ZalriRex.Data.DbRole.ApplicationUser, ZalriRex.Data.DbPermission.Select | ZalriRex.Data.DbPermission.Insert | ZalriRex.Data.DbPermission.Update);
                        ZalriRex.Data.DataManager.GrantPermissions(sqlConn, "BlackList", ZalriRex.Data.DbRole.Viewer, ZalriRex.Data.DbPermission.Select | ZalriRex.Data.DbPermission.References);

                        sqlCommand.Dispose();
                    }

                }
                finally
                {
                    sqlConn.Close();
                    // scalarDB is still null after a fresh CREATE DATABASE and also when the DB_ID
                    // query itself failed. In either case the code waits for a connection to the
                    // named catalog and only logs when VerifyConnection reports failure.
                    if (scalarDB == null || scalarDB == DBNull.Value)
                    {
                        ZalriRex.Data.DBConnectionProperties initialCatalogProperties = new ZalriRex.Data.DBConnectionProperties(this.m_ConnectionProperties);
                        initialCatalogProperties.Load("Initial Catalog=" + this.m_DatabaseName);
                        if (!initialCatalogProperties.VerifyConnection(10000, this.m_DatabaseName, null))
                        {
                            Log("Connection cannot be established to database blacklist in less than 10 secs.");
                        }
                    }
                }

                // The initial load is synchronous, so the cache is filled before
                // InitializeProvider returns unless the load fails.
                LoadFromDB();
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
        }

        /// <summary>
        /// Blocking load used at initialization.
        /// </summary>
        void LoadFromDB()
        {
            LoadFromDB(true);
        }

        /// <summary>
        /// With sync true the rows are read on this thread. With sync false the query is started
        /// with BeginExecuteReader and AsyncLoadItems runs when it completes, falling back to a
        /// blocking read if starting it throws. CommandBehavior.CloseConnection makes closing the
        /// reader close sqlConn.
        /// </summary>
        void LoadFromDB(bool sync)
        {
            // Connects without an initial catalog, then switches to m_DatabaseName, the name
            // computed in InitializeProvider.
            SqlConnection sqlConn = m_ConnectionProperties.CreateConnectionNoInitialCatalog();
            try
            {
                sqlConn.MonitorConnection();
                sqlConn.Open();
            }
            catch (Exception ex)
            {
                // An unreachable server leaves m_LastLoad unchanged, so every later CheckNumber
                // tries again until a load starts.
                Log(ex.ToString());
                return;
            }

            try
            {
                sqlConn.ChangeDatabase(m_DatabaseName);
                SqlCommand cmd = sqlConn.CreateCommand();
                cmd.CommandText = "SELECT TEL,LEVEL,CATEGORIES,ADDEDDATE FROM BlackList";
                if (sync)
                {
                    SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    // The reader is wrapped so AsyncLoadItems can consume it through the same
                    // IAsyncResult path as the asynchronous case.
                    AsyncLoadItems(new DummyAsyncResult(reader));
                }
                else
                {
                    try
                    {
                        // cmd is the async state; AsyncLoadItems uses it to call EndExecuteReader
                        // and to reach the connection.
                        cmd.BeginExecuteReader(this.AsyncLoadItems, cmd, System.Data.CommandBehavior.CloseConnection);
                    }
                    catch
                    {
                        SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        AsyncLoadItems(new DummyAsyncResult(reader));
                    }
                }
            }
            catch
            {
                // A failure before a reader exists closes the connection here; once a reader
                // exists, AsyncLoadItems closes it.
                sqlConn.Close();
                return;
            }
          
            // Set when the load starts, not when it finishes, so with sync false, CheckNumber
            // calls made during the read do not start a second load.
            m_LastLoad = DateTime.Now;   
        }

        /// <summary>
        /// Refreshes the cache in three passes without clearing it. First every level is negated,
        /// then each row read from the table replaces its entry with a new positive one, and
        /// finally entries still negative, numbers no longer in the table, are dropped. Readers
        /// between passes still see the old entries. Negation keeps the low bit (-3 &amp; 1 is 1,
        /// -2 &amp; 1 is 0), so the odd-level test in CheckNumber gives the same answer during a
        /// reload.
        /// </summary>
        void AsyncLoadItems(IAsyncResult ar)
        {
            SqlCommand cmd = null;
            SqlDataReader reader;
            // A reader in the state means the synchronous path; otherwise the state is the
            // SqlCommand passed to BeginExecuteReader.
            if (ar.AsyncState is SqlDataReader)
            {
                reader = (SqlDataReader) ar.AsyncState;
            }
            else
            {
                cmd = (SqlCommand) ar.AsyncState;
                try
                {
                    reader = cmd.EndExecuteReader(ar);
                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                    // No reader exists to close, so the connection is closed directly.
                    cmd.Connection.Close();
                    return;
                }
            }

            try
            {
                lock (m_Entries)
                {
                    foreach (var key in m_Entries.Keys)
                    {
                        ((UsBlackListEntry)m_Entries[key]).Level = -((UsBlackListEntry)m_Entries[key]).Level;
                    }
                }

                // Each row takes its own lock so CheckNumber can interleave during a long read. A
                // NULL in TEL, CATEGORIES or ADDEDDATE makes the typed getter throw into the catch
                // below, which skips the remaining rows and the removal pass.
                while (reader.Read())
                {
                    lock (m_Entries)
                    {
                        m_Entries[reader.GetString(0)] = new UsBlackListEntry(reader.GetInt32(1), reader.GetString(2), reader.GetDateTime(3));
                    }                        
                }

                lock (m_Entries)
                {
                    // Keys are collected first because a Hashtable cannot be modified while its
                    // Keys are being enumerated.
                    List<object> toRemove = new List<object>();
                    foreach (var key in m_Entries.Keys)
                    {
                        if (((UsBlackListEntry)m_Entries[key]).Level < 0)
                        {
                            toRemove.Add(key);
                        }
                    }

                    foreach (var key in toRemove)
                    {
                        m_Entries.Remove(key);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            finally
            {
                // With CloseConnection this also closes the connection.
                reader.Close();
            }
        }

        /// <summary>
        /// Returns 1 or -1. An early 1 comes from the category rule alone. Otherwise the result is
        /// 1 only when the number is cached with an odd level and an AddedDate no earlier than the
        /// record's DateOfData.
        /// </summary>
        public int CheckNumber(string number, FieldMeanings numberType, int? category, ZalriRex.Admin.DialingMode dialingMode, IList<Tuple<FieldMeanings,object>> meanings)
        {            
            bool validCompliantNumber = false;

            // A caller-supplied category wins. Otherwise Root/Config/Category is used if it parses
            // as an integer, and a non-numeric value leaves category null.
            if (!category.HasValue && m_Settings != null && m_Settings.SelectSingleNode("Root/Config/Category") != null)
            {
                int ret;
                if (int.TryParse(m_Settings.SelectSingleNode("Root/Config/Category").InnerText, out ret))
                {
                    category = ret;  
                }
            }
            // With no category, or 0 or 2, the flag is set for every number type. Categories 1, 3,
            // 4 and 5 set it only for mobile and toll-free numbers, and 6 or any other value
            // leaves it false. For example, category 3 with any other number type gives false.
            if (!category.HasValue)
            {
                validCompliantNumber = true;
            }
            else if (category == 0)
            {
                validCompliantNumber = true;
            }
            else if (category == 1)
            {
                if (numberType == FieldMeanings.MobileNumber || numberType == FieldMeanings.TollfreeNumber)
                {
                    validCompliantNumber = true;
                }
                else
                {
                    validCompliantNumber = false;
                }
            }
            else if (category == 2)
            {
                validCompliantNumber = true;
            }
            else if (category == 3)
            {
                if (numberType == FieldMeanings.MobileNumber || numberType == FieldMeanings.TollfreeNumber)
                {
                    validCompliantNumber = true;
                }
                else
                {
                    validCompliantNumber = false;
                }
            }
            else if (category == 4)
            {
                if (numberType == FieldMeanings.MobileNumber || numberType == FieldMeanings.TollfreeNumber)
                {
                    validCompliantNumber = true;
                }
                else
                {
                    validCompliantNumber = false;
                }
            }
            else if (category == 5)
            {
                if (numberType == FieldMeanings.MobileNumber || numberType == FieldMeanings.TollfreeNumber)
                {
                    validCompliantNumber = true;
                }
                else
                {
                    validCompliantNumber = false;
                }
            }
            else if (category == 6)
            {
                validCompliantNumber = false;
            }

            // MinValue means no date. It is never later than an AddedDate, so in that case the
            // date test below cannot turn a hit into -1.
            DateTime timestamp = DateTime.MinValue;

            bool iqGridOptIn = false;
            // Only the first DateOfData entry is used. An empty string, or one TryParse rejects,
            // leaves timestamp at MinValue, since a failed TryParse writes default(DateTime).
            foreach (var meaning in meanings)
            {
                if (meaning.Item1 == FieldMeanings.DateOfData)
                {
                    if (meaning.Item2 is DateTime)
                    {
                        timestamp = (DateTime)meaning.Item2;
                    }
                    else if (meaning.Item2 is string)
                    {
                        string value = meaning.Item2 as string;
                        if (String.IsNullOrEmpty(value))
                        {
                            break;
                        }

                        DateTime.TryParse(value, out timestamp);
                    }
                    break;
                }
            }

            // Uses the first IqGridOptIn entry that is a bool, int or string. iqGridOptIn becomes
            // true for false, for 0 or less, or for a string that does not parse to a positive
            // number. True, positive values, or no such entry leave it false.
            foreach (var meaning in meanings)
            {
                if (meaning.Item1 == FieldMeanings.IqGridOptIn)
                {
                    if (meaning.Item2 is bool)
                    {
                        if ((bool)meaning.Item2)
                        {
                            break;
                        }

                        iqGridOptIn = true;

                        break;
                    }
                    else if (meaning.Item2 is int)
                    {
                        if ((int)meaning.Item2 > 0)
                        {
                            break;
                        }

                        iqGridOptIn = true;

                        break;
                    }
                    else if (meaning.Item2 is string)
                    {
                        int value = 0;
                        int.TryParse((string)meaning.Item2, out value);

                        if (value > 0)
                        {
                            break;
                        }

                        iqGridOptIn = true;

                        break;
                    }
                }
            }

            // Early 1: a compliant category in power, predictive or custom dialing returns without
            // the list lookup unless iqGridOptIn was set. Example: category 2, predictive dialing
            // and no IqGridOptIn entry return 1.
            if (validCompliantNumber)
            {
                if (dialingMode == DialingMode.PowerDialing || dialingMode == DialingMode.PredictiveDialing || dialingMode == DialingMode.CustomDialing)
                {
                    if (!iqGridOptIn)
                    {
                        return 1;
                    }
                }
            }

            UsBlackListEntry item = null;
            // The reload starts while this lock is held. Monitor locks are re-entrant, so a
            // synchronous fallback inside LoadFromDB that locks m_Entries on this thread does not
            // deadlock. m_LastLoad starts at MinValue, so the first check after a failed
            // initialization also attempts a reload.
            lock (m_Entries)
            {
                if ((DateTime.Now - m_LastLoad).TotalMinutes >= 30)
                {
                    LoadFromDB(false);
                }
                // The Hashtable indexer returns null for a missing key rather than throwing.
                item = (UsBlackListEntry)m_Entries[number];
            }

            if (item == null)
            {
                return -1;
            }

            // Only odd levels count: 1 or 3 go on to the date test, while 2 returns -1.
            if ((item.Level & 1) == 0)
            {
                return -1;
            }

            // Example: a record dated after the number's AddedDate returns -1; one dated on or
            // before it returns 1.
            if (timestamp > item.AddedDate)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Updates the cache first and the table second, so after a failed database write the cache
        /// differs from the table until the next reload rebuilds it from the table. optin is stored
        /// as CATEGORIES.
        /// </summary>
        public void AddNumber(string number, int level, string optin, string description, DateTime? addedDate,int source,string contactId)
        {
            lock (m_Entries)
            {
                int cacheLevel = level;
                if (m_Entries.ContainsKey(number))
                {
                    cacheLevel = BlackListProvider.MergedLevel(((UsBlackListEntry)m_Entries[number]).Level, level);
                    m_Entries.Remove(number);
                }

                // The cache merges 1 and 2 into 3 the same way the table does. Without addedDate
                // the cache uses the current time even when the UPDATE keeps an older ADDEDDATE.
                if(addedDate.HasValue)
                    m_Entries.Add(number, new UsBlackListEntry(cacheLevel, optin,addedDate.Value));
                else
                    m_Entries.Add(number, new UsBlackListEntry(cacheLevel, optin, DateTime.Now));
            }

            SqlConnection sqlConn = m_ConnectionProperties.CreateConnectionNoInitialCatalog();
            try
            {
                sqlConn.MonitorConnection();
                sqlConn.Open();
            }
            catch (Exception ex)
            {
                // The cache change above has already been made when an open failure returns here.
                Log(ex.ToString());
                return;
            }

            try
            {
                sqlConn.ChangeDatabase(m_DatabaseName);
                SqlCommand cmd = sqlConn.CreateCommand();

                // Levels 1 and 2 are merged in SQL: the UPDATE stores 3 when the row already holds
                // the other level or 3, so adding 2 to a row at 1 stores 3, and @LEVEL is used
                // only by the INSERT. Without addedDate the UPDATE leaves ADDEDDATE alone, and
                // only a new row gets the current time.
                if (level == 2)
                {
                    if (!addedDate.HasValue)
                        cmd.CommandText = "UPDATE BlackList SET LEVEL=case when level=1 or level=3 then 3 else 2 end,CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";
                    else
                        cmd.CommandText = "UPDATE BlackList SET LEVEL=case when level=1 or level=3 then 3 else 2 end,CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,ADDEDDATE=@ADDEDDATE,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";

                    cmd.Parameters.AddWithValue("@TEL", number);
                    cmd.Parameters.AddWithValue("@LEVEL", level);
                    cmd.Parameters.AddWithValue("@ADDEDDATE", addedDate.HasValue ? addedDate.Value : DateTime.Now);
                    cmd.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
                    // A null optin is stored as an empty string, which UsBlackListEntry turns into
                    // null AllowedCategories on reload.
                    cmd.Parameters.AddWithValue("@CATEGORIES", optin ?? "");
                    cmd.Parameters.AddWithValue("@SOURCE", source);
                    // AddWithValue with a null value leaves the parameter without a value, and the
                    // command then fails, so nulls are sent as DBNull.Value.
                    if (contactId != null){
                        cmd.Parameters.AddWithValue("@CONTACTID", contactId);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@CONTACTID", DBNull.Value);
                    }
                    if (description != null)
                    {
                        cmd.Parameters.AddWithValue("@COMMENT", description);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@COMMENT", DBNull.Value);   
                    }
                }
                else if (level == 1)
                {
                    if (!addedDate.HasValue)
                        cmd.CommandText = "UPDATE BlackList SET LEVEL=case when level=2 or level=3 then 3 else 1 end, CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";
                    else
                        cmd.CommandText = "UPDATE BlackList SET LEVEL=case when level=2 or level=3 then 3 else 1 end, CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,ADDEDDATE=@ADDEDDATE,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";

                    cmd.Parameters.AddWithValue("@TEL", number);
                    cmd.Parameters.AddWithValue("@LEVEL", level);
                    cmd.Parameters.AddWithValue("@ADDEDDATE", addedDate.HasValue ? addedDate.Value : DateTime.Now);
                    cmd.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
                    cmd.Parameters.AddWithValue("@CATEGORIES", optin ?? "");
                    cmd.Parameters.AddWithValue("@SOURCE", source);
                    if (contactId != null)
                    {
                        cmd.Parameters.AddWithValue("@CONTACTID", contactId);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@CONTACTID", DBNull.Value);
                    }
                    if (description != null)
                    {
                        cmd.Parameters.AddWithValue("@COMMENT", description);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@COMMENT", DBNull.Value);
                    }
                }
                else
                {
                    // Any other level overwrites LEVEL with no merge, so adding level 0 to a row
                    // at 3 stores 0.
                    if (!addedDate.HasValue)
                        cmd.CommandText = "UPDATE BlackList SET LEVEL=@LEVEL,CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";
                    else
                        cmd.CommandText = "UPDATE BlackList SET LEVEL=@LEVEL,CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,ADDEDDATE=@ADDEDDATE,MODIFIEDDATE=@MODIFIEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@MODIFIEDDATE,@SOURCE,@CONTACTID);";

                    cmd.Parameters.AddWithValue("@TEL", number);
                    cmd.Parameters.AddWithValue("@LEVEL", level);
                    cmd.Parameters.AddWithValue("@ADDEDDATE", addedDate.HasValue ? addedDate.Value : DateTime.Now);
                    cmd.Parameters.AddWithValue("@MODIFIEDDATE", DateTime.Now);
                    cmd.Parameters.AddWithValue("@CATEGORIES", optin ?? "");
                    cmd.Parameters.AddWithValue("@SOURCE", source);
                    if (contactId != null)
                    {
                        cmd.Parameters.AddWithValue("@CONTACTID", contactId);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@CONTACTID", DBNull.Value);
                    }
                    if (description != null)
                    {
                        cmd.Parameters.AddWithValue("@COMMENT", description);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@COMMENT", DBNull.Value);                        
                    }
                }

                // One batch runs the UPDATE and, when it touched no row, the INSERT; TEL being the
                // primary key keeps a single row per number.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Removes the number from the cache before the DELETE. If the DELETE fails, the row stays
        /// in the table and the next reload adds the number back to the cache.
        /// </summary>
        public void RemoveNumber(string number)
        {
            lock (m_Entries)
            {
                if (m_Entries.ContainsKey(number))
                {
                    m_Entries.Remove(number);
                }
            }

            SqlConnection sqlConn = m_ConnectionProperties.CreateConnectionNoInitialCatalog();
            try
            {
                sqlConn.MonitorConnection();
                sqlConn.Open();
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                return;
            }

            try
            {
                sqlConn.ChangeDatabase(m_DatabaseName);
                SqlCommand cmd = sqlConn.CreateCommand();
                cmd.CommandText = "DELETE FROM BlackList WHERE TEL=@TEL";
                cmd.Parameters.AddWithValue("@TEL", number);

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Set by InitializeProvider and used by every later database call.
        /// </summary>
        private ZalriRex.Data.DBConnectionProperties m_ConnectionProperties = null;

        /// <summary>
        /// Time the last load was started. It is DateTime.MinValue until then, which makes the next
        /// CheckNumber start a reload.
        /// </summary>
        private DateTime m_LastLoad;
    }
}
