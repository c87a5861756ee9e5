/*
 * Wizard screen that lists each indicator with a positive sampling probability, lets the user edit
 * its sample ID prefix, randomly selects discharges into sample_discharges and writes the results
 * to a text file. Setup runs from the constructor and builds one row of controls per indicator,
 * keeping each Indicator in Indicators and its prefix TextBox in IndPrefixes. When the user moves
 * on, CompleteScreen requires a valid .txt filename, runs RunSample once (tracked by
 * global.SampleHasBeenRun), then calls SaveSample. SaveSample may also set
 * global.SampleNeedsToBeSavedTo, the path a later screen uses to save an RTF report.
 */
using System;
using QUALANIX.WinQI.Common;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.Linq;

namespace QUALANIX
{
	public class WSampleRun : QUALANIX.GWizardScreen
	{
		private System.Windows.Forms.Label WindowTitle;
        private System.Windows.Forms.Panel IndicatorPanel;
		private System.Windows.Forms.Label HeadingExpected;
		private System.Windows.Forms.Label HeadingProb;
		private System.Windows.Forms.Label HeadingCases;
		private System.Windows.Forms.Label HeadingIndicator;
		private System.Windows.Forms.Label HeadingPrefix;
		private System.Windows.Forms.Label LabelInstructions;
        private CheckBox CreateRTFFile;
        private Button FileBrowseButton;
        private TextBox Filename;
        private Label LabelSampleData;
        private System.ComponentModel.IContainer components;
        private Label DataFileNote;
        /// <summary>
        /// Vertical distance in pixels between the rows of controls that Setup adds to
        /// IndicatorPanel.
        /// </summary>
        int rowspacing = 23;
        /// <summary>
        /// Maps each Indicator built in Setup to the TextBox holding its prefix, so RunSample can
        /// read whatever the user typed there.
        /// </summary>
        Hashtable IndPrefixes = new Hashtable();
        /// <summary>
        /// Indicators in the order Setup read them (sample type, module, indicator number);
        /// RunSample samples them in this order.
        /// </summary>
        ArrayList Indicators = new ArrayList();

		public WSampleRun()
		{
			InitializeComponent();
			// Next stays disabled until ValidFilename accepts the text in Filename; the
			// TextChanged handler and the browse button re-enable it.
			Buttons.NextBtn.Enabled = false;
		    Filename.TextChanged += Filename_TextChanged;
		    // Defaults to also producing the RTF report; SaveSample only sets
		    // global.SampleNeedsToBeSavedTo when this stays checked.
		    CreateRTFFile.Checked = true;
			this.helpPage = Help.Run_Sample;
			// Runs the database query that builds the indicator rows; on failure the error is
			// logged and the panel is left with whatever rows were added before the failure.
			Setup();
    }

        private void Filename_TextChanged(object sender, EventArgs e)
        {
            Buttons.NextBtn.Enabled = ValidFilename();
        }

        /// <summary>
        /// Reads every indicator with sampling_probability above zero and adds one row to
        /// IndicatorPanel: prefix TextBox, indicator name, available cases, probability and
        /// expected cases, each lined up under the matching heading label.
        /// </summary>
        public void Setup()
	{
			SqlConnection myConnection = null;
			string thisQuery = null;
			SqlDataReader myReader = null;
			try 
			{

				myConnection = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				myConnection.Open();

				thisQuery =
					"SELECT sample_id_prefix, sampling_probability, samp.module, samp.indicator_number, " + 
                    " samp.sample_type, ic.total_numerator, ic.total_denominator " + 
                    " FROM sample_indicators samp " + 
                    " JOIN indicators ic ON ic.module = samp.module AND ic.indicator_number = samp.indicator_number " +
                    " WHERE sampling_probability > 0 " + 
                    " ORDER BY samp.sample_type, samp.module, samp.indicator_number ";

				SqlCommand myCommand = new SqlCommand(thisQuery, myConnection);
                myCommand.CommandTimeout = global.options.QueryShortTimeout;
				myReader = myCommand.ExecuteReader();
				// Rows start 3 pixels below the top of the panel and move down by rowspacing (23)
				// each, so the third row sits at y = 49.
				int yIndex = 3;
			    // Index into the alphabet for indicators with no stored prefix; it only advances
			    // when a default is used.
			    int prefixCount = 0;
			    string defaultprefix = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

			    while (myReader.Read())
				{
					Label tb = new Label();
					Label pb = new Label();
					Label lb = new Label();
					Label nb = new Label();
					TextBox pfb = new TextBox();
					
					tb.Location = new Point(HeadingExpected.Location.X,yIndex);
					pb.Location = new Point(HeadingProb.Location.X,yIndex);
					lb.Location = new Point(HeadingCases.Location.X,yIndex);
					nb.Location = new Point(HeadingIndicator.Location.X,yIndex);
					pfb.Location = new Point(HeadingPrefix.Location.X,yIndex);

					nb.Size = HeadingIndicator.Size;
					pfb.Size = new Size(HeadingPrefix.Size.Width - 40, pfb.Size.Height);

					// Setting Parent adds the control to IndicatorPanel, whose AutoScroll lets
					// long lists scroll.
					tb.Parent = IndicatorPanel;
					pb.Parent = IndicatorPanel;
					lb.Parent = IndicatorPanel;
					nb.Parent = IndicatorPanel;
					pfb.Parent = IndicatorPanel;

					string thisType = (string)myReader["sample_type"];
				    int totalNum = myReader["total_numerator"] == DBNull.Value ? 0 : (int)myReader["total_numerator"];
				    int totalDenom = myReader["total_denominator"] == DBNull.Value ? 0 : (int)myReader["total_denominator"];
					// Flagged Cases draw from the numerator; every other sample type draws from
					// the denominator minus the numerator. With numerator 12 and denominator 50,
					// Flagged Cases gives 12 and any other type gives 38. A null total counts as
					// 0.
					int available = (thisType == "Flagged Cases" ? totalNum : totalDenom - totalNum);
				    // A numerator larger than the denominator would give a negative count; it is
				    // logged with the values involved and then clamped to 0.
				    if (available < 0)
				    {
				        global.Logger.ShowError(@"Constant: ""Flagged Cases"", value = """ + thisType + @"""");
				        global.Logger.ShowError(@"Error, calculated negative avail.  Num: " + totalNum + @", den: " + totalDenom +
				                                @", Set = """ + thisType + @""", Avail = " + available + " is flagged = " +
				                                (thisType == "Flagged Cases").ToString());
				        available = 0;
				    }

					float prob = (float)(double)myReader["sampling_probability"];
					// Probability is a percentage, so 20 with 38 available gives 7.6, which
					// Convert.ToInt32 rounds to 8 expected cases; it rounds halves to even, so 2.5
					// becomes 2.
					int cases = Convert.ToInt32(prob * available / 100.0f);
					// A stored prefix is kept; otherwise the next letter of the alphabet is used,
					// so the first two indicators without a prefix get A and B.
					string prefix = (myReader["sample_id_prefix"] != DBNull.Value ? (string)myReader["sample_id_prefix"] : defaultprefix[prefixCount++].ToString());
                    // Wraps the index back to 0 after Z, so the 27th default prefix is A again.
                    prefixCount %= defaultprefix.Length;
					string moduleLetter = (string)myReader["module"];

					Indicator i = new Indicator((short) myReader["indicator_number"], moduleLetter, prob, thisType, available);

					tb.Text = cases.ToString();
					pb.Text = prob.ToString();
					lb.Text = available.ToString();
					nb.Text = (string)myReader["module"] + myReader["indicator_number"] + " - " + thisType;
					pfb.Text = prefix;
					// Links the indicator to its prefix box; RunSample reads the box text through
					// this entry.
					IndPrefixes[i] = pfb;
					Indicators.Add(i);
					yIndex += rowspacing;
				}
					
				myReader.Close();
			}
			catch (SqlException err)
			{
			    // For database errors the query text is shown along with the error.
			    global.Logger.ShowQuery(string.Empty,thisQuery);
				global.Logger.ShowError(err);
                return;
            }
			catch (Exception err) 
			{
				global.Logger.ShowError(err);
                return;
            }
            finally
            {
                // Closes the connection whenever it was left open, including after the early
                // returns in the catch blocks.
                if (myConnection != null && myConnection.State != ConnectionState.Closed)
                {
                    myConnection.Close();
                }
            }
		}
		
		/// <summary>
		/// Stops without advancing if the filename is invalid or sampling failed; otherwise it
		/// saves the results file and moves on.
		/// </summary>
		public override void CompleteScreen() 
		{
			global.Logger.iAmAt("SampleConfirm.CompleteScreen()");
		    if (!ValidFilename())
		    {
                MessageBox.Show("You must enter a valid filename before continuing.");
		        return;
		    }

            // The sample is drawn only once; if it has already succeeded, returning to this screen
            // only rewrites the file.
            if (!global.SampleHasBeenRun)
                RunSample();

			// RunSample leaves the flag false on any failure, so this check stops the wizard after
			// an error.
			if (!global.SampleHasBeenRun) 
			{
				global.Logger.ShowError("There was an error running the sample.  Cannot go to the next screen.");
				return;
			}

            // Its result is not checked, so a failure to write the file still leads to the next
            // screen once the error has been shown.
            SaveSample();

			base.CompleteScreen();
		}

		/// <summary>
		/// Clears sample_discharges, then for each indicator stores the edited prefix in
		/// sample_indicators and inserts a random selection of matching discharges, setting
		/// global.SampleHasBeenRun only if every step succeeds.
		/// </summary>
		private void RunSample()
		{
			global.Logger.LogHeading("Running Sample");
			SqlConnection myConnection = null;
			SqlCommand myCommand = null;
			string thisQuery = null;
			try 
			{
				myConnection = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				myConnection.Open();

				// Removes every earlier sample before a new one is drawn, so sample_discharges
				// only holds rows from this run.
				thisQuery = "DELETE sample_discharges";
				SqlCommand delCommand = new SqlCommand(thisQuery, myConnection);
				delCommand.ExecuteNonQuery();

				// Cleared right after the delete so that an exception in a later step leaves the
				// flag false and CompleteScreen refuses to advance.
				global.SampleHasBeenRun = false;

				// One parameterized UPDATE is reused for every indicator by changing parameter
				// values each time through the loop.
				thisQuery = "UPDATE sample_indicators SET sample_id_prefix = @prefix" +
					" WHERE module = @mod AND indicator_number = @ind AND sample_type = @samp";
				myCommand = new SqlCommand(thisQuery, myConnection);
                myCommand.CommandTimeout = global.options.QueryShortTimeout;
				SqlParameter indParam = new SqlParameter("@ind", SqlDbType.SmallInt);
				SqlParameter modParam = new SqlParameter("@mod", SqlDbType.VarChar, 3);
				SqlParameter sampParam = new SqlParameter("@samp", SqlDbType.VarChar, 20);
				SqlParameter prefixParam = new SqlParameter("@prefix", SqlDbType.VarChar, 10);
				myCommand.Parameters.Add(indParam);
				myCommand.Parameters.Add(modParam);
				myCommand.Parameters.Add(prefixParam);
				myCommand.Parameters.Add(sampParam);

				foreach (Indicator i in Indicators)
				{
					string prefix = ((TextBox)IndPrefixes[i]).Text;
					// Blank or padded prefixes are stored as trimmed text.
					if (prefix == null)
						prefix = "";
					prefix = prefix.Trim();
					modParam.Value = i.module;
					sampParam.Value = i.sampleType;
					indParam.Value = i.indicatorNumber;
					prefixParam.Value = prefix;
					// The prefix must be saved before the INSERT below, because the INSERT builds
					// sample_id from sample_id_prefix read from sample_indicators.
					myCommand.ExecuteNonQuery();

					/* Quick record selection operates on the following principle.  A GUID is generated for
					 * each record.  Its last four bytes are converted to an integer.  An expression is used to
					 * convert the integer to a value from 0 to 1 million.  If this value is less than the sampling
					 * probability times 10000, the record is included in the sample.  Therefore a sampling probability
					 * of 20% will result in the probability of a record being included = .2.  One caveat: due to
					 * randomness, the actual probability may not be exactly as expected for small record sets.
					 * The number of rows actually selected is logged as feedback.
					 */
					thisQuery = "INSERT INTO sample_discharges (row_number, module, indicator_number, sample_type, sample_id) " + 
						"SELECT dm.row_number, @mod, @ind, @samp, " + 
						" sample_id_prefix + cast(ABS(CAST(CAST(NEWID() AS VARBINARY) AS INT) + sign(row_number)) % 10000 as varchar(6)) " + 
						" FROM discharge_main dm " +
						" CROSS JOIN sample_indicators samp " + 
						" WHERE dm." + 
						i.module + i.indicatorNumber + " = " + 
						(i.sampleType == "Flagged Cases" ? " 1 " : " 0 ") + 
						" AND samp.module = @mod AND samp.indicator_number = @ind AND samp.sample_type = @samp " + 
						" AND ABS(CAST(CAST(NEWID() AS VARBINARY) AS INT) " + 
						" + sign(row_number) -1 ) % 1000000 < sampling_probability * 10000 ";

					global.Logger.ShowQuery("Sampling query",thisQuery);
				    var samplecmd = new SqlCommand(thisQuery, myConnection);
				    // Sampling uses the long timeout because it scans discharge_main, while the
				    // prefix update above uses the short one.
				    samplecmd.CommandTimeout = global.options.QueryLongTimeout;
				    samplecmd.Parameters.Add(new SqlParameter("@mod", SqlDbType.VarChar, 3) { Value = i.module });
				    samplecmd.Parameters.Add(new SqlParameter("@ind", SqlDbType.SmallInt) { Value = i.indicatorNumber });
				    samplecmd.Parameters.Add(new SqlParameter("@samp", SqlDbType.VarChar, 20) { Value = i.sampleType });
				    // ExecuteNonQuery returns the number of inserted rows, which is the actual
				    // sample size logged next to the expected count shown on screen.
				    int count = samplecmd.ExecuteNonQuery();
					global.Logger.Log("Selected " + count + " for " + i.module + i.indicatorNumber + " " + i.sampleType);
				}

				// Reached only after every indicator has been sampled without an exception.
				global.SampleHasBeenRun = true;
			}
			catch (SqlException err)
			{
				global.Logger.ShowQuery("Sampling",thisQuery);
				global.Logger.ShowError(err);
                return;
			}
			catch (Exception err) 
			{
				global.Logger.ShowError(err);
                return;
			}
            finally
            {
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Returns true only for a path with no invalid characters, an extension of exactly ".txt"
        /// (".TXT" fails), an existing directory and, if the file exists, one that is not
        /// read-only; any exception, such as FileInfo rejecting an empty string, gives false.
        /// </summary>
        private bool ValidFilename()
        {
            try
            {
                string fn = Filename.Text;
                if (Path.GetInvalidPathChars().Any(c => fn.Contains(c)))
                {
                    // Clearing the text raises TextChanged again, which runs this check on the
                    // empty string and keeps Next disabled.
                    Filename.Text = "";
                    return false; 
                }
                FileInfo fi = new FileInfo(fn);
                if (fi.Extension != ".txt") return false;
                if (!Directory.Exists(fi.DirectoryName)) return false;
                if (fi.Exists && fi.IsReadOnly) return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens a save dialog starting at the working directory with qi_sample.txt and a .txt
        /// filter; a chosen name is put in Filename and re-validated.
        /// </summary>
        private void FileBrowseButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = "qi_sample.txt";
                dlg.InitialDirectory = global.WorkingDirectory;
                dlg.Filter = "Text Files (*.txt) | *.txt";
                if(dlg.ShowDialog() != DialogResult.Cancel)
                {
                    if (!dlg.FileName.Equals(""))
                    {
                        Filename.Text = dlg.FileName;
                        Buttons.NextBtn.Enabled = ValidFilename();
                    }
                }
            }
            catch (IOException err)
            {
                global.Logger.ShowError(err);
            }
            catch (Exception err)
            {
                global.Logger.ShowError(err);
            }
        }

        /// <summary>
        /// Writes a header, a comma-separated summary row per indicator and a detail row per
        /// sampled discharge to the chosen file; returns false after logging any error.
        /// </summary>
        private bool SaveSample()
        {
            SqlConnection myConnection = null;
            string query = null;
            SqlDataReader myReader = null;

            try
            {
                global.Logger.iAmAt("Save Sample");
                FileInfo thisfile = new FileInfo(Filename.Text.Trim());
                // Swaps the extension, so C:\work\qi_sample.txt becomes C:\work\qi_sample.rtf; the
                // RTF itself is written by whichever screen reads global.SampleNeedsToBeSavedTo.
                string newname = thisfile.FullName.Replace(thisfile.Extension, ".rtf");
                if(CreateRTFFile.Checked) global.SampleNeedsToBeSavedTo = newname;
                global.Logger.Log("Sample file name: " + thisfile.Name + ", extension: " + thisfile.Extension + ", rtf: " + newname);

                // Creates or overwrites the text file before the database is queried.
                StreamWriter sr = new StreamWriter(Filename.Text.Trim());
                sr.WriteLine("Quality Indicators Sample Wizard Results");
                sr.WriteLine("Created " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                sr.WriteLine("Currently loaded file: " + global.options.LoadedInputFilename);
                sr.WriteLine("Total records " + global.options.LoadedRows);
                sr.WriteLine();
                sr.WriteLine();

                myConnection = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                myConnection.Open();

                // The inner join with sample_discharges means an indicator that had no cases
                // selected gets no summary line.
                query = 
                    "SELECT  si.module, si.indicator_number, si.sample_type, si.sample_id_prefix, si.sampling_probability, " + 
                    " ind.total_numerator, ind.total_denominator, count(*) as sampled_cases " + 
                    " FROM sample_indicators si " + 
                    " JOIN indicators ind ON ind.module = si.module AND ind.indicator_number = si.indicator_number " + 
                    " JOIN sample_discharges sd ON sd.module = si.module AND sd.indicator_number = si.indicator_number AND sd.sample_type = si.sample_type " + 
                    " GROUP BY " +
                    "  si.module, si.indicator_number, si.sample_type, si.sample_id_prefix, si.sampling_probability, ind.total_numerator, ind.total_denominator " + 
                    " order by 1, 2, 3 ";
                SqlCommand myCommand = new SqlCommand(query, myConnection);
                myReader = myCommand.ExecuteReader();

                sr.WriteLine("Module,Indicator Number,Sample Type,Prefix,Total Numerator,Total Denominator,Probability,Actual Count");

                while(myReader.Read())
                {
                    sr.WriteLine(
                        myReader["module"] + "," +
                        myReader["indicator_number"] + "," +
                        myReader["sample_type"] + "," +
                        (myReader["sample_id_prefix"] != DBNull.Value ? (string)myReader["sample_id_prefix"] : "") + "," +
                        (myReader["total_numerator"] != DBNull.Value ? myReader["total_numerator"].ToString() : "") + "," +
                        (myReader["total_denominator"] != DBNull.Value ? myReader["total_denominator"].ToString() : "") + "," +
                        myReader["sampling_probability"] + "," + 
                        myReader["sampled_cases"]
                        );
                }
                myReader.Close();

                query = 
                    "SELECT samp.module, samp.indicator_number, samp.sample_type,  d.sample_id, pii.patient_id, pii.birth_date, pii.admit_date, pii.discharge_date " + 
                    " FROM sample_indicators samp " + 
                    " JOIN indicators ind ON ind.module = samp.module AND ind.indicator_number = samp.indicator_number " + 
                    " JOIN sample_discharges d ON d.module = samp.module AND d.indicator_number = samp.indicator_number AND d.sample_type = samp.sample_type " + 
                    " LEFT OUTER JOIN discharge_patient_id pii ON pii.row_number = d.row_number " + 
                    " ORDER BY samp.sample_type, ind.module, ind.indicator_number,  d.sample_id ";
                SqlCommand myCommand2 = new SqlCommand(query, myConnection);
                myReader = myCommand2.ExecuteReader();

                sr.WriteLine();
                sr.WriteLine();
                sr.WriteLine("Module,Indicator Number,Sample Type,Sample Id,Patient Id,Birth Date,Admit Date,Discharge Date");

                while(myReader.Read())
                {
                    sr.WriteLine(
                        myReader["module"] + "," +
                        myReader["indicator_number"] + "," +
                        myReader["sample_type"] + "," +
                        (myReader["sample_id"] != DBNull.Value ? myReader["sample_id"] : "") + "," +
                        (myReader["patient_id"] != DBNull.Value ? myReader["patient_id"] : "") + "," +
                        (myReader["birth_date"] != DBNull.Value ? myReader["birth_date"] : "") + "," +
                        (myReader["admit_date"] != DBNull.Value ? myReader["admit_date"] : "") + "," +
                        (myReader["discharge_date"] != DBNull.Value ? myReader["discharge_date"] : "")
                        );
                }
                myReader.Close();

                // The writer is only closed on this success path.
                sr.Close();
                return true;
            }
            catch (SqlException err)
            {
                global.Logger.ShowSQLError(query, err);
                return false;
            }
            catch (Exception err)
            {
                global.Logger.ShowError(err);
                return false;
            }
            finally
            {
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }
        /// <summary>
        /// Disposes the designer-created component container before the base class cleans up.
        /// </summary>
        protected override void Dispose( bool disposing )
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

		#region Windows Form Designer generated code
        /// <summary>
        /// Designer layout: the heading labels set the X positions that Setup uses for each column
        /// of indicator rows.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WSampleRun));
            this.WindowTitle = new System.Windows.Forms.Label();
            this.IndicatorPanel = new System.Windows.Forms.Panel();
            this.HeadingIndicator = new System.Windows.Forms.Label();
            this.HeadingCases = new System.Windows.Forms.Label();
            this.HeadingProb = new System.Windows.Forms.Label();
            this.HeadingExpected = new System.Windows.Forms.Label();
            this.HeadingPrefix = new System.Windows.Forms.Label();
            this.LabelInstructions = new System.Windows.Forms.Label();
            this.LabelSampleData = new System.Windows.Forms.Label();
            this.Filename = new System.Windows.Forms.TextBox();
            this.FileBrowseButton = new System.Windows.Forms.Button();
            this.CreateRTFFile = new System.Windows.Forms.CheckBox();
            this.DataFileNote = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(152, 492);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.DataFileNote);
            this.WorkArea.Controls.Add(this.CreateRTFFile);
            this.WorkArea.Controls.Add(this.FileBrowseButton);
            this.WorkArea.Controls.Add(this.Filename);
            this.WorkArea.Controls.Add(this.LabelSampleData);
            this.WorkArea.Controls.Add(this.LabelInstructions);
            this.WorkArea.Controls.Add(this.HeadingPrefix);
            this.WorkArea.Controls.Add(this.HeadingExpected);
            this.WorkArea.Controls.Add(this.HeadingProb);
            this.WorkArea.Controls.Add(this.HeadingCases);
            this.WorkArea.Controls.Add(this.HeadingIndicator);
            this.WorkArea.Controls.Add(this.IndicatorPanel);
            this.WorkArea.Controls.Add(this.WindowTitle);
            this.WorkArea.Location = new System.Drawing.Point(150, 46);
            this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
            this.WorkArea.Size = new System.Drawing.Size(600, 494);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 540);
            this.Buttons.Size = new System.Drawing.Size(750, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(956, 46);
            // 
            // WindowTitle
            // 
            this.WindowTitle.AutoSize = true;
            this.WindowTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WindowTitle.Location = new System.Drawing.Point(244, 11);
            this.WindowTitle.Name = "WindowTitle";
            this.WindowTitle.Size = new System.Drawing.Size(107, 20);
            this.WindowTitle.TabIndex = 0;
            this.WindowTitle.Text = "Run Sample";
            // 
            // IndicatorPanel
            // 
            this.IndicatorPanel.AutoScroll = true;
            this.IndicatorPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IndicatorPanel.Location = new System.Drawing.Point(1, 158);
            this.IndicatorPanel.Name = "IndicatorPanel";
            this.IndicatorPanel.Size = new System.Drawing.Size(598, 210);
            this.IndicatorPanel.TabIndex = 1;
            // 
            // HeadingIndicator
            // 
            this.HeadingIndicator.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingIndicator.Location = new System.Drawing.Point(100, 132);
            this.HeadingIndicator.Name = "HeadingIndicator";
            this.HeadingIndicator.Size = new System.Drawing.Size(168, 23);
            this.HeadingIndicator.TabIndex = 2;
            this.HeadingIndicator.Text = "Indicator";
            // 
            // HeadingCases
            // 
            this.HeadingCases.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingCases.Location = new System.Drawing.Point(274, 132);
            this.HeadingCases.Name = "HeadingCases";
            this.HeadingCases.Size = new System.Drawing.Size(59, 23);
            this.HeadingCases.TabIndex = 3;
            this.HeadingCases.Text = "Cases";
            // 
            // HeadingProb
            // 
            this.HeadingProb.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingProb.Location = new System.Drawing.Point(362, 121);
            this.HeadingProb.Name = "HeadingProb";
            this.HeadingProb.Size = new System.Drawing.Size(90, 34);
            this.HeadingProb.TabIndex = 4;
            this.HeadingProb.Text = "Selection Probability";
            // 
            // HeadingExpected
            // 
            this.HeadingExpected.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingExpected.Location = new System.Drawing.Point(484, 121);
            this.HeadingExpected.Name = "HeadingExpected";
            this.HeadingExpected.Size = new System.Drawing.Size(90, 34);
            this.HeadingExpected.TabIndex = 5;
            this.HeadingExpected.Text = "Expected Cases";
            // 
            // HeadingPrefix
            // 
            this.HeadingPrefix.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingPrefix.Location = new System.Drawing.Point(17, 121);
            this.HeadingPrefix.Name = "HeadingPrefix";
            this.HeadingPrefix.Size = new System.Drawing.Size(77, 34);
            this.HeadingPrefix.TabIndex = 6;
            this.HeadingPrefix.Text = "Sample ID Prefix";
            // 
            // LabelInstructions
            // 
            this.LabelInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelInstructions.Location = new System.Drawing.Point(7, 46);
            this.LabelInstructions.Name = "LabelInstructions";
            this.LabelInstructions.Size = new System.Drawing.Size(580, 61);
            this.LabelInstructions.TabIndex = 7;
            this.LabelInstructions.Text = resources.GetString("LabelInstructions.Text");
            // 
            // LabelSampleData
            // 
            this.LabelSampleData.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelSampleData.Location = new System.Drawing.Point(7, 401);
            this.LabelSampleData.Name = "LabelSampleData";
            this.LabelSampleData.Size = new System.Drawing.Size(168, 23);
            this.LabelSampleData.TabIndex = 8;
            this.LabelSampleData.Text = "Sample Data File:";
            // 
            // Filename
            // 
            this.Filename.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Filename.Location = new System.Drawing.Point(198, 398);
            this.Filename.Name = "Filename";
            this.Filename.Size = new System.Drawing.Size(223, 21);
            this.Filename.TabIndex = 9;
            // 
            // FileBrowseButton
            // 
            this.FileBrowseButton.Location = new System.Drawing.Point(468, 396);
            this.FileBrowseButton.Name = "FileBrowseButton";
            this.FileBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.FileBrowseButton.TabIndex = 10;
            this.FileBrowseButton.Text = "Browse...";
            this.FileBrowseButton.UseVisualStyleBackColor = true;
            this.FileBrowseButton.Click += new System.EventHandler(this.FileBrowseButton_Click);
            // 
            // CreateRTFFile
            // 
            this.CreateRTFFile.AutoSize = true;
            this.CreateRTFFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CreateRTFFile.Location = new System.Drawing.Point(10, 458);
            this.CreateRTFFile.Name = "CreateRTFFile";
            this.CreateRTFFile.Size = new System.Drawing.Size(415, 20);
            this.CreateRTFFile.TabIndex = 11;
            this.CreateRTFFile.Text = "Save Formatted (RTF) Sample Report in addition to the text report";
            this.CreateRTFFile.UseVisualStyleBackColor = true;
            // 
            // DataFileNote
            // 
            this.DataFileNote.AutoSize = true;
            this.DataFileNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DataFileNote.Location = new System.Drawing.Point(7, 431);
            this.DataFileNote.Name = "DataFileNote";
            this.DataFileNote.Size = new System.Drawing.Size(565, 15);
            this.DataFileNote.TabIndex = 12;
            this.DataFileNote.Text = "You must provide a valid text (.txt) filename before you are allowed to click Nex" +
    "t to generate the sample.";
            // 
            // WSampleRun
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(750, 572);
            this.Name = "WSampleRun";
            this.Text = "Run Sample";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
