/*
 * Runs a readability check of the selected input file and gives callers its progress, cancellation
 * and column statistics through one shared instance. StartFileReadabilityValidation checks that an
 * input file and a mapping are set, replaces the shared AwsVerifyFile, and starts it either on a
 * background thread or inline. GetReadabilityProgress, CancelReadabilityValidation and
 * GetReadabilityStats all read that same static field, so they report on the most recently started
 * run.
 */
using System;
using QUALANIX.FileImportProcess;
using QUALANIX.FileImportProcess.FileFormats;
using QUALANIX.Models;
using ZENVITRA.DataApplicationBlock;

namespace QUALANIX.Business
{
    internal class ImportReadabilityProcess
    {
        #region Member Variables

        private static ImportReadabilityProcess _instance;
        /// <summary>
        /// Static and created in the static constructor, so progress, cancel and stats calls made
        /// before any start still find an object; each start replaces it.
        /// </summary>
        private static AwsVerifyFile awsVerifyFile;

        #endregion Member Variables

        #region Constructors
        
        private ImportReadabilityProcess()
        { }

        static ImportReadabilityProcess()
        {
            _instance = new ImportReadabilityProcess();
            awsVerifyFile = new AwsVerifyFile();
        }

        #endregion Constructors

        #region Public Properties

        public static ImportReadabilityProcess Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion Public Properties

        #region Public methods - API

        public BaseModel StartFileReadabilityValidation(bool readEntireFile)
        {
            var returnModel = new BaseModel();
            returnModel.ClearResults();
            
            // Both checks return an Error model before anything is replaced, so the previous run's
            // progress and stats stay readable after a rejected call.
            if (global.options.SelectedInputFilename == null)
            {
                returnModel.ResultCode = EResultCode.Error;
                returnModel.Message = "The global.options.SelectedInputFilename must be set prior to calling this service.";
                return returnModel;
            }

            if (global.CurrentMapping == null)
            {
                returnModel.ResultCode = EResultCode.Error;
                returnModel.Message = "The global.CurrentMapping must be set prior to calling this service.";
                return returnModel;
            }

            // A fresh instance per run means Finished starts false again, so an earlier run's end
            // state cannot show as 100 percent for this one.
            awsVerifyFile = new AwsVerifyFile();
            if (readEntireFile)
            {
                awsVerifyFile.KickOffRunThread(null, null); //this does the entire process running in a background thread(the unlimited option)
            }
            else
            {
                awsVerifyFile.RunEx(); //this does the process without the background thread (the 50k option)
            }

            returnModel.ProcessResults();

            return returnModel;
        }
 
        /// <summary>
        /// Check the readability progress
        /// </summary>
        /// <returns>ImportReadabilityModel instance</returns>
        public ImportReadabilityModel GetReadabilityProgress()
        {
            var returnModel = new ImportReadabilityModel();
            try
            {
                // Byte counts become whole kilobytes by integer division, e.g. 1,500 bytes reports
                // 1.
                returnModel.KiloBytesProcessed = awsVerifyFile.Reader.BytesProcessed / 1024;
                returnModel.RowsProcessed = awsVerifyFile.Reader.RowsRead;
                // The check reads at most the first rows of a file (an option): 100 only once it has ended.
                returnModel.PercentProcessed = awsVerifyFile.Finished ? 100 : Math.Min(99, awsVerifyFile.Reader.PercentProcessed);
                returnModel.KiloBytesTotal = awsVerifyFile.Reader.FileSizeInBytes / 1024;
            }
            catch (Exception)
            {
                // Any exception while reading the reader's values leaves rows, percent and total
                // at zero instead of failing the call.
                returnModel.RowsProcessed = 0;
                returnModel.PercentProcessed = 0;
                returnModel.KiloBytesTotal = 0;
            }

            returnModel.ProcessResults();

            return returnModel;
        }
 
        internal void CancelReadabilityValidation()
        {
            // Forwards to the current instance only, so a run replaced by a newer start can no
            // longer be cancelled here.
            awsVerifyFile.CancelThreadProcess();
        }

        /// <summary>
        /// Copies the statistics of the last started run; ResultCode is OK even if that run has not
        /// finished.
        /// </summary>
        internal ImportReadabilityStatsModel GetReadabilityStats()
        {
            return new ImportReadabilityStatsModel
            {
                FirstRow = awsVerifyFile.FirstRow,
                MinMax = awsVerifyFile.MinMax,
                MostFrequent = awsVerifyFile.MostFrequent,
                VarCountMessage = awsVerifyFile.VarCountMessage,
                ResultCode = EResultCode.OK
            };
        }

        #endregion Public methods - API        
    }
}
