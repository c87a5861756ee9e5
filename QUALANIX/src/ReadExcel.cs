/*
 * Reads one worksheet of an .xls or .xlsx workbook through OLE DB and feeds it to the
 * FileReaderScreen. ReadColumnNamesFromFile opens the sheet with HDR=NO, so the header row comes
 * back as ordinary data, and it returns the first row's values as column names. LoopThroughFile
 * reopens the sheet and stores a count(*) for GetTotalRowCount. It records the provider's type
 * name for each mapped column, then reads every row, skipping rows whose cells are all blank.
 * UpdateReadProgress limits how often the screen is refreshed. Each public read method opens and
 * closes its own connection.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using ZENVITRA.DataApplicationBlock;
using QUALANIX.Business;
using Microsoft.Office.Interop.Excel;

namespace QUALANIX
{
    public class ReadExcel : CFileReader
    {
        private int maxOccupiedCol = 0;
        private int maxOccupiedRow = 0;
        /// <summary>
        /// Set from the sheet's count(*) inside LoopThroughFile; it stays 0 until that call gets
        /// that far, so GetTotalRowCount returns 0 before then.
        /// </summary>
        private int totalFileRowCount = 0;

        #region constructors
        /// <summary>
        /// Sets SkipFirstRow to true because the connection uses HDR=NO, so the sheet's header row
        /// reaches LoopThroughFile as its first data row, and the screen is told so.
        /// </summary>
        public ReadExcel(string filename, Mapping mapping, FileReaderScreen screen) : base (filename, mapping, screen)
        {
            screen.SkipFirstRow = true;
        }
        #endregion

        #region methods

        /// <summary>
        /// Starts a hidden Excel application, maps its Version string to a year label, and quits
        /// it; any version not listed yields "Not supported".
        /// </summary>
        public string GetOfficeVersion()
        {
            string officeVersion = string.Empty;
            Microsoft.Office.Interop.Excel.Application ExcelApp = new Microsoft.Office.Interop.Excel.Application();
            ExcelApp.Visible = false;
            switch(ExcelApp.Version.ToString())
            {
                case "11.0": //2003
                    officeVersion = "2003";
                    break;
                case "12.0": //2007
                    officeVersion = "2007";
                    break;
                case "14.0": //2010
                    officeVersion = "2010";
                    break;
                default:
                    officeVersion = "Not supported";
                    break;
            }
            ExcelApp.Quit();
            return officeVersion;
        }

        public override string[] ReadColumnNamesFromFile()
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(global.options.SelectedInputFilename);

            // The provider prefix gets a Data Source and Extended Properties chosen by extension:
            // Excel 8.0 for .xls and Excel 12.0 for .xlsx. IMEX=1 reads mixed-type columns as
            // text, and HDR=NO makes the first row data rather than column names.
            string strConn = OLEDBProvider.GetOLEDBProvider();
            // The extension test ignores case, and a name ending in neither extension gets no Data
            // Source.
            if (fileInfo.Name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                strConn = strConn + "Data Source=" + global.options.SelectedInputFilename + ";" + "Extended Properties=\"Excel 8.0;IMEX=1;HDR=NO;\"";
            }
            else if (fileInfo.Name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                strConn = strConn + "Data Source=" + global.options.SelectedInputFilename + ";" + "Extended Properties=\"Excel 12.0;IMEX=1;HDR=NO;\"";
            }

            OleDbConnection odbcConn = null;
            OleDbDataReader reader = null;

            try
            {
                odbcConn = new OleDbConnection(strConn);
                odbcConn.Open();
                // The sheet name from the mapping is placed inside square brackets as the table
                // name.
                OleDbCommand odbcCmd = new OleDbCommand("SELECT * FROM [" + mapping.ExcelSheetName + "]", odbcConn);
                reader = odbcCmd.ExecuteReader();

                // An empty sheet has no first row to use as names, so the method logs an error and
                // returns null.
                if (reader.Read() == false)
                {
                    global.AddError("Unable to open Excel file to read the first row");
                    global.Logger.Log("Unable to open Excel file to read the first row");
                    return null;
                }

                // The array holds at most MAXCOLS entries; for example, with 12 fields and a
                // MAXCOLS of 10 it has 10 slots, and columns 10 and 11 are ignored.
                string[] arrFieldNames = new string[(reader.FieldCount <= global.MAXCOLS) ? reader.FieldCount : global.MAXCOLS];
                for (int colNum = 0; colNum < reader.FieldCount && colNum < global.MAXCOLS; colNum++)
                {
                    if (reader.IsDBNull(colNum))
                    {
                        // A blank header cell gives a null name in that position, so later
                        // positions keep their column index.
                        arrFieldNames[colNum] = null;
                    }
                    else
                    {
                        arrFieldNames[colNum] = reader[colNum].ToString();
                    }
                }
                return arrFieldNames;
            }
            catch (System.Data.OleDb.OleDbException odbcEx)
            {
                // Only OleDbException is caught here and turned into a null result; other
                // exception types pass to the caller.
                global.AddError(odbcEx);
                global.Logger.Log(odbcEx.ToString());
                return null;
            }
            finally
            {
                // Runs on every exit path, including the early return for an empty sheet, and
                // closes the reader before its connection.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                if (odbcConn != null && odbcConn.State == ConnectionState.Open)
                {
                    odbcConn.Close();
                }
            }
        }

        public override bool LoopThroughFile()
        {
            string strSQL;

            string strConn = OLEDBProvider.GetOLEDBProvider();

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(global.options.SelectedInputFilename);

            // Uses the same extension rules as ReadColumnNamesFromFile.
            if (fileInfo.Name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                strConn = strConn + "Data Source=" + global.options.SelectedInputFilename + ";" + "Extended Properties=\"Excel 8.0;IMEX=1;HDR=NO;\"";
            }
            else if (fileInfo.Name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                strConn = strConn + "Data Source=" + global.options.SelectedInputFilename + ";" + "Extended Properties=\"Excel 12.0;IMEX=1;HDR=NO;\"";
            }

            OleDbConnection odbcConn = null;
            OleDbCommand odbcCmd;
            OleDbDataReader reader = null;

            try
            {
                odbcConn = new OleDbConnection(strConn);
                odbcConn.Open();

                strSQL = "SELECT * FROM [" + mapping.ExcelSheetName + "]";
                string strGetFetchCount = "select count(*) from [" + mapping.ExcelSheetName + "]";

                odbcCmd = new OleDbCommand(strSQL, odbcConn);
                OleDbCommand odbcCmd2 = new OleDbCommand(strGetFetchCount, odbcConn);

                reader = odbcCmd.ExecuteReader();
                // The count runs as a second command on the same connection; its result is the
                // provider's row count and includes the header row, because HDR=NO is set.
                int rc = (int)(odbcCmd2.ExecuteScalar());
                totalFileRowCount = rc;

                // Column types are taken from the reader's schema before any row is read.
                GetColumnInputDatatypes(reader);
  
                // Passes the size to the screen in whole kilobytes; for example, 5,500 bytes gives
                // 5. The exact byte count is kept in the field.
                screen.SetFileSize(fileInfo.Length / 1024);
                fileSizeInBytes = fileInfo.Length;

                while (CancelPressed == false && reader.Read()) //read the excel file
                {
                    rowsRead++;

                    // A MaxLinesToRead of 0 means no limit. Otherwise the loop stops as soon as
                    // rowsRead reaches the limit, and that row is not processed.
                    if (rowsRead >= debug.MaxLinesToRead && debug.MaxLinesToRead != 0)
                        break;
                    {
                        UpdateReadProgress(rowsRead, rc, fileSizeInBytes);
                        string cellValue;
                        string[] arrFieldValues = new string[reader.FieldCount];
                        int nonEmptyCount = 0;
                        for (int colNum = 0; colNum < reader.FieldCount; colNum++) //loop thru'  one row - for each column
                        {
                            if (reader.IsDBNull(colNum))
                            {
                                arrFieldValues[colNum] = null;
                            }
                            else
                            {
                                cellValue = reader[colNum].ToString();
                                // A cell whose text is empty or a single "." is stored as null and
                                // does not count as content.
                                if (cellValue.Equals("") || cellValue.Equals("."))
                                {
                                    arrFieldValues[colNum] = null;
                                }
                                else
                                {
                                    arrFieldValues[colNum] = reader[colNum].ToString();
                                    nonEmptyCount++;
                                }
                            }
                        } //end of for loop for the row - which is each column
                        // Only rows with at least one real value go to ProcessRow. A row that is
                        // entirely null, empty or "." only increases emptyRowsRead.
                        if (nonEmptyCount > 0)
                        {
                            screen.ProcessRow(rowsRead, arrFieldValues, arrFieldValues.Length);
                        }
                        else
                        {
                            screen.emptyRowsRead++;
                        }
                    }
                } //end of for loop for all the rows
                // Also reached after cancellation, so the final counts and FinishWithFile still
                // run and the method returns true.
                screen.SetRecordsRead(rowsRead);
                screen.UpdateStatsDisplay(rowsRead);
                screen.FinishWithFile();
                return true;
            }
            catch (System.Data.OleDb.OleDbException odbcEx)
            {
                global.AddError(odbcEx);
                global.Logger.Log(odbcEx.ToString());
                return false;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                if (odbcConn != null && odbcConn.State == ConnectionState.Open)
                {
                    odbcConn.Close();
                }
            }
        } // end of LoopThroughFile(
        #endregion methods

        // if you create a class derived from ReadExcel, you can override this method to update your own progress bar
        protected virtual void UpdateReadProgress(int rowsRead, int fileRowCount, long fileSizeInBytes)
        {
            // Runs for rows 1, 101, 201 and so on. Rows 1, 301, 601 and so on also spin the
            // indicator and refresh the stats. fileRowCount and fileSizeInBytes are passed for
            // overrides.
            if (rowsRead % 100 == 1) // update display every 100 lines
            {
                if( rowsRead % 300 == 1) // only report to the UI if we have read a multiple of 300 lines
                {
                    screen.Spin();
                    screen.UpdateStatsDisplay(rowsRead);
                }
                screen.SetRecordsRead(rowsRead); // User may have canceled
            }
        }


        /// <summary>
        /// Returns the count stored by LoopThroughFile.
        /// </summary>
        public override int GetTotalRowCount()
        {
            return this.totalFileRowCount;
        }

        public override void GetColumnInputDatatypes(OleDbDataReader rdr)
        {
            // Returns without changes when the screen or its column array is absent.
            if (screen == null || screen.columns == null)
                return;

            @global.Logger.Log("Getting column data types for " + rdr.FieldCount + " columns.");
            for (int i = 0; i < rdr.FieldCount; ++i)
            {
                // A type name is stored only for columns that have a slot in screen.columns and a
                // mapping; reader columns beyond that array are skipped.
                if (i < screen.columns.Length && screen.columns[i] != null && screen.columns[i].hasMapping)
                {
                    screen.columns[i].inputDataType = rdr.GetDataTypeName(i);
                }
            }
        }
    }

}
