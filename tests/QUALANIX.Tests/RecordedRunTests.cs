/*
 * Records one user session through the program's API (loading discharges.csv, generating IQI and
 * PSI indicators, then building and exporting a provider report for IQI 1 by hospital) and saves
 * it as a script. It then deletes the report file and every discharge row and runs the script,
 * checking that both come back. The running program and its database come from the shared
 * ProgramFixture, and importing and waiting go through the LoadedData helpers. Recording has to be
 * on before the first call that should be captured and off before saving, and the table is emptied
 * only once the script exists.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// A user's whole run recorded (import of Data/discharges.csv, indicators, provider report and its
    /// export) and replayed from the script list onto emptied discharge data.
    /// </summary>
    [Collection("Program")]
    public class RecordedRunTests
    {
        private const string Provider = "api/ProviderLevelReportService/";
        private readonly ProgramFixture program;

        public RecordedRunTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void ARecordedImportToReportRunReplaysFromTheList()
        {
            // The export goes inside the fixture's home folder, so the fixture's Dispose deletes
            // it along with everything else.
            string report = Path.Combine(program.Home, "recorded provider.csv");
            LoadedData.Forget(program);
            // Recording stays on from here until the matching call turns it off, and the replay is
            // expected to repeat the calls made in between.
            program.Post("api/AutomationListService/SetRecordingStatus", new { isRecording = true });
            // The import must report exactly LoadedData.Rows rows; the same count is checked in
            // the table after the replay.
            Assert.Equal(LoadedData.Rows, (int)LoadedData.Import(program, LoadedData.DataFile("discharges.csv"))["TotalRowsLoaded"]);
            program.Post("api/GenerateIndicatorsService/SetSelectedModule", new { IQIModuleSelected = true, PSIModuleSelected = true, PDIModuleSelected = false, PQIModuleSelected = false });
            program.Post("api/GenerateIndicatorsService/StartGeneration");
            // The first lambda fetches the status and the second decides when the wait ends: when
            // status reads Finished.
            LoadedData.Poll(() => program.Post("api/GenerateIndicatorsService/GetStatus"), s => (string)s["status"] == "Finished");
            // Every listed indicator is sent back, with isSelected true only where module plus
            // number joins to IQI1, e.g. "IQI" + 1 gives "IQI1".
            var chosen = program.Post(Provider + "GetIndicators")["Indicators"].Select(i => new
            {
                module = (string)i["module"], indicatorNumber = (int)i["indicatorNumber"], isSelected = (string)i["module"] + i["indicatorNumber"] == "IQI1"
            }).ToList();
            program.Post(Provider + "SetSelectedIndicators", new { Indicators = chosen, Modules = new[] { "IQI" } });
            program.Post(Provider + "GetQuarters");
            program.Post(Provider + "SelectAllQuarters");
            program.Post(Provider + "SetSelectedStratifiers", new { SelectedStratifiers = new[] { "Hospital ID" } });
            // The current options are read back and only the five listed keys are overwritten by
            // Merge, so every other setting is sent back unchanged.
            var options = (JObject)program.Post(Provider + "GetOptions");
            options.Merge(JObject.FromObject(new { RatesPer = "1", CellSuppression = false, IndicatorsInRows = true, IndicatorsInColumns = false, IncludeIndicatorName = false }));
            program.Post(Provider + "SetOptions", new { Options = options });
            program.Post(Provider + "StartGeneration");
            // The wait ends on the error flag as well as on the Completed message.
            LoadedData.Poll(() => program.Post(Provider + "GetGenerationStatus"), s => (bool)s["error"] || (string)s["message"] == "Completed");
            Assert.True((bool)program.Post(Provider + "ExportReport", new { FileFullName = report })["success"]);
            program.Post("api/AutomationListService/SetRecordingStatus", new { isRecording = false });
            // A random suffix keeps the name unique, so the GetAutoFiles filter finds exactly the
            // one entry that Single requires.
            string name = "run " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True((bool)program.Post("api/AutomationListService/SaveRecordingFile", new { fileName = name, fileDescript = "import to report" })["success"]);
            JToken listed = program.Post("api/AutomationListService/GetAutoFiles", new { filter = name })["data"].Single();
            Assert.Equal("record and play", (string)listed["fileType"]);
            string script = (string)listed["filePath"];

            // With the report and every discharge_main row gone, both can only reappear through
            // the replay.
            File.Delete(report);
            using (SqlConnection c = StandIn.Open(program.Database))
                StandIn.Execute(c, "DELETE discharge_main");
            program.Post("api/AutomationListService/RunAutomationScript", new { filePath = script });
            string log = "";
            // The run log is fetched every 100 ms, up to 600 times (about a minute). Any text
            // containing Automation Process ends the loop, and the assert below then requires the
            // successful wording.
            for (int i = 0; i < 600 && !log.Contains("Automation Process"); i++)
            {
                Thread.Sleep(100);
                log = (string)program.Post("api/AutomationListService/GetAutomationRunLog")["data"];
            }
            Assert.Contains("Automation Process completed successfully.", log);
            using (SqlConnection c = StandIn.Open(program.Database))
            {
                Assert.Equal(LoadedData.Rows, Convert.ToInt32(StandIn.Scalar(c, "SELECT COUNT(*) FROM discharge_main")));
                Assert.Equal(0, Convert.ToInt32(StandIn.Scalar(c, "SELECT COUNT(*) FROM discharge_main WHERE sex = 0")));   // the crosswalk kept the values
            }
            // The exported row for IQI 1 must start with TOTAL,3,10,0.3, where 0.3 is 3 divided by
            // 10, consistent with RatesPer 1 set above.
            Assert.Contains(File.ReadAllLines(report), l => l.StartsWith("IQI,1,TOTAL,3,10,0.3"));
        }
    }
}
