/*
 * Lists, deletes and runs saved report templates by passing values read from the posted JSON to
 * the object returned by ReportTemplate.GetInstance(). Keys are matched ignoring case, and each
 * absent value falls back to a default before the call, so the business layer gets null or ""
 * rather than the request failing.
 */
using System;

using QUALANIX.Business;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class ReportTemplateService
    {
        [QualanixAPI(SkipRecording = true)]
        public object GetTemplateListKeys(JObject postParams)
        {
            ReportTemplate RTemplate = ReportTemplate.GetInstance();
            String filter = "";
            String sortType = "";
            // Two separate page counters, both defaulting to 1, let the two template lists be
            // paged independently in one request.
            Int32 qualanixPage = 1;
            Int32 customPage = 1;
            if (postParams != null)
            {
                filter = postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase).Value<String>() : "";
                sortType = postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase).Value<String>() : "";
                customPage = postParams.GetValue("custompage", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("custompage", StringComparison.OrdinalIgnoreCase).Value<Int32>() : 1;
                // The posted key "ahrqpage" supplies qualanixPage. A missing or null body leaves
                // both pages at 1, and filter and sort at "".
                qualanixPage = postParams.GetValue("ahrqpage", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("ahrqpage", StringComparison.OrdinalIgnoreCase).Value<Int32>() : 1;
            }
            return RTemplate.GetTemplateListWithKeys(filter, sortType, qualanixPage, customPage);
        }

        //This method will delete template
        //post parameter: filePath
        [QualanixAPI(SkipRecording = true)]
        public object DeleteTemplate(JObject postParams)
        {
            // DeleteTemplate and GetTemplateListKeys are marked SkipRecording, while RunByTemplate
            // is not.
            ReportTemplate RTemplate = ReportTemplate.GetInstance();
            String filePath = null;
            if (postParams != null)
            {
                // When there is no body or no filePath, null rather than an empty string is passed
                // to DeleteTemplate.
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<String>() : null;
            }
            return RTemplate.DeleteTemplate(filePath);
        }

        /// <summary>
        /// Run report by template
        /// </summary>
        [QualanixAPI()]
        public object RunByTemplate(JObject postParams)
        {
            ReportTemplate RTemplate = ReportTemplate.GetInstance();
            String filePath = null;
            if (postParams != null)
            {
                // As in DeleteTemplate, a missing filePath reaches RunByTemplate as null.
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<String>() : null;
            }

            return RTemplate.RunByTemplate(filePath);
        }

    }
}
