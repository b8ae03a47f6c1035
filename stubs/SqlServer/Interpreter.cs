// The T-SQL interpreter of the SQL Server stand-in (see Program.cs): runs batches, procedures and
// functions statement by statement over the session's SQLite connections, keeps variables,
// control flow, cursors, the catalog (tables, defaults, keys, indexes, modules, principals,
// extended properties) and writes results, counts and messages as TDS tokens.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class Var { public TType Type; public object Value; }

sealed class Module
{
    public string Db, Name, Kind, Text;
    public List<ProcParam> Params;
    public TType Returns;
    public string ReturnsTable;
    public List<Stmt> Body;
    public Select Inline;
}

sealed class Frame
{
    public Dictionary<string, Var> Vars = new();
    public object ReturnValue;
    public object ScopeIdentity;
}

sealed class Cursor { public Select Query; public List<object[]> Rows; public int Pos; }

enum Flow { Normal, Break, Continue, Return }

sealed class ReturnFromBatch : Exception { }

sealed partial class Interpreter
{
    public readonly Session Session;
    Server Server => Session.Server;
    TdsWriter W => Session.Out;
    Frame m_Frame = new();
    int m_Depth;                        // > 0 inside a procedure (results end with DONEINPROC)
    public bool RpcContext;
    readonly Dictionary<string, Cursor> m_Cursors = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, (string Text, Module Module)> m_Modules = new(StringComparer.OrdinalIgnoreCase);
    List<object[]> m_Capture;           // INSERT ... EXEC collects result rows here
    string m_ErrorMessage; int m_ErrorNumber;

    public Interpreter(Session session) { Session = session; }

    string Db => Session.Db;
    int DoneToken => m_Depth > 0 || RpcContext ? 0xFF : 0xFD;

    // ------------------------------------------------------------ entry points

    public void RunBatch(string sql)
    {
        var stmts = new Parser(sql).ParseBatch();
        var saved = m_Frame;
        m_Frame = new Frame();
        try { Run(stmts); }
        catch (ReturnFromBatch) { }
        finally { m_Frame = saved; }
    }

    /// <summary>Runs an RPC request: sp_executesql, a system procedure or a stored procedure.</summary>
    public void RunRpc(string name, List<TdsParam> ps)
    {
        RpcContext = true;
        try
        {
            int status = 0;
            var outputs = new List<(int Ordinal, TdsParam P, object Value)>();
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string sql = Values.ToText(ps.Count > 0 ? ps[0].Value : null) ?? "";
                var decl = ps.Count > 1 ? Values.ToText(ps[1].Value) : null;
                var declared = string.IsNullOrWhiteSpace(decl) ? new List<ProcParam>() : ParamList(decl);
                var frame = new Frame();
                for (int i = 0; i < declared.Count; i++)
                {
                    var d = declared[i];
                    var given = ps.Skip(2).FirstOrDefault(p => p.Name.TrimStart('@').Equals(d.Name, StringComparison.OrdinalIgnoreCase)) ?? (ps.Count > i + 2 && string.IsNullOrEmpty(ps[i + 2].Name) ? ps[i + 2] : null);
                    frame.Vars[d.Name] = new Var { Type = d.Type, Value = Values.Coerce(given?.Value, d.Type) };
                }
                var saved = m_Frame;
                m_Frame = frame;
                try { Run(new Parser(sql).ParseBatch()); }
                catch (ReturnFromBatch) { }
                finally { m_Frame = saved; }
                for (int i = 2; i < ps.Count; i++)
                    if (ps[i].Output && frame.Vars.TryGetValue(ps[i].Name.TrimStart('@').ToLowerInvariant(), out var v))
                        outputs.Add((i, ps[i], v.Value));
            }
            else
            {
                var args = ps.Select(p => (string.IsNullOrEmpty(p.Name) ? null : p.Name.TrimStart('@').ToLowerInvariant(), (object)p.Value, p.Output)).ToList();
                var result = CallProcedure(Lexer.Tokenize(name).Where(t => t.Kind is TK.Ident or TK.QIdent).Select(t => t.Text).ToList(), args, out var outs);
                status = result;
                for (int i = 0; i < ps.Count; i++)
                    if (ps[i].Output && outs.TryGetValue(ps[i].Name.TrimStart('@').ToLowerInvariant(), out var ov))
                        outputs.Add((i, ps[i], ov));
            }
            W.ReturnStatus(status);
            foreach (var (ord, p, value) in outputs)
                W.ReturnValue(ord, p.Name, p.Type, ToWire(value, p.Type));
        }
        finally { RpcContext = false; }
    }

    static object ToWire(object v, TType t)
    {
        if (Values.IsNull(v)) return DBNull.Value;
        return Values.Coerce(v, t);
    }

    List<ProcParam> ParamList(string decl)
    {
        var p = new Parser("CREATE PROCEDURE __p " + decl + " AS RETURN");
        return p.Module("procedure").Params;
    }

    // ------------------------------------------------------------ statements

    Flow Run(List<Stmt> list)
    {
        foreach (var s in list)
        {
            var f = Exec(s);
            if (f != Flow.Normal) return f;
        }
        return Flow.Normal;
    }

    Flow Exec(Stmt s)
    {
        switch (s)
        {
            case SBlock b: return Run(b.Body);
            case SIf i:
                if (Cond(i.Cond)) return Exec(i.Then);
                return i.Else != null ? Exec(i.Else) : Flow.Normal;
            case SWhile w:
                for (int guard = 0; Cond(w.Cond); guard++)
                {
                    if (guard > 10_000_000) throw new SqlException(50000, "WHILE loop runs too long.");
                    var f = Exec(w.Body);
                    if (f == Flow.Break) break;
                    if (f == Flow.Return) return f;
                }
                return Flow.Normal;
            case SBreak: return Flow.Break;
            case SContinue: return Flow.Continue;
            case SReturn r:
                if (m_Depth == 0 && !RpcContext) throw new ReturnFromBatch();
                m_Frame.ReturnValue = r.E != null ? Eval(r.E) : null;
                return Flow.Return;
            case SDeclare d: Declare(d); return Flow.Normal;
            case SSet st: SetVar(st); return Flow.Normal;
            case SSetOption o:
                if (o.Name == "nocount") Session.NoCount = o.Args.Contains("on");
                return Flow.Normal;
            case SSelect sel: Select(sel.Q); return Flow.Normal;
            case SInsert ins: Insert(ins); return Flow.Normal;
            case SUpdate up: Update(up); return Flow.Normal;
            case SDelete del: Delete(del); return Flow.Normal;
            case SExec ex: ExecStmt(ex); return Flow.Normal;
            case SPrint p: W.Info(0, Values.ToText(Eval(p.E)) ?? ""); return Flow.Normal;
            case SRaiserror re: Raiserror(re); return Flow.Normal;
            case STran t:
                if (t.Kind == "begin") Session.BeginTran();
                else if (t.Kind == "commit") Session.CommitTran();
                else Session.RollbackTran();
                return Flow.Normal;
            case STry tr:
                try { return Run(tr.Try.Body); }
                catch (Exception e) when (e is SqlException || e is SqliteException)
                {
                    var se = Session.Map(e);
                    m_ErrorMessage = se.Message; m_ErrorNumber = se.Number;
                    return Run(tr.Catch.Body);
                }
            case SUse u: Session.UseDatabase(u.Db); return Flow.Normal;
            case SCreateTable ct: Atomic(ct.Name, () => CreateTable(ct)); return Flow.Normal;
            case SAlterTable at: Atomic(at.Name, () => AlterTable(at)); return Flow.Normal;
            case SCreateIndex ci: Atomic(ci.Table, () => CreateIndex(ci)); return Flow.Normal;
            case SModule m: Atomic(m.Name, () => CreateModule(m)); return Flow.Normal;
            case SDrop dr: Atomic(dr.Kind == "database" ? null : dr.Names[0], () => Drop(dr)); return Flow.Normal;
            case SDatabaseOp op: DatabaseOp(op); return Flow.Normal;
            case SCreateDatabase cd:
                if (Session.TranCount > 0) throw new SqlException(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
                Server.CreateDatabase(cd.Name);
                return Flow.Normal;
            case SSecurity sec: Security(sec); return Flow.Normal;
            case STruncate tr2:
            {
                var (db, _, name) = Translator.Split(tr2.Table);
                var t = new Translator(this, Db);
                NonQuery(t, "DELETE FROM " + t.Table(tr2.Table), db ?? Db);
                if (!name.StartsWith('#')) Server.Exec(Session.Conn(db ?? Db), "UPDATE __identity SET last = (SELECT seed - inc FROM __columns WHERE tbl = __identity.tbl AND ident = 1), used = 0 WHERE tbl = '" + name.Replace("'", "''") + "'");
                return Flow.Normal;
            }
            case SCursor c: CursorStmt(c); return Flow.Normal;
            case SNoop: return Flow.Normal;
        }
        throw new SqlException(102, "Unsupported statement.");
    }

    /// <summary>Runs a schema change as one step: the catalog rows and the SQLite objects change together or not at all.</summary>
    void Atomic(List<string> name, Action a)
    {
        string db = name == null ? null : Translator.Split(name).Db;
        if (name == null || Translator.Split(name).Name.StartsWith('#') || (db != null && Server.FindDb(db) == null)) { a(); return; }
        var conn = Session.Conn(db ?? Db);
        Server.Exec(conn, "SAVEPOINT ddl");
        try { a(); }
        catch
        {
            try { Server.Exec(conn, "ROLLBACK TO ddl"); } catch (SqliteException) { }
            try { Server.Exec(conn, "RELEASE ddl"); } catch (SqliteException) { }
            throw;
        }
        Server.Exec(conn, "RELEASE ddl");
    }

    // ------------------------------------------------------------ expressions and variables

    public TType VarType(string name) => m_Frame.Vars.TryGetValue(name, out var v) ? v.Type : null;

    object Eval(Expr e)
    {
        switch (e)
        {
            case ELit l: return l.Value;
            case EVar v: return GetVar(v.Name).Value;
        }
        var t = new Translator(this, Db);
        var sql = "SELECT " + t.Expr(e);
        using var cmd = Prepare(t.Result, sql, Db);
        var r = cmd.ExecuteScalar();
        return r is DBNull ? null : r;
    }

    bool Cond(Expr e)
    {
        var t = new Translator(this, Db);
        var sql = "SELECT CASE WHEN " + t.Expr(e) + " THEN 1 ELSE 0 END";
        using var cmd = Prepare(t.Result, sql, Db);
        return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
    }

    Var GetVar(string name)
    {
        if (!m_Frame.Vars.TryGetValue(name, out var v)) throw new SqlException(137, "Must declare the scalar variable \"@" + name + "\".");
        return v;
    }

    void Declare(SDeclare d)
    {
        if (d.Cursor != null && d.CursorQ != null) { m_Cursors[d.Cursor] = new Cursor { Query = d.CursorQ }; return; }
        foreach (var (name, type, init) in d.Vars)
        {
            if (type.Kind == "table")
            {
                var ct = new SCreateTable { Name = new List<string> { "#@" + name }, Cols = d.TableCols };
                Server.Exec(Session.Conn(Db), "DROP TABLE IF EXISTS temp.\"#@" + name + "\"");
                CreateTable(ct);
                m_Frame.Vars[name] = new Var { Type = type };
                continue;
            }
            m_Frame.Vars[name] = new Var { Type = type, Value = init != null ? Values.Coerce(Eval(init), type) : null };
        }
    }

    void SetVar(SSet s)
    {
        var v = GetVar(s.Var);
        var e = s.E;
        if (s.Op != "=") e = new EBin { Op = s.Op[..1], L = new EVar { Name = s.Var }, R = e };
        v.Value = Values.Coerce(Eval(e), v.Type);
    }

    object Global(string name) => name switch
    {
        "rowcount" => (long)Session.RowCount,
        "identity" => Session.Identity,
        "scope_identity" => m_Frame.ScopeIdentity,
        "error" => 0L,
        "trancount" => (long)Session.TranCount,
        "fetch_status" => (long)Session.FetchStatus,
        "spid" => (long)Session.Spid,
        "error_message" => m_ErrorMessage,
        "error_number" => (long)m_ErrorNumber,
        _ => null
    };

    /// <summary>A SQLite command for translated SQL with the variables it reads bound as parameters.</summary>
    SqliteCommand Prepare(Translated t, string sql, string db)
    {
        var conn = Session.Conn(db);
        if (t.ServerViews.Count > 0) Catalog.FillServerViews(conn, Server, t.ServerViews);
        var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var v in t.Vars)
        {
            if (v[0] == '@') cmd.Parameters.AddWithValue("@__g_" + v[1..], Values.ToStorage(Global(v[1..])));
            else cmd.Parameters.AddWithValue("@" + v, Values.ToStorage(GetVar(v).Value));
        }
        return cmd;
    }

    int NonQuery(Translator t, string sql, string db)
    {
        using var cmd = Prepare(t.Result, sql, db);
        int n = cmd.ExecuteNonQuery();
        Session.RowCount = n;
        return n;
    }

    void Done(int cmd, long rows, bool counted = true)
    {
        if (m_Quiet) return;
        int status = TdsWriter.DoneMore | (counted && !Session.NoCount ? TdsWriter.DoneCount : 0);
        W.Done(DoneToken, status, cmd, rows);
    }

    // ------------------------------------------------------------ queries and DML

    void Select(Select q)
    {
        if (q.Items.Any(i => i.AssignVar != null)) { SelectAssign(q); return; }
        var t = new Translator(this, Db);
        if (q.Into != null)
        {
            var into = q.Into;
            q.Into = null;
            string sql = t.Select(q);
            var (idb, _, iname) = Translator.Split(into);
            if (iname.StartsWith('#')) NonQuery(t, "CREATE TEMP TABLE " + Quote(iname) + " AS " + sql, Db);
            else
            {
                NonQuery(t, "CREATE TABLE " + t.Table(into) + " AS " + sql, Db);
                RegisterAdHocTable(idb ?? Db, iname);
            }
            Session.RowCount = Convert.ToInt32(Scalar(Session.Conn(idb ?? Db), "SELECT count(*) FROM " + (iname.StartsWith('#') ? "temp." + Quote(iname) : Quote(iname))));
            Done(TdsWriter.CmdSelect, Session.RowCount);
            return;
        }
        var tr = t.SelectStatement(q);
        if (q.ForXml != null) { ForXml(q, tr); return; }
        using var cmd = Prepare(tr, tr.Sql, Db);
        using var r = cmd.ExecuteReader();
        SendRows(r, tr);
    }

    void SelectAssign(Select q)
    {
        var copy = new Select
        {
            Distinct = q.Distinct, Top = q.Top, From = q.From, Where = q.Where, GroupBy = q.GroupBy, Having = q.Having, OrderBy = q.OrderBy,
            Items = q.Items.Select(i => new SelItem { E = i.E, Alias = "c" }).ToList()
        };
        var t = new Translator(this, Db);
        var sql = t.Select(copy);
        using var cmd = Prepare(t.Result, sql, Db);
        using var r = cmd.ExecuteReader();
        int n = 0;
        while (r.Read())
        {
            n++;
            for (int i = 0; i < q.Items.Count; i++)
            {
                var v = GetVar(q.Items[i].AssignVar);
                v.Value = Values.Coerce(r.IsDBNull(i) ? null : r.GetValue(i), v.Type);
            }
        }
        Session.RowCount = n;
    }

    void SendRows(SqliteDataReader r, Translated t)
    {
        int n = r.FieldCount;
        var decl = new string[n];
        for (int i = 0; i < n; i++)
            try { decl[i] = r.GetDataTypeName(i); } catch (Exception) { decl[i] = null; }
        var rows = new List<object[]>();
        while (r.Read())
        {
            var a = new object[n];
            r.GetValues(a);
            rows.Add(a);
        }
        Session.RowCount = rows.Count;
        if (m_Capture != null) { m_Capture.AddRange(rows); return; }
        var cols = new List<TdsColumn>();
        for (int i = 0; i < n; i++)
        {
            string name = t.Names != null && i < t.Names.Count ? t.Names[i] : r.GetName(i);
            TType type = null;
            if (decl[i] != null && decl[i] is not ("INTEGER" or "REAL" or "TEXT" or "BLOB")) type = TType.Parse(decl[i]);
            if (type == null && t.Types != null && i < t.Types.Count) type = t.Types[i];
            type ??= ValueType(rows, i);
            if (type.Kind == "sql_variant") type = ValueType(rows, i);
            cols.Add(new TdsColumn { Name = name, Type = type, Plp = rows.Any(row => TdsWriter.NeedsPlp(type, row[i])) });
        }
        W.ColMetadata(cols);
        foreach (var row in rows) W.Row(cols, row);
        Done(TdsWriter.CmdSelect, rows.Count);
    }

    static TType ValueType(List<object[]> rows, int i)
    {
        bool anyLong = false, anyDouble = false, anyText = false, anyBlob = false, big = false;
        foreach (var row in rows)
            switch (row[i])
            {
                case long l: anyLong = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                case double: anyDouble = true; break;
                case string: anyText = true; break;
                case byte[]: anyBlob = true; break;
            }
        if (anyText) return TType.NVarChar;
        if (anyBlob) return TType.VarBinary;
        if (anyDouble) return TType.Float;
        if (anyLong) return big ? TType.BigInt : TType.Int;
        return TType.Int;
    }

    void Insert(SInsert s)
    {
        var (db, _, name) = Translator.Split(s.Table);
        db ??= Db;
        var t = new Translator(this, Db);
        string table = t.Table(s.Table);
        var cols = s.Cols;
        bool temp = name.StartsWith('#');
        if (cols == null && !temp)
        {
            cols = Columns(db, name).Where(c => !c.Ident && c.Computed == null).Select(c => c.Name).ToList();
            if (cols.Count == 0) throw new SqlException(208, "Invalid object name '" + name + "'.");
        }
        string colList = cols != null ? " (" + string.Join(", ", cols.Select(Quote)) + ")" : "";
        int n;
        if (s.Exec != null)
        {
            var rows = new List<object[]>();
            var saved = m_Capture;
            m_Capture = rows;
            try { ExecStmt(s.Exec); } finally { m_Capture = saved; }
            n = 0;
            var conn = Session.Conn(Db);
            foreach (var row in rows)
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "INSERT INTO " + table + colList + " VALUES (" + string.Join(", ", row.Select((_, i) => "$p" + i)) + ")";
                for (int i = 0; i < row.Length; i++) cmd.Parameters.AddWithValue("$p" + i, row[i] ?? DBNull.Value);
                n += cmd.ExecuteNonQuery();
            }
            Session.RowCount = n;
        }
        else if (s.Values != null)
        {
            if (s.Values.Count == 1 && s.Values[0].Count == 0) n = NonQuery(t, "INSERT INTO " + table + " DEFAULT VALUES", Db);
            else n = NonQuery(t, "INSERT INTO " + table + colList + " VALUES " + string.Join(", ", s.Values.Select(r => "(" + string.Join(", ", r.Select(t.Expr)) + ")")), Db);
        }
        else n = NonQuery(t, "INSERT INTO " + table + colList + " " + t.Select(s.Q), Db);
        if (!temp && n > 0) TrackIdentity(db, name);
        Done(TdsWriter.CmdInsert, n);
    }

    void TrackIdentity(string db, string table)
    {
        var ident = Columns(db, table).FirstOrDefault(c => c.Ident);
        if (ident == null) return;
        var conn = Session.Conn(Db);
        string prefix = db.Equals(Db, StringComparison.OrdinalIgnoreCase) ? "" : Quote(Attach(Db, db)) + ".";
        var v = Scalar(conn, "SELECT " + Quote(ident.Name) + " FROM " + prefix + Quote(table) + " WHERE _rowid_ = last_insert_rowid()");
        if (v is DBNull || v == null) return;
        Session.Identity = m_Frame.ScopeIdentity = Values.ToDecimal(v);
    }

    void Update(SUpdate s)
    {
        var t = new Translator(this, Db);
        string target = Translator.Split(s.Table).Name;
        var sets = s.Sets.Where(x => x.Col != null).Select(x => Quote(x.Col[^1]) + " = " + t.Expr(x.E)).ToList();
        if (s.Sets.Any(x => x.Var != null)) throw new SqlException(102, "Variable assignment in UPDATE is not supported by the stand-in.");
        var where = s.Where;
        string sql;
        if (s.From.Count > 0)
        {
            var from = new List<TableSrc>(s.From);
            var found = RemoveTarget(from, target, out var cond);
            if (found != null)
            {
                where = cond == null ? where : where == null ? cond : new EBin { Op = "AND", L = cond, R = where };
                string alias = found.Alias ?? Translator.Split(found.Name).Name;
                sql = "UPDATE " + t.Table(found.Name) + " AS " + Quote(alias) + " SET " + string.Join(", ", sets)
                    + (from.Count > 0 ? " FROM " + string.Join(", ", from.Select(t.From)) : "");
            }
            else sql = "UPDATE " + t.Table(s.Table) + " SET " + string.Join(", ", sets) + " FROM " + string.Join(", ", from.Select(t.From));
        }
        else sql = "UPDATE " + t.Table(s.Table) + " AS " + Quote(target) + " SET " + string.Join(", ", sets);
        if (where != null) sql += " WHERE " + t.Expr(where);
        if (s.Top != null)
        {
            if (s.From.Count > 0) throw new SqlException(102, "UPDATE TOP with FROM is not supported by the stand-in.");
            sql = "UPDATE " + t.Table(s.Table) + " SET " + string.Join(", ", sets) + " WHERE _rowid_ IN (SELECT _rowid_ FROM " + t.Table(s.Table) + " AS " + Quote(target)
                + (where != null ? " WHERE " + t.Expr(where) : "") + " LIMIT " + t.Expr(s.Top) + ")";
        }
        int n = NonQuery(t, sql, Db);
        Done(TdsWriter.CmdUpdate, n);
    }

    /// <summary>Takes the UPDATE target out of its FROM list; the join condition that tied it in is handed back.</summary>
    static TNamed RemoveTarget(List<TableSrc> from, string target, out Expr cond)
    {
        cond = null;
        bool Match(TableSrc x) => x is TNamed n && ((n.Alias ?? Translator.Split(n.Name).Name).Equals(target, StringComparison.OrdinalIgnoreCase));
        for (int i = 0; i < from.Count; i++)
        {
            if (Match(from[i])) { var n = (TNamed)from[i]; from.RemoveAt(i); return n; }
            // walk down the left spine of a join chain
            var joins = new List<TJoin>();
            var cur = from[i];
            while (cur is TJoin j) { joins.Insert(0, j); cur = j.L; }
            if (joins.Count == 0) continue;
            if (Match(cur))
            {
                var first = joins[0];
                if (first.Kind != "INNER" && first.Kind != "CROSS") return null;
                cond = first.On;
                TableSrc rebuilt = first.R;
                foreach (var j in joins.Skip(1)) rebuilt = new TJoin { L = rebuilt, R = j.R, Kind = j.Kind, On = j.On };
                from[i] = rebuilt;
                return (TNamed)cur;
            }
            for (int k = 0; k < joins.Count; k++)
                if (Match(joins[k].R) && joins[k].Kind == "INNER")
                {
                    cond = joins[k].On;
                    TableSrc rebuilt = cur;
                    for (int m = 0; m < joins.Count; m++)
                        if (m != k) rebuilt = new TJoin { L = rebuilt, R = joins[m].R, Kind = joins[m].Kind, On = joins[m].On };
                    from[i] = rebuilt;
                    return (TNamed)joins[k].R;
                }
        }
        return null;
    }

    void Delete(SDelete s)
    {
        var t = new Translator(this, Db);
        string target = Translator.Split(s.Table).Name;
        string sql;
        if (s.From.Count > 0 || s.Top != null)
        {
            string baseTable = t.Table(s.Table);
            if (s.From.Count > 0)
            {
                var named = FindNamed(s.From, target);
                if (named != null) baseTable = t.Table(named.Name);
            }
            sql = "DELETE FROM " + baseTable + " WHERE _rowid_ IN (SELECT " + Quote(target) + "._rowid_ FROM "
                + (s.From.Count > 0 ? string.Join(", ", s.From.Select(t.From)) : t.Table(s.Table) + " AS " + Quote(target))
                + (s.Where != null ? " WHERE " + t.Expr(s.Where) : "") + (s.Top != null ? " LIMIT " + t.Expr(s.Top) : "") + ")";
        }
        else sql = "DELETE FROM " + t.Table(s.Table) + (s.Where != null ? " WHERE " + t.Expr(s.Where) : "");
        int n = NonQuery(t, sql, Db);
        Done(TdsWriter.CmdDelete, n);
    }

    static TNamed FindNamed(IEnumerable<TableSrc> from, string alias)
    {
        foreach (var f in from)
            switch (f)
            {
                case TNamed n when (n.Alias ?? Translator.Split(n.Name).Name).Equals(alias, StringComparison.OrdinalIgnoreCase): return n;
                case TJoin j: { var x = FindNamed(new[] { j.L, j.R }, alias); if (x != null) return x; break; }
            }
        return null;
    }

    void ForXml(Select q, Translated tr)
    {
        // FOR XML PATH('row')[, ROOT('r')][, ELEMENTS [XSINIL]] / RAW / AUTO: one nvarchar(max) column of XML;
        // in PATH mode a column named "@name" is an attribute of the row
        var m = Regex.Match(q.ForXml, @"(path|raw|auto)\s*(?:\(\s*(\S*?)\s*\))?", RegexOptions.IgnoreCase);
        string mode = m.Groups[1].Value.ToLowerInvariant();
        string rowName = m.Groups[2].Success ? m.Groups[2].Value.Trim('\'') : "row";
        var root = Regex.Match(q.ForXml, @"root\s*(?:\(\s*(\S*?)\s*\))?", RegexOptions.IgnoreCase);
        bool xsinil = Regex.IsMatch(q.ForXml, "xsinil", RegexOptions.IgnoreCase);
        bool elements = mode == "path" || Regex.IsMatch(q.ForXml, "elements", RegexOptions.IgnoreCase);
        using var cmd = Prepare(tr, tr.Sql, Db);
        using var r = cmd.ExecuteReader();
        var sb = new StringBuilder();
        while (r.Read())
        {
            if (rowName.Length > 0) sb.Append('<').Append(rowName);
            if (xsinil && rowName.Length > 0) sb.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"");
            var inner = new StringBuilder();
            for (int i = 0; i < r.FieldCount; i++)
            {
                string name = tr.Names != null && i < tr.Names.Count ? tr.Names[i] : r.GetName(i);
                object v = r.IsDBNull(i) ? null : r.GetValue(i);
                if (mode == "path" && name.StartsWith('@')) { if (v != null) sb.Append(' ').Append(name, 1, name.Length - 1).Append("=\"").Append(System.Security.SecurityElement.Escape(Values.ToText(v))).Append('"'); continue; }
                if (!elements) { if (v != null) sb.Append(' ').Append(name).Append("=\"").Append(System.Security.SecurityElement.Escape(Values.ToText(v))).Append('"'); continue; }
                if (v == null) { if (xsinil) inner.Append('<').Append(name).Append(" xsi:nil=\"true\"/>"); continue; }
                string text = Values.ToText(v);
                if (string.IsNullOrEmpty(name) || name == "*") inner.Append(text);
                else inner.Append('<').Append(name).Append('>').Append(System.Security.SecurityElement.Escape(text)).Append("</").Append(name).Append('>');
            }
            if (rowName.Length > 0) sb.Append('>');
            sb.Append(inner);
            if (rowName.Length > 0) sb.Append("</").Append(rowName).Append('>');
        }
        if (root.Success && q.ForXml.Contains("root", StringComparison.OrdinalIgnoreCase))
        {
            string rn = root.Groups[1].Success && root.Groups[1].Value.Length > 0 ? root.Groups[1].Value.Trim('\'') : "root";
            sb.Insert(0, "<" + rn + ">").Append("</" + rn + ">");
        }
        string xml = sb.ToString();
        var cols = new List<TdsColumn> { new() { Name = "XML_F52E2B61-18A1-11d1-B105-00805F49916B", Type = new TType("nvarchar", -1), Plp = true } };
        if (m_Capture != null) { m_Capture.Add(new object[] { xml }); return; }
        W.ColMetadata(cols);
        W.Row(cols, new object[] { xml });
        Done(TdsWriter.CmdSelect, 1);
    }

    static object Scalar(SqliteConnection c, string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }

    public static string Quote(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

    public string Attach(string fromDb, string otherDb) => Session.Attach(fromDb, otherDb);

    // ------------------------------------------------------------ EXEC, procedures, functions

    void ExecStmt(SExec e)
    {
        if (e.Dynamic != null)
        {
            var sql = string.Concat(e.Dynamic.Select(x => Values.ToText(Eval(x)) ?? ""));
            var saved = m_Frame;
            m_Frame = new Frame();
            m_Depth++;
            try { Run(new Parser(sql).ParseBatch()); }
            catch (ReturnFromBatch) { }
            finally { m_Frame = saved; m_Depth--; }
            return;
        }
        var name = e.Proc ?? Lexer.Tokenize(Values.ToText(Eval(e.ProcVar)) ?? "").Where(t => t.Kind is TK.Ident or TK.QIdent).Select(t => t.Text).ToList();
        var args = e.Args.Select(a => (a.Name, a.E == null ? (object)DefaultArg.Value : Eval(a.E), a.Output)).ToList();
        int status = CallProcedure(name, args, out var outs);
        foreach (var a in e.Args)
            if (a.Output && a.E is EVar v)
            {
                int idx = e.Args.IndexOf(a);
                string key = a.Name ?? (m_LastParams != null && idx < m_LastParams.Count ? m_LastParams[idx].Name : null);
                if (key != null && outs.TryGetValue(key, out var ov)) { var target = GetVar(v.Name); target.Value = Values.Coerce(ov, target.Type); }
            }
        if (e.ReturnVar != null) { var rv = GetVar(e.ReturnVar); rv.Value = Values.Coerce((long)status, rv.Type); }
    }

    sealed class DefaultArg { public static readonly DefaultArg Value = new(); }
    List<ProcParam> m_LastParams;

    /// <summary>Calls a system or stored procedure; output parameter values come back by name.</summary>
    int CallProcedure(List<string> nameParts, List<(string Name, object Value, bool Output)> args, out Dictionary<string, object> outs)
    {
        outs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var (db, _, name) = Translator.Split(nameParts);
        if (SystemProcedure(name, args)) return 0;
        var module = FindModule(db ?? Db, name) ?? FindSystemModule(name);
        if (module == null || module.Kind != "P")
            throw new SqlException(2812, "Could not find stored procedure '" + string.Join(".", nameParts.Where(p => p != null)) + "'.");
        var frame = new Frame();
        for (int i = 0; i < module.Params.Count; i++)
        {
            var p = module.Params[i];
            int ai = args.FindIndex(a => a.Name != null && a.Name.TrimStart('@').Equals(p.Name, StringComparison.OrdinalIgnoreCase));
            if (ai < 0 && i < args.Count && args[i].Name == null) ai = i;
            object v;
            if (ai >= 0 && args[ai].Value is not DefaultArg) v = args[ai].Value;
            else if (p.Default != null) v = Eval(p.Default);
            else if (ai < 0 || args[ai].Value is DefaultArg)
            {
                if (p.Output) v = null;
                else throw new SqlException(201, "Procedure or function '" + name + "' expects parameter '@" + p.Name + "', which was not supplied.");
            }
            else v = null;
            frame.Vars[p.Name] = new Var { Type = p.Type, Value = Values.Coerce(v is DBNull ? null : v, p.Type) };
        }
        foreach (var a in args)
            if (a.Name != null && !module.Params.Any(p => p.Name.Equals(a.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase)))
                throw new SqlException(8145, "@" + a.Name.TrimStart('@') + " is not a parameter for procedure " + name + ".");
        if (args.Count > module.Params.Count) throw new SqlException(8144, "Procedure or function " + name + " has too many arguments specified.");
        var saved = m_Frame;
        string savedDb = Session.Db;
        m_Frame = frame;
        m_Depth++;
        if (m_Depth > 32) throw new SqlException(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        try
        {
            if (db != null) Session.Db = Server.FindDb(db)?.Name ?? db;
            Run(module.Body);
        }
        finally
        {
            m_Frame = saved; m_Depth--;
            if (db != null) Session.Db = savedDb;
        }
        foreach (var p in module.Params.Where(p => p.Output)) outs[p.Name] = frame.Vars[p.Name].Value;
        m_LastParams = module.Params;
        return frame.ReturnValue == null ? 0 : (int)Values.ToLong(frame.ReturnValue);
    }

    public object CallFunction(string db, string name, object[] args)
    {
        var module = FindModule(db, name) ?? throw new SqlException(4121, "Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo." + name + "\", or the name is ambiguous.");
        if (module.Kind != "FN") throw new SqlException(4121, "\"dbo." + name + "\" is not a scalar function.");
        var frame = new Frame();
        for (int i = 0; i < module.Params.Count; i++)
        {
            var p = module.Params[i];
            object v = i < args.Length ? args[i] : p.Default != null ? Eval(p.Default) : null;
            frame.Vars[p.Name] = new Var { Type = p.Type, Value = Values.Coerce(v, p.Type) };
        }
        var saved = m_Frame;
        string savedDb = Session.Db;
        m_Frame = frame;
        m_Depth++;
        try
        {
            Session.Db = module.Db;
            Run(module.Body);
        }
        finally { m_Frame = saved; m_Depth--; Session.Db = savedDb; }
        return Values.Coerce(frame.ReturnValue, module.Returns);
    }

    public string InlineFunctionSql(Translator outer, Module m, List<Expr> args)
    {
        var inner = new Translator(this, m.Db);
        inner.Subst = new Dictionary<string, string>();
        for (int i = 0; i < m.Params.Count; i++)
            inner.Subst[m.Params[i].Name] = i < args.Count ? "(" + outer.Expr(args[i]) + ")" : m.Params[i].Default != null ? outer.Expr(m.Params[i].Default) : "NULL";
        var sql = inner.Select(m.Inline);
        foreach (var v in inner.Result.Vars) outer.Result.Vars.Add(v);
        return sql;
    }

    public Module FindModule(string db, string name)
    {
        if (Server.FindDb(db) == null) return null;
        var conn = Session.Conn(db);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT type, definition FROM __objects WHERE name = $n AND type IN ('P','FN','IF','TF')";
        cmd.Parameters.AddWithValue("$n", name);
        using var r = cmd.ExecuteReader();
        if (!r.Read()) return null;
        string type = r.GetString(0).Trim(), text = r.GetString(1);
        string key = db + "\u0001" + name;
        if (m_Modules.TryGetValue(key, out var cached) && cached.Text == text) return cached.Module;
        var (mname, ps, returns, returnsTable, body, inline) = new Parser(text).Module(type == "P" ? "procedure" : "function");
        var module = new Module { Db = Server.FindDb(db).Name, Name = name, Kind = type, Text = text, Params = ps, Returns = returns, ReturnsTable = returnsTable, Body = body, Inline = inline };
        m_Modules[key] = (text, module);
        return module;
    }

    void Raiserror(SRaiserror r)
    {
        var vals = r.Args.Select(Eval).ToList();
        string msg = Values.ToText(vals[0]) ?? "";
        int number = 50000;
        if (vals[0] is long l) { number = (int)l; msg = "Error " + l; }
        int sev = vals.Count > 1 ? (int)Values.ToLong(vals[1]) : 16;
        int k = 3;
        msg = Regex.Replace(msg, @"%[-+ 0#]*\d*(?:\.\d+)?[hl]?([sdiuoxX])", m => k < vals.Count ? Values.ToText(vals[k++]) ?? "(null)" : m.Value);
        if (sev >= 11) throw new SqlException(number, msg, sev);
        W.Info(number, msg);
    }

    void CursorStmt(SCursor c)
    {
        if (!m_Cursors.TryGetValue(c.Name, out var cur)) throw new SqlException(16916, "A cursor with the name '" + c.Name + "' does not exist.");
        switch (c.Kind)
        {
            case "open":
            {
                var t = new Translator(this, Db);
                var tr = t.SelectStatement(cur.Query);
                using var cmd = Prepare(tr, tr.Sql, Db);
                using var r = cmd.ExecuteReader();
                cur.Rows = new List<object[]>();
                while (r.Read()) { var a = new object[r.FieldCount]; r.GetValues(a); cur.Rows.Add(a); }
                cur.Pos = 0;
                break;
            }
            case "fetch":
                if (cur.Rows == null) throw new SqlException(16917, "Cursor is not open.");
                if (cur.Pos >= cur.Rows.Count) { Session.FetchStatus = -1; break; }
                var row = cur.Rows[cur.Pos++];
                for (int i = 0; i < c.Into.Count && i < row.Length; i++)
                {
                    var v = GetVar(c.Into[i].TrimStart('@'));
                    v.Value = Values.Coerce(row[i] is DBNull ? null : row[i], v.Type);
                }
                Session.FetchStatus = 0;
                break;
            case "close": cur.Rows = null; break;
            case "deallocate": m_Cursors.Remove(c.Name); break;
        }
    }
}
