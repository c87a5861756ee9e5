/*
 * Carries one input record through a load: its raw string values, its row number and the final
 * value computed for each column, then writes those values into a DataTable row. A row can be
 * aborted once, which raises Aborted; the bulk loader adds nothing for a row already aborted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QUALANIX.Models;

namespace QUALANIX.Business.DataLoad
{
    public class DataLoaderRow
    {
        public readonly string[] Values;

        public int RowNumber { get; }
        public int NumberOfValues { get; }

        /// <summary>
        /// Final and retained values share this dictionary, keyed by the column's defaultHashCode
        /// and retainedValueHashCode.
        /// </summary>
        private readonly Dictionary<int, object> finalValues;

        public bool IsAborted;

        public DataLoaderRow(int row_number, string[] values)
        {
            RowNumber = row_number;
            Values = values;
            NumberOfValues = values.Length;
            finalValues = new Dictionary<int, object>();
            IsAborted = false;
        }

        public void SetFinalValue(Column column, object value)
        {
            finalValues[column.defaultHashCode] = value;
        }

        public void SetRetainedValue(Column column, object value)
        {
            finalValues[column.retainedValueHashCode] = value;
        }

        public event EventHandler Aborted;

        public object GetFinalValue(Column column)
        {
            if (finalValues.TryGetValue(column.defaultHashCode, out object value))
                return value;
            return DBNull.Value;
        }
        
        /// <summary>
        /// Returns the default when no value is set or the value is DBNull; otherwise the stored
        /// object is cast, so a value of another type throws InvalidCastException.
        /// </summary>
        public T GetFinalValue<T>(Column column, T @default = default)
        {
            return finalValues.TryGetValue(column.defaultHashCode, out object value) && value != DBNull.Value
                ? (T)value
                : @default;
        }

        /// <summary>
        /// A second call does nothing, so Aborted fires at most once per row.
        /// </summary>
        public void Abort()
        {
            if (IsAborted)
                return;

            IsAborted = true;
            Aborted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fills a new row with row_number and each mapped or calculated column of the named table,
        /// writing a stored null as DBNull. A column with no value at all aborts the row and
        /// returns before adding it when required, gets 0 when it is INTEGER with setNullsToZero,
        /// and otherwise keeps the column default. Retained text goes to the name_text column.
        /// </summary>
        public void AddRowToTable(DataLoaderConfiguration configuration, string tableName, DataTable table)
        {
            DataRow dataRow = table.NewRow();
            dataRow.BeginEdit();
            dataRow["row_number"] = RowNumber;
            foreach (Column column in configuration.Columns)
            {
                if ((column.hasMapping || column.calculated) && column.databaseTable == tableName)
                {
                    if (finalValues.TryGetValue(column.defaultHashCode, out object value))
                    {
                        dataRow[column.databaseColumn] = value ?? DBNull.Value;
                    }
                    else
                    {
                        if (column.isRequired)
                        {
                            dataRow.Delete();
                            Abort();
                            return;
                        }
                        else if (column.qiDataType == "INTEGER" && column.setNullsToZero)
                        {
                            dataRow[column.databaseColumn] = 0;
                        }
                    }

                    if (column.hasRetainValue && finalValues.TryGetValue(column.retainedValueHashCode, out value))
                    {
                        dataRow[column.databaseColumn + "_text"] = value ?? DBNull.Value;
                    }
                }
            }
            dataRow.EndEdit();
            table.Rows.Add(dataRow);
        }
    }
}
