/*
 * Runs the wizard screen where the user picks format options for the chosen input file and,
 * optionally, a saved .qim mapping. InitializeOptions reads the input file's type from
 * global.options and shows the matching controls; for Excel and Access files, GetTableList fills
 * the worksheet or table list. The radio buttons and the mapping text box both feed ChangeMapping.
 * ChangeMapping loads mappingFromFile and decides whether Next is enabled. CompleteScreen merges
 * the loaded mapping, or a fresh one, with the on-screen options into global.CurrentMapping and
 * saves the options.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QUALANIX.Business;

namespace QUALANIX.FileImportProcess {
	/// <summary>
	/// Implements the FORM for the wizard screen used for selecting
	/// the options of the input file.
	/// </summary>
	public partial class WSelectFileOptions : GWizardScreen {
		private System.Windows.Forms.OpenFileDialog DialogMapping;
		private System.Windows.Forms.GroupBox DataQualityBox;
		public System.Windows.Forms.CheckBox SkipMappingScreens;
		public System.Windows.Forms.CheckBox QuoteDelimited;
		private System.Windows.Forms.Button BrowseMappingBtn;
		private System.Windows.Forms.Label MappingFileLabel;
		public System.Windows.Forms.RadioButton UseMappingFile;
		public System.Windows.Forms.TextBox MappingFile;
		public System.Windows.Forms.CheckBox FirstRowContainsNames;
		public System.Windows.Forms.RadioButton UnknownFormatOption;
		public System.Windows.Forms.ComboBox TableSelector;
		public System.Windows.Forms.Label TableLabel;
		private System.Windows.Forms.Label WindowTitleLabel;

		public System.Windows.Forms.Label DisplayMappingInfo;
		private System.Windows.Forms.Label QuotedStringsClarification;
		private System.Windows.Forms.GroupBox AprdrgBox;
		public System.Windows.Forms.RadioButton APRDRG_3m;
		public System.Windows.Forms.RadioButton APRDRGFile;
		private System.Windows.Forms.Label APRDRGLicense;

		/// <summary>
		/// Set once from the input file name in InitializeOptions; the switches in
		/// InitializeOptions, ChangeMapping and CompleteScreen all branch on it.
		/// </summary>
		public FileType MyFileType;

		public WSelectFileOptions() {
			// InitializeComponent must run first because InitializeOptions reads and changes the
			// designer-built controls.
			InitializeComponent();
			InitializeOptions();
		}
		private System.Windows.Forms.Button EditMapperShortcuts;

		/// <summary>
		/// Non-null only while ChangeMapping has successfully loaded an existing .qim file; every
		/// call to ChangeMapping first resets it to null.
		/// </summary>
		public Mapping mappingFromFile = null;

		public void InitializeOptions() {
			this.helpPage = Help.Input_File_Format;			

			// Set File Name Label
			string shortName = new FileInfo(global.options.SelectedInputFilename).Name;
			// Long names are cut for the title, so a 40-character name becomes "[" plus its first
			// 35 characters plus "...]".
			if (shortName != null && shortName.Length > 35) {
				shortName = "[" + shortName.Substring(0, 35) + "...]";
			}
			this.WindowTitleLabel.Text = "Additional Options For: " + shortName;

			// Show file-specific options
			this.MyFileType = Mapping.GetFileType(global.options.SelectedInputFilename);
			switch (MyFileType) {
				case FileType.CommaSeparatedText:
					this.QuoteDelimited.Visible = true;
					this.FirstRowContainsNames.Visible = true;
					this.TableSelector.Visible = false;
					this.TableLabel.Visible = false;
					this.QuotedStringsClarification.Visible = true;
					break;
				case FileType.Excel:
					this.QuoteDelimited.Visible = false;
					// Excel input hides the quote option but forces it on, so CompleteScreen never
					// copies it for Excel, while a loaded mapping keeps its own value.
					this.QuoteDelimited.Checked = true;
					this.QuoteDelimited.Enabled = false;
					this.FirstRowContainsNames.Visible = true;
					this.TableSelector.Visible = true;
					this.TableLabel.Visible = true;
					this.QuoteDelimited.Enabled = false;
					this.FirstRowContainsNames.Enabled = false;
					this.TableLabel.Text = "Select Worksheet: ";
					this.TableSelector.Enabled = true;
					GetTableList(global.options.SelectedInputFilename);
					this.QuotedStringsClarification.Visible = false;
					break;
				case FileType.MSAccess:
					this.QuoteDelimited.Visible = false;
					this.FirstRowContainsNames.Visible = false;
					this.TableSelector.Visible = true;
					this.TableSelector.Enabled = true;
					this.TableLabel.Visible = true;
					this.TableLabel.Text = "Select Table: ";
					GetTableList(global.options.SelectedInputFilename);
					this.QuotedStringsClarification.Visible = false;
					break;
			}

			// Handlers are attached before the radio buttons are set at the end of this method, so
			// that initial Checked assignment already runs ToggleUseMapping and ChangeMapping.
			UseMappingFile.CheckedChanged += new EventHandler(this.ToggleUseMapping);
			UnknownFormatOption.CheckedChanged += new EventHandler(this.ToggleUseMapping);
			MappingFile.TextChanged += new EventHandler(this.ChangeMapping);
			BrowseMappingBtn.Click += new EventHandler(this.BrowseMappingBtn_Click);

			// Don't show APR-DRG box as it's not implemented anymore
			AprdrgBox.Visible = false;

			APRDRGFile.Checked = true;
			// Moves the mapping box up 100 pixels, from Y 296 to 196, into the space the hidden
			// APR-DRG box would occupy.
			this.DataQualityBox.Location = new Point(this.DataQualityBox.Location.X, this.DataQualityBox.Location.Y - 100);

			// A mapping remembered in the options is preselected only if it still exists on disk;
			// otherwise the screen starts in unknown-format mode.
			if (ValidFile(global.options.MappingFilename)) {
				UseMappingFile.Checked = true;
				MappingFile.Text = global.options.MappingFilename;
			} else {
				UnknownFormatOption.Checked = true;
			}
		}
		private void ToggleAPDRGSource(object sender, EventArgs e) {
		}

		/// <summary>
		/// Enable or disable the mapping file fields when the user selects the option
		/// to use an existing mapping file or to designate this is a new file format.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ToggleUseMapping(object sender, EventArgs e) {
			// Both radio buttons call this handler, so one click raises it twice, once for each
			// button; each branch only sets state, so the second run gives the same result.
			if (UnknownFormatOption.Checked) {
				EditMapperShortcuts.Enabled = true;
				this.SkipMappingScreens.Checked = false;
				this.SkipMappingScreens.Enabled = false;
				this.BrowseMappingBtn.Enabled = false;
				this.MappingFile.Enabled = false;
				// Clearing the text also raises TextChanged, which reruns ChangeMapping.
				this.MappingFile.Text = "";
				this.Buttons.NextBtn.Enabled = true;
				ChangeMapping(null, null);
			} else {
				// ChangeMapping runs before the fields are enabled and leaves Next disabled unless
				// the current text names a loadable .qim file.
				ChangeMapping(null, null);
				this.SkipMappingScreens.Enabled = true;
				this.BrowseMappingBtn.Enabled = true;
				this.MappingFile.Enabled = true;
				this.EditMapperShortcuts.Enabled = false;
			}
		}

		/// <summary>
		/// Lets a caller set a mapping file from code. The explicit ChangeMapping call covers the
		/// case where the text is unchanged and TextChanged does not fire. The result is false when
		/// the unknown-format option is checked, because ChangeMapping then returns before loading
		/// anything.
		/// </summary>
		public bool WinQIx_SetMappingFile(string mappingFileName) {
            this.MappingFile.Text = mappingFileName;
            this.ChangeMapping(null, null);
            return mappingFromFile != null;
        }

		private void ChangeMapping(object sender, EventArgs e) {
			// Every run starts from a cleared, not-loaded state with Next disabled, so Next is
			// enabled again only by the unknown-format branch or a successful load.
			mappingFromFile = null;
			this.DisplayMappingInfo.Text = "";
			this.DisplayMappingInfo.ForeColor = Color.Black;
			this.Buttons.NextBtn.Enabled = false;

			if (UnknownFormatOption.Checked) {
                Buttons.NextBtn.Enabled = true;
				return; 
			}			

			// The invalid-character test comes before the extension test, which builds a FileInfo
			// from the same text.
			bool isFileError = Path.GetInvalidPathChars().Any(c => MappingFile.Text.Contains(c));

			if (isFileError) {
				this.DisplayMappingInfo.Text = "File name has invalid special characters.";
				this.DisplayMappingInfo.ForeColor = Color.Red;
				return;
			}

			//check to ensure were dealing with a qim file
			if (MappingFile.Text.Length > 0 && !IsFileTypeValid(MappingFile.Text)) {
				this.DisplayMappingInfo.Text = "File not a .qim file.";
				this.DisplayMappingInfo.ForeColor = Color.Red;
				return;
			}

			if (ValidFile(MappingFile.Text)) {
				mappingFromFile = new Mapping(MappingFile.Text);
				this.DisplayMappingInfo.Text = "(Type: " + mappingFromFile.MappingType + "    File: " + mappingFromFile.FileType + ")";

				// Set the options from the mapping file
				if (MyFileType == mappingFromFile.FileType) {
					switch (mappingFromFile.FileType) {
						case FileType.CommaSeparatedText:
							QuoteDelimited.Checked = mappingFromFile.quoteDelimitedStrings;
							FirstRowContainsNames.Checked = mappingFromFile.firstRowIsColumnHeadings;
							break;
						case FileType.Excel:
							SelectTable(mappingFromFile.ExcelSheetName);
							break;
						case FileType.MSAccess:
							SelectTable(mappingFromFile.AccessTableName);
							break;
					}
				}
				//show error if were trying to load a mapping by position with an access file
				else if (MyFileType == FileType.MSAccess && mappingFromFile.MappingType == MappingType.ByPosition) {
					this.DisplayMappingInfo.Text = "This mapping file is 'By Position' and can't be used with an Access file.";
					this.DisplayMappingInfo.ForeColor = Color.Red;
					return;
				}
				APRDRG_3m.Checked = true;
				APRDRGFile.Checked = false;
				Buttons.NextBtn.Enabled = true; // Allow user to answer next screen
			}
		}

		public override void CompleteScreen() {
			Mapping newUserMapping;

			// A loaded mapping is used only while its radio button is still selected; otherwise a
			// blank mapping is tagged with the input file's type.
			if (UseMappingFile.Checked && mappingFromFile != null) {
				newUserMapping = mappingFromFile;
			} else {
				newUserMapping = new Mapping();
				newUserMapping.FileType = MyFileType;
			}

			switch (MyFileType) {
				case FileType.CommaSeparatedText:
					newUserMapping.quoteDelimitedStrings = QuoteDelimited.Checked;
					newUserMapping.firstRowIsColumnHeadings = FirstRowContainsNames.Checked;
					break;
				case FileType.Excel:
					// Returning here skips base.CompleteScreen, so the wizard stays on this screen
					// until a table or worksheet is chosen.
					if (TableSelector.Items.Count == 0 || TableSelector.SelectedIndex < 0) {
						MessageBox.Show("You do not have a worksheet selected for this Excel file.");
						return;
					} else {
						newUserMapping.ExcelSheetName = TableSelector.SelectedItem.ToString();
					}
					break;
				case FileType.MSAccess:
					if (TableSelector.Items.Count == 0 || TableSelector.SelectedIndex < 0) {
						MessageBox.Show("You do not have a worksheet selected for this Excel file.");
						return;
					} else {
						newUserMapping.AccessTableName = TableSelector.SelectedItem.ToString();
					}
					break;
			}

			// Set to false whatever the hidden APR-DRG radio buttons hold.
			newUserMapping.Use3MGrouper = false;

			// Skipping later screens needs both a mapping that IsValidForFile accepts and the skip
			// box checked.
			if (newUserMapping.IsValidForFile(global.options.SelectedInputFilename)) {
				global.DataMappingIsPredefined = true;
				global.UseOptionsFileAndSkipScreens = global.DataMappingIsPredefined && SkipMappingScreens.Checked;
				global.options.MappingFilename = MappingFile.Text;
			} else {
				if (SkipMappingScreens.Checked) {
					// The message depends on whether the file named in
					// global.options.MappingFilename exists, not on the current text box value.
					var message = File.Exists(global.options.MappingFilename)
						? $"Mapping file from version {newUserMapping.qimversion} are not compatible with this software version. The application will run with default mapping settings."
						: "Mapping file doesn't exist. The application will run with default mapping settings.";
					if (!global.isConsole) {
						MessageBox.Show(message);
					}
					global.Logger.ShowWarning(message);
				}
				global.options.MappingFilename = null;
				global.DataMappingIsPredefined = false;
				global.UseOptionsFileAndSkipScreens = false;
			}

			if (global.UseOptionsFileAndSkipScreens) {
				global.Logger.Log("Skipping wizard screens based on user selection");
			}
			// The mapping is stored even when validation failed; in that case the predefined and
			// skip flags are false and the saved filename is cleared.
			global.CurrentMapping = newUserMapping;
			global.options.SaveFileOptionsToDatabase();

			base.CompleteScreen();
		}


		private void BrowseMappingBtn_Click(object sender, EventArgs e) {
			// Starts the dialog at the typed file or folder when either exists on disk.
			if (File.Exists(MappingFile.Text.Trim())) {
				DialogMapping.FileName = MappingFile.Text;
			} else if (Directory.Exists(MappingFile.Text.Trim())) {
				DialogMapping.InitialDirectory = MappingFile.Text;
			}

			if (DialogMapping.ShowDialog() == DialogResult.Cancel)
				return;

			//Check to make sure only one file is selected, and that it is a .qim file
			//otherwise alert user and discard selection
			if (!DialogMapping.FileName.Equals("")) {
				if (IsFileTypeValid(DialogMapping.FileName)) {
					// Clearing the text first makes TextChanged fire even when the same file is
					// picked again, so the mapping is reloaded.
					MappingFile.Text = null;
					MappingFile.Text = DialogMapping.FileName;
				} else {
					MessageBox.Show("Please enter a valid file of type .qim.", "Data Entry Error", MessageBoxButtons.OK);
				}
			}
		}

		/// <summary>
		/// Returns TRUE is a file type is in a valid (forced) format
		/// </summary>
		/// <returns></returns>
		private bool IsFileTypeValid(string fileName) {
			bool ifTypeIsValid = false;
			FileInfo finfo = new FileInfo(fileName);
			// The comparison ignores case, so "rules.QIM" passes; any other extension, or none,
			// returns false.
			if (finfo.Extension.ToLower() == ".qim") {
				ifTypeIsValid = true;
			}
			return ifTypeIsValid;
		}

		/// <summary>
		/// Updates the list of tables/worksheets from the database connection
		/// </summary>
		/// <param name="fn"></param>
		private void GetTableList(string fn) {
			this.TableLabel.Visible = true;
			this.TableSelector.Visible = true;
			this.TableSelector.Items.Clear();

			OleDbConnection connection = null;
			System.Data.DataTable tableContents = null;

			try {
				string connString;
				// The provider prefix comes from OLEDBProvider; Excel files also get an Extended
				// Properties version, Excel 8.0 for .xls and Excel 12.0 for .xlsx. Other
				// extensions, such as Access databases, get none.
				connString = OLEDBProvider.GetOLEDBProvider() + "Data Source=" + fn;
				// The extension match ignores case, so a name ending in ".XLS" also gets the Excel
				// property.
				if (fn.EndsWith(".xls", StringComparison.OrdinalIgnoreCase)) {
					connString += ";" + "Extended Properties=Excel 8.0;";
				} else if (fn.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)) {
					connString += ";" + "Extended Properties=Excel 12.0;";
				}
				connection = new OleDbConnection(connString);
				connection.Open();
				tableContents = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
				if (tableContents == null) {
					return;
				}
				foreach (DataRow row in tableContents.Rows) {
					string name = row["TABLE_NAME"].ToString();
					if (fn.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) || fn.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)) {
						TableSelector.Items.Add(name);
					} else {
						// For non-Excel sources, names starting with "MSys" are left out; Excel
						// worksheet names are all listed.
						if (!name.StartsWith("MSys")) TableSelector.Items.Add(name);
					}
				}
				// Preselects the first entry so CompleteScreen finds a selection unless the source
				// has no tables.
				if (TableSelector.Items.Count > 0) {
					TableSelector.SelectedIndex = 0;
				}
			} catch (SqlException err) {
				// Both catch branches report the error through the logger, so a failed connection
				// leaves the list empty instead of ending the screen.
				global.Logger.ShowError(err);
			} catch (Exception err) {
				global.Logger.ShowError(err);
			} finally {
				if (connection != null) {
					connection.Close();
					connection.Dispose();
				}
				if (tableContents != null) {
					tableContents.Dispose();
				}
			}

		}

		// Checks to make sure the given file name is valid
		private bool ValidFile(string fn) {
			if (fn == null) return false;
			fn = fn.Trim();
			// A trailing backslash is rejected before the existence test, so a folder path never
			// counts as a mapping file.
			if (fn.Equals("") || fn.EndsWith("\\") || !File.Exists(fn)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Selects a table from the TableSelectorComboBox that corresponds with a desired table name
		/// </summary>
		/// <param name="table"></param>
		public void SelectTable(string table) {
			// Matching is exact and case-sensitive; if no entry matches, the current selection is
			// left as it was.
			if (table == null) return;
			for (int i = 0; i < this.TableSelector.Items.Count; i++) {
				if (table != null && table.Equals(this.TableSelector.Items[i].ToString())) {
					TableSelector.SelectedIndex = i;
					return;
				}
			}
		}

		public string GetSelectedTable() {
			// Expects SelectedIndex to be a valid index; 'as string' gives null for an item that
			// is not a string.
			return this.TableSelector.Items[TableSelector.SelectedIndex] as string;
		}

		private void APRDRGLicense_Click(object sender, EventArgs e) {
			Show3MLicense wlic = new Show3MLicense();
			// Opened without an owner and not as a dialog, so this screen remains usable while it
			// is open.
			wlic.Show();
		}

		private void EditMapperShortcuts_Click(object sender, EventArgs e) {
			try {
				WAutomatchTable wmap = new WAutomatchTable();
				// Opened as a dialog owned by this screen; any exception is reported through the
				// logger instead of reaching the wizard.
				wmap.ShowDialog(this);
			} catch (Exception err) {
				global.Logger.ShowError(err);
			}
		}
	}
}
