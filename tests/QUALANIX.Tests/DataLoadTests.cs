/*
 * Exercises the data loader, its reports and the discharge export through the shared program's
 * API. Results are checked both in the answers and directly in the database. Tests that need their
 * own data call LoadedData.Forget and import a file, which replaces the loaded discharges. Tests
 * that need the usual set call LoadedData.Load. Loads and exports run in the background, so each
 * test starts one and then polls its status through LoadedData.Poll until it reports completion or
 * an error.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// The data load, its reports and their files, and the export of the loaded discharges.
    /// </summary>
    [Collection("Program")]
    public class DataLoadTests
    {
        private readonly ProgramFixture program;

        public DataLoadTests(ProgramFixture program)
        {
            this.program = program;
        }

        private object Scalar(string sql)
        {
            // Each query opens its own connection. ExecuteScalar returns the first column of the
            // first row, and DBNull.Value for a SQL NULL.
            using (var conn = StandIn.Open(program.Database))
            using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Loads bad.csv (five rows, one age of 250) in place of the shared discharges.
        /// </summary>
        private JToken LoadBadFile()
        {
            LoadedData.Forget(program);
            // The saved pair PATAGE/Age is posted before the import, so the file's age column
            // lands in Age.
            program.Post("api/MapShortCutService/SaveAutoMatchData", new { automatchdata = new[] { new { Item1 = "PATAGE", Item2 = "Age" } } });
            return LoadedData.Import(program, LoadedData.DataFile("import/bad.csv"));
        }

        [Fact]
        public void TheDataLoadLoadsTheRowsAndReportsTheBadValue()
        {
            JToken status = LoadBadFile();
            // The load finishes without error and keeps all five rows. The age of 250 on key 2 is
            // stored as NULL instead of the row being rejected.
            Assert.Equal("Finished", (string)status["Status"]);
            Assert.False((bool)status["hasError"]);
            Assert.Equal(5, (int)status["TotalRowsLoaded"]);
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM discharge_main")));
            Assert.Equal(DBNull.Value, Scalar("SELECT age FROM discharge_main WHERE key_id = '2'"));
            // The five rows give five diagnosis rows and a single procedure row.
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM discharge_diagnoses")));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM discharge_procedures")));

            JToken report = program.Post("api/DataLoaderService/GetDataLoadReport");
            // The Age warning counts one affected record. The reported maximum is 80 because the
            // 250 was not stored.
            Assert.Contains(report["warnings"], w => ((string)w["column_name"]).Trim() == "Age" && (int)w["records_affected"] == 1);
            JToken ageStats = report["dataLoadStat"].Single(s => (string)s["target_column"] == "Age");
            Assert.Equal("80", ((string)ageStats["max_val"]).Trim());

            string loadReport = Path.Combine(program.Home, "load.txt");
            // ResultCode 1 is the success answer, and the saved text must name the limit the 250
            // broke.
            Assert.Equal(1, (int)program.Post("api/ExportFuncServices/SaveDataLoadReport", new { fullExportFilePath = loadReport })["ResultCode"]);
            Assert.Contains("Value greater than max (124)", File.ReadAllText(loadReport));
            Assert.DoesNotContain("extra values", File.ReadAllText(loadReport));   // every row has the heading's 11 values
        }

        [Fact]
        public void TheAdvancedReportNamesTheIndicatorsAColumnFeedsAndIsSavedInEachFormat()
        {
            LoadBadFile();
            JToken age = program.Post("api/DataLoaderService/GetDataLoadAdvancedReport", new { })["list"].Single(v => (string)v["target_column"] == "Age");
            // Age is expected to feed all four modules, listed in sorted order.
            Assert.Equal(new[] { "IQI", "PDI", "PQI", "PSI" }, age["modules"].ToObject<string[]>().OrderBy(m => m));
            Assert.Contains("IQI01", age["module_impacts"]["IQI"].ToObject<string[]>());
            Assert.Contains("Risk Adjustment", (string)age["warnings"]["risk_adjustment"]);   // Age feeds PDI1, risk adjusted

            // the patient filter keeps the one indicator asked for
            JToken patient = program.Post("api/DataLoaderService/GetDataLoadAdvancedReport", new { filterType = "patient", filterValue = "IQI1" })["list"].Single(v => (string)v["target_column"] == "Age");
            Assert.Equal(new[] { "IQI" }, patient["modules"].ToObject<string[]>());
            Assert.Equal(new[] { "IQI01" }, patient["module_impacts"]["IQI"].ToObject<string[]>());

            // The same report is saved in five formats, and each check reads its file in that
            // format's own way.
            foreach (string ext in new[] { "csv", "xlsx", "pdf", "json", "tsv" })
            {
                string file = Path.Combine(program.Home, "advanced." + ext);
                Assert.True((bool)program.Post("api/DataLoaderService/SaveDataLoadAdvancedReport", new { FileFullName = file })["success"], ext);
                byte[] bytes = File.ReadAllBytes(file);
                // The UTF-8 text is used for the pdf, json, csv and tsv checks. The xlsx file is
                // opened as a workbook instead.
                string text = Encoding.UTF8.GetString(bytes);
                switch (ext)
                {
                    case "xlsx":
                        using (var book = new ClosedXML.Excel.XLWorkbook(file))
                            Assert.Contains(book.Worksheet(1).CellsUsed(), c => c.GetString() == "Age");
                        break;
                    case "pdf":
                        Assert.StartsWith("%PDF", text);
                        break;
                    case "json":
                        Assert.NotNull(JObject.Parse(text)["Columns"]["Age"]);
                        break;
                    default:
                        // Quotes are removed first, so a quoted "Age" heading still matches the
                        // csv comma or the tsv tab after it.
                        Assert.Contains(ext == "csv" ? "Age," : "Age\t", text.Replace("\"", ""));
                        break;
                }
            }
        }

        [Fact]
        public void CancelStopsALoadPartWay()
        {
            LoadedData.Forget(program);
            string file = Path.Combine(program.Home, "big.csv");
            // 60000 generated rows. For example, i = 1 gives "1,H01,21,2,2017,2,X0001": hospital
            // H00 to H02, age 20 to 89, sex 1 or 2, quarter 1 to 4.
            File.WriteAllLines(file, new[] { "KEY,HOSPID,AGE,SEX,YEAR,DQTR,DX1" }.Concat(Enumerable.Range(1, 60000).Select(i => $"{i},H0{i % 3},{20 + i % 70},{1 + i % 2},2017,{1 + i % 4},X0001")));
            LoadedData.Prepare(program, file);
            program.Post("api/DataLoaderService/StartDataLoad");
            // Cancel is sent only once the status shows rows read, so the load is really under
            // way.
            LoadedData.Poll(() => program.Post("api/DataLoaderService/GetStatus"), s => (int)s["TotalRowsRead"] > 0);
            Assert.Equal("cancel", (string)program.Post("api/DataLoaderService/Cancel")["msg"]);
            // The load ends either at 100% or with an error, and both count as done here.
            JToken status = LoadedData.Poll(() => program.Post("api/DataLoaderService/GetStatus"), s => (int)s["ProgressPct"] >= 100 || (bool)s["hasError"]);
            Assert.True((int)status["TotalRowsLoaded"] < 60000, status.ToString());
            // A cancel discards the rows still queued for saving, so fewer may be saved than were accepted.
            Assert.InRange(Convert.ToInt32(Scalar("SELECT COUNT(*) FROM discharge_main")), 0, (int)status["TotalRowsLoaded"]);
        }

        [Fact]
        public void TheLoadedDischargesAreExportedWithTheOptionsTheProgramOffers()
        {
            LoadedData.Load(program);
            // Each offered option has disabled and selected flags. The options sent back take
            // every option's selected value and add the output file.
            JObject offered = (JObject)program.Post("api/ExportFuncServices/GetExportDataOptions")["options"];
            Assert.False((bool)offered["POA"]["disabled"]);   // DXPOA1 is mapped
            JObject options = new JObject(offered.Properties().Select(p => new JProperty(p.Name, p.Value["selected"])));
            string file = Path.Combine(program.Home, "export.csv");
            options["FileFullName"] = file;
            Assert.True((bool)program.Post("api/ExportFuncServices/ExportData", new { Options = options })["success"]);
            // a mapping saved while the export runs goes to its own file
            string map = Path.Combine(program.Home, "during.qim");
            // ExportMap is called while the export may still be running, and its file must not
            // pick up the export's first data row.
            Assert.True((bool)program.Post("api/ExportFuncServices/ExportMap", new { Options = new { ByPosition = true, ByName = false, FileFullName = map } })["success"]);
            JToken status = LoadedData.Poll(() => program.Post("api/ExportFuncServices/GetExportDataStatus"), s => (int)s["percentComplete"] >= 100);
            Assert.False((bool)status["hasError"]);
            string[] lines = File.ReadAllLines(file);
            // One header line plus one line per discharge, with the first discharge's key,
            // hospital and age at the start of the first data line.
            Assert.Equal(LoadedData.Rows + 1, lines.Length);
            Assert.StartsWith("Key,Hospital ID,Age", lines[0]);
            Assert.StartsWith("1001,H01,67", lines[1]);
            Assert.DoesNotContain("1001,H01,67", File.ReadAllText(map));

            // the extension's case does not matter, and a file type that no writer knows is an error
            options["FileFullName"] = Path.Combine(program.Home, "upper.CSV");
            program.Post("api/ExportFuncServices/ExportData", new { Options = options });
            LoadedData.Poll(() => program.Post("api/ExportFuncServices/GetExportDataStatus"), s => (int)s["percentComplete"] >= 100);
            // upper.CSV is written in full.
            Assert.Equal(LoadedData.Rows + 1, File.ReadAllLines((string)options["FileFullName"]).Length);
            options["FileFullName"] = Path.Combine(program.Home, "export.txt");
            program.Post("api/ExportFuncServices/ExportData", new { Options = options });
            status = LoadedData.Poll(() => program.Post("api/ExportFuncServices/GetExportDataStatus"), s => (int)s["percentComplete"] >= 100);
            // A .txt file name must end with hasError set.
            Assert.True((bool)status["hasError"], status.ToString());
        }

        [Fact]
        public void AnExportReportsItsProgressWhileItRuns()
        {
            LoadedData.Forget(program);
            string file = Path.Combine(program.Home, "many.csv");
            File.WriteAllLines(file, new[] { "KEY,HOSPID,AGE,SEX,YEAR,DQTR,DX1" }.Concat(Enumerable.Range(1, 60000).Select(i => $"{i},H0{i % 3},{20 + i % 70},{1 + i % 2},2017,{1 + i % 4},X0001")));
            // The same 60000 rows must all be loaded before the export starts.
            Assert.Equal(60000, (int)LoadedData.Import(program, file)["TotalRowsLoaded"]);
            program.Post("api/ExportFuncServices/GetExportDataOptions");
            // Only the discharge data and the procedures and diagnoses are exported, as a .tsv
            // file.
            var options = new { DischargeData = true, ProcAndDiag = true, POA = false, Indicators = false, Comorbidities = false, PatientId = false, TempFlags = false, POAs = false, FileFullName = Path.Combine(program.Home, "many.tsv") };
            program.Post("api/ExportFuncServices/ExportData", new { Options = options });
            bool partWay = false;
            // This polls at most 6000 times with a 10 ms sleep between polls, and stops once 100%
            // is seen. One reading strictly between 0 and 100 is enough to pass.
            for (int percent = 0, i = 0; percent < 100 && i < 6000; i++, Thread.Sleep(10))
            {
                percent = (int)program.Post("api/ExportFuncServices/GetExportDataStatus")["percentComplete"];
                partWay |= percent > 0 && percent < 100;
            }
            Assert.True(partWay, "the progress went from 0 to 100 at once");
        }
    }
}
