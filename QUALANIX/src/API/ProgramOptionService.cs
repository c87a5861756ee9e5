/*
 * Reads and saves program settings through the ProgramOption instance. GetProgramOptions takes no
 * input. Every other endpoint requires a body with an Options object, converts it to a
 * string-keyed dictionary and passes it to the matching ProgramOption method, whose result becomes
 * the reply. With no body or no Options entry, the indexing or ToObject call throws before
 * ProgramOption is reached.
 */
using System.Web.Services;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using QUALANIX.Business;
using System.Collections.Generic;
using QUALANIX.WinQI.Common;
using System.Data.SqlClient;
using System.Data.Common;

namespace QUALANIX.API
{
    [QualanixService]
    public class ProgramOptionService
    {
        [QualanixAPI]
        public object GetProgramOptions()
        {
            return ProgramOption.GetInstance().GetProgramOptions();
        }

        [QualanixAPI]
        public object TestAndSaveDBSetting(JObject postParams)
        {
            ProgramOption programOption = ProgramOption.GetInstance();
            // ToObject keeps nested JSON as JObject or JArray values and turns whole numbers into
            // long. For example, {"Port": 1433} arrives as a boxed long 1433, not an int.
            var postdata = postParams["Options"].ToObject<Dictionary<string, object>>();
            // The false argument is fixed for this endpoint. Callers cannot set it from the
            // request.
            return programOption.TestAndSaveDBSetting(postdata, false);
        }

        [QualanixAPI]
        public object SaveLoggingeOptions(JObject postParams)
        {
            ProgramOption programOption = ProgramOption.GetInstance();
            var postdata = postParams["Options"].ToObject<Dictionary<string, object>>();
            return programOption.SaveLoggingeOptions(postdata);
        }

        [QualanixAPI]
        public object SavePerformanceOptions(JObject postParams)
        {
            ProgramOption programOption = ProgramOption.GetInstance();
            var postdata = postParams["Options"].ToObject<Dictionary<string, object>>();
            return programOption.SavePerformanceOptions(postdata);
        }

        [QualanixAPI]
        public object SaveOtherSettings(JObject postParams)
        {
            ProgramOption programOption = ProgramOption.GetInstance();
            var postdata = postParams["Options"].ToObject<Dictionary<string, object>>();
            return programOption.SaveOtherSettings(postdata);
        }

        [QualanixAPI]
        public object CreateDatabase(JObject postParams)
        {
            ProgramOption programOption = ProgramOption.GetInstance();
            var postdata = postParams["Options"].ToObject<Dictionary<string, object>>();
            // The same Options dictionary shape serves database creation, so the keys expected
            // here come from CreateDatabase, not from this method.
            return programOption.CreateDatabase(postdata);
        }
    }
}
