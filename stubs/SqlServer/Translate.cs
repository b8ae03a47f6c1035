// Turns the T-SQL syntax tree into SQLite SQL for the SQL Server stand-in (see Program.cs):
// names and system views, T-SQL functions (mapped to the functions Functions.cs registers),
// TOP, string concatenation, variables as SQLite parameters.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>One translated statement: SQLite text, the variables it reads, the names and types of its result columns.</summary>
sealed class Translated
{
    public string Sql;
    public HashSet<string> Vars = new();
    public List<string> Names;          // result column names when known (no * in the select list)
    public List<TType> Types;           // inferred result column types (null entries when unknown)
    public HashSet<string> ServerViews = new();
}

sealed class Translator
{
    readonly Interpreter m_I;
    readonly Translated m_Out = new();
    public string Db;        // the database the statement runs in
    public Dictionary<string, string> Subst;   // parameters of an inline function, replaced by the caller's argument SQL

    public Translator(Interpreter interp, string db) { m_I = interp; Db = db; }

    public Translated Result => m_Out;

    static string Q(string ident) => "\"" + ident.Replace("\"", "\"\"") + "\"";
    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

    // ------------------------------------------------------------ names

    /// <summary>Server-wide system views, kept as temp tables filled before the statement runs.</summary>
    public static readonly Dictionary<string, string> ServerViewNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sys.databases"] = "sys_databases", ["sysdatabases"] = "sysdatabases", ["sys.sysdatabases"] = "sysdatabases",
        ["sys.server_principals"] = "sys_server_principals", ["sys.sql_logins"] = "sys_server_principals",
        ["syslogins"] = "syslogins", ["sys.syslogins"] = "syslogins",
    };

    /// <summary>Per-database system views (created in every database file by Catalog).</summary>
    public static readonly Dictionary<string, string> DbViewNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sysobjects"] = "sysobjects", ["sys.sysobjects"] = "sysobjects", ["sys.objects"] = "sys_objects", ["sys.all_objects"] = "sys_objects",
        ["sys.tables"] = "sys_tables", ["sys.procedures"] = "sys_procedures", ["sys.views"] = "sys_views",
        ["syscolumns"] = "syscolumns", ["sys.syscolumns"] = "syscolumns", ["sys.columns"] = "sys_columns",
        ["syscomments"] = "syscomments", ["sys.syscomments"] = "syscomments", ["sys.sql_modules"] = "sys_sql_modules",
        ["sysindexes"] = "sysindexes", ["sys.sysindexes"] = "sysindexes", ["sys.indexes"] = "sys_indexes",
        ["sys.extended_properties"] = "sys_extended_properties", ["sysusers"] = "sysusers", ["sys.sysusers"] = "sysusers",
        ["sys.database_principals"] = "sys_database_principals", ["sys.database_role_members"] = "sys_database_role_members",
        ["systypes"] = "systypes", ["sys.types"] = "sys_types", ["sys.schemas"] = "sys_schemas",
        ["information_schema.columns"] = "information_schema_columns", ["information_schema.tables"] = "information_schema_tables",
        ["information_schema.routines"] = "information_schema_routines", ["information_schema.views"] = "information_schema_views",
        ["sys.default_constraints"] = "sys_default_constraints", ["sys.key_constraints"] = "sys_key_constraints",
        ["sys.foreign_keys"] = "sys_foreign_keys",
    };

    /// <summary>Splits [server].[db].[schema].[name] into db (null = current) and name.</summary>
    public static (string Db, string Schema, string Name) Split(List<string> parts)
    {
        string name = parts[^1];
        string schema = parts.Count >= 2 ? parts[^2] : null;
        string db = parts.Count >= 3 ? parts[^3] : null;
        return (db, schema, name);
    }

    public string Table(List<string> parts)
    {
        var (db, schema, name) = Split(parts);
        if (name.StartsWith('#')) return "temp." + Q(name);
        string key = (schema != null && !schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? schema + "." : "") + name;
        if (ServerViewNames.TryGetValue(key, out var sv)) { m_Out.ServerViews.Add(sv); return "temp." + Q(sv); }
        if (DbViewNames.TryGetValue(key, out var dv)) name = dv;
        else if (schema != null && schema.Equals("sys", StringComparison.OrdinalIgnoreCase))
            throw new SqlException(208, "Invalid object name '" + string.Join(".", parts.Where(p => p != null)) + "'.");
        return DbPrefix(db) + Q(name);
    }

    /// <summary>The schema prefix for a database other than the one the statement runs in.</summary>
    public string DbPrefix(string db)
    {
        if (db == null || db.Equals(Db, StringComparison.OrdinalIgnoreCase)) return "";
        return Q(m_I.Attach(Db, db)) + ".";
    }

    // ------------------------------------------------------------ statements

    public Translated SelectStatement(Select q)
    {
        m_Out.Sql = Select(q, true);
        return m_Out;
    }

    public string Select(Select q, bool top = false)
    {
        var sb = new StringBuilder();
        bool compound = q.Next != null;
        string core = SelectCore(q, top && !compound);
        if (compound && q.Top != null) core = "SELECT * FROM (" + core + " LIMIT " + Expr(q.Top) + ")";
        sb.Append(core);
        for (var n = q; n.Next != null; n = n.Next)
        {
            var next = n.Next;
            string nc = SelectCore(next, false);
            if (next.Top != null || next.OrderBy.Count > 0 && next.Next != null) nc = "SELECT * FROM (" + nc + OrderLimit(next) + ")";
            sb.Append(' ').Append(n.SetOp).Append(' ').Append(nc);
        }
        if (compound) sb.Append(OrderLimit(q, compoundOrder: true));
        else sb.Append(OrderLimit(q));
        return sb.ToString();
    }

    string OrderLimit(Select q, bool compoundOrder = false)
    {
        var sb = new StringBuilder();
        if (q.OrderBy.Count > 0)
        {
            sb.Append(" ORDER BY ");
            sb.Append(string.Join(", ", q.OrderBy.Select(o => (compoundOrder && o.E is ECol c ? Q(c.Parts[^1]) : Expr(o.E)) + (o.Desc ? " DESC" : ""))));
        }
        if (q.Top != null && !compoundOrder) sb.Append(" LIMIT ").Append(Expr(q.Top));
        return sb.ToString();
    }

    string SelectCore(Select q, bool record)
    {
        var sb = new StringBuilder("SELECT ");
        if (q.Distinct) sb.Append("DISTINCT ");
        var items = new List<string>();
        bool star = false;
        var names = new List<string>();
        var types = new List<TType>();
        foreach (var it in q.Items)
        {
            if (it.E is EStar s)
            {
                star = true;
                items.Add(s.Qualifier == null || s.Qualifier.Count == 0 ? "*" : Q(s.Qualifier[^1]) + ".*");
                continue;
            }
            string e = Expr(it.E);
            string name = it.Alias ?? (it.E is ECol c ? c.Parts[^1] : "");
            items.Add(e + " AS " + Q(name.Length == 0 ? "__col" + items.Count : name));
            names.Add(name);
            // Only the result columns' types look at the tables' columns.
            m_From = q.From;
            types.Add(TypeOf(it.E));
            m_From = null;
        }
        sb.Append(string.Join(", ", items));
        if (record && !star) { m_Out.Names = names; m_Out.Types = types; }
        if (q.From.Count > 0) sb.Append(" FROM ").Append(string.Join(", ", q.From.Select(From)));
        if (q.Where != null) sb.Append(" WHERE ").Append(Expr(q.Where));
        if (q.GroupBy.Count > 0) sb.Append(" GROUP BY ").Append(string.Join(", ", q.GroupBy.Select(Expr)));
        if (q.Having != null) sb.Append(" HAVING ").Append(Expr(q.Having));
        return sb.ToString();
    }

    public string From(TableSrc t)
    {
        switch (t)
        {
            case TNamed n:
                // unaliased tables keep their own name as alias, so that name.column still resolves
                return Table(n.Name) + " AS " + Q(n.Alias ?? Split(n.Name).Name);
            case TDerived d: return "(" + Select(d.Q) + ") AS " + Q(d.Alias ?? "__derived");
            case TJoin j:
                return From(j.L) + " " + (j.Kind == "CROSS" ? "CROSS JOIN" : j.Kind == "INNER" ? "JOIN" : j.Kind + " JOIN") + " " + From(j.R) + (j.On != null ? " ON " + Expr(j.On) : "");
            case TFunc f: return TableFunction(f);
        }
        throw new SqlException(102, "Unsupported table source.");
    }

    string TableFunction(TFunc f)
    {
        string name = f.Name[^1].ToLowerInvariant();
        if (name == "fn_listextendedproperty")
        {
            // (name, level0type, level0name, level1type, level1name, level2type, level2name)
            var a = f.Args.Select(Expr).ToList();
            while (a.Count < 7) a.Add("NULL");
            string sql = "(SELECT CASE WHEN col IS NULL THEN 'TABLE' ELSE 'COLUMN' END AS objtype, COALESCE(col, tbl) AS objname, name, value FROM "
                + DbPrefix(Split(f.Name).Db) + "__extprops WHERE (" + a[0] + " IS NULL OR name = " + a[0] + ")"
                + " AND (" + a[4] + " IS NULL OR tbl = " + a[4] + ")"
                + " AND ((" + a[5] + " IS NULL AND col IS NULL) OR (" + a[5] + " IS NOT NULL AND col IS NOT NULL AND (" + a[6] + " IS NULL OR col = " + a[6] + "))))";
            return sql + " AS " + Q(f.Alias ?? "fn_listextendedproperty");
        }
        if (name == "string_split" && f.Name.Count == 1)
        {
            // (string, separator): one row per part, in a column "value" (SQLite's json_each over
            // the string made a JSON array); no row for a null string
            var a = f.Args.Select(Expr).ToList();
            string text = "replace(replace(" + a[0] + ", '\\', '\\\\'), '\"', '\\\"')";
            return "(SELECT value FROM json_each('[\"' || replace(" + text + ", " + a[1] + ", '\",\"') || '\"]')) AS " + Q(f.Alias ?? "string_split");
        }
        var (db, _, fn) = Split(f.Name);
        var module = m_I.FindModule(db ?? Db, fn);
        if (module != null && module.Inline != null)
        {
            // inline table-valued function: its query with the arguments bound as parameters of a nested scope
            return "(" + m_I.InlineFunctionSql(this, module, f.Args) + ") AS " + Q(f.Alias ?? fn);
        }
        throw new SqlException(208, "Invalid object name '" + string.Join(".", f.Name.Where(p => p != null)) + "'.");
    }

    // ------------------------------------------------------------ expressions

    public string Expr(Expr e)
    {
        switch (e)
        {
            case ELit l: return Literal(l.Value);
            case EVar v:
                if (Subst != null && Subst.TryGetValue(v.Name, out var arg)) return arg;
                m_Out.Vars.Add(v.Name);
                return "@" + v.Name;
            case EGlobal g: return Global(g.Name);
            case ECol c: return Column(c);
            case EStar: return "*";
            case EUnary u:
                if (u.Op == "NOT") return "NOT (" + Expr(u.E) + ")";
                return u.Op + "(" + Expr(u.E) + ")";
            case EBin b: return Binary(b);
            case EFunc f: return Function(f);
            case ECast c:
            {
                // a date turned into text without a style gets SQL Server's default style
                string style = c.Style != null ? Expr(c.Style) : c.Type.IsString && TypeOf(c.E) is { IsDate: true } ? "0" : "NULL";
                return "tsql_convert(" + Lit(c.Type.ToString()) + ", " + Expr(c.E) + ", " + style + ")";
            }
            case ECase c:
            {
                var sb = new StringBuilder("CASE");
                if (c.Operand != null) sb.Append(' ').Append(Expr(c.Operand));
                foreach (var (w, t) in c.Whens) sb.Append(" WHEN ").Append(Expr(w)).Append(" THEN ").Append(Expr(t));
                if (c.Else != null) sb.Append(" ELSE ").Append(Expr(c.Else));
                return sb.Append(" END").ToString();
            }
            case ESub s: return "(" + Select(s.Q) + ")";
            case EExists x: return "EXISTS (" + Select(x.Q) + ")";
            case EIn i:
                return Expr(i.E) + (i.Not ? " NOT IN (" : " IN (") + (i.Q != null ? Select(i.Q) : string.Join(", ", i.List.Select(Expr))) + ")";
            case EBetween bt: return Expr(bt.E) + (bt.Not ? " NOT BETWEEN " : " BETWEEN ") + Expr(bt.Lo) + " AND " + Expr(bt.Hi);
            case EIsNull n: return "(" + Expr(n.E) + (n.Not ? ") IS NOT NULL" : ") IS NULL");
            case ELike lk:
                return Expr(lk.E) + (lk.Not ? " NOT LIKE " : " LIKE ") + Expr(lk.Pattern) + (lk.Escape != null ? " ESCAPE " + Expr(lk.Escape) : "");
        }
        throw new SqlException(102, "Unsupported expression.");
    }

    public static string Literal(object v) => v switch
    {
        null => "NULL",
        string s => Lit(s),
        long l => l.ToString(CultureInfo.InvariantCulture),
        decimal d => d.ToString(CultureInfo.InvariantCulture),
        double f => f.ToString("R", CultureInfo.InvariantCulture),
        byte[] b => "X'" + Convert.ToHexString(b) + "'",
        _ => Lit(Convert.ToString(v, CultureInfo.InvariantCulture))
    };

    string Global(string name)
    {
        switch (name)
        {
            case "rowcount": case "identity": case "error": case "trancount": case "fetch_status": case "spid":
                m_Out.Vars.Add("@" + name);
                return "@__g_" + name;
            case "version": return Lit("Microsoft SQL Server 2012 stand-in on SQLite");
            case "servername": return Lit(Environment.MachineName);
            case "language": return Lit("us_english");
            case "datefirst": return "7";
            case "options": return "0";
            case "nestlevel": return "1";
        }
        throw new SqlException(137, "Must declare the scalar variable \"@@" + name + "\".");
    }

    string Column(ECol c)
    {
        var parts = c.Parts.Where(p => p != null).ToList();
        if (parts.Count == 1)
        {
            switch (parts[0].ToLowerInvariant())
            {
                case "current_timestamp": return "tsql_getdate()";
                case "system_user": case "current_user": case "session_user": case "user": return "'" + m_I.Session.User + "'";
            }
            return Q(parts[0]);
        }
        return Q(parts[^2]) + "." + Q(parts[^1]);
    }

    string Binary(EBin b)
    {
        string l = Expr(b.L), r = Expr(b.R);
        switch (b.Op)
        {
            case "AND": case "OR": return "(" + l + " " + b.Op + " " + r + ")";
            case "+":
            {
                var lt = TypeOf(b.L); var rt = TypeOf(b.R);
                if (lt != null && lt.IsString || rt != null && rt.IsString) return "(" + l + " || " + r + ")";
                if (lt != null && lt.IsNumeric && rt != null && rt.IsNumeric) return "(" + l + " + " + r + ")";
                return "tsql_add(" + l + ", " + r + ")";
            }
            case "/":
            {
                var lt = TypeOf(b.L); var rt = TypeOf(b.R);
                return "tsql_div(" + l + ", " + r + ")";
            }
            case "^": return "((" + l + " | " + r + ") - (" + l + " & " + r + "))";
            default: return "(" + l + " " + b.Op + " " + r + ")";
        }
    }

    string Function(EFunc f)
    {
        var (db, schema, name) = Split(f.Name);
        string n = name.ToLowerInvariant();
        var a = f.Args.Select(Expr).ToList();
        string A(int i) => i < a.Count ? a[i] : "NULL";
        if (f.Name.Count == 1 || schema == null)
        {
            switch (n)
            {
                case "__default": return "NULL";
                case "isnull": return "ifnull(" + A(0) + ", " + A(1) + ")";
                case "coalesce": case "nullif": case "abs": case "upper": case "lower": case "replace": case "ltrim": case "rtrim":
                case "max": case "min": case "avg": case "sum": case "sign": case "unicode":
                    return n + "(" + (f.Distinct ? "DISTINCT " : "") + string.Join(", ", a) + ")";
                case "count": case "count_big":
                    return "count(" + (f.Star ? "*" : (f.Distinct ? "DISTINCT " : "") + A(0)) + ")";
                case "len": return "tsql_len(" + A(0) + ")";
                case "datalength": return "tsql_datalength(" + A(0) + ")";
                case "getdate": case "sysdatetime": case "current_timestamp": return "tsql_getdate()";
                case "getutcdate": case "sysutcdatetime": return "tsql_getutcdate()";
                case "newid": case "newsequentialid": return "tsql_newid()";
                case "substring": return "substr(" + A(0) + ", " + A(1) + ", " + A(2) + ")";
                case "left": return "substr(" + A(0) + ", 1, " + A(1) + ")";
                case "right": return "tsql_right(" + A(0) + ", " + A(1) + ")";
                case "charindex": return "tsql_charindex(" + A(0) + ", " + A(1) + ", " + A(2) + ")";
                case "round": return "tsql_round(" + A(0) + ", " + A(1) + ")";
                case "floor": return "tsql_floor(" + A(0) + ")";
                case "ceiling": return "tsql_ceiling(" + A(0) + ")";
                case "power": return "tsql_power(" + A(0) + ", " + A(1) + ")";
                case "sqrt": return "tsql_power(" + A(0) + ", 0.5)";
                case "dateadd": return "tsql_dateadd(" + A(0) + ", " + A(1) + ", " + A(2) + ")";
                case "datediff": return "tsql_datediff(" + A(0) + ", " + A(1) + ", " + A(2) + ")";
                case "datepart": return "tsql_datepart(" + A(0) + ", " + A(1) + ")";
                case "year": case "month": case "day": return "tsql_datepart('" + n + "', " + A(0) + ")";
                case "db_id": return "tsql_db_id(" + A(0) + ", " + Lit(Db) + ")";
                case "db_name": return "tsql_db_name(" + A(0) + ", " + Lit(Db) + ")";
                case "object_id": return "tsql_object_id(" + A(0) + ", " + A(1) + ", " + Lit(Db) + ")";
                case "object_name": return "tsql_object_name(" + A(0) + ", " + Lit(Db) + ")";
                case "ident_current": return "tsql_ident_current(" + A(0) + ", " + Lit(Db) + ")";
                case "scope_identity": m_Out.Vars.Add("@scope_identity"); return "@__g_scope_identity";
                case "error_message": m_Out.Vars.Add("@error_message"); return "@__g_error_message";
                case "error_number": m_Out.Vars.Add("@error_number"); return "@__g_error_number";
                case "error_severity": return "16";
                case "error_state": return "1";
                case "error_line": return "1";
                case "error_procedure": return "NULL";
                case "quotename": return "tsql_quotename(" + A(0) + ", " + A(1) + ")";
                case "str": return "tsql_str(" + A(0) + ", " + A(1) + ", " + A(2) + ")";
                case "replicate": return "tsql_replicate(" + A(0) + ", " + A(1) + ")";
                case "space": return "tsql_replicate(' ', " + A(0) + ")";
                case "isnumeric": return "tsql_isnumeric(" + A(0) + ")";
                case "iif": return "CASE WHEN " + A(0) + " THEN " + A(1) + " ELSE " + A(2) + " END";
                case "suser_sname": case "suser_name": case "user_name": case "original_login": return Lit(m_I.Session.User);
                case "host_name": return Lit(Environment.MachineName);
                case "app_name": return Lit(m_I.Session.AppName ?? "");
                case "is_member": case "is_srvrolemember": case "has_dbaccess": return "1";
                case "row_number": case "rank": case "dense_rank":
                    return n + "() OVER (" + (f.Over != null ? (string)((ELit)f.Over[0]).Value : "") + ")";
                case "checksum": case "binary_checksum": return "tsql_checksum(" + string.Join(", ", a) + ")";
                case "serverproperty": return "tsql_serverproperty(" + A(0) + ")";
                case "databasepropertyex": return "NULL";
                case "objectproperty": return "tsql_objectproperty(" + A(0) + ", " + A(1) + ", " + Lit(Db) + ")";
                case "columnproperty": return "NULL";
                case "ascii": return "unicode(" + A(0) + ")";
                case "char": case "nchar": return "char(" + A(0) + ")";
                case "reverse": return "tsql_reverse(" + A(0) + ")";
                case "stuff": return "tsql_stuff(" + A(0) + ", " + A(1) + ", " + A(2) + ", " + A(3) + ")";
                case "patindex": return "tsql_patindex(" + A(0) + ", " + A(1) + ")";
                case "string_agg": return "group_concat(" + A(0) + ", " + A(1) + ")";
                case "rand": return "(abs(random()) % 1000000) / 1000000.0";
            }
        }
        // user-defined scalar function
        var module = m_I.FindModule(db ?? Db, name);
        if (module != null)
            return "tsql_udf(" + Lit(db ?? Db) + ", " + Lit(name) + (a.Count > 0 ? ", " + string.Join(", ", a) : "") + ")";
        throw new SqlException(195, "'" + name + "' is not a recognized built-in function name.");
    }

    // ------------------------------------------------------------ static types

    List<TableSrc> m_From;

    /// <summary>The declared type of a column of the select's tables, for its result columns (max(DateTimeValue) is a datetime).</summary>
    TType ColumnType(ECol c, IEnumerable<TableSrc> from)
    {
        foreach (var t in from ?? Enumerable.Empty<TableSrc>())
        {
            if (t is TJoin j) { var jt = ColumnType(c, new[] { j.L, j.R }); if (jt != null) return jt; continue; }
            if (t is not TNamed n) continue;
            var (db, _, name) = Split(n.Name);
            if (c.Parts.Count > 1 && !string.Equals(c.Parts[^2], n.Alias ?? name, StringComparison.OrdinalIgnoreCase)) continue;
            var col = m_I.Columns(db == null ? Db : m_I.ResolveDb(db), name).FirstOrDefault(x => string.Equals(x.Name, c.Parts[^1], StringComparison.OrdinalIgnoreCase));
            if (col != null) return col.Type;
        }
        return null;
    }

    public TType TypeOf(Expr e)
    {
        switch (e)
        {
            case ECol c: return ColumnType(c, m_From);
            case ELit l:
                return l.Value switch
                {
                    string s => new TType(l.Unicode ? "nvarchar" : "varchar", Math.Max(1, s.Length)),
                    long v => v is >= int.MinValue and <= int.MaxValue ? TType.Int : new TType("decimal", 0, 19, 0),
                    decimal d => new TType("decimal", 0, 38, BitConverter.GetBytes(decimal.GetBits(d)[3])[2]),
                    double => TType.Float,
                    byte[] => new TType("varbinary", 8000),
                    _ => null
                };
            case EVar v: return m_I.VarType(v.Name);
            case EGlobal g: return g.Name is "rowcount" or "error" or "trancount" or "fetch_status" or "spid" or "datefirst" or "options" or "nestlevel" ? TType.Int
                : g.Name == "identity" ? new TType("decimal", 0, 38, 0) : TType.NVarChar;
            case ECast c: return c.Type;
            case ECase c: return c.Whens.Select(w => TypeOf(w.Then)).FirstOrDefault(t => t != null) ?? (c.Else != null ? TypeOf(c.Else) : null);
            case ESub s: return s.Q.Items.Count == 1 && s.Q.Items[0].E is not EStar ? TypeOf(s.Q.Items[0].E) : null;
            case EUnary u: return u.Op == "NOT" ? TType.Bit : TypeOf(u.E);
            case EBin b:
                if (b.Op is "AND" or "OR" or "=" or "<>" or "<" or ">" or "<=" or ">=") return TType.Bit;
                {
                    var lt = TypeOf(b.L); var rt = TypeOf(b.R);
                    if (b.Op == "+" && (lt != null && lt.IsString || rt != null && rt.IsString)) return TType.NVarChar;
                    if (lt == null || rt == null) return null;
                    if (lt.IsInteger && rt.IsInteger) return lt.Kind == "bigint" || rt.Kind == "bigint" ? TType.BigInt : TType.Int;
                    if (lt.Kind == "float" || rt.Kind == "float") return TType.Float;
                    if (lt.IsDate) return lt;
                    if (lt.Kind == "decimal" || rt.Kind == "decimal") return new TType("decimal", 0, 38, Math.Max(lt.Scale, rt.Scale));
                    return lt;
                }
            case EFunc f:
            {
                string n = f.Name[^1].ToLowerInvariant();
                switch (n)
                {
                    case "count": case "len": case "datalength": case "charindex": case "datediff": case "datepart": case "year": case "month": case "day":
                    case "db_id": case "object_id": case "isnumeric": case "row_number": case "rank": case "dense_rank": case "checksum": case "patindex":
                    case "error_number": case "error_severity": case "error_state": case "error_line": case "unicode": case "ascii": case "sign":
                        return TType.Int;
                    case "count_big": return TType.BigInt;
                    case "getdate": case "getutcdate": case "sysdatetime": case "dateadd": case "current_timestamp": return TType.DateTime;
                    case "newid": return TType.Guid;
                    case "scope_identity": case "ident_current": return new TType("decimal", 0, 38, 0);
                    case "isnull": case "coalesce": case "nullif": case "max": case "min": case "abs": case "round": case "floor": case "ceiling":
                        return f.Args.Select(TypeOf).FirstOrDefault(t => t != null);
                    case "sum": { var t = f.Args.Count > 0 ? TypeOf(f.Args[0]) : null; return t != null && t.IsInteger && t.Kind != "bigint" ? TType.Int : t; }
                    case "avg": { var t = f.Args.Count > 0 ? TypeOf(f.Args[0]) : null; return t; }
                    case "db_name": case "object_name": case "quotename": case "upper": case "lower": case "ltrim": case "rtrim": case "replace":
                    case "substring": case "left": case "right": case "str": case "replicate": case "space": case "suser_sname": case "suser_name":
                    case "user_name": case "host_name": case "app_name": case "error_message": case "reverse": case "stuff": case "char": case "nchar":
                    case "string_agg":
                        return TType.NVarChar;
                    case "power": case "sqrt": case "rand": return TType.Float;
                }
                var (db, _, name) = Split(f.Name);
                var m = m_I.FindModule(db ?? Db, name);
                return m?.Returns;
            }
        }
        return null;
    }
}
