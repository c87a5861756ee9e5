/*
 * Reads the current target's visible indicators in module and number order, builds one tab per
 * module holding their check lists, and shows how many are selected. The Indicator objects in
 * Indicators carry the selection state, and SaveIndicators writes it back with one parameterised
 * UPDATE per indicator. That happens when the screen completes and when
 * SaveSelectedModuleIndicators unselects indicators outside the chosen modules. The constructor
 * fixes the order: read, build the tabs, then count.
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
    /// Wizard screen that lists the visible indicators of the current target (global.Target), one
    /// tab per module, each indicator a check box. The choices are written to
    /// indicators.is_selected, which the report generators read.
    /// </summary>
    public class WSelectIndicators : GWizardScreen
    {
        /// <summary>The target's indicators (Indicator), in module and number order</summary>
        public ArrayList Indicators = new ArrayList();
        /// <summary>The modules the indicators belong to, in order; one tab each</summary>
        public List<string> Categories = new List<string>();

        /// <summary>
        /// Target text used in every query filter, set once in the constructor.
        /// </summary>
        private string target;

        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.Label CountLabel;
        private System.Windows.Forms.TabControl ModuleTabs;

        public WSelectIndicators()
        {
            InitializeComponent();

            // Any target other than Target.Area is treated as Provider.
            target = (global.Target == Target.Area) ? "Area" : "Provider";
            helpPage = (global.Target == Target.Area) ? Help.Select_Indicators_Area_Report_Wizard : Help.Select_Indicators_Provider_Report_Wizard;

            // Tabs and count need Indicators and Categories filled first; if reading fails, both
            // stay empty and the screen shows no tabs and "0 of 0 indicators selected".
            GetIndicators();
            ShowIndicators();
            UpdateIndicatorCountDisplay();
        }

        /// <summary>
        /// Reads the target's visible indicators.
        /// </summary>
        private void GetIndicators()
        {
            SqlConnection conn = null;
            SqlDataReader reader = null;
            // Holds the query text for the error report; it stays "not set" if the failure comes
            // before the query is built.
            string query = "not set";

            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Columns are read by position, so the Indicator arguments below depend on this
                // order; id is cast to int to match GetInt32.
                query = "SELECT module, indicator_number, cast(id as int), target, colname, "
                    + " summary_table, summarize_num, summarize_den, risk_adjust_discharge, "
                    + " risk_adjust_pop, is_composite, is_selected, name "
                    + " FROM indicators "
                    + " WHERE is_visible = 'Y' AND target = @target "
                    + " ORDER BY module, indicator_number";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                cmd.Parameters.AddWithValue("@target", target);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // indicator_number is read with GetInt16, so it must come back as a smallint;
                    // nullable text columns arrive through TextOf as null.
                    Indicator ind = new Indicator(TextOf(reader, 0), reader.GetInt16(1), reader.GetInt32(2),
                        TextOf(reader, 3), TextOf(reader, 4), TextOf(reader, 5), TextOf(reader, 6), TextOf(reader, 7),
                        TextOf(reader, 8), TextOf(reader, 9), TextOf(reader, 10), TextOf(reader, 11));
                    ind.name = TextOf(reader, 12);
                    Indicators.Add(ind);
                    // Each module is added when first seen, so with the ORDER BY the tabs follow
                    // module order.
                    if (!Categories.Contains(ind.module))
                    {
                        Categories.Add(ind.module);
                    }
                }
                // Closed before logging; the finally block closes the reader and connection only
                // if they are still open, as after an exception.
                reader.Close();
                global.Logger.Log(Indicators.Count + " " + target + " indicators in " + Categories.Count + " modules");
            }
            catch (SqlException ex)
            {
                // SQL errors are reported with the query text. In either case, indicators read
                // before the failure stay in the lists.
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

        private static string TextOf(SqlDataReader reader, int i)
        {
            // DBNull becomes null; any other value goes through ToString, so numbers and
            // characters arrive as text.
            return reader.IsDBNull(i) ? null : reader.GetValue(i).ToString();
        }

        /// <summary>
        /// One tab per module, holding a check list of its indicators.
        /// </summary>
        private void ShowIndicators()
        {
            foreach (string module in Categories)
            {
                // Each module gets an outer tab on ModuleTabs and an inner check list, filled by
                // scanning the whole indicator list once per module.
                OuterTab outer = new OuterTab(module, ModuleTabs);
                InnerTab inner = new InnerTab(module + " Indicators", outer, this);
                foreach (Indicator ind in Indicators)
                {
                    if (ind.module == module)
                    {
                        inner.Add(ind);
                    }
                }
                inner.InnerTab_Paint(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows how many of the listed indicators are selected.
        /// </summary>
        public void UpdateIndicatorCountDisplay()
        {
            // Counts every listed indicator, not only those on the visible tab; for example, "7 of
            // 20 indicators selected".
            int selected = 0;
            foreach (Indicator ind in Indicators)
            {
                if (ind.isSelected)
                {
                    selected++;
                }
            }
            CountLabel.Text = selected + " of " + Indicators.Count + " indicators selected";
        }

        /// <summary>
        /// Writes each listed indicator's selection to indicators.is_selected.
        /// </summary>
        public void SaveIndicators()
        {
            SqlConnection conn = null;
            string query = "not set";
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Matches on module, number and target, so only this target's row for each
                // indicator changes.
                query = "UPDATE indicators SET is_selected = @sel " +
                    " WHERE module = @module AND indicator_number = @ind AND target = @target";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                // The parameters are declared once, and only their values change per indicator, so
                // one command serves the whole loop.
                SqlParameter selParam = cmd.Parameters.Add("@sel", SqlDbType.Char, 1);
                SqlParameter moduleParam = cmd.Parameters.Add("@module", SqlDbType.VarChar, 3);
                SqlParameter indParam = cmd.Parameters.Add("@ind", SqlDbType.SmallInt);
                cmd.Parameters.AddWithValue("@target", target);

                int selected = 0;
                // Each listed indicator is written whether selected or not, so a full pass leaves
                // the table matching the in-memory selection.
                foreach (Indicator ind in Indicators)
                {
                    selParam.Value = ind.isSelected ? "Y" : "N";
                    moduleParam.Value = ind.module;
                    indParam.Value = ind.indicatorNumber;
                    cmd.ExecuteNonQuery();
                    if (ind.isSelected)
                    {
                        selected++;
                    }
                }
                global.Logger.Log(selected + " " + target + " indicators are selected");
            }
            catch (SqlException ex)
            {
                global.Logger.ShowQuery("Saving selected indicators", query);
                global.Logger.ShowError(ex);
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            // Refreshes the count from the in-memory selection even after a failure.
            UpdateIndicatorCountDisplay();
        }

        /// <summary>
        /// Keeps the selection to the given modules: the target's indicators of any other module
        /// are unselected. Choosing PDI keeps NQI too, as for the composites (WCompositeMeasures).
        /// </summary>
        public void SaveSelectedModuleIndicators(List<string> modules)
        {
            // Only unselects: indicators in the chosen modules keep their state, and none is newly
            // selected.
            bool changed = false;
            foreach (Indicator ind in Indicators)
            {
                // With modules holding only "PDI", selected PDI and NQI indicators stay selected,
                // while a selected indicator of any other module is cleared.
                bool moduleSelected = modules.Contains(ind.module) || (ind.module == "NQI" && modules.Contains("PDI"));
                if (ind.isSelected && !moduleSelected)
                {
                    ind.isSelected = false;
                    changed = true;
                }
            }
            global.Logger.Log("Selected " + target + " modules: " + string.Join(", ", modules));
            // The database is written only when something was cleared, but the module list is
            // logged either way.
            if (changed)
            {
                SaveIndicators();
            }
        }

        /// <summary>
        /// Leaving the screen writes the selection to the indicators table.
        /// </summary>
        public override void CompleteScreen()
        {
            SaveIndicators();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.TitleLabel = new System.Windows.Forms.Label();
            this.CountLabel = new System.Windows.Forms.Label();
            this.ModuleTabs = new System.Windows.Forms.TabControl();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.ModuleTabs);
            this.WorkArea.Controls.Add(this.CountLabel);
            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.Size = new System.Drawing.Size(620, 484);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 532);
            this.Buttons.Size = new System.Drawing.Size(764, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(764, 46);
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
            this.TitleLabel.Text = "Select Indicators";
            // 
            // CountLabel
            // 
            this.CountLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.CountLabel.Location = new System.Drawing.Point(15, 46);
            this.CountLabel.Name = "CountLabel";
            this.CountLabel.Size = new System.Drawing.Size(590, 20);
            // 
            // ModuleTabs
            // 
            this.ModuleTabs.Location = new System.Drawing.Point(5, 70);
            this.ModuleTabs.Name = "ModuleTabs";
            this.ModuleTabs.Size = new System.Drawing.Size(610, 405);
            // 
            // WSelectIndicators
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(764, 564);
            this.Name = "WSelectIndicators";
            this.Text = "Select Indicators";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
