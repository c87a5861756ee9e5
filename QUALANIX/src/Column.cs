/*
 * Holds one dataset field: how it is mapped from the input and checked (type, allowed range,
 * string lengths, required and null rules), the current record's value as myStr, myNum or myDate,
 * an output slot in parmValue, and per-field counters of rejected or nulled values. The grouper
 * reads myStr and myNum from its input columns and writes its results into parmValue.
 */
using System;
using System.Collections;

namespace QUALANIX
{
		public class Column
		{
			/// <summary>
			/// MinValueRead starts at MYMAXINT and MaxValueRead at MYMININT, so any value read is
			/// below the first and above the second.
			/// </summary>
			public static int MYMAXINT = 2000000000;
			public static int MYMININT = -999999999;

			/// <summary>
			/// The grouper includes a diagnosis, procedure or POA column only when this is set.
			/// </summary>
			public bool hasMapping = false;
			
			public bool calculated = false;				   
			public string qiDataType;
			public string inputDataType= "text file";	   
			public int intDataBytes;					   
			public int maxStringLength;					   
			public int minStringLength;
		  
			/// <summary>
			/// The default allowed range is the 16-bit range, -32768 to 32767.
			/// </summary>
			public int minAllowedValue=short.MinValue,maxAllowedValue = short.MaxValue;
			/// <summary>
			/// Default value; APRDRG_Grouper resets its numeric inputs to -1 during setup.
			/// </summary>
			public int myNum=-98761;
			public int MinValueRead=MYMAXINT;
			public int MaxValueRead =MYMININT;
			
			public bool isRequired;
			public bool hasNullWarning;
			public int columnNumber;
			public string sourceColumnHeading;
			/// <summary>
			/// null means the current record has no value; the grouper skips such codes.
			/// </summary>
			public string myStr=null;
			public DateTime myDate=new DateTime();
			public bool setNullsToZero=false;

			public int numberOfErrorsToLog;

			public string databaseColumn;				   
			public string databaseTable;					
			public string targetColumn;   
			public int databaseNumber = 0;
			public int dxNum = 0;
			public int prNum=0;
			public int prdayNum=0;
			public int dxPOANum=0;
			
			/// <summary>
			/// The grouper stores an int result here, or DBNull.Value when there is none.
			/// </summary>
			public object parmValue;
			public object retainedParmValue;

			public bool isEnumType;
			public int numValues;
			public Hashtable mapping;

			public bool hasRetainValue = false;

			public bool checkIfInt=false;
			public bool checkForDecimalPoints=false;
			public bool IsNull=false;
			public bool IsNotInteger=false;
			public bool HasUnwantedDecimalPoint=false;

			public bool checkForNullWithNonNullPredecessor = false;
			public int indexOfOtherColumnToCheckOnNotNull = -1;
			public string nameOfOtherColumnToCheckOnNotNull = null;

			/// <summary>
			/// Per-column tallies of values that were excluded, nulled or flagged.
			/// </summary>
			public int Exclude_Due_To_Empty_Required_Value;
			public int Exclude_Due_To_Nonnumeric_Required_Value;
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
			public bool Failed_To_Find_At_Least_One_Leading_Zero;
			public int Null_Value;
			public bool Has_Some_Values;
			public int Exclude_Due_To_Mapping;
			public int Null_Due_To_Mapping;
			public Column()
			{
				numberOfErrorsToLog = @global.options.MaxIndividualErrorsToLog;
			}
		}
}
