using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace QUALANIX
{
	/// <summary>
	/// Wizard screen that lists hospitals with discharges under state checkboxes. CompleteScreen
	/// writes the choice to lookup_hospital.is_selected.
	/// </summary>
	public class WSelectHospitals : GWizardScreen
	{
		
		private System.Windows.Forms.Label LabelSelectHospitals;
		private System.Windows.Forms.Panel HospitalListPanel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private Button ClearAllBtn;
        private Button SelectAllBtn;
        private Label InstructionsLabel;
        /// <summary>
        /// Marker kept in CbToHospid for a hospital whose hospid is NULL. CompleteScreen turns it
        /// back into DBNull before the update.
        /// </summary>
        private const string nullval = "null";
        /// <summary>
        /// CbToStateArray maps a state checkbox to an ArrayList of its hospital checkboxes.
        /// CbToHospid maps a hospital checkbox to its hospid (nullval for NULL). HospCbToStateCb
        /// maps a hospital checkbox to its state checkbox. Every hospital checkbox is a key in both
        /// of the last two.
        /// </summary>
        public Hashtable CbToStateArray, CbToHospid, HospCbToStateCb;
        private bool selectAll;
        /// <summary>
        /// Set while code changes Checked itself, so the CheckedChanged handlers do not run each
        /// other. A state change writes its hospitals, and a hospital change writes its state.
        /// </summary>
        private bool updatingTriggers;

		public WSelectHospitals()
		{
			// This call is required every time that you use the Windows Forms Designer
			//
			InitializeComponent();

            // Create data structures to map checkboxes to states and hospitals.
            CbToStateArray = new Hashtable();
            CbToHospid = new Hashtable();
            HospCbToStateCb = new Hashtable();

            // Set the navigation to jump to the help page for this screen.
            helpPage = Help.Select_Hospitals_Provider_Reports_Only_;

            // Read hospital IDs from database.
            GetHospitals();
		}

        /// <summary>
        /// Read hospital IDs from database and add checkboxes on form.
        /// </summary>
		private void GetHospitals() 
		{
			SqlConnection dbConn = null;
			SqlDataReader dbReader = null;
            // Reset so that only the too-many branch leaves selectAll true.
            selectAll = false;

			try 
			{
				// Connect to secure connection string database.
				dbConn=new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				dbConn.Open();

                // Place StateName at top of the list of hospitals
                // Hospitals for this State included after.

                int numHospitals=0, insetX=20, insetY=60, locationY=0;
                Size checkSize = new Size(300, 15);
                Size stateCheckSize = new Size(300, 15);
                int YStep = 15;
				// X is the hospital indent (60) and Y is the running position. State headings use
				// insetX (20) instead.
				System.Drawing.Point firstCheckLocation =  new System.Drawing.Point(insetY, locationY);
                // First find out howmany hospitals there are.
                dbReader = new SqlCommand("SELECT count(*) as NumHospitals "
                    + "FROM lookup_hospital hosp "
                    + " LEFT OUTER JOIN lookup_county lc "
                    + "ON lc.fips_stco = hosp.hospstco "
                    + " WHERE num_discharges > 0 ", dbConn) { CommandTimeout = global.options.QueryShortTimeout }.ExecuteReader();
                if (dbReader.Read())
                {
                    numHospitals = (int)dbReader["numHospitals"];
                }
                dbReader.Close();

                // If there aren't too many, then build the checkbox interface.
                if (numHospitals <= global.options.MaxHosptitalsCheck)
                {
                    // Query the database for the availble hopital IDs and store them in the lookup table.
                    dbReader = new SqlCommand("SELECT hosp.hospid, hosp.hospstco, lc.county_desc, "
                 + " lc.state_long_desc, hosp.num_discharges, hosp.is_selected, hosp.name FROM lookup_hospital hosp "
                 + " LEFT OUTER JOIN lookup_county lc "
                 + "ON lc.fips_stco = hosp.hospstco "
                 + " WHERE num_discharges > 0 " +
                " ORDER BY lc.state_long_desc, county_desc ", dbConn) { CommandTimeout = global.options.QueryShortTimeout }.ExecuteReader();

                    string prevState = null;
                    ArrayList stateArray = null;
                    CheckBox checkStateBox = null;
                    while (dbReader.Read())
                    {

                        // A NULL hospid is stored as nullval so it can serve as a Hashtable value
                        // and as label text.
                        string val = (string)(dbReader["hospid"] != DBNull.Value
                            ? dbReader["hospid"] : nullval);
                        int stco = (int)(dbReader["hospstco"] != DBNull.Value
                            ? dbReader["hospstco"] : -1);
                        string county = (string)(dbReader["county_desc"] != DBNull.Value
                            ? dbReader["county_desc"] : "Unknown County");
                        // Every NULL state falls under one "Unknown State Hospitals" heading,
                        // since grouping compares this text.
                        string state = (string)(dbReader["state_long_desc"] != DBNull.Value
                            ? dbReader["state_long_desc"] : "Unknown State") + " Hospitals";
                        string name = (string)(dbReader["name"] != DBNull.Value
                            ? dbReader["name"] : null);
                        // No DBNull check is needed here because the WHERE clause keeps only rows
                        // with num_discharges > 0, which excludes NULL.
                        int discharges = (int)dbReader["num_discharges"];

                        // Create a title for this State's hospital list if this is one. 
                        if (state != prevState) // New State
                        {
                            // Insert extra space.
                            firstCheckLocation.Y += YStep;
                            // Create a checkbox.
                            checkStateBox = new CheckBox();
                            checkStateBox.Text = state;
                            checkStateBox.Size = stateCheckSize;
                            checkStateBox.Location = new System.Drawing.Point(insetX, firstCheckLocation.Y);
                            firstCheckLocation.Y += stateCheckSize.Height;
                            checkStateBox.Parent = HospitalListPanel;
                            checkStateBox.Font = new System.Drawing.Font(checkStateBox.Font, FontStyle.Bold);
                            prevState = state;
                            // Checked is set before the handler is attached, so building the list
                            // fires no events. Every box starts checked.
                            checkStateBox.Checked = true;
                            // Associate an event with a check on this checkbox.
                            checkStateBox.CheckedChanged += new EventHandler(stateChecked);
                            // Create an array to hold hospitals for this State.
                            stateArray = new ArrayList();
                            // Map this checkbox to an empty array.
                            CbToStateArray.Add(checkStateBox, stateArray);
                        }

                        // Create a checkbox for this hospital.
                        CheckBox checkBox = new CheckBox();
                        if(name == null)
                        {
                            checkBox.Text = "Hospital #"+ val +"   ("+discharges+" discharges)";
                        }else
                        {
                            checkBox.Text = name + " - " + val + "   (" + discharges + " discharges)";
                        }                      
                        checkBox.Size = checkSize;
                        checkBox.Location = firstCheckLocation;
                        checkBox.Checked = true;
                        firstCheckLocation.Y += checkBox.Height;
                        checkBox.Parent = HospitalListPanel;
                        // Add Tooltip 
                        ToolTip toolTip1 = new ToolTip();
                        toolTip1.SetToolTip(checkBox, county+ " County, Hospital "+val);
                        // Attach the "CheckedChanged" event.
                        checkBox.CheckedChanged += new EventHandler(hospitalChecked);
                        // Map this checkbox to a hospital ID.
                        CbToHospid.Add(checkBox, val);
                        // Add checkbox to array to state checkbox
                        stateArray.Add(checkBox);

                        // Map this hospital checkbox to its State checkbox.
                        HospCbToStateCb.Add(checkBox, checkStateBox);
                    }
                    dbReader.Close();
                    global.Logger.Log("There are " + HospCbToStateCb.Count + " hospitals");

                    global.Logger.Log("Max Hospitals are " + global.options.MaxHosptitalsCheck);
                    // if there is only one hospital, disable options
                    if (numHospitals <= 1)
                    {
                        global.Logger.iAmAt("Disabling selection since there is only one hospital.");

                        Label noSelection1 = new Label { Text = "All of your discharges have the same hospital ID, so they are automatically selected. \n\nClick Next to continue." };
                        firstCheckLocation.Y += 20;
                        noSelection1.Parent = HospitalListPanel;
                        noSelection1.Visible = true;
                        noSelection1.Size = new System.Drawing.Size(300, 70);
                        noSelection1.Location = firstCheckLocation;
                        noSelection1.Font = new System.Drawing.Font(this.Font.FontFamily, 9f, System.Drawing.FontStyle.Regular);
                        noSelection1.ForeColor = System.Drawing.Color.Blue;

                        // The boxes are already checked, and disabling them keeps the single
                        // choice fixed. A state box is visited once per hospital under it.
                        foreach (CheckBox box in HospCbToStateCb.Keys)
                        {
                            box.Checked = true;
                            box.Enabled = false;
                            CheckBox state = (CheckBox)HospCbToStateCb[box];
                            state.Checked = true;
                            state.Enabled = false;
                        }

                        SelectAllBtn.Enabled = false;
                        ClearAllBtn.Enabled = false;                        

                    }
                }
                // If there are too many hospitals to reasonably allow selecting them, then
                // select all and disable selection capability. 
                else
                {
                    global.Logger.iAmAt("Disabling selection screen since there are too many hospitals.");

                    Label noSelection = new Label { Text = "You have too many hospitals included to make selections, all hospitals are automatically selected. \n\n You can change the maximum number of hospitals to select from in the Program Options. \n\nClick Next to continue." };
                    firstCheckLocation.Y += 20;
                    noSelection.Parent = HospitalListPanel;
                    noSelection.Visible = true;
                    noSelection.Size = new System.Drawing.Size(300,70);
                    noSelection.Location = firstCheckLocation;
                    noSelection.Font = new System.Drawing.Font(this.Font.FontFamily, 9f, System.Drawing.FontStyle.Regular);
                    noSelection.ForeColor = System.Drawing.Color.Blue;
                    SelectAllBtn.Enabled = false;
                    ClearAllBtn.Enabled = false;
                    // No checkboxes are built in this branch, so CompleteScreen must skip the 'N'
                    // pass and leave every hospital with discharges selected.
                    selectAll = true;
                }
            }
            catch (SqlException oe)
            {
                global.Logger.ShowError(oe);
            }
            catch (Exception e)
            {
                global.Logger.ShowError(e);
            }
            finally
            {
                if (dbConn != null && dbConn.State != ConnectionState.Closed)
                {
                    dbConn.Close();
                }
            }

		}


        /// <summary>
        /// Event handler that is called each time a state is checked/unchecked.
        /// Updates all hospitals belonging to that state.
        /// </summary>
        /// <param name="sender">The state checkbox that was checked.</param>
        /// <param name="e">unused event object</param>
        private void stateChecked(object sender, EventArgs e) {
            if (updatingTriggers) return;
            updatingTriggers = true;
            CheckBox sch = (CheckBox)sender;
            if (!CbToStateArray.Contains(sender)) {
                global.Logger.ShowError("Could not find hospital " + sender.ToString() + " in list");
                // Clear the guard before returning, or every later click would be ignored.
                updatingTriggers = false;
                return;
            }
            // When a state is checked/unchecked, update checkmarks for each hospital.
            foreach (CheckBox cb in (ArrayList)CbToStateArray[sender]) {
                cb.Checked = sch.Checked;
            }
            updatingTriggers = false;
        }

        /// <summary>
        /// Event hanlder that is called each time a hospital is checked.
        /// Updates the "checked" status for the State.
        /// </summary>
        /// <param name="sender">The hospital checkbox that was checked.</param>
        /// <param name="e">unused event object</param>
        private void hospitalChecked(object sender, EventArgs e) {
            if (updatingTriggers) return;
            updatingTriggers = true;
            // Every hospital checkbox was added to HospCbToStateCb when it was built, so this
            // lookup finds its state.
            CheckBox cb = (CheckBox)HospCbToStateCb[sender];
            ArrayList arr = (ArrayList)CbToStateArray[cb];

            bool stateSelected = true;
            // Update this state if all hospitals are checked.
            foreach (CheckBox hosp in arr) 
            {
                if (hosp.Checked == false)
                {
                    stateSelected = false;
                }
            } 
            // Setting the state box fires stateChecked, which returns at once because
            // updatingTriggers is set. Without the guard, unchecking one hospital would uncheck
            // every hospital in its state.
            cb.Checked = stateSelected;
            updatingTriggers = false;
        }


        public bool GetSelectAllVar()
        {
            return selectAll;
        }
        /// <summary>
        /// Setting true before CompleteScreen skips the 'N' pass, so all hospitals with discharges
        /// end up selected.
        /// </summary>
        public void SetSelectAllVar(bool s)
        {
            selectAll = s;
        }

        /// <summary>
        /// If a hospital checkbox was not checked, update the hospital table
        /// so that the selected value is "N" 
        /// </summary>
        public override void CompleteScreen() 
        {
			SqlConnection dbConn = null;
            SqlCommand dbCommand = null;
            string sqlCommandText = null;
			try 
			{
				// Connect to secure connection string database.
				// NOTE: we only need write access to the secure databse
				dbConn=new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				dbConn.Open();

                // Modify the "is_selected" column so it is selected.
                sqlCommandText = "UPDATE lookup_hospital SET is_selected = 'Y' WHERE is_selected <> 'Y' AND num_discharges > 0";
                dbCommand = new SqlCommand(sqlCommandText, dbConn);
                dbCommand.CommandTimeout=global.options.QueryShortTimeout;
				dbCommand.ExecuteNonQuery();



                // When selectAll is true, only the 'Y' pass runs.
                if (!selectAll)
                {
                    // NULL never equals NULL in SQL, so both sides go through ISNULL with the same
                    // marker. That way a hospital whose hospid is NULL can still be matched and
                    // set to 'N'.
                    sqlCommandText = "UPDATE lookup_hospital SET is_selected='N' WHERE ISNULL(hospid, '-nullval-') = ISNULL(@hospid, '-nullval-')";
                    dbCommand = new SqlCommand(sqlCommandText, dbConn);
                    dbCommand.CommandTimeout = global.options.QueryShortTimeout;
                    SqlParameter hospParam = new SqlParameter("@hospid", SqlDbType.VarChar, global.MAXHOSPID);
                    dbCommand.Parameters.Add(hospParam);

                    // Now loop through checkboxes and modify unchecked values.
                    // Strategy: first set all to Y, then to N for the unchecked ones.
                    //  This way we don't have to worry about prior database state.
                    foreach (CheckBox cb in CbToHospid.Keys)
                    {
                        if (!cb.Checked)
                        {
                            hospParam.Value = (string)CbToHospid[cb];
                            // Convert the marker back so the ISNULL comparison matches the row
                            // whose hospid is NULL.
                            if (hospParam.Value.Equals(nullval))
                            {
                                hospParam.Value = DBNull.Value;
                            }
                            dbCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
			catch (SqlException oe) 
			{
				global.Logger.ShowError(oe);
			}
			catch (Exception e) 
			{
                global.Logger.ShowError(e.Message);
                global.Logger.ShowQuery("Update selected hospitals", sqlCommandText);
			}
			finally 
			{
				if (dbConn != null && dbConn.State != ConnectionState.Closed)
				{
					dbConn.Close();
				}
			}
		}

        /// <summary>
        /// Select all hospitals button was clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAllBtn_Click(object sender, EventArgs e)
        {
            // The flag keeps each hospital change from recomputing its state. The state boxes are
            // set directly in the second loop.
            updatingTriggers = true;
            // Now loop through hospital checkboxes and check them off.
            foreach (CheckBox cb in CbToHospid.Keys)
            {
                cb.Checked = true;
            }
            // Now loop through checkboxes and check off.
            foreach (CheckBox cb in CbToStateArray.Keys)
            {
                cb.Checked = true;
            }
            updatingTriggers = false;
        }

        /// <summary>
        /// Clear all button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearAllBtn_Click(object sender, EventArgs e)
        {
            // Same order as SelectAllBtn_Click: hospitals first under the guard, then the state
            // boxes directly.
            updatingTriggers = true;
            // Now loop through checkboxes and check off.
            foreach (CheckBox cb in CbToHospid.Keys)
            {
                cb.Checked = false;
            }
            // Now loop through checkboxes and check off.
            foreach (CheckBox cb in CbToStateArray.Keys)
            {
                cb.Checked = false;
            }
            updatingTriggers = false;
        }

        #region Windows Form Designer generated code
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
            this.LabelSelectHospitals = new System.Windows.Forms.Label();
            this.HospitalListPanel = new System.Windows.Forms.Panel();
            this.SelectAllBtn = new System.Windows.Forms.Button();
            this.ClearAllBtn = new System.Windows.Forms.Button();
            this.InstructionsLabel = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 484);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.InstructionsLabel);
            this.WorkArea.Controls.Add(this.ClearAllBtn);
            this.WorkArea.Controls.Add(this.SelectAllBtn);
            this.WorkArea.Controls.Add(this.HospitalListPanel);
            this.WorkArea.Controls.Add(this.LabelSelectHospitals);
            this.WorkArea.Size = new System.Drawing.Size(420, 484);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 532);
            this.Buttons.Size = new System.Drawing.Size(564, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(564, 46);
            // 
            // LabelSelectHospitals
            // 
            this.LabelSelectHospitals.AutoSize = true;
            this.LabelSelectHospitals.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelSelectHospitals.Location = new System.Drawing.Point(133, 18);
            this.LabelSelectHospitals.Name = "LabelSelectHospitals";
            this.LabelSelectHospitals.Size = new System.Drawing.Size(140, 20);
            this.LabelSelectHospitals.TabIndex = 0;
            this.LabelSelectHospitals.Text = "Select Hospitals";
            // 
            // HospitalListPanel
            // 
            this.HospitalListPanel.AutoScroll = true;
            this.HospitalListPanel.Location = new System.Drawing.Point(5, 73);
            this.HospitalListPanel.Name = "HospitalListPanel";
            this.HospitalListPanel.Size = new System.Drawing.Size(414, 354);
            this.HospitalListPanel.TabIndex = 1;
            // 
            // SelectAllBtn
            // 
            this.SelectAllBtn.Location = new System.Drawing.Point(111, 445);
            this.SelectAllBtn.Name = "SelectAllBtn";
            this.SelectAllBtn.Size = new System.Drawing.Size(75, 23);
            this.SelectAllBtn.TabIndex = 2;
            this.SelectAllBtn.Text = "Select All";
            this.SelectAllBtn.UseVisualStyleBackColor = true;
            this.SelectAllBtn.Click += new System.EventHandler(this.SelectAllBtn_Click);
            // 
            // ClearAllBtn
            // 
            this.ClearAllBtn.Location = new System.Drawing.Point(219, 445);
            this.ClearAllBtn.Name = "ClearAllBtn";
            this.ClearAllBtn.Size = new System.Drawing.Size(75, 23);
            this.ClearAllBtn.TabIndex = 3;
            this.ClearAllBtn.Text = "Clear All";
            this.ClearAllBtn.UseVisualStyleBackColor = true;
            this.ClearAllBtn.Click += new System.EventHandler(this.ClearAllBtn_Click);
            // 
            // InstructionsLabel
            // 
            this.InstructionsLabel.AutoSize = true;
            this.InstructionsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InstructionsLabel.Location = new System.Drawing.Point(15, 46);
            this.InstructionsLabel.Name = "InstructionsLabel";
            this.InstructionsLabel.Size = new System.Drawing.Size(392, 15);
            this.InstructionsLabel.TabIndex = 4;
            this.InstructionsLabel.Text = "Select the records to include in your report by selecting the hospital IDs.";
            // 
            // WSelectHospitals
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(564, 564);
            this.Name = "WSelectHospitals";
            this.Text = "Select Hospitals";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

	}
}
