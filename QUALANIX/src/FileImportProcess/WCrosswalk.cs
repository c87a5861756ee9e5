/*
 * Lets the user match each distinct input value of the coded columns to a value id of that
 * column's QI variable. The constructor first checks the stored mappings, then reads each column
 * present in stage_values with its QI values and input values, and builds one grid row per input
 * value. Read and grid failures are reported and leave the grid partly or wholly empty. Each grid
 * row carries its inputValue in Tag, which CompleteScreen uses to write the chosen id, or null,
 * back to stage_values and into the in-memory lists returned by GetCrossWalkVars.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using QUALANIX.Models;

namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Crosswalk: maps each distinct input value of the enumerated columns (stage_values, written
    /// by WPrepareCrosswalk) to a QI value (dataset_values). The variables are read in the
    /// constructor; the wizard screen shows them in a grid and CompleteScreen writes the chosen
    /// ids back to stage_values.dataset_value_id.
    /// </summary>
    public class WCrosswalk : GWizardScreen
    {
        /// <summary>
        /// Logged when stage_values holds a value id that dataset_values does not have for that
        /// column. The crosswalk still loads; Business.CrossWalk goes on after this message.
        /// </summary>
        public const string InvalidMappingMessage = "Found invalid column mapping already referenced in the database.";

        /// <summary>
        /// Filled once in the constructor. CompleteScreen updates the qiMapping of the input values
        /// it holds, so later callers see the saved choices.
        /// </summary>
        private List<CrossWalkVariables> crossWalkVars = new List<CrossWalkVariables>();
        private Label TitleLabel;
        private DataGridView ValueGrid;

        public WCrosswalk()
        {
            InitializeComponent();
            helpPage = Help.Crosswalk_Map_Input_Values_to_QI_Values;
            this.Text = "Crosswalk";
            // Read errors are shown inside ReadCrossWalkVars, and grid errors are only logged
            // below, so construction does not throw for either.
            ReadCrossWalkVars();
            try
            {
                FillGrid();
            }
            catch (Exception e)
            {
                global.Logger.Log("Could not show the crosswalk values: " + e.Message);
            }
        }

        /// <summary>
        /// One entry for each column that has values in stage_values, in dataset column order.
        /// </summary>
        public List<CrossWalkVariables> GetCrossWalkVars()
        {
            // Returns the field itself, so callers share the objects that CompleteScreen updates.
            return crossWalkVars;
        }

        private void ReadCrossWalkVars()
        {
            SqlConnection conn = null;
            string sqlQuery = null;
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Counts stored ids that match no dataset_values row for the same column; nulls
                // and the three listed ids are left out of the check. A count above zero only
                // shows the message, and reading goes on.
                sqlQuery = "SELECT count(*) FROM stage_values sv " +
                    " WHERE sv.dataset_value_id IS NOT NULL AND sv.dataset_value_id NOT IN (-1, 0, 1099) " +
                    " AND NOT EXISTS (SELECT * FROM dataset_values dv " +
                    "   WHERE dv.target_column = sv.target_column AND dv.id = sv.dataset_value_id)";
                SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    global.Logger.ShowError(InvalidMappingMessage);
                }

                // the enumerated columns with their input column and required flag
                sqlQuery = "SELECT ds.target_column, ds.is_required, " +
                    " (SELECT min(sc.column_heading) FROM stage_columns sc WHERE sc.target_column = ds.target_column), " +
                    " (SELECT min(sc.column_number) FROM stage_columns sc WHERE sc.target_column = ds.target_column) " +
                    " FROM dataset_columns ds " +
                    " WHERE ds.target_column IN (SELECT sv.target_column FROM stage_values sv) " +
                    " ORDER BY ds.sort_order";
                // Heading and number are each the minimum over stage_columns for the target
                // column, taken separately, so with several input columns on one target they can
                // come from different columns; with none, both are null. Only target columns found
                // in stage_values are returned, in sort_order.
                cmd = new SqlCommand(sqlQuery, conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    CrossWalkVariables v = new CrossWalkVariables();
                    v.qiName = rdr.GetString(0);
                    // Only "Y" after trimming and upper-casing marks the column as required; null
                    // reads as not required.
                    v.isRequired = !rdr.IsDBNull(1) && rdr.GetValue(1).ToString().Trim().ToUpper() == "Y";
                    v.inputName = rdr.IsDBNull(2) ? "" : rdr.GetValue(2).ToString();
                    // -1 stands for no input column.
                    v.inputColID = rdr.IsDBNull(3) ? -1 : Convert.ToInt32(rdr.GetValue(3));
                    v.qiValues = new List<qiValue>();
                    v.inputValues = new List<inputValue>();
                    crossWalkVars.Add(v);
                }
                // Each reader is closed before the next command runs, because by default a SQL
                // Server connection allows only one open reader.
                rdr.Close();

                // Both commands are built once and run again for each variable, changing only the
                // parameter value.
                SqlCommand qiCmd = new SqlCommand("SELECT id, description FROM dataset_values WHERE target_column = @target_column ORDER BY id", conn);
                qiCmd.CommandTimeout = global.options.QueryShortTimeout;
                SqlParameter qiParm = qiCmd.Parameters.Add("@target_column", SqlDbType.VarChar, 50);

                SqlCommand inCmd = new SqlCommand("SELECT value, num_occurrences, dataset_value_id FROM stage_values WHERE target_column = @target_column ORDER BY value", conn);
                inCmd.CommandTimeout = global.options.QueryShortTimeout;
                SqlParameter inParm = inCmd.Parameters.Add("@target_column", SqlDbType.VarChar, 50);

                foreach (CrossWalkVariables v in crossWalkVars)
                {
                    qiParm.Value = v.qiName;
                    // sqlQuery follows the command about to run, so a SqlException is logged with
                    // that query.
                    sqlQuery = qiCmd.CommandText;
                    rdr = qiCmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // QI values come in id order; input values come below in text order of
                        // value.
                        v.qiValues.Add(new qiValue
                        {
                            value = Convert.ToInt32(rdr.GetValue(0)),
                            valueDescript = rdr.IsDBNull(1) ? "" : rdr.GetValue(1).ToString()
                        });
                    }
                    rdr.Close();

                    inParm.Value = v.qiName;
                    sqlQuery = inCmd.CommandText;
                    rdr = inCmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // A null input value stays null: the grid shows it as "(null)" and
                        // CompleteScreen matches it with IS NULL. A null count becomes 0.
                        v.inputValues.Add(new inputValue
                        {
                            value = rdr.IsDBNull(0) ? null : rdr.GetValue(0).ToString(),
                            count = rdr.IsDBNull(1) ? 0 : Convert.ToInt32(rdr.GetValue(1)),
                            qiMapping = rdr.IsDBNull(2) ? (int?)null : Convert.ToInt32(rdr.GetValue(2))
                        });
                    }
                    rdr.Close();
                }
            }
            catch (SqlException e)
            {
                global.Logger.ShowSQLError(sqlQuery, e);
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Reading the crosswalk", e);
            }
            finally
            {
                // The connection is closed whether or not reading failed; after a failure
                // crossWalkVars holds only what was read up to that point.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// One row per input value; the last cell offers the QI values of that column, plus
        /// "Map to missing" (0) and "Exclude from dataset" (-1).
        /// </summary>
        private void FillGrid()
        {
            foreach (CrossWalkVariables v in crossWalkVars)
            {
                foreach (inputValue iv in v.inputValues)
                {
                    // Cells 0 to 2 hold the QI variable, the input value and its count. Cell 3
                    // gets its own combo cell because each variable has a different list of
                    // choices.
                    int row = ValueGrid.Rows.Add(v.qiName, iv.value ?? "(null)", iv.count);
                    DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
                    cell.DisplayMember = "Text";
                    cell.ValueMember = "Id";
                    List<CrosswalkChoice> choices = new List<CrosswalkChoice>();
                    // -1 and 0 always come first. Any dataset_values rows with these ids are
                    // skipped below so they do not appear twice.
                    choices.Add(new CrosswalkChoice(-1, "Exclude from dataset"));
                    choices.Add(new CrosswalkChoice(0, "Map to missing"));
                    foreach (qiValue qv in v.qiValues)
                    {
                        if (qv.value != 0 && qv.value != -1)
                        {
                            choices.Add(new CrosswalkChoice(qv.value, qv.value + " - " + qv.valueDescript));
                        }
                    }
                    cell.DataSource = choices;
                    ValueGrid.Rows[row].Cells[3] = cell;
                    // A stored id is preselected only if it is among the choices. Otherwise the
                    // cell stays empty and CompleteScreen writes null for that value, so an id
                    // flagged by the check in ReadCrossWalkVars is cleared on save.
                    if (iv.qiMapping.HasValue && choices.Exists(c => c.Id == iv.qiMapping.Value))
                    {
                        cell.Value = iv.qiMapping.Value;
                    }
                    // Tag links the row to its inputValue so CompleteScreen can find and update
                    // it.
                    ValueGrid.Rows[row].Tag = iv;
                }
            }
        }

        /// <summary>
        /// Writes each chosen value id to stage_values; rows left blank are set to null.
        /// </summary>
        public override void CompleteScreen()
        {
            SqlConnection conn = null;
            SqlCommand cmd = null;
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();
                // AND binds before OR, so a row matches on an equal value or when both the stored
                // value and @val are null. Plain equality would never match null values.
                cmd = new SqlCommand("UPDATE stage_values SET dataset_value_id = @tg WHERE target_column = @col AND (value = @val OR value IS NULL AND @val IS NULL)", conn);
                SqlParameter colParam = cmd.Parameters.Add("@col", SqlDbType.VarChar, 50);
                SqlParameter tgParam = cmd.Parameters.Add("@tg", SqlDbType.SmallInt);
                SqlParameter valParam = cmd.Parameters.Add("@val", SqlDbType.VarChar, 100);

                foreach (DataGridViewRow row in ValueGrid.Rows)
                {
                    inputValue iv = row.Tag as inputValue;
                    if (iv == null)
                        continue;
                    object chosen = row.Cells[3].Value;
                    // An empty cell gives null. Otherwise the cell value is the CrosswalkChoice Id
                    // via ValueMember, so "Map to missing" gives 0.
                    iv.qiMapping = (chosen == null) ? (int?)null : Convert.ToInt32(chosen);
                    // The target column comes from the row's first cell, which holds the QI
                    // variable name.
                    colParam.Value = row.Cells[0].Value;
                    tgParam.Value = iv.qiMapping.HasValue ? (object)iv.qiMapping.Value : DBNull.Value;
                    valParam.Value = (object)iv.value ?? DBNull.Value;
                    // One UPDATE per grid row, each run on its own. A failure stops the loop, so
                    // earlier rows stay saved and later ones are left unchanged.
                    cmd.ExecuteNonQuery();
                }
                global.Logger.Log("Crosswalk saved");
            }
            catch (SqlException e)
            {
                global.Logger.ShowError("SQL exception error in SQL Command: " + cmd.CommandText, e);
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Saving the crosswalk", e);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            // Runs after the save even when it failed, because the errors above are shown and not
            // rethrown.
            base.CompleteScreen();
        }

        /// <summary>
        /// Releases the form once the web interface has read the variables.
        /// </summary>
        public void closeClass()
        {
            base.Dispose(true);
        }

        /// <summary>
        /// One entry of a value drop-down.
        /// </summary>
        private class CrosswalkChoice
        {
            public CrosswalkChoice(int id, string text)
            {
                Id = id;
                Text = text;
            }
            /// <summary>
            /// Id and Text are bound by name through ValueMember and DisplayMember in FillGrid, so
            /// renaming them breaks the drop-down.
            /// </summary>
            public int Id { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Places the title and the four-column grid inside the base screen's WorkArea. Only the QI
        /// Value combo column can be edited, and users can neither add nor delete rows, so the grid
        /// keeps exactly the rows FillGrid made.
        /// </summary>
        private void InitializeComponent()
        {
            this.TitleLabel = new Label();
            this.ValueGrid = new DataGridView();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();

            this.TitleLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.TitleLabel.Location = new Point(24, 16);
            this.TitleLabel.Size = new Size(400, 24);
            this.TitleLabel.Text = "Map Input Values to QI Values";

            this.ValueGrid.Location = new Point(24, 48);
            this.ValueGrid.Size = new Size(600, 400);
            this.ValueGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ValueGrid.AllowUserToAddRows = false;
            this.ValueGrid.AllowUserToDeleteRows = false;
            this.ValueGrid.RowHeadersVisible = false;
            this.ValueGrid.Columns.Add("QIVariable", "QI Variable");
            this.ValueGrid.Columns.Add("InputValue", "Input Value");
            this.ValueGrid.Columns.Add("Count", "Count");
            this.ValueGrid.Columns.Add(new DataGridViewComboBoxColumn { Name = "QIValue", HeaderText = "QI Value", Width = 250 });
            this.ValueGrid.Columns[0].ReadOnly = true;
            this.ValueGrid.Columns[1].ReadOnly = true;
            this.ValueGrid.Columns[2].ReadOnly = true;

            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.Controls.Add(this.ValueGrid);
            this.WorkArea.Size = new Size(660, 480);
            this.ClientSize = new Size(820, 560);
            this.Name = "WCrosswalk";
            this.WorkArea.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
