/*
 * Reads a table from an Access database through OLE DB for the import screen. The connection
 * string is the provider prefix plus the selected file as data source, and the table comes from
 * mapping.AccessTableName. Column names are taken from the reader's schema rather than a data row,
 * so the constructor tells the screen not to skip the first row. LoopThroughFile counts the
 * table's rows for GetTotalRowCount and warns when the table has more columns than MAXCOLS. It
 * passes every row, empty or not, to the screen.
 */
using System;
using System.Linq;
using QUALANIX.FileImportProcess.FileFormats;
using System.Data.OleDb;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.IO;

namespace QUALANIX.FileImportProcess.FileFormats
{
    public class ReadMSAccess : CFileReader
    {
        /// <summary>
        /// Filled by the COUNT(*) query in LoopThroughFile; it stays 0 before that runs.
        /// </summary>
        private int totalFileRowCount;

        public ReadMSAccess(string filename, Mapping mapping, FileReaderScreen screen)
            : base(filename, mapping, screen)
        {
            // Access rows hold only data, because the names come from GetName, so no row is
            // skipped.
            screen.SkipFirstRow = false;  
        }

        /// <summary>
        /// This was just copied from the excel file reader.
        /// </summary>
        /// <returns></returns>
        public static string GetOfficeVersion()
        {
            string ver = string.Empty;
            Type appType = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
            Microsoft.Office.Interop.Excel.Application appInst
                = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(appType);

            string appVersion;
            // The try/finally quits and releases the COM instance even if setting Visible or
            // reading Version throws; the switch then runs on the saved string.
            try
            {
                appInst.Visible = false;
                appVersion = appInst.Version.ToString();
            }
            finally
            {
                appInst.Quit();
                Marshal.ReleaseComObject(appInst);
            }

            // Only "11.0" and "12.0" map to labels here; anything else reports "Not supported".
            switch (appVersion)
            {
                case "11.0":
                    ver = "2003";
                    break;
                case "12.0":
                    ver = "2007";
                    break;
                default:
                    ver = "Not supported";
                    break;

            }

            return ver;

        }

        private static string GetOfficeConnectionString()
        {
            return GetOfficeConnectionString(null);
        }

        private static string GetOfficeConnectionString(string MSOver)
        {
            // Only the provider prefix and Data Source are set, with no extended properties as in
            // the Excel reader. The @ marks global as an identifier.
            string connect = QUALANIX.Business.OLEDBProvider.GetOLEDBProvider() + "Data Source=";

            connect += @global.options.SelectedInputFilename + ";";

            return connect;
        }

        /// <summary>
        /// Just open the file, read the first row and return names
        /// </summary>
        /// <returns></returns>
        public override string[] ReadColumnNamesFromFile()
        {
            global.Logger.Log("Reading column names from MS Access File [" + mapping.AccessTableName + "]");
            FileInfo fi1 = new FileInfo(global.options.SelectedInputFilename);

            string connectionString = GetOfficeConnectionString();

            OleDbConnection cnn;
            OleDbDataReader rdr = null;
            // The table name is bracketed with any ] doubled, and a null name becomes an empty
            // one.
            string sqlStr = "SELECT * FROM [" + (mapping.AccessTableName ?? "").Replace("]", "]]") + "]";

            cnn = new OleDbConnection(connectionString);
            try
            {
                cnn.Open();

                OleDbCommand cmd = new OleDbCommand(sqlStr, cnn);
                rdr = cmd.ExecuteReader();

                string[] columnHeadings = new string[rdr.FieldCount];

                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    // Names come from the reader's schema, so no data row is read and an empty
                    // table still yields its headings; unlike the Excel reader there is no MAXCOLS
                    // cap.
                    columnHeadings[i] = rdr.GetName(i);
                }

                // Stops the screen's spinner before the names are returned.
                screen.SpinStop();
                return columnHeadings;

            }
            catch(Exception e)
            {
                // Any exception is recorded and shown, and null is returned instead of throwing.
                global.AddError("Reading header info for MS Access file", e);
                global.Logger.ShowError("Reading header info for MS Access file", e);
                return null;
            }
            finally
            {
                if (rdr != null && !rdr.IsClosed)
                {
                    rdr.Close();
                }
                if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
                {
                    cnn.Close();
                }
            }
        }
      
        /// <summary>
        /// This opens the file, then reads one line at a time, and calls the reader object to process the line of the value passed.
        /// </summary>
        /// <returns></returns>
            public override bool LoopThroughFile()
            {
                global.Logger.Log("Reading MS Access Table [" + mapping.AccessTableName + "]");
                // Screen preparation runs before the connection is opened.
                screen.PrepareToReadFile();

                FileInfo fi1 = new FileInfo(global.options.SelectedInputFilename);

                string strCon = GetOfficeConnectionString();

                OleDbConnection cnn;
                OleDbCommand cmd;
                OleDbDataReader rdr = null;

                string toRead = "SELECT * FROM [" + (mapping.AccessTableName ?? "").Replace("]", "]]") + "]";

                string qryRows = "SELECT count(*) FROM [" + (mapping.AccessTableName ?? "").Replace("]", "]]") + "]";
                cnn = new OleDbConnection(strCon);

                try
                {
                    cnn.Open();

                    cmd = new OleDbCommand(toRead, cnn);
                    OleDbCommand cmdRows = new OleDbCommand(qryRows, cnn);

                    rdr = cmd.ExecuteReader();

                    // I have a feeling that the data importer app only caches a certain amount of
                    // columns.  I haven't seen much documentation on a limit of column, so this is
                    // more of a hunch.

                    int fileRowCount = (int)cmdRows.ExecuteScalar();

                    // The count is kept for GetTotalRowCount and handed to UpdateReadProgress.
                    totalFileRowCount = fileRowCount;

                    // Checked once per table, not per row: the warning is raised once and the
                    // truncation flag tells the screen that columns were dropped.
                    if (rdr.FieldCount > global.MAXCOLS)
                    {
                        string msg = "The file has " + rdr.FieldCount + " columns, but "
                            + "this program only supports up to " + global.MAXCOLS + ""
                            + ".  The extra columns will not be read.";
                        global.AddWarning(msg);
                        global.Logger.ShowError(msg);
                        screen.someRowsWereTruncated = true;
                    }

                    screen.StartProcessingFile(fi1.Length / 1024);
                    fileSizeInBytes = fi1.Length;
                    while (!CancelPressed && rdr.Read())
                    {
                        rowsRead++;
                        // rowsRead is incremented before the limit test, so a limit of 10 stops
                        // after nine processed rows; 0 disables it.
                        if (rowsRead >= debug.MaxLinesToRead && debug.MaxLinesToRead != 0)
                        break;

                        UpdateReadProgress(rowsRead, fileRowCount, fileSizeInBytes);

                        // The array keeps the full field count while the loop below fills at most
                        // MAXCOLS entries. With FieldCount equal to MAXCOLS + 5, the last five
                        // slots stay null and s.Length still reports all fields.
                        string[] s = new string[rdr.FieldCount];

                        for (int i = 0; i < rdr.FieldCount && i < global.MAXCOLS; i++)
                        {
                            if (rdr.IsDBNull(i))
                                s[i] = null;
                            else
                                s[i] = rdr[i].ToString();
                        } // end for i

                        // There is no empty-row check here: rows whose cells are all null still go
                        // to ProcessRow, and emptyRowsRead is not changed.
                        screen.ProcessRow(rowsRead, s, s.Length);
                    } // End while loop

                    screen.SetRecordsRead(rowsRead);
                    screen.UpdateStatsDisplay(rowsRead);
                    screen.FinishWithFile();

                    // Returns true whenever no exception occurs, including zero rows or a cancel.
                    return true;
                }
                catch (FileImportException)
                {
                    throw;
                }
                catch (IOException ex)
                {
                    throw new FileImportException("Error reading input file. Please select another file.", ex);
                }
                catch (System.Data.SqlClient.SqlException ex2)
                {
                    // This handler matches SqlClient's exception type; an OleDbException is not
                    // listed and reaches the general handler as InternalWinQIImportException.
                    throw new FileImportException("Error reading input file. Please select another file.", ex2);
                }
                catch (Exception e)
                {
                    throw new InternalWinQIImportException("Unexpected error reading input file. Please select another file.", e);
                }
                finally
                {
                    // The reader is closed whenever it exists, then the connection if still open.
                    if (rdr != null)
                    {
                        rdr.Close();
                    }
                    if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                }
            }

            /// <summary>
            /// Updates less often than the Excel reader: the record count on rows 1, 301, 601 and
            /// so on, and the spinner and stats only on rows 1, 901, 1801 and so on.
            /// </summary>
            protected virtual void UpdateReadProgress(int rowsRead, int fileRowCount, long fileSizeInBytes)
            {

                // We don't call this every time, because it sometimes updates quite slowly
                if (rowsRead % 300 == 1)
                {
                    // We don't call this twice as often, because it sometimes updates quite slowly
                    if (rowsRead % 900 == 1)
                    {
                        screen.Spin();
                        screen.UpdateStatsDisplay(rowsRead);
                    }
                    screen.SetRecordsRead(rowsRead);
                }
            }

            /// <summary>
            /// Returns 0 until LoopThroughFile has stored the count.
            /// </summary>
            public override int GetTotalRowCount()
            {
                return totalFileRowCount;
            }
    }
}
