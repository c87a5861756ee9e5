/*
 * Loads a list of indicator-flag SQL queries from the database, runs them one after another on a
 * single connection, and shows progress in labels and a tab-aligned text table. Run opens the
 * connection and calls GetIndicatorFlagQueries, which fills IndicatorQueries and the pending-row
 * text. It then calls RunIndicatorFlags, which runs each query and moves its row from the pending
 * text to the finished text through ShowIndicatorList. A row whose task is "Risk Adjustment" with
 * clause type "MCMC" is computed by a RARates.RiskAdj object instead of by SQL. The public
 * Current* fields mirror progress for outside readers, and Run's finally block saves module status
 * after a complete, error-free, uncancelled run.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using System.Threading;
using System.Data.SqlClient;

namespace QUALANIX
{
    /// <summary>
    /// Wizard page that runs indicator flagging when the wizard calls Run, and leaves the Next
    /// button enabled only after a run that is neither cancelled nor failed.
    /// </summary>
    [Serializable()]
    public class RunIndicators : GWizardScreen
    {
        public override void CancelScreen()
        {
            base.CancelScreen();
            // RunIndicatorFlags checks this flag before each query, so a cancel takes effect
            // between queries and never interrupts one that is running.
            CancelPressed = true;
        }

        
        /// <summary>
        /// Run moves CurrentStatus from "Starting" to "InProgress" and then to "Finished", which it
        /// sets last in its finally block.
        /// </summary>
        public string CurrentStatus;
        public string CurrentTask;
        public string CurrentIndicator;
        public string CurrentRule;
        public string CurrentMessage;
        public string CurrentIndicatorList;
        /// <summary>
        /// Holds the number of queries, not of distinct indicators, and is the divisor in Run's
        /// completion check.
        /// </summary>
        public int NumberOfIndicators;
        /// <summary>
        /// Counts every query attempted, including those that failed with a SQL error.
        /// </summary>
        public int CurrentQueryNumber;
        public int CurrentNumberOfErrors;

        public string WindowTitle = "Generate Indicator Flags";
        /// <summary>
        /// Set by RANotificationReceived from risk adjustment status text, which reports its
        /// progress against Progress2NumberOfSteps.
        /// </summary>
        public int Progress2CurrentStep;
        public int Progress2NumberOfSteps = 7;
        public string Progress2Message;
        
        

        public class IndicatorQuery
        {
            public string module;
            public int indicator_number;
            public string text;
            public int numRows;
            /// <summary>
            /// Stays "-" when ExecuteNonQuery reports a negative row count, such as -1 for
            /// statements that report no affected rows.
            /// </summary>
            public string numRowsPrint = "-";
            public DateTime start;
            public DateTime finish;
            public string elapsed;
            public string ShowIndicator = "-";
            public string clauseType;
            public int clauseNum;

            public string task = "-";
            public string ShowClause = "-";

            public int ruleId;
            /// <summary>
            /// Left at -1 when the column is null; the log adds the " (n)" suffix only for
            /// Exclusion rows whose number is above 0.
            /// </summary>
            public int exclusionNumber = -1;
            /// <summary>
            /// Exact length of this row's text in myNotRunQueries, so ShowIndicatorList can cut it
            /// from the front of that buffer once the query has run.
            /// </summary>
            public int notRunFormattedLength;
        }
        private ArrayList IndicatorQueries = new ArrayList();
        private int[] LoggerTabs = { 50, 150, 250, 350, 470 };
        /// <summary>
        /// Tab stops for the six columns of DisplayQueryTableHeader. Pending rows fill only the
        /// first four columns, because Rows and Elapsed are not yet known.
        /// </summary>
        private int[] DisplayQueryTableTabs = { 90, 172, 200, 310, 370 };
        private const string DisplayQueryTableHeader = "Task\tIndicator\t#\tRule Type\tRows\tElapsed\n";
        private System.Windows.Forms.PictureBox WizardImage;
        private System.Windows.Forms.Label Heading;
        private System.Windows.Forms.GroupBox CurrentQueryBox;
        private System.Windows.Forms.Label OverallProgressLabel;
        private System.Windows.Forms.Label IndicatorLabel;
        private System.Windows.Forms.Label ShowOverall;
        private System.Windows.Forms.Label ShowIndicator;
        private System.ComponentModel.IContainer components;
        private RichTextBox IndicatorList;
        private Label TaskLabel;
        private Label ShowTask;
        private Label ShowRule;
        private Label QueriesToRunHeading;
        /// <summary>
        /// Counts SQL errors over the life of this screen and is not reset by Run. In batch mode a
        /// nonzero count closes the page with DialogResult.Cancel.
        /// </summary>
        private int ExceptionCount;

        public RunIndicators()
        {
            InitializeComponent();

            this.helpPage = Help.Generate_Indicator_Flags;
        }


        bool started;

        /// <summary>
        /// Generates indicator flags, showing progress along the way
        /// </summary>
        protected override void Run()
        {

            // ----------------- determine the query list --------------
            this.Text = this.WindowTitle + " - RUNNING, Gathering information (DO NOT CLOSE)";
            // Update repaints the label at once, so the message is visible before the database
            // work starts.
            ShowOverall.Text = "Gathering information";
            ShowOverall.Update();

            SqlConnection conn = null;

            try
            {
                CurrentStatus = "Starting";
                // The query list, the flagging queries and the final size log all share this one
                // connection.
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Load the indicator queries to be run
                GetIndicatorFlagQueries(conn);

                this.Text = this.WindowTitle + " - RUNNING, Gathering information (DO NOT CLOSE)";
                // Next stays disabled for the whole run and is re-enabled only on the normal path
                // below.
                Buttons.NextBtn.Enabled = false;

                CurrentStatus = "InProgress";




                // Run them
                this.NumberOfIndicators = IndicatorQueries.Count;


                // When the debug flag skips flagging, CurrentQueryNumber stays 0, so the finally
                // block does not mark any module as generated.
                if (!debug.skipIndicatorFlagging)
                    RunIndicatorFlags(conn);

                // Set by CloseWithError or CloseWithTimeoutError inside RunIndicatorFlags.
                // Returning here leaves Next disabled.
                if (DialogResult == Wizard.TimeoutError || DialogResult == Wizard.ErrorResult)
                    return;

                // Completed successfully, advance to next page.
                Buttons.NextBtn.Enabled = true;

            }
            catch (SqlException d)
            {
                // This catches SQL errors from opening the connection and from
                // CheckModuleExecution, which runs while the query text is built outside
                // GetIndicatorFlagQueries' own try. Other exception types pass through after the
                // finally block.
                global.Logger.ShowError("Error to start indicators generation: " + d.Message);
                return;
            }
            finally
            {
                // The connection can already be closed here if risk adjustment failed after
                // closing it.
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }

                // save that we have finished a successful run
                int percentCompleted = 0;
                // Integer division makes this all or nothing: 50 of 50 queries gives 1 * 100 =
                // 100, while 49 of 50 gives 0 * 100 = 0. An empty list also stays at 0.
                if (NumberOfIndicators > 0)
                    percentCompleted = (CurrentQueryNumber / NumberOfIndicators) * 100;

                // Modules are marked generated only when the run was not cancelled, reached 100
                // percent and had no query errors. Otherwise the stored status keeps its previous setting.
                if (CancelPressed == false && percentCompleted == 100 && CurrentNumberOfErrors == 0)
                {
                    // Generated is set only for selected modules, so here it always becomes true.
                    // Unselected modules keep their stored value.
                    if (global.options.IQIModuleSelected)
                        global.options.IQIModuleGenerated = global.options.IQIModuleSelected;
                    if (global.options.PSIModuleSelected)
                        global.options.PSIModuleGenerated = global.options.PSIModuleSelected;
                    if (global.options.PDIModuleSelected)
                        global.options.PDIModuleGenerated = global.options.PDIModuleSelected;
                    if (global.options.PQIModuleSelected)
                        global.options.PQIModuleGenerated = global.options.PQIModuleSelected;

                    // after a successful run process, indicator generate status True; otherwise keep as the previous setting
                    global.options.SaveModuleValues("status");
                }
                // Finished is set last, so a caller polling the status reads the saved modules.
                CurrentStatus = "Finished";
            }

        }//run

        /// <summary>
        /// Called from RANotificationReceived so that risk adjustment status text appears in the
        /// overall progress label.
        /// </summary>
        public void showMessage(string msg)
        {
            ShowOverall.Text = msg;
            ShowOverall.Update();
        }

        /// <summary>
        /// Sets the result that Run checks after RunIndicatorFlags returns, so Run exits early and
        /// Next stays disabled.
        /// </summary>
        public void CloseWithError() // note non error close is: this.Close();
        {
            // errors from outside
            this.DialogResult = Wizard.ErrorResult;
            this.Close();
        }
        /// <summary>
        /// Same as CloseWithError but with Wizard.TimeoutError, which Run also treats as a failure.
        /// </summary>
        public void CloseWithTimeoutError()
        {
            this.DialogResult = Wizard.TimeoutError;
            this.Close();
        }

        /// <summary>
        /// Builds the WHERE clause appended to the query list. Rows with a null module are always
        /// included, except that after any module has been generated, the rule types listed below
        /// are dropped. Each selected module then adds an OR term. Because AND binds tighter than
        /// OR, the rule exclusion applies only to the null-module rows. With nothing generated yet
        /// and only PSI selected, the result is " where sq.module is null  or sq.module ='PSI' ".
        /// </summary>
        private string GetModuleFilterWhereStatement()
        {

            string query;
            // True only when no module has been generated yet, so that run includes every
            // null-module row.
            if (CheckModuleExecution())
            {
                query = " where sq.module is null ";
            }
            else
            {
                // return to run other IQI enabled modules after a full generation, exclude "set" tables and other N tables
                query = " where sq.module is null and sq.rule_id not in (SELECT id\r\n" +
                        "                                       FROM indicator_rules where clause_type in ('clear area', 'clear provider', 'set summary keys', 'clear exp rates')) ";
            }
            if (global.options.IQIModuleSelected)
            {
                query += " or sq.module ='IQI' ";
            }
            if (global.options.PSIModuleSelected)
            {
                query += " or sq.module ='PSI' ";
            }
            if (global.options.PDIModuleSelected)
            {
                // Selecting PDI also brings in the NQI rows.
                query += " or sq.module ='PDI' or sq.module ='NQI'  ";
            }
            if (global.options.PQIModuleSelected)
            {
                query += " or sq.module ='PQI' ";
            }
            return query;
        }

        /// <summary>
        /// Check if the modules where queries have been run already:
        /// </summary>
        /// <returns>if indicator flagging needs to run, return true;
        ///     otherwise, return false</returns>

        private bool CheckModuleExecution()
        {
            // Opens its own connection instead of the one Run holds, and counts the four "Module
            // Generated" options stored as 'Y'.
            int generatedModuleCount = 0;
            using (SqlConnection DBconn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
            {
                DBconn.Open();
                using (SqlCommand db = DBconn.CreateCommand())
                {
                    db.CommandText = "select count(*) from qi_options where name in ('PDI Module Generated','PQI Module Generated', 'PSI Module Generated', 'IQI Module Generated') and bool_val = 'Y'";
                    db.CommandType = CommandType.Text;

                    // The cast assumes count(*) comes back as a SQL int, which the ExecuteScalar
                    // result is for this query.
                    generatedModuleCount = (int)db.ExecuteScalar();
                }
            }

            if (generatedModuleCount == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// myNotRunQueries holds the display rows still pending, in run order. myRunQueries
        /// collects finished rows. ShowIndicatorList shows finished rows above pending ones.
        /// </summary>
        string myNotRunQueries = "";
        string myRunQueries = "";
        /// <summary>
        /// Fills IndicatorQueries in sort_order and builds the pending-row text. Run ignores the
        /// returned flag, so an empty list simply runs nothing.
        /// </summary>
        private bool GetIndicatorFlagQueries(SqlConnection conn)
        {
            // The reader below reads columns by ordinal 0 to 7, so this select list must keep that
            // order. Flag rules that match the palliative condition are relabelled 'POA
            // Exclusion'.
            string query = 
                "SELECT sq.module, " +    // 0
                "       COALESCE(ind.parent_indicator, ind.indicator_number), " +    // 1
                "       sq.sql, " +      // text
                "  task, " +           // task.  indicator_rules.id is a 1:1 to indicator_sql.id for the same query
                "  Case " +
                "   WHEN clause_type = 'Flag' AND (pal_code  = 'SET_PAL_ONLY' AND diag_set_1 != 'PALLIAD') THEN 'POA Exclusion' " +
                " ELSE clause_type " +
                " END clause_type, " +   // 4   numerator, denominator, exception, etc
                "  sq.rule_id, " +      // 5
                "  exclusion_number, " +  // 6  show that each exclusion clause has a number
                "  COALESCE(comorbidity_bit, bool_var) other_var " + // 7  
                " FROM indicator_sql sq " +
                "  LEFT OUTER JOIN indicator_rules rl ON rl.id = sq.rule_id " +
                "  LEFT OUTER JOIN indicators ind ON ind.module = sq.module " +
                "      AND ind.indicator_number = sq.indicator_number " + GetModuleFilterWhereStatement();
            // sort_order sets both the run order and the runs of rows that share a clause counter
            // below.
            query += " ORDER BY sq.sort_order ";

            try
            {
                if (conn.State != System.Data.ConnectionState.Open) conn.Open();

                SqlCommand db = new SqlCommand(query, conn);
                SqlDataReader rows = db.ExecuteReader();

                string lastModule = null;
                int lastParentIndicator = -1;
                int ruleCount = 0;
                string varName = null;

                while (rows.Read()) {
                    IndicatorQuery m = new IndicatorQuery();
                    if (!rows.IsDBNull(0))
                        m.module = rows.GetString(0);  // module
                    if (!rows.IsDBNull(1))
                        m.indicator_number = rows.GetInt16(1); // indicator number
                    if (!rows.IsDBNull(2))
                       m.text = rows.GetString(2);   // text
                    if (!rows.IsDBNull(3))
                        m.task = rows.GetString(3);   // task
                    if (!rows.IsDBNull(4))
                        m.clauseType = rows.GetString(4); // numerator, denominator, exclusion, exception
                    if (!rows.IsDBNull(5))
                        m.ruleId = rows.GetInt16(5);   // rule id (used for admin)
                    if (!rows.IsDBNull(6))
                        m.exclusionNumber = rows.GetByte(6);   // exclusion sequence # within clause type and indicator number
                    varName = (rows.IsDBNull(7)) ? null : rows.GetString(7);   // comorbidity or other var name
                    // Names longer than 12 characters are cut to 10 characters plus "...", so a
                    // 15-character name is shown as 13 characters.
                    if (varName != null && varName.Length > 12)
                        varName = varName.Substring(0,10) + "...";

                    // The counter restarts whenever the module or the indicator number differs
                    // from the previous row. Clauses are numbered 1, 2, 3 only while one
                    // indicator's rows are contiguous. Consecutive null-module rows share one
                    // counter, with indicator_number left at 0.
                    if (lastParentIndicator != m.indicator_number || lastModule != m.module)
                    {
                        lastParentIndicator = m.indicator_number;
                        lastModule = m.module;
                        ruleCount = 0;
                    }
                    m.clauseNum = ++ruleCount;

                    // Shows "PSI 12" for module rows, or the variable name otherwise. With neither
                    // available it stays "-".
                    if (m.module != null)
                        m.ShowIndicator = String.Format("{0} {1}", m.module, m.indicator_number);
                    else if (varName != null)
                    {
                        m.ShowIndicator = varName;
                    }

                    m.ShowClause = (m.clauseType != null) ? String.Format("{0} {1}", m.clauseType, m.clauseNum) : "-";

                    string s;
                    // Risk adjustment MCMC rows show the task name in the Rule Type column.
                    // ShowIndicatorList repeats this choice so the table stays consistent.
                    if (m.task == "Risk Adjustment" && m.clauseType == "MCMC")
                    s = string.Format("{0}\t{1}\t{2}\t{3}\n", m.task, m.ShowIndicator, m.clauseNum, m.task);
                    else
                    s = string.Format("{0}\t{1}\t{2}\t{3}\n", m.task, m.ShowIndicator, m.clauseNum, m.clauseType);
                        

                    // Stored so the row can later be removed from the front of myNotRunQueries
                    // without parsing the text.
                    m.notRunFormattedLength = s.Length;
                    myNotRunQueries += s;

                    IndicatorQueries.Add(m);
                }
                rows.Close();
                global.Logger.Log("Collected a list of " + this.IndicatorQueries.Count + " indicator queries to run.");
                if (this.IndicatorQueries.Count == 0)
                    return false;
                return true;
            }
            catch (SqlException e2)
            {
                // Rows read before the error stay in IndicatorQueries and will still be run.
                global.Logger.ShowError("Error getting queries: " + e2.Message);
                return false;
            }
        }

        /// <summary>
        /// Set only when risk adjustment throws. The outer catch in RunIndicatorFlags uses it to
        /// choose CloseWithError over rethrowing.
        /// </summary>
        private bool RiskAdjError;
        /// <summary>
        /// Runs each query in list order, updating the labels, the log and the table after each
        /// one. SQL errors are counted and skipped, while a risk adjustment failure ends the whole
        /// run. At the end it logs seconds and hours per task and, in batch mode, closes the page.
        /// </summary>
        private void RunIndicatorFlags(SqlConnection conn)
        {
            global.Logger.Log("Preparing to run " + this.IndicatorQueries.Count + " queries.");

            // Passing null redraws the table showing only the pending rows.
            this.ShowIndicatorList(null);

            // These are parallel lists: steps[i] is a task name and timings[i] its seconds. The
            // first pair is the data-load time kept in global.
            System.Collections.ArrayList steps = new System.Collections.ArrayList();
            System.Collections.ArrayList timings = new System.Collections.ArrayList();
            steps.Add("Load Data");
            timings.Add(global.DataLoadElapsedSeconds);

            DateTime taskStart = DateTime.Now;
            // Starting from the first query's task keeps the first task change from logging an
            // empty step.
            string currentTask = (IndicatorQueries.Count > 0) ? ((IndicatorQuery)IndicatorQueries[0]).task : "-";
            TimeSpan elapsed;
            int numberOfErrors = 0;

            try
            {
                DateTime bigStart = DateTime.Now;

                global.Logger.Log("Starting indicator queries at " + bigStart.ToShortTimeString());

                if (conn.State != System.Data.ConnectionState.Open) conn.Open();


                global.Logger.Log("Currently the connection timeout is " + conn.ConnectionTimeout);
                
                int numQueriesRun = 0;


                global.Logger.Log("\nIndicator Queries");
                global.Logger.SaveTabs();
                global.Logger.SetTabs(this.LoggerTabs);
                global.Logger.Log("Time\tTask\tID\tIndicator\tRule Type\tRows");

                int nSuccessQueries = 0;
                ShowIndicator.Text = "Running first query";
                foreach (IndicatorQuery q in IndicatorQueries)
                {
                    if (CancelPressed || WindowClosed) {
                        global.Logger.Log("Stopping indicator flag process because the user pressed Cancel");
                        break;
                    }
                    ShowTask.Text = q.task;
                    CurrentTask = q.task;
                    CurrentIndicator = q.ShowIndicator;
                    CurrentRule = q.ShowClause;
                    // A task's time is recorded when the task name changes, so a task whose rows
                    // are not contiguous in sort_order appears more than once.
                    if (q.task != currentTask)
                    {
                        // calculate elapsed time for previous task
                        elapsed = DateTime.Now - taskStart;
                        steps.Add(currentTask);
                        timings.Add(Math.Round(elapsed.TotalSeconds, 2));
                        currentTask = q.task;
                        taskStart = DateTime.Now;
                    }

                    ShowIndicator.Text = q.ShowIndicator;
                    ShowRule.Text = q.ShowClause;

                    SqlCommand db = new SqlCommand(q.text, conn);
                    try
                    {
                        q.start = DateTime.Now;
                        db.CommandTimeout = global.options.QueryFlagTimeout;

                        if (q.task == "Risk Adjustment" && q.clauseType == "MCMC")
                        {
                              // The shared connection is closed during risk adjustment and
                              // reopened only after it succeeds. On failure the exception leaves
                              // the loop, so the closed connection is not used again.
                              conn.Close();
                              RARates.RiskAdj raobj = new RARates.RiskAdj();
                              raobj.QINotification += RANotificationReceived;
                              ShowRule.Text = String.Format("{0} {1}", q.task, q.clauseNum);
                              try
                              {
                                  raobj.CalculateRiskAdjustments();
                              }
                              catch (Exception e)
                              {
                                  RiskAdjError = true;
                                  TimeoutError = false;
                                  string msg = e.Message;
                                  // Timeouts are recognised by the text "Timeout expired" in the
                                  // exception or any inner exception, which decides between
                                  // CloseWithTimeoutError and CloseWithError.
                                  if (e.Message.Contains("Timeout expired"))
                                      TimeoutError = true;
                                  else
                                  {
                                      for (Exception ie = e.InnerException; ie != null; ie = ie.InnerException)
                                      {
                                          if (ie.Message.Contains("Timeout expired"))
                                              TimeoutError = true;
                                      }
                                  }
                                  // The wrapper is not a SqlException, so it skips the per-query
                                  // catch and ends the whole run in the outer catch.
                                  throw new Exception("Risk adjustment: ", e);
                              }
                              // Risk adjustment reports no row count, so this fixed value is shown
                              // in the Rows column.
                              q.numRows = 10000;  // indicates to GUI: we don't know but it ran OK
                              conn.Open();
                        }
                        else
                        {
                            q.numRows = db.ExecuteNonQuery();
                        }


                        nSuccessQueries++;
                        if (q.numRows >= 0)
                            q.numRowsPrint = q.numRows.ToString();

                        q.finish = DateTime.Now;
                        elapsed = q.finish - q.start;
                        double elapsedSec = Math.Round(elapsed.TotalSeconds, 1);
                        double elapsedMin = Math.Floor(elapsed.TotalMinutes);
                        q.elapsed = String.Format("{0:0.0}", elapsedSec);
                        string exclNum = null;
                        // Only Exclusion rows with a positive number get a suffix, for example "
                        // (2)".
                        if (q.clauseType != null && q.clauseType.Equals("Exclusion") && q.exclusionNumber > 0)
                        {
                            exclNum = " (" + q.exclusionNumber + ")";
                        }
                        global.Logger.Log(q.elapsed + "\t" + q.task + "\t" + q.ruleId + "\t" +
                                      q.ShowIndicator + "\t" + q.clauseType + exclNum + "\t\t" + q.numRowsPrint);


                        // Moves this query's row from the pending text to the finished text.
                        this.ShowIndicatorList(q);
                    }
                    catch (SqlException se)
                    {
                        // The run continues after a SQL error. ShowIndicatorList is not called for
                        // the failed row, so it is not moved to the finished text.
                        global.Logger.ShowError("SQL Error with rule # " + q.ruleId + " (" + q.module +
                                    q.indicator_number + " " + q.ShowClause + ") : " + se.Message);
                        numberOfErrors++;
                        ExceptionCount++;
                    }
                    // Counts failed queries too, so CurrentQueryNumber reaches the total even when
                    // errors occurred.
                    string msg2 = ++numQueriesRun + " / " + this.IndicatorQueries.Count + " queries completed";
                    this.CurrentQueryNumber = numQueriesRun;
                    this.CurrentNumberOfErrors = numberOfErrors;
                    if (numberOfErrors > 0)
                        msg2 += ", " + numberOfErrors + " errors";
                    // The label turns red at the first error and stays red afterwards.
                    if (numberOfErrors == 1)
                        ShowOverall.ForeColor = Color.Red;
                    if (msg2 != null) ShowOverall.Text = msg2;
                    if (msg2 != null) this.CurrentMessage = msg2;
                }

                // Closes the last task's timing, which the in-loop change check never records.
                elapsed = DateTime.Now - taskStart;
                steps.Add(currentTask);
                timings.Add(Math.Round(elapsed.TotalSeconds, 2));
                // time costs logging on logger enabled DB
                global.Logger.LogDbSize(conn, "After All Indicator Queries");

                if (numberOfErrors == 0)
                {
                    ShowOverall.Text = "All " + this.IndicatorQueries.Count + " queries completed";
                }
                else
                {
                    ShowOverall.Text = "Queries completed.  " + numberOfErrors + " errors occurred.  See the QI Session log.";
                    // Moves the label up by half its height and doubles the height, so the longer
                    // two-line message stays centred on the old position.
                    ShowOverall.Location = new Point(ShowOverall.Location.X, ShowOverall.Location.Y - ShowOverall.Height / 2);
                    ShowOverall.Height = ShowOverall.Height * 2;
                    ShowOverall.ForeColor = Color.Red;
                }

                double totalSeconds = 0, totalHours = 0;
                global.Logger.LogHeading("Elapsed Time");
                global.Logger.Log("\tTask\tSeconds\tHours");
                // Each row's hours come from its own unrounded seconds, while the total uses the
                // sum of rounded seconds. For example, 5400 s shows as 1.5 hours.
                for (int i = 0; i < steps.Count; i++)
                {
                    double s = (double)timings[i];
                    totalHours = Math.Round(s / 3600, 2);
                    s = Math.Round(s, 0);
                    global.Logger.Log("\t" + (string)steps[i] + "\t" + s.ToString() + "\t" + totalHours.ToString());
                    totalSeconds += s;
                }
                totalHours = Math.Round(totalSeconds/3600, 2);
                totalSeconds = Math.Round(totalSeconds, 0);
                global.Logger.LogHeading("\tTotal\t" + totalSeconds.ToString() + "\t" + totalHours.ToString());
           

                DateTime bigFinish = DateTime.Now;
                global.Logger.Log("\n\nCompleted indicator queries " + bigFinish.ToShortDateString() + " " +
                              bigFinish.ToShortTimeString() + "\n\n");

                // Reset
                ShowTask.Text = "-";
                ShowIndicator.Text = "-";
                ShowRule.Text = "";

                // In batch mode the page closes itself, returning Cancel if any SQL error was
                // counted.
                if (global.BatchMode)
                {
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    if (ExceptionCount > 0)
                        DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    Close();
                }
            }
            catch (Exception e)
            {
                // TimeoutError and RiskAdjError are set only in the risk adjustment path. Any
                // other exception is logged and rethrown to Run, whose catch handles only
                // SqlException.
                if (TimeoutError)
                {
                    global.Logger.Log(e.ToString());
                    CloseWithTimeoutError();
                }
                else if (this.RiskAdjError)
                {
                    global.Logger.ShowError(e);
                    CloseWithError();
                }
                else
                {
                    global.Logger.Log(e.ToString());
                    throw;
                }
            }
        }


        // QI Progress Notification
        private void RANotificationReceived(Object sender, RARates.QINotificationEventArgs e)
        {
            // Status text starting with "(" is parsed positionally: the character at index 1 must
            // be a digit, or Int32.Parse throws. The text from index 10 onward becomes
            // Progress2Message, so the status must be at least 10 characters long.
            if (e.Status.StartsWith("("))
            {
                Progress2CurrentStep = Int32.Parse(e.Status.Substring(1, 1));
                Progress2Message = e.Status.Substring(10);
            }
            showMessage(e.Status);
        }
        /// <summary>
        /// Called with null to draw the pending rows, or after a query succeeds to move that
        /// query's row. The tab stops are set before the text is replaced.
        /// </summary>
        private void ShowIndicatorList(IndicatorQuery qq)
        {
            IndicatorList.SelectionTabs = this.DisplayQueryTableTabs;
            if (qq != null)
            {
                string s;
                if (qq.task == "Risk Adjustment" && qq.clauseType == "MCMC")
                    s = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\n", qq.task, qq.ShowIndicator, qq.clauseNum, qq.task, qq.numRowsPrint, qq.elapsed);
                else
                    s = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\n", qq.task, qq.ShowIndicator, qq.clauseNum, qq.clauseType, qq.numRowsPrint, qq.elapsed);

                // Removes characters from the front of the buffer, so it relies on this query's
                // row being the first pending row. Zeroing the length keeps a second call from
                // removing anything more.
                myNotRunQueries = myNotRunQueries.Remove(0, qq.notRunFormattedLength);
                qq.notRunFormattedLength = 0;
                myRunQueries += s;
            }

            // The whole text is rebuilt on each call, and CurrentIndicatorList holds the same
            // string for outside readers.
            this.IndicatorList.Text = DisplayQueryTableHeader + myRunQueries + myNotRunQueries;
            this.CurrentIndicatorList = DisplayQueryTableHeader + myRunQueries + myNotRunQueries;
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer container is disposed only on explicit disposal, not during
			// finalization.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunIndicators));
            this.WizardImage = new System.Windows.Forms.PictureBox();
            this.Heading = new System.Windows.Forms.Label();
            this.OverallProgressLabel = new System.Windows.Forms.Label();
            this.CurrentQueryBox = new System.Windows.Forms.GroupBox();
            this.ShowRule = new System.Windows.Forms.Label();
            this.ShowTask = new System.Windows.Forms.Label();
            this.TaskLabel = new System.Windows.Forms.Label();
            this.ShowIndicator = new System.Windows.Forms.Label();
            this.IndicatorLabel = new System.Windows.Forms.Label();
            this.ShowOverall = new System.Windows.Forms.Label();
            this.IndicatorList = new System.Windows.Forms.RichTextBox();
            this.QueriesToRunHeading = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WizardImage)).BeginInit();
            this.CurrentQueryBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 1488);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.QueriesToRunHeading);
            this.WorkArea.Controls.Add(this.CurrentQueryBox);
            this.WorkArea.Controls.Add(this.Heading);
            this.WorkArea.Controls.Add(this.IndicatorList);
            this.WorkArea.Controls.Add(this.WizardImage);
            this.WorkArea.Location = new System.Drawing.Point(120, 35);
            this.WorkArea.Size = new System.Drawing.Size(1632, 933);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 560);
            this.Buttons.Size = new System.Drawing.Size(866, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(4968, 46);
            // 
            // WizardImage
            // 
            this.WizardImage.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.WizardImage.Image = ((System.Drawing.Image)(resources.GetObject("WizardImage.Image")));
            this.WizardImage.Location = new System.Drawing.Point(481, 10);
            this.WizardImage.Name = "WizardImage";
            this.WizardImage.Size = new System.Drawing.Size(264, 514);
            this.WizardImage.TabIndex = 14;
            this.WizardImage.TabStop = false;
            // 
            // Heading
            // 
            this.Heading.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Heading.Location = new System.Drawing.Point(40, 16);
            this.Heading.Name = "Heading";
            this.Heading.Size = new System.Drawing.Size(336, 24);
            this.Heading.TabIndex = 10;
            this.Heading.Text = "Generating Indicator Flags";
            this.Heading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // OverallProgressLabel
            // 
            this.OverallProgressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OverallProgressLabel.Location = new System.Drawing.Point(8, 88);
            this.OverallProgressLabel.Name = "OverallProgressLabel";
            this.OverallProgressLabel.Size = new System.Drawing.Size(112, 16);
            this.OverallProgressLabel.TabIndex = 19;
            this.OverallProgressLabel.Text = "Overall Progress:";
            // 
            // CurrentQueryBox
            // 
            this.CurrentQueryBox.Controls.Add(this.ShowRule);
            this.CurrentQueryBox.Controls.Add(this.ShowTask);
            this.CurrentQueryBox.Controls.Add(this.TaskLabel);
            this.CurrentQueryBox.Controls.Add(this.ShowIndicator);
            this.CurrentQueryBox.Controls.Add(this.IndicatorLabel);
            this.CurrentQueryBox.Controls.Add(this.ShowOverall);
            this.CurrentQueryBox.Controls.Add(this.OverallProgressLabel);
            this.CurrentQueryBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CurrentQueryBox.Location = new System.Drawing.Point(16, 56);
            this.CurrentQueryBox.Name = "CurrentQueryBox";
            this.CurrentQueryBox.Size = new System.Drawing.Size(440, 120);
            this.CurrentQueryBox.TabIndex = 20;
            this.CurrentQueryBox.TabStop = false;
            this.CurrentQueryBox.Text = "Current Query";
            // 
            // ShowRule
            // 
            this.ShowRule.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowRule.Location = new System.Drawing.Point(224, 56);
            this.ShowRule.Name = "ShowRule";
            this.ShowRule.Size = new System.Drawing.Size(176, 16);
            this.ShowRule.TabIndex = 25;
            this.ShowRule.Text = "-";
            // 
            // ShowTask
            // 
            this.ShowTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowTask.Location = new System.Drawing.Point(136, 24);
            this.ShowTask.Name = "ShowTask";
            this.ShowTask.Size = new System.Drawing.Size(168, 16);
            this.ShowTask.TabIndex = 24;
            this.ShowTask.Text = "-";
            // 
            // TaskLabel
            // 
            this.TaskLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TaskLabel.Location = new System.Drawing.Point(8, 24);
            this.TaskLabel.Name = "TaskLabel";
            this.TaskLabel.Size = new System.Drawing.Size(112, 16);
            this.TaskLabel.TabIndex = 23;
            this.TaskLabel.Text = "Task:";
            // 
            // ShowIndicator
            // 
            this.ShowIndicator.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowIndicator.Location = new System.Drawing.Point(136, 56);
            this.ShowIndicator.Name = "ShowIndicator";
            this.ShowIndicator.Size = new System.Drawing.Size(56, 16);
            this.ShowIndicator.TabIndex = 22;
            this.ShowIndicator.Text = "-";
            // 
            // IndicatorLabel
            // 
            this.IndicatorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IndicatorLabel.Location = new System.Drawing.Point(8, 56);
            this.IndicatorLabel.Name = "IndicatorLabel";
            this.IndicatorLabel.Size = new System.Drawing.Size(112, 16);
            this.IndicatorLabel.TabIndex = 21;
            this.IndicatorLabel.Text = "Indicator:";
            // 
            // ShowOverall
            // 
            this.ShowOverall.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowOverall.Location = new System.Drawing.Point(128, 88);
            this.ShowOverall.Name = "ShowOverall";
            this.ShowOverall.Size = new System.Drawing.Size(306, 16);
            this.ShowOverall.TabIndex = 20;
            this.ShowOverall.Text = "Gathering information";
            // 
            // IndicatorList
            // 
            this.IndicatorList.Location = new System.Drawing.Point(16, 200);
            this.IndicatorList.Name = "IndicatorList";
            this.IndicatorList.Size = new System.Drawing.Size(440, 304);
            this.IndicatorList.TabIndex = 21;
            this.IndicatorList.Text = "";
            // 
            // QueriesToRunHeading
            // 
            this.QueriesToRunHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.QueriesToRunHeading.Location = new System.Drawing.Point(8, 184);
            this.QueriesToRunHeading.Name = "QueriesToRunHeading";
            this.QueriesToRunHeading.Size = new System.Drawing.Size(112, 16);
            this.QueriesToRunHeading.TabIndex = 22;
            this.QueriesToRunHeading.Text = "Queries To Run";
            // 
            // RunIndicators
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(866, 592);
            this.Name = "RunIndicators";
            this.Text = "Generate Indicator Flags";
            this.WorkArea.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WizardImage)).EndInit();
            this.CurrentQueryBox.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Set only in the risk adjustment catch of RunIndicatorFlags and read only by its outer
        /// catch.
        /// </summary>
        bool TimeoutError;
    }
}
