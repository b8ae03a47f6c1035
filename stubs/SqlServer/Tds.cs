// TDS (MS-TDS 7.4) wire format for the SQL Server stand-in: packets, the tokens the server
// sends, the TYPE_INFO/value encodings of the column and parameter types it handles, and the
// RPC parameters it reads. See Program.cs for what the stand-in stands in for.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A T-SQL data type as declared (kind, length with -1 for MAX, precision, scale).</summary>
sealed class TType
{
    public string Kind;     // lower-case SQL Server type name: int, nvarchar, datetime, decimal ...
    public int Length;      // character/byte length; -1 = MAX; 0 = not given
    public int Precision, Scale;

    public TType(string kind, int length = 0, int precision = 0, int scale = 0)
    {
        Kind = kind.ToLowerInvariant();
        Length = length; Precision = precision; Scale = scale;
        if (Kind == "numeric") Kind = "decimal";
        if (Kind == "rowversion") Kind = "timestamp";
        if (Kind == "integer") Kind = "int";
        if (Kind == "sysname") { Kind = "nvarchar"; Length = 128; }
        if (Kind == "decimal" && Precision == 0) { Precision = 18; }
        if ((Kind == "varchar" || Kind == "nvarchar" || Kind == "char" || Kind == "nchar" || Kind == "varbinary" || Kind == "binary") && Length == 0)
            Length = Kind.EndsWith("char") && Kind != "varchar" && Kind != "nvarchar" ? 1 : 30;
    }

    public static readonly TType Int = new("int"), BigInt = new("bigint"), NVarChar = new("nvarchar", 4000),
        Float = new("float"), DateTime = new("datetime"), Bit = new("bit"), VarBinary = new("varbinary", -1),
        Guid = new("uniqueidentifier"), Decimal38 = new("decimal", 0, 38, 0), Money = new("money");

    public bool IsString => Kind is "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "xml" or "sysname";
    public bool IsInteger => Kind is "int" or "bigint" or "smallint" or "tinyint";
    public bool IsBinary => Kind is "varbinary" or "binary" or "image" or "timestamp";
    public bool IsDate => Kind is "datetime" or "smalldatetime" or "date" or "datetime2" or "time";
    public bool IsNumeric => IsInteger || Kind is "decimal" or "money" or "smallmoney" or "float" or "real" or "bit";

    /// <summary>Parses "nvarchar(50)", "varchar(max)", "decimal(18, 2)", "int" ...; null when it is no type.</summary>
    public static TType Parse(string text)
    {
        text = text.Trim().Replace("[", "").Replace("]", "");
        int p = text.IndexOf('(');
        string name = (p < 0 ? text : text[..p]).Trim();
        if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name[4..];
        if (!Known.Contains(name.ToLowerInvariant())) return null;
        int len = 0, prec = 0, scale = 0;
        if (p >= 0)
        {
            var args = text[(p + 1)..text.LastIndexOf(')')].Split(',');
            var a0 = args[0].Trim();
            if (a0.Equals("max", StringComparison.OrdinalIgnoreCase) || a0 == "-1") len = -1;
            else if (name.ToLowerInvariant() is "decimal" or "numeric") { prec = int.Parse(a0); if (args.Length > 1) scale = int.Parse(args[1].Trim()); }
            else if (name.ToLowerInvariant() is "float" or "datetime2" or "time") { }
            else len = int.Parse(a0);
        }
        return new TType(name, len, prec, scale);
    }

    public static readonly HashSet<string> Known = new(StringComparer.OrdinalIgnoreCase)
    {
        "int","integer","bigint","smallint","tinyint","bit","varchar","nvarchar","char","nchar","text","ntext","xml","sysname",
        "datetime","smalldatetime","date","datetime2","time","decimal","numeric","money","smallmoney","float","real",
        "uniqueidentifier","varbinary","binary","image","timestamp","rowversion","sql_variant"
    };

    /// <summary>The declared type as SQL Server writes it, e.g. "nvarchar(50)", "varchar(max)", "decimal(18,2)".</summary>
    public override string ToString()
    {
        if (Kind is "varchar" or "nvarchar" or "char" or "nchar" or "varbinary" or "binary")
            return Kind + "(" + (Length == -1 ? "max" : Length.ToString(CultureInfo.InvariantCulture)) + ")";
        if (Kind == "decimal") return "decimal(" + Precision + "," + Scale + ")";
        return Kind;
    }

    /// <summary>The type text written into the SQLite schema (kept as declared; MAX as -1 since SQLite wants a number).</summary>
    public string SqliteDecl => ToString().Replace("(max)", "(-1)");

    /// <summary>Maximum length in bytes as syscolumns/CHARACTER_OCTET_LENGTH report it.</summary>
    public int ByteLength => Kind switch
    {
        "nvarchar" or "nchar" => Length == -1 ? -1 : Length * 2,
        "varchar" or "char" or "varbinary" or "binary" => Length,
        "int" => 4, "bigint" => 8, "smallint" => 2, "tinyint" => 1, "bit" => 1, "datetime" => 8, "smalldatetime" => 4,
        "float" => 8, "real" => 4, "money" => 8, "smallmoney" => 4, "uniqueidentifier" => 16, "decimal" => 17,
        "text" or "ntext" or "image" => 16, "xml" => -1, "timestamp" => 8, "date" => 3, _ => 0
    };
}

/// <summary>A value with its T-SQL type, as read from an RPC parameter.</summary>
sealed class TdsParam
{
    public string Name;
    public bool Output;
    public TType Type;
    public object Value;    // DBNull.Value for NULL
}

/// <summary>One TDS message (packets joined).</summary>
sealed class TdsMessage
{
    public byte Type;
    public byte Status;
    public byte[] Data;
}

/// <summary>Reads and writes TDS packets on one socket.</summary>
sealed class TdsConnection
{
    readonly NetworkStream m_Stream;
    public int PacketSize = 4096;

    public TdsConnection(NetworkStream stream) { m_Stream = stream; }

    void ReadExact(byte[] buf, int count)
    {
        int off = 0;
        while (off < count)
        {
            int n = m_Stream.Read(buf, off, count - off);
            if (n <= 0) throw new EndOfStreamException();
            off += n;
        }
    }

    public TdsMessage Read()
    {
        var ms = new MemoryStream();
        var head = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            ReadExact(head, 8);
            int len = (head[2] << 8) | head[3];
            var body = new byte[len - 8];
            ReadExact(body, body.Length);
            if (first) { type = head[0]; status = head[1]; first = false; }
            ms.Write(body, 0, body.Length);
            if ((head[1] & 0x01) != 0) break;
        }
        return new TdsMessage { Type = type, Status = status, Data = ms.ToArray() };
    }

    public void Write(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = type;
            pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
            pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8);
            pkt[6] = id++;
            Buffer.BlockCopy(data, off, pkt, 8, n);
            m_Stream.Write(pkt, 0, pkt.Length);
            off += n;
        } while (off < data.Length);
        m_Stream.Flush();
    }
}

/// <summary>Little-endian reader over a message body.</summary>
sealed class TdsReader
{
    readonly byte[] m_Data;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { m_Data = data; Pos = pos; }
    public bool Eof => Pos >= m_Data.Length;
    public byte Byte() => m_Data[Pos++];
    public byte PeekByte() => m_Data[Pos];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(m_Data.AsSpan(Pos)); Pos += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(m_Data.AsSpan(Pos)); Pos += 4; return v; }
    public uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(m_Data.AsSpan(Pos)); Pos += 4; return v; }
    public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(m_Data.AsSpan(Pos)); Pos += 8; return v; }
    public ulong ULong() { var v = BinaryPrimitives.ReadUInt64LittleEndian(m_Data.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = m_Data.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Unicode(int chars) { var s = Encoding.Unicode.GetString(m_Data, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Unicode(Byte());
    public string UsVarChar() => Unicode(UShort());

    /// <summary>Skips ALL_HEADERS and returns the transaction descriptor found in it (0 if none).</summary>
    public long AllHeaders()
    {
        int start = Pos, total = Int();
        long tran = 0;
        while (Pos < start + total)
        {
            int hs = Pos, hlen = Int();
            ushort htype = UShort();
            if (htype == 2) tran = Long();
            Pos = hs + hlen;
        }
        Pos = start + total;
        return tran;
    }

    byte[] Plp()
    {
        ulong total = ULong();
        if (total == 0xFFFFFFFFFFFFFFFF) return null;
        var ms = new MemoryStream();
        while (true)
        {
            uint chunk = UInt();
            if (chunk == 0) break;
            ms.Write(m_Data, Pos, (int)chunk);
            Pos += (int)chunk;
        }
        return ms.ToArray();
    }

    /// <summary>Reads one RPC parameter: name, status, TYPE_INFO and value.</summary>
    public TdsParam Param()
    {
        var p = new TdsParam { Name = BVarChar() };
        byte status = Byte();
        p.Output = (status & 1) != 0;
        byte t = Byte();
        object v = DBNull.Value;
        switch (t)
        {
            case 0x26: // INTN
            {
                int size = Byte();
                p.Type = size switch { 1 => new TType("tinyint"), 2 => new TType("smallint"), 8 => TType.BigInt, _ => TType.Int };
                int n = Byte();
                if (n == 1) v = (long)Byte(); else if (n == 2) v = (long)(short)UShort(); else if (n == 4) v = (long)Int(); else if (n == 8) v = Long();
                break;
            }
            case 0x30: p.Type = new TType("tinyint"); v = (long)Byte(); break;
            case 0x34: p.Type = new TType("smallint"); v = (long)(short)UShort(); break;
            case 0x38: p.Type = TType.Int; v = (long)Int(); break;
            case 0x7F: p.Type = TType.BigInt; v = Long(); break;
            case 0x32: p.Type = TType.Bit; v = (long)Byte(); break;
            case 0x68: // BITN
            {
                Byte(); p.Type = TType.Bit;
                if (Byte() == 1) v = (long)Byte();
                break;
            }
            case 0x6D: // FLTN
            {
                int size = Byte(); p.Type = size == 4 ? new TType("real") : TType.Float;
                int n = Byte();
                if (n == 4) v = (double)BitConverter.Int32BitsToSingle(Int()); else if (n == 8) v = BitConverter.Int64BitsToDouble(Long());
                break;
            }
            case 0x3E: p.Type = TType.Float; v = BitConverter.Int64BitsToDouble(Long()); break;
            case 0x6E: // MONEYN
            {
                int size = Byte(); p.Type = size == 4 ? new TType("smallmoney") : TType.Money;
                int n = Byte();
                if (n == 4) v = Int() / 10000m; else if (n == 8) { long hi = Int(); long lo = UInt(); v = ((hi << 32) | lo) / 10000m; }
                break;
            }
            case 0x6F: // DATETIMN
            {
                int size = Byte(); p.Type = size == 4 ? new TType("smalldatetime") : TType.DateTime;
                int n = Byte();
                if (n == 8) { int days = Int(); uint ticks = UInt(); v = TdsWriter.Epoch.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0)); }
                else if (n == 4) { int days = UShort(); int mins = UShort(); v = TdsWriter.Epoch.AddDays(days).AddMinutes(mins); }
                break;
            }
            case 0x28: // DATEN
            {
                p.Type = new TType("date");
                if (Byte() == 3) { int d = Byte() | (Byte() << 8) | (Byte() << 16); v = new DateTime(1, 1, 1).AddDays(d); }
                break;
            }
            case 0x2A: case 0x29: case 0x2B: // DATETIME2N, TIMEN, DATETIMEOFFSETN
            {
                int scale = Byte(); p.Type = t == 0x29 ? new TType("time") : new TType("datetime2");
                int n = Byte();
                if (n > 0)
                {
                    int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    var tb = Bytes(tlen); long tv = 0;
                    for (int i = tlen - 1; i >= 0; i--) tv = (tv << 8) | tb[i];
                    long ticks = tv * (long)Math.Pow(10, 7 - scale);
                    if (t == 0x29) v = new DateTime(1900, 1, 1).AddTicks(ticks);
                    else
                    {
                        int d = Byte() | (Byte() << 8) | (Byte() << 16);
                        v = new DateTime(1, 1, 1).AddDays(d).AddTicks(ticks);
                        if (t == 0x2B) { short off = (short)UShort(); v = ((DateTime)v).AddMinutes(off); }
                    }
                }
                break;
            }
            case 0x6A: case 0x6C: // DECIMALN / NUMERICN
            {
                Byte(); int prec = Byte(), scale = Byte();
                p.Type = new TType("decimal", 0, prec, scale);
                int n = Byte();
                if (n > 0)
                {
                    bool pos = Byte() == 1;
                    var mag = new BigInteger(Bytes(n - 1), isUnsigned: true, isBigEndian: false);
                    var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                    v = pos ? d : -d;
                }
                break;
            }
            case 0x24: // GUID
            {
                Byte(); p.Type = TType.Guid;
                int n = Byte();
                if (n == 16) v = new Guid(Bytes(16));
                break;
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: // BIGVARCHAR, BIGCHAR, NVARCHAR, NCHAR
            {
                int max = UShort(); Bytes(5);
                bool uni = t == 0xE7 || t == 0xEF;
                string kind = t switch { 0xA7 => "varchar", 0xAF => "char", 0xE7 => "nvarchar", _ => "nchar" };
                p.Type = new TType(kind, max == 0xFFFF ? -1 : (uni ? max / 2 : max));
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { int n = UShort(); b = n == 0xFFFF ? null : Bytes(n); }
                if (b != null) v = uni ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                break;
            }
            case 0xA5: case 0xAD: // BIGVARBINARY, BIGBINARY
            {
                int max = UShort();
                p.Type = new TType(t == 0xA5 ? "varbinary" : "binary", max == 0xFFFF ? -1 : max);
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { int n = UShort(); b = n == 0xFFFF ? null : Bytes(n); }
                if (b != null) v = b;
                break;
            }
            case 0x23: case 0x63: case 0x22: // TEXT, NTEXT, IMAGE
            {
                Int();
                if (t != 0x22) Bytes(5);
                p.Type = new TType(t == 0x23 ? "text" : t == 0x63 ? "ntext" : "image");
                int n = Int();
                if (n >= 0)
                {
                    var b = Bytes(n);
                    v = t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                }
                break;
            }
            case 0xF1: // XML
            {
                if (Byte() != 0) { BVarChar(); BVarChar(); UsVarChar(); }
                p.Type = new TType("xml");
                var b = Plp();
                if (b != null)
                {
                    var s = Encoding.Unicode.GetString(b);
                    v = s.Length > 0 && s[0] == '\uFEFF' ? s[1..] : s;
                }
                break;
            }
            default:
                throw new NotSupportedException("RPC parameter type 0x" + t.ToString("X2"));
        }
        p.Value = v;
        return p;
    }
}

/// <summary>A result column as sent in COLMETADATA.</summary>
sealed class TdsColumn
{
    public string Name;
    public TType Type;
    public bool Plp;        // strings/binaries sent as MAX types
}

/// <summary>Builds the token stream of one response message.</summary>
sealed class TdsWriter
{
    public static readonly DateTime Epoch = new(1900, 1, 1);
    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream m_Ms = new();

    public byte[] ToArray() => m_Ms.ToArray();
    public int Length => (int)m_Ms.Length;

    public void Byte(int b) => m_Ms.WriteByte((byte)b);
    public void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); m_Ms.Write(b); }
    public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); m_Ms.Write(b); }
    public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); m_Ms.Write(b); }
    public void Bytes(byte[] b) => m_Ms.Write(b, 0, b.Length);
    public void BVarChar(string s) { s ??= ""; Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose body is given by a nested writer, prefixed with its USHORT length.</summary>
    void LengthToken(int token, Action<TdsWriter> body)
    {
        var w = new TdsWriter();
        body(w);
        Byte(token); UShort(w.Length); Bytes(w.ToArray());
    }

    public void EnvChange(int type, string newValue, string oldValue) =>
        LengthToken(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });

    public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue) =>
        LengthToken(0xE3, w => { w.Byte(type); w.Byte(newValue.Length); w.Bytes(newValue); w.Byte(oldValue.Length); w.Bytes(oldValue); });

    public void LoginAck(string progName) =>
        LengthToken(0xAD, w => { w.Byte(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.BVarChar(progName); w.Bytes(new byte[] { 12, 0, 0x0F, 0xA0 }); });

    void Message(int token, int number, int state, int cls, string text, string server, string proc, int line) =>
        LengthToken(token, w => { w.Int(number); w.Byte(state); w.Byte(cls); w.UsVarChar(text); w.BVarChar(server); w.BVarChar(proc); w.Int(line); });

    public void Error(int number, int cls, string text, string proc = "", int line = 1) => Message(0xAA, number, 1, cls, text, "STANDIN", proc, line);
    public void Info(int number, string text, string proc = "", int line = 1) => Message(0xAB, number, 1, 0, text, "STANDIN", proc, line);

    public const int DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
    public const int CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5, CmdExec = 0xE0;

    public void Done(int token, int status, int curCmd, long rows)
    {
        Byte(token); UShort(status); UShort(curCmd); Long(rows);
    }

    public void ReturnStatus(int value) { Byte(0x79); Int(value); }

    public void ReturnValue(int ordinal, string name, TType type, object value)
    {
        Byte(0xAC); UShort(ordinal); BVarChar(name); Byte(1); Int(0); UShort(0);
        var col = new TdsColumn { Name = name, Type = type, Plp = NeedsPlp(type, value) };
        TypeInfo(col);
        Value(col, value);
    }

    /// <summary>True when a string or binary value must go as a MAX (PLP) type.</summary>
    public static bool NeedsPlp(TType t, object v)
    {
        if (t.IsString) return t.Length == -1 || t.Kind is "text" or "ntext" or "xml" || (v is string s && s.Length > 4000);
        if (t.IsBinary) return t.Length == -1 || t.Kind == "image" || (v is byte[] b && b.Length > 8000);
        return false;
    }

    public void ColMetadata(IList<TdsColumn> cols)
    {
        Byte(0x81); UShort(cols.Count);
        foreach (var c in cols)
        {
            Int(0);
            UShort(c.Type.Kind == "timestamp" ? 0x08 : 0x09); // nullable (+updatable unknown)
            TypeInfo(c);
            BVarChar(c.Name);
        }
    }

    void TypeInfo(TdsColumn c)
    {
        var t = c.Type;
        switch (t.Kind)
        {
            case "int": Byte(0x26); Byte(4); break;
            case "bigint": Byte(0x26); Byte(8); break;
            case "smallint": Byte(0x26); Byte(2); break;
            case "tinyint": Byte(0x26); Byte(1); break;
            case "bit": Byte(0x68); Byte(1); break;
            case "float": Byte(0x6D); Byte(8); break;
            case "real": Byte(0x6D); Byte(4); break;
            case "money": case "smallmoney": Byte(0x6E); Byte(8); break;
            case "datetime": case "smalldatetime": case "date": case "datetime2": case "time": Byte(0x6F); Byte(8); break;
            case "decimal": Byte(0x6A); Byte(17); Byte(38); Byte(t.Scale); break;
            case "uniqueidentifier": Byte(0x24); Byte(16); break;
            case "varbinary": case "binary": case "image": case "timestamp":
                Byte(0xA5); UShort(c.Plp ? 0xFFFF : 8000); break;
            default: // every string type (and sql_variant) goes as nvarchar
                Byte(0xE7); UShort(c.Plp ? 0xFFFF : 8000); Bytes(Collation); break;
        }
    }

    public void Row(IList<TdsColumn> cols, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], values[i]);
    }

    void Value(TdsColumn c, object v)
    {
        var t = c.Type;
        bool isNull = v == null || v is DBNull;
        switch (t.Kind)
        {
            case "int": case "bigint": case "smallint": case "tinyint":
            {
                int size = t.Kind == "int" ? 4 : t.Kind == "bigint" ? 8 : t.Kind == "smallint" ? 2 : 1;
                if (isNull) { Byte(0); return; }
                long l = Values.ToLong(v);
                Byte(size);
                if (size == 4) Int((int)l); else if (size == 8) Long(l); else if (size == 2) UShort((ushort)(short)l); else Byte((byte)l);
                return;
            }
            case "bit":
                if (isNull) { Byte(0); return; }
                Byte(1); Byte(Values.ToLong(v) != 0 ? 1 : 0); return;
            case "float":
                if (isNull) { Byte(0); return; }
                Byte(8); Long(BitConverter.DoubleToInt64Bits(Values.ToDouble(v))); return;
            case "real":
                if (isNull) { Byte(0); return; }
                Byte(4); Int(BitConverter.SingleToInt32Bits((float)Values.ToDouble(v))); return;
            case "money": case "smallmoney":
            {
                if (isNull) { Byte(0); return; }
                long m = (long)Math.Round(Values.ToDecimal(v) * 10000m);
                Byte(8); Int((int)(m >> 32)); Int((int)(m & 0xFFFFFFFF)); return;
            }
            case "datetime": case "smalldatetime": case "date": case "datetime2": case "time":
            {
                var d = isNull ? (DateTime?)null : Values.ToDateTime(v);
                if (d == null) { Byte(0); return; }
                var span = d.Value - Epoch;
                int days = (int)Math.Floor(span.TotalDays);
                var rest = d.Value - Epoch.AddDays(days);
                Byte(8); Int(days); Int((int)Math.Round(rest.TotalMilliseconds * 3 / 10.0));
                return;
            }
            case "decimal":
            {
                if (isNull) { Byte(0); return; }
                decimal d = Math.Round(Values.ToDecimal(v), t.Scale);
                var mag = BigInteger.Parse(Math.Abs(d).ToString("F" + t.Scale, CultureInfo.InvariantCulture).Replace(".", ""));
                var bytes = new byte[16];
                mag.TryWriteBytes(bytes, out _, isUnsigned: true, isBigEndian: false);
                Byte(17); Byte(d < 0 ? 0 : 1); Bytes(bytes); return;
            }
            case "uniqueidentifier":
            {
                if (isNull) { Byte(0); return; }
                var g = v is Guid gg ? gg : v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture));
                Byte(16); Bytes(g.ToByteArray()); return;
            }
            case "varbinary": case "binary": case "image": case "timestamp":
            {
                byte[] b = isNull ? null : Values.ToBytes(v);
                if (c.Plp) PlpValue(b);
                else if (b == null) UShort(0xFFFF);
                else { UShort(b.Length); Bytes(b); }
                return;
            }
            default:
            {
                byte[] b = isNull ? null : Encoding.Unicode.GetBytes(Values.ToText(v));
                if (c.Plp) PlpValue(b);
                else if (b == null) UShort(0xFFFF);
                else { UShort(b.Length); Bytes(b); }
                return;
            }
        }
    }

    void PlpValue(byte[] b)
    {
        if (b == null) { Long(-1); return; }
        Long(b.Length);
        if (b.Length > 0) { Int(b.Length); Bytes(b); }
        Int(0);
    }
}
