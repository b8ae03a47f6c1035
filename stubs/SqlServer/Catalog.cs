// Databases, logins and the per-database catalog of the SQL Server stand-in (see Program.cs).
// Each database is one SQLite file in the data folder; master.sqlite also lists the databases and
// logins. Every database file holds the catalog tables (__objects, __columns, __indexes,
// __extprops, __principals ...) and, as SQLite views over them, the system views the project
// queries (sysobjects, syscolumns, syscomments, sysindexes, sys.objects, INFORMATION_SCHEMA ...).
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class DbInfo { public string Name; public int Id; public string File; public string Created; public int Recovery = 3; public int State; }
sealed class LoginInfo { public string Name; public string Type; public string Password; public string DefaultDb; public int Id; public string Created; }

sealed class Server
{
    public readonly string DataDir;
    public readonly string SaPassword;
    readonly object m_Lock = new();
    readonly Dictionary<string, DbInfo> m_Dbs = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, LoginInfo> m_Logins = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> m_Ready = new();
    readonly SqliteConnection m_Master;
    int m_NextSpid = 51;

    public Server(string dataDir, string saPassword)
    {
        DataDir = Path.GetFullPath(dataDir);
        SaPassword = saPassword;
        Directory.CreateDirectory(DataDir);
        var masterFile = Path.Combine(DataDir, "master.sqlite");
        m_Master = Open(masterFile);
        Exec(m_Master, "CREATE TABLE IF NOT EXISTS __databases(name TEXT COLLATE NOCASE PRIMARY KEY, id INTEGER, file TEXT, created TEXT);" +
                       "CREATE TABLE IF NOT EXISTS __logins(name TEXT COLLATE NOCASE PRIMARY KEY, type TEXT, password TEXT, default_db TEXT, id INTEGER, created TEXT);" +
                       "CREATE TABLE IF NOT EXISTS __dbstate(name TEXT COLLATE NOCASE PRIMARY KEY, recovery INTEGER, state INTEGER);");
        string now = DateTime.Now.ToString(Values.DateFormat, CultureInfo.InvariantCulture);
        m_Dbs["master"] = new DbInfo { Name = "master", Id = 1, File = masterFile, Created = now };
        foreach (var (n, id) in new[] { ("tempdb", 2), ("model", 3), ("msdb", 4) })
            m_Dbs[n] = new DbInfo { Name = n, Id = id, File = Path.Combine(DataDir, n + ".sqlite"), Created = now };
        using (var cmd = m_Master.CreateCommand())
        {
            cmd.CommandText = "SELECT name, id, file, created FROM __databases";
            using var r = cmd.ExecuteReader();
            while (r.Read()) m_Dbs[r.GetString(0)] = new DbInfo { Name = r.GetString(0), Id = r.GetInt32(1), File = Path.Combine(DataDir, r.GetString(2)), Created = r.GetString(3) };
        }
        using (var cmd = m_Master.CreateCommand())
        {
            cmd.CommandText = "SELECT name, recovery, state FROM __dbstate";
            using var r = cmd.ExecuteReader();
            while (r.Read()) if (m_Dbs.TryGetValue(r.GetString(0), out var d)) { d.Recovery = r.GetInt32(1); d.State = r.GetInt32(2); }
        }
        using (var cmd = m_Master.CreateCommand())
        {
            cmd.CommandText = "SELECT name, type, password, default_db, id, created FROM __logins";
            using var r = cmd.ExecuteReader();
            while (r.Read()) m_Logins[r.GetString(0)] = new LoginInfo { Name = r.GetString(0), Type = r.GetString(1), Password = r.IsDBNull(2) ? null : r.GetString(2), DefaultDb = r.IsDBNull(3) ? null : r.GetString(3), Id = r.GetInt32(4), Created = r.GetString(5) };
        }
        m_Logins["sa"] = new LoginInfo { Name = "sa", Type = "S", Password = saPassword, DefaultDb = "master", Id = 1, Created = now };
    }

    public int NextSpid() { lock (m_Lock) return m_NextSpid++; }

    public static SqliteConnection Open(string file)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
        c.Open();
        Exec(c, "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000; PRAGMA trusted_schema=ON;");
        return c;
    }

    public static void Exec(SqliteConnection c, string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    public DbInfo FindDb(string name) { lock (m_Lock) return name != null && m_Dbs.TryGetValue(name.Trim(), out var d) ? d : null; }
    public DbInfo FindDb(int id) { lock (m_Lock) return m_Dbs.Values.FirstOrDefault(d => d.Id == id); }
    public List<DbInfo> Databases() { lock (m_Lock) return m_Dbs.Values.OrderBy(d => d.Id).ToList(); }
    public List<LoginInfo> Logins() { lock (m_Lock) return m_Logins.Values.OrderBy(l => l.Id).ToList(); }

    public void CreateDatabase(string name)
    {
        lock (m_Lock)
        {
            if (m_Dbs.ContainsKey(name)) throw new SqlException(1801, "Database '" + name + "' already exists. Choose a different database name.");
            int id = Math.Max(4, m_Dbs.Values.Max(d => d.Id)) + 1;
            string safe = new string(name.Select(ch => char.IsLetterOrDigit(ch) ? ch : '_').ToArray());
            string file = id + "_" + safe + ".sqlite";
            var info = new DbInfo { Name = name, Id = id, File = Path.Combine(DataDir, file), Created = DateTime.Now.ToString(Values.DateFormat, CultureInfo.InvariantCulture) };
            foreach (var ext in new[] { "", "-wal", "-shm" }) File.Delete(info.File + ext);
            using (var cmd = m_Master.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO __databases(name, id, file, created) VALUES ($n, $i, $f, $c)";
                cmd.Parameters.AddWithValue("$n", name); cmd.Parameters.AddWithValue("$i", id);
                cmd.Parameters.AddWithValue("$f", file); cmd.Parameters.AddWithValue("$c", info.Created);
                cmd.ExecuteNonQuery();
            }
            m_Dbs[name] = info;
        }
    }

    public void DropDatabase(string name)
    {
        lock (m_Lock)
        {
            if (!m_Dbs.TryGetValue(name, out var d)) throw new SqlException(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
            if (d.Id <= 4) throw new SqlException(3708, "Cannot drop the database '" + name + "' because it is a system database.");
            using (var cmd = m_Master.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM __databases WHERE name = $n";
                cmd.Parameters.AddWithValue("$n", name);
                cmd.ExecuteNonQuery();
            }
            m_Dbs.Remove(name);
            SetDbState(name, null, null);
            m_Ready.Remove(d.File);
            foreach (var ext in new[] { "", "-wal", "-shm" }) try { File.Delete(d.File + ext); } catch (IOException) { }
        }
    }

    /// <summary>Keeps a database's recovery model (1 FULL, 2 BULK_LOGGED, 3 SIMPLE) and state (0 ONLINE, 1 RESTORING).</summary>
    public void SetDbState(string name, int? recovery, int? state)
    {
        lock (m_Lock)
        {
            using var cmd = m_Master.CreateCommand();
            if (!m_Dbs.TryGetValue(name, out var d)) cmd.CommandText = "DELETE FROM __dbstate WHERE name = $n";
            else
            {
                d.Recovery = recovery ?? d.Recovery;
                d.State = state ?? d.State;
                cmd.CommandText = "INSERT OR REPLACE INTO __dbstate(name, recovery, state) VALUES ($n, $r, $s)";
                cmd.Parameters.AddWithValue("$r", d.Recovery); cmd.Parameters.AddWithValue("$s", d.State);
            }
            cmd.Parameters.AddWithValue("$n", name);
            cmd.ExecuteNonQuery();
        }
    }

    public bool CheckLogin(string user, string password)
    {
        lock (m_Lock) return m_Logins.TryGetValue(user ?? "", out var l) && l.Type == "S" && l.Password == password;
    }

    public LoginInfo FindLogin(string name) { lock (m_Lock) return m_Logins.TryGetValue(name, out var l) ? l : null; }

    public void CreateLogin(string name, string type, string password, string defaultDb)
    {
        lock (m_Lock)
        {
            if (m_Logins.ContainsKey(name)) throw new SqlException(15025, "The server principal '" + name + "' already exists.");
            var l = new LoginInfo { Name = name, Type = type, Password = password, DefaultDb = defaultDb ?? "master", Id = m_Logins.Values.Max(x => x.Id) + 1 + 255, Created = DateTime.Now.ToString(Values.DateFormat, CultureInfo.InvariantCulture) };
            m_Logins[name] = l;
            SaveLogin(l);
        }
    }

    public void AlterLogin(string name, string password, string defaultDb)
    {
        lock (m_Lock)
        {
            if (!m_Logins.TryGetValue(name, out var l)) throw new SqlException(15151, "Cannot alter the login '" + name + "', because it does not exist or you do not have permission.");
            if (password != null) l.Password = password;
            if (defaultDb != null) l.DefaultDb = defaultDb;
            if (!name.Equals("sa", StringComparison.OrdinalIgnoreCase)) SaveLogin(l);
        }
    }

    void SaveLogin(LoginInfo l)
    {
        using var cmd = m_Master.CreateCommand();
        cmd.CommandText = "INSERT OR REPLACE INTO __logins(name, type, password, default_db, id, created) VALUES ($n, $t, $p, $d, $i, $c)";
        cmd.Parameters.AddWithValue("$n", l.Name); cmd.Parameters.AddWithValue("$t", l.Type);
        cmd.Parameters.AddWithValue("$p", (object)l.Password ?? DBNull.Value); cmd.Parameters.AddWithValue("$d", (object)l.DefaultDb ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$i", l.Id); cmd.Parameters.AddWithValue("$c", l.Created);
        cmd.ExecuteNonQuery();
    }

    /// <summary>Creates the catalog tables and system views in a database file once per run.</summary>
    public void EnsureCatalog(SqliteConnection c, DbInfo db)
    {
        lock (m_Lock)
        {
            if (m_Ready.Contains(db.File)) return;
            Catalog.Create(c, db.Name);
            m_Ready.Add(db.File);
        }
    }
}

static class Catalog
{
    const string Version = "4";

    static readonly (string Name, int XType)[] Types =
    {
        ("image",34),("text",35),("uniqueidentifier",36),("date",40),("time",41),("datetime2",42),("tinyint",48),("smallint",52),("int",56),
        ("smalldatetime",58),("real",59),("money",60),("datetime",61),("float",62),("sql_variant",98),("ntext",99),("bit",104),
        ("decimal",106),("numeric",108),("smallmoney",122),("bigint",127),("varbinary",165),("varchar",167),("binary",173),("char",175),
        ("timestamp",189),("nvarchar",231),("nchar",239),("xml",241),("sysname",231)
    };

    public static int XType(string kind) => Types.FirstOrDefault(t => t.Name == kind).XType;

    public static void Create(SqliteConnection c, string dbName)
    {
        Server.Exec(c, @"
CREATE TABLE IF NOT EXISTS __meta(k TEXT PRIMARY KEY, v TEXT);
CREATE TABLE IF NOT EXISTS __objects(id INTEGER PRIMARY KEY, name nvarchar(128) COLLATE NOCASE, type char(2), parent nvarchar(128) COLLATE NOCASE, definition nvarchar(-1), crdate datetime);
CREATE TABLE IF NOT EXISTS __columns(tbl nvarchar(128) COLLATE NOCASE, name nvarchar(128) COLLATE NOCASE, colid INTEGER, kind nvarchar(128), length INTEGER, bytes INTEGER, prec smallint, scale INTEGER, xtype INTEGER,
  nullable INTEGER, ident INTEGER, seed INTEGER, inc INTEGER, defname nvarchar(128) COLLATE NOCASE, def nvarchar(4000), computed nvarchar(4000), collation nvarchar(128));
CREATE TABLE IF NOT EXISTS __indexes(name nvarchar(128) COLLATE NOCASE, tbl nvarchar(128) COLLATE NOCASE, kind char(2), cols nvarchar(4000), isunique INTEGER, clustered INTEGER);
CREATE TABLE IF NOT EXISTS __identity(tbl TEXT COLLATE NOCASE PRIMARY KEY, last INTEGER, inc INTEGER, used INTEGER);
CREATE TABLE IF NOT EXISTS __extprops(tbl nvarchar(128) COLLATE NOCASE, col nvarchar(128) COLLATE NOCASE, name nvarchar(128) COLLATE NOCASE, value sql_variant);
CREATE TABLE IF NOT EXISTS __principals(id INTEGER PRIMARY KEY, name nvarchar(128) COLLATE NOCASE, type char(1), login nvarchar(128) COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS __rolemembers(role nvarchar(128) COLLATE NOCASE, member nvarchar(128) COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS __types(name nvarchar(128), xtype tinyint);
CREATE TABLE IF NOT EXISTS __dbts(id INTEGER PRIMARY KEY, last INTEGER);
INSERT OR IGNORE INTO __dbts VALUES (1, 2000);");
        string version;
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT v FROM __meta WHERE k = 'version'";
            version = cmd.ExecuteScalar() as string;
        }
        if (version == Version) return;
        var sb = new System.Text.StringBuilder("BEGIN;");
        foreach (var v in new[] { "sysobjects","sys_objects","sys_tables","sys_procedures","sys_views","syscomments","sys_sql_modules","syscolumns","sys_columns",
            "information_schema_columns","information_schema_tables","information_schema_routines","information_schema_views","sysindexes","sys_indexes",
            "sys_extended_properties","sysusers","sys_database_principals","sys_database_role_members","systypes","sys_types","sys_schemas",
            "sys_default_constraints","sys_key_constraints","sys_foreign_keys" })
            sb.Append("DROP VIEW IF EXISTS ").Append(v).Append(';');
        sb.Append("DELETE FROM __types;");
        foreach (var (n, x) in Types) sb.Append("INSERT INTO __types VALUES ('").Append(n).Append("', ").Append(x).Append(");");
        foreach (var (n, t) in new[] { ("dbo", "S"), ("guest", "S"), ("public", "R"), ("db_owner", "R"), ("db_accessadmin", "R"), ("db_securityadmin", "R"),
            ("db_ddladmin", "R"), ("db_backupoperator", "R"), ("db_datareader", "R"), ("db_datawriter", "R"), ("db_denydatareader", "R"), ("db_denydatawriter", "R") })
            sb.Append("INSERT INTO __principals(name, type) SELECT '").Append(n).Append("', '").Append(t).Append("' WHERE NOT EXISTS (SELECT 1 FROM __principals WHERE name = '").Append(n).Append("');");
        const string typeDesc = "CASE o.type WHEN 'U' THEN 'USER_TABLE' WHEN 'P' THEN 'SQL_STORED_PROCEDURE' WHEN 'FN' THEN 'SQL_SCALAR_FUNCTION' WHEN 'IF' THEN 'SQL_INLINE_TABLE_VALUED_FUNCTION' " +
            "WHEN 'TF' THEN 'SQL_TABLE_VALUED_FUNCTION' WHEN 'V' THEN 'VIEW' WHEN 'D' THEN 'DEFAULT_CONSTRAINT' WHEN 'PK' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'UQ' THEN 'UNIQUE_CONSTRAINT' " +
            "WHEN 'F' THEN 'FOREIGN_KEY_CONSTRAINT' WHEN 'TR' THEN 'SQL_TRIGGER' ELSE 'OBJECT' END";
        const string parentId = "COALESCE((SELECT p.id FROM __objects p WHERE p.name = o.parent AND p.type IN ('U','V')), 0)";
        const string dbn = "(SELECT v FROM __meta WHERE k = 'name')";
        sb.Append(@"
CREATE VIEW sysobjects AS SELECT o.name AS name, o.id AS id, o.type AS xtype, o.type AS type, 1 AS uid, " + parentId + @" AS parent_obj, o.crdate AS crdate, o.crdate AS refdate, 0 AS status, 0 AS category FROM __objects o;
CREATE VIEW sys_objects AS SELECT o.name AS name, o.id AS object_id, NULL AS principal_id, 1 AS schema_id, " + parentId + @" AS parent_object_id, o.type AS type, " + typeDesc + @" AS type_desc, o.crdate AS create_date, o.crdate AS modify_date, 0 AS is_ms_shipped FROM __objects o;
CREATE VIEW sys_tables AS SELECT * FROM sys_objects WHERE type = 'U';
CREATE VIEW sys_procedures AS SELECT * FROM sys_objects WHERE type = 'P';
CREATE VIEW sys_views AS SELECT * FROM sys_objects WHERE type = 'V';
CREATE VIEW syscomments AS SELECT o.id AS id, 1 AS colid, 0 AS number, o.definition AS text FROM __objects o WHERE o.definition IS NOT NULL;
CREATE VIEW sys_sql_modules AS SELECT o.id AS object_id, o.definition AS definition FROM __objects o WHERE o.definition IS NOT NULL AND o.type IN ('P','FN','IF','TF','V','TR');
CREATE VIEW syscolumns AS SELECT c.name AS name, o.id AS id, c.colid AS colid, c.xtype AS xtype, c.xtype AS type, c.xtype AS xusertype, c.bytes AS length, c.prec AS prec, c.scale AS scale,
  c.nullable AS isnullable, COALESCE(d.id, 0) AS cdefault, c.colid AS colorder, CASE c.ident WHEN 1 THEN 128 ELSE 0 END AS status, CASE WHEN c.computed IS NULL THEN 0 ELSE 1 END AS iscomputed, c.collation AS collation
  FROM __columns c JOIN __objects o ON o.name = c.tbl AND o.type IN ('U','V') LEFT JOIN __objects d ON d.name = c.defname AND d.type = 'D';
CREATE VIEW sys_columns AS SELECT o.id AS object_id, c.name AS name, c.colid AS column_id, c.xtype AS system_type_id, c.xtype AS user_type_id, c.bytes AS max_length, c.prec AS precision, c.scale AS scale,
  c.collation AS collation_name, c.nullable AS is_nullable, c.ident AS is_identity, CASE WHEN c.computed IS NULL THEN 0 ELSE 1 END AS is_computed, COALESCE(d.id, 0) AS default_object_id
  FROM __columns c JOIN __objects o ON o.name = c.tbl AND o.type IN ('U','V') LEFT JOIN __objects d ON d.name = c.defname AND d.type = 'D';
CREATE VIEW information_schema_columns AS SELECT " + dbn + @" AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, c.tbl AS TABLE_NAME, c.name AS COLUMN_NAME, c.colid AS ORDINAL_POSITION, c.def AS COLUMN_DEFAULT,
  CASE c.nullable WHEN 1 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, c.kind AS DATA_TYPE,
  CASE WHEN c.kind IN ('varchar','nvarchar','char','nchar','varbinary','binary') THEN c.length WHEN c.kind IN ('text','image') THEN 2147483647 WHEN c.kind = 'ntext' THEN 1073741823 WHEN c.kind = 'xml' THEN -1 END AS CHARACTER_MAXIMUM_LENGTH,
  CASE WHEN c.kind IN ('varchar','nvarchar','char','nchar','varbinary','binary') THEN c.bytes WHEN c.kind IN ('text','image','ntext') THEN 2147483647 WHEN c.kind = 'xml' THEN -1 END AS CHARACTER_OCTET_LENGTH,
  CASE c.kind WHEN 'int' THEN 10 WHEN 'bigint' THEN 19 WHEN 'smallint' THEN 5 WHEN 'tinyint' THEN 3 WHEN 'decimal' THEN c.prec WHEN 'numeric' THEN c.prec WHEN 'float' THEN 53 WHEN 'real' THEN 24 WHEN 'money' THEN 19 WHEN 'smallmoney' THEN 10 END AS NUMERIC_PRECISION,
  CASE WHEN c.kind IN ('int','bigint','smallint','tinyint','money','smallmoney','decimal','numeric') THEN c.scale END AS NUMERIC_SCALE,
  CASE WHEN c.kind IN ('datetime','smalldatetime') THEN 3 END AS DATETIME_PRECISION,
  CASE WHEN c.kind IN ('varchar','nvarchar','char','nchar','text','ntext') THEN COALESCE(c.collation, 'SQL_Latin1_General_CP1_CI_AS') END AS COLLATION_NAME
  FROM __columns c JOIN __objects o ON o.name = c.tbl AND o.type IN ('U','V');
CREATE VIEW information_schema_tables AS SELECT " + dbn + @" AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, o.name AS TABLE_NAME, CASE o.type WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM __objects o WHERE o.type IN ('U','V');
CREATE VIEW information_schema_views AS SELECT " + dbn + @" AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, o.name AS TABLE_NAME, o.definition AS VIEW_DEFINITION FROM __objects o WHERE o.type = 'V';
CREATE VIEW information_schema_routines AS SELECT o.name AS SPECIFIC_NAME, " + dbn + @" AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, o.name AS ROUTINE_NAME,
  CASE o.type WHEN 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS ROUTINE_TYPE, o.definition AS ROUTINE_DEFINITION, o.crdate AS CREATED, o.crdate AS LAST_ALTERED FROM __objects o WHERE o.type IN ('P','FN','IF','TF');
CREATE VIEW sysindexes AS SELECT i.name AS name, o.id AS id, i.rowid + 1 AS indid, i.rowid + 1 AS index_id, 0 AS rows, 0 AS status FROM __indexes i JOIN __objects o ON o.name = i.tbl AND o.type = 'U';
CREATE VIEW sys_indexes AS SELECT o.id AS object_id, i.name AS name, i.rowid + 1 AS index_id, CASE i.clustered WHEN 1 THEN 1 ELSE 2 END AS type,
  CASE i.clustered WHEN 1 THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END AS type_desc, i.isunique AS is_unique, CASE i.kind WHEN 'PK' THEN 1 ELSE 0 END AS is_primary_key,
  CASE i.kind WHEN 'UQ' THEN 1 ELSE 0 END AS is_unique_constraint FROM __indexes i JOIN __objects o ON o.name = i.tbl AND o.type = 'U';
CREATE VIEW sys_extended_properties AS SELECT 1 AS class, 'OBJECT_OR_COLUMN' AS class_desc, o.id AS major_id, COALESCE((SELECT c.colid FROM __columns c WHERE c.tbl = e.tbl AND c.name = e.col), 0) AS minor_id, e.name AS name, e.value AS value
  FROM __extprops e JOIN __objects o ON o.name = e.tbl AND o.type IN ('U','V','P','FN');
CREATE VIEW sys_database_principals AS SELECT p.name AS name, p.id AS principal_id, p.type AS type, CASE p.type WHEN 'R' THEN 'DATABASE_ROLE' WHEN 'U' THEN 'WINDOWS_USER' ELSE 'SQL_USER' END AS type_desc,
  'dbo' AS default_schema_name, p.login AS login_name FROM __principals p;
CREATE VIEW sysusers AS SELECT p.id AS uid, p.name AS name, CASE p.type WHEN 'R' THEN 1 ELSE 0 END AS issqlrole, CASE p.type WHEN 'S' THEN 1 ELSE 0 END AS issqluser,
  CASE p.type WHEN 'U' THEN 1 ELSE 0 END AS isntuser, CASE p.type WHEN 'R' THEN 0 ELSE 1 END AS hasdbaccess FROM __principals p;
CREATE VIEW sys_database_role_members AS SELECT r.id AS role_principal_id, m.id AS member_principal_id FROM __rolemembers x JOIN __principals r ON r.name = x.role JOIN __principals m ON m.name = x.member;
CREATE VIEW systypes AS SELECT name, xtype, CASE name WHEN 'sysname' THEN 256 ELSE xtype END AS xusertype FROM __types;
CREATE VIEW sys_types AS SELECT name, xtype AS system_type_id, xtype AS user_type_id FROM __types;
CREATE VIEW sys_schemas AS SELECT 'dbo' AS name, 1 AS schema_id UNION ALL SELECT 'guest', 2 UNION ALL SELECT 'INFORMATION_SCHEMA', 3 UNION ALL SELECT 'sys', 4;
CREATE VIEW sys_default_constraints AS SELECT o.name AS name, o.id AS object_id, " + parentId + @" AS parent_object_id,
  COALESCE((SELECT c.colid FROM __columns c WHERE c.defname = o.name), 0) AS parent_column_id, (SELECT c.def FROM __columns c WHERE c.defname = o.name) AS definition, 'D' AS type FROM __objects o WHERE o.type = 'D';
CREATE VIEW sys_key_constraints AS SELECT o.name AS name, o.id AS object_id, " + parentId + @" AS parent_object_id, o.type AS type FROM __objects o WHERE o.type IN ('PK','UQ');
CREATE VIEW sys_foreign_keys AS SELECT o.name AS name, o.id AS object_id, " + parentId + @" AS parent_object_id, 'F' AS type FROM __objects o WHERE o.type = 'F';
INSERT OR REPLACE INTO __meta VALUES ('version', '" + Version + @"');
INSERT OR REPLACE INTO __meta VALUES ('name', '" + dbName.Replace("'", "''") + @"');
COMMIT;");
        Server.Exec(c, sb.ToString());
    }

    /// <summary>Fills the session's temp tables that stand for the server-wide views named.</summary>
    public static void FillServerViews(SqliteConnection c, Server server, IEnumerable<string> names)
    {
        foreach (var n in names)
        {
            var sb = new System.Text.StringBuilder();
            switch (n)
            {
                case "sys_databases":
                    sb.Append("CREATE TEMP TABLE IF NOT EXISTS sys_databases(name nvarchar(128), database_id int, create_date datetime, state tinyint, state_desc nvarchar(60), compatibility_level tinyint, collation_name nvarchar(128), user_access tinyint, is_read_only bit, recovery_model tinyint, recovery_model_desc nvarchar(60), is_in_standby bit);DELETE FROM temp.sys_databases;");
                    foreach (var d in server.Databases())
                        sb.Append("INSERT INTO temp.sys_databases VALUES (").Append(L(d.Name)).Append(", ").Append(d.Id).Append(", ").Append(L(d.Created)).Append(", ").Append(d.State).Append(", ").Append(L(d.State == 1 ? "RESTORING" : "ONLINE"))
                          .Append(", 110, 'SQL_Latin1_General_CP1_CI_AS', 0, 0, ").Append(d.Recovery).Append(", ").Append(L(d.Recovery == 1 ? "FULL" : d.Recovery == 2 ? "BULK_LOGGED" : "SIMPLE")).Append(", 0);");
                    break;
                case "sysdatabases":
                    sb.Append("CREATE TEMP TABLE IF NOT EXISTS sysdatabases(name nvarchar(128), dbid smallint, sid varbinary(85), mode smallint, status int, crdate datetime, cmptlevel tinyint, filename nvarchar(260), version smallint);DELETE FROM temp.sysdatabases;");
                    foreach (var d in server.Databases())
                        sb.Append("INSERT INTO temp.sysdatabases VALUES (").Append(L(d.Name)).Append(", ").Append(d.Id).Append(", NULL, 0, 65544, ").Append(L(d.Created)).Append(", 110, ").Append(L(d.File)).Append(", 706);");
                    break;
                case "sys_server_principals":
                case "syslogins":
                    if (n == "syslogins") sb.Append("CREATE TEMP TABLE IF NOT EXISTS syslogins(name nvarchar(128), loginname nvarchar(128), dbname nvarchar(128), createdate datetime, isntname int, sysadmin int);DELETE FROM temp.syslogins;");
                    else sb.Append("CREATE TEMP TABLE IF NOT EXISTS sys_server_principals(name nvarchar(128), principal_id int, type char(1), type_desc nvarchar(60), is_disabled bit, create_date datetime, default_database_name nvarchar(128));DELETE FROM temp.sys_server_principals;");
                    foreach (var l in server.Logins())
                    {
                        if (n == "syslogins")
                            sb.Append("INSERT INTO temp.syslogins VALUES (").Append(L(l.Name)).Append(", ").Append(L(l.Name)).Append(", ").Append(L(l.DefaultDb)).Append(", ").Append(L(l.Created)).Append(", ").Append(l.Type == "U" ? 1 : 0).Append(", ").Append(l.Name == "sa" ? 1 : 0).Append(");");
                        else
                            sb.Append("INSERT INTO temp.sys_server_principals VALUES (").Append(L(l.Name)).Append(", ").Append(l.Id).Append(", ").Append(L(l.Type)).Append(", ").Append(L(l.Type == "U" ? "WINDOWS_LOGIN" : "SQL_LOGIN")).Append(", 0, ").Append(L(l.Created)).Append(", ").Append(L(l.DefaultDb)).Append(");");
                    }
                    break;
            }
            Server.Exec(c, sb.ToString());
        }
    }

    static string L(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";
}
