/*
 * Builds per-discharge risk-adjustment indicator vectors for one indicator number at a time, then
 * hands each row on for expected-value calculation. The constructor loads the module's ra_formats
 * rows into dtRA, keyed for lookup by indicator number, format name and key value. PSISetModule
 * first deletes the indicator's discharge_expected rows. It then streams discharge rows in HOSPID
 * and row_number order and loads each row's values and flags into instance fields. From those it
 * marks ZCV, and XCV for rows with POA data, using both dtRA lookups and the hard-coded rules in
 * IndicatorSpecific, and calls CalculateDischargeExpected once per row. With SKIP set as shown,
 * PSISetModule returns right after the delete and the SkipCalculate call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ZENVITRA.DataApplicationBlock;
using QUALANIX;

namespace RARates
{
    /// <summary>
    /// One instance holds a single connection and one dtRA table for its module. PSISetModule can
    /// be called again for another indicator number, because each pass past the SKIP check rebuilds
    /// the arrays and the indicator name. The row fields below are overwritten on every row, so
    /// after a call they hold only the last row's values.
    /// </summary>
    class PSIIndicatorRA : QIRARates
    {
		/// <summary>
		/// Flags read from ra_flags through a left join with IsNull(...,0). A discharge with no
		/// ra_flags row therefore reads false for every one of them. They are overwritten on every
		/// row before IndicatorSpecific reads them.
		/// </summary>
		private bool HTN_C;
		private bool CHF;
		private bool NEURO;
		private bool HYPOTHY;
		private bool RENLFAIL;
		private bool OBESE;
		private bool ANEMDEF;
		private bool CHRNLUNG;
		private bool DM;
		private bool DMCX;
		private bool AIDS;
		private bool WGHTLOSS;
		private bool DRUG;
		private bool PSYCH;
		private bool DEPRESS;
		private bool PULMCIRC;
		private bool PERIVASC;
		private bool PARA;
		private bool LIVER;
		private bool METS;
		private bool BLDLOSS;
		private bool TUMOR;
		private bool VALVE;
		private bool ARTH;
		private bool ALCOHOL;
		private bool LYMPH;

		/// <summary>
		/// Flags read from ra_xflags in the same way, but only on rows where NOPOA is false. On a
		/// NOPOA row they keep the previous row's values. That does no harm, because the XCV switch
		/// that reads them is guarded by the same !NOPOA test.
		/// </summary>
		private bool XHTN_C;
		private bool XCHF;
		private bool XNEURO;
		private bool XHYPOTHY;
		private bool XRENLFAIL;
		private bool XOBESE;
		private bool XANEMDEF;
		private bool XCHRNLUNG;
		private bool XDM;
		private bool XDMCX;
		private bool XAIDS;
		private bool XWGHTLOSS;
		private bool XDRUG;
		private bool XPSYCH;
		private bool XDEPRESS;
		private bool XPULMCIRC;
		private bool XPERIVASC;
		private bool XPARA;
		private bool XLIVER;
		private bool XMETS;
		private bool XBLDLOSS;
		private bool XTUMOR;
		private bool XVALVE;
		private bool XARTH;
		private bool XALCOHOL;
		private bool XLYMPH;

		/// <summary>
		/// Builds the per-module state that PSISetModule depends on. An SqlException from the
		/// ra_formats query is rethrown inside a plain Exception, and the constructor then does not
		/// finish.
		/// </summary>
		public PSIIndicatorRA(string mod)
		{
			// module has to be set first, because the folder paths and the ra_formats parameter
			// below both read it.
			module = mod;
			loadNumToID();

			// Plain string concatenation with no separator added in front. With a raFolder ending
			// in a separator, module "PSI" gives raFolder+"PSI\" and raFolder+"PSI\work\". If
			// raFolder has no trailing separator, the module name is glued onto its last folder
			// name.
			raDefFolder = raFolder + module + "\\";
			raWorkFolder = raFolder + module + "\\work\\";

			// The connection is only constructed here. PSISetModule opens it explicitly before it
			// runs its reader.
			conn = new SqlConnection(QUALANIX.global.ExtractStringFromSS(QUALANIX.global.dbSecureConnString));

			// Every ra_formats row for the module is loaded once, so the per-row lookups in
			// PSISetModule use Rows.Find in memory instead of querying the database.
			query = "Select * from ra_formats where module = @module";
			try
			{
				// A null module is sent as an empty string so the parameter always has a value.
				// The query then matches only rows whose module is empty. Tables[0] takes the
				// first result set.
				dtRA = SqlHelper.ExecuteDataset(conn, CommandType.Text, query, new SqlParameter("@module", (object)module ?? string.Empty)).Tables[0];
			}
			catch (SqlException se)
			{
				// Only SqlException is wrapped. Any other exception, such as a missing table in
				// the result, passes through unchanged.
				throw new Exception("getting PSI formats ", se);
			}
			// The key order (indicator_number, format, key_value) fixes the order of the object
			// arrays passed to Rows.Find in PSISetModule. Reordering these columns would break
			// every lookup there.
			DataColumn[] keys = new DataColumn[3];
			keys[0] = dtRA.Columns["indicator_number"];
			keys[1] = dtRA.Columns["format"];
			keys[2] = dtRA.Columns["key_value"];
			// Setting PrimaryKey throws if two rows share all three values or if a key column
			// holds null, so ra_formats must be unique on that triple for the module.
			dtRA.PrimaryKey = keys;

		}


		/// <summary>
		/// Processes indicator number N. ZLen and XLen size ZCV and XCV, and each must be at least
		/// the highest column that the dtRA table or IndicatorSpecific can mark for N. Otherwise an
		/// IndexOutOfRangeException is thrown during the row loop.
		/// </summary>
		public void PSISetModule(int N, string PS, int ZLen, int XLen)
		{
			// When true, the method runs only the delete and the SkipCalculate call, then returns.
			// Nothing from the Z assignment onward executes, so no rows are read and
			// CalculateDischargeExpected is not called from here.
			bool SKIP = true; //Does nothing if TRUE (alt to commenting out if need to skip)

			//Extra commands to delete non-RA indicators
			indicator_number = N; //current indicator number (save here for CalculateDischargeExpected)
			// The delete runs whatever SKIP is. It removes discharge_expected rows whose indicator
			// has this module and number, so each call starts with no stored rows for the
			// indicator. The number is written into the text as an integer, so N 4 yields "And
			// indic.indicator_number = 4".
			query = "Delete discharge_expected "
				+ "From discharge_expected disxp "
				+ " Join indicators indic on indic.id = disxp.indicator_id "
				+ " Where indic.module = @module"
				+ " And  indic.indicator_number = " + indicator_number.ToString();
			try
			{
				// module is passed as a parameter, with the same null-to-empty rule the
				// constructor uses.
				SqlHelper.ExecuteNonQuery(conn, CommandType.Text, query, new SqlParameter("@module", (object)module ?? string.Empty));
			}
			catch (SqlException se)
			{
				// The message carries the indicator number, so a failure can be traced to the N
				// being processed.
				throw new Exception("PSICalcRARates.PSISetModule; Deleting discharge_expected for PSI" + indicator_number.ToString(), se);
			}

			if (SKIP)
			{   //Skip to Calculate Discharge Expected routine
				// Looks up indicator_number in numToId. It also passes the module-plus-number name
				// that is built the same way as indicator further down, for example "PSI4" for
				// module "PSI" and N 4.
				SkipCalculate(numToId[indicator_number], module + indicator_number.ToString());
				return;
			}

			// These assignments and the arrays below are rebuilt on each call, so the sizes can
			// change from one indicator to the next.
			Z = ZLen;
			X = XLen;

			// ZLen 23 gives 24 slots, and only 1 through 23 are ever marked. The highest columns
			// the switch writes are 23 for indicator 2, 125 for 3, 87 for 4 and 42–46, 24 for 6,
			// 92 for 7, 2 for 8, 72 for 9, 18 for 10, 86 for 11, 108 for 12, 36 for 13, 15 for 14
			// and 99 for 15.
			ZCV = new double[Z + 1]; //dummy value at [0] so indexes are 1:Z
            // Nullable so that a row without POA data can leave every entry null instead of zero.
            // Slot 0 stays null for good.
            XCV = new double?[X + 1]; //dummy value at [0] so indexes are 1:X

			// Used as raw column names in the select, so with module "PSI" and N 4 the query reads
			// columns PSI4 and PSI4_pal.
			indicator = module + indicator_number.ToString();
			fInd = "0" + indicator_number.ToString();
			// Keeps the last two characters after padding with one zero: N 7 gives "07", N 12
			// gives "12", and N 142 gives "0142", then "42".
			fInd = fInd.Substring(fInd.Length - 2, 2); // two-digit format for formats below
			// Reset so nothing from a previous call's last row is left before the first Read.
			HOSPID = "";
			KEY = "";

			// Builds one row per discharge that has a non-null value for this indicator. A null
			// payer or race becomes 0 through IsNull and then lands in the When 0 branch, giving
			// 6, while payer 3 stays 3. TRNSFER is 1 when asource is 2 or point_of_origin is 4.
			// NOPOUB04 is 1 when asource is nonzero but point_of_origin is 0. NOPRDAY is 1 unless
			// some procedure has a prday of zero or more. RUPTURED is 1 when a 'RUPTURED' matching
			// set exists.
			query = "Select "
				  + "dm.row_number as [KEY], "
				  + "dm.HOSPID, " 
				  + "lka.age_cat_id as POPCAT, "
				  + "lka.age_cat_id as AGECAT, "
				  + "sex as SEXCAT, "
				  + "Case IsNull(dm.payer, 0) "
				  + "	when null Then 6 "
				  + "	When 0 Then 6 "
				  + "	Else dm.payer End as PAYCAT, "
				  + "Case IsNull(dm.race, 0) "
				  + "	when null Then 6 "
				  + "	When 0 Then 6 "
				  + "	Else dm.race End as RACECAT, "
				  + indicator + " as QIValue, "
				  + indicator + "_pal as QValue, "
				  + "apr_drg as APRDRG, RISKMORT, XRISKMORT, "
				  + "1 as DISCWT, "
				  + "IsNull(no_poa, 1) as NOPOA, MDRG, "
				  + "Case "
				  + "	When (asource = 2 Or point_of_origin = 4) Then 1" //transfer
				  + "	Else 0 End As TRNSFER, "
				  + "Case "
				  + "	When asource != 0 And point_of_origin = 0 Then 1"
				  + "	Else 0 End As NOPOUB04, "
				  + "IsNull(dm.MDC, 0) as MDC, dm.mdrg, "

				   + "Case "
				  + "	When (select count(dspr.prday) from discharge_procedures dspr " 
			  	  + "			Where dspr.row_number = dm.row_number "
				  + "			  And prday is not null and prday >= 0) > 0 "
				  + "		Then 0 else 1 End As NOPRDAY, "
				  
				  + "Case "
				  + "	When (select count(*) from discharge_matching_sets dms "
			  	  + "			Where dms.row_number = dm.row_number "
					  + " And set_name = 'RUPTURED') > 0 "
				  + "		Then 1 else 0 End As RUPTURED, "

				  + "IsNull(raf.CHF, 0) AS CHF, IsNull(raf.NEURO, 0) AS NEURO, "
				  + "IsNull(raf.CHRNLUNG, 0) AS CHRNLUNG, IsNull(raf.HYPOTHY, 0) AS HYPOTHY, "
				  + "IsNull(raf.RENLFAIL, 0) AS RENLFAIL, IsNull(raf.OBESE, 0) AS OBESE, "
				  + "IsNull(raf.ANEMDEF, 0) AS ANEMDEF, IsNull(raf.DM, 0) AS DM, "
				  + "IsNull(raf.DMCX, 0) AS DMCX, "
				  + "IsNull(raf.AIDS, 0) AS AIDS, IsNull(raf.WGHTLOSS, 0) AS WGHTLOSS, "
				  + "IsNull(raf.DRUG, 0) AS DRUG, "
				  + "IsNull(raf.PSYCH, 0) AS PSYCH, IsNull(raf.DEPRESS, 0) AS DEPRESS, "
				  + "IsNull(raf.PULMCIRC, 0) AS PULMCIRC, "
				  + "IsNull(raf.PERIVASC, 0) AS PERIVASC, IsNull(raf.PARA, 0) AS PARA, "
				  + "IsNull(raf.LIVER, 0) AS LIVER, IsNull(raf.METS, 0) AS METS, "
				  + "IsNull(raf.LYMPH, 0) AS LYMPH, IsNull(raf.ALCOHOL, 0) AS ALCOHOL, "
				  + "IsNull(raf.TUMOR, 0) AS TUMOR, IsNull(raf.VALVE, 0) AS VALVE, "
				  + "IsNull(raf.ARTH, 0) AS ARTH, IsNull(raf.BLDLOSS, 0) AS BLDLOSS, "
				  + "IsNull(raf.HTN_C, 0) AS HTN_C, "

				  + "IsNull(rafx.CHF, 0) AS XCHF, IsNull(rafx.NEURO, 0) AS XNEURO, "
				  + "IsNull(rafx.CHRNLUNG, 0) AS XCHRNLUNG, IsNull(rafx.HYPOTHY, 0) AS XHYPOTHY, "
				  + "IsNull(rafx.RENLFAIL, 0) AS XRENLFAIL, IsNull(rafx.OBESE, 0) AS XOBESE, "
				  + "IsNull(rafx.ANEMDEF, 0) AS XANEMDEF, IsNull(rafx.DM, 0) AS XDM, "
				  + "IsNull(rafx.DMCX, 0) AS XDMCX, "
				  + "IsNull(rafx.AIDS, 0) AS XAIDS, IsNull(rafx.WGHTLOSS, 0) AS XWGHTLOSS, "
				  + "IsNull(rafx.DRUG, 0) AS XDRUG, "
				  + "IsNull(rafx.PSYCH, 0) AS XPSYCH, IsNull(rafx.DEPRESS, 0) AS XDEPRESS, "
				  + "IsNull(rafx.PULMCIRC, 0) AS XPULMCIRC, "
				  + "IsNull(rafx.PERIVASC, 0) AS XPERIVASC, IsNull(rafx.PARA, 0) AS XPARA, "
				  + "IsNull(rafx.LIVER, 0) AS XLIVER, IsNull(rafx.METS, 0) AS XMETS, "
				  + "IsNull(rafx.LYMPH, 0) AS XLYMPH, IsNull(rafx.ALCOHOL, 0) AS XALCOHOL, "
				  + "IsNull(rafx.TUMOR, 0) AS XTUMOR, IsNull(rafx.VALVE, 0) AS XVALVE, "
				  + "IsNull(rafx.ARTH, 0) AS XARTH, IsNull(rafx.BLDLOSS, 0) AS XBLDLOSS, "
				  + "IsNull(rafx.HTN_C, 0) AS XHTN_C "


				  + "From discharge_main dm "
				  + "Left Join lookup_age lka On dm.age = lka.age "
				  + "Left Join ra_flags raf ON dm.row_number = raf.row_number "
				  + "Left Join ra_xflags rafx ON dm.row_number = rafx.row_number "
					+ " Where " + indicator + " is not null " //NOTE, PQ_92 did not use this attribute

				  + "Order By dm.HOSPID, dm.row_number";  //need consistent order more than performance time

			// The reader is built directly, not through SqlHelper, so that rows can be streamed
			// one at a time.
			cmdInd = new SqlCommand(query, conn);
			// The timeout comes from the global options rather than the default, because this
			// select runs a subquery per row.
			cmdInd.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
			rdrInd = null;

			// ExecuteReader needs an open connection, so it is opened here and closed only after
			// the loop has finished.
			conn.Open();
			try
			{
				// As in the constructor, only an SqlException raised while starting the reader is
				// wrapped. Errors thrown during Read or in the loop body propagate as they are.
				rdrInd = cmdInd.ExecuteReader();
			}
			catch (SqlException se)
			{
				throw new Exception("PSICalcRARates.PSISetModule, Get PSIs", se);
			}


			// Each pass handles one discharge, in the ORDER BY sequence. The UNIFORM draws for
			// indicator 8 are taken one per row in this order.
			while(rdrInd.Read())
			{
				// Clears every column marked for the previous row, so each row starts from all
				// zeros.
				for (int j = 1; j <= Z; j++)
				{
					ZCV[j] = 0.0;
				}

				// A direct cast, so no_poa must arrive as an SQL bit. A null no_poa becomes 1 in
				// the query and so reads true.
				NOPOA = (bool)(rdrInd["NOPOA"]);

				// A NOPOA row leaves every XCV slot null. Any other row starts at 0.0 and later
				// has some slots set to 1.0.
				for (int j = 1; j <= X; j++)
				{
					XCV[j] = null;
					if(!NOPOA) XCV[j] = 0.0;
				}


				// KEY comes from row_number and is the value handed to CalculateDischargeExpected
				// for this row.
				KEY = rdrInd["KEY"].ToString();
				HOSPID = rdrInd["HOSPID"].ToString();
				// POPCAT and AGECAT both come from age_cat_id. POPCAT is parsed to int for the
				// comparisons below, while AGECAT stays as text. An age with no lookup_age match
				// yields null, which ToString turns into "", and Int32.Parse then throws a
				// FormatException.
				POPCAT = Int32.Parse(rdrInd["POPCAT"].ToString());

				AGECAT = rdrInd["AGECAT"].ToString();
				// A null sex gives "" and Int32.Parse throws, so every selected row needs a sex
				// value.
				SEXCAT = Int32.Parse(rdrInd["SEXCAT"].ToString());

				// The CASE in the query guarantees a non-null integer here, so these parses cannot
				// meet an empty string.
				PAYCAT = Int32.Parse(rdrInd["PAYCAT"].ToString());
				RACECAT = Int32.Parse(rdrInd["RACECAT"].ToString());

				// A bit column's ToString is "True" or "False", which Convert.ToBoolean accepts.
				// The WHERE clause keeps null indicator values out, so DBNull never reaches this
				// line.
				QIValue = Convert.ToBoolean(rdrInd["QIValue"].ToString());
				// Yields one of three strings: "" for a null _pal column, otherwise "1" for true
				// and "0" for false.
				QValue = (((rdrInd["QValue"] == DBNull.Value)) ? ("") : (Convert.ToBoolean(rdrInd["QValue"].ToString()) ? ("1") : ("0")));

                // These are locals that last only for one loop pass. Unlike the fields set around
                // them, they keep no value after the row.
                string APRDRG = rdrInd["APRDRG"].ToString();
                string RISKMORT = rdrInd["RISKMORT"].ToString(); //Numeric risk adjusted mortality
                string XRISKMORT = rdrInd["XRISKMORT"].ToString(); //Numeric risk adjusted mortality from A0400

				// The query selects the constant 1, so DISCWT is 1.0 on every row.
				DISCWT = double.Parse(rdrInd["DISCWT"].ToString());
				// True only when the column text is exactly "1". An integer 1 prints as "1" and
				// gives true, and 0 gives false. NOPOUB04, RUPTURED and NOPRDAY follow the same
				// rule.
				TRNSFER = ((rdrInd["TRNSFER"].ToString() == "1") ? 1 : 0) != 0;
				NOPOUB04 = ((rdrInd["NOPOUB04"].ToString() == "1") ? 1 : 0) != 0;
				RUPTURED = ((rdrInd["RUPTURED"].ToString() == "1") ? 1 : 0) != 0;
				// MDC is wrapped in IsNull(...,0) in the query, so a missing MDC parses as 0 and
				// matches none of the MDC tests in IndicatorSpecific.
				MDC = Int32.Parse(rdrInd["MDC"].ToString());
				// Kept as text, so every later MDRG comparison is an exact string match against
				// the reader's string form of the value.
				MDRG = rdrInd["MDRG"].ToString();
				NOPRDAY = ((rdrInd["NOPRDAY"].ToString() == "1") ? 1 : 0) != 0;

				// Every flag is cast directly, so each ra_flags column must be an SQL bit. An int
				// column would throw InvalidCastException here.
				HTN_C = (bool)(rdrInd["HTN_C"]);
				CHF = (bool)(rdrInd["CHF"]);
				NEURO = (bool)(rdrInd["NEURO"]);
				CHRNLUNG = (bool)(rdrInd["CHRNLUNG"]);
				HYPOTHY = (bool)(rdrInd["HYPOTHY"]);
				RENLFAIL = (bool)(rdrInd["RENLFAIL"]);
				OBESE = (bool)(rdrInd["OBESE"]);
				ANEMDEF = (bool)(rdrInd["ANEMDEF"]);
				DM = (bool)(rdrInd["DM"]);
				DMCX = (bool)(rdrInd["DMCX"]);
				AIDS = (bool)(rdrInd["AIDS"]);
				WGHTLOSS = (bool)(rdrInd["WGHTLOSS"]);
				DRUG = (bool)(rdrInd["DRUG"]);
				PSYCH = (bool)(rdrInd["PSYCH"]);
				DEPRESS = (bool)(rdrInd["DEPRESS"]);
				PULMCIRC = (bool)(rdrInd["PULMCIRC"]);
				PERIVASC = (bool)(rdrInd["PERIVASC"]);
				PARA = (bool)(rdrInd["PARA"]);
				LIVER = (bool)(rdrInd["LIVER"]);
				METS = (bool)(rdrInd["METS"]);
				BLDLOSS = (bool)(rdrInd["BLDLOSS"]);
				TUMOR = (bool)(rdrInd["TUMOR"]);
				VALVE = (bool)(rdrInd["VALVE"]);
				ARTH = (bool)(rdrInd["ARTH"]);
				ALCOHOL = (bool)(rdrInd["ALCOHOL"]);
				LYMPH = (bool)(rdrInd["LYMPH"]);


				// X flags are read only when POA data exists, matching the guard on the XCV switch
				// in IndicatorSpecific.
				if (!NOPOA)
				{
					XHTN_C = (bool)(rdrInd["XHTN_C"]);
					XCHF = (bool)(rdrInd["XCHF"]);
					XNEURO = (bool)(rdrInd["XNEURO"]);
					XCHRNLUNG = (bool)(rdrInd["XCHRNLUNG"]);
					XHYPOTHY = (bool)(rdrInd["XHYPOTHY"]);
					XRENLFAIL = (bool)(rdrInd["XRENLFAIL"]);
					XOBESE = (bool)(rdrInd["XOBESE"]);
					XANEMDEF = (bool)(rdrInd["XANEMDEF"]);
					XDM = (bool)(rdrInd["XDM"]);
					XDMCX = (bool)(rdrInd["XDMCX"]);
					XAIDS = (bool)(rdrInd["XAIDS"]);
					XWGHTLOSS = (bool)(rdrInd["XWGHTLOSS"]);
					XDRUG = (bool)(rdrInd["XDRUG"]);
					XPSYCH = (bool)(rdrInd["XPSYCH"]);
					XDEPRESS = (bool)(rdrInd["XDEPRESS"]);
					XPULMCIRC = (bool)(rdrInd["XPULMCIRC"]);
					XPERIVASC = (bool)(rdrInd["XPERIVASC"]);
					XPARA = (bool)(rdrInd["XPARA"]);
					XLIVER = (bool)(rdrInd["XLIVER"]);
					XMETS = (bool)(rdrInd["XMETS"]);
					XBLDLOSS = (bool)(rdrInd["XBLDLOSS"]);
					XTUMOR = (bool)(rdrInd["XTUMOR"]);
					XVALVE = (bool)(rdrInd["XVALVE"]);
					XARTH = (bool)(rdrInd["XARTH"]);
					XALCOHOL = (bool)(rdrInd["XALCOHOL"]);
					XLYMPH = (bool)(rdrInd["XLYMPH"]);
				}

				// Set risk adjustment categories
                if (N != 141 && N != 142)
                {
					// There is no "OTHER" fallback for SEXCAT. If dtRA has no (N, "SEXCAT", value)
					// row, Find returns null and the indexer throws, so the table must list every
					// sex value that occurs for N.
					SIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "SEXCAT", SEXCAT })["ra_value"].ToString());

					// An age category missing from the table falls back to that indicator's
					// "OTHER" row. For example, POPCAT 9 with no row of its own takes the ra_value
					// of (N, "POPCAT", "OTHER"). If the OTHER row is also missing, the second
					// lookup throws.
					drRA = dtRA.Rows.Find(new object[] { N, "POPCAT", POPCAT });
					if (drRA == null)
						AIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "POPCAT", "OTHER" })["ra_value"].ToString());
					else
						AIDX = int.Parse(drRA["ra_value"].ToString());
					DIDX = 0;
					// The MDRG fallback works the same way as the POPCAT one. The key is the MDRG
					// text, so a table value has to equal that text exactly to be found.
					drRA = dtRA.Rows.Find(new object[] { N, "MDRG", MDRG });
					//NOTE - do NOT use "row_number", it is different in each table.
					if (drRA == null)
						DIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "MDRG", "OTHER" })["ra_value"].ToString());
					else
						DIDX = int.Parse(drRA["ra_value"].ToString());

					MIDX = 0;
					// MIDX is looked up on every row, but the code below uses it only when DIDX is
					// -1.
					drRA = dtRA.Rows.Find(new object[] { N, "MDC", MDC });
					if (drRA == null)
						MIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "MDC", "OTHER" })["ra_value"].ToString());
					else
						MIDX = int.Parse(drRA["ra_value"].ToString());
                    
                }
			    else
			    {
			        // Indicators 141 and 142 skip dtRA entirely. They have no case in
			        // IndicatorSpecific either, so their ZCV stays all zero and their XCV stays
			        // zero or null.
			        SIDX = 0;
			        AIDX = 0;
			        DIDX = 0;
			        MIDX = 0;
			    }
			    // A ra_value is used as a ZCV column number, and 0 or a negative value marks
			    // nothing. For example, SIDX 1, AIDX 4 and DIDX 12 set ZCV[1], ZCV[4] and ZCV[12],
			    // so every value must lie within 1 to ZLen.
			    if (SIDX > 0) ZCV[SIDX] = 1;
				if (AIDX > 0) ZCV[AIDX] = 1;
				if (DIDX > 0) ZCV[DIDX] = 1;
			    // A DIDX of -1 makes the MDC value stand in for the MDRG value. With DIDX -1 and
			    // MIDX 14, ZCV[14] is set. With DIDX 9, ZCV[9] is set and MIDX is ignored.
			    if ((DIDX == -1) && (MIDX > 0)) ZCV[MIDX] = 1;

				if (!NOPOA)
				{
					// The same table-driven columns are mirrored into XCV, but only for rows with
					// POA data, so a NOPOA row's XCV stays entirely null.
					if (SIDX > 0) XCV[SIDX] = 1.0;
					if (AIDX > 0) XCV[AIDX] = 1.0;
					if (DIDX > 0) XCV[DIDX] = 1.0;
					if ((DIDX == -1) && (MIDX > 0)) XCV[MIDX] = 1.0;
				}

			    // Runs after the table step. Most of its writes only add more 1s, but indicator 8
			    // assigns ZCV[2] and XCV[2] outright, so its draw replaces any 1 the table put at
			    // slot 2.
			    IndicatorSpecific();

			    // Turns the boolean indicator value into the text "1" or "0".
			    this.QI = (QIValue == true) ? ("1") : ("0");
				// Starts as QValue's text ("", "1" or "0") and is overridden only for the
				// indicators listed below.
				P1 = QValue;
				// Z set in indicator specific methods
				if (N == 2) if (!NOPOA) P1 = "0"; else P1 = "";
                if (N == 4) if (!NOPOA) P1 = "0"; else P1 = "";
                if (N == 42) if (!NOPOA) P1 = "0"; else P1 = "";
                if (N == 43) if (!NOPOA) P1 = "0"; else P1 = "";
                if (N == 44) if (!NOPOA) P1 = "0"; else P1 = "";
                if (N == 45) if (!NOPOA) P1 = "0"; else P1 = "";
                if (N == 46) if (!NOPOA) P1 = "0"; else P1 = "";
				// Called last in the loop, after every row field, QI, P1, ZCV and XCV have been
				// set for this discharge.
				CalculateDischargeExpected(KEY);
			}//wend

			// Reached only after Read returns false, so the connection stays open for the whole
			// row loop.
			conn.Close();
		}

       
        /// <summary>
        /// Adds hard-coded marks to ZCV, and for rows with POA data to XCV, based on
        /// indicator_number and the row fields set in PSISetModule. A typical case marks SEXCAT 2,
        /// then one age column, then one MDRG column or failing that one MDC column, and then one
        /// column per flag that is true.
        /// </summary>
        private void IndicatorSpecific()
        {
            // There is no default branch, so an indicator number without a case, such as 141,
            // leaves both arrays as the table step left them.
            switch (indicator_number) //ra_PSI
            {
                // Uses columns 1 to 23: 1 for SEXCAT 2, 2–9 for age, 10–14 for MDRG or MDC, 15 for
                // TRNSFER, 16 for NOPRDAY and 17–23 for flags.
                case 2:
                    if (SEXCAT == 2) ZCV[1] = 1;
                    // Exactly one age column at most. POPCAT 6 sets ZCV[3], any of 7 through 12
                    // sets ZCV[4], and POPCAT 13 or a value outside 5–18 sets nothing.
                    if (POPCAT == 5) ZCV[2] = 1; else if (POPCAT == 6) ZCV[3] = 1; else if (POPCAT == 7 || POPCAT == 8 || POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) ZCV[4] = 1; else if (POPCAT == 13) { } else if (POPCAT == 14) ZCV[5] = 1; else if (POPCAT == 15) ZCV[6] = 1; else if (POPCAT == 16) ZCV[7] = 1; else if (POPCAT == 17) ZCV[8] = 1; else if (POPCAT == 18) ZCV[9] = 1;
                    // The MDC test is reached only when none of the four MDRG strings match. MDRG
                    // "413" sets ZCV[10] whatever the MDC is, while an unmatched MDRG with MDC 19
                    // sets ZCV[14].
                    if (MDRG == "413") ZCV[10] = 1; else if (MDRG == "533") ZCV[11] = 1; else if (MDRG == "1915") ZCV[12] = 1; else if (MDRG == "2019") ZCV[13] = 1; else if (MDC == 19) ZCV[14] = 1;
                    if (TRNSFER) ZCV[15] = 1;
                    if (NOPRDAY) ZCV[16] = 1;
                    // The flag columns are fixed positions, so ZCV[17] always means CHF for
                    // indicator 2 no matter which other flags are set.
                    if (CHF) ZCV[17] = 1;
                    if (NEURO) ZCV[18] = 1;
                    if (CHRNLUNG) ZCV[19] = 1;
                    if (HYPOTHY) ZCV[20] = 1;
                    if (RENLFAIL) ZCV[21] = 1;
                    if (OBESE) ZCV[22] = 1;
                    if (ANEMDEF) ZCV[23] = 1;

                    break;

				// Sets only columns 110 to 125, so ZLen must be at least 125. Columns below 110
				// can be marked only by the dtRA step in PSISetModule.
				case 3:
					if (NOPOUB04) ZCV[110] = 1;
					if (NOPRDAY) ZCV[111] = 1;
					if (HTN_C) ZCV[112] = 1;
					if (NEURO) ZCV[113] = 1;
					if (CHRNLUNG) ZCV[114] = 1;
					if (DM) ZCV[115] = 1;
					if (DMCX) ZCV[116] = 1;
					if (HYPOTHY) ZCV[117] = 1;
					if (RENLFAIL) ZCV[118] = 1;
					if (AIDS) ZCV[119] = 1;
					if (TUMOR) ZCV[120] = 1;
					if (WGHTLOSS) ZCV[121] = 1;
					if (ANEMDEF) ZCV[122] = 1;
					if (DRUG) ZCV[123] = 1;
					if (PSYCH) ZCV[124] = 1;
					if (DEPRESS) ZCV[125] = 1;
					break;
				// Unlike indicator 2, there is no SEXCAT column. Ages 11 and 12 share ZCV[7], and
				// POPCAT 13 marks nothing.
				case 4:
					if (POPCAT == 5) ZCV[1] = 1;
					else if (POPCAT == 6) ZCV[2] = 1;
					else if (POPCAT == 7) ZCV[3] = 1;
					else if (POPCAT == 8) ZCV[4] = 1;
					else if (POPCAT == 9) ZCV[5] = 1;
					else if (POPCAT == 10) ZCV[6] = 1;
					else if (POPCAT == 11 || POPCAT == 12) ZCV[7] = 1;
					else if (POPCAT == 13) { }
					else if (POPCAT == 14) ZCV[8] = 1;
					else if (POPCAT == 15) ZCV[9] = 1;
					else if (POPCAT == 16) ZCV[10] = 1;
					else if (POPCAT == 17) ZCV[11] = 1;
					else if (POPCAT == 18) ZCV[12] = 1;
					// One chain covers MDRG and then MDC. MDRG "807" matches an empty branch,
					// which stops the chain with no column set. An MDRG outside the list with MDC
					// 5 sets ZCV[56], and one with MDC 2 falls to the final else and sets ZCV[70].
					if (MDRG == "101") ZCV[13] = 1;
					else if (MDRG == "102") ZCV[14] = 1;
					else if (MDRG == "103") ZCV[15] = 1;
					else if (MDRG == "107") ZCV[16] = 1;
					else if (MDRG == "401") ZCV[17] = 1;
					else if (MDRG == "402") ZCV[18] = 1;
					else if (MDRG == "502") ZCV[19] = 1;
					else if (MDRG == "503") ZCV[20] = 1;
					else if (MDRG == "505") ZCV[21] = 1;
					else if (MDRG == "507") ZCV[22] = 1;
					else if (MDRG == "508") ZCV[23] = 1;
					else if (MDRG == "509") ZCV[24] = 1;
					else if (MDRG == "514") ZCV[25] = 1;
					else if (MDRG == "519") ZCV[26] = 1;
					else if (MDRG == "601") ZCV[27] = 1;
					else if (MDRG == "602") ZCV[28] = 1;
					else if (MDRG == "603") ZCV[29] = 1;
					else if (MDRG == "604") ZCV[30] = 1;
					else if (MDRG == "610") ZCV[31] = 1;
					else if (MDRG == "611") ZCV[32] = 1;
					else if (MDRG == "701") ZCV[33] = 1;
					else if (MDRG == "704") ZCV[34] = 1;
					else if (MDRG == "705") ZCV[35] = 1;
					else if (MDRG == "805") ZCV[36] = 1;
					else if (MDRG == "807") { }
					else if (MDRG == "811") ZCV[37] = 1;
					else if (MDRG == "901") ZCV[38] = 1;
					else if (MDRG == "1102") ZCV[39] = 1;
					else if (MDRG == "1103") ZCV[40] = 1;
					else if (MDRG == "1104") ZCV[41] = 1;
					else if (MDRG == "1109") ZCV[42] = 1;
					else if (MDRG == "1401") ZCV[43] = 1;
					else if (MDRG == "1707") ZCV[44] = 1;
					else if (MDRG == "1708") ZCV[45] = 1;
					else if (MDRG == "1709") ZCV[46] = 1;
					else if (MDRG == "1801") ZCV[47] = 1;
					else if (MDRG == "1802") ZCV[48] = 1;
					else if (MDRG == "2104") ZCV[49] = 1;
					else if (MDRG == "2406") ZCV[50] = 1;
					else if (MDRG == "2407") ZCV[51] = 1;
					else if (MDRG == "2408") ZCV[52] = 1;
					else if (MDC == 1) ZCV[53] = 1;
					else if (MDC == 3) ZCV[54] = 1;
					else if (MDC == 4) ZCV[55] = 1;
					else if (MDC == 5) ZCV[56] = 1;
					else if (MDC == 6) ZCV[57] = 1;
					else if (MDC == 7) ZCV[58] = 1;
					else if (MDC == 8) ZCV[59] = 1;
					else if (MDC == 9) ZCV[60] = 1;
					else if (MDC == 10) ZCV[61] = 1;
					else if (MDC == 11) ZCV[62] = 1;
					else if (MDC == 12) ZCV[63] = 1;
					else if (MDC == 13) ZCV[64] = 1;
					else if (MDC == 14) ZCV[65] = 1;
					else if (MDC == 16) ZCV[66] = 1;
					else if (MDC == 17) ZCV[67] = 1;
					else if (MDC == 18) ZCV[68] = 1;
					else if (MDC == 21) ZCV[69] = 1;
					else ZCV[70] = 1;

					// Columns 71 to 87. This mapping is reused unchanged by indicators 42 through
					// 46.
					if (TRNSFER) ZCV[71] = 1;
					if (CHF) ZCV[72] = 1;
					if (PULMCIRC) ZCV[73] = 1;
					if (PERIVASC) ZCV[74] = 1;
					if (HTN_C) ZCV[75] = 1;
					if (PARA) ZCV[76] = 1;
					if (DMCX) ZCV[77] = 1;
					if (HYPOTHY) ZCV[78] = 1;
					if (RENLFAIL) ZCV[79] = 1;
					if (LIVER) ZCV[80] = 1;
					if (METS) ZCV[81] = 1;
					if (WGHTLOSS) ZCV[82] = 1;
					if (BLDLOSS) ZCV[83] = 1;
					if (ANEMDEF) ZCV[84] = 1;
					if (DRUG) ZCV[85] = 1;
					if (PSYCH) ZCV[86] = 1;
					if (DEPRESS) ZCV[87] = 1;
					break;
				// Sets only columns 15 to 24. Columns 1 to 14 come only from the dtRA step.
				case 6:
					if (NOPRDAY) ZCV[15] = 1;
					if (HTN_C) ZCV[16] = 1;
					if (NEURO) ZCV[17] = 1;
					if (CHRNLUNG) ZCV[18] = 1;
					if (DM) ZCV[19] = 1;
					if (DMCX) ZCV[20] = 1;
					if (METS) ZCV[21] = 1;
					if (OBESE) ZCV[22] = 1;
					if (WGHTLOSS) ZCV[23] = 1;
					if (DRUG) ZCV[24] = 1;
					break;
				// No SEXCAT or age columns. MDRG maps to 1–59 and MDC to 60–75, and since there is
				// no final else, an MDC outside the listed values leaves all of 1–75 at zero.
				case 7:
					if (MDRG == "101") ZCV[1] = 1;
					else if (MDRG == "102") ZCV[2] = 1;
					else if (MDRG == "103") ZCV[3] = 1;
					else if (MDRG == "114") ZCV[4] = 1;
					else if (MDRG == "118") ZCV[5] = 1;
					else if (MDRG == "128") ZCV[6] = 1;
					else if (MDRG == "401") ZCV[7] = 1;
					else if (MDRG == "402") ZCV[8] = 1;
					else if (MDRG == "404") ZCV[9] = 1;
					else if (MDRG == "408") ZCV[10] = 1;
					else if (MDRG == "409") ZCV[11] = 1;
					else if (MDRG == "410") ZCV[12] = 1;
					else if (MDRG == "416") ZCV[13] = 1;
					else if (MDRG == "502") ZCV[14] = 1;
					else if (MDRG == "503") ZCV[15] = 1;
					else if (MDRG == "504") ZCV[16] = 1;
					else if (MDRG == "507") ZCV[17] = 1;
					else if (MDRG == "508") ZCV[18] = 1;
					else if (MDRG == "509") ZCV[19] = 1;
					else if (MDRG == "511") ZCV[20] = 1;
					else if (MDRG == "514") ZCV[21] = 1;
					else if (MDRG == "520") ZCV[22] = 1;
					else if (MDRG == "522") ZCV[23] = 1;
					else if (MDRG == "524") ZCV[24] = 1;
					else if (MDRG == "531") ZCV[25] = 1;
					else if (MDRG == "601") ZCV[26] = 1;
					else if (MDRG == "602") ZCV[27] = 1;
					else if (MDRG == "604") ZCV[28] = 1;
					else if (MDRG == "611") ZCV[29] = 1;
					else if (MDRG == "613") ZCV[30] = 1;
					else if (MDRG == "615") ZCV[31] = 1;
					else if (MDRG == "619") ZCV[32] = 1;
					else if (MDRG == "620") ZCV[33] = 1;
					else if (MDRG == "621") ZCV[34] = 1;
					else if (MDRG == "701") ZCV[35] = 1;
					else if (MDRG == "705") ZCV[36] = 1;
					else if (MDRG == "708") ZCV[37] = 1;
					else if (MDRG == "710") ZCV[38] = 1;
					else if (MDRG == "711") ZCV[39] = 1;
					else if (MDRG == "805") ZCV[40] = 1;
					else if (MDRG == "807") ZCV[41] = 1;
					else if (MDRG == "832") ZCV[42] = 1;
					else if (MDRG == "901") ZCV[43] = 1;
					else if (MDRG == "910") ZCV[44] = 1;
					else if (MDRG == "1007") ZCV[45] = 1;
					else if (MDRG == "1008") ZCV[46] = 1;
					else if (MDRG == "1109") ZCV[47] = 1;
					else if (MDRG == "1110") ZCV[48] = 1;
					else if (MDRG == "1113") ZCV[49] = 1;
					else if (MDRG == "1604") ZCV[50] = 1;
					else if (MDRG == "1801") ZCV[51] = 1;
					else if (MDRG == "1802") ZCV[52] = 1;
					else if (MDRG == "1807") ZCV[53] = 1;
					else if (MDRG == "1808") ZCV[54] = 1;
					else if (MDRG == "2019") ZCV[55] = 1;
					else if (MDRG == "2104") ZCV[56] = 1;
					else if (MDRG == "2107") ZCV[57] = 1;
					else if (MDRG == "2302") ZCV[58] = 1;
					else if (MDRG == "2408") ZCV[59] = 1;
					else if (MDC == 1) ZCV[60] = 1;
					else if (MDC == 4) ZCV[61] = 1;
					else if (MDC == 5) ZCV[62] = 1;
					else if (MDC == 6) ZCV[63] = 1;
					else if (MDC == 7) ZCV[64] = 1;
					else if (MDC == 8) ZCV[65] = 1;
					else if (MDC == 9) ZCV[66] = 1;
					else if (MDC == 10) ZCV[67] = 1;
					else if (MDC == 11) ZCV[68] = 1;
					else if (MDC == 13) ZCV[69] = 1;
					else if (MDC == 16) ZCV[70] = 1;
					else if (MDC == 18) ZCV[71] = 1;
					else if (MDC == 21) ZCV[72] = 1;
					else if (MDC == 22) ZCV[73] = 1;
					else if (MDC == 23) ZCV[74] = 1;
					else if (MDC == 24) ZCV[75] = 1;

					// Columns 76 to 92: 76 for TRNSFER, 77 for NOPOUB04, 78 for NOPRDAY, then the
					// flags, so ZLen must be at least 92.
					if (TRNSFER) ZCV[76] = 1;
					if (NOPOUB04) ZCV[77] = 1;
					if (NOPRDAY) ZCV[78] = 1;
					if (CHF) ZCV[79] = 1;
					if (VALVE) ZCV[80] = 1;
					if (HTN_C) ZCV[81] = 1;
					if (PARA) ZCV[82] = 1;
					if (NEURO) ZCV[83] = 1;
					if (CHRNLUNG) ZCV[84] = 1;
					if (RENLFAIL) ZCV[85] = 1;
					if (LIVER) ZCV[86] = 1;
					if (ARTH) ZCV[87] = 1;
					if (OBESE) ZCV[88] = 1;
					if (WGHTLOSS) ZCV[89] = 1;
					if (BLDLOSS) ZCV[90] = 1;
					if (ANEMDEF) ZCV[91] = 1;
					if (DRUG) ZCV[92] = 1;
					break;
				// Only two columns. Slot 2 comes from a UNIFORM draw, not from the data, and MDC 5
				// marks slot 1.
				case 8:
					// Assigned rather than only set to 1, so ZCV[2] is 1 when the draw is at most
					// 0.5 and 0 otherwise, whatever the table step wrote there.
					ZCV[2] = ((UNIFORM.NextDouble() <= 0.5) ? 1 : 0);
					if (MDC == 5) ZCV[1] = 1;
					break;
				// Marks SEXCAT but has no age columns at all.
				case 9:
					if (SEXCAT == 2) ZCV[1] = 1;
					// MDRG maps to 2–42, MDC to 43–59, and anything else to 60. MDRG "807" stops
					// the chain with nothing set, so it never reaches the MDC tests or the final
					// else.
					if (MDRG == "107") ZCV[2] = 1;
					else if (MDRG == "302") ZCV[3] = 1;
					else if (MDRG == "401") ZCV[4] = 1;
					else if (MDRG == "503") ZCV[5] = 1;
					else if (MDRG == "504") ZCV[6] = 1;
					else if (MDRG == "507") ZCV[7] = 1;
					else if (MDRG == "508") ZCV[8] = 1;
					else if (MDRG == "509") ZCV[9] = 1;
					else if (MDRG == "514") ZCV[10] = 1;
					else if (MDRG == "519") ZCV[11] = 1;
					else if (MDRG == "601") ZCV[12] = 1;
					else if (MDRG == "602") ZCV[13] = 1;
					else if (MDRG == "603") ZCV[14] = 1;
					else if (MDRG == "604") ZCV[15] = 1;
					else if (MDRG == "606") ZCV[16] = 1;
					else if (MDRG == "609") ZCV[17] = 1;
					else if (MDRG == "610") ZCV[18] = 1;
					else if (MDRG == "701") ZCV[19] = 1;
					else if (MDRG == "704") ZCV[20] = 1;
					else if (MDRG == "705") ZCV[21] = 1;
					else if (MDRG == "803") ZCV[22] = 1;
					else if (MDRG == "805") ZCV[23] = 1;
					else if (MDRG == "807") { }
					else if (MDRG == "808") ZCV[24] = 1;
					else if (MDRG == "902") ZCV[25] = 1;
					else if (MDRG == "903") ZCV[26] = 1;
					else if (MDRG == "904") ZCV[27] = 1;
					else if (MDRG == "1003") ZCV[28] = 1;
					else if (MDRG == "1005") ZCV[29] = 1;
					else if (MDRG == "1101") ZCV[30] = 1;
					else if (MDRG == "1103") ZCV[31] = 1;
					else if (MDRG == "1105") ZCV[32] = 1;
					else if (MDRG == "1109") ZCV[33] = 1;
					else if (MDRG == "1204") ZCV[34] = 1;
					else if (MDRG == "1303") ZCV[35] = 1;
					else if (MDRG == "1304") ZCV[36] = 1;
					else if (MDRG == "1707") ZCV[37] = 1;
					else if (MDRG == "1801") ZCV[38] = 1;
					else if (MDRG == "1802") ZCV[39] = 1;
					else if (MDRG == "2104") ZCV[40] = 1;
					else if (MDRG == "2408") ZCV[41] = 1;
					else if (MDRG == "7702") ZCV[42] = 1;
					else if (MDC == 1) ZCV[43] = 1;
					else if (MDC == 3) ZCV[44] = 1;
					else if (MDC == 4) ZCV[45] = 1;
					else if (MDC == 5) ZCV[46] = 1;
					else if (MDC == 6) ZCV[47] = 1;
					else if (MDC == 7) ZCV[48] = 1;
					else if (MDC == 8) ZCV[49] = 1;
					else if (MDC == 9) ZCV[50] = 1;
					else if (MDC == 10) ZCV[51] = 1;
					else if (MDC == 11) ZCV[52] = 1;
					else if (MDC == 12) ZCV[53] = 1;
					else if (MDC == 13) ZCV[54] = 1;
					else if (MDC == 16) ZCV[55] = 1;
					else if (MDC == 17) ZCV[56] = 1;
					else if (MDC == 18) ZCV[57] = 1;
					else if (MDC == 21) ZCV[58] = 1;
					else if (MDC == 24) ZCV[59] = 1;
					else ZCV[60] = 1;

					// Columns 61 to 72: 61 for TRNSFER, 62 for NOPOUB04, then ten flags.
					if (TRNSFER) ZCV[61] = 1;
					if (NOPOUB04) ZCV[62] = 1;
					if (CHF) ZCV[63] = 1;
					if (VALVE) ZCV[64] = 1;
					if (PERIVASC) ZCV[65] = 1;
					if (HTN_C) ZCV[66] = 1;
					if (DM) ZCV[67] = 1;
					if (RENLFAIL) ZCV[68] = 1;
					if (LIVER) ZCV[69] = 1;
					if (TUMOR) ZCV[70] = 1;
					if (ANEMDEF) ZCV[71] = 1;
					if (DRUG) ZCV[72] = 1;
					break;
				// A small model. Age falls into three groups and the MDRG or MDC choice into six
				// columns.
				case 10:
					if (SEXCAT == 2) ZCV[1] = 1;
					// POPCAT 5–12 sets ZCV[2], 14–16 sets ZCV[3] and 17–18 sets ZCV[4]. For
					// example, POPCAT 15 sets ZCV[3], while POPCAT 13 or any other value marks no
					// age column.
					if (POPCAT == 5 || POPCAT == 6 || POPCAT == 7 || POPCAT == 8 || POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) ZCV[2] = 1;
					else if (POPCAT == 13) { }
					else if (POPCAT == 14 || POPCAT == 15 || POPCAT == 16) ZCV[3] = 1;
					else if (POPCAT == 17 || POPCAT == 18) ZCV[4] = 1;
					// MDRG "602" ends the chain with nothing set. MDRG "999" with MDC 4 sets
					// ZCV[7], and the same MDRG with MDC 6 falls to ZCV[10].
					if (MDRG == "503") ZCV[5] = 1;
					else if (MDRG == "508") ZCV[6] = 1;
					else if (MDRG == "602") { }
					else if (MDC == 4) ZCV[7] = 1;
					else if (MDC == 7) ZCV[8] = 1;
					else if (MDC == 8) ZCV[9] = 1;
					else ZCV[10] = 1;

					// The flags are written in their own order here, VALVE first at 11 and HTN_C
					// last at 18, so positions do not line up with other indicators.
					if (VALVE) ZCV[11] = 1;
					if (OBESE) ZCV[12] = 1;
					if (RENLFAIL) ZCV[13] = 1;
					if (PERIVASC) ZCV[14] = 1;
					if (CHF) ZCV[15] = 1;
					if (LIVER) ZCV[16] = 1;
					if (DMCX) ZCV[17] = 1;
					if (HTN_C) ZCV[18] = 1;
					break;
				// Gives every age from 5 to 18 its own column from 2 to 14, except POPCAT 13,
				// which marks none.
				case 11:
					if (SEXCAT == 2) ZCV[1] = 1;
					if (POPCAT == 5) ZCV[2] = 1;
					else if (POPCAT == 6) ZCV[3] = 1;
					else if (POPCAT == 7) ZCV[4] = 1;
					else if (POPCAT == 8) ZCV[5] = 1;
					else if (POPCAT == 9) ZCV[6] = 1;
					else if (POPCAT == 10) ZCV[7] = 1;
					else if (POPCAT == 11) ZCV[8] = 1;
					else if (POPCAT == 12) ZCV[9] = 1;
					else if (POPCAT == 13) { }
					else if (POPCAT == 14) ZCV[10] = 1;
					else if (POPCAT == 15) ZCV[11] = 1;
					else if (POPCAT == 16) ZCV[12] = 1;
					else if (POPCAT == 17) ZCV[13] = 1;
					else if (POPCAT == 18) ZCV[14] = 1;
					// MDRG maps to 15–53, with "807" stopping the chain empty, and MDC maps to
					// 54–65. Anything else falls to ZCV[66].
					if (MDRG == "101") ZCV[15] = 1;
					else if (MDRG == "102") ZCV[16] = 1;
					else if (MDRG == "103") ZCV[17] = 1;
					else if (MDRG == "107") ZCV[18] = 1;
					else if (MDRG == "601") ZCV[19] = 1;
					else if (MDRG == "602") ZCV[20] = 1;
					else if (MDRG == "603") ZCV[21] = 1;
					else if (MDRG == "604") ZCV[22] = 1;
					else if (MDRG == "607") ZCV[23] = 1;
					else if (MDRG == "610") ZCV[24] = 1;
					else if (MDRG == "611") ZCV[25] = 1;
					else if (MDRG == "701") ZCV[26] = 1;
					else if (MDRG == "704") ZCV[27] = 1;
					else if (MDRG == "705") ZCV[28] = 1;
					else if (MDRG == "801") ZCV[29] = 1;
					else if (MDRG == "802") ZCV[30] = 1;
					else if (MDRG == "803") ZCV[31] = 1;
					else if (MDRG == "805") ZCV[32] = 1;
					else if (MDRG == "806") ZCV[33] = 1;
					else if (MDRG == "807") { }
					else if (MDRG == "808") ZCV[34] = 1;
					else if (MDRG == "811") ZCV[35] = 1;
					else if (MDRG == "815") ZCV[36] = 1;
					else if (MDRG == "826") ZCV[37] = 1;
					else if (MDRG == "901") ZCV[38] = 1;
					else if (MDRG == "1001") ZCV[39] = 1;
					else if (MDRG == "1003") ZCV[40] = 1;
					else if (MDRG == "1102") ZCV[41] = 1;
					else if (MDRG == "1103") ZCV[42] = 1;
					else if (MDRG == "1104") ZCV[43] = 1;
					else if (MDRG == "1201") ZCV[44] = 1;
					else if (MDRG == "1302") ZCV[45] = 1;
					else if (MDRG == "1303") ZCV[46] = 1;
					else if (MDRG == "1304") ZCV[47] = 1;
					else if (MDRG == "1707") ZCV[48] = 1;
					else if (MDRG == "1709") ZCV[49] = 1;
					else if (MDRG == "1801") ZCV[50] = 1;
					else if (MDRG == "1802") ZCV[51] = 1;
					else if (MDRG == "2104") ZCV[52] = 1;
					else if (MDRG == "7702") ZCV[53] = 1;
					else if (MDC == 1) ZCV[54] = 1;
					else if (MDC == 3) ZCV[55] = 1;
					else if (MDC == 6) ZCV[56] = 1;
					else if (MDC == 7) ZCV[57] = 1;
					else if (MDC == 8) ZCV[58] = 1;
					else if (MDC == 10) ZCV[59] = 1;
					else if (MDC == 11) ZCV[60] = 1;
					else if (MDC == 12) ZCV[61] = 1;
					else if (MDC == 13) ZCV[62] = 1;
					else if (MDC == 16) ZCV[63] = 1;
					else if (MDC == 17) ZCV[64] = 1;
					else if (MDC == 21) ZCV[65] = 1;
					else ZCV[66] = 1;

					// Columns 67 to 86: TRNSFER, NOPOUB04 and NOPRDAY first, then seventeen flags.
					if (TRNSFER) ZCV[67] = 1;
					if (NOPOUB04) ZCV[68] = 1;
					if (NOPRDAY) ZCV[69] = 1;
					if (CHF) ZCV[70] = 1;
					if (VALVE) ZCV[71] = 1;
					if (PULMCIRC) ZCV[72] = 1;
					if (HTN_C) ZCV[73] = 1;
					if (PARA) ZCV[74] = 1;
					if (NEURO) ZCV[75] = 1;
					if (CHRNLUNG) ZCV[76] = 1;
					if (DM) ZCV[77] = 1;
					if (HYPOTHY) ZCV[78] = 1;
					if (RENLFAIL) ZCV[79] = 1;
					if (LIVER) ZCV[80] = 1;
					if (METS) ZCV[81] = 1;
					if (OBESE) ZCV[82] = 1;
					if (WGHTLOSS) ZCV[83] = 1;
					if (ANEMDEF) ZCV[84] = 1;
					if (ALCOHOL) ZCV[85] = 1;
					if (DRUG) ZCV[86] = 1;
					break;
                // No SEXCAT column. Ages 11–12 share ZCV[7], and ages 14–15 share ZCV[8].
                case 12:
					if (POPCAT == 5) ZCV[1] = 1;
					else if (POPCAT == 6) ZCV[2] = 1;
					else if (POPCAT == 7) ZCV[3] = 1;
					else if (POPCAT == 8) ZCV[4] = 1;
					else if (POPCAT == 9) ZCV[5] = 1;
					else if (POPCAT == 10) ZCV[6] = 1;
					else if (POPCAT == 11 || POPCAT == 12) ZCV[7] = 1;

					else if (POPCAT == 13) { }
					else if (POPCAT == 14 || POPCAT == 15) ZCV[8] = 1;
					else if (POPCAT == 16) ZCV[9] = 1;
					else if (POPCAT == 17) ZCV[10] = 1;
					else if (POPCAT == 18) ZCV[11] = 1;
					// Here MDRG "807" has its own column, 42, rather than an empty branch. There
					// is no final else, so an MDC outside 72–84's list leaves that block at zero.
					if (MDRG == "101") ZCV[12] = 1;
					else if (MDRG == "102") ZCV[13] = 1;
					else if (MDRG == "103") ZCV[14] = 1;
					else if (MDRG == "104") ZCV[15] = 1;
					else if (MDRG == "105") ZCV[16] = 1;
					else if (MDRG == "107") ZCV[17] = 1;
					else if (MDRG == "108") ZCV[18] = 1;
					else if (MDRG == "401") ZCV[19] = 1;
					else if (MDRG == "402") ZCV[20] = 1;
					else if (MDRG == "502") ZCV[21] = 1;
					else if (MDRG == "503") ZCV[22] = 1;
					else if (MDRG == "505") ZCV[23] = 1;
					else if (MDRG == "507") ZCV[24] = 1;
					else if (MDRG == "508") ZCV[25] = 1;
					else if (MDRG == "509") ZCV[26] = 1;
					else if (MDRG == "511") ZCV[27] = 1;
					else if (MDRG == "514") ZCV[28] = 1;
					else if (MDRG == "519") ZCV[29] = 1;
					else if (MDRG == "601") ZCV[30] = 1;
					else if (MDRG == "602") ZCV[31] = 1;
					else if (MDRG == "603") ZCV[32] = 1;
					else if (MDRG == "604") ZCV[33] = 1;
					else if (MDRG == "611") ZCV[34] = 1;
					else if (MDRG == "701") ZCV[35] = 1;
					else if (MDRG == "705") ZCV[36] = 1;
					else if (MDRG == "801") ZCV[37] = 1;
					else if (MDRG == "802") ZCV[38] = 1;
					else if (MDRG == "804") ZCV[39] = 1;
					else if (MDRG == "805") ZCV[40] = 1;
					else if (MDRG == "806") ZCV[41] = 1;
					else if (MDRG == "807") ZCV[42] = 1;
					else if (MDRG == "808") ZCV[43] = 1;
					else if (MDRG == "811") ZCV[44] = 1;
					else if (MDRG == "815") ZCV[45] = 1;
					else if (MDRG == "1001") ZCV[46] = 1;
					else if (MDRG == "1003") ZCV[47] = 1;
					else if (MDRG == "1006") ZCV[48] = 1;
					else if (MDRG == "1101") ZCV[49] = 1;
					else if (MDRG == "1102") ZCV[50] = 1;
					else if (MDRG == "1103") ZCV[51] = 1;
					else if (MDRG == "1104") ZCV[52] = 1;
					else if (MDRG == "1107") ZCV[53] = 1;
					else if (MDRG == "1109") ZCV[54] = 1;
					else if (MDRG == "1201") ZCV[55] = 1;
					else if (MDRG == "1301") ZCV[56] = 1;
					else if (MDRG == "1302") ZCV[57] = 1;
					else if (MDRG == "1303") ZCV[58] = 1;
					else if (MDRG == "1304") ZCV[59] = 1;
					else if (MDRG == "1707") ZCV[60] = 1;
					else if (MDRG == "1708") ZCV[61] = 1;
					else if (MDRG == "1709") ZCV[62] = 1;
					else if (MDRG == "1801") ZCV[63] = 1;
					else if (MDRG == "1802") ZCV[64] = 1;
					else if (MDRG == "2104") ZCV[65] = 1;
					else if (MDRG == "2406") ZCV[66] = 1;
					else if (MDRG == "2407") ZCV[67] = 1;
					else if (MDRG == "2408") ZCV[68] = 1;
					else if (MDRG == "2501") ZCV[69] = 1;
					else if (MDRG == "7701") ZCV[70] = 1;
					else if (MDRG == "7702") ZCV[71] = 1;
					else if (MDC == 1) ZCV[72] = 1;
					else if (MDC == 4) ZCV[73] = 1;
					else if (MDC == 5) ZCV[74] = 1;
					else if (MDC == 7) ZCV[75] = 1;
					else if (MDC == 11) ZCV[76] = 1;
					else if (MDC == 12) ZCV[77] = 1;
					else if (MDC == 16) ZCV[78] = 1;
					else if (MDC == 17) ZCV[79] = 1;
					else if (MDC == 18) ZCV[80] = 1;
					else if (MDC == 21) ZCV[81] = 1;
					else if (MDC == 22) ZCV[82] = 1;
					else if (MDC == 24) ZCV[83] = 1;
					else if (MDC == 25) ZCV[84] = 1;
					// The widest flag block, columns 85 to 108, so ZLen must be at least 108.
					if (TRNSFER) ZCV[85] = 1;
					if (CHF) ZCV[86] = 1;
					if (VALVE) ZCV[87] = 1;
					if (PULMCIRC) ZCV[88] = 1;
					if (PERIVASC) ZCV[89] = 1;
					if (HTN_C) ZCV[90] = 1;
					if (PARA) ZCV[91] = 1;
					if (NEURO) ZCV[92] = 1;
					if (CHRNLUNG) ZCV[93] = 1;
					if (DM) ZCV[94] = 1;
					if (HYPOTHY) ZCV[95] = 1;
					if (RENLFAIL) ZCV[96] = 1;
					if (AIDS) ZCV[97] = 1;
					if (LYMPH) ZCV[98] = 1;
					if (METS) ZCV[99] = 1;
					if (TUMOR) ZCV[100] = 1;
					if (OBESE) ZCV[101] = 1;
					if (WGHTLOSS) ZCV[102] = 1;
					if (BLDLOSS) ZCV[103] = 1;
					if (ANEMDEF) ZCV[104] = 1;
					if (ALCOHOL) ZCV[105] = 1;
					if (DRUG) ZCV[106] = 1;
					if (PSYCH) ZCV[107] = 1;
					if (DEPRESS) ZCV[108] = 1;
					break;
				// Ages fall into two grouped columns, 5–8 and 9–12, and then single columns for 14
				// to 18.
				case 13:
					if (SEXCAT == 2) ZCV[1] = 1;
					if (POPCAT == 5 || POPCAT == 6 || POPCAT == 7 || POPCAT == 8) ZCV[2] = 1;
					else if (POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) ZCV[3] = 1;
					else if (POPCAT == 13) { }
					else if (POPCAT == 14) ZCV[4] = 1;
					else if (POPCAT == 15) ZCV[5] = 1;
					else if (POPCAT == 16) ZCV[6] = 1;
					else if (POPCAT == 17) ZCV[7] = 1;
					else if (POPCAT == 18) ZCV[8] = 1;
					// MDRG "807" ends the chain with nothing set. Any row matching neither an MDRG
					// nor an MDC listed here sets ZCV[22].
					if (MDRG == "503") ZCV[9] = 1;
					else if (MDRG == "505") ZCV[10] = 1;
					else if (MDRG == "508") ZCV[11] = 1;
					else if (MDRG == "601") ZCV[12] = 1;
					else if (MDRG == "602") ZCV[13] = 1;
					else if (MDRG == "806") ZCV[14] = 1;
					else if (MDRG == "807") { }
					else if (MDRG == "1003") ZCV[15] = 1;
					else if (MDRG == "1104") ZCV[16] = 1;
					else if (MDC == 4) ZCV[17] = 1;
					else if (MDC == 5) ZCV[18] = 1;
					else if (MDC == 7) ZCV[19] = 1;
					else if (MDC == 8) ZCV[20] = 1;
					else if (MDC == 10) ZCV[21] = 1;
					else ZCV[22] = 1;

					// Columns 23 to 36: TRNSFER and thirteen flags.
					if (TRNSFER) ZCV[23] = 1;
					if (CHF) ZCV[24] = 1;
					if (VALVE) ZCV[25] = 1;
					if (PULMCIRC) ZCV[26] = 1;
					if (HTN_C) ZCV[27] = 1;
					if (PARA) ZCV[28] = 1;
					if (CHRNLUNG) ZCV[29] = 1;
					if (HYPOTHY) ZCV[30] = 1;
					if (RENLFAIL) ZCV[31] = 1;
					if (LIVER) ZCV[32] = 1;
					if (OBESE) ZCV[33] = 1;
					if (WGHTLOSS) ZCV[34] = 1;
					if (ALCOHOL)
						ZCV[35] = 1;
					if (DEPRESS)
						ZCV[36] = 1;
					break;
				// Six flag columns, 10 to 15. Columns 1 to 9 come only from the dtRA step.
				case 14:
					if (CHF) ZCV[10] = 1;
					if (HTN_C) ZCV[11] = 1;
					if (CHRNLUNG) ZCV[12] = 1;
					if (OBESE) ZCV[13] = 1;
					if (WGHTLOSS) ZCV[14] = 1;
					if (ALCOHOL) ZCV[15] = 1;
					break;
				// Only ages 5 to 12 are marked. POPCAT 13 and above set no age column.
				case 15:
					if (SEXCAT == 2) ZCV[1] = 1;
					if (POPCAT == 5) ZCV[2] = 1;
					else if (POPCAT == 6) ZCV[3] = 1;
					else if (POPCAT == 7 || POPCAT == 8 || POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) ZCV[4] = 1;
					// MDRG "524" ends the chain with nothing set, while "807" maps to ZCV[42].
					// There is no final else, so an unlisted MDC leaves columns 5–89 at zero.
					if (MDRG == "101") ZCV[5] = 1;
					else if (MDRG == "103") ZCV[6] = 1;
					else if (MDRG == "107") ZCV[7] = 1;
					else if (MDRG == "302") ZCV[8] = 1;
					else if (MDRG == "401") ZCV[9] = 1;
					else if (MDRG == "402") ZCV[10] = 1;
					else if (MDRG == "416") ZCV[11] = 1;
					else if (MDRG == "502") ZCV[12] = 1;
					else if (MDRG == "503") ZCV[13] = 1;
					else if (MDRG == "504") ZCV[14] = 1;
					else if (MDRG == "505") ZCV[15] = 1;
					else if (MDRG == "506") ZCV[16] = 1;
					else if (MDRG == "507") ZCV[17] = 1;
					else if (MDRG == "508") ZCV[18] = 1;
					else if (MDRG == "510") ZCV[19] = 1;
					else if (MDRG == "511") ZCV[20] = 1;
					else if (MDRG == "513") ZCV[21] = 1;
					else if (MDRG == "514") ZCV[22] = 1;
					else if (MDRG == "519") ZCV[23] = 1;
					else if (MDRG == "520") ZCV[24] = 1;
					else if (MDRG == "522") ZCV[25] = 1;
					else if (MDRG == "524") { }
					else if (MDRG == "601") ZCV[26] = 1;
					else if (MDRG == "602") ZCV[27] = 1;
					else if (MDRG == "603") ZCV[28] = 1;
					else if (MDRG == "604") ZCV[29] = 1;
					else if (MDRG == "606") ZCV[30] = 1;
					else if (MDRG == "609") ZCV[31] = 1;
					else if (MDRG == "610") ZCV[32] = 1;
					else if (MDRG == "611") ZCV[33] = 1;
					else if (MDRG == "621") ZCV[34] = 1;
					else if (MDRG == "701") ZCV[35] = 1;
					else if (MDRG == "702") ZCV[36] = 1;
					else if (MDRG == "703") ZCV[37] = 1;
					else if (MDRG == "704") ZCV[38] = 1;
					else if (MDRG == "705") ZCV[39] = 1;
					else if (MDRG == "712") ZCV[40] = 1;
					else if (MDRG == "806") ZCV[41] = 1;
					else if (MDRG == "807") ZCV[42] = 1;
					else if (MDRG == "815") ZCV[43] = 1;
					else if (MDRG == "816") ZCV[44] = 1;
					else if (MDRG == "1001") ZCV[45] = 1;
					else if (MDRG == "1003") ZCV[46] = 1;
					else if (MDRG == "1005") ZCV[47] = 1;
					else if (MDRG == "1006") ZCV[48] = 1;
					else if (MDRG == "1101") ZCV[49] = 1;
					else if (MDRG == "1102") ZCV[50] = 1;
					else if (MDRG == "1103") ZCV[51] = 1;
					else if (MDRG == "1104") ZCV[52] = 1;
					else if (MDRG == "1105") ZCV[53] = 1;
					else if (MDRG == "1107") ZCV[54] = 1;
					else if (MDRG == "1109") ZCV[55] = 1;
					else if (MDRG == "1201") ZCV[56] = 1;
					else if (MDRG == "1204") ZCV[57] = 1;
					else if (MDRG == "1301") ZCV[58] = 1;
					else if (MDRG == "1302") ZCV[59] = 1;
					else if (MDRG == "1303") ZCV[60] = 1;
					else if (MDRG == "1304") ZCV[61] = 1;
					else if (MDRG == "1305") ZCV[62] = 1;
					else if (MDRG == "1306") ZCV[63] = 1;
					else if (MDRG == "1307") ZCV[64] = 1;
					else if (MDRG == "1308") ZCV[65] = 1;
					else if (MDRG == "1707") ZCV[66] = 1;
					else if (MDRG == "1709") ZCV[67] = 1;
					else if (MDRG == "1801") ZCV[68] = 1;
					else if (MDRG == "1802") ZCV[69] = 1;
					else if (MDRG == "2104") ZCV[70] = 1;
					else if (MDRG == "2108") ZCV[71] = 1;
					else if (MDRG == "2408") ZCV[72] = 1;
					else if (MDRG == "7702") ZCV[73] = 1;
					else if (MDC == 1) ZCV[74] = 1;
					else if (MDC == 3) ZCV[75] = 1;
					else if (MDC == 4) ZCV[76] = 1;
					else if (MDC == 5) ZCV[77] = 1;
					else if (MDC == 6) ZCV[78] = 1;
					else if (MDC == 7) ZCV[79] = 1;
					else if (MDC == 8) ZCV[80] = 1;
					else if (MDC == 9) ZCV[81] = 1;
					else if (MDC == 11) ZCV[82] = 1;
					else if (MDC == 12) ZCV[83] = 1;
					else if (MDC == 13) ZCV[84] = 1;
					else if (MDC == 16) ZCV[85] = 1;
					else if (MDC == 17) ZCV[86] = 1;
					else if (MDC == 18) ZCV[87] = 1;
					else if (MDC == 21) ZCV[88] = 1;
					else if (MDC == 24) ZCV[89] = 1;
					// Columns 90 to 99: TRNSFER, NOPRDAY and eight flags.
					if (TRNSFER) ZCV[90] = 1;
					if (NOPRDAY) ZCV[91] = 1;
					if (PERIVASC) ZCV[92] = 1;
					if (DM) ZCV[93] = 1;
					if (DMCX) ZCV[94] = 1;
					if (RENLFAIL) ZCV[95] = 1;
					if (OBESE) ZCV[96] = 1;
					if (WGHTLOSS) ZCV[97] = 1;
					if (BLDLOSS) ZCV[98] = 1;
					if (ANEMDEF) ZCV[99] = 1;
					break;
				// Indicators 42 through 46 set only columns 71 to 87, with the same flag mapping
				// as indicator 4's tail. Their columns 1 to 70 can be marked only by the dtRA
				// step.
				case 42:
					if (TRNSFER) ZCV[71] = 1;
					if (CHF) ZCV[72] = 1;
					if (PULMCIRC) ZCV[73] = 1;
					if (PERIVASC) ZCV[74] = 1;
					if (HTN_C) ZCV[75] = 1;
					if (PARA) ZCV[76] = 1;
					if (DMCX) ZCV[77] = 1;
					if (HYPOTHY) ZCV[78] = 1;
					if (RENLFAIL) ZCV[79] = 1;
					if (LIVER) ZCV[80] = 1;
					if (METS) ZCV[81] = 1;
					if (WGHTLOSS) ZCV[82] = 1;
					if (BLDLOSS) ZCV[83] = 1;
					if (ANEMDEF) ZCV[84] = 1;
					if (DRUG) ZCV[85] = 1;
					if (PSYCH) ZCV[86] = 1;
					if (DEPRESS) ZCV[87] = 1;
					break;
				case 43:
					if (TRNSFER) ZCV[71] = 1;
					if (CHF) ZCV[72] = 1;
					if (PULMCIRC) ZCV[73] = 1;
					if (PERIVASC) ZCV[74] = 1;
					if (HTN_C) ZCV[75] = 1;
					if (PARA) ZCV[76] = 1;
					if (DMCX) ZCV[77] = 1;
					if (HYPOTHY) ZCV[78] = 1;
					if (RENLFAIL) ZCV[79] = 1;
					if (LIVER) ZCV[80] = 1;
					if (METS) ZCV[81] = 1;
					if (WGHTLOSS) ZCV[82] = 1;
					if (BLDLOSS) ZCV[83] = 1;
					if (ANEMDEF) ZCV[84] = 1;
					if (DRUG) ZCV[85] = 1;
					if (PSYCH) ZCV[86] = 1;
					if (DEPRESS) ZCV[87] = 1;
					break;
				case 44:
					if (TRNSFER) ZCV[71] = 1;
					if (CHF) ZCV[72] = 1;
					if (PULMCIRC) ZCV[73] = 1;
					if (PERIVASC) ZCV[74] = 1;
					if (HTN_C) ZCV[75] = 1;
					if (PARA) ZCV[76] = 1;
					if (DMCX) ZCV[77] = 1;
					if (HYPOTHY) ZCV[78] = 1;
					if (RENLFAIL) ZCV[79] = 1;
					if (LIVER) ZCV[80] = 1;
					if (METS) ZCV[81] = 1;
					if (WGHTLOSS) ZCV[82] = 1;
					if (BLDLOSS) ZCV[83] = 1;
					if (ANEMDEF) ZCV[84] = 1;
					if (DRUG) ZCV[85] = 1;
					if (PSYCH) ZCV[86] = 1;
					if (DEPRESS) ZCV[87] = 1;
					break;
				case 45:
					if (TRNSFER) ZCV[71] = 1;
					if (CHF) ZCV[72] = 1;
					if (PULMCIRC) ZCV[73] = 1;
					if (PERIVASC) ZCV[74] = 1;
					if (HTN_C) ZCV[75] = 1;
					if (PARA) ZCV[76] = 1;
					if (DMCX) ZCV[77] = 1;
					if (HYPOTHY) ZCV[78] = 1;
					if (RENLFAIL) ZCV[79] = 1;
					if (LIVER) ZCV[80] = 1;
					if (METS) ZCV[81] = 1;
					if (WGHTLOSS) ZCV[82] = 1;
					if (BLDLOSS) ZCV[83] = 1;
					if (ANEMDEF) ZCV[84] = 1;
					if (DRUG) ZCV[85] = 1;
					if (PSYCH) ZCV[86] = 1;
					if (DEPRESS) ZCV[87] = 1;
					break;
				case 46:
					if (TRNSFER) ZCV[71] = 1;
					if (CHF) ZCV[72] = 1;
					if (PULMCIRC) ZCV[73] = 1;
					if (PERIVASC) ZCV[74] = 1;
					if (HTN_C) ZCV[75] = 1;
					if (PARA) ZCV[76] = 1;
					if (DMCX) ZCV[77] = 1;
					if (HYPOTHY) ZCV[78] = 1;
					if (RENLFAIL) ZCV[79] = 1;
					if (LIVER) ZCV[80] = 1;
					if (METS) ZCV[81] = 1;
					if (WGHTLOSS) ZCV[82] = 1;
					if (BLDLOSS) ZCV[83] = 1;
					if (ANEMDEF) ZCV[84] = 1;
					if (DRUG) ZCV[85] = 1;
					if (PSYCH) ZCV[86] = 1;
					if (DEPRESS) ZCV[87] = 1;
					break;
				// Adds nothing, so indicator 5's ZCV comes entirely from the dtRA step.
				case 5:
					break;
            }

			// Skipped for NOPOA rows, so their XCV keeps the nulls set in PSISetModule.
			if (!NOPOA)
            {
                // Each case mirrors the ZCV case above with the same column numbers. SEXCAT,
                // POPCAT, MDRG, MDC, TRNSFER, NOPOUB04 and NOPRDAY are shared, while each
                // condition flag is replaced by its X-prefixed version.
                switch (indicator_number) //ra_PSI
                {
		            // Leaves XCV as the table step set it.
		            case 5:
				        break ;

                    // Columns 1 to 16 come from the same row values as ZCV. Only 17 to 23 can
                    // differ, because they read the X flags.
                    case 2:
                        if (SEXCAT == 2) XCV[1] = 1.0;
                        if (POPCAT == 5) XCV[2] = 1.0; else if (POPCAT == 6) XCV[3] = 1.0; else if (POPCAT == 7 || POPCAT == 8 || POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) XCV[4] = 1.0; else if (POPCAT == 13) { } else if (POPCAT == 14) XCV[5] = 1.0; else if (POPCAT == 15) XCV[6] = 1.0; else if (POPCAT == 16) XCV[7] = 1.0; else if (POPCAT == 17) XCV[8] = 1.0; else if (POPCAT == 18) XCV[9] = 1.0;
                        if (MDRG == "413") XCV[10] = 1.0; else if (MDRG == "533") XCV[11] = 1.0; else if (MDRG == "1915") XCV[12] = 1.0; else if (MDRG == "2019") XCV[13] = 1.0; else if (MDC == 19) XCV[14] = 1.0;
                        if (TRNSFER) XCV[15] = 1.0;
                        if (NOPRDAY) XCV[16] = 1.0;
                        // A discharge can have CHF true and XCHF false, giving ZCV[17] 1 and
                        // XCV[17] 0.
                        if (XCHF) XCV[17] = 1.0;
                        if (XNEURO) XCV[18] = 1.0;
                        if (XCHRNLUNG) XCV[19] = 1.0;
                        if (XHYPOTHY) XCV[20] = 1.0;
                        if (XRENLFAIL) XCV[21] = 1.0;
                        if (XOBESE) XCV[22] = 1.0;
                        if (XANEMDEF) XCV[23] = 1.0;
                        break;
                    // Columns 110 to 125, so XLen must be at least 125 as well.
                    case 3:
                        if (NOPOUB04) XCV[110] = 1.0;
                        if (NOPRDAY) XCV[111] = 1.0;
                        if (XHTN_C) XCV[112] = 1.0;
                        if (XNEURO) XCV[113] = 1.0;
                        if (XCHRNLUNG) XCV[114] = 1.0;
                        if (XDM) XCV[115] = 1.0;
                        if (XDMCX) XCV[116] = 1.0;
                        if (XHYPOTHY) XCV[117] = 1.0;
                        if (XRENLFAIL) XCV[118] = 1.0;
                        if (XAIDS) XCV[119] = 1.0;
                        if (XTUMOR) XCV[120] = 1.0;
                        if (XWGHTLOSS) XCV[121] = 1.0;
                        if (XANEMDEF) XCV[122] = 1.0;
                        if (XDRUG) XCV[123] = 1.0;
                        if (XPSYCH) XCV[124] = 1.0;
                        if (XDEPRESS) XCV[125] = 1.0;
                        break;
                    // Same age mapping as the ZCV case, written on one line.
                    case 4:
                        if (POPCAT == 5) XCV[1] = 1.0; else if (POPCAT == 6) XCV[2] = 1.0; else if (POPCAT == 7) XCV[3] = 1.0; else if (POPCAT == 8) XCV[4] = 1.0; else if (POPCAT == 9) XCV[5] = 1.0; else if (POPCAT == 10) XCV[6] = 1.0; else if (POPCAT == 11 || POPCAT == 12) XCV[7] = 1.0; else if (POPCAT == 13) { } else if (POPCAT == 14) XCV[8] = 1.0; else if (POPCAT == 15) XCV[9] = 1.0; else if (POPCAT == 16) XCV[10] = 1.0; else if (POPCAT == 17) XCV[11] = 1.0; else if (POPCAT == 18) XCV[12] = 1.0;
                        // Same MDRG, then MDC, then else 70 mapping as the ZCV chain, including
                        // the empty "807" branch.
                        if (MDRG == "101") XCV[13] = 1.0; else if (MDRG == "102") XCV[14] = 1.0; else if (MDRG == "103") XCV[15] = 1.0; else if (MDRG == "107") XCV[16] = 1.0; else if (MDRG == "401") XCV[17] = 1.0; else if (MDRG == "402") XCV[18] = 1.0; else if (MDRG == "502") XCV[19] = 1.0; else if (MDRG == "503") XCV[20] = 1.0; else if (MDRG == "505") XCV[21] = 1.0; else if (MDRG == "507") XCV[22] = 1.0; else if (MDRG == "508") XCV[23] = 1.0; else if (MDRG == "509") XCV[24] = 1.0; else if (MDRG == "514") XCV[25] = 1.0; else if (MDRG == "519") XCV[26] = 1.0; else if (MDRG == "601") XCV[27] = 1.0; else if (MDRG == "602") XCV[28] = 1.0; else if (MDRG == "603") XCV[29] = 1.0; else if (MDRG == "604") XCV[30] = 1.0; else if (MDRG == "610") XCV[31] = 1.0; else if (MDRG == "611") XCV[32] = 1.0; else if (MDRG == "701") XCV[33] = 1.0; else if (MDRG == "704") XCV[34] = 1.0; else if (MDRG == "705") XCV[35] = 1.0; else if (MDRG == "805") XCV[36] = 1.0; else if (MDRG == "807") { } else if (MDRG == "811") XCV[37] = 1.0; else if (MDRG == "901") XCV[38] = 1.0; else if (MDRG == "1102") XCV[39] = 1.0; else if (MDRG == "1103") XCV[40] = 1.0; else if (MDRG == "1104") XCV[41] = 1.0; else if (MDRG == "1109") XCV[42] = 1.0; else if (MDRG == "1401") XCV[43] = 1.0; else if (MDRG == "1707") XCV[44] = 1.0; else if (MDRG == "1708") XCV[45] = 1.0; else if (MDRG == "1709") XCV[46] = 1.0; else if (MDRG == "1801") XCV[47] = 1.0; else if (MDRG == "1802") XCV[48] = 1.0; else if (MDRG == "2104") XCV[49] = 1.0; else if (MDRG == "2406") XCV[50] = 1.0; else if (MDRG == "2407") XCV[51] = 1.0; else if (MDRG == "2408") XCV[52] = 1.0; else if (MDC == 1) XCV[53] = 1.0; else if (MDC == 3) XCV[54] = 1.0; else if (MDC == 4) XCV[55] = 1.0; else if (MDC == 5) XCV[56] = 1.0; else if (MDC == 6) XCV[57] = 1.0; else if (MDC == 7) XCV[58] = 1.0; else if (MDC == 8) XCV[59] = 1.0; else if (MDC == 9) XCV[60] = 1.0; else if (MDC == 10) XCV[61] = 1.0; else if (MDC == 11) XCV[62] = 1.0; else if (MDC == 12) XCV[63] = 1.0; else if (MDC == 13) XCV[64] = 1.0; else if (MDC == 14) XCV[65] = 1.0; else if (MDC == 16) XCV[66] = 1.0; else if (MDC == 17) XCV[67] = 1.0; else if (MDC == 18) XCV[68] = 1.0; else if (MDC == 21) XCV[69] = 1.0; else XCV[70] = 1.0;

                        // TRNSFER at 71 is shared, and 72 to 87 read the X flags.
                        if (TRNSFER) XCV[71] = 1.0;
                        if (XCHF) XCV[72] = 1.0;
                        if (XPULMCIRC) XCV[73] = 1.0;
                        if (XPERIVASC) XCV[74] = 1.0;
                        if (XHTN_C) XCV[75] = 1.0;
                        if (XPARA) XCV[76] = 1.0;
                        if (XDMCX) XCV[77] = 1.0;
                        if (XHYPOTHY) XCV[78] = 1.0;
                        if (XRENLFAIL) XCV[79] = 1.0;
                        if (XLIVER) XCV[80] = 1.0;
                        if (XMETS) XCV[81] = 1.0;
                        if (XWGHTLOSS) XCV[82] = 1.0;
                        if (XBLDLOSS) XCV[83] = 1.0;
                        if (XANEMDEF) XCV[84] = 1.0;
                        if (XDRUG) XCV[85] = 1.0;
                        if (XPSYCH) XCV[86] = 1.0;
                        if (XDEPRESS) XCV[87] = 1.0;
                        break;
                    // Columns 15 to 24, with NOPRDAY shared.
                    case 6:
                        if (NOPRDAY) XCV[15] = 1.0;
                        if (XHTN_C) XCV[16] = 1.0;
                        if (XNEURO) XCV[17] = 1.0;
                        if (XCHRNLUNG) XCV[18] = 1.0;
                        if (XDM) XCV[19] = 1.0;
                        if (XDMCX) XCV[20] = 1.0;
                        if (XMETS) XCV[21] = 1.0;
                        if (XOBESE) XCV[22] = 1.0;
                        if (XWGHTLOSS) XCV[23] = 1.0;
                        if (XDRUG) XCV[24] = 1.0;
                        break;
                    // Same mapping as the ZCV chain, with no final else.
                    case 7:
                        if (MDRG == "101") XCV[1] = 1.0; else if (MDRG == "102") XCV[2] = 1.0; else if (MDRG == "103") XCV[3] = 1.0; else if (MDRG == "114") XCV[4] = 1.0; else if (MDRG == "118") XCV[5] = 1.0; else if (MDRG == "128") XCV[6] = 1.0; else if (MDRG == "401") XCV[7] = 1.0; else if (MDRG == "402") XCV[8] = 1.0; else if (MDRG == "404") XCV[9] = 1.0; else if (MDRG == "408") XCV[10] = 1.0; else if (MDRG == "409") XCV[11] = 1.0; else if (MDRG == "410") XCV[12] = 1.0; else if (MDRG == "416") XCV[13] = 1.0; else if (MDRG == "502") XCV[14] = 1.0; else if (MDRG == "503") XCV[15] = 1.0; else if (MDRG == "504") XCV[16] = 1.0; else if (MDRG == "507") XCV[17] = 1.0; else if (MDRG == "508") XCV[18] = 1.0; else if (MDRG == "509") XCV[19] = 1.0; else if (MDRG == "511") XCV[20] = 1.0; else if (MDRG == "514") XCV[21] = 1.0; else if (MDRG == "520") XCV[22] = 1.0; else if (MDRG == "522") XCV[23] = 1.0; else if (MDRG == "524") XCV[24] = 1.0; else if (MDRG == "531") XCV[25] = 1.0; else if (MDRG == "601") XCV[26] = 1.0; else if (MDRG == "602") XCV[27] = 1.0; else if (MDRG == "604") XCV[28] = 1.0; else if (MDRG == "611") XCV[29] = 1.0; else if (MDRG == "613") XCV[30] = 1.0; else if (MDRG == "615") XCV[31] = 1.0; else if (MDRG == "619") XCV[32] = 1.0; else if (MDRG == "620") XCV[33] = 1.0; else if (MDRG == "621") XCV[34] = 1.0; else if (MDRG == "701") XCV[35] = 1.0; else if (MDRG == "705") XCV[36] = 1.0; else if (MDRG == "708") XCV[37] = 1.0; else if (MDRG == "710") XCV[38] = 1.0; else if (MDRG == "711") XCV[39] = 1.0; else if (MDRG == "805") XCV[40] = 1.0; else if (MDRG == "807") XCV[41] = 1.0; else if (MDRG == "832") XCV[42] = 1.0; else if (MDRG == "901") XCV[43] = 1.0; else if (MDRG == "910") XCV[44] = 1.0; else if (MDRG == "1007") XCV[45] = 1.0; else if (MDRG == "1008") XCV[46] = 1.0; else if (MDRG == "1109") XCV[47] = 1.0; else if (MDRG == "1110") XCV[48] = 1.0; else if (MDRG == "1113") XCV[49] = 1.0; else if (MDRG == "1604") XCV[50] = 1.0; else if (MDRG == "1801") XCV[51] = 1.0; else if (MDRG == "1802") XCV[52] = 1.0; else if (MDRG == "1807") XCV[53] = 1.0; else if (MDRG == "1808") XCV[54] = 1.0; else if (MDRG == "2019") XCV[55] = 1.0; else if (MDRG == "2104") XCV[56] = 1.0; else if (MDRG == "2107") XCV[57] = 1.0; else if (MDRG == "2302") XCV[58] = 1.0; else if (MDRG == "2408") XCV[59] = 1.0; else if (MDC == 1) XCV[60] = 1.0; else if (MDC == 4) XCV[61] = 1.0; else if (MDC == 5) XCV[62] = 1.0; else if (MDC == 6) XCV[63] = 1.0; else if (MDC == 7) XCV[64] = 1.0; else if (MDC == 8) XCV[65] = 1.0; else if (MDC == 9) XCV[66] = 1.0; else if (MDC == 10) XCV[67] = 1.0; else if (MDC == 11) XCV[68] = 1.0; else if (MDC == 13) XCV[69] = 1.0; else if (MDC == 16) XCV[70] = 1.0; else if (MDC == 18) XCV[71] = 1.0; else if (MDC == 21) XCV[72] = 1.0; else if (MDC == 22) XCV[73] = 1.0; else if (MDC == 23) XCV[74] = 1.0; else if (MDC == 24) XCV[75] = 1.0;

                        // 76 to 78 are shared row values, and 79 to 92 read the X flags.
                        if (TRNSFER) XCV[76] = 1.0;
                        if (NOPOUB04) XCV[77] = 1.0;
                        if (NOPRDAY) XCV[78] = 1.0;
                        if (XCHF) XCV[79] = 1.0;
                        if (XVALVE) XCV[80] = 1.0;
                        if (XHTN_C) XCV[81] = 1.0;
                        if (XPARA) XCV[82] = 1.0;
                        if (XNEURO) XCV[83] = 1.0;
                        if (XCHRNLUNG) XCV[84] = 1.0;
                        if (XRENLFAIL) XCV[85] = 1.0;
                        if (XLIVER) XCV[86] = 1.0;
                        if (XARTH) XCV[87] = 1.0;
                        if (XOBESE) XCV[88] = 1.0;
                        if (XWGHTLOSS) XCV[89] = 1.0;
                        if (XBLDLOSS) XCV[90] = 1.0;
                        if (XANEMDEF) XCV[91] = 1.0;
                        if (XDRUG) XCV[92] = 1.0;
                        break;
                    // Indicator 8 uses no flags, so only the random slot and the MDC slot are set.
                    case 8:
                        // Calls UNIFORM.NextDouble() a second time rather than copying ZCV[2], so
                        // XCV[2] is not tied to the value drawn for ZCV[2].
                        XCV[2] = ((UNIFORM.NextDouble() <= 0.5) ? 1 : 0);
                        if (MDC == 5) XCV[1] = 1.0;

                        break;
                    // Same SEXCAT, MDRG, MDC and else-60 mapping as the ZCV case.
                    case 9:
                        if (SEXCAT == 2) XCV[1] = 1.0;
                        if (MDRG == "107") XCV[2] = 1.0; else if (MDRG == "302") XCV[3] = 1.0; else if (MDRG == "401") XCV[4] = 1.0; else if (MDRG == "503") XCV[5] = 1.0; else if (MDRG == "504") XCV[6] = 1.0; else if (MDRG == "507") XCV[7] = 1.0; else if (MDRG == "508") XCV[8] = 1.0; else if (MDRG == "509") XCV[9] = 1.0; else if (MDRG == "514") XCV[10] = 1.0; else if (MDRG == "519") XCV[11] = 1.0; else if (MDRG == "601") XCV[12] = 1.0; else if (MDRG == "602") XCV[13] = 1.0; else if (MDRG == "603") XCV[14] = 1.0; else if (MDRG == "604") XCV[15] = 1.0; else if (MDRG == "606") XCV[16] = 1.0; else if (MDRG == "609") XCV[17] = 1.0; else if (MDRG == "610") XCV[18] = 1.0; else if (MDRG == "701") XCV[19] = 1.0; else if (MDRG == "704") XCV[20] = 1.0; else if (MDRG == "705") XCV[21] = 1.0; else if (MDRG == "803") XCV[22] = 1.0; else if (MDRG == "805") XCV[23] = 1.0; else if (MDRG == "807") { } else if (MDRG == "808") XCV[24] = 1.0; else if (MDRG == "902") XCV[25] = 1.0; else if (MDRG == "903") XCV[26] = 1.0; else if (MDRG == "904") XCV[27] = 1.0; else if (MDRG == "1003") XCV[28] = 1.0; else if (MDRG == "1005") XCV[29] = 1.0; else if (MDRG == "1101") XCV[30] = 1.0; else if (MDRG == "1103") XCV[31] = 1.0; else if (MDRG == "1105") XCV[32] = 1.0; else if (MDRG == "1109") XCV[33] = 1.0; else if (MDRG == "1204") XCV[34] = 1.0; else if (MDRG == "1303") XCV[35] = 1.0; else if (MDRG == "1304") XCV[36] = 1.0; else if (MDRG == "1707") XCV[37] = 1.0; else if (MDRG == "1801") XCV[38] = 1.0; else if (MDRG == "1802") XCV[39] = 1.0; else if (MDRG == "2104") XCV[40] = 1.0; else if (MDRG == "2408") XCV[41] = 1.0; else if (MDRG == "7702") XCV[42] = 1.0; else if (MDC == 1) XCV[43] = 1.0; else if (MDC == 3) XCV[44] = 1.0; else if (MDC == 4) XCV[45] = 1.0; else if (MDC == 5) XCV[46] = 1.0; else if (MDC == 6) XCV[47] = 1.0; else if (MDC == 7) XCV[48] = 1.0; else if (MDC == 8) XCV[49] = 1.0; else if (MDC == 9) XCV[50] = 1.0; else if (MDC == 10) XCV[51] = 1.0; else if (MDC == 11) XCV[52] = 1.0; else if (MDC == 12) XCV[53] = 1.0; else if (MDC == 13) XCV[54] = 1.0; else if (MDC == 16) XCV[55] = 1.0; else if (MDC == 17) XCV[56] = 1.0; else if (MDC == 18) XCV[57] = 1.0; else if (MDC == 21) XCV[58] = 1.0; else if (MDC == 24) XCV[59] = 1.0; else XCV[60] = 1.0;

                        // 61 and 62 are shared, and 63 to 72 read the X flags.
                        if (TRNSFER) XCV[61] = 1.0;
                        if (NOPOUB04) XCV[62] = 1.0;
                        if (XCHF) XCV[63] = 1.0;
                        if (XVALVE) XCV[64] = 1.0;
                        if (XPERIVASC) XCV[65] = 1.0;
                        if (XHTN_C) XCV[66] = 1.0;
                        if (XDM) XCV[67] = 1.0;
                        if (XRENLFAIL) XCV[68] = 1.0;
                        if (XLIVER) XCV[69] = 1.0;
                        if (XTUMOR) XCV[70] = 1.0;
                        if (XANEMDEF) XCV[71] = 1.0;
                        if (XDRUG) XCV[72] = 1.0;
                        break;
                    // Same age groups and MDRG "602" rule as the ZCV case.
                    case 10:
                        if (SEXCAT == 2) XCV[1] = 1.0;
                        if (POPCAT == 5 || POPCAT == 6 || POPCAT == 7 || POPCAT == 8 || POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) XCV[2] = 1.0; else if (POPCAT == 13) { } else if (POPCAT == 14 || POPCAT == 15 || POPCAT == 16) XCV[3] = 1.0; else if (POPCAT == 17 || POPCAT == 18) XCV[4] = 1.0;
                        if (MDRG == "503") XCV[5] = 1.0; else if (MDRG == "508") XCV[6] = 1.0; else if (MDRG == "602") { } else if (MDC == 4) XCV[7] = 1.0; else if (MDC == 7) XCV[8] = 1.0; else if (MDC == 8) XCV[9] = 1.0; else XCV[10] = 1.0;

                        // Same column order as the ZCV case, VALVE first at 11.
                        if (XVALVE) XCV[11] = 1.0;
                        if (XOBESE) XCV[12] = 1.0;
                        if (XRENLFAIL) XCV[13] = 1.0;
                        if (XPERIVASC) XCV[14] = 1.0;
                        if (XCHF) XCV[15] = 1.0;
                        if (XLIVER) XCV[16] = 1.0;
                        if (XDMCX) XCV[17] = 1.0;
                        if (XHTN_C) XCV[18] = 1.0;
                        break;
                    // Same SEXCAT and age mapping as the ZCV case.
                    case 11:
                        if (SEXCAT == 2) XCV[1] = 1.0;
                        if (POPCAT == 5) XCV[2] = 1.0; else if (POPCAT == 6) XCV[3] = 1.0; else if (POPCAT == 7) XCV[4] = 1.0; else if (POPCAT == 8) XCV[5] = 1.0; else if (POPCAT == 9) XCV[6] = 1.0; else if (POPCAT == 10) XCV[7] = 1.0; else if (POPCAT == 11) XCV[8] = 1.0; else if (POPCAT == 12) XCV[9] = 1.0; else if (POPCAT == 13) { } else if (POPCAT == 14) XCV[10] = 1.0; else if (POPCAT == 15) XCV[11] = 1.0; else if (POPCAT == 16) XCV[12] = 1.0; else if (POPCAT == 17) XCV[13] = 1.0; else if (POPCAT == 18) XCV[14] = 1.0;
                        // Same chain as the ZCV case, ending in XCV[66].
                        if (MDRG == "101") XCV[15] = 1.0; else if (MDRG == "102") XCV[16] = 1.0; else if (MDRG == "103") XCV[17] = 1.0; else if (MDRG == "107") XCV[18] = 1.0; else if (MDRG == "601") XCV[19] = 1.0; else if (MDRG == "602") XCV[20] = 1.0; else if (MDRG == "603") XCV[21] = 1.0; else if (MDRG == "604") XCV[22] = 1.0; else if (MDRG == "607") XCV[23] = 1.0; else if (MDRG == "610") XCV[24] = 1.0; else if (MDRG == "611") XCV[25] = 1.0; else if (MDRG == "701") XCV[26] = 1.0; else if (MDRG == "704") XCV[27] = 1.0; else if (MDRG == "705") XCV[28] = 1.0; else if (MDRG == "801") XCV[29] = 1.0; else if (MDRG == "802") XCV[30] = 1.0; else if (MDRG == "803") XCV[31] = 1.0; else if (MDRG == "805") XCV[32] = 1.0; else if (MDRG == "806") XCV[33] = 1.0; else if (MDRG == "807") { } else if (MDRG == "808") XCV[34] = 1.0; else if (MDRG == "811") XCV[35] = 1.0; else if (MDRG == "815") XCV[36] = 1.0; else if (MDRG == "826") XCV[37] = 1.0; else if (MDRG == "901") XCV[38] = 1.0; else if (MDRG == "1001") XCV[39] = 1.0; else if (MDRG == "1003") XCV[40] = 1.0; else if (MDRG == "1102") XCV[41] = 1.0; else if (MDRG == "1103") XCV[42] = 1.0; else if (MDRG == "1104") XCV[43] = 1.0; else if (MDRG == "1201") XCV[44] = 1.0; else if (MDRG == "1302") XCV[45] = 1.0; else if (MDRG == "1303") XCV[46] = 1.0; else if (MDRG == "1304") XCV[47] = 1.0; else if (MDRG == "1707") XCV[48] = 1.0; else if (MDRG == "1709") XCV[49] = 1.0; else if (MDRG == "1801") XCV[50] = 1.0; else if (MDRG == "1802") XCV[51] = 1.0; else if (MDRG == "2104") XCV[52] = 1.0; else if (MDRG == "7702") XCV[53] = 1.0; else if (MDC == 1) XCV[54] = 1.0; else if (MDC == 3) XCV[55] = 1.0; else if (MDC == 6) XCV[56] = 1.0; else if (MDC == 7) XCV[57] = 1.0; else if (MDC == 8) XCV[58] = 1.0; else if (MDC == 10) XCV[59] = 1.0; else if (MDC == 11) XCV[60] = 1.0; else if (MDC == 12) XCV[61] = 1.0; else if (MDC == 13) XCV[62] = 1.0; else if (MDC == 16) XCV[63] = 1.0; else if (MDC == 17) XCV[64] = 1.0; else if (MDC == 21) XCV[65] = 1.0; else XCV[66] = 1.0;

                        // 67 to 69 are shared, and 70 to 86 read the X flags.
                        if (TRNSFER) XCV[67] = 1.0;
                        if (NOPOUB04) XCV[68] = 1.0;
                        if (NOPRDAY) XCV[69] = 1.0;
                        if (XCHF) XCV[70] = 1.0;
                        if (XVALVE) XCV[71] = 1.0;
                        if (XPULMCIRC) XCV[72] = 1.0;
                        if (XHTN_C) XCV[73] = 1.0;
                        if (XPARA) XCV[74] = 1.0;
                        if (XNEURO) XCV[75] = 1.0;
                        if (XCHRNLUNG) XCV[76] = 1.0;
                        if (XDM) XCV[77] = 1.0;
                        if (XHYPOTHY) XCV[78] = 1.0;
                        if (XRENLFAIL) XCV[79] = 1.0;
                        if (XLIVER) XCV[80] = 1.0;
                        if (XMETS) XCV[81] = 1.0;
                        if (XOBESE) XCV[82] = 1.0;
                        if (XWGHTLOSS) XCV[83] = 1.0;
                        if (XANEMDEF) XCV[84] = 1.0;
                        if (XALCOHOL) XCV[85] = 1.0;
                        if (XDRUG) XCV[86] = 1.0;
                        break;
                    case 12:
                        // This chain has no POPCAT 13 branch, but since nothing follows it, POPCAT
                        // 13 still marks no age column, just as in the ZCV case.
                        if (POPCAT == 5) XCV[1] = 1.0; else if (POPCAT == 6) XCV[2] = 1.0; else if (POPCAT == 7) XCV[3] = 1.0; else if (POPCAT == 8) XCV[4] = 1.0; else if (POPCAT == 9) XCV[5] = 1.0; else if (POPCAT == 10) XCV[6] = 1.0; else if (POPCAT == 11 || POPCAT == 12) XCV[7] = 1.0; else if (POPCAT == 14 || POPCAT == 15) XCV[8] = 1.0; else if (POPCAT == 16) XCV[9] = 1.0; else if (POPCAT == 17) XCV[10] = 1.0; else if (POPCAT == 18) XCV[11] = 1.0;
                        // Same mapping as the ZCV chain, with "807" at 42 and no final else.
                        if (MDRG == "101") XCV[12] = 1.0; else if (MDRG == "102") XCV[13] = 1.0; else if (MDRG == "103") XCV[14] = 1.0; else if (MDRG == "104") XCV[15] = 1.0; else if (MDRG == "105") XCV[16] = 1.0; else if (MDRG == "107") XCV[17] = 1.0; else if (MDRG == "108") XCV[18] = 1.0; else if (MDRG == "401") XCV[19] = 1.0; else if (MDRG == "402") XCV[20] = 1.0; else if (MDRG == "502") XCV[21] = 1.0; else if (MDRG == "503") XCV[22] = 1.0; else if (MDRG == "505") XCV[23] = 1.0; else if (MDRG == "507") XCV[24] = 1.0; else if (MDRG == "508") XCV[25] = 1.0; else if (MDRG == "509") XCV[26] = 1.0; else if (MDRG == "511") XCV[27] = 1.0; else if (MDRG == "514") XCV[28] = 1.0; else if (MDRG == "519") XCV[29] = 1.0; else if (MDRG == "601") XCV[30] = 1.0; else if (MDRG == "602") XCV[31] = 1.0; else if (MDRG == "603") XCV[32] = 1.0; else if (MDRG == "604") XCV[33] = 1.0; else if (MDRG == "611") XCV[34] = 1.0; else if (MDRG == "701") XCV[35] = 1.0; else if (MDRG == "705") XCV[36] = 1.0; else if (MDRG == "801") XCV[37] = 1.0; else if (MDRG == "802") XCV[38] = 1.0; else if (MDRG == "804") XCV[39] = 1.0; else if (MDRG == "805") XCV[40] = 1.0; else if (MDRG == "806") XCV[41] = 1.0; else if (MDRG == "807") XCV[42] = 1.0; else if (MDRG == "808") XCV[43] = 1.0; else if (MDRG == "811") XCV[44] = 1.0; else if (MDRG == "815") XCV[45] = 1.0; else if (MDRG == "1001") XCV[46] = 1.0; else if (MDRG == "1003") XCV[47] = 1.0; else if (MDRG == "1006") XCV[48] = 1.0; else if (MDRG == "1101") XCV[49] = 1.0; else if (MDRG == "1102") XCV[50] = 1.0; else if (MDRG == "1103") XCV[51] = 1.0; else if (MDRG == "1104") XCV[52] = 1.0; else if (MDRG == "1107") XCV[53] = 1.0; else if (MDRG == "1109") XCV[54] = 1.0; else if (MDRG == "1201") XCV[55] = 1.0; else if (MDRG == "1301") XCV[56] = 1.0; else if (MDRG == "1302") XCV[57] = 1.0; else if (MDRG == "1303") XCV[58] = 1.0; else if (MDRG == "1304") XCV[59] = 1.0; else if (MDRG == "1707") XCV[60] = 1.0; else if (MDRG == "1708") XCV[61] = 1.0; else if (MDRG == "1709") XCV[62] = 1.0; else if (MDRG == "1801") XCV[63] = 1.0; else if (MDRG == "1802") XCV[64] = 1.0; else if (MDRG == "2104") XCV[65] = 1.0; else if (MDRG == "2406") XCV[66] = 1.0; else if (MDRG == "2407") XCV[67] = 1.0; else if (MDRG == "2408") XCV[68] = 1.0; else if (MDRG == "2501") XCV[69] = 1.0; else if (MDRG == "7701") XCV[70] = 1.0; else if (MDRG == "7702") XCV[71] = 1.0; else if (MDC == 1) XCV[72] = 1.0; else if (MDC == 4) XCV[73] = 1.0; else if (MDC == 5) XCV[74] = 1.0; else if (MDC == 7) XCV[75] = 1.0; else if (MDC == 11) XCV[76] = 1.0; else if (MDC == 12) XCV[77] = 1.0; else if (MDC == 16) XCV[78] = 1.0; else if (MDC == 17) XCV[79] = 1.0; else if (MDC == 18) XCV[80] = 1.0; else if (MDC == 21) XCV[81] = 1.0; else if (MDC == 22) XCV[82] = 1.0; else if (MDC == 24) XCV[83] = 1.0; else if (MDC == 25) XCV[84] = 1.0;

                        // TRNSFER at 85 is shared, and 86 to 108 read the X flags.
                        if (TRNSFER) XCV[85] = 1.0;
                        if (XCHF) XCV[86] = 1.0;
                        if (XVALVE) XCV[87] = 1.0;
                        if (XPULMCIRC) XCV[88] = 1.0;
                        if (XPERIVASC) XCV[89] = 1.0;
                        if (XHTN_C) XCV[90] = 1.0;
                        if (XPARA) XCV[91] = 1.0;
                        if (XNEURO) XCV[92] = 1.0;
                        if (XCHRNLUNG) XCV[93] = 1.0;
                        if (XDM) XCV[94] = 1.0;
                        if (XHYPOTHY) XCV[95] = 1.0;
                        if (XRENLFAIL) XCV[96] = 1.0;
                        if (XAIDS) XCV[97] = 1.0;
                        if (XLYMPH) XCV[98] = 1.0;
                        if (XMETS) XCV[99] = 1.0;
                        if (XTUMOR) XCV[100] = 1.0;
                        if (XOBESE) XCV[101] = 1.0;
                        if (XWGHTLOSS) XCV[102] = 1.0;
                        if (XBLDLOSS) XCV[103] = 1.0;
                        if (XANEMDEF) XCV[104] = 1.0;
                        if (XALCOHOL) XCV[105] = 1.0;
                        if (XDRUG) XCV[106] = 1.0;
                        if (XPSYCH) XCV[107] = 1.0;
                        if (XDEPRESS) XCV[108] = 1.0;
                        break;
                    // Same grouped ages and chain as the ZCV case, including the empty "807"
                    // branch and the else at 22.
                    case 13:
                        if (SEXCAT == 2) XCV[1] = 1.0;
                        if (POPCAT == 5 || POPCAT == 6 || POPCAT == 7 || POPCAT == 8) XCV[2] = 1.0; else if (POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) XCV[3] = 1.0; else if (POPCAT == 13) { } else if (POPCAT == 14) XCV[4] = 1.0; else if (POPCAT == 15) XCV[5] = 1.0; else if (POPCAT == 16) XCV[6] = 1.0; else if (POPCAT == 17) XCV[7] = 1.0; else if (POPCAT == 18) XCV[8] = 1.0;
                        if (MDRG == "503") XCV[9] = 1.0; else if (MDRG == "505") XCV[10] = 1.0; else if (MDRG == "508") XCV[11] = 1.0; else if (MDRG == "601") XCV[12] = 1.0; else if (MDRG == "602") XCV[13] = 1.0; else if (MDRG == "806") XCV[14] = 1.0; else if (MDRG == "807") { } else if (MDRG == "1003") XCV[15] = 1.0; else if (MDRG == "1104") XCV[16] = 1.0; else if (MDC == 4) XCV[17] = 1.0; else if (MDC == 5) XCV[18] = 1.0; else if (MDC == 7) XCV[19] = 1.0; else if (MDC == 8) XCV[20] = 1.0; else if (MDC == 10) XCV[21] = 1.0; else XCV[22] = 1.0;

                        if (TRNSFER) XCV[23] = 1.0;
                        if (XCHF) XCV[24] = 1.0;
                        if (XVALVE) XCV[25] = 1.0;
                        if (XPULMCIRC) XCV[26] = 1.0;
                        if (XHTN_C) XCV[27] = 1.0;
                        if (XPARA) XCV[28] = 1.0;
                        if (XCHRNLUNG) XCV[29] = 1.0;
                        if (XHYPOTHY) XCV[30] = 1.0;
                        if (XRENLFAIL) XCV[31] = 1.0;
                        if (XLIVER) XCV[32] = 1.0;
                        if (XOBESE) XCV[33] = 1.0;
                        if (XWGHTLOSS) XCV[34] = 1.0;
                        if (XALCOHOL) XCV[35] = 1.0;
                        if (XDEPRESS) XCV[36] = 1.0;
                        break;
                    // Columns 10 to 15 from the X flags only.
                    case 14:
                        if (XCHF) XCV[10] = 1.0;
                        if (XHTN_C) XCV[11] = 1.0;
                        if (XCHRNLUNG) XCV[12] = 1.0;
                        if (XOBESE) XCV[13] = 1.0;
                        if (XWGHTLOSS) XCV[14] = 1.0;
                        if (XALCOHOL) XCV[15] = 1.0;
                        break;
                    // Columns 1 to 4 are the same as in the ZCV case.
                    case 15:
                        if (SEXCAT == 2) XCV[1] = 1.0;
                        // The extra empty branches for POPCAT 13 to 18 change nothing, because
                        // those ages set no column in the ZCV case either.
                        if (POPCAT == 5) XCV[2] = 1.0; else if (POPCAT == 6) XCV[3] = 1.0; else if (POPCAT == 7 || POPCAT == 8 || POPCAT == 9 || POPCAT == 10 || POPCAT == 11 || POPCAT == 12) XCV[4] = 1.0; else if (POPCAT == 13 || POPCAT == 14 || POPCAT == 15 || POPCAT == 16 || POPCAT == 17) { } else if (POPCAT == 18) { }
                        // Same mapping as the ZCV chain, with "524" empty and no final else.
                        if (MDRG == "101") XCV[5] = 1.0; else if (MDRG == "103") XCV[6] = 1.0; else if (MDRG == "107") XCV[7] = 1.0; else if (MDRG == "302") XCV[8] = 1.0; else if (MDRG == "401") XCV[9] = 1.0; else if (MDRG == "402") XCV[10] = 1.0; else if (MDRG == "416") XCV[11] = 1.0; else if (MDRG == "502") XCV[12] = 1.0; else if (MDRG == "503") XCV[13] = 1.0; else if (MDRG == "504") XCV[14] = 1.0; else if (MDRG == "505") XCV[15] = 1.0; else if (MDRG == "506") XCV[16] = 1.0; else if (MDRG == "507") XCV[17] = 1.0; else if (MDRG == "508") XCV[18] = 1.0; else if (MDRG == "510") XCV[19] = 1.0; else if (MDRG == "511") XCV[20] = 1.0; else if (MDRG == "513") XCV[21] = 1.0; else if (MDRG == "514") XCV[22] = 1.0; else if (MDRG == "519") XCV[23] = 1.0; else if (MDRG == "520") XCV[24] = 1.0; else if (MDRG == "522") XCV[25] = 1.0; else if (MDRG == "524") { } else if (MDRG == "601") XCV[26] = 1.0; else if (MDRG == "602") XCV[27] = 1.0; else if (MDRG == "603") XCV[28] = 1.0; else if (MDRG == "604") XCV[29] = 1.0; else if (MDRG == "606") XCV[30] = 1.0; else if (MDRG == "609") XCV[31] = 1.0; else if (MDRG == "610") XCV[32] = 1.0; else if (MDRG == "611") XCV[33] = 1.0; else if (MDRG == "621") XCV[34] = 1.0; else if (MDRG == "701") XCV[35] = 1.0; else if (MDRG == "702") XCV[36] = 1.0; else if (MDRG == "703") XCV[37] = 1.0; else if (MDRG == "704") XCV[38] = 1.0; else if (MDRG == "705") XCV[39] = 1.0; else if (MDRG == "712") XCV[40] = 1.0; else if (MDRG == "806") XCV[41] = 1.0; else if (MDRG == "807") XCV[42] = 1.0; else if (MDRG == "815") XCV[43] = 1.0; else if (MDRG == "816") XCV[44] = 1.0; else if (MDRG == "1001") XCV[45] = 1.0; else if (MDRG == "1003") XCV[46] = 1.0; else if (MDRG == "1005") XCV[47] = 1.0; else if (MDRG == "1006") XCV[48] = 1.0; else if (MDRG == "1101") XCV[49] = 1.0; else if (MDRG == "1102") XCV[50] = 1.0; else if (MDRG == "1103") XCV[51] = 1.0; else if (MDRG == "1104") XCV[52] = 1.0; else if (MDRG == "1105") XCV[53] = 1.0; else if (MDRG == "1107") XCV[54] = 1.0; else if (MDRG == "1109") XCV[55] = 1.0; else if (MDRG == "1201") XCV[56] = 1.0; else if (MDRG == "1204") XCV[57] = 1.0; else if (MDRG == "1301") XCV[58] = 1.0; else if (MDRG == "1302") XCV[59] = 1.0; else if (MDRG == "1303") XCV[60] = 1.0; else if (MDRG == "1304") XCV[61] = 1.0; else if (MDRG == "1305") XCV[62] = 1.0; else if (MDRG == "1306") XCV[63] = 1.0; else if (MDRG == "1307") XCV[64] = 1.0; else if (MDRG == "1308") XCV[65] = 1.0; else if (MDRG == "1707") XCV[66] = 1.0; else if (MDRG == "1709") XCV[67] = 1.0; else if (MDRG == "1801") XCV[68] = 1.0; else if (MDRG == "1802") XCV[69] = 1.0; else if (MDRG == "2104") XCV[70] = 1.0; else if (MDRG == "2108") XCV[71] = 1.0; else if (MDRG == "2408") XCV[72] = 1.0; else if (MDRG == "7702") XCV[73] = 1.0; else if (MDC == 1) XCV[74] = 1.0; else if (MDC == 3) XCV[75] = 1.0; else if (MDC == 4) XCV[76] = 1.0; else if (MDC == 5) XCV[77] = 1.0; else if (MDC == 6) XCV[78] = 1.0; else if (MDC == 7) XCV[79] = 1.0; else if (MDC == 8) XCV[80] = 1.0; else if (MDC == 9) XCV[81] = 1.0; else if (MDC == 11) XCV[82] = 1.0; else if (MDC == 12) XCV[83] = 1.0; else if (MDC == 13) XCV[84] = 1.0; else if (MDC == 16) XCV[85] = 1.0; else if (MDC == 17) XCV[86] = 1.0; else if (MDC == 18) XCV[87] = 1.0; else if (MDC == 21) XCV[88] = 1.0; else if (MDC == 24) XCV[89] = 1.0;

                        // 90 and 91 are shared, and 92 to 99 read the X flags.
                        if (TRNSFER) XCV[90] = 1.0;
                        if (NOPRDAY) XCV[91] = 1.0;
                        if (XPERIVASC) XCV[92] = 1.0;
                        if (XDM) XCV[93] = 1.0;
                        if (XDMCX) XCV[94] = 1.0;
                        if (XRENLFAIL) XCV[95] = 1.0;
                        if (XOBESE) XCV[96] = 1.0;
                        if (XWGHTLOSS) XCV[97] = 1.0;
                        if (XBLDLOSS) XCV[98] = 1.0;
                        if (XANEMDEF) XCV[99] = 1.0;
                        break;
                    // Indicators 42 through 46 repeat indicator 4's XCV flag block exactly, at
                    // columns 71 to 87.
                    case 42:
                        if (TRNSFER) XCV[71] = 1.0;
                        if (XCHF) XCV[72] = 1.0;
                        if (XPULMCIRC) XCV[73] = 1.0;
                        if (XPERIVASC) XCV[74] = 1.0;
                        if (XHTN_C) XCV[75] = 1.0;
                        if (XPARA) XCV[76] = 1.0;
                        if (XDMCX) XCV[77] = 1.0;
                        if (XHYPOTHY) XCV[78] = 1.0;
                        if (XRENLFAIL) XCV[79] = 1.0;
                        if (XLIVER) XCV[80] = 1.0;
                        if (XMETS) XCV[81] = 1.0;
                        if (XWGHTLOSS) XCV[82] = 1.0;
                        if (XBLDLOSS) XCV[83] = 1.0;
                        if (XANEMDEF) XCV[84] = 1.0;
                        if (XDRUG) XCV[85] = 1.0;
                        if (XPSYCH) XCV[86] = 1.0;
                        if (XDEPRESS) XCV[87] = 1.0;
                        break;
                    case 43:
                        if (TRNSFER) XCV[71] = 1.0;
                        if (XCHF) XCV[72] = 1.0;
                        if (XPULMCIRC) XCV[73] = 1.0;
                        if (XPERIVASC) XCV[74] = 1.0;
                        if (XHTN_C) XCV[75] = 1.0;
                        if (XPARA) XCV[76] = 1.0;
                        if (XDMCX) XCV[77] = 1.0;
                        if (XHYPOTHY) XCV[78] = 1.0;
                        if (XRENLFAIL) XCV[79] = 1.0;
                        if (XLIVER) XCV[80] = 1.0;
                        if (XMETS) XCV[81] = 1.0;
                        if (XWGHTLOSS) XCV[82] = 1.0;
                        if (XBLDLOSS) XCV[83] = 1.0;
                        if (XANEMDEF) XCV[84] = 1.0;
                        if (XDRUG) XCV[85] = 1.0;
                        if (XPSYCH) XCV[86] = 1.0;
                        if (XDEPRESS) XCV[87] = 1.0;
                        break;
                    case 44:
                        if (TRNSFER) XCV[71] = 1.0;
                        if (XCHF) XCV[72] = 1.0;
                        if (XPULMCIRC) XCV[73] = 1.0;
                        if (XPERIVASC) XCV[74] = 1.0;
                        if (XHTN_C) XCV[75] = 1.0;
                        if (XPARA) XCV[76] = 1.0;
                        if (XDMCX) XCV[77] = 1.0;
                        if (XHYPOTHY) XCV[78] = 1.0;
                        if (XRENLFAIL) XCV[79] = 1.0;
                        if (XLIVER) XCV[80] = 1.0;
                        if (XMETS) XCV[81] = 1.0;
                        if (XWGHTLOSS) XCV[82] = 1.0;
                        if (XBLDLOSS) XCV[83] = 1.0;
                        if (XANEMDEF) XCV[84] = 1.0;
                        if (XDRUG) XCV[85] = 1.0;
                        if (XPSYCH) XCV[86] = 1.0;
                        if (XDEPRESS) XCV[87] = 1.0;
                        break;
                    case 45:
                        if (TRNSFER) XCV[71] = 1.0;
                        if (XCHF) XCV[72] = 1.0;
                        if (XPULMCIRC) XCV[73] = 1.0;
                        if (XPERIVASC) XCV[74] = 1.0;
                        if (XHTN_C) XCV[75] = 1.0;
                        if (XPARA) XCV[76] = 1.0;
                        if (XDMCX) XCV[77] = 1.0;
                        if (XHYPOTHY) XCV[78] = 1.0;
                        if (XRENLFAIL) XCV[79] = 1.0;
                        if (XLIVER) XCV[80] = 1.0;
                        if (XMETS) XCV[81] = 1.0;
                        if (XWGHTLOSS) XCV[82] = 1.0;
                        if (XBLDLOSS) XCV[83] = 1.0;
                        if (XANEMDEF) XCV[84] = 1.0;
                        if (XDRUG) XCV[85] = 1.0;
                        if (XPSYCH) XCV[86] = 1.0;
                        if (XDEPRESS) XCV[87] = 1.0;
                        break;
                    // The last case. After it, a POA row's XCV holds 0.0 or 1.0 in every slot from
                    // 1 to XLen.
                    case 46:
                        if (TRNSFER) XCV[71] = 1.0;
                        if (XCHF) XCV[72] = 1.0;
                        if (XPULMCIRC) XCV[73] = 1.0;
                        if (XPERIVASC) XCV[74] = 1.0;
                        if (XHTN_C) XCV[75] = 1.0;
                        if (XPARA) XCV[76] = 1.0;
                        if (XDMCX) XCV[77] = 1.0;
                        if (XHYPOTHY) XCV[78] = 1.0;
                        if (XRENLFAIL) XCV[79] = 1.0;
                        if (XLIVER) XCV[80] = 1.0;
                        if (XMETS) XCV[81] = 1.0;
                        if (XWGHTLOSS) XCV[82] = 1.0;
                        if (XBLDLOSS) XCV[83] = 1.0;
                        if (XANEMDEF) XCV[84] = 1.0;
                        if (XDRUG) XCV[85] = 1.0;
                        if (XPSYCH) XCV[86] = 1.0;
                        if (XDEPRESS) XCV[87] = 1.0;
                        break;
                }
            }
        }
	}
}
