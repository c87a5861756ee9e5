/*
 * Builds a stratifier palette and one stratifier set from the database, then writes the user's
 * arrangement back. The constructor creates the set first, then GetStratifiers reads the
 * stratifiers table, counts the values of each stratifier's column to decide whether its palette
 * label is enabled, and fills the set from the saved stratifier_groups rows. The name-to-id map
 * built while reading is used again when saving, and names not found in it are reported and not
 * saved. The sets call ArrangeSets to restack themselves, and CompleteScreen replaces all saved
 * rows for the current target in one pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// Wizard screen for the stratifiers of an area or provider report. The left side is the
    /// palette of the stratifiers, each enabled only when the target's key table has values for
    /// its column (so a column the target lacks is not offered); the right side holds the
    /// stratifier sets, filled from stratifier_groups. CompleteScreen writes the sets back to
    /// stratifier_groups, which the report generators read.
    /// </summary>
    public class WSelectStratifiers : GWizardScreen
    {
        /// <summary>The palette's stratifier names, in palette order</summary>
        public List<string> stratKeys = new List<string>();
        /// <summary>Stratifier name to its palette label (SSStratifier)</summary>
        public Hashtable AllStrats = new Hashtable();
        /// <summary>The stratifier sets (SSStratifierSet); the reports use one</summary>
        public ArrayList Sets = new ArrayList();

        /// <summary>Stratifier name to stratifiers.id</summary>
        private Hashtable stratIds = new Hashtable();
        /// <summary>
        /// Either "Area" or "Provider"; it is stored as group_target and selects the key table that
        /// is counted.
        /// </summary>
        private string target;

        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.Label InstructionsLabel;
        private System.Windows.Forms.Panel PalettePanel;
        private System.Windows.Forms.Panel SetsPanel;
        /// <summary>
        /// Vertical gap in pixels between palette labels.
        /// </summary>
        private int stratSpacing = 5;
        /// <summary>
        /// Vertical gap in pixels between stacked sets.
        /// </summary>
        private int setSpacing = 10;

        public WSelectStratifiers()
        {
            InitializeComponent();

            target = (global.Target == Target.Area) ? "Area" : "Provider";
            helpPage = (global.Target == Target.Area) ? Help.Select_Stratifiers_For_Use_With_Area_Indicators : Help.Select_Stratifiers_For_Use_With_Provider_Indicators;

            // The set exists even when the database cannot be read.
            SSStratifierSet set = new SSStratifierSet("Stratifier Set #1", this, target);
            set.Parent = SetsPanel;
            Sets.Add(set);

            // The set already exists at this point, so GetStratifiers can fill Sets[0].
            GetStratifiers();
        }

        /// <summary>
        /// Builds the palette and the stratifier set from the database.
        /// </summary>
        private void GetStratifiers()
        {
            SqlConnection conn = null;
            SqlDataReader reader = null;
            // This text is reported if the connection fails before any query has been assigned.
            string query = "not set";

            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                query = "SELECT id, name, column_name FROM stratifiers ORDER BY id";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                reader = cmd.ExecuteReader();
                ArrayList columns = new ArrayList();
                while (reader.Read())
                {
                    string name = reader.IsDBNull(1) ? null : reader.GetString(1);
                    // Rows with a NULL name are skipped, and so are repeats of a name already
                    // read. Because rows come in id order, a repeated name keeps its lowest id.
                    if (name == null || stratIds.ContainsKey(name))
                    {
                        continue;
                    }
                    // The id is stored under the name because CompleteScreen maps set labels back
                    // to ids by their text.
                    stratIds.Add(name, Convert.ToInt32(reader[0]));
                    stratKeys.Add(name);
                    // The columns list is kept parallel to stratKeys, so index i refers to the
                    // same stratifier in both.
                    columns.Add(reader.IsDBNull(2) ? null : reader.GetString(2));
                }
                reader.Close();
                reader = null;

                Point location = new Point(10, 10);
                for (int i = 0; i < stratKeys.Count; i++)
                {
                    // There is one count query per stratifier. These run after the reader is
                    // closed because they share the same connection.
                    int numVals = CountValues(conn, (string)columns[i]);
                    // A count of 0 makes the label disabled; the count itself is also passed to
                    // the label.
                    SSStratifier strat = new SSStratifier(stratKeys[i], (int)stratIds[stratKeys[i]], numVals != 0, numVals);
                    strat.Location = location;
                    strat.Parent = PalettePanel;
                    location.Y += strat.Height + stratSpacing;
                    AllStrats.Add(stratKeys[i], strat);
                }

                // This is the set created in the constructor.
                SSStratifierSet set = (SSStratifierSet)Sets[0];
                // Rows are ordered by group and then by position, so all saved groups are added to
                // the single set in that order.
                query = "SELECT s.name FROM stratifier_groups sg JOIN stratifiers s ON s.id = sg.strat_id " +
                    " WHERE sg.group_target = @target ORDER BY sg.group_number, sg.sort_order";
                cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                cmd.Parameters.AddWithValue("@target", target);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        // Stratifiers are added by name; NULL names are ignored.
                        set.AddStratifier(reader.GetString(0));
                    }
                }
                reader.Close();
                reader = null;
                // Filling the set can change its height, so the sets are restacked afterwards.
                ArrangeSets();
            }
            catch (SqlException ex)
            {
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
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Counts the distinct values of a stratifier's column in the target's key table
        /// (sum_area_keys or sum_provider_keys), the table the report generators stratify. Returns
        /// 0 (not offered for this target) when the column is not in that table.
        /// </summary>
        private int CountValues(SqlConnection conn, string column)
        {
            // A stratifier with no column name returns -1 without running a query.
            if (column == null)
            {
                return -1;
            }
            // The column name is placed directly into the query text. The table counted depends on
            // whether the target is area or provider.
            string query = "SELECT count(DISTINCT " + column + ") FROM " + (target == "Area" ? "sum_area_keys" : "sum_provider_keys");
            try
            {
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (SqlException)
            {
                // A query error, such as a column the key table lacks, is only traced and counts
                // as 0.
                global.Logger.iAmAt("No values counted for stratifier column " + column);
                return 0;
            }
        }

        /// <summary>
        /// Stacks the stratifier sets in their panel, one under the other. A set calls this
        /// whenever its height changes.
        /// </summary>
        public void ArrangeSets()
        {
            // Sets are laid out from the top each time, so the order of the Sets list decides
            // their positions.
            Point location = new Point(10, 10);
            foreach (SSStratifierSet set in Sets)
            {
                set.Location = location;
                location.Y += set.Height + setSpacing;
            }
        }

        /// <summary>
        /// Replaces the target's rows in stratifier_groups with the sets: group_number is the set's
        /// position (from 1) and sort_order the stratifier's position in its set (from 0).
        /// </summary>
        public override void CompleteScreen()
        {
            SqlConnection conn = null;
            string query = "not set";
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // All saved rows for this target are deleted first, so the inserts that follow
                // make up its whole saved state. Rows for the other target are left alone.
                query = "DELETE FROM stratifier_groups WHERE group_target = @target";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                cmd.Parameters.AddWithValue("@target", target);
                cmd.ExecuteNonQuery();

                query = "INSERT INTO stratifier_groups (group_number, group_target, sort_order, strat_id) " +
                    " VALUES (@group, @target, @sort, @strat)";
                cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                // The parameters are created once, and their values are changed for each inserted
                // row.
                SqlParameter groupParam = cmd.Parameters.Add("@group", SqlDbType.Int);
                cmd.Parameters.AddWithValue("@target", target);
                SqlParameter sortParam = cmd.Parameters.Add("@sort", SqlDbType.Int);
                SqlParameter stratParam = cmd.Parameters.Add("@strat", SqlDbType.Int);

                string selected = "";
                for (int s = 0; s < Sets.Count; s++)
                {
                    SSStratifierSet set = (SSStratifierSet)Sets[s];
                    for (int i = 0; i < set.StratLabels.Count; i++)
                    {
                        string name = ((SSStratifier)set.StratLabels[i]).Text;
                        // A label whose text is not a known name is reported and skipped, and the
                        // next label is processed.
                        if (!stratIds.ContainsKey(name))
                        {
                            global.Logger.ShowError("Unknown " + target + " stratifier \"" + name + "\" was not saved");
                            continue;
                        }
                        // Example: the third stratifier in the second set is saved with group 2
                        // and sort order 2.
                        groupParam.Value = s + 1;
                        sortParam.Value = i;
                        stratParam.Value = stratIds[name];
                        cmd.ExecuteNonQuery();
                        // Saved names are joined with ", " for the log line; if none are saved,
                        // the log says "none".
                        selected += (selected.Length > 0 ? ", " : "") + name;
                    }
                }
                global.Logger.Log(target + " stratifiers: " + (selected.Length > 0 ? selected : "none"));
            }
            catch (SqlException ex)
            {
                // The query shown is whichever one failed, the delete or the insert.
                global.Logger.ShowQuery("Saving stratifiers", query);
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
            this.PalettePanel = new System.Windows.Forms.Panel();
            this.SetsPanel = new System.Windows.Forms.Panel();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.SetsPanel);
            this.WorkArea.Controls.Add(this.PalettePanel);
            this.WorkArea.Controls.Add(this.InstructionsLabel);
            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.Size = new System.Drawing.Size(640, 484);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 532);
            this.Buttons.Size = new System.Drawing.Size(784, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(784, 46);
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 484);
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.Location = new System.Drawing.Point(200, 18);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Text = "Select Stratifiers";
            // 
            // InstructionsLabel
            // 
            this.InstructionsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.InstructionsLabel.Location = new System.Drawing.Point(15, 46);
            this.InstructionsLabel.Name = "InstructionsLabel";
            this.InstructionsLabel.Size = new System.Drawing.Size(610, 20);
            this.InstructionsLabel.Text = "Drag stratifiers from the list on the left into the stratifier set, in the order of stratification.";
            // 
            // PalettePanel
            // 
            this.PalettePanel.AutoScroll = true;
            this.PalettePanel.Location = new System.Drawing.Point(5, 73);
            this.PalettePanel.Name = "PalettePanel";
            this.PalettePanel.Size = new System.Drawing.Size(210, 400);
            // 
            // SetsPanel
            // 
            this.SetsPanel.AutoScroll = true;
            this.SetsPanel.Location = new System.Drawing.Point(220, 73);
            this.SetsPanel.Name = "SetsPanel";
            this.SetsPanel.Size = new System.Drawing.Size(415, 400);
            // 
            // WSelectStratifiers
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(784, 564);
            this.Name = "WSelectStratifiers";
            this.Text = "Select Stratifiers";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
