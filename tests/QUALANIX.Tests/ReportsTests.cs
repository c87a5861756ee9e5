/*
 * Tests the provider-level and area-level report wizards end to end against the program's
 * database. xUnit builds a new instance of this class for each test, so the constructor runs
 * before every test. It replaces the loaded discharges with 20 rows written directly by SQL and
 * regenerates the IQI and PSI modules, which gives every test the same counts. ProviderReport
 * walks the wizard's pages in their order (indicators, quarters, stratifiers, options, generation)
 * and returns the first page of the report. Rows flattens a report into short strings so that a
 * whole report can be asserted in one line. RiskAdjustPsi writes expected values into the summary
 * table around a test and then sets the PSI flag back.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// The provider-level report and its composites (ProviderLevelReportService), and the area-level
    /// report, walked as the web page walks them after the indicators are generated.
    /// </summary>
    [Collection("Program")]
    public class ReportsTests
    {
        /// <summary>
        /// The route prefix for every provider-level report call.
        /// </summary>
        private const string Provider = "api/ProviderLevelReportService/";
        private readonly ProgramFixture program;

        public ReportsTests(ProgramFixture program)
        {
            this.program = program;
            program.Post("api/LandingService/loadPage");   // the landing page reads the options
            LoadAndGenerate();
        }

        /// <summary>
        /// 20 adult discharges of 2016 (rows 1-10 at H1, 11-20 at H2, quarters 1 and 2), flagged by
        /// GenerateIndicatorsService: IQI1 rows 1, 2, 3 and 11; PSI1 rows 4, 12, 13; PSI2 rows 5 and 15.
        /// </summary>
        private void LoadAndGenerate()
        {
            LoadedData.Forget(program);   // the discharges of Data/discharges.csv are replaced
            using (SqlConnection c = StandIn.Open(program.Database))
            {
                // as a data load does: new discharges, no module generated yet
                StandIn.Execute(c, "DELETE discharge_diagnoses; DELETE discharge_procedures; DELETE discharge_expected; DELETE discharge_main; " +
                    "UPDATE qi_options SET bool_val = 'N' WHERE name LIKE '% Module Generated'");
                // Rows 1-10 go to H1 and rows 11-20 to H2, with ages 31 to 50. row % 10 < 5 puts
                // rows 1-4, 10-14 and 20 in quarter 1 and the other ten rows in quarter 2.
                for (int row = 1; row <= 20; row++)
                    Sql(c, "INSERT INTO discharge_main (row_number, key_id, hospid, pstco, age, sex, race, payer, year, dqtr) VALUES (@p0, @p1, @p2, 99001, @p3, 1, 1, 1, 2016, @p4)",
                        row, "K" + row, row <= 10 ? "H1" : "H2", 30 + row, row % 10 < 5 ? 1 : 2);
                // Each pair is a row number and then a code, stored as that row's first diagnosis.
                foreach (var d in new[] { new object[] { 1, "X0001" }, new object[] { 2, "X0001" }, new object[] { 3, "X0001" }, new object[] { 11, "X0001" },
                                          new object[] { 4, "X0011" }, new object[] { 12, "X0011" }, new object[] { 13, "X0011" } })
                    Sql(c, "INSERT INTO discharge_diagnoses (row_number, num, code) VALUES (@p0, 1, @p1)", d[0], d[1]);
                // Rows 5 and 15 each get one procedure, as procedure number 1.
                foreach (int row in new[] { 5, 15 })
                    Sql(c, "INSERT INTO discharge_procedures (row_number, num, code) VALUES (@p0, 1, 'Y0001')", row);
            }
            // Only IQI and PSI are generated here; the area test generates PQI itself.
            program.Post("api/GenerateIndicatorsService/SetSelectedModule", new { IQIModuleSelected = true, PSIModuleSelected = true, PDIModuleSelected = false, PQIModuleSelected = false });
            program.Post("api/GenerateIndicatorsService/StartGeneration");
            Poll(() => program.Post("api/GenerateIndicatorsService/GetStatus"), s => (string)s["status"] == "Finished");
        }

        private void Sql(SqlConnection c, string sql, params object[] values)
        {
            using (var cmd = new SqlCommand(sql, c))
            {
                // The values are bound by position: the first is @p0, the next @p1, and so on, to
                // match the placeholders in the SQL.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens its own connection for this one statement and closes it after.
        /// </summary>
        private void Sql(string sql, params object[] values)
        {
            using (SqlConnection c = StandIn.Open(program.Database))
                Sql(c, sql, values);
        }

        private static JToken Poll(Func<JToken> status, Func<JToken, bool> done)
        {
            // 600 tries at 100 ms each allow about a minute, plus the time the calls take, before
            // giving up.
            for (int i = 0; i < 600; i++)
            {
                JToken s = status();
                if (done(s))
                    return s;
                System.Threading.Thread.Sleep(100);
            }
            // The status is read once more so that the timeout message shows the last state.
            throw new TimeoutException("no end: " + status());
        }

        /// <summary>
        /// The wizard's steps: indicators (those named are selected, the others cleared), all
        /// quarters, stratifiers, options (the screen's own with the changes given), then generation
        /// until it completes; returns the report's first page.
        /// </summary>
        private JToken ProviderReport(string[] indicators, string[] stratifiers, object changes)
        {
            JToken offered = program.Post(Provider + "GetIndicators");
            // An indicator's key is its module joined to its number, for example "IQI" + 1 =
            // "IQI1", and it is compared with the names passed in.
            var chosen = offered["Indicators"].Select(i => new
            {
                module = (string)i["module"], indicatorNumber = (int)i["indicatorNumber"],
                isSelected = indicators.Contains((string)i["module"] + i["indicatorNumber"])
            }).ToList();
            // Modules lists each module of a selected indicator once, and it is empty when nothing
            // is selected.
            Assert.True((bool)program.Post(Provider + "SetSelectedIndicators", new
            {
                Indicators = chosen, Modules = chosen.Where(i => i.isSelected).Select(i => i.module).Distinct()
            }));
            // Each Get call comes before its matching Select or Set call, in the wizard's page
            // order.
            program.Post(Provider + "GetQuarters");
            Assert.True((bool)program.Post(Provider + "SelectAllQuarters"));
            program.Post(Provider + "GetStratifiers");
            Assert.True((bool)program.Post(Provider + "SetSelectedStratifiers", new { SelectedStratifiers = stratifiers }));
            var options = (JObject)program.Post(Provider + "GetOptions");
            // A fixed baseline goes on top of the screen's options; the test's changes are merged
            // last, so they override both.
            options.Merge(JObject.FromObject(new { RatesPer = "1", CellSuppression = false, IndicatorsInRows = true, IndicatorsInColumns = false, IncludeIndicatorName = false }));
            options.Merge(JObject.FromObject(changes));
            Assert.True((bool)program.Post(Provider + "SetOptions", new { Options = options }));
            Assert.True((bool)program.Post(Provider + "StartGeneration"));
            // until it completes, the status says the generator is running
            JToken status = Poll(() => program.Post(Provider + "GetGenerationStatus"), s => (bool)s["error"] || (string)s["message"] == "Completed" || !(bool)s["isGeneratorRunning"]);
            Assert.False((bool)status["error"]);
            Assert.Equal("Completed", (string)status["message"]);
            Assert.False((bool)status["isGeneratorRunning"]);
            // 50 rows per page is more than any report here has, so page 1 holds the whole report.
            return program.Post(Provider + "GetReport", new { ProviderLevelReport = new { RowsPerPage = 50, CurrentPage = 1 } });
        }

        [Fact]
        public void AreaReportStratifiesTheAreaIndicatorByCounty()
        {
            const string Area = "api/AreaLevelReportService/";
            // Rows 6 and 16 get a code that gives PQI1 its numerator of 2.
            Sql("INSERT INTO discharge_diagnoses (row_number, num, code) VALUES (6, 1, 'X0031'), (16, 1, 'X0031')");
            // a quarter of an earlier load, no longer in the data: the generation drops it
            Sql("INSERT INTO lookup_year_quarter (year, dqtr, num_rows, is_selected_provider, is_selected_area, census_pop_year, population_multiplier) VALUES (2015, 1, 5, 'Y', 'Y', 2016, 1.0)");
            // Only PQI is generated, on top of the IQI and PSI results from the constructor.
            program.Post("api/GenerateIndicatorsService/SetSelectedModule", new { IQIModuleSelected = false, PSIModuleSelected = false, PDIModuleSelected = false, PQIModuleSelected = true });
            program.Post("api/GenerateIndicatorsService/StartGeneration");
            Poll(() => program.Post("api/GenerateIndicatorsService/GetStatus"), s => (string)s["status"] == "Finished");
            JToken offered = program.Post(Area + "GetIndicators");
            var chosen = offered["Indicators"].Select(i => new { module = (string)i["module"], indicatorNumber = (int)i["indicatorNumber"], isSelected = (string)i["module"] + i["indicatorNumber"] == "PQI1" }).ToList();
            Assert.True((bool)program.Post(Area + "SetSelectedIndicators", new { Indicators = chosen, Modules = new[] { "PQI" } }));
            program.Post(Area + "GetQuarters");
            Assert.True((bool)program.Post(Area + "SelectAllQuarters"));
            program.Post(Area + "GetStratifiers");
            Assert.True((bool)program.Post(Area + "SetSelectedStratifiers", new { SelectedStratifiers = new[] { "County" } }));
            var options = (JObject)program.Post(Area + "GetOptions");
            options.Merge(JObject.FromObject(new { RatesPer = "1", CellSuppression = false, IndicatorsInRows = true, IndicatorsInColumns = false, IncludeIndicatorName = false }));
            Assert.True((bool)program.Post(Area + "SetOptions", new { Options = options }));
            Assert.True((bool)program.Post(Area + "StartGeneration"));
            // Unlike ProviderReport, this stops only on an error or on "Completed".
            JToken status = Poll(() => program.Post(Area + "GetGenerationStatus"), s => (bool)s["error"] || (string)s["message"] == "Completed");
            Assert.False((bool)status["error"], status.ToString());
            JToken report = program.Post(Area + "GetReport", new { AreaLevelReport = new { RowsPerPage = 50, CurrentPage = 1 } });
            // all 20 discharges live in county 99001, whose 2016 population is the denominator
            Assert.Equal(new[] { "PQI1 Alder County: 2/4000 0.0005", "PQI1 TOTAL: 2/4000 0.0005" }, Rows(report));
        }

        /// <summary>The report's rows as "module number strat: numerator/denominator rate", in order.</summary>
        private static string[] Rows(JToken report, string rate = "observed_rate")
        {
            // Cells are found by column name, since the position of each column depends on the
            // options.
            var columns = report["Columns"].Select(c => (string)c).ToList();
            // The first three cells are the module, the number and the stratum. The rate is
            // formatted with "0.####" in the invariant culture, so 0.15 gives "0.15", 0.0005 gives
            // "0.0005" and a null gives "NaN".
            return report["Rows"].Select(r => $"{r[0]}{r[1]} {r[2]}: {r[columns.IndexOf("observed_numerator")]}/{r[columns.IndexOf("observed_denominator")]} " +
                Convert.ToDouble(((JValue)r[columns.IndexOf(rate)]).Value ?? double.NaN).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void ProviderReportStratifiesTheSelectedIndicatorsAddsTotalsAndExports()
        {
            JToken report = ProviderReport(new[] { "IQI1", "PSI1" }, new[] { "Hospital ID" },
                new { Title = "Two indicators by hospital" });

            Assert.Equal("Two indicators by hospital", (string)report["ReportTitle"]);
            // IQI1: H1 rows 1-3 of 10, H2 row 11 of 10; the total adds up both hospitals
            Assert.Equal(new[] { "IQI1 H1: 3/10 0.3", "IQI1 H2: 1/10 0.1", "IQI1 TOTAL: 4/20 0.2", "PSI1 H1: 1/10 0.1", "PSI1 H2: 2/10 0.2", "PSI1 TOTAL: 3/20 0.15" }, Rows(report));

            string file = Path.Combine(program.Home, "provider report.csv");
            Assert.True((bool)program.Post(Provider + "ExportReport", new { FileFullName = file })["success"]);
            string[] lines = File.ReadAllLines(file);
            // The first line is compared with the title after its byte order mark is stripped.
            Assert.Equal("Two indicators by hospital", lines[0].TrimStart('\uFEFF'));
            // The CSV line holds the module, number, stratum, numerator, denominator and rate, so
            // this is IQI1's total of 4/20.
            Assert.Contains(lines, l => l.StartsWith("IQI,1,TOTAL,4,20,0.2"));

            // a row's number leads to its discharges: IQI1 at H1 (rows 1-3), PSI1's total (rows 4, 12, 13)
            var columns = report["Columns"].Select(c => (string)c).ToList();
            // Row 0 is IQI1 at H1 and row 5 is PSI1's total, in the order asserted above. The keys
            // are sorted as strings, which is why K12 and K13 come before K4.
            foreach (var (row, keys) in new[] { (0, "K1 K2 K3"), (5, "K12 K13 K4") })
            {
                JToken drill = program.Post("api/PatientLevelReportService/startPatientReportByDrillDown",
                    new { sort_order = (int)report["Rows"][row][columns.IndexOf("sort_order")], columnName = "observed_numerator", countNum = 3 });
                Assert.True((bool)drill["flag"], drill.ToString());
                Assert.Equal(keys, string.Join(" ", drill["uiData"]["reportTable"].Select(r => (string)r["key_id"]).OrderBy(k => k)));
            }
        }

        [Fact]
        public void ProviderReportWithNoIndicatorSelectedHasNoRows()
        {
            JToken report = ProviderReport(new string[0], new[] { "Hospital ID" }, new { });

            // RowsInReport comes back as the string "0".
            Assert.Equal("0", (string)report["RowsInReport"]);
            Assert.Empty(report["Rows"]);
        }

        [Fact]
        public void CellSuppressionDropsCellsWithFewerEventsOrNonEventsThanItsSize()
        {
            JToken report = ProviderReport(new[] { "IQI1", "PSI1" }, new[] { "Hospital ID" },
                new { CellSuppression = true, NumCellsToSuppress = "3" });

            // 1/10 and 2/10 fall below 3 events; 3/10 and the totals stay
            Assert.Equal(new[] { "IQI1 H1: 3/10 0.3", "IQI1 TOTAL: 4/20 0.2", "PSI1 TOTAL: 3/20 0.15" }, Rows(report));
        }

        [Fact]
        public void IndicatorsInColumnsBuildsTheWideProviderTable()
        {
            JToken report = ProviderReport(new[] { "IQI1" }, new[] { "Hospital ID" }, new { IndicatorsInRows = false, IndicatorsInColumns = true });

            // one row per hospital, the indicator's values in columns named after it
            var columns = report["Columns"].Select(c => (string)c).ToList();
            // The wide table gives each hospital a single row, with a strat1 column and columns
            // whose names begin with the indicator, IQI1_.
            Assert.Equal(new[] { "H1 3/10", "H2 1/10", "TOTAL 4/20" },
                report["Rows"].Select(r => $"{r[columns.IndexOf("strat1")]} {r[columns.IndexOf("IQI1_observed_numerator")]}/{r[columns.IndexOf("IQI1_observed_denominator")]}"));
        }

        /// <summary>
        /// PSI1 and PSI2 made risk-adjusted with expected numerators per discharge (PSI1 0.05, PSI2
        /// 0.1) and no expected variance, as the risk adjustment would leave them.
        /// </summary>
        private void RiskAdjustPsi(Action test)
        {
            // Sets the PSI risk flag; the finally block below clears it again even if the test
            // fails.
            Sql("UPDATE indicators SET risk_adjust_discharge = 'Y' WHERE module = 'PSI'");
            try
            {
                // With 10 discharges per hospital, 0.05 gives an expected numerator of 0.5 and 0.1
                // gives 1.
                Sql("UPDATE sum_provider_w_denominator SET expected_numerator = @p0 * denominator, expected_dse = 0 WHERE indicator_id = 3", 0.05);
                Sql("UPDATE sum_provider_w_denominator SET expected_numerator = @p0 * denominator, expected_dse = 0 WHERE indicator_id = 4", 0.1);
                // Runs after the summary rows are rewritten and before the flag is restored.
                test();
            }
            finally
            {
                Sql("UPDATE indicators SET risk_adjust_discharge = 'N' WHERE module = 'PSI'");
            }
        }

        [Fact]
        public void RiskAdjustedRateIsObservedOverExpectedTimesTheReferenceRate()
        {
            RiskAdjustPsi(() =>
            {
                JToken report = ProviderReport(new[] { "PSI1" }, new[] { "Hospital ID" },
                    new { ExpectedRates = true, RefPopRate = true, RiskAdjustedRates = true });

                // H1: 0.1 / 0.05 * 0.02 (PSI1's reference rate); H2: 0.2 / 0.05 * 0.02
                Assert.Equal(new[] { "PSI1 H1: 1/10 0.04", "PSI1 H2: 2/10 0.08", "PSI1 TOTAL: 3/20 0.06" }, Rows(report, "risk_adjusted_rate"));
            });
        }

        [Fact]
        public void CompositeReportWeighsTheComponentRatiosWithTheChosenWeights()
        {
            RiskAdjustPsi(() =>
            {
                ProviderReport(new[] { "PSI1", "PSI2" }, new[] { "Hospital ID" }, new { ExpectedRates = true, RefPopRate = true, RiskAdjustedRates = true });
                JToken measures = program.Post(Provider + "GetCompositeMeasures");
                // Single requires exactly one composite with this name among the measures offered.
                JToken psi = measures["compositeMeasures"].Single(c => (string)c["Name"] == "Made-up PSI composite");
                psi["Selected"] = true;
                // weight and weight_wopoa are both set to the same value, 0.6 here and 0.2 on the
                // next line.
                psi["Indicators"][0]["weight"] = psi["Indicators"][0]["weight_wopoa"] = "0.6";
                psi["Indicators"][1]["weight"] = psi["Indicators"][1]["weight_wopoa"] = "0.2";
                Assert.True((bool)program.Post(Provider + "SetCompositeMeasures", new { Composites = new[] { psi }, Modules = new[] { "PSI" } }));
                // The report is generated again after the composite is set, and then
                // IsCompositeAvailable reports true.
                ProviderReport(new[] { "PSI1", "PSI2" }, new[] { "Hospital ID" }, new { ExpectedRates = true, RefPopRate = true, RiskAdjustedRates = true });
                Assert.True((bool)program.Post(Provider + "IsCompositeAvailable"));

                JToken composite = program.Post(Provider + "GetCompositeReport");
                var columns = composite["columns"].Select(c => (string)c).ToList();
                var rows = composite["rows"].Select(r => $"{r[1]} {r[columns.IndexOf("Composite Rate or Ratio")]} {r[columns.IndexOf("Weight")]}").ToArray();
                // H1: 0.6 * (0.1 / 0.05) + 0.2 * (0.1 / 0.1); H2: 0.6 * (0.2 / 0.05) + 0.2 * (0.1 / 0.1); weight: 0.6 * 10 + 0.2 * 10
                Assert.Equal(new[] { "H1 1.4000000 8.0000", "H2 2.6000000 8.0000" }, rows);

                string file = Path.Combine(program.Home, "composite.csv");
                Assert.True((bool)program.Post(Provider + "ExportCompositeReport", new { FileFullName = file })["success"]);
                // The exported line starts with the composite's code, the hospital and the rate,
                // so H2's 2.6 is checked here.
                Assert.Contains(File.ReadAllLines(file), l => l.StartsWith("PSIC1,H2,2.6000000,"));
            });
        }
    }
}
