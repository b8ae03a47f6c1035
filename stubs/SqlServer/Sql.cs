// T-SQL lexer, syntax tree and parser for the SQL Server stand-in (see Program.cs). It reads the
// statements the project sends: queries, DML, DDL, control flow, procedures and functions.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum TK { Ident, QIdent, Var, Str, Num, Hex, Op, Eof }

sealed class Token
{
    public TK Kind;
    public string Text;     // identifier (unquoted), string contents, operator, number text, variable name without @
    public bool Unicode;
    public int Pos, End;
    public override string ToString() => Kind + ":" + Text;
}

sealed class SqlException : Exception
{
    public int Number, Class;
    public SqlException(int number, string message, int cls = 16) : base(message) { Number = number; Class = cls; }
}

static class Lexer
{
    public static List<Token> Tokenize(string s)
    {
        var list = new List<Token>();
        int i = 0;
        while (true)
        {
            while (i < s.Length)
            {
                if (char.IsWhiteSpace(s[i])) i++;
                else if (s[i] == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; }
                else if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < s.Length && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < s.Length);
                }
                else break;
            }
            if (i >= s.Length) { list.Add(new Token { Kind = TK.Eof, Text = "", Pos = i, End = i }); return list; }
            int start = i;
            char c = s[i];
            var t = new Token { Pos = start };
            if ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'') { t.Unicode = true; i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= s.Length) throw new SqlException(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                t.Kind = TK.Str; t.Text = sb.ToString();
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= s.Length) throw new SqlException(105, "Unclosed quoted identifier.");
                    if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                t.Kind = TK.QIdent; t.Text = sb.ToString();
            }
            else if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2;
                while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                t.Kind = TK.Hex; t.Text = s.Substring(start + 2, i - start - 2);
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                {
                    i += 2;
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                }
                t.Kind = TK.Num; t.Text = s[start..i];
            }
            else if (c == '@')
            {
                i++;
                if (i < s.Length && s[i] == '@') i++;
                while (i < s.Length && IsIdentChar(s[i])) i++;
                t.Kind = TK.Var; t.Text = s[(start + 1)..i].ToLowerInvariant();
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < s.Length && IsIdentChar(s[i])) i++;
                t.Kind = TK.Ident; t.Text = s[start..i];
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "::" or "+=" or "-=" or "*=" or "/=" or "|=" or "&=") { t.Text = two; i += 2; }
                else { t.Text = c.ToString(); i++; }
                t.Kind = TK.Op;
            }
            t.End = i;
            list.Add(t);
        }
    }

    static bool IsIdentChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';
}

// ---------------------------------------------------------------- syntax tree

abstract class Expr { }
sealed class ELit : Expr { public object Value; public bool Unicode; }           // long, decimal, double, string, byte[], null
sealed class EVar : Expr { public string Name; }                                  // local variable, lower-case, no @
sealed class EGlobal : Expr { public string Name; }                               // @@name, lower-case
sealed class ECol : Expr { public List<string> Parts; }
sealed class EStar : Expr { public List<string> Qualifier; }
sealed class EUnary : Expr { public string Op; public Expr E; }                   // - ~ not
sealed class EBin : Expr { public string Op; public Expr L, R; }
sealed class EFunc : Expr { public List<string> Name; public List<Expr> Args = new(); public bool Distinct, Star; public List<Expr> Over; }
sealed class ECast : Expr { public Expr E; public TType Type; public Expr Style; }
sealed class ECase : Expr { public Expr Operand; public List<(Expr When, Expr Then)> Whens = new(); public Expr Else; }
sealed class ESub : Expr { public Select Q; }
sealed class EExists : Expr { public Select Q; }
sealed class EIn : Expr { public Expr E; public List<Expr> List; public Select Q; public bool Not; }
sealed class EBetween : Expr { public Expr E, Lo, Hi; public bool Not; }
sealed class EIsNull : Expr { public Expr E; public bool Not; }
sealed class ELike : Expr { public Expr E, Pattern, Escape; public bool Not; }

sealed class SelItem { public Expr E; public string Alias; public string AssignVar; }
abstract class TableSrc { }
sealed class TNamed : TableSrc { public List<string> Name; public string Alias; }
sealed class TDerived : TableSrc { public Select Q; public string Alias; }
sealed class TFunc : TableSrc { public List<string> Name; public List<Expr> Args; public string Alias; }
sealed class TJoin : TableSrc { public TableSrc L, R; public string Kind; public Expr On; }

sealed class Select
{
    public bool Distinct;
    public Expr Top;
    public List<SelItem> Items = new();
    public List<string> Into;
    public List<TableSrc> From = new();
    public Expr Where, Having;
    public List<Expr> GroupBy = new();
    public List<(Expr E, bool Desc)> OrderBy = new();
    public string SetOp; public Select Next;                 // UNION [ALL] / EXCEPT / INTERSECT
    public string ForXml;                                     // FOR XML PATH('x') name
}

abstract class Stmt { public int Line; }
sealed class SSelect : Stmt { public Select Q; }
sealed class SInsert : Stmt { public List<string> Table; public List<string> Cols; public List<List<Expr>> Values; public Select Q; public SExec Exec; }
sealed class SUpdate : Stmt { public List<string> Table; public List<(List<string> Col, string Var, Expr E)> Sets = new(); public List<TableSrc> From = new(); public Expr Where; public Expr Top; }
sealed class SDelete : Stmt { public List<string> Table; public List<TableSrc> From = new(); public Expr Where; public Expr Top; }
sealed class SDeclare : Stmt { public List<(string Name, TType Type, Expr Init)> Vars = new(); public string Cursor; public Select CursorQ; public List<ColDef> TableCols; }
sealed class SSet : Stmt { public string Var; public string Op; public Expr E; }
sealed class SSetOption : Stmt { public string Name; public List<string> Args = new(); }
sealed class SIf : Stmt { public Expr Cond; public Stmt Then, Else; }
sealed class SBlock : Stmt { public List<Stmt> Body = new(); }
sealed class SWhile : Stmt { public Expr Cond; public Stmt Body; }
sealed class SBreak : Stmt { }
sealed class SContinue : Stmt { }
sealed class SReturn : Stmt { public Expr E; }
sealed class SExec : Stmt { public List<string> Proc; public Expr ProcVar; public List<(string Name, Expr E, bool Output)> Args = new(); public string ReturnVar; public List<Expr> Dynamic; }
sealed class SPrint : Stmt { public Expr E; }
sealed class SRaiserror : Stmt { public List<Expr> Args = new(); }
sealed class STran : Stmt { public string Kind; }
sealed class STry : Stmt { public SBlock Try, Catch; }
sealed class SUse : Stmt { public string Db; }
sealed class SCursor : Stmt { public string Kind; public string Name; public List<string> Into = new(); }

sealed class ColDef
{
    public string Name; public TType Type; public bool Nullable = true; public bool Identity; public long Seed = 1, Inc = 1;
    public string DefaultName, Default; public string Computed; public string Collate; public bool Pk, Unique;
}
sealed class ConDef { public string Name, Kind; public List<(string Col, bool Desc)> Cols = new(); public bool Clustered; public string Default, ForCol; public List<string> RefTable; public List<string> RefCols; public bool Cascade; }
sealed class SCreateTable : Stmt { public List<string> Name; public List<ColDef> Cols = new(); public List<ConDef> Cons = new(); }
sealed class SAlterTable : Stmt { public List<string> Name; public string Action; public List<ColDef> Cols = new(); public List<ConDef> Cons = new(); public List<string> Names = new(); }
sealed class SCreateIndex : Stmt { public string Name; public List<string> Table; public List<(string Col, bool Desc)> Cols = new(); public bool Unique, Clustered; }
sealed class SModule : Stmt { public string Kind; public List<string> Name; public string Text; public bool Alter; }
sealed class SDrop : Stmt { public string Kind; public List<List<string>> Names = new(); public List<string> OnTable; public bool IfExists; }
sealed class SCreateDatabase : Stmt { public string Name; }
/// <summary>BACKUP DATABASE, RESTORE DATABASE / FILELISTONLY, ALTER DATABASE ... SET RECOVERY (Backup.cs).</summary>
sealed class SDatabaseOp : Stmt { public string Kind, Name, Recovery; public Expr Disk; public List<string> Options = new(); public List<(Expr From, Expr To)> Moves = new(); }
sealed class SSecurity : Stmt { public string Kind; public string Name; public string Password; public string Login; public string DefaultDb; }
sealed class STruncate : Stmt { public List<string> Table; }
sealed class SNoop : Stmt { }

// ---------------------------------------------------------------- parser

sealed class Parser
{
    readonly string m_Src;
    readonly List<Token> m_T;
    int m_P;

    public Parser(string src) { m_Src = src; m_T = Lexer.Tokenize(src); }

    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "select","from","where","group","order","having","union","except","intersect","insert","update","delete","set","if","else",
        "begin","end","while","return","declare","exec","execute","print","into","on","join","inner","left","right","full","cross",
        "outer","as","and","or","not","with","option","commit","rollback","create","alter","drop","grant","use","values","raiserror",
        "break","continue","truncate","for","case","when","then","like","in","is","between","exists","null","distinct","top","all",
        "by","asc","desc","fetch","open","close","deallocate","save","waitfor","deny","revoke","goto","output","go","apply","pivot"
    };

    Token Cur => m_T[m_P];
    Token PeekT(int k = 1) => m_T[Math.Min(m_P + k, m_T.Count - 1)];
    Token Next() => m_T[m_P++];
    bool IsKw(string kw, int k = 0) { var t = PeekT(k); return t.Kind == TK.Ident && t.Text.Equals(kw, StringComparison.OrdinalIgnoreCase); }
    bool IsOp(string op, int k = 0) { var t = PeekT(k); return t.Kind == TK.Op && t.Text == op; }
    bool AcceptKw(string kw) { if (IsKw(kw)) { m_P++; return true; } return false; }
    bool AcceptOp(string op) { if (IsOp(op)) { m_P++; return true; } return false; }
    SqlException Syntax() => new(102, "Incorrect syntax near '" + (Cur.Kind == TK.Eof ? "end of batch" : Cur.Text) + "'.");
    void ExpectKw(string kw) { if (!AcceptKw(kw)) throw Syntax(); }
    void ExpectOp(string op) { if (!AcceptOp(op)) throw Syntax(); }
    int LineOf(int pos) { int n = 1; for (int i = 0; i < pos && i < m_Src.Length; i++) if (m_Src[i] == '\n') n++; return n; }

    string Ident()
    {
        var t = Cur;
        if (t.Kind == TK.Ident || t.Kind == TK.QIdent) { m_P++; return t.Text; }
        throw Syntax();
    }

    bool IsName => Cur.Kind == TK.QIdent || (Cur.Kind == TK.Ident && !Reserved.Contains(Cur.Text));

    /// <summary>Multi-part name: a.b.c, a..c, [x].[y].</summary>
    List<string> Name()
    {
        var parts = new List<string> { Ident() };
        while (IsOp("."))
        {
            m_P++;
            while (IsOp(".")) { m_P++; parts.Add(null); }
            parts.Add(Ident());
        }
        return parts;
    }

    public List<Stmt> ParseBatch()
    {
        var list = new List<Stmt>();
        while (Cur.Kind != TK.Eof)
        {
            if (AcceptOp(";")) continue;
            int at = m_P;
            list.Add(Statement());
            if (m_P == at) throw Syntax();
        }
        return list;
    }

    public Stmt Statement()
    {
        int line = LineOf(Cur.Pos);
        var s = StatementCore();
        s.Line = line;
        while (AcceptOp(";")) { }
        return s;
    }

    Stmt StatementCore()
    {
        if (Cur.Kind == TK.Op && Cur.Text == "(" ) return new SSelect { Q = SelectQuery() };
        if (Cur.Kind != TK.Ident) throw Syntax();
        string kw = Cur.Text.ToLowerInvariant();
        switch (kw)
        {
            case "select": case "with": return new SSelect { Q = SelectQuery() };
            case "insert": return Insert();
            case "update": return Update();
            case "delete": return Delete();
            case "declare": return Declare();
            case "set": return SetStmt();
            case "if":
            {
                m_P++;
                var s = new SIf { Cond = Expression() };
                s.Then = Statement();
                if (AcceptKw("else")) s.Else = Statement();
                return s;
            }
            case "while": { m_P++; var s = new SWhile { Cond = Expression() }; s.Body = Statement(); return s; }
            case "begin":
                if (IsKw("tran", 1) || IsKw("transaction", 1) || IsKw("distributed", 1))
                {
                    m_P++; AcceptKw("distributed"); m_P++;
                    if (Cur.Kind == TK.Ident && !Reserved.Contains(Cur.Text) || Cur.Kind == TK.Var) m_P++;
                    return new STran { Kind = "begin" };
                }
                if (IsKw("try", 1))
                {
                    m_P += 2;
                    var t = new STry { Try = BlockUntil("end"), Catch = new SBlock() };
                    ExpectKw("end"); ExpectKw("try"); AcceptOp(";");
                    ExpectKw("begin"); ExpectKw("catch");
                    t.Catch = BlockUntil("end");
                    ExpectKw("end"); ExpectKw("catch");
                    return t;
                }
                {
                    m_P++;
                    var b = BlockUntil("end");
                    ExpectKw("end");
                    return b;
                }
            case "commit": case "rollback":
                m_P++;
                if (AcceptKw("tran") || AcceptKw("transaction") || AcceptKw("work")) { if (Cur.Kind == TK.Ident && !Reserved.Contains(Cur.Text) || Cur.Kind == TK.Var) m_P++; }
                return new STran { Kind = kw };
            case "save": m_P++; m_P++; Next(); return new SNoop();
            case "break": m_P++; return new SBreak();
            case "continue": m_P++; return new SContinue();
            case "return":
            {
                m_P++;
                var r = new SReturn();
                if (StartsExpression()) r.E = Expression();
                return r;
            }
            case "exec": case "execute": m_P++; return Exec();
            case "print": m_P++; return new SPrint { E = Expression() };
            case "raiserror":
            {
                m_P++;
                var r = new SRaiserror();
                bool paren = AcceptOp("(");
                r.Args.Add(Expression());
                while (AcceptOp(",")) r.Args.Add(Expression());
                if (paren) ExpectOp(")");
                if (AcceptKw("with")) { Ident(); while (AcceptOp(",")) Ident(); }
                return r;
            }
            case "use": m_P++; return new SUse { Db = Ident() };
            case "create": case "alter": return CreateOrAlter();
            case "drop": return Drop();
            case "truncate": m_P++; ExpectKw("table"); return new STruncate { Table = Name() };
            case "grant": case "deny": case "revoke":
            {
                // Permissions are not enforced by the stand-in: the statement is read and kept as a no-op.
                m_P++;
                while (Cur.Kind != TK.Eof && !IsOp(";") && !IsKw("to") && !IsKw("from")) m_P++;
                if (AcceptKw("to") || AcceptKw("from")) { do Ident(); while (AcceptOp(",")); }
                if (AcceptKw("with")) { ExpectKw("grant"); ExpectKw("option"); }
                if (AcceptKw("cascade")) { }
                if (AcceptKw("as")) Ident();
                return new SNoop();
            }
            case "open": case "close": case "deallocate":
            {
                m_P++; AcceptKw("global");
                return new SCursor { Kind = kw, Name = Ident() };
            }
            case "fetch":
            {
                m_P++;
                var c = new SCursor { Kind = "fetch" };
                if (AcceptKw("next") || AcceptKw("first") || AcceptKw("prior") || AcceptKw("last")) { }
                AcceptKw("from");
                c.Name = Ident();
                if (AcceptKw("into"))
                {
                    do c.Into.Add(Next().Text); while (AcceptOp(","));
                }
                return c;
            }
            case "waitfor": m_P++; Ident(); Expression(); return new SNoop();
            case "checkpoint": case "dbcc": m_P++; while (Cur.Kind != TK.Eof && !IsOp(";") && !StartsStatement()) m_P++; return new SNoop();
            case "go": m_P++; return new SNoop();
            case "backup": case "restore": return DatabaseOp();
        }
        // A batch that starts with a procedure name calls it.
        if (m_P == 0 || IsKw("sp_addextendedproperty") || IsKw("sp_updateextendedproperty") || IsKw("sp_addrolemember"))
            return Exec();
        throw Syntax();
    }

    bool StartsStatement(int k = 0)
    {
        var t = PeekT(k);
        if (t.Kind != TK.Ident) return false;
        return t.Text.ToLowerInvariant() is "select" or "insert" or "update" or "delete" or "declare" or "set" or "if" or "while" or "begin"
            or "commit" or "rollback" or "return" or "exec" or "execute" or "print" or "raiserror" or "use" or "create" or "alter"
            or "drop" or "grant" or "truncate" or "open" or "close" or "deallocate" or "fetch" or "else" or "end" or "break" or "continue"
            or "backup" or "restore";
    }

    /// <summary>
    /// BACKUP DATABASE n TO DISK = 'f' [WITH ...]; RESTORE FILELISTONLY FROM DISK = 'f';
    /// RESTORE DATABASE n [FROM DISK = 'f'] [WITH MOVE 'l' TO 'p', REPLACE, NORECOVERY, RECOVERY, FILE = 1, ...].
    /// </summary>
    Stmt DatabaseOp()
    {
        var s = new SDatabaseOp { Kind = Ident().ToLowerInvariant() };
        if (s.Kind == "restore" && AcceptKw("filelistonly")) s.Kind = "filelistonly";
        else { if (!AcceptKw("database")) ExpectKw("log"); s.Name = Ident(); }
        if (AcceptKw("to") || AcceptKw("from")) { ExpectKw("disk"); ExpectOp("="); s.Disk = Expression(); }
        if (AcceptKw("with"))
            do
            {
                string option = Ident().ToLowerInvariant();
                if (option == "move") { var from = Expression(); ExpectKw("to"); s.Moves.Add((from, Expression())); }
                else if (AcceptOp("=")) Expression();
                s.Options.Add(option);
            } while (AcceptOp(","));
        return s;
    }

    bool StartsExpression()
    {
        if (Cur.Kind == TK.Eof) return false;
        if (Cur.Kind == TK.Op) return Cur.Text is "(" or "-" or "+" or "~";
        if (Cur.Kind == TK.Ident) return !StartsStatement() && !Reserved.Contains(Cur.Text) || IsKw("case") || IsKw("null") || IsKw("not") || IsKw("exists");
        return true;
    }

    SBlock BlockUntil(string endKw)
    {
        var b = new SBlock();
        while (!IsKw(endKw))
        {
            if (Cur.Kind == TK.Eof) throw Syntax();
            if (AcceptOp(";")) continue;
            b.Body.Add(Statement());
        }
        return b;
    }

    // ------------------------------------------------------------ statements

    SExec Exec()
    {
        var e = new SExec();
        if (IsOp("("))
        {
            m_P++;
            e.Dynamic = new List<Expr> { Expression() };
            while (AcceptOp("+")) e.Dynamic.Add(Expression());
            ExpectOp(")");
            return e;
        }
        if (Cur.Kind == TK.Var && IsOp("=", 1)) { e.ReturnVar = Next().Text; m_P++; }
        if (Cur.Kind == TK.Var) e.ProcVar = new EVar { Name = Next().Text };
        else e.Proc = Name();
        if (StartsStatement() || Cur.Kind == TK.Eof || IsOp(";")) return e;
        do
        {
            string name = null;
            if (Cur.Kind == TK.Var && IsOp("=", 1)) { name = Next().Text; m_P++; }
            Expr v;
            if (IsKw("default")) { m_P++; v = null; }
            else if (Cur.Kind == TK.Ident && !IsKw("null") && !IsOp("(", 1) && !IsOp(".", 1)) v = new ELit { Value = Next().Text };
            else v = Expression();
            bool output = AcceptKw("output") || AcceptKw("out");
            e.Args.Add((name, v, output));
        } while (AcceptOp(","));
        if (AcceptKw("with")) { AcceptKw("recompile"); }
        return e;
    }

    SDeclare Declare()
    {
        m_P++;
        var d = new SDeclare();
        if (Cur.Kind == TK.Ident && (IsKw("cursor", 1) || IsKw("insensitive", 1) || IsKw("scroll", 1)))
        {
            d.Cursor = Ident();
            while (!IsKw("for")) m_P++;
            m_P++;
            d.CursorQ = SelectQuery();
            if (AcceptKw("for")) { ExpectKw("read"); ExpectKw("only"); }
            return d;
        }
        do
        {
            if (Cur.Kind != TK.Var) throw Syntax();
            string name = Next().Text;
            AcceptKw("as");
            if (AcceptKw("table"))
            {
                d.TableCols = new List<ColDef>();
                ExpectOp("(");
                var ct = new SCreateTable();
                TableElements(ct);
                d.TableCols = ct.Cols;
                d.Vars.Add((name, new TType("table"), null));
                continue;
            }
            if (AcceptKw("cursor")) { d.Cursor = name; continue; }
            var type = DataType();
            Expr init = null;
            if (AcceptOp("=")) init = Expression();
            d.Vars.Add((name, type, init));
        } while (AcceptOp(","));
        return d;
    }

    TType DataType()
    {
        var name = Name();
        string n = name[^1];
        if (n.Equals("double", StringComparison.OrdinalIgnoreCase) && AcceptKw("precision")) n = "float";
        if (n.Equals("national", StringComparison.OrdinalIgnoreCase)) { n = Ident(); n = "n" + n; AcceptKw("varying"); }
        var text = new StringBuilder(n);
        if (IsOp("("))
        {
            m_P++;
            text.Append('(');
            text.Append(Next().Text);
            if (AcceptOp(",")) text.Append(',').Append(Next().Text);
            ExpectOp(")");
            text.Append(')');
        }
        var t = TType.Parse(text.ToString());
        if (t == null) throw new SqlException(2715, "Column, parameter, or variable: Cannot find data type " + n + ".");
        return t;
    }

    Stmt SetStmt()
    {
        m_P++;
        if (Cur.Kind == TK.Var)
        {
            var s = new SSet { Var = Next().Text };
            var op = Next();
            if (op.Kind != TK.Op || !(op.Text is "=" or "+=" or "-=" or "*=" or "/=" or "|=" or "&=")) throw Syntax();
            s.Op = op.Text;
            if (IsKw("cursor")) { while (!IsKw("for")) m_P++; m_P++; SelectQuery(); return new SNoop(); }
            s.E = Expression();
            return s;
        }
        var o = new SSetOption { Name = Ident().ToLowerInvariant() };
        if (o.Name == "transaction") { while (Cur.Kind == TK.Ident && !StartsStatement()) m_P++; return o; }
        while (AcceptOp(",")) Ident();
        if (o.Name == "identity_insert") { o.Args.Add(string.Join(".", Name())); }
        while (Cur.Kind != TK.Eof && !IsOp(";") && !StartsStatement()) o.Args.Add(Next().Text.ToLowerInvariant());
        return o;
    }

    Stmt Insert()
    {
        m_P++;
        var s = new SInsert();
        if (IsKw("top")) { m_P++; ExpectOp("("); Expression(); ExpectOp(")"); }
        AcceptKw("into");
        s.Table = Name();
        if (AcceptKw("with")) { ExpectOp("("); while (!AcceptOp(")")) m_P++; }
        if (IsOp("(") && !IsKw("select", 1))
        {
            m_P++;
            s.Cols = new List<string>();
            do s.Cols.Add(Name()[^1]); while (AcceptOp(","));
            ExpectOp(")");
        }
        if (AcceptKw("default")) { ExpectKw("values"); s.Values = new List<List<Expr>> { new() }; return s; }
        if (AcceptKw("values"))
        {
            s.Values = new List<List<Expr>>();
            do
            {
                ExpectOp("(");
                var row = new List<Expr>();
                do row.Add(IsKw("default") ? DefaultMarker() : Expression()); while (AcceptOp(","));
                ExpectOp(")");
                s.Values.Add(row);
            } while (AcceptOp(","));
        }
        else if (IsKw("exec") || IsKw("execute")) { m_P++; s.Exec = Exec(); }
        else s.Q = SelectQuery();
        return s;
    }

    Expr DefaultMarker() { m_P++; return new EFunc { Name = new List<string> { "__default" } }; }

    Stmt Update()
    {
        m_P++;
        var s = new SUpdate();
        if (AcceptKw("top")) { ExpectOp("("); s.Top = Expression(); ExpectOp(")"); }
        s.Table = Name();
        TableHints();
        ExpectKw("set");
        do
        {
            if (Cur.Kind == TK.Var)
            {
                string v = Next().Text;
                ExpectOp("=");
                if (IsName && IsOp("=", 1)) { var col = Name(); m_P++; s.Sets.Add((col, v, Expression())); }
                else s.Sets.Add((null, v, Expression()));
            }
            else
            {
                var col = Name();
                var op = Next();
                Expr e = Expression();
                if (op.Text.Length == 2) e = new EBin { Op = op.Text[..1], L = new ECol { Parts = col }, R = e };
                s.Sets.Add((col, null, e));
            }
        } while (AcceptOp(","));
        if (AcceptKw("from")) s.From = FromList();
        if (AcceptKw("where")) s.Where = Expression();
        return s;
    }

    Stmt Delete()
    {
        m_P++;
        var s = new SDelete();
        if (AcceptKw("top")) { ExpectOp("("); s.Top = Expression(); ExpectOp(")"); }
        AcceptKw("from");
        s.Table = Name();
        TableHints();
        if (AcceptKw("from")) s.From = FromList();
        if (AcceptKw("where")) s.Where = Expression();
        return s;
    }

    void TableHints()
    {
        if (IsKw("with") && IsOp("(", 1)) { m_P += 2; while (!AcceptOp(")")) m_P++; }
    }

    Stmt CreateOrAlter()
    {
        int start = Cur.Pos;
        bool alter = IsKw("alter");
        m_P++;
        if (AcceptKw("or")) { ExpectKw("alter"); alter = true; }
        string what = Ident().ToLowerInvariant();
        bool unique = false, clustered = false;
        while (what is "unique" or "clustered" or "nonclustered")
        {
            if (what == "unique") unique = true;
            if (what == "clustered") clustered = true;
            what = Ident().ToLowerInvariant();
        }
        switch (what)
        {
            case "proc": case "procedure": case "function": case "view": case "trigger":
            {
                var name = Name();
                var text = m_Src[start..];
                m_P = m_T.Count - 1;
                return new SModule { Kind = what == "proc" ? "procedure" : what, Name = name, Text = text.TrimEnd(), Alter = alter };
            }
            case "table":
            {
                if (alter) return AlterTable();
                var s = new SCreateTable { Name = Name() };
                ExpectOp("(");
                TableElements(s);
                while (AcceptKw("on") || AcceptKw("textimage_on")) Ident();
                if (AcceptKw("with")) { ExpectOp("("); while (!AcceptOp(")")) m_P++; }
                return s;
            }
            case "index":
            {
                var s = new SCreateIndex { Name = Ident(), Unique = unique, Clustered = clustered };
                ExpectKw("on");
                s.Table = Name();
                ExpectOp("(");
                do { var c = Ident(); bool desc = AcceptKw("desc"); if (!desc) AcceptKw("asc"); s.Cols.Add((c, desc)); } while (AcceptOp(","));
                ExpectOp(")");
                SkipIndexOptions();
                return s;
            }
            case "database":
            {
                var s = new SCreateDatabase { Name = Ident() };
                if (alter && IsKw("set") && IsKw("recovery", 1))
                {
                    m_P += 2;
                    return new SDatabaseOp { Kind = "recovery", Name = s.Name, Recovery = Ident().ToUpperInvariant() };
                }
                if (alter)
                {
                    while (Cur.Kind != TK.Eof && !IsOp(";")) m_P++;
                    return new SNoop();
                }
                while (Cur.Kind != TK.Eof && !IsOp(";") && !StartsStatement()) m_P++;
                return s;
            }
            case "login": case "user": case "role": case "schema":
            {
                var s = new SSecurity { Kind = (alter ? "alter " : "create ") + what, Name = Ident() };
                while (Cur.Kind != TK.Eof && !IsOp(";") && !StartsStatement())
                {
                    if (AcceptKw("password")) { ExpectOp("="); s.Password = Next().Text; }
                    else if (AcceptKw("login")) { s.Login = Ident(); }
                    else if (AcceptKw("default_database")) { ExpectOp("="); s.DefaultDb = Ident(); }
                    else if (AcceptKw("windows")) s.Kind += " windows";
                    else m_P++;
                }
                return s;
            }
        }
        throw Syntax();
    }

    void SkipIndexOptions()
    {
        if (AcceptKw("include")) { ExpectOp("("); while (!AcceptOp(")")) m_P++; }
        if (AcceptKw("where")) Expression();
        if (AcceptKw("with")) { ExpectOp("("); int depth = 1; while (depth > 0) { if (IsOp("(")) depth++; if (IsOp(")")) depth--; m_P++; } }
        if (AcceptKw("on")) Ident();
    }

    void TableElements(SCreateTable s)
    {
        do
        {
            if (IsKw("constraint") || IsKw("primary") || IsKw("unique") || IsKw("foreign") || IsKw("check") || IsKw("index"))
                s.Cons.Add(Constraint(null));
            else
                s.Cols.Add(ColumnDef(s.Cons));
        } while (AcceptOp(","));
        ExpectOp(")");
    }

    string RawParenText()
    {
        // Returns the source text inside a parenthesised group starting at the current "(".
        ExpectOp("(");
        int depth = 1, from = Cur.Pos, to = from;
        while (depth > 0)
        {
            if (Cur.Kind == TK.Eof) throw Syntax();
            if (IsOp("(")) depth++;
            if (IsOp(")")) { depth--; if (depth == 0) { to = Cur.Pos; m_P++; break; } }
            m_P++;
        }
        return m_Src[from..to].Trim();
    }

    ColDef ColumnDef(List<ConDef> cons)
    {
        var c = new ColDef { Name = Ident() };
        if (AcceptKw("as"))
        {
            if (IsOp("(") && (IsOp(",", 0) || true))
            {
                int from = Cur.Pos;
                Expression();
                c.Computed = m_Src[from..m_T[m_P - 1].End].Trim();
            }
            else
            {
                int from = Cur.Pos;
                Expression();
                c.Computed = m_Src[from..m_T[m_P - 1].End].Trim();
            }
            AcceptKw("persisted");
            AcceptKw("not"); AcceptKw("null");
            return c;
        }
        c.Type = DataType();
        while (true)
        {
            if (AcceptKw("collate")) c.Collate = Ident();
            else if (AcceptKw("null")) c.Nullable = true;
            else if (IsKw("not") && IsKw("null", 1)) { m_P += 2; c.Nullable = false; }
            else if (AcceptKw("identity"))
            {
                c.Identity = true; c.Nullable = false;
                if (AcceptOp("("))
                {
                    c.Seed = (long)decimal.Parse(SignedNumber(), CultureInfo.InvariantCulture);
                    ExpectOp(",");
                    c.Inc = (long)decimal.Parse(SignedNumber(), CultureInfo.InvariantCulture);
                    ExpectOp(")");
                }
            }
            else if (AcceptKw("rowguidcol") || AcceptKw("sparse") || AcceptKw("persisted")) { }
            else if (IsKw("constraint") || IsKw("default") || IsKw("primary") || IsKw("unique") || IsKw("references") || IsKw("check") || IsKw("foreign"))
            {
                var con = Constraint(c.Name);
                if (con.Kind == "D") { c.DefaultName = con.Name; c.Default = con.Default; }
                else cons.Add(con);
            }
            else break;
        }
        return c;
    }

    string SignedNumber() { var neg = AcceptOp("-"); return (neg ? "-" : "") + Next().Text; }

    ConDef Constraint(string column)
    {
        var c = new ConDef();
        if (AcceptKw("constraint")) c.Name = Ident();
        if (AcceptKw("primary")) { ExpectKw("key"); c.Kind = "PK"; }
        else if (AcceptKw("unique")) c.Kind = "UQ";
        else if (AcceptKw("default"))
        {
            c.Kind = "D";
            if (IsOp("(")) c.Default = "(" + RawParenText() + ")";
            else { int from = Cur.Pos; var e = Primary(); c.Default = m_Src[from..m_T[m_P - 1].End]; }
            c.ForCol = column;
            if (AcceptKw("for")) c.ForCol = Ident();
            return c;
        }
        else if (AcceptKw("check")) { c.Kind = "C"; RawParenText(); return c; }
        else if (AcceptKw("foreign") || IsKw("references"))
        {
            c.Kind = "F";
            if (AcceptKw("key")) { ExpectOp("("); do c.Cols.Add((Ident(), false)); while (AcceptOp(",")); ExpectOp(")"); }
            else c.Cols.Add((column, false));
            ExpectKw("references");
            c.RefTable = Name();
            if (AcceptOp("(")) { c.RefCols = new List<string>(); do c.RefCols.Add(Ident()); while (AcceptOp(",")); ExpectOp(")"); }
            while (AcceptKw("on"))
            {
                Ident(); // delete / update
                if (AcceptKw("cascade")) c.Cascade = true;
                else if (AcceptKw("no")) ExpectKw("action");
                else if (AcceptKw("set")) Ident();
            }
            AcceptKw("not"); AcceptKw("for"); AcceptKw("replication");
            return c;
        }
        else if (AcceptKw("index")) { c.Kind = "IX"; Ident(); }
        else throw Syntax();
        if (AcceptKw("clustered")) c.Clustered = true; else AcceptKw("nonclustered");
        if (IsOp("("))
        {
            m_P++;
            do { var col = Ident(); bool desc = AcceptKw("desc"); if (!desc) AcceptKw("asc"); c.Cols.Add((col, desc)); } while (AcceptOp(","));
            ExpectOp(")");
        }
        else if (column != null) c.Cols.Add((column, false));
        SkipIndexOptions();
        return c;
    }

    Stmt AlterTable()
    {
        var s = new SAlterTable { Name = Name() };
        if (AcceptKw("with")) { AcceptKw("nocheck"); AcceptKw("check"); }
        if (AcceptKw("nocheck") || AcceptKw("check")) { AcceptKw("constraint"); Ident(); s.Action = "noop"; return s; }
        if (AcceptKw("add"))
        {
            do
            {
                if (IsKw("constraint") || IsKw("primary") || IsKw("unique") || IsKw("foreign") || IsKw("default") || IsKw("check"))
                {
                    s.Cons.Add(Constraint(null));
                }
                else s.Cols.Add(ColumnDef(s.Cons));
            } while (AcceptOp(","));
            s.Action = "add";
            return s;
        }
        if (AcceptKw("drop"))
        {
            if (AcceptKw("column")) { s.Action = "dropcolumn"; do s.Names.Add(Ident()); while (AcceptOp(",")); return s; }
            AcceptKw("constraint");
            s.Action = "dropconstraint";
            do s.Names.Add(Ident()); while (AcceptOp(","));
            return s;
        }
        if (AcceptKw("alter"))
        {
            ExpectKw("column");
            var c = new ColDef { Name = Ident(), Type = DataType() };
            while (true)
            {
                if (AcceptKw("collate")) c.Collate = Ident();
                else if (AcceptKw("null")) c.Nullable = true;
                else if (IsKw("not") && IsKw("null", 1)) { m_P += 2; c.Nullable = false; }
                else break;
            }
            s.Action = "altercolumn";
            s.Cols.Add(c);
            return s;
        }
        throw Syntax();
    }

    Stmt Drop()
    {
        m_P++;
        var s = new SDrop { Kind = Ident().ToLowerInvariant() };
        if (s.Kind == "proc") s.Kind = "procedure";
        if (IsKw("if") && IsKw("exists", 1)) { m_P += 2; s.IfExists = true; }
        do
        {
            s.Names.Add(Name());
            if (s.Kind == "index" && AcceptKw("on")) s.OnTable = Name();
        } while (AcceptOp(","));
        if (s.Kind == "database") { }
        return s;
    }

    // ------------------------------------------------------------ queries

    public Select SelectQuery()
    {
        if (IsKw("with") && !IsOp("(", 1)) throw new SqlException(102, "Common table expressions are not supported by the stand-in.");
        Select q;
        if (AcceptOp("(")) { q = SelectQuery(); ExpectOp(")"); }
        else q = SelectCore();
        if (IsKw("union") || IsKw("except") || IsKw("intersect"))
        {
            string op = Next().Text.ToUpperInvariant();
            if (AcceptKw("all")) op += " ALL";
            q.SetOp = op;
            q.Next = SelectQuery();
            // ORDER BY of the last member applies to the whole query
            if (q.Next.OrderBy.Count > 0 && q.Next.Next == null) { q.OrderBy = q.Next.OrderBy; q.Next.OrderBy = new(); }
            return q;
        }
        if (AcceptKw("order"))
        {
            ExpectKw("by");
            do { var e = Expression(); bool desc = AcceptKw("desc"); if (!desc) AcceptKw("asc"); q.OrderBy.Add((e, desc)); } while (AcceptOp(","));
        }
        if (AcceptKw("for"))
        {
            ExpectKw("xml");
            var sb = new StringBuilder();
            int depth = 0;
            while (Cur.Kind != TK.Eof && !(depth == 0 && IsOp(")")) && !IsOp(";") && !StartsStatement())
            {
                if (IsOp("(")) depth++;
                if (IsOp(")")) depth--;
                sb.Append(Cur.Kind == TK.Str ? "'" + Cur.Text + "'" : Cur.Text).Append(' ');
                m_P++;
            }
            q.ForXml = sb.ToString();
        }
        if (AcceptKw("option")) RawParenText();
        return q;
    }

    Select SelectCore()
    {
        ExpectKw("select");
        var q = new Select();
        if (AcceptKw("distinct")) q.Distinct = true; else AcceptKw("all");
        if (AcceptKw("top"))
        {
            if (AcceptOp("(")) { q.Top = Expression(); ExpectOp(")"); }
            else q.Top = Primary();
            if (AcceptKw("percent")) throw new SqlException(102, "TOP PERCENT is not supported by the stand-in.");
            if (AcceptKw("with")) ExpectKw("ties");
        }
        do
        {
            var item = new SelItem();
            if (Cur.Kind == TK.Var && IsOp("=", 1)) { item.AssignVar = Next().Text; m_P++; }
            else if (IsOp("*")) { m_P++; item.E = new EStar(); q.Items.Add(item); continue; }
            else if ((Cur.Kind == TK.Ident || Cur.Kind == TK.QIdent) && IsOp("=", 1) && Cur.Kind != TK.Var && !IsOp("=", 2))
            {
                // alias = expression
                item.Alias = Next().Text; m_P++;
            }
            item.E = Expression();
            if (item.E is ECol col && col.Parts[^1] == "*") item.E = new EStar { Qualifier = col.Parts.Take(col.Parts.Count - 1).ToList() };
            if (AcceptKw("as")) item.Alias = Cur.Kind == TK.Str ? Next().Text : Ident();
            else if (Cur.Kind == TK.Str) item.Alias = Next().Text;
            else if (IsName) item.Alias = Ident();
            q.Items.Add(item);
        } while (AcceptOp(","));
        if (AcceptKw("into")) q.Into = Name();
        if (AcceptKw("from")) q.From = FromList();
        if (AcceptKw("where")) q.Where = Expression();
        if (AcceptKw("group")) { ExpectKw("by"); do q.GroupBy.Add(Expression()); while (AcceptOp(",")); }
        if (AcceptKw("having")) q.Having = Expression();
        return q;
    }

    List<TableSrc> FromList()
    {
        var list = new List<TableSrc>();
        do list.Add(JoinedTable()); while (AcceptOp(","));
        return list;
    }

    TableSrc JoinedTable()
    {
        var left = TableSource();
        while (true)
        {
            string kind;
            if (AcceptKw("join")) kind = "INNER";
            else if (IsKw("inner")) { m_P++; ExpectKw("join"); kind = "INNER"; }
            else if (IsKw("left") || IsKw("right") || IsKw("full")) { kind = Next().Text.ToUpperInvariant(); AcceptKw("outer"); ExpectKw("join"); }
            else if (IsKw("cross") && IsKw("join", 1)) { m_P += 2; kind = "CROSS"; }
            else if ((IsKw("cross") || IsKw("outer")) && IsKw("apply", 1)) throw new SqlException(102, "APPLY is not supported by the stand-in.");
            else return left;
            var right = TableSource();
            Expr on = null;
            if (kind != "CROSS") { ExpectKw("on"); on = Expression(); }
            left = new TJoin { L = left, R = right, Kind = kind, On = on };
        }
    }

    TableSrc TableSource()
    {
        TableSrc t;
        if (IsOp("("))
        {
            m_P++;
            if (IsKw("select") || IsKw("with") || IsOp("("))
            {
                var q = SelectQuery();
                ExpectOp(")");
                t = new TDerived { Q = q };
            }
            else { t = JoinedTable(); ExpectOp(")"); return t; }
        }
        else
        {
            AcceptOp("::");
            var name = Name();
            if (IsOp("("))
            {
                m_P++;
                var args = new List<Expr>();
                if (!IsOp(")")) do args.Add(Expression()); while (AcceptOp(","));
                ExpectOp(")");
                t = new TFunc { Name = name, Args = args };
            }
            else t = new TNamed { Name = name };
        }
        string alias = null;
        if (AcceptKw("as")) alias = Ident();
        else if (IsName && !IsKw("with")) alias = Ident();
        if (IsKw("with") && IsOp("(", 1)) TableHints();
        else if (IsOp("(") && (IsKw("nolock", 1) || IsKw("updlock", 1) || IsKw("rowlock", 1) || IsKw("holdlock", 1) || IsKw("readpast", 1))) { m_P++; while (!AcceptOp(")")) m_P++; }
        switch (t)
        {
            case TNamed n: n.Alias = alias; break;
            case TDerived d: d.Alias = alias; break;
            case TFunc f: f.Alias = alias; break;
        }
        return t;
    }

    // ------------------------------------------------------------ expressions

    public Expr Expression() => Or();

    Expr Or()
    {
        var e = And();
        while (AcceptKw("or")) e = new EBin { Op = "OR", L = e, R = And() };
        return e;
    }

    Expr And()
    {
        var e = Not();
        while (AcceptKw("and")) e = new EBin { Op = "AND", L = e, R = Not() };
        return e;
    }

    Expr Not()
    {
        if (AcceptKw("not")) return new EUnary { Op = "NOT", E = Not() };
        return Predicate();
    }

    Expr Predicate()
    {
        if (IsKw("exists")) { m_P++; ExpectOp("("); var q = SelectQuery(); ExpectOp(")"); return new EExists { Q = q }; }
        var e = Additive();
        while (true)
        {
            bool not = false;
            int save = m_P;
            if (AcceptKw("not")) not = true;
            if (AcceptKw("is"))
            {
                bool n = AcceptKw("not");
                ExpectKw("null");
                e = new EIsNull { E = e, Not = n };
                continue;
            }
            if (AcceptKw("like"))
            {
                var l = new ELike { E = e, Pattern = Additive(), Not = not };
                if (AcceptKw("escape")) l.Escape = Additive();
                e = l;
                continue;
            }
            if (AcceptKw("between"))
            {
                var lo = Additive(); ExpectKw("and"); var hi = Additive();
                e = new EBetween { E = e, Lo = lo, Hi = hi, Not = not };
                continue;
            }
            if (AcceptKw("in"))
            {
                ExpectOp("(");
                var i = new EIn { E = e, Not = not };
                if (IsKw("select")) i.Q = SelectQuery();
                else { i.List = new List<Expr>(); do i.List.Add(Expression()); while (AcceptOp(",")); }
                ExpectOp(")");
                e = i;
                continue;
            }
            if (not) { m_P = save; return e; }
            if (Cur.Kind == TK.Op && Cur.Text is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=" or "!<" or "!>")
            {
                string op = Next().Text;
                op = op switch { "!=" => "<>", "!<" => ">=", "!>" => "<=", _ => op };
                if (IsKw("all") || IsKw("any") || IsKw("some")) throw new SqlException(102, "ALL/ANY comparisons are not supported by the stand-in.");
                e = new EBin { Op = op, L = e, R = Additive() };
                continue;
            }
            return e;
        }
    }

    Expr Additive()
    {
        var e = Multiplicative();
        while (Cur.Kind == TK.Op && Cur.Text is "+" or "-" or "&" or "|" or "^")
        {
            string op = Next().Text;
            e = new EBin { Op = op, L = e, R = Multiplicative() };
        }
        return e;
    }

    Expr Multiplicative()
    {
        var e = Unary();
        while (Cur.Kind == TK.Op && Cur.Text is "*" or "/" or "%")
        {
            string op = Next().Text;
            e = new EBin { Op = op, L = e, R = Unary() };
        }
        return e;
    }

    Expr Unary()
    {
        if (AcceptOp("-"))
        {
            var inner = Unary();
            if (inner is ELit l && l.Value is long lv) return new ELit { Value = -lv };
            if (inner is ELit l2 && l2.Value is decimal dv) return new ELit { Value = -dv };
            if (inner is ELit l3 && l3.Value is double fv) return new ELit { Value = -fv };
            return new EUnary { Op = "-", E = inner };
        }
        if (AcceptOp("+")) return Unary();
        if (AcceptOp("~")) return new EUnary { Op = "~", E = Unary() };
        return Primary();
    }

    Expr Primary()
    {
        var t = Cur;
        switch (t.Kind)
        {
            case TK.Num:
                m_P++;
                if (t.Text.Contains('e') || t.Text.Contains('E')) return new ELit { Value = double.Parse(t.Text, CultureInfo.InvariantCulture) };
                if (t.Text.Contains('.')) return new ELit { Value = decimal.Parse(t.Text, CultureInfo.InvariantCulture) };
                if (long.TryParse(t.Text, NumberStyles.None, CultureInfo.InvariantCulture, out var lv)) return new ELit { Value = lv };
                return new ELit { Value = decimal.Parse(t.Text, CultureInfo.InvariantCulture) };
            case TK.Str: m_P++; return new ELit { Value = t.Text, Unicode = t.Unicode };
            case TK.Hex: m_P++; return new ELit { Value = Convert.FromHexString(t.Text.Length % 2 == 1 ? "0" + t.Text : t.Text) };
            case TK.Var:
                m_P++;
                if (t.Text.StartsWith('@')) return new EGlobal { Name = t.Text[1..] };
                return new EVar { Name = t.Text };
            case TK.Op:
                if (t.Text == "(")
                {
                    m_P++;
                    if (IsKw("select") || IsKw("with")) { var q = SelectQuery(); ExpectOp(")"); return new ESub { Q = q }; }
                    var e = Expression();
                    ExpectOp(")");
                    return e;
                }
                if (t.Text == "::") { m_P++; return Primary(); }
                if (t.Text == "*") { m_P++; return new EStar(); }
                throw Syntax();
        }
        if (t.Kind == TK.Ident)
        {
            string kw = t.Text.ToLowerInvariant();
            if (kw == "null") { m_P++; return new ELit { Value = null }; }
            if (kw == "case") return Case();
            if ((kw == "cast" || kw == "try_cast") && IsOp("(", 1))
            {
                m_P += 2;
                var e = Expression();
                ExpectKw("as");
                var type = DataType();
                ExpectOp(")");
                return new ECast { E = e, Type = type };
            }
            if ((kw == "convert" || kw == "try_convert") && IsOp("(", 1))
            {
                m_P += 2;
                var type = DataType();
                ExpectOp(",");
                var c = new ECast { Type = type, E = Expression() };
                if (AcceptOp(",")) c.Style = Expression();
                ExpectOp(")");
                return c;
            }
            if (Reserved.Contains(kw) && kw != "left" && kw != "right") throw Syntax();
        }
        if (t.Kind != TK.Ident && t.Kind != TK.QIdent) throw Syntax();
        var name = new List<string> { Ident() };
        while (IsOp("."))
        {
            m_P++;
            while (IsOp(".")) { m_P++; name.Add(null); }
            if (IsOp("*")) { m_P++; name.Add("*"); return new ECol { Parts = name }; }
            name.Add(Ident());
        }
        if (IsOp("("))
        {
            m_P++;
            var f = new EFunc { Name = name };
            if (AcceptOp("*")) f.Star = true;
            else if (!IsOp(")"))
            {
                if (AcceptKw("distinct")) f.Distinct = true;
                string fn = name[^1].ToLowerInvariant();
                if (fn is "dateadd" or "datediff" or "datepart" or "datename")
                    f.Args.Add(new ELit { Value = Ident().ToLowerInvariant() });
                else f.Args.Add(Expression());
                while (AcceptOp(",")) f.Args.Add(Expression());
            }
            ExpectOp(")");
            if (AcceptKw("over"))
            {
                // window functions: only ROW_NUMBER() OVER (ORDER BY ...) is passed on
                ExpectOp("(");
                f.Over = new List<Expr>();
                int depth = 1; int from = Cur.Pos;
                while (depth > 0) { if (IsOp("(")) depth++; if (IsOp(")")) depth--; if (depth > 0) m_P++; }
                var over = m_Src[from..Cur.Pos];
                m_P++;
                f.Over.Add(new ELit { Value = over });
            }
            return f;
        }
        return new ECol { Parts = name };
    }

    Expr Case()
    {
        m_P++;
        var c = new ECase();
        if (!IsKw("when")) c.Operand = Expression();
        while (AcceptKw("when"))
        {
            var w = Expression();
            ExpectKw("then");
            c.Whens.Add((w, Expression()));
        }
        if (AcceptKw("else")) c.Else = Expression();
        ExpectKw("end");
        return c;
    }

    /// <summary>Reads a module header: name, parameters (for procedures/functions), then positions at the body.</summary>
    public (List<string> Name, List<ProcParam> Params, TType Returns, string ReturnsTable, List<Stmt> Body, Select InlineQuery) Module(string kind)
    {
        ExpectKw(IsKw("create") ? "create" : "alter");
        if (AcceptKw("or")) ExpectKw("alter");
        Ident();
        var name = Name();
        var ps = new List<ProcParam>();
        bool paren = AcceptOp("(");
        while (Cur.Kind == TK.Var)
        {
            var p = new ProcParam { Name = Next().Text };
            AcceptKw("as");
            p.Type = DataType();
            if (AcceptKw("varying")) { }
            if (AcceptOp("=")) p.Default = Expression();
            if (AcceptKw("output") || AcceptKw("out")) p.Output = true;
            AcceptKw("readonly");
            ps.Add(p);
            if (!AcceptOp(",")) break;
        }
        if (paren) ExpectOp(")");
        TType returns = null; string returnsTable = null;
        if (AcceptKw("returns"))
        {
            if (Cur.Kind == TK.Var) { returnsTable = Next().Text; ExpectKw("table"); RawParenText(); }
            else if (AcceptKw("table")) returnsTable = "";
            else returns = DataType();
        }
        if (AcceptKw("with")) { do Ident(); while (AcceptOp(",")); }
        if (AcceptKw("for")) { while (!IsKw("as")) m_P++; }
        ExpectKw("as");
        if (returnsTable == "")
        {
            ExpectKw("return");
            bool p2 = AcceptOp("(");
            var q = SelectQuery();
            if (p2) ExpectOp(")");
            return (name, ps, null, returnsTable, null, q);
        }
        var body = ParseBatch();
        return (name, ps, returns, returnsTable, body, null);
    }
}

sealed class ProcParam { public string Name; public TType Type; public Expr Default; public bool Output; }
