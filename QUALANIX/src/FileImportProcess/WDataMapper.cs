/*
 * Shows each input column of the saved mapping in a grid with a drop-down of QI variables, and
 * writes the choices back when the wizard screen completes. The constructor builds the grid first
 * and then fills it from Mapping.GetMapping. CompleteScreen reads the third column of every row
 * and passes the list to Mapping.SetMapping before the base class finishes the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Data Mapping: each input column (stage_columns) is mapped to a QI variable
    /// (dataset_columns) or left unused. The mapping is read and saved through Mapping.GetMapping
    /// and Mapping.SetMapping.
    /// </summary>
    public class WDataMapper : GWizardScreen
    {
        private const string NotUsed = "Not Used";
        private Label TitleLabel;
        private DataGridView ColumnGrid;

        public WDataMapper()
        {
            // The grid and its three columns must exist before FillGrid indexes Columns[2].
            InitializeComponent();
            helpPage = Help.Data_Mapping;
            this.Text = "Data Mapping";
            FillGrid();
        }

        private void FillGrid()
        {
            Dictionary<string, object> mapping = new Mapping().GetMapping();
            DataGridViewComboBoxColumn targets = (DataGridViewComboBoxColumn)ColumnGrid.Columns[2];
            // "Not Used" is the first choice and stands for a null target.
            targets.Items.Add(NotUsed);
            foreach (Dictionary<string, object> qiVar in (List<Dictionary<string, object>>)mapping["QIVars"])
            {
                targets.Items.Add((string)qiVar["target_column"]);
            }
            foreach (Dictionary<string, object> inputVar in (List<Dictionary<string, object>>)mapping["InputVars"])
            {
                string target = (string)inputVar["target_column"];
                // A null target, or one naming a variable that is not in the drop-down, is shown
                // as Not Used, so every combo cell holds one of its own items.
                if (target == null || !targets.Items.Contains(target))
                    target = NotUsed;
                ColumnGrid.Rows.Add(inputVar["column_number"], inputVar["column_heading"], target);
            }
        }

        /// <summary>
        /// Saves the chosen QI variable of every input column.
        /// </summary>
        public override void CompleteScreen()
        {
            List<JToken> inputVars = new List<JToken>();
            foreach (DataGridViewRow row in ColumnGrid.Rows)
            {
                string target = row.Cells[2].Value as string;
                JObject inputVar = new JObject();
                inputVar["column_number"] = Convert.ToInt32(row.Cells[0].Value);
                // Not Used, or an empty cell, goes back to Mapping as a null target column.
                inputVar["target_column"] = (target == null || target == NotUsed) ? null : target;
                inputVars.Add(inputVar);
            }
            new Mapping().SetMapping(inputVars);
            base.CompleteScreen();
        }

        private void InitializeComponent()
        {
            this.TitleLabel = new Label();
            this.ColumnGrid = new DataGridView();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();

            this.TitleLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.TitleLabel.Location = new Point(24, 16);
            this.TitleLabel.Size = new Size(400, 24);
            this.TitleLabel.Text = "Map Input Columns to QI Variables";

            this.ColumnGrid.Location = new Point(24, 48);
            this.ColumnGrid.Size = new Size(600, 400);
            this.ColumnGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ColumnGrid.AllowUserToAddRows = false;
            this.ColumnGrid.AllowUserToDeleteRows = false;
            this.ColumnGrid.RowHeadersVisible = false;
            this.ColumnGrid.Columns.Add("ColumnNumber", "Column");
            this.ColumnGrid.Columns.Add("ColumnHeading", "Input Column");
            this.ColumnGrid.Columns.Add(new DataGridViewComboBoxColumn { Name = "QIVariable", HeaderText = "QI Variable", Width = 250 });
            this.ColumnGrid.Columns[0].ReadOnly = true;
            this.ColumnGrid.Columns[1].ReadOnly = true;

            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.Controls.Add(this.ColumnGrid);
            this.WorkArea.Size = new Size(660, 480);
            this.ClientSize = new Size(820, 560);
            this.Name = "WDataMapper";
            this.WorkArea.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
