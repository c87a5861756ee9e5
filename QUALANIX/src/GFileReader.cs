namespace QUALANIX
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Threading;
    using System.Windows.Forms;

    public partial class GFileReader : GWizardScreen
    {
        protected Label FileSizeDisplayLabel;
        protected Label RecordsReadLabel;
        protected Label FileSizeDisplay;
        protected Label ProgressLabel;
        protected Label RecordsRead;
        private PictureBox PrettySidePicture;
        protected Label TitleLabel;
        private GroupBox ProgressBox;
        protected GroupBox WarningsBox;
        protected Label WorkingSpinner;
        protected Label Status1;
        protected Label Status2;
        protected Label FilenameLabel;
        protected Label FilenameDisplay;

        protected Label WhatIsThisScreenFor;
        protected Column[] columns;

        protected void Spin()
        {
            spinnerIndex = ++spinnerIndex % spinnerChars.Length;
            WorkingSpinner.Text = spinnerChars[spinnerIndex];
        }

        private void SpinStop()
        {
            WorkingSpinner.Text = "";
        }
        protected System.ComponentModel.IContainer components = null;

        private bool started = false;
        private long fileSize = 0;
        protected long TotalRowsLoaded = 0;

        private string[] spinnerChars = new string[] { "-", @"\", "|", "/" };
        private int spinnerIndex = 0;

        protected int MaxLinesToRead = 0;
        private bool CancelPressed = false;

        protected int rowsRead = 0;

        private int defx = global.MAXCOLS;

        protected bool SkipFirstRow = true;
        protected int[] rowsWithColCount = new int[global.MAXCOLS + 1];
        protected int[] firstRowWithColCount = new int[global.MAXCOLS + 1];

        public GFileReader()
        {
            InitializeComponent();

            this.Paint += new PaintEventHandler(painter);
            string name = FileOptions.filename;
            // Long paths keep their last 27 characters behind "...", giving 30 characters in total
            // to fit the label.
            if (name != null && name.Length > 30)
            {
                name = "..." + name.Substring(name.Length - 27);
            }
            FilenameDisplay.Text = name;

        }

        /// <summary>
        /// Reading starts on the first paint only, so the screen is visible before work begins; the
        /// started flag stops later repaints from starting more threads.
        /// </summary>
        private void painter(Object obj, PaintEventArgs pa)
        {
            if (started) return;
            started = true;
            KickOffRunThread();
        }

        private void KickOffRunThread()
        {
            Thread runner = new Thread(new ThreadStart(Run));
            runner.Start();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GFileReader));
            this.FileSizeDisplayLabel = new System.Windows.Forms.Label();
            this.RecordsReadLabel = new System.Windows.Forms.Label();
            this.FileSizeDisplay = new System.Windows.Forms.Label();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.RecordsRead = new System.Windows.Forms.Label();
            this.Status1 = new System.Windows.Forms.Label();
            this.PrettySidePicture = new System.Windows.Forms.PictureBox();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.WhatIsThisScreenFor = new System.Windows.Forms.Label();
            this.ProgressBox = new System.Windows.Forms.GroupBox();
            this.FilenameDisplay = new System.Windows.Forms.Label();
            this.FilenameLabel = new System.Windows.Forms.Label();
            this.Status2 = new System.Windows.Forms.Label();
            this.WarningsBox = new System.Windows.Forms.GroupBox();
            this.WorkingSpinner = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            this.ProgressBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left;
            this.WorkArea.Controls.Add(this.WorkingSpinner);
            this.WorkArea.Controls.Add(this.WarningsBox);
            this.WorkArea.Controls.Add(this.ProgressBox);
            this.WorkArea.Controls.Add(this.WhatIsThisScreenFor);
            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.DockPadding.All = 46;
            this.WorkArea.Name = "WorkArea";
            this.WorkArea.Size = new System.Drawing.Size(408, 472);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 520);
            this.Buttons.Name = "Buttons";
            this.Buttons.Size = new System.Drawing.Size(762, 32);
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Name = "ProgressPanel";
            this.ProgressPanel.Size = new System.Drawing.Size(144, 472);
            // 
            // Banner
            // 
            this.Banner.Name = "Banner";
            this.Banner.Size = new System.Drawing.Size(976, 46);
            // 
            // FileSizeDisplayLabel
            // 
            this.FileSizeDisplayLabel.AutoSize = true;
            this.FileSizeDisplayLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FileSizeDisplayLabel.ForeColor = System.Drawing.Color.Black;
            this.FileSizeDisplayLabel.Location = new System.Drawing.Point(16, 24);
            this.FileSizeDisplayLabel.Name = "FileSizeDisplayLabel";
            this.FileSizeDisplayLabel.Size = new System.Drawing.Size(58, 17);
            this.FileSizeDisplayLabel.TabIndex = 0;
            this.FileSizeDisplayLabel.Text = "File Size:";
            // 
            // RecordsReadLabel
            // 
            this.RecordsReadLabel.AutoSize = true;
            this.RecordsReadLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.RecordsReadLabel.ForeColor = System.Drawing.Color.Black;
            this.RecordsReadLabel.Location = new System.Drawing.Point(16, 56);
            this.RecordsReadLabel.Name = "RecordsReadLabel";
            this.RecordsReadLabel.Size = new System.Drawing.Size(90, 17);
            this.RecordsReadLabel.TabIndex = 1;
            this.RecordsReadLabel.Text = "Records Read:";
            // 
            // FileSizeDisplay
            // 
            this.FileSizeDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FileSizeDisplay.ForeColor = System.Drawing.Color.Black;
            this.FileSizeDisplay.Location = new System.Drawing.Point(160, 24);
            this.FileSizeDisplay.Name = "FileSizeDisplay";
            this.FileSizeDisplay.Size = new System.Drawing.Size(88, 23);
            this.FileSizeDisplay.TabIndex = 4;
            this.FileSizeDisplay.Text = "0";
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.AutoSize = true;
            this.ProgressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ProgressLabel.ForeColor = System.Drawing.Color.Black;
            this.ProgressLabel.Location = new System.Drawing.Point(16, 88);
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(91, 17);
            this.ProgressLabel.TabIndex = 5;
            this.ProgressLabel.Text = "Current Status:";
            // 
            // RecordsRead
            // 
            this.RecordsRead.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.RecordsRead.ForeColor = System.Drawing.Color.Black;
            this.RecordsRead.Location = new System.Drawing.Point(160, 56);
            this.RecordsRead.Name = "RecordsRead";
            this.RecordsRead.Size = new System.Drawing.Size(88, 23);
            this.RecordsRead.TabIndex = 11;
            this.RecordsRead.Text = "0";
            // 
            // Status1
            // 
            this.Status1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Status1.ForeColor = System.Drawing.Color.Black;
            this.Status1.Location = new System.Drawing.Point(160, 96);
            this.Status1.Name = "Status1";
            this.Status1.Size = new System.Drawing.Size(160, 16);
            this.Status1.TabIndex = 12;
            this.Status1.Text = "-";
            this.Status1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // PrettySidePicture
            // 
            this.PrettySidePicture.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Right;
            this.PrettySidePicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PrettySidePicture.Image = ((System.Drawing.Image)(resources.GetObject("PrettySidePicture.Image")));
            this.PrettySidePicture.Location = new System.Drawing.Point(544, 48);
            this.PrettySidePicture.Name = "PrettySidePicture";
            this.PrettySidePicture.Size = new System.Drawing.Size(224, 472);
            this.PrettySidePicture.TabIndex = 8;
            this.PrettySidePicture.TabStop = false;
            // 
            // TitleLabel
            // 
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.TitleLabel.ForeColor = System.Drawing.Color.Black;
            this.TitleLabel.Location = new System.Drawing.Point(16, 16);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(288, 32);
            this.TitleLabel.TabIndex = 13;
            this.TitleLabel.Text = "Data Load Step Name";
            // 
            // WhatIsThisScreenFor
            // 
            this.WhatIsThisScreenFor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.WhatIsThisScreenFor.Location = new System.Drawing.Point(16, 56);
            this.WhatIsThisScreenFor.Name = "WhatIsThisScreenFor";
            this.WhatIsThisScreenFor.Size = new System.Drawing.Size(352, 48);
            this.WhatIsThisScreenFor.TabIndex = 14;
            this.WhatIsThisScreenFor.Text = "Fill Me In";
            // 
            // ProgressBox
            // 
            this.ProgressBox.Controls.Add(this.FilenameDisplay);
            this.ProgressBox.Controls.Add(this.FilenameLabel);
            this.ProgressBox.Controls.Add(this.Status2);
            this.ProgressBox.Controls.Add(this.FileSizeDisplayLabel);
            this.ProgressBox.Controls.Add(this.FileSizeDisplay);
            this.ProgressBox.Controls.Add(this.RecordsReadLabel);
            this.ProgressBox.Controls.Add(this.RecordsRead);
            this.ProgressBox.Controls.Add(this.ProgressLabel);
            this.ProgressBox.Controls.Add(this.Status1);
            this.ProgressBox.ForeColor = System.Drawing.Color.Blue;
            this.ProgressBox.Location = new System.Drawing.Point(24, 104);
            this.ProgressBox.Name = "ProgressBox";
            this.ProgressBox.Size = new System.Drawing.Size(344, 184);
            this.ProgressBox.TabIndex = 15;
            this.ProgressBox.TabStop = false;
            this.ProgressBox.Text = "Progress";
            // 
            // FilenameDisplay
            // 
            this.FilenameDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FilenameDisplay.ForeColor = System.Drawing.Color.Black;
            this.FilenameDisplay.Location = new System.Drawing.Point(96, 152);
            this.FilenameDisplay.Name = "FilenameDisplay";
            this.FilenameDisplay.Size = new System.Drawing.Size(224, 16);
            this.FilenameDisplay.TabIndex = 15;
            this.FilenameDisplay.Text = "-";
            this.FilenameDisplay.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FilenameLabel
            // 
            this.FilenameLabel.AutoSize = true;
            this.FilenameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FilenameLabel.ForeColor = System.Drawing.Color.Black;
            this.FilenameLabel.Location = new System.Drawing.Point(16, 152);
            this.FilenameLabel.Name = "FilenameLabel";
            this.FilenameLabel.Size = new System.Drawing.Size(61, 17);
            this.FilenameLabel.TabIndex = 14;
            this.FilenameLabel.Text = "Filename:";
            // 
            // Status2
            // 
            this.Status2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Status2.ForeColor = System.Drawing.Color.Black;
            this.Status2.Location = new System.Drawing.Point(160, 120);
            this.Status2.Name = "Status2";
            this.Status2.Size = new System.Drawing.Size(160, 16);
            this.Status2.TabIndex = 13;
            this.Status2.Text = "-";
            this.Status2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // WarningsBox
            // 
            this.WarningsBox.ForeColor = System.Drawing.Color.Blue;
            this.WarningsBox.Location = new System.Drawing.Point(24, 296);
            this.WarningsBox.Name = "WarningsBox";
            this.WarningsBox.Size = new System.Drawing.Size(344, 160);
            this.WarningsBox.TabIndex = 16;
            this.WarningsBox.TabStop = false;
            this.WarningsBox.Text = "Stats and Warnings";
            // 
            // WorkingSpinner
            // 
            this.WorkingSpinner.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.WorkingSpinner.ForeColor = System.Drawing.Color.Black;
            this.WorkingSpinner.Location = new System.Drawing.Point(360, 32);
            this.WorkingSpinner.Name = "WorkingSpinner";
            this.WorkingSpinner.Size = new System.Drawing.Size(21, 32);
            this.WorkingSpinner.TabIndex = 17;
            this.WorkingSpinner.Text = "/";
            // 
            // GFileReader
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(762, 552);
            this.Controls.Add(this.PrettySidePicture);
            this.Name = "GFileReader";
            this.Text = "Loading Discharge Data";
            this.Controls.SetChildIndex(this.PrettySidePicture, 0);
            this.Controls.SetChildIndex(this.WorkArea, 0);
            this.Controls.SetChildIndex(this.Buttons, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.ProgressPanel, 0);
            this.WorkArea.ResumeLayout(false);
            this.ProgressBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }



        protected bool GetColumns(SqlConnection conn)
        {

            try
            {
                // Rows come highest column_number first, so the first row read gives the array
                // size; a gap in numbering leaves an unused slot, and a number of zero or below,
                // or above the first, would index outside the array.
                string query = @"SELECT  
                    sc.column_number,  
                    ds.database_column,  
                    ds.target_type,  
                    ds.max_length,  
                    ds.is_required,  
                    ds.target_column,  
                    ds.expect_leading_0,  
                    ds.paired_null_check  
       FROM stage_columns sc  
       LEFT OUTER JOIN dataset_columns ds ON sc.target_column = ds.target_column  
      ORDER BY sc.column_number DESC"; // reversed for easier count
                SqlCommand cmd = new SqlCommand(query, conn);
                SqlDataReader rdr = cmd.ExecuteReader();
                // An empty result means no column definitions at all; the caller gets false and
                // nothing is allocated.
                if (!rdr.Read())
                {
                    global.Logger.ShowError("There are no columns in the database");
                    return false;
                }
                // Because of the descending order, the first row's column_number is the column
                // count, e.g. numbers 1..42 give 42 slots indexed 0..41.
                int maxColumns = rdr.GetInt16(0);
                columns = new Column[maxColumns];
                int i;
                for (i = 0; i < maxColumns; i++)
                {
                    columns[i] = new Column();
                    columns[i].inUse = false;
                }
                Hashtable columnHash = new Hashtable();/* of ints*/
                // do/while because the first row was already consumed by Read above and must still
                // be processed.
                do
                {
                    // A null database_column means the outer join found no dataset definition;
                    // that slot stays inUse = false and is skipped by every later loop that checks
                    // inUse.
                    if (!rdr.IsDBNull(1))
                    {
                        int col = rdr.GetInt16(0) - 1;
                        columns[col].inUse = true;
                        columns[col].databaseColumn = rdr.GetString(1);
                        columns[col].qiDataType = rdr.GetString(2);
                        columns[col].dataLength = rdr.GetInt16(3);
                        // Only an exact "Y" turns the flag on; any other text, including
                        // lowercase, reads as false. GetString throws on a null here, so these
                        // fields must be non-null for every joined row.
                        columns[col].isRequired = rdr.GetString(4).Equals("Y");
                        columns[col].targetColumn = rdr.GetString(5);
                        columns[col].isEnumType = columns[col].qiDataType.Equals("ENUM");
                        columns[col].checkForDecimalPoints = columns[col].qiDataType.Equals("INTEGER");
                        columns[col].checkIfInt = columns[col].qiDataType.Equals("INTEGER");
                        columns[col].Failed_To_Find_At_Least_One_Leading_Zero = rdr.GetString(6).Equals("Y");

                        if (!rdr.IsDBNull(7) && !rdr.GetString(7).Equals(""))
                        {
                           columns[col].nameOfOtherColumnToCheckOnNotNull = rdr.GetString(7);
                        }
                        if (columns[col].isEnumType)
                        {
                            columns[col].mapping = new Hashtable(100);
                        }
                        // Maps target column name to its zero-based index so paired-column names
                        // can be resolved after all rows are read; a duplicate target_column keeps
                        // the last index written.
                        columnHash[columns[col].targetColumn] = col;
                    }
                } while (rdr.Read());
                rdr.Close();

                // Runs after the reader is closed because a pair may point to a column that
                // appears later in the descending order.
                foreach (Column col in columns)
                { if (col.nameOfOtherColumnToCheckOnNotNull != null)
                   {
                        // An unresolved pair is reported but not fatal; that column simply does
                        // not get the paired null check.
                        if (!columnHash.ContainsKey(col.nameOfOtherColumnToCheckOnNotNull))
                        {
                            global.Logger.ShowError("Column '" + col.targetColumn
                                + "' references paired column '"
                                + col.nameOfOtherColumnToCheckOnNotNull + "' which does not exist in our input file.");
                        }
                        else
                        {
                            col.indexOfOtherColumnToCheckOnNotNull
                                = (int)columnHash[col.nameOfOtherColumnToCheckOnNotNull];
                            col.checkForNullWithNonNullPredecessor = true;
                        }
                    }
                }
                // Reached only after at least one row was read, so this fails only when the top
                // column_number was zero or less.
                if (maxColumns > 0) return true;
                return false;
            }
            catch (SqlException e)
            {
                global.Logger.ShowError(e);
                return false;
            }

        }
        protected class Column
        {
            public bool inUse = false;
            public string qiDataType = null;
            public bool isEnumType = false;
            public int dataLength = 0;
            public int numValues = 0;
            public bool isRequired = false;
            public bool hasNullWarning = false;
            public bool hasFilteringCriteria = false;
            public int filterMinValue = 0;
            public int filterMaxValue = 0;
            public Hashtable mapping = null;
            public string databaseColumn = null;
            public string targetColumn = null;
            public SqlParameter parm = null;
            public bool hasRetainValue = false;
            public SqlParameter retainValueParm = null;
            public bool checkForNullWithNonNullPredecessor = false;
            public int indexOfOtherColumnToCheckOnNotNull = 0;
            public string nameOfOtherColumnToCheckOnNotNull = null;


            public int Exclude_Due_To_Empty_Required_Value = 0;
            public int Exclude_Due_To_Nonnumeric_Required_Value = 0;
            public int Null_Due_To_Nonnumeric_Value = 0;
            public int Null_Due_To_Decimal_In_Value = 0;
            public int Null_Due_To_No_Mapping = 0;
            public int Count_of_Null_With_NonNull_Predecesssors = 0;
            public int Count_of_On_Null_Warnings = 0;
            public int Truncated_Due_To_Data_length = 0;

            public bool Failed_To_Find_At_Least_One_Leading_Zero = false;

            public bool IsNull = false;
            public bool IsNotInteger = false;
            public bool HasUnwantedDecimalPoint = false;
            public bool checkIfInt = false;
            public bool checkForDecimalPoints = false;
            public int Null_Value = 0;
            public bool Has_Some_Values = false;
            public int Exclude_Due_To_Mapping = 0;
            public int Null_Due_To_Mapping = 0;
            /// <summary>
            /// Min starts high and max starts low so the first value read replaces both;
            /// WriteColumnStats treats a still-untouched sentinel as "no values seen" and writes
            /// NULL.
            /// </summary>
            public int MinValueRead = MYMAXINT;
            public int MaxValueRead = MYMININT;
            public static int MYMAXINT = 2000000000;
            public static int MYMININT = -999999999;

            public bool getHistogram = false;
        }

        protected virtual void PrepareToReadFile()
        {
        }
        protected virtual void FinishWithFile()
        {
        }
        protected virtual void SaveRow(int row_number, string[] vals)
        {
        }

        protected virtual void UpdateStatsDisplay(long numrows)
        {
        }
        protected virtual void ReadColumnHeaders(string[] headers, int numCols)
        {
        }

        protected virtual void CleanupColumnHeaders(int numColumns)
        {
        }
        protected void WriteColumnStats(SqlConnection conn, int passNumber)
        {
            Status1.Text = "Writing Column Stats";
            SqlCommand cmd;
            SqlParameter tcol_param = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
            SqlParameter pass_param = new SqlParameter("@pass", SqlDbType.SmallInt);
            SqlParameter severity_param = new SqlParameter("@severity", SqlDbType.SmallInt);
            SqlParameter minval_param = new SqlParameter("@min_val", SqlDbType.Int);
            SqlParameter maxval_param = new SqlParameter("@max_val", SqlDbType.Int);
            SqlParameter null_rows_param = new SqlParameter("@null_rows", SqlDbType.Int);
            SqlParameter total_bad_rows_param = new SqlParameter("@total_bad_rows", SqlDbType.Int);
            SqlParameter percent_null_param = new SqlParameter("@percent_null", SqlDbType.Float);

            pass_param.Value = passNumber;
            // Existing statistics for this pass are deleted first so rerunning a pass replaces its
            // rows instead of adding duplicates.
            cmd = new SqlCommand("DELETE dataset_column_statistics WHERE pass = @pass", conn);
            cmd.Parameters.Add(pass_param);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();

            string query =
               @"INSERT INTO dataset_column_statistics " +
                 @" (target_column, pass, null_rows, percent_null, min_val, max_val, total_bad_rows) " +
               @" VALUES (@target_column, @pass, @null_rows, @percent_null, @min_val, @max_val, @total_bad_rows) ";
            cmd = new SqlCommand(query, conn);
            // The same parameter objects are reused for every column; only their values change
            // inside the loop.
            cmd.Parameters.Add(tcol_param);
            cmd.Parameters.Add(pass_param);
            cmd.Parameters.Add(null_rows_param);
            cmd.Parameters.Add(percent_null_param);
            cmd.Parameters.Add(minval_param);
            cmd.Parameters.Add(maxval_param);
            cmd.Parameters.Add(total_bad_rows_param);
            for (int columnNum = 0; columnNum < columns.Length; columnNum++)
            {
                if (!columns[columnNum].inUse) continue;
                Column col = columns[columnNum];
                tcol_param.Value = col.targetColumn;
                null_rows_param.Value = col.Null_Value;
                // The validation pass divides by rows read from the file, other passes by rows
                // loaded; e.g. 25 nulls over 500 rows stores 0.05. With a zero denominator NULL is
                // stored instead of dividing by zero.
                if (passNumber == global.DataValidationPass)
                {
                    if (rowsRead > 0)
                    {
                        percent_null_param.Value =
                            (1.0 * col.Null_Value) / rowsRead;
                    }
                    else
                    {
                        percent_null_param.Value = DBNull.Value;
                    }
                }
                else
                {
                    if (TotalRowsLoaded > 0)
                    {
                        percent_null_param.Value =
                            (1.0 * col.Null_Value) / TotalRowsLoaded;
                    }
                    else
                    {
                        percent_null_param.Value = DBNull.Value;
                    }
                }
                // Ranges are written only for INTEGER columns; qiDataType is set for every inUse
                // column, so Equals never runs on null here.
                if (col.qiDataType.Equals("INTEGER") && col.MaxValueRead != Column.MYMININT)
                {
                    maxval_param.Value = col.MaxValueRead;
                }
                else
                {
                    maxval_param.Value = DBNull.Value;
                }
                if (col.qiDataType.Equals("INTEGER") && col.MinValueRead != Column.MYMAXINT)
                {
                    minval_param.Value = col.MinValueRead;
                }
                else
                {
                    minval_param.Value = DBNull.Value;
                }

                // A sum of per-reason counters, so a row that fails for two reasons in the same
                // column is counted twice.
                int total_bad_rows_count = col.Exclude_Due_To_Empty_Required_Value
                + col.Exclude_Due_To_Mapping
                + col.Exclude_Due_To_Nonnumeric_Required_Value
                + col.Null_Due_To_Decimal_In_Value
                + col.Null_Due_To_Mapping
                + col.Null_Due_To_No_Mapping
                + col.Null_Due_To_Nonnumeric_Value
                + col.Truncated_Due_To_Data_length;
                total_bad_rows_param.Value = total_bad_rows_count;
                cmd.ExecuteNonQuery();

            }
        }
        public void Run()
        {
            // Without a chosen file the Next button is never disabled and nothing is read.
            if (FileOptions.filename == null) return;
            OnScreenThread(() => Buttons.NextBtn.Enabled = false);
            FileOptions.SetFileType();
            // An unrecognised file type reads nothing but still re-enables Next.
            switch (FileOptions.fileType)
            {
                case FileType.CommaSeparatedText:
                    ReadTextFile();
                    break;
                case FileType.Excel:
                    ReadExcelFile();
                    break;
                case FileType.MSAccess:
                    ReadMSAccessFile();
                    break;
            }
            // Run executes on the worker thread started from the first paint, so these label and
            // button updates are posted to the screen's thread.
            OnScreenThread(SpinStop);
            OnScreenThread(() => Buttons.NextBtn.Enabled = true);
        }

        /// <summary>
        /// Reads the comma-separated file named in FileOptions the same way the Excel reader
        /// does: row 1 goes to ReadColumnHeaders and every row, row 1 included, to SaveRow.
        /// Quotes enclose values only when FileOptions.quoteDelimitedStrings is set. The number
        /// of values in each row is counted in rowsWithColCount and firstRowWithColCount.
        /// </summary>
        public void ReadTextFile()
        {
            global.Logger.Log("Reading text file " + FileOptions.filename);
            PrepareToReadFile();
            Microsoft.VisualBasic.FileIO.TextFieldParser parser = null;
            try
            {
                FileInfo finfo = new FileInfo(FileOptions.filename);
                OnScreenThread(() => FileSizeDisplay.Text = (finfo.Length / 1024) + " KB");

                parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(FileOptions.filename);
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.SetDelimiters(",");
                parser.HasFieldsEnclosedInQuotes = FileOptions.quoteDelimitedStrings;
                parser.TrimWhiteSpace = false;

                string[] vals;
                while ((!CancelPressed)
                    && ((vals = parser.ReadFields()) != null)
                    && ((++rowsRead < MaxLinesToRead) || (MaxLinesToRead == 0)))
                {
                    if (rowsRead % 100 == 1)
                    {
                        if (rowsRead % 300 == 1)
                        {
                            OnScreenThread(Spin);
                            UpdateStatsDisplay(rowsRead);
                        }
                        OnScreenThread(() => RecordsRead.Text = " " + rowsRead);
                        OnScreenThread(Refresh);
                    }
                    int numVals = Math.Min(vals.Length, global.MAXCOLS);
                    if (rowsWithColCount[numVals]++ == 0)
                    {
                        firstRowWithColCount[numVals] = rowsRead;
                    }
                    if (rowsRead == 1)
                    {
                        ReadColumnHeaders(vals, vals.Length);
                    }
                    SaveRow(rowsRead, vals);
                }
                FinishWithFile();
                OnScreenThread(() => RecordsRead.Text = " " + rowsRead);
                UpdateStatsDisplay(rowsRead);
            }
            catch (Exception e)
            {
                global.Logger.ShowError("Reading " + FileOptions.filename, e);
            }
            finally
            {
                if (parser != null)
                {
                    parser.Close();
                }
            }
        }

        public void ReadOleDbFile(OleDbDataReader rdr)
        {
            FileInfo finfo = new FileInfo(FileOptions.filename);
            OnScreenThread(() => FileSizeDisplay.Text = (finfo.Length / 1024) + " KB");
            // The increment is short-circuited: it happens only after a successful Read, and with
            // MaxLinesToRead = N the loop processes rows 1..N-1, since row N fails the < test and
            // ends the loop. Zero means no limit.
            while ((!CancelPressed)
                && (rdr.Read())
                && ((++rowsRead < MaxLinesToRead) || (MaxLinesToRead == 0)))
            {
                // Counters start at 1, so display updates fall on rows 1, 101, 201...; the spinner
                // and stats refresh every third of those, on rows 1, 301, 601...
                if (rowsRead % 100 == 1)
                {
                    if (rowsRead % 300 == 1)
                    {
                        OnScreenThread(Spin);
                        UpdateStatsDisplay(rowsRead);
                    }
                    OnScreenThread(() => RecordsRead.Text = " " + rowsRead);
                    OnScreenThread(Status2.Show);
                    OnScreenThread(Refresh);
                }
                string[] vals = new string[rdr.FieldCount];
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    vals[i] = rdr.IsDBNull(i) ? null : rdr[i].ToString();
                }
                SaveRow(rowsRead, vals);
            }
            FinishWithFile();
            OnScreenThread(() => RecordsRead.Text = " " + rowsRead);
            UpdateStatsDisplay(rowsRead);
        }

        public void ReadExcelFile()
        {
            global.Logger.Log("Debug Copy of the Read Excel File");
            PrepareToReadFile();
            string strConnection = @"Provider=Microsoft.Jet.OLEDB.4.0;" +
                @"Data Source=" + FileOptions.filename + ";" +
                @"Extended Properties=""Excel 8.0;IMEX=1;HDR=NO;""";

            OleDbConnection conn;
            string strSQL;
            try
            {
                conn = new OleDbConnection(strConnection);
                conn.Open();

                // HDR=NO makes the first sheet row come back as data, so it is passed to
                // ReadColumnHeaders and still handed to SaveRow as row 1. Doubling "]" keeps a
                // sheet name containing it inside the bracketed identifier.
                strSQL = "SELECT * FROM [" + (FileOptions.ExcelSheetName ?? "").Replace("]", "]]") + "]";
            }
            catch (OleDbException e)
            {
                global.Logger.ShowError(e);
                return;
            }
            try
            {
                OleDbCommand comm = new OleDbCommand(strSQL, conn);
                OleDbDataReader rdr = comm.ExecuteReader();
                FileInfo finfo = new FileInfo(FileOptions.filename);
                OnScreenThread(() => FileSizeDisplay.Text = (finfo.Length / 1024) + " KB");

                while ((!CancelPressed)
                    && (rdr.Read())
                    && ((++rowsRead < MaxLinesToRead) || (MaxLinesToRead == 0)))
                {
                    if (rowsRead % 100 == 1)
                    {
                        if (rowsRead % 300 == 1)
                        {
                            OnScreenThread(Spin);
                            UpdateStatsDisplay(rowsRead);
                        }
                        OnScreenThread(() => RecordsRead.Text = " " + rowsRead);
                        OnScreenThread(Refresh);
                    }
                    string[] vals = new string[rdr.FieldCount];
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        vals[i] = rdr.IsDBNull(i) ? null : rdr[i].ToString();
                    }
                    if (rowsRead == 1)
                    {
                        ReadColumnHeaders(vals, vals.Length);
                    }
                    SaveRow(rowsRead, vals);
                }
                FinishWithFile();
                OnScreenThread(() => RecordsRead.Text = " " + rowsRead);
                UpdateStatsDisplay(rowsRead);
            }
            catch (OleDbException e)
            {
                global.Logger.ShowError(e);
                return;
            }
            finally
            {
                conn.Close();
            }
        }

        public void ReadMSAccessFile()
        {
            global.Logger.Log("Reading MS Access File");
            PrepareToReadFile();
            string strConnection =
                @"Provider=Microsoft.Jet.OLEDB.4.0;" +
                @"Data Source=" + FileOptions.filename;
            OleDbConnection conn = new OleDbConnection(strConnection);
            conn.Open();
            try
            {
                OleDbCommand comm = new OleDbCommand("SELECT * FROM [" + (FileOptions.AccessTableName ?? "").Replace("]", "]]") + "]", conn);
                OleDbDataReader rdr = comm.ExecuteReader();
                OnScreenThread(SpinStop);
                // Access tables supply named columns, so headers come from the schema and every row
                // read is data.
                string[] headers = new string[rdr.FieldCount];
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    headers[i] = rdr.GetName(i);
                }
                ReadColumnHeaders(headers, headers.Length);
                ReadOleDbFile(rdr);
            }
            finally
            {
                conn.Close();
            }
        }
        public override void CleanupScreen()
        {
            base.CleanupScreen();
            // Setting this flag makes the read loops stop before the next row; a row already in
            // progress finishes first.
            CancelPressed = true;
        }

        public bool IsNumber(string val, out double num)
        {
            try
            {
                num = System.Convert.ToDouble(val);
                return true;
            }
            catch
            {
                num = 0.0;
                return false;
            }
        }

    }
}
