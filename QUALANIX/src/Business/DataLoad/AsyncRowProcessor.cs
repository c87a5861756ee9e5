/*
 * Runs rows through a subclass-supplied step on background worker tasks, fed by one shared
 * in-memory queue. Callers push rows with Process, which sleeps while more than 30000 rows wait.
 * Initialize starts one long-running task per requested thread; each loops over the queue, calling
 * OnProcessRow and then raising RowProcessed. Initialize must come before Finish or Abort, which
 * throw otherwise. Finish lets the workers drain the queue before they stop, while Abort cancels
 * them and throws away queued rows.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QUALANIX.Business.DataLoad
{
    public abstract class AsyncRowProcessor : IRowProcessor, IDisposable
    {
        /// <summary>
        /// Number of worker tasks Initialize starts; with more than one, rows can be processed, and
        /// RowProcessed raised, concurrently and out of order.
        /// </summary>
        private readonly int threads;
        protected DataLoaderConfiguration config;
        protected DataLoaderProgress progress;

        private readonly CancellationTokenSource hardAbortCancellationTokenSource = new CancellationTokenSource();
        private readonly ConcurrentQueue<DataLoaderRow> rowQueue = new ConcurrentQueue<DataLoaderRow>();
        /// <summary>
        /// Back-pressure limit: Process holds a producer in a sleep loop while the queue is longer
        /// than this.
        /// </summary>
        private readonly int maxQueueLength = 30000;
        private Task processingTask;
        private bool initialized;
        private bool finished;
        /// <summary>
        /// Set by Finish so that workers exit once they find the queue empty, instead of waiting
        /// for cancellation.
        /// </summary>
        private bool softFinish;

        protected AsyncRowProcessor(int threads)
        {
            this.threads = threads;
        }

        /// <summary>
        /// Raised on a worker thread only after OnProcessRow returns normally; a row whose
        /// processing throws is logged and gets no event.
        /// </summary>
        public event EventHandler<RowProcessingCompletedEventArgs> RowProcessed;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            hardAbortCancellationTokenSource.Dispose();

            GC.SuppressFinalize(this);
        }

        public void Initialize(SqlConnection conn, DataLoaderConfiguration config, DataLoaderProgress progress)
        {
            this.config = config;
            this.progress = progress;

            OnInitialize(conn);

            global.Logger.Log($"{GetType().Name}: Starting {threads} processing task(s)");
            // LongRunning hints that each MainLoop should get its own thread, since it runs until
            // a finish or an abort.
            var childTasks = Enumerable.Range(1, threads)
                .Select(x => Task.Factory.StartNew(MainLoop, TaskCreationOptions.LongRunning))
                .ToArray();

            // Single task that completes when every worker has ended; Finish and Abort wait on it,
            // and its continuation logs any worker fault.
            processingTask = Task.Factory.ContinueWhenAll(childTasks, OnProcessingTaskCompleted);

            initialized = true;
        }

        private void OnProcessingTaskCompleted(Task[] tasks)
        {
            global.Logger.Log($"{GetType().Name}: Processing task(s) completed");
            foreach (var tt in tasks)
            {
                if (tt.IsFaulted)
                {
                    global.Logger.Log($"Fatal error in background task for {GetType().Name}");
                    global.Logger.ShowError(tt.Exception);
                }
            }
        }

        protected virtual void OnInitialize(SqlConnection conn)
        {
        }

        public void Finish()
        {
            if (!initialized)
            {
                throw new InvalidOperationException("This AsyncRowProcessor has not been initialized");
            }

            OnBeforeFinish();

            softFinish = true;

            // Blocks until all workers have drained the queue and exited, so rows already passed
            // to Process are handled before OnAfterFinish runs.
            processingTask.Wait();

            finished = true;

            OnAfterFinish();
        }

        public void Abort()
        {
            if (!initialized)
            {
                throw new InvalidOperationException("This AsyncRowProcessor has not been initialized");
            }

            hardAbortCancellationTokenSource.Cancel();

            // Empties the queue so that rows still waiting are never processed.
            while (rowQueue.TryDequeue(out DataLoaderRow drow))
            {

            }

            try
            {
                processingTask.Wait();
            }
            catch (TaskCanceledException)
            {
            }
        }

        protected abstract void OnProcessRow(DataLoaderRow row);

        protected virtual void OnBeforeFinish()
        {
        }

        protected virtual void OnAfterFinish()
        {
        }

        public int QueueLength => rowQueue.Count;

        public void Process(DataLoaderRow row)
        {
            // Do not add to the queue if it's full
            while (rowQueue.Count > maxQueueLength)
            {
                // spin, waiting for the queue to clear
                Thread.Sleep(10);
            }
            rowQueue.Enqueue(row);
        }

        private void MainLoop()
        {
            while (!hardAbortCancellationTokenSource.IsCancellationRequested)
            {
                while (rowQueue.TryDequeue(out DataLoaderRow row))
                {
                    try
                    {
                        OnProcessRow(row);
                        RowProcessed?.Invoke(this, new RowProcessingCompletedEventArgs(row));
                    }
                    catch (Exception e)
                    {
                        global.Logger.ShowError(e);
                    }
                }

                // This fixed a high-cpu-usage problem that was likely due to spin waiting
                Thread.Sleep(10);

                // Checked only after a drain pass, so a soft finish exits only when no queued row
                // is left.
                if (softFinish && rowQueue.IsEmpty)
                {
                    break;
                }
            }
        }
    }
}
