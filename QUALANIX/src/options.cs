/*
 * Holds the application's user options as public fields with built-in defaults and stores them as
 * named rows in the QI_OPTIONS table, with one value column per type: int_val, bool_val as Y or N,
 * string_val and bigint_val. GetOptionsFromDatabase should run first. It copies each row into its
 * field through a switch on the row name and records every name in a private hashtable. The
 * InsertOrUpdate helpers use that hashtable to choose UPDATE for known names and INSERT for new
 * ones. Each Save method opens its own connection and writes one group of fields through those
 * helpers. CheckDBVersion and UpdateDefaultDBValues work on the database version row and the
 * config files, not on the fields.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using QUALANIX.WinQI.Common;
using QUALANIX.WinQI.DbLoader.Actions;

namespace QUALANIX
{	
	/// <summary>
	/// Persisted fields are paired with a name constant whose text is the exact row name in
	/// QI_OPTIONS. If that text changes, the existing row is no longer matched by the load and the
	/// field keeps its default. Fields hold their initializer values until GetOptionsFromDatabase
	/// overwrites them, and only for rows that exist.
	/// </summary>
	public class Options{
        
        // PRIVATE ONLY USED FOR INSERT/SAVE DETERMINATION
        private Hashtable CurrentDatabaseSettings; // hashtable of what is currently in the database

		// boolean set in GetOptionsFromDatabase to see if we've even pulled the options from the db yet.
		public bool optionsHaveBeenRead = false;

		// public options for generating reports
		public bool CalculateRiskAdjustedRates = false;
		/// <summary>
		/// Unlike the other Calculate flags this starts as true. A stored row with bool_val N turns
		/// it off, and so does one with a NULL bool_val, which loads as false.
		/// </summary>
		public bool CalculateObservedRates = true;
		public bool CalculateSmoothedRates = false;
		public bool CalculateExpectedRates = false;
		public bool CalculateOERatio = false;
		public bool CalculatePopRate = false;

		public bool ApplyCellSuppression = false;
		public bool CalculateConfidenceInterval = false;

		public bool ShowIndicatorsAsColumns = false;
		public bool ShowIndicatorNames = false;

		public bool CalculateStratified = false;

		public bool UsePOARateCalc = true;

		public bool CalculateTotals = true;
		public bool IncludeHeaderInExportedFiles = true;

		public bool UsePovcatRiskAdjustment = false;

		public bool UseTotalPopulation = false;
		public bool ShowGeoNames = false;

		// area population year: how discharge years pick a census year, and the year used by default
		public YearOption YearOption = YearOption.UseDischargeAndDefaultNulls;
		public int DefaultYear = 2017;
	
		// public options for Other stuff
		public string BatchFilename = "";

		/// <summary>
		/// SaveReportingOptionsToDatabase writes this even while ApplyCellSuppression is false, so
		/// the size survives turning suppression off and on again.
		/// </summary>
		public int CellSuppressionSize = 20;
		public int ConfidenceIntervalPercent = 95;
		public int ReportPrecision = 6;
		public int RowPerReportPage = 20;
		/// <summary>
		/// On load only 1, 100, 1000 or 100000 are accepted. Any other stored value is logged and
		/// replaced by 1.
		/// </summary>
		public int RatesPer = 1;
		public string ReportTitle = "";

		// public options for Loading
		public char TextSeparator = ',';

		// see notes in query.cs QueryFlagTimeout=-1 means no timeout. QueryShortTimeout=0 means use the default timeout specified on the connection.
		// QI 3.2.1B Changed - QueryShortTimeout now defaults to 60 seconds.
		public int QueryFlagTimeout = global.DefaultQueryFlagTimeout;	// 12 hours = 3600 * 12 seconds
		/// <summary>
		/// All three timeouts load straight from int_val, so a row whose int_val is NULL sets the
		/// timeout to -1.
		/// </summary>
		public int QueryShortTimeout = global.DefaultQueryShortTimeout;			// 1 minute = 60 seconds
		public int QueryLongTimeout = global.DefaultQueryLongTimeout;		// 10 minutes (10 minutes * 60 seconds)

		public int MaxLogFileSizeBytes = 200000;

		public int MaxIndividualErrorsToLog = 10;
		public int MaxTotalErrorsToLog = 150;
		public int NumRowsBetweenLogMessages = 25000;

		public bool ShowQueriesToLog = false;

		// other public options
		public bool SkipWizardDataLoadWelcome = false;
		public bool SkipWizardReportWelcome = false;

		public int MaxRowsInReadabilityCheck = 1000;
		/// <summary>
		/// Starts from the grouper's default and is overwritten by the stored int, which becomes -1
		/// when int_val is NULL.
		/// </summary>
		public int BirthWeightOption = APRDRG_Grouper.DefaultBirthWeightOption;

		/// <summary>
		/// Has no initializer, so it is false until a stored Show Prediction Module Seeds row sets
		/// it.
		/// </summary>
		public bool ShowSeed;

		// input file and mapping
		public string LoadedInputFilename;
		/// <summary>
		/// Private. SaveLoadedFilenameToDatbase refreshes it from the current mapping and persists
		/// it. ResetModuleStatus and ClearLoadedFilename set it back to null.
		/// </summary>
		private string LoadedInputFileTable;
		public string SelectedInputFilename;
		public string MappingFilename;
		public string LastUploadDateTime; // added for landing app

	    /// <summary>
	    /// In this class FirstRunParm is only read during the load and never saved. The other
	    /// landing-app names below are also written through SaveSingleStringParm or
	    /// SaveLoadedFilenameToDatbase.
	    /// </summary>
	    public const string FirstRunParm = "First Run";       //added for landing app
        public const string LastUploadDateTimeParm = "Last Upload Date Time";  //added for landing app
        public const string LandingAppParm = "Landing App";   //added for landing app
        public const string SkipVersionParm = "Skip Version";      //added for landing app
        /// <summary>
        /// This text sorts before LandingAppParm, and the load relies on that. Rows come back
        /// ordered by name, so showSASUI is already set when the Landing App row is handled.
        /// </summary>
        public const string showSASUIParm = "Custom: Show SAS UI"; //added for landing app make use of combo box visible or not

		private const string LoadedInputFileParm = "Currently Loaded Input Filename";
		private const string LoadedRowsParm = "Currently Loaded Rows";
		/// <summary>
		/// The trailing space is part of the stored row name. Saves and lookups must go through
		/// this constant, not a retyped string.
		/// </summary>
		private const string LoadedInputFileTableParm = "Currently Loaded Input File Table ";

		// mapping file stuff
		private const string DefaultMappingFileParm = "Default Mapping File";
		private const string DefaultInputFileParm = "Default Input File";
		private const string MappingFileSelectedParm = "Mapping File Checked";
		private const string UseMappingAndSkipToLoadParm = "Use Mapping and Skip To Load";

		private const string TextSeparatorParm = "Text Separator";
		private const string ShowIndicatorsAsColumnsParm = "Show Indicators As Columns";
		private const string ShowIndicatorNamesParm = "Show Indicators Names";
		private const string MaxRowsInReadabilityCheckParm = "Maximum rows in readability check";
		private const string BirthWeightOptionParm = "Birth Weight Option";
		private const string MaxHospitalsParm = "Maximum number of Hospitals for selection";
		/// <summary>
		/// This exact text is the stored row name. Changing it would leave previously saved export
		/// directories unread.
		/// </summary>
		private const string ExportDirParm = "Latest Export Dirctory";

		/// <summary>
		/// The two seed rows use bigint_val so that every uint value of Seed1 and Seed2 fits.
		/// </summary>
		private const string ShowSeedParam = "Show Prediction Module Seeds";
		private const string PModSeed1Param = "Prediction Module Seed 1";
		private const string PModSeed2Param = "Prediction Module Seed 2";

		private const string CalculateRiskAdjustedRatesParm = "Calculate Risk Adjusted Rates";
		private const string CalculateObservedRatesParm = "Show Observed Rates";
		private const string CalculateSmoothedRatesParm = "Calculated Smoothed Rates";
		private const string CalculateExpectedRatesParm = "Calculated Expected Rates";
		private const string CalculateOERatioParm = "Calculate OE Ratio";
		private const string CalculatePopRateParm = "Calculate Population Rate";
		public const string UsePovcatRiskAdjustmentParm = "Use POVCAT in Area risk adjustment";

		private const string ApplyCellSuppressionParm = "Apply Cell Suppression";
		private const string CalculateConfidenceIntervalParm = "Calculate Confidence Interval";

		private const string UsePOARateCalcParm = "Use POA rate calculation";
		private const string CellSuppressionSizeParm = "Cell Suppression Size";
		private const string CalculateTotalsParm = "Calculate Totals";
		private const string ConfidenceIntervalPercentParm = "Confidence Interval Percent";
		private const string ReportPrecisionParm = "Digits of Precision";
		private const string UseTotalPopulationParm = "Use Total Population";
		private const string IncludeHeaderInExportedFilesParm = "Include Header In Exported Files";
		private const string ShowGeoNamesParm = "Show Geography Names";
		public const string RatesPerParm = "Rates Per";
		/// <summary>
		/// Both SaveFileOptionsToDatabase and SaveReportingOptionsToDatabase save SkipSplash under
		/// this name.
		/// </summary>
		public const string SkipSpashParm = "Skip Splash Window";
		public const string SkipWizardDataLoadWelcomeParm = "Skip Wizard Welcome Page";
		public const string SkipWizardReportWelcomeParm = "Skip Report Welcome";

		// we can change this constant to an int variable if we want a user to be able to change the column count.
		private const string MaxStageColumns = "Number of Columns in Stage Table";

        private const string FastReadabilityCheckParm = "Fast Readability Check";
        private const string FastReadabilityRowsParm = "Fast Readability Number of Rows";

        private const string QueryLongTimeoutParm = "Long Query Timeout";
        private const string QueryShortTimeoutParm = "Short Query Timeout";
        private const string QueryFlagTimeoutParm = "Flag Query Timeout";
		private const string ShowQueriesToLogParm = "Show Queries To User";

		private const string MaxLogFileSizeBytesParm = "Max Log File Size";
		private const string PortNumberParm = "Port Number";

		private const string IQIModuleGeneratedParm = "IQI Module Generated";
		/// <summary>
		/// The Generated flags are set to false by ResetModuleStatus before each load.
		/// SaveModuleValues persists them when called with "all" or "status".
		/// </summary>
		public bool IQIModuleGenerated = false;
		private const string PSIModuleGeneratedParm = "PSI Module Generated";
		public bool PSIModuleGenerated = false;
		private const string PDIModuleGeneratedParm = "PDI Module Generated";
		public bool PDIModuleGenerated = false;
		private const string PQIModuleGeneratedParm = "PQI Module Generated";
		public bool PQIModuleGenerated = false;

		private const string IQIModuleSelectedParm = "IQI Module Selected";
		private const string PSIModuleSelectedParm = "PSI Module Selected";
		private const string PDIModuleSelectedParm = "PDI Module Selected";
		private const string PQIModuleSelectedParm = "PQI Module Selected";

		private const string MaxIndividualErrorsToLogParm = "Max Individual Errors To Log";
		private const string MaxTotalErrorsToLogParm = "Max Total Errors To Log";
		private const string NumRowsBetweenLogMessagesParm = "Rows Loaded Between Log Messages";
		public const string ExportDischargeDataParm = "Export Discharge Data";
		public const string ExportProcsAndDiagsParm = "ExportProcsAndDiags";
		public const string ExportIndicatorFlagsParm = "Export Indicator Flags";
		public const string ExportComorbiditiesParm = "Export Comorbidities";
		public const string ExportExpectedRatesParm = "Export Expected Rates";
		public const string ExportPatientIdParm = "Export Patient Id";
		public const string ExportTempFlagsParm = "Export Temp Flags";
		public const string ExportPOAFlagsParm = "Export POA Flags";

		/// <summary>
		/// The five web make-flags use bool_val and the six directory rows below use string_val.
		/// SaveWebReportOptionsToDatabase writes all eleven.
		/// </summary>
		public const string WebMakeRootParm = "Make web root directory files";
		public const string WebMakePageElementsParm = "Make web page elements files";
		public const string WebMakeIndicatorDefsParm = "Make web indicator definitions files";
		public const string WebMakeImagesParm = "Make web image files";
		public const string WebMakeHospitalFilesParm = "Make web hospital data files";
		
		public const string WebSaveAsDirParm = "Web save as directory";
		public const string WebRootDirParm = "Web root directory";
		public const string WebPageElementsDirParm = "Web page elements directory";
		public const string WebIndicatorDefsDirParm = "Web indicator defs directory";
		public const string WebImageDirParm = "Web image directory";
		public const string WebHospitalFilesDirParm = "Web hospital data directory";

        /// <summary>
        /// All five web output flags start as true until stored rows say otherwise.
        /// </summary>
        public bool WebMakeRoot = true;
        public bool WebMakePageElements = true;
        public bool WebMakeIndicatorDefs = true;
        public bool WebMakeImages = true;
        public bool WebMakeHospitalFiles = true;

        public string WebSaveAsDir = "C:\\Program Files\\Example Agency\\Quality Indicators\\/website";
        /// <summary>
        /// The directory strings are replaced by the stored string on load. A NULL string_val makes
        /// the field null rather than keeping these defaults.
        /// </summary>
        public string WebRootDir = "/";
        public string WebPageElementsDir = "/page_elements";
        public string WebIndicatorDefsDir = "/indicators";
        public string WebImageDir = "/images";
        public string WebHospitalFilesDir = "/hospital_data";

		public bool SkipSplash = true;

		/// <summary>
		/// Stored under MaxHospitalsParm and saved with the program options. A NULL int_val loads
		/// as -1.
		/// </summary>
		public int MaxHosptitalsCheck = 900;

		/// <summary>
		/// Seeds are read from bigint_val and cast to uint, and a NULL bigint_val gives 0.
		/// </summary>
		public uint Seed1 = 1;
		public uint Seed2 = 1;

		// ReSharper disable once InconsistentNaming
		public int LoadedRows = -1;
		/// <summary>
		/// ResetModuleStatus sets this to true before the load, and then the First Run row
		/// overrides it if present.
		/// </summary>
		public bool FirstRun = true;
        /// <summary>
        /// Wherever this class changes SkipVersion and SavedSkipVersion, it sets both to the same
        /// value: on load and in SaveSingleStringParm.
        /// </summary>
        public string SkipVersion = "2018.0.1"; // added for landing app
        public string SavedSkipVersion = "2018.0.1"; // added for landing app
        /// <summary>
        /// On load this takes the stored string only when showSASUI is already true. Otherwise the
        /// current value stays.
        /// </summary>
        public string LandingApp = "WinQI"; // added for landing app

        // export dir
		public string ExportDirPath;

		// program options
		public bool ExportDischargeData = true;
		public bool ExportProcsAndDiags = true;
		public bool ExportIndicatorFlags = true;
		public bool ExportPOA;
		public bool ExportPOAFlags;
		public bool ExportComorbidities;
		public bool ExportExpectedRates;
		public bool ExportPatientId;
		public bool ExportTempFlags;
		/// <summary>
		/// Besides its own use, this flag decides whether the load accepts the stored Landing App
		/// string.
		/// </summary>
		public bool showSASUI; // added by landing app enhancement
        public int PortNumber = 8080;

		/// <summary>
		/// The Selected flags start as true and ResetModuleStatus sets them to true again.
		/// SaveModuleValues persists them when called with "all" or "select".
		/// </summary>
		public bool IQIModuleSelected = true;
		public bool PSIModuleSelected = true;
		public bool PDIModuleSelected = true;
		public bool PQIModuleSelected = true;

		/// <summary>
		/// Starts with an empty hashtable that lacks the Read Settings marker. The InsertOrUpdate
		/// helpers therefore log an error if a save runs before GetOptionsFromDatabase.
		/// </summary>
		public Options(){
			CurrentDatabaseSettings = new Hashtable();
		}

		/// <summary>
		/// Puts the loaded-file and module fields back to a fresh state before the rows are
		/// applied. Any of these rows absent from QI_OPTIONS then ends up at these values instead
		/// of whatever was in memory. LoadedRows becomes 0 here, not the field's initial -1.
		/// Nothing is written to the database.
		/// </summary>
		public void ResetModuleStatus() {

			this.FirstRun = true;
			this.LoadedInputFilename = null;
			this.LoadedInputFileTable = null;
			this.LoadedRows = 0;
			this.LastUploadDateTime = null; // added for landing app;
			this.IQIModuleGenerated = false;
			this.PSIModuleGenerated = false;
			this.PDIModuleGenerated = false;
			this.PQIModuleGenerated = false;

			IQIModuleSelected = true;
			PSIModuleSelected = true;
			PDIModuleSelected = true;
			PQIModuleSelected = true;

		}

		/// <summary>
		/// Succeeds at most once per instance, because optionsHaveBeenRead is set only after the
		/// reader loop completes. A SqlException shows the message, leaves the flag false and
		/// leaves any fields already assigned, so the next call reads again.
		/// </summary>
		public void GetOptionsFromDatabase(){
			if (this.optionsHaveBeenRead) {
                return;
            }
            // The connection string comes from global.ExtractStringFromSS applied to the stored
            // secure string. Every Save method builds its connection the same way.
            SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
		    try
			{
				conn.Open();
                // The reset comes after Open succeeds, so a connection failure leaves the
                // in-memory module state as it was.
                ResetModuleStatus();
				
				// upper(bool_val) lets a lower-case y count as true. The order by name fixes the
				// sequence in which the switch below sees rows, which the Landing App case depends
				// on.
				SqlCommand cmd = new SqlCommand("SELECT name, int_val, upper(bool_val), string_val, bigint_val FROM QI_OPTIONS order by name", conn);
				SqlDataReader sqlReader  = cmd.ExecuteReader();
				// Each read replaces the previous table. The Read Settings marker is what the
				// helpers test to know a read happened. A QI_OPTIONS row actually named Read
				// Settings would collide with it on Add.
				CurrentDatabaseSettings = new Hashtable();
				CurrentDatabaseSettings.Add("Read Settings", "Y");
				while(sqlReader.Read())
				{
					string option_name = sqlReader.GetString(0);
					// NULL columns map to fixed fallbacks: false for bool, -1 for int, null for
					// string and 0 for bigint. Each case below takes the variable matching its
					// column, so a bool option with a NULL bool_val loads as false.
					bool b_value = sqlReader.IsDBNull(2) ? false : sqlReader.GetString(2) == "Y";
					int i_value = sqlReader.IsDBNull(1) ? -1 : sqlReader.GetInt32(1);
					string s_value = sqlReader.IsDBNull(3) ? null : sqlReader.GetString(3);
					long bi_value = sqlReader.IsDBNull(4) ? 0 : (long) sqlReader.GetInt64(4);
					
					// for char values
					char c_value = ',';
					// Takes the first character of string_val, so a stored "|" gives '|' and a
					// stored ";x" gives ';'. A NULL or empty string keeps the comma.
					if (s_value != null && s_value.Length > 0)
						c_value = s_value[0];

					// Every row name is recorded, even names no case handles, so later saves
					// UPDATE those rows instead of inserting them. Hashtable.Add throws
					// ArgumentException for a name already present, and the SqlException handler
					// below does not catch that.
					CurrentDatabaseSettings.Add(sqlReader.GetString(0), sqlReader.GetString(0));
					switch (option_name) {
						case FirstRunParm:
							FirstRun = b_value;
							break;
                        case LastUploadDateTimeParm:
                            LastUploadDateTime = s_value;
                            break;

                        case showSASUIParm: //added to show SAS UI
                            showSASUI = b_value;
                        break; 

                            
                        case LandingAppParm: //added for landing app
                            // Suppose Custom: Show SAS UI is stored as Y. That row is read before
                            // Landing App because C sorts before L, so showSASUI is true here and
                            // LandingApp takes the stored string. If that row is N or absent,
                            // LandingApp keeps its value.
                            LandingApp = showSASUI ? (s_value == null ? null: s_value.ToString()) : LandingApp;
                                
                            break;

                        case SkipVersionParm: // added for landing app
                            SkipVersion = s_value;
                            SavedSkipVersion = s_value; //make same as we are reading from database.
                            break;

                        case SkipSpashParm:
							SkipSplash = b_value;
							break;
						case SkipWizardDataLoadWelcomeParm:
							SkipWizardDataLoadWelcome = b_value;
							break;
						
						case MaxStageColumns:
							// Writes straight into global.MAXCOLS instead of a field of this
							// class.
							global.MAXCOLS = i_value;
							break;
						
						// input file stuff
						case LoadedInputFileParm:
							LoadedInputFilename = s_value;
							break;
						case LoadedInputFileTableParm:
							LoadedInputFileTable = s_value;
						    break;
						case LoadedRowsParm:
							LoadedRows = i_value;
							break;

						// mapping stuff
						case DefaultMappingFileParm:
							MappingFilename = s_value;
							break;
						case MappingFileSelectedParm:
							// The two mapping flags live on global, and SaveFileOptionsToDatabase
							// writes them back from there.
							global.DataMappingIsPredefined = b_value;
							break;
						case UseMappingAndSkipToLoadParm:
							global.UseOptionsFileAndSkipScreens = b_value;
							break;
						case DefaultInputFileParm:
							SelectedInputFilename = s_value;
							break;
						case MaxRowsInReadabilityCheckParm:
							MaxRowsInReadabilityCheck = i_value;
							break;
						case BirthWeightOptionParm:
							BirthWeightOption = i_value;
							break;
						case ShowSeedParam:
							ShowSeed = b_value;
							break;
						case PModSeed1Param:
							// Because the value was saved as bigint, casting back to uint recovers
							// anything SaveProgramOptions wrote. For example, 4000000000
							// round-trips unchanged.
							Seed1 = (uint) bi_value;
							break;
						case PModSeed2Param:
							Seed2 = (uint) bi_value;
							break;
						case ExportDirParm:
							ExportDirPath = s_value;
							break;
						case MaxHospitalsParm:
							MaxHosptitalsCheck = i_value;
							break;

						// program options
						case TextSeparatorParm:
							TextSeparator = c_value;
							break;
						case QueryFlagTimeoutParm:
							QueryFlagTimeout = i_value;
                            break;
                        case QueryLongTimeoutParm:
                            QueryLongTimeout = i_value;
                            break;
                        case QueryShortTimeoutParm:
                            QueryShortTimeout = i_value;
                            break;
						case MaxLogFileSizeBytesParm:
							MaxLogFileSizeBytes = i_value;
							break;
						case ShowQueriesToLogParm:
							ShowQueriesToLog = b_value;
							break;
						case PortNumberParm:
						    PortNumber = i_value;
						    break;

						// module done flags
						case IQIModuleGeneratedParm:
							IQIModuleGenerated = b_value;
							break;
						case PSIModuleGeneratedParm:
							PSIModuleGenerated = b_value;
							break;
						case PDIModuleGeneratedParm:
							PDIModuleGenerated = b_value;
							break;
						case PQIModuleGeneratedParm:
							PQIModuleGenerated = b_value;
							break;
						case IQIModuleSelectedParm:
							IQIModuleSelected = b_value;
							break;
						case PSIModuleSelectedParm:
							PSIModuleSelected = b_value;
							break;
						case PDIModuleSelectedParm:
							PDIModuleSelected = b_value;
							break;
						case PQIModuleSelectedParm:
							PQIModuleSelected = b_value;
							break;

						// export options
						case ExportComorbiditiesParm:
							ExportComorbidities = b_value;
							break;
						case ExportDischargeDataParm:
							ExportDischargeData = b_value;
							break;
						case ExportExpectedRatesParm:
							ExportExpectedRates = b_value;
							break;
						case ExportIndicatorFlagsParm:
							ExportIndicatorFlags = b_value;
							break;
						case ExportPOAFlagsParm:
							ExportPOAFlags = b_value;
							break;
						case ExportProcsAndDiagsParm:
							ExportProcsAndDiags = b_value;
							break;		
						case ExportPatientIdParm:
							ExportPatientId = b_value;
							break;
						case ExportTempFlagsParm:
							ExportTempFlags = b_value;
							break;
						
						// reporting Options
						case CalculateRiskAdjustedRatesParm:
							CalculateRiskAdjustedRates = b_value;
							break;			
						case CalculateObservedRatesParm:
							CalculateObservedRates = b_value;
							break;		
						case UseTotalPopulationParm:
							UseTotalPopulation = b_value;
							break;
						case ShowGeoNamesParm:
							ShowGeoNames = b_value;
							break;
						case CalculateSmoothedRatesParm:
							CalculateSmoothedRates = b_value;
							break;			
						case CalculateExpectedRatesParm:
							CalculateExpectedRates = b_value;
							break;			
						case CalculateOERatioParm:
							CalculateOERatio = b_value;
							break;			
						case CalculatePopRateParm:
							CalculatePopRate = b_value;
							break;				
						case CalculateTotalsParm:
							CalculateTotals = b_value;
							break;
						case ApplyCellSuppressionParm:
							ApplyCellSuppression = b_value;
							break;			
						case CalculateConfidenceIntervalParm:
							CalculateConfidenceInterval = b_value;
							break;			
						case UsePOARateCalcParm:
							UsePOARateCalc = b_value;
							break;			
						case CellSuppressionSizeParm:
							// This is the only int option that ignores a NULL int_val: the
							// resulting -1 leaves the default of 20 in place, while other int
							// options take the -1.
							if (i_value != -1)
								CellSuppressionSize = i_value;
							break;			
						case ShowIndicatorsAsColumnsParm:
							ShowIndicatorsAsColumns = b_value;
							break;
						case ShowIndicatorNamesParm:
							ShowIndicatorNames = b_value;
							break;
						case ReportPrecisionParm:
							ReportPrecision = i_value;
							break;
						case IncludeHeaderInExportedFilesParm:
							IncludeHeaderInExportedFiles = b_value;
							break;
						case UsePovcatRiskAdjustmentParm:
							UsePovcatRiskAdjustment = b_value;
							break;
						
						// other
						case ConfidenceIntervalPercentParm:
							ConfidenceIntervalPercent = i_value;
							break;
						
						case MaxIndividualErrorsToLogParm:
							MaxIndividualErrorsToLog = i_value;
							break;			
						case MaxTotalErrorsToLogParm:
							MaxTotalErrorsToLog = i_value;
							break;			
						case NumRowsBetweenLogMessagesParm:
							NumRowsBetweenLogMessages = i_value;
							break;			

						// web report options
						case WebMakeRootParm:
							WebMakeRoot = b_value;
							break;
						case WebMakePageElementsParm:
							WebMakePageElements = b_value;
							break;
						case WebMakeIndicatorDefsParm:
							WebMakeIndicatorDefs = b_value;
							break;
						case WebMakeImagesParm:
							WebMakeImages = b_value;
							break;
						case WebMakeHospitalFilesParm:
							WebMakeHospitalFiles = b_value;
							break;
						case WebSaveAsDirParm:
							WebSaveAsDir = s_value;
							break;
						case WebRootDirParm:
							WebRootDir = s_value;
							break;
						case WebPageElementsDirParm:
							WebPageElementsDir = s_value;
							break;
						case WebIndicatorDefsDirParm:
							WebIndicatorDefsDir = s_value;
							break;
						case WebImageDirParm:
							WebImageDir = s_value;
							break;
						case WebHospitalFilesDirParm:
							WebHospitalFilesDir = s_value;
							break;

						case RatesPerParm:
							RatesPer = i_value;
							// For example, a stored 500 fails all four comparisons, is logged and
							// becomes 1. A NULL int_val reads as -1 and is likewise logged and
							// reset to 1.
							if (RatesPer != 1 && RatesPer != 100 && RatesPer != 1000 && RatesPer != 100000) {
								global.Logger.Log("Invalid 'Rates Per' parameter: " + RatesPer + ".  Setting to 1.");
								RatesPer = 1;
							}
							break;
						case SkipWizardReportWelcomeParm:
							SkipWizardReportWelcome = b_value;
							break;

                    }
                }

				// The reader is closed before the flag is set. If Read throws, closing the
				// connection in finally is what ends it.
				if (sqlReader != null && !sqlReader.IsClosed)
					sqlReader.Close();

				this.optionsHaveBeenRead = true;
			}
			catch(SqlException e)
			{
				global.Logger.ShowError(e.Message);
			}
			finally{
				// Only an open connection is closed, so a failed Open skips the close.
				if (conn != null && conn.State == System.Data.ConnectionState.Open)
					conn.Close();
			}

            // for debugging, change to bypass default skipping of splash and wizard screens
            if (debug.debugDefaultSkipSplashes) {
				// This override runs after every call that gets past the early return, even when
				// the read failed. It changes memory only, and the stored rows change only when a
				// later save writes these flags.
				SkipSplash = true;
				SkipWizardDataLoadWelcome = true;
				SkipWizardReportWelcome = true;
			}
		}


	    /// <summary>
	    /// Returns an empty string when the database at dsn has a DB Version string_val equal to
	    /// 2018.0.1, ignoring case, and the fixed incompatibility message otherwise. Any exception
	    /// from Open, from ValidatePrerequisites.StandaloneValidate or from the query becomes that
	    /// same message, so callers only need to test for an empty result. It uses the passed dsn
	    /// instead of the stored secure string and touches no fields.
	    /// </summary>
	    public string CheckDBVersion(string dsn)
	    {
            string msg = "";
            string dbVerStr = "";

            using (SqlConnection conn = new SqlConnection(dsn))
            {
                try
                {
                    conn.Open();
                    QUALANIX.WinQI.DbLoader.Actions.ValidatePrerequisites.StandaloneValidate(dsn);
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        string sqlstr = "SELECT [string_val] FROM [qi_options] WHERE [name] ='DB Version';";
                        cmd.CommandText = sqlstr;
                        using (SqlDataReader datarowreader = cmd.ExecuteReader())
                        {
                            // If several DB Version rows exist, the last one read wins. With none,
                            // dbVerStr stays empty and the comparison fails.
                            while (datarowreader.Read())
                            {
                                dbVerStr = datarowreader.IsDBNull(0) ? "" : datarowreader[0].ToString();
                            }

                        }

                        if (!dbVerStr.Equals("2018.0.1", StringComparison.OrdinalIgnoreCase))
                        {
                            msg = "Unable to connect to the database. The currently connected database is either not compatible with the application or not correctly set up. Click ok to either create a new database or connect to a compatible database for this version (if already created previously).";
                        }
                    }

                }
                catch (Exception)
                {
                    msg = "Unable to connect to the database. The currently connected database is either not compatible with the application or not correctly set up. Click ok to either create a new database or connect to a compatible database for this version (if already created previously).";
                }

            }

            return msg;
        }


        /// <summary>
        /// Sets INIDB_SETUP to "1" in the file named by CONFIGKEY_FILE and reads the five SQL
        /// Server keys and that flag from it. It then writes all six values to the file named by
        /// DEFAULTCONFIGKEY_FILE and finishes by initializing with CONFIGKEY_FILE again. The
        /// Initialize calls decide which file the GetKeyValue and UpdateValue calls between them
        /// use, so their order matters, and the last one returns to CONFIGKEY_FILE for whatever
        /// runs next.
        /// </summary>
        public void UpdateDefaultDBValues()
        {
            QUALANIX.WinQI.Common.ConfigFile.Initialize(QUALANIX.WinQI.Common.Global.CONFIGKEY_FILE);

            QUALANIX.WinQI.Common.ConfigFile.UpdateValue("INIDB_SETUP", "1");

            String strSQLSERVER_SERVER = QUALANIX.WinQI.Common.ConfigFile.GetKeyValue("IS_SQLSERVER_SERVER");
            String strSQLSERVER_DATABASE = QUALANIX.WinQI.Common.ConfigFile.GetKeyValue("IS_SQLSERVER_DATABASE");
            String strSQLSERVER_AUTHENTICATION = QUALANIX.WinQI.Common.ConfigFile.GetKeyValue("IS_SQLSERVER_AUTHENTICATION");
            String strSQLSERVER_USERNAME = QUALANIX.WinQI.Common.ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME");
            String strSQLSERVER_PASSWORD = QUALANIX.WinQI.Common.ConfigFile.GetKeyValue("IS_SQLSERVER_PASSWORD");
            // Read after the update to "1" above, so the value copied to the default file reflects
            // that update.
            String strDATABASE = QUALANIX.WinQI.Common.ConfigFile.GetKeyValue("INIDB_SETUP");

            QUALANIX.WinQI.Common.ConfigFile.Initialize(QUALANIX.WinQI.Common.Global.DEFAULTCONFIGKEY_FILE);

            QUALANIX.WinQI.Common.ConfigFile.UpdateValue("IS_SQLSERVER_SERVER", strSQLSERVER_SERVER);
            QUALANIX.WinQI.Common.ConfigFile.UpdateValue("IS_SQLSERVER_DATABASE", strSQLSERVER_DATABASE);
            QUALANIX.WinQI.Common.ConfigFile.UpdateValue("IS_SQLSERVER_AUTHENTICATION", strSQLSERVER_AUTHENTICATION);
            QUALANIX.WinQI.Common.ConfigFile.UpdateValue("IS_SQLSERVER_USERNAME", strSQLSERVER_USERNAME);
            QUALANIX.WinQI.Common.ConfigFile.UpdateValue("IS_SQLSERVER_PASSWORD", strSQLSERVER_PASSWORD);
            QUALANIX.WinQI.Common.ConfigFile.UpdateValue("INIDB_SETUP", strDATABASE);

            QUALANIX.WinQI.Common.ConfigFile.Initialize(QUALANIX.WinQI.Common.Global.CONFIGKEY_FILE);
        }

        /// <summary>
        /// Uses the caller's open connection and leaves it open. It refreshes LoadedInputFileTable
        /// from global.CurrentMapping when one exists; otherwise it shows an error and saves the
        /// previous value. It then writes the filename, table, last upload time and row count. Any
        /// exception, not only SqlException, is shown and swallowed, so a failed write skips the
        /// remaining writes and the hashtable updates.
        /// </summary>
        public void SaveLoadedFilenameToDatbase(SqlConnection conn)
		{
			global.Logger.Log("Saving default input file = " + SelectedInputFilename);
			try
			{
				if(global.CurrentMapping == null)
				{
					global.Logger.ShowError("No current mapping in SaveLoadedFilename()");
				}
				else
				{
					this.LoadedInputFileTable = global.CurrentMapping.GetInputFileTable();
				}

				// save loaded filename
				InsertOrUpdateStringOption(conn, LoadedInputFileParm, LoadedInputFilename);
				InsertOrUpdateStringOption(conn, LoadedInputFileTableParm, LoadedInputFileTable);
				InsertOrUpdateStringOption(conn, LastUploadDateTimeParm, LastUploadDateTime); // landing app

                InsertOrUpdateIntOption(conn, LoadedRowsParm, LoadedRows);

				// update hashtable
				CurrentDatabaseSettings[LoadedRowsParm] = LoadedRows;
				CurrentDatabaseSettings[LoadedInputFileParm] = SelectedInputFilename;
				CurrentDatabaseSettings[LoadedInputFileTableParm] = LoadedInputFileTable;
				CurrentDatabaseSettings[LastUploadDateTimeParm] = LastUploadDateTime; // added for landing app
			}
			catch(Exception ex)
			{
				global.Logger.ShowError(ex);
			}
		}

		/// <summary>
		/// Clears the loaded-file fields in memory and writes the cleared values: NULL string_val
		/// for filename and table, and 0 for the row count. LastUploadDateTime is left as it is.
		/// Exceptions propagate to the caller, which also owns the connection.
		/// </summary>
		public void ClearLoadedFilename(SqlConnection conn)
		{
			LoadedInputFilename = null;
			LoadedInputFileTable = null;
			LoadedRows = 0;

			// save loaded filename
			InsertOrUpdateStringOption(conn, LoadedInputFileParm, LoadedInputFilename);
			InsertOrUpdateStringOption(conn, LoadedInputFileTableParm, LoadedInputFileTable);
			InsertOrUpdateIntOption(conn, LoadedRowsParm, LoadedRows);

			// update hashtable
			CurrentDatabaseSettings[LoadedRowsParm] = LoadedRows;
			CurrentDatabaseSettings[LoadedInputFileParm] = SelectedInputFilename;
			CurrentDatabaseSettings[LoadedInputFileTableParm] = LoadedInputFileTable;
		}

		/// <summary>
		/// Opens its own connection and writes the splash and data-load welcome flags, the default
		/// input and mapping file names, and the two mapping flags kept on global. A SqlException
		/// is shown to the user and the remaining writes are skipped.
		/// </summary>
		public void SaveFileOptionsToDatabase(){
			global.Logger.Log("saving file options to database");
			try
			{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
				conn.Open();

				InsertOrUpdateBoolOption(conn, SkipSpashParm, SkipSplash);
				InsertOrUpdateBoolOption(conn, SkipWizardDataLoadWelcomeParm, SkipWizardDataLoadWelcome);

				// Save the current input file and current mapping information.
				InsertOrUpdateStringOption(conn, DefaultInputFileParm, SelectedInputFilename);
				// Reads MappingFilename through global.options instead of this instance. It saves
				// this instance's value only when the two are the same object.
				InsertOrUpdateStringOption(conn, DefaultMappingFileParm, global.options.MappingFilename);
				InsertOrUpdateBoolOption(conn, MappingFileSelectedParm, global.DataMappingIsPredefined);
				InsertOrUpdateBoolOption(conn, UseMappingAndSkipToLoadParm, global.UseOptionsFileAndSkipScreens);
				
				conn.Close();
			}
			catch(SqlException ex)
			{
				global.Logger.ShowError(ex);
			}
		}

		/// <summary>
		/// Writes the loading, timeout, logging, hospital limit, seed and port options. Each int
		/// UPDATE matches no row when the stored value already equals the new one, so unchanged
		/// rows are not rewritten.
		/// </summary>
		public void SaveProgramOptions(){
			
			try
			{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
				conn.Open();

				// The separator is stored as a one-character string, and the load reads it back by
				// taking its first character.
				InsertOrUpdateStringOption(conn, TextSeparatorParm, TextSeparator.ToString());
				InsertOrUpdateIntOption(conn, QueryFlagTimeoutParm, QueryFlagTimeout);
                InsertOrUpdateIntOption(conn, QueryLongTimeoutParm, QueryLongTimeout);
                InsertOrUpdateIntOption(conn, QueryShortTimeoutParm, QueryShortTimeout);
                InsertOrUpdateIntOption(conn, MaxRowsInReadabilityCheckParm, MaxRowsInReadabilityCheck);
                InsertOrUpdateIntOption(conn, BirthWeightOptionParm, BirthWeightOption);
				InsertOrUpdateIntOption(conn, MaxLogFileSizeBytesParm, MaxLogFileSizeBytes);
				InsertOrUpdateBoolOption(conn, ShowQueriesToLogParm, ShowQueriesToLog);
				InsertOrUpdateIntOption(conn, MaxIndividualErrorsToLogParm, MaxIndividualErrorsToLog);
				InsertOrUpdateIntOption(conn, MaxTotalErrorsToLogParm, MaxTotalErrorsToLog);
				InsertOrUpdateIntOption(conn, NumRowsBetweenLogMessagesParm, NumRowsBetweenLogMessages);
				InsertOrUpdateIntOption(conn, MaxHospitalsParm, MaxHosptitalsCheck);

				InsertOrUpdateBoolOption(conn, ShowSeedParam, ShowSeed);
				// Seeds go through the bigint helper, which widens the uint to long, so values
				// above int.MaxValue are stored without turning negative.
				InsertOrUpdateBigIntOption(conn, PModSeed1Param, Seed1);
				InsertOrUpdateBigIntOption(conn, PModSeed2Param, Seed2);
				InsertOrUpdateIntOption(conn, PortNumberParm, PortNumber);

				conn.Close();
			}
			catch(SqlException ex)
			{
				global.Logger.ShowError(ex);
			}
		}		

		/// <summary>
		/// option chooses the group. "status" writes the four Generated flags, "select" writes the
		/// four Selected flags, and "all" writes both. Any other string, including a different
		/// case, opens and closes a connection and writes nothing.
		/// </summary>
		public void SaveModuleValues(string option) {
			try
			{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
				conn.Open();

				if (option == "all" || option == "status") {
					InsertOrUpdateBoolOption(conn, IQIModuleGeneratedParm, IQIModuleGenerated);
					InsertOrUpdateBoolOption(conn, PSIModuleGeneratedParm, PSIModuleGenerated);
					InsertOrUpdateBoolOption(conn, PDIModuleGeneratedParm, PDIModuleGenerated);
					InsertOrUpdateBoolOption(conn, PQIModuleGeneratedParm, PQIModuleGenerated);
				}
				if (option == "all" || option == "select") {
					InsertOrUpdateBoolOption(conn, IQIModuleSelectedParm, IQIModuleSelected);
					InsertOrUpdateBoolOption(conn, PSIModuleSelectedParm, PSIModuleSelected);
					InsertOrUpdateBoolOption(conn, PDIModuleSelectedParm, PDIModuleSelected);
					InsertOrUpdateBoolOption(conn, PQIModuleSelectedParm, PQIModuleSelected);
				}

				conn.Close();
			}
			catch(SqlException ex)
			{
				global.Logger.ShowError(ex);
			}
		}

		/// <summary>
		/// Writes the eight export flags that the load reads back. ExportPOA is not among them.
		/// </summary>
		public void SaveExportOptionsToDatabase()
		{
			try
			{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
				conn.Open();
				InsertOrUpdateBoolOption(conn, ExportComorbiditiesParm, ExportComorbidities);
				InsertOrUpdateBoolOption(conn, ExportDischargeDataParm, ExportDischargeData);
				InsertOrUpdateBoolOption(conn, ExportExpectedRatesParm, ExportExpectedRates);
				InsertOrUpdateBoolOption(conn, ExportIndicatorFlagsParm, ExportIndicatorFlags);
				InsertOrUpdateBoolOption(conn, ExportPOAFlagsParm, ExportPOAFlags);
				InsertOrUpdateBoolOption(conn, ExportProcsAndDiagsParm, ExportProcsAndDiags);
				InsertOrUpdateBoolOption(conn, ExportTempFlagsParm, ExportTempFlags);
				InsertOrUpdateBoolOption(conn, ExportPatientIdParm, ExportPatientId);
				conn.Close();
			}
			catch(SqlException ex)
			{
				global.Logger.ShowError(ex);
			}
		}

	/// <summary>
	/// Writes the report settings that the load handles in its reporting section, plus SkipSplash
	/// and SkipWizardReportWelcome. RatesPer is saved as it stands; only the load checks it against
	/// the allowed values.
	/// </summary>
	public void SaveReportingOptionsToDatabase(){
		
		try
		{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
			conn.Open();
			InsertOrUpdateBoolOption(conn, SkipSpashParm, SkipSplash);

			InsertOrUpdateBoolOption(conn, CalculateRiskAdjustedRatesParm, CalculateRiskAdjustedRates);			
			InsertOrUpdateBoolOption(conn, CalculateObservedRatesParm, CalculateObservedRates);			
			InsertOrUpdateBoolOption(conn, CalculateSmoothedRatesParm, CalculateSmoothedRates);			
			InsertOrUpdateBoolOption(conn, CalculateExpectedRatesParm, CalculateExpectedRates);			
			InsertOrUpdateBoolOption(conn, CalculateOERatioParm, CalculateOERatio);			
			InsertOrUpdateBoolOption(conn, CalculatePopRateParm, CalculatePopRate);
			InsertOrUpdateBoolOption(conn, ApplyCellSuppressionParm, ApplyCellSuppression);			
			InsertOrUpdateBoolOption(conn, CalculateConfidenceIntervalParm, CalculateConfidenceInterval);			
			InsertOrUpdateBoolOption(conn, UsePOARateCalcParm, UsePOARateCalc);
			InsertOrUpdateIntOption(conn, ConfidenceIntervalPercentParm, ConfidenceIntervalPercent);			
			InsertOrUpdateIntOption(conn, CellSuppressionSizeParm, CellSuppressionSize);			
			InsertOrUpdateIntOption(conn, ReportPrecisionParm, ReportPrecision);
			InsertOrUpdateBoolOption(conn, SkipWizardReportWelcomeParm, SkipWizardReportWelcome);
			InsertOrUpdateBoolOption(conn, ShowIndicatorsAsColumnsParm, ShowIndicatorsAsColumns);
			InsertOrUpdateBoolOption(conn, ShowIndicatorNamesParm, ShowIndicatorNames);
			InsertOrUpdateIntOption(conn, RatesPerParm, RatesPer);
			InsertOrUpdateBoolOption(conn, UseTotalPopulationParm, UseTotalPopulation);
			InsertOrUpdateBoolOption(conn, ShowGeoNamesParm, ShowGeoNames);
			InsertOrUpdateBoolOption(conn, IncludeHeaderInExportedFilesParm, IncludeHeaderInExportedFiles);
			InsertOrUpdateBoolOption(conn, UsePovcatRiskAdjustmentParm, UsePovcatRiskAdjustment);
			
			conn.Close();
		}
		catch(SqlException ex)
		{
			global.Logger.ShowError(ex);
		}
	}

	/// <summary>
	/// Writes the five web make-flags and six directory strings. A null directory is stored as NULL
	/// and loads back as null.
	/// </summary>
	public void SaveWebReportOptionsToDatabase()
	{
		try
		{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
			conn.Open();
			InsertOrUpdateBoolOption(conn, WebMakeRootParm, WebMakeRoot);
			InsertOrUpdateBoolOption(conn, WebMakePageElementsParm, WebMakePageElements);
			InsertOrUpdateBoolOption(conn, WebMakeIndicatorDefsParm, WebMakeIndicatorDefs);
			InsertOrUpdateBoolOption(conn, WebMakeImagesParm, WebMakeImages);
			InsertOrUpdateBoolOption(conn, WebMakeHospitalFilesParm, WebMakeHospitalFiles);
			InsertOrUpdateStringOption(conn, WebSaveAsDirParm, WebSaveAsDir);
			InsertOrUpdateStringOption(conn, WebRootDirParm, WebRootDir);
			InsertOrUpdateStringOption(conn, WebPageElementsDirParm, WebPageElementsDir);
			InsertOrUpdateStringOption(conn, WebIndicatorDefsDirParm, WebIndicatorDefsDir);
			InsertOrUpdateStringOption(conn, WebImageDirParm, WebImageDir);
			InsertOrUpdateStringOption(conn, WebHospitalFilesDirParm, WebHospitalFilesDir);

			conn.Close();
		}
		catch(SqlException ex)
		{
			global.Logger.ShowError(ex);
		}

	}

	/// <summary>
	/// Logs a summary of the in-memory report settings, one tab-indented line per topic. The rates
	/// line lists only observed, expected, risk-adjusted and smoothed rates, each followed by a
	/// comma and space, so with all four off it reads just "Selected Rates: ". For example,
	/// intervals on at 95 with suppression off log "95" and "Off".
	/// </summary>
	public void LogReportingOptions()
	{
		global.Logger.Log("\t Indicators displayed as " + (ShowIndicatorsAsColumns ? "Columns" : "Rows"));

		global.Logger.Log("\t Selected Rates: " + (CalculateObservedRates ? "Observed, " : "")
			+ (CalculateExpectedRates ? "Expected, " : "")
			+ (CalculateRiskAdjustedRates ? "Risk Adjusted, " : "")
			+ (CalculateSmoothedRates ? "Smoothed, " : ""));

		global.Logger.Log("\t Confidence Intervals: " + (!CalculateConfidenceInterval ? "Off" : ConfidenceIntervalPercent.ToString()));

		global.Logger.Log("\t Cell Suppression: " + (ApplyCellSuppression ? CellSuppressionSize.ToString() : "Off"));
		global.Logger.Log("\t Rates Per: " + RatesPer);
		global.Logger.Log("\t Geography - Use Total Population: " + UseTotalPopulation.ToString() 
									+ ", Show Names: "  + ShowGeoNames.ToString());
	}

	/// <summary>
	/// Saves one option by row name. For varType "bool", true is stored only for the exact text
	/// "true", so "True" stores false. For "integer", varValue is parsed with Convert.ToInt32. Any
	/// other type opens and closes a connection without writing. A FormatException from non-numeric
	/// text is not a SqlException, so it leaves this method.
	/// </summary>
	public void SaveAnOptionToDatabase(string varName, string varValue, string varType)
	{
		try
		{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
			conn.Open();

			// insert/update the given variable; other types are not saved
			if (varType == "bool")
				InsertOrUpdateBoolOption(conn, varName, varValue == "true" ? true : false);
			else if (varType == "integer")
				InsertOrUpdateIntOption(conn, varName, Convert.ToInt32(varValue));
			
			conn.Close();
		}
		catch(SqlException ex)
		{
			global.Logger.ShowError(ex);
		}
	}
	
	/// <summary>
	/// Chooses UPDATE when the name is in CurrentDatabaseSettings and INSERT otherwise, adding the
	/// name so the next call for it updates. When the Read Settings marker is absent, the error is
	/// only logged and the write still runs. This UPDATE carries no value comparison, so it
	/// rewrites string_val every time, and a null val is sent as DBNull.
	/// </summary>
	private void InsertOrUpdateStringOption(SqlConnection conn, string name, string val){
		if (!CurrentDatabaseSettings.ContainsKey("Read Settings")) {
			global.Logger.ShowError("Error - trying to insert " + name + " before reading settings");
		}
		SqlCommand cmd;
		if (CurrentDatabaseSettings.Contains(name)) {
			cmd = new SqlCommand("UPDATE QI_OPTIONS SET string_val = @string_val WHERE name = @name", conn);
		}
		else {
			cmd = new SqlCommand("INSERT INTO QI_OPTIONS (name, string_val) VALUES(@name, @string_val)", conn);
			CurrentDatabaseSettings.Add(name, name);
		}
		SqlParameter p_name = new SqlParameter("@name", SqlDbType.VarChar, 100);
		// With size 100, ADO.NET sends at most 100 characters of the string, so a longer path is
		// cut to that length.
		SqlParameter p_value = new SqlParameter("@string_val", SqlDbType.VarChar, 100);
		cmd.Parameters.Add(p_name);
		cmd.Parameters.Add(p_value);		
		if (val == null)
			p_value.Value = DBNull.Value;
		else 
			p_value.Value = val;
		p_name.Value = name;
		// Exceptions are not caught here, so they reach the calling method's handler and end its
		// later writes.
		cmd.ExecuteNonQuery();		
	}

	/// <summary>
	/// Handles four keys. "exportdir" sets ExportDirPath and saves it. "landingapp" saves
	/// _parmValue to the Landing App row while setting the in-memory LandingApp to an empty string.
	/// "skipversion" sets both skip-version fields and saves. "showSASUI" accepts only "1" or "0".
	/// Any other key writes nothing.
	/// </summary>
	public void SaveSingleStringParm(string _parmName, string _parmValue)
	{
		try
		{
                SqlConnection conn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
			conn.Open();
			switch(_parmName)
			{
				case "exportdir":
				ExportDirPath = _parmValue;
				InsertOrUpdateStringOption(conn, ExportDirParm, _parmValue);
				break;

					case "landingapp": //added for landing app
						LandingApp = "";
						InsertOrUpdateStringOption(conn, LandingAppParm, _parmValue);
						break;
	
                    case "skipversion": //added for landing app
                        SkipVersion = _parmValue;
                        SavedSkipVersion = _parmValue; //make same as we are reading from database.
                        InsertOrUpdateStringOption(conn, SkipVersionParm, _parmValue);
                        break;

                        case "showSASUI": //added for landing app
                        // For example, "1" gives true and "0" gives false. "yes" gives null, which
                        // skips the save and leaves showSASUI unchanged.
                        bool? newvalue = _parmValue == "1" ? true : (_parmValue == "0" ? false : (bool?)null);
                        if(newvalue!=null)
                        {
                            this.showSASUI = (bool)newvalue;
                            InsertOrUpdateBoolOption(conn, showSASUIParm, this.showSASUI);
                        }
                        break;
			}

			conn.Close();
		}
		catch(SqlException ex)
		{
			global.Logger.ShowError(ex);
		}

	}

	private void InsertOrUpdateBoolOption(SqlConnection conn, string name, bool val){
		if (!CurrentDatabaseSettings.ContainsKey("Read Settings")) {
			global.Logger.ShowError("Error - trying to insert " + name + " before reading settings");
		}
		try{
			SqlCommand cmd;
			if (CurrentDatabaseSettings.Contains(name)) {
				cmd = new SqlCommand("UPDATE QI_OPTIONS SET bool_val = @bool_val WHERE name = @name AND bool_val <> @bool_val ", conn);
			}
			else {
				cmd = new SqlCommand("INSERT INTO QI_OPTIONS (name, bool_val) VALUES(@name, @bool_val)", conn);
				CurrentDatabaseSettings.Add(name, name);
			}
			SqlParameter p_name = new SqlParameter("@name", SqlDbType.VarChar, 100);
			SqlParameter p_value = new SqlParameter("@bool_val", SqlDbType.Char, 1);
			cmd.Parameters.Add(p_name);
			cmd.Parameters.Add(p_value);
			
			p_value.Value = val ? 'Y' : 'N';
			p_name.Value = name;
			cmd.ExecuteNonQuery();		
		}
		catch(SqlException ex)
		{
			global.Logger.ShowError("Saving " + name, ex);
		}
	}
	
	/// <summary>
	/// Works like the bool helper but uses int_val and has no catch of its own. A SqlException
	/// propagates to the Save method's handler and ends that method's remaining writes. A stored
	/// value equal to val makes the UPDATE match no row.
	/// </summary>
	private void InsertOrUpdateIntOption(SqlConnection conn, string name, int val){
		if (!CurrentDatabaseSettings.ContainsKey("Read Settings")) {
			global.Logger.ShowError("Error - trying to insert " + name + " before reading settings");
		}
		SqlCommand cmd;
		if (CurrentDatabaseSettings.Contains(name)) {
			cmd = new SqlCommand("UPDATE QI_OPTIONS SET int_val = @int_val WHERE name = @name AND int_val <> @int_val ", conn);
		}
		else {
			cmd = new SqlCommand("INSERT INTO QI_OPTIONS (name, int_val) VALUES(@name, @int_val)", conn);
			CurrentDatabaseSettings.Add(name, name);
		}
		SqlParameter p_name = new SqlParameter("@name", SqlDbType.VarChar, 100);
		SqlParameter p_value = new SqlParameter("@int_val", SqlDbType.Int);
		cmd.Parameters.Add(p_name);
		cmd.Parameters.Add(p_value);
		p_value.Value = val;
		p_name.Value = name;
		cmd.ExecuteNonQuery();		
	}

	/// <summary>
	/// Widens the uint to long before sending, so the whole uint range, 0 to 4294967295, fits the
	/// BigInt parameter. For example, uint 4000000000 is sent as 4000000000, not as a negative int.
	/// Otherwise it follows the int helper, including letting exceptions propagate.
	/// </summary>
	private void InsertOrUpdateBigIntOption(SqlConnection conn, string name, uint val){
		if (!CurrentDatabaseSettings.ContainsKey("Read Settings")) {
			global.Logger.ShowError("Error - trying to insert " + name + " before reading settings");
		}
		SqlCommand cmd = null;
		long lval = val;
		if (CurrentDatabaseSettings.Contains(name)) {
			cmd = new SqlCommand("UPDATE QI_OPTIONS SET bigint_val = @bigint_val WHERE name = @name AND bigint_val <> @bigint_val ", conn);
		}
		else {
			cmd = new SqlCommand("INSERT INTO QI_OPTIONS (name, bigint_val) VALUES(@name, @bigint_val)", conn);
			CurrentDatabaseSettings.Add(name, name);
		}
		SqlParameter p_name = new SqlParameter("@name", SqlDbType.VarChar, 100);
		SqlParameter p_value = new SqlParameter("@bigint_val", SqlDbType.BigInt);
		p_value.Value = lval;
		p_name.Value = name;
		cmd.Parameters.Add(p_name);
		cmd.Parameters.Add(p_value);
		cmd.ExecuteNonQuery();		
	}
	}
}
