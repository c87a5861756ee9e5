/*
 * Chains three row processors into one pipeline behind the IRowProcessor interface. Rows passed to
 * Process go to the preprocessor. Each row it finishes is handed to both the bulk loader and the
 * statistics processor, and each row the bulk loader finishes is raised again as this object's
 * RowProcessed. Initialize, Finish, Abort and Dispose fan out to all three.
 */
using QUALANIX.Business.DataLoad;
using System.Data.SqlClient;
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUALANIX.Business.DataLoad
{
    /// <summary>
    /// Method-call dispatcher object for the row processors in the data load.
    /// Processors are expected to either save rows (and make the data available in
    /// the final database), or discard the rows, but they MUST call RowProcessed()
    /// at some point.
    /// </summary>
    public class DataLoadWorkflow : IRowProcessor, IDisposable
    {
        private DataLoaderProgress progress;

        private readonly DataLoaderBulkLoader bulkLoader;
        private readonly DataLoaderRowPreprocessor preprocessor;
        private readonly DataLoaderStatistics statistics;

        /// <summary>
        /// Used only to sum the queue lengths for QueueLength.
        /// </summary>
        private readonly List<IRowProcessor> allProcessors;

        public DataLoadWorkflow()
        {
            preprocessor = new DataLoaderRowPreprocessor();
            bulkLoader = new DataLoaderBulkLoader();
            statistics = new DataLoaderStatistics();

            allProcessors = new List<IRowProcessor> { preprocessor, bulkLoader, statistics };
        }

        public event EventHandler<RowProcessingCompletedEventArgs> RowProcessed;

        public int QueueLength => allProcessors.Sum(p => p.QueueLength);

        public void Initialize(SqlConnection conn, DataLoaderConfiguration config, DataLoaderProgress progress)
        {
            this.progress = progress;

            preprocessor.Initialize(conn, config, progress);
            bulkLoader.Initialize(conn, config, progress);
            statistics.Initialize(conn, config, progress);

            // Handlers are attached after the processors' workers have started, and they run on
            // those worker threads.
            preprocessor.RowProcessed += OnPreprocessorRowProcessed_WithoutGrouper;

            bulkLoader.RowProcessed += OnBulkLoaderRowProcessed;
        }

        public void Finish()
        {
            // Order matters: the preprocessor's Finish waits until it has forwarded every row, so
            // the bulk loader and statistics queues are complete before they are told to finish.
            // Reversing it could leave forwarded rows in queues whose workers had already exited.
            preprocessor.Finish();
            bulkLoader.Finish();
            statistics.Finish();
        }

        public void Abort()
        {
            preprocessor.Abort();
            bulkLoader.Abort();
            statistics.Abort();
        }

        private void OnPreprocessorRowProcessed_WithoutGrouper(object sender, RowProcessingCompletedEventArgs e)
        {
            bulkLoader.Process(e.Row);
            statistics.Process(e.Row);

            // The decrement is atomic, so exactly one worker thread sees zero; the counter is then
            // reset so the next status print follows 10000 more rows.
            if (Interlocked.Decrement(ref progress.RowsToNextLogMessage) == 0)
            {
                progress.RowsToNextLogMessage = 10000;
                progress.PrintStatus();
            }
        }

        private void OnBulkLoaderRowProcessed(object sender, RowProcessingCompletedEventArgs e)
        {
            RowProcessed?.Invoke(this, e);
        }

        public void Dispose()
        {
            bulkLoader.Dispose();
            preprocessor.Dispose();
            statistics.Dispose();
        }

        public void Process(DataLoaderRow row)
        {
            preprocessor.Process(row);
        }   
    }
}
