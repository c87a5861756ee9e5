/*
 * Runs one script file on a single connection, sending each GO-separated batch as its own command
 * in file order. The first failing batch throws, and the batches before it have already run.
 */
using Microsoft.Practices.Unity;
using QUALANIX.WinQI.DbLoader.Actions.Framework;
using QUALANIX.WinQI.DbLoader.StatusUI;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace QUALANIX.WinQI.DbLoader.Actions
{
    /// <summary>
    /// Runs a T-SQL script of the loader's folder (option File), batch by batch: a line holding
    /// only GO ends a batch.
    /// </summary>
    public class SqlScript : IAction
    {
        private string file;
        private string connectionString;

        public void Configure(UnityContainer di, Dictionary<string, string> options)
        {
            file = Path.Combine(options["Folder"], options["File"]);
            connectionString = options["ConnectionString"];
        }

        public IEnumerable<ActionStep> GetSteps()
        {
            yield return new ActionStep(new Action<IProgress>(Run), "Running " + Path.GetFileName(file));
        }

        private void Run(IProgress progress)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();
                // Multiline lets ^ and $ match at each line, so GO counts only when it stands
                // alone on its line, in any case and with spaces around it. "GO 5", or GO inside a
                // line, stays part of the batch.
                foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    // Pieces that are only whitespace, such as the text after a final GO, are not
                    // sent.
                    if (batch.Trim().Length == 0)
                        continue;
                    using (SqlCommand cmd = new SqlCommand(batch, cn))
                    {
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
