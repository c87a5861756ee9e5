/*
 * Builds a read-only rich-text report of one discharge for one quality indicator. The constructor
 * lays out the window and then looks up the indicator row, leaving fields such as colname,
 * indicatorName and target for later use. The caller must then call ShowCaseDetails, which queries
 * the discharge, diagnosis and procedure tables by row number and writes them with the formatting
 * helpers. The helpers append at the end of the box and set the selection font, colour and tab
 * stops before each piece, so the look of the text depends on the order of calls. The Save button
 * writes whatever the box holds at that moment to an RTF file the user picks.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// A window about one discharge (by row number) seen from one indicator. It reads the
    /// indicator's settings and offers a text box with writing helpers; ShowCaseDetails writes
    /// the discharge, its diagnoses and procedures and the indicator flag. Screens such as
    /// WCaseExpectedRate derive from it to show other details.
    /// </summary>
    public class CaseDetailsScreen : Form
    {
        protected int rowNumber;
        protected string module;
        protected int indicatorNumber;
        /// <summary>
        /// Written as "DRG version" only when it is greater than zero.
        /// </summary>
        protected int drg_ver;

        /// <summary>
        /// Filled by GetIndicatorInfo. When the indicator is not found or the query fails they keep
        /// their defaults (0, null, false, Provider), and a null colname makes ShowCaseDetails skip
        /// the indicator flag line.
        /// </summary>
        protected int indId;
        protected string colname;
        protected string indicatorName;
        protected bool riskAdjustDischarge;
        protected bool riskAdjustPop;
        protected bool isForChildren;
        protected Target target;

        protected RichTextBox box;
        protected Button SaveButton;
        protected Button CloseButton;
        protected Button HelpBtn;
        /// <summary>
        /// Help topic opened by the Help button. It is read at click time, so a derived screen can
        /// set its own topic after construction.
        /// </summary>
        protected int myHelp = Help.UseForDefault;

        /// <summary>
        /// The case as read by ShowCaseDetails: tables discharge, diagnoses and procedures.
        /// </summary>
        public DataSet CaseData;

        public CaseDetailsScreen(int rowNumber, string module, int indicatorNumber, int drg_ver)
        {
            this.rowNumber = rowNumber;
            this.module = module;
            this.indicatorNumber = indicatorNumber;
            this.drg_ver = drg_ver;

            // The controls are built first so the box exists. The indicator lookup reports its own
            // errors and does not throw, so construction always finishes.
            InitializeComponent();
            GetIndicatorInfo();
        }

        private void InitializeComponent()
        {
            this.Text = "Case Details";
            this.Size = new Size(510, 620);

            box = new RichTextBox();
            box.Location = new Point(0, 0);
            box.Size = new Size(500, 540);
            box.ReadOnly = true;
            box.BackColor = Color.White;

            SaveButton = new Button();
            SaveButton.Text = "Save";
            SaveButton.Location = new Point(50, 550);
            SaveButton.Click += (s, e) =>
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.InitialDirectory = global.WorkingDirectory;
                    dialog.Filter = "Rich Text Files (*.rtf) | *.rtf";
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        SaveReport(dialog.FileName);
                    }
                }
            };

            CloseButton = new Button();
            CloseButton.Text = "Close";
            CloseButton.Location = new Point(280, 550);
            CloseButton.Click += (s, e) => this.Close();

            HelpBtn = new Button();
            HelpBtn.Text = "Help";
            HelpBtn.Location = new Point(400, 550);
            HelpBtn.Click += (s, e) => Help.Show(myHelp, 0);

            this.Controls.AddRange(new Control[] { box, SaveButton, CloseButton, HelpBtn });
        }

        /// <summary>
        /// Reads id, flag column, name and risk adjustment settings of the indicator.
        /// </summary>
        private void GetIndicatorInfo()
        {
            // Set from the module name alone, before the query, so it holds even when the lookup
            // fails.
            isForChildren = (module == "PDI" || module == "NQI");
            // Kept if the lookup fails. Only a target of "Area", in any letter case, switches it.
            target = Target.Provider;
            try
            {
                using (SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT id, colname, name, target, risk_adjust_discharge, risk_adjust_pop FROM indicators " +
                        " WHERE module = @module AND indicator_number = @number", conn);
                    cmd.Parameters.AddWithValue("@module", module);
                    cmd.Parameters.AddWithValue("@number", indicatorNumber);
                    cmd.CommandTimeout = global.options.QueryShortTimeout;
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read.
                        if (rdr.Read())
                        {
                            indId = Convert.ToInt32(rdr["id"]);
                            colname = rdr["colname"].ToString();
                            indicatorName = rdr["name"].ToString();
                            target = rdr["target"].ToString().Equals("Area", StringComparison.OrdinalIgnoreCase) ? Target.Area : Target.Provider;
                            // Only the exact text "Y" turns these on; "y", " Y" or a null (which
                            // reads as an empty string) give false.
                            riskAdjustDischarge = rdr["risk_adjust_discharge"].ToString() == "Y";
                            riskAdjustPop = rdr["risk_adjust_pop"].ToString() == "Y";
                        }
                        else
                        {
                            global.Logger.ShowError("Unknown indicator " + module + indicatorNumber);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown but swallowed, so the window still opens with the default
                // indicator settings.
                global.Logger.ShowError(ex);
            }
        }

        /// <summary>
        /// Reads the discharge, its diagnoses and procedures into CaseData and writes them into
        /// the text box. False (error logged) when the row cannot be read.
        /// </summary>
        public bool ShowCaseDetails()
        {
            // A new DataSet on each call, so a second call replaces the earlier tables rather than
            // adding rows to them.
            CaseData = new DataSet("CaseDetails");
            try
            {
                using (SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
                {
                    conn.Open();
                    Fill(conn, "discharge", "SELECT * FROM discharge_main WHERE row_number = @row");
                    // num is cast to int for sorting so diagnosis 10 follows 9, not 1 as in text
                    // order. A num that is not numeric makes the cast fail and the method return
                    // false.
                    Fill(conn, "diagnoses", "SELECT num, code, poa FROM discharge_diagnoses WHERE row_number = @row ORDER BY CAST(num AS int)");
                    Fill(conn, "procedures", "SELECT num, code, prday FROM discharge_procedures WHERE row_number = @row ORDER BY CAST(num AS int)");
                }
            }
            catch (Exception ex)
            {
                // Any failure in the three reads ends here, and CaseData may then hold only the
                // tables read before it.
                global.Logger.ShowError("Could not read the case of row " + rowNumber, ex);
                return false;
            }

            DataTable discharge = CaseData.Tables["discharge"];
            // A row number that is not in discharge_main gives empty tables rather than an
            // exception, so it is checked here.
            if (discharge.Rows.Count == 0)
            {
                global.Logger.ShowError("No discharge with row number " + rowNumber);
                return false;
            }
            DataRow row = discharge.Rows[0];

            box.Clear();
            Header(module + indicatorNumber + " " + indicatorName + " - Row " + rowNumber + "\n");
            // Stops at 30 and 200 pixels: NameVal's first tab puts the name at 30 and its second
            // puts the value at 200. The diagnosis and procedure lines use the same two stops.
            box.SelectionTabs = new int[] { 30, 200 };
            // Only report columns that discharge_main actually has are written, in the order of
            // PatientReporting.ReportColumns. Nulls are shown as empty.
            foreach (string col in PatientReporting.ReportColumns)
            {
                if (discharge.Columns.Contains(col))
                {
                    NameVal(col, row[col] == DBNull.Value ? "" : row[col].ToString());
                }
            }
            if (colname != null && discharge.Columns.Contains(colname))
            {
                object flag = row[colname];
                // A null flag is written as excluded, a true or non-zero flag as numerator, and a
                // false or zero flag as denominator.
                NameVal("Indicator flag", flag == DBNull.Value ? "excluded" : (Convert.ToBoolean(flag) ? "1 (numerator)" : "0 (denominator)"));
            }
            if (drg_ver > 0)
            {
                NameVal("DRG version", drg_ver);
            }

            SubHeader("\nDiagnoses");
            foreach (DataRow dx in CaseData.Tables["diagnoses"].Rows)
            {
                // The POA part is added only when poa is not null, after two spaces.
                box.AppendText("\t" + dx["num"] + "\t" + dx["code"] + (dx["poa"] == DBNull.Value ? "" : "  POA " + dx["poa"]) + "\n");
            }
            SubHeader("\nProcedures");
            foreach (DataRow pr in CaseData.Tables["procedures"].Rows)
            {
                // The procedure day is added only when it is not null.
                box.AppendText("\t" + pr["num"] + "\t" + pr["code"] + (pr["prday"] == DBNull.Value ? "" : "  day " + pr["prday"]) + "\n");
            }
            return true;
        }

        /// <summary>
        /// Each table gets its own command bound to rowNumber. The adapter runs it on the already
        /// open connection and creates the table named tableName inside CaseData.
        /// </summary>
        private void Fill(SqlConnection conn, string tableName, string query)
        {
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@row", rowNumber);
            cmd.CommandTimeout = global.options.QueryShortTimeout;
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                adapter.Fill(CaseData, tableName);
            }
        }

        /// <summary>
        /// Saves the text box as rich text; false (error logged) on failure.
        /// </summary>
        public bool SaveReport(string filename)
        {
            try
            {
                // SaveFile with only a path writes rich text format, so the fonts and colours set
                // by the helpers are kept.
                box.SaveFile(filename);
                return true;
            }
            catch (Exception ex)
            {
                global.Logger.ShowError("Could not save the case details to " + filename, ex);
                return false;
            }
        }

        protected void Header(string text)
        {
            // Only text appended after setting the selection takes this font; resetting it
            // afterwards returns later text to the box's own font. The colour stays black.
            box.SelectionFont = new Font(box.Font.FontFamily, 12, FontStyle.Bold);
            box.SelectionColor = Color.Black;
            box.AppendText(text);
            box.SelectionFont = box.Font;
        }

        protected void SubHeader(string text)
        {
            // Unlike Header, the colour is also reset afterwards, because the sub-heading is dark
            // blue.
            box.SelectionFont = new Font(box.Font.FontFamily, 10, FontStyle.Bold);
            box.SelectionColor = Color.DarkBlue;
            box.AppendText(text + "\n");
            box.SelectionFont = box.Font;
            box.SelectionColor = Color.Black;
        }

        protected void SubsectionHeader(string text)
        {
            // Bold at the box's own size, with an empty line before the text.
            box.SelectionFont = new Font(box.Font, FontStyle.Bold);
            box.AppendText("\n" + text + "\n");
            box.SelectionFont = box.Font;
        }

        protected void DescriptiveText(string text, int lineLength)
        {
            // The text is wrapped at lineLength characters on word boundaries.
            System.Text.StringBuilder wrapped = new System.Text.StringBuilder();
            foreach (string paragraph in text.Split('\n'))
            {
                // lineStart marks where the current output line begins, so wrapped.Length -
                // lineStart is that line's length so far.
                int lineStart = wrapped.Length;
                foreach (string word in paragraph.Split(' '))
                {
                    // A word moves to a new line when the line's length plus the word's length
                    // exceeds lineLength. The first word of a line is never moved, so a word
                    // longer than lineLength stays whole. With lineLength 10, "aaaa bbbb cc" gives
                    // "aaaa bbbb" (4 + 4 = 8 fits), then "cc" (9 + 2 = 11 does not).
                    if (wrapped.Length - lineStart + word.Length > lineLength && wrapped.Length > lineStart)
                    {
                        wrapped.Append("\n");
                        lineStart = wrapped.Length;
                    }
                    else if (wrapped.Length > lineStart)
                    {
                        wrapped.Append(" ");
                    }
                    wrapped.Append(word);
                }
                wrapped.Append("\n");
            }
            box.SelectionColor = Color.DimGray;
            // The newline added after the last paragraph is dropped; for empty text nothing is
            // appended.
            box.AppendText(wrapped.ToString(0, wrapped.Length - 1));
            box.SelectionColor = Color.Black;
        }

        /// <summary>
        /// Writes a column heading at the given position (pixels) on the current line.
        /// </summary>
        protected void Column(int position, string text)
        {
            // Appends position as one more stop after the existing ones, so stops {30, 200} with
            // position 350 become {30, 200, 350}. The stops stay on the selection and also apply
            // to text appended afterwards.
            int[] tabs = box.SelectionTabs;
            int[] newTabs = new int[tabs.Length + 1];
            tabs.CopyTo(newTabs, 0);
            newTabs[tabs.Length] = position;
            box.SelectionTabs = newTabs;
            box.SelectionFont = new Font(box.Font, FontStyle.Underline);
            box.AppendText("\t" + text);
            box.SelectionFont = box.Font;
        }

        protected void NameVal(string name, string value)
        {
            box.SelectionFont = new Font(box.Font, FontStyle.Bold);
            // Name and value each start with a tab, so they land on the next two tab stops of the
            // current selection.
            box.AppendText("\t" + name + ":");
            box.SelectionFont = box.Font;
            box.AppendText("\t" + value + "\n");
        }

        protected void NameVal(string name, int value)
        {
            // A value of -1 is written as empty, so callers can pass -1 for unknown.
            NameVal(name, value == -1 ? "" : value.ToString());
        }

        protected void NameVal(string name, float value)
        {
            NameVal(name, value.ToString());
        }

        protected void NameVal(string name, double value)
        {
            NameVal(name, value.ToString());
        }

        /// <summary>
        /// Two name/value pairs on one line, which uses four tab stops. As in the int NameVal, -1
        /// values are left blank.
        /// </summary>
        protected void NameValNameVal(string name1, int value1, string name2, int value2)
        {
            box.SelectionFont = new Font(box.Font, FontStyle.Bold);
            box.AppendText("\t" + name1 + ":");
            box.SelectionFont = box.Font;
            box.AppendText("\t" + (value1 == -1 ? "" : value1.ToString()));
            box.SelectionFont = new Font(box.Font, FontStyle.Bold);
            box.AppendText("\t" + name2 + ":");
            box.SelectionFont = box.Font;
            box.AppendText("\t" + (value2 == -1 ? "" : value2.ToString()) + "\n");
        }
    }
}
