/*
 * Tests the hospital table and the code set report through the shared program's API. Load writes
 * the given CSV text to one fixed file in the home folder and posts it with the entire-file and
 * overwrite flags. Hospital picks one hospital by id out of an answer, or gives null. The rows
 * these tests add are deleted in finally blocks through Cleanup, so a failed assert still removes
 * them.
 */
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// The hospital table (load from a file, edit, read back) and the code set report. The
    /// hospitals (ids 97xx) and the code set (PTXSET) are rows of their own, removed afterwards.
    /// </summary>
    [Collection("Program")]
    public class HospitalAndCodeSetTests
    {
        private readonly ProgramFixture program;

        public HospitalAndCodeSetTests(ProgramFixture program)
        {
            this.program = program;
        }

        private void Cleanup(string sql)
        {
            using (SqlConnection cn = StandIn.Open(program.Database))
                StandIn.Execute(cn, sql);
        }

        private JToken Load(string csv, bool entireFile, bool overwrite = false)
        {
            // Every call writes over the same hospitals.csv.
            string file = Path.Combine(program.Home, "hospitals.csv");
            File.WriteAllText(file, csv);
            return program.Post("api/HospitalTableService/LoadFile", new { options = new { filename = file, loadEntireFile = entireFile, overwriteTable = overwrite } });
        }

        /// <summary>
        /// FirstOrDefault gives null for an id that is not in the answer, which Assert.Null relies
        /// on.
        /// </summary>
        private static JToken Hospital(JToken answer, string id) => answer["hospitals"]["table"].FirstOrDefault(h => (string)h["hospid"] == id);

        [Fact]
        public void AHospitalFileIsLoadedEditedAndReadBack()
        {
            try
            {
                // The first name holds a quoted comma, and the second row's pstco is empty. The
                // county name of 9701 is expected to come from its code 99001.
                JToken loaded = Load("hospid,hospname,pstco\n9701,\"North General, East Wing\",99001\n9702,Valley Clinic,\n", true);
                Assert.True((bool)loaded["success"], loaded.ToString());
                Assert.Equal("North General, East Wing", (string)Hospital(loaded, "9701")["name"]);
                Assert.Equal("Alder County", (string)Hospital(loaded, "9701")["county_desc"]);

                // Only the name and county code of 9702 are sent. The county name must then follow
                // the new code 99003.
                JToken saved = program.Post("api/HospitalTableService/SaveHospitalTable", new { table = new[] { new { hospid = "9702", name = "Valley Medical Center", hospstco = 99003 } } });
                Assert.True((bool)saved["success"]);

                JToken table = program.Post("api/HospitalTableService/GetHospitalTable")["table"];
                JToken valley = table.First(h => (string)h["hospid"] == "9702");
                Assert.Equal("Valley Medical Center", (string)valley["name"]);
                Assert.Equal(99003, (int)valley["hospstco"]);
                Assert.Equal("Birch County", (string)valley["county_desc"]);

                // a file without a county column still gives each hospital its name
                JToken noCounty = Load("hospid,hospname\n9703,Lakeside Hospital\n", true);
                Assert.Equal("Lakeside Hospital", (string)Hospital(noCounty, "9703")["name"]);
            }
            finally
            {
                // LIKE '97%' removes every id these tests can have added.
                Cleanup("DELETE FROM lookup_hospital WHERE hospid LIKE '97%'");
            }
        }

        [Fact]
        public void TheFileKeepsEditedHospitalsAndRejectsBadIds()
        {
            try
            {
                // 9711 and 9712 are loaded, and 9711 is then renamed by hand.
                Load("hospid,hospname,pstco\n9711,First,99001\n9712,Second,99001\n", true);
                program.Post("api/HospitalTableService/SaveHospitalTable", new { table = new[] { new { hospid = "9711", name = "Edited" } } });

                // without "overwrite" an edited hospital keeps its name; without "entire file" new ids stay out
                JToken again = Load("hospid,hospname,pstco\n9711,From file,99001\n9712,Second renamed,99001\n9713,New,99001\n", false);
                // The message counts are checked as whole text.
                Assert.Equal("1 updated, 1 skipped", (string)again["msg"]);
                Assert.Equal("Edited", (string)Hospital(again, "9711")["name"]);
                Assert.Equal("Second renamed", (string)Hospital(again, "9712")["name"]);
                Assert.Null(Hospital(again, "9713"));

                // With overwrite set, the file's name replaces the edited one.
                JToken overwritten = Load("hospid,hospname,pstco\n9711,From file,99001\n", false, true);
                Assert.Equal("From file", (string)Hospital(overwritten, "9711")["name"]);

                JToken bad = Load("hospid,hospname,pstco\n97A1,Letters,99001\n9712345678901,Too long,99001\n9714,Good,99001\n", true);
                // Of the three rows, two are inserted and one skipped, and the id with letters is
                // among those inserted.
                Assert.Equal("0 updated, 2 inserted, 1 skipped", (string)bad["msg"]);
                Assert.Equal("Letters", (string)Hospital(bad, "97A1")["name"]);   // ids are text, as in the screen's example

                // A file with no hospid column is refused as a whole.
                JToken noId = Load("name,pstco\nX,99001\n", true);
                Assert.False((bool)noId["success"]);
                Assert.Contains("Input file invalid", (string)noId["msg"]);
            }
            finally
            {
                Cleanup("DELETE FROM lookup_hospital WHERE hospid LIKE '97%'");
            }
        }

        [Fact]
        public void ACodeSetIsShownAndSaved()
        {
            // The answer is an array: element 0 is the success flag and element 1 the report.
            JToken answer = program.Post("api/CodeSetReportService/GetCodeSetReport", new { codeType = "ICD-10-CM", codeSet = "IQI1DX", page = 1 });
            Assert.True((bool)answer[0]);
            Assert.StartsWith("IQI1DX: ", (string)answer[1]["codeSetTitle"]);
            Assert.NotEmpty(answer[1]["codeinfoList"]);
            // The first listed code is kept to look for in the saved RTF file.
            string code = (string)answer[1]["codeinfoList"][0]["codeNo"];

            string file = Path.Combine(program.Home, "codeset.rtf");
            program.Post("api/ExportFuncServices/SaveCodeSetReport", new { fullExportFilePath = file, setTypeName = "ICD-10-CM", setName = "IQI1DX" });
            string text = File.ReadAllText(file);
            Assert.Contains("Code List", text);
            Assert.Contains(code, text);
        }

        [Fact]
        public void ACodeSetIsPagedBy500()
        {
            try
            {
                using (SqlConnection cn = StandIn.Open(program.Database))
                {
                    // 501 codes, Z0000 to Z0500 ("0000" pads to four digits). With 500 per page
                    // that gives 2 pages, the second holding only Z0500.
                    for (int i = 0; i < 501; i++)
                    {
                        var insert = new SqlCommand("INSERT INTO icd10cm_codes (code, set_name, module, description) VALUES (@code, 'PTXSET', 'IQI', @desc)", cn);
                        insert.Parameters.AddWithValue("@code", "Z" + i.ToString("0000"));
                        insert.Parameters.AddWithValue("@desc", "made-up code " + i);
                        insert.ExecuteNonQuery();
                    }
                }
                JToken first = program.Post("api/CodeSetReportService/GetCodeSetReport", new { codeType = "ICD-10-CM", codeSet = "PTXSET", page = 1 })[1];
                Assert.Equal(2, (int)first["totalPages"]);
                Assert.Equal(501, (int)first["totalCodes"]);
                Assert.Equal(500, first["codeinfoList"].Count());
                // The first page starts at code 0, so the codes come in code order.
                Assert.Equal("made-up code 0", (string)first["codeinfoList"][0]["codeDescription"]);
                JToken last = program.Post("api/CodeSetReportService/GetCodeSetReport", new { codeType = "ICD-10-CM", codeSet = "PTXSET", page = 2 })[1];
                Assert.Equal(new[] { "Z0500" }, last["codeinfoList"].Select(c => (string)c["codeNo"]));
            }
            finally
            {
                Cleanup("DELETE FROM icd10cm_codes WHERE set_name = 'PTXSET'");
            }
        }
    }
}
