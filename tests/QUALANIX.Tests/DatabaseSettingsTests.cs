/*
 * Drives the running program over HTTP through the shared ProgramFixture. Tests post to the
 * landing page and options services and compare the JSON answers with what the database (read via
 * StandIn) or the user.config under the fixture's home directory holds. Every test in the
 * "Program" collection uses the same fixture and database. Tests that change shared state put it
 * back: the last database setting posted is the valid one, and the database version is restored in
 * a finally block.
 */
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using QUALANIX.WinQI.Common;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// Database settings and creation, and the landing page that checks them.
    /// </summary>
    [Collection("Program")]
    public class DatabaseSettingsTests
    {
        /// <summary>
        /// xUnit injects one fixture instance that all test classes of the "Program" collection
        /// share.
        /// </summary>
        private readonly ProgramFixture program;

        public DatabaseSettingsTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void TheLandingPageReportsTheCreatedDatabaseReady()
        {
            Assert.True((bool)program.Post("api/LandingService/loadPage")["result"]);
            Assert.True((bool)program.Post("api/LandingService/ReLoadPage")["result"]);
            // The fixture's database already exists, so the program does not report a first run.
            Assert.False((bool)program.Post("api/LandingService/checkFirstRun")["resultData"]["FirstRun"]);
        }

        [Fact]
        public void TheSavedLoginIsShownAndStoredEncrypted()
        {
            JToken database = program.Post("api/ProgramOptionService/GetProgramOptions")["Database"];
            // DatabaseOptions builds the same options the fixture uses to reach its database; its
            // dbUsername is the login the options page should show.
            string user = (string)ProgramFixture.DatabaseOptions(program.Database)["dbUsername"];
            Assert.Equal(program.Database, (string)database["database"]);
            Assert.Equal(user, (string)database["username"]);

            // The program saves its settings under the fixture's home directory, in
            // .config/QUALANIX/WinQI/user.config; loading that file here shows how the login is
            // stored.
            ConfigFile.Initialize(Path.Combine(program.Home, ".config", "QUALANIX", "WinQI", "user.config"));
            Assert.NotEqual(user, ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME"));
            Assert.Equal(user, SymmetricEncryptionHelper.DecryptASCIIString(ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME")));
        }

        [Fact]
        public void AWrongPasswordFailsTheTestAndTheRightOneConnectsAgain()
        {
            // The valid options are posted last, so the setting saved afterwards still connects
            // for the tests that follow.
            JToken wrong = program.Post("api/ProgramOptionService/TestAndSaveDBSetting", new { Options = ProgramFixture.DatabaseOptions(program.Database, "wrong") });
            Assert.False((bool)wrong["isValid"]);

            JToken right = program.Post("api/ProgramOptionService/TestAndSaveDBSetting", new { Options = ProgramFixture.DatabaseOptions(program.Database) });
            Assert.True((bool)right["isValid"]);
        }

        [Fact]
        public void PerformanceOptionsAreSavedInTheDatabase()
        {
            program.Post("api/ProgramOptionService/GetProgramOptions");
            // The options are sent as strings. 40000 for flagQryTimeout must arrive as int_val
            // 40000 on the 'Flag Query Timeout' row and come back as "40000" in editFlagQuery.
            program.Post("api/ProgramOptionService/SavePerformanceOptions", new { Options = new { flagQryTimeout = "40000", shortQryTimeout = "61", longQryTimeout = "601", maxRowsCheck = "1001" } });

            using (var cn = StandIn.Open(program.Database))
                Assert.Equal(40000, (int)StandIn.Scalar(cn, "SELECT int_val FROM qi_options WHERE name = 'Flag Query Timeout'"));
            Assert.Equal("40000", (string)program.Post("api/ProgramOptionService/GetProgramOptions")["QueryPerformance"]["editFlagQuery"]);
        }

        /// <summary>
        /// A fresh start checks the database version: automation mode stops before its script when
        /// the version is not the program's.
        /// </summary>
        [Fact]
        public void AStartStopsAtADatabaseOfAnotherVersion()
        {
            string script = Path.Combine(program.Home, "keepalive.qualanix");
            // An automation file with a single KeepAlive call; the started program must stop
            // before it runs.
            File.WriteAllText(script, "{\"apiServices\":[{\"apiurl\":\"api/KeepAliveService/KeepAlive\",\"apiparam\":null}]}");
            using (var cn = StandIn.Open(program.Database))
                StandIn.Execute(cn, "UPDATE qi_options SET string_val = '2017.0.1' WHERE name = 'DB Version'");
            string output;
            try
            {
                string log = Path.Combine(program.Home, "version.log");
                // A second program process starts with the fixture's home directory and writes its
                // log to version.log; it has two minutes to exit.
                using (Process process = ProgramFixture.Start(program.Home, $"-automationfile \"{script}\"", log))
                    Assert.True(process.WaitForExit(120000));
                output = File.ReadAllText(log);
            }
            finally
            {
                // The version is restored even when the run fails, because the other tests share
                // this database.
                using (var cn = StandIn.Open(program.Database))
                    StandIn.Execute(cn, "UPDATE qi_options SET string_val = '2018.0.1' WHERE name = 'DB Version'");
            }
            Assert.Contains("not compatible with the application", output);
            Assert.Contains("Failed to initialize", output);
        }
    }
}
