/*
 * Reads the mapping-check variables, and saves either all of them or the "Recommand" set to the
 * path in FileFullName, through Business.MappingCheck.GetInstance. Both save methods still call
 * the business object when the body or key is missing, passing an empty string instead of failing
 * here.
 */
using System;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class MappingCheckService
    {
        [QualanixAPI]
        public object GetMappingCheckVars()
        {
            return Business.MappingCheck.GetInstance().GetMappingCheckVariables();
        }

        [QualanixAPI]
        public object SaveMappingCheckAllVars(JObject postParams)
        {
            Business.MappingCheck bz = Business.MappingCheck.GetInstance();
            if (postParams != null)
            {
                JToken FileFullName = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                if (FileFullName != null)
                {
                    // A key that is present but holds JSON null passes null here, not the empty
                    // string used for a missing key.
                    return bz.SaveMappingCheckAllVars(FileFullName.Value<string>());
                }
            }
            // A missing body or key falls through to an empty path, so the business method handles
            // that case.
            return bz.SaveMappingCheckAllVars("");
        }

        [QualanixAPI]
        public object SaveMappingCheckRecommandVars(JObject postParams)
        {
            Business.MappingCheck bz = Business.MappingCheck.GetInstance();
            if (postParams != null)
            {
                JToken FileFullName = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                if (FileFullName != null)
                {
                    // Same lookup as the all-variables save; only the business method called
                    // differs.
                    return bz.SaveMappingCheckRecommandVars(FileFullName.Value<string>());
                }
            }
            // A missing body or key again sends an empty path.
            return bz.SaveMappingCheckRecommandVars("");
        }

    }
}
