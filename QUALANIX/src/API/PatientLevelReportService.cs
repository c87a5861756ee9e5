/*
 * Web API endpoints for the patient level report, each forwarding request fields to the report
 * object from PatientLevelReport.GetInstance. Every handler reads its fields by name, ignoring
 * case, and falls back to defaults when a field or the whole body is missing. The selection,
 * search, paging, sort and module calls change the report and then answer with a flag plus
 * GetAllUIData, so the client redraws from whatever the report now holds. Export-all runs in the
 * background, and ExportAllPatientStatus reports its progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using QUALANIX.Business;
using System.Web;
using System.Web.Services;

namespace QUALANIX.API
{
    [QualanixService]
    public class PatientLevelReportService
    {
        #region Atomic APIs

        [QualanixAPI]
        public object startReportByModule(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            // These global option values apply only when there is no body. Once a body is present,
            // any missing flag becomes false. For example, the body {"IQIModuleSelected": true}
            // selects IQI alone, even if the global options have all four modules generated.
            bool IQIModuleSelected = @global.options.IQIModuleGenerated,
                 PSIModuleSelected = @global.options.PSIModuleGenerated,
                 PDIModuleSelected = @global.options.PDIModuleGenerated,
                 PQIModuleSelected = @global.options.PQIModuleGenerated;

            if(postParams != null)
            {
                var IQIModule = postParams.GetValue("IQIModuleSelected", StringComparison.OrdinalIgnoreCase);
                var PSIModule = postParams.GetValue("PSIModuleSelected", StringComparison.OrdinalIgnoreCase);
                var PDIModule = postParams.GetValue("PDIModuleSelected", StringComparison.OrdinalIgnoreCase);
                var PQIModule = postParams.GetValue("PQIModuleSelected", StringComparison.OrdinalIgnoreCase);
                IQIModuleSelected = IQIModule == null ? false : IQIModule.Value<bool>(); 
                PSIModuleSelected = PSIModule == null ? false : PSIModule.Value<bool>();
                PDIModuleSelected = PDIModule == null ? false : PDIModule.Value<bool>();
                PQIModuleSelected = PQIModule == null ? false : PQIModule.Value<bool>();
            }

            report.startReportByModule(IQIModuleSelected, PSIModuleSelected, PDIModuleSelected, PQIModuleSelected, PDIModuleSelected, null);
            return new { flag = true, uiData = report.GetAllUIData() };
        }

        [QualanixAPI]
        public object GetReportFromFile(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if (postParams != null)
            {
                // A body without filePath passes a null path to the report. The missing-path
                // message is returned only when the whole body is null.
                string filepath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) == null ? null : postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>();
                return report.GetReportFromFile(filepath);
            }
            return new { flag = false, msg = "missing file path" };
        }

        [QualanixAPI]
        public object GetReport(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                
                // The whole body goes to the report unchanged, and GetReport's return value is
                // discarded. The reply is built from the UI data afterwards.
                report.GetReport(postParams);
                return new { flag = true, uiData = report.GetAllUIData() };
            }

            return new { flag = false, msg = "Missing Values." };
        }

        [QualanixAPI]
        public object startPatientReportByDrillDown(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var sortOrderToken = postParams.GetValue("sort_order", StringComparison.OrdinalIgnoreCase);
                var colNameToken = postParams.GetValue("columnName", StringComparison.OrdinalIgnoreCase);
                var cntnumToken = postParams.GetValue("countNum", StringComparison.OrdinalIgnoreCase);
                // All three fields must be present, or the reply is the missing-values message and
                // the report is left untouched.
                if (sortOrderToken != null && colNameToken != null && cntnumToken != null)
                {
                    // The int and string conversions run inside this try. A non-numeric sort_order
                    // or countNum therefore also ends in the "No Data" reply rather than an
                    // exception.
                    try
                    {
                        return report.startReportByReport(sortOrderToken.Value<int>(), colNameToken.Value<string>(), cntnumToken.Value<int>());
                    }
                    catch (Exception)
                    {
                        return new { flag = false, msg = "No Data for Patient Level Report." };
                    }
                }
                else
                {
                    return new { flag = false, msg = "some values are missing." };
                }
            }
            else
            {
                return new { flag = false, msg = "some values are missing." };
            }
        }

        [QualanixAPI]
        public object SelectModule_Change(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var ModuleToken = postParams.GetValue("Module", StringComparison.OrdinalIgnoreCase);
                // With no Module field the report is left unchanged, but the current UI data is
                // still returned with flag true.
                if (ModuleToken != null)
                {
                    report.setModuler(ModuleToken.Value<string>());
                }
            }
            return new { flag = true, uiData = report.GetAllUIData() };
        }

        [QualanixAPI]
        public object SelectIndicator_Change(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var IndicatorToken = postParams.GetValue("Indicator", StringComparison.OrdinalIgnoreCase);
                if (IndicatorToken != null)
                {
                    report.setIndicator(IndicatorToken.Value<string>());
                }
            }
            
            return new { flag = true, uiData = report.GetAllUIData() };
        }

        [QualanixAPI]
        public object SelectRowsPerPage_Change(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var RowsToken = postParams.GetValue("Rows", StringComparison.OrdinalIgnoreCase);
                if (RowsToken != null)
                {
                    // Rows is passed as a string. Turning it into a number is left to
                    // setRowsPerPage.
                    report.setRowsPerPage(RowsToken.Value<string>());
                }
            }
            return new { flag = true, uiData = report.GetAllUIData() };
        }

        [QualanixAPI]
        public object SelectRadioCheckBox(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var RadioToken = postParams.GetValue("Radio", StringComparison.OrdinalIgnoreCase);
                var checkBoxToken = postParams.GetValue("CheckBox", StringComparison.OrdinalIgnoreCase);
                // Radio and CheckBox must both be present. CheckBox is converted to bool, so a
                // value Newtonsoft cannot convert to bool throws here.
                if (RadioToken != null && checkBoxToken != null)
                {
                    report.setRadioCheckBox(RadioToken.Value<string>(), checkBoxToken.Value<bool>());
                }
            }
            
            return new { flag = true, uiData = report.GetAllUIData() };
        }

        [QualanixAPI]
        public object SearchByKey(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var keywordToken = postParams.GetValue("keyword", StringComparison.OrdinalIgnoreCase);
                if (keywordToken != null)
                {
                    // A missing keyword leaves the current search as it is. It is not treated as a
                    // request to clear the search.
                    report.searchRecordByKey(keywordToken.Value<string>());
                }
            }
            
            return new { flag = true, uiData = report.GetAllUIData() };
        }

        [QualanixAPI]
        public object GoToPage(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var pageToken = postParams.GetValue("page", StringComparison.OrdinalIgnoreCase);
                if (pageToken != null)
                {
                    // page must convert to int. Unlike the drill-down handler, this one catches no
                    // conversion error.
                    report.goToPage(pageToken.Value<int>());
                }
            }
            return new { flag = true, uiData = report.GetAllUIData() };
        }

        [QualanixAPI]
        public object ClickColumnHeader(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var columnToken = postParams.GetValue("column", StringComparison.OrdinalIgnoreCase);
                if (columnToken != null)
                {
                    report.clickTableHeader(columnToken.Value<string>());
                }
            }
            
            return new { flag = true, uiData = report.GetAllUIData() };
        }


        #endregion

        [QualanixAPI]
        public object GetCaseDetailsInfo(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if (postParams != null)
            {
                var rowinfile = postParams.GetValue("rowinfile", StringComparison.OrdinalIgnoreCase);
                if (rowinfile != null)
                {
                    // rowinfile is converted to int, and the report's case details are returned as
                    // the whole reply.
                    return report.getCaseDetails(rowinfile.Value<int>());
                }
                return new { flag = false, mgs = "Can not find row in file value." };
            }
            return new { flag = false, mgs = "Can not find row in file value." };
        }

        [QualanixAPI]
        public object GetCaseDetailsXml()
        {
            // This takes no parameters and works on whatever case details the report currently
            // holds.
            return PatientLevelReport.GetInstance().getCaseDetailsInXml();
        }

        [QualanixAPI]
        public object ExportReport(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                var FileFullNameToken = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                if (FileFullNameToken != null)
                {
                    return report.ExportPatientReport(FileFullNameToken.Value<string>());
                }
            }
            // With no body or no FileFullName, an empty name is passed, so the export still runs
            // and the report decides how to handle it.
            return report.ExportPatientReport("");
        }

        [QualanixAPI]
        public object ExportCaseDetailsReport(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if (postParams != null)
            {
                var FileFullNameToken = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                if (FileFullNameToken != null)
                {
                    return report.ExportCaseDetailsReport(FileFullNameToken.Value<string>());
                }
            }
            // As with ExportReport, a missing name is sent as an empty string.
            return report.ExportCaseDetailsReport("");
        }

        [QualanixAPI]
        public object CreateTemplate(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            if(postParams != null)
            {
                // Defaults are null for tempName and fPath, "" for tempDesc and false for
                // isOverwrite.
                string tempName = postParams.GetValue("tempName", StringComparison.OrdinalIgnoreCase) == null ? null : postParams.GetValue("tempName", StringComparison.OrdinalIgnoreCase).Value<string>();
                var tempDesc = postParams.GetValue("tempDesc", StringComparison.OrdinalIgnoreCase) == null ? "" : postParams.GetValue("tempDesc", StringComparison.OrdinalIgnoreCase).Value<string>();
                var fPath = postParams.GetValue("fPath", StringComparison.OrdinalIgnoreCase) == null ? null : postParams.GetValue("fPath", StringComparison.OrdinalIgnoreCase).Value<string>();
                var isOverwrite = postParams.GetValue("isOverwrite", StringComparison.OrdinalIgnoreCase) == null ? false : postParams.GetValue("isOverwrite", StringComparison.OrdinalIgnoreCase).Value<bool>();
                // Only the name is required. Without it, the call below passes null for the
                // description as well, not the "" default read above.
                if (tempName != null)
                {
                    return report.CreateTemplate(tempName, tempDesc, fPath, isOverwrite);
                }
            }
            return report.CreateTemplate(null, null, null, false);
        }

        /// <summary>
        /// This runs as a background operation, with ExportAllPatientStatus named as its progress
        /// endpoint.
        /// </summary>
        [QualanixAPI]
        [QualanixAIPBackground(ProgressAPI = "ExportAllPatientStatus")]
        public object ExportAllPatientReports(JObject postParams)
        {
            PatientLevelReport report = PatientLevelReport.GetInstance();
            var fileName = "";
            string typesString = null;
            string modules = null;
            var types = new List<string>();
            var modulesList = new List<string>();
            bool withExclusions = false;
            if (postParams != null)
            {
                fileName = postParams.GetValue("fileName", StringComparison.OrdinalIgnoreCase) == null ? "" : postParams.GetValue("fileName", StringComparison.OrdinalIgnoreCase).Value<string>();
                typesString = postParams.GetValue("type", StringComparison.OrdinalIgnoreCase) == null ? null : postParams.GetValue("type", StringComparison.OrdinalIgnoreCase).Value<string>();
                if (typesString != null)
                {
                    // A comma list is split without trimming. For example, "a,b" gives ["a","b"],
                    // while "a, b" gives ["a"," b"]. A missing type leaves the list empty.
                    types = typesString.Split(',').ToList();
                }
                modules = postParams.GetValue("modules", StringComparison.OrdinalIgnoreCase) == null ? null : postParams.GetValue("modules", StringComparison.OrdinalIgnoreCase).Value<string>();
                if (modules != null)
                {
                    // Modules are split the same way as types. When the field is absent, an empty
                    // list is passed on.
                    modulesList = modules.Split(',').ToList();
                }
                withExclusions = postParams.GetValue("withExclusions", StringComparison.OrdinalIgnoreCase) == null ? false : postParams.GetValue("withExclusions", StringComparison.OrdinalIgnoreCase).Value<bool>();
            }

            return report.ExportAllPatientReports(modulesList, fileName, types, withExclusions);
        }

        /// <summary>
        /// This endpoint is polled for progress and skips recording, so repeated status calls add
        /// no entries.
        /// </summary>
        [QualanixAPI(SkipRecording = true)]
        [QualanixAPIProgressStatus]
        public object ExportAllPatientStatus()
        {
            return PatientLevelReport.GetInstance().ExportAllStatus();
        }
    }
}
