// Part of the SQL Server stand-in (see Program.cs): BACKUP DATABASE, RESTORE DATABASE / FILELISTONLY and
// ALTER DATABASE ... SET RECOVERY, as the project's tools send them (023 MigrateV2, 058 log shipping).
// A backup file is a copy of the database's SQLite file holding a table __backup with the database's
// name and its logical and physical file. RESTORE makes a database from it; the stand-in keeps every
// database file in its data folder, so MOVE only checks the logical name. WITH NORECOVERY leaves the
// database RESTORING until RESTORE DATABASE ... WITH RECOVERY. Backups and restores are recorded in
// msdb (backupset, restorehistory), with the other system objects of SystemObjects.sql.
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed partial class Interpreter
{
    bool m_Quiet;
    static List<(string Db, string Name, string Text)> s_SystemObjects;

    void DatabaseOp(SDatabaseOp op)
    {
        if (Session.TranCount > 0) throw new SqlException(3021, "Cannot perform a backup or restore operation within a transaction.");
        if (op.Kind == "recovery")
        {
            var d = Server.FindDb(op.Name) ?? throw NoDatabase(op.Name);
            int model = op.Recovery switch { "FULL" => 1, "BULK_LOGGED" => 2, "SIMPLE" => 3, _ => throw new SqlException(102, "Incorrect syntax near '" + op.Recovery + "'.") };
            Server.SetDbState(d.Name, model, null);
            return;
        }
        string file = op.Disk == null ? null : BackupPath(Values.ToText(Eval(op.Disk)));
        if (op.Kind == "backup") Backup(op.Name, file);
        else if (op.Kind == "filelistonly") FileList(file);
        else Restore(op, file);
    }

    static SqlException NoDatabase(string name) => new(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");

    /// <summary>A backup device path: backslashes are folder separators, a relative path starts at the data folder.</summary>
    string BackupPath(string disk)
    {
        string path = (disk ?? "").Replace('\\', '/');
        return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(Server.DataDir, path));
    }

    void Backup(string name, string file)
    {
        var d = Server.FindDb(name) ?? throw NoDatabase(name);
        if (d.State == 1) throw new SqlException(927, "Database '" + d.Name + "' cannot be opened. It is in the middle of a restore.");
        if (!Directory.Exists(Path.GetDirectoryName(file)))
            throw new SqlException(3201, "Cannot open backup device '" + file + "'. Operating system error 3(The system cannot find the path specified.).");
        var source = Session.Conn(d.Name);
        foreach (var ext in new[] { "", "-wal", "-shm" }) File.Delete(file + ext);
        using (var target = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString()))
        {
            target.Open();
            source.BackupDatabase(target);
            Server.Exec(target, "PRAGMA journal_mode=DELETE; CREATE TABLE __backup(db TEXT, logical TEXT, physical TEXT);");
            using var cmd = target.CreateCommand();
            cmd.CommandText = "INSERT INTO __backup VALUES ($d, $l, $p)";
            cmd.Parameters.AddWithValue("$d", d.Name); cmd.Parameters.AddWithValue("$l", d.Name); cmd.Parameters.AddWithValue("$p", d.File);
            cmd.ExecuteNonQuery();
        }
        RunSystem("INSERT INTO msdb.dbo.backupset(database_name, backup_finish_date, type, physical_device_name) VALUES (@p1, getdate(), 'D', @p2)", d.Name, file);
        W.Info(3014, "BACKUP DATABASE successfully processed.");
    }

    /// <summary>The database name, logical and physical file that a backup file holds.</summary>
    static (string Db, string Logical, string Physical) BackupHeader(string file)
    {
        if (!File.Exists(file))
            throw new SqlException(3201, "Cannot open backup device '" + file + "'. Operating system error 2(The system cannot find the file specified.).");
        using var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, Mode = SqliteOpenMode.ReadOnly }.ToString());
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT db, logical, physical FROM __backup";
        try
        {
            using var r = cmd.ExecuteReader();
            if (r.Read()) return (r.GetString(0), r.GetString(1), r.GetString(2));
        }
        catch (SqliteException) { }
        throw new SqlException(3241, "The media family on device '" + file + "' is incorrectly formed. SQL Server cannot process this media family.");
    }

    void FileList(string file)
    {
        var h = BackupHeader(file);
        RunSystem("SELECT @p1 AS LogicalName, @p2 AS PhysicalName, 'D' AS Type, 'PRIMARY' AS FileGroupName, 1 AS FileId", h.Logical, h.Physical);
    }

    void Restore(SDatabaseOp op, string file)
    {
        var existing = Server.FindDb(op.Name);
        if (file == null)
        {
            // RESTORE DATABASE n WITH RECOVERY: a database left restoring comes online.
            if (existing == null) throw NoDatabase(op.Name);
            if (!op.Options.Contains("norecovery")) Server.SetDbState(existing.Name, null, 0);
            W.Info(3014, "RESTORE DATABASE successfully processed.");
            return;
        }
        var h = BackupHeader(file);
        foreach (var (from, _) in op.Moves)
            if (!string.Equals(Values.ToText(Eval(from)), h.Logical, StringComparison.OrdinalIgnoreCase))
                throw new SqlException(3234, "Logical file '" + Values.ToText(Eval(from)) + "' is not part of database '" + op.Name + "'. Use RESTORE FILELISTONLY to list the logical file names.");
        if (existing != null)
        {
            if (!op.Options.Contains("replace") && !existing.Name.Equals(h.Db, StringComparison.OrdinalIgnoreCase))
                throw new SqlException(3154, "The backup set holds a backup of a database other than the existing '" + existing.Name + "' database.");
            if (existing.Name.Equals(Db, StringComparison.OrdinalIgnoreCase)) throw new SqlException(3101, "Exclusive access could not be obtained because the database is in use.");
            Session.ForgetDatabase(existing.Name);
            Server.DropDatabase(existing.Name);
        }
        Server.CreateDatabase(op.Name);
        var d = Server.FindDb(op.Name);
        File.Copy(file, d.File, true);
        using (var c = Server.Open(d.File)) Server.Exec(c, "DROP TABLE __backup;");
        Server.SetDbState(d.Name, null, op.Options.Contains("norecovery") ? 1 : 0);
        RunSystem("INSERT INTO msdb.dbo.restorehistory(destination_database_name, restore_date, restore_type, backup_file) VALUES (@p1, getdate(), 'D', @p2)", d.Name, file);
        W.Info(3014, "RESTORE DATABASE successfully processed.");
    }

    /// <summary>
    /// Runs T-SQL of the stand-in itself (values as @p1, @p2 ...), after making sure the system objects
    /// of SystemObjects.sql exist; row counts are not reported to the client, result sets are.
    /// </summary>
    void RunSystem(string sql, params object[] values)
    {
        EnsureSystemObjects();
        var frame = new Frame();
        for (int i = 0; i < values.Length; i++) frame.Vars["p" + (i + 1)] = new Var { Type = TType.Parse("nvarchar(4000)"), Value = values[i] };
        var saved = m_Frame;
        bool quiet = m_Quiet;
        m_Frame = frame;
        m_Quiet = !sql.StartsWith("SELECT");
        try { Run(new Parser(sql).ParseBatch()); }
        finally { m_Frame = saved; m_Quiet = quiet; }
    }

    /// <summary>
    /// The system tables and procedures of msdb and master that the project calls (SystemObjects.sql,
    /// embedded): created in a database the first time a session needs them there.
    /// </summary>
    void EnsureSystemObjects()
    {
        if (s_SystemObjects == null)
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SqlServerStandIn.SystemObjects.sql");
            var list = new List<(string, string, string)>();
            string db = "master";
            foreach (var batch in System.Text.RegularExpressions.Regex.Split(new StreamReader(stream).ReadToEnd(), @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var text = string.Join("\n", batch.Split('\n').Where(l => !l.TrimStart().StartsWith("--"))).Trim();
                var use = System.Text.RegularExpressions.Regex.Match(text, @"^USE\s+(\w+)\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (use.Success) { db = use.Groups[1].Value; continue; }
                var name = System.Text.RegularExpressions.Regex.Match(text, @"^CREATE\s+(?:TABLE|PROCEDURE|VIEW)\s+(?:dbo\.)?(\w+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (name.Success) list.Add((db, name.Groups[1].Value, text));
            }
            s_SystemObjects = list;
        }
        string savedDb = Session.Db;
        bool quiet = m_Quiet;
        m_Quiet = true;
        try
        {
            foreach (var (db, name, text) in s_SystemObjects)
            {
                if (Query(Session.Conn(db), "SELECT 1 FROM __objects WHERE name = $1", name) != null) continue;
                Session.Db = db;
                Run(new Parser(text).ParseBatch());
            }
        }
        finally { Session.Db = savedDb; m_Quiet = quiet; }
    }

    /// <summary>A procedure of SystemObjects.sql: made on first call, in master or msdb, where the caller may name it from any database.</summary>
    Module FindSystemModule(string name)
    {
        if (!name.StartsWith("sp_", StringComparison.OrdinalIgnoreCase)) return null;
        EnsureSystemObjects();
        var entry = s_SystemObjects.FirstOrDefault(o => o.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        return entry.Name == null ? null : FindModule(entry.Db, entry.Name);
    }
}
