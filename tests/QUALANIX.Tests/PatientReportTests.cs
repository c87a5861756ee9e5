/*
 * Tests the patient-level report service and the quick report over HTTP on the shared fixture.
 * Generate loads the CSV through LoadedData, which reloads it if another test replaced it, then
 * generates IQI and PSI. WithDischarges adds 25 rows of its own, runs a test, and removes them in
 * a finally block. Ui posts to the patient report service, requires a true flag and returns
 * uiData. The service keeps the search, filter and page state between calls, so each step of a
 * test depends on the calls before it.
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
    /// The patient level report (the discharges one indicator flags, with paging, sorting,
    /// search, case details and export) and the quick report, on the loaded test data with its
    /// indicators generated. The paging rules use rows of their own (key ids PTX..., removed
    /// afterwards), searched for.
    /// </summary>
    [Collection("Program")]
    public class PatientReportTests
    {
        private const string Api = "api/PatientLevelReportService/";
        private readonly ProgramFixture program;

        public PatientReportTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// 25 discharges PTX001..PTX025 (rows 900001..); IQI1 is 1 on every third, NULL (excluded)
        /// on the one after it, else 0: 8 numerator cases, 17 in the denominator.
        /// </summary>
        private void WithDischarges(Action test)
        {
            using (SqlConnection cn = StandIn.Open(program.Database))
            {
                // Rows left by an interrupted earlier run are removed first, so key ids and row
                // numbers do not repeat.
                StandIn.Execute(cn, "DELETE FROM discharge_main WHERE key_id LIKE 'PTX%'");
                for (int i = 1; i <= 25; i++)
                {
                    // For example, i = 3 gives row 900003, key PTX003, age 87 and IQI1 1; i = 1
                    // gives IQI1 0; i = 2 gives NULL. Ages fall from 89 to 65 as the row rises.
                    Sql(cn, "INSERT INTO discharge_main (row_number, key_id, hospid, age, sex, year, dqtr, IQI1) VALUES (@p0, @p1, '101', @p2, 1, 2017, 1, @p3)",
                        900000 + i, "PTX" + i.ToString("000"), 90 - i, i % 3 == 0 ? (object)1 : i % 3 == 1 ? (object)0 : DBNull.Value);
                }
                try
                {
                    test();
                }
                finally
                {
                    // The connection stays open around test(), so the cleanup runs on it even if
                    // the test throws.
                    StandIn.Execute(cn, "DELETE FROM discharge_main WHERE key_id LIKE 'PTX%'");
                }
            }
        }

        private static void Sql(SqlConnection cn, string sql, params object[] values)
        {
            var cmd = new SqlCommand(sql, cn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            cmd.ExecuteNonQuery();
        }

        private JToken Ui(string method, object body)
        {
            JToken answer = program.Post(Api + method, body);
            // A reply whose flag is false fails the test, with the whole reply as the message.
            Assert.True((bool)answer["flag"], answer.ToString());
            return answer["uiData"];
        }

        /// <summary>
        /// Rows maps row numbers back to 1..25 by subtracting 900000.
        /// </summary>
        private static int[] Rows(JToken ui) => ui["reportTable"].Select(r => (int)r["row_number"] - 900000).ToArray();

        private void Generate()
        {
            LoadedData.Load(program);
            Assert.True((bool)program.Post("api/GenerateIndicatorsService/SetSelectedModule", new { IQIModuleSelected = true, PSIModuleSelected = true, PDIModuleSelected = false, PQIModuleSelected = false }));
            Assert.True((bool)program.Post("api/GenerateIndicatorsService/StartGeneration"));
            // Poll gives up after about a minute and throws if generation has not finished.
            LoadedData.Poll(() => program.Post("api/GenerateIndicatorsService/GetStatus"), s => (string)s["status"] == "Finished");
        }

        [Fact]
        public void FlaggedDischargesAreListedOpenedAndExported()
        {
            Generate();
            int flagged;
            using (SqlConnection cn = StandIn.Open(program.Database))
                flagged = Convert.ToInt32(StandIn.Scalar(cn, "SELECT COUNT(*) FROM discharge_main WHERE IQI1 = 1"));
            Assert.True(flagged > 0);

            JToken ui = Ui("startReportByModule", new { IQIModuleSelected = true, PSIModuleSelected = true });
            Assert.Equal(new[] { "IQI", "PSI" }, ui["moduleList"].Select(m => (string)m["name"]));
            Assert.True((bool)ui["indicatorList"].First(i => (string)i["colname"] == "IQI1")["isSelected"]);
            Assert.Equal(flagged, (int)ui["TotalRecords"]);
            // Every row on the first page is a numerator case.
            Assert.All(ui["reportTable"], r => Assert.Equal(1, (int)r["flag"]));

            JToken first = ui["reportTable"][0];
            // The case details are looked up by the row number of the first listed row.
            JToken details = program.Post(Api + "GetCaseDetailsInfo", new { rowinfile = (int)first["row_number"] });
            Assert.Equal((string)first["key_id"], (string)details["caseDetails"]["discharge"][0]["key_id"]);
            Assert.NotEmpty(details["caseDetails"]["diagnoses"]);

            string file = Path.Combine(program.Home, "patients.csv");
            Assert.True((bool)program.Post(Api + "ExportReport", new { FileFullName = file })["flag"]);
            string[] lines = File.ReadAllLines(file);
            Assert.StartsWith("Patient level report: IQI1", lines[0]);
            // The file has two lines beyond the flagged rows, the first being the title.
            Assert.Equal(2 + flagged, lines.Length);

            // every report of the module to one zip archive, as a generated automation script asks
            string zip = Path.Combine(program.Home, "patientLevelReports.zip");
            Assert.True((bool)program.Post(Api + "ExportAllPatientReports", new { fileName = zip, modules = "IQI", type = "Numerator,Denominator" })["flag"]);
            // The export runs in the background, so its status is polled until it reaches 100
            // percent, and it must end without an error.
            Assert.False((bool)LoadedData.Poll(() => program.Post(Api + "ExportAllPatientStatus"), st => (int)st["ProgressPercent"] >= 100)["hasError"]);
            using (var archive = Ionic.Zip.ZipFile.Read(zip))
            {
                Assert.Contains("patientLevelReports_IQI1_Numerator.csv", archive.EntryFileNames);
                Assert.Equal(4, archive.Count);   // IQI1 and IQI2, numerator and denominator
            }
        }

        /// <summary>
        /// The test data loaded and its indicators generated for IQI and PSI, then the quick report
        /// of those two modules.
        /// </summary>
        [Fact]
        public void AQuickReportCoversTheChosenModulesAndIsSaved()
        {
            Generate();
            JToken report = program.Post("api/QuickReportService/GetQReport", new { IQIModuleSelected = true, PSIModuleSelected = true });
            // The report counts the 12 loaded CSV rows; the rows WithDischarges adds have been
            // removed by then.
            Assert.Equal(LoadedData.Rows, (int)report["number_of_records"]);
            string[] indicators = report["provider_section"].Select(s => (string)s["indicator"]).ToArray();
            Assert.Contains("IQI1", indicators);
            Assert.Contains("PSI1", indicators);
            Assert.All(indicators, i => Assert.True(i.StartsWith("IQI") || i.StartsWith("PSI"), i));
            JToken iqi1 = report["provider_section"].First(s => (string)s["indicator"] == "IQI1");
            Assert.True((int)iqi1["numerator"] > 0);
            // The rate is numerator over denominator with at most eight decimals; for example, 1
            // of 3 gives "0.33333333".
            Assert.Equal(((double)(int)iqi1["numerator"] / (int)iqi1["denominator"]).ToString("0.########"), (string)iqi1["rate"]);

            string file = Path.Combine(program.Home, "quick.rtf");
            // The quick report is saved as RTF; the checks look only for its title and one
            // indicator name.
            program.Post("api/ExportFuncServices/SaveQuickReport", new { fullExportFilePath = file });
            string text = File.ReadAllText(file);
            Assert.Contains("Quick Report", text);
            Assert.Contains("IQI1", text);
        }

        [Fact]
        public void TheSelectionPagesAndSortsTheRows()
        {
            WithDischarges(() =>
            {
                Ui("startReportByModule", new { IQIModuleSelected = true });
                Ui("SearchByKey", new { keyword = "PTX" });
                // Of the 25 rows found, 17 have IQI1 set. With the checkbox ticked, the 8 NULL
                // rows are counted as well, giving 25.
                Assert.Equal(17, (int)Ui("SelectRadioCheckBox", new { Radio = "Denominator", CheckBox = false })["TotalRecords"]);
                Assert.Equal(25, (int)Ui("SelectRadioCheckBox", new { Radio = "Denominator", CheckBox = true })["TotalRecords"]);
                // Only PTX010 to PTX019 contain "PTX01", so 10 match. Searching "PTX" again brings
                // back all 25 rows.
                Assert.Equal(10, (int)Ui("SearchByKey", new { keyword = "PTX01" })["TotalRecords"]);
                Ui("SearchByKey", new { keyword = "PTX" });

                JToken ui = Ui("SelectRowsPerPage_Change", new { Rows = "10" });
                // 25 rows at 10 per page make 3 pages. Page 2 holds rows 11 to 20, and a request
                // for page 9 ends on the last page, with rows 21 to 25.
                Assert.Equal(3, (int)ui["TotalPages"]);
                Assert.Equal(Enumerable.Range(11, 10), Rows(Ui("GoToPage", new { page = 2 })));
                ui = Ui("GoToPage", new { page = 9 });
                Assert.Equal(3, (int)ui["currentPageNo"]);
                Assert.Equal(Enumerable.Range(21, 5), Rows(ui));

                // age falls as the row rises: ascending age is descending rows; a second click reverses
                ui = Ui("ClickColumnHeader", new { column = "age" });
                // Sorting returns to page 1. Ascending age starts at row 25 (age 65), so the first
                // page is rows 25 down to 16.
                Assert.Equal(1, (int)ui["currentPageNo"]);
                Assert.Equal(Enumerable.Range(16, 10).Reverse(), Rows(ui));
                Assert.Equal(Enumerable.Range(1, 10), Rows(Ui("ClickColumnHeader", new { column = "age" })));
            });
        }
    }
}
