/*
 * Shows the newest report of the current target in a paged grid and writes it to CSV. The
 * constructor runs LoadReport, which reads the report's header row and its indicator list, then
 * fills reportTable through LongQuery or WideQuery according to the layout stored with the report;
 * FillDataGrid then copies one page of that table into GridDataSet and the grid. The two query
 * builders also fill headers, and LongQuery fills rateColumns, which FillDataGrid and ExportReport
 * use for column titles and number formats, so a query builder must run first. Paging state is
 * rowsPerPage, currentPage and numPages, kept in range by SetCurrentPage. When no report exists,
 * report stays null, reportTable stays empty and the title says so.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using QUALANIX.API;

namespace QUALANIX
{
    /// <summary>
    /// Wizard screen that shows the latest generated report of the current target (global.Target):
    /// its header from report_list and its rows from report_data (report_data_[target] when the
    /// indicators are in columns), a page at a time in a grid. A ReportFilter narrows the rows to
    /// one indicator and/or one hospital or county stratum. ExportReport writes all the report's
    /// rows to a CSV file.
    /// </summary>
    public class StratifiedReports : QIScreen
    {
        /// <summary>
        /// Header labels filled by LoadReport; ExportReport copies the text of all but RowsInReport
        /// into the CSV header.
        /// </summary>
        public System.Windows.Forms.Label ReportTitle;
        public System.Windows.Forms.Label SourceData;
        public System.Windows.Forms.Label DateCreated;
        public System.Windows.Forms.Label RowsInReport;
        public System.Windows.Forms.Label RatesPer;
        /// <summary>The view shown: all indicators, or the one the filter picked</summary>
        public System.Windows.Forms.ComboBox ReportSelector;
        /// <summary>
        /// Holds the paging and export buttons; LoadReport turns ExportSelected on or off.
        /// </summary>
        public ReportButtons ReportButtons;
        private System.Windows.Forms.DataGrid ReportGrid;

        /// <summary>The page shown; Tables[0] holds its rows</summary>
        public DataSet GridDataSet = new DataSet();
        /// <summary>The grid's column styles: header texts and number formats</summary>
        public DataGridTableStyle tableStyle = new DataGridTableStyle();

        /// <summary>
        /// Rows per grid page: the option when it is positive, otherwise 20; SetCurrentPage can
        /// replace it.
        /// </summary>
        public int rowsPerPage;
        /// <summary>The page shown, from 0</summary>
        public int currentPage = 0;
        /// <summary>
        /// Recomputed by SetCurrentPage; 0 when the report has no rows.
        /// </summary>
        public int numPages = 0;

        /// <summary>
        /// May be null; then no indicator or stratum condition is added and the selector starts at
        /// All Indicators.
        /// </summary>
        private ReportFilter filter;
        /// <summary>
        /// Null until LoadReport finds a report_list row for the target.
        /// </summary>
        private Report report;
        /// <summary>All the report's rows (after the filter)</summary>
        private DataTable reportTable;
        /// <summary>Column name to header text, and the rate columns (shown with decimals)</summary>
        private Hashtable headers = new Hashtable();
        /// <summary>
        /// Filled only by LongQuery; for wide reports it stays empty and IsRate goes by column type
        /// instead.
        /// </summary>
        private ArrayList rateColumns = new ArrayList();

        /// <summary>
        /// Parallel arrays: rateNames[r] is shown under rateHeaders[r], and LongQuery's shown array
        /// uses the same order, so all three must change together.
        /// </summary>
        private static string[] rateNames = { "observed_rate", "expected_rate", "risk_adjusted_rate", "smoothed_rate",
            "oe_ratio", "pop_rate", "observed_ci_low", "observed_ci_high", "risk_adj_ci_low", "risk_adj_ci_high" };
        private static string[] rateHeaders = { "Observed Rate", "Expected Rate", "Risk-Adjusted Rate", "Smoothed Rate",
            "O/E Ratio", "Reference Population Rate", "Observed CI Low", "Observed CI High", "Risk-Adjusted CI Low", "Risk-Adjusted CI High" };

        /// <summary>
        /// Without a filter the whole report is shown.
        /// </summary>
        public StratifiedReports() : this(null)
        {
        }

        public StratifiedReports(ReportFilter filter)
        {
            this.filter = filter;
            InitializeComponent();
            helpPage = Help.View_Report;
            rowsPerPage = global.options.RowPerReportPage > 0 ? global.options.RowPerReportPage : 20;

            // LoadReport must run before FillDataGrid, since the grid is built from reportTable
            // and from the headers and rate columns the queries set.
            LoadReport();
            FillDataGrid();
        }

        /// <summary>
        /// Reads the latest report of the target and all its rows.
        /// </summary>
        private void LoadReport()
        {
            // The string also becomes Report.target, which WideQuery uses as the table suffix.
            string target = (global.Target == Target.Area) ? "Area" : "Provider";
            SqlConnection conn = null;
            SqlDataReader dr = null;
            // Kept current so the SQL error handler can log the query that failed.
            string query = "not set";
            reportTable = new DataTable("Report");
            // Disabled first so it stays off when no report is found or a query fails.
            ReportButtons.ExportSelected.Enabled = false;

            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // TOP 1 with this ordering takes the latest report, with id breaking ties between
                // reports of the same date; strat_1_name is at ordinal 14, which the loop below
                // relies on.
                query = "SELECT TOP 1 id, name, num_strats, date_generated, source_data_filename, "
                    + " has_expected_rates, has_risk_adj_rates, has_smoothed_rates, has_conf_interval, "
                    + " has_oe_ratio, has_pop_rates, indicators_as_columns, show_indicator_names, rates_per, "
                    + " strat_1_name, strat_2_name, strat_3_name, strat_4_name, strat_5_name, "
                    + " strat_6_name, strat_7_name, strat_8_name, strat_9_name, strat_10_name "
                    + " FROM report_list WHERE target = @target ORDER BY date_generated DESC, id DESC";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                cmd.Parameters.AddWithValue("@target", target);
                dr = cmd.ExecuteReader();
                string sourceFile = null;
                if (dr.Read())
                {
                    report = new Report(Convert.ToInt32(dr["id"]), TextOf(dr["name"]), target);
                    // A null num_strats means no stratifier columns; a null date shows as
                    // DateTime.MinValue.
                    report.numStrats = dr["num_strats"] == DBNull.Value ? 0 : Convert.ToInt32(dr["num_strats"]);
                    report.createdDate = dr["date_generated"] == DBNull.Value ? DateTime.MinValue : (DateTime)dr["date_generated"];
                    sourceFile = TextOf(dr["source_data_filename"]);
                    report.hasExpectedRates = Yes(dr["has_expected_rates"]);
                    report.hasRiskAdjRates = Yes(dr["has_risk_adj_rates"]);
                    report.hasSmoothedRates = Yes(dr["has_smoothed_rates"]);
                    report.hasConfInterval = Yes(dr["has_conf_interval"]);
                    report.hasOERatio = Yes(dr["has_oe_ratio"]);
                    report.hasPopRates = Yes(dr["has_pop_rates"]);
                    report.indicatorsAsColumns = Yes(dr["indicators_as_columns"]);
                    report.showIndicatorNames = Yes(dr["show_indicator_names"]);
                    // A null rates_per is taken as 1, which the label below shows as Raw rates.
                    report.ratesPer = dr["rates_per"] == DBNull.Value ? 1 : Convert.ToInt32(dr["rates_per"]);
                    report.strats = new string[global.MAXSTRATS];
                    // strats[0] holds strat_1_name; global.MAXSTRATS must not exceed the ten name
                    // columns selected.
                    for (int i = 0; i < global.MAXSTRATS; i++)
                    {
                        report.strats[i] = dr.IsDBNull(14 + i) ? null : dr.GetString(14 + i);
                    }
                }
                // Closed and cleared before the next command runs on the same connection, so the
                // finally block does not close it again.
                dr.Close();
                dr = null;

                // No row for this target: the grid stays empty, and the finally block still closes
                // the connection.
                if (report == null)
                {
                    ReportTitle.Text = "No " + target + " report has been generated";
                    global.Logger.Log(ReportTitle.Text);
                    return;
                }

                ReportTitle.Text = report.name;
                SourceData.Text = sourceFile;
                DateCreated.Text = report.createdDate.ToString();
                // E.g. rates_per 1000 shows Rates per 1000; 1 or less shows Raw rates.
                RatesPer.Text = report.ratesPer > 1 ? "Rates per " + report.ratesPer : "Raw rates";

                // Entry 0 is the unfiltered view; each indicator in the report follows in module
                // and number order.
                ReportSelector.Items.Add("All Indicators");
                query = "SELECT DISTINCT rd.module, rd.indicator_number, ind.name FROM report_data rd "
                    + " JOIN indicators ind ON ind.module = rd.module AND ind.indicator_number = rd.indicator_number "
                    + " WHERE rd.report_id = @id ORDER BY rd.module, rd.indicator_number";
                cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                cmd.Parameters.AddWithValue("@id", report.id);
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string item = dr["module"].ToString() + dr["indicator_number"].ToString() + ": " + TextOf(dr["name"]);
                    ReportSelector.Items.Add(item);
                    // Selects the entry for the filter's module and number; if none matches, the
                    // check below falls back to All Indicators.
                    if (IndicatorFilter() && filter.Module == dr["module"].ToString() && filter.IndicatorNumber == Convert.ToInt32(dr["indicator_number"]))
                    {
                        ReportSelector.SelectedIndex = ReportSelector.Items.Count - 1;
                    }
                }
                dr.Close();
                dr = null;
                if (ReportSelector.SelectedIndex < 0)
                {
                    ReportSelector.SelectedIndex = 0;
                }

                // Both builders also fill headers, which the grid and the export read.
                cmd = report.indicatorsAsColumns ? WideQuery(conn) : LongQuery(conn);
                query = cmd.CommandText;
                cmd.CommandTimeout = global.options.QueryLongTimeout;
                new SqlDataAdapter(cmd).Fill(reportTable);
                // Every row carries the same report_id, so the column is dropped from view and
                // export.
                if (reportTable.Columns.Contains("report_id"))
                {
                    reportTable.Columns.Remove("report_id");
                }
                // The count is after any filter, since the queries already applied it.
                RowsInReport.Text = reportTable.Rows.Count.ToString();

                // Composite measures are built from the risk-adjusted rates of a provider report.
                cmd = new SqlCommand("SELECT count(*) FROM composites WHERE is_selected = 'Y'", conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                ReportButtons.ExportSelected.Enabled = target == "Provider" && report.hasRiskAdjRates
                    && Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
            catch (SqlException ex)
            {
                // Errors are shown and the screen still opens with whatever was read so far.
                global.Logger.ShowSQLError(query, ex);
            }
            catch (Exception ex)
            {
                global.Logger.ShowError(ex);
            }
            finally
            {
                // Closes whatever the try left open, after an early return or an exception as
                // well.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }

        private bool IndicatorFilter()
        {
            // Needs both a module and a positive indicator number; otherwise no indicator
            // condition applies.
            return filter != null && !String.IsNullOrEmpty(filter.Module) && filter.IndicatorNumber > 0;
        }

        /// <summary>
        /// The filter's hospital or county stratum, as a condition on strat1..strat10.
        /// </summary>
        private string StratFilter(SqlCommand cmd, string alias)
        {
            // stratNo picks which of strat1..strat10 is compared; a value out of range adds no
            // condition.
            if (filter == null || filter.stratNo < 1 || filter.stratNo > global.MAXSTRATS)
            {
                return "";
            }
            // A hospital ID wins over a county FIPS code when both are set.
            string value = !String.IsNullOrEmpty(filter.HospitalID) ? filter.HospitalID : filter.CountyFIPS;
            if (String.IsNullOrEmpty(value))
            {
                return "";
            }
            // The value goes in as a parameter; only the range-checked column number enters the
            // text, e.g. stratNo 2 with alias rd. gives AND rd.strat2 = @stratValue.
            cmd.Parameters.AddWithValue("@stratValue", value);
            return " AND " + alias + "strat" + filter.stratNo + " = @stratValue";
        }

        /// <summary>
        /// One row per indicator and stratum, from report_data.
        /// </summary>
        private SqlCommand LongQuery(SqlConnection conn)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // Columns and headers are built in select order: module and indicator, the name if
            // shown, strata, counts, rates, then sort_order.
            string columns = "rd.module, rd.indicator_number";
            headers["module"] = "Module";
            headers["indicator_number"] = "Indicator";
            if (report.showIndicatorNames)
            {
                columns += ", ind.name";
                headers["name"] = "Indicator Name";
            }
            string order = "rd.module, rd.indicator_number, rd.is_total_row";
            // Only the report's own stratifiers are selected, capped at MAXSTRATS; a null name
            // gets a header such as Stratifier 3.
            for (int i = 1; i <= report.numStrats && i <= global.MAXSTRATS; i++)
            {
                columns += ", rd.strat" + i;
                headers["strat" + i] = report.strats[i - 1] ?? ("Stratifier " + i);
                order += ", rd.strat" + i;
            }
            columns += ", rd.observed_numerator, rd.observed_denominator";
            headers["observed_numerator"] = "Observed Numerator";
            headers["observed_denominator"] = "Observed Denominator";
            // Flags in rateNames order: the observed rate always shows, the observed CI pair needs
            // intervals, and the risk-adjusted CI pair needs intervals and risk-adjusted rates.
            bool[] shown = { true, report.hasExpectedRates, report.hasRiskAdjRates, report.hasSmoothedRates,
                report.hasOERatio, report.hasPopRates, report.hasConfInterval, report.hasConfInterval,
                report.hasConfInterval && report.hasRiskAdjRates, report.hasConfInterval && report.hasRiskAdjRates };
            for (int r = 0; r < rateNames.Length; r++)
            {
                if (shown[r])
                {
                    columns += ", rd." + rateNames[r];
                    headers[rateNames[r]] = rateHeaders[r];
                    // Recorded so FillDataGrid formats these columns with the report precision.
                    rateColumns.Add(rateNames[r]);
                }
            }

            columns += ", rd.sort_order";
            headers["sort_order"] = "Row";

            string where = " WHERE rd.report_id = @id";
            cmd.Parameters.AddWithValue("@id", report.id);
            if (IndicatorFilter())
            {
                where += " AND rd.module = @module AND rd.indicator_number = @ind";
                cmd.Parameters.AddWithValue("@module", filter.Module);
                cmd.Parameters.AddWithValue("@ind", filter.IndicatorNumber);
            }
            where += StratFilter(cmd, "rd.");
            // The left join keeps rows whose indicator has no row in indicators, with a null name;
            // rows follow sort_order, then module, indicator, total-row flag and strata.
            cmd.CommandText = "SELECT " + columns + " FROM report_data rd "
                + " LEFT OUTER JOIN indicators ind ON ind.module = rd.module AND ind.indicator_number = rd.indicator_number "
                + where + " ORDER BY rd.sort_order, " + order;
            return cmd;
        }

        /// <summary>
        /// One row per stratum with every indicator's columns, from report_data_[target].
        /// </summary>
        private SqlCommand WideQuery(SqlConnection conn)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Parameters.AddWithValue("@id", report.id);
            // Only the stratum filter applies here; no indicator condition is added.
            string order = "is_total_row";
            for (int i = 1; i <= report.numStrats && i <= global.MAXSTRATS; i++)
            {
                headers["strat" + i] = report.strats[i - 1] ?? ("Stratifier " + i);
                order += ", strat" + i;
            }
            // SELECT * brings every column under its own name, so only the strat columns get
            // headers; report_id is removed by LoadReport.
            cmd.CommandText = "SELECT * FROM report_data_" + report.target + " WHERE report_id = @id"
                + StratFilter(cmd, "") + " ORDER BY " + order;
            return cmd;
        }

        /// <summary>
        /// Sets the page size (when positive) and the page to show (from 0); the page is kept
        /// within the report.
        /// </summary>
        public void SetCurrentPage(int rowsPerPage, int page)
        {
            if (rowsPerPage > 0)
            {
                this.rowsPerPage = rowsPerPage;
            }
            int rows = reportTable == null ? 0 : reportTable.Rows.Count;
            // Ceiling division: 45 rows at 20 per page give 3 pages; 0 rows give 0.
            numPages = (rows + this.rowsPerPage - 1) / this.rowsPerPage;
            // E.g. asking for page 5 of 3 gives page 2; with no pages numPages - 1 is -1 and Max
            // keeps the page at 0.
            currentPage = Math.Max(0, Math.Min(page, numPages - 1));
        }

        /// <summary>
        /// Puts the current page's rows into GridDataSet and the grid, with a column style per
        /// column (rates with the report precision).
        /// </summary>
        public void FillDataGrid()
        {
            SetCurrentPage(rowsPerPage, currentPage);
            // Clone copies the columns but not the rows, so the page keeps reportTable's schema.
            DataTable page = (reportTable == null) ? new DataTable("Report") : reportTable.Clone();
            page.TableName = "Report";
            if (reportTable != null)
            {
                // E.g. page 2 at 20 rows per page copies rows 40 to 59, or fewer on the last page.
                int first = currentPage * rowsPerPage;
                for (int r = first; r < reportTable.Rows.Count && r < first + rowsPerPage; r++)
                {
                    page.ImportRow(reportTable.Rows[r]);
                }
            }
            GridDataSet = new DataSet();
            GridDataSet.Tables.Add(page);

            tableStyle = new DataGridTableStyle();
            // The grid applies the style only when MappingName matches the bound table's name,
            // Report.
            tableStyle.MappingName = page.TableName;
            foreach (DataColumn column in page.Columns)
            {
                DataGridTextBoxColumn style = new DataGridTextBoxColumn();
                style.MappingName = column.ColumnName;
                style.HeaderText = headers.ContainsKey(column.ColumnName) ? (string)headers[column.ColumnName] : column.ColumnName;
                if (IsRate(column))
                {
                    // E.g. ReportPrecision 2 gives format N2, so 0.12345 shows as 0.12.
                    style.Format = "N" + global.options.ReportPrecision;
                }
                tableStyle.GridColumnStyles.Add(style);
            }

            // Cleared so only this page's style is registered with the grid.
            ReportGrid.TableStyles.Clear();
            ReportGrid.TableStyles.Add(tableStyle);
            ReportGrid.DataSource = page;
            // Shows Page 1 of 1 for an empty report, where numPages is 0.
            ReportButtons.NowShowing.Text = "Page " + (currentPage + 1) + " of " + Math.Max(numPages, 1);
        }

        private bool IsRate(DataColumn column)
        {
            // Wide tables have no rateColumns list, so every double or float column is formatted
            // as a rate; other types keep the default format.
            if (report != null && report.indicatorsAsColumns)
            {
                return column.DataType == typeof(double) || column.DataType == typeof(float);
            }
            return rateColumns.Contains(column.ColumnName);
        }

        /// <summary>
        /// Run from the command line (-PROVIDERREPORT/-AREAREPORT file), the screen is not shown: the
        /// report goes to the batch file name and the wizard moves on.
        /// </summary>
        public override bool DoScreenAutoNextResponse()
        {
            // Returning false leaves the screen to be shown as usual.
            if (!global.BatchMode || string.IsNullOrEmpty(global.options.BatchFilename))
                return false;
            // ExportReport reports its own errors, so the wizard moves on even when the export
            // fails.
            ExportReport(global.options.BatchFilename);
            return true;
        }

        /// <summary>
        /// Writes all the report's rows to a CSV file, after the report header when the option to
        /// export it is on. Errors go to the session log.
        /// </summary>
        public void ExportReport(string fileName)
        {
            try
            {
                if (report == null || reportTable == null)
                {
                    global.Logger.ShowError("There is no report to export");
                    return;
                }
                // false overwrites any existing file; Encoding.UTF8 writes a byte-order mark
                // first.
                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    if (global.options.IncludeHeaderInExportedFiles)
                    {
                        sw.WriteLine(Csv(ReportTitle.Text));
                        sw.WriteLine(Csv("Source data: " + SourceData.Text));
                        sw.WriteLine(Csv("Created: " + DateCreated.Text));
                        sw.WriteLine(Csv(RatesPer.Text));
                        sw.WriteLine();
                    }
                    StringBuilder line = new StringBuilder();
                    foreach (DataColumn column in reportTable.Columns)
                    {
                        // The CSV header row uses the grid's titles, falling back to the column
                        // name.
                        line.Append(line.Length > 0 ? "," : "").Append(Csv(headers.ContainsKey(column.ColumnName) ? (string)headers[column.ColumnName] : column.ColumnName));
                    }
                    sw.WriteLine(line.ToString());
                    foreach (DataRow row in reportTable.Rows)
                    {
                        line.Length = 0;
                        for (int c = 0; c < reportTable.Columns.Count; c++)
                        {
                            // Invariant culture writes decimals with a dot, keeping them apart
                            // from the comma separator; nulls become empty fields.
                            line.Append(c > 0 ? "," : "").Append(Csv(row[c] == DBNull.Value ? "" : Convert.ToString(row[c], System.Globalization.CultureInfo.InvariantCulture)));
                        }
                        sw.WriteLine(line.ToString());
                    }
                }
                global.Logger.Log("Exported " + reportTable.Rows.Count + " report rows to " + fileName);
            }
            catch (Exception ex)
            {
                global.Logger.ShowError("Exporting the report to " + fileName, ex);
            }
        }

        private static string Csv(string value)
        {
            // Quotes only fields with a comma, quote or line break and doubles inner quotes: a"b
            // becomes "a""b"; null becomes an empty field.
            if (value == null)
            {
                return "";
            }
            if (value.IndexOfAny(new char[] { ',', '"', '\n', '\r' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        private static string TextOf(object value)
        {
            // DBNull becomes null; any other value becomes its string.
            return value == DBNull.Value ? null : value.ToString();
        }

        private static bool Yes(object value)
        {
            // Only the exact string Y counts; null, N, lowercase y or anything else is false.
            return value != DBNull.Value && "Y".Equals(value.ToString());
        }

        private void ReportButtons_NextBtn_Click(object sender, EventArgs e)
        {
            // SetCurrentPage clamps, so Next on the last page redraws the same page.
            SetCurrentPage(rowsPerPage, currentPage + 1);
            FillDataGrid();
        }

        private void ReportButtons_BackBtn_Click(object sender, EventArgs e)
        {
            // Back on the first page stays on page 0.
            SetCurrentPage(rowsPerPage, currentPage - 1);
            FillDataGrid();
        }

        private void ReportButtons_ExportAllBtn_Click(object sender, EventArgs e)
        {
            // Cancel writes nothing; report.csv is only the suggested name.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "CSV files (*.csv)|*.csv";
            dialog.FileName = "report.csv";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                ExportReport(dialog.FileName);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Lays out the header labels in a row, then the selector, grid and paging bar;
        /// ReportButtons' Next and Back page the grid and are separate from the wizard's Buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.ReportTitle = new System.Windows.Forms.Label();
            this.SourceData = new System.Windows.Forms.Label();
            this.DateCreated = new System.Windows.Forms.Label();
            this.RowsInReport = new System.Windows.Forms.Label();
            this.RatesPer = new System.Windows.Forms.Label();
            this.ReportSelector = new System.Windows.Forms.ComboBox();
            this.ReportButtons = new QUALANIX.ReportButtons();
            this.ReportGrid = new System.Windows.Forms.DataGrid();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // ReportTitle
            // 
            this.ReportTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.ReportTitle.Location = new System.Drawing.Point(10, 5);
            this.ReportTitle.Name = "ReportTitle";
            this.ReportTitle.Size = new System.Drawing.Size(740, 22);
            // 
            // SourceData
            // 
            this.SourceData.Location = new System.Drawing.Point(10, 30);
            this.SourceData.Name = "SourceData";
            this.SourceData.Size = new System.Drawing.Size(360, 18);
            // 
            // DateCreated
            // 
            this.DateCreated.Location = new System.Drawing.Point(380, 30);
            this.DateCreated.Name = "DateCreated";
            this.DateCreated.Size = new System.Drawing.Size(180, 18);
            // 
            // RowsInReport
            // 
            this.RowsInReport.Location = new System.Drawing.Point(570, 30);
            this.RowsInReport.Name = "RowsInReport";
            this.RowsInReport.Size = new System.Drawing.Size(80, 18);
            // 
            // RatesPer
            // 
            this.RatesPer.Location = new System.Drawing.Point(660, 30);
            this.RatesPer.Name = "RatesPer";
            this.RatesPer.Size = new System.Drawing.Size(100, 18);
            // 
            // ReportSelector
            // 
            this.ReportSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ReportSelector.Location = new System.Drawing.Point(10, 52);
            this.ReportSelector.Name = "ReportSelector";
            this.ReportSelector.Size = new System.Drawing.Size(400, 21);
            // 
            // ReportGrid
            // 
            this.ReportGrid.DataMember = "";
            this.ReportGrid.Location = new System.Drawing.Point(10, 80);
            this.ReportGrid.Name = "ReportGrid";
            this.ReportGrid.ReadOnly = true;
            this.ReportGrid.Size = new System.Drawing.Size(750, 330);
            // 
            // ReportButtons
            // 
            this.ReportButtons.Location = new System.Drawing.Point(0, 415);
            this.ReportButtons.Name = "ReportButtons";
            this.ReportButtons.Size = new System.Drawing.Size(764, 30);
            this.ReportButtons.NextBtn.Click += new System.EventHandler(this.ReportButtons_NextBtn_Click);
            this.ReportButtons.BackBtn.Click += new System.EventHandler(this.ReportButtons_BackBtn_Click);
            this.ReportButtons.ExportAllBtn.Click += new System.EventHandler(this.ReportButtons_ExportAllBtn_Click);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.ReportButtons);
            this.WorkArea.Controls.Add(this.ReportGrid);
            this.WorkArea.Controls.Add(this.ReportSelector);
            this.WorkArea.Controls.Add(this.RatesPer);
            this.WorkArea.Controls.Add(this.RowsInReport);
            this.WorkArea.Controls.Add(this.DateCreated);
            this.WorkArea.Controls.Add(this.SourceData);
            this.WorkArea.Controls.Add(this.ReportTitle);
            this.WorkArea.Size = new System.Drawing.Size(770, 484);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 532);
            this.Buttons.Size = new System.Drawing.Size(770, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(770, 46);
            // 
            // StratifiedReports
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(770, 564);
            this.Name = "StratifiedReports";
            this.Text = "View Report";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
