/*
 * Offers one attribute-discovered service method that sets up a flags object and a PSI indicator
 * object, then returns a fixed string whatever they hold.
 */
using QUALANIX.WebInterface.WebAttribute;
using System.Data.SqlClient;

namespace QUALANIX.API
{
    [QualanixService]
    public class TestService
    {
        [QualanixAPI]
        public object Test()
        {
            RARates.ra_flags rf1 = new RARates.ra_flags();
            rf1.SetRAFlags();
            RARates.PSIIndicatorRA psi1 = new RARates.PSIIndicatorRA("PSI");
            psi1.PSISetModule(2, "PSI", 23, 23);
            return "my test result";
        }
    }
}
