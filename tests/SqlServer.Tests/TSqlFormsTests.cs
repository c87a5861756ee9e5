// Tests of the SQL Server stand-in's T-SQL rewrites (stubs/SqlServer/TSqlTranslator.cs): the forms the program's
// own SQL relies on, sent through System.Data.SqlClient to the running stand-in, each test in a fresh database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace SqlServer.Tests
{
    public class TSqlFormsTests : IDisposable
    {
        readonly TempDatabase db = new TempDatabase();
        readonly SqlConnection conn;

        public TSqlFormsTests() { conn = db.Open(); }

        public void Dispose() { conn.Dispose(); db.Dispose(); }

        int Exec(string sql, params SqlParameter[] ps)
        {
            var c = new SqlCommand(sql, conn);
            c.Parameters.AddRange(ps);
            return c.ExecuteNonQuery();
        }

        object Scalar(string sql, params SqlParameter[] ps)
        {
            var c = new SqlCommand(sql, conn);
            c.Parameters.AddRange(ps);
            return c.ExecuteScalar();
        }

        List<object[]> Rows(string sql, params SqlParameter[] ps)
        {
            var c = new SqlCommand(sql, conn);
            c.Parameters.AddRange(ps);
            var list = new List<object[]>();
            using (var r = c.ExecuteReader())
                while (r.Read()) { var v = new object[r.FieldCount]; r.GetValues(v); list.Add(v); }
            return list;
        }

        void Schema()
        {
            Exec(@"CREATE TABLE [dbo].[report_data]([id] [int] IDENTITY(1,1) NOT NULL, [report_id] [int] NULL, [module] [varchar](3) NULL,
                     [indicator_number] [smallint] NULL, [strat1] [varchar](50) NULL, [observed_rate] [float] NULL, [pcount] [int] NULL,
                     [parent_indicator] [smallint] NULL,
                   CONSTRAINT [PK_report_data] PRIMARY KEY CLUSTERED ([id] ASC) WITH (PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF) ON [PRIMARY]) ON [PRIMARY]
                   CREATE TABLE indicators (id tinyint NOT NULL PRIMARY KEY, module varchar(3), indicator_number smallint, parent_indicator smallint)
                   CREATE TABLE lookup_county (fips_stco int, county_desc varchar(50), pov_cat tinyint)
                   CREATE TABLE stage_columns (column_number smallint, column_heading varchar(100), target_column varchar(50))
                   CREATE TABLE dataset_columns (target_column varchar(50), source varchar(20))
                   CREATE TABLE discharge_main (row_number int, no_poa bit, PSI04 bit NOT NULL DEFAULT ((0)), mdc smallint)
                   CREATE TABLE ra_flags (row_number int, CHF bit)");
            Exec(@"INSERT INTO indicators VALUES (1, 'PSI', 4, 90); INSERT INTO indicators VALUES (2, 'IQI', 8, NULL);
                   INSERT INTO report_data (report_id, module, indicator_number, strat1, observed_rate) VALUES (7, 'psi', 4, '1001', 0.5)
                   INSERT INTO report_data (report_id, module, indicator_number, strat1, observed_rate) VALUES (7, 'IQI', 8, 'TOTAL', NULL)
                   INSERT INTO lookup_county VALUES (1001, 'Autauga', 1)
                   INSERT INTO stage_columns VALUES (1, ' Age ', NULL) INSERT INTO stage_columns VALUES (2, 'AGE', NULL) INSERT INTO stage_columns VALUES (3, 'Sex:x', NULL)
                   INSERT INTO dataset_columns VALUES ('age', 'FILE')
                   INSERT INTO discharge_main (row_number, no_poa, PSI04, mdc) VALUES (1, 1, 1, 5) INSERT INTO discharge_main (row_number, mdc) VALUES (2, NULL)
                   INSERT INTO ra_flags VALUES (1, 1)");
        }

        [Fact]
        public void UpdateFromRepeatingTheTarget()
        {
            Schema();
            // target repeated unaliased in FROM (GReportGenerator), aliased (WVerifyFile:188), self-join with a qualified SET (:208)
            Assert.Equal(1, Exec(@"UPDATE report_data SET parent_indicator = ind.parent_indicator FROM report_data
                JOIN indicators ind ON report_data.module = ind.module AND ind.indicator_number = report_data.indicator_number
                WHERE report_id = 7 AND ind.parent_indicator is not null"));
            Assert.Equal((short)90, Scalar("SELECT parent_indicator FROM report_data WHERE strat1 = '1001'"));
            Assert.Equal(2, Exec(@"UPDATE STAGE_COLUMNS set target_column = ds.target_column FROM stage_columns sc
                JOIN dataset_columns ds ON rtrim(ltrim(upper(sc.column_heading))) = rtrim(ltrim(upper(ds.target_column))) WHERE ds.source = 'FILE'"));
            Assert.Equal(1, Exec(@"UPDATE stage_columns SET stage_columns.target_column = NULL FROM stage_columns
                JOIN stage_columns sc2 ON stage_columns.target_column = sc2.target_column AND sc2.column_number < stage_columns.column_number"));
            Assert.Equal(1, Scalar("SELECT count(*) FROM stage_columns WHERE target_column = 'AGE'"));
            // a LEFT JOIN hanging on the target (AreaReportGenerator:649), and the target alone in FROM
            Exec(@"UPDATE report_data SET pcount = ISNULL(lc.pov_cat, 0) + 10 FROM report_data
                LEFT OUTER JOIN lookup_county lc ON CAST(lc.fips_stco AS varchar(10)) = report_data.strat1 JOIN indicators ind ON ind.module = report_data.module");
            Assert.Equal(new object[] { 11, 10 }, Rows("SELECT pcount FROM report_data ORDER BY id").ConvertAll(r => r[0]));
            Assert.Equal(1, Exec("UPDATE report_data SET observed_rate = observed_rate * 2 FROM report_data WHERE observed_rate <> 0"));
        }

        [Fact]
        public void DeleteTopAndTruncate()
        {
            Schema();
            Assert.Equal(1, Exec("DELETE stage_columns WHERE column_number = 3"));
            Assert.Equal(1, Exec(@"Delete report_data From report_data rd Join indicators indic on indic.module = rd.module
                Where indic.module = @module And indic.indicator_number = 8", new SqlParameter("@module", "IQI")));
            Assert.Equal("1001", Scalar("SELECT Top 1 strat1 FROM report_data order by id"));
            using (var r = new SqlCommand("SELECT TOP 0 * FROM [report_data]", conn).ExecuteReader())
            { Assert.Equal(8, r.FieldCount); Assert.False(r.Read()); }
            Exec("INSERT INTO report_data (strat1) VALUES (NULL)");
            Assert.Equal(DBNull.Value, Scalar("SELECT TOP 1 strat1 FROM report_data ORDER BY strat1"));  // NULLs first, as in SQL Server
            Exec("TRUNCATE TABLE report_data");
            Assert.Equal(0, Scalar("SELECT count(*) FROM report_data"));
        }

        [Fact]
        public void StringConcatAndFunctions()
        {
            Schema();
            var row = Rows(@"SELECT module + CAST(indicator_number AS varchar(3)) + ' ' + strat1,
                    ISNULL(county_desc, 'Unknown (' + CONVERT(varchar(10), strat1) + ')'), Len(strat1 + '  '),
                    CHARINDEX('TAL', strat1), replicate('0', 6 - len(strat1)) + strat1, ROUND(SQRT(SQUARE(3.0)) + EXP(0) + SIGN(-2), 0),
                    ABS(CAST(CAST(NEWID() AS VARBINARY) AS INT) + sign(indicator_number)) % 10000
                FROM report_data LEFT JOIN lookup_county ON CAST(fips_stco AS varchar(10)) = strat1 ORDER BY 1")[0];
            Assert.Equal("IQI8 TOTAL", row[0]);
            Assert.Equal("Unknown (TOTAL)", row[1]);
            Assert.Equal(5, row[2]);
            Assert.Equal(3, row[3]);
            Assert.Equal("0TOTAL", row[4]);
            Assert.Equal(3.0, Convert.ToDouble(row[5]));
            Assert.InRange((int)row[6], 0, 9999);
        }

        [Fact]
        public void IsNullAndCoalesceKeepTypes()
        {
            Schema();
            using (var r = new SqlCommand(@"SELECT IsNull(no_poa, 1) AS NOPOA, IsNull(raf.CHF, 0) AS CHF, IsNull(dm.MDC, 0) AS MDC, PSI04,
                    ISNULL(lc.fips_stco, 1001) AS fips, COALESCE(NULL, 1.0) AS one
                FROM discharge_main dm LEFT JOIN ra_flags raf ON dm.row_number = raf.row_number
                LEFT JOIN lookup_county lc ON lc.fips_stco = dm.row_number ORDER BY dm.row_number", conn).ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.True((bool)r["NOPOA"]); Assert.True((bool)r["CHF"]); Assert.Equal((short)5, (short)r["MDC"]); Assert.True((bool)r["PSI04"]);
                Assert.True(r.Read());
                Assert.True((bool)r["NOPOA"]); Assert.False((bool)r["CHF"]); Assert.Equal((short)0, (short)r["MDC"]); Assert.False(r.GetBoolean(3));
                Assert.Equal(1001, (int)r["fips"]);
            }
            // varchar and int mixed (Business/ReportGenerater.cs:665), and a parameter default (composite.cs:261)
            Assert.Equal(1001, Scalar("SELECT DISTINCT ISNULL (b.fips_stco , a.strat1) FROM report_data a LEFT JOIN lookup_county b ON a.strat1 = b.fips_stco WHERE a.strat1 <> 'TOTAL'"));
            Assert.Equal("x", Scalar("SELECT ISNULL(county_desc, @strat1) FROM report_data LEFT JOIN lookup_county ON 1 = 0 WHERE strat1 = 'TOTAL'",
                new SqlParameter("@strat1", SqlDbType.VarChar, 50) { Value = "x" }));
        }

        [Fact]
        public void CaseInsensitiveStringsAndImplicitConversions()
        {
            Schema();
            Assert.Equal(2, Scalar("SELECT count(*) FROM REPORT_DATA WHERE module IN ('PSI', 'iqi')"));
            Assert.Equal("Sex:x", Scalar("select column_heading from stage_columns where column_heading like '%:X%'"));
            Assert.Equal(2, Scalar("SELECT count(DISTINCT rtrim(ltrim(column_heading))) FROM stage_columns WHERE column_heading LIKE '%age%' OR column_heading = 'sex:X'"));
            Assert.Equal(1, Scalar("SELECT count(*) FROM report_data a JOIN lookup_county b ON a.strat1 = b.fips_stco WHERE a.strat1 <> 'TOTAL' AND '5' = 5"));
            Exec("INSERT INTO report_data (strat1, pcount) SELECT fips_stco, '12' FROM lookup_county");   // int into varchar, varchar into int
            Assert.Equal(12, Scalar("SELECT pcount FROM report_data WHERE strat1 = 1001 AND pcount IS NOT NULL"));
            // bit compared and assigned with 1/0 and bit parameters
            Assert.Equal(1, Exec("UPDATE discharge_main SET no_poa = 0, PSI04 = @b WHERE PSI04 = 1 AND no_poa <> 0", new SqlParameter("@b", SqlDbType.Bit) { Value = false }));
            Assert.Equal(2, Scalar("SELECT count(*) FROM discharge_main WHERE PSI04 = 0 AND (no_poa = @b OR no_poa IS NULL)", new SqlParameter("@b", SqlDbType.Bit) { Value = false }));
        }

        [Fact]
        public void StatementsWithoutSeparators()
        {
            Schema();
            Exec(@" DELETE stage_columns INSERT INTO stage_columns (column_number, column_heading) SELECT id, module FROM indicators");
            Assert.Equal(2, Scalar("SELECT count(*) FROM stage_columns"));
            Exec(" UPDATE report_data SET pcount = 0 WHERE pcount IS NULL \n UPDATE report_data SET pcount = 1 WHERE pcount = 0 \n ; ; UPDATE report_data SET observed_rate = 1 WHERE observed_rate > 1");
            Assert.Equal(2, Scalar("SELECT sum(pcount) FROM report_data"));
            Exec(@"INSERT INTO ra_flags (row_number, CHF) VALUES (2, 0)
                   INSERT INTO ra_flags (row_number, CHF) VALUES (3, 1)");
            Assert.Equal(3, Scalar("SELECT count(*) FROM ra_flags"));
            using (var r = new SqlCommand("SELECT module FROM indicators ORDER BY id;\nSELECT strat1 FROM report_data ORDER BY id;\nSELECT count(*) FROM ra_flags", conn).ExecuteReader())
            {
                Assert.True(r.Read()); Assert.Equal("PSI", r[0]);
                Assert.True(r.NextResult()); Assert.True(r.Read()); Assert.Equal("1001", r[0]);
                Assert.True(r.NextResult()); Assert.True(r.Read()); Assert.Equal(3, r[0]);
            }
        }

        [Fact]
        public void ConstraintBatchOfTheAreaReport()
        {
            Exec(@"CREATE TABLE lookup_age_cat (id tinyint PRIMARY KEY) CREATE TABLE lookup_sex_cat (id tinyint PRIMARY KEY) CREATE TABLE lookup_race_cat (id tinyint PRIMARY KEY)
                   CREATE TABLE area_population_temp (stco int NOT NULL, age_cat tinyint NOT NULL, sex tinyint NOT NULL, race tinyint NOT NULL, pop int)
                   IF OBJECT_ID('x_temp') IS NOT NULL DROP TABLE x_temp");
            Func<object> pkName = () => Scalar("SELECT name FROM sysobjects WHERE xtype = 'PK' AND parent_obj = OBJECT_ID('area_population_temp')");
            Assert.Null(pkName());
            Exec("ALTER TABLE [dbo].[area_population_temp] ADD CONSTRAINT [PK_area_population_temp] PRIMARY KEY CLUSTERED " +
                 "( [age_cat] ASC, [sex] ASC, [stco] ASC, [race] ASC) " +
                 "WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];" +
                 "ALTER TABLE area_population_temp ADD CONSTRAINT qk_apt_age_cat FOREIGN KEY (age_cat) REFERENCES lookup_age_cat (id) ON DELETE CASCADE;" +
                 "ALTER TABLE area_population_temp ADD CONSTRAINT qk_apt_sex FOREIGN KEY(sex) REFERENCES lookup_sex_cat(id) ON DELETE CASCADE;");
            object name = pkName();
            Assert.Equal("pk_area_population_temp", ((string)name).ToLowerInvariant());
            Exec("IF EXISTS(SELECT * FROM sysobjects WHERE xtype = 'PK' AND parent_obj = OBJECT_ID('area_population_temp')) " +
                 "ALTER TABLE area_population_temp DROP CONSTRAINT [" + name + "] WITH (ONLINE = OFF);" +
                 "IF EXISTS(SELECT * FROM sysobjects WHERE name = 'qk_apt_age_cat') ALTER TABLE area_population_temp DROP CONSTRAINT qk_apt_age_cat;" +
                 "IF EXISTS(SELECT * FROM sysobjects WHERE name = 'qk_apt_race') ALTER TABLE area_population_temp DROP CONSTRAINT qk_apt_race;" +
                 "IF EXISTS(SELECT * FROM sysobjects WHERE name = 'QK_APT_SEX') ALTER TABLE area_population_temp DROP CONSTRAINT qk_apt_sex;");
            Assert.Equal(0, Scalar("SELECT count(*) FROM sysobjects WHERE parent_obj = OBJECT_ID('area_population_temp')"));
            Exec("INSERT INTO area_population_temp VALUES (1001, 1, 1, 1, 5) INSERT INTO area_population_temp VALUES (1001, 1, 1, 1, 6)");  // no key now
            Assert.Equal((byte)1, Scalar("SELECT TOP 1 age_cat FROM area_population_temp"));
        }
    }
}
