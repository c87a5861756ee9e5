/*
 * Wizard screen that lets the user pick the input data file, by typing a path or browsing, and
 * enables Next only when the path names an existing file with an accepted extension. The
 * constructor preloads the text box from global.options.SelectedInputFilename and then wires the
 * text-change and browse handlers. Run repeats the check each time the screen is shown.
 * CompleteScreen checks that the file still exists, stores the path in global options and logs it
 * before handing on to the base screen. The public FilenameChanged(string) overload runs similar
 * checks without touching any control and returns an anonymous object with InputFile,
 * InternalStatus and ErrorMessage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using QUALANIX.WinQI.DbLoader;
using QUALANIX.WinQI.Common;

namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Wizard screen for selecting the input data file.
    /// </summary>
    public class WSelectFile : GWizardScreen
    {
        private OpenFileDialog DialogFile;
        private System.Windows.Forms.Label ExampleFilename;
        private System.Windows.Forms.Button BrowseFilenameBtn;
        private System.Windows.Forms.TextBox Filename;
        private System.Windows.Forms.Label Instructions;
        private System.Windows.Forms.Label WindowTitleLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This constructor does not call InitializeComponent, so every control field stays null;
        /// only members that touch no control, such as FilenameChanged(string), work on an instance
        /// built this way.
        /// </summary>
        public WSelectFile(bool isWeb)
        {
        }
        public WSelectFile()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            helpPage = Help.Select_Input_File;


            // A saved selection, for example when the user returns to this screen, replaces the
            // empty designer text.
            if (global.options.SelectedInputFilename != null)
            {
                Filename.Text = global.options.SelectedInputFilename;
            }

            // The handlers are attached after the preload, so setting Text above raises no
            // FilenameChanged event; Run makes up for that.
            Filename.TextChanged += new EventHandler(this.FilenameChanged);
            this.BrowseFilenameBtn.Click += new System.EventHandler(this.BrowseFilenameBtn_Click);
        }

        protected override void Run()
        {

            FilenameChanged(null, null);
        }

        /// <summary>
        /// Trims only a local copy. For example, " C:\data\a.csv " passes if that file exists, and
        /// null, blank or backslash-ended input fails.
        /// </summary>
        private bool ValidFile(string fn)
        {
            if (fn == null)
            {
                return false;
            }
            fn = fn.Trim();
            if (fn.Equals("") || fn.EndsWith("\\") || (!File.Exists(fn)))
            {
                return false;
            }

            return true;
        }

        private void BrowseFilenameBtn_Click(object sender, System.EventArgs e)
        {
            string fileName;

            //
            // First check if there is an existing file
            // If so, open the browse box so that the file is displayed
            // Otherwise, set the folder being displayed
            if (File.Exists(Filename.Text.Trim()))
            {
                DialogFile.FileName = Filename.Text;
            }
            else if (Directory.Exists(Filename.Text.Trim()))
            {
                DialogFile.InitialDirectory = Filename.Text;
            }
            DialogFile.ValidateNames = true;

            // Every result except Cancel is taken as a choice.
            if (DialogFile.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                fileName = DialogFile.FileName;
                if (!fileName.Equals(string.Empty))
                {
                    if (IsFileTypeValid(fileName))
                    {

                        // Setting Text raises FilenameChanged, which checks the path again and
                        // updates the Next button.
                        this.Filename.Text = fileName;

                    }
                    else { MessageBox.Show("Please enter a valid file of type .mdb, .xls, .csv. or .txt", "Data Entry Error", MessageBoxButtons.OK); }
                }

            }
        }

        /// <summary>
        /// Lower-cases the extension, so "Data.XLSX" gives ".xlsx" and passes. A name with no
        /// extension gives "" and fails.
        /// </summary>
        private Boolean IsFileTypeValid(string fileName)
        {
            Boolean isValid = false;
            FileInfo fileInfo = new System.IO.FileInfo(fileName);
            string fileExtension = fileInfo.Extension.ToLower();

            if (fileExtension == ".mdb" || fileExtension == ".xls" || fileExtension == ".xlsx" || fileExtension == ".accdb" || fileExtension == ".csv" || fileExtension == ".txt")
            {
                isValid = true;
            }

            return isValid;
        }

        private void FilenameChanged(System.Object sender, System.EventArgs e)
        {
            // Next is disabled first, so every early return leaves it off.
            Buttons.NextBtn.Enabled = false;

            //Check if the file name has any invalid special characters
            if (Path.GetInvalidPathChars().Any(c => Filename.Text.Contains(c)))
            {
                if (global.options.SelectedInputFilename != null)
                {
                    // Setting Text here raises this handler again on the restored value before the
                    // message below is shown.
                    Filename.Text = global.options.SelectedInputFilename;
                }
                else
                {
                    Filename.Text = "";
                }

                MessageBox.Show("File name has invalid special charaters");

                return;
            }


            // A missing or half-typed path leaves Next off without a message. Only an existing
            // file of the wrong type triggers the message box.
            if (ValidFile(Filename.Text))
            {
                if (IsFileTypeValid(Filename.Text))
                {
                    Buttons.NextBtn.Enabled = true;
                }
                else { MessageBox.Show("Please enter a valid file of type .mdb, .xls, .xlsx, .csv or .txt.", "Data Entry Error", MessageBoxButtons.OK); }
            }

        }


        /// <summary>
        /// If the file has vanished since selection, the method returns without calling
        /// base.CompleteScreen, so the wizard stays on this screen. The untrimmed text is what gets
        /// stored.
        /// </summary>
        public override void CompleteScreen()
        {
            if (!ValidFile(Filename.Text))
            {
                MessageBox.Show("Selected input file does not exist");
                return;
            }

            global.options.SelectedInputFilename = Filename.Text;
            global.Logger.Log("User has selected file: " + global.options.SelectedInputFilename);

            base.CompleteScreen();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.DialogFile = new System.Windows.Forms.OpenFileDialog();
            this.ExampleFilename = new System.Windows.Forms.Label();
            this.BrowseFilenameBtn = new System.Windows.Forms.Button();
            this.Filename = new System.Windows.Forms.TextBox();
            this.Instructions = new System.Windows.Forms.Label();
            this.WindowTitleLabel = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Name = "ProgressPanel";
            this.ProgressPanel.Size = new System.Drawing.Size(144, 1469);
            // 
            // WorkArea
            // 
            this.WorkArea.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
            this.WorkArea.Controls.Add(this.WindowTitleLabel);
            this.WorkArea.Controls.Add(this.ExampleFilename);
            this.WorkArea.Controls.Add(this.BrowseFilenameBtn);
            this.WorkArea.Controls.Add(this.Filename);
            this.WorkArea.Controls.Add(this.Instructions);
            this.WorkArea.DockPadding.All = 46;
            this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkArea.Name = "WorkArea";
            this.WorkArea.Size = new System.Drawing.Size(504, 448);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 496);
            this.Buttons.Name = "Buttons";
            this.Buttons.Size = new System.Drawing.Size(642, 32);
            // 
            // Banner
            // 
            this.Banner.Name = "Banner";
            this.Banner.Size = new System.Drawing.Size(2992, 46);
            // 
            // DialogFile
            // 
            this.DialogFile.Filter = "Text - Comma Separated (*.txt, *.csv) |*.csv;*.txt" +
                                     "| Excel (*.xls, *.xlsx) |*.xlsx;*.xls" +
                                     "| MS Access (*.mdb,*.accdb) | *.accdb;*.mdb";
            // 
            // ExampleFilename
            // 
            this.ExampleFilename.BackColor = System.Drawing.Color.AliceBlue;
            this.ExampleFilename.Location = new System.Drawing.Point(40, 176);
            this.ExampleFilename.Name = "ExampleFilename";
            this.ExampleFilename.Size = new System.Drawing.Size(305, 16);
            this.ExampleFilename.TabIndex = 19;
            this.ExampleFilename.Text = "(Example: c:\\documents\\data\\mydatafile.xls)";
            // 
            // BrowseFilenameBtn
            // 
            this.BrowseFilenameBtn.Location = new System.Drawing.Point(176, 272);
            this.BrowseFilenameBtn.Name = "BrowseFilenameBtn";
            this.BrowseFilenameBtn.Size = new System.Drawing.Size(81, 24);
            this.BrowseFilenameBtn.TabIndex = 18;
            this.BrowseFilenameBtn.Text = "Browse...";
            // 
            // Filename
            // 
            this.Filename.CausesValidation = false;
            this.Filename.Location = new System.Drawing.Point(40, 224);
            this.Filename.Name = "Filename";
            this.Filename.Size = new System.Drawing.Size(376, 22);
            this.Filename.TabIndex = 17;
            this.Filename.Text = "";
            // 
            // Instructions
            // 
            this.Instructions.Location = new System.Drawing.Point(32, 88);
            this.Instructions.Name = "Instructions";
            this.Instructions.Size = new System.Drawing.Size(416, 48);
            this.Instructions.TabIndex = 16;
            this.Instructions.Text = "Use the browse feature to locate the data file you want to analyze or directly en" +
    "ter in the specific path to your data file in the space below.";
            // 
            // WindowTitleLabel
            // 
            this.WindowTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WindowTitleLabel.Location = new System.Drawing.Point(24, 32);
            this.WindowTitleLabel.Name = "WindowTitleLabel";
            this.WindowTitleLabel.Size = new System.Drawing.Size(224, 23);
            this.WindowTitleLabel.TabIndex = 23;
            this.WindowTitleLabel.Text = "Select Input File";
            // 
            // WSelectFile
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(642, 528);
            this.Name = "WSelectFile";
            this.Text = "Select Input File";
            this.WorkArea.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Checks run in this order: empty, existence, invalid characters, then ValidFile and
        /// extension. An empty name returns false with no message. For "C:\d\report.pdf", if it
        /// exists, the result is InputFile "", status false and the file-type message. Only the
        /// branch for a valid file keeps the name with status true.
        /// </summary>
        public object FilenameChanged(String fname)
        {
            String fileName = fname;
            bool internalStatus = false;
            String errorMessage = "";

            try
            {
                
                if (fileName.Equals(""))
                {
                    return new { InputFile = fileName, InternalStatus = internalStatus, ErrorMessage = "" };
                }

                if (!File.Exists(fileName))
                {
                    errorMessage = "The selected file is not exisit in the system.";
                    return new { InputFile = fileName, InternalStatus = internalStatus, ErrorMessage = errorMessage };
                }

                //Check if the file name has any invalid special characters
                if (Path.GetInvalidPathChars().Any(c => fileName.Contains(c)))
                {
                    errorMessage = "File name has invalid special charaters";
                    return new { InputFile = fileName, InternalStatus = internalStatus, ErrorMessage = errorMessage };
                }

                if (ValidFile(fileName))
                {
                    if (IsFileTypeValid(fileName))
                    {
                        internalStatus = true;
                        return new { InputFile = fileName, InternalStatus = internalStatus, ErrorMessage = "" }; ;
                    }
                    else {
                        fileName = "";
                        errorMessage = "Please select a valid file of type .mdb, .xls, .xlsx, .csv or .txt.";
                        return new { InputFile = fileName, InternalStatus = internalStatus, ErrorMessage = errorMessage };
                    }
                }
                else {
                    fileName = "";
                    errorMessage = "Please select a input file.";
                    return new { InputFile = fileName, InternalStatus = internalStatus, ErrorMessage = errorMessage };
                }


            }catch(IOException)
            {
                errorMessage = "The path of the selected file is not valid. Please select a new file.";
                return new { InputFile = "", InternalStatus = false, ErrorMessage = errorMessage };
            }
        }

    }
}
