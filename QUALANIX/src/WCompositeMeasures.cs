/*
 * Builds a wizard screen where the user picks composite measures and edits the per-indicator
 * weights used for them. The constructor calls GetMeasures, which creates the controls at run
 * time. First it checks whether any selected Provider stratifier forbids composites; if so, it
 * shows only a notice. Otherwise it adds one checkbox per composite and, under it, one row per
 * component indicator with weight text boxes. The composites and indicators lists link those
 * controls to database keys. When the screen completes, updateCompositeMeasuresDB writes the
 * checked composites and parsed weights back, and with a module list it also copies the selection
 * into is_selected_2.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;


using Microsoft.Win32;

namespace QUALANIX
{
	/// <summary>
	/// Controls are added to WorkArea at run time instead of by the designer, so the layout depends
	/// on the counts returned by the queries.
	/// </summary>
	public class WCompositeMeasures : GWizardScreen
	{

		#region Data structures

		/// <summary>
		/// One CheckBox per composite. Its Text is the composite name, which is later used as the
		/// key in updates.
		/// </summary>
		public ArrayList composites = new ArrayList();
		/// <summary>
		/// Holds CompInd entries only for indicators that are selected; an unselected one gets a
		/// "not selected" label and no entry.
		/// </summary>
		public ArrayList indicators = new ArrayList();
		
		/// <summary>
		/// Ties an indicator to the checkbox of its composite and to the text boxes its weights are
		/// read from at save time.
		/// </summary>
		public class CompInd {
			public string module;
			public int indicatorNumber;
			public string indicatorName;
			public CheckBox compositeCb;
			public Double weight, weight_wopoa, weight_default, weight_wopoa_default;
			public TextBox weightBox = new TextBox();
			public TextBox weight_wopoaBox = new TextBox();
			public TextBox weight_defaultBox = new TextBox();
			public TextBox weight_wopoa_defaultBox = new TextBox();
			
		};



		private Size labelSize = new Size(300,20);
        private Size weightSize = new Size(50, 20);
		private Size weight_rateSize = new Size(60, 35);
		private Size nselSize = new Size(80, 20);
		
		/// <summary>
		/// Longer names are cut to this many characters with "..." added, e.g. an 85-character name
		/// is shown as 73 characters.
		/// </summary>
		private int indLength = 70;		// Maximum lenght of indicator name text strings
		/// <summary>
		/// Vertical step per indicator row. A composite row advances spacing + 15 = 38 pixels, and
		/// each group ends with a further spacing / 2 = 11.
		/// </summary>
		private int spacing = 23;
		private int weightIndent = 15;
		private const int indIndent = 20;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label WindowTitle;
        private Point startLocation = new Point(30, 90);
		private System.Windows.Forms.Label Instructions;
		private Font compositeFont;
		private Font composite_rateFont;

		/// <summary>
		/// Comma-separated names of stratifiers that block composites, or null when there are none.
		/// </summary>
		string prohibitedStrats = null;
        /// <summary>
        /// Set from GetMeasures' result. When it is false, saving only clears every composite's
        /// selection.
        /// </summary>
        private bool thereAreAnyComposites;

		protected bool isValidUserInput = true;
		protected ErrorProvider erp = new ErrorProvider();
		protected ToolTip ttp = new ToolTip();
		#endregion


		public WCompositeMeasures()
		{
			InitializeComponent();
			
			compositeFont = new Font(WorkArea.Font, FontStyle.Bold);
			composite_rateFont = new Font(WorkArea.Font, FontStyle.Regular);
			
			// Runs the queries while the form is constructed, so the database must be reachable
			// when the screen is created.
			thereAreAnyComposites = GetMeasures();

			helpPage = Help.Select_Composite_Indicators_and_Weights_;
		}

		/// <summary>
		/// Populate the composites list with values from the composites table.
		/// Populate the composite indicators table with values from the composite indicator table 
		/// Populate the indicator weights object arrays for these composite indicators.
		/// </summary>
		/// <returns> True if composites are defined , false if they are not</returns>
		bool GetMeasures() {
			SqlConnection ghDBConn = null;
			string query = null;
			SqlDataReader rdr = null;

			try {
				ghDBConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				ghDBConn.Open();

				// Sets prohibitedStrats. If any stratifier is listed, only an explanatory label is
				// shown and no composite controls exist.
				DisallowControlsDueToStrats(ghDBConn);
				if ( prohibitedStrats != null ) {
					Label l = new Label();
					l.Text = "Composite measures are only appropriate for Hospital-level and above.\n" +
						"The following selected stratifiers are not permitted with composite measures: \n" +
						prohibitedStrats;
					l.Parent = WorkArea;
					l.Size = new Size(500, 50);
					l.Location = startLocation;
					l.ForeColor = Color.DarkBlue;

					return false;
				}

				// query that gets: Only composite measures measure that are for the selected module include download, 
				// downloaded and selected during the try downloads and selection screens.  Only composite indicators that are selected are included.
				query = "SELECT DISTINCT comp.id, comp.module, comp.name, comp.is_selected_2 as is_selected " +
						" FROM composites comp " +
						" JOIN composite_indicators ci ON ci.composite_id = comp.id " +
						" JOIN indicators ind ON ind.module = ci.module AND ci.indicator_number = ind.indicator_number " +
						" WHERE ind.is_selected = 'Y' " +
						" ORDER BY comp.module, comp.name, is_selected";

				// Returns only composites that have at least one selected indicator. The checked
				// state comes from is_selected_2, not from is_selected.
				SqlCommand cmd = new SqlCommand(query, ghDBConn);

				rdr = cmd.ExecuteReader();

				while (rdr.Read()) {
					CheckBox c = new CheckBox();

					c.Text = (string)rdr["name"];
					// A null is_selected value makes the cast throw; the general catch then logs
					// it and GetMeasures returns false.
					c.Checked = ((string)rdr["is_selected"] == "Y");
					composites.Add(c);
				}
				rdr.Close();

                if (composites.Count == 0)
                {
                    return false;
                }

				//Show the header - "W E I G H T S" over the W AND P O A columns
				Label weightHeader = new Label();
				weightHeader.Text = " W E I G H T S";
				// Places the header at 30 + 300 + 65 = 395 with the default start, above the two
				// weight columns.
				weightHeader.Location = new Point(startLocation.X + labelSize.Width + 65, startLocation.Y);
				weightHeader.Font = compositeFont;
				weightHeader.Size = new Size(100, indIndent);
				weightHeader.Parent = WorkArea;

				// Changes the field itself, so every later row is placed relative to a start 25
				// pixels lower (115 by default).
				startLocation.Y = startLocation.Y + 25;
				Point location = startLocation;

				foreach (CheckBox c in composites) {
					c.Location = location;
					c.Parent = WorkArea;
					c.Font = compositeFont;
					c.Size = labelSize;
					location.Y += spacing + 15;
					
					Label l_a = new Label();
					l_a.Text = "     with POA rate";
					// X = checkbox X + 300 + 20 + 15 − 1, which is one pixel left of the first
					// weight box (365 with the default start).
					l_a.Location = new Point(c.Location.X + c.Size.Width + indIndent + weightIndent - 1, c.Location.Y);
					l_a.Font = composite_rateFont;
					l_a.Size = weight_rateSize;
					l_a.Parent = WorkArea;
					
					Label l_b = new Label();
					l_b.Text = " without POA rate";
					l_b.Location = new Point(c.Location.X + c.Size.Width + indIndent + weightSize.Width + (4 * weightIndent) + 11,
						c.Location.Y);
					l_b.Font = composite_rateFont;
					l_b.Size = weight_rateSize;
					l_b.Parent = WorkArea;
					
					// The indicators are looked up by composite name. Selected indicators come
					// first in the ordering.
					query = "SELECT ind.module, ind.indicator_number, ind.name, ind.is_selected," +
						" ci.weight, ci.weight_wopoa, ci.weight_default, ci.weight_wopoa_default " +
						" FROM composites comp " +
						" JOIN composite_indicators ci ON comp.id = ci.composite_id " +
						" JOIN indicators ind ON ind.indicator_number = ci.indicator_number AND ind.module = ci.module " +
						" WHERE comp.name = @compText ORDER BY ind.is_selected DESC, ind.module, ind.indicator_number";
						
					SqlCommand cmd2 = new SqlCommand(query, ghDBConn);
					cmd2.Parameters.AddWithValue("@compText", c.Text);
					
					rdr = cmd2.ExecuteReader();
					

					while ( rdr.Read() ) {
						// The casts expect indicator_number as smallint and the weights as float
						// columns; other column types throw InvalidCastException.
						Int32 	ind_num = (short) rdr["indicator_number"] ;
						string 	ind_mod = (string) rdr["module"];
						string 	ind_name = (string) rdr["name"];
						bool 	ind_isSel = ( ( rdr["is_selected"] != DBNull.Value ) && ((string) rdr["is_selected"] == "Y"));
						string 	ind_text = ind_num + " - " + ind_name;
						
						if (ind_text.Length > indLength)
							ind_text = ind_text.Substring(0, indLength) + "...";
						float 	weight = (float)(double) rdr["weight"];
						float 	weight_wopoa = (float)(double) rdr["weight_wopoa"];
						float 	weight_default = (float)(double) rdr["weight_default"];
						float 	weight_wopoa_default = (float)(double) rdr["weight_wopoa_default"];
												
						Label lab = new Label();
						lab.AutoEllipsis = true;
						lab.Text = ind_text;
						lab.Location = new Point(location.X + indIndent, location.Y);
						lab.Size = labelSize;
						lab.Parent = WorkArea;
						Point wLoc = new Point(lab.Location.X + lab.Size.Width + weightIndent, location.Y);
						// The second box sits at label X + 300 + 50 + 75, e.g. 475 with the
						// default start, under the "without POA" caption.
						Point w_wopoaLoc = new Point(lab.Location.X + lab.Size.Width + weightSize.Width + (5* weightIndent), location.Y);
						
						// A tooltip is added only when the label clips its text.
						if (lab.PreferredWidth > lab.Width) {							
							ttp.SetToolTip(lab, ind_text);
						}

						if (!ind_isSel) {
							lab.Enabled = false;
							Label notsel = new Label();
							notsel.Text = "not selected";
							notsel.Location = wLoc;
							notsel.Size = nselSize;
							notsel.Enabled = false;
							notsel.Parent = WorkArea;
						} else {
							lab.Enabled = true;
							
							TextBox weightBox = new TextBox();
							weightBox.Text = weight.ToString();
							weightBox.Size = weightSize;
							weightBox.Location = wLoc;
							weightBox.Parent = WorkArea;
							TextBox weight_wopoaBox = new TextBox();
							weight_wopoaBox.Text = weight_wopoa.ToString();
							weight_wopoaBox.Size = weightSize;
							weight_wopoaBox.Location = w_wopoaLoc;
							weight_wopoaBox.Parent = WorkArea;
							
							// The default boxes are filled but never get a parent, so they are not
							// displayed and the save only reads weightBox and weight_wopoaBox.
							TextBox weight_defaultBox = new TextBox();
							weight_defaultBox.Text = weight_default.ToString();
							weight_defaultBox.Size = weightSize;
							TextBox weight_wopoa_defaultBox = new TextBox();
							weight_wopoa_defaultBox.Text = weight_wopoa_default.ToString();
							weight_wopoa_defaultBox.Size = weightSize;
							
							CompInd ci = new CompInd();
							ci.module = ind_mod;
							ci.indicatorNumber = ind_num;
							ci.indicatorName = ind_name;
							ci.compositeCb = c;
							ci.weightBox = weightBox;
							ci.weight_wopoaBox = weight_wopoaBox;
							ci.weight_defaultBox = weight_defaultBox;
							ci.weight_wopoa_defaultBox = weight_wopoa_defaultBox;
							
							indicators.Add(ci);
						}
						
						location.Y += spacing;
						
					}
					rdr.Close();
					// Adds extra space between composite groups.
					location.Y += spacing/2;
				}
				return true;
			}
			catch (SqlException ex)
			{
				// Any error leaves the screen partly built and makes the constructor treat it as
				// having no composites.
				global.Logger.ShowQuery("Get composites", query);
				global.Logger.ShowError("SQL Error getting composites" + ex.Message);
				return false;
			}
			catch (Exception ex)
			{
				global.Logger.ShowError("Error getting composites" + ex.Message);
				return false;
			}
			finally
			{
				if (ghDBConn != null && ghDBConn.State == ConnectionState.Open)
				{
					ghDBConn.Close();
				}
			}
		}
		


		/// <summary>
		/// Builds a comma-separated list of the selected Provider stratifiers that forbid
		/// risk-adjusted rates. It leaves prohibitedStrats null when there are none or when the
		/// target is the area target. On an error it only logs, and the value from before the
		/// error stays.
		/// </summary>
		public void DisallowControlsDueToStrats( SqlConnection conn )
		{
			string qs = null;
			SqlDataReader rdr = null;

			// For the area target nothing is checked and prohibitedStrats stays as it was.
			if ( global.Target == Target.Area ) // We are in PPS - done.
				return;

			global.Logger.iAmAt("In CompositeMeasures.DisalllowControlsDueToStrats()");
			try
			{
				qs = "SELECT s.name FROM stratifiers s " + 
					" JOIN stratifier_groups sg ON sg.group_target = 'Provider' AND sg.strat_id = s.id " +
					" WHERE s.disallow_ra_rate = 'Y' ";

				SqlCommand cmd = new SqlCommand( qs, conn );

				rdr = cmd.ExecuteReader();
				// Cleared only after the reader opened, so a failing query keeps the earlier
				// value.
				prohibitedStrats = null;

				// Joins the names with ", ", e.g. two rows A and B give "A, B".
				while (rdr.Read())
					if ( prohibitedStrats == null )
						prohibitedStrats = rdr["name"].ToString();
					else
						prohibitedStrats += ", " + rdr["name"];

				rdr.Close();
			}
			catch (SqlException se)
			{
				global.Logger.ShowSQLError(qs, se);
			}
			catch (Exception e)
			{
				global.Logger.ShowError(e);
			}
		}

		#region Wizard Screen interface

		public override bool ValidateUserInput()
		{
			// No input is rejected here; bad or negative weights are logged and skipped during the
			// save instead.
			return true;
		}

		/// <summary>
		/// helper routine to get the control at a given y position with a given text.  otherwise returns null
		/// </summary>
		Control errorDisplayControl(int ylocn, string withORwithout)
		{
			foreach(Control c in this.WorkArea.Controls)
			{
				if (c is Label)
				{
					// Matches only Labels at exactly this Y, with trimmed text containing the
					// given string. It returns the first match in Controls order.
					if (c.Location.Y == ylocn && c.Text.Trim().Contains(withORwithout) )
					{
						return c;
					}
				}
			}
			return null;
		}

		public override void CompleteScreen()
		{
            // Passing null skips the copy into is_selected_2 in the finally block.
            updateCompositeMeasuresDB(null);
		}


        public void SaveCompositeMeaures(List<string> moduleList)
        {
            updateCompositeMeasuresDB(moduleList);
        }

        /// <summary>
        /// Each statement runs on its own, without a transaction, so a failure partway leaves the
        /// earlier updates in place.
        /// </summary>
        private void updateCompositeMeasuresDB(List<String> moduleList)
        {
            SqlCommand cmd = null;
            SqlConnection conn = null;
            string query = null;
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Clears every composite first, so only the boxes checked now end up as 'Y'.
                query = "UPDATE composites SET is_selected = 'N'";
                cmd = new SqlCommand(query, conn);
                cmd.ExecuteNonQuery();

                // The return still runs the finally block, including the is_selected_2 copy.
                if ( ! thereAreAnyComposites)
                    return;

                query = "UPDATE composites SET is_selected = 'Y' WHERE name = @compname";

                SqlParameter p_cname = new SqlParameter("@compname", SqlDbType.VarChar, 50);

                cmd = new SqlCommand(query, conn);
                cmd.Parameters.Add(p_cname);

                // One prepared command is reused and only the name parameter changes; this relies
                // on composite names being unique.
                foreach (CheckBox c in composites)
                {
                    if (c.Checked)
                    {
                        p_cname.Value = c.Text;
                        cmd.ExecuteNonQuery();
                    }
                }

                query = "UPDATE composite_indicators SET weight = @weight, weight_wopoa = @weight_wopoa " +
                    " FROM composite_indicators " +
                    " JOIN composites ON composites.id = composite_id " +
                    " WHERE composite_indicators.module = @module AND composite_indicators.indicator_number = @ind " +
                    " AND composites.name = @compname";
                cmd = new SqlCommand(query, conn);

                p_cname = new SqlParameter("@compname", SqlDbType.VarChar, 50);
                SqlParameter p_module = new SqlParameter("@module", SqlDbType.VarChar, 3);
                SqlParameter p_ind = new SqlParameter("@ind", SqlDbType.SmallInt);
                SqlParameter p_weight = new SqlParameter("@weight", SqlDbType.Float);
                SqlParameter p_weight_wopoa = new SqlParameter("@weight_wopoa", SqlDbType.Float);

                cmd.Parameters.Add(p_cname);
                cmd.Parameters.Add(p_module);
                cmd.Parameters.Add(p_ind);
                cmd.Parameters.Add(p_weight);
                cmd.Parameters.Add(p_weight_wopoa);

                foreach (CompInd ci in indicators)
                {
                    if (ci.compositeCb.Checked)
                    {
                        // TryParse writes ci.weight even when it fails. An invalid or negative
                        // value logs a message and skips only that indicator, so its stored
                        // weights stay as they were.
                        if (!Double.TryParse(ci.weightBox.Text, out ci.weight))
                        {
                            global.Logger.Log("Invalid w/ poa weight for " + ci.module + ci.indicatorNumber + ": " + ci.weightBox.Text);
                        }
                        else if (ci.weight < 0)
                        {
                            global.Logger.Log("POA Weight must be >= 0.  " + ci.module + ci.indicatorNumber + ": " + ci.weight);
                        }
                        else if (!Double.TryParse(ci.weight_wopoaBox.Text, out ci.weight_wopoa))
                        {
                            global.Logger.Log("Invalid w/o poa rate weight for " + ci.module + ci.indicatorNumber + ": " + ci.weight_wopoaBox.Text);
                        }
                        else if (ci.weight_wopoa < 0)
                        {
                            global.Logger.Log("w/o POA Weight must be >= 0.  " + ci.module + ci.indicatorNumber + ": " + ci.weight_wopoa);
                        }
                        else
                        {
                            // Updates a single row identified by composite name, module and
                            // indicator number.
                            p_cname.Value = ci.compositeCb.Text;
                            p_module.Value = ci.module;
                            p_ind.Value = ci.indicatorNumber;
                            p_weight.Value = ci.weight;
                            p_weight_wopoa.Value = ci.weight_wopoa;

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                global.Logger.ShowQuery("Saving composite weights", query);
                global.Logger.ShowError(ex);
            }
            finally
            {
                //PDIs also get measures for Care Coordination so we have to add it here
                if (moduleList != null && moduleList.Count > 0)
                {
                    // Builds one parameter per module, e.g. ["IQI","PDI"] gives "@module0,
                    // @module1, 'NQI'".
                    string moduleClause = "";
                    bool foundPDI = false;
                    cmd = new SqlCommand();
                    for (int i = 0; i < moduleList.Count; i++)
                    {
                        if (moduleList[i] == "PDI") foundPDI = true;

                        string moduleParam = "@module" + i;
                        cmd.Parameters.AddWithValue(moduleParam, moduleList[i] ?? "");

                        if (i == 0)
                        {
                            moduleClause = moduleParam;
                        }
                        else
                        {
                            moduleClause += ", " + moduleParam;
                        }

                    }

                    // PDI also brings in the NQI composites, so that module is added as a literal.
                    if (foundPDI) moduleClause+= ", 'NQI'";

                    // Copies the is_selected flag just written into is_selected_2, which
                    // GetMeasures reads, but only for the listed modules.
                    query = "UPDATE composites SET is_selected_2 = is_selected where module in (" + moduleClause + ")";
                    cmd.CommandText = query;
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                    
                }
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

		#endregion

		#region Windows generated

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes designer components only on an explicit dispose, not from a finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WCompositeMeasures));
            this.WindowTitle = new System.Windows.Forms.Label();
            this.Instructions = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.AutoScroll = true;
            this.ProgressPanel.Size = new System.Drawing.Size(144, 469);
            // 
            // WorkArea
            // 
            this.WorkArea.AutoScroll = true;
            this.WorkArea.Controls.Add(this.Instructions);
            this.WorkArea.Controls.Add(this.WindowTitle);
            this.WorkArea.Location = new System.Drawing.Point(141, 48);
            this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
            this.WorkArea.Size = new System.Drawing.Size(603, 469);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 517);
            this.Buttons.Size = new System.Drawing.Size(744, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(744, 46);
            // 
            // WindowTitle
            // 
            this.WindowTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WindowTitle.Location = new System.Drawing.Point(74, 9);
            this.WindowTitle.Name = "WindowTitle";
            this.WindowTitle.Size = new System.Drawing.Size(320, 18);
            this.WindowTitle.TabIndex = 0;
            this.WindowTitle.Text = "Select Composite Indicators and Weights";
            // 
            // Instructions
            // 
            this.Instructions.Location = new System.Drawing.Point(8, 36);
            this.Instructions.Name = "Instructions";
            this.Instructions.Size = new System.Drawing.Size(507, 47);
            this.Instructions.TabIndex = 1;
            this.Instructions.Text = resources.GetString("Instructions.Text");
            // 
            // WCompositeMeasures
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(744, 549);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WCompositeMeasures";
            this.Text = "Select Composite Indicators";
            this.WorkArea.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
