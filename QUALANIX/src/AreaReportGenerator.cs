/*
 * Builds an area report by composing SQL from the stratifier definitions for the 'Area' target and
 * running it, one indicator at a time, against tables of population and discharge counts. Run
 * opens the connection, clears old reports and loads the indicator definitions. It then calls
 * BuildAreaReports and, if the report is marked for indicators as columns, summarizes the result
 * into a columnar report. BuildAreaReports turns each stratifier row into matching column
 * expressions and joins for a population side and a discharge side, and prepares county and
 * population work tables. For each area indicator it stratifies the two sides separately, then
 * full-outer-joins them into report_data. StratGeoDigits holds one entry per stratifier, in
 * stratifier query order, and links the stratifier loop to the later row-ordering step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.Collections;

namespace QUALANIX
{
    /// <summary>
    /// Area variant of the report generator; it overrides Run and uses the base-class helpers
    /// Query, SetupHeader, CalcTotalRow, CalcAllRates and NumberRows against one open
    /// SqlConnection.
    /// </summary>
    public class AreaReportGenerator : GReportGenerator
    {
        /// <summary>
        /// Discharge-side SQL expressions, one appended per recognised stratifier; entries are
        /// added here but not read anywhere in this class.
        /// </summary>
        private List<string> dischargeStratList = new List<string>();

        /// <summary>
        /// One entry per stratifier row, added before the row is validated, so index s-1 lines up
        /// with column strat{s}; -1 marks a stratifier that is not ordered as a zero-padded
        /// geographic code.
        /// </summary>
        private List<int> StratGeoDigits = new List<int>();

        // default constructor
        public AreaReportGenerator()
        {

        }

        // Method that is executed by the task thread to run the report preparation
        // It needs to finish in CLOSED condition
        protected override void Run()
        {

            // currentStep moves 0 to 4 through the phases below, so it records how far preparation
            // got.
            currentStep = 0;
            // Next stays disabled until every phase has finished; on a connection failure it is
            // left disabled.
            Buttons.NextBtn.Enabled = false;
            SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            Report rep;
            try
            {
                // A failed open is reported and the thread returns at once, after stopping the
                // spinner, so none of the later phases run.
                conn.Open();
            }
            catch (SqlException err)
            {
                global.Logger.ShowError("Connecting to the database", err);
                SpinStop();
                return;
            }

            ShowReport.Text = "Clearing Previous Report";
            global.Logger.iAmAt("Clearing previous report");
            // Old reports are cleared before new indicator definitions are loaded, so the new
            // report does not mix with earlier data.
            ClearOldReports(conn);

            currentStep = 1;
            ShowReport.Text = "Getting Indicator Defs";
            // The indicators list is stored in a member because BuildAreaReports iterates it and
            // shows its count in the progress text.
            indicators = GetIndicators(conn);

            currentStep = 2;
            ShowReport.Text = "Building Area Report";
            BuildAreaReports(conn);

            currentStep = 3;
            // The report definition is read back after building; a null result skips the columnar
            // step instead of failing.
            rep = GetReports(conn);
            // The columnar summary is run only when the report asks for indicators as columns;
            // otherwise report_data stays one row per indicator and stratum.
            if (rep != null && rep.indicatorsAsColumns == true)
            {
                ShowStatus.Text = "Summarizing Into Columnar Report";
                SummarizeIntoColumnarReport(conn, rep);

            }

            currentStep = 4;
            ShowReport.Text = "Completed";
            ShowStratifiers.Text = "-";
            ShowStatus.Text = "-";
            ShowIndicator.Text = "-";
            ShowIndicatorProgress.Text = "-";

            SpinStop();
            Buttons.NextBtn.Enabled = true;
            // The connection is closed only on this normal path, after all queries have run.
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
            }

            // In batch mode the form closes with DialogResult.Yes, so a caller can continue
            // without user input.
            if (global.BatchMode)
            {
                DialogResult = DialogResult.Yes;
                Close();
            }


        }

        // Build the temporary tables
        // Indexes are needed on temp tables to make sure access to data is as fast as possible.
        private void BuildAreaReports(SqlConnection conn)
        {
            int i;
            // Start time for the elapsed-time line written in the finally block, which runs even
            // on cancel or error.
            DateTime bStartTime = DateTime.Now;

            SqlDataReader reader = null;
            string sqlstr = null;
            string sqlmark = "";

            // A cancel before any work leaves the tables as they are.
            if (CancelPressed) return;
            global.Logger.iAmAt("Beginning of BuildAreaReports");

            try
            {
                // The connection may have been closed by an earlier step, so it is reopened here
                // rather than assumed open.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                cur_indicator = 0;
                ShowIndicatorProgress.Text = "0 / " + indicators.Count;
                global.Logger.Log("Area indicators: " + indicators.Count);
                global.Logger.iAmAt("Getting Stratifiers");

                // Get stratifiers
                sqlstr = "SELECT name, column_name, text_column_name, lookup_table, strat_desc,  geo_id, geo_name, geo_digits " +
                     " FROM stratifiers strat JOIN stratifier_groups sg ON sg.strat_id = strat.id" +
                     " WHERE sg.group_target = 'Area' ORDER BY sg.sort_order";
                // The stratifiers come back ordered by sort_order; the n-th row read becomes
                // report column strat{n}, and all the parallel lists below depend on that order.
                SqlCommand cmd = new SqlCommand(sqlstr, conn);
                reader = cmd.ExecuteReader();

                // Build information to use temp area report tables
                string populationStrats = "";          // population part of query of area report strats (strat1, strat2, ... for temp area report)
                string populationJoins = "";       // lookup tables needed for population part of query
                // join limiting the population to counties within the module's age category range
                string populationAgeFilter = @"JOIN (SELECT stco  From area_county_counts 
                                                Where (min_age_cat >= {0} or min_age_cat <= {0} AND {0} <= max_age_cat) 
                                                  And (min_age_cat <= {1})) as AgeFilter 
                                                On area_population_temp.stco = AgeFilter.stco";
                // Default population aggregates: each age-category row's population and expected
                // count are scaled by the indicator's age fraction, or 1.0 when no fraction row
                // matches.
                string populationTotal = "Round(Sum(1.0 * pop * COALESCE(fract.pop_fraction, 1.0)),0) AS denominator, "
                                         + " Sum(1.0 * pcount * expected_rate * COALESCE(fract.pop_fraction, 1.0)) AS expected_numerator";
                string dischargeStrats = "";           // discharge part of query of area report strats (lookup_race_cat.name, lookup_age_cat.name, ...)
                string dischargeJoins = "";               // lookup tables needed for discharge part of query
                string total = "";
                // Extra geographic id columns (for example a state or metro id) copied into
                // area_report_control along with the county code.
                string county_strat = "";              // geographic id columns added to the area report control table

                ArrayList stratColumnList = new ArrayList();
                bool atLeastOneStrat = false;           // at least one stratifer was found
                string list = null;              // comma delimited list of strats
                int stratCount = 0;             // number of stratifiers found
                bool countyJoin = false;                // is lookup_county in join to population table

                while (reader.Read())
                {
                    atLeastOneStrat = true;
                    stratCount++;
                    string name = reader.IsDBNull(0) ? null : reader.GetString(0);
                    string column_name = reader.IsDBNull(1) ? null : reader.GetString(1);
                    string text_column_name = reader.IsDBNull(2) ? null : reader.GetString(2);
                    string lookup_table = reader.IsDBNull(3) ? null : reader.GetString(3) + stratCount;
                    string lookup_column = reader.IsDBNull(4) ? null : reader.GetString(4);
                    global.Logger.iAmAt("Stratifier Loop.  Strat " + name + ", val_column_name = " + lookup_column);
                    string geoID = reader.IsDBNull(5) ? null : reader.GetString(5);
                    string geoName = reader.IsDBNull(6) ? null : reader.GetString(6);
                    // A null geo_digits becomes -1, which marks the stratifier as not geographic
                    // for ordering and is also checked as invalid in the geographic cases.
                    int geoDigits = reader.IsDBNull(7) ? -1 : (int)reader.GetSqlInt32(7);

                    StratGeoDigits.Add(geoDigits);

                    // Geographic codes are cast to at least five characters wide: a stratifier
                    // with 2 digits gets varchar(5), one with 10 digits gets varchar(10).
                    int geoLength = geoDigits;
                    if (geoDigits < 5)
                        geoLength = 5;


                    total += name + ", ";
                    stratColumnList.Add(name);
                    // Builds the display text shown in ShowStratifiers, e.g. "Year" then "Year,
                    // Sex".
                    list += (list == null ? "" : ", ") + name;
                    // A row with no name or column is logged and adds no SQL, but it is already
                    // counted in stratColumnList and StratGeoDigits above, so column numbering
                    // still follows the row order.
                    if (name == null || column_name == null)
                    {
                        global.Logger.Log("Error in stratifiers table - name = \"" + name + "\" column = \"" + column_name + "\"");
                    }
                    else
                    {
                        string sql, lc;

                        switch (name)
                        {
                            // Quarter multiplies each population row by every quarter id above 0
                            // that is selected for that discharge year. The denominator is then
                            // divided by 4.0, so a yearly population of 1000 is reported as 250
                            // per quarter.
                            case "Quarter": // Discharge Quarter
                                dischargeStratList.Add("ky.dqtr");
                                dischargeStrats += ", ky.dqtr";
                                populationJoins += " JOIN lookup_quarter ON lookup_quarter.id > 0 ";
                                populationJoins += " JOIN lookup_year_quarter yq ON yq.year = discharge_year " +
                                            " AND yq.dqtr = lookup_quarter.id AND yq.is_selected_area = 'Y'";
                                populationStrats += ", lookup_quarter.name ";
                                // Replaces the default aggregate; here expected_numerator uses pop
                                // instead of pcount.
                                populationTotal = "Round(Sum(pop * COALESCE(fract.pop_fraction, 1.0)), 0)/4.0 AS denominator, "
                                                  + " Sum(1.0 * pop * expected_rate * COALESCE(fract.pop_fraction, 1.0)) AS expected_numerator ";
                                break;
                            // Five-year groups join lookup_age_cat under its own name; Age
                            // Category uses the alias lookup_age_cat_coarse, so both can appear in
                            // one query without a name clash.
                            case "Five Year Age Group":
                                populationJoins += " JOIN lookup_age_cat ON lookup_age_cat.id = area_population_temp.age_cat ";
                                populationStrats += ", lookup_age_cat." + lookup_column;
                                dischargeStrats += ", lookup_age_cat." + lookup_column;
                                dischargeJoins += " JOIN lookup_age_cat ON lookup_age_cat.id = ky.age_cat ";
                                dischargeStratList.Add("lookup_age_cat." + lookup_column);
                                break;

                            case "Age Category":
                                populationJoins += " JOIN lookup_age_cat AS lookup_age_cat_coarse ON lookup_age_cat_coarse.id = area_population_temp.age_cat ";
                                populationStrats += ", lookup_age_cat_coarse." + lookup_column;
                                dischargeStrats += ", lookup_age_cat_coarse." + lookup_column;
                                dischargeJoins += " JOIN lookup_age_cat AS lookup_age_cat_coarse ON lookup_age_cat_coarse.id = ky.age_cat ";
                                dischargeStratList.Add("lookup_age_cat_coarse." + lookup_column);
                                break;

                            case "Sex":
                                populationJoins += " JOIN lookup_sex_cat ON lookup_sex_cat.id = area_population_temp.sex ";
                                populationStrats += ", lookup_sex_cat." + lookup_column;
                                dischargeStrats += ", lookup_sex_cat." + lookup_column;
                                dischargeJoins += " JOIN lookup_sex_cat ON lookup_sex_cat.id = sex ";
                                dischargeStratList.Add("lookup_sex_cat." + lookup_column);
                                break;

                            case "Race":
                                // On the discharge side the race label is race_text when it is
                                // non-empty, otherwise the lookup name; the population side always
                                // uses the lookup name.
                                lc = "CASE race_text WHEN '' THEN lookup_race_cat.name ELSE " + " race_text END ";
                                populationJoins += " JOIN lookup_race_cat ON lookup_race_cat.id = race ";
                                populationStrats += ", lookup_race_cat.name";
                                dischargeStrats += ", " + lc;
                                dischargeJoins += " JOIN lookup_race_cat ON lookup_race_cat.id = ky.race ";
                                dischargeStratList.Add(lc);
                                break;

                            // Year needs no join: population rows carry discharge_year and
                            // discharge keys carry ky.year.
                            case "Year":
                                populationStrats += ", discharge_year";
                                dischargeStrats += ", ky.year";
                                dischargeStratList.Add("ky.year");
                                break;

                            case "County":
                            case "OMB 1999 Metro Area":
                            case "OMB 2003 Metro Area":
                            case "State":
                                // A geographic stratifier needs an id column, a name column and a
                                // digit count; if any is missing it is logged and skipped without
                                // adding columns.
                                if (geoID == null || geoName == null || geoDigits == -1)
                                {
                                    global.Logger.Log("Invalid stratifier definition - " + name + "(" + geoID + ", " + geoName + ", , " + geoDigits + ")");
                                    break;
                                }
                                // Any geographic stratifier adds the lookup_county join after the
                                // loop.
                                countyJoin = true;
                                // County itself is the stco column of the control table, so only
                                // the larger geographies add their id column to county_strat.
                                if (!(name.Equals("County"))) //County FIPS is in the area report control table
                                    county_strat += ", " + geoID;
                                // With names shown, the label is the county table's name column,
                                // falling back to the raw county code. Its digit entry is set to
                                // -1 so the later ordering does not zero-pad a text name.
                                if (global.options.ShowGeoNames == true)
                                {
                                    populationStrats += ", ISNULL(CAST(lookup_county." + geoName + " As varchar(100)), area_population_temp.stco) ";
                                    dischargeStrats += ", ISNULL(CAST(lookup_county." + geoName + " As varchar(100)), pstco) ";
                                    dischargeStratList.Add("ISNULL(CAST(lookup_county." + geoName + " As varchar(100)), pstco)");
                                    StratGeoDigits[StratGeoDigits.Count - 1] = -1;
                                }

                                else
                                {
                                    // Without names, the geographic id is cast to text of
                                    // geoLength characters, with the county code as fallback when
                                    // the lookup has no match.
                                    string popCol = "CAST(ISNULL(lookup_county." + geoID + ", area_population_temp.stco) AS varchar(" + geoLength + "))";
                                    string dischCol = "CAST(ISNULL(lookup_county." + geoID + ", pstco) AS varchar(" + geoLength + "))";

                                    populationStrats += ", " + popCol;
                                    dischargeStrats += ", " + dischCol;
                                    dischargeStratList.Add(dischCol);

                                }
                                
                                break;

                            case "Modified FIPS County Id":
                                countyJoin = true;
                                // The lookup column is taken as given and cast to text of
                                // geoLength width; the same expression is used on both sides
                                // because it only references lookup_county.
                                string val = "CAST(lookup_county." + lookup_column + " AS varchar(" + geoLength + "))";

                                populationStrats += ", " + val;
                                dischargeStrats += ", " + val;
                                dischargeStratList.Add(val);
                                break;

                            // User-defined groupings are read straight from a lookup_county
                            // column, with no cast.
                            case "User Defined":
                                countyJoin = true;         // same process as Modified FIPS
                                populationStrats += ", lookup_county." + lookup_column;
                                dischargeStrats += ", lookup_county." + lookup_column;
                                dischargeStratList.Add("lookup_county." + lookup_column);
                                break;

                            default:
                                global.Logger.Log("\n\nUnknown stratifier: " + name + "\n\n");
                                break;
                        }
                    }
                }
                reader.Close();

                // LEFT OUTER joins keep population and discharge rows whose county code has no
                // lookup entry; the geographic expressions then fall back to the raw county code.
                if (countyJoin)
                {
                    populationJoins += " LEFT OUTER JOIN lookup_county ON lookup_county.fips_stco = area_population_temp.stco ";
                    dischargeJoins += " LEFT OUTER JOIN lookup_county ON lookup_county.fips_stco = pstco ";
                }
                    

                // Every discharge query is limited to the year-quarters marked as selected for
                // area reports, whether or not Quarter is a stratifier.
                dischargeJoins += " JOIN lookup_year_quarter yq ON yq.year = ky.year AND yq.dqtr = ky.dqtr AND yq.is_selected_area = 'Y'";

                ShowStratifiers.Text = list;


                // Each fragment was appended with a leading comma, so the characters in commaspace
                // are trimmed from the front to make the first fragment start a valid select list.
                populationStrats = populationStrats.TrimStart(commaspace);
                dischargeStrats = dischargeStrats.TrimStart(commaspace);

                string stratColumns = "";
                // For three stratifiers this gives "strat1, strat2, strat3". With none it yields
                // "strat0", which is never used because every use is guarded by atLeastOneStrat.
                for (int j = 1; j < stratColumnList.Count; j++)
                {
                    stratColumns += "strat" + j + ", ";
                }
                stratColumns += "strat" + stratColumnList.Count;

                // The assembled query parts are logged only when the debug option is on.
                if(debug.showAreaReportQueries == true)
                {
                    global.Logger.Log("Area Query Parts:\n\t populationStrats = " + populationStrats + 
                            "\n\t populationJoins = " + populationJoins + "\n\t populationTotal = " + populationTotal +
                            "\n\t dischargeStrats = " + dischargeStrats +
                            "\n\t stratColumns = " + stratColumns + "\n\t dischargeJoins = " + dischargeJoins + "\n\n");

                }



                // minimum and maximum age to use for area report
                sqlstr = "SELECT TOP 1 module, indicator_number, agecat.id AS min_age_cat, age_min " +
                    " FROM indicators ind " +
                        " JOIN lookup_age_cat agecat ON ind.age_min BETWEEN agecat.rangemin AND agecat.rangemax " +
                    " WHERE is_selected = 'Y' AND target = 'Area' " +
                    " ORDER BY ind.age_min";
                cmd = new SqlCommand(sqlstr, conn);
                reader = cmd.ExecuteReader();
                // The result of Read is not checked. With no selected area indicators, the column
                // access below throws, and the general catch block logs the error.
                reader.Read();
                // The value is unboxed as byte, so this expects a tinyint column; any other type
                // throws InvalidCastException.
                int MIN_AGE_CAT = (byte)reader["min_age_cat"];
                global.Logger.Log("Min age " + reader["age_min"].ToString() + ", category " + MIN_AGE_CAT + " for selected indicators (" +
                        reader[0].ToString() + reader[1].ToString() + ")");
                reader.Close();

                // Mirror of the minimum query: the highest age_max among selected area indicators,
                // mapped to its age category.
                sqlstr = "SELECT TOP 1 module, indicator_number, agecat.id AS max_age_cat, age_max " +
                    " FROM indicators ind " +
                        " JOIN lookup_age_cat agecat ON ind.age_max BETWEEN agecat.rangemin AND agecat.rangemax " +
                    " WHERE is_selected = 'Y' " +
                    " And ind.target = 'Area' " +
                    " ORDER BY ind.age_max DESC";
                cmd = new SqlCommand(sqlstr, conn);
                reader = cmd.ExecuteReader();
                reader.Read();
                int MAX_AGE_CAT = (byte)reader["max_age_cat"];
                global.Logger.Log("Max age " + reader["age_max"].ToString() + ", category " + MAX_AGE_CAT + " for selected indicators (" +
                        reader[0].ToString() + reader[1].ToString() + ")");
                reader.Close();


                // Counties to report
                global.Logger.iAmAt("Report Control");
                // The control table is emptied before the set of counties to report is rebuilt.
                Query(conn, "Clear area report control", "DELETE area_report_control");


                ShowStatus.Text = "Gathering list of counties";
                global.Logger.iAmAt("Gathering list of counties");

                // Rebuilds area_county_counts with one row per county in sum_area_keys, with its
                // age-category span and discharge total. A result of 0 or less is treated as no
                // counties, and the method returns before any report rows are written.
                if ( Query(conn, "Get initial list of counties",
                                " DELETE area_county_counts" +
                                " INSERT INTO area_county_counts (stco, min_age_cat, max_age_cat, num_discharges)" +
                                " SELECT pstco, MIN(age_cat), MAX(age_cat), sum(num_rows)" +
                                " FROM sum_area_keys ky " +
                                " GROUP BY pstco ", 
                                global.options.QueryLongTimeout) <= 0)
                {
                        global.Logger.ShowError("\nNo counties could be queried to process the area report.\n");
                        return;
                }

                global.Logger.iAmAt("Checking for unknown counties or ones that have no discharges");
                // Counties whose code is not in lookup_county are flagged; the returned count
                // decides whether the exclusion list is printed.
                int unknownCounties = Query(conn, "Checking for unknown counties", 
                                    "UPDATE area_county_counts SET unused_reason = 'Unknown county code' " +
                                    "WHERE NOT EXISTS(SELECT * FROM lookup_county lc WHERE lc.fips_stco = area_county_counts.stco)");
                // Counties whose discharges all fall outside MIN_AGE_CAT..MAX_AGE_CAT are flagged.
                // With categories 4..10, a county whose discharges span 1..3 is excluded.
                int unusedCounties = Query(conn, "Counties that have no discharges between age cat " + MIN_AGE_CAT + " and " + MAX_AGE_CAT,
                                    "UPDATE area_county_counts SET unused_reason = 'Age out of range' " +
                                    " WHERE min_age_cat > " + MAX_AGE_CAT + " OR max_age_cat < " + MIN_AGE_CAT);

                global.Logger.iAmAt("Printing the ounknown counties");
                if (unknownCounties > 0 || unusedCounties > 0)
                {
                    // The excluded counties are listed in the log only when there are fewer than
                    // 100 of them.
                    if ((unknownCounties + unusedCounties) < 100)
                    {
                        sqlstr = "SELECT cc.stco, cc.num_discharges, cc.min_age_cat " +
                            ", cc.max_age_cat, cc.unused_reason, lc.county_desc " +
                        " FROM area_county_counts cc LEFT OUTER JOIN lookup_county lc ON lc.fips_stco = cc.stco" +
                        " WHERE unused_reason IS NOT NULL ORDER BY unused_reason DESC, lc.county_desc ";
                        cmd = new SqlCommand(sqlstr, conn);
                        reader = cmd.ExecuteReader();
                        global.Logger.LogHeading("Counties that will be excluded from Area reports");
                        global.Logger.Log("\tCode\tCount\tAge\tCounty Name\tReason");
                        while (reader.Read())
                        {
                            // The age column shows one category when min and max are equal,
                            // otherwise a range such as "3-7".
                            string age = reader[2].ToString();
                            if (!age.Equals(reader[3].ToString()))
                                age += "-" + reader[3];

                            global.Logger.Log("\t" + reader[0] + "\t" + reader[1] + "\t" + age + "\t" + reader[4] + "\t" + reader[5]);
                        }
                        reader.Close();
                    }
                }
                global.Logger.iAmAt("Area report control");
                // Only counties with no unused_reason go into the control table, together with the
                // geographic id columns built in county_strat.
                Query(conn, "Setup county control table",
                        "INSERT INTO area_report_control (stco" + county_strat +
                        ") SELECT DISTINCT lc.fips_stco " + county_strat +
                        " FROM area_county_counts cc JOIN lookup_county lc ON cc.stco = lc.fips_stco " +
                        " WHERE cc.unused_reason IS NULL "
                        );

                // When total population is used and a geographic stratifier is present, counties
                // in the same state or metro area as a listed county are added. Their population
                // then counts even if they had no usable discharges.
                if (global.options.UseTotalPopulation && countyJoin )
                        Query(conn, "Get additional counties for the metro areas",
                            " INSERT INTO area_report_control (stco) " +
                            " SELECT DISTINCT lc.fips_stco " +
                            " FROM lookup_county lc " +
                            "  JOIN area_report_control cc " +
                            " ON (cc.fips_state = lc.fips_state) OR (cc.ma_1999 = lc.ma_1999) OR (cc.ma_2003 = lc.ma_2003) " +
                            " WHERE NOT EXISTS(SELECT * FROM area_report_control xx WHERE xx.stco = lc.fips_stco) "
                            );

                // Set up temporary and workspace tables.
                // Create indexes on temp tables to make sure access to data is as fast as possible.

                // area_population_temp

                // Some year quarters don't have a community health census year
                global.Logger.iAmAt("After getting the counties, about to get the population");

                // Each selected discharge year is paired with the census population year and
                // multiplier it draws population from; year-quarters without a census year are
                // left out.
                sqlstr = "SELECT distinct " +
                    "year, census_pop_year, population_multiplier " +
                    " FROM lookup_year_quarter WHERE is_selected_area = 'Y' AND census_pop_year IS NOT NULL ";
                cmd = new SqlCommand(sqlstr, conn);
                reader = cmd.ExecuteReader();
                ArrayList discY = new ArrayList();
                ArrayList popY = new ArrayList();
                ArrayList factor = new ArrayList();

                while (reader.Read())
                {
                    discY.Add(reader["year"]);
                    popY.Add(reader["census_pop_year"]);
                    factor.Add(reader["population_multiplier"]);

                }
                reader.Close();
                // The primary key's name is looked up first because the DROP CONSTRAINT statement
                // needs it by name.
                object populationPKName = new SqlCommand("SELECT name FROM sysobjects WHERE xtype = 'PK'" +
                                " AND parent_obj = OBJECT_ID('area_population_temp')", conn).ExecuteScalar();

                // The primary key and the three foreign keys are dropped before the yearly inserts
                // and recreated after them under fixed names.
                Query(conn, "Drop constraints on area_population_temp",
                    "IF EXISTS(SELECT * FROM sysobjects WHERE xtype = 'PK'" +
                    " AND parent_obj = OBJECT_ID('area_population_temp')) " +
                    "ALTER TABLE area_population_temp DROP CONSTRAINT [" + populationPKName + "] WITH (ONLINE = OFF);" +

                    "IF EXISTS(SELECT * FROM sysobjects WHERE name = 'qk_apt_age_cat') " +
                    "ALTER TABLE area_population_temp DROP CONSTRAINT qk_apt_age_cat;" +
                    "IF EXISTS(SELECT * FROM sysobjects WHERE name = 'qk_apt_race') " +
                    "ALTER TABLE area_population_temp DROP CONSTRAINT qk_apt_race;" +
                    "IF EXISTS(SELECT * FROM sysobjects WHERE name = 'qk_apt_sex') " +
                    "ALTER TABLE area_population_temp DROP CONSTRAINT qk_apt_sex;"

                    );
                for (i = 0; i < discY.Count; i++)
                {
                    // A null discharge year is written into the INSERT as the SQL literal null.
                    string year = discY[i] == System.DBNull.Value ? "null" : discY[i].ToString();
                    string popYear = popY[i].ToString();
                    // The multiplier is unboxed as double, so the column must be a SQL float; it
                    // is then narrowed to float.
                    float mult = (float)(double)factor[i];

                    string popYear2 = "pop_" + popYear;
                    // A multiplier other than 1 scales the population column in SQL, e.g. year
                    // 2010 with 1.05 selects "pop_2010 * 1.05"; with 1.0 the column is used as is.
                    if (mult != 1.0)
                        popYear2 += " * " + mult;

                    // Population is copied only for counties in area_report_control, one pass per
                    // discharge year.
                    Query(conn, "Adding " + discY[i].ToString() + " data to population temp table",
                        " INSERT INTO area_population_temp " +
                        " (discharge_year, pop_year, pop, stco, age_cat, sex, race) " +
                        " SELECT " + year + ", " + popYear + ", " + popYear2 + ", pop.fips_stco, pop.age_cat, pop.sex_cat, pop.race_cat " +
                        " FROM area_population pop " +
                        " JOIN area_report_control ctl ON pop.fips_stco = ctl.stco", global.options.QueryLongTimeout);
                }
                // The clustered key covers age, sex, county, race and both years, matching the
                // join columns used by the update and stratification queries below.
                Query(conn, "Create constraints and indexes on area_population_temp",
                   "ALTER TABLE [dbo].[area_population_temp] ADD CONSTRAINT [PK_area_population_temp] PRIMARY KEY CLUSTERED " +
                   "( [age_cat] ASC, [sex] ASC, [stco] ASC, [race] ASC, [discharge_year] ASC, [pop_year] ASC) " +
                   "WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];" +

                   "ALTER TABLE area_population_temp ADD CONSTRAINT qk_apt_age_cat FOREIGN KEY (age_cat) " +
                   "REFERENCES lookup_age_cat (id) ON DELETE CASCADE;" +
                   "ALTER TABLE area_population_temp ADD CONSTRAINT qk_apt_sex FOREIGN KEY(sex) REFERENCES lookup_sex_cat(id) ON DELETE CASCADE;" +
                   "ALTER TABLE area_population_temp ADD CONSTRAINT qk_apt_race FOREIGN KEY(race) REFERENCES lookup_race_cat(id) ON DELETE CASCADE;"
                   );

                // Where a population cell has fewer people than the numerator recorded for its
                // county, age, sex and race, pcount is raised to that numerator; otherwise pcount
                // is left unchanged.
                Query(conn, "Update rate population",
                         @"UPDATE area_population_temp SET pcount = anum.numerator 
                             FROM area_population_temp 
                             JOIN (SELECT DISTINCT area_key_id, pstco, age_cat, sex, race FROM discharge_main) dm 
                             ON area_population_temp.stco = dm.pstco AND area_population_temp.age_cat = dm.age_cat 
                             AND area_population_temp.sex = dm.sex AND area_population_temp.race = dm.race 
                             JOIN sum_area_numerator anum ON anum.stratifier_key_id = dm.area_key_id 
                             WHERE ISNULL(anum.numerator, 0) > ISNULL(area_population_temp.pop, 0) 
                             AND anum.numerator IS NOT NULL");
                             
                            

                            

                // Set up stratifiers in area report
                int reportID = SetupHeader(conn, "Area", stratColumnList);

                int indicatorCount = 0;
                // Maps each module to its [min, max] age-category ids for the population age
                // filter.
                Dictionary<string, List<int>> moduleAgeGroup = ModuleAgeCatRange(conn);

                foreach( Indicator ind_to_process in indicators )
                {
                    global.Logger.iAmAt("Start of Area report loop, indicator = " + ind_to_process.ToString());
                    // A module with no entry gets [0, 0], so the age filter is formatted with 0
                    // for both bounds.
                    List<int> age_range = moduleAgeGroup.ContainsKey(ind_to_process.module) ? moduleAgeGroup[ind_to_process.module] : new List<int>(new int[2]);


                    // Only indicators flagged for area reporting are processed; indicatorCount
                    // counts those alone, while the progress text divides by the full list size.
                    if (ind_to_process.area)
                    {
                        indicatorCount++;

                        // A cancel between indicators returns at once. Indicators already inserted
                        // stay in report_data, and the totals, rates and row numbers below are not
                        // computed.
                        if (CancelPressed)
                            return;
                        Spin();

                        global.Logger.LogHeading(ind_to_process.module + ind_to_process.indicatorNumber);
                        sqlmark = ind_to_process.colname + ":\t";
                    

                        ShowIndicatorProgress.Text = indicatorCount + " / " + indicators.Count;
                        ShowIndicator.Text = ind_to_process.module + " " + ind_to_process.indicatorNumber;

                        // Clear temporary tables
                        Query(conn, "Truncate stratified pop", 
                                        "TRUNCATE TABLE area_stratified_populations ");
                        // Each indicator starts from cleared expected values, so no expected
                        // values carry over from the previous indicator.
                        global.Logger.iAmAt("Before Risk Adjustment");
                        // Risk adjust population
                        if (ind_to_process.riskAdjustPop && (global.options.CalculateExpectedRates || global.options.CalculateRiskAdjustedRates))
                        {
                            ShowStatus.Text = "Risk Adjustment";

                            Query(conn, "Risk adjust clear fields (expected_rate, expected_dse, pcount)",
                                    "UPDATE area_population_temp SET expected_rate = null, expected_dse = null, pcount = null ");
                            // Outside IQI, the poverty-category model also matches on the county's
                            // pov_cat, with a missing county or category treated as 0. Population
                            // cells with no matching coefficient row keep null expected values.
                            if (global.options.UsePovcatRiskAdjustment && !(ind_to_process.module.Equals("IQI")))
                                Query(conn, "Risk adjust", @"UPDATE area_population_temp 
                                    SET expected_rate = EXP(bb.total_coef) / (EXP(bb.total_coef) + 1), 
                                    expected_dse = (EXP(bb.total_coef) / (EXP(bb.total_coef) + 1)) * (1 - (EXP(bb.total_coef) / (EXP(bb.total_coef) + 1))) * pop, 
                                    pcount = pop 
                                    FROM area_population_temp 
                                    LEFT OUTER JOIN lookup_county lc ON lc.fips_stco = area_population_temp.stco 
                                    JOIN ra_area_povcat bb ON area_population_temp.sex = bb.sex_cat 
                                    AND area_population_temp.age_cat = bb.age_cat 
	                                AND ISNULL(lc.pov_cat, 0) = bb.pov_cat 
	                                AND bb.indicator_id = " + ind_to_process.id);

                            else
                                Query(conn, "Risk adjust", @"UPDATE area_population_temp 
                                    SET expected_rate = EXP(ra_base.total_coef) / (EXP(ra_base.total_coef) + 1) , 
                                    expected_dse = (EXP(ra_base.total_coef) / (EXP(ra_base.total_coef) + 1)) * (1 - (EXP(ra_base.total_coef) / (EXP(ra_base.total_coef) + 1))) * pop, 
                                    pcount = pop 
                                    FROM area_population_temp 
                                    JOIN ra_base ON area_population_temp.sex = ra_base.sex_cat 
	                                AND area_population_temp.age_cat = ra_base.age_cat 
                                    AND ra_base.indicator_id = " + ind_to_process.id);
                        }
                        else
                        {
                            // Without risk adjustment the expected values stay null and pcount is
                            // reset to the raw population.
                            Query(conn, "Clear previous expected rate",
                                "UPDATE area_population_temp SET expected_rate = null, expected_dse = null, pcount = pop ");
                        }
                        global.Logger.iAmAt("After Risk Adjustment");

                        // Apply stratifiers to population
                        global.Logger.iAmAt("Before Population Stratification");

                        // When the denominator comes from the population rather than the
                        // discharges, the population side is built here. With a summarized
                        // denominator it is skipped and area_stratified_populations stays empty
                        // after the truncate.
                        if( ! ind_to_process.summarizeDenominator )
                        {
                            // Same rule as the earlier pcount raise, but the numerators are summed
                            // for this indicator only, and only cells whose pcount is not null are
                            // raised.
                            Query(conn, "Update rate population", string.Format(@"UPDATE area_population_temp SET pcount = dm.numerator 
                                            FROM area_population_temp
                                            JOIN 
                                            (
	                                            SELECT pstco, age_cat, sex, race, SUM(numerator) numerator FROM sum_area_numerator 
	                                            JOIN (SELECT DISTINCT area_key_id, pstco, age_cat, sex, race FROM discharge_main) dis
	                                            ON stratifier_key_id=dis.area_key_id 
	                                            WHERE indicator_id={0}
	                                            GROUP BY pstco, age_cat, sex, race 
                                            ) dm 
                                            ON area_population_temp.stco = dm.pstco AND area_population_temp.age_cat = dm.age_cat 
                                            AND area_population_temp.sex = dm.sex AND area_population_temp.race = dm.race 
                                             WHERE ISNULL(dm.numerator, 0) > ISNULL(area_population_temp.pop, 0) 
                                            AND pcount IS NOT NULL", ind_to_process.id) );

                            // Population rows are kept when their age category overlaps the
                            // indicator's age range, and only females when it is female-only (sex
                            // 2). They are grouped by the population strata, or form one total row
                            // when there are no stratifiers.
                            Query(conn, "Stratify population", " INSERT INTO area_stratified_populations " +
                                " ( report_id, " + (atLeastOneStrat ? stratColumns + ", " : "") +
                                " population," +
                                " expected_numerator, expected_dse, pcount) " +
                                " SELECT " + reportID + ", " +
                                (atLeastOneStrat ? populationStrats + ", " : "") +
                                populationTotal + ", " +
                                "SUM(expected_dse * COALESCE(fract.pop_fraction, 1))," +
                                " ROUND(SUM(1.0 * pcount * COALESCE(fract.pop_fraction, 1.0)),0) AS PCOUNT" +
                                " FROM area_population_temp " +
                                  " JOIN lookup_age_cat age " +
                                  " ON age.id = area_population_temp.age_cat " +
                                  " JOIN indicators ind " +
                                  " ON (age.rangemin BETWEEN ind.age_min AND ind.age_max " +
                                  " OR age.rangemax BETWEEN ind.age_min AND ind.age_max) " +
                                  " AND ind.id = " + ind_to_process.id +
                                  " AND (ind.female_only = 'N' OR area_population_temp.sex = 2)" +
                                  " LEFT OUTER JOIN ind_agecat_fraction fract " +
                                  " ON  fract.age_cat = age.id " +
                                  " AND ind.module = fract.module " +
                                  " AND ind.indicator_number = fract.indicator_number " +
                                populationJoins +
                                 String.Format(populationAgeFilter,
                                         age_range[0].ToString(),
                                         age_range[1].ToString()) +
                                (atLeastOneStrat ? " GROUP BY " + populationStrats : "")

                                );
                        }

                        global.Logger.iAmAt("After Population Stratification, before Discharge Stratification");


                        // Stratify discharges
                        ShowStatus.Text = "Clearing Discharge Temp";
                        // The discharge work table is cleared for each indicator before its rows
                        // are inserted.
                        Query(conn, "Clear discharge temp",  "DELETE area_stratified_discharges ");

                        // Discharges are summed from the indicator's own summary table by the same
                        // strata as the population side. A denominator is included when it is
                        // summarized from discharges, expected values when discharges are risk
                        // adjusted, and zero rows are dropped.
                        Query(conn, "Stratify discharges",
                            " INSERT INTO area_stratified_discharges (report_id, " +
                            (atLeastOneStrat ? stratColumns + ", " : "") +
                            " observed_numerator " +
                            (ind_to_process.summarizeDenominator ? ", observed_denominator " : "") +
                            (ind_to_process.riskAdjustDischarge ? ", expected_numerator " : "") +
                            (ind_to_process.riskAdjustDischarge ? ", expected_dse " : "") +
                            ") SELECT " +
                            reportID + ", " +
                            (atLeastOneStrat ? dischargeStrats + ", " : "") +
                            " Round(SUM(numerator), 0) " +
                            (ind_to_process.summarizeDenominator ? ", Round(SUM(denominator), 0)" : "") +
                            (ind_to_process.riskAdjustDischarge ? ", SUM(expected_numerator)" : "") +
                            (ind_to_process.riskAdjustDischarge ? ", SUM(expected_dse)" : "") +
                            " FROM  sum_area_keys ky " +
                            " JOIN " + ind_to_process.summaryTable + " sm ON ky.id = sm.stratifier_key_id " +
                            dischargeJoins +
                            " WHERE  sm.indicator_id = " + ind_to_process.id + " AND " +
                            (ind_to_process.summarizeDenominator ? "denominator" : "numerator") + " > 0 " +
                            (atLeastOneStrat ? " GROUP BY " + dischargeStrats : "") +
                            (atLeastOneStrat ? " ORDER BY " + dischargeStrats : "")
                            );

                        global.Logger.iAmAt("Population and Discharge have been stratified, " +
                            "getting ready to join the tables");

                        // Join discharge and population areas
                        string overColumn = "";
                        string strat_Name = "";
                        string strat_name_order = "";

                        // For each stratum column, three SQL pieces are built: the join test, the
                        // value to insert, and the sort key.
                        for (int s = 1; s <= stratColumnList.Count; s++)
                        {
                            int stratDigits = StratGeoDigits[s - 1];
                            bool isGeography = stratDigits > 0;                        
                            string strat_N = "strat" + s;

                            if (s > 1)
                            {
                                overColumn += " AND ";
                                strat_Name += ", ";
                                strat_name_order += ", ";
                            }

                            // Nulls on both sides are mapped to one marker so that a null stratum
                            // from discharges matches a null stratum from population in the join.
                            overColumn += "(COALESCE(area_stratified_discharges." + strat_N + ", '__NULL__') = COALESCE(area_stratified_populations." + strat_N + ", '__NULL__')) ";

                            // The full outer join leaves one side null for unmatched rows, so the
                            // label is taken from whichever side has it.
                            strat_Name += "COALESCE(area_stratified_discharges." + strat_N + ", area_stratified_populations." + strat_N + ")";

                            if (isGeography)
                            {
                                // Geographic codes are left-padded to five digits for sorting
                                // only, so "123" sorts as "00123" before "1000" rather than after
                                // it; the inserted value is not padded.
                                stratDigits = 5;
                                string stratExpr = "COALESCE(area_stratified_discharges." + strat_N + ", area_stratified_populations." + strat_N + ")";
                                string paddedStratExpr = "ISNULL(replicate('0', " + stratDigits + " - len(" + stratExpr + ")) + " + stratExpr + ", " + stratExpr + ")";

                                strat_name_order += paddedStratExpr;

                            }

                            else
                            {
                                strat_name_order += "COALESCE(area_stratified_discharges." + strat_N + ", area_stratified_populations." + strat_N + ")";
                            }



                        }

                        string observedDenominator, expectedNumerator, expectedDSE;
                        // With a summarized denominator, the denominator and expected values come
                        // from the discharge side; otherwise they come from the stratified
                        // population.
                        if (ind_to_process.summarizeDenominator)
                        {
                            observedDenominator = "area_stratified_discharges.observed_denominator";
                            expectedNumerator = "area_stratified_discharges.expected_numerator ";
                            expectedDSE = "area_stratified_discharges.expected_dse ";
                        }
                        else
                        {
                            observedDenominator = "area_stratified_populations.pcount";
                            expectedNumerator = "area_stratified_populations.expected_numerator ";
                            expectedDSE = "area_stratified_populations.expected_dse ";
                        }


                        // The full outer join keeps strata found on only one side, and COALESCE
                        // writes 0 for the missing measures; the join is on 1 = 1 when there are
                        // no stratifiers.
                        sqlstr = "INSERT INTO report_data " +
                            " (report_id, module, indicator_number, is_total_row, " +
                            (atLeastOneStrat ? stratColumns + ", " : "") +
                            " observed_numerator, observed_denominator, expected_numerator, expected_dse, pcount) " +
                            " SELECT " + reportID + ", " + ind_to_process.quotedModule + ", " + ind_to_process.indicatorNumber + ", 'N', " +
                            (atLeastOneStrat ? strat_Name + ", " : "") +
                            " COALESCE(observed_numerator,0), " +
                            " COALESCE(" + observedDenominator + ", 0), " +
                            " COALESCE(" + expectedNumerator + ", 0), " +
                            " COALESCE(" + expectedDSE + ", 0), " +
                            " COALESCE(area_stratified_populations.pcount , 0) " +
                            " FROM area_stratified_populations " +
                            " FULL OUTER JOIN area_stratified_discharges " +
                            " ON  " + (atLeastOneStrat ? overColumn : "1 = 1");
                        if (atLeastOneStrat)
                        {
                            // Ordinals 1, 2 and 3 are report id, module and indicator number; the
                            // strata sort keys follow.
                            string orderby = "ORDER BY 1, 2, 3 ";

                             orderby += ", " + strat_name_order;
                            sqlstr += orderby;
                        }

                        ShowStatus.Text = "Joining Population and Discharge";

                        Query(conn, "Join population and discharge", sqlstr);

                        Spin();

                        // determine totals
                        if (global.options.CalculateTotals && atLeastOneStrat)
                        {
                            CalcTotalRow(conn, reportID, ind_to_process);
                        }

                        global.Logger.Log(sqlmark);
                        sqlmark = "";

                        // cur_indicator is advanced only after the indicator's rows are fully
                        // written.
                        cur_indicator = indicatorCount;
                    }
                }

                // After all indicators, rows with no population count take their observed
                // denominator as pcount.
                sqlstr = "Update report_data set pcount = observed_denominator " +
                        " Where pcount = 0 and observed_denominator > 0 ";

                Query(conn, "Set pcount from denominator", sqlstr);

                // Rates and row numbers are computed once over the whole report, after every
                // indicator's rows exist.
                CalcAllRates(conn, reportID);
                NumberRows(conn, reportID);

            }
            catch (SqlException err)
            {
                // A SQL error logs the last text held in sqlstr and the current indicator marker,
                // then shows the error; the method does not rethrow.
                global.Logger.ShowQuery("Area Report", sqlstr);
                global.Logger.Log(sqlmark);
                global.Logger.ShowError(err);
            }
            catch (Exception err)
            {
                global.Logger.Log(sqlmark);
                global.Logger.ShowError(err);
            }
            finally
            {
                // Any reader still open after an error or early return is closed so the connection
                // can run later commands.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                ShowIndicator.Text = "-";
                ShowStatus.Text = "-";
                TimeSpan ts = DateTime.Now - bStartTime;
                double time = Math.Round(ts.TotalSeconds, 1);
                string ttime = string.Format("{0:0.0}", time);
                global.Logger.Log("Report generation time: " + ttime);
            }
        }


        /// <summary>
        /// Builds a map from each of four module codes to its [min, max] age-category ids. The ids
        /// come from the youngest and oldest ages of that module's visible indicators with an Area
        /// denominator, looked up in lookup_age.
        /// </summary>
        private Dictionary<string, List<int>> ModuleAgeCatRange(SqlConnection conn)
        {
            List<string> module_id_list = new List<string>() { "IQI", "PSI", "PQI", "PDI" };
            Dictionary<string, List<int>> modulenameAgeGroup = new Dictionary<string, List<int>>();
            // The same query is filled in once per module with string.Format and joined with UNION
            // into a single round trip.
            string sql = @"Select '{0}' as modulename, a.age_cat_id as mage_min, b.age_cat_id as mage_max From
                            (SELECT min(age_min) as moduleagemin, max(age_max) as moduleagemax
                             FROM [indicators] WHERE module = '{0}' and is_visible = 'Y' and denominator_target = 'Area') i 
                             Join [lookup_age] a On a.age = i.moduleagemin
                             Join [lookup_age] b On b.age = i.moduleagemax";


            string q = "";
            // For the first module the query starts the text; each later module is appended after
            // UNION.
            for (int count = 0; count < module_id_list.Count; count++ )
            {
                if (count == 0)

                    q = string.Format(sql, module_id_list[count]);

                else
                    q += " Union " + string.Format(sql, module_id_list[count]);
            }

            SqlDataReader rey;
            SqlCommand cmdy = new SqlCommand(q, conn);
            rey = cmdy.ExecuteReader();
            while(rey.Read())
            {
                
                List<int> age_range = new List<int>();
                string module=null;
                int ageMin = 0;
                int ageMax = 0;

                // A module with no qualifying indicators yields null min and max ages, which match
                // no lookup_age row, so it returns no row and the caller falls back to [0, 0].
                module = rey.IsDBNull(0) == true ? null : rey["modulename"].ToString();
                // Age category ids are unboxed as byte, so lookup_age.age_cat_id is expected to be
                // tinyint; a null id becomes 0.
                ageMin = rey.IsDBNull(1) == true ? 0 : (byte)rey["mage_min"];
                ageMax = rey.IsDBNull(2) == true ? 0 : (byte)rey["mage_max"];


                age_range.Add(ageMin);
                age_range.Add(ageMax);

                // Dictionary.Add throws on a repeated key, so each module code may appear in only
                // one returned row.
                if (module!=null)
                    modulenameAgeGroup.Add(module, age_range);

            }

            rey.Close();
            return modulenameAgeGroup;
        }

    }
}
