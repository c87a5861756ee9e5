// Tests of the TDS features of the SQL Server stand-in that the programs rely on, each in a database of its own.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SqlServer.Tests
{
    public class TdsFeaturesTests
    {
        [Fact]
        public void ColumnsComeBackWithTheirDeclaredSqlServerTypes()
        {
            using (var db = new TempDatabase())
            using (var c = db.Open())
            {
                StandIn.Execute(c, "CREATE TABLE typed (ti tinyint, si smallint, i int, bi bigint, b bit, r real, f float, dt datetime, v varchar(20), d decimal(10,2))");
                StandIn.Execute(c, "INSERT INTO typed VALUES (200, -3, 70000, 5000000000, 1, 1.5, 2.25, '2018-03-04 05:06:07', 'abc', 12.34)");
                using (var r = new SqlCommand("SELECT ti, si, i, bi, b, r, f, dt, v, d, (SELECT count(*) FROM typed) AS n FROM typed", c).ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal((byte)200, r.GetByte(0));
                    Assert.Equal((short)-3, r.GetInt16(1));
                    Assert.Equal(70000, r.GetInt32(2));
                    Assert.Equal(5000000000L, r.GetInt64(3));
                    Assert.True(r.GetBoolean(4));
                    Assert.Equal(1.5f, (float)r["r"]);
                    Assert.Equal(2.25, r.GetDouble(6));
                    Assert.Equal(new DateTime(2018, 3, 4, 5, 6, 7), r.GetDateTime(7));
                    Assert.Equal("abc", r.GetString(8));
                    Assert.Equal(12.34m, r.GetDecimal(9));
                    Assert.Equal(1, (int)r["n"]);
                }
            }
        }

        [Fact]
        public void ParametersGoThroughSpExecuteSqlAndPreparedCommands()
        {
            using (var db = new TempDatabase())
            using (var c = db.Open())
            {
                StandIn.Execute(c, "CREATE TABLE p (nv nvarchar(50), v varchar(50), i int, si smallint, ti tinyint, bi bigint, f float, r real, b bit, dt datetime, ch char(1), d decimal(12,4))");
                var ins = new SqlCommand("INSERT INTO p VALUES (@nv, @v, @i, @si, @ti, @bi, @f, @r, @b, @dt, @ch, @d)", c);
                ins.Parameters.Add("@nv", SqlDbType.NVarChar, 50).Value = "nä";
                ins.Parameters.Add("@v", SqlDbType.VarChar, 50).Value = "v1";
                ins.Parameters.Add("@i", SqlDbType.Int).Value = 7;
                ins.Parameters.Add("@si", SqlDbType.SmallInt).Value = (short)8;
                ins.Parameters.Add("@ti", SqlDbType.TinyInt).Value = (byte)9;
                ins.Parameters.Add("@bi", SqlDbType.BigInt).Value = 1L << 40;
                ins.Parameters.Add("@f", SqlDbType.Float).Value = 0.5;
                ins.Parameters.Add("@r", SqlDbType.Real).Value = 0.25f;
                ins.Parameters.Add("@b", SqlDbType.Bit).Value = true;
                ins.Parameters.Add("@dt", SqlDbType.DateTime).Value = new DateTime(2017, 1, 2, 3, 4, 5);
                ins.Parameters.Add("@ch", SqlDbType.Char, 1).Value = "Y";
                ins.Parameters.Add("@d", SqlDbType.Decimal).Value = 3.1416m;
                Assert.Equal(1, ins.ExecuteNonQuery());
                foreach (SqlParameter p in ins.Parameters) p.Value = DBNull.Value;
                Assert.Equal(1, ins.ExecuteNonQuery());

                using (var r = new SqlCommand("SELECT nv, v, i, si, ti, bi, f, r, b, dt, ch, d FROM p WHERE nv IS NOT NULL", c).ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal("nä", r.GetString(0));
                    Assert.Equal("v1", r.GetString(1));
                    Assert.Equal(7, r.GetInt32(2));
                    Assert.Equal((short)8, r.GetInt16(3));
                    Assert.Equal((byte)9, r.GetByte(4));
                    Assert.Equal(1L << 40, r.GetInt64(5));
                    Assert.Equal(0.5, r.GetDouble(6));
                    Assert.Equal(0.25f, r.GetFloat(7));
                    Assert.True(r.GetBoolean(8));
                    Assert.Equal(new DateTime(2017, 1, 2, 3, 4, 5), r.GetDateTime(9));
                    Assert.Equal("Y", r.GetString(10).Trim());
                    Assert.Equal(3.1416m, r.GetDecimal(11));
                }
                Assert.Equal(1, (int)StandIn.Scalar(c, "SELECT count(*) FROM p WHERE nv IS NULL AND i IS NULL AND dt IS NULL AND b IS NULL"));

                // prepared: sp_prepexec, then sp_execute
                var sel = new SqlCommand("SELECT count(*) FROM p WHERE i = @i OR v = @v", c);
                sel.Parameters.Add("@i", SqlDbType.Int);
                sel.Parameters.Add("@v", SqlDbType.VarChar, 50);
                sel.Prepare();
                sel.Parameters[0].Value = 7; sel.Parameters[1].Value = "none";
                Assert.Equal(1, (int)sel.ExecuteScalar());
                sel.Parameters[0].Value = 0; sel.Parameters[1].Value = "v1";
                Assert.Equal(1, (int)sel.ExecuteScalar());
                sel.Parameters[0].Value = 0; sel.Parameters[1].Value = "none";
                Assert.Equal(0, (int)sel.ExecuteScalar());
            }
        }

        [Fact]
        public void BatchGivesSeveralResultSetsAndRowCounts()
        {
            using (var db = new TempDatabase())
            using (var c = db.Open())
            {
                StandIn.Execute(c, "CREATE TABLE m (id int, name varchar(10))");
                Assert.Equal(3, StandIn.Execute(c, "INSERT INTO m VALUES (1, 'a'); INSERT INTO m VALUES (2, 'b'), (3, 'c')"));
                using (var r = new SqlCommand("SELECT id FROM m ORDER BY id; SELECT name FROM m WHERE id = 2; UPDATE m SET name = 'z' WHERE id > 1", c).ExecuteReader())
                {
                    Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(_ => { Assert.True(r.Read()); return r.GetInt32(0); }).ToArray());
                    Assert.False(r.Read());
                    Assert.True(r.NextResult());
                    Assert.True(r.Read());
                    Assert.Equal("b", r.GetString(0));
                    Assert.False(r.NextResult());
                    r.Close();
                    Assert.Equal(2, r.RecordsAffected);
                }
            }
        }

        [Fact]
        public void FourBulkCopiesRunAtOnceOverOneMarsConnection()
        {
            using (var db = new TempDatabase())
            using (var c = db.Open("MultipleActiveResultSets=true"))
            {
                for (int t = 0; t < 4; t++)
                    StandIn.Execute(c, $"CREATE TABLE bulk{t} (row_number int, [Code] varchar(10), flag bit, weight float, seen datetime)");
                var copies = Enumerable.Range(0, 4).Select(t => Task.Run(() =>
                {
                    var dt = new DataTable();
                    dt.Columns.Add("row_number", typeof(int)); dt.Columns.Add("Code", typeof(string));   // mapped names must match the declared case
                    dt.Columns.Add("flag", typeof(bool)); dt.Columns.Add("weight", typeof(double)); dt.Columns.Add("seen", typeof(DateTime));
                    for (int i = 0; i < 10000; i++) dt.Rows.Add(i, "c" + t + "\t" + i, i % 2 == 0, i * 0.5, new DateTime(2018, 1, 1).AddMinutes(i));
                    using (var bc = new SqlBulkCopy(c) { DestinationTableName = "bulk" + t })
                    {
                        foreach (DataColumn col in dt.Columns) bc.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                        bc.WriteToServer(dt);
                    }
                })).ToArray();
                Task.WaitAll(copies);
                using (var r = new SqlCommand("SELECT count(*) FROM bulk3; SELECT code, flag, weight, seen FROM bulk3 WHERE row_number = 9999", c).ExecuteReader())
                {
                    // a second command while this reader is open (MARS)
                    Assert.Equal(10000, (int)StandIn.Scalar(c, "SELECT count(*) FROM bulk0"));
                    Assert.True(r.Read());
                    Assert.Equal(10000, r.GetInt32(0));
                    Assert.True(r.NextResult());
                    Assert.True(r.Read());
                    Assert.Equal("c3\t9999", r.GetString(0));
                    Assert.False(r.GetBoolean(1));
                    Assert.Equal(4999.5, r.GetDouble(2));
                    Assert.Equal(new DateTime(2018, 1, 1).AddMinutes(9999), r.GetDateTime(3));
                }
            }
        }

        [Fact]
        public void ErrorsAndRefusedLoginsComeBackAsSqlExceptions()
        {
            using (var db = new TempDatabase())
            using (var c = db.Open())
            {
                var e = Assert.Throws<SqlException>(() => StandIn.Execute(c, "SELECT * FROM no_such_table"));
                Assert.Contains("no_such_table", e.Message);
                Assert.Equal("ok", StandIn.Scalar(c, "SELECT 'ok'"));
            }
            var login = Assert.Throws<SqlException>(() => new SqlConnection(StandIn.ConnectionString("master", "wrong-password")).Open());
            Assert.Equal(18456, login.Number);
        }

        [Fact]
        public void CommandTimeoutCancelsAndTheConnectionStaysUsable()
        {
            using (var db = new TempDatabase())
            using (var c = db.Open("MultipleActiveResultSets=true"))   // without MARS, Mono's client breaks the connection on a timeout itself
            {
                var slow = new SqlCommand("SELECT pg_sleep(10)", c) { CommandTimeout = 1 };
                var started = DateTime.UtcNow;
                Assert.Throws<SqlException>(() => slow.ExecuteNonQuery());
                Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(8));
                Assert.Equal(2, (int)StandIn.Scalar(c, "SELECT 2"));
            }
        }

        [Fact]
        public void StoredProceduresRunByName()
        {
            using (var db = new TempDatabase())
            using (var c = db.Open())
            {
                StandIn.Execute(c, "CREATE TABLE codes (code varchar(10), keep int)");
                StandIn.Execute(c, "INSERT INTO codes VALUES ('a', 1); INSERT INTO codes VALUES ('b', 0)");
                StandIn.Execute(c, "CREATE PROCEDURE Clean_codes AS BEGIN DELETE FROM codes WHERE keep = 0 END");
                StandIn.Execute(c, "CREATE PROCEDURE Count_codes @keep int AS SELECT count(*) AS n FROM codes WHERE keep = @keep");
                var clean = new SqlCommand("Clean_codes", c) { CommandType = CommandType.StoredProcedure };
                clean.ExecuteNonQuery();
                var count = new SqlCommand("Count_codes", c) { CommandType = CommandType.StoredProcedure };
                count.Parameters.AddWithValue("@keep", 1);
                using (var r = count.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(1, (int)r["n"]);
                }
                var space = new SqlCommand("sp_spaceused", c) { CommandType = CommandType.StoredProcedure };
                space.Parameters.AddWithValue("@objname", "codes");
                using (var r = space.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal("1", r["rows"].ToString().Trim());
                    Assert.EndsWith("KB", r["reserved"].ToString());
                }
            }
        }

        [Fact]
        public void DatabasesAreListedAndTheirSessionsCanBeKilled()
        {
            using (var db = new TempDatabase())
            using (var other = db.Open())
            using (var m = StandIn.Open("master"))
            {
                var exists = new SqlCommand("select count(*) from sys.databases where name = @dbName", m);
                exists.Parameters.AddWithValue("@dbName", db.Name.ToUpperInvariant());
                Assert.Equal(1, Convert.ToInt32(exists.ExecuteScalar()));
                System.Collections.Generic.List<string> Sessions()
                {
                    var spids = new System.Collections.Generic.List<string>();
                    using (var r = new SqlCommand("sys.sp_who2", m) { CommandType = CommandType.StoredProcedure }.ExecuteReader())
                        while (r.Read())
                            if (r["DBName"].ToString().Equals(db.Name, StringComparison.OrdinalIgnoreCase)) spids.Add(r["SPID"].ToString());
                    return spids;
                }
                var killed = Sessions();
                Assert.NotEmpty(killed);
                foreach (var spid in killed) StandIn.Execute(m, $"KILL {spid};");
                // their work has ended; the client's connection stays and gets a new session
                Assert.Empty(Sessions().Intersect(killed));
                Assert.Equal(1, Convert.ToInt32(StandIn.Scalar(other, "SELECT 1")));
                StandIn.Execute(m, $"ALTER DATABASE [{db.Name}] SET RECOVERY SIMPLE;");
            }
        }
    }
}
