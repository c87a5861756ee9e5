/*
 * Converts the posted "Options" object into a string-keyed dictionary and returns what a new
 * Business.GenerateAutomation makes of it. The body and its case-sensitive "Options" key must both
 * be present.
 */
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace QUALANIX.API
{
    [QualanixService]
    public class GenerateAutomationService
    {
        [QualanixAPI(SkipRecording = true)]
        public object RunGenerate(JObject postParams)
        {
            Business.GenerateAutomation bz = new Business.GenerateAutomation();
            Dictionary<string, object> options = postParams["Options"].ToObject<Dictionary<string, object>>();
            return bz.RunGenerate(options);
        }
    }
}
