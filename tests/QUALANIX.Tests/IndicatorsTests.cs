/*
 * Tests indicator generation through the running program's GenerateIndicatorsService, using five
 * discharges written straight into the fixture's database. LoadDischarges empties the discharge
 * tables, marks no module as generated and inserts the rows. Generate selects modules, starts a
 * run, can cancel it, and polls until the status is Finished. Query turns a result set into one
 * string so that whole tables can be compared in one assertion. Since LoadDischarges replaces the
 * CSV data, it first tells LoadedData to forget it, so later report tests load the CSV again.
 */
using System;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// Generating the indicator flags (GenerateIndicatorsService) and the risk adjustment it runs.
    /// </summary>
    [Collection("Program")]
    public class IndicatorsTests
    {
        private readonly ProgramFixture program;

        public IndicatorsTests(ProgramFixture program)
        {
            this.program = program;
            // xUnit builds an instance for each test, so the landing page is loaded again before
            // every test.
            program.Post("api/LandingService/loadPage");   // the landing page reads the options
        }

        // row, hospital, age, diagnosis, comorbidity flag 1
        private static readonly object[][] Discharges =
        {
            new object[] { 1, "H1", 40, "X0001", 3 },   // IQI1 numerator
            new object[] { 2, "H1", 50, "X0011", 0 },   // PSI1 numerator
            new object[] { 3, "H2", 10, "X0021", 1 },   // PDI1 numerator
            new object[] { 4, "H2", 5, null, 0 },       // PDI denominators only
            new object[] { 5, "H1", 12, "X0022", 2 },   // PDI2 numerator
        };

        private void LoadDischarges()
        {
            // The CSV data is about to be overwritten, so LoadedData must reload it the next time
            // a test calls Load.
            LoadedData.Forget(program);   // the discharges of Data/discharges.csv are replaced
            using (SqlConnection c = StandIn.Open(program.Database))
            {
                // as a data load does: new discharges, no module generated yet
                StandIn.Execute(c, "DELETE discharge_diagnoses; DELETE discharge_procedures; DELETE discharge_expected; DELETE discharge_main; " +
                    "UPDATE qi_options SET bool_val = 'N' WHERE name LIKE '% Module Generated'");
                foreach (object[] d in Discharges)
                {
                    // Each row's key_id is "K" plus its row number, and comorb_flag1 is its fifth
                    // value. Columns not under test get fixed values: pstco 1001, year 2016,
                    // quarter 1.
                    Sql(c, "INSERT INTO discharge_main (row_number, key_id, hospid, pstco, age, sex, race, payer, year, dqtr, comorb_flag1) VALUES (@p0, @p1, @p2, 1001, @p3, 1, 1, 1, 2016, 1, @p4)",
                        d[0], "K" + d[0], d[1], d[2], d[4]);
                    // Row 4 has no diagnosis, so it gets no diagnosis row at all.
                    if (d[3] != null)
                        Sql(c, "INSERT INTO discharge_diagnoses (row_number, num, code) VALUES (@p0, 1, @p1)", d[0], d[3]);
                }
            }
        }

        private void Sql(SqlConnection c, string sql, params object[] values)
        {
            using (var cmd = new SqlCommand(sql, c))
            {
                // Values bind in order as @p0, @p1 and so on; the SQL text must use the same
                // names.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        private string Query(string sql)
        {
            using (SqlConnection c = StandIn.Open(program.Database))
            using (var cmd = new SqlCommand(sql, c))
            using (var r = cmd.ExecuteReader())
            {
                var rows = new System.Collections.Generic.List<string>();
                while (r.Read())
                {
                    var cells = new string[r.FieldCount];
                    for (int i = 0; i < r.FieldCount; i++)
                        cells[i] = r.IsDBNull(i) ? "-" : Convert.ToString(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
                    rows.Add(string.Join(",", cells));
                }
                return string.Join(" ", rows);
            }
        }

        /// <summary>
        /// Selection and start must both return true. The cancel is posted right after the start.
        /// Polling runs 600 times at 100 ms, about a minute, before it throws TimeoutException.
        /// </summary>
        private JToken Generate(bool iqi, bool psi, bool pdi, bool pqi, bool cancel = false)
        {
            Assert.True((bool)program.Post("api/GenerateIndicatorsService/SetSelectedModule",
                new { IQIModuleSelected = iqi, PSIModuleSelected = psi, PDIModuleSelected = pdi, PQIModuleSelected = pqi }));
            Assert.True((bool)program.Post("api/GenerateIndicatorsService/StartGeneration"));
            if (cancel)
                Assert.True((bool)program.Post("api/GenerateIndicatorsService/CancelGeneration"));
            for (int i = 0; i < 600; i++)
            {
                JToken status = program.Post("api/GenerateIndicatorsService/GetStatus");
                if ((string)status["status"] == "Finished")
                    return status;
                System.Threading.Thread.Sleep(100);
            }
            throw new TimeoutException("generation did not finish");
        }

        [Fact]
        public void GenerationFlagsTheSelectedModulesSummarisesThemAndRiskAdjustsPdi()
        {
            LoadDischarges();
            JToken status = Generate(iqi: true, psi: false, pdi: true, pqi: false);

            Assert.False((bool)status["hasError"], status.ToString());
            Assert.Equal(100, (int)status["ProgressPercent"]);
            // Every counted query ran, so the run was neither cut short nor cancelled.
            Assert.Equal((int)status["queries"], (int)status["queriesDone"]);
            // row: IQI1, IQI2, PDI1, PDI2, PSI1 (not selected)
            Assert.Equal("1,True,False,-,-,- 2,False,False,-,-,- 3,-,-,True,False,- 4,-,-,False,False,- 5,-,-,False,True,-",
                Query("SELECT row_number, IQI1, IQI2, PDI1, PDI2, PSI1 FROM discharge_main ORDER BY 1"));
            // one summary row per discharge key: indicator, key, numerator, denominator, expected numerator, expected dse
            Assert.Equal("1,1,1,1,-,- 1,2,0,1,-,- 5,3,1,1,1,1 5,4,0,1,0,1 5,5,0,1,0,1",
                Query("SELECT indicator_id, stratifier_key_id, numerator, denominator, expected_numerator, expected_dse FROM sum_provider_w_denominator WHERE indicator_id IN (1, 5) ORDER BY 1, 2"));
            // risk adjustment (PDI only): row, indicator, weighted numerator, rate, weight
            Assert.Equal("3,5,1,0,1 4,5,0,0,1 5,5,0,0,1 3,6,0,0,1 4,6,0,0,1 5,6,1,0,1",
                Query("SELECT row_number, indicator_id, wtd_num, rate, weight FROM discharge_expected ORDER BY 2, 1"));

            JToken modules = program.Post("api/GenerateIndicatorsService/GetModuleStatus");
            Assert.True((bool)modules["IQIModuleGenerated"] && (bool)modules["PDIModuleGenerated"]);
            // The generated flags are stored as 'Y' rows in qi_options, which GetModuleStatus
            // reports.
            Assert.Equal("IQI Module Generated,Y PDI Module Generated,Y",
                Query("SELECT name, bool_val FROM qi_options WHERE name IN ('IQI Module Generated', 'PDI Module Generated') ORDER BY 1"));
        }

        [Fact]
        public void RulesRunInSortOrderAndAFailingRuleIsCountedWhileTheRunGoesOn()
        {
            LoadDischarges();
            using (SqlConnection c = StandIn.Open(program.Database))
            {
                // id 0 sorts first by id but runs after IQI2's numerator rule (sort 180) by sort_order
                Sql(c, "INSERT INTO indicator_sql (id, module, indicator_number, sql, rule_id, sort_order) VALUES (0, 'IQI', 2, 'UPDATE discharge_main SET IQI2 = NULL WHERE row_number = 2', 18, 185)");
                // This rule fails on a missing table; it is expected to count as one error while
                // the rules after it still run.
                Sql(c, "INSERT INTO indicator_sql (id, module, indicator_number, sql, rule_id, sort_order) VALUES (99, 'IQI', 1, 'UPDATE no_such_table SET x = 1', 13, 135)");
            }
            try
            {
                JToken status = Generate(iqi: true, psi: false, pdi: false, pqi: false);

                Assert.Equal(1, (int)status["errors"]);
                Assert.True((bool)status["hasError"]);
                // Even with the error, every counted query ran.
                Assert.Equal((int)status["queries"], (int)status["queriesDone"]);
                Assert.Equal("1,True,False 2,False,- 3,-,-", Query("SELECT row_number, IQI1, IQI2 FROM discharge_main WHERE row_number <= 3 ORDER BY 1"));
            }
            finally
            {
                // Both added rules are removed even when the test fails, so other tests run the
                // normal rule set.
                using (SqlConnection c = StandIn.Open(program.Database))
                    StandIn.Execute(c, "DELETE indicator_sql WHERE id IN (0, 99)");
            }
        }

        [Fact]
        public void OnlyTheSelectedModulesRunAndAfterAGenerationTheKeysAreKept()
        {
            LoadDischarges();
            // a module already generated: the clear/set-summary-key rules are left out of the run
            using (SqlConnection c = StandIn.Open(program.Database))
                StandIn.Execute(c, "UPDATE qi_options SET bool_val = 'Y' WHERE name = 'IQI Module Generated'; DELETE sum_provider_keys; INSERT INTO sum_provider_keys (id, hospid) VALUES (999, 'KEEP')");

            // all four keys are needed: a missing one changes nothing
            Assert.False((bool)program.Post("api/GenerateIndicatorsService/SetSelectedModule", new { IQIModuleSelected = true, PSIModuleSelected = true }));
            JToken status = Generate(iqi: false, psi: true, pdi: false, pqi: false);

            Assert.False((bool)status["hasError"], status.ToString());
            // Row 1's IQI1 stays NULL because IQI did not run this time. PSI1 is set on adult rows
            // only: False, True, then NULL for child row 3.
            Assert.Equal("1,-,False 2,-,True 3,-,-", Query("SELECT row_number, IQI1, PSI1 FROM discharge_main WHERE row_number <= 3 ORDER BY 1"));
            // Only the 999 row remains, so the PSI run neither cleared nor refilled the summary
            // keys.
            Assert.Equal("999", Query("SELECT id FROM sum_provider_keys"));
            JToken modules = program.Post("api/GenerateIndicatorsService/GetModuleStatus");
            // The status shows the selection Generate made; the rejected two-key post did not
            // change it.
            Assert.False((bool)modules["IQIModuleSelected"]);
            Assert.True((bool)modules["PSIModuleSelected"] && (bool)modules["PSIModuleGenerated"]);
        }

        [Fact]
        public void ACancelledRunStopsBeforeItsQueriesAndSaysSo()
        {
            LoadDischarges();
            JToken status = Generate(iqi: true, psi: true, pdi: true, pqi: true, cancel: true);

            Assert.True((bool)status["cancelled"]);
            // The cancel arrived before all queries ran, and none of the PSI or PQI flags were
            // set.
            Assert.True((int)status["queriesDone"] < (int)status["queries"], status.ToString());
            Assert.Equal("0", Query("SELECT COUNT(*) FROM discharge_main WHERE PSI1 IS NOT NULL OR PQI1 IS NOT NULL"));
        }

        [Fact]
        public void TheRiskAdjustmentFlagsTableHoldsEachComorbidityBit()
        {
            LoadDischarges();
            // Calling the test service fills ra_flags from the loaded discharges. Row 1 has
            // comorb_flag1 3, so CHF and NEURO are both true; row 3 has 1, only CHF; row 5 has 2,
            // only NEURO. CHRNLUNG is false on every row because comorb_flag2 is never set.
            Assert.Equal("my test result", (string)program.Post("api/TestService/Test"));
            // comorb_flag1 bits: 1 = CHF, 2 = NEURO; CHRNLUNG is a bit of comorb_flag2
            Assert.Equal("1,True,True,False 2,False,False,False 3,True,False,False 4,False,False,False 5,False,True,False",
                Query("SELECT row_number, CHF, NEURO, CHRNLUNG FROM ra_flags ORDER BY 1"));
        }
    }
}
