/*
 * Buffers discharge records in DataTables and writes them to SQL Server tables with SqlBulkCopy.
 * OnInitialize must run first: it reads each table's columns through a SqlDataAdapter, clones a
 * second buffer and sets up a bulk copy with name-matched mappings. Each processed row becomes one
 * main row, an optional patient ID row and one row per diagnosis or procedure code. CheckFlush
 * swaps a full buffer with its spare and writes the full one on a background task while new rows
 * fill the spare. The writes share one connection under a lock, and OnAfterFinish forces the final
 * writes.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Data.SqlClient;
using QUALANIX.Models;
using Task = System.Threading.Tasks.Task;

namespace QUALANIX.Business.DataLoad
{
    public sealed class DataLoaderBulkLoader : AsyncRowProcessor
    {
        private bool disposed = false;
        
        /// <summary>
        /// Each destination table has four members: the buffer rows are added to, a spare buffer
        /// swapped in when the first is written, the task of the last write, and the bulk copy
        /// bound to the connection given to OnInitialize.
        /// </summary>
        private DataTable mainDt;
        private DataTable mainDt2;
        private Task mainWriteTask;
        private SqlBulkCopy mainBcp;

        private DataTable idDt;
        private DataTable idDt2;
        private Task idWriteTask;
        private SqlBulkCopy idBcp;

        private DataTable procsDt;
        private DataTable procsDt2;
        private Task procsWriteTask;
        private SqlBulkCopy procsBcp;

        private DataTable diagsDt;
        private DataTable diagsDt2;
        private Task diagsWriteTask;
        private SqlBulkCopy diagsBcp;

        public DataLoaderBulkLoader() : base(1)
        {
            
        }

        /// <summary>
        /// The patient ID buffers exist only when InitPatientId found mapped columns, and idBcp is
        /// set in that same case, so it serves as the test for them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && !disposed)
            {
                mainDt.Dispose();
                mainDt2.Dispose();
                if (idBcp != null)
                {
                    idDt.Dispose();
                    idDt2.Dispose();
                }
                procsDt.Dispose();
                procsDt2.Dispose();
                diagsDt.Dispose();
                diagsDt2.Dispose();
            }
        }

        protected override void OnInitialize(SqlConnection conn)
        {
            InitDischargeMain(conn);
            InitPatientId(conn);
            InitDischargeProcedures(conn);
            InitDischargeDiagnoses(conn);
        }

        /// <summary>
        /// The column list takes every configured column that is mapped or calculated and belongs
        /// to discharge_main, adding a name_text column after any that retains its value;
        /// AddRowToTable writes the retained text there. For example, mapped columns age and sex,
        /// with sex retaining its value, give "SELECT row_number , age, sex, sex_text FROM
        /// discharge_main ". The filled table supplies the column set that the clone and the bulk
        /// copy mappings reuse.
        /// </summary>
        private void InitDischargeMain(SqlConnection conn)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT row_number ");
            foreach (Column column in config.Columns.Where(c => (c.hasMapping || c.calculated) && c.databaseTable.Equals("discharge_main")))
            {
                sb.Append(", ");
                sb.Append(column.databaseColumn);
                if (column.hasRetainValue)
                {
                    sb.Append(", ");
                    sb.Append(column.databaseColumn);
                    sb.Append("_text");
                }
            }
            sb.Append(" FROM discharge_main ");
            string sql = sb.ToString();

            global.Logger.ShowQuery("Data adapter for discharge_main", sql);
            try
            {
                using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
                {
                    mainDt = new DataTable();
                    adapter.Fill(mainDt);
                }
            }
            catch (Exception ex)
            {
                // A failure to read the table is rethrown as the import's own exception type, with
                // the original kept as the inner exception.
                throw new FileImportProcess.InternalWinQIImportException("Error loading columns from table discharge_main", ex);
            }
            mainDt2 = mainDt.Clone();

            mainBcp = new SqlBulkCopy(conn);
            mainBcp.BulkCopyTimeout = global.options.QueryLongTimeout;
            mainBcp.DestinationTableName = "discharge_main";
            foreach (DataColumn dataColumn in mainDt.Columns)
            {
                mainBcp.ColumnMappings.Add(dataColumn.ColumnName, dataColumn.ColumnName);
            }
            if (debug.showMappingDetails)
            {
                global.Logger.Log("\n\nCOLUMN MAPPINGS\n");
                foreach (SqlBulkCopyColumnMapping mapping in mainBcp.ColumnMappings)
                {
                    global.Logger.Log($"{mapping.SourceColumn}, {mapping.DestinationColumn}, {mapping.SourceOrdinal}, {mapping.DestinationOrdinal}");
                }
                global.Logger.Log("\n\n");
            }

            // MinimumCapacity presizes both buffers for one batch, since each fills to about
            // NumberOfRowsToUpdateAtAtime rows before a swap.
            mainDt.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
            mainDt2.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
        }

        /// <summary>
        /// Unlike discharge_main, only mapped columns count here and no _text columns are added.
        /// When none is mapped the method returns before creating idDt, idDt2 or idBcp, and the
        /// rest of the class reads those nulls as the table being unused.
        /// </summary>
        private void InitPatientId(SqlConnection conn)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT row_number ");
            int n = 0;
            foreach (Column column in config.Columns.Where(c => c.hasMapping && c.databaseTable.Equals("discharge_patient_id")))
            {
                sb.Append(", ");
                sb.Append(column.databaseColumn);
                n++;
            }
            sb.Append(" FROM discharge_patient_id ");
            if (n == 0)
            {
                global.Logger.Log("Patient ID table not used");
                return;
            }
            string sql = sb.ToString();

            global.Logger.ShowQuery("Data adapter for discharge_patient_id", sql);
            try
            {
                using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
                {
                    idDt = new DataTable();
                    adapter.Fill(idDt);
                }
            }
            catch (Exception ex)
            {
                throw new FileImportProcess.InternalWinQIImportException("Error loading columns for table discharge_patient_id.", ex);
            }
            idDt2 = idDt.Clone();

            idBcp = new SqlBulkCopy(conn);
            idBcp.BulkCopyTimeout = global.options.QueryLongTimeout;
            idBcp.DestinationTableName = "discharge_patient_id";
            foreach (DataColumn dataColumn in idDt.Columns)
            {
                idBcp.ColumnMappings.Add(dataColumn.ColumnName, dataColumn.ColumnName);
            }

            idDt.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
            idDt2.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
            // BeginLoadData turns off notifications, index upkeep and constraint checks while rows
            // are added; FlushTable ends it on a buffer just before that buffer is written.
            idDt.BeginLoadData();
            idDt2.BeginLoadData();
        }

        /// <summary>
        /// The procedures table uses a fixed column list: the discharge row_number, the slot number
        /// num, the code and prday.
        /// </summary>
        private void InitDischargeProcedures(SqlConnection conn)
        {
            try
            {
                using (SqlDataAdapter procsAdapter = new SqlDataAdapter("SELECT row_number, num, code, prday FROM discharge_procedures", conn))
                {
                    procsDt = new DataTable();
                    procsAdapter.Fill(procsDt);
                }
            }
            catch (Exception ex)
            {
                throw new FileImportProcess.InternalWinQIImportException("Error loading columns from table discharge_procedures", ex);
            }
            procsDt2 = procsDt.Clone();

            procsBcp = new SqlBulkCopy(conn);
            procsBcp.BulkCopyTimeout = global.options.QueryLongTimeout;
            procsBcp.DestinationTableName = "discharge_procedures";
            procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("row_number", "row_number"));
            procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("num", "num"));
            procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("code", "code"));
            procsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("prday", "prday"));

            procsDt.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
            procsDt2.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
            procsDt.BeginLoadData();
            procsDt2.BeginLoadData();
        }

        /// <summary>
        /// Same layout as the procedures table, with poa in place of prday.
        /// </summary>
        private void InitDischargeDiagnoses(SqlConnection conn)
        {
            try
            {
                using (SqlDataAdapter diagsAdapter = new SqlDataAdapter("SELECT row_number, num, code, poa FROM discharge_diagnoses", conn))
                {
                    diagsDt = new DataTable();
                    diagsAdapter.Fill(diagsDt);
                }
            }
            catch (Exception ex)
            {
                throw new FileImportProcess.InternalWinQIImportException("Error loading columns from table discharge_diagnoses", ex);
            }
            diagsDt2 = diagsDt.Clone();

            diagsBcp = new SqlBulkCopy(conn);
            diagsBcp.BulkCopyTimeout = global.options.QueryLongTimeout;
            diagsBcp.DestinationTableName = "discharge_diagnoses";
            diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("row_number", "row_number"));
            diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("num", "num"));
            diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("code", "code"));
            diagsBcp.ColumnMappings.Add(new SqlBulkCopyColumnMapping("poa", "poa"));

            diagsDt.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
            diagsDt2.MinimumCapacity = global.NumberOfRowsToUpdateAtAtime;
            diagsDt.BeginLoadData();
            diagsDt2.BeginLoadData();
        }

        protected override void OnBeforeFinish()
        {
            
        }

        /// <summary>
        /// Both passes are forced. The first waits for any running write per table, then starts a
        /// write of the current buffer; the second waits for those writes to end before it swaps
        /// once more and starts a write of the other buffer.
        /// </summary>
        protected override void OnAfterFinish()
        {
            CheckFlush(true);
            CheckFlush(true);

        }

        protected override void OnProcessRow(DataLoaderRow row)
        {
            PrepareRowForDataImport(row);

            // This tests buffer sizes only every 100 rows. processedRowCount is a short and can overflow to
            // negative values, but a negative remainder is still 0 at every multiple of 100, so
            // the check continues to fire.
            if (++processedRowCount % 100 == 0)
                CheckFlush(false);
        }

        /// <summary>
        /// A row that was aborted earlier adds nothing. The queued count is one main row, one
        /// patient ID row when that table is used, and one per diagnosis or procedure code; for
        /// example, two procedures and three diagnoses with the ID table in use queue 1 + 1 + 5 = 7
        /// rows.
        /// </summary>
        private void PrepareRowForDataImport(DataLoaderRow row)
        {
            if (row.IsAborted)
                return;

            int outputRows = 1;
            row.AddRowToTable(config, "discharge_main", mainDt);
            if (idDt != null)
            {
                row.AddRowToTable(config, "discharge_patient_id", idDt);
                outputRows++;
            }
            outputRows += ProcessDiagnosesAndProcedures(row);
            // Interlocked keeps the shared progress counter consistent with the write tasks that
            // also update progress.
            Interlocked.Add(ref progress.OutputRowsQueued, outputRows);
        }

        /// <summary>
        /// Walks slots 1 to MAXPROCS, then 1 to MAXDIAGS, using the slot arrays from
        /// DataLoaderConfiguration; slot 0 is never read. A slot adds a row only when it has a
        /// configured column and a final value that is not DBNull, and GetFinalValue returns DBNull
        /// for a column with no value set. For example, codes only in procedure slots 1 and 3 give
        /// two rows with num 1 and 3. Returns the rows added to both tables.
        /// </summary>
        private int ProcessDiagnosesAndProcedures(DataLoaderRow row)
        {
            int countDiagsAndProcs = 0;
            int index;
            DataRow dataRow;
            Column column;

            for (index = 1; index <= global.MAXPROCS; ++index)
            {
                column = config.ProcedureColumns[index];
                if (column != null)
                {
                    object procedureCode = row.GetFinalValue(column);
                    if (procedureCode != DBNull.Value)
                    {
                        dataRow = procsDt.NewRow();
                        dataRow["row_number"] = row.RowNumber;
                        dataRow["num"] = index;
                        dataRow["code"] = procedureCode;
                        // The day column for the same slot is optional; without one, prday is
                        // stored as DBNull.
                        column = config.ProcedureDayColumns[index];
                        if (column != null)
                        {
                            dataRow["prday"] = row.GetFinalValue(column);
                        }
                        else
                        {
                            dataRow["prday"] = DBNull.Value;
                        }
                        procsDt.Rows.Add(dataRow);
                        ++countDiagsAndProcs;
                    }
                }
            }

            for (index = 1; index <= global.MAXDIAGS; ++index)
            {
                column = config.DiagnosisColumns[index];
                if (column != null)
                {
                    object diagCode = row.GetFinalValue(column);
                    if (diagCode != DBNull.Value)
                    {
                        dataRow = diagsDt.NewRow();
                        dataRow["row_number"] = row.RowNumber;
                        dataRow["num"] = index;
                        dataRow["code"] = diagCode;
                        column = config.DiagnosisPOAColumns[index];
                        if (column != null)
                        {
                            dataRow["poa"] = row.GetFinalValue(column);
                        }
                        else
                        {
                            dataRow["poa"] = DBNull.Value;
                        }
                        diagsDt.Rows.Add(dataRow);
                        ++countDiagsAndProcs;
                    }
                }
            }

            return countDiagsAndProcs;
        }

        /// <summary>
        /// A normal call flushes a table only when its buffer holds more than
        /// NumberOfRowsToUpdateAtAtime rows. Since OnProcessRow calls this every 100 rows, a buffer
        /// can pass that limit before it is swapped, and grows further while the previous write of
        /// that table runs. A forced call flushes every table, empty or not.
        /// </summary>
        private void CheckFlush(bool demand)
        {
            if (demand || mainDt.Rows.Count > global.NumberOfRowsToUpdateAtAtime)
            {
                FlushTable(demand, ref mainDt, ref mainDt2, ref mainBcp, ref mainWriteTask,
                    c => Interlocked.Add(ref progress.OutputRowsSaved_Main, c));
            }

            if (idBcp != null)
            {
                if (demand || idDt.Rows.Count > global.NumberOfRowsToUpdateAtAtime)
                {
                    // The patient ID table has no saved counter of its own, so its completion
                    // action does nothing; its rows still count toward OutputRowsSaved_Total.
                    FlushTable(demand, ref idDt, ref idDt2, ref idBcp, ref idWriteTask,
                        c => { });
                }
            }

            if (demand || procsDt.Rows.Count > global.NumberOfRowsToUpdateAtAtime)
            {
                FlushTable(demand, ref procsDt, ref procsDt2, ref procsBcp, ref procsWriteTask,
                    c => Interlocked.Add(ref progress.OutputRowsSaved_Procedures, c));
            }

            if (demand || diagsDt.Rows.Count > global.NumberOfRowsToUpdateAtAtime)
            {
                FlushTable(demand, ref diagsDt, ref diagsDt2, ref diagsBcp, ref diagsWriteTask,
                    c => Interlocked.Add(ref progress.OutputRowsSaved_Diagnoses, c));
            }
        }

        /// <summary>
        /// If the previous write for this table is still running, a normal call returns and keeps
        /// buffering. A forced call polls every 100 ms until that write ends. A write that fails is
        /// logged and recorded as an error for the load's result, its rows are dropped, and it
        /// does not throw, so the next swap is not blocked.
        /// </summary>
        private void FlushTable(bool demand, ref DataTable activeTable, ref DataTable passiveTable, ref SqlBulkCopy bcp, ref Task task, Action<int> completionAction)
        {
            if (task != null)
            {
                if (!task.IsCompleted)
                {
                    if (demand)
                    {
                        while (!task.IsCompleted)
                            Thread.Sleep(100);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            string tableName = bcp.DestinationTableName;

            global.Logger.Log($"Flushing {activeTable.Rows.Count} rows to table {tableName}");
            // The spare buffer enters load mode before it becomes active, and the outgoing buffer
            // leaves load mode before it is written. After the exchange, activeTable holds the
            // spare and passiveTable holds the rows to write.
            passiveTable.BeginLoadData();
            passiveTable = Interlocked.Exchange(ref activeTable, passiveTable);
            passiveTable.EndLoadData();

            // Lambdas cannot capture ref parameters, so the table and bulk copy are copied to
            // locals for the task.
            DataTable toCopy = passiveTable;
            SqlBulkCopy copyOperation = bcp;
            // The stored task is the continuation, not the write itself. When the body ends
            // without throwing, the OnlyOnFaulted continuation is cancelled, which still counts as
            // completed, so the wait loop above ends in either case.
            task = Task.Factory.StartNew(() =>
            {
                int rows = toCopy.Rows.Count;
                bool success = false;
                try
                {
                    // The lock serialises use of the one connection that the four bulk copies
                    // share, so writes from different tables never run at the same time.
                    lock (connectionWriteLock)
                    {
                        copyOperation.WriteToServer(toCopy);
                    }
                    success = true;
                }
                catch (Exception ex)
                {
                    global.Logger.Log($"Unexpected exception while bulk loading data into table {tableName}. {rows} row(s) have been discarded.\r\n{ex}");
                    global.AddError($"Error saving {tableName} data to database: {rows} row(s) have been discarded. {ex.Message}");
                }
                // The buffer is cleared whether or not the write worked, so it is empty when the
                // next swap makes it active again.
                toCopy.Clear();
                if (success)
                {
                    Interlocked.Add(ref progress.OutputRowsSaved_Total, rows);
                    completionAction(rows);
                }
            }).ContinueWith(t => global.Logger.ShowError($"Error saving {tableName} data to database: {t.Exception.Flatten()}"), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Counts rows seen by OnProcessRow to space out flush checks. Around the wrap from 32767
        /// to -32768 the gap between checks is 136 rows: 67 after 32700, one to wrap, and 68 to
        /// reach -32700.
        /// </summary>
        private short processedRowCount = 0;

        private readonly object connectionWriteLock = new object();
    }
}
