/*
 * Runs one step of a data import wizard: it opens a SQL Server connection, builds a reader for the
 * selected CSV, Excel or Access file, and passes it to ProcessFile, which subclasses override to
 * do the actual reading. Each reader is given this screen, whose public methods update the size,
 * record-count and status labels and the counters that GetProcessStatus turns into a clamped
 * percentage snapshot. GetColumnsFromDatabase loads the column layout into two shared structures:
 * the columns array, indexed by file position, and the datasetColumns table, keyed by target
 * column name. SetKeyColumnLocations and WriteColumnStats both depend on those structures being
 * filled first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Drawing;
using QUALANIX.FileImportProcess.FileFormats;
using QUALANIX.WinQI.DbLoader;
using QUALANIX.Models;
using QUALANIX.WinQI.Common;

namespace QUALANIX.FileImportProcess
{
	/// <summary>
	/// Base screen for import steps; ProcessFile, ProcessRow, UpdateStatsDisplay and the
	/// Prepare/Finish/OnStart methods are empty or placeholder hooks meant to be overridden.
	/// </summary>
	public class FileReaderScreen : GWizardScreen
	{
		private System.Windows.Forms.PictureBox PrettySidePicture;
		protected System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.GroupBox ProgressBox;
		protected System.Windows.Forms.GroupBox WarningsBox;
		protected System.Windows.Forms.Label WorkingSpinner;
		protected System.Windows.Forms.Label Status1;
		protected System.Windows.Forms.Label Status2;
		protected System.Windows.Forms.Label FilenameLabel;
		protected System.Windows.Forms.Label FilenameDisplay;
		protected System.Windows.Forms.Label WhatIsThisScreenFor;
		protected System.Windows.Forms.Label FileSizeDisplayLabel;
		protected System.Windows.Forms.Label RecordsReadLabel;
		protected System.Windows.Forms.Label FileSizeDisplay;
		protected System.Windows.Forms.Label ProgressLabel;
		protected System.Windows.Forms.Label RecordsRead;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		protected System.ComponentModel.IContainer components;
		protected int TotalRowsLoaded;
		/// <summary>
		/// Indexed by a row's column count, so sizing it to MAXCOLS + 1 makes a count of exactly
		/// global.MAXCOLS a valid index.
		/// </summary>
		protected int[] rowsWithColCount = new int[global.MAXCOLS + 1];
		protected int[] firstRowWithColCount = new int[global.MAXCOLS + 1];
		/// <summary>
		/// Set by RunEx and stays null if CreateFileReader does not recognise the file type; the
		/// cancel methods check for null before calling it.
		/// </summary>
		private CFileReader reader;
		protected int rowsRead;
		public int emptyRowsRead;
		
		/// <summary>
		/// Opened in RunEx with MARS enabled and left open for subclasses to use during ProcessFile
		/// and WriteColumnStats.
		/// </summary>
		protected SqlConnection conn;
		/// <summary>
		/// Zero-based by file position: columns[i] is expected to carry columnNumber i + 1.
		/// </summary>
		public Column[] columns;
		/// <summary>
		/// Keyed by dataset target column name; it holds every row that had a dataset definition,
		/// whether or not the file supplies that column.
		/// </summary>
		protected Hashtable datasetColumns;

		protected Column KeyColumn;
		protected Column HospidColumn;
		protected Column AgeColumn;
		protected Column AgeDayColumn;

		public bool SkipFirstRow = false;
		private long fileSizeKb;
		private long kbReadSoFar;
		private long bytesReadSoFar;
		public bool someRowsWereTruncated = false;
		/// <summary>
		/// Taken from debug.MaxLinesToRead in the constructor.
		/// </summary>
		public int maxRowsToRead = 0;

		/// <summary>
		/// Zero-based indexes into a row's values; they stay -1 until SetKeyColumnLocations runs.
		/// </summary>
		public int dyearColumn = -1;
		public int dqtrColumn = -1;
		public int drgColumnNum = -1;
		public int drgverColumnNum = -1;
		public int mdcColumnNum = -1;

		public Column drgColumn;
		public Column msdrgColumn;
		public Column drgverColumn;
		public Column mdcColumn;
		public Column icdverColumn;
		/// <summary>
		/// Written by both SetRecordsReadSoFar and SetRecordsRead, and read by GetProcessStatus and
		/// GetRowRead.
		/// </summary>
		private int recordsReadCount;
		
		private int spinnerIndex = 0;
		private string[] spinnerChars = new string[] {"-", "\\", "|", "/"};

		public CFileReader Reader
		{
			get { return reader; }
			private set { reader = value; }
		}
		
		public FileReaderScreen()
		{
			this.maxRowsToRead = debug.MaxLinesToRead;
			
			InitializeComponent();

			string tFileName = global.options.SelectedInputFilename;
			// Long paths keep only their tail so they fit the label: a 40-character name becomes
			// "..." plus its last 27 characters, 30 characters in all.
			if ((tFileName != null) && (tFileName.Length > 30)) tFileName = "..." + tFileName.Substring(tFileName.Length - 27);	
			FilenameDisplay.Text = tFileName;
		}

		protected override void Run()
		{
			RunEx();

		}

		public void RunEx()
		{

			// Turns off the WinForms cross-thread check for the whole process, so label updates
			// made from the thread running the import do not throw.
			System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;

			// Next stays disabled on every early return below and is re-enabled only when
			// ProcessFile reports success.
			this.Buttons.NextBtn.Enabled = false;

			// An unrecognised file type stops the step before any database work is done.
			if (Mapping.GetFileType(global.options.SelectedInputFilename) == FileType.Error)
			{
				global.AddError("FileReaderScreen.Run() is exiting because the filename is invalid.");
				global.Logger.Log("FileReaderScreen.Run() is exiting because the filename is invalid.");
				return;
			}

			string connstr = global.ExtractStringFromSS(global.dbSecureConnString);

			SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder(connstr);
			// MARS allows more than one active result set on this single connection at a time.
			connBuilder.MultipleActiveResultSets = true;
			connstr = connBuilder.ConnectionString;

			conn = new SqlConnection(connstr);
			try
			{
				conn.Open();
			}
			catch (SqlException e0)
			{
				global.AddError(e0);
				global.Logger.ShowError(e0);
				// The step ends with Next disabled and conn left unopened.
				Buttons.DisableNext("Could not connect to database");
				return;
			}
			
			reader = CreateFileReader(global.options.SelectedInputFilename, global.CurrentMapping);

			DateTime start = System.DateTime.Now;
			global.Logger.Log("Starting import of file " + global.options.SelectedInputFilename);
            // Control passes to the subclass here; the base ProcessFile returns false, which
            // leaves Next disabled.
            bool success = ProcessFile(reader);

			TimeSpan duration = System.DateTime.Now - start;
			// The duration is rounded to one decimal place, so 12.345 seconds is logged as
			// "12.3s".
			double rawseconds = Math.Round(duration.TotalSeconds, 1);
			string seconds = String.Format("{0:0.0}", rawseconds);
			global.Logger.Log("Completed import of file " + global.options.SelectedInputFilename + " (" + seconds + "s)");

			// The spinner is stopped whether or not the import succeeded.
			this.SpinStop();

			if (success)
				this.Buttons.NextBtn.Enabled = true;
		}

		/// <summary>
		/// Each reader receives this screen along with the file name and mapping; for any other
		/// file type the result is null.
		/// </summary>
		protected virtual CFileReader CreateFileReader(string fileName, Mapping mapping) {
			switch (Mapping.GetFileType(fileName)) {
			case FileType.CommaSeparatedText: return new ReadCSV(fileName, mapping, this);
			case FileType.Excel: return new ReadExcel(fileName, mapping, this);
			case FileType.MSAccess: return new ReadMSAccess(fileName, mapping, this);
			default: return null;
			}
		}

		protected virtual bool ProcessFile(CFileReader reader) {
			global.Logger.Log("\n\nYOU SHOULD NOT SEE THIS!!!\n\nProcessFile()\n\n");
			return false;
		}

		/// <summary>
		/// Records the size used as the KB denominator elsewhere, shows it with thousands
		/// separators (12345 becomes "12,345 KB" in an English culture), then calls the subclass
		/// hook.
		/// </summary>
		public void StartProcessingFile(long kb) {
			this.fileSizeKb = kb;
			FileSizeDisplay.Text = kb.ToString("n0") + " KB";
			OnStartProcessingFile();
		}

		protected virtual void OnStartProcessingFile() {
		}

		public void SetFileProgressKb(long bytesReadSoFar) {
			// The stored byte count is capped at the reader's file size so that progress cannot
			// pass 100%; this needs reader to be non-null.
			this.bytesReadSoFar = (bytesReadSoFar > reader.FileSizeInBytes) ? reader.FileSizeInBytes : bytesReadSoFar;
			// The KB figure comes from the argument by integer division, so 5,000 bytes shows as 4
			// KB.
			kbReadSoFar = bytesReadSoFar / 1024;
			Status2.Text = kbReadSoFar.ToString("n0") + " / " + fileSizeKb.ToString("n0") + " KB";
		}

		/// <summary>
		/// Behaves the same as SetRecordsRead: it updates both the label and the counter that
		/// GetProcessStatus reads.
		/// </summary>
		public void SetRecordsReadSoFar(int rowsRead) {
			RecordsRead.Text = " " + rowsRead.ToString("n0");
			recordsReadCount = rowsRead;
		}
		
		public void ShowError(string message)
		{
			Status1.Text = "Error";
			// "-" is the label's initial placeholder text; it is replaced on the first message,
			// and later messages are appended with no separator.
			if (Status2.Text == "-") 
			{
				Status2.Text = message;
			}
			else 
			{
				Status2.Text += message;
			}
			Status2.ForeColor = Color.Red;
			SpinStop();

		}

		/// <summary>
		/// Like ShowError, but leaves Status1 and the spinner unchanged.
		/// </summary>
		public void ShowWarning(string message)
		{			
			if (Status2.Text == "-") 
			{
				Status2.Text = message;
			}
			else 
			{
				Status2.Text += message;
			}
			Status2.ForeColor = Color.Red;
		}


		public virtual void PrepareToReadFile() {
		}

		public virtual void FinishWithFile() {
		}

		/// <summary>
		/// Requires GetColumnsFromDatabase to have filled datasetColumns. A missing key yields null
		/// from the Hashtable, which throws when dereferenced below for every entry except "MS DRG"
		/// and "ICD VER". A dataset column that is absent from the file has columnNumber -1, so its
		/// index here becomes -2.
		/// </summary>
		public void SetKeyColumnLocations()
		{
			// datasetColumns is a hashtable of all columns relevant to processing with the column name being the key and a column instance
			// being the value which also holds the location.
			drgColumn = (Column) datasetColumns["Diagnosis Related Group"];
			msdrgColumn = (Column) datasetColumns["MS DRG"];
			drgverColumn = (Column) datasetColumns["DRG Version"];
			drgverColumn.hasNullWarning = true;				// drg ver should have NULL warning set
			mdcColumn = (Column) datasetColumns["Major Diagnostic Category"];
			icdverColumn = (Column) datasetColumns["ICD VER"];

			drgColumnNum = drgColumn.columnNumber - 1;			// this is the location all primary DRG values should be stored
			drgverColumnNum = drgverColumn.columnNumber - 1;		
			mdcColumnNum = mdcColumn.columnNumber - 1;			// thsi is the location of the primary MDC for grouper processing

			// this sets the dyear column number - dataset column is one based if used as an array index this needs to be
			// decremented by one.
			dyearColumn = ((Column) datasetColumns["Discharge Year"]).columnNumber - 1;

			// this sets the dqtr column number - the stored column number ios one based.
			dqtrColumn = ((Column) datasetColumns["Discharge Quarter"]).columnNumber - 1;
		}

		/// <summary>
		/// Hook for handling one row: its number, the value array, and how many entries of that
		/// array are filled.
		/// </summary>
		virtual public void ProcessRow(int row_number, string[] vals, int numvals)
		{
		}

		virtual public void UpdateStatsDisplay(long numrows){
		}

		public void SetRecordsRead(int recordsRead){
			RecordsRead.Text = " " + recordsRead.ToString("n0");
			recordsReadCount = recordsRead;
		}

		/// <summary>
		/// Replaces the statistics for one pass: it deletes that pass's rows, then inserts one row
		/// per mapped file column, reusing the same parameter objects with new values each time.
		/// </summary>
		protected void WriteColumnStats(SqlConnection conn, int passNumber)
		{
			Status1.Text = "Writing Column Stats";
			SqlCommand cmd;

			SqlParameter target_column = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
			SqlParameter pass = new SqlParameter("@pass", SqlDbType.SmallInt);
			SqlParameter severity = new SqlParameter("@severity", SqlDbType.SmallInt);
			SqlParameter min_val = new SqlParameter("@min_val", SqlDbType.Int); 
			SqlParameter max_val = new SqlParameter("@max_val", SqlDbType.Int); 
			SqlParameter null_rows = new SqlParameter("@null_rows", SqlDbType.Int);
			SqlParameter total_bad_rows = new SqlParameter("@total_bad_rows", SqlDbType.Int);
			SqlParameter percent_null = new SqlParameter("@percent_null", SqlDbType.Float);
			
			pass.Value = passNumber;

			// clear the dataset_column_statistics table of the current rows for the current pass only
			cmd = new SqlCommand("DELETE dataset_column_statistics WHERE pass = @pass", conn);
			cmd.Parameters.Add(pass);
			cmd.ExecuteNonQuery();
			// Clearing detaches the pass parameter from the DELETE command; a SqlParameter can
			// belong to only one parameter collection at a time, so it must be freed before being
			// added to the INSERT.
			cmd.Parameters.Clear();

			cmd = new SqlCommand( 
				"INSERT INTO dataset_column_statistics " +
				" (target_column, pass, null_rows, percent_null, min_val, max_val, total_bad_rows) " +
				" VALUES (@target_column, @pass, @null_rows, @percent_null, @min_val, @max_val, @total_bad_rows) ", conn);
			
			cmd.Parameters.Add(target_column);
			cmd.Parameters.Add(pass);
			cmd.Parameters.Add(null_rows);
			cmd.Parameters.Add(percent_null);
			cmd.Parameters.Add(min_val);
			cmd.Parameters.Add(max_val);
			cmd.Parameters.Add(total_bad_rows);
			
			// Columns with no dataset mapping, and dataset columns that are absent from the file,
			// get no statistics row.
			for (int fileColumnNumber = 0; fileColumnNumber < columns.Length; fileColumnNumber++)
			{
				if (columns[fileColumnNumber].hasMapping)
				{
					Column c = columns[fileColumnNumber];
					target_column.Value = c.targetColumn;
					null_rows.Value = c.Null_Value;

					// The validation pass divides by rowsRead and other passes divide by
					// TotalRowsLoaded; a zero denominator writes NULL. For example, 25 nulls in
					// 200 rows gives 0.125.
					if (passNumber == global.DataValidationPass) 
					{
						if (rowsRead > 0) 
							percent_null.Value = ((1.0 * (c.Null_Value)) / ((double) rowsRead));
						else percent_null.Value = DBNull.Value;
					}
                        else if (TotalRowsLoaded > 0) 
						percent_null.Value = ((1.0 * (c.Null_Value)) / ((double) TotalRowsLoaded));
					else percent_null.Value = DBNull.Value;
					
					// A maximum still equal to Column.MYMININT, or a minimum still equal to
					// Column.MYMAXINT, is written as NULL, as are the bounds of any column that is
					// not INTEGER.
					if (c.qiDataType.Equals("INTEGER") && (c.MaxValueRead != Column.MYMININT))
						max_val.Value = c.MaxValueRead;
					else max_val.Value = DBNull.Value;

					if (c.qiDataType.Equals("INTEGER") && (c.MinValueRead != Column.MYMAXINT))
						min_val.Value = c.MinValueRead;
					else min_val.Value = DBNull.Value;

					// All seven exclusion, null and truncation counters are added together into
					// one bad-row total.
					total_bad_rows.Value = c.Exclude_Due_To_Empty_Required_Value 
						+ c.Exclude_Due_To_Mapping
						+ c.Exclude_Due_To_Nonnumeric_Required_Value 
						+ c.Null_Due_To_Mapping 
						+ c.Null_Due_To_No_Mapping 
						+ c.Null_Due_To_Nonnumeric_Value 
						+ c.Truncated_Due_To_Data_length; 
						
					cmd.ExecuteNonQuery();
				}
			}
		}


		/// <summary>
		/// The base screen cancels first, then the active reader, if there is one, is told to stop.
		/// </summary>
		public override void CancelScreen() {
			base.CancelScreen();

			if (reader!= null) {
				reader.Cancel();
			}
		}

		/// <summary>
		/// Cancels the reader the same way as CancelScreen, but without the base cancel, and always
		/// returns the literal "cancel".
		/// </summary>
		public string CancelThreadProcess() {

			if (reader!= null) {
				reader.Cancel();
			}
			
			return "cancel";

		}

		public void Spin()
		{
			if (!global.BatchMode)
			{
				// Cycles through the four characters, wrapping from index 3 back to 0; it does
				// nothing in batch mode or once the label has been disposed.
				spinnerIndex = (spinnerIndex + 1) % spinnerChars.Length;
				if (!WorkingSpinner.IsDisposed)
				{
					WorkingSpinner.Text = spinnerChars[spinnerIndex];
				}
			}
		}

		public void SpinStop()
		{
			if (!global.BatchMode)
			{
				if (!WorkingSpinner.IsDisposed)
				{
				}
			}
		}


		protected bool GetColumnsFromDatabase(SqlConnection conn)
		{
			try
			{
				// The full outer join returns stage columns with no dataset definition (all ds
				// fields NULL) and dataset columns absent from the file (column_number NULL). SQL
				// Server sorts NULL column numbers first, so columnsFromFile receives the file
				// columns in ascending file order.
				SqlCommand cmdGetColumns = new SqlCommand(
					@"
SELECT	sc.column_number					-- 0
	,	ds.database_column					-- 1
	,   ds.target_type						-- 2
	,	null as delete_me_placeholder		-- 3
	,	ds.is_required						-- 4
	,	ds.target_column					-- 5
	,	ds.expect_leading_0					-- 6
	,	ds.paired_null_check				-- 7
	,	ds.database_table					-- 8
	,	ds.min_val							-- 9
	,	ds.max_val							-- 10
	,	ds.warn_on_decimals					-- 11
	,	ds.source							-- 12
	,	ds.database_num						-- 13
	,	ds.set_nulls_to_zero				-- 14
	,	sc.column_heading					-- 15
	,	ds.min_string_length				-- 16
	,	ds.max_string_length				-- 17
    ,	ds.int_bytes						-- 18
FROM stage_columns sc  
FULL OUTER JOIN dataset_columns ds ON sc.target_column = ds.target_column  
ORDER BY sc.column_number", conn);

				cmdGetColumns.CommandTimeout = global.options.QueryShortTimeout;


				SqlDataReader dr = cmdGetColumns.ExecuteReader();

				ArrayList columnsFromFile = new ArrayList();

				datasetColumns = new Hashtable();

				while (dr.Read()) 
				{
					Column currentColumn = new Column();

					//The full outer join means that for some 'columns' there's no match in the file
					currentColumn.hasMapping = (! dr.IsDBNull(0)) && (! dr.IsDBNull(1));
					// Every file column goes into columnsFromFile even without a dataset
					// definition; such columns have hasMapping false. Columns that exist only in
					// the dataset get -1.
					if (!dr.IsDBNull(0))
					{
						currentColumn.columnNumber = dr.GetInt16(0);

						columnsFromFile.Add(currentColumn);
					}
					else
						currentColumn.columnNumber = -1;

					if (! dr.IsDBNull(1)) //if there's a database column
					{
						currentColumn.databaseColumn = dr.GetString(1);
						currentColumn.databaseTable = dr.GetString(8);
						currentColumn.qiDataType = dr.GetString(2);
						// These values are unboxed straight to short, so the database columns must
						// be smallint; NULL becomes 0.
						currentColumn.minStringLength = (dr["min_string_length"] != System.DBNull.Value) ? (short)dr["min_string_length"] : (short)0;
						currentColumn.maxStringLength = (dr["max_string_length"] != System.DBNull.Value) ? (short)dr["max_string_length"] : (short)0;
						currentColumn.intDataBytes = (dr["int_bytes"] != System.DBNull.Value) ? (short)dr["int_bytes"] : (short)0;
						currentColumn.isRequired = dr.GetString(4).Equals("Y");
						currentColumn.targetColumn = dr.GetString(5);
						currentColumn.isEnumType = currentColumn.qiDataType.Equals("ENUM");
						currentColumn.calculated = dr.GetString(12).ToUpper().Equals("CALCULATED");
						// A NULL database_num becomes 0.
						currentColumn.databaseNumber = (dr.IsDBNull(13)) ? (short)0 : dr.GetInt16(13);
						currentColumn.sourceColumnHeading = dr["column_heading"] == System.DBNull.Value ? "N/A" : (string)dr["column_heading"];
						currentColumn.setNullsToZero = dr.GetString(14).Equals("Y");
						// If two rows share a target_column, the later row replaces the earlier
						// entry in the table.
						datasetColumns[currentColumn.targetColumn] = currentColumn;

						if (currentColumn.qiDataType.Equals("INTEGER"))
						{
							// Only widths of 1, 2 or 4 bytes are expected; any other width is
							// reported, but loading continues.
							if (currentColumn.intDataBytes != 4 && currentColumn.intDataBytes != 2 && currentColumn.intDataBytes != 1)
							{
								global.Logger.ShowError("Error in the database, integer column " + currentColumn.databaseColumn + " length = " + currentColumn.intDataBytes);
							}

							// Without a stored bound, the limits follow the byte width: 4 gives
							// the int range, 1 gives 0 to 255, and anything else (2 or an invalid
							// width) gives -32768 to 32767.
							currentColumn.minAllowedValue = (!dr.IsDBNull(9)) ? 
								dr.GetInt32(9) : 
								(
									currentColumn.intDataBytes == 4 ? int.MinValue : 
									(currentColumn.intDataBytes == 1 ? (int) byte.MinValue : short.MinValue)
								); 

							currentColumn.maxAllowedValue = (!dr.IsDBNull(10)) ? 
								dr.GetInt32(10) : 
								(
									currentColumn.intDataBytes == 4 ? int.MaxValue : 
									(currentColumn.intDataBytes == 1 ? (int) byte.MaxValue : short.MaxValue)
								);

						}

						if (currentColumn.qiDataType.Equals("STRING"))
						{
							// Both string-length problems are shown to the user but do not stop
							// loading.
							if (currentColumn.maxStringLength == 0)
							{
								global.Logger.ShowError("Invalid missing or zero maximum length for " + currentColumn.targetColumn);
							}
							if (currentColumn.maxStringLength < currentColumn.minStringLength)
							{
								global.Logger.ShowError("Invalid min/max length for " + currentColumn.targetColumn + ": " + currentColumn.minStringLength + "/" + currentColumn.maxStringLength);
							}
						}

						// These copy databaseNumber into the role-specific field for procedure
						// day, procedure code, diagnosis code and diagnosis POA columns.
						if (currentColumn.databaseTable.Equals("discharge_procedures") && currentColumn.databaseColumn.Equals("prday"))
							currentColumn.prdayNum = currentColumn.databaseNumber;

						if (currentColumn.databaseTable.Equals("discharge_procedures") && currentColumn.databaseColumn.Equals("code"))
							currentColumn.prNum = currentColumn.databaseNumber;

						if (currentColumn.databaseTable.Equals("discharge_diagnoses") && currentColumn.databaseColumn.Equals("code"))
							currentColumn.dxNum = currentColumn.databaseNumber;

						//poa here
						if (currentColumn.databaseTable.Equals("discharge_diagnoses") && currentColumn.databaseColumn.Equals("poa"))
							currentColumn.dxPOANum = currentColumn.databaseNumber;

						// ENUM columns without stored bounds fall back to 0 and 100, and the gap
						// is logged.
						if (currentColumn.isEnumType)
						{
							if (!dr.IsDBNull(9))
								currentColumn.minAllowedValue = dr.GetInt32(9);
							else 
							{
								global.Logger.Log("Missing min value for column " + currentColumn.targetColumn);
								currentColumn.minAllowedValue = 0;
							}

							if (!dr.IsDBNull(10))
								currentColumn.maxAllowedValue = dr.GetInt32(10);
							else 
							{
								global.Logger.Log("Missing max value for column " + currentColumn.targetColumn);
								currentColumn.maxAllowedValue = 100;
							}
						}

						currentColumn.checkForDecimalPoints = dr.GetString(11).Equals("Y");
						currentColumn.checkIfInt = currentColumn.qiDataType.Equals("INTEGER");
						currentColumn.Failed_To_Find_At_Least_One_Leading_Zero = dr.GetString(6).Equals("Y");

						// Code columns of either the procedure table or the diagnosis table count
						// as ICD codes; Failed_To_MatchICD10 starts false in both branches.
						if (currentColumn.databaseTable.Equals("discharge_procedures") && currentColumn.databaseColumn.Equals("code")
							|| currentColumn.databaseTable.Equals("discharge_diagnoses") && currentColumn.databaseColumn.Equals("code"))
						{
                                currentColumn.isICDCode = true;
                                currentColumn.Failed_To_MatchICD10 = false;

						}
						else 
						{
                            currentColumn.isICDCode = false;
                            currentColumn.Failed_To_MatchICD10 = false;
						}

						// An empty string is treated the same as NULL, so no pairing is recorded.
						if (! dr.IsDBNull(7) && !dr.GetString(7).Equals(""))
							currentColumn.nameOfOtherColumnToCheckOnNotNull = dr.GetString(7);

						// Only ENUM columns get a value-mapping table, created with an initial
						// capacity of 100.
						if (currentColumn.isEnumType)
							currentColumn.mapping = new System.Collections.Hashtable(100);


						currentColumn.Finalize();
					}

				}
				dr.Close();

				// An empty dataset definition or an empty file layout both end the load with an
				// error and a false result.
				if (datasetColumns.Count == 0)
				{
					global.SetError("There were no dataset columns.");
					global.Logger.Log("There were no dataset columns.");
					return false;
				}
				if (columnsFromFile.Count == 0)
				{
					global.SetError("There were no columns in the input file table");
					global.Logger.Log("There were no columns in the input file table");
					return false;
				}

				KeyColumn = datasetColumns.Contains("Key") ? (Column) datasetColumns["Key"] : null;
				HospidColumn = datasetColumns.Contains("Hospital ID") ? (Column) datasetColumns["Hospital ID"] : null;
				AgeColumn = datasetColumns.ContainsKey("Age") ? (Column) datasetColumns["Age"] : null;
				AgeDayColumn = datasetColumns.ContainsKey("Age in Days") ? (Column) datasetColumns["Age in Days"] : null;

				// A columnNumber of 0 or less means the column is defined but absent from the
				// file, so the field is cleared to null.
				if (KeyColumn != null)
				{
					if (KeyColumn.columnNumber > 0)
						global.Logger.Log("KEY column number = " + KeyColumn.columnNumber);
					else
					{
						global.Logger.Log("KEY column not found");
						KeyColumn = null;
					}
				}

				if (HospidColumn != null)
				{
					if (HospidColumn.columnNumber > 0)
						global.Logger.Log("Hospital ID column number = " + HospidColumn.columnNumber);
					else
					{
						global.Logger.Log("Hospital ID column not found");
						HospidColumn = null;
					}
				}

				this.columns = new Column[columnsFromFile.Count];
				for (int i = 0; i < columnsFromFile.Count; i++)
				{
					this.columns[i] = (Column)columnsFromFile[i];
					// Because rows arrive ordered by column number, position i should hold number
					// i + 1. A gap such as 1, 2, 4 puts 4 at index 2, which is reported but not
					// treated as fatal.
					if (i != this.columns[i].columnNumber - 1)
					{
						global.Logger.ShowError("The column numbers don't match: " + i + ", " + this.columns[i].columnNumber + " (" + this.columns[i].targetColumn + ")");
					}
				}

				// A paired null check is enabled only when the named column exists in the dataset
				// and its file position lies between 1 and columns.Length; the zero-based index is
				// stored for row processing.
				foreach (Column column in this.columns)
				{
					if (column.nameOfOtherColumnToCheckOnNotNull != null)
					{
						if (! datasetColumns.ContainsKey(column.nameOfOtherColumnToCheckOnNotNull))
						{
							global.Logger.ShowError("Column '" + column.targetColumn + "' references undefined paired column '" + column.nameOfOtherColumnToCheckOnNotNull);
						}
						else
						{
							Column columnToCheckAgainst = (Column)datasetColumns[column.nameOfOtherColumnToCheckOnNotNull];
						
							if (columnToCheckAgainst.columnNumber < 1 || columnToCheckAgainst.columnNumber > this.columns.Length)
							{
								global.Logger.ShowError("There is no input for column " + columnToCheckAgainst.targetColumn + " that is paired to " + column.targetColumn);
							}
							else
							{
								column.indexOfOtherColumnToCheckOnNotNull = columnToCheckAgainst.columnNumber - 1;
								column.checkForNullWithNonNullPredecessor = true;
							}
						}
					}
				}
				return true;
			}
			catch (SqlException sqle)
			{
				global.SetError(sqle);
				global.Logger.ShowError(sqle);
				return false;
			}
			catch (Exception e)
			{
				global.SetError(e);
				global.Logger.ShowError(e);
				return false;
			}
		}

		public long GetFileSizeInKB()
		{
			return this.fileSizeKb;
		}
		public long GetFileReadSoFarInKB()
		{
			return this.kbReadSoFar;
		}

		public int GetRowRead()
		{
			return this.recordsReadCount;
		}


		/// <summary>
		/// Builds a progress snapshot for the file type: CSV uses byte and KB counters, while Excel
		/// and Access use rows read against the reader's total row count. Whatever the type, the
		/// final percentage is recomputed from KB whenever the file size is known.
		/// </summary>
		virtual public ProcessStatus GetProcessStatus() {

			int rows_read = this.recordsReadCount;
			long kbs_read = 0;
			long file_size = this.fileSizeKb;

			long base_read = 0;
			long base_size = this.fileSizeKb;

			int progress_pct = 0;

			string progress_unit = "KB";

			switch (Mapping.GetFileType(global.options.SelectedInputFilename)) {
				case FileType.CommaSeparatedText:
					// Files under 1,024 bytes are measured in bytes, because their size in KB
					// rounds down to 0.
					base_read = (reader.FileSizeInBytes < 1024) ? ((this.bytesReadSoFar > reader.FileSizeInBytes) ? reader.FileSizeInBytes : this.bytesReadSoFar) : kbs_read;
					base_size = (reader.FileSizeInBytes < 1024) ? reader.FileSizeInBytes : file_size;

					if (base_size > 0) {
						progress_pct = (int) ((Convert.ToDecimal(base_read) / Convert.ToDecimal(base_size)) * 100);
					}

					// kbs_read takes the KB count that SetFileProgressKb stored.
					kbs_read = kbReadSoFar; 

					break;
				case FileType.Excel:
					base_read = rows_read;
					base_size = reader.GetTotalRowCount();

					if (base_size > 0) {
						progress_pct = (int) ((Convert.ToDecimal(base_read) / Convert.ToDecimal(base_size)) * 100);
					}

					// For row-based files the KB read is estimated from the row ratio: 500 of
					// 2,000 rows gives 25%, and 25% of an 800 KB file is 200 KB.
					kbs_read = (int) (file_size * (progress_pct / 100.0)); 
					
					break;
				case FileType.MSAccess:
					base_read = rows_read;
					base_size = reader.GetTotalRowCount();

					if (base_size > 0) {
						progress_pct = (int) ((Convert.ToDecimal(base_read) / Convert.ToDecimal(base_size)) * 100);
					}


					kbs_read = (int) (file_size * (progress_pct / 100.0)); 

					break;
			}

			// since we only show 2 progress bars - at least make sure the file is read loaded
			if (file_size > 0) 
			{
				// This overrides the type-specific percentage; for example, 200 of 800 KB gives
				// 25.
				progress_pct = (int) ((Convert.ToDecimal(kbs_read) / Convert.ToDecimal(file_size)) * 100);
			}

			// kbs_read is passed as progressSize and the file size as progressBase.
			return new ProcessStatus(Status1.Text, GetFileSizeInKB(), rows_read, kbs_read, file_size, progress_pct, progress_unit);
		}

		/// <summary>
		/// Snapshot returned by GetProcessStatus; every value is fixed at construction except
		/// progress_pct, which has a public setter.
		/// </summary>
		public class ProcessStatus 
		{
			public string Status { get; }
			public long FileSizeInKB { get; }
			public int records_read { get; }

			public long progress_size { get; }
			public long progress_base { get; }

			private int _progress_pct;
			public int progress_pct 
			{
				get
				{
					return this._progress_pct;
				}
				set
				{
					// make sure that the value is 0-100 - never any larger.
					if (value < 0) {
						value = 0;
					} else if (value > 100) {
						value = 100;
					}

					this._progress_pct = value;
				}
			}

			public string progress_unit { get; }

			public ProcessStatus(string status, long fileSizeInKb, int recordsRead, long progressSize, long progressBase, int progressPct, string progressUnit) {
				this.Status = status;
				this.FileSizeInKB = fileSizeInKb;
				this.records_read = recordsRead;
				this.progress_size = progressSize;
				this.progress_base = progressBase;
				this.progress_pct = progressPct;
				this.progress_unit = progressUnit;
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Designer components are released only on an explicit dispose, and never from the
			// finalizer path.
			if(disposing && components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FileReaderScreen));
			this.FileSizeDisplayLabel = new System.Windows.Forms.Label();
			this.RecordsReadLabel = new System.Windows.Forms.Label();
			this.FileSizeDisplay = new System.Windows.Forms.Label();
			this.ProgressLabel = new System.Windows.Forms.Label();
			this.RecordsRead = new System.Windows.Forms.Label();
			this.Status1 = new System.Windows.Forms.Label();
			this.PrettySidePicture = new System.Windows.Forms.PictureBox();
			this.TitleLabel = new System.Windows.Forms.Label();
			this.WhatIsThisScreenFor = new System.Windows.Forms.Label();
			this.ProgressBox = new System.Windows.Forms.GroupBox();
			this.FilenameDisplay = new System.Windows.Forms.Label();
			this.FilenameLabel = new System.Windows.Forms.Label();
			this.Status2 = new System.Windows.Forms.Label();
			this.WarningsBox = new System.Windows.Forms.GroupBox();
			this.WorkingSpinner = new System.Windows.Forms.Label();
			this.WorkArea.SuspendLayout();
			this.ProgressBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// ProgressPanel
			// 
			this.ProgressPanel.Name = "ProgressPanel";
			this.ProgressPanel.Size = new System.Drawing.Size(144, 472);
			// 
			// WorkArea
			// 
			this.WorkArea.Anchor = System.Windows.Forms.AnchorStyles.Top
				| System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Left;
			this.WorkArea.Controls.Add(this.WorkingSpinner);
			this.WorkArea.Controls.Add(this.WarningsBox);
			this.WorkArea.Controls.Add(this.ProgressBox);
			this.WorkArea.Controls.Add(this.WhatIsThisScreenFor);
			this.WorkArea.Controls.Add(this.TitleLabel);
			this.WorkArea.DockPadding.All = 46;
			this.WorkArea.Name = "WorkArea";
			this.WorkArea.Size = new System.Drawing.Size(408, 472);
			// 
			// Buttons
			// 
			this.Buttons.Location = new System.Drawing.Point(0, 520);
			this.Buttons.Name = "Buttons";
			this.Buttons.Size = new System.Drawing.Size(762, 32);
			// 
			// Banner
			// 
			this.Banner.Name = "Banner";
			this.Banner.Size = new System.Drawing.Size(976, 46);
			// 
			// FileSizeDisplayLabel
			// 
			this.FileSizeDisplayLabel.AutoSize = true;
			this.FileSizeDisplayLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FileSizeDisplayLabel.ForeColor = System.Drawing.Color.Black;
			this.FileSizeDisplayLabel.Location = new System.Drawing.Point(16, 24);
			this.FileSizeDisplayLabel.Name = "FileSizeDisplayLabel";
			this.FileSizeDisplayLabel.Size = new System.Drawing.Size(58, 17);
			this.FileSizeDisplayLabel.TabIndex = 0;
			this.FileSizeDisplayLabel.Text = "File Size:";
			// 
			// RecordsReadLabel
			// 
			this.RecordsReadLabel.AutoSize = true;
			this.RecordsReadLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.RecordsReadLabel.ForeColor = System.Drawing.Color.Black;
			this.RecordsReadLabel.Location = new System.Drawing.Point(16, 56);
			this.RecordsReadLabel.Name = "RecordsReadLabel";
			this.RecordsReadLabel.Size = new System.Drawing.Size(90, 17);
			this.RecordsReadLabel.TabIndex = 1;
			this.RecordsReadLabel.Text = "Records Read:";
			// 
			// FileSizeDisplay
			// 
			this.FileSizeDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FileSizeDisplay.ForeColor = System.Drawing.Color.Black;
			this.FileSizeDisplay.Location = new System.Drawing.Point(160, 24);
			this.FileSizeDisplay.Name = "FileSizeDisplay";
			this.FileSizeDisplay.Size = new System.Drawing.Size(88, 23);
			this.FileSizeDisplay.TabIndex = 4;
			this.FileSizeDisplay.Text = "0";
			// 
			// ProgressLabel
			// 
			this.ProgressLabel.AutoSize = true;
			this.ProgressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ProgressLabel.ForeColor = System.Drawing.Color.Black;
			this.ProgressLabel.Location = new System.Drawing.Point(16, 88);
			this.ProgressLabel.Name = "ProgressLabel";
			this.ProgressLabel.Size = new System.Drawing.Size(91, 17);
			this.ProgressLabel.TabIndex = 5;
			this.ProgressLabel.Text = "Current Status:";
			// 
			// RecordsRead
			// 
			this.RecordsRead.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.RecordsRead.ForeColor = System.Drawing.Color.Black;
			this.RecordsRead.Location = new System.Drawing.Point(160, 56);
			this.RecordsRead.Name = "RecordsRead";
			this.RecordsRead.Size = new System.Drawing.Size(88, 23);
			this.RecordsRead.TabIndex = 11;
			this.RecordsRead.Text = "0";
			// 
			// Status1
			// 
			this.Status1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Status1.ForeColor = System.Drawing.Color.Black;
			this.Status1.Location = new System.Drawing.Point(168, 88);
			this.Status1.Name = "Status1";
			this.Status1.Size = new System.Drawing.Size(160, 16);
			this.Status1.TabIndex = 12;
			this.Status1.Text = "-";
			this.Status1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// PrettySidePicture
			// 
			this.PrettySidePicture.Anchor = System.Windows.Forms.AnchorStyles.Top
				| System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Right;
			this.PrettySidePicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.PrettySidePicture.Image = ((System.Drawing.Image)(resources.GetObject("PrettySidePicture.Image")));
			this.PrettySidePicture.Location = new System.Drawing.Point(544, 48);
			this.PrettySidePicture.Name = "PrettySidePicture";
			this.PrettySidePicture.Size = new System.Drawing.Size(224, 472);
			this.PrettySidePicture.TabIndex = 8;
			this.PrettySidePicture.TabStop = false;
			// 
			// TitleLabel
			// 
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.TitleLabel.ForeColor = System.Drawing.Color.Black;
			this.TitleLabel.Location = new System.Drawing.Point(16, 16);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new System.Drawing.Size(288, 32);
			this.TitleLabel.TabIndex = 13;
			this.TitleLabel.Text = "Data Load Step Name";
			// 
			// WhatIsThisScreenFor
			// 
			this.WhatIsThisScreenFor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.WhatIsThisScreenFor.Location = new System.Drawing.Point(16, 56);
			this.WhatIsThisScreenFor.Name = "WhatIsThisScreenFor";
			this.WhatIsThisScreenFor.Size = new System.Drawing.Size(352, 48);
			this.WhatIsThisScreenFor.TabIndex = 14;
			this.WhatIsThisScreenFor.Text = "Fill Me In";
			// 
			// ProgressBox
			// 
			this.ProgressBox.Controls.Add(this.FilenameDisplay);
			this.ProgressBox.Controls.Add(this.FilenameLabel);
			this.ProgressBox.Controls.Add(this.Status2);
			this.ProgressBox.Controls.Add(this.FileSizeDisplayLabel);
			this.ProgressBox.Controls.Add(this.FileSizeDisplay);
			this.ProgressBox.Controls.Add(this.RecordsReadLabel);
			this.ProgressBox.Controls.Add(this.RecordsRead);
			this.ProgressBox.Controls.Add(this.ProgressLabel);
			this.ProgressBox.Controls.Add(this.Status1);
			this.ProgressBox.ForeColor = System.Drawing.Color.Blue;
			this.ProgressBox.Location = new System.Drawing.Point(24, 104);
			this.ProgressBox.Name = "ProgressBox";
			this.ProgressBox.Size = new System.Drawing.Size(344, 184);
			this.ProgressBox.TabIndex = 15;
			this.ProgressBox.TabStop = false;
			this.ProgressBox.Text = "Progress";
			// 
			// FilenameDisplay
			// 
			this.FilenameDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FilenameDisplay.ForeColor = System.Drawing.Color.Black;
			this.FilenameDisplay.Location = new System.Drawing.Point(96, 160);
			this.FilenameDisplay.Name = "FilenameDisplay";
			this.FilenameDisplay.Size = new System.Drawing.Size(224, 16);
			this.FilenameDisplay.TabIndex = 15;
			this.FilenameDisplay.Text = "-";
			this.FilenameDisplay.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// FilenameLabel
			// 
			this.FilenameLabel.AutoSize = true;
			this.FilenameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FilenameLabel.ForeColor = System.Drawing.Color.Black;
			this.FilenameLabel.Location = new System.Drawing.Point(16, 160);
			this.FilenameLabel.Name = "FilenameLabel";
			this.FilenameLabel.Size = new System.Drawing.Size(61, 17);
			this.FilenameLabel.TabIndex = 14;
			this.FilenameLabel.Text = "Filename:";
			// 
			// Status2
			// 
			this.Status2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Status2.ForeColor = System.Drawing.Color.Black;
			this.Status2.Location = new System.Drawing.Point(16, 112);
			this.Status2.Name = "Status2";
			this.Status2.Size = new System.Drawing.Size(312, 40);
			this.Status2.TabIndex = 13;
			this.Status2.Text = "-";
			this.Status2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// WarningsBox
			// 
			this.WarningsBox.ForeColor = System.Drawing.Color.Blue;
			this.WarningsBox.Location = new System.Drawing.Point(24, 296);
			this.WarningsBox.Name = "WarningsBox";
			this.WarningsBox.Size = new System.Drawing.Size(344, 160);
			this.WarningsBox.TabIndex = 16;
			this.WarningsBox.TabStop = false;
			this.WarningsBox.Text = "Stats and Warnings";
			// 
			// WorkingSpinner
			// 
			this.WorkingSpinner.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.WorkingSpinner.ForeColor = System.Drawing.Color.Black;
			this.WorkingSpinner.Location = new System.Drawing.Point(360, 32);
			this.WorkingSpinner.Name = "WorkingSpinner";
			this.WorkingSpinner.Size = new System.Drawing.Size(21, 32);
			this.WorkingSpinner.TabIndex = 17;
			this.WorkingSpinner.Text = "/";
			// 
			// FileReaderScreen
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(762, 552);
			this.Controls.Add(this.PrettySidePicture);
			this.Name = "FileReaderScreen";
			this.Text = "Loading Discharge Data";
			this.Controls.SetChildIndex(this.PrettySidePicture, 0);
			this.Controls.SetChildIndex(this.WorkArea, 0);
			this.Controls.SetChildIndex(this.Buttons, 0);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.Controls.SetChildIndex(this.ProgressPanel, 0);
			this.WorkArea.ResumeLayout(false);
			this.ProgressBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion


	}//end of class


}
