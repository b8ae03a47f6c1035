// Value conversions and the T-SQL built-in functions of the SQL Server stand-in (see Program.cs),
// registered as SQLite functions on every connection. Values are stored in SQLite as:
// integers/bit as INTEGER, decimal/money/float as REAL, datetime as TEXT "yyyy-MM-dd HH:mm:ss.fff",
// uniqueidentifier as upper-case TEXT, strings as TEXT, binaries as BLOB.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Values
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] DateFormats =
    {
        "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
        "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyyMMdd HH:mm",
        "MM/dd/yyyy", "MM/dd/yyyy HH:mm:ss", "HH:mm:ss", "HH:mm"
    };

    public static bool IsNull(object v) => v == null || v is DBNull;

    public static long ToLong(object v) => v switch
    {
        long l => l, int i => i, short s => s, byte b => b, bool f => f ? 1 : 0,
        double d => (long)Math.Truncate(d), decimal m => (long)Math.Truncate(m), float f2 => (long)f2,
        string s => ParseLong(s),
        byte[] b => b.Aggregate(0L, (a, x) => (a << 8) | x),
        _ => Convert.ToInt64(v, Inv)
    };

    static long ParseLong(string s)
    {
        var t = s.Trim();
        if (long.TryParse(t, NumberStyles.AllowLeadingSign, Inv, out var l)) return l;
        if (t.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
        if (t.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
        if (decimal.TryParse(t, NumberStyles.Float, Inv, out var d) && d == Math.Truncate(d)) return (long)d;
        throw new SqlException(245, "Conversion failed when converting the varchar value '" + s + "' to data type int.");
    }

    public static double ToDouble(object v) => v switch
    {
        double d => d, long l => l, int i => i, decimal m => (double)m, float f => f, bool b => b ? 1 : 0,
        string s => double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d : throw new SqlException(8114, "Error converting data type varchar to float."),
        _ => Convert.ToDouble(v, Inv)
    };

    public static decimal ToDecimal(object v) => v switch
    {
        decimal m => m, long l => l, int i => i, double d => (decimal)d, float f => (decimal)f, bool b => b ? 1 : 0,
        string s => decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d : throw new SqlException(8114, "Error converting data type varchar to numeric."),
        _ => Convert.ToDecimal(v, Inv)
    };

    public static DateTime? ToDateTime(object v)
    {
        switch (v)
        {
            case null: case DBNull: return null;
            case DateTime d: return d;
            case DateTimeOffset o: return o.DateTime;
            case long l: return new DateTime(1900, 1, 1).AddDays(l);
            case double f: return new DateTime(1900, 1, 1).AddDays(f);
            case string s:
            {
                var t = s.Trim();
                if (DateTime.TryParseExact(t, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
                if (DateTime.TryParse(t, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
                throw new SqlException(241, "Conversion failed when converting date and/or time from character string.");
            }
        }
        throw new SqlException(241, "Conversion failed when converting date and/or time from character string.");
    }

    public static bool LooksLikeDate(string s) => s.Length >= 19 && s[4] == '-' && s[7] == '-' && s[10] == ' ' && s[13] == ':' &&
        DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out _);

    public static string ToText(object v) => v switch
    {
        null or DBNull => null,
        string s => s,
        double d => d.ToString("R", Inv),
        decimal m => m.ToString(Inv),
        DateTime t => t.ToString(DateFormat, Inv),
        Guid g => g.ToString("D").ToUpperInvariant(),
        bool b => b ? "1" : "0",
        byte[] b => Encoding.Latin1.GetString(b),
        _ => Convert.ToString(v, Inv)
    };

    public static byte[] ToBytes(object v) => v switch
    {
        byte[] b => b,
        string s => Encoding.Latin1.GetBytes(s),
        long l => BitConverter.GetBytes(l).Reverse().ToArray(),
        Guid g => g.ToByteArray(),
        _ => Encoding.UTF8.GetBytes(ToText(v) ?? "")
    };

    /// <summary>A .NET value as it is bound to SQLite.</summary>
    public static object ToStorage(object v) => v switch
    {
        null or DBNull => DBNull.Value,
        DateTime d => d.ToString(DateFormat, Inv),
        Guid g => g.ToString("D").ToUpperInvariant(),
        bool b => b ? 1L : 0L,
        decimal m => m == Math.Truncate(m) && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m,
        int i => (long)i, short s => (long)s, byte b => (long)b, float f => (double)f,
        _ => v
    };

    /// <summary>Converts a value to the storage form of a T-SQL type (assignment to a variable, CAST/CONVERT).</summary>
    public static object Coerce(object v, TType t, int style = -1)
    {
        if (IsNull(v) || t == null) return IsNull(v) ? null : ToStorage(v);
        switch (t.Kind)
        {
            case "int": case "bigint": case "smallint": case "tinyint":
            {
                long l = v is string s && s.Contains('.') ? (long)ToDecimal(s) : ToLong(v);
                if (t.Kind == "int" && (l > int.MaxValue || l < int.MinValue)) throw new SqlException(8115, "Arithmetic overflow error converting expression to data type int.");
                return l;
            }
            case "bit": return v is string bs && !long.TryParse(bs, out _) ? ToLong(bs) != 0 ? 1L : 0L : ToDouble(v) != 0 ? 1L : 0L;
            case "float": case "real": return ToDouble(v);
            case "decimal": case "money": case "smallmoney":
            {
                var d = Math.Round(ToDecimal(v), t.Kind == "decimal" ? t.Scale : 4);
                return ToStorage(d);
            }
            case "datetime": case "smalldatetime": case "datetime2":
            {
                var d = ToDateTime(v).Value;
                if (t.Kind == "smalldatetime") d = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0);
                return d.ToString(DateFormat, Inv);
            }
            case "date": return ToDateTime(v).Value.Date.ToString(DateFormat, Inv);
            case "time": return ToDateTime(v).Value.ToString("HH:mm:ss.fff", Inv);
            case "uniqueidentifier":
            {
                if (v is byte[] gb && gb.Length == 16) return new Guid(gb).ToString("D").ToUpperInvariant();
                var s = ToText(v).Trim();
                if (!Guid.TryParse(s, out var g)) throw new SqlException(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
                return g.ToString("D").ToUpperInvariant();
            }
            case "varbinary": case "binary": case "image": case "timestamp":
            {
                var b = v is string s && t.Kind != "timestamp" ? Encoding.Latin1.GetBytes(s) : ToBytes(v);
                if (t.Length > 0 && b.Length > t.Length) b = b[..t.Length];
                return b;
            }
            default:
            {
                string s;
                if (v is string str && style >= 0 && LooksLikeDate(str)) s = FormatDate(ToDateTime(str).Value, style);
                else if (v is double d && style < 0) s = d == Math.Truncate(d) && Math.Abs(d) < 1e15 ? d.ToString("0.0", Inv) : d.ToString("R", Inv);
                else s = ToText(v);
                if (t.Length > 0 && s.Length > t.Length) s = s[..t.Length];
                return s;
            }
        }
    }

    static string FormatDate(DateTime d, int style) => style switch
    {
        101 => d.ToString("MM/dd/yyyy", Inv), 103 => d.ToString("dd/MM/yyyy", Inv), 104 => d.ToString("dd.MM.yyyy", Inv),
        105 => d.ToString("dd-MM-yyyy", Inv), 108 or 8 => d.ToString("HH:mm:ss", Inv), 112 => d.ToString("yyyyMMdd", Inv),
        120 or 20 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv), 121 or 21 => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
        126 or 127 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv), 23 => d.ToString("yyyy-MM-dd", Inv), 114 => d.ToString("HH:mm:ss:fff", Inv),
        _ => d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.ToString("yyyy h:mmtt", Inv)
    };
}

/// <summary>Registers the T-SQL built-in functions on a SQLite connection of a session.</summary>
static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static object N(object v) => v is DBNull ? null : v;

    public static void Register(SqliteConnection c, Session s)
    {
        c.CreateFunction("tsql_add", (object a, object b) => Guard(s, () => Add(N(a), N(b))), true);
        c.CreateFunction("tsql_div", (object a, object b) => Guard(s, () => Div(N(a), N(b))), true);
        c.CreateFunction("tsql_getdate", () => DateTime.Now.ToString(Values.DateFormat, Inv));
        c.CreateFunction("tsql_getutcdate", () => DateTime.UtcNow.ToString(Values.DateFormat, Inv));
        c.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant());
        c.CreateFunction("tsql_len", (object a) => N(a) == null ? null : (object)(long)Values.ToText(a).TrimEnd(' ').Length, true);
        c.CreateFunction("tsql_datalength", (object a) => N(a) switch { null => null, byte[] b => (object)(long)b.Length, string t => (long)Encoding.Unicode.GetByteCount(t), _ => (object)8L }, true);
        c.CreateFunction("tsql_convert", (string type, object v, object style) => Guard(s, () => Values.Coerce(N(v), TType.Parse(type), N(style) == null ? -1 : (int)Values.ToLong(style))), true);
        c.CreateFunction("tsql_right", (object a, object n) => N(a) == null || N(n) == null ? null : Right(Values.ToText(a), (int)Values.ToLong(n)), true);
        c.CreateFunction("tsql_charindex", (object f, object a, object st) => N(f) == null || N(a) == null ? null : (object)CharIndex(Values.ToText(f), Values.ToText(a), N(st) == null ? 1 : (int)Values.ToLong(st)), true);
        c.CreateFunction("tsql_round", (object a, object d) => N(a) == null ? null : Round(a, N(d) == null ? 0 : (int)Values.ToLong(d)), true);
        c.CreateFunction("tsql_floor", (object a) => N(a) == null ? null : a is long ? a : (object)Math.Floor(Values.ToDouble(a)), true);
        c.CreateFunction("tsql_ceiling", (object a) => N(a) == null ? null : a is long ? a : (object)Math.Ceiling(Values.ToDouble(a)), true);
        c.CreateFunction("tsql_power", (object a, object b) => N(a) == null || N(b) == null ? null : (object)Math.Pow(Values.ToDouble(a), Values.ToDouble(b)), true);
        c.CreateFunction("tsql_dateadd", (string part, object n, object d) => Guard(s, () => N(n) == null || N(d) == null ? null : DateAdd(part, Values.ToLong(n), Values.ToDateTime(d).Value).ToString(Values.DateFormat, Inv)));
        c.CreateFunction("tsql_datediff", (string part, object a, object b) => Guard(s, () => N(a) == null || N(b) == null ? null : (object)DateDiff(part, Values.ToDateTime(a).Value, Values.ToDateTime(b).Value)));
        c.CreateFunction("tsql_datepart", (string part, object d) => Guard(s, () => N(d) == null ? null : (object)DatePart(part, Values.ToDateTime(d).Value)));
        c.CreateFunction("tsql_quotename", (object a, object q) => N(a) == null ? null : QuoteName(Values.ToText(a), N(q) == null ? "[" : Values.ToText(q)), true);
        c.CreateFunction("tsql_str", (object a, object len, object dec) => N(a) == null ? null : Str(Values.ToDouble(a), N(len) == null ? 10 : (int)Values.ToLong(len), N(dec) == null ? 0 : (int)Values.ToLong(dec)), true);
        c.CreateFunction("tsql_replicate", (object a, object n) => N(a) == null || N(n) == null ? null : string.Concat(Enumerable.Repeat(Values.ToText(a), Math.Max(0, (int)Values.ToLong(n)))), true);
        c.CreateFunction("tsql_isnumeric", (object a) => N(a) switch { null => 0L, long or double => 1L, _ => double.TryParse(Values.ToText(a), NumberStyles.Float, Inv, out _) ? 1L : 0L }, true);
        c.CreateFunction("tsql_reverse", (object a) => N(a) == null ? null : new string(Values.ToText(a).Reverse().ToArray()), true);
        c.CreateFunction("tsql_stuff", (object a, object st, object len, object with) => N(a) == null ? null : Stuff(Values.ToText(a), (int)Values.ToLong(st), (int)Values.ToLong(len), Values.ToText(N(with)) ?? ""), true);
        c.CreateFunction("tsql_patindex", (object p, object a) => N(p) == null || N(a) == null ? null : (object)PatIndex(Values.ToText(p), Values.ToText(a)), true);
        c.CreateFunction("tsql_checksum", (object[] args) => (long)string.Join("\u0001", args.Select(x => Values.ToText(N(x)) ?? "")).ToUpperInvariant().GetHashCode(), true);
        c.CreateFunction("tsql_serverproperty", (object p) => Values.ToText(N(p))?.ToLowerInvariant() switch
        {
            "productversion" => "11.0.7001.0", "edition" => "Developer Edition (stand-in)", "servername" or "machinename" => Environment.MachineName,
            "collation" => "SQL_Latin1_General_CP1_CI_AS", "engineedition" => (object)3L, _ => null
        });
        c.CreateFunction("tsql_db_id", (object name, string cur) => Guard(s, () => s.Server.FindDb(N(name) == null ? cur : Values.ToText(name))?.Id is int id ? (object)(long)id : null));
        c.CreateFunction("tsql_db_name", (object id, string cur) => Guard(s, () => N(id) == null ? s.Server.FindDb(cur)?.Name : s.Server.FindDb((int)Values.ToLong(id))?.Name));
        c.CreateFunction("tsql_object_id", (object name, object type, string cur) => Guard(s, () => N(name) == null ? null : s.Interp.ObjectId(Values.ToText(name), Values.ToText(N(type)), cur)));
        c.CreateFunction("tsql_object_name", (object id, string cur) => Guard(s, () => N(id) == null ? null : s.Interp.ObjectName(Values.ToLong(id), cur)));
        c.CreateFunction("tsql_objectproperty", (object id, object prop, string cur) => Guard(s, () => N(id) == null ? null : s.Interp.ObjectProperty(Values.ToLong(id), Values.ToText(prop), cur)));
        c.CreateFunction("tsql_ident_current", (object name, string cur) => Guard(s, () => N(name) == null ? null : s.Interp.IdentCurrent(Values.ToText(name), cur)));
        c.CreateFunction("tsql_udf", (object[] args) => Guard(s, () => s.Interp.CallFunction(Values.ToText(args[0]), Values.ToText(args[1]), args.Skip(2).Select(N).ToArray())));
    }

    /// <summary>Keeps a T-SQL error raised inside a SQLite function so the session can report it as such.</summary>
    static object Guard(Session s, Func<object> f)
    {
        try { return f(); }
        catch (SqlException e) { s.PendingError = e; throw; }
    }

    static object Add(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is string da && Values.LooksLikeDate(da) && b is not string) return Values.ToDateTime(da).Value.AddDays(Values.ToDouble(b)).ToString(Values.DateFormat, Inv);
        if (a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
        object x = a is string ? Num((string)a) : a, y = b is string ? Num((string)b) : b;
        if (x is long lx && y is long ly) return lx + ly;
        return Values.ToDouble(x) + Values.ToDouble(y);
    }

    static object Num(string s) => long.TryParse(s.Trim(), NumberStyles.AllowLeadingSign, Inv, out var l) ? l : (object)Values.ToDouble(s);

    static object Div(object a, object b)
    {
        if (a == null || b == null) return null;
        if (Values.ToDouble(b) == 0) throw new SqlException(8134, "Divide by zero error encountered.");
        if (a is long la && b is long lb) return la / lb;
        return Values.ToDouble(a) / Values.ToDouble(b);
    }

    static object Round(object a, int d)
    {
        if (a is long l) { if (d >= 0) return l; var p = (long)Math.Pow(10, -d); return (long)Math.Round((double)l / p, MidpointRounding.AwayFromZero) * p; }
        var x = Values.ToDecimal(a);
        if (d >= 0) return (double)Math.Round(x, d, MidpointRounding.AwayFromZero);
        var q = (decimal)Math.Pow(10, -d);
        return (double)(Math.Round(x / q, MidpointRounding.AwayFromZero) * q);
    }

    static string Right(string s, int n) => n <= 0 ? "" : n >= s.Length ? s : s[^n..];

    static long CharIndex(string find, string s, int start)
    {
        if (find.Length == 0) return 0;
        start = Math.Max(1, start);
        if (start > s.Length) return 0;
        return s.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1;
    }

    static string Stuff(string s, int start, int len, string with)
    {
        if (start < 1 || start > s.Length) return null;
        len = Math.Min(len, s.Length - start + 1);
        return s[..(start - 1)] + with + s[(start - 1 + len)..];
    }

    static long PatIndex(string pattern, string s)
    {
        var rx = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".").Replace("\\[", "[") + "$";
        rx = rx.TrimStart('^');
        if (rx.StartsWith(".*")) rx = rx[2..];
        if (rx.EndsWith(".*$")) rx = rx[..^3];
        var m = System.Text.RegularExpressions.Regex.Match(s, rx, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return m.Success ? m.Index + 1 : 0;
    }

    static string QuoteName(string s, string q)
    {
        if (s.Length > 128) return null;
        return q switch
        {
            "'" => "'" + s.Replace("'", "''") + "'",
            "\"" => "\"" + s.Replace("\"", "\"\"") + "\"",
            "(" or ")" => "(" + s + ")", "<" or ">" => "<" + s + ">", "{" or "}" => "{" + s + "}",
            _ => "[" + s.Replace("]", "]]") + "]"
        };
    }

    static string Str(double v, int len, int dec)
    {
        var s = v.ToString("F" + Math.Max(0, Math.Min(16, dec)), Inv);
        return s.Length > len ? new string('*', len) : s.PadLeft(len);
    }

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
        "dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond",
        _ => throw new SqlException(155, "'" + p + "' is not a recognized datepart option.")
    };

    static DateTime DateAdd(string part, long n, DateTime d) => Part(part) switch
    {
        "year" => d.AddYears((int)n), "quarter" => d.AddMonths((int)n * 3), "month" => d.AddMonths((int)n),
        "dayofyear" or "day" or "weekday" => d.AddDays(n), "week" => d.AddDays(7 * n), "hour" => d.AddHours(n),
        "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n), _ => d.AddMilliseconds(n)
    };

    static long DateDiff(string part, DateTime a, DateTime b) => Part(part) switch
    {
        "year" => b.Year - a.Year,
        "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "dayofyear" or "day" or "weekday" => (long)(b.Date - a.Date).TotalDays,
        "week" => (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
        "hour" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours,
        "minute" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds,
        _ => (long)(b - a).TotalMilliseconds
    };

    static DateTime Trunc(DateTime d, long ticks) => new(d.Ticks - d.Ticks % ticks);

    static long DatePart(string part, DateTime d) => Part(part) switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear, "day" => d.Day,
        "week" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
        "weekday" => (int)d.DayOfWeek + 1, "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, _ => d.Millisecond
    };
}
