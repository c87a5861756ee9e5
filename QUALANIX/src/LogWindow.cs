/*
 * Shows the program's running log in a read-only RichTextBox, copies every line to an optional
 * append-mode log file, and keeps a list of entries in @global.logMsg. Public methods pick a
 * colour, font or tab stops for the text box, call Write, then put the previous look back. Write
 * is the common step: it records the entry, shows it unless @global.isConsole is set, and writes
 * and flushes the file when one is open. The constructor makes sure the config file exists before
 * it reads the log file name from it, and opens the file only when a name is found.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

using QUALANIX.Models;
using QUALANIX.WinQI.Common;

namespace QUALANIX
{
	/// <summary>
	/// Summary description for LogWindow.
	/// </summary>
	public class LogWindow : System.Windows.Forms.UserControl 
	{
	private RichTextBox tb;
		public StreamWriter logfile;
		private System.ComponentModel.Container components = null;
	Font myfont = new Font("Microsoft Sans Serif", 8.25f);
	Color mycolor = Color.Black;
	Font timestampFont = new Font("Courrier", 8.25f);
	Color timestampColor = Color.Teal;

	Color iAmAtColor = Color.RosyBrown;

		private string redText = @"<font color='red'>{0}</font>";
		private string blackText = @"<font color='black'>{0}</font>";
		private string purpleText = @"<font color='#800080'>{0}</font>";   //more detailed color info

		/// <summary>
		/// DateTime.MinValue marks that TimeStamp has not run yet, so the first stamp shows no
		/// elapsed time.
		/// </summary>
		DateTime lastTime = DateTime.MinValue;

	public LogWindow()
	{

			InitializeComponent();
			this.Resize += new EventHandler(LogWindow_Resize);

			tb.BackColor = Color.WhiteSmoke;
	   	tb.Font = myfont;

			boldFont = new Font(myfont, FontStyle.Bold);

			// When the config file is missing, it is copied from the default one, creating its
			// folder first, and missing values are filled in. This has to happen before
			// GetLogFilenameFromRegistry, which reads LOG_FILE from that file.
			if (!File.Exists(Global.CONFIGKEY_FILE) && File.Exists(Global.DEFAULTCONFIGKEY_FILE))
			{
				if (!Directory.Exists(Path.GetDirectoryName(Global.CONFIGKEY_FILE)))
					Directory.CreateDirectory(Path.GetDirectoryName(Global.CONFIGKEY_FILE));

				File.Copy(Global.DEFAULTCONFIGKEY_FILE, Global.CONFIGKEY_FILE);
				Global.UpdateMissingConfigValues(Global.CONFIGKEY_FILE);
			}

		    if (GetLogFilenameFromRegistry())
		    {
			    OpenLogFile();
		    }
		    else
		    {
			    Log("\n\nCan not save to a log file. Please check \"Program Options\" if you want to save logs to a log file.");
		    }
		}
   
	public string returnRTFStr()
	{
		return tb.Rtf;
	}

	private void LogWindow_Resize(object sender, EventArgs e)
	{
		tb.SetBounds(0, 0, this.Width, this.Height);
	}

	/// <summary>
	/// Holds a single saved set of tab stops, so a second SaveTabs before RestoreTabs replaces the
	/// first.
	/// </summary>
	int[] savedTabs;
	public void SaveTabs()
	{
		savedTabs = tb.SelectionTabs;
	}
	public void RestoreTabs()
	{
		if (savedTabs != null)
		{
			tb.SelectionTabs = savedTabs;
			// Cleared so that a second RestoreTabs call does nothing.
			savedTabs = null;
		}
	}
	public void SetTabs(int[] tabs)
	{
		tb.SelectionTabs = tabs;
	}

	/// <summary>
	/// Writes the time of day and the message in two tab columns at 225 and 250. From the second
	/// call on, the time since the previous call follows, e.g. "10:00:05.5:  (00:00:05)" when five
	/// seconds have passed.
	/// </summary>
	public void TimeStamp(string message)
	{
		DateTime now = System.DateTime.Now;
		this.SaveTabs();

		int[] tabs = {225, 250};
		this.SetTabs(tabs);
		string pr = now.TimeOfDay.ToString();
		if (lastTime != DateTime.MinValue)
			pr += ":  (" + now.Subtract(lastTime) + ")";
		tb.SelectionColor = Color.DarkOliveGreen;
		Write(pr + " \t " + message + "\n");
		this.RestoreTabs();
		// Taken after the write, so the next interval starts here.
		lastTime = DateTime.Now;
	}

		private bool GetLogFilenameFromRegistry()
		{
			ConfigFile.Initialize(Global.CONFIGKEY_FILE);
			string servPath = ConfigFile.GetKeyValue("LOG_FILE");

			if (servPath != null && servPath != "")
			{
				@global.LogFilename = servPath;

			     return true;
			}
			
			return false;           
		}
		  
		private void SaveLogFilenameFromRegistry()
		{
			try
			{
				ConfigFile.Initialize(Global.CONFIGKEY_FILE);
				ConfigFile.UpdateValue("LOG_FILE", @global.LogFilename);
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
		}
		
	/// <summary>
	/// Returns true only when the file was opened. Messages logged while this runs reach the text
	/// box alone, because logfile is set to null first.
	/// </summary>
	public bool OpenLogFile()
	{
			logfile = null;

			if (@global.LogFilename == null)
				return false;
			if (@global.LogFilename.Trim().Equals(""))
				return false;

		try
		{
				if (File.Exists(@global.LogFilename))
				{
					FileInfo fi;
					fi = new FileInfo(@global.LogFilename);
					// A file over MaxLogFileSizeBytes is moved to name + ".old", deleting any
					// older ".old" first, so at most one earlier copy is kept and the new log
					// starts empty.
					if (fi.Length > @global.MaxLogFileSizeBytes)
					{
						Log("Resetting log file because it is " + fi.Length + " bytes");
						string newName = @global.LogFilename + ".old";
						Log("Moving old file to " + newName);
						if (File.Exists(newName))
						{
							Log("Deleting previous version of " + newName);
							File.Delete(newName);
						}
						fi.MoveTo(newName);
					}

				}
		}
		catch (Exception ex)
		{
			Log("An error occurred while check to see if log file exists.");
			this.ShowError(ex.Message);
			// Failing the size check does not stop the open, which still runs below.
			Log("Attempting to open a new file of the same name anyway.");
		}
		try
		{
				string logDir = Path.GetDirectoryName(@global.LogFilename);
				if (!String.IsNullOrEmpty(logDir))
					Directory.CreateDirectory(logDir);
				// AppendText adds to an existing file or creates a new one.
				logfile = File.AppendText(@global.LogFilename);
			Log("\n\nStarting log file at " + System.DateTime.Now.ToString());
			return true;
		}
		catch (Exception e)
		{
			logfile = null;
			Log("Could not open log file");
			this.ShowError(e.Message);
			return false;
		}
	}
	public void StopSavingToFile()
	{
		if (logfile != null)
		{
			logfile.Close();
			logfile = null;
		}
	}
	public void ChangeLogFile(string newFilename)
	{
		StopSavingToFile();
		@global.LogFilename = newFilename;
		if (OpenLogFile())
		   SaveLogFilenameFromRegistry();
	} 

	public void Write(string text)
	{
			WriteLogMsg("Log", text);
		try
		{
			if (!@global.isConsole)
				tb.AppendText(text);

			if (logfile != null)
			{
				logfile.Write(text);
				logfile.Flush();
			}
		}
		catch
		{
		}
	}

		private void Write(string type, string text)
		{
			try
			{
				if (!@global.isConsole)
					tb.AppendText(text);

				if (logfile != null)
				{
					logfile.Write(text);
					logfile.Flush();
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Adds an entry unless its text equals the last entry's. For example, logging "Done" twice
		/// in a row stores it once. Only the text is compared, so the same text under a different
		/// type is also skipped.
		/// </summary>
		private void WriteLogMsg(string type, string text)
		{
			if (@global.logMsg.Count > 0)
			{
				LogMsg lm = @global.logMsg[@global.logMsg.Count - 1];
				if (lm.logTxt != text)
				{
					@global.logMsg.Add(new LogMsg {logType = type, logTxt = text});
				}
			}
			else
			{
				@global.logMsg.Add(new LogMsg {logType = type, logTxt = text});
			}
		}


  	public void SaveRTF(string filename)
		{
			try
			{
				tb.SaveFile(filename);      
			}
			catch(Exception E1)
			{
				@global.logMsg.Add(new LogMsg {logType = "MessageBox", logTxt = E1.Message});
			}
		}
	public void iAmAt(string message)
	{
			System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
		if (!debug.showIAmAts)
			return;

		if (!@global.isConsole)
		{
			Color prevc = tb.SelectionColor;
			tb.SelectionColor = iAmAtColor;
			Write(message + "\n");
			tb.SelectionColor = prevc;
		}
		else
		{
			Write(message + "\n");
		}
	}
	public void Log(string message)
	{
		try
		{
			System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
			// A call from another thread is posted to the text box's thread and returns before the
			// text is written.
			if (tb.InvokeRequired)
			{
				tb.BeginInvoke(new MethodInvoker(delegate { Log(message); }));
				return;
			}
			if (!@global.isConsole)
			{
				if (tb.SelectionFont!=myfont)
					tb.SelectionFont = myfont;
			}
			Write(message + "\n");
		}
		catch
		{
		}
	}
	public void LogWithTimeStamp(string message, DateTime started)
	{
		if (!@global.isConsole)
		{
			try
			{
				// SelectionFont is null when the selection holds more than one font, so myfont
				// stands in for restoring.
				Font prevf = tb.SelectionFont != null ? tb.SelectionFont : myfont;
				Color prevc = tb.SelectionColor;
				tb.SelectionColor = timestampColor;
				tb.SelectionFont = timestampFont;
				Write(DateTime.Now.ToLongTimeString());
				// The colour and font go back to their earlier values before the message, so only
				// the time shows in the timestamp look.
				tb.SelectionColor = prevc;
				tb.SelectionFont = prevf;
				Write("\t" + message + "\n");
			}
			catch
			{
			}
		}
		else
		{
			Write(DateTime.Now.ToLongTimeString());
			Write("\t" + message + "\n");
		}

	}
	public void LogWithTimeStamp(string message)
	{
		if (!@global.isConsole)
		{
			try
			{
				Font prevf = tb.SelectionFont != null ? tb.SelectionFont : myfont;
				Color prevc = tb.SelectionColor;
				tb.SelectionColor = timestampColor;
				tb.SelectionFont = timestampFont;
				Write(DateTime.Now.ToLongTimeString());
				tb.SelectionColor = prevc;
				tb.SelectionFont = prevf;
				Write("\t" + message + "\n");
			}
			catch
			{
			}
		}
		else
		{
			Write(DateTime.Now.ToLongTimeString());
			Write("\t" + message + "\n");
		}
	}
	Font boldFont;
	public void LogHeading(string message)
	{
		if (!@global.isConsole)
		{
		    tb.SelectionFont = boldFont;
			Write("\n" + message + "\n");
			tb.SelectionFont = myfont;
		}
		else
		{
			Write("\n" + message + "\n");
		}
	}
	
	/// <summary>
	/// Starts a new line before each keyword so the query reads one clause per line. Replace is
	/// case-sensitive and also matches inside longer words, e.g. "STANDARD" gets a break before
	/// "AND".
	/// </summary>
	private void ShowQueryGuts(string query)
	{
		query = query.Replace("FROM", "\nFROM");
		query = query.Replace("WHERE", "\nWHERE");
		query = query.Replace("SELECT", "\nSELECT");
		query = query.Replace("JOIN", "\nJOIN");
		query = query.Replace("AND", "\n\tAND"); //not really needed but makes equalities easier to see

		if (!@global.isConsole)
		{
			tb.SelectionColor = Color.DarkSlateBlue;
			Write(query + "\n");
			tb.SelectionColor = Color.Black;
		}
		else
		{
			Write(query + "\n");
		}
	}

	public void ShowQuery(string purpose, string query)
	{
		if (debug.showEveryQuery)
		{
			if (!@global.isConsole)
			{
				tb.SelectionColor = Color.DarkOliveGreen;
				Write("-- Query for " + purpose + "\n");
				ShowQueryGuts(query);                
			}
			else
			{
				Write("-- Query for " + purpose + "\n");

			}
		}
	}

	public void ShowSQLError(string query, SqlException sqe)
	{
		this.ShowError("Error with query: " + sqe.Message);
		ShowQueryGuts(query);
		// Frame 1 is the method that called ShowSQLError. Its line number is 0 when no debug
		// symbols are loaded.
		StackFrame sf = new StackFrame(1);
		this.ShowError("Error occurred at " + sf.GetMethod().ToString() + ", line " + sf.GetFileLineNumber());
	}

	public void ShowError(string where, string doingwhat, Exception E)
		{
		string message = "Error in " + where + ", while doing " + doingwhat + "<br/>";
		string msg = String.Format(redText, message);
		message = "\tThe following information may be useful in determining the cause of error:<br/>" +
			"\t" + E.Message;
		msg += String.Format(blackText, message);
		this.WriteLogMsg("Error", msg);

		if (!@global.isConsole)
		{
			tb.SelectionColor = Color.Red;
			Write("Error in " + where + ", while doing " + doingwhat + "\n");
			tb.SelectionColor = Color.Black;
			Write("\tThe following information may be useful in determining the cause of error:\n" +
				"\t" + E.Message);
		}
		else
		{
			Write("Error in " + where + ", while doing " + doingwhat + "\n");
			Write("\tThe following information may be useful in determining the cause of error:\n" +
				"\t" + E.Message);
		}
	}
	public void ShowError(string message)
	{
		string msg = String.Format(redText, message);
		this.WriteLogMsg("Error", msg);
		if (!@global.isConsole)
		{
			tb.SelectionColor = Color.Red;
			Write(message + "\n");
			tb.SelectionColor = Color.Black;
		}
		else
		{
			Write(message + "\n");
		}
	}
	public void ShowWarning(string message)
	{
		string msg = String.Format(purpleText, message);
		this.WriteLogMsg("Warning", msg);

		if (!@global.isConsole)
		{
			tb.SelectionColor = Color.Purple;
			Write(message + "\n");
			tb.SelectionColor = Color.Black;
		}
		else
		{
			Write(message + "\n");
		}
	}
		public void LogExceptionDetail(Exception exception)
	{
			StringBuilder builder = new StringBuilder(1024);
		// Walks the InnerException chain from outer to inner, with a dashed line between entries.
		// Each entry gives its type name, message and stack trace.
		for (Exception current = exception; current != null; current = current.InnerException)
		{
				if (@global.isConsole)
					Console.WriteLine(current == exception ? current.Message : " --> " + current.Message);

				if (current != exception)
					builder.AppendLine("--------------------------------------");
				builder.Append(current.GetType().Name);
				builder.Append(": ");
				builder.AppendLine(current.Message);
				builder.AppendLine(current.StackTrace);
			}

			string mesg = builder.ToString();
			this.WriteLogMsg("Error", mesg);

			tb.SelectionColor = Color.Red;
			Font prev = tb.SelectionFont;
			// Falls back to the current font when the lookup returns null.
			tb.SelectionFont = SystemFonts.GetFontByName("Courier New") ?? prev;
			// The text box is written directly rather than through Write, so this text is recorded
			// once, above, and the file copy is wrapped in a pre element.
			tb.AppendText(mesg);
			tb.SelectionColor = Color.Black;
			tb.SelectionFont = prev;
			if (logfile != null)
			{
				logfile.Write("<pre style=\"foreground-color: red\">");
				logfile.Write(mesg);
				logfile.WriteLine("</pre>");
				logfile.Flush();
			}
		}

	public void ShowError(string message, Exception e)
	{
		string mesg = message + "<br/>";
		string msg = String.Format(redText, mesg);
		msg += String.Format(blackText, e.ToString());
		this.WriteLogMsg("Error", msg);

		if (!@global.isConsole)
		{
			tb.SelectionColor = Color.Red;
			Write("Error " + message + "\n");
			tb.SelectionColor = Color.Black;
			Write(e.ToString());
			Write("\n\n");
		}
		else
		{
			Write("Error " + message + "\n");
			Write("\n\n");
		}
	}
	public void ShowError(Exception e)
	{
		try
		{
				// No output while the control or its text box is being disposed, and any failure
				// while logging is swallowed.
				if (this.Disposing || tb.Disposing)
					return;

			string mesg = e.ToString() + "<br/>";
			string msg = String.Format(redText, mesg);
			this.WriteLogMsg("Error", msg);

			if (!@global.isConsole)
			{
				Write("\n\n");
				tb.SelectionColor = Color.Red;
				Write(e.ToString());
				Write("\n\n");
				tb.SelectionColor = Color.Black;
			}
			else
			{
				Write("\n\n");
				Write(e.ToString());
				Write("\n\n");
			}
		}
		catch {}
	}

	/// <summary>
	/// Logs the size of each database file, then the rows, data, index and reserved space of each
	/// listed table, in tab columns at 10, 170, 240, 310 and 380.
	/// </summary>
	public void LogDbSize(SqlConnection conn, string when)
	{
		string query = null;
		SqlDataReader dr = null;
		try
		{
			this.SaveTabs();
			int[] tabs = {10, 170, 240, 310, 380};
			this.SetTabs(tabs);
			this.LogHeading("Database Sizing " + when); 

			//**************************************************************
			// DATABASE INFO
			query = "exec sp_helpfile";
			SqlCommand sumcmd = new SqlCommand(query, conn);
			// sp_helpfile returns one row for each database file, with size and filename columns.
			dr = sumcmd.ExecuteReader();
			while (dr.Read())
			{
				this.Log("\t" + dr["size"].ToString().Trim() + "\tFile: " + dr["filename"].ToString().Trim());
			}
			dr.Close();

			//**************************************************************
			// MAIN TABLE INFO
			this.Log("\nImportant Tables");
			this.Log("\tTable\tRows\tData\tIndexes\tTotal");
			string[] tableNames = {"discharge_main", "discharge_patient_id", "discharge_diagnoses",
								 "discharge_procedures", 
								 "discharge_expected", 
								 "sum_provider_keys", "sum_provider_numerator", "sum_provider_w_denominator",
								 "sum_area_keys", "sum_area_numerator", "sum_area_w_denominator", 
								 "report_data", "discharge_matching_sets"};
			foreach (string table in tableNames)
			{
				SqlCommand sumcmd2 = new SqlCommand("sp_spaceused", conn);
				sumcmd2.CommandType = CommandType.StoredProcedure;
				sumcmd2.Parameters.AddWithValue("@objname", table);
				dr = sumcmd2.ExecuteReader();
				// sp_spaceused returns a single row for the named object. When it returns none,
				// that table gets an error line and the loop goes on.
				if (dr.Read())
				{
					this.Log("\t" + table + "\t" + dr["rows"].ToString() + "\t" + dr["data"].ToString() +
						"\t" + dr["index_size"].ToString() + "\t" + dr["reserved"].ToString());
				}
				else
				{
					this.ShowError("Error getting disk space usage for " + table);
				}
				dr.Close();
		        
			}
			this.RestoreTabs();

			this.Log("\n");

		}
		catch (SqlException sqle)
		{
			// query holds the text of the last command that was set up, so the failing query is
			// the one shown.
			this.ShowQuery("Get DB Sizes", query);
			this.Log(sqle.Message);
		}
		catch (Exception E1)
		{
			this.ShowError("Recording database info", E1);
		}
	}
	
		/// <summary>
		/// Releases the components used by the control.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			// Exceptions thrown while disposing are swallowed.
			try
			{
				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
				base.Dispose( disposing );
			}
			catch
			{}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the class editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tb = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// tb
			// 
			this.tb.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.tb.BackColor = System.Drawing.Color.WhiteSmoke;
			this.tb.Location = new System.Drawing.Point(0, 0);
			this.tb.Name = "tb";
			this.tb.ReadOnly = true;
			this.tb.Size = new System.Drawing.Size(520, 312);
			this.tb.TabIndex = 0;
			this.tb.Text = "";
			// 
			// LogWindow
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.tb);
			this.Name = "LogWindow";
			this.Size = new System.Drawing.Size(520, 312);
			this.ResumeLayout(false);

		}
		#endregion
}
}
