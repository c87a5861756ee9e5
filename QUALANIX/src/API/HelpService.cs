/*
 * Opens the help document at an anchor taken from the posted navAnchor value, and always marks the
 * result as OK.
 */
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;

namespace QUALANIX.API
{
    [QualanixService]
    public class HelpService
    {
        [QualanixAPI(SkipRecording = true)]
        public Models.BaseModel OpenHelpDoc(JObject postParams)
        {
            string navAnchor = "";
            if(postParams != null)
            {
                navAnchor = postParams.GetValue("navAnchor", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("navAnchor", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            var helpInstance = Business.HelpFile.GetInstance();
            // The anchor has its spaces removed and is upper-cased, so "Data Import" becomes
            // "DATAIMPORT". Without a body or key, an empty anchor is passed.
            var result = helpInstance.OpenHelpDoc(navAnchor.Replace(" ", "").ToUpper());
            // ResultCode is overwritten with OK whatever OpenHelpDoc set on it.
            result.ResultCode = Models.EResultCode.OK;
            return result;
        }
    }
}
