/*
 * Holds the program's process-wide static state: window and view references, options, mapping and
 * target objects, directory and file paths, database connection settings, and the numeric limits
 * used by loading and reporting. Errors and warnings build up in two string properties through Set
 * (replace), Add (append on a new line) and Clear methods, and HasErrors and HasWarnings test
 * whether that text is non-empty. The static constructor runs before any member is first used; it
 * fills the secure connection string and the release labels and resets both message strings.
 * Helper methods escape SQL text, parse unsigned integers, copy a SecureString into a plain
 * string, and query stage_columns through the secure connection string.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

using System.Security;

namespace QUALANIX {
    /// <summary>
    /// Every member is static, so every caller in the process reads and writes the same values.
    /// </summary>
    public class global {
        public  static List<Models.LogMsg> logMsg = new List<Models.LogMsg>();
        public static bool isConsole = false;
        public static string startPage = "welcome";
        public static bool isInital = false;
        public static QUALANIX.WebInterface.WebViewport.WebViewport _currentWebView;
        public static bool AprEnabled { get; private set; }
        public static string ReleaseDate { get; private set; }
        public static string ReleaseVersion { get; private set; }
        public static string ReleaseVersionLabel { get; private set; }

        public static bool thereAreAreaIndicatorsSelected = false;
        public static bool thereAreProviderIndicatorsSelected = false;
        public static int maxDisplayedColumnLength = 17;

        public static Form currentWindow;
        public static MainWindow MainWindow = null;
        public static Options options = new Options();
        public static Target Target;
        /// <summary>
        /// True only when ErrorMessages is neither null nor empty; the static constructor sets it
        /// to an empty string, so it starts false.
        /// </summary>
        public static bool HasErrors { get { return ErrorMessages != null && ErrorMessages != ""; } }
        public static string ErrorMessages { get; private set; }
        public static void ClearErrors() { ErrorMessages = ""; }
        /// <summary>
        /// Each Set overload discards earlier text; the two-argument form adds a leading newline,
        /// so SetError("Load", ex) with ex.Message "x" gives "\nLoad: x".
        /// </summary>
        public static void SetError(string message) { ErrorMessages = message; }
        public static void SetError(Exception ex) { ErrorMessages = ex.Message; }
        public static void SetError(string message, Exception ex) { ErrorMessages = String.Format("\n{0}: {1}", message, ex.Message); }
        /// <summary>
        /// Each Add overload appends a newline and then the text, so AddError("a") then
        /// AddError("b") on an empty value gives "\na\nb"; because C# treats a null string as empty
        /// when concatenating, appending never fails on null.
        /// </summary>
        public static void AddError(string message) { ErrorMessages += String.Format("\n{0}", message); }
        public static void AddError(Exception ex) { ErrorMessages += String.Format("\n{0}", ex.Message); }
        public static void AddError(string message, Exception ex) { ErrorMessages += String.Format("\n{0}: {1}", message, ex.Message); }

        /// <summary>
        /// The warning members work the same way as the error members above, on a separate string.
        /// </summary>
        public static bool HasWarnings { get { return WarningMessages != null && WarningMessages != ""; } }
        public static string WarningMessages { get; private set; }
        public static void ClearWarnings() { WarningMessages = ""; }
        public static void SetWarning(string message) { WarningMessages = message; }
        public static void SetWarning(Exception ex) { WarningMessages = ex.Message; }
        public static void SetWarning(string message, Exception ex) { WarningMessages = String.Format("\n{0}: {1}", message, ex.Message); }
        public static void AddWarning(string message) { WarningMessages += String.Format("\n{0}", message); }
        public static void AddWarning(Exception ex) { WarningMessages += String.Format("\n{0}", ex.Message); }
        public static void AddWarning(string message, Exception ex) { WarningMessages += String.Format("\n{0}: {1}", message, ex.Message); }

        #region System Constants 
        public static bool BatchMode = false;
        public static bool WizardErrorOccurred = false; // Set by Wizard when a screen fails, errors or times out.
        public static bool WizardCancelled = false;
        /// <summary>
        /// Timeouts are in seconds: 43200 / 3600 = 12 hours, 600 / 60 = 10 minutes.
        /// </summary>
        public const int DefaultQueryFlagTimeout = 43200; // 12 hour query timeout when flagging a batch!
        public const int DefaultQueryShortTimeout = 60; // 1 minute
        public const int DefaultQueryLongTimeout = 600; // 10 minutes
        public const int NumberOfRowsToUpdateAtAtime = 10000; // For bulk saving we need the update before going to the next group of 10000 rows
        public static Mapping CurrentMapping;
        /// <summary>
        /// Static field initializers run in textual order, and WorkingDirectory is declared further
        /// down, so this gets null here; the static constructor assigns it again once all
        /// initializers have run.
        /// </summary>
        public static string DefaultMappingFileDirectory = WorkingDirectory;
        public static bool DataMappingIsPredefined = false;
        public static bool UseOptionsFileAndSkipScreens = false;
        public static int MAXPROCS = 30;      //maximum number principal procedures
        public static int MAXDIAGS = 35;      //maximum number of principal diagnoses
        public static int DataLoadPass = 2;                 
        public static int DataValidationPass = 1;
        /// <summary>
        /// MAXHOSPNAME is a compile-time constant, so this is 50 even though that constant is
        /// declared further down.
        /// </summary>
        public static int numRowsToStageBeforeColumnMatcher = MAXHOSPNAME;
        public static int numRowsToStageBetweenProcAndDiagCodeCheckpoint = 800;
        public static int MAXCOLS = 200;      //maximum number of columns
        public const int MAXSTRATS = 10;      //maximum number of stratifiers 
        public static int maxValuesForEnumVariable = 100;
        public static int numRowsToDeleteAtATime = 2000;
        public static int rowsPerDataLoadMessage = 5000; // display a message every 5000 rows
        public static int precisionForReports = 7; // The minimum numbers of decimal places shown for any Standardized Rate in a parameters.rpt file
        /// <summary>
        /// These are the standard normal z-values for two-sided 95% and 90% confidence intervals.
        /// </summary>
        public static double ConfInterval_95Pct = 1.96;
        public static double ConfInterval_90Pct = 1.645;
        public static int numRowsToShowInDischargeReport = 250; // Max number of discharges provided in an all/ reports in the .rpt file. 0 is to suppress.
        public static int maxDecimals = 15;   // Max number of decimals shown for %sds rates.
        public static string LogFilename;
        public static LogWindow Logger;
        /// <summary>
        /// The size is in bytes.
        /// </summary>
        public static int MaxLogFileSizeBytes = 400000; // Determines when we swap from log.txt to oldLog.txt.
        public static double DataLoadElapsedSeconds = 0;
        public static System.Security.SecureString dbSecureConnString;

        public static string helpURL = "QI_HelpFile.chm";
        #endregion

        #region Directories
        public static string WorkingDirectory = "C:\\QUALANIX_TestFiles";
        public const string DEFAULT_PROGRAM_FILES = "C:\\Program Files\\Contoso Clinical Institute\\Quality Indicators\\";
        /// <summary>
        /// This keeps the trailing backslash so that plain concatenation works, as in WebFilesPath,
        /// which becomes the executable's folder plus "WebStubs".
        /// </summary>
        public static string ProgramFiles = Path.GetDirectoryName(Application.ExecutablePath) + "\\";
        /// <summary>
        /// This resolves to the user's roaming application-data folder plus QUALANIX\WinQI; the
        /// next line does the same under the machine-wide common folder.
        /// </summary>
        public static string UserAppDataFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QUALANIX", "WinQI");
        public static string CommonAppDataFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QUALANIX", "WinQI");
        public static string WebFilesPath = ProgramFiles + "WebStubs";
        #endregion

        #region file locations
        public static string AprFilename = "gapr.ctl";
        public static string AprMapFilename = "umap.ctl";
        public static string reportTempDir = "appfiles\\reportTemp";
        public static string reportViewDir = "appfiles\\reportView";
        public static string autoScriptDir = "appfiles\\autoScript";
        public static string myExportFile = "myexport.ahrqexport";
        #endregion

        #region globals used in save and save as options for recording events (automation).
        public static bool isRecording = false;
        public static bool islogging = false;                // Flag for if user hits "advanced options".
        /// <summary>
        /// Both writers start as null, so check them before writing.
        /// </summary>
        public static StreamWriter autmationFile = null;
        public static StreamWriter advLogFile = null;        // Automation file handles for recorder and advanced log.
        public static string autoFilePath;                   // Variables to track paths
        public static string advLogFilePath;
        #endregion



        #region SqlServer Connection
        public static string dbServer = null;
        public static string dbDatabase = null;
        public static string dbAuthmode = null;
        public static string dbUsername = null;
        /// <summary>
        /// The password starts as an empty SecureString, not null, so callers can append characters
        /// without creating one first.
        /// </summary>
        public static SecureString dbSecurePassword = new SecureString();


        public const String WINDOWS_AUTH = "0";
        #endregion

        #region Report Constants


        public const int DXWIDTH = 5;
        public const int PRWIDTH = 4;
        public const int MAXHOSPID = 12;
        public const int MAXHOSPNAME = 50;

        public const string flagged = "Flagged Cases";
        public const string unflagged = "Unflagged";

        public static bool SampleHasBeenRun = false;
        public static string SampleNeedsToBeSavedTo = null;
        #endregion



        /// <summary>
        /// The connection string is copied one character at a time into the SecureString set up on
        /// the line before.
        /// </summary>
        static global() {
            dbSecureConnString = new SecureString();
            String s = "Data Source=(local);Initial Catalog=qualityindicators;Integrated Security=SSPI;";
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                dbSecureConnString.AppendChar(c);
            }
            // AprEnabled must be set before the two version strings are built, because both read
            // it; with false the "/apr" suffix is empty.
            AprEnabled = false;
            ReleaseDate = "August, 2018";
            // The version string is the release number, a space and the OS bit version from
            // WinQI.Common.Global; the label below adds a "v" prefix and an empty second slot.
            ReleaseVersion = String.Format("{0}{1}{2}", "2018.0.1", " " + QUALANIX.WinQI.Common.Global.OSBitVersion, (AprEnabled ? "/apr" : ""));
            ReleaseVersionLabel = String.Format("{0}{1}{2}{3}", "v2018.0.1", "", " " + QUALANIX.WinQI.Common.Global.OSBitVersion, (AprEnabled ? "/apr" : ""));
            ErrorMessages = "";
            WarningMessages = "";
            // This assignment gives DefaultMappingFileDirectory the real WorkingDirectory value,
            // replacing the null it got from its initializer.
            DefaultMappingFileDirectory = WorkingDirectory;
        }

        public static string CleanSQLString(string sqlInputString) {
            string retVal = string.Empty;

            if (sqlInputString != null && sqlInputString.Length > 0)
                retVal = sqlInputString.Replace("'", "''").Replace("--", string.Empty).Replace(";", string.Empty).Replace("/*", string.Empty).Replace("*/", string.Empty).Replace("xp_", string.Empty);


            return retVal;
        }

        /// <summary>
        /// Convert.ToUInt32 throws on text that is not numeric, negative or above 4294967295; the
        /// catch turns those into false with num = 0. For example, "42" gives true and 42, while
        /// "-1" gives false and 0. A null string converts to 0 without throwing.
        /// </summary>
        public static bool IsUnsignedInteger(String val, out uint num) {
            try {
                num = Convert.ToUInt32(val);
                return true;
            }
            catch {
                num = 0;
                return false;
            }
        }

        /// <summary>
        /// This copies the secure text into an unmanaged BSTR, builds a managed string from it,
        /// then zeroes and frees the BSTR; the returned string is an ordinary managed string.
        /// </summary>
        public static String ExtractStringFromSS(SecureString ss) {
            IntPtr unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(ss);
            String retVal = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(unmanagedString);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(unmanagedString);
            return retVal;
        }


        /// <summary>
        /// This scans the staged column mappings in column_number order and returns true as soon as
        /// a target_column starts with "Present on Admission". A null target is read as empty and
        /// never matches. If nothing matches, or any exception is logged, it returns false.
        /// </summary>
        internal static bool isPOAMapped() {
            String mappings;
            SqlDataReader dr = null;
            SqlConnection conn = null;
            bool retVal = false;
            mappings = "SELECT column_number, column_heading, target_column FROM stage_columns order by column_number";
            try {
                conn = new SqlConnection(ExtractStringFromSS(dbSecureConnString));
                conn.Open();
                SqlCommand myCommand = new SqlCommand(mappings, conn);
                // CloseConnection ties the connection's lifetime to the reader, so closing the
                // reader also closes the connection.
                dr = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                while (dr.Read()) {
                    dr.GetInt16(0);
                    String columnHeading = string.Empty;
                    if (!(dr.IsDBNull(1))) { columnHeading = (dr.GetString(1)); }

                    String targetname = string.Empty;
                    if (!(dr.IsDBNull(2))) { targetname = (dr.GetString(2)); }
                    // The check uses a prefix match, so any target whose name begins with this
                    // text counts.
                    if (targetname.StartsWith("Present on Admission")) {
                        retVal = true;
                        break;
                    }
                }

            }
            catch (Exception e) {
                Logger.Log("Mapping.isPOAMapped().Error while trying to get data from stage_columns." + e.Message);
            }
            finally {
                // The connection is closed here when it is still open, for example after the early
                // break leaves the reader unclosed, or after an exception.
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
            }
            return retVal;
        }


    }
}
