/*
 * Serves export requests through one shared instance. Each call drives a WSaveData object by
 * setting or reading its option controls, and returns an anonymous result object.
 * GetExportDataOptions and GetExportMappingOptions always build a fresh WSaveData. ExportData,
 * SaveMap and the status methods reuse the one held in saveData, so options shown by one call are
 * the ones saved by the next. Errors are found by taking the log message count before a step and
 * asking logHandler afterwards; a failing reply carries the newest global log text.
 */
using QUALANIX.FileImportProcess;
using QUALANIX.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QUALANIX.Business
{
    /// <summary>
    /// This class is designed for processing client code.
    /// 
    /// ===== THE FUNCTION USED INSIDE THIS CLASS =====
    /// 
    /// 1. You are not alloowed to create any UI object inside UI project!
    /// 
    /// 2. Pass all response message to body WcfService.cs.
    /// </summary>
    public class ExportFunc
    {
        #region ctor

        /// <summary>
        /// Guards the first creation of the shared instance and of logHandler in GetInstance.
        /// </summary>
        private static Object _lock = new Object();
        private static ExportFunc exportfunctions = null;

        /// <summary>
        /// Static and assigned only in GetInstance, so every instance method relies on GetInstance
        /// having run before it.
        /// </summary>
        private static LogMsgHandler logHandler;
        /// <summary>
        /// Kept between calls, so the options set by ExportData or SaveMap and the later status
        /// queries work on the same WSaveData.
        /// </summary>
        private WSaveData saveData;
        private WCheckColumnValues dataErrorsReport;
        private WDataLoadReport dataLoadsReport;
        private QuickReport quickReport;
        private WCodeset codeSetReport;
        #endregion

        #region singleton instance
        /// <summary>
        /// Every call takes the lock, but only the first one creates logHandler and the instance;
        /// later calls return that same object.
        /// </summary>
        public static ExportFunc GetInstance()
        {
            lock (_lock)
            {
                if (exportfunctions == null)
                {
                    logHandler = new QUALANIX.Business.LogMsgHandler();
                    exportfunctions = new ExportFunc();
                }
            }
            return exportfunctions;
        }

        #endregion
        public Object GetExportDataOptions()
        {
            // The count is taken before WSaveData is built, so an error logged by its constructor
            // is caught by the check below.
            int logCnt = logHandler.logMsgCount();
            saveData = new WSaveData(true);
            if (logHandler.isErrorLog(logCnt))
            {
                // On error the reply carries the text of the last entry in the global log list
                // instead of the options.
                return new { success = false, message = @global.logMsg[@global.logMsg.Count - 1].logTxt };
            }
            // POA is reported disabled when isPOAMapped is false. PatientId is reported unselected
            // and disabled whenever its control is not enabled, whatever its Checked state.
            return new
            {
                options = new
                {
                    DischargeData = new { selected = this.saveData.IncludeDischargeData.Checked },
                    ProcAndDiag = new { selected = this.saveData.IncludeProcAndDiag.Checked },
                    POA = new { selected = this.saveData.IncludePOA.Checked, disabled = @global.isPOAMapped() ? false : true },
                    Indicators = new { selected = this.saveData.IncludeIndicators.Checked },
                    Comorbidities = new { selected = this.saveData.IncludeComorbidities.Checked },
                    ExpectedRates = new { selected = this.saveData.IncludeExpectedRates.Checked },
                    PatientId = new { selected = this.saveData.IncludePatientId.Enabled ? this.saveData.IncludePatientId.Checked : false, disabled = this.saveData.IncludePatientId.Enabled ? false : true },
                    TempFlags = new { selected = this.saveData.IncludeTempFlags.Checked },
                    POAs = new { selected = this.saveData.IncludePOAs.Checked }
                }
            };
        }
        /// <summary>
        /// Each option is cast directly from the dictionary. A missing key throws
        /// KeyNotFoundException and a non-Boolean value throws InvalidCastException before anything
        /// is saved. FileFullName names the target file handed to DoSave.
        /// </summary>
        public Object ExportData(Dictionary<String, Object> options)
        {
            int logCnt = logHandler.logMsgCount();
            if (this.saveData == null)
            {
                saveData = new WSaveData(true);
            }
            if (logHandler.isErrorLog(logCnt))
            {
                return new { success = false, message = @global.logMsg[@global.logMsg.Count - 1].logTxt, isError = true };
            }
            //Assign input value
            this.saveData.IncludeDischargeData.Checked = (Boolean)options["DischargeData"];
            this.saveData.IncludeProcAndDiag.Checked = (Boolean)options["ProcAndDiag"];
            this.saveData.IncludePOA.Checked = (Boolean)options["POA"];
            this.saveData.IncludeIndicators.Checked = (Boolean)options["Indicators"];
            this.saveData.IncludeComorbidities.Checked = (Boolean)options["Comorbidities"];
            // Expected rates are always turned off here, whatever value the caller sent.
            this.saveData.IncludeExpectedRates.Checked = false;
            this.saveData.IncludePatientId.Checked = (Boolean)options["PatientId"];
            this.saveData.IncludeTempFlags.Checked = (Boolean)options["TempFlags"];
            this.saveData.IncludePOAs.Checked = (Boolean)options["POAs"];
            return DoSave((String)options["FileFullName"]);
        }
        /// <summary>
        /// This method will save export Data into a CSV file
        /// </summary>
        private Object DoSave(String fileName)
        {
            // Repeats the existence and error checks so DoSave works even when no WSaveData was
            // prepared.
            int logCnt = logHandler.logMsgCount();
            if (this.saveData == null)
            {
                saveData = new WSaveData(true);
            }
            if (logHandler.isErrorLog(logCnt))
            {
                return new { success = false, message = @global.logMsg[@global.logMsg.Count - 1].logTxt, isError = true };
            }
            //Save file
            logCnt = logHandler.logMsgCount();
            // logCnt was refreshed just before this call, so only errors logged while saving turn
            // the reply into a failure with isError set.
            this.saveData.SaveExportData(fileName);
            if (logHandler.isErrorLog(logCnt))
            {
                return new { success = false, message = @global.logMsg[@global.logMsg.Count - 1].logTxt, isError = true };
            }
            return new { success = true };
        }
        public Object GetExportDataStatus()
        {
            if (this.saveData == null)
            {
                saveData = new WSaveData(true);
            }
            // Status comes from the shared WSaveData, so it reflects the latest ExportData run on
            // that object.
            return this.saveData.GetExportDataStatus();
        }
        public Object GetExportMappingOptions()
        {
            int logCnt = logHandler.logMsgCount();
            // Always replaces saveData, which drops any export or mapping options set on the
            // previous object.
            saveData = new WSaveData(true);
            if (logHandler.isErrorLog(logCnt))
            {
                return new { success = false, message = @global.logMsg[@global.logMsg.Count - 1].logTxt };
            }
            // Each choice reports both its checked and enabled state, so the caller can grey out a
            // mode that does not apply.
            return new
            {
                options = new
                {
                    ByPosition = new { selected = this.saveData.ByPosition.Checked, enabled = this.saveData.ByPosition.Enabled },
                    ByName = new { selected = this.saveData.ByName.Checked, enabled = this.saveData.ByName.Enabled }
                }
            };
        }
        public Object SaveMap(Dictionary<string, Object> options)
        {
            int logCnt = logHandler.logMsgCount();
            if (this.saveData == null)
            {
                saveData = new WSaveData(true);
            }
            if (logHandler.isErrorLog(logCnt))
            {
                return new { success = false, message = @global.logMsg[@global.logMsg.Count - 1].logTxt };
            }
            // The mapping mode is stored on the shared WSaveData before SaveMappingData writes the
            // file named by FileFullName. Missing keys throw before anything is written.
            this.saveData.ByPosition.Checked = (Boolean)options["ByPosition"];
            this.saveData.ByName.Checked = (Boolean)options["ByName"];
            String fileName = (String)options["FileFullName"];
            logCnt = logHandler.logMsgCount();
            this.saveData.SaveMappingData(fileName);
            if (logHandler.isErrorLog(logCnt))
            {
                return new { success = false, message = @global.logMsg[@global.logMsg.Count - 1].logTxt };
            }
            return new { success = true };
        }
        public Object GetExportMapStatus()
        {
            if (this.saveData == null)
            {
                saveData = new WSaveData(true);
            }
            return this.saveData.GetSaveMappingStatus();
        }

        #region SaveDataErrorsReport and SaveDataLoadReport, SaveQuickReport

        /// <summary>
        /// A fresh report object exports with its own error handling and is closed afterwards.
        /// BaseModel gathers the outcome between ClearResults and ProcessResults.
        /// </summary>
        internal BaseModel SaveDataErrorsReport(String fileName)
        {
            BaseModel result = new BaseModel();
            result.ClearResults();
            this.dataErrorsReport = new WCheckColumnValues(true);
            this.dataErrorsReport.ExportReportWithErrorHandler(fileName);
            result.ProcessResults();
            this.dataErrorsReport.closeClass();
            return result;
        }

        internal BaseModel SaveDataLoadReport(String fileName)
        {
            BaseModel result = new BaseModel();
            result.ClearResults();
            this.dataLoadsReport = new WDataLoadReport(true);
            this.dataLoadsReport.ExportReportWithErrorHandler(fileName);
            result.ProcessResults();
            this.dataLoadsReport.closeClass();
            return result;
        }

        internal BaseModel SaveQuickReport(String fileName)
        {
            BaseModel result = new BaseModel();
            result.ClearResults();
            // Prefers the report currently held by GenerateQuickReport, then the one kept from an
            // earlier call. A new one is built only when both are null.
            this.quickReport = GenerateQuickReport.GetInstance().QuickReport ?? this.quickReport ?? new QuickReport(true);
            this.quickReport.ExportReportWithErrorHandler(fileName);
            // Here the report is closed before ProcessResults, unlike in the data errors and data
            // load report methods.
            this.quickReport.closeClass();
            result.ProcessResults();
            return result;
        }
        internal BaseModel SaveCodeSetReport(String fileName, String setTypeName, String setName)
        {
            BaseModel result = new BaseModel();
            result.ClearResults();
            // The code set report is built from the given type and set names and exported with
            // ExportReport; no close call follows.
            this.codeSetReport = new WCodeset(setTypeName, setName);
            this.codeSetReport.ExportReport(fileName);
            result.ProcessResults();
            return result;
        }

        #endregion
    }
}
