// Schema statements and system procedures of the SQL Server stand-in's interpreter (see
// Program.cs): tables (kept in the catalog and rebuilt in SQLite when they change), defaults,
// keys, indexes, identity columns, modules, databases, logins, users, roles, extended properties.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class ColInfo
{
    public string Name, Kind, DefName, Def, Computed, Collation;
    public int Colid, Length, Prec, Scale;
    public bool Nullable, Ident;
    public long Seed, Inc;
    public TType Type => Kind == "sql_variant" ? null : new TType(Kind, Length, Prec, Scale);
}

sealed class IndexInfo { public string Name, Kind, Cols; public bool Unique, Clustered; }

sealed partial class Interpreter
{
    static string Now => DateTime.Now.ToString(Values.DateFormat, CultureInfo.InvariantCulture);
    static string Hex8 => Guid.NewGuid().ToString("N")[..16].ToUpperInvariant();

    internal string ResolveDb(string db)
    {
        if (db == null) return Db;
        var d = Server.FindDb(db) ?? throw new SqlException(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
        return d.Name;
    }

    static void Run(SqliteConnection c, string sql, params object[] args)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("$" + (i + 1), args[i] ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    static object Query(SqliteConnection c, string sql, params object[] args)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("$" + (i + 1), args[i] ?? DBNull.Value);
        var r = cmd.ExecuteScalar();
        return r is DBNull ? null : r;
    }

    static string ObjectType(SqliteConnection c, string name) => (Query(c, "SELECT type FROM __objects WHERE name = $1", name) as string)?.Trim();

    public List<ColInfo> Columns(string db, string table)
    {
        var list = new List<ColInfo>();
        if (table.StartsWith('#') || Server.FindDb(db) == null) return list;
        using var cmd = Session.Conn(db).CreateCommand();
        cmd.CommandText = "SELECT name, colid, kind, length, prec, scale, nullable, ident, seed, inc, defname, def, computed, collation FROM __columns WHERE tbl = $t ORDER BY colid";
        cmd.Parameters.AddWithValue("$t", table);
        using var r = cmd.ExecuteReader();
        while (r.Read())
            list.Add(new ColInfo
            {
                Name = r.GetString(0), Colid = r.GetInt32(1), Kind = r.GetString(2), Length = r.GetInt32(3), Prec = r.GetInt32(4), Scale = r.GetInt32(5),
                Nullable = r.GetInt32(6) == 1, Ident = r.GetInt32(7) == 1, Seed = r.GetInt64(8), Inc = r.GetInt64(9),
                DefName = r.IsDBNull(10) ? null : r.GetString(10), Def = r.IsDBNull(11) ? null : r.GetString(11),
                Computed = r.IsDBNull(12) ? null : r.GetString(12), Collation = r.IsDBNull(13) ? null : r.GetString(13)
            });
        return list;
    }

    List<IndexInfo> Indexes(SqliteConnection c, string table)
    {
        var list = new List<IndexInfo>();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT name, kind, cols, isunique, clustered FROM __indexes WHERE tbl = $t ORDER BY rowid";
        cmd.Parameters.AddWithValue("$t", table);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(new IndexInfo { Name = r.GetString(0), Kind = r.GetString(1).Trim(), Cols = r.GetString(2), Unique = r.GetInt32(3) == 1, Clustered = r.GetInt32(4) == 1 });
        return list;
    }

    // ------------------------------------------------------------ tables

    void CreateTable(SCreateTable s)
    {
        var (db, _, name) = Translator.Split(s.Name);
        if (name.StartsWith('#'))
        {
            var conn0 = Session.Conn(Db);
            var t0 = new Translator(this, Db);
            var defs = s.Cols.Select(c => ColSql(ToInfo(c, 0), t0)).ToList();
            var pk = s.Cons.FirstOrDefault(c => c.Kind == "PK");
            if (pk != null) defs.Add("PRIMARY KEY (" + string.Join(", ", pk.Cols.Select(c => Quote(c.Col))) + ")");
            if (Query(conn0, "SELECT 1 FROM temp.sqlite_master WHERE name = $1", name) != null)
                throw new SqlException(2714, "There is already an object named '" + name + "' in the database.");
            Run(conn0, "CREATE TEMP TABLE " + Quote(name) + " (" + string.Join(", ", defs) + ")");
            return;
        }
        db = ResolveDb(db);
        var conn = Session.Conn(db);
        if (ObjectType(conn, name) != null) throw new SqlException(2714, "There is already an object named '" + name + "' in the database.");
        Run(conn, "INSERT INTO __objects(name, type, crdate) VALUES ($1, 'U', $2)", name, Now);
        int colid = 1;
        foreach (var c in s.Cols) AddColumn(conn, name, c, colid++);
        foreach (var con in s.Cons) AddConstraint(conn, name, con);
        Rebuild(conn, db, name, false);
    }

    static ColInfo ToInfo(ColDef c, int colid)
    {
        var t = c.Type ?? new TType("sql_variant");
        return new ColInfo
        {
            Name = c.Name, Colid = colid, Kind = t.Kind, Length = t.Length, Prec = t.Precision, Scale = t.Scale, Nullable = c.Nullable && !c.Identity,
            Ident = c.Identity, Seed = c.Seed, Inc = c.Inc, DefName = c.DefaultName, Def = c.Default == null ? null : NormalizeDefault(c.Default),
            Computed = c.Computed, Collation = c.Collate
        };
    }

    /// <summary>syscolumns.prec: a decimal's precision, 10 for the other numbers, the declared length of a
    /// character or binary column (-1 for max), else 0.</summary>
    static int SysPrec(TType t) => t.Kind == "decimal" ? t.Precision : t.IsNumeric ? 10 : t.IsString || t.IsBinary ? t.Length : 0;

    /// <summary>The default's text as SQL Server keeps it: "((0))" for a number, "('a')", "(getdate())".</summary>
    static string NormalizeDefault(string text)
    {
        string core = text.Trim();
        while (core.StartsWith('(') && core.EndsWith(')') && Balanced(core[1..^1])) core = core[1..^1].Trim();
        core = Regex.Replace(core, @"\b(getdate|newid|getutcdate|sysdatetime)\s*\(\s*\)", m => m.Groups[1].Value.ToLowerInvariant() + "()", RegexOptions.IgnoreCase);
        if (Regex.IsMatch(core, @"^-?\d+(\.\d+)?$")) return "((" + core + "))";
        return "(" + core + ")";
    }

    static bool Balanced(string s)
    {
        int depth = 0; bool quote = false;
        foreach (var ch in s)
        {
            if (ch == '\'') quote = !quote;
            if (quote) continue;
            if (ch == '(') depth++;
            if (ch == ')' && --depth < 0) return false;
        }
        return depth == 0;
    }

    void AddColumn(SqliteConnection conn, string table, ColDef c, int colid)
    {
        if (Query(conn, "SELECT 1 FROM __columns WHERE tbl = $1 AND name = $2", table, c.Name) != null)
            throw new SqlException(2705, "Column names in each table must be unique. Column name '" + c.Name + "' in table '" + table + "' is specified more than once.");
        var info = ToInfo(c, colid);
        if (info.Def != null)
        {
            info.DefName ??= "DF__" + Trunc(table) + "__" + Trunc(c.Name) + "__" + Hex8;
            if (ObjectType(conn, info.DefName) != null) throw new SqlException(2714, "There is already an object named '" + info.DefName + "' in the database.");
            Run(conn, "INSERT INTO __objects(name, type, parent, crdate) VALUES ($1, 'D', $2, $3)", info.DefName, table, Now);
        }
        var t = info.Type;
        Run(conn, "INSERT INTO __columns(tbl, name, colid, kind, length, bytes, prec, scale, xtype, nullable, ident, seed, inc, defname, def, computed, collation) VALUES ($1,$2,$3,$4,$5,$6,$7,$8,$9,$10,$11,$12,$13,$14,$15,$16,$17)",
            table, c.Name, colid, info.Kind, info.Length, t?.ByteLength ?? 0, t == null ? 0 : SysPrec(t), info.Scale, Catalog.XType(info.Kind),
            info.Nullable ? 1 : 0, info.Ident ? 1 : 0, info.Seed, info.Inc, info.DefName, info.Def, info.Computed, info.Collation);
        if (info.Ident) Run(conn, "INSERT OR REPLACE INTO __identity(tbl, last, inc, used) VALUES ($1, $2, $3, 0)", table, info.Seed - info.Inc, info.Inc);
    }

    static string Trunc(string s) => s.Length > 12 ? s[..12] : s;

    void AddConstraint(SqliteConnection conn, string table, ConDef con)
    {
        switch (con.Kind)
        {
            case "PK": case "UQ": case "IX":
            {
                string name = con.Name ?? (con.Kind == "IX" ? "IX" : con.Kind) + "__" + Trunc(table) + "__" + Hex8;
                if (con.Kind == "PK" && Query(conn, "SELECT 1 FROM __indexes WHERE tbl = $1 AND kind = 'PK'", table) != null)
                    throw new SqlException(1779, "Table '" + table + "' already has a primary key defined on it.");
                if (con.Kind != "IX" && ObjectType(conn, name) != null) throw new SqlException(2714, "There is already an object named '" + name + "' in the database.");
                foreach (var (col, _) in con.Cols)
                    if (Query(conn, "SELECT 1 FROM __columns WHERE tbl = $1 AND name = $2", table, col) == null)
                        throw new SqlException(1911, "Column name '" + col + "' does not exist in the target table or view.");
                Run(conn, "INSERT INTO __indexes(name, tbl, kind, cols, isunique, clustered) VALUES ($1, $2, $3, $4, $5, $6)",
                    name, table, con.Kind, string.Join(",", con.Cols.Select(c => c.Col + (c.Desc ? " DESC" : ""))), con.Kind == "IX" ? 0 : 1, con.Clustered ? 1 : 0);
                if (con.Kind != "IX") Run(conn, "INSERT INTO __objects(name, type, parent, crdate) VALUES ($1, $2, $3, $4)", name, con.Kind, table, Now);
                if (con.Kind == "PK") foreach (var (col, _) in con.Cols) Run(conn, "UPDATE __columns SET nullable = 0 WHERE tbl = $1 AND name = $2", table, col);
                break;
            }
            case "D":
            {
                string col = con.ForCol ?? throw new SqlException(102, "Incorrect syntax near 'DEFAULT'.");
                var cur = Query(conn, "SELECT COALESCE(defname, '') FROM __columns WHERE tbl = $1 AND name = $2", table, col) as string;
                if (cur == null) throw new SqlException(1752, "Column '" + col + "' in table '" + table + "' is invalid for creating a default constraint.");
                if (cur.Length > 0) throw new SqlException(1781, "Column already has a DEFAULT bound to it.");
                string name = con.Name ?? "DF__" + Trunc(table) + "__" + Trunc(col) + "__" + Hex8;
                if (ObjectType(conn, name) != null) throw new SqlException(2714, "There is already an object named '" + name + "' in the database.");
                Run(conn, "INSERT INTO __objects(name, type, parent, crdate) VALUES ($1, 'D', $2, $3)", name, table, Now);
                Run(conn, "UPDATE __columns SET defname = $1, def = $2 WHERE tbl = $3 AND name = $4", name, NormalizeDefault(con.Default), table, col);
                break;
            }
            case "F": case "C":
                if (con.Name != null)
                {
                    if (ObjectType(conn, con.Name) != null) throw new SqlException(2714, "There is already an object named '" + con.Name + "' in the database.");
                    Run(conn, "INSERT INTO __objects(name, type, parent, definition, crdate) VALUES ($1, $2, $3, $4, $5)", con.Name, con.Kind, table,
                        con.Kind == "F" ? string.Join(",", con.Cols.Select(c => c.Col)) + "|" + Translator.Split(con.RefTable).Name + "|" + string.Join(",", con.RefCols ?? new List<string>()) + "|" + (con.Cascade ? "CASCADE" : "") : null, Now);
                }
                break;
        }
    }

    string ColSql(ColInfo c, Translator t)
    {
        if (c.Computed != null) return Quote(c.Name) + " AS (" + t.Expr(new Parser(c.Computed).Expression()) + ")";
        var type = c.Type;
        var sb = new System.Text.StringBuilder(Quote(c.Name)).Append(' ').Append(type.SqliteDecl);
        if (type.IsString)
            sb.Append(c.Collation != null && (c.Collation.Contains("_BIN", StringComparison.OrdinalIgnoreCase) || c.Collation.Contains("_CS", StringComparison.OrdinalIgnoreCase)) ? " COLLATE BINARY" : " COLLATE NOCASE");
        if (!c.Nullable && !c.Ident) sb.Append(" NOT NULL");
        if (c.Def != null) sb.Append(" DEFAULT (").Append(t.Expr(new Parser(c.Def).Expression())).Append(')');
        return sb.ToString();
    }

    static string IndexCols(string cols) => string.Join(", ", cols.Split(',').Select(c =>
    {
        var desc = c.EndsWith(" DESC");
        return Quote(desc ? c[..^5] : c) + (desc ? " DESC" : "");
    }));

    /// <summary>(Re)creates the SQLite table from its catalog definition, keeping the rows of the columns that stay.</summary>
    void Rebuild(SqliteConnection conn, string db, string table, bool exists)
    {
        var cols = Columns(db, table);
        var idx = Indexes(conn, table);
        var t = new Translator(this, db);
        var defs = cols.Select(c => ColSql(c, t)).ToList();
        foreach (var i in idx.Where(i => i.Kind is "PK" or "UQ"))
            defs.Add((i.Kind == "PK" ? "PRIMARY KEY (" : "UNIQUE (") + IndexCols(i.Cols) + ")");
        string target = exists ? "__rebuild_" + table : table;
        Run(conn, "PRAGMA legacy_alter_table = ON");
        try
        {
            Run(conn, "CREATE TABLE " + Quote(target) + " (" + string.Join(", ", defs) + ")");
            if (exists)
            {
                var old = new List<string>();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT name FROM pragma_table_info($1)";
                    cmd.Parameters.AddWithValue("$1", table);
                    using var r = cmd.ExecuteReader();
                    while (r.Read()) old.Add(r.GetString(0));
                }
                var common = cols.Where(c => c.Computed == null && old.Contains(c.Name, StringComparer.OrdinalIgnoreCase)).Select(c => Quote(c.Name)).ToList();
                if (common.Count > 0)
                    Run(conn, "INSERT INTO " + Quote(target) + " (" + string.Join(", ", common) + ") SELECT " + string.Join(", ", common) + " FROM " + Quote(table));
                Run(conn, "DROP TABLE " + Quote(table));
                Run(conn, "ALTER TABLE " + Quote(target) + " RENAME TO " + Quote(table));
            }
        }
        finally { Run(conn, "PRAGMA legacy_alter_table = OFF"); }
        foreach (var i in idx.Where(i => i.Kind == "IX"))
            Run(conn, "CREATE " + (i.Unique ? "UNIQUE " : "") + "INDEX " + Quote(table + "__" + i.Name) + " ON " + Quote(table) + " (" + IndexCols(i.Cols) + ")");
        var ident = cols.FirstOrDefault(c => c.Ident);
        if (ident != null)
        {
            string tl = "'" + table.Replace("'", "''") + "'", id = Quote(ident.Name), tq = Quote(table);
            Run(conn, "CREATE TRIGGER " + Quote(table + "__identity") + " AFTER INSERT ON " + tq + " FOR EACH ROW WHEN NEW." + id + " IS NULL BEGIN " +
                "UPDATE __identity SET last = last + inc, used = 1 WHERE tbl = " + tl + "; " +
                "UPDATE " + tq + " SET " + id + " = (SELECT last FROM __identity WHERE tbl = " + tl + ") WHERE _rowid_ = NEW._rowid_; END");
            Run(conn, "CREATE TRIGGER " + Quote(table + "__identity_set") + " AFTER INSERT ON " + tq + " FOR EACH ROW WHEN NEW." + id + " IS NOT NULL BEGIN " +
                "UPDATE __identity SET last = NEW." + id + ", used = 1 WHERE tbl = " + tl + " AND (used = 0 OR (inc > 0 AND NEW." + id + " > last) OR (inc < 0 AND NEW." + id + " < last)); END");
        }
        var stamp = cols.FirstOrDefault(c => c.Kind == "timestamp" && c.Computed == null);
        if (stamp != null)
        {
            // a timestamp (rowversion) column takes the database's next 8-byte value on every insert and update
            string set = "UPDATE __dbts SET last = last + 1; UPDATE " + Quote(table) + " SET " + Quote(stamp.Name) + " = (SELECT unhex(printf('%016X', last)) FROM __dbts) WHERE _rowid_ = NEW._rowid_; END";
            Run(conn, "CREATE TRIGGER " + Quote(table + "__rowversion") + " AFTER INSERT ON " + Quote(table) + " FOR EACH ROW BEGIN " + set);
            Run(conn, "CREATE TRIGGER " + Quote(table + "__rowversion_update") + " AFTER UPDATE ON " + Quote(table) + " FOR EACH ROW BEGIN " + set);
            if (exists) Run(conn, "UPDATE " + Quote(table) + " SET " + Quote(stamp.Name) + " = NULL WHERE " + Quote(stamp.Name) + " IS NULL");
        }
        DeleteCascades(conn, table);
    }

    /// <summary>Foreign keys declared ON DELETE CASCADE delete the child rows through a trigger on the parent table.</summary>
    void DeleteCascades(SqliteConnection conn, string table)
    {
        var fks = new List<(string Name, string Child, string Def)>();
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "SELECT name, parent, definition FROM __objects WHERE type = 'F' AND definition LIKE '%|CASCADE' AND (parent = $1 OR definition LIKE '%|' || $1 || '|%')";
            cmd.Parameters.AddWithValue("$1", table);
            using var r = cmd.ExecuteReader();
            while (r.Read()) fks.Add((r.GetString(0), r.GetString(1), r.GetString(2)));
        }
        foreach (var (name, child, def) in fks)
        {
            var p = def.Split('|');
            var childCols = p[0].Split(',');
            var parentCols = p[2].Length > 0 ? p[2].Split(',') : childCols;
            if (Query(conn, "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = $1", p[1]) == null) continue;
            Run(conn, "DROP TRIGGER IF EXISTS " + Quote(name + "__cascade"));
            Run(conn, "CREATE TRIGGER " + Quote(name + "__cascade") + " AFTER DELETE ON " + Quote(p[1]) + " FOR EACH ROW BEGIN DELETE FROM " + Quote(child) + " WHERE " +
                string.Join(" AND ", childCols.Select((c, i) => Quote(c) + " = OLD." + Quote(parentCols[Math.Min(i, parentCols.Length - 1)]))) + "; END");
        }
    }

    void RegisterAdHocTable(string db, string table)
    {
        var conn = Session.Conn(db);
        Run(conn, "INSERT INTO __objects(name, type, crdate) VALUES ($1, 'U', $2)", table, Now);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT name, type FROM pragma_table_info($1)";
        cmd.Parameters.AddWithValue("$1", table);
        using var r = cmd.ExecuteReader();
        int colid = 1;
        var cols = new List<(string, string)>();
        while (r.Read()) cols.Add((r.GetString(0), r.GetString(1)));
        r.Close();
        foreach (var (n, ty) in cols)
        {
            var t = TType.Parse(ty) ?? (ty.Contains("INT") ? TType.Int : ty == "REAL" ? TType.Float : new TType("nvarchar", -1));
            Run(conn, "INSERT INTO __columns(tbl, name, colid, kind, length, bytes, prec, scale, xtype, nullable, ident, seed, inc) VALUES ($1,$2,$3,$4,$5,$6,$7,$8,$9,1,0,1,1)",
                table, n, colid++, t.Kind, t.Length, t.ByteLength, t.Precision, t.Scale, Catalog.XType(t.Kind));
        }
    }

    void AlterTable(SAlterTable a)
    {
        var (db, _, name) = Translator.Split(a.Name);
        db = ResolveDb(db);
        var conn = Session.Conn(db);
        if (ObjectType(conn, name) != "U") throw new SqlException(4902, "Cannot find the object \"" + name + "\" because it does not exist or you do not have permissions.");
        switch (a.Action)
        {
            case "noop": return;
            case "add":
            {
                int colid = Convert.ToInt32(Query(conn, "SELECT COALESCE(MAX(colid), 0) FROM __columns WHERE tbl = $1", name)) + 1;
                foreach (var c in a.Cols) AddColumn(conn, name, c, colid++);
                foreach (var con in a.Cons) AddConstraint(conn, name, con);
                break;
            }
            case "dropconstraint":
                foreach (var n in a.Names)
                {
                    var type = Query(conn, "SELECT type FROM __objects WHERE name = $1 AND parent = $2", n, name) as string;
                    if (type == null) throw new SqlException(3728, "'" + n + "' is not a constraint.");
                    type = type.Trim();
                    if (type == "D") Run(conn, "UPDATE __columns SET defname = NULL, def = NULL WHERE tbl = $1 AND defname = $2", name, n);
                    if (type is "PK" or "UQ") Run(conn, "DELETE FROM __indexes WHERE tbl = $1 AND name = $2", name, n);
                    if (type == "F") Run(conn, "DROP TRIGGER IF EXISTS " + Quote(n + "__cascade"));
                    Run(conn, "DELETE FROM __objects WHERE name = $1 AND parent = $2", n, name);
                }
                break;
            case "dropcolumn":
                foreach (var n in a.Names)
                {
                    var def = Query(conn, "SELECT COALESCE(defname, '') FROM __columns WHERE tbl = $1 AND name = $2", name, n) as string;
                    if (def == null) throw new SqlException(4924, "ALTER TABLE DROP COLUMN failed because column '" + n + "' does not exist in table '" + name + "'.");
                    if (def.Length > 0) throw new SqlException(5074, "The object '" + def + "' is dependent on column '" + n + "'.");
                    Run(conn, "DELETE FROM __columns WHERE tbl = $1 AND name = $2", name, n);
                }
                break;
            case "altercolumn":
            {
                var c = a.Cols[0];
                if (Query(conn, "SELECT 1 FROM __columns WHERE tbl = $1 AND name = $2", name, c.Name) == null)
                    throw new SqlException(4924, "ALTER TABLE ALTER COLUMN failed because column '" + c.Name + "' does not exist in table '" + name + "'.");
                var t = c.Type;
                Run(conn, "UPDATE __columns SET kind = $1, length = $2, bytes = $3, prec = $4, scale = $5, xtype = $6, nullable = $7, collation = $8 WHERE tbl = $9 AND name = $10",
                    t.Kind, t.Length, t.ByteLength, SysPrec(t), t.Scale, Catalog.XType(t.Kind), c.Nullable ? 1 : 0, c.Collate, name, c.Name);
                break;
            }
        }
        Rebuild(conn, db, name, true);
    }

    void CreateIndex(SCreateIndex s)
    {
        var (db, _, table) = Translator.Split(s.Table);
        if (table.StartsWith('#'))
        {
            Run(Session.Conn(Db), "CREATE " + (s.Unique ? "UNIQUE " : "") + "INDEX temp." + Quote(table + "__" + s.Name) + " ON " + Quote(table) + " (" + string.Join(", ", s.Cols.Select(c => Quote(c.Col) + (c.Desc ? " DESC" : ""))) + ")");
            return;
        }
        db = ResolveDb(db);
        var conn = Session.Conn(db);
        if (ObjectType(conn, table) != "U") throw new SqlException(1088, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
        if (Query(conn, "SELECT 1 FROM __indexes WHERE tbl = $1 AND name = $2", table, s.Name) != null)
            throw new SqlException(1913, "The operation failed because an index or statistics with name '" + s.Name + "' already exists on table '" + table + "'.");
        foreach (var (col, _) in s.Cols)
            if (Query(conn, "SELECT 1 FROM __columns WHERE tbl = $1 AND name = $2", table, col) == null)
                throw new SqlException(1911, "Column name '" + col + "' does not exist in the target table or view.");
        string cols = string.Join(",", s.Cols.Select(c => c.Col + (c.Desc ? " DESC" : "")));
        Run(conn, "INSERT INTO __indexes(name, tbl, kind, cols, isunique, clustered) VALUES ($1, $2, 'IX', $3, $4, $5)", s.Name, table, cols, s.Unique ? 1 : 0, s.Clustered ? 1 : 0);
        Run(conn, "CREATE " + (s.Unique ? "UNIQUE " : "") + "INDEX " + Quote(table + "__" + s.Name) + " ON " + Quote(table) + " (" + IndexCols(cols) + ")");
    }

    // ------------------------------------------------------------ modules

    void CreateModule(SModule m)
    {
        var (db, _, name) = Translator.Split(m.Name);
        db = ResolveDb(db);
        var conn = Session.Conn(db);
        string type;
        Select viewQuery = null;
        switch (m.Kind)
        {
            case "procedure": new Parser(m.Text).Module("procedure"); type = "P"; break;
            case "function":
            {
                var f = new Parser(m.Text).Module("function");
                type = f.Returns != null ? "FN" : f.ReturnsTable == "" ? "IF" : "TF";
                break;
            }
            case "view":
            {
                var toks = Lexer.Tokenize(m.Text);
                int asPos = toks.FindIndex(t => t.Kind == TK.Ident && t.Text.Equals("as", StringComparison.OrdinalIgnoreCase));
                viewQuery = new Parser(m.Text[toks[asPos + 1].Pos..]).SelectQuery();
                type = "V";
                break;
            }
            default: type = "TR"; break;
        }
        var existing = ObjectType(conn, name);
        bool createOnly = m.Text.TrimStart().StartsWith("create", StringComparison.OrdinalIgnoreCase) && !Regex.IsMatch(m.Text, @"^\s*create\s+or\s+alter", RegexOptions.IgnoreCase);
        if (createOnly && existing != null) throw new SqlException(2714, "There is already an object named '" + name + "' in the database.");
        if (!createOnly && !m.Alter && existing != null) throw new SqlException(2714, "There is already an object named '" + name + "' in the database.");
        if (m.Alter && existing == null && !Regex.IsMatch(m.Text, @"^\s*create\s+or\s+alter", RegexOptions.IgnoreCase))
            throw new SqlException(208, "Invalid object name '" + name + "'.");
        if (existing != null) Run(conn, "UPDATE __objects SET definition = $1, type = $2 WHERE name = $3", m.Text, type, name);
        else Run(conn, "INSERT INTO __objects(name, type, definition, crdate) VALUES ($1, $2, $3, $4)", name, type, m.Text, Now);
        if (viewQuery != null)
        {
            Run(conn, "DROP VIEW IF EXISTS " + Quote(name));
            Run(conn, "CREATE VIEW " + Quote(name) + " AS " + new Translator(this, db).Select(viewQuery));
        }
        m_Modules.Remove(db + "\u0001" + name);
    }

    void Drop(SDrop d)
    {
        foreach (var parts in d.Names)
        {
            var (db, _, name) = Translator.Split(parts);
            switch (d.Kind)
            {
                case "table":
                {
                    if (name.StartsWith('#'))
                    {
                        var c0 = Session.Conn(Db);
                        if (Query(c0, "SELECT 1 FROM temp.sqlite_master WHERE name = $1", name) == null)
                        {
                            if (d.IfExists) continue;
                            throw new SqlException(3701, "Cannot drop the table '" + name + "', because it does not exist or you do not have permission.");
                        }
                        Run(c0, "DROP TABLE temp." + Quote(name));
                        continue;
                    }
                    db = ResolveDb(db);
                    var conn = Session.Conn(db);
                    if (ObjectType(conn, name) != "U")
                    {
                        if (d.IfExists) continue;
                        throw new SqlException(3701, "Cannot drop the table '" + name + "', because it does not exist or you do not have permission.");
                    }
                    Run(conn, "DELETE FROM __objects WHERE name = $1 OR parent = $1", name);
                    Run(conn, "DELETE FROM __columns WHERE tbl = $1", name);
                    Run(conn, "DELETE FROM __indexes WHERE tbl = $1", name);
                    Run(conn, "DELETE FROM __identity WHERE tbl = $1", name);
                    Run(conn, "DELETE FROM __extprops WHERE tbl = $1", name);
                    Run(conn, "DROP TABLE IF EXISTS " + Quote(name));
                    break;
                }
                case "procedure": case "function": case "view": case "trigger":
                {
                    db = ResolveDb(db);
                    var conn = Session.Conn(db);
                    var type = ObjectType(conn, name);
                    bool ok = d.Kind switch { "procedure" => type == "P", "function" => type is "FN" or "IF" or "TF", "view" => type == "V", _ => type == "TR" };
                    if (!ok)
                    {
                        if (d.IfExists) continue;
                        throw new SqlException(3701, "Cannot drop the " + d.Kind + " '" + name + "', because it does not exist or you do not have permission.");
                    }
                    Run(conn, "DELETE FROM __objects WHERE name = $1", name);
                    if (type == "V") Run(conn, "DROP VIEW IF EXISTS " + Quote(name));
                    m_Modules.Remove(db + "\u0001" + name);
                    break;
                }
                case "index":
                {
                    string table = d.OnTable != null ? Translator.Split(d.OnTable).Name : parts.Count >= 2 ? parts[^2] : null;
                    db = ResolveDb(d.OnTable != null ? Translator.Split(d.OnTable).Db : null);
                    var conn = Session.Conn(db);
                    if (Query(conn, "SELECT 1 FROM __indexes WHERE tbl = $1 AND name = $2 AND kind = 'IX'", table, name) == null)
                    {
                        if (d.IfExists) continue;
                        throw new SqlException(3701, "Cannot drop the index '" + table + "." + name + "', because it does not exist or you do not have permission.");
                    }
                    Run(conn, "DELETE FROM __indexes WHERE tbl = $1 AND name = $2", table, name);
                    Run(conn, "DROP INDEX IF EXISTS " + Quote(table + "__" + name));
                    break;
                }
                case "database":
                    if (Server.FindDb(name) == null && d.IfExists) continue;
                    Session.ForgetDatabase(name);
                    Server.DropDatabase(name);
                    break;
                case "user": case "role":
                {
                    var conn = Session.Conn(Db);
                    if (Query(conn, "SELECT 1 FROM __principals WHERE name = $1", name) == null)
                    {
                        if (d.IfExists) continue;
                        throw new SqlException(15151, "Cannot drop the " + d.Kind + " '" + name + "', because it does not exist or you do not have permission.");
                    }
                    Run(conn, "DELETE FROM __principals WHERE name = $1", name);
                    Run(conn, "DELETE FROM __rolemembers WHERE role = $1 OR member = $1", name);
                    break;
                }
                case "login": break;
                default: throw new SqlException(102, "Incorrect syntax near '" + d.Kind + "'.");
            }
        }
    }

    // ------------------------------------------------------------ security

    void Security(SSecurity s)
    {
        var conn = Session.Conn(Db);
        switch (s.Kind)
        {
            case "create login": Server.CreateLogin(s.Name, "S", s.Password, s.DefaultDb); break;
            case "create login windows": Server.CreateLogin(s.Name, "U", null, s.DefaultDb); break;
            case "alter login": case "alter login windows": Server.AlterLogin(s.Name, s.Password, s.DefaultDb); break;
            case "create user":
            {
                string login = s.Login ?? s.Name;
                var l = Server.FindLogin(login) ?? throw new SqlException(15007, "'" + login + "' is not a valid login or you do not have permission.");
                if (Query(conn, "SELECT 1 FROM __principals WHERE name = $1", s.Name) != null)
                    throw new SqlException(15023, "User, group, or role '" + s.Name + "' already exists in the current database.");
                Run(conn, "INSERT INTO __principals(name, type, login) VALUES ($1, $2, $3)", s.Name, l.Type == "U" ? "U" : "S", login);
                break;
            }
            case "create role":
                if (Query(conn, "SELECT 1 FROM __principals WHERE name = $1", s.Name) != null)
                    throw new SqlException(15023, "User, group, or role '" + s.Name + "' already exists in the current database.");
                Run(conn, "INSERT INTO __principals(name, type) VALUES ($1, 'R')", s.Name);
                break;
        }
    }

    static object Arg(List<(string Name, object Value, bool Output)> args, int pos, string name)
    {
        foreach (var a in args) if (a.Name != null && a.Name.TrimStart('@').Equals(name, StringComparison.OrdinalIgnoreCase)) return a.Value is DBNull ? null : a.Value;
        if (pos < args.Count && args[pos].Name == null) return args[pos].Value is DBNull ? null : args[pos].Value;
        return null;
    }

    static string ArgText(List<(string Name, object Value, bool Output)> args, int pos, string name) => Values.ToText(Arg(args, pos, name));

    bool SystemProcedure(string name, List<(string Name, object Value, bool Output)> args)
    {
        var conn = name.StartsWith("sp_", StringComparison.OrdinalIgnoreCase) ? Session.Conn(Db) : null;
        switch (name.ToLowerInvariant())
        {
            case "sp_executesql":
            {
                string sql = ArgText(args, 0, "stmt") ?? "";
                string decl = ArgText(args, 1, "params");
                var declared = string.IsNullOrWhiteSpace(decl) ? new List<ProcParam>() : ParamList(decl);
                var frame = new Frame();
                for (int i = 0; i < declared.Count; i++)
                    frame.Vars[declared[i].Name] = new Var { Type = declared[i].Type, Value = Values.Coerce(Arg(args, i + 2, declared[i].Name), declared[i].Type) };
                var saved = m_Frame;
                m_Frame = frame;
                m_Depth++;
                try { Run(new Parser(sql).ParseBatch()); }
                catch (ReturnFromBatch) { }
                finally { m_Frame = saved; m_Depth--; }
                return true;
            }
            case "sp_addextendedproperty": case "sp_updateextendedproperty": case "sp_dropextendedproperty":
            {
                bool drop = name.Equals("sp_dropextendedproperty", StringComparison.OrdinalIgnoreCase);
                int o = drop ? 1 : 2;
                string prop = ArgText(args, 0, "name");
                object value = drop ? null : Arg(args, 1, "value");
                string l1type = ArgText(args, o + 2, "level1type"), l1name = ArgText(args, o + 3, "level1name");
                string l2type = ArgText(args, o + 4, "level2type"), l2name = ArgText(args, o + 5, "level2name");
                string target = l2name ?? l1name ?? "database";
                if (l1name != null && ObjectType(conn, l1name) == null)
                    throw new SqlException(15135, "Object is invalid. Extended properties are not permitted on '" + l1name + "', or the object does not exist.");
                if (l2name != null && Query(conn, "SELECT 1 FROM __columns WHERE tbl = $1 AND name = $2", l1name, l2name) == null)
                    throw new SqlException(15135, "Object is invalid. Extended properties are not permitted on '" + l1name + "." + l2name + "', or the object does not exist.");
                bool exists = Query(conn, "SELECT 1 FROM __extprops WHERE tbl IS $1 AND col IS $2 AND name = $3", l1name, l2type != null ? l2name : null, prop) != null;
                string col = l2type != null ? l2name : null;
                if (name.Equals("sp_addextendedproperty", StringComparison.OrdinalIgnoreCase))
                {
                    if (exists) throw new SqlException(15233, "Property cannot be added. Property '" + prop + "' already exists for '" + target + "'.");
                    Run(conn, "INSERT INTO __extprops(tbl, col, name, value) VALUES ($1, $2, $3, $4)", l1name, col, prop, Values.ToStorage(value));
                }
                else
                {
                    if (!exists) throw new SqlException(15217, "Property cannot be updated or deleted. Property '" + prop + "' does not exist for '" + target + "'.");
                    if (drop) Run(conn, "DELETE FROM __extprops WHERE tbl IS $1 AND col IS $2 AND name = $3", l1name, col, prop);
                    else Run(conn, "UPDATE __extprops SET value = $4 WHERE tbl IS $1 AND col IS $2 AND name = $3", l1name, col, prop, Values.ToStorage(value));
                }
                return true;
            }
            case "sp_addrolemember": case "sp_droprolemember":
            {
                string role = ArgText(args, 0, "rolename"), member = ArgText(args, 1, "membername");
                if (Query(conn, "SELECT 1 FROM __principals WHERE name = $1 AND type = 'R'", role) == null)
                    throw new SqlException(15014, "The role '" + role + "' does not exist in the current database.");
                if (Query(conn, "SELECT 1 FROM __principals WHERE name = $1", member) == null)
                    throw new SqlException(15410, "User or role '" + member + "' does not exist in this database.");
                Run(conn, "DELETE FROM __rolemembers WHERE role = $1 AND member = $2", role, member);
                if (name.Equals("sp_addrolemember", StringComparison.OrdinalIgnoreCase)) Run(conn, "INSERT INTO __rolemembers(role, member) VALUES ($1, $2)", role, member);
                return true;
            }
            case "sp_addlogin": Server.CreateLogin(ArgText(args, 0, "loginame"), "S", ArgText(args, 1, "passwd"), ArgText(args, 2, "defdb")); return true;
            case "sp_defaultdb": Server.AlterLogin(ArgText(args, 0, "loginame"), null, ArgText(args, 1, "defdb")); return true;
            case "sp_password": Server.AlterLogin(ArgText(args, 2, "loginame") ?? Session.User, ArgText(args, 1, "new"), null); return true;
            case "sp_grantdbaccess": case "sp_adduser":
                Security(new SSecurity { Kind = "create user", Name = ArgText(args, 1, name.Equals("sp_adduser", StringComparison.OrdinalIgnoreCase) ? "name_in_db" : "name_in_db") ?? ArgText(args, 0, "loginame"), Login = ArgText(args, 0, "loginame") });
                return true;
            case "sp_addrole": Security(new SSecurity { Kind = "create role", Name = ArgText(args, 0, "rolename") }); return true;
        }
        return false;
    }

    // ------------------------------------------------------------ catalog functions

    public object ObjectId(string name, string type, string curDb)
    {
        var parts = Lexer.Tokenize(name).Where(t => t.Kind is TK.Ident or TK.QIdent || t.Kind == TK.Op && t.Text == ".").ToList();
        var names = new List<string>();
        string cur = null;
        foreach (var t in parts)
        {
            if (t.Kind == TK.Op) { names.Add(cur); cur = null; }
            else cur = t.Text;
        }
        names.Add(cur);
        var (db, _, obj) = Translator.Split(names);
        if (obj == null) return null;
        if (obj.StartsWith('#'))
        {
            var v = Query(Session.Conn(Db), "SELECT rowid FROM temp.sqlite_master WHERE name = $1 AND type = 'table'", obj);
            return v == null ? null : (object)(-1000L - Convert.ToInt64(v));
        }
        var dbi = Server.FindDb(db ?? curDb);
        if (dbi == null) return null;
        var conn = Session.Conn(dbi.Name);
        return type == null
            ? Query(conn, "SELECT id FROM __objects WHERE name = $1", obj)
            : Query(conn, "SELECT id FROM __objects WHERE name = $1 AND type = $2", obj, type.Trim().ToUpperInvariant());
    }

    public object ObjectName(long id, string curDb) => Query(Session.Conn(curDb), "SELECT name FROM __objects WHERE id = $1", id);

    public object ObjectProperty(long id, string prop, string curDb)
    {
        var type = (Query(Session.Conn(curDb), "SELECT type FROM __objects WHERE id = $1", id) as string)?.Trim();
        if (type == null) return null;
        return prop?.ToLowerInvariant() switch
        {
            "isusertable" or "istable" => type == "U" ? 1L : 0L,
            "isprocedure" => type == "P" ? 1L : 0L,
            "isview" => type == "V" ? 1L : 0L,
            "isscalarfunction" => type == "FN" ? 1L : 0L,
            "istablefunction" => type is "IF" or "TF" ? 1L : 0L,
            "isconstraint" => type is "PK" or "UQ" or "F" or "D" or "C" ? 1L : 0L,
            "isprimarykey" => type == "PK" ? 1L : 0L,
            _ => null
        };
    }

    public object IdentCurrent(string name, string curDb)
    {
        var (db, _, obj) = Translator.Split(Lexer.Tokenize(name).Where(t => t.Kind is TK.Ident or TK.QIdent).Select(t => t.Text).ToList());
        var dbi = Server.FindDb(db ?? curDb);
        if (dbi == null) return null;
        var v = Query(Session.Conn(dbi.Name), "SELECT CASE used WHEN 0 THEN last + inc ELSE last END FROM __identity WHERE tbl = $1", obj);
        return v == null ? null : (object)Values.ToDecimal(v);
    }
}
