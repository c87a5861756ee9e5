/*
 * Checks the program's entry points: the HTTP API and its router, reached by posts to the running
 * program, and automation mode, run as a separate process that is handed a script file. The router
 * tests cover service and method names in any case, the error texts for unknown services and
 * methods, and the not-found page. RunAutomation waits up to two minutes, asserts the exit code
 * and returns the log the process wrote.
 */
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// The program's start: the API server and its router, and automation mode.
    /// </summary>
    [Collection("Program")]
    public class MainProgramTests
    {
        private readonly ProgramFixture program;

        public MainProgramTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void TheServerAnswersTheApiAndServesTheUi()
        {
            Assert.Equal("ok", (string)program.Post("api/KeepAliveService/KeepAlive"));
            Assert.Contains(program.Post("api/DocumentationService/GetServices"), s => s.ToString().Contains("LandingService"));
            Assert.Contains("<main", (string)program.Post("ui/index.html"));
        }

        [Fact]
        public void TheRouterFindsServicesInAnyCaseAndReportsUnknownOnes()
        {
            // Service and method names are matched without regard to case.
            Assert.Equal("ok", (string)program.Post("api/keepaliveservice/KEEPALIVE"));
            Assert.Contains("Service not found", (string)program.Post("api/NoSuchService/KeepAlive"));
            Assert.Contains("API not found", (string)program.Post("api/KeepAliveService/NoSuchApi"));
            // The address comes back HTML-encoded: the ampersand becomes &amp; and the angle
            // brackets stay percent-encoded.
            Assert.Contains("URL : /nosuch?a=1&amp;b=%3Cb%3E<br>", (string)program.Post("nosuch?a=1&b=<b>"));   // the page shows the address as text
        }

        [Fact]
        public void QueryParametersAndTheJsonBodyReachTheApi()
        {
            // strIndex travels in the query string; a start at index 20 returns a non-empty tail
            // that is shorter than the whole log from index 0.
            string whole = program.Post("api/SessionLogService/GetLoggerHtml?strIndex=0").ToString();
            string tail = program.Post("api/SessionLogService/GetLoggerHtml?strIndex=20").ToString();
            Assert.NotEmpty(tail);
            Assert.True(whole.Length > tail.Length);
            string file = Path.Combine(program.Home, "session.rtf");
            program.Post("api/SessionLogService/SaveSessionLog", new { FileFullName = file });
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void AnAutomationScriptRunsFromTheCommandLine()
        {
            string script = Path.Combine(program.Home, "two.qualanix");
            // The script is JSON: a list of apiServices, each with an apiurl and an apiparam that
            // may be null or an object.
            File.WriteAllText(script, "{\"apiServices\":[{\"apiurl\":\"api/KeepAliveService/KeepAlive\",\"apiparam\":null},{\"apiurl\":\"api/DocumentationService/GetServices\",\"apiparam\":{}}]}");
            Assert.Contains("Automation Process completed successfully.", RunAutomation(script, 0));

            // A script whose one call names an unknown service makes the run fail with exit code
            // 1.
            File.WriteAllText(script, "{\"apiServices\":[{\"apiurl\":\"api/NoSuchService/Run\",\"apiparam\":null}]}");
            string output = RunAutomation(script, 1);
            Assert.Contains("Service not found", output);
            Assert.Contains("Automation Process Failed.", output);
        }

        private string RunAutomation(string script, int exitCode)
        {
            string log = Path.Combine(program.Home, "automation.log");
            using (Process process = ProgramFixture.Start(program.Home, $"-automationfile \"{script}\"", log))
            {
                // 120000 ms is two minutes; after that the assertion fails instead of leaving the
                // test hanging on the process.
                Assert.True(process.WaitForExit(120000), "automation did not end");
                Assert.Equal(exitCode, process.ExitCode);
            }
            return File.ReadAllText(log);
        }
    }
}
