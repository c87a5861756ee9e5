using System;

namespace QUALANIX.Business
{
    /// <summary>
    /// Generates the indicator flags for the selected modules by running the RunIndicators screen
    /// in the background, and reports its progress.
    /// </summary>
    public class GenerateIndicators
    {
        private static GenerateIndicators instance;
        private static LogMsgHandler logHandler;
        private RunIndicators runIndicators;
        private int logCountAtStart;

        public static GenerateIndicators GetInstance()
        {
            if (instance == null)
            {
                instance = new GenerateIndicators();
                logHandler = new LogMsgHandler();
            }
            return instance;
        }

        /// <summary>
        /// Which modules are selected and which have been generated, and whether data is loaded.
        /// </summary>
        public object GetModuleStatus()
        {
            return new
            {
                IQIModuleSelected = global.options.IQIModuleSelected,
                PSIModuleSelected = global.options.PSIModuleSelected,
                PDIModuleSelected = global.options.PDIModuleSelected,
                PQIModuleSelected = global.options.PQIModuleSelected,
                IQIModuleGenerated = global.options.IQIModuleGenerated,
                PSIModuleGenerated = global.options.PSIModuleGenerated,
                PDIModuleGenerated = global.options.PDIModuleGenerated,
                PQIModuleGenerated = global.options.PQIModuleGenerated,
                LoadedRows = global.options.LoadedRows,
                LoadedInputFilename = global.options.LoadedInputFilename
            };
        }

        public void SetSelectedModule(bool IQIModuleSelected, bool PSIModuleSelected, bool PDIModuleSelected, bool PQIModuleSelected)
        {
            global.options.IQIModuleSelected = IQIModuleSelected;
            global.options.PSIModuleSelected = PSIModuleSelected;
            global.options.PDIModuleSelected = PDIModuleSelected;
            global.options.PQIModuleSelected = PQIModuleSelected;
            global.options.SaveModuleValues("select");
        }

        /// <summary>
        /// Starts a new run unless one is still running.
        /// </summary>
        public bool StartGeneration()
        {
            if (runIndicators != null && runIndicators.CurrentStatus != "Finished")
            {
                return false;
            }
            logCountAtStart = logHandler.logMsgCount();
            runIndicators = new RunIndicators();
            runIndicators.KickOffRunThread(null, null);
            return true;
        }

        /// <summary>
        /// Asks the run to stop after the query it is running.
        /// </summary>
        public bool CancelGeneration()
        {
            if (runIndicators == null)
            {
                return false;
            }
            runIndicators.CancelScreen();
            return true;
        }

        /// <summary>
        /// ProgressPercent reaches 100 when the run has finished (also when it failed or was
        /// cancelled); hasError tells whether a query failed or an error was logged.
        /// </summary>
        public object GetStatus()
        {
            if (runIndicators == null)
            {
                return new { ProgressPercent = 0, hasError = false, status = "NotStarted", message = "", task = "", indicator = "", queries = 0, queriesDone = 0, errors = 0, cancelled = false };
            }

            RunIndicators run = runIndicators;
            bool finished = run.CurrentStatus == "Finished";
            int percent = 0;
            if (finished)
            {
                percent = 100;
            }
            else if (run.NumberOfIndicators > 0)
            {
                percent = Math.Min(99, run.CurrentQueryNumber * 100 / run.NumberOfIndicators);
            }
            bool hasError = run.CurrentNumberOfErrors > 0
                || run.DialogResult == Wizard.ErrorResult || run.DialogResult == Wizard.TimeoutError
                || (finished && logHandler.isErrorLog(logCountAtStart));

            return new
            {
                ProgressPercent = percent,
                hasError = hasError,
                status = run.CurrentStatus ?? "Starting",
                message = run.CurrentMessage ?? "",
                task = run.CurrentTask ?? "",
                indicator = run.CurrentIndicator ?? "",
                queries = run.NumberOfIndicators,
                queriesDone = run.CurrentQueryNumber,
                errors = run.CurrentNumberOfErrors,
                cancelled = run.CancelPressed
            };
        }
    }
}
