/*
 * Keeps the state of one patient level report page in a single shared instance: the current
 * choices (P_CurrentSetting), the selected strata, the last case read, and the progress of a bulk
 * export. Each setter changes one choice, mostly resets the page to 1, and returns the setting.
 * GetAllUIData then builds the page: it looks up the chosen indicator through PatientReporting,
 * counts the rows and fetches the current page. startReportByModule and startReportByReport start
 * a fresh setting, and GetReport or a template file replaces it. ExportAllPatientReports writes
 * progress fields from a background thread, and ExportAllStatus reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using QUALANIX.Models;

namespace QUALANIX.Business
{
    /// <summary>
    /// The patient level report of the web interface: the page state (P_CurrentSetting) and its
    /// contents (PatientReportModel), with the queries done by the old PatientReporting screen and
    /// the case details by CaseDetailsScreen.
    /// </summary>
    public class PatientLevelReport
    {
        private static PatientLevelReport instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Page sizes are compared as strings with current_rowsperpage. A default page size outside
        /// this list leaves no choice marked, but RowsPerPage still uses it.
        /// </summary>
        private static readonly string[] RowsPerPageChoices = { "10", "20", "50", "100" };
        /// <summary>
        /// Index 0 is Numerator and index 1 is Denominator. Both start methods pick a label by
        /// index.
        /// </summary>
        private static readonly string[] RadioLabels = { RecordSelect.Numerator.ToString(), RecordSelect.Denominator.ToString() };
        /// <summary>
        /// Templates record calls under this URL, and GetReportFromFile replays only the entry with
        /// this URL.
        /// </summary>
        private const string GetReportUrl = "api/PatientLevelReportService/GetReport";

        private P_CurrentSetting current = new P_CurrentSetting();
        private List<SelectedStrat> strats = new List<SelectedStrat>();
        /// <summary>
        /// Holds the case last read by getCaseDetails. The XML view and the case export both work
        /// from it.
        /// </summary>
        private CaseDetailsScreen caseDetails;

        /// <summary>
        /// Progress starts at 100 so that ExportAllStatus shows an idle, finished state before any
        /// export has run.
        /// </summary>
        private int exportPercent = 100;
        private bool exportError;
        private string exportMessage = "";
        private List<string> exportedFiles = new List<string>();

        public static PatientLevelReport GetInstance()
        {
            lock (_lock)
            {
                if (instance == null)
                {
                    instance = new PatientLevelReport();
                }
            }
            return instance;
        }

        /// <summary>
        /// Starts a new report on the chosen modules: first module, its first indicator, numerator
        /// cases, first page. filter is not used.
        /// </summary>
        public object startReportByModule(bool IQIModuleSelected, bool PSIModuleSelected, bool PDIModuleSelected, bool PQIModuleSelected, bool NQIModuleSelected, object filter)
        {
            List<string> modules = new List<string>();
            if (IQIModuleSelected) modules.Add("IQI");
            if (PSIModuleSelected) modules.Add("PSI");
            if (PDIModuleSelected) modules.Add("PDI");
            if (PQIModuleSelected) modules.Add("PQI");
            if (NQIModuleSelected) modules.Add("NQI");

            // current_page is not set here; setModuler below sets it to 1. Sort order 0 is also
            // what clickTableHeader gives a newly chosen column.
            current = new P_CurrentSetting
            {
                current_moduleList = modules,
                current_radioselection = RadioLabels[0],
                current_checkbox = false,
                current_rowsperpage = global.options.RowPerReportPage.ToString(),
                current_searchkey = "",
                current_sortname = "row_number",
                current_sortorder = 0
            };
            // Strata are cleared so that a drill-down's filters do not carry into a new report.
            // startReportByReport adds its strata after this call.
            strats = new List<SelectedStrat>();
            setModuler(modules.Count > 0 ? modules[0] : "");
            return current;
        }

        private List<Dictionary<string, object>> ModuleIndicators()
        {
            // A null module is passed as "", so GetIndicators always receives a one-item list
            // here.
            return PatientReporting.GetIndicators(new List<string> { current.current_module ?? "" });
        }

        private static string IndicatorKey(Dictionary<string, object> ind)
        {
            // Joins the module and the number into a key, for example "PSI" and 3 give "PSI3".
            return ind["module"] + "" + ind["indicator_number"];
        }

        /// <summary>
        /// The report screen set to the current choices, or null when no indicator is chosen.
        /// </summary>
        private PatientReporting Report()
        {
            // A new PatientReporting is built from current and strats on every call. Nothing is
            // cached between page requests.
            if (String.IsNullOrEmpty(current.current_indicator))
            {
                return null;
            }
            foreach (Dictionary<string, object> ind in PatientReporting.GetIndicators(null))
            {
                // current_indicator may hold either the key ("IQI8") or the indicator's colname,
                // compared without case. The first indicator matching either form is used.
                if (IndicatorKey(ind).Equals(current.current_indicator, StringComparison.OrdinalIgnoreCase)
                    || ((string)ind["colname"]).Equals(current.current_indicator, StringComparison.OrdinalIgnoreCase))
                {
                    PatientReporting report = new PatientReporting(true);
                    report.module = (string)ind["module"];
                    report.indicatorNumber = (int)ind["indicator_number"];
                    report.indicatorName = (string)ind["name"];
                    report.colname = (string)ind["colname"];
                    // Only "Denominator", in any case, selects denominator cases. Any other value,
                    // including null, means Numerator.
                    report.selection = RecordSelect.Denominator.ToString().Equals(current.current_radioselection, StringComparison.OrdinalIgnoreCase) ? RecordSelect.Denominator : RecordSelect.Numerator;
                    report.ShowExclusions = current.current_checkbox;
                    report.SearchKey = current.current_searchkey ?? "";
                    report.SortColumn = current.current_sortname ?? "row_number";
                    report.SortOrder = current.current_sortorder;
                    report.Strats = strats;
                    return report;
                }
            }
            return null;
        }

        private int RowsPerPage()
        {
            int rows;
            // A value that is not a number, or is zero or negative, falls back to
            // options.RowPerReportPage. For example, "abc" uses the default.
            return (Int32.TryParse(current.current_rowsperpage, out rows) && rows > 0) ? rows : global.options.RowPerReportPage;
        }

        /// <summary>
        /// Everything the page shows for the current choices, with the current page of rows.
        /// </summary>
        public object GetAllUIData()
        {
            PatientReportModel model = new PatientReportModel();
            model.moduleList = (current.current_moduleList ?? new List<string>())
                .Select(m => new P_Module { name = m, isSelected = m == current.current_module }).ToList();
            model.rowsPerPageList = RowsPerPageChoices
                .Select(r => new P_Perpage { rowsPerpage = r, isSelected = r == current.current_rowsperpage }).ToList();
            model.filterOpts = new P_Filter
            {
                Radios = RadioLabels.Select(r => new _Radio { radioLabel = r, isSelect = r.Equals(current.current_radioselection, StringComparison.OrdinalIgnoreCase) }).ToList(),
                CheckBoxs = new _CheckBox { showExcusion = current.current_checkbox }
            };
            model.SourceData = global.options.LoadedInputFilename;
            model.selectedStratsList = strats;
            model.indicatorList = new List<P_Indicator>();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                // isSelected compares the key only, so an indicator chosen by colname is found by
                // Report but is not marked in this list.
                foreach (Dictionary<string, object> ind in ModuleIndicators())
                {
                    model.indicatorList.Add(new P_Indicator
                    {
                        module = (string)ind["module"],
                        number = (int)ind["indicator_number"],
                        name = (string)ind["name"],
                        colname = (string)ind["colname"],
                        hasDenom = (bool)ind["has_denominator"],
                        isSelected = IndicatorKey(ind).Equals(current.current_indicator, StringComparison.OrdinalIgnoreCase)
                    });
                }

                PatientReporting report = Report();
                if (report != null)
                {
                    int rowsPerPage = RowsPerPage();
                    model.TotalRecords = report.CountRows();
                    // Ceiling division: 45 rows at 20 per page gives (45 + 19) / 20 = 3 pages.
                    model.TotalPages = (model.TotalRecords + rowsPerPage - 1) / rowsPerPage;
                    // Keeps the page in range: page 7 of 3 becomes 3. With no records, TotalPages
                    // is 0, and Max(1, 0) still gives page 1.
                    current.current_page = Math.Max(1, Math.Min(current.current_page, model.TotalPages));
                    foreach (DataRow row in report.GetRows(current.current_page, rowsPerPage).Rows)
                    {
                        Dictionary<string, object> r = new Dictionary<string, object>();
                        foreach (DataColumn col in row.Table.Columns)
                        {
                            // DBNull becomes null so that the cell is sent as a plain null.
                            r[col.ColumnName] = row[col] == DBNull.Value ? null : row[col];
                        }
                        rows.Add(r);
                    }
                }
            }
            catch (Exception ex)
            {
                // On a failure, the model is still returned, with whatever indicators and rows
                // were collected before it.
                global.Logger.ShowError("Could not read the patient level report", ex);
            }
            model.currentPageNo = current.current_page;
            model.reportTable = rows;
            return model;
        }

        /// <summary>
        /// Sets all choices at once from a P_CurrentSetting (as kept in a template).
        /// </summary>
        public object GetReport(JObject postParams)
        {
            // The posted setting replaces every choice. A missing module list keeps the current
            // one, and strats are left untouched.
            P_CurrentSetting setting = postParams.ToObject<P_CurrentSetting>();
            if (setting.current_moduleList == null)
            {
                setting.current_moduleList = current.current_moduleList;
            }
            current = setting;
            return current;
        }

        /// <summary>
        /// Runs the report saved in a template file (its GetReport call).
        /// </summary>
        public object GetReportFromFile(string filePath)
        {
            try
            {
                JObject template = JObject.Parse(File.ReadAllText(filePath));
                // The list is looked up first as "apiservicelist" and then as "apiServices", both
                // without case.
                JToken services = template.GetValue("apiservicelist", StringComparison.OrdinalIgnoreCase) ?? template.GetValue("apiServices", StringComparison.OrdinalIgnoreCase);
                if (services != null)
                {
                    foreach (JToken service in services)
                    {
                        string url = (string)service["apiurl"];
                        // Leading slashes are trimmed, so "/api/..." also matches. Only the first
                        // matching entry with an object parameter is replayed.
                        if (url != null && url.TrimStart('/').Equals(GetReportUrl, StringComparison.OrdinalIgnoreCase) && service["apiparam"] is JObject)
                        {
                            GetReport((JObject)service["apiparam"]);
                            return new { flag = true, uiData = GetAllUIData() };
                        }
                    }
                }
                return new { flag = false, msg = "The file holds no patient level report." };
            }
            catch (Exception ex)
            {
                // A missing file, bad JSON or a failing replay all come back as flag false with
                // the exception message.
                return new { flag = false, msg = ex.Message };
            }
        }

        /// <summary>
        /// Drill down from a row of the last provider report: the discharges of that row's
        /// indicator and strata; columnName tells whether numerator or denominator cases were asked
        /// for, countNum (the count shown in the report) is handed back as expectedCount.
        /// </summary>
        public object startReportByReport(int sort_order, string columnName, int countNum)
        {
            using (SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString)))
            {
                conn.Open();
                // Uses the newest provider report, the one with the highest id in report_list.
                SqlCommand cmd = new SqlCommand("SELECT MAX(id) FROM report_list WHERE target = @target", conn);
                cmd.Parameters.AddWithValue("@target", Target.Provider.ToString());
                int reportId = Convert.ToInt32(cmd.ExecuteScalar());

                DataTable list = new DataTable();
                cmd = new SqlCommand("SELECT * FROM report_list WHERE id = @id", conn);
                cmd.Parameters.AddWithValue("@id", reportId);
                new SqlDataAdapter(cmd).Fill(list);

                DataTable data = new DataTable();
                cmd = new SqlCommand("SELECT * FROM report_data WHERE report_id = @id AND sort_order = @sort", conn);
                cmd.Parameters.AddWithValue("@id", reportId);
                cmd.Parameters.AddWithValue("@sort", sort_order);
                new SqlDataAdapter(cmd).Fill(data);
                DataRow row = data.Rows[0];

                string module = row["module"].ToString();
                // The row's module restarts the report on that one module, which also clears
                // strats and sets page 1, before the filters below are applied.
                startReportByModule(module == "IQI", module == "PSI", module == "PDI", module == "PQI", module == "NQI", null);
                // Builds the key in the same way as IndicatorKey, for example PSI and 3 give
                // "PSI3".
                current.current_indicator = module + Convert.ToInt32(row["indicator_number"]);
                // A column name containing "denominator" in any case selects Denominator cases.
                // Any other name, or null, selects Numerator.
                current.current_radioselection = (columnName != null && columnName.IndexOf("denominator", StringComparison.OrdinalIgnoreCase) >= 0) ? RadioLabels[1] : RadioLabels[0];

                for (int i = 1; i <= global.MAXSTRATS; i++)
                {
                    // A stratum is skipped when either table lacks its column, when its name or
                    // value is null, or when the row is a total over that stratum.
                    if (!list.Columns.Contains("strat_" + i + "_name") || !data.Columns.Contains("strat" + i)
                        || list.Rows[0]["strat_" + i + "_name"] == DBNull.Value || row["strat" + i] == DBNull.Value
                        || row["strat" + i].ToString() == "TOTAL")   // a total row spans the stratum
                    {
                        continue;
                    }
                    // The stratifier's display name from report_list is turned into the column
                    // that the report filters on. For example, a slot named "Age Group" with the
                    // value "18-39" adds a filter on that stratifier's column_name with the value
                    // "18-39".
                    cmd = new SqlCommand("SELECT column_name FROM stratifiers WHERE name = @name", conn);
                    cmd.Parameters.AddWithValue("@name", list.Rows[0]["strat_" + i + "_name"].ToString());
                    object column = cmd.ExecuteScalar();
                    if (column != null && column != DBNull.Value)
                    {
                        strats.Add(new SelectedStrat { StratName = column.ToString(), StratValue = row["strat" + i].ToString() });
                    }
                }
            }
            // countNum is handed back as expectedCount so that the page can compare it with the
            // number of rows the drill-down finds.
            return new { flag = true, expectedCount = countNum, uiData = GetAllUIData() };
        }

        public object setModuler(string module)
        {
            current.current_module = module;
            List<Dictionary<string, object>> inds = ModuleIndicators();
            // Picks the module's first indicator, or "" when it has none, which makes Report
            // return null.
            current.current_indicator = inds.Count > 0 ? IndicatorKey(inds[0]) : "";
            current.current_page = 1;
            return current;
        }

        public object setIndicator(string indicator)
        {
            // This setter and the next three reset to page 1, because a new filter or page size
            // shifts which rows fall on each page.
            current.current_indicator = indicator;
            current.current_page = 1;
            return current;
        }

        public object setRowsPerPage(string rows)
        {
            current.current_rowsperpage = rows;
            current.current_page = 1;
            return current;
        }

        public object setRadioCheckBox(string radio, bool checkBox)
        {
            current.current_radioselection = radio;
            current.current_checkbox = checkBox;
            current.current_page = 1;
            return current;
        }

        public object searchRecordByKey(string key)
        {
            current.current_searchkey = key;
            current.current_page = 1;
            return current;
        }

        public object goToPage(int page)
        {
            // The page is not checked here; GetAllUIData clamps it to the range 1 through
            // TotalPages.
            current.current_page = page;
            return current;
        }

        /// <summary>
        /// Sorts by the column; the same column again reverses the order.
        /// </summary>
        public object clickTableHeader(string column)
        {
            if (column == current.current_sortname)
            {
                // Only 1 toggles back to 0; any other value becomes 1. Clicking the same column
                // twice from 0 goes 0, 1, 0.
                current.current_sortorder = (current.current_sortorder == 1) ? 0 : 1;
            }
            else
            {
                current.current_sortname = column;
                current.current_sortorder = 0;
            }
            current.current_page = 1;
            return current;
        }

        /// <summary>
        /// The discharge in the given row, with its diagnoses and procedures.
        /// </summary>
        public object getCaseDetails(int rowinfile)
        {
            PatientReporting report = Report();
            // Without a chosen indicator, the case is read with module "" and indicator 0.
            caseDetails = new CaseDetailsScreen(rowinfile, report == null ? "" : report.module, report == null ? 0 : report.indicatorNumber, 0);
            // caseDetails keeps the new screen even when reading fails, so later XML or export
            // calls see that screen.
            if (!caseDetails.ShowCaseDetails())
            {
                return new { flag = false, msg = "Can not read row " + rowinfile + "." };
            }
            Dictionary<string, object> tables = new Dictionary<string, object>();
            // Each table of the case becomes a list of row dictionaries, stored under the table's
            // name.
            foreach (DataTable table in caseDetails.CaseData.Tables)
            {
                List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
                foreach (DataRow row in table.Rows)
                {
                    Dictionary<string, object> r = new Dictionary<string, object>();
                    foreach (DataColumn col in table.Columns)
                    {
                        r[col.ColumnName] = row[col] == DBNull.Value ? null : row[col];
                    }
                    rows.Add(r);
                }
                tables[table.TableName] = rows;
            }
            return new { flag = true, caseDetails = tables };
        }

        /// <summary>
        /// The case last asked for by getCaseDetails, as XML.
        /// </summary>
        public object getCaseDetailsInXml()
        {
            if (caseDetails == null || caseDetails.CaseData == null)
            {
                return new { flag = false, msg = "No case selected." };
            }
            return new { flag = true, xml = caseDetails.CaseData.GetXml() };
        }

        public object ExportPatientReport(string fileName)
        {
            if (String.IsNullOrEmpty(fileName) || !Path.IsPathRooted(fileName))
            {
                return new { flag = false, msg = "Please specify the file name/the directory." };
            }
            PatientReporting report = Report();
            if (report == null)
            {
                return new { flag = false, msg = "No indicator selected." };
            }
            // Exports with the current choices, as Report builds them from current and strats.
            bool saved = report.ExportReport(fileName);
            return new { flag = saved, msg = saved ? "" : "Could not save file to " + fileName };
        }

        public object ExportCaseDetailsReport(string fileName)
        {
            if (String.IsNullOrEmpty(fileName) || !Path.IsPathRooted(fileName))
            {
                return new { flag = false, msg = "Please specify the file name/the directory." };
            }
            if (caseDetails == null)
            {
                return new { flag = false, msg = "No case selected." };
            }
            bool saved = caseDetails.SaveReport(fileName);
            return new { flag = saved, msg = saved ? "" : "Could not save file to " + fileName };
        }

        /// <summary>
        /// Saves the current choices as a report template that replays GetReport.
        /// </summary>
        public object CreateTemplate(string tempName, string tempDesc, string fPath, bool isOverwrite)
        {
            // Only a null name is refused; an empty name is passed on.
            if (tempName == null)
            {
                return new { success = false, message = "The template name is missing." };
            }
            // The current setting is recorded as the GetReport parameters, so GetReportFromFile
            // can replay it. strats are kept outside current, and this call does not add them.
            List<ApiService> services = RecordAPICalls.RecordtoList(null, GetReportUrl, JObject.FromObject(current));
            return RecordAPICalls.CreateReportTemplate("Patient", tempName, tempDesc, fPath, services, isOverwrite);
        }

        /// <summary>
        /// Saves, in the background, the report of every indicator of the modules, once per type
        /// (Numerator, Denominator), into files named after fileName with the indicator and type
        /// added. ExportAllStatus tells the progress.
        /// </summary>
        public object ExportAllPatientReports(List<string> modules, string fileName, List<string> types, bool withExclusions)
        {
            if (String.IsNullOrEmpty(fileName) || !Path.IsPathRooted(fileName))
            {
                // An invalid path also sets the status to finished with an error, so polling
                // through ExportAllStatus sees the failure.
                exportPercent = 100;
                exportError = true;
                exportMessage = "Please specify the file name/the directory.";
                return new { flag = false, msg = exportMessage };
            }
            // The status is reset before the thread starts, so a poll right after this call shows
            // 0 percent and no files.
            exportPercent = 0;
            exportError = false;
            exportMessage = "";
            exportedFiles = new List<string>();

            Thread thread = new Thread(() =>
            {
                try
                {
                    // Module names are trimmed and upper-cased, so " psi" becomes "PSI". Blank
                    // types are dropped.
                    List<Dictionary<string, object>> inds = PatientReporting.GetIndicators(modules.Select(m => m.Trim().ToUpper()).ToList());
                    List<string> kinds = types.Select(t => t.Trim()).Where(t => t != "").ToList();
                    // total is indicators times types, at least 1 so the percentage never divides
                    // by zero. With 20 indicators and 2 types, 10 finished reports give 25
                    // percent.
                    int total = Math.Max(1, inds.Count * kinds.Count), done = 0;
                    // Each file is named from fileName plus the indicator key and the type, for
                    // example C:\out\rep.xlsx gives C:\out\rep_PSI3_Numerator.xlsx.
                    string dir = Path.GetDirectoryName(fileName);
                    string name = Path.GetFileNameWithoutExtension(fileName);
                    string ext = Path.GetExtension(fileName);
                    // A .zip target gets one archive holding a CSV file a report.
                    bool zip = ext.Equals(".zip", StringComparison.OrdinalIgnoreCase);
                    if (zip)
                    {
                        // The CSV files are written to a new temporary folder, which is deleted
                        // once the archive is saved.
                        dir = Path.Combine(Path.GetTempPath(), "qualanix_" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(dir);
                        ext = ".csv";
                    }
                    foreach (Dictionary<string, object> ind in inds)
                    {
                        foreach (string kind in kinds)
                        {
                            PatientReporting report = new PatientReporting(true);
                            report.module = (string)ind["module"];
                            report.indicatorNumber = (int)ind["indicator_number"];
                            report.indicatorName = (string)ind["name"];
                            report.colname = (string)ind["colname"];
                            // Any type other than Denominator, in any case, exports numerator
                            // cases.
                            report.selection = kind.Equals(RecordSelect.Denominator.ToString(), StringComparison.OrdinalIgnoreCase) ? RecordSelect.Denominator : RecordSelect.Numerator;
                            report.ShowExclusions = withExclusions;
                            string file = Path.Combine(dir, name + "_" + IndicatorKey(ind) + "_" + report.selection + ext);
                            if (report.ExportReport(file))
                            {
                                exportedFiles.Add(file);
                            }
                            else
                            {
                                // A failed file does not stop the loop; only the message of the
                                // last failure is kept.
                                exportError = true;
                                exportMessage = "Could not save file to " + file;
                            }
                            // Progress is capped at 99 so that 100 is reached only after the
                            // archive step or a failure.
                            exportPercent = Math.Min(99, ++done * 100 / total);
                        }
                    }
                    if (zip)
                    {
                        using (Ionic.Zip.ZipFile archive = new Ionic.Zip.ZipFile())
                        {
                            // The empty directory name puts every file at the root of the archive.
                            archive.AddFiles(exportedFiles, "");
                            archive.Save(fileName);
                        }
                        Directory.Delete(dir, true);
                        // After zipping, the status lists only the archive, because the CSV files
                        // were removed with the temporary folder.
                        exportedFiles = new List<string> { fileName };
                    }
                }
                catch (Exception ex)
                {
                    // Any exception stops the remaining reports; the files saved so far stay
                    // listed.
                    exportError = true;
                    exportMessage = ex.Message;
                    global.Logger.ShowError("Could not export the patient level reports", ex);
                }
                // Reached after success or after an exception, so progress always ends at 100.
                exportPercent = 100;
            });
            // A background thread does not keep the process alive once the application exits.
            thread.IsBackground = true;
            thread.Start();
            // Returns at once; results are read through ExportAllStatus.
            return new { flag = true };
        }

        public object ExportAllStatus()
        {
            // ToList gives the caller a copy of the file list, separate from the list the export
            // thread replaces.
            return new { ProgressPercent = exportPercent, hasError = exportError, msg = exportMessage, files = exportedFiles.ToList() };
        }
    }
}
