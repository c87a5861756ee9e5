/*
 * Runs the import readability check through Business.ImportReadabilityProcess.Instance.
 * PerformReadabilityValidation starts it as a background call, and GetStatusReadabilityValidation
 * reports its progress. CancelReadabilityValidation stops it, and GetReadabilityValidationStats
 * returns the summary. All four go through the same static Instance property, which is how the
 * status, cancel and stats calls reach the process that was started.
 */
using System;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;

namespace QUALANIX.API
{
    [QualanixService]
    class ImportReadabilityService : Object
    {
        [QualanixAPI]
        [QualanixAIPBackground(ProgressAPI = "GetStatusReadabilityValidation")]
        public BaseModel PerformReadabilityValidation()
        {
            // The model from starting the check is returned as is. Progress is then read through
            // GetStatusReadabilityValidation, named in the attribute.
            BaseModel model = Business.ImportReadabilityProcess.Instance.StartFileReadabilityValidation(true);
            return model;
        }

        [QualanixAPI(SkipRecording = true)]
        [QualanixAPIProgressStatus(ProgressPercent = "PercentProcessed", hasError = "isError")]
        public object GetStatusReadabilityValidation()
        {
            // The progress fields are copied into locals so the anonymous result gets exactly
            // these member names. The attribute depends on PercentProcessed and isError by name.
            var model = Business.ImportReadabilityProcess.Instance.GetReadabilityProgress();
            var PercentProcessed = model.PercentProcessed;
            var RowsProcessed = model.RowsProcessed;
            var RowsTotal = model.RowsTotal;
            var KiloBytesProcessed = model.KiloBytesProcessed;
            var KiloBytesTotal = model.KiloBytesTotal;
            var Message = model.Message;
            var ResultCode = model.ResultCode;
            // Only an Error result is reported to the page as an error; warnings are not.
            var isError = model.ResultCode == EResultCode.Error;

            // Renaming any of these locals changes the JSON the page receives and can break the
            // ProgressPercent or hasError lookup.
            return new { PercentProcessed, RowsProcessed, RowsTotal, KiloBytesProcessed, KiloBytesTotal, Message, ResultCode, isError};
        }

        [QualanixAPI]
        public BaseModel CancelReadabilityValidation()
        {
            Business.ImportReadabilityProcess.Instance.CancelReadabilityValidation();
            // Cancel always reports OK and does not check whether a check was running.
            return new BaseModel { ResultCode = EResultCode.OK };
        }

        [QualanixAPI]
        public ImportReadabilityStatsModel GetReadabilityValidationStats()
        {
            var model = Business.ImportReadabilityProcess.Instance.GetReadabilityStats();
            // The stats model's ResultCode is forced to OK before it is returned.
            model.ResultCode = EResultCode.OK;
            return model;
        }
    }
}
