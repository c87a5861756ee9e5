/*
 * Lists discharge_main rows for one indicator's flag column, filtered by the numerator or
 * denominator choice, optional exclusions, a key search and stratifier values, with paging and
 * sorting. SetIndicator must run first, since it sets colname, which every query is built around.
 * The window fills its indicator box from GetIndicators, and on each change of indicator or option
 * it calls SetIndicator and FillGrid. The batch constructor calls SetIndicator and then
 * ExportReport. A web caller sets the public fields and calls CountRows, GetRows or ExportReport.
 * CountRows and GetRows share WhereClause, so the count matches the rows GetRows returns over all
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using QUALANIX.Models;

namespace QUALANIX
{
    /// <summary>
    /// Patient (discharge) level report: the discharges of the loaded data that one indicator
    /// flags as numerator cases (flag 1) or counts in its denominator (flag 0 or 1); with
    /// ShowExclusions the discharges it excludes (flag null) are listed too. Shown as a window
    /// from the menu, run to a file in batch mode, and driven by Business.PatientLevelReport.
    /// </summary>
    public class PatientReporting : Form
    {
        /// <summary>
        /// The columns of the report, in order; the indicator flag is added as "flag".
        /// </summary>
        public static readonly string[] ReportColumns = { "row_number", "key_id", "hospid", "age", "sex", "year", "dqtr", "ms_drg", "mdc" };

        public string module;
        public int indicatorNumber;
        public string indicatorName;
        public string colname;
        /// <summary>
        /// Numerator lists rows with flag 1 only; the other choice lists rows whose flag is not
        /// null.
        /// </summary>
        public RecordSelect selection = RecordSelect.Numerator;
        public bool ShowExclusions;
        /// <summary>
        /// Empty means no key search.
        /// </summary>
        public string SearchKey = "";
        /// <summary>
        /// Checked in GetRows against ReportColumns and "flag"; any other name sorts by row_number.
        /// </summary>
        public string SortColumn = "row_number";
        /// <summary>
        /// 1 sorts descending; any other value sorts ascending.
        /// </summary>
        public int SortOrder;
        /// <summary>
        /// Each entry adds an equality filter on its column to the WHERE clause.
        /// </summary>
        public List<SelectedStrat> Strats = new List<SelectedStrat>();
        public bool BatchErrorOccurred;

        private ComboBox IndicatorBox;
        private RadioButton NumeratorBtn;
        private RadioButton DenominatorBtn;
        private CheckBox ExclusionsBox;
        private DataGridView Grid;
        private Button SaveBtn;
        private Label CountLabel;

        /// <summary>
        /// The report window, for the indicators of the generated modules.
        /// </summary>
        public PatientReporting()
        {
            InitializeComponent();
            // Null asks for the indicators of every module.
            List<Dictionary<string, object>> inds = GetIndicators(null);
            foreach (Dictionary<string, object> ind in inds)
            {
                IndicatorBox.Items.Add(ind["module"] + "" + ind["indicator_number"] + " - " + ind["name"]);
            }
            // The list is kept in Tag in the same order as the items, so the selected index leads
            // back to the module and number.
            IndicatorBox.Tag = inds;
            if (IndicatorBox.Items.Count > 0)
            {
                // This is set after Tag, so the SelectedIndexChanged handler finds the list,
                // chooses the indicator and fills the grid.
                IndicatorBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Without the window, for the web interface; the caller sets the choices.
        /// </summary>
        public PatientReporting(bool isWeb)
        {
        }

        /// <summary>
        /// Batch: writes the report of one indicator to filename; BatchErrorOccurred tells whether
        /// it failed.
        /// </summary>
        public PatientReporting(string filename, string module, int indicatorNumber, RecordSelect sel)
        {
            this.selection = sel;
            // If SetIndicator fails the export is not attempted; either failure sets
            // BatchErrorOccurred.
            BatchErrorOccurred = !SetIndicator(module, indicatorNumber) || !ExportReport(filename);
        }

        /// <summary>
        /// Only NumeratorBtn has a CheckedChanged handler. Both radio buttons share the form, so
        /// checking Denominator unchecks Numerator, and that handler switches the selection and
        /// refills the grid. Numerator is checked before the handler is attached, so no query runs
        /// during construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "Patient Level Report";
            this.ClientSize = new Size(800, 560);

            IndicatorBox = new ComboBox();
            IndicatorBox.DropDownStyle = ComboBoxStyle.DropDownList;
            IndicatorBox.Location = new Point(10, 10);
            IndicatorBox.Size = new Size(380, 21);
            IndicatorBox.SelectedIndexChanged += (s, e) =>
            {
                List<Dictionary<string, object>> inds = (List<Dictionary<string, object>>)IndicatorBox.Tag;
                if (inds != null && IndicatorBox.SelectedIndex >= 0)
                {
                    SetIndicator((string)inds[IndicatorBox.SelectedIndex]["module"], (int)inds[IndicatorBox.SelectedIndex]["indicator_number"]);
                    FillGrid();
                }
            };

            NumeratorBtn = new RadioButton();
            NumeratorBtn.Text = "Numerator";
            NumeratorBtn.Location = new Point(400, 10);
            NumeratorBtn.Size = new Size(90, 20);
            NumeratorBtn.Checked = true;
            NumeratorBtn.CheckedChanged += (s, e) => { selection = NumeratorBtn.Checked ? RecordSelect.Numerator : RecordSelect.Denominator; FillGrid(); };

            DenominatorBtn = new RadioButton();
            DenominatorBtn.Text = "Denominator";
            DenominatorBtn.Location = new Point(490, 10);
            DenominatorBtn.Size = new Size(100, 20);

            ExclusionsBox = new CheckBox();
            ExclusionsBox.Text = "Show exclusions";
            ExclusionsBox.Location = new Point(600, 10);
            ExclusionsBox.Size = new Size(120, 20);
            ExclusionsBox.CheckedChanged += (s, e) => { ShowExclusions = ExclusionsBox.Checked; FillGrid(); };

            Grid = new DataGridView();
            Grid.Location = new Point(10, 40);
            Grid.Size = new Size(780, 470);
            Grid.ReadOnly = true;
            Grid.AllowUserToAddRows = false;

            CountLabel = new Label();
            CountLabel.Location = new Point(10, 525);
            CountLabel.Size = new Size(400, 20);

            SaveBtn = new Button();
            SaveBtn.Text = "Save";
            SaveBtn.Location = new Point(700, 520);
            SaveBtn.Click += (s, e) =>
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.InitialDirectory = global.WorkingDirectory;
                    dialog.Filter = "CSV files (*.csv)|*.csv";
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        ExportReport(dialog.FileName);
                    }
                }
            };

            this.Controls.AddRange(new Control[] { IndicatorBox, NumeratorBtn, DenominatorBtn, ExclusionsBox, Grid, CountLabel, SaveBtn });
        }

        private void FillGrid()
        {
            // There is nothing to query until an indicator is chosen.
            if (colname == null)
            {
                return;
            }
            // The grid shows only the first 1000 rows, while the count label gives the total that
            // match.
            Grid.DataSource = GetRows(1, 1000);
            CountLabel.Text = CountRows() + " discharges";
        }

        /// <summary>
        /// The indicators that flag discharges (those with a flag column) of the given modules
        /// (all modules when null), from the indicators table: module, indicator_number, name, colname, has_denominator.
        /// </summary>
        public static List<Dictionary<string, object>> GetIndicators(List<string> modules)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            using (SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
            {
                conn.Open();
                // Only indicators with a flag column are read; module filtering happens below as
                // rows are read, not in SQL.
                SqlCommand cmd = new SqlCommand("SELECT module, indicator_number, name, colname, summarize_den FROM indicators " +
                    " WHERE colname IS NOT NULL ORDER BY module, indicator_number", conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        string mod = rdr["module"].ToString();
                        if (modules != null && !modules.Contains(mod))
                        {
                            continue;
                        }
                        list.Add(new Dictionary<string, object>
                        {
                            { "module", mod },
                            { "indicator_number", Convert.ToInt32(rdr["indicator_number"]) },
                            { "name", rdr["name"].ToString() },
                            { "colname", rdr["colname"].ToString() },
                            { "has_denominator", rdr["summarize_den"].ToString() == "Y" }
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Chooses the indicator; false (and an error in the log) when it is not known.
        /// </summary>
        public bool SetIndicator(string module, int indicatorNumber)
        {
            // The table is read again on each call. The module matches regardless of case, and the
            // stored module takes the table's spelling, so "iqi", 3 sets module to "IQI" when that
            // row exists.
            foreach (Dictionary<string, object> ind in GetIndicators(null))
            {
                if (((string)ind["module"]).Equals(module, StringComparison.OrdinalIgnoreCase) && (int)ind["indicator_number"] == indicatorNumber)
                {
                    this.module = (string)ind["module"];
                    this.indicatorNumber = indicatorNumber;
                    this.indicatorName = (string)ind["name"];
                    this.colname = (string)ind["colname"];
                    return true;
                }
            }
            global.Logger.ShowError("Unknown indicator " + module + indicatorNumber);
            return false;
        }

        /// <summary>
        /// The WHERE clause of the current choices, with its parameters added to cmd.
        /// </summary>
        private string WhereClause(SqlCommand cmd)
        {
            // Closing brackets are doubled so the name stays one bracketed identifier; for
            // example, a]b becomes dm.[a]]b].
            string flag = "dm.[" + colname.Replace("]", "]]") + "]";
            string where = (selection == RecordSelect.Numerator) ? flag + " = 1" : flag + " IS NOT NULL";
            if (ShowExclusions)
            {
                where = "(" + where + " OR " + flag + " IS NULL)";
            }
            if (!String.IsNullOrEmpty(SearchKey))
            {
                where += " AND dm.key_id LIKE @search";
                // The parameter goes into cmd, so WhereClause must be called once for each new
                // command, as CountRows and GetRows do.
                cmd.Parameters.AddWithValue("@search", "%" + SearchKey + "%");
            }
            for (int i = 0; i < Strats.Count; i++)
            {
                where += " AND CAST(dm.[" + Strats[i].StratName.Replace("]", "]]") + "] AS varchar(100)) = @strat" + i;
                // Each stratifier becomes @strat0, @strat1 and so on. Its column is compared as
                // varchar(100) text, and a null value is compared with an empty string.
                cmd.Parameters.AddWithValue("@strat" + i, Strats[i].StratValue ?? "");
            }
            return " WHERE " + where;
        }

        public int CountRows()
        {
            using (SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandTimeout = global.options.QueryLongTimeout;
                cmd.CommandText = "SELECT COUNT(*) FROM discharge_main dm" + WhereClause(cmd);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// One page of the report (page counts from 1); rowsPerPage 0 gives all rows.
        /// </summary>
        public DataTable GetRows(int page, int rowsPerPage)
        {
            DataTable table = new DataTable("report");
            using (SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandTimeout = global.options.QueryLongTimeout;
                // Only the report columns and "flag" reach the ORDER BY text.
                string sortColumn = Array.IndexOf(ReportColumns, SortColumn) >= 0 || SortColumn == "flag" ? SortColumn : "row_number";
                // The flag is cast to int and returned as "flag". When sorting by anything but
                // row_number, row_number is added as a second key, so rows with equal values keep
                // a fixed order between pages. SortColumn "age" with SortOrder 1 gives ORDER BY
                // dm.age DESC, dm.row_number.
                string query = "SELECT dm." + String.Join(", dm.", ReportColumns) +
                    ", CAST(dm.[" + colname.Replace("]", "]]") + "] AS int) AS flag" +
                    " FROM discharge_main dm" + WhereClause(cmd) +
                    " ORDER BY " + (sortColumn == "flag" ? "flag" : "dm." + sortColumn) + (SortOrder == 1 ? " DESC" : " ASC") +
                    (sortColumn == "row_number" ? "" : ", dm.row_number");
                if (rowsPerPage > 0)
                {
                    query += " OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY";
                    // Pages below 1 count as the first; page 3 with 1000 rows per page skips 2000
                    // and takes 1000. OFFSET FETCH relies on the ORDER BY built above.
                    cmd.Parameters.AddWithValue("@skip", Math.Max(0, page - 1) * rowsPerPage);
                    cmd.Parameters.AddWithValue("@take", rowsPerPage);
                }
                cmd.CommandText = query;
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(table);
                }
            }
            return table;
        }

        /// <summary>
        /// Writes the whole report as comma separated values; false (error logged) on failure.
        /// </summary>
        public bool ExportReport(string filename)
        {
            try
            {
                // rowsPerPage 0 leaves out OFFSET and FETCH, so every matching row is written.
                DataTable table = GetRows(1, 0);
                using (StreamWriter writer = new StreamWriter(filename, false))
                {
                    // The first line names the indicator and the choice; the column headings
                    // follow on the next line.
                    writer.WriteLine("Patient level report: " + module + indicatorNumber + " " + indicatorName + ", " + selection + (ShowExclusions ? ", with exclusions" : ""));
                    List<string> cells = new List<string>();
                    foreach (DataColumn col in table.Columns)
                    {
                        cells.Add(col.ColumnName);
                    }
                    writer.WriteLine(String.Join(",", cells));
                    foreach (DataRow row in table.Rows)
                    {
                        cells.Clear();
                        foreach (object value in row.ItemArray)
                        {
                            string s = (value == DBNull.Value) ? "" : value.ToString();
                            // A value holding a comma, quote or newline is quoted with its quotes
                            // doubled, so He said "no" becomes "He said ""no""".
                            cells.Add(s.IndexOfAny(new char[] { ',', '"', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s);
                        }
                        writer.WriteLine(String.Join(",", cells));
                    }
                }
                global.Logger.Log("Saved patient level report " + filename + " (" + table.Rows.Count + " discharges)");
                return true;
            }
            catch (Exception ex)
            {
                // Any failure of the query or the file write lands here, and the caller gets
                // false.
                global.Logger.ShowError("Could not save the patient level report to " + filename, ex);
                return false;
            }
        }
    }
}
