/*
 * Builds a fixed-size options dialog in code, placing each control one row below the last through
 * a shared nextRow cursor, then fills the controls from the stored connection string and
 * global.options. Save and Test writes the connection fields to the configuration file, rebuilds
 * the program's secure connection string through MakeSecureDsn and checks it with CheckDBVersion.
 * OK instead copies the logging, timeout and other fields back into global.options through
 * CompleteScreen. The static helpers read the login's server roles and log the connection, both
 * from global.dbSecureConnString, so they see whatever SaveAndTest last put there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Security;
using System.Windows.Forms;

using QUALANIX.WinQI.Common;

namespace QUALANIX
{
    /// <summary>
    /// Program options window: the database connection (kept in the user configuration file),
    /// logging, query timeouts and other loading options (kept in QI_OPTIONS through
    /// global.options).
    /// </summary>
    public class WProgramOptions : Form
    {
        /// <summary>
        /// Display texts of the authentication choices. InitializeComponent adds Windows at index 0
        /// and SQL Server at 1, and LoadValues relies on that order when it maps IntegratedSecurity
        /// to SelectedIndex. SaveAndTest compares AuthType.Text with SqlAuthLabel to choose "SQL".
        /// </summary>
        public const string WindowsAuthLabel = "Windows Authentication";
        public const string SqlAuthLabel = "SQL Server";
        /// <summary>
        /// Items of ColumnSeparator. CompleteScreen maps TabLabel to a tab character and anything
        /// else, including no selection, to a comma.
        /// </summary>
        private const string CommaLabel = "Comma";
        private const string TabLabel = "Tab";

        // database
        public TextBox Server;
        public ComboBox AuthType;
        public TextBox Database;
        public TextBox Username;
        public TextBox Password;

        // logging
        public CheckBox SaveQILog;
        public TextBox LogFileName;
        public TextBox MaxLogFileSize;
        public TextBox ErrorMessagesPerColumn;
        public TextBox TotalErrorMessages;
        public TextBox rowsLoadedFreq;
        public CheckBox LogReportQueries;

        // query performance
        public TextBox EditFlagQuery;
        public TextBox EditShortQuery;
        public TextBox EditLongQuery;
        public TextBox EditMaxRows;

        // others
        public ComboBox ColumnSeparator;
        /// <summary>
        /// Items come from APRDRG_Grouper.BirthWeightOptions, and the selected index itself is what
        /// CompleteScreen stores as global.options.BirthWeightOption.
        /// </summary>
        public ComboBox BirthWeightOption;
        public TextBox EditMaxHospitals;

        private Button TestButton;
        private Button OkButton;
        private Button CancelBtn;

        /// <summary>
        /// Caller tag that the Save and Test button passes on to SaveAndTest; never null after
        /// construction.
        /// </summary>
        private string from;
        /// <summary>
        /// Vertical layout cursor in pixels. Each Add helper places its control at this offset and
        /// then moves it down, so controls appear in the order they are created. The final value
        /// positions the button row and sizes the client area.
        /// </summary>
        private int nextRow;

        /// <summary>
        /// Opens with an empty caller tag, which is not "api", so SaveAndTest shows its result
        /// whenever the window is visible.
        /// </summary>
        public WProgramOptions() : this("")
        {
        }

        /// <summary>
        /// from tells where the window was opened ("menu", "api" ...); only the API saves without
        /// showing a message.
        /// </summary>
        public WProgramOptions(string from)
        {
            // Null becomes an empty string, so the Save and Test button never passes null to
            // SaveAndTest's from.Equals call.
            this.from = from ?? "";
            InitializeComponent();
            // Runs after InitializeComponent because it writes into the controls created there.
            LoadValues();
        }

        /// <summary>
        /// Counting from 10, four headings (96 pixels) and 19 field rows (494) leave nextRow at
        /// 600, so the buttons sit at 610 and the client height is 645. OK runs CompleteScreen and
        /// closes with DialogResult.OK without writing the database fields, which only Save and
        /// Test writes. Cancel closes through its DialogResult without saving anything.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "Program Options";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;

            nextRow = 10;
            Heading("Database");
            Server = AddTextBox("Server");
            AuthType = AddComboBox("Authentication");
            AuthType.Items.AddRange(new object[] { WindowsAuthLabel, SqlAuthLabel });
            Database = AddTextBox("Database");
            Username = AddTextBox("User name");
            Password = AddTextBox("Password");
            Password.PasswordChar = '*';

            Heading("Logging");
            SaveQILog = AddCheckBox("Save the QI session log to a file");
            LogFileName = AddTextBox("Log file");
            MaxLogFileSize = AddTextBox("Maximum log file size (bytes)");
            ErrorMessagesPerColumn = AddTextBox("Error messages per column");
            TotalErrorMessages = AddTextBox("Total error messages");
            rowsLoadedFreq = AddTextBox("Show a message every (rows)");
            LogReportQueries = AddCheckBox("Log report queries");

            Heading("Query performance");
            EditFlagQuery = AddTextBox("Flag query timeout (seconds)");
            EditShortQuery = AddTextBox("Short query timeout (seconds)");
            EditLongQuery = AddTextBox("Long query timeout (seconds)");
            EditMaxRows = AddTextBox("Rows in readability check");

            Heading("Other");
            ColumnSeparator = AddComboBox("Column separator");
            ColumnSeparator.Items.AddRange(new object[] { CommaLabel, TabLabel });
            BirthWeightOption = AddComboBox("Birth weight option");
            BirthWeightOption.Items.AddRange(APRDRG_Grouper.BirthWeightOptions);
            EditMaxHospitals = AddTextBox("Maximum hospitals");

            TestButton = new Button();
            TestButton.Text = "Save and Test";
            TestButton.Location = new Point(10, nextRow + 10);
            TestButton.Size = new Size(110, 25);
            TestButton.Click += (sender, e) => SaveAndTest(this.from, false);

            OkButton = new Button();
            OkButton.Text = "OK";
            OkButton.Location = new Point(260, nextRow + 10);
            OkButton.Size = new Size(80, 25);
            OkButton.Click += (sender, e) => { CompleteScreen(); this.DialogResult = DialogResult.OK; this.Close(); };

            CancelBtn = new Button();
            CancelBtn.Text = "Cancel";
            CancelBtn.Location = new Point(350, nextRow + 10);
            CancelBtn.Size = new Size(80, 25);
            CancelBtn.DialogResult = DialogResult.Cancel;

            this.Controls.Add(TestButton);
            this.Controls.Add(OkButton);
            this.Controls.Add(CancelBtn);
            this.AcceptButton = OkButton;
            this.CancelButton = CancelBtn;
            this.ClientSize = new Size(450, nextRow + 45);
        }

        /// <summary>
        /// Adds a bold section title across the full width and advances the cursor 24 pixels,
        /// slightly less than a field row.
        /// </summary>
        private void Heading(string text)
        {
            Label label = new Label();
            label.Text = text;
            label.Font = new Font(this.Font, FontStyle.Bold);
            label.Location = new Point(10, nextRow + 4);
            label.Size = new Size(420, 18);
            this.Controls.Add(label);
            nextRow += 24;
        }

        /// <summary>
        /// Places a field label in the left column of the current row without advancing nextRow;
        /// the calling helper adds the control beside it and then moves the cursor.
        /// </summary>
        private Label AddLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(20, nextRow + 3);
            label.Size = new Size(200, 18);
            this.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// The label sits at x 20 and the box at x 220 on the same row, followed by one 26-pixel
        /// step.
        /// </summary>
        private TextBox AddTextBox(string text)
        {
            AddLabel(text);
            TextBox box = new TextBox();
            box.Location = new Point(220, nextRow);
            box.Size = new Size(210, 20);
            this.Controls.Add(box);
            nextRow += 26;
            return box;
        }

        /// <summary>
        /// DropDownList prevents typing, so Text is one of the items, or empty when nothing is
        /// selected.
        /// </summary>
        private ComboBox AddComboBox(string text)
        {
            AddLabel(text);
            ComboBox box = new ComboBox();
            box.DropDownStyle = ComboBoxStyle.DropDownList;
            box.Location = new Point(220, nextRow);
            box.Size = new Size(210, 20);
            this.Controls.Add(box);
            nextRow += 26;
            return box;
        }

        /// <summary>
        /// A check box carries its own text, so it needs no separate label and spans both columns.
        /// </summary>
        private CheckBox AddCheckBox(string text)
        {
            CheckBox box = new CheckBox();
            box.Text = text;
            box.Location = new Point(20, nextRow);
            box.Size = new Size(410, 20);
            this.Controls.Add(box);
            nextRow += 26;
            return box;
        }

        /// <summary>
        /// Fills the controls from the user configuration file and the current options.
        /// </summary>
        private void LoadValues()
        {
            // Any failure reading or parsing the stored connection string is reported and leaves
            // the database fields empty, but the logging and other fields below are still filled.
            try
            {
                ConfigFile.Initialize(Global.CONFIGKEY_FILE);
                // The builder splits the connection string held as a SecureString back into
                // server, database and login parts.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(global.ExtractStringFromSS(global.dbSecureConnString));
                Server.Text = builder.DataSource;
                Database.Text = builder.InitialCatalog;
                AuthType.SelectedIndex = builder.IntegratedSecurity ? 0 : 1;
                Username.Text = builder.UserID;
                Password.Text = builder.Password;
            }
            catch (Exception ex)
            {
                global.Logger.ShowError("Could not read the database settings", ex);
            }

            // Ticked only when a log file name is set and the logger currently has a file open.
            SaveQILog.Checked = !String.IsNullOrEmpty(global.LogFilename) && global.Logger != null && global.Logger.logfile != null;
            LogFileName.Text = global.LogFilename ?? "";
            MaxLogFileSize.Text = global.options.MaxLogFileSizeBytes.ToString();
            ErrorMessagesPerColumn.Text = global.options.MaxIndividualErrorsToLog.ToString();
            TotalErrorMessages.Text = global.options.MaxTotalErrorsToLog.ToString();
            rowsLoadedFreq.Text = global.options.NumRowsBetweenLogMessages.ToString();
            LogReportQueries.Checked = global.options.ShowQueriesToLog;

            EditFlagQuery.Text = global.options.QueryFlagTimeout.ToString();
            EditShortQuery.Text = global.options.QueryShortTimeout.ToString();
            EditLongQuery.Text = global.options.QueryLongTimeout.ToString();
            EditMaxRows.Text = global.options.MaxRowsInReadabilityCheck.ToString();

            // Any separator other than a tab shows as Comma.
            ColumnSeparator.SelectedIndex = (global.options.TextSeparator == '\t') ? 1 : 0;
            int bw = global.options.BirthWeightOption;
            // A stored option outside the list's index range falls back to
            // APRDRG_Grouper.DefaultBirthWeightOption; with three items, for example, a stored 3
            // or -1 would be replaced.
            BirthWeightOption.SelectedIndex = (bw >= 0 && bw < BirthWeightOption.Items.Count) ? bw : APRDRG_Grouper.DefaultBirthWeightOption;
            EditMaxHospitals.Text = global.options.MaxHosptitalsCheck.ToString();
        }

        /// <summary>
        /// True when the current login may create databases (server role sysadmin or dbcreator).
        /// </summary>
        public bool isDBAdmin()
        {
            try
            {
                // checkDBRoles opens its own connection to master; if it throws (unreachable
                // server, rejected login), the empty catch below makes the answer false.
                string roles = checkDBRoles(false)["UsersPermission"];
                foreach (string role in roles.Split(','))
                {
                    // Each role is trimmed and compared ignoring case, so "SysAdmin" also counts.
                    if (role.Trim().Equals("sysadmin", StringComparison.OrdinalIgnoreCase) || role.Trim().Equals("dbcreator", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Saves the database settings to the user configuration file (login encrypted), switches
        /// the program's connection to them and tests it. isSaved tells whether the settings were
        /// saved; message is empty when the database is usable.
        /// </summary>
        public object SaveAndTest(string from, bool skipLog)
        {
            bool isSaved = false;
            string message = "";
            // authType is "SQL" only when the SQL Server item is selected; any other state,
            // including no selection, gives global.WINDOWS_AUTH.
            string authType = AuthType.Text.Equals(SqlAuthLabel) ? "SQL" : global.WINDOWS_AUTH;
            try
            {
                ConfigFile.Initialize(Global.CONFIGKEY_FILE);
                // Server and database are trimmed, while user name and password are kept exactly
                // as typed and stored encrypted.
                ConfigFile.UpdateValue("IS_SQLSERVER_SERVER", Server.Text.Trim());
                ConfigFile.UpdateValue("IS_SQLSERVER_DATABASE", Database.Text.Trim());
                // The configuration file stores "1" for a SQL login and "0" otherwise, the same
                // code given to global.dbAuthmode below.
                ConfigFile.UpdateValue("IS_SQLSERVER_AUTHENTICATION", authType == "SQL" ? "1" : "0");
                ConfigFile.UpdateValue("IS_SQLSERVER_USERNAME", SymmetricEncryptionHelper.EncryptASCIIString(Username.Text));
                ConfigFile.UpdateValue("IS_SQLSERVER_PASSWORD", SymmetricEncryptionHelper.EncryptASCIIString(Password.Text));

                global.dbServer = Server.Text.Trim();
                global.dbDatabase = Database.Text.Trim();
                global.dbAuthmode = authType == "SQL" ? "1" : "0";
                global.dbUsername = Username.Text;
                // A new SecureString replaces the previous password and is filled one character at
                // a time.
                global.dbSecurePassword = new SecureString();
                foreach (char c in Password.Text)
                {
                    global.dbSecurePassword.AppendChar(c);
                }
                // Built from the same values just written, so the test below and every later user
                // of global.dbSecureConnString use the new settings.
                global.dbSecureConnString = MakeSecureDsn(global.dbServer, global.dbDatabase, authType, global.dbUsername, global.dbSecurePassword);
                // Set only after every write succeeds, so an exception anywhere above leaves
                // isSaved false and skips the version check.
                isSaved = true;
            }
            catch (Exception ex)
            {
                message = "Could not save the database settings: " + ex.Message;
            }

            if (isSaved)
            {
                // CheckDBVersion's result becomes the message; an empty string is treated as a
                // usable database.
                message = global.options.CheckDBVersion(global.ExtractStringFromSS(global.dbSecureConnString));
            }

            // skipLog suppresses both the connection summary and the error text in the log.
            if (!skipLog)
            {
                if (message == "")
                {
                    LogDatabase();
                }
                else
                {
                    global.Logger.Log(message);
                }
            }

            // Calls tagged "api" in any letter case, or made while the window is hidden, get no
            // message box and rely on the returned object.
            if (!from.Equals("api", StringComparison.OrdinalIgnoreCase) && this.Visible)
            {
                MessageBox.Show(this, message == "" ? "The database connection works." : message, this.Text);
            }

            // isValid needs both a successful save and an empty message; if saving works but the
            // version check returns text, the result is isSaved true, isValid false and that text
            // as message.
            return new
            {
                isSaved = isSaved,
                isValid = isSaved && message == "",
                message = message
            };
        }

        /// <summary>
        /// Saves logging, query and other options into global.options and QI_OPTIONS. Values that
        /// are not numbers keep their previous setting.
        /// </summary>
        public void CompleteScreen()
        {
            // A log file is kept only when the box is ticked and a name is entered. The logger
            // switches files only when the trimmed name differs from global.LogFilename or no file
            // is open, so pressing OK again does not reopen the same file.
            if (SaveQILog.Checked && LogFileName.Text.Trim() != "")
            {
                if (!LogFileName.Text.Trim().Equals(global.LogFilename) || global.Logger.logfile == null)
                {
                    global.Logger.ChangeLogFile(LogFileName.Text.Trim());
                }
            }
            else
            {
                // File logging stops and LOG_FILE is cleared; a failure in clearing is shown but
                // does not stop the numeric options from being saved.
                global.Logger.StopSavingToFile();
                try
                {
                    ConfigFile.Initialize(Global.CONFIGKEY_FILE);
                    ConfigFile.UpdateValue("LOG_FILE", "");
                }
                catch (Exception ex)
                {
                    global.Logger.ShowError(ex);
                }
            }

            // ToInt keeps the previous value for text that does not parse, so "abc" or an empty
            // box leaves the setting unchanged, while zero and negative numbers are accepted.
            global.options.MaxLogFileSizeBytes = ToInt(MaxLogFileSize.Text, global.options.MaxLogFileSizeBytes);
            // The size limit is also copied to global.MaxLogFileSizeBytes.
            global.MaxLogFileSizeBytes = global.options.MaxLogFileSizeBytes;
            global.options.MaxIndividualErrorsToLog = ToInt(ErrorMessagesPerColumn.Text, global.options.MaxIndividualErrorsToLog);
            global.options.MaxTotalErrorsToLog = ToInt(TotalErrorMessages.Text, global.options.MaxTotalErrorsToLog);
            global.options.NumRowsBetweenLogMessages = ToInt(rowsLoadedFreq.Text, global.options.NumRowsBetweenLogMessages);
            global.options.ShowQueriesToLog = LogReportQueries.Checked;

            global.options.QueryFlagTimeout = ToInt(EditFlagQuery.Text, global.options.QueryFlagTimeout);
            global.options.QueryShortTimeout = ToInt(EditShortQuery.Text, global.options.QueryShortTimeout);
            global.options.QueryLongTimeout = ToInt(EditLongQuery.Text, global.options.QueryLongTimeout);
            global.options.MaxRowsInReadabilityCheck = ToInt(EditMaxRows.Text, global.options.MaxRowsInReadabilityCheck);

            // Compares the displayed text, so no selection gives a comma.
            global.options.TextSeparator = ColumnSeparator.Text.Equals(TabLabel) ? '\t' : ',';
            // SelectedIndex is -1 when nothing is chosen, and the previous option is then kept.
            if (BirthWeightOption.SelectedIndex >= 0)
            {
                global.options.BirthWeightOption = BirthWeightOption.SelectedIndex;
            }
            global.options.MaxHosptitalsCheck = ToInt(EditMaxHospitals.Text, global.options.MaxHosptitalsCheck);

            // Called once, after every field has been copied into global.options.
            global.options.SaveProgramOptions();
        }

        /// <summary>
        /// Trims before parsing, so " 30 " gives 30; a number beyond Int32's range fails TryParse
        /// and keeps current.
        /// </summary>
        private static int ToInt(string text, int current)
        {
            int value;
            return Int32.TryParse(text.Trim(), out value) ? value : current;
        }

        /// <summary>
        /// Connection string for the server and database; authType "SQL" uses the SQL login,
        /// anything else Windows authentication.
        /// </summary>
        public static SecureString MakeSecureDsn(string server, string database, string authType, string user, SecureString pwd)
        {
            // The builder quotes values as needed, so a password containing a semicolon stays a
            // single value.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = database;
            if (authType == "SQL")
            {
                // A null user or password becomes an empty string.
                builder.UserID = user ?? "";
                builder.Password = (pwd == null) ? "" : global.ExtractStringFromSS(pwd);
            }
            else
            {
                // With integrated security, no user or password goes into the string even when
                // they are supplied.
                builder.IntegratedSecurity = true;
            }

            // The finished string is copied into a SecureString one character at a time for the
            // caller to keep.
            SecureString dsn = new SecureString();
            foreach (char c in builder.ConnectionString)
            {
                dsn.AppendChar(c);
            }
            return dsn;
        }

        /// <summary>
        /// The server roles of the current login, on the server of the current connection:
        /// "UsersPermission" holds them comma separated. When logRoles is true they are logged.
        /// </summary>
        public static Dictionary<string, string> checkDBRoles(bool logRoles)
        {
            // Needs global.dbSecureConnString to be set. Exceptions from opening or querying are
            // not caught here and reach the caller, which isDBAdmin turns into false.
            Dictionary<string, string> result = new Dictionary<string, string>();
            List<string> roles = new List<string>();
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(global.ExtractStringFromSS(global.dbSecureConnString));
            // The roles are asked on master, so they can be read before the database exists.
            builder.InitialCatalog = "master";
            using (SqlConnection conn = new SqlConnection(builder.ConnectionString))
            {
                conn.Open();
                // sys.login_token describes the current login's security tokens; filtering on type
                // 'SERVER ROLE' keeps only server roles.
                using (SqlCommand cmd = new SqlCommand("SELECT name FROM sys.login_token WHERE type = @type", conn))
                {
                    cmd.Parameters.AddWithValue("@type", "SERVER ROLE");
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            roles.Add(reader.GetString(0));
                        }
                    }
                }
            }
            // Roles are joined with a bare comma, as in "sysadmin,dbcreator", and none at all
            // gives an empty string.
            result["UsersPermission"] = String.Join(",", roles);
            if (logRoles)
            {
                global.Logger.Log("Server roles: " + result["UsersPermission"]);
            }
            return result;
        }

        /// <summary>
        /// Logs the server, database and login kind of the current connection.
        /// </summary>
        public static void LogDatabase()
        {
            try
            {
                // Reads the current connection string, so after SaveAndTest it reports the newly
                // saved settings.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(global.ExtractStringFromSS(global.dbSecureConnString));
                global.Logger.Log("\nDatabase server: " + builder.DataSource);
                global.Logger.Log("Database: " + builder.InitialCatalog);
                // The login name appears only for SQL authentication.
                global.Logger.Log("Authentication: " + (builder.IntegratedSecurity ? WindowsAuthLabel : SqlAuthLabel + " (" + builder.UserID + ")"));
            }
            catch (Exception ex)
            {
                // A failure is shown rather than thrown, so SaveAndTest carries on after logging.
                global.Logger.ShowError(ex);
            }
        }
    }
}
