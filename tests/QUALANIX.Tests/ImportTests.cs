/*
 * Drives the import wizard's services through HTTP posts to the shared running program and checks
 * the JSON each step returns, from choosing the input file through mapping, the data check and the
 * crosswalk. Most tests call Prepare first. It saves a PATAGE-to-Age shortcut before the file is
 * prepared, so the auto-match can use it when it reads the headings. Target then reads back the
 * mapping's target column for a single heading. The test classes share one program through the
 * Program collection, so each test selects its own input file before it reads any later step.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// The import wizard's steps before the data load: input file, file options, readability,
    /// mapping (auto-match, shortcuts, mapping files, quick check), data errors and crosswalk.
    /// </summary>
    [Collection("Program")]
    public class ImportTests
    {
        /// <summary>
        /// The one program instance that xUnit hands to every class in the Program collection, so
        /// these tests see state left by other tests.
        /// </summary>
        private readonly ProgramFixture program;

        public ImportTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// bad.csv / bad.xlsx: PATAGE (a heading known only through a saved shortcut), an age of 250,
        /// race 4 once, and a NOTE column nothing maps.
        /// </summary>
        private string Prepare(string name, string table = "")
        {
            // Posted before the file is prepared, as a list of Item1/Item2 pairs (input heading,
            // then target), so that PATAGE is already known when the mapping is auto-matched.
            program.Post("api/MapShortCutService/SaveAutoMatchData", new { automatchdata = new[] { new { Item1 = "PATAGE", Item2 = "Age" } } });
            string file = LoadedData.DataFile("import/" + name);
            // The table argument names the worksheet for an Excel file and stays empty for a CSV
            // file.
            LoadedData.Prepare(program, file, table);
            return file;
        }

        private JToken Target(string heading)
        {
            // Single throws unless the mapping lists the heading exactly once, so a missing or
            // repeated heading fails the test; an unmapped heading yields a JSON null token rather
            // than no token.
            return program.Post("api/MappingService/GetMapping")["InputVars"].Single(v => (string)v["column_heading"] == heading)["target_column"];
        }

        [Fact]
        public void ChoosingTheInputFileChecksItsNameAndType()
        {
            // An empty name is refused with InternalStatus false but no error text, unlike the
            // nonexistent path and the wrong type that follow.
            JToken none = program.Post("api/SelectInputFileService/SelectFile", new { selectFile = "" });
            Assert.False((bool)none["InternalStatus"]);
            Assert.Equal("", (string)none["ErrorMessage"]);
            Assert.Contains("not exisit", (string)program.Post("api/SelectInputFileService/SelectFile", new { selectFile = "/nowhere/x.csv" })["ErrorMessage"]);
            // The file is created so that it exists, which makes the refusal come from the type
            // check and not from the existence check.
            string wrongType = Path.Combine(program.Home, "data.doc");
            File.WriteAllText(wrongType, "x");
            Assert.Contains("valid file of type", (string)program.Post("api/SelectInputFileService/SelectFile", new { selectFile = wrongType })["ErrorMessage"]);

            string file = LoadedData.DataFile("import/bad.csv");
            Assert.True((bool)program.Post("api/SelectInputFileService/SelectFile", new { selectFile = file })["InternalStatus"]);
            // After a valid selection, loadPage returns the chosen file, and the browse button
            // starts in that file's folder.
            Assert.Equal(file, (string)program.Post("api/SelectInputFileService/loadPage")["InputFile"]);
            Assert.Equal(Path.GetDirectoryName(file), (string)program.Post("api/SelectInputFileService/BrowserBtn_Click")["InitialDirectory"]);
        }

        [Fact]
        public void AnExcelFileIsReadThroughItsWorksheet()
        {
            program.Post("api/SelectInputFileService/SelectFile", new { selectFile = LoadedData.DataFile("import/bad.xlsx") });
            JToken options = program.Post("api/SelectFileOptionsService/GetDefaultOptions");
            // The default options list the workbook's worksheets, and this workbook has just the
            // one.
            Assert.Equal(new[] { "Discharges$" }, options["SelectedFileTables"].ToObject<string[]>());

            Prepare("bad.xlsx", "Discharges$");
            JToken stats = program.Post("api/ImportReadabilityService/GetReadabilityValidationStats");
            Assert.Equal("11", (string)stats["FirstRow"]);
            Assert.Equal(6, (int)program.Post("api/ImportReadabilityService/GetStatusReadabilityValidation")["RowsProcessed"]);
            Assert.Equal("Key", (string)Target("KEY"));
            // Column names are compared after Trim, so padding around "Age" does not matter.
            Assert.Contains(program.Post("api/DataCheckService/GetReport"), w => ((string)w["column_name"]).Trim() == "Age");
        }

        [Fact]
        public void HeadingsAreAutoMatchedWithTheSavedShortcutsAndChecked()
        {
            Prepare("bad.csv");
            Assert.Equal("Key", (string)Target("KEY"));
            Assert.Equal("Age", (string)Target("PATAGE"));
            // NOTE is matched by nothing, so its target is an explicit null.
            Assert.Equal(JTokenType.Null, Target("NOTE").Type);
            JToken pairs = program.Post("api/MapShortCutService/GetAutoMatchData")["Item2"];
            Assert.Contains(pairs, p => (string)p["Item1"] == "PATAGE" && (string)p["Item2"] == "Age");

            JToken age = program.Post("api/MappingCheckService/GetMappingCheckVars").Single(v => (string)v["qi_variable"] == "Age");
            Assert.Equal("PATAGE", (string)age["input_variable"]);
            string saved = Path.Combine(program.Home, "quickcheck.csv");
            // With a full path the save reports ResultCode 1 and writes the quick check as quoted
            // CSV fields.
            Assert.Equal(1, (int)program.Post("api/MappingCheckService/SaveMappingCheckAllVars", new { FileFullName = saved })["ResultCode"]);
            Assert.Contains("\"Age\",N,\"discharge_main\",3,\"PATAGE\"", File.ReadAllText(saved));
            // A bare file name with no folder makes the save fail with ResultCode 0.
            Assert.Equal(0, (int)program.Post("api/MappingCheckService/SaveMappingCheckAllVars", new { FileFullName = "quickcheck.csv" })["ResultCode"]);   // an error
        }

        [Fact]
        public void ARowWithTooManyValuesIsAWarningAndNotAnError()
        {
            string file = Path.Combine(program.Home, "wide.csv");
            // The second row carries 1 + 205 = 206 values under two headings, which is past the
            // 200-column limit that the message names.
            File.WriteAllText(file, "KEY,AGE\n1,40\n2," + string.Join(",", Enumerable.Range(1, 205)) + "\n");
            program.Post("api/SelectInputFileService/SelectFile", new { selectFile = file });
            program.Post("api/SelectFileOptionsService/GetDefaultOptions");
            program.Post("api/SelectFileOptionsService/SaveOptions");
            program.Post("api/ImportReadabilityService/PerformReadabilityValidation");
            // Validation runs in the background, so the status is polled until PercentProcessed
            // reaches 100.
            JToken status = LoadedData.Poll(() => program.Post("api/ImportReadabilityService/GetStatusReadabilityValidation"), s => (int)s["PercentProcessed"] >= 100);
            // ResultCode 2 together with isError false is how a warning is reported: the import
            // may go on.
            Assert.Equal(2, (int)status["ResultCode"]);
            Assert.Contains("more than 200 columns", (string)status["Message"]);
            Assert.False((bool)status["isError"]);
        }

        [Fact]
        public void AMappingFileSavedIsUsedForTheNextImport()
        {
            LoadedData.Load(program);   // a mapping is saved after a load, from the wizard's last page
            string file = Prepare("bad.csv");
            Assert.True((bool)program.Post("api/ExportFuncServices/GetExportMappingOptions")["options"]["ByName"]["enabled"]);   // the file has headings
            // Column 1 (KEY) and column 3 (PATAGE) are given targets here, and column 3 replaces
            // the Age chosen by the shortcut.
            program.Post("api/MappingService/SetMapping", new { InputVars = new[] { new { column_number = 1, target_column = "Key" }, new { column_number = 3, target_column = "Age in Days" } } });
            string map = Path.Combine(program.Home, "mine.qim");
            // Saved by heading name only, so the next import matches the columns by name and not
            // by position.
            Assert.True((bool)program.Post("api/ExportFuncServices/ExportMap", new { Options = new { ByPosition = false, ByName = true, FileFullName = map } })["success"]);
            Assert.Contains("Saved QI Mapping", (string)program.Post("api/ExportFuncServices/GetSaveMapStatus")["message"]);

            // The input CSV is refused as a mapping file because it does not end in .qim.
            Assert.Equal("File not a .qim file.", (string)program.Post("api/SelectFileOptionsService/SelectMappingFile", new { selectFile = file })["Message"]);
            Assert.Equal(1, (int)program.Post("api/SelectFileOptionsService/SelectMappingFile", new { selectFile = map })["ResultCode"]);
            program.Post("api/SelectFileOptionsService/SaveOptions");
            program.Post("api/ImportReadabilityService/PerformReadabilityValidation");
            LoadedData.Poll(() => program.Post("api/ImportReadabilityService/GetStatusReadabilityValidation"), s => (int)s["PercentProcessed"] >= 100);
            // After the reimport, PATAGE takes its target from the mapping file and not from the
            // saved shortcut; HOSPID is not in that file, so it stays unmapped.
            Assert.Equal("Age in Days", (string)Target("PATAGE"));
            Assert.Equal(JTokenType.Null, Target("HOSPID").Type);
        }

        [Fact]
        public void TheDataCheckReportsABadValueAndTheCrosswalkRemapsValues()
        {
            Prepare("bad.csv");
            // The age of 250 in the test data is the single record past the 124 limit.
            JToken age = program.Post("api/DataCheckService/GetReport").Single(w => ((string)w["column_name"]).Trim() == "Age");
            Assert.Equal(1, (int)age["records_affected"]);
            Assert.Equal("Value greater than 124.", (string)age["message"]);
            string report = Path.Combine(program.Home, "errors.txt");
            program.Post("api/ExportFuncServices/SaveDataErrorsReport", new { fullExportFilePath = report });
            Assert.Contains("Value greater than 124.", File.ReadAllText(report));

            JToken vars = program.Post("api/CrossWalkService/GetCrossWalkVars")["message"];
            JToken race4 = vars.Single(v => (string)v["qiName"] == "Race")["inputValues"].Single(v => (string)v["value"] == "4");
            Assert.Equal(4, (int)race4["qiMapping"]);
            // The edit is made in the JSON tree that was read, and the whole list is then posted
            // back.
            race4["qiMapping"] = 6;
            Assert.True((bool)program.Post("api/CrossWalkService/SaveCrossWalkVars", new { crosswalkData = vars })["success"]);
            // A fresh read shows that the value 4 now maps to 6, which proves the save was stored.
            JToken again = program.Post("api/CrossWalkService/GetCrossWalkVars")["message"].Single(v => (string)v["qiName"] == "Race");
            Assert.Equal(6, (int)again["inputValues"].Single(v => (string)v["value"] == "4")["qiMapping"]);
        }
    }
}
