using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows.Forms;

using QUALANIX.FileImportProcess;
using QUALANIX.WinQI.Common;
using QUALANIX.WinQI.DbLoader;

namespace QUALANIX
{
    /// <summary>
    /// The program's old main window. The web view (WebViewport) is the main form now; this one is
    /// created hidden by Landing (isInitfromWeb true) and keeps the database location, the command
    /// line arguments and the currently loaded file.
    /// </summary>
    public class MainWindow : Form
    {
        public bool isInitfromWeb;
        public string[] args;

        private Label CurrentFile;

        public MainWindow() : this(false)
        {
        }

        public MainWindow(bool isInitfromWeb)
        {
            this.isInitfromWeb = isInitfromWeb;

            this.CurrentFile = new Label();
            this.CurrentFile.Dock = DockStyle.Bottom;
            this.CurrentFile.Height = 20;
            this.CurrentFile.Text = "No file loaded";

            this.Text = "Quality Indicators " + global.ReleaseVersionLabel;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.CurrentFile);
        }

        /// <summary>
        /// Reads the database location from the user configuration file and builds the connection
        /// string from it. The stored login may be encrypted or plain. With no server configured
        /// the built-in default connection is kept. Failures are shown as errors in the log.
        /// </summary>
        public void GetLocationsFromRegistry()
        {
            try
            {
                ConfigFile.Initialize(Global.CONFIGKEY_FILE);
                global.dbServer = ConfigFile.GetKeyValue("IS_SQLSERVER_SERVER");
                global.dbDatabase = ConfigFile.GetKeyValue("IS_SQLSERVER_DATABASE");
                global.dbAuthmode = ConfigFile.GetKeyValue("IS_SQLSERVER_AUTHENTICATION");
                // The common data folder (SASCODE, rawork, report templates) is the configured one.
                if (!String.IsNullOrEmpty(ConfigFile.GetKeyValue("COMMONAPPDATA_DIR")))
                    global.CommonAppDataFiles = ConfigFile.GetKeyValue("COMMONAPPDATA_DIR");
                if (String.IsNullOrEmpty(global.dbServer))
                {
                    global.Logger.Log("No database server set in " + Global.CONFIGKEY_FILE + "; using the default connection.");
                    return;
                }

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(DbLoader.ConnectionStringFromConfigFile());
                global.dbDatabase = builder.InitialCatalog;
                global.dbUsername = builder.UserID;
                global.dbSecurePassword = new SecureString();
                foreach (char c in builder.Password)
                {
                    global.dbSecurePassword.AppendChar(c);
                }

                string authType = "1".Equals(global.dbAuthmode) ? "SQL" : global.WINDOWS_AUTH;
                global.dbSecureConnString = WProgramOptions.MakeSecureDsn(global.dbServer, global.dbDatabase, authType, global.dbUsername, global.dbSecurePassword);
            }
            catch (Exception ex)
            {
                global.Logger.ShowError("Could not read the database settings from " + Global.CONFIGKEY_FILE, ex);
            }
        }

        /// <summary>
        /// Opens a connection with the given connection string. Returns null when it opens,
        /// otherwise the reason it failed.
        /// </summary>
        public string TestDatabase(string dsn)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(dsn))
                {
                    conn.Open();
                }
                return null;
            }
            catch (Exception ex)
            {
                string msg = "Unable to connect to the database. " + ex.Message;
                global.Logger.Log(msg);
                return msg;
            }
        }

        /// <summary>
        /// Shows the currently loaded input file and its row count at the bottom of the window.
        /// </summary>
        public void ShowCurrentFile()
        {
            string text;
            if (global.options.LoadedInputFilename != null && global.options.LoadedRows > 0)
            {
                text = "Current file: " + global.options.LoadedInputFilename + " (" + global.options.LoadedRows + " rows)";
            }
            else
            {
                text = "No file loaded";
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => this.CurrentFile.Text = text));
            }
            else
            {
                this.CurrentFile.Text = text;
            }
        }

        public void ExportData()
        {
            WSaveData saveData = new WSaveData();
            saveData.ShowDialog(this);
        }

        /// <summary>
        /// Lets the user pick a saved report and opens it with its program.
        /// </summary>
        public void ShowReports()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = Path.Combine(global.UserAppDataFiles, global.reportViewDir);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        Process.Start(dialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        global.Logger.ShowError("Could not open " + dialog.FileName, ex);
                    }
                }
            }
        }

        public void SaveSessionLog()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory = global.WorkingDirectory;
                dialog.FileName = "QISessionLog" + DateTime.Today.ToString("yyMMdd") + ".rtf";
                dialog.Filter = "Rich Text Files (*.rtf) | *.rtf";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    global.Logger.SaveRTF(dialog.FileName);
                }
            }
        }

        public void ExitProgram()
        {
            this.Close();
            Application.Exit();
        }
    }
}
