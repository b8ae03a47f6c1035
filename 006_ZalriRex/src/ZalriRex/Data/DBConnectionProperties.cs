using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Web;

namespace ZalriRex.Data
{
    /// <summary>
    /// Design keys are filled by the string and copy constructors; the public Load only adds an
    /// Initial Catalog to them once they already hold entries. Each Design member falls back to the
    /// runtime keys while the design keys are empty.
    /// </summary>
    public class DBConnectionProperties
    {

        private List<string> m_ReplacementList;
        public DBConnectionProperties()
        {
            ReplacementList = new System.Collections.Generic.List<string>();
        }
        /// <summary>
        /// Example: "Data Source=s;Initial Catalog=d&lt;||&gt;Initial Catalog=r&lt;||&gt;a;b" gives
        /// design keys {Data Source=s, Initial Catalog=d}, runtime keys {Data Source=s, Initial
        /// Catalog=r} and replacements [a, b]. A null or empty string leaves everything empty.
        /// </summary>
        public DBConnectionProperties(string connectionString) : this()
        {

            if (string.IsNullOrEmpty(connectionString)) return;

            var ar = connectionString.Split(new string[] { "<||>" }, 3, StringSplitOptions.None);
            // Both dictionaries take the first part, so the runtime keys start as a copy of it
            // that the second part then overrides; a key found only in the first part stays in the
            // runtime keys too.
            Load(m_DesignConnectionKeys, ar[0], false);
            Load(m_ConnectionKeys, ar[0], false);

            if (ar.Length > 1)
            {
               // Only the runtime keys take this part; the design keys keep the first part's
               // values, including their Initial Catalog.
               Load(m_ConnectionKeys, ar[1], false);
            }

            if (ar.Length > 2)
            {
                // Empty entries are dropped, so "a;;b" yields [a, b], and b takes placeholder {1}.
                ReplacementList.AddRange(ar[2].Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// Entries are copied into this instance's own dictionaries and list, so later Load calls
        /// on either object do not affect the other. The transacted-connection cache is not copied,
        /// so the copy starts with none.
        /// </summary>
        public DBConnectionProperties(DBConnectionProperties src) : this()
        {
            for (int i = 0; i < src.m_ConnectionKeys.Count; i++)
                m_ConnectionKeys.Add(src.m_ConnectionKeys.Keys.ElementAt(i), src.m_ConnectionKeys.Values.ElementAt(i));

            for (int i = 0; i < src.m_DesignConnectionKeys.Count; i++)
                m_DesignConnectionKeys.Add(src.m_DesignConnectionKeys.Keys.ElementAt(i), src.m_DesignConnectionKeys.Values.ElementAt(i));

            foreach (var e in src.ReplacementList)
                this.ReplacementList.Add(e);
        }
        /// <summary>
        /// Applies "key=value;..." entries over the existing ones. A later entry replaces an
        /// earlier value, and an entry with no "=" removes that key: loading "A=1;B=2" and then
        /// "B;C=3" leaves {A=1, C=3}. Only the first "=" splits, so "Password=a=b" keeps "a=b" as
        /// the value. Keys match exactly as written, with no trimming or case folding; only the
        /// Initial Catalog filter ignores case.
        /// </summary>
        static void Load(Dictionary<string, string> connectionKeys, string connectionString, bool onlyInitialCatalog)
        {
            if (string.IsNullOrEmpty(connectionString)) return;


            foreach (var e in connectionString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = e.Split(new string[] { "=" }, 2, StringSplitOptions.None);
                if (onlyInitialCatalog && !kv[0].Equals("Initial Catalog", StringComparison.InvariantCultureIgnoreCase)) continue;
                if (kv.Length < 2)
                {
                    if (connectionKeys.ContainsKey(kv[0])) connectionKeys.Remove(kv[0]);
                    continue;
                }
                if (connectionKeys.ContainsKey(kv[0])) connectionKeys[kv[0]] = kv[1];
                else connectionKeys.Add(kv[0], kv[1]);
            }

        }
        /// <summary>
        /// Merges the string into the runtime keys. When design keys exist, they take only the
        /// Initial Catalog entry from the same string, so the design side follows a database switch
        /// but keeps its own server and credentials.
        /// </summary>
        public void Load(string connectionString)
        {
            Load(m_ConnectionKeys, connectionString, false);
            if (m_DesignConnectionKeys.Count > 0) Load(m_DesignConnectionKeys, connectionString, true);

        }

        public List<string> ReplacementList
        {
            get { return m_ReplacementList; }
            private set { m_ReplacementList = value; }
        }

        /// <summary>
        /// Placeholders {0}..{n-1} take the replacement entries, and {n} takes the element id, or
        /// an empty string when it is null. Example: replacements [srv, db], id "7" and template
        /// "{0}/{2}" give "srv/7". Union drops duplicate values, so with replacements [x, y] and id
        /// "y" the arguments are only [x, y], and {2} raises FormatException.
        /// </summary>
        public string Format(string template, string elementId = null)
        {
            return string.Format(template, ReplacementList.Union(new string[] { elementId ?? "" }).ToArray());
        }

        /// <summary>
        /// The result is whatever TryOpen reports for a fresh runtime connection; the using block
        /// disposes that connection either way.
        /// </summary>
        public bool VerifyConnection(int timeout = -1, string elementId = null, bool? asynchronousProcessing = null)
        {
            using (var c = CreateConnection(elementId, asynchronousProcessing))
            {
                return c.TryOpen(timeout);
            }
        }

        /// <summary>
        /// Joins the values of every Initial Catalog key, matched ignoring case, with ";" and uses
        /// the result as the format template. A catalog such as "App_{2}" is therefore expanded
        /// from the replacements and the element id. A null element id here becomes a null
        /// argument, which string.Format renders as empty.
        /// </summary>
        static string GetInitialCatalog(Dictionary<string, string> connectionKeys, List<string> replacementList, string elementId = null)
        {
            return string.Format(string.Join(";", connectionKeys.Where(a => a.Key.Equals("Initial Catalog", StringComparison.CurrentCultureIgnoreCase)).Select(a => a.Value)), replacementList.Union(new string[] { elementId }).ToArray());
        }
        /// <summary>
        /// The whole joined string serves as the format template, so any '{' or '}' inside a key
        /// value is read as a placeholder.
        /// </summary>
        static string GetConnectionStringNoInitialCatalog(Dictionary<string, string> connectionKeys, List<string> replacementList, string elementId)
        {
            return string.Format(string.Join(";", connectionKeys.Where(a => !a.Key.Equals("Initial Catalog", StringComparison.CurrentCultureIgnoreCase)).Select(a => a.Key + "=" + a.Value)), replacementList.Union(new string[] { elementId??"" }).ToArray());
        }

        /// <summary>
        /// When asynchronousProcessing is set, ";Asynchronous Processing=True" or "=False" is
        /// appended unless the formatted string already contains that exact, case-sensitive text.
        /// Example: keys {Data Source=s} with true give "Data Source=s;Asynchronous
        /// Processing=True".
        /// </summary>
        static string GetConnectionString(Dictionary<string, string> connectionKeys, List<string> replacementList, string elementId, bool? asynchronousProcessing)

        {
            if (asynchronousProcessing == null)
                return string.Format(string.Join(";", connectionKeys.Select(a => a.Key + "=" + a.Value)), replacementList.Union(new string[] { elementId??"" }).ToArray());
            else
            {
                string r = string.Format(string.Join(";", connectionKeys.Select(a => a.Key + "=" + a.Value)), replacementList.Union(new string[] { elementId??"" }).ToArray());

                if(!r.Contains("Asynchronous Processing="))
                    r = r + ";Asynchronous Processing=" + asynchronousProcessing.ToString();

                return r;
            }
        }

        static SqlConnection CreateConnection(Dictionary<string, string> connectionKeys, List<string> replacementList, string elementId, bool? asynchronousProcessing)
        {
            return new SqlConnection(GetConnectionString(connectionKeys, replacementList, elementId, asynchronousProcessing));
        }
        static SqlConnection CreateConnectionNoInitialCatalog(Dictionary<string, string> connectionKeys, List<string> replacementList, string elementId)
        {
            return new SqlConnection(GetConnectionStringNoInitialCatalog(connectionKeys, replacementList, elementId));
        }

        /// <summary>
        /// The public members from here on read the runtime keys; their Design counterparts read
        /// the design keys when any exist.
        /// </summary>
        public string GetInitialCatalog(string elementId = null)
        {
            return GetInitialCatalog(m_ConnectionKeys, ReplacementList, elementId);
        }
        public string GetConnectionStringNoInitialCatalog(string elementId = null)
        {
            return GetConnectionStringNoInitialCatalog(m_ConnectionKeys, ReplacementList, elementId);
        }
        public string GetConnectionString(string elementId = null, bool? asynchronousProcessing = null)
        {
            return GetConnectionString(m_ConnectionKeys, ReplacementList, elementId, asynchronousProcessing);
        }

        /// <summary>
        /// The connection is returned unopened, and the caller owns and disposes it.
        /// </summary>
        public SqlConnection CreateConnection(string elementId = null, bool? asynchronousProcessing = null)
        {
            return CreateConnection(m_ConnectionKeys, ReplacementList, elementId, asynchronousProcessing);
        }
        public SqlConnection CreateConnectionNoInitialCatalog(string elementId = null)
        {
            return CreateConnectionNoInitialCatalog(m_ConnectionKeys, ReplacementList, elementId);
        }

        Dictionary<string, string> m_ConnectionKeys = new Dictionary<string, string>();
        Dictionary<string, string> m_DesignConnectionKeys = new Dictionary<string, string>();

        /// <summary>
        /// Each Design member chooses between the design and runtime keys on every call, by whether
        /// the design dictionary currently has any entry.
        /// </summary>
        public string GetDesignInitialCatalog(string elementId = null)
        {
            if (m_DesignConnectionKeys.Count > 0)
                return GetInitialCatalog(m_DesignConnectionKeys, ReplacementList, elementId);
            else
                return GetInitialCatalog(m_ConnectionKeys, ReplacementList, elementId);
        }
        public string GetDesignConnectionStringNoInitialCatalog(string elementId = null)
        {
            if (m_DesignConnectionKeys.Count > 0)
                return GetConnectionStringNoInitialCatalog(m_DesignConnectionKeys, ReplacementList, elementId);
            else
                return GetConnectionStringNoInitialCatalog(m_ConnectionKeys, ReplacementList, elementId);
        }
        public string GetDesignConnectionString(string elementId = null, bool? asynchronousProcessing = null)
        {
            if (m_DesignConnectionKeys.Count > 0)
                return GetConnectionString(m_DesignConnectionKeys, ReplacementList, elementId, asynchronousProcessing);
            else
                return GetConnectionString(m_ConnectionKeys, ReplacementList, elementId, asynchronousProcessing);
        }

        public SqlConnection CreateDesignConnection(string elementId = null, bool? asynchronousProcessing = null)
        {
            if (m_DesignConnectionKeys.Count > 0)
                return CreateConnection(m_DesignConnectionKeys, ReplacementList, elementId, asynchronousProcessing);
            else
                return CreateConnection(m_ConnectionKeys, ReplacementList,elementId, asynchronousProcessing);
        }
        public SqlConnection CreateDesignConnectionNoInitialCatalog(string elementId = null)
        {
            if (m_DesignConnectionKeys.Count > 0)
                return CreateConnectionNoInitialCatalog(m_DesignConnectionKeys, ReplacementList, elementId);
            else
                return CreateConnectionNoInitialCatalog(m_ConnectionKeys, ReplacementList, elementId);
        }
        /// <summary>
        /// Open transacted design connections, keyed by the design connection string without
        /// Initial Catalog and with a null element id. Catalogs on the same server and credentials
        /// therefore share one connection and one transaction.
        /// </summary>
        Dictionary<string, TransactedConnection> m_TransactedDesignConnectionsNoInitialCatalog = new Dictionary<string, TransactedConnection>();

        /// <summary>
        /// Reuses the cached transacted connection for this design server or creates one. Either
        /// way it switches the connection to the design Initial Catalog, because the connection is
        /// opened without a catalog and may have been moved to another database since.
        /// </summary>
        public TransactedConnection GetTransactedOpenedDesignConnection()
        {
            var cn = GetDesignConnectionStringNoInitialCatalog();
            TransactedConnection t;
            if (m_TransactedDesignConnectionsNoInitialCatalog.TryGetValue(cn, out t))
            {
                t.Connection.ChangeDatabase(GetDesignInitialCatalog());
                return t;
            }

            // The TransactedConnection constructor opens the connection and begins the transaction
            // before anything is cached, so if it throws no entry is added.
            t = new TransactedConnection(CreateDesignConnectionNoInitialCatalog());
            m_TransactedDesignConnectionsNoInitialCatalog.Add(cn, t);
            t.Connection.ChangeDatabase(GetDesignInitialCatalog());
            return t;
        }

        /// <summary>
        /// Same cache, but the connection stays on whatever database it currently uses.
        /// </summary>
        public TransactedConnection GetTransactedOpenedDesignConnectionNoInitialCatalog()
        {
            var cn = GetDesignConnectionStringNoInitialCatalog();
            TransactedConnection t;
            if (m_TransactedDesignConnectionsNoInitialCatalog.TryGetValue(cn, out t)) return t;

            t = new TransactedConnection(CreateDesignConnectionNoInitialCatalog());
            m_TransactedDesignConnectionsNoInitialCatalog.Add(cn, t);
            return t;
        }
        /// <summary>
        /// Returns the transaction's hash code as a nonzero marker when a transaction existed, else
        /// 0. The entry is removed, so the next Get call starts a new transaction; a failed commit
        /// throws and leaves the entry to RollbackTransactedOpenedDesignConnection.
        /// </summary>
        public int CommitTransactedOpenedDesignConnection()
        {
            int r = 0;

            var cn = GetDesignConnectionStringNoInitialCatalog();
            TransactedConnection t;
            if (m_TransactedDesignConnectionsNoInitialCatalog.TryGetValue(cn, out t))
            {
                // A cached null entry is simply removed and reports 0.
                if (t != null)
                    r = t.Commit();

                // TransactedConnection.Commit has already closed and disposed the connection, so
                // the entry could not be reused.
                m_TransactedDesignConnectionsNoInitialCatalog.Remove(cn);
            }
            return r;

        }

        /// <summary>
        /// Returns a number different than 0 if someting was rolled back
        /// </summary>
        /// <returns></returns>
        public int RollbackTransactedOpenedDesignConnection()
        {
            int r = 0;
            var cn = GetDesignConnectionStringNoInitialCatalog();
            TransactedConnection t;
            if (m_TransactedDesignConnectionsNoInitialCatalog.TryGetValue(cn, out t))
            {
                if (t != null)
                {
                    // Rollback closes and disposes the transacted connection before any drop runs,
                    // so the drops use a separate new design connection without Initial Catalog.
                    // Rollback errors are only traced inside Rollback and do not stop the drops.
                    r = t.Rollback();
                    if (t.m_TransactedDatabasesToDrop.Count > 0)
                    {
                        using (var c = CreateDesignConnectionNoInitialCatalog())
                        {
                            c.Open();
                            foreach (var dr in t.m_TransactedDatabasesToDrop)
                            {
                                using (var d = c.CreateCommand())
                                {
                                    try
                                    {
                                        // Each name is bracket-quoted with "]" doubled, e.g. "a]b"
                                        // becomes [a]]b]. SINGLE_USER WITH ROLLBACK IMMEDIATE
                                        // disconnects other sessions so the DROP is not blocked. A
                                        // failing drop is ignored and the loop moves to the next
                                        // name.
                                        d.CommandText = string.Format("ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;drop database [{0}];", (dr ?? "").Replace("]", "]]"));
                                        d.ExecuteNonQuery();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            // The list is emptied once the drops have been attempted.
                            t.m_TransactedDatabasesToDrop = new List<string>();
                        }
                    }
                }

                m_TransactedDesignConnectionsNoInitialCatalog.Remove(cn);
            }

            return r;
        }

        /// <summary>
        /// Writes the "&lt;||&gt;"-separated form that the string constructor reads. Reparsing does
        /// not always give the same dictionaries: with design {A=1, B=2} and runtime {A=3}, the
        /// reparsed runtime keys are {A=3, B=2}.
        /// </summary>
        public override string ToString()
        {
            return string.Join(";", m_DesignConnectionKeys.Select(a => a.Key + "=" + a.Value)) +
            "<||>" +
            string.Join(";", m_ConnectionKeys.Select(a => a.Key + "=" + a.Value)) +
            "<||>" +
            string.Join(";", ReplacementList);
        }
        /// <summary>
        /// Uses the same layout as ToString, but reparsing the result would give "*****" as the
        /// password.
        /// </summary>
        public string ToProtectedString()
        {
            // Keys spelled "Password" or its alias "Pwd" are masked, case-insensitively.
            return string.Join(";", m_DesignConnectionKeys.Select(a => a.Key + "=" + (IsPasswordKey(a.Key) ? "*****" : a.Value))) +
            "<||>" +
            string.Join(";", m_ConnectionKeys.Select(a => a.Key + "=" + (IsPasswordKey(a.Key) ? "*****" : a.Value))) +
            "<||>" +
            string.Join(";", ReplacementList);
        }

        /// <summary>
        /// The key is trimmed first, so " pwd " also counts as a password key.
        /// </summary>
        private static bool IsPasswordKey(string key)
        {
            var k = (key ?? "").Trim();
            return k.Equals("Password", StringComparison.InvariantCultureIgnoreCase) || k.Equals("Pwd", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Verify if rudimentary checks are satisfied
        /// </summary>
        public bool SeemsValid
        {
            // True once any runtime key exists; the design keys and the key values are not
            // checked.
            get
            {
                return m_ConnectionKeys.Count > 0;
            }
        }
    }

    /// <summary>
    /// Wraps one connection and one ReadUncommitted transaction from construction until Commit or
    /// Rollback. Both of those close and dispose the connection, so an instance is used once.
    /// </summary>
    public class TransactedConnection
    {
        SqlTransaction m_Transaction;
        SqlConnection m_Connection;
        /// <summary>
        /// Filled by DropDatabaseOnRollback, then read and emptied by
        /// DBConnectionProperties.RollbackTransactedOpenedDesignConnection; Commit leaves it
        /// untouched.
        /// </summary>
        internal List<string> m_TransactedDatabasesToDrop = new List<string>();

        /// <summary>
        /// Accepts an open or closed connection and opens it if needed. ReadUncommitted lets
        /// commands in this transaction read rows that other sessions have not yet committed.
        /// </summary>
        public TransactedConnection(SqlConnection openedConnection)
        {
            m_Connection = openedConnection;
            if (m_Connection.State != System.Data.ConnectionState.Open) m_Connection.Open();
            m_Transaction = m_Connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
        }
        public SqlConnection Connection
        {
            get { return m_Connection; }
        }
        public SqlTransaction Transaction
        {
            get { return m_Transaction; }
        }
        /// <summary>
        /// SqlCommand needs its Transaction set to the connection's pending transaction before it
        /// can execute, so commands should come from here rather than from
        /// Connection.CreateCommand.
        /// </summary>
        public SqlCommand CreateCommand()
        {
            var cm = m_Connection.CreateCommand();
            cm.Transaction = m_Transaction;
            return cm;
        }
        /// <summary>
        /// Returns the transaction's hash code as a marker, or 0 when there is no transaction. A
        /// commit error is rethrown before the close, so the connection stays open for Rollback.
        /// Close errors are ignored, and Dispose still runs.
        /// </summary>
        public int Commit()
        {
            int r = 0;

            if (m_Transaction != null)
            {
                r = m_Transaction.GetHashCode();
                try
                {
                    m_Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Commit errors are traced and rethrown, so the caller does not take the data
                    // as committed; its rollback then closes and disposes the connection.
                    Trace.WriteLine(ex.ToString(), "DBConnectionProperties");
                    throw;
                }
            }
            if (m_Connection != null)
            {
                try
                {
                    m_Connection.Close();
                }
                catch
                {
                }
                m_Connection.Dispose();
            }
            return r;
        }

        /// <summary>
        /// Unlike Commit, a rollback error is only traced, so the connection is still closed and
        /// disposed and the marker is still returned.
        /// </summary>
        public int Rollback()
        {
            int r= 0;
            if (m_Transaction != null)
            {
                r=m_Transaction.GetHashCode();
                try
                {
                    m_Transaction.Rollback();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString(), "DBConnectionProperties");
                }
            }
            if (m_Connection != null)
            {
                try
                {
                    m_Connection.Close();
                }
                catch
                {
                }
                m_Connection.Dispose();
            }
            return r;
        }

        public void MonitorConnection()
        {
            m_Connection.MonitorConnection();
        }
        /// <summary>
        /// Only records the name. The database is dropped by
        /// DBConnectionProperties.RollbackTransactedOpenedDesignConnection, not by Rollback here,
        /// and nothing is dropped on commit.
        /// </summary>
        public void DropDatabaseOnRollback(string name)
        {
            m_TransactedDatabasesToDrop.Add(name);
        }
    }


    /// <summary>
    /// All properties are read-only and are set by ParseUserCredential through the private fields.
    /// A directly constructed instance keeps null strings, role None and AutoCreate All.
    /// </summary>
    [Serializable]
    public class UserCredential
    {
        public String Key
        {
            get
            {
                return m_Key;
            }
        }
        public String User
        {
            get
            {
                return m_User;
            }
        }
        public String Password
        {
            get
            {
                return m_Password;
            }
        }
        public String Domain
        {
            get
            {
                return m_Domain;
            }
        }


        public bool DomainIsMachine
        {
            get
            {
                return m_DomainIsMachine;
            }
        }
        public bool IsWindowsUser
        {
            get
            {
                return m_IsWindowsUser;
            }
        }
        /// <summary>
        /// Runs a WMI query against ROOT\CIMV2 on the machine named by Domain and fetches every
        /// Win32_UserAccount. It looks for one that is enabled, not locked out, has SID type 1 (a
        /// user account) and matches name and domain ignoring case. Any error, such as an
        /// unreachable host or denied access, yields false, so false does not prove the account is
        /// missing. Each read repeats the query.
        /// </summary>
        public bool IsExistingWindowsUser
        {
            get
            {
                if (!IsWindowsUser) return false;

                try
                {
                    ConnectionOptions o = new ConnectionOptions();
                    ManagementScope s = new ManagementScope(string.Format(@"\\{0}\{1}", Domain, "ROOT\\CIMV2"), o);
                    ObjectQuery q = new ObjectQuery("Select * from Win32_UserAccount");
                    ManagementObjectSearcher v = new ManagementObjectSearcher(s, q);
                    var r = v.Get();

                    return (from ManagementObject u in r
                            where (((bool)u["Disabled"]==false) && ((bool)u["Lockout"]==false) && int.Parse(u["SIDType"].ToString()) == 1 && string.Equals(u["Name"] as String, User, StringComparison.InvariantCultureIgnoreCase) && string.Equals(u["Domain"] as String, Domain, StringComparison.InvariantCultureIgnoreCase))
                            select u).FirstOrDefault()!=null;
                 }
                catch { }
                return false;

            }
        }

        private DbRole m_Role = DbRole.None;
        public DbRole Roles
        {
            get
            {
                return m_Role;
            }
        }
        private AutoCreateLevel m_AutoCreate = AutoCreateLevel.All;
        public AutoCreateLevel AutoCreate
        {
            get { return m_AutoCreate; }
        }

        /// <summary>
        /// Creates the account in the machine or domain store named by Domain only when
        /// IsExistingWindowsUser is false. Because that check also returns false on query errors,
        /// creation can be tried for an existing account; any exception from Save then yields
        /// false. Access denial is swallowed silently, and other errors are traced.
        /// </summary>
        public bool CreateWindowUser()
        {
            if (IsWindowsUser && !IsExistingWindowsUser)
            {
                try
                {
                    using (var c = new System.DirectoryServices.AccountManagement.PrincipalContext(
                        DomainIsMachine ? System.DirectoryServices.AccountManagement.ContextType.Machine : System.DirectoryServices.AccountManagement.ContextType.Domain,
                            Domain))
                    {
                        var u = new System.DirectoryServices.AccountManagement.UserPrincipal(c);
                        u.Name = User;
                        u.SetPassword(Password);
                        u.Save();
                    }
                    return true;
                }
                catch (UnauthorizedAccessException)
                {

                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString(), "UserCredential");
                }
            }
            return false;
        }
        /// <summary>
        /// The text is URL-decoded first, so "%3A" becomes a ':' separator and '+' becomes a space.
        /// Examples: "sa:p:w" gives SQL user sa with password "p:w"; "CORP\bob:x" gives Windows
        /// user bob in domain CORP; "\bob" gives local Windows user bob with an empty password. The
        /// result is null when the user is empty or still holds ':' or '\', as with "\CORP\bob:x"
        /// or "a\b\c".
        /// </summary>
        public static UserCredential ParseUserCredential(String str)
        {
            var r = new UserCredential();
            var sps = HttpUtility.UrlDecode(str);
            String[] pr;
            if (sps.StartsWith("\\"))
            {
                sps = sps.Substring(1); // Remove initial backslash
                r.m_IsWindowsUser = true;
                pr = sps.Split(new char[] { ':' }, 2);
                r.m_User = pr[0];
                if (pr.Length == 2)
                    r.m_Password = pr[1];
                else
                    r.m_Password = string.Empty;

                // Attempt to resolver hostname
                r.m_Domain = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().HostName;
                // The local host name serves as the domain, so CreateWindowUser uses the machine
                // store and IsExistingWindowsUser queries this computer.
                r.m_DomainIsMachine = true;
            }
            else
            {


                pr = sps.Split(new char[] { ':' }, 2);
                if (pr.Length == 2)
                    r.m_Password = pr[1];
                else
                    r.m_Password = string.Empty;

                var us = pr[0].Split(new char[] { '\\' }, 2);
                if (us.Length == 2)
                {
                    r.m_Domain = us[0];
                    // The comparison with this computer's host name ignores case, so "HOST\bob"
                    // parsed on HOST targets the local account store.
                    r.m_DomainIsMachine = string.Equals(r.Domain, System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().HostName, StringComparison.InvariantCultureIgnoreCase);
                    r.m_User = us[1];
                    r.m_IsWindowsUser = true;
                }
                else
                {
                    r.m_User = us[0];
                    // For a SQL login, Domain stays null and the Windows checks report false.
                    r.m_IsWindowsUser = false;
                }
            }

            if (string.IsNullOrEmpty(r.m_User) || r.m_User.Contains(":") || r.m_User.Contains("\\") || (r.m_Domain!=null && (r.m_Domain.Contains(":") || r.m_Domain.Contains("\\")))) return null;
            return r;
        }


        public static UserCredential ParseUserCredential(String str, DbRole roles, AutoCreateLevel autoCreate)
        {
            return ParseUserCredential(null, str, roles, autoCreate);

        }
        /// <summary>
        /// Adds the key, roles and auto-create level to a parsed credential. A null parse result is
        /// passed through as null.
        /// </summary>
        public static UserCredential ParseUserCredential(String strKey, String str, DbRole roles, AutoCreateLevel autoCreate)
        {
            var r = ParseUserCredential(str);
            if (r == null) return null;
            r.m_Key = strKey;
            r.m_AutoCreate = autoCreate;
            r.m_Role = roles;
            return r;
        }

        private string m_Key;
        private string m_User;
        private string m_Password;
        private string m_Domain;
        private bool m_DomainIsMachine;
        private bool m_IsWindowsUser;
    }

}
