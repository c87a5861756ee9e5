/*
 * Keeps one shared instance that starts a crosswalk preparation through WPrepareCrosswalk and
 * forwards status and cancel requests to it. StartPrepare must run before GetStatus or Cancel,
 * because those calls use the preparer it creates.
 */
using QUALANIX.FileImportProcess;

namespace QUALANIX.Business
{
    public class PrepareCrossWalk
    {
        private static PrepareCrossWalk instance;
        QUALANIX.FileImportProcess.WPrepareCrosswalk crosswalkPreparer;
        static int prelogcount = 0;
        static LogMsgHandler logHandler;

        public static PrepareCrossWalk GetInstance()
        {
            if (instance == null)
            {
                logHandler = new LogMsgHandler();
                instance = new PrepareCrossWalk();    
            }

            return instance;
        }
            

        public bool StartPrepare()
        {
            // Each call replaces the preparer, so later status and cancel requests follow the
            // newest run.
            crosswalkPreparer = new WPrepareCrosswalk();
            // The log count is saved before the run starts.
            prelogcount = logHandler.logMsgCount();

            crosswalkPreparer.KickOffRunThread(null, null);

            return true;
        }


        public object GetStatus()
        {
            return crosswalkPreparer.GetStatus();
        }


        public object Cancel()
        {
            return new { result = true, resultData = crosswalkPreparer.CancelThreadProcess() };
        }

    }

}
