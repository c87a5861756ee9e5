using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using CsvHelper;
using Excel = Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using QUALANIX.Models;

namespace QUALANIX.FileImportProcess
{
	public class WSaveData : GWizardScreen
	{
		private System.Windows.Forms.Label Instructions;
		private System.Windows.Forms.Button BrowseDataBtn;
		private System.Windows.Forms.Button BrowseMappingBtn;
		private System.Windows.Forms.SaveFileDialog QIDFileBrowser;
		private System.Windows.Forms.SaveFileDialog MappingFileBrowser;
		private System.Windows.Forms.Label DataSaved;
		private System.Windows.Forms.Label MappingSaved;
		private System.Windows.Forms.Label SaveMappingLabel;
		private System.Windows.Forms.Label SaveDataLabel;
		private System.Windows.Forms.Label MappingInstructions;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.CheckBox IncludeIndicators;
		public System.Windows.Forms.CheckBox IncludeComorbidities;
		public System.Windows.Forms.CheckBox IncludeExpectedRates;
		public System.Windows.Forms.CheckBox IncludeDischargeData;
		public System.Windows.Forms.CheckBox IncludeProcAndDiag;
		public System.Windows.Forms.CheckBox IncludePOA;
		private System.Windows.Forms.Label Windowtitle;
		public System.Windows.Forms.RadioButton ByPosition;
		public System.Windows.Forms.RadioButton ByName;
		private System.Windows.Forms.Label SelectItemsLabel;
		public System.Windows.Forms.CheckBox IncludePatientId;
		public System.Windows.Forms.CheckBox IncludeTempFlags;
		public System.Windows.Forms.CheckBox IncludePOAs;
		private System.Windows.Forms.Button SaveOnlySampledCasesBtn;

        private int totalRecords;
        private int recordCount;
        private bool ExitAfterSave;
        private string filename;        
        private bool saveOnlySampledCases;
        private bool isDataSavedComplete = true;
        private bool isMapSavedComplete = true;

        public WSaveData() {
            WSaveDataMethod(false);
        }

        public WSaveData(bool isWebservice) {
            WSaveDataMethod(isWebservice);
        }

        public void WSaveDataMethod(bool isWebservice)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            helpPage = Help.Save_Data_and_Mapping;
			
			// With no input file loaded, both save buttons are disabled and the export options are
			// not read.
			if (global.options.LoadedInputFilename == null) {
                if (!isWebservice) {
                    MessageBox.Show("You don't have any data loaded."); 
                } else {
                    global.logMsg.Add(new LogMsg { logTxt = "You don't have any data loaded.", logType = "MessageBox" });
                }
				BrowseDataBtn.Enabled = false;
				BrowseMappingBtn.Enabled = false;
				return;
			}

			IncludeComorbidities.Checked = global.options.ExportComorbidities;
			IncludeDischargeData.Checked = global.options.ExportDischargeData;
			IncludeExpectedRates.Checked = global.options.ExportExpectedRates;
			IncludeIndicators.Checked = global.options.ExportIndicatorFlags;
			IncludePOAs.Checked = global.options.ExportPOAFlags;
			IncludeProcAndDiag.Checked = global.options.ExportProcsAndDiags;

			// POA codes go with diagnoses. Without procedures and diagnoses, the POA option is
			// cleared and locked.
			if (! global.options.ExportProcsAndDiags)
			{
				global.options.ExportPOA = false;
				IncludePOA.Enabled = false;
			}
			else
			{
				IncludePOA.Enabled = true;
			}

			IncludePOA.Checked = global.options.ExportPOA;
			IncludePatientId.Checked = global.options.ExportPatientId;
			IncludeTempFlags.Checked = global.options.ExportTempFlags;

			CheckDatabaseToEnableSettings();

			FileType fileType;
			bool firstRowIsColumnHeadings = true;
			MappingType mappingType = MappingType.ByPosition;

			if (global.CurrentMapping != null)
			{
				fileType = global.CurrentMapping.FileType;
				firstRowIsColumnHeadings = global.CurrentMapping.firstRowIsColumnHeadings;
				mappingType = global.CurrentMapping.MappingType;
			}
			else
			{
				fileType = Mapping.GetFileType(global.options.LoadedInputFilename);
			}

			// MS Access sources can only be mapped by name, and files without a heading row only
			// by position. Otherwise the mapping's own type is preselected.
			if (fileType == FileType.MSAccess)
			{
				ByPosition.Enabled = false;
				ByName.Checked = true;
			}
			else if (firstRowIsColumnHeadings==false)
			{
				ByName.Enabled = false;
				ByPosition.Checked = true;
			}
			else
			{
				if (mappingType == MappingType.ByName)
				{
					ByName.Checked = true;
				}
				else
				{
					ByPosition.Checked = true;
				}
			}

			ErrorProvider ep = new ErrorProvider();
			ep.BlinkStyle = ErrorBlinkStyle.NeverBlink;

			// Scales the system information icon to small-icon size for the error provider marker.
			Bitmap bitmap = new Bitmap(SystemInformation.SmallIconSize.Width,
				SystemInformation.SmallIconSize.Height);
			try
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.InterpolationMode = 
						System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					graphics.DrawImage(SystemIcons.Information.ToBitmap(),
						new Rectangle( Point.Empty, SystemInformation.SmallIconSize)); 
				} 
               
				ep.Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
			}
			finally
			{
                if (bitmap != null) bitmap.Dispose();
			}

            // POA cannot be exported when no source column maps to it. The box is locked and the
            // reason is shown beside it.
            if (!global.isPOAMapped()) {
                IncludePOA.CheckState = CheckState.Unchecked;
                IncludePOA.Enabled = false;
                ep.SetError(IncludePOA, "No source columns were mapped \nto 'Present on Admission' target column");
            }
        }

        /// <summary>
        /// Disables patient id export when discharge_patient_id is empty, and hides the
        /// sampled-cases button when sample_discharges is empty. Database errors are reported and
        /// leave the controls as they are.
        /// </summary>
        private void CheckDatabaseToEnableSettings()
        {
            SqlConnection conn = null;
            string queryString = null;

            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();
                queryString = "SELECT top 1 row_number FROM discharge_patient_id";
                Object result = new SqlCommand(queryString, conn).ExecuteScalar();

                if (result == null || result == DBNull.Value)
                {
                    global.Logger.Log("There is no patient id data.");
                    IncludePatientId.Enabled = false;
					IncludePatientId.Checked = false;
                }

                queryString = "SELECT top 1 row_number FROM sample_discharges";
                result = new SqlCommand(queryString, conn).ExecuteScalar();

                if (result == null || result == DBNull.Value)
                {
                    SaveOnlySampledCasesBtn.Visible = false;
                    SaveOnlySampledCasesBtn.Enabled = false;
                    saveOnlySampledCases = false;
                    return;
                }
            }
            catch (SqlException e)
            {
                global.Logger.ShowQuery("Check for patient id or sample data", queryString);
                global.Logger.ShowError(e);
            }
            catch (Exception e)
            {
                global.Logger.ShowError(e);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Hides the export controls so the choices cannot change once a save has started.
        /// </summary>
        private void HideCheckboxes() {
            BrowseDataBtn.Visible = false;
            SaveOnlySampledCasesBtn.Visible = false;
            IncludeIndicators.Visible = false;
            IncludeComorbidities.Visible = false;
            IncludeExpectedRates.Visible = false;
            IncludeDischargeData.Visible = false;
            IncludePOAs.Visible = false;
            IncludeProcAndDiag.Visible = false;
            IncludePOA.Visible = false;
            IncludeTempFlags.Visible = false;
            IncludePatientId.Visible = false;
            SelectItemsLabel.Visible = false;
        }

		/// <summary>
		/// Non-interactive save. All choice controls are hidden and the save starts on Load, using
		/// the options already stored in global.options.
		/// </summary>
		public WSaveData(String filename)
            : this()
        {
            BrowseMappingBtn.Visible = false;
            SaveMappingLabel.Visible = false;
            MappingInstructions.Visible = false;
            ByPosition.Visible = false;
            ByName.Visible = false;
            HideCheckboxes();
            this.filename = filename;
            ExitAfterSave = true;
            this.Load += new System.EventHandler (this.RunSave);
			this.CalledFromWizard = false;
		}

		/// <summary>
		/// The export runs on a background thread so the form stays responsive. isDataSavedComplete
		/// stays false until SaveQIDFile ends.
		/// </summary>
		private void RunSave(Object sender, System.EventArgs e)
		{
			DataSaved.Visible = true;
            isDataSavedComplete = false;
            Thread thread1 = new Thread(SaveQIDFile);
            thread1.IsBackground = true;
            thread1.Start();
		}

		private void BrowseBtn_Click(object sender, System.EventArgs e)
		{
			QIDFileBrowser.InitialDirectory = global.WorkingDirectory;

            // A cancelled dialog or an empty name starts nothing. Otherwise the check boxes are
            // copied to global.options before the save thread reads them.
            if (QIDFileBrowser.ShowDialog() != DialogResult.Cancel &&
                ! QIDFileBrowser.FileName.Equals(""))
            {
                GetCheckBoxes();
                HideCheckboxes();

                filename = QIDFileBrowser.FileName;

                global.options.SaveExportOptionsToDatabase();

                RunSave(null, null);
            }
        }

        /// <summary>
        /// Copies the check boxes into global.options. SaveQIDFile reads only the options, not the
        /// controls.
        /// </summary>
        private void GetCheckBoxes()
        {
            global.options.ExportComorbidities = IncludeComorbidities.Checked;
            global.options.ExportDischargeData = IncludeDischargeData.Checked;
            global.options.ExportExpectedRates = IncludeExpectedRates.Checked;
            global.options.ExportIndicatorFlags = IncludeIndicators.Checked;
            global.options.ExportPOAFlags = IncludePOAs.Checked;
            global.options.ExportProcsAndDiags = IncludeProcAndDiag.Checked;
            global.options.ExportPOA = IncludePOA.Checked;
            global.options.ExportTempFlags = IncludeTempFlags.Checked;
            global.options.ExportPatientId = IncludePatientId.Checked;
        }

        /// <summary>
        /// Same flow as a full save but restricted to sampled discharges. The options are not saved
        /// to the database on this path.
        /// </summary>
        private void SaveOnlySampledCasesBtn_Click(object sender, System.EventArgs e)
        {
            QIDFileBrowser.InitialDirectory = global.WorkingDirectory;

            if (QIDFileBrowser.ShowDialog() != DialogResult.Cancel &&
                !QIDFileBrowser.FileName.Equals(""))
            {
                GetCheckBoxes();
                HideCheckboxes();

                filename = QIDFileBrowser.FileName;
                saveOnlySampledCases = true;
                RunSave(null, null);
            }
        }

        private void BrowseMappingBtn_Click(object sender, System.EventArgs e)
		{
			if (global.CurrentMapping == null)
			{
				MessageBox.Show("Currently, you can only save a mapping file during the same session that you loaded the data.");
				return;
			}

			SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
			conn.Open();

			// By-name mappings cannot be saved when a column name contains a colon. The user is
			// sent back to choose By Position.
			if (ByName.Checked && global.CurrentMapping.ColumnsContainUnmappableCharacters(conn))
			{
				MessageBox.Show("You cannot save this mapping 'By Name' because some of your columns have a colon (:) character in their names.\nTry saving this mapping 'By Position' instead, or remove the colons from your column names.");
				conn.Close();
				return;
			}

			MappingFileBrowser.InitialDirectory = global.DefaultMappingFileDirectory;

			DialogResult res = MappingFileBrowser.ShowDialog();
			if (res != DialogResult.Cancel && ! MappingFileBrowser.FileName.Equals(""))
			{
				string filename = MappingFileBrowser.FileName;
				BrowseMappingBtn.Visible = false;
				MappingSaved.Visible = true;
				MappingSaved.Text = "Saving file...";

				if (ByPosition.Checked)
				{
					global.CurrentMapping.MappingType = MappingType.ByPosition;
				}
				else
				{
					global.CurrentMapping.MappingType = MappingType.ByName;
				}

				global.CurrentMapping.SaveMapping(filename, conn);

				MappingSaved.Text = "Saved QI Mapping to '" + filename + "'";
				global.Logger.Log("Saved QI Mapping to " + filename);
				ByPosition.Visible = false;
				ByName.Visible = false;
			}

			conn.Close();
		}

		/// <summary>
		/// Expected rates are offered only with indicator flags. Unchecking indicators also clears
		/// expected rates.
		/// </summary>
		private void IncludeIndicators_CheckedChanged(object sender, System.EventArgs e)
		{
			if (! IncludeIndicators.Checked)
				IncludeExpectedRates.Checked = false;

			IncludeExpectedRates.Enabled = IncludeIndicators.Checked;
		}

        private void SaveQIDFile()
        {
            isDataSavedComplete = false;
            totalRecords = 0;
            recordCount = 0;
            SqlConnection conn = null;    
            // Procedures, diagnoses and expected rates each get their own connection. All four
            // readers are stepped in parallel, and a plain SqlConnection allows only one open
            // reader at a time.
            SqlConnection procConn = null, diagConn = null, expConn = null;
            StreamWriter filestream = null;
            int numHeadings = 4;

            try
            {
                OnScreenThread(() => DataSaved.Text = "Saving file...");

                if (saveOnlySampledCases)
                {
                    global.Logger.Log("Only saving cases selected by the Sampling Tool.");
                }

                OnScreenThread(() => Buttons.NextBtn.Enabled = false);

                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                if (conn == null)
                    throw new System.InvalidProgramException("SqlConnection(mainConn) constructor failed.");

                if (global.options.ExportProcsAndDiags)
                {
                    diagConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                    if (diagConn == null)
                        throw new System.InvalidProgramException("SqlConnection(diagConn) constructor failed.");

                    procConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                    if (procConn == null)
                        throw new System.InvalidProgramException("SqlConnection(procConn) constructor failed.");

                    procConn.Open();
                    diagConn.Open();
                }

                global.Logger.LogHeading("\nExporting Data To File");
                global.Logger.Log("\tFilename: " + filename);
                global.Logger.Log("\tRows: " + global.options.LoadedRows);
                global.Logger.Log("\tDischarge Data: " + global.options.ExportDischargeData);
                global.Logger.Log("\tProcedures and Diagnoses: " + global.options.ExportProcsAndDiags);
                global.Logger.Log("\tIndicators: " + global.options.ExportIndicatorFlags);
                global.Logger.Log("\tPOA Flags: " + global.options.ExportPOAFlags);
                global.Logger.Log("\tExpected rates: " + global.options.ExportExpectedRates);
                global.Logger.Log("\tComorbidities: " + global.options.ExportComorbidities);
                global.Logger.Log("\tPatient ID Data: " + global.options.ExportPatientId);
                global.Logger.Log("\tTemp Variables: " + global.options.ExportTempFlags);

                expConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                if (expConn == null)
                    throw new System.InvalidProgramException("SqlConnection(expConn) constructor failed.");

                conn.Open();
                expConn.Open();

                SqlDataReader mainRdr = null, procRdr = null, diagRdr = null, rdr2 = null, exp_rdr = null;
                string queryString = null;

                SqlCommand countDischargesCmd = new SqlCommand("SELECT Count(*) from discharge_main", conn);
                // totalRecords counts all discharge_main rows and is the denominator of the
                // progress percentage.
                totalRecords = (int)countDischargesCmd.ExecuteScalar();

                // Begin Headings for main query
                // First, the columns from discharge_main
                string mainSelect = "SELECT discharge_main.row_number, comorb_flag1, comorb_flag2, comorb_flag3, key_id ";
                // The first five selected columns are fixed: row_number at 0, comorb_flag1 to
                // comorb_flag3 at 1 to 3, and key_id at 4. Every writer below reads by these
                // positions, so the SELECT list must not be reordered. Example: with numCols = 10,
                // the discharge columns take indexes 5 to 14 and the first indicator flag is at
                // 15.
                numHeadings = 4;
                string columnHeadings = "Key";
                int numCols = 0;
                // The sample id counts toward numCols, so the generic column loop writes it right
                // after the key.
                if (saveOnlySampledCases)
                {
                    mainSelect += ", sample_discharges.sample_id ";
                    numCols++;
                    columnHeadings += ", Sample ID";
                }

                // Then if necessary, the columns from discharge_patient_id
                if (global.options.ExportDischargeData || global.options.ExportPatientId)
                {
                    queryString = "SELECT ds.database_column, ds.target_column, ds.database_table " +
                        " FROM dataset_columns  ds " +
                        " LEFT OUTER JOIN stage_columns sc ON sc.target_column = ds.target_column " +
                        " WHERE (ds.database_table = 'discharge_main' " +
                        " AND ds.database_column <> 'KEY_ID') ";
                    // Patient id columns are requested only when they have a staged target column.
                    // The table check in the loop still filters each row by the
                    // ExportDischargeData and ExportPatientId options.
                    if (IncludePatientId.Checked)
                        queryString += " OR (ds.database_table = 'discharge_patient_id' AND sc.target_column IS NOT NULL) ";
                    queryString += " ORDER BY ds.sort_order";

                    SqlCommand dc_cmd = new SqlCommand(queryString, conn);
                    if (dc_cmd == null)
                    {
                        throw new System.InvalidProgramException("cmd object is null.");
                    }
                    rdr2 = dc_cmd.ExecuteReader();
                    if (rdr2 == null)
                    {
                        throw new System.InvalidProgramException("rdr object is null.");
                    }
                    while (rdr2.Read())
                    {
                        string table = (string)rdr2["database_table"];
                        if ((table == "discharge_main" && global.options.ExportDischargeData) ||
                            (table == "discharge_patient_id" && global.options.ExportPatientId))
                        {
                            // rdr2[0] is the database column name and is appended to the SELECT
                            // text as is. rdr2[1] becomes the heading, so the heading order
                            // follows ds.sort_order.
                            mainSelect += "," + rdr2[0];
                            numCols++;
                            columnHeadings += "," + (string)rdr2[1];
                        }
                    }
                    rdr2.Close();
                }

                if (debug.showEveryQuery)
                {
                    global.Logger.ShowQuery("Discharge Main Export Query: ", mainSelect);
                }

                if (global.options.ExportTempFlags)
                {
                    string[] origAgeCols = { "has_medical_drg", "has_surgical_drg", "has_adult_drg", "has_or_proc",
                                      "has_pediatric_or_proc", "has_pediatric_medical_drg", "is_neonate", "is_newborn" };
                    string[] otherTempFlags = { "mdc", "bwhtcat", "OR_Procedure_Count", "Cardiac_Count", "Cardiac_PDA",
                                      "hpd1", "hpd6", "hpd10", "rachs_multiple", "premature_mdx4d", "strcabn",
                                      "pdi1_risk_cat", "pdi2_risk_cat", "pdi8_risk_cat", "pdi10_risk_cat", "pdi11_risk_cat", "pdi12_risk_cat" };
                    foreach (string flag in origAgeCols)
                    {
                        // Boolean temp flags are cast to tinyint so they are exported as 0/1
                        // rather than True/False.
                        mainSelect += ",CAST(" + flag + " AS tinyint) AS " + flag;
                        columnHeadings += ", " + flag;
                        numCols++;
                    }

                    foreach (string flag in otherTempFlags)
                    {
                        mainSelect += "," + flag;
                        columnHeadings += ", " + flag;
                        numCols++;
                    }

                    global.Logger.iAmAt("Added temp flags to mainSelect and to columnHeadings, field count now = " + numCols);
                }

                if (global.options.ExportPOAFlags)
                {
                    List<string> flagspal1 = new List<string> { "PSI2_pal", "PSI3_pal", "PSI4_pal", "PSI42_pal",
                                    "PSI43_pal", "PSI44_pal", "PSI45_pal", "PSI46_pal", "PSI5_pal", "PSI6_pal", "PSI7_pal",
                                    "PSI8_pal", "PSI9_pal", "PSI10_pal", "PSI11_pal", "PSI12_pal", "PSI13_pal", "PSI14_pal", "PSI15_pal", "PSI16_pal" };
                    List<string> flagspal2 = new List<string> { "IQI8_pal", "IQI9_pal", "IQI901_pal", "IQI902_pal", "IQI11_pal",
                                    "IQI111_pal", "IQI112_pal", "IQI113_pal", "IQI114_pal", "IQI12_pal", "IQI13_pal", "IQI14_pal" };
                    List<string> flagspal3 = new List<string> { "PDI1_pal", "PDI2_pal", "PDI3_pal", "PDI5_pal", "PDI6_pal", "PDI8_pal",
                        "PDI9_pal", "PDI10_pal", "PDI11_pal", "PDI12_pal", "PDI13_pal", "NQI1_pal", "NQI3_pal" };
                    var flags = flagspal1.Concat(flagspal2).Concat(flagspal3);


                    foreach (string poaFlag in flags)
                    {
                        // POA flags are cast to tinyint so they export as 0/1, like the temp
                        // flags.
                        mainSelect += ",CAST(" + poaFlag + " AS tinyint) AS " + poaFlag;
                        columnHeadings += ", " + poaFlag;
                        numCols++;
                    }
                    global.Logger.iAmAt("Added POA flags to mainSelect and to columnHeadings, field count now = " + numCols);
                }

                // And finally, the indicator flags
                int maxDiagnosisCount=0, maxProcedureCount=0;

                if (global.options.ExportProcsAndDiags)
                {
                    // At least two diagnosis and two procedure slots are always written. The
                    // stored maximum is used only when it exceeds 2, and a null maximum from an
                    // empty table keeps 2.
                    maxDiagnosisCount = 2;
                    maxProcedureCount = 2;

                    queryString = "SELECT max(cast(num as int)) FROM discharge_procedures";
                    SqlCommand cmd2 = new SqlCommand(queryString, conn);
                    if (cmd2 == null)
                    {
                        throw new System.InvalidProgramException("cmd object is null.");
                    }
                    cmd2.CommandTimeout = global.options.QueryShortTimeout;
                    rdr2 = cmd2.ExecuteReader();
                    if (rdr2 == null)
                    {
                        throw new System.InvalidProgramException("rdr object is null.");
                    }
                    if (rdr2.Read() && !rdr2.IsDBNull(0) && rdr2.GetInt32(0) > 2)
                    {
                        maxProcedureCount = rdr2.GetInt32(0);
                    }
                    rdr2.Close();

                    queryString = "SELECT max(cast(num as int)) FROM discharge_diagnoses";
                    SqlCommand cmd3 = new SqlCommand(queryString, conn);
                    if (cmd3 == null)
                    {
                        throw new System.InvalidProgramException("cmd object is null.");
                    }
                    cmd3.CommandTimeout = global.options.QueryShortTimeout;
                    rdr2 = cmd3.ExecuteReader();
                    if (rdr2 == null)
                    {
                        throw new System.InvalidProgramException("rdr object is null.");
                    }
                    if (rdr2.Read() && !rdr2.IsDBNull(0) && rdr2.GetInt32(0) > 2)
                    {
                        maxDiagnosisCount = rdr2.GetInt32(0);
                    }
                    rdr2.Close();

                    global.Logger.Log("Max number of procedures = " + maxProcedureCount);
                    global.Logger.Log("Max number of diagnoses = " + maxDiagnosisCount);

                    // DX headings come first for all slots, then all POA headings, then PR/PRDAY
                    // pairs. The row writers emit values in the same order: codes, padding, the
                    // collected POA values, then procedures.
                    string POAheaders="";
                    for (int i = 1; i <= maxDiagnosisCount; i++)
                    {
                        columnHeadings += ",DX" + i;
                        if ((global.options.ExportPOA))
                        {
                            POAheaders += ",POA" + i;
                        }
                    }
                    columnHeadings += POAheaders;
                    for (int i = 1; i <= maxProcedureCount; i++)
                    {
                        columnHeadings += ",PR" + i + ",PRDAY" + i;
                    }
                }

                // First get the list of visible indicators from the database, then write the query
                ArrayList riskAdjustedIndicatorIds = new ArrayList();
                int indCount = 0;
                int expCount = 0;

                string indicatorFields = "", rateFields = "";
                queryString = "SELECT id, colname, risk_adjust_discharge " +
                              "  FROM indicators WHERE is_visible = 'Y' ORDER BY 1";
                SqlCommand cmdi = new SqlCommand(queryString, conn);
                if (cmdi == null)
                {
                    throw new System.InvalidProgramException("cmd object is null.");
                }
                mainRdr = cmdi.ExecuteReader();
                if (mainRdr == null)
                {
                    throw new System.InvalidProgramException("rdr object is null.");
                }

                while (mainRdr.Read())
                {
					string colname = mainRdr.GetString(1);
                    string risk_adjust = mainRdr.GetString(2);

                    indCount++;
                    indicatorFields += "," + colname;
                    if (risk_adjust.Equals("Y"))
                    {
                        // Only risk-adjusted indicators get expected-rate columns. Their ids are
                        // kept in riskAdjustedIndicatorIds, in the same order as the rateFields
                        // headings, for the matching loop below.
                        riskAdjustedIndicatorIds.Add(mainRdr.GetByte(0));
                        rateFields += "," + colname + "_WtdNum";
                        rateFields += "," + colname + "_expected";
                        rateFields += "," + colname + "_weight";
                        expCount++;
                    }
                }
                mainRdr.Close();
                // indicatorFields and rateFields are always built, because indCount and expCount
                // size the row loops. They are added to the headings only when the matching option
                // is set.
                if (global.options.ExportIndicatorFlags)
                    columnHeadings += indicatorFields;
                if (global.options.ExportExpectedRates)
                    columnHeadings += rateFields;

                // Get the comorbidities
                ArrayList flag1 = new ArrayList();
                ArrayList flag2 = new ArrayList();
                ArrayList flag3 = new ArrayList();
                if (global.options.ExportComorbidities)
                {
                    // Ordering by discharge_var groups the headings as comorb_flag1, then
                    // comorb_flag2, then comorb_flag3. This matches the order flag1, flag2 and
                    // flag3 are written per row. Any other discharge_var value aborts the export.
                    queryString = "SELECT name, discharge_var, mask " +
                        "FROM comorbidities " +
                        " WHERE visible = 'Y' " +
                        " ORDER BY discharge_var, id";
                    SqlCommand cmdc = new SqlCommand(queryString, conn);
                    if (cmdc == null)
                    {
                        throw new System.InvalidProgramException("cmd object is null.");
                    }
                    mainRdr = cmdc.ExecuteReader();
                    if (mainRdr == null)
                    {
                        throw new System.InvalidProgramException("rdr object is null.");
                    }
                    while (mainRdr.Read())
                    {
                        columnHeadings += "," + (string)mainRdr["name"];
                        switch ((string)mainRdr["discharge_var"])
                        {
                            case "comorb_flag1":
                                flag1.Add((int)mainRdr["mask"]);
                                break;
                            case "comorb_flag2":
                                flag2.Add((int)mainRdr["mask"]);
                                break;
                            case "comorb_flag3":
                                flag3.Add((int)mainRdr["mask"]);
                                break;

                            default:
                                throw new System.Exception("Datbase error - unknown comorbidity variable - "
                                    + (string)mainRdr["discharge_var"]);
                        }
                    }
                    mainRdr.Close();
                }
                // End Headings for main query

                if (numCols == 0 && global.options.ExportDischargeData)
                {
                    global.Logger.ShowError("Error getting columns from the database before saving the QID file");
                    return;
                }

                string main_query = mainSelect;
                if (global.options.ExportIndicatorFlags)
                    main_query += indicatorFields;
                main_query += " FROM discharge_main ";

                string proc_query = "SELECT dp.row_number, dp.code, dp.prday " +
                                    " FROM discharge_procedures dp ";

                string diag_query = "SELECT dd.row_number, dd.code, dd.poa " +
                                    " FROM discharge_diagnoses dd ";

                string exp_query = "SELECT de.row_number, de.indicator_id, de.wtd_num, de.rate, de.weight " +
                                  " FROM discharge_expected de ";    

                // A sampled-only export joins every query to sample_discharges, so the
                // merge-joined readers all cover the same set of row_numbers.
                if (saveOnlySampledCases)
                {
                    main_query += " JOIN sample_discharges ON sample_discharges.row_number = discharge_main.row_number";
                    proc_query += " JOIN sample_discharges ON sample_discharges.row_number = dp.row_number";
                    diag_query += " JOIN sample_discharges ON sample_discharges.row_number = dd.row_number";
                    exp_query += " JOIN sample_discharges ON sample_discharges.row_number = de.row_number";
                }
                if (global.options.ExportPatientId)
                {
                    main_query += " LEFT OUTER JOIN discharge_patient_id ON discharge_patient_id.row_number = discharge_main.row_number";
                }

                // All four queries must stay ordered by row_number for the merge join. The
                // secondary keys, num and indicator_id, fix the output order within a discharge.
                main_query += "  ORDER BY discharge_main.row_number";
                proc_query += "  ORDER BY dp.row_number, dp.num";
                diag_query += "  ORDER BY dd.row_number, dd.num";
                // Only the visible risk-adjusted indicators have slots in the merge below, so
                // the expected rows of any other indicator are left out.
                exp_query +=  " WHERE de.indicator_id IN (SELECT id FROM indicators WHERE is_visible = 'Y' AND risk_adjust_discharge = 'Y')";
                exp_query +=  "  ORDER BY de.row_number, de.indicator_id";

                if (debug.showEveryQuery)
                {
                    global.Logger.ShowQuery("Main query", main_query);
                    global.Logger.ShowQuery("Proc query", proc_query);
                    global.Logger.ShowQuery("Diag query", diag_query);
                    global.Logger.ShowQuery("Exp query", exp_query);
                }

                bool haveProcs=false, haveDiags=false;
                if (global.options.ExportProcsAndDiags)
                {
                    SqlCommand procCmd = new SqlCommand(proc_query, procConn);
                    if (procCmd == null)
                    {
                        throw new System.InvalidProgramException("procCmd object is null.");
                    }
                    SqlCommand diagCmd = new SqlCommand(diag_query, diagConn);
                    if (diagCmd == null)
                    {
                        throw new System.InvalidProgramException("diagCmd object is null.");
                    }

                    procCmd.CommandTimeout = global.options.QueryShortTimeout;
                    diagCmd.CommandTimeout = global.options.QueryShortTimeout;

                    procRdr = procCmd.ExecuteReader();
                    if (procRdr == null)
                    {
                        throw new System.InvalidProgramException("procRdr object is null.");
                    }
                    diagRdr = diagCmd.ExecuteReader();
                    if (diagRdr == null)
                    {
                        throw new System.InvalidProgramException("diagRdr object is null.");
                    }

                    // Each side reader is primed on its first row. haveProcs and haveDiags become
                    // false once a reader is exhausted.
                    haveProcs = procRdr.Read();
                    haveDiags = diagRdr.Read();
                }

                SqlCommand mainCmd = new SqlCommand(main_query, conn);
                if (mainCmd == null)
                {
                    throw new System.InvalidProgramException("mainCmd object is null.");
                }

                SqlCommand expCmd = new SqlCommand(exp_query, expConn);
                if (expCmd == null)
                {
                    throw new System.InvalidProgramException("expCmd object is null.");
                }

                try
                {
                    mainCmd.CommandTimeout = global.options.QueryLongTimeout;
                    expCmd.CommandTimeout = global.options.QueryLongTimeout;

                    mainRdr = mainCmd.ExecuteReader();
                    if (mainRdr == null)
                    {
                        throw new System.InvalidProgramException("mainRdr object is null.");
                    }
                    exp_rdr = expCmd.ExecuteReader();
                    if (exp_rdr == null)
                    {
                        throw new System.InvalidProgramException("expRdr object is null.");
                    }
                    // exp_rdr is primed even when expected rates are not exported. It is only read
                    // further inside the ExportExpectedRates blocks.
                    bool exp_have_more = exp_rdr.Read();
                    int record_count = 0;
                    // POA flag columns are selected under their _pal names but exported with the
                    // suffix _POA. The replace touches every heading that contains "_pal".
                    columnHeadings = columnHeadings.Replace("_pal", "_POA");
                    string extension = Path.GetExtension(this.filename).ToLowerInvariant();
                    if (extension == ".csv")
                    {                        
                        using (var writer = new StreamWriter(this.filename, false))
                        {
                            var csv_writer = new CsvWriter(writer);                           
                            var titles = new List<string>(columnHeadings.Split(','));
                            for (int i = 0; i < titles.Count; i++)
                            {
                                csv_writer.WriteField(titles[i]);
                            }
                            csv_writer.NextRecord();

                            while (mainRdr.Read() && !CancelPressed)
                            {
                                // The key is written first to match the "Key" heading. A null key
                                // writes no field, so that row has one field fewer.
                                if (!mainRdr.IsDBNull(numHeadings))
                                    csv_writer.WriteField(mainRdr[numHeadings].ToString());

                                if ( 
                                    global.options.ExportDischargeData || global.options.ExportPatientId ||
                                    global.options.ExportTempFlags || global.options.ExportPOAFlags
                                    )
                                {
                                    // Columns 5 up to numHeadings + numCols are the optional ones
                                    // appended to mainSelect: sample id, discharge/patient id
                                    // columns, temp flags and POA flags. Their count must equal
                                    // numCols, or the later indicator offsets point at the wrong
                                    // columns.
                                    for (int i = numHeadings + 1; i < numHeadings + numCols + 1; i++)
                                    {
                                        if (mainRdr.IsDBNull(i))
                                        {
                                            csv_writer.WriteField("");
                                        }
                                        else
                                        {
                                            csv_writer.WriteField(mainRdr[i].ToString());
                                        }
                                    }
                                }

                                if (global.options.ExportProcsAndDiags)
                                {
                                    int diagCount = 0;
                                    List<string> poaDiags = new List<string>();

                                    if (diagRdr != null && mainRdr != null)
                                    {
                                        // Merge join. The main, diagnosis and procedure queries
                                        // are all ordered by row_number, so each discharge's
                                        // diagnoses sit directly ahead in diagRdr. The loop
                                        // consumes rows while the ids match and leaves the reader
                                        // on the first row of a later discharge.
                                        while (haveDiags && diagRdr.GetInt32(0) == mainRdr.GetInt32(0))
                                        {
                                            diagCount++;
                                            csv_writer.WriteField(diagRdr.GetString(1));
                                            if (global.options.ExportPOA)
                                            {
                                                poaDiags.Add(!diagRdr.IsDBNull(2) ? diagRdr[2].ToString() : "");   
                                            }
                                            haveDiags = diagRdr.Read();
                                        }
                                    }                                    
                                    // Pads to maxDiagnosisCount so every row has the same number
                                    // of DX (and POA) fields as the headings. Example: 3 diagnoses
                                    // with a maximum of 5 adds 2 empty codes and 2 empty POA
                                    // values.
                                    for (int i = 0; i < maxDiagnosisCount - diagCount; i++)
                                    {
                                        if (global.options.ExportPOA)
                                        {
                                            poaDiags.Add("");
                                        }
                                        csv_writer.WriteField("");
                                    }

                                    if (global.options.ExportPOA)
                                    {
                                        for (int i = 0; i < poaDiags.Count; i++)
                                        {
                                            csv_writer.WriteField(poaDiags[i]);
                                        }
                                    }
                                }

                                if (global.options.ExportProcsAndDiags)
                                {
                                    int procCount = 0;
                                    while (haveProcs && procRdr.GetInt32(0) == mainRdr.GetInt32(0))
                                    {
                                        procCount++;

                                        csv_writer.WriteField(procRdr.GetString(1));
                                        csv_writer.WriteField(!procRdr.IsDBNull(2) ? procRdr[2].ToString() : "");
                                        haveProcs = procRdr.Read();
                                    }
                                    // Each missing procedure adds two empty fields, one for the
                                    // code and one for the day, matching the PR/PRDAY heading
                                    // pair.
                                    for (int i = 0; i < maxProcedureCount - procCount; i++)
                                    {
                                        csv_writer.WriteField("");
                                        csv_writer.WriteField("");
                                    }
                                }

                                if (global.options.ExportIndicatorFlags)
                                {
                                    for (int i = 0; i < indCount; i++)
                                    {
                                        // Indicator flags follow all optional columns. With
                                        // numCols = 10 and numHeadings = 4, the first indicator is
                                        // at 10 + 4 + 1 = 15. These columns exist only when
                                        // ExportIndicatorFlags added indicatorFields to
                                        // main_query.
                                        if (!mainRdr.IsDBNull(numCols + numHeadings + 1 + i))
                                        {
                                            csv_writer.WriteField(mainRdr.GetBoolean(numCols + numHeadings + 1 + i) ? "1" : "0");
                                        }
                                        else
                                        {
                                            csv_writer.WriteField("");
                                        }
                                    }
                                }
                                if (global.options.ExportExpectedRates)
                                {
                                    for (int i = 0; i < expCount; i++)
                                    {
                                        // riskAdjustedIndicatorIds holds the ids of the
                                        // risk-adjusted indicators in ascending id order, and
                                        // exp_query is ordered by
                                        // row_number then indicator_id. One ordered pass therefore
                                        // matches each expected row to its slot. A discharge with
                                        // no row for an indicator gets three empty fields and the
                                        // reader is not advanced.
                                        if (exp_have_more &&
                                           exp_rdr.GetInt32(0) == mainRdr.GetInt32(0) &&
                                           exp_rdr.GetByte(1) == (byte)(riskAdjustedIndicatorIds[i]))
                                        {
                                            csv_writer.WriteField(exp_rdr[2]);
                                            csv_writer.WriteField(exp_rdr[3]);
                                            csv_writer.WriteField(exp_rdr[4]);
                                            exp_have_more = exp_rdr.Read();
                                        }
                                        else
                                        {
                                            csv_writer.WriteField("");
                                            csv_writer.WriteField("");
                                            csv_writer.WriteField("");
                                        }
                                    }
                                }

                                // Comorbidities
                                if (global.options.ExportComorbidities)
                                {
                                    int n1 = 0, n2 = 0, n3 = 0;

                                    if (!mainRdr.IsDBNull(1)) n1 = mainRdr.GetInt32(1);
                                    if (!mainRdr.IsDBNull(2)) n2 = mainRdr.GetInt32(2);
                                    if (!mainRdr.IsDBNull(3)) n3 = mainRdr.GetInt32(3);

                                    // Each mask is tested with a bitwise AND against that
                                    // discharge's flag word, and a null word counts as 0. Example:
                                    // mask 4 and n1 = 6 gives 4 & 6 = 4, so "1" is written.
                                    foreach (int i in flag1)
                                        csv_writer.WriteField(((i & n1) > 0) ? "1" : "0");
                                    foreach (int i in flag2)
                                        csv_writer.WriteField(((i & n2) > 0) ? "1" : "0");
                                    foreach (int i in flag3)
                                        csv_writer.WriteField(((i & n3) > 0) ? "1" : "0");
                                }

                                csv_writer.NextRecord();

                                // Progress is shown on records 1, 501, 1001 and so on.
                                // record_count is incremented, and copied to recordCount for
                                // GetExportDataStatus, before the modulo test.
                                if ((recordCount = ++record_count) % 500 == 1)
                                    OnScreenThread(() => this.DataSaved.Text = "Saving QI Data  (" + (record_count) + " records written)");
                            }
                        }
                    }
                    else if (extension == ".xlsx" || extension == ".json")
                    {
                        // Row 0 of the table holds the headings themselves. The Excel range writes
                        // it as the first sheet row, and the JSON writer uses it for the property
                        // names.
                        System.Data.DataTable dt = new System.Data.DataTable();
                        var titles = new List<string>(columnHeadings.Split(','));
                        List<object> rows = new List<object>();
                        for (int i = 0; i < titles.Count; i++)
                        {
                            System.Data.DataColumn col = new System.Data.DataColumn();
                            col.ColumnName = titles[i];
                            dt.Columns.Add(col);
                            rows.Add(titles[i]);
                        }
                        dt.Rows.Add(rows.ToArray());

                        while (mainRdr.Read() && !CancelPressed)
                        {
                            List<object> row_data = new List<object>();
                            if (!mainRdr.IsDBNull(numHeadings))
                                row_data.Add(mainRdr[numHeadings].ToString());

                            if (
                                global.options.ExportDischargeData || global.options.ExportPatientId ||
                                global.options.ExportTempFlags || global.options.ExportPOAFlags
                                )
                            {
                                for (int i = numHeadings + 1; i < numHeadings + numCols + 1; i++)
                                {
                                    if (mainRdr.IsDBNull(i))
                                    {
                                        row_data.Add("");
                                    }
                                    else
                                    {
                                        row_data.Add(mainRdr[i].ToString());
                                    }
                                }
                            }

                            if (global.options.ExportProcsAndDiags)
                            {
                                int diagCount = 0;
                                List<string> poaDiags = new List<string>();
                                if (diagRdr != null && mainRdr != null)
                                {
                                    while (haveDiags && diagRdr.GetInt32(0) == mainRdr.GetInt32(0))
                                    {
                                        diagCount++;
                                        row_data.Add(diagRdr.GetString(1));
                                        if (global.options.ExportPOA)
                                        {
                                            poaDiags.Add(!diagRdr.IsDBNull(2) ? diagRdr[2].ToString() : "");
                                        }
                                        haveDiags = diagRdr.Read();
                                    }
                                }                                
                                for (int i = 0; i < maxDiagnosisCount - diagCount; i++)
                                {
                                    if (global.options.ExportPOA)
                                    {
                                        poaDiags.Add("");
                                    }
                                    row_data.Add("");
                                }
                                if (global.options.ExportPOA)
                                {
                                    for (int i = 0; i < poaDiags.Count; i++)
                                    {
                                        row_data.Add(poaDiags[i]);
                                    }
                                }
                            }

                            if (global.options.ExportProcsAndDiags)
                            {
                                int procCount = 0;
                                while (haveProcs && procRdr.GetInt32(0) == mainRdr.GetInt32(0))
                                {
                                    procCount++;
                                    row_data.Add(procRdr.GetString(1));
                                    row_data.Add(!procRdr.IsDBNull(2) ? procRdr[2].ToString() : "");
                                    haveProcs = procRdr.Read();
                                }
                                for (int i = 0; i < maxProcedureCount - procCount; i++)
                                {
                                    row_data.Add("");
                                    row_data.Add("");
                                }
                            }

                            if (global.options.ExportIndicatorFlags)
                            {
                                for (int i = 0; i < indCount; i++)
                                {
                                    if (!mainRdr.IsDBNull(numCols + numHeadings + 1 + i))
                                    {
                                        row_data.Add(mainRdr.GetBoolean(numCols + numHeadings + 1 + i) ? "1" : "0");
                                    }
                                    else
                                    {
                                        row_data.Add("");
                                    }
                                }
                            }
                            if (global.options.ExportExpectedRates)
                            {
                                for (int i = 0; i < expCount; i++)
                                {
                                    if (exp_have_more &&
                                       exp_rdr.GetInt32(0) == mainRdr.GetInt32(0) &&
                                       exp_rdr.GetByte(1) == (byte)(riskAdjustedIndicatorIds[i]))
                                    {
                                        row_data.Add(exp_rdr[2]);
                                        row_data.Add(exp_rdr[3]);
                                        row_data.Add(exp_rdr[4]);
                                        exp_have_more = exp_rdr.Read();
                                    }
                                    else
                                    {
                                        row_data.Add("");
                                        row_data.Add("");
                                        row_data.Add("");
                                    }
                                }
                            }

                            // Comorbidities
                            if (global.options.ExportComorbidities)
                            {
                                int n1 = 0, n2 = 0, n3 = 0;

                                if (!mainRdr.IsDBNull(1)) n1 = mainRdr.GetInt32(1);
                                if (!mainRdr.IsDBNull(2)) n2 = mainRdr.GetInt32(2);
                                if (!mainRdr.IsDBNull(3)) n3 = mainRdr.GetInt32(3);

                                foreach (int i in flag1)
                                    row_data.Add(((i & n1) > 0) ? "1" : "0");
                                foreach (int i in flag2)
                                    row_data.Add(((i & n2) > 0) ? "1" : "0");
                                foreach (int i in flag3)
                                    row_data.Add(((i & n3) > 0) ? "1" : "0");
                            }

                            dt.Rows.Add(row_data.ToArray());

                            if ((recordCount = ++record_count) % 500 == 1)
                                OnScreenThread(() => this.DataSaved.Text = "Saving QI Data  (" + (record_count) + " records written)");
                        }

                        if (extension == ".xlsx")
                        {
                            OnScreenThread(() => this.DataSaved.Text = "Saving QI Data into the .xlsx file ......");

                            Excel.Application xlApp = new Excel.Application();
                            Excel.Workbook xlWorkbook = xlApp.Workbooks.Add();
                            Excel.Worksheet xlWorksheet = xlWorkbook.ActiveSheet;
                            // The array has record_count + 1 rows, one for the headings plus one
                            // per data row, matching dt.Rows.Count.
                            object[,] arr = new object[record_count + 1, titles.Count];
                            for (var i = 0; i < dt.Rows.Count; i++)
                            {
                                for (var j = 0; j < dt.Columns.Count; j++)
                                {
                                    arr[i, j] = dt.Rows[i][j].ToString();
                                }
                            }
                            xlWorksheet.Range[xlWorksheet.Cells[1, 1], xlWorksheet.Cells[record_count + 1, titles.Count]].Value2 = arr;

                            // Turning off alerts lets SaveAs overwrite an existing file without a
                            // prompt.
                            if (xlWorkbook != null) xlApp.DisplayAlerts = false;

                            xlWorkbook.SaveAs(this.filename, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                            xlWorkbook.Close(Type.Missing, Type.Missing, Type.Missing);
                            xlApp.Quit();
                            // Releases the COM references once Excel has quit.
                            if (System.Runtime.InteropServices.Marshal.IsComObject(xlWorkbook)) { System.Runtime.InteropServices.Marshal.ReleaseComObject(xlWorkbook); System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp); }
                        }
                        else
                        {
                            OnScreenThread(() => this.DataSaved.Text = "Saving QI Data into the .json file ......");

                            JObject o = new JObject();
                            JObject subData = new JObject();
                            // Starts at row 1 and column 1. Row 0 supplies the property names and
                            // column 0 is the key used as the object name. A repeated key replaces
                            // the earlier object.
                            for (int i = 1; i < dt.Rows.Count; i++)
                            {
                                JObject obj = new JObject();
                                for (int j = 1; j < dt.Columns.Count; j++)
                                {
                                    obj[dt.Rows[0][j]] = dt.Rows[i][j].ToString();
                                }
                                subData[dt.Rows[i][0]] = obj;
                            }
                            o["Key"] = subData;
                            string json = JsonConvert.SerializeObject(o, Newtonsoft.Json.Formatting.Indented);
                            File.WriteAllText(this.filename, json);
                        }
                    }
                    else if (extension == ".tsv")
                    {                                         
                        using (var writer = new StreamWriter(this.filename, false))
                        {
                            // The TSV header is the comma heading list with commas turned into
                            // tabs.
                            writer.WriteLine(columnHeadings.Replace(',', '\t'));                                                        

                            while (mainRdr.Read() && !CancelPressed)
                            {
                                string record = "";
                                if (!mainRdr.IsDBNull(numHeadings))
                                    record += mainRdr[numHeadings].ToString();

                                if (global.options.ExportDischargeData || global.options.ExportPatientId ||
                                    global.options.ExportTempFlags || global.options.ExportPOAFlags)
                                {
                                    for (int i = numHeadings + 1; i < numHeadings + numCols + 1; i++)
                                    {
                                        if (mainRdr.IsDBNull(i))
                                        {
                                            record += "\t";
                                        }
                                        else
                                        {
                                            record += "\t" + mainRdr[i].ToString();
                                        }
                                    }
                                }

                                if (global.options.ExportProcsAndDiags)
                                {
                                    int diagCount = 0;
                                    string poaDiags = "";
                                    if (diagRdr != null && mainRdr != null)
                                    {
                                        while (haveDiags && diagRdr.GetInt32(0) == mainRdr.GetInt32(0))
                                        {
                                            diagCount++;
                                            record += "\t" + diagRdr.GetString(1);
                                            if (global.options.ExportPOA)
                                            {
                                                // POA values are collected separately and appended
                                                // after all DX codes and padding, following the
                                                // heading layout.
                                                poaDiags += !diagRdr.IsDBNull(2) ? "\t" + diagRdr[2].ToString() : "\t";
                                            }
                                            haveDiags = diagRdr.Read();
                                        }
                                    }                                    
                                    for (int i = 0; i < maxDiagnosisCount - diagCount; i++)
                                    {
                                        record += "\t";
                                        if (global.options.ExportPOA)
                                        {
                                           poaDiags += "\t";
                                        }
                                    }
                                    record += poaDiags;
                                }

                                if (global.options.ExportProcsAndDiags)
                                {
                                    int procCount = 0;
                                    while (haveProcs && procRdr.GetInt32(0) == mainRdr.GetInt32(0))
                                    {
                                        procCount++;
                                        record += "\t" + procRdr.GetString(1);
                                        record += "\t" + (!procRdr.IsDBNull(2) ? procRdr[2].ToString() : "");
                                        haveProcs = procRdr.Read();
                                    }
                                    for (int i = 0; i < maxProcedureCount - procCount; i++)
                                    {
                                        record += "\t";
                                        record += "\t";
                                    }
                                }

                                if (global.options.ExportIndicatorFlags)
                                {
                                    for (int i = 0; i < indCount; i++)
                                    {
                                        if (!mainRdr.IsDBNull(numCols + numHeadings + 1 + i))
                                        {
                                            record += "\t" + (mainRdr.GetBoolean(numCols + numHeadings + 1 + i) ? "1" : "0");
                                        }
                                        else
                                        {
                                            record += "\t";
                                        }
                                    }
                                }
                                if (global.options.ExportExpectedRates)
                                {
                                    for (int i = 0; i < expCount; i++)
                                    {
                                        if (exp_have_more &&
                                           exp_rdr.GetInt32(0) == mainRdr.GetInt32(0) &&
                                           exp_rdr.GetByte(1) == (byte)(riskAdjustedIndicatorIds[i]))
                                        {
                                            record += "\t" + exp_rdr[2];
                                            record += "\t" + exp_rdr[3];
                                            record += "\t" + exp_rdr[4];
                                            exp_have_more = exp_rdr.Read();
                                        }
                                        else
                                        {
                                            record += "\t";
                                            record += "\t";
                                            record += "\t";
                                        }
                                    }
                                }

                                if (global.options.ExportComorbidities)
                                {
                                    int n1 = 0, n2 = 0, n3 = 0;

                                    if (!mainRdr.IsDBNull(1)) n1 = mainRdr.GetInt32(1);
                                    if (!mainRdr.IsDBNull(2)) n2 = mainRdr.GetInt32(2);
                                    if (!mainRdr.IsDBNull(3)) n3 = mainRdr.GetInt32(3);

                                    foreach (int i in flag1)
                                        record += "\t" + ((i & n1) > 0 ? "1" : "0");
                                    foreach (int i in flag2)
                                        record += "\t" + ((i & n2) > 0 ? "1" : "0");
                                    foreach (int i in flag3)
                                        record += "\t" + ((i & n3) > 0 ? "1" : "0");
                                }
                                writer.WriteLine(record);

                                if ((recordCount = ++record_count) % 500 == 1)
                                    OnScreenThread(() => this.DataSaved.Text = "Saving QI Data  (" + (record_count) + " records written)");
                            }
                        }
                    }
                    else
                    {
                        throw new IOException("Unsupported file type '" + extension + "'. Use .csv, .tsv, .xlsx or .json.");
                    }

                    // After a cancel, the file is deleted only if at least one record was read.
                    if (!CancelPressed)
                    {
                        recordCount = record_count;
                        OnScreenThread(() => this.DataSaved.Text = "Saved " + record_count + " records to '" + this.filename + "'");
                        global.Logger.Log("Saved " + record_count + " records to '" + this.filename + "'");
                    }
                    else
                    {
                        if (record_count > 0)
                        {
                            OnScreenThread(() => this.DataSaved.Text = "Cancel button pressed, deleting partially written file: " + filename);
                            global.Logger.Log("Cancel button pressed, deleting partially written file: " + filename);
                            File.Delete(this.filename);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw (e);
                }
                finally 
                {
                    if (mainRdr!=null) mainRdr.Close();
                    if (global.options.ExportProcsAndDiags)
                    {
                        if (procRdr != null)
                            procRdr.Close();
                        if (diagRdr != null)
                            diagRdr.Close();
                    }
                    if (exp_rdr != null)
                        exp_rdr.Close();

                    if (filestream != null)
                        filestream.Close();
                    filestream = null;
                }  

                // When the screen runs outside the wizard, Cancel turns into Close.
                if (!CalledFromWizard)
                {
                    OnScreenThread(() => Buttons.CancelBtn.Text = "Close");
                    OnScreenThread(() => Buttons.NextBtn.Enabled = true);
                }
                // Set by the filename constructor. The dialog closes itself with DialogResult.Yes
                // once the save ends.
                if (ExitAfterSave)
                {
                    OnScreenThread(() => DialogResult = DialogResult.Yes);
                    OnScreenThread(Close);
                }
                
                OnScreenThread(() => Buttons.NextBtn.Enabled = true);
                
            }
            catch (IOException ioe)
            {
                global.Logger.ShowError("IO Error Saving file " + this.filename + ": " + ioe.Message);
                OnScreenThread(() => DataSaved.Text = "Error Saving file:  " + ioe.Message);
                OnScreenThread(() => DataSaved.ForeColor = Color.Red);
            }
            catch (SqlException se)
            {
                global.Logger.ShowError("SQL Error Saving file " + this.filename + ": " + se.Message);
                OnScreenThread(() => DataSaved.Text = "Error Saving file:  " + se.Message);
                OnScreenThread(() => DataSaved.ForeColor = Color.Red);
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Error Saving file " + this.filename + ": " + e.Message);
                OnScreenThread(() => DataSaved.Text = "Error Saving file:  " + e.Message);
                OnScreenThread(() => DataSaved.ForeColor = Color.Red);
                OnScreenThread(() => this.Buttons.NextBtn.ForeColor = Color.Red);
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
                if (procConn != null && procConn.State == System.Data.ConnectionState.Open)
                {
                    procConn.Close();
                }
                if (diagConn != null && diagConn.State == System.Data.ConnectionState.Open)
                {
                    diagConn.Close();
                }
                if (expConn != null && expConn.State == System.Data.ConnectionState.Open)
                {
                    expConn.Close();
                }
            }

            // Reached on success, on error and on the early return. GetExportDataStatus reports
            // 100% once this is set.
            isDataSavedComplete = true;      
        }

       

        /// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
            this.BrowseDataBtn = new System.Windows.Forms.Button();
            this.Instructions = new System.Windows.Forms.Label();
            this.SaveMappingLabel = new System.Windows.Forms.Label();
            this.SaveDataLabel = new System.Windows.Forms.Label();
            this.MappingInstructions = new System.Windows.Forms.Label();
            this.BrowseMappingBtn = new System.Windows.Forms.Button();
            this.QIDFileBrowser = new System.Windows.Forms.SaveFileDialog();
            this.MappingFileBrowser = new System.Windows.Forms.SaveFileDialog();
            this.DataSaved = new System.Windows.Forms.Label();
            this.MappingSaved = new System.Windows.Forms.Label();
            this.Windowtitle = new System.Windows.Forms.Label();
            this.IncludeIndicators = new System.Windows.Forms.CheckBox();
            this.IncludeComorbidities = new System.Windows.Forms.CheckBox();
            this.IncludeExpectedRates = new System.Windows.Forms.CheckBox();
            this.ByPosition = new System.Windows.Forms.RadioButton();
            this.ByName = new System.Windows.Forms.RadioButton();
            this.IncludeDischargeData = new System.Windows.Forms.CheckBox();
            this.IncludePOAs = new System.Windows.Forms.CheckBox();
            this.IncludeProcAndDiag = new System.Windows.Forms.CheckBox();
            this.SelectItemsLabel = new System.Windows.Forms.Label();
            this.IncludePatientId = new System.Windows.Forms.CheckBox();
            this.IncludeTempFlags = new System.Windows.Forms.CheckBox();
            this.SaveOnlySampledCasesBtn = new System.Windows.Forms.Button();
            this.IncludePOA = new System.Windows.Forms.CheckBox();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 587);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.IncludePOA);
            this.WorkArea.Controls.Add(this.SaveOnlySampledCasesBtn);
            this.WorkArea.Controls.Add(this.IncludeTempFlags);
            this.WorkArea.Controls.Add(this.IncludePatientId);
            this.WorkArea.Controls.Add(this.SelectItemsLabel);
            this.WorkArea.Controls.Add(this.IncludeProcAndDiag);
            this.WorkArea.Controls.Add(this.IncludePOAs);
            this.WorkArea.Controls.Add(this.IncludeDischargeData);
            this.WorkArea.Controls.Add(this.ByName);
            this.WorkArea.Controls.Add(this.ByPosition);
            this.WorkArea.Controls.Add(this.IncludeExpectedRates);
            this.WorkArea.Controls.Add(this.IncludeComorbidities);
            this.WorkArea.Controls.Add(this.IncludeIndicators);
            this.WorkArea.Controls.Add(this.Windowtitle);
            this.WorkArea.Controls.Add(this.MappingSaved);
            this.WorkArea.Controls.Add(this.DataSaved);
            this.WorkArea.Controls.Add(this.BrowseMappingBtn);
            this.WorkArea.Controls.Add(this.MappingInstructions);
            this.WorkArea.Controls.Add(this.SaveDataLabel);
            this.WorkArea.Controls.Add(this.SaveMappingLabel);
            this.WorkArea.Controls.Add(this.BrowseDataBtn);
            this.WorkArea.Controls.Add(this.Instructions);
            this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
            this.WorkArea.Size = new System.Drawing.Size(529, 587);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 632);
            this.Buttons.Size = new System.Drawing.Size(673, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(673, 46);
            // 
            // BrowseDataBtn
            // 
            this.BrowseDataBtn.Location = new System.Drawing.Point(88, 370);
            this.BrowseDataBtn.Name = "BrowseDataBtn";
            this.BrowseDataBtn.Size = new System.Drawing.Size(168, 24);
            this.BrowseDataBtn.TabIndex = 13;
            this.BrowseDataBtn.Text = "Save Data To File (CSV)";
            this.BrowseDataBtn.Click += new System.EventHandler(this.BrowseBtn_Click);
            // 
            // Instructions
            // 
            this.Instructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Instructions.Location = new System.Drawing.Point(88, 96);
            this.Instructions.Name = "Instructions";
            this.Instructions.Size = new System.Drawing.Size(410, 32);
            this.Instructions.TabIndex = 11;
            this.Instructions.Text = "Save your data in the QI format.  This is not mandatory.  Your data will remain u" +
    "ntil you load a new data file -- even after you quit the program.";
            // 
            // SaveMappingLabel
            // 
            this.SaveMappingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SaveMappingLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.SaveMappingLabel.Location = new System.Drawing.Point(49, 400);
            this.SaveMappingLabel.Name = "SaveMappingLabel";
            this.SaveMappingLabel.Size = new System.Drawing.Size(162, 23);
            this.SaveMappingLabel.TabIndex = 14;
            this.SaveMappingLabel.Text = "Save Data Mapping";
            // 
            // SaveDataLabel
            // 
            this.SaveDataLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SaveDataLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.SaveDataLabel.Location = new System.Drawing.Point(56, 64);
            this.SaveDataLabel.Name = "SaveDataLabel";
            this.SaveDataLabel.Size = new System.Drawing.Size(100, 23);
            this.SaveDataLabel.TabIndex = 16;
            this.SaveDataLabel.Text = "Save Data";
            // 
            // MappingInstructions
            // 
            this.MappingInstructions.Location = new System.Drawing.Point(88, 425);
            this.MappingInstructions.Name = "MappingInstructions";
            this.MappingInstructions.Size = new System.Drawing.Size(352, 32);
            this.MappingInstructions.TabIndex = 18;
            this.MappingInstructions.Text = "Save your data mapping and crosswalk information.  This may be used to load addit" +
    "ional files in the same format.";
            // 
            // BrowseMappingBtn
            // 
            this.BrowseMappingBtn.Location = new System.Drawing.Point(88, 534);
            this.BrowseMappingBtn.Name = "BrowseMappingBtn";
            this.BrowseMappingBtn.Size = new System.Drawing.Size(112, 24);
            this.BrowseMappingBtn.TabIndex = 20;
            this.BrowseMappingBtn.Text = "Save Mapping";
            this.BrowseMappingBtn.Click += new System.EventHandler(this.BrowseMappingBtn_Click);
            // 
            // QIDFileBrowser
            // 
            this.QIDFileBrowser.DefaultExt = "csv";
            this.QIDFileBrowser.Filter = "QI Data Files (*.csv) | *.csv";
            this.QIDFileBrowser.Title = "Save Quality Indicator Data";
            // 
            // MappingFileBrowser
            // 
            this.MappingFileBrowser.DefaultExt = "qim";
            this.MappingFileBrowser.Filter = "QI Mapping Files (*.qim) | *.qim";
            this.MappingFileBrowser.Title = "Save Data Mapping";
            // 
            // DataSaved
            // 
            this.DataSaved.Location = new System.Drawing.Point(80, 216);
            this.DataSaved.Name = "DataSaved";
            this.DataSaved.Size = new System.Drawing.Size(416, 56);
            this.DataSaved.TabIndex = 21;
            this.DataSaved.Visible = false;
            // 
            // MappingSaved
            // 
            this.MappingSaved.Location = new System.Drawing.Point(88, 454);
            this.MappingSaved.Name = "MappingSaved";
            this.MappingSaved.Size = new System.Drawing.Size(424, 40);
            this.MappingSaved.TabIndex = 22;
            this.MappingSaved.Visible = false;
            // 
            // Windowtitle
            // 
            this.Windowtitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Windowtitle.Location = new System.Drawing.Point(24, 16);
            this.Windowtitle.Name = "Windowtitle";
            this.Windowtitle.Size = new System.Drawing.Size(280, 23);
            this.Windowtitle.TabIndex = 25;
            this.Windowtitle.Text = "Save Data and Mapping";
            // 
            // IncludeIndicators
            // 
            this.IncludeIndicators.Checked = true;
            this.IncludeIndicators.CheckState = System.Windows.Forms.CheckState.Checked;
            this.IncludeIndicators.Location = new System.Drawing.Point(112, 224);
            this.IncludeIndicators.Name = "IncludeIndicators";
            this.IncludeIndicators.Size = new System.Drawing.Size(200, 24);
            this.IncludeIndicators.TabIndex = 24;
            this.IncludeIndicators.Text = "Indicator Flags";
            this.IncludeIndicators.CheckedChanged += new System.EventHandler(this.IncludeIndicators_CheckedChanged);
            
            // 
            // IncludeComorbidities
            // 
            this.IncludeComorbidities.Location = new System.Drawing.Point(112, 248);
            this.IncludeComorbidities.Name = "IncludeComorbidities";
            this.IncludeComorbidities.Size = new System.Drawing.Size(240, 24);
            this.IncludeComorbidities.TabIndex = 0;
            this.IncludeComorbidities.Text = "Adult and Pediatric Comorbidities";
            // 
            // IncludeExpectedRates
            // 
            this.IncludeExpectedRates.Location = new System.Drawing.Point(112, 272);
            this.IncludeExpectedRates.Name = "IncludeExpectedRates";
            this.IncludeExpectedRates.Size = new System.Drawing.Size(384, 24);
            this.IncludeExpectedRates.TabIndex = 26;
            this.IncludeExpectedRates.Text = "Discharge Level Predicted Probabilities (Provider Indicators)";
            // 
            // ByPosition
            // 
            this.ByPosition.Location = new System.Drawing.Point(96, 470);
            this.ByPosition.Name = "ByPosition";
            this.ByPosition.Size = new System.Drawing.Size(248, 24);
            this.ByPosition.TabIndex = 27;
            this.ByPosition.Text = "Recognize Columns By Position";
            // 
            // ByName
            // 
            this.ByName.Location = new System.Drawing.Point(96, 494);
            this.ByName.Name = "ByName";
            this.ByName.Size = new System.Drawing.Size(248, 24);
            this.ByName.TabIndex = 28;
            this.ByName.Text = "Recognize Columns By Column Name";
            // 
            // IncludeDischargeData
            // 
            this.IncludeDischargeData.Checked = true;
            this.IncludeDischargeData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.IncludeDischargeData.Location = new System.Drawing.Point(112, 152);
            this.IncludeDischargeData.Name = "IncludeDischargeData";
            this.IncludeDischargeData.Size = new System.Drawing.Size(200, 24);
            this.IncludeDischargeData.TabIndex = 29;
            this.IncludeDischargeData.Text = "Discharge Data";
            // 
            // IncludeProcAndDiag
            // 
            this.IncludeProcAndDiag.Checked = true;
            this.IncludeProcAndDiag.CheckState = System.Windows.Forms.CheckState.Checked;
            this.IncludeProcAndDiag.Location = new System.Drawing.Point(112, 176);
            this.IncludeProcAndDiag.Name = "IncludeProcAndDiag";
            this.IncludeProcAndDiag.Size = new System.Drawing.Size(264, 24);
            this.IncludeProcAndDiag.TabIndex = 30;
            this.IncludeProcAndDiag.Text = "Procedure and Diagnosis Codes";
            this.IncludeProcAndDiag.CheckedChanged += new System.EventHandler(this.IncludeProcAndDiag_CheckedChanged);
            // 
            // SelectItemsLabel
            // 
            this.SelectItemsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SelectItemsLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.SelectItemsLabel.Location = new System.Drawing.Point(88, 128);
            this.SelectItemsLabel.Name = "SelectItemsLabel";
            this.SelectItemsLabel.Size = new System.Drawing.Size(160, 23);
            this.SelectItemsLabel.TabIndex = 31;
            this.SelectItemsLabel.Text = "Select Items to Include:";
            // 
            // IncludePatientId
            // 
            this.IncludePatientId.Location = new System.Drawing.Point(112, 296);
            this.IncludePatientId.Name = "IncludePatientId";
            this.IncludePatientId.Size = new System.Drawing.Size(328, 24);
            this.IncludePatientId.TabIndex = 32;
            this.IncludePatientId.Text = "Patient Identifier Data    (Medical Id, Birth Date, etc)";
            // 
            // IncludeTempFlags
            // 
            this.IncludeTempFlags.Location = new System.Drawing.Point(112, 320);
            this.IncludeTempFlags.Name = "IncludeTempFlags";
            this.IncludeTempFlags.Size = new System.Drawing.Size(328, 24);
            this.IncludeTempFlags.TabIndex = 33;
            this.IncludeTempFlags.Text = "Temporary Flag Variables";
            // 
            // IncludePOAs
            // 
            this.IncludePOAs.Location = new System.Drawing.Point(112, 344);
            this.IncludePOAs.Name = "IncludePOAs";
            this.IncludePOAs.Size = new System.Drawing.Size(328, 24);
            this.IncludePOAs.TabIndex = 36;
            this.IncludePOAs.Text = "Present on Admission Flags";
            // 
            // SaveOnlySampledCasesBtn
            // 
            this.SaveOnlySampledCasesBtn.Location = new System.Drawing.Point(292, 357);
            this.SaveOnlySampledCasesBtn.Name = "SaveOnlySampledCasesBtn";
            this.SaveOnlySampledCasesBtn.Size = new System.Drawing.Size(168, 24);
            this.SaveOnlySampledCasesBtn.TabIndex = 34;
            this.SaveOnlySampledCasesBtn.Text = "Save Only Sampled Cases";
            this.SaveOnlySampledCasesBtn.Click += new System.EventHandler(this.SaveOnlySampledCasesBtn_Click);
            // 
            // IncludePOA
            // 
            this.IncludePOA.Enabled = false;
            this.IncludePOA.Location = new System.Drawing.Point(136, 200);
            this.IncludePOA.Name = "IncludePOA";
            this.IncludePOA.Size = new System.Drawing.Size(264, 24);
            this.IncludePOA.TabIndex = 35;
            this.IncludePOA.Text = "Present on Admission";

            // 
            // WSaveData
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(673, 664);
            this.Name = "WSaveData";
            this.Text = "Save Data and Mapping (optional)";
            this.WorkArea.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

		}
        #endregion

        /// <summary>
        /// Keeps the POA box tied to procedures and diagnoses: it is enabled with them and cleared
        /// when they are turned off.
        /// </summary>
        private void IncludeProcAndDiag_CheckedChanged(object sender, EventArgs e)
        {
            if (IncludeProcAndDiag.Checked)
            {
                IncludePOA.Enabled = true;
            }
            else
            {
                IncludePOA.Checked = false;          
                IncludePOA.Enabled = false;
            }
        }        

        /// <summary>
        /// Entry point for callers without the dialog. The path must be non-empty and rooted, and
        /// errors are queued as messages rather than shown.
        /// </summary>
        public void SaveExportData(string fName)
        {
            try
            {
                if (!fName.Equals("") && Path.IsPathRooted(fName))
                {
                    GetCheckBoxes();

                    //Create the file if it doesnt exist                                       
                    if (!File.Exists(fName))
                    {
                        using (FileStream fs = File.Create(fName)) { }
                    }

                    filename = fName;

                    global.options.SaveExportOptionsToDatabase();

                    RunSave(null, null);
                }
                else
                {
                    global.logMsg.Add(new LogMsg { logType = "MessageBox", logTxt = "Please specify the file name/the directory which the data will be exported to." });
                }

            }
            catch (Exception e) {
                global.logMsg.Add(new LogMsg { logType = "MessageBox", logTxt = e.Message });
            }
            
        }

        public object GetExportDataStatus() {
            string message = DataSaved.Text;
            // While running, progress is recordCount over totalRecords. Example: 250 of 1000 gives
            // 25, and a zero total gives 0. When not running it reports 100.
            int percentComplete =  !isDataSavedComplete ? (totalRecords==0? 0 : recordCount * 100 / totalRecords) : 100;
            // Any status text containing "error", in any case, marks the export as failed.
            bool hasError = DataSaved.Text.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0;
            return new { running = isDataSavedComplete, message, percentComplete, hasError } ;
        }

        /// <summary>
        /// Synchronous mapping save for callers without the dialog, with the same colon rule as the
        /// button.
        /// </summary>
        public void SaveMappingData(string fName) {
            try
            {
                if (!fName.Equals("") && Path.IsPathRooted(fName))
                {
                    if (global.CurrentMapping == null)
                    {
                        global.logMsg.Add(new LogMsg { logType = "MessageBox", logTxt = "Currently, you can only save a mapping file during the same session that you loaded the data." });
                        return;
                    }

                    SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                    conn.Open();

                    if (ByName.Checked && global.CurrentMapping.ColumnsContainUnmappableCharacters(conn))
                    {
                        global.logMsg.Add(new LogMsg { logType = "MessageBox", logTxt = "You cannot save this mapping 'By Name' because some of your columns have a colon (:) character in their names. Try saving this mapping 'By Position' instead, or remove the colons from your column names." });
                        conn.Close();
                        return;
                    }

                    //Create the file if it doesnt exist                   
                    if (!File.Exists(fName))
                    {
                        using (FileStream fs = File.Create(fName)) { }
                    }

                    string filename = fName;

                    isMapSavedComplete = false;
                    MappingSaved.Text = "Saving file...";

                    if (ByPosition.Checked)
                    {
                        global.CurrentMapping.MappingType = MappingType.ByPosition;
                    }
                    else
                    {
                        global.CurrentMapping.MappingType = MappingType.ByName;
                    }

                    global.CurrentMapping.SaveMapping(filename, conn);

                    MappingSaved.Text = "Saved QI Mapping to '" + filename + "'";
                    global.Logger.Log("Saved QI Mapping to " + filename);
                    isMapSavedComplete = true;
                    conn.Close();
                }
                else {
                    global.logMsg.Add(new LogMsg { logType = "MessageBox", logTxt = "Please specify the file name/the directory which the map will be exported to." });
                }
            }
            catch(Exception e) {
                global.logMsg.Add(new LogMsg { logType = "MessageBox", logTxt = e.Message });
            }
        }

        public object GetSaveMappingStatus() { 
            // running carries isMapSavedComplete, which is false only while SaveMappingData is
            // between setting it and finishing.
            return new { running = isMapSavedComplete, message = MappingSaved.Text };
        }
    }
}
