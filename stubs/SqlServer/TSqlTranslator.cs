// SQL Server stand-in: splits T-SQL batches and rewrites the T-SQL forms the program's SQL uses into
// PostgreSQL; DatabaseSetupSql gives the per-database helpers (types, CI collation, casts, functions, sysobjects).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns T-SQL into PostgreSQL text in two stages. Split cuts a batch into statements by
    /// tracking parenthesis, CASE and BEGIN/END depth and the keywords that may open a statement.
    /// Rewrite lexes one statement into tokens, drops dbo and database qualifiers, rewrites
    /// functions, casts, TOP and LIKE, adds NULLS FIRST/LAST to ORDER BY, reshapes UPDATE/DELETE
    /// with FROM and the DDL, and renders the tokens back to text. An IF becomes a DO block whose
    /// branches pass through Split and Rewrite again. The setup SQL installs the types, casts,
    /// operators and functions that the rewritten text relies on.
    /// </summary>
    public static class TSqlTranslator
    {
        // Run once in every PostgreSQL database (idempotent). Decisions:
        // - bit is the domain tsql_bit over boolean, so every bit expression (ISNULL(bit, 0) too) reaches the
        //   client as bool; `bit = 1` works through =/<> operators (boolean, integer), and 1/0 are assignable
        //   (the built-in int4->bool cast is made an assignment cast; smallint->bool is added as one).
        // - tinyint is a domain over smallint (0..255).
        // - string columns get the ICU collation tsql_ci (case-insensitive, like SQL_Latin1_General_CP1_CI_AS);
        //   LIKE is rewritten to ILIKE on "C" because PostgreSQL 15 has no LIKE for nondeterministic collations.
        // - varchar/text -> integer is an implicit cast (SQL Server compares and assigns varchar and int freely);
        //   varchar/text -> the other numeric types, boolean and timestamp are assignment casts (INSERT/UPDATE of strings).
        // - `+` on two strings concatenates (operator + (text, text)).
        public static string DatabaseSetupSql { get { return Setup; } }

        /// <summary>
        /// object_id ignores its second argument, which SQL Server uses to filter by object type,
        /// and strips any schema prefix. sysobjects covers only the public schema and lists
        /// constraints other than PK, F, UQ and C as 'D'. It holds no stored procedures, since
        /// those live in tsql_procedures, while SQL Server's sysobjects lists them with xtype P.
        /// </summary>
        const string Setup = @"
CREATE OR REPLACE FUNCTION tsql_int2_bool(smallint) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> 0';
CREATE OR REPLACE FUNCTION tsql_bool_int2(boolean) RETURNS smallint LANGUAGE sql IMMUTABLE AS 'SELECT $1::int::smallint';
DO $setup$DECLARE src text; dst text; BEGIN
IF NOT EXISTS (SELECT 1 FROM pg_collation WHERE collname = 'tsql_ci') THEN
  CREATE COLLATION tsql_ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
END IF;
IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'tinyint') THEN
  CREATE DOMAIN tinyint AS smallint CHECK (VALUE BETWEEN 0 AND 255);
END IF;
IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'tsql_bit') THEN
  CREATE DOMAIN tsql_bit AS boolean;
END IF;
IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'varchar'::regtype AND casttarget = 'int4'::regtype) THEN
  CREATE CAST (varchar AS integer) WITH INOUT AS IMPLICIT;
END IF;
IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'text'::regtype AND casttarget = 'int4'::regtype) THEN
  CREATE CAST (text AS integer) WITH INOUT AS IMPLICIT;
END IF;
FOR src, dst IN SELECT s, d FROM unnest(ARRAY['varchar', 'text']) s,
    unnest(ARRAY['smallint', 'bigint', 'real', 'double precision', 'numeric', 'boolean', 'timestamp']) d LOOP
  IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = src::regtype AND casttarget = dst::regtype) THEN
    EXECUTE format('CREATE CAST (%s AS %s) WITH INOUT AS ASSIGNMENT', src, dst);
  END IF;
END LOOP;
IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'int2'::regtype AND casttarget = 'bool'::regtype) THEN
  CREATE CAST (smallint AS boolean) WITH FUNCTION tsql_int2_bool(smallint) AS ASSIGNMENT;
END IF;
IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'bool'::regtype AND casttarget = 'int2'::regtype) THEN
  CREATE CAST (boolean AS smallint) WITH FUNCTION tsql_bool_int2(boolean);
END IF;
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype AND castcontext = 'e';
END$setup$;
CREATE OR REPLACE FUNCTION tsql_bool_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::int = $2';
CREATE OR REPLACE FUNCTION tsql_bool_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::int <> $2';
CREATE OR REPLACE FUNCTION tsql_int_eq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = $2::int';
CREATE OR REPLACE FUNCTION tsql_int_ne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> $2::int';
DO $setup$BEGIN
IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '=' AND oprleft = 'bool'::regtype AND oprright = 'int4'::regtype) THEN
  CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_bool_eq, COMMUTATOR = =, NEGATOR = <>, RESTRICT = eqsel, JOIN = eqjoinsel);
  CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_bool_ne, COMMUTATOR = <>, NEGATOR = =, RESTRICT = neqsel, JOIN = neqjoinsel);
  CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_int_eq, COMMUTATOR = =, NEGATOR = <>, RESTRICT = eqsel, JOIN = eqjoinsel);
  CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_int_ne, COMMUTATOR = <>, NEGATOR = =, RESTRICT = neqsel, JOIN = neqjoinsel);
END IF;
IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
  CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
END IF;
END$setup$;
CREATE OR REPLACE FUNCTION tsql_isnull(a anyelement, b anycompatible) RETURNS anyelement LANGUAGE plpgsql IMMUTABLE
  AS $f$BEGIN IF a IS NULL THEN RETURN b; END IF; RETURN a; END$f$;
CREATE OR REPLACE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE OR REPLACE FUNCTION len(anynonarray) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1::text))';
CREATE OR REPLACE FUNCTION charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE
  AS 'SELECT strpos(lower($2::text COLLATE ""C""), lower($1::text COLLATE ""C""))';
CREATE OR REPLACE FUNCTION charindex(text, text, integer) RETURNS integer LANGUAGE sql IMMUTABLE
  AS 'SELECT CASE WHEN p = 0 THEN 0 ELSE p + greatest($3, 1) - 1 END FROM (SELECT charindex($1, substr($2, greatest($3, 1))) AS p) x';
CREATE OR REPLACE FUNCTION replicate(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT repeat($1, $2)';
CREATE OR REPLACE FUNCTION square(double precision) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT $1 * $1';
CREATE OR REPLACE FUNCTION round(double precision, integer) RETURNS double precision LANGUAGE sql IMMUTABLE
  AS 'SELECT round($1::numeric, $2)::double precision';
CREATE OR REPLACE FUNCTION sign(smallint) RETURNS smallint LANGUAGE sql IMMUTABLE AS 'SELECT sign($1::numeric)::smallint';
CREATE OR REPLACE FUNCTION sign(integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT sign($1::numeric)::integer';
CREATE OR REPLACE FUNCTION sign(bigint) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'SELECT sign($1::numeric)::bigint';
CREATE OR REPLACE FUNCTION tsql_randint() RETURNS integer LANGUAGE sql VOLATILE
  AS 'SELECT (floor(random() * 4294967296) - 2147483648)::integer';
CREATE OR REPLACE VIEW sysobjects AS
  SELECT c.relname::varchar(128) COLLATE tsql_ci AS name, c.oid::integer AS id,
         (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::char(2) AS xtype, 0 AS parent_obj
    FROM pg_class c WHERE c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'p', 'v')
  UNION ALL
  SELECT k.conname::varchar(128) COLLATE tsql_ci, k.oid::integer,
         (CASE k.contype WHEN 'p' THEN 'PK' WHEN 'f' THEN 'F' WHEN 'u' THEN 'UQ' WHEN 'c' THEN 'C' ELSE 'D' END)::char(2),
         k.conrelid::integer
    FROM pg_constraint k JOIN pg_class c ON c.oid = k.conrelid WHERE c.relnamespace = 'public'::regnamespace;
CREATE OR REPLACE FUNCTION object_id(text) RETURNS integer LANGUAGE sql STABLE
  AS 'SELECT min(id) FROM sysobjects WHERE name = lower(regexp_replace(regexp_replace($1, ''[\[\]""]'', '''', ''g''), ''^.*\.'', ''''))';
CREATE OR REPLACE FUNCTION object_id(text, text) RETURNS integer LANGUAGE sql STABLE AS 'SELECT object_id($1)';
";

        // ---------------------------------------------------------------- Split

        static readonly HashSet<string> StartWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "INSERT", "UPDATE", "DELETE", "TRUNCATE", "CREATE", "ALTER", "DROP", "IF", "EXEC", "EXECUTE",
            "DECLARE", "SET", "USE", "PRINT", "KILL", "GRANT" };

        public static IReadOnlyList<string> Split(string batch)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(batch)) return result;
            List<Tok> t = Lex(batch).Where(x => x.K != TK.Space && x.K != TK.Comment).ToList();
            int start = -1;         // index of the first token of the current statement
            int depth = 0, caseDepth = 0;
            string lead = null;     // leading keyword of the current (inner) statement
            bool sawSet = false, sawRows = false, ifNeedsBody = false;
            int beginDepth = 0;     // BEGIN ... END inside an IF body

            Action<int> close = end => {
                if (start >= 0 && end > start) result.Add(batch.Substring(t[start].Pos, t[end - 1].End - t[start].Pos));
                start = -1; lead = null; sawSet = sawRows = ifNeedsBody = false; depth = caseDepth = beginDepth = 0;
            };
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                if (start < 0)
                {
                    if (k.K == TK.Semi) continue;
                    start = i; lead = k.T.ToUpperInvariant();
                    if (k.K != TK.Word) lead = "";
                    if (k.K == TK.LP) depth = 1;
                    if (lead == "IF") ifNeedsBody = true;
                    if ((lead == "CREATE" || lead == "ALTER") && IsModuleDef(t, i + 1)) { close(t.Count); break; }
                    continue;
                }
                if (k.K == TK.LP) { depth++; continue; }
                if (k.K == TK.RP) { if (depth > 0) depth--; continue; }
                if (depth > 0) continue;
                if (k.K == TK.Semi && beginDepth == 0) { close(i); continue; }
                if (k.K != TK.Word) continue;
                string w = k.T.ToUpperInvariant();
                if (w == "CASE") { caseDepth++; continue; }
                if (w == "BEGIN" && (ifNeedsBody || beginDepth > 0)) { beginDepth++; ifNeedsBody = false; continue; }
                if (w == "END") { if (caseDepth > 0) caseDepth--; else if (beginDepth > 0) beginDepth--; continue; }
                if (beginDepth > 0) continue;
                if (w == "ELSE" && caseDepth == 0 && t[start].Is("IF")) { ifNeedsBody = true; continue; }
                if (!StartWords.Contains(w)) { if (w == "VALUES") sawRows = true; continue; }
                Tok prev = t[i - 1];
                bool cont =
                    (prev.Is("ON") && (w == "DELETE" || w == "UPDATE")) || prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")
                    || ifNeedsBody
                    || (lead == "UPDATE" && w == "SET" && !sawSet)
                    || (lead == "INSERT" && (w == "SELECT" || w == "EXEC" || w == "EXECUTE") && !sawRows)
                    || (lead == "ALTER" && (w == "SET" || (w == "ALTER" && i + 1 < t.Count && t[i + 1].Is("COLUMN"))
                        || (w == "DROP" && i + 1 < t.Count && !t[i + 1].IsAny("TABLE", "VIEW", "INDEX", "PROCEDURE", "PROC", "FUNCTION", "DATABASE", "TRIGGER"))));
                if (cont)
                {
                    if (ifNeedsBody) { ifNeedsBody = false; lead = w; sawSet = sawRows = false; }
                    else if (lead == "UPDATE" && w == "SET") sawSet = true;
                    else if (lead == "INSERT") sawRows = true;
                    continue;
                }
                close(i);
                i--;    // start the new statement at this keyword
            }
            close(t.Count);
            return result;
        }

        static bool IsModuleDef(List<Tok> t, int i)
        {
            if (i < t.Count && t[i].Is("OR")) i += 2;   // CREATE OR ALTER
            return i < t.Count && t[i].IsAny("PROCEDURE", "PROC", "FUNCTION", "VIEW", "TRIGGER");
        }

        // ---------------------------------------------------------------- Rewrite

        const string NoOp = "";    // nothing to run (the server answers DONE)

        public static string Rewrite(string statement)
        {
            List<Tok> all = Lex(statement);
            var t = all.Where(x => x.K != TK.Space && x.K != TK.Comment).ToList();
            while (t.Count > 0 && t[t.Count - 1].K == TK.Semi) t.RemoveAt(t.Count - 1);
            if (t.Count == 0) return NoOp;
            if (t[0].Is("IF")) return RewriteIf(statement, t);
            // PRINT is dropped, so no informational message reaches the client, whereas SQL Server
            // sends the printed text as an info message.
            if (t[0].IsAny("PRINT", "GO")) return NoOp;
            if (t[0].IsAny("EXEC", "EXECUTE")) return statement;
            t = Normalize(t);
            t = OrderNulls(Expressions(t));
            string lead = t[0].T.ToUpperInvariant();
            switch (lead)
            {
                case "UPDATE": t = RewriteUpdate(t); break;
                case "DELETE": t = RewriteDelete(t); break;
                case "CREATE":
                    if (t.Count > 1 && t[1].Is("TABLE")) t = CreateTable(t);
                    t = DdlCleanup(t);
                    break;
                case "ALTER":
                    if (t.Count > 1 && t[1].Is("TABLE")) { t = AlterTable(t); if (t == null) return NoOp; }
                    t = DdlCleanup(t);
                    break;
                case "DROP":
                    if (t.Count > 1 && t[1].Is("INDEX")) t = DropIndex(t);
                    break;
            }
            return Render(t);
        }

        // IF <condition> <statement> [ELSE <statement>] -> a DO block (the condition and both branches rewritten).
        static string RewriteIf(string stmt, List<Tok> t)
        {
            int body = -1, depth = 0;
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i].K == TK.LP) depth++;
                else if (t[i].K == TK.RP) depth--;
                else if (depth == 0 && t[i].K == TK.Word && (t[i].Is("BEGIN") || (StartWords.Contains(t[i].T) && !t[i].Is("SET"))))
                { body = i; break; }
            }
            if (body < 0) return Render(Expressions(Normalize(t)));
            // find ELSE at depth 0 outside CASE and BEGIN blocks
            int elseAt = -1, caseD = 0, beginD = 0; depth = 0;
            for (int i = body; i < t.Count; i++)
            {
                if (t[i].K == TK.LP) depth++;
                else if (t[i].K == TK.RP) depth--;
                else if (depth != 0) continue;
                else if (t[i].Is("CASE")) caseD++;
                else if (t[i].Is("BEGIN")) beginD++;
                else if (t[i].Is("END")) { if (caseD > 0) caseD--; else beginD--; }
                else if (t[i].Is("ELSE") && caseD == 0 && beginD == 0) { elseAt = i; break; }
            }
            string cond = Render(Expressions(Normalize(t.GetRange(1, body - 1))));
            int thenEnd = elseAt < 0 ? t.Count : elseAt;
            string thenPart = Branch(stmt, t, body, thenEnd);
            string elsePart = elseAt < 0 ? "" : " ELSE " + Branch(stmt, t, elseAt + 1, t.Count);
            string tag = "$tsql" + CountOf(thenPart + elsePart, "$tsql") + "$";
            return "DO " + tag + "BEGIN IF " + cond + " THEN " + thenPart + elsePart + " END IF; END" + tag;
        }

        static string Branch(string stmt, List<Tok> t, int s, int e)
        {
            if (s >= e) return "NULL;";
            if (t[s].Is("BEGIN") && t[e - 1].Is("END")) { s++; e--; }
            if (s >= e) return "NULL;";
            string text = stmt.Substring(t[s].Pos, t[e - 1].End - t[s].Pos);
            var sb = new StringBuilder();
            foreach (string part in Split(text)) { string r = Rewrite(part); if (r.Length > 0) sb.Append(r).Append("; "); }
            return sb.Length == 0 ? "NULL;" : sb.ToString().TrimEnd();
        }

        static int CountOf(string s, string what)
        {
            int n = 0;
            for (int i = s.IndexOf(what, StringComparison.Ordinal); i >= 0; i = s.IndexOf(what, i + 1, StringComparison.Ordinal)) n++;
            return n;
        }

        // drops "dbo." and "db.." qualifiers
        static List<Tok> Normalize(List<Tok> t)
        {
            var r = new List<Tok>(t.Count);
            for (int i = 0; i < t.Count; i++)
            {
                if (IsName(t[i]) && i + 2 < t.Count && t[i + 1].K == TK.Dot && t[i + 2].K == TK.Dot) { i += 2; continue; }
                if (IsName(t[i]) && t[i].T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < t.Count && t[i + 1].K == TK.Dot
                    && (i == 0 || t[i - 1].K != TK.Dot)) { i += 1; continue; }
                r.Add(t[i]);
            }
            return r;
        }

        // Expression-level rewrites, right to left so that inner forms are done first.
        static List<Tok> Expressions(List<Tok> t)
        {
            t = new List<Tok>(t);
            for (int i = 0; i < t.Count; i++)
                if (t[i].Is("CAST") && i + 1 < t.Count && t[i + 1].K == TK.LP && IsNewidToInt(t, i, Match(t, i + 1)))
                {
                    t.RemoveRange(i, Match(t, i + 1) - i + 1);
                    t.InsertRange(i, new[] { W("tsql_randint"), P("("), P(")") });
                }
            for (int i = t.Count - 1; i >= 0; i--)
            {
                Tok k = t[i];
                if (k.K != TK.Word) continue;
                bool call = i + 1 < t.Count && t[i + 1].K == TK.LP;
                string w = k.T.ToUpperInvariant();
                if (call && w == "ISNULL")
                {
                    int close = Match(t, i + 1);
                    var args = SplitTop(t, i + 2, close, x => x.K == TK.Comma);
                    if (args.Count != 2) continue;
                    var a2 = args[1];
                    bool neg = a2.Item2 - a2.Item1 == 2 && t[a2.Item1].T == "-" && t[a2.Item1 + 1].K == TK.Num;
                    bool lit = a2.Item2 - a2.Item1 == 1 && (t[a2.Item1].K == TK.Str || t[a2.Item1].K == TK.Num || t[a2.Item1].Is("NULL"));
                    if (neg || lit)
                    {
                        // a literal default takes the type of the first argument (as ISNULL does)
                        Tok n = t[a2.Item2 - 1];
                        if (n.K == TK.Num && n.T.All(char.IsDigit))
                        {
                            t.RemoveRange(a2.Item1, a2.Item2 - a2.Item1);
                            t.Insert(a2.Item1, new Tok(TK.Str, (neg ? "-" : "") + n.T));
                        }
                        t[i] = W("COALESCE");
                    }
                    else t[i] = W("tsql_isnull");
                }
                else if (call && w == "CAST")
                {
                    int close = Match(t, i + 1);
                    int asAt = LastTop(t, i + 2, close, x => x.Is("AS"));
                    if (asAt < 0) continue;
                    var mapped = MapType(t.GetRange(asAt + 1, close - asAt - 1), false);
                    t.RemoveRange(asAt + 1, close - asAt - 1);
                    t.InsertRange(asAt + 1, mapped);
                }
                else if (call && w == "CONVERT")
                {
                    int close = Match(t, i + 1);
                    var args = SplitTop(t, i + 2, close, x => x.K == TK.Comma);
                    if (args.Count < 2) continue;
                    var type = MapType(t.GetRange(args[0].Item1, args[0].Item2 - args[0].Item1), false);
                    var expr = t.GetRange(args[1].Item1, args[1].Item2 - args[1].Item1);
                    var rep = new List<Tok> { W("CAST"), P("(") };
                    rep.AddRange(expr); rep.Add(W("AS")); rep.AddRange(type); rep.Add(P(")"));
                    t.RemoveRange(i, close - i + 1);
                    t.InsertRange(i, rep);
                }
                else if (call && (w == "GETDATE" || w == "SYSDATETIME") && i + 2 < t.Count && t[i + 2].K == TK.RP)
                {
                    // LOCALTIMESTAMP stays the same for the whole PostgreSQL transaction, while
                    // SQL Server's GETDATE and SYSDATETIME read the clock at each call.
                    t.RemoveRange(i, 3); t.Insert(i, W("LOCALTIMESTAMP"));
                }
                else if (call && w == "NEWID" && i + 2 < t.Count && t[i + 2].K == TK.RP) t[i] = W("gen_random_uuid");
                else if (w == "LIKE")
                {
                    int at = i > 0 && t[i - 1].Is("NOT") ? i - 1 : i;
                    // ILIKE knows only % and _ and treats backslash as the default escape. T-SQL
                    // bracket classes such as [a-c] therefore match literally, and a backslash in
                    // the pattern escapes, unlike in SQL Server. Every LIKE also becomes
                    // case-insensitive whatever the column's collation.
                    t[i] = W("ILIKE");
                    t.InsertRange(at, new[] { W("COLLATE"), W("\"C\"") });
                }
                else if (w == "SELECT") Top(t, i);
            }
            return t;
        }

        // SQL Server sorts NULLs first (ascending) and last (descending): say so in every ORDER BY item
        static List<Tok> OrderNulls(List<Tok> t)
        {
            for (int i = t.Count - 2; i >= 0; i--)
            {
                if (!(t[i].Is("ORDER") && t[i + 1].Is("BY"))) continue;
                int end = t.Count, d = 0;
                for (int k = i + 2; k < t.Count && end == t.Count; k++)
                {
                    if (t[k].K == TK.LP) d++;
                    else if (t[k].K == TK.RP) { if (d == 0) end = k; else d--; }
                    else if (d == 0 && t[k].IsAny("LIMIT", "OFFSET", "UNION", "FOR", "OPTION")) end = k;
                }
                var items = SplitTop(t, i + 2, end, x => x.K == TK.Comma);
                for (int n = items.Count - 1; n >= 0; n--)
                {
                    int e = items[n].Item2;
                    if (t[e - 1].Is("NULLS") || (e - 2 >= 0 && t[e - 2].Is("NULLS"))) continue;
                    t.InsertRange(e, new[] { W("NULLS"), W(t[e - 1].Is("DESC") ? "LAST" : "FIRST") });
                }
            }
            return t;
        }

        // CAST(CAST(NEWID() AS VARBINARY[(n)]) AS INT): a random integer
        static bool IsNewidToInt(List<Tok> t, int i, int close)
        {
            int j = i + 2;
            if (!(j + 5 < close && t[j].Is("CAST") && t[j + 1].K == TK.LP && t[j + 2].Is("NEWID") && t[j + 3].K == TK.LP && t[j + 4].K == TK.RP && t[j + 5].Is("AS"))) return false;
            int asAt = LastTop(t, i + 2, close, x => x.Is("AS"));
            return asAt > 0 && asAt + 2 == close && t[asAt + 1].IsAny("INT", "INTEGER");
        }

        // SELECT [DISTINCT|ALL] TOP n | TOP (n) ... -> SELECT ... LIMIT n (at the end of that SELECT's scope)
        static void Top(List<Tok> t, int i)
        {
            // Only a row count is read after TOP, so SQL Server's PERCENT and WITH TIES forms get
            // no translation of their own.
            int j = i + 1;
            if (j < t.Count && t[j].IsAny("DISTINCT", "ALL")) j++;
            if (j >= t.Count || !t[j].Is("TOP")) return;
            List<Tok> n;
            int after;
            if (j + 1 < t.Count && t[j + 1].K == TK.LP) { int c = Match(t, j + 1); n = t.GetRange(j + 2, c - j - 2); after = c + 1; }
            else if (j + 1 < t.Count) { n = new List<Tok> { t[j + 1] }; after = j + 2; }
            else return;
            int end = t.Count, depth = 0;
            for (int k = after; k < t.Count; k++)
            {
                if (t[k].K == TK.LP) depth++;
                else if (t[k].K == TK.RP) { if (depth == 0) { end = k; break; } depth--; }
            }
            var lim = new List<Tok> { W("LIMIT") };
            lim.AddRange(n);
            t.InsertRange(end, lim);
            t.RemoveRange(j, after - j);
        }

        // ---------------------------------------------------------------- UPDATE / DELETE with FROM

        sealed class FromItem
        {
            public List<Tok> Kind = new List<Tok>();  // "", ",", [INNER] JOIN, CROSS JOIN, LEFT/RIGHT/FULL [OUTER] JOIN
            public List<Tok> Ref = new List<Tok>();
            public List<Tok> On;
            public string Name, Alias;
            public int NameEnd;
            public bool Outer { get { return Kind.Count > 0 && Kind[0].IsAny("LEFT", "RIGHT", "FULL"); } }
            public List<Tok> NameToks { get { return Ref.GetRange(0, NameEnd); } }
        }

        static List<FromItem> ParseFrom(List<Tok> t, int s, int e)
        {
            var items = new List<FromItem>();
            var cur = new FromItem();
            items.Add(cur);
            int depth = 0;
            for (int i = s; i < e; i++)
            {
                Tok k = t[i];
                if (depth == 0 && (k.K == TK.Comma || (k.IsAny("JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS") && !(k.IsAny("LEFT", "RIGHT") && i + 1 < e && t[i + 1].K == TK.LP))))
                {
                    cur = new FromItem();
                    items.Add(cur);
                    if (k.K == TK.Comma) { cur.Kind.Add(k); continue; }
                    while (i < e) { cur.Kind.Add(t[i]); if (t[i].Is("JOIN")) break; i++; }
                    continue;
                }
                if (depth == 0 && k.Is("ON") && cur.On == null) { cur.On = new List<Tok>(); continue; }
                if (k.K == TK.LP) depth++;
                if (k.K == TK.RP) depth--;
                (cur.On ?? cur.Ref).Add(k);
            }
            foreach (var it in items)
            {
                var r = it.Ref;
                if (r.Count == 0) continue;
                int nameEnd;
                if (r[0].K == TK.LP) nameEnd = Match(r, 0) + 1;
                else { nameEnd = 1; while (nameEnd + 1 < r.Count && r[nameEnd].K == TK.Dot) nameEnd += 2; it.Name = NameOf(r[nameEnd - 1]); }
                it.NameEnd = nameEnd;
                if (nameEnd < r.Count && r[nameEnd].Is("AS")) nameEnd++;
                if (nameEnd < r.Count && IsName(r[nameEnd])) it.Alias = NameOf(r[nameEnd]);
            }
            return items;
        }

        // Rewrites "<target> ... FROM <items> [WHERE w]" where the target appears among the items (SQL Server's form)
        // into PostgreSQL's "<table> [AS alias] ... FROM/USING <other items> WHERE <join conditions> AND w".
        // Returns false when the target is not among the items (then the statement is left as it is).
        static bool MoveTarget(List<Tok> t, string target, int fromAt, int whereAt, out List<Tok> tableRef, out List<Tok> from, out List<Tok> where)
        {
            tableRef = from = where = null;
            int fe = whereAt < 0 ? t.Count : whereAt;
            var items = ParseFrom(t, fromAt + 1, fe);
            FromItem tgt = items.FirstOrDefault(x => Eq(x.Alias, target))
                ?? items.FirstOrDefault(x => x.Alias == null && Eq(x.Name, target));
            if (tgt == null) { var byName = items.Where(x => Eq(x.Name, target)).ToList(); if (byName.Count == 1) tgt = byName[0]; }
            if (tgt == null || tgt.Name == null) return false;
            var conds = new List<List<Tok>>();
            tableRef = new List<Tok>(tgt.NameToks);
            if (tgt.Alias != null) { tableRef.Add(W("AS")); tableRef.Add(W(tgt.Alias)); }
            from = new List<Tok>();
            string refName = tgt.Alias ?? tgt.Name;
            if (items.Any(x => x.Outer))
            {
                // outer joins hang on the target: join a whole-row copy of it, matched by ctid
                foreach (var it in items)
                {
                    from.AddRange(it.Kind);
                    if (it == tgt)
                    {
                        from.AddRange(Lex("(SELECT ctid AS tsql_ctid, tsql_r FROM ").Where(x => x.K != TK.Space));
                        from.AddRange(tgt.NameToks);
                        from.AddRange(Lex(" AS tsql_r) AS tsql_f").Where(x => x.K != TK.Space));
                    }
                    else from.AddRange(it.Ref);
                    if (it.On != null)
                    {
                        from.Add(W("ON"));
                        for (int i = 0; i < it.On.Count; i++)
                        {
                            if (IsName(it.On[i]) && Eq(NameOf(it.On[i]), refName) && i + 1 < it.On.Count && it.On[i + 1].K == TK.Dot && (i == 0 || it.On[i - 1].K != TK.Dot))
                                from.AddRange(Lex("(tsql_f.tsql_r)").Where(x => x.K != TK.Space));
                            else from.Add(it.On[i]);
                        }
                    }
                }
                conds.Add(new List<Tok> { W(refName), P("."), W("ctid"), new Tok(TK.Op, "="), W("tsql_f"), P("."), W("tsql_ctid") });
            }
            else
            {
                if (tgt.On != null) conds.Add(tgt.On);
                foreach (var it in items)
                {
                    if (it == tgt) continue;
                    if (from.Count > 0) { from.Add(W("CROSS")); from.Add(W("JOIN")); }
                    from.AddRange(it.Ref);
                    if (it.On != null) conds.Add(it.On);
                }
            }
            if (whereAt >= 0) conds.Add(t.GetRange(whereAt + 1, t.Count - whereAt - 1));
            where = new List<Tok>();
            foreach (var c in conds)
            {
                if (where.Count > 0) where.Add(W("AND"));
                where.Add(P("(")); where.AddRange(c); where.Add(P(")"));
            }
            return true;
        }

        static List<Tok> RewriteUpdate(List<Tok> t)
        {
            int setAt = FirstTop(t, 1, t.Count, x => x.Is("SET"));
            if (setAt < 0) return t;
            int fromAt = FirstTop(t, setAt + 1, t.Count, x => x.Is("FROM"));
            int whereAt = FirstTop(t, fromAt < 0 ? setAt + 1 : fromAt + 1, t.Count, x => x.Is("WHERE"));
            int setEnd = fromAt >= 0 ? fromAt : whereAt >= 0 ? whereAt : t.Count;
            // SET a.col = ... -> SET col = ...
            var set = new List<Tok>();
            foreach (var item in SplitTop(t, setAt + 1, setEnd, x => x.K == TK.Comma))
            {
                int s = item.Item1;
                if (set.Count > 0) set.Add(P(","));
                if (s + 3 < item.Item2 && IsName(t[s]) && t[s + 1].K == TK.Dot && IsName(t[s + 2]) && t[s + 3].T == "=") s += 2;
                set.AddRange(t.GetRange(s, item.Item2 - s));
            }
            var r = new List<Tok> { t[0] };
            List<Tok> tableRef, from, where;
            if (fromAt >= 0 && setAt == 2 && MoveTarget(t, NameOf(t[1]), fromAt, whereAt, out tableRef, out from, out where))
            {
                r.AddRange(tableRef); r.Add(W("SET")); r.AddRange(set);
                if (from.Count > 0) { r.Add(W("FROM")); r.AddRange(from); }
                if (where.Count > 0) { r.Add(W("WHERE")); r.AddRange(where); }
                return r;
            }
            r.AddRange(t.GetRange(1, setAt)); r.AddRange(set); r.AddRange(t.GetRange(setEnd, t.Count - setEnd));
            return r;
        }

        static List<Tok> RewriteDelete(List<Tok> t)
        {
            int i = 1;
            if (i < t.Count && t[i].Is("FROM")) i++;
            if (i >= t.Count) return t;
            int nameEnd = i + 1;
            while (nameEnd + 1 < t.Count && t[nameEnd].K == TK.Dot) nameEnd += 2;
            int fromAt = FirstTop(t, nameEnd, t.Count, x => x.Is("FROM"));
            int whereAt = FirstTop(t, fromAt < 0 ? nameEnd : fromAt + 1, t.Count, x => x.Is("WHERE"));
            var r = new List<Tok> { t[0], W("FROM") };
            List<Tok> tableRef, from, where;
            if (fromAt >= 0 && MoveTarget(t, NameOf(t[nameEnd - 1]), fromAt, whereAt, out tableRef, out from, out where))
            {
                r.AddRange(tableRef);
                if (from.Count > 0) { r.Add(W("USING")); r.AddRange(from); }
                if (where.Count > 0) { r.Add(W("WHERE")); r.AddRange(where); }
                return r;
            }
            r.AddRange(t.GetRange(i, t.Count - i));
            return r;
        }

        // ---------------------------------------------------------------- DDL

        static List<Tok> CreateTable(List<Tok> t)
        {
            int open = t.FindIndex(x => x.K == TK.LP);
            if (open < 0) return t;
            int close = Match(t, open);
            var r = t.GetRange(0, open + 1);
            bool first = true;
            foreach (var item in SplitTop(t, open + 1, close, x => x.K == TK.Comma))
            {
                if (!first) r.Add(P(","));
                first = false;
                r.AddRange(TableItem(t.GetRange(item.Item1, item.Item2 - item.Item1)));
            }
            r.AddRange(t.GetRange(close, t.Count - close));
            return r;
        }

        // one column definition or table constraint
        static List<Tok> TableItem(List<Tok> it)
        {
            if (it.Count == 0) return it;
            if (it[0].K == TK.Word && it[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK"))
            {
                int key = it.FindIndex(x => x.IsAny("PRIMARY", "UNIQUE"));
                int open = key < 0 ? -1 : it.FindIndex(key, x => x.K == TK.LP);
                if (open < 0) return it;
                int close = Match(it, open);
                var r = new List<Tok>();
                for (int i = 0; i < it.Count; i++) if (!(i > open && i < close && it[i].IsAny("ASC", "DESC"))) r.Add(it[i]);
                return r;
            }
            if (it.Count < 2 || (it[1].K != TK.Word && it[1].K != TK.Ident) || it[1].Is("AS")) return it;
            int te = 2;
            if (te < it.Count && it[te].K == TK.LP) te = Match(it, te) + 1;
            var col = new List<Tok> { it[0] };
            col.AddRange(MapType(it.GetRange(1, te - 1), true));
            for (int i = te; i < it.Count; i++)
            {
                if (it[i].Is("IDENTITY"))
                {
                    // BY DEFAULT accepts explicit values for the column in any INSERT. SQL Server
                    // refuses them for an identity column unless IDENTITY_INSERT is ON.
                    col.AddRange(new[] { W("GENERATED"), W("BY"), W("DEFAULT"), W("AS"), W("IDENTITY") });
                    if (i + 1 < it.Count && it[i + 1].K == TK.LP)
                    {
                        int c = Match(it, i + 1);
                        var a = SplitTop(it, i + 2, c, x => x.K == TK.Comma);
                        if (a.Count == 2)
                        {
                            col.Add(P("(")); col.Add(W("START")); col.AddRange(it.GetRange(a[0].Item1, a[0].Item2 - a[0].Item1));
                            col.Add(W("INCREMENT")); col.AddRange(it.GetRange(a[1].Item1, a[1].Item2 - a[1].Item1)); col.Add(P(")"));
                        }
                        i = c;
                    }
                }
                else if (it[i].Is("COLLATE")) i++;
                else if (it[i].IsAny("ROWGUIDCOL", "SPARSE")) { }
                else col.Add(it[i]);
            }
            return col;
        }

        static List<Tok> AlterTable(List<Tok> t)
        {
            int i = 3;      // ALTER TABLE name ...
            while (i + 1 < t.Count && t[i].K == TK.Dot) i += 2;
            if (i >= t.Count) return t;
            var r = t.GetRange(0, i);
            if (t[i].Is("WITH") && i + 1 < t.Count && t[i + 1].IsAny("CHECK", "NOCHECK")) i += 2;
            // Enabling or disabling constraints becomes a no-op, so constraints stay checked here,
            // unlike SQL Server's NOCHECK.
            if (i < t.Count && t[i].IsAny("CHECK", "NOCHECK")) return null;   // enabling/disabling constraints
            if (i < t.Count && t[i].Is("ADD"))
            {
                bool first = true;
                foreach (var item in SplitTop(t, i + 1, t.Count, x => x.K == TK.Comma))
                {
                    if (!first) r.Add(P(","));
                    first = false;
                    var it = t.GetRange(item.Item1, item.Item2 - item.Item1);
                    int def = FirstTop(it, 0, it.Count, x => x.Is("DEFAULT")), forAt = FirstTop(it, 0, it.Count, x => x.Is("FOR"));
                    if (def >= 0 && forAt > def && forAt + 1 < it.Count)
                    {   // ADD [CONSTRAINT n] DEFAULT expr FOR col -> ALTER COLUMN col SET DEFAULT expr
                        r.AddRange(new[] { W("ALTER"), W("COLUMN"), it[forAt + 1], W("SET"), W("DEFAULT") });
                        r.AddRange(it.GetRange(def + 1, forAt - def - 1));
                        continue;
                    }
                    r.Add(W("ADD"));
                    r.AddRange(TableItem(it));
                }
                return r;
            }
            if (i + 3 < t.Count && t[i].Is("ALTER") && t[i + 1].Is("COLUMN"))
            {
                var col = t[i + 2];
                int te = i + 4;
                if (te < t.Count && t[te].K == TK.LP) te = Match(t, te) + 1;
                r.AddRange(new[] { W("ALTER"), W("COLUMN"), col, W("TYPE") });
                r.AddRange(MapType(t.GetRange(i + 3, te - i - 3), true));
                bool notNull = te + 1 < t.Count && t[te].Is("NOT") && t[te + 1].Is("NULL");
                if (notNull || (te < t.Count && t[te].Is("NULL")))
                    r.AddRange(new[] { P(","), W("ALTER"), W("COLUMN"), col, W(notNull ? "SET" : "DROP"), W("NOT"), W("NULL") });
                return r;
            }
            r.AddRange(t.GetRange(i, t.Count - i));
            return r;
        }

        // DROP INDEX t.ix | DROP INDEX ix ON t -> DROP INDEX ix
        static List<Tok> DropIndex(List<Tok> t)
        {
            int i = 2;
            var r = t.GetRange(0, 2);
            if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) { r.Add(t[i]); r.Add(t[i + 1]); i += 2; }
            if (i + 2 < t.Count && t[i + 1].K == TK.Dot) i += 2;
            if (i < t.Count) r.Add(t[i]);
            return r;
        }

        // drops CLUSTERED/NONCLUSTERED, WITH (option = ...), ON [PRIMARY], TEXTIMAGE_ON [PRIMARY]
        static List<Tok> DdlCleanup(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                if (k.IsAny("CLUSTERED", "NONCLUSTERED")) continue;
                if (k.Is("WITH") && i + 3 < t.Count && t[i + 1].K == TK.LP && IsName(t[i + 2]) && (t[i + 3].T == "=" || t[i + 3].K == TK.Comma || t[i + 3].K == TK.RP))
                { i = Match(t, i + 1); continue; }
                if (k.IsAny("ON", "TEXTIMAGE_ON") && i + 1 < t.Count && IsName(t[i + 1]) && NameOf(t[i + 1]) == "primary"
                    && !(i + 2 < t.Count && t[i + 2].Is("KEY"))) { i++; continue; }
                r.Add(k);
            }
            return r;
        }

        // T-SQL type (name [ (args) ]) -> PostgreSQL type; column definitions of string types get the CI collation
        static List<Tok> MapType(List<Tok> type, bool ddl)
        {
            if (type.Count == 0 || !IsName(type[0])) return type;
            string name = NameOf(type[0]);
            List<Tok> args = type.Count > 1 && type[1].K == TK.LP ? type.GetRange(1, type.Count - 1) : new List<Tok>();
            bool max = args.Any(x => x.Is("MAX") || NameOf(x) == "max");
            bool text = false;
            string pg;
            switch (name)
            {
                case "bit": pg = "tsql_bit"; args.Clear(); break;
                case "float":
                    int n;
                    pg = args.Count == 3 && int.TryParse(args[1].T, out n) && n <= 24 ? "real" : "double precision";
                    args.Clear(); break;
                // timestamp keeps microseconds. Values are therefore not rounded the way SQL
                // Server rounds datetime (to steps of .000, .003 and .007 seconds) or
                // smalldatetime (to the minute).
                case "datetime": case "datetime2": case "smalldatetime": pg = "timestamp"; args.Clear(); break;
                case "money": pg = "numeric(19,4)"; break;
                case "smallmoney": pg = "numeric(10,4)"; break;
                case "decimal": case "dec": case "numeric": pg = "numeric"; break;
                case "nvarchar": case "varchar": pg = max ? "text" : "varchar"; text = true; if (max) args.Clear(); break;
                case "nchar": case "char": case "character": pg = "char"; text = true; break;
                case "ntext": case "text": pg = "text"; text = true; break;
                case "sysname": pg = "varchar(128)"; text = true; break;
                case "uniqueidentifier": pg = "uuid"; break;
                // bytea has no fixed length, so binary(n) values are not padded to n bytes as SQL
                // Server pads them.
                case "binary": case "varbinary": case "image": pg = "bytea"; args.Clear(); break;
                case "tinyint": case "smallint": case "int": case "integer": case "bigint": case "real": case "date": case "time": case "xml":
                    pg = name; break;
                default: return type;
            }
            var r = new List<Tok> { W(pg) };
            r.AddRange(args);
            if (ddl && text) { r.Add(W("COLLATE")); r.Add(W("tsql_ci")); }
            return r;
        }

        // ---------------------------------------------------------------- tokens

        enum TK { Word, Ident, Str, Num, Param, Op, LP, RP, Comma, Semi, Dot, Space, Comment }

        sealed class Tok
        {
            public TK K; public string T; public int Pos, End;
            public Tok(TK k, string t, int pos = 0, int end = 0) { K = k; T = t; Pos = pos; End = end; }
            public bool Is(string w) { return K == TK.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase); }
            public bool IsAny(params string[] ws) { foreach (var w in ws) if (Is(w)) return true; return false; }
            public override string ToString() { return T; }
        }

        static Tok W(string s) { return new Tok(TK.Word, s); }
        static Tok P(string s) { return new Tok(s == "(" ? TK.LP : s == ")" ? TK.RP : s == "," ? TK.Comma : TK.Dot, s); }
        static bool IsName(Tok k) { return k.K == TK.Word || k.K == TK.Ident; }
        static string NameOf(Tok k) { return k.T.ToLowerInvariant(); }
        static bool Eq(string a, string b) { return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                int st = i;
                if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; r.Add(new Tok(TK.Space, " ", st, i)); }
                else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; r.Add(new Tok(TK.Comment, "", st, i)); }
                else if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? n : e + 2;
                    r.Add(new Tok(TK.Comment, "", st, i));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    r.Add(new Tok(TK.Str, Quoted(s, ref i, '\''), st, i));
                }
                else if (c == '[') { r.Add(new Tok(TK.Ident, Quoted(s, ref i, ']'), st, i)); }
                else if (c == '"') { r.Add(new Tok(TK.Ident, Quoted(s, ref i, '"'), st, i)); }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                    else
                    {
                        while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                        if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                        { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    }
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st), st, i));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '@' || s[i] == '$')) i++;
                    r.Add(new Tok(c == '@' ? TK.Param : TK.Word, s.Substring(st, i - st), st, i));
                }
                else if (c == '(') { i++; r.Add(new Tok(TK.LP, "(", st, i)); }
                else if (c == ')') { i++; r.Add(new Tok(TK.RP, ")", st, i)); }
                else if (c == ',') { i++; r.Add(new Tok(TK.Comma, ",", st, i)); }
                else if (c == ';') { i++; r.Add(new Tok(TK.Semi, ";", st, i)); }
                else if (c == '.') { i++; r.Add(new Tok(TK.Dot, ".", st, i)); }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    i += two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>" || two == "||" ? 2 : 1;
                    string op = s.Substring(st, i - st);
                    r.Add(new Tok(TK.Op, op == "!<" ? ">=" : op == "!>" ? "<=" : op, st, i));
                }
            }
            return r;
        }

        // reads a quoted run starting at s[i] (the opening quote), doubling the closing quote escapes it
        static string Quoted(string s, ref int i, char close)
        {
            var sb = new StringBuilder();
            i++;
            while (i < s.Length)
            {
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                    i++;
                    return sb.ToString();
                }
                sb.Append(s[i++]);
            }
            return sb.ToString();
        }

        static readonly HashSet<string> PgReserved = new HashSet<string>(("all analyse analyze and any array as asc asymmetric both case cast check " +
            "collate column constraint create current_catalog current_date current_role current_time current_timestamp current_user " +
            "default deferrable desc distinct do else end except false fetch for foreign from grant group having in initially " +
            "intersect into lateral leading limit localtime localtimestamp not null offset on only or order placing primary " +
            "references returning select session_user some symmetric table then to trailing true union unique user using variadic " +
            "when where window with authorization binary collation concurrently cross current_schema freeze full ilike inner is " +
            "isnull join left like natural notnull outer overlaps right similar tablesample verbose").Split(' '));

        static string Render(List<Tok> t)
        {
            var sb = new StringBuilder();
            Tok prev = null;
            foreach (var k in t)
            {
                if (prev != null && k.K != TK.Dot && prev.K != TK.Dot && k.K != TK.RP && k.K != TK.Comma && prev.K != TK.LP && k.K != TK.Semi)
                    sb.Append(' ');
                switch (k.K)
                {
                    case TK.Str: sb.Append('\'').Append(k.T.Replace("'", "''")).Append('\''); break;
                    case TK.Ident:
                        string id = k.T.ToLowerInvariant();
                        bool plain = id.Length > 0 && (char.IsLetter(id[0]) || id[0] == '_') && id.All(ch => (ch >= 'a' && ch <= 'z') || char.IsDigit(ch) || ch == '_');
                        if (plain && !PgReserved.Contains(id)) sb.Append(id);
                        else sb.Append('"').Append(id.Replace("\"", "\"\"")).Append('"');
                        break;
                    default: sb.Append(k.T); break;
                }
                prev = k;
            }
            return sb.ToString();
        }

        // ---------------------------------------------------------------- token-list helpers

        static int Match(List<Tok> t, int open)
        {
            int d = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].K == TK.LP) d++;
                else if (t[i].K == TK.RP && --d == 0) return i;
            }
            return t.Count - 1;
        }

        static List<Tuple<int, int>> SplitTop(List<Tok> t, int s, int e, Func<Tok, bool> sep)
        {
            var r = new List<Tuple<int, int>>();
            int d = 0, st = s;
            for (int i = s; i < e; i++)
            {
                if (t[i].K == TK.LP) d++;
                else if (t[i].K == TK.RP) d--;
                else if (d == 0 && sep(t[i])) { r.Add(Tuple.Create(st, i)); st = i + 1; }
            }
            if (e > st) r.Add(Tuple.Create(st, e));
            return r;
        }

        static int FirstTop(List<Tok> t, int s, int e, Func<Tok, bool> p)
        {
            int d = 0;
            for (int i = s; i < e; i++)
            {
                if (t[i].K == TK.LP) d++;
                else if (t[i].K == TK.RP) d--;
                else if (d == 0 && p(t[i])) return i;
            }
            return -1;
        }

        static int LastTop(List<Tok> t, int s, int e, Func<Tok, bool> p)
        {
            int d = 0, found = -1;
            for (int i = s; i < e; i++)
            {
                if (t[i].K == TK.LP) d++;
                else if (t[i].K == TK.RP) d--;
                else if (d == 0 && p(t[i])) found = i;
            }
            return found;
        }
    }
}
