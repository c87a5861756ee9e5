/*
 * A Windows form that, once shown, starts a worker thread to read database settings from a key
 * configuration file named on the command line. It builds the connection string in global.dsn,
 * then bulk-loads every CSV file in a given folder into SQL Server. One special file goes to its
 * own lookup table. All other files are read through ParseCSV, typed against an empty schema query
 * of the target table, and written in batches with SqlBulkCopy. After the files, a cleanup stored
 * procedure and a fixed set of SQL script files from the same folder run, with progress and errors
 * shown through Log and LogBold.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Data.SqlClient;
using System.Data;

using QUALANIX.WinQI.Common;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic;
using System.Linq;

namespace QUALANIX
{
	public class LoadData : System.Windows.Forms.Form
	{
        public LoadData()
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
			// Log and LogBold hand their text to the window's thread; the check stays off for the
			// other window calls that the loader thread makes.
			Control.CheckForIllegalCrossThreadCalls = false;  // needed, the load runs on its own thread

            // cols is a separate array holding the same names, filled element by element below, so
            // later changes to the public columns array do not reach the loader.
            cols = new string[columns.Length];

            int i = 0;
            foreach (string c in columns)
            {
                cols[i++] = c;
            }
        }


        #region variables
        // ustility variables
        private bool PauseBeforeExit = false;

        // variables you might want to change
        public int maxErrors = 5;
        /// <summary>
        /// Rows gathered between bulk writes; the flush test uses the per-file record counter,
        /// which also counts records that failed to parse.
        /// </summary>
        public int batch = 5000;
        /// <summary>
        /// Records between progress lines in the log; with 20000 and a batch of 5000, a progress
        /// line follows every fourth flush.
        /// </summary>
        public int batchCheckPointInterval = 20000;

        // bail out if we read this many rows.  Simple test that works well.
        public int maxRowsToLoad = 10000000; 

        // name of the table
        public string target_table = "ahrqqi_codes_temp";
        
        // columns in the file, and order
        public string[] columns = { "FMTName", "Type", "FmtValStart", "FmtValEnd", "FmtResult",
                               "FmtValueDesc","FMTType","FMTEffective","FMTEnd", "Module"};

        // where is "Version" - colum number beginning from 0
        public int versionColumnNumber = 11;
        
        // info to help us know when we should give up
        public int rowCount;
        /// <summary>
        /// Column names used for the schema query, the bulk copy mappings and positional
        /// assignment: field j of a parsed record goes to cols[j].
        /// </summary>
        string[] cols;

        // if this is true, the first row holds headers and is skipped
        private bool Skip_first_row = true;
        /// <summary>
        /// Counts connection attempts in LoadFile across its recursive retries; it is never reset,
        /// so three failures in total end the load.
        /// </summary>
        int attemp = 0;
        #endregion


        #region Thread and UI Management

        // the main thread
        public void RunLoad()
		{
			string folder = null;
            var filePath = string.Empty;

            try
            {
                // Exactly two arguments are needed: the folder holding the CSV and SQL files, and
                // the key configuration file; any other count only logs the message and leaves the
                // window open.
                if (global.args.Length != 2)
                {
                    Log(string.Format("\n\nError.  You must pass both {0} and {1} to this program.\n", "folder path (of ICD codes files)", "file path (of registry key configuration)"));
                }
                else
                {
                    filePath = global.args[1];

                    // Settings are read first because LoadFile and every script connect with
                    // global.dsn; a false result here skips the load and leaves the window open
                    // with the close hint.
                    if (GetDatabaseDSNandHelpLocation(filePath))
                    {
                        folder = global.args[0];
                        if (LoadFile(folder))
                        {
                            // Full success closes the application; on a false result the window
                            // stays so the logged errors can be read.
                            ExitProgram();
                        }
                    }
                }

                Log("\n\nClick the X to close this window \n\n");
            }
            catch (Exception ex)
            {
                // Errors that escape LoadFile, such as a failing script or cleanup procedure, end
                // here and are only logged.
                Log(ex.Message + "\n");
            }
        }


        /// <summary>
        /// Runs on the form's Load event, wired in InitializeComponent, and moves the whole load to
        /// a new thread so the window keeps responding; a thread made this way is a foreground
        /// thread, so the process waits for it.
        /// </summary>
        private void Form3_Load(object sender, System.EventArgs e)
		{
			Thread oDataThread  = new Thread(new ThreadStart(RunLoad));
			oDataThread.Start();
		}
        /// <summary>
        /// A call from another thread returns as soon as it is queued; failures to queue or to
        /// append are swallowed, so logging never throws into the loader.
        /// </summary>
        public void Log(string msg)
        {
            // Mono's WinForms is not thread-safe: the loader thread's messages are written on the window's thread.
            if (LogWindow.InvokeRequired) { try { LogWindow.BeginInvoke(new Action(() => Log(msg))); } catch { } return; }
            try
            {
                LogWindow.AppendText(msg);
            }
            catch { };
        }


        /// <summary>
        /// Writes msg on its own line in dark red bold, then restores the previous selection colour
        /// and font so later Log text keeps the normal style; unlike Log, an error while appending
        /// here is not caught.
        /// </summary>
        public void LogBold(string msg)
        {
            // Mono's WinForms is not thread-safe: the loader thread's messages are written on the window's thread.
            if (LogWindow.InvokeRequired) { try { LogWindow.BeginInvoke(new Action(() => LogBold(msg))); } catch { } return; }
            LogWindow.AppendText("\n"); 
            var back = LogWindow.SelectionColor;
            var font = LogWindow.SelectionFont;
            LogWindow.SelectionColor = Color.DarkRed;

            LogWindow.SelectionFont = new Font(font, FontStyle.Bold);
            LogWindow.AppendText(msg + "\n"); //bold
            LogWindow.SelectionColor = back;
            LogWindow.SelectionFont = font;
        }

        #endregion

        /// <summary>
        /// Opens and closes one connection with global.dsn as a reachability test; on failure it
        /// shows a message box and returns false instead of throwing.
        /// </summary>
        private bool CheckForDatabaseConnectivity()
        {
            try
            {
                var cn = new SqlConnection(global.dsn);
                cn.Open();
                cn.Close();
                return true;
            }
            catch (Exception errMsg)
            {
                MessageBox.Show("ERROR - Program cannot connect to the database\n\nConnection String = '" + global.dsn + "'\n\nProgram will exit now");
                return false;
            }
        }

		/// <summary>
		/// fn is a folder: every *.csv in it is loaded, then the scripts in the same folder run. A
		/// connection, truncate, empty-file or loading error returns false before any script runs;
		/// true comes only after the script step.
		/// </summary>
		private bool LoadFile(String fn)
        {
            // Each retry below calls this method again, so every attempt waits these two seconds
            // first.
            Thread.Sleep(2000);
            SqlConnection cn = null;


			try
			{
                #region setup connection

                try
                {
                    attemp++;
                    cn = new SqlConnection(global.dsn);
                    cn.Open();
                }
                catch (SqlException e)
                {
                    Log("(Try " + attemp.ToString() + ") Error opening database: " + e.Message + "\n");
                    // With attemp at 1 or 2 the whole method runs again; the third failure returns
                    // false.
                    if (attemp < 3)
                        return LoadFile(fn);
                    else
                        return false;
                }

                #endregion


                // Set once before any file, so the time logged after each file covers everything
                // since truncation, not that file alone.
                DateTime StartTime = DateTime.Now;

                // clean up data table
                Log("Clearing previous data from " + target_table + " table\n");
				try 
				{
                    // The target table is emptied once per run, so rows from every general CSV in
                    // the folder accumulate in it; a failure here ends the load before anything is
                    // read.
                    SqlCommand cmdTrunTable = new SqlCommand("TRUNCATE TABLE " + target_table, cn);
                    // CommandTimeout is in seconds, so 300000 is about 83 hours; the cleanup and
                    // script commands use the same value.
                    cmdTrunTable.CommandTimeout = 300000;
                    cmdTrunTable.ExecuteNonQuery();
				} 
				catch (SqlException)
				{
					Log("Error deleting old data \n");
					return false;
				}

                #region Load File : Start
                foreach (String fileName in System.IO.Directory.GetFiles(fn, "*.csv"))
				{
					// This reader serves only the empty-file test further down; the records come
					// from ParseCSV, which opens the file again.
					System.IO.StreamReader file2 = new System.IO.StreamReader(fileName);
                    #region SetName_Description
                    // Strings.Right takes the last 24 characters, the exact length of
                    // "Set_Name_Description.csv", so any file name ending that way takes this
                    // branch; the comparison is case-sensitive.
                    if (Strings.Right(fileName, 24) == "Set_Name_Description.csv")
                    {
                        String truncateSql = "TRUNCATE TABLE lookup_setname_description";

                        int chunkSize = 100000;
                        int chunkCounter = 0;
                        // This file goes to its own two-column table, emptied first; every line,
                        // the first included, is read as quoted comma-separated fields, and a line
                        // with more than two fields makes Rows.Add throw into the outer handler.
                        using (TextFieldParser parser = new TextFieldParser(fileName))
                        {
                            parser.TextFieldType = FieldType.Delimited;
                            parser.Delimiters = new String[] { "," };
                            parser.HasFieldsEnclosedInQuotes = true;
                            DataTable dt = new DataTable("lookup_setname_description");

                            dt.Columns.Add("set_name");
                            dt.Columns.Add("description");
                            
                                using (SqlCommand cmdDeleteData = new SqlCommand(truncateSql, cn))
                                {
                                    cmdDeleteData.ExecuteNonQuery();
                                }

                                SqlBulkCopy bulkCopyTb1 = new SqlBulkCopy(cn);

                                bulkCopyTb1.DestinationTableName = "lookup_setname_description";
                                bulkCopyTb1.ColumnMappings.Add("set_name", "set_name");
                                bulkCopyTb1.ColumnMappings.Add("description", "description");


                                while (!parser.EndOfData)
                                {
                                    dt.Rows.Add(parser.ReadFields());
                                    chunkCounter += 1;

                                    // When the row counter reaches a multiple of chunkSize, a
                                    // progress line is logged and reading goes on.
                                    if (chunkCounter % chunkSize == 0)
                                    {
                                        Log("\n\t" + chunkCounter + "\t rows loaded");
                                    }

                                    // The write sits inside the loop, so each bulk copy sends one
                                    // row and the table is cleared after it; chunkSize only sets
                                    // how often progress is logged, e.g. at 100000 and 200000
                                    // rows.
                                    bulkCopyTb1.WriteToServer(dt);
                                    dt.Rows.Clear();

                                }

                            // Skips the general loader for this file; the continue is inside the
                            // using block, so the parser is disposed first.
                            continue; //Jump to next file

                        }// using

                    }
                    #endregion

                    #region Real Action

                    LogBold("\nThis program needs to load QUALANIX QI Common codes.\n\nDO NOT CLOSE THE WINDOW BEFORE IT COMPLETES\n");

					// an important variable
                    SqlBulkCopy bulkLoader = null;

                    // used to quickly look up data types in insert statment
					DataTable dataTypes = null;
					
                    // get column data types to match file data
					string sql = "SELECT TOP 0 ";
					int i = 0;

                    #region Column Map
					// Builds "SELECT TOP 0 c1, c2, ... FROM table": it returns no rows but fills
					// dataTypes with the table's columns and types, so NewRow yields rows shaped
					// like the target table.
					foreach(string w in cols)
					{
						if (i!=0)
							sql += ", ";
						i++;
						sql += w;
					}
					sql = sql + " FROM " + target_table;
                    #endregion
					try
					{
                        dataTypes = new DataTable();

                        SqlDataAdapter da = new SqlDataAdapter(sql, cn);
						da.Fill(dataTypes);
                        // Each cols name maps to the destination column of the same name, so the
                        // DataTable and the table must agree by name, not position.
                        bulkLoader = new SqlBulkCopy(cn);
                        bulkLoader.DestinationTableName = target_table;

                        foreach (String w in cols)
                        {
                            bulkLoader.ColumnMappings.Add(new SqlBulkCopyColumnMapping(w, w));
                        }
					}
					catch (Exception e2)
					{
                        Log(e2.ToString() + "\n");
					}
                    #region Nomain
					// eat the first row if we are supposed to
					if (Skip_first_row)
					{
						String temp = file2.ReadLine();
						// An empty file stops the whole load with false, including any files not
						// yet read.
						if (temp == null)
						{
							Log("The file is empty\n");
							return false;
						}
					}
					
					int count = 0;

                    // The whole file, minus its first line, is parsed into memory at once.
                    var l = ParseCSV(fileName);
                    #endregion
                    #region Load File
                    // Skips the first 10 parsed records, which are physical lines 2 to 11 (ParseCSV
                    // already dropped the header line), so the data starts on line 12.
                    var dataStartRow = 10;

                    foreach (var w in l.Skip(dataStartRow))
                    {
                            count++;
                            
                            // count rises before this test, so with 10000000 the ten-millionth
                            // record breaks out unused and at most 9999999 records are processed
                            // per file.
                            if (count >= maxRowsToLoad)
                            {
                                break;
                            }


                            DataRow r = dataTypes.NewRow();
                            // Module is the file name up to its first underscore, e.g.
                            // "XYZ_codes.csv" gives "XYZ"; a name without an underscore gives the
                            // whole name.
                            var module = Path.GetFileNameWithoutExtension(fileName).Split('_')[0];
                            // The record's fields go into an array one slot longer, with the
                            // module name in the last slot.
                            var empArray1 = new string[w.Length + 1];
                            int ix = 0;
                            foreach (var item in w)
                            {
                                empArray1[ix] = item;
                                ix++;
                            }
                            // Add your attribute.
                            empArray1[ix] = module;
                            bool bad = false;

                            // The loop stops at the shorter array, so with 10 names in cols a
                            // 9-field record puts its module in column 9 (Module), while a record
                            // of 10 or more fields loses the module and any fields past the tenth.
                            for (int j = 0; j < empArray1.Length && j < cols.Length; j++)
                            {

                                if (j == versionColumnNumber)
                                {
                                    int t = 0;
                                    try
                                    {
                                        t = int.Parse(empArray1[j]);
                                        r[cols[j]] = t;
                                    }
                                    catch (Exception e)
                                    {
                                        // A bad value drops only this record; count still includes
                                        // it.
                                        bad = true;
                                        Log("Error parsing line" + count + " : >>" + empArray1[j] + "<<" + e.Message + "\n");
                                    }
                                }
                                else
                                {
                                    r[cols[j]] = empArray1[j];
                                }
                            }

                            if (!bad)
                            {
                                dataTypes.Rows.Add(r);
                                // Flushes follow count, not rows added: with batch 5000 a write
                                // happens at counts 5000, 10000 and so on, and is skipped at a
                                // multiple whose record was bad, leaving those rows for the next
                                // flush.
                                if ((count % batch == 0) )
                                {
                                    bulkLoader.WriteToServer(dataTypes);
                                    Log(".");
                                    dataTypes.Clear();
                                }
                                if ((count % batchCheckPointInterval == 0))
                                {
                                    Log("\n\t" + count + "\t rows loaded");
                                }
                            }

                    }

					//close the file    
					file2.Close();

					Log("\n\nRead " + count + " rows from the file " + fileName + "\n");

                    // Sends the rows left after the last full batch, e.g. 12345 records give
                    // writes at 5000 and 10000 and 2345 rows here, if none was bad.
                    bulkLoader.WriteToServer(dataTypes);
                    dataTypes.Clear();
                    
                    Log("\n" + count + " rows loaded. \n");
                    
                    double elapsed = Math.Round((DateTime.Now - StartTime).TotalSeconds, 1);
					Log("Loaded " + count + " in " + elapsed + " seconds\n");
					// The field starts false; when it is set, the box appears after every general
					// file, not once per run.
					if (PauseBeforeExit)
					{     //Pause so user can see progress
						MessageBox.Show("All done!");
					}
                    #endregion
                    
                    #endregion //of: Real Action
				}// loop for multiple files
                #endregion
			}
			catch (Exception efd)
			{
				// Any other error, including a bulk copy failure mid-file, logs only its message
				// and returns false; rows from earlier writes stay in the table.
				Log(efd.Message); 
				return false;
			}
            finally
            {
                try
                {
                    // The loader connection closes before the script step, which opens its own
                    // connections.
                    if (cn!=null && cn.State==ConnectionState.Open) cn.Close();
                }
                catch (Exception ex)
                {
                }
            }

            #region script execution
            LogBold("\nThis program is executing scripts to the database.\n\nDO NOT CLOSE THE WINDOW BEFORE IT COMPLETES\n");

            // The cleanup runs after all CSV data is in; its errors are not caught here and reach
            // RunLoad's handler, which then skips the scripts and the exit.
            ExecuteAhrqqiCodeCleanup(global.dsn);

            Dictionary<string, string> scripts = new Dictionary<string, string>();
            scripts.Add("Loading Data", "15 Data.sql");
            scripts.Add("Loading Risk Adjustment Covariates", "16 RA Covariates.sql");
            scripts.Add("Loading Risk Adjustment Rates", "17 RA Rates.sql");
            scripts.Add("Loading Additional Metadata", "20 Data Processing.sql");
            scripts.Add("Loading Raw Indicator Rules", "21 Indicator Logic.sql");
            scripts.Add("Compiling Indicator Rules", "22 Post Processing.sql");
            scripts.Add("Loading Data Constraints", "23 Constraints.sql");

            // Each value names a file in the load folder; ExecuteSql passes over a missing file
            // without notice, and an error in one script stops the rest.
            foreach (KeyValuePair<string, string> script in scripts)
            {
                Log("\n" + script.Key);
                ExecuteSql(Path.Combine(fn, script.Value));
            }
            Log("\n");

            #endregion
            return true;
		}


        /// <summary>
        /// Reads the CSV at path into a list of field arrays, skipping the first line. A parse
        /// error shows a message box and is then passed on to the caller.
        /// </summary>
        public List<string[]> ParseCSV(string path)
        {
            List<string[]> parsedData = new List<string[]>();

            using (TextFieldParser parser = new TextFieldParser(path))
            {
                // Consumes the first physical line as raw text; TextFieldParser honours quoted
                // fields by default, so commas inside quotes stay in one field.
                parser.ReadLine();

                try
                {
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(",");
                    while (!parser.EndOfData)
                    {
                        //Processing row
                        parsedData.Add(parser.ReadFields());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    throw;
                }
            }

            return parsedData;
        }


        /// <summary>
        /// Runs the cleanup stored procedure on its own connection; the catch rethrows unchanged,
        /// so callers see the original exception.
        /// </summary>
        private void ExecuteAhrqqiCodeCleanup(string dsn)
        {
            try
            {
                using (var cn = new SqlConnection(dsn))
                {
                    cn.Open();
                    using (SqlCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandTimeout = 300000;
                        cmd.CommandText = "Clean_ahrqqi_code";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the whole file as one command on a fresh connection, and a missing file returns
        /// silently; SqlClient sends the text as a single batch, so the file cannot use GO
        /// separators.
        /// </summary>
        private void ExecuteSql(string fileName)
        {
            if (File.Exists(fileName))
            {
                var txt = File.ReadAllText(fileName);

                try
                {
                    using (var cn = new SqlConnection(global.dsn))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandTimeout = 300000;
                            cmd.CommandText = txt;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
        }

		#region menu and show dialogs
		/// <summary>
		/// Ends the message loop started in Main, which closes the form.
		/// </summary>
		public void ExitProgram()
		{
			Application.Exit();
		}
        #endregion

        #region dsn and registry

        /// <summary>
        /// Replaces global.dsn from the key configuration file. A missing file returns false with
        /// no log line; an empty server keeps the default dsn and still returns true. An
        /// authentication value other than "0" or "1", e.g. "2", also leaves global.dsn unchanged
        /// while returning true.
        /// </summary>
        public bool GetDatabaseDSNandHelpLocation(string filePath)
        {
            string server = null;
            string database = null;
            string authentication = null;
            string username = null;
            string password = null;

            bool endFunction = true;

            try
            {
                if (!File.Exists(filePath)) return false;

                // initialize the static class passing it the regkey file
                try
                {
                    ConfigFile.Initialize(filePath);
                }
                catch (Exception e2)
                {
                    Log("Registry Key Configuration File was not in the expected format: " + e2.Message);
                    return false;
                }

                //Get values from registry
                string reg_server = ConfigFile.GetKeyValue("IS_SQLSERVER_SERVER");
                string reg_database = ConfigFile.GetKeyValue("IS_SQLSERVER_DATABASE");
                string reg_authentication = ConfigFile.GetKeyValue("IS_SQLSERVER_AUTHENTICATION");
                string reg_username = ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME");
                string reg_password = ConfigFile.GetKeyValue("IS_SQLSERVER_PASSWORD");

                // Get folder of where ICD codes are stored [DLL does NOT create folder if it doesn't exists]
                global.CommonAppDataFiles = ConfigFile.GetDirFromFile(global.COMMONAPPDATADIR_KEY, global.CommonAppDataFiles);

                //Store values in memory
                if (reg_server != null) server = reg_server;
                if (reg_database != null) database = reg_database;
                if (reg_authentication != null) authentication = reg_authentication;
                if (reg_username != null) username = reg_username;
                if (reg_password != null) password = reg_password;

                // Username and password are left out of this log line.
                Log("Registry settings:" +
                        "\n\t Server:\t" + server +
                        "\n\t DB: \t" + database +
                        "\n\t Auth:\t" + authentication + "\n\n");

                // if no server, just quit
                if (server == null || server.Equals(""))
                {
                    Log("No server specified in your registry.  Using default.\n\n");
                    return true;
                }

                // if no database, use default
                if (database == null || database.Equals(""))
                {
                    Log("No database specified in your registry.  Using 'qualityindicators'\n");
                    database = "qualityindicators";
                }

                //Build SQLServer connection string based on one of the following 2 options:
                if (authentication != null && authentication.Equals("1"))
                {
                    //If no login is given, fall back to the sa account
                    if (username == null || username.Equals(""))
                    {
                        Log("Authtype = 1, but no database login provided.  Using sa.\n");
                        username = "sa";
                    }


                    // The password goes in as read from the file; a null password yields an empty
                    // value, since concatenating null adds nothing.
                    Log("Authtype = 1, so using SQL authentication.\n");
                    global.dsn = "Data Source=" + server +
                                ";Initial Catalog=" + database +
                                ";User Id=" + username +
                                ";Password=" + password + ";";

                }

                if (authentication != null && authentication.Equals("0"))
                {
                    Log("Authtype = 0, so using Windows NT authentication.\n");
                    global.dsn = "Data Source=" + server +
                                      ";Initial Catalog=" + database +
                                      ";Integrated Security=SSPI";
                }

            }
            catch (Exception ex)
            {
                // Any unexpected error logs its message and returns false, so RunLoad skips the
                // load.
                endFunction = false;
                Log(ex.Message + "\n");
            }

            return endFunction;
        }

        #endregion

        #region desiner
        internal System.Windows.Forms.ImageList ilStandard;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.PictureBox QUALANIXPicture;
		private System.Windows.Forms.PictureBox PsiPicture;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RichTextBox LogWindow;

		/// <summary>
		/// Designer layout; it also wires Load to Form3_Load, which starts the loader thread.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadData));
			this.ilStandard = new System.Windows.Forms.ImageList(this.components);
			this.QUALANIXPicture = new System.Windows.Forms.PictureBox();
			this.PsiPicture = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.LogWindow = new System.Windows.Forms.RichTextBox();
			((System.ComponentModel.ISupportInitialize)(this.QUALANIXPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.PsiPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// ilStandard
			// 
			this.ilStandard.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ilStandard.ImageSize = new System.Drawing.Size(16, 16);
			this.ilStandard.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// QUALANIXPicture
			// 
			this.QUALANIXPicture.Image = ((System.Drawing.Image)(resources.GetObject("QUALANIXPicture.Image")));
			this.QUALANIXPicture.Location = new System.Drawing.Point(0, 0);
			this.QUALANIXPicture.Name = "QUALANIXPicture";
			this.QUALANIXPicture.Size = new System.Drawing.Size(432, 96);
			this.QUALANIXPicture.TabIndex = 32;
			this.QUALANIXPicture.TabStop = false;
			// 
			// PsiPicture
			// 
			this.PsiPicture.Image = ((System.Drawing.Image)(resources.GetObject("PsiPicture.Image")));
			this.PsiPicture.Location = new System.Drawing.Point(8, 96);
			this.PsiPicture.Name = "PsiPicture";
			this.PsiPicture.Size = new System.Drawing.Size(272, 464);
			this.PsiPicture.TabIndex = 33;
			this.PsiPicture.TabStop = false;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(339, 120);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(292, 32);
			this.label1.TabIndex = 35;
			this.label1.Text = "Load QUALANIX QI Common Codes";
			// 
			// LogWindow
			// 
			this.LogWindow.Location = new System.Drawing.Point(288, 160);
			this.LogWindow.Name = "LogWindow";
			this.LogWindow.Size = new System.Drawing.Size(360, 400);
			this.LogWindow.TabIndex = 36;
			this.LogWindow.Text = "";
			// 
			// LoadData
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Silver;
			this.ClientSize = new System.Drawing.Size(656, 574);
			this.Controls.Add(this.LogWindow);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.PsiPicture);
			this.Controls.Add(this.QUALANIXPicture);
			this.Name = "LoadData";
			this.Text = "QUALANIX QI Common Codes Loader";
			this.Load += new System.EventHandler(this.Form3_Load);
			((System.ComponentModel.ISupportInitialize)(this.QUALANIXPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.PsiPicture)).EndInit();
			this.ResumeLayout(false);

		}
        #endregion

	}//class
}//namespace
