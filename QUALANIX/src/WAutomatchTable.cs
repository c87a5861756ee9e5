/*
 * Maintains a screen of shortcut mappings from source column headings to QI target columns, stored
 * in the automatch_columns table. Construction loads the allowed target names from dataset_columns
 * into the drop-down, then adds one checkbox-and-label row for each stored mapping. The user adds
 * or retargets rows with the Add/Update button, or deletes checked rows, which are removed from
 * the database at once. Row state lives in four parallel lists kept at the same index.
 * CompleteScreen writes only rows flagged as changed, updating rows loaded from the database and
 * inserting the rest.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using QUALANIX.Properties;

namespace QUALANIX {
    public class WAutomatchTable : QIScreen {

        private IContainer components;
        private Label ScreenTitle;
        private Panel ColumnListPanel;
        /// <summary>
        /// Row i of the screen is made of SourceCols[i], a CheckBox whose text is the source
        /// heading, and TargetCols[i], a Label holding the target column. IsUpdated[i] means the
        /// row needs saving, and FromDatabase[i] means it is already stored, so saving uses UPDATE
        /// rather than INSERT. Every add and remove must touch all four lists at the same index.
        /// </summary>
        private ArrayList SourceCols = new ArrayList();
        private ArrayList TargetCols = new ArrayList();
        private ArrayList IsUpdated = new ArrayList();
        private ArrayList FromDatabase = new ArrayList();
        private Label HeadingSource;
        private Label HeadingQIVariable;
        private TextBox NewSourceCol;
        private Button AddNewButton;
        private ComboBox NewQIColumn;
        /// <summary>
        /// Vertical step in pixels between mapping rows.
        /// </summary>
        private int LineSpacing = 18;
        /// <summary>
        /// Layout cursor giving where the next added row's checkbox and label go; AddMapping
        /// advances both by LineSpacing.
        /// </summary>
        private Point nextInp;
        private Point nextTg;
        private Size inpSize;
        private Size tgSize;
        private Button DeleteCheckedButton;

        public WAutomatchTable() {
            InitializeComponent();
            // Rows start below the entry text box: with its Y of 3, the first row sits at 3 + 18 +
            // 5 = 26 and the next at 44. The cursor and sizes must be set before GetColumns, since
            // loading calls AddMapping, which reads them.
            nextInp = new Point(NewSourceCol.Location.X, NewSourceCol.Location.Y + LineSpacing + 5);
            nextTg = new Point(HeadingQIVariable.Location.X, nextInp.Y);
            inpSize = HeadingSource.Size;
            tgSize = HeadingQIVariable.Size;
            GetColumns();

            // This screen saves on Next and has no previous step.
            Buttons.NextBtn.Text = "Save";
            Buttons.BackBtn.Visible = false;
        }

        private void GetColumns() {
            SqlConnection conn = null;
            SqlCommand cmd;
            SqlDataReader reader = null;

            try {
                // Each database action opens its own connection, which the finally block closes
                // whether or not the reads succeed.
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // get the QI data columns for the datagrid
                cmd = new SqlCommand("SELECT target_column FROM dataset_columns ORDER by target_column", conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                reader = cmd.ExecuteReader();

                while (reader.Read()) {
                    // Only these names can be picked as targets for new rows.
                    NewQIColumn.Items.Add((string)reader["target_column"]);
                }
                reader.Close();

                // get the data from the database and update the datagrid
                cmd = new SqlCommand("SELECT column_heading, target_column FROM automatch_columns ORDER BY column_heading", conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                reader = cmd.ExecuteReader();

                while (reader.Read()) {
                    // Loaded rows are flagged as from the database and not updated, so saving
                    // leaves them alone unless they are later retargeted.
                    AddMapping((string)reader["column_heading"], (string)reader["target_column"], true);
                }
                reader.Close();
            } catch (SqlException err) {
                global.Logger.ShowError(err);
            } catch (Exception err) {
                global.Logger.ShowError(err);
            } finally {
                if (conn != null && conn.State == System.Data.ConnectionState.Open) {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns a Tuple whose first item lists every drop-down target name as a string and whose
        /// second is a list of (source, target) string tuples in row order. The result is typed
        /// object, so callers must cast it.
        /// </summary>
        public object GetAutomatchData() {

            ArrayList Qid = new ArrayList();
            for (int i = 0; i < NewQIColumn.Items.Count; i++) {
                Qid.Add(NewQIColumn.Items[i].ToString());
            }
            var Pair1 = new List<object>();
            for (int i = 0; i < SourceCols.Count; i++) {
                Pair1.Add(new Tuple<string, string>(((CheckBox)SourceCols[i]).Text, ((Label)TargetCols[i]).Text));
            }

            return new Tuple<ArrayList, List<object>>(Qid, Pair1);
        }     

        public void AddMapping(string source, string target, bool rowFromDatabase) {
            // A null on either side adds nothing.
            if (source == null || target == null)
                return;
            source = source.Trim();
            target = target.Trim();
            // Matching uses the exact, case-sensitive text of the trimmed source, so an existing
            // row is retargeted rather than duplicated. Its FromDatabase flag is kept, so the save
            // still picks UPDATE for stored rows and INSERT for unsaved ones.
            for (int i = 0; i < SourceCols.Count; i++) {
                if (((CheckBox)SourceCols[i]).Text == source) {
                    IsUpdated[i] = true;
                    ((Label)TargetCols[i]).Text = target;
                    return;
                }
            }

            CheckBox inp = new CheckBox();
            Label tg = new Label();
            SourceCols.Add(inp);
            TargetCols.Add(tg);
            // New rows from the user need inserting; rows read from the table start clean.
            IsUpdated.Add(!rowFromDatabase);
            FromDatabase.Add(rowFromDatabase);

            inp.Text = source;
            tg.Text = target;
            inp.Location = nextInp;
            tg.Location = nextTg;
            inp.Size = inpSize;
            tg.Size = tgSize;

            // Setting Parent adds the controls to the scrolling panel so they appear.
            inp.Parent = ColumnListPanel;
            tg.Parent = ColumnListPanel;

            nextInp.Y += LineSpacing;
            nextTg.Y += LineSpacing;
        }

        public override void CompleteScreen() {
            SqlConnection conn = null;
            SqlCommand cmdUpdt = null;
            SqlCommand cmdIns = null;
            SqlParameter tgUpdt;
            SqlParameter inpUpdt;
            SqlParameter tgIns;
            SqlParameter inpIns;

            try {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Both commands are built once and their parameters are reassigned for each row.
                // Target values are sent as VarChar(50) and headings as VarChar(100).
                cmdUpdt = new SqlCommand("UPDATE automatch_columns SET target_column = @tg WHERE column_heading = @inp", conn);
                tgUpdt = new SqlParameter("@tg", System.Data.SqlDbType.VarChar, 50);
                inpUpdt = new SqlParameter("@inp", System.Data.SqlDbType.VarChar, 100);
                cmdUpdt.Parameters.Add(tgUpdt);
                cmdUpdt.Parameters.Add(inpUpdt);

                cmdIns = new SqlCommand("INSERT INTO automatch_columns (column_heading, target_column) VALUES (@inp , @tg)", conn);
                tgIns = new SqlParameter("@tg", System.Data.SqlDbType.VarChar, 50);
                inpIns = new SqlParameter("@inp", System.Data.SqlDbType.VarChar, 100);
                cmdIns.Parameters.Add(tgIns);
                cmdIns.Parameters.Add(inpIns);

                for (int i = 0; i < SourceCols.Count; i++) {
                    // Rows not flagged as changed are skipped.
                    if ((bool)IsUpdated[i]) {
                        string srcCol = ((CheckBox)SourceCols[i]).Text;
                        string tgtCol = ((Label)TargetCols[i]).Text;
                        if ((bool)FromDatabase[i]) {
                            inpUpdt.Value = srcCol;
                            tgUpdt.Value = tgtCol;
                            // An affected-row count other than 1 is reported but the loop goes on.
                            // An exception instead ends the loop, leaving later rows unwritten.
                            if (cmdUpdt.ExecuteNonQuery() != 1) {
                                global.Logger.ShowError("Error updating (" + srcCol + ", " + tgtCol + ")");
                            }
                        } else {
                            inpIns.Value = srcCol;
                            tgIns.Value = tgtCol;
                            if (cmdIns.ExecuteNonQuery() != 1) {
                                global.Logger.ShowError("Error inserting (" + srcCol + ", " + tgtCol + ")");
                            }
                        }
                    }
                }
            } catch (SqlException err) {
                global.Logger.ShowError(err);
            } catch (Exception err) {
                global.Logger.ShowError(err);
            } finally {
                if (conn != null && conn.State == System.Data.ConnectionState.Open) {
                    conn.Close();
                }
            }
        }

        private void AddNewButton_Click(object sender, EventArgs e) {
            string inpCol = NewSourceCol.Text;
            // Needs a non-blank source name and a chosen target, otherwise the click does nothing;
            // AddMapping trims the name.
            if (inpCol == null || inpCol.Trim().Length == 0 || NewQIColumn.SelectedIndex == -1)
                return;
            string tgCol = (string)NewQIColumn.Items[NewQIColumn.SelectedIndex];
            AddMapping(inpCol, tgCol, false);
        }

        private void DeleteCheckedButton_Click(object sender, EventArgs e) {
            SqlConnection conn = null;
            SqlCommand cmd;
            SqlParameter inp;

            try {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Deletion happens in the database immediately, not on Save.
                cmd = new SqlCommand("DELETE automatch_columns WHERE column_heading = @src", conn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                inp = new SqlParameter("@src", System.Data.SqlDbType.VarChar, 100);
                cmd.Parameters.Add(inp);

                // Walks backwards so RemoveAt at i does not shift the indexes still to be visited.
                for (int i = SourceCols.Count - 1; i >= 0; i--) {
                    if (((CheckBox)SourceCols[i]).Checked) { // the whole purpose of the checkbox
                        CheckBox checkInp = (CheckBox)SourceCols[i];
                        Label tg = (Label)TargetCols[i];
                        inp.Value = checkInp.Text;
                        if (cmd.ExecuteNonQuery() != 1) {
                            global.Logger.ShowError("Could not remove column " + checkInp.Text);
                        }
                        // Disposing the controls takes them off the panel; all four lists then
                        // drop index i together so they stay aligned.
                        checkInp.Dispose();
                        tg.Dispose();
                        SourceCols.RemoveAt(i);
                        TargetCols.RemoveAt(i);
                        IsUpdated.RemoveAt(i);
                        FromDatabase.RemoveAt(i);
                    }
                }
            } catch (SqlException err) {
                global.Logger.ShowError(err);
            } catch (Exception err) {
                global.Logger.ShowError(err);
            } finally {
                if (conn != null && conn.State == System.Data.ConnectionState.Open) {
                    conn.Close();
                }
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Releases the designer components, then the base screen's resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The entry text box, drop-down and button sit inside ColumnListPanel, which auto-scrolls,
        /// so they scroll together with the added rows.
        /// </summary>
        private void InitializeComponent() {
            this.ScreenTitle = new System.Windows.Forms.Label();
            this.ColumnListPanel = new System.Windows.Forms.Panel();
            this.AddNewButton = new System.Windows.Forms.Button();
            this.NewQIColumn = new System.Windows.Forms.ComboBox();
            this.NewSourceCol = new System.Windows.Forms.TextBox();
            this.HeadingSource = new System.Windows.Forms.Label();
            this.HeadingQIVariable = new System.Windows.Forms.Label();
            this.DeleteCheckedButton = new System.Windows.Forms.Button();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.ColumnListPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.DeleteCheckedButton);
            this.WorkArea.Controls.Add(this.HeadingQIVariable);
            this.WorkArea.Controls.Add(this.HeadingSource);
            this.WorkArea.Controls.Add(this.ColumnListPanel);
            this.WorkArea.Controls.Add(this.ScreenTitle);
            this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkArea.Size = new System.Drawing.Size(662, 435);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 483);
            this.Buttons.Size = new System.Drawing.Size(662, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(868, 46);
            // 
            // ScreenTitle
            // 
            this.ScreenTitle.AutoSize = true;
            this.ScreenTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ScreenTitle.Location = new System.Drawing.Point(148, 11);
            this.ScreenTitle.Name = "ScreenTitle";
            this.ScreenTitle.Size = new System.Drawing.Size(196, 20);
            this.ScreenTitle.TabIndex = 0;
            this.ScreenTitle.Text = "Data Mapper Shortcuts";
            // 
            // ColumnListPanel
            // 
            this.ColumnListPanel.AutoScroll = true;
            this.ColumnListPanel.Controls.Add(this.AddNewButton);
            this.ColumnListPanel.Controls.Add(this.NewQIColumn);
            this.ColumnListPanel.Controls.Add(this.NewSourceCol);
            this.ColumnListPanel.Location = new System.Drawing.Point(-1, 76);
            this.ColumnListPanel.Name = "ColumnListPanel";
            this.ColumnListPanel.Size = new System.Drawing.Size(658, 311);
            this.ColumnListPanel.TabIndex = 1;
            // 
            // AddNewButton
            // 
            this.AddNewButton.Location = new System.Drawing.Point(529, 3);
            this.AddNewButton.Name = "AddNewButton";
            this.AddNewButton.Size = new System.Drawing.Size(104, 23);
            this.AddNewButton.TabIndex = 2;
            this.AddNewButton.Text = "Add/Update";
            this.AddNewButton.UseVisualStyleBackColor = true;
            this.AddNewButton.Click += new System.EventHandler(this.AddNewButton_Click);
            // 
            // NewQIColumn
            // 
            this.NewQIColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.NewQIColumn.FormattingEnabled = true;
            this.NewQIColumn.Location = new System.Drawing.Point(289, 3);
            this.NewQIColumn.Name = "NewQIColumn";
            this.NewQIColumn.Size = new System.Drawing.Size(218, 24);
            this.NewQIColumn.TabIndex = 1;
            // 
            // NewSourceCol
            // 
            this.NewSourceCol.Location = new System.Drawing.Point(12, 3);
            this.NewSourceCol.MaxLength = 50;
            this.NewSourceCol.Name = "NewSourceCol";
            this.NewSourceCol.Size = new System.Drawing.Size(243, 22);
            this.NewSourceCol.TabIndex = 0;
            // 
            // HeadingSource
            // 
            this.HeadingSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingSource.Location = new System.Drawing.Point(11, 57);
            this.HeadingSource.Name = "HeadingSource";
            this.HeadingSource.Size = new System.Drawing.Size(243, 16);
            this.HeadingSource.TabIndex = 2;
            this.HeadingSource.Text = "Source Variable Name";
            // 
            // HeadingQIVariable
            // 
            this.HeadingQIVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingQIVariable.Location = new System.Drawing.Point(285, 57);
            this.HeadingQIVariable.Name = "HeadingQIVariable";
            this.HeadingQIVariable.Size = new System.Drawing.Size(221, 16);
            this.HeadingQIVariable.TabIndex = 3;
            this.HeadingQIVariable.Text = "QI Variable Name";
            // 
            // DeleteCheckedButton
            // 
            this.DeleteCheckedButton.Location = new System.Drawing.Point(14, 393);
            this.DeleteCheckedButton.Name = "DeleteCheckedButton";
            this.DeleteCheckedButton.Size = new System.Drawing.Size(130, 23);
            this.DeleteCheckedButton.TabIndex = 4;
            this.DeleteCheckedButton.Text = "DeleteSelected";
            this.DeleteCheckedButton.UseVisualStyleBackColor = true;
            this.DeleteCheckedButton.Click += new System.EventHandler(this.DeleteCheckedButton_Click);
            // 
            // WAutomatchTable
            // 
            this.ClientSize = new System.Drawing.Size(662, 515);
            this.Name = "WAutomatchTable";
            this.Text = "Data Mapper Shortcuts";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ColumnListPanel.ResumeLayout(false);
            this.ColumnListPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
