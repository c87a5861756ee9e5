/*
 * Exposes the DataCheck singleton's report as one parameterless endpoint, passing the result
 * through unchanged.
 */
#region

using QUALANIX.Business;
using QUALANIX.WebInterface.WebAttribute;

#endregion

namespace QUALANIX.API
{
    [QualanixService]
    public class DataCheckService
    {
        /// <summary>
        ///     Retrieves the Data Check report.
        /// </summary>
        [QualanixAPI]
        public object GetReport()
        {
            return DataCheck.GetInstance().GetReport();
        }
    }
}
