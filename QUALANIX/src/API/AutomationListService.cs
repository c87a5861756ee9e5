/*
 * Exposes automation-script operations as service endpoints. Each method reads optional fields
 * from the posted JSON, matching keys regardless of letter case, and substitutes defaults when the
 * body or a field is absent. It then forwards the values to the AutomationList singleton, or for
 * recording to a fresh RecordAndPlay object. Listing, uploading, running, reading the run log and
 * saving a recording are separate calls, and this class keeps no state between them.
 */
using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class AutomationListService
    {
        /// <summary>
        ///     Gets the automation file list from The folder
        /// </summary>
        [QualanixAPI(SkipRecording = true)]
        public object GetAutoFiles(JObject postParams)
        {
            AutomationList al = AutomationList.GetInstance();
            string filter = "";
            string sortType = "";
            // Page starts at 1, so a request without a body or without a page field asks for the
            // first page; filter and sort type fall back to empty strings.
            int page = 1;
            if (postParams != null)
            {
                // Each field is looked up twice, once to test for presence and once to read it, so
                // a key sent as Filter or FILTER is accepted too.
                filter = postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                sortType = postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                page = postParams.GetValue("page", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("page", StringComparison.OrdinalIgnoreCase).Value<int>() : 1;
            }
            return al.GetAutoObjFromFile(filter, sortType, page);
        }

        /// <summary>
        ///     Import a selected script file.
        /// </summary>
        [QualanixAPI(SkipRecording = true)]
        public object UploadAutoScript(JObject postParams)
        {
            AutomationList al = AutomationList.GetInstance();
            string filePath = "", fileDescript = "";
            if (postParams != null)
            {
                // A missing path or description reaches UploadAutoScript as an empty string rather
                // than null.
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                fileDescript = postParams.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            return al.UploadAutoScript(filePath, fileDescript);
        }

        /// <summary>
        ///     Runs an automation script.
        /// </summary>
        [QualanixAPI(SkipRecording = true)]
        public void RunAutomationScript(JObject postParams)
        {
            AutomationList al = AutomationList.GetInstance();
            string filePath = "";
            if (postParams != null)
            {
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            // This endpoint returns nothing; GetAutomationRunLog is the separate call that reads
            // the run script log.
            al.RunAutomationScript(filePath);
        }

        /// <summary>
        ///     Gets the run automation script log.
        /// </summary>
        /// <returns></returns>
        [QualanixAPI(SkipRecording = true)]
        public object GetAutomationRunLog()
        {
            return AutomationList.GetInstance().GetRunAutomationScriptLog();
        }

        /// <summary>
        ///     Sets the automation recording status.
        /// </summary>
        /// <param name="postParams">The recording status.</param>
        [QualanixAPI(SkipRecording = true)]
        public object SetRecordingStatus(JObject postParams)
        {
            bool isRecording = false;
            if (postParams != null)
            {
                // An absent body or isRecording field counts as false, so such a request stops
                // recording rather than starting it.
                isRecording = postParams.GetValue("isRecording", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("isRecording", StringComparison.OrdinalIgnoreCase).Value<bool>() : false;
            }

            // A new RecordAndPlay is created on every call, so a start and the later stop go
            // through different instances.
            RecordAndPlay record = new RecordAndPlay();
            if (isRecording)
                record.StartRecording();
            else
                record.StopRecording();

            // The reply echoes the requested flag; it is not read back from the recorder.
            return new { status = isRecording };
        }

        /// <summary>
        ///     Save the recording Apis into automtation file.
        /// </summary>
        /// <param name="postParams">The Automation File Information.</param>
        [QualanixAPI(SkipRecording = true)]
        public object SaveRecordingFile(JObject postParams)
        {
            AutomationList al = AutomationList.GetInstance();
            string fileName = "", fileDescript = "";
            if (postParams != null)
            {
                // As with uploads, a missing name or description becomes an empty string before
                // SaveRecordingFile is called.
                fileName = postParams.GetValue("fileName", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fileName", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                fileDescript = postParams.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            return al.SaveRecordingFile(fileName, fileDescript);
        }

    }
}
