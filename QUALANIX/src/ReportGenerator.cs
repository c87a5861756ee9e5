/*
 * Builds area and provider indicator reports in a SQL Server database from a wizard screen, with
 * progress shown on labels as the work runs. The first paint starts a worker thread that runs Run.
 * Run opens one connection, empties the staging and report tables, loads the selected indicators,
 * and then builds the area report and the provider report. Each report gets a header row in
 * report_list with a fresh id. Each indicator then gets an INSERT…SELECT into report_data, built
 * by joining SQL fragments derived from the stratifiers table. Once a report's rows are written,
 * CalculateAllRates runs a fixed chain of UPDATEs over that report id. The indicator list and the
 * two indicator counters are set once by GetIndicators and drive every later step.
 */
namespace QUALANIX
{

    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Threading;
    using System.Data.SqlClient;


    /// <summary>
    /// Wizard screen that generates reports with no user input once shown. All database work
    /// happens on a thread started from the first Paint event, and the Next button stays disabled
    /// until Run reaches its end.
    /// </summary>
    public class ReportGenerator : GWizardScreen
    {
        private System.Windows.Forms.Label ProgressLabel;
        private System.Windows.Forms.PictureBox PrettySidePicture;
        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.GroupBox ProgressBox;
        /// <summary>
        /// Shows one character of spinnerChars; Spin advances it between queries so the user sees
        /// activity during long statements.
        /// </summary>
        private System.Windows.Forms.Label WorkingSpinner;
        private System.Windows.Forms.Label WhatIsThisScreenFor;
        private System.Windows.Forms.Label ReportLabel;
        private System.Windows.Forms.Label IndicatorsLabel;
        private System.Windows.Forms.Label StratsLabel;
        /// <summary>
        /// The Show* labels are rewritten by the worker thread as it moves through reports,
        /// indicators and steps; Run sets them back to "-" when it finishes.
        /// </summary>
        private System.Windows.Forms.Label ShowReport;
        private System.Windows.Forms.Label ShowIndicator;
        private System.Windows.Forms.Label ShowStatus;
        private System.Windows.Forms.Label ShowStratifiers;
        private System.Windows.Forms.Label CurrentIndicatorLabel;
        private System.Windows.Forms.Label ShowIndicatorProgress;
        /// <summary>
        /// Filled by GetIndicators inside Run; both build methods walk the whole list and pick
        /// indicators by their provider or area flag.
        /// </summary>
        ArrayList indicators;

        /// <summary>
        /// Static, so it is built by the first BuildAreaReports call and shared by every later
        /// instance. It maps an area stratifier name to the case number used by the switch in
        /// BuildAreaReports, so the keys must match the names in the stratifiers table exactly.
        /// </summary>
        private static Hashtable areaStratifierTypes;

        /// <summary>
        /// Cycles spinnerIndex through 0..3; from index 3 the modulo wraps to 0 and shows "-"
        /// again.
        /// </summary>
        protected void Spin()
        {
            spinnerIndex = (spinnerIndex + 1) % spinnerChars.Length;
            WorkingSpinner.Text = spinnerChars[spinnerIndex];
        }

        /// <summary>
        /// Blanks the spinner so a finished or failed run shows no activity mark.
        /// </summary>
        private void SpinStop()
        {
            WorkingSpinner.Text = "";
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Passed to TrimStart/TrimEnd, which strip any run of commas and spaces from the end. For
        /// example "Age, Sex, " becomes "Age, Sex", and ", DQTR, year" becomes "DQTR, year".
        /// </summary>
        private char[] commaspace = new char[] { ',', ' ' };

        /// <summary>
        /// Set by painter so that only the first Paint event starts the worker thread; later
        /// repaints return at once.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Incremented by GetIndicators for each selected indicator flagged as provider (or area).
        /// Run skips a report type whose count is zero.
        /// </summary>
        private Int32 numProviderIndicators = 0;
        private Int32 numAreaIndicators = 0;
        /// <summary>
        /// Chosen by the two-argument constructor; Run builds a report type only when its flag is
        /// set and it has at least one indicator.
        /// </summary>
        private bool MakeProvider = true;
        private bool MakeArea = true;
        /// <summary>
        /// Four frames shown in order by Spin.
        /// </summary>
        private string[] spinnerChars = { "-", "\\", "|", "/" };
        private int spinnerIndex = 0;
        protected int rowsRead = 0;
        private int defx = global.MAXCOLS;

        /// <summary>
        /// Default screen that asks for both report types. It sets the help page, fills the
        /// progress panel and hooks Paint so that generation starts once the form is first drawn.
        /// </summary>
        public ReportGenerator()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            helpPage = Help.Generating_Report;
            ReportWizardProgress();
            Paint += new System.Windows.Forms.PaintEventHandler(painter); 
		}

        /// <summary>
        /// Same as the default constructor, but the caller picks which report types to build. A
        /// type that is asked for is still skipped when no selected indicator targets it.
        /// </summary>
        public ReportGenerator(bool makeProvider, bool makeArea)
        {
            MakeProvider = makeProvider;
            MakeArea = makeArea;
            InitializeComponent();
            
            helpPage = Help.Generating_Report;
            ReportWizardProgress();
            Paint += new System.Windows.Forms.PaintEventHandler(painter);
        }

        /// <summary>
        /// Entry point of the worker thread. Steps run in a fixed order: clear old tables, read
        /// indicators, build the area report, build the provider report, then reset the labels.
        /// When both reports are built, the area header is written first, so the provider report
        /// gets the higher id.
        /// </summary>
        public void Run()
        {
            // Keeps the user from leaving the screen while tables are being rewritten; it is
            // enabled again only on the success path below.
            Buttons.NextBtn.Enabled = false;

            // The connection string is kept in a protected form and decoded by a global helper.
            // This one connection is passed to every step, and each step reopens it if it finds it
            // closed.
            SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            try
            {
                // When the open fails, the error is shown, the spinner cleared and Run returns
                // with Next still disabled.
                conn.Open();
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError("Connecting to the database", expt);
                SpinStop();
                return;
            }

            ShowReport.Text = "Clearing Previous Report";
            // Must come before SetupHeader. Once report_list is emptied, MAX(id) is NULL, so the
            // first report of this run gets id 1.
            ClearOldReports(conn);

            ShowReport.Text = "Getting Indicator Defs";
            // Besides the list, this call sets numAreaIndicators and numProviderIndicators, which
            // the two tests below read.
            indicators = GetIndicators(conn);

            if (MakeArea && numAreaIndicators > 0)
            {
                ShowReport.Text = "Area";
                BuildAreaReports(conn);
            }

            if (MakeProvider && numProviderIndicators > 0)
            {
                ShowReport.Text = "Provider";
                BuildProviderReports(conn);
            }

            // Reached even if a build method logged an error, because those methods catch their
            // own exceptions.
            ShowReport.Text = "Completed";
            ShowStratifiers.Text = "-";
            ShowStatus.Text = "-";
            ShowIndicator.Text = "-";
            ShowIndicatorProgress.Text = "-";

            SpinStop();
            Buttons.NextBtn.Enabled = true;

            // In batch mode the screen closes itself with Yes, so the caller can go on without the
            // user pressing Next.
            if (global.BatchMode)
            {
                DialogResult = DialogResult.Yes;
                Close();
            }
        }

         
        /// <summary>
        /// Empties every staging and output table before a new run. The statements share one try
        /// block, so after the first SqlException the remaining tables are left as they are. The
        /// error is shown and Run still goes on.
        /// </summary>
        private void ClearOldReports(SqlConnection conn)
        {
            try 
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                Spin();
                // The four area_* tables are staging tables that BuildAreaReports refills.
                // report_data holds the rows of every report.
                string q = "TRUNCATE TABLE area_report_control";
                SqlCommand comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();
                q = "TRUNCATE TABLE area_stratified_populations ";
                comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();
                q = "TRUNCATE TABLE area_stratified_discharges ";
                comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();
                q = "TRUNCATE TABLE area_population_temp ";
                comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();

                Spin();
                q = "TRUNCATE TABLE report_data";
                comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();
                // The report_data_* tables and report_list are emptied with DELETE rather than
                // TRUNCATE.
                q = "DELETE report_data_area";
                comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();
                q = "DELETE report_data_provider";
                comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();
                q = "DELETE report_list";
                comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();

                Spin();
            }
            
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        /// <summary>
        /// Reads every indicator row marked is_selected = 'Y' into Indicator objects and counts how
        /// many target provider and area reports. On a SqlException it shows the error and returns
        /// the indicators read so far.
        /// </summary>
        private ArrayList GetIndicators(SqlConnection conn)
        {
            string q;
            SqlCommand comm;
            SqlDataReader dr;
            ArrayList indicators = new ArrayList();

            try
            {
                // The column order here must match the argument order of the Indicator constructor
                // below. cast(id as int) makes the result column an int, which GetInt32 requires.
                q = "SELECT module, indicator_number, cast(id as int), target, colname, summary_table, " +
                    " summarize_num, summarize_den, risk_adjust_discharge, risk_adjust_pop " +
                    " FROM indicators " +
                    " WHERE is_selected = 'Y'";

                comm = new SqlCommand(q, conn);
                dr = comm.ExecuteReader();

                while (dr.Read())
                {
                    // indicator_number is read with GetInt16, so that column must come back as
                    // smallint; every other text column is read with GetString, so a NULL in any
                    // of them throws.
                    Indicator ind = new Indicator(
                        dr.GetString(0),
                        dr.GetInt16(1),
                        dr.GetInt32(2),
                        dr.GetString(3),
                        dr.GetString(4),
                        dr.GetString(5),
                        dr.GetString(6),
                        dr.GetString(7),
                        dr.GetString(8),
                        dr.GetString(9));
                    indicators.Add(ind);
                    // Both flags can be set, so one indicator may count toward both totals.
                    if (ind.provider)
                        numProviderIndicators++;
                    if (ind.area)
                        numAreaIndicators++;
                }
                dr.Close();

                global.Logger.Log(
                    indicators.Count +
                    " indicators are selected for this report." +
                    numProviderIndicators + " provider, " +
                    numAreaIndicators + " area.");
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
            return indicators;
        }

        

        /// <summary>
        /// Builds the provider report. It reads the provider stratifiers into SQL fragments, writes
        /// the header, and runs one grouped INSERT per provider indicator from its summary table
        /// joined to sum_provider_keys. It then computes the rates. A cancel seen before or between
        /// indicators returns at once, without computing rates for the rows already written.
        /// </summary>
        private void BuildProviderReports(SqlConnection conn)
        {
            SqlDataReader dr = null;

            if (CancelPressed)
                return;

            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                Spin();
                ShowIndicatorProgress.Text = "0 / " + numProviderIndicators;
                
                global.Logger.Log("Provider indicators: " + numProviderIndicators);
                //provider stratifiers
                Spin();
                string q;

                // Columns come back as 0 name, 1 column_name, 2 text_column_name, 3 lookup_table,
                // 4 strat_desc. sort_order fixes which stratifier fills strat1, strat2 and so on
                // in report_data.
                q = "SELECT name, column_name, text_column_name, " +
                    "lookup_table, strat_desc " +
                    " FROM stratifiers strat " +
                    "JOIN stratifier_groups sg ON sg.strat_id = strat.id " +
                    "WHERE sg.group_target = 'Provider' " +
                    "ORDER BY sg.sort_order";

                SqlCommand comm = new SqlCommand(q, conn);
                dr = comm.ExecuteReader();
                string dischargeStrats = "";
                string stratifierJoins = "";
                string allStratNames = "";
                bool needToJoin;
                ArrayList stratNames = new ArrayList();
                string allTables = null;
                Int32 strats = 0;

                while (dr.Read())
                {
                    // strats numbers the stratifiers from 1 and is appended to the lookup table
                    // name to form the alias. If lookup_x is used by the second stratifier, the
                    // alias is lookup_x2, so one lookup table can be joined for several
                    // stratifiers without a clash.
                    strats++;
                    string stratName = dr.IsDBNull(0) ? null : dr.GetString(0);
                    string stratCol = dr.IsDBNull(1) ? null : dr.GetString(1);
                    string stratFrom = dr.IsDBNull(2) ? null : dr.GetString(2);
                    string lookup = dr.IsDBNull(3) ? null : dr.GetString(3);
                    string lookupCol = dr.IsDBNull(4) ? null : dr.GetString(4);

                    string shortLookup = lookup + strats;

                    // Names are recorded before the checks below, so a stratifier rejected as an
                    // error still counts in stratNames and in the header.
                    allStratNames += stratName + ", ";
                    stratNames.Add(stratName);
                    allTables = allTables + (allTables == null ? "" : ", ") + stratName;

                    // Four outcomes, from which of lookup_table and text_column_name are set: an
                    // error (no name, no column, or a text column without a lookup), the raw
                    // column, a lookup description, or a lookup description that falls back to the
                    // text column.
                    if ((stratName == null) || (stratCol == null) || ((lookup == null) && (stratFrom != null)))
                    {
                        global.Logger.Log("Error in stratifiers table - name = \"" + stratName + "\" column = \"" + stratCol + "\"");
                    }
                    else if ((lookup == null) && (stratFrom == null))
                    {
                        // Key Lookup
                        dischargeStrats += stratCol + ", ";
                    }
                    else if ((lookup != null) && (stratFrom == null))
                    {
                        // match with lookup
                        stratifierJoins += " LEFT OUTER JOIN " + lookup + " AS " + shortLookup + " ON " + shortLookup + ".id = " + stratCol;

                        dischargeStrats += shortLookup + "." + lookupCol + ", ";
                    }
                    else
                    {
                        // The outer join keeps discharges whose key has no lookup row. COALESCE
                        // then reports the text column instead of NULL for those rows.
                        stratifierJoins += " LEFT OUTER JOIN " + lookup + " AS " + shortLookup + " ON " + shortLookup + ".id = " + stratCol + " ";

                        dischargeStrats += " COALESCE(" + shortLookup + "." + lookupCol + ", " + stratFrom + "), ";
                    }
                }

                dr.Close();

                // Tested before trimming. It is true when at least one stratifier produced a
                // select expression; rows rejected as errors add none.
                needToJoin = !dischargeStrats.Equals("");
                dischargeStrats = dischargeStrats.TrimEnd(commaspace);
                string stratColumns = "";
                // For three names this yields "strat1, strat2, strat3". With no names it yields
                // "strat0", but then needToJoin is false and the list is never used.
                for (Int32 n = 1; n < stratNames.Count; n++)
                    stratColumns += "strat" + n + ", ";
                stratColumns += "strat" + stratNames.Count;

                ShowStratifiers.Text = allTables;

                if (debug.showProviderReportQueries)
                {
                    global.Logger.Log("Provider Query Parts:" +
                    "\n\t dischargeStrats = " + dischargeStrats +
                    "\n\t stratColumns = " + stratColumns +
                    "\n\t stratifierJoins = " + stratifierJoins +
                    "\n\n");
                }

                Spin();
                // Returns the new report_list id, or -1 if the header insert failed.
                int reportId = SetupHeader(conn, "Provider", stratNames);

                Int32 indsSoFar = 0;
                foreach (Indicator ind in indicators)
                {
                    if (ind.provider)
                    {
                        indsSoFar++;

                        if (CancelPressed)
                            return;

                        Spin();
                        // The numerator counts provider indicators only, but the denominator is
                        // indicators.Count, every selected indicator, whereas the first label used
                        // numProviderIndicators.
                        ShowIndicatorProgress.Text = "" + indsSoFar + " / " + indicators.Count;
                        ShowIndicator.Text = "" + ind.module + " " + ind.indicatorNumber;

                        // Column list and select list must stay in step: strat columns appear only
                        // with their expressions, and every optional measure column is added under
                        // the same flag as its SUM.
                        string stratsPart = needToJoin ? stratColumns + ", " : "";

                        // Rows with a zero or negative denominator (or numerator, when only
                        // numerators are summarized) are left out, so empty cells are never
                        // written. Example with one stratifier, no denominator and no risk
                        // adjustment: INSERT (report_id, module, indicator_number, is_total_row,
                        // strat1, observed_numerator) SELECT id, @module, n, 'N', expr,
                        // SUM(numerator) … GROUP BY expr.
                        string sql = " INSERT INTO report_data (report_id, module, indicator_number, is_total_row, " +
                            stratsPart +
                            " observed_numerator " + (ind.summarizeDenominator ? ", observed_denominator " : "") +
                            (ind.riskAdjustDischarge ? ", expected_numerator " : "") +
                            (ind.riskAdjustDischarge ? ", expected_dse " : "") +
                            ") SELECT " + reportId + ", @module, " + ind.indicatorNumber + ", 'N', " +
                            (needToJoin ? dischargeStrats + ", " : "") +
                            " SUM(numerator)" +
                            (ind.summarizeDenominator ? ", SUM(denominator)" : "") +
                            (ind.riskAdjustDischarge ? ", SUM(expected_numerator)" : "") +
                            (ind.riskAdjustDischarge ? ", SUM(expected_dse) " : "") +
                            " FROM " +
                            " sum_provider_keys ky " +
                            " JOIN " + ind.summaryTable +
                            " sm ON ky.id = sm.stratifier_key_id " +
                            stratifierJoins +
                            " WHERE " +
                            " sm.indicator_id = " + ind.id + " AND " +
                            (ind.summarizeDenominator ? "denominator" : "numerator") + " > 0 " +
                            (needToJoin ? " GROUP BY " + dischargeStrats : "") +
                            (needToJoin ? " ORDER BY " + dischargeStrats : "");

                        if (debug.showEveryQuery)
                            global.Logger.Log("(386) Provider discharge insert: \n\n" + sql + "\n\n");

                        ShowStatus.Text = "Inserting report data";
                        SqlCommand sqlcomm = new SqlCommand(sql, conn);
                        // Only the module text is passed as a parameter. The summary table name,
                        // ids and numbers come from the indicators table and are concatenated into
                        // the SQL.
                        sqlcomm.Parameters.AddWithValue("@module", ind.module);
                        sqlcomm.CommandTimeout = global.options.QueryShortTimeout;
                        Int32 n = sqlcomm.ExecuteNonQuery();
                        global.Logger.Log("Inserted " + n + " rows into Provider report for " + ind.module + ind.indicatorNumber);

                        // Totals are added only for stratified reports; without stratifiers the
                        // one inserted row already covers the whole indicator.
                        if (global.options.CalculateTotals)
                        {
                            if (needToJoin)
                                CalculateTotalRow(conn, reportId, ind);
                        }
                    }
                }

                // Runs once after all indicators, so every UPDATE covers the whole report by its
                // id.
                CalculateAllRates(conn, reportId);
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
            catch (System.Exception expt)
            {
                global.Logger.ShowError(expt);
            }
            finally
            {
                // Closes the stratifier reader if an exception was thrown while it was still open;
                // any error from closing it is ignored.
                if (dr != null && !dr.IsClosed)
                {
                    try
                    {
                        dr.Close();
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Builds the area report, whose denominators are census populations. Steps: list the
        /// discharge years and read the area stratifiers into population-side and discharge-side
        /// fragments. Next, fill area_report_control with counties and load population rows per
        /// year into area_population_temp, then write the header. For each area indicator it
        /// stratifies population and discharges into two staging tables and full-outer-joins them
        /// into report_data. Rates are computed last.
        /// </summary>
        private void BuildAreaReports(SqlConnection conn)
        {
            if (areaStratifierTypes == null)
            {
                // Capacity 26 with load factor 0.5 leaves ample room for the twelve names.
                // Hashtable keys are case-sensitive, so a stratifier named "sex" would fall to the
                // unknown branch.
                Hashtable types = new Hashtable(26, 0.5f);
                types.Add("Quarter", 0);
                types.Add("Five Year Age Group", 1);
                types.Add("Age Category", 2);
                types.Add("Sex", 3);
                types.Add("Race", 4);
                types.Add("Year", 5);
                types.Add("County", 6);
                types.Add("OMB 1999 Metro Area", 7);
                types.Add("OMB 2003 Metro Area", 8);
                types.Add("State", 9);
                types.Add("Modified FIPS County Id", 10);
                types.Add("User Defined", 11);
                areaStratifierTypes = types;
            }

            SqlDataReader dr = null;
            SqlCommand comm;
            string q;

            string current_indicator_text = "";

            if (CancelPressed)
                return;

            try
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                if (numAreaIndicators == 0)
                    return;

                ShowIndicatorProgress.Text = "" + "0 / " + numAreaIndicators;
                global.Logger.Log("Area indicators: " + numAreaIndicators);

                // Get all years in data
                ArrayList inDataAryList = new ArrayList();
                ArrayList inDataYearInLookup = new ArrayList();

                // The second column is NULL when a discharge year has no row in lookup_area_year.
                // For example, discharge years 2005 and 2006 with only 2005 in the lookup give the
                // pairs (2005, true) and (2006, false).
                q = 
                    "SELECT DISTINCT dm.year, yy.year " +
                    " FROM discharge_main dm " +
                    " LEFT OUTER JOIN lookup_area_year yy ON yy.year = dm.year ";

                comm = new SqlCommand(q, conn);
                dr = comm.ExecuteReader();
                while (dr.Read())
                {
                    // year is read as a 16-bit value. A NULL discharge year is stored as -1, with
                    // false in the matching lookup flag; the two lists stay index-aligned.
                    inDataAryList.Add(!dr.IsDBNull(0) ? (int)dr.GetSqlInt16(0) : -1);
                    inDataYearInLookup.Add(!dr.IsDBNull(1));
                }
                dr.Close();

                // With no discharges there is nothing to report, so no area header is written.
                if(inDataAryList.Count==0) {
                    global.Logger.Log("There are no records in the discharge table");
                    return;
                }

                // Same stratifier query as for providers, plus geo_id, geo_name and geo_digits,
                // which the geographic cases use.
                q = "SELECT name, column_name, text_column_name, " +
                    "lookup_table, strat_desc, " +
                    " geo_id, geo_name, geo_digits " +
                    " FROM stratifiers strat " +
                    "JOIN stratifier_groups sg ON sg.strat_id = strat.id " +
                    "WHERE sg.group_target = 'Area' " +
                    "ORDER BY sg.sort_order";

                comm = new SqlCommand(q, conn);
                dr = comm.ExecuteReader();

                string populationStrats = "";
                string stratifierTables = "";
                // Default population expressions: population rounded to whole people, and expected
                // count as pop × expected_rate. Both are scaled by the indicator's age-category
                // fraction, or 1 where none exists. Example: pop 1000, no fraction, expected_rate
                // 0.01 gives 1000 and 10. The Quarter case replaces this.
                string popSelect = "Round(Sum(1.0 * pop * COALESCE(fract.pop_fraction, 1.0)),0), Sum(1.0 * pop * expected_rate * COALESCE(fract.pop_fraction, 1.0))";
                string dischargeStrats = "";
                string stratifierJoins = "";
                string locationList = "";
                string allStratNames = "";
                ArrayList stratNames = new ArrayList();
                // Set by any stratifier row, even one later logged as invalid or unknown.
                bool hasStrat = false;
                string allTables = null;
                int stratNum = 0;
                bool foundGeoName = false;

                while (dr.Read())
                {
                    hasStrat = true;
                    stratNum++;
                    string stratName = dr.IsDBNull(0) ? null : dr.GetString(0);
                    string stratCol = dr.IsDBNull(1) ? null : dr.GetString(1);
                    string stratDesc = dr.IsDBNull(4) ? null : dr.GetString(4);

                    string geoId = dr.IsDBNull(5) ? null : dr.GetString(5);
                    string geoName = dr.IsDBNull(6) ? null : dr.GetString(6);
                    Int32 geoDigits = dr.IsDBNull(7) ? -1 : (int)dr.GetSqlInt32(7);

                    // Recorded before validation, so invalid and unknown stratifiers still take a
                    // strat column number and a header slot.
                    allStratNames = allStratNames + stratName + ", ";
                    stratNames.Add(stratName);
                    allTables = allTables + (allTables == null ? "" : ", ") + stratName;

                    if ((stratName == null) || (stratCol == null))
                    {
                        global.Logger.Log("Error in stratifiers table - name = \"" + stratName + "\" column = \"" + stratCol + "\"");
                    }
                    else if (areaStratifierTypes.ContainsKey(stratName))
	                {
                        // Each case adds ", expr" to the population and discharge select lists,
                        // plus any joins it needs. The two lists must gain expressions in the same
                        // order, so strat1..stratN line up when the staging tables are joined.
                        switch((int)areaStratifierTypes[stratName])
                        {
                            case 0: // "Quarter":
                                // Discharges are grouped by their quarter column. Population rows
                                // are cross-joined with lookup_quarter, so each repeats once per
                                // quarter, and popSelect divides by 4.0, giving 1000 → 250 per
                                // quarter.
                                dischargeStrats += ", DQTR";
                                stratifierTables += " CROSS JOIN lookup_quarter ";
                                populationStrats += ", lookup_quarter.name ";
                                popSelect = "Round(Sum(pop * COALESCE(fract.pop_fraction, 1))/4.0, 0), Sum(1.0 * pop * expected_rate * COALESCE(fract.pop_fraction, 1.0))/ 4.0";
                                break;
                            case 1: // "Five Year Age Group":
                                // The population side joins through area_population_temp.age_cat
                                // and the discharge side through ky.age_cat. Both report the
                                // lookup column named by strat_desc.
                                stratifierTables += " JOIN lookup_age_cat ON lookup_age_cat.id = area_population_temp.age_cat ";
                                populationStrats += ", lookup_age_cat." + stratDesc;
                                dischargeStrats += ", lookup_age_cat." + stratDesc;
                                stratifierJoins += " JOIN lookup_age_cat ON lookup_age_cat.id = ky.age_cat ";
                                break;
                            case 2: // "Age Category":
                                // The lookup_age_cat_coarse alias lets this stratifier sit in the
                                // same query as the five-year group, which joins the same table
                                // unaliased.
                                stratifierTables += " JOIN lookup_age_cat AS lookup_age_cat_coarse ON lookup_age_cat_coarse.id = area_population_temp.age_cat ";
                                populationStrats += ", lookup_age_cat_coarse." + stratDesc;
                                dischargeStrats += ", lookup_age_cat_coarse." + stratDesc;
                                stratifierJoins += " JOIN lookup_age_cat AS lookup_age_cat_coarse ON lookup_age_cat_coarse.id = ky.age_cat ";
                                break;
                            case 3: // "Sex":
                                stratifierTables += " JOIN lookup_sex_cat ON lookup_sex_cat.id = area_population_temp.sex ";
                                populationStrats += ", lookup_sex_cat." + stratDesc;
                                dischargeStrats += ", lookup_sex_cat." + stratDesc;
                                stratifierJoins += " JOIN lookup_sex_cat ON lookup_sex_cat.id = sex ";
                                break;
                            case 4: // "Race":
                                stratifierTables += " JOIN lookup_race_cat ON lookup_race_cat.id = race ";
                                populationStrats += ", lookup_race_cat." + stratDesc;
                                dischargeStrats += ", lookup_race_cat." + stratDesc;
                                // Discharges use an outer join here, so rows with an unmatched
                                // race stay in with a NULL stratum.
                                stratifierJoins += " LEFT OUTER JOIN lookup_race_cat ON lookup_race_cat.id = ky.race ";
                                break;
                            case 5: // "Year":
                                // Population rows are keyed by discharge_year, not pop_year.
                                // Populations therefore match discharges by year even when the
                                // census year was replaced by DefaultYear.
                                populationStrats += ", discharge_year";
                                dischargeStrats += ", year";
                                break;
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                            {
                                // All three geo columns are needed. Without them the stratifier is
                                // logged and adds no expression, although it still holds a strat
                                // column number.
                                if (geoId == null || geoName == null || geoDigits == -1)
                                {
                                    global.Logger.Log("Invalid stratifier definition - " + stratName + "(" + geoId + ", " + geoName + ", " + ", " + geoDigits + ")");
                                    break;
                                }

                                foundGeoName = true;
                                // For state and metro stratifiers, the geo_id column is copied
                                // into area_report_control below. It must therefore exist under
                                // the same name in lookup_county and area_report_control. County
                                // is left out because stco is always inserted.
                                if (!stratName.Equals("County"))
                                    locationList += ", " + geoId;

                                // With ShowGeoNames the name column is grouped instead of the
                                // zero-padded id.
                                if (global.options.ShowGeoNames)
                                {
                                    populationStrats += ", lookup_county." + geoName;
                                    dischargeStrats += ", lookup_county." + geoName;
                                    break;
                                }

                                // Left-pads the id to geo_digits characters. For example, digits 5
                                // and id 1001: the cast gives "1001", replicate adds one "0", and
                                // the result is "01001".
                                string castFragment = "CAST(lookup_county." + geoId + " AS varchar(" + geoDigits + "))";
                                string padString = " replicate('0', " + geoDigits + " - len(" + castFragment + ")) + " + castFragment;
                                populationStrats += ", " + padString;
                                dischargeStrats += ", " + padString;
                                break;
                            }
                            case 10: // "Modified FIPS County Id":
                            {
                                foundGeoName = true;
                                // Like the geographic ids, but the column comes from strat_desc
                                // and is padded to geo_digits.
                                string castFragment = "CAST(lookup_county." + stratDesc + " AS varchar(" + geoDigits + "))";
                                string padString = " replicate('0', " + geoDigits + " - len(" + castFragment + ")) + " + castFragment;
                                populationStrats += ", " + padString;
                                dischargeStrats += ", " + padString;
                                break;
                            }
                            case 11: // "User Defined":
                                foundGeoName = true;
                                populationStrats += ", lookup_county." + stratDesc;
                                dischargeStrats += ", lookup_county." + stratDesc;
                                break;
                        }
                    }
                    else
                    {
                        global.Logger.Log("\n\nUnknown stratifier: " + stratName + "\n\n");
                    }
		        }
                dr.Close();

                // lookup_county is joined once after the loop, however many geographic stratifiers
                // use it: by stco on the population side and by hospstco on the discharge side.
                if (foundGeoName)
                {
                    stratifierTables += " JOIN lookup_county ON lookup_county.fips_stco = area_population_temp.stco ";
                    stratifierJoins += " LEFT OUTER JOIN lookup_county ON lookup_county.fips_stco = hospstco ";
                }

                ShowStratifiers.Text = allTables;
                // Fragments were built with a leading ", ", so this removes the leading separator
                // from the list.
                populationStrats = populationStrats.TrimStart(commaspace);
                dischargeStrats = dischargeStrats.TrimStart(commaspace);

                string stratColumns = "";
                for (int n = 1; n < stratNames.Count; n++)
                    stratColumns += "strat" + n + ", ";
                stratColumns += "strat" + stratNames.Count;

                if (debug.showAreaReportQueries)
                {
                    global.Logger.Log("Area Query Parts:" +
                    "\n\t populationStrats = " + populationStrats +
                    "\n\t populationJoins = " + stratifierTables +
                    "\n\t populationTotal = " + popSelect +
                    "\n\t dischargeStrats = " + dischargeStrats +
                    "\n\t stratColumns = " + stratColumns +
                    "\n\t dischargeJoins = " + stratifierJoins +
                    "\n\n");
                }

                // Cleared again here, as well as in ClearOldReports.
                Query(conn, "Clear area report control", "DELETE area_report_control");

                // Selects the distinct hospital counties of discharges whose age falls within the
                // age range of at least one selected area indicator, along with any state or metro
                // ids from lookup_county.
                Query(conn, "Get counties with discharges",
                    "INSERT INTO area_report_control (stco" + locationList + ") SELECT DISTINCT lc.fips_stco " + locationList +
                    " FROM discharge_main dd " +
                    " JOIN lookup_county lc ON lc.fips_stco = dd.hospstco " +
                    " WHERE EXISTS (SELECT * FROM indicators ind " +
                    " WHERE ind.is_selected = 'Y' and ind.denominator_target = 'Area' " +
                    " and dd.age >= ind.age_min and dd.age <= ind.age_max ) ");

                // With UseTotalPopulation, counties that share a state or metro area with a county
                // already chosen are added too, so a state or metro stratum counts its whole
                // population. NOT EXISTS keeps a county from being inserted twice.
                if (global.options.UseTotalPopulation)
                {
                    if (foundGeoName)
                        Query(conn,
                            "Get additional counties for the metro areas",
                            " INSERT INTO area_report_control (stco) " +
                            " SELECT DISTINCT lc.fips_stco " +
                            " FROM lookup_county lc " +
                            "  JOIN area_report_control cc " +
                            " ON (cc.fips_state = lc.fips_state) OR (cc.ma_1999 = lc.ma_1999) OR (cc.ma_2003 = lc.ma_2003) " +
                            " WHERE NOT EXISTS(SELECT * FROM area_report_control xx WHERE xx.stco = lc.fips_stco) ");
                }

                // One population load per discharge year, so each year's discharges are compared
                // with population rows labelled with that year.
                for(int y=0; y<inDataAryList.Count; y++)
                {
                    int year = (Int32)inDataAryList[y];
                    bool inData = (bool) inDataYearInLookup[y];

                    // The UseDischargeAndExcludeNulls option drops years missing from
                    // lookup_area_year; this includes the NULL year, stored as -1.
                    if(inData == false && global.options.YearOption == YearOption.UseDischargeAndExcludeNulls) {
                        global.Logger.Log("Excluding year value " + year + " due to year option selection");
                        continue;
                    }

                    // The census year is the discharge year when it is in the lookup and the
                    // option is not OverrideAll; otherwise DefaultYear is used. Example: 2006 not
                    // in the lookup with DefaultYear 2005 reads column pop_2005.
                    int popYear = global.options.DefaultYear;
                    if (inData && global.options.YearOption != YearOption.OverrideAll)
                        popYear = year;

                    // Copies population per county, age, sex and race for each county in
                    // area_report_control. For the -1 year, discharge_year is written as SQL NULL.
                    Query(conn, "Get population for all counties",
                        " INSERT INTO area_population_temp " +
                        " (discharge_year, pop_year, pop, stco, age_cat, sex, race) " +
                        " SELECT " + (year == -1 ? "null" : year.ToString()) + ", " + popYear + ", pop_" + popYear +
                        ", pop.fips_stco, pop.age_cat, pop.sex_cat, pop.race_cat " +
                        " FROM area_population pop " +
                        " JOIN area_report_control ctl " +
                        " ON pop.fips_stco = ctl.stco");
                }

                // Written after the population load but before any indicator rows, so every insert
                // below carries this id.
                int reportId = SetupHeader(conn, "Area", stratNames);

                Int32 indsSoFar = 0;
                foreach (Indicator ind in indicators)
                {
                    if (ind.area)
                    {
                        indsSoFar++;

                        if (CancelPressed)
                            return;

                        Spin();
                        global.Logger.LogHeading("" + ind.module + ind.indicatorNumber);
                        // Logged after the indicator succeeds, or from the catch blocks, so the
                        // log shows which indicator was in progress when an error occurred.
                        current_indicator_text = ind.colname + ":\t";
                        ShowIndicatorProgress.Text = "" + indsSoFar + " / " + indicators.Count;
                        ShowIndicator.Text = "" + ind.module + " " + ind.indicatorNumber;

                        // The staging tables hold one indicator at a time and are emptied before
                        // each.
                        Query(conn, "Clear stratified pop", "DELETE area_stratified_populations ");

                        // Risk adjustment sums the ra_base coefficients for each row's sex and age
                        // category into a logit. The logistic function then turns it into a
                        // probability: a logit of 0 gives 0.5. expected_dse = p(1 − p) × pop, so p
                        // 0.5 with pop 100 gives 25. Rows with no ra_base match keep NULL.
                        if (ind.riskAdjustPop)
                        {
                            if (global.options.CalculateExpectedRates || global.options.CalculateRiskAdjustedRates)
                            {
                                ShowStatus.Text = "Risk Adjustment";
                                Query(conn, "Risk adjust clear", "UPDATE area_population_temp SET expected_rate = null, expected_dse = null ");
                                Query(conn, "Risk adjust",
                                    "UPDATE area_population_temp " +
                                    " SET expected_rate = ra_base.total_coef " +
                                    " FROM area_population_temp " +
                                    "  JOIN ra_base ON area_population_temp.sex = ra_base.sex_cat " +
                                    " AND area_population_temp.age_cat = ra_base.age_cat " +
                                    " AND ra_base.module = '" + ind.module.Replace("'", "''") + "' " +
                                    " AND ra_base.indicator_number = " + ind.indicatorNumber);
                                Query(conn, "Risk adjust exponent", "UPDATE area_population_temp  SET expected_rate = EXP(expected_rate) / (EXP(expected_rate) + 1)");
                                Query(conn, "Risk adjust squared error", "UPDATE area_population_temp  SET expected_dse = expected_rate * (1 - expected_rate) * pop");
                            }
                        }
                        else
                        {
                            Query(conn, "Risk adjust clear", "UPDATE area_population_temp SET expected_rate = null, expected_dse = null ");
                        }

                        // When the indicator summarizes its own denominator from discharges,
                        // population is not stratified; the denominator then comes from
                        // area_stratified_discharges below.
                        if (!ind.summarizeDenominator)
                        {
                            // An age category is kept when either end lies within the indicator's
                            // age range: ages 15–19 overlap a range of 18–64 through the upper
                            // end. Female-only indicators keep sex 2 only, and ind_agecat_fraction
                            // scales a partly overlapping category.
                            Query(conn, "Stratify population",
                                " INSERT INTO area_stratified_populations ( report_id, " +
                                (hasStrat ? stratColumns + ", " : "") +
                                " population,  expected_numerator, expected_dse) SELECT " + reportId + ", " +
                                (hasStrat ? populationStrats + ", " : "") +
                                popSelect +
                                ", SUM(expected_dse * COALESCE(fract.pop_fraction, 1)) FROM area_population_temp " +
                                "  JOIN lookup_age_cat age " +
                                " ON age.id = area_population_temp.age_cat " +
                                " JOIN indicators ind " +
                                " ON (age.rangemin BETWEEN ind.age_min AND ind.age_max " +
                                " OR age.rangemax BETWEEN ind.age_min AND ind.age_max) " +
                                " AND ind.module = " + ind.quotedModule +
                                " AND ind.indicator_number = " + ind.indicatorNumber +
                                " AND (ind.female_only = 'N' OR area_population_temp.sex = 2) " +
                                " LEFT OUTER JOIN ind_agecat_fraction fract " +
                                " ON  fract.age_cat = age.id " +
                                "  AND ind.module = fract.module " +
                                " AND ind.indicator_number = fract.indicator_number " +
                                stratifierTables +
                                (hasStrat ? " GROUP BY " + populationStrats : ""));
                        }

                        ShowStatus.Text = "Clearing Discharge Temp";
                        Query(conn, "Clear discharge temp", "DELETE area_stratified_discharges ");

                        // The discharge side of the same strata, built like the provider insert
                        // but from sum_area_keys, with grouping by dischargeStrats.
                        Query(conn, "Stratify discharges",
                            " INSERT INTO area_stratified_discharges (report_id, " +
                            (hasStrat ? stratColumns + ", " : "") +
                            " observed_numerator " +
                            (ind.summarizeDenominator ? ", observed_denominator " : "") +
                            (ind.riskAdjustDischarge ? ", expected_numerator " : "") +
                            (ind.riskAdjustDischarge ? ", expected_dse " : "") +
                            ") SELECT " + reportId + ", " +
                            (hasStrat ? dischargeStrats + ", " : "") +
                            "SUM(numerator) " +
                            (ind.summarizeDenominator ? ", SUM(denominator)" : "") +
                            (ind.riskAdjustDischarge ? ", SUM(expected_numerator)" : "") +
                            (ind.riskAdjustDischarge ? ", SUM(expected_dse)" : "") +
                            " FROM " +
                            " sum_area_keys ky " +
                            " JOIN " + ind.summaryTable +
                            " sm ON ky.id = sm.stratifier_key_id " +
                            stratifierJoins +
                            " WHERE " +
                            " sm.indicator_id = " + ind.id + " AND " +
                            (ind.summarizeDenominator ? "denominator" : "numerator") + " > 0 " +
                            (hasStrat ? " GROUP BY " + dischargeStrats : "") +
                            (hasStrat ? " ORDER BY " + dischargeStrats : ""));

                        string joinConditions = "";
                        string joinedStrats = "";
                        // Builds one condition and one output expression per strat column. For two
                        // strata, the condition compares COALESCE(d.strat1,'__NULL__') with the
                        // population strat1, AND the same for strat2, so NULL strata match each
                        // other. The output takes whichever side is present.
                        for (int k = 1; k <= stratNames.Count; k++)
                        {
                            string stratColumn = "strat" + k;
                            if (k > 1)
                            {
                                joinConditions += " AND ";
                                joinedStrats += ", ";
                            }
                            joinConditions += "(COALESCE(area_stratified_discharges." + stratColumn +
                                ", '__NULL__') = COALESCE(area_stratified_populations." + stratColumn + ", '__NULL__')) ";
                            joinedStrats += "COALESCE(area_stratified_discharges." + stratColumn +
                                ", area_stratified_populations." + stratColumn + ")";
                        }

                        // The denominator, expected count and variance come from the discharge
                        // side when the indicator summarizes denominators, and from the population
                        // side otherwise.
                        string denominatorColumn;
                        string expectedColumn;
                        string dseColumn;
                        if (ind.summarizeDenominator)
                        {
                            denominatorColumn = "area_stratified_discharges.observed_denominator";
                            expectedColumn = "area_stratified_discharges.expected_numerator ";
                            dseColumn = "area_stratified_discharges.expected_dse ";
                        }
                        else
                        {
                            denominatorColumn = "area_stratified_populations.population";
                            expectedColumn = "area_stratified_populations.expected_numerator ";
                            dseColumn = "area_stratified_populations.expected_dse ";
                        }

                        // The full outer join keeps strata that have population but no discharges
                        // (numerator 0) and discharges with no population (denominator 0). Without
                        // stratifiers, "1 = 1" pairs the single row of each table.
                        q = "INSERT INTO report_data (report_id, module, indicator_number, is_total_row, " +
                            (hasStrat ? stratColumns + ", " : "") +
                            " observed_numerator, observed_denominator, expected_numerator, expected_dse) SELECT " +
                            reportId + ", " + ind.quotedModule + ", " + ind.indicatorNumber + ", 'N', " +
                            (hasStrat ? joinedStrats + ", " : "") +
                            " COALESCE(observed_numerator,0), " +
                            " COALESCE(" + denominatorColumn + ", 0), " +
                            " COALESCE(" + expectedColumn + ", 0), " +
                            " COALESCE(" + dseColumn + ", 0) " +
                            " FROM area_stratified_populations " +
                            " FULL OUTER JOIN area_stratified_discharges " +
                            " ON  " + (hasStrat ? joinConditions : "1 = 1");

                        if (hasStrat)
                        {
                            // Sorts by position: 1 report_id, 2 module, 3 indicator_number, then
                            // strat columns starting at 5, after is_total_row in position 4. Two
                            // stratifiers give "ORDER BY 1, 2, 3 , 5, 6".
                            string orderBy = "ORDER BY 1, 2, 3 ";
                            for (int c = 0; c < stratNum; c++)
                                orderBy += ", " + (c + 5);
                            q += orderBy;
                        }

                        ShowStatus.Text = "Joining Population and Discharge";
                        Query(conn, "Join population and discharge", q);
                        Spin();

                        if (global.options.CalculateTotals)
                        {
                            if (hasStrat)
                                CalculateTotalRow(conn, reportId, ind);
                        }

                        global.Logger.Log(current_indicator_text);
                        current_indicator_text = "";
                    }
                }

                // Like the provider path, a cancel between indicators returns before this point,
                // so the rows written get no rates.
                CalculateAllRates(conn, reportId);
            }
            catch (SqlException expt)
            {
                // Writes the indicator text that was being built, so the failing indicator appears
                // in the log next to the error.
                global.Logger.Log(current_indicator_text);
                global.Logger.ShowError(expt);
            }
            catch (System.Exception expt)
            {
                global.Logger.Log(current_indicator_text);
                global.Logger.ShowError(expt);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    try
                    {
                        dr.Close();
                    }
                    catch (Exception expt)
                    {
                        global.Logger.Log("Warning - " + expt.ToString());
                    }
                }
                // Runs on every exit, including early returns, so the labels never show an
                // indicator that is no longer in progress.
                ShowIndicator.Text = "-";
                ShowStatus.Text = "-";
            }
        }

        /// <summary>
        /// Runs a non-query with the short timeout, logs msg with the number of rows affected and
        /// returns that number. Exceptions are not caught here; they reach the caller's handler,
        /// which ends the whole area build.
        /// </summary>
        private int Query(SqlConnection conn, string msg, string query)
        {
            Spin();
            if (debug.showEveryQuery)
                global.Logger.ShowQuery(msg, query);

            SqlCommand comm = new SqlCommand(query, conn);
            comm.CommandTimeout = global.options.QueryShortTimeout;
            int n = comm.ExecuteNonQuery();
            global.Logger.Log(msg + " rows: " + n);
            return n;
        }

        /// <summary>
        /// Same as the overload above, but the debug query is labelled "Report Generation" and no
        /// row count is logged.
        /// </summary>
        private int Query(SqlConnection conn, string query)
        {
            Spin();
            if (debug.showEveryQuery)
                global.Logger.ShowQuery("Report Generation", query);

            SqlCommand comm = new SqlCommand(query, conn);
            comm.CommandTimeout = global.options.QueryShortTimeout;
            return comm.ExecuteNonQuery();
        }

        /// <summary>
        /// Order matters. Small cells are deleted before any rate exists. RiskAdjust needs observed
        /// and expected rates, smoothing needs the risk-adjusted rate, and the intervals need both
        /// rates. Clamping to 0..1 happens before scaling, so RatesPer 1000 turns 0.0123 into 12.3
        /// after clamping.
        /// </summary>
        private void CalculateAllRates(SqlConnection conn, int reportId)
        {
            try
            {
                Spin();
                if (global.options.ApplyCellSuppression)
                    CellSuppress(conn, reportId);

                Spin();
                CalculateObservedAndExpected(conn, reportId);

                Spin();
                if (global.options.CalculateRiskAdjustedRates || global.options.CalculateSmoothedRates)
                    RiskAdjust(conn, reportId);

                Spin();
                if (global.options.CalculateSmoothedRates)
                    SmoothedRates(conn, reportId);

                Spin();
                if (global.options.CalculateConfidenceInterval)
                    ConfidenceIntervals(conn, reportId);

                Spin();
                TruncateRates(conn, reportId);

                Spin();
                if (global.options.RatesPer != 1)
                    RatesPer(conn, reportId);

                Spin();
                // Counts cells of rate-bearing indicators that have outcomes but a NULL
                // denominator, meaning no census population matched. A nonzero count is shown as a
                // data error, but the rows are kept.
                string q = " SELECT COUNT(*) FROM report_data rd " +
                    " JOIN indicators ind ON ind.indicator_number = rd.indicator_number AND ind.module = rd.module " +
                    " WHERE rd.report_id = " + reportId +
                    " AND rd.observed_numerator > 0 AND rd.observed_denominator IS NULL AND ind.has_rates = 'Y'";
                SqlCommand comm = new SqlCommand(q, conn);
                int missing = (int)comm.ExecuteScalar();

                Spin();
                if (missing > 0)
                {
                    global.Logger.ShowError("Data Error: Observed outcomes found in " + missing +
                        " stratified cells that do not have populations from the census data.");
                }
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        /// <summary>
        /// Multiplying by 1.0 forces decimal division. Otherwise 3 / 200 would give integer 0
        /// instead of 0.015. Rows with a zero denominator keep their rates unset.
        /// </summary>
        private void CalculateObservedAndExpected(SqlConnection conn, int reportId)
        {
            try
            {
                string q = " UPDATE report_data SET " +
                    " observed_rate = (1.0 * observed_numerator / observed_denominator), " +
                    " expected_rate = (1.0 * expected_numerator / observed_denominator)" +
                    " WHERE report_id = " + reportId + " AND observed_denominator <> 0";

                ShowStatus.Text = "Calculating Rates";
                SqlCommand comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        /// <summary>
        /// Adds one 'Y' row per indicator that sums its stratified rows, with strat1 set to
        /// 'TOTAL'. It is inserted before CalculateAllRates, so the total row gets rates like any
        /// other row. The early return repeats the callers' own check on the option.
        /// </summary>
        private void CalculateTotalRow(SqlConnection conn, int reportId, Indicator ind)
        {
            if (!global.options.CalculateTotals)
                return;

            try
            {
                string q = "INSERT INTO report_data (report_id, module, indicator_number, is_total_row, strat1, " +
                    " observed_numerator, observed_denominator, expected_numerator, expected_dse) SELECT " +
                    reportId + ", " + ind.quotedModule + ", " + ind.indicatorNumber + ", 'Y', 'TOTAL', " +
                    " SUM(observed_numerator), SUM(observed_denominator), SUM(expected_numerator), sum(expected_dse) " +
                    "  FROM report_data " +
                    " WHERE report_id = " + reportId +
                    " AND module = " + ind.quotedModule +
                    " AND indicator_number = " + ind.indicatorNumber +
                    " AND is_total_row = 'N'";

                SqlCommand comm = new SqlCommand(q, conn);
                Spin();
                comm.ExecuteNonQuery();
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        /// <summary>
        /// Rescales every rate and interval column of the report by one UPDATE; NULL columns stay
        /// NULL. Rates are otherwise proportions.
        /// </summary>
        private void RatesPer(SqlConnection conn, int reportId)
        {
            try
            {
                int ratesPer = global.options.RatesPer;
                if (ratesPer != 1)
                {
                    string q = "UPDATE report_data " +
                        " SET observed_rate = observed_rate * " + ratesPer +
                        ", expected_rate = expected_rate * " + ratesPer +
                        ", risk_adjusted_rate = risk_adjusted_rate * " + ratesPer +
                        ", smoothed_rate = smoothed_rate * " + ratesPer +
                        ", observed_ci_low = observed_ci_low * " + ratesPer +
                        ", observed_ci_high = observed_ci_high * " + ratesPer +
                        ", risk_adj_ci_low = risk_adj_ci_low * " + ratesPer +
                        ", risk_adj_ci_high = risk_adj_ci_high * " + ratesPer +
                        " WHERE report_id = " + reportId;

                    SqlCommand comm = new SqlCommand(q, conn);
                    comm.ExecuteNonQuery();
                }
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        /// <summary>
        /// Clamps one column of the report to the range 0..1 with two UPDATEs; for example -0.02
        /// becomes 0 and 1.3 becomes 1. The column name is concatenated into the SQL, and the
        /// trailing space in one caller's name is only extra whitespace.
        /// </summary>
        private void TruncateRate(SqlConnection conn, int reportId, string colname)
        {
            Spin();
            string q = "UPDATE report_data SET " + colname + " = 0 " +
                "  WHERE report_id = " + reportId + " AND " + colname + " < 0";
            SqlCommand comm = new SqlCommand(q, conn);
            int n = comm.ExecuteNonQuery();
            if (n > 0)
                global.Logger.Log("Adusted " + colname + " = 0 for " + n + " rows");

            Spin();
            q = "UPDATE report_data SET " + colname + " = 1 " +
                " WHERE report_id = " + reportId + " AND " + colname + "> 1";
            comm = new SqlCommand(q, conn);
            n = comm.ExecuteNonQuery();
            if (n > 0)
                global.Logger.Log("Adusted " + colname + " = 1 for " + n + " rows");
        }

        /// <summary>
        /// Observed rates and smoothed rates are not clamped here; SmoothedRates clamps its own
        /// column.
        /// </summary>
        private void TruncateRates(SqlConnection conn, int reportId)
        {
            try
            {
                TruncateRate(conn, reportId, "expected_rate");
                TruncateRate(conn, reportId, "risk_adjusted_rate ");
                TruncateRate(conn, reportId, "observed_ci_high");
                TruncateRate(conn, reportId, "observed_ci_low");
                TruncateRate(conn, reportId, "risk_adj_ci_high");
                TruncateRate(conn, reportId, "risk_adj_ci_low");
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        /// <summary>
        /// Deletes cells whose numerator, denominator, or non-event count is under the size. With
        /// size 3, a cell of 2 / 500 goes, and so does 10 / 11, because 11 − 10 = 1. A NULL
        /// denominator makes its comparisons unknown, so such a row is deleted only for a small
        /// numerator.
        /// </summary>
        private void CellSuppress(SqlConnection conn, int reportId)
        {
            if (!global.options.ApplyCellSuppression || global.options.CellSuppressionSize < 1)
                return;

            try
            {
                int size = global.options.CellSuppressionSize;
                string q = "DELETE report_data WHERE report_id = " + reportId +
                    " AND ( observed_numerator < " + size +
                    " OR observed_denominator < " + size +
                    " OR observed_denominator - observed_numerator < " + size + ")";

                SqlCommand comm = new SqlCommand(q, conn);
                int n = comm.ExecuteNonQuery();
                global.Logger.Log("Cell supression (size = " + size + ") deleted " + n + " cells.");

                comm = new SqlCommand(q, conn);
                n = comm.ExecuteNonQuery();
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        private void RiskAdjust(SqlConnection conn, int reportId)
        {
            try
            {
                // Indirect standardization: (observed / expected) × the population rate from
                // indicator_constants. Observed 0.02, expected 0.01 and pop_rate 0.015 give 0.03.
                // Rows with expected 0 are skipped to avoid dividing by zero.
                string q = " UPDATE report_data " +
                    " SET risk_adjusted_rate = observed_rate / expected_rate * pop.pop_rate " +
                    " FROM report_data " +
                    " JOIN indicator_constants pop " +
                    "  ON report_data.module = pop.module " +
                    " AND report_data.indicator_number = pop.indicator_number " +
                    " AND report_id = " + reportId +
                    " WHERE expected_rate <> 0";

                SqlCommand comm = new SqlCommand(q, conn);
                comm.ExecuteNonQuery();
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        private void SmoothedRates(SqlConnection conn, int reportId)
        {
            try
            {
                if (global.options.CalculateSmoothedRates)
                {
                    // Shrinks the risk-adjusted rate toward pop_rate with weight signal / (signal
                    // + noise / denominator). With signal 0.0001, noise 0.01 and denominator 100
                    // the weight is 0.5, so pop_rate 0.015 and rate 0.03 give 0.0225. Smaller
                    // denominators pull harder toward pop_rate.
                    string q = " UPDATE report_data " +
                        " SET smoothed_rate = pop_rate + " +
                        "  signal / (signal + noise / observed_denominator) * (risk_adjusted_rate - pop_rate) " +
                        " FROM report_data " +
                        " JOIN indicator_constants pop " +
                        "  ON pop.module = report_data.module AND pop.indicator_number = report_data.indicator_number " +
                        " WHERE report_id = " + reportId + " AND observed_denominator <> 0";

                    ShowStatus.Text = "Calculating Smoothed Rates";
                    SqlCommand comm = new SqlCommand(q, conn);
                    int n = comm.ExecuteNonQuery();

                    // The result is then clamped into 0..1, the same way as TruncateRate.
                    q = "UPDATE report_data SET smoothed_rate = 0 " +
                        "  WHERE report_id = " + reportId + " AND smoothed_rate < 0";
                    comm = new SqlCommand(q, conn);
                    n = comm.ExecuteNonQuery();
                    if (n > 0)
                        global.Logger.Log("Adusted smoothed = 0 for " + n + " rows");

                    q = "UPDATE report_data SET smoothed_rate = 1 " +
                        "  WHERE report_id = " + reportId + " AND smoothed_rate > 1";
                    comm = new SqlCommand(q, conn);
                    n = comm.ExecuteNonQuery();
                    if (n > 0)
                        global.Logger.Log("Adusted smoothed rate = 1 for " + n + " rows");
                }
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        private void ConfidenceIntervals(SqlConnection conn, int reportId)
        {
            if (!global.options.CalculateConfidenceInterval)
                return;

            SqlCommand comm;
            string q;
            int n;
            bool riskAdjusted = global.options.CalculateRiskAdjustedRates;
            bool observed = global.options.CalculateObservedRates;

            if (!riskAdjusted && !observed)
                return;

            // Any setting other than 90 uses the 95% constant.
            double zValue = global.options.ConfidenceIntervalPercent == 90 ? global.ConfInterval_90Pct : global.ConfInterval_95Pct;

            try
            {
                if (riskAdjusted)
                {
                    // Risk-adjusted standard error: √expected_dse / denominator, scaled by
                    // pop_rate / expected_rate like the rate itself. The WHERE clause guards the
                    // square root and both divisions.
                    q = "UPDATE report_data " +
                        " SET expected_se = SQRT(expected_dse) / observed_denominator " +
                        " * ic.pop_rate / expected_rate " +
                        " FROM report_data " +
                        " JOIN indicator_constants ic ON ic.module = report_data.module AND ic.indicator_number = report_data.indicator_number " +
                        " WHERE expected_dse IS NOT NULL AND observed_denominator > 0 AND expected_rate > 0 ";
                    comm = new SqlCommand(q, conn);
                    n = comm.ExecuteNonQuery();
                }

                if (observed)
                {
                    // Binomial standard error √(p(1 − p) / n): p 0.1 with n 100 gives 0.03.
                    q = "UPDATE report_data " +
                        " SET observed_se = SQRT((Observed_rate * (1 - observed_rate)) / observed_denominator) " +
                        " WHERE report_id = " + reportId + " AND observed_denominator <> 0";
                    comm = new SqlCommand(q, conn);
                    n = comm.ExecuteNonQuery();
                }

                // The early return above ensures at least one of the two flags is set, so the SET
                // list is never empty. The comma is added only when both parts are present.
                q = "UPDATE report_data SET ";
                if (observed)
                {
                    // Interval = rate ± se × z; for example 0.1 ± 0.03 × z.
                    q += " observed_ci_low = observed_rate - observed_se * " + zValue +
                        ",  observed_ci_high = observed_rate + observed_se * " + zValue;
                }
                if (riskAdjusted)
                {
                    q += (observed ? ", " : "") +
                        " risk_adj_ci_low = risk_adjusted_rate - expected_se * " + zValue +
                        ",  risk_adj_ci_high = risk_adjusted_rate + expected_se * " + zValue;
                }
                q += " WHERE report_id = " + reportId;

                if (debug.showEveryQuery)
                    global.Logger.Log("QUERY: \n\n" + q + "\n");

                comm = new SqlCommand(q, conn);
                n = comm.ExecuteNonQuery();

                // The clamps for both interval kinds are sent as a single batch of UPDATE
                // statements on one command.
                q = "";
                if (observed)
                {
                    q += " UPDATE report_data SET observed_ci_low = 0 WHERE report_id = " + reportId + " AND observed_ci_low < 0 \n" +
                        " UPDATE report_data SET observed_ci_high = 1 WHERE report_id = " + reportId + " AND observed_ci_high > 1 \n";
                }
                if (riskAdjusted)
                {
                    q += " UPDATE report_data SET risk_adj_ci_low = 0 WHERE report_id = " + reportId + " AND risk_adj_ci_low < 0 \n" +
                        " UPDATE report_data SET risk_adj_ci_high = 1 WHERE report_id = " + reportId + " AND risk_adj_ci_high > 1 \n";
                }

                comm = new SqlCommand(q, conn);
                n = comm.ExecuteNonQuery();
                if (n > 0)
                    global.Logger.Log("Adusted " + n + " confidence intervals for < 0 and > 1");
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
            }
        }

        /// <summary>
        /// Inserts the report_list row describing a report and returns its id. The id is MAX(id) +
        /// 1, or 1 when the table is empty: after MAX 4 comes 5. The column list grows one
        /// strat_N_name per stratifier. On any error it shows the error and returns -1.
        /// </summary>
        private int SetupHeader(SqlConnection conn, string target, ArrayList stratNames)
        {
            try
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                string q = "SELECT MAX(id) FROM report_list";
                SqlCommand comm = new SqlCommand(q, conn);
                object maxId = comm.ExecuteScalar();
                int reportId;
                if (maxId == DBNull.Value)
                    reportId = 1;
                else
                    reportId = (int)maxId + 1;

                global.Logger.Log("\nCreating " + target + " report id = " + reportId);

                SqlParameter idParam = new SqlParameter("@id", SqlDbType.Int);
                SqlParameter nameParam = new SqlParameter("@name", SqlDbType.VarChar, 100);
                SqlParameter targetParam = new SqlParameter("@target", SqlDbType.VarChar, 30);
                SqlParameter numStratsParam = new SqlParameter("@num_strats", SqlDbType.Int);
                SqlParameter stratsParam = new SqlParameter("@strats", SqlDbType.VarChar, 300);
                SqlParameter dateParam = new SqlParameter("@date_generated", SqlDbType.DateTime);
                SqlParameter filenameParam = new SqlParameter("@source_data_filename", SqlDbType.VarChar, 200);
                SqlParameter loadedFromParam = new SqlParameter("@loaded_from", SqlDbType.VarChar, 10);
                SqlParameter populationDateParam = new SqlParameter("@population_date", SqlDbType.SmallInt);
                SqlParameter observedParam = new SqlParameter("@has_observed_rates", SqlDbType.VarChar, 1);
                SqlParameter expectedParam = new SqlParameter("@has_expected_rates", SqlDbType.VarChar, 1);
                SqlParameter riskAdjParam = new SqlParameter("@has_risk_adj_rates", SqlDbType.VarChar, 1);
                SqlParameter smoothedParam = new SqlParameter("@has_smoothed_rates", SqlDbType.VarChar, 1);
                SqlParameter confIntervalParam = new SqlParameter("@has_conf_interval", SqlDbType.VarChar, 1);
                SqlParameter cellSuppressionParam = new SqlParameter("@has_cell_suppression", SqlDbType.VarChar, 1);
                SqlParameter asColumnsParam = new SqlParameter("@indicators_as_columns", SqlDbType.VarChar, 1);
                SqlParameter ratesPerParam = new SqlParameter("@rates_per", SqlDbType.Int);
                SqlParameter suppressionSizeParam = new SqlParameter("@supression_size", SqlDbType.SmallInt);

                string columns = "INSERT INTO report_list(id, name, target, num_strats, strats, has_observed_rates, has_expected_rates, " +
                    "has_risk_adj_rates, has_smoothed_rates, has_conf_interval, has_cell_suppression, indicators_as_columns, rates_per, " +
                    "supression_size, population_date, date_generated, source_data_filename, loaded_from, ";
                string values = "VALUES (@id, @name, @target, @num_strats, @strats, @has_observed_rates, @has_expected_rates, " +
                    "@has_risk_adj_rates, @has_smoothed_rates, @has_conf_interval, @has_cell_suppression, @indicators_as_columns, @rates_per, " +
                    "@supression_size, @population_date, @date_generated, @source_data_filename, @loaded_from, ";
                string strats = "";

                // For names Age and Sex this adds strat_1_name and strat_2_name to both lists,
                // with trailing separators trimmed below, and builds strats = "Age, Sex".
                for (int n = 0; n < stratNames.Count; n++)
                {
                    columns += "strat_" + (n + 1) + "_name, ";
                    values += "@strat_" + (n + 1) + "_name, ";
                    strats = strats + stratNames[n].ToString() + ", ";
                }
                columns = columns.TrimEnd(commaspace);
                values = values.TrimEnd(commaspace);

                idParam.Value = reportId;
                nameParam.Value = global.options.ReportTitle;
                targetParam.Value = target;
                numStratsParam.Value = stratNames.Count;
                stratsParam.Value = strats.TrimEnd(commaspace);
                dateParam.Value = DateTime.Now;
                loadedFromParam.Value = "Wizard";
                if (global.options.LoadedInputFilename == null)
                    filenameParam.Value = "(unknown)";
                else
                    filenameParam.Value = global.options.LoadedInputFilename;

                q = columns + ")  " + values + ")";
                comm = new SqlCommand(q, conn);
                // The parameters are matched by name, so the order they are added in does not
                // matter. The values are assigned below, before the command runs.
                comm.Parameters.Add(idParam);
                comm.Parameters.Add(nameParam);
                comm.Parameters.Add(targetParam);
                comm.Parameters.Add(numStratsParam);
                comm.Parameters.Add(stratsParam);
                comm.Parameters.Add(dateParam);
                comm.Parameters.Add(loadedFromParam);
                comm.Parameters.Add(filenameParam);
                comm.Parameters.Add(populationDateParam);
                comm.Parameters.Add(observedParam);
                comm.Parameters.Add(expectedParam);
                comm.Parameters.Add(riskAdjParam);
                comm.Parameters.Add(smoothedParam);
                comm.Parameters.Add(confIntervalParam);
                comm.Parameters.Add(cellSuppressionParam);
                comm.Parameters.Add(asColumnsParam);
                comm.Parameters.Add(ratesPerParam);
                comm.Parameters.Add(suppressionSizeParam);

                // Only area reports record the census year, as DefaultYear; provider headers store
                // NULL.
                if (target.Equals("Area"))
                    populationDateParam.Value = global.options.DefaultYear;
                else
                    populationDateParam.Value = DBNull.Value;

                observedParam.Value = global.options.CalculateObservedRates ? "Y" : "N";
                expectedParam.Value = global.options.CalculateExpectedRates ? "Y" : "N";
                riskAdjParam.Value = global.options.CalculateRiskAdjustedRates ? "Y" : "N";
                smoothedParam.Value = global.options.CalculateSmoothedRates ? "Y" : "N";
                confIntervalParam.Value = global.options.CalculateConfidenceInterval ? "Y" : "N";
                cellSuppressionParam.Value = global.options.ApplyCellSuppression ? "Y" : "N";
                asColumnsParam.Value = global.options.ShowIndicatorsAsColumns ? "Y" : "N";
                ratesPerParam.Value = global.options.RatesPer;
                suppressionSizeParam.Value = global.options.CellSuppressionSize;

                // One parameter per stratifier matches the dynamic strat_N_name columns built
                // above.
                for (int n = 0; n < stratNames.Count; n++)
                    comm.Parameters.AddWithValue("@strat_" + (n + 1) + "_name", stratNames[n]);

                comm.ExecuteNonQuery();
                return reportId;
            }
            catch (SqlException expt)
            {
                global.Logger.ShowError(expt);
                return -1;
            }
            catch (System.Exception expt)
            {
                global.Logger.ShowError(expt);
                return -1;
            }
        }

        /// <summary>
        /// Lists the last steps of the report wizard in the progress panel, with this one
        /// highlighted, as the Wizard does for the screens it shows.
        /// </summary>
        private void ReportWizardProgress()
        {
            // Lists the remaining wizard steps in the side panel, with this step highlighted.
            ProgressAddHeading("Generate Report");
            ProgressAddHilightedItem("Generate Report");
            ProgressAddHeading("View Reports");
            ProgressAddItem("View Report");
        }

        /// <summary>
        /// Starts generation only after the form has drawn once, so the screen is visible before
        /// the long work begins.
        /// </summary>
        private void painter(object obj, System.Windows.Forms.PaintEventArgs pa)
        {
            if (started)
                return;

            started = true;
            KickOffRunThread();
        }

        /// <summary>
        /// A thread created this way is a foreground thread by default, so the process stays alive
        /// until Run returns.
        /// </summary>
        private void KickOffRunThread()
        {
            Thread runThread = new Thread(new ThreadStart(Run));
            runThread.Start();
        }

        /// <summary>
        /// After the base screen handles the cancel, the build loops stop at their next check of
        /// CancelPressed, between indicators.
        /// </summary>
        public override void CancelScreen()
        {
            base.CancelScreen();
            global.Logger.Log("\nCancelling Report Generation\n");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

	
		/// <summary>
		/// Places the title, description, spinner and progress box in WorkArea and the side picture
		/// on the form. The Show* labels sit in a column at x 160 beside their captions.
		/// SetChildIndex fixes the stacking order of the base screen's panels.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ReportGenerator));
			this.ReportLabel = new Label();
			this.IndicatorsLabel = new Label();
			this.ShowReport = new Label();
			this.ProgressLabel = new Label();
			this.ShowIndicator = new Label();
			this.ShowStatus = new Label();
			this.PrettySidePicture = new PictureBox();
			this.TitleLabel = new Label();
			this.WhatIsThisScreenFor = new Label();
			this.ProgressBox = new GroupBox();
			this.ShowIndicatorProgress = new Label();
			this.CurrentIndicatorLabel = new Label();
			this.StratsLabel = new Label();
			this.ShowStratifiers = new Label();
			this.WorkingSpinner = new Label();
			this.WorkArea.SuspendLayout();
			this.ProgressBox.SuspendLayout();
			base.SuspendLayout();
			this.WorkArea.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left);
			this.WorkArea.Controls.Add(this.WorkingSpinner);
			this.WorkArea.Controls.Add(this.ProgressBox);
			this.WorkArea.Controls.Add(this.WhatIsThisScreenFor);
			this.WorkArea.Controls.Add(this.TitleLabel);
			this.WorkArea.DockPadding.All = 46;
			this.WorkArea.Name = "WorkArea";
			this.WorkArea.Size = new Size(368, 440);
			this.Buttons.Location = new Point(0, 488);
			this.Buttons.Name = "Buttons";
			this.Buttons.Size = new Size(722, 32);
			this.ProgressPanel.Name = "ProgressPanel";
			this.ProgressPanel.Size = new Size(144, 440);
			this.Banner.Name = "Banner";
			this.Banner.Size = new Size(936, 46);
			this.ReportLabel.AutoSize = true;
			this.ReportLabel.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.ReportLabel.ForeColor = Color.Black;
			this.ReportLabel.Location = new Point(16, 24);
			this.ReportLabel.Name = "ReportLabel";
			this.ReportLabel.Size = new Size(47, 17);
			this.ReportLabel.TabIndex = 0;
			this.ReportLabel.Text = "Report:";
			this.IndicatorsLabel.AutoSize = true;
			this.IndicatorsLabel.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.IndicatorsLabel.ForeColor = Color.Black;
			this.IndicatorsLabel.Location = new Point(16, 56);
			this.IndicatorsLabel.Name = "IndicatorsLabel";
			this.IndicatorsLabel.Size = new Size(64, 17);
			this.IndicatorsLabel.TabIndex = 1;
			this.IndicatorsLabel.Text = "Indicators:";
			this.ShowReport.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ShowReport.ForeColor = Color.Black;
			this.ShowReport.Location = new Point(160, 24);
			this.ShowReport.Name = "ShowReport";
			this.ShowReport.Size = new Size(88, 23);
			this.ShowReport.TabIndex = 4;
			this.ShowReport.Text = "-";
			this.ProgressLabel.AutoSize = true;
			this.ProgressLabel.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.ProgressLabel.ForeColor = Color.Black;
			this.ProgressLabel.Location = new Point(16, 192);
			this.ProgressLabel.Name = "ProgressLabel";
			this.ProgressLabel.Size = new Size(91, 17);
			this.ProgressLabel.TabIndex = 5;
			this.ProgressLabel.Text = "Current Status:";
			this.ShowIndicator.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ShowIndicator.ForeColor = Color.Black;
			this.ShowIndicator.Location = new Point(160, 80);
			this.ShowIndicator.Name = "ShowIndicator";
			this.ShowIndicator.Size = new Size(88, 23);
			this.ShowIndicator.TabIndex = 11;
			this.ShowStatus.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ShowStatus.ForeColor = Color.Black;
			this.ShowStatus.Location = new Point(160, 192);
			this.ShowStatus.Name = "ShowStatus";
			this.ShowStatus.Size = new Size(160, 40);
			this.ShowStatus.TabIndex = 12;
			this.ShowStatus.Text = "-";
			this.ShowStatus.TextAlign = ContentAlignment.TopRight;
			this.PrettySidePicture.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Right);
			this.PrettySidePicture.BorderStyle = BorderStyle.FixedSingle;
			this.PrettySidePicture.Image = ((Image)(resources.GetObject("PrettySidePicture.Image")));
			this.PrettySidePicture.Location = new Point(512, 48);
			this.PrettySidePicture.Name = "PrettySidePicture";
			this.PrettySidePicture.Size = new Size(216, 440);
			this.PrettySidePicture.TabIndex = 8;
			this.PrettySidePicture.TabStop = false;
			this.TitleLabel.Font = new Font("Microsoft Sans Serif", 12.00F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.TitleLabel.ForeColor = Color.Black;
			this.TitleLabel.Location = new Point(16, 8);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new Size(288, 32);
			this.TitleLabel.TabIndex = 13;
			this.TitleLabel.Text = "Generating Report";
			this.WhatIsThisScreenFor.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
			this.WhatIsThisScreenFor.Location = new Point(16, 72);
			this.WhatIsThisScreenFor.Name = "WhatIsThisScreenFor";
			this.WhatIsThisScreenFor.Size = new Size(328, 56);
			this.WhatIsThisScreenFor.TabIndex = 14;
			this.WhatIsThisScreenFor.Text = "The wizard is preparing your report(s) in the database.  When this is completed" +
				", you will have the opportunity to view and export the report.";
			this.ProgressBox.Controls.Add(this.ShowIndicatorProgress);
			this.ProgressBox.Controls.Add(this.CurrentIndicatorLabel);
			this.ProgressBox.Controls.Add(this.StratsLabel);
			this.ProgressBox.Controls.Add(this.ShowStratifiers);
			this.ProgressBox.Controls.Add(this.ReportLabel);
			this.ProgressBox.Controls.Add(this.ShowReport);
			this.ProgressBox.Controls.Add(this.IndicatorsLabel);
			this.ProgressBox.Controls.Add(this.ShowIndicator);
			this.ProgressBox.Controls.Add(this.ProgressLabel);
			this.ProgressBox.Controls.Add(this.ShowStatus);
			this.ProgressBox.ForeColor = Color.Blue;
			this.ProgressBox.Location = new Point(16, 144);
			this.ProgressBox.Name = "ProgressBox";
			this.ProgressBox.Size = new Size(336, 248);
			this.ProgressBox.TabIndex = 15;
			this.ProgressBox.TabStop = false;
			this.ProgressBox.Text = "Progress";
			this.ShowIndicatorProgress.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ShowIndicatorProgress.ForeColor = Color.Black;
			this.ShowIndicatorProgress.Location = new Point(160, 56);
			this.ShowIndicatorProgress.Name = "ShowIndicatorProgress";
			this.ShowIndicatorProgress.Size = new Size(88, 23);
			this.ShowIndicatorProgress.TabIndex = 18;
			this.ShowIndicatorProgress.Text = "0";
			this.CurrentIndicatorLabel.AutoSize = true;
			this.CurrentIndicatorLabel.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.CurrentIndicatorLabel.ForeColor = Color.Black;
			this.CurrentIndicatorLabel.Location = new Point(16, 80);
			this.CurrentIndicatorLabel.Name = "CurrentIndicatorLabel";
			this.CurrentIndicatorLabel.Size = new Size(104, 17);
			this.CurrentIndicatorLabel.TabIndex = 17;
			this.CurrentIndicatorLabel.Text = "Current Indicator:";
			this.StratsLabel.AutoSize = true;
			this.StratsLabel.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.StratsLabel.ForeColor = Color.Black;
			this.StratsLabel.Location = new Point(16, 112);
			this.StratsLabel.Name = "StratsLabel";
			this.StratsLabel.Size = new Size(63, 17);
			this.StratsLabel.TabIndex = 16;
			this.StratsLabel.Text = "Stratifiers:";
			this.ShowStratifiers.Font = new Font("Microsoft Sans Serif", 9.00F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ShowStratifiers.ForeColor = Color.Black;
			this.ShowStratifiers.Location = new Point(160, 112);
			this.ShowStratifiers.Name = "ShowStratifiers";
			this.ShowStratifiers.Size = new Size(160, 48);
			this.ShowStratifiers.TabIndex = 15;
			this.WorkingSpinner.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.WorkingSpinner.ForeColor = Color.Black;
			this.WorkingSpinner.Location = new Point(336, 32);
			this.WorkingSpinner.Name = "WorkingSpinner";
			this.WorkingSpinner.Size = new Size(40, 32);
			this.WorkingSpinner.TabIndex = 17;
			this.WorkingSpinner.Text = "/";
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(722, 520);
			this.Controls.Add(this.PrettySidePicture);
			base.Name = "ReportGenerator";
			this.Text = "Generate Report";
			base.Controls.SetChildIndex(this.PrettySidePicture, 0);
			base.Controls.SetChildIndex(this.WorkArea, 0);
			base.Controls.SetChildIndex(this.Buttons, 0);
			base.Controls.SetChildIndex(this.Banner, 0);
			base.Controls.SetChildIndex(this.ProgressPanel, 0);
			this.WorkArea.ResumeLayout(false);
			this.ProgressBox.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
