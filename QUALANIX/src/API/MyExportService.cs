/*
 * Manages the list of saved exports through Business.MyExport.GetInstance. It lists them in full
 * or filtered, sorted and paged, saves the posted body, deletes an entry, and opens a file or its
 * folder. Missing values are defaulted rather than rejected: filter and sort become empty strings,
 * page becomes 1, and paths become null. Only SaveMyExportList checks the body itself, answering
 * with OK = false when it is absent.
 */
using System;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class MyExportService
    {
        [QualanixAPI(SkipRecording = true)]
        public object GetMyExportList()
        {
            return Business.MyExport.GetInstance().GetReportList();
        }

        [QualanixAPI(SkipRecording = true)]
        public object GetMyExportListWithKeys(JObject postParams)
        {
            Business.MyExport bz = Business.MyExport.GetInstance();
            string filter = "";
            string sortType = "";
            // These defaults apply when the body or a key is missing, so the plain call reaches
            // GetReportListWithKeys as ("", "", 1).
            int page = 1;
            if (postParams!=null)
            {
                filter = postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                sortType = postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                // The page is read as an int, so a value that Json.NET cannot convert to int
                // throws instead of falling back to 1.
                page = postParams.GetValue("page", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("page", StringComparison.OrdinalIgnoreCase).Value<int>() : 1;
                
            }
            return bz.GetReportListWithKeys(filter, sortType, page);
        }

        [QualanixAPI]
        public object SaveMyExportList(JObject postParams)
        {
            Business.MyExport bz = Business.MyExport.GetInstance();
            if (postParams != null)
            {
                // The whole body is forwarded, not one key, so SaveToFile alone decides which
                // fields it uses.
                return bz.SaveToFile(postParams);
            }
            return new { OK = false, Message = "Missing Parameters!" };
        }

        [QualanixAPI(SkipRecording = true)]
        public object DeleteFromFile(JObject postParams)
        {
            Business.MyExport bz = Business.MyExport.GetInstance();

            // The path stays null, not "", when the body or key is missing, and DeleteFromFile
            // receives that null.
            string filePath = null;
            if (postParams != null)
            {
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            }

            return bz.DeleteFromFile(filePath);
        }

        [QualanixAPI(SkipRecording = true)]
        public object OpenFile(JObject postParams)
        {
            Business.MyExport bz = Business.MyExport.GetInstance();

            string filePath = null;
            if (postParams != null)
            {
                // As for deletion, a missing filePath reaches OpenFile as null.
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            }

            return bz.OpenFile(filePath);
        }

        [QualanixAPI(SkipRecording = true)]
        public object OpenFolder(JObject postParams)
        {
            Business.MyExport bz = Business.MyExport.GetInstance();

            string filePath = null;
            if (postParams != null)
            {
                // OpenFolder receives the file's path, not a folder path, and gets null when the
                // key is missing.
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            }

            return bz.OpenFolder(filePath);
        }
    }
}
