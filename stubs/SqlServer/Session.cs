// SQL Server stand-in: one TDS session (a plain connection, or one MARS session): login, SQL batches,
// RPC calls, bulk load and attention, each request run on PostgreSQL on the session's own connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>An error to send to the client as SQL Server would (number, severity).</summary>
    sealed class TdsError : Exception
    {
        public readonly int Number; public readonly byte Class;
        public TdsError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }

    sealed class Param
    {
        public string Name; public object Value; public TypeInfo Type; public bool Output;
        public NpgsqlParameter ToNpgsql()
        {
            var p = new NpgsqlParameter { ParameterName = Name.TrimStart('@') };
            object v = Value;
            switch (v)
            {
                case byte b: p.NpgsqlDbType = NpgsqlDbType.Smallint; p.Value = (short)b; return p;
                case bool _: p.NpgsqlDbType = NpgsqlDbType.Boolean; break;
                case short _: p.NpgsqlDbType = NpgsqlDbType.Smallint; break;
                case int _: p.NpgsqlDbType = NpgsqlDbType.Integer; break;
                case long _: p.NpgsqlDbType = NpgsqlDbType.Bigint; break;
                case float _: p.NpgsqlDbType = NpgsqlDbType.Real; break;
                case double _: p.NpgsqlDbType = NpgsqlDbType.Double; break;
                case decimal _: p.NpgsqlDbType = NpgsqlDbType.Numeric; break;
                case DateTime _: p.NpgsqlDbType = NpgsqlDbType.Timestamp; break;
                case Guid _: p.NpgsqlDbType = NpgsqlDbType.Uuid; break;
                case byte[] _: p.NpgsqlDbType = NpgsqlDbType.Bytea; break;
                case string _: p.NpgsqlDbType = NpgsqlDbType.Unknown; break;   // typed by PostgreSQL from its use, like a literal
                default:
                    p.NpgsqlDbType = Type?.Type switch
                    {
                        0x30 or 0x34 => NpgsqlDbType.Smallint, 0x32 or 0x68 => NpgsqlDbType.Boolean,
                        0x38 => NpgsqlDbType.Integer, 0x7F => NpgsqlDbType.Bigint,
                        0x26 => Type.MaxLen <= 2 ? NpgsqlDbType.Smallint : Type.MaxLen == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Bigint,
                        0x3B => NpgsqlDbType.Real, 0x3E => NpgsqlDbType.Double, 0x6D => Type.MaxLen == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double,
                        0x6A or 0x6C or 0x3C or 0x6E or 0x7A => NpgsqlDbType.Numeric,
                        0x3D or 0x3A or 0x6F or 0x28 or 0x2A => NpgsqlDbType.Timestamp,
                        0xA5 or 0xAD or 0x22 => NpgsqlDbType.Bytea,
                        _ => NpgsqlDbType.Unknown,
                    };
                    p.Value = DBNull.Value; return p;
            }
            p.Value = v;
            return p;
        }
    }

    sealed partial class Session
    {
        public const uint Window = 16;
        public readonly Connection Conn;
        public readonly int Sid;
        public bool Mars;
        public uint SendSeq, RecvCount, Advertised = 4;
        public static readonly ConcurrentDictionary<int, Session> ByPid = new ConcurrentDictionary<int, Session>();

        sealed class Msg { public byte Type; public bool Reset; public byte[] Data; }
        readonly BlockingCollection<Msg> queue = new BlockingCollection<Msg>();
        MemoryStream pendingBytes = new MemoryStream();      // MARS: bytes of TDS packets not yet complete
        MemoryStream message; byte messageType; bool messageReset;
        int attention;
        public bool AttentionPending => Volatile.Read(ref attention) != 0;

        NpgsqlConnection pg; string pgDb; int pgPid;
        volatile NpgsqlCommand current;
        bool nocount, fmtonly;
        BulkTarget bulk;

        public Session(Connection c, int sid)
        {
            Conn = c; Sid = sid;
            new Thread(Work) { IsBackground = true, Name = "tds-session" }.Start();
        }

        // ---- receiving (reader thread) ----

        public void AddSmpData(byte[] data)
        {
            RecvCount++;
            pendingBytes.Write(data);
            var b = pendingBytes.GetBuffer(); int len = (int)pendingBytes.Length, pos = 0;
            while (len - pos >= 8)
            {
                int plen = (b[pos + 2] << 8) | b[pos + 3];
                if (len - pos < plen) break;
                var payload = new byte[plen - 8];
                Array.Copy(b, pos + 8, payload, 0, payload.Length);
                AddPacket(b[pos], b[pos + 1], payload);
                pos += plen;
            }
            var rest = new MemoryStream(); rest.Write(b, pos, len - pos); pendingBytes = rest;
        }

        public void AddPacket(byte type, byte status, byte[] payload)
        {
            if (type == Tds.Attention)
            {
                Interlocked.Exchange(ref attention, 1);
                try { current?.Cancel(); } catch { }
                queue.Add(new Msg { Type = Tds.Attention });
                return;
            }
            if (message == null) { message = new MemoryStream(); messageType = type; messageReset = (status & 0x18) != 0; }
            message.Write(payload);
            if ((status & 1) != 0)
            {
                queue.Add(new Msg { Type = messageType, Reset = messageReset, Data = message.ToArray() });
                message = null;
            }
        }

        public void Stop()
        {
            try { current?.Cancel(); } catch { }
            queue.CompleteAdding();
        }

        public void SendPacket(byte[] packet, int len) => Conn.SendPacket(this, packet, len);

        // ---- the worker ----

        void Work()
        {
            try
            {
                foreach (var m in queue.GetConsumingEnumerable())
                {
                    if (m.Type == Tds.Attention)
                    {
                        if (Interlocked.Exchange(ref attention, 0) == 1)
                        {
                            var aw = new TdsWriter(this);
                            aw.Done(Tds.Done, Tds.DoneAttn, 0, 0); aw.Flush(true);
                        }
                        continue;
                    }
                    if (AttentionPending) continue;
                    var w = new TdsWriter(this);
                    // A reset request restores only the current database, NOCOUNT and FMTONLY
                    // here, and the PostgreSQL session with its temporary tables and other
                    // settings carries over, whereas SQL Server returns the whole session to its
                    // state after login.
                    if (m.Reset) { Conn.Database = Conn.LoginDatabase; nocount = false; fmtonly = false; }
                    var r = new TdsReader(m.Data);
                    switch (m.Type)
                    {
                        case Tds.Login7: if (!Login(r, w)) { w.Flush(true); Conn.Close(); return; } break;
                        case Tds.SqlBatch: Batch(r, w); break;
                        case Tds.Rpc: Rpc(r, w); break;
                        case Tds.BulkLoad: BulkLoad(r, w); break;
                        case Tds.TransMgr: Transaction(r, w); break;
                        default:
                            var ex = new Exec(this, w, false);
                            ex.Error(new TdsError(40000, $"The stand-in does not support TDS request type 0x{m.Type:X2}."));
                            ex.Finish(); break;
                    }
                    if (Interlocked.Exchange(ref attention, 0) == 1) w.Done(Tds.Done, Tds.DoneAttn, 0, 0);
                    w.Flush(true);
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("session: " + e); Conn.Close(); }
            finally { ClosePg(); }
        }

        void ClosePg()
        {
            if (pg == null) return;
            ByPid.TryRemove(pgPid, out _);
            try { pg.Dispose(); } catch { }
            pg = null; pgDb = null;
        }

        /// <summary>The session's PostgreSQL connection, in the connection's current database.</summary>
        NpgsqlConnection PgConnection()
        {
            if (pg != null && pgDb == Conn.Database && pg.FullState == System.Data.ConnectionState.Open && !killed) return pg;
            ClosePg();
            killed = false;
            pg = Pg.Open(Conn.Database);
            pgDb = Conn.Database; pgPid = pg.ProcessID;
            ByPid[pgPid] = this;
            return pg;
        }
        public int PgPid => pgPid;

        /// <summary>KILL ended this session's PostgreSQL backend: its next request gets a new one. The client's
        /// connection stays open, because Mono's SqlClient hands out a closed pooled connection without noticing.</summary>
        public void Killed() => killed = true;
        volatile bool killed;

        // ---- login ----

        bool Login(TdsReader r, TdsWriter w)
        {
            var b = r.Buf;
            int packetSize = BitConverter.ToInt32(b, 8);
            string Str(int at) { int off = BitConverter.ToUInt16(b, at), len = BitConverter.ToUInt16(b, at + 2); return Encoding.Unicode.GetString(b, off, len * 2); }
            string host = Str(36), user = Str(40), app = Str(48), db = Str(68);
            int pOff = BitConverter.ToUInt16(b, 44), pLen = BitConverter.ToUInt16(b, 46);
            var pw = new byte[pLen * 2];
            for (int i = 0; i < pw.Length; i++) { int x = b[pOff + i] ^ 0xA5; pw[i] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
            string password = Encoding.Unicode.GetString(pw);
            var s = Program.Settings;
            var ex = new Exec(this, w, false);
            // Only the single login named by LOGIN_USER and LOGIN_PASSWORD is accepted, unlike SQL
            // Server, which checks against its own list of logins.
            if (!user.Equals(s["LOGIN_USER"], StringComparison.OrdinalIgnoreCase) || password != s["LOGIN_PASSWORD"])
            {
                ex.Error(new TdsError(18456, $"Login failed for user '{user}'.", 14));
                ex.Finish();
                return false;
            }
            Conn.User = user; Conn.HostName = host; Conn.AppName = app;
            // An empty database in the login packet always means master here, whereas SQL Server
            // then uses the login's default database.
            string pgName = Pg.DbName(db == "" ? "master" : db);
            using (var master = Pg.Open("master"))
                if (!Pg.Exists(master, pgName))
                {
                    ex.Error(new TdsError(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11));
                    ex.Finish();
                    return false;
                }
            Conn.Database = Conn.LoginDatabase = pgName;
            try { PgConnection(); }
            catch (Exception e)
            {
                ex.Error(new TdsError(4060, $"Cannot open database \"{db}\" requested by the login: {e.Message}", 11));
                ex.Finish();
                return false;
            }
            Conn.Spid = pgPid & 0xFFFF;
            w.EnvChange(1, pgName, "master");
            w.Message(false, 5701, 2, 0, $"Changed database context to '{pgName}'.", ServerName);
            w.EnvChange(2, "us_english", "");
            w.EnvChange(7, new[] { (byte)Tds.Collation.Length }.Concat(Tds.Collation).ToArray(), new byte[] { 0 });
            var ack = new MemoryStream(); var aw = new BinaryWriter(ack);
            aw.Write((byte)1); aw.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            TdsWriter.WriteB(aw, "Microsoft SQL Server"); aw.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            w.Byte(Tds.LoginAck); w.UShort((int)ack.Length); w.Bytes(ack.ToArray());
            int size = packetSize <= 0 ? 4096 : Math.Clamp(packetSize, 512, 32767);
            w.EnvChange(4, size.ToString(), "4096");
            w.Done(Tds.Done, 0, 0, 0);
            Conn.PacketSize = size;   // for the next replies; this one is cut at the old size
            return true;
        }

        public static string ServerName => Environment.MachineName;

        // ---- transaction manager request: begin, commit or rollback of a local transaction ----

        static readonly byte[] TranDescriptor = { 8, 1, 0, 0, 0, 0, 0, 0, 0 }, NoDescriptor = { 0 };

        void Transaction(TdsReader r, TdsWriter w)
        {
            SkipAllHeaders(r);
            int request = r.UShort();   // 5 begin, 7 commit, 8 rollback
            var ex = new Exec(this, w, false);
            try
            {
                if (request != 5 && request != 7 && request != 8) throw new TdsError(40000, $"The stand-in does not support transaction request {request}.");
                using (var cmd = new NpgsqlCommand(request == 5 ? "begin" : request == 7 ? "commit" : "rollback", PgConnection())) cmd.ExecuteNonQuery();
                // ENVCHANGE 8 hands out the transaction's descriptor; 9 (commit) and 10 (rollback) end it.
                if (ex.Begin()) w.EnvChange((byte)(request == 5 ? 8 : request + 2), request == 5 ? TranDescriptor : NoDescriptor, request == 5 ? NoDescriptor : TranDescriptor);
            }
            catch (Exception e) when (!(e is IOException)) { ex.Error(e); }
            ex.Finish();
        }

        // ---- SQL batch ----

        static void SkipAllHeaders(TdsReader r)
        {
            if (r.Buf.Length - r.Pos < 4) return;
            int total = BitConverter.ToInt32(r.Buf, r.Pos);
            if (total >= 4 && total <= r.Buf.Length - r.Pos) r.Pos += total;
        }

        void Batch(TdsReader r, TdsWriter w)
        {
            SkipAllHeaders(r);
            string sql = r.Unicode((r.Buf.Length - r.Pos) / 2);
            if (Trace) Console.Error.WriteLine($"[{Sid}] batch: {sql}");
            var ex = new Exec(this, w, false);
            var m = reBulkMeta.Match(sql);
            if (m.Success)
            {   // SqlBulkCopy's metadata batch, run statement by statement here
                Statement("select @@trancount", null, ex);
                fmtonly = true;
                try { RunPg("select * from " + m.Groups["t"].Value, null, ex); }
                catch (Exception e) when (!(e is IOException)) { ex.Error(e); }
                finally { fmtonly = false; }
                try { TableCollations(m.Groups["o"].Value.Replace("''", "'"), ex); }
                catch (Exception e) when (!(e is IOException)) { ex.Error(e); }
            }
            else RunTSql(sql, null, ex);
            ex.Finish();
        }

        /// <summary>Runs a T-SQL batch statement by statement; an error ends its statement, not the batch (as in SQL Server).</summary>
        void RunTSql(string sql, List<Param> ps, Exec ex)
        {
            IReadOnlyList<string> statements;
            try { statements = TSqlTranslator.Split(sql); }
            catch (Exception e) { ex.Error(e); return; }
            foreach (var st in statements)
            {
                if (AttentionPending) return;
                if (string.IsNullOrWhiteSpace(st)) continue;
                try { Statement(st.Trim(), ps, ex); }
                catch (Exception e) when (!(e is IOException)) { if (!AttentionPending) ex.Error(e); }
            }
        }

        public static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_TRACE") == "1";
        static readonly Regex reBulkMeta = new Regex(@"^\s*select\s+@@trancount\s*;?\s*SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(?<t>.+?)\s+SET\s+FMTONLY\s+OFF\s+exec\s+\S*?sp_tablecollations_\d+\s+N'(?<o>(?:[^']|'')*)'\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex reUse = new Regex(@"^USE\s+(?<db>.+?)\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex reSet = new Regex(@"^SET\s+(?<opt>\w+)\s+(?<val>\w+)", RegexOptions.IgnoreCase);
        static readonly Regex reTranCount = new Regex(@"^SELECT\s+@@TRANCOUNT\s*;?$", RegexOptions.IgnoreCase);
        static readonly Regex reExec = new Regex(@"^EXEC(UTE)?\s+(?<name>(\[[^\]]*\]|[\w#$@]+)?(\s*\.\s*(\[[^\]]*\]|[\w#$@]+)?)*)\s*(?<args>.*?)\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex reInsertBulk = new Regex(@"^INSERT\s+BULK\s+(?<table>.+?)\s*\((?<cols>.*)\)(\s*WITH\s*\(.*\))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex reDatabase = new Regex(@"^(?<verb>CREATE|DROP|ALTER)\s+DATABASE\s+(?<ifx>IF\s+EXISTS\s+)?(?<name>\[(?:[^\]]|\]\])*\]|""[^""]*""|[\w$#@]+)(?<rest>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex reKill = new Regex(@"^KILL\s+(?<spid>\d+)\s*;?$", RegexOptions.IgnoreCase);
        static readonly Regex reProc = new Regex(@"^(?<verb>CREATE\s+OR\s+ALTER|CREATE|ALTER)\s+PROC(EDURE)?\s+(?<name>(\[[^\]]*\]|[\w#$@]+)(\s*\.\s*(\[[^\]]*\]|[\w#$@]+))*)(?<params>.*?)\bAS\b(?<body>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex reCreateTable = new Regex(@"^CREATE\s+TABLE\s+(?<name>(\[[^\]]*\]|""[^""]*""|[\w#$@]+)(\s*\.\s*(\[[^\]]*\]|""[^""]*""|[\w#$@]+))*)\s*\((?<body>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex reDropProc = new Regex(@"^DROP\s+PROC(EDURE)?\s+(?<ifx>IF\s+EXISTS\s+)?(?<name>.+?)\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        void Statement(string st, List<Param> ps, Exec ex)
        {
            Match m;
            if ((m = reUse.Match(st)).Success) { UseDatabase(Unquote(m.Groups["db"].Value), ex); return; }
            if ((m = reSet.Match(st)).Success)
            {
                // Only NOCOUNT and FMTONLY take effect; any other option is acknowledged with a
                // DONE and ignored, where SQL Server would apply it. For example, SET TRANSACTION
                // ISOLATION LEVEL SERIALIZABLE matches with opt TRANSACTION and val ISOLATION and
                // changes nothing.
                string opt = m.Groups["opt"].Value.ToUpperInvariant(); bool on = m.Groups["val"].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                if (opt == "NOCOUNT") nocount = on;
                if (opt == "FMTONLY") fmtonly = on;
                ex.Done(0, 0, 0);
                return;
            }
            // The count is always 0 here, even after a begin through a transaction manager request
            // or a batch, whereas SQL Server reports the number of open transactions.
            if (reTranCount.IsMatch(st))
            {
                ex.Result(new[] { new ColDesc("", new SqlType(SqlKind.Int)) }, new[] { new object[] { 0 } });
                return;
            }
            if ((m = reExec.Match(st)).Success) { ExecProcedure(LastPart(m.Groups["name"].Value), ParseArgs(m.Groups["args"].Value), ex, false); return; }
            if ((m = reInsertBulk.Match(st)).Success) { InsertBulk(m.Groups["table"].Value, m.Groups["cols"].Value); ex.Done(0, 0, 0); return; }
            if ((m = reDatabase.Match(st)).Success) { DatabaseDdl(m.Groups["verb"].Value.ToUpperInvariant(), Unquote(m.Groups["name"].Value), m.Groups["ifx"].Success, ex); return; }
            if ((m = reKill.Match(st)).Success) { Kill(int.Parse(m.Groups["spid"].Value), ex); return; }
            if ((m = reProc.Match(st)).Success) { CreateProcedure(m, ex); return; }
            if ((m = reDropProc.Match(st)).Success) { DropProcedure(LastPart(m.Groups["name"].Value), m.Groups["ifx"].Success, ex); return; }
            RunPg(st, ps, ex);
            if ((m = reCreateTable.Match(st)).Success) RecordDeclaredNames(m);
        }

        /// <summary>Runs one statement on PostgreSQL after rewriting it, sending its result sets and row count.</summary>
        void RunPg(string tsql, List<Param> ps, Exec ex)
        {
            string sql = TSqlTranslator.Rewrite(tsql);
            if (string.IsNullOrWhiteSpace(sql)) { ex.Done(0, 0, 0); return; }
            var c = PgConnection();
            var declared = Pg.Columns(pgDb, c);
            using var cmd = new NpgsqlCommand(sql, c);
            if (ps != null) foreach (var p in ps) cmd.Parameters.Add(p.ToNpgsql());
            current = cmd;
            try
            {
                if (AttentionPending) return;
                using var rd = cmd.ExecuteReader(fmtonly ? System.Data.CommandBehavior.SchemaOnly : System.Data.CommandBehavior.Default);
                bool anyResult = false;
                do
                {
                    if (rd.FieldCount == 0) continue;
                    anyResult = true;
                    var fields = Pg.Fields(rd);
                    var cols = fields.Select(f => Pg.Map(f, declared)).ToArray();
                    if ((ps == null || ps.Count == 0) && fields.Any(f => f.TypeOid == 21 && f.TableOid == 0)
                        && Pg.ResultTypeNames(pgDb, sql) is string[] types && types.Length == cols.Length)
                        for (int i = 0; i < cols.Length; i++)
                            if (types[i] == "tinyint") cols[i] = new ColDesc(cols[i].Name, new SqlType(SqlKind.TinyInt));
                    if (!ex.Begin()) return;
                    ex.W.ColMetadata(cols);
                    long n = 0; var vals = new object[cols.Length];
                    while (!AttentionPending && rd.Read())
                    {
                        for (int i = 0; i < cols.Length; i++) vals[i] = Pg.Read(rd, i, cols[i].Type, fields[i].TypeOid);
                        ex.W.Byte(Tds.Row);
                        for (int i = 0; i < cols.Length; i++) cols[i].Type.WriteValue(ex.W, vals[i]);
                        n++;
                    }
                    if (AttentionPending) return;
                    ex.Done(nocount ? (ushort)0 : Tds.DoneCount, Tds.CmdSelect, n);
                } while (rd.NextResult());
                if (!anyResult)
                {
                    ushort verb = Verb(tsql);
                    long count = rd.RecordsAffected;
                    ex.Done(verb != 0 && count >= 0 && !nocount ? Tds.DoneCount : (ushort)0, verb, Math.Max(0, count));
                }
            }
            finally
            {
                current = null;
                if (Regex.IsMatch(sql, @"\b(CREATE|ALTER|DROP)\s", RegexOptions.IgnoreCase)) Pg.Invalidate(pgDb);
            }
        }

        static ushort Verb(string tsql)
        {
            var w = Regex.Match(tsql, @"^\W*(\w+)").Groups[1].Value.ToUpperInvariant();
            return w switch { "INSERT" => Tds.CmdInsert, "UPDATE" => Tds.CmdUpdate, "DELETE" => Tds.CmdDelete, "MERGE" => Tds.CmdUpdate, _ => (ushort)0 };
        }

        void UseDatabase(string name, Exec ex)
        {
            string db = Pg.DbName(name);
            if (!Pg.Exists(PgConnection(), db)) throw new TdsError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
            string old = Conn.Database;
            Conn.Database = db;
            if (!ex.Begin()) return;
            ex.W.EnvChange(1, db, old);
            ex.W.Message(false, 5701, 1, 0, $"Changed database context to '{db}'.", ServerName);
            ex.Done(0, 0, 0);
        }

        // ---- RPC ----

        void Rpc(TdsReader r, TdsWriter w)
        {
            SkipAllHeaders(r);
            while (!r.Eof)
            {
                string name; int nl = r.UShort();
                name = nl == 0xFFFF ? r.UShort() switch
                {
                    10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", var id => "procid " + id
                } : r.Unicode(nl);
                r.UShort();   // option flags
                var ps = new List<Param>();
                bool more = false;
                while (!r.Eof)
                {
                    byte next = r.Buf[r.Pos];
                    if (next == 0x80 || next == 0xFF) { r.Pos++; more = true; break; }
                    var p = new Param { Name = r.BVarChar() };
                    p.Output = (r.Byte() & 1) != 0;
                    p.Type = TypeInfo.Read(r, false);
                    p.Value = p.Type.ReadValue(r);
                    ps.Add(p);
                }
                if (Trace) Console.Error.WriteLine($"[{Sid}] rpc {name}: " + string.Join(", ", ps.Select(p => p.Name + "=" + p.Value)));
                var ex = new Exec(this, w, true);
                var outs = new List<(int ordinal, string name, int value)>();
                try { RunRpc(LastPart(name), ps, ex, outs); }
                catch (Exception e) when (!(e is IOException)) { if (!AttentionPending) ex.Error(e); }
                if (AttentionPending) return;
                ex.Flush();
                w.ReturnStatus(ex.HadError ? -6 : 0);
                foreach (var o in outs)
                {
                    w.Byte(Tds.ReturnValue); w.UShort(o.ordinal); w.BVarChar(o.name); w.Byte(1); w.Int(0); w.UShort(0);
                    w.Byte(0x26); w.Byte(4); w.Byte(4); w.Int(o.value);
                }
                w.Done(Tds.DoneProc, (ushort)((more ? Tds.DoneMore : 0) | (ex.HadError ? Tds.DoneError : 0)), 0, 0);
            }
        }

        void RunRpc(string name, List<Param> ps, Exec ex, List<(int, string, int)> outs)
        {
            switch (name.ToLowerInvariant())
            {
                case "sp_executesql":
                    // The second argument, the parameter definition list, is skipped and never
                    // checked, so the remaining parameters go to PostgreSQL by name only; SQL
                    // Server declares and validates them from that list.
                    RunTSql((string)ps[0].Value, ps.Skip(2).ToList(), ex);
                    return;
                case "sp_prepexec":
                case "sp_prepare":
                    {
                        int h = Conn.NewHandle();
                        lock (Conn.Prepared) Conn.Prepared[h] = new Prepared { Sql = (string)ps[2].Value };
                        outs.Add((0, ps[0].Name, h));
                        if (name.Equals("sp_prepexec", StringComparison.OrdinalIgnoreCase)) RunTSql((string)ps[2].Value, ps.Skip(3).ToList(), ex);
                        return;
                    }
                case "sp_execute":
                    {
                        Prepared p;
                        lock (Conn.Prepared) Conn.Prepared.TryGetValue(Convert.ToInt32(ps[0].Value), out p);
                        if (p == null) throw new TdsError(8179, $"Could not find prepared statement with handle {ps[0].Value}.");
                        RunTSql(p.Sql, ps.Skip(1).ToList(), ex);
                        return;
                    }
                case "sp_unprepare":
                    lock (Conn.Prepared) Conn.Prepared.Remove(Convert.ToInt32(ps[0].Value));
                    return;
                default:
                    ExecProcedure(name, ps, ex, true);
                    return;
            }
        }

        static string LastPart(string name)
        {
            var parts = name.Split('.');
            return Unquote(parts[parts.Length - 1].Trim());
        }

        static string Unquote(string s)
        {
            s = s.Trim().TrimEnd(';').Trim();
            if (s.StartsWith("[") && s.EndsWith("]")) return s.Substring(1, s.Length - 2).Replace("]]", "]");
            if (s.StartsWith("\"") && s.EndsWith("\"")) return s.Substring(1, s.Length - 2);
            return s;
        }

        /// <summary>Arguments of an EXEC in a batch: literals, positional or @name = value.</summary>
        static List<Param> ParseArgs(string args)
        {
            var list = new List<Param>();
            foreach (Match m in Regex.Matches(args, @"\G\s*(?:(?<n>@\w+)\s*=\s*)?(?<v>N?'(?:[^']|'')*'|[^,]+?)\s*(?:,|$)", RegexOptions.Singleline))
            {
                string v = m.Groups["v"].Value.Trim();
                object val;
                if (v.StartsWith("'") || v.StartsWith("N'") || v.StartsWith("n'")) val = v.Substring(v.IndexOf('\'') + 1, v.Length - v.IndexOf('\'') - 2).Replace("''", "'");
                else if (v.Equals("NULL", StringComparison.OrdinalIgnoreCase)) val = DBNull.Value;
                else if (long.TryParse(v, out var l)) val = l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                else if (decimal.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d)) val = d;
                else val = v;
                list.Add(new Param { Name = m.Groups["n"].Success ? m.Groups["n"].Value : null, Value = val });
            }
            return list;
        }
    }

    /// <summary>Token bookkeeping of one request: each statement's DONE is held back until the next
    /// token shows whether more follow (DONE_MORE) or the request ends.</summary>
    sealed class Exec
    {
        readonly Session s; public readonly TdsWriter W; readonly bool inProc;
        public bool HadError;
        bool pending; ushort pStatus, pCmd; long pCount;
        public Exec(Session s, TdsWriter w, bool inProc) { this.s = s; W = w; this.inProc = inProc; }

        /// <summary>Call before writing tokens; false once the client has cancelled.</summary>
        public bool Begin() { if (s.AttentionPending) return false; Flush(); return true; }
        public void Flush()
        {
            if (!pending) return;
            pending = false;
            W.Done(inProc ? Tds.DoneInProc : Tds.Done, (ushort)(pStatus | Tds.DoneMore), pCmd, pCount);
        }
        public void Done(ushort status, ushort cmd, long count)
        {
            if (!Begin()) return;
            pending = true; pStatus = status; pCmd = cmd; pCount = count;
        }
        public void Finish()
        {
            if (s.AttentionPending) return;
            if (pending) W.Done(Tds.Done, pStatus, pCmd, pCount);
            else W.Done(Tds.Done, HadError ? Tds.DoneError : (ushort)0, 0, 0);
            pending = false;
        }
        public void Error(Exception e)
        {
            int number = 50000; byte cls = 16; string msg = e.Message;
            if (e is TdsError te) { number = te.Number; cls = te.Class; }
            else if (e is PostgresException pe)
            {
                msg = pe.MessageText + (string.IsNullOrEmpty(pe.Detail) ? "" : " " + pe.Detail);
                number = pe.SqlState switch
                {
                    "42P01" => 208, "42703" => 207, "23505" => 2627, "23503" => 547, "23502" => 515, "22001" => 8152,
                    "22003" => 8115, "22012" => 8134, "42601" => 102, "42883" => 195, "42P07" => 2714, "3D000" => 911,
                    "55006" => 3702, "57014" => 3617, "22P02" => 245, "42804" => 206, _ => 50000
                };
            }
            else if (e is NpgsqlException ne && ne.InnerException != null) msg = ne.Message + " " + ne.InnerException.Message;
            else if (!(e is NpgsqlException)) Console.Error.WriteLine("error sent to client: " + e);
            if (!Begin()) return;
            W.Message(true, number, 1, cls, msg, Session.ServerName);
            HadError = true;
            pending = true; pStatus = Tds.DoneError; pCmd = 0; pCount = 0;
        }
        public void Info(int number, string msg) { if (Begin()) W.Message(false, number, 1, 0, msg, Session.ServerName); }

        /// <summary>Sends a whole result set made by the stand-in itself.</summary>
        public void Result(IList<ColDesc> cols, IEnumerable<object[]> rows)
        {
            if (!Begin()) return;
            W.ColMetadata(cols);
            long n = 0;
            foreach (var r in rows)
            {
                W.Byte(Tds.Row);
                for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(W, r[i]);
                n++;
            }
            Done(Tds.DoneCount, Tds.CmdSelect, n);
        }
    }
}
