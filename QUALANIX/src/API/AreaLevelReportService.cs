#region

using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#endregion

namespace QUALANIX.API
{
    [QualanixService]
    public class AreaLevelReportService
    {

        /// <summary>
        ///     Get the indicator items of area level report.
        /// </summary>
        /// <returns>A list of indicators</returns>
        [QualanixAPI]
        public object GetIndicators()
        {
            AreaLevelReport arpt = AreaLevelReport.GetInstance();
            // Record user actions
            string api = $"API/{GetType().Name}/{MethodBase.GetCurrentMethod().Name}";
            arpt.RecordApis(Target.Area, api, null, true);

            return arpt.GetIndicators();
        }

        /// <summary>
        ///     Get the selective indicator choices
        /// </summary>
        /// <returns>A list of indicators</returns>
        [QualanixAPI]
        public object GetIndicatorsFilterList()
        {
            return AreaLevelReport.GetInstance().GetIndicatorsFilterList();
        }

        /// <summary>
        ///     Get the selective county choices
        /// </summary>
        /// <returns>A list of counties</returns>
        [QualanixAPI]
        public object GetCountiesFilterList()
        {
            return AreaLevelReport.GetInstance().GetCountiesFilterList();
        }

        /// <summary>
        ///     Receives an array of selected indicators and module numbers from an area report page and sets them.
        /// </summary>
        /// <param name="postParams"></param>
        /// <returns>Boolean representing whether save operation is successful.</returns>
        [QualanixAPI]
        public bool SetSelectedIndicators(JObject postParams)
        {
            AreaLevelReport at = AreaLevelReport.GetInstance();
            List<JToken> indicators = postParams.GetValue("Indicators").ToList();
            List<JToken> modules = postParams.GetValue("Modules").ToList();
            // Record user actions
            string api = $"API/{GetType().Name}/{MethodBase.GetCurrentMethod().Name}";
            at.RecordApis(Target.Area, api, postParams);

            return at.SetSelectedIndicators(indicators, modules);
        }

        /// <summary>
        ///     Gets the quarters.
        /// </summary>
        /// <returns></returns>
        [QualanixAPI]
        public object GetQuarters()
        {
            AreaLevelReport arpt = AreaLevelReport.GetInstance();
            // Record user actions
            string api = $"API/{GetType().Name}/{MethodBase.GetCurrentMethod().Name}";
            arpt.RecordApis(Target.Area, api);

            return arpt.GetQuarters();
        }

        /// <summary>
        ///     Sets the selected quarters from list of selected quarters.
        /// </summary>
        /// <returns>true if quarters is set successfully,false if quarters is not set.</returns>
        [QualanixAPI]
        public bool SetSelectedQuarters(JObject postParams)
        {
            AreaLevelReport arpt = AreaLevelReport.GetInstance();
            var selectedQuarters = postParams.GetValue("Years").ToList();
            string api = $"API/{GetType().Name}/{MethodBase.GetCurrentMethod().Name}";
            arpt.RecordApis(Target.Area, api, postParams);

            return arpt.SetSelectedQuarters(selectedQuarters);
        }

        /// <summary>
        ///     Selects all the quarters.
        /// </summary>
        /// <returns></returns>
        [QualanixAPI]
        public bool SelectAllQuarters()
        {
            AreaLevelReport arpt = AreaLevelReport.GetInstance();
            // Record user actions
            string api = "API/AreaLevelReportService/SelectAllQuarters";
            arpt.RecordApis(Target.Area, api);

            return arpt.SelectAllQuarters();
        }

        /// <summary>
        ///     Gets the list of stratifiers for the area report.
        /// </summary>
        /// <returns>list of stratifiers</returns>
        [QualanixAPI]
        public object GetStratifiers()
        {
            return AreaLevelReport.GetInstance().GetStratifiers();
        }

        /// <summary>
        ///     Shows filter buttons by county.
        /// </summary>
        /// <returns>filter button values</returns>
        [QualanixAPI]
        public object ShowFilterByCounty()
        {
            return AreaLevelReport.GetInstance().IsPraimaryStratifier("County");
        }

        /// <summary>
        ///     Sets the selected stratifiers
        /// </summary>
        /// <param name="postParams">array of stratifiers</param>
        /// <returns>true if stratifiers are saved successfully else false</returns>
        [QualanixAPI]
        public bool SetSelectedStratifiers(JObject postParams)
        {
            AreaLevelReport arpt = AreaLevelReport.GetInstance();
            var selectedStratifiers = postParams.GetValue("SelectedStratifiers").ToList();
            // Record user actions
            string api = $"API/{GetType().Name}/{MethodBase.GetCurrentMethod().Name}";
            arpt.RecordApis(Target.Area, api, postParams);

            return arpt.SetSelectedStratifiers(selectedStratifiers);
        }

        /// <summary>
        ///     Gets the list of available report options.
        /// </summary>
        [QualanixAPI]
        public object GetOptions()
        {
            return AreaLevelReport.GetInstance().GetOptions();
        }

        /// <summary>
        ///     Sets the report options.
        /// </summary>
        /// <param name="postParams">The post parameters in JObject format.</param>
        [QualanixAPI]
        public bool SetOptions(JObject postParams)
        {
            AreaLevelReport arpt = AreaLevelReport.GetInstance();
            var selectedOptions = postParams["Options"].ToObject<Dictionary<string, object>>();
            // Record user actions
            string api = $"API/{GetType().Name}/{MethodBase.GetCurrentMethod().Name}";
            arpt.RecordApis(Target.Area, api, postParams);

            return arpt.SetOptions(selectedOptions);
        }

        /// <summary>
        ///     Starts the report generation.
        /// </summary>
        [QualanixAPI]
        [QualanixAIPBackground(ProgressAPI = "GetGenerationStatus")]
        public bool StartGeneration()
        {
            return AreaLevelReport.GetInstance().StartGeneration();
        }

        /// <summary>
        ///     Gets the status of the report generation.
        /// </summary>
        /// <returns>The generation status.</returns>
        [QualanixAPI(SkipRecording = true)]
        [QualanixAPIProgressStatus(ProgressPercent = "percComplete", hasError = "error")]
        public object GetGenerationStatus()
        {
            return AreaLevelReport.GetInstance().GetGenerationStatus();
        }

        /// <summary>
        ///     Cancels the report generation.
        /// </summary>
        [QualanixAPI]
        public bool CancelGeneration()
        {
            return AreaLevelReport.GetInstance().CancelGeneration();
        }

        /// <summary>
        ///     Gets the report data value.
        /// </summary>
        /// <param name="postParams">The rows per page, the current page and an optional filter.</param>
        /// <returns>list of lines with rows</returns>
        [QualanixAPI]
        public object GetReport(JObject postParams)
        {
            var aReport = postParams["AreaLevelReport"].ToObject<Dictionary<string, object>>();
            ReportFilter aFilter;

            if (aReport.Keys.Contains("Filter"))
            {
                var tFilter = ((JToken)aReport["Filter"]).ToObject<Dictionary<string, object>>();
                aFilter = new ReportFilter
                {
                    Type = (string)tFilter["Type"]
                };
                if (tFilter.Keys.Contains("Module"))
                {
                    aFilter.Module = (string)tFilter["Module"];
                }

                if (tFilter.Keys.Contains("IndicatorNumber"))
                {
                    aFilter.IndicatorNumber = (int)(long)tFilter["IndicatorNumber"];
                }

                if (tFilter.Keys.Contains("CountyFIPS"))
                {
                    aFilter.CountyFIPS = (string)tFilter["CountyFIPS"];
                }

                if (tFilter.Keys.Contains("stratNo"))
                {
                    aFilter.stratNo = (int)(long)tFilter["stratNo"];
                }
            }
            else
            {
                aFilter = new ReportFilter
                {
                    Type = "none"
                };
            }
            return AreaLevelReport.GetInstance().GetReport((int)(long)aReport["RowsPerPage"], (int)(long)aReport["CurrentPage"], aFilter);
        }

        /// <summary>
        ///     Exports the area report to that particular file name specified from the user.
        /// </summary>
        /// <param name="postParams"></param>
        [QualanixAPI]
        public object ExportReport(JObject postParams)
        {
            AreaLevelReport ar = AreaLevelReport.GetInstance();
            if (postParams != null)
            {
                JToken fileName = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                if (fileName != null)
                {
                    return ar.ExportReport(fileName.Value<string>());
                }
            }
            return ar.ExportReport("");
        }

        /// <summary>
        ///     Creates a Template.
        /// </summary>
        [QualanixAPI]
        public object CreateTemplate(JObject postParams)
        {
            AreaLevelReport arpt = AreaLevelReport.GetInstance();

            if (postParams != null)
            {
                string tempName = postParams.GetValue("tempName", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("tempName", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
                string tempDesc = postParams.GetValue("tempDesc", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("tempDesc", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                string fPath = postParams.GetValue("fPath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fPath", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
                bool isOverWrite = postParams.GetValue("isOverwrite", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("isOverwrite", StringComparison.OrdinalIgnoreCase).Value<bool>() : false;
                if (tempName != null)
                {
                    return arpt.CreateTemplate(Target.Area, tempName, tempDesc, fPath, isOverWrite);
                }
            }
            return arpt.CreateTemplate(Target.Area, null, null, null, false);
        }
    }
}
