/*
 * Loads hospital ids, county codes and names from a comma-separated file into the lookup_hospital
 * table. The user types or browses to a file, and FilenameChanged with ValidFile keeps the OK
 * button enabled only for an existing .csv. LoadFileButton_Click logs the run and calls LoadFile
 * once, then disables itself. LoadFile opens its own SQL connection and can first delete
 * zero-discharge rows. It maps columns from the header line, then for each data line either
 * updates the existing row or, when LoadEntireFile is checked, inserts a new one. Running counts
 * go to StatusArea, and any bad line or exception clears hasNoError.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;

namespace QUALANIX
{
    /// <summary>
    /// WorkArea, Buttons, Banner and helpPage come from QIScreen. The constructor hides Back and
    /// Next and relabels Cancel as Close, so the screen is a single step.
    /// </summary>
    public class WLoadHospitals : QIScreen
    {
        private OpenFileDialog DialogFile;
        public Label StatusArea;
        private Button BrowseFilenameBtn;
        public TextBox Filename;
        private Label Instructions;
        /// <summary>
        /// LoadFile sets this as soon as the header holds a hospital id column, before any data
        /// line is read. It stays true even if the load later fails.
        /// </summary>
        public bool isLoaded = false;
        private Label WindowTitleLabel;
        public CheckBox OverwriteTable;
        private Label OptionsHeader;
        public CheckBox LoadEntireFile;
        public CheckBox CleanupTable;
        private Label FormatInstructions;
        private Label ExampleLine1;
        private Label label1;
        private GroupBox ExampleBox;
        private Button LoadFileButton;
        private Label label2;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// FilenameChanged clears StatusArea only when its text still equals this prompt.
        /// </summary>
        private const string ClickNextMessage = "Click \"Load File\" to continue.";

        /// <summary>
        /// Cleared by any bad line, extra-column warning or caught exception in LoadFile. Nothing
        /// in this class sets it back to true.
        /// </summary>
        public bool hasNoError = true;

        public WLoadHospitals()
        {
            InitializeComponent();
            helpPage = Help.Hospital_Table;

            // bind events
            Filename.TextChanged += new EventHandler(this.FilenameChanged);
            BrowseFilenameBtn.Click += new System.EventHandler(this.BrowseFilenameBtn_Click);

            // The initial call runs the same check a keystroke would, so OK starts disabled while
            // the box is empty.
            FilenameChanged(null, null);	// initial call
            Buttons.BackBtn.Visible = false;
            Buttons.NextBtn.Visible = false;
            Buttons.CancelBtn.Text = "Close";
        }

        /// <summary>
        /// Rejects null, blank after trimming, anything ending in a backslash (a folder path), and
        /// paths with no existing file. The extension is checked separately by IsFileTypeValid.
        /// </summary>
        private bool ValidFile(string fn)
        {
            if (fn == null)
                return false;
            fn = fn.Trim();
            if ((fn.Equals(""))
            || (fn.EndsWith(@"\"))
            || (!File.Exists(fn)))
                return false;
            return true;
        }

        private void BrowseFilenameBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Pre-seeds the dialog: an existing file becomes the default selection and an
                // existing folder the starting directory. Otherwise the dialog opens at its own
                // default.
                if (File.Exists(Filename.Text.Trim()))
                {
                    DialogFile.FileName = Filename.Text;
                }
                else if (Directory.Exists(Filename.Text.Trim()))
                {
                    DialogFile.InitialDirectory = Filename.Text;
                }

                DialogFile.ValidateNames = true;
                if ((DialogFile.ShowDialog() != DialogResult.Cancel)
                && (!DialogFile.FileName.Equals(string.Empty)))
                {
                    // The dialog filter only limits the listing to *.csv, so the extension is
                    // checked again before the name is copied into the text box.
                    if (IsFileTypeValid(DialogFile.FileName))
                    {
                        Filename.Text = DialogFile.FileName;
                    }
                    else
                    {
                        MessageBox.Show("Please enter a valid file of type .csv.",
                                        "Data Entry Error",
                                        MessageBoxButtons.OK);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from the path checks or the dialog go only to the console, and the text
                // box keeps its previous value.
                Console.WriteLine("Load Hospital = " + ex.Message);
            }
        }

        /// <summary>
        /// FileInfo.Extension is the part from the last dot, compared in lower case: "names.CSV"
        /// passes and "names.csv.txt" fails.
        /// </summary>
        private Boolean IsFileTypeValid(string fileName)
        {
            Boolean validForm = false;
            FileInfo info = new FileInfo(fileName);
            if (info.Extension.ToLower() == ".csv")
            {
                validForm = true;
            }
            return validForm;
        }

        /// <summary>
        /// Runs on every text change. While the box names an existing file that is not .csv, each
        /// further keystroke shows the message box again.
        /// </summary>
        private void FilenameChanged(object sender, System.EventArgs e)
        {
            // OK is disabled first, so every path except the early return leaves it off.
            Buttons.OkBtn.Enabled = false;	// presume non-valid until proven otherwise
            if (ValidFile(Filename.Text))
            {
                if (IsFileTypeValid(Filename.Text))
                {
                    StatusArea.ForeColor = Color.Red;
                    Buttons.OkBtn.Enabled = true;
                    return;
                }
                else
                {
                    MessageBox.Show("Please enter a valid file of type .csv.",
                                    "Data Entry Error",
                                    MessageBoxButtons.OK);
                }
            }

            // Results of an earlier load are left visible. Only the prompt text is cleared and its
            // colour reset.
            if (StatusArea.Text == ClickNextMessage)
            {
                StatusArea.Text = "";
                StatusArea.ForeColor = ForeColor;
            }
        }

        /// <summary>
        /// Returns false on a missing hospital id header or any exception, and true once every line
        /// is read. Bad data lines are counted and logged but don't stop the load.
        /// </summary>
        public bool LoadFile(string filename)
        {
            SqlConnection tmpConnection = null;

            const char DELIM = ',';
            // Declared outside the line loop, so an unmatched quote on one line keeps commas
            // quoted into the following lines.
            bool delimited = false;

            try
            {
                tmpConnection = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
                tmpConnection.Open();

                int badlines = 0;
                int nDiscChanged = 0;
                int nDiscInserted = 0;
                int dupTableChanges = 0;
                int nWarnings = 0;

                // create insert and update stmts

                if (CleanupTable.Checked)
                {
                    // Runs before any file line is read, so rows the file re-creates are inserted
                    // again only if LoadEntireFile is checked.
                    string sql = "DELETE lookup_hospital WHERE num_discharges = 0";
                    SqlCommand cmd = new SqlCommand(sql, tmpConnection);
                    cmd.CommandTimeout = @global.options.QueryShortTimeout;
                    int ndeleted = cmd.ExecuteNonQuery();
                    @global.Logger.Log("Deleted " + ndeleted + " old hospital records.");
                }

                string selectStmt = "SELECT hospid FROM lookup_hospital WHERE hospid = @hospid";
                SqlCommand selectCmd = new SqlCommand(selectStmt, tmpConnection);
                selectCmd.CommandTimeout = @global.options.QueryShortTimeout;
                SqlParameter selectHospid = new SqlParameter("@hospid", SqlDbType.VarChar, @global.MAXHOSPID);
                selectCmd.Parameters.Add(selectHospid);

                string insertStmt = "INSERT INTO lookup_hospital (hospid, hospstco, name, num_discharges, user_edited, is_selected) "
                        + " VALUES (@hospid, @hospstco, @name, 0, 'N', 'N')";
                SqlCommand insertCmd = new SqlCommand(insertStmt, tmpConnection);
                insertCmd.CommandTimeout = @global.options.QueryShortTimeout;
                SqlParameter insertHospid = new SqlParameter("@hospid", SqlDbType.VarChar, @global.MAXHOSPID);
                SqlParameter insertStco = new SqlParameter("@hospstco", SqlDbType.Int);
                SqlParameter insertName = new SqlParameter("@name", SqlDbType.VarChar, @global.MAXHOSPNAME);
                insertCmd.Parameters.Add(insertHospid);
                insertCmd.Parameters.Add(insertStco);
                insertCmd.Parameters.Add(insertName);

                string updateStmt = "UPDATE lookup_hospital"
                        + " SET hospstco = @hospstco, name = @name "
                        + " WHERE hospid = @hospid ";
                // Unless Overwrite is checked, rows marked user_edited are left alone. The update
                // then affects 0 rows and the line counts as skipped.
                if (!OverwriteTable.Checked)
                    updateStmt += " AND user_edited = 'N' ";
                SqlCommand updateCmd = new SqlCommand(updateStmt, tmpConnection);
                updateCmd.CommandTimeout = @global.options.QueryShortTimeout;
                SqlParameter updateHospid = new SqlParameter("@hospid", SqlDbType.VarChar, @global.MAXHOSPID);
                SqlParameter updateStco = new SqlParameter("@hospstco", SqlDbType.Int);
                SqlParameter updateName = new SqlParameter("@name", SqlDbType.VarChar, @global.MAXHOSPNAME);
                updateCmd.Parameters.Add(updateHospid);
                updateCmd.Parameters.Add(updateStco);
                updateCmd.Parameters.Add(updateName);

                @global.Logger.Log("Starting LoadFile()");

                // open the file and read the records we are interested in           
                StreamReader inFile = new StreamReader(filename);

                int myLine = 1;
                int hospidFldNum = -1;
                int fhospnameFldNum = -1;
                int stcoFldNum = -1;

                string fldTmp;

                //Header to validate file
                if ((fldTmp = inFile.ReadLine()) != null)   // Header
                {
                    // The header is split on every comma with no quote handling. Quotes are
                    // stripped per field, and matching ignores case but not surrounding spaces, so
                    // " hospid" is not found. Array.IndexOf returns the first equal header, so a
                    // repeated name maps to its first position.
                    string[] headerFlds = fldTmp.Split(new char[] { DELIM });

                    foreach (string field in headerFlds)
                    {
                        if (field.Trim(new char[] { '"' }).ToLower() == "hospid" || field.Trim(new char[] { '"' }).ToLower() == "hospital id" || field.Trim(new char[] { '"' }).ToLower() == "dshospid")
                        {
                            hospidFldNum = Array.IndexOf(headerFlds, field);
                        }

                        if (field.Trim(new char[] { '"' }).ToLower() == "hospname")
                        {
                            fhospnameFldNum = Array.IndexOf(headerFlds, field);
                        }

                        if (field.Trim(new char[] { '"' }).ToLower() == "pstco" || field.Trim(new char[] { '"' }).ToLower() == "county code" || field.Trim(new char[] { '"' }).ToLower() == "fips")
                        {
                            stcoFldNum = Array.IndexOf(headerFlds, field);
                        }

                    }

                    // Only the hospital id column is required. Missing county or name columns are
                    // handled in the field loop below.
                    if (hospidFldNum != -1)
                    {
                        isLoaded = true;
                    }
                    else
                    {
                        @global.Logger.ShowError("Input file invalid ");
                        inFile.Close();
                        return false;
                    }

                }

                // read data lines
                while ((fldTmp = inFile.ReadLine()) != null)
                {
                    myLine++;

                    int column = 0;
                    string buffer = "";
                    string hospid = null;
                    string stco = null;

                    string hospname = null;

                    // The trailing delimiter makes the last field end like every other, so it is
                    // stored inside the loop.
                    fldTmp += DELIM;

                    foreach (char ch in fldTmp)
                    {
                        if (!delimited && ch == DELIM)  // found unquoted delimter
                        {
                            // Each unquoted comma stores the buffer by column. Without a county
                            // column, any column other than the name sets stco to ""; without a
                            // name column, leftover columns set hospname to "". Only when both are
                            // mapped does a further column hit the warning branch. For example,
                            // header "hospid,pstco,hospname" with line "VA1,51013,Name,x" warns at
                            // column 3.
                            if (hospidFldNum >= 0 && column == hospidFldNum)
                            {
                                hospid = buffer.Trim();
                            }
                            else if (stcoFldNum >= 0 && column == stcoFldNum)
                            {
                                stco = buffer.Trim();

                            }
                            else if (stcoFldNum < 0 && column != fhospnameFldNum) { stco = ""; } //If stco field empty
                            else if (fhospnameFldNum >= 0 && column == fhospnameFldNum)
                            {
                                hospname = buffer.Trim();

                            }
                            else if (fhospnameFldNum < 0) { hospname = ""; } //If Hospname field does not exist/empty
                            else
                            {
                                // Break ends scanning of this line only. Fields already read are
                                // still validated and written below.
                                @global.Logger.ShowError("Ignoring extra text on line for hospital " + hospid);
                                hasNoError = false;
                                nWarnings++;
                                break;
                            }

                            buffer = "";
                            column++;
                        }
                        else if (ch == '\"')    // start or end of delimited field
                        {
                            // Quote characters toggle quoting and are never added to the buffer.
                            // So "Arlington Medical Ctr, Wing A" keeps its comma and loses its
                            // quotes.
                            delimited = !delimited;
                        }
                        else
                        {
                            buffer += ch.ToString();
                        }
                    }

                    // An id must be non-empty and at most 12 characters long. Letters are allowed,
                    // as in the example "VA10322".
                    if (hospid == null || hospid == "")
                    {
                        @global.Logger.ShowError("Missing hospital id on line " + myLine);
                        hasNoError = false;
                        badlines++;
                    }
                    else if (hospid != null && hospid.Length > @global.MAXHOSPID)
                    {
                        @global.Logger.ShowError("Maximum hospital id length (" + @global.MAXHOSPID + ") exceed for id = " + hospid);
                        hasNoError = false;
                        badlines++;
                    }
                    else
                    {
                        // A too-long name is cut to MAXHOSPNAME and counted as a warning rather
                        // than rejected. An empty name becomes null and is stored as DBNull.
                        if ((hospname != null) && (hospname.Length > @global.MAXHOSPNAME))
                        {
                            nWarnings++;
                            hospname = hospname.Substring(0, @global.MAXHOSPNAME);
                        }
                        if (hospname == "") { hospname = null; }

                        // A null, empty or non-numeric county gives -1. Together with the stcoNum
                        // > 0 tests below, 0 and negative codes are also stored as NULL.
                        int stcoNum = -1;
                        try
                        {
                            stcoNum = int.Parse(stco);
                        }
                        catch
                        {
                            stcoNum = -1;
                        }

                        selectHospid.Value = hospid;
                        SqlDataReader dr = selectCmd.ExecuteReader();
                        bool rowExists = dr.Read();
                        dr.Close();

                        // A new id is inserted only when LoadEntireFile is checked, with zero
                        // discharges and both flags 'N'. Otherwise it is dropped without being
                        // counted as skipped.
                        if (rowExists == false && LoadEntireFile.Checked == true)
                        {
                            insertHospid.Value = hospid;
                            insertStco.Value = stcoNum > 0 ? stcoNum : System.DBNull.Value;
                            insertName.Value = (hospname == null ? System.DBNull.Value : (object)hospname);

                            insertCmd.ExecuteNonQuery();
                            nDiscInserted++;
                        }

                        if (rowExists == true)
                        {
                            updateHospid.Value = hospid;
                            updateStco.Value = stcoNum > 0 ? stcoNum : System.DBNull.Value;
                            updateName.Value = (hospname == null ? System.DBNull.Value : (object)hospname);

                            int cnt = updateCmd.ExecuteNonQuery();

                            // Zero rows affected means the user_edited guard blocked the update.
                            if (cnt > 0)  //should generate a count here then
                            {
                                nDiscChanged++;
                            }
                            else
                            {
                                dupTableChanges++;
                            }

                        }

                        // Rebuilt only after a valid id, so bad lines show up in the count at the
                        // next good line. For example, 5 updated, 2 inserted, 1 bad id and 1
                        // blocked update give "5 updated, 2 inserted, 2 skipped".
                        int numSkipped = badlines + dupTableChanges;
                        StatusArea.Text = nDiscChanged + " updated, " +
                                          (nDiscInserted > 0 ? nDiscInserted + " inserted, " : "") +
                                          numSkipped + " skipped";
                    }
                }   // while read lines
                inFile.Close();

                @global.Logger.Log("Updated hospital table: " + StatusArea.Text);

                return true;
            }
            catch (SqlException e)
            {
                // Every exception type is logged the same way and ends the load. Rows already
                // written stay in the table.
                @global.Logger.ShowError(e);
                hasNoError = false;
                return false;
            }
            catch (IOException e)
            {
                @global.Logger.ShowError(e);
                hasNoError = false;
                return false;
            }
            catch (Exception e)
            {
                @global.Logger.ShowError(e);
                hasNoError = false;
                return false;
            }
            finally
            {
                // The connection is disposed on every path, including the early return for a bad
                // header.
                if (tmpConnection != null)
                    tmpConnection.Dispose();
            }
        }
        /// <summary>
        /// Re-checks that the file exists, because the path can change between enabling OK and this
        /// click. The result of LoadFile is not examined here.
        /// </summary>
        private void LoadFileButton_Click(object sender, EventArgs e)
        {

            if (!ValidFile(Filename.Text))
            {
                MessageBox.Show("Selected input file does not exist");
                return;
            }

            @global.Logger.LogHeading("Loading hospital table");

            @global.Logger.Log("File: " + Filename.Text);

            // status message from prior loading
            StatusArea.ForeColor = ForeColor;
            // The border marks the status area as holding load results from here on.
            StatusArea.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

            // run the process
            LoadFile(Filename.Text);

            //Disable the LoadFileButton
            LoadFileButton.Enabled = false;

            // The prefix is added whatever LoadFile returned, ahead of the counts or of the text
            // left by an earlier error.
            StatusArea.Text = "Finished reading file.  " + StatusArea.Text;

            return;
        }

        /// <summary>
        /// Disposes designer-created components, then lets QIScreen release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.DialogFile = new System.Windows.Forms.OpenFileDialog();
            this.StatusArea = new System.Windows.Forms.Label();
            this.BrowseFilenameBtn = new System.Windows.Forms.Button();
            this.Filename = new System.Windows.Forms.TextBox();
            this.Instructions = new System.Windows.Forms.Label();
            this.WindowTitleLabel = new System.Windows.Forms.Label();
            this.OptionsHeader = new System.Windows.Forms.Label();
            this.OverwriteTable = new System.Windows.Forms.CheckBox();
            this.CleanupTable = new System.Windows.Forms.CheckBox();
            this.LoadEntireFile = new System.Windows.Forms.CheckBox();
            this.FormatInstructions = new System.Windows.Forms.Label();
            this.ExampleLine1 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ExampleBox = new System.Windows.Forms.GroupBox();
            this.LoadFileButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.ExampleBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.WorkArea.Controls.Add(this.label2);
            this.WorkArea.Controls.Add(this.LoadFileButton);
            this.WorkArea.Controls.Add(this.ExampleBox);
            this.WorkArea.Controls.Add(this.FormatInstructions);
            this.WorkArea.Controls.Add(this.LoadEntireFile);
            this.WorkArea.Controls.Add(this.CleanupTable);
            this.WorkArea.Controls.Add(this.OverwriteTable);
            this.WorkArea.Controls.Add(this.OptionsHeader);
            this.WorkArea.Controls.Add(this.WindowTitleLabel);
            this.WorkArea.Controls.Add(this.StatusArea);
            this.WorkArea.Controls.Add(this.BrowseFilenameBtn);
            this.WorkArea.Controls.Add(this.Filename);
            this.WorkArea.Controls.Add(this.Instructions);
            this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
            this.WorkArea.Size = new System.Drawing.Size(569, 482);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 530);
            this.Buttons.Size = new System.Drawing.Size(568, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(2918, 46);
            // 
            // DialogFile
            // 
            this.DialogFile.Filter = "Text - Comma Separated (*.csv) |*.csv";
            // 
            // StatusArea
            // 
            this.StatusArea.BackColor = System.Drawing.Color.AliceBlue;
            this.StatusArea.Location = new System.Drawing.Point(23, 297);
            this.StatusArea.Name = "StatusArea";
            this.StatusArea.Size = new System.Drawing.Size(492, 29);
            this.StatusArea.TabIndex = 19;
            this.StatusArea.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BrowseFilenameBtn
            // 
            this.BrowseFilenameBtn.Location = new System.Drawing.Point(446, 96);
            this.BrowseFilenameBtn.Name = "BrowseFilenameBtn";
            this.BrowseFilenameBtn.Size = new System.Drawing.Size(81, 24);
            this.BrowseFilenameBtn.TabIndex = 18;
            this.BrowseFilenameBtn.Text = "Browse...";
            // 
            // Filename
            // 
            this.Filename.CausesValidation = false;
            this.Filename.Location = new System.Drawing.Point(47, 97);
            this.Filename.Name = "Filename";
            this.Filename.Size = new System.Drawing.Size(376, 22);
            this.Filename.TabIndex = 17;
            // 
            // Instructions
            // 
            this.Instructions.Location = new System.Drawing.Point(30, 46);
            this.Instructions.Name = "Instructions";
            this.Instructions.Size = new System.Drawing.Size(500, 48);
            this.Instructions.TabIndex = 16;
            this.Instructions.Text = "Use the browse feature to locate hospital names file.  This file must be a comma" +
    " separated text file (.csv).   (Example: c:\\data\\hospital_names.csv)";
            // 
            // WindowTitleLabel
            // 
            this.WindowTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WindowTitleLabel.Location = new System.Drawing.Point(19, 15);
            this.WindowTitleLabel.Name = "WindowTitleLabel";
            this.WindowTitleLabel.Size = new System.Drawing.Size(224, 23);
            this.WindowTitleLabel.TabIndex = 23;
            this.WindowTitleLabel.Text = "Load Hospital Table";
            // 
            // OptionsHeader
            // 
            this.OptionsHeader.AutoSize = true;
            this.OptionsHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OptionsHeader.Location = new System.Drawing.Point(20, 137);
            this.OptionsHeader.Name = "OptionsHeader";
            this.OptionsHeader.Size = new System.Drawing.Size(61, 16);
            this.OptionsHeader.TabIndex = 25;
            this.OptionsHeader.Text = "Options";
            //
            // OverwriteTable
            // 
            this.OverwriteTable.AutoSize = true;
            this.OverwriteTable.Location = new System.Drawing.Point(33, 156);
            this.OverwriteTable.Name = "OverwriteTable";
            this.OverwriteTable.Size = new System.Drawing.Size(260, 20);
            this.OverwriteTable.TabIndex = 26;
            this.OverwriteTable.Text = "Overwrite existing hospital table entries.";
            this.OverwriteTable.UseVisualStyleBackColor = true;
            // 
            // CleanupTable
            // 
            this.CleanupTable.AutoSize = true;
            this.CleanupTable.Location = new System.Drawing.Point(33, 182);
            this.CleanupTable.Name = "CleanupTable";
            this.CleanupTable.Size = new System.Drawing.Size(380, 20);
            this.CleanupTable.TabIndex = 27;
            this.CleanupTable.Text = "Cleanup hospital table.  (Remove entries with 0 discharges.)";
            this.CleanupTable.UseVisualStyleBackColor = true;
            // 
            // LoadEntireFile
            // 
            this.LoadEntireFile.AutoSize = true;
            this.LoadEntireFile.Location = new System.Drawing.Point(33, 208);
            this.LoadEntireFile.Name = "LoadEntireFile";
            this.LoadEntireFile.Size = new System.Drawing.Size(317, 20);
            this.LoadEntireFile.TabIndex = 28;
            this.LoadEntireFile.Text = "Load entire file, including those with 0 discharges.";
            this.LoadEntireFile.UseVisualStyleBackColor = true;
            // 
            // FormatInstructions
            // 
            this.FormatInstructions.Location = new System.Drawing.Point(44, 364);
            this.FormatInstructions.Name = "FormatInstructions";
            this.FormatInstructions.Size = new System.Drawing.Size(471, 37);
            this.FormatInstructions.TabIndex = 29;
            this.FormatInstructions.Text = "Hospitals must be on separate lines with hospital ID, FIPS county code, and name" +
    ".  Names may be enclosed in double-quotes.";
            // 
            // ExampleLine1
            // 
            this.ExampleLine1.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExampleLine1.Location = new System.Drawing.Point(6, 36);
            this.ExampleLine1.Name = "ExampleLine1";
            this.ExampleLine1.Size = new System.Drawing.Size(498, 18);
            this.ExampleLine1.TabIndex = 30;
            this.ExampleLine1.Text = "VA10333A, 51013, \"Arlington Medical Ctr, Wing A\"";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(6, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(498, 18);
            this.label1.TabIndex = 31;
            this.label1.Text = "VA10322, 51013, Fred Flintstone Hospital";
            // 
            // ExampleBox
            // 
            this.ExampleBox.Controls.Add(this.ExampleLine1);
            this.ExampleBox.Controls.Add(this.label1);
            this.ExampleBox.Location = new System.Drawing.Point(23, 404);
            this.ExampleBox.Name = "ExampleBox";
            this.ExampleBox.Size = new System.Drawing.Size(523, 70);
            this.ExampleBox.TabIndex = 32;
            this.ExampleBox.TabStop = false;
            this.ExampleBox.Text = "Example";
            // 
            // LoadFileButton
            // 
            this.LoadFileButton.Location = new System.Drawing.Point(178, 258);
            this.LoadFileButton.Name = "LoadFileButton";
            this.LoadFileButton.Size = new System.Drawing.Size(115, 24);
            this.LoadFileButton.TabIndex = 33;
            this.LoadFileButton.Text = "Load File";
            this.LoadFileButton.Click += new System.EventHandler(this.LoadFileButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(20, 338);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 16);
            this.label2.TabIndex = 34;
            this.label2.Text = "File Format";
            // 
            // WLoadHospitals
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(568, 562);
            this.Name = "WLoadHospitals";
            this.Text = "Load Hospital Table";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ExampleBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
