/*
 * Runs a column-value check report through one lazily created shared instance and returns either
 * the report's warnings or, when the run logged an error, the newest log entry's text.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using QUALANIX.Models;
using QUALANIX.FileImportProcess;

namespace QUALANIX.Business
{
   public  class DataCheck
    {
      private static DataCheck checker;
     static  LogMsgHandler logHandler;

        public static DataCheck GetInstance()
        {
            if (checker == null)
            {
                logHandler = new LogMsgHandler();
                checker = new DataCheck();
            }

            return checker;
        }

        public object GetReport()
        {

            // The log count taken before the run lets isErrorLog judge only the messages added by
            // callreport.
            int logcount = logHandler.logMsgCount();
            WCheckColumnValues wdb = new WCheckColumnValues(true);

            wdb.callreport();

            if(logHandler.isErrorLog(logcount))
            {
                return new { result = false, resultData = global.logMsg[global.logMsg.Count -1].logTxt };
            }


            List<checkReportItem> warnings = wdb.GetWarnings();
            wdb.closeClass();

            return warnings;
        }

    }
}
