/*
 * Builds the quick report from four module flags passed to
 * GenerateQuickReport.GetInstance().GetQuickReport, and declares ReportFilter, the filter object
 * that ProviderLevelReportService.GetReport fills.
 */
using System;

using QUALANIX.Business;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace QUALANIX.API
{
    [QualanixService]
    public class QuickReportService
    {
        [QualanixAPI()]
        public object GetQReport(JObject postParams)
        {
            GenerateQuickReport generator = GenerateQuickReport.GetInstance();
            Boolean IQIModuleSelected = @global.options.IQIModuleGenerated;
            Boolean PSIModuleSelected = @global.options.PSIModuleGenerated;
            Boolean PDIModuleSelected = @global.options.PDIModuleGenerated;
            Boolean PQIModuleSelected = @global.options.PQIModuleGenerated;
            // The global options supply the flags only when no body is posted. Once a body is
            // present, any flag it lacks becomes false instead of keeping the global value. For
            // example, {"psimoduleselected": true} selects PSI alone, because keys are matched
            // ignoring case.
            if (postParams != null)
            {
                JToken IQI = postParams.GetValue("IQIModuleSelected", StringComparison.OrdinalIgnoreCase);
                JToken PSI = postParams.GetValue("PSIModuleSelected", StringComparison.OrdinalIgnoreCase);
                JToken PDI = postParams.GetValue("PDIModuleSelected", StringComparison.OrdinalIgnoreCase);
                JToken PQI = postParams.GetValue("PQIModuleSelected", StringComparison.OrdinalIgnoreCase);
                if (IQI == null)
                    IQIModuleSelected = false;
                else
                    IQIModuleSelected = IQI.Value<Boolean>();

                if (PSI == null)
                    PSIModuleSelected = false;
                else
                    PSIModuleSelected = PSI.Value<Boolean>();

                if (PDI == null)
                    PDIModuleSelected = false;
                else
                    PDIModuleSelected = PDI.Value<Boolean>();

                if (PQI == null)
                    PQIModuleSelected = false;
                else
                    PQIModuleSelected = PQI.Value<Boolean>();
            }
            return generator.GetQuickReport(IQIModuleSelected, PSIModuleSelected, PDIModuleSelected, PQIModuleSelected);
        }

    }

    /// <summary>
    /// GetReport sets Type to "none" when no filter is posted; otherwise it copies Type, and it
    /// copies each other member only if its key is present. Members that are not copied stay at
    /// null or 0.
    /// </summary>
    public class ReportFilter
    {
        public String Type { get; set; }
        public String Module { get; set; }
        public Int32 IndicatorNumber { get; set; }
        public String HospitalID { get; set; }
        public String CountyFIPS { get; set; }
        public Int32 stratNo { get; set; }
    }

}
