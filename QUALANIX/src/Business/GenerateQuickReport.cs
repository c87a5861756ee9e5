using System;

namespace QUALANIX.Business
{
    /// <summary>
    /// Builds the quick report (numerators, denominators and rates of the loaded data) for the
    /// chosen modules, and keeps the last report so that it can be saved.
    /// </summary>
    public class GenerateQuickReport
    {
        private static GenerateQuickReport instance;
        private static LogMsgHandler logHandler;

        /// <summary>
        /// The report last built, or null before the first one.
        /// </summary>
        public QuickReport QuickReport { get; private set; }

        public static GenerateQuickReport GetInstance()
        {
            if (instance == null)
            {
                instance = new GenerateQuickReport();
                logHandler = new LogMsgHandler();
            }
            return instance;
        }

        /// <summary>
        /// Returns the report variables, or success false with the error logged while building.
        /// </summary>
        public object GetQuickReport(bool IQIModuleSelected, bool PSIModuleSelected, bool PDIModuleSelected, bool PQIModuleSelected)
        {
            int countBefore = logHandler.logMsgCount();

            QuickReport report = new QuickReport(true);
            report.checkIQI = IQIModuleSelected;
            report.checkPSI = PSIModuleSelected;
            report.checkPDI = PDIModuleSelected;
            report.checkPQI = PQIModuleSelected;
            report.callreport();
            this.QuickReport = report;

            if (logHandler.isErrorLog(countBefore))
            {
                return new { success = false, msg = logHandler.GetLastErrorMsg() };
            }
            return report.GetQuickReportVars();
        }
    }
}
