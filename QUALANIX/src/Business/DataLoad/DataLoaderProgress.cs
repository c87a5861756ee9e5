/*
 * Holds the counters a data load reports and prints a timed status line from them; the bulk loader
 * updates the output counters with Interlocked from its write tasks.
 */
using System;

namespace QUALANIX.Business.DataLoad
{
    public class DataLoaderProgress
    {
        /// <summary>
        /// Until LogStart is called, StartTime is DateTime.MinValue, so PrintStatus would measure
        /// from that.
        /// </summary>
        public DateTime StartTime { get; private set; }
        public void LogStart() => StartTime = DateTime.Now;

        public int InputRowsParsed;
        public int InputRowsProcessed;
        public int InputRowsAccepted;
        public int InputRowsRejected;

        public int OutputRowsQueued;
        public int OutputRowsSaved_Total;
        public int OutputRowsSaved_Main;
        public int OutputRowsSaved_Diagnoses;
        public int OutputRowsSaved_Procedures;

        public int RowsToNextLogMessage = 10000;

        public int InputRowsICD10OutOfRange;
        public int InputRowsWithoutRequiredFields;
        public int InputRowsWithTooManyValues;
        public int InputRowsWithTooFewValues;

        public int ExceptionCount;

        public void PrintStatus()
        {
            TimeSpan t = DateTime.Now.Subtract(StartTime);
            // The int is divided by a double, so the rate keeps its fraction; 50000 rows in 25
            // seconds gives 2000 rows per second.
            double r = InputRowsProcessed / t.TotalSeconds;

            global.Logger.LogWithTimeStamp($"{InputRowsProcessed} input rows processed in {t} ({r:#}/s); {OutputRowsQueued} rows queued for database write; {OutputRowsSaved_Total} rows written ({OutputRowsSaved_Main} main, {OutputRowsSaved_Diagnoses} diagnoses, {OutputRowsSaved_Procedures} procedures)", StartTime);
        }
    }
}
