/*
 * Column holds the per-column state for importing a data file into a database column: type and
 * range limits, value mapping, current and retained parameter values, and counters of excluded,
 * nulled or warned values. The constructor copies its error-logging cap from the global options.
 * Finalize must run after databaseColumn and columnNumber are set, because it folds both into two
 * hash codes. The minimum and maximum values read start inverted, so the first value read replaces
 * both.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using QUALANIX.Business;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Runtime.Serialization.Json;
using CsvHelper.Configuration;
using CsvHelper;

namespace QUALANIX.Models
{
    public class Column {

        /// <summary>
        /// The cap is copied as an int when the column is built, so later changes to the options do
        /// not reach existing columns.
        /// </summary>
        public Column() {
            numberOfErrorsToLog = @global.options.MaxIndividualErrorsToLog;
        }

        /// <summary>
        /// Uses different seeds and multipliers (17/13 and 199/43), so the default and
        /// retained-value codes for the same column differ. Throws if databaseColumn is still null,
        /// and int arithmetic wraps on overflow in the default unchecked context. Example: column 2
        /// with a column hash of 5 gives defaultHashCode (17*13+2)*13+5 = 2904 and
        /// retainedValueHashCode (199*43+2)*43+5 = 368042.
        /// </summary>
        public void Finalize() {
            int databaseColumnHash = databaseColumn.GetHashCode();
            defaultHashCode = 17;
            defaultHashCode = defaultHashCode * 13 + columnNumber;
            defaultHashCode = defaultHashCode * 13 + databaseColumnHash;
            retainedValueHashCode = 199;
            retainedValueHashCode = retainedValueHashCode * 43 + columnNumber;
            retainedValueHashCode = retainedValueHashCode * 43 + databaseColumnHash;
        }

        /// <summary>
        /// Returns targetColumn, which is null until it is assigned.
        /// </summary>
        public override String ToString() {
            return targetColumn;
        }//end toString



        #region Public Members

        public bool hasMapping = false;
        
        public bool calculated;
        public string inputDataType = "text file"; // Text or Excel file
        public string qiDataType;
        public int intDataBytes = 0;
        public int maxStringLength = 0;
        public int minStringLength = 0;
        public int minAllowedValue = -32768; // - (2^15)
        public int maxAllowedValue = 32767; // + (2^15 - 1)

        public bool isRequired = false;
        public bool hasNullWarning = false;
        public int columnNumber;
        public string sourceColumnHeading = null;
        public string myStr = null;
        public DateTime myDate = new DateTime();

        /// <summary>
        /// Example: if the first value read is 5, it is below 2000000000 and above -999999999, so
        /// it becomes both the minimum and the maximum.
        /// </summary>
        public int MinValueRead = MYMAXINT;
        public int MaxValueRead = MYMININT;
       
        /// <summary>
        /// These are static and not readonly, so a change affects every Column created afterwards
        /// through the two initializers above.
        /// </summary>
        public static int MYMAXINT = 2000000000;
        public static int MYMININT = -999999999;

        /// <summary>
        /// Any use of this field raises a compiler warning through the Obsolete attribute.
        /// </summary>
        [Obsolete("Don't use shared values")]
        public int myNum = -98761;

        //these are database column properties
        public bool setNullsToZero = false;
        public int numberOfErrorsToLog;// Allow up to 20 (default) individual errors logging for each column

        public string databaseColumn;
        public string databaseTable;
        public string targetColumn;
        public int databaseNumber;
        /// <summary>
        /// ValidateICD10Code checks dxNum first and then prNum, and throws NotSupportedException
        /// when neither is above zero.
        /// </summary>
        public int dxNum, prNum, prdayNum, dxPOANum;

        public object parmValue;
        public object retainedParmValue;

        public bool isEnumType;
        public int numValues;
        public Hashtable mapping;
        public bool hasRetainValue;//<-to retain last non-NULL value in case NULL value found
       

        public bool checkIfInt = false;
        public bool checkForDecimalPoints = false;
        public bool IsNull = false;
        public bool IsNotInteger = false;
        public bool HasUnwantedDecimalPoint = false;
        /// <summary>
        /// Used together with the two fields below, which name the other column by index and by
        /// name.
        /// </summary>
        public bool checkForNullWithNonNullPredecessor = false;
        public int indexOfOtherColumnToCheckOnNotNull;
        public string nameOfOtherColumnToCheckOnNotNull;

        /// <summary>
        /// Per-reason tallies; as int fields they start at zero in each new Column.
        /// </summary>
        public int Exclude_Due_To_Empty_Required_Value;//option 1
        public int Exclude_Due_To_Nonnumeric_Required_Value;//option 1
        public int Exclude_Due_To_Int_Value_Less_Than_Min;
        public int Exclude_Due_To_Int_Value_Greater_Than_Max;
        public int Exclude_Due_To_DateFormat;

        public int Null_Due_To_Nonnumeric_Value;
        public int Null_Due_To_Int_Value_Less_Than_Min;
        public int Null_Due_To_Int_Value_Greater_Than_Max;
        public int Null_Due_To_No_Mapping;
        public int Null_Due_To_DateFormat;

        public int Both_Age_And_Ageday_Nonzero;
        public int Count_of_Null_With_NonNull_Predecesssors;
        public int Count_of_On_Null_Warnings;
        public int Truncated_Due_To_Data_length;
        public int String_Less_Than_Min_Length;
        public int Quote_Character_Found_In_String;
        public int SpecialCharacter_Found_In_String;
        public int Found_Decimal_In_Value;

        public bool isICDCode;
        /// <summary>
        /// Only a flag, while Count_of_Failed_ICD10 holds the running count.
        /// </summary>
        public bool Failed_To_MatchICD10;
        public int Count_of_Failed_ICD10 = 0;
        public bool Failed_To_Find_At_Least_One_Leading_Zero = false;

        //variables for report
        public int Null_Value;
        public bool Has_Some_Values;
        public int Exclude_Due_To_Mapping;
        public int Null_Due_To_Mapping;

        //hashcode
        public int defaultHashCode;
        public int retainedValueHashCode;


        #endregion


    }
}
