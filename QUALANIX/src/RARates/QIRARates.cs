/*
 * Computes per-discharge expected values for each quality indicator of one module and writes them
 * to the discharge_expected table. ReadRA and CalculateRA look up each indicator's rate terms for
 * the module. They then insert one row per discharge through a reused parameterized command on
 * conn: ReadRA takes its values from a prediction CSV in the work folder, and CalculateRA takes
 * them from rows of discharge_main. SkipCalculate writes an indicator's rows with set-based
 * INSERT…SELECT statements, each covering 10,000 row numbers. CalculateDischargeExpected instead
 * queues rows, which FlushDataToDB sends over a second connection that the constructor opens; it
 * needs loadNumToID to have filled the number-to-id map first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using ZENVITRA.DataApplicationBlock;

namespace RARates
{

    /// <summary>
    /// Event data that carries a module name, an indicator number and a status text. All three are
    /// set by the constructor and can be changed afterwards through the properties.
    /// </summary>
    public class QINotificationEventArgs : EventArgs
    {
        private int _indicator;
        private string _module;
        private string _status;

        public QINotificationEventArgs(string moduleName, int indicator, string status)
        {
            _indicator = indicator; _module = moduleName; _status = status;
        }

        public int Indicator
        {
            get { return _indicator; }
            set { _indicator = value; }
        }

        public string ModuleName
        {
            get { return _module; }
            set { _module = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }

        }
    }

    /// <summary>
    /// Holds per-indicator working state in fields that several methods read, so the order of calls
    /// matters. For example, fInd is set inside the ReadRA and CalculateRA loops and is then read
    /// by GetSASMOD callers and WriteDischargeHeader. conn is opened and closed inside
    /// SkipCalculate, CalculateRA and ReadRA, so it must be assigned and closed before any of them
    /// runs.
    /// </summary>
    class QIRARates
    {
        protected bool NOPRDAY;

        /// <summary>
        /// Built once per instance from the common application data folder, with a trailing
        /// backslash so that file names can be appended directly.
        /// </summary>
        protected string raFolder = Path.Combine(QUALANIX.global.CommonAppDataFiles, "rawork") + "\\";
        /// <summary>
        /// raDefFolder and raWorkFolder are joined to file names by plain string concatenation, so
        /// each must end with a path separator.
        /// </summary>
        protected string raDefFolder;
        protected string raWorkFolder;
        protected string raPrediction;

        protected string module;
        protected int indicator_number;
        protected int indicator_id;
        protected string indicator;
        protected double intercept_term;
        protected double pop_rate;
        protected double intercept_term_wopoa;
        protected double pop_rate_wopoa;


        protected string KEY;
        protected string HOSPID;
        protected string AGECAT;
        protected int SEXCAT;
        protected int PAYCAT;
        protected int RACECAT;
        protected string P1;
        protected int POPCAT;

        /// <summary>
        /// Multiplier applied to the non-event share in CalculateDischargeExpected; with the
        /// default of 1.0 the weight equals 1 - P1.
        /// </summary>
        protected double DISCWT = 1.0;
        protected int ADDRAPR;
        protected bool NOPOA;
        protected bool TRNSFER;
        protected bool NOPOUB04;
        protected bool RUPTURED;
        protected bool WHIPPLE;

        protected int MDC;
        protected string MDRG;
        protected int SIDX;
        protected int AIDX;
        protected int DIDX;
        protected int MIDX;
        protected int XIDX;
        protected int ZIDX;
        protected int PIDX;
        protected int BIDX;
        protected bool? QIValue;
        protected string QValue;
        protected int Z;
        protected int X;

        // added for riskadjust
        protected string fInd;
        protected SqlConnection conn;
        protected SqlDataReader rdrInd;
        protected SqlCommand cmdInd;
        protected DataTable dtRA;
        protected DataRow drRA;
        protected string query;
        protected string QI;
        /// <summary>
        /// ZCV and XCV are indexed from 1 up to Z and X in the discharge writers, so each array
        /// needs at least Z+1 and X+1 elements.
        /// </summary>
        protected double[] ZCV;
        protected double?[] XCV;

        protected Random UNIFORM;

        //added for Qualityindicators.riskajustment dll using velmerix
        protected Dictionary<int, int> numToId = new Dictionary<int, int>();

        //db connection
        private SqlConnection rates_conn;
        /// <summary>
        /// Command reused for every statement on rates_conn; its text and parameters are
        /// overwritten by loadNumToID and FlushDataToDB.
        /// </summary>
        private SqlCommand rates_cmd;

        //buffer for individual result writes
        private List<QUALANIX.riskadj.BufferDataItem> buffer = new List<QUALANIX.riskadj.BufferDataItem>();
        /// <summary>
        /// The buffer is flushed once it holds more than this many rows, that is, when it reaches
        /// 1,001 items.
        /// </summary>
        private int buffersizeLimit = 1000;

        // Functions
        public QIRARates()
        {
            UNIFORM = new Random();
            // rates_conn is opened at construction, so it is ready for loadNumToID and
            // FlushDataToDB without any further Open call.
            rates_conn = new SqlConnection(QUALANIX.global.ExtractStringFromSS(QUALANIX.global.dbSecureConnString));
            rates_cmd = new SqlCommand(string.Format(""), rates_conn);
            rates_conn.Open();
        }

        /// <summary>
        /// Fills numToId with each indicator_number/id pair for the current module, so module must
        /// be set first. Dictionary.Add throws on a repeated key, so a second call for the same
        /// module, or two rows with the same number, raises an ArgumentException.
        /// </summary>
        public void loadNumToID()
        {
            rates_cmd.CommandText = "select indicator_number,id from indicators where module = @module";
            rates_cmd.Parameters.Clear();
            // A null module is sent as DBNull. The comparison module = NULL is not true under
            // standard SQL null rules, so no rows load in that case.
            rates_cmd.Parameters.AddWithValue("@module", (object)module ?? DBNull.Value);
            SqlDataReader rdr = rates_cmd.ExecuteReader();
            while (rdr.Read()) {
              int number = int.Parse(rdr["indicator_number"].ToString());
              int id = int.Parse(rdr["id"].ToString());

              numToId.Add(number, id);
            }
            // The reader is closed before returning so that rates_cmd and rates_conn can run the
            // next command; an open reader would block it.
            rdr.Close();
            rates_cmd.Parameters.Clear();
        }
          
        /// <summary>
        /// Deletes every file in the work folder except the regression analysis CSVs and any .def
        /// or .exe files. An empty folder path skips the cleanup.
        /// </summary>
        protected void ClearModWorkFiles() {
            if (raWorkFolder == "") { return; }
            DirectoryInfo df = new DirectoryInfo(raWorkFolder);
            foreach (FileInfo file in df.GetFiles())
            {
                // The two CSV names are matched case-insensitively, while ".def" and ".exe" are
                // matched with case. A file named X.DEF would therefore be deleted.
                if (!(file.Name.ToLower().Contains("regressionanalysisgee.csv") || file.Name.Contains(".def") || file.Name.Contains(".exe") || file.Name.ToLower().Contains("regressionanalysis.csv")))
                {
                    // The first file that cannot be deleted stops the loop with a wrapped
                    // exception, and the files after it are left in place.
                    try { file.Delete(); }
                    catch(Exception e) { throw new Exception("Cannot remove existing regression analysis work file: " + file.Name + "_local",e); }
                }
            }
        }

        /// <summary>
        /// Maps the module name to the prefix used in prediction file names. Any module other than
        /// the four listed gives an empty string.
        /// </summary>
        protected string GetSASMOD()
        {
            string SASMOD = "";
            switch (module)
            {
                case "IQI":
                    SASMOD = "PIQ";
                    break;
                case "NQI":
                    SASMOD = "PNQ";
                    break;
                case "PDI":
                    SASMOD = "PPD";
                    break;
                case "PSI":
                    SASMOD = "PPS";
                    break;
            }
            return SASMOD;
        }

        /// <summary>
        /// Builds a header of KEY, HOSPID, YT plus fInd, P1, then ZCV1..ZCVZ and XCV1..XCVX. The
        /// last XCV column has no trailing comma; if X is 0, the text ends with a comma after the
        /// last ZCV column.
        /// </summary>
        protected void WriteDischargeHeader()
        {
            StringBuilder sbHeader = new StringBuilder();
            sbHeader.Append("KEY,HOSPID,YT" + fInd.ToString() + ",P1," );
            
            for (int i = 1; i <= Z; i++)
            {
                sbHeader.Append("ZCV" + i.ToString() + ",");
            }

            for (int i = 1; i <= X; i++)
            {
                if (i == X) { sbHeader.Append("XCV" + i.ToString()); }
                else { sbHeader.Append("XCV" + i.ToString() + ","); }
            }
            
        }

        /// <summary>
        /// Builds one data row in the same column order as the header. A null-valued XCV entry
        /// becomes an empty field, so a missing value keeps its column position.
        /// </summary>
        protected void WriteDischarge()
        {
            StringBuilder sbRow = new StringBuilder();
            sbRow.Append(KEY + "," + HOSPID + "," + QI + "," + P1 + ",");
            
            for (int i = 1; i <= Z; i++)
            {

                sbRow.Append(ZCV[i].ToString() + ",");
            }

            for (int i = 1; i <= X; i++)
            {
                if (i == X) { sbRow.Append((Convert.IsDBNull(XCV[i]) ? "" : XCV[i].ToString())); }
                else { sbRow.Append((Convert.IsDBNull(XCV[i]) ? "" : XCV[i].ToString()) + ","); }
            }            
        }

        
        /// <summary>
        /// Turns the fields QI, P1 and DISCWT into buffered POA and non-POA values for one
        /// discharge. For example, QI "0" and P1 "0.3" give wtdNum (1-0.3)*1 = 0.7, and QI "1"
        /// gives 1. When P1 is empty, wtdNum is (1-QI)*DISCWT.
        /// </summary>
        protected void CalculateDischargeExpected(string rowNumber)
        {
            double wtdNum = 0.0;
            int IndicatorQI = int.Parse(QI);

            if (P1 == "") { wtdNum = (1 - IndicatorQI) * DISCWT; }
            else
            {
                wtdNum = (1 - double.Parse(P1)) * DISCWT;
                // When P1 is 1 and QI is 1, IndicatorQI becomes 0. wtdNum then stays at
                // (1-1)*DISCWT = 0 and is not raised to 1 by the check below.
                if (double.Parse(P1) == 1 && IndicatorQI == 1)
                {
                    IndicatorQI = 0;
                }
            }

            //For PSI 13, when P1 = 1 (perfect risk prediction) and qi = 1, we set qi = 0
            //for consistency with past documented method

            double wtdNumWOPOA = DISCWT;
            // The non-POA value is parsed from QI again, so it keeps the unadjusted value of 1
            // even when the POA value was reset to 0 above.
            int indicatorQIWOPOA = int.Parse(QI);
           
            if(IndicatorQI == 1)
            {
                wtdNum = 1;
            }
            if (indicatorQIWOPOA == 1)
            {
                wtdNumWOPOA = 1;
            }

            // numToId[indicator_number] throws KeyNotFoundException if loadNumToID has not loaded
            // this indicator. Both rate arguments are passed as 0.
            CommitDataToBuffer(numToId[indicator_number], rowNumber, IndicatorQI, 0, wtdNum, indicatorQIWOPOA, 0, wtdNumWOPOA);
        }

        /// <summary>
        /// Writes discharge_expected rows for an indicator without risk adjustment, straight from
        /// its flag column in discharge_main. The indicator_name argument must be that column's
        /// name; the indicator_id argument is the id stored in the rows.
        /// </summary>
        protected void SkipCalculate(int indicator_id, string indicator_name)
        {
            
            try
            {
                int maxRow = 0;
                conn.Open();

                using (SqlCommand command = new SqlCommand(string.Format("Select Max([row_number]) From discharge_main Where [{0}] is not null;", indicator_name), conn))
                {
                    command.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
                    object o = command.ExecuteScalar();
                    // An empty result (no non-null rows) becomes 0, which still leads to one pass
                    // of the loop below that inserts nothing.
                    maxRow = Convert.ToInt32(o == DBNull.Value ? 0 : o);
                }
                conn.Close();

                //get max so one query can used for each 10,000 rows.
                bool doPOA = (indicator_name.IndexOf("IQI", StringComparison.OrdinalIgnoreCase) >= 0) ? false : true;

                // With doPOA, a row whose {1}_pal is neither 0 nor null gets wtd_num 0 and weight
                // 0 in both the POA and non-POA column sets. The rate columns are always 0.
                query = "INSERT INTO discharge_expected (\r\n                          indicator_id, row_number, \r\n                          wtd_num, rate, weight,\r\n                          wtd_num_wopoa, rate_wopoa, weight_wopoa) \r\n                          Select {0}, [row_number], "
                    + (doPOA ? "CASE WHEN  ({1}_pal = 0 or {1}_pal is null) and {1} = 1 THEN 1 ELSE 0 END ," : "CASE WHEN  {1} = 1 THEN 1 ELSE 0 END , ")
                    + "0 , "
                    + (doPOA ? "CASE WHEN  ({1}_pal = 0 or {1}_pal is null) THEN 1 ELSE 0 END, " : "1 , ")
                    + (doPOA ? "CASE WHEN  ({1}_pal = 0 or {1}_pal is null) and {1} = 1 THEN 1 ELSE 0 END ," : "CASE WHEN  {1} = 1 THEN 1 ELSE 0 END , ")
                    + "0 , "
                    + (doPOA ? "CASE WHEN  ({1}_pal = 0 or {1}_pal is null) THEN 1 ELSE 0 END " : "1  ")
                    + "From discharge_main\r\n                          Where [{1}] is not null AND \r\n                          [row_number] Between (1+ ({2} * 10000)) and (({2}+1) * 10000);";

                conn.Open();

                // Each pass covers one block of 10,000 row numbers. For example, maxRow 25,000
                // gives i = 0, 1, 2 and ranges 1–10000, 10001–20000 and 20001–30000, so the last
                // block may reach past maxRow.
                for (var i=0; i<=maxRow/10000;i++) {
                    using (SqlCommand command = new SqlCommand(string.Format(query, indicator_id.ToString(), indicator_name, i), conn))
                    {
                        command.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
                        command.ExecuteNonQuery();
                    }
                }

                conn.Close();
            }
            catch (SqlException err)
            {
                throw new Exception("Error. Inserting records into discharge_expected for " + indicator_name, err);
            }
        }

        /// <summary>
        /// Queues one row for FlushDataToDB. The rate fields are stored as 0 no matter what
        /// rate_POA and rate_NOPOA hold.
        /// </summary>
        private void CommitDataToBuffer(int indicator_number, string rowNumber, int P_Y_P_X_Z_POA, double rate_POA, double PWHT_POA, int P_Y_P_X_Z_NOPOA, double rate_NOPOA, double PWHT_NOPOA)
        {
            buffer.Add(new QUALANIX.riskadj.BufferDataItem()
            {
                indicator_number = indicator_number,
                rowNumber = rowNumber,
                P_Y_P_X_Z_POA = P_Y_P_X_Z_POA,
                rate_POA = 0,
                PWHT_POA = PWHT_POA,
                P_Y_P_X_Z_NOPOA = P_Y_P_X_Z_NOPOA,
                rate_NOPOA = 0,
                PWHT_NOPOA = PWHT_NOPOA
            });

            // Only overflow triggers a flush here, so the caller must call FlushDataToDB after the
            // last row to write whatever remains in the buffer.
            if (buffer.Count > buffersizeLimit) { FlushDataToDB(); }
        }


        // helper functions for running the velmerix code
        // write to db
        public void FlushDataToDB()
        {
            // An empty buffer sends nothing, so calling this again after a flush does nothing.
            if (buffer.Count == 0) { return; }

            StringBuilder sb = new StringBuilder();

            foreach (QUALANIX.riskadj.BufferDataItem b in buffer)
            {
                // All buffered rows are joined into one batch of INSERT statements and sent in a
                // single round trip. The values are formatted with the invariant culture, so the
                // numbers go into the SQL text with a period as the decimal separator.
                sb.AppendFormat(CultureInfo.InvariantCulture, @"INSERT INTO discharge_expected (
                                                            indicator_id, row_number, 
                                                            wtd_num, rate, weight,
                                                            wtd_num_wopoa, rate_wopoa, weight_wopoa) 
                                    VALUES ({0} , {1}, {2}, {3}, {4}, {5}, {6}, {7})",
                    b.indicator_number, b.rowNumber, b.P_Y_P_X_Z_POA, b.rate_POA, b.PWHT_POA, b.P_Y_P_X_Z_NOPOA, b.rate_NOPOA, b.PWHT_NOPOA);
            }

            rates_cmd.CommandText = sb.ToString();

            rates_cmd.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
            // The whole batch succeeds or fails as one command. If it throws, the buffer is not
            // cleared, and the same rows are still queued for the next attempt.
            rates_cmd.ExecuteNonQuery();


            buffer.Clear();
        }

        /// <summary>
        /// Runs the external prediction program on the XML definition for the current module and
        /// fInd field, and waits for it to finish. The module and indicator_number arguments are
        /// not used here; the file name comes from the fields.
        /// </summary>
        protected void ExecuteRAPrediction(string module, int indicator_number)
        {
            string SASMOD = GetSASMOD() + fInd;

            System.Diagnostics.Process qualanixPrediction = new System.Diagnostics.Process();
            qualanixPrediction.StartInfo.FileName = raPrediction;
            // The path is wrapped in double quotes so that folders containing spaces stay a single
            // argument. For example, module PSI with fInd "13" gives Prediction_PPS13.xml.
            qualanixPrediction.StartInfo.Arguments = '\"' + raDefFolder + "Prediction_" + SASMOD + ".xml" + '\"';

            try
            {
                qualanixPrediction.Start();
                qualanixPrediction.WaitForExit();
                int exitCode = qualanixPrediction.ExitCode;
                // A non-zero exit code is treated as failure.
                if (exitCode != 0) { throw new Exception("QUALANIXPrediction returned an error of " + exitCode.ToString() + " for " + SASMOD + ".  The latest Prediction Module may not be loaded - otherewise, please contact QUALANIX Quality Indicators Support at support@qualityindicators.example"); }
            }
            catch (Exception E)
            {
              // Every failure, including the non-zero exit raised just above, is rewrapped, so the
              // outer message names only the program and the prediction prefix, and the details
              // are in the inner exception.
              throw new Exception("QUALANIXPrediction " + SASMOD, E);
            }
            finally
            {
              // Close releases the process handle whether the run succeeded or failed.
              qualanixPrediction.Close();
            }
        }

        public void CalculateRA()
        {
            string sql;

            sql = "Select ind.id, ind.indicator_number, irt.intercept_term, irt.pop_rate, irt.intercept_term_wopoa, irt.pop_rate_wopoa " +
                      " From indicators ind " +
                      " Right Join indicator_rates irt On ind.id = irt.indicator_id " +
                      " Where ind.module = @module and irt.has_poa = 'N' ";

            DataTable _dtRA = null;

            // Loads the id, number and rate terms of each indicator in the module that has a rate
            // row with has_poa 'N'; the filter on ind.module keeps only rows that matched an
            // indicator.
            try { _dtRA = SqlHelper.ExecuteDataset(conn, CommandType.Text, sql, new SqlParameter("@module", (object)module ?? DBNull.Value)).Tables[0]; }
            catch (SqlException err)
            {
                throw new Exception(module + "CalcRates.ReadRA; Get IQI Indicator Rates", err);
            }


            //create a insert command for the RA queries
            sql = "INSERT INTO discharge_expected (indicator_id, row_number, wtd_num, rate, weight, wtd_num_wopoa, rate_wopoa, weight_wopoa) " +
                " VALUES (@indicator_id, @row_number, @wtd_num, @rate, @weight, @wtd_num_wopoa, @rate_wopoa, @weight_wopoa)";

            // One command and its parameter objects are reused for every insert; each row only
            // changes the parameter values before ExecuteNonQuery.
            SqlCommand cmd = new SqlCommand(sql, conn);

            //define sql paramters
            SqlParameter indicator_idPrm = new SqlParameter("@indicator_id", SqlDbType.Int);
            SqlParameter row_numberPrm = new SqlParameter("@row_number", SqlDbType.Int);
            SqlParameter ratePrm = new SqlParameter("@rate", SqlDbType.Float);
            SqlParameter weightPrm = new SqlParameter("@weight", SqlDbType.Float);
            SqlParameter rate_wopoaPrm = new SqlParameter("@rate_wopoa", SqlDbType.Float);
            SqlParameter weight_wopoaPrm = new SqlParameter("@weight_wopoa", SqlDbType.Float);
            SqlParameter wtd_numPrm = new SqlParameter("@wtd_num", SqlDbType.Float);
            SqlParameter wtd_num_wopoaPrm = new SqlParameter("@wtd_num_wopoa", SqlDbType.Float);

            //attach parameters to command
            cmd.Parameters.Add(indicator_idPrm);
            cmd.Parameters.Add(row_numberPrm);
            cmd.Parameters.Add(ratePrm);
            cmd.Parameters.Add(weightPrm);
            cmd.Parameters.Add(rate_wopoaPrm);
            cmd.Parameters.Add(weight_wopoaPrm);
            cmd.Parameters.Add(wtd_numPrm);
            cmd.Parameters.Add(wtd_num_wopoaPrm);

            cmd.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;

           //start processing each row
            conn.Open();

            //for each indicator
            foreach (DataRow drRA in _dtRA.Rows)
            {
                //Extract Indicator Rates
                indicator_id = int.Parse(drRA["id"].ToString());
                indicator_number = int.Parse(drRA["indicator_number"].ToString());
                // A null rate term becomes 0.0. If pop_rate and intercept_term are then both 0,
                // the ratio computed below is 0/0, which is NaN in double arithmetic.
                intercept_term = double.Parse(drRA["intercept_term"] == DBNull.Value ? "0.0" : drRA["intercept_term"].ToString());
                pop_rate = double.Parse(drRA["pop_rate"] == DBNull.Value ? "0.0" : drRA["pop_rate"].ToString());
                intercept_term_wopoa = double.Parse(drRA["intercept_term_wopoa"] == DBNull.Value ? "0.0" : drRA["intercept_term_wopoa"].ToString());
                pop_rate_wopoa = double.Parse(drRA["pop_rate_wopoa"] == DBNull.Value ? "0.0" : drRA["pop_rate_wopoa"].ToString());

                indicator_idPrm.Value = indicator_id;

                // Pads the number to at least two digits for file names. For example, 5 gives
                // "05", 13 gives "13", and 123 gives "0123" (length 4), which is trimmed to "123".
                fInd = "0" + indicator_number.ToString();
                indicator = indicator_number.ToString();
                if (fInd.Length == 4)
                {
                    fInd = fInd.Substring(fInd.Length - 3, 3);
                }
                else
                {
                    fInd = fInd.Substring(fInd.Length - 2, 2);
                }

                // Only indicators that have a POA definition file get rows. {2:00} pads the number
                // to two digits, so PSI and 5 look for QI50_PSI_05_POA.csv in raDefFolder.
                if (new FileInfo(String.Format("{0}QI50_{1}_{2:00}_POA.csv", raDefFolder, module, indicator_number)).Exists)
                {
                    double P_Y_P_X_Z = 0;
                    double PWHT_NOPOA = 0;
                    double weight_poa = 0;
                    double weight_nopoa = 0;
                    double discharge_weight = 1;
                    double PWHT_POA = 0;
                    double wtd_num_poa;
                    double wtd_num_nopoa;
                    string qValue = "";

                    //read relavent rows from discharge_main (rows with numerator defineiing attributes)
                    string qry = string.Format(
                      @"select * 
                                            from 
	                                            discharge_main dm 
                                                Left Join lookup_age lka On dm.age = lka.age 
                                                Left Join ra_flags raf ON dm.row_number = raf.row_number 
                                                Left Join ra_xflags rafx ON dm.row_number = rafx.row_number 
                                            Where {0}{1} is not null 
                                            Order By dm.HOSPID,  dm.row_number
                                            ", module, indicator_number
                                           );

                    DataTable dt = null;
                    try { dt = SqlHelper.ExecuteDataset(conn, System.Data.CommandType.Text, qry).Tables[0]; }
                    catch (SqlException err)
                    {
                        throw new Exception(module + "CalcRates.CalculateRA; Get " + indicator + " Indicator related Rows Query", err);
                    }


                    foreach (DataRow row in dt.Rows)
                    {
                        string qb = "1";

                        row_numberPrm.Value = int.Parse(row["row_number"].ToString());

                        double qi_poa = double.Parse(qb);
                        wtd_num_poa = double.Parse(qb);
                        wtd_num_nopoa = qi_poa;

                        //calculate probabilities
                        PWHT_NOPOA = pop_rate_wopoa / (pop_rate_wopoa - intercept_term_wopoa) * double.Parse(qb);
                        // Scales the flag by pop_rate / (pop_rate - intercept_term). For example,
                        // pop_rate 0.2 and intercept_term 0.1 give 0.2 / 0.1 * 1 = 2.
                        P_Y_P_X_Z = pop_rate / (pop_rate - intercept_term) * double.Parse(qb);

                        qValue = qb;
                        PWHT_POA = double.Parse(qb);

                        if (qValue == "")
                        {
                            weight_poa = (1 - PWHT_POA) * discharge_weight;
                        }
                        else
                        {
                            // With qValue "1" and discharge_weight 1, the POA weight is (1-1)*1 =
                            // 0, while the non-POA weight below stays at 1.
                            weight_poa = (1 - double.Parse(qValue)) * discharge_weight;
                        }

                        weight_nopoa = discharge_weight;

                        ratePrm.Value = P_Y_P_X_Z;
                        weightPrm.Value = weight_poa;
                        rate_wopoaPrm.Value = PWHT_NOPOA;
                        weight_wopoaPrm.Value = weight_nopoa;
                        wtd_numPrm.Value = wtd_num_poa;
                        wtd_num_wopoaPrm.Value = wtd_num_nopoa;

                        try
                        {
                            cmd.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
                            // A failed insert stops all remaining rows and indicators, and conn is
                            // left open because the Close at the end is never reached.
                            cmd.ExecuteNonQuery();
                        }
                        catch (SqlException err)
                        {
                          throw new Exception(this.module + "CalcRARates.ReadRA; " + cmd.CommandText, err);
                        }
                    }

                }
            }

            conn.Close();
        }

        /// <summary>
        /// Reads PREDICTION results from csv files and inserts them into teh database
        /// </summary>
        public void ReadRA()
        {
            string newLine = "";
            string sql;

            sql = "Select ind.id, ind.indicator_number, irt.intercept_term, irt.pop_rate, irt.intercept_term_wopoa, irt.pop_rate_wopoa " +
                      " From indicators ind " +
                      " Right Join indicator_rates irt On ind.id = irt.indicator_id " +
                      " Where ind.module = @module and irt.has_poa = 'N' ";

            DataTable _dtRA = null;

            try { _dtRA = SqlHelper.ExecuteDataset(conn, CommandType.Text, sql, new SqlParameter("@module", (object)module ?? DBNull.Value)).Tables[0]; }
            catch (SqlException err)
            {
                throw new Exception(module + "CalcRates.ReadRA; Get IQI Indicator Rates", err);
            }


            //create a insert command for the RA queries
            sql = "INSERT INTO discharge_expected (indicator_id, row_number, wtd_num, rate, weight, wtd_num_wopoa, rate_wopoa, weight_wopoa) "+
                " VALUES (@indicator_id, @row_number, @wtd_num, @rate, @weight, @wtd_num_wopoa, @rate_wopoa, @weight_wopoa)";

            SqlCommand cmd = new SqlCommand(sql, conn);

            //define sql paramters
            SqlParameter indicator_idPrm = new SqlParameter("@indicator_id", SqlDbType.Int);
            SqlParameter row_numberPrm = new SqlParameter("@row_number", SqlDbType.Int);
            SqlParameter ratePrm = new SqlParameter("@rate", SqlDbType.Float);
            SqlParameter weightPrm = new SqlParameter("@weight", SqlDbType.Float);
            SqlParameter rate_wopoaPrm = new SqlParameter("@rate_wopoa", SqlDbType.Float);
            SqlParameter weight_wopoaPrm = new SqlParameter("@weight_wopoa", SqlDbType.Float);
            SqlParameter wtd_numPrm = new SqlParameter("@wtd_num", SqlDbType.Float);
            SqlParameter wtd_num_wopoaPrm = new SqlParameter("@wtd_num_wopoa", SqlDbType.Float);

            //attach parameters to command
            cmd.Parameters.Add(indicator_idPrm);
            cmd.Parameters.Add(row_numberPrm);
            cmd.Parameters.Add(ratePrm);
            cmd.Parameters.Add(weightPrm);
            cmd.Parameters.Add(rate_wopoaPrm);
            cmd.Parameters.Add(weight_wopoaPrm);
            cmd.Parameters.Add(wtd_numPrm);
            cmd.Parameters.Add(wtd_num_wopoaPrm);

            cmd.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
            
            //start processing each row
            conn.Open();
            
            //for each indicator
            foreach (DataRow drRA in _dtRA.Rows)
            {
                //Extract Indicator Rates
                indicator_id = int.Parse(drRA["id"].ToString());
                indicator_number = int.Parse(drRA["indicator_number"].ToString());
                intercept_term = double.Parse(drRA["intercept_term"] == DBNull.Value ? "0.0" : drRA["intercept_term"].ToString());
                pop_rate = double.Parse(drRA["pop_rate"] == DBNull.Value ? "0.0" : drRA["pop_rate"].ToString());
                intercept_term_wopoa = double.Parse(drRA["intercept_term_wopoa"] == DBNull.Value ? "0.0" : drRA["intercept_term_wopoa"].ToString());
                pop_rate_wopoa = double.Parse(drRA["pop_rate_wopoa"] == DBNull.Value ? "0.0" : drRA["pop_rate_wopoa"].ToString());

                indicator_idPrm.Value = indicator_id;

                fInd = "0" + indicator_number.ToString();
                indicator = indicator_number.ToString();
                if (fInd.Length == 4)
                {
                    fInd = fInd.Substring(fInd.Length - 3, 3);
                }
                else
                {
                    fInd = fInd.Substring(fInd.Length - 2, 2);
                }

                string SASMOD = GetSASMOD() + fInd;
                // The prediction file name combines the work folder with the module prefix and
                // fInd. For example, PSI and 13 give GEE_PPS13_IndividualPredictions.csv, and
                // indicators with no such file are skipped.
                string pred_file = raWorkFolder + "GEE_" + SASMOD + "_IndividualPredictions.csv";

                double P_Y_P_X_Z = 0;
                double PWHT_NOPOA = 0;
                double weight_poa = 0;
                double weight_nopoa = 0;
                double discharge_weight = 1;
                double PWHT_POA = 0;
                double wtd_num_poa;
                double wtd_num_nopoa;
                string qValue = "";

                if (new FileInfo(pred_file).Exists)
                {
                    //read results for indicator from prediction module output
                    StreamReader reader = new StreamReader(pred_file);
                    // The first ReadLine drops the header, and the second reads the first data
                    // line. A file with only a header gives null, so the loop never runs.
                    newLine = reader.ReadLine();
                    newLine = reader.ReadLine();
                    while (newLine != null)
                    {
                        // Fields are split on every comma with no handling of quotes, so each data
                        // line needs at least 11 fields; a shorter line makes data[10] throw.
                        string[] data = newLine.Split(',');
                        row_numberPrm.Value = data[0];
                        // A line whose first field is empty is skipped and writes no row. The row
                        // number is passed as text and converted by the Int parameter.
                        if (row_numberPrm.Value.ToString() != "")
                        {
                            // Columns 2 and 5 go straight into wtd_num_wopoa and wtd_num.
                            wtd_num_nopoa = double.Parse(data[2]);
                            wtd_num_poa = double.Parse(data[5]);

                            //calculate probabilities
                            PWHT_NOPOA = pop_rate_wopoa / (pop_rate_wopoa - intercept_term_wopoa) * double.Parse(data[3]);
                            // Column 7 is scaled by pop_rate / (pop_rate - intercept_term). For
                            // example, 0.02 / (0.02 - 0.01) * 0.5 = 1.0; columns 3 and the _wopoa
                            // terms feed rate_wopoa the same way.
                            P_Y_P_X_Z = pop_rate / (pop_rate - intercept_term) * double.Parse(data[7]);
                            qValue = data[8];
                            PWHT_POA = double.Parse(data[10]);

                            // The POA weight uses column 8 when it is present and column 10
                            // otherwise. For example, "0.3" gives 0.7, and an empty column 8 with
                            // column 10 at 0.4 gives 0.6.
                            if (qValue == "")
                            {
                                weight_poa = (1 - PWHT_POA) * discharge_weight;
                            }
                            else
                            {
                                weight_poa = (1 - double.Parse(qValue)) * discharge_weight;
                            }

                            weight_nopoa = discharge_weight;

                            ratePrm.Value = P_Y_P_X_Z;
                            weightPrm.Value = weight_poa;
                            rate_wopoaPrm.Value = PWHT_NOPOA;
                            weight_wopoaPrm.Value = weight_nopoa;
                            wtd_numPrm.Value = wtd_num_poa;
                            wtd_num_wopoaPrm.Value = wtd_num_nopoa;

                            try
                            {
                                cmd.CommandTimeout = QUALANIX.global.options.QueryFlagTimeout;
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException err)
                            {
                              throw new Exception(module + "CalcRARates.ReadRA; " + cmd.CommandText, err);
                            }
                        }

                        newLine = reader.ReadLine();
                    }
                    // The reader is closed only after its last line has been read; an exception
                    // thrown inside the loop leaves the file open.
                    reader.Close();
                }
            }

            conn.Close();
        }


    }
}
