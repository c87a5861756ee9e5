/*
 * Lists every QI variable from dataset_columns with the input column mapped to it in
 * stage_columns, and either returns that list or writes it to a comma-separated file.
 * GetMappingCheckVariables returns the rows as read. The two save methods share SaveVariables,
 * which reads the list again from the database on every call and can keep only the recommended
 * rows. Problems are not thrown to the caller: they are added to the global log, and a BaseModel
 * is returned after ProcessResults. GetInstance hands out one shared instance, which keeps no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using QUALANIX.Models;

namespace QUALANIX.Business
{
    /// <summary>
    /// Mapping Quick Check: every QI variable (dataset_columns) with the input column mapped to
    /// it in stage_columns, if any. Required variables count as recommended.
    /// </summary>
    public class MappingCheck
    {
        private static MappingCheck mappingCheck;
        private static object _lock = new object();

        public static MappingCheck GetInstance()
        {
            lock (_lock)
            {
                if (mappingCheck == null)
                {
                    mappingCheck = new MappingCheck();
                }
            }
            return mappingCheck;
        }

        public object GetMappingCheckVariables()
        {
            return ReadVariables();
        }

        /// <summary>
        /// Saves every variable to fileName as comma-separated text.
        /// </summary>
        public object SaveMappingCheckAllVars(string fileName)
        {
            return SaveVariables(fileName, false);
        }

        /// <summary>
        /// Saves only the recommended variables to fileName as comma-separated text.
        /// </summary>
        public object SaveMappingCheckRecommandVars(string fileName)
        {
            return SaveVariables(fileName, true);
        }

        private List<MapCheckVariable> ReadVariables()
        {
            List<MapCheckVariable> list = new List<MapCheckVariable>();
            SqlConnection conn = null;
            // The LEFT OUTER JOIN keeps variables that have no mapped input column; they come back
            // with a null column number and heading. A variable mapped from two input columns
            // appears twice, ordered by column_number.
            string sqlQuery = "SELECT ds.target_column, ds.is_required, ds.database_table, sc.column_number, sc.column_heading " +
                " FROM dataset_columns ds " +
                " LEFT OUTER JOIN stage_columns sc ON sc.target_column = ds.target_column " +
                " ORDER BY ds.sort_order, sc.column_number";
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();
                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // is_required counts as recommended only when its trimmed, upper-cased text is
                    // "Y", so "y " counts while NULL and "N" do not. An unmapped variable gets a
                    // null input_column and input_variable.
                    list.Add(new MapCheckVariable
                    {
                        qi_variable = rdr.GetValue(0).ToString(),
                        is_recommended = !rdr.IsDBNull(1) && rdr.GetValue(1).ToString().Trim().ToUpper() == "Y",
                        group = rdr.IsDBNull(2) ? "" : rdr.GetValue(2).ToString(),
                        input_column = rdr.IsDBNull(3) ? (int?)null : Convert.ToInt32(rdr.GetValue(3)),
                        input_variable = rdr.IsDBNull(4) ? null : rdr.GetValue(4).ToString()
                    });
                }
                rdr.Close();
            }
            catch (SqlException e)
            {
                global.AddError(sqlQuery, e);
                global.Logger.ShowSQLError(sqlQuery, e);
            }
            finally
            {
                // The connection is closed in finally, so it is closed whether the read succeeded
                // or failed.
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return list;
        }

        private BaseModel SaveVariables(string fileName, bool recommendedOnly)
        {
            BaseModel result = new BaseModel();
            result.ClearResults();
            // Only an absolute path is accepted. An empty or relative name logs an error, and no
            // file is written.
            if (String.IsNullOrEmpty(fileName) || !Path.IsPathRooted(fileName))
            {
                global.AddError("Please specify the file name/the directory.");
                result.ProcessResults();
                return result;
            }
            // A failed read only shortens the list, so the file is still written, possibly with
            // only the header line.
            List<MapCheckVariable> vars = ReadVariables();
            if (recommendedOnly)
            {
                vars = vars.Where(v => v.is_recommended).ToList();
            }
            try
            {
                StringBuilder doc = new StringBuilder();
                doc.AppendLine("QI Variable,Recommended,Group,Input Column,Input Variable");
                foreach (MapCheckVariable v in vars)
                {
                    // Text fields go through Quote, and an unmapped column number is left empty.
                    // For example, AGE, recommended, group Patient, column 3, heading Age gives
                    // "AGE",Y,"Patient",3,"Age".
                    doc.AppendLine(String.Join(",", new string[] {
                        Quote(v.qi_variable), v.is_recommended ? "Y" : "N", Quote(v.group),
                        v.input_column.HasValue ? v.input_column.Value.ToString() : "",
                        Quote(v.input_variable) }));
                }
                File.WriteAllText(fileName, doc.ToString());
                global.Logger.Log("Saved mapping quick check " + fileName);
            }
            catch (Exception e)
            {
                global.AddError("Could not save file to " + fileName, e);
                global.Logger.ShowError("Could not save file to " + fileName, e);
            }
            result.ProcessResults();
            return result;
        }

        /// <summary>
        /// A null value becomes an empty, unquoted field. Other values are wrapped in double quotes
        /// with inner quotes doubled, so He said "x" becomes "He said ""x""".
        /// </summary>
        private static string Quote(string value)
        {
            if (value == null)
                return "";
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
