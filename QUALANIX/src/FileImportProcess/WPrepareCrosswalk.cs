/*
 * Runs one full pass over an input file to count errors and warnings per mapped column and to
 * collect the distinct values of enumerated columns, then stores those results in the database.
 * ProcessFile sets the order: it resets the result state, reads the column names, calls
 * PrepareToReadFile to load column metadata and key column positions, and then has the reader loop
 * through the file. ProcessRow handles one row at a time. It updates counters on each Column
 * object and on this screen's running totals, and it passes individual row messages to
 * LogDataError until the shared log budget runs out. FinishWithFile then writes per-column error
 * summaries through WriteStats, writes value counts through WriteEnumHistograms, and closes the
 * connection. GetStatus reports progress, or the stored error text, to a caller that polls the
 * process.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

using QUALANIX.Models;
using QUALANIX.FileImportProcess.FileFormats;
using QUALANIX.WebInterface.ExtensionMethods;




namespace QUALANIX.FileImportProcess
{    
    /// <summary>
    /// The counters below grow across every row this instance processes, and they feed both the
    /// on-screen totals and the summary rows written to the database.
    /// </summary>
    public class WPrepareCrosswalk : FileReaderScreen
    {
	    /// <summary>
	    /// Incremented when a required column is empty or is not an integer; UpdateStatsDisplay
	    /// shows it as Severe Errors.
	    /// </summary>
	    private long totalFatalErrors;
	    /// <summary>
	    /// Counts non-integer values and unexpected decimal points only; range, length, quote and
	    /// ICD failures go to per-column counters and not to this total.
	    /// </summary>
	    private long totalDataErrors;
	    /// <summary>
	    /// Counts null-warning hits and values whose predecessor column is null.
	    /// </summary>
	    private long totalWarnings;
	    /// <summary>
	    /// Number of distinct enum values added across all columns; a value dropped because its
	    /// column is full is not counted.
	    /// </summary>
	    private int totalEnumValues;
	    /// <summary>
	    /// Remaining number of row messages LogDataError may print across all columns, seeded from
	    /// global.options.MaxTotalErrorsToLog.
	    /// </summary>
	    private long totalErrorsToLog;
	    /// <summary>
	    /// Key column value of the row being processed, appended to logged messages; null when no
	    /// key column is set.
	    /// </summary>
	    private string currentKey;
        /// <summary>
        /// Latches true once any row's year and quarter fall before 2015 quarter 4; WriteStats
        /// writes the file-level date message only when it is true.
        /// </summary>
        private Boolean HasOutOfRange;
        /// <summary>
        /// Number of rows that set HasOutOfRange, written as num_rows of the date message.
        /// </summary>
        private int HasOutOfRangeCount; 
        /// <summary>
        /// Caption labels and value labels are built in InitializeComponent; the four Show labels
        /// receive the running totals in UpdateStatsDisplay.
        /// </summary>
        private Label SevereLabel;
        private Label MappedLabel;
        private Label WarningsLabel;
        private Label InvalidLabel;
        private Label ShowSevere;
        private Label ShowInvalid;
        private Label ShowWarnings;
        private Label ShowMapped;


        /// <summary>
        /// Cleared and then processed around each file read in ProcessFile; an Error result code
        /// copies its message into prepareCrossError.
        /// </summary>
        BaseModel prepareCrossResult = new BaseModel();
        /// <summary>
        /// An empty string means no error; GetStatus treats any non-empty text as failure, so every
        /// failure path must store non-empty text.
        /// </summary>
        String prepareCrossError = "";

	    /// <summary>
	    /// InitializeComponent creates the Show labels that UpdateStatsDisplay later writes to,
	    /// then the screen texts, help page, log budget and out-of-range state are set.
	    /// </summary>
	    public WPrepareCrosswalk()
		    : base()
	    {
            InitializeComponent();
            helpPage = Help.Check_for_Data_Errors;
            totalErrorsToLog = global.options.MaxTotalErrorsToLog;
		    this.Text = "Check for Data Errors";
		    WhatIsThisScreenFor.Text = "Scanning the entire file for all distinct values in mapped variables.  Also searching for invalid data and warnings.";
		    TitleLabel.Text = "Checking for Data Errors";
            this.HasOutOfRange = false;
            this.HasOutOfRangeCount = 0;

            prepareCrossError = "";
           
	    }


/**********************************************************************************************************************/

	    override public void ProcessRow(int row_number, string[] vals, int numvals)
	    {
            // When SkipFirstRow is set, row 1 is a header and returns before rowsRead is
            // incremented, so the row numbers in the log count data rows only; for example, file
            // row 2 is logged as Row 1.
            if ((SkipFirstRow == true) && (row_number == 1))
            {
                return;
            }
  
            // An exception in one row is caught below and logged, so the remaining rows still
            // reach this method; counters already updated for the failing row keep their values.
            try
            {
                rowsRead++;

                Column col;
                int iyear = -1;
                int iquarter = -1;
                // Both parse flags start false, so a null year or quarter field skips the date
                // range check entirely.
                Boolean yearParsed = false;
                Boolean quarterParsed = false;

                //Check ICD10 date range, needs to be at lease 2015 4th Quarter.
                if(vals[dyearColumn] != null && vals[dqtrColumn] != null)
                {
                    // TryParse leaves a flag false for non-numeric text, so such rows are never
                    // counted as out of range.
                    yearParsed = int.TryParse(vals[dyearColumn], out iyear);
                    quarterParsed = int.TryParse(vals[dqtrColumn], out iquarter);
                }

                if (yearParsed && quarterParsed)
                {
                    // Example: 2015 with quarter 3 is counted, 2015 with quarter 4 is not, any
                    // year 2014 or earlier is counted whatever the quarter, and years after 2015
                    // are never counted.
                    if (iyear <= 2015)
                    {
                        if (iyear == 2015)
                        {
                            if (iquarter < 4)
                            {
                                HasOutOfRange = true;
                                HasOutOfRangeCount++;
                            }
                        }
                        else
                        {
                            HasOutOfRange = true;
                            HasOutOfRangeCount++;
                        }
                    }
                }
                
                // A null DRG field is counted straight on drgColumn as a null warning, apart from
                // the per-column null handling in the second loop.
                if ((drgColumnNum >= 0) && (vals[drgColumnNum] == null))
                {
                    drgColumn.Count_of_On_Null_Warnings++;
                }



                // drgVersion stays 0 when the version column is absent or unparsable, which keeps
                // DRG values on the column's own range limits below; the MS-DRG limits apply only
                // above version 24.
                int drgVersion = 0;
                if (drgverColumnNum >= 0)
                {
                    int.TryParse(vals[drgverColumnNum], out drgVersion);
                }
               


                
                if (KeyColumn != null)
                {
                    // columnNumber is 1-based, hence the minus one; for example, key column 3
                    // reads vals[2].
                    currentKey = vals[KeyColumn.columnNumber - 1];
                }
                else
                {
                    currentKey = null;
                }



                // loop through all the variables that are mapped to an input file column
                for (int i = 0; i < columns.Length; i++)
                {
                        // Column i is read from vals[i], so columns and input fields share
                        // positions. This first pass sets this row's flags (IsNull, IsNotInteger,
                        // HasUnwantedDecimalPoint) and logs range, length, quote and ICD problems;
                        // the second pass reads those flags.
                        if (columns[i].hasMapping == false)
                            continue;
                        col = columns[i];
    	                // extract the value (or null) from the input file
			            string val = null;
                        // A missing trailing field or an all-blank field becomes null; for
                        // example, "  " trims to empty and is treated as missing.
                        if (i < vals.Length && vals[i] != null)
                        {
			                string trimmed = vals[i].Trim();
			                if (!trimmed.Equals(""))
				                val = trimmed;
                        }
			            // IsNull is kept on the column so the second loop and the age check can
			            // read it after all columns are scanned.
			            columns[i].IsNull = (val == null);

                        // check if the value is a number
                        // needed if the IsRequired flag is set (to indicate a fatal error -- i.e., ignore this row)
		                // if the value is valid, extract the actual number                     
			            if ((col.checkIfInt == true) && (val != null))
                        {
				            // On success, myNum receives the parsed value. On failure, TryParse
				            // sets myNum to 0 and IsNotInteger becomes true, which excludes the
				            // column from the range checks below.
				            col.IsNotInteger = (!int.TryParse(val, out col.myNum));
                        }
                        else
                        {
				            // Columns without checkIfInt, and null values, are never flagged as
				            // non-integer.
				            col.IsNotInteger = false;
                        }


                        // check the integer falls into a valid range
			            // and if not, replace the value with null
                        if ((col.qiDataType == "INTEGER") && (col.IsNull == false) && (col.IsNotInteger == false))
                        {
				            // For the drg column when the version is above 24, the limits and
				            // counters come from msdrgColumn rather than the column itself; for
				            // example, version 25 compares against msdrgColumn.maxAllowedValue,
				            // while version 24 or an unknown version compares against
				            // col.maxAllowedValue.
				            if ((col.databaseColumn == "drg") && (drgVersion > 24))
                            {
					            if(col.myNum > msdrgColumn.maxAllowedValue)
                                {
						            msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max++;
						            LogDataError(col, "Number value greater than the maximum allowed. (" + msdrgColumn.maxAllowedValue + ")" 
                                        + ((msdrgColumn.setNullsToZero) ? " Set to zero. " : " Changed to missing"), msdrgColumn.myNum.ToString());
                                }
					            if(col.myNum < msdrgColumn.minAllowedValue) {
						            msdrgColumn.Null_Due_To_Int_Value_Less_Than_Min++;
						            LogDataError(col, "Number value less than the minimum allowed. (" + msdrgColumn.minAllowedValue + ")" +
                                       ((msdrgColumn.setNullsToZero) ? " Set to zero. " : " Changed to missing"), msdrgColumn.myNum.ToString());
                                }

                            }
				            else {

					            // Out-of-range values are counted and logged here; the message
					            // reports either a change to zero or a change to missing,
					            // depending on setNullsToZero.
					            if(col.myNum > col.maxAllowedValue) {
						            col.Null_Due_To_Int_Value_Greater_Than_Max++;
						            LogDataError(col, "Number value greater than the maximum allowed. (" + col.maxAllowedValue + ")" + 
                                       ((col.setNullsToZero) ? " Set to zero. " : " Changed to missing"), col.myNum.ToString());
                                }
					            if(col.myNum < col.minAllowedValue) {
						            col.Null_Due_To_Int_Value_Less_Than_Min++;
						            LogDataError(col, "Number value less than the minimum allowed. (" + col.minAllowedValue + ")" +
                                       ((col.setNullsToZero) ? " Set to zero. " : " Changed to missing"), col.myNum.ToString());
                                }



				            }
                        }

                        // check that a required string is not too long or too short
                        if ((col.qiDataType == "STRING") && (val != null))
			            {
				            // Length is measured on the trimmed value, so surrounding blanks never
				            // count toward it; for example, with a maximum of 5, "ABCDEF" adds one
				            // to Truncated_Due_To_Data_length and is logged.
				            int len = val.Length;
				            if (len > col.maxStringLength)
				            {
					            col.Truncated_Due_To_Data_length++;
					            LogDataError(col, "String value too long (max for this column is " + col.maxStringLength + ")", val);
				            }
				            if (len < col.minStringLength)
				            {
					            col.String_Less_Than_Min_Length++;
					            LogDataError(col, "String value too short (min for this column is " + col.minStringLength + ")", val);
				            }
                        }
    	 
			            // Every non-null value is checked for a double quote, whatever its data
			            // type, and each hit adds one to Quote_Character_Found_In_String.
			            if (val != null)
			            {
				            // check for double quote
				            if (val.Contains("\""))
				            {
					            col.Quote_Character_Found_In_String++;
					            LogDataError(col, "Value countains a double-qoute (\")", val);
				            }
			            }
						
					
                        // set or reset a flag to indicate this value was not an integer
			            // and should contain something other than a decimal point
			            col.HasUnwantedDecimalPoint = (col.checkForDecimalPoints && val != null && val.IndexOf('.') != -1);
    			
    			
                        // This flag is reset whenever it is found set, so it is false for every
                        // mapped column after this step.
                        if (columns[i].Failed_To_Find_At_Least_One_Leading_Zero)
                        {
				            columns[i].Failed_To_Find_At_Least_One_Leading_Zero = false;
                        }

                        //Check if value is ICD code.
                        if(col.isICDCode && val != null)
                        {
                            // A value can fail both the length checks above and this format check.
                            // Failed_To_MatchICD10 stays true once any row fails, and WriteStats
                            // uses it to hold back this column's length messages;
                            // Count_of_Failed_ICD10 counts the failing rows.
                            if (!(QUALANIX.Validation.ColumnValidation.ValidateICD10Code(col, val)))
                            {
                                col.Failed_To_MatchICD10 = true;
                                col.Count_of_Failed_ICD10++; 
                                LogDataError(col, "Format of the code does not match valid format", val);
                            }
                        }

			            // The mapping table works as a histogram: each distinct trimmed value keys
			            // its own occurrence count.
			            if (col.isEnumType && val != null)
			            {
				            if (col.mapping.ContainsKey(val))
				            {
					            // The existing count is read, incremented and stored back under
					            // the same key.
					            int count = (int)col.mapping[val];
					            count++;
					            col.mapping[val] = count;
				            }
				            else
				            {
					            // Once a column holds global.maxValuesForEnumVariable distinct
					            // values, new values are dropped while known ones keep counting;
					            // for example, with a limit of 3 and A, B and C already seen, a
					            // new D is ignored but another A raises A's count.
					            if (col.numValues < global.maxValuesForEnumVariable)
					            {
						            col.mapping.Add(val, 1);
						            col.numValues++;
						            totalEnumValues++;
					            }
				            }
			            }
                    
                    
                    } // end loop

                    // loop again through all the variables mapped to input file columns
                    // check the value is null, etc
                    for (int i = 0; i < columns.Length; i++)
    		        {
                        // The second pass turns the flags into counts and totals. It runs after
                        // the first pass, so every column's IsNull is already set when the
                        // predecessor check below reads another column's flag.
                        if (columns[i].hasMapping == false)
                            continue;
                        col = columns[i];
			            if (col.IsNull)
			            {
				            // Null_Value counts every null, required or not; WriteEnumHistograms
				            // writes it as the count of the NULL value for enum columns.
				            col.Null_Value ++;
				            // An empty required value is counted as a fatal error and logged with
				            // no value text.
				            if (col.isRequired)
				            {
					            col.Exclude_Due_To_Empty_Required_Value++;
					            totalFatalErrors++;
					            LogDataError(col, "Missing or invalid required value", null);
				            }
				            if (col.hasNullWarning)
				            {
					            col.Count_of_On_Null_Warnings++;
					            totalWarnings++;
				            }
			            }
			            else
			            {
				            // Has_Some_Values latches true on the first non-null value and is
				            // never reset here; WriteStats requires it before writing the ICD
				            // message.
				            if (col.Has_Some_Values == false)
					            col.Has_Some_Values = true;
			            }

                        // A required non-integer value adds to both the fatal and the data error
                        // totals, while an optional one adds to the data error total only. The log
                        // shows the raw untrimmed field vals[i].
                        if (col.IsNotInteger)
			            {
				            if (col.isRequired)
				            {
					            col.Exclude_Due_To_Nonnumeric_Required_Value++;
					            totalFatalErrors++;
					            totalDataErrors++;
				            }
				            else
				            {
					            col.Null_Due_To_Nonnumeric_Value++;
					            totalDataErrors++;
				            }
				            LogDataError(col, "Not an integer", vals[i]);
			            }

			            // Each value with a decimal point, in a column marked
			            // checkForDecimalPoints, counts as one data error.
			            if (col.HasUnwantedDecimalPoint)
			            {
				            col.Found_Decimal_In_Value++;
				            totalDataErrors++;
				            LogDataError(col, "Unexpected decimal point in value", vals[i]);
			            }

			            // Counts a value that is present while the column at
			            // indexOfOtherColumnToCheckOnNotNull is null; for example, column B filled
			            // with its predecessor A empty adds one warning to B.
			            if (!col.IsNull && col.checkForNullWithNonNullPredecessor && (columns[col.indexOfOtherColumnToCheckOnNotNull].IsNull))
			            {
                            col.Count_of_Null_With_NonNull_Predecesssors++;
				            totalWarnings++;
			            }
                    }

                    // Check for age less than 1 and days present
                    //   if true, don't include age in days
                    if (AgeColumn != null && AgeDayColumn != null)
                    {
                        // Both ages must be present and above zero. For example, Age 2 with Age in
                        // Days 15 is counted on AgeDayColumn, while Age 0 with Age in Days 15 is
                        // not.
                        if (AgeDayColumn.IsNull == false && AgeColumn.IsNull == false && AgeColumn.myNum > 0 
                            && AgeDayColumn.myNum > 0)
                        {
                            AgeDayColumn.Both_Age_And_Ageday_Nonzero++;
                            LogDataError(AgeDayColumn, "Age in Days has a value even though Age is non zero.", 
                                "(Age = " + AgeColumn.myNum + ", Age in Days = " + AgeDayColumn.myNum + ")");
                        }
                    }
            }
            catch (Exception ex)
            {
                // The screen name is passed along with the exception so the logged error
                // identifies where the row failed.
                global.Logger.ShowError("Calling ProcessRow() in the check for errors screen", ex);
            }
	
	    } 
	
	
	
	
	
	    /// <summary>
	    /// Prints one row message while both the shared budget and this column's own budget remain,
	    /// decrementing both; once either budget is spent, messages in that scope are dropped,
	    /// although the callers' counters keep growing. Rows are identified by rowsRead, plus the
	    /// key when one is set.
	    /// </summary>
	    private void LogDataError(Column col, string errmsg, string val)
	    {
		    if(totalErrorsToLog > 0 && col.numberOfErrorsToLog > 0)
	        {
			    totalErrorsToLog--;
			    col.numberOfErrorsToLog--;
        		
			    global.Logger.ShowWarning("Row " + rowsRead + ", COLUMN " + col.targetColumn + 
				                    ((currentKey != null) ? ", KEY " + currentKey : "") + ".\t " + errmsg + 
				                    ((val != null) ? ": \"" + val + "\"" : "")); 
			
			    // This runs only at the moment the shared budget reaches exactly zero, so the
			    // notice appears once; with a limit of 100, the hundredth printed message triggers
			    // it.
			    if (totalErrorsToLog == 0)
				    global.Logger.Log(global.options.MaxTotalErrorsToLog + " errors/warnings have been printed.  Additional erorrs will not be logged.\n");
		    }
	    }
/***********************************************************************************************************************************************/


	    override public void UpdateStatsDisplay(long numrows)
	    {
		    // The labels show the running totals that ProcessRow keeps; ShowMapped shows distinct
		    // enum values, not rows.
		    ShowSevere.Text = totalFatalErrors.ToString();
		    ShowWarnings.Text = totalWarnings.ToString();
		    ShowMapped.Text = totalEnumValues.ToString();
		    ShowInvalid.Text = totalDataErrors.ToString();
	    }

	    /*
	    *   Write the metadata and value histograms to the database
	    */

	    private Boolean WriteEnumHistograms()
	    {    
		    // success starts true, so a file with no enum columns still succeeds; it becomes false
		    // only on a caught SqlException or when the mapping merge reports failure.
		    Boolean success = true;
		
		    try
            {
						
			    // expected to be called after the file has been read (so we have the final totals...)
			    // write all metadata and enumeration histograms to the database
			    SqlCommand cmd = new SqlCommand("DELETE stage_values", conn);
			    // The DELETE has no WHERE clause, so stage_values is emptied entirely and then
			    // holds only this file's histogram.
			    cmd.ExecuteNonQuery();

			    // One command and three parameter objects are reused for every insert; only the
			    // parameter values change between calls.
			    string str = "INSERT INTO stage_values (target_column, value, num_occurrences) VALUES (@target_column, @value, @num_occurrences)";
			    SqlParameter targetColumnParm = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
			    SqlParameter valueParm = new SqlParameter("@value", SqlDbType.VarChar, 100);
			    SqlParameter occurrencesParm = new SqlParameter("@num_occurrences", SqlDbType.Int);

			    cmd = new SqlCommand(str,conn);
			    cmd.Parameters.Add(targetColumnParm);
			    cmd.Parameters.Add(occurrencesParm);
			    // SqlClient binds parameters by name for text commands, so the order they are
			    // added in does not need to match the SQL text.
			    cmd.Parameters.Add(valueParm);


			    // Only enum columns have histograms; every other column is skipped.
			    for (int i = 0; i < columns.Length; i++)
			    {
				    if (columns[i].isEnumType == false)
					    continue;
				    Column col = columns[i];
				    targetColumnParm.Value = columns[i].targetColumn;
			
				    // A column with nulls gets one row with a NULL value carrying Null_Value as
				    // its count; for example, 12 empty fields produce (column, NULL, 12).
				    if (col.Null_Value > 0)
				    {
					    valueParm.Value = System.DBNull.Value;
					    occurrencesParm.Value = col.Null_Value;
					    cmd.ExecuteNonQuery();
				    }
			
				    // Each distinct value collected by ProcessRow becomes one row with its
				    // occurrence count.
				    foreach (string value in col.mapping.Keys)
				    {
					    valueParm.Value = value;
					    occurrencesParm.Value = (int)col.mapping[value];
					    cmd.ExecuteNonQuery();
				    }
			    }

			    //update dataset_value_id
			    cmd = new SqlCommand(" UPDATE stage_values " + 
				    " SET dataset_value_id = dv.id " + 
				    " FROM stage_values sv " +
				    " JOIN dataset_values dv ON sv.target_column = dv.target_column " + 
				    " WHERE " +
				    " sv.value IS NOT NULL " +
				    " AND ( " +
				    "   ltrim(rtrim(upper(sv.value))) = ltrim(rtrim(upper(dv.description))) " +
				    "   OR (ltrim(rtrim(sv.value)) = cast(dv.id as varchar))  " +
				    " ) "
				    , conn);
			    // Links each staged non-null value to a dataset_values row of the same target
			    // column. A match is made when the trimmed, upper-cased value equals the
			    // description, or when the trimmed value equals the id as text. For example, "
			    // male " matches the description "Male", and "2" matches id 2. Values with no
			    // match are left untouched by this update.
			    cmd.ExecuteNonQuery();
					

				    /*
				    *   Update existing mapped values based on existing 
				    *   entries in stage_values.  Assigns the neccessary id's
				    *   to produce a complete mapping.
				    */

			    Mapping map = global.CurrentMapping;
			    // The merge runs only for an existing, valid current mapping, and its result
			    // becomes the return value.
			    if (map != null && map.IsValid)
			    {
				    success = map.MergeValuesMapInWithDatabase(conn);
			    }	
		    }
		    catch (SqlException e)
		    {
			    // Only SqlException is caught here, so any other exception type passes to the
			    // caller.
			    global.Logger.ShowError(e);
			    success = false;
		    }
				
		    return success;
	    }



/********************************************************************************************************************************************************/



	    protected void WriteStats()
	    {
		    // Replaces this validation pass's summary in dataset_column_errors: the pass's old
		    // rows are deleted, then one row is inserted for each non-zero counter. Only
		    // SqlException is caught, so other exception types reach the caller.
		    try
		    {
			    // The delete is limited to the current pass, so rows stored for other passes stay
			    // in place.
			    SqlCommand cmd = new SqlCommand("DELETE dataset_column_errors WHERE pass = @pass", conn);
			    cmd.Parameters.AddWithValue("@pass", global.DataValidationPass);
			    cmd.ExecuteNonQuery();

			    string str = "INSERT INTO dataset_column_errors "
				    + " (target_column, pass, severity, num_rows, message) "
				    + " VALUES (@target_column, @pass, @severity, @num_rows, @message)";

			    SqlParameter targetColumnParm = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
			    SqlParameter passParm = new SqlParameter("@pass", SqlDbType.SmallInt);
			    SqlParameter severityParm = new SqlParameter("@severity", SqlDbType.SmallInt);
			    SqlParameter numRowsParm = new SqlParameter("@num_rows", SqlDbType.Int);
			    SqlParameter messageParm = new SqlParameter("@message", SqlDbType.VarChar, 200);

			    cmd = new SqlCommand(str, conn);
			    cmd.Parameters.Add(targetColumnParm);
			    cmd.Parameters.Add(passParm);
			    cmd.Parameters.Add(severityParm);
			    cmd.Parameters.Add(numRowsParm);
			    cmd.Parameters.Add(messageParm);
			    // The pass value is set once and shared by every insert below.
			    passParm.Value = global.DataValidationPass;


                WriteColumnStats(conn, global.DataValidationPass);
                // Each severityParm assignment sets the severity for the group of rows that follows
                // it. Moving a row across an assignment changes its severity.
                severityParm.Value = 3;

                // The file-level date message has a NULL target column and the count of
                // out-of-range rows; for example, 40 rows dated 2015 quarter 2 give a single row
                // with num_rows 40.
                if (this.HasOutOfRange)
                {
                    targetColumnParm.Value = System.DBNull.Value;
                    messageParm.Value = "The date of records should be greater than Year 2015 4th Quater for ICD-10.";
                    numRowsParm.Value = this.HasOutOfRangeCount;
                    cmd.ExecuteNonQuery();
                }

			    for (int i = 0; i < columns.Length; i++)
			    {
                    if (columns[i].hasMapping == false)
                        continue;

                    Column col = columns[i];

					    
                    // Every message for this column is filed under its target column unless it is
                    // reassigned, as the MS-DRG branch does below.
                    targetColumnParm.Value = col.targetColumn;

            
                    // Severity 0 group: special-character counts.
                    severityParm.Value = 0;
                    if (col.SpecialCharacter_Found_In_String > 0)
                    {
                        messageParm.Value = "Illegitimate special character found in data."
                                           + "<action>Value will be changed to 'Missing'";
                        numRowsParm.Value = col.SpecialCharacter_Found_In_String;
                        cmd.ExecuteNonQuery();
                    }

                    // Severity 1 group: the two messages that say the record will not be loaded.
                    severityParm.Value = 1;
                    if (col.Exclude_Due_To_Empty_Required_Value > 0)
                    {
                        messageParm.Value = "Required Field Empty.<action>Record will not be loaded";
                        numRowsParm.Value = col.Exclude_Due_To_Empty_Required_Value;
                        cmd.ExecuteNonQuery();
                    }

                    if (col.Exclude_Due_To_Nonnumeric_Required_Value > 0)
                    {
                        messageParm.Value = "Required numeric value is not a valid number."
                            + "<action>Record will not be loaded";
                        numRowsParm.Value = col.Exclude_Due_To_Nonnumeric_Required_Value;
                        cmd.ExecuteNonQuery();
                    }

                    // Severity 2 group: age, numeric, range, decimal, length and Excel type
                    // messages.
                    severityParm.Value = 2;
                    if (col.Both_Age_And_Ageday_Nonzero > 0)
                    {
                        messageParm.Value = "Age is greater than zero.  Age in Days only applies for Age < 1.";
                        numRowsParm.Value = col.Both_Age_And_Ageday_Nonzero;
                        cmd.ExecuteNonQuery();
                    }


                    if (col.Null_Due_To_Nonnumeric_Value > 0)
                    {
                        messageParm.Value = "Numeric value is not a valid number."
                                           + "<action>Value will be changed to 'Missing'";
                        numRowsParm.Value = col.Null_Due_To_Nonnumeric_Value;
                        cmd.ExecuteNonQuery();
                    }

                    if (col.Null_Due_To_Int_Value_Less_Than_Min > 0)
                    {
                        if (col.setNullsToZero)
                        {
                            // Example: with minAllowedValue 0 and setNullsToZero false, the
                            // message reads "Value less than 0.<action>Value will be changed to
                            // 'Missing'".
                            messageParm.Value = "Value less than " + col.minAllowedValue + ".<action>Value will be changed 0";
                        }
                        else
                        {
                            messageParm.Value = "Value less than " + col.minAllowedValue + ".<action>Value will be changed to 'Missing'";
                        }
                        numRowsParm.Value = col.Null_Due_To_Int_Value_Less_Than_Min;
                        cmd.ExecuteNonQuery();
                    }

                    // The MS-DRG over-maximum row is filed under msdrgColumn's target column. The
                    // target is then set back to col.targetColumn so this column's later messages
                    // are not filed under the MS-DRG column. The row is written for each mapped
                    // column whose databaseColumn is drg.
                    if (col.databaseColumn == "drg" && msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max > 0)
                    {
                        string outputstr = ""; 
                        if(msdrgColumn.setNullsToZero) {
                            outputstr = "MS-DRG value greater than " + msdrgColumn.maxAllowedValue + ".<action>Value will be changed 0";
                        }
                        else
                        {
                            outputstr = "MS-DRG value greater than " + msdrgColumn.maxAllowedValue + ".<action>Value will be changed to 'Missing'";
                        }

                        messageParm.Value = outputstr;
                        numRowsParm.Value = msdrgColumn.Null_Due_To_Int_Value_Greater_Than_Max;
                        targetColumnParm.Value = msdrgColumn.targetColumn;
                        cmd.ExecuteNonQuery();
                        targetColumnParm.Value = col.targetColumn;
                    }

                    if (col.Null_Due_To_Int_Value_Greater_Than_Max > 0)
                    {
                        String outputstr = "";
                        if (col.setNullsToZero)
                        {
                            outputstr = "Value greater than " + col.maxAllowedValue + ".<action>Value will be changed 0";
                        }
                        else
                        {
                            outputstr = "Value greater than " + col.maxAllowedValue + ".<action>Value will be changed to 'Missing'";
                        }

                        messageParm.Value = outputstr;
                        numRowsParm.Value = col.Null_Due_To_Int_Value_Greater_Than_Max;
                        cmd.ExecuteNonQuery();
                    }

                    if (col.Found_Decimal_In_Value > 0)
                    {
                        messageParm.Value = "Value has decimal point and shouldn't";
                        numRowsParm.Value = col.Found_Decimal_In_Value;
                        cmd.ExecuteNonQuery();
                    }


                    // When the column had any ICD format failure, the length message is held back
                    // and the too-long count is subtracted from Count_of_Failed_ICD10; for
                    // example, 10 ICD failures and 4 too-long values leave 6 for the ICD message
                    // below.
                    if (col.Truncated_Due_To_Data_length > 0)
                    {
                        //make sure we do not have an ICD10 error make an error and this one isn't
                        if (!(col.Failed_To_MatchICD10))
                        {
                            messageParm.Value = "Value is longer than " + col.maxStringLength + " characters.<action>Extra characters will be truncated";
                            numRowsParm.Value = col.Truncated_Due_To_Data_length;
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            //count of error is the same as failed to match subtract the truncated due to date length to get real error count
                            col.Count_of_Failed_ICD10 = col.Count_of_Failed_ICD10 - col.Truncated_Due_To_Data_length;
                        }
                    }

                    // Short values are also held back when the column failed the ICD format, but
                    // nothing is subtracted from the ICD count.
                    if (col.String_Less_Than_Min_Length > 0)
                    {
                        //make sure we do not have an ICD10 error, if failed to match icd10 error will be shown separately
                        if (!(col.Failed_To_MatchICD10))
                        {
                            messageParm.Value = "Invalid value.  Valid codes must be at least " + col.minStringLength + " characters";
                            numRowsParm.Value = col.String_Less_Than_Min_Length;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // For Excel input, each mapped column whose input type is not one of the four
                    // character types gets a row with NULL num_rows, because the message describes
                    // the column rather than counting rows.
                    if (global.CurrentMapping.FileType ==  FileType.Excel)
                    {
                        if (!(col.inputDataType == "DBTYPE_WCHAR" || col.inputDataType == "DBTYPE_WVARCHAR" || col.inputDataType == "DBTYPE_CHAR" || col.inputDataType == "DBTYPE_VARCHAR"))
                        {
                            messageParm.Value = "Excel column is not a TEXT type (" + col.inputDataType + ")";
                            numRowsParm.Value = System.DBNull.Value;
                            cmd.ExecuteNonQuery();
                        }
                    }


                    // Severity 3 group: predecessor, quote, null and ICD format warnings.
                    severityParm.Value = 3;
                    if (col.Count_of_Null_With_NonNull_Predecesssors > 0)
                    {
                        messageParm.Value = "Column has a value, but '" + columns[col.indexOfOtherColumnToCheckOnNotNull].targetColumn + "' column does not (warning)";
                        numRowsParm.Value = col.Count_of_Null_With_NonNull_Predecesssors;
                        cmd.ExecuteNonQuery();
                    }

                    if (col.Quote_Character_Found_In_String > 0)
                    {
                        messageParm.Value = "Doublequote character (\") found in string.";
                        numRowsParm.Value = col.Quote_Character_Found_In_String;
                        cmd.ExecuteNonQuery();
                    }

                    if (col.Count_of_On_Null_Warnings > 0)
                    {
                        messageParm.Value = "Null values (effects some indicators)";
                        numRowsParm.Value = col.Count_of_On_Null_Warnings;
                        cmd.ExecuteNonQuery();
                    }

                    //Failed to match ICD10, show warning only if Has_Some_Values
                    if (col.Failed_To_MatchICD10 && col.Has_Some_Values && col.Count_of_Failed_ICD10 > 0)
                    {
                        // The ICD message requires a positive count after the subtraction above,
                        // so a column whose failures were all too long gets no ICD row.
                        messageParm.Value = "Format of the code does not match valid format. Please see Software instructions document for additional details.";
                        numRowsParm.Value = col.Count_of_Failed_ICD10;
                        cmd.ExecuteNonQuery();
                    }

                    // Severity 0 group: crosswalk information, written only for enum columns.
                    severityParm.Value = 0;
                    if (col.isEnumType == true)
                    {
				        if (col.Null_Due_To_Mapping > 0)
				        {
                            messageParm.Value = "Value mapped to null based on crosswalk (info)";
					        numRowsParm.Value = col.Null_Due_To_Mapping;
					        cmd.ExecuteNonQuery();
				        }
				        if (col.Exclude_Due_To_Mapping > 0)
				        {
                            messageParm.Value = "Rows excluded because the value a crosswalk selection";
					        numRowsParm.Value = col.Exclude_Due_To_Mapping;
					        cmd.ExecuteNonQuery();
                        }
                    }

			    }

			    if (emptyRowsRead > 0)
			    {
				    // Empty rows are reported once after the column loop, with a NULL target
				    // column.
				    targetColumnParm.Value = System.DBNull.Value;
				    severityParm.Value = 0;
				    messageParm.Value = "Empty rows skipped";
				    numRowsParm.Value = emptyRowsRead;
				    cmd.ExecuteNonQuery();
			    }
		    }
		    catch (SqlException ex)
		    {
			    global.Logger.ShowError(ex);
		    }
	    }

	    override public void FinishWithFile()
	    {
		    // Stats are written before the histograms and the connection is closed last, because
		    // both writers use conn.
		    Status1.Text = "Writing Stats";
		    WriteStats();
		
		    Status1.Text = "Writing Mapped Vals";
		    WriteEnumHistograms();
					
		    conn.Close();
		    // This text must be set only after WriteEnumHistograms, since GetStatus reports 100
		    // percent only when it sees exactly this text.
		    Status1.Text = "Finished";
	    }

	    override public void PrepareToReadFile()
	    {
		    Status1.Text = "Connecting";
		    try
		    {
			    // Column metadata is loaded first; each step's failure is rethrown as a different
			    // import exception type, with the original exception inside it.
			    GetColumnsFromDatabase(conn);
		    }
		    catch (System.Exception ex)
		    {
			    throw new FileImportException("An error occurred while reading column metadata from the database. The import process has been aborted.", ex);
		    }
		
		    try
		    {
			    SetKeyColumnLocations();
		    }
		    catch (System.Exception ex)
		    {
			    throw new InternalWinQIImportException("An error occurred while preparing the data crosswalk. The import process has been aborted.", ex);
		    }
		
		    // Metadata and key positions are ready at this point, so the status moves on to
		    // scanning.
		    Status1.Text = "Scanning File";
	    }

        /// <summary>
        /// Returns true even when the processed result is an error, leaving that error in
        /// prepareCrossError. It returns false only when an exception is caught, after setting
        /// CancelPressed and storing an HTML error message.
        /// </summary>
        protected override bool ProcessFile( CFileReader reader)
        {

            try
            {
                prepareCrossResult.ClearResults();
                prepareCrossError = "";

                // Column names are read first, and PrepareToReadFile completes before
                // LoopThroughFile, so columns and key positions are loaded before any row is read.
                reader.ReadColumnNamesFromFile();
                PrepareToReadFile();
                reader.LoopThroughFile();
                prepareCrossResult.ProcessResults();

                // An error result is stored as the error text, so GetStatus reports status false
                // for it.
                if (prepareCrossResult.ResultCode == EResultCode.Error)
                {
                    prepareCrossError = prepareCrossResult.Message;
                }

                return true;  
            }
            catch (System.Exception ex)
            {
                // The HTML text embeds ex.Message for the caller of GetStatus, while the logger
                // receives a plain message and the full exception detail.
                string error = String.Format(@"
<p>
  An unexpected error occurred while processing the input file. The import process has been aborted. 
  Review the session log for more information.
</p>
<p>
  Additional information: 
  <blockquote>
    {0}
  </blockquote>
</p>", ex.Message);


                global.Logger.ShowError("An unexpected error occurred while processing the input file. The import process has been aborted. Review the session log for more information.");
                global.Logger.LogExceptionDetail(ex);

                // CancelPressed is set together with the error text, so a failed scan both stops
                // and reports status false.
                CancelPressed = true;
                prepareCrossError = error;  
                return false;

            }
		
        }


        /// <summary>
        /// Returns an anonymous object. On success it holds status true, the process status, and a
        /// percentage capped at 99 until Status1 reads Finished; for example, progress_pct 100
        /// before FinishWithFile completes still reports 99. Otherwise it holds status false and
        /// the error text.
        /// </summary>
        public object GetStatus()
        {

            if (prepareCrossError == "")
            {
                return new
                {
                    status = true,
                    process = GetProcessStatus(),
                    // 100 only once FinishWithFile has written stage_values (the file is read before that)
                    percentage = Status1.Text == "Finished" ? 100 : Math.Min(99, GetProcessStatus().progress_pct)
                };

            }
            else
            {
                // The same shape is returned for a stored result error and for a caught exception;
                // both carry exception true.
                return new { status = false, error = prepareCrossError, exception = true };
            }
        }

        /// <summary>
        /// Creates the four caption labels and the four value labels inside WarningsBox; the value
        /// labels start at "0" and are right-aligned, while the inherited controls only get their
        /// names here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SevereLabel = new System.Windows.Forms.Label();
            this.MappedLabel = new System.Windows.Forms.Label();
            this.WarningsLabel = new System.Windows.Forms.Label();
            this.InvalidLabel = new System.Windows.Forms.Label();
            this.ShowSevere = new System.Windows.Forms.Label();
            this.ShowInvalid = new System.Windows.Forms.Label();
            this.ShowWarnings = new System.Windows.Forms.Label();
            this.ShowMapped = new System.Windows.Forms.Label();
            this.WarningsBox.SuspendLayout();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();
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
            this.WarningsBox.Controls.Add(this.ShowMapped);
            this.WarningsBox.Controls.Add(this.ShowWarnings);
            this.WarningsBox.Controls.Add(this.ShowInvalid);
            this.WarningsBox.Controls.Add(this.ShowSevere);
            this.WarningsBox.Controls.Add(this.InvalidLabel);
            this.WarningsBox.Controls.Add(this.WarningsLabel);
            this.WarningsBox.Controls.Add(this.MappedLabel);
            this.WarningsBox.Controls.Add(this.SevereLabel);
            this.WarningsBox.Name = "WarningsBox";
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
            // SevereLabel
            // 
            this.SevereLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SevereLabel.ForeColor = System.Drawing.Color.Black;
            this.SevereLabel.Location = new System.Drawing.Point(16, 24);
            this.SevereLabel.Name = "SevereLabel";
            this.SevereLabel.Size = new System.Drawing.Size(104, 23);
            this.SevereLabel.TabIndex = 0;
            this.SevereLabel.Text = "Severe Errors:";
            // 
            // MappedLabel
            // 
            this.MappedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MappedLabel.ForeColor = System.Drawing.Color.Black;
            this.MappedLabel.Location = new System.Drawing.Point(8, 120);
            this.MappedLabel.Name = "MappedLabel";
            this.MappedLabel.Size = new System.Drawing.Size(192, 23);
            this.MappedLabel.TabIndex = 1;
            this.MappedLabel.Text = "Count of Values for Crosswalk:";
            // 
            // WarningsLabel
            // 
            this.WarningsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WarningsLabel.ForeColor = System.Drawing.Color.Black;
            this.WarningsLabel.Location = new System.Drawing.Point(16, 72);
            this.WarningsLabel.Name = "WarningsLabel";
            this.WarningsLabel.Size = new System.Drawing.Size(104, 23);
            this.WarningsLabel.TabIndex = 2;
            this.WarningsLabel.Text = "Warnings:";
            // 
            // InvalidLabel
            // 
            this.InvalidLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InvalidLabel.ForeColor = System.Drawing.Color.Black;
            this.InvalidLabel.Location = new System.Drawing.Point(16, 48);
            this.InvalidLabel.Name = "InvalidLabel";
            this.InvalidLabel.Size = new System.Drawing.Size(104, 23);
            this.InvalidLabel.TabIndex = 3;
            this.InvalidLabel.Text = "Invalid Values:";
            // 
            // ShowSevere
            // 
            this.ShowSevere.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowSevere.ForeColor = System.Drawing.Color.Black;
            this.ShowSevere.Location = new System.Drawing.Point(208, 24);
            this.ShowSevere.Name = "ShowSevere";
            this.ShowSevere.Size = new System.Drawing.Size(104, 23);
            this.ShowSevere.TabIndex = 4;
            this.ShowSevere.Text = "0";
            this.ShowSevere.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ShowInvalid
            // 
            this.ShowInvalid.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowInvalid.ForeColor = System.Drawing.Color.Black;
            this.ShowInvalid.Location = new System.Drawing.Point(208, 48);
            this.ShowInvalid.Name = "ShowInvalid";
            this.ShowInvalid.Size = new System.Drawing.Size(104, 23);
            this.ShowInvalid.TabIndex = 5;
            this.ShowInvalid.Text = "0";
            this.ShowInvalid.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ShowWarnings
            // 
            this.ShowWarnings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowWarnings.ForeColor = System.Drawing.Color.Black;
            this.ShowWarnings.Location = new System.Drawing.Point(208, 72);
            this.ShowWarnings.Name = "ShowWarnings";
            this.ShowWarnings.Size = new System.Drawing.Size(104, 23);
            this.ShowWarnings.TabIndex = 6;
            this.ShowWarnings.Text = "0";
            this.ShowWarnings.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ShowMapped
            // 
            this.ShowMapped.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowMapped.ForeColor = System.Drawing.Color.Black;
            this.ShowMapped.Location = new System.Drawing.Point(208, 120);
            this.ShowMapped.Name = "ShowMapped";
            this.ShowMapped.Size = new System.Drawing.Size(104, 23);
            this.ShowMapped.TabIndex = 7;
            this.ShowMapped.Text = "0";
            this.ShowMapped.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // WPrepareCrosswalk
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(762, 552);
            this.Name = "WPrepareCrosswalk";
            this.WarningsBox.ResumeLayout(false);
            this.WorkArea.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    } // end class



} // end namespace
