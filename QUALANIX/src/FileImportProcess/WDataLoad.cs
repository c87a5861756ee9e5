/*
 * Runs one discharge-data import on this screen. It clears the previous load's database tables,
 * reads value mappings for mapped ENUM input columns, and streams each parsed file row into a
 * DataLoadWorkflow. When the load ends it writes per-column quality statistics to
 * dataset_column_errors and saves the load options. ProcessFile sets the order: column names are
 * read, PrepareToReadFile wipes old data and builds mappings, then the reader loops through the
 * file, while the overrides OnStartProcessingFile, ProcessRow and FinishWithFile set up, feed and
 * close the workflow. The shared DataLoaderProgress counters feed GetStatus, UpdateStatsDisplay
 * and WriteStats, and GetProcessStatus merges file-read progress with the workflow's queue length
 * into one percentage.
 */
namespace QUALANIX.FileImportProcess
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows.Forms;
    using System.Drawing;
    using QUALANIX.FileImportProcess.FileFormats;
    using QUALANIX.WinQI.Common;
    using QUALANIX.Business;
    using QUALANIX.Business.DataLoad;

    using QUALANIX.WinQI.Common.Logging;
    using System.Linq;
    using QUALANIX.Models;

    /// <summary>
    /// Wizard screen built on FileReaderScreen; the private fields below carry the state of one
    /// load between the overrides and the status methods.
    /// </summary>
    public class WDataLoad : FileReaderScreen
    {
        private bool UseAPRDRG = false;
        private Label LoadedLabel;
        private Label NotLoadedLabel;
        private Label PercentLoadedLabel;
        private Label ExceptionsLabel;
        private Label ShowLoaded;
        private Label ShowNotLoaded;
        private Label ShowPercentLoaded;
        private Label label1;
        private Label ShowExceptions;
        /// <summary>
        /// Result holder for the whole load: ProcessFile clears it before reading, calls
        /// ProcessResults afterwards, then checks ResultCode for Error.
        /// </summary>
        private QUALANIX.Models.BaseModel dataLoadResult = new QUALANIX.Models.BaseModel();
        /// <summary>
        /// An empty string means no error. Any other value makes GetStatus report "ERROR",
        /// re-enables the close button and is passed through as ErrorMsg; after an exception it
        /// holds an HTML fragment.
        /// </summary>
        private string dataLoadError = "";

        /// <summary>
        /// Created in OnStartProcessingFile and set to null once FinishWithFile has disposed it,
        /// which is why GetProcessStatus reads its QueueLength through ?. with a fallback of 0.
        /// </summary>
        private DataLoadWorkflow dataLoader;
        /// <summary>
        /// Counter set shared with the workflow. It stays non-null after the load ends, so
        /// GetStatus and UpdateStatsDisplay keep showing the final counts; until the first
        /// OnStartProcessingFile it is null and GetStatus reports zero counts.
        /// </summary>
        private DataLoaderProgress progress;
        /// <summary>
        /// Set to false in the constructor and latched true in ProcessRow when rejections pile up
        /// early in the file; nothing in this class sets it back.
        /// </summary>
        private bool showWarning;
        /// <summary>
        /// Set to a tenth of the base status's progress_base in OnStartProcessingFile.
        /// </summary>
        private double dataWarningThreshold_Percentage;
        /// <summary>
        /// Early-file window and rejection limit for the warning test in ProcessRow: more than 10
        /// rejected rows while at most 210 rows have been processed sets showWarning.
        /// </summary>
        private const int dataWarningThreshold_RowsRead = 210;
        private int dataWarningThreshold_FailedRows = 10;
        /// <summary>
        /// fileReadComplete and queueLengthOnReadComplete let GetProcessStatus record the workflow
        /// backlog once, on the first status call after the reader reaches 100%, and measure later
        /// progress against that figure.
        /// </summary>
        private bool fileReadComplete;
        /// <summary>
        /// Set when ProcessFile meets an Error result or an exception; GetStatus reports it as
        /// hasError.
        /// </summary>
        private bool hasLoadError;
        private int queueLengthOnReadComplete;
        /// <summary>
        /// Set near the end of FinishWithFile; from then on GetProcessStatus reports 100%.
        /// </summary>
        private bool importComplete;
        /// <summary>
        /// Cached copies of the progress counters, so UpdateStatsDisplay can still fill its labels
        /// when progress is null.
        /// </summary>
        private long totalExceptions;
        private long totalRowsNotLoaded;
        private long totalRowsWithoutRequired;


        /// <summary>
        /// Builds the form, sets the titles and help page, and resets the load options before any
        /// file has been chosen.
        /// </summary>
        public WDataLoad()
        {
            InitializeComponent();

            this.helpPage = QUALANIX.Help.Load_Data_;

            // Initialize flags
            this.TitleLabel.Text = "Loading Discharge Data";
            this.Text = "Load Data";
            dataLoadError = "";
            // Reset values
            global.options.LoadedRows = 0;
            // Called from the constructor, so merely opening this screen truncates the report
            // tables and marks every module as selected but not generated. LoadedRows, zeroed just
            // above, is the value DeleteDischargeTable later reads to size its batched deletes.
            this.resetGlobalOptions();
            this.UseAPRDRG = false;
            this.WhatIsThisScreenFor.Text = "Uploading clean discharge data for analysis";
            showWarning = false;
            this.Status1.Text = "";
            // Add an initial log message
            global.logMsg.Add(new QUALANIX.Models.LogMsg { logType = "Log", logTxt = "Initial Data Load" });
        }

        /// <summary>
        /// Restores the module flags to a fresh state, saves FirstRun=true and the module status,
        /// then empties the report tables. It opens its own SqlConnection from the decoded secure
        /// connection string rather than using the screen's conn, and the using blocks close that
        /// connection and command even if the batch throws.
        /// </summary>
        private void resetGlobalOptions()
        {
            global.options.IQIModuleSelected = true;
            global.options.PSIModuleSelected = true;
            global.options.PDIModuleSelected = true;
            global.options.PQIModuleSelected = true;
            global.options.IQIModuleGenerated = false;
            global.options.PSIModuleGenerated = false;
            global.options.PDIModuleGenerated = false;
            global.options.PQIModuleGenerated = false;
            global.options.FirstRun = true;
            // FirstRun is saved as the string "true" or "false" with type "bool"; saveStatusToDB
            // writes the same option again after the load.
            global.options.SaveAnOptionToDatabase("First Run", (global.options.FirstRun == true ? "true" : "false"), "bool");
            global.options.SaveModuleValues("status");
            using (SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
            {
                conn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("TRUNCATE TABLE area_report_control" +
                    "; TRUNCATE TABLE area_stratified_populations" +
                    "; TRUNCATE TABLE area_stratified_discharges" +
                    "; TRUNCATE TABLE area_population_temp" +
                    "; TRUNCATE TABLE report_data" +
                    "; DELETE report_data_area" +
                    "; DELETE report_data_provider" +
                    "; DELETE report_list" +
                    "; ", conn))
                {
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs one complete import for the given reader. Column names are read from the file
        /// first, then PrepareToReadFile clears old data and builds the column list and mappings,
        /// and only then does LoopThroughFile read the rows. The method returns false only when an
        /// exception escapes; in that case dataLoadError holds an HTML message with the exception
        /// text, the details are logged and CancelPressed is set.
        /// </summary>
        protected override bool ProcessFile(CFileReader reader)
        {
            try
            {
                // Clears results and error text left by an earlier run on the same screen.
                dataLoadResult.ClearResults();
                dataLoadError = "";
                reader.ReadColumnNamesFromFile();
                this.PrepareToReadFile();
                reader.LoopThroughFile();
                dataLoadResult.ProcessResults();

                // An Error result still returns true, because the file was read. Setting
                // hasLoadError and CancelPressed makes GetStatus report the error and keeps the
                // screen from offering another load.
                if (dataLoadResult.ResultCode == QUALANIX.Models.EResultCode.Error)
                {
                    // The records count exceeds the maximum of system
                    this.hasLoadError = true;
                    // To hide 'load another file' button
                    CancelPressed = true;
                    dataLoadError = dataLoadResult.Message;
                }
                return true;
            }
            catch (Exception exx)
            {
                // Verbatim interpolated string, so its paragraphs, indentation and line breaks are
                // kept as written and the exception message lands inside the blockquote. GetStatus
                // hands this text back as ErrorMsg.
                var errorMsg = $@"
                <p>
                  An unexpected error occurred while processing the input file. The import process has been aborted. 
                  Review the session log for more information.
                </p>
                <p>
                  Additional information: 
                  <blockquote>
                    {exx.Message}
                  </blockquote>
                </p>";

                hasLoadError = true;
                global.Logger.ShowError("An unexpected error occurred while processing the input file. The import process has been aborted. Review the session log for more information.");
                global.Logger.LogExceptionDetail(exx);

                // Setting CancelPressed matches the Error branch above.
                CancelPressed = true;
                dataLoadError = errorMsg;
                return false;
            }
        }

        /// <summary>
        /// Fills columns[columnIndex].mapping, a Hashtable from each input value to its
        /// dataset_value_id, by joining dataset_columns, stage_columns and stage_values for ENUM
        /// targets. The command runs on the screen's shared conn, which ExecuteReader needs to be
        /// open. PrepareToReadFile calls this only after GetColumnsFromDatabase has succeeded on
        /// that connection.
        /// </summary>
        private void GetMappingForColumn(int columnIndex)
        {
            SqlDataReader valueReader;
            SqlCommand colCmd;
            Column curColumn = this.columns[columnIndex];

            // We will look for this value later to see if we should add a special column for use in the reports	
            curColumn.hasRetainValue = false;

            try
            {
                // Get all the input values for this column					   			
                colCmd = new SqlCommand("SELECT  sv.value, sv.dataset_value_id " +
                    " FROM dataset_columns ds " +
                    " JOIN stage_columns sc ON ds.target_column = sc.target_column " +
                    " JOIN stage_values sv ON sv.target_column = sc.target_column " +
                    " WHERE target_type = 'ENUM' " +
                    " AND sc.column_number = @column_number", conn);
                // column_number in stage_columns is 1-based, so column index 0 is queried as 1.
                colCmd.Parameters.Add("@column_number", SqlDbType.Int).Value = columnIndex + 1;

                // Get all the input values for this column					   
                valueReader = colCmd.ExecuteReader();

                // Create a mapping collection for this column
                curColumn.mapping = new Hashtable();
                // Each result row adds one entry to the Hashtable created just above, which
                // replaces any mapping left by an earlier call.
                while (valueReader.Read())
                {
                    string key = null;
                    int newval;

                    // Get the key value
                    if (valueReader.IsDBNull(0))
                    {
                        // A NULL input value is stored under the literal key "-NULL-", because a
                        // Hashtable key cannot be null.
                        key = "-NULL-";
                    }
                    else
                    {
                        key = valueReader.GetString(0);
                    }

                    // Get the mapped value
                    if (valueReader.IsDBNull(1))
                    {
                        // A NULL dataset_value_id maps to 0.
                        newval = 0;
                    }
                    else
                    {
                        // GetInt16 reads dataset_value_id as a 16-bit integer, which is then
                        // widened to int.
                        newval = valueReader.GetInt16(1);
                    }
                    // If the same input value comes back twice for this column, Hashtable.Add
                    // throws ArgumentException. That is not a SqlException, so the catch below
                    // does not handle it and it reaches the handler in PrepareToReadFile.
                    curColumn.mapping.Add(key, newval);

                    // If they are mapping to 1099, this means we need to retain the value of this column
                    if (1099 == newval)
                    {
                        curColumn.hasRetainValue = true;
                    }
                }

                // Close the data reader
                valueReader.Close();
            }
            catch (SqlException e)
            {
                // On a database error the column keeps the entries added so far, or its earlier
                // mapping if ExecuteReader itself failed.
                global.Logger.ShowError(e);
            }
        }

        /// <summary>
        /// Builds a snapshot for the UI from GetProcessStatus plus the progress counters. It also
        /// sets the close button: disabled while Status1 reads anything but "Finished", then
        /// enabled again whenever an error message is present, so a failed load can still be
        /// closed.
        /// </summary>
        public GetStatusResult GetStatus()
        {
            var status = this.GetProcessStatus();

            // Clear messages form last run
            if (this.Status1.Text != "Finished")
            {
                ChangeCloseBtn.DisableCloseBtn();
            }
            if (dataLoadError != "")
            {
                ChangeCloseBtn.EnableCloseBtn();
            }

            if (this.progress != null)
            {
                // Once progress exists, the loaded, rejected and exception counts come from it;
                // TotalRowsRead comes from GetRowRead in both branches.
                return new GetStatusResult(
                    status: dataLoadError == "" ? Status1.Text : "ERROR",
                    fileSizeInKb: GetFileSizeInKB(),
                    fileReadSoFarInKb: status.progress_size,
                    progressPct: status.progress_pct,
                    totalRowsRead: GetRowRead(),
                    totalRowsLoaded: progress.InputRowsAccepted,
                    totalRowsNotLoaded: progress.InputRowsRejected,
                    totalExceptions: progress.ExceptionCount,
                    errorMsg: dataLoadError,
                    showWarning: this.showWarning,
                    hasLoadError: this.hasLoadError
                );
            }
            else
            {
                // Before OnStartProcessingFile has created progress, all three counts are reported
                // as 0.
                return new GetStatusResult(
                    status: dataLoadError == "" ? Status1.Text : "ERROR",
                    fileSizeInKb: GetFileSizeInKB(),
                    fileReadSoFarInKb: status.progress_size,
                    progressPct: status.progress_pct,
                    totalRowsRead: GetRowRead(),
                    totalRowsLoaded: 0,
                    totalRowsNotLoaded: 0,
                    totalExceptions: 0,
                    errorMsg: dataLoadError,
                    showWarning: this.showWarning,
                    hasLoadError: this.hasLoadError
                );
            }
        }

        /// <summary>
        /// Immutable snapshot returned by GetStatus; the constructor's hasLoadError argument is
        /// exposed as hasError.
        /// </summary>
        public class GetStatusResult
        {
            public string Status { get; }
            public long FileSizeInKB { get; }
            public long FileReadSoFarInKB { get; }
            public int ProgressPct { get; }
            public int TotalRowsRead { get; }
            public int TotalRowsLoaded { get; }
            public long TotalRowsNotLoaded { get; }
            public long TotalExceptions { get; }
            public string ErrorMsg { get; }
            public bool showWarning { get; }
            public bool hasError { get; }

            public GetStatusResult(string status, long fileSizeInKb, long fileReadSoFarInKb, int progressPct, int totalRowsRead, int totalRowsLoaded, long totalRowsNotLoaded, long totalExceptions, string errorMsg, bool showWarning,bool hasLoadError)
            {
                Status = status;
                FileSizeInKB = fileSizeInKb;
                FileReadSoFarInKB = fileReadSoFarInKb;
                ProgressPct = progressPct;
                TotalRowsRead = totalRowsRead;
                TotalRowsLoaded = totalRowsLoaded;
                TotalRowsNotLoaded = totalRowsNotLoaded;
                TotalExceptions = totalExceptions;
                ErrorMsg = errorMsg;
                this.showWarning = showWarning;
                this.hasError = hasLoadError;
            }
        }

        /// <summary>
        /// Clears the previous load's data, loads the column list, locates key columns, reads value
        /// mappings and logs the column mapping. If GetColumnsFromDatabase returns false it stops
        /// early, so key columns, mappings and the mapping log are skipped. Any exception,
        /// including one from DeleteDischargeTable or GetMappingForColumn, is shown to the user and
        /// the method returns normally, so ProcessFile goes on to LoopThroughFile.
        /// </summary>
        public override void PrepareToReadFile()
        {
            int i;

            try
            {
                // Old discharge data is deleted before the column list is fetched, so the deletion
                // happens even if GetColumnsFromDatabase then fails.
                DeleteDischargeTable(this.conn);
                Status1.Text = "Getting Column List";
                if (false == this.GetColumnsFromDatabase(this.conn))
                {
                    return;
                }
                this.SetKeyColumnLocations();

                // Only columns that have a mapping and an ENUM qiDataType have their value mapping
                // read.
                for (i = 0; i < this.columns.Length; i++)
                {
                    //Only ENUM fields are mapped
                    if (columns[i].hasMapping && columns[i].qiDataType.Equals("ENUM"))
                    {
                        this.GetMappingForColumn(i);
                    }
                }

                this.ShowInputMapping(this.columns);
            }
            catch (Exception E)
            {
                global.Logger.ShowError("Setting up discharge procedures and diagnoses mappings", E);
            }
        }

        /// <summary>
        /// Combines file-read progress with the workflow backlog into one percentage. Reading the
        /// file fills 0 to 85%. After the reader reaches 100%, the first call records the
        /// workflow's QueueLength, and later calls add up to 14 points as that queue drains, capped
        /// at 99; only importComplete gives 100. Example: a reader at 60% shows 51. At 100% with
        /// 400 queued rows recorded and 100 left, finishedPct is 0.75, which adds (int)10.5 = 10
        /// for a total of 95.
        /// </summary>
        public override ProcessStatus GetProcessStatus()
        {
            var status = base.GetProcessStatus();

            // Taken before the scaling below, because after the 85% adjustment the value could
            // never equal 100.
            var readFileComplete = status.progress_pct == 100;
            if (importComplete)
            {
                status.progress_pct = 100;
                return status;
            }

            //Adjust percentage base by 85%, to reserve progress for the info loading and calculating percentage
            status.progress_pct = (int)(status.progress_pct * 0.85);


            if (readFileComplete)
            {
                if (!fileReadComplete)
                {
                    // First call after the read finishes: the backlog is recorded and this call
                    // reports just 85.
                    queueLengthOnReadComplete = dataLoader?.QueueLength ?? 0;
                    fileReadComplete = true;
                }
                else
                {
                    // With no recorded backlog (0) the drain counts as finished and the full 14
                    // points are added.
                    var finishedPct = queueLengthOnReadComplete > 0
                        ? 1 - ((double)(dataLoader?.QueueLength ?? 0) / queueLengthOnReadComplete)
                        : 1;
                    //allot 14% to that
                    status.progress_pct += (int)(finishedPct * 100 * 0.14);

                    //Do not want this to go bigger than 99
                    if (status.progress_pct >= 99)
                    {
                        // 85 plus a fully drained 14 already reaches 99, so this cap keeps the
                        // read-and-save phase below 100 until importComplete is set.
                        status.progress_pct = 99;
                    }
                }
            }


            return status;
        }

        /// <summary>
        /// Sets up the load before rows arrive: builds the configuration, starts the progress
        /// counters, initializes the workflow on the screen's conn and subscribes to the reader's
        /// cancel event. If any step throws, the error is recorded and shown and the subscription
        /// is removed. An abort is then attempted, with its own failure only logged, and
        /// ExceptionCount is set to 1 so the statistics show a database error.
        /// </summary>
        protected override void OnStartProcessingFile()
        {
            try
            {
                var configuration = new DataLoaderConfiguration(
                    parent: this,
                    columns: this.columns.Union(this.datasetColumns.Values.OfType<Column>()).ToArray(),
                    datasetColumns: this.datasetColumns
                );

                progress = new DataLoaderProgress();
                progress.LogStart();

                dataLoader = new DataLoadWorkflow();
                dataLoader.Initialize(conn, configuration, progress);

                var status = base.GetProcessStatus();
                this.dataWarningThreshold_Percentage = status.progress_base * 0.1;

                // Paired with the -= in FinishWithFile and in the catch below, so repeated loads
                // do not stack extra handlers on the same reader.
                Reader.ImportCanceled += ReaderImportCanceled;

            }
            catch (Exception e)
            {
                global.SetError(e);
                global.Logger.ShowError(e);
                Reader.ImportCanceled -= ReaderImportCanceled;

                try
                {
                    dataLoader.Abort();
                }
                catch (Exception e2)
                {
                    global.Logger.Write("Error aborting data load process: ");
                    global.Logger.Write(ExceptionParser.Parse(e2));
                }

                progress.ExceptionCount = 1;
            }
        }

        /// <summary>
        /// Cancelling the import aborts the workflow. This relies on dataLoader being set, which
        /// holds from OnStartProcessingFile until FinishWithFile unsubscribes, before it nulls the
        /// field.
        /// </summary>
        private void ReaderImportCanceled(object sender, EventArgs e)
        {
            dataLoader.Abort();
        }

        /// <summary>
        /// Hands one parsed row to the workflow. A header row is dropped before any counting. The
        /// warning test runs before this row's counters change, and rows whose value count differs
        /// from the column count are tallied as too few or too many but are still passed on.
        /// updateOptions runs for every row, refreshing LoadedRows, the filename and the timestamp
        /// in the global options.
        /// </summary>
        public override void ProcessRow(int row_number, string[] vals, int numvals)
        {
            if (this.SkipFirstRow && row_number == 1)
            {
                //Skip the first row if the file contains headings
                return;
            }

            // Example: with 150 rows processed and 11 rejected, the warning latches; if the
            // eleventh rejection only comes after 300 rows, it never does.
            if (progress.InputRowsProcessed <= dataWarningThreshold_RowsRead
                && progress.InputRowsRejected > dataWarningThreshold_FailedRows
                && !showWarning)
            {
                showWarning = true;
            }


            this.rowsRead++;
            progress.InputRowsParsed++;

            // These tallies feed the extra-value and missing-value rows written by WriteStats.
            if (numvals != this.columns.Length)
            {
                if (numvals < this.columns.Length)
                {
                    progress.InputRowsWithTooFewValues++;
                }
                else
                {
                    progress.InputRowsWithTooManyValues++;
                }
            }

            // vals may hold more entries than numvals, so only the first numvals values are copied
            // into the row.
            var row = new DataLoaderRow(row_number, vals.Take(numvals).ToArray());

            this.dataLoader.Process(row);

            this.updateOptions();
        }

        /// <summary>
        /// Closes the load in a fixed order: unsubscribe from cancel, flush the workflow with
        /// Finish, print the progress summary, then dispose and drop the workflow. Errors there are
        /// shown but do not stop the rest, which copies the final counters, writes statistics,
        /// marks the import complete, saves options and logs timing. In batch mode the screen then
        /// closes itself with Wizard.NextResult.
        /// </summary>
        public override void FinishWithFile()
        {
            try
            {
                Reader.ImportCanceled -= ReaderImportCanceled;
                global.Logger.Log("Saving remaining rows");
                dataLoader.Finish();
                progress.PrintStatus();
                dataLoader.Dispose();

                dataLoader = null;
            }
            catch (SqlException se)
            {
                global.Logger.ShowError("SQL exception saving remaining rows", se);
            }
            catch (Exception E)
            {
                global.Logger.ShowError("Saving remaining rows", E);
            }

            // The screen's own counters are overwritten from progress, so the statistics and saved
            // options use the workflow's numbers, and emptyRowsRead is zeroed.
            this.TotalRowsLoaded = progress.InputRowsAccepted;
            this.emptyRowsRead = 0;
            this.rowsRead = progress.InputRowsParsed;

            this.Status1.Text = "Saving Stats";
            this.WriteStats();

            global.Logger.Log("Saving remaining rows2");

            this.Status1.Text = "Finished";
            // From here on GetProcessStatus returns 100%.
            importComplete = true;
            ChangeCloseBtn.EnableCloseBtn();
            // Set flag to loaded dataset
            if (!this.CancelPressed && this.TotalRowsLoaded > 0)
            {
                // FirstRun becomes false only when the load was not cancelled and at least one row
                // was accepted; otherwise it keeps its current value.
                global.options.FirstRun = false;
            }


            // Save options data to database				
            this.saveStatusToDB();

            // Update status on main screen if we didn't cancel
            if (!this.CancelPressed)
            {
                global.MainWindow.ShowCurrentFile();
            }

            // Throughput example: 50,000 rows in 12.5 seconds gives 4,000 per second. With zero
            // elapsed seconds the double division gives infinity or NaN instead of throwing, and
            // the log line below is skipped.
            var elapsedTimespan = System.DateTime.Now - progress.StartTime;
            var elapsedSeconds = Math.Round(elapsedTimespan.TotalSeconds, 2);
            var speed = Math.Round(TotalRowsLoaded / elapsedSeconds, 2);

            // The elapsed time is stored even when no rows were loaded.
            global.DataLoadElapsedSeconds = elapsedSeconds;
            if (elapsedSeconds > 0 && TotalRowsLoaded > 0)
            {
                global.Logger.Log(string.Concat(new object[]
                {
                    TotalRowsLoaded,
                    " rows loaded in ",
                    elapsedSeconds,
                    " seconds.  (",
                    speed,
                    " per second)"
                }));
            }

            global.Logger.LogDbSize(this.conn, "After Data Load");

            if (global.BatchMode)
            {
                DialogResult = Wizard.NextResult;
                Close();
            }
        }

        /// <summary>
        /// Refreshes the statistics labels. The percentage is loaded/(loaded + not loaded): 900
        /// loaded and 100 rejected shows "90%", and 905 loaded with 95 rejected shows "90.5%". It
        /// is written only when some rows loaded, and the exception labels turn red only when
        /// exceptions exist; otherwise the labels keep their earlier text and colour.
        /// </summary>
        public override void UpdateStatsDisplay(long numrows)
        {
            if (this.progress != null)
            {
                totalRowsNotLoaded = progress.InputRowsRejected;
                totalExceptions = progress.ExceptionCount;
            }
            this.ShowNotLoaded.Text = totalRowsNotLoaded + "";
            this.ShowLoaded.Text = (this.TotalRowsLoaded).ToString("n0");
            if (this.TotalRowsLoaded > 0)
            {
                this.ShowPercentLoaded.Text = string.Format("{0:#.#%}", (double)this.TotalRowsLoaded / (totalRowsNotLoaded + this.TotalRowsLoaded));
            }
            if (totalExceptions > 0)
            {
                this.ShowExceptions.ForeColor = Color.Red;
                this.ShowExceptions.Text = totalExceptions + "";
                this.ExceptionsLabel.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Persists options after a load: updateOptions refreshes the in-memory values, then
        /// FirstRun and the loaded filename are written through the screen's conn.
        /// </summary>
        private void saveStatusToDB()
        {
            // Save any updated options to the database			
            this.updateOptions();
            global.options.SaveAnOptionToDatabase("First Run", (global.options.FirstRun == true ? "true" : "false"), "bool");
            global.options.SaveLoadedFilenameToDatbase(this.conn);
        }

        /// <summary>
        /// Copies the accepted-row count, the selected input filename and the current time into the
        /// global options, the time formatted with the "g" short date/time pattern of the current
        /// culture. Nothing is saved to the database here.
        /// </summary>
        private void updateOptions()
        {

            // Get stats
            global.options.LoadedRows = this.TotalRowsLoaded;
            global.options.LoadedInputFilename = global.options.SelectedInputFilename;
            global.options.LastUploadDateTime = DateTime.Now.ToString("g");
        }
        // Save stats to dataset_column_errors and to option table
        protected void WriteStats()
        {
            // Replaces this pass's rows in dataset_column_errors: every row for
            // global.DataLoadPass is deleted, then summary rows with a NULL target_column are
            // inserted, followed by per-column rows. Five SqlParameter objects are shared and only
            // their Value changes between ExecuteNonQuery calls, so each inserted row must set
            // both message and num_rows. Severity 0 is info, 1 serious, 2 error and 3 warning.
            // Only SqlException is caught.
            SqlParameter target_column, pass, severity, num_rows, message;
            SqlCommand cmd;
            int i;

            try
            {
                global.options.LoadedRows = this.TotalRowsLoaded;

                target_column = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
                pass = new SqlParameter("@pass", SqlDbType.SmallInt);
                severity = new SqlParameter("@severity", SqlDbType.SmallInt);
                num_rows = new SqlParameter("@num_rows", SqlDbType.Int);
                message = new SqlParameter("@message", SqlDbType.VarChar, 200);

                pass.Value = global.DataLoadPass;
                // Column statistics for the pass are written before its error messages are
                // replaced.
                this.WriteColumnStats(this.conn, global.DataLoadPass);

                // Delete all error messages	
                cmd = new SqlCommand("DELETE dataset_column_errors WHERE pass = @pass", this.conn);
                // pass is attached to the DELETE command and cleared from it before reuse, because
                // ADO.NET will not add a SqlParameter to a second collection while another
                // collection still holds it.
                cmd.Parameters.Add(pass);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                String iStr = "INSERT INTO dataset_column_errors " +
                    " (target_column, pass, severity, num_rows, message) " +
                    " VALUES (@target_column, @pass, @severity, @num_rows, @message)";
                cmd.Parameters.Clear();

                cmd = new SqlCommand(iStr, this.conn);
                cmd.Parameters.Add(target_column);
                cmd.Parameters.Add(pass);
                cmd.Parameters.Add(severity);
                cmd.Parameters.Add(num_rows);
                cmd.Parameters.Add(message);
                severity.Value = 0;
                // Summary rows carry a NULL target_column; the per-column loop below sets it.
                target_column.Value = Convert.DBNull;
                message.Value = "Total Rows Loaded";
                num_rows.Value = progress.InputRowsAccepted;
                cmd.ExecuteNonQuery();

                message.Value = "Total Rows Excluded";
                num_rows.Value = progress.InputRowsRejected;
                cmd.ExecuteNonQuery();

                message.Value = "Number of variables per record";
                num_rows.Value = this.columns.Length;
                cmd.ExecuteNonQuery();

                // Complain about rows with wrong columns
                if (progress.InputRowsWithTooManyValues > 0)
                {
                    message.Value = "Records with extra values (more than " + this.columns.Length + ")";
                    num_rows.Value = progress.InputRowsWithTooManyValues;
                    cmd.ExecuteNonQuery();
                }


                // Complain about rows with wrong columns
                if (progress.InputRowsWithTooFewValues > 0)
                {
                    message.Value = "Records with missing values (less than " + this.columns.Length + ")";
                    num_rows.Value = progress.InputRowsWithTooFewValues;
                    cmd.ExecuteNonQuery();
                }

                // Severity keeps each value set here until it is changed again, so the
                // database-error row is severity 1 and the ICD-10 date row below is severity 3.
                severity.Value = 1;

                if (progress.ExceptionCount > 0)
                {
                    message.Value = "Records not loaded due to database errors";
                    num_rows.Value = progress.ExceptionCount;
                    cmd.ExecuteNonQuery();
                }

                severity.Value = 3;
                if (progress.InputRowsICD10OutOfRange > 0)
                {
                    message.Value = "The date of records should be greater than Year 2015 4th Quater for ICD-10.";
                    num_rows.Value = progress.InputRowsICD10OutOfRange;
                    cmd.ExecuteNonQuery();
                }

                // For each column
                for (i = 0; i < this.columns.Length; i++)
                {
                    // Only mapped columns get per-column rows; target_column is set once per
                    // column and every row inserted below reuses it.
                    if (columns[i].hasMapping)
                    {
                        Column column = this.columns[i];
                        target_column.Value = column.targetColumn;

                        // Severity - info
                        severity.Value = 0;

                        // Warning: Special Chars found
                        if (column.SpecialCharacter_Found_In_String > 0)
                        {
                            message.Value = "Special character not expected - set to missing";
                            num_rows.Value = column.SpecialCharacter_Found_In_String;
                            cmd.ExecuteNonQuery();
                        }

                        // Severity - serious
                        severity.Value = 1;

                        // Problem - required field is missing.  Cannot load row
                        if (column.Exclude_Due_To_Empty_Required_Value > 0)
                        {
                            message.Value = "Required field empty - Rows not loaded";
                            num_rows.Value = column.Exclude_Due_To_Empty_Required_Value;
                            cmd.ExecuteNonQuery();
                        }

                        // Problem - bad int ... required so cannot load the row
                        if (column.Exclude_Due_To_Nonnumeric_Required_Value > 0)
                        {
                            message.Value = "Required numeric value is not a valid integer - Rows not loaded";
                            num_rows.Value = column.Exclude_Due_To_Nonnumeric_Required_Value;
                            cmd.ExecuteNonQuery();
                        }

                        // Problem - minimum value - required so cannot load the row
                        if (column.Exclude_Due_To_Int_Value_Less_Than_Min > 0)
                        {
                            message.Value = "Required numeric value less than " + column.minAllowedValue + " - Rows not loaded";
                            num_rows.Value = column.Exclude_Due_To_Int_Value_Less_Than_Min;
                            cmd.ExecuteNonQuery();
                        }

                        // Problem - maximum value - required so cannot load the row
                        if (column.Exclude_Due_To_Int_Value_Greater_Than_Max > 0)
                        {
                            message.Value = "Required numeric value greater than " + column.maxAllowedValue + " - Rows not loaded";
                            num_rows.Value = column.Exclude_Due_To_Int_Value_Greater_Than_Max;
                            cmd.ExecuteNonQuery();
                        }

                        // Date format problem.  Date cannot be null so row not loaded						
                        if (column.Exclude_Due_To_DateFormat > 0)
                        {
                            message.Value = "Date format error in required column - Rows not loaded";
                            num_rows.Value = column.Exclude_Due_To_DateFormat;
                            cmd.ExecuteNonQuery();
                        }

                        // Severity - error
                        severity.Value = 2;

                        // num not valid ... set value to null ... not required
                        if (column.Null_Due_To_Nonnumeric_Value > 0)
                        {
                            message.Value = "Numeric value is not a valid integer - changed to blank";
                            num_rows.Value = column.Null_Due_To_Nonnumeric_Value;
                            cmd.ExecuteNonQuery();
                        }

                        // Mapping field - unmatched value is simply set to null
                        if (column.Null_Due_To_No_Mapping > 0)
                        {
                            // Separate out POA's since they will not match any possible values							
                            if (column.targetColumn.Length > 20
                                && column.targetColumn.Substring(0, 20) == "Present on Admission")
                            {
                                // targetColumn must be longer than the 20-character prefix
                                // "Present on Admission" and start with it; a column named exactly
                                // that prefix gets the generic message instead.
                                message.Value = "Invalid POA code - changed to blank";
                                num_rows.Value = column.Null_Due_To_No_Mapping;
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                message.Value = "Input value has no mapping defined - changed to blank";
                                num_rows.Value = column.Null_Due_To_No_Mapping;
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Value below the minimum value allowed for the field						
                        if (column.Null_Due_To_Int_Value_Less_Than_Min > 0)
                        {
                            message.Value = "Value less than minimum (" + column.minAllowedValue + ") - changed to a blank";
                            num_rows.Value = column.Null_Due_To_Int_Value_Less_Than_Min;
                            cmd.ExecuteNonQuery();
                        }

                        // Value exceeded the maximum value allowed for the field

                        // Check for out of range DRG values
                        if (column.databaseColumn == "drg" && msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max > 0)
                        {
                            // For the column whose databaseColumn is "drg", an extra row reports
                            // msdrgColumn's over-maximum count under msdrgColumn's own target
                            // name. target_column is then restored, so the rows that follow stay
                            // with this column.
                            message.Value = "Value greater than max (" + msdrgColumn.maxAllowedValue + ") - changed to a blank";
                            num_rows.Value = msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max;
                            target_column.Value = msdrgColumn.targetColumn;
                            cmd.ExecuteNonQuery();
                            target_column.Value = column.targetColumn;
                        }

                        if (column.Null_Due_To_Int_Value_Greater_Than_Max > 0)
                        {
                            message.Value = "Value greater than max (" + column.maxAllowedValue + ") - changed to a blank";
                            num_rows.Value = column.Null_Due_To_Int_Value_Greater_Than_Max;
                            cmd.ExecuteNonQuery();
                        }

                        // Date format problem						
                        if (column.Null_Due_To_DateFormat > 0)
                        {
                            message.Value = "Date format error in required column. - changed to a blank";
                            num_rows.Value = column.Null_Due_To_DateFormat;
                            cmd.ExecuteNonQuery();
                        }

                        // String over than [column.maxStringLength] has been shortened
                        if (column.Truncated_Due_To_Data_length > 0)
                        {
                            // When the column failed the ICD-10 format check, no truncation row is
                            // written; the truncated count is subtracted from
                            // Count_of_Failed_ICD10 instead. For example, 50 failed and 20
                            // truncated leaves 30 for the format row further down. This changes
                            // the column's counter, so every call to WriteStats subtracts again.
                            if (column.Failed_To_MatchICD10 == false)
                            {
                                message.Value = "String value over than " + column.maxStringLength + " characters has been shortened";
                                num_rows.Value = column.Truncated_Due_To_Data_length;
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                column.Count_of_Failed_ICD10 = column.Count_of_Failed_ICD10 - column.Truncated_Due_To_Data_length;
                            }
                        }

                        // Severity - warning
                        severity.Value = 3;

                        // String < allowable length
                        if (column.String_Less_Than_Min_Length > 0 && column.Failed_To_MatchICD10 == false)
                        {
                            message.Value = "String value less than " + column.minStringLength + " characters";
                            num_rows.Value = column.String_Less_Than_Min_Length;
                            cmd.ExecuteNonQuery();
                        }

                        // Found decimal point
                        if (column.Found_Decimal_In_Value > 0)
                        {
                            message.Value = "Unexpected decimal point found";
                            num_rows.Value = column.Found_Decimal_In_Value;
                            cmd.ExecuteNonQuery();
                        }


                        if (column.Count_of_Null_With_NonNull_Predecesssors > 0)
                        {
                            // The message names the other column through
                            // indexOfOtherColumnToCheckOnNotNull, an index into columns.
                            message.Value = "Column has a value, but '"
                                + columns[column.indexOfOtherColumnToCheckOnNotNull].targetColumn + "' column does not (warning)";
                            num_rows.Value = column.Count_of_Null_With_NonNull_Predecesssors;
                            cmd.ExecuteNonQuery();
                        }

                        // Found quote character
                        if (column.Quote_Character_Found_In_String > 0)
                        {

                            message.Value = "Doublequote character (\") found in string";
                            num_rows.Value = column.Quote_Character_Found_In_String;
                            cmd.ExecuteNonQuery();
                        }

                        // Unexpected null values
                        if (column.Count_of_On_Null_Warnings > 0)
                        {
                            message.Value = "Null value not expected (warning)";
                            num_rows.Value = column.Count_of_On_Null_Warnings;
                            cmd.ExecuteNonQuery();
                        }

                        // ICD10 Format String
                        if (column.Failed_To_MatchICD10 && column.Has_Some_Values && column.Count_of_Failed_ICD10 > 0)
                        {
                            // The format row needs all three conditions: the failed flag, some
                            // values present, and a count still above 0 after the truncation
                            // adjustment.
                            message.Value = "Format of the code does not match valid format. Please see Software instructions document for additional details.";
                            num_rows.Value = column.Count_of_Failed_ICD10;
                            cmd.ExecuteNonQuery();
                        }


                        // Severity - info
                        severity.Value = 0;

                        // Show number nulled out because value was not on mappings						
                        if (column.isEnumType)
                        {
                            // Crosswalk rows are written only for ENUM-type columns.
                            if (column.Null_Due_To_Mapping > 0)
                            {
                                message.Value = "Value mapped to null based on crosswalk (info)";
                                num_rows.Value = column.Null_Due_To_Mapping;
                                cmd.ExecuteNonQuery();
                            }

                            if (column.Exclude_Due_To_Mapping > 0)
                            {
                                message.Value = "Rows excluded because the value a crosswalk selection";
                                num_rows.Value = column.Exclude_Due_To_Mapping;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }//for
            }
            catch (SqlException e2)
            {
                global.Logger.ShowError(e2);
            }
        }

        /// <summary>
        /// Shows msg in Status1, spins the indicator, opens conn if needed, then runs one statement
        /// with the long timeout from the options. It returns false after showing the error if
        /// opening or executing fails, and true otherwise.
        /// </summary>
        private bool RunDeleteQuery(SqlConnection conn, string msg, string query)
        {
            try
            {
                Status1.Text = msg;
                this.Spin();
                // An already open shared connection is used as it is.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
            }
            catch (SqlException e)
            {
                global.Logger.ShowError("SQL Exception opening connection for " + msg, e);
                return false;
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Opening SQL connection for " + msg, e);
                return false;
            }
            try
            {
                Status1.Text = msg;
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryLongTimeout;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqlException e)
            {
                global.Logger.ShowError(msg, e);
                return (false);
            }
            catch (Exception e)
            {
                global.Logger.ShowError(msg, e);
                return (false);
            }
        }

        // Deletes the discharge and sum_provider tables
        protected void DeleteDischargeTable(SqlConnection conn)
        {
            // Clears the previous load: indicator tallies, discharge child tables, expected rates,
            // discharge_main in batches, then the area and provider summaries. Before deleting,
            // the loaded-file record is reset (LoadedRows -1, no filename) and saved, so the main
            // window does not show a stale file if the import fails. RunDeleteQuery's result is
            // not checked, so a failed step is shown and the later steps still run.
            int i;
            int numrows, numrows_actual;
            string s;
            string query;


            try
            {
                Status1.Text = "Counting Old Records";

                // The row count that sizes the batched delete is read before LoadedRows is
                // overwritten with -1 below.
                numrows = numrows_actual = global.options.LoadedRows;
                s = "unknown";
                // Clear loaded filename so the record counter gets reset
                global.options.LoadedRows = -1;
                global.options.LoadedInputFilename = null;
                global.options.SaveLoadedFilenameToDatbase(conn);
                global.MainWindow.ShowCurrentFile();
                s = numrows + " (approx)";

                Status1.Text = "Deleting Old Data";

                //Clear the LoadedFilename so that if the import fails the UI will reflect that.
                global.options.ClearLoadedFilename(conn);

                global.Logger.Log("Deleting discharge procedure and diagnosis tables");

                RunDeleteQuery(conn, "Clear Indicator Tallies", @"UPDATE indicators SET total_denominator = null, total_numerator = null");

                RunDeleteQuery(conn, "Delete discharge procedures", @"TRUNCATE TABLE discharge_procedures");
                RunDeleteQuery(conn, "Delete discharge patient ID table", @"TRUNCATE TABLE discharge_patient_id");
                RunDeleteQuery(conn, "Delete discharge procedures", @"TRUNCATE TABLE discharge_diagnoses");
                RunDeleteQuery(conn, "Delete discharge temp table 1", @"TRUNCATE TABLE sum_discharge_temp");
                RunDeleteQuery(conn, "Delete discharge temp table 2", @"TRUNCATE TABLE sum_discharge_temp_2");

                global.Logger.Log("Deleting discharge expected rates");
                RunDeleteQuery(conn, "Delete old expected rates", @"TRUNCATE TABLE discharge_expected");

                i = 0;
                global.Logger.Log("Deleting discharge table");
                // Deletes in slices of global.numRowsToDeleteAtATime by row_number. With 100,000
                // per slice and 250,000 rows it deletes row_number < 100,000, then < 200,000, and
                // stops because 300,000 is not below 250,000; the final DELETE removes the rest.
                // With LoadedRows at 0 or -1 the loop never runs.
                while (i + global.numRowsToDeleteAtATime < numrows)
                {
                    i += global.numRowsToDeleteAtATime;
                    query = "DELETE discharge_main WHERE row_number < " + i;
                    RunDeleteQuery(conn, "Delete discharges", query);
                    // Progress text such as "200000 / 250000 (approx)".
                    Status2.Text = i + " / " + s;
                    // Refresh repaints the form between slices, because this work runs without
                    // returning to the message loop.
                    this.Refresh();

                }
                RunDeleteQuery(conn, "Delete Remaining Rows", "DELETE discharge_main");
                Status2.Text = "-";



                global.Logger.Log("Deleting area summary");
                RunDeleteQuery(conn, "Delete Area Den", @"TRUNCATE TABLE sum_area_w_denominator");
                RunDeleteQuery(conn, "Delete Area Num", @"TRUNCATE TABLE sum_area_numerator");
                RunDeleteQuery(conn, "Delete Area Keys", @"DELETE sum_area_keys");

                global.Logger.Log("Deleting provider summary");
                RunDeleteQuery(conn, "Delete Provider Den", @"TRUNCATE TABLE sum_provider_w_denominator");
                RunDeleteQuery(conn, "Delete Provider Num", @"TRUNCATE TABLE sum_provider_numerator");
                RunDeleteQuery(conn, "Delete Provider Keys", @"DELETE sum_provider_keys");
                Status1.Text = "-";
            }
            catch (SqlException e)
            {
                global.Logger.ShowError(e);
            }
        }

        /// <summary>
        /// Logs how input columns map to targets, three per line at tab stops 10, 220 and 440, then
        /// lists the dataset variables that have no mapping, sorted by name. It reads
        /// datasetColumns, which PrepareToReadFile has loaded through GetColumnsFromDatabase before
        /// calling this.
        /// </summary>
        private void ShowInputMapping(Column[] columns)
        {
            int i;
            string line;
            int colsPerLine = 3;

            global.Logger.LogHeading("Input Column Mapping");
            global.Logger.Log("Column Number : Heading -> Target");
            int[] tabs = new int[3];

            tabs[0] = 10;
            tabs[1] = 220;
            tabs[2] = 440;
            global.Logger.SetTabs(tabs);
            line = "";

            for (i = 0; i < columns.Length; i++)
            {
                Column column = columns[i];

                // Build a string containing the column number and input column name
                var entry = (i + 1) + ":" + column.sourceColumnHeading;
                // Entries longer than 22 characters are cut to 19 plus "...", which keeps them at
                // 22: "12:Principal Diagnosis Code" becomes "12:Principal Diagno...".
                if (entry.Length > 22)
                {
                    entry = entry.Remove(19) + "...";
                }
                line += "\t" + entry + " -> " + (columns[i].hasMapping ? columns[i].targetColumn : "Not Used");

                // A line is logged after every third column (indexes 2, 5, 8, ...); leftover
                // columns go out after the loop, which logs an empty line when the column count is
                // a multiple of three.
                if (i % colsPerLine == colsPerLine - 1)
                {
                    global.Logger.Log(line);
                    line = "";
                }
            }
            // Display the unprinted columns
            global.Logger.Log(line);

            global.Logger.LogHeading("Variables with no input:");
            line = "\t";
            int count = 0;
            var columnList = new string[datasetColumns.Keys.Count];
            var listIter = 0;
            foreach (string columnName in datasetColumns.Keys)
            {
                columnList[listIter++] = columnName;
            }
            // The names are copied into an array and sorted with Array.Sort's default string
            // comparison before listing.
            Array.Sort(columnList);

            for (listIter = 0; listIter < columnList.Length; listIter++)
            {
                var columnName = columnList[listIter];

                if (!((Column)this.datasetColumns[columnName]).hasMapping)
                {
                    line += columnName + ",   ";
                    count++;
                    // count is incremented before this check, so the first line is flushed after 5
                    // names and later lines after every 6 (at counts 5, 11, 17, ...).
                    if (count % 6 == 6 - 1)
                    {
                        global.Logger.Log(line);
                        line = "\t";
                    }
                }
            }
        }

        /// <summary>
        /// Designer layout for the statistics box: bold captions at x=24 and right-aligned value
        /// labels at x=184, all starting as "-", added to WarningsBox between SuspendLayout and
        /// ResumeLayout. The inherited controls only have their names set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.LoadedLabel = new System.Windows.Forms.Label();
            this.NotLoadedLabel = new System.Windows.Forms.Label();
            this.PercentLoadedLabel = new System.Windows.Forms.Label();
            this.ExceptionsLabel = new System.Windows.Forms.Label();
            this.ShowLoaded = new System.Windows.Forms.Label();
            this.ShowNotLoaded = new System.Windows.Forms.Label();
            this.ShowPercentLoaded = new System.Windows.Forms.Label();
            this.ShowExceptions = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.WarningsBox.SuspendLayout();
            // 
            // FileSizeDisplayLabel
            // 
            this.FileSizeDisplayLabel.Name = "FileSizeDisplayLabel";
            // 
            // RecordsReadLabel
            // 
            this.RecordsReadLabel.Name = "RecordsReadLabel";
            // 
            // FileSizeDisplay
            // 
            this.FileSizeDisplay.Name = "FileSizeDisplay";
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.Name = "ProgressLabel";
            // 
            // RecordsRead
            // 
            this.RecordsRead.Name = "RecordsRead";
            // 
            // TitleLabel
            // 
            this.TitleLabel.Name = "TitleLabel";
            // 
            // WarningsBox
            // 
            this.WarningsBox.Controls.Add(this.label1);
            this.WarningsBox.Controls.Add(this.ShowExceptions);
            this.WarningsBox.Controls.Add(this.ShowPercentLoaded);
            this.WarningsBox.Controls.Add(this.ShowNotLoaded);
            this.WarningsBox.Controls.Add(this.ShowLoaded);
            this.WarningsBox.Controls.Add(this.ExceptionsLabel);
            this.WarningsBox.Controls.Add(this.PercentLoadedLabel);
            this.WarningsBox.Controls.Add(this.NotLoadedLabel);
            this.WarningsBox.Controls.Add(this.LoadedLabel);
            this.WarningsBox.Name = "WarningsBox";
            this.WarningsBox.Size = new System.Drawing.Size(344, 168);
            // 
            // WorkingSpinner
            // 
            this.WorkingSpinner.Name = "WorkingSpinner";
            // 
            // Status1
            // 
            this.Status1.Name = "Status1";
            // 
            // Status2
            // 
            this.Status2.Name = "Status2";
            // 
            // FilenameLabel
            // 
            this.FilenameLabel.Name = "FilenameLabel";
            // 
            // FilenameDisplay
            // 
            this.FilenameDisplay.Name = "FilenameDisplay";
            // 
            // WhatIsThisScreenFor
            // 
            this.WhatIsThisScreenFor.Name = "WhatIsThisScreenFor";
            // 
            // WorkArea
            // 
            this.WorkArea.DockPadding.All = 46;
            this.WorkArea.Name = "WorkArea";
            // 
            // Buttons
            // 
            this.Buttons.Name = "Buttons";
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Name = "ProgressPanel";
            // 
            // Banner
            // 
            this.Banner.Name = "Banner";
            // 
            // LoadedLabel
            // 
            this.LoadedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LoadedLabel.ForeColor = System.Drawing.Color.Black;
            this.LoadedLabel.Location = new System.Drawing.Point(24, 24);
            this.LoadedLabel.Name = "LoadedLabel";
            this.LoadedLabel.Size = new System.Drawing.Size(136, 23);
            this.LoadedLabel.TabIndex = 0;
            this.LoadedLabel.Text = "Records Loaded:";
            // 
            // NotLoadedLabel
            // 
            this.NotLoadedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NotLoadedLabel.ForeColor = System.Drawing.Color.Black;
            this.NotLoadedLabel.Location = new System.Drawing.Point(24, 48);
            this.NotLoadedLabel.Name = "NotLoadedLabel";
            this.NotLoadedLabel.Size = new System.Drawing.Size(136, 23);
            this.NotLoadedLabel.TabIndex = 1;
            this.NotLoadedLabel.Text = "Records Not Loaded:";
            // 
            // PercentLoadedLabel
            // 
            this.PercentLoadedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PercentLoadedLabel.ForeColor = System.Drawing.Color.Black;
            this.PercentLoadedLabel.Location = new System.Drawing.Point(24, 72);
            this.PercentLoadedLabel.Name = "PercentLoadedLabel";
            this.PercentLoadedLabel.Size = new System.Drawing.Size(136, 23);
            this.PercentLoadedLabel.TabIndex = 2;
            this.PercentLoadedLabel.Text = "Percent Loaded:";
            // 
            // ExceptionsLabel
            // 
            this.ExceptionsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExceptionsLabel.ForeColor = System.Drawing.Color.Black;
            this.ExceptionsLabel.Location = new System.Drawing.Point(24, 120);
            this.ExceptionsLabel.Name = "ExceptionsLabel";
            this.ExceptionsLabel.Size = new System.Drawing.Size(160, 23);
            this.ExceptionsLabel.TabIndex = 3;
            this.ExceptionsLabel.Text = "Database Error Messages:";
            // 
            // ShowLoaded
            // 
            this.ShowLoaded.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowLoaded.ForeColor = System.Drawing.Color.Black;
            this.ShowLoaded.Location = new System.Drawing.Point(184, 24);
            this.ShowLoaded.Name = "ShowLoaded";
            this.ShowLoaded.Size = new System.Drawing.Size(136, 23);
            this.ShowLoaded.TabIndex = 4;
            this.ShowLoaded.Text = "-";
            this.ShowLoaded.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ShowNotLoaded
            // 
            this.ShowNotLoaded.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowNotLoaded.ForeColor = System.Drawing.Color.Black;
            this.ShowNotLoaded.Location = new System.Drawing.Point(184, 48);
            this.ShowNotLoaded.Name = "ShowNotLoaded";
            this.ShowNotLoaded.Size = new System.Drawing.Size(136, 23);
            this.ShowNotLoaded.TabIndex = 5;
            this.ShowNotLoaded.Text = "-";
            this.ShowNotLoaded.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ShowPercentLoaded
            // 
            this.ShowPercentLoaded.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowPercentLoaded.ForeColor = System.Drawing.Color.Black;
            this.ShowPercentLoaded.Location = new System.Drawing.Point(184, 69);
            this.ShowPercentLoaded.Name = "ShowPercentLoaded";
            this.ShowPercentLoaded.Size = new System.Drawing.Size(136, 23);
            this.ShowPercentLoaded.TabIndex = 6;
            this.ShowPercentLoaded.Text = "-";
            this.ShowPercentLoaded.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ShowExceptions
            // 
            this.ShowExceptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowExceptions.ForeColor = System.Drawing.Color.Black;
            this.ShowExceptions.Location = new System.Drawing.Point(184, 120);
            this.ShowExceptions.Name = "ShowExceptions";
            this.ShowExceptions.Size = new System.Drawing.Size(136, 23);
            this.ShowExceptions.TabIndex = 7;
            this.ShowExceptions.Text = "-";
            this.ShowExceptions.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(24, 136);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(160, 23);
            this.label1.TabIndex = 8;
            this.label1.Text = "(see QI log)";
            // 
            // WDataLoad
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(762, 552);
            this.Name = "WDataLoad";
            this.WarningsBox.ResumeLayout(false);
        }
    }
}
