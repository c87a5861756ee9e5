/*
 * Reads and saves the session log through the static Logger class. GetLoggerHtml is excluded from
 * recording.
 */
using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;

namespace QUALANIX.API
{
    [QualanixService]
    public class SessionLogService
    {
        [QualanixAPI(SkipRecording = true)]
        public object GetLoggerHtml(int strIndex)
        {
            return Logger.GetLoggerHtml(strIndex);
        }

        [QualanixAPI]
        public object SaveSessionLog(JObject postParams)
        {
            // Get file name to save the file
            if (postParams != null)
            {
                JToken value = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);

                // A key that is present is passed through even when its JSON value is null. Only a
                // null body or a missing key falls back to an empty name.
                if (value != null)
                {
                    // Try with FileFullName key.
                    return Logger.SaveSessionLog(value.Value<string>());
                }
            }

            return Logger.SaveSessionLog("");
            
        }
    }
}
