#region

using QUALANIX.Business;
using static QUALANIX.FileImportProcess.WDataLoad;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

#endregion

namespace QUALANIX.API
{
    [QualanixService]
    public class DataLoaderService
    {
        /// <summary>
        ///     Starts the data load.
        /// </summary>
        [QualanixAPI]
        [QualanixAIPBackground(ProgressAPI = "GetStatus")]
        public bool StartDataLoad()
        {
            return DataLoader.GetInstance().StartDataLoad();
        }


        /// <summary>
        ///     Retrieve the status of the current state of the data loader.
        /// </summary>
        /// <returns></returns>
        [QualanixAPI(SkipRecording = true)]
        [QualanixAPIProgressStatus(ProgressPercent = "ProgressPct")]
        public GetStatusResult GetStatus()
        {
            return DataLoader.GetInstance().GetStatus();
        }

        /// <summary>
        ///     Performs the interrupt command of the current loading process of the data loader.
        /// </summary>
        [QualanixAPI]
        public object Cancel()
        {
            return DataLoader.GetInstance().Cancel();
        }

        /// <summary>
        ///     Gets a summary report of the data load final result.
        /// </summary>
        /// <returns></returns>
        [QualanixAPI]
        public object GetDataLoadReport()
        {
            return DataLoader.GetInstance()
                             .GetDataLoadReport();
        }

        /// <summary>
        ///     Gets the data load advanced report.
        /// </summary>
        /// <returns></returns>
        [QualanixAPI]
        public object GetDataLoadAdvancedReport(JObject postParams)
        {
            DataLoader dl = DataLoader.GetInstance();
            if (postParams != null)
            {
                JToken filterType = postParams.GetValue("filterType", StringComparison.OrdinalIgnoreCase);
                JToken filterValue = postParams.GetValue("filterValue", StringComparison.OrdinalIgnoreCase);

                if (filterType != null)
                {
                    string fValue = filterValue != null ? filterValue.Value<string>() : "";
                    return dl.GetDataLoadAdvancedReport(filterType.Value<string>(), fValue);
                }
            }
            return dl.GetDataLoadAdvancedReport("", "");
        }

        /// <summary>
        ///     Export the data load advanced report to that particular file name specified from the user.
        /// </summary>
        /// <param name="postParams"></param>
        [QualanixAPI]
        public object SaveDataLoadAdvancedReport(JObject postParams)
        {
            DataLoader dl = DataLoader.GetInstance();
            if (postParams != null)
            {
                JToken fileName = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                string ext = fileName != null ? Path.GetExtension(fileName.ToString()) : "";
                if (fileName != null)
                {
                    if (ext == ".csv")
                        return dl.SaveAdvancedReportCsv(fileName.Value<string>());
                    if (ext == ".xlsx")
                        return dl.SaveAdvancedReportExcel(fileName.Value<string>());
                    if (ext == ".pdf")
                        return dl.SaveAdvancedReportPDF(fileName.Value<string>());
                    if (ext == ".json")
                        return dl.SaveAdvancedReportJson(fileName.Value<string>());
                    if (ext == ".tsv")
                        return dl.SaveAdvancedReportTsv(fileName.Value<string>());
                }

            }
            return dl.SaveAdvancedReportCsv("");
        }
    }
}
