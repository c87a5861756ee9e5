// SQL Server stand-in: TDS wire pieces: the token writer that cuts packets, a reader of request bytes,
// and the SQL Server data types (type info and values) in both directions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    static class Tds
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, BulkLoad = 0x07,
            TransMgr = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        public const byte ColMetadata = 0x81, Row = 0xD1, NbcRow = 0xD2, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF,
            Error = 0xAA, Info = 0xAB, LoginAck = 0xAD, EnvChange = 0xE3, ReturnStatus = 0x79, ReturnValue = 0xAC;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public const string CollationName = "SQL_Latin1_General_CP1_CI_AS";
        public static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        public static Encoding Ansi => Encoding.GetEncoding(1252);
    }

    /// <summary>Reads little-endian TDS values from a request.</summary>
    sealed class TdsReader
    {
        public readonly byte[] Buf; public int Pos; readonly int end;
        public TdsReader(byte[] buf, int pos = 0, int len = -1) { Buf = buf; Pos = pos; end = len < 0 ? buf.Length : pos + len; }
        public bool Eof => Pos >= end;
        void Need(int n) { if (Pos + n > end) throw new InvalidDataException("TDS message too short"); }
        public byte Byte() { Need(1); return Buf[Pos++]; }
        public ushort UShort() { Need(2); var v = BitConverter.ToUInt16(Buf, Pos); Pos += 2; return v; }
        public int Int() { Need(4); var v = BitConverter.ToInt32(Buf, Pos); Pos += 4; return v; }
        public uint UInt() { Need(4); var v = BitConverter.ToUInt32(Buf, Pos); Pos += 4; return v; }
        public long Long() { Need(8); var v = BitConverter.ToInt64(Buf, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { Need(n); var b = new byte[n]; Array.Copy(Buf, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int chars) { Need(chars * 2); var s = Encoding.Unicode.GetString(Buf, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => Unicode(Byte());
        public string UsVarChar() => Unicode(UShort());
    }

    /// <summary>Writes a reply message, cut into packets of the connection's size and sent as they fill.</summary>
    sealed class TdsWriter
    {
        readonly Session session; readonly byte type; byte[] buf; int pos = 8; byte packetId = 1;
        public bool Stopped => session.AttentionPending;   // tokens stop once the client cancelled
        public TdsWriter(Session s, byte type = Tds.Reply) { session = s; this.type = type; buf = new byte[s.Conn.PacketSize]; }

        public void Byte(byte b) { if (pos == buf.Length) Flush(false); buf[pos++] = b; }
        public void Bytes(byte[] b) => Bytes(b, 0, b.Length);
        public void Bytes(byte[] b, int off, int len)
        {
            while (len > 0)
            {
                if (pos == buf.Length) Flush(false);
                int n = Math.Min(len, buf.Length - pos);
                Array.Copy(b, off, buf, pos, n); pos += n; off += n; len -= n;
            }
        }
        public void UShort(int v) { Byte((byte)v); Byte((byte)(v >> 8)); }
        public void Int(int v) { UShort(v & 0xFFFF); UShort((v >> 16) & 0xFFFF); }
        public void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
        public void BVarChar(string s) { s ??= ""; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s ??= ""; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Flush(bool eom)
        {
            buf[0] = type; buf[1] = (byte)(eom ? 1 : 0);
            buf[2] = (byte)(pos >> 8); buf[3] = (byte)pos;
            buf[4] = (byte)(session.Conn.Spid >> 8); buf[5] = (byte)session.Conn.Spid;
            buf[6] = packetId++; buf[7] = 0;
            session.SendPacket(buf, pos);
            pos = 8;
        }

        // ---- tokens ----
        public void Done(byte token, ushort status, ushort curCmd, long count)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(count);
        }
        public void Message(bool error, int number, byte state, byte cls, string text, string server, string proc = "", int line = 1)
        {
            var m = new MemoryStream(); var w = new BinaryWriter(m);
            w.Write(number); w.Write(state); w.Write(cls);
            WriteUs(w, text); WriteB(w, server); WriteB(w, proc); w.Write(line);
            Byte(error ? Tds.Error : Tds.Info); UShort((int)m.Length); Bytes(m.ToArray());
        }
        public void EnvChange(byte kind, byte[] newValue, byte[] oldValue)
        {
            Byte(Tds.EnvChange); UShort(1 + newValue.Length + oldValue.Length); Byte(kind); Bytes(newValue); Bytes(oldValue);
        }
        public void EnvChange(byte kind, string newValue, string oldValue) => EnvChange(kind, BStr(newValue), BStr(oldValue));
        public static byte[] BStr(string s) { var m = new MemoryStream(); WriteB(new BinaryWriter(m), s); return m.ToArray(); }
        public static void WriteB(BinaryWriter w, string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        public static void WriteUs(BinaryWriter w, string s) { s ??= ""; if (s.Length > 4000) s = s.Substring(0, 4000); w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        public void ColMetadata(IList<ColDesc> cols)
        {
            Byte(Tds.ColMetadata); UShort(cols.Count);
            // Every column gets user type 0 and the same flags, which mark it nullable whatever
            // its definition, whereas SQL Server sets these fields per column from the schema and
            // the query.
            foreach (var c in cols) { Int(0); UShort(0x0005); c.Type.WriteTypeInfo(this); BVarChar(c.Name); }
        }
        public void ReturnStatus(int v) { Byte(Tds.ReturnStatus); Int(v); }
    }

    sealed class ColDesc { public string Name; public SqlType Type; public ColDesc(string n, SqlType t) { Name = n; Type = t; } }

    enum SqlKind { TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, Decimal, DateTime, NVarChar, VarBinary }

    /// <summary>A SQL Server column type as the stand-in sends it in COLMETADATA and ROW tokens.</summary>
    sealed class SqlType
    {
        public SqlKind Kind; public int Length = -1; public byte Precision = 38, Scale;   // Length: chars/bytes, -1 = max
        public SqlType(SqlKind k, int length = -1) { Kind = k; Length = length; }
        public bool Max => Length < 0 || (Kind == SqlKind.NVarChar ? Length > 4000 : Length > 8000);

        public void WriteTypeInfo(TdsWriter w)
        {
            switch (Kind)
            {
                case SqlKind.TinyInt: w.Byte(0x26); w.Byte(1); break;
                case SqlKind.SmallInt: w.Byte(0x26); w.Byte(2); break;
                case SqlKind.Int: w.Byte(0x26); w.Byte(4); break;
                case SqlKind.BigInt: w.Byte(0x26); w.Byte(8); break;
                case SqlKind.Bit: w.Byte(0x68); w.Byte(1); break;
                case SqlKind.Real: w.Byte(0x6D); w.Byte(4); break;
                case SqlKind.Float: w.Byte(0x6D); w.Byte(8); break;
                case SqlKind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case SqlKind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(Precision); w.Byte(Scale); break;
                case SqlKind.NVarChar: w.Byte(0xE7); w.UShort(Max ? 0xFFFF : Math.Max(1, Length) * 2); w.Bytes(Tds.Collation); break;
                case SqlKind.VarBinary: w.Byte(0xA5); w.UShort(Max ? 0xFFFF : Math.Max(1, Length)); break;
            }
        }

        /// <summary>Writes one value (null = DBNull) of this type in a ROW token.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (Kind)
            {
                case SqlKind.TinyInt: if (isNull) w.Byte(0); else { w.Byte(1); w.Byte(Convert.ToByte(v)); } break;
                case SqlKind.SmallInt: if (isNull) w.Byte(0); else { w.Byte(2); w.UShort(Convert.ToInt16(v)); } break;
                case SqlKind.Int: if (isNull) w.Byte(0); else { w.Byte(4); w.Int(Convert.ToInt32(v)); } break;
                case SqlKind.BigInt: if (isNull) w.Byte(0); else { w.Byte(8); w.Long(Convert.ToInt64(v)); } break;
                case SqlKind.Bit: if (isNull) w.Byte(0); else { w.Byte(1); w.Byte((byte)(v is bool b ? (b ? 1 : 0) : Convert.ToInt64(v) != 0 ? 1 : 0)); } break;
                case SqlKind.Real: if (isNull) w.Byte(0); else { w.Byte(4); w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); } break;
                case SqlKind.Float: if (isNull) w.Byte(0); else { w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
                case SqlKind.DateTime:
                    if (isNull) { w.Byte(0); break; }
                    var d = Convert.ToDateTime(v);
                    // A date before 1753 is quietly raised to 1753-01-01 here; SQL Server's
                    // datetime type holds no earlier date and refuses such values with an error
                    // rather than clamping them.
                    if (d < new DateTime(1753, 1, 1)) d = new DateTime(1753, 1, 1);
                    var since = d - Tds.Epoch1900;
                    int days = (int)Math.Floor(since.TotalDays);
                    long ticks = (long)Math.Round((d - Tds.Epoch1900.AddDays(days)).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.Byte(8); w.Int(days); w.Int((int)ticks); break;
                case SqlKind.Decimal:
                    if (isNull) { w.Byte(0); break; }
                    var dec = Convert.ToDecimal(v);
                    var bits = decimal.GetBits(dec);
                    var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                    int sc = (bits[3] >> 16) & 0xFF;
                    if (sc < Scale) mag *= BigInteger.Pow(10, Scale - sc);
                    else if (sc > Scale) mag = BigInteger.Divide(mag + BigInteger.Pow(10, sc - Scale) / 2, BigInteger.Pow(10, sc - Scale));
                    w.Byte(17); w.Byte((byte)(dec < 0 ? 0 : 1));
                    var mb = mag.ToByteArray(); var m16 = new byte[16]; Array.Copy(mb, m16, Math.Min(16, mb.Length));
                    w.Bytes(m16); break;
                case SqlKind.NVarChar:
                    if (Max) { WritePlp(w, isNull ? null : Encoding.Unicode.GetBytes(ToText(v))); break; }
                    if (isNull) { w.UShort(0xFFFF); break; }
                    var sb = Encoding.Unicode.GetBytes(ToText(v));
                    w.UShort(sb.Length); w.Bytes(sb); break;
                case SqlKind.VarBinary:
                    if (Max) { WritePlp(w, isNull ? null : (byte[])v); break; }
                    if (isNull) { w.UShort(0xFFFF); break; }
                    var bb = (byte[])v; w.UShort(bb.Length); w.Bytes(bb); break;
            }
        }

        static string ToText(object v) => v is string s ? s : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);

        static void WritePlp(TdsWriter w, byte[] b)
        {
            if (b == null) { w.Long(-1); return; }
            w.Long(b.Length);
            if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
            w.Int(0);
        }
    }

    /// <summary>Type info of an incoming value (RPC parameter or bulk-load column), read from the client.</summary>
    sealed class TypeInfo
    {
        public byte Type; public int MaxLen; public byte Precision, Scale; public byte[] Collation;
        public bool Plp => (Type == 0xA5 || Type == 0xA7 || Type == 0xAD || Type == 0xAF || Type == 0xE7 || Type == 0xEF) && MaxLen == 0xFFFF;
        public bool IsChar => Type == 0xA7 || Type == 0xAF || Type == 0x23 || Type == 0xE7 || Type == 0xEF || Type == 0x63;

        static int FixedLen(byte t) => t switch
        {
            0x1F => 0, 0x30 => 1, 0x32 => 1, 0x34 => 2, 0x38 => 4, 0x3A => 4, 0x3B => 4, 0x3C => 8, 0x3D => 8,
            0x3E => 8, 0x7A => 4, 0x7F => 8, _ => -1
        };

        public static TypeInfo Read(TdsReader r, bool inColMetadata)
        {
            var t = new TypeInfo { Type = r.Byte() };
            if (FixedLen(t.Type) >= 0) { t.MaxLen = FixedLen(t.Type); return t; }
            switch (t.Type)
            {
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.MaxLen = r.Byte(); break;
                case 0x6A: case 0x6C: t.MaxLen = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.Byte(); break;
                case 0xA5: case 0xAD: t.MaxLen = r.UShort(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.MaxLen = r.UShort(); t.Collation = r.Bytes(5); break;
                case 0x22: case 0x23: case 0x63:
                    t.MaxLen = r.Int();
                    if (t.Type != 0x22) t.Collation = r.Bytes(5);
                    if (inColMetadata) { int parts = r.Byte(); for (int i = 0; i < parts; i++) r.UsVarChar(); }
                    break;
                // Any type code outside the cases above stops the request with
                // NotSupportedException, so parameters or bulk columns of types such as xml or
                // sql_variant fail here, though SQL Server accepts them.
                default: throw new NotSupportedException($"TDS type 0x{t.Type:X2} is not supported by the stand-in");
            }
            return t;
        }

        /// <summary>Reads one value; returns DBNull.Value for null, otherwise a CLR value
        /// (byte, short, int, long, bool, float, double, decimal, DateTime, string, byte[], Guid).</summary>
        public object ReadValue(TdsReader r)
        {
            int fixedLen = FixedLen(Type);
            if (fixedLen >= 0) return fixedLen == 0 ? DBNull.Value : Decode(r, fixedLen);
            switch (Type)
            {
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x6A: case 0x6C:
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    { int len = r.Byte(); return len == 0 ? DBNull.Value : Decode(r, len); }
                case 0x22: case 0x23: case 0x63:
                    {
                        int ptrLen = r.Byte(); if (ptrLen == 0) return DBNull.Value;
                        r.Bytes(ptrLen); r.Bytes(8); int len = r.Int(); return Decode(r, len);
                    }
                default:
                    if (Plp)
                    {
                        long total = r.Long(); if (total == -1) return DBNull.Value;
                        var m = new MemoryStream();
                        for (int n = r.Int(); n != 0; n = r.Int()) m.Write(r.Bytes(n));
                        return Convert(m.ToArray());
                    }
                    else
                    {
                        int len = r.UShort(); if (len == 0xFFFF) return DBNull.Value;
                        return Decode(r, len);
                    }
            }
        }

        object Convert(byte[] b)
        {
            if (Type == 0xE7 || Type == 0xEF || Type == 0x63) return Encoding.Unicode.GetString(b);
            // Non-Unicode text is always decoded as code page 1252 and the collation read with the
            // type info is ignored, whereas SQL Server takes the code page from that collation.
            if (IsChar) return Tds.Ansi.GetString(b);
            return b;
        }

        object Decode(TdsReader r, int len)
        {
            switch (Type)
            {
                case 0x30: return r.Byte();
                case 0x32: return r.Byte() != 0;
                case 0x34: return (short)r.UShort();
                case 0x38: return r.Int();
                case 0x7F: return r.Long();
                case 0x26: return len switch { 1 => (object)r.Byte(), 2 => (short)r.UShort(), 4 => r.Int(), _ => r.Long() };
                case 0x68: return r.Byte() != 0;
                case 0x3B: return BitConverter.ToSingle(r.Bytes(4));
                case 0x3E: return BitConverter.ToDouble(r.Bytes(8));
                case 0x6D: return len == 4 ? BitConverter.ToSingle(r.Bytes(4)) : BitConverter.ToDouble(r.Bytes(8));
                case 0x3C: case 0x7A: case 0x6E:
                    if (len == 4) return r.Int() / 10000m;
                    { long hi = r.Int(); long lo = r.UInt(); return ((hi << 32) | lo) / 10000m; }
                case 0x3D: case 0x3A: case 0x6F:
                    if (len == 4) { int dd = r.UShort(); int mins = r.UShort(); return Tds.Epoch1900.AddDays(dd).AddMinutes(mins); }
                    { int days = r.Int(); uint t = r.UInt(); return Tds.Epoch1900.AddDays(days).AddTicks((long)Math.Round(t * (double)TimeSpan.TicksPerSecond / 300)); }
                case 0x6A: case 0x6C:
                    {
                        bool pos = r.Byte() == 1;
                        var mag = new BigInteger(r.Bytes(len - 1), isUnsigned: true);
                        var d = (decimal)mag / (decimal)BigInteger.Pow(10, Scale);
                        return pos ? d : -d;
                    }
                case 0x24: return new Guid(r.Bytes(16));
                case 0x28: return DateFrom3(r);
                case 0x29: return DateTime.MinValue.Add(TimeFrom(r, len));
                case 0x2A: { var t = TimeFrom(r, len - 3); return DateFrom3(r).Add(t); }
                case 0x2B: { var t = TimeFrom(r, len - 5); var d = DateFrom3(r).Add(t); int off = (short)r.UShort(); return d.AddMinutes(off); }
                default: return Convert(r.Bytes(len));
            }
        }
        static DateTime DateFrom3(TdsReader r) { var b = r.Bytes(3); return DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16); }
        TimeSpan TimeFrom(TdsReader r, int len)
        {
            var b = r.Bytes(len); long v = 0; for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i];
            for (int i = Scale; i < 7; i++) v *= 10;
            return new TimeSpan(v);
        }
    }
}
