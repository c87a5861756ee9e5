/*
 * Runs each data-loading tool under mono the way the installer does, passing EncryptRegistry and a
 * temporary config file, and expects exit code 0. It then reads the file back. The server and
 * authentication lines must be unchanged and in place, and the user name and password must differ
 * from their plain values yet decrypt back to them. Reading the file back through
 * ConfigFile.Initialize puts the class in the ConfigFile collection.
 */
using System.Diagnostics;
using System.IO;
using QUALANIX.WinQI.Common;
using Xunit;

namespace QUALANIX.Tests
{
    [Collection("ConfigFile")]
    public class EncryptRegistryTests
    {
        /// <summary>
        /// Runs the loader tool the way the installer does: "EncryptRegistry <config file>".
        /// </summary>
        [Theory]
        [InlineData("LoadData.exe")]
        [InlineData("LoadPopulation.exe")]
        public void CredentialsAreEncryptedInPlaceAndTheRestIsUntouched(string tool)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "IS_SQLSERVER_SERVER=dbhost,1433", "IS_SQLSERVER_AUTHENTICATION=1", "IS_SQLSERVER_USERNAME=qiuser", "IS_SQLSERVER_PASSWORD=s3cret" });

            // The tool name is a relative path, so it is resolved from the working directory,
            // which is set to the test's current directory. The quotes keep paths that contain
            // spaces as single arguments.
            var start = new ProcessStartInfo("mono", "\"" + tool + "\" EncryptRegistry \"" + file + "\"") { UseShellExecute = false, WorkingDirectory = Directory.GetCurrentDirectory() };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit(60000);
                Assert.Equal(0, process.ExitCode);
            }

            string[] lines = File.ReadAllLines(file);
            Assert.Equal("IS_SQLSERVER_SERVER=dbhost,1433", lines[0]);
            Assert.Equal("IS_SQLSERVER_AUTHENTICATION=1", lines[1]);
            ConfigFile.Initialize(file);
            // Checking both that the value changed and that it decrypts back proves it was
            // encrypted, not only rewritten.
            Assert.NotEqual("qiuser", ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME"));
            Assert.Equal("qiuser", SymmetricEncryptionHelper.DecryptASCIIString(ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME")));
            Assert.Equal("s3cret", SymmetricEncryptionHelper.DecryptASCIIString(ConfigFile.GetKeyValue("IS_SQLSERVER_PASSWORD")));
            File.Delete(file);
        }
    }
}
