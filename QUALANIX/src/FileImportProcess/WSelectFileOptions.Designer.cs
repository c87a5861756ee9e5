namespace QUALANIX.FileImportProcess {
    partial class WSelectFileOptions {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.DialogMapping = new System.Windows.Forms.OpenFileDialog();
            this.DataQualityBox = new System.Windows.Forms.GroupBox();
            this.EditMapperShortcuts = new System.Windows.Forms.Button();
            this.DisplayMappingInfo = new System.Windows.Forms.Label();
            this.SkipMappingScreens = new System.Windows.Forms.CheckBox();
            this.BrowseMappingBtn = new System.Windows.Forms.Button();
            this.MappingFileLabel = new System.Windows.Forms.Label();
            this.UseMappingFile = new System.Windows.Forms.RadioButton();
            this.MappingFile = new System.Windows.Forms.TextBox();
            this.UnknownFormatOption = new System.Windows.Forms.RadioButton();
            this.QuoteDelimited = new System.Windows.Forms.CheckBox();
            this.FirstRowContainsNames = new System.Windows.Forms.CheckBox();
            this.TableSelector = new System.Windows.Forms.ComboBox();
            this.TableLabel = new System.Windows.Forms.Label();
            this.WindowTitleLabel = new System.Windows.Forms.Label();
            this.AprdrgBox = new System.Windows.Forms.GroupBox();
            this.APRDRGLicense = new System.Windows.Forms.Label();
            this.APRDRGFile = new System.Windows.Forms.RadioButton();
            this.APRDRG_3m = new System.Windows.Forms.RadioButton();
            this.QuotedStringsClarification = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.DataQualityBox.SuspendLayout();
            this.AprdrgBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 1573);
            // 
            // WorkArea
            // 
            this.WorkArea.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.WorkArea.Controls.Add(this.QuotedStringsClarification);
            this.WorkArea.Controls.Add(this.AprdrgBox);
            this.WorkArea.Controls.Add(this.WindowTitleLabel);
            this.WorkArea.Controls.Add(this.DataQualityBox);
            this.WorkArea.Controls.Add(this.FirstRowContainsNames);
            this.WorkArea.Controls.Add(this.QuoteDelimited);
            this.WorkArea.Controls.Add(this.TableLabel);
            this.WorkArea.Controls.Add(this.TableSelector);
            this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
            this.WorkArea.Size = new System.Drawing.Size(592, 552);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 600);
            this.Buttons.Size = new System.Drawing.Size(730, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(3080, 46);
            // 
            // DialogMapping
            // 
            this.DialogMapping.Filter = "Quality Indicators Mapping (*.qim) | *.qim";
            // 
            // DataQualityBox
            // 
            this.DataQualityBox.BackColor = System.Drawing.Color.AliceBlue;
            this.DataQualityBox.Controls.Add(this.EditMapperShortcuts);
            this.DataQualityBox.Controls.Add(this.DisplayMappingInfo);
            this.DataQualityBox.Controls.Add(this.SkipMappingScreens);
            this.DataQualityBox.Controls.Add(this.BrowseMappingBtn);
            this.DataQualityBox.Controls.Add(this.MappingFileLabel);
            this.DataQualityBox.Controls.Add(this.UseMappingFile);
            this.DataQualityBox.Controls.Add(this.MappingFile);
            this.DataQualityBox.Controls.Add(this.UnknownFormatOption);
            this.DataQualityBox.Location = new System.Drawing.Point(32, 296);
            this.DataQualityBox.Name = "DataQualityBox";
            this.DataQualityBox.Size = new System.Drawing.Size(536, 224);
            this.DataQualityBox.TabIndex = 20;
            this.DataQualityBox.TabStop = false;
            this.DataQualityBox.Text = "Data Mapping and Crosswalk";
            // 
            // EditMapperShortcuts
            // 
            this.EditMapperShortcuts.Location = new System.Drawing.Point(279, 35);
            this.EditMapperShortcuts.Name = "EditMapperShortcuts";
            this.EditMapperShortcuts.Size = new System.Drawing.Size(169, 23);
            this.EditMapperShortcuts.TabIndex = 18;
            this.EditMapperShortcuts.Text = "Edit Mapper Shortcuts";
            this.EditMapperShortcuts.UseVisualStyleBackColor = true;
            this.EditMapperShortcuts.Click += new System.EventHandler(this.EditMapperShortcuts_Click);
            // 
            // DisplayMappingInfo
            // 
            this.DisplayMappingInfo.Location = new System.Drawing.Point(48, 128);
            this.DisplayMappingInfo.Name = "DisplayMappingInfo";
            this.DisplayMappingInfo.Size = new System.Drawing.Size(432, 23);
            this.DisplayMappingInfo.TabIndex = 17;
            // 
            // SkipMappingScreens
            // 
            this.SkipMappingScreens.BackColor = System.Drawing.Color.AliceBlue;
            this.SkipMappingScreens.Location = new System.Drawing.Point(48, 160);
            this.SkipMappingScreens.Name = "SkipMappingScreens";
            this.SkipMappingScreens.Size = new System.Drawing.Size(408, 24);
            this.SkipMappingScreens.TabIndex = 16;
            this.SkipMappingScreens.Text = "Skip validation and mapping screens (jump to Data Load)";
            this.SkipMappingScreens.UseVisualStyleBackColor = false;
            // 
            // BrowseMappingBtn
            // 
            this.BrowseMappingBtn.BackColor = System.Drawing.Color.AliceBlue;
            this.BrowseMappingBtn.Location = new System.Drawing.Point(400, 96);
            this.BrowseMappingBtn.Name = "BrowseMappingBtn";
            this.BrowseMappingBtn.Size = new System.Drawing.Size(80, 24);
            this.BrowseMappingBtn.TabIndex = 14;
            this.BrowseMappingBtn.Text = "Browse...";
            this.BrowseMappingBtn.UseVisualStyleBackColor = false;
            // 
            // MappingFileLabel
            // 
            this.MappingFileLabel.BackColor = System.Drawing.Color.AliceBlue;
            this.MappingFileLabel.Location = new System.Drawing.Point(56, 96);
            this.MappingFileLabel.Name = "MappingFileLabel";
            this.MappingFileLabel.Size = new System.Drawing.Size(100, 23);
            this.MappingFileLabel.TabIndex = 13;
            this.MappingFileLabel.Text = "Mapping File:";
            // 
            // UseMappingFile
            // 
            this.UseMappingFile.BackColor = System.Drawing.Color.AliceBlue;
            this.UseMappingFile.Location = new System.Drawing.Point(32, 56);
            this.UseMappingFile.Name = "UseMappingFile";
            this.UseMappingFile.Size = new System.Drawing.Size(328, 34);
            this.UseMappingFile.TabIndex = 12;
            this.UseMappingFile.Text = "Use a mapping specified in a file";
            this.UseMappingFile.UseVisualStyleBackColor = false;
            // 
            // MappingFile
            // 
            this.MappingFile.Location = new System.Drawing.Point(168, 96);
            this.MappingFile.Name = "MappingFile";
            this.MappingFile.Size = new System.Drawing.Size(224, 22);
            this.MappingFile.TabIndex = 11;
            // 
            // UnknownFormatOption
            // 
            this.UnknownFormatOption.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.UnknownFormatOption.BackColor = System.Drawing.Color.AliceBlue;
            this.UnknownFormatOption.Location = new System.Drawing.Point(32, 32);
            this.UnknownFormatOption.Name = "UnknownFormatOption";
            this.UnknownFormatOption.Size = new System.Drawing.Size(231, 29);
            this.UnknownFormatOption.TabIndex = 7;
            this.UnknownFormatOption.Text = "My data is in an unknown format";
            this.UnknownFormatOption.UseVisualStyleBackColor = false;
            // 
            // QuoteDelimited
            // 
            this.QuoteDelimited.BackColor = System.Drawing.Color.AliceBlue;
            this.QuoteDelimited.Location = new System.Drawing.Point(80, 48);
            this.QuoteDelimited.Name = "QuoteDelimited";
            this.QuoteDelimited.Size = new System.Drawing.Size(424, 24);
            this.QuoteDelimited.TabIndex = 15;
            this.QuoteDelimited.Text = "Values are enclosed in quotes (e.g. \"value1\", \"value2\")";
            this.QuoteDelimited.UseVisualStyleBackColor = false;
            // 
            // FirstRowContainsNames
            // 
            this.FirstRowContainsNames.BackColor = System.Drawing.Color.AliceBlue;
            this.FirstRowContainsNames.Checked = true;
            this.FirstRowContainsNames.CheckState = System.Windows.Forms.CheckState.Checked;
            this.FirstRowContainsNames.Location = new System.Drawing.Point(80, 104);
            this.FirstRowContainsNames.Name = "FirstRowContainsNames";
            this.FirstRowContainsNames.Size = new System.Drawing.Size(231, 24);
            this.FirstRowContainsNames.TabIndex = 10;
            this.FirstRowContainsNames.Text = "First row contains column headers";
            this.FirstRowContainsNames.UseVisualStyleBackColor = false;
            this.FirstRowContainsNames.Visible = false;
            // 
            // TableSelector
            // 
            this.TableSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TableSelector.Location = new System.Drawing.Point(216, 68);
            this.TableSelector.Name = "TableSelector";
            this.TableSelector.Size = new System.Drawing.Size(224, 24);
            this.TableSelector.TabIndex = 21;
            // 
            // TableLabel
            // 
            this.TableLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TableLabel.Location = new System.Drawing.Point(80, 68);
            this.TableLabel.Name = "TableLabel";
            this.TableLabel.Size = new System.Drawing.Size(136, 23);
            this.TableLabel.TabIndex = 22;
            this.TableLabel.Text = "Select Table:";
            this.TableLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // WindowTitleLabel
            // 
            this.WindowTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WindowTitleLabel.Location = new System.Drawing.Point(24, 16);
            this.WindowTitleLabel.Name = "WindowTitleLabel";
            this.WindowTitleLabel.Size = new System.Drawing.Size(496, 32);
            this.WindowTitleLabel.TabIndex = 23;
            this.WindowTitleLabel.Text = "No File Selected";
            // 
            // AprdrgBox
            // 
            this.AprdrgBox.Controls.Add(this.APRDRGLicense);
            this.AprdrgBox.Controls.Add(this.APRDRGFile);
            this.AprdrgBox.Controls.Add(this.APRDRG_3m);
            this.AprdrgBox.Location = new System.Drawing.Point(32, 144);
            this.AprdrgBox.Name = "AprdrgBox";
            this.AprdrgBox.Size = new System.Drawing.Size(520, 120);
            this.AprdrgBox.TabIndex = 24;
            this.AprdrgBox.TabStop = false;
            this.AprdrgBox.Text = "APR-DRG Grouper";
            // 
            // APRDRGLicense
            // 
            this.APRDRGLicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.APRDRGLicense.ForeColor = System.Drawing.Color.Blue;
            this.APRDRGLicense.Location = new System.Drawing.Point(48, 56);
            this.APRDRGLicense.Name = "APRDRGLicense";
            this.APRDRGLicense.Size = new System.Drawing.Size(240, 23);
            this.APRDRGLicense.TabIndex = 2;
            this.APRDRGLicense.Text = "(View APR DRG License)";
            this.APRDRGLicense.Click += new System.EventHandler(this.APRDRGLicense_Click);
            // 
            // APRDRGFile
            // 
            this.APRDRGFile.Location = new System.Drawing.Point(24, 80);
            this.APRDRGFile.Name = "APRDRGFile";
            this.APRDRGFile.Size = new System.Drawing.Size(368, 24);
            this.APRDRGFile.TabIndex = 1;
            this.APRDRGFile.Text = "Load APR-DRG values from the data file.  (if available)";
            // 
            // APRDRG_3m
            // 
            this.APRDRG_3m.Location = new System.Drawing.Point(24, 24);
            this.APRDRG_3m.Name = "APRDRG_3m";
            this.APRDRG_3m.Size = new System.Drawing.Size(424, 32);
            this.APRDRG_3m.TabIndex = 0;
            this.APRDRG_3m.Text = "Use the built-in limited APR DRG Grouper provided by 3M (tm)";
            // 
            // QuotedStringsClarification
            // 
            this.QuotedStringsClarification.Location = new System.Drawing.Point(96, 72);
            this.QuotedStringsClarification.Name = "QuotedStringsClarification";
            this.QuotedStringsClarification.Size = new System.Drawing.Size(472, 23);
            this.QuotedStringsClarification.TabIndex = 25;
            this.QuotedStringsClarification.Text = "(Check this box if any values in any record have quotes that must be removed.)";
            // 
            // WSelectFileOptions
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(730, 632);
            this.Name = "WSelectFileOptions";
            this.Text = "Input File Format";
            this.WorkArea.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.DataQualityBox.ResumeLayout(false);
            this.DataQualityBox.PerformLayout();
            this.AprdrgBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
