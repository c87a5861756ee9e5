// SQL Server stand-in: the PostgreSQL side: one database per SQL Server database, its one-time setup,
// and the mapping of PostgreSQL result columns to the SQL Server types the programs read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Npgsql;

namespace SqlServerStandIn
{
    sealed class PgField { public string Name; public uint TypeOid, TableOid; public int TypeMod; public short AttNum; }

    static class Pg
    {
        static Settings settings;
        static readonly object gate = new object();
        static readonly Dictionary<string, NpgsqlDataSource> sources = new Dictionary<string, NpgsqlDataSource>();
        static readonly HashSet<string> setUp = new HashSet<string>();
        static readonly Dictionary<string, TableColumns> columnInfo = new Dictionary<string, TableColumns>();

        // What the stand-in itself needs in every database: sys.databases, sys.login_token and the stored procedures' table.
        const string OwnSetupSql = @"
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_collation WHERE collname = 'standin_ci') THEN
    CREATE COLLATION standin_ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
  END IF;
END $$;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE OR REPLACE VIEW sys.databases AS
  SELECT datname::varchar(128) COLLATE standin_ci AS name, oid::int AS database_id,
         'SQL_Latin1_General_CP1_CI_AS'::varchar(128) AS collation_name
  FROM pg_database WHERE NOT datistemplate AND datname <> 'postgres';
CREATE OR REPLACE VIEW sys.login_token AS
  SELECT current_user::varchar(128) AS name, 'SQL LOGIN'::varchar(128) AS type
  UNION ALL SELECT 'sysadmin', 'SERVER ROLE' FROM pg_roles WHERE rolname = current_user AND rolsuper
  UNION ALL SELECT 'dbcreator', 'SERVER ROLE' FROM pg_roles WHERE rolname = current_user AND rolcreatedb;
CREATE TABLE IF NOT EXISTS tsql_procedures (name varchar(256) PRIMARY KEY, params text, body text);
CREATE TABLE IF NOT EXISTS tsql_columns (table_name varchar(256), column_name varchar(256), declared varchar(256), PRIMARY KEY (table_name, column_name));";

        public static void Init(Settings s)
        {
            settings = s;
            using (var c = Open("postgres"))
                if (!Exists(c, "master")) Execute(c, "CREATE DATABASE master");
            using (Open("master")) { }
        }

        /// <summary>SQL Server database names are case-insensitive: PostgreSQL databases carry the lower-case name.</summary>
        public static string DbName(string sqlServerName) => sqlServerName.Trim().ToLowerInvariant();

        static NpgsqlDataSource Source(string db)
        {
            lock (gate)
            {
                if (sources.TryGetValue(db, out var ds)) return ds;
                var b = new NpgsqlConnectionStringBuilder
                {
                    Host = settings["PG_HOST"], Port = int.Parse(settings["PG_PORT"]), Username = settings["PG_USER"],
                    Database = db, Pooling = false, CommandTimeout = 0, Timeout = 30,
                };
                if (settings["PG_PASSWORD"] != "") b.Password = settings["PG_PASSWORD"];
                ds = NpgsqlDataSource.Create(b.ConnectionString);
                sources[db] = ds;
                return ds;
            }
        }

        /// <summary>Opens a connection to a database (lower-case name), running the setup SQL there the first time.</summary>
        public static NpgsqlConnection Open(string db)
        {
            var c = Source(db).CreateConnection();
            c.Open();
            if (db != "postgres") EnsureSetUp(db, c);
            return c;
        }

        static void EnsureSetUp(string db, NpgsqlConnection c)
        {
            lock (gate) { if (setUp.Contains(db)) return; }
            lock (string.Intern("setup:" + db))
            {
                lock (gate) { if (setUp.Contains(db)) return; }
                Execute(c, TSqlTranslator.DatabaseSetupSql);
                Execute(c, OwnSetupSql);
                lock (gate) setUp.Add(db);
            }
        }

        /// <summary>Forgets what is known of a database (after DROP DATABASE).</summary>
        public static void Forget(string db)
        {
            lock (gate)
            {
                setUp.Remove(db); columnInfo.Remove(db);
                if (sources.Remove(db, out var ds)) ds.Dispose();
            }
        }

        public static bool Exists(NpgsqlConnection c, string db)
        {
            using var cmd = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @n", c);
            cmd.Parameters.AddWithValue("n", db);
            return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }

        public static void Execute(NpgsqlConnection c, string sql)
        {
            if (string.IsNullOrWhiteSpace(sql)) return;
            using var cmd = new NpgsqlCommand(sql, c);
            cmd.ExecuteNonQuery();
        }

        // ---- what was declared for table columns: SQL Server type (domains tinyint / tsql_bit) and name case ----

        public sealed class TableColumns
        {
            public readonly Dictionary<long, SqlKind> Kinds = new Dictionary<long, SqlKind>();
            public readonly Dictionary<long, string> Names = new Dictionary<long, string>();   // mixed-case names from CREATE TABLE
        }

        public static void Invalidate(string db) { lock (gate) columnInfo.Remove(db); }

        /// <summary>Declared types and names by (table oid, attnum); loaded before a statement runs, dropped after DDL.</summary>
        public static TableColumns Columns(string db, NpgsqlConnection c)
        {
            lock (gate) if (columnInfo.TryGetValue(db, out var d)) return d;
            var info = new TableColumns();
            using (var cmd = new NpgsqlCommand(@"SELECT a.attrelid::bigint, a.attnum, t.typname::text FROM pg_attribute a
                JOIN pg_type t ON t.oid = a.atttypid WHERE t.typtype = 'd' AND t.typname IN ('tinyint', 'tsql_bit')
                AND a.attnum > 0 AND NOT a.attisdropped", c))
            using (var rd = cmd.ExecuteReader())
                while (rd.Read())
                    info.Kinds[Key((uint)rd.GetInt64(0), rd.GetInt16(1))] = rd.GetString(2) == "tinyint" ? SqlKind.TinyInt : SqlKind.Bit;
            using (var cmd = new NpgsqlCommand(@"SELECT c.oid::bigint, a.attnum, tc.declared::text FROM tsql_columns tc
                JOIN pg_class c ON c.relname = tc.table_name AND pg_table_is_visible(c.oid)
                JOIN pg_attribute a ON a.attrelid = c.oid AND a.attname = tc.column_name AND NOT a.attisdropped", c))
            using (var rd = cmd.ExecuteReader())
                while (rd.Read()) info.Names[Key((uint)rd.GetInt64(0), rd.GetInt16(1))] = rd.GetString(2);
            lock (gate) columnInfo[db] = info;
            return info;
        }

        static long Key(uint table, short attnum) => ((long)table << 16) | (ushort)attnum;

        /// <summary>The declared type names of a statement's result columns, read from a temporary view of it on a
        /// connection of its own: PostgreSQL describes a tinyint that is no table column (from a UNION, a subquery)
        /// by its base type only. Null when the statement can't be a view.</summary>
        public static string[] ResultTypeNames(string db, string sql)
        {
            try
            {
                using var c = Open(db);
                Execute(c, "CREATE TEMP VIEW tsql_describe AS " + sql.Trim().TrimEnd(';'));
                using var cmd = new NpgsqlCommand(@"SELECT t.typname FROM pg_attribute a JOIN pg_type t ON t.oid = a.atttypid
                    WHERE a.attrelid = 'tsql_describe'::regclass AND a.attnum > 0 ORDER BY a.attnum", c);
                using var rd = cmd.ExecuteReader();
                var names = new List<string>();
                while (rd.Read()) names.Add(rd.GetString(0));
                return names.ToArray();
            }
            catch (PostgresException) { return null; }
        }

        // ---- result columns ----

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        static readonly FieldInfo rowDescription = typeof(NpgsqlDataReader).GetField("RowDescription", Any);
        static readonly Type fieldType = typeof(NpgsqlDataReader).Assembly.GetType("Npgsql.BackendMessages.FieldDescription");
        static readonly PropertyInfo pTypeMod = fieldType?.GetProperty("TypeModifier", Any), pTable = fieldType?.GetProperty("TableOID", Any),
            pAttNum = fieldType?.GetProperty("ColumnAttributeNumber", Any);

        /// <summary>The RowDescription fields (type, type modifier, source table and column) of the current result
        /// (read from Npgsql's internal RowDescription; without it, no table columns are known).</summary>
        public static PgField[] Fields(NpgsqlDataReader rd)
        {
            var fields = new PgField[rd.FieldCount];
            object desc = rowDescription?.GetValue(rd);
            var item = desc?.GetType().GetProperty("Item", Any, null, fieldType, new[] { typeof(int) }, null);
            for (int i = 0; i < fields.Length; i++)
            {
                var f = new PgField { Name = rd.GetName(i), TypeOid = rd.GetDataTypeOID(i), TypeMod = -1 };
                object fd = item?.GetValue(desc, new object[] { i });
                if (fd != null && pTypeMod != null && pTable != null && pAttNum != null)
                {
                    f.TypeMod = (int)pTypeMod.GetValue(fd);
                    f.TableOid = (uint)pTable.GetValue(fd);
                    f.AttNum = (short)pAttNum.GetValue(fd);
                }
                fields[i] = f;
            }
            return fields;
        }

        public static ColDesc Map(PgField f, TableColumns declared)
        {
            // PostgreSQL names an unnamed expression column ?column?. That name is sent as an
            // empty name, as SQL Server does for columns with no name.
            string name = f.Name == "?column?" ? "" : f.Name;
            // PostgreSQL folds unquoted identifiers to lower case. The mixed-case name declared in
            // CREATE TABLE is restored only when its lower-case form equals the returned name.
            if (f.TableOid != 0 && declared.Names.TryGetValue(Key(f.TableOid, f.AttNum), out var dn) && dn.ToLowerInvariant() == name) name = dn;
            SqlType t;
            switch (f.TypeOid)
            {
                case 16: t = new SqlType(SqlKind.Bit); break;
                case 21:
                    t = new SqlType(f.TableOid != 0 && declared.Kinds.TryGetValue(Key(f.TableOid, f.AttNum), out var k) ? k : SqlKind.SmallInt);
                    break;
                case 23: case 26: t = new SqlType(SqlKind.Int); break;
                // A bigint that comes from no table column, such as count(*), is reported as int.
                // Read then converts it with a checked cast, so a value outside the int range
                // throws OverflowException.
                case 20: t = new SqlType(f.TableOid != 0 ? SqlKind.BigInt : SqlKind.Int); break;
                case 700: t = new SqlType(SqlKind.Real); break;
                case 701: t = new SqlType(SqlKind.Float); break;
                case 1700:
                    // A numeric with no type modifier (typmod -1) has no precision to report, so
                    // it is sent as float and its value passes through double. Otherwise typmod is
                    // ((precision << 16) | scale) + 4: numeric(10,2) gives 655366, which is read
                    // back as precision 10 and scale 2.
                    if (f.TypeMod < 4) { t = new SqlType(SqlKind.Float); break; }
                    t = new SqlType(SqlKind.Decimal) { Precision = (byte)Math.Min(38, ((f.TypeMod - 4) >> 16) & 0xFFFF), Scale = (byte)Math.Min(38, (f.TypeMod - 4) & 0xFFFF) };
                    if (t.Precision == 0) t.Precision = 38;
                    break;
                // date, timestamp and timestamptz all become datetime, and a date arrives as
                // midnight of that day.
                case 1082: case 1114: case 1184: t = new SqlType(SqlKind.DateTime); break;
                // char and varchar carry their length plus 4 in the type modifier, so varchar(50)
                // has typmod 54 and becomes nvarchar(50). A varchar with no length gets -1.
                case 1042: case 1043: t = new SqlType(SqlKind.NVarChar, f.TypeMod >= 4 ? f.TypeMod - 4 : -1); break;
                case 19: t = new SqlType(SqlKind.NVarChar, 128); break;
                case 18: t = new SqlType(SqlKind.NVarChar, 1); break;
                case 17: t = new SqlType(SqlKind.VarBinary); break;
                default: t = new SqlType(SqlKind.NVarChar); break;
            }
            return new ColDesc(name, t);
        }

        /// <summary>Reads a value as the CLR type that SqlType.WriteValue expects (DBNull for null).</summary>
        public static object Read(NpgsqlDataReader rd, int i, SqlType t, uint oid)
        {
            if (rd.IsDBNull(i)) return DBNull.Value;
            switch (t.Kind)
            {
                case SqlKind.TinyInt: return (byte)rd.GetInt16(i);
                case SqlKind.SmallInt: return rd.GetInt16(i);
                case SqlKind.Int: return oid == 20 ? checked((int)rd.GetInt64(i)) : oid == 26 ? (int)rd.GetFieldValue<uint>(i) : rd.GetInt32(i);
                case SqlKind.BigInt: return rd.GetInt64(i);
                case SqlKind.Bit: return oid == 16 ? rd.GetBoolean(i) : rd.GetInt16(i) != 0;
                case SqlKind.Real: return rd.GetFloat(i);
                case SqlKind.Float: return oid == 1700 ? (double)rd.GetDecimal(i) : rd.GetDouble(i);
                case SqlKind.Decimal: return rd.GetDecimal(i);
                case SqlKind.DateTime: return rd.GetDateTime(i);
                case SqlKind.VarBinary: return rd.GetFieldValue<byte[]>(i);
                default:
                    // For any type with no mapping of its own, the text types are read as strings
                    // and other values are sent as their invariant-culture string.
                    if (oid == 25 || oid == 1042 || oid == 1043 || oid == 19 || oid == 18) return rd.GetString(i);
                    var v = rd.GetValue(i);
                    return v is bool b ? (b ? "1" : "0") : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }
}
