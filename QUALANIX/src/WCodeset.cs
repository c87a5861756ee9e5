/*
 * Builds a Code List report for one code set. The constructor sets up the report window as a
 * single view with only a Close button, then fills one CodeSetModel from the database.
 * getCodeSetList returns that model and ShowReport prints it. The set name and type passed to the
 * constructor therefore decide everything the report shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using QUALANIX.Models;

namespace QUALANIX
{
    /// <summary>
    /// Code List report: the codes of one code set (icd10cm_codes.set_name), titled with the
    /// description from lookup_setname_description. The codes are read once, in the constructor;
    /// a failure is logged and leaves an empty list.
    /// </summary>
    public class WCodeset : GDataQualityReport
    {
        private string setType;
        private string setName;
        /// <summary>
        /// Set once by the constructor. ShowReport and getCodeSetList both use this same instance,
        /// so callers of getCodeSetList get exactly the object that is printed.
        /// </summary>
        private CodeSetModel codeSet;

        public WCodeset(string setType, string setName) : base(true)
        {
            this.setType = setType;
            this.setName = setName;
            helpPage = Help.Code_List;
            DefaultFilename = "codeset";
            this.Text = "Code List";
            Buttons.NextBtn.Visible = false;
            Buttons.BackBtn.Visible = false;
            Buttons.CancelBtn.Text = "Close";
            // Must stay after setType and setName are assigned, because ReadCodeSet reads both
            // fields.
            codeSet = ReadCodeSet();
        }

        /// <summary>
        /// All codes of the set with their descriptions, in code order.
        /// </summary>
        public CodeSetModel getCodeSetList()
        {
            return codeSet;
        }

        private CodeSetModel ReadCodeSet()
        {
            // These defaults let a failed read still give a printable model: the title falls back
            // to the bare set name, and the list is empty rather than null.
            CodeSetModel model = new CodeSetModel();
            model.codeinfoList = new List<codeInfo>();
            model.codeSetTitle = setName;
            model.codeSetInUse = setType;
            model.currentPage = 1;

            SqlConnection conn = null;
            string sqlQuery = null;
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                sqlQuery = "SELECT description FROM lookup_setname_description WHERE set_name = @set_name";
                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                // A null set name is sent as an empty string rather than as DBNull.
                cmd.Parameters.Add("@set_name", SqlDbType.VarChar, 50).Value = setName ?? "";
                object description = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the description is
                // null, and in both cases the title stays the bare set name. For example, set name
                // A with description B gives the title "A: B".
                if (description != null && description != DBNull.Value)
                {
                    model.codeSetTitle = setName + ": " + description.ToString();
                }

                sqlQuery = "SELECT code, description FROM icd10cm_codes WHERE set_name = @set_name ORDER BY code";
                cmd = new SqlCommand(sqlQuery, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                cmd.Parameters.Add("@set_name", SqlDbType.VarChar, 50).Value = setName ?? "";
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // Rows with a null code are skipped and codes are trimmed. A null description
                    // becomes an empty string, so ShowReport never has a null to print.
                    if (!rdr.IsDBNull(0))
                    {
                        model.codeinfoList.Add(new codeInfo { codeNo = rdr.GetValue(0).ToString().Trim(), codeDescription = rdr.IsDBNull(1) ? "" : rdr.GetString(1) });
                    }
                }
                rdr.Close();
            }
            catch (SqlException e)
            {
                global.AddError(sqlQuery, e);
                global.Logger.ShowSQLError(sqlQuery, e);
            }
            catch (Exception e)
            {
                global.AddError(e);
                global.Logger.ShowError("Reading code set " + setName, e);
            }
            finally
            {
                // Closing only an open connection covers failures in the constructor or in Open,
                // where conn is null or was never opened.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

            // The count is taken after the try, so a read that fails partway counts only the codes
            // added before the failure, or zero. Every code sits on a single page.
            model.totalCodes = model.codeinfoList.Count;
            model.totalPages = 1;
            return model;
        }

        /// <summary>
        /// The set title, then the codes, one a line.
        /// </summary>
        protected override void ShowReport()
        {
            Section("Code List");
            Bold("Code set: ");
            Data("\t" + codeSet.codeSetTitle + "\n");
            Bold("Type: ");
            Data("\t" + (codeSet.codeSetInUse ?? "") + "\n");
            Bold("Number of codes: ");
            Data("\t" + codeSet.totalCodes + "\n");
            CR();
            foreach (codeInfo code in codeSet.codeinfoList)
            {
                // Codes print in the query's ORDER BY code sequence, each as the code, a tab and
                // its description.
                Numbers(code.codeNo + "\t" + code.codeDescription + "\n");
            }
        }
    }
}
