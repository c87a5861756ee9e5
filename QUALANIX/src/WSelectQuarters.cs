/*
 * Builds one quarter-selection box per year present in lookup_year_quarter and later saves what
 * the user picked in them. The constructor reads the years and builds the boxes, which are stacked
 * down a scrolling panel and kept in years. Building the boxes needs the database connection that
 * GetYears opens, and that connection is closed as soon as the boxes exist. CompleteScreen opens a
 * second connection and hands it to each box's SaveSelections, adding up the counts the boxes
 * return for the log.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// Wizard screen that shows one SQYearSelectorBox per year found in lookup_year_quarter, with a
    /// check box per quarter (and, for area reports, the population denominator). CompleteScreen
    /// writes the choices back to lookup_year_quarter through each box.
    /// </summary>
    public class WSelectQuarters : GWizardScreen
    {
        /// <summary>The year boxes (SQYearSelectorBox), in year order</summary>
        public ArrayList years = new ArrayList();

        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.Label InstructionsLabel;
        private System.Windows.Forms.Panel YearsPanel;
        /// <summary>
        /// Vertical gap in pixels left between one year box and the next.
        /// </summary>
        private int yearSpacing = 10;

        public WSelectQuarters()
        {
            InitializeComponent();

            // Area reports and provider reports each get their own help page, chosen by the
            // current target.
            helpPage = (global.Target == Target.Area) ? Help.Select_Date_Range_Area_Reports_ : Help.Select_Date_Range_Provider_Reports_;

            // The database is read while the screen is being built, so the boxes exist before the
            // screen is shown.
            GetYears();
        }

        /// <summary>
        /// Reads the years of the loaded data and builds a box for each. A NULL year is passed on
        /// as null, which the box shows as the missing-year group.
        /// </summary>
        private void GetYears()
        {
            SqlConnection conn = null;
            SqlDataReader reader = null;
            // This is the text reported if the connection fails to open before any query has been
            // assigned.
            string query = "not set";

            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // With a single year-quarter in the data, its box is checked and locked.
                query = "SELECT count(*) FROM lookup_year_quarter";
                SqlCommand countCmd = new SqlCommand(query, conn);
                countCmd.CommandTimeout = global.options.QueryShortTimeout;
                // The result is true only when exactly one row exists; an empty table gives false.
                bool onlyOneYearQuarter = Convert.ToInt32(countCmd.ExecuteScalar()) == 1;

                // The years are read first, since each box runs its own queries on this connection.
                query = "SELECT DISTINCT year FROM lookup_year_quarter ORDER BY year";
                SqlCommand yearCmd = new SqlCommand(query, conn);
                yearCmd.CommandTimeout = global.options.QueryShortTimeout;
                reader = yearCmd.ExecuteReader();
                ArrayList yearValues = new ArrayList();
                while (reader.Read())
                {
                    // A NULL year is added as null rather than skipped, so its rows still get a
                    // box.
                    yearValues.Add(reader.IsDBNull(0) ? null : reader[0]);
                }
                reader.Close();
                // Setting the reader to null keeps the finally block from closing it a second
                // time.
                reader = null;

                Point location = new Point(10, 10);
                foreach (object year in yearValues)
                {
                    // Each box receives the open connection, which stays open only until the
                    // finally block below runs.
                    SQYearSelectorBox box = new SQYearSelectorBox(year, onlyOneYearQuarter, global.Target, conn);
                    box.Location = location;
                    box.Parent = YearsPanel;
                    // Example: a box 120 pixels high placed at Y=10 puts the next box at 10 + 120
                    // + 10 = 140.
                    location.Y += box.Height + yearSpacing;
                    years.Add(box);
                }
                global.Logger.Log("There are " + years.Count + " years to select quarters from");
            }
            catch (SqlException ex)
            {
                // The query variable holds whichever of the two queries failed, so the error shows
                // its text.
                global.Logger.ShowSQLError(query, ex);
            }
            catch (Exception ex)
            {
                global.Logger.ShowError(ex);
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                // The connection is closed on success and on failure; null means it was never
                // created.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Saves the quarter (and denominator) choices of every year box.
        /// </summary>
        public override void CompleteScreen()
        {
            SqlConnection conn = null;
            try
            {
                // Saving uses a new connection because the one from GetYears has been closed.
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                int numSelected = 0;
                foreach (SQYearSelectorBox box in years)
                {
                    // Each box writes its own choices and returns the number of quarters it counts
                    // as selected; the counts are added up for the log line.
                    numSelected += box.SaveSelections(conn);
                }
                global.Logger.Log(numSelected + " quarters are selected for the " + global.Target + " report");
            }
            catch (SqlException ex)
            {
                // Only database errors are caught here, and they are shown without the query text.
                global.Logger.ShowError(ex);
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.TitleLabel = new System.Windows.Forms.Label();
            this.InstructionsLabel = new System.Windows.Forms.Label();
            this.YearsPanel = new System.Windows.Forms.Panel();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.YearsPanel);
            this.WorkArea.Controls.Add(this.InstructionsLabel);
            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.Size = new System.Drawing.Size(470, 484);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 532);
            this.Buttons.Size = new System.Drawing.Size(614, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(614, 46);
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 484);
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.Location = new System.Drawing.Point(120, 18);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Text = "Select Report Period";
            // 
            // InstructionsLabel
            // 
            this.InstructionsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.InstructionsLabel.Location = new System.Drawing.Point(15, 46);
            this.InstructionsLabel.Name = "InstructionsLabel";
            this.InstructionsLabel.Size = new System.Drawing.Size(440, 20);
            this.InstructionsLabel.Text = "Select the quarters of discharges to include in your report.";
            // 
            // YearsPanel
            // 
            this.YearsPanel.AutoScroll = true;
            this.YearsPanel.Location = new System.Drawing.Point(5, 73);
            this.YearsPanel.Name = "YearsPanel";
            this.YearsPanel.Size = new System.Drawing.Size(460, 400);
            // 
            // WSelectQuarters
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(614, 564);
            this.Name = "WSelectQuarters";
            this.Text = "Select Report Period";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
