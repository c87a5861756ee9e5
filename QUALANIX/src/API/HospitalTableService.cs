/*
 * Forwards hospital-table calls to Business.HospitalTable.GetInstance. The three calls read the
 * table, load a file described by an options object, and save an edited table. Results return
 * unchanged.
 */
using System.Collections.Generic;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    class HospitalTableService
    {
        [QualanixAPI]
        public object GetHospitalTable()
        {
            return Business.HospitalTable.GetInstance().GetHospitalTable();
        }

        [QualanixAPI]
        public object LoadFile(JObject postParams)
        {
            Business.HospitalTable bz = Business.HospitalTable.GetInstance();
            // The key here is lowercase "options", and the indexer matches case-sensitively, so
            // the page must send exactly that name. A missing key or body throws instead of giving
            // a result.
            Dictionary<string, object> options = postParams["options"].ToObject<Dictionary<string, object>>();
            object result = bz.LoadFile(options);
            return result;
        }

        [QualanixAPI]
        public object SaveHospitalTable(JObject postParams)
        {
            Business.HospitalTable bz = Business.HospitalTable.GetInstance();
            // "table" must be an array of objects. Each object becomes one property-name-to-value
            // dictionary, and the list keeps the array's order.
            List<Dictionary<string, object>> table = postParams["table"].ToObject<List<Dictionary<string, object>>>();
            object result = bz.SaveTable(table);
            return result;
        }

    }
}
