/*
 * Checks that an import file can be read, gathers per-row column-count statistics and prepares
 * staging tables for column matching. ProcessFile drives the pass: PrepareToReadFile builds a
 * prepared INSERT into stage, then the reader calls ProcessRow for each row. ProcessRow tallies
 * column counts and stages early rows. Afterwards ProcessFile picks a column count and
 * SaveColumnHeadersToDatabase writes that many stage_columns rows. Matching then runs either from
 * the current mapping or through AutomatchColumnsInDatabase. All SQL runs on the inherited conn,
 * which ProcessFile closes and clears when it finishes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using QUALANIX.FileImportProcess.FileFormats;

namespace QUALANIX.FileImportProcess
{
	/// <summary>
	/// Test the file for correctness and get it ready to import.
	/// After the file passes inspection, call DisplayValues from WMatch screen to see it
	/// and match columns.
	/// </summary>
	public class WVerifyFile : FileReaderScreen
	{
        private Button ShowVarCountBtn;
		private Label CountMostFreq;
		private Label CountMinMax;
		private Label CountFirstRow;
		private Label MostFreqLabel;
		private Label MaxLabel;
		private Label FirstRowLabel;
		private Label ColumnsLabel;

		public string FirstRow { get ; private set; }
		public string MinMax { get ; private set; }
		public string MostFrequent { get; private set; }
		public string VarCountMessage { 
			get {
				return VarCountsString();
			}
		}

		/// <summary>
		/// Starts at the highest possible count, so the first row processed always lowers it to a
		/// real value.
		/// </summary>
		int minCols = global.MAXCOLS;
	    private SqlParameter rownumParm;
        private SqlCommand insertIntoStageCmd;
        private SqlParameter[] insertIntoStageParms;
	    private bool StageData = false;

        // true when global.UseOptionsFileAndSkipScreens is true and we should not read file for this screen:
	    private bool SkipRead = false;
       private int maxCols;
        /// <summary>
        /// Caps the "too many columns" messages at 20, so a wide file doesn't flood the log.
        /// </summary>
        private int numTimesToShowTooManyErrMsg = 20;
        private bool HasSpecChr;

        public WVerifyFile()
		{
			InitializeComponent();
			// A nonzero debug limit replaces the configured row limit.
			maxRowsToRead = global.options.MaxRowsInReadabilityCheck;
            if (debug.MaxLinesToRead != 0)
            {
                maxRowsToRead = debug.MaxLinesToRead;
            }
            SkipRead = global.UseOptionsFileAndSkipScreens;

			helpPage = Help.Check_File_Readability;
			this.Text = "Check File Readability";
			TitleLabel.Text = "Checking File Readability";
			WhatIsThisScreenFor.Text = "Reading through the input file to make sure that every row can be read and that every row has the same number of columns.";
		}


		/// <summary>
		/// File has already been opened by charge of importing (or something else).
		/// Loop through the rows and make sure that every row can be read.
		/// Also, calculate how many columns there are and show the values
		/// </summary>
		/// <param name="reader"></param>
		protected override bool ProcessFile (CFileReader reader)
		{
			try {
				int largestRowIndex = 0, rowWithAnyCols = 0;

                if (SkipRead)
                {
                    global.Logger.Log("Skipping read of file in VerifyFile()");
                }
                else
			    {
			        PrepareToReadFile();

                    global.Logger.Log("Looping through the file.");
                    reader.LoopThroughFile();
                    // Returns before the tally scan, so an unreadable file never reaches the
                    // database steps below.
                    if (global.HasErrors) return false; // The warning about  ----column count--- is really an error



                    // Finds the column count shared by the most rows, and separately the widest
                    // count any row has. For example, if 100 rows have 5 columns, 100 have 6 and 2
                    // have 9, then largestRowIndex is 6 (ties go to the higher count) and
                    // rowWithAnyCols is 9.
                    for (int i = 1; i < rowsWithColCount.Length; i++)
                    {
                        // we use >= so that if there's a tie, we pick the last with the column count since that typically has no headings.
                        if (rowsWithColCount[i] >= rowsWithColCount[largestRowIndex]) largestRowIndex = i;
                        if (rowsWithColCount[i] > 0) rowWithAnyCols = i;
                    }
			    }

			    // Show message after verify file so that log is in a decent order
				if (someRowsWereTruncated) {
					string msg = "Some rows had more than " + global.MAXCOLS+
						" columns.\nOnly the first "+global.MAXCOLS+" can be read. (see log)";
						global.AddWarning(msg);
						ShowWarning(msg);
					}

					Mapping curMapping = global.CurrentMapping;
					string[] colHeadings = new string[0];
                    if (curMapping.firstRowIsColumnHeadings) 
						{ colHeadings = reader.ReadColumnNamesFromFile(); }

                var numColsFromMapping = 0;
                if (curMapping.IsValid) numColsFromMapping = curMapping.NumCols();
                // For positional mappings that expect more columns than the common count, the
                // wider of the mapping's count and the widest row wins. With a mapping of 8, a
                // common count of 6 and a widest row of 10, the result is 10.
                if (curMapping.MappingType == MappingType.ByPosition && numColsFromMapping > largestRowIndex)
						largestRowIndex = numColsFromMapping > rowWithAnyCols ? numColsFromMapping : rowWithAnyCols;

				// A by-name mapping needs a column for every heading, so the heading count raises
				// the total when it is larger.
				if (curMapping.MappingType == MappingType.ByName 
					&& largestRowIndex < colHeadings.Length) 
					largestRowIndex = colHeadings.Length;

				SaveColumnHeadersToDatabase(colHeadings, largestRowIndex);

                // this won't do anything until columns have been saved to the DB
                if (global.CurrentMapping.IsValid) global.CurrentMapping.MatchColumnMappingWithColumnsInDatabase(conn);
                else AutomatchColumnsInDatabase(conn);

                // Clears stage_values on every successful pass, including the skip-read path,
                // before any merge.
                SqlCommand cmd = new SqlCommand("DELETE stage_values", conn);
                cmd.ExecuteNonQuery();

                if (SkipRead)
                {
                    // In skip-read mode the screen closes itself with Yes after merging the
                    // mapping's values, so the user never interacts with it.
                    curMapping.MergeValuesMapInWithDatabase(conn);
                    this.DialogResult = DialogResult.Yes;
                    Close();
                }

				return true;
				} catch (Exception ex) {
				// Builds an HTML message for the global error state, while the logger shows a
				// plain-text version; CancelPressed stops the import.
				string msg = string.Format(@"
<p>
  An unexpected error occurred while processing the input file. The import process has been aborted. 
  Review the session log for more information.
</p>
<p>
  Additional information: 
  <blockquote>
    {0}
  </blockquote>
</p>"
					, ex.Message
					);

				global.Logger.ShowError("An unexpected error occurred while processing the input file. The import process has been aborted. Review the session log for more information.");
				global.Logger.LogExceptionDetail(ex);
				global.SetError(msg);
				CancelPressed = true;
                return false;
			} finally {
                // Runs on success and on failure, so the connection never stays open past this
                // pass.
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
			    conn = null;
			}
		}
        /// <summary>
        /// Fills stage_columns.target_column by comparing headings case-insensitively and ignoring
        /// surrounding spaces. SQL errors are shown, not thrown.
        /// </summary>
        protected void AutomatchColumnsInDatabase(SqlConnection conn)
        {
            try
            {
                 // First, try to match on source = FILE
                SqlCommand cmd = new SqlCommand( @"UPDATE STAGE_COLUMNS 
 set target_column = ds.target_column
 FROM stage_columns sc
 JOIN dataset_columns ds ON rtrim(ltrim(upper(sc.column_heading))) = rtrim(ltrim(upper(ds.target_column)))
 WHERE ds.source = 'FILE' ", conn);
                int numrows = cmd.ExecuteNonQuery();

                 // If any rows were not automatched with source=FILE, try matching with AUTOMATCH table:
                cmd = new SqlCommand(@"UPDATE STAGE_COLUMNS 
 set target_column = auto.target_column
 FROM stage_columns sc 
 JOIN automatch_columns auto ON rtrim(ltrim(upper(sc.column_heading))) = rtrim(ltrim(upper(auto.column_heading))) 
 JOIN dataset_columns ds ON ds.target_column = auto.target_column 
 WHERE ds.source = 'FILE' ", conn);
                cmd.ExecuteNonQuery();


                // if there are double-matches, keep the ones that come first in column order.
                cmd = new SqlCommand(@"UPDATE stage_columns SET stage_columns.target_column = NULL 
 FROM stage_columns 
 JOIN stage_columns sc2 ON stage_columns.target_column = sc2.target_column 
 AND sc2.column_number < stage_columns.column_number ", conn);
                int numDuplicates = cmd.ExecuteNonQuery();
                if (numDuplicates > 0)
                {
                    global.Logger.ShowError("Error: Found " + numDuplicates + " duplicate column " + (numDuplicates > 1 ? "names" : "name"));
                }

            }
            catch (SqlException exc)
            {
                global.Logger.ShowError("Automatch columns", exc);
            }
        }
        public override void PrepareToReadFile()
        {
            try
            {
                SqlCommand cmd = new SqlCommand("DELETE stage", conn);
                cmd.ExecuteNonQuery();

                Status1.Text = "Reading File";
                string cmdtext = "INSERT INTO stage (";
                for (int i = 1; i <= global.MAXCOLS; i++)
                {
                    cmdtext += "col" + i + ", ";
                }
                cmdtext += "row_number ) VALUES (";
                for (int i = 1; i <= global.MAXCOLS; i++)
                {
                    cmdtext += "@v" + i + ", ";
                }
                cmdtext += "@row_number )";

                insertIntoStageCmd = new SqlCommand(cmdtext, conn);
                insertIntoStageCmd.Prepare();

                insertIntoStageParms = new SqlParameter[global.MAXCOLS];
                for (int i = 0; i < global.MAXCOLS; i++)
                {
                    // Staged values are typed as varchar(50).
                    insertIntoStageParms[i] = new SqlParameter("@v" + (i + 1), SqlDbType.VarChar, 50);
                    insertIntoStageCmd.Parameters.Add(insertIntoStageParms[i]);
                }
                rownumParm = new SqlParameter("@row_number", SqlDbType.Int, 4);
                insertIntoStageCmd.Parameters.Add(rownumParm); 
                StageData = true;
            }
            catch (SqlException exc)
            {
                global.Logger.ShowError(exc);
            }
        }

		/// <summary>
		/// Clear the exisiting column mapping and the "rows with x columns" count and then write the new mapping and new counts
		/// to the database for use by the match screen and others.
		/// </summary>
		public void SaveColumnHeadersToDatabase(string[] headers, int numCols)
		{
			try {
				// Resets every dataset column to file-sourced before the exceptions below are
				// marked CALCULATED, so earlier runs leave nothing behind.
				SqlCommand cmd = new SqlCommand("UPDATE dataset_columns SET source = 'FILE'", conn);
				cmd.ExecuteNonQuery();

                // Some reports from HQMF build don't have lookup tables and the user won't be able to choose the values
                // so dosn't currently have anything to lookup in file.  So just 'calc' it.
                cmd = new SqlCommand("UPDATE dataset_columns SET source = 'CALCULATED' WHERE target_column in ('MS DRG', 'ICD VER')", conn);
                cmd.ExecuteNonQuery();


                cmd = new SqlCommand("DELETE stage_columns", conn);
				cmd.ExecuteNonQuery();

                // Writes exactly numCols rows numbered from 1. Missing or blank headings become
                // NULL. For example, headers {"ID", " ", "Date"} with numCols 4 give (1,ID),
                // (2,NULL), (3,Date), (4,NULL).
                cmd = new SqlCommand(@"INSERT INTO stage_columns (column_number, column_heading) 
 VALUES (@column_number, @column_heading)", conn);
				SqlParameter colnumParm = new SqlParameter("@column_number", SqlDbType.SmallInt);
				SqlParameter colheadParm = new SqlParameter("@column_heading", SqlDbType.VarChar, 100);

				cmd.Parameters.Add(colnumParm);
				cmd.Parameters.Add(colheadParm);
                if (headers != null && headers.Length < numCols)
                {
                    global.Logger.Log("You only have " + headers.Length + " column headers but there are " + numCols + " columns.  Creating additional columns");
                }

				for (int i=0; i<numCols; i++) {
					if (headers != null && i < headers.Length && headers[i] != null && !(headers[i].Trim().Equals(""))) {
						colheadParm.Value = headers[i].Trim();
					} else {
						colheadParm.Value = System.DBNull.Value;
					}
					colnumParm.Value = i+1;
					cmd.ExecuteNonQuery();
				}
                // Headings past numCols are only logged, with their zero-based index, and are
                // never stored.
                for (int i = numCols; headers != null && i < headers.Length;i++)
                {
                    global.Logger.Log("Not using column #" + i + "(" + headers[i] + ") because it appears that there should be only " + numCols + " columns.");
                }
			}
			catch (SqlException exc) {
				global.Logger.ShowError(exc);
			}
            catch (IOException ioe)
            {
                global.Logger.ShowError("Error Reading file" + ioe);

            }
            
		}

        /// <summary>
        /// count the number of columns in the row and track more statistics about the number of columns per row
        /// </summary>
        /// <param name="row_number"></param>
        /// <param name="vals"></param>
        /// <param name="numvals"></param>
        public override void ProcessRow(int row_number, string[] vals, int numvals)
        {
            // Row counts wider than MAXCOLS are clamped to MAXCOLS before indexing.
            // rowsWithColCount and firstRowWithColCount must therefore hold MAXCOLS + 1 entries.
            rowsRead++;
            if (row_number == 1)
            {
                FirstRow = numvals.ToString();
                CountFirstRow.Text = numvals.ToString();
            }
            if (numvals > global.MAXCOLS)
            {
                if (numTimesToShowTooManyErrMsg > 0)
                {
                    global.Logger.ShowError("Too many columns (" + numvals + ") in row " + row_number
                        + ". Ignoring those beyond " + global.MAXCOLS + ".");
                    // Set only while messages are still being shown, which always includes the
                    // first truncated row.
                    someRowsWereTruncated = true;
                    if (numTimesToShowTooManyErrMsg == 1)
                    {
                        global.Logger.ShowError("This message will not be printed again.");
                    }
                    numTimesToShowTooManyErrMsg--;
                }
                numvals = global.MAXCOLS ;
            }
            rowsWithColCount[numvals]++;
            // Zero means "not yet seen", so this records the first row number with each count.
            if (firstRowWithColCount[numvals] == 0) firstRowWithColCount[numvals] = row_number;
            if (numvals > maxCols) maxCols = numvals;
            if (numvals < minCols) minCols = numvals;

            if (StageData)
            {
                // Staging stops at the first row whose number reaches the limit. That row itself
                // is not staged, and the command is disposed so no later row uses it.
                if (row_number >= global.numRowsToStageBeforeColumnMatcher)
                {
                    if (insertIntoStageCmd != null) insertIntoStageCmd.Dispose();
                    insertIntoStageCmd = null;
                    insertIntoStageParms = null;
                    StageData = false;
                }
                else
                {
                    // Every parameter is set on every row. Columns past numvals become DBNull, so
                    // values from a wider previous row don't carry over.
                    for (int i = 0; i < global.MAXCOLS; i++)
                    {
                        string val = (i < numvals ? vals[i] : null);
                        if (val != null)
                        {
                            insertIntoStageParms[i].Value = val;
                        }
                        else
                        {
                            insertIntoStageParms[i].Value = System.DBNull.Value;
                        }
                    }
                    rownumParm.Value = row_number;
                    insertIntoStageCmd.ExecuteNonQuery();
                }
            }
        }

		public override void FinishWithFile () {
			base.CompleteScreen();
			global.Logger.Log (VarCountsString());
			Status1.Text = "Finished";
		}
		/// <summary>
		/// The percentage is the share of rowCount. For example, if 151 of 200 rows have 6 columns,
		/// the display is "6   (75.5%)".
		/// </summary>
		public override void UpdateStatsDisplay (long rowCount) {
			// Column statistics only apply to comma-separated text files. For other types, dashes
			// are shown and the distribution button is disabled.
			if (global.CurrentMapping.FileType != FileType.CommaSeparatedText) {
				MinMax = "-";
				MostFrequent = "-";
				ShowVarCountBtn.Enabled = false;
			} else if (minCols == maxCols) {
				MinMax = "-";
				MostFrequent = minCols.ToString();
			} else {
				int max = 0;
				for (int i = minCols; i<=maxCols; ++i)
					if (rowsWithColCount[i] > rowsWithColCount[max]) max = i;
				MinMax = minCols == maxCols ? "-" : minCols + " / " + maxCols;
				MostFrequent = max + String.Format("   ({0:###.#%})", rowsWithColCount[max]/(double)rowCount);
			}
			CountMinMax.Text = MinMax;
			CountMostFreq.Text = MostFrequent;
		}
		/// <summary>
		/// Lists only the column counts that occurred, each with its row total and first row
		/// number. FinishWithFile logs it and the button shows it.
		/// </summary>
		private string VarCountsString () {
			string ret = "Row Counts for each # of Columns\n\n";
			ret += "\tColumns\tRows\tFirst Row\n";
			for (int i = 0; i<rowsWithColCount.Length; i++) {

				if (rowsWithColCount[i] > 0) ret += "\t" + i + "\t" + rowsWithColCount[i] + "\t" + firstRowWithColCount[i] + "\n";
			}
			return ret;
		}

		private void ShowVarCountBtn_Click(object sender, EventArgs e)
		{
            MessageBox.Show(VarCountsString());

		}

		private void InitializeComponent()
		{
			this.ShowVarCountBtn = new System.Windows.Forms.Button();
			this.CountMostFreq = new System.Windows.Forms.Label();
			this.CountMinMax = new System.Windows.Forms.Label();
			this.CountFirstRow = new System.Windows.Forms.Label();
			this.MostFreqLabel = new System.Windows.Forms.Label();
			this.MaxLabel = new System.Windows.Forms.Label();
			this.FirstRowLabel = new System.Windows.Forms.Label();
			this.ColumnsLabel = new System.Windows.Forms.Label();
			this.ShowVarCountBtn.Click += new System.EventHandler(this.ShowVarCountBtn_Click);
            this.ShowVarCountBtn.ForeColor = Color.Black;
			this.ShowVarCountBtn.Location = new System.Drawing.Point(120, 128);
			this.ShowVarCountBtn.Name = "ShowVarCountBtn";
			this.ShowVarCountBtn.Size = new System.Drawing.Size(120, 23);
			this.ShowVarCountBtn.TabIndex = 15;
			this.ShowVarCountBtn.Text = "Show Distribution";

			this.CountMostFreq.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CountMostFreq.ForeColor = Color.Black;
			this.CountMostFreq.Location = new System.Drawing.Point(208, 96);
			this.CountMostFreq.Name = "CountMostFreq";
			this.CountMostFreq.TabIndex = 14;
			this.CountMinMax.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CountMinMax.ForeColor = Color.Black;
			this.CountMinMax.Location = new System.Drawing.Point(208, 72);
			this.CountMinMax.Name = "CountMinMax";
			this.CountMinMax.TabIndex = 13;
			this.CountFirstRow.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CountFirstRow.ForeColor = Color.Black;
			this.CountFirstRow.Location = new System.Drawing.Point(208, 48);
			this.CountFirstRow.Name = "CountFirstRow";
			this.CountFirstRow.TabIndex = 12;
			this.MostFreqLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MostFreqLabel.ForeColor = Color.Black;
			this.MostFreqLabel.Location = new System.Drawing.Point(64, 96);
			this.MostFreqLabel.Name = "MostFreqLabel";
			this.MostFreqLabel.TabIndex = 11;
			this.MostFreqLabel.Text = "Most Frequent:";
			this.MaxLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxLabel.ForeColor = Color.Black;
			this.MaxLabel.Location = new System.Drawing.Point(64, 72);
			this.MaxLabel.Name = "MaxLabel";
			this.MaxLabel.TabIndex = 10;
			this.MaxLabel.Text = "Min / Max";
			this.FirstRowLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FirstRowLabel.ForeColor = Color.Black;
			this.FirstRowLabel.Location = new System.Drawing.Point(64, 48);
			this.FirstRowLabel.Name = "FirstRowLabel";
			this.FirstRowLabel.TabIndex = 9;
			this.FirstRowLabel.Text = "FirstRow";
			this.ColumnsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ColumnsLabel.ForeColor = Color.Black;
			this.ColumnsLabel.Location = new System.Drawing.Point(24, 24);
			this.ColumnsLabel.Name = "ColumnsLabel";
			this.ColumnsLabel.Size = new System.Drawing.Size(136, 23);
			this.ColumnsLabel.TabIndex = 8;
			this.ColumnsLabel.Text = "Variables Per Record";
			this.WarningsBox.Controls.Add(this.ShowVarCountBtn);
			this.WarningsBox.Controls.Add(this.CountMostFreq);
			this.WarningsBox.Controls.Add(this.CountMinMax);
			this.WarningsBox.Controls.Add(this.CountFirstRow);
			this.WarningsBox.Controls.Add(this.MostFreqLabel);
			this.WarningsBox.Controls.Add(this.MaxLabel);
			this.WarningsBox.Controls.Add(this.FirstRowLabel);
			this.WarningsBox.Controls.Add(this.ColumnsLabel);
		}
	}
}
