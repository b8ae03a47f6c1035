/*
 * Keeps an in-memory cache of blacklisted phone numbers that is backed by a SQL Server table, and
 * answers number checks from that cache. InitializeProvider works out the database name from the
 * connection and the provider settings, creates the database and the BlackList table if they are
 * missing, waits for a new database to accept connections, and then fills the cache. CheckNumber
 * reads the cache and starts a background reload once 30 minutes have passed since the last load.
 * AddNumber and RemoveNumber change the cache first and then write the same change to the table.
 * All access to m_Entries happens under a lock on that Hashtable, and the reload callback takes
 * the same lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;

using ZalriRex.Data;
using ZalriRex.Admin;


namespace ZalriRex.ApplicationServer.Applications
{
    public class DutchBlackListProvider : IBlackListProvider
    {
        private ZalriRex.ApplicationServer.Configuration.HttpDomainSettings m_DomainSettings;
        private XmlDocument m_Settings;
        /// <summary>
        /// Maps each phone number string to its DucthBlackListEntry. It also serves as the lock
        /// object for every read and write of the cache.
        /// </summary>
        Hashtable m_Entries = new Hashtable();
        DBConnectionProperties m_ConnectionProperties;
        /// <summary>
        /// Set only when LoadFromDB gets through without an exception. Until then it keeps its
        /// default value, so the 30-minute test in CheckNumber is true on every call.
        /// </summary>
        DateTime m_LastLoad;
        /// <summary>
        /// This base name is replaced by the connection's database, if it has one, and then gets
        /// the provider id and reference appended as suffixes.
        /// </summary>
        string m_DatabaseName = "BlackList";

        public DutchBlackListProvider(IDomain domain, ZalriRex.ApplicationServer.Configuration.HttpDomainSettings domainSettings)
        {
            m_DomainSettings = domainSettings;
        }

        public void InitializeProvider(XmlDocument settings, IApplicationDefinition appDefinition)
        {
            m_Settings = settings;
            Log("Init ducth black list...");
            try
            {
                m_ConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, appDefinition, "connectionString");
                SqlConnection conn = m_ConnectionProperties.CreateDesignConnection();
                // Example: connection database "Calls", providerid "7" and Reference "A" give
                // "Calls_7_A". With no Reference the name is "Calls_7". If neither value is read,
                // both are null, null concatenates as empty, and the name becomes "Calls_".
                if (!string.IsNullOrEmpty(conn.Database))
                    m_DatabaseName = conn.Database;

                string sInstance = null;
                string sInstanceOwner = null;
                // A missing Config node or Reference element throws here. The empty catch leaves
                // null in whichever of the two values had not been read yet.
                try
                {
                    sInstance = ZalriRex.ApplicationServer.Configuration.ConfigurationHandler.AttributeValue(settings.SelectSingleNode("Root/Config"), "providerid");
                    sInstanceOwner = settings.SelectSingleNode("Root/Config/Reference").InnerText;
                }
                catch
                {
                }

                Log($"Dutch black list instance is {sInstance} {sInstanceOwner}");

                if(!string.IsNullOrEmpty(sInstanceOwner))
                {
                    m_DatabaseName = m_DatabaseName + "_" + sInstance + "_" + sInstanceOwner;
                }
                else
                {
                    m_DatabaseName = m_DatabaseName + "_" + sInstance;
                }

                // The design connection is tried first. If it fails, the retry uses no initial
                // catalog, so the DB_ID check below can still run even when the configured
                // database does not exist.
                try
                {
                    conn.MonitorConnection();
                    conn.Open();
                }
                catch (SqlException)
                {
                    // The database is not accessible maybe, we try another connection without an initial catalog
                    conn.ConnectionString = m_ConnectionProperties.GetDesignConnectionStringNoInitialCatalog();
                    conn.MonitorConnection();
                    conn.Open();
                }
                object db = null;
                try
                {
                    // Up load default data
                    SqlCommand cmd = conn.CreateCommand();
                    
                    // DB_ID returns NULL for an unknown database. Single quotes are doubled so the
                    // name stays inside the string literal.
                    cmd.CommandText = "SELECT DB_ID('" + m_DatabaseName.Replace("'", "''") + "')";
                    cmd.CommandType = CommandType.Text;
                    db = cmd.ExecuteScalar();
                    cmd.Dispose();
                    if (db == null || db == DBNull.Value)
                    {
                        // Create the database itself
                        cmd = conn.CreateCommand();
                        // Closing brackets are doubled so the name stays a single bracketed
                        // identifier.
                        cmd.CommandText = "CREATE DATABASE [" + m_DatabaseName.Replace("]", "]]") + "]";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                        // The connection switches into the new database before the roles are
                        // created, so the roles and the table end up there and not in the server's
                        // default catalog.
                        conn.ChangeDatabase(m_DatabaseName);
                        DataManager.CreateDefaultRoles(conn);
                        if (m_DomainSettings.DbManagementAddon != null)
                        {
                            // An exception from the addon is only logged, so a failing addon does
                            // not stop the table from being created.
                            try
                            {
                                m_DomainSettings.DbManagementAddon.DatabaseCreated(conn, ZalriRex.Data.DatabasePurpose.BlackList);
                            }
                            catch (Exception exc)
                            {
                                Log(exc.ToString());
                            }
                        }
                        cmd.Dispose();
                    }
                    else
                    {
                        conn.ChangeDatabase(m_DatabaseName);
                        DataManager.CreateDefaultRoles(conn);
                    }
                    cmd = conn.CreateCommand();
                    // OBJECT_ID with type 'U' looks for a user table in the current database.
                    // ChangeDatabase has just set that database on both branches above.
                    cmd.CommandText = "SELECT OBJECT_ID('BlackList', 'U')";
                    cmd.CommandType = CommandType.Text;
                    object tbl = cmd.ExecuteScalar();
                    cmd.Dispose();
                    if (tbl == null || tbl == DBNull.Value)
                    {
                        // Create the table
                        cmd = conn.CreateCommand();
                        // TEL is the clustered primary key with a binary collation. Numbers
                        // therefore match exactly and case-sensitively, the same way the string
                        // keys in m_Entries do.
                        cmd.CommandText = "CREATE TABLE BlackList ( TEL varchar(50) collate Latin1_General_BIN, LEVEL int, CATEGORIES varchar(32), COMMENT varchar(250), ADDEDDATE datetime, MODIFIEDDATE datetime, SOURCE int, CONTACTID char(32) collate Latin1_General_BIN CONSTRAINT [PK_BlackList] PRIMARY KEY CLUSTERED ( [TEL] ASC ) )";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                        DataManager.GrantPermissions(conn, "BlackList", DbRole.Configuration, DbPermission.ConfigurationAll);
                        DataManager.GrantPermissions(conn, "BlackList", DbRole.SpecificResources, DbPermission.ApplicationsAll);
                        DataManager.GrantPermissions(conn, "BlackList", DbRole.Users, DbPermission.Read);
                        cmd.Dispose();
                    }
                }
                finally
                {
                    // This block runs even when a step above threw. If the DB_ID query never
                    // completed, db is still null and the wait below runs as well.
                    conn.Close();
                    if (db == null || db == DBNull.Value)
                    {
                        // This database was just created, we have to wait until another connection has been established
                        DBConnectionProperties dbcnWait = new DBConnectionProperties(m_ConnectionProperties);
                        // A copy of the connection properties is pointed at the new database.
                        // VerifyConnection is given 10000 with the database name, and the log
                        // message below treats that as ten seconds.
                        dbcnWait.Load("Initial Catalog=" + m_DatabaseName);
                        if (!dbcnWait.VerifyConnection(10000, m_DatabaseName))
                            Log("Connection cannot be established to database blacklist in less than 10 secs.");
                    }
                }

                // The load is synchronous here, so the cache is filled before initialization
                // returns. Any exception in this method is only logged, and the provider then
                // answers from whatever the cache holds.
                LoadFromDB();
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
        }

        private void LoadFromDB()
        {
            LoadFromDB(true);
        }

        /// <summary>
        /// When sync is true, the table is read on the calling thread. When it is false,
        /// BeginExecuteReader hands the rows to AsyncLoadItems on a callback. If BeginExecuteReader
        /// throws, the read falls back to the synchronous path.
        /// </summary>
        private void LoadFromDB(bool sync)
        {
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
                cmd.CommandText = "SELECT TEL,LEVEL,CATEGORIES FROM BlackList";
                // Reload is a mark-and-sweep: every cached entry's Level is made negative before the
                // table is read, each row read in AsyncLoadItems replaces its entry with a fresh
                // positive one, and entries still negative afterwards are no longer in the table and
                // are removed. An entry added while the read runs is not marked, so it stays.
                lock (m_Entries)
                    foreach (object o in m_Entries.Keys)
                        ((DucthBlackListEntry)m_Entries[o]).Level = -Math.Abs(((DucthBlackListEntry)m_Entries[o]).Level);
                if (sync)
                {
                    // CloseConnection ties the connection's lifetime to the reader. AsyncLoadItems
                    // closes the reader in its finally block, and that closes the connection too.
                    SqlDataReader rd = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    // AsyncLoadItems expects a SqlDataReader in AsyncState. That is how it tells
                    // this synchronous path apart from the callback path, where AsyncState holds
                    // the SqlCommand.
                    AsyncLoadItems(new DummyAsyncResult(rd));
                }
                else
                    try
                    {
                        cmd.BeginExecuteReader(new AsyncCallback(this.AsyncLoadItems), cmd, CommandBehavior.CloseConnection);
                    }
                    catch
                    {
                        SqlDataReader rd = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        AsyncLoadItems(new DummyAsyncResult(rd));
                    }
            }
            catch
            {
                // m_LastLoad is not updated on this path, so the next CheckNumber tries the reload
                // again.
                conn.Close();
                return;
            }
            // In asynchronous mode this records when the read started, not when it finished.
            m_LastLoad = DateTime.Now;
        }

        /// <summary>
        /// Receives either a wrapped reader from the synchronous path or the SqlCommand from
        /// BeginExecuteReader. In the command case, EndExecuteReader supplies the reader, and a
        /// failure there closes the connection.
        /// </summary>
        private void AsyncLoadItems(IAsyncResult ar)
        {
            SqlCommand cmd = null;
            SqlDataReader rd;
            if (ar.AsyncState as SqlDataReader != null)
            {
                rd = (SqlDataReader)ar.AsyncState;
            }
            else
            {
                cmd = (SqlCommand)ar.AsyncState;
                try
                {
                    rd = cmd.EndExecuteReader(ar);
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                    cmd.Connection.Close();
                    return;
                }
            }
            try
            {
                // If a read throws, the catch logs it and the sweep below is skipped. Entries that
                // are still negative then stay in the cache, and CheckNumber reports their
                // absolute level.
                while (rd.Read())
                {
                    // The lock is taken for each row, not for the whole read, so CheckNumber calls
                    // can get in between rows.
                    lock (m_Entries)
                        m_Entries[rd.GetString(0)] = new DucthBlackListEntry(rd.GetInt32(1), rd.GetString(2));
                }
                lock (m_Entries)
                {
                    // The keys are collected first because a Hashtable cannot be changed while it
                    // is being enumerated.
                    List<object> l = new List<object>();
                    foreach (object o in m_Entries.Keys)
                        if (((DucthBlackListEntry)m_Entries[o]).Level < 0)
                            l.Add(o);
                    foreach (object o in l)
                        m_Entries.Remove(o);
                }
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
            finally
            {
                rd.Close();
            }
        }

        #region IBlackListProvider Members

        /// <summary>
        /// numberType, dialingMode and meanings are not used. A null category becomes -1, which
        /// turns off the category exclusion in the private overload.
        /// </summary>
        public int CheckNumber(string number, FieldMeanings numberType, int? category, DialingMode dialingMode, IList<Tuple<FieldMeanings, object>> meanings)
        {
            if (category != null)
                return CheckNumber(number, (int)category);
            return CheckNumber(number, -1);
        }

        /// <summary>
        /// Returns -1 if the number is not cached or its category exempts it, and otherwise the
        /// absolute level. Example: categories "0101" with category 1 finds bit 1 set. Level 2,
        /// which is even, returns -1, while level 3, which is odd, returns 3. Category 4 is past
        /// Count, so the level is returned.
        /// </summary>
        private int CheckNumber(string number, int category)
        {
            DucthBlackListEntry o = null;
            lock (m_Entries)
            {
                // LoadFromDB is called while this lock is held. Monitor locks are reentrant, so
                // the marking step inside can lock again, while the asynchronous callback waits
                // for this call to release. If the fallback path runs, the whole read happens
                // under this lock.
                if ((DateTime.Now - m_LastLoad).TotalMinutes >= 30)
                    LoadFromDB(false);
                o = (DucthBlackListEntry)m_Entries[number];
            }
            if (o == null)
                return -1;
            if (category >= 0 && (o.AllowedCategories != null && category < o.AllowedCategories.Count && o.AllowedCategories[category] && (o.Level & 1) == 0))
                return -1;
            int level = o.Level;
            // A negative level means the entry is marked during a reload that has not finished its
            // sweep yet.
            if (level < 0)
                return -level;
            return level;
        }

        public void RemoveNumber(string number)
        {
            // The cache is updated before the database. If the DELETE fails, the next reload adds
            // the row back to the cache.
            lock (m_Entries)
                if (m_Entries.ContainsKey(number))
                    m_Entries.Remove(number);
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
                return;
            }
            finally
            {
                conn.Close();
            }
        }

        public void AddNumber(string number, int level, string categories, string description, DateTime? addedDate, int source, string contactId)
        {
            // When no categories are given and Root/Config/Category parses, this builds a
            // 32-character mask with '1' at that index. Example: Category 3 gives "0001" followed
            // by 28 zeros. For an index of 32 or more, the mask is that many zeros followed by
            // "1". If parsing fails, categories stays as it was.
            if (String.IsNullOrEmpty(categories))
            {
                int category = -1;
                if (m_Settings != null && m_Settings.SelectSingleNode("Root/Config/Category") != null && int.TryParse(m_Settings.SelectSingleNode("Root/Config/Category").InnerText, out category))
                {
                    categories = "";
                    for (int i = 0; i < category; i++)
                        categories += "0";
                    categories += "1";
                    for (int i = category + 1; i < 32; i++)
                        categories += "0";
                }
            }
            lock (m_Entries)
            {
                // The cache merges levels 1 and 2 into 3 as the SQL below does. If the database
                // write fails, the next reload reverts this entry.
                int cacheLevel = level;
                // The old entry is removed before the new one is added because Hashtable.Add
                // throws on a duplicate key.
                if (m_Entries.ContainsKey(number))
                {
                    cacheLevel = BlackListProvider.MergedLevel(((DucthBlackListEntry)m_Entries[number]).Level, level);
                    m_Entries.Remove(number);
                }
                m_Entries.Add(number, new DucthBlackListEntry(cacheLevel, categories));
            }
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
                // All three branches first UPDATE by TEL and INSERT only when no row matched. On
                // insert, ADDEDDATE and MODIFIEDDATE both take addedDate; on update, only
                // MODIFIEDDATE changes. Levels 2 and 1 each combine with the other or with 3 into
                // 3, while any other level overwrites the stored one.
                if (level == 2)
                {
                    cmd.CommandText = "UPDATE BlackList SET LEVEL=case when level=1 or level=3 then 3 else 2 end,CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@ADDEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@ADDEDDATE,@SOURCE,@CONTACTID);";
                    cmd.Parameters.AddWithValue("@TEL", number);
                    cmd.Parameters.AddWithValue("@LEVEL", level);
                    // Null categories are stored as an empty string. When reloaded, an empty
                    // string gives an entry with no category mask.
                    cmd.Parameters.AddWithValue("@CATEGORIES", categories ?? "");
                    // A null addedDate is written as SQL NULL, both on insert and as MODIFIEDDATE
                    // on update.
                    cmd.Parameters.AddWithValue("@ADDEDDATE", (object)addedDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@SOURCE", source);
                    if(contactId != null)
                        cmd.Parameters.AddWithValue("@CONTACTID", contactId); 
                    else
                        cmd.Parameters.AddWithValue("@CONTACTID", DBNull.Value); 

                    if (description != null)
                        cmd.Parameters.AddWithValue("@COMMENT", description);
                    else
                        cmd.Parameters.AddWithValue("@COMMENT", DBNull.Value);
                }
                else if (level == 1)
                {
                    cmd.CommandText = "UPDATE BlackList SET LEVEL=case when level=2 or level=3 then 3 else 1 end, CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@ADDEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@ADDEDDATE,@SOURCE,@CONTACTID);";
                    cmd.Parameters.AddWithValue("@TEL", number);
                    cmd.Parameters.AddWithValue("@LEVEL", level);
                    cmd.Parameters.AddWithValue("@CATEGORIES", categories ?? "");
                    cmd.Parameters.AddWithValue("@ADDEDDATE", (object)addedDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@SOURCE", source);
                    if (contactId != null)
                        cmd.Parameters.AddWithValue("@CONTACTID", contactId);
                    else
                        cmd.Parameters.AddWithValue("@CONTACTID", DBNull.Value); 

                    if (description != null)
                        cmd.Parameters.AddWithValue("@COMMENT", description);
                    else
                        cmd.Parameters.AddWithValue("@COMMENT", DBNull.Value);
                }
                else
                {
                    cmd.CommandText = "UPDATE BlackList SET LEVEL=@LEVEL,CATEGORIES=@CATEGORIES,COMMENT=@COMMENT,MODIFIEDDATE=@ADDEDDATE,SOURCE=@SOURCE,CONTACTID=@CONTACTID WHERE TEL=@TEL; IF @@ROWCOUNT=0 INSERT INTO BlackList(TEL,LEVEL,CATEGORIES,COMMENT,ADDEDDATE,MODIFIEDDATE,SOURCE,CONTACTID) VALUES (@TEL,@LEVEL,@CATEGORIES,@COMMENT,@ADDEDDATE,@ADDEDDATE,@SOURCE,@CONTACTID);";
                    cmd.Parameters.AddWithValue("@TEL", number);
                    cmd.Parameters.AddWithValue("@LEVEL", level);
                    cmd.Parameters.AddWithValue("@CATEGORIES", categories ?? "");
                    cmd.Parameters.AddWithValue("@ADDEDDATE", (object)addedDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@SOURCE", source);
                    if (contactId != null)
                        cmd.Parameters.AddWithValue("@CONTACTID", contactId);
                    else
                        cmd.Parameters.AddWithValue("@CONTACTID", DBNull.Value); 

                    if (description != null)
                        cmd.Parameters.AddWithValue("@COMMENT", description);
                    else
                        cmd.Parameters.AddWithValue("@COMMENT", DBNull.Value);
                }
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Log(e.ToString());
                return;
            }
            finally
            {
                conn.Close();
            }
        }

        #endregion

        /// <summary>
        /// Carries every diagnostic message, including logged exceptions. Log drops the text when
        /// nothing is subscribed.
        /// </summary>
        public event EventHandler<string> Trace;

        void Log(string strText)
        {
            if (Trace != null)
                Trace(this, strText);
        }

        /// <summary>
        /// Holds a cached level, which a reload may negate as a mark, and an optional category mask
        /// that CheckNumber uses for exemptions.
        /// </summary>
        internal class DucthBlackListEntry
        {
            public DucthBlackListEntry(int level, string allowedCategories)
            {
                Level = level;
                if (!string.IsNullOrEmpty(allowedCategories))
                {
                    // Bit i is set when character i is not '0', so "0101" sets bits 1 and 3. A
                    // null or empty string leaves AllowedCategories null, and then no category
                    // exempts the number.
                    AllowedCategories = new System.Collections.BitArray(allowedCategories.Length);
                    for (int i = 0; i < allowedCategories.Length; i++)
                        AllowedCategories.Set(i, allowedCategories[i] != '0');
                }
            }

            public System.Collections.BitArray AllowedCategories;
            public int Level;
        }
    }
}
