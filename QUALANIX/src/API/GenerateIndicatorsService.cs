/*
 * Drives indicator generation through Business.GenerateIndicators.GetInstance. SetSelectedModule
 * records which of the four modules (IQI, PSI, PDI, PQI) take part. StartGeneration is declared as
 * a background call whose progress the page polls through GetStatus. CancelGeneration asks the
 * same instance to stop. Every result comes straight from the business object.
 */
using System;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class GenerateIndicatorsService
    {
        [QualanixAPI(SkipRecording = true)]
        public object GetModuleStatus()
        {
            return Business.GenerateIndicators.GetInstance().GetModuleStatus();
        }

        [QualanixAPI]
        public bool SetSelectedModule(JObject postParams)
        {
            var IQIModuleSelected = postParams.GetValue("IQIModuleSelected", StringComparison.OrdinalIgnoreCase);
            var PSIModuleSelected = postParams.GetValue("PSIModuleSelected", StringComparison.OrdinalIgnoreCase);
            var PDIModuleSelected = postParams.GetValue("PDIModuleSelected", StringComparison.OrdinalIgnoreCase);
            var PQIModuleSelected = postParams.GetValue("PQIModuleSelected", StringComparison.OrdinalIgnoreCase);
            // All four flags must be present. If even one is missing, nothing is passed on and
            // false is returned, so the selection is never partly updated.
            if(IQIModuleSelected == null || PSIModuleSelected == null || PDIModuleSelected == null || PQIModuleSelected == null)
            {
                return false;
            }
            Business.GenerateIndicators.GetInstance().SetSelectedModule(IQIModuleSelected.Value<bool>(), PSIModuleSelected.Value<bool>(), PDIModuleSelected.Value<bool>(), PQIModuleSelected.Value<bool>());
            // True only confirms that the four flags were handed over; it says nothing about
            // whether a later generation succeeds.
            return true;
        }

        [QualanixAPI]
        [QualanixAIPBackground(ProgressAPI = "GetStatus")]
        public bool StartGeneration()
        {
            return Business.GenerateIndicators.GetInstance().StartGeneration();
        }

        [QualanixAPI]
        public bool CancelGeneration()
        {
            return Business.GenerateIndicators.GetInstance().CancelGeneration();
        }

        [QualanixAPI(SkipRecording = true)]
        [QualanixAPIProgressStatus]
        public object GetStatus()
        {
            return Business.GenerateIndicators.GetInstance().GetStatus();
        }
    }
}
