using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using ZENVITRA.DataApplicationBlock;
using ZENVITRA.Styles.Definitions;
#if SES
using QUALANIX.Tools.Reports.SES.Interfaces;
#endif

namespace QUALANIX
{
	/// <summary>
	/// SelectFile screen
	/// </summary>
	public class WSelectFile : GWizardScreen
	{
        private System.Windows.Forms.OpenFileDialog DialogFile;
        private System.Windows.Forms.Label ExampleFilename;
        private System.Windows.Forms.Button BrowseFilenameBtn;
        private System.Windows.Forms.TextBox Filename;
        private System.Windows.Forms.Label Instructions;
        private System.Windows.Forms.Label WindowTitleLabel;
		private System.ComponentModel.IContainer components;

        #region Public constructor

        public WSelectFile(bool isWeb)
        { 
        }
        #endregion

        #region Public constructor

        /// <summary>
		/// Constructor method initializes the screen
		/// </summary>
		public WSelectFile()
		{


            InitializeComponent();
            this.helpPage = Help.Select_Input_File;

            //fill in the placeholders with the appropriate values.
            if (@global.options.SelectedInputFilename != null)
            {
                Filename.Text = @global.options.SelectedInputFilename;
            }

            // Add screen handlers to the buttons
      
            Filename.TextChanged += new EventHandler(FilenameChanged);
            BrowseFilenameBtn.Click += new EventHandler(BrowseFilenameBtn_Click);
        }
		#endregion

        #region Public Method Run

        /// <summary> 
        /// Run method runs when wizard progresses to this screen
        /// </summary>
        protected override void Run()
        {           
             FilenameChanged(null,null);
        }
        #endregion

        #region Public method ValidFile

		
		/// <summary>
		/// Determine whether a string is a valid file in the file system.
		/// </summary>
		/// <param name="fn">Filename to validate</param>
		/// <returns>true if file name is valid</returns>
		/// 
		private bool ValidFile(string fn)
		{
			if (fn == null) return(false);
			fn = fn.Trim();
			if (fn.Equals("") || fn.EndsWith(@"\")|| !File.Exists(fn))
			{
				return(false);
			}
			return(true);
		}
        #endregion

        #region User Interface Events

        /// <summary>
        /// Called when the user clicks the Browse button to find a file.
        /// </summary>
        private void BrowseFilenameBtn_Click(object sender, System.EventArgs e)
        {
     
            if (File.Exists(Filename.Text.Trim()))
            {
                DialogFile.FileName = Filename.Text;
            }
            else if (Directory.Exists(Filename.Text.Trim()))
            {
                DialogFile.InitialDirectory = Filename.Text;
            }
            DialogFile.ValidateNames = true;
      
            if (DialogFile.ShowDialog() != DialogResult.Cancel && !DialogFile.FileName.Equals(string.Empty))
            {
                if (IsFileTypeValid(DialogFile.FileName))
                {
                    Filename.Text = DialogFile.FileName;
                }
                else
                {
                    MessageBox.Show("Please enter a valid file of type .mdb, .xls, .csv. or .txt",
                        "Data Entry Error", MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Validate Input file type. Supported file types are .mdb, .accdb, .xls, .xlsx, .csv and .txt
        /// </summary>
        /// <param name="fileName">full path name of file selected.</param>
        /// <returns>boolean. true if file selected is valid else returns false.</returns>
        private bool IsFileTypeValid(string fileName)
        {
            bool rvalue = false;
            FileInfo fInfo = new FileInfo(fileName);
            string fileExtn = fInfo.Extension.ToLower();
            if(fileExtn == ".mdb" || fileExtn == ".xls" || fileExtn == ".xlsx"||fileExtn == ".accdb" || fileExtn == ".csv" || fileExtn == ".txt")
            {
                rvalue = true;
            }            
            return rvalue;
        }

        /// <summary>
        /// Called when the user types anything in the filename textbox.
        /// </summary>
        private void FilenameChanged(object sender, System.EventArgs e)
        {
            // start with next button disabled
            Buttons.NextBtn.Enabled = false;

            // check for unsupported special characters and prevent 
            if (@global.options.HasSpecialChar(Filename.Text))
            {
                if (@global.options.SelectedInputFilename != null)
                {
                    Filename.Text = @global.options.SelectedInputFilename;
                }
                else
                {
                    Filename.Text = "";
                }
                MessageBox.Show("File name has invalid special charaters");
            }
            else
            {
                if (ValidFile(Filename.Text))
                {
                    if (IsFileTypeValid(Filename.Text))
                    {
                        Buttons.NextBtn.Enabled = true;
                    }
                    else
                    {
                        MessageBox.Show("Please enter a valid file of type .mdb, .xls, .xlsx, .csv or .txt.",
                            "Data Entry Error", MessageBoxButtons.OK);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Called when the user clicks the next button to leave this screen.
        /// (override of GScreen's definition of CompleteScreen)
        /// </summary>
        public override void CompleteScreen()
        {
            if (!ValidFile(Filename.Text))
            {
                MessageBox.Show("Selected input file does not exist");
                return;
            }
            @global.options.SelectedInputFilename = Filename.Text;

            // Log the action.
            @global.Logger.Log("User has selected file: " + @global.options.SelectedInputFilename);

            base.CompleteScreen();
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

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
            this.WorkArea.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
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
            this.DialogFile.Filter = "Text - Comma Separated (*.txt, *.csv) |*.csv;*.txt| Excel (*.xls, *.xlsx) |*.xlsx;*" +
                ".xls| MS Access (*.mdb,*.accdb) | *.accdb;*.mdb";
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

        public object FilenameChanged(string fname)
        {
            string filename = fname;
            bool isValid = false;
            string msg = "";
            try
            {
                // if no file selected return an empty result
                if (filename.Equals(""))
                {
                    return new
                    {
                        fname = filename,
                        status = isValid,
                        message = ""
                    };
                }
                if (!File.Exists(filename))
                {
                    msg = "The selected file is not exisit in the system.";
                    return new
                    {
                        fname = filename,
                        status = isValid,
                        message = msg
                    };
                }
                // check for unsupported special characters and prevent 
                if (@global.options.HasSpecialChar(filename))
                {
                    msg = "File name has invalid special charaters";
                    return new
                    {
                        fname = filename,
                        status = isValid,
                        message = msg
                    };
                }
                else
                {
                    if (ValidFile(filename))
                    {
                        if (IsFileTypeValid(filename))
                        {
                            isValid = true;
                            return new
                            {
                                fname = filename,
                                status = isValid,
                                message = ""
                            };
                        }
                        else
                        {
                            filename = "";
                            msg = "Please select a valid file of type .mdb, .xls, .xlsx, .csv or .txt.";
                            return new
                            {
                                fname = filename,
                                status = isValid,
                                message = msg
                            };
                        }
                    }
                    else
                    {
                        filename = "";
                        msg = "Please select a input file.";
                        return new
                        {
                            fname = filename,
                            status = isValid,
                            message = msg
                        };
                    }
                }
            }
            catch (IOException)
            {
                msg = "The path of the selected file is not valid. Please select a new file.";
                return new
                {
                    fname = "",
                    status = false,
                    message = msg
                };
            }
        }
	}
}
