/*
 * Builds a provider composite report in a form. ShowReport reads report_data, collects one table
 * per selected composite through the composite model, merges them into dtComposites, trims and
 * renames the stratification columns, and binds the result to the grid. SaveReport, through a file
 * dialog, and ExportReport, given a rooted path, both write that same merged table as
 * comma-separated text. Both read dtComposites as ShowReport left it, so the report has to be
 * shown first.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using QUALANIX.Models;

namespace QUALANIX
{
	/// <summary>
	/// Summary description for CompositeReport.
	/// </summary>
	public class CompositeReport : GDataQualityReport
	{
		private System.Windows.Forms.SaveFileDialog CompositeSaveFileDialog;
		private System.Windows.Forms.DataGrid dgComposite;
		/// <summary>
		/// Holds the merged rows of every selected composite. Each ShowReport run replaces it, and
		/// the save and export paths read it.
		/// </summary>
		public DataTable dtComposites;
		/// <summary>
		/// Holds the table of the composite most recently read in the loop; it is merged into
		/// dtComposites only when not null.
		/// </summary>
		private DataTable dtComposite;
		
		public CompositeReport()
		{	
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ReportBox.BackColor = WorkArea.BackColor;		//set color
			Buttons.NextBtn.Visible = false;
			Buttons.BackBtn.Visible = false;
			Buttons.HelpBtn.Visible = false;
			Buttons.CancelBtn.Text = "Close";
			DefaultFilename = "compositereport";
		}
		/// <summary>
		/// Same setup as the parameterless constructor, except that true is passed to the base
		/// constructor; the isWeb argument itself is not read.
		/// </summary>
		public CompositeReport(bool isWeb):base(true)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ReportBox.BackColor = WorkArea.BackColor;		//set color
			Buttons.NextBtn.Visible = false;
			Buttons.BackBtn.Visible = false;
			Buttons.HelpBtn.Visible = false;
			Buttons.CancelBtn.Text = "Close";
			DefaultFilename = "compositereport";
		}
		public void Generate()
        {
			ShowReport();
        }

		protected override void ShowReport()
		{
			SqlDataReader sqldr = null;
			SqlConnection conn = null;
			string sql = null;

			try
			{
				ReportBox.SelectionTabs = new int [] {5, 300};
				conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				conn.Open();

				//Abort and warn the user if they want more than three levels of stratification - they must reduce the stratifications and rerun the Providers report
				sql = "Select count(*) from report_data " +
					"where strat4 is not null or strat5 is not null  or strat6 is not null or strat7 is not null  or strat8 is not null or strat9 is not null  or strat10 is not null";
				SqlCommand cmdStrats = new SqlCommand(sql, conn);
				// Counts rows, not levels: the report stops when more than three report_data rows
				// have a value in any of strat4 to strat10. Two such rows pass. On return, the
				// finally block still closes the connection.
				if ((int)cmdStrats.ExecuteScalar() > 3)
                {
					Warn("\nComposite report handles up to three stratification levels\n\n\n");
					Warn("Please re-run Provider Report with less startifications");
					return;
				}

                Section("Provider Composite Report");
				PageCaption("Created " + DateTime.Now.ToString(), 120);

				dtComposites = new DataTable();
				
				// Distinct ids of selected composites that have at least one indicator present in
				// report_data, in id order.
				sql = "select distinct ci.composite_id " 
					+ " From report_data rd "  
					+ " Join composite_indicators ci "  
					+ "  On rd.module = ci.module and rd.indicator_number = ci.indicator_number "  
					+ " Join composites cmp On cmp.id = ci.composite_id "  
					+ " where cmp.is_selected = 'Y'"
					+ " Order by ci.composite_id";

				SqlCommand cmdComposite = new SqlCommand(sql,conn);
				sqldr = cmdComposite.ExecuteReader();

				while(sqldr.Read())
				{
					// Convert.ToInt16 throws OverflowException for ids above 32767, and the
					// general catch below reports it.
					composite compositeIndicator = new composite(Convert.ToInt16(sqldr["composite_id"]));

					dtComposite = compositeIndicator.GetComposite();

					if (dtComposite!=null)
					{
						// Merge appends the rows and adds any columns this table has that
						// dtComposites lacks, so composites with differing strat columns still
						// combine.
						dtComposites.Merge(dtComposite);
					}

				}
				// The reader is closed before ClearEmptyStrats, which opens its own connection.
				sqldr.Close();
				// If no composite table was merged, dtComposites has no strat columns; the first
				// Columns.Remove there throws, and the general catch handles it.
				ClearEmptyStrats();
				// Invoke runs the binding on the thread that owns the form's handle. When neither
				// condition holds, the table is built but never shown.
				if (this.IsHandleCreated || this.IsDisposed)
                {
					this.Invoke(new MethodInvoker(() =>
					{
						dgComposite.DataSource = dtComposites;
					}));
				}
				else
				{
					return;
				}
			}
			catch(SqlException objException)
			{
				global.Logger.ShowSQLError(sql,objException);
			}
			catch (Exception objException)
			{
				global.Logger.ShowError(objException);
			}
			finally
			{
				// The connection is closed only if it is still open, which covers both the early
				// return and the exception paths.
				if (conn != null && conn.State == System.Data.ConnectionState.Open)
					conn.Close();
			}
		}

		public override void SaveReport()
		{
			CompositeSaveFileDialog.InitialDirectory =  global.WorkingDirectory;
			// Writes only when the dialog was not cancelled and returned a non-empty name.
			if (CompositeSaveFileDialog.ShowDialog() != DialogResult.Cancel)
				if (!CompositeSaveFileDialog.FileName.Equals(""))
				{
					string strFileName = CompositeSaveFileDialog.FileName;
					saveReportToFile(strFileName);
				}
		}

		/// <summary>
		/// Exports the Composite Report.
		/// </summary>
		/// <param name="fileName">The fully qualified path and filename of the export.</param>
		public void ExportReport(string fileName)
		{
			try
			{
				// Empty or relative paths are refused. A null name throws here and ends up as a
				// message in the catch below.
				if (!fileName.Equals("") && System.IO.Path.IsPathRooted(fileName))
				{
					if (!System.IO.File.Exists(fileName))
					{
						// Creates an empty file and disposes its handle at once, which frees the
						// file for the StreamWriter in saveReportToFile.
						using (System.IO.File.Create(fileName))
						{
						}
					}

					saveReportToFile(fileName);
				}
				else
				{
					global.logMsg.Add(new LogMsg() { logType = "MessageBox", logTxt = "Please specify the file name/the directory which the report will be exported to."});
				}				
			}
			catch (Exception ex)
			{
				// Errors are not rethrown; they are queued as MessageBox log entries.
				global.logMsg.Add(new LogMsg() { logType = "MessageBox", logTxt = ex.Message});				
			}
		}

		#region saveReportToFile
		/// <summary>
		/// Writes a title, a timestamp and two blank lines, then a header of column names, then one
		/// line per row. Values are joined as they are, with no quoting, and an existing file is
		/// overwritten.
		/// </summary>
		private void saveReportToFile(string fn)
		{
			global.Logger.Log("Writing to " + fn);
			string colVals ="";
			System.IO.StreamWriter objWriter = new System.IO.StreamWriter(fn);
			bool first;

			objWriter.WriteLine("Provider Composite Report");
			objWriter.WriteLine("Created " + DateTime.Now.ToString());
			objWriter.WriteLine();
			objWriter.WriteLine();
			
			// The flag keeps a comma from being put before the first value of each line.
			first = true;
			foreach (DataColumn dcReport in dtComposites.Columns)
			{
				if (first)
				{
					colVals = dcReport.ColumnName;
					first = false;
				}
				else
				{
					colVals = colVals + "," + dcReport.ColumnName;
				}
			}
			objWriter.WriteLine(colVals);
			colVals = "";

			foreach (DataRow drReport in dtComposites.Rows)
			{
				first = true;
				foreach (DataColumn dcReport in dtComposites.Columns)
				{
					if (first)
					{
						// Columns are read by ordinal, so values follow the header order; a DBNull
						// value prints as an empty string.
						colVals = drReport[dcReport.Ordinal].ToString();
						first = false;
					}
					else
					{
						colVals = colVals + "," + drReport[dcReport.Ordinal].ToString();
					}
				}
				objWriter.WriteLine(colVals);
				colVals = "";
			}
			objWriter.Close();
		}

		#endregion

		/// <summary>
		/// A strat column is kept if at least one row has a non-empty text value in it. DBNull
		/// prints as an empty string, so a column with only nulls is dropped. For example, if only
		/// strat1 and strat2 hold values, strat3 to strat10 are removed. The columns that remain
		/// are renamed to provider stratifier group names.
		/// </summary>
		private void ClearEmptyStrats()
        {
			int strat1 = 0;
			int strat2 = 0;
			int strat3 = 0;
			int strat4 = 0;
			int strat5 = 0;
			int strat6 = 0;
			int strat7 = 0;
			int strat8 = 0;
			int strat9 = 0;
			int strat10 = 0;

            // Each row that has a value sets the matching flag to 1. Flags are only ever set, so
            // one value anywhere is enough to keep a column.
            foreach (DataRow row in dtComposites.Rows)
            {
                if (row["strat10"].ToString() != "")
                {
					strat10 = 1;
                }
                if (row["strat9"].ToString() != "")
                {
					strat9 = 1;
				}
                if (row["strat8"].ToString() != "")
                {
					strat8 = 1;
				}
                if (row["strat7"].ToString() != "")
                {
					strat7 = 1;
				}
                if (row["strat6"].ToString() != "")
                {
					strat6 = 1;
				}
                if (row["strat5"].ToString() != "")
                {
					strat5 = 1;
				}
                if (row["strat4"].ToString() != "")
                {
					strat4 = 1;
				}
                if (row["strat3"].ToString() != "")
                {
					strat3 = 1;
				}
                if (row["strat2"].ToString() != "")
                {
					strat2 = 1;
				}
                if (row["strat1"].ToString() != "")
                {
					strat1 = 1;
				}
            }

			// Columns.Remove throws if the named column is missing, so every column from strat1 to
			// strat10 must exist on the table by this point.
			if (strat10 == 0)
            {
				dtComposites.Columns.Remove("strat10");
            }
			if (strat9 == 0)
			{
				dtComposites.Columns.Remove("strat9");
			}
			if (strat8 == 0)
			{
				dtComposites.Columns.Remove("strat8");
			}
			if (strat7 == 0)
			{
				dtComposites.Columns.Remove("strat7");
			}
			if (strat6 == 0)
			{
				dtComposites.Columns.Remove("strat6");
			}
			if (strat5 == 0)
			{
				dtComposites.Columns.Remove("strat5");
			}
			if (strat4 == 0)
			{
				dtComposites.Columns.Remove("strat4");
			}
			if (strat3 == 0)
			{
				dtComposites.Columns.Remove("strat3");
			}
			if (strat2 == 0)
			{
				dtComposites.Columns.Remove("strat2");
			}
			if (strat1 == 0)
			{
				dtComposites.Columns.Remove("strat1");
			}

			SqlConnection cnx = null;
			SqlDataReader sqlReader = null;
			try
			{
				cnx = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				// StratNum is sort_order plus one. A group with sort_order 0 yields "1", so the
				// strat1 column takes that group's name.
				string sql = "select name, Cast(sort_order + 1 As varchar(3))  As StratNum  From stratifier_groups strfg " 
							 + " Join stratifiers strf On strfg.strat_id = strf.id " 
							 + " where group_target = 'Provider'" 
							 + " Order By sort_order";
				cnx.Open();
				SqlCommand cmd = new SqlCommand(sql, cnx);
				sqlReader = cmd.ExecuteReader();
				while(sqlReader.Read())
				{
					// The check skips any StratNum whose column was removed above or was renamed
					// earlier in this loop.
					if (dtComposites.Columns.Contains("strat" + sqlReader["StratNum"].ToString()))
					{
						dtComposites.Columns["strat" + sqlReader["StratNum"].ToString()].ColumnName = sqlReader["name"].ToString();
					}
				}
			}
			finally
            {
				// There is no catch here, so errors reach the handlers in ShowReport after the
				// reader and connection are closed.
				if (sqlReader != null)
					sqlReader.Close();
				if (cnx != null)
					cnx.Close();
			}
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.CompositeSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.dgComposite = new System.Windows.Forms.DataGrid();
			this.WorkArea.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgComposite)).BeginInit();
			this.SuspendLayout();
			// 
			// ReportBox
			// 
			this.ReportBox.Location = new System.Drawing.Point(3, -1);
			this.ReportBox.Size = new System.Drawing.Size(836, 99);
			// 
			// ProgressPanel
			// 
			this.ProgressPanel.Size = new System.Drawing.Size(16, 904);
			// 
			// WorkArea
			// 
			this.WorkArea.Controls.Add(this.dgComposite);
			this.WorkArea.Location = new System.Drawing.Point(16, 46);
			this.WorkArea.Size = new System.Drawing.Size(840, 554);
			this.WorkArea.Controls.SetChildIndex(this.ReportBox, 0);
			this.WorkArea.Controls.SetChildIndex(this.dgComposite, 0);
			// 
			// Banner
			// 
			this.Banner.Size = new System.Drawing.Size(1504, 46);
			// 
			// CompositeSaveFileDialog
			// 
			this.CompositeSaveFileDialog.Filter = "Comma Separated (*.csv)|*.csv|Text (*.txt)|*.txt|All Files (*.*)|*.*";
			// 
			// dgComposite
			// 
			this.dgComposite.BackgroundColor = System.Drawing.Color.WhiteSmoke;
			this.dgComposite.CaptionVisible = false;
			this.dgComposite.DataMember = "";
			this.dgComposite.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgComposite.Location = new System.Drawing.Point(0, 100);
			this.dgComposite.Name = "dgComposite";
			this.dgComposite.PreferredColumnWidth = 102;
			this.dgComposite.ReadOnly = true;
			this.dgComposite.RowHeadersVisible = false;
			this.dgComposite.Size = new System.Drawing.Size(838, 451);
			this.dgComposite.TabIndex = 4;
			// 
			// CompositeReport
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.SlateGray;
			this.ClientSize = new System.Drawing.Size(858, 632);
			this.Name = "CompositeReport";
			this.Text = "Composite Report";
			this.WorkArea.ResumeLayout(false);
			this.WorkArea.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgComposite)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		public void closeClass()
		{
			// Disposes the form and its controls through the Dispose(bool) path.
			this.Dispose(true);
		}
	}
}
