/*
 * Final wizard screen that renders the sample drawn by WSampleRun into the inherited ReportBox
 * and, when asked to, saves it as a rich text file. ShowReport first prints one summary table per
 * sample type, giving each indicator's available cases, selected count and probability, and then
 * prints the sampled discharges with patient details, grouped by indicator. If
 * global.SampleNeedsToBeSavedTo was set by WSampleRun.SaveSample, the rendered report is saved to
 * that path and the value is cleared.
 */
using System;
using QUALANIX.WinQI.Common;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace QUALANIX
{
	public class WShowSample : QUALANIX.GDataQualityReport
	{
		public WShowSample()
		{
			InitializeComponent();
			this.helpPage = Help.View_Sample;
			// This is the last screen: Back is hidden and Next is relabelled Close.
			Buttons.BackBtn.Visible = false;
			Buttons.NextBtn.Text = "Close";
		}

		/// <summary>
		/// Builds the report with the inherited Section, Field, TableHeading and Data helpers;
		/// errors are logged and the report stops where it failed.
		/// </summary>
		protected override void ShowReport() 
		{
			SqlDataReader myReader = null;
			SqlConnection conn = null;
			string thisQuery = null;
			try 
			{
				conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				conn.Open();

				ReportBox.SelectionAlignment = HorizontalAlignment.Center;
				Section("Quality Indicators Sample");
				ReportBox.SelectionAlignment = HorizontalAlignment.Left;

				// The counts are aggregated in a subquery and left-joined, so an indicator with no
				// selected discharges still appears with a null count, shown as 0.
				thisQuery = 
					"SELECT samp.module, samp.indicator_number, samp.sample_type, ic.total_numerator, " + 
                    " ic.total_denominator, samp.sampling_probability, d.num_selected " + 
                    " FROM sample_indicators samp " + 
                    " JOIN indicators ic ON ic.module = samp.module AND ic.indicator_number = samp.indicator_number " +
                    " LEFT OUTER JOIN " + 
                    "          (SELECT module, indicator_number, sample_type, count(*) AS num_selected FROM sample_discharges " +  
                    "          GROUP BY module, indicator_number, sample_type) AS d " + 
                    "          ON d.module = samp.module AND d.indicator_number = samp.indicator_number AND d.sample_type = samp.sample_type " + 
                    " ORDER BY samp.sample_type, samp.module, samp.indicator_number ";

				SqlCommand myCommand = new SqlCommand(thisQuery, conn);
                myCommand.CommandTimeout = global.options.QueryLongTimeout;
				myReader = myCommand.ExecuteReader();

				ReportBox.SelectionTabs = new int[] {100,200,300};
				// A heading is written whenever the sample type differs from the previous row's,
				// so rows must arrive sorted by sample type, as the ORDER BY ensures.
				string prevType = "blksde";
				int tot1 = 0;
				int tot2 = 0;

				while (myReader.Read())
				{
					string thisType = (string)myReader["sample_type"];
					if (thisType != prevType) 
					{
						Field("\n" + thisType);
						prevType = thisType;
						TableHeading("Indicator\tAvailable\tSelected\tProbability %");
					}
				    int totalNum = myReader["total_numerator"] == DBNull.Value ? 0 : (int)myReader["total_numerator"];
				    int totalDenom = myReader["total_denominator"] == DBNull.Value ? 0 : (int)myReader["total_denominator"];
					// Same split as the sampling screen: Flagged Cases uses the numerator, other
					// types denominator minus numerator (12 of 50 gives 38), but a negative result
					// is not clamped here.
					int avail = (thisType == "Flagged Cases" ? totalNum : totalDenom - totalNum);
				    int nsel = myReader["num_selected"] == DBNull.Value ? 0 : (int)myReader["num_selected"];
				    float prob = (float)(double)myReader["sampling_probability"];

					tot1 += avail;
					tot2 += nsel;
					Data(
						(string)myReader["module"] + myReader["indicator_number"] + "\t" +
						avail + "\t" + nsel + "\t" + prob + "\n"
						);
				}
					
				myReader.Close();

				// Builds one label per indicator and sample type, so the loop below starts a new
				// group each time that label changes.
				thisQuery = 
					"SELECT samp.module + CAST(samp.indicator_number AS varchar(3)) + ' ' + samp.sample_type + ' (' + ind.name + ')' AS indname, " + 
                    " d.sample_id, pii.patient_id, pii.birth_date, pii.admit_date, pii.discharge_date " + 
                    " FROM sample_indicators samp " + 
                    " JOIN indicators ind ON ind.module = samp.module AND ind.indicator_number = samp.indicator_number " + 
                    " JOIN sample_discharges d ON d.module = samp.module AND d.indicator_number = samp.indicator_number AND d.sample_type = samp.sample_type " + 
                    " LEFT OUTER JOIN discharge_patient_id pii ON pii.row_number = d.row_number " + 
                    " ORDER BY samp.sample_type, ind.module, ind.indicator_number, " + 
                    " d.sample_id ";

				myCommand = new SqlCommand(thisQuery, conn);
                myCommand.CommandTimeout = global.options.QueryLongTimeout;
				myReader = myCommand.ExecuteReader();

				// Reset so the first discharge row starts a new group.
				prevType = "qzwvk";
				var defaultTabs = new int[] {15,100,180,260,340 };

				ReportBox.SelectionTabs = defaultTabs;
				while (myReader.Read())
				{
					var indValue = (string)myReader["indname"];
					if (indValue != prevType) 
					{
						Field("\n" + indValue);
						prevType = indValue;
						TableHeading("\tSample ID\tPatient ID\tBirth Date\tAdmit Date\tDischarge Date");
					}
					var sampleId = (string)myReader["sample_id"];
					// Null dates become null strings, which concatenate as empty text in the row.
					string birthDate = myReader["birth_date"] == DBNull.Value ? null : ((DateTime) myReader["birth_date"])
						.ToShortDateString();
                    string admitDate = myReader["admit_date"] == DBNull.Value ? null : ((DateTime) myReader["admit_date"])
						.ToShortDateString();
					string dischargeDate = myReader["discharge_date"] == DBNull.Value ? null : ((DateTime) myReader["discharge_date"])
						.ToShortDateString();
					string patientId = myReader["patient_id"].ToString();

					Data("\t" + sampleId + "\t" + patientId + "\t" + birthDate + "\t" + admitDate + "\t" +
					    dischargeDate + "\n");
				}
					
			    myReader.Close();

				// Cleared after saving so that a later call to ShowReport does not save again
				// unless WSampleRun sets a new path.
				if (global.SampleNeedsToBeSavedTo != null) 
				{
					this.ReportBox.SaveFile(global.SampleNeedsToBeSavedTo);
					global.Logger.Log("Saved sample to " + global.SampleNeedsToBeSavedTo);
					global.SampleNeedsToBeSavedTo = null;
				}
			}
			catch (SqlException err)
			{
                global.Logger.ShowQuery("Getting sample results",thisQuery);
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
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // WorkArea
            // 
            this.WorkArea.Size = new System.Drawing.Size(712, 554);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(1504, 46);
            // 
            // WShowSample
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(858, 632);
            this.Name = "WShowSample";
            this.Text = "Data Mapping Quick Check";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
