/*
 * Forwards the page's load, first-run and reload requests to Business.Landing.GetInstance and
 * returns its results unchanged. None of them takes parameters, and each is marked SkipRecording.
 */
using QUALANIX.WebInterface.WebAttribute;

namespace QUALANIX.API
{
    [QualanixService]
    public class LandingService
    {
        [QualanixAPI(SkipRecording = true)]
        public object loadPage()
        {
            return Business.Landing.GetInstance().loadApp();
        }

        [QualanixAPI(SkipRecording = true)]
        public object checkFirstRun()
        {
            return Business.Landing.GetInstance().checkFirstRun();
        }

        [QualanixAPI(SkipRecording = true)]
        public object ReLoadPage()
        {
            return Business.Landing.GetInstance().ReLoadPage();
        }
    }
}
