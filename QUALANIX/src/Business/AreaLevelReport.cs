/*
 * Exposes the area-level report operations as one shared object, and each public method forwards
 * to the inherited ReportGenerater overload of the same name with Target.Area as the extra
 * argument. Callers get the object through GetInstance. The first call also sets global.Target to
 * Target.Area, and later calls return the same object without touching that setting.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using QUALANIX.API;
namespace QUALANIX.Business
{
    public class AreaLevelReport : ReportGenerater
    {
        private static AreaLevelReport Instance = null;
        private static object _lock = new object();

        /// <summary>
        /// Creation runs under _lock, so concurrent first calls still build a single instance; both
        /// the null check and the return stay inside the lock.
        /// </summary>
        public static AreaLevelReport GetInstance()
        {
            lock (_lock)
            {
                if (Instance == null)
                {
                    Instance = new AreaLevelReport();
                }
                return Instance;
            }
        }
        /// <summary>
        /// Private, so GetInstance is the only way to construct the object; global.Target is set
        /// here once, at first creation, and not on every GetInstance call.
        /// </summary>
        private AreaLevelReport()
        {
            global.Target = Target.Area;
        }

        public object GetIndicators()
        {
            return GetIndicators(Target.Area);
        }

        public object GetQuarters()
        {
            return GetQuarters(Target.Area);
        }

        public bool SetSelectedQuarters(List<JToken> Years)
        {
            return SetSelectedQuarters(Years, Target.Area);
        }

        public bool SelectAllQuarters()
        {
            return SelectAllQuarters(Target.Area);
        }

        public object GetStratifiers()
        {
            return GetStratifiers(Target.Area);
        }

        public bool SetSelectedStratifiers(List<JToken> Stratifiers)
        {
            return SetSelectedStratifiers(Stratifiers, Target.Area);
        }


        public object GetOptions()
        {
            return GetOptions(Target.Area);
        }

        public bool SetOptions(Dictionary<string, Object> options)
        {
            return SetOptions(options, Target.Area);
        }

        public bool  StartGeneration()
        {
            return StartGeneration(Target.Area);
        }

        /// <summary>
        /// Page size, page number and filter pass through unchanged; only the target is fixed.
        /// </summary>
        public object GetReport(int RowsPerPage, int CurrentPage, ReportFilter reportfilter)
        {
            return GetReport(RowsPerPage, CurrentPage, reportfilter, Target.Area);
        }
        public object ExportReport(string fileName)
        {
            return ExportReport(fileName, Target.Area);
        }

        internal object GetIndicatorsFilterList()
        {
            return GetIndicatorsFilterList(Target.Area);
        }      
    }
}
