/*
 * Routes the export screens' calls to Business.ExportFunc, fetching it through GetInstance on
 * every call. ExportData runs as a background call, and the page follows its progress through
 * GetExportDataStatus, whose percentComplete field the attribute names. ExportMap saves a map, and
 * GetSaveMapStatus reads the map status from an instance fetched the same way. The four report
 * methods read an output path from the body, and the code-set report also reads a type name and a
 * set name. Each value defaults to an empty string when absent, so those methods never fail for
 * missing input.
 */
using System;
using System.Collections.Generic;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class ExportFuncServices : Object
    {
        [QualanixAPI]
        public object GetExportDataOptions()
        {
            return Business.ExportFunc.GetInstance().GetExportDataOptions();
        }

        /// <summary>
        /// The progress endpoint named here, GetExportDataStatus, gets its exporter from the same
        /// ExportFunc.GetInstance call used below.
        /// </summary>
        [QualanixAPI(hasError = "isError")]
        [QualanixAIPBackground(ProgressAPI = "GetExportDataStatus")]
        public object ExportData(JObject postParams)
        {
            Business.ExportFunc bz = Business.ExportFunc.GetInstance();
            // Both the body and an exactly spelled "Options" key must be present, because the
            // indexer matches case-sensitively, unlike the GetValue lookups elsewhere. The key's
            // properties become a string-to-object dictionary that is passed on as is.
            Dictionary<string, object> options = postParams["Options"].ToObject<Dictionary<string, object>>();
            object result = bz.ExportData(options);

            return result;
        }

        [QualanixAPI(SkipRecording = true)]
        [QualanixAPIProgressStatus(ProgressPercent = "percentComplete")]
        public object GetExportDataStatus()
        {
            object result = Business.ExportFunc.GetInstance().GetExportDataStatus();
            return result;
        }


        [QualanixAPI]
        public object GetExportMappingOptions()
        {
            return Business.ExportFunc.GetInstance().GetExportMappingOptions();
        }


        [QualanixAPI]
        public object ExportMap(JObject postParams)
        {
            Business.ExportFunc bz = Business.ExportFunc.GetInstance();
            // Same requirement as ExportData: the body must have an "Options" key with this exact
            // spelling. Its properties become the dictionary given to SaveMap.
            Dictionary<string, object> options = postParams["Options"].ToObject<Dictionary<string, object>>();
            object result = bz.SaveMap(options);

            return result;
        }

        [QualanixAPI(SkipRecording = true)]
        public object GetSaveMapStatus()
        {
            object result = Business.ExportFunc.GetInstance().GetExportMapStatus();

            return result;
        }


        [QualanixAPI]
        public BaseModel SaveDataErrorsReport(JObject postParams)
        {
            // The path starts empty, so a missing body or key passes "" on, and
            // SaveDataErrorsReport decides what an empty path means.
            string fullExportFilePath = "";

            if (postParams != null)
            {
                fullExportFilePath = postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }

            return Business.ExportFunc.GetInstance().SaveDataErrorsReport(fullExportFilePath);
        }

        [QualanixAPI]
        public BaseModel SaveDataLoadReport(JObject postParams)
        {
            // A missing body or key again yields "" for the load report's path.
            string fullExportFilePath = "";

            if (postParams != null)
            {
                fullExportFilePath = postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }

            return Business.ExportFunc.GetInstance().SaveDataLoadReport(fullExportFilePath);
        }

        [QualanixAPI]
        public BaseModel SaveQuickReport(JObject postParams)
        {
            // The quick report follows the same rule: no body or no key means an empty path.
            string fullExportFilePath = "";

            if (postParams != null)
            {
                fullExportFilePath = postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }

            return Business.ExportFunc.GetInstance().SaveQuickReport(fullExportFilePath);
        }

        [QualanixAPI]
        public BaseModel SaveCodeSetReport(JObject postParams)
        {
            // All three values default to "" on their own, so any subset of them may be missing
            // from the body without an error here.
            string fullExportFilePath = "";
            string setTypeName = "";
            string setName = "";

            if (postParams != null)
            {
                fullExportFilePath = postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fullExportFilePath", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                setTypeName = postParams.GetValue("setTypeName", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("setTypeName", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                setName = postParams.GetValue("setName", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("setName", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }

            return Business.ExportFunc.GetInstance().SaveCodeSetReport(fullExportFilePath, setTypeName, setName);
        }
    }
}
