/*
 * Reads and saves auto-match data through Business.MapShortCut.GetInstance.
 */
using System.Linq;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class MapShortCutService
    {
        [QualanixAPI]
        public object GetAutoMatchData()
        {
            return Business.MapShortCut.GetInstance().GetAutoMatchData();
        }

        [QualanixAPI]
        public object SaveAutoMatchData(JObject postParams)
        {
            Business.MapShortCut bz = Business.MapShortCut.GetInstance();
            // This GetValue has no StringComparison, so the key must be exactly "automatchdata".
            // The body itself must not be null.
            JToken Jtoken = postParams.GetValue("automatchdata");
            if (Jtoken != null)
            {
                // ToList turns the token's child tokens, such as an array's elements, into the
                // list that is saved.
                return bz.SaveAutoMatchData(Jtoken.ToList());
            }
            else
            {
                // A missing key gives a failure object with OK = false and a message, instead of
                // an exception.
                return new { OK = false, Message = "Missing Values." };
            }
        }
    }
}
