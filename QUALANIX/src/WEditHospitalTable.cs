/*
 * Shows every row of the lookup_hospital table, with its county name from lookup_county, as a
 * scrolling list of HospitalEditor rows, and writes the rows the user edited back to the database.
 * GetHospitals reads the rows, builds one editor per row and lines it up under the column heading
 * labels, then adds it to the shared hospitals list. CompleteScreen walks that same list and runs
 * an UPDATE only for rows whose DataChanged reports a change. The Load From File button opens a
 * dialog, then ClearHospitals and GetHospitals rebuild the list. Errors are logged, and failed
 * loads or saves clear hasNoError or hasNoSaveError instead of throwing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;


namespace QUALANIX
{
    public class WEditHospitalTable : QIScreen
    {
        private Label label1;
        private Label HospidHeader;
        private Label CountyNameHeading;
        public Label CountyCodeHeading;
        private Label NameHeading;
        private Label LabelTotalErrs;
        private Button LoadFromFileBtn;
        private Label DischargeCountHeading;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Holds the HospitalEditor rows now on screen; the save pass reads only this list, so it
        /// must be swapped out together with the controls it holds.
        /// </summary>
        public ArrayList hospitals = new ArrayList();
        /// <summary>
        /// Starts true and is cleared only by GetHospitals, when a query fails or the row limit is
        /// reached.
        /// </summary>
        public bool hasNoError = true;
        public bool hasNoSaveError = true;

        /// <summary>
        /// Gap in pixels below the heading row and between hospital rows.
        /// </summary>
        private int ySpacing = 5;

        public WEditHospitalTable()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The screen stands alone, so only the OK button is shown, relabelled Save; Back and
            // Next are hidden.
            Buttons.OkBtn.Visible = true;
            Buttons.NextBtn.Visible = false;
            Buttons.BackBtn.Visible = false;
            Buttons.OkBtn.Text = "Save";

            helpPage = Help.Hospital_Table;

            // Runs after InitializeComponent because row positions are copied from the heading
            // labels it creates.
            GetHospitals();
        }
        public void GetHospitals()
        {
            string query = "not set";
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));  
                connection.Open();

                // sign(num_discharges) DESC lists hospitals with positive discharge counts first,
                // then zero, then negative; NULL counts come last, as SQL Server sorts NULL
                // lowest. Within each group rows go by county code descending, then name, then id.
                query = "SELECT h.hospid, h.hospstco, h.name, c.county_desc, h.num_discharges " +
                        " FROM lookup_hospital h " +
                        " LEFT OUTER JOIN lookup_county c ON h.hospstco = c.fips_stco " +
                        " ORDER BY sign(num_discharges) DESC, h.hospstco desc, h.name, h.hospid ";

                SqlCommand command = new SqlCommand(query, connection);
                command.CommandTimeout = @global.options.QueryLongTimeout;
                SqlDataReader reader = command.ExecuteReader();

                // The first row starts ySpacing below the ID heading: with the heading at Y 67 and
                // height 17, that is Y 67 + 17 + 5 = 89, at X 11.
                Point curPoint = new Point(HospidHeader.Location.X, HospidHeader.Location.Y + HospidHeader.Size.Height + ySpacing);
                int cnt = 0;
                while (reader.Read())
                {
                    cnt += 1;
                    // The count is checked after it is raised, so with a limit of 100 the 101st
                    // row stops the loop and exactly 100 rows stay on screen.
                    if (cnt > @global.options.MaxHosptitalsCheck)
                    {
                        @global.Logger.ShowError("You have more hospitals than can be displayed on this screen.  (" + @global.options.MaxHosptitalsCheck + ")");
                        @global.Logger.ShowError("You can increase this from your program options page. ");
                        this.hasNoError = false;
                        break;
                    }
                    // A NULL county code is passed to the editor as -1.
                    int countyCode = -1;
                    object objCountyCode = reader["hospstco"];
                    if (objCountyCode != System.DBNull.Value)
                    {
                        countyCode = (int)objCountyCode;
                    }

                    string hospitalid = (string)reader["hospid"];
                    
                    string name = (reader["name"] != System.DBNull.Value) ? (string)reader["name"] : null;
                    string countyName = (reader["county_desc"] != System.DBNull.Value) ? (string)reader["county_desc"] : null;
                    // A NULL discharge count is shown as 0.
                    int dischargeCount = (reader["num_discharges"] != System.DBNull.Value) ? (int)reader["num_discharges"] : 0;

                    HospitalEditor h = new HospitalEditor(hospitalid, name, dischargeCount, countyCode, countyName);

                    h.Location = curPoint;

                    // Heading X positions are on the work area, so each is changed to an offset
                    // inside the row control: with the row at X 11 and the Name heading at X 102,
                    // HospName goes to X 91. Every field shares Hospid's Y except NumDischarges,
                    // which keeps its own.
                    h.Hospid.Location = new Point(HospidHeader.Location.X - h.Location.X, h.Hospid.Location.Y);
                    h.HospName.Location = new Point(NameHeading.Location.X - h.Location.X, h.Hospid.Location.Y);
                    h.Hospstco.Location = new Point(CountyCodeHeading.Location.X - h.Location.X, h.Hospid.Location.Y);
                    h.CountyName.Location = new Point(CountyNameHeading.Location.X - h.Location.X,h.Hospid.Location.Y);
                    h.NumDischarges.Location = new Point(DischargeCountHeading.Location.X - h.Location.X, h.NumDischarges.Location.Y);
                    h.HospName.Size = new Size(NameHeading.Size.Width, h.HospName.Size.Height);
                    h.Hospstco.Size = new Size(CountyCodeHeading.Size.Width, h.Hospstco.Size.Height);
                    h.CountyName.Size = new Size(CountyNameHeading.Size.Width, h.CountyName.Size.Height);
                    
                    // Each next row moves down by this row's height plus ySpacing.
                    curPoint.Y = curPoint.Y + h.Size.Height + ySpacing;
                    // Rows go into WorkArea, which has AutoScroll set, so a long list scrolls.
                    h.Parent = this.WorkArea;
                    h.Visible = true;
                    this.hospitals.Add(h);
                }
                reader.Close();
 
            }
            catch (SqlException ex)
            {
                // query keeps "not set" when the failure happens before it is assigned, such as in
                // Open, so the log still shows a value.
                @global.Logger.ShowQuery("getting hospital data", query);
                @global.Logger.ShowError(ex);
                this.hasNoError = false;
            }
            catch (Exception ex)
            {
                @global.Logger.ShowError(ex);
                this.hasNoError = false;
            }
            finally
            {
                //Attempt to close connection
                if ((connection != null) && (connection.State != ConnectionState.Closed))
                {
                    connection.Close();
                }
            }
        }
 
        /// <summary>
        /// Detaches and disposes every row, then starts an empty list. If a disposal throws, the
        /// error is shown and the old list is kept, even though some of its controls may already be
        /// disposed.
        /// </summary>
        public void ClearHospitals()
        {
            try
            {
                foreach (HospitalEditor h in this.hospitals)
                {
                    h.Parent = null;
                    h.Dispose();
                }

                this.hospitals = new ArrayList();
            }
            catch (Exception e)
            {
                @global.Logger.ShowError(e);
            }
            
        }
        
        /// <summary>
        /// One parameterized UPDATE is built once and run again for each changed row, with only the
        /// parameter values changed. Rows with no changes are logged and skipped.
        /// </summary>
        public override void CompleteScreen()
        {
            @global.Logger.LogHeading("Saving hospital information");
            string query = "not set";
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));  
                connection.Open();

                // user_edited = 'Y' marks each row saved from this screen.
                query = "UPDATE lookup_hospital SET hospstco = @hospstco, name = @name, user_edited = 'Y' WHERE hospid = @hospid";

                SqlCommand updateCommand = new SqlCommand(query, connection);
                updateCommand.CommandTimeout = @global.options.QueryLongTimeout;
                SqlParameter hospstcoParen = new SqlParameter("@hospstco", SqlDbType.Int);
                SqlParameter hospitalNameParam = new SqlParameter("@name", SqlDbType.VarChar, @global.MAXHOSPNAME);
                SqlParameter hospitalIdParam = new SqlParameter("@hospid", SqlDbType.VarChar, @global.MAXHOSPID);

                updateCommand.Parameters.Add(hospitalIdParam);
                updateCommand.Parameters.Add(hospitalNameParam);
                updateCommand.Parameters.Add(hospstcoParen);
                
                foreach (HospitalEditor h in this.hospitals)
                {
                    if (!h.DataChanged())
                    {
                        @global.Logger.Log(h.Hospid.Text + " is unchanged.");
                        continue;
                    }
                    
                    hospitalIdParam.Value = h.Hospid.Text;
                    // A null name from the editor is written as NULL.
                    hospitalNameParam.Value = (Object)h.HospitalName() ?? DBNull.Value;
                    int hospstco = h.HospstcoNum();
                    // A county code of zero or less from HospstcoNum is saved as NULL.
                    hospstcoParen.Value = (hospstco > 0) ? hospstco : (Object)DBNull.Value;

                    // Each update runs alone, and this code opens no transaction. An exception
                    // leaves the loop, so rows already updated stay saved and the rest are not
                    // written.
                    updateCommand.ExecuteNonQuery();
                    
                }
            }
            catch (SqlException ex)
            {
                @global.Logger.ShowQuery("save hospitals", query);
                @global.Logger.ShowError(ex);
                this.hasNoSaveError = false;
            }
            catch (Exception ex)
            {
                @global.Logger.ShowError(ex);
                this.hasNoSaveError = false;
            }
            finally
            {
                //Attempt to close connection
                if ((connection != null) && (connection.State != ConnectionState.Closed))
                {
                    connection.Close();
                }
            }

            // Runs even after a save error; the failure shows only in hasNoSaveError.
            base.CompleteScreen();
        }

        #region Windows Form Designer generated code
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

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.LabelTotalErrs = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.HospidHeader = new System.Windows.Forms.Label();
            this.NameHeading = new System.Windows.Forms.Label();
            this.CountyCodeHeading = new System.Windows.Forms.Label();
            this.CountyNameHeading = new System.Windows.Forms.Label();
            this.LoadFromFileBtn = new System.Windows.Forms.Button();
            this.DischargeCountHeading = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // workArea
            // 
            this.WorkArea.AutoScroll = true;
            this.WorkArea.Controls.Add(this.DischargeCountHeading);
            this.WorkArea.Controls.Add(this.CountyNameHeading);
            this.WorkArea.Controls.Add(this.CountyCodeHeading);
            this.WorkArea.Controls.Add(this.NameHeading);
            this.WorkArea.Controls.Add(this.HospidHeader);
            this.WorkArea.Controls.Add(this.label1);
            this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkArea.Size = new System.Drawing.Size(770, 498);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 543);
            this.Buttons.Size = new System.Drawing.Size(770, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(1576, 46);
            // 
            // LabelTotalErrs
            // 
            this.LabelTotalErrs.Location = new System.Drawing.Point(0, 0);
            this.LabelTotalErrs.Name = "LabelTotalErrs";
            this.LabelTotalErrs.Size = new System.Drawing.Size(100, 23);
            this.LabelTotalErrs.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(294, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(161, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Edit Hospital Table";
            // 
            // HospidHeader
            // 
            this.HospidHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HospidHeader.Location = new System.Drawing.Point(11, 67);
            this.HospidHeader.Name = "HospidHeader";
            this.HospidHeader.Size = new System.Drawing.Size(85, 17);
            this.HospidHeader.TabIndex = 1;
            this.HospidHeader.Text = "ID";
            // 
            // NameHeading
            // 
            this.NameHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NameHeading.Location = new System.Drawing.Point(102, 67);
            this.NameHeading.Name = "NameHeading";
            this.NameHeading.Size = new System.Drawing.Size(214, 20);
            this.NameHeading.TabIndex = 2;
            this.NameHeading.Text = "Name";
            // 
            // CountyCodeHeading
            // 
            this.CountyCodeHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CountyCodeHeading.Location = new System.Drawing.Point(430, 67);
            this.CountyCodeHeading.Name = "CountyCodeHeading";
            this.CountyCodeHeading.Size = new System.Drawing.Size(107, 20);
            this.CountyCodeHeading.TabIndex = 3;
            this.CountyCodeHeading.Text = "County Code";
            // 
            // CountyNameHeading
            // 
            this.CountyNameHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CountyNameHeading.Location = new System.Drawing.Point(553, 67);
            this.CountyNameHeading.Name = "CountyNameHeading";
            this.CountyNameHeading.Size = new System.Drawing.Size(185, 20);
            this.CountyNameHeading.TabIndex = 4;
            this.CountyNameHeading.Text = "County Name (from code)";
            // 
            // LoadFromFileBtn
            // 
            this.LoadFromFileBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LoadFromFileBtn.BackColor = System.Drawing.Color.LightSteelBlue;
            this.LoadFromFileBtn.Location = new System.Drawing.Point(12, 550);
            this.LoadFromFileBtn.Name = "LoadFromFileBtn";
            this.LoadFromFileBtn.Size = new System.Drawing.Size(140, 23);
            this.LoadFromFileBtn.TabIndex = 8;
            this.LoadFromFileBtn.Text = "Load From File";
            this.LoadFromFileBtn.UseVisualStyleBackColor = false;
            this.LoadFromFileBtn.Click += new System.EventHandler(this.LoadFromFileBtn_Click);
            // 
            // DischargeCountHeading
            // 
            this.DischargeCountHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DischargeCountHeading.Location = new System.Drawing.Point(337, 67);
            this.DischargeCountHeading.Name = "DischargeCountHeading";
            this.DischargeCountHeading.Size = new System.Drawing.Size(87, 16);
            this.DischargeCountHeading.TabIndex = 5;
            this.DischargeCountHeading.Text = "Discharges";
            // 
            // WEditHospitalTable
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(770, 575);
            this.Controls.Add(this.LoadFromFileBtn);
            this.Name = "WEditHospitalTable";
            this.Text = "Edit Hospital Table";
            this.Controls.SetChildIndex(this.Buttons, 0);
            this.Controls.SetChildIndex(this.LoadFromFileBtn, 0);
            this.Controls.SetChildIndex(this.WorkArea, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

        }

        
        #endregion

        private void LoadFromFileBtn_Click(object sender, EventArgs e)
        {
            try
            {
                WLoadHospitals loadHosptials = new WLoadHospitals();
                // ShowDialog blocks until the dialog closes. The list is then rebuilt from the
                // database whatever the dialog did, so edits not yet saved on this screen are
                // lost.
                loadHosptials.ShowDialog(this);
                this.ClearHospitals();
                this.GetHospitals();
            }
            catch (SqlException ex)
            {
                @global.Logger.ShowError(ex);
            }
            catch (Exception ex)
            {
                @global.Logger.ShowError(ex);
            }
        }
    }
}
