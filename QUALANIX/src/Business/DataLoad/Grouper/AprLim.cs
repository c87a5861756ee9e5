/*
 * Declares the result codes, the birth weight option and the P/Invoke signatures for the native
 * APR-DRG grouper in aprlim.dll. AprLimOpen takes two path strings and writes an opaque handle.
 * AprLimGroup takes that handle and one record, writes DRG, SOI and ROM through ref parameters,
 * and returns an AprLimError. AprLimClose takes the same handle, so it is the last call made with
 * it.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace QUALANIX.Business.DataLoad.Grouper
{
    /// <summary>
    /// AprLimGroup returns this enum, and the Description texts give readable messages. The values
    /// skip numbers such as 7, 8 and 10, so a native return outside this list casts to an unnamed
    /// value.
    /// </summary>
    internal enum AprLimError
    {
        [Description("Unknown APR-DRG error")]
        Unknown = -1,
        OK = 0,
        [Description("Diagnosis code cannot be used as principal diagnosis (Grouper)")]
        DxCannotBePrincipalDx = 1,
        [Description("Record does not meet criteria for any DRG (Grouper)")]
        RecordDoesNotMeetCriteriaForAnyDrg = 2,
        [Description("Invalid age in years or admission age in days (Grouper)")]
        InvalidAgeInYearsOrAdmissionAgeInDays = 3,
        [Description("Invalid sex (Grouper)")]
        InvalidSex = 4,
        [Description("Invalid discharge status (Grouper)")]
        InvalidDischargeStatus = 5,
        [Description("Invalid birth weight for Age in Days Discharge 8-14 (Grouper)")]
        InvalidBirthWeightForAgeInDaysDischarge8_14 = 6,
        [Description("Invalid discharge age in days (Grouper)")]
        InvalidDischargeAgeInDays = 9,
        [Description("Invalid principal diagnosis (Grouper)")]
        InvalidPrincipalDiagnosis = 11,
        [Description("Gestational age/birth weight conflict (Grouper)")]
        GestationalAgeBirthWeightConflict = 12,
        [Description("Record is not in QUALANIX limited subset (Grouper)")]
        RecordNotInQualanixLimitedSubset = 20,
        [Description("Record not initialized (Grouper)")]
        RecordNotInitialized = 50,
        [Description("Invalid APR-DRG grouper family")]
        InvalidAprDrgGrouperFamily = 51,
        [Description("Cannot open APR-DRG grouper tables")]
        CannotOpenAprDrgGrouperTables = 52,
        [Description("Invalid or unsupported grouper version, or version table missing")]
        InvalidOrUnsupportedGrouperVersion = 53,
        [Description("Incomplete or corrupted APR-DRG Grouper version table")]
        IncompleteOrCorruptAprDrgGrouperVersionTable = 54
    }

    /// <summary>
    /// AprLimOpen returns this enum, and its names keep the native constant style. BAD_APR_ROT and
    /// BAD_MAP_ROT share their stems with the aprrot and maprot arguments of AprLimOpen.
    /// </summary>
    public enum AprLimOpenReturnCode
    {
        APRLIMD_OK = 0,
        APRLIMD_NOT_OPEN = 1,
        APRLIMD_BAD_DOMAIN = 2,
        APRLIMD_BAD_APR_ROT = 3,
        APRLIMD_BAD_MAP_ROT = 4,
        APRLIMD_BAD_ERR_HND = 5
    }

    /// <summary>
    /// The enum's underlying type is int, so AprLimGroup receives the raw numbers 1 to 7 for
    /// birthWgtOption.
    /// </summary>
    public enum BirthWeightOption
    {
        [Description("1 - Entered in the birth weight field only")]
        EnteredInBirthWeightFieldOnly = 1,
        [Description("2 - Coded with ICD-9 diagnosis only")]
        CodedWithIcd9DiagnosisOnly = 2,
        [Description("3 - Entered or coded")]
        EnteredOrCoded = 3,
        [Description("4 - Entered or coded with cross check")]
        EnteredOrCodedWithCrossCheck = 4,
        [Description("5 - Coded only; default available")]
        CodedOnlyDefaultAvailable = 5,
        [Description("6 - Entered or coded, default available")]
        EnteredOrCodedDefaultAvailable = 6,
        [Description("7 - Entered or coded with cross check, default available")]
        EnteredOrCodedWithCrossCheckDefaultAvailable = 7
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// CharSet.Ansi marshals both paths as narrow strings, and Cdecl must match the native
        /// export. The ref void* lets the native side write the handle back into the caller's
        /// variable.
        /// </summary>
        [DllImport("aprlim.dll", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AprLimOpenReturnCode AprLimOpen(string aprrot, string maprot, ref void* aprHandle);

        [DllImport("aprlim.dll", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void AprLimClose(void* aprHandle);

        /// <summary>
        /// The runtime resolves a DllImport on its first call, so the directory must be set before
        /// any aprlim.dll method is called.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Auto)]
        public static extern bool SetDllDirectoryW(string lpPathName);

        /// <summary>
        /// Each diagnosis and procedure list goes as one string next to its count and width. DRG,
        /// SOI and ROM are the results the native code writes back.
        /// </summary>
        [DllImport("aprlim.dll", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe AprLimError AprLimGroup(
            void* ahandle,
            int codeYear,
            int codeQtr,
            int grprVersion,
            int icdVersion,
            int dxCount,
            int dxWidth,
            string diagnoses,
            int prCount,
            int prWidth,
            string procedures,
            int ageYears,
            int ageDaysAdmit,
            int ageDaysDisch,
            int sex,
            int dischStatus,
            BirthWeightOption birthWgtOption,
            int birthWeight,
            int DMV,
            ref int DRG,
            ref int SOI,
            ref int ROM);
    }
}
