/*
 * Runs the LoadData and LoadPopulation tools under mono as separate processes against a fresh
 * temporary database, then checks what they left with direct queries. Each test instance gets its
 * own database and work folder from the field initializers. The constructor builds the schema from
 * the table and procedure scripts, and Dispose removes both the database and the folder.
 * WriteConfig writes the login file the tools read, RunTool starts a tool and waits for it, and
 * Scalar reads one value back. The ConfigFile collection keeps these tests from running at the
 * same time as other tests in that collection.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using QUALANIX.WinQI.Common;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// The two loader tools run as a user runs them, against a database of the SQL Server stand-in
    /// made from the shipped table and procedure scripts.
    /// </summary>
    [Collection("ConfigFile")]
    public class LoaderJobsTests : IDisposable
    {
        private readonly TempDatabase db = new TempDatabase();
        /// <summary>
        /// The folder name carries a GUID in "N" format (32 hex digits, no dashes), so two test
        /// instances never share a work folder.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "loader_" + Guid.NewGuid().ToString("N"));

        public LoaderJobsTests()
        {
            Directory.CreateDirectory(work);
            // The script folder is found from the compile-time location of this source file rather
            // than the output folder, going two levels up and then into QUALANIX/DB.
            string scripts = Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "..", "QUALANIX", "DB");
            using (SqlConnection cn = db.Open())
            {
                // The table script runs before the procedure script. GO is a batch separator and
                // not T-SQL, so each script is split on lines holding only GO; Multiline makes ^
                // and $ match at every line. Blank pieces around separators are skipped.
                foreach (string file in new[] { "01 Tables.sql", "02 Procedures.sql" })
                    foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(scripts, file)), @"^\s*GO\s*$", RegexOptions.Multiline))
                        if (batch.Trim().Length > 0)
                            StandIn.Execute(cn, batch);
            }
        }

        /// <summary>
        /// CallerFilePath makes the compiler pass the caller's source path, so calling with no
        /// argument returns this file's path.
        /// </summary>
        private static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;

        public void Dispose()
        {
            db.Dispose();
            Directory.Delete(work, true);
        }

        private string WriteConfig()
        {
            // The builder parses the database's connection string, so the server, user and
            // password can be written as separate keys.
            var builder = new SqlConnectionStringBuilder(StandIn.ConnectionString(db.Name));
            string config = Path.Combine(work, "loader.config");
            // The login is written in plain text here. The population test later expects a tool to
            // have replaced the user name with its encrypted form.
            File.WriteAllLines(config, new[] { "IS_SQLSERVER_SERVER=" + builder.DataSource, "IS_SQLSERVER_DATABASE=" + db.Name,
                "IS_SQLSERVER_AUTHENTICATION=1", "IS_SQLSERVER_USERNAME=" + builder.UserID, "IS_SQLSERVER_PASSWORD=" + builder.Password });
            return config;
        }

        /// <summary>
        /// A tool closes its window by itself when the load succeeds; on failure the window stays
        /// open with the log, so the run is stopped and counts as failed.
        /// </summary>
        private static void RunTool(string tool, string input, string config)
        {
            // The tool runs under mono from the test output folder, so it is found by its bare
            // file name. MONO_IOMAP=all lets mono resolve Windows-style paths and file-name case.
            var start = new ProcessStartInfo("mono", $"\"{tool}\" \"{input}\" \"{config}\"") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // The wait is 120000 ms, two minutes. A failed load leaves its window open, so the
                // process is killed before the assert to keep it from lingering.
                bool exited = process.WaitForExit(120000);
                if (!exited)
                    process.Kill();
                Assert.True(exited, tool + " did not finish its load");
            }
        }

        private object Scalar(string sql)
        {
            using (SqlConnection cn = db.Open())
                return StandIn.Scalar(cn, sql);
        }

        [Fact]
        public void CodeListsAreLoadedCleanedAndTheScriptsRun()
        {
            // Each code file starts with this header and then ten "# note" lines. The counts of 2
            // and 1 below show that the notes are not loaded as codes.
            string header = "FMTName,Type,FmtValStart,FmtValEnd,FmtResult,FmtValueDesc,FMTType,FMTEffective,FMTEnd";
            string[] notes = Enumerable.Range(1, 10).Select(i => "# note " + i).ToArray();
            // The first row's start value is lower case with a trailing space. The second row's
            // quoted description contains a comma and must stay one row: IQI expects exactly 2
            // rows.
            File.WriteAllLines(Path.Combine(work, "IQI_codes.csv"), new[] { header }.Concat(notes).Concat(new[] {
                "IQI1DX,C,a001 ,A001,IQI1DX,First code,DX,2017,2018", "IQI1DX,C,A002,A002,IQI1DX,\"Second, quoted\",DX,2017,2018" }));
            File.WriteAllLines(Path.Combine(work, "PSI_codes.csv"), new[] { header }.Concat(notes).Concat(new[] {
                "PSI2PR,C,0B110F4,0B110F4,PSI2PR,Procedure,PR,2017,2018" }));
            // The set-name file has no header, and its quoted description "Second, set" must come
            // back whole.
            File.WriteAllLines(Path.Combine(work, "QI_Set_Name_Description.csv"), new[] { "IQI1DX,First set", "PSI2PR,\"Second, set\"" });
            // A "15 Data.sql" placed in the input folder is expected to be executed by the tool.
            // Its qi_options row is checked last.
            File.WriteAllText(Path.Combine(work, "15 Data.sql"), "INSERT INTO qi_options (name, string_val) VALUES ('Loaded by', '15 Data.sql')");

            // LoadData takes the whole work folder as its input.
            RunTool("LoadData.exe", work, WriteConfig());

            Assert.Equal(2, (int)Scalar("SELECT count(*) FROM ahrqqi_codes_temp WHERE Module = 'IQI'"));
            Assert.Equal(1, (int)Scalar("SELECT count(*) FROM ahrqqi_codes_temp WHERE Module = 'PSI'"));
            Assert.Equal("Second, set", Scalar("SELECT description FROM lookup_setname_description WHERE set_name = 'PSI2PR'"));
            Assert.Equal(1, (int)Scalar("SELECT count(*) FROM icd10cm_codes WHERE code = 'A001' AND set_name = 'IQI1DX'"));
            Assert.Equal("15 Data.sql", Scalar("SELECT string_val FROM qi_options WHERE name = 'Loaded by'"));
        }

        [Fact]
        public void PopulationRowsAreLoadedThenTheLoginIsEncrypted()
        {
            string pop = Path.Combine(work, "population.txt");
            // 23 year columns, pop_1995 through pop_2017.
            string years = string.Join(" ", Enumerable.Range(1995, 23).Select(y => "pop_" + y));
            // Row 1001 holds the values 100..122, so pop_2017 is 122. Row 1003 has "." for 1995
            // and then 200..221, and that "." is expected to load as 0. Row 1005 has the age "x"
            // and is expected to be left out, which leaves 2 rows.
            File.WriteAllLines(pop, new[] { "fips_stco sex_cat age_cat race_cat " + years,
                "1001 1 2 1 " + string.Join(" ", Enumerable.Range(100, 23)),
                "1003 2 3 1 . " + string.Join(" ", Enumerable.Range(200, 22)),
                "1005 1 x 1 " + string.Join(" ", Enumerable.Range(1, 23)) });
            string config = WriteConfig();

            RunTool("LoadPopulation.exe", pop, config);

            Assert.Equal(2, (int)Scalar("SELECT count(*) FROM area_population"));
            Assert.Equal(122, (int)Scalar("SELECT pop_2017 FROM area_population WHERE fips_stco = 1001"));
            Assert.Equal(0, (int)Scalar("SELECT pop_1995 FROM area_population WHERE fips_stco = 1003"));
            // a second run logs in with the encrypted login and leaves it encrypted once
            RunTool("LoadPopulation.exe", pop, config);
            // The tool has rewritten the config file, so it is read again. The decrypted user name
            // must equal the original user, which shows the second run did not encrypt it a second
            // time.
            ConfigFile.Initialize(config);
            Assert.Equal(new SqlConnectionStringBuilder(StandIn.ConnectionString(db.Name)).UserID, SymmetricEncryptionHelper.DecryptASCIIString(ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME")));
        }
    }
}
