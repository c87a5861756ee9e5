/*
 * Reads the crosswalk variables from the CrossWalk singleton and saves an edited list sent as
 * JSON, turning null bodies and unparsable data into a success-false object with a message.
 */
#region

using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

#endregion

namespace QUALANIX.API
{
    [QualanixService]
    public class CrossWalkService
    {
        /// <summary>
        ///     Retrieves the list of crosswalk variables.
        /// </summary>
        [QualanixAPI]
        public object GetCrossWalkVars()
        {
            return CrossWalk.GetInstance()
                            .GetCrossWalkVars();
        }

        /// <summary>
        ///     Save the a list of the crosswalk variables.
        /// </summary>
        /// <param name="postParams">The crosswalk data in json</param>
        [QualanixAPI]
        public object SaveCrossWalkVars(JObject postParams)
        {
            if (postParams == null)
            {
                return new { success = false, message = "No data is sent." };
            }

            try
            {
                // The crosswalkData token is re-serialised to text and parsed into a
                // CrossWalkVariables array; if the key is absent, GetValue yields null and
                // ToString throws, which the catch below reports as bad format.
                var cwData = JsonConvert.DeserializeObject<CrossWalkVariables[]>(postParams.GetValue("crosswalkData")
                                                                                           .ToString());
                return CrossWalk.GetInstance()
                                .SaveCrossWalkVars(cwData);
            }
            catch (Exception)
            {
                // Any exception, including one thrown inside SaveCrossWalkVars, returns this same
                // message.
                return new { success = false, message = "Sent data is not in correct format." };
            }
        }
    }
}
