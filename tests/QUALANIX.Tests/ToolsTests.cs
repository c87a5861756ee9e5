/*
 * Drives the program's tool services through the shared running instance from ProgramFixture.
 * These are the SAS generator (run once by a separate automation-file process and once by direct
 * API calls), the documentation and help lookups, the advanced log, saved settings, the update
 * check and download, the file browser, and test-harness result saving. Each test writes into its
 * own folder under the fixture's home, made by NewFolder, so tests sharing that instance do not
 * touch each other's files. Tests that change shared state either read it back at once or, for the
 * harness unit file, restore it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// The tool jobs: SAS program generator, API documentation, help, settings and update, file
    /// browser and the test harness, each through its API service.
    /// </summary>
    [Collection("Program")]
    public class ToolsTests
    {
        private readonly ProgramFixture program;

        public ToolsTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// A six-character hex suffix keeps folders apart across tests and reruns on the same home,
        /// e.g. sas_3f9a1c.
        /// </summary>
        private string NewFolder(string name)
        {
            string folder = Path.Combine(program.Home, name + "_" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AScriptGeneratesTheSasProgramsWithTheSettingsItGives()
        {
            // a new run that generates at once, without reading the settings first
            string target = NewFolder("sas_script");
            string script = Path.Combine(target, "sas.qualanix");
            // The script is JSON: an apiServices array of apiurl and apiparam pairs, the same
            // shape SaveAdvancedLog writes in the test below. It calls loadPage and then
            // GenerateFiles.
            File.WriteAllText(script, JsonConvert.SerializeObject(new { apiServices = new object[] {
                new { apiurl = "api/LandingService/loadPage", apiparam = new { } },
                new { apiurl = "api/SASGeneratorService/GenerateFiles", apiparam = new { config = new { iqi = "True", pdi = "false", inputFile = Path.Combine(target, "discharges.csv"), targetLocation = target, year = "2017", popOption = "0" } } } } }));
            // A second qualanix.exe starts with the fixture's home and -automationfile, and it
            // must exit by itself within 120 s. Disposing the Process object does not kill the
            // process.
            using (Process process = ProgramFixture.Start(program.Home, $"-automationfile \"{script}\"", Path.Combine(target, "run.log")))
                Assert.True(process.WaitForExit(120000), "automation did not end");
            // The input file is never created; only the year written into the control file is
            // checked.
            Assert.Contains("%LET YEAR = 2017;", File.ReadAllText(Path.Combine(target, "IQI", "CONTROL_IQI.sas")));
        }

        [Fact]
        public void TheSasGeneratorFillsTheTemplatesOfTheChosenModulesAndSavesTheConfig()
        {
            program.Post("api/LandingService/loadPage", new { });   // as the page does: reads the configured folders
            program.Post("api/SASGeneratorService/GetSASConfig");    // the page shows the settings it then changes
            string target = NewFolder("sas");
            string input = Path.Combine(target, "discharges.2016.csv");
            // The module flags are sent as strings, "True" for IQI and "false" for PDI; the folder
            // list and the saved selectedModules below show that only IQI was taken.
            JToken generated = program.Post("api/SASGeneratorService/GenerateFiles",
                new { config = new { iqi = "True", pdi = "false", inputFile = input, targetLocation = target, year = "2016", popOption = "0" } });

            Assert.True((bool)generated["success"], generated.ToString());
            // GetFolderList answers with lowercase iqi, while the control file is read from the
            // IQI folder.
            Assert.Equal(new[] { "iqi" }, program.Post("api/SASGeneratorService/GetFolderList", new { targetFolder = target }).Values<string>());
            string control = File.ReadAllText(Path.Combine(target, "IQI", "CONTROL_IQI.sas"));
            Assert.Contains("%LET YEAR = 2016;", control);
            Assert.Contains("%LET PATHNAME = " + target + ";", control);       // trailing separator stripped
            Assert.Contains("\\discharges.2016;", control);                      // only the last extension goes
            // The population program sits at the target root, beside the module folder, not inside
            // it.
            Assert.Contains("&PATHNAME.\\pop95t15.txt", File.ReadAllText(Path.Combine(target, "POPULATION.sas")));

            // The config saved by GenerateFiles is found on page 1 by its targetLocation, which
            // starts with this test's unique folder.
            JToken saved = program.Post("api/SASGeneratorService/GetSASConfigFiles", new { page = 1 })["myItems"]
                .First(i => ((string)i["fileInfo"]["targetLocation"]).StartsWith(target));
            Assert.Equal(new[] { "IQI" }, saved["fileInfo"]["selectedModules"].Values<string>());
            // Loading the saved file makes GetSASConfig report its year, 2016. A path to a file
            // that was never written gives success false.
            Assert.True((bool)program.Post("api/SASGeneratorService/LoadSASConfig", new { filePath = (string)saved["filePath"] })["success"]);
            Assert.Equal("2016", (string)program.Post("api/SASGeneratorService/GetSASConfig")["config"]["year"]);
            Assert.False((bool)program.Post("api/SASGeneratorService/LoadSASConfig", new { filePath = Path.Combine(target, "none.sasconfig") })["success"]);
        }

        [Fact]
        public void StratifiersComeFromTheFileOfTheReportTypeAndModule()
        {
            // The module is given as psi17 here and as IQI below. The expected labels show
            // Hospital followed by Age In Days, with the second one disabled.
            JToken provider = program.Post("api/SASGeneratorService/GetStratifiers", new { type = "provider", module = "psi17" });
            JToken area = program.Post("api/SASGeneratorService/GetStratifiers", new { type = "area", module = "IQI" });

            Assert.Equal(new[] { "Hospital", "Age In Days" }, provider["result"]["stratifiers"].Select(s => (string)s["label"]));
            Assert.False((bool)provider["result"]["stratifiers"][1]["enable"]);
            Assert.Equal("Area And Sex", (string)area["result"]["stratifiers"][1]["label"]);
            // A request with no module returns success false.
            Assert.False((bool)program.Post("api/SASGeneratorService/GetStratifiers", new { type = "area" })["success"]);
        }

        [Fact]
        public void TheDocumentationAnswersForTheServiceAndApiAsked()
        {
            // Service and API names match regardless of case (helpservice finds HelpService), and
            // an unknown service name gives an empty array.
            Assert.Equal(new[] { "HelpService" }, program.Post("api/DocumentationService/GetService?serviceName=helpservice").Values<string>());
            Assert.Empty(program.Post("api/DocumentationService/GetService?serviceName=NoSuchService"));
            Assert.Equal(new[] { "CheckUpdates" }, program.Post("api/DocumentationService/GetAPI?serviceName=SettingsService&apiName=checkupdates").Values<string>());
            JToken apis = program.Post("api/DocumentationService/GetAPIs?serviceName=SASGeneratorService");
            // SASGeneratorService is expected to document exactly 10 APIs, so adding or removing
            // one changes this count.
            Assert.Equal(10, apis.Count());
            // DocInfo holds HTML text with &nbsp; between words.
            Assert.Contains("Not&nbsp;recorded", (string)apis.First(a => (string)a["MethodName"] == "OpenFolder")["DocInfo"]);
        }

        [Fact]
        public void HelpLooksUpTheAnchorAndSaysTheHelpFileIsMissing()
        {
            // An anchor maps to a page name, e.g. data load to DataLoad.html, and an unknown
            // anchor falls back to Background.html; only the page name in Message is checked.
            JToken help = program.Post("api/HelpService/OpenHelpDoc", new { navAnchor = "data load" });

            Assert.Contains("DataLoad.html", (string)help["Message"]);
            Assert.Contains("Background.html", (string)program.Post("api/HelpService/OpenHelpDoc", new { navAnchor = "no such page" })["Message"]);
        }

        [Fact]
        public void TheAdvancedLogRecordsTheCallsMadeWhileItIsOn()
        {
            string file = Path.Combine(NewFolder("advlog"), "advanced.log");
            // Only calls made while logging is on are expected in the saved file, and
            // GetWorkDirectory is the marker call looked for.
            program.Post("api/SettingsService/SetAdvancedLogStatus", new { isLogging = true });
            program.Post("api/SettingsService/GetWorkDirectory");
            program.Post("api/SettingsService/SetAdvancedLogStatus", new { isLogging = false });

            // The log is saved as JSON in the same apiServices shape as an automation script. An
            // empty path gets a message instead of a file.
            Assert.True((bool)program.Post("api/SettingsService/SaveAdvancedLog", new { path = file })["result"]);
            Assert.Contains(JObject.Parse(File.ReadAllText(file))["apiServices"], s => (string)s["apiurl"] == "api/SettingsService/GetWorkDirectory");
            Assert.Equal("You did not select a path.", (string)program.Post("api/SettingsService/SaveAdvancedLog", new { path = "" })["message"]);
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            program.Post("api/LandingService/loadPage", new { });
            string folder = NewFolder("export");
            // The folder is sent under the key _path, with its leading underscore.
            program.Post("api/SettingsService/SaveLatestSavedFile", new { _path = folder });

            // GetLatestSavedFile answers with a plain string rather than an object, so the result
            // is cast directly.
            Assert.Equal(folder, (string)program.Post("api/SettingsService/GetLatestSavedFile"));
        }

        [Fact]
        public void WithoutNetworkTheUpdateCheckAndDownloadFailSoftly()
        {
            JToken check = program.Post("api/SettingsService/CheckUpdates");
            Assert.False((bool)check["result"]);
            Assert.Contains("Please check your internet connection.", (string)check["message"]);

            // The reply is an array whose first element is the flag.
            Assert.True((bool)program.Post("api/SettingsService/DownloadNewApp", new { filePath = "https://updates.example/QI_64bit_Setup.zip" })[0]);
            // Status is polled every 100 ms up to 100 times (about 10 s) until it reads 100, and
            // the assert after the loop requires 100.
            for (int i = 0; i < 100 && (int)program.Post("api/SettingsService/GetDownloadStatus")[0] != 100; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(100, (int)program.Post("api/SettingsService/GetDownloadStatus")[0]);
            // Unzipping then fails, yet the download folder exists under HOME, which Start set to
            // the fixture's home.
            Assert.False((bool)program.Post("api/SettingsService/UnzipFile")[0]);
            Assert.True(Directory.Exists(Path.Combine(program.Home, "Downloads", "AHRQQI")));   // in the user's home
        }

        [Fact]
        public void TheFileBrowserListsAFolderByNameAndFollowsItsOwnPaths()
        {
            // A subfolder, a plain file and a dot file are set up; the expected listing puts the
            // folder first, then the file, and leaves the dot file out.
            string folder = NewFolder("browse");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
            File.WriteAllText(Path.Combine(folder, ".hidden"), "h");

            JToken list = program.Post("api/BrowserService/OpenFileBrowser", new { selectdir = folder });
            Assert.Equal(Path.GetFileName(folder), (string)list["curDirName"]);
            Assert.Equal(new[] { "sub", "b.txt" }, list["Items"].Select(i => (string)i["ItemName"]));

            // Following the first item's ItemFullPath opens sub, and its parentFullPath leads back
            // to the folder.
            JToken sub = program.Post("api/BrowserService/OpenFileBrowser", new { selectdir = (string)list["Items"][0]["ItemFullPath"] });
            Assert.Equal("sub", (string)sub["curDirName"]);
            Assert.Equal(folder, (string)sub["parentFullPath"]);
            // A missing folder is reported in exceptionError within an ordinary reply.
            Assert.NotNull((string)program.Post("api/BrowserService/OpenFileBrowser", new { selectdir = folder + "/missing" })["exceptionError"]);
        }

        [Fact]
        public void TheTestHarnessSavesEachResultOverItsUnitFile()
        {
            // Only the first listed file's FileSrc is located, under TestFramework in the test
            // output folder. Its text is kept so that finally can write it back whatever happens.
            JToken files = program.Post("api/loadTestFiles/GetFiles");
            string unit = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestFramework", (string)files[0]["FileSrc"]);
            string original = File.ReadAllText(unit);
            try
            {
                // Every listed test gets status 2, which then has to appear as the status in the
                // unit file's JSON.
                var results = files.Select(f => new { name = (string)f["FileName"], status = 2 }).ToArray();
                Assert.True((bool)program.Post("api/loadTestFiles/saveResult", new { lists = results })["isSuccess"]);
                Assert.Equal(2, (int)JObject.Parse(File.ReadAllText(unit))["status"]);
                // Sending each name twice makes saveResult report failure.
                Assert.False((bool)program.Post("api/loadTestFiles/saveResult", new { lists = results.Concat(results) })["isSuccess"]);
            }
            finally
            {
                File.WriteAllText(unit, original);
            }
        }
    }
}
