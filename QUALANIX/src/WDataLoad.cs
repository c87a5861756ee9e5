/*
 * Loads a delimited discharge file into SQL Server tables through a wizard screen built on
 * FileReaderScreen. The constructor resets module options and empties the report tables.
 * ProcessFile reads the header, calls PrepareToReadFile to empty the discharge tables, load column
 * metadata and ENUM crosswalks, and build in-memory DataTables with matching SqlBulkCopy objects,
 * then loops through the file. The ProcessRow override validates and converts each line into the
 * shared Column objects, optionally runs the grouper, and buffers rows that SaveDataToDatabase
 * bulk-copies every thousand rows. The FinishWithFile override flushes the last batch and writes
 * per-column counters to dataset_column_errors, while GetStatus reports progress to the UI.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using ZENVITRA;
using ZENVITRA.DataApplicationBlock;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Text;

namespace QUALANIX
{
    public class WDataLoad : FileReaderScreen
    {
        /// <summary>
        /// Result holder for the whole load: ProcessFile clears it before reading and checks its
        /// ResultCode afterwards to decide whether to cancel.
        /// </summary>
        QUALANIX.Models.BaseModel dataLoadResult = new QUALANIX.Models.BaseModel();

        /// <summary>
        /// Rows with fewer values than columns.Length; they are still processed, and WriteStats
        /// reports the count only when it is non-zero.
        /// </summary>
        private int RowsWithTooFewValues;
        /// <summary>
        /// Rows with more values than columns.Length; extra trailing values are never read, and
        /// WriteStats reports the count only when it is non-zero.
        /// </summary>
        private int RowsWithTooManyValues;
        /// <summary>
        /// Counts every row that gets past the first-row skip, including rows later excluded, so
        /// WriteStats can report excluded rows as TotalRowsParsed minus TotalRowsLoaded.
        /// </summary>
        private int TotalRowsParsed;

        /// <summary>
        /// Set in the constructor from two global flags and cleared in PrepareToReadFile if the
        /// grouper cannot be opened; it gates per-row grouping and the grouper error rows in
        /// WriteStats.
        /// </summary>
        private bool UseAPRDRG;
        private APRDRG_Grouper grouper;

        /// <summary>
        /// One bulk copy per target table; idBcp stays null when no patient-ID column is mapped,
        /// and ProcessRow and SaveDataToDatabase test that null to skip the patient table entirely.
        /// </summary>
        private SqlBulkCopy mainBcp;
        private SqlBulkCopy idBcp;
        private SqlBulkCopy diagsBcp;
        private SqlBulkCopy procsBcp;

        /// <summary>
        /// Row buffers whose columns come from filling an adapter on the target table after
        /// DeleteDischargeTable has emptied it; ProcessRow appends to them and SaveDataToDatabase
        /// writes and clears them.
        /// </summary>
        private DataTable mainDt;
        private DataTable idDt;
        private DataTable procsDt;
        private DataTable diagsDt;

        /// <summary>
        /// Lookup arrays indexed by the 1-based diagnosis or procedure number (slot 0 is unused); a
        /// null slot means no input column carries that number, so no child row is written for it.
        /// </summary>
        private Column[] procCols;
        private Column[] prdayCols;
        private Column[] diagPOACols;
        private Column[] diagCols;

        /// <summary>
        /// Running totals of rows actually sent to each table by SaveDataToDatabase; they only feed
        /// the periodic progress log message.
        /// </summary>
        int procsWritten = 0;
        int DiagsWritten = 0;
        int mainWritten = 0;
        int idWritten = 0;

        /// <summary>
        /// Taken in the constructor and used for the timestamped progress log and the elapsed time
        /// and rows-per-second figures in FinishWithFile.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Empty means no error; ProcessFile fills it from dataLoadResult on an error result, and
        /// GetStatus then shows "ERROR" and passes the text on.
        /// </summary>
        string dataLoadError = "";
        /// <summary>
        /// Latched to true by ProcessRow once isShowWarning fires within the first rows read;
        /// GetStatus returns it so the UI can show the low-load warning.
        /// </summary>
        private bool showWarning = false;
        /*****************************************************************************/
        public WDataLoad()
        {
            // Builds the designer labels before the texts below are assigned to inherited
            // controls.
            InitializeComponent();

            helpPage = Help.Load_Data_;

            TitleLabel.Text = "Loading Discharge Data";
            this.Text = "Load Data";

            dataLoadError = "";
            // LoadedRows is also what DeleteDischargeTable later reads as the previous row count
            // to size its batched deletes.
            global.options.LoadedRows = 0;
            // Runs database work in the constructor; there is no catch here, so a SQL failure in
            // resetGlobalOptions escapes from construction of the screen.
            resetGlobalOptions();

            // Grouping needs both the global feature flag and the current mapping asking for it;
            // PrepareToReadFile may still turn it off.
            UseAPRDRG = global.AprEnabled && global.CurrentMapping.Use3MGrouper;

            WhatIsThisScreenFor.Text = "Uploading clean discharge data for analysis";

            // Elapsed time in FinishWithFile is measured from here, so it includes any time the
            // screen is open before the file is read.
            startTime = System.DateTime.Now;
            showWarning = false;

        }/* loadDataScreen */
        /*****************************************************************************/

        private void resetGlobalOptions()
        {
            // Marks all four modules selected and none generated; SaveModuleValues below writes
            // these flags to the database.
            global.options.IQIModuleSelected = true;
            global.options.PSIModuleSelected = true;
            global.options.PDIModuleSelected = true;
            global.options.PQIModuleSelected = true;

            global.options.IQIModuleGenerated = false;
            global.options.PSIModuleGenerated = false;
            global.options.PDIModuleGenerated = false;
            global.options.PQIModuleGenerated = false;

            // FirstRun is saved as true now; updateOptions sets it to false only when progress
            // reaches exactly 100, and saveStatusToDB saves it again at the end.
            global.options.FirstRun = true;
            global.options.SaveAnOptionToDatabase("First Run", global.options.FirstRun ? "true" : "false", "bool");
            global.options.SaveModuleValues("status");

            // Uses its own short-lived connection built from ExtractStringFromSS rather than the
            // shared conn, and disposes it when the using block ends.
            using (SqlConnection _conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
            {
                _conn.Open();
                // One batch empties the area and report tables: TRUNCATE for some, DELETE for the
                // others.
                using (SqlCommand _cmd = new SqlCommand(
                                "TRUNCATE TABLE area_report_control; " +
                                "TRUNCATE TABLE area_stratified_populations; " +
                                "TRUNCATE TABLE area_stratified_discharges; " +
                                "TRUNCATE TABLE area_population_temp; " +
                                "TRUNCATE TABLE report_data; " +
                                "DELETE report_data_area; " +
                                "DELETE report_data_provider; " + // clear tables report_data, area, provider
                                "DELETE report_list; "
                                   , _conn))
                {
                    _cmd.ExecuteNonQuery();
                }
            }
        }
        /*****************************************************************************/
        protected override bool ProcessFile(CFileReader reader)
        {
            // Clean up any previous results
            dataLoadResult.ClearResults();
            // Cleared again here because the same screen object can process a file after an
            // earlier error.
            dataLoadError = "";
            // Do the work
            reader.ReadColumnNamesFromFile();
            // Must run before LoopThroughFile, since it builds the DataTables, bulk copies and
            // column lookup arrays that ProcessRow writes into.
            PrepareToReadFile();
            reader.LoopThroughFile();
            // Process the results. 
            dataLoadResult.ProcessResults();
            // An error result cancels the load and puts its message in dataLoadError, which
            // GetStatus then reports as "ERROR". The method still returns true.
            if (dataLoadResult.ResultCode == QUALANIX.Models.EResultCode.Error)
            {
                // Setting CancelPressed marks the run as cancelled; the method still returns true,
                // so callers learn of the failure only through CancelPressed and dataLoadError.
                CancelPressed = true;
                dataLoadError = dataLoadResult.Message;
            }

            return true;
        }

        /*****************************************************************************/
        // this is called from within the prepareToReadFile() routine.
        private void GetMappingForColumn(int columnIndex)
        {
            // The crosswalk and the hasRetainValue flag set on col here are what ProcessRow reads
            // for this column; the flag starts false and is turned on only by a 1099 entry.
            Column col = columns[columnIndex];
            col.hasRetainValue = false;
            try
            {
                // Input columns are numbered from 1 in stage_columns, so index 0 queries
                // column_number = 1; each result row pairs a source text with the id it maps to.
                string cmdtxt =
                "SELECT  sv.value, sv.dataset_value_id " +
                " FROM dataset_columns ds " +
                " JOIN stage_columns sc ON ds.target_column = sc.target_column " +
                " JOIN stage_values sv ON sv.target_column = sc.target_column " +
                " WHERE target_type = 'ENUM' " +
                " AND sc.column_number = " + (columnIndex + 1);

                // Runs on the shared conn, which RunDeleteQuery has already opened during
                // DeleteDischargeTable earlier in PrepareToReadFile.
                SqlCommand cmd = new SqlCommand(cmdtxt, conn);
                SqlDataReader reader = cmd.ExecuteReader();
                col.mapping = new System.Collections.Hashtable();
                while (reader.Read())
                {
                    string val;
                    // A NULL source value is stored under the key "-NULL-", which ProcessRow looks
                    // up when an input cell is blank, so a crosswalk can give blank input a code.
                    if (reader.IsDBNull(0))
                    {
                        val = "-NULL-";
                    }
                    else
                    {
                        val = reader.GetString(0);
                    }

                    int mappingVal;
                    // A NULL id is stored as 0, which ProcessRow handles as a value mapped to
                    // null; GetInt16 expects a smallint column, and the value is boxed as Int32 so
                    // ProcessRow's (Int32) cast succeeds.
                    if (reader.IsDBNull(1))
                    {
                        mappingVal = 0;
                    }
                    else
                    {
                        mappingVal = reader.GetInt16(1);
                    }
                    // Hashtable.Add throws ArgumentException on a duplicate source value; that is
                    // not a SqlException, so it passes this catch and reaches the general catch in
                    // PrepareToReadFile.
                    col.mapping.Add(val, mappingVal);
                    // Any entry with id 1099 gives the column a retain value, which adds a "_text"
                    // column to the main query in PrepareToReadFile and to each row built in
                    // ProcessRow.
                    if (mappingVal == 1099)
                    {
                        col.hasRetainValue = true;
                    }

                }
                reader.Close();
            }
            catch (SqlException error)
            {
                // A SQL error is only logged; the column keeps whatever entries were read before
                // the failure.
                global.Logger.ShowError(error);
            }
        } // getMappingForColumn

        /****************************************************************************/
        public object GetStatus()
        {
            // GetProcessStatus returns an object of anonymous type, so its fields are read by
            // reflection.
            object obj = GetProcessStatus();
            Type t = obj.GetType();

            // A null property value becomes 0; otherwise the unboxing casts require progress_size
            // to be a long and progress_pct an int.
            long fileSize = (t.GetProperty("progress_size").GetValue(obj, null) == null) ? 0 : (long)t.GetProperty("progress_size").GetValue(obj, null);
            int percentage = (t.GetProperty("progress_pct").GetValue(obj, null) == null) ? 0 : (int)t.GetProperty("progress_pct").GetValue(obj, null);

            // Every poll disables the close button until FinishWithFile sets Status1 to "Finished"
            // and enables it again.
            if (Status1.Text != "Finished")
            {
                QUALANIX.Business.ChangeCloseBtn.DisableCloseBtn();
            }
            // The label shows the current status text unless an error message exists, in which
            // case it shows "ERROR".
            return new
            {
                label = (dataLoadError == "") ? Status1.Text : "ERROR",
                file_size = GetFileSizeInKB(),
                progress_size = fileSize,
                progress_pct = percentage,
                num_rows_read = GetRowRead(),
                num_rows_loaded = TotalRowsLoaded,
                num_not_loaded = totalRowsNotLoaded,
                num_exceptions = totalExceptions,
                error_text = dataLoadError,
                showWarning = showWarning
            };
        }

        /********************************************************************************/
        // INITIALIZATION 

        public override void PrepareToReadFile()
        {
            try
            {
                // Old discharge data is removed first, so the adapters below read the table
                // layouts from emptied tables.
                DeleteDischargeTable(conn);
                Status1.Text = "Getting Column List";

                // On failure the method returns before any table, bulk copy or lookup array is
                // built.
                if (GetColumnsFromDatabase(conn) == false)
                {
                    return;
                }

                Get_mdc_from_drg_values(conn);

                SetKeyColumnLocations();

                // Only mapped ENUM columns get a crosswalk loaded; other columns keep their
                // current mapping.
                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i].hasMapping && columns[i].qiDataType.Equals("ENUM"))
                    {
                        GetMappingForColumn(i);
                    }
                }
                ShowInputMapping(columns);

                // create "select" queries to get all the columns defined in various data sets  
                string query = "SELECT row_number ";
                // The main SELECT lists row_number plus every mapped or calculated discharge_main
                // column, plus a "_text" twin for retain columns; with mapped columns a and b,
                // where b has a retain value, it reads "SELECT row_number , a, b, b_text FROM
                // discharge_main ". ProcessRow fills its rows with the same filter, so the two
                // must stay in step.
                foreach (Column column in datasetColumns.Values)
                {
                    if (column.hasMapping || column.calculated)
                    {
                        if (column.databaseTable.Equals("discharge_main"))
                        {
                            query += ", " + column.databaseColumn;
                            if (column.hasRetainValue)
                            {
                                query += ", " + column.databaseColumn + "_text";
                            }

                        }
                    }
                }
                query += " FROM discharge_main ";
                global.Logger.ShowQuery("Main data adapter", query);

                // The patient-ID query is built the same way but uses mapped columns only;
                // calculated columns are not included.
                String idQuery = "SELECT row_number ";
                int idColCount = 0;
                foreach (Column column in datasetColumns.Values)
                {
                    if (column.hasMapping && column.databaseTable.Equals("discharge_patient_id"))
                    {
                        idQuery += ", " + column.databaseColumn;
                        idColCount++;
                    }
                }
                idQuery += " FROM discharge_patient_id ";
                // With no patient-ID columns mapped, idQuery becomes null, and neither idDt nor
                // idBcp is created below.
                if (idColCount == 0)
                {
                    idQuery = null;
                }

                // Prepare the APRDRG grouper
                global.Logger.Log("Starting data load.  3M APRDRG = " + UseAPRDRG.ToString());

                // If Open returns an error, grouping is turned off for the load, yet
                // LogGrouperVersionInfo and SetupGrouper are still called on the same grouper
                // object.
                if (UseAPRDRG)
                {
                    grouper = new APRDRG_Grouper();
                    string error = grouper.Open(global.AprFilename, global.AprMapFilename);
                    if (error != null)
                    {
                        global.Logger.ShowError("Error opening grouper: " + error);
                        UseAPRDRG = false;
                    }
                    else
                    {
                        global.Logger.Log("APRDRG Grouper has been opened");
                    }
                    grouper.LogGrouperVersionInfo();
                    grouper.SetupGrouper(datasetColumns, global.options.BirthWeightOption);
                }

                try
                {
                    // Fill gives mainDt the column layout of the query result, and that layout is
                    // what mainDt.NewRow uses in ProcessRow; a failure cancels the load but setup
                    // continues.
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(query, conn);

                    mainDt = new DataTable();
                    dataAdapter.Fill(mainDt);
                }
                catch (SqlException sqlex)
                {
                    global.AddError("SQL exception creating datatable object from query", sqlex);
                    global.Logger.ShowError("SQL exception creating datatable object from query", sqlex);
                    CancelPressed = true;
                }
                catch (Exception ex)
                {
                    global.AddError("Creating datatable object from query", ex);
                    global.Logger.ShowError("Creating datatable object from query", ex);
                    CancelPressed = true;
                }

                global.Logger.ShowQuery("Data adapter query", query);

                Status1.Text = "Loading Data";
                global.Logger.LogWithTimeStamp("Starting data load");

                ///***** Setting up the bulk copy objects for inserting the data ********/
                mainBcp = new SqlBulkCopy(conn);
                mainBcp.DestinationTableName = "discharge_main";
                foreach (DataColumn dc in mainDt.Columns)
                {
                    mainBcp.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                }

                // Debug-only dump of the bulk copy mappings to the log.
                if (debug.showMappingDetails)
                {
                    global.Logger.Log("\n\nCOLUMN MAPPINGS\n");
                    foreach (SqlBulkCopyColumnMapping map in mainBcp.ColumnMappings)
                    {
                        global.Logger.Log(map.SourceColumn + ", " + map.DestinationColumn + ", " + map.SourceOrdinal + ", " + map.DestinationOrdinal);
                    }
                    global.Logger.Log("\n\n");
                }

                // The patient table gets its buffer and bulk copy only when a patient-ID query was
                // built; its failures cancel the load in the same way as the main table.
                if (idQuery != null)
                {
                    try
                    {
                        SqlDataAdapter dataAdapterPid = new SqlDataAdapter(idQuery, conn);

                        idDt = new DataTable();
                        dataAdapterPid.Fill(idDt);
                    }
                    catch (SqlException sqlex)
                    {
                        global.AddError("SQL exception creating datatable object from query", sqlex);
                        global.Logger.ShowError("SQL exception creating datatable object from query", sqlex);
                        CancelPressed = true;
                    }
                    catch (Exception ex)
                    {
                        global.AddError("Creating datatable object from query", ex);
                        global.Logger.ShowError("Creating datatable object from query", ex);
                        CancelPressed = true;
                    }

                    global.Logger.ShowQuery("Data adapter query for id table", idQuery);

                    idBcp = new SqlBulkCopy(conn);
                    idBcp.DestinationTableName = "discharge_patient_id";
                    foreach (DataColumn dc in idDt.Columns)
                    {
                        idBcp.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                    }
                }
                else
                {
                    global.Logger.Log("Patient ID table not used");
                }

                /**************************************************************************/
                /**  Create Diagnosis and Procedures Tables                              **/
                /**************************************************************************/
                String diagsquery = "SELECT row_number, num, code, poa, poa_original FROM discharge_diagnoses";
                String procsquery = "SELECT row_number, num, code, prday FROM discharge_procedures";
                try
                {
                    SqlDataAdapter procsadapter = new SqlDataAdapter(procsquery, conn);
                    procsDt = new DataTable();
                    procsadapter.Fill(procsDt);

                    SqlDataAdapter diagsadapter = new SqlDataAdapter(diagsquery, conn);
                    diagsDt = new DataTable();
                    diagsadapter.Fill(diagsDt);

                    procsBcp = new SqlBulkCopy(conn);
                    procsBcp.DestinationTableName = "discharge_procedures";
                    // Mappings are added by name for exactly the columns that ProcessRow sets on
                    // procsDt rows.
                    procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("row_number", "row_number"));
                    procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("num", "num"));
                    procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("code", "code"));
                    procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("prday", "prday"));

                    diagsBcp = new SqlBulkCopy(conn);
                    diagsBcp.DestinationTableName = "discharge_diagnoses";
                    diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("row_number", "row_number"));
                    diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("num", "num"));
                    diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("code", "code"));
                    diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("poa", "poa"));
                    diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("poa_original", "poa_original"));

                    // fill arrays with the corresponding columns for better performance
                    prdayCols = new Column[global.MAXPROCS + 1];
                    procCols = new Column[global.MAXPROCS + 1];
                    diagPOACols = new Column[global.MAXDIAGS + 1];
                    diagCols = new Column[global.MAXDIAGS + 1];
                    for (int i = 0; i <= global.MAXPROCS; i++)
                    {
                        prdayCols[i] = null;
                        procCols[i] = null;
                    }

                    for (int i = 0; i <= global.MAXDIAGS; i++)
                    {
                        diagCols[i] = null;
                        diagPOACols[i] = null;
                    }

                    // The else-if chain places each column in at most one array, testing dxNum
                    // first; numbers outside 1..MAX are ignored, and if two columns share a number
                    // the later one in columns wins.
                    foreach (Column dscolumn in columns)
                    {
                        if (dscolumn.dxNum > 0 && dscolumn.dxNum <= global.MAXDIAGS)
                        {
                            diagCols[dscolumn.dxNum] = dscolumn;
                        }
                        else if (dscolumn.prNum > 0 && dscolumn.prNum <= global.MAXPROCS)
                        {
                            procCols[dscolumn.prNum] = dscolumn;
                        }
                        else if (dscolumn.prdayNum > 0 && dscolumn.prdayNum <= global.MAXPROCS)
                        {
                            prdayCols[dscolumn.prdayNum] = dscolumn;
                        }
                        else if (dscolumn.dxPOANum > 0 && dscolumn.dxPOANum <= global.MAXDIAGS)
                        {
                            diagPOACols[dscolumn.dxPOANum] = dscolumn;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    global.Logger.ShowError("Setting up discharge procedures and diagnoses mappings", ex);
                }


            }
            catch (SqlException e)
            {
                global.Logger.ShowError("SQL exception setting up discharge procedures and diagnoses mappings", e);
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Setting up discharge procedures and diagnoses mappings", e);
            }
        } // prepareToReadFile
        /*****************************************************************************/
        // save the accumulated data to the database.  
        // returns false if a database exception occurs
        private bool SaveDataToDatabase()
        {
            int rowsToSave = 0;
            try
            {
                // The main row count is captured first so that either failure path can add the
                // whole batch to totalExceptions.
                rowsToSave = mainDt.Rows.Count;
                // Tables are written in a fixed order: main, diagnoses, procedures, then patient
                // IDs. Each buffer is cleared right after its write, so a buffer holds one batch
                // at most.
                mainBcp.WriteToServer(mainDt);
                mainWritten += mainDt.Rows.Count;
                mainDt.Clear();

                diagsBcp.WriteToServer(diagsDt);
                DiagsWritten += diagsDt.Rows.Count;
                diagsDt.Clear();

                procsBcp.WriteToServer(procsDt);
                procsWritten += procsDt.Rows.Count;
                procsDt.Clear();

                // idBcp is null when no patient-ID columns are mapped, and then idDt does not
                // exist either.
                if (idBcp != null)
                {
                    idBcp.WriteToServer(idDt);
                    idWritten += idDt.Rows.Count;
                    idDt.Clear();
                }
                return true;
            }
            catch (SqlException e)
            {
                global.Logger.ShowError("SQL exceoption error saving data to database: " + e.Message);
                // On any failure the batch's main-row count is added to totalExceptions, even if
                // some tables were already written; all buffers are cleared so the batch is
                // dropped, and false is returned. No shown caller uses the return value.
                totalExceptions += rowsToSave;
                ShowExceptions.ForeColor = Color.Red;
                ShowExceptions.Text = totalExceptions.ToString();
                mainDt.Clear();
                diagsDt.Clear();
                procsDt.Clear();
                if (idDt != null)
                {
                    idDt.Clear();
                }
                return false;
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Error saving data to database: " + e.Message);
                totalExceptions += rowsToSave;
                ShowExceptions.ForeColor = Color.Red;
                ShowExceptions.Text = totalExceptions.ToString();
                mainDt.Clear();
                diagsDt.Clear();
                procsDt.Clear();
                if (idDt != null)
                {
                    idDt.Clear();
                }
                return false;
            }
        } // saveDataToDatabase
        /*****************************************************************************/
        // if we are rendering less than 200 rows, show warning window 
        private bool isShowWarning()
        {
            // This local shadows the field of the same name; ProcessRow stores the result in the
            // field.
            bool showWarning = false;
            // Judged only while at most 210 rows have been read. Rows 201 to 210 with fewer than
            // 10 loaded warn at once; for example, 205 read and 8 loaded gives true.
            if (GetRowRead() <= 210)
            {
                if (GetRowRead() > 200 && TotalRowsLoaded < 10)
                {
                    showWarning = true;
                }
                else
                {
                    // Otherwise progress decides: with 150 rows read and 3 loaded, 12 percent
                    // progress gives true, while 5 percent gives false.
                    var status = GetProcessStatus();
                    Type t = status.GetType();
                    int percentage = (t.GetProperty("progress_pct").GetValue(status, null) == null) ? 0 : (int)t.GetProperty("progress_pct").GetValue(status, null);

                    if (percentage >= 10 && GetRowRead() > 100 && TotalRowsLoaded < 10)
                    {
                        showWarning = true;
                    }
                }
            }
            return showWarning;
        }
        /*****************************************************************************/
        // Process a single row from the input file by determining which member variables are being set and loading
        // them with either the database value (from the mapping) or from the input (if no mapping).  Then do the database
        // insert of the parameters loaded.

        public override void ProcessRow(int row_number, string[] vals, int numvals)
        {
            // The header row is dropped before any counter is touched.
            if (SkipFirstRow && row_number == 1)
            {
                return;
            }

            // Once the warning has fired it stays set, and after 210 rows it is no longer
            // evaluated.
            if (GetRowRead() <= 210 && !showWarning)
            {
                showWarning = isShowWarning();
            }

            rowsRead++;
            TotalRowsParsed++;

            // A short or long row is only counted here; missing trailing values are treated as
            // blank through the poaCnt < vals.Length guards below.
            if (vals.Length < columns.Length)
            {
                RowsWithTooFewValues++;
            }
            else if (vals.Length > columns.Length)
            {
                RowsWithTooManyValues++;
            }

            // Columns are numbered (ordinals) from 1, not zero.  Column numbers are used for store procedure columns
            // number.  Because the table of columns is 0 based, row.rows[] and cols[] should be accessed with the 
            // ordinal-1 value

            // For years, we insert the disch_year associated with the dqtr, not the direct input value

            int tmpResult = 0;
            // tmpricd9dxv receives the parsed year column and tmpricd9prv the parsed quarter
            // column; -1 stands until parsing succeeds.
            int tmpricd9dxv = -1;
            int tmpricd9prv = -1;

            bool diagParsed = false;
            bool procParsed = false;
            // Without located year and quarter columns, no row can be loaded: the error is shown
            // once, on the first such row, and every row is counted and skipped, though it still
            // counts in TotalRowsParsed.
            if (dyearColumn < 0 || dqtrColumn < 0)
            {
                if (totalRowsWithoutRequired == 0)
                {
                    global.Logger.ShowError("Missing Required Columns, Please check the mapping setup.");
                }

                totalRowsWithoutRequired++;
                return;
            }
            if (vals[dyearColumn] != null && vals[dqtrColumn] != null)
            {
                diagParsed = IsInteger(vals[dyearColumn], out tmpricd9dxv);
                procParsed = IsInteger(vals[dqtrColumn], out tmpricd9prv);
            }
            if (diagParsed && procParsed)
            {
                // For 2008 to 2015, quarters below 4 give one code and quarter 4 or above gives
                // the next; 2007 sets 25 only for quarter 4; years after 2015 give 33. For
                // example, 2010 quarter 2 gives 27, 2010 quarter 4 gives 28, and 2006, or
                // unparsable input, leaves 0.
                switch (tmpricd9dxv)
                {
                    case 2007: { if (tmpricd9prv == 4) { tmpResult = 25; } } break;
                    case 2008: { if (tmpricd9prv < 4) { tmpResult = 25; } else { tmpResult = 26; } } break;
                    case 2009: { if (tmpricd9prv < 4) { tmpResult = 26; } else { tmpResult = 27; } } break;
                    case 2010: { if (tmpricd9prv < 4) { tmpResult = 27; } else { tmpResult = 28; } } break;
                    case 2011: { if (tmpricd9prv < 4) { tmpResult = 28; } else { tmpResult = 29; } } break;
                    case 2012: { if (tmpricd9prv < 4) { tmpResult = 29; } else { tmpResult = 30; } } break;
                    case 2013: { if (tmpricd9prv < 4) { tmpResult = 30; } else { tmpResult = 31; } } break;
                    case 2014: { if (tmpricd9prv < 4) { tmpResult = 31; } else { tmpResult = 32; } } break;
                    case 2015: { if (tmpricd9prv < 4) { tmpResult = 32; } else { tmpResult = 33; } } break;
                }
                if (tmpricd9dxv > 2015)
                {
                    tmpResult = 33;
                }
            }
            // Set before the column loop from the computed code, not from any input cell.
            icdverColumn.parmValue = tmpResult;

            int tmpDrgVer = -1;
            int tmpMdc = -1;
            bool bDrgVerParsed = false;
            bool bMdcParsed = false;

            // A negative index means the column was not located in the file, and the value is then
            // left unparsed.
            if (drgverColumnNum >= 0)
            {
                bDrgVerParsed = IsInteger(vals[drgverColumnNum], out tmpDrgVer);
            }
            if (mdcColumnNum >= 0)
            {
                bMdcParsed = IsInteger(vals[mdcColumnNum], out tmpMdc);
            }

            // The DRG path runs only when the version parsed and a DRG column exists.
            if (bDrgVerParsed && !(vals[drgverColumnNum] == null) && drgColumnNum >= 0)
            {
                // An MDC that parses but is not in mdcList is overwritten in vals with one derived
                // from the DRG and its version.
                if (bMdcParsed && !mdcList.Contains(tmpMdc.ToString()))
                {
                    vals[mdcColumnNum] = Convert_drgToMDC(vals[drgColumnNum], tmpDrgVer.ToString());
                }

                // A version above 24 moves the DRG to msdrgColumn and blanks the DRG input, so the
                // drg column gets no value; version 24 or lower keeps it on drgColumn. For
                // example, version 25 with DRG "190" gives msdrg "190" and a null DRG cell.
                if (tmpDrgVer > 24)
                {
                    msdrgColumn.parmValue = vals[drgColumnNum];
                    vals[drgColumnNum] = null;
                }
                else
                {
                    msdrgColumn.parmValue = null;
                    drgColumn.parmValue = vals[drgColumnNum];
                }
            }
            else
            {
                // Without a valid version, the DRG input is discarded and msdrg cleared; a version
                // that parsed is blanked as well.
                if (drgColumnNum >= 0)
                {
                    vals[drgColumnNum] = null;
                }
                msdrgColumn.parmValue = null;
                if (bDrgVerParsed)
                {
                    vals[drgverColumnNum] = null;
                }
            }

            // Each count adds one row to the "Null value not expected" warning that WriteStats
            // writes for these columns.
            if (drgColumn.parmValue == null && msdrgColumn.parmValue == null)
            {
                drgColumn.Count_of_On_Null_Warnings++;
            }

            if (drgverColumnNum < 0 || vals[drgverColumnNum] == null)
            {
                drgverColumn.Count_of_On_Null_Warnings++;
            }

            // An MS-DRG above its column maximum becomes DBNull and is counted; WriteStats reports
            // that count against the drg column. For example, a maximum of 999 with "1200" gives
            // DBNull.
            if (msdrgColumn.parmValue != null)
            {
                if (IsInteger(msdrgColumn.parmValue.ToString(), out msdrgColumn.myNum))
                {
                    if (msdrgColumn.myNum > msdrgColumn.maxAllowedValue)
                    {
                        msdrgColumn.parmValue = DBNull.Value;
                        msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max++;
                    }
                }
            }

            // poaAllDNRu starts true and turns false as soon as any POA column maps to a non-null
            // code; it is handed to grouper.Group.
            bool poaAllDNRu = true;
            // Starting at -1 makes poaCnt equal to the index of the current column in columns,
            // which is also its index in vals.
            int poaCnt = -1;
            foreach (Column column in columns)
            {
                poaCnt++;
                if (column.hasMapping)
                {
                    // A cell with a special character is counted and blanked before any other
                    // check, so it is then handled as missing.
                    if (poaCnt < vals.Length && global.options.HasSpecialChar(vals[poaCnt]))
                    {
                        column.SpecialCharacter_Found_In_String++;
                        vals[poaCnt] = null;
                    }
                    // POA columns are those whose targetColumn begins with "Present on Admission".
                    // The raw code is kept in retainedParmValue for poa_original, then recoded: Y
                    // and W in either case become "1"; E, X, N, U in either case, "1" and a single
                    // space become "0"; anything else becomes null and is counted. For example,
                    // "w" gives "1" and "Z" gives null.
                    if (column.targetColumn.Length > 20 && column.targetColumn.Substring(0, 20) == "Present on Admission")
                    {
                        if (column.columnNumber - 1 < vals.Length && vals[column.columnNumber - 1] != null)
                        {
                            column.retainedParmValue = vals[column.columnNumber - 1];
                            switch (vals[column.columnNumber - 1])
                            {
                                case "Y":
                                    vals[column.columnNumber - 1] = "1"; break;
                                case "y":
                                    vals[column.columnNumber - 1] = "1"; break;
                                case "E":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "e":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "X":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "x":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "1":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "W":
                                    vals[column.columnNumber - 1] = "1"; break;
                                case "w":
                                    vals[column.columnNumber - 1] = "1"; break;
                                case "N":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "n":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "U":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case "u":
                                    vals[column.columnNumber - 1] = "0"; break;
                                case " ":
                                    vals[column.columnNumber - 1] = "0"; break;
                                default:
                                    vals[column.columnNumber - 1] = null;
                                    column.Null_Due_To_No_Mapping++;
                                    break;
                            }
                            if (poaAllDNRu && vals[column.columnNumber - 1] != null)
                            {
                                poaAllDNRu = false;
                            }

                        }
                        else
                        {
                            // A missing POA cell clears the retained code so the previous row's
                            // text does not carry over.
                            column.retainedParmValue = null;
                        }
                    }
                    // Reset parmValue
                    column.parmValue = DBNull.Value;

                    // Get the value and walk to to a series of "if els if" that puts the right timpe inte parmValue
                    string val = null;
                    // Values are trimmed, so a cell holding only whitespace counts as missing.
                    if (vals != null && poaCnt < vals.Length && vals[poaCnt] != null && vals[poaCnt].Trim().Length > 0)
                    {
                        val = vals[poaCnt].Trim();
                    }

                    // A blank cell takes the "-NULL-" key when the crosswalk defines one, so it
                    // goes through the ENUM mapping instead of the missing-value path.
                    if (val == null && column.mapping != null && column.mapping.ContainsKey("-NULL-"))
                    {
                        val = "-NULL-";
                    }
                    // A blank required value excludes the row at once: the remaining columns are
                    // not processed, nothing is buffered, and updateOptions is not called for this
                    // row.
                    if (val == null)
                    {
                        // Deal with missing value
                        if (column.isRequired)
                        {
                            column.Exclude_Due_To_Empty_Required_Value++;
                            totalRowsNotLoaded++;
                            return;
                        }
                        else
                        {
                            // setNullsToZero stores "" for STRING columns and 0 for others. myStr
                            // becomes null in both cases, so a blank code column produces no
                            // diagnosis or procedure row.
                            if (column.setNullsToZero)
                            {
                                if (column.qiDataType == "STRING")
                                {
                                    column.parmValue = "";
                                }
                                else
                                {
                                    column.parmValue = 0;
                                }
                                column.myNum = -1;
                                column.myStr = null;
                            }
                            else
                            {
                                column.parmValue = DBNull.Value;
                                column.myNum = -1;
                                column.myStr = null;
                            }

                        }
                    }
                    else
                    {
                        // Has_Some_Values is later combined with the leading-zero flag, so that
                        // warning only appears for columns that had data.
                        if (!column.Has_Some_Values)
                        {
                            column.Has_Some_Values = true;
                        }
                        // A decimal point is only counted here; the value is still processed
                        // normally.
                        if (column.checkForDecimalPoints)
                        {
                            if (val.IndexOf('.') > -1)
                            {
                                column.Found_Decimal_In_Value++;
                            }
                        }
                        // STRING values longer than a positive maxStringLength are cut and
                        // counted; for example, a maximum of 7 turns "12345678" into "1234567".
                        // Short strings and double quotes are only counted, and the possibly
                        // shortened value goes to both parmValue and myStr.
                        if (column.qiDataType.Equals("STRING"))
                        {
                            // The flag starts set and is cleared by the first value that begins
                            // with "0"; WriteStats warns if it is still set for a column that had
                            // values.
                            if (column.Failed_To_Find_At_Least_One_Leading_Zero)
                            {
                                if (val != null && val.StartsWith("0"))
                                {
                                    column.Failed_To_Find_At_Least_One_Leading_Zero = false;
                                }
                            }
                            if (val != null && column.maxStringLength > 0 && val.Length > column.maxStringLength)
                            {
                                column.Truncated_Due_To_Data_length++;
                                val = val.Substring(0, column.maxStringLength);
                            }
                            if (val != null && val.Length < column.minStringLength)
                            {
                                column.String_Less_Than_Min_Length++;
                            }
                            if (val != null && val.Contains("\""))
                            {
                                column.Quote_Character_Found_In_String++;
                            }
                            column.parmValue = val;
                            column.myStr = val;
                        }
                        else if (column.qiDataType.Equals("DATE"))
                        {
                            // DateTime.Parse uses the current culture. Any parse failure excludes
                            // the row for a required column; otherwise parmValue stays DBNull and
                            // the failure is counted.
                            try
                            {
                                column.myDate = DateTime.Parse(val);
                                column.parmValue = column.myDate;
                            }
                            catch
                            {
                                if (column.isRequired)
                                {
                                    column.Exclude_Due_To_DateFormat++;
                                    totalRowsNotLoaded++;
                                    return;
                                }
                                column.Null_Due_To_DateFormat++;
                            }

                        }
                        else
                        {
                            // An INTEGER is stored only if it parses and lies within
                            // [minAllowedValue, maxAllowedValue].
                            bool exceedsMaximum = false;
                            bool underMinimum = false;
                            bool isValidNumber = false;

                            if (column.qiDataType.Equals("INTEGER"))
                            {
                                isValidNumber = IsInteger(val, out column.myNum);
                                exceedsMaximum = isValidNumber && (column.myNum > column.maxAllowedValue);
                                underMinimum = isValidNumber && (column.myNum < column.minAllowedValue);
                                if (isValidNumber && !underMinimum && !exceedsMaximum)
                                {
                                    column.parmValue = column.myNum;
                                }
                                else
                                {
                                    // Required columns without setNullsToZero exclude the row,
                                    // counted by reason; all other columns store 0 or DBNull. For
                                    // example, with range 0 to 120, "130" in an optional column
                                    // counts as over the maximum and stores DBNull.
                                    if (column.isRequired && !column.setNullsToZero)
                                    {
                                        if (!isValidNumber)
                                        {
                                            column.Exclude_Due_To_Nonnumeric_Required_Value++;
                                        }
                                        else if (underMinimum)
                                        {
                                            column.Exclude_Due_To_Int_Value_Less_Than_Min++;
                                        }
                                        else
                                        {
                                            column.Exclude_Due_To_Int_Value_Greater_Than_Max++;
                                        }
                                        totalRowsNotLoaded++;
                                        return;
                                    }
                                    else
                                    {
                                        if (!isValidNumber)
                                        {
                                            column.Null_Due_To_Nonnumeric_Value++;
                                        }
                                        else if (underMinimum)
                                        {
                                            column.Null_Due_To_Int_Value_Less_Than_Min++;
                                        }
                                        else
                                        {
                                            column.Null_Due_To_Int_Value_Greater_Than_Max++;
                                        }
                                        if (column.setNullsToZero)
                                        {
                                            column.parmValue = 0;
                                        }
                                        else
                                        {
                                            column.parmValue = DBNull.Value;
                                        }
                                        // The sentinel -10000 replaces myNum after a rejected
                                        // value.
                                        column.myNum = -10000;
                                    }
                                }
                            }
                            else if (column.qiDataType.Equals("ENUM"))
                            {
                                // An input value missing from the crosswalk is counted, excludes
                                // the row for a required column, and otherwise stores 0 or DBNull.
                                if (!column.mapping.ContainsKey(val))
                                {
                                    column.Null_Due_To_No_Mapping++;
                                    if (column.isRequired)
                                    {
                                        column.Exclude_Due_To_Empty_Required_Value++;
                                        totalRowsNotLoaded++;
                                        return;
                                    }
                                    else
                                    {
                                        if (column.setNullsToZero)
                                        {
                                            column.parmValue = 0;
                                        }
                                        else
                                        {
                                            column.parmValue = DBNull.Value;
                                        }
                                        column.myNum = -1;
                                    }
                                }
                                else
                                {
                                    // Crosswalk ids drive the outcome: -1 excludes the row, 0 is a
                                    // mapped null, 1099 keeps the raw text, and any other id is
                                    // stored as the code.
                                    int mappingValue = (Int32)column.mapping[val];
                                    if (mappingValue == -1)
                                    {
                                        column.Exclude_Due_To_Mapping++;
                                        totalRowsNotLoaded++;
                                        return;
                                    }
                                    // A mapped null excludes the row for a required column;
                                    // otherwise it is stored as 0 with no retained text.
                                    if (mappingValue == 0)
                                    {
                                        if (column.isRequired)
                                        {
                                            column.Exclude_Due_To_Empty_Required_Value++;
                                            totalRowsNotLoaded++;
                                            return;
                                        }
                                        else
                                        {
                                            column.Null_Due_To_Mapping++;
                                            if (column.hasRetainValue) { column.retainedParmValue = DBNull.Value; }
                                            column.myNum = 0;
                                            column.parmValue = 0;
                                        }
                                    }
                                    else
                                    {
                                        // With id 1099, a required column excludes the row;
                                        // otherwise the raw input, cut to 20 characters, becomes
                                        // the retained text and the code itself is stored as 0.
                                        if (mappingValue == 1099)  //Custom Retain
                                        {
                                            if (column.isRequired)
                                            {
                                                column.Exclude_Due_To_Empty_Required_Value++;
                                                totalRowsNotLoaded++;
                                                return;
                                            }
                                            else
                                            {
                                                if (val == null)
                                                {
                                                    column.retainedParmValue = DBNull.Value;
                                                }
                                                else
                                                {
                                                    if (val.Length > 20)
                                                    {
                                                        val = val.Substring(0, 20);
                                                    }
                                                    column.retainedParmValue = val;
                                                }
                                                column.parmValue = 0;
                                                column.myNum = 0;
                                            }
                                        }
                                        else
                                        {
                                            // An id outside the column's range is logged and
                                            // counted, and excludes the row for a required column;
                                            // an optional column still stores the out-of-range id.
                                            if (mappingValue < column.minAllowedValue || mappingValue > column.maxAllowedValue)
                                            {
                                                column.Null_Due_To_No_Mapping++;
                                                global.Logger.Log("Invalid mapping for " + column.targetColumn + "(" + column.minAllowedValue + ", " + column.maxAllowedValue + "): " + val + " -> " + mappingValue);
                                                if (column.isRequired)
                                                {
                                                    column.Exclude_Due_To_Empty_Required_Value++;
                                                    totalRowsNotLoaded++;
                                                    return;
                                                }
                                            }
                                            // Retain columns get DBNull text whenever a regular
                                            // code is stored, so the previous row's text is not
                                            // written again.
                                            if (column.hasRetainValue) { column.retainedParmValue = DBNull.Value; }
                                            column.parmValue = mappingValue;
                                            column.myNum = mappingValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            try
            {
                // Grouping runs once per row, after every column has been converted, with the POA
                // flag built in the loop above.
                if (UseAPRDRG)
                {
                    grouper.Group(poaAllDNRu);
                }
                try
                {
                    #region// build the query arrays for discharge_main, procedures and diagnoses
                    // The main row uses the same column filter as the SELECT in PrepareToReadFile;
                    // a column set here but not selected there makes the DataRow indexer throw an
                    // ArgumentException, which the general catch below handles.
                    DataRow dtr = mainDt.NewRow();
                    dtr.BeginEdit();
                    dtr["row_number"] = row_number;
                    foreach (Column column in datasetColumns.Values)
                    {
                        if (column.hasMapping || column.calculated)
                        {
                            if (column.databaseTable.Equals("discharge_main"))
                            {
                                // A C# null in parmValue is written as DBNull, the same as an
                                // explicit DBNull value.
                                if (column.parmValue != null)
                                {
                                    dtr[column.databaseColumn] = column.parmValue;
                                }
                                else
                                {
                                    dtr[column.databaseColumn] = DBNull.Value;
                                }

                                if (column.hasRetainValue)
                                {
                                    dtr[column.databaseColumn + "_text"] = column.retainedParmValue;
                                }

                            }
                        }
                    }
                    dtr.EndEdit();
                    mainDt.Rows.Add(dtr);

                    // The patient row shares row_number with the main row, and it is built only
                    // when a patient-ID bulk copy exists.
                    if (idBcp != null)
                    {
                        DataRow idr = idDt.NewRow();
                        idr.BeginEdit();
                        idr["row_number"] = row_number;
                        foreach (Column column in datasetColumns.Values)
                        {
                            if (column.hasMapping && column.databaseTable.Equals("discharge_patient_id"))
                            {
                                if (column.parmValue != null)
                                {
                                    idr[column.databaseColumn] = column.parmValue;
                                }
                                else
                                {
                                    idr[column.databaseColumn] = DBNull.Value;
                                }
                            }
                        }
                        idr.EndEdit();
                        idDt.Rows.Add(idr);
                    }

                    // Put the procedures into arrays

                    for (int num = 1; num <= global.MAXPROCS; num++)
                    {
                        // A procedure row is added for each number whose code column has a
                        // non-null myStr, with the matching day value or DBNull. For example,
                        // codes in procedure columns 1 and 3 with 2 blank give rows num 1 and 3
                        // only.
                        if ((procCols[num] != null && procCols[num].myStr != null))
                        {
                            DataRow dr = procsDt.NewRow();
                            dr["row_number"] = row_number;
                            dr["num"] = num;
                            dr["code"] = procCols[num].myStr;
                            if (prdayCols[num] != null)
                            {
                                dr["prday"] = prdayCols[num].parmValue;
                            }
                            else
                            {
                                dr["prday"] = DBNull.Value;
                            }
                            procsDt.Rows.Add(dr);
                        }
                    }

                    for (int num = 1; num <= global.MAXDIAGS; num++)
                    {
                        // Diagnosis rows follow the same rule and copy the recoded POA and the
                        // original POA text from the matching POA column; when no POA column
                        // exists, poa is DBNull.
                        if ((diagCols[num] != null && diagCols[num].myStr != null))
                        {
                            DataRow dr = diagsDt.NewRow();
                            dr["row_number"] = row_number;
                            dr["num"] = num;
                            dr["code"] = diagCols[num].myStr;
                            if (diagPOACols[num] != null)
                            {
                                dr["poa"] = diagPOACols[num].parmValue;
                                dr["poa_original"] = diagPOACols[num].retainedParmValue;
                            }
                            else
                            {
                                dr["poa"] = DBNull.Value;
                            }
                            diagsDt.Rows.Add(dr);
                        }
                    }
                    #endregion
                    // The test uses TotalRowsLoaded before its increment, so the first loaded row
                    // is flushed on its own, and each later flush at 1000, 2000 and so on writes
                    // the 1000 rows added since the previous one.
                    if (TotalRowsLoaded % 1000 == 0)
                    {
                        SaveDataToDatabase();
                        // The countdown drops by 1000 per flush and logs at zero or below; with
                        // NumRowsBetweenLogMessages at 5000, the fifth flush logs and resets it.
                        rowsToNextLogMessage = rowsToNextLogMessage - 1000;

                        if (rowsToNextLogMessage <= 0)
                        {
                            global.Logger.LogWithTimeStamp(
                                mainWritten + " rows saved.  (" + DiagsWritten + " diags, " + procsWritten + " procs)", startTime);
                            rowsToNextLogMessage = global.options.NumRowsBetweenLogMessages;
                        }
                    }

                    // Reached only if building and flushing the row did not throw; a failure in
                    // SaveDataToDatabase is handled inside it and does not stop this increment.
                    TotalRowsLoaded++;
                }
                catch (SqlException sqex)
                {
                    global.Logger.ShowError(sqex);
                }
                catch (Exception ex)
                {
                    global.Logger.ShowError(ex);
                }
                // DBNull values on mapped columns add to Null_Value, except on the drg column when
                // msdrgColumn.parmValue is not DBNull; a C# null there also counts as not DBNull.
                // Non-null INTEGER values widen MinValueRead and MaxValueRead from myNum.
                foreach (Column column in datasetColumns.Values)
                {
                    if (column.hasMapping)
                    {
                        if (column.parmValue == DBNull.Value)
                        {
                            if (column.databaseColumn != "drg" || msdrgColumn.parmValue == DBNull.Value)
                            {
                                column.Null_Value++;
                            }
                        }
                        else if (column.qiDataType.Equals("INTEGER"))
                        {
                            if (column.myNum > column.MaxValueRead)
                            {
                                column.MaxValueRead = column.myNum;
                            }
                            if (column.myNum < column.MinValueRead)
                            {
                                column.MinValueRead = column.myNum;
                            }
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                // Only the first 20 failures dump the row contents to the log, which keeps the log
                // small; every failure counts in totalExceptions.
                global.Logger.ShowError("SQL Error saving row " + row_number + ": " + e.Message);
                if (totalExceptions < 20)
                {
                    ShowRowContents();
                }
                totalExceptions++;
            }
            catch (DataException e)
            {
                global.Logger.ShowError("Data error saving row " + row_number + ": " + e.Message);
                if (totalExceptions < 20)
                {
                    ShowRowContents();
                }
                totalExceptions++;
            }

            // Runs for each row that reaches the end, including rows that raised an exception, but
            // not for rows excluded by an early return.
            updateOptions();
        }// processRow
        /********************************************************************************/
        public override void FinishWithFile()
        {
            try
            {
                global.Logger.Log("Saving remaining rows");
                // Flushes the last partial batch, which holds fewer than 1000 rows;
                // SaveDataToDatabase handles its own write errors.
                SaveDataToDatabase();
            }
            catch (SqlException e)
            {
                global.Logger.ShowError("SQL exception saving remaining rows", e);
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Saving remaining rows", e);
            }

            Status1.Text = "Saving Stats";
            // Runs after the final flush so that totalExceptions includes any failure of that
            // flush.
            WriteStats();

            global.Logger.Log("Saving remaining rows2");

            // Setting "Finished" stops GetStatus from disabling the close button, and the next
            // line enables it.
            Status1.Text = "Finished";
            QUALANIX.Business.ChangeCloseBtn.EnableCloseBtn();

            // Saves the options in their final state, after the last updateOptions has had a
            // chance to clear FirstRun.
            saveStatusToDB();

            // A cancelled load does not refresh the main window's display of the current file.
            if (!CancelPressed)
            {
                global.MainWindow.ShowCurrentFile();
            }

            var elapsedTimeSpan = System.DateTime.Now - startTime;
            double elapsedSeconds = Math.Round(elapsedTimeSpan.TotalSeconds, 2);

            // Rows per second, computed before the guard below; a zero elapsed time gives Infinity
            // or NaN instead of an exception, and the line is logged only when both numbers are
            // positive. For example, 5000 rows in 12.5 seconds gives 400.
            double secPerRow = Math.Round(TotalRowsLoaded / elapsedSeconds, 2);
            global.DataLoadElapsedSeconds = elapsedSeconds;
            if (elapsedSeconds > 0 && TotalRowsLoaded > 0)
            {
                global.Logger.Log(TotalRowsLoaded + " rows loaded in " + elapsedSeconds + " seconds.  (" + secPerRow + " per second)");
            }

            global.Logger.LogDbSize(conn, "After Data Load");

            // In batch mode the wizard advances and this screen closes without waiting for the
            // user.
            if (global.BatchMode)
            {
                DialogResult = Wizard.NextResult;
                Close();
            }

        }/* finishedReadingFile */

        /*****************************************************************************/
        /******************            Save to DB                 ************************/
        /*****************************************************************************/
        public override void UpdateStatsDisplay(long numrows)
        {
            ShowNotLoaded.Text = totalRowsNotLoaded.ToString();
            ShowLoaded.Text = TotalRowsLoaded.ToString("n0");
            // The percentage is loaded / (loaded + not loaded), formatted as "#.#%"; 877 loaded
            // and 123 not loaded show "87.7%". Rows lost to database errors are not part of this
            // sum.
            if (TotalRowsLoaded > 0)
            {
                ShowPercentLoaded.Text = string.Format("{0:#.#%}", (TotalRowsLoaded * 1.0) / (totalRowsNotLoaded + TotalRowsLoaded));
            }

            if (totalExceptions > 0)
            {
                // The count and its label turn red on the first exception and stay red for the
                // rest of the load.
                ShowExceptions.ForeColor = Color.Red;
                ShowExceptions.Text = totalExceptions.ToString();
                ExceptionsLabel.ForeColor = Color.Red;
            }
        }
        private void saveStatusToDB()
        {
            // updateOptions runs first so that FirstRun and the loaded-row totals are current
            // before they are saved.
            updateOptions();

            global.options.SaveAnOptionToDatabase("First Run", global.options.FirstRun ? "true" : "false", "bool");

            global.options.SaveLoadedFilenameToDatbase(conn);
        }

        private void updateOptions()
        {
            // Reads progress_pct by reflection; the (int) cast below throws if the property is
            // null.
            var obj = GetProcessStatus();
            Type t = obj.GetType();
            object percentage = t.GetProperty("progress_pct").GetValue(obj, null);

            // Runs for each completed row, so these options always hold the latest counts even if
            // the load stops early.
            global.options.LoadedRows = TotalRowsLoaded;
            global.options.LoadedInputFilename = global.options.SelectedInputFilename;
            global.options.LastUploadDateTime = System.DateTime.Now.ToString("g");

            // FirstRun is cleared only at exactly 100 percent, so a load that stops partway leaves
            // it true.
            if ((int)percentage == 100)
            {
                global.options.FirstRun = false;
            }
        }

        protected void WriteStats()
        {
            try
            {
                // Set again here so the value is current before the stats are written.
                global.options.LoadedRows = TotalRowsLoaded;

                SqlCommand cmd;

                SqlParameter target_columnParm = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
                SqlParameter passParm = new SqlParameter("@pass", SqlDbType.SmallInt);
                SqlParameter severityParm = new SqlParameter("@severity", SqlDbType.SmallInt);
                SqlParameter numRowsParm = new SqlParameter("@num_rows", SqlDbType.Int);
                SqlParameter messageParm = new SqlParameter("@message", SqlDbType.VarChar, 100);
                SqlParameter minValParm = new SqlParameter("@min_val", SqlDbType.Int);
                SqlParameter maxValParm = new SqlParameter("@max_val", SqlDbType.Int);
                SqlParameter nullRowsParm = new SqlParameter("@null_rows", SqlDbType.Int);
                SqlParameter totalBadRowsParm = new SqlParameter("@total_bad_rows", SqlDbType.Int);

                // The same pass parameter is used to delete the old rows, written into every
                // insert, and passed to WriteColumnStats.
                passParm.Value = global.DataLoadPass;

                WriteColumnStats(conn, global.DataLoadPass);

                string sql;
                // Rows from an earlier run of the same pass are removed first, so a re-run
                // replaces them and does not add to them.
                sql = "DELETE dataset_column_errors WHERE pass = @pass";
                cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add(passParm);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                sql = "INSERT INTO dataset_column_errors "
                + " (target_column, pass, severity, num_rows, message) "
                + " VALUES (@target_column, @pass, @severity, @num_rows, @message)";
                // The old command must give up its parameters before they are added to the new
                // one, because a SqlParameter can belong to only one parameter collection at a
                // time.
                cmd.Parameters.Clear();
                cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add(target_columnParm);
                cmd.Parameters.Add(passParm);
                cmd.Parameters.Add(severityParm);
                cmd.Parameters.Add(numRowsParm);
                cmd.Parameters.Add(messageParm);

                // Summary rows use severity 0 and a NULL target_column; severity is changed before
                // each later group of messages, and the parameter objects are reused with new
                // values for each ExecuteNonQuery.
                severityParm.Value = 0;
                target_columnParm.Value = DBNull.Value;
                messageParm.Value = "Total Rows Loaded";
                numRowsParm.Value = TotalRowsLoaded;
                cmd.ExecuteNonQuery();

                messageParm.Value = "Total Rows Excluded";
                // Everything parsed but not counted as loaded, including rows skipped for missing
                // key columns and rows rejected by validation.
                numRowsParm.Value = TotalRowsParsed - TotalRowsLoaded;
                cmd.ExecuteNonQuery();

                messageParm.Value = "Number of variables per record";
                numRowsParm.Value = columns.Length;
                cmd.ExecuteNonQuery();

                if (RowsWithTooManyValues > 0)
                {
                    messageParm.Value = "Records with extra values (more than " + columns.Length + ")";
                    numRowsParm.Value = RowsWithTooManyValues;
                    cmd.ExecuteNonQuery();
                }
                if (RowsWithTooFewValues > 0)
                {
                    messageParm.Value = "Records with missing values (less than " + columns.Length + ")";
                    numRowsParm.Value = RowsWithTooFewValues;
                    cmd.ExecuteNonQuery();
                }

                severityParm.Value = 1;
                // Rows lost to database errors, counted per failed row and per dropped batch.
                if (totalExceptions > 0)
                {
                    messageParm.Value = "Records not loaded due to database errors";
                    numRowsParm.Value = totalExceptions;
                    cmd.ExecuteNonQuery();
                }

                // One row is written for each mapped column and each non-zero counter, grouped by
                // the severity set before each group.
                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i].hasMapping)
                    {
                        Column column = columns[i];
                        target_columnParm.Value = column.targetColumn;

                        severityParm.Value = 0;
                        if (column.SpecialCharacter_Found_In_String > 0)
                        {
                            messageParm.Value = "Special character not expected - set to missing";
                            numRowsParm.Value = column.SpecialCharacter_Found_In_String;
                            cmd.ExecuteNonQuery();
                        }

                        severityParm.Value = 1;
                        if (column.Exclude_Due_To_Empty_Required_Value > 0)
                        {
                            messageParm.Value = "Required field empty - Rows not loaded";
                            numRowsParm.Value = column.Exclude_Due_To_Empty_Required_Value;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Exclude_Due_To_Nonnumeric_Required_Value > 0)
                        {
                            messageParm.Value = "Required numeric value is not a valid integer - Rows not loaded";
                            numRowsParm.Value = column.Exclude_Due_To_Nonnumeric_Required_Value;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Exclude_Due_To_Int_Value_Less_Than_Min > 0)
                        {
                            messageParm.Value = "Required numeric value less than " + column.minAllowedValue + " - Rows not loaded";
                            numRowsParm.Value = column.Exclude_Due_To_Int_Value_Less_Than_Min;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Exclude_Due_To_Int_Value_Greater_Than_Max > 0)
                        {
                            messageParm.Value = "Required numeric value greater than " + column.maxAllowedValue + " - Rows not loaded";
                            numRowsParm.Value = column.Exclude_Due_To_Int_Value_Greater_Than_Max;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Exclude_Due_To_DateFormat > 0)
                        {
                            messageParm.Value = "Date format error in required column - Rows not loaded";
                            numRowsParm.Value = column.Exclude_Due_To_DateFormat;
                            cmd.ExecuteNonQuery();
                        }

                        severityParm.Value = 2;
                        if (column.Null_Due_To_Nonnumeric_Value > 0)
                        {
                            messageParm.Value = "Numeric value is not a valid integer - changed to blank";
                            numRowsParm.Value = column.Null_Due_To_Nonnumeric_Value;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Null_Due_To_No_Mapping > 0)
                        {
                            if (column.targetColumn.Length > 20 && column.targetColumn.Substring(0, 20) == "Present on Admission")
                            {
                                messageParm.Value = "Invalid POA code - changed to blank";
                                numRowsParm.Value = column.Null_Due_To_No_Mapping;
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                messageParm.Value = "Input value has no mapping defined - changed to blank";
                                numRowsParm.Value = column.Null_Due_To_No_Mapping;
                                cmd.ExecuteNonQuery();
                            }

                        }
                        if (column.Null_Due_To_Int_Value_Less_Than_Min > 0)
                        {
                            messageParm.Value = "Value less than minimum (" + column.minAllowedValue + ") - changed to a blank";
                            numRowsParm.Value = column.Null_Due_To_Int_Value_Less_Than_Min;
                            cmd.ExecuteNonQuery();
                        }

                        // The drg column also carries the MS-DRG over-maximum count, written under
                        // msdrgColumn's target name; the target is then switched back for the
                        // messages that follow.
                        if ("drg".Equals(column.databaseColumn) && msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max > 0)
                        {
                            messageParm.Value = "Value greater than max (" + msdrgColumn.maxAllowedValue + ") - changed to a blank";
                            numRowsParm.Value = msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max;
                            target_columnParm.Value = msdrgColumn.targetColumn;
                            cmd.ExecuteNonQuery();
                            target_columnParm.Value = column.targetColumn;
                        }

                        if (column.Null_Due_To_Int_Value_Greater_Than_Max > 0)
                        {
                            messageParm.Value = "Value greater than max (" + column.maxAllowedValue + ") - changed to a blank";
                            numRowsParm.Value = column.Null_Due_To_Int_Value_Greater_Than_Max;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Null_Due_To_DateFormat > 0)
                        {
                            messageParm.Value = "Date format error in required column. - changed to a blank";
                            numRowsParm.Value = column.Null_Due_To_DateFormat;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Truncated_Due_To_Data_length > 0)
                        {
                            messageParm.Value = "String value over than " + column.maxStringLength + " characters has been shortened";
                            numRowsParm.Value = column.Truncated_Due_To_Data_length;
                            cmd.ExecuteNonQuery();
                        }
                        severityParm.Value = 3;
                        if (column.String_Less_Than_Min_Length > 0)
                        {
                            messageParm.Value = "String value less than " + column.minStringLength + " characters";
                            numRowsParm.Value = column.String_Less_Than_Min_Length;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Found_Decimal_In_Value > 0)
                        {
                            messageParm.Value = "Unexpected decimal point found";
                            numRowsParm.Value = column.Found_Decimal_In_Value;
                            cmd.ExecuteNonQuery();
                        }
                        // indexOfOtherColumnToCheckOnNotNull is an index into columns and names
                        // the column that lacked a value.
                        if (column.Count_of_Null_With_NonNull_Predecesssors > 0)
                        {
                            messageParm.Value = "Column has a value, but '" + columns[column.indexOfOtherColumnToCheckOnNotNull].targetColumn + "' column does not (warning)";
                            numRowsParm.Value = column.Count_of_Null_With_NonNull_Predecesssors;
                            cmd.ExecuteNonQuery();
                        }

                        if (column.Quote_Character_Found_In_String > 0)
                        {
                            messageParm.Value = "Doublequote character (\") found in string";
                            numRowsParm.Value = column.Quote_Character_Found_In_String;
                            cmd.ExecuteNonQuery();
                        }
                        if (column.Count_of_On_Null_Warnings > 0)
                        {
                            messageParm.Value = "Null value not expected (warning)";
                            numRowsParm.Value = column.Count_of_On_Null_Warnings;
                            cmd.ExecuteNonQuery();
                        }
                        // This warning has no row count, so num_rows is written as DBNull.
                        if (column.Failed_To_Find_At_Least_One_Leading_Zero && column.Has_Some_Values)
                        {
                            messageParm.Value = "Column of ICD-9-CM codes does not have any leading zeros (warning)";
                            numRowsParm.Value = DBNull.Value;
                            cmd.ExecuteNonQuery();
                        }

                        severityParm.Value = 0;
                        // Crosswalk outcome counts are written only for columns flagged as enum
                        // types.
                        if (column.isEnumType)
                        {
                            if (column.Null_Due_To_Mapping > 0)
                            {
                                messageParm.Value = "Value mapped to null based on crosswalk (info)";
                                numRowsParm.Value = column.Null_Due_To_Mapping;
                                cmd.ExecuteNonQuery();
                            }
                            if (column.Exclude_Due_To_Mapping > 0)
                            {
                                messageParm.Value = "Rows excluded because the value a crosswalk selection";
                                numRowsParm.Value = column.Exclude_Due_To_Mapping;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Grouper error totals are keyed by message with int counts; the (int) cast
                // requires the values to be boxed ints.
                if (UseAPRDRG)
                {
                    severityParm.Value = 1;
                    target_columnParm.Value = "APR-DRG";
                    System.Collections.Hashtable errorHash = grouper.GetErrorTotals();
                    foreach (string msg in errorHash.Keys)
                    {
                        messageParm.Value = msg;
                        numRowsParm.Value = (int)errorHash[msg];
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SQL errors are caught; any other exception escapes to FinishWithFile, which
                // has no catch around WriteStats.
                global.Logger.ShowError(e);
            }
        }
        /*****************************************************************************/
        private bool RunDeleteQuery(SqlConnection conn, string msg, string query)
        {
            // The connection is opened only when it is not already open. A failure is logged and
            // returned as false, and DeleteDischargeTable ignores that result, so each delete step
            // runs regardless.
            try
            {
                Status1.Text = msg;
                Spin();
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
                SqlCommand command = new SqlCommand(query, conn);
                // Deletes on large tables use the long query timeout from the options, not the
                // command default.
                command.CommandTimeout = global.options.QueryLongTimeout;
                command.ExecuteNonQuery();
                return true;
            }
            catch (SqlException e)
            {
                global.Logger.ShowError(msg, e);
                return false;
            }
            catch (Exception e)
            {
                global.Logger.ShowError(msg, e);
                return false;
            }

        }/* RunDeleteQuery() */
        /*****************************************************************************/
        /**  This is used by the main application to delete all the data that is    **/
        /**  currently in its discharge table.   Deleting data discharge data will  **/
        /**  also delete any existing summary records.                               **/
        /*****************************************************************************/
        protected void DeleteDischargeTable(SqlConnection conn)
        {
            try
            {

                Status1.Text = "Counting Old Records";
                // The previous load's row count, saved in the options, is the only estimate of how
                // many discharge rows exist.
                int numRows = global.options.LoadedRows;

                int savedLoadedRows = numRows;
                string numRowsStr = "unknown";

                // The options are marked as having no loaded file and saved before anything is
                // deleted, so the stored state shows no file from this point on.
                global.options.LoadedRows = -1;
                global.options.LoadedInputFilename = null;
                global.options.SaveLoadedFilenameToDatbase(conn);

                global.MainWindow.ShowCurrentFile();

                numRowsStr = savedLoadedRows + " (approx)";

                Status1.Text = "Deleting Old Data";
                global.options.ClearLoadedFilename(conn);

                global.Logger.Log("Deleting discharge procedure and diagnosis tables");
                // Indicator tallies and child tables are cleared before discharge_main, and
                // summary tables after it.
                RunDeleteQuery(conn, "Clear Indicator Tallies", "UPDATE indicators SET total_denominator = null, total_numerator = null");
                RunDeleteQuery(conn, "Delete discharge procedures", "TRUNCATE TABLE discharge_procedures");
                RunDeleteQuery(conn, "Delete discharge patient ID table", "TRUNCATE TABLE discharge_patient_id");
                RunDeleteQuery(conn, "Delete discharge procedures", "TRUNCATE TABLE discharge_diagnoses");
                RunDeleteQuery(conn, "Delete discharge temp table 1", "TRUNCATE TABLE sum_discharge_temp");
                RunDeleteQuery(conn, "Delete discharge temp table 2", "TRUNCATE TABLE sum_discharge_temp_2");

                global.Logger.Log("Deleting discharge expected rates");
                RunDeleteQuery(conn, "Delete old expected rates", "TRUNCATE TABLE discharge_expected");

                int firstRow = 0;
                global.Logger.Log("Deleting discharge table");

                // Deletes discharge_main in chunks below a rising row_number limit; with
                // numRowsToDeleteAtATime 100000 and 250000 old rows, it deletes below 100000, then
                // below 200000, then stops, and the final DELETE removes the rest. With 0 rows,
                // only the final DELETE runs.
                while (firstRow + global.numRowsToDeleteAtATime < numRows)
                {
                    firstRow += global.numRowsToDeleteAtATime;
                    string sql = "DELETE discharge_main WHERE row_number < " + firstRow;

                    RunDeleteQuery(conn, "Delete discharges", sql);

                    Status2.Text = firstRow + " / " + numRowsStr;
                    // Repaints so the chunk progress shows between deletes.
                    this.Refresh();
                }

                RunDeleteQuery(conn, "Delete Remaining Rows", "DELETE discharge_main");
                Status2.Text = "-";

                global.Logger.Log("Deleting area summary");
                RunDeleteQuery(conn, "Delete Area Den", "TRUNCATE TABLE sum_area_w_denominator");
                RunDeleteQuery(conn, "Delete Area Den", "TRUNCATE TABLE sum_area_w_denominator_ses");
                RunDeleteQuery(conn, "Delete Area Num", "TRUNCATE TABLE sum_area_numerator");
                RunDeleteQuery(conn, "Delete Area Keys", "DELETE sum_area_keys");

                global.Logger.Log("Deleting provider summary");
                RunDeleteQuery(conn, "Delete Provider Den", "TRUNCATE TABLE sum_provider_w_denominator");
                RunDeleteQuery(conn, "Delete Provider Num", "TRUNCATE TABLE sum_provider_numerator");
                RunDeleteQuery(conn, "Delete Provider Keys", "DELETE sum_provider_keys");

                Status1.Text = "-";

            }
            catch (SqlException sqlex)
            {
                // RunDeleteQuery handles its own errors, so this catches SQL failures from the
                // options calls above, which stop the remaining steps.
                global.Logger.ShowError(sqlex);
            }

        }/*DeleteDischargeTable*/
        /*****************************************************************************/
        /*****************************************************************************/
        private void ShowRowContents()
        {
            // Logs each column as databaseColumn=parmValue, padded to 20 characters, five to a
            // line, for the first rows that fail to save.
            string str = "";
            int count = 0;
            foreach (Column column in columns)
            {
                string val = column.databaseColumn + "=" + column.parmValue.ToString();
                count++;
                str += val.PadRight(20, ' ');
                if (count % 5 == 0)
                {
                    str += "\n";
                }
            }
            global.Logger.Log(str);
        }
        /*****************************************************************************/
        /*****************************************************************************/
        private void ShowInputMapping(Column[] columns)
        {
            global.Logger.LogHeading("Input Column Mapping");

            global.Logger.Log("Column Number : Heading -> Target");

            // Tab stops lay out three mappings per log line.
            int[] tabs = { 10, 220, 440 };
            global.Logger.SetTabs(tabs);

            string str = "";
            for (int n = 0; n < columns.Length; n++)
            {
                Column column = columns[n];
                string mystr = (n + 1) + ":" + column.sourceColumnHeading;
                // Long entries are shortened to 19 characters plus "...", so a 30-character entry
                // becomes 22 characters.
                if (mystr.Length > 22)
                {
                    mystr = mystr.Remove(19) + "...";
                }
                str += "\t" + mystr + " -> " + ((!columns[n].hasMapping) ? "Not Used" : columns[n].targetColumn);
                // Logs after every third column, and the line after the loop writes any final
                // partial line.
                if (n % 3 == 2)
                {
                    global.Logger.Log(str);
                    str = "";
                }
            }
            global.Logger.Log(str);

            global.Logger.LogHeading("Variables with no input:");

            int unused_cnt = 0;
            // Dataset column keys are copied and sorted so unmapped variables are listed
            // alphabetically.
            string[] unused_keys = new string[datasetColumns.Keys.Count];
            int cnt = 0;
            foreach (string key in datasetColumns.Keys)
            {
                unused_keys[cnt++] = key;
            }

            Array.Sort(unused_keys);

            str = "\t";

            for (cnt = 0; cnt < unused_keys.Length; cnt++)
            {
                string key = unused_keys[cnt];
                Column column = (Column)datasetColumns[key];
                if (!column.hasMapping)
                {
                    str += key + ",   ";
                    unused_cnt++;
                    // A line is logged when the unmapped count reaches 5, 11, 17 and so on, so the
                    // first line holds five names and later lines six.
                    if (unused_cnt % 6 == 5)
                    {
                        global.Logger.Log(str);
                        str = "\t";
                    }
                }
            }
        }


        /*****************************************************************************/
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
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
        #endregion
        /// <summary>
        /// Designer-created labels for the loaded, not-loaded, percent and exception counts, placed
        /// in WarningsBox by InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Label LoadedLabel;
        private System.Windows.Forms.Label NotLoadedLabel;
        private System.Windows.Forms.Label PercentLoadedLabel;
        private System.Windows.Forms.Label ExceptionsLabel;
        private System.Windows.Forms.Label ShowLoaded;
        private System.Windows.Forms.Label ShowNotLoaded;
        private System.Windows.Forms.Label ShowPercentLoaded;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label ShowExceptions;

        /// <summary>
        /// Rows lost to database errors: one per failed row in ProcessRow, plus the main-row count
        /// of each batch that fails in SaveDataToDatabase.
        /// </summary>
        private long totalExceptions;
        /// <summary>
        /// Rows excluded by validation in ProcessRow; shown on screen and used in the
        /// percent-loaded figure.
        /// </summary>
        private long totalRowsNotLoaded;
        /// <summary>
        /// Rows skipped because the year or quarter column was not located; only its first
        /// increment shows an error.
        /// </summary>
        private long totalRowsWithoutRequired;

        /// <summary>
        /// Countdown for progress log messages, read from the options when the screen is
        /// constructed and reset from them each time a message is logged.
        /// </summary>
        private int rowsToNextLogMessage = global.options.NumRowsBetweenLogMessages;

    } /* WDataLoad */
}
