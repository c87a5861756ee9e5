/*
 * Runs the database loader against a temporary SQL Server database. The constructor creates a
 * folder of its own and writes a user.config there pointing at that database, then calls
 * ConfigFile.Initialize on it; because of this the class joins the ConfigFile collection. The test
 * writes scripts and the action list into the folder, runs Execute, and checks the progress
 * captions, the error message and what reached the database. Dispose drops the pooled connections,
 * the database and the folder, in that order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using QUALANIX.WinQI.Common;
using QUALANIX.WinQI.DbLoader;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    [Collection("ConfigFile")]
    public class DbLoaderTests : IDisposable
    {
        private readonly TempDatabase db = new TempDatabase();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dbloader_" + Guid.NewGuid().ToString("N"));

        public DbLoaderTests()
        {
            Directory.CreateDirectory(folder);
            var builder = new SqlConnectionStringBuilder(StandIn.ConnectionString(db.Name));
            string config = Path.Combine(folder, "user.config");
            // The user name is stored encrypted and the password plain, so one load reads both
            // forms of the stored login.
            File.WriteAllLines(config, new[] { "IS_SQLSERVER_SERVER=" + builder.DataSource, "IS_SQLSERVER_DATABASE=" + db.Name, "IS_SQLSERVER_AUTHENTICATION=1",
                "IS_SQLSERVER_USERNAME=" + SymmetricEncryptionHelper.EncryptASCIIString(builder.UserID), "IS_SQLSERVER_PASSWORD=" + builder.Password });
            ConfigFile.Initialize(config);
        }

        public void Dispose()
        {
            // Connections still held in the pool would keep the database in use while db.Dispose
            // runs, so they are released first.
            SqlConnection.ClearAllPools();
            db.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The listed actions run in order with a login that may be stored encrypted or plain; the
        /// first failing step stops the load and names its caption.
        /// </summary>
        [Fact]
        public void AFailingStepStopsTheLoadWithItsCaption()
        {
            // The GO line splits the script into two batches, so the INSERT runs after the table
            // exists. A successful run leaves one row in qi_options.
            File.WriteAllText(Path.Combine(folder, "01 ok.sql"), "CREATE TABLE qi_options (name varchar(100), string_val varchar(100))\nGO\nINSERT INTO qi_options VALUES ('DB Version', '2018.0.1')");
            File.WriteAllText(Path.Combine(folder, "02 bad.sql"), "INSERT INTO no_such_table VALUES (1)");
            // The '#' line is not an action, so the list holds three actions: two scripts, then
            // ValidatePrerequisites.
            File.WriteAllLines(Path.Combine(folder, DbLoader.ActionListFile), new[] { "# test list", "SqlScript File=01 ok.sql", "SqlScript File=02 bad.sql", "ValidatePrerequisites" });
            var captions = new List<string>();
            var loader = new DbLoader(folder);
            loader.Progress += (s, e) => captions.Add(e.CurrentActionNumber + "/" + e.TotalActionCount + " " + e.Caption);

            Exception error = Assert.ThrowsAny<Exception>(() => loader.Execute());

            Assert.StartsWith("Running 02 bad.sql failed", error.Message);
            // The total counts all three listed actions, but no caption for the third appears,
            // because the failing second script ended the load.
            Assert.Equal(new[] { "1/3 Running 01 ok.sql", "2/3 Running 02 bad.sql" }, captions);
            using (SqlConnection cn = db.Open())
                Assert.Equal(1, (int)StandIn.Scalar(cn, "SELECT count(*) FROM qi_options"));

            // An action name the loader does not know makes Execute throw
            // InvalidOperationException.
            File.WriteAllLines(Path.Combine(folder, DbLoader.ActionListFile), new[] { "NoSuchAction" });
            Assert.Throws<InvalidOperationException>(() => new DbLoader(folder).Execute());
        }
    }
}
