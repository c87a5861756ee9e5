/*
 * Checks the key=value settings reader and writer against a temporary file. Each test writes a few
 * lines, loads them with ConfigFile.Initialize, then reads values, updates them or loads a second,
 * malformed file. xUnit creates a new instance for each test, so every test gets its own file,
 * which Dispose deletes.
 */
using System;
using System.IO;
using QUALANIX.WinQI.Common;
using Xunit;

namespace QUALANIX.Tests
{
    /// <summary>
    /// ConfigFile holds static state that Initialize replaces, so every class that initializes it
    /// shares this collection; xUnit then runs those classes one after another, not in parallel.
    /// </summary>
    [Collection("ConfigFile")]
    public class ConfigFileTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the empty file at once, so Dispose always has a file to delete.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void AbsentKeyIsNullAndEmptyValueIsEmpty()
        {
            File.WriteAllLines(file, new[] { "# product defaults", "IS_SQLSERVER_SERVER=", "IS_SQLSERVER_DATABASE=qualityindicators" });
            ConfigFile.Initialize(file);

            Assert.Null(ConfigFile.GetKeyValue("LOG_FILE"));
            Assert.Equal("", ConfigFile.GetKeyValue("IS_SQLSERVER_SERVER"));
            Assert.Equal("qualityindicators", ConfigFile.GetKeyValue("IS_SQLSERVER_DATABASE"));
            // An empty value counts as unset here: GetDirFromFile returns the default passed in,
            // not the empty string.
            Assert.Equal("default" + Path.DirectorySeparatorChar, ConfigFile.GetDirFromFile("IS_SQLSERVER_SERVER", "default" + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void UpdateAddsANewKeyAndWritesAtOnce()
        {
            File.WriteAllLines(file, new[] { "# product defaults", "INIDB_SETUP=0" });
            ConfigFile.Initialize(file);

            ConfigFile.UpdateValue("LOG_FILE", "/tmp/qi/log.html");
            ConfigFile.UpdateValue("INIDB_SETUP", "1");

            // The file is read back with no further call, so each UpdateValue writes the file
            // itself. The comment line is kept, INIDB_SETUP changes in place, and the new key is
            // appended at the end.
            Assert.Equal(new[] { "# product defaults", "INIDB_SETUP=1", "LOG_FILE=/tmp/qi/log.html" }, File.ReadAllLines(file));
        }

        [Fact]
        public void MalformedFileThrowsAndKeepsTheCurrentFile()
        {
            File.WriteAllLines(file, new[] { "INIDB_SETUP=1" });
            ConfigFile.Initialize(file);
            string malformed = Path.GetTempFileName();
            File.WriteAllLines(malformed, new[] { "INIDB_SETUP=1", "this line has no value" });

            try
            {
                // A line without '=' makes Initialize throw, and the values of the file loaded
                // before stay readable.
                Assert.Throws<FormatException>(() => ConfigFile.Initialize(malformed));
                Assert.Equal("1", ConfigFile.GetKeyValue("INIDB_SETUP"));
            }
            finally
            {
                // Dispose deletes only the instance's file, so this second temporary file is
                // removed here.
                File.Delete(malformed);
            }
        }
    }
}
