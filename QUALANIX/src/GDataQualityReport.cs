/*
 * Builds a formatted data quality report in a read-only RichTextBox and saves it as RTF. Small
 * writer methods such as Section, Field, Err and Numbers set the selection font and colour, then
 * append text. Query methods read one pass's warnings and column statistics from the dataset
 * tables and write them through those writers. ShowPassReport runs these in a fixed order on one
 * connection, and the rows it reads are also kept in lists exposed by GetWarnings and
 * GetDataLoadStatistics. The parameterless constructor fills the report when the form loads, while
 * the export methods rebuild it on demand and write it to a file.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using QUALANIX.Models;
using System.Collections.Generic;
using System.IO;

namespace QUALANIX
{

	/// <summary>
	/// This is the base screen for reports. ShowReport is empty here; an override fills ReportBox,
	/// and the save and export methods then write it out as RTF.
	/// </summary>
	[DebuggerStepThrough()]
	public class GDataQualityReport : GWizardScreen
	{
        protected RichTextBox ReportBox;
        private System.ComponentModel.IContainer components;
        
		/// <summary>
		/// These fonts are shared by the writer methods. FixedFont is monospaced, so the padded
		/// numbers from ShowAllColumns line up between rows.
		/// </summary>
		private Font SectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Bold); 
		private Font FieldHeadingFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
		private Font DataFont = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
		private Font BoldDataFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
		private Font FixedFont = new Font("Courier New", 10, FontStyle.Regular);
		private Font TableHeadingFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
		
		protected Color SectionColor = Color.Black;
		private Color FieldHeadingColor = Color.Brown;
		private Color DataColor = Color.Black;
		private Color TableHeadingColor = Color.Navy;
		/// <summary>
		/// Err uses ErrorColor for severity 1 rows and Warn uses WarningColor for severity 2 rows;
		/// every other severity gets DataColor.
		/// </summary>
		private Color ErrorColor = Color.Red;
		private Color WarningColor = Color.Green;
		private Color PageCaptionColor = Color.Navy;
		private Font PageCaptionFont = new Font("Microsoft Sans Serif", 11, FontStyle.Italic);
		private Font PageCaptionDetailFont = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
		/// <summary>
		/// Base name of the file that SaveReport suggests; SaveReport adds a yyMMdd stamp for today
		/// and the .rtf extension.
		/// </summary>
		protected string DefaultFilename = "qi";

		//for collecting the warning table itself
		private List<QUALANIX.Models.checkReportItem> WarningItems = new List<QUALANIX.Models.checkReportItem>();
		/// <summary>
		/// ShowWarnings and ShowAllColumns append to these lists without clearing them, so a second
		/// pass adds its rows after the first pass's.
		/// </summary>
		private List<object> DataLoadStatistics = new List<object>();

        public GDataQualityReport()
		{
			InitializeComponent();

			// Tab stops in pixels for the first text written; the query methods replace them with
			// their own stops before writing tables.
			ReportBox.SelectionTabs = new int[] { 15, 250, 400 };

			ReportBox.BackColor = WorkArea.BackColor;
            Buttons.SaveBtn.Visible = true;
            // The report is built on a background thread that starts only once the form has
            // loaded, so the window handle exists and callreport can marshal ShowReport back to
            // the UI thread.
            System.Threading.Thread MyThread = new System.Threading.Thread(new System.Threading.ThreadStart(callreport));
            MyThread.IsBackground = true;
            this.Load += delegate { MyThread.Start(); };

		}
        /// <summary>
        /// Does the same setup without the load-time thread, so nothing is written until
        /// ExportReport or ExportReportWithErrorHandler runs.
        /// </summary>
        public GDataQualityReport(bool isWeb)
        {
            InitializeComponent();

            ReportBox.SelectionTabs = new int[] { 15, 250, 400 };

            ReportBox.BackColor = WorkArea.BackColor;
            Buttons.SaveBtn.Visible = true;
        }
		/// <summary>
		/// Writes the box as RTF. On failure it queues a message-box log entry, records the error,
		/// shows it and returns false instead of throwing.
		/// </summary>
		protected bool SaveToFile(string filename)
		{
			//save the report
			try
			{
				ReportBox.SaveFile(filename);
				return true;
			}
			catch (Exception ee)
			{
                global.logMsg.Add(new LogMsg()
                {
                    logType = "MessageBox",
                    logTxt = "Could not save file to " + filename + ":<br/>" + ee.Message
                });
                global.AddError("Could not data quality save report file to " + filename, ee);
                global.Logger.ShowError("Could not data quality save report file to " + filename, ee);
                return false;
			}
		}
		/// <summary>
		/// Offers a save dialog that opens in the working directory with a name such as qi plus six
		/// digits from today's date plus .rtf. A cancelled dialog or an empty name saves nothing,
		/// and any error is shown rather than thrown.
		/// </summary>
		public override void SaveReport()
		{
			//save the report
			SaveFileDialog FileDialog  = new SaveFileDialog ();
			try
			{
				DateTime today = DateTime.Today;
				string todaystring = today.ToString("yyMMdd");

				FileDialog.FileName = DefaultFilename + todaystring + ".rtf"; 
			}
			catch
			{
				// If building the stamped name throws, the suggested name falls back to one
				// without the day stamp.
				FileDialog.FileName = DefaultFilename  + ".rtf"; 
			}

			try
			{
				FileDialog.InitialDirectory = global.WorkingDirectory;
				FileDialog.Filter = "Rich Text Files (*.rtf) | *.rtf";
				if (FileDialog.ShowDialog() != DialogResult.Cancel && !FileDialog.FileName.Equals(""))
				{
					string filename = FileDialog.FileName;
					ReportBox.SaveFile(filename);

					global.Logger.Log("Saved quality report " + filename);
				}
			}
			catch (Exception exc)
			{
				global.Logger.ShowError(exc);
			}
		}
       /// <summary>
       /// Runs on the background thread from the constructor. Invoke blocks that thread until
       /// ShowReport has finished on the UI thread, which owns ReportBox.
       /// </summary>
       public void callreport()
        {
            if (InvokeRequired)
            { Invoke(new MethodInvoker(ShowReport)); }
            else
            { ShowReport(); }
        }
		/// <summary>
		/// Writes nothing here; an override fills the report using the writer methods below.
		/// </summary>
		protected virtual void ShowReport()
		{
           
		}
        /// <summary>
        /// ExportReportWithErrorHandler calls this when it is given data; here it only writes a
        /// console line.
        /// </summary>
        protected virtual void ShowReport(object _data)
        {
             Console.WriteLine("Show Report with data 1");
        }
        /// <summary>
        /// Rebuilds the report on the calling thread into a fresh or cleared box, then saves it.
        /// Failures are handled inside SaveToFile, and its result is not passed on.
        /// </summary>
        public void ExportReport(string fileName)
        {
            if (ReportBox == null || ReportBox.IsDisposed)
            {
                ReportBox = new RichTextBox();
            }
            ReportBox.Clear();   // Mono drops the first appended line after Rtf = "" on an empty box
            ShowReport();
            SaveToFile(fileName);
        }

        /// <summary>
        /// Exports only to a non-empty rooted path, so a bare name such as report.rtf is refused
        /// with a message. When _data is given it uses the ShowReport(object) overload. Errors are
        /// logged and recorded but neither shown nor rethrown.
        /// </summary>
        public void ExportReportWithErrorHandler(string fileName, object _data = null)
        {
            if (!fileName.Equals("")&&Path.IsPathRooted(fileName))
            {
                try
                {
                    if (ReportBox == null || ReportBox.IsDisposed)
                    {
                        ReportBox = new RichTextBox();
                    }
                    ReportBox.Clear();
                    if (_data != null)
                    { ShowReport(_data); }
                    else
                    { ShowReport(); }
                    
                    ReportBox.SaveFile(fileName);
                }
                catch (Exception ee)
                {
                    global.logMsg.Add(new LogMsg()
                    {
                        logType = "MessageBox",
                        logTxt = "Could not save file to " + fileName + ":<br/>" + ee.Message
                    });
                    global.AddError("Could not save file to " + fileName, ee);
                }
            }
            else
            {
                global.logMsg.Add(new LogMsg()
                {
                    logType = "MessageBox",
                    logTxt ="Please specify the file name/the directory."
                });
                global.AddError("Please specify the file name/the directory.");
            }
        }

		/// <summary>
		/// Section, TableHeading and Field end their text with a newline, while Err, Warn, Data,
		/// Numbers and Bold do not, so callers of those supply their own tabs and newlines. Font
		/// and colour are set before appending so that the new text carries them.
		/// </summary>
		protected void Section(string text)
		{
			ReportBox.SelectionFont = SectionFont;
			ReportBox.SelectionColor = SectionColor;

			ReportBox.AppendText(text + "\n");
		}
		protected void TableHeading(string text)
		{
			ReportBox.SelectionFont = TableHeadingFont;
			ReportBox.SelectionColor = TableHeadingColor;

			ReportBox.AppendText(text + "\n");		
		}
		protected void CR()
		{
			ReportBox.AppendText("\n");		
		}
		protected void Field(string text)
		{
			ReportBox.SelectionFont = FieldHeadingFont;
			ReportBox.SelectionColor = FieldHeadingColor;

			ReportBox.AppendText(text + "\n");
		}
		/// <summary>
		/// Wraps text to roughly linelength characters per line. It inserts a newline after the
		/// last space within reach, or breaks mid-word at linelength when there is no space. For
		/// "abc def ghi" with linelength 5, the search back from index 5 finds the space at 3,
		/// giving "abc \ndef ghi"; the next search finds index 8, leaving the lines "abc ", "def "
		/// and "ghi". A linelength of 1 or more is needed for linestart to advance.
		/// </summary>
		protected void PageCaption(string text, int linelength)
		{
			ReportBox.SelectionFont = PageCaptionFont;
			ReportBox.SelectionColor = PageCaptionColor;

            int linestart = 0;

            while (linestart + linelength < text.Length)
            {
                int lastspace;
            	// Searches backward from linestart+linelength, which the loop test keeps inside
            	// the string, and stops before testing linestart itself.
            	for (lastspace = linestart + linelength; lastspace > linestart; lastspace--)
            	{
					if (text[lastspace] == ' ')
						break;
            	}
            	// No space was found, so the break is forced at linelength and the next line
            	// starts at the inserted newline.
            	if (lastspace == linestart)
            	{
            		text = text.Insert(linestart + linelength, "\n");
            		linestart += linelength;
            	}
            	else
            	{
            		// The newline goes after the space, so the space stays at the end of the line
            		// and the next search starts just past the newline.
            		text = text.Insert(lastspace + 1, "\n");
            		linestart = lastspace + 2;
            	}
            }
			ReportBox.AppendText(text + "\n");
		}
		/// <summary>
		/// Uses the same wrapping as PageCaption, in the smaller regular detail font.
		/// </summary>
		protected void PageCaptionDetail(string text, int linelength)
		{
			ReportBox.SelectionFont = PageCaptionDetailFont;
			ReportBox.SelectionColor = PageCaptionColor;

            int linestart = 0;

            while (linestart + linelength < text.Length)
            {
                int lastspace;
            	for (lastspace = linestart + linelength; lastspace > linestart; lastspace--)
            	{
					if (text[lastspace] == ' ')
						break;
            	}
            	if (lastspace == linestart)
            	{
            		text = text.Insert(linestart + linelength, "\n");
            		linestart += linelength;
            	}
            	else
            	{
            		text = text.Insert(lastspace + 1, "\n");
            		linestart = lastspace + 2;
            	}
            }
			ReportBox.AppendText(text + "\n");
		}
		protected void Err(string text)
		{
			ReportBox.SelectionFont = DataFont;
			ReportBox.SelectionColor = ErrorColor;

			ReportBox.AppendText(text);
		}
		protected void Warn(string text)
		{
			ReportBox.SelectionFont = DataFont;
			ReportBox.SelectionColor = WarningColor;

			ReportBox.AppendText(text);
		}
		protected void Data(string text)
		{
			ReportBox.SelectionFont = DataFont;
			ReportBox.SelectionColor = DataColor;

			ReportBox.AppendText(text);
		}
        protected void Numbers(string text)
        {
            ReportBox.SelectionFont = FixedFont;
            ReportBox.SelectionColor = DataColor;

            ReportBox.AppendText(text);
        }
		protected void Bold(string text)
		{
			ReportBox.SelectionFont = BoldDataFont;
			ReportBox.SelectionColor = DataColor;

			ReportBox.AppendText(text);
		}
        /// <summary>
        /// Writes one pass's warnings as a tab-aligned table and records each one as a
        /// checkReportItem. A row's column name is printed only when it differs from the previous
        /// row's, so further messages for the same column start with a tab.
        /// </summary>
        protected void ShowWarnings(SqlConnection conn, int pass, WarningLevelsToDisplay level)
        {
            SqlDataReader warnings = null;

			try
            {
                ReportBox.SelectionTabs = new int[] { 170, 240 };

                if (level != WarningLevelsToDisplay.FileWarnings)
                { 
                 Bold("\tRecords\n");
                Bold("Column\tAffected\tMessage\n");
                }
                else { Bold("Column\tMessage\n"); }

               // Rows whose message contains the text tested by CHARINDEX are labelled 'Year &
               // Quater' instead of with their column name.
               string SQLTEXT = " SELECT  CAST(CASE WHEN CHARINDEX('Year 2015 4th Quater', st.message) > 0  THEN 'Year & Quater' ELSE ds.target_column END As CHAR(50)) as columnName,  st.severity, st.message, st.num_rows " +
                " FROM dataset_column_errors st " +
                " Left JOIN dataset_columns ds on ds.target_column = st.target_column " +
                " WHERE (st.target_column is not null or st.severity > 0) and st.pass = " + pass;

               // RowWarnings keeps only rows with num_rows, FileWarnings only rows without, and
               // AllWarnings adds no filter.
               if (level == WarningLevelsToDisplay.RowWarnings)
                { SQLTEXT = SQLTEXT + " AND st.num_rows IS NOT NULL "; }
               else if (level == WarningLevelsToDisplay.FileWarnings)
               { SQLTEXT = SQLTEXT + " AND st.num_rows IS NULL "; }

                // Ordering by the columns' sort_order keeps each column's messages together, which
                // the oldColumn check depends on.
                SQLTEXT = SQLTEXT + " ORDER BY ds.sort_order, st.severity ";
                SqlCommand wcmd = new SqlCommand(SQLTEXT, conn);
                warnings = wcmd.ExecuteReader();

               
                // This start value differs from the first row's column name, so that row prints
                // its name.
                string oldColumn = "!DKL$#";

                while (warnings.Read())	//WRITE WARNINGS
                {
                    //print warnings				
                    string fullcolumnName;
                    int? recordsAffected = null;

                    int severityOrder;

                    
                    string systemActions = "No action taken";
                    string line = "";

      
                    if (!oldColumn.Equals(warnings.GetString(0)))
                    {
                        oldColumn = (string)warnings[0];
                        line = warnings.GetString(0);
                    }
                    fullcolumnName = warnings.GetString(0); //occurs when more than one message is written for the same variable
                 
                    int severity = warnings.GetInt16(1);

                    // Severity 0 gets severityOrder 4, and any other severity keeps its own value.
                    switch (severity)
                    {
                        case 0: { severityOrder = 4; break; }
                        default: { severityOrder = warnings.GetInt16(1); break; }
                    } 

                    if (level != WarningLevelsToDisplay.FileWarnings)
                    {
                        // For row-level tables, a NULL num_rows prints "column" under Affected and
                        // leaves recordsAffected null. Otherwise the count is formatted with group
                        // separators, so 1234 becomes 1,234 in en-US.
                        line = line + (warnings.IsDBNull(3)?"\tcolumn":("\t"+warnings.GetInt32(3).ToString("n0")));
                        recordsAffected = (warnings.IsDBNull(3) ) ? (int?)null : (int?)warnings.GetInt32(3);
                    }

                    string rawmessage = warnings.GetString(2);
                    // In pass 1 the Major Diagnostic Group message is reworded before it is
                    // printed or stored.
                    if (warnings.GetString(0) == "Major Diagnostic Group" && pass == 1)
                        rawmessage = rawmessage.Replace("Value will be changed to 'Missing'", "Will try to derive from DRG");
                    
                    line = line + "\t" + rawmessage + "\n";
                    
                    // Text after an <action> marker becomes system_actions, and the part before it
                    // becomes the message. The printed line still shows the whole raw text, marker
                    // included. Without a marker, the action stays "No action taken".
                    string[] separator = { "<action>" };
                    string[] pieces = rawmessage.Split(separator, StringSplitOptions.None);
                    string message = pieces[0];
                    if (pieces.Length > 1)
                    {
                        systemActions = pieces[1];
                    }
				
                    // SET COLOR ACCORDING TO SEVERITY
                    switch (severity)
                    {
                        case 1:
                            Err(line);
                            break;
                        case 2:
                            Warn(line);
                            break;
                        default:
                            Data(line);
                            break;
                    }

                    // POPULATE WARNINGS TABLE
                    WarningItems.Add(new QUALANIX.Models.checkReportItem
                    {
                        column_name = fullcolumnName,
                        records_affected = recordsAffected,
                        severityOrder = severityOrder,
                        message = message,
                        system_actions = systemActions
                    });
                }
                // Closing the reader frees the shared connection for the next query that
                // ShowPassReport runs.
                warnings.Close();
                
            }
            catch (SqlException exc)
            {
                global.Logger.ShowError(exc);
            }
        }

		/// <summary>
		/// Returns the list itself rather than a copy, so callers see later additions.
		/// </summary>
		public List<QUALANIX.Models.checkReportItem> GetWarnings()
		{
			return WarningItems;
		}
		public List<object> GetDataLoadStatistics()
		{
			return DataLoadStatistics;
		}

        /// <summary>
        /// The report of one pass: its title, the caption that writeCaption adds, the summary counts,
        /// the record and file warnings, then the missing values and ranges of each mapped column.
        /// </summary>
        protected void ShowPassReport(string title, int pass, Action writeCaption)
        {
            SqlConnection conn = null;
            try
            {
                // One connection serves every step below, and the finally block closes it even
                // when a step throws.
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();

                // Each step sets its own tab stops before writing, and the CR calls put blank
                // lines between sections.
                Section(title);
                writeCaption();

                ShowSummaryStats(conn, pass);
                CR();
                Section("Record Warnings");
                ShowWarnings(conn, pass, WarningLevelsToDisplay.RowWarnings);
                CR();
                Section("File Warnings");
                ShowWarnings(conn, pass, WarningLevelsToDisplay.FileWarnings);
                CR();
                Section("Column Statistics");
                ShowAllColumns(conn, true, pass);
            }
            catch (Exception e)
            {
                global.AddError(e);
                global.Logger.ShowError(title, e);
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Lists a pass's rows that have no target column, each as its message and then its count
        /// at a 300-pixel tab stop. Colour follows severity as in ShowWarnings.
        /// </summary>
        protected void ShowSummaryStats(SqlConnection conn, int pass)
        {
            ReportBox.SelectionTabs = new int[] { 300 };

            SqlCommand wcmd = new SqlCommand(" SELECT st.severity, st.message, st.num_rows " +
                " FROM dataset_column_errors st " +
                " WHERE st.pass = " + pass + " AND st.target_column is null", conn);
            SqlDataReader warnings = wcmd.ExecuteReader();

            while (warnings.Read())
            {
                int severity = warnings.GetInt16(0);

				// This section just appends the warnings to the report
				string line = warnings.GetString(1) + "\t" + warnings.GetInt32(2).ToString("n0") + "\n";
				switch (severity)
				{
					case 1:
						Err(line);
						break;
					case 2:
						Warn(line);
						break;
					default:
						Data(line);
						break;
				}
            }
            warnings.Close();
        }
		
        /// <summary>
        /// Writes each column's missing-value count and percentage, plus min and max when
        /// showMinMaxes is set, in fixed-width fields. For example, null_rows 42 is right-aligned
        /// in 13 characters and percent_null 0.25 prints as "     25%". A NULL percent, min or max
        /// prints "-".
        /// </summary>
        protected void ShowAllColumns(SqlConnection conn, bool showMinMaxes, int pass)
        {
            ReportBox.SelectionTabs = new int[] { 230, 300, 360, 480, 560};
            CR();
            if (showMinMaxes)
                Bold("Column\tNumber Missing\t% Missing\t      Min\t     Max\n");
            else
                Bold("Column\tNumber Missing\t% Missing\n");
			
            SqlCommand cmd = new SqlCommand("SELECT stat.target_column, stat.null_rows, stat.min_val, stat.max_val, stat.percent_null " +
                " FROM dataset_column_statistics stat JOIN dataset_columns ds ON stat.target_column = ds.target_column " +
                " WHERE stat.pass = " + pass + " ORDER BY ds.sort_order", conn);
			
            SqlDataReader reader = cmd.ExecuteReader();

            ReportBox.SelectionFont = FixedFont;		
            while (reader.Read())
            {
                Data(reader.GetString(0));		
                string line = "\t" + String.Format("{0,13}", reader.GetInt32(1)) + "\t"; //Missing
                if (reader.IsDBNull(4))
                    line = line + "-\t";
                else
                    line = line + String.Format("{0,8:0%}", reader.GetDouble(4)) + "\t"; //Percent Missing

                if (showMinMaxes)
                {
                    // Min and max are read as integers and padded to 6 characters, so 42 becomes "
                    // 42".
                    line = line + (reader.IsDBNull(2) ? "     -\t" : String.Format("{0,6:0}", reader.GetInt32(2)) + "\t");
                    line = line + (reader.IsDBNull(3) ? "     -" : String.Format("{0,6:0}", reader.GetInt32(3)));
                }
				line = line + "\n";
                // The numbers go in the monospaced font so the padded fields line up. The
                // statistics entry that follows stores the same padded strings, with "-" for NULL,
                // and keeps min and max even when showMinMaxes is false.
                Numbers(line);

				//collect the warning text for output
				DataLoadStatistics.Add(new {
					target_column = reader.GetString(0),
					null_rows = reader.GetInt32(1),
                    percent_null = reader.IsDBNull(4)?"-":String.Format("{0,8:0%}",reader.GetDouble(4)),
                    min_val = reader.IsDBNull(2)?"-":String.Format("{0,6:0}",reader.GetInt32(2)),
					max_val = reader.IsDBNull(3)?"-":String.Format("{0,6:0}",reader.GetInt32(3))
					});
				

            }
            reader.Close();
        }

		/// <summary>
		/// Disposes the designer components before the base screen's own cleanup.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null){components.Dispose();}
			base.Dispose(disposing);
		}


		#region Component Designer generated code

		/// <summary>
		/// Places the borderless, read-only ReportBox inside the inherited WorkArea and sizes the
		/// inherited Banner, ProgressPanel and Buttons for this screen.
		/// </summary>
		private void InitializeComponent()
		{
            this.ReportBox = new System.Windows.Forms.RichTextBox();
            this.WorkArea.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.BackColor = System.Drawing.SystemColors.Window;
            this.WorkArea.Controls.Add(this.ReportBox);
            this.WorkArea.DockPadding.All = 46;
            this.WorkArea.Location = new System.Drawing.Point(144, 46);
            this.WorkArea.Name = "WorkArea";
            this.WorkArea.Size = new System.Drawing.Size(936, 730);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 600);
            this.Buttons.Name = "Buttons";
            this.Buttons.Size = new System.Drawing.Size(858, 32);
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Name = "ProgressPanel";
            this.ProgressPanel.Size = new System.Drawing.Size(144, 728);
            // 
            // Banner
            // 
            this.Banner.Name = "Banner";
            this.Banner.Size = new System.Drawing.Size(1720, 46);
            // 
            // ReportBox
            // 
            this.ReportBox.AutoSize = true;
            this.ReportBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ReportBox.Location = new System.Drawing.Point(8, 8);
            this.ReportBox.Name = "ReportBox";
            this.ReportBox.ReadOnly = true;
            this.ReportBox.Size = new System.Drawing.Size(700, 544);
            this.ReportBox.TabIndex = 1;
            this.ReportBox.Text = "";
            // 
            // GDataQualityReport
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(858, 632);
            this.Name = "GDataQualityReport";
            this.Text = "Select File";
            this.WorkArea.ResumeLayout(false);
		}
		#endregion
	}
}
