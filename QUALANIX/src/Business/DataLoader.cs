/*
 * Runs the data load and turns its results into reports that are handed back as anonymous result
 * objects. A single shared instance, got through GetInstance, owns the load worker that
 * StartDataLoad creates; GetStatus and Cancel then talk to that worker. GetDataLoadReport builds
 * the basic report and pulls the newest error or message-box text from the shared log.
 * GetDataLoadAdvancedReport reads per-column validation rows from the database, can filter them by
 * indicator, and caches the result in VarsList. The CSV, JSON, PDF, Excel and TSV save methods
 * each format that cached list into a file, and first load an unfiltered list when nothing is
 * cached.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using QUALANIX.WinQI.DbLoader;
using QUALANIX.FileImportProcess;
using QUALANIX.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace QUALANIX.Business
{
    /// <summary>
    /// For the failures they catch, GetDataLoadAdvancedReport and the save methods return an
    /// anonymous object with success set to false and the exception message in msg, instead of
    /// throwing.
    /// </summary>
    public class DataLoader
    {
        /// <summary>
        /// The one shared instance, created on the first GetInstance call.
        /// </summary>
        private static DataLoader loader;
        /// <summary>
        /// Worker for the current load. Only StartDataLoad sets it, so GetStatus and Cancel need
        /// StartDataLoad to have run first.
        /// </summary>
        private WDataLoad wdataLoader;
        /// <summary>
        /// Static log handler created together with the instance. GetDataLoadReport uses its
        /// message count to tell which log entries are new.
        /// </summary>
        private static LogMsgHandler logHandler;
        /// <summary>
        /// Last list built by GetDataLoadAdvancedReport, with whatever filter that call used. The
        /// save methods format this list and rebuild it, unfiltered, only while it is still null.
        /// </summary>
        private List<AdvancedReportVariable> VarsList;

        /// <summary>
        /// Creates the instance and the log handler together on the first call, and returns the
        /// same instance on every later call.
        /// </summary>
        public static DataLoader GetInstance()
        {
            if (DataLoader.loader == null)
            {
                DataLoader.loader = new DataLoader();
                DataLoader.logHandler = new LogMsgHandler();
            }
            return DataLoader.loader;
        }

        public bool StartDataLoad()
        {
            // Each call makes a fresh WDataLoad and replaces any earlier one, so later GetStatus
            // and Cancel calls reach only the newest load.
            this.wdataLoader = new WDataLoad();
            this.wdataLoader.KickOffRunThread(null, null);
            // The close button is disabled once the run has been kicked off. The method then
            // returns true.
            ChangeCloseBtn.DisableCloseBtn();

            return true;
        }

        public WDataLoad.GetStatusResult GetStatus()
        {
            // Passes the current worker's status straight through.
            return this.wdataLoader.GetStatus();
        }

        public object Cancel()
        {
            // Wraps the result of CancelThreadProcess as msg. success is always true here,
            // whatever that result says.
            return new { success = true, msg = this.wdataLoader.CancelThreadProcess() };
        }

        public object GetDataLoadReport()
        {
            // Records how many log messages exist before the report runs, so that only entries
            // added by this report are examined afterwards.
            int startcount = DataLoader.logHandler.logMsgCount();
            string returnMsg = "";

            // The report is created, run with callreport, read for warnings and statistics, then
            // closed with closeClass, in that order.
            WDataLoadReport report = new WDataLoadReport(true);
            report.callreport();

            // When the handler reports errors logged from startcount on, the shared log is scanned
            // from the newest entry back to startcount.
            if (DataLoader.logHandler.isErrorLog(startcount, true))
            {
                for (int i = global.logMsg.Count - 1; i >= startcount; i--)
                {
                    if (global.logMsg[i].logType == "Error")
                    {
                        // The newest Error entry ends the method with success false and its text.
                        // The FirstRun option is passed back in either outcome.
                        returnMsg = global.logMsg[i].logTxt;
                        return new { success = false, msg = returnMsg, firstRun = global.options.FirstRun };
                    }
                    else if (global.logMsg[i].logType == "MessageBox")
                    {
                        // A MessageBox entry found before any Error supplies the message text and
                        // stops the scan, so older entries, including errors, are not examined.
                        returnMsg = global.logMsg[i].logTxt;
                        break;
                    }
                }
            }

            List<checkReportItem> warnings = report.GetWarnings();
            List<object> dataLoadStat = report.GetDataLoadStatistics();
            report.closeClass();

            // The normal result has no success field. msg stays empty unless a MessageBox entry
            // was found.
            return new { warnings = warnings, dataLoadStat = dataLoadStat, msg = returnMsg, firstRun = global.options.FirstRun };


        }

        /// <summary>
        /// Builds one AdvancedReportVariable for each row of the Advanced_Data_Load_Validation
        /// procedure. With an empty filterType, every row is kept with all its indicators. With any
        /// other filterType, only indicators found in loadedIndicators are kept, and rows left with
        /// none are dropped. filterType "patient" (any case) narrows loadedIndicators to the single
        /// code in filterValue; any other value uses every indicator present in report_data.
        /// </summary>
        public object GetDataLoadAdvancedReport(string filterType, string filterValue)
        {
            List<AdvancedReportVariable> list = new List<AdvancedReportVariable>();
            List<string> loadedIndicators = new List<string>();
            // One connection is opened and closed in turn, first for the indicator query and then
            // for the procedure.
            SqlConnection DBConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            SqlCommand DBReader = new SqlCommand();

            try
            {
                if (filterType.Equals("patient", StringComparison.OrdinalIgnoreCase))
                {
                    loadedIndicators.Clear();
                    // A four-character code gets a zero before its last character so it matches
                    // the two-digit form built from report_data; for example, PSI3 becomes PSI03.
                    // Other lengths are used as given. An empty value leaves loadedIndicators
                    // empty, so every row is then dropped.
                    if (filterValue.Length == 4)
                    {
                        filterValue = filterValue.Substring(0, 3) + "0" + filterValue.Substring(3);
                    }
                    if (!"".Equals(filterValue))
                    {
                        loadedIndicators.Add(filterValue);
                    }
                }
                else
                {
                    // Any filterType other than patient, including an empty one, loads the set of
                    // indicators present in report_data.
                    loadedIndicators.Clear();
                    SqlCommand cmd_indicator = new SqlCommand("SELECT DISTINCT module, indicator_number FROM report_data", DBConn);
                    DBConn.Open();
                    SqlDataReader indicatorReader = cmd_indicator.ExecuteReader();
                    while (indicatorReader.Read())
                    {
                        // Joins the upper-cased module with a two-digit indicator number: module
                        // psi with number 3 gives PSI03, and with number 12 gives PSI12. A row
                        // with either column null yields an empty string and is skipped. The
                        // number is read as a 16-bit integer.
                        string indicatorNamesLongForm = !indicatorReader.IsDBNull(0) && !indicatorReader.IsDBNull(1) ? (indicatorReader.GetInt16(1) < 10 ? String.Format("{0}0{1}", indicatorReader.GetString(0).ToUpper(), indicatorReader.GetInt16(1)) : String.Format("{0}{1}", indicatorReader.GetString(0).ToUpper(), indicatorReader.GetInt16(1))) : "";
                        if (!"".Equals(indicatorNamesLongForm))
                        {
                            loadedIndicators.Add(indicatorNamesLongForm);
                        }
                    }
                    indicatorReader.Close();
                    // Closed here so that the same connection can be opened again for the
                    // procedure below.
                    DBConn.Close();
                }

                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Advanced_Data_Load_Validation";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = DBConn;
                DBConn.Open();
                // The procedure's columns are read by position: 0 target column, 1 error message,
                // 2 indicator-logic flag, 3 risk-adjustment flag, 4 indicator-logic text, 5
                // affected row count, 6 module list and 7 indicator list.
                SqlDataReader Reader = cmd.ExecuteReader();
                while (Reader.Read())
                {
                    string target_column = Reader.IsDBNull(0) ? null : Reader.GetString(0);
                    string error_msg = Reader.IsDBNull(1) ? null : Reader.GetString(1);
                    string indicator_logic = Reader.IsDBNull(2) ? null : Reader.GetString(2);
                    string indicator_logic_msg = Reader.IsDBNull(4) ? "No Warning." : Reader.GetString(4);
                    // A Y flag (any case) is replaced by the column 4 text, or by "No Warning."
                    // when that column is null. N becomes null, and any other value passes through
                    // as the text itself.
                    if (indicator_logic != null && string.Equals(indicator_logic, "Y", StringComparison.OrdinalIgnoreCase))
                    {
                        indicator_logic = indicator_logic_msg;
                    }
                    else if (indicator_logic != null && string.Equals(indicator_logic, "N", StringComparison.OrdinalIgnoreCase))
                    {
                        indicator_logic = null;
                    }
                    string risk_adjustment = Reader.IsDBNull(3) ? null : Reader.GetString(3);
                    // Follows the same flag rule as indicator logic, except that Y maps to a fixed
                    // sentence.
                    if (risk_adjustment != null && string.Equals(risk_adjustment, "Y", StringComparison.OrdinalIgnoreCase))
                    {
                        risk_adjustment = "This variable impacts Risk Adjustment for the corresponding indicators.";
                    }
                    else if (risk_adjustment != null && string.Equals(risk_adjustment, "N", StringComparison.OrdinalIgnoreCase))
                    {
                        risk_adjustment = null;
                    }
                    // A null count becomes 0.
                    int affected_rows = Reader.IsDBNull(5) ? 0 : Reader.GetInt32(5);
                    List<string> modules = new List<string>();
                    ModuleImpacts module_impacts = new ModuleImpacts();
                    // Indicators are split out only when both list columns have values. Otherwise
                    // modules stays an empty list and every module_impacts bucket stays null.
                    if (!Reader.IsDBNull(6) && !Reader.IsDBNull(7))
                    {
                        // Both lists are split on commas and trimmed, so "IQI01, PSI03" yields
                        // IQI01 and PSI03.
                        modules = Reader.GetString(6).Split(',').Select(p => p.Trim()).ToList();
                        List<string> module_impacts_1 = Reader.GetString(7).Split(',').Select(p => p.Trim()).ToList();
                        List<string> impactedIndicator_IQI = new List<string>();
                        List<string> impactedIndicator_PQI = new List<string>();
                        List<string> impactedIndicator_PDI = new List<string>();
                        List<string> impactedIndicator_PSI = new List<string>();
                        for (int j = 0; j < module_impacts_1.Count; j++)
                        {
                            // The first three characters, upper-cased, pick the bucket. NQI codes
                            // share the PDI bucket, and codes with other prefixes are dropped. A
                            // code shorter than three characters throws
                            // ArgumentOutOfRangeException, which the SqlException handler below
                            // does not catch.
                            switch (module_impacts_1[j].Substring(0, 3).ToUpper())
                            {
                                case "IQI":
                                    // filterType is compared with the empty string rather than
                                    // with patient, so any non-empty filter applies the check.
                                    // Matching is exact and case-sensitive on the trimmed code:
                                    // IQI08 is kept only if that same string was loaded.
                                    if (!"".Equals(filterType))
                                    {
                                        if (loadedIndicators.Count > 0 && loadedIndicators.Contains(module_impacts_1[j]))
                                        {
                                            impactedIndicator_IQI.Add(module_impacts_1[j]);
                                        }
                                    }
                                    else
                                    {
                                        impactedIndicator_IQI.Add(module_impacts_1[j]);
                                    }
                                    break;
                                case "NQI":
                                case "PDI":
                                    if (!"".Equals(filterType))
                                    {
                                        if (loadedIndicators.Count > 0 && loadedIndicators.Contains(module_impacts_1[j]))
                                        {
                                            impactedIndicator_PDI.Add(module_impacts_1[j]);
                                        }
                                    }
                                    else
                                    {
                                        impactedIndicator_PDI.Add(module_impacts_1[j]);
                                    }
                                    break;
                                case "PQI":
                                    if (!"".Equals(filterType))
                                    {
                                        if (loadedIndicators.Count > 0 && loadedIndicators.Contains(module_impacts_1[j]))
                                        {
                                            impactedIndicator_PQI.Add(module_impacts_1[j]);
                                        }
                                    }
                                    else
                                    {
                                        impactedIndicator_PQI.Add(module_impacts_1[j]);
                                    }
                                    break;
                                case "PSI":
                                    if (!"".Equals(filterType))
                                    {
                                        if (loadedIndicators.Count > 0 && loadedIndicators.Contains(module_impacts_1[j]))
                                        {
                                            impactedIndicator_PSI.Add(module_impacts_1[j]);
                                        }
                                    }
                                    else
                                    {
                                        impactedIndicator_PSI.Add(module_impacts_1[j]);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Empty buckets become null, so the later checks and the report writers
                        // only need to test for null.
                        module_impacts.IQI = impactedIndicator_IQI.Count > 0 ? impactedIndicator_IQI : null;
                        module_impacts.PDI = impactedIndicator_PDI.Count > 0 ? impactedIndicator_PDI : null;
                        module_impacts.PQI = impactedIndicator_PQI.Count > 0 ? impactedIndicator_PQI : null;
                        module_impacts.PSI = impactedIndicator_PSI.Count > 0 ? impactedIndicator_PSI : null;
                    }
                    // Unfiltered calls keep every row. Filtered calls keep a row only if at least
                    // one bucket survived.
                    if ("".Equals(filterType) || (!"".Equals(filterType) && (module_impacts.IQI != null || module_impacts.PDI != null || module_impacts.PQI != null || module_impacts.PSI != null)))
                    {
                        if (!"".Equals(filterType))
                        {
                            // When filtering, the module list is rebuilt from the surviving
                            // buckets in the order IQI, PDI, PQI, PSI, replacing the column 6
                            // text. A match on NQI alone is therefore listed as PDI.
                            modules.Clear();
                            if (module_impacts.IQI != null) { modules.Add("IQI"); }
                            if (module_impacts.PDI != null) { modules.Add("PDI"); }
                            if (module_impacts.PQI != null) { modules.Add("PQI"); }
                            if (module_impacts.PSI != null) { modules.Add("PSI"); }
                        }
                        // modules and module_impacts are left null when column 7 is null, and the
                        // writers render that as empty cells.
                        list.Add(new AdvancedReportVariable
                        {
                            target_column = target_column,
                            affected_rows = affected_rows,
                            modules = !Reader.IsDBNull(7) ? modules : null,
                            module_impacts = !Reader.IsDBNull(7) ? module_impacts : null,
                            error_msg = error_msg,
                            warnings = new Warnings
                            {
                                indicator_logic = indicator_logic,
                                risk_adjustment = risk_adjustment,
                            }
                        });
                    }
                }
                Reader.Close();
                DBConn.Close();

                // The cache is replaced only on success. A SqlException leaves the earlier list in
                // place.
                VarsList = list;
                return new { success = true, list };
            }
            catch (SqlException ex)
            {
                // The error is shown through the global logger and also returned as msg.
                global.Logger.ShowError(ex.Message);
                return new { success = false, msg = ex.Message };
            }
        }

        /// <summary>
        /// Writes the cached list as comma-separated text: two title lines, a blank line, the
        /// header, another blank line, then one line per variable. Every field except the column
        /// name and the count is wrapped in double quotes when it has a value, so the commas inside
        /// joined lists stay within one field.
        /// </summary>
        public object SaveAdvancedReportCsv(string fileName)
        {
            if (VarsList == null)
            {
                // Fills VarsList, unfiltered, when nothing is cached; the returned object is
                // ignored.
                GetDataLoadAdvancedReport("", "");
            }

            StringBuilder docString = new StringBuilder();
            docString.AppendLine("Advanced Data Load Report");
            docString.AppendLine("Input File: " + global.options.LoadedInputFilename);
            docString.AppendLine("");
            docString.AppendLine("Column, Records Affected, Modules Impacted, Indicator Impacted, Indicator Logic, System Action");
            docString.AppendLine("");

            foreach (AdvancedReportVariable variableObj in VarsList)
            {
                string target_column = variableObj.target_column;
                int affected_rows = variableObj.affected_rows;
                string modules = variableObj.modules != null ? "\"" + String.Join(", ", variableObj.modules) + "\"" : "";
                string moduleImpacts = "";
                // Indicator groups are joined in the order IQI, PQI, PDI, PSI, each as a bracketed
                // list. A comma goes between groups only after the first non-empty one, so IQI01
                // and PSI03 give "IQI: [IQI01], PSI: [PSI03]".
                moduleImpacts = variableObj.module_impacts != null && variableObj.module_impacts.IQI != null ? "IQI: [" + string.Join(", ", variableObj.module_impacts.IQI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PQI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PQI: [" + string.Join(", ", variableObj.module_impacts.PQI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PDI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PDI: [" + string.Join(", ", variableObj.module_impacts.PDI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PSI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PSI: [" + string.Join(", ", variableObj.module_impacts.PSI) + "]" : "";
                moduleImpacts = moduleImpacts.Length > 0 ? "\"" + moduleImpacts + "\"" : "";
                // Curly opening and closing quotes become doubled straight quotes, the CSV form of
                // a quote inside a quoted field.
                string indicator_logic = variableObj.warnings.indicator_logic != null ? "\"" + variableObj.warnings.indicator_logic.Replace("“", "\"\"").Replace("”", "\"\"") + "\"" : "";
                string error_msg = variableObj.error_msg != null ? "\"" + variableObj.error_msg.Replace("“", "\"\"").Replace("”", "\"\"") + "\"" : "";
                string tmpStr = target_column + "," + affected_rows + "," + modules + "," + moduleImpacts + "," + indicator_logic + "," + error_msg;
                docString.AppendLine(tmpStr);
            }

            try
            {
                // Only the file write is guarded. An existing file is replaced, and the text is
                // written as UTF-8.
                File.WriteAllText(fileName, docString.ToString());
                return new { success = true };
            }
            catch (Exception ex)
            {
                return new { success = false, msg = ex.Message };
            }
        }

        /// <summary>
        /// Writes the cached list as indented JSON with Name, Input File and a Columns object keyed
        /// by each target column. Values are plain strings without the CSV wrapping quotes. Curly
        /// quotes are still turned into doubled straight quotes, which the serializer then escapes.
        /// </summary>
        public object SaveAdvancedReportJson(string fileName)
        {
            if (VarsList == null)
            {
                GetDataLoadAdvancedReport("", "");
            }

            Newtonsoft.Json.Linq.JObject docObject = new Newtonsoft.Json.Linq.JObject();
            docObject["Name"] = "Advanced Data Load Report";
            docObject["Input File"] = global.options.LoadedInputFilename;
            Newtonsoft.Json.Linq.JObject columns = new Newtonsoft.Json.Linq.JObject();
            foreach (AdvancedReportVariable variableObj in VarsList)
            {
                Newtonsoft.Json.Linq.JObject itemObj = new Newtonsoft.Json.Linq.JObject();
                itemObj["Records Affected"] = variableObj.affected_rows;
                itemObj["Modules Impacted"] = variableObj.modules != null ? String.Join(", ", variableObj.modules) : "";
                string moduleImpacts = "";
                moduleImpacts = variableObj.module_impacts != null && variableObj.module_impacts.IQI != null ? "IQI: [" + string.Join(", ", variableObj.module_impacts.IQI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PQI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PQI: [" + string.Join(", ", variableObj.module_impacts.PQI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PDI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PDI: [" + string.Join(", ", variableObj.module_impacts.PDI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PSI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PSI: [" + string.Join(", ", variableObj.module_impacts.PSI) + "]" : "";
                // Unlike the CSV writer, this does not wrap the joined text in quotes; the line
                // leaves the value unchanged.
                moduleImpacts = moduleImpacts.Length > 0 ? moduleImpacts : "";
                itemObj["Indicator Impacted"] = moduleImpacts;
                itemObj["Indicator Logic"] = variableObj.warnings.indicator_logic != null ? variableObj.warnings.indicator_logic.Replace("“", "\"\"").Replace("”", "\"\"") : "";
                itemObj["System Action"] = variableObj.error_msg != null ? variableObj.error_msg.Replace("“", "\"\"").Replace("”", "\"\"") : "";
                // JObject.Add throws when the same target column appears twice, and that exception
                // falls outside the try below.
                columns.Add(variableObj.target_column, itemObj);
            }
            docObject["Columns"] = columns;

            string lJSON = Newtonsoft.Json.JsonConvert.SerializeObject(docObject, Newtonsoft.Json.Formatting.Indented);

            try
            {
                File.WriteAllText(fileName, lJSON);
                return new { success = true };
            }
            catch (Exception ex)
            {
                return new { success = false, msg = ex.Message };
            }
        }

        /// <summary>
        /// Writes the cached list as a PDF: two title paragraphs, a blank paragraph, and a
        /// six-column table with a header row followed by one row per variable. Unlike the text
        /// writers, this method also catches failures that occur while loading the list.
        /// </summary>
        public object SaveAdvancedReportPDF(string fileName)
        {
            try
            {
                if (VarsList == null)
                {
                    GetDataLoadAdvancedReport("", "");
                }

                MemoryStream ms = new MemoryStream();
                Document document = new Document();
                // The writer streams straight into a new file at fileName, replacing any existing
                // file.
                PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(fileName, FileMode.Create));
                document.Open();
                // One 9-point font is used for the titles and every cell. The blank spacer
                // paragraph uses the default font.
                Font font = new Font();
                font.Size = 9;
                document.Add(new Paragraph("Advanced Data Load Report", font));
                document.Add(new Paragraph("Input File: " + global.options.LoadedInputFilename, font));
                document.Add(new Paragraph(" "));

                // Create a table with 6 columns
                PdfPTable table = new PdfPTable(6);
                table.WidthPercentage = 100;

                // Add table headers
                table.AddCell(new Phrase("Column", font));
                table.AddCell(new Phrase("Records Affected", font));
                table.AddCell(new Phrase("Modules Impacted", font));
                table.AddCell(new Phrase("Indicator Impacted", font));
                table.AddCell(new Phrase("Indicator Logic", font));
                table.AddCell(new Phrase("System Action", font));

                // Add column data
                foreach (AdvancedReportVariable variableObj in VarsList)
                {
                    // Cells are placed left to right and start a new row after six, so each
                    // variable must add exactly six cells in header order.
                    PdfPCell cell1 = new PdfPCell(new Phrase(variableObj.target_column, font));
                    table.AddCell(cell1);
                    PdfPCell cell2 = new PdfPCell(new Phrase(variableObj.affected_rows.ToString(), font));
                    table.AddCell(cell2);
                    string modules = variableObj.modules != null ? String.Join(", ", variableObj.modules) : "";
                    PdfPCell cell3 = new PdfPCell(new Phrase(modules, font));
                    table.AddCell(cell3);
                    string moduleImpacts = "";
                    moduleImpacts = variableObj.module_impacts != null && variableObj.module_impacts.IQI != null ? "IQI: [" + string.Join(", ", variableObj.module_impacts.IQI) + "]" : "";
                    moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PQI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PQI: [" + string.Join(", ", variableObj.module_impacts.PQI) + "]" : "";
                    moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PDI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PDI: [" + string.Join(", ", variableObj.module_impacts.PDI) + "]" : "";
                    moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PSI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PSI: [" + string.Join(", ", variableObj.module_impacts.PSI) + "]" : "";
                    moduleImpacts = moduleImpacts.Length > 0 ? moduleImpacts : "";
                    PdfPCell cell4 = new PdfPCell(new Phrase(moduleImpacts, font));
                    table.AddCell(cell4);
                    PdfPCell cell5 = new PdfPCell(new Phrase(variableObj.warnings.indicator_logic != null ? variableObj.warnings.indicator_logic.Replace("“", "\"\"").Replace("”", "\"\"") : "", font));
                    table.AddCell(cell5);
                    PdfPCell cell6 = new PdfPCell(new Phrase(variableObj.error_msg != null ? variableObj.error_msg.Replace("“", "\"\"").Replace("”", "\"\"") : "", font));
                    table.AddCell(cell6);
                }
                // Relative widths 15:10:10:35:30:20 sum to 120, so the Indicator Impacted column
                // takes 35/120 of the page width.
                table.SetWidths(new float[] { 15, 10, 10, 35, 30, 20 });

                // Add table to document
                document.Add(table);
                // Closing the document writes the table out to the file; the writer is closed
                // after it.
                document.Close();
                writer.Close();
                return new { success = true };
            }
            catch (Exception ex)
            {
                return new { success = false, msg = ex.Message };
            }
        }

        /// <summary>
        /// Builds the report through Excel automation, so Excel must be installed where this runs.
        /// Rows 1 and 2 hold titles merged across columns A to D, row 3 stays blank, row 4 holds
        /// the headers, and data starts at row 5.
        /// </summary>
        public object SaveAdvancedReportExcel(string fileName)
        {
            try
            {
                if (VarsList == null)
                {
                    GetDataLoadAdvancedReport("", "");
                }

                Excel.Application excelApp = new Excel.Application();

                // Create a new Excel workbook
                Excel.Workbook workbook = excelApp.Workbooks.Add(Type.Missing);
                Excel.Worksheet worksheet = workbook.ActiveSheet;

                // Create a new DataTable
                DataTable dataTable = new DataTable();
                // A six-column DataTable stages the rows before they are copied into a plain array
                // for Excel.
                for (int i = 0; i < 6; i++)
                {
                    dataTable.Columns.Add(new DataColumn());
                }

                // Add header text to the Excel worksheet  (A1:D1) & A2:D2
                worksheet.get_Range("A1:D1", Type.Missing).Merge(Type.Missing);
                worksheet.get_Range("A2:D2", Type.Missing).Merge(Type.Missing);
                worksheet.Cells[1, 1] = "Advanced Data Load Report";
                worksheet.Cells[2, 1] = "Input File: " + global.options.LoadedInputFilename;

                // Add headers to the Excel worksheet
                worksheet.Cells[4, 1] = "Column";
                worksheet.Cells[4, 2] = "Records Affected";
                worksheet.Cells[4, 3] = "Modules Impacted";
                worksheet.Cells[4, 4] = "Indicator Impacted";
                worksheet.Cells[4, 5] = "Indicator Logic";
                worksheet.Cells[4, 6] = "System Action";

                // Add data to the Excel worksheet
                int rowCount = 0;
                foreach (AdvancedReportVariable variableObj in VarsList)
                { 
                    // Values follow the header order of row 4. The count stays an integer, so
                    // Excel stores it as a number rather than text.
                    object[] arrObj = new object[6];
                    arrObj[0] = variableObj.target_column;
                    arrObj[1] = variableObj.affected_rows;
                    arrObj[2] = variableObj.modules != null ? String.Join(", ", variableObj.modules) : "";
                    string moduleImpacts = "";
                    moduleImpacts = variableObj.module_impacts != null && variableObj.module_impacts.IQI != null ? "IQI: [" + string.Join(", ", variableObj.module_impacts.IQI) + "]" : "";
                    moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PQI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PQI: [" + string.Join(", ", variableObj.module_impacts.PQI) + "]" : "";
                    moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PDI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PDI: [" + string.Join(", ", variableObj.module_impacts.PDI) + "]" : "";
                    moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PSI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PSI: [" + string.Join(", ", variableObj.module_impacts.PSI) + "]" : "";
                    moduleImpacts = moduleImpacts.Length > 0 ? moduleImpacts : "";
                    arrObj[3] = moduleImpacts;
                    arrObj[4] = variableObj.warnings.indicator_logic != null ? variableObj.warnings.indicator_logic.Replace("“", "\"\"").Replace("”", "\"\"") : "";
                    arrObj[5] = variableObj.error_msg != null ? variableObj.error_msg.Replace("“", "\"\"").Replace("”", "\"\"") : "";
                    dataTable.Rows.Add(arrObj);
                    // rowCount ends equal to the number of cached variables and sizes both the
                    // array and the target range.
                    rowCount++;
                }

                // Set the column widths
                worksheet.Columns["A:A"].ColumnWidth = 20;
                worksheet.Columns["B:B"].ColumnWidth = 20;
                worksheet.Columns["C:C"].ColumnWidth = 20;
                worksheet.Columns["D:D"].ColumnWidth = 60;
                worksheet.Columns["E:E"].ColumnWidth = 40;
                worksheet.Columns["F:F"].ColumnWidth = 20;

                // Create a two-dimensional array
                object[,] dataArray = new object[rowCount, 6];
                // Copies every staged cell into the array by row and column index.
                for (int row = 0; row < dataTable.Rows.Count; row++)
                {
                    for (int col = 0; col < dataTable.Columns.Count; col++)
                    {
                        dataArray[row, col] = dataTable.Rows[row][col];
                    }
                }

                // Copy the two-dimensional array to the Excel worksheet
                worksheet.Range[worksheet.Cells[5, 1], worksheet.Cells[rowCount + 4, 6]].Value2 = dataArray;

                // Set text alignment for all cells
                worksheet.UsedRange.Cells.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
                // Formatting applies to UsedRange, so titles, headers and data all get left
                // alignment, vertical centring and wrapping.
                worksheet.UsedRange.Cells.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                worksheet.UsedRange.Cells.WrapText = true;

                // Save the Excel workbook
                if (workbook != null)
                {
                    // Turning alerts off lets SaveAs replace an existing file without Excel
                    // prompting. The block below then writes the sheet; with three variables the
                    // data range is A5:F7, that is, rows 5 to 3 + 4.
                    excelApp.DisplayAlerts = false;
                    workbook.SaveAs(fileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }

                // Close the Excel workbook
                workbook.Close(Type.Missing, Type.Missing, Type.Missing);

                // Release the Excel objects
                if (Marshal.IsComObject(workbook)) { Marshal.ReleaseComObject(workbook); Marshal.ReleaseComObject(excelApp); }
                return new { success = true };
            }
            catch (Exception ex)
            {
                return new { success = false, msg = ex.Message };
            }
        }


        /// <summary>
        /// Uses the same layout and quoting as the CSV writer, with tabs in place of commas. Fields
        /// are still wrapped in double quotes, and curly quotes still become doubled straight
        /// quotes.
        /// </summary>
        public object SaveAdvancedReportTsv(string fileName)
        {
            if (VarsList == null)
            {
                GetDataLoadAdvancedReport("", "");
            }

            StringBuilder docString = new StringBuilder();
            docString.AppendLine("Advanced Data Load Report");
            docString.AppendLine("Input File: " + global.options.LoadedInputFilename);
            docString.AppendLine("");
            docString.AppendLine("Column\tRecords Affected\tModules Impacted\tIndicator Impacted\tIndicator Logic\tSystem Action");
            docString.AppendLine("");

            foreach (AdvancedReportVariable variableObj in VarsList)
            {
                string target_column = variableObj.target_column;
                int affected_rows = variableObj.affected_rows;
                // The module list keeps its comma-and-space separators inside the quoted field.
                string modules = variableObj.modules != null ? "\"" + String.Join(", ", variableObj.modules) + "\"" : "";
                string moduleImpacts = "";
                moduleImpacts = variableObj.module_impacts != null && variableObj.module_impacts.IQI != null ? "IQI: [" + string.Join(", ", variableObj.module_impacts.IQI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PQI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PQI: [" + string.Join(", ", variableObj.module_impacts.PQI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PDI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PDI: [" + string.Join(", ", variableObj.module_impacts.PDI) + "]" : "";
                moduleImpacts += variableObj.module_impacts != null && variableObj.module_impacts.PSI != null ? (moduleImpacts.Length > 0 ? ", " : "") + "PSI: [" + string.Join(", ", variableObj.module_impacts.PSI) + "]" : "";
                moduleImpacts = moduleImpacts.Length > 0 ? "\"" + moduleImpacts + "\"" : "";
                string indicator_logic = variableObj.warnings.indicator_logic != null ? "\"" + variableObj.warnings.indicator_logic.Replace("“", "\"\"").Replace("”", "\"\"") + "\"" : "";
                string error_msg = variableObj.error_msg != null ? "\"" + variableObj.error_msg.Replace("“", "\"\"").Replace("”", "\"\"") + "\"" : "";
                // The column name and count are written bare. The other four fields may be empty
                // strings, which leaves adjacent tabs.
                string tmpStr = target_column + "\t" + affected_rows + "\t" + modules + "\t" + moduleImpacts + "\t" + indicator_logic + "\t" + error_msg;
                docString.AppendLine(tmpStr);
            }

            try
            {
                // Follows the same write rules as the CSV writer: only this step is guarded, and
                // an existing file is replaced.
                File.WriteAllText(fileName, docString.ToString());
                return new { success = true };
            }
            catch (Exception ex)
            {
                return new { success = false, msg = ex.Message };
            }
        }
    }
}
