/*
 * Prepares each input row for loading by filling in derived values and mapping raw text into
 * database values. OnInitialize must run first: it reads the DRG-to-MDC tables and the valid MDC
 * list that SetDrg relies on. Each row then goes through SetIcdVersion, SetDrg and
 * ProcessMappedValues in that order; any step can abort the row, and the column loop stops at the
 * first abort. Outcomes are tallied in shared progress and column counters through Interlocked, so
 * the counts stay exact if several rows run at once.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Threading;

namespace QUALANIX.Business.DataLoad
{
	public class DataLoaderRowPreprocessor : AsyncRowProcessor
	{
		// MDC value lists for DRG Ver-to-MDC conversions
		private System.Collections.ArrayList MdcList;		// for any input MDC value
		/// <summary>
		/// Lookup tables keyed by DRG text; the DRG version chooses which one is used (above 24 for
		/// MSDRG_to_MDC).
		/// </summary>
		private Conversion CMSDRG_to_MDC, MSDRG_to_MDC;

		public DataLoaderRowPreprocessor() : base(1) {
		}


		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		protected override void OnInitialize(SqlConnection conn) {
			LoadLookupValues(conn);
		}

		/// <summary>
		/// Runs three queries in one batch and reads the result sets in order, with NextResult
		/// between them, so the order of the SELECTs must match the three loops. Rows with a null
		/// first column (mdc) are skipped. Any failure is rethrown as an import exception that
		/// keeps the original as its inner exception.
		/// </summary>
		private void LoadLookupValues(SqlConnection conn) {
			try {
				// Query the lookup tables
                using (SqlCommand cmd = new SqlCommand(@"
SELECT mdc, drg FROM lookup_drg ORDER BY drg;
SELECT mdc, ms_drg FROM lookup_msdrg ORDER BY drg;
SELECT mdc FROM lookup_mdc ORDER BY mdc", conn))
				{
                    cmd.CommandTimeout = global.options.QueryShortTimeout;
					using (SqlDataReader rdr = cmd.ExecuteReader()) {
						// Process the DRG and MDC lookup data
						CMSDRG_to_MDC = new Conversion();
						while (rdr.Read()) {
							if (!rdr.IsDBNull(0)) {
								CMSDRG_to_MDC.Add(rdr["drg"].ToString(), rdr["mdc"].ToString());
							}
						}
						rdr.NextResult();

						MSDRG_to_MDC = new Conversion();
						while (rdr.Read()) {
							if (!rdr.IsDBNull(0)) {
								MSDRG_to_MDC.Add(rdr["ms_drg"].ToString(), rdr["mdc"].ToString());
							}
						}
						rdr.NextResult();

						MdcList = new ArrayList();
						while (rdr.Read()) {
							if (!rdr.IsDBNull(0)) {
								MdcList.Add(rdr["mdc"].ToString());
							}
						}
					}
				}
			}
			catch (Exception ex) {
				throw new QUALANIX.FileImportProcess.InternalWinQIImportException("Error loading lookup data. Verify database connectivity and try again.", ex);
			}
		}

		/// <summary>
		/// A row counts as rejected if any of the three steps aborted it. Every row is counted as
		/// processed whatever its outcome.
		/// </summary>
		protected override void OnProcessRow(DataLoaderRow row) {
			SetIcdVersion(row);
			SetDrg(row);
			ProcessMappedValues(row);

			if (row.IsAborted) {
				Interlocked.Increment(ref progress.InputRowsRejected);
			}
			else {
				Interlocked.Increment(ref progress.InputRowsAccepted);
			}
			Interlocked.Increment(ref progress.InputRowsProcessed);
		}

		/// <summary>
		/// Derives the ICD version from the year and quarter columns. If either value is null or
		/// not an integer, the version stays 0 and is still written.
		/// </summary>
		private void SetIcdVersion(DataLoaderRow row) {
			int icdVersion = 0, dYear = -1, dQtr = -1;
			bool dYearParsed = false, dQtrParsed = false;

			// If either column is missing, abort this row.
			if (config.DYearColumnIndex < 0 || config.DQtrColumnIndex < 0 || row.Values.Length <= Math.Max(config.DYearColumnIndex, config.DQtrColumnIndex)) {
				// Increment returns the new count, so this test holds only if the counter starts
				// below zero.
				if (Interlocked.Increment(ref progress.InputRowsWithoutRequiredFields) == 0) {
					global.Logger.ShowError("Missing Required Columns, Please check the mapping setup.");
				}
				row.Abort();
				return;
			}

			if (row.Values[config.DYearColumnIndex] != null && row.Values[config.DQtrColumnIndex] != null)
			{
				dYearParsed = int.TryParse(row.Values[config.DYearColumnIndex], out dYear);
				dQtrParsed = int.TryParse(row.Values[config.DQtrColumnIndex], out dQtr);
			}

			// Compute input ICD version
			if (dYearParsed & dQtrParsed) {
				// Rows before quarter 4 of 2015 are counted as out of range. They also fall
				// through the switch with version 0, e.g. 2014 gives 0.
				if ((dYear == 2015 && dQtr < 4) || dYear < 2015) {
					Interlocked.Increment(ref progress.InputRowsICD10OutOfRange);
				}

				// Worked cases: 2015 Q4 gives 33; 2016 Q3 gives 33 and 2016 Q4 gives 34; 2017 Q4
				// gives 35; 2018 and any later year give 35. Years 2015 to 2017 with other
				// quarters are handled in their own cases.
				switch (dYear) {
					case 2015:
						if (dQtr == 4) icdVersion = 33;
						break;
					case 2016:
						if (dQtr < 4) icdVersion = 33;

						else icdVersion = 34;
						break;
					case 2017:
						if (dQtr < 4) icdVersion = 34;
						else icdVersion = 35;
						break;
		            case 2018:
			            icdVersion = 35;
			            break;
		            default:
			            if (dYear > 2018) icdVersion = 35;
			            break;
				}
			}

			row.SetFinalValue(config.IcdVersionColumnInfo, icdVersion);
		}

		/// <summary>
		/// Routes the input DRG either to the MSDRG column (version above 24) or to the DRG column,
		/// and may replace an MDC that is not in the lookup list with one derived from the DRG. The
		/// version column must parse and the DRG column must be mapped; otherwise the DRG and
		/// version inputs are cleared.
		/// </summary>
		private void SetDrg(DataLoaderRow row) {
            int ver_value = -1; // default DRG version = -1; - Note: highest existing is 25 as of 12/30/2015
			int mdcValue = -1;
			bool drgVerIsSet = false, mdcColIsSet = false;	// flag for testing whether value intentionally matches default
			object drg_value = null,		// -1 (default) = set value to null; else drg value
				 msdrg_value = null;		// -1 (default) = set value to null; else msdrg value

			// If either column is missing, abort this row.
			if (row.Values.Length <= Math.Max(Math.Max(config.DrgVerColumnIndex, config.MdcColumnIndex), config.DrgColumnIndex)) {
				Interlocked.Increment(ref progress.InputRowsWithoutRequiredFields);
				row.Abort();
				return;
			}

			// parse input drg version int value
			if (config.DrgVerColumnIndex >= 0) {
				drgVerIsSet = Int32.TryParse(row.Values[config.DrgVerColumnIndex], out ver_value);		// flag: when verion is set, the value matches default
			}

			// parse input mdc value
			if (config.MdcColumnIndex >= 0) {
				mdcColIsSet = Int32.TryParse(row.Values[config.MdcColumnIndex], out mdcValue);			// flag: when mdc is set, the value may match default
			}

			if (drgVerIsSet && row.Values[config.DrgVerColumnIndex] != null && config.DrgColumnIndex >= 0)
			{
				// An MDC that parses but is not in the lookup list, e.g. 99, is overwritten with
				// the MDC found for the row's DRG. An MDC that does not parse is left unchanged.
				if (mdcColIsSet && !MdcList.Contains(mdcValue.ToString()))
				{ // Use MDC if valid, else lookup
					row.Values[config.MdcColumnIndex] = Convert_drgToMDC(row.Values[config.DrgColumnIndex], ver_value.ToString());
				}
				// Example: version 25 moves the DRG text into msdrg_value and clears the DRG
				// input, while version 24 keeps it as drg_value.
				if (ver_value > 24)
				{
					msdrg_value = row.Values[config.DrgColumnIndex];
					row.Values[config.DrgColumnIndex] = null;
				}
				else
				{
					drg_value = row.Values[config.DrgColumnIndex];
					msdrg_value = null;
				}
			}
			else
			{
				if (config.DrgColumnIndex >= 0)
					row.Values[config.DrgColumnIndex] = null;
				msdrg_value = null;
				if (drgVerIsSet)
					row.Values[config.DrgVerColumnIndex] = null;
			}

			// Counted as a warning only; the row is not aborted.
			if (drg_value == null && msdrg_value == null) {			// Neither (Warn)
				Interlocked.Increment(ref config.DrgColumnInfo.Count_of_On_Null_Warnings);
			}
			if (config.DrgVerColumnIndex < 0 || row.Values[config.DrgVerColumnIndex] == null) { // DRGver Invalid (only Warn)
				Interlocked.Increment(ref config.DrgVerColumnInfo.Count_of_On_Null_Warnings);
			}
			
			// Set final DRG values
			if ((ver_value > 24) && drgVerIsSet) {
				if (msdrg_value != null) {	// Set MSDRG
					int tmpInt;
					if (int.TryParse((string)msdrg_value, out tmpInt))
					{
						if(tmpInt < config.MsdrgColumnInfo.minAllowedValue) {
							msdrg_value = DBNull.Value;
							Interlocked.Increment(ref config.MsdrgColumnInfo.Null_Due_To_Int_Value_Less_Than_Min);
						}
						if (tmpInt > config.MsdrgColumnInfo.maxAllowedValue) {
							msdrg_value = DBNull.Value;
							Interlocked.Increment(ref config.MsdrgColumnInfo.Null_Due_To_Int_Value_Greater_Than_Max);
						}
					}
				}
			}
			else {				// Set DRG
				if (drg_value != null) {
					int tmpInt;

					if (int.TryParse((string)drg_value, out tmpInt))
					{
						if (tmpInt < config.DrgColumnInfo.minAllowedValue)
						{
							drg_value = DBNull.Value;
							Interlocked.Increment(ref config.DrgColumnInfo.Null_Due_To_Int_Value_Less_Than_Min);
						}
						if (tmpInt > config.DrgColumnInfo.maxAllowedValue)
						{
							drg_value = DBNull.Value;
							Interlocked.Increment(ref config.DrgColumnInfo.Null_Due_To_Int_Value_Greater_Than_Max);
						}
					}
				
				}
			}
			
			// Set the final values. Order is important:
			row.SetFinalValue(config.MsdrgColumnInfo, msdrg_value ?? DBNull.Value);
			row.SetFinalValue(config.DrgColumnInfo, drg_value ?? DBNull.Value);
		}

		// Convert input DRG value to MDC
		private string Convert_drgToMDC(string drg_value, string drgver_value) {
			if (drg_value == null) 
				return "";
			int ver_value;
			if (!int.TryParse(drgver_value, out ver_value)) 
				return "";
			int drg_int;
			if (!int.TryParse(drg_value, out drg_int)) 
				return "";

			if (ver_value > 24)
				return MSDRG_to_MDC.Item(drg_int.ToString());
			return CMSDRG_to_MDC.Item(drg_int.ToString());
		}

		private void ProcessMappedValues(DataLoaderRow row) {
			// Walks the configured columns in order and stops as soon as the row is aborted,
			// including an abort from SetIcdVersion or SetDrg.
			for (int colPos = 0; colPos < config.Columns.Length; colPos++) {
				if (row.IsAborted) {
					return;
				}
                
				QUALANIX.Models.Column col = config.Columns[colPos];
				if (col.hasMapping) {											// drop column to ignore Big!!!!!!!!	
					// Grab the input value
					int valueIndex = col.columnNumber - 1;

					// POA columns and the other columns are both read through columnNumber - 1.
					if (col.dxPOANum > 0) {                                     // map all POA columns to standard terms Big!!!!!!!!
						ProcessMappedValues_POA(row, col, valueIndex);
					}
					else {
						string val = null;						//get human readable string value
						// Empty or whitespace-free missing input is treated as null. Values that
						// are present are trimmed before any mapping.
						if (row.Values != null && valueIndex < row.Values.Length && row.Values[valueIndex] != null && row.Values[valueIndex].Length > 0) {
							// Trim human read value before mapping.
							val = row.Values[valueIndex].Trim();
						}

						// get null value inverstion
						if (val == null && col.mapping != null && col.mapping.ContainsKey("-NULL-"))
						{
							val = "-NULL-";
						}
						if (val == null) {//get no null value
									// Missing input value
							if (col.isRequired) {
								// Abort rows with missing value for required column
								Interlocked.Increment(ref col.Exclude_Due_To_Empty_Required_Value);
								row.Abort();
								return;
							}
							// Default missing value to a non-null placeholder
							if (col.setNullsToZero) {
								// With setNullsToZero, STRING columns get "" and every other type
								// gets 0.
								if (col.qiDataType == "STRING") {
									row.SetFinalValue(col, "");
								}
								else {
									row.SetFinalValue(col, 0);
								}
							}
							else {
								row.SetFinalValue(col, DBNull.Value);
							}
						}
						else {
							// Data found.
							if (!col.Has_Some_Values) {
								col.Has_Some_Values = true;
							}

							if (col.checkForDecimalPoints) {
								if (val.IndexOf('.') > -1) {
									Interlocked.Increment(ref col.Found_Decimal_In_Value);
								}
							}

							// Other processing of input value
							switch (col.qiDataType) {
								case "STRING":
									ProcessMappedValueOfTypeString(row, col, val);
									break;

								case "DATE":
									ProcessMappedValueOfTypeDate(row, col, val);
									break;

								case "INTEGER":
									ProcessMappedValueOfTypeInt(row, col, val);
									break;

								case "ENUM":
									ProcessMappedValueOfTypeEnum(row, col, val);
									break;

								default:
									break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps present-on-admission codes without trimming. Y and W (either case) become 1, while
		/// E, X, N, U, "1" and a single space become 0. Anything else, including "", becomes DBNull
		/// and is counted. A null input sets nothing and leaves NoPOA untouched.
		/// </summary>
		private void ProcessMappedValues_POA(DataLoaderRow row, QUALANIX.Models.Column col, int valueIndex) {
			string val = row.Values[valueIndex];
			if (val == null)
				return;

			switch (val) {
				case "Y":
					row.SetFinalValue(col, 1);
					break;
				case "y":
					row.SetFinalValue(col, 1);
					break;
				case "E":
					row.SetFinalValue(col, 0);
					break;
				case "e":
					row.SetFinalValue(col, 0);
					break;
				case "X":
					row.SetFinalValue(col, 0);
					break;
				case "x":
					row.SetFinalValue(col, 0);
					break;
				case "1":
					row.SetFinalValue(col, 0);
					break;
				case "W":
					row.SetFinalValue(col, 1);
					break;
				case "w":
					row.SetFinalValue(col, 1);
					break;
				case "N":
					row.SetFinalValue(col, 0);
					break;
				case "n":
					row.SetFinalValue(col, 0);
					break;
				case "U":
					row.SetFinalValue(col, 0);
					break;
				case "u":
					row.SetFinalValue(col, 0);
					break;
				case " ":
					row.SetFinalValue(col, 0);
					break;
				default:  // Null for every other possibility
					row.SetFinalValue(col, DBNull.Value);
					Interlocked.Increment(ref col.Null_Due_To_No_Mapping);
					break;
			}

			// Flips NoPOA off at the first POA column that has any non-null input.
			if (config.NoPOA && row.Values[valueIndex] != null) {
				config.NoPOA = false;
			}
		}

		/// <summary>
		/// Records validation counts but sets the possibly truncated value whatever the checks
		/// find.
		/// </summary>
		private static void ProcessMappedValueOfTypeString(DataLoaderRow row, QUALANIX.Models.Column col, string val) {
			if (col.Failed_To_Find_At_Least_One_Leading_Zero) {
				col.Failed_To_Find_At_Least_One_Leading_Zero = false;
			}

			if (col.isICDCode && val != null) {
				if (!QUALANIX.Validation.ColumnValidation.ValidateICD10Code(col, val)) {
					col.Failed_To_MatchICD10 = true;
					col.Count_of_Failed_ICD10++;
				}
			}

			if (val != null) {
				// Truncate string data that is too long
				if (col.maxStringLength > 0 && val.Length > col.maxStringLength) {
					Interlocked.Increment(ref col.Truncated_Due_To_Data_length);
					val = val.Substring(0, col.maxStringLength);
				}

				if (val.Length < col.minStringLength) {
					Interlocked.Increment(ref col.String_Less_Than_Min_Length);
				}

				if (val.Contains("\"")) {
					Interlocked.Increment(ref col.Quote_Character_Found_In_String);
				}
			}

			row.SetFinalValue(col, (val ?? (object)DBNull.Value));
		}

		/// <summary>
		/// Parsing uses DateTime.TryParse with the current culture. On failure a required column
		/// aborts the row; otherwise only a counter is bumped and no final value is set.
		/// </summary>
		private void ProcessMappedValueOfTypeDate(DataLoaderRow row, QUALANIX.Models.Column col, string val) {
			DateTime dateValue;
			bool dateParsed = DateTime.TryParse(val, out dateValue);
			if (dateParsed) {
				row.SetFinalValue(col, dateValue);
			}
			else {
				// Date format problem
				if (col.isRequired) {
					Interlocked.Increment(ref col.Exclude_Due_To_DateFormat);
					row.Abort();
					return;
				}
				else {
					// Leave it null
					Interlocked.Increment(ref col.Null_Due_To_DateFormat);
				}
			}
		}

		private void ProcessMappedValueOfTypeInt(DataLoaderRow row, QUALANIX.Models.Column col, string val) {
			// First, handle MSDRG handling
			if (col.databaseColumn.Equals("drg", StringComparison.OrdinalIgnoreCase)) {
				return;
			}

			int intValue;
			bool intParsed = int.TryParse(val, out intValue);
			// Example with min 1 and max 9: "12" is gtMax and "abc" is not parsed. A required
			// column then aborts the row; an optional one gets 0 or DBNull depending on
			// setNullsToZero.
			bool gtMax = (intParsed && intValue > col.maxAllowedValue);
			bool ltMin = (intParsed && intValue < col.minAllowedValue);
			bool intParsedAndWithinBounds = (intParsed && !ltMin && !gtMax);
			if (intParsedAndWithinBounds) {
				row.SetFinalValue(col, intValue);
			}
			else {
				// Non-numeric value
				if (!intParsed) {
					if (col.isRequired) {
						Interlocked.Increment(ref col.Exclude_Due_To_Nonnumeric_Required_Value);
					}
					else {
						Interlocked.Increment(ref col.Null_Due_To_Nonnumeric_Value);
					}
				}
				else if (col.isRequired) {
					if (ltMin) {
						Interlocked.Increment(ref col.Exclude_Due_To_Int_Value_Less_Than_Min);
					}
					else {
						Interlocked.Increment(ref col.Exclude_Due_To_Int_Value_Greater_Than_Max);
					}
				}
				else { // null or 0
					if (ltMin) {
						Interlocked.Increment(ref col.Null_Due_To_Int_Value_Less_Than_Min);
					}
					else {
						Interlocked.Increment(ref col.Null_Due_To_Int_Value_Greater_Than_Max);
					}
				}

				if (col.isRequired) {
					row.Abort();
					return;
				}
				else {
					if (col.setNullsToZero) {
						row.SetFinalValue(col, 0);
						return;
					}
					else {						
						row.SetFinalValue(col, DBNull.Value);
					}
				}
			}
		}


		/// <summary>
		/// Mapping values select the outcome. A missing key counts as no mapping; -1 excludes the
		/// row; 0 stores 0 (or aborts if required); 1099 keeps the raw text as the retained value.
		/// Any other value is range-checked and then stored.
		/// </summary>
		private void ProcessMappedValueOfTypeEnum(DataLoaderRow row, QUALANIX.Models.Column col, string val) {
			if (!col.mapping.ContainsKey(val)) {
				// Value not found in the mapping
				Interlocked.Increment(ref col.Null_Due_To_No_Mapping);
				if (col.isRequired) {
					Interlocked.Increment(ref col.Exclude_Due_To_Empty_Required_Value);
					row.Abort();
					return;
				}
				else {
					if (col.setNullsToZero) {
						row.SetFinalValue(col, 0);
						return;
					}
					else {
						row.SetFinalValue(col, DBNull.Value);
						return;
					}
				}
			}

			// Found in mapping
			int databaseValue = (int)col.mapping[val];
			switch (databaseValue) {
				case -1:
					Interlocked.Increment(ref col.Exclude_Due_To_Mapping);
					row.Abort();
					return;

				case 0:
					if (col.isRequired) {
						// "Values for this column are required, so the row is aborted.";
						Interlocked.Increment(ref col.Exclude_Due_To_Empty_Required_Value);
						row.Abort();
						return;
					}
					else {
						//"No values for this column are required, so the field is set to null."
						Interlocked.Increment(ref col.Null_Due_To_Mapping);
						if (col.hasRetainValue) {
							row.SetRetainedValue(col, DBNull.Value);
						}
						row.SetFinalValue(col, 0);
						return;
					}

				case 1099:
					if (col.isRequired) {
						Interlocked.Increment(ref col.Exclude_Due_To_Empty_Required_Value);
						row.Abort();
						return;
					}
					else {
						// The retained raw text is cut to 20 characters, e.g. a 25-character value
						// keeps its first 20.
						if (val.Length > 20)
							val = val.Substring(0, 20);
						row.SetRetainedValue(col, val);						
						row.SetFinalValue(col, 0);
						return;
					}
				default:
					break;
			}

			// Out-of-range mapped values are logged. Optional columns still receive the mapped
			// value below; required ones abort the row.
			if (databaseValue < col.minAllowedValue || databaseValue > col.maxAllowedValue) {
				// create warning info about values outside allowable range
				Interlocked.Increment(ref col.Null_Due_To_No_Mapping);
				global.Logger.Log("Invalid mapping for " + col.targetColumn + "(" + col.minAllowedValue + ", " + col.maxAllowedValue + "): " + val + " -> " + databaseValue);

				if (col.isRequired) {
					Interlocked.Increment(ref col.Exclude_Due_To_Empty_Required_Value);
					row.Abort();
					return;
				}				
			}

			// Use mapped value anyway
			if (col.hasRetainValue) {
				row.SetRetainedValue(col, DBNull.Value);
			}
			row.SetFinalValue(col, databaseValue);			
		}
	}
}
