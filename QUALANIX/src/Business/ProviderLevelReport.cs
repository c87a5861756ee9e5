using System;
using System.Collections.Generic;
using QUALANIX.API;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Linq;

namespace QUALANIX.Business
{
    /// <summary>
    /// Contains functions for Facility Level Report
    /// </summary>
    public class ProviderLevelReport : ReportGenerater
    {

        /// <summary>
        /// One shared instance per process; report state such as hospital and composite selections
        /// lives on it between calls.
        /// </summary>
        static ProviderLevelReport Instance = null;
        static object _lock = new object();
        private WSelectHospitals SelectHospitals = null;
        protected WCompositeMeasures CompositeMeasures = null;
        private CompositeReport Composite = null;

        /// <summary>
        /// Get one Instance of Facility Level Report
        /// </summary>
        public static ProviderLevelReport GetInstance()
        {
            lock (_lock)
            {
                if (Instance == null)
                {
                    Instance = new ProviderLevelReport();
                }
            }
            return Instance;
        }

        private ProviderLevelReport()
        {
            // global.Target is set again before each form is built, because the forms read it and
            // other report types change it.
            global.Target = Target.Provider;
        } 
        
        /// <summary>
        /// Gets the indicators and disables the ones that do not have the required columns on Input data
        /// </summary>
        /// <returns>Returns a IndicatorsControl with the indicators. <see cref="QUALANIX.API.ICheckBoxTreeView"/></returns>
        public Object GetIndicators()
        {
            return GetIndicators(Target.Provider);
        }

        /// <summary>
        /// Gets a list of hospitals and flags if they have been selected to use in report
        /// </summary>
        /// <returns>Returns a List of hospitals. <see cref="QUALANIX.Models.Hospital"/></returns>
        public Object GetHospitals()
        {
            global.Target = Target.Provider;
            // A new form is built on every call, replacing any earlier unsaved selections.
            SelectHospitals = new WSelectHospitals();
            List<Object> HospitalList = new List<Object>();
            foreach (var item in SelectHospitals.CbToHospid.Keys)
            {
                var id = SelectHospitals.CbToHospid[item];
                var t = (System.Windows.Forms.CheckBox)item;
                HospitalList.Add(new
                {
                    id = id,
                    name = t.Text,
                    selected = t.Checked
                });
            }

            var stateDict = new Dictionary<string, Object>();

            foreach (var item in SelectHospitals.CbToStateArray.Keys)
            {
                List<Object> HospitalStates = new List<Object>();
                foreach (var hosp in (System.Collections.ArrayList)SelectHospitals.CbToStateArray[item])
                {
                    HospitalStates.Add(((System.Windows.Forms.CheckBox)hosp).Text);
                }

                stateDict.Add(((System.Windows.Forms.CheckBox)item).Text, HospitalStates);
            }

            return new
            {
                items = HospitalList,
                states = stateDict,
                dontFilterByState = !SelectHospitals.GetSelectAllVar()
            };
        }


        /// <summary>
        /// Update the selected hospitals that will be used in the report
        /// </summary>
        /// <param name="Hospitals"> JSON Token representing the Hospitals to be selected</param> <see cref="QUALANIX.Models.JsonSelectedItems"/>
        /// <returns>Boolean indicating if the update was successful</returns>
        public Boolean SetSelectedHospitals(List<JToken> Hospitals, bool showList)
        {
            if (SelectHospitals == null)
            {
                global.Target = Target.Provider;
                SelectHospitals = new WSelectHospitals();
            }
            if(showList)
            {
                // With showList false every hospital is used and the per-hospital checks are left
                // untouched.
                SelectHospitals.SetSelectAllVar(false);
                for (int i = 0; i < Hospitals.Count; i++)
                {
                    // Ids are compared as strings; ids with no matching checkbox are silently
                    // skipped.
                    var Checkboxes = SelectHospitals.CbToHospid.Keys.Cast<object>().Where(item => SelectHospitals.CbToHospid[item].ToString() == Hospitals[i]["id"].ToString());
                    if(Checkboxes.Count() > 0)
                    {
                        ((System.Windows.Forms.CheckBox)(Checkboxes.First())).Checked = (bool)Hospitals[i]["selected"];
                    }
                }
            } else
            {
                SelectHospitals.SetSelectAllVar(true);
            }
            
            SelectHospitals.CompleteScreen();
            return true;
        }

        /// <summary>
        /// Gets a list of quarters and flags if they have been selected to use in report
        /// </summary>
        /// <returns>Returns a List of quarters. <see cref="QUALANIX.Models.Quarter"/></returns>
        public Object GetQuarters()
        {
            return GetQuarters(Target.Provider);
        }

        /// <summary>
        /// Update the selected quarters that will be used in the report
        /// </summary>
        /// <param name="Years"> JSON Token representing the Quarters to be selected</param><see cref="QUALANIX.Models.JsonQuarters"/>
        /// <returns>Boolean indicating if the update was successful</returns>
        public Boolean SetSelectedQuarters(List<JToken> Years)
        {
            return SetSelectedQuarters(Years, Target.Provider);
        }

        /// <summary>
        /// Flags all quarters to be used in the report
        /// </summary>
        /// <returns>Boolean indicating if the process was successful</returns>
        public Boolean SelectAllQuarters()
        {
            return SelectAllQuarters(Target.Provider);
        }

        /// <summary>
        /// Gets a list of stratifiers and flags if they have been selected to use in report
        /// </summary>
        /// <returns>Returns a List of quarters. <see cref="QUALANIX.Models.Quarter"/></returns>
        public Object GetStratifiers()
        {
            return GetStratifiers(Target.Provider);
        }
        /// <summary>
        /// Update the selected stratifiers that will be used in the report (For Dynamic Reports)
        /// </summary>
        /// <param name="Stratifiers"> JSON Token representing the Stratifiers to be selected</param><see cref="QUALANIX.Models.JsonStratifiers"/>
        public Boolean SetSelectedStratifiers(List<JToken> Stratifiers)
        {
            return SetSelectedStratifiers(Stratifiers,Target.Provider);
        }

        /// <summary>
        /// Gets a list stratifiers and active indicators that can be used to create a Composite Measure
        /// </summary>
        /// <returns>Returns a Json Object with the composites and indicators.<see cref="QUALANIX.Models.CompositeMeasureAndIndicators"/><see cref="QUALANIX.Models.CompositeMeasure"/><see cref="QUALANIX.Models.Indicators"/></returns>
        public Object GetCompositeMeasures()
        {
            global.Target = Target.Provider;
            CompositeMeasures = new WCompositeMeasures();

            var compositeData = CompositeMeasures.composites
                .Cast <System.Windows.Forms.CheckBox>().Select(cb => new
                {
                    Name = cb.Text,
                    Selected = cb.Checked,
                    Indicators = new List<Object>()
                }).ToList();

            foreach(WCompositeMeasures.CompInd ci in CompositeMeasures.indicators)
            {
                // First throws if an indicator's composite label matches no composite checkbox;
                // the dynamic cast lets Indicators be reached on the anonymous type.
                var comp = compositeData.Cast< dynamic>().First(c => c.Name == ci.compositeCb.Text);
                
                comp.Indicators.Add(new
                {
                    module = ci.module,
                    indicatorNumber = ci.indicatorNumber,
                    description = ci.indicatorName,
                    weight = ci.weightBox.Text,
                    weight_default = ci.weight_defaultBox.Text,
                    weight_wopoa = ci.weight_wopoaBox.Text,
                    weight_wopoa_default = ci.weight_wopoa_defaultBox.Text
                });
            }

            return new
            {
                compositeMeasures = compositeData
            };
        }

        /// <summary>
        /// Update the selected composite measures that will exported in the stratified reports
        /// </summary>
        /// <param name="Composites"> JSON Token representing the Composites to be selected</param> <see cref="QUALANIX.Models.CompositeMeasure"/>
        /// <param name="Modules"> JSON Token representing the Modules to be selected</param> <see cref="QUALANIX.Models"/>
        /// <returns>Boolean indicating if the update was successful</returns>
        public Boolean SetCompositeMeasures(List<JToken> Composites, List<JToken> Modules)
        {
            if (CompositeMeasures == null)
            {
                global.Target = Target.Provider;
                CompositeMeasures = new WCompositeMeasures();
            }

            foreach (JToken Composite in Composites)
            {
                var selectedComps = CompositeMeasures.composites
                .Cast<System.Windows.Forms.CheckBox>().Where(cb => cb.Text == Composite["Name"].ToString());

                if (selectedComps.Count() > 0)
                {
                    selectedComps.First().Checked = (bool) Composite["Selected"];

                    foreach(JToken Indicator in Composite["Indicators"])
                    {
                        // First throws when the client sends a module and number pair that does
                        // not exist.
                        var t = CompositeMeasures.indicators
                        .Cast<WCompositeMeasures.CompInd>().Where(ci => ci.module == Indicator["module"].ToString() &&  ci.indicatorNumber == (int) Indicator["indicatorNumber"]).First();

                        // Only the editable weights are taken; the default weight boxes stay
                        // unchanged.
                        t.weightBox.Text = Indicator["weight"].ToString();
                        t.weight_wopoaBox.Text = Indicator["weight_wopoa"].ToString();
                    }
                }
                   
            }

            var smodules = new List<String>();

            if (Modules != null)
            {
                
    
                for (int i = 0; i < Modules.Count; i++)
                {
                    smodules.Add(Modules[i].ToString());
                }
            }

            // An empty module list is passed as null to SaveCompositeMeaures rather than as an
            // empty list.
            if (smodules != null && smodules.Count == 0)
            {
                smodules = null;
            }

            CompositeMeasures.SaveCompositeMeaures(smodules);
            return true;
        }

        /// <summary>
        /// Gets the options to define the output and save them on the global variable
        /// </summary>
        /// <returns>Returns a JSON Object, with the file options. <see cref="QUALANIX.Models.Options"/></returns>
        public Object GetOptions()
        {
            return GetOptions(Target.Provider);
        }

        /// <summary>
        /// Updates the Options for the Report generation
        /// </summary>
        /// <param name="options"> JSON Object representing the file options</param> <see cref="QUALANIX.Models.Options"/>   
        /// <returns>Boolean indicating if the update was successful</returns>
        public Boolean SetOptions(Dictionary<string, Object> options)
        {
            return SetOptions(options, Target.Provider);
        }

        /// <summary>
        /// Starting point for a stratified report or facility level report. Uses default parameters received to generate it without displaying the Select Options form.
        /// </summary>
        /// <returns>Boolean indicating if the report could be generated or not without errors.</returns>
        public Boolean StartGeneration()
        {
            return StartGeneration(Target.Provider);
        }

        /// <summary>
        /// Gets the Stratified Report Data
        /// </summary>
        /// <param name="RowsPerPage">Amount of rows to be sent per JSON Object.</param>
        /// <returns>JSON Object containing two properties:
        /// <item> columns - List of column names</item>
        /// <item> rows - List of rows, with column data of each row. Amount of rows sent is defined by RowsPerPage.</item></returns>

        public Object GetReport(int RowsPerPage, int CurrentPage, ReportFilter reportFilter = null)
        {
            return GetReport(RowsPerPage, CurrentPage, reportFilter, Target.Provider);
        }

        /// <summary>
        /// Check if only one report option was selected to Stratified Reports
        /// </summary>
        public Boolean IsCompositeAvailable()
        {
            if (StratifiedReport == null)
            {
                global.Target = Target.Provider;
                StratifiedReport = new StratifiedReports(); 
            }
            return StratifiedReport.ReportButtons.ExportSelected.Enabled;
        }

        /// <summary>
        /// Gets the Data to be shown for the Composite Report.
        /// </summary>
        /// <returns>JSON Object containing two properties:
        /// <item> columns - List of column names</item>
        /// <item> rows - List of rows, with column data of each row.</item></returns>
        public Object GetCompositeReport()
        {

            // Get Num Logs
            int messageCount = logHandler.logMsgCount();

            global.Target = Target.Provider;
            Composite = new CompositeReport(true);
            
            // get messages Log
            messageCount = logHandler.logMsgCount();
            // composite report
            Composite.Generate();

            // Generate reports failure only through the log, so a new error entry after the count
            // marks failure and its text is returned.
            if (logHandler.isErrorLog(messageCount))
            {
                return new
                {
                    success = false,
                    message = global.logMsg[global.logMsg.Count - 1].logTxt
                };
            }

            List<Object> columns = new List<Object>();

            foreach (DataColumn column in Composite.dtComposites.Columns)
            {
                columns.Add(column.ColumnName);
            }

            List<Object> rows = new List<Object>();

            foreach (DataRow row in Composite.dtComposites.Rows)
            {
                List<Object> temp_row = new List<Object>();

                foreach (DataColumn column in Composite.dtComposites.Columns)
                {
                    temp_row.Add(row[column]);
                }
                rows.Add(temp_row);
            }

            // Closed after the rows are copied; the Composite reference is kept, so
            // ExportCompositeReport reuses this object.
            Composite.closeClass();

            return new
            {
                columns = columns,
                rows = rows
            };
        }

        /// <summary>
        /// Exports a Stratified Report as a CSV file
        /// </summary>
        /// <param name="fileName">Full path and file name for exporting a CSV file</param>
        /// <returns>JSON Object containing two properties:
        /// <item> success - boolean containing the status of the export process</item>
        /// <item> message - string containing only if there was an error</item></returns>
        public Object ExportReport(string fileName)
        {
            return ExportReport(fileName, Target.Provider);
        }

        /// <summary>
        /// Exports the Composite Report as a CSV file
        /// </summary>
        /// <param name="fileName">Full path and file name for exporting a CSV file</param>
        /// <returns>JSON Object containing two properties:
        /// <item> success - boolean containing the status of the export process</item>
        /// <item> message - string containing only if there was an error</item></returns>
        public Object ExportCompositeReport(string fileName)
        {
            LogMsgHandler log = new LogMsgHandler();

            if (Composite == null)
            {
                // Exporting without a prior GetCompositeReport builds the report first.
                GetCompositeReport();
            }

            // Get Num Logs
            int messageCount = log.logMsgCount();

            // exportdata
            Composite.ExportReport(fileName);

            // Like the generation step, export failure is detected only by a new error entry in
            // the log.
            if (log.isErrorLog(messageCount))
            {
                return new
                {
                    success = false,
                    message = global.logMsg[global.logMsg.Count - 1].logTxt
                };
            }

            return new
            {
                success = true
            };
        }

        public Object GetIndicatorsFilterList()
        {
            return GetIndicatorsFilterList(Target.Provider);
        }

    }
}
