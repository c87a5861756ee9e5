using QUALANIX.FileImportProcess;

namespace QUALANIX.Business
{
    /// <summary>
    /// Lazily created single instance; GetInstance is not locked, so two threads calling it first
    /// could each create one.
    /// </summary>
    public class PrepareCrossWalk
    {
        private static PrepareCrossWalk checker;
        QUALANIX.FileImportProcess.WPrepareCrosswalk wdataChecker;
        static int prelogcount = 0;
        static LogMsgHandler logHandler;

        public static PrepareCrossWalk GetInstance()
        {
            if (checker == null)
            {
                logHandler = new LogMsgHandler();
                checker = new PrepareCrossWalk();    
            }

            return checker;
        }
            

        /// <summary>
        /// Each call replaces the previous worker, so GetStatus and Cancel act only on the most
        /// recent run. Both throw if called before any start.
        /// </summary>
        public bool StartPrepare()
        {
            wdataChecker = new WPrepareCrosswalk();
            // Log count taken before the run starts.
            prelogcount = logHandler.logMsgCount();

            wdataChecker.KickOffRunThread(null, null);

            return true;
        }


        public object GetStatus()
        {
            return wdataChecker.GetStatus();
        }


        public object Cancel()
        {
            return new { result = true, resultData = wdataChecker.CancelThreadProcess() };
        }

    }

}
