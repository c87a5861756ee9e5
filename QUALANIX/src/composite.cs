/*
 * Computes a reliability-weighted composite ratio, with its variance, standard error and 95%
 * bounds, for each strat1/strat2/strat3 combination in report_data. The constructor loads each
 * component's weight and population rate, numbers the upper triangle of a component-by-component
 * table, and fills signal_matrix with signal variances, all kept in fields. GetComposite then
 * builds the output table. For each stratum it resets the accumulators, runs
 * compute_indicator_rates on every component row and finishes with compute_composite_rates.
 * Construction must complete first, and because GetComposite adds the columns each time, it works
 * once per instance.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace QUALANIX
{
    class composite
    {
		// This composite calculates the composite rates and variances after the rates for
		// each indicator has been computed
		// @Description: SAS composite variance routine

		private string module = "";
		private int[] IndLoc = new int[99];
		public String error_message = "";
		private string composite_name = "";
		public bool composite_error;
		/// <summary>
		/// The value matched against composite_id in every query in this class.
		/// </summary>
		private int composite_id;
		/// <summary>
		/// Number of components, taken from the count on the first weight row; sizes SgLoc and
		/// Signal_Varience and bounds every loop over components.
		/// </summary>
		private int component_count;

		//Computation vars
		private double COMP1;
		/// <summary>
		/// COMP1 through COMP1WHT hold the result for the stratum being processed;
		/// reset_component_vars zeroes them before each stratum and the output row is built from
		/// them right after compute_composite_rates.
		/// </summary>
		public double COMP1VAR;
		private double COMP1SE;
		private double COMP1LB;
		private double COMP1UB;
		public double COMP1WHT;

		private enum ErrorMessage
		{
			AllOK,
			NoIndicators,
			NoSignal,
			NoVariance,
			etc
		}
		/// <summary>
		/// Component weights indexed by component sequence starting at 1, as are reliability_weight
		/// and the rows and columns of signal_matrix.
		/// </summary>
		private double[] weight;
		int[,] SgLoc = null;
		double[] Signal_Varience;
		/// <summary>
		/// Signal variance for each pair of components, filled only on and above the diagonal with
		/// 1-based indices; the fixed size allows at most 19 components.
		/// </summary>
		private double[,] signal_matrix = new double[20,20];
		private double[] reliability_weight = new double[20];
        private System.Collections.ArrayList composites = new System.Collections.ArrayList();
        private System.Collections.ArrayList indicators = new System.Collections.ArrayList();

		System.Data.DataTable dtComposite = new System.Data.DataTable();

		/// <summary>
		/// Runs the three loading steps in this order because SASSignal and GetSignalVarience size
		/// their arrays from component_count, which only GetIndicatorWeights sets. A false result
		/// from the weight load does not return early, so the later steps still run.
		/// </summary>
		public composite(int CompositeID)
		{
            composite_id = CompositeID;

			//'Get indicator weights
			if (!GetIndicatorWeights())
			{
				composite_error = false;
			}

			if (!SASSignal())
			{
				error_message = "Siganal array not found";
				composite_error = false;
				return;
			}

			if (!GetSignalVarience())
			{
				error_message = "Siganal Varience error";
				composite_error = false;
				return;
			}

			composite_error = true;
		}
		/// <summary>
		/// Reads one row per component in the order the server returns them and numbers them 1, 2,
		/// 3 as indicator_sequence, the index used everywhere else. Returns false when the first
		/// row reports a zero count. With no rows at all it returns true with component_count left
		/// at 0. The finally block closes the reader and connection on every path.
		/// </summary>
		private bool GetIndicatorWeights()
		{
			SqlConnection cn = null;
			SqlDataReader rdr = null;
			//Create SQL DML to populate array
			string strCompIndDML =
				"select ci.module, cmp.short_name, ci.indicator_number, ci.weight, ci.weight_wopoa, pop.pop_rate, pop.has_poa, pop.pop_rate_wopoa, ind.risk_adj_method,  " +
				" (select count(*) from composite_indicators Where composite_id = " + this.composite_id + ") As component_count,  " +
				" (select max(indicator_number)  from composite_indicators where composite_id = " + this.composite_id + ") As MaxIndicatorNumber  " +
				" from indicator_rates pop  " +
				" JOIN ra_parameters parm ON pop.has_poa = parm.has_poa OR pop.has_poa = 'X'  " +
				" Join composite_indicators ci  " +
				" On pop.module = ci.module And pop.indicator_number = ci.indicator_number  " +
				" Join composites cmp On ci.composite_id = cmp.id  " +
				" Join indicators ind ON pop.indicator_id = ind.id  " +
				" Where ci.composite_id = " + this.composite_id + " AND ( has_povcat = 'X' OR has_povcat = 'N') ";
			try
			{
				cn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
				cn.Open();

				SqlCommand cmd = new SqlCommand(strCompIndDML, cn);
				rdr = cmd.ExecuteReader();
				int loop_int = 0;
				while (rdr.Read() == true)
				{
					if (loop_int == 0)
					{
						// Indexed by the 1-based row sequence; slot 0 is unused.
						weight = new double[(short)rdr["MaxIndicatorNumber"] + 1];
						// These unboxing casts, like the one above, need the columns to come back
						// as smallint and int exactly; any other SQL type raises
						// InvalidCastException.
						component_count = (int)rdr["component_count"];

						if (component_count == 0)
						{
							error_message = "No component count";
							return false;
						}
					}
					loop_int++;
					Component_Indicator c = new Component_Indicator();
					c.indicator_number = (short)rdr["indicator_number"];
					c.indicator_sequence = loop_int;
					// Weight and population rate come from the without-POA columns unless
					// global.options.UsePOARateCalc is set; the same switch picks the signal array
					// in GetSignalVarience.
					if (global.options.UsePOARateCalc == false)
					{
						c.weight = (double)rdr["weight_wopoa"];
					}
					else
					{
						c.weight = (double)rdr["weight"];
					}
					weight[loop_int] = c.weight;

					if (global.options.UsePOARateCalc == false)
					{
						// A null population rate becomes 0.0; later divisions by pop_rate are
						// double arithmetic, so they give Infinity or NaN instead of throwing.
						c.pop_rate = (double)(rdr["pop_rate_wopoa"] == System.DBNull.Value ? 0.0 : rdr["pop_rate_wopoa"]);
					}
					else
					{
						c.pop_rate = (double)(rdr["pop_rate"] == System.DBNull.Value ? 0.0 : rdr["pop_rate"]);
					}

					indicators.Add(c);
					// All rows belong to the same composite, so these keep the values of the last
					// row read.
					module = rdr["module"].ToString();
					composite_name = rdr["short_name"].ToString();
				}
			}
			finally
			{
				if (rdr != null)
					rdr.Close();
				if (cn != null)
					cn.Close();
			}
			return true;
		}

		/// <summary>
		/// Adds seventeen text columns: the name, strat1 to strat10 and six result columns. Only
		/// strat1 to strat3 are ever filled, so strat4 to strat10 stay null in every row.
		/// </summary>
		public DataTable GetComposite()
		{

			//datatable for CSV download
			dtComposite.Columns.Add("Composite Indicator Name", typeof(System.String));

			dtComposite.Columns.Add("strat1", typeof(System.String));
            dtComposite.Columns.Add("strat2", typeof(System.String));
            dtComposite.Columns.Add("strat3", typeof(System.String));
            dtComposite.Columns.Add("strat4", typeof(System.String));
            dtComposite.Columns.Add("strat5", typeof(System.String));
            dtComposite.Columns.Add("strat6", typeof(System.String));
            dtComposite.Columns.Add("strat7", typeof(System.String));
            dtComposite.Columns.Add("strat8", typeof(System.String));
            dtComposite.Columns.Add("strat9", typeof(System.String));
            dtComposite.Columns.Add("strat10", typeof(System.String));

            dtComposite.Columns.Add("Composite Rate or Ratio", typeof(System.String));
     		dtComposite.Columns.Add("Variance", typeof(System.String));
			dtComposite.Columns.Add("Standard Error", typeof(System.String));
			dtComposite.Columns.Add("Weight", typeof(System.String));
			dtComposite.Columns.Add("Lower bound of the rate/ratio confidence interval", typeof(System.String));
			dtComposite.Columns.Add("Upper bound of the rate/ratio confidence interval", typeof(System.String));

			if (!GetCompositeInticators())
			{
				error_message = "No composite indicators found";
				composite_error = true;
				return null; 
			}
			return dtComposite;

		}
		//Executes the weighted variance calculation for each composite indicator
		private bool GetCompositeInticators()
		{
			// Uses two connections because the outer reader keeps cn busy while each stratum's
			// component query runs on cn_c.
			SqlConnection cn = null;
			SqlDataReader rdr = null;
			string strIndSelect = null;
			double riskAdjustedRate = 0.0;
			double observedRate = 0.0;
			double expectedRate = 0.0;
			double ci_hi = 0.0;
			int denominator = 0;
			int numerator = 0;
			double expected_num = 0.0;
			double expectedDse = 0.0;

			//Create SQL DML to populate array
			cn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
			cn.Open();
			// Distinct strata, excluding any combination with TOTAL in one of the three columns;
			// null stratum values are kept and read back as empty strings.
			strIndSelect = 
				"Select Distinct strat1, strat2, strat3 from report_data " + 
				" where (strat1 != 'TOTAL' or strat1 is null) " +
				" AND (strat2 != 'TOTAL' or strat2 is null) " +
				" AND (strat3 != 'TOTAL' or strat3 is null) " + 
				" Order By strat1, strat2, strat3";

			SqlCommand scmd = new SqlCommand(strIndSelect, cn);
			rdr = scmd.ExecuteReader();
			SqlConnection cn_c = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
			cn_c.Open();
			while (rdr.Read() == true)
			{
				string strat1val = rdr["strat1"].ToString();
				string strat2val = rdr["strat2"].ToString();
				string strat3val = rdr["strat3"].ToString();
	
				// composite_indicators is the left side, so each component of this composite
				// appears once per stratum even without matching report data, and ISNULL turns
				// those gaps into zeros. The stratum conditions appended below land in the ON
				// clause, before the WHERE, so they limit the joined report rows rather than
				// dropping components.
				strIndSelect =
					"Select  ci.module, ci.indicator_number, ISNULL(rd.strat1, @strat1) AS strat1, " +
					" ISNULL(rd.strat2, @strat2) AS strat2, " +
					" ISNULL(rd.strat3, @strat3) AS strat3, " +
                    " ISNULL(rd.risk_adjusted_rate, 0.0) AS rd_risk_adjusted_rate, " +
					" ISNULL(rd.observed_denominator, 0) AS observed_denominator, " +
					" ISNULL(rd.observed_numerator, 0) AS observed_numerator, " +
					" ISNULL(rd.expected_numerator, 0.0) AS expected_numerator, " +
					" ISNULL(rd.observed_rate, 0.0) AS observed_rate, " +
					" ISNULL(rd.expected_dse, 0.0) AS expected_dse, " +
					" ISNULL(rd.sort_order, 0) AS sort_order " +
					" FROM composite_indicators ci left Join report_data rd " +
					" On rd.module = ci.module " +
					" And rd.indicator_number = ci.indicator_number " +
					" AND report_id = 1 " +
					" And rd.observed_denominator > 0 AND rd.expected_rate > 0 ";
				// An empty value, which is how a null stratum arrived from the outer reader, is
				// matched with IS NULL, since an equality test against a parameter never matches a
				// null.
				if (strat1val == "")
					strIndSelect = strIndSelect + " AND strat1 is null ";
				else
					strIndSelect = strIndSelect + " AND strat1 = @strat1 ";
				if (strat2val == "")
					strIndSelect = strIndSelect + " AND strat2 is null ";
				else
					strIndSelect = strIndSelect + " AND strat2 = @strat2 ";
				if (strat3val == "")
					strIndSelect = strIndSelect + " AND strat3 is null ";
				else
					strIndSelect = strIndSelect + " AND strat3 = @strat3 ";

				strIndSelect = strIndSelect + " Where  ci.composite_id = " + this.composite_id + " ORDER BY ci.module, ci.indicator_number ";
				// Zeroes per-component results and the COMP1 accumulators, which the loop below
				// only adds to.
				this.reset_component_vars();

				SqlDataReader rdr_c = null;
				SqlCommand cmd_c = new SqlCommand(strIndSelect, cn_c);
				cmd_c.Parameters.AddWithValue("@strat1", strat1val);
				cmd_c.Parameters.AddWithValue("@strat2", strat2val);
				cmd_c.Parameters.AddWithValue("@strat3", strat3val);
				rdr_c = cmd_c.ExecuteReader();
				Component_Indicator comp_indicator = null;
				bool these_rows_sorted = false;
				while (rdr_c.Read() == true)
				{
					// Rows are matched to loaded components by indicator number; the cast needs a
					// smallint column.
					int indicator_number = (short)rdr_c["indicator_number"];
					comp_indicator = GetComponentByIndicatorNumber(indicator_number);

					denominator = (rdr_c["observed_denominator"] == System.DBNull.Value ? 0 : (int)rdr_c["observed_denominator"]);
					numerator = (rdr_c["observed_numerator"] == System.DBNull.Value ? 0 : (int)rdr_c["observed_numerator"]);
					expected_num = (rdr_c["expected_numerator"] == System.DBNull.Value ? 0.0 : (double)rdr_c["expected_numerator"]);
					expectedDse = (rdr_c["expected_dse"] == System.DBNull.Value ? 0.0 : (double)rdr_c["expected_dse"]);

					double adjusted_rate = (rdr_c["rd_risk_adjusted_rate"] == System.DBNull.Value ? 0.0 : (double)rdr_c["rd_risk_adjusted_rate"]);

					if (!(these_rows_sorted))
						these_rows_sorted = ((int)rdr_c["sort_order"] > 0);


					//Compute Comp indicators - formerly the composite sub
					observedRate = 0;
					expectedRate = 0;
					riskAdjustedRate = 0;

					// With a zero denominator both rates stay 0, and so do the risk-adjusted rate
					// and the upper bound. Example: numerator 5, denominator 1000, expected
					// numerator 4 and pop_rate 0.006 give observed 0.005, expected 0.004 and a
					// risk-adjusted rate of 0.005 / 0.004 × 0.006 = 0.0075.
					if (denominator != 0)
					{
						observedRate = 1.0 * numerator / denominator;
						expectedRate = 1.0 * expected_num / denominator;
					}

					if (expectedRate != 0)
					{
						riskAdjustedRate = observedRate / expectedRate * comp_indicator.pop_rate;
					}

					if ((denominator > 0) && (expectedRate > 0))
					{
						// The half-width is the confidence multiplier times sqrt(expected_dse) /
						// denominator × pop_rate / expectedRate; with expected_dse 4 and the
						// numbers above that is 2 / 1000 × 0.006 / 0.004 = 0.003 times the
						// multiplier.
						ci_hi = riskAdjustedRate + global.ConfInterval_95Pct * ((Math.Sqrt(expectedDse) / denominator * comp_indicator.pop_rate) / expectedRate);
					}
					else
					{
						ci_hi = 0.0;
					};

					comp_indicator.risk_adj_ci_high = ci_hi;
					comp_indicator.observed_denominator = denominator;
					comp_indicator.risk_adjusted_rate = riskAdjustedRate;

					// Finishes this component and adds its share to COMP1 and COMP1WHT for the
					// current stratum.
					this.compute_indicator_rates(comp_indicator);
				} //while
				rdr_c.Close();
				// Runs once after every component row of the stratum has been seen, because the
				// variance sums over all components together.
				this.compute_composite_rates();
				//datatable for CSV download
				DataRow dr = dtComposite.NewRow();
				dr["Composite Indicator Name"] = composite_name;
				dr["strat1"] = strat1val;
				dr["strat2"] = strat2val;
				dr["strat3"] = strat3val;
				
				// Rate, variance, standard error and bounds are written with seven decimals and
				// the weight with four, as text in the current culture's format.
				dr["Composite Rate or Ratio"] = (this.COMP1).ToString("F7");
				dr["Variance"] = (this.COMP1VAR).ToString("F7");
				dr["Standard Error"] = (this.COMP1SE).ToString("F7");
				dr["Weight"] = (this.COMP1WHT).ToString("F4");
				dr["Lower bound of the rate/ratio confidence interval"] = (this.COMP1LB).ToString("F7");
				dr["Upper bound of the rate/ratio confidence interval"] = (this.COMP1UB).ToString("F7");
				dtComposite.Rows.Add(dr);
			}
			rdr.Close();
			cn_c.Close();
			rdr.Close();

			if (cn != null)
				if (cn.State == ConnectionState.Open)
					cn.Close();

			return true;

		}

		/// <summary>
		/// Numbers the cells on and above the diagonal of a component-by-component table row by row
		/// from 1, leaving cells below the diagonal at 0. With three components, row 1 gets 1, 2,
		/// 3, row 2 gets 4, 5 in columns 2 and 3, and row 3 gets 6 in column 3.
		/// </summary>
		private bool SASSignal()
		{
			int komponent_num = 0;
			int komponent_num2 = 0;
			int counter = 1;
			SgLoc = new int[(component_count + 1), (component_count + 1)];
			//Note: this matrix creates the lower triangle matrix of indexes:
			//1,2,3,4,5  -> SgLoc
			//2,6,7,8,9
			//3,7,10,11,12
			//4,8,11,13,14
			//5,9,12,14,15

			for (komponent_num = 1; komponent_num <= component_count; komponent_num++)
			{
				for (komponent_num2 = 1; komponent_num2 <= component_count; komponent_num2++)
				{
					if (komponent_num2 < komponent_num)
					{
						SgLoc[komponent_num, komponent_num2] = 0;
					}
					else
					{
						SgLoc[komponent_num, komponent_num2] = counter;
						counter++;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads stored signal variances, up to five per database row, and writes them into
		/// signal_matrix walking the upper triangle: after a row's last column the walk drops to
		/// the next row at its diagonal. With three components, values v1 to v6 land at [1,1],
		/// [1,2], [1,3], [2,2], [2,3] and [3,3]. A null column skips the write but still advances
		/// the position. The same values also go in order into Signal_Varience from index 1.
		/// </summary>
		private bool GetSignalVarience()
		{
			//Load signal varience
			int num_work = WorkSize((component_count + 1));
			// Sized by the triangular number of component_count + 1, for example 15 for four
			// components.
			Signal_Varience = new double[num_work];
			SqlConnection cn = null;
			SqlDataReader rdr = null;
			int iUsePOA;
			int sigvarCnt = 1;
			int rowCtr = 1;
			int colCtr = 1;

			if (global.options.UsePOARateCalc)
				iUsePOA = 1;
			else
				iUsePOA = 0;

			cn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
			cn.Open();

			// Rows must arrive in row order for the walk below to place values correctly.
			string strSelect = "select * from lookup_signal_array Where composite_id = " + composite_id + " And UsePOA = " + iUsePOA + " Order By row";
			SqlCommand cmd = new SqlCommand(strSelect, cn);
			rdr = cmd.ExecuteReader();

			while (rdr.Read() == true)
			{
				Signal_Varience[sigvarCnt] = (double)rdr["column_1"];
				sigvarCnt++;

				if (rdr["column_2"] != System.DBNull.Value)
					Signal_Varience[sigvarCnt] = (double)rdr["column_2"];
				sigvarCnt++;

				if (rdr["column_3"] != System.DBNull.Value)
					Signal_Varience[sigvarCnt] = (double)rdr["column_3"];
				sigvarCnt++;

				if (rdr["column_4"] != System.DBNull.Value)
					Signal_Varience[sigvarCnt] = (double)rdr["column_4"];
				sigvarCnt++;

				if (rdr["column_5"] != System.DBNull.Value)
					Signal_Varience[sigvarCnt] = (double)rdr["column_5"];
				sigvarCnt++;

				this.signal_matrix[rowCtr, colCtr] = (double)rdr["column_1"];
				if (colCtr >= this.component_count)
				{
					rowCtr++;
					colCtr = rowCtr;
				}
				else
					colCtr++;

				if (rdr["column_2"] != System.DBNull.Value)
					this.signal_matrix[rowCtr, colCtr] = (double)rdr["column_2"];
				if (colCtr >= this.component_count)
				{
					rowCtr++;
					colCtr = rowCtr;
				}
				else
					colCtr++;

				if (rdr["column_3"] != System.DBNull.Value)
					this.signal_matrix[rowCtr, colCtr] = (double)rdr["column_3"];
				if (colCtr >= this.component_count)
				{
					rowCtr++;
					colCtr = rowCtr;
				}
				else
					colCtr++;

				if (rdr["column_4"] != System.DBNull.Value)
					this.signal_matrix[rowCtr, colCtr] = (double)rdr["column_4"];
				if (colCtr >= this.component_count)
				{
					rowCtr++;
					colCtr = rowCtr;
				}
				else
					colCtr++;

				if (rdr["column_5"] != System.DBNull.Value)
					this.signal_matrix[rowCtr, colCtr] = (double)rdr["column_5"];
				if (colCtr >= this.component_count)
				{
					rowCtr++;
					colCtr = rowCtr;
				}
				else
					colCtr++;

			}
			if (rdr != null && !rdr.IsClosed)
				rdr.Close();

			if (cn != null)
				if (cn.State == ConnectionState.Open)
					cn.Close();

			return true;
		}

		/// <summary>
		/// Rounds the risk-adjusted rate to seven places, derives the noise variance from the
		/// interval half-width, and shrinks the ratio toward 1 by the reliability weight.
		/// Continuing the earlier example, a half-width of 0.003 times the multiplier gives noise
		/// (0.003 / 0.006)² = 0.25. With a signal variance of 0.25 the reliability weight is 0.25 /
		/// 0.5 = 0.5. The ratio 1.25 becomes 1.25 × 0.5 + 1 × 0.5 = 1.125, and COMP1 grows by 1.125
		/// times the component weight.
		/// </summary>
		private bool compute_indicator_rates(Component_Indicator comp_indicator)
		{
			//'Compute the rates
			//'Compute risk adjusted rate
			//'error in rounding risk_adj_rt;
			comp_indicator.risk_adjusted_rate = Math.Round(comp_indicator.risk_adjusted_rate, 7);
			//'Compute Noise variance
			comp_indicator.noise_varience = Math.Round(Math.Round(this.square((comp_indicator.risk_adj_ci_high - comp_indicator.risk_adjusted_rate)/global.ConfInterval_95Pct),12) / this.square(comp_indicator.pop_rate),7);
			//'RARR denominator minimal count
			if (comp_indicator.observed_denominator > 2)
			{
				// Components with a denominator of 2 or less get weight 0, so their adjusted ratio
				// becomes exactly 1.0 and they add nothing to COMP1WHT.
				comp_indicator.reliability_weight = 
					this.signal_matrix[comp_indicator.indicator_sequence, comp_indicator.indicator_sequence] /
					(this.signal_matrix[comp_indicator.indicator_sequence, comp_indicator.indicator_sequence] + comp_indicator.noise_varience);
			}
			else
			{
				comp_indicator.reliability_weight = 0.0;
			}

			// Stored by sequence so compute_composite_rates can read each component's weight after
			// all rows are processed.
			reliability_weight[comp_indicator.indicator_sequence] = comp_indicator.reliability_weight;

			//'Reliability adjust the ratio
			comp_indicator.risk_adj_ratio = (double)(comp_indicator.risk_adjusted_rate / comp_indicator.pop_rate);
			comp_indicator.reliability_adj_ratio = comp_indicator.risk_adj_ratio * comp_indicator.reliability_weight + 1.0 * (1 - comp_indicator.reliability_weight);

			//'calculate component vars
			if (comp_indicator.observed_denominator > 2)
			{
				// The value named observed_rate is the denominator times the component weight;
				// summed over components it becomes COMP1WHT.
				comp_indicator.observed_rate = comp_indicator.observed_denominator * comp_indicator.weight;
			}
			else
			{
				comp_indicator.observed_rate = 0.0;
			}

			this.COMP1 = this.COMP1 + (comp_indicator.reliability_adj_ratio * comp_indicator.weight);
			this.COMP1WHT = this.COMP1WHT + comp_indicator.observed_rate;
			return true;
		}
		/// <summary>
		/// Adds weighted covariance terms for every cell on and above the diagonal of signal_matrix
		/// into COMP1VAR, then derives the standard error and bounds. A diagonal term is weight² ×
		/// signal × (1 − r). A pair (k, l) contributes w_k × w_l × signal[k,l] × (1 − r_k) × (1 −
		/// r_l), counted once.
		/// </summary>
		private bool compute_composite_rates()
		{
			//'Get Variance-Covariance Matrix

			int komponent_num = 0;
			int komponent_num2 = 0;
			// Fixed size 66, the triangular number of 11, so the pair count fits only up to 11
			// components.
			double[] VarMinVar = new double[66];
			int j = 0;

			for (komponent_num = 1; komponent_num <= component_count; komponent_num++)
			{
				// komponent_num2 is an offset: column komponent_num + komponent_num2 − 1 runs from
				// the diagonal to the last component, so j visits WorkSize(component_count) cells
				// in total.
				for (komponent_num2 = 1; komponent_num2 <= component_count + 1 - komponent_num; komponent_num2++)
				{
					if (komponent_num2 == 1)
					{
						VarMinVar[j] = weight[komponent_num] * signal_matrix[komponent_num, komponent_num + komponent_num2 - 1] * (1 - reliability_weight[komponent_num]) * weight[komponent_num];
					}
					else
					{
						VarMinVar[j] = weight[komponent_num] * signal_matrix[komponent_num, komponent_num + komponent_num2 - 1] * (1 - reliability_weight[komponent_num]) * (1 - reliability_weight[komponent_num + komponent_num2 - 1]) * weight[komponent_num + komponent_num2 - 1];
					}
					j = j + 1;
				}
			}

			// Sums exactly the entries filled above onto the COMP1VAR value that
			// reset_component_vars set to 0.
			int compComp_WorkCount = WorkSize(component_count);
			for (int i = 0; i < compComp_WorkCount; i++)
			{
				COMP1VAR = COMP1VAR + VarMinVar[i];
			}

			// Example: COMP1 1.125 and COMP1VAR 0.01 give a standard error of 0.1 and bounds of
			// 1.125 ± 0.1 times the confidence multiplier.
			COMP1SE = Math.Sqrt(COMP1VAR);

			COMP1LB = COMP1 - global.ConfInterval_95Pct * COMP1SE;
			COMP1UB = COMP1 + global.ConfInterval_95Pct * COMP1SE;
			
			return true;
		}
		private double square(double number)
		{
			return number * number;
		}
		/// <summary>
		/// Returns n + (n − 1) + … + 1, the triangular number; 4 gives 10, and 0 or a negative n
		/// gives 0.
		/// </summary>
		private int WorkSize(int n)
		{
			int SumSeq = 0;
			for (; n > 0; n--)
			{
				SumSeq = SumSeq + n;
			}
			return SumSeq;
		}
		/// <summary>
		/// Linear search returning the first component with that number, or null when none was
		/// loaded.
		/// </summary>
		private Component_Indicator GetComponentByIndicatorNumber(int IndNum)
		{
			foreach(Component_Indicator ci in indicators)
			{
				if (ci.indicator_number == IndNum)
					return ci;
			}
			return null;
		}
		/// <summary>
		/// Resets only the per-stratum results; number, weight, sequence and population rate loaded
		/// by the constructor are kept.
		/// </summary>
		private void reset_component_vars()
		{
			foreach (Component_Indicator ci in indicators)
			{
				ci.risk_adjusted_rate = 0.0;
				ci.observed_denominator = 0;
				ci.risk_adj_ci_high = 0.0;
				ci.noise_varience = 0.0;
				ci.reliability_weight = 0.0;
				ci.risk_adj_ratio = 0.0;
				ci.reliability_adj_ratio = 0.0;
				ci.observed_rate = 0.0;
			}

			this.COMP1 = 0.0;
			this.COMP1LB = 0.0;
			this.COMP1SE = 0.0;
			this.COMP1UB = 0.0;
			this.COMP1VAR = 0.0;
			this.COMP1WHT = 0.0;
		}
		/// <summary>
		/// One loaded component; number, weight, sequence and population rate are set once from the
		/// weight query and the rest are recomputed for each stratum.
		/// </summary>
		private class Component_Indicator
		{
			public int indicator_number;
			public double weight;
			public int indicator_sequence;
			public double pop_rate;
			public double reliability_weight;
			public double noise_varience;
			//'ITV also computed
			public double risk_adj_ratio;
			public double reliability_adj_ratio;
			public double observed_rate;
			//'computed by composite sub
			public double risk_adjusted_rate;
			public int observed_denominator;
			public double risk_adj_ci_high;
		}
	}
}
