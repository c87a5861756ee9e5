/*
 * Loads one discharge row, shows its risk-adjustment variables in the inherited text box, and, for
 * provider-level discharge risk adjustment, rebuilds the case's predicted probability by summing
 * the matching coefficients from the ra_ tables. The constructor runs ShowCaseInformation, which
 * fills the fields from a single query and then calls the pediatric or adult breakdown on the same
 * open connection. Those breakdowns and their helpers send each coefficient through Coef, which
 * adds it to totalCoef and prints it. showTotal then turns totalCoef into a logistic probability
 * and compares it with the stored rate held in dischargeExp.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections;

namespace QUALANIX
{
	public class WCaseExpectedRate : CaseDetailsScreen
	{

		/// <summary>
		/// Set to an empty string rather than null after loading, so it can be shown directly.
		/// </summary>
		string key_id;
		/// <summary>
		/// The integer case attributes below are set by GetNum, so -1 marks a null column, an
		/// unhandled SQL type or a read error, and queries receive that -1 as the value to match.
		/// </summary>
		int age;
		int sex;
		int age_cat;
		int ageday;
		int agedaycat;
		int pagecat;
		int bwhtcat;
		int apr_drg;
		int severity;
		int riskmort;
		int mdc;
		int drg;
		int mdrg;
		int hpd1;
		int hpd10;
		int hpd6;
		int pdi10_risk_cat;
		int pdi11_risk_cat;
		int pdi12_risk_cat;
		int pdi2_risk_cat;
		int pdi8_risk_cat;
		int premature_mdx4d;
		int rachs_multiple;
		int strcabn;
		int fips_stco;
		int pov_cat;
		/// <summary>
		/// Bit masks that showComorb tests with &amp; against the flag bits in ra_comorbidity; a -1
		/// is sent as 0 so that no bit matches.
		/// </summary>
		int comorb_flag1;
		int comorb_flag2;
		int comorb_flag3;
		string county_desc;
		/// <summary>
		/// Only displayed; the POA filtering in the coefficient queries comes from ra_parameters,
		/// not from this field.
		/// </summary>
		string has_poa;
		/// <summary>
		/// Stored predicted probability from discharge_expected for this indicator, or -1 when the
		/// outer join finds no row; showTotal compares the recomputed value against it.
		/// </summary>
		float dischargeExp;
		/// <summary>
		/// Running sum of every coefficient printed by Coef; it starts at zero and is not reset,
		/// and only one of the two breakdowns can run per screen because they are split on
		/// isForChildren.
		/// </summary>
		double totalCoef;

		/// <summary>
		/// The layout is sized before ShowCaseInformation writes into box, so the whole screen is
		/// built during construction.
		/// </summary>
		public WCaseExpectedRate(int rowNumber, string module, int indicatorNumber, int drg_ver) :
			base(rowNumber, module, indicatorNumber, drg_ver) {
			box.Size = new System.Drawing.Size(500, 540);
			Size = new System.Drawing.Size(510, 620);
			SaveButton.Location = new System.Drawing.Point(50, 550);
			CloseButton.Location = new System.Drawing.Point(280, 550);
			HelpBtn.Location = new System.Drawing.Point(400, 550);
			ShowCaseInformation();
			myHelp = Help.Predicted_Probability_;
		}

		/// <summary>
		/// Unboxes to the exact CLR type the provider returns for each SQL integer type (Int16,
		/// Byte, Int32), because unboxing a boxed Int16 or Byte straight to int would throw. A null
		/// gives -1 silently; an unlisted type or an exception gives -1 after an error is shown.
		/// </summary>
		private int GetNum(SqlDataReader rdr, string colname) {
			try {
				if (rdr[colname] == DBNull.Value) { return -1; }
				switch (rdr.GetDataTypeName(rdr.GetOrdinal(colname))) {
					case "smallint": return (System.Int16)rdr[colname];
					case "tinyint": return (System.Byte)rdr[colname];
					case "int": return (System.Int32)rdr[colname];
					default:
                        @global.Logger.ShowError("Unknown type" + colname + " : " + rdr.GetDataTypeName(rdr.GetOrdinal(colname)));
						return -1;
				}
			} catch (Exception ex) {
                @global.Logger.ShowError("Error reading column " + colname + ex.ToString());
				return -1;
			}
		}

		/// <summary>
		/// Returns null for a database null, which is also logged. A non-string column makes the
		/// cast throw, which is reported with its SQL type name and also yields null.
		/// </summary>
		private string GetString(SqlDataReader rdr, string colname) {
			try {
				if (rdr[colname] == DBNull.Value) {
                    @global.Logger.Log(colname + ": null");
				}
				object val = rdr[colname];
				if (val == DBNull.Value) {
					return null;
				} else {
					return (String)val;
				}
			} catch (Exception ex) {
                @global.Logger.ShowError(
					"Error reading string from column " + colname +
					" of type " + rdr.GetDataTypeName(rdr.GetOrdinal(colname)) + ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// The cast unboxes, so it only succeeds when the provider returns a System.Single, as for
		/// a SQL real column; a SQL float column comes back as a double, throws, and ends up as -1
		/// like a null.
		/// </summary>
		private float GetFloat(SqlDataReader rdr, string colname) {
			try {
				object val = rdr[colname];
				if (val == DBNull.Value) {
					return -1;
				} else {
					return (float)val;
				}
			} catch (Exception ex) {
                @global.Logger.ShowError(
					"Error reading float from column " + colname +
					" of type " + rdr.GetDataTypeName(rdr.GetOrdinal(colname)) + ex.ToString());
				return -1;
			}
		}

		/// <summary>
		/// Builds the whole screen on one connection: reads the case, prints its attributes, then
		/// runs at most one coefficient breakdown, which borrows the open connection and must
		/// finish before the finally block closes it. Any failure is logged and the rest of the
		/// screen is skipped.
		/// </summary>
		void ShowCaseInformation() {
			string sqltext = null;
			SqlConnection conn = null;
			SqlDataReader rdr = null;

			try {
				Header(module + indicatorNumber + " Predicted Probability for Row " + rowNumber + "\n");

				// get connection
				conn = new SqlConnection(global.ExtractStringFromSS(@global.dbSecureConnString));
				conn.Open();

				// get selected case info from discharge_main
				sqltext =
					"SELECT key_id, age, sex, age_cat, ageday, agedaycat, pagecat, " +
					"  bwhtcat, apr_drg, severity, riskmort, dm.mdc, dm.ms_drg AS drg, ldrg.mdrg, " +
					"  hpd1, hpd10, hpd6, pdi10_risk_cat, pdi11_risk_cat, pdi12_risk_cat, " +
					"  pdi2_risk_cat, pdi8_risk_cat, premature_mdx4d, rachs_multiple, strcabn, " +
					"  lookup_county.fips_stco, lookup_county.county_desc, lookup_county.pov_cat, " +
					"  ex.rate, " +
					"  comorb_flag1, comorb_flag2, comorb_flag3, has_poa " +
					"FROM discharge_main dm " +
					"  CROSS JOIN ra_parameters parm " +
					"  JOIN lookup_msdrg ldrg ON ldrg.ms_drg = dm.ms_drg " +
					"  LEFT OUTER JOIN lookup_county ON lookup_county.fips_stco = dm.pstco " +
					"  LEFT OUTER JOIN discharge_expected ex ON ex.row_number = dm.row_number AND ex.indicator_id = @INDID " +
					"WHERE dm.row_number = @ROW_NUMBER";
				// The inner joins to ra_parameters and lookup_msdrg return no row if ra_parameters
				// is empty or the case's ms_drg is absent from lookup_msdrg, while the county and
				// expected-rate joins are outer, so their columns can be null.
				SqlCommand cmd = new SqlCommand(sqltext, conn);
				cmd.Parameters.AddWithValue("@INDID", indId);
				cmd.Parameters.AddWithValue("@ROW_NUMBER", rowNumber);
				cmd.CommandTimeout = global.options.QueryShortTimeout;
				rdr = cmd.ExecuteReader();
				// A missing row is raised here and turned into a logged error by the catch,
				// leaving only the header in the box.
				if (!rdr.Read()) {
					throw new Exception("No row return for row number " + rowNumber);
				}

				key_id = GetString(rdr, "key_id");
                if (key_id == null) { key_id = ""; }

				county_desc = GetString(rdr, "county_desc");
				age = GetNum(rdr, "age");
				sex = GetNum(rdr, "sex");
				age_cat = GetNum(rdr, "age_cat");
				ageday = GetNum(rdr, "ageday");
				agedaycat = GetNum(rdr, "agedaycat");
				pagecat = GetNum(rdr, "pagecat");
				bwhtcat = GetNum(rdr, "bwhtcat");
				apr_drg = GetNum(rdr, "apr_drg");
				severity = GetNum(rdr, "severity");
				riskmort = GetNum(rdr, "riskmort");
				mdc = GetNum(rdr, "mdc");
				drg = GetNum(rdr, "drg");
				hpd1 = GetNum(rdr, "hpd1");
				hpd10 = GetNum(rdr, "hpd10");
				hpd6 = GetNum(rdr, "hpd6");
				pdi10_risk_cat = GetNum(rdr, "pdi10_risk_cat");
				pdi11_risk_cat = GetNum(rdr, "pdi11_risk_cat");
				pdi12_risk_cat = GetNum(rdr, "pdi12_risk_cat");
				pdi2_risk_cat = GetNum(rdr, "pdi2_risk_cat");
				pdi8_risk_cat = GetNum(rdr, "pdi8_risk_cat");
				premature_mdx4d = GetNum(rdr, "premature_mdx4d");
				rachs_multiple = GetNum(rdr, "rachs_multiple");
				strcabn = GetNum(rdr, "strcabn");
				fips_stco = GetNum(rdr, "fips_stco");
				pov_cat = GetNum(rdr, "pov_cat");
				has_poa = GetString(rdr, "has_poa");
				mdrg = GetNum(rdr, "mdrg");
				comorb_flag1 = GetNum(rdr, "comorb_flag1");
				comorb_flag2 = GetNum(rdr, "comorb_flag2");
				comorb_flag3 = GetNum(rdr, "comorb_flag3");
				// rate comes from the outer join, so a case without a discharge_expected row for
				// this indicator gets -1.
				dischargeExp = GetFloat(rdr, "rate");
				// Closed before the breakdown because each helper opens its own reader on this
				// connection, and a SqlConnection without multiple active result sets allows only
				// one open reader.
				rdr.Close();

				// PDI rows carry longer labels, such as Birthweight Cat, so its tab stops are
				// wider.
				if (module == "PDI") {
					box.SelectionTabs = new int[] { 30, 130, 230, 360 };
				} else {
					box.SelectionTabs = new int[] { 30, 100, 200, 270 };
				}
				NameVal("Key", key_id);
				NameValNameVal("Sex", sex, "Age", age);
				NameValNameVal("DRG", drg, "MDC", mdc);
				NameVal("MDRG", (int)mdrg);
				if (module == "PDI") {
					NameValNameVal("Ped Age Cat", pagecat, "Birthweight Cat", bwhtcat);
					NameValNameVal("Age in Days", ageday, "Age in Days Cat", agedaycat);
				} else {
					NameVal("Age Cat", age_cat);
				}
				NameVal("\nPOA Variables Used", has_poa);
				// The stored probability is shown only for discharge-level adjustment, the same
				// condition under which showTotal can run.
				if (riskAdjustDischarge) {
					NameVal("\nPredicted Probability", dischargeExp);
				}

				DescriptiveText("\n" +
					"To calculate the probability, the program adds up the coefficients " + 
					"that apply to this case, and applies the formula below.  " +
					"The covariates differ for each indicator.  " + 
					"The table below shows the covariates for " + module + indicatorNumber + 
					" that matched this case.\n", 80);

				box.SelectionTabs = new int[] {};
				Column(30, "Covariate");
				Column(220, "Coefficient");
				box.AppendText("\n");

				// showTotal runs right after the breakdown because it reads the totalCoef that the
				// breakdown just accumulated.
				if (riskAdjustDischarge && isForChildren && target == Target.Provider) {
					ShowPedDischargeExpectedRateInfo(conn);
					showTotal();
				}

				if (target == Target.Area && isForChildren) {
					SubHeader("Pediatric Population Level Risk Adjustment Not Supported Yet");
				}

				if (riskAdjustDischarge && !isForChildren && target == Target.Provider) {
					ShowAdultDischargeExpectedRateInfo(conn);
					showTotal();
				}

				// Population-level cases produce only a notice, with no coefficient table or
				// formula.
				if (riskAdjustPop && !isForChildren) {
					SubHeader("Adult Population Level Not Supported Yet");
				}

				// The second sentence is chosen by riskAdjustDischarge: a plain average for
				// hospitals, or a weighted average for areas.
				DescriptiveText("\nThe predicted probability for a case is the estimated probability " + 
					"that the outcome of interest would occur in the reference " +
					"population for cases that have similar age, sex, procedures " + 
					"and diagnoses.  " + 
					((riskAdjustDischarge)?" The expected rate for a hospital (or any group of cases) is the average " +
					"predicted probability of all the cases in the denominator.":" The expected rate for an area is the weighted average " + "predicted probability of the population.") + "\n", 80);
			} catch (SqlException se) {
                @global.Logger.ShowSQLError(sqltext, se);
			} catch (Exception ex) {
                @global.Logger.ShowError(ex);
			} finally {
				// Closes whatever an exception left open; the breakdown helpers use this
				// connection but do not close it.
				if (rdr != null) {
					if (rdr.IsClosed == false) { rdr.Close(); }
				}
				if (conn != null) {
					if (conn.State == System.Data.ConnectionState.Open) { conn.Close(); }
				}
			}
		}

		/// <summary>
		/// Prints the pediatric rows in a fixed order: base row by birthweight, age-in-days,
		/// pediatric age and sex categories, then the PDI 11 collapsed risk category, DRG, risk
		/// categories, comorbidities and the running total. Exceptions are caught here, so the
		/// caller still runs showTotal on whatever was summed.
		/// </summary>
		private void ShowPedDischargeExpectedRateInfo(SqlConnection conn) {
			string sqltext = null;
			SqlDataReader rdr = null;

			try {
				// get info from ra_ped_base that matches this case
				sqltext =
					"SELECT ra.* FROM ra_ped_base ra " +
					"JOIN ra_parameters parm ON parm.has_poa = 'X' OR parm.has_poa = ra.has_poa " +
					"WHERE indicator_id = @INDID " +
					"AND birthweight_cat = @BWHTCAT " +
					"AND ageday_cat = @AGEDAYCAT " +
					"AND ped_age_cat = @PAGECAT " +
					"AND sex_cat = @SEX";
				// The ra_parameters join keeps rows whose has_poa equals the configured value, or
				// all rows when the configured value is 'X'; if several rows match, only the first
				// read is used.
				SqlCommand cmd = new SqlCommand(sqltext, conn);
				cmd.Parameters.AddWithValue("@INDID", indId);
				cmd.Parameters.AddWithValue("@BWHTCAT", bwhtcat);
				cmd.Parameters.AddWithValue("@AGEDAYCAT", agedaycat);
				cmd.Parameters.AddWithValue("@PAGECAT", pagecat);
				cmd.Parameters.AddWithValue("@SEX", sex);
				cmd.CommandTimeout = global.options.QueryShortTimeout;
				rdr = cmd.ExecuteReader();
				// With no base row nothing is summed, the error is logged and an error line is
				// appended, and the caller's formula then shows EXP(0) / (EXP(0) + 1) = 0.5.
				if (!rdr.Read()) {
					throw new Exception("Could not get base info for indicator " + indId +
						", bwhtcat=" + bwhtcat + ", agedaycat=" + agedaycat + ", pagecat=" + pagecat +
						", sex=" + sex);
				}

				// get intercept coef and basic coefs
				Coef("Intercept", rdr["intercept_coef"]);
				Coef("Sex = " + sex, rdr["sex_coef"]);
				Coef("Ped Age Category = " + pagecat, rdr["ped_age_coef"]);
				Coef("Age in Days Cat = " + agedaycat, rdr["ageday_coef"]);
				Coef("Birthweight Cat = " + bwhtcat, rdr["birthweight_coef"]);
				// The collapsed categories are taken from the base row itself, so the labels show
				// the stored category rather than a field of the case.
				Coef("Collapsed Ageday Cat = " + rdr["collapsed_ageday_cat"], rdr["collapsed_ageday_coef"]);
				Coef("Collapsed Birthweight Cat = " + rdr["collapsed_birthweight_cat"], rdr["collapsed_birthweight_coef"]);
				Coef("Collapsed Pagecat Cat = " + rdr["collapsed_ped_age_cat"], rdr["collapsed_ped_age_coef"]);
				rdr.Close();

				// get collapsed categories
				if (indicatorNumber == 11 && module == "PDI") {
					// For PDI 11 the case's pdi11_risk_cat is matched as old_id in
					// ra_collapsed_categories, and the coefficient is taken for the mapped new_id;
					// only the first matching row is added.
					sqltext =
						" SELECT new_id, coef " +
						" FROM ra_risk_category ra " +
						" JOIN ra_collapsed_categories cc ON new_field = discharge_var AND new_id = discharge_value " +
						" JOIN ra_parameters parm ON ra.has_poa = 'X' OR parm.has_poa = ra.has_poa" +
						" WHERE old_field = 'pdi11_risk_cat' AND old_id = @OLD_ID";
					cmd = new SqlCommand(sqltext, conn);
					cmd.Parameters.AddWithValue("@OLD_ID", pdi11_risk_cat);
					cmd.CommandTimeout = global.options.QueryShortTimeout;
					rdr = cmd.ExecuteReader();
					if (rdr.Read()) {
						Coef("Collapsed Risk Cat = " + rdr["new_id"], rdr["coef"]);
					}
					rdr.Close();
				}

				// show coefs for DRG values
				showDRG(conn);

				// show coefs for categories
				showCategories(conn);

				// show comorb
				showComorb(conn);

				box.AppendText("\n");
				// The printed total is the sum of all rows added so far, the value showTotal feeds
				// into the formula.
				NameVal("Total", totalCoef);
				box.AppendText("\n");
			} catch (SqlException se) {
                @global.Logger.ShowSQLError(sqltext, se);
			} catch (Exception ex) {
                @global.Logger.ShowError(ex);
				box.AppendText("Error with display of expectd probability.  See QI session log for details.");
			} finally {
				if (rdr != null) {
					if (rdr.IsClosed == false) { rdr.Close(); }
				}
			}
		}

		/// <summary>
		/// Adult counterpart of the pediatric breakdown: base row by age category and sex, then
		/// DRG, APR-DRG and comorbidity coefficients. other_aprdrg_coef is saved before the reader
		/// closes because showAPRDRG needs it as a fallback once this reader is gone.
		/// </summary>
		private void ShowAdultDischargeExpectedRateInfo(SqlConnection conn) {
			string sqltext = null;
			SqlDataReader rdr = null;

			try {
				// get info from ra_base that matches this case
				sqltext =
					"SELECT ra.* FROM ra_base ra " +
					"JOIN ra_parameters parm ON parm.has_poa = 'X' OR parm.has_poa = ra.has_poa " +
					"WHERE indicator_id = @INDID " +
					"AND age_cat = @AGE_CAT " +
					"AND sex_cat = @SEX";
				SqlCommand cmd = new SqlCommand(sqltext, conn);
				cmd.Parameters.AddWithValue("@INDID", indId);
				cmd.Parameters.AddWithValue("@AGE_CAT", age_cat);
				cmd.Parameters.AddWithValue("@SEX", sex);
				cmd.CommandTimeout = global.options.QueryShortTimeout;
				rdr = cmd.ExecuteReader();
				if (!rdr.Read()) {
					throw new Exception("Could not get base info for this indicator");
				}

				// get intercept coef and basic coefs
				Coef("Intercept", rdr["intercept_coef"]);
				Coef("Sex = " + sex, rdr["sex_coef"]);
				Coef("Age Category = " + age_cat, rdr["age_coef"]);
				// The age-sex interaction coefficient is added on top of the separate age and sex
				// coefficients; Coef skips any of them that is null.
				Coef("Age Cat = " + age_cat + " and Sex = " + sex, rdr["age_sex_coef"]);

				object otherAprDrgCoef = rdr["other_aprdrg_coef"];
				rdr.Close();

				showDRG(conn);

				showAPRDRG(conn, otherAprDrgCoef);

				showComorb(conn);

				box.AppendText("\n");
				NameVal("Total", totalCoef);
				box.AppendText("\n");
			} catch (SqlException se) {
                @global.Logger.ShowSQLError(sqltext, se);
			} catch (Exception ex) {
                @global.Logger.ShowError(ex);
				box.AppendText("Error with display of expectd probability.  See QI session log for details.");
			} finally {
				if (rdr != null) {
					if (rdr.IsClosed == false) { rdr.Close(); }
				}
			}
		}

		/// <summary>
		/// The max() probe returns one row even when nothing matches, holding a database null, so
		/// comparing it with DBNull tells whether the indicator has any APR-DRG rows at all; with
		/// none this step prints nothing.
		/// </summary>
		private void showAPRDRG(SqlConnection conn, object aprdrgOtherCoef) {
			string sqltext = null;
			SqlDataReader rdr = null;
			try {
				// if this indicator has any rows in ra_aprdrg, get the coef for this case
				sqltext =
					"SELECT max(indicator_id) FROM ra_aprdrg WHERE indicator_id = @INDID";
				SqlCommand cmd = new SqlCommand(sqltext, conn);
				cmd.Parameters.AddWithValue("@INDID", indId);
				if (cmd.ExecuteScalar() != DBNull.Value) {
					// Each ra_aprdrg row states whether it keys on risk of mortality or on
					// severity, so one query matches either against the case's corresponding
					// value.
					sqltext =
						"SELECT ra.* FROM ra_aprdrg ra " +
						"JOIN ra_parameters parm ON parm.has_poa = 'X' OR parm.has_poa = ra.has_poa " +
						"WHERE indicator_id = @INDID " +
						"AND aprdrg_cond = @APR_DRG " +
						"AND ( " +
						"risk_adj_column = 'ROM' AND rom_soi_cond = @RISKMORT " +
						"OR risk_adj_column = 'SOI' AND rom_soi_cond = @SEVERITY)";
					cmd = new SqlCommand(sqltext, conn);
					cmd.Parameters.AddWithValue("@INDID", indId);
					cmd.Parameters.AddWithValue("@APR_DRG", apr_drg);
					cmd.Parameters.AddWithValue("@RISKMORT", riskmort);
					cmd.Parameters.AddWithValue("@SEVERITY", severity);
					cmd.CommandTimeout = global.options.QueryShortTimeout;
					rdr = cmd.ExecuteReader();
					// Without a specific match the base row's fallback coefficient applies, but
					// only when the case has an APR-DRG; a null apr_drg, read as -1, adds nothing.
					if (rdr.Read() == false) {
						if (apr_drg >= 0) {
							Coef("Other APR-DRG", aprdrgOtherCoef);
						}
					} else {
						string rom_soi = (string)rdr["risk_adj_column"];
						// The label shows whichever of severity or riskmort the matched row keyed
						// on.
						int rom_soi_val = ((rom_soi == "SOI") ? severity : riskmort);
						Coef("APR-DRG = " + apr_drg + ", " + rom_soi + " = " + rom_soi_val,
							rdr["coef"]);
					}
					rdr.Close();
				}
			} catch (SqlException se) {
                // Only SQL errors are caught here; a coefficient of the wrong type thrown by Coef
                // goes on to the caller's general catch.
                @global.Logger.ShowSQLError(sqltext, se);
			}
		}

		/// <summary>
		/// Works in two passes: first collects the column names this indicator uses from
		/// ra_risk_category, then for each name joins discharge_main on that column to find the
		/// coefficient for the case's own value. The names are read in full first because the
		/// connection allows only one open reader.
		/// </summary>
		private void showCategories(SqlConnection conn) {
			string sqltext = null;
			SqlDataReader rdr = null;
			try {
				ArrayList discharge_vars = new ArrayList();

				// get list of discharge_var the indicator uses
				sqltext =
					"SELECT DISTINCT discharge_var FROM ra_risk_category " +
					"WHERE indicator_id = @INDID";
				SqlCommand cmd = new SqlCommand(sqltext, conn);
				cmd.Parameters.AddWithValue("@INDID", indId);
				rdr = cmd.ExecuteReader();
				while (rdr.Read()) {
					discharge_vars.Add(rdr["discharge_var"]);
				}
				rdr.Close();

				// if no risk cat, we're done
				if (discharge_vars.Count == 0) {
					return;
				}

				// get coef for each risk cat value
				foreach (string dischargevar in discharge_vars) {
					// A column name cannot be a SQL parameter, so it is spliced in as a bracketed
					// identifier with any ] doubled, keeping it one identifier; the stored name is
					// still compared through @COLUMN.
					sqltext =
						"SELECT coef, ra.discharge_value " +
						" FROM ra_risk_category ra " +
						" JOIN ra_parameters parm ON parm.has_poa = 'X' OR parm.has_poa = ra.has_poa " +
						" JOIN discharge_main dm ON dm.[" + dischargevar.Replace("]", "]]") + "] = ra.discharge_value " +
						" WHERE ra.indicator_id = @INDID AND dm.row_number = @ROW_NUMBER " +
						" AND ra.discharge_var = @COLUMN";
					cmd = new SqlCommand(sqltext, conn);
					cmd.Parameters.AddWithValue("@COLUMN", dischargevar);
					cmd.Parameters.AddWithValue("@INDID", indId);
					cmd.Parameters.AddWithValue("@ROW_NUMBER", rowNumber);
                    @global.Logger.ShowQuery("Get coefs", sqltext);
					cmd.CommandTimeout = global.options.QueryShortTimeout;
					rdr = cmd.ExecuteReader();
					// A case whose value has no row adds nothing for that variable.
					if (rdr.Read() == true) {
						Coef(dischargevar + " = " + rdr["discharge_value"], rdr["coef"]);

						// sanity check: should be only one record returned
						if (rdr.Read()) {
							global.Logger.ShowError("Error - multiple matches for " + dischargevar + 
								" = " + rdr["discharge_value"]);
							global.Logger.ShowError("coef = " + rdr["coef"] + ", val = " + rdr["discharge_value"]);
						}
					}
					rdr.Close();
				}
			} catch (SqlException se) {
                @global.Logger.ShowSQLError(sqltext, se);
			}
		}

		/// <summary>
		/// Uses the same probe-then-lookup pattern as showAPRDRG, on ra_drg by the case's MS-DRG,
		/// which the main query selected as drg.
		/// </summary>
		private void showDRG(SqlConnection conn) {
			string sqltext = null;
			SqlDataReader rdr = null;
			try {
				// if there are any rows in ra_drg for this indicator, get the 
				// coef and reason for this drg
				sqltext =
					"SELECT max(indicator_id) FROM ra_drg WHERE indicator_id = @INDID";
				SqlCommand cmd = new SqlCommand(sqltext, conn);
				cmd.Parameters.AddWithValue("@INDID", indId);
				if (cmd.ExecuteScalar() != DBNull.Value) {
					sqltext =
						"SELECT ra.coef, ra.coef_reason " +
						" FROM ra_drg ra " +
						" JOIN ra_parameters parm ON parm.has_poa = 'X' OR parm.has_poa = ra.has_poa " +
						" WHERE indicator_id = @INDID AND drg = @DRG";
					cmd = new SqlCommand(sqltext, conn);
					cmd.Parameters.AddWithValue("@INDID", indId);
					cmd.Parameters.AddWithValue("@DRG", drg);
					cmd.CommandTimeout = global.options.QueryShortTimeout;
					rdr = cmd.ExecuteReader();
					if (rdr.Read() == false) {
						// With no matching DRG row a zero row is printed; 0.0 is a boxed double,
						// so Coef's cast accepts it and the total is unchanged.
						Coef("No DRG/MDC/MDRG Coef", 0.0);
					} else {
						Coef("DRG = " + drg + " - " + rdr["coef_reason"], rdr["coef"]);
					}
					rdr.Close();
				}
			} catch (SqlException se) {
                @global.Logger.ShowSQLError(sqltext, se);
			}
		}

		/// <summary>
		/// Each ra_comorbidity row names which of the three flag columns it tests and carries a bit
		/// for it, and every row whose bit is set in the case's flag adds its coefficient. Example:
		/// comorb_flag1 = 5 (bits 1 and 4) matches rows with flag1_bit 1 or 4 but not 2.
		/// </summary>
		private void showComorb(SqlConnection conn) {
			string sqltext = null;
			SqlDataReader rdr = null;
			try {
				// if there are any rows in ra_comorbidity, get the 
				// coef and reason for this case
				sqltext =
					"SELECT Max(indicator_id) FROM ra_comorbidity WHERE indicator_id = @INDID";
				SqlCommand cmd = new SqlCommand(sqltext, conn);
				cmd.Parameters.AddWithValue("@INDID", indId);
				if (cmd.ExecuteScalar() != DBNull.Value) {
					sqltext =
						"SELECT ra.* " +
						" FROM ra_comorbidity ra " +
						" JOIN ra_parameters parm ON parm.has_poa = 'X' OR parm.has_poa = ra.has_poa " +
						" WHERE indicator_id = @INDID AND (" +
						"   discharge_var = 'comorb_flag1' AND flag1_bit & @COMORB_FLAG1 > 0" +
						"  OR discharge_var = 'comorb_flag2' AND flag2_bit & @COMORB_FLAG2 > 0" +
						"  OR discharge_var = 'comorb_flag3' AND flag3_bit & @COMORB_FLAG3 > 0)";
					cmd = new SqlCommand(sqltext, conn);
					cmd.Parameters.AddWithValue("@INDID", indId);
					cmd.Parameters.AddWithValue("@COMORB_FLAG1", comorb_flag1 == -1 ? 0 : comorb_flag1);
					cmd.Parameters.AddWithValue("@COMORB_FLAG2", comorb_flag2 == -1 ? 0 : comorb_flag2);
					cmd.Parameters.AddWithValue("@COMORB_FLAG3", comorb_flag3 == -1 ? 0 : comorb_flag3);
					cmd.CommandTimeout = global.options.QueryShortTimeout;
					rdr = cmd.ExecuteReader();
					while (rdr.Read()) {
						Coef("Comorbidity " + rdr["comorbidity_name"].ToString(), rdr["coef"]);
					}
					rdr.Close();
				}
			} catch (SqlException se) {
                @global.Logger.ShowSQLError(sqltext, se);
			}
		}

		/// <summary>
		/// Applies the logistic function to the summed coefficients. Example: totalCoef = -2 gives
		/// e^-2 / (e^-2 + 1), about 0.1353 / 1.1353 = 0.1192.
		/// </summary>
		private void showTotal() {
			// do the sums
			double probability = Math.Exp(totalCoef) / (Math.Exp(totalCoef) + 1);

			SubsectionHeader("Formula");

			// show the formula
			box.AppendText("\tEXP(Total) / (EXP(Total) + 1)\n");
			box.AppendText("\t= EXP(" + totalCoef + ") / (EXP(" + totalCoef + ") + 1)\n");
			box.AppendText("\t= " + probability + "\n\n");

			// compare for a match with discharge expected rate
			double delta = -1.0;
			// delta stays -1 only when the two values sum to exactly zero, which the test below
			// counts as a match. A stored rate of -1 gives a large value, e.g. 0.1192 against -1
			// gives 1.1192 / -0.8808, about 127 percent.
			if (probability + dischargeExp != 0) {
				// The percent difference is relative to the sum of the two values. Example:
				// probability 0.0210 and stored 0.0200 give 0.0010 / 0.0410 * 100, about 2.44,
				// which is reported as a mismatch.
				delta = Math.Abs(((probability - dischargeExp)/(probability + dischargeExp)) * 100);
			}
			// Values within half a percent of each other count as matching.
			if (delta < 0.5) {
				box.AppendText("(This matches the predicted probability reported above)");
			} else {
				box.SelectionColor = System.Drawing.Color.Red;
				box.AppendText("ERROR - This does not add up. The difference % is " + delta); 
			}
			box.AppendText("\n\n");
		}

		/// <summary>
		/// Adds one coefficient to totalCoef and prints it as a tab-separated row; a database null
		/// is neither shown nor summed. The unboxing cast needs a boxed double, as from a SQL float
		/// column or the literal 0.0, and any other type is logged and rethrown so the caller
		/// abandons the breakdown.
		/// </summary>
		private void Coef(string desc, object coef) {
			try {
				if (coef == DBNull.Value) {
					return;
				}
				double val = (double)coef;
				totalCoef += val;
				box.AppendText("\t" + desc + "\t" + val + "\n");
			} catch (Exception) {
                @global.Logger.ShowError("Error getting coef for " + desc +
					", type = " + coef.GetType());
				throw new Exception("Error getting coefficient for " + desc);
			}
		}
	}
}
