/*
 * Declares a disposable row processor with members to set it up with a SQL connection,
 * configuration and progress, process rows, finish or abort, and report both its queue length and
 * each processed row.
 */
using System;
using System.Data.SqlClient;

namespace QUALANIX.Business.DataLoad
{
    public interface IRowProcessor : IDisposable
    {
        void Process(DataLoaderRow row);
        void Initialize(SqlConnection conn, DataLoaderConfiguration config, DataLoaderProgress progress);
        void Finish();
        void Abort();
        int QueueLength { get; }
        event EventHandler<RowProcessingCompletedEventArgs> RowProcessed;
    }
}
