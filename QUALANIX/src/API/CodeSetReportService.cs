/*
 * Wraps CodeSetReport.GetCodeSetReport as an endpoint that requires both a code type and a code
 * set in the posted JSON, and returns a success-false object with a message otherwise.
 */
#region

using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;

#endregion

namespace QUALANIX.API
{
    [QualanixService]
    public class CodeSetReportService
    {

        /// <summary>
        ///     Gets the draw structure with pagination details.
        /// </summary>
        /// <param name="postParams">The code type, the code set and the page.</param>
        /// <returns></returns>
        [QualanixAPI]
        public object GetCodeSetReport(JObject postParams)
        {
            CodeSetReport csprt = CodeSetReport.GetInstance();

            if (postParams != null)
            {
                JToken codeType = postParams.GetValue("codeType", StringComparison.OrdinalIgnoreCase);
                JToken codeSet = postParams.GetValue("codeSet", StringComparison.OrdinalIgnoreCase);
                // Page is optional and defaults to 1; keys match regardless of letter case, e.g.
                // CodeType.
                int page = postParams.GetValue("page", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("page", StringComparison.OrdinalIgnoreCase).Value<int>() : 1;
                if (codeType != null && codeSet != null)
                {
                    return csprt.GetCodeSetReport(codeType.Value<string>(), codeSet.Value<string>(), page);
                }
                // Reached when the body exists but codeType or codeSet is absent; the reply is the
                // same as for a null body.
                return new { success = false, message = "Missing Paramter(s)." };
            }
            return new { success = false, message = "Missing Paramter(s)." };
        }
    }
}
