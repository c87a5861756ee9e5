using System;
using System.Data.SqlClient;
using System.Linq;
using Column = QUALANIX.Models.Column;

namespace QUALANIX.Business.DataLoad
{
    /// <summary>
    /// Calculates statistics for every column that's mapped to the input file, such as
    /// null count, max value, etc
    /// </summary>
    public class DataLoaderStatistics : AsyncRowProcessor
    {
        /// <summary>
        /// A single worker thread, so the unsynchronized Null_Value, MaxValueRead and MinValueRead
        /// updates below are never raced by another worker of this processor.
        /// </summary>
        public DataLoaderStatistics() : base(1)
        {
        }

        protected override void OnProcessRow(DataLoaderRow row)
        {

            // Aborted rows are skipped entirely and add nothing to any column's counts or ranges.
            if (row.IsAborted)
            {
                return;
            }

            foreach (var column in config.Columns.Where(c => c.hasMapping))
            {
                var final_value = row.GetFinalValue(column);

                if (final_value == DBNull.Value)
                {
                    // Special case for MS-DRG.  
                    // Usually the DRG column is used to count nulls.  
                    // But if the MS-DRG ("Alternate" drg) column is present, and is not null,
                    // don't increment the null count
                    if (column == config.DrgColumnInfo && row.GetFinalValue(config.MsdrgColumnInfo) != DBNull.Value) continue;
                    // Only mapped columns whose final value is DBNull count here; the MS-DRG check
                    // above can skip the DRG column's increment.
                    column.Null_Value++;
                }
                else if (column.qiDataType == "INTEGER" && int.TryParse(final_value.ToString(), out int int_value))
                {
                    // Values that fail int parsing are ignored for the range, so a non-numeric
                    // INTEGER cell changes neither bound.
                    if (int_value > column.MaxValueRead) column.MaxValueRead = int_value;
                    if (int_value < column.MinValueRead) column.MinValueRead = int_value;
                }
            }
        }
    }
}
