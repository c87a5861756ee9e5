/*
 * Carries the row a processor has finished to RowProcessed handlers; the row is fixed at
 * construction.
 */
using System;

namespace QUALANIX.Business.DataLoad
{
    public class RowProcessingCompletedEventArgs : EventArgs
    {
        private readonly DataLoaderRow row;

        public RowProcessingCompletedEventArgs(DataLoaderRow row)
        {
            this.row = row;
        }

        public DataLoaderRow Row => row;
    }
}
