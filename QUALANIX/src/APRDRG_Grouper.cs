/*
 * Wraps a native APR-DRG grouper library. Open points the DLL search path at a subfolder beside
 * the assembly and gets a handle, SetupGrouper binds the dataset columns to read and write, and
 * Group runs once per record after those columns hold that record's values; Close releases the
 * handle. Group packs diagnosis and procedure codes into fixed-width strings, picks a grouper
 * version from discharge year and quarter, calls the library, and stores DRG, severity and
 * mortality in the output columns' parmValue. Return codes other than 0 and 20 are tallied, and
 * GetErrorTotals turns the tallies into totals keyed by message text.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using QUALANIX.Models;

namespace QUALANIX {
	class APRDRG_Grouper
	{
		/// <summary>
		/// Shared by the three library imports below; the library is found through the directory
		/// that Open sets.
		/// </summary>
		private const String DLLName = "aprlim.dll";

		/// <summary>
		/// Returns 0 on success and fills the handle passed by reference; non-zero codes are looked
		/// up in OpenErrors.
		/// </summary>
		[DllImport(APRDRG_Grouper.DLLName, EntryPoint="AprLimOpen", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		private static extern unsafe int AprLimOpen(String aprrot, String maprot, ref void *aprHandle);

		[DllImport(APRDRG_Grouper.DLLName, EntryPoint="AprLimClose", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		private static extern unsafe void AprLimClose(void *aprHandle);
	
		/// <summary>
		/// Adds a folder to the DLL search path used by later library loads in this process.
		/// </summary>
		[DllImport( "kernel32.dll", EntryPoint="SetDllDirectoryW", CharSet=CharSet.Auto )]
		private static extern bool SetDllDirectoryW(
			String lpPathName); 

		/// <summary>
		/// Each code list is passed as one string of count times width characters; DRG, severity
		/// and mortality come back through the ref parameters, and the return value is the
		/// grouper's return code.
		/// </summary>
		[DllImport(APRDRG_Grouper.DLLName, EntryPoint="AprLimGroup", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		private static extern unsafe int AprLimGroup(void *ahandle, int codeYear, int codeQtr,
			int grprVersion, int icdVersion,
			int dxCount, int dxWidth, String diagnoses, 
			int prCount, int prWidth, String procedures, 
			int ageYears, int ageDaysAdmit, int ageDaysDisch, 
			int sex, int dischStatus, int birthWgtOption,
			int birthWeight, int DMV, 
			ref int DRG, ref int SOI, ref int ROM);

		/// <summary>
		/// One counter per grouper return code, sized in the constructor.
		/// </summary>
		private int[] errCounts = null;
		/// <summary>
		/// Counts return codes that fall outside the errCounts range.
		/// </summary>
		private int otherErrs;
		/// <summary>
		/// Number of further exceptions in Group that still get the extra report; once it reaches 0
		/// only the first report is shown.
		/// </summary>
		private int numExceptions = 20;

		public int ErrCode =-1;

		public const int DefaultBirthWeightOption = 5;

		/// <summary>
		/// Index into BirthWeightOptions that is passed to the library; it stays 0 unless
		/// SetupGrouper receives a value in range.
		/// </summary>
		private int bwoption;

		public static string[] BirthWeightOptions = {
			"0 - NOT USED",
			"1 - Entered in the birth weight field only",
			"2 - Coded with ICD-9 diagnosis only",
			"3 - Entered or coded",
			"4 - Entered or coded with cross check",
			"5 - Coded only; default available",
			"6 - Entered or coded, default available",
			"7 - Entered or coded with cross check, default available", };

		/// <summary>
		/// Maps return codes to message text for Group and GetErrorTotals.
		/// </summary>
		public Hashtable errMessages = null;

		/// <summary>
		/// Indexed by AprLimOpen's return code; Open reads entries 1 to 5 only.
		/// </summary>
		private static String[] OpenErrors = new string[] {
			"APRLIMD_OK",
			"APRLIMD_NOT_OPEN",
			"APRLIMD_BAD_DOMAIN",
			"APRLIMD_BAD_APR_ROT",
			"APRLIMD_BAD_MAP_ROT",
			"APRLIMD_BAD_ERR_HND"
		};

		/// <summary>
		/// Static, so every instance shares one handle: Open writes it, and Group and Close use it.
		/// </summary>
		private static unsafe void *aprHandle=null;
			
		public bool opened = false;

		/// <summary>
		/// Starts at 1 so success (code 0) is never reported. Example: errCounts[4] = 3 gives
		/// "Invalid sex (Grouper)" -&gt; 3, and errCounts[7] = 2 gives "Unknown APR-DRG return code
		/// 7" -&gt; 2.
		/// </summary>
		public Hashtable GetErrorTotals() {
			Hashtable h = new Hashtable();
			for (int i=1;i<errCounts.Length;i++) {
				if (errCounts[i] >0) {
					if (errMessages.Contains(i)) {
						h[errMessages[i]]=errCounts[i];
					} else {
						h["Unknown APR-DRG return code "+i] = errCounts[i];
					}
				}
			}
			if (otherErrs >0) {
				h["Unknown APR-DRG errors"]=otherErrs;
			}
			return h;
		}

		/// <summary>
		/// Bound in SetupGrouper; inputs are read through myNum or myStr, and results are written
		/// to parmValue.
		/// </summary>
		Column codeYear,codeQtr;
		Column [] diagnoses,diag_poa;
		Column [] procedures;
		Column ageYears,ageDaysAdmit,los,sex,dischStatus,birthWeight,DMV;
		Column aprdrg,severity,riskmort,xriskmort;
		public APRDRG_Grouper()
		{
			errMessages = new Hashtable();
			errMessages[0] = "OK, DRG assigned";
			errMessages[20] = "Record is not in QUALANIX limited subset for Grouper";
			errMessages[1] = "Diagnosis code cannot be used as principal diagnosis (Grouper)";
			errMessages[2] = "Record does not meet criteria for any DRG (Grouper)";
			errMessages[3] = "Invalid age in years or admission age in days (Grouper)";
			errMessages[4] = "Invalid sex (Grouper)";
			errMessages[5] = "Invalid discharge status (Grouper)";
			errMessages[6] = "Invalid birth weight for Age in Days Discharge 8-14 (Grouper)";
			errMessages[9] = "Invalid discharge age in days (Grouper)";
			errMessages[11] = "Invalid principal diagnosis (Grouper)";
			errMessages[12] = "Gestational age/birth weight conflict (Grouper)";
			// Replaces the message stored for code 20 above.
			errMessages[20] = "Record is not in QUALANIX limited subset (Grouper)";
			errMessages[50] = "Record not initialized (Grouper)";
			errMessages[51] = "Invalid APR-DRG grouper family";	// grouper_type
			errMessages[52] = "Cannot open APR-DRG grouper tables";	// "
			errMessages[53] = "Invalid or unsupported grouper version, or version table missing ";	// "
			errMessages[54] = "Incomplete or corrupted APR-DRG Grouper version table";	// "
			

			// 99 slots hold codes 0 to 98.
			errCounts = new int[99];
			for (int i=0;i<errCounts.Length;i++) errCounts[i]=0;
			otherErrs = 0;
		}

		/// <summary>
		/// Converts the assembly's CodeBase URI to an unescaped local path and returns its
		/// directory.
		/// </summary>
		static String AssemblyDirectory {
			get {
				UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
				return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)); 
			}
		}

		public unsafe String Open(String AprFilename, String MapFilename)
		{
			try {
				// Must run before the first call into aprlim.dll, because that call is what loads
				// the library through the search path.
				APRDRG_Grouper.SetDllDirectoryW(AssemblyDirectory+ @"\Quality Indicators");
				ErrCode = AprLimOpen(AprFilename, MapFilename, ref aprHandle);
				// opened controls whether Close releases the handle.
				opened = (ErrCode == 0);
				if (opened) {
					return null;
				} else {
					String msg ;
					// Example: code 2 gives "APRLIMD_BAD_DOMAIN"; a negative code or one of 6 or
					// more gives the generic text.
					if (ErrCode > 0 && ErrCode< OpenErrors.Length) {
						msg = OpenErrors[ErrCode];
					} else {
						msg = "Unknown error opening the APRDRG Grouper retrun code = "+ErrCode;
					}
					// Codes 3 and 4 replace the table name with the path of the file that failed.
					if ( ErrCode == 3) {
						msg = "Missing or invalid APR ROT file - "+AprFilename;
					}
					if ( ErrCode == 4) {
						msg = "Missing or invalid APR MAP file - "+MapFilename;
					}
					return msg;
				}
			} catch (Exception ex) {
				// A failure to load the library arrives as an exception, and its message is
				// returned the same way as an error text.
				return ex.Message;
			}
		}

		/// <summary>
		/// Writes a fixed table to the log; it does not consult SelectVersion.
		/// </summary>
		public void LogGrouperVersionInfo() {
			@global.Logger.Log("Grouper Versions: ");
			@global.Logger.Log("\tQ3 2004 and before: Version 20");
			@global.Logger.Log("\tQ4 2004 - Q3 2005:  Version 20");
			@global.Logger.Log("\tQ4 2005 - Q3 2006:  Version 23");
			@global.Logger.Log("\tQ4 2006 - Q3 2007:  Version 24");
			@global.Logger.Log("\tQ4 2007 and later:  Version 25");
			@global.Logger.Log("\tQ4 2008 and later:  Version 26");
			@global.Logger.Log("\tQ4 2009 and later:  Version 27");
			@global.Logger.Log("\tQ4 2010 and later:  Version 28");
			@global.Logger.Log("\tQ4 2011 and later:  Version 29");
			@global.Logger.Log("\tQ4 2012 and later:  Version 30");
			@global.Logger.Log("\tQ4 2013 and later:  Version 31");
		}	

		/// <summary>
		/// Each version covers Q4 of one year through Q3 of the next. Examples: 2004 gives 200,
		/// 2005 Q4 gives 230, 2009 Q4 and 2010 Q2 both give 270, and 2016 Q4 or any later date
		/// falls through to 330.
		/// </summary>
		public int SelectVersion(int year, int qtr) {
			if (year < 2005) return 200;
			if (year == 2005 && qtr<=3) return 200;
			if (year == 2005 && qtr==4) return 230;
			if (year == 2006 && qtr<=3) return 230;
			if (year == 2006 && qtr==4) return 240;
			if (year == 2007 && qtr<=3) return 240;
			if (year == 2007 && qtr==4) return 250;
			if (year == 2008 && qtr<=3) return 250;
				
			if (year == 2008 && qtr==4) return 260;
			if (year == 2009 && qtr<=3) return 260;
			if (year == 2010 && qtr<=3) return 270;
			if (year == 2009 && qtr==4) return 270;
			if (year == 2011 && qtr<=3) return 280;
			if (year == 2010 && qtr==4) return 280;
			if (year == 2012 && qtr<=3) return 290;
			if (year == 2011 && qtr==4) return 290;
			if (year == 2013 && qtr<=3) return 300;
			if (year == 2012 && qtr==4) return 300;
			if (year == 2014 && qtr<=3) return 310;
			if (year == 2013 && qtr==4) return 310;
			if (year == 2015 && qtr<=3) return 320;
			if (year == 2014 && qtr==4) return 320;
			if (year == 2016 && qtr<=3) return 330;
			if (year == 2015) return 330;
			return 330;
		}
		/// <summary>
		/// Standard passes the codes as given and writes all three results; NoPOA masks secondary
		/// diagnoses that lack a present-on-admission value and writes only xriskmort.
		/// </summary>
		private enum APRDRGType { 
			Standard=0,
			NoPOA=1
		}
		/// <summary>
		/// Must run before Group. A missing key yields a null column; CheckColumns only logs it,
		/// and the myNum reset below then throws, which is caught and shown.
		/// </summary>
		public void SetupGrouper(Hashtable datasetColumns, int BirthWeightOptionChoice)
		{
			try 
			{
				codeYear = (Column) datasetColumns["Discharge Year"];
				codeQtr = (Column) datasetColumns["Discharge Quarter"];
				ageYears = (Column) datasetColumns["Age"];
				ageDaysAdmit = (Column) datasetColumns["Age in Days"];
				los = (Column) datasetColumns["Length of Stay"];
				sex = (Column) datasetColumns["Sex"];
				dischStatus = (Column) datasetColumns["Discharge Disposition"];
				birthWeight = (Column) datasetColumns["Birth Weight Grams"]; 
				DMV = (Column) datasetColumns["Days on Mech Ventilator"];
				aprdrg = (Column) datasetColumns["APR-DRG"];
				severity = (Column) datasetColumns["APR-DRG Severity of Illness"];
				riskmort = (Column) datasetColumns["APR-DRG Risk of Mortality"];
				xriskmort = (Column) datasetColumns["XPR-DRG Risk of Mortality"];
					
				// A diagnosis is kept only if it is mapped, and each kept diagnosis gets a POA
				// entry (null if absent), so diag_poa[i] pairs with diagnoses[i]. Example: if
				// Diagnosis Code 3 is unmapped, Diagnosis Code 4 goes to index 2.
				ArrayList list = new ArrayList();
				ArrayList list_poa = new ArrayList();
				for (int i=1;i<=@global.MAXDIAGS;i++) {
					string dname = ((i==1)? "Principal Diagnosis" : ("Diagnosis Code "+i));
					string pname = "Present on Admission "+i;
					Column dcol = datasetColumns.ContainsKey(dname)?(Column) datasetColumns[dname]:null;
					Column poacol = datasetColumns.ContainsKey(pname)?(Column) datasetColumns[pname]:null;
					if (dcol != null && dcol.hasMapping) {
						list.Add(dcol);
						if (poacol != null && poacol.hasMapping) {
							list_poa.Add(poacol);
						} else {
							list_poa.Add(null);
						}
					}
				}
				diagnoses = new Column[list.Count];
				diag_poa = new Column[list.Count];
				for (int j=0;j<list.Count;j++) {
					diagnoses[j] = (Column)list[j];
					diag_poa[j] = (Column)list_poa[j];
				}


				// Principal Procedure is added without a mapping check; later procedures are added
				// only if present and mapped.
				Column c = (Column) datasetColumns["Principal Procedure"];
				ArrayList list2 = new ArrayList();
				list2.Add(c);
				for (int i=2;i<=@global.MAXPROCS;i++) {
					string pname = "Procedure Code "+i;
					if (datasetColumns.ContainsKey(pname) && ((Column)datasetColumns[pname]).hasMapping) list2.Add(datasetColumns[pname]);
				}
				
				procedures = new Column[list2.Count];
				for (int j=0;j<list2.Count;j++) {
					procedures[j] = (Column) list2[j];
				}
			
				// Accepts choices from 1 through the table length; any other value leaves bwoption
				// unchanged.
				if (BirthWeightOptionChoice <= BirthWeightOptions.Length && BirthWeightOptionChoice > 0) bwoption = 
																 BirthWeightOptionChoice;
			
				@global.Logger.Log("APR(tm) DRG Grouper birthweight option "+BirthWeightOptions[bwoption]);
				CheckColumns();
				// Puts -1 into the numeric inputs before any record is read, replacing the Column
				// default.
				codeYear.myNum = -1;
				codeQtr.myNum = -1;
				ageYears.myNum = -1;
				ageDaysAdmit.myNum = -1;
				sex.myNum = -1;
				dischStatus.myNum = -1;
				birthWeight.myNum = -1;
				DMV.myNum = -1;
				los.myNum = -1;
			} catch (System.Exception ex)
			{
				@global.Logger.ShowError(ex);
			}
		}

		/// <summary>
		/// Only logs, and always returns true.
		/// </summary>
		private bool CheckColumns() {
			@global.Logger.Log("APR-DRG\n\tProcedures = "+procedures.Length+", Diagnoses = "+diagnoses.Length+", Birthweight = "+bwoption);
			if (codeYear == null) @global.Logger.Log("Codeyear is null");
			if (los == null) @global.Logger.Log("LOS is null");
			if (codeQtr == null) @global.Logger.Log("codeQtr is null");
			if (ageYears == null) @global.Logger.Log("ageYears is null");
			if (ageDaysAdmit == null) @global.Logger.Log("ageDaysAdmit is null");
			if (sex == null) @global.Logger.Log("sex is null");
			if (dischStatus == null) @global.Logger.Log("dischStatus is null");
			if (birthWeight == null) @global.Logger.Log("birthWeight is null");
			if (DMV == null) @global.Logger.Log("DMV is null");
			if (aprdrg == null) @global.Logger.ShowError("APR-DRG cannot be missing");
			if (riskmort == null) @global.Logger.ShowError("riskmort cannot be missing");
			if (severity == null) @global.Logger.ShowError("severity cannot be missing");
			return true;
		}
		/// <summary>
		/// With false, runs the NoPOA pass first to fill xriskmort and then the Standard pass,
		/// whose DRG and severity overwrite anything the first pass cleared. With true, xriskmort
		/// is set to DBNull and only the Standard pass runs. Returns the Standard pass's message,
		/// or null on success or code 20.
		/// </summary>
		public String Group(bool NoPOA) { 			
			if (!NoPOA) Group(APRDRGType.NoPOA);
			else xriskmort.parmValue = DBNull.Value;
			return Group(APRDRGType.Standard);
		}
		private unsafe String Group(APRDRGType ADType)
		{
			String diags ="";
			int numdiags = 0;
			// ICD-9 is always passed to the library.
			int icdVersion=9;
			if (ADType == APRDRGType.Standard) {
				// A null myStr means no code; it is neither packed nor counted, so numdiags
				// matches the string. Example with DXWIDTH 7: "4280" is packed as "4280   ".
				for (int i=0;i<diagnoses.Length;i++) {
					if (diagnoses[i].myStr != null) {
						numdiags++;
						diags += diagnoses[i].myStr.PadRight(@global.DXWIDTH);
					}
				}
			} else {
				for (int i=0; i< diagnoses.Length; i++) {
					if (diagnoses[i].myStr != null) {
						numdiags ++;
						// The principal diagnosis at index 0 is never masked; a secondary
						// diagnosis without a POA column, or with POA "0", is replaced by "PPPPP".
						if (i != 0 && (diag_poa[i] == null || diag_poa[i].myStr=="0") ) {							
							diags += "PPPPP";
						} else {
							diags += diagnoses[i].myStr.PadRight(@global.DXWIDTH);
						}
					}
				}
			}
			try 
			{
				String pr ="";
				int numpr=0;
				foreach (Column c in procedures) {
					if (c.myStr != null) {
						numpr++;
						pr += c.myStr.PadRight(@global.PRWIDTH);
					}
				}
				int drg=-1,severity=-1,mort=-1;
				// Example: admit age 10 days and LOS 5 give 15; an admit age of 400, or a total
				// above 730, sends -1 instead.
				int disch_ageday = ageDaysAdmit.myNum + los.myNum;
				if (ageDaysAdmit.myNum < 0 || ageDaysAdmit.myNum >365 || disch_ageday < 0 || disch_ageday>730) {
					disch_ageday = -1;
				}
				int result;
				try {
				result = AprLimGroup(aprHandle, 
					codeYear.myNum,codeQtr.myNum, SelectVersion(codeYear.myNum,codeQtr.myNum),icdVersion,
					numdiags,@global.DXWIDTH,diags,
					numpr,@global.PRWIDTH,pr,
					ageYears.myNum,ageDaysAdmit.myNum,disch_ageday,
					sex.myNum,dischStatus.myNum,
					bwoption,birthWeight.myNum,DMV.myNum,
					ref drg,ref severity,ref mort);
				} catch (Exception ex3) {
					// When the native call throws, this pass's outputs are cleared and the
					// exception text is returned.
					aprdrg.parmValue = DBNull.Value;
					this.severity.parmValue = DBNull.Value;
					if (ADType == APRDRGType.Standard) riskmort.parmValue = DBNull.Value;
					else xriskmort.parmValue = DBNull.Value;
					return "Error in APR-DRG Grouper: "+ex3.Message;
				}
				// Only the Standard pass writes DRG and severity.
				if (ADType == APRDRGType.Standard) {
					aprdrg.parmValue = drg;
					this.severity.parmValue = severity;
					riskmort.parmValue = mort;
				} else {
					xriskmort.parmValue = mort;
				}
				if (result !=0) {
					// Code 20 (outside the limited subset) clears the outputs and returns null
					// like a success, and it is not counted.
					if (result == 20) {
						aprdrg.parmValue = DBNull.Value;
						this.severity.parmValue = DBNull.Value;
						if (ADType == APRDRGType.Standard) riskmort.parmValue = DBNull.Value;
						else xriskmort.parmValue = DBNull.Value;
						return null;
					} else {
						// Any other failure is counted, then its message is returned, or the raw
						// code if it has no message.
						if (result > errCounts.Length || result < 0) otherErrs++;
						else errCounts[result]++;
						if (errMessages.Contains(result)) {
							return (String) errMessages[result];
						} else {
							return "Could not group.  RC = " + result;
						}
					}
					
				} else {
					return null;
				}
			}
			catch (Exception ex)
			{
				@global.Logger.ShowError(ex);
				// Each of the first 20 exceptions gets a second report, and a notice follows the
				// 20th.
				if (numExceptions >0) {
					numExceptions--;
					@global.Logger.ShowError(ex);
					if (numExceptions==0) @global.Logger.ShowError("Additional grouper exceptions will not be reported");
				}
				return "Could not group.  Exception occurred: "+ ex.Message;
			}
		}
		/// <summary>
		/// opened is cleared before the native call, so a second Close does nothing.
		/// </summary>
		public unsafe void Close() {
			if (opened) {
				opened = false;
				AprLimClose(aprHandle);
			}
		}
	}
}
