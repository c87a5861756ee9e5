/*
 * Computes, one indicator at a time, per-discharge vectors of 0/1 slots (ZCV, and XCV when the row
 * has POA data) and passes each discharge on to CalculateDischargeExpected. The constructor loads
 * this module's ra_formats rows into a DataTable keyed by indicator number, format and key value,
 * which every later lookup searches. PDISetModule first deletes the indicator's discharge_expected
 * rows. As written, it then takes the SkipCalculate branch and returns. Past that return, it
 * streams discharge_main rows with derived categories and set flags, fills generic slots from
 * ra_formats and indicator-specific slots in IndicatorSpecific, then calls the calculation. All
 * per-row values live in instance fields that each Read overwrites, so the steps must run in order
 * within one row.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using ZENVITRA.DataApplicationBlock;

using System.Windows.Forms;
namespace RARates
{
    /// <summary>
    /// Holds one discharge's category values and set flags in the fields below. PDISetModule
    /// overwrites them on every reader row before IndicatorSpecific and CalculateDischargeExpected
    /// use them, so calls on one instance must not overlap.
    /// </summary>
    class PDIIndicatorRA : QIRARates
    {
        /// <summary>
        /// Category codes from the current row. PAGECAT is the query's age bucket 1 to 5, or 0
        /// outside that range; AGEDCAT and BWHTCAT are read straight from discharge_main columns.
        /// </summary>
        int AGEDCAT;  //Not from ra_formats
        int PAGECAT;  //Not from ra_formats
        int BWHTCAT;  //Not from ra_formats

        /// <summary>
        /// True only when the row's MULTIPL column text is "1"; only the indicator 6 branches read
        /// it.
        /// </summary>
        bool MULTIPL;  //Not from ra_formats

        /// <summary>
        /// Each CCS flag is true when the discharge has at least one non-primary
        /// discharge_matching_sets row with that set name, whatever its poa value; CCS221 has no
        /// query column and is reset to false on every row.
        /// </summary>
        bool CCS39;  //Not from ra_formats
        bool CCS52;  //Not from ra_formats
        bool CCS58;  //Not from ra_formats
        bool CCS62;  //Not from ra_formats
        bool CCS63;  //Not from ra_formats
        bool CCS65;  //Not from ra_formats
        bool CCS81;  //Not from ra_formats
        bool CCS82;  //Not from ra_formats
        bool CCS83;  //Not from ra_formats
        bool CCS95;  //Not from ra_formats
        bool CCS103;  //Not from ra_formats
        bool CCS108;  //Not from ra_formats
        bool CCS133;  //Not from ra_formats
        bool CCS138;  //Not from ra_formats
        bool CCS151;  //Not from ra_formats
        bool CCS213;  //Not from ra_formats
        bool CCS214;  //Not from ra_formats
        bool CCS217;  //Not from ra_formats
        bool CCS221;  //Not from ra_formats
        bool CCS224;  //Not from ra_formats

        /// <summary>
        /// Same flags restricted to set rows whose poa is '1'. They are reloaded only for rows
        /// where NOPOA is false, so on other rows they still hold an earlier row's values, which
        /// IndicatorSpecific never sees because it reads them only inside its !NOPOA block.
        /// </summary>
        bool XCCS39;  //Not from ra_formats
        bool XCCS52;  //Not from ra_formats
        bool XCCS58;  //Not from ra_formats
        bool XCCS62;  //Not from ra_formats
        bool XCCS63;  //Not from ra_formats
        bool XCCS65;  //Not from ra_formats
        bool XCCS81;  //Not from ra_formats
        bool XCCS82;  //Not from ra_formats
        bool XCCS83;  //Not from ra_formats
        bool XCCS95;  //Not from ra_formats
        bool XCCS103;  //Not from ra_formats
        bool XCCS108;  //Not from ra_formats
        bool XCCS133;  //Not from ra_formats
        bool XCCS138;  //Not from ra_formats
        bool XCCS151;  //Not from ra_formats
        bool XCCS213;  //Not from ra_formats
        bool XCCS214;  //Not from ra_formats
        bool XCCS217;  //Not from ra_formats
        bool XCCS221;  //Not from ra_formats
        bool XCCS224;  //Not from ra_formats

        /// <summary>
        /// Per-indicator risk categories from discharge_main, with null mapped to 0 by the query;
        /// no branch below tests 0 or 1, so those values set no slot.
        /// </summary>
        int HPPD01;  //Not from ra_formats
        int HPPD06;  //Not from ra_formats
        int HPPD10;  //Not from ra_formats
        int GPPD01;  //Not from ra_formats
        int GPPD02;  //Not from ra_formats
        int GPPD08;  //Not from ra_formats
        int GPPD10;  //Not from ra_formats
        int GPPD11;  //Not from ra_formats
        int GPPD12;  //Not from ra_formats





        /// <summary>
        /// module must be set first because the folder paths and the ra_formats query parameter are
        /// both built from it.
        /// </summary>
        public PDIIndicatorRA(string mod) : base()
        {

          module = mod;
          loadNumToID();

          // Paths are plain concatenations, so raFolder needs a trailing separator; for module
          // "PDI" the work folder is raFolder + "PDI\work\".
          raDefFolder = raFolder + module + @"\" ;
          raWorkFolder = raFolder + module + @"\work\";

          // Built from the value ExtractStringFromSS returns for dbSecureConnString; the
          // connection stays closed here and is opened explicitly only around the reader in
          // PDISetModule.
          conn = new SqlConnection(QUALANIX.global.ExtractStringFromSS(QUALANIX.global.dbSecureConnString));

          // Parameterised so module is not spliced into the SQL; every ra_formats row for the
          // module, across all indicator numbers, is loaded once and narrowed later by the
          // indicator number in each Find key.
          query = "Select * from ra_formats where module = @module";

          try
          {
              // Tables[0] is the single result set; with no rows for the module the table is
              // empty, every later Find returns null and the first lookup on a row throws.
              dtRA = SqlHelper.ExecuteDataset(conn, CommandType.Text, query, new SqlParameter("@module", module)).Tables[0];
          }
          catch (SqlException sq)
          {
              // The SqlException stays as InnerException, so the database error remains visible
              // under this context message.
              throw new Exception("getting PDI ra_formats", sq);
          }
          //https://learn.microsoft.com/en-us/dotnet/api/system.data.datacolumn?view=netframework-4.6.2
          DataColumn[] destPk = { dtRA.Columns["indicator_number"], dtRA.Columns["format"], dtRA.Columns["key_value"] };
          // DataRowCollection.Find requires a primary key, and this three-part key makes each
          // lookup a single call such as Find({6, "MDC", 5}); setting it also requires the loaded
          // rows to be unique on indicator_number, format and key_value, otherwise this assignment
          // throws.
          dtRA.PrimaryKey = destPk;
        }


        /// <summary>
        /// Recomputes expected values for one indicator number N: clears its discharge_expected
        /// rows, then either copies through SkipCalculate or builds per-discharge vectors of ZLen
        /// and XLen slots. The constructor must have run so dtRA and the connection exist.
        /// </summary>
        public void PDISetModule(int N,  string PS, int ZLen, int XLen)
        {
            // Set true here, so the branch below runs and the method returns after SkipCalculate.
            bool skipSettings = true;
            indicator_number = N;
            // Removes the indicator's earlier expected rows, matched through indicators by module
            // and number, so rows written afterwards replace rather than add to them; the number
            // is concatenated into the SQL while module is passed as a parameter.
            query = "Delete discharge_expected From discharge_expected disxp " +
                            " Join indicators indic on indic.id = disxp.indicator_id " +
                            " Where indic.module = @module And " +
                            " indic.indicator_number = " + indicator_number.ToString();

            try
            {
                SqlHelper.ExecuteNonQuery(conn, CommandType.Text, query, new SqlParameter("@module", module));
            }
            catch (System.Data.SqlClient.SqlException se)
            {
                throw new Exception("PDICalcRARages.PDISetModule; Deleting discharge_expected for PDI" + indicator_number.ToString(), se);
            }

            // Deletion has already run, so even the copy path starts from an empty
            // discharge_expected for this indicator.
            if (skipSettings)
            {
                //No settings for this indicator, so copy discharge_main to discharge_expected 
                //replacing indicator_id with new indicators.id where indicator = given PDI# and module = "PDI"
                SkipCalculate(numToId[indicator_number], module + indicator_number.ToString());
                // Returning here leaves Z, X, ZCV, XCV and the reader untouched, and this method
                // never opens the connection on this path.
                return;
            }

            // Both arrays get one extra element because all loops and slot indices are 1-based,
            // leaving element 0 untouched. For ZLen 12 ZCV has 13 elements and slots 1..12 are
            // usable. Any ra_value or case slot above Z or X throws IndexOutOfRangeException.
            this.Z = ZLen;
            this.X = XLen;
            ZCV = new double[Z + 1];
            // Nullable so a row without POA data can leave every slot null, which stays distinct
            // from a 0 flag.
            XCV = new double?[X + 1];

            // indicator names both the flag column and its _pal companion in the query, e.g.
            // "PDI9" and "PDI9_pal" when module is "PDI" and N is 9.
            indicator = module + indicator_number.ToString();
            // fInd keeps the last two characters of a zero-padded number: N 6 gives "06", N 12
            // gives "012" and then "12".
            fInd = "0" + indicator_number.ToString();
            fInd = fInd.Substring(fInd.Length - 2, 2);
            // Cleared before the loop so an earlier call's key and hospital id do not remain if no
            // row is read.
            HOSPID = "";
            KEY = "";


             // Returns one row per discharge with a non-null value for this indicator and a
             // matching lookup_age row; the inner join drops ages missing from lookup_age. Rows
             // are sorted by hospital, then row_number. PAGECAT buckets ages: under 1 is 1, 1 to
             // under 3 is 2, 3 to under 6 is 3, 6 to under 13 is 4, 13 to under 18 is 5, else 0;
             // age 7 gives 4. Null or 0 payer and race both become 6 through IsNull.
             query = "Select dm.row_number as [KEY], 	dm.HOSPID, 	" +
                       " lka.age_cat_id as POPCAT,  " +
                       " (Case " +
                       " When dm.age >= 0 And dm.age < 1 Then 1 " +
                       " When dm.age >=1 And dm.age < 3 Then 2 " +
                       " When dm.age >=3 And dm.age < 6 Then 3 " +
                       " When dm.age >=6 And dm.age < 13 Then 4 " +
                       " When dm.age >=13 And dm.age < 18 Then 5 else 0 " +
                       " end) AS PAGECAT,  " +
                       " sex as SEXCAT, " +
                       " agedaycat AS AGEDCAT, " +
                       " BWHTCAT, " +
                       " IsNull(hpd1, 0) As HPPD01, " +
                       " IsNull(hpd6, 0) As HPPD06, " +
                       " IsNull(hpd10, 0) As HPPD10, " + 
                       " IsNull(pdi1_risk_cat, 0) As GPPD01, " +
                       " IsNull(pdi2_risk_cat, 0) As GPPD02, " +
                       " IsNull(pdi8_risk_cat, 0) As GPPD08, " +
                       " IsNull(pdi10_risk_cat, 0) As GPPD10, " +
                       " IsNull(pdi11_risk_cat, 0) As GPPD11, " +
                       " IsNull(pdi12_risk_cat, 0) As GPPD12, " +
                       " IsNull(rachs_multiple, 0) As MULTIPL, " +
                       " Case IsNull(dm.payer, 0)   " + //equiv of ResAdjmt_PAYCAT"
                       "        when null Then 6   " +
                       "        When 0 Then 6   " +
                       "        Else dm.payer End as PAYCAT,  " +
                       " Case IsNull(dm.race, 0)   " + //<-> ResAdjmt_RACECAT"
                       "        when null Then 6   " +
                       "        When 0 Then 6   " +
                       "        Else dm.race End as RACECAT,  " +
                       indicator + " as QIValue, " +
                       indicator + "_pal as QValue, " + 
                       " apr_drg as APRDRG, RISKMORT, XRISKMORT,  "+
                       " 1 as DISCWT, " +
                       " IsNull(no_poa,  1) as NOPOA, " +
                       " MDRG,  " +
                       " Case  	When (atype != 4 And (asource = 2 Or point_of_origin = 4)) Then 1 	Else 0 End As TRNSFER,  " +
                       " Case   	When asource != 0 And point_of_origin = 0 Then 1 	Else 0 End As NOPOUB04,  " +
                       " IsNull(dm.MDC, 0) as MDC, " +
                       " dm.mdrg, " +
                       " Case When (select count(dspr.prday) from discharge_procedures dspr Where dspr.row_number = dm.row_number And dspr.prday is not null and prday >= 0) > 0 Then 0 else 1 End As NOPRDAY," +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS39') > 0 Then 1 else 0 End As CCS39, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS52') > 0 Then 1 else 0 End As CCS52, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS58') > 0 Then 1 else 0 End As CCS58, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS62') > 0 Then 1 else 0 End As CCS62, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS63') > 0 Then 1 else 0 End As CCS63, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS65') > 0 Then 1 else 0 End As CCS65, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS81') > 0 Then 1 else 0 End As CCS81, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS82') > 0 Then 1 else 0 End As CCS82, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS83') > 0 Then 1 else 0 End As CCS83, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS95') > 0 Then 1 else 0 End As CCS95, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS103') > 0 Then 1 else 0 End As CCS103, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS108') > 0 Then 1 else 0 End As CCS108, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS133') > 0 Then 1 else 0 End As CCS133, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS138') > 0 Then 1 else 0 End As CCS138, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS151') > 0 Then 1 else 0 End As CCS151, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS213') > 0 Then 1 else 0 End As CCS213, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS214') > 0 Then 1 else 0 End As CCS214, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS217') > 0 Then 1 else 0 End As CCS217, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N' And set_name = 'CCS224') > 0 Then 1 else 0 End As CCS224, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS39') > 0 Then 1 else 0 End As XCCS39, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS52') > 0 Then 1 else 0 End As XCCS52, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS58') > 0 Then 1 else 0 End As XCCS58, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS62') > 0 Then 1 else 0 End As XCCS62, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS63') > 0 Then 1 else 0 End As XCCS63, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS65') > 0 Then 1 else 0 End As XCCS65, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS81') > 0 Then 1 else 0 End As XCCS81, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS82') > 0 Then 1 else 0 End As XCCS82, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS83') > 0 Then 1 else 0 End As XCCS83, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS95') > 0 Then 1 else 0 End As XCCS95, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS103') > 0 Then 1 else 0 End As XCCS103, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS108') > 0 Then 1 else 0 End As XCCS108, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS133') > 0 Then 1 else 0 End As XCCS133, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS138') > 0 Then 1 else 0 End As XCCS138, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS151') > 0 Then 1 else 0 End As XCCS151, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS213') > 0 Then 1 else 0 End As XCCS213, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS214') > 0 Then 1 else 0 End As XCCS214, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS217') > 0 Then 1 else 0 End As XCCS217, " +
                       " Case When (select count(*) from discharge_matching_sets dms Where dms.row_number = dm.row_number AND is_primary = 'N'  And  dms.poa = '1' And set_name = 'CCS224') > 0 Then 1 else 0 End As XCCS224 " +       
                       " From discharge_main dm " +
                       " Join lookup_age lka " + 
                       " On dm.age = lka.age " +
                       " Where " +indicator + " is not null " +
                       " Order By dm.HOSPID, " +
                       " dm.row_number";
                 
                 
             // The command text already carries every value, so no parameters are added; the
             // timeout comes from options rather than the default.
             cmdInd = new SqlCommand(query, conn);
             cmdInd.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
             rdrInd = null;
             // Opened here and closed only after the last row, because the data reader streams
             // rows over this connection while the loop runs.
             conn.Open();
             try
             {
                 rdrInd = cmdInd.ExecuteReader();
             }
             catch (System.Data.SqlClient.SqlException sq)
             {
                 throw new System.Exception("PDICalcRARages.PDISetModule; Get " + indicator, sq);
             }

            // Each iteration rebuilds the per-row fields and both vectors before calling
            // CalculateDischargeExpected, so only the XCCS flags can carry over from one discharge
            // to the next.
            while (rdrInd.Read())
            {
                //Reset the ZCV values
                for (int j = 1; j <= Z; j++)
                {
                    // Apart from the random draws, the lookups and IndicatorSpecific only set
                    // slots and never clear them, so without this reset a flag from the previous
                    // discharge would persist.
                    ZCV[j] = 0;
                }
                // The cast requires no_poa to come back as a SQL bit; IsNull defaults a missing
                // value to 1, so such rows count as NOPOA true.
                this.NOPOA = (bool)rdrInd["NOPOA"];

                //Reset the XCV values
                for (int j = 1; j <= X; j++)
                {
                    // With NOPOA true every XCV slot stays null for the row and none of the later
                    // XCV writes run; otherwise slots start at 0 like ZCV.
                    XCV[j] = null;
                    if (!NOPOA)
                    {
                        XCV[j] = 0;
                    }
                    //END POA specific
                }

                KEY = rdrInd["KEY"].ToString();
                HOSPID = rdrInd["HOSPID"].ToString();

                // Int32.Parse on ToString throws FormatException for DBNull, which renders as an
                // empty string. PAGECAT and the IsNull-wrapped columns always parse, but a null
                // sex value stops the run here.
                PAGECAT = Int32.Parse(rdrInd["PAGECAT"].ToString());
                SEXCAT = Int32.Parse(rdrInd["SEXCAT"].ToString());
                PAYCAT = Int32.Parse(rdrInd["PAYCAT"].ToString());
                RACECAT = Int32.Parse(rdrInd["RACECAT"].ToString());
                // Boolean.Parse accepts only "True" or "False" text, so the indicator column must
                // be a bit; the WHERE clause already excludes nulls.
                QIValue = Boolean.Parse(rdrInd["QIValue"].ToString());
                // QValue keeps three states as text: null gives "", true gives "1", false gives
                // "0".
                QValue = rdrInd["QValue"] == DBNull.Value ? "" : Boolean.Parse(rdrInd["QValue"].ToString()) ? "1" : "0";
                DISCWT = Double.Parse(rdrInd["DISCWT"].ToString());
                // TRNSFER is 1 when atype is not 4 and either asource is 2 or point_of_origin is
                // 4; comparing text with "1" turns any other value into false.
                TRNSFER = (rdrInd["TRNSFER"].ToString() == "1" ? true : false);
                // ++++ PDI only ++++
                MULTIPL = (rdrInd["MULTIPL"].ToString() == "1" ? true : false);
                // NOPOUB04 is 1 when asource is nonzero and point_of_origin is 0.
                NOPOUB04 = (rdrInd["NOPOUB04"].ToString() == "1" ? true : false);
                // NOPRDAY is 1 when the discharge has no procedure row with a non-null,
                // non-negative prday; one procedure with prday 0 is enough to make it 0.
                NOPRDAY = (rdrInd["NOPRDAY"].ToString() == "1" ? true : false);
                // All of these are IsNull-wrapped, so absent values arrive as 0 and parse.
                HPPD01 = Int32.Parse(rdrInd["HPPD01"].ToString());
                HPPD06 = Int32.Parse(rdrInd["HPPD06"].ToString());
                HPPD10 = Int32.Parse(rdrInd["HPPD10"].ToString());
                GPPD01 = Int32.Parse(rdrInd["GPPD01"].ToString());
                GPPD02 = Int32.Parse(rdrInd["GPPD02"].ToString());
                GPPD08 = Int32.Parse(rdrInd["GPPD08"].ToString());
                GPPD10 = Int32.Parse(rdrInd["GPPD10"].ToString());
                GPPD11 = Int32.Parse(rdrInd["GPPD11"].ToString());
                GPPD12 = Int32.Parse(rdrInd["GPPD12"].ToString());

                // MDC is IsNull-wrapped to 0; MDRG stays text because both the ra_formats lookup
                // and the case tests compare it as a string such as "1505".
                MDC = Int32.Parse(rdrInd["MDC"].ToString());
                MDRG = rdrInd["MDRG"].ToString();

                //==============================================================================
                ////++++ lookups
                AGEDCAT = Int32.Parse(rdrInd["AGEDCAT"].ToString());
                // AGEDCAT and BWHTCAT have no null default in the query, so a null in either stops
                // the run with a FormatException.
                BWHTCAT = Int32.Parse(rdrInd["BWHTCAT"].ToString());
                // These mirror the 0/1 subquery columns; CCS221 has no column and is fixed false.
                CCS39 = (rdrInd["CCS39"].ToString() == "1" ? true : false);
                CCS52 = (rdrInd["CCS52"].ToString() == "1" ? true : false);
                CCS58 = (rdrInd["CCS58"].ToString() == "1" ? true : false);
                CCS62 = (rdrInd["CCS62"].ToString() == "1" ? true : false);
                CCS63 = (rdrInd["CCS63"].ToString() == "1" ? true : false);
                CCS65 = (rdrInd["CCS65"].ToString() == "1" ? true : false);
                CCS81 = (rdrInd["CCS81"].ToString() == "1" ? true : false);
                CCS82 = (rdrInd["CCS82"].ToString() == "1" ? true : false);
                CCS83 = (rdrInd["CCS83"].ToString() == "1" ? true : false);
                CCS95 = (rdrInd["CCS95"].ToString() == "1" ? true : false);
                CCS103 = (rdrInd["CCS103"].ToString() == "1" ? true : false);
                CCS108 = (rdrInd["CCS108"].ToString() == "1" ? true : false);
                CCS133 = (rdrInd["CCS133"].ToString() == "1" ? true : false);
                CCS138 = (rdrInd["CCS138"].ToString() == "1" ? true : false);
                CCS151 = (rdrInd["CCS151"].ToString() == "1" ? true : false);
                CCS213 = (rdrInd["CCS213"].ToString() == "1" ? true : false);
                CCS214 = (rdrInd["CCS214"].ToString() == "1" ? true : false);
                CCS217 = (rdrInd["CCS217"].ToString() == "1" ? true : false);
                CCS221 = false;
                CCS224 = (rdrInd["CCS224"].ToString() == "1" ? true : false);

                // The XCCS flags are loaded only when the row has POA data, which is the only case
                // in which they are read.
                if (!this.NOPOA)
                {
                    XCCS39 = (rdrInd["XCCS39"].ToString() == "1" ? true : false);
                    XCCS52 = (rdrInd["XCCS52"].ToString() == "1" ? true : false);
                    XCCS58 = (rdrInd["XCCS58"].ToString() == "1" ? true : false);
                    XCCS62 = (rdrInd["XCCS62"].ToString() == "1" ? true : false);
                    XCCS63 = (rdrInd["XCCS63"].ToString() == "1" ? true : false);
                    XCCS65 = (rdrInd["XCCS65"].ToString() == "1" ? true : false);
                    XCCS81 = (rdrInd["XCCS81"].ToString() == "1" ? true : false);
                    XCCS82 = (rdrInd["XCCS82"].ToString() == "1" ? true : false);
                    XCCS83 = (rdrInd["XCCS83"].ToString() == "1" ? true : false);
                    XCCS95 = (rdrInd["XCCS95"].ToString() == "1" ? true : false);
                    XCCS103 = (rdrInd["XCCS103"].ToString() == "1" ? true : false);
                    XCCS108 = (rdrInd["XCCS108"].ToString() == "1" ? true : false);
                    XCCS133 = (rdrInd["XCCS133"].ToString() == "1" ? true : false);
                    XCCS138 = (rdrInd["XCCS138"].ToString() == "1" ? true : false);
                    XCCS151 = (rdrInd["XCCS151"].ToString() == "1" ? true : false);
                    XCCS213 = (rdrInd["XCCS213"].ToString() == "1" ? true : false);
                    XCCS214 = (rdrInd["XCCS214"].ToString() == "1" ? true : false);
                    XCCS217 = (rdrInd["XCCS217"].ToString() == "1" ? true : false);
                    XCCS221 = false;
                    XCCS224 = (rdrInd["XCCS224"].ToString() == "1" ? true : false);
                }
                //#### lookups ####^
                //==============================================================================

                 //==============================================================================
                //++++ ra_format ZCV
                SIDX = Int32.Parse(dtRA.Rows.Find(new object[] { N, "SEXCAT", SEXCAT })["ra_value"].ToString());
                // The SEXCAT lookup just above has no fallback, so ra_formats must hold a row for
                // every sex value met. For PAGECAT and the lookups below, a missing exact key
                // falls back to the row whose key_value is "OTHER". If the OTHER row is missing
                // too, indexing the null row throws.
                drRA = dtRA.Rows.Find(new object[] { N, "PAGECAT", PAGECAT });
                if( drRA == null)
                    PIDX = Int32.Parse(dtRA.Rows.Find(new object[] { N, "PAGECAT", "OTHER" })["ra_value"].ToString());
                else
                    PIDX = Int32.Parse(drRA["ra_value"].ToString());
                 //==============================================================================
                 //==============================================================================
                //++++ ZCV
                drRA = dtRA.Rows.Find(new object[] { N, "AGEDCAT", AGEDCAT });
                // Example: an AGEDCAT with no exact row for indicator N takes the OTHER row's
                // ra_value; if that is 0, no slot is set for age in days.
                if( drRA == null)
                    AIDX = Int32.Parse(dtRA.Rows.Find(new object[] { N, "AGEDCAT", "OTHER" })["ra_value"].ToString());
                else
                    AIDX = Int32.Parse(drRA["ra_value"].ToString());            

                BIDX = 0;
                // BWHTCAT follows the same exact-then-OTHER rule, and its ra_value is the slot to
                // flag.
                drRA = dtRA.Rows.Find(new object[] { N, "BWHTCAT", BWHTCAT });
                if (drRA == null)
                    BIDX = Int32.Parse(dtRA.Rows.Find(new object[] { N, "BWHTCAT", "OTHER" })["ra_value"].ToString());
                else
                    BIDX = Int32.Parse(drRA["ra_value"].ToString());    

                //#### ZCV ####^
                //==============================================================================

                //==============================================================================
                //++++ lookups
                DIDX = 0;
                // The MDRG lookup doubles as a switch: a ra_value of -1 tells the code below to
                // use the MDC lookup instead, 0 means no slot, and a positive value is the slot
                // itself.
                drRA = dtRA.Rows.Find(new object[] { N, "MDRG", MDRG });
                if (drRA == null)
                    DIDX = Int32.Parse(dtRA.Rows.Find(new object[] { N, "MDRG", "OTHER" })["ra_value"].ToString());
                else
                    DIDX = Int32.Parse(drRA["ra_value"].ToString());    

                MIDX = 0;
                // Looked up on every row but applied only when DIDX is -1; a missing MDC row with
                // no OTHER row still throws even when DIDX would not use it.
                drRA = dtRA.Rows.Find(new object[] { N, "MDC", MDC });
                if (drRA == null)
                    MIDX = Int32.Parse(dtRA.Rows.Find(new object[] { N, "MDC", "OTHER" })["ra_value"].ToString());
                else
                    MIDX = Int32.Parse(drRA["ra_value"].ToString());  
                    
                //#### lookups ####^
                //==============================================================================

                if (SIDX > 0)
                    ZCV[SIDX] = 1;

                // Only positive ra_values are slot indices; 0 and negative values leave the vector
                // unchanged. For SIDX 2 and PIDX 4, ZCV[2] and ZCV[4] become 1.
                if (PIDX > 0)
                    ZCV[PIDX] = 1;

                //==============================================================================
                //++++ ZCV
                if (AIDX > 0)
                    ZCV[AIDX] = 1;

                if (BIDX > 0)
                    ZCV[BIDX] = 1;

                if (DIDX > 0)
                    ZCV[DIDX] = 1;

                // Example: DIDX -1 and MIDX 9 set ZCV[9]; DIDX 5 sets ZCV[5] and ignores MIDX;
                // DIDX 0 sets neither.
                if (DIDX == -1 &&  MIDX > 0)
                    ZCV[MIDX] = 1;
                //#### ZCV ####^
                //==============================================================================

                //+++++++++++++++++++++++++++++++
                //++     PRESENT ON ADMISSION
                if (!NOPOA)
                {
                    // XCV receives the same generic slots as ZCV; the two differ only in the
                    // indicator-specific part, where XCV reads the POA-restricted XCCS flags.
                    if (SIDX > 0)
                        XCV[SIDX] = 1;
                    if (PIDX > 0)
                        XCV[PIDX] = 1;

                    //==============================================================================
                    //++++ XCV
                    if (AIDX > 0)
                        XCV[AIDX] = 1;

                    if (BIDX > 0)
                        XCV[BIDX] = 1;

                    if (DIDX > 0)
                        XCV[DIDX] = 1;

                    if (DIDX == -1 && MIDX > 0) //use DIDX to check if lookup expects an MDRG or MDC value= -1 is MDC; else MDRG
                        XCV[MIDX] = 1;
                    //#### XCV ####^
                    //==============================================================================
                }

                // Runs after the generic slots, so its assignments add to or overwrite them; for
                // example, indicator 5 forces slot 3 to 0.5 whatever the lookups put there.
                IndicatorSpecific();

                // QI and P1 are set after the vectors and just before the per-row calculation; P1
                // takes the three-state QValue text.
                QI = QIValue == true ? "1" : "0";
                P1 = QValue;
                // Indicator 6 ignores QValue: P1 is "0" when the row has POA data and "" when it
                // does not.
                if (indicator_number == 6)
                {
                    if (!NOPOA)
                    {
                        P1 = "0";
                    }
                    else
                    {
                        P1 = "";
                    }
                }

                // Called once per discharge after every shared field for the row is filled. The
                // next Read overwrites those fields, so anything this row needs must be set before
                // this call.
                CalculateDischargeExpected(KEY);               
            }// # -- END 1 - Hospital Pediatric Patients -- END -#
            // Closes the connection opened before the reader, once every row has been read.
            conn.Close();
        }

        /// <summary>
        /// Adds the indicator-specific slots from the current row's fields: first to ZCV using all
        /// secondary CCS flags, then, when the row has POA data, the same layout to XCV using the
        /// XCCS flags. Indicators with no case, such as 3, 4 or 7, get only the generic ra_formats
        /// slots. Slot numbers are fixed, so Z and X must reach the highest one used, which is 34
        /// for indicator 12.
        /// </summary>
        private void IndicatorSpecific() 
        {
		    switch (this.indicator_number){
			    // Rows with MDRG "1505" get none of slots 1 to 6; all other rows get exactly one,
			    // with slot 6 catching any MDC not listed. HPPD01 values 2, 3, 4 or 5, 6 and 7 map
			    // to slots 8, 9, 10, 11 and 12. Example: MDC 8 and HPPD01 5 set slots 3 and 10.
			    case 1:	  //PDI 01
				    if ( !(this.MDRG == "1505") ) {
				        if (this.MDC == 5) { ZCV[1] = 1; }
				        else if (this.MDC == 6) { ZCV[2] = 1; }
				        else if (this.MDC == 8) { ZCV[3] = 1; }
				        else if (this.MDC == 11) { ZCV[4] = 1; }
				        else if (this.MDC == 15) { ZCV[5] = 1; }
				        else { ZCV[6] = 1; }
			        }
			        // Slot 7 is a 0 or 1 from a UNIFORM draw, independent of the discharge; it is
			        // assigned outright, so it also replaces any 1 the lookups put there.
			        ZCV[7] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL
			        if (this.HPPD01 == 2) { ZCV[8] = 1; }  //"INTRATE-3"
			        if (this.HPPD01 == 3) { ZCV[9] = 1; }  //"INTRATE-2"
			        if (this.HPPD01 == 4 || this.HPPD01 == 5) { ZCV[10] = 1; }  //"INTRATE-1"
			        if (this.HPPD01 == 6) { ZCV[11] = 1; }  //"INTRATE2"
			        if (this.HPPD01 == 7) { ZCV[12] = 1; }  //"INTRATE3"

				    break;
			    // PAGECAT 5 sets slot 1 and PAGECAT 4 sets slot 2; lower buckets set neither. MDC
			    // 1 sets slot 3, slot 4 is a random 0 or 1, and GPPD02 2 sets slot 5.
			    case 2:	  //PDI 02
			        if (this.PAGECAT == 5) { ZCV[1] = 1; }
				    else if (this.PAGECAT == 4) { ZCV[2] = 1; }
				    if (this.MDC == 1) { ZCV[3] = 1; }

				    ZCV[4] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL

				    if (this.GPPD02 == 2) { ZCV[5] = 1; }  //"INTRATE3"
				    break;
			    // Slot 3 gets 0.5 rather than a 0/1 flag, overwriting whatever the generic lookups
			    // set there.
			    case 5:	//PDI 05
				    ZCV[3] = 0.5;
				    break;
			    // CCS217, TRNSFER and MULTIPL are single flags; HPPD06 values 2, 3 and 4 map to
			    // slots 7, 8 and 9, and both 5 and 6 map to slot 10.
			    case 6:	//PDI 06
				    if (this.CCS217) { ZCV[5] = 1; }
				    if (this.TRNSFER) { ZCV[6] = 1; }
				    if (this.HPPD06 == 2) { ZCV[7] = 1; }  //"INTRATE-1"
				    if (this.HPPD06 == 3) { ZCV[8] = 1; }  //"INTRATE1"
				    if (this.HPPD06 == 4) { ZCV[9] = 1; }  //"INTRATE2"
				    if (this.HPPD06 == 5 || this.HPPD06 == 6) { ZCV[10] = 1; }  //"INTRATE3"
				    if (this.MULTIPL) { ZCV[11] = 1; }

				    break;
			    // MDC 5 sets slot 1, and slot 2 is a random 0 or 1.
			    case 8:	//PDI 08
				    if (this.MDC == 5) { ZCV[1] = 1; }
				    ZCV[2] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL

				    break;
			    // The age chain is exclusive: PAGECAT 5 down to 2 takes slots 1 to 4, and only
			    // PAGECAT 0 or 1 lets AGEDCAT 2, 3 or 4 set slot 5. MDRG "802" takes precedence
			    // over MDC 1. Example: PAGECAT 1, AGEDCAT 3, MDC 1 and another MDRG set slots 5
			    // and 7.
			    case 9:  //PDI 09
				    if (this.PAGECAT == 5) { ZCV[1] = 1; }
				    else if (this.PAGECAT == 4) { ZCV[2] = 1; }
				    else if (this.PAGECAT == 3) { ZCV[3] = 1; }
				    else if (this.PAGECAT == 2) { ZCV[4] = 1; }
				    else if (this.AGEDCAT == 4 || this.AGEDCAT == 3 || this.AGEDCAT == 2) { ZCV[5] = 1; }
				    if (this.MDRG == "802") { ZCV[6] = 1; }
				    else if (this.MDC == 1) { ZCV[7] = 1; }
				    // Each listed CCS flag and TRNSFER sets its own slot independently, so several
				    // of slots 8 to 16 can be 1 at once.
				    if (this.CCS52) { ZCV[8] = 1; }
				    if (this.CCS58) { ZCV[9] = 1; }
				    if (this.CCS65) { ZCV[10] = 1; }
				    if (this.CCS82) { ZCV[11] = 1; }
				    if (this.CCS95) { ZCV[12] = 1; }
				    if (this.CCS133) { ZCV[13] = 1; }
				    if (this.CCS217) { ZCV[14] = 1; }
				    if (this.CCS224) { ZCV[15] = 1; }
				    if (this.TRNSFER) { ZCV[16] = 1; }

				    break;
			    case 10: //PDI 10
				    // PAGECAT 5, 4 and 3 set slots 1 to 3 exclusively, and the CCS flags and
				    // TRNSFER fill slots 4 to 9. GPPD10 2 or 3 sets slot 10, GPPD10 4 or 5 sets
				    // slot 11, and HPPD10 2 or 3 sets slot 12.
				    if (this.PAGECAT == 5) { ZCV[1] = 1; }
				    else if (this.PAGECAT == 4) { ZCV[2] = 1; }
				    else if (this.PAGECAT == 3) { ZCV[3] = 1; }
				    if (this.CCS62) { ZCV[4] = 1; }
				    if (this.CCS83) { ZCV[5] = 1; }
				    if (this.CCS108) { ZCV[6] = 1; }
				    if (this.CCS151) { ZCV[7] = 1; }
				    if (this.CCS213) { ZCV[8] = 1; }
				    if (this.TRNSFER) { ZCV[9] = 1; }
				    if (this.GPPD10 == 2 || this.GPPD10 == 3) { ZCV[10] = 1; }  //LM > UM
				    if (this.GPPD10 == 4 || this.GPPD10 == 5) { ZCV[11] = 1; }  //WNL or LM  > UM
				    if (this.HPPD10 == 2 || this.HPPD10 == 3) { ZCV[12] = 1; }  //"INTRATE-1" || "INTRATE1"


				    break;
			    case 11:  //PDI 11
				    // Two separate draws, so the two slots can differ on the same row.
				    ZCV[1] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL
				    ZCV[2] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL
				    break;
			    case 12: //PDI 12
				    // The birth-weight slots apply only when PAGECAT is not 2 to 5, AGEDCAT is not
				    // 2 to 4 and BWHTCAT is not 5 to 9; BWHTCAT 4, 3, and 1 or 2 then set slots 5,
				    // 6 and 7. Example: PAGECAT 1, AGEDCAT 1 and BWHTCAT 2 set slot 7, but BWHTCAT
				    // 6 on the same row sets none.
				    if (this.PAGECAT == 5) { ZCV[1] = 1; }
				    else if (this.PAGECAT == 4) { ZCV[2] = 1; }
				    else if (this.PAGECAT == 3) { ZCV[3] = 1; }
				    else if (this.PAGECAT == 2) { ZCV[4] = 1; }
				    else if (this.AGEDCAT != 4 && this.AGEDCAT != 3 && this.AGEDCAT != 2 && this.BWHTCAT != 9 && this.BWHTCAT != 8 && this.BWHTCAT != 7 && this.BWHTCAT != 6 && this.BWHTCAT != 5)
				    {
					    if (this.BWHTCAT == 4) { ZCV[5] = 1; }
					    else if (this.BWHTCAT == 3) { ZCV[6] = 1; }
					    else if (this.BWHTCAT == 2 || this.BWHTCAT == 1) { ZCV[7] = 1; }
				    }
				    // At most one of slots 8 to 16 is set: the four MDRG codes are tested before
				    // any MDC, so MDRG "602" with MDC 5 sets slot 9 only.
				    if (this.MDRG == "416" ) { ZCV[8] = 1; }
				    else if (this.MDRG == "602" ) { ZCV[9] = 1; }
				    else if (this.MDRG == "1711" ) { ZCV[10] = 1; }
				    else if (this.MDRG == "7705" ) { ZCV[11] = 1; }
				    else if (this.MDC == 5) { ZCV[12] = 1; }
				    else if (this.MDC == 7) { ZCV[13] = 1; }
				    else if (this.MDC == 10) { ZCV[14] = 1; }
				    else if (this.MDC == 15) { ZCV[15] = 1; }
				    else if (this.MDC == 16) { ZCV[16] = 1; }
				    // Slots 17 to 34 are independent flags; GPPD12 2 and 3 set slots 33 and 34,
				    // and other values set neither.
				    if (this.CCS39) { ZCV[17] = 1; }
				    if (this.CCS52) { ZCV[18] = 1; }
				    if (this.CCS58) { ZCV[19] = 1; }
				    if (this.CCS63) { ZCV[20] = 1; }
				    if (this.CCS81) { ZCV[21] = 1; }
				    if (this.CCS82) { ZCV[22] = 1; }
				    if (this.CCS83) { ZCV[23] = 1; }
				    if (this.CCS103) { ZCV[24] = 1; }
				    if (this.CCS138) { ZCV[25] = 1; }
				    if (this.CCS151) { ZCV[26] = 1; }
				    if (this.CCS213) { ZCV[27] = 1; }
				    if (this.CCS214) { ZCV[28] = 1; }
				    if (this.CCS217) { ZCV[29] = 1; }
				    if (this.TRNSFER) { ZCV[30] = 1; }
				    if (this.NOPOUB04) { ZCV[31] = 1; }
				    if (this.NOPRDAY) { ZCV[32] = 1; }
				    if (this.GPPD12 == 2) { ZCV[33] = 1; }  //"INTRATE2"
				    if (this.GPPD12 == 3) { ZCV[34] = 1; }  //"INTRATE3"

				    break;
		    }

            // ========================================
            // Now for the same items but for first or unknown POA
		    if (!NOPOA){
			    // Each XCV case mirrors its ZCV case slot for slot, so a change on one side has to
			    // be copied to the other; only the CCS tests switch to the XCCS flags, which count
			    // poa '1' sets only.
			    switch (indicator_number){
				    case 1:	 // PDI 01
					    if ( !(this.MDRG == "1505") ) {
					        if (this.MDC == 5) { XCV[1] = 1; }
					        else if (this.MDC == 6) { XCV[2] = 1; }
					        else if (this.MDC == 8) { XCV[3] = 1; }
					        else if (this.MDC == 11) { XCV[4] = 1; }
					        else if (this.MDC == 15) { XCV[5] = 1; }
					        else { XCV[6] = 1; }
				        }
				        // This draw is separate from the ZCV slot 7 draw, so the two vectors can
				        // disagree in this slot.
				        XCV[7] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL
				        if (this.HPPD01 == 2) { XCV[8] = 1; }  //"INTRATE-3"
				        if (this.HPPD01 == 3) { XCV[9] = 1; }  //"INTRATE-2"
				        if (this.HPPD01 == 4 || this.HPPD01 == 5) { XCV[10] = 1; }  //"INTRATE-1"
				        if (this.HPPD01 == 6) { XCV[11] = 1; }  //"INTRATE2"
				        if (this.HPPD01 == 7) { XCV[12] = 1; }  //"INTRATE3"
					    break;
				    case 2:	 // PDI 02
				        if (this.PAGECAT == 5) { XCV[1] = 1; }
					    else if (this.PAGECAT == 4) { XCV[2] = 1; }
					    if (this.MDC == 1) { XCV[3] = 1; }

					    XCV[4] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL

					    if (this.GPPD02 == 2) { XCV[5] = 1; }  //"INTRATE3"
					    break;
				    // The same fixed 0.5 in slot 3 as on the ZCV side, replacing the 0 or 1 left
				    // by the generic lookups.
				    case 5:	 // PDI 05
					    XCV[3] = 0.5;
					    break;
				    // Only the CCS217 test changes to XCCS217; TRNSFER, HPPD06 and MULTIPL are
				    // read exactly as for ZCV.
				    case 6:	 // PDI 06
					    if (this.XCCS217) { XCV[5] = 1; }
					    if (this.TRNSFER) { XCV[6] = 1; }
					    if (this.HPPD06 == 2) { XCV[7] = 1; }  //"INTRATE-1"
					    if (this.HPPD06 == 3) { XCV[8] = 1; }  //"INTRATE1"
					    if (this.HPPD06 == 4) { XCV[9] = 1; }  //"INTRATE2"
					    if (this.HPPD06 == 5 || this.HPPD06 == 6) { XCV[10] = 1; }  //"INTRATE3"
					    if (this.MULTIPL) { XCV[11] = 1; }
					    break;
				    case 8:	 // PDI 08
					    if (this.MDC == 5) { XCV[1] = 1; }
					    XCV[2] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL
					    break;
				    // A set counts here only with poa '1', so a row with CCS52 but not XCCS52 gets
				    // ZCV slot 8 but not XCV slot 8.
				    case 9:	 // PDI 09
				        if (this.PAGECAT == 5) { XCV[1] = 1; }
					    else if (this.PAGECAT == 4) { XCV[2] = 1; }
					    else if (this.PAGECAT == 3) { XCV[3] = 1; }
					    else if (this.PAGECAT == 2) { XCV[4] = 1; }
					    else if (this.AGEDCAT == 4 || this.AGEDCAT == 3 || this.AGEDCAT == 2) { XCV[5] = 1; }
					    if (this.MDRG == "802") { XCV[6] = 1; }
					    else if (this.MDC == 1) { XCV[7] = 1; }
					    if (this.XCCS52) { XCV[8] = 1; }
					    if (this.XCCS58) { XCV[9] = 1; }
					    if (this.XCCS65) { XCV[10] = 1; }
					    if (this.XCCS82) { XCV[11] = 1; }
					    if (this.XCCS95) { XCV[12] = 1; }
					    if (this.XCCS133) { XCV[13] = 1; }
					    if (this.XCCS217) { XCV[14] = 1; }
					    if (this.XCCS224) { XCV[15] = 1; }
					    if (this.TRNSFER) { XCV[16] = 1; }
					    break;
				    case 10: // PDI 10
					    if (this.PAGECAT == 5) { XCV[1] = 1; }
					    else if (this.PAGECAT == 4) { XCV[2] = 1; }
					    else if (this.PAGECAT == 3) { XCV[3] = 1; }
					    // Slots 4 to 8 read the XCCS flags; the age, transfer and risk-category
					    // slots match the ZCV case.
					    if (this.XCCS62) { XCV[4] = 1; }
					    if (this.XCCS83) { XCV[5] = 1; }
					    if (this.XCCS108) { XCV[6] = 1; }
					    if (this.XCCS151) { XCV[7] = 1; }
					    if (this.XCCS213) { XCV[8] = 1; }
					    if (this.TRNSFER) { XCV[9] = 1; }
					    if (this.GPPD10 == 2 || this.GPPD10 == 3) { XCV[10] = 1; }  //LM > UM
					    if (this.GPPD10 == 4 || this.GPPD10 == 5) { XCV[11] = 1; }  //WNL or LM  > UM
					    if (this.HPPD10 == 2 || this.HPPD10 == 3) { XCV[12] = 1; }  //"INTRATE-1" || "INTRATE1"

					    break;
				    case 11: // PDI 11
					    // Two further draws, independent of the ZCV draws for the same slots.
					    XCV[1] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL
					    XCV[2] = UNIFORM.NextDouble() <= 0.5 ? 1 : 0;  //From StataMatrixRandomGen.BASENORMAL
					    break;
				    case 12: // PDI 12
				        // The birth-weight and MDRG/MDC chains match the ZCV case exactly; only
				        // slots 17 to 29 read the XCCS flags.
				        if (this.PAGECAT == 5) { XCV[1] = 1; }
					    else if (this.PAGECAT == 4) { XCV[2] = 1; }
					    else if (this.PAGECAT == 3) { XCV[3] = 1; }
					    else if (this.PAGECAT == 2) { XCV[4] = 1; }
					    else if (this.AGEDCAT != 4 && this.AGEDCAT != 3 && this.AGEDCAT != 2 && this.BWHTCAT != 9 && this.BWHTCAT != 8 && this.BWHTCAT != 7 && this.BWHTCAT != 6 && this.BWHTCAT != 5)
					    {
						    if (this.BWHTCAT == 4) { XCV[5] = 1; }
						    else if (this.BWHTCAT == 3) { XCV[6] = 1; }
						    else if (this.BWHTCAT == 2 || this.BWHTCAT == 1) { XCV[7] = 1; }
					    }
					    if (this.MDRG == "416" ) { XCV[8] = 1; }
					    else if (this.MDRG == "602" ) { XCV[9] = 1; }
					    else if (this.MDRG == "1711" ) { XCV[10] = 1; }
					    else if (this.MDRG == "7705" ) { XCV[11] = 1; }
					    else if (this.MDC == 5) { XCV[12] = 1; }
					    else if (this.MDC == 7) { XCV[13] = 1; }
					    else if (this.MDC == 10) { XCV[14] = 1; }
					    else if (this.MDC == 15) { XCV[15] = 1; }
					    else if (this.MDC == 16) { XCV[16] = 1; }
					    if (this.XCCS39) { XCV[17] = 1; }
					    if (this.XCCS52) { XCV[18] = 1; }
					    if (this.XCCS58) { XCV[19] = 1; }
					    if (this.XCCS63) { XCV[20] = 1; }
					    if (this.XCCS81) { XCV[21] = 1; }
					    if (this.XCCS82) { XCV[22] = 1; }
					    if (this.XCCS83) { XCV[23] = 1; }
					    if (this.XCCS103) { XCV[24] = 1; }
					    if (this.XCCS138) { XCV[25] = 1; }
					    if (this.XCCS151) { XCV[26] = 1; }
					    if (this.XCCS213) { XCV[27] = 1; }
					    if (this.XCCS214) { XCV[28] = 1; }
					    if (this.XCCS217) { XCV[29] = 1; }
					    if (this.TRNSFER) { XCV[30] = 1; }
					    if (this.NOPOUB04) { XCV[31] = 1; }
					    if (this.NOPRDAY) { XCV[32] = 1; }
					    if (this.GPPD12 == 2) { XCV[33] = 1; }  //"INTRATE2"
					    if (this.GPPD12 == 3) { XCV[34] = 1; }  //"INTRATE3"

					    break;
			    }
		    }
        }
    }
}
