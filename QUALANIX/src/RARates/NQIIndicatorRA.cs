/*
 * Computes per-discharge risk-adjustment covariate vectors for one module's indicators, using a
 * format table from ra_formats that maps category values to covariate positions. The constructor
 * loads that table once, and NQISetModule is then called for each indicator number, first clearing
 * that indicator's stored discharge_expected rows. Past the skip flag, it streams the qualifying
 * discharges and turns each row's categories into flags in ZCV and, when present-on-admission data
 * exists, in XCV. It then applies fixed per-indicator values in IndicatorSpecific and hands the
 * row key to CalculateDischargeExpected. The connection, format table and vectors are instance
 * state shared by these calls, so calls on one instance must not overlap.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ZENVITRA.DataApplicationBlock;
using QUALANIX;

namespace RARates
{
    /// <summary>
    /// Fills fields inherited from QIRARates (module, conn, ZCV, XCV, the category and index
    /// fields) before each base-class calculation.
    /// </summary>
    class NQIIndicatorRA : QIRARates
    {
        /// <summary>
        /// Age-in-days, pediatric age, birth-weight and congenital category codes for the current
        /// row; these are declared here rather than inherited and are overwritten for every row.
        /// </summary>
        int AGEDCAT;
        int PAGECAT;
        int BWHTCAT;
        int CONGCAT;

        /// <summary>
        /// Loads every ra_formats row for the module into dtRA and keys it by indicator number,
        /// format name and key value, so the lookups in NQISetModule can use Rows.Find; ADO.NET
        /// throws when the key is set if those columns hold a duplicate triple. Example: module
        /// "NQI" gives raDefFolder = raFolder + "NQI\" and raWorkFolder = raFolder + "NQI\work\".
        /// </summary>
        public NQIIndicatorRA(string mod)
        {
            module = mod;
            loadNumToID();
            raDefFolder = raFolder + module + @"\";
            raWorkFolder = raFolder + module  + @"\work\";
         
            conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            query = "Select * from ra_formats where module = @module";
            try
            {
                dtRA = SqlHelper.ExecuteDataset(conn, CommandType.Text, query, new SqlParameter("@module", module)).Tables[0];
            }
            catch (SqlException err)
            {
                // The query text travels with the wrapped exception, and the original stays as
                // InnerException.
                throw new Exception("getting NQI formats; " + query, err);
            }
            DataColumn[] PK = new DataColumn[3];
            PK[0] = dtRA.Columns["indicator_number"];
            PK[1] = dtRA.Columns["format"];
            PK[2] = dtRA.Columns["key_value"];
            dtRA.PrimaryKey = PK;
        }

        /// <param name="N">Indicator Number</param>
        /// <param name="ZLen"> === Z</param>
        /// <param name="XLen">=== X</param>
        public void NQISetModule(int N, string PS, int ZLen, int XLen)
        {
            // With the flag as set, each call deletes the indicator's stored expected values and
            // then passes the numToId entry and the indicator name to SkipCalculate, for example
            // "NQI2" for N = 2 when module is "NQI"; the per-row path below runs only when the
            // flag is false.
            bool bSkipCalc = true;
            indicator_number = N;
            // Joins to indicators so that only rows for this module and indicator number are
            // removed and earlier results for them do not remain.
            query = "Delete discharge_expected From discharge_expected disxp  Join indicators indic on indic.id = disxp.indicator_id  Where indic.module = @module And  indic.indicator_number = @indicator_number";
            try
            {
                SqlHelper.ExecuteNonQuery(conn, CommandType.Text, query, new SqlParameter("@module", module), new SqlParameter("@indicator_number", indicator_number));
            }
            catch (SqlException err)
            {
                throw new Exception("NQICalcRARages.NQISetModule; Delete discharge_expected for NQI" + indicator_number.ToString(), err);
            }
            if (bSkipCalc)
            {
                SkipCalculate(numToId[indicator_number], module + indicator_number.ToString());
                return;
            }
            // Vectors are one longer because positions are 1-based and index 0 is never written;
            // for NQI 2, Z must be at least 30 because IndicatorSpecific writes ZCV[30].
            Z = ZLen;
            X = XLen;

            ZCV = new double[Z + 1];
            XCV = new double?[X + 1];

            indicator = module + indicator_number.ToString();
            // Two-digit zero-padded number for messages: 2 gives "02", while 12 gives "012" and
            // then "12".
            fInd = "0" + indicator_number.ToString();
            fInd = fInd.Substring(fInd.Length - 2, 2);

            HOSPID = "";
            KEY = "";
            query = "";

            // The indicator column name is built into the SQL text, so it must be a known column.
            // Only rows where that indicator is not null are read, ordered by hospital and then
            // row. PAGECAT is 0 for any age outside 0 to 17 (below 0, or 18 and over).
            query = "Select dm.row_number as [KEY],  dm.HOSPID,  lka.age_cat_id as POPCAT,   (Case When dm.age >= 0 And dm.age < 1 Then 1 When dm.age >=1 And dm.age < 3 Then 2 When dm.age >=3 And dm.age < 6 Then 3  When dm.age >=6 And dm.age < 13 Then 4  When dm.age >=13 And dm.age < 18 Then 5 else 0 end) AS PAGECAT,  sex as SEXCAT,  agedaycat AS AGEDCAT, BWHTCAT,  Case IsNull(dm.payer, 0)     when null Then 6     When 0 Then 6     Else dm.payer End as PAYCAT,   Case IsNull(dm.race, 0)     when null Then 6     When 0 Then 6     Else dm.race End as RACECAT,   " + indicator + " as QIValue, " + indicator +"_pal as QValue,  apr_drg as APRDRG, RISKMORT, XRISKMORT,  1 as DISCWT, IsNull(no_poa,  1) as NOPOA,  MDRG,  Case     When (atype != 4 And (asource = 2 Or point_of_origin = 4)) Then 1     Else 0 End As TRNSFER,   Case      When asource != 0 And point_of_origin = 0 Then 1     Else 0 End As NOPOUB04,   IsNull(dm.MDC, 0) as MDC, dm.mdrg,  Case When (select count(dspr.prday) from discharge_procedures dspr Where dspr.row_number = dm.row_number And dspr.prday is not null and prday >= 0) > 0 Then 0 else 1 End As NOPRDAY,  Case When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN1D') > 0 Then 1  When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN2D') > 0 Then 2  When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN3D') > 0 Then 3   When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN4D') > 0 Then 4  When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN5D') > 0 Then 5  When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN6D') > 0 Then 6  When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN7D') > 0 Then 7  When (select count(*) from discharge_diagnoses dd Join icd10cm_codes icd On icd.code = dd.code  Where dm.row_number = dd.row_number And icd.set_name = 'CONGN8D') > 0 Then 8  else 0 End As CONGCAT  From discharge_main dm  Join lookup_age lka On dm.age = lka.age  Where " + indicator + " is not null  Order By dm.HOSPID,  dm.row_number";

            // The query also keeps only discharges whose age appears in lookup_age (inner join)
            // and maps a null or 0 payer or race to 6. CONGCAT comes from the first of the sets
            // CONGN1D to CONGN8D that has a matching diagnosis, so codes in sets 2 and 5 give 2.
            // NOPRDAY is 1 when no procedure has a day of 0 or more.
            cmdInd = new SqlCommand(query, conn);
            cmdInd.CommandTimeout = global.options.QueryFlagTimeout;
            rdrInd = null;
            // The reader needs the connection open while rows are read, so it is opened here and
            // closed only after the loop.
            conn.Open();
            try
            {
                rdrInd = cmdInd.ExecuteReader();
            }
            catch (SqlException err)
            {
                throw new Exception("NQICalcRARages.NQISetModule; Get NQI" + fInd, err);
            }

            while (rdrInd.Read())
            { 
                // Each row starts from a cleared vector so that flags from the previous discharge
                // do not carry over.
                for (int i = 1; i <= Z; i++)
                {
                    ZCV[i] = 0;
                }

                // When NOPOA is true (the query turns a null no_poa into 1), every XCV entry stays
                // null for the row; otherwise XCV starts at 0 and mirrors ZCV.
                NOPOA = (bool)rdrInd["NOPOA"];

                for (int i = 1; i <= X; i++)
                {
                    XCV[i] = null;
                    if (NOPOA == false)
                    {
                        XCV[i] = 0;
                    }
                }

                KEY = rdrInd["KEY"].ToString();
                HOSPID = rdrInd["HOSPID"].ToString();
                PAGECAT = int.Parse(rdrInd["PAGECAT"].ToString());
                SEXCAT = int.Parse(rdrInd["SEXCAT"].ToString());
                PAYCAT = int.Parse(rdrInd["PAYCAT"].ToString());
                RACECAT = int.Parse(rdrInd["RACECAT"].ToString());
                // Bit columns read back as "True" or "False", which Boolean.Parse accepts; QValue
                // stays "" when the _pal column is null and is otherwise "1" or "0".
                QIValue = Boolean.Parse(rdrInd["QIValue"].ToString());
                QValue = "" /*Not Applicable*/;
                if (rdrInd["QValue"] != System.DBNull.Value) QValue = Boolean.Parse(rdrInd["QValue"].ToString()) ? "1" : "0";
                DISCWT = double.Parse(rdrInd["DISCWT"].ToString()); /* should be 1 to generate the rates, since weights don't apply to RA */
                TRNSFER = rdrInd["TRNSFER"].ToString() == "1" ? true : false;
                NOPOUB04 = rdrInd["NOPOUB04"].ToString() == "1" ? true : false;
                NOPRDAY = rdrInd["NOPRDAY"].ToString() == "1" ? true : false;
                CONGCAT = int.Parse(rdrInd["CONGCAT"].ToString());
                MDC = int.Parse(rdrInd["MDC"].ToString());
                MDRG = rdrInd["MDRG"].ToString();
                AGEDCAT = int.Parse(rdrInd["AGEDCAT"].ToString());
                BWHTCAT = int.Parse(rdrInd["BWHTCAT"].ToString());

                // Each ra_formats lookup turns a category value into a covariate position held in
                // ra_value. Sex has no "OTHER" fallback, so the table must hold a row for every
                // SEXCAT value met, or indexing the null result throws.
                SIDX = int.Parse(dtRA.Rows.Find(new Object[] { N, "SEXCAT", SEXCAT })["ra_value"].ToString());
                 
                // The other lookups try the exact value first and then fall back to the
                // indicator's "OTHER" row. For example, an adult discharge has PAGECAT 0 and,
                // without a 0 row, takes the "OTHER" position.
                drRA = dtRA.Rows.Find(new Object[] { N, "PAGECAT", PAGECAT });
                if (drRA == null)
                    PIDX = int.Parse(dtRA.Rows.Find(new Object[] { N, "PAGECAT", "OTHER" })["ra_value"].ToString());
                else
                    PIDX = int.Parse(drRA["ra_value"].ToString());


                drRA = dtRA.Rows.Find(new Object[] { N, "AGEDCAT", AGEDCAT });
                if (drRA == null)
                    AIDX = int.Parse(dtRA.Rows.Find(new Object[] { N, "AGEDCAT", "OTHER" })["ra_value"].ToString());
                else
                    AIDX = int.Parse(drRA["ra_value"].ToString());

                BIDX = 0;
                drRA = dtRA.Rows.Find(new Object[] { N, "BWHTCAT", BWHTCAT });
                if (drRA == null)
                    BIDX = int.Parse(dtRA.Rows.Find(new Object[] { N, "BWHTCAT", "OTHER" })["ra_value"].ToString());
                else
                    BIDX = int.Parse(drRA["ra_value"].ToString());

                DIDX = 0;
                // An MDRG position of -1 hands the choice to the MDC lookup below, while a
                // position of 0 leaves both unused.
                drRA = dtRA.Rows.Find(new Object[] { N, "MDRG", MDRG });
                if (drRA == null)
                    DIDX = int.Parse(dtRA.Rows.Find(new Object[] { N, "MDRG", "OTHER" })["ra_value"].ToString());
                else
                    DIDX = int.Parse(drRA["ra_value"].ToString());

                MIDX = 0;
                drRA = dtRA.Rows.Find(new Object[] { N, "MDC", MDC });
                if (drRA == null)
                    MIDX = int.Parse(dtRA.Rows.Find(new Object[] { N, "MDC", "OTHER" })["ra_value"].ToString());
                else
                    MIDX = int.Parse(drRA["ra_value"].ToString());
              

                // Only positive positions set a flag, and each must be at most Z; two categories
                // that map to one position just set it twice. Example: MDRG maps to -1 and MDC
                // maps to 14, so ZCV[14] becomes 1.
                if (SIDX > 0) { ZCV[SIDX] = 1; };
                if (PIDX > 0) { ZCV[PIDX] = 1; };
                if (AIDX > 0) { ZCV[AIDX] = 1; };
                if (BIDX > 0) { ZCV[BIDX] = 1; };
                if (DIDX > 0) { ZCV[DIDX] = 1; };
                if (DIDX == -1 && MIDX > 0) { ZCV[MIDX] = 1; };

                // XCV gets the same flags only when POA data exists, so its entries otherwise stay
                // null.
                if (NOPOA == false)
                {
                    if (SIDX > 0) { XCV[SIDX] = 1.0; };
                    if (PIDX > 0) { XCV[PIDX] = 1.0; };
                    if (AIDX > 0) { XCV[AIDX] = 1.0; };
                    if (BIDX > 0) { XCV[BIDX] = 1.0; };
                    if (DIDX > 0) { XCV[DIDX] = 1.0; };
                    if (DIDX == -1 && MIDX > 0) { XCV[MIDX] = 1.0; };
                }

                // Runs after the generic flags so that its fixed values win where positions
                // overlap; for example, a generic 1 at ZCV[19] becomes 0.5 for NQI 2.
                IndicatorSpecific();

                // BEGIN////////////////////////////FOR NQ 2
                QI = (QIValue == true) ? "1" : "0";
                // For NQI 2 the _pal value is ignored, and P1 is "0" with POA data and "" without
                // it. QI, P1 and both vectors are complete before CalculateDischargeExpected
                // receives the row key.
                P1 = QValue;
                if (indicator_number == 2)
                {
                    if (NOPOA == false)
                    {
                        P1 = "0";
                    }
                    else
                    {
                        P1 = "";
                    }
                }
                // END////////////////////////////FOR NQ 2


                CalculateDischargeExpected(KEY);

            } // End While
            // Closed after the last row so that the next call can open it again, since opening an
            // already open SqlConnection throws.
            conn.Close();

        }

        /// <summary>
        /// The NQI Indicator Set is Specific
        /// </summary>
        private void IndicatorSpecific()
        {

            // Adds fixed values by indicator number, and numbers other than 1, 2 and 3 add
            // nothing. NQI 2 puts CONGCAT 1 to 8 at positions 20 to 27 (CONGCAT + 19) and TRNSFER,
            // NOPOUB04 and NOPRDAY at 28, 29 and 30; CONGCAT 0 sets none of them. NQI 3 uses only
            // CONGCAT 1, 5 and 8, at 6, 7 and 8, plus TRNSFER at 9 and NOPOUB04 at 10.
            switch (indicator_number)
            {
                case 1:
                    ZCV[1] = 0.5;
                    ZCV[2] = 0.5;
                    break;
                case 2:
                    ZCV[19] = 0.5;
                    if (CONGCAT == 1) ZCV[20] = 1;
                    if (CONGCAT == 2) ZCV[21] = 1;
                    if (CONGCAT == 3) ZCV[22] = 1;
                    if (CONGCAT == 4) ZCV[23] = 1;
                    if (CONGCAT == 5) ZCV[24] = 1;
                    if (CONGCAT == 6) ZCV[25] = 1;
                    if (CONGCAT == 7) ZCV[26] = 1;
                    if (CONGCAT == 8) ZCV[27] = 1;
                    if (TRNSFER) ZCV[28] = 1;
                    if (NOPOUB04) ZCV[29] = 1;
                    if (NOPRDAY) ZCV[30] = 1;

                    break;
                case 3:
                    ZCV[5] = 0.5;
                    if (CONGCAT == 1) ZCV[6] = 1;
                    if (CONGCAT == 5) ZCV[7] = 1;
                    if (CONGCAT == 8) ZCV[8] = 1;
                    if (TRNSFER) ZCV[9] = 1;
                    if (NOPOUB04) ZCV[10] = 1;
                    break;
            }

            // Repeats the same values in XCV only when POA data exists, because its entries are
            // null otherwise.
            if (NOPOA == false)
            {
                switch (indicator_number)
                {
                    case 1:
                        XCV[1] = 0.5;
                        XCV[2] = 0.5;
                        break;
                    case 2:
                        XCV[19] = 0.5;
                        if (CONGCAT == 1) XCV[20] = 1.0;
                        if (CONGCAT == 2) XCV[21] = 1.0;
                        if (CONGCAT == 3) XCV[22] = 1.0;
                        if (CONGCAT == 4) XCV[23] = 1.0;
                        if (CONGCAT == 5) XCV[24] = 1.0;
                        if (CONGCAT == 6) XCV[25] = 1.0;
                        if (CONGCAT == 7) XCV[26] = 1.0;
                        if (CONGCAT == 8) XCV[27] = 1.0;
                        if (TRNSFER) XCV[28] = 1.0;
                        if (NOPOUB04) XCV[29] = 1.0;
                        if (NOPRDAY) XCV[30] = 1.0;


                        break;
                    case 3:
                        XCV[5] = 0.5;
                        if (CONGCAT == 1) XCV[6] = 1.0;
                        if (CONGCAT == 5) XCV[7] = 1.0;
                        if (CONGCAT == 8) XCV[8] = 1.0;
                        if (TRNSFER) XCV[9] = 1.0;
                        if (NOPOUB04) XCV[10] = 1.0;
                        break;
                }
            }

        }
            
    }
}
