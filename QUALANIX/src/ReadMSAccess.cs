/*
 * Reads one table of an Access database file through OLE DB and passes its rows to the
 * FileReaderScreen. The connection string is the provider prefix plus the input file from global
 * options. ReadColumnNamesFromFile takes the names from the reader's schema. LoopThroughFile
 * stores a count(*) for GetTotalRowCount and sends every row, limited to MAXCOLS columns, to
 * ProcessRow. UpdateReadProgress limits how often the screen is refreshed.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;
using QUALANIX.Business;


namespace QUALANIX
{
    public class ReadMSAccess : CFileReader
    {

        /// <summary>
        /// Filled by LoopThroughFile from count(*); it stays 0 until then.
        /// </summary>
        private int totalFileRowCount = 0;

        #region constructors
        /// <summary>
        /// Column names come from the table schema rather than a data row, so the screen is told
        /// not to skip the first row.
        /// </summary>
        public ReadMSAccess(string filename, Mapping mapping, FileReaderScreen screen) : base(filename, mapping, screen)
        {
            screen.SkipFirstRow = false;
        }

        #endregion

        #region methods

        /// <summary>
        /// Starts a hidden Excel application to read its version; only the two listed versions get
        /// a year label, and everything else gives "Not supported".
        /// </summary>
        public static string GetOfficeVersion()
        {
            string officeVersion = string.Empty;
            Microsoft.Office.Interop.Excel.Application ExcelApp = new Microsoft.Office.Interop.Excel.Application();
            ExcelApp.Visible = false;
            switch (ExcelApp.Version.ToString())
            {
                case "11.0": //2003
                    officeVersion = "2003";
                    break;
                case "12.0": //2007
                    officeVersion = "2007";
                    break;
                default:
                    officeVersion = "Not supported";
                    break;
            }
            ExcelApp.Quit();
            return officeVersion;
        }


        private static string GetOfficeConnectionString()
        {
            // Passes null to the one-argument overload.
            return GetOfficeConnectionString(null);
        }

        /// <summary>
        /// Adds only a Data Source to the provider prefix; no Extended Properties are added for
        /// Access.
        /// </summary>
        private static string GetOfficeConnectionString(string MSOver)
        {
            string memo = OLEDBProvider.GetOLEDBProvider();
            return memo + "Data Source=" + global.options.SelectedInputFilename + ";";
        }

        public override string[] ReadColumnNamesFromFile()
        {
            @global.Logger.Log("Reading column names from MS Access File [" + mapping.AccessTableName + "]");

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(global.options.SelectedInputFilename);

            //Setup Connection String
            String MSConnString = GetOfficeConnectionString();

            //Create Connection

            OleDbConnection connection;

            //Create SQL Command
            //Table name can not contain any space or special character.
            OleDbDataReader reader = null;
            // The table name from the mapping is wrapped in square brackets.
            string SQL = "SELECT * FROM [" + mapping.AccessTableName + "]";
            connection = new OleDbConnection(MSConnString);

            try
            {
                //Open Connection
                connection.Open();

                OleDbCommand cmd = new OleDbCommand(SQL, connection);
                reader = cmd.ExecuteReader();

                // GetName reads the schema, so names are returned even when the table has no rows.
                string[] fieldNames = new string[reader.FieldCount];
                for (int colNum = 0; colNum < reader.FieldCount; colNum++)
                {
                    fieldNames[colNum] = reader.GetName(colNum);
                } //end of for loop for the row - which is each column
                // The spinner is stopped only on success.
                screen.SpinStop();
                return fieldNames;
            }
            catch (System.Exception ex1)
            {
                // Every exception type is caught, logged, recorded and shown to the user, and the
                // method returns null.
                global.AddError("Reading header info for MS Access file", ex1);
                global.Logger.ShowError("Reading header info for MS Access file", ex1);
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        public override bool LoopThroughFile()
        {
            @global.Logger.Log("Reading MS Access Table [" + mapping.AccessTableName + "]");

            // Called before the connection opens, so the screen is prepared even if opening fails.
            screen.PrepareToReadFile();

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(global.options.SelectedInputFilename);

            //Setup Connection String
            string MSConnString = GetOfficeConnectionString();

            //Create Connection
            OleDbConnection connection;

            //Create SQL Commands
            //Table name can not contain any space or special character.
            OleDbCommand command;
            OleDbDataReader reader = null;
            string sqlQuery = "SELECT * FROM [" + mapping.AccessTableName + "]";
            string strGetFetchCount = "SELECT count(*) FROM [" + mapping.AccessTableName + "]"; 
            connection = new OleDbConnection(MSConnString);

            try
            {
                //Open Connection
                connection.Open();

                command = new OleDbCommand(sqlQuery, connection);
                OleDbCommand odbcCmd2 = new OleDbCommand(strGetFetchCount, connection);

                reader = command.ExecuteReader();
                
                // Runs while the first reader is still open on the same connection.
                int rc = (int)(odbcCmd2.ExecuteScalar());
                totalFileRowCount = rc;

                // Extra columns are not rejected. The user is warned once, and the screen's
                // truncation flag is set.
                if (reader.FieldCount > global.MAXCOLS)
                {
                    string msg = "The file has " + reader.FieldCount + " columns, but this program only supports up to " + global.MAXCOLS + ".  The extra columns will not be read.";
                    global.AddWarning(msg);
                    global.Logger.ShowError(msg);
                    screen.someRowsWereTruncated = true;
                }

                screen.SetFileSize(fileInfo.Length / 1024);
                fileSizeInBytes = fileInfo.Length;

                while (CancelPressed == false && reader.Read()) //read the Access table
                {
                    rowsRead++;

                    if (rowsRead >= debug.MaxLinesToRead && debug.MaxLinesToRead != 0)
                        break;
                    {
                        UpdateReadProgress(rowsRead, rc, fileSizeInBytes);
                        string[] arrFieldValues = new string[reader.FieldCount];
                        // The array has FieldCount slots but only the first MAXCOLS are filled;
                        // for example, with 12 fields and a MAXCOLS of 10, slots 10 and 11 stay
                        // null while the length 12 is passed on.
                        for (int colNum = 0; colNum < reader.FieldCount && colNum < global.MAXCOLS; colNum++) //loop thru'  one row - for each column
                        {
                            if (reader.IsDBNull(colNum))
                            {
                                arrFieldValues[colNum] = null;
                            }
                            else
                            {
                                arrFieldValues[colNum] = reader[colNum].ToString();
                            }
                        } //end of for loop for the row - which is each column
                        // Unlike the Excel reader, there is no empty-row test here, so all-null
                        // rows also go to ProcessRow.
                        screen.ProcessRow(rowsRead, arrFieldValues, arrFieldValues.Length);
                    }
                } //end of for loop for all the rows
                // Also reached after cancellation or the debug line limit, and the method then
                // returns true.
                screen.SetRecordsRead(rowsRead);
                screen.UpdateStatsDisplay(rowsRead);
                screen.FinishWithFile();
                return true;
            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                global.AddError("SQL error reading header info for MS Access file", sqlEx);
                global.Logger.ShowError("SQL error reading header info for MS Access file", sqlEx);
                return false;
            }
            catch (Exception ex1)
            {
                global.AddError("Reading header info for MS Access file", ex1);
                global.Logger.ShowError("Reading header info for MS Access file", ex1);
                return false;
            }
            finally
            {
                // Closes the reader before the connection.
                if (reader != null)
                {
                    reader.Close();
                }
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }

        } // end of LoopThroughFile(
        #endregion methods



        // if you create a class derived from ReadMSAccess, you can override this method to update your own progress bar
        protected virtual void UpdateReadProgress(int rowsRead, int fileRowCount, long fileSizeInBytes)
        {
            // Runs for rows 1, 301, 601 and so on. Rows 1, 901, 1801 and so on also spin the
            // indicator and refresh the stats.
            if (rowsRead % 300 == 1) // only report to the UI if we have read a multiple of 300 lines
            {
                if (rowsRead % 900 == 1)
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

    }
}
