/*
 * Builds quality-indicator reports in a SQL Server database from a wizard screen that shows
 * progress through its labels and a text spinner. SetupHeader inserts the report_list row and
 * fills allStrats with the chosen stratifier names. The rate methods compare allStrats to pick
 * their formulas, so SetupHeader must run first for each report. CalcAllRates then runs UPDATE
 * statements over report_data in a fixed order, where each step reads columns that earlier steps
 * wrote. SummarizeIntoColumnarReport copies the finished rows into a wide report_data_<target>
 * table. Most SQL errors are logged through global.Logger and not rethrown, so later steps still
 * run.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections;

namespace QUALANIX
{
  /// <summary>
  /// Controls and members used here without a declaration, such as WorkArea, Banner, Buttons,
  /// ProgressPanel, helpPage and CancelPressed, come from GWizardScreen.
  /// </summary>
  public class GReportGenerator : GWizardScreen
  {
    protected System.ComponentModel.IContainer components;

    protected Label ProgressLabel;
    protected PictureBox PrettySidePicture;
    protected Label TitleLabel;
    protected GroupBox ProgressBox;
    protected Label WorkingSpinner;
    protected Label WhatIsThisScreenFor;
    protected Label ReportLabel;
    protected Label IndicatorsLabel;
    protected Label StratsLabel;

    /// <summary>
    /// ShowReport, ShowIndicator, ShowStratifiers and ShowIndicatorProgress are public, so code
    /// outside this class can set them. Inside this class only ShowStatus is written, by
    /// CalcObservedAndExpected and CalcSmoothedRates.
    /// </summary>
    public Label ShowReport;
    public Label ShowIndicator;
    public Label ShowStatus;
    public Label ShowStratifiers;
    protected Label CurrentIndicatorLabel;
    public Label ShowIndicatorProgress;
    public ArrayList indicators;
    public int cur_indicator;
    protected int rowsRead;
    private int procstrat;
    public int currentStep;
    /// <summary>
    /// Four frames that Spin shows in turn. spinnerIndex is taken modulo the array length, so index
    /// 0 follows index 3.
    /// </summary>
    private string[] spinnerChars = { "-", "\\", "|", "/" };
    private int spinnerIndex = 0;

    /// <summary>
    /// Steps first and then shows, so the first call after construction shows the second frame, not
    /// "-". Many methods below call it between SQL statements so the label changes while work goes
    /// on.
    /// </summary>
    protected void Spin()
    {
        spinnerIndex = (spinnerIndex + 1) % spinnerChars.Length;
        WorkingSpinner.Text = spinnerChars[spinnerIndex].ToString();
    }
    protected void SpinStop()
    {
      WorkingSpinner.Text = "";
    }
    /// <summary>
    /// Passed to TrimEnd in SetupHeader to cut the trailing ", " from the lists it builds. TrimEnd
    /// removes every trailing comma or space, so "Age, Sex, " becomes "Age, Sex".
    /// </summary>
    protected char[] commaspace = { ',', ' ' };

    /// <summary>
    /// Copied from global.MAXSTRATS when the object is created. GetReports uses it to decide how
    /// many strat_N_name columns to select and read.
    /// </summary>
    private int maxStrats = global.MAXSTRATS;
    /// <summary>
    /// SetupHeader sets this to each stratifier name followed by ", ", e.g. "County, " for a single
    /// County stratifier. TruncateRate, TruncateRateConditional, CalcRiskAdjust, CalcSmoothedRates
    /// and CalcConfidenceIntervals compare it exactly with "County, ", "Hospital ID, ", "Quarter, "
    /// or "". Those cases therefore hold only for one stratifier or none. Until SetupHeader runs it
    /// stays "", and afterwards it keeps the last report's names.
    /// </summary>
    private String allStrats = "";
    /// <summary>
    /// Id of the report whose total-row expected_rate TruncateRate has already divided by 4.
    /// CalcTruncateRates runs twice per CalcAllRates, once directly and once through
    /// CalcRefreshRates, so this guard keeps the division from being applied again. CalcAllRates
    /// resets it to -1.
    /// </summary>
    private int annualizedReportId = -1;
    public int totalSteps = 4;

    /// <summary>
    /// Chooses the help page from global.Target: an Area target gets Help.Generating_Report and any
    /// other target gets the provider variant.
    /// </summary>
    public GReportGenerator()
    {
      InitializeComponent();
      helpPage = (global.Target == Target.Area) ? Help.Generating_Report : Help.Generating_Report_Provider_Report_Wizard;
    }

    /// <summary>
    /// Works in three stages: empty report_data_&lt;rep.target&gt;, insert one row per distinct
    /// stratum cell of rep.id, then fill each indicator's column group from report_data. rep.target
    /// is pasted into table names, so "Provider" gives report_data_Provider. The wide table needs a
    /// &lt;colname&gt;_... column for every field that an indicator's flags select below. Any
    /// SqlException ends the method after logging, leaving the indicators after the failing one
    /// unfilled.
    /// </summary>
    public void SummarizeIntoColumnarReport(System.Data.SqlClient.SqlConnection conn, Report rep)
    {
      global.Logger.iAmAt("SummarizeIntoColumnarReort()");
      try
      {
        string query;
        int result;

        // This local list hides the indicators field. It comes from GetIndicatorsForReport, which
        // returns rep.Inds when that is already set.
        ArrayList indicators = GetIndicatorsForReport(conn, rep);

        // TRUNCATE empties the whole table, so rows of any earlier report with the same target are
        // removed too, not just those of rep.id.
        query = "TRUNCATE TABLE report_data_" + rep.target;
        SqlCommand COMM = new SqlCommand(query, conn);
        COMM.ExecuteNonQuery();

        // The INSERT and the joins below name strat1..strat10 directly, so maxStrats only decides
        // whether this message is logged; the method carries on either way.
        if (maxStrats == 0)
        {
          global.Logger.ShowError("Error - max strats = 10 assumed in summarize()");
        }

        // DISTINCT over is_total_row and the ten strata folds the per-indicator rows into one row
        // per cell. For example, rows for three indicators in each of two counties give two wide
        // rows, plus the distinct total rows.
        query = "INSERT INTO report_data_" + rep.target + @"
				(report_id, is_total_row,  strat1, strat2, strat3, strat4, strat5, 
				 strat6, strat7, strat8, strat9, strat10) 
				SELECT DISTINCT 
				report_id, is_total_row,  strat1, strat2, strat3, strat4, strat5, 
				strat6, strat7, strat8, strat9, strat10
				FROM report_data
				WHERE report_id = " + rep.id;
        global.Logger.ShowQuery("Create wide report rows", query);
        result = new SqlCommand(query, conn).ExecuteNonQuery();
        global.Logger.Log("Wrote " + result + " rows to the wide " + rep.target + " report.");

        // One UPDATE per indicator writes only that indicator's columns into the wide rows. Values
        // come from report_data rows with the same indicator number and module.
        foreach (Indicator ind in indicators)
        {
          global.Logger.iAmAt("Updating wide report for indicator " + ind.name);
          query = "UPDATE report_data_" + rep.target + @"
					SET " + ind.colname + @"_observed_numerator  
					    = rd.observed_numerator ";

          // Indicators without rates get only the numerator column. Each block below adds its
          // columns only when the indicator, and where checked the report, call for them.
          if (ind.hasRates)
          {
            query += @", " + ind.colname + @"_observed_denominator
						= rd.observed_denominator 
						, " + ind.colname + @"_observed_rate 
						= rd.observed_rate ";
          }

          if (ind.hasRates && rep.hasConfInterval)
          {
            query += @", " + ind.colname + @"_observed_ci_low
						= rd.observed_ci_low
						, " + ind.colname + @"_observed_ci_high
						= rd.observed_ci_high ";
          }

          if (ind.hasRates && rep.hasOERatio)
          {
            query += @", " + ind.colname + @"_oe_ratio 
						= rd.oe_ratio ";
          }

          if (ind.hasRates && rep.hasPopRates)
          {
            query += @", " + ind.colname + @"_pop_rate
						= rd.pop_rate ";
          }


          // These three columns depend only on the indicator being risk adjusted, not on the
          // report's hasRiskAdjRates or hasSmoothedRates flags.
          if (ind.riskAdjustDischarge || ind.riskAdjustPop)
          {
            query += @", " + ind.colname + @"_expected_rate 
						= rd.expected_rate 
						, " + ind.colname + @"_risk_adjusted_rate 
						= rd.risk_adjusted_rate 
						, " + ind.colname + @"_smoothed_rate 
						= rd.smoothed_rate ";
          }

          // Risk-adjusted interval columns need both a report with confidence intervals and a
          // risk-adjusted indicator; hasRates is not checked here.
          if (rep.hasConfInterval)
          {

            if (ind.riskAdjustDischarge || ind.riskAdjustPop)
            {
              query += @", " + ind.colname + @"_risk_adj_ci_low
						= rd.risk_adj_ci_low
						, " + ind.colname + @"_risk_adj_ci_high
						= rd.risk_adj_ci_high ";
            }
          }

          // NULL never equals NULL in SQL, so each key is wrapped in COALESCE with the marker '@!'
          // to let cells whose strata are NULL match. A real stratum value equal to '@!' would
          // match a NULL one. The indicator number is pasted into the text, while the module comes
          // from the @MODULE parameter.
          query += @" FROM report_data_" + rep.target + @"
					JOIN report_data rd
					ON report_data_" + rep.target + @".report_id = rd.report_id
					AND COALESCE(report_data_" + rep.target + @".is_total_row, '@!')
					    = COALESCE(rd.is_total_row, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat1, '@!')
					    = COALESCE(rd.strat1, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat2, '@!')
					    = COALESCE(rd.strat2, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat3, '@!')
					    = COALESCE(rd.strat3, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat4, '@!')
					    = COALESCE(rd.strat4, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat5, '@!')
					    = COALESCE(rd.strat5, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat6, '@!')
					    = COALESCE(rd.strat6, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat7, '@!')
					    = COALESCE(rd.strat7, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat8, '@!')
					    = COALESCE(rd.strat8, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat9, '@!')
					    = COALESCE(rd.strat9, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat10, '@!')
					    = COALESCE(rd.strat10, '@!') 
					WHERE rd.indicator_number = " + ind.indicatorNumber
            + @" AND rd.module = @MODULE";

          SqlCommand updateComm = new SqlCommand(query, conn);
          // A null module is sent as DBNull. Then rd.module = NULL is never true, and the UPDATE
          // changes no rows for that indicator.
          updateComm.Parameters.AddWithValue("@MODULE", (object)ind.module ?? DBNull.Value);
          result = updateComm.ExecuteNonQuery();
          global.Logger.Log("Updated " + result + " for " + ind.colname);
        }

        // Only Provider reports get composite columns. Composite1..Composite4 take smoothed_rate
        // from the report_data rows whose composite_id is 1 to 4.
        if (rep.target == "Provider")
        {
          for (int i = 1; i <= 4; i++)
          {
            query = "UPDATE report_data_" + rep.target + @"
					SET Composite" + i + @" = rd.smoothed_rate ";

            query += @" FROM report_data_" + rep.target + @"
					JOIN report_data rd
					ON report_data_" + rep.target + @".report_id = rd.report_id
					AND COALESCE(report_data_" + rep.target + @".is_total_row, '@!')
					    = COALESCE(rd.is_total_row, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat1, '@!')
					    = COALESCE(rd.strat1, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat2, '@!')
					    = COALESCE(rd.strat2, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat3, '@!')
					    = COALESCE(rd.strat3, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat4, '@!')
					    = COALESCE(rd.strat4, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat5, '@!')
					    = COALESCE(rd.strat5, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat6, '@!')
					    = COALESCE(rd.strat6, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat7, '@!')
					    = COALESCE(rd.strat7, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat8, '@!')
					    = COALESCE(rd.strat8, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat9, '@!')
					    = COALESCE(rd.strat9, '@!')
					AND COALESCE(report_data_" + rep.target + @".strat10, '@!')
					    = COALESCE(rd.strat10, '@!') 
					WHERE rd.composite_id = " + i;

            global.Logger.ShowQuery("Update composite data", query);
            result = new SqlCommand(query, conn).ExecuteNonQuery();
            global.Logger.Log("Updated " + result + " for composite " + i);
          }
        }
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    }

    /// <summary>
    /// Returns the indicators present in report_data for rep.id, as Indicator objects built from
    /// the indicators table. A second call for the same Report returns the cached rep.Inds without
    /// querying. On a SqlException the list read so far is returned and not cached.
    /// </summary>
    private ArrayList GetIndicatorsForReport(System.Data.SqlClient.SqlConnection conn, Report rep)
    {
      global.Logger.iAmAt("GetIndicatorsForReport()");
      ArrayList indicators = new ArrayList();
      SqlDataReader dr = null;

      try
      {
        if (rep.Inds != null)
        {
          // Returning inside try still runs finally, where dr is still null and nothing is closed.
          return rep.Inds;
        }

        String query;
        String indicatorFilter = null;
        ArrayList moduleParams = new ArrayList();
        query = "SELECT DISTINCT module, indicator_number FROM report_data"
            + " WHERE report_id = " + rep.id
            + " AND indicator_number IS NOT NULL";
        global.Logger.ShowQuery("Getting indicators for report", query);
        SqlCommand COMM = new SqlCommand(query, conn);
        dr = COMM.ExecuteReader();
        while (dr.Read())
        {
          String module = dr.GetString(0);
          // GetInt16 needs a smallint column. Any other type raises InvalidCastException, which
          // the SqlException handler here does not catch.
          int indNum = dr.GetInt16(1);
          // Names run @module0, @module1, ... because moduleParams.Count grows by one per row.
          // Module values go in as parameters, while indNum is pasted in as a number.
          string paramName = "@module" + moduleParams.Count;
          // indicatorFilter starts as null, and concatenating null with a string in C# yields the string. Each
          // indicator adds "OR (...)" after "WHERE 1 = 2". With no indicators, the query matches
          // nothing and an empty list results.
          indicatorFilter += "OR (module = " + paramName + " AND indicator_number = " + indNum + ") ";
          moduleParams.Add(new SqlParameter(paramName, (object)module));
        }
        // The reader is closed before the second command runs, because a SqlConnection without
        // multiple active result sets allows only one open reader at a time.
        dr.Close();

        // WHERE 1 = 2 matches nothing, so the OR terms alone select rows, e.g. "WHERE 1 = 2 OR
        // (module = @module0 AND indicator_number = 3) OR (...)". ORDER BY 1, 2 sorts by module
        // and then number, which sets the order of the wide-table updates.
        query = "SELECT module, indicator_number, target, colname,"
            + " has_rates, risk_adjust_discharge, risk_adjust_pop"
            + " FROM indicators"
            + " WHERE 1 = 2"
            + " " + indicatorFilter
            + " ORDER BY 1, 2";

        SqlCommand COMM2 = new SqlCommand(query, conn);
        foreach (SqlParameter moduleParam in moduleParams)
        {
          COMM2.Parameters.Add(moduleParam);
        }
        dr = COMM2.ExecuteReader();
        while (dr.Read())
        {
          Indicator ind = new Indicator(
            dr.GetString(0),
            dr.GetInt16(1),
            dr.GetString(2),
            dr.GetString(3),
            dr.GetString(4),
            dr.GetString(5),
            dr.GetString(6));
          indicators.Add(ind);
        }


        // Cached only after both queries succeed. Later callers share this same ArrayList instance
        // through rep.Inds.
        rep.Inds = indicators;
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
      finally
      {
        if (dr != null && !dr.IsClosed)
        {
          dr.Close();
        }
      }
      return indicators;
    } //end of GetIndicatorsForReport()

    /// <summary>
    /// Reads every report_list row oldest first (date_generated, then id) and builds a Report for
    /// each. Each row overwrites report, so the result is the last row read: the newest report,
    /// with the higher id winning a tie. Returns null when the table is empty or when an error
    /// comes before the first row.
    /// </summary>
    public Report GetReports(System.Data.SqlClient.SqlConnection conn)
    {
      global.Logger.iAmAt("GetReports()");
      SqlDataReader dr = null;
      Report report = null;

      try
      {
        string stratq = "strat_1_name";
        // Builds "strat_1_name, strat_2_name, ..." up to maxStrats (global.MAXSTRATS). This requires maxStrats
        // >= 1, and the column index 19 + i below relies on this order.
        for (int x = 2; x <= maxStrats; x++)
        {
          stratq += ", strat_" + x + "_name";
        }

        // Columns 0 to 18 are fixed, and the reads below rely on their positions. The strat names
        // follow from position 19, in stratq order.
        SqlCommand COMM = new SqlCommand(@"
SELECT id, name, target, num_strats, strats, 
date_generated, has_observed_rates, has_expected_rates, has_risk_adj_rates, has_smoothed_rates,
has_conf_interval, has_cell_suppression, rates_per, supression_size, population_date,
indicators_as_columns, show_indicator_names,
has_oe_ratio, has_pop_rates, " + stratq + @"
FROM report_list ORDER BY date_generated, id
", conn);
        dr = COMM.ExecuteReader();

        while (dr.Read())
        {
          int id = dr.GetInt32(0);
          string name = dr.GetString(1);
          string target = dr.GetString(2);
          report = new Report(id, name, target);
          report.numStrats = dr.GetInt16(3);
          report.stratString = dr.GetString(4);
          report.createdDate = dr.GetDateTime(5);
          // Anything other than exactly "Y" in a flag column reads as false.
          report.hasObservedRates = "Y".Equals(dr.GetString(6));
          report.hasExpectedRates = "Y".Equals(dr.GetString(7));
          report.hasRiskAdjRates = "Y".Equals(dr.GetString(8));
          report.hasSmoothedRates = "Y".Equals(dr.GetString(9));
          report.hasConfInterval = "Y".Equals(dr.GetString(10));
          report.hasCellSuppression = "Y".Equals(dr.GetString(11));
          report.ratesPer = dr.GetInt32(12);
          report.suppressionSize = dr.GetInt16(13);
          // populationDate keeps 0 when the column is NULL.
          report.populationDate = 0;
          // intentionally null in db
          if (!dr.IsDBNull(14))
          {
            report.populationDate = dr.GetInt16(14);
          }
          report.indicatorsAsColumns = "Y".Equals(dr.GetString(15));
          report.showIndicatorNames = "Y".Equals(dr.GetString(16));


          report.hasOERatio = "Y".Equals(dr.GetString(17));
          report.hasPopRates = "Y".Equals(dr.GetString(18));


          // 19 is the position of strat_1_name, right after has_pop_rates at position 18.
          int colloc = 19;
          // The array has a fixed size of 10, the number of stratifier columns (maxStrats).
          String[] strats = new String[global.MAXSTRATS];
          // Reads maxStrats name columns. A NULL column becomes a null entry, so unused stratifier
          // slots stay null.
          for (int i = 0; i < maxStrats; i++)
          {
            if (dr.IsDBNull(colloc + i))
            {
              strats[i] = null;
            }
            else
            {
              strats[i] = dr.GetString(colloc + i);
            }
          }
          report.strats = strats;
        }
        dr.Close();
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
      catch (Exception x)
      {
        global.Logger.ShowError(x);
      }
      finally
      {
        if (dr != null && !dr.IsClosed)
        {
          dr.Close();
        }
      }

      return report;
    }  // get reports

    /// <summary>
    /// Sets CancelPressed and logs; it does not stop a SQL command that is already running.
    /// </summary>
    public override void CancelScreen()
    {
      CancelPressed = true;
      global.Logger.Log("\nCancelling Report Generation\n");
    }

    /// <summary>
    /// Loads the indicators marked selected and visible for the current global.Target, one
    /// Indicator per row. On a SqlException it logs the query and message and returns the
    /// indicators read so far.
    /// </summary>
    protected ArrayList GetIndicators(System.Data.SqlClient.SqlConnection conn)
    {
      string query = null;
      SqlDataReader indicatorReader;
      ArrayList indicators = new ArrayList();

      try
      {
        // id is cast to int so GetInt32(2) can read it. The reads below depend on these column
        // positions, 0 to 12.
        query = "SELECT module, indicator_number, cast(id as int), target, colname, "
              + " summary_table,  summarize_num, summarize_den, risk_adjust_discharge, "
              + " risk_adjust_pop, is_composite, is_selected, risk_adj_method "
              + " FROM indicators "
              + " WHERE is_selected = 'Y' AND is_visible = 'Y' "
              + " AND target = " + ((global.Target == Target.Provider) ? "'Provider'" : "'Area'");

        SqlCommand indicatorComm = new SqlCommand(query, conn);
        indicatorReader = indicatorComm.ExecuteReader();

        while (indicatorReader.Read())
        {
          string summaryTable = indicatorReader.GetString(5);
          // With POA rate calculation off, indicators using the 'mcmc' method read from
          // sum_provider_w_denom_wopoa instead of their own summary_table. With it on,
          // summary_table is used as stored.
          if (!global.options.UsePOARateCalc)
          {
            string riskMethod = indicatorReader.GetString(12);
            if (riskMethod == "mcmc")
            {
              summaryTable = "sum_provider_w_denom_wopoa";
            }
          }
          Indicator ind = new Indicator(indicatorReader.GetString(0),
                                        indicatorReader.GetInt16(1),
                                        indicatorReader.GetInt32(2),
                                        indicatorReader.GetString(3),
                                        indicatorReader.GetString(4),
                                        summaryTable,
                                        indicatorReader.GetString(6),
                                        indicatorReader.GetString(7),
                                        indicatorReader.GetString(8),
                                        indicatorReader.GetString(9),
                                        indicatorReader.GetString(10),
                                        indicatorReader.GetString(11));

          indicators.Add(ind);
        }
        indicatorReader.Close();

        global.Logger.Log(indicators.Count + " indicators are selected for this report.");
      }
      catch (SqlException x)
      {
        global.Logger.ShowQuery("Get indicators", query);
        global.Logger.ShowError(x.Message);
      }

      return indicators;
    }  // getting indicators

    /// <summary>
    /// Removes every report, not just one. The area staging tables and report_data are truncated,
    /// and report_data_area, report_data_provider and report_list are emptied with DELETE. The
    /// two-argument Query does not catch, so a failure stops at that table. The tables after it
    /// keep their rows, and the error is logged below.
    /// </summary>
    protected void ClearOldReports(System.Data.SqlClient.SqlConnection conn)
    {
      try
      {
        // sometimes it is needed to leave the database open during generate - because
        // more data is being loaded by xml loader
        if (conn.State != ConnectionState.Open)
        {
          conn.Open();
        }
        // end intentionally left open

        Query(conn, "TRUNCATE TABLE area_report_control");
        Query(conn, "TRUNCATE TABLE area_stratified_populations ");
        Query(conn, "TRUNCATE TABLE area_stratified_discharges ");
        Query(conn, "TRUNCATE TABLE area_population_temp ");
        Query(conn, "TRUNCATE TABLE report_data");
        Query(conn, "DELETE report_data_area");
        Query(conn, "DELETE report_data_provider");
        Query(conn, "DELETE report_list");
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    }

    /// <summary>
    /// Runs each rate step for reportId in an order where later steps read what earlier ones wrote:
    /// suppression deletes small cells first, then observed and expected rates, pop_rate and
    /// signal, risk-adjusted rate, O/E ratio, intervals, smoothed rate, clamping, a refresh pass
    /// and scaling. RatesPer scaling comes last because the clamps hold values to 0..1. With
    /// RatesPer 1000, a rate of 0.012 becomes 12.
    /// </summary>
    protected void CalcAllRates(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      string query;
      // Reset so that TruncateRate may divide this report's quarterly expected rates once during
      // this run.
      annualizedReportId = -1;

      try
      {
        Spin();
        if (global.options.ApplyCellSuppression)
        {
          CalcCellSuppress(conn, reportId);
        }

        Spin();
        CalcObservedAndExpected(conn, reportId);

        Spin();
        if (global.options.CalculatePopRate)
        {
          CalcPopRate(conn, reportId);
        }

        Spin();
        if (global.options.CalculateRiskAdjustedRates ||global.options.CalculateSmoothedRates)
        {
          CalcRiskAdjust(conn, reportId);
        }

        Spin();
        if (global.options.CalculateOERatio)
        {
          CalcOERatio(conn, reportId);
        }

        Spin();
        if (global.options.CalculateConfidenceInterval)
        {
          CalcConfidenceIntervals(conn, reportId);
        }

        Spin();
        if (global.options.CalculateSmoothedRates)
        {
          CalcSmoothedRates(conn, reportId);
        }

        Spin();
        // First clamping pass. CalcRefreshRates then recomputes the dependent values from the
        // clamped columns and clamps again.
        CalcTruncateRates(conn, reportId);

        Spin();
        CalcRefreshRates(conn, reportId);

        Spin();
        if (global.options.RatesPer != 1)
        {
          CalcRatesPer(conn, reportId);
        }

        Spin();
        // Counts rows of rate indicators that have outcomes but a NULL denominator;
        // CalcObservedAndExpected gave such rows no observed_rate. A nonzero count is reported as
        // a data error, and the method still ends normally.
        query = @" SELECT COUNT(*) FROM report_data rd 
JOIN indicators ind ON ind.indicator_number = rd.indicator_number AND ind.module = rd.module
WHERE rd.report_id = " + reportId

             + " AND rd.observed_numerator > 0 " + " AND rd.observed_denominator IS NULL" +
             " AND ind.has_rates = 'Y'";


        SqlCommand COMM2 = new SqlCommand(query, conn);
        int noDenominators = (int)COMM2.ExecuteScalar();

        Spin();
        if (noDenominators > 0)
        {
          global.Logger.ShowError("Data Error: Observed outcomes found in " + noDenominators
              + " stratified cells that do not have populations from the census data.");
        }
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    } //end of CalcAllRates

    /// <summary>
    /// Three statements run in one batch. observed_rate is numerator / denominator. expected_rate
    /// is the expected numerator over pcount, falling back to observed_denominator when pcount is
    /// NULL. parent_indicator is copied from indicators. The 1.0 * forces decimal division, so 3 /
    /// 200 gives 0.015 rather than integer 0. Rows whose divisor is 0 or NULL are left as they
    /// were.
    /// </summary>
    protected void CalcObservedAndExpected(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      string query;

      try
      {
        query = @" UPDATE report_data SET 
  observed_rate = (1.0 * observed_numerator / observed_denominator) 
WHERE report_id = " + reportId
             + @" AND observed_denominator <> 0 
 ; UPDATE report_data SET 
  expected_rate = (1.0 * expected_numerator / ISNULL(pcount, observed_denominator)) 
WHERE report_id = " + reportId
             + " AND ISNULL(pcount, observed_denominator) <> 0" +
              @"; UPDATE report_data SET parent_indicator = ind.parent_indicator
	FROM report_data
	JOIN indicators ind ON report_data.module = ind.module AND ind.indicator_number = report_data.indicator_number
	WHERE report_id = " + reportId +
              @" AND ind.parent_indicator is not null ; ; ";

        ShowStatus.Text = "Calculating Rates";
        SqlCommand comm4 = new SqlCommand(query, conn);
        comm4.ExecuteNonQuery();  // apply the query to the results

        // PDI 6 loses its expected rate. With expected_rate NULL, the later expected_rate <> 0 and
        // > 0 filters leave those rows out of the risk-adjusted, O/E, standard error and smoothed
        // calculations.
        query =
              " ; UPDATE report_data SET "
            + "  expected_rate = null "
            + " WHERE report_id = " + reportId
            + " AND expected_rate is not null "
            + " And (module = 'PDI' AND indicator_number = 6);";

        ShowStatus.Text = "Suppressing PDI6";
        SqlCommand comm5 = new SqlCommand(query, conn);
        comm5.ExecuteNonQuery();  // apply the query to the results     
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    }  // end of CalcObservedAndExpected

    /// <summary>
    /// Numbers the report's rows (sort_order, from 1) in the order the report shows them, so that
    /// a row of a provider report leads to its discharges (PatientLevelReport.startReportByReport).
    /// </summary>
    protected void NumberRows(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      // Builds one list entry and one join condition per stratifier. With MAXSTRATS 2, strats is
      // ", strat1, strat2" and same holds two AND terms.
      string strats = "", same = "";
      for (int i = 1; i <= global.MAXSTRATS; i++)
      {
        strats += ", strat" + i;
        same += " AND COALESCE(report_data.strat" + i + ", '@!') = COALESCE(n.strat" + i + ", '@!')";
      }
      // ROW_NUMBER gives 1, 2, ... over this report's rows in key order. The result is joined back
      // on the same keys, with '@!' and -1 standing in for NULL so that NULL keys match. Rows that
      // share every key are not told apart. Under the usual collations 'N' sorts before 'Y', so an
      // indicator's detail rows come before its total row.
      string query = "UPDATE report_data SET sort_order = n.row_num FROM report_data "
        + " JOIN (SELECT module, indicator_number, composite_id, is_total_row" + strats + ", "
        + " ROW_NUMBER() OVER (ORDER BY module, indicator_number, composite_id, is_total_row" + strats + ") AS row_num "
        + " FROM report_data WHERE report_id = @id) n "
        + " ON COALESCE(report_data.module, '@!') = COALESCE(n.module, '@!') "
        + " AND COALESCE(report_data.indicator_number, -1) = COALESCE(n.indicator_number, -1) "
        + " AND COALESCE(report_data.composite_id, -1) = COALESCE(n.composite_id, -1) "
        + " AND COALESCE(report_data.is_total_row, '@!') = COALESCE(n.is_total_row, '@!')" + same
        + " WHERE report_data.report_id = @id";
      SqlCommand cmd = new SqlCommand(query, conn);
      // Uses the long timeout; @id serves both the inner and the outer filter.
      cmd.CommandTimeout = global.options.QueryLongTimeout;
      cmd.Parameters.AddWithValue("@id", reportId);
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Inserts one total row for ind, with is_total_row 'Y', strat1 'TOTAL', and the sums of the
    /// non-total rows' numerators, denominators, expected numerators and expected_dse. Numerators 3
    /// and 5 over denominators 100 and 300 give 8 / 400, later an observed rate of 0.02. The SELECT
    /// has no GROUP BY, so a row is inserted even when nothing matches, with NULL sums. Each call
    /// adds another row. Its rates come from the rate steps, so it must run before CalcAllRates.
    /// </summary>
    protected void CalcTotalRow(System.Data.SqlClient.SqlConnection conn, int reportId, Indicator ind)
    {
      if (!global.options.CalculateTotals)
      {
        return;
      }

      try
      {
        SqlCommand comm = new SqlCommand(
               "INSERT INTO report_data "
            + " (report_id, module, indicator_number, is_total_row,"
            + "  strat1, observed_numerator, observed_denominator,"
            + "  expected_numerator, expected_dse) "
            + " SELECT " + reportId + ", " + ind.quotedModule + ", "
            + ind.indicatorNumber + ", 'Y', 'TOTAL', "
            + " SUM(observed_numerator), SUM(observed_denominator), "
            + " SUM(expected_numerator), sum(expected_dse) "
            + "  FROM report_data"
            + " WHERE report_id = " + reportId
            + " AND module = " + ind.quotedModule
            + " AND indicator_number = " + ind.indicatorNumber
            + " AND is_total_row = 'N'", conn);
        Spin();
        comm.ExecuteNonQuery();
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    }

    /// <summary>
    /// Multiplies the rate and interval columns of reportId by RatesPer, e.g. 0.012 * 100 = 1.2.
    /// Each call multiplies again, so it must run once, after clamping.
    /// </summary>
    protected void CalcRatesPer(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      try
      {
        int ratesPer = global.options.RatesPer;
        if (ratesPer != 1)
        {
          SqlCommand comm =
              new SqlCommand("UPDATE report_data "
                  + " SET observed_rate = observed_rate * " + ratesPer
                  + ", expected_rate = expected_rate * " + ratesPer
                  + ", risk_adjusted_rate = risk_adjusted_rate * " + ratesPer
                  + ", smoothed_rate = smoothed_rate * " + ratesPer
                  + ", observed_ci_low = observed_ci_low * " + ratesPer
                  + ", observed_ci_high = observed_ci_high * " + ratesPer
                  + ", risk_adj_ci_low = risk_adj_ci_low * " + ratesPer
                  + ", risk_adj_ci_high = risk_adj_ci_high * " + ratesPer
                  + " WHERE report_id = @REPORTID", conn);
          comm.Parameters.AddWithValue("@REPORTID", reportId);
          comm.ExecuteNonQuery();
        }
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    }

    /// <summary>
    /// Works in two modes. When the only stratifier is Quarter (allStrats "Quarter, ") and colname
    /// is expected_rate, positive expected rates on total rows are divided by 4, e.g. 0.08 becomes
    /// 0.02. annualizedReportId limits this to once per report, and no clamping happens in this
    /// mode. Otherwise values below 0 become 0 and values above 1 become 1. colname is pasted into
    /// the SQL, so it must be a column of report_data.
    /// </summary>
    protected void TruncateRate(System.Data.SqlClient.SqlConnection conn, int reportId, String colname)
    {

      int rows;

      if (allStrats == "Quarter, " && colname == "expected_rate")
      {
        if (annualizedReportId == reportId)
        {
          return;
        }
        annualizedReportId = reportId;
        rows = new SqlCommand("UPDATE report_data "
          + " SET " + colname + " = " + colname + "/4.0 "
          + " WHERE report_id = " + reportId + " AND " + colname + " > 0"
          + " AND is_total_row = 'Y'", conn).ExecuteNonQuery();
        if (rows > 0)
        {
          global.Logger.Log("Annualized expected_rate for " + rows + " rows");
        }
      }
      else
      {
        Spin();

        rows = new SqlCommand("UPDATE report_data "
          + " SET " + colname + " = 0 "
          + " WHERE report_id = " + reportId
          + " AND " + colname + " < 0", conn).ExecuteNonQuery();

        if (rows > 0)
        {
          global.Logger.Log("Adjusted " + colname + " = " + 0 + " for " + rows + " rows");
        }

        Spin();

        rows = new SqlCommand("UPDATE report_data "
          + " SET " + colname + " = 1 "
          + " WHERE report_id = " + reportId
          + " AND " + colname + "> 1", conn).ExecuteNonQuery();

        if (rows > 0)
        {
          global.Logger.Log("Adjusted " + colname + " = " + 1 + " for " + rows + " rows");
        }
      }
    }

    /// <summary>
    /// Always raises negative values to 0. The cap at 1 applies to every row for a single County or
    /// Hospital ID stratifier or none, and otherwise to total rows only. In the other case
    /// CalcRiskAdjust stores observed / expected on detail rows, a ratio that may exceed 1.
    /// </summary>
    protected void TruncateRateConditional(System.Data.SqlClient.SqlConnection conn, int reportId, String colname)
    {
      int rows;

      Spin();
      rows = new SqlCommand("UPDATE report_data "
          + " SET " + colname + " = 0 "
          + " WHERE report_id = " + reportId
          + " AND " + colname + " < 0", conn).ExecuteNonQuery();
      if (rows > 0)
      {
        global.Logger.Log("Adjusted " + colname + " = " + 0 + " for " + rows + " rows");
      }

      Spin();
      // changed to match the excel version so the report more closley follows it
      if (allStrats == "County, " || allStrats == "Hospital ID, " || allStrats == "")
      {
        rows = new SqlCommand("UPDATE report_data "
            + " SET " + colname + " = 1 "
            + " WHERE report_id = " + reportId
            + " AND " + colname + "> 1", conn).ExecuteNonQuery();

        if (rows > 0)
        {
          global.Logger.Log("Adjusted " + colname + " = " + 1 + " for " + rows + " rows");
        }
      }
      else
      {
        rows = new SqlCommand("UPDATE report_data "
            + " SET " + colname + " = 1 "
            + " WHERE report_id = " + reportId
            + " AND " + colname + "> 1 AND is_total_row = 'Y'", conn).ExecuteNonQuery();
        if (rows > 0)
        {
          global.Logger.Log("Adjusted " + colname + " = " + 1 + " for " + rows + " rows");
        }
      }
    }

    /// <summary>
    /// Clamps expected rates, risk-adjusted rates and both interval bounds. The high risk-adjusted
    /// bound uses the conditional cap, as risk_adjusted_rate does, while the low bound gets the
    /// plain clamp. A SqlException from any call skips the calls after it.
    /// </summary>
    protected void CalcTruncateRates(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      try
      {
        // observed is handled in clacobserved...
        TruncateRate(conn, reportId, "expected_rate");
        TruncateRateConditional(conn, reportId, "risk_adjusted_rate ");

        TruncateRate(conn, reportId, "observed_ci_high");
        TruncateRate(conn, reportId, "observed_ci_low");

        TruncateRateConditional(conn, reportId, "risk_adj_ci_high");
        TruncateRate(conn, reportId, "risk_adj_ci_low");
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    }

    /// <summary>
    /// Deletes, rather than blanks, the report's cells where the numerator, the denominator or the
    /// non-events (denominator minus numerator) fall below the size. With size 3, a cell of 2 / 500
    /// goes, and so does 98 / 100, since only 2 non-events remain. A NULL in a compared column
    /// makes that test unknown, so such a row goes only if another test is true. Total rows are
    /// checked the same way.
    /// </summary>
    protected void CalcCellSuppress(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      if (!global.options.ApplyCellSuppression
        || global.options.CellSuppressionSize < 1)
      {
        return;
      }

      try
      {
        int affectedRows;
        int suppressSize = global.options.CellSuppressionSize;
        SqlCommand comm =
            new SqlCommand("DELETE report_data"
                + " WHERE report_id = @REPORTID"
                + " AND ( observed_numerator < @MIN"
                + "    OR observed_denominator < @MIN"
                + "    OR observed_denominator - observed_numerator < @MIN"
                + ")", conn);
        comm.Parameters.AddWithValue("@REPORTID", reportId);
        comm.Parameters.AddWithValue("@MIN", suppressSize);

        affectedRows = comm.ExecuteNonQuery();
        global.Logger.Log("Cell supression (size = " + suppressSize
            + ") deleted " + affectedRows + " cells.");
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    } //end of CalcCellSupres

    /// <summary>
    /// With a single County or Hospital ID stratifier or none, every row gets observed / expected *
    /// pop_rate, e.g. 0.03 / 0.02 * 0.025 = 0.0375. With other stratifiers only total rows get
    /// that, and detail rows keep the bare ratio, here 1.5. Rows whose expected_rate is 0 or NULL
    /// are skipped. Each call recomputes from the current columns, so CalcRefreshRates can run it
    /// again.
    /// </summary>
    protected void CalcRiskAdjust(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      try
      {
        if (allStrats == "County, " || allStrats == "Hospital ID, " || allStrats == "")
        {
          new SqlCommand(
              " UPDATE report_data "
              + " SET risk_adjusted_rate = observed_rate / expected_rate * pop_rate "
              + " FROM report_data "
              + " WHERE expected_rate <> 0 AND report_id = " + reportId, conn
            ).ExecuteNonQuery();
        }
        else
        {
          new SqlCommand(
              " UPDATE report_data "
              + " SET risk_adjusted_rate = "
              + " Case "
              + " When is_total_row = 'Y' "
              + " Then observed_rate / expected_rate * pop_rate "
              + " Else observed_rate / expected_rate "
              + " End "
              + " FROM report_data "
              + " WHERE expected_rate <> 0 AND report_id = " + reportId, conn
            ).ExecuteNonQuery();
        }


      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }

    } // end of CalcRiskAdjust

    /// <summary>
    /// Observed over expected, e.g. 0.03 / 0.02 = 1.5. Rows whose expected_rate is 0 or NULL keep
    /// their old oe_ratio.
    /// </summary>
    protected void CalcOERatio(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      try
      {
        new SqlCommand(
            " UPDATE report_data "
            + " SET oe_ratio = observed_rate / expected_rate "
            + " FROM report_data "
            + " WHERE expected_rate <> 0 AND report_id = " + reportId, conn
          ).ExecuteNonQuery();
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    }

    /// <summary>
    /// Copies pop_rate and signal from indicator_rates for each module and indicator number. A rate
    /// row applies when its has_poa matches one in ra_parameters or is 'X', and its has_povcat is
    /// 'X' or matches the povcat option. When POA rate calculation is off, a second statement
    /// replaces both values with the _wopoa ones for 'mcmc' indicators. A failure is logged with
    /// the text of the failing statement.
    /// </summary>
    protected void CalcPopRate(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      string query = null;

      try
      {
        query =
            @" UPDATE report_data
 SET pop_rate = pop.pop_rate, signal = pop.signal
 FROM report_data
 JOIN indicator_rates pop 
     ON report_data.module = pop.module
    AND report_data.indicator_number = pop.indicator_number
 JOIN ra_parameters parm ON parm.has_poa = pop.has_poa OR pop.has_poa = 'X'
 WHERE pop.pop_rate > 0 
 AND ( has_povcat = 'X' OR has_povcat = " + (global.options.UsePovcatRiskAdjustment ? "'Y'" : "'N'") + ")" + @"
 AND report_id = "
             + reportId;
        new SqlCommand(query, conn).ExecuteNonQuery();

        query =
                    @" UPDATE report_data
 SET pop_rate = pop.pop_rate_wopoa, signal = pop.signal_wopoa
 FROM report_data
 JOIN indicator_rates pop 
     ON report_data.module = pop.module
    AND report_data.indicator_number = pop.indicator_number
 JOIN ra_parameters parm ON parm.has_poa = pop.has_poa OR pop.has_poa = 'X'
 JOIN indicators ON report_data.module = indicators.module AND report_data.indicator_number = indicators.indicator_number 
 WHERE indicators.risk_adj_method = 'mcmc' 
 AND pop.pop_rate_wopoa > 0 
 AND ( has_povcat = 'X' OR has_povcat = " + (global.options.UsePovcatRiskAdjustment ? "'Y'" : "'N'") + ")" + @"
 AND report_id = "
            // only replace values for indicators without POA if we're NOT using POA rate calculation settings
             + reportId;

        if(!global.options.UsePOARateCalc)
        {
          new SqlCommand(query, conn).ExecuteNonQuery();
        }

      }
      catch (SqlException x)
      {
        global.Logger.ShowSQLError(query, x);
      }
    } // end of PopRate

    /// <summary>
    /// Shrinks each risk-adjusted rate toward pop_rate: smoothed = w * risk_adjusted + (1 - w) *
    /// pop_rate. For most methods w = signal / (signal + noise²), where noise = pop_rate /
    /// expected_rate / observed_denominator * sqrt(expected_dse). For 'obsv' indicators w = 1 / (1
    /// + observed_se²). Results are then clamped to 0..1 and cleared on parent indicators. A
    /// failing statement is logged with its text, and the rest are skipped.
    /// </summary>
    protected void CalcSmoothedRates(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      string query = null;

      try
      {
        if (global.options.CalculateSmoothedRates)
        {
          // These queries are complex. Essentially:
          // When calculating smoothed rate, the signal:noise ratio is a weighting variable - 
          // being the proportion of the risk-adjusted rate to the national benchmark.
          // The "noise" variable (denominator) differs depending on total vs non-total division.
          if (allStrats == "County, " || allStrats == "Hospital ID, " || allStrats == "")
          {
            // Worked example: signal 0.0001, pop_rate 0.02, expected_rate 0.02, denominator 1000
            // and expected_dse 100 give noise 1 / 1000 * 10 = 0.01, noise² 0.0001 and w 0.5. A
            // risk-adjusted 0.03 then becomes 0.5 * 0.03 + 0.5 * 0.02 = 0.025.
            query = @" UPDATE report_data
SET smoothed_rate = risk_adjusted_rate *
(
	signal
	/
		(
			signal
			+
				
				square
				(
							pop_rate 
							/ 
							expected_rate
							/ 
							observed_denominator 
							* 
							sqrt(expected_dse)
							)

						
		)
)
+	(
		(	
			1-
				(
					signal
					/
						(
							signal
							+
								
								square
								(
										pop_rate 
										/
										expected_rate 
										/ 
										observed_denominator 
										* 
										sqrt(expected_dse)
									)
								
						)
				)
		)
		*
		pop_rate) FROM report_data 
 JOIN indicators ind On report_data.module = ind.module and report_data.indicator_number = ind.indicator_number
 WHERE report_id = "
            + reportId
            + " AND observed_denominator <> 0 AND expected_rate <> 0 AND expected_dse <> 0 "
            + " And ind.risk_adj_method = 'mcmc'"
            ;

            ShowStatus.Text = "Calculating Smoothed Rates ";
            Query(conn, query);

            // The 'obsv' weight uses observed_se, which CalcConfidenceIntervals fills and
            // CalcAllRates runs before this step. Where observed_se is NULL, the result is NULL.
            query = @" UPDATE report_data 
 SET smoothed_rate = (risk_adjusted_rate * ( 1.0 / (1.0 + square(observed_se)))) + (1.0 -  1.0 / (1.0 + square(observed_se))) * pop_rate
 FROM report_data 
 JOIN indicators ind On report_data.module = ind.module and report_data.indicator_number = ind.indicator_number
 WHERE report_id = "
            + reportId
            + " AND observed_denominator <> 0 AND expected_rate <> 0 AND expected_dse <> 0 "
            + " And ind.risk_adj_method = 'obsv'"
            ;
            ShowStatus.Text = "Calculating Smoothed Rates ";
            Query(conn, query);

            // Same weight as the 'mcmc' statement, written as pop_rate + w * (risk_adjusted -
            // pop_rate), which equals w * risk_adjusted + (1 - w) * pop_rate.
            query = @" UPDATE report_data 
 SET smoothed_rate = pop_rate + 
  signal / (signal + SQUARE((pop_rate / expected_rate) * ( 1.0 / observed_denominator) * SQRT(expected_dse))) * (risk_adjusted_rate - pop_rate)
 FROM report_data 
 JOIN indicators ind On report_data.module = ind.module and report_data.indicator_number = ind.indicator_number
 WHERE report_id = "
            + reportId
            + " AND observed_denominator <> 0 AND expected_rate <> 0 AND expected_dse <> 0 " +
            " AND ind.risk_adj_method != 'mcmc' AND ind.risk_adj_method != 'obsv'";
            ShowStatus.Text = "Calculating Smoothed Rates ";
            Query(conn, query);
          }

          else
          {
            // With other stratifiers only total rows are smoothed, and no statement in this branch
            // covers 'obsv' indicators.
            query = @" UPDATE report_data 
 SET smoothed_rate = pop_rate + 
  signal / (signal + SQUARE(pop_rate / expected_rate / observed_denominator * SQRT(expected_dse))) * (risk_adjusted_rate - pop_rate)
 FROM report_data 
 JOIN indicators ind On report_data.module = ind.module and report_data.indicator_number = ind.indicator_number
 WHERE report_id = "
            + reportId
            + " AND observed_denominator <> 0 AND expected_rate <> 0 AND expected_dse <> 0 "
            + " And ind.risk_adj_method = 'mcmc' AND is_total_row = 'Y' ";
            ShowStatus.Text = "Calculating Smoothed Rates ";
            Query(conn, query);

            query = @" UPDATE report_data 
 SET smoothed_rate = pop_rate + 
  signal / (signal + SQUARE((pop_rate / expected_rate) * ( 1.0 / observed_denominator) * SQRT(expected_dse))) * (risk_adjusted_rate - pop_rate)
 FROM report_data 
 JOIN indicators ind On report_data.module = ind.module and report_data.indicator_number = ind.indicator_number
 WHERE report_id = "
            + reportId
            + " AND observed_denominator <> 0 " +
            @" AND expected_rate <> 0 AND expected_dse <> 0 
  AND ind.risk_adj_method != 'mcmc' AND ind.risk_adj_method != 'obsv'
  AND is_total_row = 'Y'";
            ShowStatus.Text = "Calculating Smoothed Rates ";
            Query(conn, query);

            query = @" UPDATE report_data 
 SET smoothed_rate = pop_rate + 
  signal / (signal + SQUARE((pop_rate / expected_rate) * ( 1.0 / observed_denominator) * SQRT(expected_dse))) * (risk_adjusted_rate - pop_rate)
 FROM report_data 
 JOIN indicators ind On report_data.module = ind.module and report_data.indicator_number = ind.indicator_number
 WHERE report_id = "
            + reportId
            + " AND observed_denominator <> 0 " +
            @" AND expected_rate <> 0 AND expected_dse <> 0 
  AND ind.risk_adj_method != 'mcmc' AND ind.risk_adj_method != 'obsv'
  AND is_total_row = 'Y' ";
            ShowStatus.Text = "Calculating Smoothed Rates ";
            Query(conn, query);
          }


          // truncate lower values so that results match excel
          query = "UPDATE report_data"
              + " SET smoothed_rate = 0 "
              + " WHERE report_id = " + reportId
              + " AND smoothed_rate < 0";
          int rows = Query(conn, query);
          if (rows > 0)
          {
            global.Logger.Log("Adjusted smoothed = 0 for " + rows + " rows");
          }

          // filter out "parent" indicus
          query = "UPDATE report_data"
              + " SET smoothed_rate = null "
              + " WHERE report_id = " + reportId
              + " AND parent_indicator is not null";
          // parent_indicator was copied in CalcObservedAndExpected, so those rows end with no
          // smoothed rate.
          rows = Query(conn, query);
          if (rows > 0)
          {
            global.Logger.Log("Adjusted smoothed = missing for " + rows + " rows");
          }

          // The cap at 1 comes after the NULL step; NULL rows fail the > 1 test and stay NULL.
          query = "UPDATE report_data"
              + " SET smoothed_rate = 1 "
              + " WHERE report_id = " + reportId
              + " AND smoothed_rate > 1";
          rows = Query(conn, query);
          if (rows > 0)
          {
            global.Logger.Log("Adjusted smoothed rate = 1 for " + rows + " rows");
          }
        }
      } // end of try
      catch (SqlException x)
      {
        global.Logger.ShowSQLError(query, x);
      }
    } //end of CalcSmoothedRates

    /// <summary>
    /// Second pass after the first clamping. The risk-adjusted rate, O/E ratio, intervals and
    /// smoothed rate are recomputed from the clamped expected_rate and bounds, then clamped again.
    /// Observed rates and pop_rate are not recomputed. The quarter division in TruncateRate does
    /// not repeat, because annualizedReportId already holds this report.
    /// </summary>
    protected void CalcRefreshRates(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      Spin();
      if (global.options.CalculateRiskAdjustedRates || global.options.CalculateSmoothedRates) { CalcRiskAdjust(conn, reportId); }

      Spin();
      if (global.options.CalculateOERatio) { CalcOERatio(conn, reportId); }
      Spin();
      if (global.options.CalculateConfidenceInterval) { CalcConfidenceIntervals(conn, reportId); }

      Spin();
      if (global.options.CalculateSmoothedRates) { CalcSmoothedRates(conn, reportId); }
      Spin();
      CalcTruncateRates(conn, reportId);
      Spin();
    }

    /// <summary>
    /// Adds intervals of rate ± z * standard error, with z from the 90 or 95 percent constant.
    /// expected_se comes from expected_dse, or from p(1 - p) / n for 'obsv' indicators. observed_se
    /// comes from p(1 - p) / n: p 0.1 and n 100 give sqrt(0.0009) = 0.03, so the interval is 0.1 ±
    /// 0.03 * z. The bounds are then held to 0..1.
    /// </summary>
    protected void CalcConfidenceIntervals(System.Data.SqlClient.SqlConnection conn, int reportId)
    {
      if (!global.options.CalculateConfidenceInterval)
      {
        return;
      }

      string query;
      int rows;
      bool rar = global.options.CalculateRiskAdjustedRates;
      bool exp = global.options.CalculateExpectedRates;
      bool obs = global.options.CalculateObservedRates;

      // if none of the rates have been selected for this report the confidence interval has no meaning
      if (!rar && !exp && !obs)
      {
        return;
      }

      // Any setting other than 90 uses the 95 percent value.
      double zValue =
          (global.options.ConfidenceIntervalPercent == 90)
              ? global.ConfInterval_90Pct
              : global.ConfInterval_95Pct;

      try
      {
        #region calculating expected standard error

        if (rar)
        {
          // changed to match the excel version so the report more closley follows it
          if (allStrats == "County, " || allStrats == "Hospital ID, " || allStrats == "")
          {
            // These expected_se statements, and the bound statements at the end, have no report_id
            // condition. They touch every row of report_data that meets their other conditions.
            query = @"UPDATE report_data
 SET expected_se = SQRT(expected_dse) / observed_denominator 
 * pop_rate / expected_rate 
 FROM report_data 
 WHERE expected_dse IS NOT NULL AND observed_denominator > 0 
 AND expected_rate > 0 ";
            rows = new SqlCommand(query, conn).ExecuteNonQuery();

            // Runs after the first statement and overwrites its value for 'obsv' indicators with
            // the binomial error of the observed rate.
            query = @"UPDATE report_data
 SET expected_se = SQRT((Observed_rate * (1 - observed_rate)) / observed_denominator) 
 FROM report_data  rd 
 Join indicators ind ON ind.module = rd.module AND ind.indicator_number = rd.indicator_number
 WHERE risk_adj_method = 'obsv' 
 AND observed_denominator > 0 
 AND expected_rate > 0 ";

            rows = new SqlCommand(query, conn).ExecuteNonQuery();
          }
          else
          {
            // excel is using the condition of (case when row="total" Then pop_rate else expected_rate)
            // this is some sort of indicator that the shown population is the total...
            // so I changed it based on that condition..
            query = @"UPDATE report_data
 SET expected_se = " +
@" Case " +
@" When is_total_row = 'Y' " +
@" Then SQRT(expected_dse) / observed_denominator * pop_rate / expected_rate " +
@" Else SQRT(expected_dse) / observed_denominator * 1.0 / expected_rate " +
@" End " +
@" FROM report_data 
 WHERE expected_dse IS NOT NULL AND observed_denominator > 0 
 AND expected_rate > 0 ";
            // Total rows scale by pop_rate / expected_rate and detail rows by 1 / expected_rate.
            // This matches the two forms of risk_adjusted_rate in CalcRiskAdjust.
            rows = new SqlCommand(query, conn).ExecuteNonQuery();

            query = @"UPDATE report_data
 SET expected_se = SQRT((Observed_rate * (1 - observed_rate)) / observed_denominator) 
 FROM report_data  rd 
 Join indicators ind ON ind.module = rd.module AND ind.indicator_number = rd.indicator_number
 WHERE risk_adj_method = 'obsv' 
 AND observed_denominator > 0 
 AND expected_rate > 0 
 AND is_total_row = 'Y' ";

            rows = new SqlCommand(query, conn).ExecuteNonQuery();
          }
        }
        #endregion

        if (obs)
        {
          query = "UPDATE report_data"
                + " SET observed_se = SQRT((Observed_rate * (1 - observed_rate)) / observed_denominator) "
                + " WHERE report_id = " + reportId
                + " AND observed_denominator <> 0";

          rows = new SqlCommand(query, conn).ExecuteNonQuery();
        }

        #region calculating CI

        // One UPDATE sets whichever bounds apply. The comma before the risk-adjusted part is added
        // only when the observed bounds come first.
        query = "UPDATE report_data SET";
        if (obs)
        {
          query += " observed_ci_low = observed_rate - observed_se * " + zValue
                        + ",  observed_ci_high = observed_rate + observed_se * " + zValue;
        }

        if (rar)
        {
          query += (obs ? ", " : "")
            + " risk_adj_ci_low = risk_adjusted_rate - expected_se * " + zValue
                        + ",  risk_adj_ci_high = risk_adjusted_rate + expected_se * " + zValue;


        }

        query += " WHERE report_id = " + reportId;

        if (debug.showEveryQuery)
        {
          global.Logger.Log("QUERY: \n\n" + query + "\n");
        }

        rows = new SqlCommand(query, conn).ExecuteNonQuery();

        // The bound statements run as one batch of separate UPDATEs, and the logged count covers
        // the whole batch.
        query = "";
        if (obs)
        {
          query += " UPDATE report_data SET observed_ci_low = 0 WHERE observed_ci_low < 0 \n"
               + " UPDATE report_data SET observed_ci_high = 1 WHERE observed_ci_high > 1 \n";
        }

        if (rar)
        {
          query += " UPDATE report_data SET risk_adj_ci_low = 0 WHERE risk_adj_ci_low < 0 \n"
               + " UPDATE report_data SET risk_adj_ci_high = 1 WHERE risk_adj_ci_high > 1 \n";
        }
        rows = new SqlCommand(query, conn).ExecuteNonQuery();
        if (rows > 0)
        {
          global.Logger.Log("Adjusted " + rows + " confidence intervals for < 0 and > 1");
        }
        #endregion
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
      }
    } //end of CalcConfidenceIntervals

    /// <summary>
    /// Runs with the short timeout from global.options.
    /// </summary>
    protected int Query(SqlConnection conn, string msg, string query)
    {
      return Query(conn, msg, query, global.options.QueryShortTimeout);
    }
    /// <summary>
    /// Runs one statement with the given timeout, logs its row count and its time rounded to tenths
    /// (2.34 s logs as 2.3s), and returns the count. A statement starting exactly with "TRUNCATE"
    /// returns -1 and is logged as [ALL]. Any exception is logged and -1 returned, so -1 alone does
    /// not tell a failure from a truncate. The long-query warning appears only while
    /// debug.showEveryQuery is on.
    /// </summary>
    protected int Query(SqlConnection conn, string msg, string query, int timeout)
    {
      try
      {
        Spin();
        DateTime startTime = System.DateTime.Now;

        if (debug.showEveryQuery)
        {
          global.Logger.ShowQuery(msg, query);
        }

        SqlCommand comm = new SqlCommand(query, conn);
        comm.CommandTimeout = timeout;
        int result = comm.ExecuteNonQuery();

        TimeSpan executionTime = System.DateTime.Now - startTime;
        double durationInSeconds = Math.Round(executionTime.TotalSeconds, 1);
        string duration = String.Format("{0:0.0}", durationInSeconds);

        if (result == -1 && query.IndexOf("TRUNCATE") == 0)
        {
          global.Logger.Log("-- " + msg + " rows: [ALL] (" + duration + "s)");
        }
        else
        {
          global.Logger.Log("-- " + msg + " rows: " + result + " (" + duration + "s)");
        }

        if (durationInSeconds > debug.queryDurationWarning && debug.showEveryQuery)
        {
          global.Logger.ShowError("--- LONG QUERY " + duration + "\n\n");
        }

        if (debug.showEveryQuery)
        {
          global.Logger.Log("");
        }

        return result;
      }
      catch (Exception x)
      {
        global.Logger.ShowError("Error with " + msg + ": " + x.Message);
        return -1;
      }
    }

    /// <summary>
    /// Unlike the overload with a message, this one does not catch, so exceptions reach the
    /// caller's handler. It uses the short timeout and returns the affected row count.
    /// </summary>
    protected int Query(SqlConnection conn, string query)
    {
      Spin();
      if (debug.showEveryQuery)
      {
        global.Logger.ShowQuery("Report Generation", query);
      }
      SqlCommand cmd = new SqlCommand(query, conn);
      cmd.CommandTimeout = global.options.QueryShortTimeout;
      return cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Creates the report_list row for a new report and returns its id, or -1 if anything fails.
    /// The id is MAX(id) + 1, or 1 on an empty table. Option flags are stored as 'Y' or 'N', and
    /// each stratifier name fills strat_1_name, strat_2_name and so on. It also rebuilds allStrats,
    /// which the rate methods read, so it must run before CalcAllRates for this report.
    /// </summary>
    protected int SetupHeader(System.Data.SqlClient.SqlConnection conn,
                              string target,
                              ArrayList stratNames)
    {
      global.Logger.iAmAt("In Setup Report Header -- GreportGenerator.SetupHeader() -- Target=" + target);
      SqlDataReader colReader = null;
      try
      {
        if (conn.State != ConnectionState.Open)
        {
          conn.Open();
        }

        SqlCommand COMM;
        string query = "SELECT MAX(id) FROM report_list";

        COMM = new SqlCommand(query, conn);
        object tmp = COMM.ExecuteScalar();
        int maxId;
        // MAX over no rows returns NULL, which ExecuteScalar gives as DBNull.
        if (tmp == DBNull.Value)
        {
          maxId = 1;
        }
        else
        {
          maxId = ((int)tmp) + 1;
        }
        global.Logger.Log("\nCreating " + target + " report id = " + maxId);

        SqlParameter db_id = new SqlParameter("@id", SqlDbType.Int);
        SqlParameter db_name = new SqlParameter("@name", SqlDbType.VarChar, 100);
        SqlParameter db_target = new SqlParameter("@target", SqlDbType.VarChar, 30);
        SqlParameter db_numStrats = new SqlParameter("@num_strats", SqlDbType.Int);
        SqlParameter db_stratsString = new SqlParameter("@strats", SqlDbType.VarChar, 300);
        SqlParameter db_dateGeneratd = new SqlParameter("@date_generated", SqlDbType.DateTime);
        SqlParameter db_sourceDataFile = new SqlParameter("@source_data_filename", SqlDbType.VarChar, 200);
        SqlParameter db_loadedFrom = new SqlParameter("@loaded_from", SqlDbType.VarChar, 10);

        SqlParameter db_hasObservedRates = new SqlParameter("@has_observed_rates", SqlDbType.VarChar, 1);
        SqlParameter db_hasExpectedRates = new SqlParameter("@has_expected_rates", SqlDbType.VarChar, 1);
        SqlParameter db_hasPopRates = new SqlParameter("@has_pop_rates", SqlDbType.VarChar, 1);
        SqlParameter db_hasOERatio = new SqlParameter("@has_oe_ratio", SqlDbType.VarChar, 1);
        SqlParameter db_hasRiskAdjRates = new SqlParameter("@has_risk_adj_rates", SqlDbType.VarChar, 1);
        SqlParameter db_hasSmoothedRates = new SqlParameter("@has_smoothed_rates", SqlDbType.VarChar, 1);
        SqlParameter db_hasConfInterval = new SqlParameter("@has_conf_interval", SqlDbType.VarChar, 1);
        SqlParameter db_hasCellSuppression = new SqlParameter("@has_cell_suppression", SqlDbType.VarChar, 1);
        SqlParameter db_indicatorsAsColumns = new SqlParameter("@indicators_as_columns", SqlDbType.VarChar, 1);
        SqlParameter db_showIndicatorNames = new SqlParameter("@show_indicator_names", SqlDbType.VarChar, 1);
        SqlParameter db_ratesPer = new SqlParameter("@rates_per", SqlDbType.Int);
        SqlParameter db_suppressionSize = new SqlParameter("@supression_size", SqlDbType.SmallInt);

        // Both lists end in ", " so the loop can append strat columns; TrimEnd later removes the
        // last separator.
        string cols = "INSERT INTO report_list(id, name, target, num_strats, strats, "
            + "has_observed_rates, has_expected_rates, has_risk_adj_rates, has_smoothed_rates, "
            + "has_conf_interval, has_cell_suppression, indicators_as_columns, "
            + "show_indicator_names, has_pop_rates, has_oe_ratio, "
            + "rates_per, supression_size, "
            + "date_generated, source_data_filename, loaded_from, ";
        string values = "VALUES (@id, @name, @target, @num_strats, @strats, "
            + "@has_observed_rates, @has_expected_rates, @has_risk_adj_rates, @has_smoothed_rates, "
            + "@has_conf_interval, @has_cell_suppression, @indicators_as_columns, "
            + "@show_indicator_names, @has_pop_rates, @has_oe_ratio, "
            + "@rates_per, @supression_size, "
            + "@date_generated, @source_data_filename, @loaded_from, ";


        // add strat names to database depending on how many we have
        allStrats = "";
        // With names County and Age, cols gains strat_1_name and strat_2_name and values gains the
        // matching parameters. allStrats becomes "County, Age, ", which matches none of the
        // special cases.
        for (int i = 0; i < stratNames.Count; i++)
        {
          cols += "strat_" + (i + 1) + "_name, ";
          values += "@strat_" + (i + 1) + "_name, ";
          allStrats += stratNames[i].ToString() + ", ";
        }

        cols = cols.TrimEnd(commaspace);
        values = values.TrimEnd(commaspace);

        db_id.Value = maxId;
        db_name.Value = global.options.ReportTitle;
        db_target.Value = target;
        db_numStrats.Value = stratNames.Count;
        // Stored without the trailing separator, e.g. "County, Age".
        db_stratsString.Value = allStrats.TrimEnd(commaspace);
        db_dateGeneratd.Value = DateTime.Now;
        db_loadedFrom.Value = "Wizard";
        db_sourceDataFile.Value = ((global.options.LoadedInputFilename == null)
                                    ? "(unknown)"
                                    : global.options.LoadedInputFilename);

        query = cols + ")  " + values + ")";
        global.Logger.ShowQuery("Create Report Entry", query);

        COMM = new SqlCommand(query, conn);
        // Parameters are added before the flag lines below set their values. The command reads
        // each SqlParameter's Value when it executes.
        COMM.Parameters.Add(db_id);
        COMM.Parameters.Add(db_name);
        COMM.Parameters.Add(db_target);
        COMM.Parameters.Add(db_numStrats);
        COMM.Parameters.Add(db_stratsString);
        COMM.Parameters.Add(db_dateGeneratd);
        COMM.Parameters.Add(db_loadedFrom);
        COMM.Parameters.Add(db_sourceDataFile);
        COMM.Parameters.Add(db_hasObservedRates);
        COMM.Parameters.Add(db_hasOERatio);
        COMM.Parameters.Add(db_hasPopRates);
        COMM.Parameters.Add(db_hasExpectedRates);
        COMM.Parameters.Add(db_hasRiskAdjRates);
        COMM.Parameters.Add(db_hasSmoothedRates);
        COMM.Parameters.Add(db_hasConfInterval);
        COMM.Parameters.Add(db_hasCellSuppression);
        COMM.Parameters.Add(db_indicatorsAsColumns);
        COMM.Parameters.Add(db_showIndicatorNames);
        COMM.Parameters.Add(db_ratesPer);
        COMM.Parameters.Add(db_suppressionSize);

        db_hasObservedRates.Value = (global.options.CalculateObservedRates ? "Y" : "N");
        db_hasExpectedRates.Value = (global.options.CalculateExpectedRates ? "Y" : "N");
        db_hasOERatio.Value = (global.options.CalculateOERatio ? "Y" : "N");
        db_hasPopRates.Value = (global.options.CalculatePopRate ? "Y" : "N");
        db_hasRiskAdjRates.Value = (global.options.CalculateRiskAdjustedRates ? "Y" : "N");
        db_hasSmoothedRates.Value = (global.options.CalculateSmoothedRates ? "Y" : "N");
        db_hasConfInterval.Value = (global.options.CalculateConfidenceInterval ? "Y" : "N");
        db_hasCellSuppression.Value = (global.options.ApplyCellSuppression ? "Y" : "N");
        db_indicatorsAsColumns.Value = (global.options.ShowIndicatorsAsColumns ? "Y" : "N");
        db_showIndicatorNames.Value = (global.options.ShowIndicatorNames ? "Y" : "N");
        db_ratesPer.Value = global.options.RatesPer;
        db_suppressionSize.Value = global.options.CellSuppressionSize;

        for (int i = 0; i < stratNames.Count; i++)
        {
          COMM.Parameters.Add("@strat_" + (i + 1) + "_name", stratNames[i]);
        }

        COMM.ExecuteNonQuery();

        return maxId;
      }
      catch (SqlException x)
      {
        global.Logger.ShowError(x);
        return -1;
      }
      catch (Exception x)
      {
        global.Logger.ShowError(x);
        return -1;
      }
      finally
      {
        if (colReader != null && !colReader.IsClosed)
        {
          colReader.Close();
        }
      }
    } //end of SetupHeader

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components is disposed only on the disposing path; base.Dispose runs in both cases.
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GReportGenerator));
      this.ReportLabel = new System.Windows.Forms.Label();
      this.IndicatorsLabel = new System.Windows.Forms.Label();
      this.ShowReport = new System.Windows.Forms.Label();
      this.ProgressLabel = new System.Windows.Forms.Label();
      this.ShowIndicator = new System.Windows.Forms.Label();
      this.ShowStatus = new System.Windows.Forms.Label();
      this.PrettySidePicture = new System.Windows.Forms.PictureBox();
      this.TitleLabel = new System.Windows.Forms.Label();
      this.WhatIsThisScreenFor = new System.Windows.Forms.Label();
      this.ProgressBox = new System.Windows.Forms.GroupBox();
      this.ShowIndicatorProgress = new System.Windows.Forms.Label();
      this.CurrentIndicatorLabel = new System.Windows.Forms.Label();
      this.StratsLabel = new System.Windows.Forms.Label();
      this.ShowStratifiers = new System.Windows.Forms.Label();
      this.WorkingSpinner = new System.Windows.Forms.Label();
      this.WorkArea.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.PrettySidePicture)).BeginInit();
      this.ProgressBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // ProgressPanel
      // 
      this.ProgressPanel.Size = new System.Drawing.Size(144, 440);
      // 
      // WorkArea
      // 
      this.WorkArea.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
      this.WorkArea.Controls.Add(this.WorkingSpinner);
      this.WorkArea.Controls.Add(this.ProgressBox);
      this.WorkArea.Controls.Add(this.WhatIsThisScreenFor);
      this.WorkArea.Controls.Add(this.TitleLabel);
      this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
      this.WorkArea.Size = new System.Drawing.Size(368, 440);
      // 
      // Buttons
      // 
      this.Buttons.Location = new System.Drawing.Point(0, 488);
      this.Buttons.Size = new System.Drawing.Size(722, 32);
      // 
      // Banner
      // 
      this.Banner.Size = new System.Drawing.Size(936, 46);
      // 
      // ReportLabel
      // 
      this.ReportLabel.AutoSize = true;
      this.ReportLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ReportLabel.ForeColor = System.Drawing.Color.Black;
      this.ReportLabel.Location = new System.Drawing.Point(16, 24);
      this.ReportLabel.Name = "ReportLabel";
      this.ReportLabel.Size = new System.Drawing.Size(54, 15);
      this.ReportLabel.TabIndex = 0;
      this.ReportLabel.Text = "Report:";
      // 
      // IndicatorsLabel
      // 
      this.IndicatorsLabel.AutoSize = true;
      this.IndicatorsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.IndicatorsLabel.ForeColor = System.Drawing.Color.Black;
      this.IndicatorsLabel.Location = new System.Drawing.Point(16, 56);
      this.IndicatorsLabel.Name = "IndicatorsLabel";
      this.IndicatorsLabel.Size = new System.Drawing.Size(74, 15);
      this.IndicatorsLabel.TabIndex = 1;
      this.IndicatorsLabel.Text = "Indicators:";
      // 
      // ShowReport
      // 
      this.ShowReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ShowReport.ForeColor = System.Drawing.Color.Black;
      this.ShowReport.Location = new System.Drawing.Point(160, 24);
      this.ShowReport.Name = "ShowReport";
      this.ShowReport.Size = new System.Drawing.Size(88, 23);
      this.ShowReport.TabIndex = 4;
      this.ShowReport.Text = "-";
      // 
      // ProgressLabel
      // 
      this.ProgressLabel.AutoSize = true;
      this.ProgressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ProgressLabel.ForeColor = System.Drawing.Color.Black;
      this.ProgressLabel.Location = new System.Drawing.Point(16, 192);
      this.ProgressLabel.Name = "ProgressLabel";
      this.ProgressLabel.Size = new System.Drawing.Size(102, 15);
      this.ProgressLabel.TabIndex = 5;
      this.ProgressLabel.Text = "Current Status:";
      // 
      // ShowIndicator
      // 
      this.ShowIndicator.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ShowIndicator.ForeColor = System.Drawing.Color.Black;
      this.ShowIndicator.Location = new System.Drawing.Point(160, 80);
      this.ShowIndicator.Name = "ShowIndicator";
      this.ShowIndicator.Size = new System.Drawing.Size(88, 23);
      this.ShowIndicator.TabIndex = 11;
      // 
      // ShowStatus
      // 
      this.ShowStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ShowStatus.ForeColor = System.Drawing.Color.Black;
      this.ShowStatus.Location = new System.Drawing.Point(160, 192);
      this.ShowStatus.Name = "ShowStatus";
      this.ShowStatus.Size = new System.Drawing.Size(160, 40);
      this.ShowStatus.TabIndex = 12;
      this.ShowStatus.Text = "-";
      this.ShowStatus.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // PrettySidePicture
      // 
      this.PrettySidePicture.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.PrettySidePicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.PrettySidePicture.Image = ((System.Drawing.Image)(resources.GetObject("PrettySidePicture.Image")));
      this.PrettySidePicture.Location = new System.Drawing.Point(512, 48);
      this.PrettySidePicture.Name = "PrettySidePicture";
      this.PrettySidePicture.Size = new System.Drawing.Size(216, 440);
      this.PrettySidePicture.TabIndex = 8;
      this.PrettySidePicture.TabStop = false;
      // 
      // TitleLabel
      // 
      this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.TitleLabel.ForeColor = System.Drawing.Color.Black;
      this.TitleLabel.Location = new System.Drawing.Point(16, 8);
      this.TitleLabel.Name = "TitleLabel";
      this.TitleLabel.Size = new System.Drawing.Size(288, 32);
      this.TitleLabel.TabIndex = 13;
      this.TitleLabel.Text = "Generating Report";
      // 
      // WhatIsThisScreenFor
      // 
      this.WhatIsThisScreenFor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.WhatIsThisScreenFor.Location = new System.Drawing.Point(16, 72);
      this.WhatIsThisScreenFor.Name = "WhatIsThisScreenFor";
      this.WhatIsThisScreenFor.Size = new System.Drawing.Size(328, 56);
      this.WhatIsThisScreenFor.TabIndex = 14;
      this.WhatIsThisScreenFor.Text = "The wizard is preparing your report(s) in the database.  When this is completed, " +
    "you will have the opportunity to view and export the report.";
      // 
      // ProgressBox
      // 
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
      this.ProgressBox.ForeColor = System.Drawing.Color.Blue;
      this.ProgressBox.Location = new System.Drawing.Point(16, 144);
      this.ProgressBox.Name = "ProgressBox";
      this.ProgressBox.Size = new System.Drawing.Size(336, 248);
      this.ProgressBox.TabIndex = 15;
      this.ProgressBox.TabStop = false;
      this.ProgressBox.Text = "Progress";
      // 
      // ShowIndicatorProgress
      // 
      this.ShowIndicatorProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ShowIndicatorProgress.ForeColor = System.Drawing.Color.Black;
      this.ShowIndicatorProgress.Location = new System.Drawing.Point(160, 56);
      this.ShowIndicatorProgress.Name = "ShowIndicatorProgress";
      this.ShowIndicatorProgress.Size = new System.Drawing.Size(88, 23);
      this.ShowIndicatorProgress.TabIndex = 18;
      this.ShowIndicatorProgress.Text = "0";
      // 
      // CurrentIndicatorLabel
      // 
      this.CurrentIndicatorLabel.AutoSize = true;
      this.CurrentIndicatorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.CurrentIndicatorLabel.ForeColor = System.Drawing.Color.Black;
      this.CurrentIndicatorLabel.Location = new System.Drawing.Point(16, 80);
      this.CurrentIndicatorLabel.Name = "CurrentIndicatorLabel";
      this.CurrentIndicatorLabel.Size = new System.Drawing.Size(118, 15);
      this.CurrentIndicatorLabel.TabIndex = 17;
      this.CurrentIndicatorLabel.Text = "Current Indicator:";
      // 
      // StratsLabel
      // 
      this.StratsLabel.AutoSize = true;
      this.StratsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.StratsLabel.ForeColor = System.Drawing.Color.Black;
      this.StratsLabel.Location = new System.Drawing.Point(16, 112);
      this.StratsLabel.Name = "StratsLabel";
      this.StratsLabel.Size = new System.Drawing.Size(73, 15);
      this.StratsLabel.TabIndex = 16;
      this.StratsLabel.Text = "Stratifiers:";
      // 
      // ShowStratifiers
      // 
      this.ShowStratifiers.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ShowStratifiers.ForeColor = System.Drawing.Color.Black;
      this.ShowStratifiers.Location = new System.Drawing.Point(160, 112);
      this.ShowStratifiers.Name = "ShowStratifiers";
      this.ShowStratifiers.Size = new System.Drawing.Size(160, 48);
      this.ShowStratifiers.TabIndex = 15;
      // 
      // WorkingSpinner
      // 
      this.WorkingSpinner.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.WorkingSpinner.ForeColor = System.Drawing.Color.Black;
      this.WorkingSpinner.Location = new System.Drawing.Point(336, 32);
      this.WorkingSpinner.Name = "WorkingSpinner";
      this.WorkingSpinner.Size = new System.Drawing.Size(40, 32);
      this.WorkingSpinner.TabIndex = 17;
      this.WorkingSpinner.Text = "/";
      // 
      // GReportGenerator
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(722, 520);
      this.Controls.Add(this.PrettySidePicture);
      this.Name = "GReportGenerator";
      this.Text = "Generate Report";
      this.Controls.SetChildIndex(this.PrettySidePicture, 0);
      this.Controls.SetChildIndex(this.WorkArea, 0);
      this.Controls.SetChildIndex(this.Buttons, 0);
      this.Controls.SetChildIndex(this.Banner, 0);
      this.Controls.SetChildIndex(this.ProgressPanel, 0);
      this.WorkArea.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.PrettySidePicture)).EndInit();
      this.ProgressBox.ResumeLayout(false);
      this.ProgressBox.PerformLayout();
      this.ResumeLayout(false);

    }
    #endregion
  } //end of GReportGenerator class
} // end of QUALANIX namespace
