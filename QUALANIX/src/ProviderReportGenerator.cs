/*
 * Runs the provider report as a sequence of steps on one SQL Server connection: clear old report
 * rows, load indicator definitions, insert summary rows into report_data, and optionally reshape
 * them into a columnar report. BuildProviderReports reads the Provider stratifier rows and turns
 * each one into a SELECT column and, when needed, a lookup-table join. It then runs one
 * INSERT…SELECT per provider indicator, grouped by those columns. After the loop it adds total
 * rows and rates and numbers the rows. CalcComposites derives weighted composite rows from
 * report_data rows that are already stored. Progress labels and the spinner are updated between
 * steps, and cancellation is checked before database work.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using QUALANIX;  // for Debug

namespace QUALANIX
{
	/// <summary>
	/// Provider report class that creates the provider report by indicator / stratifier
	/// </summary>
	public class ProviderReportGenerator : GReportGenerator
	{
		public ProviderReportGenerator()
		{	}

		/// <summary>
		/// The steps share state on this object: indicators is filled by GetIndicators and then
		/// read by BuildProviderReports, so the order of calls here must stay as it is. Each step
		/// increments currentStep before it starts.
		/// </summary>
		protected override void Run()
		{
			currentStep = 0;
			this.Buttons.NextBtn.Enabled = false;

			SqlConnection conn = new SqlConnection( 
								global.ExtractStringFromSS(global.dbSecureConnString) );

			try
			{
				// If the connection cannot be opened, the error is shown, the spinner stops and
				// Run returns at once. The Next button stays disabled in that case.
				conn.Open();
			}
			catch (SqlException ex)
			{
				global.Logger.ShowError("Connecting to the database", ex);
				SpinStop();
				return;
			}

			ShowReport.Text = "Clearing Previous Report";
			ClearOldReports(conn);

			// Populate the indicators list
			currentStep++;
			ShowReport.Text =  "Getting Indicator Defs";
			indicators = GetIndicators(conn);

			currentStep++;
			this.ShowReport.Text = "Building Provider Report";
			// Errors inside this step are shown and logged there and do not end Run, so the later
			// steps still run on the same connection.
			BuildProviderReports(conn);

			currentStep++;
			Report curRep;
			// curRep may be null, and then the columnar summary is skipped.
			curRep = GetReports(conn);

			if (curRep != null && curRep.indicatorsAsColumns) {
				ShowStatus.Text =  "Summarizing Into Columnar Report";
				SummarizeIntoColumnarReport(conn, curRep);
			}

			currentStep++;
			ShowReport.Text = "Completed";
			ShowStratifiers.Text = "-";
			ShowStatus.Text = "-";
			ShowIndicator.Text = "-";
			this.ShowIndicatorProgress.Text = "-";
			SpinStop();
			// Next is enabled again only after every step has returned.
			Buttons.NextBtn.Enabled = true;

			if(conn != null && conn.State == ConnectionState.Open)
			{
				conn.Close();
			}

			// In batch mode the form closes itself with DialogResult.Yes, so the run ends without
			// the user pressing a button.
			if(global.BatchMode)
			{
				this.DialogResult = DialogResult.Yes;
				this.Close();
			}
		}

		/// <summary>
		/// Populates the report_data table with one summary insert per provider indicator,
		/// grouped by the selected Provider stratifiers.
		/// </summary>
		private void BuildProviderReports( SqlConnection conn )
		{
            SqlDataReader rdr = null;
			string query = null;
			int ret;
			Boolean useSelectedDischargeQtr = false, useSelectedHospitalId = false;

			if (CancelPressed) return; // Required to avoid zombie thread

			try
			{
				// Reopens the connection if it is not open, so the method can also be called with
				// a closed connection.
				if (conn.State != ConnectionState.Open)
					conn.Open();
								
				Spin();

				// Now do one summary query for every indicator
				this.cur_indicator = 0;

				this.ShowIndicatorProgress.Text = "0 / " + indicators.Count;

				global.Logger.Log("Provider indicators: " + indicators.Count);
				// These counts are larger than zero when some quarters or hospitals are
				// deselected. They are only logged; the INSERT below filters with
				// is_selected_provider = 'Y' and is_selected = 'Y' joins in every case.
				query = "SELECT count(*) FROM lookup_year_quarter WHERE is_selected_provider = 'N'"; 
				useSelectedDischargeQtr = ((int)new SqlCommand(query, conn).ExecuteScalar() > 0  ); 
				query = "SELECT count(*) FROM lookup_hospital WHERE is_selected = 'N'";
				useSelectedHospitalId = ( (int)new SqlCommand(query, conn).ExecuteScalar() > 0 );
				global.Logger.Log("Filter by date = " + useSelectedDischargeQtr + ", filter by hospital = " + useSelectedHospitalId);

				Spin();

				// First, get the list of Selected stratifiers
				query = "SELECT name, column_name, text_column_name, lookup_table, strat_desc " + 
					" FROM stratifiers strat " + 
					"JOIN stratifier_groups sg ON sg.strat_id = strat.id " +
					"WHERE sg.group_target = 'Provider' " +
					"ORDER BY sg.sort_order";

				// Rows come back in sort_order, and that order decides which stratN column in
				// report_data each stratifier fills.
				SqlCommand q = new SqlCommand(query, conn);
				rdr = q.ExecuteReader();

				string hospColumns="", hospJoins="", hospColumnsWithoutComma="", stratName="";
				
				ArrayList stratifierNames = new ArrayList();
				string stratifierList = null, stratColumnList=null; // for results/debugging and query only
				int sCnt = 0;
				while (rdr.Read()) {
					sCnt++;
					stratName = (rdr.IsDBNull(0)) ? null : rdr.GetString(0);
					string lut_col;
					// risk_cat is read from the summary table (alias sm). Every other stratifier
					// column is read from sum_provider_keys (alias ky).
					if (rdr.GetString(1) == "risk_cat") {
						lut_col = "sm.risk_cat";
					}
					else {
						lut_col = "ky." + rdr.GetString(1);
					}
					string  actualStratTextCol = (rdr.IsDBNull(2)) ? null : rdr.GetString(2);
					string  tableName 	= (rdr.IsDBNull(3)) ? null : rdr.GetString(3);
					string  stratDesc   = (rdr.IsDBNull(4)) ? null : rdr.GetString(4);
					// Adding the row counter gives each join its own alias, so the same lookup
					// table can be joined for two stratifiers, e.g. lookup_x1 and lookup_x3.
					string tableAlias 	= tableName + sCnt;

					stratColumnList = stratColumnList + stratName + ", ";
					stratifierNames.Add(stratName);

					stratifierList = stratifierList + (stratifierList == null? "" : ", " ) + stratName;  //for testing

					global.Logger.iAmAt("Stratifier " + stratName + ", desc: " + stratDesc + ", text: " + actualStratTextCol);
					
                    // figure out the stratifier column to use either the id referecning
                    // the enum look-up table, of the non-enum field, or the combination
                    // of the enum table look-up field with overriding provider definition string.

                    if (stratName == null // overriding definition
						|| lut_col == null // id referencing enum look-up table
						|| (tableName == null && actualStratTextCol != null) ) // non-enum field
				    {
						// A row without a name, or with a text column but no lookup table, adds no
						// column or join. Its name is removed again, so stratifierNames stays the
						// same length as the column list.
						global.Logger.Log("Error in stratifiers table - name = \"" + stratName + "\" column = \"" + lut_col + "\"");
						stratifierNames.RemoveAt(stratifierNames.Count - 1);
					} else if (tableName == null && actualStratTextCol == null) {
						// No lookup table and no text column: the raw key column is grouped on
						// directly.
						hospColumns += ( lut_col  + ", " );
					} else if (tableName != null && actualStratTextCol == null) { //  use the enum field for the lut
						// With a lookup table, the row's id is joined and the description column
						// named by strat_desc is grouped on instead of the id.
						hospJoins += " JOIN " + tableName + " AS " + tableAlias + " ON " + 
							tableAlias + ".id = " + lut_col;
						hospColumns += ( tableAlias + "." + stratDesc + ", " );
					} else {
						hospJoins += " JOIN " + tableName + " AS " + tableAlias + " ON " + 
							tableAlias + ".id = " + lut_col + " ";
						// The text column wins unless it holds an empty string; then the lookup
						// description is used. Example: text '' and description 'Urban' gives
						// 'Urban'.
						string discharge_strat = "CASE " + actualStratTextCol + " WHEN '' THEN " +
							tableAlias + "." + stratDesc + " ELSE  " +
							actualStratTextCol + " END ";
						hospColumns += (discharge_strat + ", ");
						global.Logger.iAmAt("Discharge strat: " + discharge_strat);
					}
				}
				rdr.Close();
				ShowStratifiers.Text = stratifierList;

				// hasStrats depends on valid columns, and the strat target list below counts only
				// the stratifier rows that were not logged as an error, so the two lists match in
				// length.
				bool hasStrats = !hospColumns.Equals("");

				// remove any trailing ", " from the hospColumns
				hospColumns = hospColumns.TrimEnd(commaspace);

				hospColumnsWithoutComma = "";
				// Builds target names that match the column list in length. Example: 3 valid
				// stratifiers give "strat1, strat2, strat3". With none it yields "strat0", but
				// then hasStrats is false and the list is not used.
				for (int colCnt = 1; colCnt < stratifierNames.Count; colCnt++) {
					hospColumnsWithoutComma += "strat" + colCnt + ", ";
				}
				hospColumnsWithoutComma += "strat" + (stratifierNames.Count);
				
				if (debug.showProviderReportQueries) 
					global.Logger.Log("Provider Query Parts:"  + 
						"\n\t dischargeStrats = " + hospColumns + 
						"\n\t stratColumns = " + hospColumnsWithoutComma + 
						"\n\t stratifierJoins = " + hospJoins + 
						"\n\n");

				Spin();

				// Adds the report's row to report_list.
				int	reportId = SetupHeader(conn, "Provider", stratifierNames);

				string updateQuery;

				// indIter counts only provider, non-composite indicators, while the progress text
				// divides by the full indicators count. The display can therefore end below the
				// total, e.g. "12 / 40".
				int indIter = 0;
				foreach (Indicator ind in indicators) {
					if (ind.provider == false || ind.isComposite)
						continue;  // only for provider indicators

					indIter++;
					if (CancelPressed) return; // Required to avoid zombie thread

					Spin();
					this.cur_indicator = indIter;
					this.ShowIndicatorProgress.Text = indIter +
						" / " + indicators.Count;
					this.ShowIndicator.Text = ind.module + " " + ind.indicatorNumber;
					
					string whereHospital = hospJoins;

					// One INSERT…SELECT per indicator with 'N' as is_total_row. The denominator
					// and expected columns appear only when the indicator's flags ask for them,
					// both in the column list and in the SELECT. Rows whose summed field is 0 or
					// below are excluded. Example: with two strats, the SELECT reads "…, 'N',
					// sm.risk_cat, lookup_x2.desc, Round(SUM(numerator), 0) … GROUP BY
					// sm.risk_cat, lookup_x2.desc".
					query = ( " INSERT INTO report_data (report_id, module, indicator_number, is_total_row, "
							+ (hasStrats ? hospColumnsWithoutComma + ", " : "")
							+ " observed_numerator "
							+ (ind.summarizeDenominator? ", observed_denominator " : "")
							+ (ind.riskAdjustDischarge ? ", expected_numerator " : "" )
							+ (ind.riskAdjustDischarge ? ", expected_dse " : "" )
							+ ")"
							+ " SELECT " + reportId + ", '" + ind.module 
							+ "', " + ind.indicatorNumber + ","
							+ " 'N', "
							+ (hasStrats ? hospColumns + ", " : "")
							  + " Round(SUM(numerator), 0)"
							  + (ind.summarizeDenominator? ", Round(SUM(denominator), 0)" : "")
							  + (ind.riskAdjustDischarge ? ", SUM(expected_numerator)" : "" )
							  + (ind.riskAdjustDischarge ? ", SUM(expected_dse) " : "" )
							+ " FROM  sum_provider_keys ky "
							+ " JOIN " + ind.summaryTable + " sm ON ky.id = sm.stratifier_key_id "
							+ " JOIN lookup_hospital hosp ON hosp.hospid = ky.hospid "
							+ "AND hosp.is_selected  = 'Y' "
							+ " JOIN lookup_year_quarter yq ON yq.year = ky.year AND yq.dqtr = ky.dqtr "
							+ "AND yq.is_selected_provider = 'Y'"
							+ whereHospital
							+ " WHERE "
							+ " sm.indicator_id = " + ind.id + " AND "
							+ ( ( ind.summarizeDenominator == true ) ? "denominator" : "numerator" )
							+ " > 0 " 
							+ ( hasStrats 
							    ? " GROUP BY " + hospColumns : "")
							+ ( hasStrats 
							    ? " ORDER BY " + hospColumns : "")
					);
					
					updateQuery = query; // this mod in case we do things before executing the original, query string.
					this.ShowStatus.Text = "Inserting report data";
					
					SqlCommand cmd = new SqlCommand(updateQuery, conn);
					cmd.CommandTimeout = global.options.QueryShortTimeout; //seconds

					// ret is the number of inserted rows, one per stratifier combination, and is
					// only logged.
					ret = cmd.ExecuteNonQuery();

					global.Logger.Log("Inserted " + ret +
						" rows into Provider report for " + ind.module + ind.indicatorNumber);

					// Total rows are added per indicator, and only when stratifiers exist.
					if (global.options.CalculateTotals && hasStrats)
						CalcTotalRow(conn, reportId, ind);
				}
				// For now, all denominator summing thingies need to be in the
				// indicator loop, but not the rates calculation ones
				CalcAllRates( conn, reportId );
				// Rates and row numbers are computed once for the whole report. They are reached
				// only when the loop ends without a cancel or an exception.
				NumberRows( conn, reportId );

				// IF we get here, we are done!
				return;
			}
			catch (SqlException ex) {
				// query holds the last SQL that was built, which is the failing one when the
				// INSERT threw.
				global.Logger.ShowQuery("Provider discharge insert", query);
				global.Logger.ShowError(ex.Message);
			}
			catch (Exception ex) {
				global.Logger.ShowError(ex);
			}
			finally
			{
				// Closes the stratifier reader if an exception left it open.
				if(rdr != null && !rdr.IsClosed)
					rdr.Close();
			}
		}

		/// <summary>
		/// Adds one composite row per composite, per is_total_row value and per strat1–strat10
		/// combination of this report. It does this only when smoothed rates are enabled and uses
		/// rows already in report_data.
		/// </summary>
		protected void CalcComposites(SqlConnection conn, int reportId)
		{
			string query = null;

				if (global.options.CalculateSmoothedRates) {
					// Each term is weight × smoothed_rate / pop_rate / total_weight, where
					// total_weight sums the non-zero weights of the composite's selected
					// indicators. Example: weights 1 and 3 (total 4), smoothed 0.02 and 0.01, pop
					// rates 0.01 both: 0.5 + 0.75 = 1.25.
					query = " INSERT INTO report_data ( " +
						" report_id, " +
						" composite_id, " +
						" is_total_row, " +
						" strat1, strat2, strat3, strat4, strat5,  " +
						" strat6, strat7, strat8, strat9, strat10, " +
						" smoothed_rate ) " +
						" SELECT  " +
						reportId + "," +
						" ci.composite_id, " +
						" rd.is_total_row, " +
						" rd.strat1, rd.strat2, rd.strat3, rd.strat4, rd.strat5, " +
						" rd.strat6, rd.strat7, rd.strat8, rd.strat9, rd.strat10, " +
						" SUM(ci.weight * rd.smoothed_rate / ir.pop_rate / cw.total_weight) " +
						" FROM report_data rd " +
						" JOIN composite_indicators ci ON ci.module = rd.module AND ci.indicator_number = rd.indicator_number " +
						" JOIN composites c ON c.id = ci.composite_id AND c.is_selected = 'Y' " +
                        " JOIN indicator_rates ir ON ir.module = ci.module AND ir.indicator_number = ci.indicator_number " + 
                        " JOIN ra_parameters parm ON ir.has_poa = 'X' OR ir.has_poa = parm.has_poa " +
						" JOIN (SELECT composite_id, SUM(weight) AS total_weight " +
						"  FROM composite_indicators ci2 " +
						"  JOIN indicators ind ON ci2.module = ind.module AND ci2.indicator_number= ind.indicator_number " +
						" WHERE ind.is_selected = 'Y' AND weight <> 0 " +
						" GROUP BY ci2.composite_id) cw ON cw.composite_id = ci.composite_id " +
						" WHERE report_id = " + reportId +
						" GROUP BY  " +
						" rd.is_total_row, " +
						" rd.strat1, rd.strat2, rd.strat3, rd.strat4, rd.strat5, " +
						" rd.strat6, rd.strat7, rd.strat8, rd.strat9, rd.strat10, " +
						" ci.composite_id ";


						ShowStatus.Text = "Calculating Composites";
						// Uses the long timeout because the statement joins and groups over every
						// row of the report.
						Query(conn, "Calculate composites", query, global.options.QueryLongTimeout);
				}
		}

    #region Windows generated
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.PrettySidePicture)).BeginInit();
			this.ProgressBox.SuspendLayout();
			this.WorkArea.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
			this.SuspendLayout();
			// 
			// ProgressBox
			// 
			this.ProgressBox.Location = new System.Drawing.Point(19, 141);
			// 
			// ProviderReportGenerator
			// 
			this.ClientSize = new System.Drawing.Size(722, 520);
			this.Name = "ProviderReportGenerator";
			((System.ComponentModel.ISupportInitialize)(this.PrettySidePicture)).EndInit();
			this.ProgressBox.ResumeLayout(false);
			this.ProgressBox.PerformLayout();
			this.WorkArea.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
			this.ResumeLayout(false);

		}
    #endregion
	}
}
