// Test helper: loads Data/discharges.csv into a fixture's database the way the web page's import wizard
// does (choose the file, its options, readability check, auto-matched mapping, crosswalk, data load),
// once per fixture. Tests of indicators and reports call Load(program) first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace QUALANIX.Tests
{
    public static class LoadedData
    {
        private static readonly HashSet<string> loaded = new HashSet<string>();

        /// <summary>
        /// The rows of Data/discharges.csv (its heading line not counted).
        /// </summary>
        public const int Rows = 12;

        /// <summary>
        /// The full path of a file under tests/QUALANIX.Tests/Data.
        /// </summary>
        public static string DataFile(string name, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "Data", name);
        }

        /// <summary>
        /// Loads Data/discharges.csv into the program's database unless this fixture's database has it.
        /// </summary>
        public static void Load(ProgramFixture program)
        {
            lock (loaded)
            {
                if (loaded.Contains(program.Database))
                    return;
                JToken status = Import(program, DataFile("discharges.csv"));
                if ((string)status["Status"] != "Finished" || (int)status["TotalRowsLoaded"] != Rows)
                    throw new Exception("The data load failed: " + status);
                loaded.Add(program.Database);
            }
        }

        /// <summary>
        /// Tells Load that this fixture's discharge data was replaced (a test loaded another file).
        /// </summary>
        public static void Forget(ProgramFixture program)
        {
            lock (loaded)
                loaded.Remove(program.Database);
        }

        /// <summary>
        /// Walks a CSV or Excel file through the import wizard's calls with the auto-matched mapping
        /// (table: the worksheet, for Excel) and returns the data load's last status.
        /// </summary>
        public static JToken Import(ProgramFixture program, string file, string table = "")
        {
            Prepare(program, file, table);
            program.Post("api/DataLoaderService/StartDataLoad");
            return Poll(() => program.Post("api/DataLoaderService/GetStatus"), s => (int)s["ProgressPct"] >= 100 || (bool)s["hasError"]);
        }

        /// <summary>
        /// The wizard's steps before the data load: file, options, readability, mapping, crosswalk.
        /// </summary>
        public static void Prepare(ProgramFixture program, string file, string table = "")
        {
            program.Post("api/LandingService/loadPage");
            JToken selected = program.Post("api/SelectInputFileService/SelectFile", new { selectFile = file });
            if (!(bool)selected["InternalStatus"])
                throw new Exception("SelectFile: " + selected);
            program.Post("api/SelectFileOptionsService/GetDefaultOptions");
            program.Post("api/SelectFileOptionsService/SetOptions", new
            {
                options = new
                {
                    FirstRowContainsNames = true, ValuesAreEnclosedInQuotes = false, UseBuildInAPRDEG = false, LoadAPRDRGFromFile = true,
                    UnknownFormatOption = true, UseMappingFile = false, SkipMappingScreens = false, SelectedFileTable = table
                }
            });
            program.Post("api/SelectFileOptionsService/SaveOptions");
            program.Post("api/ImportReadabilityService/PerformReadabilityValidation");
            Poll(() => program.Post("api/ImportReadabilityService/GetStatusReadabilityValidation"), s => (int)s["PercentProcessed"] >= 100 || (bool)s["isError"]);
            JToken mapping = program.Post("api/MappingService/GetMapping");
            program.Post("api/MappingService/SetMapping", new { InputVars = mapping["InputVars"] });
            program.Post("api/PrepareCrossWalkService/StartPrepare");
            JToken prepared = Poll(() => program.Post("api/PrepareCrossWalkService/GetStatus"), s => s["error"] != null || (int)s["percentage"] >= 100);
            if (prepared["error"] != null)
                throw new Exception("PrepareCrossWalk: " + prepared);
            JToken crosswalk = program.Post("api/CrossWalkService/GetCrossWalkVars");
            program.Post("api/CrossWalkService/SaveCrossWalkVars", new { crosswalkData = crosswalk["message"] });
        }

        /// <summary>
        /// Calls status every 200 ms until done says so (at most a minute) and returns the last reply.
        /// </summary>
        public static JToken Poll(Func<JToken> status, Func<JToken, bool> done)
        {
            JToken last = null;
            for (int i = 0; i < 300; i++)
            {
                last = status();
                if (last is JObject && done(last))
                    return last;
                Thread.Sleep(200);
            }
            throw new TimeoutException("No end: " + last);
        }
    }
}
