/*
 * Answers a keep-alive request with the fixed string "ok" and uses no other state.
 */
using QUALANIX.WebInterface.WebAttribute;

namespace QUALANIX.API
{
    [QualanixService]
    public class KeepAliveService
    {
        [QualanixAPI(SkipRecording = true)]
        public object KeepAlive()
        {
            return "ok";
        }
    }
}
