/*
 * Starts, polls and cancels crosswalk preparation on the PrepareCrossWalk instance. StartPrepare
 * runs in the background, and GetStatus is its progress endpoint. The attribute tells the caller
 * to read the result's percentage and exception fields.
 */
using System.Web.Services;
using Newtonsoft.Json.Linq;
using QUALANIX.WebInterface.WebAttribute;
using QUALANIX.Business;

namespace QUALANIX.API
{
    [QualanixService]
    public class PrepareCrossWalkService
    {
        [QualanixAPI]
        [QualanixAIPBackground(ProgressAPI = "GetStatus")]
        public bool StartPrepare()
        {
            return PrepareCrossWalk.GetInstance().StartPrepare();
        }
        [QualanixAPI(SkipRecording = true)]
        [QualanixAPIProgressStatus(ProgressPercent = "percentage", hasError = "exception")]
        public object GetStatus()
        {
            return PrepareCrossWalk.GetInstance().GetStatus();
        }
        [QualanixAPI]
        public object Cancel()
        {
            return PrepareCrossWalk.GetInstance().Cancel();
        }
    }
}
