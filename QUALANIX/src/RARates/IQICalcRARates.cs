/*
 * Computes risk-adjustment inputs for a fixed list of IQI indicators. CalculateRates builds one
 * IQIIndicatorRA, which loads the module's ra_formats rows into a keyed in-memory table. It then
 * raises a "started" notification for each indicator and calls IQISetModule with that indicator's
 * Z and X vector lengths, and calls FlushDataToDB last. IQISetModule clears the indicator's
 * discharge_expected rows and then either hands the indicator to SkipCalculate or reads each
 * discharge. For each discharge it maps sex, age group, MDC and APR-DRG with risk of mortality to
 * ZCV and XCV slots, adds indicator-specific flags in IQIIndicatorSpecific and calls
 * CalculateDischargeExpected. The per-discharge values live in fields inherited from QIRARates, so
 * each row overwrites the previous row's values.
 */
using QUALANIX;
using ZENVITRA.DataApplicationBlock;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace RARates
{
    class IQICalcRARates
    {
        /// <summary>
        /// Created anew by each CalculateRates call and reused for every indicator in that run, so
        /// the ra_formats table and connection are set up once per run.
        /// </summary>
        private IQIIndicatorRA RA;
        public event QINotificationEventHandler QINotification;
        protected virtual void Notify(QINotificationEventArgs e)
        {
            if (QINotification != null)
            {
                QINotification(this, e);
            }
        }
        /// <summary>
        /// Passed to the calculator and sent with every notification; IQISetModule also joins it
        /// with the indicator number to form the column name, such as IQI8.
        /// </summary>
        private string _moduleName = "IQI";
        public IQICalcRARates()
        {
        }

        /// <summary>
        /// Runs the indicators in the fixed order below. The two numbers after the module give the
        /// highest ZCV and XCV slot for each indicator, and they must cover any slot that
        /// ra_formats or IQIIndicatorSpecific sets for it. For example, IQI 16 can set slot 28 and
        /// is given 28. FlushDataToDB runs only after every indicator has finished.
        /// </summary>
        public void CalculateRates()
        {
            // Tracks the indicator in progress so the wrapped exception can name it. It stays -1
            // if building IQIIndicatorRA fails, and it is 0 if the final flush fails.
            int iqiNum = -1;
            try
            {
                RA = new IQIIndicatorRA(_moduleName);
                iqiNum = 8;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 5, 5);
                iqiNum = 9;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 7, 7);
                iqiNum = 11;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 12, 12);
                iqiNum = 12;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 23, 23);
                iqiNum = 13;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 16, 16);
                iqiNum = 14;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 6, 6);
                iqiNum = 15;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 26, 26);
                iqiNum = 16;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 28, 28);
                iqiNum = 17;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 29, 29);
                iqiNum = 18;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 24, 24);
                iqiNum = 19;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 17, 17);
                iqiNum = 20;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 28, 28);
                iqiNum = 30;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 21, 21);
                iqiNum = 31;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 6, 6);
                iqiNum = 32;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 23, 23);
                iqiNum = 111;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 12, 12);
                iqiNum = 112;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 12, 12);
                iqiNum = 113;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 12, 12);
                iqiNum = 114;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 12, 12);
                iqiNum = 171;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 29, 29);
                iqiNum = 172;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 29, 29);
                iqiNum = 173;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 29, 29);
                iqiNum = 901;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 7, 7);
                iqiNum = 902;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "started"));
                RA.IQISetModule(iqiNum, _moduleName, 7, 7);

                // Zero marks the closing flush step in the notification rather than an indicator.
                iqiNum = 0;
                Notify(new QINotificationEventArgs(_moduleName, iqiNum, "Finishing IQI"));
                RA.FlushDataToDB();
            }
            catch (Exception e)
            {
                throw new Exception("Application Exception in IQISetModule; IQI" + iqiNum.ToString(), e);
            }
        }
    }
    /// <summary>
    /// Per-indicator pass over one module's discharges; the current indicator, discharge and
    /// vectors are held in fields of the QIRARates base.
    /// </summary>
    class IQIIndicatorRA : QIRARates
    {
        public IQIIndicatorRA(string mod)
        {
            module = mod;
            loadNumToID();
            // Definition and work folders sit under raFolder for each module, for example raFolder
            // + "IQI\work\".
            raDefFolder = raFolder + module + "\\";
            raWorkFolder = raFolder + module + "\\work\\";
            conn = new SqlConnection(QUALANIX.global.ExtractStringFromSS(QUALANIX.global.dbSecureConnString));
            query = "Select * from ra_formats where module = @module";
            try
            {
                // All ra_formats rows for the module are read once here; every later mapping
                // lookup uses this table instead of the database.
                dtRA = SqlHelper.ExecuteDataset(conn, CommandType.Text, query, new SqlParameter("@module", module)).Tables[0];
                // The three-column key (indicator_number, format, key_value) lets Rows.Find fetch
                // the single mapping for an indicator, a category name and a value. Find returns
                // null when no row matches, and most lookups below then fall back to an "other"
                // row.
                dtRA.PrimaryKey = new DataColumn[] { dtRA.Columns["indicator_number"], dtRA.Columns["format"], dtRA.Columns["key_value"] };
            }
            catch (SqlException caughtException)
            {
                throw new Exception("Getting IQI ra_formats. ", caughtException);
            }
        }

        public void IQISetModule(int N, string PS, int ZLen, int XLen)
        {
            bool skipCalc = true;
            indicator_number = N;
            // The indicator's existing expected values are deleted before either path below runs,
            // so a rerun starts with no rows for that indicator.
            query = "Delete discharge_expected From discharge_expected disxp  Join indicators indic on indic.id = disxp.indicator_id  Where indic.module = @module And  indic.indicator_number = " + indicator_number.ToString();
            try
            {
                SqlHelper.ExecuteNonQuery(conn, CommandType.Text, query, new SqlParameter("@module", module));
            }
            catch (SqlException caughtException)
            {
                throw new Exception("IQICalcRARages.IQISetModule; Deleting discharge_expected for IQI" + indicator_number.ToString(), caughtException);
            }

            // While skipCalc holds, the indicator goes to SkipCalculate with its id from numToId
            // and the name made from the module and number, for example "IQI8". The risk-adjusted
            // pass below is not run in that case.
            if (skipCalc)
            {
                SkipCalculate(numToId[indicator_number], module + indicator_number.ToString());
                return;
            }

            Z = ZLen;
            X = XLen;
            // Arrays are one longer than their lengths so that slots 1..Z and 1..X can be indexed
            // directly; index 0 is not used.
            ZCV = new double[Z + 1];
            XCV = new double?[X + 1];
            indicator = module + indicator_number.ToString();
            // Turns the indicator number into a suffix of at least two digits. For example, 8
            // gives "08", and 11 gives "11" (the last two characters of "011"). 111 gives "111"
            // (the last three characters of "0111").
            fInd = "0" + indicator_number.ToString();
            if (fInd.Length == 4) { fInd = fInd.Substring(fInd.Length - 3, 3); }
            else { fInd = fInd.Substring(fInd.Length - 2, 2); }

            HOSPID = "";
            KEY = "";

            // Returns one row per discharge that has a value in the indicator's own column,
            // ordered by hospital and row number. A missing or zero payer or race becomes category
            // 6. TRNSFER is 1 when atype is not 4 and either asource is 2 or point of origin is 4.
            // NOPOUB04 is 1 when asource is nonzero but point of origin is 0. RUPTURED and WHIPPLE
            // are 1 when any diagnosis or procedure code of the discharge is in set PRAAARD or
            // PRPAN2P.
            query = "Select dm.row_number as [KEY],  dm.HOSPID,  lka.age_cat_id as POPCAT,   lka.age_cat_id as AGECAT,  sex as SEXCAT,  "
                + "  Case IsNull(dm.payer, 0)     when null Then 6     When 0 Then 6     Else dm.payer End as PAYCAT,   "
                + "Case IsNull(dm.race, 0)     when null Then 6     When 0 Then 6     Else dm.race End as RACECAT,   " + indicator + " as QIValue,  "
                + "IsNull(apr_drg, 0) as APRDRG, "
                + "IsNull(riskmort, 0) AS RISKMORT, "
                + "IsNull(xriskmort, 0) AS XRISKMORT,  1 as DISCWT, IsNull(no_poa,  1) as NOPOA,  MDRG,  "
                + "Case     When (atype != 4 And (asource = 2 Or point_of_origin = 4)) Then 1     Else 0 End As TRNSFER,   "
                + "Case      When asource != 0 And point_of_origin = 0 Then 1     Else 0 End As NOPOUB04,   "
                + "Case When (select count(*) from discharge_diagnoses dd  Join icd10cm_codes icd On icd.code = dd.Code   Where dd.row_number = dm.row_number  AND icd.set_name = 'PRAAARD') > 0 Then 1 else 0 End As RUPTURED,  "
                + "Case When (select count(*) from discharge_procedures pr  Join icd10cm_codes icd On icd.code = pr.Code   Where pr.row_number = dm.row_number  AND icd.set_name = 'PRPAN2P') > 0 Then 1 else 0 End As WHIPPLE,  "
                + "IsNull(dm.MDC, 0) as MDC, dm.mdrg  "
                + "From discharge_main dm  Join lookup_age lka On dm.age = lka.age  Where " + indicator + " is not null  Order By dm.HOSPID,  dm.row_number";

            cmdInd = new SqlCommand(query, conn);
            cmdInd.CommandTimeout = global.options.QueryFlagTimeout;
            rdrInd = null;
            // Opened for the reader and closed only after the last row has been read.
            conn.Open();
            try
            {
                rdrInd = cmdInd.ExecuteReader();
            }
            catch (SqlException caughtException)
            {
                throw new Exception("IQICalcRates.IQISetModule; Get IQI" + fInd, caughtException);
            }

            while (rdrInd.Read())
            {
                // Each discharge starts from an all-zero ZCV; otherwise slots set for the previous
                // discharge would carry over.
                for (int Zidx = 1; Zidx <= Z; Zidx++) { ZCV[Zidx] = 0; }

                // A missing no_poa counts as 1 (true). When NOPOA is true, the X vector stays all
                // null; otherwise it starts at zero.
                NOPOA = (bool)rdrInd["NOPOA"];
                for (int Xidx = 1; Xidx <= X; Xidx++)
                {
                    XCV[Xidx] = null;
                    if (NOPOA == false) {
                        XCV[Xidx] = 0;
                    }
                }

                KEY = rdrInd["KEY"].ToString();
                HOSPID = rdrInd["HOSPID"].ToString();
                POPCAT = int.Parse(rdrInd["POPCAT"].ToString());
                AGECAT = rdrInd["AGECAT"].ToString();
                SEXCAT = int.Parse(rdrInd["SEXCAT"].ToString());
                PAYCAT = int.Parse(rdrInd["PAYCAT"].ToString());
                RACECAT = int.Parse(rdrInd["RACECAT"].ToString());
                // bool.Parse accepts only "True" or "False", so the indicator column must come
                // back as a bit value.
                QIValue = bool.Parse(rdrInd["QIValue"].ToString());


                string APRDRG = rdrInd["APRDRG"].ToString();
                string RISKMORT = rdrInd["RISKMORT"].ToString();
                string XRISKMORT = rdrInd["XRISKMORT"].ToString();


                DISCWT = double.Parse(rdrInd["DISCWT"].ToString());
                TRNSFER = ((rdrInd["TRNSFER"].ToString() == "1") ? true : false);
                NOPOUB04 = ((rdrInd["NOPOUB04"].ToString() == "1") ? true : false);
                RUPTURED = ((rdrInd["RUPTURED"].ToString() == "1") ? true : false);
                WHIPPLE = ((rdrInd["WHIPPLE"].ToString() == "1") ? true : false);

                MDC = int.Parse(rdrInd["MDC"].ToString());
                MDRG = rdrInd["MDRG"].ToString();

                // The SEXCAT lookup has no fallback row, so ra_formats needs a SEXCAT row for
                // every sex value this indicator's discharges carry.
                SIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "SEXCAT", SEXCAT })["ra_value"].ToString());
                drRA = dtRA.Rows.Find(new object[] { N, "POPCAT", POPCAT });
                // Age groups without their own row use the "OTHER" row.
                if (drRA == null) { AIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "POPCAT", "OTHER" })["ra_value"].ToString()); }
                else { AIDX = int.Parse(drRA["ra_value"].ToString()); }
                drRA = dtRA.Rows.Find(new object[] { N, "MDC", MDC });
                if (drRA == null) { MIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "MDC", "other" })["ra_value"].ToString()); }
                else { MIDX = int.Parse(drRA["ra_value"].ToString()); }

                //need to append zeros and index properly
                string drgCode = ("000" + APRDRG).Substring(APRDRG.Length, 3);
                // The APR-DRG is left-padded to three digits and followed by the risk of
                // mortality. For example, APRDRG "45" gives "00045".Substring(2, 3) = "045", and
                // with RISKMORT 3 the key is "0453". A key with no row uses the "other" row.
                int riskMortValue = int.Parse(RISKMORT);
                string zLookupKey = drgCode + riskMortValue.ToString();
                drRA = dtRA.Rows.Find(new object[] { N, "APRDRG", zLookupKey });
                if (drRA == null)
                {
                    drRA = dtRA.Rows.Find(new object[] { N, "APRDRG", "other" });
                }
                ZIDX = int.Parse(drRA["ra_value"].ToString());

                // The same lookup, but with XRISKMORT, gives the slot for the X vector.
                string xDrgCode = ("000" + APRDRG).Substring(APRDRG.Length, 3);
                int xRiskMortValue = int.Parse(XRISKMORT);
                string xLookupKey = xDrgCode + xRiskMortValue.ToString();
                drRA = dtRA.Rows.Find(new object[] { N, "APRDRG", xLookupKey });
                if (drRA == null)
                {
                    drRA = dtRA.Rows.Find(new object[] { N, "APRDRG", "other" });
                }
                XIDX = int.Parse(drRA["ra_value"].ToString());

                MIDX = int.Parse(dtRA.Rows.Find(new object[] { N, "MDC", MDC }) == null ? dtRA.Rows.Find(new object[] { N, "MDC", "other" })["ra_value"].ToString() : dtRA.Rows.Find(new object[] { N, "MDC", MDC })["ra_value"].ToString());

                // Each mapped slot above zero is set to 1, and a value of 0 or less sets nothing.
                // The MDC slot is used only when the DRG mapping gave -1. For example, ZIDX -1
                // with MIDX 9 sets ZCV[9].
                if (SIDX > 0) { ZCV[SIDX] = 1; }
                if (AIDX > 0) { ZCV[AIDX] = 1; }
                if (ZIDX > 0) { ZCV[ZIDX] = 1; }
                if (ZIDX == -1 && MIDX > 0) { ZCV[MIDX] = 1; }

                // The X vector gets the same slots, with XIDX in place of ZIDX, only when it is in
                // use.
                if (NOPOA == false)
                {
                    if (SIDX > 0) { XCV[SIDX] = 1; }
                    if (AIDX > 0) { XCV[AIDX] = 1; }
                    if (XIDX > 0) { XCV[XIDX] = 1; }
                    if (XIDX == -1 && MIDX > 0) { XCV[MIDX] = 1; }            
                }
                // Runs after the mapped slots, so the flag slots are added on top of them before
                // the record is passed on under its KEY.
                IQIIndicatorSpecific();
                QI = ((QIValue == true) ? "1" : "0");
                P1 = "";
                // P1 is "0" when the X vector is filled, and empty when that vector is all null.
                if (NOPOA == false) { P1 = "0"; }
                CalculateDischargeExpected(KEY);
            }
            rdrInd.Close();
            conn.Close();
        }
        /******************************************************************
        *
        *                   Write Discharge Header (RRD File)
        *
        *******************************************************************/
        private void WriteDischargeHeader()
        {
            // Builds the column list KEY, HOSPID, YT plus fInd, P1, then ZCV1..ZCVZ and
            // XCV1..XCVX. For IQI 8 with 5 and 5, this gives
            // KEY,HOSPID,YT08,P1,ZCV1,...,ZCV5,XCV1,...,XCV5.
            StringBuilder dhead = new StringBuilder();
            dhead.Append("KEY,HOSPID,YT" + fInd.ToString() +",P1,");
            for (int j = 1; j <= Z; j++) { dhead.Append("ZCV" + j.ToString() + ","); }
            // Only the last XCV column goes without a trailing comma.
            for (int j = 1; j <= X; j++) { if (j == X) { dhead.Append("XCV" + j.ToString()); } else { dhead.Append("XCV" + j.ToString() + ","); } }
        }
        /******************************************************************
        *
        *                   Indicator Specific Changes
        *
        *******************************************************************/
        private void IQIIndicatorSpecific()
        {
            // Sets extra slots from the discharge flags for the indicators that use them. C# has
            // no octal literals, so a leading zero is plain decimal: ZCV[011] is slot 11. Each
            // slot must fit the length given for that indicator; for example, IQI 19 sets slot 17
            // and has length 17.
            int N = indicator_number;
            if (N == 09 && WHIPPLE) { ZCV[07] = 1; }
            if (N == 11 && RUPTURED) { ZCV[011] = 1; }
            if (N == 13 && TRNSFER) { ZCV[016] = 1; }
            if (N == 15 && TRNSFER) { ZCV[026] = 1; }
            // IQI 16, 19 and 30 can set two flag slots for one discharge, one for transfer and one
            // for a missing point of origin.
            if (N == 16) { if (TRNSFER) { ZCV[027] = 1; } if (NOPOUB04) { ZCV[028] = 1; } }
            if (N == 17 && NOPOUB04) { ZCV[029] = 1; }
            if (N == 18 && TRNSFER) { ZCV[024] = 1; }
            if (N == 19) { if (TRNSFER) { ZCV[016] = 1; } if (NOPOUB04) { ZCV[017] = 1; } }
            if (N == 20 && TRNSFER) { ZCV[028] = 1; }
            if (N == 30) { if (TRNSFER) { ZCV[020] = 1; } if (NOPOUB04) { ZCV[021] = 1; } }
            if (N == 111 && RUPTURED) { ZCV[011] = 1; }
            if (N == 112 && RUPTURED) { ZCV[011] = 1; }
            if (N == 113 && RUPTURED) { ZCV[011] = 1; }
            if (N == 114 && RUPTURED) { ZCV[011] = 1; }
            if (N == 171 && NOPOUB04) { ZCV[029] = 1; }
            if (N == 172 && NOPOUB04) { ZCV[029] = 1; }
            if (N == 173 && NOPOUB04) { ZCV[029] = 1; }
            if (N == 901 && WHIPPLE) { ZCV[007] = 1; }
            if (N == 902 && WHIPPLE) { ZCV[007] = 1; }

            // The X vector gets the same flag slots only when it is in use, which means NOPOA is
            // false.
            if (NOPOA == false) {
                if (N == 09 && WHIPPLE) { XCV[07] = 1; }
                if (N == 11 && RUPTURED) { XCV[011] = 1; }
                if (N == 13 && TRNSFER) { XCV[016] = 1; }
                if (N == 15 && TRNSFER) { XCV[026] = 1; }
                if (N == 16) { if (TRNSFER) { XCV[027] = 1; } if (NOPOUB04) { XCV[028] = 1; } }
                if (N == 17 && NOPOUB04) { XCV[029] = 1; }
                if (N == 18 && TRNSFER) { XCV[024] = 1; }
                if (N == 19) { if (TRNSFER) { XCV[016] = 1; } if (NOPOUB04) { XCV[017] = 1; } }
                if (N == 20 && TRNSFER) { XCV[028] = 1; }
                if (N == 30) { if (TRNSFER) { XCV[020] = 1; } if (NOPOUB04) { XCV[021] = 1; } }
                if (N == 111 && RUPTURED) { XCV[011] = 1; }
                if (N == 112 && RUPTURED) { XCV[011] = 1; }
                if (N == 113 && RUPTURED) { XCV[011] = 1; }
                if (N == 114 && RUPTURED) { XCV[011] = 1; }
                if (N == 171 && NOPOUB04) { XCV[029] = 1; }
                if (N == 172 && NOPOUB04) { XCV[029] = 1; }
                if (N == 173 && NOPOUB04) { XCV[029] = 1; }
                if (N == 901 && WHIPPLE) { XCV[007] = 1; }
                if (N == 902 && WHIPPLE) { XCV[007] = 1; }
            }
        }
    }
}
