// SQL Server stand-in: what the server answers itself from PostgreSQL's catalog: CREATE/ALTER/DROP DATABASE,
// KILL, sp_who2, sp_spaceused, sp_helpfile, sp_tablecollations_100, stored procedures, and SqlBulkCopy's bulk load.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers procedure calls, database DDL, KILL and bulk loads by querying PostgreSQL directly.
    /// Named system procedures build their result sets from pg_stat_activity, pg_class and size
    /// functions. User procedures are stored as text in tsql_procedures and replayed through
    /// RunTSql. INSERT BULK leaves a BulkTarget that the next bulk-load message consumes, then
    /// streams the rows through COPY FROM STDIN. Several result columns hold fixed values, where
    /// SQL Server reports measured ones.
    /// </summary>
    sealed class BulkTarget { public string Table; }

    sealed partial class Session
    {
        static readonly SqlType NVar128 = new SqlType(SqlKind.NVarChar, 128);

        /// <summary>EXEC / RPC of a named procedure: the system ones answered here, the others from tsql_procedures.</summary>
        void ExecProcedure(string name, List<Param> ps, Exec ex, bool rpc)
        {
            string lower = name.ToLowerInvariant();
            object Arg(string pname, int position)
            {
                var p = ps.FirstOrDefault(x => x.Name != null && x.Name.TrimStart('@').Equals(pname, StringComparison.OrdinalIgnoreCase))
                        ?? (position < ps.Count && ps[position].Name == null ? ps[position] : null);
                return p == null || p.Value is DBNull ? null : p.Value;
            }
            switch (lower)
            {
                // sp_who is answered with sp_who2's columns here. SQL Server's own sp_who returns
                // a smaller set: spid, ecid, status, loginame, hostname, blk, dbname, cmd and
                // request_id.
                case "sp_who2": case "sp_who": Who2(ex); return;
                case "sp_spaceused": SpaceUsed(Arg("objname", 0)?.ToString(), ex); return;
                case "sp_helpfile": HelpFile(ex); return;
                case "sp_tablecollations_100": case "sp_tablecollations_90": case "sp_tablecollations":
                    TableCollations(Arg("object", 0)?.ToString() ?? "", ex); return;
            }
            var c = PgConnection();
            string body, decl;
            using (var cmd = new NpgsqlCommand("SELECT body, params FROM tsql_procedures WHERE name = @n", c))
            {
                cmd.Parameters.AddWithValue("n", lower);
                using var rd = cmd.ExecuteReader();
                if (!rd.Read()) throw new TdsError(2812, $"Could not find stored procedure '{name}'.");
                body = rd.GetString(0); decl = rd.IsDBNull(1) ? "" : rd.GetString(1);
            }
            // positional arguments take the declared parameter names in order
            var names = Regex.Matches(decl, @"@\w+").Select(m => m.Value).ToList();
            for (int i = 0; i < ps.Count && i < names.Count; i++) if (ps[i].Name == null) ps[i].Name = names[i];
            RunTSql(body, ps.Where(p => p.Name != null).ToList(), ex);
        }

        void CreateProcedure(Match m, Exec ex)
        {
            string name = LastPart(m.Groups["name"].Value).ToLowerInvariant();
            string body = m.Groups["body"].Value.Trim();
            var be = Regex.Match(body, @"^BEGIN\b(?<b>.*)\bEND\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (be.Success) body = be.Groups["b"].Value;
            string decl = m.Groups["params"].Value.Trim().TrimStart('(').TrimEnd(')');
            using var cmd = new NpgsqlCommand(@"INSERT INTO tsql_procedures (name, params, body) VALUES (@n, @p, @b)
                ON CONFLICT (name) DO UPDATE SET params = excluded.params, body = excluded.body", PgConnection());
            cmd.Parameters.AddWithValue("n", name); cmd.Parameters.AddWithValue("p", decl); cmd.Parameters.AddWithValue("b", body);
            cmd.ExecuteNonQuery();
            ex.Done(0, 0, 0);
        }

        void DropProcedure(string name, bool ifExists, Exec ex)
        {
            using var cmd = new NpgsqlCommand("DELETE FROM tsql_procedures WHERE name = @n", PgConnection());
            cmd.Parameters.AddWithValue("n", name.ToLowerInvariant());
            if (cmd.ExecuteNonQuery() == 0 && !ifExists)
                throw new TdsError(3701, $"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.", 11);
            ex.Done(0, 0, 0);
        }

        static readonly HashSet<string> notColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX", "PERIOD" };

        /// <summary>Keeps the mixed-case column names of a CREATE TABLE (PostgreSQL folds them to lower case),
        /// so result columns carry them as SQL Server would (SqlBulkCopy matches mapped names case-sensitively).</summary>
        void RecordDeclaredNames(Match m)
        {
            string table = LastPart(m.Groups["name"].Value).ToLowerInvariant();
            var items = new List<string>(); var cur = new StringBuilder(); int depth = 0; char quote = '\0';
            foreach (char ch in m.Groups["body"].Value)
            {
                if (quote != '\0') { if (ch == quote) quote = '\0'; cur.Append(ch); continue; }
                if (ch == '[') quote = ']'; else if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == '(') depth++;
                else if (ch == ')' && depth-- == 0) break;
                else if (ch == ',' && depth == 0) { items.Add(cur.ToString()); cur.Clear(); continue; }
                cur.Append(ch);
            }
            items.Add(cur.ToString());
            var names = items.Select(i => Regex.Match(i, @"^\s*(\[(?<n>[^\]]*)\]|""(?<n>[^""]*)""|(?<n>[\w#$@]+))"))
                .Where(x => x.Success && !notColumns.Contains(x.Groups["n"].Value)).Select(x => x.Groups["n"].Value).ToList();
            using (var del = new NpgsqlCommand("DELETE FROM tsql_columns WHERE table_name = @t", PgConnection()))
            {
                del.Parameters.AddWithValue("t", table);
                del.ExecuteNonQuery();
            }
            foreach (var n in names.Where(n => n != n.ToLowerInvariant()).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                using var ins = new NpgsqlCommand("INSERT INTO tsql_columns VALUES (@t, @c, @d) ON CONFLICT DO NOTHING", PgConnection());
                ins.Parameters.AddWithValue("t", table); ins.Parameters.AddWithValue("c", n.ToLowerInvariant()); ins.Parameters.AddWithValue("d", n);
                ins.ExecuteNonQuery();
            }
            Pg.Invalidate(pgDb);
        }

        // ---- databases and sessions ----

        void DatabaseDdl(string verb, string name, bool ifExists, Exec ex)
        {
            string db = Pg.DbName(name);
            var c = PgConnection();
            bool exists = Pg.Exists(c, db);
            switch (verb)
            {
                case "CREATE":
                    if (exists) throw new TdsError(1801, $"Database '{name}' already exists. Choose a different database name.");
                    Pg.Execute(c, $"CREATE DATABASE \"{db.Replace("\"", "\"\"")}\"");
                    using (Pg.Open(db)) { }   // runs the setup SQL in it
                    break;
                case "ALTER":   // COLLATE, SET RECOVERY ...: nothing to do in PostgreSQL
                    if (!exists) throw new TdsError(5011, $"User does not have permission to alter database '{name}', the database does not exist, or the database is not in a state that allows access checks.", 14);
                    break;
                case "DROP":
                    if (!exists)
                    {
                        if (ifExists) break;
                        throw new TdsError(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.", 11);
                    }
                    if (db == Conn.Database) throw new TdsError(3702, $"Cannot drop database \"{name}\" because it is currently in use.");
                    try { Pg.Execute(c, $"DROP DATABASE \"{db.Replace("\"", "\"\"")}\""); }
                    catch (PostgresException e) when (e.SqlState == "55006")
                    { throw new TdsError(3702, $"Cannot drop database \"{name}\" because it is currently in use."); }
                    Pg.Forget(db);
                    break;
            }
            ex.Done(0, 0, 0);
        }

        void Kill(int spid, Exec ex)
        {
            if (Session.ByPid.TryGetValue(spid, out var target))
            {
                if (target.Conn == Conn) throw new TdsError(6104, "Cannot use KILL to kill your own process.");
                foreach (var s in target.Conn.Sessions())
                    if (s.PgPid != 0) { Terminate(s.PgPid); s.Killed(); }
            }
            else if (!Terminate(spid)) throw new TdsError(6106, $"Process ID {spid} is not an active process ID.");
            ex.Done(0, 0, 0);
        }

        bool Terminate(int pid)
        {
            using var cmd = new NpgsqlCommand("SELECT pg_terminate_backend(@p)", PgConnection());
            cmd.Parameters.AddWithValue("p", pid);
            return cmd.ExecuteScalar() is true;
        }

        void Who2(Exec ex)
        {
            var cols = new[] { "SPID", "Status", "Login", "HostName", "BlkBy", "DBName", "Command", "CPUTime", "DiskIO", "LastBatch", "ProgramName", "SPID", "REQUESTID" }
                .Select(n => new ColDesc(n, n == "CPUTime" || n == "DiskIO" || n == "REQUESTID" ? new SqlType(SqlKind.Int) : NVar128)).ToArray();
            var rows = new List<object[]>();
            using (var cmd = new NpgsqlCommand(@"SELECT pid, coalesce(state, ''), coalesce(usename::text, ''), coalesce(client_addr::text, '.'),
                    coalesce(datname::text, ''), to_char(coalesce(query_start, backend_start), 'MM/DD HH24:MI:SS'), coalesce(application_name, '')
                FROM pg_stat_activity WHERE backend_type = 'client backend' ORDER BY pid", PgConnection()))
            using (var rd = cmd.ExecuteReader())
                while (rd.Read())
                {
                    int pid = rd.GetInt32(0);
                    Session.ByPid.TryGetValue(pid, out var s);
                    bool active = rd.GetString(1) == "active";
                    string login = s?.Conn.User ?? rd.GetString(2), host = s?.Conn.HostName ?? rd.GetString(3), app = s?.Conn.AppName ?? rd.GetString(6);
                    rows.Add(new object[] { pid.ToString(), active ? "RUNNABLE" : "sleeping", login, host, "  .", rd.GetString(4),
                        active ? "SELECT" : "AWAITING COMMAND", 0, 0, rd.GetString(5), app, pid.ToString(), 0 });
                }
            ex.Result(cols, rows);
        }

        /// <summary>The table (case-insensitive name, optionally schema-qualified) and its columns in order: name and base type.</summary>
        (string quoted, List<(string name, string type)> cols) Table(string name)
        {
            var parts = name.Split('.').Select(p => Unquote(p)).Where(p => p != "").ToArray();
            string table = parts.Length > 0 ? parts[^1] : name;
            using var cmd = new NpgsqlCommand(@"SELECT c.oid::bigint, quote_ident(n.nspname) || '.' || quote_ident(c.relname) FROM pg_class c
                JOIN pg_namespace n ON n.oid = c.relnamespace
                WHERE lower(c.relname) = lower(@t) AND c.relkind IN ('r', 'p', 'v') AND pg_table_is_visible(c.oid)
                ORDER BY (c.relname = @t) DESC LIMIT 1", PgConnection());
            cmd.Parameters.AddWithValue("t", table);
            long oid; string quoted;
            using (var rd = cmd.ExecuteReader())
            {
                if (!rd.Read()) throw new TdsError(208, $"Invalid object name '{table}'.");
                oid = rd.GetInt64(0); quoted = rd.GetString(1);
            }
            var cols = new List<(string, string)>();
            using var cc = new NpgsqlCommand(@"SELECT a.attname::text, format_type(coalesce(nullif(t.typbasetype, 0), a.atttypid), NULL)
                FROM pg_attribute a JOIN pg_type t ON t.oid = a.atttypid
                WHERE a.attrelid = @o AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum", PgConnection());
            cc.Parameters.AddWithValue("o", NpgsqlTypes.NpgsqlDbType.Oid, (uint)oid);
            using (var rd = cc.ExecuteReader()) while (rd.Read()) cols.Add((rd.GetString(0), rd.GetString(1)));
            return (quoted, cols);
        }

        static bool IsCharType(string pgType) => pgType.StartsWith("character") || pgType == "text" || pgType == "name";

        void TableCollations(string obj, Exec ex)
        {
            var (_, tcols) = Table(obj);
            var cols = new[] { new ColDesc("colid", new SqlType(SqlKind.Int)), new ColDesc("name", NVar128),
                new ColDesc("tds_collation_100", new SqlType(SqlKind.VarBinary, 5)), new ColDesc("collation_name", NVar128) };
            // Every character column reports the same collation whatever collation the PostgreSQL
            // column has, whereas SQL Server reports each column's own.
            ex.Result(cols, tcols.Select((c, i) => IsCharType(c.type)
                ? new object[] { i + 1, c.name, Tds.Collation, Tds.CollationName }
                : new object[] { i + 1, c.name, DBNull.Value, DBNull.Value }));
        }

        static string Kb(long bytes) => (bytes / 1024).ToString(CultureInfo.InvariantCulture) + " KB";

        void SpaceUsed(string obj, Exec ex)
        {
            var c = PgConnection();
            if (obj == null)
            {
                using var dc = new NpgsqlCommand("SELECT pg_database_size(current_database())", c);
                long size = Convert.ToInt64(dc.ExecuteScalar());
                // Without an object name, SQL Server's sp_spaceused computes unallocated space and
                // also returns a second result set with reserved, data, index_size and unused.
                // Here only this one row comes back, with unallocated space fixed at 0.00 MB.
                ex.Result(new[] { new ColDesc("database_name", NVar128), new ColDesc("database_size", NVar128), new ColDesc("unallocated space", NVar128) },
                    new[] { new object[] { Conn.Database, (size / 1048576.0).ToString("0.00", CultureInfo.InvariantCulture) + " MB", "0.00 MB" } });
                return;
            }
            string quoted;
            try { quoted = Table(obj).quoted; }
            catch (TdsError) { throw new TdsError(15009, $"The object '{obj}' does not exist in database '{Conn.Database}' or is invalid for this operation.", 11); }
            using var cmd = new NpgsqlCommand($@"SELECT (SELECT count(*) FROM {quoted}), pg_total_relation_size('{quoted.Replace("'", "''")}'::regclass),
                pg_relation_size('{quoted.Replace("'", "''")}'::regclass), pg_indexes_size('{quoted.Replace("'", "''")}'::regclass)", c);
            using var rd = cmd.ExecuteReader();
            rd.Read();
            long rows = rd.GetInt64(0), reserved = rd.GetInt64(1), data = rd.GetInt64(2), index = rd.GetInt64(3);
            rd.Close();
            var names = new[] { "name", "rows", "reserved", "data", "index_size", "unused" };
            ex.Result(names.Select(n => new ColDesc(n, NVar128)).ToArray(),
                new[] { new object[] { Unquote(obj.Split('.').Last()), rows.ToString(CultureInfo.InvariantCulture), Kb(reserved), Kb(data), Kb(index), Kb(Math.Max(0, reserved - data - index)) } });
        }

        void HelpFile(Exec ex)
        {
            using var cmd = new NpgsqlCommand(@"SELECT pg_database_size(current_database()), current_setting('data_directory') || '/base/' || d.oid
                FROM pg_database d WHERE d.datname = current_database()", PgConnection());
            long size; string file;
            using (var rd = cmd.ExecuteReader()) { rd.Read(); size = rd.GetInt64(0); file = rd.GetString(1); }
            var cols = new[] { new ColDesc("name", NVar128), new ColDesc("fileid", new SqlType(SqlKind.SmallInt)), new ColDesc("filename", new SqlType(SqlKind.NVarChar, 260)),
                new ColDesc("filegroup", NVar128), new ColDesc("size", new SqlType(SqlKind.NVarChar, 18)), new ColDesc("maxsize", new SqlType(SqlKind.NVarChar, 18)),
                new ColDesc("growth", new SqlType(SqlKind.NVarChar, 18)), new ColDesc("usage", new SqlType(SqlKind.NVarChar, 9)) };
            // One row describes the whole database directory, with fixed maxsize and growth. SQL
            // Server's sp_helpfile lists every file of the database, the log file included, with
            // its real settings.
            ex.Result(cols, new[] { new object[] { Conn.Database, (short)1, file, "PRIMARY", Kb(size), "Unlimited", "10%", "data only" } });
        }

        // ---- bulk load (SqlBulkCopy) ----

        void InsertBulk(string table, string cols) => bulk = new BulkTarget { Table = table.Trim() };

        void BulkLoad(TdsReader r, TdsWriter w)
        {
            var ex = new Exec(this, w, false);
            try
            {
                if (bulk == null) throw new TdsError(4804, "The bulk load was not preceded by INSERT BULK.");
                var target = bulk; bulk = null;
                if (r.Byte() != Tds.ColMetadata) throw new InvalidDataException("bulk load without COLMETADATA");
                int n = r.UShort();
                var names = new string[n]; var types = new TypeInfo[n];
                for (int i = 0; i < n; i++) { r.UInt(); r.UShort(); types[i] = TypeInfo.Read(r, true); names[i] = r.BVarChar(); }
                var (quoted, tcols) = Table(target.Table);
                string Actual(string col) => tcols.Select(t => t.name).FirstOrDefault(t => t == col)
                    ?? tcols.Select(t => t.name).FirstOrDefault(t => t.Equals(col, StringComparison.OrdinalIgnoreCase))
                    ?? throw new TdsError(207, $"Invalid column name '{col}'.");
                string copy = $"COPY {quoted} ({string.Join(", ", names.Select(x => "\"" + Actual(x).Replace("\"", "\"\"") + "\""))}) FROM STDIN";
                long rows = 0;
                var c = PgConnection();
                using (var tw = c.BeginTextImport(copy))
                {
                    var line = new StringBuilder();
                    while (!r.Eof)
                    {
                        byte tok = r.Byte();
                        if (tok == Tds.Done || tok == Tds.DoneProc || tok == Tds.DoneInProc) { r.Pos += 12; continue; }
                        if (tok != Tds.Row) throw new InvalidDataException($"unexpected token 0x{tok:X2} in bulk load");
                        line.Clear();
                        for (int i = 0; i < n; i++)
                        {
                            if (i > 0) line.Append('\t');
                            CopyText(line, types[i].ReadValue(r));
                        }
                        line.Append('\n');
                        tw.Write(line.ToString());
                        rows++;
                    }
                }
                ex.Done(Tds.DoneCount, Tds.CmdInsert, rows);
            }
            catch (Exception e) when (!(e is IOException)) { ex.Error(e); }
            ex.Finish();
        }

        static void CopyText(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: case DBNull _: sb.Append("\\N"); return;
                case bool b: sb.Append(b ? '1' : '0'); return;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case decimal m: sb.Append(m.ToString(CultureInfo.InvariantCulture)); return;
                case DateTime t: sb.Append(t.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture)); return;
                case byte[] bytes: sb.Append("\\\\x").Append(Convert.ToHexString(bytes)); return;
                case string s:
                    foreach (char ch in s)
                        switch (ch)
                        {
                            case '\\': sb.Append("\\\\"); break;
                            case '\t': sb.Append("\\t"); break;
                            case '\n': sb.Append("\\n"); break;
                            case '\r': sb.Append("\\r"); break;
                            default: sb.Append(ch); break;
                        }
                    return;
                default: sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return;
            }
        }
    }
}
