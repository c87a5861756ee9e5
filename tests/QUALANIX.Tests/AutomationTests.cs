/*
 * Drives the running program through its HTTP API via the shared ProgramFixture, and for replays
 * and batches starts further program processes with command-line arguments, then reads their log
 * files. Names that tests create get a six-character GUID suffix, so list filters find exactly one
 * entry with Single. RunBatch repeats the calls the page makes before a command-line run.
 * RunAutomation writes a script of API calls, runs it and returns the log. The Program collection
 * shares one fixture, and tests in it do not run in parallel.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// Report templates, my exports, automation scripts (recorded, generated, replayed) and the
    /// command-line batch of the window.
    /// </summary>
    [Collection("Program")]
    public class AutomationTests
    {
        private readonly ProgramFixture program;

        public AutomationTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void AReportTemplateIsListedRunAndDeleted()
        {
            // Every reportTemp folder under the home folder is removed, so CreateTemplate has to
            // make its folder itself.
            foreach (string folder in Directory.GetDirectories(program.Home, "reportTemp", SearchOption.AllDirectories))
                Directory.Delete(folder, true);   // as on a new profile
            // The indicators and quarters are asked for first, as the page does. The quarters
            // answer is then sent back unchanged as the selection.
            program.Post("api/ProviderLevelReportService/GetIndicators");
            JToken quarters = program.Post("api/ProviderLevelReportService/GetQuarters");
            program.Post("api/ProviderLevelReportService/SetSelectedQuarters", quarters);
            string name = "tmpl " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True((bool)program.Post("api/ProviderLevelReportService/CreateTemplate", new { tempName = name, tempDesc = "mine" })["success"]);

            // The template is found among the "custom" results filtered by its description, and
            // must be the only one whose path ends with the new name.
            JToken template = program.Post("api/ReportTemplateService/GetTemplateListKeys", new { filter = "mine" })["custom"]["results"]
                .Single(t => ((string)t["filePath"]).EndsWith(name + ".ahrqtemp"));
            Assert.Equal("Provider", (string)template["fileInfo"]["reportType"]);
            string file = (string)template["filePath"];
            // the chosen quarters are kept as chosen, not as "all quarters"
            JToken chosen = JObject.Parse(File.ReadAllText(file.Replace('\\', '/')))["apiServices"]
                .Single(c => ((string)c["apiurl"]).EndsWith("/SetSelectedQuarters"));
            Assert.True(JToken.DeepEquals(quarters["Years"], chosen["apiparam"]["Years"]), chosen.ToString());
            Assert.True((bool)program.Post("api/ReportTemplateService/RunByTemplate", new { filePath = file })["isSuccess"]);
            Assert.True((bool)program.Post("api/ReportTemplateService/DeleteTemplate", new { filePath = file })["isSuccess"]);
            Assert.False(File.Exists(file.Replace('\\', '/')));

            // a template whose calls fail does not report success
            string bad = Path.Combine(program.Home, "bad.ahrqtemp");
            // The template holds one call to a service that does not exist, so RunByTemplate must
            // answer isSuccess false.
            File.WriteAllText(bad, "{\"tempType\":\"custom\",\"apiServices\":[{\"apiurl\":\"api/NoSuchService/Run\"}]}");
            Assert.False((bool)program.Post("api/ReportTemplateService/RunByTemplate", new { filePath = bad })["isSuccess"]);
        }

        [Fact]
        public void MyExportsListsSavedEntriesAndDropsDeletedOnes()
        {
            string file = Path.Combine(program.Home, "export_" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".csv");
            File.WriteAllText(file, "a,b\n");
            program.Post("api/MyExportService/GetMyExportList");   // the page lists them first: that makes the folder
            program.Post("api/MyExportService/SaveMyExportList", new { filePath = file, fileDescript = "my export", fileType = "Provider report" });
            JToken entry = program.Post("api/MyExportService/GetMyExportListWithKeys", new { filter = "my export" })["list"].Single(e => (string)e["filePath"] == file);
            // The listed name is the file name without its extension, with the first letter
            // upper-cased. For example, "export_ab12cd.csv" is listed as "Export_ab12cd".
            Assert.Equal(Path.GetFileNameWithoutExtension(file).Substring(0, 1).ToUpper() + Path.GetFileNameWithoutExtension(file).Substring(1), (string)entry["fileName"]);

            // OpenFolder on a path that does not exist answers result false.
            JToken missing = program.Post("api/MyExportService/OpenFolder", new { filePath = file + ".gone" });
            Assert.False((bool)missing["result"]);

            // Deleting removes both the file on disk and its entry in the list.
            program.Post("api/MyExportService/DeleteFromFile", new { filePath = file });
            Assert.False(File.Exists(file));
            Assert.DoesNotContain(program.Post("api/MyExportService/GetMyExportList")["list"], e => (string)e["filePath"] == file);
        }

        [Fact]
        public void AGeneratedScriptIsListedWithOnlyTheChosenReports()
        {
            string title = "gen " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // PDI and the area report are left out. The checks below expect no
            // AreaLevelReportService call and every PDI indicator unselected in the generated
            // script.
            var options = new
            {
                fileTitle = title, fileDescription = "generated", InputFile = "/data/in.csv", MappingFile = "/data/map.qim",
                SelectPSI = true, SelectPDI = false, SelectIQI = true, SelectPQI = true,
                SelectProvider = true, SelectArea = false, SelectRawData = false, SelectPatient = false, SelectedFolder = program.Home
            };
            Assert.True((bool)program.Post("api/GenerateAutomationService/RunGenerate", new { Options = options })["success"]);

            // The title filter must match exactly one script.
            JToken script = program.Post("api/AutomationListService/GetAutoFiles", new { filter = title })["data"].Single();
            Assert.Equal("System Generated", (string)script["createdBy"]);
            Assert.Equal("/data/in.csv", (string)script["inputFile"]);
            JArray calls = (JArray)JObject.Parse(File.ReadAllText(((string)script["filePath"]).Replace('\\', '/')))["apiServices"];
            Assert.DoesNotContain(calls, c => ((string)c["apiurl"]).Contains("AreaLevelReportService"));
            // The indicator list comes from the parameters of the SetSelectedIndicators call.
            JToken indicators = calls.Single(c => (string)c["apiurl"] == "api/ProviderLevelReportService/SetSelectedIndicators")["apiparam"]["Indicators"];
            Assert.All(indicators.Where(i => (string)i["module"] == "PDI"), i => Assert.False((bool)i["isSelected"]));
        }

        [Fact]
        public void TheReplayRunsVoidCallsAndWaitsForBackgroundJobs()
        {
            // The first call takes the home path as its _path parameter, and the next two start
            // background jobs. The log must show progress reaching 100% and the success line, so
            // the replay waited for the jobs.
            string output = RunAutomation(
                "{\"apiurl\":\"api/SettingsService/SaveLatestSavedFile\",\"apiparam\":{\"_path\":\"" + program.Home + "\"}}," +
                "{\"apiurl\":\"api/ProviderLevelReportService/StartGeneration\"}," +
                "{\"apiurl\":\"api/GenerateIndicatorsService/StartGeneration\"}");
            Assert.Contains("( 100% )", output);
            Assert.Contains("Automation Process completed successfully.", output);
        }

        [Fact]
        public void TheReplayStopsWhenABackgroundJobReportsAnError()
        {
            // The export gets an empty fileName and is expected to fail. The KeepAlive call after
            // it must never show in the log, so the replay stopped at the error.
            string output = RunAutomation(
                "{\"apiurl\":\"api/PatientLevelReportService/ExportAllPatientReports\",\"apiparam\":{\"fileName\":\"\"}}," +
                "{\"apiurl\":\"api/KeepAliveService/KeepAlive\"}");
            Assert.Contains("Unexpected Error of API call (/api/PatientLevelReportService/ExportAllPatientReports)", output);
            Assert.DoesNotContain("KeepAlive", output);
            Assert.Contains("Automation Process Failed.", output);
        }

        [Fact]
        public void TheWindowRunsAProviderReportBatchFromItsArgumentsAndCloses()
        {
            string report = Path.Combine(program.Home, "batch_provider.csv");
            // The -PROVIDERREPORT argument names the report file. The test expects "Source data"
            // in what the window wrote there.
            RunBatch($"-PROVIDERREPORT \"{report}\"", Path.Combine(program.Home, "batch.log"));
            Assert.Contains("Source data", File.ReadAllText(report));
        }

        [Fact]
        public void TheWindowExportsTheDischargesWithTheirExpectedRatesFromItsArguments()
        {
            // The shared discharges are loaded first, so the export has rows.
            LoadedData.Load(program);
            using (SqlConnection c = StandIn.Open(program.Database))
            {
                // the first discharge also has a row for an indicator that has no expected-rate columns
                StandIn.Execute(c, "DELETE discharge_expected; INSERT INTO discharge_expected (row_number, indicator_id, wtd_num, rate, weight) " +
                    "SELECT MIN(row_number), (SELECT MIN(id) FROM indicators WHERE risk_adjust_discharge = 'N'), 1, 0.5, 1 FROM discharge_main; " +
                    "INSERT INTO discharge_expected (row_number, indicator_id, wtd_num, rate, weight) SELECT row_number, (SELECT MIN(id) FROM indicators WHERE is_visible = 'Y' AND risk_adjust_discharge = 'Y'), 1, 0.25, 1 FROM discharge_main");
            }
            // Every discharge has a risk-adjusted row with wtd_num 1, rate 0.25 and weight 1. The
            // 0.5 row of the first discharge must not change the columns.
            string file = Path.Combine(program.Home, "batch_export.csv");
            // The -EXPORT argument gives the list "data,exp" and the output file.
            RunBatch($"-EXPORT data,exp \"{file}\"", Path.Combine(program.Home, "batch_export.log"));
            string[] lines = File.ReadAllLines(file);
            // One header line plus one line per loaded discharge, each carrying the 1, 0.25, 1
            // values of the risk-adjusted row.
            Assert.Equal(LoadedData.Rows + 1, lines.Length);
            Assert.All(lines.Skip(1), line => Assert.Contains(",1,0.25,1,", line));
        }

        /// <summary>
        /// Starts the window with batch arguments, lets the page ask for the start and waits until
        /// the window closes itself.
        /// </summary>
        private void RunBatch(string arguments, string log)
        {
            using (Process process = ProgramFixture.Start(program.Home, arguments, log))
            {
                // The port is read through the fixture from the started process and its log.
                int port = ProgramFixture.WaitForPort(process, log);
                // the page asks for the start once the window (and its session log) is up
                for (int i = 0; i < 100 && PostTo(port, "api/SessionLogService/GetLoggerHtml?strIndex=0").Contains("Ooops"); i++)
                    Thread.Sleep(100);
                // After loadPage succeeds, checkToRunCommandLine is what makes the window run its
                // arguments. It must then close by itself within 60 s.
                string landing = PostTo(port, "api/LandingService/loadPage");
                Assert.True(landing.Contains("\"result\":true"), landing);
                PostTo(port, "api/SettingsService/checkToRunCommandLine");
                Assert.True(process.WaitForExit(60000), "the window stayed open");
            }
        }

        private string RunAutomation(string calls)
        {
            string script = Path.Combine(program.Home, "replay.qualanix");
            // The calls are wrapped in an apiServices array, the same shape the template files
            // hold.
            File.WriteAllText(script, "{\"apiServices\":[" + calls + "]}");
            string log = Path.Combine(program.Home, "replay.log");
            // The -automationfile run is given two minutes. The log is read only after the process
            // has exited.
            using (Process process = ProgramFixture.Start(program.Home, $"-automationfile \"{script}\"", log))
            {
                Assert.True(process.WaitForExit(120000), "automation did not end");
            }
            return File.ReadAllText(log);
        }

        private static string PostTo(int port, string api)
        {
            // The body is an empty object. The answer is serialized without indentation, so text
            // checks such as "\"result\":true" match.
            return ProgramFixture.Post(port, api, new { }).ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
