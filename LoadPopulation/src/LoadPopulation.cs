/*
 * Loads a space-delimited population file into a SQL Server table and shows a running log in a
 * window. When the form loads, a worker thread runs RunLoad, which reads the connection settings
 * into global.dsn from the configuration file named by the second command-line argument, then
 * passes the first argument to LoadFile. LoadFile empties the target table, reads the table's
 * schema into a DataTable, and sends the parsed lines to the server in batches through
 * SqlBulkCopy. The worker reports progress only through Log and LogBold, and each of them hands
 * its text to the window's thread. The settings must be read before LoadFile, because its
 * connection and its retries use global.dsn.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

using QUALANIX.WinQI.Common;

namespace QUALANIX
{
    public class LoadPopulation : System.Windows.Forms.Form
    {
        private PictureBox QUALANIXPicture;
        private PictureBox PsiPicture;
        private Label label1;
        private RichTextBox LogWindow;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.ImageList ilStandard;

        /// <summary>
        /// When true, LoadFile shows a message box after a successful load; nothing in this form
        /// sets it.
        /// </summary>
        private bool PauseBeforeExit = false;


        public LoadPopulation()
        {
           
            InitializeComponent();
            // The load runs on a worker thread. Log hands its text to the window's thread; the
            // check stays off for the other window calls that the worker makes.
            Control.CheckForIllegalCrossThreadCalls = false;

           

          // Joins the stratum columns and the population columns into one list of 4 + 23 = 27
          // names, in that order. A line's fields are mapped onto it by position, so the fourth
          // field goes to race_cat and the fifth to pop_1995. Field initializers run before this
          // body, so both arrays are already set.
          cols = new string[strat_columns.Length + population_columns.Length];
          int j = 0;
          foreach (string s in strat_columns)
            cols[j++] = s;
          foreach (string s in population_columns)
            cols[j++] = s;


            

            
        }

        public int rowCount = 0;
        private bool Skip_first_row = true;
        public int maxErrors = 5;
        /// <summary>
        /// Rows per bulk write: the DataTable is sent and cleared each time the count of lines read
        /// reaches a multiple of this.
        /// </summary>
        public int batch = 5000;
        /// <summary>
        /// A progress count is logged every this many lines; at 20000 that is every fourth batch of
        /// 5000.
        /// </summary>
        public int batchCheckPointInterval = 20000;
        /// <summary>
        /// LoadFile stops as soon as the line counter reaches this value, so at most maxRowsToLoad
        /// - 1 lines are parsed.
        /// </summary>
        public int maxRowsToLoad = 10000000;
        public string target_table = "area_population";
        public string[] strat_columns = { "fips_stco","sex_cat", "age_cat", "race_cat" };
        public string[] population_columns = { "pop_1995", "pop_1996", "pop_1997", "pop_1998", "pop_1999", "pop_2000", "pop_2001", "pop_2002", "pop_2003", "pop_2004",
        "pop_2005",  "pop_2006",   "pop_2007",   "pop_2008" ,  "pop_2009" , "pop_2010", "pop_2011" , "pop_2012" , "pop_2013" , "pop_2014" ,"pop_2015", "pop_2016", "pop_2017"};
        string[] cols ;
        /// <summary>
        /// Counts connection attempts across LoadFile's recursive retries. It is never reset, so
        /// the third failed open in total ends the load.
        /// </summary>
        int attemp = 0;


        /// <summary>
        /// Runs on the worker thread started by Form3_Load. It needs exactly two arguments, the
        /// data file path first and the configuration file second. The window is closed only when
        /// LoadFile returns true, and the closing message is logged in either case. Any exception
        /// is logged in full instead of ending the thread silently.
        /// </summary>
        public void RunLoad()
        {

            string sFilePath = null;

            try
            {
                //handle the arguments

                if (global.args.Length != 2)
                {
                    Log(String.Format("\n\nError. You must pass both paths of {0} and {1} to this program.\n", "population file", "registry key configuration file"));
                }
                else if (GetDatabaseDSNandHelpLocation(global.args[1]))
                {
                    sFilePath = global.args[0];
                    if (LoadFile(sFilePath))
                    {

                        ExitProgram();
                    }
                }              
                Log("\n\nClick the X to close this window \n\n");
            }
            catch (Exception ex)
            {
                Log(ex.ToString() + "\n");

            }
        }

        

        /// <summary>
        /// Starts the load on a separate thread so the window can draw itself and show log lines
        /// while the file is read.
        /// </summary>
        private void Form3_Load(object sender, System.EventArgs e)
        {
            Thread theThread= new Thread(new ThreadStart(RunLoad));
            theThread.Start();
        }



      

        /// <summary>
        /// Called from the worker, it queues itself onto the window's thread with BeginInvoke and
        /// returns at once. Messages keep their order but can appear after the worker has moved on.
        /// Errors from a window that is closing or gone are swallowed.
        /// </summary>
        public void Log(string msg)
        {
            // Mono's WinForms is not thread-safe: the loader thread's messages are written on the window's thread.
            if (LogWindow.InvokeRequired) { try { LogWindow.BeginInvoke(new Action(() => Log(msg))); } catch { } return; }
            try
            {

                LogWindow.AppendText(msg);
            }
            catch { }
            
        }




        /// <summary>
        /// Writes a line in bold dark red, with a blank line before it.
        /// </summary>
        public void LogBold(String msg)
        {
            // Mono's WinForms is not thread-safe: the loader thread's messages are written on the window's thread.
            if (LogWindow.InvokeRequired) { try { LogWindow.BeginInvoke(new Action(() => LogBold(msg))); } catch { } return; }

            LogWindow.AppendText("\n");

            // The current selection style is saved and restored afterwards, so only this text is
            // bold and red, and later Log calls append in the earlier style.
            Color oldColor = LogWindow.SelectionColor;
            Font old = LogWindow.SelectionFont;
            LogWindow.SelectionColor = Color.DarkRed;

            LogWindow.SelectionFont = new Font(old, FontStyle.Bold);
            LogWindow.AppendText(msg + "\n");

            LogWindow.SelectionColor = oldColor;
            LogWindow.SelectionFont = old;


        }





        /// <summary>
        /// Opens and closes one connection with global.dsn as a test; on any failure it shows the
        /// connection string in a message box and returns false.
        /// </summary>
        private bool CheckForDatabaseConnectivity()
        {
            try
            {
                SqlConnection conn = new SqlConnection(global.dsn);
                conn.Open();
                
                conn.Close();
                return true;


            }
            catch (Exception)
            {
                MessageBox.Show("ERROR - Program cannot connect to the database\n\n" +
                                "Connection String = '" + global.dsn + "'\n\n" +
                                "Program will exit now");
                return false;
            }

        }


        /// <summary>
        /// Returns true only when the whole file has been sent. Its steps are: open a connection,
        /// truncate the table, fill a DataTable with the table's schema, then parse and bulk-copy
        /// the lines. A failed open is retried by calling itself, up to three tries, each after the
        /// two-second pause at the top. False means the connection, the truncate, an empty file or
        /// an exception stopped the load. The finally block closes the connection if it is open.
        /// </summary>
        private bool LoadFile(string fn)
        {

            System.Threading.Thread.Sleep(2000);
            SqlConnection conn = null;
            StreamReader sr;
            
            try
            {
               sr = new StreamReader(fn);
                try
                {
                    attemp = attemp + 1;
                    conn = new SqlConnection(global.dsn);
                    conn.Open();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    Log(String.Format("(Try {0}) Error opening database: {1}\n", attemp, ex.Message));
                    // Each retry is a fresh call, so it sleeps again and reopens the file; with
                    // attemp at 1 or 2 it retries, and at 3 it gives up.
                    if (attemp < 3) { return LoadFile(fn); }
                    else
                    {
                        return false;
                    }
                }
                DateTime t1 = DateTime.Now;

                //now clear out old data if there is in the database already
               Log("Clearing previous data from " + target_table + " table\n");
                
                try
                {
                    // The table is emptied before the schema read below, so that Fill returns no
                    // rows and the old data is not copied back.
                    SqlCommand cmd = new SqlCommand("TRUNCATE TABLE " + target_table, conn);
                    cmd.CommandTimeout = 30000;
                    cmd.ExecuteNonQuery();

                }
                catch (System.Data.SqlClient.SqlException)
                {
                    Log("Error deleting old data \n");

                    return false;
                }
                 
                LogBold("\nThis program needs to load approximately 650,000 population records.\n\nDO NOT CLOSE THE WINDOW BEFORE IT COMPLETES\n");
               
                //BEGIN BULK COPY SETUP
                SqlBulkCopy sb = null;
  
                DataTable table = null;
                
                // Builds "SELECT fips_stco, sex_cat, ..., pop_2017 FROM area_population", with a
                // comma before every name except the first.
                string sSQL = "SELECT ";
                int colCount = 0;
                foreach (string s in cols)
                {
                    if (colCount != 0) { sSQL = sSQL + ", "; }
                    colCount++;
                    sSQL = sSQL + s;
                }
                sSQL = sSQL + " FROM " + target_table;



                try
                {
                    table = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter(sSQL, conn);
                    // On the just-emptied table this only gives the DataTable the server's column
                    // names and types, which NewRow and the bulk copy rely on.
                    adapter.Fill(table);


                    //ESTABLISH THE BULK COPY CONN
                    sb = new SqlBulkCopy(conn);
                    // Each DataTable column is mapped to the table column of the same name, so the
                    // copy does not depend on the order of columns in the table.
                    sb.DestinationTableName = target_table;

                    // MAP THE COLUMNS
                    foreach (string s in cols)
                        sb.ColumnMappings.Add(new SqlBulkCopyColumnMapping(s, s));

                }
                catch (Exception ex)
                {
                    // A failure here is logged and the load goes on with table or sb null; the
                    // first use of either then throws, and the outer catch returns false.
                    Log(ex.ToString() + "\n");
                }

                //END BULK COPY SETUP

                int rows_loaded = 0;

                //read and skip the first if they say
               if ( Skip_first_row) 
                       if (sr.ReadLine()==null )
                       { 
                           // The first line is treated as a header and dropped; a file with no
                           // lines at all ends the load with false.
                           Log("The file is empty\n"); return false;
                       }
                

                // Empty entries are removed, so a run of spaces acts as one separator: "1001 1 2 3
                // . 512" gives six fields.
                char[] delimiters = { ' ' };
                string s1;
                
                while ((s1 = sr.ReadLine()) != null)
                {
                    rows_loaded++;
                    // The counter goes up before the line is parsed, so it counts bad lines too.
                    if (rows_loaded >= maxRowsToLoad) break;
                    
                    DataRow row = table.NewRow();
                    string[] all = s1.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    bool badData = false;
                    // Fields beyond the 27 columns are ignored, and columns with no field keep the
                    // new row's default value.
                    for (int i = 0; i < all.Length && i < cols.Length; i++)
                    {
                        int j = 0;
                        // A lone "." is read as 0. Any other field that is not a whole number
                        // marks the line bad and is logged; the column is still set to 0 until the
                        // line is dropped below.
                        if (all[i] != ".")
                        {
                            try
                            {
                                j = Int32.Parse(all[i]);
                            }
                            catch (Exception ex1)
                            {
                                badData = true;
                                Log("Error parsing line" + rows_loaded + " : >>" + all[i] + "<<" + ex1.Message + "\n");

                            }
                        }
                        row[cols[i]] = j;

                    }//iterate over columns
                    if (!badData)
                    {
                        table.Rows.Add(row);
                       
                        if (rows_loaded % batch == 0)
                        {
                            sb.WriteToServer(table);
                            table.Clear();
                            Log(".");
                        }
                        if (rows_loaded % batchCheckPointInterval == 0)
                            Log("\n\t" + rows_loaded + "\t rows loaded");
                    }
                }//end of while() INPUT FILE ENUMERATION
                sr.Close();

               
                // The number reported counts every line read after the header, bad lines included.
                Log("\n\nRead " + rows_loaded + " rows from the file " + fn + "\n");

                //FINALLY WRITE OUT THE REMAINING
                

                sb.WriteToServer(table);
                // The write just above sends what is left after the last full batch: with 12,345
                // good lines, 10,000 went in two batches and 2,345 go here.
                table.Clear();
                Log("\n" + rows_loaded + " rows loaded. \n");
                // Time is measured from just after the connection opened and rounded to one
                // decimal, so 83.46 seconds shows as 83.5.
                double ts = System.Math.Round((DateTime.Now - t1).TotalSeconds, 1);


                Log("Loaded " + rows_loaded + " in " + ts + " seconds\n");



                if (PauseBeforeExit) MessageBox.Show("All done!");
            }
            catch (Exception ex)
            {

                // Only the message text is logged here, not the stack trace, and the load reports
                // failure.
                Log(ex.Message);
                return false;
            }
            finally
            {
                // always close the conn
                try
                {
                    // Only an open connection is closed, and errors while closing are ignored so
                    // they cannot replace the method's result.
                    if (conn != null && conn.State == ConnectionState.Open)
                        conn.Close();
                }
                catch (Exception)
                { // this error is not important
                }

            }


            return true;
        }





        /// <summary>
        /// Ends the message loop, which closes the window and lets Main continue after
        /// Application.Run.
        /// </summary>
        public void ExitProgram()
        {
            Application.Exit();
        }


        /// <summary>
        /// Decrypts a stored login value. A value that is not encrypted, as written by hand before
        /// the first run, is returned as it is.
        /// </summary>
        internal static string Decrypt(string value)
        {
            try
            {
                return SymmetricEncryptionHelper.DecryptASCIIString(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is System.Security.Cryptography.CryptographicException)
            {
                // A plain-text value fails to parse or to decrypt, and that failure is how an
                // unencrypted value is recognised.
                return value;
            }
        }

        /// <summary>
        /// Builds global.dsn from the configuration file and returns whether the load may go on. A
        /// missing file or one that cannot be parsed gives false, and so does an exception while
        /// reading, after it is logged. Every other path gives true, even when dsn was left at its
        /// default. global.CommonAppDataFiles is also taken from the file when its key is present.
        /// </summary>
        public bool GetDatabaseDSNandHelpLocation(string filePath)
        {
            // local variables
            string isServer = null;
            string isDatabase = null;
            string isAuthentication = null;
            string isUserName = null;
            string isPassword = null;
            bool IsValid = true;

            try
            {
                //Check to see if a registry/conifguration file exists
                //and if so located the appropriate values.
                if (File.Exists(filePath) == false)
                {
                    return false;
                }

                //Load the information from the configuration file.
                try
                {
                    ConfigFile.Initialize(filePath);
                }
                catch (Exception ex)
                {
                    this.Log("Registry Key Configuration File was not in the expected format: " + ex.Message);
                    return false;
                }
                
                string isServerValue = ConfigFile.GetKeyValue("IS_SQLSERVER_SERVER");
                string isDBValue = ConfigFile.GetKeyValue("IS_SQLSERVER_DATABASE");
                string isAuthValue = ConfigFile.GetKeyValue("IS_SQLSERVER_AUTHENTICATION");
                string isUserNameValue = ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME");
                string isPWDValue = ConfigFile.GetKeyValue("IS_SQLSERVER_PASSWORD");

                // check to see if the common application data directory of files is specified and add to the registry
                //if it specified.  if no value is specified then just use the default
                global.CommonAppDataFiles = ConfigFile.GetDirFromFile(global.COMMONAPPDATADIR_KEY, global.CommonAppDataFiles);

                // Right now we only support SQL Server so the First two fields must be filled in
                // Check to see if we are using an integrated security or sql authentication

                if (isServerValue != null)
                    isServer = isServerValue;
                if (isDBValue != null)
                    isDatabase = isDBValue;
                if (isAuthValue != null)
                    isAuthentication = isAuthValue;
                // The login is stored encrypted after a run (MainApp), so it is decrypted here.
                if (isUserNameValue != null)
                    isUserName = Decrypt(isUserNameValue);
                if (isPWDValue != null)
                    isPassword = Decrypt(isPWDValue);
                // Only the server, database and auth type are logged; the login and password stay
                // out of the log.
                this.Log("Registry settings:\n\t Server:\t" + isServer + "\n\t DB: \t" + isDatabase + "\n\t Auth:\t" + isAuthentication + "\n\n");
                // With no server, the default dsn in global is kept, and the database, auth type
                // and login are ignored.
                if (isServer == null || isServer.Equals(""))
                {
                    this.Log("No server specified in your registry.  Using default.\n\n");
                    return true;
                }

                if (isDatabase == null || isDatabase.Equals(""))
                {
                    this.Log("No database specified in your registry.  Using 'qualityindicators'\n");
                    isDatabase = "qualityindicators";
                }

                // Auth type "1" builds a SQL login string with the user defaulting to sa. The
                // password is used as read; a null password leaves "Password=" empty.
                if (isAuthentication != null && isAuthentication.Equals("1"))
                {
                    if (isUserName == null || isUserName.Equals(""))
                    {
                        this.Log("Authtype = 1, but no database login provided.  Using sa.\n");
                        isUserName = "sa";
                    }
                    this.Log("Authtype = 1, so using SQL authentication.\n");
                    global.dsn = "Data Source=" + isServer + ";Initial Catalog=" + isDatabase +
                        ";User Id=" + isUserName + ";Password=" + isPassword + ";";
                }

                // Auth type "0" uses Windows login. Any other value, or none, leaves global.dsn at
                // its default even though a server was given.
                if (isAuthentication != null && isAuthentication.Equals("0"))
                {
                    this.Log("Authtype = 0, so using Windows NT authentication.\n");
                    // we need to use integrated security
                    global.dsn = "Data Source=" + isServer + ";Initial Catalog=" + isDatabase + ";Integrated Security=SSPI";
                }
            }
            catch (Exception ex)
            {
                IsValid = false;
                this.Log(ex.Message + "\n");
            }
            return IsValid;
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LoadPopulation));
            this.ilStandard = new System.Windows.Forms.ImageList(this.components);
            this.QUALANIXPicture = new System.Windows.Forms.PictureBox();
            this.PsiPicture = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.LogWindow = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // ilStandard
            // 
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
            this.label1.Location = new System.Drawing.Point(352, 120);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(248, 32);
            this.label1.TabIndex = 35;
            this.label1.Text = "Load Census Population";
            // 
            // LogWindow
            // 
            this.LogWindow.Location = new System.Drawing.Point(288, 160);
            this.LogWindow.Name = "LogWindow";
            this.LogWindow.Size = new System.Drawing.Size(360, 400);
            this.LogWindow.TabIndex = 36;
            this.LogWindow.Text = "";
            // 
            // LoadPopulation
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(656, 574);
            this.Controls.Add(this.LogWindow);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PsiPicture);
            this.Controls.Add(this.QUALANIXPicture);
            this.Name = "LoadPopulation";
            this.Text = "QUALANIX QI Population Loader";
            this.Load += new System.EventHandler(this.Form3_Load);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
