/*
 * Replaces one module's rows in ahrqqi_codes_temp. Configure takes the folder and connection from
 * the options DbLoader passes, and GetSteps yields a single step. That step deletes the module's
 * old rows, reads the matching CSV files into an in-memory DataTable, bulk-copies it in one go,
 * then calls the cleanup procedure on the same connection.
 */
using Microsoft.Practices.Unity;
using Microsoft.VisualBasic.FileIO;
using QUALANIX.WinQI.DbLoader.Actions.Framework;
using QUALANIX.WinQI.DbLoader.StatusUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace QUALANIX.WinQI.DbLoader.Actions.Generic
{
    /// <summary>
    /// Loads the code lists of one indicator module: every "&lt;module&gt;_*.csv" of the loader's
    /// folder (option Path: a subfolder) into ahrqqi_codes_temp, in the layout the common codes
    /// loader reads (a header line and ten more lines before the data; nine fields a row, the
    /// module added as the tenth), then runs Clean_ahrqqi_code.
    /// </summary>
    public class CodeLoader : IAction
    {
        /// <summary>
        /// The first nine names take the CSV fields by position. All ten must match columns of
        /// ahrqqi_codes_temp, because the bulk copy maps them by name.
        /// </summary>
        private static readonly string[] columns = { "FMTName", "Type", "FmtValStart", "FmtValEnd", "FmtResult", "FmtValueDesc", "FMTType", "FMTEffective", "FMTEnd", "Module" };

        private readonly string module;
        private string folder;
        private string connectionString;

        public CodeLoader(string module)
        {
            this.module = module;
        }

        public void Configure(UnityContainer di, Dictionary<string, string> options)
        {
            // Example: Folder C:\load with Path IQI reads C:\load\IQI; without Path the files are
            // read from Folder itself.
            folder = options.ContainsKey("Path") ? Path.Combine(options["Folder"], options["Path"]) : options["Folder"];
            connectionString = options["ConnectionString"];
        }

        public IEnumerable<ActionStep> GetSteps()
        {
            yield return new ActionStep(new Action<IProgress>(Load), "Loading the " + module + " code tables");
        }

        private void Load(IProgress progress)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();
                // Deleting this module's rows first lets the load run again without doubling them,
                // and leaves the rows of other modules alone.
                using (SqlCommand delete = new SqlCommand("DELETE FROM ahrqqi_codes_temp WHERE Module = @module", cn))
                {
                    delete.Parameters.AddWithValue("@module", module);
                    delete.ExecuteNonQuery();
                }

                DataTable rows = new DataTable();
                foreach (string column in columns)
                    rows.Columns.Add(column, typeof(string));
                // For module IQI this matches IQI_codes.csv but not IQICodes.csv. With no match
                // nothing is copied, yet the delete and the cleanup still run.
                foreach (string file in Directory.GetFiles(folder, module + "_*.csv"))
                {
                    progress.Report("Reading " + Path.GetFileName(file));
                    using (TextFieldParser parser = new TextFieldParser(file))
                    {
                        parser.TextFieldType = FieldType.Delimited;
                        parser.SetDelimiters(",");
                        // Skips the header and the ten lines after it, so a file of eleven lines
                        // or fewer adds no rows.
                        for (int skip = 0; skip < 11 && !parser.EndOfData; skip++)
                            parser.ReadFields();
                        while (!parser.EndOfData)
                        {
                            string[] fields = parser.ReadFields();
                            DataRow row = rows.NewRow();
                            // Fields past the ninth are dropped and missing ones stay DBNull: a
                            // row of seven fields leaves FMTEffective and FMTEnd empty.
                            for (int i = 0; i < fields.Length && i < columns.Length - 1; i++)
                                row[i] = fields[i];
                            row["Module"] = module;
                            rows.Rows.Add(row);
                        }
                    }
                }

                using (SqlBulkCopy bulk = new SqlBulkCopy(cn))
                {
                    bulk.DestinationTableName = "ahrqqi_codes_temp";
                    foreach (string column in columns)
                        bulk.ColumnMappings.Add(column, column);
                    bulk.WriteToServer(rows);
                }

                using (SqlCommand clean = new SqlCommand("Clean_ahrqqi_code", cn))
                {
                    clean.CommandType = CommandType.StoredProcedure;
                    // Zero removes the time limit, so a long cleanup is not cut off.
                    clean.CommandTimeout = 0;
                    clean.ExecuteNonQuery();
                }
            }
        }
    }
}
