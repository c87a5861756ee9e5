/*
 * Builds the Quick Report for the loaded data and keeps the same values in a QuickReportVariables
 * object, which GetQuickReportVars returns for the web interface. ShowReport opens one SQL
 * connection and reads the has_poa flag from ra_parameters. It then runs a provider-level query
 * and an area-level query, writing each row to ReportBox through the inherited Section, Bold and
 * Data helpers while adding the matching section objects. Both queries add the module filter from
 * GetModuleFilterWhereStatement, so the checkIQI, checkPSI, checkPDI and checkPQI flags must be
 * set before ShowReport runs. Errors are logged rather than rethrown, and the connection is closed
 * on every path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using QUALANIX.Models;

namespace QUALANIX
{
    /// <summary>
    /// Quick Report Class for loaded data. 
    /// </summary>
    public class QuickReport : QUALANIX.GDataQualityReport
    {
        /// <summary>
        /// ShowReport fills this object, and sets it to null when no file is loaded, so
        /// GetQuickReportVars can return null.
        /// </summary>
        private QuickReportVariables quickReportVar = new QuickReportVariables();
        
        /// <summary>
        /// default constructor, set up standard variables
        /// </summary>
        public QuickReport()
        {
            // The report box then takes the work area's background colour, and only the Cancel
            // button, relabelled Close, stays visible.
            InitializeComponent();
            ReportBox.BackColor = WorkArea.BackColor;
            helpPage = Help.Quick_Report;
            Buttons.NextBtn.Visible = false;
            Buttons.BackBtn.Visible = false;
            Buttons.HelpBtn.Visible = false;
            Buttons.CancelBtn.Text = "Close";
            DefaultFilename = "quickreport";
        }

        /// <summary>
        /// This constructor toggles off the form UI generation to be used  by the web interface
        /// </summary>
        public QuickReport(bool isWeb) : base(true)
        {
            // Same setup as the parameterless constructor; only the base constructor call differs.
            InitializeComponent();
            ReportBox.BackColor = WorkArea.BackColor;
            helpPage = Help.Quick_Report;
            Buttons.NextBtn.Visible = false;
            Buttons.BackBtn.Visible = false;
            Buttons.HelpBtn.Visible = false;
            Buttons.CancelBtn.Text = "Close";
            DefaultFilename = "quickreport";
            
        }

        /// <summary>
        /// Function to create report output.
        /// </summary>
        protected override void ShowReport()
        {
            // These are declared outside the try block so the finally block can close the
            // connection and the catch handlers can log the query that was running.
            SqlDataReader rdr = null;
            SqlConnection conn = null;
            string sqlQuery = null;

            try {
                // open a connection with the database //
                conn = new SqlConnection(QUALANIX.global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // tab stops for output window //
                ReportBox.SelectionTabs = new int[]{5, 300};                                                                                          

                // page header //
                Section("Quick Report");
                PageCaption("This is a summary of the numerators, denominators and observed rates " +
                    "for your currently loaded data.\n", 120);

                // A file name and at least one row are both required; otherwise the else branch
                // prints a notice and clears quickReportVar.
                if(QUALANIX.global.options.LoadedInputFilename != null && QUALANIX.global.options.LoadedRows > 0)
                {
                    Bold("Filename: ");
                    Data("\t" + QUALANIX.global.options.LoadedInputFilename + "\n");

                    Bold("Number of records: ");
                    Data("\t" + QUALANIX.global.options.LoadedRows + "\n");

                    quickReportVar.filename = QUALANIX.global.options.LoadedInputFilename;
                    quickReportVar.number_of_records = QUALANIX.global.options.LoadedRows;

                    // ExecuteScalar returns null when ra_parameters has no rows, and the cast
                    // keeps it null; the later queries then bind an empty string instead.
                    sqlQuery = "SELECT has_poa FROM ra_parameters";
                    SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                    string has_poa_flags = (string)cmd.ExecuteScalar();

                    quickReportVar.has_poa_flags = has_poa_flags;
                
                    List<ProviderSection> provider_section = new List<ProviderSection>();
                    List<AreaSection> area_section = new List<AreaSection>();
                
                    /****Provider-level indicators ****/
                    Section("\nProvider Level Indicators\n");
                    ReportBox.SelectionTabs = new int[]{75, 475, 540, 605, 695, 785};
                    Bold("Indicator\tName\tNum.\tDen.\tRate\n"); 

                    // The LEFT OUTER JOIN keeps indicators that have no matching rate row, and
                    // their pop_rate comes back NULL. The has_poa test accepts rate rows marked
                    // 'X' or equal to the loaded flag; for example, a flag of 'Y' matches 'X' and
                    // 'Y' rows.
                    sqlQuery =  
                        "SELECT " +
                        " ind.module, ind.indicator_number, ind.name, " +
                        " ind.total_numerator, ind.total_denominator, ic.pop_rate " +
                        " FROM indicators ind " +
                        " LEFT OUTER JOIN indicator_rates ic " +
                        " ON ind.module = ic.module AND ind.indicator_number = ic.indicator_number " +
                        " AND ic.has_poa in ('X', @has_poa) "+
                        " WHERE target = 'Provider' and is_visible = 'Y' "+ GetModuleFilterWhereStatement() +
                        " ORDER BY ind.module ";
                    SqlCommand providerCmd = new SqlCommand(sqlQuery, conn);
                    // A null parameter value would not be sent to the server, so the ?? "" makes
                    // sure @has_poa is always supplied.
                    providerCmd.Parameters.AddWithValue("@has_poa", has_poa_flags ?? "");
                
                    rdr = providerCmd.ExecuteReader();
                
                    while(rdr.Read())
                    {
                        // The indicator code joins module and number as text, so "PSI" and "3"
                        // give "PSI3".
                        string module           = rdr["module"].ToString() + rdr["indicator_number"].ToString();
                        string name             = rdr["name"].ToString();
                    
                        // -1 marks a NULL column, and every later display tests > -1 and prints
                        // "-" instead. The ordinals 3, 4 and 5 follow the SELECT column order, so
                        // the query and these reads must change together.
                        int numerator           = -1;
                        if(!rdr.IsDBNull(3)) {
                            numerator = rdr.GetInt32(3);
                        }
                    
                        int denominator         = -1;
                        if(!rdr.IsDBNull(4)) {
                            denominator = rdr.GetInt32(4);
                        }

                        double rate             = -1;
                        // A rate is computed only when the denominator is positive, which avoids
                        // division by zero. For example, 5 over 200 gives 0.025, and 0 over 100
                        // gives 0, which still passes the > -1 test and prints "0".
                        if(numerator >= 0 && denominator > 0) {
                            rate = ((double)numerator / (double)denominator);
                        }

                        double pop_rate         = -1;
                        if(!rdr.IsDBNull(5)) {
                            pop_rate = rdr.GetDouble(5);
                        }
                    
                        // "0.########" prints up to eight decimals and drops trailing zeros, so
                        // 0.025 prints as "0.025".
                        Data(module + "\t" + name + "\t" +
                            (numerator >-1 ? numerator.ToString() : "-") + "\t" +
                            (denominator >-1 ? denominator.ToString() : "-") + "\t" +
                            (rate > -1 ? rate.ToString("0.########") : "-") + "\n" );


                        // The section stores the same strings shown in the window, plus pop_rate,
                        // which is stored but not printed.
                        ProviderSection section = new ProviderSection();

                        section.indicator  = module;
                        section.name       = name;
                        section.numerator  = numerator > -1 ? numerator.ToString() : "-";
                        section.denominator= denominator > -1 ? denominator.ToString() : "-";
                        section.rate       = rate > -1 ? rate.ToString("0.########") : "-";
                        section.pop_rate   = pop_rate > -1 ? pop_rate.ToString("0.########") : "-";

                        provider_section.Add(section);

                    }
                    // This reader must be closed before areaCmd executes on the same connection,
                    // because a SqlConnection allows only one open reader unless multiple active
                    // result sets are enabled.
                    rdr.Close();
                    quickReportVar.provider_section = provider_section;
                    // The footer text is stored only in the variables object and is not written to
                    // ReportBox.
                    quickReportVar.Providerfooter =
                        "Provider indicator population rates used in risk adjustment are based on the " +
                        "pooled discharges from the 2001-2003 SID database. Population rates are only " +
                        "included for those indicators that use these rates in risk adjustment.  "+
                        "One year empirical rates for indicators that are not risk adjusted may be found " +
                        "in the QI documentation.";

                    /**** Area-Level Indicators ****/
                    Section("\nArea Level Indicators\n");
                    ReportBox.SelectionTabs = new int[]{75, 475, 540, 605, 695, 785};
                    Bold("Indicator\tName\tNum.\n");

                    // This is the provider query with target 'Area', plus an extra join condition
                    // that accepts only has_povcat values 'X' or 'Y'.
                    sqlQuery =  
                        "SELECT "+
                        " ind.module, ind.indicator_number, ind.name, "+
                        " ind.total_numerator, ind.total_denominator, ic.pop_rate "+
                        " FROM indicators ind "+
                        " LEFT OUTER JOIN indicator_rates ic "+
                        " ON ind.module = ic.module AND ind.indicator_number = ic.indicator_number "+
                        " AND ic.has_poa IN ('X', @has_poa) "+
                        " AND ic.has_povcat IN ('X', 'Y') "+
                        " WHERE target = 'Area' and is_visible = 'Y' "+ GetModuleFilterWhereStatement() +
                        " ORDER BY ind.module ";
                    // The query text is logged before execution, so it is on record even if the
                    // query then fails.
                    global.Logger.ShowQuery("Get area level quick report", sqlQuery);
                    
                    SqlCommand areaCmd = new SqlCommand(sqlQuery, conn);
                    areaCmd.Parameters.AddWithValue("@has_poa", has_poa_flags ?? "");
                
                    rdr = areaCmd.ExecuteReader();
                
                    while(rdr.Read())
                    {
                        string module   = rdr["module"].ToString() + rdr["indicator_number"].ToString();
                        string name     = rdr["name"].ToString();
                    
                        int numerator   = -1;
                        if(!rdr.IsDBNull(3)) {
                            numerator = rdr.GetInt32(3);
                        }

                        double pop_rate = -1;
                        if(!rdr.IsDBNull(5)) {
                            pop_rate = rdr.GetDouble(5);
                        }
                    
                        // Area rows print only the indicator, name and numerator columns.
                        Data(module + "\t" + name + "\t" +
                            (numerator >-1 ? numerator.ToString() : "-") + "\n");

                        AreaSection section = new AreaSection();
                        section.indicator  = module;
                        
                        section.name       = name;
                        
                        section.numerator  = numerator > -1 ? numerator.ToString() : "-";
                        
                        // Area population rates keep up to eleven decimals rather than eight, so
                        // 0.00012345678912 prints as "0.00012345679".
                        section.pop_rate   = pop_rate > -1 ? pop_rate.ToString("0.###########") : "-";

                        area_section.Add(section);
                    }
                    rdr.Close();

                    quickReportVar.area_section = area_section;

                    quickReportVar.Areafooter = "Area indicator population rates used in risk adjustment are based on the "+
                        "pooled discharges from the 2012 SID database." +
                        "  Population rates are only provided for those indicators that use these rates for risk adjustment. "+
                        "One year empirical rates for indicators that are not risk adjusted may be found " +
                        "in the QI documentation. The rates displayed are without SES decile adjustment. " +
                        "You may view observed rates for Area-level indicators by selecting the " +
                        "appropriate population and stratification options in the Report Wizard.";
                }
                else
                {
                    // The cleared variables tell GetQuickReportVars callers that there is no
                    // loaded data to report.
                    PageCaption("\n\nNo file is currently loaded.\n\n", 120);
                    quickReportVar = null;
                }
            }
            catch(SqlException sqle) {
                // sqlQuery holds the text that was last assigned, so this logs the failing query;
                // if conn.Open failed, it is still null.
                global.AddError(sqlQuery, sqle);
                global.Logger.ShowSQLError(sqlQuery, sqle);
            }
            catch(Exception e) {
                // Other errors, such as a failed cast of a DBNull has_poa value, are logged
                // without a query, and whatever was already written to ReportBox stays there.
                global.AddError(e);
                global.Logger.ShowError(e);
            }
            finally {
                // Close Connection
                if(conn != null && conn.State == System.Data.ConnectionState.Open) {
                    // The State check skips a connection that never opened.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// return quick report variables
        /// </summary>
        public object GetQuickReportVars() {
            // The result is typed as object, so callers must cast it to QuickReportVariables and
            // allow for null.
            return this.quickReportVar;
        }

        /// <summary>
        /// property to track WinQI module decision for generating report
        /// </summary>
        public bool checkIQI { set; get; }

        /// <summary>
        /// property to track WinQI module decision for generating report
        /// </summary>
        public bool checkPSI { set; get; }

        /// <summary>
        /// property to track WinQI module decision for generating report
        /// </summary>
        public bool checkPDI { set; get; }

        /// <summary>
        /// property to track WinQI module decision for generating report
        /// </summary>
        public bool checkPQI { set; get; }

        /// <summary>
        /// return right query statement given the module tracking property
        /// </summary>
        /// <returns>modified query statment</returns>
        private string GetModuleFilterWhereStatement()
        {
            // The fragment is appended to both WHERE clauses, and "ind.module is null" ensures the
            // OR group is never empty. For example, with only checkIQI and checkPQI set it reads "
            // AND ( ind.module is null  or ind.module ='IQI'  or ind.module ='PQI'  )"; checkPDI
            // admits both PDI and NQI.
            string output =" AND ( ind.module is null ";
            if (checkIQI)
                output += " or ind.module ='IQI' ";
            if (checkPSI)
                output += " or ind.module ='PSI' ";
            if (checkPDI)
                output += " or ind.module ='PDI' or ind.module ='NQI'  ";
            if (checkPQI)
                output += " or ind.module ='PQI' ";
            output += " )";
            return output;
        }

        /// <summary>
        /// WinForm generated function to lay out the form
        /// </summary>
        private void InitializeComponent()
        {
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();
            //
            // ReportBox
            // 
            this.ReportBox.Location = new System.Drawing.Point(4, 8);
            this.ReportBox.Name = "ReportBox";
            this.ReportBox.Size = new System.Drawing.Size(836, 544);
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Name = "ProgressPanel";
            this.ProgressPanel.Size = new System.Drawing.Size(16, 904);
            // 
            // WorkArea
            // 
            this.WorkArea.DockPadding.All = 46;
            this.WorkArea.Location = new System.Drawing.Point(16, 46);
            this.WorkArea.Name = "WorkArea";
            this.WorkArea.Size = new System.Drawing.Size(840, 554);
            //
            // Buttons
            //
            this.Buttons.Name = "Buttons";
            // 
            // Banner
            // 
            this.Banner.Name = "Banner";
            this.Banner.Size = new System.Drawing.Size(1504, 46);
            // 
            // QuickReport
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(858, 632);
            this.Name = "QuickReport";
            this.Text = "Quick Report";
            this.WorkArea.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Function to cloze to save webinterface resources
        /// </summary>
        public void closeClass()
        {
            // This calls the inherited Dispose(true) directly, which releases the form's controls
            // and handles, so the instance should not be used afterwards.
            base.Dispose(true);   
        }
    }
}
