/*
 * Shows a wizard page for choosing web report output folders: a save-as location, a root directory
 * and four more directories, each directory with a checkbox that turns its text box and Browse
 * button on or off. The constructor fills the controls from global.options, wires the handlers and
 * runs the root-directory check once. CompleteScreen copies every control back into global.options
 * and then calls SaveWebReportOptionsToDatabase. The five directory Browse buttons share one
 * handler, which finds its text box through a Hashtable. Handler exceptions are passed to
 * global.Logger.ShowError instead of propagating.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace QUALANIX
{
	/// <summary>
	/// Builds on GWizardScreen, whose WorkArea, Banner, Buttons and ProgressPanel are sized and
	/// filled in InitializeComponent.
	/// </summary>
	public class WSelectWebFileLocations : GWizardScreen
	{
        private System.Windows.Forms.Label PageHeading;
        private System.Windows.Forms.CheckBox MakeRootDirectory;
        private System.Windows.Forms.TextBox RootDir;
        private System.Windows.Forms.Button BrowseRootDir;
        private System.Windows.Forms.Button BrowsePageElements;
        private System.Windows.Forms.TextBox PageElements;
        private System.Windows.Forms.CheckBox MakePageElements;
        private System.Windows.Forms.Button BrowseImagesDir;
        private System.Windows.Forms.TextBox ImagesDir;
        private System.Windows.Forms.CheckBox MakeImagesDir;
        private System.Windows.Forms.Label StaticPagesHeading;
        private System.Windows.Forms.Button BrowseIndicatorDefs;
        private System.Windows.Forms.TextBox IndicatorDefs;
        private System.Windows.Forms.CheckBox MakeIndicatorDefs;
        private System.Windows.Forms.Button BrowseHospitalFiles;
        private System.Windows.Forms.TextBox HospitalFiles;
        private System.Windows.Forms.CheckBox MakeHospitalFiles;
        private System.Windows.Forms.Label DataFilesHeading;
        private System.Windows.Forms.FolderBrowserDialog FolderBrowser;
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Keys are the five directory Browse button objects and values are the text boxes they
        /// fill, so BrowseButtonClick can look up its target by sender; the save-as button is not a
        /// key.
        /// </summary>
        private Hashtable BrowseButtons;

        /// <summary>
        /// Tracks whether RootDir.Text named an existing directory at the last check; because it
        /// starts true, the constructor's first check refreshes enable states only when the root
        /// directory is missing.
        /// </summary>
        private bool RootValid = true;
        private System.Windows.Forms.Button BrowseSaveAsDir;
        private System.Windows.Forms.TextBox SaveAsDir;
        private System.Windows.Forms.Label SaveAsHeading;

		public WSelectWebFileLocations()
		{
            InitializeComponent();

            // These assignments come before the CheckedChanged handlers are attached, so they do
            // not call MakeCheckChanged. The designer disables MakeRootDirectory, so the user
            // cannot change it on this page.
            MakeRootDirectory.Checked = global.options.WebMakeRoot;
            MakeHospitalFiles.Checked = global.options.WebMakeHospitalFiles;
            MakeImagesDir.Checked = global.options.WebMakeImages;
            MakeIndicatorDefs.Checked = global.options.WebMakeIndicatorDefs;
            MakePageElements.Checked = global.options.WebMakePageElements;

            SaveAsDir.Text = global.options.WebSaveAsDir;
            RootDir.Text = global.options.WebRootDir;
            HospitalFiles.Text = global.options.WebHospitalFilesDir;
            ImagesDir.Text = global.options.WebImageDir;
            IndicatorDefs.Text = global.options.WebIndicatorDefsDir;
            PageElements.Text = global.options.WebPageElementsDir;

            // The save-as button gets its own handler because its dialog falls back to a different
            // starting path than the directory buttons.
            BrowseSaveAsDir.Click += new EventHandler(BrowseSaveAsDir_Click);
            
            BrowseButtons = new Hashtable();
            BrowseButtons[BrowseRootDir] = RootDir;
            BrowseButtons[BrowseHospitalFiles] = HospitalFiles;
            BrowseButtons[BrowseImagesDir] = ImagesDir;
            BrowseButtons[BrowseIndicatorDefs] = IndicatorDefs;
            BrowseButtons[BrowsePageElements] = PageElements;

            BrowseRootDir.Click += new EventHandler(BrowseButtonClick);
            BrowsePageElements.Click += new EventHandler(BrowseButtonClick);
            BrowseIndicatorDefs.Click += new EventHandler(BrowseButtonClick);
            BrowseImagesDir.Click += new EventHandler(BrowseButtonClick);
            BrowseHospitalFiles.Click += new EventHandler(BrowseButtonClick);

            MakeHospitalFiles.CheckedChanged += new EventHandler(MakeCheckChanged);
            MakeImagesDir.CheckedChanged += new EventHandler(MakeCheckChanged);
            MakeIndicatorDefs.CheckedChanged += new EventHandler(MakeCheckChanged);
            MakePageElements.CheckedChanged += new EventHandler(MakeCheckChanged);
            MakeRootDirectory.CheckedChanged += new EventHandler(MakeCheckChanged);

            RootDir.TextChanged += new EventHandler(RootDir_TextChanged);

            // Runs the root check once for the loaded text, since assigning RootDir.Text above
            // happened before this handler was attached.
            RootDir_TextChanged(null, null);
        }

        private void RootDir_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Directory.Exists returns false, not an exception, for empty or malformed paths.
                bool root = Directory.Exists(RootDir.Text);
                // Enable states are refreshed only when validity flips; typing a path letter by
                // letter until it matches an existing folder triggers one refresh, not one per
                // keystroke.
                if (root != RootValid)
                {
                    RootValid = root;
                    MakeCheckChanged(null, null);
                }
            }
            catch (Exception error)
            {
                global.Logger.ShowError(error);
            }
        }

        private void MakeCheckChanged(object sender, EventArgs e)
        {
            // Each chained assignment sets the Browse button and the text box from the same
            // checkbox, so the pair is always enabled or disabled together.
            BrowseRootDir.Enabled = RootDir.Enabled = MakeRootDirectory.Checked;
            BrowseHospitalFiles.Enabled = HospitalFiles.Enabled = MakeHospitalFiles.Checked;
            BrowseImagesDir.Enabled = ImagesDir.Enabled = MakeImagesDir.Checked;
            BrowseIndicatorDefs.Enabled = IndicatorDefs.Enabled = MakeIndicatorDefs.Checked;
            BrowsePageElements.Enabled = PageElements.Enabled = MakePageElements.Checked;
        }

        private void BrowseSaveAsDir_Click(object sender, EventArgs e)
        {
            try
            {
                // Reset on every open, replacing the designer's ApplicationData root so that any
                // drive can be browsed.
                FolderBrowser.RootFolder = Environment.SpecialFolder.MyComputer;
                if (Directory.Exists(SaveAsDir.Text))
                {
                    FolderBrowser.SelectedPath = SaveAsDir.Text;
                }
                else
                {
                    FolderBrowser.SelectedPath = Environment.SpecialFolder.MyComputer.ToString();
                }

                if (FolderBrowser.ShowDialog(this) == DialogResult.OK)
                {
                        SaveAsDir.Text = FolderBrowser.SelectedPath;
                }
            }
            catch (Exception error)
            {
                global.Logger.ShowError(error);
            }
        }

        private void BrowseButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The sender must be a key in BrowseButtons, or the lookup gives null and the next
                // access throws into the catch below.
                TextBox text = (TextBox)BrowseButtons[sender];
                FolderBrowser.RootFolder = Environment.SpecialFolder.MyComputer;
                if (Directory.Exists(text.Text))
                {
                    FolderBrowser.SelectedPath = text.Text;
                }
                else
                {
                    // A missing or empty directory makes the dialog start from the root directory
                    // text instead.
                    FolderBrowser.SelectedPath = RootDir.Text;
                }

                // Cancelling the dialog leaves the text box unchanged.
                if (FolderBrowser.ShowDialog(this) == DialogResult.OK)
                {
                    // When the target is RootDir, this assignment raises RootDir_TextChanged and
                    // so re-runs the root check.
                    text.Text = FolderBrowser.SelectedPath;
                }
            }
            catch (Exception error)
            {
                global.Logger.ShowError(error);
            }
        }

        public override void CompleteScreen()
        {
            // The base class completes first; after that, every field is copied back, including
            // text from disabled boxes.
            base.CompleteScreen();

            global.options.WebMakeRoot = MakeRootDirectory.Checked;
            global.options.WebMakeHospitalFiles = MakeHospitalFiles.Checked;
            global.options.WebMakeImages = MakeImagesDir.Checked;
            global.options.WebMakeIndicatorDefs = MakeIndicatorDefs.Checked;
            global.options.WebMakePageElements = MakePageElements.Checked;

            global.options.WebSaveAsDir = SaveAsDir.Text;
            global.options.WebRootDir = RootDir.Text;
            global.options.WebHospitalFilesDir = HospitalFiles.Text;
            global.options.WebImageDir = ImagesDir.Text;
            global.options.WebIndicatorDefsDir = IndicatorDefs.Text;
            global.options.WebPageElementsDir = PageElements.Text;

            // Called only after every option above has been assigned, so all of this page's values
            // are passed to the save together.
            global.options.SaveWebReportOptionsToDatabase();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components is disposed only on an explicit Dispose and never from a finalizer.
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.PageHeading = new System.Windows.Forms.Label();
            this.MakeRootDirectory = new System.Windows.Forms.CheckBox();
            this.RootDir = new System.Windows.Forms.TextBox();
            this.BrowseRootDir = new System.Windows.Forms.Button();
            this.StaticPagesHeading = new System.Windows.Forms.Label();
            this.BrowseImagesDir = new System.Windows.Forms.Button();
            this.ImagesDir = new System.Windows.Forms.TextBox();
            this.MakeImagesDir = new System.Windows.Forms.CheckBox();
            this.BrowsePageElements = new System.Windows.Forms.Button();
            this.PageElements = new System.Windows.Forms.TextBox();
            this.MakePageElements = new System.Windows.Forms.CheckBox();
            this.DataFilesHeading = new System.Windows.Forms.Label();
            this.BrowseHospitalFiles = new System.Windows.Forms.Button();
            this.HospitalFiles = new System.Windows.Forms.TextBox();
            this.MakeHospitalFiles = new System.Windows.Forms.CheckBox();
            this.BrowseIndicatorDefs = new System.Windows.Forms.Button();
            this.IndicatorDefs = new System.Windows.Forms.TextBox();
            this.MakeIndicatorDefs = new System.Windows.Forms.CheckBox();
            this.FolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.SaveAsDir = new System.Windows.Forms.TextBox();
            this.BrowseSaveAsDir = new System.Windows.Forms.Button();
            this.SaveAsHeading = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(152, 422);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.SaveAsHeading);
            this.WorkArea.Controls.Add(this.BrowseSaveAsDir);
            this.WorkArea.Controls.Add(this.SaveAsDir);
            this.WorkArea.Controls.Add(this.BrowseIndicatorDefs);
            this.WorkArea.Controls.Add(this.IndicatorDefs);
            this.WorkArea.Controls.Add(this.MakeIndicatorDefs);
            this.WorkArea.Controls.Add(this.BrowseHospitalFiles);
            this.WorkArea.Controls.Add(this.HospitalFiles);
            this.WorkArea.Controls.Add(this.MakeHospitalFiles);
            this.WorkArea.Controls.Add(this.DataFilesHeading);
            this.WorkArea.Controls.Add(this.BrowsePageElements);
            this.WorkArea.Controls.Add(this.PageElements);
            this.WorkArea.Controls.Add(this.MakePageElements);
            this.WorkArea.Controls.Add(this.BrowseImagesDir);
            this.WorkArea.Controls.Add(this.ImagesDir);
            this.WorkArea.Controls.Add(this.MakeImagesDir);
            this.WorkArea.Controls.Add(this.StaticPagesHeading);
            this.WorkArea.Controls.Add(this.BrowseRootDir);
            this.WorkArea.Controls.Add(this.RootDir);
            this.WorkArea.Controls.Add(this.MakeRootDirectory);
            this.WorkArea.Controls.Add(this.PageHeading);
            this.WorkArea.Location = new System.Drawing.Point(150, 46);
            this.WorkArea.Size = new System.Drawing.Size(694, 424);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 470);
            this.Buttons.Size = new System.Drawing.Size(844, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(844, 46);
            // 
            // PageHeading
            // 
            this.PageHeading.AutoSize = true;
            this.PageHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PageHeading.Location = new System.Drawing.Point(241, 11);
            this.PageHeading.Name = "PageHeading";
            this.PageHeading.Size = new System.Drawing.Size(237, 20);
            this.PageHeading.TabIndex = 0;
            this.PageHeading.Text = "Select Output File Locations";
            // 
            // MakeRootDirectory
            // 
            this.MakeRootDirectory.AutoSize = true;
            this.MakeRootDirectory.Checked = true;
            this.MakeRootDirectory.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MakeRootDirectory.Enabled = false;
            this.MakeRootDirectory.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MakeRootDirectory.Location = new System.Drawing.Point(71, 172);
            this.MakeRootDirectory.Name = "MakeRootDirectory";
            this.MakeRootDirectory.Size = new System.Drawing.Size(113, 20);
            this.MakeRootDirectory.TabIndex = 1;
            this.MakeRootDirectory.Text = "Root Directory";
            this.MakeRootDirectory.UseVisualStyleBackColor = true;
            // 
            // RootDir
            // 
            this.RootDir.Location = new System.Drawing.Point(243, 172);
            this.RootDir.Name = "RootDir";
            this.RootDir.Size = new System.Drawing.Size(235, 20);
            this.RootDir.TabIndex = 2;
            // 
            // BrowseRootDir
            // 
            this.BrowseRootDir.Location = new System.Drawing.Point(526, 169);
            this.BrowseRootDir.Name = "BrowseRootDir";
            this.BrowseRootDir.Size = new System.Drawing.Size(75, 23);
            this.BrowseRootDir.TabIndex = 3;
            this.BrowseRootDir.Text = "Browse";
            this.BrowseRootDir.UseVisualStyleBackColor = true;
            // 
            // StaticPagesHeading
            // 
            this.StaticPagesHeading.AutoSize = true;
            this.StaticPagesHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StaticPagesHeading.Location = new System.Drawing.Point(44, 145);
            this.StaticPagesHeading.Name = "StaticPagesHeading";
            this.StaticPagesHeading.Size = new System.Drawing.Size(246, 16);
            this.StaticPagesHeading.TabIndex = 4;
            this.StaticPagesHeading.Text = "Create Static Pages (relative path)";
            // 
            // BrowseImagesDir
            // 
            this.BrowseImagesDir.Location = new System.Drawing.Point(526, 195);
            this.BrowseImagesDir.Name = "BrowseImagesDir";
            this.BrowseImagesDir.Size = new System.Drawing.Size(75, 23);
            this.BrowseImagesDir.TabIndex = 7;
            this.BrowseImagesDir.Text = "Browse";
            this.BrowseImagesDir.UseVisualStyleBackColor = true;
            // 
            // ImagesDir
            // 
            this.ImagesDir.Location = new System.Drawing.Point(243, 198);
            this.ImagesDir.Name = "ImagesDir";
            this.ImagesDir.Size = new System.Drawing.Size(235, 20);
            this.ImagesDir.TabIndex = 6;
            // 
            // MakeImagesDir
            // 
            this.MakeImagesDir.AutoSize = true;
            this.MakeImagesDir.Checked = true;
            this.MakeImagesDir.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MakeImagesDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MakeImagesDir.Location = new System.Drawing.Point(71, 198);
            this.MakeImagesDir.Name = "MakeImagesDir";
            this.MakeImagesDir.Size = new System.Drawing.Size(72, 20);
            this.MakeImagesDir.TabIndex = 5;
            this.MakeImagesDir.Text = "Images";
            this.MakeImagesDir.UseVisualStyleBackColor = true;
            // 
            // BrowsePageElements
            // 
            this.BrowsePageElements.Location = new System.Drawing.Point(526, 221);
            this.BrowsePageElements.Name = "BrowsePageElements";
            this.BrowsePageElements.Size = new System.Drawing.Size(75, 23);
            this.BrowsePageElements.TabIndex = 10;
            this.BrowsePageElements.Text = "Browse";
            this.BrowsePageElements.UseVisualStyleBackColor = true;
            // 
            // PageElements
            // 
            this.PageElements.Location = new System.Drawing.Point(243, 224);
            this.PageElements.Name = "PageElements";
            this.PageElements.Size = new System.Drawing.Size(235, 20);
            this.PageElements.TabIndex = 9;
            // 
            // MakePageElements
            // 
            this.MakePageElements.AutoSize = true;
            this.MakePageElements.Checked = true;
            this.MakePageElements.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MakePageElements.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MakePageElements.Location = new System.Drawing.Point(71, 224);
            this.MakePageElements.Name = "MakePageElements";
            this.MakePageElements.Size = new System.Drawing.Size(119, 20);
            this.MakePageElements.TabIndex = 8;
            this.MakePageElements.Text = "Page Elements";
            this.MakePageElements.UseVisualStyleBackColor = true;
            // 
            // DataFilesHeading
            // 
            this.DataFilesHeading.AutoSize = true;
            this.DataFilesHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DataFilesHeading.Location = new System.Drawing.Point(44, 291);
            this.DataFilesHeading.Name = "DataFilesHeading";
            this.DataFilesHeading.Size = new System.Drawing.Size(229, 16);
            this.DataFilesHeading.TabIndex = 11;
            this.DataFilesHeading.Text = "Create Data Files (relative path)";
            // 
            // BrowseHospitalFiles
            // 
            this.BrowseHospitalFiles.Location = new System.Drawing.Point(526, 310);
            this.BrowseHospitalFiles.Name = "BrowseHospitalFiles";
            this.BrowseHospitalFiles.Size = new System.Drawing.Size(75, 23);
            this.BrowseHospitalFiles.TabIndex = 14;
            this.BrowseHospitalFiles.Text = "Browse";
            this.BrowseHospitalFiles.UseVisualStyleBackColor = true;
            // 
            // HospitalFiles
            // 
            this.HospitalFiles.Location = new System.Drawing.Point(243, 310);
            this.HospitalFiles.Name = "HospitalFiles";
            this.HospitalFiles.Size = new System.Drawing.Size(235, 20);
            this.HospitalFiles.TabIndex = 13;
            // 
            // MakeHospitalFiles
            // 
            this.MakeHospitalFiles.AutoSize = true;
            this.MakeHospitalFiles.Checked = true;
            this.MakeHospitalFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MakeHospitalFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MakeHospitalFiles.Location = new System.Drawing.Point(71, 310);
            this.MakeHospitalFiles.Name = "MakeHospitalFiles";
            this.MakeHospitalFiles.Size = new System.Drawing.Size(109, 20);
            this.MakeHospitalFiles.TabIndex = 12;
            this.MakeHospitalFiles.Text = "Hospital Files";
            this.MakeHospitalFiles.UseVisualStyleBackColor = true;
            // 
            // BrowseIndicatorDefs
            // 
            this.BrowseIndicatorDefs.Location = new System.Drawing.Point(526, 339);
            this.BrowseIndicatorDefs.Name = "BrowseIndicatorDefs";
            this.BrowseIndicatorDefs.Size = new System.Drawing.Size(75, 23);
            this.BrowseIndicatorDefs.TabIndex = 17;
            this.BrowseIndicatorDefs.Text = "Browse";
            this.BrowseIndicatorDefs.UseVisualStyleBackColor = true;
            // 
            // IndicatorDefs
            // 
            this.IndicatorDefs.Location = new System.Drawing.Point(243, 336);
            this.IndicatorDefs.Name = "IndicatorDefs";
            this.IndicatorDefs.Size = new System.Drawing.Size(235, 20);
            this.IndicatorDefs.TabIndex = 16;
            // 
            // MakeIndicatorDefs
            // 
            this.MakeIndicatorDefs.AutoSize = true;
            this.MakeIndicatorDefs.Checked = true;
            this.MakeIndicatorDefs.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MakeIndicatorDefs.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MakeIndicatorDefs.Location = new System.Drawing.Point(71, 336);
            this.MakeIndicatorDefs.Name = "MakeIndicatorDefs";
            this.MakeIndicatorDefs.Size = new System.Drawing.Size(143, 20);
            this.MakeIndicatorDefs.TabIndex = 15;
            this.MakeIndicatorDefs.Text = "Indicator Definitions";
            this.MakeIndicatorDefs.UseVisualStyleBackColor = true;
            // 
            // FolderBrowser
            // 
            this.FolderBrowser.RootFolder = System.Environment.SpecialFolder.ApplicationData;
            // 
            // SaveAsDir
            // 
            this.SaveAsDir.Location = new System.Drawing.Point(243, 77);
            this.SaveAsDir.Name = "SaveAsDir";
            this.SaveAsDir.Size = new System.Drawing.Size(235, 20);
            this.SaveAsDir.TabIndex = 18;
            // 
            // BrowseSaveAsDir
            // 
            this.BrowseSaveAsDir.Location = new System.Drawing.Point(526, 74);
            this.BrowseSaveAsDir.Name = "BrowseSaveAsDir";
            this.BrowseSaveAsDir.Size = new System.Drawing.Size(75, 23);
            this.BrowseSaveAsDir.TabIndex = 20;
            this.BrowseSaveAsDir.Text = "Browse";
            this.BrowseSaveAsDir.UseVisualStyleBackColor = true;
            // 
            // SaveAsHeading
            // 
            this.SaveAsHeading.AutoSize = true;
            this.SaveAsHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SaveAsHeading.Location = new System.Drawing.Point(44, 58);
            this.SaveAsHeading.Name = "SaveAsHeading";
            this.SaveAsHeading.Size = new System.Drawing.Size(235, 16);
            this.SaveAsHeading.TabIndex = 22;
            this.SaveAsHeading.Text = "Save As Location (root directory)";
            // 
            // WSelectWebFileLocations
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(844, 502);
            this.Name = "WSelectWebFileLocations";
            this.Text = "Select Output File Locations";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
	}
}
