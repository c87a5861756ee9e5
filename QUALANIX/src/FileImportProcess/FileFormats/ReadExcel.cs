/*
 * Reads an Excel sheet through OLE DB for the import screen. ReadColumnNamesFromFile and
 * LoopThroughFile each build a connection string from the file extension and open the sheet named
 * in the mapping with HDR=NO. Each closes its reader and connection in finally. Because HDR=NO
 * returns the heading row as data, the first row gives the column names, and the constructor tells
 * the screen to skip it during the full read. LoopThroughFile stores the sheet's row count for
 * GetTotalRowCount and records each mapped column's provider data type before reading rows.
 * GetOfficeVersion starts Excel over COM to report a version label.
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
    public class ReadExcel : CFileReader
    {
        private int maxOccupiedCol;
        private int maxOccupiedRow;
        /// <summary>
        /// Set from the COUNT(*) query in LoopThroughFile; it stays 0 until that runs.
        /// </summary>
        private int totalFileRowCount;

        public ReadExcel(string filename, Mapping mapping, FileReaderScreen screen) : base(filename, mapping, screen)
        {
            screen.SkipFirstRow = true;  // I don't know of an applicable situation where excel files don't have column headings on them
        }

        public string GetOfficeVersion()
        {
            string ver = string.Empty;

            // Starts a COM instance from a fixed class id and treats it as an Excel Application,
            // which is hidden, asked for its version, then quit and released.
            Type appType = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
            Microsoft.Office.Interop.Excel.Application appInst
                = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(appType);

            appInst.Visible = false;

            // Maps version strings to labels; any version not listed, such as "15.0", yields "Not
            // supported".
            switch (appInst.Version.ToString())
            {
                case "11.0":
                    ver = "2003";
                    break;
                case "12.0":
                    ver = "2007";
                    break;
                case "14.0":
                    ver = "2010";
                    break;
                default:
                    ver = "Not supported";
                    break;
            }

            // Quitting and releasing the COM reference lets the started Excel instance end before
            // the label is returned.
            appInst.Quit();
            Marshal.ReleaseComObject(appInst);

            return ver;
        }
        /// <summary>
        /// Just open the file, read the first row and return names
        /// </summary>
        /// <returns></returns>
        public override string[] ReadColumnNamesFromFile()
        {
            FileInfo fi1 = new FileInfo(global.options.SelectedInputFilename);

            string strCon = QUALANIX.Business.OLEDBProvider.GetOLEDBProvider();

            // The .xls branch uses Excel 8.0 properties and .xlsx uses Excel 12.0. HDR=NO makes
            // the first row come back as data, which is where the headings are read from. Other
            // extensions get no Data Source.
            if (fi1.Name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                strCon = strCon + "Data Source=" + global.options.SelectedInputFilename + ";" +
                "Extended Properties=\"Excel 8.0;IMEX=1;HDR=NO;\"";
            }
            else if (fi1.Name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                strCon = strCon + "Data Source=" + global.options.SelectedInputFilename + ";" +
                "Extended Properties=\"Excel 12.0;IMEX=1;HDR=NO;\"";
            }

            OleDbConnection cnn = null;
            OleDbDataReader rdr = null;
            try
            {
                cnn = new OleDbConnection(strCon);
                cnn.Open();

                // Brackets delimit the sheet name, so each ] in it is doubled to keep it inside
                // the identifier; a null name becomes an empty one.
                string sqlStr = "SELECT * FROM [" + (mapping.ExcelSheetName ?? "").Replace("]", "]]") + "]";

                OleDbCommand cmd = new OleDbCommand(sqlStr, cnn);
                rdr = cmd.ExecuteReader();

                // An empty sheet records an error and returns null rather than throwing, so
                // callers receive a null array.
                if (!rdr.Read())
                {
                    global.AddError("Unable to open Excel file to read the first row");
                    global.Logger.Log("Unable to open Excel file to read the first row");
                    return null;  // Shouldn't happen
                }
                
                // Headings are capped at MAXCOLS: a sheet with more fields yields MAXCOLS names
                // and the extra columns are left out. Blank heading cells give null entries.
                string[] columnHeadings = new string[rdr.FieldCount <= global.MAXCOLS ? rdr.FieldCount : global.MAXCOLS]; 

                for (int i = 0; i < rdr.FieldCount && i < global.MAXCOLS; i++)
                {
                    if (rdr.IsDBNull(i))
                    {
                        columnHeadings[i] = null;
                    }
                    else
                    {
                        columnHeadings[i] = rdr[i].ToString();
                    }
                }
                return columnHeadings;

            }
            catch (OleDbException oe)
            {
                // Only OLE DB failures become a recorded error and a null result; other exceptions
                // reach the caller.
                global.AddError(oe);
                global.Logger.Log(oe.ToString());
                return null;
            }
            finally
            {
                // Runs on every exit path, including the early null returns, so the reader and
                // connection are closed.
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
            string strCon = QUALANIX.Business.OLEDBProvider.GetOLEDBProvider();

            FileInfo fi1 = new FileInfo(global.options.SelectedInputFilename);

            // Same extension-based connection string as ReadColumnNamesFromFile, with the first
            // row returned as data.
            if (fi1.Name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                strCon = strCon + "Data Source=" + global.options.SelectedInputFilename + ";" +
                "Extended Properties=\"Excel 8.0;IMEX=1;HDR=NO;\"";
            }
            else if (fi1.Name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                strCon = strCon + "Data Source=" + global.options.SelectedInputFilename + ";" +
                "Extended Properties=\"Excel 12.0;IMEX=1;HDR=NO;\"";
            }

            OleDbConnection cnn = null;
            OleDbDataReader rdr = null;

            try
            {
                cnn = new OleDbConnection(strCon);
                cnn.Open();

                string sqlStr = "SELECT * FROM [" + (mapping.ExcelSheetName ?? "").Replace("]", "]]") + "]";

                // The count query uses the same escaped sheet name and runs on the same open
                // connection as the data query.
                string qryRows = "select count(*) from [" + (mapping.ExcelSheetName ?? "").Replace("]", "]]") + "]";

                OleDbCommand cmd = new OleDbCommand(sqlStr, cnn);
                OleDbCommand cmdRows = new OleDbCommand(qryRows, cnn);
                rdr = cmd.ExecuteReader();

                int fileRowCount = (int)cmdRows.ExecuteScalar();

                totalFileRowCount = fileRowCount;

                 // Runs once before the first Read, so the screen's mapped columns have their
                 // input types before any ProcessRow call.
                 GetColumnInputDatatypes(rdr);

                // The progress maximum is the file length in kilobytes, integer-divided: a
                // 5,000-byte file gives 4.
                screen.StartProcessingFile(fi1.Length / 1024);
                fileSizeInBytes = fi1.Length;

                while (!CancelPressed && rdr.Read())
                {
                    rowsRead++;
                    // rowsRead is counted before this test, so with MaxLinesToRead 10 the tenth
                    // row breaks the loop and nine rows are processed; 0 means no limit.
                    if (rowsRead >= debug.MaxLinesToRead && debug.MaxLinesToRead != 0)
                        break;

                    UpdateReadProgress(rowsRead, fileRowCount, fileSizeInBytes);

                    //Values typed as something like "N/A" will show up as empty cells on the spreadsheet,
                    //but will read as containing the string "N/A".  ReadExcel must distinguish between
                    //the truly empty fields (which are returned as DBNull) and these N/A fields.

                    string valAsString;
                    // The row array is sized to the reader's field count, with no MAXCOLS cap
                    // here.
                    string[] s = new string[rdr.FieldCount];

                    int numOfNonEmptyCols = 0;

                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        // DBNull, an empty string and "." all become null and do not count toward
                        // the non-empty total; text such as "N/A" is kept as a value.
                        if (rdr.IsDBNull(i))
                            s[i] = null;
                        else
                        {
                            valAsString = rdr[i].ToString();
                            if (valAsString.Equals("") || valAsString.Equals("."))
                                s[i] = null;
                            else
                            {
                                s[i] = rdr[i].ToString();
                                numOfNonEmptyCols++;
                            }
                        }
                    } // End for each item in row

                    // A row with no non-empty cell is counted as empty and never reaches
                    // ProcessRow.
                    if (numOfNonEmptyCols > 0)
                        screen.ProcessRow(rowsRead, s, s.Length);
                    else
                        screen.emptyRowsRead++;
                }

                // Final display update after the loop, since UpdateReadProgress fires only on
                // selected rows; true is returned even when no row was read or the loop was
                // canceled.
                screen.SetRecordsRead(rowsRead);
                screen.UpdateStatsDisplay(rowsRead);
                screen.FinishWithFile();

                return true;
            }
            catch (FileImportException)
            {
                // FileImportException passes through unchanged; IO and OLE DB errors are wrapped
                // as FileImportException and anything else as InternalWinQIImportException.
                throw;
            }
            catch (IOException fe)
            {
                throw new FileImportException("Error reading input file. Please select another file.", fe);
            }
            catch(OleDbException oe)
            {
                throw new FileImportException("Error reading input file. Please select another file.", oe);
            }
            catch (Exception e)
            {
                throw new InternalWinQIImportException("Unexpected error reading input file. Please select another file.", e);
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
        /// Throttles screen updates: the record count is set on rows 1, 101, 201 and so on, and the
        /// spinner and stats refresh only on rows 1, 301, 601 and so on.
        /// </summary>
        protected virtual void UpdateReadProgress(int rowsRead, int fileRowCount, long fileSizeInBytes)
        {
            // We don't call this every time, because it sometimes updates quite slowly
            if (rowsRead % 100 == 1)
            {
                // We don't call this twice as often, because it sometimes updates quite slowly
                if (rowsRead % 300 == 1)
                {
                    screen.Spin();
                    screen.UpdateStatsDisplay(rowsRead);
                }
                screen.SetRecordsRead(rowsRead);
            }
        }

        /// <summary>
        /// Returns 0 until LoopThroughFile has run the count query.
        /// </summary>
        public override int GetTotalRowCount()
        {
            return totalFileRowCount;
        }

        public override void GetColumnInputDatatypes(System.Data.OleDb.OleDbDataReader rdr)
        {
            // With no screen or column list there is nothing to record, so the method returns
            // without touching the reader.
            if (screen == null || screen.columns == null) return;

            global.Logger.Log("Getting column data types for " + rdr.FieldCount + " columns.");
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                // Reader fields past the end of screen.columns, and null or unmapped columns, are
                // skipped; the type name comes from the provider.
                if (i < screen.columns.Length && screen.columns[i] != null && screen.columns[i].hasMapping)
                {
                    screen.columns[i].inputDataType = rdr.GetDataTypeName(i);
                }
            }
        }

    }
}
